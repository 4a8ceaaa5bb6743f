/*
 * Creates and stores this machine's self-signed certificate, and adds other certificates to the
 * machine's trusted roots. ResetCertificate drives the flow in one of two ways. It can return an
 * unexpired certificate already in LocalMachine\My. Otherwise it removes every certificate with
 * this machine's subject from My and Root, builds a new one with BouncyCastle, adds it to both
 * stores, encrypts the private key through ICryptoHelper and writes both PEM texts to the
 * registry. Each static store helper opens and closes its own LocalMachine store, so calls share
 * no store state. Failures are logged and returned as failed results instead of being thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using CertificateHelper.Interfaces;
using Microsoft.Win32;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace CertificateHelper;

/// <summary>
/// Keeps this machine's certificate for the product's gRPC connections: in LocalMachine\My with
/// its private key, in LocalMachine\Root without it, and as PEM text under the product key.
/// </summary>
public class MachineCertificateManager
{
    /// <summary>
    /// Registry.SetValue creates this key when it is missing, so the first reset needs no key to
    /// exist already.
    /// </summary>
    private const string ProductKey =
        @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Classes\CLSID\{28348216-4658-427C-AD63-EBADD20F1ED2}";

    /// <summary>
    /// Holds the certificate as plain PEM text; the value under KeyValueName holds the private key
    /// PEM only after ICryptoHelper has encrypted it.
    /// </summary>
    private const string CertificateValueName = "GrpcCertificate";
    private const string KeyValueName = "GrpcKey";

    private readonly ICryptoHelper _cryptoHelper;
    private readonly ILogger _logger;

    public MachineCertificateManager(ICryptoHelper cryptoHelper, ILogger logger)
    {
        _cryptoHelper = cryptoHelper;
        _logger = logger;
    }

    /// <summary>
    /// With keepValidCertificate, an unexpired certificate for this machine in LocalMachine\My is
    /// returned as it is; otherwise the earlier ones are removed and a new one takes their place.
    /// </summary>
    public GenericResult<Certificate> ResetCertificate(bool keepValidCertificate)
    {
        // For a machine named HOST1 this is "CN=HOST1"; the store helpers compare
        // X509Certificate2.Subject with this exact string, so a certificate with extra name parts
        // in its subject never matches.
        var subject = "CN=" + Environment.MachineName;
        try
        {
            if (keepValidCertificate)
            {
                // NotBefore and NotAfter are in local time, which is why they are compared with
                // DateTime.Now; the first match in store order wins when several are valid.
                var valid = FindCertificates(StoreName.My, subject)
                    .FirstOrDefault(c => c.NotBefore <= DateTime.Now && c.NotAfter > DateTime.Now);
                if (valid != null)
                {
                    _logger.Log(LogType.INFO, $"Keeping the valid certificate {valid.Thumbprint} for {subject}");
                    // This branch leaves PemKey unset and writes nothing to the registry, so only
                    // a fresh certificate carries its key PEM back to the caller.
                    return new GenericResult<Certificate>(new Certificate
                        { X509Certificate = valid, PemCertificate = ToPem(DotNetUtilities.FromX509Certificate(valid)) });
                }
            }

            _logger.Log(LogType.INFO, $"Removing the earlier certificates for {subject}");
            // Both stores are cleared first, so that after a reset only the new certificate holds
            // this subject in My and Root.
            RemoveCertificates(StoreName.My, subject);
            RemoveCertificates(StoreName.Root, subject);

            _logger.Log(LogType.INFO, $"Creating a new certificate for {subject}");
            var certificate = CreateCertificate(subject);

            _logger.Log(LogType.INFO, $"Adding the certificate {certificate.X509Certificate.Thumbprint} to LocalMachine\\My and LocalMachine\\Root");
            AddCertificate(StoreName.My, certificate.X509Certificate);
            // The copy made from RawData carries no private key, so Root only gets the public
            // certificate while My keeps the key.
            AddCertificate(StoreName.Root, new X509Certificate2(certificate.X509Certificate.RawData));

            // If encryption fails here, both stores already hold the new certificate while the
            // registry keeps its earlier values.
            var encryptedKey = _cryptoHelper.EncryptString(certificate.PemKey);
            if (!encryptedKey.Succeeded)
            {
                return new GenericResult<Certificate>(false, encryptedKey.Error);
            }

            _logger.Log(LogType.INFO, $"Writing {CertificateValueName} and {KeyValueName} to the registry");
            Registry.SetValue(ProductKey, CertificateValueName, certificate.PemCertificate);
            Registry.SetValue(ProductKey, KeyValueName, encryptedKey.Result);

            return new GenericResult<Certificate>(certificate);
        }
        catch (Exception ex)
        {
            // Any failure in the steps above ends here, so each step already done stays done.
            _logger.LogException(ex, 1, $"Failed to reset the certificate for {subject}");
            return new GenericResult<Certificate>(ex);
        }
    } // ResetCertificate

    /// <summary>
    /// Adds the given certificate to LocalMachine\Root; an exception becomes a failed result
    /// carrying it.
    /// </summary>
    public GenericResult TrustCertificate(X509Certificate2 certificate)
    {
        try
        {
            _logger.Log(LogType.INFO, $"Trusting the certificate {certificate.Subject} ({certificate.Thumbprint})");
            AddCertificate(StoreName.Root, certificate);
            return new GenericResult(true);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, 1, $"Failed to trust the certificate {certificate.Subject}");
            return new GenericResult(ex);
        }
    } // TrustCertificate

    /// <summary>
    /// A self-signed RSA 2048 certificate for the subject, with the machine name and localhost as
    /// its DNS names.
    /// </summary>
    private static Certificate CreateCertificate(string subject)
    {
        // SecureRandom feeds key generation, the serial number, the signature and the PKCS#12
        // encoding alike.
        var random = new SecureRandom();
        var keyGenerator = new RsaKeyPairGenerator();
        keyGenerator.Init(new KeyGenerationParameters(random, 2048));
        var keyPair = keyGenerator.GenerateKeyPair();

        var name = new X509Name(subject);
        var generator = new X509V3CertificateGenerator();
        // The serial is drawn from 1 to long.MaxValue, so it is always positive.
        generator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(long.MaxValue), random));
        generator.SetIssuerDN(name);
        generator.SetSubjectDN(name);
        // Starting a day before now makes the certificate already valid on a machine whose clock
        // runs up to a day behind; it expires five years from now.
        generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
        generator.SetNotAfter(DateTime.UtcNow.AddYears(5));
        generator.SetPublicKey(keyPair.Public);
        // The alternative names are marked non-critical and cover both the machine name and
        // localhost.
        generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new[]
        {
            new GeneralName(GeneralName.DnsName, Environment.MachineName),
            new GeneralName(GeneralName.DnsName, "localhost")
        }));
        // Signing with the key pair's own private key makes the certificate self-signed, matching
        // the same name set as both issuer and subject.
        var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keyPair.Private, random));

        // X509Certificate2 takes a private key through PKCS#12.
        var store = new Pkcs12StoreBuilder().Build();
        // The key entry is stored under the subject as alias, with the certificate as its
        // one-element chain.
        store.SetKeyEntry(subject, new AsymmetricKeyEntry(keyPair.Private), new[] { new X509CertificateEntry(certificate) });
        // The random password only protects the in-memory PFX between Save and the
        // X509Certificate2 import below.
        var password = Guid.NewGuid().ToString();
        using var pfx = new MemoryStream();
        store.Save(pfx, password.ToCharArray(), random);

        // MachineKeySet and PersistKeySet keep the private key in the machine key store after this
        // object is gone, so the copy added to My stays usable; Exportable lets the key be
        // exported again.
        return new Certificate
        {
            X509Certificate = new X509Certificate2(pfx.ToArray(), password,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable),
            PemCertificate = ToPem(certificate),
            PemKey = ToPem(keyPair.Private)
        };
    } // CreateCertificate

    /// <summary>
    /// PemWriter picks the PEM header from the object's type; for a certificate it writes a block
    /// starting "-----BEGIN CERTIFICATE-----".
    /// </summary>
    private static string ToPem(object value)
    {
        using var writer = new StringWriter();
        new PemWriter(writer).WriteObject(value);
        return writer.ToString();
    }

    private static X509Certificate2[] FindCertificates(StoreName storeName, string subject)
    {
        using var store = new X509Store(storeName, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadOnly);
        // ToArray copies the matches before the store is disposed; an empty array means no
        // certificate has this exact subject.
        return store.Certificates.Cast<X509Certificate2>().Where(c => c.Subject == subject).ToArray();
    }

    private static void RemoveCertificates(StoreName storeName, string subject)
    {
        using var store = new X509Store(storeName, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        // The matches are copied to an array first so the store's collection isn't read while
        // entries are being removed.
        foreach (var certificate in store.Certificates.Cast<X509Certificate2>().Where(c => c.Subject == subject).ToArray())
        {
            store.Remove(certificate);
        }
    }

    private static void AddCertificate(StoreName storeName, X509Certificate2 certificate)
    {
        // Each add opens its own store with write access and closes it when the using ends.
        using var store = new X509Store(storeName, StoreLocation.LocalMachine);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificate);
    }
} // MachineCertificateManager
