using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;

namespace TELTATRA.Extensions;

/// <summary>
///     Represents a asynchronous lock which can have only one single access to a resource.
/// </summary>
/// <inheritdoc />
public class AsyncLock : IAsyncLock, IDisposable
{
    /// <inheritdoc />
    public async Task ExecuteAsync(Func<Task> operation, CancellationToken cancellationToken = default) =>
        await _lock.ExecuteAsync(operation, cancellationToken);

    /// <inheritdoc />
    public async Task ExecuteAsync(Action operation, CancellationToken cancellationToken = default) =>
        await _lock.ExecuteAsync(() =>
        {
            operation();
            // The work has already run synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }, cancellationToken);
    

    /// <inheritdoc />
    public async ValueTask<T> ExecuteAsync<T>(Func<ValueTask<T>> operation, CancellationToken cancellationToken = default
    ) =>
        await _lock.ExecuteAsync(operation, cancellationToken);

    /// <inheritdoc />
    public async ValueTask<T> ExecuteAsync<T>(Func<T> operation, CancellationToken cancellationToken = default
    ) =>
        await _lock.ExecuteAsync(async () => operation(), cancellationToken);

    /// <summary>
    ///     Releases all resources used by the current instance of the <see cref="AsyncLock" /> class.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        // Suppress finalization.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Releases the unmanaged resources used by the <see cref="AsyncLock" /> and optionally releases the managed
    ///     resources.
    /// </summary>
    /// <param name="disposing">
    ///     true to release both managed and unmanaged resources; false to release only unmanaged
    ///     resources.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
        // With false, the managed semaphore must not be touched.
        if (!disposing) return;
        
        // Later calls can no longer take the lock.
        _lock.Dispose();
    }

    #region Fields

    /// <summary>
    /// Count 1 admits one flow at a time, and Stack mode lets nested calls from the same async flow
    /// re-enter, but they must finish in reverse order of entry. No JoinableTaskContext is given.
    /// </summary>
    private readonly ReentrantSemaphore _lock =
        ReentrantSemaphore.Create(1, null, ReentrantSemaphore.ReentrancyMode.Stack);

    #endregion
}
