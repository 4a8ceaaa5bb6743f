/*
 * Removes one installed product when its 32-bit uninstall registry entry shows the expected
 * display name, and beeps once if that entry is not found. The steps run in a fixed order: detect
 * the product, kill its running process, uninstall it through WMI, wait for the uninstall entry to
 * disappear, then write a string value under a CLSID key. DetectSCU62480 sets the shared _Status
 * and _szDisplayName fields, and RemoveSCU62480 reads them to choose what to uninstall and when to
 * stop waiting.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Management;
using System.Security.Principal;
using System.Threading;

namespace SCU62480U
{
    class Program
    {
        private static bool _Status = false;
        private static string _szDisplayName = "TELTATRA Security Configuration";
        private static string _szRuntimeProcessName = "TELTATRA Security Configuration";
        private const string BASE_KEY = @"SOFTWARE\Wow6432Node\Classes\CLSID\{28348216-4658-427C-AD63-EBADD20F1ED2}";
        private const string FULL_KEY = "HKEY_LOCAL_MACHINE\\" + BASE_KEY;

        static void Main(string[] args)
        {
            DetectSCU62480();

            if (_Status == true)
            {
                KillProcess(_szRuntimeProcessName);
                RemoveSCU62480();
                // This runs once the waiting loop ends, whether or not the uninstall entry has
                // gone, and its result is ignored.
                SetLocalSystem("FALSE");

            }
            else
            {
                Console.Beep(1000, 500);
            }
            return;
        }

        public static bool SetLocalSystem(string Value)
        {
            // CreateSubKey opens the key or creates it if missing. Registry.SetValue below needs
            // the full hive path, so FULL_KEY must name the same key as BASE_KEY.
            if (Registry.LocalMachine.CreateSubKey(BASE_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree) != null)
            {
                if (Registry.LocalMachine.OpenSubKey(BASE_KEY) != null)
                {
                    try
                    {
                        Registry.SetValue(FULL_KEY, "LocalSystem", Value, RegistryValueKind.String);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        private static void DetectSCU62480()
        {
            const string szReg64UnInstallPath =
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{FB9A4D0C-2D25-4CD9-B1B8-0C19B91E8735}";
            // GetValue returns null when the key is missing and "" when the value is missing, and
            // a value that is not a string becomes null through "as". All three cases leave
            // _Status false.
            _Status = (Registry.GetValue(szReg64UnInstallPath, "DisplayName", "") as string) == "TELTATRA Security Configuration";
            if (_Status == false)
                _szDisplayName = "";
            else
                _szDisplayName = "TELTATRA Security Configuration";
            return;
        }
        public static void KillProcess(string name)
        {
            // Each matching process is killed and waited on before the next step, so it is no
            // longer running when the uninstall starts.
            foreach (Process proc in Process.GetProcessesByName(name))
            {
                proc.Kill();
                proc.WaitForExit();
            }

        }
        public static void RemoveSCU62480()
        {
            if (_Status == true)
            {
                InvokeUninstallProgram(_szDisplayName);

                int i = 0;
                // Each pass re-runs detection, then sleeps one second. When the entry is gone, i
                // becomes 24 and then 25, which ends the loop, so there are at most 24 checks,
                // about 24 seconds.
                while ((_Status == true) && (i < 24))
                {
                    DetectSCU62480();
                    Thread.Sleep(1000);
                    if (_Status == false)
                        i = 24;
                    i++;
                }

            }
        }

        private static void InvokeUninstallProgram(string programName)
        {
            // Backslashes and single quotes are escaped for the quoted WQL literal, so a'b becomes
            // a\'b.
            string escapedName = programName.Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher wmiObjects = new ManagementObjectSearcher(
                        string.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'",
                        escapedName));

            foreach (ManagementObject mo in wmiObjects.Get())
            {
                try
                {
                    // The exact name is compared again here, and only a matching product is
                    // uninstalled.
                    if (mo["Name"].ToString() == programName)
                    {
                        // The uint result is compared with 0, so a zero uninstall result lands in
                        // the early return and any other value goes to the throw, which the catch
                        // below also turns into a return.
                        if (0 == (uint)mo.InvokeMethod("Uninstall", null))
                        {
                            return;
                        }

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
