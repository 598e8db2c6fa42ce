/*
 * Implements three features of the drawing table: column hiding through context menus, a popup
 * that shows large model and drawing previews beside the cursor, and a tree mode that reorders
 * rows by assembly structure. Rows arrive through SetRowSource, which stores the read rows in
 * _flatRows and the structure in _assemblyStructure. ApplyTree derives _treeRows from them and
 * shows them in the bound _rows collection, while RestoreFlatRows puts the flat list back. The
 * existence of _treeColumn is the only marker that the tree is active, and most tree operations
 * check it first. Preview, tree-arrow and fill-handle placement are recomputed after layout
 * passes, either through Dispatcher callbacks at Loaded priority or from the layout-changed
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ralroto.Forms.Common;
using ralroto.Models;
using ralroto.Properties;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;
using ralroto.Services.Tables;
using Point = System.Windows.Point;

namespace ralroto.Forms.Drawings
{
    using Settings = ralroto.Properties.Settings;
    /// <summary>
    /// Окно экспорта чертежей со стадией чтения, таблицей свойств и формированием чертежей.
    /// </summary>
    public partial class DrawingProcessingWindow : UserControl, ILocalizableWindow, IDisposable, IDrawingsTableView
    {
        private void HideColumnContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // _contextMenuColumn is the column the context menu was opened over. An empty id means
            // there is nothing to hide, so neither the settings nor the column visibility change.
            string columnId = GetColumnId(_contextMenuColumn);
            if (columnId.Length == 0)
                return;

            SetColumnHidden(columnId, true);
        }

        /// <summary>
        /// Скрывает или возвращает столбец и сохраняет настройку.
        /// </summary>
        /// <param name="id">Идентификатор столбца.</param>
        /// <param name="isHidden">Признак скрытия столбца.</param>
        private void SetColumnHidden(string id, bool isHidden)
        {
            // The hidden set is updated before saving and applying, so the stored settings and the
            // visibility pass both see the new state.
            if (isHidden)
                _hiddenColumns.Add(id);
            else
                _hiddenColumns.Remove(id);

            SaveTableColumns();
            ApplyColumnVisibility();
        }

        /// <summary>
        /// Получает столбец таблицы из источника события правой кнопки мыши.
        /// </summary>
        /// <param name="source">Элемент WPF, по которому нажата правая кнопка мыши.</param>
        /// <returns>Столбец таблицы или пустая ссылка, если столбец не определён.</returns>
        private static DataGridColumn GetColumnFromSource(DependencyObject source)
        {
            // The walk climbs until it meets the first header or cell, so a click on text inside a
            // header returns that header's column. It returns null if it reaches the root without
            // finding either.
            for (DependencyObject item = source; item != null; item = GetVisualOrLogicalParent(item))
            {
                if (item is DataGridColumnHeader header)
                    return header.Column;

                if (item is DataGridCell cell)
                    return cell.Column;
            }

            return null;
        }

        /// <summary>
        /// Получает следующий элемент дерева WPF выше по визуальному или логическому дереву.
        /// </summary>
        /// <param name="item">Элемент, от которого выполняется поиск родителя.</param>
        /// <returns>Родительский элемент дерева WPF или пустая ссылка, если родитель не найден.</returns>
        private static DependencyObject GetVisualOrLogicalParent(DependencyObject item)
        {
            // Content elements such as text runs inside a cell are not Visual, and
            // VisualTreeHelper.GetParent does not accept them, so their parent is taken from the
            // logical tree instead.
            return item is Visual
                ? VisualTreeHelper.GetParent(item)
                : LogicalTreeHelper.GetParent(item);
        }

        /// <summary>
        /// Заполняет меню выбора видимых столбцов.
        /// </summary>
        private void ApplyColumnsVisibilityContextMenu()
        {
            // The submenu is rebuilt from scratch on every call. Clearing it first keeps items
            // from piling up when localization or the column set changes.
            ColumnsVisibilityContextMenuItem.Header = GetMainFormText(
                "toolStripMenuItem_columns_visibility.Text",
                "Columns");
            ColumnsVisibilityContextMenuItem.ToolTip = GetMainFormText(
                "toolStripMenuItem_columns_visibility.ToolTipText",
                "Shows or hides table columns.");
            ColumnsVisibilityContextMenuItem.Items.Clear();

            // System and property columns are merged and ordered by DisplayIndex, so the menu
            // follows the on-screen order after the user drags columns. Hidden columns are listed
            // too, so they can be shown again.
            foreach (DataGridColumn column in _systemColumns.Select(
                         item => item.Column)
                     .Concat(_propertyColumnControls)
                     .OrderBy(column => column.DisplayIndex))
            {
                ColumnsVisibilityContextMenuItem.Items.Add(
                    CreateColumnVisibilityMenuItem(
                        column));
            }
        }

        /// <summary>
        /// Создаёт пункт меню выбора столбца.
        /// </summary>
        /// <param name="column">Столбец таблицы.</param>
        private MenuItem CreateColumnVisibilityMenuItem(
            DataGridColumn column)
        {
            // The id is stored in Tag, so the click handler works from the id alone and needs no
            // reference to the column.
            string id = GetColumnId(column);
            MenuItem menuItem = new MenuItem
            {
                Header = new TextBlock
                {
                    Text = GetColumnMenuTitle(
                        column,
                        id)
                },
                IsCheckable = true,
                IsChecked = !IsColumnHidden(id),
                Tag = id
            };
            menuItem.Click += ColumnVisibilityContextMenuItem_Click;
            return menuItem;
        }

        /// <summary>
        /// Получает заголовок столбца для меню.
        /// </summary>
        /// <param name="column">Столбец таблицы.</param>
        /// <param name="id">Идентификатор столбца.</param>
        private static string GetColumnMenuTitle(
            DataGridColumn column,
            string id)
        {
            // A null header converts to an empty string. A header that is empty or only whitespace
            // falls back to the column id, so no menu item is left without text.
            string title = Convert.ToString(
                column.Header);
            return string.IsNullOrWhiteSpace(title)
                ? id
                : title;
        }

        /// <summary>
        /// Обрабатывает выбор столбца в меню.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Аргументы события.</param>
        private void ColumnVisibilityContextMenuItem_Click(
            object sender,
            RoutedEventArgs e)
        {
            // For a checkable MenuItem, WPF flips IsChecked before raising Click, so an unchecked
            // item here means the user wants the column hidden. A missing or empty Tag ends the
            // handler without any change.
            MenuItem menuItem = sender as MenuItem;
            string id = Convert.ToString(
                menuItem?.Tag);
            if (string.IsNullOrEmpty(id))
                return;

            SetColumnHidden(
                id,
                !menuItem.IsChecked);
        }

        /// <summary>
        /// Загружает размер окна увеличения при наведении курсора.
        /// </summary>
        private void LoadCursorPreviewSettings()
        {
            // Reads both stored values, then syncs the menu check mark and pushes the size to the
            // label and both preview images.
            _cursorPreviewSize = _layoutSettingsService.GetCursorPreviewSize();
            _isCursorPreviewEnabled = _layoutSettingsService.GetCursorPreviewEnabled();
            CursorPreviewMenuItem.Checked = _isCursorPreviewEnabled;
            ApplyCursorPreviewSize();
        }

        /// <summary>
        /// The main menu item has no checked state of its own to read here, so it inverts the field
        /// instead.
        /// </summary>
        private void CursorPreviewMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetCursorPreviewEnabled(!_isCursorPreviewEnabled);
        }

        private void CursorPreviewContextMenuItem_Click(
            object sender,
            RoutedEventArgs e)
        {
            // The context menu item has already toggled its own IsChecked, so that value is passed
            // on as it stands.
            SetCursorPreviewEnabled(
                CursorPreviewContextMenuItem.IsChecked);
        }

        /// <summary>
        /// Включает или выключает увеличение при наведении курсора.
        /// </summary>
        /// <param name="isEnabled">Признак включения.</param>
        private void SetCursorPreviewEnabled(
            bool isEnabled)
        {
            // The field, the main menu check mark and the saved setting are updated together.
            // Turning the preview off also closes the popup and releases the current row's large
            // previews.
            _isCursorPreviewEnabled = isEnabled;
            CursorPreviewMenuItem.Checked = isEnabled;
            _layoutSettingsService.SaveCursorPreviewEnabled(isEnabled);

            if (!isEnabled)
                CloseCursorPreview();
        }

        private void DecreaseCursorPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // Each button press moves the size by 32. Clamping happens in ChangeCursorPreviewSize.
            ChangeCursorPreviewSize(-32);
        }

        private void IncreaseCursorPreviewButton_Click(object sender, RoutedEventArgs e)
        {
            ChangeCursorPreviewSize(32);
        }

        /// <summary>
        /// Сдвигает размер окна увеличения и запоминает ограниченное значение.
        /// </summary>
        /// <param name="difference">Изменение размера.</param>
        private void ChangeCursorPreviewSize(int difference)
        {
            // The new size is clamped by the settings service. At a limit the clamped value equals
            // the current one, so nothing is saved or reapplied; pressing increase at the upper
            // bound is therefore a no-op.
            int size = DrawingProcessingLayoutSettingsService.ClampCursorPreviewSize(
                _cursorPreviewSize + difference);
            if (size == _cursorPreviewSize)
                return;

            _cursorPreviewSize = size;
            _layoutSettingsService.SaveCursorPreviewSize(size);
            ApplyCursorPreviewSize();
        }

        /// <summary>
        /// Применяет размер окна увеличения к интерфейсу.
        /// </summary>
        private void ApplyCursorPreviewSize()
        {
            // The label shows the numeric size formatted for the user's culture.
            CursorPreviewSizeText.Text = _cursorPreviewSize.ToString(
                CultureInfo.CurrentCulture);
            SetCursorPreviewImageSize(CursorModelPreviewImage);
            SetCursorPreviewImageSize(CursorDrawingPreviewImage);
        }

        /// <summary>
        /// Устанавливает размер изображения окна увеличения.
        /// </summary>
        /// <param name="image">Окно вывода изображения.</param>
        private void SetCursorPreviewImageSize(Image image)
        {
            // Only the maximum size is set, so the value caps each image rather than forcing it to
            // an exact size.
            image.MaxWidth = _cursorPreviewSize;
            image.MaxHeight = _cursorPreviewSize;
        }

        /// <summary>
        /// Получает подпись пункта увеличения при наведении курсора.
        /// </summary>
        private string GetCursorPreviewMenuText()
        {
            return GetText(
                "CursorPreviewContextMenuItem.Text",
                "Preview beside cursor");
        }

        /// <summary>
        /// Локализует элементы управления увеличением.
        /// </summary>
        private void ApplyCursorPreviewContextMenu()
        {
            // The check state is copied from the field because the preview may have been toggled
            // from the main menu since the context menu was last prepared.
            CursorPreviewContextMenuItem.Header = GetCursorPreviewMenuText();
            CursorPreviewContextMenuItem.IsChecked = _isCursorPreviewEnabled;
            CursorPreviewSizeLabel.Text = GetText(
                "CursorPreviewSizeLabel.Text",
                "Preview size");
            AutomationProperties.SetName(
                CursorPreviewSizeMenuItem,
                CursorPreviewSizeLabel.Text);
            SetSymbolButtonText(
                DecreaseCursorPreviewButton,
                GetText(
                    "DecreaseCursorPreviewButton.ToolTip",
                    "Decrease preview size"));
            SetSymbolButtonText(
                IncreaseCursorPreviewButton,
                GetText(
                    "IncreaseCursorPreviewButton.ToolTip",
                    "Increase preview size"));
        }

        /// <summary>
        /// Задаёт кнопке компактной панели подсказку и имя для доступности.
        /// </summary>
        /// <param name="button">Кнопка управления.</param>
        /// <param name="text">Подпись кнопки.</param>
        private static void SetSymbolButtonText(
            Button button,
            string text)
        {
            // Symbol buttons have no readable caption, so the same text serves both as the tooltip
            // and as the accessible name.
            button.ToolTip = text;
            AutomationProperties.SetName(button, text);
        }

        /// <summary>
        /// Обрабатывает перемещение курсора по таблице.
        /// </summary>
        private void DrawingTable_MouseMove(object sender, MouseEventArgs e)
        {
            // With the preview off, mouse moves do no work at all.
            if (!_isCursorPreviewEnabled)
                return;

            // SetCursorPreviewRow turns a row that is not ready into null, so the check below
            // reads _cursorPreviewRow rather than the row under the cursor.
            SetCursorPreviewRow(GetRowUnderCursor(e));
            if (_cursorPreviewRow == null)
            {
                CloseCursorPreview();
                return;
            }

            // The position is taken relative to DrawingTable, so the popup offsets computed later
            // are in table coordinates.
            ShowCursorPreview(
                e.GetPosition(DrawingTable));
        }

        private void DrawingTable_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the table closes the popup and frees the large previews of the row that was
            // under the cursor.
            CloseCursorPreview();
        }

        private void DrawingProcessingWindow_Deactivated(object sender, EventArgs e)
        {
            // Deactivation closes the popup, so it does not linger over another window.
            CloseCursorPreview();
        }

        /// <summary>
        /// Получает строку таблицы под курсором.
        /// </summary>
        private DrawingProcessingTableItem GetRowUnderCursor(
            MouseEventArgs e)
        {
            // ContainerFromElement climbs from the element under the pointer to its DataGridRow.
            // Pointers over headers or empty space yield null, and so does any row whose item is
            // not a DrawingProcessingTableItem.
            DependencyObject source = e.OriginalSource as DependencyObject;
            return ItemsControl.ContainerFromElement(DrawingTable, source)
                       is DataGridRow row
                ? row.Item as DrawingProcessingTableItem
                : null;
        }

        /// <summary>
        /// Подгружает увеличенные изображения текущей строки.
        /// </summary>
        private void SetCursorPreviewRow(
            DrawingProcessingTableItem row)
        {
            // Rows that are not ready are treated the same as no row, so no large previews are
            // loaded for them.
            if (row != null &&
                !row.IsReady)
                row = null;

            // The same row under the cursor on successive mouse moves returns early, so the large
            // images are loaded once per row rather than on every move.
            if (ReferenceEquals(_cursorPreviewRow, row))
                return;

            // ClearLargePreviews is called on the row being left, so only the row under the cursor
            // is asked to hold large previews.
            if (_cursorPreviewRow != null)
                _cursorPreviewRow.ClearLargePreviews();

            _cursorPreviewRow = row;
            if (row == null)
            {
                // With no row, both images get a null source, which also collapses them, so
                // HasCursorPreviewImages reports false.
                SetCursorPreviewImage(
                    CursorModelPreviewImage,
                    null);
                SetCursorPreviewImage(
                    CursorDrawingPreviewImage,
                    null);
                return;
            }

            // Both large previews are loaded through the table service before their properties are
            // read. A preview that stays null leaves its image collapsed.
            _tableService.LoadLargeModelPreview(row);
            _tableService.LoadLargeDrawingPreview(row);
            SetCursorPreviewImage(
                CursorModelPreviewImage,
                row.ModelPreviewLarge);
            SetCursorPreviewImage(
                CursorDrawingPreviewImage,
                row.DrawingPreviewLarge);
        }

        /// <summary>
        /// Задаёт источник и видимость окна увеличения.
        /// </summary>
        private static void SetCursorPreviewImage(
            Image image,
            BitmapSource source)
        {
            image.Source = source;
            // Visibility is the flag HasCursorPreviewImages checks, so an image with a null source
            // never counts as available.
            image.Visibility = source == null
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        /// <summary>
        /// Показывает увеличение рядом с курсором.
        /// </summary>
        private void ShowCursorPreview(Point position)
        {
            // If neither image is available, the popup is closed instead of being shown empty.
            if (!HasCursorPreviewImages())
            {
                CloseCursorPreview();
                return;
            }

            // The popup is opened before positioning. On the first show its block may not be
            // measured yet, which GetCursorPreviewLength covers.
            CursorPreviewPopup.IsOpen = true;
            UpdateCursorPreviewPosition(position);
        }

        /// <summary>
        /// Определяет наличие готового увеличения.
        /// </summary>
        private bool HasCursorPreviewImages()
        {
            return CursorModelPreviewImage.Visibility == Visibility.Visible ||
                   CursorDrawingPreviewImage.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Закрывает окно увеличения и очищает строку.
        /// </summary>
        private void CloseCursorPreview()
        {
            // Clearing the row after closing also collapses both images and calls
            // ClearLargePreviews on the previous row.
            CursorPreviewPopup.IsOpen = false;
            SetCursorPreviewRow(null);
        }

        /// <summary>
        /// Рассчитывает положение окна увеличения.
        /// </summary>
        private void UpdateCursorPreviewPosition(Point position)
        {
            // Measured sizes are used when available, so the side chosen below matches the real
            // popup size.
            double width = GetCursorPreviewLength(CursorPreviewBlock.ActualWidth);
            double height = GetCursorPreviewLength(CursorPreviewBlock.ActualHeight);
            CursorPreviewPopup.HorizontalOffset = GetCursorPreviewLeft(
                position.X,
                width);
            CursorPreviewPopup.VerticalOffset = GetCursorPreviewTop(
                position.Y,
                height);
        }

        /// <summary>
        /// Возвращает размер окна увеличения до измерения WPF.
        /// </summary>
        private double GetCursorPreviewLength(
            double actualLength)
        {
            // Before WPF has measured the block, ActualWidth and ActualHeight are 0. The size is
            // then estimated as the preview size plus the gap; taking the gap as 16 and the size
            // as 256, the estimate is 272.
            return actualLength > 0d
                ? actualLength
                : _cursorPreviewSize + CursorPreviewGap;
        }

        /// <summary>
        /// Выбирает горизонтальную сторону от курсора.
        /// </summary>
        private double GetCursorPreviewLeft(
            double cursorX,
            double width)
        {
            // The popup goes to the right of the cursor when it fits inside the table, otherwise
            // to the left, clamped at 0. Taking the gap as 16: cursor X 500, width 300 and a table
            // 700 wide give 516 + 300 = 816 > 700, so the left edge is max(0, 500 - 16 - 300) =
            // 184.
            double rightOffset = cursorX + CursorPreviewGap;
            return rightOffset + width <= DrawingTable.ActualWidth
                ? rightOffset
                : Math.Max(
                    0d,
                    cursorX - CursorPreviewGap - width);
        }

        /// <summary>
        /// Выбирает вертикальную сторону от курсора.
        /// </summary>
        private double GetCursorPreviewTop(
            double cursorY,
            double height)
        {
            // Above the cursor is preferred; if that would go past the top, the popup goes below.
            // Taking the gap as 16: cursor Y 40 and height 300 give 40 - 16 - 300 = -276, so the
            // top becomes 40 + 16 = 56. There is no clamp at the bottom.
            double topOffset = cursorY - CursorPreviewGap - height;
            return topOffset >= 0d
                ? topOffset
                : cursorY + CursorPreviewGap;
        }

        private static bool IsTreeModeEnabled
        {
            // The saved preference. It can be on while the tree is not active, for example when
            // the loaded model has no structure.
            get { return Settings.Default.drawings_tree_mode; }
        }

        private bool IsTreeActive
        {
            // The tree counts as active exactly while the tree column exists. AddTreeColumn and
            // RemoveTreeColumn are the only places that set it.
            get { return _treeColumn != null; }
        }

        private bool IsTreeAvailable
        {
            get
            {
                // The tree needs a non-empty assembly structure and at least one read row.
                return _assemblyStructure != null
                       && !_assemblyStructure.IsEmpty
                       && _flatRows.Count > 0;
            }
        }

        /// <summary>
        /// Задаёт свежий результат чтения.
        /// </summary>
        private void SetRowSource(IReadOnlyList<DrawingProcessingTableItem> rows, AssemblyStructure structure)
        {
            // ReplaceRows runs first, and the rows are then appended to _flatRows, which
            // ClearTreeState empties between models. The structure must be stored before
            // ApplyTree, because IsTreeAvailable reads it.
            ReplaceRows(rows);
            _flatRows.AddRange(rows);
            _assemblyStructure = structure;

            // ApplyTree returns by itself when the tree is unavailable, so an enabled preference
            // with a flat model simply leaves the flat list in place.
            if (IsTreeModeEnabled)
            {
                ApplyTree();
            }

            UpdateTreeMenuState();
        }

        /// <summary>
        /// Сбрасывает дерево вместе с первой колонкой - при смене модели.
        /// </summary>
        private void ClearTreeState()
        {
            // The tree column goes first so the table stops drawing tree cells. The collapsed
            // paths are cleared because they belong to the old model's nodes.
            RemoveTreeColumn();
            _treeRows.Clear();
            _collapsedNodes.Clear();
            _flatRows.Clear();
            _assemblyStructure = null;
            UpdateTreeMenuState();
        }

        /// <summary>
        /// Переключает режим дерева и запоминает выбор.
        /// </summary>
        private void SetTreeModeEnabled(bool enabled)
        {
            // The choice is saved at once. Enabling can still leave the tree inactive when it is
            // unavailable; UpdateTreeMenuState then shows the item unchecked.
            Settings.Default.drawings_tree_mode = enabled;
            Settings.Default.Save();

            if (enabled)
                ApplyTree();
            else
                RestoreFlatRows();

            UpdateTreeMenuState();
        }

        /// <summary>
        /// Включает режим дерева: строит строки и добавляет колонку.
        /// </summary>
        private void ApplyTree()
        {
            // The IsTreeActive guard also stops _treeRows from being appended a second time. It
            // relies on RestoreFlatRows and ClearTreeState being the places that empty it.
            if (!IsTreeAvailable || IsTreeActive)
                return;

            // The layout service builds tree rows from the flat rows and the structure. A
            // component used in several sub-assemblies can appear more than once, and later copies
            // are marked as repeated.
            _treeRows.AddRange(DrawingTreeLayoutService.Build(_flatRows, _assemblyStructure));
            // Hints are set before the rows reach the table.
            SetRepeatHints();
            SetTableRows(_treeRows.Select(row => row.Item));

            AddTreeColumn();
        }

        /// <summary>
        /// Помечает повторы подсказкой с номером строки исходной модели.
        /// </summary>
        private void SetRepeatHints()
        {
            // The {0} placeholder receives RepeatedFromRow of the repeated item, for example
            // "Repeats the model shown in row 3."
            string text = LocalizationText.Common(
                "MainTableRepeatedRowHint",
                "Repeats the model shown in row {0}.");

            foreach (DrawingTreeRow row in _treeRows.Where(r => r.IsRepeated))
            {
                row.Item.SetRepeatHint(string.Format(
                    CultureInfo.CurrentCulture,
                    text,
                    row.Item.RepeatedFromRow));
            }
        }

        /// <summary>
        /// Выключает дерево: возвращает плоский список без лишних колонок и ячеек.
        /// </summary>
        private void RestoreFlatRows()
        {
            // Doing nothing when the tree is already off keeps FrozenColumnCount from being
            // decremented twice.
            if (!IsTreeActive)
                return;

            RemoveTreeColumn();

            // Each item drops its tree layout, so cells in flat mode draw no tree data.
            foreach (DrawingTreeRow row in _treeRows)
                row.Item.ClearTreeRow();

            _treeRows.Clear();
            _collapsedNodes.Clear();
            // The flat rows come back in their stored read order, not in any order from the tree.
            SetTableRows(_flatRows);
        }

        /// <summary>
        /// Пересобирает дерево для неизменившегося набора строк.
        /// </summary>
        private void RebuildTree()
        {
            if (!IsTreeActive)
                return;

            // The collapsed paths are copied because RestoreFlatRows clears the set.
            List<string> collapsed = _collapsedNodes.ToList();

            RestoreFlatRows();
            ApplyTree();

            // If the rebuilt tree is no longer available, the saved collapse state is dropped
            // along with it.
            if (!IsTreeActive)
                return;

            // Collapsed paths are restored and applied to the new rows, so a rebuild keeps the
            // sub-assemblies the user had folded.
            _collapsedNodes.UnionWith(collapsed);
            ApplyCollapsedState();
        }

        /// <summary>
        /// Показывает строки в таблице.
        /// </summary>
        private void SetTableRows(IEnumerable<DrawingProcessingTableItem> rows)
        {
            // A pending cell edit is committed before the collection is replaced, so it lands on
            // its own item. The selection is cleared because its cells point at the previous row
            // order, and the preview is closed because its row may no longer be shown.
            DrawingTable.CommitEdit(DataGridEditingUnit.Row, true);
            DrawingTable.SelectedCells.Clear();
            CloseCursorPreview();

            _rows.Clear();
            foreach (DrawingProcessingTableItem row in rows)
                _rows.Add(row);

            // The status line is refreshed after each change of the shown rows.
            UpdateStatus();
        }

        /// <summary>
        /// Добавляет колонку дерева первой в таблицу.
        /// </summary>
        private void AddTreeColumn()
        {
            // The deepest level is passed to the column, presumably for its width. The guard
            // avoids Max, which throws on an empty sequence.
            int maxLevel = _treeRows.Count == 0
                ? 0
                : _treeRows.Max(row => row.Level);

            // The column takes the header style from the table's resources, plus callbacks for
            // reading an item's layout, toggling a node, and collapsing or expanding everything.
            _treeColumn = new TreeColumn(
                maxLevel,
                (Style)DrawingTable.FindResource(typeof(DataGridColumnHeader)),
                GetTreeRowOf,
                ToggleTreeNode,
                SetAllCollapsed);
            // Columns.Add appends the column at the end, and the DisplayIndex change just below
            // moves it to the front.
            DrawingTable.Columns.Add(_treeColumn);

            // DisplayIndex 0 переносит колонку в начало.
            _treeColumn.DisplayIndex = 0;
            // Frozen columns are the first ones by display index, so adding one keeps the
            // previously frozen columns frozen and freezes the tree column as well.
            DrawingTable.FrozenColumnCount++;
            // Any active sort is removed because tree rows must stay in the order the builder
            // produced.
            DisableColumnSorting();
        }

        private void RemoveTreeColumn()
        {
            if (_treeColumn == null)
                return;

            // The decrement pairs with the increment in AddTreeColumn, so the frozen count goes
            // back to what it was before the tree.
            DrawingTable.Columns.Remove(_treeColumn);
            _treeColumn = null;
            DrawingTable.FrozenColumnCount--;

            // Возвращаем обычную сортировку списка.
            DrawingTable.CanUserSortColumns = true;
        }

        /// <summary>
        /// Выключает сортировку: иерархия держится на порядке строк,
        /// и любая сортировка сломала бы геометрию дерева.
        /// </summary>
        private void DisableColumnSorting()
        {
            ClearColumnSorting();
            DrawingTable.CanUserSortColumns = false;
        }

        private void ClearColumnSorting()
        {
            // Sort descriptions and per-column arrows are both cleared, so items return to
            // collection order and no header keeps a stale sort glyph.
            if (DrawingTable.Items.SortDescriptions.Count > 0)
                DrawingTable.Items.SortDescriptions.Clear();

            foreach (DataGridColumn column in DrawingTable.Columns)
                column.SortDirection = null;
        }

        private static TreeRowLayout GetTreeRowOf(object dataContext)
        {
            // Returns null for objects that are not table items and for items without a tree
            // layout.
            return (dataContext as DrawingProcessingTableItem)?.TreeRow;
        }

        /// <summary>
        /// Заново рисует уже построенные колонки дерева.
        /// </summary>
        private void RefreshTreePresenters()
        {
            // Only presenters that already exist are redrawn, so a collapse change updates the
            // glyphs without rebuilding the column.
            foreach (TreePresenter presenter in VisualTreeSearch.FindChildren<TreePresenter>(DrawingTable))
            {
                presenter.InvalidateVisual();
            }
        }

        private void ToggleTreeNode(object dataContext)
        {
            // Only rows with children can be toggled, so clicks on leaves and on non-tree data are
            // ignored.
            if (!(GetTreeRowOf(dataContext) is DrawingTreeRow row) || !row.HasChildren)
                return;

            // Remove returns false when the path is absent, in which case it is added, so one call
            // flips the node's state.
            if (!_collapsedNodes.Remove(row.NodePath))
                _collapsedNodes.Add(row.NodePath);

            ApplyCollapsedState();
        }

        /// <summary>
        /// Сворачивает или разворачивает все субсборки.
        /// </summary>
        private void SetAllCollapsed(bool collapsed)
        {
            if (!IsTreeActive)
                return;

            // Expanding everything is the empty set. Collapsing starts from that empty set and
            // then adds the nodes to fold.
            _collapsedNodes.Clear();

            if (collapsed)
            {
                // Корневой уровень не трогаем: без него дерево не видно.
                foreach (DrawingTreeRow row in _treeRows)
                {
                    // Only nested nodes with children are collected; leaves have nothing to hide.
                    if (row.HasChildren && row.Level > 0)
                        _collapsedNodes.Add(row.NodePath);
                }
            }

            ApplyCollapsedState();
        }

        /// <summary>
        /// Применяет свёрнутые субсборки ко всей таблице:
        /// спрятанные строки, снятое выделение со спрятанных ячеек и обводку.
        /// </summary>
        private void ApplyCollapsedState()
        {
            // The service returns the indexes, within _treeRows, of the rows hidden under
            // collapsed nodes. Those indexes line up with the loop below.
            HashSet<int> hidden = TreeLayoutService.SetCollapsedNodes(_treeRows, _collapsedNodes);

            // Every tree row gets its flag set, so rows that were hidden before and are no longer
            // inside a collapsed node become visible again.
            for (int i = 0; i < _treeRows.Count; i++)
                _treeRows[i].Item.IsHidden = hidden.Contains(i);

            // Выделенные ячейки вложенных строк спрятанной субсборки не видны:
            // иначе по выделению можно вычистить данные невидимой строки.
            foreach (DataGridCellInfo cell in DrawingTable.SelectedCells.Where(IsHiddenCell).ToList())
                DrawingTable.SelectedCells.Remove(cell);

            // Presenters are redrawn for the new glyphs, and related-row marks are refreshed
            // without hidden rows.
            RefreshTreePresenters();
            UpdateRelatedRows();
        }

        private static bool IsHiddenCell(DataGridCellInfo cell)
        {
            return cell.Item is DrawingProcessingTableItem row && row.IsHidden;
        }

        /// <summary>
        /// Обводит строки с моделью выбранной строки и запускает их рисование.
        /// </summary>
        private void UpdateRelatedRows()
        {
            // Вне дерева выделение относится к множеству строк, а не к одной модели.
            DrawingProcessingTableItem selected = IsTreeActive ? GetSingleSelectedRow() : null;

            foreach (DrawingProcessingTableItem row in _rows)
            {
                // A row counts as related when it shares its Primary with the selected row, is not
                // that row, and is visible. For example, a part that appears under two
                // sub-assemblies marks its other visible copy when one copy is selected.
                row.IsRelatedToSelection = selected != null
                                           && !ReferenceEquals(row, selected)
                                           && !row.IsHidden
                                           && ReferenceEquals(row.Primary, selected.Primary);
            }

            // Arrows depend on final row positions, so they are drawn after layout rather than
            // here.
            ScheduleTreeArrowsUpdate();
        }

        private DrawingProcessingTableItem GetSingleSelectedRow()
        {
            // Distinct folds several selected cells of one row into a single row. Zero rows or
            // several rows give null.
            List<DrawingProcessingTableItem> rows = DrawingTable.SelectedCells
                .Select(cell => cell.Item)
                .OfType<DrawingProcessingTableItem>()
                .Distinct()
                .ToList();
            return rows.Count == 1 ? rows[0] : null;
        }

        private IEnumerable<DrawingProcessingTableItem> GetPrimaryRows()
        {
            // Rows not marked as repeated, so each model is taken once even when the tree shows it
            // several times.
            return _rows.Where(row => !row.IsRepeated);
        }

        /// <summary>
        /// Откладывает перерисовку стрелок до окончания разметки таблицы.
        /// </summary>
        private void ScheduleTreeArrowsUpdate()
        {
            // Loaded priority runs the callback after the pending layout pass, so row positions
            // are current. Queued calls are harmless, because each one clears the layer first.
            Dispatcher.BeginInvoke(
                (Action) UpdateTreeArrows,
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void UpdateTreeArrows()
        {
            // The layer is cleared before any check, so arrows disappear when the tree is turned
            // off or the window is disposed.
            TreeArrowsLayer.Children.Clear();

            if (_isDisposed || !IsTreeActive)
                return;

            // Indexes come from Items in display order. Rows that are not in Items give -1 and are
            // dropped.
            List<int> related = _rows.Where(row => row.IsRelatedToSelection)
                .Select(row => DrawingTable.Items.IndexOf(row))
                .Where(index => index >= 0)
                .ToList();
            // The selection is read again when the arrows are drawn, because it may have changed
            // since the update was scheduled.
            DrawingProcessingTableItem selected = related.Count == 0 ? null : GetSingleSelectedRow();
            double? statusRight = GetStatusColumnRight();

            // No arrows are drawn without a single selected row or a visible status header to
            // anchor them to.
            if (selected == null || statusRight == null)
                return;

            TreeArrows.Draw(
                TreeArrowsLayer,
                DrawingTable,
                GetRowsViewport(),
                statusRight.Value,
                DrawingTable.Items.IndexOf(selected),
                related);
        }

        /// <summary>
        /// Правый край статусной колонки в слое стрелок, если её заголовок виден.
        /// </summary>
        private double? GetStatusColumnRight()
        {
            // The header is found among the realized visual children. A header that is hidden or
            // not realized gives null and therefore no arrows.
            DataGridColumnHeader header = VisualTreeSearch.FindChildren<DataGridColumnHeader>(DrawingTable)
                .FirstOrDefault(item => ReferenceEquals(item.Column, StatusColumn));

            if (header == null || !header.IsVisible)
                return null;

            // The header's right edge is translated into the arrow layer's coordinates, so the
            // arrows line up with the status column even after horizontal scrolling.
            return header.TranslatePoint(new Point(header.ActualWidth, 0), TreeArrowsLayer).X;
        }

        private void TreeSortMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Like the preview toggle, the main menu inverts the saved preference, while the
            // context menu passes its already toggled check state.
            SetTreeModeEnabled(!IsTreeModeEnabled);
        }

        private void TreeSortContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetTreeModeEnabled(TreeSortContextMenuItem.IsChecked);
        }

        private void CollapseAssembliesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetAllCollapsed(true);
        }

        private void ExpandAssembliesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SetAllCollapsed(false);
        }

        /// <summary>
        /// Локализует команды сортировки по текстам главной формы.
        /// </summary>
        private void ApplyTreeMenuLocalization()
        {
            // Texts come from the main form's resources, with English fallbacks. The context menu
            // copies them later.
            SortMenuItem.Text =
                GetMainFormText("toolStripMenuItem_sort.Text", "Sort");
            TreeSortMenuItem.Text = GetMainFormText(
                "treeSortToolStripMenuItem.Text",
                "Within sub-assemblies");
            CollapseAssembliesMenuItem.Text = GetMainFormText(
                "collapseAssembliesToolStripMenuItem.Text",
                "Collapse all sub-assemblies");
            ExpandAssembliesMenuItem.Text = GetMainFormText(
                "expandAssembliesToolStripMenuItem.Text",
                "Expand all sub-assemblies");

            UpdateTreeMenuState();
        }

        private void UpdateTreeMenuState()
        {
            // The sort item is enabled when a tree can be built, and checked only while the tree
            // is active, not merely because the preference is on.
            TreeSortMenuItem.Enabled = IsTreeAvailable;
            TreeSortMenuItem.Checked = IsTreeActive;
            UpdateTreeSortQuickButton();

            // Collapsing and expanding only make sense while tree rows are shown.
            CollapseAssembliesMenuItem.Enabled = IsTreeActive;
            ExpandAssembliesMenuItem.Enabled = IsTreeActive;
        }

        /// <summary>
        /// Подписывает пункты дерева в контекстном меню таблицы и задаёт их доступность.
        /// </summary>
        private void ApplyTreeContextMenu()
        {
            // Headers are copied from the main menu texts, so ApplyTreeMenuLocalization must run
            // before this for the context menu to be localized.
            SortContextMenuItem.Header = SortMenuItem.Text;

            TreeSortContextMenuItem.Header = TreeSortMenuItem.Text;
            TreeSortContextMenuItem.IsChecked = IsTreeActive;
            MenuItemAvailability.SetDescription(
                TreeSortContextMenuItem,
                GetMainFormText(
                    "treeSortHint.Text",
                    "Every sub-assembly is followed by its components. A component used in several sub-assemblies is shown in each of them."));

            // A reason is attached only when the item is disabled.
            string treeReason = IsTreeAvailable ? null : GetTreeUnavailableMenuReason();
            MenuItemAvailability.Set(TreeSortContextMenuItem, IsTreeAvailable, treeReason);

            // When the tree cannot be built, the collapse items reuse the tree's reason. When it
            // could be built but is off, they tell the user to turn it on first.
            string collapseReason = IsTreeActive
                ? null
                : treeReason ?? GetText(
                    "CollapseAssembliesContextMenu.DisabledToolTip",
                    "Turn on Sort > Within sub-assemblies first.");

            CollapseAssembliesContextMenuItem.Header = CollapseAssembliesMenuItem.Text;
            MenuItemAvailability.Set(
                CollapseAssembliesContextMenuItem,
                IsTreeActive,
                collapseReason);

            ExpandAssembliesContextMenuItem.Header = ExpandAssembliesMenuItem.Text;
            MenuItemAvailability.Set(
                ExpandAssembliesContextMenuItem,
                IsTreeActive,
                collapseReason);
        }

        /// <summary>
        /// Текст подсказки команды сортировки и пункта меню таблицы.
        /// </summary>
        private string GetTreeUnavailableMenuReason()
        {
            // An empty table and a model without sub-assemblies get different explanations.
            return _flatRows.Count == 0
                ? GetText(
                    "TreeSortContextMenuItem.EmptyDisabledToolTip",
                    "Load models into the table first.")
                : GetMainFormText(
                    "treeSortUnavailableHint.Text",
                    "Load an assembly together with its sub-assemblies to sort within sub-assemblies.");
        }

        /// <summary>
        /// Получает текст главной формы из ресурсов программы.
        /// </summary>
        /// <param name="key">Ключ ресурса.</param>
        /// <param name="fallback">Резервный текст.</param>
        private static string GetMainFormText(string key, string fallback)
        {
            return MainFormTextProvider.GetString(key, fallback);
        }

        /// <summary>
        /// Откладывает обновление маркера заливки до окончания разметки таблицы.
        /// </summary>
        private void ScheduleFillHandleUpdate()
        {
            // Deferred in the same way as the tree arrows, so the handle is placed against the
            // finished layout.
            Dispatcher.BeginInvoke(
                (Action) UpdateFillHandle,
                System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void UpdateFillHandle()
        {
            // The block is not recomputed during a fill drag, so the range being dragged stays
            // fixed.
            if (_isFillDragging || _isDisposed)
                return;

            // GetSelectionBlock returns the selected columns and writes the first and last row
            // indexes into the fields.
            _fillColumns = GetSelectionBlock(out _fillFirstRow, out _fillLastRow);
            PlaceFillHandle();
        }

        /// <summary>
        /// Переставляет маркер заливки и стрелки дерева после перекладки таблицы.
        /// </summary>
        private void DrawingTable_LayoutChanged(object sender, EventArgs e)
        {
            // After a layout change, only positions are refreshed; the stored selection block is
            // kept as it is.
            PlaceFillHandle();
            UpdateTreeArrows();
        }

        /// <summary>
        /// Ставит маркер заливки на угол выделенного блока или прячет его,
        /// если блок больше не соответствует таблице.
        /// </summary>
        private void PlaceFillHandle()
        {
            if (_isFillDragging || _isDisposed)
                return;

            // A stale block or a missing corner hides the handle.
            Point? corner = IsFillBlockCurrent() ? GetFillHandleCorner() : null;
            FillHandle.Visibility = corner == null
                ? Visibility.Collapsed
                : Visibility.Visible;

            if (corner == null)
                return;

            // The handle is centred on the corner and shifted one unit up and left. For a handle 7
            // wide at corner X 100, the left edge is 100 - 3.5 - 1 = 95.5.
            Canvas.SetLeft(FillHandle, corner.Value.X - FillHandle.Width / 2d - 1d);
            Canvas.SetTop(FillHandle, corner.Value.Y - FillHandle.Height / 2d - 1d);
        }

        private bool IsFillBlockCurrent()
        {
            // The block is stale once its last row is past the item count, or once any of its
            // columns is hidden or removed from the table.
            return _fillColumns != null
                   && _fillLastRow < DrawingTable.Items.Count
                   && _fillColumns.All(column =>
                       column.Visibility == Visibility.Visible
                       && DrawingTable.Columns.Contains(column));
        }
    }
}
