/*
 * Draws the connector lines of a tree of nested board cards, one element per card, sized to the
 * card's height. Level, IsLastNested, HasNestedBelow and PassingLines describe where the card sits
 * in the tree, and each change re-renders. OnRender draws up to three parts: full-height lines for
 * ancestors that continue past this card, a branch from the parent's line into this card, and a
 * short stub at the bottom that connects to children below. All vertical lines sit at GetLineX of
 * some level, which is how lines in neighbouring cards join up.
 */
using System.Windows;
using System.Windows.Media;

namespace ralroto.Forms.TaskPlanner
{
    public sealed class BoardTreeLines : FrameworkElement
    {
        /// <summary>
        /// Horizontal step per nesting level; the vertical line for level n sits at n * 20 + 3.25.
        /// </summary>
        public const double NestedIndent = 20;
        private const double CardGap = 8;
        private const double LineX = 3.25;
        private const double LineThickness = 1.5;
        /// <summary>
        /// Height inside the card where the horizontal branch meets it.
        /// </summary>
        private const double BranchY = 18.25;
        private const double CornerRadius = 6;
        private static readonly Geometry LastBranch = CreateLastBranch();

        public static readonly DependencyProperty LevelProperty =
            DependencyProperty.Register(
                "Level",
                typeof(int),
                typeof(BoardTreeLines),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsLastNestedProperty =
            DependencyProperty.Register(
                "IsLastNested",
                typeof(bool),
                typeof(BoardTreeLines),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HasNestedBelowProperty =
            DependencyProperty.Register(
                "HasNestedBelow",
                typeof(bool),
                typeof(BoardTreeLines),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Bit mask: bit n set means the ancestor line at level n continues through this card and
        /// must be drawn full height.
        /// </summary>
        public static readonly DependencyProperty PassingLinesProperty =
            DependencyProperty.Register(
                "PassingLines",
                typeof(int),
                typeof(BoardTreeLines),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty LineBrushProperty =
            DependencyProperty.Register(
                "LineBrush",
                typeof(Brush),
                typeof(BoardTreeLines),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public int Level
        {
            get { return (int)GetValue(LevelProperty); }
            set { SetValue(LevelProperty, value); }
        }

        public bool IsLastNested
        {
            get { return (bool)GetValue(IsLastNestedProperty); }
            set { SetValue(IsLastNestedProperty, value); }
        }

        public bool HasNestedBelow
        {
            get { return (bool)GetValue(HasNestedBelowProperty); }
            set { SetValue(HasNestedBelowProperty, value); }
        }

        public int PassingLines
        {
            get { return (int)GetValue(PassingLinesProperty); }
            set { SetValue(PassingLinesProperty, value); }
        }

        public Brush LineBrush
        {
            get { return (Brush)GetValue(LineBrushProperty); }
            set { SetValue(LineBrushProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A top-level card with no children has no lines, and without a brush nothing can be
            // drawn.
            if (LineBrush == null || (Level <= 0 && !HasNestedBelow))
            {
                return;
            }

            // The pen is rebuilt on each render because the brush can change; freezing it makes
            // drawing cheaper.
            Pen pen = new Pen(LineBrush, LineThickness);
            pen.Freeze();
            double height = ActualHeight;
            DrawPassingLines(drawingContext, pen, height);
            if (Level > 0)
            {
                DrawBranch(drawingContext, pen, height);
            }

            if (HasNestedBelow)
            {
                // The stub covers the bottom CardGap + 1 units at this card's own level, the same
                // x where a child's branch begins at its top (the child's Level - 1 equals this
                // Level).
                double verticalX = GetLineX(Level);
                drawingContext.DrawLine(
                    pen,
                    new Point(verticalX, height - CardGap - 1),
                    new Point(verticalX, height));
            }
        }

        private void DrawPassingLines(DrawingContext drawingContext, Pen pen, double height)
        {
            // The loop stops before Level - 1 because that line belongs to DrawBranch; for Level 3
            // it checks levels 0 and 1.
            for (int sourceLevel = 0; sourceLevel < Level - 1; sourceLevel++)
            {
                // With PassingLines = 1 and Level 3, bit 0 is set so a line is drawn at x = 3.25,
                // and bit 1 is clear so level 1 is skipped.
                if ((PassingLines & (1 << sourceLevel)) == 0)
                {
                    continue;
                }

                double x = GetLineX(sourceLevel);
                drawingContext.DrawLine(pen, new Point(x, 0), new Point(x, height));
            }
        }

        private void DrawBranch(DrawingContext drawingContext, Pen pen, double height)
        {
            // Left edge of the parent's level column; for Level 3 this is 40.
            double parentX = (Level - 1) * NestedIndent;
            if (IsLastNested)
            {
                // The cached last-branch shape is built at level 0 and shifted to the parent
                // column, so one frozen geometry serves every level.
                drawingContext.PushTransform(new TranslateTransform(parentX, 0));
                drawingContext.DrawGeometry(null, pen, LastBranch);
                drawingContext.Pop();
                return;
            }

            // A card that is not the last child lets the parent line run its full height for the
            // siblings below, with a straight branch to the card; for Level 3 that is x = 43.25,
            // branching right to 62.
            double sourceX = GetLineX(Level - 1);
            drawingContext.DrawLine(pen, new Point(sourceX, 0), new Point(sourceX, height));
            drawingContext.DrawLine(
                pen,
                new Point(sourceX, BranchY),
                new Point(parentX + NestedIndent + 2, BranchY));
        }

        private static double GetLineX(int level)
        {
            return (level * NestedIndent) + LineX;
        }

        /// <summary>
        /// An open, unfilled L shape: down from the top at LineX, a 6-radius counterclockwise curve
        /// into BranchY, then right to NestedIndent + 2, so the parent line ends at the last child.
        /// </summary>
        private static Geometry CreateLastBranch()
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(new Point(LineX, 0), false, false);
                context.LineTo(new Point(LineX, BranchY - CornerRadius), true, true);
                context.ArcTo(
                    new Point(LineX + CornerRadius, BranchY),
                    new Size(CornerRadius, CornerRadius),
                    0,
                    false,
                    SweepDirection.Counterclockwise,
                    true,
                    true);
                context.LineTo(new Point(NestedIndent + 2, BranchY), true, true);
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
