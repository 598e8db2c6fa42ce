/*
 * Round-trips spreadsheet and Word files through the request objects the file executors accept, in
 * a new temporary folder for each test. The Excel and Word helpers build a request from a
 * dictionary, assert that parsing succeeded, using the parser's error as the message, and run the
 * request synchronously. Files are addressed by handles: create or open returns one, later
 * operations name it, and save writes the file to a path. The tests check read-back values, the
 * refusals for a size mismatch, an overwrite and a wrong expected count, and the bytes actually
 * written to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ralroto.Models.Excel;
using ralroto.Models.Word;
using ralroto.Services.Excel;
using ralroto.Services.Office;
using ralroto.Services.Word;
using Xunit;

namespace Ralroto.Tests.Office
{
    public sealed class OfficeFileTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps each test instance's folder separate.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-office-" + Guid.NewGuid().ToString("N"));

        public OfficeFileTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DrawingsTableIsWrittenToAnXlsxAndReadBack()
        {
            var excel = new ExcelClosedXmlExecutor();
            string path = Path.Combine(folder, "drawings.xlsx");
            // Jagged rows, with one object array per sheet row. The 2 by 3 table matches the range
            // A1:C2 exactly.
            object[] table =
            {
                new object[] { "File", "Sheet", "Pages" },
                new object[] { "Shaft.SLDDRW", "A3", 2.0 }
            };

            // The create reply's value is a reference dictionary, and its handle names the new
            // workbook in the later calls.
            string handle = Handle(Excel(excel, new Dictionary<string, object> { { "operation", "create" }, { "worksheet", "Drawings" } })["value"]);
            Excel(excel, new Dictionary<string, object> { { "operation", "write_range" }, { "handle", handle }, { "worksheet", "Drawings" }, { "range", "A1:C2" }, { "values", table } });
            Excel(excel, new Dictionary<string, object> { { "operation", "save" }, { "handle", handle }, { "path", path } });
            // The handle is closed before reopening, so the read below sees what was saved to
            // disk.
            Excel(excel, new Dictionary<string, object> { { "operation", "close" }, { "handle", handle } });
            string reopened = Handle(Excel(excel, new Dictionary<string, object> { { "operation", "open" }, { "path", path } })["value"]);
            var read = Excel(excel, new Dictionary<string, object> { { "operation", "read_range" }, { "handle", reopened }, { "worksheet", "Drawings" }, { "range", "A1:C2" } });

            var rows = (object[])read["values"];
            Assert.Equal(new object[] { "File", "Sheet", "Pages" }, (object[])rows[0]);
            Assert.Equal("Shaft.SLDDRW", ((object[])rows[1])[0]);
            // The value is converted to double, so the comparison does not depend on the numeric
            // type that is read back.
            Assert.Equal(2.0, Convert.ToDouble(((object[])rows[1])[2]));
        }

        [Fact]
        public void ExcelRefusesToOverwriteOrToWriteAMatrixOfAnotherSize()
        {
            var excel = new ExcelClosedXmlExecutor();
            string path = Path.Combine(folder, "old.xlsx");
            // A plain text file at the target path. The refused save must leave its content alone.
            File.WriteAllText(path, "keep");
            string handle = Handle(Excel(excel, new Dictionary<string, object> { { "operation", "create" } })["value"]);

            // One value for the two-cell range A1:B1 is refused with a message about matching the
            // range.
            var wrongSize = Record.Exception(() => Excel(excel, new Dictionary<string, object> { { "operation", "write_range" }, { "handle", handle }, { "worksheet", "Sheet1" }, { "range", "A1:B1" }, { "values", new object[] { new object[] { 1.0 } } } }));
            // The request has no overwrite flag, so saving over the existing file is refused.
            var overwrite = Record.Exception(() => Excel(excel, new Dictionary<string, object> { { "operation", "save" }, { "handle", handle }, { "path", path } }));

            Assert.Contains("match the range", wrongSize.Message);
            Assert.Contains("overwrite=true", overwrite.Message);
            Assert.Equal("keep", File.ReadAllText(path));
        }

        [Fact]
        public void WordFileIsReadChangedAndWritten()
        {
            string source = Path.Combine(folder, "note.docx");
            using (WordprocessingDocument document = WordprocessingDocument.Create(source, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                document.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("Drawing 001 rev A")))));
            }

            var bridge = new WordOpenXmlBridge();
            var word = new OfficeFileExecutor<WordOpenXmlRequest>(bridge.Execute, bridge.Reset);
            string handle = (string)Word(word, new Dictionary<string, object> { { "operation", "open" }, { "path", source } })["handle"];
            // expected_count 2 fails against a document that holds "rev A" once. The next call
            // with count 1 still finds the text, so the failed call changed nothing.
            var stale = Record.Exception(() => Word(word, new Dictionary<string, object> { { "operation", "replace_text" }, { "handle", handle }, { "part", "/word/document.xml" }, { "find", "rev A" }, { "replace", "rev B" }, { "expected_count", 2 } }));
            Word(word, new Dictionary<string, object> { { "operation", "replace_text" }, { "handle", handle }, { "part", "/word/document.xml" }, { "find", "rev A" }, { "replace", "rev B" }, { "expected_count", 1 } });
            // Adds an external relationship on the main document part. The reply's relationship id
            // is only checked to be non-empty.
            var link = Word(word, new Dictionary<string, object> { { "operation", "add_relationship" }, { "handle", handle }, { "parent_part", "/word/document.xml" }, { "external", true }, { "target_uri", "https://example.com/drawings" } });
            string saved = Path.Combine(folder, "saved.docx");
            Word(word, new Dictionary<string, object> { { "operation", "save" }, { "handle", handle }, { "path", saved } });

            Assert.Contains("expected_count", stale.Message);
            Assert.NotEmpty((string)link["relationship_id"]);
            // The saved file is opened read-only with the Open XML SDK, to check the replacement
            // without going through the executor.
            using (WordprocessingDocument document = WordprocessingDocument.Open(saved, false))
            {
                Assert.Equal("Drawing 001 rev B", document.MainDocumentPart.Document.Body.InnerText);
            }
            // Reopening the saved copy gives a new handle. read_text returns the paragraphs as
            // dictionaries, each with a text entry.
            string again = (string)Word(word, new Dictionary<string, object> { { "operation", "open" }, { "path", saved } })["handle"];
            var text = Word(word, new Dictionary<string, object> { { "operation", "read_text" }, { "handle", again }, { "part", "/word/document.xml" } });
            Assert.Equal("Drawing 001 rev B", ((Dictionary<string, object>)((object[])text["paragraphs"])[0])["text"]);
        }

        /// <summary>
        /// Takes the handle out of a reference dictionary, such as the value returned by create or
        /// open.
        /// </summary>
        private static string Handle(object reference) => (string)((Dictionary<string, object>)reference)["handle"];

        private static Dictionary<string, object> Excel(ExcelClosedXmlExecutor excel, Dictionary<string, object> data)
        {
            ExcelClosedXmlRequest request;
            string error;
            // TryCreate validates the dictionary. When it fails, its error becomes the assert
            // message.
            Assert.True(ExcelClosedXmlRequest.TryCreate(data, out request, out error), error);
            // Runs the async executor to completion on the test thread. GetResult rethrows the
            // original exception, not an AggregateException, so Record.Exception sees the
            // executor's own message.
            return excel.ExecuteAsync(request, CancellationToken.None).GetAwaiter().GetResult();
        }

        private static Dictionary<string, object> Word(OfficeFileExecutor<WordOpenXmlRequest> word, Dictionary<string, object> data)
        {
            WordOpenXmlRequest request;
            string error;
            Assert.True(WordOpenXmlRequest.TryCreate(data, out request, out error), error);
            return word.ExecuteAsync(request, CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}
