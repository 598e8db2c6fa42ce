/*
 * Finds the drawing frame and title-block rectangles on a SolidWorks sheet by examining the
 * horizontal and vertical lines of its template sketch. DrawingSheetGeometryReader.Read turns
 * those lines into DrawingSheetLine objects and takes the outermost long lines, each spanning at
 * least half the paper, as the frame. It then groups the remaining lines into touching clusters
 * and picks the largest grid-like cluster in the frame's bottom-right corner as the title block.
 * If no frame lines qualify, the whole paper is used as the frame. If no cluster qualifies, the
 * title block stored on the sheet is used. Every comparison shares one tolerance scaled from the
 * paper size, and results are returned as DrawingLayoutArea rectangles.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Represents a rectangle in sheet coordinates.
    /// </summary>
    internal sealed class DrawingLayoutArea
    {
        /// <summary>
        /// Stores the edges as given without reordering them, so a left greater than right yields a
        /// negative Width; FindFrame and GetDefinedTitleBlock check the ordering before building an
        /// area they return.
        /// </summary>
        public DrawingLayoutArea(double left, double bottom, double right, double top)
        {
            Left = left;
            Bottom = bottom;
            Right = right;
            Top = top;
        }

        public double Left { get; private set; }
        public double Bottom { get; private set; }
        public double Right { get; private set; }
        public double Top { get; private set; }
        public double Width { get { return Right - Left; } }
        public double Height { get { return Top - Bottom; } }
        public double CenterX { get { return Left + Width / 2d; } }
        public double CenterY { get { return Bottom + Height / 2d; } }

        /// <summary>
        /// Expects at least four values in the order left, bottom, right, top; any further elements
        /// are ignored.
        /// </summary>
        public static DrawingLayoutArea FromBounds(double[] bounds)
        {
            return new DrawingLayoutArea(bounds[0], bounds[1], bounds[2], bounds[3]);
        }

        /// <summary>
        /// Moves every edge inward by value, so Width and Height each shrink by twice value; e.g.
        /// an area 0..100 by 0..50 inset by 5 becomes 5..95 by 5..45. A negative value enlarges the
        /// area instead.
        /// </summary>
        public DrawingLayoutArea Inset(double value)
        {
            return new DrawingLayoutArea(Left + value, Bottom + value, Right - value, Top - value);
        }

        public DrawingLayoutArea Expand(double value)
        {
            return new DrawingLayoutArea(Left - value, Bottom - value, Right + value, Top + value);
        }

        /// <summary>
        /// Inclusive on all four edges, so an area equal to this one counts as contained.
        /// </summary>
        public bool Contains(DrawingLayoutArea area)
        {
            return area.Left >= Left && area.Bottom >= Bottom && area.Right <= Right && area.Top <= Top;
        }

        /// <summary>
        /// Uses strict comparisons, so two areas that only share an edge or a corner do not
        /// intersect.
        /// </summary>
        public bool Intersects(DrawingLayoutArea area)
        {
            return Left < area.Right && Right > area.Left && Bottom < area.Top && Top > area.Bottom;
        }
    }

    /// <summary>
    /// Describes the frame and title block found on a drawing sheet.
    /// </summary>
    internal sealed class DrawingSheetGeometry
    {
        public DrawingSheetGeometry(DrawingLayoutArea frame, DrawingLayoutArea titleBlock)
        {
            Frame = frame;
            TitleBlock = titleBlock;
        }

        public DrawingLayoutArea Frame { get; private set; }
        public DrawingLayoutArea TitleBlock { get; private set; }
    }

    /// <summary>
    /// Reads the drawing sheet's sketch entities to identify the real frame and title-block bounds.
    /// </summary>
    internal static class DrawingSheetGeometryReader
    {
        /// <summary>
        /// The tolerance is this fraction of the larger paper side; e.g. a 0.42 by 0.297 sheet
        /// gives 0.42 × 0.00005 = 0.000021.
        /// </summary>
        private const double CoordinateToleranceRatio = 0.00005d;
        /// <summary>
        /// A frame line must be at least this fraction of the paper (or frame) width or height, and
        /// the detected frame's span must exceed it on both axes.
        /// </summary>
        private const double FrameLineLengthRatio = 0.5d;

        /// <summary>
        /// The paper is taken as the rectangle from (0,0) to (width,height). Padding shrinks the
        /// returned frame and enlarges the returned title block. Frame is never null, while
        /// TitleBlock is null when neither the sketch nor the sheet supplies one.
        /// </summary>
        public static DrawingSheetGeometry Read(Sheet sheet, double width, double height, double padding)
        {
            if (sheet == null) throw new InvalidOperationException("[DRAWGEOM-001] Failed to access the current drawing sheet.");
            double tolerance = Math.Max(width, height) * CoordinateToleranceRatio;
            DrawingLayoutArea paper = new DrawingLayoutArea(0, 0, width, height);
            List<DrawingSheetLine> lines = GetLines(sheet, tolerance);
            DrawingLayoutArea frame = FindFrame(lines, paper, tolerance);
            // A title block found among the sketch lines takes precedence; the sheet's own
            // title-block extents are read only when no cluster qualifies.
            DrawingLayoutArea titleBlock = FindTitleBlock(lines, frame, tolerance) ?? GetDefinedTitleBlock(sheet);
            return new DrawingSheetGeometry(frame.Inset(padding), titleBlock == null ? null : titleBlock.Expand(padding));
        }

        private static List<DrawingSheetLine> GetLines(Sheet sheet, double tolerance)
        {
            List<DrawingSheetLine> lines = new List<DrawingSheetLine>();
            // A missing template sketch or a result that is not a double array yields an empty
            // list, so FindFrame falls back to the paper and FindTitleBlock returns null.
            Sketch sketch = sheet.GetTemplateSketch();
            double[] rawLines = sketch == null ? null : sketch.GetLines2(1) as double[];
            if (rawLines == null) return lines;

            // GetLines2 returns a flat array of twelve doubles per line, of which only offsets 6–7
            // (start X, Y) and 9–10 (end X, Y) are read; the loop condition skips a trailing
            // partial record.
            for (int index = 0; index + 11 < rawLines.Length; index += 12)
            {
                DrawingSheetLine line = new DrawingSheetLine(rawLines[index + 6], rawLines[index + 7], rawLines[index + 9], rawLines[index + 10]);
                // Only horizontal or vertical lines longer than the tolerance are kept, so slanted
                // and near-zero-length lines never reach frame or title-block detection.
                if (line.IsAxisAligned(tolerance) && line.Length > tolerance) lines.Add(line);
            }
            return lines;
        }

        private static DrawingLayoutArea FindFrame(IEnumerable<DrawingSheetLine> lines, DrawingLayoutArea sheet, double tolerance)
        {
            // The sentinels stay inverted on any axis where no line qualifies, and the check below
            // then rejects the frame.
            double left = double.MaxValue;
            double bottom = double.MaxValue;
            double right = double.MinValue;
            double top = double.MinValue;

            foreach (DrawingSheetLine line in lines)
            {
                // A horizontal line is placed by StartY alone, since its two Y values differ by at
                // most the tolerance; the outermost qualifying lines set bottom and top.
                if (line.IsHorizontal(tolerance) && line.Length >= sheet.Width * FrameLineLengthRatio)
                {
                    bottom = Math.Min(bottom, line.StartY);
                    top = Math.Max(top, line.StartY);
                }

                if (line.IsVertical(tolerance) && line.Length >= sheet.Height * FrameLineLengthRatio)
                {
                    left = Math.Min(left, line.StartX);
                    right = Math.Max(right, line.StartX);
                }
            }

            DrawingLayoutArea frame = new DrawingLayoutArea(left, bottom, right, top);
            // Requires a positive extent and a span over half the paper on each axis. E.g. on a
            // 420 by 297 sheet, long lines at x 20 and 410 and at y 10 and 287 give the frame
            // (20,10,410,287). A single long horizontal line leaves bottom equal to top, so the
            // paper is returned.
            return left < right && bottom < top && right - left > sheet.Width * FrameLineLengthRatio && top - bottom > sheet.Height * FrameLineLengthRatio
                ? frame
                : sheet;
        }

        internal static DrawingLayoutArea FindTitleBlock(IList<DrawingSheetLine> lines, DrawingLayoutArea frame, double tolerance)
        {
            List<DrawingSheetLine> candidates = new List<DrawingSheetLine>();
            foreach (DrawingSheetLine line in lines)
            {
                // Border lines are removed first; otherwise the frame would connect every line
                // touching it into one cluster.
                if (!IsFrameBorder(line, frame, tolerance)) candidates.Add(line);
            }

            List<List<DrawingSheetLine>> components = GetComponents(candidates, tolerance);
            DrawingLayoutArea selected = null;
            int selectedCount = -1;
            foreach (List<DrawingSheetLine> component in components)
            {
                DrawingLayoutArea bounds = GetBounds(component);
                // A cluster qualifies only with at least two horizontal and two vertical lines and
                // bounds meeting the frame's bottom-right corner. The cluster with the most lines
                // wins, and on a tie the earlier one is kept because the comparison is strict.
                // Null is returned when no cluster qualifies.
                if (IsGrid(component, tolerance) && IsBottomRightAnchored(bounds, frame, tolerance) && component.Count > selectedCount)
                {
                    selected = bounds;
                    selectedCount = component.Count;
                }
            }
            return selected;
        }

        private static bool IsFrameBorder(DrawingSheetLine line, DrawingLayoutArea frame, double tolerance)
        {
            // Length thresholds here use the frame's size rather than the paper's, and a line
            // counts as border only when it lies within tolerance of one of the frame's edges.
            bool horizontal = line.IsHorizontal(tolerance) && line.Length >= frame.Width * FrameLineLengthRatio
                && (IsNear(line.StartY, frame.Bottom, tolerance) || IsNear(line.StartY, frame.Top, tolerance));
            bool vertical = line.IsVertical(tolerance) && line.Length >= frame.Height * FrameLineLengthRatio
                && (IsNear(line.StartX, frame.Left, tolerance) || IsNear(line.StartX, frame.Right, tolerance));
            return horizontal || vertical;
        }

        /// <summary>
        /// Breadth-first search over the touching relation. Marking a line visited when it is
        /// enqueued puts each line in exactly one cluster, and every cluster holds at least its
        /// seed line, so GetBounds never receives an empty set. Each dequeued line scans the whole
        /// list, so the cost grows with the square of the line count.
        /// </summary>
        private static List<List<DrawingSheetLine>> GetComponents(IList<DrawingSheetLine> lines, double tolerance)
        {
            List<List<DrawingSheetLine>> components = new List<List<DrawingSheetLine>>();
            bool[] visited = new bool[lines.Count];
            for (int index = 0; index < lines.Count; index++)
            {
                if (visited[index]) continue;

                List<DrawingSheetLine> component = new List<DrawingSheetLine>();
                Queue<int> pending = new Queue<int>();
                pending.Enqueue(index);
                visited[index] = true;
                while (pending.Count > 0)
                {
                    int current = pending.Dequeue();
                    component.Add(lines[current]);
                    AddIntersectingLines(lines, current, tolerance, visited, pending);
                }
                components.Add(component);
            }
            return components;
        }

        private static void AddIntersectingLines(IList<DrawingSheetLine> lines, int current, double tolerance, bool[] visited, Queue<int> pending)
        {
            for (int index = 0; index < lines.Count; index++)
            {
                if (visited[index] || !lines[current].Intersects(lines[index], tolerance)) continue;
                visited[index] = true;
                pending.Enqueue(index);
            }
        }

        private static bool IsGrid(IEnumerable<DrawingSheetLine> lines, double tolerance)
        {
            int horizontal = 0;
            int vertical = 0;
            foreach (DrawingSheetLine line in lines)
            {
                if (line.IsHorizontal(tolerance)) horizontal++;
                if (line.IsVertical(tolerance)) vertical++;
            }
            // Two lines in each direction is the fewest that can enclose a rectangle of cells.
            return horizontal >= 2 && vertical >= 2;
        }

        private static bool IsBottomRightAnchored(DrawingLayoutArea area, DrawingLayoutArea frame, double tolerance)
        {
            // The anchor check is ten times looser than the line tolerance; with a tolerance of
            // 0.000021, a cluster edge may sit up to 0.00021 from the frame corner.
            double anchorTolerance = tolerance * 10d;
            return IsNear(area.Right, frame.Right, anchorTolerance) && IsNear(area.Bottom, frame.Bottom, anchorTolerance);
        }

        private static DrawingLayoutArea GetBounds(IEnumerable<DrawingSheetLine> lines)
        {
            double left = double.MaxValue;
            double bottom = double.MaxValue;
            double right = double.MinValue;
            double top = double.MinValue;
            foreach (DrawingSheetLine line in lines)
            {
                // Uses each line's ordered extents, so the direction in which a line was drawn
                // does not matter.
                left = Math.Min(left, line.Left);
                bottom = Math.Min(bottom, line.Bottom);
                right = Math.Max(right, line.Right);
                top = Math.Max(top, line.Top);
            }
            return new DrawingLayoutArea(left, bottom, right, top);
        }

        private static DrawingLayoutArea GetDefinedTitleBlock(Sheet sheet)
        {
            // Falls back to the title-block extents stored on the sheet; a sheet without a title
            // block, or degenerate or inverted extents, gives null.
            TitleBlock titleBlock = sheet.TitleBlock;
            if (titleBlock == null) return null;
            double left = 0, bottom = 0, right = 0, top = 0;
            titleBlock.GetExtents(ref left, ref bottom, ref right, ref top);
            return left < right && bottom < top ? new DrawingLayoutArea(left, bottom, right, top) : null;
        }

        private static bool IsNear(double first, double second, double tolerance)
        {
            // Inclusive, so a difference exactly equal to the tolerance counts as near.
            return Math.Abs(first - second) <= tolerance;
        }
    }

    /// <summary>
    /// Holds one sketch line segment by its start and end points in sheet coordinates; Left, Right,
    /// Bottom and Top give the ordered extents whatever the drawing direction.
    /// </summary>
    internal sealed class DrawingSheetLine
    {
        public DrawingSheetLine(double startX, double startY, double endX, double endY)
        {
            StartX = startX;
            StartY = startY;
            EndX = endX;
            EndY = endY;
        }

        public double StartX { get; private set; }
        public double StartY { get; private set; }
        public double EndX { get; private set; }
        public double EndY { get; private set; }
        public double Left { get { return Math.Min(StartX, EndX); } }
        public double Right { get { return Math.Max(StartX, EndX); } }
        public double Bottom { get { return Math.Min(StartY, EndY); } }
        public double Top { get { return Math.Max(StartY, EndY); } }

        public double Length
        {
            get
            {
                double x = EndX - StartX;
                double y = EndY - StartY;
                return Math.Sqrt(x * x + y * y);
            }
        }

        public bool IsHorizontal(double tolerance) { return Math.Abs(StartY - EndY) <= tolerance; }
        public bool IsVertical(double tolerance) { return Math.Abs(StartX - EndX) <= tolerance; }
        public bool IsAxisAligned(double tolerance) { return IsHorizontal(tolerance) || IsVertical(tolerance); }

        /// <summary>
        /// Two horizontal lines touch when they share a row within tolerance and their X ranges
        /// overlap, so overlapping or end-to-end collinear segments connect. For a horizontal and a
        /// vertical line, the vertical line's X must fall within the horizontal span and the
        /// horizontal line's Y within the vertical span. Crossings, T-junctions and corners
        /// therefore all count; e.g. (0,0)-(10,0) and (10,0)-(10,5) meet at a corner and intersect.
        /// </summary>
        public bool Intersects(DrawingSheetLine other, double tolerance)
        {
            if (IsHorizontal(tolerance) && other.IsHorizontal(tolerance))
                return Math.Abs(StartY - other.StartY) <= tolerance && RangesOverlap(Left, Right, other.Left, other.Right, tolerance);
            if (IsVertical(tolerance) && other.IsVertical(tolerance))
                return Math.Abs(StartX - other.StartX) <= tolerance && RangesOverlap(Bottom, Top, other.Bottom, other.Top, tolerance);

            // Assumes both lines are axis-aligned, as lines from GetLines are; with one horizontal
            // and one vertical line, each variable picks the correct line whichever one is this.
            DrawingSheetLine horizontal = IsHorizontal(tolerance) ? this : other;
            DrawingSheetLine vertical = IsVertical(tolerance) ? this : other;
            return vertical.StartX >= horizontal.Left - tolerance && vertical.StartX <= horizontal.Right + tolerance
                && horizontal.StartY >= vertical.Bottom - tolerance && horizontal.StartY <= vertical.Top + tolerance;
        }

        private static bool RangesOverlap(double firstStart, double firstEnd, double secondStart, double secondEnd, double tolerance)
        {
            // Inclusive with tolerance at both ends, so ranges that merely touch still overlap.
            return firstStart <= secondEnd + tolerance && firstEnd >= secondStart - tolerance;
        }
    }
}
