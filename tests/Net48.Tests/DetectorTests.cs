/*
 * Checks the 60 program and DotNetInstallFinder.Detect60 through registry values. The program runs
 * against a MonoRegistry, while Detect60 runs in this process against fake dotnet hosts that are
 * shell scripts printing fixed runtime lists.
 */
using System.IO;
using _60;
using Microsoft.Win32;
using Xunit;

namespace Net48.Tests
{
    public class DetectorTests
    {
        /// <summary>
        /// Three runtime lines, each followed by a newline, as the hosts print them.
        /// </summary>
        private const string Runtimes =
            "Microsoft.AspNetCore.App 6.0.36 [/x]\nMicrosoft.NETCore.App 6.0.36 [/x]\nMicrosoft.WindowsDesktop.App 6.0.36 [/x]\n";

        [Fact]
        public void ProgramWritesBothFlagsUnderTheProductKey()
        {
            var registry = new MonoRegistry();
            // Only the parent of the product key is created; the program must add the product key
            // itself.
            registry.CreateKey(@"SOFTWARE\WOW6432Node\Classes\CLSID");
            registry.SetValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 528040);

            registry.Run("001_60", "60.exe");

            Assert.Equal("TRUE", registry.GetValue(MonoRegistry.ProductKey, "480"));
            Assert.Equal("FALSE", registry.GetValue(MonoRegistry.ProductKey, "60"));
        }

        [Fact]
        public void ProgramWritesNoFlagWithoutTheClsidKey()
        {
            var registry = new MonoRegistry();
            registry.SetValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full", "Release", 528040);

            registry.Run("001_60", "60.exe");

            // Without the CLSID key, the program must not create the product key at all.
            Assert.False(registry.KeyExists(MonoRegistry.ProductKey));
        }

        [Theory]
        [InlineData(Runtimes, 0, "TRUE")]
        [InlineData("Microsoft.AspNetCore.App 6.0.36 [/x]\n", 60, "FALSE")]
        public void Detect60NeedsEveryRuntimeOfBothHosts(string x86Runtimes, int exitCode, string flag)
        {
            _ = MonoRegistry.ForThisProcess;
            // These fields are static, so each case sets them all again instead of relying on what
            // an earlier case left.
            DotNetInstallFinder.ValueAspNetCore64 = DotNetInstallFinder.ValueNETCore64 =
                DotNetInstallFinder.ValueWindowsDesktop64 = DotNetInstallFinder.ValueAspNetCore86 =
                    DotNetInstallFinder.ValueWindowsDesktop86 = "";
            DotNetInstallFinder.Dotnet64Path = Host(Runtimes);
            DotNetInstallFinder.Dotnet86Path = Host(x86Runtimes);

            // The test expects 0 and "TRUE" when the x86 host lists all three runtimes, and 60 and
            // "FALSE" when it lists only one.
            Assert.Equal(exitCode, DotNetInstallFinder.Detect60(null));
            Assert.Equal(flag, Registry.GetValue(DotNetInstallFinder.BaseKey, "60", null));
        }

        /// <summary>
        /// A dotnet host that prints the given runtime list for --list-runtimes.
        /// </summary>
        private static string Host(string runtimes)
        {
            var script = Path.GetTempFileName();
            // Newlines become the two characters \n, which printf turns back into line breaks; the
            // script prints the same list whatever arguments it gets.
            File.WriteAllText(script, $"#!/bin/sh\nprintf '{runtimes.Replace("\n", "\\n")}'\n");
            System.Diagnostics.Process.Start("chmod", $"+x {script}").WaitForExit();
            return script;
        }
    }
}
