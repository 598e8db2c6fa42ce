/*
 * Turns a drag from a start point to an end point into an ImageAnnotation, and draws annotations
 * onto images with GDI+. CreateAnnotation chooses a shape builder by kind. A builder returns null
 * when the drag is too small, so callers must handle getting no annotation. CreateEditedImage
 * copies the source into a new ARGB bitmap and draws the annotations over it. SaveEditedImageAsPng
 * renders the image, writes it as PNG and disposes the bitmap. Rendering and saving errors come
 * back as ChatOperationResult failures with fixed codes instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DrawingColor = System.Drawing.Color;
using ralroto.Models.Chat;
namespace ralroto.Services.Chat
{
    /// <summary>
    /// Converts mouse coordinates into image annotations and renders the
    /// visible annotations onto an editable image.
    /// </summary>
    internal sealed class ImageAnnotationService
    {
        /// <summary>
        /// This is the minimum drag length, and the minimum width and height, for a shape to be
        /// created.
        /// </summary>
        private const float MinimumShapeSize = 0.5f;
        /// <summary>
        /// Side counts outside 3 to 20 are clamped, so 2 gives a triangle and 50 gives a 20-sided
        /// polygon.
        /// </summary>
        private const int MinimumPolygonSides = 3;
        private const int MaximumPolygonSides = 20;

        /// <summary>
        /// Arrow and polygon kinds use the start and end points directly. Every other kind goes
        /// through bounds, and only Ellipse and Rectangle give a result there; any other kind
        /// yields null.
        /// </summary>
        public ImageAnnotation CreateAnnotation(
            ImageAnnotationKind kind,
            PointF start,
            PointF end,
            DrawingColor color,
            float strokeWidth,
            bool isFilled,
            int polygonSides,
            bool drawFromCorner,
            bool constrainProportions)
        {
            if (kind == ImageAnnotationKind.Arrow)
            {
                return CreateArrow(start, end, color, strokeWidth);
            }

            if (kind == ImageAnnotationKind.RegularPolygon)
            {
                return CreatePolygon(start, end, color, strokeWidth, isFilled, polygonSides);
            }

            var bounds = GetShapeBounds(start, end, drawFromCorner, constrainProportions);
            return CreateBoundedShape(kind, bounds, color, strokeWidth, isFilled);
        }

        private static ImageAnnotation CreateArrow(
            PointF start,
            PointF end,
            DrawingColor color,
            float strokeWidth)
        {
            // A drag shorter than 0.5 returns null; for example, (0,0) to (0.3,0.3) has length
            // about 0.42.
            if (GetDistance(start, end) < MinimumShapeSize)
            {
                return null;
            }

            return new ImageAnnotation
            {
                Kind = ImageAnnotationKind.Arrow,
                Start = start,
                End = end,
                Color = color,
                StrokeWidth = GetValidStrokeWidth(strokeWidth)
            };
        }

        private static ImageAnnotation CreateBoundedShape(
            ImageAnnotationKind kind,
            RectangleF bounds,
            DrawingColor color,
            float strokeWidth,
            bool isFilled)
        {
            // Null is returned for kinds other than Ellipse and Rectangle, and when the width or
            // height is under 0.5. A purely horizontal drag therefore produces no rectangle.
            if (!IsBoundedShape(kind) || !HasVisibleSize(bounds))
            {
                return null;
            }

            return new ImageAnnotation
            {
                Kind = kind,
                Bounds = bounds,
                Color = color,
                StrokeWidth = GetValidStrokeWidth(strokeWidth),
                IsFilled = isFilled
            };
        }

        /// <summary>
        /// The start point is the center and the end point is a vertex, so the drag length becomes
        /// the circumradius.
        /// </summary>
        private static ImageAnnotation CreatePolygon(
            PointF center,
            PointF edge,
            DrawingColor color,
            float strokeWidth,
            bool isFilled,
            int sideCount)
        {
            if (GetDistance(center, edge) < MinimumShapeSize)
            {
                return null;
            }

            return new ImageAnnotation
            {
                Kind = ImageAnnotationKind.RegularPolygon,
                Points = GetPolygonPoints(center, edge, GetValidSideCount(sideCount)),
                Color = color,
                StrokeWidth = GetValidStrokeWidth(strokeWidth),
                IsFilled = isFilled
            };
        }

        /// <summary>
        /// With drawFromCorner, the start and end are opposite corners. Otherwise the start is the
        /// center and the drag distances are the half-width and half-height. Example: start (10,10)
        /// and end (14,13) from the center give (6,7,8,6), or (6,6,8,8) with proportions
        /// constrained.
        /// </summary>
        internal static RectangleF GetShapeBounds(
            PointF start,
            PointF end,
            bool drawFromCorner,
            bool constrainProportions)
        {
            if (drawFromCorner)
            {
                var corner = constrainProportions ? GetConstrainedCorner(start, end) : end;
                return GetNormalizedBounds(start, corner);
            }

            float deltaX = Math.Abs(end.X - start.X);
            float deltaY = Math.Abs(end.Y - start.Y);
            if (constrainProportions)
            {
                deltaX = Math.Max(deltaX, deltaY);
                deltaY = deltaX;
            }

            return new RectangleF(start.X - deltaX, start.Y - deltaY, deltaX * 2, deltaY * 2);
        }

        /// <summary>
        /// Turns the drag into a square on its larger side and keeps the drag's direction. Example:
        /// start (10,10) and end (4,12) give size 6 and corner (4,16).
        /// </summary>
        private static PointF GetConstrainedCorner(PointF start, PointF end)
        {
            float size = Math.Max(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y));
            float directionX = end.X < start.X ? -1 : 1;
            float directionY = end.Y < start.Y ? -1 : 1;
            return new PointF(start.X + size * directionX, start.Y + size * directionY);
        }

        /// <summary>
        /// Orders the two corners so that the width and height are non-negative whichever way the
        /// drag went.
        /// </summary>
        private static RectangleF GetNormalizedBounds(PointF first, PointF second)
        {
            float left = Math.Min(first.X, second.X);
            float top = Math.Min(first.Y, second.Y);
            return new RectangleF(left, top, Math.Abs(second.X - first.X), Math.Abs(second.Y - first.Y));
        }

        /// <summary>
        /// The first vertex lies exactly at edge, and the others follow at equal steps of 2π/n.
        /// Example: center (0,0), edge (10,0) and 4 sides give (10,0), (0,10), (-10,0), (0,-10), up
        /// to float rounding.
        /// </summary>
        internal static PointF[] GetPolygonPoints(PointF center, PointF edge, int sideCount)
        {
            // The count is clamped here as well, because this internal method can be called
            // without going through CreatePolygon.
            int validSideCount = GetValidSideCount(sideCount);
            var points = new PointF[validSideCount];
            double startAngle = Math.Atan2(edge.Y - center.Y, edge.X - center.X);
            float radius = GetDistance(center, edge);

            for (int index = 0; index < validSideCount; index++)
            {
                double angle = startAngle + ((Math.PI * 2) * index / validSideCount);
                points[index] = new PointF(
                    center.X + radius * (float)Math.Cos(angle),
                    center.Y + radius * (float)Math.Sin(angle));
            }

            return points;
        }

        /// <summary>
        /// The distance is computed in double and then narrowed to float.
        /// </summary>
        private static float GetDistance(PointF first, PointF second)
        {
            double deltaX = second.X - first.X;
            double deltaY = second.Y - first.Y;
            return (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }

        private static int GetValidSideCount(int sideCount)
        {
            return Math.Max(MinimumPolygonSides, Math.Min(MaximumPolygonSides, sideCount));
        }

        /// <summary>
        /// Widths under 1, including zero and negative values, become 1.
        /// </summary>
        private static float GetValidStrokeWidth(float strokeWidth)
        {
            return Math.Max(1, strokeWidth);
        }

        private static bool HasVisibleSize(RectangleF bounds)
        {
            return bounds.Width >= MinimumShapeSize && bounds.Height >= MinimumShapeSize;
        }

        private static bool IsBoundedShape(ImageAnnotationKind kind)
        {
            return kind == ImageAnnotationKind.Ellipse || kind == ImageAnnotationKind.Rectangle;
        }

        /// <summary>
        /// Draws all annotations with anti-aliasing.  The caller owns the
        /// graphics object and is responsible for disposing it.
        /// </summary>
        public void DrawAnnotations(Graphics graphics, IEnumerable<ImageAnnotation> annotations)
        {
            // Nothing is drawn when either argument is null.
            if (graphics == null || annotations == null)
            {
                return;
            }

            // Saving the state lets Restore undo the anti-alias setting, so the caller's smoothing
            // mode is unchanged afterwards.
            var previousState = graphics.Save();
            graphics.SmoothingMode = SmoothingMode.AntiAlias;

            // Annotations are drawn in sequence order, so later ones paint over earlier ones. Null
            // entries are skipped.
            foreach (var annotation in annotations)
            {
                DrawAnnotation(graphics, annotation);
            }

            graphics.Restore(previousState);
        }

        private static void DrawAnnotation(Graphics graphics, ImageAnnotation annotation)
        {
            if (annotation == null)
            {
                return;
            }

            // Arrows need a custom end cap and no brush, so they take their own path.
            if (annotation.Kind == ImageAnnotationKind.Arrow)
            {
                DrawArrow(graphics, annotation);
                return;
            }

            // A pen and a brush are created for each annotation and disposed after drawing; the
            // brush is made even for unfilled shapes.
            using (var pen = CreatePen(annotation))
            using (var brush = new SolidBrush(annotation.Color))
            {
                DrawPrimitive(graphics, annotation, pen, brush);
            }
        }

        private static void DrawArrow(Graphics graphics, ImageAnnotation annotation)
        {
            // A filled cap scaled to the stroke width marks the end point.
            float capSize = Math.Max(3, annotation.StrokeWidth * 2);
            // The cap size is at least 3; a stroke of 4 gives an 8 by 8 cap.
            using (var arrowCap = new AdjustableArrowCap(capSize, capSize, true))
            using (var pen = CreatePen(annotation))
            {
                pen.CustomEndCap = arrowCap;
                graphics.DrawLine(pen, annotation.Start, annotation.End);
            }
        }

        /// <summary>
        /// Uses round joins and a round start cap; DrawArrow replaces the end cap afterwards.
        /// </summary>
        private static Pen CreatePen(ImageAnnotation annotation)
        {
            return new Pen(annotation.Color, GetValidStrokeWidth(annotation.StrokeWidth))
            {
                LineJoin = LineJoin.Round,
                StartCap = LineCap.Round
            };
        }

        private static void DrawPrimitive(
            Graphics graphics,
            ImageAnnotation annotation,
            Pen pen,
            Brush brush)
        {
            if (annotation.Kind == ImageAnnotationKind.Ellipse)
            {
                // The fill is drawn before the outline, so the outline stays visible on top.
                if (annotation.IsFilled) graphics.FillEllipse(brush, annotation.Bounds);
                graphics.DrawEllipse(pen, annotation.Bounds);
                return;
            }

            if (annotation.Kind == ImageAnnotationKind.Rectangle)
            {
                if (annotation.IsFilled) graphics.FillRectangle(brush, annotation.Bounds);
                // The four float values are passed separately because Graphics.DrawRectangle has
                // no RectangleF overload.
                graphics.DrawRectangle(
                    pen,
                    annotation.Bounds.X,
                    annotation.Bounds.Y,
                    annotation.Bounds.Width,
                    annotation.Bounds.Height);
                return;
            }

            // Kinds not handled above, and polygons with fewer than three points, draw nothing.
            if (annotation.Kind != ImageAnnotationKind.RegularPolygon ||
                annotation.Points == null ||
                annotation.Points.Length < MinimumPolygonSides)
            {
                return;
            }

            if (annotation.IsFilled) graphics.FillPolygon(brush, annotation.Points);
            graphics.DrawPolygon(pen, annotation.Points);
        }

        /// <summary>
        /// Creates a new 32-bit bitmap with the original image and its
        /// visible annotations.  The source image is never modified.
        /// </summary>
        public ChatOperationResult<Bitmap> CreateEditedImage(
            Image source,
            IEnumerable<ImageAnnotation> annotations)
        {
            // A null source fails with ANNOTATION_IMAGE_UNAVAILABLE before any bitmap is
            // allocated.
            if (source == null)
            {
                return ChatOperationResult<Bitmap>.Failure(
                    "The image is not available.",
                    "ANNOTATION_IMAGE_UNAVAILABLE");
            }

            try
            {
                var editedImage = RenderEditedImage(source, annotations);
                return ChatOperationResult<Bitmap>.Success(editedImage);
            }
            catch (ArgumentException)
            {
                // These three exception types map to the same rendering failure; other exception
                // types propagate to the caller.
                return CreateRenderingFailure();
            }
            catch (ExternalException)
            {
                return CreateRenderingFailure();
            }
            catch (OutOfMemoryException)
            {
                return CreateRenderingFailure();
            }
        }

        private Bitmap RenderEditedImage(Image source, IEnumerable<ImageAnnotation> annotations)
        {
            // The caller owns the returned bitmap. The source is drawn across the new bitmap's
            // full area, which has the source's own size.
            var editedImage = new Bitmap(
                source.Width,
                source.Height,
                PixelFormat.Format32bppArgb);

            try
            {
                using (var graphics = Graphics.FromImage(editedImage))
                {
                    graphics.DrawImage(
                        source,
                        new Rectangle(0, 0, editedImage.Width, editedImage.Height));
                    DrawAnnotations(graphics, annotations);
                }

                return editedImage;
            }
            catch
            {
                // The partly drawn bitmap is disposed before rethrowing, so its GDI+ resources are
                // released when drawing fails.
                editedImage.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Saves the rendered result as PNG.  The returned value is the
        /// destination path.
        /// </summary>
        public ChatOperationResult<string> SaveEditedImageAsPng(
            Image source,
            IEnumerable<ImageAnnotation> annotations,
            string filePath)
        {
            // Blank paths fail before any rendering work.
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return ChatOperationResult<string>.Failure(
                    "The file path is not valid.",
                    "ANNOTATION_PATH_INVALID");
            }

            var renderResult = CreateEditedImage(source, annotations);
            if (!renderResult.IsSuccessful)
            {
                // Rendering failures pass on their original message and code.
                return ChatOperationResult<string>.Failure(
                    renderResult.ErrorMessage,
                    renderResult.ErrorCode);
            }

            // The rendered bitmap is disposed after saving, whether the save succeeds or fails.
            using (renderResult.Value)
            {
                return SaveImageAsPng(renderResult.Value, filePath);
            }
        }

        private static ChatOperationResult<string> SaveImageAsPng(Image image, string filePath)
        {
            try
            {
                // The extension of filePath is not checked; PNG data is written to whatever path
                // is given.
                image.Save(filePath, ImageFormat.Png);
                return ChatOperationResult<string>.Success(filePath);
            }
            catch (ExternalException)
            {
                // Errors from GDI+, IO, permissions or a bad path argument all return
                // ANNOTATION_SAVE_FAILED.
                return CreateSaveFailure();
            }
            catch (System.IO.IOException)
            {
                return CreateSaveFailure();
            }
            catch (UnauthorizedAccessException)
            {
                return CreateSaveFailure();
            }
            catch (ArgumentException)
            {
                return CreateSaveFailure();
            }
        }

        private static ChatOperationResult<Bitmap> CreateRenderingFailure()
        {
            return ChatOperationResult<Bitmap>.Failure(
                "Unable to create the edited image.",
                "ANNOTATION_RENDERING_FAILED");
        }

        private static ChatOperationResult<string> CreateSaveFailure()
        {
            return ChatOperationResult<string>.Failure(
                "Unable to save the edited image.",
                "ANNOTATION_SAVE_FAILED");
        }
    }
}
