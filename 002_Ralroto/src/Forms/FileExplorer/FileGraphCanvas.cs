/*
 * Draws an interactive graph of folders and files as a WPF element, and handles mouse and keyboard
 * input on it. A host passes a FileGraphSnapshot to SetSnapshot. RebuildLayout hands it, with the
 * collapse sets, the unlinked-only flag and the visibility filter, to FileGraphLayout. OnRender
 * then paints from that layout's cards, endpoints and external files, skipping anything outside
 * the scroll viewport. Mouse input flows through ordered hit tests: subfolder toggles, card drag
 * or resize, thumbnails, headers, then rows. These update the shared selection, context target,
 * collapse sets and layout, and each layout change must go through RebuildLayout. Hosts learn of
 * changes through the SelectionChanged, VisibilityFilterChanged, LayoutChanged, PreviewRequested
 * and DocumentOpenRequested events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using ralroto.Models.FileExplorer;

namespace ralroto.Forms.FileExplorer { public sealed class FileGraphCanvas : FrameworkElement {
    /// <summary>
    /// Static brushes are built once through CreateBrush, which freezes them, so every instance
    /// shares them across render passes.
    /// </summary>
    private static readonly Brush BackgroundBrush = CreateBrush("#F7F9FC");
    private static readonly Brush PrimaryBrush = CreateBrush("#2563EB");
    private static readonly Brush MainTextBrush = CreateBrush("#172033");
    private static readonly Brush SecondaryBrush = CreateBrush("#667085");
    private static readonly Brush BorderBrush = CreateBrush("#D8E2EE");
    private static readonly Brush WarningBrush = CreateBrush("#92400E");
    private static readonly Brush ErrorBrush = CreateBrush("#B91C1C");
    /// <summary>
    /// Owns every computed rectangle. All drawing and hit testing read its Cards, Endpoints and
    /// ExternalFiles, and these only change when RebuildLayout (or a layout setter followed by it)
    /// runs.
    /// </summary>
    private readonly FileGraphLayout _layout = new FileGraphLayout();
    private readonly FileGraphVisibilityFilter _visibilityFilter = new FileGraphVisibilityFilter();
    /// <summary>
    /// Folder paths whose cards are collapsed. The case-insensitive comparer makes paths that
    /// differ only in letter case count as one entry.
    /// </summary>
    private readonly HashSet<string> _collapsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Paths of selected file rows. After each rebuild, RemoveHiddenSelection trims it to rows that
    /// still exist in the layout.
    /// </summary>
    private readonly HashSet<string> _selected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Paths marked for cut. They only change how rows are painted (dimmed, dashed border), never
    /// the layout.
    /// </summary>
    private readonly HashSet<string> _cutPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Drives the spinner for files whose references are being read. UpdateReadingAnimation starts
    /// and stops it.
    /// </summary>
    private readonly DispatcherTimer _readingTimer;
    /// <summary>
    /// Path of the item the last click targeted. An empty string means no target, and
    /// _contextItemIsFolder says how to read it.
    /// </summary>
    private string _contextItemPath = "";
    /// <summary>
    /// The previous snapshot root, compared in SetSnapshot to decide whether per-root state must be
    /// reset.
    /// </summary>
    private string _rootPath = "";
    private FileGraphSnapshot _snapshot;
    private bool _unlinkedOnly;
    /// <summary>
    /// Path whose tooltip is currently shown. Comparing against it avoids reassigning ToolTip on
    /// every mouse move over the same item.
    /// </summary>
    private string _hoveredPath;
    /// <summary>
    /// Visible scroll area in canvas coordinates, captured at the start of each OnRender.
    /// Rect.Empty means no scroll presenter was found, and IsInRenderViewport then treats
    /// everything as visible.
    /// </summary>
    private Rect _renderViewport = Rect.Empty;
    private double _spinnerAngle;
    private bool _contextItemIsFolder;
    /// <summary>
    /// Thumbnail cache. A key with a null image means a lookup finished without a preview, while a
    /// missing key means nothing has arrived yet; DrawThumbnail and UpdateThumbnailToolTip depend
    /// on this difference.
    /// </summary>
    private readonly Dictionary<string, System.Windows.Media.Imaging.BitmapSource> _thumbnails = new Dictionary<string, System.Windows.Media.Imaging.BitmapSource>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Insertion order for first-in, first-out eviction. A path is enqueued only the first time it
    /// enters _thumbnails.
    /// </summary>
    private readonly Queue<string> _thumbnailOrder = new Queue<string>();
    private const int ThumbnailCacheLimit = 512;
    private string _hoveredThumbnailPath;
    /// <summary>
    /// Parent folder paths whose child folders are collapsed. This is separate from _collapsed,
    /// which hides a card's own rows.
    /// </summary>
    private readonly HashSet<string> _collapsedSubfolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Width in screen pixels of the grab zone on a card's right edge. IsResizeHandle converts it
    /// to canvas units using the current zoom.
    /// </summary>
    private const double ResizeHandleWidth = 5d;
    /// <summary>
    /// Folder whose card is drawn last, and so is hit first. It is set when a drag or resize
    /// starts.
    /// </summary>
    private string _raisedFolderPath = "";
    /// <summary>
    /// The card being dragged or resized. It is non-null only between StartCardInteraction and
    /// EndCardInteraction, and MeasureOverride and OnMouseMove change behaviour while it is set.
    /// </summary>
    private FileGraphCard _interactionCard;
    private Point _interactionStartPoint;
    /// <summary>
    /// Largest layout size seen during the current interaction, so the measured size grows but
    /// never shrinks while dragging.
    /// </summary>
    private Size _interactionMinimumSize;
    private bool _isCardResizing;
    private bool _hasCardMoved;
    /// <summary>
    /// True when the press was a single click on the card. EndCardInteraction toggles the folder's
    /// collapse only if no drag or resize followed.
    /// </summary>
    private bool _toggleFolderAfterInteraction;
    private Cursor _previousCardInteractionCursor;

    /// <summary>
    /// The timer runs at Render priority on this element's dispatcher, with a 60 ms tick. The
    /// Loaded, Unloaded and visibility handlers keep it and any drag in step with whether the
    /// canvas can be seen.
    /// </summary>
    public FileGraphCanvas() {
        Focusable = true;
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        ToolTipService.SetInitialShowDelay(this, 350);
        _readingTimer = new DispatcherTimer(
            DispatcherPriority.Render, Dispatcher) {
                Interval = TimeSpan.FromMilliseconds(60)
            };
        _readingTimer.Tick += AdvanceReadingSpinner;
        Loaded += OnCanvasLoaded;
        Unloaded += OnCanvasUnloaded;
        IsVisibleChanged += OnCanvasVisibilityChanged;
    }

    /// <summary>
    /// Returns a sorted copy, so callers get a stable order and cannot change _selected through it.
    /// </summary>
    public IReadOnlyList<string> SelectedPaths {
        get { return _selected.OrderBy(path => path,
            StringComparer.OrdinalIgnoreCase).ToList(); }
    }

    public event EventHandler SelectionChanged;
    public event EventHandler VisibilityFilterChanged;

    public string ContextItemPath {
        get { return _contextItemPath; }
    }

    /// <summary>
    /// Folders report an empty extension. A file path such as "x.abc" yields ".abc", including the
    /// dot, from Path.GetExtension.
    /// </summary>
    public string ContextItemExtension {
        get {
            return _contextItemIsFolder
                ? "" : Path.GetExtension(_contextItemPath);
        }
    }

    public int HiddenItemCount {
        get { return _visibilityFilter.CountHiddenItems(_snapshot); }
    }

    public bool HasVisibilityFilters {
        get { return _visibilityFilter.HasFilters; }
    }

    public bool CanHideContextExtension {
        get { return CanHideContextItem
            && !string.IsNullOrEmpty(ContextItemExtension); }
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the first test reads: no target, or a folder
    /// target that is the snapshot root. Either case returns false, so the root folder can never be
    /// hidden. Otherwise the item must still be visible under the filter, which prevents hiding it
    /// twice.
    /// </summary>
    public bool CanHideContextItem {
        get {
            if (string.IsNullOrEmpty(_contextItemPath)
                || _contextItemIsFolder
                && FileGraphLayout.IsSamePath(
                    _contextItemPath, _snapshot?.RootPath)) {
                return false;
            }
            return _contextItemIsFolder
                ? _visibilityFilter.IsFolderVisible(_contextItemPath)
                : _visibilityFilter.IsFileVisible(_contextItemPath);
        }
    }

    /// <summary>
    /// When the root path differs, all per-root state is dropped: drag, user layout, raised card,
    /// collapse sets, selection, filters, thumbnails and context. With the same root, that state
    /// survives a rescan and only the selection is trimmed to files still present. The layout is
    /// rebuilt before RemoveHiddenSelection because that method reads the new layout's rows. Both
    /// events are raised unconditionally so hosts refresh counts and commands.
    /// </summary>
    internal void SetSnapshot(FileGraphSnapshot snapshot) {
        if (!FileGraphLayout.IsSamePath(_rootPath, snapshot?.RootPath)) {
            EndCardInteraction(allowToggle: false);
            _layout.ClearUserLayout();
            _raisedFolderPath = "";
            _collapsed.Clear();
            _collapsedSubfolders.Clear();
            _selected.Clear();
            _visibilityFilter.Clear();
            ClearThumbnails();
            SetContextTarget("", false);
        }
        _rootPath = snapshot?.RootPath ?? "";
        _snapshot = snapshot;
        // A null snapshot gives an empty set, which empties the selection on the next line.
        var validFilePaths = new HashSet<string>(
            snapshot?.Files.Select(file => file.Path)
            ?? Array.Empty<string>(),
            StringComparer.OrdinalIgnoreCase);
        _selected.IntersectWith(validFilePaths);
        RebuildLayout();
        RemoveHiddenSelection();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        VisibilityFilterChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Every selected path is handed to the filter. After ApplyVisibilityFilter rebuilds, those
    /// rows are gone, so RemoveHiddenSelection empties the selection and raises SelectionChanged.
    /// </summary>
    public void HideSelection() {
        if (_selected.Count == 0) return;
        foreach (var path in _selected)
            _visibilityFilter.HidePath(path);
        ApplyVisibilityFilter();
    }

    public void HideContextItem() {
        if (!CanHideContextItem) return;
        _visibilityFilter.HidePath(_contextItemPath);
        ApplyVisibilityFilter();
    }

    public void HideContextExtension() {
        if (!CanHideContextExtension) return;
        _visibilityFilter.HideExtension(ContextItemExtension);
        ApplyVisibilityFilter();
    }

    public void ShowAllHidden() {
        if (!_visibilityFilter.HasFilters) return;
        _visibilityFilter.Clear();
        ApplyVisibilityFilter();
    }

    /// <summary>
    /// The context target is cleared first because it may now point at a hidden item. The layout is
    /// rebuilt before pruning the selection, and SelectionChanged is raised only if pruning removed
    /// a path.
    /// </summary>
    private void ApplyVisibilityFilter() {
        SetContextTarget("", false);
        RebuildLayout();
        if (RemoveHiddenSelection())
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        VisibilityFilterChanged?.Invoke(this, EventArgs.Empty);
    }

    private void SetContextTarget(string path, bool isFolder) {
        _contextItemPath = path ?? "";
        _contextItemIsFolder = isFolder;
    }

    /// <summary>
    /// Clears both the per-card collapse set and the subfolder collapse set, then rebuilds.
    /// </summary>
    public void ExpandAll() {
        _collapsed.Clear();
        _collapsedSubfolders.Clear();
        RebuildLayout();
    }

    /// <summary>
    /// Any drag is ended first because the positions it was moving are discarded by
    /// ClearFolderPositions.
    /// </summary>
    internal void ResetFolderPositions() {
        EndCardInteraction(allowToggle: false);
        _layout.ClearFolderPositions();
        _raisedFolderPath = "";
        RebuildLayout();
    }

    /// <summary>
    /// Marks every folder, plus the root path, as collapsed. The selection is cleared before the
    /// rebuild so no selected path points at a row inside a collapsed card.
    /// </summary>
    public void CollapseAll() {
        if (_snapshot == null) return;
        foreach (var folder in _snapshot.Folders)
            _collapsed.Add(folder.Path);
        if (!string.IsNullOrEmpty(_snapshot.RootPath))
            _collapsed.Add(_snapshot.RootPath);
        ClearSelection();
        RebuildLayout();
    }

    /// <summary>
    /// Returns early when the value is unchanged. Otherwise it clears the selection and rebuilds
    /// with the new flag.
    /// </summary>
    public void SetUnlinkedOnly(bool value) {
        if (_unlinkedOnly == value) return;
        _unlinkedOnly = value;
        ClearSelection();
        RebuildLayout();
    }

    /// <summary>
    /// Goes through ApplyVisibilityFilter, so the context target, selection pruning and
    /// VisibilityFilterChanged all follow, as for other filter changes.
    /// </summary>
    internal void SetSolidWorksOnly(bool value) {
        if (_visibilityFilter.IsSolidWorksOnly == value) return;
        _visibilityFilter.IsSolidWorksOnly = value;
        ApplyVisibilityFilter();
    }

    /// <summary>
    /// Replaces the whole set; null leaves it empty. Only a repaint is needed because cut marks do
    /// not affect layout.
    /// </summary>
    public void SetCutPaths(IEnumerable<string> paths) {
        _cutPaths.Clear();
        if (paths != null) _cutPaths.UnionWith(paths);
        InvalidateVisual();
    }

    /// <summary>
    /// Lets a host repaint after file read states change within the same snapshot, and start or
    /// stop the spinner to match.
    /// </summary>
    internal void RefreshReadingState() {
        UpdateReadingAnimation();
        InvalidateVisual();
    }

    /// <summary>
    /// Every layout change ends here, in this order. Build the layout, re-evaluate the spinner
    /// against the new rows, invalidate measure because the graph size may have changed, repaint,
    /// then raise LayoutChanged.
    /// </summary>
    private void RebuildLayout() {
        _layout.Build(_snapshot, _collapsed, _unlinkedOnly, _visibilityFilter, _collapsedSubfolders);
        UpdateReadingAnimation();
        InvalidateMeasure();
        InvalidateVisual();
        LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// With no interaction, the layout size is reported directly. During a drag the returned size
    /// only grows, to the maximum of each dimension seen so far. For example, a layout of 1200x800
    /// that becomes 1100x900 while a card moves reports 1200x900. EndCardInteraction resets the
    /// minimum and invalidates measure to restore the true size.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize) {
        if (_interactionCard == null) return _layout.Size;
        _interactionMinimumSize = new Size(
            Math.Max(_layout.Size.Width, _interactionMinimumSize.Width),
            Math.Max(_layout.Size.Height, _interactionMinimumSize.Height));
        return _interactionMinimumSize;
    }

    private void OnCanvasLoaded(object sender, RoutedEventArgs e) {
        UpdateReadingAnimation();
    }

    /// <summary>
    /// Ends any drag and stops the timer so no ticks arrive for a detached element.
    /// </summary>
    private void OnCanvasUnloaded(object sender, RoutedEventArgs e) {
        EndCardInteraction(allowToggle: false);
        _readingTimer.Stop();
    }

    private void OnCanvasVisibilityChanged(object sender,
        DependencyPropertyChangedEventArgs e) {
        // A drag cannot continue on a hidden element, so it is cancelled without toggling.
        if (!IsVisible) EndCardInteraction(allowToggle: false);
        UpdateReadingAnimation();
    }

    /// <summary>
    /// The timer runs only while the element is visible and loaded, the snapshot is scanning, and
    /// at least one reading row lies in the render viewport. Rows being read off-screen therefore
    /// cause no repaints.
    /// </summary>
    private void UpdateReadingAnimation() {
        bool hasActiveFile = _layout.Cards.SelectMany(card => card.Rows)
            .Any(row => IsFileReading(row.File) && IsInRenderViewport(row.Bounds));
        if (IsVisible && IsLoaded && _snapshot != null
                && _snapshot.IsScanning && hasActiveFile) {
            if (!_readingTimer.IsEnabled) _readingTimer.Start();
        } else _readingTimer.Stop();
    }

    /// <summary>
    /// The state is re-checked first so a tick after the scan ends just stops the timer. At 18
    /// degrees per 60 ms tick, the spinner completes a turn in 20 ticks, or 1.2 seconds.
    /// </summary>
    private void AdvanceReadingSpinner(object sender, EventArgs e) {
        UpdateReadingAnimation();
        if (!_readingTimer.IsEnabled) return;
        _spinnerAngle = (_spinnerAngle + 18d) % 360d;
        InvalidateVisual();
    }

    /// <summary>
    /// Counts as reading only a file whose references are not yet read, that has no error text, and
    /// whose ReadState is Reading. IsFileQueued applies the same test for Queued.
    /// </summary>
    private static bool IsFileReading(FileGraphFile file) {
        return !file.ReferencesRead && string.IsNullOrEmpty(file.ReferenceError)
            && file.ReadState == FileGraphReadState.Reading;
    }

    private static bool IsFileQueued(FileGraphFile file) {
        return !file.ReferencesRead && string.IsNullOrEmpty(file.ReferenceError)
            && file.ReadState == FileGraphReadState.Queued;
    }

    /// <summary>
    /// Draws a ring of radius 8 centred 10 right and 11 down from origin. A queued file gets a
    /// centre dot and returns. A reading file gets an arc from the top of the ring clockwise to its
    /// left side, which is three quarters of a turn, rotated about the centre by _spinnerAngle. The
    /// PushTransform and Pop must stay paired.
    /// </summary>
    private void DrawReadingIndicator(
        DrawingContext drawing, Point origin, bool isReading) {
        var center = new Point(origin.X + 10d, origin.Y + 11d);
        drawing.DrawEllipse(null, new Pen(
            CreateBrush(isReading ? "#DBEAFE" : "#CBD5E1"), 1.6),
            center, 8d, 8d);
        if (!isReading) {
            drawing.DrawEllipse(CreateBrush("#CBD5E1"), null, center, 1.6, 1.6);
            return;
        }
        var arc = new StreamGeometry();
        using (var geometry = arc.Open()) {
            geometry.BeginFigure(
                new Point(center.X, center.Y - 8d), false, false);
            geometry.ArcTo(new Point(center.X - 8d, center.Y),
                new Size(8d, 8d), 0, true,
                SweepDirection.Clockwise, true, false);
        }
        var pen = new Pen(PrimaryBrush, 2.2) {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        drawing.PushTransform(new RotateTransform(
            _spinnerAngle, center.X, center.Y));
        drawing.DrawGeometry(null, pen, arc);
        drawing.Pop();
    }

    /// <summary>
    /// The viewport is captured first because every culling check and UpdateReadingAnimation read
    /// it. Background, guides, folder connections and links are drawn before the cards so the cards
    /// paint over the lines. The external island comes before the cards, and the raised card comes
    /// last.
    /// </summary>
    protected override void OnRender(DrawingContext drawing) {
        base.OnRender(drawing);
        _renderViewport = GetRenderViewport();
        UpdateReadingAnimation();
        drawing.DrawRectangle(BackgroundBrush, null, new Rect(RenderSize));
        DrawColumnGuides(drawing);
        if (_snapshot == null) {
            DrawEmptyState(drawing, FileExplorerText.Get("CanvasInitialStatus",
                "Choose a folder to explore its file relationships."));
            return;
        }
        DrawFolderConnections(drawing);
        DrawLinks(drawing);
        DrawExternalIsland(drawing);
        foreach (var card in GetCardsInDrawingOrder())
            DrawFolderCard(drawing, card);
        // An empty layout gets a message that depends on the unlinked-only filter.
        if (_layout.Cards.Count == 0) {
            DrawEmptyState(drawing, _unlinkedOnly
                ? FileExplorerText.Get("NoUnlinkedFiles",
                    "No files without links were found.")
                : FileExplorerText.Get("NoReadableFolders",
                    "No readable folders were found."));
        }
    }

    /// <summary>
    /// Walks up the visual tree to the nearest ScrollContentPresenter and maps its corners into
    /// this element's coordinates, which accounts for scroll offset and any LayoutTransform. The
    /// result is widened by 16 on each side. For example, an unscaled 800x600 presenter whose
    /// corner maps to (300,200) gives (284,184) with size 832x632.
    /// </summary>
    private Rect GetRenderViewport() {
        for (DependencyObject parent = VisualTreeHelper.GetParent(this);
                parent != null;
                parent = VisualTreeHelper.GetParent(parent)) {
            if (!(parent is ScrollContentPresenter presenter)) continue;
            var viewport = new Rect(
                presenter.TranslatePoint(new Point(), this),
                presenter.TranslatePoint(
                    new Point(presenter.ActualWidth, presenter.ActualHeight),
                    this));
            viewport.Inflate(16, 16);
            return viewport;
        }
        return Rect.Empty;
    }

    private bool IsInRenderViewport(Rect bounds) {
        return _renderViewport.IsEmpty || _renderViewport.IntersectsWith(bounds);
    }

    /// <summary>
    /// Column labels derive from each card's actual Depth — not from a count of
    /// filtered folders. Filtering visible content must not rename a folder's
    /// place in the navigation hierarchy.
    /// </summary>
    private void DrawColumnGuides(DrawingContext drawing) {
        // Cards are grouped by depth so one label is drawn per column. A label is skipped when its
        // 24-high strip starting at y = 20 lies outside the viewport.
        foreach (var group in _layout.Cards.GroupBy(card => card.Folder.Depth)) {
            var columnLeft = _layout.GetColumnLeft(group.Key);
            if (!IsInRenderViewport(new Rect(
                columnLeft, 20d, _layout.GetColumnWidth(group.Key), 24d)))
                continue;
            string label = group.Key == 0
                ? FileExplorerText.Get("SelectedFolderHeading", "SELECTED FOLDER")
                : FileExplorerText.Format("FolderLevelFormat", "FOLDER LEVEL {0}", group.Key);
            DrawText(drawing, label,
                new Point(columnLeft + 2, 24), _layout.GetColumnWidth(group.Key),
                10.0, SecondaryBrush, FontWeights.SemiBold);
        }
    }

    /// <summary>
    /// The centre's x is capped at 560, so the illustration stays near the left on wide canvases.
    /// The title and message are centred across 460- and 580-wide boxes around that point.
    /// </summary>
    private void DrawEmptyState(DrawingContext drawing, string message) {
        var center = new Point(Math.Min(560d, RenderSize.Width / 2), 240d);
        drawing.DrawEllipse(CreateBrush("#EAF1FF"), null, center, 46d, 46d);
        DrawFolderIcon(drawing, new Point(center.X - 16, center.Y - 12), PrimaryBrush, 1.5);
        DrawText(drawing, FileExplorerText.Get("CanvasEmptyTitle",
            "A clearer view of your project"), new Point(center.X - 230, center.Y + 68), 460,
            21, MainTextBrush, FontWeights.SemiBold, TextAlignment.Center);
        DrawText(drawing, message, new Point(center.X - 290, center.Y + 104), 580,
            13, SecondaryBrush, FontWeights.Normal, TextAlignment.Center);
    }

    /// <summary>
    /// Lines run from the right edge of the parent's header to the left edge of the child's header,
    /// 16 below each header's top. A card with no parent path, or whose parent has no card in the
    /// layout, gets no line.
    /// </summary>
    private void DrawFolderConnections(DrawingContext drawing) {
        var byPath = _layout.Cards.ToDictionary(
            card => card.Folder.Path, card => card,
            StringComparer.OrdinalIgnoreCase);
        var pen = new Pen(CreateBrush("#CBD5E1"), 1) { DashStyle = DashStyles.Dot };
        foreach (var card in _layout.Cards) {
            if (string.IsNullOrEmpty(card.Folder.ParentPath)
                || !byPath.TryGetValue(card.Folder.ParentPath, out var parent)) {
                continue;
            }
            var start = new Point(parent.Header.Right,
                parent.Header.Top + 16);
            var end = new Point(card.Header.Left,
                card.Header.Top + 16);
            var geometry = CreateCurve(start, end, false, out _);
            if (IsInRenderViewport(geometry.Bounds))
                drawing.DrawGeometry(null, pen, geometry);
        }
    }

    /// <summary>
    /// Links are hidden entirely in unlinked-only mode. Ordering by IsSelected draws unselected
    /// bundles first, so selected ones sit on top. When source and target share a column (left
    /// edges within 1 unit), the curve ends on the target's right edge and bulges to the right.
    /// Otherwise it ends on the target's left edge.
    /// </summary>
    private void DrawLinks(DrawingContext drawing) {
        if (_unlinkedOnly) return;
        var linksBetween = GetVisibleLinks();
        foreach (var bundle in linksBetween.Values.OrderBy(link => link.IsSelected)) {
            var start = new Point(bundle.Source.Right,
                bundle.Source.Top + bundle.Source.Height / 2);
            bool sameColumn = Math.Abs(bundle.Source.Left - bundle.Target.Left) < 1.0d;
            var end = new Point(sameColumn ? bundle.Target.Right : bundle.Target.Left,
                bundle.Target.Top + bundle.Target.Height / 2);
            var geometry = CreateCurve(start, end, sameColumn, out var center);
            if (!IsInRenderViewport(geometry.Bounds)) continue;
            // Colour precedence is missing, then unscanned, then external, then the primary brush.
            // Any of the first three also makes the line dashed.
            var brush = bundle.IsMissing ? ErrorBrush
                : bundle.IsUnscanned ? WarningBrush
                : bundle.IsExternal ? CreateBrush("#7C83A5") : PrimaryBrush;
            // Selected bundles are nearly opaque. With nothing selected, every bundle is drawn at
            // 0.38; with a selection, unrelated bundles fade to 0.10.
            drawing.PushOpacity(bundle.IsSelected ? .95
                : _selected.Count == 0 ? .38 : .10);
            var pen = new Pen(brush, bundle.IsSelected ? 2.3 : 1.35);
            if (bundle.IsExternal || bundle.IsUnscanned || bundle.IsMissing)
                pen.DashStyle = DashStyles.Dash;
            drawing.DrawGeometry(null, pen, geometry);
            // The forward arrow sits at the end and points toward the target, or left in the
            // same-column case. Reverse links add an arrow at the start pointing left. The
            // matching Pop closes the opacity pushed above.
            if (bundle.ForwardCount > 0)
                DrawArrow(drawing, end, sameColumn ? -1 : 1, brush);
            if (bundle.ReverseCount > 0)
                DrawArrow(drawing, start, -1, brush);
            if (bundle.Count > 1) DrawLinkCount(drawing, bundle.Count, center, brush);
            drawing.Pop();
        }
    }

    /// <summary>
    /// Merges links into one bundle per pair of endpoint rectangles. Each pair is ordered so the
    /// left, or upper in the same column, rectangle is the source, and links running the other way
    /// count as ReverseCount. For example, A at x = 100 linking to B at x = 400 adds a forward
    /// count, and B linking to A adds a reverse count in the same bundle. Links with an endpoint
    /// missing from the layout, or with both ends on the same rectangle, are skipped.
    /// </summary>
    private Dictionary<string, FileGraphVisibleLink> GetVisibleLinks() {
        var result = new Dictionary<string, FileGraphVisibleLink>(StringComparer.Ordinal);
        // External-list entries that are neither external nor missing are files inside the
        // selected folder that were not scanned. Links to them are flagged as unscanned.
        var unscanned = new HashSet<string>(
            _layout.ExternalFiles.Where(file => !file.IsExternal && !file.IsMissing)
                .Select(file => file.Path), StringComparer.OrdinalIgnoreCase);
        foreach (var link in _snapshot.Links) {
            if (!_layout.Endpoints.TryGetValue(link.SourcePath, out var source)
                || !_layout.Endpoints.TryGetValue(link.TargetPath, out var target)
                || source == target) continue;
            bool reversed = source.Left > target.Left
                || (source.Left == target.Left && source.Top > target.Top);
            if (reversed) (source, target) = (target, source);
            string key = GetEndpointKey(source) + ">" + GetEndpointKey(target);
            if (!result.TryGetValue(key, out var bundle)) {
                bundle = new FileGraphVisibleLink { Source = source, Target = target };
                result.Add(key, bundle);
            }
            if (reversed) bundle.ReverseCount++;
            else bundle.ForwardCount++;
            bundle.IsExternal |= link.IsExternal;
            bundle.IsMissing |= link.IsMissing;
            bundle.IsUnscanned |= unscanned.Contains(link.TargetPath);
            // A bundle is highlighted when either end of any of its links is selected.
            bundle.IsSelected |= _selected.Contains(link.SourcePath)
                || _selected.Contains(link.TargetPath);
        }
        return result;
    }

    /// <summary>
    /// The key uses only the top-left corner, in invariant culture so decimal separators do not
    /// vary. Two rectangles with the same corner share a key.
    /// </summary>
    private static string GetEndpointKey(Rect bounds) {
        return bounds.X.ToString(CultureInfo.InvariantCulture) + ","
            + bounds.Y.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Builds a cubic Bezier with horizontal tangents. The controls are offset by max(42, 0.48 *
    /// |dx|). For example, start (100,50) and end (400,150) give a distance of 144, controls at
    /// (244,50) and (256,150), and a midpoint of (250,100), which is the curve at t = 0.5, (P0 +
    /// 3P1 + 3P2 + P3) / 8. For same-column links, both controls move right by min(76, 30 + 0.18 *
    /// |dy|), so dy = 100 gives a bulge of 48. The geometry is frozen before it is returned.
    /// </summary>
    private static Geometry CreateCurve(Point start, Point end, bool sameCard,
        out Point center) {
        double distance = Math.Max(42, Math.Abs(end.X - start.X) * .48);
        var firstControl = new Point(start.X + (end.X >= start.X ? distance : -distance), start.Y);
        var secondControl = new Point(end.X - (end.X >= start.X ? distance : -distance), end.Y);
        if (sameCard) {
            double bulge = Math.Min(76, 30 + Math.Abs(end.Y - start.Y) * .18);
            firstControl = new Point(start.X + bulge, start.Y);
            secondControl = new Point(end.X + bulge, end.Y);
        }
        center = new Point(
            (start.X + 3 * firstControl.X + 3 * secondControl.X + end.X) / 8,
            (start.Y + 3 * firstControl.Y + 3 * secondControl.Y + end.Y) / 8);
        var geometry = new StreamGeometry();
        using (var context = geometry.Open()) {
            context.BeginFigure(start, false, false);
            context.BezierTo(firstControl, secondControl, end, true, false);
        }
        geometry.Freeze();
        return geometry;
    }

    /// <summary>
    /// A filled triangle with its tip at end and its base 7 units back. A direction of 1 points
    /// right, -1 points left.
    /// </summary>
    private static void DrawArrow(DrawingContext drawing, Point end, int direction, Brush brush) {
        var arrow = new StreamGeometry();
        using (var context = arrow.Open()) {
            context.BeginFigure(end, true, true);
            context.LineTo(new Point(end.X - direction * 7, end.Y - 3.5), true, false);
            context.LineTo(new Point(end.X - direction * 7, end.Y + 3.5), true, false);
        }
        drawing.DrawGeometry(brush, null, arrow);
    }

    /// <summary>
    /// A 24x18 pill centred on the curve midpoint from CreateCurve, showing how many links the
    /// bundle merged.
    /// </summary>
    private void DrawLinkCount(DrawingContext drawing, int count, Point center, Brush brush) {
        var pill = new Rect(center.X - 12, center.Y - 9, 24, 18);
        drawing.DrawRoundedRectangle(Brushes.White, new Pen(brush, 1), pill, 8, 8);
        DrawText(drawing, count.ToString(CultureInfo.InvariantCulture),
            new Point(pill.X, pill.Y + 1), pill.Width, 10, brush, FontWeights.SemiBold,
            TextAlignment.Center);
    }

    /// <summary>
    /// The card is skipped only when both its body and its subfolder toggle are off-screen, because
    /// the toggle may lie outside the card bounds. The shadow is the card shape shifted down by 3.
    /// The header fill reaches 7 below the header when collapsed and stops 3 short when expanded.
    /// Rows are culled one by one, even when the header is culled.
    /// </summary>
    private void DrawFolderCard(DrawingContext drawing, FileGraphCard card) {
        if (!IsInRenderViewport(card.Bounds)
            && !IsInRenderViewport(GetSubfolderToggleBounds(card))) return;
        var shadow = card.Bounds;
        shadow.Offset(0, 3);
        drawing.DrawRoundedRectangle(CreateBrush("#0C183D59"), null, shadow, 12, 12);
        drawing.DrawRoundedRectangle(Brushes.White, new Pen(BorderBrush, 1), card.Bounds, 12, 12);
        var headerFill = new Rect(card.Header.X + 1, card.Header.Y + 1,
            card.Header.Width - 2, card.IsCollapsed ? card.Header.Height + 7 : card.Header.Height - 3);
        drawing.DrawRoundedRectangle(CreateBrush("#EFF5FF"), null, headerFill, 11, 11);
        if (IsInRenderViewport(card.Header)) DrawFolderHeader(drawing, card);
        foreach (var row in card.Rows) DrawFileRow(drawing, row);
        if (!card.IsCollapsed && card.Rows.Count == 0) {
            DrawText(drawing, FileExplorerText.Get("NoMatchingFiles",
                "No matching files in this folder"), new Point(card.Bounds.X + 18,
                card.Header.Bottom + 14), card.Bounds.Width - 36, 11, SecondaryBrush,
                FontWeights.Normal);
        }
        DrawSubfolderToggle(drawing, card);
    }

    /// <summary>
    /// The name is the last path segment after trimming a trailing separator. A path with no such
    /// segment, like a drive root, shows in full. The badge joins parts with slashes, for example
    /// "Files: 12  /  Folders: 3  /  Without links: 2". The collapsed-subfolder count replaces the
    /// folder count when it is non-zero, and the warning colour is used when any file lacks links.
    /// </summary>
    private void DrawFolderHeader(DrawingContext drawing, FileGraphCard card) {
        var bounds = card.Header;
        DrawChevron(drawing, new Point(bounds.Left + 16, bounds.Top + 24), card.IsCollapsed);
        DrawFolderIcon(drawing, new Point(bounds.Left + 32, bounds.Top + 18), PrimaryBrush, 1);
        string name = Path.GetFileName(card.Folder.Path.TrimEnd(Path.DirectorySeparatorChar));
        if (string.IsNullOrEmpty(name)) name = card.Folder.Path;
        DrawText(drawing, name, new Point(bounds.Left + 60, bounds.Top + 12),
            bounds.Width - 77, 13, MainTextBrush, FontWeights.SemiBold);
        string badge = FileExplorerText.Format("FilesCountFormat",
            "Files: {0}", card.TotalFiles);
        if (card.CollapsedSubfolderCount > 0) {
            badge += "  /  " + FileExplorerText.Format("CollapsedSubfoldersCountFormat",
                "Collapsed subfolders: {0}", card.CollapsedSubfolderCount);
        } else if (card.ChildFolders > 0) {
            badge += "  /  " + FileExplorerText.Format("FoldersCountFormat",
                "Folders: {0}", card.ChildFolders);
        }
        if (card.UnlinkedFiles > 0)
            badge += "  /  " + FileExplorerText.Format("UnlinkedCountFormat",
                "Without links: {0}", card.UnlinkedFiles);
        DrawText(drawing, badge, new Point(bounds.Left + 60, bounds.Top + 33),
            bounds.Width - 77, 10.5,
            card.UnlinkedFiles > 0 ? WarningBrush : SecondaryBrush, FontWeights.Normal);
    }

    /// <summary>
    /// Fill and border precedence is selected, then scan error, then no links, then plain. Rows
    /// marked for cut are drawn at 0.42 opacity with a dashed border, and the PushOpacity is closed
    /// by the Pop at the end. The name is vertically centred as a 36-unit two-line block, at least
    /// 5 from the top: a 56-high row gives 10, and a 40-high row gives 5.
    /// </summary>
    private void DrawFileRow(DrawingContext drawing, FileGraphRow row) {
        if (!IsInRenderViewport(row.Bounds)) return;
        bool selected = _selected.Contains(row.File.Path);
        bool hasScanError = !string.IsNullOrEmpty(row.File.ReferenceError)
            || (!row.File.ReferencesRead
                && row.File.ReadState == FileGraphReadState.Error);
        bool needsNoLinks = row.File.HasNoLinks;
        var fill = selected ? CreateBrush("#EAF2FF")
            : hasScanError ? CreateBrush("#FFF1F2")
            : needsNoLinks ? CreateBrush("#FFFBEB") : Brushes.White;
        var border = selected ? PrimaryBrush
            : hasScanError ? CreateBrush("#FECACA")
            : needsNoLinks ? CreateBrush("#FDE68A") : Brushes.Transparent;
        bool markedForCut = _cutPaths.Contains(row.File.Path);
        drawing.PushOpacity(markedForCut ? 0.42 : 1d);
        var borderPen = new Pen(border, selected ? 1.5 : 1);
        if (markedForCut) borderPen.DashStyle = DashStyles.Dash;
        drawing.DrawRoundedRectangle(fill, borderPen,
            row.Bounds, 7, 7);
        DrawFileReadState(drawing, row);
        var textBounds = _layout.GetRowTextBounds(row.Bounds);
        double nameY = row.Bounds.Top + Math.Max(5d, (row.Bounds.Height - 36d) / 2d);
        DrawText(drawing, Path.GetFileName(row.File.Path),
            new Point(textBounds.Left, nameY), textBounds.Width, 11.5, MainTextBrush,
            selected ? FontWeights.SemiBold : FontWeights.Normal);
        DrawText(drawing, GetFileStatus(row.File),
            new Point(textBounds.Left, nameY + 19), textBounds.Width, 9.5,
            hasScanError ? ErrorBrush
            : IsFileReading(row.File) ? PrimaryBrush
            : needsNoLinks ? WarningBrush : SecondaryBrush, FontWeights.Normal);
        DrawThumbnail(drawing, row.File.Path, row.Bounds);
        drawing.Pop();
    }

    /// <summary>
    /// Checks run in priority order. Error text comes first, then reading, then queued while
    /// scanning, then queued with no scan, then a failed read state, then an unread assembly or
    /// drawing. After those, files without links get a message that depends on whether the scan is
    /// running or complete. Any remaining file shows its incoming and outgoing counts.
    /// </summary>
    private string GetFileStatus(FileGraphFile file) {
        if (!string.IsNullOrEmpty(file.ReferenceError)) {
            return FileExplorerText.Get("ReferencesFailed",
                "References could not be read");
        }
        if (IsFileReading(file)) {
            return FileExplorerText.Get("ReadingReferences", "Reading references…");
        }
        if (IsFileQueued(file) && _snapshot.IsScanning) {
            return FileExplorerText.Get("WaitingToReadReferences",
                "Waiting to read references");
        }
        if (IsFileQueued(file)) {
            return FileExplorerText.Get("ReferencesNotAnalyzed",
                "References not analyzed");
        }
        if (!file.ReferencesRead
            && file.ReadState == FileGraphReadState.Error) {
            return FileExplorerText.Get("ReferencesFailed",
                "References could not be read");
        }
        if (!file.ReferencesRead && IsReferenceDocument(file)) {
            return FileExplorerText.Get("ReferencesPending",
                "References not analyzed");
        }
        if (file.HasNoLinks) {
            if (_snapshot.IsScanning) {
                return FileExplorerText.Get("NoKnownLinksScanning",
                    "No known links / scan in progress");
            }
            return _snapshot.IsComplete
                ? FileExplorerText.Get("NoLinksFound", "No links found in this scan.")
                : FileExplorerText.Get("NoKnownLinksIncomplete",
                    "No known links · Scan incomplete.");
        }
        return FileExplorerText.Format("ConnectionCountsFormat",
            "Incoming: {0} · Outgoing: {1}", file.IncomingCount, file.OutgoingCount);
    }

    /// <summary>
    /// The origin vertically centres the 23-high icon or indicator near the row's left edge. A file
    /// being read shows the spinner, a queued file during a scan shows the idle ring, and any other
    /// file shows its kind icon.
    /// </summary>
    private void DrawFileReadState(DrawingContext drawing, FileGraphRow row) {
        var origin = new Point(row.Bounds.X + 11, row.Bounds.Y + (row.Bounds.Height - 23) / 2);
        if (IsFileReading(row.File)) {
            DrawReadingIndicator(drawing, origin, true);
            return;
        }
        if (IsFileQueued(row.File) && _snapshot.IsScanning) {
            // Waiting is part of an active scan. It must not imply that a model
            // cannot be read or that the user must do something.
            DrawReadingIndicator(drawing, origin, false);
            return;
        }
        DrawFileIcon(drawing, row.File.Kind.ToString(), origin);
    }

    /// <summary>
    /// Compares the enum value's name as text. Only Assembly and Drawing count as documents that
    /// carry references.
    /// </summary>
    private static bool IsReferenceDocument(FileGraphFile file) {
        string kind = file.Kind.ToString();
        return kind == "Assembly" || kind == "Drawing";
    }

    /// <summary>
    /// Nothing is drawn when the layout has no external area. The small heading sits at y = 24, in
    /// line with the column labels from DrawColumnGuides. Each entry is culled separately and shows
    /// a "!" marker when missing, the wrapped full path, a status line below the path's measured
    /// height, and a thumbnail.
    /// </summary>
    private void DrawExternalIsland(DrawingContext drawing) {
        if (_layout.ExternalBounds.IsEmpty) return;
        var bounds = _layout.ExternalBounds;
        var pen = new Pen(CreateBrush("#BBC4D9"), 1) { DashStyle = DashStyles.Dash };
        drawing.DrawRoundedRectangle(CreateBrush("#F3F4FA"), pen, bounds, 12, 12);
        DrawText(drawing, FileExplorerText.Get("AdditionalReferencesHeading",
                "ADDITIONAL REFERENCES"), new Point(bounds.X + 2, 24), bounds.Width, 10,
            SecondaryBrush, FontWeights.SemiBold);
        DrawText(drawing, FileExplorerText.Get("ExternalReferencesHeading",
                "Outside / unresolved references"), new Point(bounds.X + 18, bounds.Y + 13),
            bounds.Width - 36, 13, MainTextBrush, FontWeights.SemiBold);
        DrawText(drawing, FileExplorerText.Format("ExternalFilesCountFormat",
                "Files outside the analyzed set: {0}",
                _layout.ExternalFiles.Count),
            new Point(bounds.X + 18, bounds.Y + 35), bounds.Width - 36, 10.5,
            SecondaryBrush, FontWeights.Normal);
        foreach (FileGraphExternal file in _layout.ExternalFiles) {
            if (!IsInRenderViewport(file.Bounds)) continue;
            drawing.DrawRoundedRectangle(Brushes.White, null, file.Bounds, 7, 7);
            var textBounds = _layout.GetRowTextBounds(file.Bounds);
            DrawText(drawing, file.IsMissing ? "!" : "↗",
                new Point(file.Bounds.X + 12, file.Bounds.Y + 8), 22, 18,
                file.IsMissing ? ErrorBrush : SecondaryBrush, FontWeights.SemiBold);
            DrawWrappedPath(drawing, file.Path, new Point(textBounds.Left,
                textBounds.Top), textBounds.Width);
            DrawText(drawing, GetAdditionalReferenceStatus(file),
                new Point(textBounds.Left,
                    file.Bounds.Y + file.PathTextHeight + 9), textBounds.Width,
                9.5, file.IsMissing ? ErrorBrush
                    : file.IsExternal ? SecondaryBrush : WarningBrush, FontWeights.Normal);
            DrawThumbnail(drawing, file.Path, file.Bounds);
        }
    }

    /// <summary>
    /// Distinguishes the three states a reference target can be in instead of
    /// presenting all of them as a single "External" word.
    /// </summary>
    private static string GetAdditionalReferenceStatus(FileGraphExternal file) {
        if (file.IsMissing) {
            return file.IsExternal
                ? FileExplorerText.Get("MissingExternalFile", "Missing external file")
                : FileExplorerText.Get("MissingInternalFile", "Missing in selected folder");
        }
        return file.IsExternal
            ? FileExplorerText.Get("OutsideFolder", "Outside the selected folder")
            : FileExplorerText.Get("NotScanned", "Not scanned in selected folder");
    }

    /// <summary>
    /// Two strokes meet at a corner 4 right and 4 down from origin. Expanded ends at (8,0), making
    /// a V that points down. Collapsed ends at (0,8), making a chevron that points right.
    /// </summary>
    private static void DrawChevron(DrawingContext drawing, Point origin, bool collapsed) {
        var corner = new Point(origin.X + 4, origin.Y + 4);
        var end = collapsed ? new Point(origin.X, origin.Y + 8) : new Point(origin.X + 8, origin.Y);
        var start = origin;
        var pen = new Pen(SecondaryBrush, 1.6) { StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round };
        drawing.DrawLine(pen, start, corner);
        drawing.DrawLine(pen, corner, end);
    }

    /// <summary>
    /// A tab and a body rectangle, both scaled by the factor, so the empty state can draw a larger
    /// icon than the headers.
    /// </summary>
    private static void DrawFolderIcon(DrawingContext drawing, Point origin, Brush brush, double scale) {
        var tab = new Rect(origin.X, origin.Y, 9 * scale, 6 * scale);
        var body = new Rect(origin.X, origin.Y + 4 * scale, 22 * scale, 15 * scale);
        drawing.DrawRoundedRectangle(CreateBrush("#DBEAFE"), new Pen(brush, 1.3), tab, 2, 2);
        drawing.DrawRoundedRectangle(CreateBrush("#DBEAFE"), new Pen(brush, 1.3), body, 3, 3);
    }

    /// <summary>
    /// Unknown kinds fall back to the secondary brush and the letter "F".
    /// </summary>
    private void DrawFileIcon(DrawingContext drawing, string kind, Point origin) {
        var brush = kind == "Assembly" ? PrimaryBrush
            : kind == "Drawing" ? CreateBrush("#7C3AED")
            : kind == "Part" ? CreateBrush("#0284C7") : SecondaryBrush;
        var sheet = new Rect(origin.X, origin.Y, 20, 23);
        drawing.DrawRoundedRectangle(CreateBrush("#F8FAFF"), new Pen(brush, 1.1), sheet, 3, 3);
        string label = kind == "Assembly" ? "A"
            : kind == "Drawing" ? "D" : kind == "Part" ? "P" : "F";
        DrawText(drawing, label, new Point(origin.X, origin.Y + 4), 20, 10, brush,
            FontWeights.Bold, TextAlignment.Center);
    }

    /// <summary>
    /// Draws a single line trimmed with an ellipsis. Null or empty text draws nothing. The width is
    /// kept at 1 or more so a box narrower than its padding still yields a positive MaxTextWidth.
    /// The current DPI's PixelsPerDip keeps glyphs sized correctly under display scaling.
    /// </summary>
    private void DrawText(DrawingContext drawing, string text, Point origin, double width,
        double size, Brush brush, FontWeight weight,
        TextAlignment alignment = TextAlignment.Left) {
        if (string.IsNullOrEmpty(text)) return;
        var formatted = new FormattedText(text,
            CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            new Typeface(new FontFamily("Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal),
            size, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip) {
            MaxTextWidth = Math.Max(1, width), MaxLineCount = 1,
            Trimming = TextTrimming.CharacterEllipsis, TextAlignment = alignment
        };
        drawing.DrawText(formatted, origin);
    }

    /// <summary>
    /// Unlike DrawText, there is no line limit and no trimming, so long paths wrap across as many
    /// lines as the width needs.
    /// </summary>
    private void DrawWrappedPath(DrawingContext drawing, string path, Point origin,
        double width) {
        var formatted = new FormattedText(path ?? "", CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight, new Typeface("Segoe UI"), 11.5, MainTextBrush,
            VisualTreeHelper.GetDpi(this).PixelsPerDip) {
            MaxTextWidth = Math.Max(1, width), Trimming = TextTrimming.None
        };
        drawing.DrawText(formatted, origin);
    }

    /// <summary>
    /// Parses a colour string and freezes the brush, making it immutable and cheaper to reuse,
    /// since many draw calls create brushes every frame.
    /// </summary>
    private static Brush CreateBrush(string color) {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Only left and right buttons are handled, and the handlers run in order so the first match
    /// wins. The header branch runs for right clicks, or when a left press could not start a card
    /// interaction. A click on empty space or on an external entry sets the context to that entry,
    /// or to nothing, and clears the file selection.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e) {
        base.OnMouseDown(e);
        if (e.ChangedButton != MouseButton.Left
            && e.ChangedButton != MouseButton.Right) return;
        if (HandleSubfolderToggle(e)) return;
        if (TryStartCardInteraction(e)) return;
        if (HandleThumbnailClick(e)) return;
        Focus();
        var point = e.GetPosition(this);
        var card = GetCardAt(point);
        if (card != null && card.Header.Contains(point)) {
            SetContextTarget(card.Folder.Path, true);
            if (e.ChangedButton == MouseButton.Right) ClearFileSelectionForContext();
            else e.Handled = true;
            return;
        }
        var row = GetRowAt(point);
        if (row == null) {
            var externalFile = card == null ? _layout.ExternalFiles
                .FirstOrDefault(file => file.Bounds.Contains(point)) : null;
            SetContextTarget(externalFile?.Path, false);
            ClearFileSelectionForContext();
            if (externalFile != null) RequestDocumentOpenOnDoubleClick(e);
            return;
        }
        SetContextTarget(row.File.Path, false);
        SetFileSelection(row.File.Path, e);
        RequestDocumentOpenOnDoubleClick(e);
    }

    /// <summary>
    /// A right click on an already selected row keeps a multi-selection for the context menu. A
    /// Ctrl+left click toggles the row. Any other click replaces the selection. For example, with
    /// {a,b} selected, Ctrl-clicking b leaves {a}, and a plain click on c gives {c}. Only left
    /// clicks are marked handled.
    /// </summary>
    private void SetFileSelection(string path, MouseButtonEventArgs e) {
        bool additive = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        if (e.ChangedButton == MouseButton.Right && _selected.Contains(path)) return;
        if (!additive || e.ChangedButton == MouseButton.Right) _selected.Clear();
        if (!_selected.Add(path) && additive)
            _selected.Remove(path);
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        InvalidateVisual();
        if (e.ChangedButton == MouseButton.Left) e.Handled = true;
    }

    private void ClearFileSelectionForContext() {
        _selected.Clear();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        InvalidateVisual();
    }

    /// <summary>
    /// Add returning false means the folder was already collapsed, so it is removed instead. This
    /// flips the state.
    /// </summary>
    private void ToggleFolder(string path) {
        if (!_collapsed.Add(path))
            _collapsed.Remove(path);
        RebuildLayout();
        if (RemoveHiddenSelection()) SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Visible paths are the file rows in the current layout; external entries never count. Returns
    /// true when at least one selected path was removed.
    /// </summary>
    private bool RemoveHiddenSelection() {
        var visiblePaths = new HashSet<string>(_layout.Cards.SelectMany(card => card.Rows)
            .Select(row => row.File.Path), StringComparer.OrdinalIgnoreCase);
        return _selected.RemoveWhere(selected => !visiblePaths.Contains(selected)) > 0;
    }

    /// <summary>
    /// Only rows of the topmost card under the point are considered.
    /// </summary>
    private FileGraphRow GetRowAt(Point point) {
        var card = GetCardAt(point);
        return card?.Rows.FirstOrDefault(row => row.Bounds.Contains(point));
    }

    private void ClearSelection() {
        if (_selected.Count == 0) return;
        _selected.Clear();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        InvalidateVisual();
    }

    /// <summary>
    /// Escape cancels a drag and clears the selection. Ctrl+A replaces the selection with every row
    /// in the layout and raises SelectionChanged even when nothing changed.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e) {
        base.OnKeyDown(e);
        if (e.Key == Key.Escape) {
            EndCardInteraction(allowToggle: false);
            ClearSelection();
            e.Handled = true;
        }
        if (e.Key != Key.A || (Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
        _selected.Clear();
        _selected.UnionWith(_layout.Cards.SelectMany(card => card.Rows)
            .Select(row => row.File.Path));
        SelectionChanged?.Invoke(this, EventArgs.Empty);
        InvalidateVisual();
        e.Handled = true;
    }

    /// <summary>
    /// While a card interaction is active, a move with the left button released ends it without
    /// toggling. Otherwise, hover checks run in order: subfolder toggle, resize edge, thumbnail,
    /// then the general hit test. The tooltip is reassigned only when the hovered path changes.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e) {
        base.OnMouseMove(e);
        var point = e.GetPosition(this);
        if (_interactionCard != null) {
            if (e.LeftButton == MouseButtonState.Pressed) UpdateCardInteraction(point);
            else EndCardInteraction(allowToggle: false);
            e.Handled = true;
            return;
        }
        if (UpdateSubfolderToggleHover(point)) return;
        if (UpdateCardResizeCursor(point)) return;
        if (UpdateThumbnailToolTip(point)) return;
        var row = GetRowAt(point);
        var card = GetCardAt(point);
        var externalFile = card == null ? _layout.ExternalFiles.FirstOrDefault(file => file.Bounds.Contains(point)) : null;
        string path = row?.File.Path ?? card?.Folder.Path ?? externalFile?.Path;
        Cursor = card != null || row != null || externalFile != null ? Cursors.Hand : Cursors.Arrow;
        if (FileGraphLayout.IsSamePath(path, _hoveredPath)) return;
        _hoveredPath = path;
        ToolTip = row != null ? GetFileToolTip(row.File)
            : externalFile != null ? externalFile.Path + Environment.NewLine + GetAdditionalReferenceStatus(externalFile)
            : path;
    }

    protected override void OnMouseLeave(MouseEventArgs e) {
        base.OnMouseLeave(e);
        _hoveredPath = null;
        _hoveredThumbnailPath = null;
        ToolTip = null;
    }

    /// <summary>
    /// The tooltip is the path and status. A file without links also gets a note about references
    /// from outside the folder, and any reference error text is appended.
    /// </summary>
    private string GetFileToolTip(FileGraphFile file) {
        string toolTip = file.Path + Environment.NewLine + GetFileStatus(file);
        if (file.HasNoLinks) {
            toolTip += Environment.NewLine + FileExplorerText.Get(
                "ExternalReferencesNotIncluded",
                "References from outside the selected folder are not included.");
        }
        if (!string.IsNullOrEmpty(file.ReferenceError))
            toolTip += Environment.NewLine + file.ReferenceError;
        return toolTip;
    }

    internal event EventHandler<FileGraphPreviewEventArgs> PreviewRequested;
    internal event EventHandler LayoutChanged;

    /// <summary>
    /// ItemHeight is compared before and after. A value that leaves the layout's height unchanged
    /// causes no rebuild.
    /// </summary>
    internal void SetRowHeight(double height) {
        double previous = _layout.ItemHeight;
        _layout.SetRowHeight(height);
        if (previous != _layout.ItemHeight) RebuildLayout();
    }

    /// <summary>
    /// The viewport is in graph coordinates. Returns the distinct paths of rows and external
    /// entries whose thumbnail box intersects it, or nothing for an empty viewport.
    /// </summary>
    internal IReadOnlyList<string> GetThumbnailPaths(Rect graphViewport) {
        if (graphViewport.IsEmpty) return Array.Empty<string>();
        var filePaths = _layout.Cards.SelectMany(card => card.Rows)
            .Where(row => _layout.GetThumbnailBounds(row.Bounds)
                .IntersectsWith(graphViewport)).Select(row => row.File.Path);
        var outsidePaths = _layout.ExternalFiles
            .Where(row => _layout.GetThumbnailBounds(row.Bounds)
                .IntersectsWith(graphViewport)).Select(row => row.Path);
        return filePaths.Concat(outsidePaths)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// True even when the stored image is null, meaning a lookup completed without a preview.
    /// </summary>
    internal bool HasThumbnail(string path) {
        return !string.IsNullOrEmpty(path) && _thumbnails.ContainsKey(path);
    }

    /// <summary>
    /// Eviction is first-in, first-out by first insertion. Replacing an existing path's image does
    /// not move it in the queue. With the 512 limit, the 513th distinct path evicts the oldest one.
    /// </summary>
    internal void SetThumbnail(string path, System.Windows.Media.Imaging.BitmapSource image) {
        if (string.IsNullOrEmpty(path)) return;
        if (!_thumbnails.ContainsKey(path)) _thumbnailOrder.Enqueue(path);
        _thumbnails[path] = image;
        while (_thumbnails.Count > ThumbnailCacheLimit)
            _thumbnails.Remove(_thumbnailOrder.Dequeue());
        InvalidateVisual();
    }

    internal void ClearThumbnails() {
        _thumbnails.Clear();
        _thumbnailOrder.Clear();
        _hoveredThumbnailPath = null;
        InvalidateVisual();
    }

    /// <summary>
    /// A missing entry draws the plain placeholder. A stored null draws it crossed out. A real
    /// image is fitted inside a 3-unit inset, keeping its aspect ratio, and centred. For example, a
    /// 60x40 box gives a 54x34 area, and a 200x100 image scales by 0.27 to 54x27, offset 3.5 from
    /// the top.
    /// </summary>
    private void DrawThumbnail(DrawingContext drawing, string path, Rect rowBounds) {
        var bounds = _layout.GetThumbnailBounds(rowBounds);
        drawing.DrawRoundedRectangle(Brushes.White, new Pen(BorderBrush, 1), bounds, 4, 4);
        bool hasRequest = _thumbnails.TryGetValue(path, out var image);
        if (image == null) {
            DrawThumbnailPlaceholder(drawing, bounds, hasRequest);
            return;
        }
        var imageBounds = bounds;
        imageBounds.Inflate(-3, -3);
        double scale = Math.Min(imageBounds.Width / Math.Max(1, image.PixelWidth),
            imageBounds.Height / Math.Max(1, image.PixelHeight));
        var size = new Size(image.PixelWidth * scale, image.PixelHeight * scale);
        var destination = new Rect(
            imageBounds.Left + (imageBounds.Width - size.Width) / 2,
            imageBounds.Top + (imageBounds.Height - size.Height) / 2,
            size.Width, size.Height);
        drawing.DrawImage(image, destination);
    }

    /// <summary>
    /// Draws a small picture icon inside the box. When unavailable is true, a diagonal line is
    /// drawn across it.
    /// </summary>
    private static void DrawThumbnailPlaceholder(DrawingContext drawing,
        Rect bounds, bool unavailable) {
        var picture = new Rect(bounds.Left + bounds.Width * .22,
            bounds.Top + bounds.Height * .27, bounds.Width * .56, bounds.Height * .46);
        var pen = new Pen(CreateBrush("#94A3B8"), 1);
        drawing.DrawRoundedRectangle(CreateBrush("#F8FAFC"), pen, picture, 2, 2);
        drawing.DrawEllipse(CreateBrush("#CBD5E1"), null,
            new Point(picture.Left + picture.Width * .74,
                picture.Top + picture.Height * .26), 2, 2);
        var mountain = new StreamGeometry();
        using (var geometry = mountain.Open()) {
            geometry.BeginFigure(new Point(picture.Left + 2, picture.Bottom - 2), true, true);
            geometry.LineTo(new Point(picture.Left + picture.Width * .40,
                picture.Top + picture.Height * .38), true, false);
            geometry.LineTo(new Point(picture.Right - 2, picture.Bottom - 2), true, false);
        }
        drawing.DrawGeometry(CreateBrush("#CBD5E1"), null, mountain);
        if (unavailable) {
            drawing.DrawLine(new Pen(CreateBrush("#94A3B8"), 1.4),
                new Point(picture.Left - 2, picture.Bottom + 2),
                new Point(picture.Right + 2, picture.Top - 2));
        }
    }

    /// <summary>
    /// A row's thumbnail is matched first. If any card covers the point, external entries are not
    /// checked, so cards take priority over the island beneath them.
    /// </summary>
    private string GetThumbnailPathAt(Point point) {
        var row = GetRowAt(point);
        if (row != null && _layout.GetThumbnailBounds(row.Bounds).Contains(point))
            return row.File.Path;
        if (GetCardAt(point) != null) return null;
        return _layout.ExternalFiles.FirstOrDefault(external =>
            _layout.GetThumbnailBounds(external.Bounds).Contains(point))?.Path;
    }

    /// <summary>
    /// A double-click on a thumbnail is consumed without a second preview request. A single click
    /// raises PreviewRequested through TryRequestThumbnailPreview.
    /// </summary>
    private bool HandleThumbnailClick(MouseButtonEventArgs e) {
        if (e.ChangedButton != MouseButton.Left) return false;
        var point = e.GetPosition(this);
        bool handled = e.ClickCount > 1
            ? GetThumbnailPathAt(point) != null
            : TryRequestThumbnailPreview(point);
        e.Handled = handled;
        return handled;
    }

    /// <summary>
    /// Sends the cached image if there is one. Otherwise the image is null, and the receiver must
    /// cope with that.
    /// </summary>
    private bool TryRequestThumbnailPreview(Point point) {
        string path = GetThumbnailPathAt(point);
        if (path == null) return false;
        _thumbnails.TryGetValue(path, out var image);
        PreviewRequested?.Invoke(this, new FileGraphPreviewEventArgs(path, image));
        return true;
    }

    /// <summary>
    /// The status line reads loading when nothing is cached and unavailable when a null is cached,
    /// and is omitted when an image exists.
    /// </summary>
    private bool UpdateThumbnailToolTip(Point point) {
        string path = GetThumbnailPathAt(point);
        if (path == null) { _hoveredThumbnailPath = null; return false; }
        Cursor = Cursors.Hand;
        if (FileGraphLayout.IsSamePath(path, _hoveredThumbnailPath)) return true;
        _hoveredThumbnailPath = path;
        _hoveredPath = null;
        string status = !HasThumbnail(path)
            ? FileExplorerText.Get("ThumbnailLoading", "Loading thumbnail…")
            : _thumbnails[path] == null
            ? FileExplorerText.Get("PreviewUnavailable", "Preview unavailable") : "";
        ToolTip = FileExplorerText.Get("PreviewHint", "Click to preview") + Environment.NewLine
            + path + (status.Length > 0 ? Environment.NewLine + status : "");
        return true;
    }

    internal bool HasContextSubfolders {
        get { return _contextItemIsFolder && HasSubfolders(_contextItemPath); }
    }

    internal bool AreContextSubfoldersCollapsed {
        get { return _collapsedSubfolders.Contains(_contextItemPath); }
    }

    /// <summary>
    /// Collapsing marks only the snapshot root. Expanding clears every entry, and returns early
    /// when there is nothing to clear.
    /// </summary>
    internal void SetAllSubfoldersCollapsed(bool collapsed) {
        if (collapsed) {
            SetSubfoldersCollapsed(_snapshot?.RootPath, true);
            return;
        }
        if (_collapsedSubfolders.Count == 0) return;
        _collapsedSubfolders.Clear();
        RebuildSubfolderLayout();
    }

    internal void SetContextSubfoldersCollapsed(bool collapsed) {
        if (HasContextSubfolders)
            SetSubfoldersCollapsed(_contextItemPath, collapsed);
    }

    /// <summary>
    /// Paths without child folders in the snapshot are ignored. The layout is rebuilt only when the
    /// set actually changed.
    /// </summary>
    internal void SetSubfoldersCollapsed(string path, bool collapsed) {
        if (!HasSubfolders(path)) return;
        bool changed = collapsed
            ? _collapsedSubfolders.Add(path)
            : _collapsedSubfolders.Remove(path);
        if (changed) RebuildSubfolderLayout();
    }

    /// <summary>
    /// A folder has subfolders when any snapshot folder names it as parent. This is a linear scan
    /// over the snapshot's folders.
    /// </summary>
    private bool HasSubfolders(string path) {
        return !string.IsNullOrEmpty(path) && _snapshot != null
            && _snapshot.Folders.Any(folder => FileGraphLayout.IsSamePath(
                folder.ParentPath, path));
    }

    /// <summary>
    /// The drag is ended first because the set of cards may change.
    /// </summary>
    private void RebuildSubfolderLayout() {
        EndCardInteraction(allowToggle: false);
        RebuildLayout();
        if (RemoveHiddenSelection())
            SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    private static Rect GetSubfolderToggleBounds(FileGraphCard card) {
        return FileGraphLayout.GetSubfolderToggleBounds(card);
    }

    /// <summary>
    /// Ends any drag before the layout setting changes, then rebuilds.
    /// </summary>
    internal void SetChildAlignment(FileGraphChildAlignment alignment) {
        EndCardInteraction(allowToggle: false);
        _layout.SetChildAlignment(alignment);
        RebuildLayout();
    }

    /// <summary>
    /// Walks the cards in drawing order. A later card whose body covers the point clears any
    /// earlier hit, so a toggle hidden beneath another card cannot be clicked. A card's own toggle
    /// still wins, because the reset happens before the toggle test.
    /// </summary>
    private FileGraphCard GetSubfolderToggleAt(Point point) {
        FileGraphCard hit = null;
        foreach (var card in GetCardsInDrawingOrder()) {
            if (card.Bounds.Contains(point)) hit = null;
            if (GetSubfolderToggleBounds(card).Contains(point)) hit = card;
        }
        return hit;
    }

    /// <summary>
    /// A left click toggles the subfolders. A right click only targets the folder and clears the
    /// file selection for a context menu. Both are marked handled.
    /// </summary>
    private bool HandleSubfolderToggle(MouseButtonEventArgs e) {
        if (e.ChangedButton == MouseButton.Left) {
            if (!TryToggleSubfolders(e.GetPosition(this))) return false;
        } else {
            var card = GetSubfolderToggleAt(e.GetPosition(this));
            if (card == null) return false;
            Focus();
            SetContextTarget(card.Folder.Path, true);
            ClearFileSelectionForContext();
        }
        e.Handled = true;
        return true;
    }

    private bool TryToggleSubfolders(Point point) {
        var card = GetSubfolderToggleAt(point);
        if (card == null) return false;
        Focus();
        SetContextTarget(card.Folder.Path, true);
        SetSubfoldersCollapsed(card.Folder.Path, !card.AreSubfoldersCollapsed);
        return true;
    }

    private bool UpdateSubfolderToggleHover(Point point) {
        var card = GetSubfolderToggleAt(point);
        if (card == null) return false;
        Cursor = Cursors.Hand;
        _hoveredPath = null;
        _hoveredThumbnailPath = null;
        ToolTip = card.AreSubfoldersCollapsed
            ? FileExplorerText.Get("ExpandSubfolders", "Expand subfolders")
            : FileExplorerText.Get("CollapseSubfolders", "Collapse subfolders");
        return true;
    }

    /// <summary>
    /// A minus sign, with a vertical stroke added to form a plus while subfolders are collapsed.
    /// </summary>
    private void DrawSubfolderToggle(DrawingContext drawing, FileGraphCard card) {
        var bounds = GetSubfolderToggleBounds(card);
        if (bounds.IsEmpty || !IsInRenderViewport(bounds)) return;
        var pen = new Pen(PrimaryBrush, 1.5);
        drawing.DrawRoundedRectangle(Brushes.White, pen, bounds, 4, 4);
        var center = new Point(bounds.Left + bounds.Width / 2,
            bounds.Top + bounds.Height / 2);
        drawing.DrawLine(pen, new Point(center.X - 4, center.Y),
            new Point(center.X + 4, center.Y));
        if (card.AreSubfoldersCollapsed) {
            drawing.DrawLine(pen, new Point(center.X, center.Y - 4),
                new Point(center.X, center.Y + 4));
        }
    }

    /// <summary>
    /// Keeps the layout's order but moves the raised card, if any, to the end so it paints on top.
    /// </summary>
    private IEnumerable<FileGraphCard> GetCardsInDrawingOrder() {
        FileGraphCard raised = null;
        foreach (var card in _layout.Cards) {
            if (FileGraphLayout.IsSamePath(card.Folder.Path, _raisedFolderPath))
                raised = card;
            else
                yield return card;
        }
        if (raised != null) yield return raised;
    }

    /// <summary>
    /// The last match in drawing order is the topmost card.
    /// </summary>
    private FileGraphCard GetCardAt(Point point) {
        return GetCardsInDrawingOrder().LastOrDefault(card => card.Bounds.Contains(point));
    }

    /// <summary>
    /// If the point is inside a card, only that card's own edge counts, so a covered card's edge
    /// cannot win. Otherwise any card whose right edge is within the tolerance just outside it
    /// matches, with the topmost taking priority.
    /// </summary>
    private FileGraphCard GetResizeCardAt(Point point) {
        var normalHit = GetCardAt(point);
        if (normalHit != null) {
            return IsResizeHandle(normalHit, point) ? normalHit : null;
        }
        return GetCardsInDrawingOrder()
            .LastOrDefault(card => IsResizeHandle(card, point));
    }

    /// <summary>
    /// The tolerance is converted from screen pixels to canvas units using the horizontal scale of
    /// LayoutTransform. At zoom 2 it becomes 2.5 units. The floor of 0.01 avoids dividing by zero.
    /// </summary>
    private bool IsResizeHandle(FileGraphCard card, Point point) {
        double scale = Math.Max(0.01, Math.Abs(LayoutTransform.Value.M11));
        double tolerance = ResizeHandleWidth / scale;
        return point.Y >= card.Bounds.Top && point.Y <= card.Bounds.Bottom
            && Math.Abs(point.X - card.Bounds.Right) <= tolerance;
    }

    private bool UpdateCardResizeCursor(Point point) {
        if (GetResizeCardAt(point) == null) return false;
        Cursor = Cursors.SizeWE;
        _hoveredPath = null;
        _hoveredThumbnailPath = null;
        ToolTip = null;
        return true;
    }

    /// <summary>
    /// Left button only. A resize edge takes precedence, and moving requires a press on the header.
    /// Only a first click can toggle the folder afterwards, so a double-click does not flip it
    /// twice.
    /// </summary>
    private bool TryStartCardInteraction(MouseButtonEventArgs e) {
        if (e.ChangedButton != MouseButton.Left) return false;
        var point = e.GetPosition(this);
        var resizeCard = GetResizeCardAt(point);
        var card = resizeCard ?? GetCardAt(point);
        if (card == null || (resizeCard == null && !card.Header.Contains(point))) {
            return false;
        }
        Focus();
        SetContextTarget(card.Folder.Path, true);
        bool started = StartCardInteraction(
            card, point, resizeCard != null, e.ClickCount == 1);
        e.Handled = started;
        return started;
    }

    /// <summary>
    /// Mouse capture is taken first. If it fails, no state changes. The card is raised, and the
    /// current cursor is saved for EndCardInteraction to restore.
    /// </summary>
    private bool StartCardInteraction(FileGraphCard card, Point point,
        bool resize, bool toggleOnClick) {
        var previousCursor = Cursor;
        if (!CaptureMouse()) return false;
        _interactionCard = card;
        _interactionStartPoint = point;
        _interactionMinimumSize = _layout.Size;
        _isCardResizing = resize;
        _hasCardMoved = false;
        _toggleFolderAfterInteraction = toggleOnClick;
        _raisedFolderPath = card.Folder.Path;
        _previousCardInteractionCursor = previousCursor;
        Cursor = resize ? Cursors.SizeWE : Cursors.Hand;
        _hoveredPath = null;
        _hoveredThumbnailPath = null;
        ToolTip = null;
        InvalidateVisual();
        return true;
    }

    /// <summary>
    /// The delta is measured from the press point, not the last move. Nothing happens until the
    /// drag threshold is crossed once, and after that every move counts. A resize sets the width of
    /// the card's depth column. A move sets a folder position from the card's bounds plus the
    /// delta.
    /// </summary>
    private void UpdateCardInteraction(Point point) {
        if (_interactionCard == null) return;
        var delta = point - _interactionStartPoint;
        if (!_hasCardMoved && !HasCrossedCardDragThreshold(delta)) return;
        _hasCardMoved = true;
        if (_isCardResizing) {
            _layout.SetColumnWidth(
                _interactionCard.Folder.Depth,
                _interactionCard.Bounds.Width + delta.X);
        } else {
            _layout.SetFolderPosition(
                _interactionCard.Folder.Path,
                _interactionCard.Bounds.TopLeft + delta);
        }
        Cursor = _isCardResizing ? Cursors.SizeWE : Cursors.SizeAll;
        RebuildLayout();
    }

    /// <summary>
    /// The delta is in canvas units, and transforming it by LayoutTransform gives screen distance
    /// for comparison with the system drag distances. At zoom 0.5, a canvas delta of 6 counts as 3.
    /// </summary>
    private bool HasCrossedCardDragThreshold(Vector delta) {
        var unscaledDelta = LayoutTransform.Value.Transform(delta);
        return Math.Abs(unscaledDelta.X)
                >= SystemParameters.MinimumHorizontalDragDistance
            || Math.Abs(unscaledDelta.Y)
                >= SystemParameters.MinimumVerticalDragDistance;
    }

    /// <summary>
    /// State is cleared before ReleaseMouseCapture. Releasing capture raises LostMouseCapture,
    /// which calls back here, and the null card makes that call return at once. InvalidateMeasure
    /// lets MeasureOverride fall back to the layout size. The toggle runs last, on a fully reset
    /// state.
    /// </summary>
    private void EndCardInteraction(bool allowToggle) {
        if (_interactionCard == null) return;
        string path = _interactionCard.Folder.Path;
        bool shouldToggle = allowToggle
            && !_isCardResizing
            && !_hasCardMoved
            && _toggleFolderAfterInteraction;
        _interactionCard = null;
        _hasCardMoved = false;
        _interactionMinimumSize = default(Size);
        if (IsMouseCaptured) ReleaseMouseCapture();
        Cursor = _previousCardInteractionCursor;
        InvalidateMeasure();
        if (shouldToggle) ToggleFolder(path);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e) {
        base.OnMouseUp(e);
        // Only a left release during an interaction matters. The final position is applied before
        // ending, and this is the only place a click can toggle the folder.
        if (e.ChangedButton != MouseButton.Left || _interactionCard == null) return;
        UpdateCardInteraction(e.GetPosition(this));
        EndCardInteraction(allowToggle: true);
        e.Handled = true;
    }

    protected override void OnLostMouseCapture(MouseEventArgs e) {
        base.OnLostMouseCapture(e);
        // Losing capture to something else cancels the interaction without toggling.
        if (!IsMouseCaptured) EndCardInteraction(allowToggle: false);
    }

    internal event EventHandler DocumentOpenRequested;

    /// <summary>
    /// The event carries no path. Handlers read ContextItemPath, which OnMouseDown sets just before
    /// calling this.
    /// </summary>
    private void RequestDocumentOpenOnDoubleClick(MouseButtonEventArgs e) {
        if (e.ChangedButton != MouseButton.Left || e.ClickCount != 2) return;
        DocumentOpenRequested?.Invoke(this, EventArgs.Empty);
    }
}
}
