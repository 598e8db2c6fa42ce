/*
 * Parses the raw tool arguments into one export request and turns it into `ExportOptions` for the
 * export plan. `TryCreate` runs the readers in a fixed order and stops at the first failure, so
 * `error` carries a single message and `request` stays null unless every step passes. The private
 * constructor seeds empty strings and lists, so a half-filled candidate never holds null
 * collections. After success, `CreateExportOptions` builds the single-format options and
 * `GetAccessFolders` lists the folders the host must check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Models.Export;
using ralroto.Services.Chat;
using ralroto.Services.Export;
using ralroto.Services.SolidWorks;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// Args for `solidworks_export_documents`, validated up front into one
    /// request.
    ///
    /// Invariants (enforced by `TryCreate`):
    ///   - Path-string invariants belong to `SolidWorksDocumentPathList` (absolute, SolidWorks extension, no
    ///     duplicates).
    ///   - `Format` is resolved through `ExportFormatCatalog` and exports are
    ///     flat (no per-format folders); `OutputFolder`, when given, must be
    ///     an absolute path.
    ///   - `Overwrite` defaults to false, so an existing output is skipped
    ///     instead of overwritten.
    ///   - `FileNameSuffix` must not contain file-name-invalid characters.
    ///   - `sheet_names` is accepted only with sheets='names', where it must
    ///     list unique, non-empty names.
    ///   - A sheet scope other than all against a non-PDF format is reported
    ///     through `Warnings` instead of being silently ignored.
    /// </summary>
    internal sealed class ExportDocumentsRequest
    {
        /// <summary>
        /// Private, so instances come only from `TryCreate`. `Sheets` starts at `All`, which is the
        /// scope used when `sheets` is omitted.
        /// </summary>
        private ExportDocumentsRequest()
        {
            DocumentPaths = new List<string>();
            OutputFolder  = "";
            FileNameSuffix = "";
            Sheets        = ExportSheetScope.All;
            SheetNames    = new List<string>();
            Warnings      = new List<string>();
        }

        public List<string> DocumentPaths { get; private set; }

        public ExportFormatDefinition Format { get; private set; }

        public string OutputFolder { get; private set; }

        public bool Overwrite { get; private set; }

        public ExportSheetScope Sheets { get; private set; }

        public List<string> SheetNames { get; private set; }

        public string FileNameSuffix { get; private set; }

        public List<string> Warnings { get; private set; }

        /// <summary>
        /// An empty path list means `document_paths` was not given, and the request targets the
        /// active document instead.
        /// </summary>
        public bool IsActiveDocument
        {
            get { return DocumentPaths.Count == 0; }
        }

        public bool HasOutputFolder
        {
            get { return OutputFolder.Length > 0; }
        }

        /// <summary>
        /// Keys are matched with an ordinal, case-sensitive comparer, so a value like 'Names' is
        /// rejected. The keys also supply the list of supported values in the error message.
        /// </summary>
        private static readonly Dictionary<string, ExportSheetScope> SheetScopes =
            new Dictionary<string, ExportSheetScope>(StringComparer.Ordinal)
            {
                { "all", ExportSheetScope.All },
                { "current", ExportSheetScope.Current },
                { "names", ExportSheetScope.Named }
            };

        public static bool TryCreate(
            Dictionary<string, object> data,
            out ExportDocumentsRequest request,
            out string error)
        {
            request = null;

            // `overwrite` becomes false when omitted. The suffix is stored without checks here and
            // is validated later by `IsValidFileNameSuffix`.
            ExportDocumentsRequest candidate = new ExportDocumentsRequest
            {
                Overwrite      = JsonObjectReader.GetNullableBool(data, "overwrite") ?? false,
                FileNameSuffix = JsonObjectReader.GetString(data, "file_name_suffix")
            };

            List<string> documentPaths;
            // On failure the path reader has already set `error`, so it is passed straight back.
            if (!SolidWorksDocumentPathList.TryRead(data, out documentPaths, out error))
            {
                return false;
            }
            candidate.DocumentPaths = documentPaths;

            // `Format` must be resolved before `AddIgnoredSheetWarning`, which reads `Format.Name`
            // and passes `Format` to `IsPdf`. After this step `Format` is non-null.
            if (!candidate.TryReadFormat(data, out error))
            {
                return false;
            }
            if (!candidate.TryReadOutputFolder(data, out error))
            {
                return false;
            }
            if (!candidate.IsValidFileNameSuffix(out error))
            {
                return false;
            }
            if (!candidate.TryReadSheets(data, out error))
            {
                return false;
            }
            // Runs only after every check has passed, so a rejected request never carries
            // warnings.
            candidate.AddIgnoredSheetWarning();

            request = candidate;
            return true;
        }

        private bool TryReadFormat(Dictionary<string, object> data, out string error)
        {
            error = "";
            // A blank value gets the 'required' message, while an unknown name is echoed back.
            // Either error lists the catalog's supported names.
            string name = JsonObjectReader.GetString(data, "format").Trim();
            Format = ExportFormatCatalog.GetFormat(name);
            if (Format != null)
            {
                return true;
            }

            error = (name.Length == 0 ? "Argument 'format' is required." : "Argument 'format' does not support value '" + name + "'.")
                  + " Supported values: " + string.Join(", ", ExportFormatCatalog.GetFormatNames()) + ".";
            return false;
        }

        private bool TryReadOutputFolder(Dictionary<string, object> data, out string error)
        {
            error = "";
            // A blank value means no output folder: `HasOutputFolder` stays false and the step
            // succeeds.
            OutputFolder = JsonObjectReader.GetString(data, "output_folder").Trim();
            if (!HasOutputFolder)
            {
                return true;
            }

            // Both conditions must hold; e.g. a relative value such as 'exports' fails, and so
            // does an absolute path containing an invalid path character.
            if (DrawingCreationSettingsService.IsAbsolutePath(OutputFolder)
                && OutputFolder.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                return true;
            }

            error = "Argument 'output_folder' must be an absolute folder path: '" + OutputFolder + "'.";
            return false;
        }

        private bool IsValidFileNameSuffix(out string error)
        {
            error = "";
            // An empty suffix contains no invalid characters and passes, so leaving it out is
            // valid.
            if (FileNameSuffix.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
            {
                return true;
            }

            error = "Argument 'file_name_suffix' contains characters that are not allowed in file names: '"
                  + FileNameSuffix + "'.";
            return false;
        }

        private bool TryReadSheets(Dictionary<string, object> data, out string error)
        {
            error = "";
            string sheets = JsonObjectReader.GetString(data, "sheets").Trim();
            ExportSheetScope scope = ExportSheetScope.All;
            // A blank value skips the lookup and keeps `All`. Only a non-blank value has to be one
            // of the keys.
            if (sheets.Length > 0 && !SheetScopes.TryGetValue(sheets, out scope))
            {
                error = "Argument 'sheets' does not support value '" + sheets + "'. Supported values: "
                      + string.Join(", ", SheetScopes.Keys.ToArray()) + ".";
                return false;
            }
            Sheets = scope;

            // `Sheets` must be set before this call, because `TryReadSheetNames` branches on it.
            return TryReadSheetNames(JsonObjectReader.GetStringList(data, "sheet_names"), out error);
        }

        private bool TryReadSheetNames(List<string> names, out string error)
        {
            error = "";
            // Outside the 'names' scope, `sheet_names` must be absent or empty; e.g.
            // sheets='current' with ['A'] is rejected.
            if (Sheets != ExportSheetScope.Named)
            {
                if (names.Count == 0)
                {
                    return true;
                }

                error = "Argument 'sheet_names' is used only with sheets='names'.";
                return false;
            }
            if (names.Count == 0)
            {
                error = "Argument 'sheet_names' must list at least one sheet when sheets='names'.";
                return false;
            }

            return TryAddSheetNames(names, out error);
        }

        private bool TryAddSheetNames(List<string> names, out string error)
        {
            error = "";
            // Names are compared after trimming and without regard to case, so ' Sheet1' and
            // 'SHEET1' count as the same sheet. The first spelling is the one kept.
            HashSet<string> uniqueNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string raw in names)
            {
                // A null entry becomes empty and is rejected just like a blank name.
                string name = (raw ?? "").Trim();
                if (name.Length == 0)
                {
                    error = "Argument 'sheet_names' cannot contain an empty sheet name.";
                    return false;
                }
                if (!uniqueNames.Add(name))
                {
                    error = "Argument 'sheet_names' contains the same sheet twice: " + name;
                    return false;
                }

                // Names are appended in input order. If a later name fails, `TryCreate` discards
                // the whole candidate, so a partial list never reaches a caller.
                SheetNames.Add(name);
            }
            return true;
        }

        private void AddIgnoredSheetWarning()
        {
            // No warning is added for the default `All` scope or for PDF; e.g. sheets='current'
            // with a non-PDF format adds one warning.
            if (Sheets == ExportSheetScope.All || ExportFormatCatalog.IsPdf(Format))
            {
                return;
            }

            Warnings.Add("Arguments 'sheets' and 'sheet_names' apply only to PDF export of drawings; "
                       + "format '" + Format.Name + "' ignores them.");
        }

        public ExportOptions CreateExportOptions()
        {
            // `Formats` holds exactly the one resolved format, as `DocumentExportPlan.Create`
            // requires. `UseFormatFolders` false keeps output flat. `PdfSheets` is always built,
            // and an all-sheets selection produces no plan warnings.
            return new ExportOptions
            {
                UseFormatFolders     = false,
                ReplaceExistingFiles = Overwrite,
                OutputFolder         = OutputFolder,
                FileNameSuffix       = FileNameSuffix,
                PdfSheets            = new ExportPdfSheetSelection(Sheets, SheetNames),
                Formats              = { Format }
            };
        }

        /// <summary>
        /// Folders the request touches, for the host's folder-level access
        /// checks: the output folder (when given) and every input document
        /// folder. An empty `activeDocumentPath` resolves to no folder.
        /// </summary>
        public List<string> GetAccessFolders(string activeDocumentPath)
        {
            // In active-document mode the caller supplies the active path. Null becomes empty and
            // is filtered out just below, which yields no input folder.
            IEnumerable<string> inputPaths = IsActiveDocument
                ? (IEnumerable<string>)new[] { activeDocumentPath ?? "" }
                : DocumentPaths;

            // `GetDirectoryName` returns null for a root path. That is mapped to empty and dropped
            // by the final filter.
            List<string> folders = inputPaths
                .Where(delegate(string path) { return path.Length > 0; })
                .Select(delegate(string path) { return Path.GetDirectoryName(path) ?? ""; })
                .ToList();
            if (HasOutputFolder)
            {
                folders.Add(OutputFolder);
            }
            // Duplicates are removed without regard to case, keeping the first occurrence; e.g.
            // inputs in C:\Parts plus the output folder C:\parts give one folder.
            return folders
                .Where(delegate(string folder) { return folder.Length > 0; })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
