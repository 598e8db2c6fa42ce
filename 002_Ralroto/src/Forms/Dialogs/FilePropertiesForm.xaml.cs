/*
 * Shows the document properties of model files in an editable grid and lets the user reload or
 * delete them, either as a flat list of rows or as a transposed matrix that
 * DocumentPropertiesService builds from those rows. Both views read from the one properties
 * collection, and isTransposed picks which grid is visible and which grid edits are committed
 * from. Before the view switches or anything is deleted, pending cell and row edits are committed,
 * and in matrix mode the matrix table is copied back into the rows. Loading and deletion go
 * through DocumentPropertiesWindowActions, and a null result from either leaves the grid
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Models.Windows;
using ralroto.Services.Localization;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    public partial class FilePropertiesForm : DesktopWindow
    {
        /// <summary>
        /// False shows PropertiesGrid and true shows MatrixGrid; TransposeProperties flips it only
        /// after edits commit.
        /// </summary>
        private bool isTransposed;
        private readonly ObservableCollection<DocumentPropertyRow> properties = new ObservableCollection<DocumentPropertyRow>();

        public FilePropertiesForm()
        {
            InitializeComponent();
            PropertiesGrid.ItemsSource = properties;
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            Title = LocalizationText.Common("AllModelPropertiesTitle", "All model properties");
        }

        private void LoadPropertiesOnOpen(object sender, EventArgs e)
        {
            // Unsubscribing first means the properties load only once, on the first render.
            ContentRendered -= LoadPropertiesOnOpen;
            LoadProperties(sender, null);
        }

        private void LoadProperties(object sender, RoutedEventArgs e)
        {
            List<DocumentPropertyRow> rows = DocumentPropertiesWindowActions.GetProperties(this);
            // A null result keeps the rows already shown instead of clearing them.
            if (rows is null)
                return;

            // The same collection instance is refilled because PropertiesGrid.ItemsSource was
            // bound to it in the constructor.
            properties.Clear();
            foreach (DocumentPropertyRow row in rows)
                properties.Add(row);
            RenderProperties();
        }

        private void DeleteProperties(object sender, RoutedEventArgs e)
        {
            // Pending edits are committed first so matching and deletion see the values that were
            // typed.
            if (!CommitPropertyEdits())
                return;

            // The Tag of the clicked menu item names the delete action and is passed unchanged to
            // GetMatchingProperties.
            string action = Convert.ToString((sender as MenuItem)?.Tag);
            List<DocumentPropertyRow> rowsToDelete = GetPropertiesToDelete(action);
            if (rowsToDelete.Count == 0)
                return;
            if (!IsDeletionConfirmed(rowsToDelete))
                return;

            List<DocumentPropertyRow> deletedRows =
                DocumentPropertiesWindowActions.DeleteProperties(this, rowsToDelete);
            if (deletedRows is null)
                return;

            // Only the rows the action reports as deleted are removed, so rows it did not delete
            // stay in the grid.
            foreach (DocumentPropertyRow row in deletedRows)
                properties.Remove(row);

            RenderProperties();
        }

        private List<DocumentPropertyRow> GetPropertiesToDelete(string action)
        {
            // Takes the titles of main table columns with Index from 2 to 12 inclusive, so Index 1
            // and Index 13 are left out.
            List<string> columnTitles = MainTableWindowAdapter.GetColumns()
                .Where(column => column.Index > 1 && column.Index <= 12)
                .Select(column => column.Title)
                .ToList();

            return DocumentPropertiesService.GetMatchingProperties(
                properties,
                action,
                GetSelectedProperties(),
                columnTitles);
        }

        private bool IsDeletionConfirmed(List<DocumentPropertyRow> rows)
        {
            // The file count counts distinct paths, so 5 properties spread over 2 files reads
            // "Properties: 5" and "Files: 2".
            string message = string.Format(
                System.Globalization.CultureInfo.CurrentCulture,
                GetText(
                    "DeletePropertiesConfirmText",
                    "Delete the properties from the model files and save the files?\n\nProperties: {0}\nFiles: {1}\n\nThis cannot be undone."),
                rows.Count,
                rows.Select(row => row.FilePath).Distinct().Count());

            // No is the default button, so pressing Enter does not delete anything.
            return MessageBox.Show(
                this,
                message,
                Title,
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        private void TransposeProperties(object sender, RoutedEventArgs e)
        {
            // Committing before the toggle stops edits in the grid about to be hidden from being
            // lost.
            if (!CommitPropertyEdits())
                return;

            isTransposed = !isTransposed;
            RenderProperties();
        }

        private void RenderProperties()
        {
            PropertiesGrid.Visibility = isTransposed ? Visibility.Collapsed : Visibility.Visible;
            MatrixGrid.Visibility = isTransposed ? Visibility.Visible : Visibility.Collapsed;
            // The matrix is rebuilt from properties on every render, and the flat view sets it to
            // null.
            MatrixGrid.ItemsSource = isTransposed
                ? DocumentPropertiesService.GetPropertyMatrix(properties).DefaultView
                : null;

            // Refresh re-reads the row objects, so values changed on them while the matrix was
            // shown appear in the list.
            if (!isTransposed)
                PropertiesGrid.Items.Refresh();
        }

        private bool CommitPropertyEdits()
        {
            DataGrid grid = isTransposed ? MatrixGrid : PropertiesGrid;
            // Cell edits are committed before row edits, and a failed commit makes the calling
            // action stop.
            if (!grid.CommitEdit(DataGridEditingUnit.Cell, true))
                return false;
            if (!grid.CommitEdit(DataGridEditingUnit.Row, true))
                return false;
            if (isTransposed)
            {
                // Matrix edits exist only in the DataTable, so they are written back to the rows
                // here.
                DocumentPropertiesService.UpdatePropertiesFromMatrix(
                    (MatrixGrid.ItemsSource as DataView)?.Table);
            }

            return true;
        }

        private List<DocumentPropertyRow> GetSelectedProperties()
        {
            if (!isTransposed)
            {
                return PropertiesGrid.SelectedCells
                    .Select(cell => cell.Item)
                    .OfType<DocumentPropertyRow>()
                    .Distinct()
                    .ToList();
            }

            // Each matrix cell maps to zero or more rows through its DataRow and column name, and
            // Distinct drops rows reached from more than one cell.
            return MatrixGrid.SelectedCells
                .SelectMany(cell => DocumentPropertiesService.GetMatrixProperties(
                    (cell.Item as DataRowView)?.Row,
                    cell.Column.SortMemberPath))
                .Distinct()
                .ToList();
        }

        private void SetMatrixColumnHeader(
            object sender,
            DataGridAutoGeneratingColumnEventArgs e)
        {
            if (!(MatrixGrid.ItemsSource is DataView source))
                return;

            DataColumn column = source.Table.Columns[e.PropertyName];
            e.Column.Header = column.Caption;
            // SortMemberPath holds the DataColumn name, which GetSelectedProperties and
            // BeginMatrixEdit use to find the rows behind a cell.
            e.Column.SortMemberPath = e.PropertyName;
            // Columns with ordinal 0 and 1 are read-only.
            e.Column.IsReadOnly = column.Ordinal < 2;
        }

        private void BeginMatrixEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            List<DocumentPropertyRow> propertiesInCell = DocumentPropertiesService.GetMatrixProperties(
                (e.Row.Item as DataRowView)?.Row,
                e.Column.SortMemberPath);
            // Editing is cancelled for a cell that maps to no property.
            e.Cancel = propertiesInCell.Count == 0;
        }
    }
}
