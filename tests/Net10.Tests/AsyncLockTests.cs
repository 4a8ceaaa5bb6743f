/*
 * Checks that an exception thrown inside a nested ExecuteAsync on the same lock reaches the caller
 * and leaves the lock free for later calls.
 */
using System;
using System.Threading.Tasks;
using TELTATRA.Extensions;
using Xunit;

namespace Net10.Tests
{
    public class AsyncLockTests
    {
        [Fact]
        public async Task AnExceptionInANestedExecuteLeavesTheLockFree()
        {
            using var asyncLock = new AsyncLockFactory().Create();

            await Assert.ThrowsAsync<InvalidOperationException>(() => asyncLock.ExecuteAsync(async () =>
            {
                await asyncLock.ExecuteAsync(async () =>
                {
                    await Task.Yield();
                    throw new InvalidOperationException("test exception");
                });
            }));

            var again = asyncLock.ExecuteAsync(() => 42).AsTask();
            // Racing the call against a ten-second delay turns a lock left held into a failed
            // assertion rather than a hung test.
            Assert.Same(again, await Task.WhenAny(again, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.Equal(42, await again);
        }
    }
}
