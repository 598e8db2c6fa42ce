/*
 * Exports a two-column table to CSV through TableExportService and checks the text written. It
 * also checks that a stopped export or a wrong extension leaves existing files as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ralroto.Models.Export;
using ralroto.Services.Export;
using Xunit;

namespace Ralroto.Tests.Export
{
    public sealed class TableExportTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-export-" + Guid.NewGuid().ToString("N"));

        public TableExportTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TableIsWrittenAsCsvWithQuotedTextAndNoFormulas()
        {
            string path = Path.Combine(folder, "table.csv");

            // With no stop callback, the export runs to completion.
            ExportResult result = new TableExportService().Export(Table(), TableExportFormat.Csv, path, null);

            Assert.True(result.IsCompleted);
            Assert.Empty(result.FailedFiles);
            // Every field is quoted and each row ends in CRLF. The quote in Pin "A" is doubled,
            // and the cells that start with = and - get a leading apostrophe so they are written
            // as text.
            Assert.Equal("\"Name\",\"Note\"\r\n\"Shaft, long\",\"'=1+1\"\r\n\"Pin \"\"A\"\"\",\"'-5\"\r\n", File.ReadAllText(path, Encoding.UTF8));
        }

        [Fact]
        public void StoppedOrInvalidExportLeavesTheExistingFile()
        {
            string path = Path.Combine(folder, "table.csv");
            File.WriteAllText(path, "keep");
            var service = new TableExportService();

            // The callback answers false, which stops the export. That counts as not completed,
            // not as a failure.
            ExportResult stopped = service.Export(Table(), TableExportFormat.Csv, path, () => false);
            ExportResult wrongExtension = service.Export(Table(), TableExportFormat.Csv, Path.Combine(folder, "table.txt"), null);

            Assert.False(stopped.IsCompleted);
            Assert.Empty(stopped.FailedFiles);
            Assert.Contains(".csv", Assert.Single(wrongExtension.FailedFiles));
            Assert.Equal("keep", File.ReadAllText(path));
            // The folder holds only the original file, so neither export left a partial or extra
            // file behind.
            Assert.Equal(new[] { path }, Directory.GetFiles(folder));
        }

        private static TableExportData Table()
        {
            var data = new TableExportData();
            data.Headers.AddRange(new[] { "Name", "Note" });
            data.Rows.Add(new List<TableExportCell> { new TableExportCell { Value = "Shaft, long" }, new TableExportCell { Value = "=1+1" } });
            data.Rows.Add(new List<TableExportCell> { new TableExportCell { Value = "Pin \"A\"" }, new TableExportCell { Value = "-5" } });
            return data;
        }
    }
}
