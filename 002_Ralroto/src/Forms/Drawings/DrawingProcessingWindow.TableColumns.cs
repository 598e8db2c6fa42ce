/*
 * Builds and maintains the drawing grid's columns. Fixed system columns are registered under
 * string IDs. Property columns are created from the names the service provides and inserted before
 * the model preview column. _propertyColumns and _propertyColumnControls are parallel lists that
 * share indices. A persisted set of hidden IDs decides visibility. _columnWidths remembers a
 * column's actual width when it is hidden or measured. Property cells bind through an indexer path
 * to DrawingPropertyCell members, and triggers show the sync-state corner mark, the modified
 * background and the search highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Models.ComponentNumbers;

// ReSharper disable once CheckNamespace
namespace ralroto.Forms.Drawings
{
    // Table column layout and visibility helpers for drawing processing window.
    public partial class DrawingProcessingWindow
    {
        /// <summary>
        /// Order matters: system columns and hidden IDs must exist before the property columns are
        /// built, because creating a column reads the hidden set.
        /// </summary>
        private void LoadTableColumns()
        {
            _systemColumns.Clear();
            _systemColumns.AddRange(CreateSystemColumns());
            _hiddenColumns.Clear();
            foreach (string id in _columnsService.GetHiddenColumns())
            {
                _hiddenColumns.Add(id);
            }

            _propertyColumns.Clear();
            _propertyColumns.AddRange(_service.GetPropertyColumns());
            RebuildPropertyColumns();
            RebuildCodeColumns();
            ApplyColumnVisibility();
        }

        /// <summary>
        /// The rebuild replaces the property column objects and drops their entries from
        /// _columnWidths. Widths are therefore saved before it and reapplied after it.
        /// </summary>
        private void RefreshPropertyColumns()
        {
            SaveColumnWidths();
            _propertyColumns.Clear();
            _propertyColumns.AddRange(_service.GetPropertyColumns());
            RebuildPropertyColumns();
            ApplyColumnVisibility();
            ApplySavedColumnWidths();
        }

        private IEnumerable<SystemTableColumn> CreateSystemColumns()
        {
            // These IDs are the strings stored in the hidden-column set.
            return new[]
            {
                new SystemTableColumn(FileNumberColumn, "FileNumberColumn"),
                new SystemTableColumn(PathColumn, "PathColumn"),
                new SystemTableColumn(NameColumn, "NameColumn"),
                new SystemTableColumn(SheetColumn, "SheetColumn"),
                new SystemTableColumn(DrawingExistsColumn, "DrawingExistsColumn"),
                new SystemTableColumn(DraftingStandardColumn, "DraftingStandardColumn"),
                new SystemTableColumn(CurrentSheetTemplateColumn, "CurrentSheetTemplateColumn"),
                new SystemTableColumn(ModelPreviewColumn, "ModelPreviewColumn"),
                new SystemTableColumn(DrawingPreviewColumn, "DrawingPreviewColumn")
            };
        }

        private void RebuildPropertyColumns()
        {
            // The previous property columns leave both the grid and the width cache before new
            // ones are created.
            foreach (DataGridColumn column in _propertyColumnControls)
            {
                DrawingTable.Columns.Remove(column);
                _columnWidths.Remove(column);
            }

            _propertyColumnControls.Clear();
            // Insertion is sequential. If the model preview sits at index 6 and the names are A
            // and B, A lands at 6, B at 7, and the preview moves to 8.
            int index = GetPropertyColumnStartIndex();
            foreach (string name in _propertyColumns)
            {
                DataGridColumn column = CreatePropertyColumn(name);
                DrawingTable.Columns.Insert(index, column);
                _propertyColumnControls.Add(column);
                index++;
            }
        }

        private int GetPropertyColumnStartIndex()
        {
            int modelPreviewIndex = DrawingTable.Columns.IndexOf(ModelPreviewColumn);
            // When the model preview column is not in the grid, property columns are appended at
            // the end.
            return modelPreviewIndex >= 0 ? modelPreviewIndex : DrawingTable.Columns.Count;
        }

        private DataGridColumn CreatePropertyColumn(string name)
        {
            // A new column is 160 px wide with a minimum of 80. It starts hidden if its ID is in
            // the hidden set, and its Value binding is two-way.
            return new DataGridTextColumn
            {
                Header = name,
                MinWidth = 80,
                Width = new DataGridLength(160, DataGridLengthUnitType.Pixel),
                Visibility = GetColumnVisibility(GetPropertyColumnId(name)),
                ElementStyle = (Style)FindResource("WrappedCellTextStyle"),
                CellStyle = CreatePropertyCellStyle(name),
                Binding = CreatePropertyBinding(name, nameof(DrawingPropertyCell.Value), BindingMode.TwoWay)
            };
        }

        private Style CreatePropertyCellStyle(string name)
        {
            // The style is based on the default DataGridCell style, with the cell template
            // replaced.
            Style style = new Style(typeof(DataGridCell), (Style)FindResource(typeof(DataGridCell)));
            style.Setters.Add(new Setter(Control.TemplateProperty, FindResource("PropertyCellTemplate")));
            // One trigger is added for each sync state that has a corner brush.
            foreach (KeyValuePair<ComponentNumberSyncState, Brush> pair in NumberCornerBrushes)
            {
                AddSyncStateTrigger(style, name, pair.Key, pair.Value);
            }

            // The modified trigger is added after the sync triggers, and the search highlight is
            // added last.
            DataTrigger modifiedTrigger = new DataTrigger
            {
                Binding = CreatePropertyBinding(name, nameof(DrawingPropertyCell.IsModified), BindingMode.OneWay),
                Value = true
            };
            modifiedTrigger.Setters.Add(new Setter(Control.BackgroundProperty, ModifiedCellBrush));
            style.Triggers.Add(modifiedTrigger);
            AddSearchHighlight(style);
            return style;
        }

        private static void AddSyncStateTrigger(
            Style style,
            string name,
            ComponentNumberSyncState state,
            Brush corner)
        {
            // When the cell's SyncState equals this state, the corner brush is set and the tooltip
            // binds to SyncToolTip.
            DataTrigger trigger = new DataTrigger
            {
                Binding = CreatePropertyBinding(
                    name,
                    nameof(DrawingPropertyCell.SyncState),
                    BindingMode.OneWay),
                Value = state
            };
            trigger.Setters.Add(new Setter(CellCornerMark.BrushProperty, corner));
            trigger.Setters.Add(new Setter(
                ToolTipProperty,
                CreatePropertyBinding(name, nameof(DrawingPropertyCell.SyncToolTip), BindingMode.OneWay)));
            style.Triggers.Add(trigger);
        }

        private static Brush CreateFrozenBrush(System.Drawing.Color color)
        {
            // Only R, G and B are copied, so the brush is fully opaque whatever the source alpha
            // is.
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
            brush.Freeze();
            return brush;
        }

        private static Trigger CreateSelectedCellTrigger()
        {
            // A dynamic resource lets the selected background follow changes to the system
            // highlight colour.
            return new Trigger
            {
                Property = DataGridCell.IsSelectedProperty,
                Value = true,
                Setters =
                {
                    new Setter(
                        Control.BackgroundProperty,
                        new DynamicResourceExtension(SystemColors.HighlightBrushKey))
                }
            };
        }

        private static Binding CreatePropertyBinding(string name, string member, BindingMode mode)
        {
            // LostFocus means an edited value reaches the source only when the cell editor loses
            // focus.
            return new Binding(GetPropertyBindingPath(name, member))
            {
                Mode = mode,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
        }

        internal static string GetPropertyBindingPath(string name, string member)
        {
            // Indexer arguments in a WPF property path use ^ as their escape character, so ^ is
            // escaped first to avoid doubling the escapes added after it. For example, "A,B"
            // becomes "[A^,B].Value", and null becomes "[].Value".
            string value = (name ?? "").Replace("^", "^^").Replace("]", "^]").Replace(",", "^,");
            return "[" + value + "]." + member;
        }

        private void ApplyColumnVisibility()
        {
            foreach (SystemTableColumn column in _systemColumns)
            {
                SetColumnVisible(column.Column, !IsColumnHidden(column.Id));
            }

            // Index i in _propertyColumnControls matches name i in _propertyColumns.
            for (int i = 0; i < _propertyColumnControls.Count; i++)
            {
                SetColumnVisible(_propertyColumnControls[i], !IsColumnHidden(GetPropertyColumnId(_propertyColumns[i])));
            }
        }

        private void SetColumnVisible(DataGridColumn column, bool isVisible)
        {
            if (column == null)
            {
                return;
            }

            // The width is recorded before hiding, while the column is still visible and has an
            // actual width.
            if (!isVisible)
            {
                RememberColumnWidth(column);
            }

            column.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private Visibility GetColumnVisibility(string id)
        {
            return IsColumnHidden(id) ? Visibility.Collapsed : Visibility.Visible;
        }

        private bool IsColumnHidden(string id)
        {
            return _hiddenColumns.Contains(id);
        }

        internal static string GetPropertyColumnId(string name)
        {
            // Names are trimmed, so " Mass " and "Mass" share one ID.
            return PropertyColumnIdPrefix + (name ?? "").Trim();
        }

        private string GetColumnId(DataGridColumn column)
        {
            if (column == null)
            {
                return "";
            }

            // Columns are matched by reference, not by header.
            foreach (SystemTableColumn systemColumn in _systemColumns)
            {
                if (ReferenceEquals(systemColumn.Column, column))
                {
                    return systemColumn.Id;
                }
            }

            int propertyIndex = _propertyColumnControls.IndexOf(column);
            // A column that is neither a system nor a property column yields an empty ID.
            return propertyIndex >= 0 ? GetPropertyColumnId(_propertyColumns[propertyIndex]) : "";
        }

        private void RememberColumnWidth(DataGridColumn column)
        {
            // Only visible columns with a positive actual width are recorded; otherwise any
            // earlier entry is kept.
            if (column.Visibility != Visibility.Visible)
            {
                return;
            }

            if (column.ActualWidth <= 0)
            {
                return;
            }

            _columnWidths[column] = column.ActualWidth;
        }

        private double GetLayoutWidth(DataGridColumn column)
        {
            RememberColumnWidth(column);
            // An absolute width is clamped between MinWidth and MaxWidth, so 160 with a minimum of
            // 80 stays 160. Star or auto widths fall back to the remembered width, or to
            // DefaultColumnWidth if none is remembered.
            return column.Width.IsAbsolute
                ? Math.Max(column.MinWidth, Math.Min(column.MaxWidth, column.Width.Value))
                : _columnWidths.TryGetValue(column, out double width) ? width : DefaultColumnWidth;
        }
    }
}
