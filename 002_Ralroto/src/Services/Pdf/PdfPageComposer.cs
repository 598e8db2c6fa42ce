/*
 * Writes a PdfComposedPage's changes into one page of an open PDFium document and returns a page
 * handle with the images inserted. Element edits are applied and written first. Then the page is
 * either rescaled to its target size or has its content clipped, and finally it is reloaded so the
 * images can be inserted. Each intermediate step loads and closes its own handle through WithPage.
 * The returned handle belongs to the caller, who must close it with FPDF_ClosePage. Failures throw
 * PdfDocumentException with PDFCOMPOSE codes.
 */
using System;
using System.Runtime.InteropServices;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal static class PdfPageComposer
    {
        private const int BytesPerPixel = 4;

        public static IntPtr LoadComposedPage(
            IntPtr document,
            int pageIndex,
            PdfComposedPage page,
            PdfSystemFont systemFont)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));

            // Element edits run while the page still has its original geometry. The resize that
            // follows then transforms the edited content together with everything else.
            ApplyElementEdits(document, pageIndex, page, systemFont);
            if (page.TargetSize.HasValue)
            {
                ResizePage(document, pageIndex, page.TargetSize.Value);
            }
            else if (page.Images.Count > 0)
            {
                // With images but no resize, the content is wrapped at identity with a clip to its
                // bounding box. The resize branch wraps the content the same way through
                // TransformContent.
                IsolatePageContent(document, pageIndex);
            }

            // The page is loaded again after the earlier handles have closed, so this handle sees
            // the content those steps generated.
            IntPtr handle = LoadPage(document, pageIndex);
            try
            {
                InsertImages(document, handle, page);
                return handle;
            }
            catch
            {
                // The handle is closed only on failure. On success the caller takes ownership.
                PdfiumNative.FPDF_ClosePage(handle);
                throw;
            }
        }

        private static void ApplyElementEdits(
            IntPtr document,
            int pageIndex,
            PdfComposedPage page,
            PdfSystemFont systemFont)
        {
            if (page.ElementEdits.Count == 0)
            {
                return;
            }
            WithPage(document, pageIndex, handle =>
            {
                PdfElementEditor.Apply(handle, page.ElementEdits, systemFont);
                // Without GenerateContent, the edits made through the handle would not be written
                // into the page content before WithPage closes it.
                if (PdfiumNative.FPDFPage_GenerateContent(handle) == 0)
                {
                    throw new PdfDocumentException(
                        PdfFailureReason.WriteFailed,
                        "PDFCOMPOSE-006",
                        "The PDF engine could not write the page content with changed elements.");
                }
            });
        }

        private static void ResizePage(IntPtr document, int pageIndex, PdfPageSize size)
        {
            WithPage(document, pageIndex, handle =>
            {
                PdfiumNative.RectangleF bounding = GetBoundingBox(handle);
                // A rotation of 90 or 270 degrees (1 or 3) means the displayed width is the
                // unrotated height, so the target dimensions are swapped.
                bool rotated = GetRotation(handle) % 2 == 1;
                double width = rotated ? size.Height : size.Width;
                double height = rotated ? size.Width : size.Height;
                double sourceWidth = bounding.Right - bounding.Left;
                double sourceHeight = bounding.Top - bounding.Bottom;
                // A uniform scale fits the content inside the target while keeping its aspect
                // ratio, and the content is centered. For example, a 612×792 box resized to
                // 595.3×841.9 gets a scale of about 0.9727, offsetX 0 and offsetY about 35.8.
                double scale = Math.Min(width / sourceWidth, height / sourceHeight);
                double offsetX = (width - sourceWidth * scale) / 2;
                double offsetY = (height - sourceHeight * scale) / 2;
                // The translation subtracts the scaled bounding-box origin, so the box's left and
                // bottom edges land exactly at offsetX and offsetY.
                var matrix = new PdfAffineMatrix(
                    scale, 0, 0, scale,
                    offsetX - bounding.Left * scale,
                    offsetY - bounding.Bottom * scale);
                // The clip is the scaled bounding box in the new coordinates, so content outside
                // the original visible area stays hidden.
                TransformContent(
                    handle,
                    matrix,
                    offsetX,
                    offsetY,
                    offsetX + sourceWidth * scale,
                    offsetY + sourceHeight * scale);
                // Annotations get the same matrix so they stay aligned with the moved content.
                PdfiumNative.FPDFPage_TransformAnnots(
                    handle, matrix.A, matrix.B, matrix.C, matrix.D, matrix.E, matrix.F);
                // The media and crop boxes are reset to start at the origin with the new unrotated
                // size. The page's rotation value is left as it was.
                PdfiumNative.FPDFPage_SetMediaBox(handle, 0, 0, (float)width, (float)height);
                PdfiumNative.FPDFPage_SetCropBox(handle, 0, 0, (float)width, (float)height);
            });
        }

        private static void IsolatePageContent(IntPtr document, int pageIndex)
        {
            WithPage(document, pageIndex, handle =>
            {
                PdfiumNative.RectangleF bounding = GetBoundingBox(handle);
                TransformContent(
                    handle,
                    PdfAffineMatrix.Identity,
                    bounding.Left,
                    bounding.Bottom,
                    bounding.Right,
                    bounding.Top);
            });
        }

        private static void TransformContent(
            IntPtr handle,
            PdfAffineMatrix matrix,
            double left,
            double bottom,
            double right,
            double top)
        {
            // PDFium's matrix and rectangle structs hold floats, so the values are narrowed here.
            var pdfMatrix = new PdfiumNative.MatrixF
            {
                A = (float)matrix.A,
                B = (float)matrix.B,
                C = (float)matrix.C,
                D = (float)matrix.D,
                E = (float)matrix.E,
                F = (float)matrix.F
            };
            var rectangle = new PdfiumNative.RectangleF
            {
                Left = (float)left,
                Bottom = (float)bottom,
                Right = (float)right,
                Top = (float)top
            };
            PdfiumNative.FPDFPage_TransFormWithClip(handle, ref pdfMatrix, ref rectangle);
        }

        private static void InsertImages(IntPtr document, IntPtr handle, PdfComposedPage page)
        {
            if (page.Images.Count == 0)
            {
                return;
            }

            PdfPageSize displaySize;
            // Images are laid out in display space, as the page appears after rotation, and then
            // mapped into the page's own coordinate space.
            PdfAffineMatrix displayToPage = GetDisplayToPageMatrix(handle, out displaySize);
            foreach (PdfImagePlacement placement in page.Images)
            {
                // The chain maps the unit square to the image frame in display units, then to page
                // coordinates. A rotated page therefore still shows the image as placed.
                PdfAffineMatrix imageMatrix = PdfImageLayout.GetFrame(placement, displaySize, page.Page.LayoutKey)
                    .GetImageMatrix()
                    .Then(displayToPage);
                InsertImage(document, handle, placement.Image, imageMatrix);
            }

            // Content is generated once after all images are inserted, rather than once per image.
            if (PdfiumNative.FPDFPage_GenerateContent(handle) == 0)
            {
                throw new PdfDocumentException(
                    PdfFailureReason.WriteFailed,
                    "PDFCOMPOSE-003",
                    "The PDF engine could not write the page content with images.");
            }
        }

        private static void InsertImage(
            IntPtr document,
            IntPtr handle,
            PdfImageSource image,
            PdfAffineMatrix matrix)
        {
            IntPtr imageObject = PdfiumNative.FPDFPageObj_NewImageObj(document);
            if (imageObject == IntPtr.Zero)
            {
                throw new PdfDocumentException(
                    PdfFailureReason.WriteFailed,
                    "PDFCOMPOSE-004",
                    "The PDF engine could not create an image object.");
            }

            // Until InsertObject runs, the page does not own the image object, so it has to be
            // destroyed here if loading or positioning fails.
            try
            {
                LoadImage(imageObject, image);
                PdfiumNative.FPDFImageObj_SetMatrix(
                    imageObject,
                    matrix.A,
                    matrix.B,
                    matrix.C,
                    matrix.D,
                    matrix.E,
                    matrix.F);
            }
            catch
            {
                PdfiumNative.FPDFPageObj_Destroy(imageObject);
                throw;
            }

            PdfiumNative.FPDFPage_InsertObject(handle, imageObject);
        }

        private static void LoadImage(IntPtr imageObject, PdfImageSource image)
        {
            // JPEGs are embedded from their original bytes. Every other image is embedded from its
            // decoded BGRA pixels.
            bool loaded = image.IsJpeg
                ? new PdfiumJpegReader(image.JpegContent).LoadInto(imageObject)
                : SetBitmap(imageObject, image);

            if (!loaded)
            {
                throw new PdfDocumentException(
                    PdfFailureReason.ImageUnreadable,
                    "PDFCOMPOSE-005",
                    "The PDF engine could not embed the image " + image.FileName + ".");
            }
        }

        private static bool SetBitmap(IntPtr imageObject, PdfImageSource image)
        {
            // The array is pinned because the native bitmap wraps this memory directly instead of
            // copying it. The bitmap is destroyed before the pin is released. The stride of width
            // × 4 matches the layout produced by PdfImageLoader.
            GCHandle pixelHandle = GCHandle.Alloc(image.Pixels, GCHandleType.Pinned);
            try
            {
                IntPtr bitmap = PdfiumNative.FPDFBitmap_CreateEx(
                    image.PixelWidth,
                    image.PixelHeight,
                    BytesPerPixel,
                    pixelHandle.AddrOfPinnedObject(),
                    image.PixelWidth * BytesPerPixel);
                if (bitmap == IntPtr.Zero)
                {
                    return false;
                }

                try
                {
                    // Passing no pages and a count of 0 sets the bitmap only on this image object.
                    return PdfiumNative.FPDFImageObj_SetBitmap(IntPtr.Zero, 0, imageObject, bitmap) != 0;
                }
                finally
                {
                    PdfiumNative.FPDFBitmap_Destroy(bitmap);
                }
            }
            finally
            {
                pixelHandle.Free();
            }
        }

        private static PdfAffineMatrix GetDisplayToPageMatrix(IntPtr handle, out PdfPageSize displaySize)
        {
            PdfiumNative.RectangleF box = GetBoundingBox(handle);
            return PdfPageGeometry.CreateDisplayToPage(
                box.Left,
                box.Bottom,
                box.Right,
                box.Top,
                GetRotation(handle),
                out displaySize);
        }

        internal static int GetRotation(IntPtr handle)
        {
            // C# remainder keeps the sign of its operand, so negative values are shifted into
            // 0..3. For example, -1 becomes 3.
            int rotation = PdfiumNative.FPDFPage_GetRotation(handle) % 4;
            return rotation < 0 ? rotation + 4 : rotation;
        }

        internal static PdfiumNative.RectangleF GetBoundingBox(IntPtr handle)
        {
            PdfiumNative.RectangleF box;
            // An empty or inverted box is rejected. The width and height derived from it later are
            // then always positive, so ResizePage never divides by zero.
            if (PdfiumNative.FPDF_GetPageBoundingBox(handle, out box) == 0 ||
                box.Right <= box.Left || box.Top <= box.Bottom)
            {
                throw new PdfDocumentException(
                    PdfFailureReason.PageUnavailable,
                    "PDFCOMPOSE-002",
                    "The page has no visible area.");
            }
            return box;
        }

        /// <summary>
        /// The handle is closed even when the action throws, so intermediate steps never leave
        /// pages open.
        /// </summary>
        private static void WithPage(IntPtr document, int pageIndex, Action<IntPtr> action)
        {
            IntPtr handle = LoadPage(document, pageIndex);
            try
            {
                action(handle);
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(handle);
            }
        }

        private static IntPtr LoadPage(IntPtr document, int pageIndex)
        {
            IntPtr handle = PdfiumNative.FPDF_LoadPage(document, pageIndex);
            if (handle == IntPtr.Zero)
            {
                throw new PdfDocumentException(
                    PdfFailureReason.PageUnavailable,
                    "PDFCOMPOSE-001",
                    "The PDF engine could not load a page to change it.");
            }
            return handle;
        }
    }
}
