/*
 * Abstracts creation of IAsyncLock instances behind a single Create method.
 */
namespace TELTATRA.Extensions
{
    #nullable enable

    public interface IAsyncLockFactory
    {
        IAsyncLock Create();
    }
}
