/*
 * Checks the 32-bit uninstall registry entry for one product display name. If the entry is found,
 * it kills processes with the configured name, asks WMI to uninstall the matching Win32_Product,
 * and then re-checks the registry until the entry disappears or about 60 s pass. If the entry is
 * absent at start, it only beeps. DetectCU41924 rewrites the shared fields _Status and
 * _szDisplayName on every call.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;

namespace CU41924U
{
    class Program
    {
        static bool _Status = false;
        static string _szDisplayName = "TELTATRA Contacts Utility 2020";
        static string _szProcessName = "ContactsUtility";

        static void Main(string[] args)
        {

            DetectCU41924();
            if (_Status)
            {
                // Kill Contacts Utility process if it is running.
                KillProcess(_szProcessName);
                //Next, push CU41924 to uninstall itself.
                RemoveCU41924();
            }
            else
            {
                Console.Beep(1000, 900);
            }
        }

        static void DetectCU41924()
        {
            string pathKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{729C099C-2438-4072-9CAC-C8B044CB8727}";

            // The "as string" cast gives null when the value is missing or not a string, so the
            // comparison is false instead of throwing.
            _Status = Registry.GetValue(pathKey, "DisplayName", "") as string == "TELTATRA Contacts Utility 2020";

            if (_Status)
            {
                 // set display app name now for installer this program uses.
                _szDisplayName = "TELTATRA Contacts Utility 2020";
            }
            else
            {

                _szDisplayName = "";
            }
        }

        public static void KillProcess(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            foreach (Process process in processes)
            {
                process.Kill();
                // Blocks until each process has exited before the uninstall begins.
                process.WaitForExit();
            }
        }

        public static void RemoveCU41924()
        {
            if (_Status)
            {
                // invoke uninstall of CU41924
                InvokeUninstallProgram(_szDisplayName);

                // wait 60 s until program ends.
                for (int i = 0; _Status && i < 24; i += 1)
                {
                    // Each pass re-reads the registry, so _Status turns false once the entry is
                    // gone; 24 passes of 2.5 s make about 60 s.
                    DetectCU41924();
                    System.Threading.Thread.Sleep(2500);
                    if (!_Status)
                    {
                        i = 24;
                    }
                }

            }
        }

        static void InvokeUninstallProgram(string programName)
        {
            // Escapes backslashes and single quotes so the name fits inside the quoted WQL string
            // literal.
            string escapedName = (programName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(
            string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName)); 

            foreach (ManagementObject product in searcher.Get())
            {
                try
                {
                    if (product["Name"].ToString() == programName)
                    {
                        // Uninstall returns a uint result code, where zero means success.
                        if ((uint)product.InvokeMethod("Uninstall", null) == 0)
                        {
                            return;
                        }
                        throw new Exception("Unable to uninstall a targeted component of TELTATRA");
                    }
                }
                catch
                {
                    // Any exception, including a nonzero result, ends the search without
                    // reporting; the caller's wait loop still runs.
                    return;
                }
            }
        }
    }
}
