/*
 * A WPF user control that mirrors a TableState into a DataGrid and turns user gestures into events
 * (CellPointer, EditCommitted, FilesDropped, SeriesFillRequested, LayoutChanged) instead of
 * changing table data itself. Initialize binds the state's rows and subscribes to its change,
 * column and selection notifications. Bursts of notifications are merged into one
 * dispatcher-queued RefreshView, which rebuilds columns when needed and reapplies layout, row
 * appearance and selection while the synchronizing flag mutes the grid's own echo events. Around
 * that core sit several features: a hover preview popup with cancellable image loads, a
 * click-to-open preview viewer, a tree column with arrows between repeated rows, a drag fill
 * handle, formula editing with click-to-insert column references, and group titles drawn over
 * paired value/evaluated column headers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;
using DataFormats = System.Windows.DataFormats;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using ralroto.Forms.Common;
using ralroto.Forms.Drawings;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;
using ralroto.Services.Tables;
using ralroto.Services.Windows;

namespace ralroto.Forms.Main
{
    using Settings = ralroto.Properties.Settings;
    /// <summary>
    /// Отображает состояние MainTable в WPF DataGrid без бизнес-логики.
    /// </summary>
    public partial class MainTableView : System.Windows.Controls.UserControl, IDisposable
    {
        /// <summary>
        /// Owned by this view: each MainTableViewColumn receives it in RebuildColumns, the hover
        /// popup and the viewer load images through it, and Dispose disposes it.
        /// </summary>
        private readonly MainTablePreviewService previews;

        /// <summary>
        /// True only while RefreshView runs, so OnSelectionChanged and SaveColumnLayout ignore grid
        /// events caused by the view writing State values into the grid.
        /// </summary>
        private bool synchronizing;
        /// <summary>
        /// Set when a RefreshView is already queued; further notifications before it runs are
        /// dropped, so a burst of changes costs one refresh.
        /// </summary>
        private bool refreshPending;
        /// <summary>
        /// Set by ColumnsChanged and cleared only after RebuildColumns has run, so a plain Changed
        /// notification never rebuilds columns.
        /// </summary>
        private bool columnsPending;
        /// <summary>
        /// Forces the next SynchronizeSelection to rewrite the grid selection even when the
        /// selected cell sets already match.
        /// </summary>
        private bool selectionResetPending;
        /// <summary>
        /// Both brushes are frozen once and shared by every instance, since a frozen brush cannot
        /// be modified.
        /// </summary>
        private static readonly Brush SecondaryBrush = CreateFrozenBrush(System.Windows.Media.Color.FromRgb(102, 112, 133));
        private static readonly Brush GroupTitleBorderBrush = CreateFrozenBrush(System.Windows.Media.Color.FromRgb(203, 213, 225));
        /// <summary>
        /// Distance in device-independent units kept between the pointer and the hover popup, used
        /// horizontally and vertically.
        /// </summary>
        private const double CursorPreviewGap = 18;
        /// <summary>
        /// Window whose Deactivated event closes the hover popup; kept so the handler can be
        /// removed in DetachPreviewOwner.
        /// </summary>
        private Window previewOwner;
        /// <summary>
        /// Row, model and identity string of what the hover popup shows; IsCurrentCursorPreview
        /// compares them against the store to detect that the popup has become stale.
        /// </summary>
        private TableRow cursorPreviewRow;
        private SWModelsData cursorPreviewModel;
        private string cursorPreviewIdentity;
        /// <summary>
        /// One source per hover target; it is replaced each time the pointer moves to a different
        /// row, which cancels the previous loads.
        /// </summary>
        private CancellationTokenSource cursorPreviewCancellation;
        /// <summary>
        /// Last pointer position in TableGrid coordinates; UpdateCursorPreviewPosition places the
        /// popup from it.
        /// </summary>
        private Point cursorPreviewPosition;
        /// <summary>
        /// True while the preview viewer is loading or shown; it blocks new hover previews and a
        /// second viewer.
        /// </summary>
        private bool isPreviewViewerOpen;
        /// <summary>
        /// Null whenever the tree layout is not shown; GetTreeColumnOffset reads it to shift frozen
        /// counts and display indexes by one.
        /// </summary>
        private TreeColumn treeColumn;
        /// <summary>
        /// Both tasks start completed and are replaced on each load, so internal callers can await
        /// the latest load.
        /// </summary>
        internal Task CursorPreviewLoading { get; private set; } = Task.CompletedTask;
        internal Task PreviewViewerLoading { get; private set; } = Task.CompletedTask;
        /// <summary>
        /// Starts false, so no hover preview appears until SetCursorPreviewEnabled(true) is called.
        /// </summary>
        internal bool IsCursorPreviewEnabled { get; private set; }
        /// <summary>
        /// Подписывает предпросмотр ячейки только на время показа таблицы библиотеки и освобождает окно-владелец при уходе.
        /// </summary>
        private void OnPreviewLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching first means a repeated Loaded, for example after the control moves to
            // another window, leaves no handler on the old window and does not subscribe twice.
            DetachPreviewOwner();
            // GetWindow can return null when the control is not hosted in a window; the popup then
            // never closes on deactivation.
            previewOwner = Window.GetWindow(this);
            if (previewOwner != null)
            {
                previewOwner.Deactivated += OnPreviewOwnerDeactivated;
            }
        }
        /// <summary>
        /// The popup belongs to this control, so it is closed on unload and not left floating over
        /// other content.
        /// </summary>
        private void OnPreviewUnloaded(object sender, RoutedEventArgs e)
        {
            CloseCursorPreview();
            DetachPreviewOwner();
        }
        /// <summary>
        /// Can be called more than once; with no owner it only clears the field.
        /// </summary>
        private void DetachPreviewOwner()
        {
            if (previewOwner != null)
            {
                previewOwner.Deactivated -= OnPreviewOwnerDeactivated;
            }
            previewOwner = null;
        }
        private void OnPreviewOwnerDeactivated(object sender, EventArgs e)
        {
            CloseCursorPreview();
        }
        private void OnPreviewMouseLeave(object sender, MouseEventArgs e)
        {
            CloseCursorPreview();
        }
        /// <summary>
        /// The popup is positioned from the last mouse-move point, so any scroll makes it stale and
        /// closes it. Arrows depend only on vertical position and viewport height. The fill handle
        /// moves with its cell on every scroll event.
        /// </summary>
        private void OnPreviewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange != 0 || e.HorizontalChange != 0)
            {
                CloseCursorPreview();
            }
            if (e.VerticalChange != 0 || e.ViewportHeightChange != 0)
            {
                UpdateTreeArrows();
            }
            PlaceFillHandle();
        }

        /// <summary>
        /// Turning previews on or off also closes the large tooltip of every realized cell
        /// presenter, so the change is seen at once instead of on the next hover.
        /// </summary>
        internal void SetCursorPreviewEnabled(bool enabled)
        {
            IsCursorPreviewEnabled = enabled;
            CloseCursorPreview();
            foreach (var presenter in FindVisualChildren<MainTableCellPresenter>(TableGrid))
            {
                presenter.CloseLargePreviewToolTip();
            }
        }
        /// <summary>
        /// The service clamps the size, and the same limit is applied to width and height of both
        /// images. The open popup is then moved because its size has changed.
        /// </summary>
        internal void SetCursorPreviewSize(int size)
        {
            var clamped = DrawingProcessingLayoutSettingsService.ClampCursorPreviewSize(size);
            CursorModelPreviewImage.MaxWidth = CursorModelPreviewImage.MaxHeight = clamped;
            CursorDrawingPreviewImage.MaxWidth = CursorDrawingPreviewImage.MaxHeight = clamped;
            UpdateCursorPreviewPosition();
        }
        /// <summary>
        /// Cancelling makes ApplyCursorPreviewImage discard any image still loading. Every field is
        /// cleared and both images are collapsed, so a second call in a row changes nothing.
        /// </summary>
        internal void CloseCursorPreview()
        {
            cursorPreviewCancellation?.Cancel();
            cursorPreviewCancellation?.Dispose();
            cursorPreviewCancellation = null;
            cursorPreviewRow = null;
            cursorPreviewModel = null;
            cursorPreviewIdentity = null;
            CursorPreviewPopup.IsOpen = false;
            SetCursorPreviewImage(CursorModelPreviewImage, null);
            SetCursorPreviewImage(CursorDrawingPreviewImage, null);
        }
        /// <summary>
        /// A pressed left or right button means a selection, drag or context menu is in progress,
        /// so no popup is shown then, nor while the owner window is inactive.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (previewOwner?.IsActive == false || e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed)
            {
                CloseCursorPreview();
                return;
            }
            // ContainerFromElement maps the hit element to its row; over headers or empty space it
            // yields null, and UpdateCursorPreview then closes the popup.
            var row = ItemsControl.ContainerFromElement(TableGrid, e.OriginalSource as DependencyObject) as DataGridRow;
            UpdateCursorPreview(row?.Item as TableRow, e.GetPosition(TableGrid));
        }
        /// <summary>
        /// The same row with an unchanged identity only moves the popup. Any other row restarts:
        /// both images load in parallel under one token, and the popup opens when the first of them
        /// arrives.
        /// </summary>
        internal void UpdateCursorPreview(TableRow row, Point position)
        {
            var model = GetPreviewModel(row);
            // Editing a cell or having the viewer open suppresses hover previews entirely, as does
            // a row without a model.
            if (!IsCursorPreviewEnabled || !IsLoaded || !IsEnabled || model == null || State.IsCurrentCellInEditMode || isPreviewViewerOpen)
            {
                CloseCursorPreview();
                return;
            }
            cursorPreviewPosition = position;
            if (ReferenceEquals(cursorPreviewRow, row) && IsCurrentCursorPreview())
            {
                UpdateCursorPreviewPosition();
                return;
            }
            CloseCursorPreview();
            cursorPreviewRow = row;
            cursorPreviewModel = model;
            cursorPreviewIdentity = GetPreviewIdentity(model);
            cursorPreviewCancellation = new CancellationTokenSource();
            var token = cursorPreviewCancellation.Token;
            // Each load catches its own exceptions, so CursorPreviewLoading completes normally
            // even if one image fails and the other still shows.
            CursorPreviewLoading = Task.WhenAll(
                LoadCursorPreviewImageAsync(model, false, CursorModelPreviewImage, token),
                LoadCursorPreviewImageAsync(model, true, CursorDrawingPreviewImage, token));
        }
        // Привязка к экземпляру таблицы исключает возможность взять модель из чужой или отменённой таблицы библиотеки.
        private SWModelsData GetPreviewModel(TableRow row)
        {
            // A null result means no preview: the state must still be live and be the main library
            // table, the row must belong to that table, and its index must be non-negative.
            return State == null || State.IsDisposed || !ReferenceEquals(State, AppServices.my_dataGridView_main) || ! ReferenceEquals(row?.Table, State) || row.Index < 0
                ? null
                : AppServices.models_store.GetByIndex(row.Index);
        }
        /// <summary>
        /// Joins model path, drawing path, configuration name and file number with newlines. For
        /// example, when the same row object gets a different configuration, the identity changes
        /// and the open popup is treated as stale.
        /// </summary>
        private static string GetPreviewIdentity(SWModelsData model)
        {
            return model == null
                ? ""
                : MainTablePreviewService.GetModelPath(model) + "\n" + model.GetDrawingPath() + "\n" + model.name_config + "\n" + model.file_number;
        }
        /// <summary>
        /// Stale when the store now returns a different object for the row, or the same object with
        /// a changed path, drawing, configuration or file number.
        /// </summary>
        private bool IsCurrentCursorPreview()
        {
            return ReferenceEquals(cursorPreviewModel, GetPreviewModel(cursorPreviewRow))
                && cursorPreviewIdentity == GetPreviewIdentity(cursorPreviewModel);
        }
        /// <summary>
        /// ConfigureAwait(false) lets the fetch continue off the UI thread, so the result is handed
        /// back through the Dispatcher. A failure only leaves that image collapsed.
        /// </summary>
        private async Task LoadCursorPreviewImageAsync(SWModelsData model, bool isDrawing, Image target, CancellationToken token)
        {
            try
            {
                var image = await previews.GetLargeImageAsync(model, isDrawing, 768, token).ConfigureAwait(false);
                await Dispatcher.InvokeAsync(() => ApplyCursorPreviewImage(target, image, token));
            }
            catch (OperationCanceledException) { }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on the UI thread after the await. The checks are repeated because the pointer may
        /// have moved or the table may have changed while the image loaded.
        /// </summary>
        private void ApplyCursorPreviewImage(Image target, BitmapSource image, CancellationToken token)
        {
            if (token.IsCancellationRequested || !IsCurrentCursorPreview())
            {
                return;
            }
            SetCursorPreviewImage(target, image);
            // Either image alone is enough to open the popup; it stays closed only when both are
            // missing.
            CursorPreviewPopup.IsOpen = CursorModelPreviewImage.Source != null || CursorDrawingPreviewImage.Source != null;
            UpdateCursorPreviewPosition();
        }
        /// <summary>
        /// Called from RefreshView, so a hidden or disabled table, or a row that now maps to
        /// another model, closes the popup instead of showing old images.
        /// </summary>
        private void ValidateCursorPreviewRow()
        {
            if (!IsVisible || !IsEnabled || !IsCurrentCursorPreview())
            {
                CloseCursorPreview();
            }
        }
        /// <summary>
        /// A null image is collapsed so it takes no room in the preview block next to the other
        /// image.
        /// </summary>
        private static void SetCursorPreviewImage(Image target, BitmapSource image)
        {
            target.Source = image;
            target.Visibility = image == null ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Measuring with infinite space gives the block's natural size even before the popup has
        /// laid it out. For example, with the pointer at (700, 50), a 400x300 block and a grid 900
        /// wide: left 718 overflows, so left becomes max(0, 700-18-400) = 282. Top 50-18-300 is
        /// negative, so the popup goes below the pointer at 68.
        /// </summary>
        private void UpdateCursorPreviewPosition()
        {
            if (!CursorPreviewPopup.IsOpen)
            {
                return;
            }
            CursorPreviewBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var desired = CursorPreviewBlock.DesiredSize;
            var left = cursorPreviewPosition.X + CursorPreviewGap;
            if (left + desired.Width > TableGrid.ActualWidth)
            {
                left = Math.Max(0, cursorPreviewPosition.X - CursorPreviewGap - desired.Width);
            }
            var top = cursorPreviewPosition.Y - CursorPreviewGap - desired.Height;
            CursorPreviewPopup.HorizontalOffset = left;
            CursorPreviewPopup.VerticalOffset = top < 0 ? cursorPreviewPosition.Y + CursorPreviewGap : top;
        }
        // Открывается только левым щелчком по изображениям ТМ/чертежа.
        private bool TryOpenPreviewViewer(DataGridCell cell, MouseButtonEventArgs e)
        {
            // Any modifier key or other button leaves the click to normal selection handling;
            // returning false lets OnMouseUp go on to raise CellPointer.
            if (e.ChangedButton != MouseButton.Left || Keyboard.Modifiers != ModifierKeys.None
                || !(cell?.DataContext is TableRow row) || !(cell.Column is MainTableViewColumn column)
                || GetPreviewModel(row) == null)
            {
                return false;
            }
            // Only the drawing column and the model preview column open the viewer; isDrawing
            // selects which image is requested.
            var isDrawing = column.State.Index == AppServices.columns.has_drawing;
            if (!isDrawing && column.State.Index != AppServices.columns.model_preview)
            {
                return false;
            }
            // The click is marked handled and true is returned, so OnMouseUp raises no CellPointer
            // for it.
            PreviewViewerLoading = ShowPreviewViewerAsync(row, isDrawing);
            e.Handled = true;
            return true;
        }
        // Проверяет строку после ожидания отрисовки: библиотеку могли обновить или закрыть.
        internal async Task ShowPreviewViewerAsync(TableRow row, bool isDrawing)
        {
            // Ignores a second request while a viewer is loading or open.
            if (isPreviewViewerOpen)
            {
                return;
            }
            var model = GetPreviewModel(row);
            var owner = Window.GetWindow(this);
            if (model == null || owner == null)
            {
                return;
            }
            // The identity is captured before the await so the dispatched callback can detect that
            // the row changed while the larger image loaded.
            var identity = GetPreviewIdentity(model);
            CloseCursorPreview();
            // The hover popup is closed and the flag set before loading, so no hover preview
            // appears while the viewer is being prepared.
            isPreviewViewerOpen = true;
            try
            {
                // No cancellation token is passed, so CloseCursorPreview does not stop this load;
                // the identity check afterwards decides whether the image is still used.
                var image = await previews.GetLargeImageAsync(model, isDrawing, 1600).ConfigureAwait(false);
                await Dispatcher.InvokeAsync(() =>
                {
                    // Nothing is shown if the image is missing, the control has unloaded, the
                    // owner window is hidden, or the row now maps to another model or identity.
                    if (image == null || !IsLoaded || !owner.IsVisible || !ReferenceEquals(model, GetPreviewModel(row)) || identity != GetPreviewIdentity(model))
                    {
                        return;
                    }
                    var viewer = new DrawingPreviewViewerWindow(image);
                    WpfWindowService.ShowDialog(viewer, owner);
                });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reset whether the viewer was shown, skipped or failed, so a later click can open
                // a viewer again.
                isPreviewViewerOpen = false;
            }
        }
        private static Brush CreateFrozenBrush(System.Windows.Media.Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// True only for the main library table while the models store exists and is in tree layout
        /// mode.
        /// </summary>
        private bool IsTreeLayoutShown
        {
            get
            {
                return ReferenceEquals(State, AppServices.my_dataGridView_main)
                    && AppServices.models_store != null
                    && AppServices.models_store.IsTreeLayout;
            }
        }
        private void AddTreeColumn()
        {
            // Reset first because RebuildColumns has just cleared the grid columns, and a stale
            // reference would leave GetTreeColumnOffset returning 1.
            treeColumn = null;
            if (!IsTreeLayoutShown)
            {
                return;
            }
            treeColumn = new TreeColumn(
                AppServices.models_store.TreeDepth,
                (Style)TableGrid.FindResource(typeof(DataGridColumnHeader)),
                GetTreeRowOf,
                ToggleTreeNode,
                MainTableTreeModeService.SetAllCollapsed);
            // Added after all state columns, so TableGrid.Columns[i] still matches state column
            // index i, but displayed first. That display shift is why the frozen count and saved
            // display indexes apply GetTreeColumnOffset.
            TableGrid.Columns.Add(treeColumn);
            treeColumn.DisplayIndex = 0;
        }
        private int GetTreeColumnOffset()
        {
            return treeColumn != null ? 1 : 0;
        }
        /// <summary>
        /// Tree glyphs are drawn by the presenters, so each realized one is invalidated to redraw
        /// after collapse or layout changes.
        /// </summary>
        private void RefreshTreePresenters()
        {
            foreach (TreePresenter presenter in FindVisualChildren<TreePresenter>(TableGrid))
            {
                presenter.InvalidateVisual();
            }
        }
        /// <summary>
        /// Lookup handed to TreeColumn; rows of other tables, or a missing store, give null and
        /// that row draws no tree glyph.
        /// </summary>
        private static TreeRowLayout GetTreeRowOf(object dataContext)
        {
            var row = dataContext as TableRow;
            if (row == null || !ReferenceEquals(row.Table, AppServices.my_dataGridView_main))
            {
                return null;
            }
            return AppServices.models_store != null ? AppServices.models_store.GetTreeRow(row.Index) : null;
        }
        private static void ToggleTreeNode(object dataContext)
        {
            if (dataContext is TableRow row)
            {
                MainTableTreeModeService.ToggleCollapsed(row.Index);
            }
        }
        /// <summary>
        /// Row numbers are 1-based. A repeated tree row shows its number, a link icon and the
        /// number of the row where the model first appears. For example, index 7 repeating the
        /// model at index 2 shows "8", the icon and "3", with a tooltip naming row 3.
        /// </summary>
        private object CreateRowHeader(TableRow item)
        {
            if (item == null)
            {
                return null;
            }
            string number = (item.Index + 1).ToString(CultureInfo.CurrentCulture);
            MainTableTreeRow treeRow = ReferenceEquals(item.Table, AppServices.my_dataGridView_main) && AppServices.models_store != null
                ? AppServices.models_store.GetTreeRow(item.Index)
                : null;
            if (treeRow == null || !treeRow.IsRepeated)
            {
                return number;
            }
            int primaryNumber = AppServices.models_store.GetPrimaryIndex(treeRow.Model) + 1;
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                ToolTip = string.Format(CultureInfo.CurrentCulture,
                    LocalizationText.Common("MainTableRepeatedRowHint", "Repeats the model shown in row {0}."),
                    primaryNumber),
                Children =
                {
                    new TextBlock
                    {
                        Text = number,
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new Path
                    {
                        Data = TreePresenter.LinkIconGeometry,
                        Stroke = SecondaryBrush,
                        StrokeThickness = 1.4,
                        Width = 12,
                        Height = 12,
                        Stretch = Stretch.Uniform,
                        Margin = new Thickness(4, 0, 2, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    },
                    new TextBlock
                    {
                        Text = primaryNumber.ToString(CultureInfo.CurrentCulture),
                        Foreground = SecondaryBrush,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                }
            };
        }
        /// <summary>
        /// The arrow layer is cleared before any check, so arrows disappear whenever a condition
        /// below fails. Related-row marks are cleared only for the main table, the only table that
        /// sets them.
        /// </summary>
        internal void UpdateTreeArrows()
        {
            TreeArrowsLayer.Children.Clear();
            if (!ReferenceEquals(State, AppServices.my_dataGridView_main))
            {
                return;
            }
            GridRenderer.ClearRelatedRows();
            if (!IsTreeLayoutShown)
            {
                return;
            }
            // Arrows are drawn only when the whole selection lies in one row.
            int selectedRow = GetSingleSelectedRow();
            if (selectedRow < 0)
            {
                return;
            }
            // The selected row's model must also appear on other visible rows; otherwise there is
            // nothing to link.
            List<int> otherRows = GetOtherRowsOfModel(selectedRow);
            if (otherRows.Count == 0)
            {
                return;
            }
            GridRenderer.SetRelatedRows(otherRows);
            TreeArrows.Draw(TreeArrowsLayer, TableGrid, GetRowsViewport(), TableGrid.RowHeaderActualWidth, selectedRow, otherRows);
        }
        /// <summary>
        /// Returns the row shared by all selected cells, or -1. For example, cells in rows 4 and 4
        /// give 4, while rows 4 and 5 give -1, as does an empty selection.
        /// </summary>
        private int GetSingleSelectedRow()
        {
            var selected = State.SelectedCells;
            if (selected.Count == 0)
            {
                return -1;
            }
            int row = selected[0].RowIndex;
            return selected.All(cell => cell.RowIndex == row) ? row : -1;
        }
        /// <summary>
        /// Starts from every row the store lists for the model, then drops the selected row itself,
        /// indexes beyond the table and hidden rows.
        /// </summary>
        private List<int> GetOtherRowsOfModel(int selectedRow)
        {
            var store = AppServices.models_store;
            List<int> rows = store.GetRowIndexes(store.GetByIndex(selectedRow));
            rows.RemoveAll(index => index == selectedRow || index >= State.Rows.Count || !State.Rows[index].Visible);
            return rows;
        }
        /// <summary>
        /// The ScrollContentPresenter bounds are the area where rows scroll, excluding headers,
        /// expressed in TreeArrowsLayer coordinates. Before the template exists the whole layer is
        /// used.
        /// </summary>
        private Rect GetRowsViewport()
        {
            var presenter = FindVisualChildren<ScrollContentPresenter>(TableGrid).FirstOrDefault();
            if (presenter == null)
            {
                return new Rect(0, 0, TreeArrowsLayer.ActualWidth, TreeArrowsLayer.ActualHeight);
            }
            return new Rect(presenter.TranslatePoint(new Point(0, 0), TreeArrowsLayer), new Size(presenter.ActualWidth, presenter.ActualHeight));
        }
        /// <summary>
        /// Hooked to PreviewKeyDown, so it runs before the grid's own Enter handling. It takes over
        /// only when the next row in the move direction is hidden; otherwise the grid moves as
        /// usual. Shift reverses direction, and Ctrl+Enter is left to the grid.
        /// </summary>
        private void OnHiddenRowEnterKeyDown(object sender, KeyEventArgs e)
        {
            var modifiers = e.KeyboardDevice.Modifiers;
            if (e.Key != Key.Return || (modifiers & ModifierKeys.Control) != 0 || State == null)
            {
                return;
            }
            if (!(TableGrid.CurrentCell.Item is TableRow row) || !(TableGrid.CurrentCell.Column is MainTableViewColumn column))
            {
                return;
            }
            int step = (modifiers & ModifierKeys.Shift) != 0 ? -1 : 1;
            // For example, on row 3 with rows 4 to 6 hidden, Enter finds row 4 hidden, commits the
            // edit and moves to row 7.
            if (!IsHiddenRow(row.Index + step))
            {
                return;
            }
            // Handled is set before committing, so a rejected commit keeps the editor open instead
            // of letting the grid move.
            e.Handled = true;
            if (!CommitEdit())
            {
                return;
            }
            int next = GetNextShownRowIndex(row.Index, step);
            if (next >= 0)
            {
                MoveCurrentCell(State.Rows[next], column);
            }
        }
        private bool IsHiddenRow(int rowIndex)
        {
            return rowIndex >= 0 && rowIndex < State.Rows.Count && !State.Rows[rowIndex].Visible;
        }
        /// <summary>
        /// Steps over hidden rows from the row after rowIndex; -1 means no visible row in that
        /// direction, and the current cell stays.
        /// </summary>
        private int GetNextShownRowIndex(int rowIndex, int step)
        {
            for (int index = rowIndex + step; index >= 0 && index < State.Rows.Count; index += step)
            {
                if (State.Rows[index].Visible)
                {
                    return index;
                }
            }
            return -1;
        }
        /// <summary>
        /// Scrolling first realizes the target row, then the selection is reduced to the new
        /// current cell.
        /// </summary>
        private void MoveCurrentCell(TableRow row, DataGridColumn column)
        {
            TableGrid.ScrollIntoView(row, column);
            TableGrid.CurrentCell = new DataGridCellInfo(row, column);
            TableGrid.SelectedCells.Clear();
            TableGrid.SelectedCells.Add(TableGrid.CurrentCell);
        }

        /// <summary>
        /// The view only describes the drag; a subscriber performs the actual fill.
        /// </summary>
        public event EventHandler<TableSeriesFillEventArgs> SeriesFillRequested;

        /// <summary>
        /// While dragging, the timer re-evaluates the target at this interval, so auto-scroll
        /// continues when the pointer stays still beyond the viewport and no mouse moves arrive.
        /// </summary>
        private static readonly TimeSpan FillScrollInterval = TimeSpan.FromMilliseconds(80);

        /// <summary>
        /// Selection block captured at the last UpdateFillHandle and kept fixed during a drag;
        /// fillTargetRow is the row under the pointer during a drag.
        /// </summary>
        private SeriesFillRequest fillBlock;
        private int fillTargetRow = -1;
        private DispatcherTimer fillScrollTimer;
        private bool isFillDragging;
        /// <summary>
        /// TextBox of the cell being edited; formulaReferenceClicked marks a mouse-down that
        /// inserted a column reference, so its mouse-up is ignored.
        /// </summary>
        private TextBox formulaEditor;
        private bool formulaReferenceClicked;
        /// <summary>
        /// Skipped during a drag, so the block being filled cannot change under the pointer.
        /// </summary>
        internal void UpdateFillHandle()
        {
            if (isFillDragging || State == null)
            {
                return;
            }
            fillBlock = GetSelectionBlock();
            PlaceFillHandle();
        }
        /// <summary>
        /// Repositions the handle for the current block without recomputing it; scrolling, resizing
        /// and left clicks call it.
        /// </summary>
        private void PlaceFillHandle()
        {
            if (isFillDragging || State == null)
            {
                return;
            }
            var corner = IsFillBlockCurrent() ? GetFillHandleCorner() : null;
            FillHandle.Visibility = corner == null ? Visibility.Collapsed : Visibility.Visible;
            if (corner == null)
            {
                return;
            }
            // Centres the handle on the cell's bottom-right corner, shifted by one unit.
            Canvas.SetLeft(FillHandle, corner.Value.X - FillHandle.Width / 2 - 1);
            Canvas.SetTop(FillHandle, corner.Value.Y - FillHandle.Height / 2 - 1);
        }
        /// <summary>
        /// Guards against rows or columns removed since the block was captured; columns are checked
        /// against the smaller of the state and grid counts.
        /// </summary>
        private bool IsFillBlockCurrent()
        {
            int columnCount = Math.Min(State.Columns.Count, TableGrid.Columns.Count);
            return fillBlock != null
                && !State.IsDisposed
                && fillBlock.LastSampleRow < State.Rows.Count
                && fillBlock.Columns.All(column => column < columnCount);
        }
        /// <summary>
        /// Returns a block only for an editable, enabled, live table whose selection is a full
        /// rectangle: distinct rows times distinct columns must equal the cell count. For example,
        /// cells (2,A), (2,B) and (3,A) give 2x2=4, not 3, so there is no handle. The long cast
        /// keeps that product from overflowing.
        /// </summary>
        private SeriesFillRequest GetSelectionBlock()
        {
            if (State.IsDisposed || State.ReadOnly || !State.Enabled)
            {
                return null;
            }
            var selected = State.SelectedCells;
            if (selected.Count == 0)
            {
                return null;
            }
            int[] rows = selected.Select(cell => cell.RowIndex).Distinct().OrderBy(row => row).ToArray();
            int[] columns = selected.Select(cell => cell.ColumnIndex).Distinct().ToArray();
            if ((long)rows.Length * columns.Length != selected.Count
                || !IsContinuousRowRun(rows)
                || !IsContinuousColumnRun(columns)
                || !columns.Any(column => GridRenderer.IsEditablePropertyColumn(State, column)))
            {
                return null;
            }
            return new SeriesFillRequest(columns, rows[0], rows[rows.Length - 1]);
        }
        /// <summary>
        /// Counts visible rows from the first to the last selected index, so hidden rows inside the
        /// run are allowed. For example, rows {2,5} with rows 3 and 4 hidden count 2 visible rows
        /// and pass; with row 3 visible they count 3 and fail.
        /// </summary>
        private bool IsContinuousRowRun(int[] rows)
        {
            int visible = 0;
            for (int index = rows[0]; index <= rows[rows.Length - 1]; index++)
            {
                if (State.Rows[index].Visible)
                {
                    visible++;
                }
            }
            return visible == rows.Length;
        }
        /// <summary>
        /// Same rule as rows but in display order: the visible columns between the leftmost and
        /// rightmost display index must all be selected.
        /// </summary>
        private bool IsContinuousColumnRun(int[] columns)
        {
            int first = columns.Min(column => State.Columns[column].DisplayIndex);
            int last = columns.Max(column => State.Columns[column].DisplayIndex);
            int visible = State.Columns.Count(column => column.Visible && column.DisplayIndex >= first && column.DisplayIndex <= last);
            return visible == columns.Length;
        }
        /// <summary>
        /// The corner cell is the last sample row in the rightmost displayed column. A hit test
        /// just inside its corner must land on that same cell, so a cell scrolled under frozen
        /// columns or headers shows no handle. The result is in FillHandleLayer coordinates.
        /// </summary>
        private Point? GetFillHandleCorner()
        {
            var cell = GetCellContainer(fillBlock.LastSampleRow, GetEdgeColumn(fillBlock.Columns, isLast: true));
            if (cell == null)
            {
                return null;
            }
            var innerCorner = new Point(cell.ActualWidth - 2, cell.ActualHeight - 2);
            if (FindAncestor<DataGridCell>(TableGrid.InputHitTest(cell.TranslatePoint(innerCorner, TableGrid)) as DependencyObject) != cell)
            {
                return null;
            }
            return cell.TranslatePoint(new Point(cell.ActualWidth, cell.ActualHeight), FillHandleLayer);
        }
        private int GetEdgeColumn(int[] columns, bool isLast)
        {
            var ordered = columns.OrderBy(column => State.Columns[column].DisplayIndex);
            return isLast ? ordered.Last() : ordered.First();
        }
        /// <summary>
        /// Returns null when the row container is virtualized away or collapsed. The column index
        /// goes straight into TableGrid.Columns, which matches because the tree column is appended
        /// after all state columns.
        /// </summary>
        private DataGridCell GetCellContainer(int rowIndex, int columnIndex)
        {
            if (rowIndex < 0 || rowIndex >= State.Rows.Count || columnIndex >= TableGrid.Columns.Count)
            {
                return null;
            }
            var row = TableGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null || !row.IsVisible)
            {
                return null;
            }
            return FindAncestor<DataGridCell>(TableGrid.Columns[columnIndex].GetCellContent(row));
        }
        private void OnFillHandleMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marked handled first so the grid never starts a selection drag from the handle.
            e.Handled = true;
            if (fillBlock == null)
            {
                return;
            }
            // A pending edit must commit before filling; if it is rejected, no drag starts.
            if (!State.EndEdit())
            {
                return;
            }
            CloseCursorPreview();
            fillTargetRow = fillBlock.LastSampleRow;
            // The drag exists only if mouse capture succeeds. This DispatcherTimer constructor
            // starts the timer at once.
            isFillDragging = FillHandle.CaptureMouse();
            if (!isFillDragging)
            {
                return;
            }
            fillScrollTimer = new DispatcherTimer(
                FillScrollInterval,
                DispatcherPriority.Input,
                (timer, args) => UpdateFillTarget(),
                Dispatcher);
        }
        private void OnFillHandleMouseMove(object sender, MouseEventArgs e)
        {
            if (isFillDragging)
            {
                UpdateFillTarget();
            }
        }
        private void OnFillHandleMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!isFillDragging)
            {
                return;
            }
            e.Handled = true;
            // The request is built before EndFillDrag because EndFillDrag calls UpdateFillHandle,
            // which replaces fillBlock. Holding Ctrl at release chooses the alternate mode; an
            // empty request, such as releasing inside the sample rows, raises nothing.
            var request = fillBlock.WithTarget(fillTargetRow, Keyboard.Modifiers == ModifierKeys.Control);
            EndFillDrag();
            if (!request.IsEmpty)
            {
                SeriesFillRequested?.Invoke(this, new TableSeriesFillEventArgs(request));
            }
        }
        /// <summary>
        /// Also ends the drag when something else takes the capture. The capture release inside
        /// EndFillDrag lands here too, but the flag is already false by then.
        /// </summary>
        private void OnFillHandleLostCapture(object sender, MouseEventArgs e)
        {
            EndFillDrag();
        }
        /// <summary>
        /// Escape ends the drag without raising SeriesFillRequested.
        /// </summary>
        private void OnFillDragKeyDown(object sender, KeyEventArgs e)
        {
            if (isFillDragging && e.Key == Key.Escape)
            {
                EndFillDrag();
                e.Handled = true;
            }
        }
        private void EndFillDrag()
        {
            if (!isFillDragging)
            {
                return;
            }
            // The flag is cleared before the capture is released, so the re-entrant
            // LostMouseCapture returns immediately.
            isFillDragging = false;
            fillScrollTimer?.Stop();
            fillScrollTimer = null;
            FillPreviewFrame.Visibility = Visibility.Collapsed;
            FillHandle.ReleaseMouseCapture();
            UpdateFillHandle();
        }
        private void UpdateFillTarget()
        {
            // Ends the drag if the table changed so that the block no longer fits.
            if (! isFillDragging || State == null || ! IsFillBlockCurrent())
            {
                EndFillDrag();
                return;
            }
            var viewport = GetRowsViewport();
            var cursor = Mouse.GetPosition(FillHandleLayer);
            ScrollFillTargetIntoView(cursor.Y, viewport);
            // The sample point is clamped one unit inside the viewport and taken just left of the
            // handle, inside the last block column, so only the pointer's height matters. A miss
            // keeps the previous target row.
            double sampleY = Math.Max(viewport.Top + 1, Math.Min(cursor.Y, viewport.Bottom - 1));
            var sample = FillHandleLayer.TranslatePoint(new Point(Canvas.GetLeft(FillHandle) - 2, sampleY), TableGrid);
            var row = FindAncestor<DataGridRow>(
                TableGrid.InputHitTest(sample) as DependencyObject);
            if (row?.Item is TableRow tableRow && tableRow.Index >= 0)
            {
                fillTargetRow = tableRow.Index;
            }
            ShowFillPreviewFrame(viewport);
        }
        /// <summary>
        /// Beyond the viewport edge it scrolls one visible row per call past the current target,
        /// skipping hidden rows. For example, with target 10 and row 11 hidden, row 12 is scrolled
        /// in. UpdateLayout realizes it before the hit test that follows.
        /// </summary>
        private void ScrollFillTargetIntoView(double cursorY, Rect viewport)
        {
            int step = cursorY > viewport.Bottom ? 1 : cursorY < viewport.Top ? -1 : 0;
            if (step == 0)
            {
                return;
            }
            int target = fillTargetRow + step;
            while (target >= 0 && target < State.Rows.Count && !State.Rows[target].Visible)
            {
                target += step;
            }
            if (target < 0 || target >= State.Rows.Count)
            {
                return;
            }
            TableGrid.ScrollIntoView(State.Rows[target]);
            TableGrid.UpdateLayout();
        }
        private void ShowFillPreviewFrame(Rect viewport)
        {
            var bounds = GetFillPreviewBounds(viewport);
            // Clipped to the viewport; a frame with no area left is hidden.
            bounds.Intersect(viewport);
            bool visible = !bounds.IsEmpty && bounds.Width > 0 && bounds.Height > 0;
            FillPreviewFrame.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
            {
                return;
            }
            Canvas.SetLeft(FillPreviewFrame, bounds.Left);
            Canvas.SetTop(FillPreviewFrame, bounds.Top);
            FillPreviewFrame.Width = bounds.Width;
            FillPreviewFrame.Height = bounds.Height;
        }
        /// <summary>
        /// Geometry uses the non-alternate request because only the covered rows matter. Upward,
        /// the frame runs from the target row's top to the first sample row's top; downward, from
        /// the last sample row's bottom to the target row's bottom. For example, sample rows 5 to 6
        /// and target 10 cover the bottom of row 6 to the bottom of row 10. Sample rows scrolled
        /// away fall back to viewport edges.
        /// </summary>
        private Rect GetFillPreviewBounds(Rect viewport)
        {
            var request = fillBlock.WithTarget(fillTargetRow, isAlternateMode: false);
            var leftCell = GetCellContainer(fillTargetRow, GetEdgeColumn(fillBlock.Columns, isLast: false));
            var rightCell = GetCellContainer(fillTargetRow, GetEdgeColumn(fillBlock.Columns, isLast: true));
            if (request.IsEmpty || rightCell == null)
            {
                return Rect.Empty;
            }
            // When the leftmost block cell is scrolled off, the frame starts at the viewport's
            // left edge.
            var left = leftCell == null
                ? viewport.Left
                : leftCell.TranslatePoint(new Point(0, 0), FillHandleLayer).X;
            var right = rightCell.TranslatePoint(new Point(rightCell.ActualWidth, 0), FillHandleLayer);
            return request.IsUpward
                ? new Rect(new Point(left, right.Y), new Point(right.X, GetSampleEdgeY(request.FirstSampleRow, isBottomEdge: false) ?? viewport.Bottom))
                : new Rect(new Point(left, GetSampleEdgeY(request.LastSampleRow, isBottomEdge: true) ?? viewport.Top),
                    new Point(right.X, right.Y + rightCell.ActualHeight));
        }
        /// <summary>
        /// Null when the row container is not realized or collapsed, so the caller substitutes a
        /// viewport edge.
        /// </summary>
        private double? GetSampleEdgeY(int rowIndex, bool isBottomEdge)
        {
            var row = TableGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (row == null || !row.IsVisible)
            {
                return null;
            }
            return row.TranslatePoint(new Point(0, isBottomEdge ? row.ActualHeight : 0), FillHandleLayer).Y;
        }
        private void OnPreparingCellForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
        {
            // Remembered even for non-formula cells, since IsFormulaEditing checks the text later,
            // not whether a formula existed.
            formulaEditor = e.EditingElement as TextBox;
            if (formulaEditor == null)
            {
                return;
            }
            // Any typing clears a previous validation mark.
            formulaEditor.TextChanged += ClearFormulaError;
            var row = e.Row.Item as TableRow;
            if (!(e.Column is MainTableViewColumn column) || row == null || !ReferenceEquals(row.Table, AppServices.my_dataGridView_main))
            {
                return;
            }
            // For a main-table cell with a stored formula, the editor shows the formula instead of
            // the value, selected so typing replaces it.
            var formula = MainTableCellFormulaService.Get(row.Table, AppServices.models_store.GetByIndex(row.Index), column.State.Index);
            if (formula == null)
            {
                return;
            }
            formulaEditor.Text = formula.Formula;
            formulaEditor.SelectAll();
        }
        /// <summary>
        /// True only while the editor is loaded and its current text is an expression; reference
        /// clicks depend on this.
        /// </summary>
        private bool IsFormulaEditing()
        {
            return formulaEditor != null && formulaEditor.IsLoaded && MainTableExpressionService.IsExpression(formulaEditor.Text);
        }
        /// <summary>
        /// Text that is not an expression always passes. An expression with a validation error gets
        /// a thick crimson border and an open tooltip, and false cancels the commit, so the editor
        /// stays open.
        /// </summary>
        private static bool IsFormulaEditValid(TextBox editor)
        {
            if (editor == null || !MainTableExpressionService.IsExpression(editor.Text))
            {
                return true;
            }
            var error = MainTableExpressionService.GetValidationError(editor.Text);
            if (error.Length == 0)
            {
                return true;
            }
            editor.BorderThickness = new Thickness(2);
            editor.BorderBrush = System.Windows.Media.Brushes.Crimson;
            editor.ToolTip = new ToolTip { Content = error, PlacementTarget = editor, IsOpen = true, StaysOpen = false };
            return false;
        }
        /// <summary>
        /// Clearing the local values returns the border to whatever the style supplies.
        /// </summary>
        private static void ClearFormulaError(object sender, TextChangedEventArgs e)
        {
            var editor = (TextBox)sender;
            var tip = editor.ToolTip as ToolTip;
            if (tip != null)
            {
                tip.IsOpen = false;
            }
            editor.ToolTip = null;
            editor.ClearValue(Control.BorderThicknessProperty);
            editor.ClearValue(Control.BorderBrushProperty);
        }
        /// <summary>
        /// While a formula is being typed, clicking another cell or a column header inserts that
        /// column's reference instead of changing the selection; clicks inside the editor behave
        /// normally.
        /// </summary>
        private void OnFormulaReferenceClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsFormulaEditing())
            {
                return;
            }
            var source = e.OriginalSource as DependencyObject;
            if (FindAncestor<TextBox>(source) == formulaEditor)
            {
                return;
            }
            var cell = FindAncestor<DataGridCell>(source);
            var header = FindAncestor<DataGridColumnHeader>(source);
            DataGridColumn isolatedWidthColumn = cell?.Column ?? header?.Column;
            if (!(isolatedWidthColumn is MainTableViewColumn column))
            {
                return;
            }
            // The flag is set even when no reference is available, so the matching mouse-up is
            // still ignored.
            e.Handled = true;
            formulaReferenceClicked = true;
            string reference = MainTableCellFormulaService.GetColumnReference(State, column.State.Index);
            if (reference != null)
            {
                InsertFormulaReference(reference);
            }
        }
        /// <summary>
        /// Reads and resets in one step, so the flag affects exactly one mouse-up.
        /// </summary>
        private bool ConsumeFormulaReferenceClick()
        {
            bool result = formulaReferenceClicked;
            formulaReferenceClicked = false;
            return result;
        }
        /// <summary>
        /// Replaces the current selection with the reference and puts the caret after it. For
        /// example, "=a+b" with "b" selected (start 3, length 1) and a four-character reference
        /// becomes "=a+" plus the reference, with the caret at 7.
        /// </summary>
        private void InsertFormulaReference(string reference)
        {
            int start = formulaEditor.SelectionStart;
            formulaEditor.Text = formulaEditor.Text.Remove(start, formulaEditor.SelectionLength).Insert(start, reference);
            formulaEditor.SelectionStart = start + reference.Length;
            formulaEditor.Focus();
        }
        /// <summary>
        /// Paired means either the evaluated column itself or a value column whose evaluated
        /// partner is visible.
        /// </summary>
        private static bool IsPairedColumn(TableColumn column)
        {
            return MainTableEvaluatedColumnsService.IsEvaluatedColumn(column)
                || MainTableEvaluatedColumnsService.HasVisibleEvaluatedColumn(column);
        }
        /// <summary>
        /// Paired headers show only a short dim value or evaluated label; the group title drawn
        /// above carries the column name.
        /// </summary>
        private static object GetPairedColumnHeader(TableColumn column)
        {
            string text = MainTableEvaluatedColumnsService.IsEvaluatedColumn(column)
                ? MainTableEvaluatedColumnsService.GetEvaluatedLabel()
                : MainTableEvaluatedColumnsService.GetValueLabel();
            return new TextBlock
            {
                Text = text,
                ToolTip = column.ToolTipText,
                FontWeight = FontWeights.Normal,
                Foreground = System.Windows.Media.Brushes.DimGray,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextAlignment = TextAlignment.Center
            };
        }
        /// <summary>
        /// Bottom alignment keeps the short label clear of the group title border, which is placed
        /// at the header's top.
        /// </summary>
        private static void SetPairedHeaderStyle(Style style, TableColumn column)
        {
            if (!IsPairedColumn(column))
            {
                return;
            }
            style.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Bottom));
        }
        /// <summary>
        /// Height of each group title border; it is also reused as the model preview icon width.
        /// </summary>
        private const double GroupTitleHeight = 24;
        /// <summary>
        /// Built from every title's position, size, clip, text and colours. LayoutUpdated fires
        /// very often, and the layer is rebuilt only when this string changes.
        /// </summary>
        private string groupTitlesSignature = "";
        private void OnGroupTitlesLayoutUpdated(object sender, EventArgs e)
        {
            UpdateColumnGroupTitles();
        }
        /// <summary>
        /// Titles are rebuilt on each layout pass but applied only on a change. That also stops the
        /// layer update from re-triggering itself through the LayoutUpdated it causes. With no
        /// paired columns the list is empty, which clears the layer once.
        /// </summary>
        private void UpdateColumnGroupTitles()
        {
            List<Border> titles = new List<Border>();
            if (State != null && !State.IsDisposed && HasPairedColumns())
            {
                titles = CreateGroupTitles();
            }
            string signature = string.Join("|", titles.Select(GetGroupTitleSignature));
            if (signature == groupTitlesSignature)
            {
                return;
            }
            groupTitlesSignature = signature;
            ColumnGroupTitleLayer.Children.Clear();
            foreach (Border title in titles)
            {
                ColumnGroupTitleLayer.Children.Add(title);
            }
        }
        private bool HasPairedColumns()
        {
            return State.Columns.Any(MainTableEvaluatedColumnsService.HasVisibleEvaluatedColumn);
        }
        /// <summary>
        /// Each value column with a visible evaluated partner gets one title, and the partner is
        /// found by its state index in TableGrid.Columns.
        /// </summary>
        private List<Border> CreateGroupTitles()
        {
            List<Border> titles = new List<Border>();
            Dictionary<DataGridColumn, DataGridColumnHeader> headers = GetColumnHeaders();
            foreach (MainTableViewColumn property in TableGrid.Columns.OfType<MainTableViewColumn>())
            {
                if (!MainTableEvaluatedColumnsService.HasVisibleEvaluatedColumn(property.State))
                {
                    continue;
                }
                TableColumn result = MainTableEvaluatedColumnsService.GetEvaluatedColumn(property.State);
                Border title = CreateGroupTitle(property, (MainTableViewColumn)TableGrid.Columns[result.Index], headers);
                if (title != null)
                {
                    titles.Add(title);
                }
            }
            return titles;
        }
        private static string GetGroupTitleSignature(Border title)
        {
            return string.Join(";",
                Canvas.GetLeft(title).ToString("F1"),
                Canvas.GetTop(title).ToString("F1"),
                title.Width.ToString("F1"),
                title.Clip.Bounds.ToString(),
                ((TextBlock)title.Child).Text,
                ((TextBlock)title.Child).Foreground,
                title.Background);
        }
        /// <summary>
        /// Only realized, visible headers are mapped; a header virtualized off-screen is simply
        /// missing.
        /// </summary>
        private Dictionary<DataGridColumn, DataGridColumnHeader> GetColumnHeaders()
        {
            Dictionary<DataGridColumn, DataGridColumnHeader> headers = new Dictionary<DataGridColumn, DataGridColumnHeader>();
            DataGridColumnHeadersPresenter presenter = FindVisualChildren<DataGridColumnHeadersPresenter>(TableGrid).FirstOrDefault();
            if (presenter == null)
            {
                return headers;
            }
            foreach (DataGridColumnHeader header in FindVisualChildren<DataGridColumnHeader>(presenter))
            {
                if (header.Column != null && header.IsVisible)
                {
                    headers[header.Column] = header;
                }
            }
            return headers;
        }
        /// <summary>
        /// The title spans both headers. If one is off-screen, its edge is estimated from the other
        /// header's position and the column widths. For example, headers at x=100 (width 80) and
        /// x=180 (width 60) give left 99 and width 141. If the visible area starts at 150, the clip
        /// begins at 51. Nothing is drawn when nothing is visible.
        /// </summary>
        private Border CreateGroupTitle(MainTableViewColumn property, MainTableViewColumn evaluated, Dictionary<DataGridColumn, DataGridColumnHeader> headers)
        {
            DataGridColumnHeader propertyHeader;
            DataGridColumnHeader evaluatedHeader;
            headers.TryGetValue(property, out propertyHeader);
            headers.TryGetValue(evaluated, out evaluatedHeader);
            if (propertyHeader == null && evaluatedHeader == null)
            {
                return null;
            }
            // Shifting left by one unit lets the title's left border overlap the header's edge.
            double groupLeft = propertyHeader != null ? GetLayerPosition(propertyHeader).X : GetLayerPosition(evaluatedHeader).X - property.ActualWidth;
            double groupRight = evaluatedHeader != null ? GetLayerPosition(evaluatedHeader).X + evaluatedHeader.ActualWidth : groupLeft + propertyHeader.ActualWidth + evaluated.ActualWidth;
            double left = groupLeft - 1;
            double width = groupRight - left;
            double visibleLeft = GetGroupTitleVisibleLeft(property) - left;
            if (width <= 0 || visibleLeft >= width)
            {
                return null;
            }
            Border title = CreateGroupTitleBorder(property.State, width);
            title.Clip = new RectangleGeometry(new Rect(Math.Max(0, visibleLeft), 0, width, GroupTitleHeight));
            Canvas.SetLeft(title, left);
            Canvas.SetTop(title, GetLayerPosition(propertyHeader ?? evaluatedHeader).Y);
            return title;
        }
        private Point GetLayerPosition(UIElement element)
        {
            return element.TransformToVisual(ColumnGroupTitleLayer).Transform(new Point(0, 0));
        }
        /// <summary>
        /// Frozen columns start at the cells panel offset; scrolling columns start after the total
        /// width of visible frozen columns, so titles are clipped where frozen columns cover them.
        /// </summary>
        private double GetGroupTitleVisibleLeft(MainTableViewColumn property)
        {
            double viewportLeft = TableGrid.CellsPanelHorizontalOffset;
            if (property.IsFrozen)
            {
                return viewportLeft;
            }
            return viewportLeft + TableGrid.Columns.Where(column => column.IsFrozen && column.Visibility == Visibility.Visible).Sum(column => column.ActualWidth);
        }
        /// <summary>
        /// Uses the value column's header back colour, or white when it is empty; the text turns
        /// gray when calculation is disabled, like the plain header text.
        /// </summary>
        private Border CreateGroupTitleBorder(TableColumn column, double width)
        {
            System.Drawing.Color background = column.Header.Style.BackColor;
            return new Border
            {
                Width = width,
                Height = GroupTitleHeight,
                BorderBrush = GroupTitleBorderBrush,
                SnapsToDevicePixels = true,
                BorderThickness = new Thickness(1, 0, 1, 1),
                Background = background.IsEmpty
                    ? System.Windows.Media.Brushes.White
                    : new SolidColorBrush(System.Windows.Media.Color.FromArgb(background.A, background.R, background.G, background.B)),
                Child = new TextBlock
                {
                    Text = column.DisplayTitle,
                    FontWeight = FontWeights.SemiBold,
                    FontFamily = TableGrid.FontFamily,
                    FontSize = TableGrid.FontSize,
                    Margin = new Thickness(6, 0, 6, 0),
                    Foreground = column.Header.IsCalculationEnabled
                        ? System.Windows.Media.Brushes.Black
                        : System.Windows.Media.Brushes.Gray,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
        }

        internal TableSearchResult<TableCell> SearchResult { get; private set; }

        /// <summary>
        /// Invalidates every realized cell presenter so they redraw after the result changes.
        /// </summary>
        internal void SetSearchResult(TableSearchResult<TableCell> result)
        {
            SearchResult = result;
            foreach (var presenter in FindVisualChildren<MainTableCellPresenter>(TableGrid))
            {
                presenter.InvalidateVisual();
            }
        }
        /// <summary>
        /// Sets the grid's current cell and the state's current cell and selection; the state
        /// selection later reaches the grid through RefreshView.
        /// </summary>
        internal void ShowCell(TableCell cell)
        {
            if (State == null || cell == null || cell.RowIndex < 0 || cell.ColumnIndex < 0 || cell.ColumnIndex >= TableGrid.Columns.Count)
            {
                return;
            }
            var column = TableGrid.Columns[cell.ColumnIndex];
            TableGrid.ScrollIntoView(cell.OwningRow, column);
            TableGrid.CurrentCell = new DataGridCellInfo(cell.OwningRow, column);
            State.CurrentCell = cell;
            State.SetSelection(new[] { cell });
        }

        public TableState State { get; private set; }
        public event EventHandler<TablePointerEventArgs> CellPointer;
        public event EventHandler<TableEditEventArgs> EditCommitted;
        public event EventHandler<TableDropEventArgs> FilesDropped;
        public event EventHandler LayoutChanged;

        /// <summary>
        /// Selection at edit start; a committed value is applied to all of these cells, even if the
        /// grid selection changes while editing.
        /// </summary>
        private TableCell[] editSelection = Array.Empty<TableCell>();

        public MainTableView() : this(new MainTablePreviewService(null, null))
        {
        }

        internal MainTableView(MainTablePreviewService previews)
        {
            this.previews = previews ?? throw new ArgumentNullException(nameof(previews));
            InitializeComponent();

            // Passing true receives the row header thumb drag events even after the grid has
            // marked them handled.
            TableGrid.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnRowResizeDelta), true);
            TableGrid.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnRowResizeCompleted), true);
            // Arrows and the fill handle are positioned in grid coordinates, so both are redone on
            // every size change.
            TableGrid.SizeChanged += (sender, e) => { UpdateTreeArrows(); PlaceFillHandle(); };
            TableGrid.LayoutUpdated += OnGroupTitlesLayoutUpdated;
            TableGrid.PreviewKeyDown += OnHiddenRowEnterKeyDown;
        }

        public void Initialize(TableState state)
        {
            // The state supplies the rows, columns and selection. Its Schedule runs actions at
            // Background priority, and its CommitEdit goes through this grid, so the state can
            // commit a pending edit before it acts.
            State = state ?? throw new ArgumentNullException(nameof(state));
            State.Changed += OnStateChanged;
            State.ColumnsChanged += OnColumnsChanged;
            State.SelectionChanged += OnStateChanged;
            Settings.Default.PropertyChanged += OnTableFontSettingChanged;
            State.Schedule = action => Dispatcher.BeginInvoke(action, DispatcherPriority.Background);
            State.CommitEdit = CommitEdit;
            TableGrid.ItemsSource = state.Rows;
            RebuildColumns();
            ApplyTableLayout();
        }
        /// <summary>
        /// Commits the cell first, then the row; false if either is rejected, for example by an
        /// invalid formula.
        /// </summary>
        private bool CommitEdit()
        {
            if (!TableGrid.CommitEdit(DataGridEditingUnit.Cell, true))
            {
                return false;
            }
            return TableGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }
        private void OnColumnsChanged(object sender, EventArgs e)
        {
            // Marked before the shared refresh path, so the queued RefreshView rebuilds the
            // columns.
            columnsPending = true;
            OnStateChanged(sender, e);
        }
        private void OnStateChanged(object sender, EventArgs e)
        {
            // At most one refresh is queued; nothing is queued after the state is disposed or
            // while the dispatcher shuts down.
            if (refreshPending || State.IsDisposed || Dispatcher.HasShutdownStarted)
            {
                return;
            }

            refreshPending = true;
            Dispatcher.BeginInvoke(new Action(RefreshView), DispatcherPriority.DataBind);
        }
        private void RefreshView()
        {
            // Cleared first so changes raised during this refresh queue another one.
            refreshPending = false;
            if (State.IsDisposed)
            {
                return;
            }

            synchronizing = true;
            try
            {
                if (columnsPending)
                {
                    RebuildColumns();
                    columnsPending = false;
                }

                Visibility = State.Visible ? Visibility.Visible : Visibility.Collapsed;
                IsEnabled = State.Enabled;
                ValidateCursorPreviewRow();
                TableGrid.IsReadOnly = State.ReadOnly;
                ApplyTableLayout();
                // Realized rows are recycled by virtualization, so appearance is applied to each
                // on refresh as well as in OnLoadingRow.
                foreach (DataGridRow row in FindVisualChildren<DataGridRow>(TableGrid))
                {
                    ApplyRowAppearance(row);
                }
                SynchronizeSelection();
                UpdateTreeArrows();
                foreach (MainTableCellPresenter presenter in FindVisualChildren<MainTableCellPresenter>(TableGrid))
                {
                    presenter.Refresh();
                }
                RefreshTreePresenters();
                // Queued at Loaded priority so the handle is placed after the new layout has
                // produced cell containers.
                Dispatcher.BeginInvoke(new Action(UpdateFillHandle), DispatcherPriority.Loaded);
            }
            finally
            {
                synchronizing = false;
            }
        }

        private void RebuildColumns()
        {
            // The frozen count is reset before clearing, since a count larger than the column list
            // is not accepted.
            TableGrid.FrozenColumnCount = 0;
            TableGrid.Columns.Clear();
            foreach (TableColumn state in State.Columns)
            {
                MainTableViewColumn column = new MainTableViewColumn(state, previews)
                {
                    Header = GetColumnHeader(state),
                    IsReadOnly = state.ReadOnly,
                    Width = new DataGridLength(state.Width),
                    MinWidth = 1,
                    HeaderStyle = CreateHeaderStyle(state),
                    Visibility = state.Visible ? Visibility.Visible : Visibility.Collapsed
                };
                TableGrid.Columns.Add(column);
            }
            foreach (TableColumn state in State.Columns.OrderBy(column => column.DisplayIndex))
            {
                // Display indexes are assigned in ascending order, so each assignment lands in its
                // final slot. The lookup by state.Index expects each column's Index to equal its
                // position in State.Columns.
                TableGrid.Columns[state.Index].DisplayIndex = state.DisplayIndex;
            }
            AddTreeColumn();
        }
        /// <summary>
        /// Header choice: paired columns get a short label, the main table's model preview and
        /// drawing columns get icons, and all others get wrapped, trimmed title text limited to 48
        /// units high.
        /// </summary>
        private object GetColumnHeader(TableColumn column)
        {
            if (IsPairedColumn(column))
            {
                return GetPairedColumnHeader(column);
            }
            if (ReferenceEquals(column.Table, AppServices.my_dataGridView_main) && column.Index == AppServices.columns.model_preview)
            {
                return new System.Windows.Controls.Image
                {
                    Source = (ImageSource)TableGrid.FindResource("ModelCubeIcon"),
                    Width = GroupTitleHeight,
                    Height = 26,
                    ToolTip = column.HeaderText,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
            }
            if (ReferenceEquals(column.Table, AppServices.my_dataGridView_main) && column.Index == AppServices.columns.has_drawing)
            {
                return new TextBlock
                {
                    Style = (Style)TableGrid.FindResource("DrawingPreviewHeaderGlyphStyle"),
                    ToolTip = column.ToolTipText
                };
            }
            return new TextBlock
            {
                Text = column.DisplayTitle,
                ToolTip = column.ToolTipText,
                Foreground = column.Header.IsCalculationEnabled
                    ? System.Windows.Media.Brushes.Black
                    : System.Windows.Media.Brushes.Gray,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxHeight = 48,
                LineHeight = 16,
                LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                TextAlignment = TextAlignment.Center
            };
        }
        private void ApplyTableLayout()
        {
            GridRenderer.ApplyTableFont(TableGrid, GridRenderer.GetTableFont(false));
            // The tree column is displayed first, so it counts as one more frozen column, capped
            // at the number of grid columns.
            TableGrid.FrozenColumnCount = Math.Min(State.FrozenColumnCount + GetTreeColumnOffset(), TableGrid.Columns.Count);
        }
        /// <summary>
        /// A per-row height wins, then a positive table row height; NaN leaves the row sized
        /// automatically.
        /// </summary>
        private double GetRowHeight(TableRow item)
        {
            if (item != null && item.Height.HasValue)
            {
                return item.Height.Value;
            }
            return State.RowHeight > 0 ? State.RowHeight : double.NaN;
        }
        private Style CreateHeaderStyle(TableColumn column)
        {
            // Based on the grid's default header style, so only the back colour, tooltip,
            // automation name and paired alignment are added per column.
            Style style = new Style(typeof(DataGridColumnHeader), (Style)TableGrid.FindResource(typeof(DataGridColumnHeader)));
            System.Drawing.Color color = column.Header.Style.BackColor;
            if (!color.IsEmpty)
            {
                style.Setters.Add(new Setter(Control.BackgroundProperty,
                    new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B))));
            }
            style.Setters.Add(new Setter(ToolTipProperty, column.ToolTipText));
            style.Setters.Add(new Setter(AutomationProperties.NameProperty, column.DisplayTitle));
            SetPairedHeaderStyle(style, column);
            return style;
        }

        private void SynchronizeSelection()
        {
            // Only cells in visible rows and columns are compared and applied, so hidden cells in
            // the state selection never reach the grid.
            var selected = State.SelectedCells.Where(IsShownCell).ToList();
            if (!selectionResetPending && new HashSet<TableCell>(GetGridSelectedCells()).SetEquals(selected))
            {
                return;
            }
            selectionResetPending = false;
            SetGridSelection(selected);
        }

        private void SetGridSelection(List<TableCell> selected)
        {
            TableGrid.SelectedCells.Clear();
            // Rows flagged Selected are added as whole items; remaining cells are added one by
            // one.
            HashSet<TableRow> fullRows = new HashSet<TableRow>(selected
                .Select(cell => cell.OwningRow)
                .Distinct()
                .Where(row => row.Selected));
            foreach (TableRow row in fullRows)
            {
                TableGrid.SelectedItems.Add(row);
            }
            foreach (TableCell cell in selected.Where(cell => !fullRows.Contains(cell.OwningRow)))
            {
                TableGrid.SelectedCells.Add(new DataGridCellInfo(cell.OwningRow, TableGrid.Columns[cell.ColumnIndex]));
            }
        }

        /// <summary>
        /// Maps grid cells back to state cells through each column's state index; cells of the tree
        /// column are skipped.
        /// </summary>
        private IEnumerable<TableCell> GetGridSelectedCells()
        {
            return TableGrid.SelectedCells
                .Where(cell => cell.IsValid && cell.Item is TableRow && cell.Column is MainTableViewColumn)
                .Select(cell => ((TableRow)cell.Item).Cells[((MainTableViewColumn)cell.Column).State.Index])
                .Where(IsShownCell);
        }

        private static bool IsShownCell(TableCell cell)
        {
            return cell.RowIndex >= 0 && cell.OwningColumn.Visible && cell.OwningRow.Visible;
        }

        /// <summary>
        /// Отвязывает состояние от WPF-коллекций при освобождении сети форм.
        /// </summary>
        public void Dispose()
        {
            // The settings object outlives this control, so its subscription is removed first. The
            // preview, drag and window hooks go next, and the state part runs only if Initialize
            // was called.
            Settings.Default.PropertyChanged -= OnTableFontSettingChanged;
            TableGrid.LayoutUpdated -= OnGroupTitlesLayoutUpdated;
            CloseCursorPreview();
            EndFillDrag();
            DetachPreviewOwner();
            previews.Dispose();
            if (State == null)
            {
                return;
            }

            State.Changed -= OnStateChanged;
            State.ColumnsChanged -= OnColumnsChanged;
            State.SelectionChanged -= OnStateChanged;
            TableGrid.ItemsSource = null;
        }

        private void OnSelectionChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Grid selection changes caused by RefreshView are not written back to the state.
            if (synchronizing || State == null)
            {
                return;
            }

            // A click that only selected tree column cells is undone by forcing the grid back to
            // the state selection on the next refresh.
            if (e.AddedCells.Count > 0 && e.AddedCells.All(cell => cell.Column is TreeColumn))
            {
                selectionResetPending = true;
                OnStateChanged(this, EventArgs.Empty);
                return;
            }
            if (TableGrid.CurrentCell.IsValid && TableGrid.CurrentCell.Item is TableRow row &&
                TableGrid.CurrentCell.Column is MainTableViewColumn column)
            {
                State.CurrentCell = row.Cells[column.State.Index];
            }
            // Otherwise the grid's current cell and visible selection become the state's.
            State.SetSelection(GetGridSelectedCells());
        }

        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            CloseCursorPreview();
            // Snapshot for OnCellEditEnding; editing also suppresses hover previews through
            // IsCurrentCellInEditMode.
            editSelection = State.SelectedCells.ToArray();
            State.IsCurrentCellInEditMode = true;
        }

        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // An invalid formula cancels the commit and keeps the editor open; edit mode is not
            // cleared in that case.
            if (e.EditAction == DataGridEditAction.Commit && !IsFormulaEditValid(e.EditingElement as TextBox))
            {
                e.Cancel = true;
                return;
            }
            formulaEditor = null;
            State.IsCurrentCellInEditMode = false;
            // Cancelled edits and value-list editors with no value chosen raise nothing.
            if (e.EditAction != DataGridEditAction.Commit || IsUnchangedValueChoice(e.EditingElement))
            {
                return;
            }

            var row = (TableRow)e.Row.Item;
            int column = ((MainTableViewColumn)e.Column).State.Index;
            // With an empty snapshot only the edited cell receives the text.
            var cells = editSelection.Length == 0 ? new[] { row.Cells[column] } : editSelection;
            EditCommitted?.Invoke(this, new TableEditEventArgs(cells, GetEditedText(e.EditingElement)));
            // A refresh is queued so the grid shows what the state holds after the handlers ran.
            OnStateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Value-list editors report their own text; any other non-TextBox editor yields an empty
        /// string.
        /// </summary>
        private static string GetEditedText(FrameworkElement editor)
        {
            if (editor is MainTableValueListEditor valueEditor)
            {
                return valueEditor.GetEditedText();
            }
            return (editor as TextBox)?.Text ?? "";
        }

        private static bool IsUnchangedValueChoice(FrameworkElement editor)
        {
            return editor is MainTableValueListEditor valueEditor && !valueEditor.IsValueChosen;
        }

        private void OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            ApplyRowAppearance(e.Row);
        }
        private void ApplyRowAppearance(DataGridRow row)
        {
            TableRow item = row.Item as TableRow;
            row.Header = CreateRowHeader(item);
            // A row without a TableRow item stays visible.
            row.Visibility = item == null || item.Visible ? Visibility.Visible : Visibility.Collapsed;
            row.Height = GetRowHeight(item);
            // Only main-table rows map to a model; other tables get the row font for a null model.
            var model = ReferenceEquals(item?.Table, AppServices.my_dataGridView_main) ? AppServices.models_store.GetByIndex(item.Index) : null;
            GridRenderer.ApplyTableFont(row, GridRenderer.GetRowFont(model));
        }
        private void OnRowResizeDelta(object sender, DragDeltaEventArgs e)
        {
            // Clearing a fixed row height during the drag lets the row follow the cells presenter
            // height that the gripper drag changes.
            DataGridRow row = GetResizedRow(e.OriginalSource as Thumb);
            if (row != null)
            {
                row.Height = double.NaN;
            }
        }
        private void OnRowResizeCompleted(object sender, DragCompletedEventArgs e)
        {
            DataGridRow row = GetResizedRow(e.OriginalSource as Thumb);
            if (row == null)
            {
                return;
            }
            DataGridCellsPresenter cells = FindVisualChildren<DataGridCellsPresenter>(row).FirstOrDefault();
            // Height is the dragged presenter height plus the row's extra chrome. For example,
            // presenter Height 30, row ActualHeight 32 and presenter ActualHeight 31 give 31. The
            // presenter value is then cleared, so the row height comes from the state again.
            double height = GetDraggedRowHeight(row, cells);
            cells?.ClearValue(FrameworkElement.HeightProperty);
            // A cancelled drag or a missing height restores the row from the state instead of
            // saving.
            if (e.Canceled || double.IsNaN(height) || !(row.Item is TableRow tableRow))
            {
                ApplyRowAppearance(row);
                return;
            }
            // Saved through the layout service, rounded to whole units.
            MainTableLayoutService.SetRowHeight(State, tableRow.Index, (int)Math.Round(height));
        }
        private static double GetDraggedRowHeight(DataGridRow row, DataGridCellsPresenter cells)
        {
            if (cells == null || double.IsNaN(cells.Height))
            {
                return double.NaN;
            }
            return cells.Height + Math.Max(0, row.ActualHeight - cells.ActualHeight);
        }
        /// <summary>
        /// The top gripper resizes the row above. For example, the top gripper of row 5 resizes row
        /// 4, and that of row 0 resizes nothing.
        /// </summary>
        private DataGridRow GetResizedRow(Thumb thumb)
        {
            if (State == null || thumb == null)
            {
                return null;
            }
            var header = FindAncestor<DataGridRowHeader>(thumb);
            var item = header?.DataContext as TableRow;
            if (item == null)
            {
                return null;
            }
            int index = thumb.Name == "PART_TopHeaderGripper" ? item.Index - 1 : item.Index;
            if (index < 0 || index >= State.Rows.Count)
            {
                return null;
            }
            return TableGrid.ItemContainerGenerator.ContainerFromItem(State.Rows[index]) as DataGridRow;
        }
        /// <summary>
        /// Only table font settings trigger a refresh.
        /// </summary>
        private void OnTableFontSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (GridRenderer.IsTableFontSetting(e.PropertyName))
            {
                OnStateChanged(sender, e);
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse-up that ends a reference insertion does nothing else.
            if (ConsumeFormulaReferenceClick())
            {
                return;
            }
            var cell = FindAncestor<DataGridCell>(e.OriginalSource as DependencyObject);
            var header = FindAncestor<DataGridColumnHeader>(e.OriginalSource as DependencyObject);
            var rowHeader = FindAncestor<DataGridRowHeader>(e.OriginalSource as DependencyObject);
            if (e.ChangedButton == MouseButton.Right)
            {
                CloseCursorPreview();
            }
            if (TryOpenPreviewViewer(cell, e))
            {
                return;
            }
            // Cells report any button; column and row headers report only right clicks, with -1
            // for the missing row or column.
            if (cell?.DataContext is TableRow row && cell.Column is MainTableViewColumn column)
            {
                CellPointer?.Invoke(this, new TablePointerEventArgs(row.Index, column.State.Index, e.ChangedButton));
            }
            else if (header?.Column is MainTableViewColumn headerColumn && e.ChangedButton == MouseButton.Right)
            {
                CellPointer?.Invoke(this, new TablePointerEventArgs(-1, headerColumn.State.Index, e.ChangedButton));
            }
            else if (rowHeader?.DataContext is TableRow rowFromHeader && e.ChangedButton == MouseButton.Right)
            {
                CellPointer?.Invoke(this, new TablePointerEventArgs(rowFromHeader.Index, -1, e.ChangedButton));
            }
            // Column resizing ends with a left mouse-up, so the layout is saved and the fill
            // handle moved here.
            if (e.ChangedButton == MouseButton.Left)
            {
                SaveColumnLayout();
                PlaceFillHandle();
            }
        }
        private void OnColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            SaveColumnLayout();
        }
        private void SaveColumnLayout()
        {
            // Skipped during refresh, because reading column widths then would echo the state's
            // own values back.
            if (synchronizing || State == null)
            {
                return;
            }

            foreach (MainTableViewColumn column in TableGrid.Columns.OfType<MainTableViewColumn>())
            {
                // Hidden or unmeasured columns keep their stored width.
                if (column.Visibility == Visibility.Visible && column.ActualWidth > 0)
                {
                    column.State.Width = (int)Math.Round(column.ActualWidth);
                }
            }
            foreach (MainTableViewColumn column in TableGrid.Columns.OfType<MainTableViewColumn>().OrderBy(column => column.DisplayIndex))
            {
                // The tree column shown first is removed from the count, so state display indexes
                // start at the first state column.
                column.State.DisplayIndex = column.DisplayIndex - GetTreeColumnOffset();
            }
            // Ручной drag-and-drop тоже проходит через общее правило: значение и расчёт всегда рядом.
            MainTableEvaluatedColumnsService.KeepColumnsNextToProperties(State);
            // Raised after widths, order and adjacency are all stored in the state.
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDragOver(object sender, System.Windows.DragEventArgs e)
        {
            // Only file drops are accepted, as copies; anything else shows the no-drop cursor.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
                ? System.Windows.DragDropEffects.Copy
                : System.Windows.DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, System.Windows.DragEventArgs e)
        {
            // Raised only when the dropped data is a list of file paths.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                FilesDropped?.Invoke(this, new TableDropEventArgs(files));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Internal so other views in the assembly can share the visual tree walk.
        /// </summary>
        internal static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            return VisualTreeSearch.FindAncestor<T>(element);
        }

        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            return VisualTreeSearch.FindChildren<T>(parent);
        }
    }
}
