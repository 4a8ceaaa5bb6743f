/*
 * Appends each entry to a fixed log file in the temp folder, prefixed with the local time and
 * reopening the file on every call. An empty entry writes a blank line.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace _60
{
    public static class Logger
    {
        public static void WriteLogEntry(string entry)
        {
            using (StreamWriter sw = File.AppendText(Path.GetTempPath() + "TELTATRA Detector.log"))
            {
                if (entry.Length == 0)
                {
                    sw.WriteLine("");
                }
                else
                {
                    sw.WriteLine("{0} - {1}", DateTime.Now, entry);
                }
            }
        }
    }
}
