/*
 * Declares two logging calls: one for a message of a given LogType and one for an exception.
 */
using System;

namespace CertificateHelper.Interfaces;

public interface ILogger
{
    void Log(LogType type, string message);

    void LogException(Exception ex, int externalStackLevel, string message);
} // ILogger
