/*
 * Formats debug and info messages into timestamped lines and appends them to a log file. A shared
 * lock keeps writes from interleaving, and nothing is written until SetLogger has set the file
 * name.
 */
using System;
using System.IO;

namespace Jalvatec.GS.Logger
{
    /// <summary>
    /// Plain log: one line a call (time, level, class and message), appended to the file named after SetLogger's name.
    /// </summary>
    public static class Log
    {
        private static readonly object logLock = new object();
        private static string logFile;

        public static void SetLogger(string name)
        {
            // For example, "server" becomes server.log; calling this again sends later lines to
            // the new file.
            logFile = name + ".log";
        }

        public static void d(string className, string format, params object[] args)
        {
            write("D", className, format, args);
        }

        public static void i(string className, string format, params object[] args)
        {
            write("I", className, format, args);
        }

        private static void write(string level, string className, string format, object[] args)
        {
            // Without args the format is used verbatim, so braces in a plain message don't make
            // string.Format throw.
            string message = args.Length > 0 ? string.Format(format, args) : format;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}{4}", DateTime.Now, level, className, message, Environment.NewLine);

            lock (logLock)
            {
                if (logFile != null)
                    File.AppendAllText(logFile, line);
            }
        }
    }
}
