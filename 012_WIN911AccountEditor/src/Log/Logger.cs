using CertificateHelper;
using CertificateHelper.Interfaces;

namespace WIN_911_Account_Editor.Log
{
    /// <summary>
    /// The application's logger: every entry goes through FileLogger.WriteLogEntry to its one log
    /// file.
    /// </summary>
    public class Logger : FileLogger
    {
        /// <summary>
        /// Starts this session's entries after a blank separator line.
        /// </summary>
        public void InitializeLogger(IAppSettings settings)
        {
            WriteLogEntry("");
        }

        public void DoLog(LogType type, int externalStackLevel, int eventId, string message)
        {
            Log(type, externalStackLevel, eventId, message);
        }
    }
}
