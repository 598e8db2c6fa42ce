/*
 * Resolves localized text for the file explorer. Get sends a few keys to shared common, dialog,
 * settings and PDF resources, renames older keys through GetResourceKey, and otherwise reads the
 * explorer resources. Each lookup passes the English fallback along. Format layers current-culture
 * formatting on top of Get. GetDiagnosticSummary turns bracketed codes found in diagnostic text
 * into localized per-code summaries.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ralroto.Services.Localization;

namespace ralroto.Forms.FileExplorer
{
    // One localized text boundary for the file workspace. It maps legacy
    // property names to the resource keys, and existing shared command labels
    // are resolved from their owning resources instead of being duplicated in
    // the explorer resources.
    internal static class FileExplorerText
    {
        /// <summary>
        /// Each provider is created once and shared by all calls.
        /// </summary>
        private static readonly ResourceTextProvider TextProvider =
            new ResourceTextProvider("ralroto.Resources.Localization.FileExplorer");
        private static readonly ResourceTextProvider DialogTextProvider =
            new ResourceTextProvider("ralroto.Resources.Localization.DesktopDialogs");
        private static readonly ResourceTextProvider SettingsTextProvider =
            new ResourceTextProvider("ralroto.Resources.Localization.DesktopSettings");
        private static readonly ResourceTextProvider PdfTextProvider =
            new ResourceTextProvider("ralroto.Forms.Pdf.PdfDocumentsWindow");

        public static string Get(string key, string fallbackEnglish)
        {
            // These redirected keys skip GetResourceKey and go straight to the owning resources.
            if (key == "Copy")
                return LocalizationText.Common("TextFieldMenuCopy", fallbackEnglish);
            if (key == "Cut")
                return LocalizationText.Common("TextFieldMenuCut", fallbackEnglish);
            // Both key names resolve to the same dialog button text.
            if (key == "ChooseFolder" || key == "ChooseFolderButton")
                return DialogTextProvider.GetString("FolderPickerWindow.ChooseFolderButton.Text", fallbackEnglish);
            if (key == "ChooseFolderTitle")
                return DialogTextProvider.GetString("FolderPickerWindow.$this.Text", fallbackEnglish);
            if (key == "Refresh")
                return SettingsTextProvider.GetString("MainSettings.RefreshAddInsButton.Text", fallbackEnglish);
            if (key == "Delete")
                return PdfTextProvider.GetString("DeleteSelectionButton.Content", fallbackEnglish);
            return TextProvider.GetString(GetResourceKey(key), fallbackEnglish);
        }

        public static string Format(string key, string fallbackEnglish, params object[] values)
        {
            // The looked-up text is used as the format string, so a translation whose placeholders
            // exceed the supplied values makes string.Format throw FormatException.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                Get(key, fallbackEnglish), values);
        }

        // Bridges legacy property names to the split-resource keys.
        private static string GetResourceKey(string key)
        {
            if (key == "ScanningFiles") return "Scanning";
            if (key == "ScanFolderFailed") return "ScanFailed";
            if (key == "FinalStatusComplete") return "ScanComplete";
            if (key == "ReferencesNotAnalyzed") return "ReferencesPending";
            if (key == "IncompleteScanWarning") return "IncompleteWarning";
            if (key == "MoreScanIssues") return "MoreIssuesFormat";
            // Keys without a mapping are used unchanged as resource keys.
            return key;
        }

        public static string GetDiagnosticSummary(string diagnostic)
        {
            // Matches a bracketed code of 4–12 uppercase letters or digits, a hyphen and three
            // digits, such as "[GRAPHPREV-001]", which yields "GRAPHPREV-001". Distinct drops
            // repeats while keeping the order found.
            var codes = Regex.Matches(diagnostic ?? "", @"\[([A-Z0-9]{4,12}-\d{3})\]")
                .Cast<Match>()
                .Select(match => match.Groups[1].Value)
                .Distinct()
                .ToArray();
            // Null text, or text with no codes, yields a single generic message.
            if (codes.Length == 0)
                return Get("DiagnosticUnknown", "The operation could not be completed. See the technical details.");
            // Summaries are joined with spaces in the order the codes first appear.
            return string.Join(" ", codes.Select(GetDiagnosticCodeSummary));
        }

        private static string GetDiagnosticCodeSummary(string code)
        {
            // The generic message is itself localized and serves as the fallback for codes without
            // their own entry.
            string fallback = Get("DiagnosticUnknown", "The operation could not be completed. See the technical details.");
            // The hyphen is removed to form the key: "GRAPHPREV-001" looks up
            // "DiagnosticGRAPHPREV001", and the code prefix is kept even when only the fallback is
            // found.
            return "[" + code + "] " + Get("Diagnostic" + code.Replace("-", ""), fallback);
        }
    }
}
