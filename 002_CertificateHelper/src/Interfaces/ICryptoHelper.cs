/*
 * Declares encrypting and decrypting strings under a DataProtectionScope, which defaults to
 * LocalMachine, with each outcome returned as a GenericResult rather than thrown.
 */
using System.Security.Cryptography;

namespace CertificateHelper.Interfaces;

public interface ICryptoHelper
{
    GenericResult<string> DecryptString(string encryptedData,
        DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine);

    GenericResult<string> EncryptString(string input,
        DataProtectionScope dataProtectionScope = DataProtectionScope.LocalMachine);
} // ICryptoHelper
