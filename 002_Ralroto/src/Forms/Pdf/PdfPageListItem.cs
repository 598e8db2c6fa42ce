/*
 * Builds and holds the drawing for a PDF page. PdfPageOverlay turns page-space corners, an anchor
 * and fixed axes into frozen geometry on a canvas whose Y runs downward. Its on-screen sizes are
 * given in pixels and scaled by pointsPerPixel, so they look the same at any zoom. PdfPageListItem
 * holds the rendered image for each page, its render metadata and an optional overlay.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using ralroto.Services.Pdf;
using ralroto.Models.Pdf;

namespace ralroto.Forms.Pdf
{
    internal sealed class PdfPageOverlay
    {
        /// <summary>
        /// All pixel sizes are multiplied by pointsPerPixel. For example, 1.5 pixels at 0.5 points
        /// per pixel becomes a 0.75-point stroke.
        /// </summary>
        private const double StrokePixels = 1.5;
        private const double AxisPixels = 44.0;
        private const double ArrowPixels = 8.0;
        private const double LabelPixels = 12.0;
        private const double AnchorPixels = 3.5;
        /// <summary>
        /// The axes never take more than 30% of the page's shorter side.
        /// </summary>
        private const double MaxAxisShare = 0.3;

        /// <summary>
        /// Private, so instances come only from Create, which fills every geometry.
        /// </summary>
        private PdfPageOverlay(PdfPageSize page, double pointsPerPixel)
        {
            PageWidth = page.Width;
            PageHeight = page.Height;
            StrokeThickness = StrokePixels * pointsPerPixel;
        }

        public double PageWidth { get; }
        public double PageHeight { get; }
        public double StrokeThickness { get; }
        public Geometry SelectionFrame { get; private set; }
        public Geometry ImageAnchor { get; private set; }
        public Geometry XAxis { get; private set; }
        public Geometry YAxis { get; private set; }
        public Geometry Origin { get; private set; }
        private static readonly Typeface LabelTypeface = new Typeface("Segoe UI");

        /// <summary>
        /// Corners and anchor are in bottom-up page coordinates, and each is flipped before it is
        /// drawn.
        /// </summary>
        public static PdfPageOverlay Create(PdfPageSize page,
            System.Collections.Generic.IEnumerable<Point> corners, Point anchor,
            double pointsPerPixel)
        {
            var overlay = new PdfPageOverlay(page, pointsPerPixel);
            var points = System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Select(corners, corner => ToCanvas(page, corner)));
            overlay.SelectionFrame = Freeze(CreatePolygon(points));
            overlay.ImageAnchor = Freeze(new EllipseGeometry(ToCanvas(page, anchor),
                AnchorPixels * pointsPerPixel, AnchorPixels * pointsPerPixel));
            overlay.SetAxes(page, pointsPerPixel);
            return overlay;
        }

        private void SetAxes(PdfPageSize page, double pointsPerPixel)
        {
            // This is the canvas's bottom-left corner, which is the page-space origin after the
            // flip.
            Point origin = new Point(0, page.Height);
            // For example, pointsPerPixel 2 on a 612 by 792 page gives min(88, 183.6), so the axis
            // length is 88.
            double axisLength = System.Math.Min(AxisPixels * pointsPerPixel,
                MaxAxisShare * System.Math.Min(page.Width, page.Height));
            // The arrowhead is at most a third of the axis. In the example above, min(16, 29.3)
            // gives 16.
            double arrow = System.Math.Min(ArrowPixels * pointsPerPixel, axisLength / 3.0);
            double labelSize = LabelPixels * pointsPerPixel;
            // The X label sits left of the tip and above it, at (-0.3, -1.5) times labelSize.
            XAxis = Freeze(CreateAxis(origin, new Vector(1, 0), axisLength, arrow, "X",
                new Vector(-labelSize * MaxAxisShare, -labelSize * StrokePixels), labelSize));
            // The direction (0, -1) points up on the canvas, matching page-space +Y.
            YAxis = Freeze(CreateAxis(origin, new Vector(0, -1), axisLength, arrow, "Y",
                new Vector(labelSize * 0.5, -labelSize * 0.6), labelSize));
            Origin = Freeze(new EllipseGeometry(origin, AnchorPixels * pointsPerPixel,
                AnchorPixels * pointsPerPixel));
        }

        private static Point ToCanvas(PdfPageSize page, Point point)
        {
            // Flips Y: on a page 792 high, the point (100, 50) becomes (100, 742).
            return new Point(point.X, page.Height - point.Y);
        }

        private static Geometry CreatePolygon(Point[] points)
        {
            var geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // The figure is closed and unfilled, so only its outline is stroked.
                context.BeginFigure(points[0], false, true);
                context.PolyLineTo(System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Skip(points, 1)), true, true);
            }
            return geometry;
        }

        private static Geometry CreateAxis(Point origin, Vector direction, double length,
            double arrow, string label, Vector labelOffset, double labelSize)
        {
            // The line stops at arrowBase so it does not run into the arrowhead's tip.
            Point tip = origin + direction * length;
            Point arrowBase = tip - direction * arrow;
            // The perpendicular is scaled to half the arrow length, so the arrowhead's base is as
            // wide as the arrow is long.
            Vector normal = new Vector(-direction.Y, direction.X) * (arrow / 2.0);
            var group = new GeometryGroup();
            group.Children.Add(new LineGeometry(origin, arrowBase));
            group.Children.Add(CreatePolygon(new[] { tip, arrowBase + normal, arrowBase - normal }));
            group.Children.Add(CreateLabel(label, tip + labelOffset, labelSize));
            return group;
        }

        private static Geometry CreateLabel(string text, Point position, double size)
        {
            var formatted = new FormattedText(text,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Windows.FlowDirection.LeftToRight, LabelTypeface, size, Brushes.Black, 1.0);
            // The text becomes geometry, so the label scales and freezes with the rest of the
            // overlay.
            return formatted.BuildGeometry(position);
        }

        private static Geometry Freeze(Geometry geometry)
        {
            // Frozen geometry is immutable and can be shared with, and rendered from, other
            // threads.
            geometry.Freeze();
            return geometry;
        }
    }

    /// <summary>
    /// Per-page list item. It holds the rendered image with the size, stamp and page size it was
    /// rendered for, plus an optional overlay.
    /// </summary>
    internal sealed class PdfPageListItem : INotifyPropertyChanged
    {
        private ImageSource _image;
        private PdfPageOverlay _overlay;

        public PdfPageListItem(PdfPageReference page, int number)
        {
            Page = page ?? throw new System.ArgumentNullException(nameof(page));
            Number = number;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public PdfPageReference Page { get; }
        public int Number { get; }
        public ImageSource Image => _image;
        public int RenderedSize { get; private set; }
        public long RenderedStamp { get; private set; }
        public PdfPageSize? PageSize { get; private set; }

        public PdfPageOverlay Overlay
        {
            get { return _overlay; }
            set
            {
                // Reference comparison: assigning the same overlay raises nothing, and a new
                // overlay raises both Overlay and HasOverlay.
                if (ReferenceEquals(_overlay, value)) return;
                _overlay = value;
                Notify(nameof(Overlay));
                Notify(nameof(HasOverlay));
            }
        }

        public bool HasOverlay => _overlay != null;

        /// <summary>
        /// All four values are replaced together, but only Image raises a change, so bindings to
        /// the render metadata do not update.
        /// </summary>
        public void SetImage(ImageSource image, int renderedSize, long renderedStamp,
            PdfPageSize? pageSize)
        {
            _image = image;
            RenderedSize = renderedSize;
            RenderedStamp = renderedStamp;
            PageSize = pageSize;
            Notify(nameof(Image));
        }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
