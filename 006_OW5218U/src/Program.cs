/*
 * Checks a fixed 32-bit uninstall registry entry for the product. If the entry is there, it ends
 * the product's running processes, uninstalls it through WMI and waits for the entry to vanish; if
 * not, it beeps. DetectOW5218 sets the shared _Status and _szDisplayName that Main and
 * RemoveOW5218 read, so it must run first.
 */
using System;
using System.Diagnostics;
using System.Management;

using Microsoft.Win32;

namespace OW5218U
{
    class Program
    {
        static bool _Status = false;
        static string _szDisplayName = "TELTATRA Operator Workspace";
        static string _szProcessName = "TELTATRA.OperatorWorkspace";

        static void Main(string[] args) {
            DetectOW5218();
            if (_Status){
                KillProcess(_szProcessName);
                RemoveOW5218();            
            }else{
                Console.Beep(1000, 500);
            }
        }

        static void DetectOW5218() {
            string szKey;
            string szValue;

            szKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{02D20AFA-5E3F-4E15-8A51-800D25AF6CBD}";
            // A missing value returns the "" default, and a missing key gives null; neither equals
            // the expected name, so _Status becomes false.
            szValue = Registry.GetValue(szKey, "DisplayName", "") as string;
            if (szValue == "TELTATRA Operator Workspace") {
                _Status = true;
                _szDisplayName = "TELTATRA Operator Workspace";
            } else {
                _Status = false;
                _szDisplayName = "";
            }             
        }

        public static void KillProcess(string name) {            
            foreach (var process in Process.GetProcessesByName(name)) {
                process.Kill();
                // Waiting for each exit lets the uninstaller start only after the processes are
                // gone.
                process.WaitForExit();
            }
        }

        public static void RemoveOW5218() {
            if (_Status) {
                InvokeUninstallProgram(_szDisplayName);
                // Rechecks the registry up to 24 times, 1.1 s apart, so the wait is at most about
                // 26.4 s. It stops as soon as the entry disappears.
                for (int idx = 0; ((_Status) && (idx < 24)); idx++) {
                    DetectOW5218();
                    System.Threading.Thread.Sleep(1100);
                    if (!_Status) {
                        idx = 24;
                    }                    
                }                
            }            
        }        

        static void InvokeUninstallProgram(string programName){
            // Escapes backslashes and single quotes for the WQL string literal, so O'Name becomes
            // O\'Name.
            string escapedName = (programName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName));
            ManagementObjectCollection oObjectCollection = oSearcher.Get();            
            foreach (ManagementObject oManagementObject in oObjectCollection) {               
                try {
                    if (oManagementObject["Name"].ToString() == programName) {
                        // A return value of 0 means success and stops after the first match. Any
                        // other code throws, which the catch turns into a silent return.
                        if ((uint)oManagementObject.InvokeMethod("Uninstall", null) == 0) {
                            break;
                        } else {
                            throw new Exception("Unable to uninstall a targeted component of TELTATRA");
                        }
                    }
                }
                catch {
                    return;
                }
            }
        }
    }
}
