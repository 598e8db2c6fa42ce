/*
 * Plans a STEP export for five documents with an existence callback and checks each result in
 * input order.
 */
using System;
using System.IO;
using System.Linq;
using ralroto.Models.Export;
using ralroto.Models.SolidWorks;
using ralroto.Services.Export;
using Xunit;

namespace Ralroto.Tests.Export
{
    public sealed class DocumentExportPlanTests
    {
        [Fact]
        public void PlanGivesEachDocumentItsOutputOrTheReasonItIsLeftOut()
        {
            string output = Path.Combine(Path.GetTempPath(), "out");
            var options = new ExportOptions { OutputFolder = output, FileNameSuffix = "_rev", UseFormatFolders = true };
            options.Formats.Add(ExportFormatCatalog.GetFormat("step"));
            string[] existing = { "/a/Shaft.SLDPRT", "/b/Shaft.SLDPRT", "/a/Shaft.SLDDRW", "/a/Pin.SLDPRT" };
            string[] documents = { "/a/Shaft.SLDPRT", "/b/Shaft.SLDPRT", "/a/Shaft.SLDDRW", "/a/Gone.SLDPRT", "/a/Pin.SLDPRT" };

            // Only the paths in existing, plus Pin's planned output, are reported as present.
            DocumentExportReport report = DocumentExportPlan.Create(documents, options, "",
                path => existing.Contains(path) || path == Path.Combine(output, "step", "Pin_rev.step"));

            // Traced through: the first Shaft.SLDPRT gets step/Shaft_rev.step. The second, from
            // /b, would get the same name. The drawing has no STEP output. Gone.SLDPRT is missing
            // and fails. Pin_rev.step already exists, so Pin is skipped.
            var results = report.Results;
            Assert.True(results[0].IsPlanned);
            // The per-format folder is named after the format, as the export prompt tells the user.
            Assert.Equal(Path.Combine(output, "step", "Shaft_rev.step"), results[0].OutputPath);
            Assert.Contains("same file", results[1].SkippedReason);
            Assert.Contains("does not support", results[2].SkippedReason);
            Assert.True(results[3].IsFailed);
            Assert.Contains("already exists", results[4].SkippedReason);
        }
    }
}
