/*
 * Shows the table's column names as a multi-select list, preselects the names already stored, and
 * writes the whole selection back through AutomaticFillSettingsService on every change made after
 * construction. The apply button runs the automatic fill on the selected columns and reports
 * issues, an empty outcome or a summary. When the hide_settings_of_auto_fill_in setting is on, the
 * window closes itself as soon as it loads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Localization;
using ralroto.Services.Windows;
using ralroto.Properties;
using ralroto.Forms.Main;
using ralroto.Forms.Dialogs;

namespace ralroto.Forms.Settings
{
    /// <summary>
    /// Interaction logic for AutoFillSettings.xaml
    /// </summary>
    public partial class AutoFillSettings : DesktopWindow
    {
        /// <summary>
        /// Adding the stored names raises SelectionChanged once per item, so without this guard
        /// each Add would save a partial selection over the stored one.
        /// </summary>
        private bool isInitializing = true;

        public AutoFillSettings()
        {
            InitializeComponent();
            ColumnsList.ItemsSource = AutomaticFillSettingsService.GetColumnNames();

            string[] selectedNames = AutomaticFillSettingsService.GetSelectedColumnNames();

            // Walks the current column names rather than the stored ones, so a stored name that is
            // no longer a column is dropped from the selection.
            foreach (string item in ColumnsList.Items)
            {
                if (selectedNames.Contains(item))
                {
                    ColumnsList.SelectedItems.Add(item);
                }
            }

            isInitializing = false;
            // The setting is checked only when Loaded fires, after construction has finished.
            Loaded += CloseHiddenSettings;
        }

        private void CloseHiddenSettings(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.hide_settings_of_auto_fill_in)
            {
                Close();
            }
        }

        /// <summary>
        /// Saves the complete current selection each time, not just the item that changed.
        /// </summary>
        private void SaveColumnSelection(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
            {
                return;
            }

            AutomaticFillSettingsService.SetColumns(ColumnsList.SelectedItems.Cast<string>());
        }

        /// <summary>
        /// SelectAll and UnselectAll raise SelectionChanged, so the result is saved through
        /// SaveColumnSelection.
        /// </summary>
        private void SelectAllColumns(object sender, RoutedEventArgs e) => ColumnsList.SelectAll();
        private void ClearColumnSelection(object sender, RoutedEventArgs e) => ColumnsList.UnselectAll();

        /// <summary>
        /// The checks run in order: an empty main table, fill issues, nothing at all happened, then
        /// the summary.
        /// </summary>
        private void ApplyAutomaticFill(object sender, RoutedEventArgs e)
        {
            if (AppServices.GetMainTableRowCount() == 0)
            {
                MessageBox.Show(this, Globalization.NoRowsToWork);
                return;
            }

            Models.AutomaticFillResult result = AppServices.FillConfiguredProperties(ColumnsList.SelectedItems.Cast<string>());

            // Only the first ten issue reasons are listed, and the window stays open with no
            // DialogResult.
            if (result.Issues.Count > 0)
            {
                using ErrorDetailsDialog error = ErrorDetailsDialog.CreateFromDiagnostic(
                    "[AUTOFILLSET-001] Some cells could not be filled. Review the table before saving."
                    + Environment.NewLine + string.Join(Environment.NewLine, result.Issues.Take(10).Select(issue => issue.Reason)));
                WpfWindowService.ShowDialog(error, this);
                return;
            }

            // All three counts at zero means no selected property had an applicable rule.
            if (result.Updates.Count == 0 && result.SkippedCells == 0 && result.Refusals.Count == 0)
            {
                MessageBox.Show(this, GetText("NoRules", "Choose properties with calculation enabled and automatic fill rules in Settings > Properties."), Title);
                return;
            }

            MessageBox.Show(this, GetResultMessage(result), Title);
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        /// <summary>
        /// For example, 3 refusals and 5 updates give the refusal text with 3; 0 refusals and 5
        /// updates give Done; both at 0 give the no-change text.
        /// </summary>
        private string GetResultMessage(Models.AutomaticFillResult result)
        {
            // A refusal is reported first, with the number of cells that were not filled.
            if (result.Refusals.Count > 0)
            {
                return string.Format(
                    Services.Localization.LocalizationText.Common("AutomaticFillValuesNotInserted", "Values were not inserted in {0} cells, so that SolidWorks does not show wrong values. The reasons are in the tooltips of the highlighted cells."),
                    result.Refusals.Count);
            }

            if (result.Updates.Count > 0)
            {
                return Globalization.Done;
            }

            return GetText("NoValuesChanged", "No values were changed. Check calculation and overwrite options for the selected properties.");
        }
    }
}
