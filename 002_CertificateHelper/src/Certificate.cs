/*
 * Holds one certificate as an X509Certificate2 object, together with PEM text for the certificate
 * and its key.
 */
using System.Security.Cryptography.X509Certificates;

namespace CertificateHelper;

public class Certificate
{
        #region Public Properties

    public X509Certificate2 X509Certificate { get; set; }

    public string PemCertificate { get; set; }

    public string PemKey { get; set; }

        #endregion
}
