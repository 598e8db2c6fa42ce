/*
 * Exercises PdfDocumentService against small PDFs that WritePdf writes by hand. xUnit builds a new
 * instance for each test, so each test gets its own temporary folder and service, and Dispose
 * removes both afterwards. The tests follow a document through reading, rendering, resizing,
 * deleting, saving and reopening, and they also check merging and the refusal of a file that is
 * not a PDF.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ralroto.Models.Pdf;
using ralroto.Services.Pdf;
using Xunit;

namespace Ralroto.Tests.Pdf
{
    public sealed class PdfDocumentServiceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-pdf-" + Guid.NewGuid().ToString("N"));
        private readonly PdfDocumentService service = new PdfDocumentService();

        public PdfDocumentServiceTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The service is disposed before the folder is deleted recursively, along with every
            // file written into it.
            service.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PagesAreReadRenderedResizedAndWritten()
        {
            string source = WritePdf("two.pdf", 200, 100, 2);
            PdfEditableDocument document = service.OpenDocument(source);

            Assert.Equal(2, document.Pages.Count);
            PdfPageSize size = service.GetPageSize(document.Pages[0]);
            Assert.Equal(200, size.Width, 3);
            Assert.True(size.IsLandscape);

            // The black square fills the lower left quarter of the page.
            PdfPageImage image = service.RenderPage(document.Pages[0], 100, 100);
            Assert.Equal(100, image.Width);
            // The 200 by 100 page is rendered into a 100 by 100 box and keeps its 2:1 ratio,
            // giving 100 by 50 pixels.
            Assert.Equal(50, image.Height);
            // Rows count from the top, so (10, 40) lies in the bottom-left quarter under the black
            // square, and (90, 10) lies in the blank top right.
            Assert.Equal(0, Pixel(image, 10, 40));
            Assert.Equal(255, Pixel(image, 90, 10));

            // Page indexes are zero-based: page 1 is resized first, then page 0 is deleted, which
            // leaves the resized page as the only one.
            document.SetPageSize(new[] { 1 }, PdfPageFormat.A4.GetSize(false));
            document.DeletePages(new[] { 0 });
            string saved = Path.Combine(folder, "saved.pdf");
            service.SaveAs(document, saved);

            PdfEditableDocument reopened = service.OpenDocument(saved);
            Assert.Single(reopened.Pages);
            Assert.Equal("A4", PdfPageFormat.Find(service.GetPageSize(reopened.Pages[0])).Name);
        }

        [Fact]
        public void MergeWritesThePagesOfEveryDocument()
        {
            var documents = new[] { service.OpenDocument(WritePdf("a.pdf", 100, 100, 1)), service.OpenDocument(WritePdf("b.pdf", 100, 100, 2)) };
            string merged = Path.Combine(folder, "merged.pdf");

            service.Merge(documents, merged);

            Assert.Equal(3, service.OpenPages(merged).Count);
            Assert.False(documents[0].IsModified);
        }

        [Fact]
        public void FileThatIsNoPdfIsRefusedWithItsReason()
        {
            string path = Path.Combine(folder, "text.pdf");
            File.WriteAllText(path, "not a pdf");

            var error = Assert.Throws<PdfDocumentException>(() => service.OpenDocument(path));

            Assert.Equal(PdfFailureReason.InvalidFormat, error.Reason);
        }

        /// <summary>
        /// Each pixel takes four bytes; this reads the first byte of pixel (x, y), which sits at y
        /// * Stride + x * 4.
        /// </summary>
        private static int Pixel(PdfPageImage image, int x, int y) => image.Pixels[y * image.Stride + x * 4];

        // A plain PDF whose pages each hold a black square over the lower left quarter.
        private string WritePdf(string name, int width, int height, int pageCount)
        {
            // An object's number is its list index plus one; slot 1, the page tree, stays null
            // until the page references are known.
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
            var kids = new List<string>();
            for (int index = 0; index < pageCount; index++)
            {
                // PDF puts the origin at the lower left, so this black fill covers the lower left
                // quarter: "0 0 100 50 re f" for a 200 by 100 page.
                string content = "0 0 0 rg 0 0 " + (width / 2) + " " + (height / 2) + " re f";
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                // Here objects.Count is the stream's object number, and after the page is added it
                // is the page's number: 3 and 4 for the first page.
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Contents " + objects.Count + " 0 R >>");
                kids.Add(objects.Count + " 0 R");
            }

            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", kids) + "] /Count " + pageCount + " >>";
            var text = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int index = 0; index < objects.Count; index++)
            {
                offsets.Add(text.Length);
                text.Append(index + 1).Append(" 0 obj\n").Append(objects[index]).Append("\nendobj\n");
            }

            int xref = text.Length;
            // The entries cover the free object 0 plus every object, hence Count + 1; offsets are
            // character counts, which equal byte counts because the file is written as ASCII.
            text.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(offset => text.Append(offset.ToString("D10")).Append(" 00000 n \n"));
            text.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text.ToString(), Encoding.ASCII);
            return path;
        }
    }
}
