/*
 * Implements the logger interface by appending timestamped lines to a fixed-name file in the temp
 * folder. Every Log overload, every LogException overload and the message form of LogTrace pass
 * through the static WriteLogEntry. They ignore log type, stack level and event id. Format
 * overloads run string.Format first, and exception overloads append the exception text after a
 * blank line. Bare trace, start and finish calls and the redaction-list methods do nothing.
 */
using System;
using System.IO;
using CertificateHelper.Interfaces;

namespace CertificateHelper;

public class FileLogger : ILogger
{
    /// <summary>
    /// Static, so one lock serialises appends from every instance within the process.
    /// </summary>
    private static readonly object WriterLock = new();

    public static void WriteLogEntry(string entry)
    {
        // The catch swallows any failure, so WriteLogEntry itself does not throw to its caller.
        try
        {
            lock (WriterLock)
            {
                // Opens, appends and disposes the file on each entry, creating it if absent;
                // nothing stays open between calls.
                using var w = File.AppendText(Path.GetTempPath() + @"TorbeTix Security Configuration.log");

                // An empty entry writes a bare empty line with no timestamp; a null entry throws
                // on Length and is swallowed below.
                if (entry.Length == 0)
                {
                    w.WriteLine("");
                }
                else
                {
                    // Writes local time, then " - ", then the entry, so "Decryption Error" becomes
                    // "<current time> - Decryption Error".
                    w.WriteLine("{0} - {1}", DateTime.Now, entry);
                }
            } // lock
        }
        catch (Exception)
        {
            // At least, try
        } // catch
    } // WriteLogEntry

    public void Log(LogType type, string message)
    {
        WriteLogEntry(message);
    }

    /// <summary>
    /// string.Format runs outside WriteLogEntry's try, so a bad format string or too few args
    /// throws FormatException to the caller.
    /// </summary>
    public void Log(LogType type, string messageFormat, params object[] args)
    {
        WriteLogEntry(string.Format(messageFormat, args));
    }

    public void Log(LogType type, int externalStackLevel, string message)
    {
        WriteLogEntry(message);
    }

    public void Log(LogType type, int externalStackLevel, string messageFormat, params object[] args)
    {
        WriteLogEntry(string.Format(messageFormat, args));
    }

    public void Log(LogType type, int externalStackLevel, int eventId, string message)
    {
        WriteLogEntry(message);
    }

    public void Log(LogType type, int externalStackLevel, int eventId, string messageFormat, params object[] args)
    {
        WriteLogEntry(string.Format(messageFormat, args));
    }

    /// <summary>
    /// No-op, so nothing is recorded for trace calls without a message.
    /// </summary>
    public void LogTrace(int externalStackLevel = 0)
    {
    }

    public void LogTrace(int externalStackLevel, int eventId)
    {
    }

    public void LogTrace(int externalStackLevel, int eventId, string message)
    {
        WriteLogEntry(message);
    }

    public void LogStart(int externalStackLevel = 0)
    {
    }

    public void LogFinish(int externalStackLevel = 0)
    {
    }

    public void LogException(Exception ex, int externalStackLevel = 0)
    {
        WriteLogEntry(ex.ToString());
    }

    public void LogException(Exception ex, int externalStackLevel, string message)
    {
        // Writes the message, a blank line, then the exception's full ToString including its stack
        // trace.
        WriteLogEntry($"{message}\n\n{ex}");
    }

    public void LogException(Exception ex, int externalStackLevel, string messageFormat, params object[] args)
    {
        WriteLogEntry(string.Format(messageFormat, args) + $"\n\n{ex}");
    }

    public void LogException(Exception ex, int externalStackLevel, int eventId)
    {
        WriteLogEntry(ex.ToString());
    }

    public void LogException(Exception ex, int externalStackLevel, int eventId, string message)
    {
        WriteLogEntry($"{message}\n\n{ex}");
    }

    public void LogException(Exception ex, int externalStackLevel, int eventId, string messageFormat, params object[] args)
    {
        WriteLogEntry(string.Format(messageFormat, args) + $"\n\n{ex}");
    }

    /// <summary>
    /// Redaction is not applied; entries are written unaltered.
    /// </summary>
    public void AddToRedactedList(string redactedItem)
    {
    }

    public void RemoveFromRedactedList(string redactedItem)
    {
    }
}
