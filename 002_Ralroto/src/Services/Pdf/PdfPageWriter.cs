/*
 * Builds a new PDFium document from composed pages, saves it to a temporary file, copies that file
 * over the target path and then deletes it. Source pages are imported in runs of consecutive pages
 * from one source. Each page that reports HasEdits is then reloaded through PdfPageComposer, and
 * the document is streamed out through PdfiumStreamWriter. Native work runs inside
 * PdfiumLibrary.Run. Failures surface as PdfDocumentException with a WriteFailed or
 * PageUnavailable reason, while a failed delete of the temporary file is only traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    // Writes a temporary file before replacing the target.
    internal sealed class PdfPageWriter
    {
        /// <summary>
        /// Collects the page indexes taken from one source in a row, so they can be imported with a
        /// single PDFium call.
        /// </summary>
        private sealed class PageRun
        {
            public PageRun(PdfSourceDocument source)
            {
                Source = source;
            }

            public PdfSourceDocument Source { get; }

            public List<int> PageIndexes { get; } = new List<int>();
        }

        public void Write(IReadOnlyList<PdfComposedPage> pages, string filePath)
        {
            if (pages == null || pages.Count == 0)
                throw new ArgumentException("There are no pages to write.", nameof(pages));
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path is empty.", nameof(filePath));

            // The target is touched only after the whole document has been built and saved, so a
            // failure before the copy leaves an existing target file as it was.
            var temporaryPath = CreateTemporaryFile();

            try
            {
                PdfiumLibrary.Run(() => WriteDocument(pages, temporaryPath));
                CopyToTarget(temporaryPath, filePath);
            }
            finally
            {
                // Runs after success and failure alike, so the temporary file does not linger.
                DeleteTemporaryFile(temporaryPath);
            }
        }

        private static void WriteDocument(IReadOnlyList<PdfComposedPage> pages, string filePath)
        {
            var document = PdfiumNative.FPDF_CreateNewDocument();

            if (document == IntPtr.Zero)
                throw new PdfDocumentException(PdfFailureReason.WriteFailed, "PDFWRITE-001", "The PDF engine could not create a new document.");

            try
            {
                using (var systemFont = new PdfSystemFont(document))
                {
                    // Imports every page before composing, so page i of the new document
                    // corresponds to pages[i] in ComposeEditedPages.
                    ImportPages(document, pages.Select(page => page.Page).ToList());
                    ComposeEditedPages(document, pages, systemFont);
                    // Saves while the system font is still alive, because the using block ends
                    // only after SaveDocument.
                    SaveDocument(document, filePath);
                }
            }
            finally
            {
                PdfiumNative.FPDF_CloseDocument(document);
            }
        }

        internal static void ImportPage(IntPtr document, PdfPageReference page, int insertIndex) =>
            ImportRun(document, page.Source, new[] { page.PageIndex }, insertIndex);

        private static void ImportPages(IntPtr document, IReadOnlyList<PdfPageReference> pages)
        {
            // Runs are inserted back to back: after a 3-page run at index 0, the next run starts
            // at index 3.
            var insertIndex = 0;
            var runs = GetSourceRuns(pages);
            foreach (var run in runs)
            {
                var indexes = run.PageIndexes.ToArray();
                ImportRun(document, run.Source, indexes, insertIndex);
                insertIndex += indexes.Length;
            }
        }

        private static void ImportRun(IntPtr document, PdfSourceDocument source, int[] pageIndexes, int insertIndex)
        {
            // A zero result from PDFium is treated as failure; the message names the source file
            // but not the page.
            if (PdfiumNative.FPDF_ImportPagesByIndex(document, source.Handle, pageIndexes, (uint)pageIndexes.Length, insertIndex) == 0)
                throw new PdfDocumentException(PdfFailureReason.PageUnavailable, "PDFWRITE-002", "The PDF engine could not copy pages from " + Path.GetFileName(source.FilePath) + ".");
        }

        private static void ComposeEditedPages(IntPtr document, IReadOnlyList<PdfComposedPage> pages, PdfSystemFont systemFont)
        {
            for (var index = 0; index < pages.Count; index++)
            {
                if (!pages[index].HasEdits)
                    continue;

                // Only pages that report edits are reloaded through PdfPageComposer; the returned
                // page handle is closed at once because nothing here draws from it.
                PdfiumNative.FPDF_ClosePage(PdfPageComposer.LoadComposedPage(document, index, pages[index], systemFont));
            }
        }

        // Consecutive pages from one source are imported together, in their original order.
        private static List<PageRun> GetSourceRuns(IReadOnlyList<PdfPageReference> pages)
        {
            var runs = new List<PageRun>();

            foreach (var page in pages)
            {
                var run = runs.Count > 0 ? runs[runs.Count - 1] : null;

                // Example: pages A0 A1 B0 A2 give three runs, A[0, 1], B[0] and A[2]. A source
                // that reappears later starts a new run, so the output order is kept.
                if (run == null || run.Source != page.Source)
                {
                    run = new PageRun(page.Source);
                    runs.Add(run);
                }

                run.PageIndexes.Add(page.PageIndex);
            }

            return runs;
        }

        private static void SaveDocument(IntPtr document, string filePath)
        {
            // FileMode.Create truncates the empty file that Path.GetTempFileName already created.
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var writer = new PdfiumStreamWriter(stream);

                if (writer.Save(document))
                    return;

                // Adds the stream's own exception message when one was captured, and keeps that
                // exception as the inner one.
                var detail = writer.WriteError == null ? "" : " " + writer.WriteError.Message;
                throw new PdfDocumentException(PdfFailureReason.WriteFailed, "PDFWRITE-003", "The PDF engine could not save the document." + detail, writer.WriteError);
            }
        }

        private static string CreateTemporaryFile()
        {
            try
            {
                return Path.GetTempFileName();
            }
            catch (IOException ex)
            {
                throw new PdfDocumentException(PdfFailureReason.WriteFailed, "PDFWRITE-004", "Could not create a temporary file. " + ex.Message, ex);
            }
        }

        private static void CopyToTarget(string temporaryPath, string filePath)
        {
            try
            {
                // Overwriting is allowed, so an existing target is replaced.
                File.Copy(temporaryPath, filePath, true);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException || ex is NotSupportedException || ex is ArgumentException)
            {
                throw new PdfDocumentException(PdfFailureReason.WriteFailed, "PDFWRITE-005", "Could not write the PDF file. " + ex.Message, ex);
            }
        }

        private static void DeleteTemporaryFile(string temporaryPath)
        {
            try
            {
                File.Delete(temporaryPath);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Trace.TraceWarning("[PDFWRITE-006] Could not delete a temporary PDF file. " + ex.Message);
            }
        }
    }
}
