/*
 * Classifies a SolidWorks file by whether its stored file version is newer than, equal to or older
 * than the latest version the running application supports. The file's version history is read
 * through the application, and its last entry is parsed as an integer and compared with
 * GetLatestSupportedFileVersion. Missing inputs, unusable history and COM failures all yield
 * Unknown rather than an exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Determines whether a SolidWorks document was saved by an unsupported future release.
    /// </summary>
    internal static class SolidWorksDocumentVersionService
    {
        public static SolidWorksDocumentVersionStatus GetStatus(SldWorks application, string filePath)
        {
            if (application == null || string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return SolidWorksDocumentVersionStatus.Unknown;

            try { return GetStatusFromVersionHistory(application, filePath); }
            catch (COMException) { return SolidWorksDocumentVersionStatus.Unknown; }
            catch (InvalidComObjectException) { return SolidWorksDocumentVersionStatus.Unknown; }
        }

        private static SolidWorksDocumentVersionStatus GetStatusFromVersionHistory(SldWorks application, string filePath)
        {
            int fileVersion;
            if (!TryGetFileVersion(application, filePath, out fileVersion)) return SolidWorksDocumentVersionStatus.Unknown;

            int latestVersion = application.GetLatestSupportedFileVersion();
            // A value above the latest supported one is Future, an equal one Current and a lower
            // one Previous; e.g. a file value of 17 against a latest of 16 gives Future.
            if (fileVersion > latestVersion) return SolidWorksDocumentVersionStatus.Future;
            return fileVersion >= latestVersion ? SolidWorksDocumentVersionStatus.Current : SolidWorksDocumentVersionStatus.Previous;
        }

        private static bool TryGetFileVersion(SldWorks application, string filePath, out int fileVersion)
        {
            fileVersion = 0;
            Array versionHistory = application.VersionHistory(filePath) as Array;
            // Only a non-empty one-dimensional array is accepted; the last element is read through
            // GetUpperBound, so a non-zero lower bound is handled.
            if (versionHistory == null || versionHistory.Length == 0 || versionHistory.Rank != 1) return false;

            string value = Convert.ToString(versionHistory.GetValue(versionHistory.GetUpperBound(0)), CultureInfo.InvariantCulture);
            int builtWithSeparator = value.IndexOf('[');
            // Text from the first '[' onward is dropped, so an entry "17[x]" parses as 17. An
            // entry without '[' is parsed whole, and a null entry becomes an empty string that
            // fails to parse.
            if (builtWithSeparator >= 0) value = value.Substring(0, builtWithSeparator);

            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out fileVersion);
        }
    }
}
