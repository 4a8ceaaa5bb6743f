/*
 * Hands out a new AsyncLock on each Create call.
 */
namespace TELTATRA.Extensions
{
    #nullable enable

    public class AsyncLockFactory : IAsyncLockFactory
    {
        public IAsyncLock Create()
        {
            return new AsyncLock();
        }
    }
}
