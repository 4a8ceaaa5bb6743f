using System.Linq;
using System.Security.Cryptography.X509Certificates;
using CertificateHelper;
using Microsoft.Win32;
using Xunit;

namespace Net48.Tests
{
    /// <summary>
    /// These share this machine's certificate stores, so they stay in one class and never run at
    /// the same time.
    /// </summary>
    public class CertificateTests
    {
        private const string ProductKey = @"HKEY_LOCAL_MACHINE\" + MonoRegistry.ProductKey;

        private readonly FileLogger _logger = new FileLogger();

        [Fact]
        public void ResetCertificateStoresANewCertificateAndKeepsAValidOne()
        {
            _ = MonoRegistry.ForThisProcess;
            var cryptoHelper = new CryptoHelper(_logger);
            var manager = new MachineCertificateManager(cryptoHelper, _logger);

            var reset = manager.ResetCertificate(false);

            Assert.True(reset.Succeeded, reset.Error);
            var thumbprint = reset.Result.X509Certificate.Thumbprint;
            Assert.Contains(thumbprint, Thumbprints(StoreName.My));
            Assert.Contains(thumbprint, Thumbprints(StoreName.Root));
            var encryptedKey = (string)Registry.GetValue(ProductKey, "GrpcKey", null);
            Assert.Equal(reset.Result.PemKey, cryptoHelper.DecryptString(encryptedKey).Result);
            Assert.Equal(thumbprint, manager.ResetCertificate(true).Result.X509Certificate.Thumbprint);
        }

        [Fact]
        public void GrpcCertWritesTheCertificateToTheRegistry()
        {
            var registry = new MonoRegistry();

            registry.Run("004_GRPCCert", "GRPCCert.exe");

            Assert.StartsWith("-----BEGIN CERTIFICATE-----", registry.GetValue(MonoRegistry.ProductKey, "GrpcCertificate"));
        }

        [Fact]
        public void DecryptStringGivesBackWhatEncryptStringTookAndFailsOnOtherText()
        {
            var cryptoHelper = new CryptoHelper(_logger);

            var encrypted = cryptoHelper.EncryptString("secret text");

            Assert.Equal("secret text", cryptoHelper.DecryptString(encrypted.Result).Result);
            Assert.False(cryptoHelper.DecryptString("bm90IGVuY3J5cHRlZA==").Succeeded);
        }

        internal static string[] Thumbprints(StoreName storeName)
        {
            using (var store = new X509Store(storeName, StoreLocation.LocalMachine))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().Select(c => c.Thumbprint).ToArray();
            }
        }
    }
}
