/*
 * Entry point: ensures that the key DotNetInstallFinder writes to exists under the WOW6432Node
 * branch of HKLM. It then records the .NET Framework 4.8 flag, runs the .NET 6 detection and exits
 * with that result. Registry problems end the process with an ExitCodes value instead.
 */
using System;
using System.Reflection;
using _60;
using Microsoft.Win32;

namespace _60
{

    class Program
    {
        static void Main(string[] args)
        {



            var programVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            Logger.WriteLogEntry("**** 60.exe Version " + programVersion + " Starting Session ****");

            //As this is a 32-bit app running on a 64-bit O/S will use the WOW6432Node node

            var swKey = @"SOFTWARE\WOW6432Node\Classes\CLSID";
            var key = @"SOFTWARE\WOW6432Node\Classes\CLSID\{28348216-4658-427C-AD63-EBADD20F1ED2}";

            RegistryKey regKey = null;
            RegistryKey regParent = null;
            try
            {
                // A null parent exits with SomeThingIsWrong (911). An exception thrown here lands
                // in the catch and exits with RegistryFailure (-2).
                regParent = Registry.LocalMachine.OpenSubKey(swKey, false);
                if (regParent != null)

                                    {
                    // Opened writable and created only when absent, because DotNetInstallFinder
                    // writes values 480 and 60 under this same key.
                    regKey = Registry.LocalMachine.OpenSubKey(key, true);

                    if (regKey == null)
                    {
                        Logger.WriteLogEntry("Attempt to create non-existing TELTATRA primary key");
                        regKey = Registry.LocalMachine.CreateSubKey(key);
                    }

                    if (regKey != null)
                    {
                        // The result only selects a log line, and Detect60 runs either way.
                        if (!DotNetInstallFinder.IsDot48Installed())
                        {
                            Logger.WriteLogEntry("No .Net 4.8 Framework detected - checking .Net 6.0");
                        }
                       
                        var exitCode = DotNetInstallFinder.Detect60(regKey);

                        Logger.WriteLogEntry("60.exe Session Shutting Down");
                        // The Detect60 code becomes the process exit code.
                        Environment.Exit(exitCode);
                    }
                    else
                    {
                        Logger.WriteLogEntry("Failed to create registry key - Aborting execution");
                        Environment.Exit(ExitCodes.RegistryFailure);
                    }
                }
                else
                {
                    Logger.WriteLogEntry("Failed to access registry parent key - Aborting execution");
                    Environment.Exit(ExitCodes.SomeThingIsWrong);
                }

            }
            catch (Exception ex)
            {
                Logger.WriteLogEntry("Exception accessing registry parent key - Aborting execution");
                Environment.Exit(ExitCodes.RegistryFailure);
            }
            finally
            {
                regParent?.Close();
                regKey?.Close();
            }

            
        }
    }
}
