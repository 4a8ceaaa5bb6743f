/*
 * Exercises a factory-made IAsyncLock by requesting it again from inside its own operation, throws
 * midway through the loop, and then acquires the lock once more.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TELTATRA.Extensions
{
    #nullable enable

    public class Win911AsyncLockTest
    {
        private readonly IAsyncLock _lock;

        public Win911AsyncLockTest(IAsyncLockFactory factory)
        {
            _lock = factory.Create();
        }

        public async Task TestWithException()
        {
            // Runs on a thread-pool thread and blocks the caller for at most 30 seconds; the
            // timeout result is ignored.
            Task.Run(async () =>
            {
                try
                {
                    await _lock.ExecuteAsync(async () =>
                    {
                        for (var i = 0; i < 100; i++)
                        {
                            Console.WriteLine($"Starting iteration {i} from {Thread.CurrentThread.ManagedThreadId}");

                            // Requests the same lock while the outer operation still holds it, so
                            // progress depends on how the lock handles reentrancy.
                            await _lock.ExecuteAsync(async () =>
                            {
                                // The lambda captures i, so iteration 10 throws after iterations 0
                                // to 9 complete; if rethrown, the catch logs it.
                                if (i == 10)
                                {
                                    Console.WriteLine("----Throwing test exception----");
                                    throw new Exception("test exception");
                                }

                                Console.WriteLine(
                                    $"     Obtained lock for iteration {i} from {Thread.CurrentThread.ManagedThreadId}");
                                await Task.Delay(TimeSpan.FromMilliseconds(1));
                                Console.WriteLine(
                                    $"   Finished work for iteration {i} from {Thread.CurrentThread.ManagedThreadId}");
                            });
                            Console.WriteLine(
                                $"  Released lock for iteration {i} from {Thread.CurrentThread.ManagedThreadId}");
                        }
                    });
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }).Wait(TimeSpan.FromSeconds(30));

            // Has no await, so the lambda completes synchronously.
            await _lock.ExecuteAsync(async () => { Console.Write("Another lock obtained-------"); });
        }
    }
}
