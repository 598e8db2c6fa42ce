/*
 * Lets the user pick a folder, lists the SOLIDWORKS assemblies, parts and drawings found there
 * after filtering by the ribbon's type and name options, and exports the selected rows to the
 * chosen formats through a connected SOLIDWORKS instance. A folder search fills _foundFiles, and
 * RefreshTable filters that list into _rows, which the grid shows and the status bar counts. The
 * format list exists only while a connection is held; RefreshFormats rebuilds it and keeps earlier
 * ticks by name. The export click runs a chain of checks and prompts, then RunExportAsync disables
 * this window and the main form and runs ExportService on a background worker. Progress and error
 * callbacks come back to the UI thread through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Input;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Models.Export;
using ralroto.Properties;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Export;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using SolidWorks.Interop.sldworks;

namespace ralroto.Forms.Export
{
    using Settings = ralroto.Properties.Settings;
    public partial class ExportDwgPdfJpg : Window, ILocalizableWindow
    {
        /// <summary>
        /// Each lookup through this provider passes a key together with an English fallback text.
        /// </summary>
        private static readonly ResourceTextProvider TextProvider = new ResourceTextProvider("ralroto.Forms.Export.ExportDwgPdfJpg");
        private readonly ExportFileCatalogService _catalogService = new ExportFileCatalogService();
        private readonly ExportFormatCatalogService _formatCatalogService = new ExportFormatCatalogService();
        private readonly FolderSelectionService _folderSelectionService = new FolderSelectionService();
        /// <summary>
        /// Bound to the grid; holds the filtered subset of the search result, and the per-type
        /// counts in the status bar are taken from it.
        /// </summary>
        private readonly ObservableCollection<ExportFileItem> _rows = new ObservableCollection<ExportFileItem>();
        /// <summary>
        /// Bound to the format list; emptied whenever there is no SOLIDWORKS connection.
        /// </summary>
        private readonly ObservableCollection<ExportFormatOption> _formatOptions = new ObservableCollection<ExportFormatOption>();

        /// <summary>
        /// Zero means no usable connection; the status bar reads this value to choose its version
        /// text.
        /// </summary>
        private int _solidWorksReleaseYear;
        /// <summary>
        /// Set only at the end of the constructor, so that refresh handlers raised while
        /// InitializeComponent builds the controls return early instead of touching unbound
        /// collections.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// The full, unfiltered result of the last folder search; filter changes re-read it and
        /// never modify it.
        /// </summary>
        private List<ExportFileItem> _foundFiles = new List<ExportFileItem>();
        private readonly ExportService _exportService = new ExportService();
        /// <summary>
        /// Progress text is not localized; ReportExportProgress appends the current file name on a
        /// new line.
        /// </summary>
        private const string ExportFilesMessage = "Exporting files...";
        /// <summary>
        /// Caps how many failed files the error dialog lists; the total failure count is still
        /// shown.
        /// </summary>
        private const int ReportedFailureLimit = 10;
        /// <summary>
        /// Null when not connected; cleared after a failed format query so the next export attempt
        /// connects again.
        /// </summary>
        private SldWorks _solidWorksApplication;
        /// <summary>
        /// Guards the async click handler, which the user could trigger again while an export is
        /// awaited.
        /// </summary>
        private bool _isExporting;

        public ExportDwgPdfJpg()
        {
            InitializeComponent();
            // The item sources are bound before _isInitialized is set, so the first
            // ApplyLocalization can refresh into live collections.
            ExportTable.ItemsSource = _rows;
            FormatsList.ItemsSource = _formatOptions;
            // This subscription keeps the window reachable from the localization service, so the
            // Closed handler removes it.
            LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
            _isInitialized = true;
            ApplyLocalization();
        }

        private void ExportDwgPdfJpg_Closed(object sender, EventArgs e)
        {
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
            // Drops the SOLIDWORKS reference and resets the wait cursor in case the window closes
            // while it is still overridden.
            ClearSolidWorksConnection();
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// After retranslating the labels, RefreshTable rebuilds the rows so that translated type
        /// names are assigned again.
        /// </summary>
        public void ApplyLocalization()
        {
            Title = GetText("$this.Text", "Export");
            ApplyRibbonLocalization();
            ApplyColumnLocalization();
            RefreshTable();
        }

        private void ApplyRibbonLocalization()
        {
            ExportRibbonTab.Header = GetText("$this.Text", "Export");
            SourceGroup.Header = GetText("SourceGroup.Text", "Source");
            SelectFolderButton.Label = GetText("button_folder.Text", "Select folder");
            IncludeSubfoldersCheckBox.Label = GetText("checkBox_all_directories.Text", "All folders");
            FileTypesGroup.Header = GetText("FileTypesGroup.Text", "File types");
            ModelsScopeButton.Content = GetText("ModelsScope.Text", "Models");
            AssembliesCheckBox.Content = GetText("checkBox_assembly.Text", "Assemblies");
            PartsCheckBox.Content = GetText("checkBox_parts.Text", "Parts");
            DrawingsScopeButton.Content = GetText("checkBox_drawings.Text", "Drawings");
            FormatsTitle.Text = GetText("FormatsGroup.Text", "Export formats");
            ApplyFilterLocalization();
            ApplyExportButtonLocalization();
        }

        private void ApplyFilterLocalization()
        {
            FiltersGroup.Header = GetText("FiltersGroup.Text", "Filters");
            ExcludeBackupCheckBox.Label = GetText("checkBox_exclude_backup.Text", "Exclude backup");
            ExcludeBackupCheckBox.ToolTip = GetText("checkBox_exclude_backup.ToolTip", "");
            ExcludeCopyCheckBox.Label = GetText("checkBox_exclude_copy.Text", "Exclude copy");
            ExcludeCopyCheckBox.ToolTip = GetText("checkBox_exclude_copy.ToolTip", "");
            ExcludeRussianCopyCheckBox.Label = GetText("checkBox_exclude_copy_ru.Text", "Exclude Russian copy marker");
            ExcludeRussianCopyCheckBox.ToolTip = GetText("checkBox_exclude_copy_ru.ToolTip", "");
        }

        private void ApplyExportButtonLocalization()
        {
            ExportGroup.Header = GetText("$this.Text", "Export");
            ExportButton.Label = GetText("button_export.Text", "Export");
            ExportButton.ToolTip = GetText("ExportHint.Text", "Files are exported one at a time. A file that was already open in SOLIDWORKS stays open.");
        }

        private void ApplyColumnLocalization()
        {
            // Path and name headers come from the shared Globalization resources; the type header
            // comes from this window's own resources.
            PathColumn.Header = Globalization.Path;
            NameColumn.Header = Globalization.FileName;
            TypeColumn.Header = GetText("TypeColumn", "Type");
        }

        /// <summary>
        /// Any value other than Assembly or Part receives the drawing label.
        /// </summary>
        private string GetFileTypeName(ExportFileType fileType)
        {
            if (fileType == ExportFileType.Assembly)
                return GetText("AssemblyType", "Assembly");
            if (fileType == ExportFileType.Part)
                return GetText("PartType", "Part");
            return GetText("DrawingType", "Drawing");
        }

        private static string GetText(string key, string fallback)
        {
            return TextProvider.GetString(key, fallback);
        }

        /// <summary>
        /// The event may be raised off the UI thread; in that case the call is marshalled
        /// synchronously before the controls are touched.
        /// </summary>
        private void LocalizationService_LanguageChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                ApplyLocalization();
                return;
            }

            Dispatcher.Invoke(ApplyLocalization);
        }

        private void SelectFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty result means the dialog was cancelled; the last remembered folder is passed
            // as the starting location.
            var folder = _folderSelectionService.SelectFolder(Globalization.PlaceForSearchingCDF_SolidWorksFiles, Settings.Default.selected_folder, GetWindowHandle());
            if (folder.Length == 0)
                return;

            // The folder is stored in the settings before the search, so it becomes the start
            // location for the next dialog.
            Settings.Default.selected_folder = folder;
            SearchFiles(folder);
        }

        private void SearchFiles(string folder)
        {
            // The wait cursor covers only the search and is reset in finally even if Search
            // throws; the table refresh runs afterwards.
            Mouse.OverrideCursor = Cursors.Wait;
            try { _foundFiles = _catalogService.Search(folder); }
            finally { Mouse.OverrideCursor = null; }
            RefreshTable();
        }

        private void SelectionOption_Changed(object sender, RoutedEventArgs e)
        {
            // Formats are refreshed before the table because the offered formats depend on the
            // selected file types.
            RefreshFormats();
            RefreshTable();
        }

        private void SelectionScope_Changed(object sender, RoutedEventArgs e)
        {
            // Does the same work as SelectionOption_Changed for the scope toggles.
            RefreshFormats();
            RefreshTable();
        }

        private void RefreshTable()
        {
            if (!_isInitialized)
                return;

            // Rebuilds the whole collection, so the grid loses its selection on every filter or
            // language change.
            var rows = _catalogService.GetSelectedFiles(_foundFiles, GetSelectionOptions());
            _rows.Clear();
            foreach (var row in rows)
            {
                row.FileTypeName = GetFileTypeName(row.FileType);
                _rows.Add(row);
            }
            UpdateStatus();
        }

        private ExportSelectionOptions GetSelectionOptions()
        {
            // The Models toggle gates both model types: with Models off and Assemblies ticked,
            // IncludeAssemblies is false. Drawings do not depend on it.
            bool includeModels = IsChecked(ModelsScopeButton);
            return new ExportSelectionOptions
            {
                IncludeSubfolders = IsChecked(IncludeSubfoldersCheckBox),
                IncludeAssemblies = includeModels && IsChecked(AssembliesCheckBox),
                IncludeParts = includeModels && IsChecked(PartsCheckBox),
                IncludeDrawings = IsChecked(DrawingsScopeButton),
                ExcludeBackupFiles = IsChecked(ExcludeBackupCheckBox),
                ExcludeCopyFiles = IsChecked(ExcludeCopyCheckBox),
                ExcludeRussianCopyFiles = IsChecked(ExcludeRussianCopyCheckBox)
            };
        }

        private static bool IsChecked(System.Windows.Controls.Primitives.ToggleButton button)
        {
            // An indeterminate (null) state counts as unchecked.
            return button.IsChecked == true;
        }

        /// <summary>
        /// Returns true only when a format list was loaded. With no connection it clears the list
        /// and year silently; when the query fails it drops the connection and shows the error.
        /// </summary>
        private bool RefreshFormats()
        {
            if (!_isInitialized)
                return false;

            if (_solidWorksApplication == null)
            {
                _formatOptions.Clear();
                _solidWorksReleaseYear = 0;
                UpdateStatus();
                return false;
            }

            // Captured before the list is cleared: a format stays ticked if the new list has a
            // format with the same name, for example PDF after switching from drawings to drawings
            // plus parts.
            var previousSelection = GetSelectedFormatNames();
            var result = _formatCatalogService.GetFormatsForApplication(GetSelectionOptions(), _solidWorksApplication);
            // Stored before the success check; on failure ClearSolidWorksConnection sets it back
            // to zero.
            _solidWorksReleaseYear = result.ReleaseYear;
            _formatOptions.Clear();
            if (!result.IsSuccessful)
            {
                ClearSolidWorksConnection();
                ShowError(result.ErrorMessage);
                return false;
            }

            foreach (var format in result.Formats)
                _formatOptions.Add(new ExportFormatOption(format) { IsSelected = previousSelection.Contains(format.Name) });
            UpdateStatus();
            return true;
        }

        private List<string> GetSelectedFormatNames()
        {
            var names = new List<string>();
            foreach (var option in _formatOptions)
            {
                if (option.IsSelected)
                    names.Add(option.Definition.Name);
            }
            return names;
        }

        private void ExportTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // The type counts cover every visible row, not only the selected ones; the selected
            // count is shown separately.
            StatusTextBlock.Text = string.Format(CultureInfo.CurrentCulture,
                "| {0} = {1}| {2} = {3}| {4} = {5} |   {6} = {7}   |   {8}",
                Globalization.Assemblies, GetFileTypeCount(ExportFileType.Assembly),
                Globalization.Parts, GetFileTypeCount(ExportFileType.Part),
                Globalization.Drawings, GetFileTypeCount(ExportFileType.Drawing),
                Globalization.SelectedRows, ExportTable.SelectedItems.Count,
                GetSolidWorksVersionText());
        }

        private string GetSolidWorksVersionText()
        {
            // A positive year means formats were loaded from a live connection.
            if (_solidWorksReleaseYear > 0)
                return "SOLIDWORKS " + _solidWorksReleaseYear.ToString(CultureInfo.InvariantCulture);
            return GetText("SolidWorksNotRunning", "SOLIDWORKS is not connected");
        }

        private int GetFileTypeCount(ExportFileType fileType)
        {
            var count = 0;
            foreach (var row in _rows)
            {
                if (row.FileType == fileType)
                    count++;
            }
            return count;
        }

        private void ShowInformation(string message)
        {
            MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ShowError(string message)
        {
            MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private WindowHandle GetWindowHandle()
        {
            // Wraps the WPF window handle as a WinForms IWin32Window so that the folder dialog and
            // progress bar can be given this window as their owner.
            return new WindowHandle(new WindowInteropHelper(this).Handle);
        }

        private void ExportDwgPdfJpg_Loaded(object sender, RoutedEventArgs e)
        {
            // Connects as soon as the window is shown; if no instance is found, this fails without
            // a message.
            EnsureSolidWorksConnection();
        }

        private bool EnsureSolidWorksConnection()
        {
            // An existing connection is reused, and its formats are queried again to confirm it
            // still responds.
            if (_solidWorksApplication != null)
                return RefreshFormats();

            Mouse.OverrideCursor = Cursors.Wait;
            try { _solidWorksApplication = AppServices.solid_connect(); }
            finally { Mouse.OverrideCursor = null; }
            if (_solidWorksApplication == null)
                return false;
            if (RefreshFormats())
                return true;

            // Also covers a false return from RefreshFormats that did not clear the connection
            // itself, for example when the window is not yet initialized.
            ClearSolidWorksConnection();
            return false;
        }

        private void ClearSolidWorksConnection()
        {
            _solidWorksApplication = null;
            _solidWorksReleaseYear = 0;
        }

        /// <summary>
        /// Checks run in this order: re-entry, connection, formats, table not empty, selected rows,
        /// count confirmation, overwrite prompt. Each stops silently or with an information box.
        /// </summary>
        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isExporting)
                return;

            if (!EnsureSolidWorksConnection())
                return;

            var formats = GetSelectedFormats();
            if (formats.Count == 0)
            {
                ShowInformation(Globalization.SelectExportFormat);
                return;
            }
            if (_rows.Count == 0)
            {
                ShowInformation(Globalization.NoOneFileToExport);
                return;
            }

            var files = GetSelectedRows();
            if (files.Count == 0)
            {
                ShowInformation(Globalization.ZeroRowsSelected);
                return;
            }
            if (!IsExportConfirmed(files.Count))
                return;

            var options = GetExportOptions(formats);
            // The prompt gets a callback that lists the paths the export would overwrite for
            // whatever options it currently holds; it returns false when the user cancels.
            if (!ExportFilePrompt.Ask(this, Title, options, current => _exportService.GetConflictingExportPaths(files, current)))
                return;

            // The catch is needed because an exception escaping an async void handler would not
            // return to any caller.
            try
            {
                ShowExportResult(await RunExportAsync(_solidWorksApplication, files, options));
            }
            catch (Exception ex)
            {
                ShowError("[EXPORTUI-001] Export failed: " + ex.Message);
            }
        }

        private List<ExportFormatDefinition> GetSelectedFormats()
        {
            var formats = new List<ExportFormatDefinition>();
            foreach (var option in _formatOptions)
            {
                if (option.IsSelected)
                    formats.Add(option.Definition);
            }
            return formats;
        }

        private List<ExportFileItem> GetSelectedRows()
        {
            var rows = new List<ExportFileItem>();
            foreach (var item in ExportTable.SelectedItems)
            {
                var row = item as ExportFileItem;
                if (row != null)
                    rows.Add(row);
            }
            // Sorting by FileNumber makes the export follow the table's numbering whatever order
            // the rows were clicked in.
            rows.Sort((left, right) => left.FileNumber.CompareTo(right.FileNumber));
            return rows;
        }

        private bool IsExportConfirmed(int selectedCount)
        {
            // Shows the total visible row count against the selected count; "\r" provides the line
            // breaks.
            string message = Globalization.TotalRows + " = " + _rows.Count + "\r" +
                "\r" + Globalization.SelectedRows + " = " + selectedCount;
            return MessageBox.Show(this, message, Globalization.ContinueQuestion, MessageBoxButton.YesNo)
                   == MessageBoxResult.Yes;
        }

        private async Task<ExportResult> RunExportAsync(SldWorks application, List<ExportFileItem> files, ExportOptions options)
        {
            // Both enabled states are saved first so the finally block can restore them even when
            // the export throws.
            bool ownerWasEnabled = IsEnabled;
            // A missing main form is treated as enabled.
            bool mainWasEnabled = AppServices.main_form == null || AppServices.main_form.Enabled;
            _isExporting = true;

            try
            {
                IsEnabled = false;
                if (AppServices.main_form != null)
                    AppServices.main_form.Enabled = false;

                AppServices.progress_bar_start(files.Count, null, GetWindowHandle());
                AppServices.SetProgressMessage(ExportFilesMessage);
                // The counter is 1-based: it is incremented inside the per-file callback before
                // ReportExportProgress uses it as files[current - 1].
                int current = 0;
                return await SolidWorksBackgroundWorker.ExecuteAsync(() =>
                    _exportService.ExportFiles(
                        application,
                        OpenExportDocument,
                        files,
                        options,
                        () => ReportExportProgress(++current, files),
                        null),
                    CancellationToken.None);
            }
            finally
            {
                AppServices.progress_bar_close(null);
                IsEnabled = ownerWasEnabled;
                if (AppServices.main_form != null)
                    AppServices.main_form.Enabled = mainWasEnabled;
                _isExporting = false;
            }
        }

        /// <summary>
        /// Runs on the background worker, so load error messages are shown on the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private ModelDoc2 OpenExportDocument(SldWorks application, string path)
        {
            return SolidWorksConnectionService.GetModelDocument(application, path, AppServices.file_open_loading_error, message =>
            {
                Dispatcher.Invoke(new Action(() => ShowError(message)));
            });
        }

        private static ExportOptions GetExportOptions(List<ExportFormatDefinition> formats)
        {
            var options = new ExportOptions();
            options.Formats.AddRange(formats);
            return options;
        }

        /// <summary>
        /// Called from the worker; it re-invokes itself on the UI thread and returns that result.
        /// It returns false once the progress window's cancel flag is set. Example: the third of
        /// ten files sets the bar to 3 of 10 and shows files[2].
        /// </summary>
        private bool ReportExportProgress(int current, IList<ExportFileItem> files)
        {
            if (!Dispatcher.CheckAccess())
                return Dispatcher.Invoke(new Func<bool>(() => ReportExportProgress(current, files)));
            if (AppServices.load_process.cancel)
                return false;

            AppServices.SetProgressValue(files.Count, current);
            AppServices.SetProgressMessage(ExportFilesMessage + Environment.NewLine + files[current - 1].FileName);
            return true;
        }

        private void ShowExportResult(ExportResult result)
        {
            // Any failure produces an error box, even when the run also finished; otherwise the
            // message tells whether the export completed or was stopped.
            if (result.FailedFiles.Count > 0)
            {
                ShowError(GetFailureMessage(result));
                return;
            }
            ShowInformation(result.IsCompleted ? Globalization.Done : Globalization.ActionStoped);
        }

        private static string GetFailureMessage(ExportResult result)
        {
            string message = Globalization.FilesErrors + " " + result.FailedFiles.Count;
            // Example: with 14 failures the message states 14 and lists the first 10 entries.
            int count = Math.Min(result.FailedFiles.Count, ReportedFailureLimit);
            for (int index = 0; index < count; index++)
                message = message + Environment.NewLine + result.FailedFiles[index];
            return message;
        }

        /// <summary>
        /// A minimal holder that only exposes a raw window handle.
        /// </summary>
        private sealed class WindowHandle : System.Windows.Forms.IWin32Window
        {
            public WindowHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
