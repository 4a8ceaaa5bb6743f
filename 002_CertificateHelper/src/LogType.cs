/*
 * Lists the three LogType values that ILogger.Log takes: INFO, ERROR and FILE.
 */
namespace CertificateHelper;

public enum LogType
{
    INFO,
    ERROR,
    FILE
} // LogType
