/*
 * Renders a page into a buffer of 4 bytes per pixel, scaled to fit a maximum width and height
 * while keeping its aspect ratio. A page without edits is drawn straight from its source document.
 * A page that reports HasEdits is first copied into a temporary PDFium document, composed by
 * PdfPageComposer, and drawn from there. The work runs inside PdfiumLibrary.Run, and the native
 * page, bitmap and document handles opened here are released in finally blocks.
 */
using System;
using System.Runtime.InteropServices;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfPageRenderer
    {
        private const int BytesPerPixel = 4;
        private const uint WhiteColor = 0xFFFFFFFF;

        public PdfPageImage Render(PdfComposedPage page, int maxWidth, int maxHeight)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (maxWidth <= 0) throw new ArgumentOutOfRangeException(nameof(maxWidth));
            if (maxHeight <= 0) throw new ArgumentOutOfRangeException(nameof(maxHeight));

            // Picks the path once per call: an unedited page skips creating a temporary document.
            return PdfiumLibrary.Run(() => page.HasEdits
                ? RenderComposedPage(page, maxWidth, maxHeight)
                : RenderSourcePage(page.Page, maxWidth, maxHeight));
        }

        private static PdfPageImage RenderSourcePage(PdfPageReference page, int maxWidth, int maxHeight)
        {
            var pageHandle = PdfiumNative.FPDF_LoadPage(page.Source.Handle, page.PageIndex);
            if (pageHandle == IntPtr.Zero)
                throw new PdfDocumentException(PdfFailureReason.PageUnavailable, "PDFRENDER-001", "The PDF engine could not load page " + (page.PageIndex + 1) + ".");

            try
            {
                return RenderLoadedPage(pageHandle, maxWidth, maxHeight);
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(pageHandle);
            }
        }

        private static PdfPageImage RenderComposedPage(PdfComposedPage page, int maxWidth, int maxHeight)
        {
            var document = PdfiumNative.FPDF_CreateNewDocument();
            if (document == IntPtr.Zero)
                throw new PdfDocumentException(PdfFailureReason.PageUnavailable, "PDFRENDER-003", "The PDF engine could not create a document to draw the changed page.");

            try
            {
                using (var systemFont = new PdfSystemFont(document))
                {
                    // Importing into the empty document at index 0 makes the copied page page 0,
                    // which LoadComposedPage then loads.
                    PdfPageWriter.ImportPage(document, page.Page, 0);
                    // Rendering runs inside the using block, so the system font is disposed only
                    // after the page has been drawn.
                    return RenderPage(PdfPageComposer.LoadComposedPage(document, 0, page, systemFont), maxWidth, maxHeight);
                }
            }
            finally
            {
                PdfiumNative.FPDF_CloseDocument(document);
            }
        }

        // Renders the page and closes its PDFium handle.
        private static PdfPageImage RenderPage(IntPtr pageHandle, int maxWidth, int maxHeight)
        {
            try
            {
                return RenderLoadedPage(pageHandle, maxWidth, maxHeight);
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(pageHandle);
            }
        }

        private static PdfPageImage RenderLoadedPage(IntPtr pageHandle, int maxWidth, int maxHeight)
        {
            // Sizes below 1 are raised to 1 so the scale ratio stays finite.
            var pageSize = new PdfPageSize(Math.Max(1f, PdfiumNative.FPDF_GetPageWidthF(pageHandle)), Math.Max(1f, PdfiumNative.FPDF_GetPageHeightF(pageHandle)));
            GetImageSize((float)pageSize.Width, (float)pageSize.Height, maxWidth, maxHeight, out var width, out var height);
            return RenderBitmap(pageHandle, width, height, pageSize);
        }

        private static PdfPageImage RenderBitmap(IntPtr pageHandle, int width, int height, PdfPageSize pageSize)
        {
            var stride = width * BytesPerPixel;
            // Rows are packed without padding: 283 x 400 pixels give a stride of 1132 and 452,800
            // bytes.
            var pixels = new byte[stride * height];
            // Pinned so PDFium can write into the managed array through its raw address; the pin
            // is freed only after DrawPage has destroyed the bitmap.
            var gcHandle = GCHandle.Alloc(pixels, GCHandleType.Pinned);

            try
            {
                var bitmap = PdfiumNative.FPDFBitmap_CreateEx(width, height, 4, gcHandle.AddrOfPinnedObject(), stride);
                if (bitmap == IntPtr.Zero)
                    throw new PdfDocumentException(PdfFailureReason.PageUnavailable, "PDFRENDER-002", "The PDF engine could not allocate the page image.");

                DrawPage(bitmap, pageHandle, width, height);
            }
            finally
            {
                gcHandle.Free();
            }

            // The array outlives its pin and is handed to the image once drawing has finished.
            return new PdfPageImage(width, height, stride, pixels, pageSize);
        }

        private static void DrawPage(IntPtr bitmap, IntPtr pageHandle, int width, int height)
        {
            try
            {
                // Paints the whole bitmap white before rendering, so areas the page does not paint
                // come out white rather than as zero bytes.
                PdfiumNative.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, WhiteColor);
                PdfiumNative.FPDF_RenderPageBitmap(bitmap, pageHandle, 0, 0, width, height, 0, 1);
            }
            finally
            {
                // Destroys the PDFium bitmap wrapper even when rendering throws; the pixel array
                // it drew into is managed and stays usable.
                PdfiumNative.FPDFBitmap_Destroy(bitmap);
            }
        }

        internal static void GetImageSize(float pageWidth, float pageHeight, int maxWidth, int maxHeight, out int width, out int height)
        {
            double sourceWidth = pageWidth > 0f ? pageWidth : 1f;
            double sourceHeight = pageHeight > 0f ? pageHeight : 1f;
            // The smaller factor keeps both sides within bounds. For a 595 x 842 page and a 400 x
            // 400 limit, the ratios are 0.672 and 0.475; 0.475 gives 283 x 400.
            var ratio = Math.Min(maxWidth / sourceWidth, maxHeight / sourceHeight);

            // Rounding can reach zero for very thin pages; Max keeps at least one pixel on each
            // side.
            width = Math.Max(1, (int)Math.Round(sourceWidth * ratio));
            height = Math.Max(1, (int)Math.Round(sourceHeight * ratio));
        }
    }
}
