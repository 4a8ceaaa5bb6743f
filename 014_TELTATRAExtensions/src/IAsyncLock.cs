/*
 * Declares a disposable lock that runs a synchronous or asynchronous operation, with or without a
 * result, under the lock, each overload taking an optional cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRA.Extensions
{
    #nullable enable

    public interface IAsyncLock : IDisposable
    {
        Task ExecuteAsync(Func<Task> operation, CancellationToken cancellationToken = default);
        Task ExecuteAsync(Action operation, CancellationToken cancellationToken = default);
        ValueTask<T> ExecuteAsync<T>(Func<ValueTask<T>> operation, CancellationToken cancellationToken = default);
        ValueTask<T> ExecuteAsync<T>(Func<T> operation, CancellationToken cancellationToken = default);
    }
}
