/*
 * Keeps the location of an external host executable in a small UTF-8 text file inside a folder the
 * caller chooses, so one call can store it and a later call can read it back. SetPath and GetPath
 * build the file name from the same folder. Both turn the file errors listed in
 * IsExpectedFileException into a plain failure result instead of an exception. The constants pair
 * launch arguments with signal names and name a property, for the commands that start or reach the
 * host window.
 */
using System;
using System.IO;
using System.Security;
using System.Text;

namespace Ralroto.SolidWorksAddIn
{
    internal static class AddInHostApplication
    {
        public const string CatalogLaunchArgument = "--standard-products";
        public const string ActiveAssemblyLaunchArgument = "--offer-active-assembly";
        public const string MainWindowSignalName = "Local\\RALROTO.MainWindow";
        public const string ActiveAssemblySignalName = "Local\\RALROTO.MainWindow.ActiveAssembly";
        public const string CatalogSignalName = "Local\\RALROTO.StandardProductsCatalog";
        public const string ReplaceLaunchArgument = "--replace-standard-product";
        public const string ReplaceSignalName = "Local\\RALROTO.StandardProductsCatalog.Replace";
        public const string ScreenshotShareLaunchArgument = "--share-screenshot";
        public const string ScreenshotShareSignalName = "Local\\RALROTO.MainWindow.ScreenshotShare";
        public const string StandardIdPropertyName = "ralroto_standard_id";
        public const string PathFileName = "host-application.txt";

        public static bool SetPath(
            string folder,
            string executablePath)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(executablePath))
            {
                return false;
            }

            try
            {
                Directory.CreateDirectory(folder);
                // The path is trimmed before writing, so surrounding spaces or a trailing newline
                // never reach the file. CreateDirectory above does nothing if the folder already
                // exists.
                File.WriteAllText(GetPathFile(folder), executablePath.Trim(), Encoding.UTF8);
                return true;
            }
            catch (Exception exception) when (IsExpectedFileException(exception))
            {
                return false;
            }
        }

        public static string GetPath(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                return "";
            }

            try
            {
                string pathFile = GetPathFile(folder);
                if (!File.Exists(pathFile))
                {
                    return "";
                }

                string value = File.ReadAllText(pathFile, Encoding.UTF8).Trim();
                // A stored path whose file has since been removed yields an empty string, so a
                // non-empty result always names a file that existed at the time of the check.
                return File.Exists(value) ? value : "";
            }
            catch (Exception exception) when (IsExpectedFileException(exception))
            {
                return "";
            }
        }

        private static string GetPathFile(string folder)
        {
            return Path.Combine(folder, PathFileName);
        }

        /// <summary>
        /// Only these exception types become failure results; any other exception still propagates
        /// to the caller.
        /// </summary>
        private static bool IsExpectedFileException(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is SecurityException
                || exception is ArgumentException
                || exception is NotSupportedException;
        }
    }
}
