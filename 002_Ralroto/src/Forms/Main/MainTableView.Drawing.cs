/*
 * Displays and edits the cells of a WPF DataGrid whose rows are TableRow objects, and declares the
 * event-argument types that carry fill requests, pointer hits, edits and dropped paths. Each
 * column creates a MainTableCellPresenter that draws its cell itself: background, text, badges, a
 * colour sample and a duplicate marker, or a thumbnail in the two preview columns of the main
 * table. For editing, the column hands out a plain TextBox or, when the column has an
 * allowed-value list, a drop-down that commits the grid edit as soon as a different value is
 * picked. Thumbnails and larger tooltip images load off the UI thread and are applied through the
 * dispatcher only while a per-presenter request counter, the row's model and the path still match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Services;
using ralroto.Resources;
using ralroto.Services.Localization;
using ralroto.Services.Tables;
using ralroto.Services.Windows;
using Size = System.Windows.Size;

namespace ralroto.Forms.Main
{
    /// <summary>
    /// Carries a SeriesFillRequest unchanged to event handlers.
    /// </summary>
    public sealed class TableSeriesFillEventArgs : EventArgs
    {
        public TableSeriesFillEventArgs(SeriesFillRequest request)
        {
            Request = request;
        }

        public SeriesFillRequest Request { get; }
    }

    /// <summary>
    /// Carries the row and column indexes and the mouse button of a pointer event on the table.
    /// </summary>
    public sealed class TablePointerEventArgs : EventArgs
    {
        public TablePointerEventArgs(int row, int column, MouseButton button)
        {
            Row = row;
            Column = column;
            Button = button;
        }

        public int Row { get; }

        public int Column { get; }

        public MouseButton Button { get; }
    }

    /// <summary>
    /// Carries the edited cells together with the single text that applies to them.
    /// </summary>
    public sealed class TableEditEventArgs : EventArgs
    {
        public TableEditEventArgs(TableCell[] cells,
            string text)
        {
            Cells = cells;
            Text = text;
        }

        public TableCell[] Cells { get; }

        public string Text { get; }
    }

    /// <summary>
    /// Carries the paths dropped onto the table.
    /// </summary>
    public sealed class TableDropEventArgs : EventArgs
    {
        public TableDropEventArgs(string[] paths)
        {
            Paths = paths;
        }

        public string[] Paths { get; }
    }

    /// <summary>
    /// Grid column tied to one TableColumn: display cells are self-drawing presenters, and the
    /// editor is chosen per cell from the column's allowed values.
    /// </summary>
    internal sealed class MainTableViewColumn : DataGridTextColumn
    {
        private readonly MainTablePreviewService previews;

        public MainTableViewColumn(TableColumn state,
            MainTablePreviewService previews)
        {
            State = state;
            this.previews = previews;
            // The presenter draws its content instead of binding it, so copying needs an explicit
            // binding; for a column whose index is 3 the path becomes "Cells[3].Value", which
            // copies the raw cell value.
            ClipboardContentBinding = new Binding("Cells[" + state.Index + "].Value");
        }

        public TableColumn State { get; }

        protected override FrameworkElement GenerateElement(DataGridCell cell,
            object dataItem)
        {
            // The presenter finds its row through DataContext, so dataItem is not passed on.
            return new MainTableCellPresenter(State, previews);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell,
            object dataItem)
        {
            var row = (TableRow)dataItem;
            var text = Convert.ToString(row.Cells[State.Index].Value);
            // A null list means free text and gives a TextBox; any non-null list, even an empty
            // one, gives the drop-down editor.
            var values = MainTableValueLists.Current.GetAllowedValues(State.Table, State.Index);

            return values == null ? (FrameworkElement)new TextBox { Text = text } : new MainTableValueListEditor(text, values);
        }
    }

    /// <summary>
    /// Non-editable drop-down limited to a blank entry plus the allowed values; a current value
    /// outside the list stays visible as a disabled first item so it shows but cannot be picked
    /// again.
    /// </summary>
    internal sealed class MainTableValueListEditor : ComboBox
    {
        private readonly string originalText;
        private readonly ComboBoxItem originalItem;

        public MainTableValueListEditor(string currentText,
            IReadOnlyList<string> values)
        {
            // A null current value is treated as empty text.
            originalText = currentText ?? "";
            IsEditable = false;
            VerticalContentAlignment = VerticalAlignment.Center;

            // The leading blank entry lets the user clear the cell; an empty or all-space current
            // value matches it and needs no extra item.
            Items.Add(CreateItem("", true));
            foreach (var value in values ?? Array.Empty<string>())
            {
                Items.Add(CreateItem(value, true));
            }

            // Matching uses the trimmed text with ordinal comparison, so " A " finds the item "A";
            // when nothing matches, the untrimmed text is inserted at index 0 as a disabled item.
            originalItem = FindItem(originalText.Trim()) ?? AddNotAllowedItem(originalText);
            SelectedItem = originalItem;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// True only when the selection differs from the starting item, so reselecting the original
        /// counts as no change.
        /// </summary>
        internal bool IsValueChosen => SelectedItem != null && SelectedItem != originalItem;

        internal string GetEditedText()
        {
            // An unchanged selection returns the untrimmed original text, so a value like " A "
            // survives an edit that picked nothing new.
            return (SelectedItem as ComboBoxItem) is { } selected && IsValueChosen
                ? Convert.ToString(selected.Content) ?? ""
                : originalText;
        }

        private ComboBoxItem FindItem(string text)
        {
            return Items.OfType<ComboBoxItem>().FirstOrDefault(item => string.Equals(Convert.ToString(item.Content), text, StringComparison.Ordinal));
        }

        private ComboBoxItem AddNotAllowedItem(string text)
        {
            var item = CreateItem(text, false);
            Items.Insert(0, item);
            return item;
        }

        private static ComboBoxItem CreateItem(string text,
            bool isEnabled)
        {
            return new ComboBoxItem { Content = text, IsEnabled = isEnabled };
        }

        private void OnLoaded(object sender,
            RoutedEventArgs e)
        {
            // Loaded can fire again when the element re-enters the visual tree; detaching first
            // keeps focusing and opening the list to the first load.
            Loaded -= OnLoaded;
            Focus();
            IsDropDownOpen = true;
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);

            if (!IsValueChosen)
            {
                return;
            }

            // The commit is posted at Input priority rather than run inside this handler, so the
            // close finishes before the grid ends the edit and removes this editor.
            Dispatcher.BeginInvoke(new Action(CommitCellEdit),
                System.Windows.Threading.DispatcherPriority.Input);
        }

        private void CommitCellEdit()
        {
            var grid = MainTableView.FindAncestor<DataGrid>(this);
            // By the time the posted call runs the editor may already have left the tree, for
            // example after the edit was cancelled; then nothing is committed.
            if (grid == null || !IsLoaded)
            {
                return;
            }

            // The row is committed only when the cell commit succeeded; a refused cell commit
            // leaves the row in edit mode.
            if (!grid.CommitEdit(DataGridEditingUnit.Cell, true))
            {
                return;
            }

            grid.CommitEdit(DataGridEditingUnit.Row, true);
        }
    }

    /// <summary>
    /// Self-drawing cell element; it reads its cell from DataContext and column index, and in
    /// preview columns it also owns the asynchronous thumbnail and large-tooltip loads for that
    /// cell.
    /// </summary>
    internal sealed class MainTableCellPresenter : FrameworkElement
    {
        private readonly TableColumn column;
        private readonly MainTablePreviewService previews;
        private SWModelsData previewModel;
        private string previewPath;
        private BitmapSource previewImage;
        /// <summary>
        /// Generation number of the latest thumbnail load; each load takes a new value and
        /// unloading bumps it, so results tagged with an older number are dropped by
        /// IsCurrentPreview.
        /// </summary>
        private int previewRequest;
        /// <summary>
        /// At most one large-tooltip load runs at a time; this source is cancelled and replaced
        /// before each new one.
        /// </summary>
        private CancellationTokenSource largePreviewCancellation;
        /// <summary>
        /// Filled lazily by Owner; because of ??= a null lookup is retried on the next access.
        /// </summary>
        private MainTableView owner;
        private const double PartColorSampleWidth = 20;

        /// <summary>
        /// Null when the column index is negative or DataContext is not a TableRow; the drawing and
        /// tooltip paths return early on null.
        /// </summary>
        private TableCell cell => column.Index >= 0 && DataContext is TableRow row ? row.Cells[column.Index] : null;

        private MainTableView Owner => owner ??= MainTableView.FindAncestor<MainTableView>(this);

        /// <summary>
        /// Only the drawing and model-preview columns of the main table instance show previews; the
        /// same indexes in any other table are drawn as text.
        /// </summary>
        private bool IsPreviewColumn => ReferenceEquals(column.Table, AppServices.my_dataGridView_main)
            && (column.Index == AppServices.columns.has_drawing
                || column.Index == AppServices.columns.model_preview);

        /// <summary>
        /// Starts as a completed task so the first Refresh never takes the load-in-flight shortcut.
        /// </summary>
        internal Task PreviewLoading { get; private set; } = Task.CompletedTask;

        internal Task LargePreviewLoading { get; private set; } = Task.CompletedTask;

        public MainTableCellPresenter(TableColumn column,
            MainTablePreviewService previews)
        {
            this.column = column;
            this.previews = previews;
            ClipToBounds = true;
            DataContextChanged += OnRowChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            ToolTipOpening += OnPreviewToolTipOpening;
            ToolTipClosing += OnPreviewToolTipClosing;
        }

        private void OnRowChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            Refresh();
        }

        private void OnLoaded(object sender,
            RoutedEventArgs e)
        {
            Refresh();
        }

        private void OnUnloaded(object sender,
            RoutedEventArgs e)
        {
            // Bumping the counter makes any load in flight stale, and clearing previewModel makes
            // the next Refresh after reloading treat the cell as changed and load again.
            CancelLargePreview();
            previewRequest++;
            previewModel = null;
            previewImage = null;
            ToolTip = null;
        }

        internal void Refresh()
        {
            // Measure and redraw are invalidated for every column; the preview logic below runs
            // only for preview columns that are in the tree.
            InvalidateMeasure();
            InvalidateVisual();
            if (!IsPreviewColumn || !IsLoaded)
            {
                return;
            }

            var model = GetModel();
            var path = GetPreviewPath(model);
            // With the same model and path and a load still running, a second load is skipped;
            // with the same model and path after completion, a new load starts but the current
            // image and tooltip stay on screen meanwhile.
            var unchanged = ReferenceEquals(model, previewModel) && path == previewPath;
            if (unchanged && !PreviewLoading.IsCompleted)
            {
                return;
            }

            if (!unchanged)
            {
                CancelLargePreview();
                previewImage = null;
                ToolTip = null;
            }
            previewModel = model;
            previewPath = path;
            // Pre-increment gives the new load the current generation, which makes every earlier
            // load stale.
            PreviewLoading = LoadPreviewAsync(model, path, ++previewRequest);
        }

        private SWModelsData GetModel()
        {
            // The model store is indexed by the cell's row index and is used only for rows of the
            // main table; any other table yields null.
            return cell?.OwningRow.Table == AppServices.my_dataGridView_main && cell != null
                ? AppServices.models_store.GetByIndex(cell.RowIndex)
                : null;
        }

        private string GetPreviewPath(SWModelsData model)
        {
            // The drawing column previews the model's drawing path, or "" without a model; the
            // model-preview column takes its path from the preview service.
            return column.Index == AppServices.columns.has_drawing
                ? model?.GetDrawingPath() ?? ""
                : MainTablePreviewService.GetModelPath(model);
        }

        /// <summary>
        /// Two stages, each awaited off the UI thread: the file lookup is applied on the dispatcher
        /// first, and only if it is still current is the image fetched and applied; any exception
        /// ends the load quietly and leaves whatever the cell already shows.
        /// </summary>
        private async Task LoadPreviewAsync(SWModelsData model,
            string path,
            int request)
        {
            if (model == null)
            {
                return;
            }

            try
            {
                var file = await previews.GetFileAsync(path).ConfigureAwait(false);
                if (!(await Dispatcher.InvokeAsync(() => SetPreviewFile(model, path, request, file)).Task.ConfigureAwait(false)))
                {
                    return;
                }

                var image = await previews.GetImageAsync(file).ConfigureAwait(false);

                await Dispatcher.InvokeAsync(() => SetPreviewImage(model, path, request, image)).Task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        private bool SetPreviewFile(SWModelsData model,
            string path,
            int request,
            MainTablePreviewFile file)
        {
            if (!IsCurrentPreview(model, path, request))
            {
                return false;
            }

            // The drawing column writes the file's existence back into the model, so the glyph and
            // tooltip follow the file on disk.
            if (column.Index == AppServices.columns.has_drawing)
            {
                model.HasDrawing = file.Exists;
            }

            // A missing file drops any older image; an existing file keeps the previous image
            // until the image stage replaces it.
            if (!file.Exists)
            {
                previewImage = null;
            }

            UpdatePreviewToolTip();
            InvalidateVisual();
            return true;
        }

        private void SetPreviewImage(SWModelsData model,
            string path,
            int request,
            BitmapSource image)
        {
            if (!IsCurrentPreview(model, path, request))
            {
                return;
            }

            previewImage = image;
            UpdatePreviewToolTip();
            InvalidateVisual();
        }

        private bool IsCurrentPreview(SWModelsData model,
            string path,
            int request)
        {
            // Every check must hold: still loaded, table not disposed, same generation, the row
            // still maps to the same model object, and the path is unchanged; a cell recycled to
            // another row fails the model check and its result is dropped.
            return IsLoaded
                && column.Table?.IsDisposed == false
                && request == previewRequest
                && ReferenceEquals(model, GetModel())
                && path == GetPreviewPath(model);
        }

        private void UpdatePreviewToolTip()
        {
            // The built-in tooltip is switched off while the owning view shows cursor-following
            // previews, so the two never appear together.
            ToolTipService.SetIsEnabled(this,
                MainTableView.FindAncestor<MainTableView>(this)?.IsCursorPreviewEnabled != true);

            // An image tooltip is capped at 520 and only ever scaled down; without an image, the
            // drawing column shows a localized text when a drawing exists, and otherwise there is
            // no tooltip.
            ToolTip = previewImage != null
                ? (object)new Image
                {
                    Source = previewImage,
                    MaxWidth = 520,
                    MaxHeight = 520,
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly
                }
                : column.Index == AppServices.columns.has_drawing && previewModel?.HasDrawing == true
                    ? Globalization.ExistADrawingWithTheSameName
                    : null;
        }

        private void OnPreviewToolTipOpening(object sender,
            ToolTipEventArgs e)
        {
            if (!IsPreviewColumn)
            {
                return;
            }

            // Marking the event handled suppresses the tooltip while cursor previews are on.
            if (MainTableView.FindAncestor<MainTableView>(this)?.IsCursorPreviewEnabled == true)
            {
                e.Handled = true;
                return;
            }

            // Only an image tooltip is upgraded to the large preview; a text tooltip opens as it
            // is.
            var target = ToolTip as Image;
            if (target == null)
            {
                return;
            }

            CancelLargePreview();
            largePreviewCancellation = new CancellationTokenSource();
            // The model is captured now so that, when the load finishes, a row change in the
            // meantime is detected and the result discarded.
            LargePreviewLoading = LoadLargePreviewToolTipAsync(target, GetModel(), largePreviewCancellation.Token);
        }

        private void OnPreviewToolTipClosing(object sender,
            ToolTipEventArgs e)
        {
            CloseLargePreviewToolTip();
        }

        internal void CloseLargePreviewToolTip()
        {
            // Cancels any large load, puts the thumbnail back into the current Image, then
            // rebuilds the tooltip, which also re-reads whether cursor previews are on.
            CancelLargePreview();
            if (!IsPreviewColumn)
            {
                return;
            }

            if (ToolTip is Image target)
            {
                target.Source = previewImage;
            }

            UpdatePreviewToolTip();
        }

        private void CancelLargePreview()
        {
            // Cancel comes before Dispose so the running load sees the request; nulling the field
            // makes a second call do nothing.
            largePreviewCancellation?.Cancel();
            largePreviewCancellation?.Dispose();
            largePreviewCancellation = null;
        }

        private async Task LoadLargePreviewToolTipAsync(Image target,
            SWModelsData model,
            CancellationToken token)
        {
            try
            {
                // The flag tells the service whether this cell is the drawing column or the
                // model-preview column.
                var image = await previews.GetLargeImageAsync(model,
                        column.Index == AppServices.columns.has_drawing, 768, token)
                    .ConfigureAwait(false);

                await Dispatcher.InvokeAsync(() =>
                {
                    // The large image is applied only if the load was not cancelled, the cell is
                    // still loaded with the same model, the tooltip is still this same Image
                    // object (UpdatePreviewToolTip replaces it) and an image came back.
                    if (!token.IsCancellationRequested && IsLoaded && ReferenceEquals(model, GetModel()) && ReferenceEquals(ToolTip, target) && image != null)
                    {
                        target.Source = image;
                    }
                }).Task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Width asks for at most 80. Text rows convert points to pixels plus 8, at least 24:
            // 10 pt gives 13.3 + 8, raised to 24, and 14 pt gives 26.7; preview cells ask for 48.
            var width = Math.Min(80, availableSize.Width);
            var font = GridRenderer.GetRowFont(cell == null
                ? null
                : AppServices.models_store.GetByIndex(cell.RowIndex));
            var height = IsPreviewColumn ? 48 : Math.Max(24,
                (font?.SizeInPoints ?? 10) * 96 / 72 + 8);
            // A positive table row height caps the result, and the available height caps it again.
            if (cell?.OwningRow.Table.RowHeight > 0)
            {
                height = Math.Min(height, cell.OwningRow.Table.RowHeight);
            }

            return new Size(width, Math.Min(height, availableSize.Height));
        }

        protected override void OnRender(DrawingContext drawing)
        {
            base.OnRender(drawing);
            if (cell == null)
            {
                return;
            }

            var model = GetModel();
            // Selected cells get no drawn background, so the grid's selection highlight shows
            // through.
            var selected = MainTableView.FindAncestor<DataGridCell>(this)?.IsSelected == true;
            DrawBackground(drawing, model, selected);
            if (IsPreviewColumn)
            {
                DrawPreview(drawing, model);
            }
            else
            {
                // Formulas are only looked up for rows that have a model.
                var formula = model == null ? null : MainTableCellFormulaService.Get(cell.OwningRow.Table, model, cell.ColumnIndex);
                SetToolTip(model, formula);
                var badges = CreateBadgeStrip(model, formula);
                var colorSample = MainTableEvaluatedColumnsService.GetColorSample(column, Convert.ToString(cell.Value));
                // Badges that reserve space push the text right, and a colour sample adds another
                // PartColorSampleWidth on top.
                var textOffset = badges.TextOffset;
                if (colorSample != null)
                {
                    DrawPartColorSample(drawing, colorSample.Value, textOffset);
                    textOffset += PartColorSampleWidth;
                }

                DrawText(drawing, model, selected, textOffset);
                // Duplicate markers are drawn only for rows backed by a model.
                if (model != null && GridRenderer.IsDuplicateCell(cell.RowIndex, cell.ColumnIndex))
                {
                    DrawDuplicateMarker(drawing);
                }
                // Badges are drawn last so they sit on top of the text.
                badges.Draw(drawing, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            }
        }

        private CellBadgeStrip CreateBadgeStrip(SWModelsData model,
            CellFormula formula)
        {
            var strip = new CellBadgeStrip();
            // No mark or no corner colour gives Color.Empty and no badge; FromRgb drops the
            // colour's alpha.
            var cornerColor = model?.GetMark(cell.ColumnIndex)?.CornerColor ?? System.Drawing.Color.Empty;
            if (!cornerColor.IsEmpty)
            {
                strip.Add(new CornerCellBadge(CreateFrozenBrush(System.Windows.Media.Color.FromRgb(cornerColor.R, cornerColor.G, cornerColor.B))));
            }

            if (formula != null)
            {
                // The formula badge is flagged when the last calculation of that column reported
                // an error.
                strip.Add(new FormulaCellBadge(MainTableCellFormulaService.GetError(model, formula.Column) != null));
            }

            return strip;
        }

        private void DrawPartColorSample(DrawingContext drawing, System.Drawing.Color color, double left)
        {
            // Height minus 6, clamped to 4..14: a 24-high cell gives 14 and a 12-high cell gives
            // 6; the square is centred vertically, at least 1 from the top.
            var diameter = Math.Max(4, Math.Min(14, ActualHeight - 6));
            var rect = new Rect(4 + left, Math.Max(1, (ActualHeight - diameter) / 2), diameter, diameter);
            drawing.DrawRoundedRectangle(CreateFrozenBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B)), PartColorSampleBorder, rect, 2, 2);
        }

        private static Pen CreateFrozenPen(System.Windows.Media.Color color)
        {
            var pen = new Pen(CreateFrozenBrush(color), 1);
            pen.Freeze();
            return pen;
        }

        /// <summary>
        /// Precedence: selected cells draw nothing; then the search-match colour; then the
        /// effective back colour; with no colour, related rows get their brush, then odd row
        /// indexes such as 3 get the alternating colour; otherwise nothing is drawn.
        /// </summary>
        private void DrawBackground(DrawingContext drawing,
            SWModelsData model,
            bool selected)
        {
            if (selected)
            {
                return;
            }

            if (Owner?.SearchResult?.Contains(cell) == true)
            {
                drawing.DrawRectangle(SearchMatchBrush, null, new Rect(RenderSize));
                return;
            }

            var color = GridRenderer.GetEffectiveBackColor(cell.OwningRow.Table,
                model,
                cell.RowIndex,
                cell.ColumnIndex,
                AppServices.history.my_datagridview_history_show,
                false);
            if (color.IsEmpty && GridRenderer.IsRelatedRow(cell.OwningRow.Table, cell.RowIndex))
            {
                drawing.DrawRectangle(RelatedRowBrush, null, new Rect(RenderSize));
                return;
            }

            if (color.IsEmpty && cell.RowIndex % 2 != 0)
            {
                color = cell.OwningRow.Table.AlternatingRowsDefaultCellStyle.BackColor;
            }

            if (!color.IsEmpty)
            {
                drawing.DrawRectangle(CreateBrush(color), null, new Rect(RenderSize));
            }
        }

        /// <summary>
        /// Frozen brushes are immutable, which lets the static brushes below be shared by every
        /// presenter.
        /// </summary>
        private static Brush CreateFrozenBrush(System.Windows.Media.Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        private void DrawText(DrawingContext drawing,
            SWModelsData model,
            bool selected,
            double leftOffset)
        {
            var value = Convert.ToString(cell.Value) ?? "";
            var font = GridRenderer.GetRowFont(model);
            var link = ExternalLinkService.IsLink(value);
            Cursor = link ? System.Windows.Input.Cursors.Hand : null;
            // Text is italic when the row font is italic, or in the file-name column of a row that
            // the renderer reports as repeated.
            var italic = font?.Italic == true
                || column.Index == AppServices.columns.file_name
                    && GridRenderer.IsRepeatedRow(cell.OwningRow.Table, cell.RowIndex);
            var typeface = new Typeface(new System.Windows.Media.FontFamily(font?.Name ?? "Segoe UI"),
                italic ? System.Windows.FontStyles.Italic : System.Windows.FontStyles.Normal,
                font?.Bold == true ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);
            // Precedence: selected text uses the system highlight colour, then links are blue,
            // then grey-fore columns are dim grey, and everything else is black.
            var foreground = selected
                ? SystemColors.HighlightTextBrush
                : link
                    ? Brushes.RoyalBlue
                    : GridRenderer.IsGreyForeColumn(cell.ColumnIndex) ? Brushes.DimGray : Brushes.Black;
            // Points are converted to pixels with 96/72, so 10 pt renders at about 13.3; width
            // leaves 4 on each side after the offset, and overflowing text ends in an ellipsis.
            var text = new FormattedText(value,
                    CultureInfo.CurrentUICulture,
                    FlowDirection,
                    typeface,
                    (font?.SizeInPoints ?? 10) * 96 / 72,
                    foreground,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip)
                {
                    MaxTextWidth = Math.Max(1, ActualWidth - 8 - leftOffset),
                    MaxTextHeight = Math.Max(1, ActualHeight - 4),
                    Trimming = TextTrimming.CharacterEllipsis
                };
            if (link)
            {
                text.SetTextDecorations(TextDecorations.Underline);
            }

            // Text starts 4 right of the offset and is centred vertically, at least 1 from the
            // top.
            drawing.DrawText(text, new Point(4 + leftOffset, Math.Max(1, (ActualHeight - text.Height) / 2)));
        }

        private void SetToolTip(SWModelsData model,
            CellFormula formula)
        {
            var notes = model?.GetMark(cell.ColumnIndex)?.ToolTip;
            var formulaToolTip = formula == null ? null : GetFormulaToolTip(model, formula);
            // Notes and formula text are joined with a blank line between them; when both are
            // empty the tooltip shows the cell value, so trimmed text can still be read.
            var parts = new[] { notes, formulaToolTip }.Where(part => !string.IsNullOrEmpty(part)).ToArray();
            ToolTip = parts.Length > 0 ? string.Join(Environment.NewLine + Environment.NewLine, parts) : System.Convert.ToString(cell.Value);
        }

        private static string GetFormulaToolTip(SWModelsData model, CellFormula formula)
        {
            var tooltip = LocalizationText.Common("CellFormulaToolTip", "Cell formula bound to the file name:") + Environment.NewLine + formula.Formula;
            var error = MainTableCellFormulaService.GetError(model, formula.Column);
            return string.IsNullOrEmpty(error)
                ? tooltip
                : tooltip + Environment.NewLine + LocalizationText.Common("CellFormulaFailedToolTip", "The last calculation failed, the previous value is kept:") + Environment.NewLine + error;
        }

        private void DrawPreview(DrawingContext drawing,
            SWModelsData model)
        {
            Cursor = System.Windows.Input.Cursors.Hand;

            // The thumbnail is drawn only if it belongs to the current model and path, so a
            // recycled cell never shows another row's image.
            if (previewImage != null
                && ReferenceEquals(model, previewModel)
                && previewPath == GetPreviewPath(model))
            {
                // Fit inside a 3-pixel margin, possibly scaling up: an 80x48 cell and a 200x100
                // image give min(74/200, 42/100) = 0.37, so 74x37, centred.
                var scale = Math.Min(Math.Max(1, ActualWidth - 6) / previewImage.Width,
                    Math.Max(1, ActualHeight - 6) / previewImage.Height);
                var size = new Size(previewImage.Width * scale, previewImage.Height * scale);
                drawing.DrawImage(previewImage,
                    new Rect(new Point((ActualWidth - size.Width) / 2,
                            (ActualHeight - size.Height) / 2),
                        size));
                return;
            }

            // Without an image, a drawing that exists is shown as a small sheet glyph.
            if (column.Index == AppServices.columns.has_drawing && model?.HasDrawing == true)
            {
                DrawDrawingGlyph(drawing);
            }
        }

        private void DrawDuplicateMarker(DrawingContext drawing)
        {
            // Blue marks a highlighted or selected duplicate and red any other; the flag is an
            // 8-pixel triangle in the top-right corner, and selected duplicates also get a 1-pixel
            // outline.
            var selected = GridRenderer.IsHighlightedDuplicateCell(cell.RowIndex, cell.ColumnIndex)
                || GridRenderer.IsSelectedDuplicateCell(cell.RowIndex, cell.ColumnIndex);
            Brush brush = selected ? Brushes.DodgerBlue : Brushes.Crimson;
            var flag = new StreamGeometry();
            using (var context = flag.Open())
            {
                context.BeginFigure(new Point(ActualWidth - 8, 0), true, true);
                context.LineTo(new Point(ActualWidth, 0), true, false);
                context.LineTo(new Point(ActualWidth, 8), true, false);
            }

            drawing.DrawGeometry(brush, null, flag);
            if (selected)
            {
                drawing.DrawRectangle(null, new Pen(brush, 1), new Rect(0, 0, ActualWidth, ActualHeight));
            }

            DrawDuplicateCount(drawing, brush);
        }

        private void DrawDuplicateCount(DrawingContext drawing,
            Brush brush)
        {
            var count = GridRenderer.GetSelectedDuplicateCount(cell.RowIndex, cell.ColumnIndex);
            // A count badge appears only when two or more duplicates are selected.
            if (count < 2)
            {
                return;
            }

            var text = new FormattedText(count.ToString(CultureInfo.CurrentCulture),
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                10,
                Brushes.White,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            // Right-aligned 4 from the edge: x is width - textWidth - 10 and the badge is
            // textWidth + 6 wide; it is 16 high and centred vertically.
            var badge = new Rect(Math.Max(1, ActualWidth - text.Width - 10),
                Math.Max(1, (ActualHeight - 16) / 2),
                text.Width + 6,
                16);
            drawing.DrawRoundedRectangle(brush, null, badge, 3, 3);
            drawing.DrawText(text, new Point(badge.X + 3, badge.Y + 1));
        }

        private void DrawDrawingGlyph(DrawingContext drawing)
        {
            const double width = 16;
            const double height = 13;
            // A 16x13 sheet centred in the cell, at least 2 from the edges, with an inner frame
            // inset by 2 and a filled 6x3 block in its bottom-right corner.
            var sheet = new Rect(Math.Max(2, (ActualWidth - width) / 2),
                Math.Max(2, (ActualHeight - height) / 2),
                width,
                height);

            var pen = new Pen(Brushes.ForestGreen, 1);

            drawing.DrawRectangle(null, pen, sheet);
            sheet.Inflate(-2, -2);
            drawing.DrawRectangle(null, pen, sheet);
            drawing.DrawRectangle(Brushes.ForestGreen,
                null,
                new Rect(sheet.Right - 6, sheet.Bottom - 3, 6, 3));
        }

        /// <summary>
        /// Keeps the colour's alpha; a new brush is made on each call.
        /// </summary>
        private static Brush CreateBrush(System.Drawing.Color color)
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
        }

        /// <summary>
        /// Shared by every presenter; created frozen so they cannot be changed.
        /// </summary>
        private static readonly Pen PartColorSampleBorder = CreateFrozenPen(System.Windows.Media.Color.FromRgb(100, 116, 139));
        private static readonly Brush RelatedRowBrush = CreateFrozenBrush(System.Windows.Media.Color.FromRgb(239, 246, 255));
        private static readonly Brush SearchMatchBrush = CreateFrozenBrush(System.Windows.Media.Color.FromRgb(254, 243, 199));
    }

    /// <summary>
    /// Lays badges out left to right from the cell's left edge, each starting where the previous
    /// one's width ends.
    /// </summary>
    internal sealed class CellBadgeStrip
    {
        private readonly System.Collections.Generic.List<CellBadge> badges = new System.Collections.Generic.List<CellBadge>();

        public void Add(CellBadge badge)
        {
            if (badge != null)
            {
                badges.Add(badge);
            }
        }

        /// <summary>
        /// If any badge reserves space, the offset is the width of all badges, non-reserving ones
        /// included; a corner badge alone gives 0, so the text may overlap it.
        /// </summary>
        public double TextOffset => badges.Any(badge => badge.ReservesTextSpace) ? badges.Sum(badge => badge.Width) : 0;

        public void Draw(System.Windows.Media.DrawingContext drawing, double pixelsPerDip)
        {
            var left = 0d;
            foreach (var badge in badges)
            {
                badge.Draw(drawing, left, pixelsPerDip);
                left += badge.Width;
            }
        }
    }

    /// <summary>
    /// Base for cell badges: each has a width, a flag saying whether text must start after it, and
    /// draws itself at a given left position.
    /// </summary>
    internal abstract class CellBadge
    {
        public abstract double Width { get; }

        public virtual bool ReservesTextSpace => true;

        public abstract void Draw(System.Windows.Media.DrawingContext drawing, double left, double pixelsPerDip);
    }

    internal sealed class CornerCellBadge : CellBadge
    {
        private readonly System.Windows.Media.Brush brush;

        public CornerCellBadge(System.Windows.Media.Brush brush)
        {
            this.brush = brush;
        }

        public override double Width => 8;

        public override bool ReservesTextSpace => false;

        public override void Draw(System.Windows.Media.DrawingContext drawing, double left, double pixelsPerDip)
        {
            // The shared corner geometry is shifted right by the badge's position and the
            // transform is popped so later drawing is unaffected.
            drawing.PushTransform(new System.Windows.Media.TranslateTransform(left, 0));
            drawing.DrawGeometry(brush, null, ralroto.Forms.Common.CellCornerMark.Geometry);
            drawing.Pop();
        }
    }
}
