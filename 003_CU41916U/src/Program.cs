using System;
using Microsoft.Win32;
using System.Threading;
using System.Diagnostics;
using System.Management;


namespace CU41916U
{
    class Program
    {
        static private bool      _Status        = false   ;
        static private string    _szDisplayName = "TELTATRA Contacts Utility 2020";
        static private string    _szProcessName = "ContactsUtility"             ;

        static void Main(string[] args)
        {
            // Detect the installation of Contacts Utility
            DetectCU41916();

            // If Contacts Utility is present, remove it
            if( _Status )
            {
                // The process is stopped before the uninstall starts, so the uninstaller does not
                // find its files still in use.
                KillProcess( _szProcessName );
                RemoveCU41916();
            }
            else
                // Else, alert the user with a beep
                Console.Beep( 1000, 900 );
        }

        /* =======================================================================
        ---------------------------------------------------------------------------

           Class Functions

        ---------------------------------------------------------------------------
        ========================================================================== */

        /* =======================================================================
        ---------------------------------------------------------------------------

           Function:   DetectCU41916()

           Purpose:    To detect whether CU is installed.  If it is, set the 
                       _Status flag to true.

           Note:       The hive value is 32-bit. 
                       It may have to be changed in future releases!

        ---------------------------------------------------------------------------
        ========================================================================== */
        private static void DetectCU41916()
        {
            // This reads the 32-bit registry view of one fixed uninstall key. A missing value
            // returns the "" default, and a missing key returns null. "as string" turns a value of
            // any other type into null. In all three cases the comparison below is false.
            string DisplayName = Registry.GetValue( @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{D1256E78-3D43-41BE-B6F9-FE49AA5B69CE}", "DisplayName", "") as string;
            _Status = (DisplayName == "TELTATRA Contacts Utility 2020");

            // _szDisplayName is the name later passed to the WMI search. When the product is
            // absent it is set to empty.
            if( _Status ) 
                _szDisplayName = "TELTATRA Contacts Utility 2020";
            else
                _szDisplayName = "";
        }

        /* =======================================================================
        ---------------------------------------------------------------------------

           Function:   KillProcess( process name )

           Purpose:    To make sure that a process is terminated before the
                       uninstall method is called.

        ---------------------------------------------------------------------------
        ========================================================================== */
        public static void KillProcess( string name )
        {
            // GetProcessesByName takes the name without ".exe". When nothing is running the array
            // is empty and nothing happens.
            foreach( Process process in Process.GetProcessesByName ( name ) ) 
            {
                process.Kill(); 
                // Waiting for each process to exit means none of them is still shutting down when
                // the uninstall is invoked.
                process.WaitForExit();
            }

            return;
        }

        /* =======================================================================
        ---------------------------------------------------------------------------

           Function:   RemoveCU41916()

           Purpose:    To remove Contacts Utility which is synonymous with the 
                       program "TELTATRA Contacts Utility 2020"

        ---------------------------------------------------------------------------
        ========================================================================== */
        public static void RemoveCU41916()
        {
            if(_Status)
            {
                InvokeUninstallProgram( _szDisplayName );

                // There are at most 24 passes of 2500 ms each, about 60 seconds. The loop ends
                // early once detection reports the product is gone.
                for(int i = 0; (_Status == true) && (i < 24); i++ )
                {
                    // Pause and give the uninstall process a chance to complete
                    DetectCU41916();
                    // Detection runs before the pause, so each check sees the state left by the
                    // previous pause.
                    Thread.Sleep(2500);

                    // If the detection process reports that the Contacts 
                    // Utility is no longer present, terminate the loop
                    if( _Status == false )
                    {
                        i = 24;
                    }
                }
            }
        }

        /* =======================================================================
        ---------------------------------------------------------------------------

           Function:   InvokeUninstallProgram()

           Purpose:    To scan the list of installed programs on this device
                       and invoke uninstall for the selected program name

        ---------------------------------------------------------------------------
        ========================================================================== */
        private static void InvokeUninstallProgram(String programName)
        {
            // Backslashes and single quotes are escaped for the quoted WQL literal. Backslashes go
            // first so that the escape added for a quote is not doubled. For example, O'Neil
            // becomes O\'Neil.
            string escapedName = (programName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            ManagementObjectSearcher objMOS = new ManagementObjectSearcher(String.Format("SELECT * FROM Win32_Product WHERE Name = '{0}'", escapedName));
            foreach (ManagementObject objManagementObject in objMOS.Get())
            {
                try
                {
                    // The returned name is compared with the unescaped name the caller passed in.
                    if ( objManagementObject["Name"].ToString() == programName )
                    {
                        if ( (uint)objManagementObject.InvokeMethod("Uninstall", null) == 0 )
                        {
                            return;
                        }

                        throw new Exception("Unable to uninstall a targeted component of TELTATRA" );
                    }
                }
                catch
                {
                    // Any failure ends the search silently. The caller still polls for removal
                    // afterwards.
                    return; 
                }

            }
        }
    }
}
