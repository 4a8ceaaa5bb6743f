/*
 * Removes one specific installed version of a product: it reads the version from the product's
 * uninstall registry entry, and on a match it ends the product's running processes, asks WMI to
 * uninstall it, then rechecks the registry until the entry no longer matches. The static _Status
 * flag ties the steps together, since DetectWW625131 sets it and Main and RemoveWW625131 act on
 * it.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.Management;

namespace WW625131
{
    class Program
    {
        static bool _Status = false;
        static string _szDisplayName = "TELTATRA Workspace";
        static string _szDisplayVersion = "6.25.13.1";
        static string _szProcessName = "TELTATRA.Workspace";

        /// <summary>
        /// The main entry point for the application
        /// </summary>
        static void Main(string[] args)
        {
            DetectWW625131();
            if (_Status == true)
            {
                KillProcess(_szProcessName);
                RemoveWW625131();
                return;
            }
            // Reached only when the installed version did not match, so the beep signals that
            // nothing was done.
            Console.Beep(500, 500);
        }
        /// <summary>
        /// Detect WW625131
        /// </summary>
        static void DetectWW625131()
        {
            // If the key is missing, GetValue returns null; if only the value is missing, it
            // returns "".
            Object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{C04AEB96-2113-47C1-B0A3-FE51507E1478}", "DisplayVersion", "");

            string szDisplayVersion = value as string;

            // A null or non-string value fails this comparison, so _Status becomes false.
            _Status = (szDisplayVersion == "6.25.13.1");
            if (_Status == true)
            {
                _szDisplayVersion = "6.25.13.1";
            }
            else
            {
                _szDisplayVersion = "";
            }
        }
        /// <summary>
        /// Kill Process
        /// </summary>
        public static void KillProcess(string name)
        {
            Process[] foundProcesses = Process.GetProcessesByName(name);

            foreach (Process process in foundProcesses)
            {
                process.Kill();
                // Waiting for each process to exit means the uninstall starts only after every
                // matching process has ended.
                process.WaitForExit();
            }
        }
        /// <summary>
        /// Uninstall WW625131
        /// </summary>
        public static void RemoveWW625131()
        {
            if (_Status == true)
            {
                InvokeUninstallProgram(_szDisplayName);
                // Polls at most 24 times with a 1100 ms sleep after each check, about 26 seconds
                // in all.
                for (int n = 0; _Status == true && n < 24; n++)
                {
                    DetectWW625131();
                    Thread.Sleep(1100);
                    if (_Status == false)
                    {
                        n = 24;
                    }
                }
            }
        }
        private static void InvokeUninstallProgram(string programName)
        {
            // Doubles backslashes and escapes single quotes so the name fits inside the quoted WQL
            // string.
            string escapedName = programName.Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName));
            foreach (ManagementObject mo in mos.Get())
            {
                try
                {
                    if (mo["Name"].ToString() == programName)
                    {
                        // A result of 0 means success; any other result throws, and the catch
                        // below then ends the search silently.
                        if ((uint)mo.InvokeMethod("Uninstall", null) == 0) { return; }
                        throw new Exception("Unable to uninstall a targeted component of TELTATRA");
                    }
                }
                catch
                {
                    return;
                }
            }
        }
    }
}
