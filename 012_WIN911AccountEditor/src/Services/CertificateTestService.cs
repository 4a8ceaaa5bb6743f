/*
 * Implements ICertificateTestService with two methods that do no work and return an already
 * completed task.
 */
using CertificateHelper.RemoteTrust;
using System.Threading.Tasks;

namespace WIN_911_Account_Editor.Services
{
    public class CertificateTestService : ICertificateTestService
    {
        public Task Test()
        {
            return Task.CompletedTask;
        }
        public Task TestTorbeTixScu()
        {
            return Task.CompletedTask;
        }
    }
}
