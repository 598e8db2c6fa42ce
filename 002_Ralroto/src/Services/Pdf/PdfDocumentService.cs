/*
 * Opens PDF files and image-only blank pages as source documents, then hands out one reference per
 * page. Rendering, saving and merging go through the page renderer and the page writer. Sources
 * created here are recorded in a locked list, so their native handles stay open while page
 * references use them. ReleaseUnusedSources disposes the sources that no given document still
 * uses, and Dispose releases all of them. Pending watermarks from Watermarks are paired with each
 * page through PdfComposedPage when it is rendered or written. After SaveAs, the document points
 * at pages of the newly written file, and those pages record the watermarks applied to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ralroto.Models.Pdf;
using ralroto.Properties;

namespace ralroto.Services.Pdf
{
    // GUI-independent access to the PDF editor; it keeps PDFium handles alive across changes.
    internal sealed class PdfDocumentService : IDisposable
    {
        /// <summary>
        /// Guards _sources, which both AddSource and ReleaseUnusedSources change.
        /// </summary>
        private readonly object _sourcesLock = new object();
        private readonly List<PdfSourceDocument> _sources = new List<PdfSourceDocument>();
        /// <summary>
        /// Margin passed to PdfImageLayout.FitIntoPage when an image becomes a page of its own.
        /// </summary>
        private const double ImagePageMargin = 28.34645669291339;
        /// <summary>
        /// Width and maximum height, as percentages of the page, passed to PlaceCentered when an
        /// image is placed on an existing page.
        /// </summary>
        private const double PageImageWidthPercent = 30.0;
        private const double PageImageMaxHeightPercent = 90.0;
        private readonly PdfPageRenderer _renderer = new PdfPageRenderer();
        private readonly PdfPageWriter _writer = new PdfPageWriter();
        public PdfWatermarkList Watermarks { get; } = new PdfWatermarkList();
        /// <summary>
        /// Caches parsed content for each page reference object. Entries are keyed by reference
        /// identity and vanish once the reference is collected, so PdfPageElementReader reads a
        /// live page only once.
        /// </summary>
        private readonly ConditionalWeakTable<PdfPageReference, PdfPageContent> _pageContents =
            new ConditionalWeakTable<PdfPageReference, PdfPageContent>();

        /// <summary>
        /// The new document starts from the pages of a freshly opened source and is not marked as
        /// modified.
        /// </summary>
        public PdfEditableDocument OpenDocument(string filePath) =>
            new PdfEditableDocument(filePath, OpenPages(filePath));

        /// <summary>
        /// Each call opens the file again as a new source, so opening one path twice yields two
        /// independent sources and page sets.
        /// </summary>
        public IReadOnlyList<PdfPageReference> OpenPages(string filePath) => GetPages(AddSource(PdfSourceDocument.Open(filePath)));

        private PdfSourceDocument AddSource(PdfSourceDocument source)
        {
            lock (_sourcesLock)
                _sources.Add(source);

            return source;
        }

        /// <summary>
        /// Creates one reference for each index from 0 to PageCount - 1; a source with zero pages
        /// gives an empty list.
        /// </summary>
        private static List<PdfPageReference> GetPages(PdfSourceDocument source) =>
            Enumerable.Range(0, source.PageCount)
                .Select(pageIndex => new PdfPageReference(source, pageIndex))
                .ToList();

        public PdfImageSource LoadImage(string filePath) => PdfImageLoader.Load(filePath);

        public PdfPageReference CreateImagePage(PdfImageSource image)
        {
            if (image == null) throw new ArgumentNullException(nameof(image));

            // The flag passed to GetSize is true only when the image is strictly wider than tall,
            // so a 500 x 500 image gets the same size as a tall one.
            var pageSize = PdfPageFormat.A4.GetSize(image.PixelWidth > image.PixelHeight);
            // The blank page is a new single-page source, registered like opened files so
            // ReleaseUnusedSources can dispose it; its only page has index 0.
            var page = new PdfPageReference(AddSource(PdfSourceDocument.CreateBlank(image.FilePath, pageSize)), 0);
            var placement = new PdfImagePlacement(image);
            PdfImageLayout.FitIntoPage(placement, pageSize, ImagePageMargin);
            page.AddImage(placement);
            return page;
        }

        public PdfImagePlacement CreatePageImage(PdfPageReference page, PdfImageSource image)
        {
            // Only positions the image against the page's effective size and does not attach it to
            // the page. A null page fails inside GetPageSize.
            var placement = new PdfImagePlacement(image);
            PdfImageLayout.PlaceCentered(
                placement,
                GetPageSize(page),
                PageImageWidthPercent,
                PageImageMaxHeightPercent);
            return placement;
        }

        public IReadOnlyList<PdfImagePlacement> GetPageImages(PdfPageReference page) =>
            page == null
                ? throw new ArgumentNullException(nameof(page))
                : page.Images.Concat(Watermarks.GetPending(page)).ToList();

        public PdfPageContent GetPageContent(PdfPageReference page) =>
            page == null
                ? throw new ArgumentNullException(nameof(page))
                : _pageContents.GetValue(page, PdfPageElementReader.Read);

        public IReadOnlyList<PdfElementView> GetElementViews(PdfPageReference page)
        {
            var content = GetPageContent(page);
            // Geometry is computed for the page's target size, which is null when no output size
            // was requested. The page's element edits are passed along with it.
            return PdfElementHitTest.GetViews(content, content.GetGeometry(page.TargetSize), page.ElementEdits);
        }

        public PdfPageSize GetPageSize(PdfPageReference page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            // A requested target size takes precedence over the source page's own size.
            return page.TargetSize ?? GetOriginalPageSize(page);
        }

        // Raw source-page size, ignoring any requested output size.
        public PdfPageSize GetOriginalPageSize(PdfPageReference page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));

            return PdfiumLibrary.Run(() =>
            {
                // A zero result or a non-positive dimension both count as an unreadable page. The
                // message is one-based, so index 0 reads as page 1.
                if (PdfiumNative.FPDF_GetPageSizeByIndexF(page.Source.Handle, page.PageIndex, out var pageSize) == 0 ||
                    pageSize.Width <= 0f || pageSize.Height <= 0f)
                    throw new PdfDocumentException(PdfFailureReason.PageUnavailable, "PDFSERVICE-001", "The PDF engine could not read the size of page " + (page.PageIndex + 1) + ".");

                return new PdfPageSize(pageSize.Width, pageSize.Height);
            });
        }

        public PdfComposedPage GetComposedPage(PdfPageReference page) =>
            new PdfComposedPage(page, Watermarks.GetPending(page));

        public PdfPageImage RenderPage(PdfComposedPage page, int maxWidth, int maxHeight) =>
            _renderer.Render(page, maxWidth, maxHeight);

        public PdfPageImage RenderPage(PdfPageReference page, int maxWidth, int maxHeight) =>
            _renderer.Render(new PdfComposedPage(page, Array.Empty<PdfImagePlacement>()), maxWidth, maxHeight);

        public void Save(PdfEditableDocument document)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            SaveAs(document, document.FilePath);
        }

        public void SaveAs(PdfEditableDocument document, string filePath)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));

            // Pending watermarks are captured into the composed pages here, so the same set is
            // both written and recorded as applied below.
            var composedPages = document.Pages.Select(GetComposedPage).ToList();
            _writer.Write(composedPages, filePath);
            // The written file is reopened as a new source. The document's pages then point at it,
            // and the old sources stay registered until ReleaseUnusedSources.
            var savedPages = OpenPages(filePath);

            // Pairs composed and reopened pages by position and stops at the shorter list. Each
            // saved page gets its earlier watermarks plus the ones just written.
            for (var index = 0; index < composedPages.Count && index < savedPages.Count; index++)
                savedPages[index].SetWatermarksApplied(composedPages[index].Page.AppliedWatermarks.Concat(composedPages[index].Watermarks));

            document.SetSaved(filePath, savedPages);
        }

        public void Merge(IEnumerable<PdfEditableDocument> documents, string filePath)
        {
            if (documents == null)
                throw new ArgumentNullException(nameof(documents));

            // Concatenates the pages of all documents in the given order, with their pending
            // watermarks. Unlike SaveAs, no document is updated and the written file is not
            // reopened.
            var pages = documents.SelectMany(document => document.Pages).Select(GetComposedPage).ToList();
            _writer.Write(pages, filePath);
        }

        public void ReleaseUnusedSources(IEnumerable<PdfEditableDocument> openDocuments)
        {
            // A null argument counts as no open documents, so every registered source becomes
            // unused; Dispose relies on this.
            var usedSources = new HashSet<PdfSourceDocument>((openDocuments ?? Enumerable.Empty<PdfEditableDocument>())
                .SelectMany(document => document.Pages).Select(page => page.Source));
            List<PdfSourceDocument> oldSources;

            lock (_sourcesLock)
            {
                // Unused sources are picked and removed under the lock, but they are disposed only
                // after the lock is released.
                oldSources = _sources.Where(source => !usedSources.Contains(source)).ToList();
                _sources.RemoveAll(source => !usedSources.Contains(source));
            }

            oldSources.ForEach(source => source.Dispose());
        }

        public void Dispose() => ReleaseUnusedSources(null);
    }
}
