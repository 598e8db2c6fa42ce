/*
 * Adds three features to the drawing table: an Excel-style fill handle, text search over the
 * table, and row selection from the «В конфигурации» column with context-menu row moves. A fill
 * drag starts on the FillHandle, captures the mouse and starts a timer. Each mouse move or timer
 * tick re-targets the row under the pointer, scrolls the table and redraws the preview frame. On
 * release, a DrawingSeriesFillRequest goes to DrawingTableSeriesFillService and the filled block
 * is reselected. The fill handlers share _fillColumns, _fillFirstRow, _fillLastRow,
 * _fillTargetRow, _isFillDragging and _fillScrollTimer. Search stores its result in the
 * SearchResult dependency property, which drives a highlight trigger on the cell style.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Data;
using IDrawingsTableView = ralroto.Services.Drawings.IDrawingsTableView;
using ILocalizableWindow = ralroto.Services.Localization.ILocalizableWindow;
using TreeColumn = ralroto.Forms.Common.TreeColumn;
using TableSearchResult = ralroto.Services.Tables.TableSearchResult<ralroto.Forms.Drawings.DrawingSearchCell>;
using VisualTreeSearch = ralroto.Forms.Common.VisualTreeSearch;

namespace ralroto.Forms.Drawings
{
    #region Сценарии и использование

    /// <summary>
    /// Конструкция для процесса обработки листовых чертежей
    /// </summary>
    public partial class DrawingProcessingWindow :
        UserControl,
        ILocalizableWindow,
        IDrawingsTableView,
        IDisposable
    {
        #region Вспомогательные функции таблицы

        /// <summary>
        /// Returns the selected columns only when the selection is a full rectangle. For example, 3
        /// distinct rows and 2 distinct columns must make exactly 6 selected cells, so a ragged
        /// 5-cell selection gives null. Rows are ordered by item index and columns by DisplayIndex.
        /// On every null return both out values stay -1.
        /// </summary>
        private List<DataGridColumn> GetSelectionBlock(out int firstRow, out int lastRow)
        {
            firstRow = -1;
            lastRow = -1;
            var selectedCells = DrawingTable.SelectedCells;
            if (selectedCells.Count == 0) return null;

            var rows = selectedCells.Select(cell => cell.Item)
                .Distinct().Select(item => DrawingTable.Items.IndexOf(item))
                .OrderBy(row => row).ToList();
            var columns = selectedCells.Select(cell => cell.Column)
                .Distinct().OrderBy(column => column.DisplayIndex).ToList();
            // A selected item missing from Items gets index -1, which sorts first, so checking
            // rows[0] is enough. The long cast keeps the rows-times-columns product from
            // overflowing int.
            if (rows[0] < 0 || (long)rows.Count * columns.Count != selectedCells.Count)
                return null;
            // Hidden rows and collapsed columns inside the span do not break the run.
            if (!IsContinuousRowRun(rows) || !IsContinuousColumnRun(columns)) return null;
            // The block may include fixed columns, but it needs at least one property column.
            // CreateFillRequest drops the fixed ones later.
            if (!columns.Any(IsFillableColumn)) return null;

            firstRow = rows[0];
            lastRow = rows[rows.Count - 1];
            return columns;
        }

        /// <summary>
        /// Counts the non-hidden rows from the first to the last selected index and compares that
        /// count with the number of selected rows. For rows 2, 3 and 5 with row 4 hidden, the count
        /// is 3 == 3, so the run is continuous. If row 4 is visible, the count is 4 and the check
        /// fails.
        /// </summary>
        private bool IsContinuousRowRun(List<int> rows)
        {
            var visibleRows = 0;
            for (var rowIndex = rows[0]; rowIndex <= rows[rows.Count - 1]; rowIndex++)
            {
                if (!IsHiddenRow(rowIndex)) visibleRows++;
            }
            return visibleRows == rows.Count;
        }

        /// <summary>
        /// Same test for columns: every Visible column whose DisplayIndex lies between the first
        /// and last selected column must be selected.
        /// </summary>
        private bool IsContinuousColumnRun(List<DataGridColumn> columns)
        {
            var first = columns[0].DisplayIndex;
            var last = columns[columns.Count - 1].DisplayIndex;
            return DrawingTable.Columns.Count(column =>
                column.Visibility == Visibility.Visible &&
                column.DisplayIndex >= first && column.DisplayIndex <= last) == columns.Count;
        }

        private bool IsFillableColumn(DataGridColumn column)
        {
            return GetPropertyColumnName(column) != null;
        }

        /// <summary>
        /// _propertyColumnControls and _propertyColumns are parallel lists, so the same index gives
        /// the property name for a column control. Fixed columns return null.
        /// </summary>
        private string GetPropertyColumnName(DataGridColumn column)
        {
            var columnIndex = _propertyColumnControls.IndexOf(column);
            if (columnIndex >= 0) return _propertyColumns[columnIndex];
            return null;
        }

        /// <summary>
        /// Gives the outer bottom-right corner of the block's last cell in FillHandleLayer
        /// coordinates. Returns null when that cell is not realized or its corner is covered. The
        /// coverage test hit-tests a point 2 pixels inside the corner and checks that the hit
        /// belongs to the same cell.
        /// </summary>
        private Point? GetFillHandleCorner()
        {
            var cell = GetCellContainer(_fillLastRow,
                _fillColumns[_fillColumns.Count - 1]);
            if (cell == null) return null;
            var corner = new Point(cell.ActualWidth - 2, cell.ActualHeight - 2);
            var hitElement = DrawingTable.InputHitTest(
                cell.TranslatePoint(corner, DrawingTable)) as DependencyObject;
            // A hit in another cell, or in an element outside any cell, means the corner is
            // clipped or scrolled under something else.
            if (VisualTreeSearch.FindAncestor<DataGridCell>(hitElement) != cell)
                return null;
            return cell.TranslatePoint(new Point(cell.ActualWidth, cell.ActualHeight),
                FillHandleLayer);
        }

        /// <summary>
        /// Returns null for an index outside Items, a row without a generated container (for
        /// example a virtualized one), or a row that is not visible. Otherwise it walks up from the
        /// column's content to its DataGridCell.
        /// </summary>
        private DataGridCell GetCellContainer(int rowIndex, DataGridColumn column)
        {
            if (rowIndex < 0 || rowIndex >= DrawingTable.Items.Count) return null;
            if (!(DrawingTable.ItemContainerGenerator.ContainerFromIndex(rowIndex)
                is DataGridRow rowContainer) || !rowContainer.IsVisible) return null;
            var cellContent = column.GetCellContent(rowContainer);
            return VisualTreeSearch.FindAncestor<DataGridCell>(cellContent);
        }

        /// <summary>
        /// Marked handled so the table does not process the click. If the row edit fails to commit,
        /// the drag does not start. The target starts at the block's last row, so a release without
        /// moving builds a request whose target is the block itself. This DispatcherTimer
        /// constructor starts the timer at once, and its ticks keep calling UpdateFillTarget while
        /// the pointer rests outside the viewport, which drives autoscroll.
        /// </summary>
        private void FillHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (_fillColumns == null) return;
            if (!DrawingTable.CommitEdit(DataGridEditingUnit.Row, true)) return;
            CloseCursorPreview();

            _fillTargetRow = _fillLastRow;
            // Without mouse capture no drag state is kept and no timer is created.
            _isFillDragging = FillHandle.CaptureMouse();
            if (!_isFillDragging) return;
            _fillScrollTimer = new DispatcherTimer(FillScrollInterval,
                DispatcherPriority.Input, (timer, args) => UpdateFillTarget(),
                Dispatcher);
        }

        private void FillHandle_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isFillDragging) UpdateFillTarget();
        }

        /// <summary>
        /// The columns and the request are taken before EndFillDrag so they reflect the target from
        /// the last update. The alternate mode applies only when Ctrl is the sole modifier held.
        /// </summary>
        private void FillHandle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_isFillDragging) return;
            e.Handled = true;
            var columns = _fillColumns;
            var request = CreateFillRequest(_fillTargetRow,
                Keyboard.Modifiers == ModifierKeys.Control);
            EndFillDrag();
            if (!request.IsEmpty) ApplySeriesFill(columns, request);
        }

        /// <summary>
        /// Any loss of capture ends the drag. When EndFillDrag itself releases capture, the flag is
        /// already cleared, so this call returns at once.
        /// </summary>
        private void FillHandle_LostMouseCapture(object sender, MouseEventArgs e)
        {
            EndFillDrag();
        }

        // Отмена перетаскивания выполняется без передачи нажатия основной таблице.
        private void DrawingProcessingWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Row shortcuts take priority over cancelling a drag with Escape.
            if (TryHandleRowShortcut(e))
            {
                e.Handled = true;
                return;
            }
            if (!_isFillDragging || e.Key != Key.Escape) return;
            EndFillDrag();
            e.Handled = true;
        }

        /// <summary>
        /// The flag is cleared before ReleaseMouseCapture so the LostMouseCapture handler that this
        /// raises does nothing. Stopping the timer keeps stale ticks from firing.
        /// </summary>
        private void EndFillDrag()
        {
            if (!_isFillDragging) return;
            _isFillDragging = false;
            if (_fillScrollTimer != null) _fillScrollTimer.Stop();
            _fillScrollTimer = null;
            FillPreviewFrame.Visibility = Visibility.Collapsed;
            FillHandle.ReleaseMouseCapture();
            UpdateFillHandle();
        }

        /// <summary>
        /// Called from both mouse move and timer ticks. The drag ends whenever IsFillBlockCurrent
        /// reports false.
        /// </summary>
        private void UpdateFillTarget()
        {
            if (!_isFillDragging || !IsFillBlockCurrent())
            {
                EndFillDrag();
                return;
            }
            var viewport = GetRowsViewport();
            var mousePositionInCanvas = Mouse.GetPosition(FillHandleLayer);
            ScrollFillTargetIntoView(mousePositionInCanvas.Y, viewport);

            // Clamps the probe Y to 1 pixel inside the viewport so a pointer above or below the
            // table still hits an edge row. With top 40, bottom 400 and the pointer at 520, the
            // probe uses 399.
            var previewY = Math.Max(viewport.Top + 1, Math.Min(mousePositionInCanvas.Y,
                viewport.Bottom - 1));
            // The X is 2 pixels left of the handle's Canvas position, so the probe falls inside
            // the block's last column.
            var pointerInTable = FillHandleLayer.TranslatePoint(
                new Point(Canvas.GetLeft(FillHandle) - 2, previewY), DrawingTable);
            var row = VisualTreeSearch.FindAncestor<DataGridRow>(
                DrawingTable.InputHitTest(pointerInTable) as DependencyObject);
            // When the probe hits no row, the previous target is kept.
            if (row != null && row.GetIndex() >= 0) _fillTargetRow = row.GetIndex();
            ShowFillPreviewFrame(viewport);
        }

        /// <summary>
        /// Moves one row past the current target, in the direction the pointer left the viewport,
        /// skipping hidden rows, and stops at the table ends. Each timer tick repeats this, so
        /// holding the pointer below the table keeps scrolling. UpdateLayout realizes the new row
        /// containers before the hit test that follows.
        /// </summary>
        private void ScrollFillTargetIntoView(double cursorY, Rect viewport)
        {
            var reveal = cursorY > viewport.Bottom ? 1 :
                cursorY < viewport.Top ? -1 : 0;
            if (reveal == 0) return;
            var next = _fillTargetRow + reveal;
            while (next >= 0 && next < DrawingTable.Items.Count && IsHiddenRow(next))
                next += reveal;
            if (next < 0 || next >= DrawingTable.Items.Count) return;
            DrawingTable.ScrollIntoView(DrawingTable.Items[next]);
            DrawingTable.UpdateLayout();
        }

        /// <summary>
        /// Uses the area of the table's ScrollContentPresenter in layer coordinates. Without one,
        /// it falls back to the whole layer.
        /// </summary>
        private Rect GetRowsViewport()
        {
            var presenter = VisualTreeSearch.FindChildren<ScrollContentPresenter>(
                DrawingTable).FirstOrDefault();
            if (presenter == null)
                return new Rect(0, 0, FillHandleLayer.ActualWidth, FillHandleLayer.ActualHeight);
            return new Rect(presenter.TranslatePoint(new Point(0, 0), FillHandleLayer),
                new Size(presenter.ActualWidth, presenter.ActualHeight));
        }

        /// <summary>
        /// Intersect leaves the rectangle empty when the frame lies wholly outside the viewport, so
        /// the frame is hidden.
        /// </summary>
        private void ShowFillPreviewFrame(Rect viewport)
        {
            var previewBounds = GetFillPreviewBounds(viewport);
            previewBounds.Intersect(viewport);
            var isVisible = !previewBounds.IsEmpty && previewBounds.Width > 0 &&
                previewBounds.Height > 0;
            FillPreviewFrame.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            if (!isVisible) return;
            Canvas.SetLeft(FillPreviewFrame, previewBounds.Left);
            Canvas.SetTop(FillPreviewFrame, previewBounds.Top);
            FillPreviewFrame.Width = previewBounds.Width;
            FillPreviewFrame.Height = previewBounds.Height;
        }

        /// <summary>
        /// Spans the block's columns horizontally. Vertically it covers only the rows to be filled:
        /// upward from the target's top to the top of the first block row, downward from the bottom
        /// of the last block row to the target's bottom. An unrealized block row is replaced by the
        /// viewport edge, so a long downward drag that scrolls the block off screen starts the
        /// frame at the viewport top.
        /// </summary>
        private Rect GetFillPreviewBounds(Rect viewport)
        {
            // The frame depends only on the direction and the row range, so the alternate mode is
            // irrelevant here.
            var request = CreateFillRequest(_fillTargetRow, false);
            var leftCell = GetCellContainer(_fillTargetRow, _fillColumns[0]);
            var rightCell = GetCellContainer(_fillTargetRow,
                _fillColumns[_fillColumns.Count - 1]);
            if (request.IsEmpty || rightCell == null) return Rect.Empty;
            // If the left cell is not realized, the frame starts at the viewport's left edge.
            var left = leftCell != null ?
                leftCell.TranslatePoint(new Point(0, 0), FillHandleLayer).X : viewport.Left;
            var rightEdge = rightCell.TranslatePoint(
                new Point(rightCell.ActualWidth, 0), FillHandleLayer);
            if (request.IsUpward)
            {
                var top = rightEdge.Y;
                var bottom = GetSampleEdgeY(_fillFirstRow, false) ?? viewport.Bottom;
                return new Rect(new Point(left, top),
                    new Point(rightEdge.X, bottom));
            }
            var upperTop = GetSampleEdgeY(_fillLastRow, true) ?? viewport.Top;
            return new Rect(new Point(left, upperTop),
                new Point(rightEdge.X, rightEdge.Y + rightCell.ActualHeight));
        }

        /// <summary>
        /// Gives the Y of a row's top or bottom edge in layer coordinates, or null when the row has
        /// no visible container.
        /// </summary>
        private double? GetSampleEdgeY(int rowIndex, bool isBottomEdge)
        {
            if (!(DrawingTable.ItemContainerGenerator.ContainerFromIndex(rowIndex)
                is DataGridRow row) || !row.IsVisible) return null;
            return row.TranslatePoint(
                new Point(0, isBottomEdge ? row.ActualHeight : 0), FillHandleLayer).Y;
        }

        /// <summary>
        /// Passes the block's property names in display order, with fixed columns removed, plus the
        /// block rows, the target row and the mode.
        /// </summary>
        private Services.Drawings.DrawingSeriesFillRequest CreateFillRequest(
            int targetRow, bool isAlternateMode)
        {
            return new Services.Drawings.DrawingSeriesFillRequest(_fillColumns
                .Select(GetPropertyColumnName).Where(name => name != null).ToList(),
                _fillFirstRow, _fillLastRow, targetRow, isAlternateMode);
        }

        /// <summary>
        /// The service receives the table items in display order, so the row indices in the request
        /// index into that list.
        /// </summary>
        private void ApplySeriesFill(List<DataGridColumn> columns,
            Services.Drawings.DrawingSeriesFillRequest request)
        {
            var rows = GetDisplayedRows();
            Services.Drawings.DrawingTableSeriesFillService.Fill(rows, request);
            SelectFilledBlock(rows, columns, request);
        }

        /// <summary>
        /// Selects the row range reported by the request, clamped to the list bounds and skipping
        /// hidden rows, across every block column including fixed ones.
        /// </summary>
        private void SelectFilledBlock(List<DrawingProcessingTableItem> rows,
            List<DataGridColumn> columns,
            Services.Drawings.DrawingSeriesFillRequest request)
        {
            DrawingTable.SelectedCells.Clear();
            var lastRow = Math.Min(request.LastRow, rows.Count - 1);
            for (var rowIndex = Math.Max(0, request.FirstRow); rowIndex <= lastRow; rowIndex++)
            {
                if (rows[rowIndex].IsHidden) continue;
                foreach (var column in columns)
                    DrawingTable.SelectedCells.Add(new DataGridCellInfo(rows[rowIndex], column));
            }
        }

        /// <summary>
        /// Возвращает строки таблицы в порядке их отображения.
        /// </summary>
        private List<DrawingProcessingTableItem> GetDisplayedRows()
        {
            return DrawingTable.Items.OfType<DrawingProcessingTableItem>().ToList();
        }

        /// <summary>
        /// An item that is not a table row counts as hidden, so continuity checks and autoscroll
        /// skip it.
        /// </summary>
        private bool IsHiddenRow(int index)
        {
            var row = DrawingTable.Items[index] as DrawingProcessingTableItem;
            return row == null || row.IsHidden;
        }

        /// <summary>
        /// Setting this re-evaluates the highlight MultiBinding on every cell.
        /// </summary>
        internal TableSearchResult SearchResult
        {
            get => (TableSearchResult)GetValue(SearchResultProperty);
            private set => SetValue(SearchResultProperty, value);
        }

        #endregion
        #region Поиск по таблице

        /// <summary>
        /// Freezing makes the brush immutable so one instance can be shared by all cells.
        /// </summary>
        private static System.Windows.Media.Brush CreateSearchMatchBrush()
        {
            var brush = new SolidColorBrush(
                System.Windows.Media.Color.FromRgb(0xFE, 0xF3, 0xC7));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Collection changes only schedule a deferred refresh. The highlight trigger is added to
        /// the DataGridCell style found in resources.
        /// </summary>
        private void InitializeSearch()
        {
            DrawingSearchBar.QueryChanged += (sender, e) => ShowSearchMatches();
            DrawingSearchBar.NavigationRequested += (sender, e) =>
                NavigateSearch(e.Forward);
            DrawingSearchBar.Closed += (sender, e) => ClearSearch();
            _rows.CollectionChanged += (sender, e) => ScheduleSearchRefresh();
            AddSearchHighlight((System.Windows.Style)FindResource(
                typeof(DataGridCell)));
        }

        private void FindMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenSearch();
        }

        /// <summary>
        /// The pending row edit is committed first so the search sees the edited values.
        /// </summary>
        private void OpenSearch()
        {
            DrawingTable.CommitEdit(DataGridEditingUnit.Row, true);
            DrawingSearchBar.Open();
            ShowSearchMatches();
        }

        private void AddSearchHighlight(System.Windows.Style cellStyle)
        {
            var binding = new MultiBinding
            {
                Converter = new DrawingSearchMatchConverter()
            };
            // Three inputs go to the converter: the whole search result, the row item (a path-less
            // binding gives the DataContext) and the cell's own column.
            binding.Bindings.Add(new System.Windows.Data.Binding(nameof(SearchResult)) { Source = this });
            binding.Bindings.Add(new System.Windows.Data.Binding());
            binding.Bindings.Add(new System.Windows.Data.Binding(nameof(DataGridCell.Column)) { RelativeSource = RelativeSource.Self });

            var trigger = new DataTrigger
            {
                Binding = binding,
                Value = true
            };
            trigger.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, SearchMatchBrush));
            cellStyle.Triggers.Add(trigger);

            // Явное выделение ячейки должно перекрывать цвет подходящего совпадения.
            cellStyle.Triggers.Add(CreateSelectedCellTrigger());
        }

        /// <summary>
        /// Lazily yields visible rows times visible non-tree columns, row by row in display order.
        /// Empty texts are skipped. This order sets the match numbering and the navigation order.
        /// </summary>
        private IEnumerable<Services.Tables.TableSearchCell<DrawingSearchCell>>
            GetSearchCells()
        {
            // Колонка дерева намеренно исключается из обхода строковых значений.
            var columns = DrawingTable.Columns.Where(column =>
                column.Visibility == Visibility.Visible && !(column is TreeColumn))
                .OrderBy(column => column.DisplayIndex).ToList();
            var visibleRows = _rows.Where(row => !row.IsHidden);
            foreach (var item in visibleRows)
            {
                foreach (var column in columns)
                {
                    var value = GetSearchText(item, column);
                    if (value.Length > 0)
                        yield return new Services.Tables.TableSearchCell<DrawingSearchCell>(
                            new DrawingSearchCell(item, column), value);
                }
            }
        }

        private string GetSearchText(DrawingProcessingTableItem item,
            DataGridColumn column)
        {
            // File numbers are formatted with the current culture, so the digits match what the
            // table shows.
            if (column == FileNumberColumn) return item.FileNumber.ToString(
                CultureInfo.CurrentCulture);
            if (column == PathColumn) return item.SourcePath;
            if (column == NameColumn) return item.Name;
            if (column == SheetColumn) return item.SheetText;
            if (column == DraftingStandardColumn) return item.DraftingStandard;
            if (column == CurrentSheetTemplateColumn) return item.SheetTemplateText;
            // Property columns are read through the same parallel lists as in
            // GetPropertyColumnName. Any other column yields "" and is never searched.
            var propertyIndex = _propertyColumnControls.IndexOf(column);
            if (propertyIndex >= 0)
            {
                return item.GetPropertyCell(_propertyColumns[propertyIndex]).Value;
            }
            return "";
        }

        /// <summary>
        /// Coalesces bursts of collection changes into one refresh at DataBind priority. The
        /// pending flag stops duplicate queueing, and nothing is scheduled while the bar is closed
        /// or after disposal.
        /// </summary>
        private void ScheduleSearchRefresh()
        {
            if (_searchRefreshPending || _isDisposed || !DrawingSearchBar.IsOpen) return;
            _searchRefreshPending = true;
            Dispatcher.BeginInvoke((Action)RefreshSearchHighlight,
                DispatcherPriority.DataBind);
        }

        /// <summary>
        /// The flag is reset first so changes made during the refresh can schedule again. Only the
        /// counter is updated and the selection stays put; the position is -1 if the last found
        /// cell no longer matches.
        /// </summary>
        private void RefreshSearchHighlight()
        {
            _searchRefreshPending = false;
            if (_isDisposed || !DrawingSearchBar.IsOpen) return;
            var result = RefreshSearch();
            DrawingSearchBar.SetMatchPosition(result.IndexOf(_lastFoundCell),
                result.Count);
        }

        private TableSearchResult RefreshSearch()
        {
            var result = Services.Tables.TableSearchService.Find<DrawingSearchCell>(
                DrawingSearchBar.Query, GetSearchCells());
            SearchResult = result;
            return result;
        }

        /// <summary>
        /// Picks the match to show in this order: the last found cell, then the current cell, then
        /// the first match. With no matches the index stays -1.
        /// </summary>
        private void ShowSearchMatches()
        {
            var result = RefreshSearch();
            var index = result.IndexOf(_lastFoundCell);
            if (index < 0) index = result.IndexOf(GetCurrentSearchCell());
            if (index < 0 && result.Count > 0) index = 0;
            ShowSearchMatch(result, index);
        }

        private void NavigateSearch(bool forward)
        {
            var result = RefreshSearch();
            ShowSearchMatch(result, Services.Tables.TableSearchService.GetNextIndex(
                result, GetSearchOrigin(result), forward));
        }

        /// <summary>
        /// Starts from the current cell when it is itself a match, so navigation continues from a
        /// match the user clicked. Otherwise it starts from the last found cell.
        /// </summary>
        private DrawingSearchCell GetSearchOrigin(TableSearchResult result)
        {
            var currentCell = GetCurrentSearchCell();
            return result.Contains(currentCell) ? currentCell : _lastFoundCell;
        }

        private DrawingSearchCell GetCurrentSearchCell()
        {
            // The item is null when the current cell has no table row, and such a cell is never in
            // the result.
            var cell = DrawingTable.CurrentCell;
            return new DrawingSearchCell(cell.Item as DrawingProcessingTableItem,
                cell.Column);
        }

        /// <summary>
        /// An index of -1 clears the last found cell and leaves the selection unchanged.
        /// </summary>
        private void ShowSearchMatch(TableSearchResult result, int index)
        {
            _lastFoundCell = index >= 0 ? result.Matches[index] : default(DrawingSearchCell);
            if (index >= 0) ShowCell(_lastFoundCell);
            DrawingSearchBar.SetMatchPosition(index, result.Count);
        }

        /// <summary>
        /// Scrolls first so the cell is realized before it becomes selected and current.
        /// </summary>
        private void ShowCell(DrawingSearchCell cell)
        {
            var target = new DataGridCellInfo(cell.Item, cell.Column);
            DrawingTable.ScrollIntoView(cell.Item, cell.Column);
            DrawingTable.SelectedCells.Clear();
            DrawingTable.SelectedCells.Add(target);
            DrawingTable.CurrentCell = target;
        }

        private void ClearSearch()
        {
            // Clearing SearchResult removes every highlight, and focus returns to the table.
            _lastFoundCell = default(DrawingSearchCell);
            SearchResult = null;
            DrawingTable.Focus();
        }

        #endregion
        #region Функции кнопок

        /// <summary>
        /// Обрабатывает выделение ячейки «В конфигурации» без перехода в режим редактирования.
        /// </summary>
        private void DrawingTable_PreviewMouseLeftButtonDown(object sender,
            MouseButtonEventArgs e)
        {
            // Only clicks on StatusColumn in ready rows are intercepted; other clicks keep the
            // default DataGrid behaviour. Handling the click keeps the grid from starting an edit
            // or applying its own selection.
            var cell = VisualTreeSearch.FindAncestor<DataGridCell>(
                e.OriginalSource as DependencyObject);
            if (cell == null || cell.Column != StatusColumn) return;
            var row = cell.DataContext as DrawingProcessingTableItem;
            if (row == null || !row.IsReady) return;

            DrawingTable.CommitEdit(DataGridEditingUnit.Row, true);
            SelectRowsFromStatusColumn(row, Keyboard.Modifiers);
            DrawingTable.CurrentCell = new DataGridCellInfo(
                row, StatusColumn);
            cell.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Выделяет строки, начатые кликом по колонке «В конфигурации».
        /// </summary>
        private void SelectRowsFromStatusColumn(DrawingProcessingTableItem row,
            ModifierKeys modifiers)
        {
            // Shift extends from the anchor only when it is set and still in Items. Ctrl keeps the
            // existing cells, so Shift+Ctrl adds the range to them.
            var isRange = (modifiers & ModifierKeys.Shift) != 0 &&
                _rowSelectionAnchor != null &&
                DrawingTable.Items.Contains(_rowSelectionAnchor);
            var addToSelection = (modifiers & ModifierKeys.Control) != 0;
            var cells = addToSelection
                ? DrawingTable.SelectedCells.ToList()
                : new List<DataGridCellInfo>();

            if (isRange)
            {
                cells.AddRange(GetRowRange(_rowSelectionAnchor, row)
                    .SelectMany(GetRowCells));
            }
            else if (addToSelection && IsEntireRowSelected(row))
            {
                // A Ctrl-click on a fully selected row toggles it off by removing its cells.
                cells.RemoveAll(cell => ReferenceEquals(cell.Item, row));
            }
            else
            {
                cells.AddRange(GetRowCells(row));
            }

            // Range clicks leave the anchor unchanged, so repeated Shift-clicks extend from the
            // same row.
            if (!isRange) _rowSelectionAnchor = row;
            SetSelectedCells(cells);
        }

        /// <summary>
        /// Возвращает все готовые видимые строки между двумя строками включительно.
        /// </summary>
        private IEnumerable<DrawingProcessingTableItem> GetRowRange(
            DrawingProcessingTableItem first, DrawingProcessingTableItem last)
        {
            // Items indices bound a slice of GetShownRows in either order, and only ready,
            // non-hidden rows in that slice are kept.
            var firstIndex = DrawingTable.Items.IndexOf(first);
            var lastIndex = DrawingTable.Items.IndexOf(last);
            var start = Math.Min(firstIndex, lastIndex);
            var length = Math.Max(firstIndex, lastIndex) - start + 1;
            return GetShownRows().Skip(start).Take(length)
                .Where(item => item.IsReady && !item.IsHidden);
        }

        /// <summary>
        /// Возвращает видимые ячейки строки, кроме дополнительной колонки дерева.
        /// </summary>
        private IEnumerable<DataGridCellInfo> GetRowCells(
            DrawingProcessingTableItem row)
        {
            // The tree column is compared by reference, so only that column instance is excluded.
            return DrawingTable.Columns
                .Where(column => column.Visibility == Visibility.Visible &&
                    !ReferenceEquals(column, _treeColumn))
                .Select(column => new DataGridCellInfo(row, column));
        }

        /// <summary>
        /// Проверяет, выделена ли строка целиком.
        /// </summary>
        private bool IsEntireRowSelected(DrawingProcessingTableItem row)
        {
            return GetRowCells(row).All(cell => DrawingTable.SelectedCells.Contains(cell));
        }

        /// <summary>
        /// Заменяет выделение через коллекцию ячеек, чтобы не сбросить якорь shift-выделения.
        /// </summary>
        private void SetSelectedCells(IEnumerable<DataGridCellInfo> cells)
        {
            // Distinct drops cells repeated between the kept selection and the added range. The
            // batch flag is raised while the cells change and lowered in finally even on an
            // exception, and then UpdateSelectionState runs once.
            var selected = cells.Distinct().ToList();
            _isSelectionBatch = true;
            try
            {
                DrawingTable.SelectedCells.Clear();
                foreach (var cell in selected)
                {
                    DrawingTable.SelectedCells.Add(cell);
                }
            }
            finally
            {
                _isSelectionBatch = false;
            }
            UpdateSelectionState();
        }

        #region Подключения к функциям контекстного меню

        private void MoveRowsToTopContextMenuItem_Click(object sender,
            RoutedEventArgs e)
        {
            // true moves the selected rows to the top edge, false to the bottom.
            MoveSelectedRowsToEdge(true);
        }

        private void MoveRowsToBottomContextMenuItem_Click(object sender,
            RoutedEventArgs e)
        {
            MoveSelectedRowsToEdge(false);
        }

        private void MoveRowsUpContextMenuItem_Click(object sender,
            RoutedEventArgs e)
        {
            // true moves the selected rows up one step, false down.
            MoveSelectedRowsByStep(true);
        }

        private void MoveRowsDownContextMenuItem_Click(object sender,
            RoutedEventArgs e)
        {
            MoveSelectedRowsByStep(false);
        }

        #endregion

        #endregion
    }
    #endregion
}
