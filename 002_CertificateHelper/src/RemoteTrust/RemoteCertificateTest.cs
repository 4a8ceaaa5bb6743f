using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using CertificateHelper.Interfaces;

namespace CertificateHelper.RemoteTrust;

/// <summary>
/// Opens a TLS connection to a remote machine and trusts its certificate when this machine does
/// not trust it yet.
/// </summary>
public class RemoteCertificateTest
{
    private readonly MachineCertificateManager _certificateManager;
    private readonly ILogger _logger;

    public RemoteCertificateTest(MachineCertificateManager certificateManager, ILogger logger)
    {
        _certificateManager = certificateManager;
        _logger = logger;
    }

    /// <summary>
    /// The owner is the caller's window, carried for callers that have one; nothing is shown.
    /// </summary>
    public async Task<GenericResult> Test<TOwner>(string machineName, int port, TOwner owner)
    {
        try
        {
            _logger.Log(LogType.INFO, $"Testing the certificate of {machineName}:{port}");

            X509Certificate2 certificate = null;
            var policyErrors = SslPolicyErrors.None;

            using var client = new TcpClient();
            await client.ConnectAsync(machineName, port);

            // The certificate is accepted here whatever its errors, so that it can be taken and
            // trusted below.
            using var stream = new SslStream(client.GetStream(), false, (_, remoteCertificate, _, errors) =>
            {
                certificate = new X509Certificate2(remoteCertificate);
                policyErrors = errors;
                return true;
            });
            await stream.AuthenticateAsClientAsync(machineName);

            if (policyErrors == SslPolicyErrors.None)
            {
                _logger.Log(LogType.INFO, $"The certificate {certificate.Subject} is already trusted");
                return new GenericResult(true);
            }

            _logger.Log(LogType.INFO, $"The certificate {certificate.Subject} is not trusted yet: {policyErrors}");
            return _certificateManager.TrustCertificate(certificate);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, 1, $"Failed to test the certificate of {machineName}:{port}");
            return new GenericResult(ex);
        }
    } // Test
} // RemoteCertificateTest
