namespace GRPCCert;

using CertificateHelper;

/// <summary>
/// The main program entry point.
/// </summary>
internal class Program
{
    /// <summary>
    /// The main entry point for the console application.
    /// </summary>
    /// <param name="args">
    /// The arguments.
    /// </param>
    private static void Main(string[] args)
    {
        // One logger instance is shared by both helpers, so all progress reaches one log.
        var logger = new FileLogger();
        new MachineCertificateManager(new CryptoHelper(logger), logger).ResetCertificate(false);
    }
}
