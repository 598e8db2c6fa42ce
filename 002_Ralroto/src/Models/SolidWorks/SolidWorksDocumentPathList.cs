/*
 * Reads the document path argument shared by the save and export requests and returns either a
 * validated list or one error message. The size limit is checked first. Then each entry is trimmed
 * and checked in input order, and the first bad entry ends the read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ralroto.Services.Chat;
using ralroto.Services.SolidWorks;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// The `document_paths` argument shared by the save and export tools:
    /// absolute, one of the three SolidWorks extensions, no duplicates
    /// (case-insensitive, as on Windows), at most `MaxDocumentCount` entries.
    /// </summary>
    internal static class SolidWorksDocumentPathList
    {
        public const string ArgumentName  = "document_paths";
        public const int MaxDocumentCount = 100;

        private static readonly string[] SupportedExtensions = { ".sldprt", ".sldasm", ".slddrw" };

        /// <summary>
        /// Reads and validates the list; an empty list means "not given" and
        /// is accepted. Entries are trimmed before validation.
        /// </summary>
        public static bool TryRead(Dictionary<string, object> data, out List<string> paths, out string error)
        {
            paths = new List<string>();
            List<string> raw = JsonObjectReader.GetStringList(data, ArgumentName);
            // The limit applies to the raw list before trimming or validation, so 101 entries fail
            // even if some are duplicates or blank.
            if (raw.Count > MaxDocumentCount)
            {
                error = "Argument '" + ArgumentName + "' accepts at most " + MaxDocumentCount + " paths.";
                return false;
            }

            HashSet<string> uniquePaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string value in raw)
            {
                // A null entry becomes empty and goes through the same checks as any other value.
                string path = (value ?? "").Trim();
                if (!IsValidPath(path, out error))
                {
                    return false;
                }
                // Duplicates are detected after trimming and without regard to case; e.g.
                // 'C:\A.sldprt' and ' c:\a.SLDPRT' collide.
                if (!uniquePaths.Add(path))
                {
                    error = "Argument '" + ArgumentName + "' contains the same path twice: " + path;
                    return false;
                }

                paths.Add(path);
            }

            // `error` is cleared only on success, because every failure path above sets its own
            // message.
            error = "";
            return true;
        }

        private static bool IsValidPath(string path, out string error)
        {
            error = "";
            // The absolute check runs first, so a relative path with a wrong extension reports
            // only the absolute-path error.
            if (!DrawingCreationSettingsService.IsAbsolutePath(path))
            {
                error = "Every document path must be absolute: '" + path + "'.";
                return false;
            }
            if (HasSupportedExtension(path))
            {
                return true;
            }

            error = "Every document path must end with " + string.Join(", ", SupportedExtensions) + ": '" + path + "'.";
            return false;
        }

        private static bool HasSupportedExtension(string path)
        {
            // `GetExtension` takes the text from the last dot; e.g. '.SLDPRT' matches ignoring
            // case, while 'a.sldprt.bak' gives '.bak' and fails.
            string extension = Path.GetExtension(path);
            foreach (string supported in SupportedExtensions)
            {
                if (string.Equals(extension, supported, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
