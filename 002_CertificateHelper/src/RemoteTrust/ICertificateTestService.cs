/*
 * Declares two parameterless asynchronous tests, Test and TestTorbeTixScu.
 */
using System.Threading.Tasks;

namespace CertificateHelper.RemoteTrust;

public interface ICertificateTestService
{
    Task Test();

    Task TestTorbeTixScu();
} // ICertificateTestService
