using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Models.Export;
using ralroto.Services.Export;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// Turns validated export inputs into per-file outcomes without touching
    /// SolidWorks or the file system (`fileExists` is injected), so every
    /// skip-versus-export decision is testable in isolation.
    ///
    /// Invariants:
    ///   - Exactly one format is required (rejected in `Create` otherwise),
    ///     and `options` is the same one used for output-path resolution so
    ///     plan and engine cannot disagree.
    ///   - `DocumentExportReport.Warnings` gets one entry per planned
    ///     non-drawing document when a PDF sheet selection other than all
    ///     sheets is given, since it cannot apply there.
    ///
    /// Output-path collisions: a second document exporting to the same file
    /// is skipped, as is an existing output file unless replacing is allowed.
    /// </summary>
    internal sealed class DocumentExportPlan
    {
        /// <summary>
        /// A non-empty `unavailableReason` skips every document (pass an
        /// empty string when the host can export); otherwise unsupported
        /// types are skipped and documents missing from disk fail.
        /// </summary>
        public static DocumentExportReport Create(
            IEnumerable<string> documentPaths,
            ExportOptions options,
            string unavailableReason,
            Func<string, bool> fileExists)
        {
            if (options == null || options.Formats.Count != 1)
            {
                throw new ArgumentException("Export options must contain exactly one format.", "options");
            }
            if (fileExists == null)
            {
                throw new ArgumentNullException("fileExists");
            }

            DocumentExportPlan plan      = new DocumentExportPlan(options, unavailableReason, fileExists);
            DocumentExportReport report  = new DocumentExportReport();
            // Results keep input order. A null `documentPaths` produces an empty report instead of
            // throwing.
            foreach (string path in documentPaths ?? Enumerable.Empty<string>())
            {
                DocumentExportResult result = plan.CreateResult(path);
                report.Results.Add(result);
                // This must run after `CreateResult`, because it relies on `IsPlanned`.
                plan.AddSheetWarning(result, report.Warnings);
            }
            return report;
        }

        private readonly ExportFormatDefinition format;
        private readonly ExportOptions options;
        private readonly string unavailableReason;
        private readonly Func<string, bool> fileExists;
        /// <summary>
        /// Paths compare case-insensitively, so "A.pdf" and "a.pdf" collide, matching Windows file
        /// names.
        /// </summary>
        private readonly HashSet<string> outputPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private DocumentExportPlan(
            ExportOptions options,
            string unavailableReason,
            Func<string, bool> fileExists)
        {
            this.options           = options;
            format                 = options.Formats[0];
            this.unavailableReason = unavailableReason ?? "";
            this.fileExists        = fileExists;
        }

        private DocumentExportResult CreateResult(string path)
        {
            ExportFileItem file    = new ExportFileItem(path, GetFileType(path), isSelected: true);
            DocumentExportResult result = new DocumentExportResult(path, file);
            // Checks run in order: host unavailable, unsupported type, missing file, then the
            // output path. Only documents that reach the output step ever get an `OutputPath`.
            if (unavailableReason.Length > 0)
            {
                result.SkippedReason = unavailableReason;
                return result;
            }
            if (!format.IsSupported(file.FileType))
            {
                result.SkippedReason = "Format '" + format.Name + "' does not support "
                                     + GetTypeName(file.FileType) + " documents.";
                return result;
            }
            if (!fileExists(path))
            {
                result.SetError("The document file does not exist.");
                return result;
            }

            result.OutputPath    = options.GetExportPath(format, file);
            // The collision check runs after `GetExportPath`, so a document that clashes still
            // records the path it would have written.
            result.SkippedReason = GetOutputSkipReason(result.OutputPath);
            result.IsPlanned     = result.SkippedReason.Length == 0;
            return result;
        }

        private string GetOutputSkipReason(string outputPath)
        {
            // The first document to claim a path wins. The path is claimed even if it is then
            // skipped because the file exists, so any later document aiming at it is also skipped.
            if (!outputPaths.Add(outputPath))
            {
                return "Another document in this request exports to the same file.";
            }
            if (!options.ReplaceExistingFiles && fileExists(outputPath))
            {
                return "The output file already exists; pass overwrite=true to replace it.";
            }
            return "";
        }

        private void AddSheetWarning(DocumentExportResult result, List<string> warnings)
        {
            // Only planned, non-drawing PDF exports with a narrowed sheet selection get a warning.
            if (options.PdfSheets == null || options.PdfSheets.IsAllSheets ||
                !result.IsPlanned || !ExportFormatCatalog.IsPdf(format))
            {
                return;
            }
            if (result.File.FileType == ExportFileType.Drawing)
            {
                return;
            }

            warnings.Add(result.File.FileName + ": sheet selection applies only to drawings; "
                       + "the whole model was exported.");
        }

        internal static ExportFileType GetFileType(string path)
        {
            string extension = Path.GetExtension(path ?? "") ?? "";
            if (string.Equals(extension, ".slddrw", StringComparison.OrdinalIgnoreCase))
            {
                return ExportFileType.Drawing;
            }
            if (string.Equals(extension, ".sldasm", StringComparison.OrdinalIgnoreCase))
            {
                return ExportFileType.Assembly;
            }
            // Any other extension falls back to Part. In practice paths have already been
            // validated to the three SolidWorks extensions.
            return ExportFileType.Part;
        }

        private static string GetTypeName(ExportFileType fileType)
        {
            if (fileType == ExportFileType.Drawing)
            {
                return "drawing";
            }
            if (fileType == ExportFileType.Assembly)
            {
                return "assembly";
            }
            return "part";
        }
    }
}
