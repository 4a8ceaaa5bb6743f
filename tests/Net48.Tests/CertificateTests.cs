/*
 * Exercises MachineCertificateManager, CryptoHelper, the GRPCCert program and
 * RemoteCertificateTest against this machine's LocalMachine stores and the registry. Each test
 * builds its own manager with a FileLogger. Results are checked through store thumbprints and
 * registry values.
 */
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CertificateHelper;
using CertificateHelper.RemoteTrust;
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
        /// <summary>
        /// Joins the hive with MonoRegistry.ProductKey so the path suits Registry.GetValue.
        /// </summary>
        private const string ProductKey = @"HKEY_LOCAL_MACHINE\" + MonoRegistry.ProductKey;

        private readonly FileLogger _logger = new FileLogger();

        [Fact]
        public void ResetCertificateStoresANewCertificateAndKeepsAValidOne()
        {
            _ = MonoRegistry.ForThisProcess;
            var cryptoHelper = new CryptoHelper(_logger);
            var manager = new MachineCertificateManager(cryptoHelper, _logger);

            // Passing false forces a new certificate even when a valid one exists.
            var reset = manager.ResetCertificate(false);

            Assert.True(reset.Succeeded, reset.Error);
            var thumbprint = reset.Result.X509Certificate.Thumbprint;
            // The new thumbprint must be in both stores, since ResetCertificate adds it to My and
            // a key-less copy to Root.
            Assert.Contains(thumbprint, Thumbprints(StoreName.My));
            Assert.Contains(thumbprint, Thumbprints(StoreName.Root));
            var encryptedKey = (string)Registry.GetValue(ProductKey, "GrpcKey", null);
            // Decrypting the registry value must give back exactly the private key PEM that the
            // reset returned.
            Assert.Equal(reset.Result.PemKey, cryptoHelper.DecryptString(encryptedKey).Result);
            // The certificate just created is unexpired, so a reset that keeps valid certificates
            // returns the same thumbprint.
            Assert.Equal(thumbprint, manager.ResetCertificate(true).Result.X509Certificate.Thumbprint);
        }

        [Fact]
        public void GrpcCertWritesTheCertificateToTheRegistry()
        {
            var registry = new MonoRegistry();

            registry.Run("004_GRPCCert", "GRPCCert.exe");

            // The value must start with the PEM header that PemWriter writes for a certificate.
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", registry.GetValue(MonoRegistry.ProductKey, "GrpcCertificate"));
        }

        [Fact]
        public void DecryptStringGivesBackWhatEncryptStringTookAndFailsOnOtherText()
        {
            var cryptoHelper = new CryptoHelper(_logger);

            var encrypted = cryptoHelper.EncryptString("secret text");

            Assert.Equal("secret text", cryptoHelper.DecryptString(encrypted.Result).Result);
            // Decrypting text that EncryptString didn't produce must come back as a failed result,
            // not an exception.
            Assert.False(cryptoHelper.DecryptString("bm90IGVuY3J5cHRlZA==").Succeeded);
        }

        [Fact]
        public async Task RemoteTestTrustsTheCertificateOfATlsServer()
        {
            _ = MonoRegistry.ForThisProcess;
            var manager = new MachineCertificateManager(new CryptoHelper(_logger), _logger);
            // The certificate comes from LocalMachine\My with its private key, which the TLS
            // server below needs.
            var serverCertificate = manager.ResetCertificate(false).Result.X509Certificate;
            using (var root = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                root.Open(OpenFlags.ReadWrite);
                // Removing it from Root leaves the certificate untrusted, so the final assertion
                // only passes if the remote test trusted it again.
                root.Remove(serverCertificate);
            }

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The server accepts one client and completes the TLS handshake with the new
            // certificate.
            var server = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                using (var stream = new SslStream(client.GetStream()))
                {
                    await stream.AuthenticateAsServerAsync(serverCertificate);
                }
            });

            var result = await new RemoteCertificateTest(manager, _logger)
                .Test<DefaultWindowOwner>("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, null);
            // Awaiting the server after the client makes any handshake exception surface in this
            // test.
            await server;
            listener.Stop();

            Assert.True(result.Succeeded, result.Error);
            Assert.Contains(serverCertificate.Thumbprint, Thumbprints(StoreName.Root));
        }

        [Fact]
        public async Task RemoteTestFailsWhereNothingListens()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port is read and the listener stopped, so nothing listens on it when the remote
            // test connects.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var manager = new MachineCertificateManager(new CryptoHelper(_logger), _logger);

            var result = await new RemoteCertificateTest(manager, _logger).Test<DefaultWindowOwner>("127.0.0.1", port, null);

            Assert.False(result.Succeeded);
            // The failure must carry a message, not just Succeeded set to false.
            Assert.NotEmpty(result.Error);
        }

        /// <summary>
        /// Returns the thumbprints of every certificate in the given LocalMachine store, or an
        /// empty array when it holds none.
        /// </summary>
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
