/*
 * Runs each uninstaller program against a MonoRegistry while a fake product process is running.
 * Each program is run twice. The first run comes before its uninstall entry exists and must change
 * nothing. The second comes after the entry is written and must stop the product, delete the entry
 * and, for one program only, set a LocalSystem flag.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Net48.Tests
{
    public class UninstallerTests
    {
        /// <summary>
        /// The uninstall entries sit under this key, one subkey per product GUID.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\";
        private const string ContactsUtility = "TELTATRA Contacts Utility 2020";
        private const string OperatorWorkspace = "TELTATRA Operator Workspace";
        private const string Workspace = "TELTATRA Workspace";

        /// <summary>
        /// Each row gives the program's folder, executable, product GUID, the display name and
        /// version it looks for, and the process name it stops; a null version means no
        /// DisplayVersion is written.
        /// </summary>
        [Theory]
        [InlineData("003_CU41916U", "CU41916U.exe", "{D1256E78-3D43-41BE-B6F9-FE49AA5B69CE}", ContactsUtility, null, "ContactsUtility")]
        [InlineData("005_OW5218U", "OW5218U.exe", "{9912DD71-05E6-47E9-AB3D-FEA34D5B8BA8}", OperatorWorkspace, null, "TELTATRA.OperatorWorkspace")]
        [InlineData("006_OW5218U", "OW5218U.exe", "{02D20AFA-5E3F-4E15-8A51-800D25AF6CBD}", OperatorWorkspace, null, "TELTATRA.OperatorWorkspace")]
        [InlineData("007_CU41924U", "CU41924U.exe", "{729C099C-2438-4072-9CAC-C8B044CB8727}", ContactsUtility, null, "ContactsUtility")]
        [InlineData("008_CU4209U", "CU4209U.exe", "{BB2D024B-4522-4BEF-ACC6-7A387CB4F98B}", ContactsUtility, null, "ContactsUtility")]
        [InlineData("010_OW62490U", "OW62490U.exe", "{C4662C7A-D49E-454F-82A5-408DD3ED7A41}", OperatorWorkspace, null, "TELTATRA.OperatorWorkspace")]
        [InlineData("011_SCU62480U", "SCU62480U.exe", "{FB9A4D0C-2D25-4CD9-B1B8-0C19B91E8735}", "TELTATRA Security Configuration", null, "TELTATRA Security Configuration")]
        [InlineData("015_WW624110", "WW624110.exe", "{2A65D08D-F6AB-45FD-9845-241EE585D183}", Workspace, "6.24.11.0", "TELTATRA.Workspace")]
        [InlineData("016_WW624170", "WW624170.exe", "{0D37D004-DA41-4433-85A2-ADB39F605CEC}", Workspace, "6.24.17.0", "TELTATRA.Workspace")]
        [InlineData("017_WW625131", "WW625131.exe", "{C04AEB96-2113-47C1-B0A3-FE51507E1478}", Workspace, "6.25.13.1", "TELTATRA.Workspace")]
        public void RemovesOnlyItsRegisteredProduct(string part, string program, string guid, string displayName,
            string displayVersion, string processName)
        {
            var registry = new MonoRegistry();
            var product = StartProduct(processName);
            try
            {
                // Nothing is registered yet, so the run must leave no values.xml anywhere under
                // registry.Folder and the product must keep running.
                registry.Run(part, program);

                Assert.Empty(Directory.GetFiles(registry.Folder, "values.xml", SearchOption.AllDirectories));
                Assert.False(product.HasExited);

                // The entry is written with the exact display name, and version where given, that
                // the second run has to match.
                registry.SetValue(UninstallKey + guid, "DisplayName", displayName);
                if (displayVersion != null)
                {
                    registry.SetValue(UninstallKey + guid, "DisplayVersion", displayVersion);
                }

                registry.Run(part, program);

                // The uninstaller must stop the product within five seconds.
                Assert.True(product.WaitForExit(5000));
                Assert.False(registry.KeyExists(UninstallKey + guid));
                // Only 011_SCU62480U writes LocalSystem as "FALSE"; for every other program the
                // value stays absent.
                Assert.Equal(part == "011_SCU62480U" ? "FALSE" : null,
                    registry.GetValue(MonoRegistry.ProductKey, "LocalSystem"));
            }
            finally
            {
                // A product the uninstaller didn't stop is killed here, so no sleep process
                // outlives a failed case.
                if (!product.HasExited)
                {
                    product.Kill();
                }
            }
        }

        /// <summary>
        /// A running process of the product's process name: a copy of sleep under that name.
        /// </summary>
        private static Process StartProduct(string processName)
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var program = Path.Combine(folder.FullName, processName);
            // Copying sleep under the product's name gives a running process whose name matches
            // what the uninstaller looks for.
            File.Copy("/bin/sleep", program);
            // The quotes keep names with spaces as one chmod argument.
            Process.Start("chmod", $"+x \"{program}\"").WaitForExit();
            // Sleeping 300 seconds keeps the product alive longer than both runs and the
            // five-second wait.
            return Process.Start(new ProcessStartInfo(program, "300") { UseShellExecute = false });
        }
    }
}
