using System;
using CertificateHelper;
using CertificateHelper.RemoteTrust;

// Encrypts and decrypts the text given on the command line; with a host and a port after it, also
// tests that host's certificate and trusts it when this machine does not trust it yet.
var logger = new FileLogger();
var cryptoHelper = new CryptoHelper(logger);

var encrypted = cryptoHelper.EncryptString(args[0]);
Console.WriteLine("Encrypted: " + encrypted.Result);
Console.WriteLine("Decrypted: " + cryptoHelper.DecryptString(encrypted.Result).Result);

if (args.Length >= 3)
{
    var remoteTrust = new RemoteCertificateTest(new MachineCertificateManager(cryptoHelper, logger), logger);
    var result = await remoteTrust.Test<DefaultWindowOwner>(args[1], int.Parse(args[2]), null);
    Console.WriteLine(result.Succeeded ? "Certificate test succeeded" : "Certificate test failed: " + result.Error);
}
