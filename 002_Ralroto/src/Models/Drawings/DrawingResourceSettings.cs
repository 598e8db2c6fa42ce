/*
 * Holds the paths of a drafting standard file and of one sheet format file for each of the sizes
 * A0 to A4, and checks them against the file system. No result is cached: every query reads the
 * disk again through AddMissing or IsValidFile, so answers can change as files appear or vanish.
 * GetMissingResources reports every problem, while GetConfigurationErrors only needs a valid
 * standard plus at least one usable sheet format. GetAvailableFormat picks a sheet size from the
 * usable ones and falls back in the A0 to A4 order of GetFormats.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingResourceSettings
    {
        /// <summary>
        /// Always holds exactly the five sizes from A0 to A4, with null constructor arguments
        /// stored as empty strings, so lookups never return null.
        /// </summary>
        private readonly Dictionary<DrawingSheetFormat, string> sheetFormats;

        public DrawingResourceSettings(string draftingStandard,
            string a0, string a1, string a2, string a3, string a4,
            string templatesFolder = "")
        {
            DraftingStandard = draftingStandard ?? "";
            TemplatesFolder = templatesFolder ?? "";
            sheetFormats = new Dictionary<DrawingSheetFormat, string>
            {
                { DrawingSheetFormat.A0, a0 ?? "" },
                { DrawingSheetFormat.A1, a1 ?? "" },
                { DrawingSheetFormat.A2, a2 ?? "" },
                { DrawingSheetFormat.A3, a3 ?? "" },
                { DrawingSheetFormat.A4, a4 ?? "" }
            };
        }

        public string DraftingStandard { get; private set; }
        public string TemplatesFolder { get; private set; }

        /// <summary>
        /// Recomputed on each read and so checks the disk each time.
        /// </summary>
        public bool IsConfigured
        {
            get { return GetConfigurationErrors().Count == 0; }
        }

        public string GetSheetFormat(DrawingSheetFormat format)
        {
            string value;
            // Any enum value outside the five stored keys gives an empty string, which the
            // validators report as not configured.
            return sheetFormats.TryGetValue(format, out value) ? value : "";
        }

        /// <summary>
        /// Produces one entry per failing resource, keyed by "drafting_standard" or the lower-case
        /// size, such as "a3:file_not_found" or "a0:not_configured".
        /// </summary>
        public List<string> GetMissingResources()
        {
            List<string> missing = new List<string>();
            AddMissing(missing, "drafting_standard", DraftingStandard, ".sldstd");
            foreach (DrawingSheetFormat format in GetFormats())
            {
                AddMissing(missing, format.ToString().ToLowerInvariant(),
                    GetSheetFormat(format), ".slddrt");
            }
            return missing;
        }

        /// <summary>
        /// Unlike GetMissingResources, a broken or empty size here is not an error as long as at
        /// least one size is usable.
        /// </summary>
        public List<string> GetConfigurationErrors()
        {
            List<string> missing = new List<string>();
            AddMissing(missing, "drafting_standard", DraftingStandard, ".sldstd");
            if (GetAvailableFormats().Count == 0) { missing.Add("sheet_formats:none_available"); }
            return missing;
        }

        public List<DrawingSheetFormat> GetAvailableFormats()
        {
            List<DrawingSheetFormat> result = new List<DrawingSheetFormat>();
            foreach (DrawingSheetFormat format in GetFormats())
            {
                if (IsValidFile(GetSheetFormat(format), ".slddrt")) { result.Add(format); }
            }
            return result;
        }

        /// <summary>
        /// For example, if A0 is preferred but only A3 and A4 are valid, this returns A3, the first
        /// in GetFormats order.
        /// </summary>
        public DrawingSheetFormat GetAvailableFormat(DrawingSheetFormat preferred)
        {
            List<DrawingSheetFormat> available = GetAvailableFormats();
            if (available.Contains(preferred)) { return preferred; }
            if (available.Count > 0) { return available[0]; }
            throw new InvalidOperationException(
                "[DRAWRES-001] No valid drawing sheet format is configured.");
        }

        /// <summary>
        /// Builds a new array on every call, and its order sets the fallback priority of
        /// GetAvailableFormat.
        /// </summary>
        public static DrawingSheetFormat[] GetFormats()
        {
            return new[]
            {
                DrawingSheetFormat.A0,
                DrawingSheetFormat.A1,
                DrawingSheetFormat.A2,
                DrawingSheetFormat.A3,
                DrawingSheetFormat.A4
            };
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so each key adds at most one reason.
        /// An existing file with the wrong extension is reported only as invalid_extension.
        /// </summary>
        private static void AddMissing(ICollection<string> missing, string key,
            string path, string extension)
        {
            if (string.IsNullOrWhiteSpace(path)) { missing.Add(key + ":not_configured"); return; }
            if (!IsAbsolutePath(path)) { missing.Add(key + ":path_not_absolute"); return; }
            if (!File.Exists(path)) { missing.Add(key + ":file_not_found"); return; }
            if (!string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
            { missing.Add(key + ":invalid_extension"); }
        }

        /// <summary>
        /// Applies the same four checks as AddMissing but only answers yes or no.
        /// </summary>
        private static bool IsValidFile(string path, string extension)
        {
            return !string.IsNullOrWhiteSpace(path) && IsAbsolutePath(path) &&
                File.Exists(path) && string.Equals(Path.GetExtension(path), extension,
                    StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsAbsolutePath(string path)
        {
            // Any exception from the rooted-path check counts as a relative path, so malformed
            // input becomes a reported problem instead of a crash.
            try { return Path.IsPathRooted(path); }
            catch (Exception) { return false; }
        }
    }
}
