using System;
using System.IO;

namespace Evlarix.Common
{
    /// <summary>
    /// 日志: one file a day, Log\yyyyMMdd.log under the exe's folder, a line for each entry with its
    /// time and level.
    /// </summary>
    public static class Log
    {
        private static readonly object writeLock = new object();

        public static void Information(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Verbose(string message)
        {
            Write("VERBOSE", message);
        }

        private static void Write(string level, string message)
        {
            DateTime now = DateTime.Now;
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine;
            try
            {
                lock (writeLock)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
                // Logging must never stop the program.
            }
        }
    }
}
