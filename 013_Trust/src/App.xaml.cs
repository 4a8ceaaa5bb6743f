/*
 * Runs a remote certificate trust test against a host named on the command line and exits with
 * code 0 on success or 1 on failure. OnStartup awaits StartTrust, which first gets the host and
 * port from GetNavigationScuHost and stops early if they are missing or invalid. It then builds
 * the certificate test from a chain of helpers that share one FileLogger. Every path ends in a
 * Shutdown call.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CertificateHelper;
using CertificateHelper.Interfaces;
using CertificateHelper.RemoteTrust;

namespace Trust
{
    public partial class App : Application
    {
        public const int Success = 0;
        public const int Failure = 1;

        public const int DefaultScuPort = 4018;

        public App()
        {
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // With explicit shutdown the process ends only through the Shutdown calls in
            // StartTrust, which set the exit code.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            await StartTrust();
        }

        private async Task StartTrust()
        {
            if (GetNavigationScuHost(out var machineName, out var port) == false)
            {
                Shutdown(Failure);
                return;
            }

            FileLogger.WriteLogEntry(
                $"Executing Trust Certificate test for machine '{machineName}'and port {port}");

            var fileLogger = new FileLogger();

            var remoteTrust = new RemoteCertificateTest(new MachineCertificateManager(new CryptoHelper(fileLogger), fileLogger), fileLogger);

            var result = await remoteTrust.Test<DefaultWindowOwner>(machineName, port, null);
            if (result.Succeeded == false)
            {
                FileLogger.WriteLogEntry("Failed to execute Trust Certificate test: " + result.Error);
                Shutdown(Failure);
                return;
            }

            Shutdown(Success);
        }

        private bool GetNavigationScuHost(out string machineName, out int port)
        {
            machineName = string.Empty;
            // The default is assigned first, so port stays 4018 when no second argument is given.
            port = DefaultScuPort;

            var args = Environment.GetCommandLineArgs();
            // args[0] is the executable path, so "Trust.exe host 5000" yields host "host" and port
            // 5000.
            if (args.Length <= 1)
            {
                FileLogger.WriteLogEntry(
                    "Unable to continue Trust Certificate test. Navigation machine name or IP was not provided in the command line arguments.");

                return false;
            }

            machineName = args[1].Trim();

            // Any arguments after the port are ignored.
            if (args.Length >= 3)
            {
                var portString = args[2].Trim();

                // If parsing fails, TryParse sets port to 0, and returning false keeps the test
                // from running.
                if (int.TryParse(portString, out port))
                    return true;

                FileLogger.WriteLogEntry($"Unable to continue Trust Certificate test. " +
                                         $"Failed to parse port '{portString}' from the command line argument.");

                return false;
            }

            FileLogger.WriteLogEntry($"Executing Trust Certificate test. " +
                                     $"Port was not provided in the command line arguments, default port '{DefaultScuPort}' will be used");

            return true;
        }
    }
}
