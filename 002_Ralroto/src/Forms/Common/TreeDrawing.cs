/*
 * Draws a collapsible tree inside a WPF DataGrid and the overlays around it. TreeColumn sizes a
 * read-only column for the deepest level and gives each cell a TreePresenter. The presenter asks
 * the getTreeRow delegate for its row's TreeRowLayout, draws lines and a toggle triangle, and
 * reports toggle clicks through toggleCollapsed. Both rely on GetLevelX, so lines, toggles and
 * column width line up. TreeArrows adds arrow shapes to an overlay Canvas, and SectionScrollViewer
 * passes wheel scrolling from exhausted nested viewers to the page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Models;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    // A column for the data grid; the tree drawing part of TreePresenter and the context menu.
    internal sealed class TreeColumn : DataGridColumn
    {
        private const double LevelWidth = 12.0; // 1 level = 12px
        private const double LeftMargin = 8.0; // Left margin for the Tree column
        private const double ConnectorLength = 8.0; // Horizontal length for the Tree column's connector

        /// <summary>
        /// Deepest level + Left margin (8px) + Right margin for the toggle sign at the deepest level (4px)
        /// </summary>
        public TreeColumn(int depth, Style baseHeaderStyle, Func<object, TreeRowLayout> getTreeRow, Action<object> toggleCollapsed, Action<bool> setAllCollapsed)
        {
            // Both delegates go to every TreePresenter this column creates; setAllCollapsed is
            // only captured by the two menu items.
            this.getTreeRow = getTreeRow;
            this.toggleCollapsed = toggleCollapsed;
            IsReadOnly = true;
            CanUserReorder = false;
            CanUserResize = false;
            CanUserSort = false;
            // Depth 3 gives 8 + 36 + 0.5 = 44.5, plus 8 + 4, so 56.5px. Depth 0 or less is raised
            // to 1, giving 32.5px.
            Width = new DataGridLength(GetLevelX(Math.Max(1, depth)) + LeftMargin + 4);
            collapseAllItem.Click += (_, __) => setAllCollapsed(true);
            expandAllItem.Click += (_, __) => setAllCollapsed(false);
            Menu = new ContextMenu { Items = { collapseAllItem, expandAllItem } };
            UpdateMenuTexts();
            CellStyle = CreateCellStyle();
            HeaderStyle = CreateHeaderStyle(baseHeaderStyle);
        }

        internal ContextMenu Menu { get; }
        /// <summary>
        /// The empty DataTemplate hides whatever header content is set, while a right-click on the
        /// header opens the same collapse/expand menu as the cells.
        /// </summary>
        private Style CreateHeaderStyle(Style baseStyle) => new Style(typeof(DataGridColumnHeader), baseStyle) { Setters = { new Setter(ContentControl.ContentTemplateProperty, new DataTemplate()), CreateMenuOpeningSetter() } };
        // The tree column carries no data of its own, so its cells stay out of keyboard focus
        // and open the column's own menu.
        private Style CreateCellStyle() => new Style(typeof(DataGridCell)) { Setters = { new Setter(UIElement.FocusableProperty, false), new Setter(Control.BorderThicknessProperty, new Thickness(0)), new Setter(Control.BackgroundProperty, Brushes.Transparent), CreateMenuOpeningSetter() } };
        private EventSetter CreateMenuOpeningSetter() => new EventSetter(FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(OpenMenu));

        /// <summary>
        /// Marking the event handled stops any other context menu from opening. The texts are read
        /// again, and the one shared menu opens at the mouse on whichever header or cell asked for
        /// it.
        /// </summary>
        private void OpenMenu(object sender, ContextMenuEventArgs e) { e.Handled = true; UpdateMenuTexts(); Menu.PlacementTarget = sender as UIElement; Menu.Placement = PlacementMode.MousePoint; Menu.IsOpen = true; }
        private void UpdateMenuTexts() { collapseAllItem.Header = MainFormTexts.GetString("collapseAssembliesToolStripMenuItem.Text", "Collapse all sub-assemblies"); expandAllItem.Header = MainFormTexts.GetString("expandAssembliesToolStripMenuItem.Text", "Expand all sub-assemblies"); }

        /// <summary>
        /// dataItem is not used: the presenter reads its row from DataContext, so a reused cell
        /// follows its new item.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem) => new TreePresenter(getTreeRow, toggleCollapsed);
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem) => new TreePresenter(getTreeRow, toggleCollapsed); // Read-only, so the same output is fine

        /// <summary>
        /// The 0.5 centers 1px lines on a pixel: level 0 is 8.5, and level 2 is 8 + 24 + 0.5 =
        /// 32.5.
        /// </summary>
        internal static double GetLevelX(int level) => LeftMargin + LevelWidth * level + 0.5;
        internal static double GetConnectorLength() => ConnectorLength;

        private static readonly ResourceTextProvider MainFormTexts = new ResourceTextProvider("ralroto.Forms.Main.MainForm");

        private readonly Func<object, TreeRowLayout> getTreeRow;
        private readonly Action<object> toggleCollapsed;
        private readonly MenuItem collapseAllItem = new MenuItem();
        private readonly MenuItem expandAllItem = new MenuItem();
    }

    // Tree drawing for the Tree column.
    // Drawn with lines and triangles. Clicks on the toggle are handled here by a hit test on coordinates.
    internal sealed class TreePresenter : FrameworkElement
    {
        private const double ToggleHalfSize = 6.0; // The clickable area is 12x12 centered on the toggle center (coordinate-based determination)
        private readonly Func<object, TreeRowLayout> getTreeRow;
        private readonly Action<object> toggleCollapsed;

        public TreePresenter(Func<object, TreeRowLayout> getTreeRow, Action<object> toggleCollapsed)
        {
            this.getTreeRow = getTreeRow;
            this.toggleCollapsed = toggleCollapsed;
            // The layout is looked up from DataContext at render time, so every change of
            // DataContext needs a redraw.
            DataContextChanged += OnRowChanged;
        }

        private void OnRowChanged(object sender, DependencyPropertyChangedEventArgs e) => InvalidateVisual();

        /// <summary>
        /// All lines use one slate color at 1px; the dashed pen marks repeated rows in
        /// DrawConnector. The pens are frozen so the static instances can be shared.
        /// </summary>
        private static Pen CreatePen(bool dashed)
        {
            Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(148, 163, 184)), 1.0);
            if (dashed) pen.DashStyle = DashStyles.Dash;
            pen.Freeze();
            return pen;
        }

        internal static Brush CreateFrozenBrush(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        private static Geometry CreateLinkIconGeometry()
        {
            Geometry geometry = Geometry.Parse("M6.5,9.5 L9.5,6.5 M4.5,8 L2.8,9.7 A2.4,2.4 0 0 0 6.3,13.2 L8,11.5 M11.5,8 L13.2,6.3 A2.4,2.4 0 0 0 9.7,2.8 L8,4.5");
            geometry.Freeze();
            return geometry;
        }

        // Requests no size of its own; the cell gives it its size at arrange.
        protected override Size MeasureOverride(Size availableSize) => new Size(0, 0);

        protected override void OnRender(DrawingContext drawing)
        {
            base.OnRender(drawing);

            // A transparent background makes the whole area receive mouse input.
            drawing.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

            TreeRowLayout row = GetTreeRow();
            if (row == null) return;

            double middle = GetMiddle();
            // Level 0 rows get no connector. Whether a toggle is drawn depends only on
            // HasChildren, at any level.
            if (row.Level > 0) DrawConnector(drawing, row, middle, ActualHeight);
            if (row.HasChildren) DrawToggle(drawing, row, middle);
        }

        private static void DrawConnector(DrawingContext drawing, TreeRowLayout row, double middle, double height)
        {
            // Each level in GuideLevels gets a full-height line, so lines from outer levels
            // continue through this row.
            foreach (int level in row.GuideLevels)
                DrawVertical(drawing, LinePen, TreeColumn.GetLevelX(level), height);

            double x = TreeColumn.GetLevelX(row.Level);
            // The row's own line stops at the middle for the last sibling, making an L-shaped end.
            // Otherwise it runs full height, making a T-shaped junction.
            DrawVertical(drawing, LinePen, x, row.IsLastSibling ? middle : height);
            // Only the horizontal stub turns dashed for repeated rows; at level 2 it runs from x
            // 32.5 to 40.5.
            Pen linePen = row.IsRepeated ? RepeatedPen : LinePen;
            drawing.DrawLine(linePen, new Point(x, middle), new Point(x + TreeColumn.GetConnectorLength(), middle));
        }

        private static void DrawVertical(DrawingContext drawing, Pen pen, double x, double bottom)
        {
            drawing.DrawLine(pen, new Point(x, 0), new Point(x, bottom));
        }

        private static void DrawToggle(DrawingContext drawing, TreeRowLayout row, double middle)
        {
            // The toggle is placed at the next level's x, which is 44.5 for a level 2 row, just
            // past the connector's end at 40.5.
            double toggleX = TreeColumn.GetLevelX(row.Level + 1);
            StreamGeometry triangle = new StreamGeometry();
            using (StreamGeometryContext context = triangle.Open())
            {
                // Collapsed points right, with its tip 3px right of center; expanded points down,
                // with its tip 3px below the middle.
                if (row.IsCollapsed)
                    BeginTriangle(context,
                        new Point(toggleX - 2, middle - 4),
                        new Point(toggleX + 3, middle),
                        new Point(toggleX - 2, middle + 4));
                else
                    BeginTriangle(context,
                        new Point(toggleX - 4, middle - 2),
                        new Point(toggleX + 4, middle - 2),
                        new Point(toggleX, middle + 3));
            }
            triangle.Freeze();
            drawing.DrawGeometry(ToggleBrush, null, triangle);
        }

        private static void BeginTriangle(StreamGeometryContext context, Point first, Point second, Point third)
        {
            context.BeginFigure(first, true, true);
            context.LineTo(second, true, false);
            context.LineTo(third, true, false);
        }

        // Coordinate based hit test for the toggle, so this does not create element level interaction on the cell.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Every left press is marked handled, even off the toggle, so it does not bubble on to
            // the cell and grid unhandled.
            e.Handled = true;
            TreeRowLayout row = GetTreeRow();
            if (row == null || !row.HasChildren) return;
            if (!GetToggleBounds(row).Contains(e.GetPosition(this))) return;
            // The callback receives the row item itself; this presenter only redraws its own row.
            toggleCollapsed(DataContext);
            InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            TreeRowLayout row = GetTreeRow();
            bool overToggle = row != null && row.HasChildren && GetToggleBounds(row).Contains(e.GetPosition(this));
            Cursor = overToggle ? Cursors.Hand : null;
        }

        private Rect GetToggleBounds(TreeRowLayout row)
        {
            // Uses the same x and middle as DrawToggle, so the 12x12 box centers on the triangle.
            // A level 2 row 23px tall spans x 38.5 to 50.5 and y 5.5 to 17.5.
            double toggleX = TreeColumn.GetLevelX(row.Level + 1);
            double middle = GetMiddle();
            return new Rect(toggleX - ToggleHalfSize, middle - ToggleHalfSize, ToggleHalfSize * 2.0, ToggleHalfSize * 2.0);
        }

        /// <summary>
        /// Height 23 gives 11 + 0.5 = 11.5; height 24 gives 12.5.
        /// </summary>
        private double GetMiddle() => Math.Floor(ActualHeight / 2.0) + 0.5; // Floor to unify to the integer coordinate system, then 0.5 to get 1px lines

        /// <summary>
        /// With no DataContext it returns null without calling the delegate; every caller treats
        /// null as nothing to draw or hit.
        /// </summary>
        private TreeRowLayout GetTreeRow() => DataContext == null ? null : getTreeRow(DataContext);

        /// <summary>
        /// Shared by all presenters as frozen statics.
        /// </summary>
        private static readonly Pen LinePen = CreatePen(false);
        private static readonly Pen RepeatedPen = CreatePen(true);
        private static readonly Brush ToggleBrush = CreateFrozenBrush(Color.FromRgb(100, 116, 139));

        public static readonly Geometry LinkIconGeometry = CreateLinkIconGeometry();
    }

    /// <summary>
    /// Draws arrows from a source row to target rows on an overlay canvas.
    /// Rows outside the viewport get an arrow pointing to the viewport edge.
    /// </summary>
    internal static class TreeArrows
    {
        private const double ArrowHeadSize = 4.0;
        private const double ArrowStub = 6.0;

        public static void Draw(Canvas layer, DataGrid grid, Rect viewport, double bandRight, int sourceRow, IEnumerable<int> targetRows)
        {
            // The track stays inside the band's right edge, leaving room for the stub: bandRight
            // 100 gives 100 - 6 - 2 = 92, and it is never less than 8.
            double trackX = Math.Max(8.0, bandRight - ArrowStub - 2.0);
            double sourceY = GetRowCenterY(layer, grid, sourceRow, viewport);
            // Each target gets its own arrow from the same x and source y. Draw only adds lines
            // and removes none.
            foreach (int target in targetRows)
                DrawArrow(layer, trackX, sourceY, GetRowCenterY(layer, grid, target, viewport), viewport);
        }

        private static void DrawArrow(Canvas layer, double x, double sourceY, double targetY, System.Windows.Rect viewport)
        {
            // GetRowCenterY clamps off-screen rows to the edges, and these tests count an edge
            // value as outside, so such targets get an edge arrow.
            bool outsideViewport = targetY <= viewport.Top || targetY >= viewport.Bottom;
            // Ending 5px inside the nearer edge keeps the head visible: y 5 for Top 0, y 395 for
            // Bottom 400.
            double endY = outsideViewport ? (targetY <= viewport.Top ? viewport.Top + ArrowHeadSize + 1.0 : viewport.Bottom - ArrowHeadSize - 1.0) : targetY;
            AddLine(layer, new Point(x, sourceY), new Point(x, endY));
            if (outsideViewport)
            {
                // For targets above, direction -1 puts the arms 4px below the tip, so the head
                // points up; +1 points it down.
                double direction = targetY <= viewport.Top ? -1 : 1;
                AddLine(layer, new Point(x, endY), new Point(x - ArrowHeadSize, endY - direction * ArrowHeadSize));
                AddLine(layer, new Point(x, endY), new Point(x + ArrowHeadSize, endY - direction * ArrowHeadSize));
                return;
            }
            // A visible target gets a 6px stub ending in a right-pointing head with 4px arms.
            AddLine(layer, new Point(x, endY), new Point(x + ArrowStub, endY));
            AddLine(layer, new Point(x + ArrowStub, endY), new Point(x + ArrowStub - ArrowHeadSize, endY - ArrowHeadSize));
            AddLine(layer, new Point(x + ArrowStub, endY), new Point(x + ArrowStub - ArrowHeadSize, endY + ArrowHeadSize));
        }

        private static void AddLine(Canvas layer, Point from, Point to)
        {
            layer.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = from.X,
                Y1 = from.Y,
                X2 = to.X,
                Y2 = to.Y,
                Stroke = ArrowBrush,
                StrokeThickness = 1.5,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                IsHitTestVisible = false
            });
        }

        private static double GetRowCenterY(Canvas layer, DataGrid grid, int rowIndex, System.Windows.Rect viewport)
        {
            // Virtualized rows have no container and fall through to the index comparison.
            DataGridRow row = grid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row != null && row.IsVisible)
            {
                // This is the row center in the layer's coordinates, clamped so a partly scrolled
                // row meets the viewport edge.
                double y = row.TranslatePoint(new Point(0, row.ActualHeight / 2.0), layer).Y;
                if (y >= viewport.Top && y <= viewport.Bottom) return y;
                return y < viewport.Top ? viewport.Top : viewport.Bottom;
            }
            // Rows before the first realized one are above the view and map to the top; others map
            // to the bottom. With no realized rows, first stays int.MaxValue, so all rows map to
            // the top.
            return rowIndex < GetFirstRealizedRowIndex(grid) ? viewport.Top : viewport.Bottom;
        }

        private static int GetFirstRealizedRowIndex(DataGrid grid)
        {
            int first = int.MaxValue;
            // Rows not in the grid report -1 and are skipped.
            foreach (DataGridRow row in VisualTreeSearch.FindChildren<DataGridRow>(grid))
            {
                int index = row.GetIndex();
                if (index >= 0) first = Math.Min(first, index);
            }
            return first;
        }

        private static readonly Brush ArrowBrush = TreePresenter.CreateFrozenBrush(System.Windows.Media.Color.FromRgb(37, 99, 235));
    }

    /// <summary>
    /// 8x8px triangular corner mark for cells. The brush is set per element as an attached property.
    /// </summary>
    public static class CellCornerMark
    {
        public static readonly DependencyProperty BrushProperty = DependencyProperty.RegisterAttached("Brush", typeof(Brush), typeof(CellCornerMark), new PropertyMetadata(null));

        public const double Size = 8.0;
        public static Brush GetBrush(DependencyObject element) => (Brush)element.GetValue(BrushProperty);
        public static void SetBrush(DependencyObject element, Brush value) => element.SetValue(BrushProperty, value);

        private static Geometry CreateGeometry()
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                // The right angle is at the top-left: (0,0), (8,0), (0,8), closed and filled.
                context.BeginFigure(new Point(0, 0), true, true);
                context.LineTo(new Point(Size, 0), true, false);
                context.LineTo(new Point(0, Size), true, false);
            }
            geometry.Freeze();
            return geometry;
        }

        public static Geometry Geometry { get; } = CreateGeometry();
    }

    internal static class VisualTreeSearch
    {
        /// <summary>
        /// A lazy depth-first walk: each match is yielded before its descendants, and the search
        /// still continues below it. A null parent yields nothing.
        /// </summary>
        public static IEnumerable<T> FindChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T typedChild = child as T;
                if (typedChild != null) yield return typedChild;
                foreach (T descendant in FindChildren<T>(child))
                    yield return descendant;
            }
        }

        public static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                T found = element as T;
                if (found != null) return found;
                // The start element itself is checked first. Visuals climb the visual tree, while
                // other nodes, such as text elements, climb the logical one, until null.
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }
    }

    // ScrollViewer for a page of sections. When a nested scroll area cannot scroll any further
    // in the wheel direction, the wheel scrolls this page instead.
    public sealed class SectionScrollViewer : ScrollViewer
    {
        private const double SectionMargin = 18.0;
        private const double ScrollBarGap = 8.0;

        public SectionScrollViewer()
        {
            Margin = new Thickness(SectionMargin);
            Padding = new Thickness(0, 0, ScrollBarGap, ScrollBarGap);
            // Show the vertical scroll bar only when the content needs it.
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        // Handled on preview, before the nested element consumes the wheel event.
        // If the nested scroll areas are exhausted in the wheel direction, this viewer scrolls;
        // otherwise the inner element scrolls as usual.
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Preview events tunnel from the root, so this outer viewer sees the wheel before
            // nested ones; a handler that already marked it handled wins.
            base.OnPreviewMouseWheel(e);
            if (e.Handled || e.Delta == 0 || ScrollInfo == null) return;
            if (!IsNestedScrollExhausted(e.OriginalSource as DependencyObject, e.Delta)) return;
            // A negative delta, a turn toward the user, scrolls down.
            if (e.Delta < 0) ScrollInfo.MouseWheelDown();
            else ScrollInfo.MouseWheelUp();
            // Handling the preview keeps the bubbling MouseWheel from scrolling the inner viewers
            // too.
            e.Handled = true;
        }

        /// <summary>
        /// Whether there is a nested ScrollViewer between the source element and this and the inner ScrollViewer cannot scroll any further to that wheel move direction.
        /// </summary>
        private bool IsNestedScrollExhausted(DependencyObject source, int delta)
        {
            // The walk starts at the wheel's source, so the nearest viewer may be the source
            // itself. With no nested viewer, this viewer scrolls normally.
            ScrollViewer viewer = VisualTreeSearch.FindAncestor<ScrollViewer>(source);
            if (viewer == null || viewer == this) return false;
            while (viewer != null && viewer != this)
            {
                if (IsScrollableInWheelDirection(viewer, delta)) return false; // Even 1px of scrolling means the element can be handled
                viewer = VisualTreeSearch.FindAncestor<ScrollViewer>(VisualTreeHelper.GetParent(viewer));
            }
            // Returns true only when the walk reached this viewer with no nested one able to move.
            // Leaving the tree without meeting this viewer gives false.
            return viewer != null;
        }

        private static bool IsScrollableInWheelDirection(ScrollViewer viewer, int delta)
        {
            // A positive delta needs an offset above 0; a negative one needs an offset below
            // ScrollableHeight. Offset 0 of 300 can go down but not up.
            return delta > 0 ? viewer.VerticalOffset > 0 : viewer.VerticalOffset < viewer.ScrollableHeight;
        }
    }
}
