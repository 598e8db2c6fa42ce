/*
 * Exports a table snapshot to CSV, to PDF, or to an open spreadsheet application. Export validates
 * the data, then either writes CSV directly or builds a temporary .xlsx with TableWorkbookWriter
 * and hands it to TableOfficeExportService, which opens it in Excel or Calc or prints it to PDF.
 * CSV and PDF output is first written to a hidden temporary file beside the destination. It is
 * moved over the destination only once it exists and is non-empty. Exceptions are caught and
 * reported as a coded message in FailedFiles, and temporary files are removed in the finally block
 * whatever happened.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ralroto.Models.Export;

namespace ralroto.Services.Export
{
    internal sealed class TableExportService
    {
        internal ExportResult Export(
            TableExportData data,
            TableExportFormat format,
            string destinationPath,
            Func<bool> reportProgress)
        {
            var result = new ExportResult();
            string workbookPath = null;
            string outputPath = null;
            try
            {
                ValidateData(data, format);
                // Only file formats get an output path. For Excel and Calc, outputPath stays null,
                // which tells the Office service to leave the workbook open and makes Export skip
                // SaveOutput.
                if (format == TableExportFormat.Csv || format == TableExportFormat.Pdf)
                    outputPath = GetOutputPath(destinationPath, format);
                if (format == TableExportFormat.Csv)
                {
                    result.IsCompleted = WriteCsv(data, outputPath, reportProgress);
                }
                else
                {
                    workbookPath = Path.Combine(
                        Path.GetTempPath(),
                        "ralroto-export-" + Guid.NewGuid().ToString("N") + ".xlsx");
                    // A false result means reportProgress asked to stop. The result is returned
                    // without setting IsCompleted, and the finally block still deletes the
                    // workbook.
                    if (!TableWorkbookWriter.Write(data, workbookPath, reportProgress))
                        return result;
                    TableOfficeExportService.Export(workbookPath, format, outputPath);
                    result.IsCompleted = true;
                }

                // A cancelled CSV write leaves IsCompleted false, so a partial file never reaches
                // the destination.
                if (result.IsCompleted && outputPath != null)
                    SaveOutput(outputPath, destinationPath);
            }
            catch (Exception exception)
            {
                result.IsCompleted = false;
                result.FailedFiles.Add(
                    "[TABLEEXPORT-001] Table export failed: " + exception.Message);
            }
            finally
            {
                DeleteTemporaryFile(workbookPath);
                // After a successful save the temporary output has already been moved away, and
                // File.Delete does nothing for a path that no longer exists.
                DeleteTemporaryFile(outputPath);
            }

            return result;
        }

        private static void ValidateData(TableExportData data, TableExportFormat format)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (!Enum.IsDefined(typeof(TableExportFormat), format))
                throw new ArgumentOutOfRangeException("format");
            if (data.Headers.Count == 0 || data.Rows.Count == 0)
                throw new InvalidOperationException("There are no table cells to export.");
            // Every row must be non-null, match the header count and contain no null cell, because
            // the writers index each row by column position.
            if (data.Rows.Any(
                row => row == null ||
                    row.Count != data.Headers.Count ||
                    row.Any(cell => cell == null)))
                throw new ArgumentException("Export rows must match the table columns.", "data");
        }

        internal static bool WriteCsv(
            TableExportData data,
            string path,
            Func<bool> reportProgress)
        {
            // UTF8Encoding(true) writes a byte order mark, and append set to false overwrites any
            // existing file.
            using (var writer = new StreamWriter(path, false, new UTF8Encoding(true)))
            {
                writer.NewLine = "\r\n";
                writer.WriteLine(string.Join(",", data.Headers.Select(EscapeCsvValue)));
                foreach (var row in data.Rows)
                {
                    // Progress is checked once per row before the row is written. Returning false
                    // stops with a partial file, which Export then discards.
                    if (reportProgress != null && !reportProgress()) return false;
                    writer.WriteLine(string.Join(",", row.Select(cell => EscapeCsvValue(cell.Value))));
                }
            }
            return true;
        }

        /// <summary>
        /// Every value is quoted and inner quotes are doubled, so commas and line breaks stay
        /// inside one field. A value whose first non-space character is =, +, - or @ gets a leading
        /// apostrophe so spreadsheet programs read it as text; for example, " =A1" is written as '
        /// =A1 inside quotes.
        /// </summary>
        private static string EscapeCsvValue(string value)
        {
            value = value ?? "";
            var operand = value.TrimStart();
            if (operand.Length > 0 && "=+-@".IndexOf(operand[0]) >= 0)
                value = "'" + value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        private static string GetOutputPath(string destination, TableExportFormat format)
        {
            if (string.IsNullOrWhiteSpace(destination))
                throw new ArgumentException("Choose an export file path.");
            // The destination is checked up front so a bad path fails before any work is done. The
            // temporary name starts with a dot and a random GUID so it cannot clash with the real
            // file.
            var fullPath = Path.GetFullPath(destination);
            var extension = format == TableExportFormat.Csv ? ".csv" : ".pdf";
            if (!string.Equals(Path.GetExtension(fullPath), extension, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("The export file must have the " + extension + " extension.");
            if (!Directory.Exists(Path.GetDirectoryName(fullPath)))
                throw new DirectoryNotFoundException("The export folder does not exist.");
            var directory = Path.GetDirectoryName(fullPath);
            return Path.Combine(directory, ".ralroto-export-" + Guid.NewGuid().ToString("N") + extension);
        }

        private static void SaveOutput(string temporaryPath, string destination)
        {
            if (!File.Exists(temporaryPath) || new FileInfo(temporaryPath).Length == 0)
                throw new IOException("The export application did not create a file.");
            // File.Replace swaps in the new file when the destination exists, and File.Move is
            // used otherwise; either way the temporary file is consumed.
            if (File.Exists(destination))
                File.Replace(temporaryPath, destination, null);
            else File.Move(temporaryPath, destination);
        }

        private static void DeleteTemporaryFile(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            // Deletion failures are only traced, so cleanup never hides the export's own result.
            try { File.Delete(path); }
            catch (Exception exception)
                when (exception is IOException || exception is UnauthorizedAccessException)
            {
                Trace.TraceWarning(
                    "[TABLEEXPORT-002] Could not remove a temporary export file: " + exception.Message);
            }
        }
    }
}
