/*
 * Encrypts and decrypts strings with Windows DPAPI through ProtectedData, turning text into UTF-16
 * bytes and ciphertext into Base64. Each outcome comes back as a GenericResult instead of an
 * exception. Both methods share the same fixed entropy bytes and default to machine scope. A value
 * therefore decrypts only with identical entropy and a matching scope on the same machine or user.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using CertificateHelper.Interfaces;

namespace CertificateHelper;

public class CryptoHelper : ICryptoHelper
{
    private readonly ILogger _logger;

    public CryptoHelper(ILogger logger)
    {
        _logger = logger;
    }

    public GenericResult<string> DecryptString(string encryptedData,
        DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine)
    {
        try
        {
            // These entropy bytes must equal those passed to Protect in EncryptString exactly;
            // changing either one makes existing ciphertext undecryptable.
            var salt = Encoding.Unicode.GetBytes("TELTATRA Software Distinctifier");

            var decryptedData = ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), salt,
                dataProtectionScope);
            return new GenericResult<string>(Encoding.Unicode.GetString(decryptedData));
        }
        catch (Exception ex)
        {
            // Any failure, including malformed Base64 or a scope mismatch, is logged and becomes a
            // failed result with a fixed message.
            _logger.LogException(ex, 1, "Decryption Error");
            return new GenericResult<string>(false, "Decryption Error");
        }
    } // DecryptString

    public GenericResult<string> EncryptString(string input,
        DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine)
    {
        try
        {
            var salt = Encoding.Unicode.GetBytes("TELTATRA Software Distinctifier");

            var securePassword = ProtectedData.Protect(Encoding.Unicode.GetBytes(input), salt, dataProtectionScope);
            var secPasswordAsBase64String = Convert.ToBase64String(securePassword);
            // Zeroes the protected byte array once its Base64 copy exists; the returned string
            // itself is not cleared.
            Array.Clear(securePassword, 0, securePassword.Length);
            return new GenericResult<string>(secPasswordAsBase64String);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, 1, $"Encryption Error {ex}");
            return new GenericResult<string>(false, "Encryption Error");
        }
    } // EncryptString
} // CryptoHelper
