/*
 * Brings SolidWorks forward and drives the column-header context menu of the main table.
 * ShowColumnContextMenu stores the clicked column index in the shared context_menu_class,
 * refreshes the menu sections for that column, then opens the menu at the pointer. Later actions,
 * such as the width setter, read the index back from there. The width editor checks its input with
 * MainTableLayoutService and highlights bad input instead of applying it. The sort section enables
 * row moving only outside tree mode, and collapsing or expanding assemblies only inside it.
 */
using System.Net.Http;
using System.Windows.Controls;
using System.Windows.Forms;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Models;
using ralroto.Properties;
using ralroto.Resources;
using ralroto.Services;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using WinFormsMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using WpfControl = System.Windows.Controls.Control;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void ShowSolidWorks()
        {
            SolidWorks.Interop.sldworks.SldWorks solidWorksApplication = AppServices.solid_connect();
            if (solidWorksApplication == null) return;
            SolidWorksConnectionService.ShowAndActivate(solidWorksApplication);
        }

        private void ShowColumnContextMenu(int columnIndex)
        {
            // Set first, because applying a width later reads this shared index rather than taking
            // it as a parameter.
            AppServices.context_menu_class.column_index = columnIndex;
            SetColumnFilterValues(columnIndex);
            SetColumnFilterColors(columnIndex);
            SetColumnVisibilityItems();
            SetHideColumnItemState();
            UpdateColumnCalculationMenu(columnIndex);
            UpdateColumnOverwriteMenu(columnIndex);
            UpdateWriteToSolidWorksMenu(columnIndex);
            UpdateEvaluatedValuesMenu(columnIndex);
            UpdateAutomaticFillAvailability();
            freezeColumnMenuItem.Checked = Services.Tables.MainTableLayoutService.IsColumnFrozen(dataGridView_main, columnIndex);
            UpdateColumnWidthMenu(columnIndex);
            UpdateSortMenuState();
            contextMenuStrip_columns.OpenAtPointer();
        }

        private void UpdateColumnWidthMenu(int columnIndex)
        {
            ColumnWidthLabel.Text = GetCommonText("MainTableColumnWidth", "Column width");
            ApplyColumnWidthButton.Content = GetCommonText("ApplyColumnWidth", "Apply");
            // The range shown is built from fixed values here, while the actual check is
            // IsValidColumnWidth.
            columnWidthMenuItem.ToolTip = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetCommonText("MainTableColumnWidthRange", "Enter a whole number from {0} to {1} px."),
                1,
                2000);
            // Clears the error background left by an earlier invalid entry.
            ColumnWidthInput.ClearValue(WpfControl.BackgroundProperty);
            // An index outside the column range leaves the box empty.
            bool hasValidColumn = columnIndex >= 0 && columnIndex < dataGridView_main.Columns.Count;
            ColumnWidthInput.Text = hasValidColumn
                ? dataGridView_main.Columns[columnIndex].Width.ToString(System.Globalization.CultureInfo.CurrentCulture)
                : "";
        }

        private void ApplyColumnWidthFromMenu(object sender, System.Windows.RoutedEventArgs e)
        {
            SetColumnWidthFromInput();
            e.Handled = true;
        }

        private void ApplyColumnWidthOnEnter(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return) return;
            SetColumnWidthFromInput();
            // Marking the key handled stops Enter from routing further.
            e.Handled = true;
        }

        private void SetColumnWidthFromInput()
        {
            int width;
            const System.Globalization.NumberStyles integerStyle = System.Globalization.NumberStyles.Integer;
            System.Windows.Media.Brush invalidInputBrush = System.Windows.Media.Brushes.MistyRose;
            // Parsing uses Integer style with the current culture, so surrounding spaces and a
            // sign are accepted but decimals and group separators are not. For example, " 150 "
            // parses to 150, while "150.5" fails.
            bool isNumber = int.TryParse(
                ColumnWidthInput.Text,
                integerStyle,
                System.Globalization.CultureInfo.CurrentCulture,
                out width);
            // On bad input the menu stays open, the box is highlighted, and its text is selected
            // for retyping.
            if (!isNumber || !Services.Tables.MainTableLayoutService.IsValidColumnWidth(width))
            {
                ColumnWidthInput.Background = invalidInputBrush;
                ColumnWidthInput.Focus();
                ColumnWidthInput.SelectAll();
                return;
            }

            // The width goes to the column stored when the menu opened, and the menu closes only
            // on success.
            Services.Tables.MainTableLayoutService.SetColumnWidth(dataGridView_main, AppServices.context_menu_class.column_index, width);
            contextMenuStrip_columns.Close();
        }

        private void UpdateSortMenuState()
        {
            bool isTreeModeAvailable = Services.Tables.MainTableTreeModeService.IsAvailable;
            bool isTreeModeActive = Services.Tables.MainTableTreeModeService.IsActive;
            string treeUnavailableReason = GetMenuText("treeSortUnavailableHint");
            treeSortToolStripMenuItem.ToolTipText = GetMenuText("treeSortHint");
            MenuItemAvailability.Set(
                treeSortToolStripMenuItem,
                isTreeModeAvailable,
                treeUnavailableReason);
            treeSortToolStripMenuItem.Checked = isTreeModeActive;

            string moveUnavailableReason = GetMenuText("moveRowsUnavailableHint");
            MenuItemAvailability.Set(moveUpToolStripMenuItem, !isTreeModeActive, moveUnavailableReason);
            MenuItemAvailability.Set(moveDownToolStripMenuItem, !isTreeModeActive, moveUnavailableReason);
            MenuItemAvailability.Set(selectedToolStripMenuItem, !isTreeModeActive, moveUnavailableReason);
            // When tree mode itself is unavailable, the assembly items show the tree reason
            // instead of the subassembly reason.
            string assemblyUnavailableReason = isTreeModeAvailable
                ? GetMenuText("subAssembliesUnavailableHint")
                : treeUnavailableReason;
            MenuItemAvailability.Set(collapseAssembliesToolStripMenuItem,
                isTreeModeActive, assemblyUnavailableReason);
            MenuItemAvailability.Set(expandAssembliesToolStripMenuItem,
                isTreeModeActive, assemblyUnavailableReason);
        }
    }
}
