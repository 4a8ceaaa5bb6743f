/*
 * Checks the 32-bit uninstall registry entry for a specific version. If it matches, the code ends
 * running instances of the application's process, then uninstalls the product through WMI and
 * polls the registry until the version no longer matches. If it doesn't match, the code beeps. The
 * static _Status field carries the detection result between Main, the removal step and the polling
 * loop.
 */
using System;
using System.Management;
using System.Diagnostics;
using Microsoft.Win32;

namespace WW624170
{
    class Program
    {
        static bool   _Status = false;

        static string _szDisplayName = "TELTATRA Workspace";
        static string _szDisplayVersion = "6.24.17.0";

        static string _szProcessName = "TELTATRA.Workspace";

        static void Main(string[] args)
        {
            DetectWW624170();

            if (_Status == true)
            {
                KillProcess(_szProcessName);
                RemoveWW624170();
            }
            else
            {
                Console.Beep(1000, 500);
            }
        }

        private static void DetectWW624170()
        {
            // Registry.GetValue returns null when the key is absent and the default "" when the
            // value is absent, so both cases compare unequal and leave _Status false.
            if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{0D37D004-DA41-4433-85A2-ADB39F605CEC}", "DisplayVersion", "") as string == "6.24.17.0")
                _Status = true;
            else
                _Status = false;

            if (_Status == true)
                _szDisplayVersion = "6.24.17.0";
            else
                _szDisplayVersion = "";
        }

        public static void KillProcess(string name)
        {
            Process[] processlist = Process.GetProcessesByName(name);

            foreach (Process process in processlist)
            {
                process.Kill();
                process.WaitForExit(); // This will wait for the process to close.
            }
        }

        public static void RemoveWW624170()
        {
            if (_Status == true)
            {
                InvokeUninstallProgram(_szDisplayName);
                // Each round re-detects and then sleeps 1100 ms, so waiting stops once the entry
                // changes or after 24 rounds, about 26.4 seconds.
                for (int _nTries = 0; _Status == true && _nTries < 24; _nTries++)
                {
                    DetectWW624170();
                    System.Threading.Thread.Sleep(1100);
                    if (_Status == false)
                    {
                        _nTries = 24;
                    }
                }
            }
        }

        static void InvokeUninstallProgram(string programName)
        {
            // Search Win32_Product Class
            string escapedName = (programName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            // Backslashes and single quotes are escaped so the name stays inside the quoted WQL
            // string literal.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName));
            foreach (ManagementObject currentObj in searcher.Get())
            {
                try
                {
                    if (currentObj["Name"].ToString() == programName)
                    {
                        object uninstallResult = currentObj.InvokeMethod("Uninstall", null);

                        try
                        {
                            // Only a uint result of 0 returns early; any other value, or a result
                            // that can't be cast, falls through to the throw.
                            if ((uint)uninstallResult == 0)
                            {
                                return;
                            }
                        }
                        catch { }
                        throw (new Exception("Unable to uninstall a targeted component of TELTATRA"));
                    }
                }
                catch
                {
                    // Any failure here, including the throw above, ends the search silently, so
                    // later matching objects are not tried.
                    return;
                }
            }
        }
    }
}
