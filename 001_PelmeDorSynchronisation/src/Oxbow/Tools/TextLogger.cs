using System;
using System.IO;

namespace Oxbow.Tools
{
    /// <summary>
    /// Appends time-stamped lines to "&lt;Prefix&gt;Log.txt" beside the program. Logging never
    /// throws: a line that can't be written is dropped.
    /// </summary>
    public static class TextLogger
    {
        private static readonly object fileLock = new object();

        /// <summary>
        /// Names the log file and starts each line.
        /// </summary>
        public static string Prefix { get; set; } = "";

        public static void Log(string text)
        {
            try
            {
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Prefix + "Log.txt");
                lock (fileLock)
                {
                    File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}", DateTime.Now, Prefix, text, Environment.NewLine));
                }
            }
            catch
            {
            }
        }

        public static void Log(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void Log(Exception exception)
        {
            Log(exception.ToString());
        }

        public static void Log(Exception exception, string text)
        {
            Log(text + ": " + exception);
        }

        /// <summary>
        /// Logs only in a debug build.
        /// </summary>
        public static void LogIfDebugging(string text)
        {
#if DEBUG
            Log(text);
#endif
        }
    }
}
