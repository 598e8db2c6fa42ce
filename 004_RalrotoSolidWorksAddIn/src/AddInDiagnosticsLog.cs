/*
 * Appends timestamped, level-tagged lines to a UTF-8 log file beside the add-in assembly, with all
 * writes serialised by one lock. Before each append, a file larger than the size limit is deleted,
 * so the log restarts instead of growing without bound. Warnings and errors put a bracketed error
 * code ahead of the message. I/O, permission, security and argument exceptions are swallowed so
 * that logging cannot stop the command that called it.
 */
using System;
using System.IO;
using System.Security;
using System.Text;

namespace Ralroto.SolidWorksAddIn
{
    internal static class AddInDiagnosticsLog
    {
        private static readonly object SyncRoot = new object();
        private const long MaximumLogBytes = 262144;
        private const string LogFileName = "RALROTO-AddIn.log";

        public static void WriteInfo(string message)
        {
            Write("INFO", message);
        }

        public static void WriteWarning(string errorCode, string message)
        {
            Write("WARN", "[" + errorCode + "] " + message);
        }

        public static void WriteError(string errorCode, string message)
        {
            Write("ERROR", "[" + errorCode + "] " + message);
        }

        private static void Write(string level, string message)
        {
            try
            {
                // The size check, the delete and the append run under the same lock, so one thread
                // cannot delete the file between another thread's check and append.
                lock (SyncRoot)
                {
                    string logPath = GetLogPath();
                    ClearOversizedLog(logPath);
                    File.AppendAllText(logPath, FormatLine(level, message), Encoding.UTF8);
                }
            }
            catch (Exception exception) when (IsExpectedLogException(exception))
            {
                // Diagnostics must not interrupt the user command.
            }
        }

        /// <summary>
        /// Example: level "WARN" with message "[X-1] text" gives the local timestamp, a space,
        /// "WARN [X-1] text" and a newline.
        /// </summary>
        private static string FormatLine(string level, string message)
        {
            return string.Format(
                "{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3}",
                DateTime.Now,
                level,
                message,
                Environment.NewLine);
        }

        private static void ClearOversizedLog(string path)
        {
            var logFile = new FileInfo(path);
            // Only a file strictly over the limit is deleted, and the check comes before the
            // append, so the file can end up past the limit by the line just written until the
            // next call.
            if (logFile.Exists && logFile.Length > MaximumLogBytes)
                logFile.Delete();
        }

        private static string GetLogPath()
        {
            // The log folder follows the assembly's location; if no valid path can be built, the
            // resulting ArgumentException is among the swallowed types.
            string directory = Path.GetDirectoryName(typeof(AddInDiagnosticsLog).Assembly.Location);
            return Path.Combine(directory, LogFileName);
        }

        /// <summary>
        /// Any exception type not listed here escapes Write to the caller.
        /// </summary>
        private static bool IsExpectedLogException(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is ArgumentException;
        }
    }
}
