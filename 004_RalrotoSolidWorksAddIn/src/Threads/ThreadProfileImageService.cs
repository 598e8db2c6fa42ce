/*
 * Draws a preview bitmap of a thread profile in section. Three copies of one contour, spaced one
 * pitch apart, are placed on a band of material and either cut out of it or added to it.
 * ImageScale fixes a single pixel-per-unit factor and a surface line height shared by every
 * drawing step, so the contours, surface line and pitch dimension line up. An invalid profile gets
 * a text note instead of geometry. The caller owns the returned bitmap and is responsible for
 * disposing it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Renders an axial section of a generated cut profile or separate thread tooth
    /// using the same contours that build the geometry.
    /// </summary>
    internal static class ThreadProfileImageService
    {
        /// <summary>
        /// Copies are drawn at offsets −Pitch, 0 and +Pitch, so the middle one is centred.
        /// </summary>
        private const int PitchCount = 3;
        private const int Margin = 10;
        private const int DimensionOffset = 16;
        private const int ArrowSize = 4;
        /// <summary>
        /// The surface height is a share of the usable height: near the top for cuts, whose gaps
        /// are drawn downward, and near the bottom for teeth, which are drawn upward.
        /// </summary>
        private const double SurfaceShareForCut = 0.30;
        private const double SurfaceShareForTooth = 0.72;
        /// <summary>
        /// Depth is scaled to fit 2.4 times into the usable height, leaving headroom around the
        /// profile.
        /// </summary>
        private const double VerticalExtentFactor = 2.4;

        public static Bitmap CreateImage(
            ThreadProfileGeometry profile,
            bool isCut,
            int width,
            int height,
            string unavailableNote)
        {
            // Zero or negative sizes are raised to 1 pixel because Bitmap rejects them.
            var image = new Bitmap(Math.Max(width, 1), Math.Max(height, 1));
            using (var graphics = Graphics.FromImage(image))
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.Clear(Color.White);

                ThreadValidationError error;
                // Validation comes first because ImageScale divides by Pitch and Depth, and
                // IsValid requires both to be positive.
                if (profile.IsValid(out error))
                {
                    DrawSection(graphics, profile, isCut, image.Width, image.Height);
                }
                else
                {
                    DrawUnavailableNote(graphics, image.Width, image.Height, unavailableNote);
                }
            }
            return image;
        }

        private static void DrawSection(
            Graphics graphics,
            ThreadProfileGeometry profile,
            bool isCut,
            int width,
            int height)
        {
            var scale = new ImageScale(profile, isCut, width, height);
            var shapes = CreateShapes(profile, isCut, scale);
            // The paths are disposed in finally so their GDI+ resources are released even if
            // drawing throws.
            try
            {
                FillMaterial(graphics, shapes, isCut, scale, width, height);
                DrawSurfaceLine(graphics, scale, width);
                DrawPitchDimension(graphics, profile, scale, height);
            }
            finally
            {
                foreach (var shape in shapes)
                {
                    shape.Dispose();
                }
            }
        }

        private static void FillMaterial(
            Graphics graphics,
            List<GraphicsPath> shapes,
            bool isCut,
            ImageScale scale,
            int width,
            int height)
        {
            // The material starts as everything below the surface line. For a cut, each gap shape
            // is removed from it; for a tooth, each shape is merged in, adding the teeth that rise
            // above the line.
            using (var material = new Region(new RectangleF(
                0,
                scale.SurfaceY,
                width,
                height - scale.SurfaceY)))
            using (Brush brush = new SolidBrush(Color.FromArgb(255, 205, 213, 222)))
            using (var pen = new Pen(Color.FromArgb(255, 70, 80, 92), 1.4f))
            {
                foreach (var shape in shapes)
                {
                    if (isCut)
                    {
                        material.Exclude(shape);
                    }
                    else
                    {
                        material.Union(shape);
                    }
                }

                graphics.FillRegion(brush, material);
                // Outlines are stroked after the fill so they stay visible on top of it.
                foreach (var shape in shapes)
                {
                    graphics.DrawPath(pen, shape);
                }
            }
        }

        private static List<GraphicsPath> CreateShapes(
            ThreadProfileGeometry profile,
            bool isCut,
            ImageScale scale)
        {
            // Cut previews use the gap contour with the default blankOffset of 0; tooth previews
            // use the tooth contour.
            var contour = isCut
                ? ThreadProfileContour.Create(profile)
                : ThreadToothContour.Create(profile);
            var shapes = new List<GraphicsPath>();
            for (var index = 0; index < PitchCount; index++)
            {
                var offset = (index - 1) * profile.Pitch;
                shapes.Add(CreateShape(contour, scale, offset));
            }
            return shapes;
        }

        private static GraphicsPath CreateShape(
            IList<ThreadContourSegment> contour,
            ImageScale scale,
            double offset)
        {
            var path = new GraphicsPath();
            foreach (var segment in contour)
            {
                var start = scale.GetPoint(segment.Start, offset);
                var end = scale.GetPoint(segment.End, offset);
                if (!segment.IsArc)
                {
                    path.AddLine(start, end);
                    continue;
                }

                // Arc centres go through the same scale and offset as the end points, so the
                // radius is measured in pixels.
                AddArc(path, scale.GetPoint(segment.Center, offset), start, end);
            }
            // Closing the figure joins the last point back to the first, so the region operations
            // see a closed shape.
            path.CloseFigure();
            return path;
        }

        private static void AddArc(
            GraphicsPath path,
            PointF center,
            PointF start,
            PointF end)
        {
            // The radius is taken from the start point only, and the sweep is then aimed at the
            // end point's angle on that circle.
            var radius = (float)Math.Sqrt(
                Math.Pow(start.X - center.X, 2) + Math.Pow(start.Y - center.Y, 2));
            if (radius <= 0)
            {
                path.AddLine(start, end);
                return;
            }

            var startAngle = GetAngle(center, start);
            // The sweep is wrapped into −180..180 so the shorter arc between start and end is
            // drawn. Going from 170° to −170° gives −340, which wraps to 20.
            var sweepAngle = GetAngle(center, end) - startAngle;
            if (sweepAngle > 180)
            {
                sweepAngle -= 360;
            }
            if (sweepAngle < -180)
            {
                sweepAngle += 360;
            }

            path.AddArc(
                center.X - radius,
                center.Y - radius,
                radius * 2,
                radius * 2,
                startAngle,
                sweepAngle);
        }

        private static float GetAngle(PointF center, PointF point)
        {
            // Because screen y points down, this Atan2 angle already matches the
            // clockwise-positive angles that GraphicsPath.AddArc uses.
            return (float)(Math.Atan2(point.Y - center.Y, point.X - center.X) * 180 / Math.PI);
        }

        private static void DrawSurfaceLine(Graphics graphics, ImageScale scale, int width)
        {
            using (var pen = new Pen(Color.FromArgb(255, 140, 150, 160), 1))
            {
                pen.DashStyle = DashStyle.Dash;
                graphics.DrawLine(pen, 0, scale.SurfaceY, width, scale.SurfaceY);
            }
        }

        private static void DrawPitchDimension(
            Graphics graphics,
            ThreadProfileGeometry profile,
            ImageScale scale,
            int height)
        {
            // The dimension spans one pitch, centred on the middle copy.
            var leftX = scale.GetOffsetX(-profile.Pitch / 2);
            var rightX = scale.GetOffsetX(profile.Pitch / 2);
            var y = height - DimensionOffset;

            using (var pen = new Pen(Color.FromArgb(255, 0, 114, 198), 1.2f))
            using (Brush brush = new SolidBrush(Color.FromArgb(255, 0, 114, 198)))
            using (var font = new Font(FontFamily.GenericSansSerif, 7.5f))
            {
                graphics.DrawLine(pen, leftX, y, rightX, y);
                // Sign 1 opens the head to the right of leftX and sign −1 opens it to the left of
                // rightX, so both tips point outward at the ends of the line.
                DrawArrow(graphics, pen, leftX, y, 1);
                DrawArrow(graphics, pen, rightX, y, -1);
                graphics.DrawString("P", font, brush, (leftX + rightX) / 2 - 4, y + 1);
            }
        }

        private static void DrawArrow(Graphics graphics, Pen pen, float x, float y, int sign)
        {
            graphics.DrawLine(pen, x, y, x + sign * ArrowSize, y - ArrowSize);
            graphics.DrawLine(pen, x, y, x + sign * ArrowSize, y + ArrowSize);
        }

        private static void DrawUnavailableNote(
            Graphics graphics,
            int width,
            int height,
            string note)
        {
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            using (Brush brush = new SolidBrush(Color.FromArgb(255, 150, 60, 50)))
            {
                // The note is wrapped inside a 40-pixel-high box just above mid-height, inset by
                // Margin on both sides.
                graphics.DrawString(
                    note,
                    font,
                    brush,
                    new RectangleF(Margin, height / 2f - 10, width - 2 * Margin, 40));
            }
        }

        private sealed class ImageScale
        {
            private readonly double _scale;
            private readonly float _centerX;
            private readonly int _depthSign;

            public ImageScale(
                ThreadProfileGeometry profile,
                bool isCut,
                int width,
                int height)
            {
                var usableWidth = Math.Max(width - 2 * Margin, 1);
                var usableHeight = Math.Max(
                    height - 2 * Margin - DimensionOffset,
                    1);
                // One factor serves both axes so the profile keeps its proportions, and the
                // tighter of the width and height fits wins. With width 300, height 200, Pitch 2
                // and Depth 1.2, the usable sizes are 280 and 164, giving min(280/6 ≈ 46.7,
                // 164/2.88 ≈ 56.9) = 46.7 pixels per unit.
                _scale = Math.Min(
                    usableWidth / (profile.Pitch * PitchCount),
                    usableHeight / (profile.Depth * VerticalExtentFactor));
                _centerX = width / 2f;
                // Cut depths grow downward on screen and tooth depths grow upward, both measured
                // from SurfaceY.
                _depthSign = isCut ? 1 : -1;
                SurfaceY = (float)(Margin + usableHeight *
                    (isCut ? SurfaceShareForCut : SurfaceShareForTooth));
            }

            public float SurfaceY { get; }

            public PointF GetPoint(ThreadProfilePoint point, double offset)
            {
                return new PointF(
                    GetOffsetX(point.AlongAxis + offset),
                    SurfaceY + (float)(point.Depth * _scale * _depthSign));
            }

            public float GetOffsetX(double alongAxis)
            {
                return _centerX + (float)(alongAxis * _scale);
            }
        }
    }
}
