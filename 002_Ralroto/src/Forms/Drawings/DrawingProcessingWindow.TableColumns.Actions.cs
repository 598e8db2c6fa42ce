/*
 * Shows the column chooser and applies its result. Items are built for the property columns and
 * the system columns from their IDs and current visibility. After OK, the hidden-ID set is rebuilt
 * from the dialog, saved through _columnsService, and the property column titles go to _service.
 * The header context menu uses the column under the pointer to decide whether Hide column and the
 * width items apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Services;

// ReSharper disable once CheckNamespace
namespace ralroto.Forms.Drawings
{
    // Table column layout and visibility helpers for drawing processing window.
    public partial class DrawingProcessingWindow
    {
        private async void TableColumnsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            await RunDrawingActionAsync(ShowTableColumns);
        }

        private void ShowTableColumns()
        {
            DrawingTableColumnsWindow window = new DrawingTableColumnsWindow(
                CreatePropertyColumnItems(), CreateSystemColumnItems());
            if (WpfWindowService.ShowDialog(window, HostWindow) != true)
            {
                return;
            }

            SetTableColumns(window.PropertyColumns, window.SystemColumns);
        }

        private List<DrawingTableColumnItem> CreatePropertyColumnItems()
        {
            // The ID is a fixed prefix plus the trimmed name, so visibility matches on that ID and
            // not on the display name.
            return _propertyColumns.Select(name => new DrawingTableColumnItem(
                    GetPropertyColumnId(name), name, !IsColumnHidden(GetPropertyColumnId(name)), true))
                .ToList();
        }

        private List<DrawingTableColumnItem> CreateSystemColumnItems()
        {
            // A header that converts to null becomes an empty title.
            return _systemColumns.Select(column => new DrawingTableColumnItem(
                    column.Id, Convert.ToString(column.Column.Header) ?? "", !IsColumnHidden(column.Id), false))
                .ToList();
        }

        private void SetTableColumns(
            IEnumerable<DrawingTableColumnItem> propertyColumns,
            IEnumerable<DrawingTableColumnItem> systemColumns)
        {
            List<DrawingTableColumnItem> propertyItems = propertyColumns.ToList();
            // The hidden set is rebuilt from scratch, so an ID left out of both dialog lists is no
            // longer hidden.
            _hiddenColumns.Clear();
            foreach (DrawingTableColumnItem item in propertyItems.Concat(systemColumns))
            {
                if (!item.IsVisible)
                {
                    _hiddenColumns.Add(item.Id);
                }
            }

            SaveTableColumns();
            // The service receives the property titles in the order the dialog returns them.
            _service.SetPropertyColumns(propertyItems.Select(item => item.Title));
        }

        private void SaveTableColumns()
        {
            _columnsService.SaveHiddenColumns(_hiddenColumns);
        }

        private void SetContextMenuColumn(DependencyObject source)
        {
            _contextMenuColumn = GetColumnFromSource(source);
        }

        private void ApplyColumnContextMenu()
        {
            // A column counts as present only if it maps to a known system or property column ID.
            bool hasColumn = GetColumnId(_contextMenuColumn).Length > 0;

            ApplyColumnsVisibilityContextMenu();
            HideColumnContextMenuItem.Header = GetText("HideColumnContextMenuItem.Text", "Hide column");
            HideColumnContextMenuItem.Visibility = GetMenuVisibility(hasColumn);
            ApplyColumnWidthContextMenu(hasColumn);
        }
    }
}
