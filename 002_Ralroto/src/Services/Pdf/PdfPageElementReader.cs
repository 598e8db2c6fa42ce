/*
 * Reads every drawable object on a PDF page into PdfPageElement records in page coordinates.
 * ReadPage opens the page and its text page, and ReadObjects walks the object tree. Form objects
 * are not emitted; instead ReadObjects descends into them with their matrix composed onto the
 * running transform. CreateElement turns text, image, path and shading objects into elements, each
 * carrying the chain of indices used to reach it, the same chain PdfElementEditor follows. Both
 * page handles are closed in a finally block whether reading succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal static class PdfPageElementReader
    {
        /// <summary>
        /// Number of straight pieces each cubic Bézier curve is split into when flattened into
        /// lines.
        /// </summary>
        private const int CurveSteps = 8;

        public static PdfPageContent Read(PdfPageReference page)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // All engine calls for the read happen inside the delegate passed to
            // PdfiumLibrary.Run.
            return PdfiumLibrary.Run(() => ReadPage(page));
        }

        private static PdfPageContent ReadPage(PdfPageReference page)
        {
            IntPtr handle = PdfiumNative.FPDF_LoadPage(page.Source.Handle, page.PageIndex);
            if (handle == IntPtr.Zero)
            {
                // The message shows page numbers one-based, so index 0 reads as page 1.
                throw new PdfDocumentException(
                    PdfFailureReason.PageUnavailable,
                    "PDFELEMENT-001",
                    "The PDF engine could not load page " + (page.PageIndex + 1) + " to read its elements.");
            }

            // A zero text-page handle is tolerated; text elements then get empty text.
            IntPtr textPage = PdfiumNative.FPDFText_LoadPage(handle);
            try
            {
                List<PdfPageElement> elements = new List<PdfPageElement>();
                // The top level starts with an empty path and the identity transform.
                ReadObjects(
                    PdfiumNative.FPDFPage_CountObjects(handle),
                    index => PdfiumNative.FPDFPage_GetObject(handle, index),
                    Array.Empty<int>(),
                    PdfAffineMatrix.Identity,
                    textPage,
                    elements);

                PdfiumNative.RectangleF box = PdfPageComposer.GetBoundingBox(handle);
                return new PdfPageContent(
                    box.Left,
                    box.Bottom,
                    box.Right,
                    box.Top,
                    PdfPageComposer.GetRotation(handle),
                    elements);
            }
            finally
            {
                if (textPage != IntPtr.Zero)
                {
                    PdfiumNative.FPDFText_ClosePage(textPage);
                }
                PdfiumNative.FPDF_ClosePage(handle);
            }
        }

        private static void ReadObjects(
            int count,
            Func<int, IntPtr> getObject,
            IReadOnlyList<int> parentPath,
            PdfAffineMatrix toPage,
            IntPtr textPage,
            List<PdfPageElement> elements)
        {
            for (int index = 0; index < count; index++)
            {
                IntPtr pageObject = getObject(index);
                // A null handle is skipped but still uses up its index, which keeps paths aligned
                // with the engine's indices.
                if (pageObject == IntPtr.Zero)
                {
                    continue;
                }

                // For example, a child at index 4 inside the form at path [1] gets path [1, 4].
                int[] path = parentPath.Concat(new[] { index }).ToArray();
                if (PdfiumNative.FPDFPageObj_GetType(pageObject) == PdfiumNative.ObjectForm)
                {
                    // The form's own matrix is applied before the parent transform, and the form
                    // itself produces no element.
                    PdfAffineMatrix formMatrix = GetMatrix(pageObject);
                    ReadObjects(
                        PdfiumNative.FPDFFormObj_CountObjects(pageObject),
                        childIndex => PdfiumNative.FPDFFormObj_GetObject(pageObject, (uint)childIndex),
                        path,
                        formMatrix.Then(toPage),
                        textPage,
                        elements);
                    continue;
                }

                PdfPageElement element = CreateElement(pageObject, path, toPage, textPage);
                if (element != null)
                {
                    elements.Add(element);
                }
            }
        }

        /// <summary>
        /// Text and images use rotated bounds so tilted content gets a tight quad, while paths and
        /// shadings use axis-aligned bounds. Shadings are always reported as filled. Any other
        /// object type returns null and is skipped.
        /// </summary>
        private static PdfPageElement CreateElement(
            IntPtr pageObject,
            int[] path,
            PdfAffineMatrix toPage,
            IntPtr textPage)
        {
            switch (PdfiumNative.FPDFPageObj_GetType(pageObject))
            {
                case PdfiumNative.ObjectText:
                    return new PdfPageElement(
                        path,
                        PdfPageElementType.Text,
                        GetRotatedCorners(pageObject, toPage),
                        null,
                        false,
                        ReadText(pageObject, textPage));
                case PdfiumNative.ObjectImage:
                    return new PdfPageElement(
                        path,
                        PdfPageElementType.Image,
                        GetRotatedCorners(pageObject, toPage),
                        null,
                        false,
                        null);
                case PdfiumNative.ObjectPath:
                    return new PdfPageElement(
                        path,
                        PdfPageElementType.Path,
                        GetBoundsCorners(pageObject, toPage),
                        ReadPathLines(pageObject, toPage),
                        IsFilled(pageObject),
                        null);
                case PdfiumNative.ObjectShading:
                    return new PdfPageElement(
                        path,
                        PdfPageElementType.Shading,
                        GetBoundsCorners(pageObject, toPage),
                        null,
                        true,
                        null);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Falls back to axis-aligned bounds when the engine cannot supply a rotated quad.
        /// </summary>
        private static IReadOnlyList<Point> GetRotatedCorners(IntPtr pageObject, PdfAffineMatrix toPage)
        {
            if (PdfiumNative.FPDFPageObj_GetRotatedBounds(pageObject, out PdfiumNative.QuadPointsF quad) == 0)
            {
                return GetBoundsCorners(pageObject, toPage);
            }

            return new[]
            {
                toPage.Transform(new Point(quad.X1, quad.Y1)),
                toPage.Transform(new Point(quad.X2, quad.Y2)),
                toPage.Transform(new Point(quad.X3, quad.Y3)),
                toPage.Transform(new Point(quad.X4, quad.Y4))
            };
        }

        /// <summary>
        /// The corners go around the box in order, so consecutive corners form its edges, as the
        /// hit-test outline expects.
        /// </summary>
        private static IReadOnlyList<Point> GetBoundsCorners(IntPtr pageObject, PdfAffineMatrix toPage)
        {
            PdfiumNative.FPDFPageObj_GetBounds(
                pageObject,
                out float left,
                out float bottom,
                out float right,
                out float top);
            return new[]
            {
                toPage.Transform(new Point(left, bottom)),
                toPage.Transform(new Point(left, top)),
                toPage.Transform(new Point(right, top)),
                toPage.Transform(new Point(right, bottom))
            };
        }

        /// <summary>
        /// Returns the identity matrix when the object's matrix cannot be read. The editor also
        /// calls this when ungrouping forms.
        /// </summary>
        internal static PdfAffineMatrix GetMatrix(IntPtr pageObject)
        {
            if (PdfiumNative.FPDFPageObj_GetMatrix(pageObject, out PdfiumNative.MatrixF matrix) == 0)
            {
                return PdfAffineMatrix.Identity;
            }

            return new PdfAffineMatrix(matrix.A, matrix.B, matrix.C, matrix.D, matrix.E, matrix.F);
        }

        /// <summary>
        /// A path whose draw mode cannot be read is treated as unfilled.
        /// </summary>
        private static bool IsFilled(IntPtr path)
        {
            return PdfiumNative.FPDFPath_GetDrawMode(path, out int fillMode, out int _) != 0
                && fillMode != PdfiumNative.FillModeNone;
        }

        /// <summary>
        /// Segment points are in the path's own space, so they go through the path's matrix and
        /// then the parent transform. Each MoveTo segment, or a first segment of any other kind,
        /// starts a new polyline. A segment with the close flag repeats the polyline's first point.
        /// </summary>
        private static IReadOnlyList<IReadOnlyList<Point>> ReadPathLines(
            IntPtr path,
            PdfAffineMatrix toPage)
        {
            PdfAffineMatrix matrix = GetMatrix(path).Then(toPage);
            List<List<Point>> lines = new List<List<Point>>();
            List<Point> line = null;
            Point current = new Point();
            int count = PdfiumNative.FPDFPath_CountSegments(path);
            for (int index = 0; index < count; index++)
            {
                IntPtr segment = PdfiumNative.FPDFPath_GetPathSegment(path, index);
                Point point = GetPoint(segment);
                int type = PdfiumNative.FPDFPathSegment_GetType(segment);
                if (type == PdfiumNative.SegmentMoveTo || line == null)
                {
                    line = new List<Point> { matrix.Transform(point) };
                    lines.Add(line);
                }
                else if (type == PdfiumNative.SegmentBezierTo && index + 2 < count)
                {
                    // A Bézier spans three segments: two control points and then the end point.
                    // The two segments that follow are consumed here.
                    IntPtr end = PdfiumNative.FPDFPath_GetPathSegment(path, index + 2);
                    point = AddCurve(
                        line,
                        current,
                        point,
                        GetPoint(PdfiumNative.FPDFPath_GetPathSegment(path, index + 1)),
                        GetPoint(end),
                        matrix);
                    // The close flag is then read from the end segment, and index skips past the
                    // two consumed segments.
                    segment = end;
                    index += 2;
                }
                else
                {
                    // This also covers a Bézier with fewer than two segments after it, which is
                    // taken as a straight line to its point.
                    line.Add(matrix.Transform(point));
                }

                if (PdfiumNative.FPDFPathSegment_GetClose(segment) != 0)
                {
                    line.Add(line[0]);
                }
                // current stays in the path's own space because it becomes the start point of the
                // next curve.
                current = point;
            }

            return lines;
        }

        /// <summary>
        /// Samples the cubic Bézier at t = 1/8 through 8/8. t = 0 is skipped because the start is
        /// already the line's last point. At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
        /// Returns the untransformed end point for the caller's current position.
        /// </summary>
        private static Point AddCurve(
            List<Point> line,
            Point start,
            Point control1,
            Point control2,
            Point end,
            PdfAffineMatrix matrix)
        {
            for (int step = 1; step <= CurveSteps; step++)
            {
                double delta = step / (double)CurveSteps;
                double inverse = 1 - delta;
                Point pagePoint = new Point(
                    (inverse * inverse * inverse * start.X) +
                        (3 * inverse * inverse * delta * control1.X) +
                        (3 * inverse * delta * delta * control2.X) +
                        (delta * delta * delta * end.X),
                    (inverse * inverse * inverse * start.Y) +
                        (3 * inverse * inverse * delta * control1.Y) +
                        (3 * inverse * delta * delta * control2.Y) +
                        (delta * delta * delta * end.Y));
                line.Add(matrix.Transform(pagePoint));
            }

            return end;
        }

        private static Point GetPoint(IntPtr segment)
        {
            PdfiumNative.FPDFPathSegment_GetPoint(segment, out float x, out float y);
            return new Point(x, y);
        }

        /// <summary>
        /// The first call, with no buffer, returns the byte length including a two-byte UTF-16
        /// terminator, so a length of 2 or less means no text. The second call fills the buffer,
        /// and the terminator is dropped when decoding as UTF-16 little-endian.
        /// </summary>
        private static string ReadText(IntPtr textObject, IntPtr textPage)
        {
            if (textPage == IntPtr.Zero)
            {
                return "";
            }

            uint length = PdfiumNative.FPDFTextObj_GetText(textObject, textPage, null, 0);
            if (length <= 2)
            {
                return "";
            }

            byte[] buffer = new byte[(int)length];
            PdfiumNative.FPDFTextObj_GetText(textObject, textPage, buffer, length);
            return Encoding.Unicode.GetString(buffer, 0, (int)length - 2);
        }
    }
}
