/*
 * Reads the product's uninstall entry from the registry. If the entry is present, it ends the
 * product's running processes, uninstalls the matching Win32_Product through WMI, then polls the
 * registry until the entry is gone. If the entry is absent, it beeps instead. The static _Status
 * flag, set by DetectOW5218, drives each of these steps.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;
using System.Threading;

namespace OW5218U
{
    class Program
    {

        /// <summary>
        /// Set only by DetectOW5218, and true only when the registry DisplayName matches the
        /// product name exactly.
        /// </summary>
        private static bool _Status = false;
        private static String _szDisplayName = "TELTATRA Operator Workspace";
        private static String _szProcessName = "TELTATRA.OperatorWorkspace";

        static void Main(string[] args)
        {

            DetectOW5218();
            if (_Status == true)
            {
                KillProcess(_szProcessName);
                RemoveOW5218();
                return;
            }
            Console.Beep(1000, 500);
        }

        private static void DetectOW5218()
        {
            // A present key with no DisplayName value yields the empty-string default. An absent
            // key, or a value that is not a string, yields null. Both compare unequal.
            String displayName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{9912DD71-05E6-47E9-AB3D-FEA34D5B8BA8}", "DisplayName", "") as string;

            _Status = (displayName == "TELTATRA Operator Workspace");
            if (_Status == true)
                _szDisplayName = "TELTATRA Operator Workspace";
            else
                _szDisplayName = "";
        }

        public static void KillProcess(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            foreach (Process p in processes)
            {
                p.Kill();
                // WaitForExit blocks until each killed process has ended, so the uninstall starts
                // only after all of them are gone.
                p.WaitForExit();

            }
        }

        public static void RemoveOW5218()
        {
            if (_Status == true)
            {
                InvokeUninstallProgram(_szDisplayName);

                // Polls at most 24 times, sleeping 1100 ms after each check, so it waits about
                // 26.4 seconds in total; setting i to 24 ends the loop early.
                for (int i = 0; _Status == true && i < 24; i++)
                {
                    DetectOW5218();
                    Thread.Sleep(1100);
                    if (_Status == false)
                        i = 24;
                }
            }
        }

        static void InvokeUninstallProgram(String programName)
        {
            // Doubles backslashes and escapes single quotes so the name can sit inside the quoted
            // WQL string literal.
            string escapedName = (programName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            string query = string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName);
            ManagementObjectSearcher mos = new ManagementObjectSearcher(query);
            foreach (ManagementObject mo in mos.Get())
            {
                try
                {
                    if (mo["Name"].ToString() == programName)
                    {
                        // Uninstall returning 0 ends the search; any other code throws, and the
                        // catch turns that, like any other error, into a silent return.
                        if ((uint)mo.InvokeMethod("Uninstall", null) == 0)
                            return;
                        throw new Exception("Unable to uninstall a targeted component of TELTATRA");
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }


    }
}
