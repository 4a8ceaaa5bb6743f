/*
 * Looks up a fixed display name under a 32-bit uninstall registry key; if it matches, ends all
 * processes with a fixed name, asks WMI to uninstall the matching product and polls the registry
 * until the entry is gone, otherwise it beeps. DetectCU4209 sets the shared _Status and
 * _szDisplayName that RemoveCU4209 reads, so it must run first.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Threading;
using Microsoft.Win32;

namespace CU4209U;

internal class Program
{
    private static bool _Status = false;

    private static string _szDisplayName = "TELTATRA Contacts Utility 2020";

    private static string _szProcessName = "ContactsUtility";

    private static void Main(string[] args)
    {
        DetectCU4209();

        if (_Status)
        {
            KillProcess(_szProcessName);

            RemoveCU4209();
        }
        else
        {
            Console.Beep(1000, 500);
        }
    }

    private static void DetectCU4209()
    {
        // A missing key, missing value or non-string value all make this comparison false.
        _Status = (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{BB2D024B-4522-4BEF-ACC6-7A387CB4F98B}", "DisplayName", "") as string) == "TELTATRA Contacts Utility 2020";
        if (_Status)
        {
            _szDisplayName = "TELTATRA Contacts Utility 2020";
        }
        else
        {
            _szDisplayName = "";
        }
    }

    public static void KillProcess(string name)
    {
        Process[] processesByName = Process.GetProcessesByName(name);
        foreach (Process process in processesByName)
        {
            process.Kill();
            // Waiting here means the uninstall starts only after each process has ended.
            process.WaitForExit();
        }
    }

    public static void RemoveCU4209()
    {
        if (_Status)
        {
            InvokeUninstallProgram(_szDisplayName);
            int i = 0;
            // Re-reads the registry at most 24 times about 1.1 s apart, roughly 26 s, stopping
            // early once the entry is gone.
            while (_Status && i < 24)
            {
                DetectCU4209();
                Thread.Sleep(1100);
                if (!_Status)
                {
                    i = 24;
                }
                i++;
            }
        }
    }

    private static void InvokeUninstallProgram(string programName)
    {
        // Doubles backslashes and escapes single quotes so the name fits inside the quoted WQL
        // literal.
        string escapedName = programName.Replace("\\", "\\\\").Replace("'", "\\'");
        ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher($"SELECT * FROM Win32_Product WHERE Name = '{escapedName}'");
        foreach (ManagementObject managementObject in managementObjectSearcher.Get())
        {
            try
            {
                if (managementObject["Name"].ToString() == programName)
                {
                    // Uninstall returns 0 on success; any other code throws, and the catch below
                    // ends the search either way.
                    if ((uint)managementObject.InvokeMethod("Uninstall", null) == 0)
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
