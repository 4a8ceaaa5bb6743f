// Stand-in for TELTATRA.BusinessCore's default settings and runtime logger.

using System;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.BusinessCore.Defaults
{
    public class AppSettings : IAppSettings
    {
        /// <summary>
        /// "&lt;program name&gt;.exe.json", beside the program.
        /// </summary>
        public static string AppSettingsFileName => AppDomain.CurrentDomain.FriendlyName + ".exe.json";
    }

    public class RuntimeLogger : ILogger
    {
    }
}
