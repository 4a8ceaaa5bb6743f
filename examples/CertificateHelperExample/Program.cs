using System;
using CertificateHelper;

// Encrypts and decrypts the text given on the command line.
var logger = new FileLogger();
var cryptoHelper = new CryptoHelper(logger);

var encrypted = cryptoHelper.EncryptString(args[0]);
Console.WriteLine("Encrypted: " + encrypted.Result);
Console.WriteLine("Decrypted: " + cryptoHelper.DecryptString(encrypted.Result).Result);
