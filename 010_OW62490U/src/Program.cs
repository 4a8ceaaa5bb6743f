/*
 * Looks up a fixed uninstall registry entry to see whether a product with a set display name is
 * installed. If it is, running processes with a set name are ended and the product is uninstalled
 * through WMI; otherwise the console beeps. The static _Status flag carries the detection result
 * between methods, so DetectOW62490 must run before RemoveOW62490.
 */
using Microsoft.Win32;
using System;

namespace OW62490U
{
    internal class Program
    {
        static bool _Status = false;
        static string _szDisplayName = "TELTATRA Operator Workspace";
        static string _szProcessName = "TELTATRA.OperatorWorkspace";

        static void Main(string[] args)
        {
            DetectOW62490();
            if(_Status == true)
            { 
                KillProcess(_szProcessName);
                RemoveOW62490(); 
            }
            else {
                Console.Beep(1000, 500);
            }
        }

        private static void DetectOW62490()
        {
            // A missing value yields the "" default and a missing key yields null, so both give
            // false.
            _Status = Registry.GetValue(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{C4662C7A-D49E-454F-82A5-408DD3ED7A41}",
            "DisplayName", "") as string == "TELTATRA Operator Workspace";
            if (_Status == true)
            {
                _szDisplayName = "TELTATRA Operator Workspace";
            }
            else {
                _szDisplayName = "";
            }
        }

        public static void KillProcess(string name)
        {
            var list = System.Diagnostics.Process.GetProcessesByName(name);
            for(int i=0; i<list.Length; i++)
            {
                // Each process is waited on before the next is killed, so none is left running
                // when uninstall starts.
                list[i].Kill();
                list[i].WaitForExit();
            }
        }

        public static void RemoveOW62490()
        {
            if (_Status == true)
            {
                InvokeUninstallProgram(_szDisplayName);
                // Up to 24 checks with 1.1 s sleeps, about 26 s at most, stopping as soon as the
                // entry is gone.
                for (int x = 0; _Status == true && x<24; x++)
                {
                    DetectOW62490();
                    System.Threading.Thread.Sleep(1100);
                    if ( _Status == false ) { x = 24; }
                }
            }
        }

        private static void InvokeUninstallProgram(string programName)
        {
            // Escapes characters for the WQL string literal, e.g. a'b becomes a\'b.
            string escapedName = (programName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            System.Management.ManagementObjectSearcher searcher = 
                new System.Management.ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName));
            foreach (System.Management.ManagementObject product in searcher.Get())
            {
                try
                {
                    if (product["Name"].ToString() == programName)
                    {
                        // Uninstall returns 0 on success; the first success ends the search.
                        if (product.InvokeMethod("Uninstall", null) is uint ret && ret == 0) return;

                        // This throw lands in the catch below, so a failed uninstall returns
                        // silently like any other error.
                        throw new Exception("Unable to uninstall a targeted component of TELTATRA");

                    }
                }
                catch
                {
                    return; // Unable to invoke process or may already be uninstalled.
                }
            }
        }
    }
}
