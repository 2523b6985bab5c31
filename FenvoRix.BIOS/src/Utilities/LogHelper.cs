/*
 * Appends level-tagged, timestamped lines to a per-day file. InitializeLogging must run first,
 * because it sets both the folder and the enabled flag, and Write does nothing while disabled. All
 * three level methods funnel into Write, which holds one lock per line so concurrent callers never
 * interleave their output.
 */
using System.IO;
using System.Reflection;

namespace FenvoRix.Utilities
{
    /// <summary>
    /// Plain file log: one timestamped line a call, in a daily file under
    /// %LOCALAPPDATA%\&lt;entry assembly&gt;\Logs. Nothing is written until InitializeLogging(true).
    /// </summary>
    public static class LogHelper
    {
        private static readonly object s_lock = new object();
        private static bool s_enabled = false;
        private static string s_logFolder;

        public static void InitializeLogging(bool enabled)
        {
            // When no entry assembly is available, the folder name falls back to FenvoRix.
            string appName = Assembly.GetEntryAssembly()?.GetName().Name ?? "FenvoRix";
            s_logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName, "Logs");
            s_enabled = enabled;
        }

        public static void Information(string message)
        {
            Write("INF", message);
        }

        public static void Warning(string message)
        {
            Write("WRN", message);
        }

        public static void Error(string message)
        {
            Write("ERR", message);
        }

        private static void Write(string level, string message)
        {
            if (!s_enabled)
            {
                return;
            }

            // The time is read once, so the file name and the line's timestamp always come from
            // the same instant and a line is never filed under another day.
            DateTime now = DateTime.Now;
            lock (s_lock)
            {
                try
                {
                    // This does nothing when the folder exists, and it recreates the folder if it
                    // was deleted while the program runs.
                    Directory.CreateDirectory(s_logFolder);
                    File.AppendAllText(Path.Combine(s_logFolder, $"{now:yyyyMMdd}.log"), $"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
                }
                catch (IOException)
                {
                    // A log that can't be written never stops the caller.
                }
            }
        }
    }
}
