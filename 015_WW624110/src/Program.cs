/*
 * Checks a fixed 32-bit uninstall registry entry for one product version and, if it matches, stops
 * that product's processes, has WMI uninstall the product by display name, and polls the registry
 * until the entry is gone; if there is no match it only beeps. The shared _Status flag carries the
 * detection result to Main and to the removal loop. Processes are killed before the uninstall is
 * invoked.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace WW624110
{
    internal class Program
    {
        private static bool _Status = false;
        static private string _szDisplayName = @"TELTATRA Workspace";
        static private string _szDisplayVersion = @"6.24.11.0";
        static private string _szProcessName = @"TELTATRA.Workspace";

        static void Main(string[] args)
        {
            DetectWW624110();

            if (_Status)
            {
                KillProcess(_szProcessName);
                RemoveWW624110();
            }
            else
                Console.Beep(1000, 500);
        }

        static void DetectWW624110()
        {
            // A missing value yields the "" default and a missing key yields null, so either case
            // leaves _Status false.
            _Status = (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{2A65D08D-F6AB-45FD-9845-241EE585D183}", "DisplayVersion", "") as string) == "6.24.11.0";
            if (_Status)
                _szDisplayVersion = "6.24.11.0";
            else
                _szDisplayVersion = "";
        }

        public static void KillProcess(string name)
        {
            foreach (Process p in Process.GetProcessesByName(name))
            {
                p.Kill();
                // Waits for each process to end before the next one is killed or removal starts.
                p.WaitForExit();
            }
        }

        public static void RemoveWW624110()
        {
            int i;

            if (_Status)
            {
                InvokeUninstallProgram(_szDisplayName);

                // Allows up to 24 polls at 1.1 s each, about 26.4 s; setting i to 24 ends the loop
                // early once the entry disappears.
                for (i = 0; _Status == true && i < 24; i++)
                {
                    DetectWW624110();
                    Thread.Sleep(1100);
                    if (!_Status)
                        i = 24;
                }
            }
        }

        private static void InvokeUninstallProgram(string programName)
        {
            // Doubles backslashes and escapes single quotes so the name stays one WQL string
            // literal.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", programName.Replace("\\", "\\\\").Replace("'", "\\'")));
            foreach (ManagementObject software in searcher.Get())
            {
                try
                {

                    if (software["Name"].ToString() == programName)
                    {
                        // The Uninstall method returns a uint code where 0 means success, which
                        // stops the search at the first removed product.
                        if ((uint)software.InvokeMethod("Uninstall", null) == 0)
                            break;
                        else
                            throw new Exception("Unable to uninstall a targeted component of TELTATRA");
                    }
                }
                catch
                {
                    // Any failure, including a nonzero result from Uninstall, ends the search
                    // quietly; the caller only learns of it from the poll.
                    return;
                }
            }
        }
    }
}
