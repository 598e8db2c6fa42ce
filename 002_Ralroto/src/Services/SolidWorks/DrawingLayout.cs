/*
 * Works out where the main, side, down and pictorial drawing views go on a sheet, and how far the
 * drawing must shrink to fit them. DrawingViewSet holds the views, and DrawingViewMetrics measures
 * each one through DrawingViewSize, reading SolidWorks view outlines. DrawingViewLayout turns
 * those sizes, the sheet frame and the optional title block into target view centres and a scale
 * factor. The sheet is treated as a left column (main over down) and a right column (side over
 * pictorial), with an upper row of main and side. Each call re-measures the views, so results
 * follow the views' current scale.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Holds the main, projected, and pictorial views of a preliminary drawing.
    /// </summary>
    internal sealed class DrawingViewSet
    {
        public DrawingViewSet(View main)
        {
            Main = main;
        }

        public View Main { get; private set; }

        public View ProjectedLeft { get; set; }

        public View ProjectedDown { get; set; }

        public View Pictorial { get; set; }

        /// <summary>
        /// Returns a new list each call, in the order main, projected left, projected down, leaving
        /// out absent projected views; Main itself is never checked for null.
        /// </summary>
        public List<View> GetOrthographic()
        {
            List<View> views = new List<View> { Main };
            if (ProjectedLeft != null)
            {
                views.Add(ProjectedLeft);
            }

            if (ProjectedDown != null)
            {
                views.Add(ProjectedDown);
            }

            return views;
        }

        /// <summary>
        /// Builds on GetOrthographic, so callers get a fresh list with the pictorial view added
        /// last when present.
        /// </summary>
        public List<View> GetAll()
        {
            List<View> views = GetOrthographic();
            if (Pictorial != null)
            {
                views.Add(Pictorial);
            }

            return views;
        }
    }

    /// <summary>
    /// Holds target centre coordinates in sheet units; views sharing a column share an X and views
    /// sharing a row share a Y.
    /// </summary>
    internal sealed class DrawingViewLayout
    {
        public DrawingViewLayout(double mainX, double sideX, double upperY, double downY, double pictorialY)
        {
            MainX = mainX;
            SideX = sideX;
            UpperY = upperY;
            DownY = downY;
            PictorialY = pictorialY;
        }

        public double MainX { get; private set; }

        public double SideX { get; private set; }

        public double UpperY { get; private set; }

        public double DownY { get; private set; }

        public double PictorialY { get; private set; }

        /// <summary>
        /// The main and down views are aligned to the frame's left edge, and the side and pictorial
        /// views to its right edge; the down view sits on the frame bottom. The upper row is
        /// centred in whatever height is left above the lower row. Example: frame bottom 0, top
        /// 0.2, down height 0.04, pictorial bottom 0.05 and height 0.03, gap 0.008 gives lowerEdge
        /// 0.088; an upper row height of 0.06 leaves 0.052 free, so upperY = 0.088 + 0.03 + 0.026 =
        /// 0.144.
        /// </summary>
        public static DrawingViewLayout Create(DrawingViewSet views, DrawingSheetGeometry geometry, double gap)
        {
            DrawingViewMetrics metrics = DrawingViewMetrics.Create(views);
            DrawingLayoutArea frame = geometry.Frame;
            double mainX = frame.Left + metrics.LeftColumnWidth / 2.0;
            double sideX = frame.Right - metrics.RightColumnWidth / 2.0;
            double downY = frame.Bottom + metrics.Down.Height / 2.0;
            double pictorialBottom = GetPictorialBottom(metrics, geometry, gap);
            // The lower edge of the upper row is the higher of the down view's top and the
            // pictorial view's top, plus the gap.
            double lowerEdge = Math.Max(
                frame.Bottom + metrics.Down.Height,
                pictorialBottom + metrics.Pictorial.Height) + gap;
            // Clamped at zero so that, when the upper row is too tall, it sits directly above the
            // lower edge instead of being pushed down into it.
            double upperFreeHeight = Math.Max(0.0, frame.Top - lowerEdge - metrics.UpperRowHeight);
            double upperY = lowerEdge + metrics.UpperRowHeight / 2.0 + upperFreeHeight / 2.0;
            double pictorialY = pictorialBottom + metrics.Pictorial.Height / 2.0;
            return new DrawingViewLayout(mainX, sideX, upperY, downY, pictorialY);
        }

        /// <summary>
        /// Returns the ratio of available to needed space for the tightest constraint, clamped to
        /// [0.05, 1.0]; 1.0 means the current scale fits and the drawing is never enlarged.
        /// Example: frame width 0.4, gap 0.008 and column widths 0.25 + 0.2 give a horizontal ratio
        /// of 0.392 / 0.45 ≈ 0.871.
        /// </summary>
        public static double GetScaleFactor(DrawingViewSet views, DrawingSheetGeometry geometry, double gap)
        {
            DrawingViewMetrics metrics = DrawingViewMetrics.Create(views);
            DrawingLayoutArea frame = geometry.Frame;
            double horizontal = (frame.Width - gap) / (metrics.LeftColumnWidth + metrics.RightColumnWidth);
            double vertical = (frame.Height - gap) /
                (metrics.Down.Height + metrics.UpperRowHeight);
            double pictorialBottom = GetPictorialBottom(metrics, geometry, gap);
            // The right column needs room for the upper row above the pictorial view, measured
            // from wherever the pictorial view has to start so that it clears the title block.
            double pictorial = (frame.Top - pictorialBottom - gap) /
                (metrics.Pictorial.Height + metrics.UpperRowHeight);
            double downWidth = GetDownViewWidthFactor(metrics, geometry, gap);
            return Math.Max(0.05, Math.Min(1.0, Math.Min(
                Math.Min(horizontal, vertical), Math.Min(pictorial, downWidth))));
        }

        /// <summary>
        /// Places the pictorial view's footprint in the frame's bottom-right corner and lifts it to
        /// just above the title block only when that footprint would overlap the block.
        /// </summary>
        private static double GetPictorialBottom(DrawingViewMetrics metrics, DrawingSheetGeometry geometry, double gap)
        {
            DrawingLayoutArea frame = geometry.Frame;
            double bottom = frame.Bottom;
            if (geometry.TitleBlock == null)
            {
                return bottom;
            }

            DrawingLayoutArea area = new DrawingLayoutArea(
                frame.Right - metrics.Pictorial.Width, bottom,
                frame.Right, bottom + metrics.Pictorial.Height);
            if (!geometry.TitleBlock.Intersects(area))
            {
                return bottom;
            }

            return geometry.TitleBlock.Top + gap;
        }

        /// <summary>
        /// The down view's right edge lies at (LeftColumnWidth + Down.Width) / 2 from the frame's
        /// left, because the view is centred on the left column. The result is the factor that
        /// keeps that edge left of the title block by the gap.
        /// </summary>
        private static double GetDownViewWidthFactor(
            DrawingViewMetrics metrics, DrawingSheetGeometry geometry, double gap)
        {
            // With no title block or no down view, this constraint does not limit the scale.
            if (geometry.TitleBlock == null || metrics.Down.Width <= 0.0)
            {
                return 1.0;
            }

            double available = geometry.TitleBlock.Left - gap - geometry.Frame.Left;
            double requested = (metrics.LeftColumnWidth + metrics.Down.Width) / 2.0;
            // When the title block leaves no room at all, the lowest allowed factor is returned
            // rather than a zero or negative ratio.
            return available <= 0.0 ? 0.05 : available / requested;
        }
    }

    /// <summary>
    /// Column widths and row height take the larger of the views sharing that column or row; absent
    /// views count as zero size.
    /// </summary>
    internal sealed class DrawingViewMetrics
    {
        private DrawingViewMetrics()
        {
        }

        public DrawingViewSize Main { get; private set; }

        public DrawingViewSize Side { get; private set; }

        public DrawingViewSize Down { get; private set; }

        public DrawingViewSize Pictorial { get; private set; }

        public double LeftColumnWidth
        {
            get { return Math.Max(Main.Width, Down.Width); }
        }

        public double RightColumnWidth
        {
            get { return Math.Max(Side.Width, Pictorial.Width); }
        }

        public double UpperRowHeight
        {
            get { return Math.Max(Main.Height, Side.Height); }
        }

        public static DrawingViewMetrics Create(DrawingViewSet views)
        {
            return new DrawingViewMetrics
            {
                Main = DrawingViewSize.FromView(views.Main),
                Side = DrawingViewSize.FromView(views.ProjectedLeft),
                Down = DrawingViewSize.FromView(views.ProjectedDown),
                Pictorial = DrawingViewSize.FromView(views.Pictorial)
            };
        }
    }

    internal sealed class DrawingViewSize
    {
        private DrawingViewSize(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }

        public double Height { get; private set; }

        /// <summary>
        /// A missing view gives a 0×0 size, so it drops out of every Max in DrawingViewMetrics. The
        /// outline is read as minimum X, minimum Y, maximum X, maximum Y, so width and height are
        /// the differences of those pairs.
        /// </summary>
        public static DrawingViewSize FromView(View view)
        {
            if (view == null)
            {
                return new DrawingViewSize(0.0, 0.0);
            }

            double[] outline = view.GetOutline() as double[];
            if (outline == null || outline.Length < 4)
            {
                throw new InvalidOperationException("[DRAWVIEW-006] Drawing view bounds are invalid.");
            }

            return new DrawingViewSize(outline[2] - outline[0], outline[3] - outline[1]);
        }
    }
}
