/*
 * Builds the application's configuration and reads typed values from it. Unless a configuration is
 * injected, one is assembled from JSON files beside the executing assembly. Lookup and conversion
 * exceptions are logged and turned into a default or an error result. The settings file name is
 * process-wide static state guarded by a lock. Set AppSettingsFileName before constructing
 * AppSettings with a null configuration, because the constructor reads it once while loading. The
 * string constants are key names for callers to pass to the value readers.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security;
using Microsoft.Extensions.Configuration;
using CertificateHelper;
using CertificateHelper.Interfaces;
using WIN_911_Account_Editor.Log;

namespace WIN_911_Account_Editor.Settings
{
    public class AppSettings : IAppSettings, IBaseSettings
    {
        /// <summary>
        /// Serialises reads and writes of _globalSettingsFileName between the static setter and
        /// GetAppSettingsFileName.
        /// </summary>
        private static readonly object _lock = new object();
        private static string? _globalSettingsFileName;
        public IConfiguration Configuration { get; }
        public const string IsSecureKey = "WCFSecure";
        public const string SecurityTurnOnValue = "TRUE";
        public const string IsSecureDefaultValue = "TRUE";

        /// <summary>
        /// Reading never yields a blank name: an unset or whitespace value falls back to the
        /// process-derived default built in GetAppSettingsFileName.
        /// </summary>
        public static string AppSettingsFileName
        {
            get { return GetAppSettingsFileName(); }
            set
            {
                lock (_lock)
                {
                    _globalSettingsFileName = value;
                }
            }
        }


        public const string NavigationModuleType = "Navigation";
        public const string AppSettingsDebugFileName = "appsettings.debug.json";
        public const string IsAppServerKey = "IsAppServer";
        public const string NavigationMachineNameKey = "NavigationMachineName";
        public const string ModuleMachineNameKey = "ModuleMachineName";
        public const string LicenseSourceKey = "LicenseSource";
        public const string NavigationPortKey = "NavigationPort";
        public const string MinPortValueKey = "MinPort";
        public const string MaxPortValueKey = "MaxPort";
        public const string LogSourceKey = "LogSource";
        public const string LogNameKey = "LogName";
        public const string SystemNameKey = "System";
        public const string PeerGroupNameKey = "PeerGroup";
        public const string Http2InitialConnectionWindowSizeKey = "Http2InitialConnectionWindowSize";
        public const string Http2InitialStreamWindowSize = "Http2InitialStreamWindowSize";
        public const string MaxReceiveMessageSizeKey = "MaxReceiveMessageSize";
        public const string MaxSendMessageSizeKey = "MaxSendMessageSize";
        /// <summary>
        /// 100 × 1024 × 1024 bytes, that is 100 MiB.
        /// </summary>
        public const int DefaultMessageByteSize = 104857600;

        public const string PortKey = "Port";
        protected readonly ILogger Logger;

        public bool IsSecure
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A null logger is replaced by a new Logger, and a null configuration is loaded from disk
        /// using whatever AppSettingsFileName holds at this moment.
        /// </summary>
        public AppSettings(IConfiguration? configuration, ILogger? logger)
        {
            Logger = logger ?? new WIN_911_Account_Editor.Log.Logger();
            Configuration = configuration ?? LoadAppSettings(null);
        }

        /// <summary>
        /// A missing key yields defaultValue. A stored value that cannot convert to T (say "abc"
        /// for an int) throws, is logged here and also yields defaultValue, so the caller cannot
        /// tell the two cases apart.
        /// </summary>
        public T TryGetValue<T>(string key, T defaultValue)
        {
            try
            {
                return Configuration.GetValue(key, defaultValue);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, 0, "Error getting AppSettings value for key '" + key + "'");
                return defaultValue;
            }
        }

        /// <summary>
        /// Same lookup as TryGetValue, but a conversion failure is logged and handed back inside
        /// the GenericResult instead of being hidden behind the default.
        /// </summary>
        public GenericResult<T> GetValue<T>(string key, T defaultValue)
        {
            try
            {
                return new GenericResult<T>(Configuration.GetValue(key, defaultValue));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, 0, "Error getting AppSettings value for key '" + key + "'");
                return new GenericResult<T>(ex);
            }
        }

        /// <summary>
        /// Sources added later override the same keys from earlier ones. Precedence therefore runs
        /// appsettings.json, then the chosen settings file, then every *.exe.json in the directory,
        /// with appsettings.debug.json winning last. Every file is optional, so a missing one is
        /// skipped rather than failing the build.
        /// </summary>
        private IConfiguration LoadAppSettings(string? settingsFileName)
        {
            string settingsFile = string.IsNullOrWhiteSpace(settingsFileName)
                ? AppSettingsFileName
                : settingsFileName;
            string physicalPath = GetSettingsDirectory();
            FileLogger.WriteLogEntry("Loading " + settingsFile + " from " + physicalPath);

            var builder = new ConfigurationBuilder()
                .SetBasePath(physicalPath)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .AddJsonFile(settingsFile, optional: true, reloadOnChange: true);
            //  Look for any remote settings
            var files = Directory.GetFiles(physicalPath, "*.exe.json", SearchOption.TopDirectoryOnly);
            // Only bare file names are added because SetBasePath already roots them. The chosen
            // settings file may match this pattern and be added a second time, this time without
            // reload.
            foreach (var file in files)
            {
                builder = builder.AddJsonFile(Path.GetFileName(file), optional: true);
            }

            builder = builder.AddJsonFile(AppSettingsDebugFileName, optional: true);

            //  Finish the builder and return it's value
            return builder.Build();
        }

        /// <summary>
        /// Cuts the executing assembly's location at its last back-slash, so "C:\App\Editor.dll"
        /// gives "C:\App". A path without a back-slash makes LastIndexOf return -1, and Substring
        /// then throws.
        /// </summary>
        private string GetSettingsDirectory()
        {
            var path = Assembly.GetExecutingAssembly().Location;
            var pos = path.LastIndexOf('\\');
            return path.Substring(0, pos);
        }

        /// <summary>
        /// With no name set, the default is FriendlyName followed by ".exe.json", so a FriendlyName
        /// of "Editor" gives "Editor.exe.json".
        /// </summary>
        private static string GetAppSettingsFileName()
        {
            lock (_lock)
            {
                var result = _globalSettingsFileName;
                return !string.IsNullOrWhiteSpace(result)
                    ? result
                    : AppDomain.CurrentDomain.FriendlyName +
                      ".exe" +
                      ".json";
            }
        }
    }
}
