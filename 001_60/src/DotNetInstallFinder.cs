/*
 * Detects whether .NET Framework 4.8 and the .NET 6 runtimes are present, and stores each verdict
 * as a TRUE/FALSE string value under the HKLM key in BaseKey. IsDot48Installed reads the
 * Framework's Release value and writes value 480. Detect60 runs dotnet.exe --list-runtimes from
 * the x86 path and then from the x64 path, and keeps each listing in Output86 and Output64. It
 * then passes both listings to DotNetVersionCheck, which records each runtime it finds in the
 * static Value fields. The 60 value is reset to FALSE first and becomes TRUE only when all five
 * runtime entries are found.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.Collections.Generic;
using System.IO;

namespace _60
{
    public static class DotNetInstallFinder
    {
        #region Paths and registry values (X86 registry under 64 bit OS != x64 registry hive)

        /// <summary>
        /// Built from the ProgramFiles folder as this process sees it. For a 32-bit process on
        /// 64-bit Windows that folder ends in " (x86)".
        /// </summary>
        public static string Dotnet86Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                                            "\\dotnet\\dotnet.exe";

        /// <summary>
        /// Derived by deleting " (x86)", so C:\Program Files (x86)\dotnet\dotnet.exe becomes
        /// C:\Program Files\dotnet\dotnet.exe. Without that suffix, both paths are equal.
        /// </summary>
        public static string Dotnet64Path = Dotnet86Path.Replace(" (x86)", "");
        /// <summary>
        /// Raw --list-runtimes text for each bitness. An empty string makes DotNetVersionCheck skip
        /// that side.
        /// </summary>
        private static string Output64 = "";
        private static string Output86 = "";

        /// <summary>
        /// The path includes the hive, as Registry.GetValue and SetValue require. It names the same
        /// key that Program opens or creates through Registry.LocalMachine.
        /// </summary>
        public const string BaseKey =
            @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Classes\CLSID\{28348216-4658-427C-AD63-EBADD20F1ED2}";

        public static string ValueNameAllNeededDotNet60 = @"60";
        /// <summary>
        /// Each of these fields is set to a runtime name by DotNetVersionCheck and is never cleared
        /// here. All five must be non-empty for the verdict to be TRUE.
        /// </summary>
        public static string ValueAspNetCore64 = "";
        public static string ValueNETCore64 = "";
        public static string ValueWindowsDesktop64 = "";
        public static string ValueAspNetCore86 = "";
        public static string ValueWindowsDesktop86 = "";

        #endregion

        #region .Net 4.8 examination

        private const string DotNet48Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
        private const string ValueName48 = "480";

        /// <summary>
        /// Writes TRUE under value 480 and returns true when the decimal text of Release starts
        /// with 5. A missing key (GetValue returns null), any other value, or an exception while
        /// reading falls through to FALSE.
        /// </summary>
        public static bool IsDot48Installed()
        {
            try
            {

                // The default "0" is returned when the key exists but has no Release value. A
                // DWORD of 528040 becomes "528040" through ToString and passes the prefix test,
                // while "0" fails it.
                var release = Registry.GetValue(DotNet48Key, "Release", "0");
                if (release != null && release.ToString().StartsWith("5"))
                {
                    Logger.WriteLogEntry("Setting .Net 4.8 framework flag TRUE");
                    Registry.SetValue(BaseKey, ValueName48, "TRUE");

                    return true;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // This is also reached when the TRUE write threw. This write sits outside the try, so
            // a registry failure here propagates to the caller.
            Logger.WriteLogEntry("Setting .Net 4.8 framework flag FALSE");
            Registry.SetValue(BaseKey, ValueName48, "FALSE");

            return false;
        }
        #endregion

        #region .Net 6.0.36 examination
        
        /// <summary>
        /// Probes the x86 dotnet.exe and then the x64 one, updating the 60 flag along the way. It
        /// returns AllGood (0) when DotNetVersionCheck passes and DotnetNonZero (60) when a listing
        /// was obtained but runtimes are missing. It returns RegistryFailure (-2) when an exception
        /// escapes the per-process try blocks.
        /// </summary>
        public static int Detect60(RegistryKey win911Key)
        {
            // exitCode holds each raw process exit code in turn, and is replaced by an ExitCodes
            // value only in the final decision or the outer catch. The per-bitness codes keep
            // SomeThingIsWrong when dotnet exits with 0 but prints nothing.
            var exitCode = ExitCodes.SomeThingIsWrong;
            var exitCodex64 = ExitCodes.SomeThingIsWrong;
            var exitCode86 = ExitCodes.SomeThingIsWrong;

            try
            {
                Logger.WriteLogEntry("Current distribution target version is 6.0.36");
                Logger.WriteLogEntry("Current dotnet.exe (x86) path = " + Dotnet86Path);
                Logger.WriteLogEntry("Current dotnet.exe (x64) path = " + Dotnet64Path);

                // The flag is reset before probing, so a TRUE stored by an earlier run cannot
                // outlive a failed detection. Only the final check writes TRUE.
                Registry.SetValue(BaseKey, ValueNameAllNeededDotNet60, "FALSE");

                #region 32-bit Dotnet 6.0 detection

                if (File.Exists(Dotnet86Path))
                {
                    // RedirectStandardOutput requires UseShellExecute to be false. The using
                    // declaration disposes the process when this if block ends.
                    using var process = new Process
                    {
                        StartInfo =
                        {
                            FileName = Dotnet86Path,
                            Arguments = "--list-runtimes",
                            UseShellExecute = false,
                            RedirectStandardOutput = true
                        }
                    };

                    try
                    {
                        Logger.WriteLogEntry("Attempting to execute Dotnet.exe (x86)");

                        process.Start();
                        // ReadToEnd runs before WaitForExit so that a long listing cannot fill the
                        // pipe and stall dotnet while this thread waits for it to exit.
                        Output86 = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();

                        exitCode = process.ExitCode;

                        if (exitCode == 0)
                        {
                            Logger.WriteLogEntry("Dotnet.exe (x86) executed successfully and returned - ExitCode = 0");
                            if (!string.IsNullOrEmpty(Output86))
                            {
                                exitCode86 = ExitCodes.AllGoodx86;
                            }
                        }
                        else
                        {
                            Logger.WriteLogEntry("60.exe setting flag FALSE due to Dotnet.exe (x86) - ExitCode != 0");

                            exitCode86 = ExitCodes.DotnetNonZero;
                            SetFlag("FALSE");
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLogEntry("Did NOT detect 'Microsoft.AspNetCore.App 6.x X86");
                        Logger.WriteLogEntry("Did NOT detect 'Microsoft.WindowsDesktop.App 6.x X86");
                        Logger.WriteLogEntry("60.exe setting flag FALSE due to Dotnet.exe (x86) - Exception");
                        SetFlag("FALSE");

                        exitCode86 = ExitCodes.DotNetExceptions;
                    }

                }
                else
                {
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.AspNetCore.App 6.x X86");
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.WindowsDesktop.App 6.x X86");
                    Logger.WriteLogEntry("Dotnet.exe (x86) is not installed");

                    SetFlag("FALSE");
                    exitCode86 = ExitCodes.NoDotNet86Installed;
                }

                #endregion

                #region 64-bit Dotnet 6.0 detection

                // The same probe runs for the x64 path even when the x86 probe failed. Its exit
                // code overwrites exitCode.
                if (File.Exists(Dotnet64Path))
                {
                    using var process = new Process
                    {
                        StartInfo =
                        {
                            FileName = Dotnet64Path,
                            Arguments = "--list-runtimes",
                            UseShellExecute = false,
                            RedirectStandardOutput = true
                        }
                    };

                    try
                    {
                        Logger.WriteLogEntry("Attempting to execute Dotnet.exe (x64)");

                        process.Start();
                        Output64 = process.StandardOutput.ReadToEnd();
                        process.WaitForExit();

                        exitCode = process.ExitCode;

                        if (exitCode == 0 )
                        {
                            Logger.WriteLogEntry("Dotnet.exe (x64) executed successfully and returned - ExitCode = 0");
                            if (!string.IsNullOrEmpty(Output64))
                            {
                                exitCodex64 = ExitCodes.AllGoodx64;
                            }
                        }
                        else
                        {
                            Logger.WriteLogEntry("60.exe setting flag FALSE due to Dotnet.exe (x64) - ExitCode != 0");

                            exitCodex64 = ExitCodes.DotnetNonZero;
                            SetFlag("FALSE");
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLogEntry("Did NOT detect 'Microsoft.AspNetCore.App 6.x X64");
                        Logger.WriteLogEntry("Did NOT detect 'Microsoft.NETCore.App 6.x X64");
                        Logger.WriteLogEntry("Did NOT detect 'Microsoft.WindowsDesktop.App 6.x X64");
                        Logger.WriteLogEntry("60.exe setting flag FALSE due to Dotnet.exe (x64) - Exception");
                        SetFlag("FALSE");

                        exitCodex64 = ExitCodes.DotNetExceptions;
                    }

                }
                else
                {
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.AspNetCore.App 6.x X64");
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.NETCore.App 6.x X64");
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.WindowsDesktop.App 6.x X64");
                    Logger.WriteLogEntry("Dotnet.exe (x64) is not installed");

                    SetFlag("FALSE");
                    exitCodex64 = ExitCodes.NoDotNet64Installed;
                }

                #endregion

                // Output from either side is enough to reach the runtime check, but
                // DotNetVersionCheck needs entries from both listings. For example, an x64 listing
                // with all three runtimes and no x86 listing still yields FALSE and DotnetNonZero.
                if (exitCode86 == ExitCodes.AllGoodx86 || exitCodex64 == ExitCodes.AllGoodx64)

                {
                    if (DotNetVersionCheck(Output64, Output86))
                    {
                        Logger.WriteLogEntry("60.exe setting flag TRUE - detected all requirements");

                        SetFlag("TRUE");
                        exitCode = ExitCodes.AllGood;
                    }
                    else
                    {
                        Logger.WriteLogEntry("60.exe setting flag FALSE - did not detect requirements");

                        SetFlag("FALSE");
                        exitCode = ExitCodes.DotnetNonZero;
                    }
                }
                else
                {
                    // No flag write is needed here, because the flag was reset to FALSE at the
                    // start.
                    Logger.WriteLogEntry("60.exe setting flag FALSE - did not detect any required .Net 6.0 installed");
                }
            }

            catch (Exception ex)
            {
                // Each process run has its own catch, so registry or log failures land here. This
                // SetFlag is unguarded and can throw again to the caller.
                Logger.WriteLogEntry("Exception accessing the registry");
                SetFlag("FALSE");

                exitCode = ExitCodes.RegistryFailure;
            }

            return exitCode;
        }



        #region Dotnet 6.0 version check

        /// <summary>
        /// Upper-cases both listings so that matching ignores case, records each required runtime
        /// it finds, and returns true only when all five are set. The five are AspNetCore, NETCore
        /// and WindowsDesktop from x64, plus AspNetCore and WindowsDesktop from x86.
        /// </summary>
        private static bool DotNetVersionCheck(string installedDotNet6x64, string installedDotNet6x86)
        {
            installedDotNet6x64 = installedDotNet6x64.ToUpper();
            installedDotNet6x86 = installedDotNet6x86.ToUpper();

            if (!string.IsNullOrEmpty(installedDotNet6x64))
            {
                // Matches the name followed by " 6.", so the line MICROSOFT.ASPNETCORE.APP 6.0.36
                // [path] passes, as does any other 6.x version. A 7.0.0 or 16.0 entry does not
                // match.
                if (installedDotNet6x64.Contains("MICROSOFT.ASPNETCORE.APP 6."))
                {
                    Logger.WriteLogEntry("Found 'Microsoft.AspNetCore.App 6.x X64");
                    ValueAspNetCore64 = "Microsoft.AspNetCore.App";
                }
                else
                {
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.AspNetCore.App 6.x X64");
                }

                if (installedDotNet6x64.Contains("MICROSOFT.NETCORE.APP 6."))

                {
                    Logger.WriteLogEntry("Found 'Microsoft.NETCore.App 6.x X64");
                    ValueNETCore64 = "Microsoft.NETCore.App";
                }
                else
                {
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.NETCore.App 6.x X64");
                }

                if (installedDotNet6x64.Contains("MICROSOFT.WINDOWSDESKTOP.APP 6."))

                {
                    Logger.WriteLogEntry("Found 'Microsoft.WindowsDesktop.App 6.x X64");
                    ValueWindowsDesktop64 = "Microsoft.WindowsDesktop.App";
                }
                else
                {
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.WindowsDesktop.App 6.x X64");
                }
            }

            // The x86 listing is checked only for AspNetCore and WindowsDesktop.
            if (!string.IsNullOrEmpty(installedDotNet6x86))
            {
                if (installedDotNet6x86.Contains("MICROSOFT.ASPNETCORE.APP 6."))
                {
                    Logger.WriteLogEntry("Found 'Microsoft.AspNetCore.App 6.x X86");
                    ValueAspNetCore86 = "Microsoft.AspNetCore.App";
                }
                else
                {
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.AspNetCore.App 6.x X86");
                }

                if (installedDotNet6x86.Contains("MICROSOFT.WINDOWSDESKTOP.APP 6."))

                {
                    Logger.WriteLogEntry("Found 'Microsoft.WindowsDesktop.App 6.x X86");
                    ValueWindowsDesktop86 = "Microsoft.WindowsDesktop.App";
                }
                else
                {
                    Logger.WriteLogEntry("Did NOT detect 'Microsoft.WindowsDesktop.App 6.x X86");
                }
            }

            if (!string.IsNullOrEmpty(ValueAspNetCore64) && !string.IsNullOrEmpty(ValueNETCore64) &&
                !string.IsNullOrEmpty(ValueWindowsDesktop64) &&
                !string.IsNullOrEmpty(ValueAspNetCore86) && !string.IsNullOrEmpty(ValueWindowsDesktop86))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region MISCELLANEOUS SUPPORT METHODS

        /// <summary>
        /// Writes the overall .NET 6 verdict to value 60 under BaseKey. Callers pass "TRUE" or
        /// "FALSE".
        /// </summary>
        public static void SetFlag(string value)
        {
            Registry.SetValue(BaseKey, ValueNameAllNeededDotNet60, value);
        }

        /// <summary>
        /// Returns the value names of an HKLM subkey, or an empty list when the key is missing or
        /// has no values. The key is opened writable, exceptions are printed to the console and
        /// rethrown, and the finally block closes the key on every path.
        /// </summary>
        private static List<string> GetKeyValueFromRegistry(string key)
        {
            RegistryKey localKey = null;
            try
            {
                localKey = Registry.LocalMachine.OpenSubKey(key, true);
                if (localKey != null)
                {
                    var names = localKey.GetValueNames();
                    if (names.Length > 0)
                    {
                        return new List<string>(names);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
            finally
            {
                localKey?.Close();
            }

            return new List<string>();
        }

        #endregion
        #endregion
    }
}
