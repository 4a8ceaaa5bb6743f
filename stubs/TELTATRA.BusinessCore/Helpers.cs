// Stand-in for TELTATRA.BusinessCore's static logger, which writes to the console here.

using System;
using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.BusinessCore.Helpers
{
    public enum LogType
    {
        Info,
        Error
    }

    public static class Logger
    {
        /// <summary>
        /// The console needs no settings.
        /// </summary>
        public static void InitializeLogger(IAppSettings appSettings)
        {
        }

        public static void Log(LogType type, string message)
        {
            Console.WriteLine($"{DateTime.Now} - {type} - {message}");
        }

        public static void LogException(Exception ex, string message = null)
        {
            Log(LogType.Error, message == null ? ex.ToString() : $"{message}\n\n{ex}");
        }
    }
}
