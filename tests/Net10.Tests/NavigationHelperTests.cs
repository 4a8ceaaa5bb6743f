/*
 * Runs the built NavigationHelper program against a stub NavigationService started in a child
 * process. It then reads the NetworkMap value the helper wrote, which lives as a file under this
 * test's own temporary folder. Both programs are started through dotnet with TMPDIR pointed at
 * that folder, so every test instance keeps its registry files apart. Exit codes check which step
 * failed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Net10.Tests
{
    public class NavigationHelperTests
    {
        private const string ProductKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Classes\CLSID\{28348216-4658-427C-AD63-EBADD20F1ED2}";

        /// <summary>
        /// Each test instance gets a new random folder, created when the field is initialised, that
        /// also receives the NetworkMap file.
        /// </summary>
        private readonly string _temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        [Theory]
        [InlineData("""
            [
              { "MachineName": "NAV01", "Type": "Navigation", "Port": 4020, "System": "Plant" },
              { "MachineName": "IO02", "Type": "Io", "Port": 4030, "System": "Plant" }
            ]
            """, "NAV01|Navigation|Plant,IO02|Io|Plant,")]
        [InlineData("[]", "")]
        public void WritesEveryModuleOfTheNavigationServiceToNetworkMap(string modulesJson, string networkMap)
        {
            var modules = Path.Combine(_temp, "modules.json");
            File.WriteAllText(modules, modulesJson);
            var port = FreePort();
            // The stub takes the modules file and listens only on the loopback port just found
            // free.
            using var service = Start(Built("stubs/NavigationService", "NavigationService"), modules, "--urls", $"http://127.0.0.1:{port}");
            try
            {
                WaitForListener(port);

                // With the first data row, the two modules give
                // "NAV01|Navigation|Plant,IO02|Io|Plant,": MachineName, Type and System joined by
                // bars, each module followed by a comma, and Port left out; an empty array gives
                // an empty string.
                Assert.Equal(0, RunNavigationHelper("127.0.0.1", port.ToString()));
                Assert.Equal(networkMap, File.ReadAllText(NetworkMap()));
            }
            finally
            {
                // The stub is killed even when an assertion fails, so no listener is left running.
                service.Kill();
            }
        }

        [Fact]
        public void ExitsWithTheCodeOfTheStepThatFailed()
        {
            // With no arguments the helper exits with 1; with a port where nothing listens it
            // exits with 4 and leaves NetworkMap empty.
            Assert.Equal(1, RunNavigationHelper());
            Assert.Equal(4, RunNavigationHelper("127.0.0.1", FreePort().ToString()));
            Assert.Equal("", File.ReadAllText(NetworkMap()));
        }

        private string NetworkMap() =>
            Path.Combine(_temp, "registry", Path.Combine(ProductKey.Split('\\')), "NetworkMap");

        private int RunNavigationHelper(params string[] args)
        {
            using var process = Start(Built("009_NavigationHelper/src", "NavigationHelper"), args);
            process.WaitForExit();
            return process.ExitCode;
        }

        private Process Start(string program, params string[] args)
        {
            // UseShellExecute must be false for the Environment change below to take effect on the
            // child.
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false };
            start.ArgumentList.Add(program);
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }

            // Path.GetTempPath reads TMPDIR on Unix, so the child's temporary files land in _temp.
            start.Environment["TMPDIR"] = _temp;
            return Process.Start(start);
        }

        /// <summary>
        /// The program built in the given project folder, in the configuration of this test build.
        /// </summary>
        private static string Built(string project, string program)
        {
            // Walks up from the test output folder until it finds Security.sln; if no parent holds
            // it, root becomes null and the loop throws.
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            var root = output;
            while (!File.Exists(Path.Combine(root.FullName, "Security.sln")))
            {
                root = root.Parent;
            }

            // For an output folder ending in bin/Release/net10.0, the parent's name is Release,
            // giving root/project/bin/Release/net10.0/program.dll.
            return Path.Combine(root.FullName, project, "bin", output.Parent.Name, "net10.0", program + ".dll");
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read and then released
            // so a child process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void WaitForListener(int port)
        {
            // Tries up to 100 connections 200 ms apart, about 20 seconds; if none succeeds it
            // returns quietly and the later assertions fail.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
        }
    }
}
