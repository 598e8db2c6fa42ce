/*
 * Lets the main window open grid files in SolidWorks, load files into the grid, and rename the
 * files listed in the grid. The Open context menu works out its file list from the right-clicked
 * row, the selected rows or all visible rows, and refreshes its items each time it opens. The load
 * commands gather paths from a file dialog, a folder scan, the active SolidWorks document or a
 * recent-files dialog, then pass them to AppServices.load. A rename validates the grid, closes
 * SolidWorks documents, rewrites references, renames files and reopens what was closed. All of
 * these share dataGridView_main, progressBar_main, AppServices state and the persisted
 * Settings.Default.selected_folder.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Models;
using ralroto.Models.Files;
using ralroto.Models.Tables;
using ralroto.Properties;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Files;
using ralroto.Services.SolidWorks;
using ralroto.Services.Tables;
using Ralroto.ProjectOrganization;
using Application = System.Windows.Forms.Application;
using DataGridView = System.Windows.Forms.DataGridView;
using DialogResult = System.Windows.Forms.DialogResult;
using Image = System.Drawing.Image;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ralroto.Forms.Main
{
    using Settings = ralroto.Properties.Settings;
    public partial class MainForm : DesktopWindow
    {
        #region Methods

        #region Internal Methods

        private void ShowUpdateError(string message)
        {
            // The warning goes to the trace listeners before the modal box blocks, so it is logged
            // even while the message is still on screen.
            Trace.TraceWarning("[UPDUI-002] Update installation failed. " + message);
            MessageBox.Show(this, message, "RALROTO update failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Wires the Open submenu handlers of the cell context menu. Each command builds its
        /// own scoped row/file list: the right-clicked row, the selected rows or all rows.
        /// </summary>
        private void InitializeOpenContextMenu()
        {
            // Refreshing on Opening, rather than once at startup, makes the items reflect the row
            // that was right-clicked and the selection at the moment the menu appears.
            contextMenuStrip_cell.Opening += UpdateOpenContextMenu;
            // Each handler ignores its sender and args and passes only a fixed scope and file
            // kind, so all six commands share one code path in OpenFiles.
            openRowModelContextMenu.Click += (sender, args) => OpenFiles(OpenFileScope.Row, MainTableFileKind.Model);
            openRowDrawingContextMenu.Click += (sender, args) => OpenFiles(OpenFileScope.Row, MainTableFileKind.Drawing);
            openSelectedModelsContextMenu.Click += (sender, args) => OpenFiles(OpenFileScope.Selected, MainTableFileKind.Model);
            openSelectedDrawingsContextMenu.Click += (sender, args) => OpenFiles(OpenFileScope.Selected, MainTableFileKind.Drawing);
            openAllModelsContextMenu.Click += (sender, args) => OpenFiles(OpenFileScope.All, MainTableFileKind.Model);
            openAllDrawingsContextMenu.Click += (sender, args) => OpenFiles(OpenFileScope.All, MainTableFileKind.Drawing);
        }

        /// <summary>
        /// Runs just before the cell menu is shown. The row items get the file name in their text,
        /// and every other item is enabled only when its scope has at least one file of the kind.
        /// </summary>
        private void UpdateOpenContextMenu(object sender, CancelEventArgs e)
        {
            SetRowOpenMenuItem(openRowModelContextMenu, MainTableFileKind.Model);
            SetRowOpenMenuItem(openRowDrawingContextMenu, MainTableFileKind.Drawing);

            SetOpenMenuItemState(openSelectedModelsContextMenu, IsAnyFileToOpen(OpenFileScope.Selected, MainTableFileKind.Model));
            SetOpenMenuItemState(openSelectedDrawingsContextMenu, IsAnyFileToOpen(OpenFileScope.Selected, MainTableFileKind.Drawing));
            SetOpenMenuItemState(openAllModelsContextMenu, IsAnyFileToOpen(OpenFileScope.All, MainTableFileKind.Model));
            SetOpenMenuItemState(openAllDrawingsContextMenu, IsAnyFileToOpen(OpenFileScope.All, MainTableFileKind.Drawing));
            // This must run after the six child items are set, because the parent Open item is
            // enabled only when at least one of its DesktopMenuItem children ended up enabled.
            SetOpenMenuItemState(openToolStripMenuItem, openToolStripMenuItem.Items.OfType<DesktopMenuItem>().Any(item => item.Enabled));
        }

        private void SetRowOpenMenuItem(DesktopMenuItem item, MainTableFileKind kind)
        {
            // Only the first file of the row scope is used, and the null from FirstOrDefault
            // becomes "" so the Length checks below cover the case where the row has no file.
            var file = GetFilesToOpen(OpenFileScope.Row, kind).FirstOrDefault() ?? "";
            // The label is rebuilt from the resource text on every opening, so the ": name" suffix
            // from the last right-click is replaced rather than added to.
            var baseText = GetMenuText(item.Name);

            SetOpenMenuItemState(item, file.Length > 0);
            // For a row whose model file is C:\p\A.SLDPRT, the text becomes the base text followed
            // by ": A.SLDPRT". Without a file, the plain base text is restored.
            item.Text = file.Length > 0 ? baseText + ": " + Path.GetFileName(file) : baseText;
        }

        private static void SetOpenMenuItemState(DesktopMenuItem item, bool enabled)
        {
            // The hint key is the item name with "UnavailableHint" appended, so
            // openAllModelsContextMenu looks up openAllModelsContextMenuUnavailableHint.
            MenuItemAvailability.Set(item, enabled, GetMenuText(item.Name + "UnavailableHint"));
        }

        /// <summary>
        /// Opens the requested scope's files in SolidWorks after the bulk-open confirmation.
        /// Files that don't exist are reported via the FileDoesntExistFileSkiped message
        /// and skipped.
        /// </summary>
        private void OpenFiles(OpenFileScope scope, MainTableFileKind kind)
        {
            var filesToOpen = GetFilesToOpen(scope, kind);

            // An empty scope returns before the confirmation dialog appears and before any
            // connection to SolidWorks is tried.
            if (filesToOpen.Count == 0)
            {
                return;
            }

            // The confirmation receives the file count. If the user declines, nothing is opened
            // and SolidWorks is not contacted.
            if (!BulkOpenConfirmation.IsConfirmed(this, filesToOpen.Count))
            {
                return;
            }

            var swApp = AppServices.solid_connect();

            // A null connection ends the command silently here. Nothing in this method reports it.
            if (swApp == null)
            {
                return;
            }

            foreach (var file in filesToOpen)
                OpenFileInSolidWorks(swApp, file);

            // After every file has been handled, SolidWorks is shown and activated once, so the
            // user lands in the application that now holds the documents.
            SolidWorksConnectionService.ShowAndActivate(swApp);
        }

        private List<string> GetFilesToOpen(OpenFileScope scope, MainTableFileKind kind)
        {
            // GetFilesToOpen and IsAnyFileToOpen both start from the same GetModelsToOpen sequence
            // for a scope. The click and the menu state therefore work from the same rows.
            return MainTableOpenFileService.GetFilesToOpen(GetModelsToOpen(scope), kind);
        }

        private bool IsAnyFileToOpen(OpenFileScope scope, MainTableFileKind kind)
        {
            return MainTableOpenFileService.IsAnyFileAvailable(GetModelsToOpen(scope), kind);
        }

        /// <summary>
        /// Rows hidden by filtering are skipped, rows with no model in the models store are
        /// dropped, and Distinct removes repeated models so a model reached through several rows is
        /// handled once. The query is lazy and scans the grid again each time it is enumerated.
        /// </summary>
        private IEnumerable<SWModelsData> GetModelsToOpen(OpenFileScope scope)
        {
            return GetRowsToOpen(scope)
                .Where(row => row.Visible)
                .Select(row => GridRenderer.GetModel(AppServices.models_store, row))
                .Where(model => model != null)
                .Distinct();
        }

        private IEnumerable<TableRow> GetRowsToOpen(OpenFileScope scope)
        {
            switch (scope)
            {
                case OpenFileScope.Row:
                    return GetContextMenuRow();

                case OpenFileScope.Selected:
                    return GetSelectedRows(dataGridView_main);

                // OpenFileScope.All and any other value fall through to every grid row. Hidden
                // rows are still removed later by the Visible filter.
                default:
                    return dataGridView_main.Rows;
            }
        }

        /// <summary>
        /// The row the context menu was opened on, taken from the context menu's cell
        /// parameter; nothing when no valid row index is stored.
        /// </summary>
        private IEnumerable<TableRow> GetContextMenuRow()
        {
            var param = AppServices.context_menu_class.cell_param;

            // The stored parameter must be a non-empty array whose first element is a boxed int.
            // Anything else yields no row, so the row items end up disabled.
            if (param == null || param.Length == 0 || !(param[0] is int rowIndex))
            {
                yield break;
            }

            // Guards the Rows indexer against an index outside the current row count.
            if (rowIndex < 0 || rowIndex >= dataGridView_main.Rows.Count)
            {
                yield break;
            }

            yield return dataGridView_main.Rows[rowIndex];
        }

        #endregion Internal Methods

        #region Private Methods

        private void OpenFileInSolidWorks(SldWorks swApp, string file)
        {
            // Missing files get a message and are skipped, so one missing path does not stop the
            // other files in the loop.
            if (!File.Exists(file))
            {
                MessageBox.Show(this, Globalization.FileDoesntExistFileSkiped
                     + " \r\n" + file);
                return;
            }

            // OpenDocSilent fills Errors through the ref argument. Any non-zero value is turned
            // into text by file_open_loading_error and shown together with the path.
            int Errors = 0;
            swApp.OpenDocSilent(file, GetSolidWorksDocumentType(file), ref Errors);

            if (Errors != 0)
            {
                MessageBox.Show(this, AppServices.file_open_loading_error(Errors) + " : " + file);
            }

            // Activation runs even after a reported load error. When several files are opened in a
            // row, each one is activated in turn, so the last one opened ends up active.
            swApp.ActivateDoc(file);
        }

        /// <summary>
        /// Maps a file path to the SolidWorks document type used when opening it.
        /// Falls back to autodetect (0) for unknown or invalid extensions.
        /// </summary>
        private static int GetSolidWorksDocumentType(string file)
        {
            string extension;

            try
            {
                // ToUpperInvariant makes the match case-insensitive, so "x.slddrw" yields
                // ".SLDDRW" and maps to 3. An ArgumentException from Path.GetExtension on a
                // malformed path yields 0.
                extension = Path.GetExtension(file).ToUpperInvariant();
            }
            catch (ArgumentException)
            {
                return 0;
            }

            if (extension == SolidWorksPartExtension)
            {
                // 1, 2 and 3 are the SolidWorks swDocumentTypes_e values for part, assembly and
                // drawing.
                return 1;
            }

            if (extension == SolidWorksAssemblyExtension)
            {
                return 2;
            }

            if (extension == ".SLDDRW")
            {
                return 3;
            }

            return 0;
        }

        #endregion Private Methods

        #region Internal Methods

        /// <summary>
        /// Lets the user pick one or more part or assembly files, remembers their folder, and loads
        /// them into the grid sorted as strings.
        /// </summary>
        private void selectFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var fileDialog = new OpenFileDialog();

            fileDialog.InitialDirectory = Settings.Default.selected_folder;
            fileDialog.Multiselect = true;
            fileDialog.Filter = Globalization.FolderSettingsTypeFilePartAssembly;

            // Only Cancel aborts. Any other result goes on to use FileNames.
            if (fileDialog.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            // The folder of the first picked file is saved and persisted right away, so the next
            // file or folder dialog starts there.
            Settings.Default.selected_folder = Path.GetDirectoryName(fileDialog.FileNames[0]);
            Settings.Default.Save();

            string[] fileStrings = fileDialog.FileNames;

            ArrayList fileArray = new ArrayList();

            foreach (string str in fileStrings)
            {
                fileArray.Add(str);
            }

            // ArrayList.Sort uses the default comparer on the full path strings, so files are
            // ordered by folder first and then by name.
            fileArray.Sort();

            AppServices.load.LoadFiles((String[])fileArray.ToArray(typeof(string)),
                progressBar_main);

            AppServices.activate_main_window();
        }

        /// <summary>
        /// Loads every writable, visible part and assembly from a chosen folder, either from the
        /// top level only or including all subfolders.
        /// </summary>
        private void selectFolderToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            var dialog = new FolderBrowserDialog();

            dialog.SelectedPath = Settings.Default.selected_folder;
            dialog.Description = Globalization.FolderSettingsChooseFolderContainsSoldWorksFilesSubfolderInclude;

            if (dialog.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            Settings.Default.selected_folder = dialog.SelectedPath;
            Settings.Default.Save();

            SearchOption searchOption = SearchOption.AllDirectories;

            // Answering Yes limits the scan to the chosen folder. No keeps the recursive
            // AllDirectories search set above.
            if (MessageBox.Show(this, Globalization.TopLevelOrSubfolderInclude, Globalization.TopLevelOnly,
                MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
            {
                searchOption = SearchOption.TopDirectoryOnly;
            }

            string[] assembly, part;

            assembly = AppServices.get_folder_files(dialog.SelectedPath, "*.SLDASM",
                searchOption).ToArray();

            part = AppServices.get_folder_files(dialog.SelectedPath, "*.SLDPRT",
                searchOption).ToArray();

            // Assemblies are filtered and sorted first and parts are appended after them, so in
            // the list passed to LoadFiles all assemblies come before all parts.
            ArrayList array = GetVisibleWritableFilesSorted(assembly);

            foreach (string str in GetVisibleWritableFilesSorted(part))
                array.Add(str);

            string[] array_file_paths_sorted = (String[])array.ToArray(typeof(string));

            // The main window is brought forward both before and after the load, around the
            // dialogs that were just closed and the work done by LoadFiles.
            AppServices.activate_main_window();
            AppServices.load.LoadFiles(array_file_paths_sorted,
                progressBar_main); // Load files to datagrid
            AppServices.activate_main_window();
        }

        /// <summary>
        /// Filters a folder listing down to visible, writable files and sorts them by
        /// filename (hidden and read-only files excluded).
        /// </summary>
        private ArrayList GetVisibleWritableFilesSorted(string[] files)
        {
            ArrayList result = new ArrayList();

            foreach (string str in files)
            {
                FileInfo info = new FileInfo(str);
                // A bitmask test on the attributes: a file counts as hidden when the Hidden flag
                // is set, whatever other flags it has.
                bool hidden = (info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
                if (!info.IsReadOnly && !hidden)
                {
                    result.Add(str);
                }
            }

            return AppServices.sort_array_list_by_file_name(result);
        }

        private void loadFromAssemblyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // fast_load is set to true before the call and is not reset by this method.
            AppServices.load.fast_load = true;
            AppServices.load.LoadFromAssembly("");
        }

        /// <summary>
        /// Adds the active SolidWorks document using the path tracked in SolidWorks, or lets
        /// the user pick a recent file when there is no usable active document.
        /// </summary>
        private void LoadActiveModel(object sender, EventArgs e)
        {
            SldWorks application = AppServices.ConnectToRunningSolidWorks();
            if (application == null)
            {
                return;
            }

            ActiveModelSelection selection = new SolidWorksFileSelectionService().GetActiveModel(application);

            // The recent-files case is checked before the error message, so a selection that needs
            // recent files never shows its error text.
            if (selection.NeedsRecentFiles)
            {
                ShowRecentSolidWorksFiles(application, assembliesOnly: false);
                return;
            }

            if (!string.IsNullOrEmpty(selection.ErrorMessage))
            {
                ShowFileSelectionError(selection.ErrorMessage, assembliesOnly: false);
                return;
            }

            // A usable active document is loaded on its own through LoadSelectedModel, which first
            // asks the file-version question.
            LoadSelectedModel(application, selection.FilePath);
        }

        /// <summary>
        /// Loads an open SolidWorks assembly after connecting to the already running
        /// instance, or lets the user pick a recent assembly when none is open.
        /// </summary>
        private void LoadActiveAssembly(object sender, EventArgs e)
        {
            SldWorks application = AppServices.ConnectToRunningSolidWorks();
            if (application == null)
            {
                return;
            }

            OpenAssemblySelectionResult selection =
                new OpenAssemblySelectionService().GetSelection(application);

            if (selection.NeedsRecentFiles)
            {
                ShowRecentSolidWorksFiles(application, assembliesOnly: true);
                return;
            }

            // The non-recent outcomes, whether one automatic assembly, a required choice or an
            // error, are dispatched in HandleOpenAssemblySelection.
            HandleOpenAssemblySelection(selection);
        }

        private void ShowRecentSolidWorksFiles(SldWorks application, bool assembliesOnly)
        {
            try
            {
                // The dialog is built inside the try block, so a COMException or
                // InvalidCastException raised while reading the recent-file list is caught and
                // shown as a warning. Other exception types propagate.
                var dialog = new RecentSolidWorksFilesDialog(
                    new SolidWorksFileSelectionService().GetRecentFiles(application, assembliesOnly), false);

                using (dialog)
                {
                    // Comparing with "!= true" treats both false and a missing result as a cancel.
                    // A dialog confirmed without a selected file also stops here.
                    if (WpfWindowService.ShowDialog(dialog, this) != true
                        || dialog.SelectedFile == null)
                    {
                        return;
                    }

                    // The chosen recent file is checked against the same assembly-only rule before
                    // anything is loaded.
                    if (!ValidateSelectedFile(dialog.SelectedFile.FilePath, assembliesOnly))
                    {
                        return;
                    }

                    // Assemblies load with their references; a model loads as a single file.
                    if (assembliesOnly)
                    {
                        AppServices.load.LoadFromAssembly(dialog.SelectedFile.FilePath);
                    }
                    else
                    {
                        LoadSelectedModel(application, dialog.SelectedFile.FilePath);
                    }
                }
            }
            catch (Exception error) when (error is COMException || error is InvalidCastException)
            {
                string message = "[RECENTFILES-001] Failed to load recent SolidWorks files: "
                    + error.Message;
                ShowFileSelectionError(message, assembliesOnly);
            }
        }

        private void LoadSelectedModel(SldWorks application, string filePath)
        {
            // If the version question is declined, the file is not added to the grid.
            if (!AppServices.file_version_question(application, filePath, true))
            {
                return;
            }

            AppServices.load.LoadFiles(new[] { filePath }, progressBar_main);
        }

        private bool ValidateSelectedFile(string filePath, bool assembliesOnly)
        {
            string message = new SolidWorksFileSelectionService()
                .GetSelectedFileError(filePath, assembliesOnly);
            // A null error text from the selection service means the file is acceptable. Any text
            // is shown and rejects the file.
            if (message == null)
            {
                return true;
            }

            ShowFileSelectionError(message, assembliesOnly);
            return false;
        }

        private void ShowFileSelectionError(string message, bool assembliesOnly)
        {
            // The warning title is the text of the menu command that started the action, either
            // active assembly or active file.
            string menuItemName = assembliesOnly ? "activeAssemblyDownloadToolStripMenuItem"
                : "activeFileDownloadToolStripMenuItem";
            MessageBox.Show(this, message, GetMenuText(menuItemName),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void HandleOpenAssemblySelection(OpenAssemblySelectionResult selection)
        {
            // An automatic selection loads without a dialog, a required selection asks the user,
            // and every other status shows selection.ErrorMessage.
            if (selection.Status == OpenAssemblySelectionStatus.AutomaticSelection)
            {
                LoadOpenAssembly(selection.SelectedAssembly);
                return;
            }

            if (selection.Status == OpenAssemblySelectionStatus.SelectionRequired)
            {
                ShowOpenAssemblySelectionDialog(selection.Assemblies);
                return;
            }

            MessageBox.Show(this, selection.ErrorMessage, GetMenuText("activeAssemblyDownloadToolStripMenuItem"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void ShowOpenAssemblySelectionDialog(IList<OpenAssemblyInfo> assemblies)
        {
            // The nested using statements dispose the dialog first and then the icon it was given,
            // so the icon stays valid for as long as the dialog exists.
            using (Image icon = LoadEmbeddedIcon("file_active_assembly_download.png"))
            using (var dialog = new OpenAssemblySelectionDialog(assemblies, icon))
            {
                if (WpfWindowService.ShowDialog(dialog, this) != true)
                {
                    return;
                }

                // SelectedAssembly may be null. LoadOpenAssembly returns early in that case.
                LoadOpenAssembly(dialog.SelectedAssembly);
            }
        }

        private void LoadOpenAssembly(OpenAssemblyInfo assembly)
        {
            if (assembly == null)
            {
                return;
            }

            // An assembly that has never been saved has no file on disk to load, so it is rejected
            // with a warning before the path is checked.
            if (!assembly.IsSaved)
            {
                MessageBox.Show(this, Globalization.DocumentNotSaved, GetMenuText("activeAssemblyDownloadToolStripMenuItem"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The saved path is checked again on disk, because the file may have been moved or
            // deleted since SolidWorks opened it.
            if (!File.Exists(assembly.FilePath))
            {
                MessageBox.Show(this, "[OPENASSY-003] The selected assembly file was not found:\r\n" + assembly.FilePath,
                    GetMenuText("activeAssemblyDownloadToolStripMenuItem"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            AppServices.load.LoadFromAssembly(assembly.FilePath);
        }

        #endregion Internal Methods

        #region File Rename / Close / Reopen

        /// <summary>
        /// Runs the rename in order: validate the grid, connect to SolidWorks, close its documents,
        /// ask for options, rename, and reopen the documents the dialog closed. The reopen step
        /// runs whether or not the rename happened.
        /// </summary>
        private void fileNameChangingToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            FileRenamePlan plan = GetValidatedRenamePlan();
            // A null plan means blocking issues were already shown and the matching cells marked.
            if (plan == null)
            {
                return;
            }

            // The repaint shows the issue marks set during validation even when the command stops
            // at one of the checks below.
            dataGridView_main.Invalidate();

            if (plan.SelectedRowCount < 1)
            {
                MessageBox.Show(this, Globalization.ZeroRowsSelected);
                return;
            }

            if (!plan.HasChanges)
            {
                MessageBox.Show(this, Globalization.NoFileNameChanges);
                return;
            }

            SldWorks swApp = AppServices.solid_connect();
            if (swApp == null)
            {
                return;
            }

            List<string> documentsToReopen = new List<string>();
            bool renameRequested = false;

            // Options are asked for only after SolidWorks has no documents left open, and a
            // cancelled options dialog leaves renameRequested false.
            if (TryCloseOpenDocuments(swApp, documentsToReopen))
            {
                FileNameChangeOptions options = GetFileNameChangeOptions(plan.SelectedRowCount);
                renameRequested = options != null;
                if (renameRequested)
                {
                    SetNewFileNames(swApp, plan, options);
                }
            }

            ReopenClosedDocuments(swApp, documentsToReopen, plan);

            // "Done" is shown only when options were confirmed and SetNewFileNames ran.
            if (renameRequested)
            {
                MessageBox.Show(this, Globalization.Done);
            }

        }

        /// <summary>
        /// Shows the open-documents dialog only when documents are visible, then closes
        /// unmodified documents. Returns true only when no document is left open.
        /// </summary>
        private bool TryCloseOpenDocuments(SldWorks swApp, List<string> documentsToReopen)
        {
            IList<OpenDocumentInfo> visibleDocuments =
                openDocumentsService.GetVisibleDocuments(swApp);
            if (visibleDocuments.Count > 0)
            {
                using (var dialog = new OpenDocumentsCloseDialog(
                    visibleDocuments,
                    (document, newFilePath) =>
                        openDocumentsService.SaveAndCloseDocument(swApp, document, newFilePath)))
                {
                    bool saveCompleted = WpfWindowService.ShowDialog(dialog, this) == true;

                    // Closed paths are recorded before the dialog result is checked, so documents
                    // saved and closed before a cancel are still reopened by the caller.
                    if (dialog.ReopenAfterRename)
                    {
                        documentsToReopen.AddRange(dialog.ClosedDocumentPaths);
                    }

                    if (!saveCompleted)
                    {
                        return false;
                    }
                }
            }

            // After the dialog, documents without unsaved changes are closed by the service.
            openDocumentsService.CloseUnmodifiedDocuments(swApp);

            // Any document still loaded, modified or not, blocks the rename, and the user is asked
            // to close all SolidWorks files.
            if (swApp.GetDocumentCount() == 0)
            {
                return true;
            }
            MessageBox.Show(this, Globalization.CloseAllSOLIDWORKSFile);
            return false;
        }

        /// <summary>
        /// Reopens documents that the close dialog closed, using the renamed paths from the
        /// plan where available. Open failures are reported in a MessageListBox.
        /// </summary>
        private void ReopenClosedDocuments(SldWorks swApp, List<string> closedDocumentPaths, FileRenamePlan plan)
        {
            if (closedDocumentPaths.Count == 0)
            {
                return;
            }

            // Drawing pairs are included with the model pairs, so a closed drawing that was
            // renamed reopens under its new path.
            IEnumerable<string[]> renamePairs = plan.FileNamePairs.Concat(plan.DrawingPairs);
            List<string> pathsToReopen = OpenDocumentsService.GetReopenPaths(closedDocumentPaths, renamePairs);
            List<string> errors = OpenDocumentsWithProgress(swApp, pathsToReopen);
            if (errors.Count > 0)
            {
                WpfWindowService.ShowDialog(new MessageListBox(errors), this);
            }
        }

        /// <summary>
        /// Opens the given documents while showing progress with the name of the document
        /// currently being opened.
        /// </summary>
        private List<string> OpenDocumentsWithProgress(SldWorks swApp, List<string> paths)
        {
            List<string> errors = new List<string>();

            AppServices.progress_bar_start(paths.Count, progressBar_main);

            try
            {
                for (int index = 0; index < paths.Count; index++)
                {
                    // When the progress step returns false, the loop stops and the remaining paths
                    // are not opened.
                    if (!AppServices.progress_bar_next_value(progressBar_main, 0))
                    {
                        break;
                    }

                    AppServices.UpdateProgressMessage(
                        GetMenuText("reopenDocumentsProgress") + "\r\n" + Path.GetFileName(paths[index]));

                    // An empty string from OpenDocument means success. Any other text is collected
                    // and shown after the loop.
                    string error = openDocumentsService.OpenDocument(swApp, paths[index]);
                    if (error.Length > 0)
                    {
                        errors.Add(error);
                    }

                    AppServices.SetProgressCounter(index + 1, paths.Count);
                    // DoEvents lets the progress text and counter repaint between documents,
                    // because the loop runs on the UI thread.
                    Application.DoEvents();
                }
            }
            finally
            {
                // The finally block closes the progress bar even if opening a document throws.
                AppServices.progress_bar_close(progressBar_main);
            }

            return errors;
        }

        private FileNameChangeOptions GetFileNameChangeOptions(int selectedRowCount)
        {
            using (var dialog = new FileNameChangeOptionsDialog(
                dataGridView_main.Rows.Count, selectedRowCount, Settings.Default.selected_folder))
            {
                // Returns null when the dialog is not confirmed, which the caller reads as a
                // cancelled rename.
                return WpfWindowService.ShowDialog(dialog, this) == true ? dialog.Options : null;
            }
        }

        /// <summary>
        /// Updates references in assemblies and drawings, renames model, drawing and
        /// same-name files, then refreshes the grid, tree mode and history.
        /// </summary>
        private void SetNewFileNames(SldWorks sw_app, FileRenamePlan plan, FileNameChangeOptions options)
        {
            // Reference files are gathered from plan.Directories.
            // GetFilesToCheckForReferenceReplace may append the search folder to that same list.
            string[] filesToCheck = GetFilesToCheckForReferenceReplace(
                plan.Directories, options.ReferenceSearchFolder);
            List<string[]> sameNameRenames = options.RenameSameNameFiles
                ? sameNameFileRenameService.GetRenames(plan.FileNamePairs)
                : new List<string[]>();

            // The grid is disabled during the work because the loops call DoEvents, which would
            // otherwise let the user edit rows in the middle of a rename.
            dataGridView_main.Enabled = false;
            List<string> errors = new List<string>();

            // References are rewritten while the files still have their old names. The model,
            // drawing and same-name renames follow in that order, each adding its failures to
            // errors instead of stopping.
            ReplaceReferencesInFiles(sw_app, filesToCheck, plan.FileNamePairs, errors);
            RenameModelFiles(plan.FileNamePairs, options.KeepOriginalCopy, errors);
            RenameDrawingFiles(plan.DrawingPairs, options.KeepOriginalCopy, errors);
            RenameSameNameFiles(sameNameRenames, options.KeepOriginalCopy, errors);

            dataGridView_main.Enabled = true;

            if (errors.Count > 0)
            {
                WpfWindowService.ShowDialog(new MessageListBox(errors), this);
            }

            // The grid, its snapshots, the tree mode, the store index and the history are updated
            // only after all renames, so they reflect the new names on disk.
            UpdateFilesFirstLoadAfterRename();
            ApplyRenamedFileNamesToGridAndSnapshots();
            MainTableTreeModeService.RenameFiles(plan.FileNamePairs);

            AppServices.models_store.Reindex();
            AppServices.my_dataGridView_main.Invalidate();
            AppServices.history.my_datagridview_history_show = true;
        }

        private FileRenamePlan GetValidatedRenamePlan()
        {
            // Marks and pink colours left by the last validation are cleared first, so only the
            // current issues stay highlighted.
            GridRenderer.ClearColumnMarks(AppServices.models_store, AppServices.columns.file_name);
            AppServices.clear_colors(AppServices.columns.file_name, Color.LightPink.ToString());

            List<FileRenameCandidate> candidates = GetRenameCandidates();
            List<FileRenameIssue> issues = fileRenameValidationService.GetIssues(candidates);

            MarkRenameIssues(issues);
            dataGridView_main.Invalidate();

            // Only blocking issues stop the rename. Non-blocking issues stay marked in the grid
            // but do not prevent a plan from being built.
            List<string> blockingMessages = issues
                .Where(issue => issue.IsBlocking)
                .Select(FileRenameIssueFormatter.GetMessage)
                .ToList();

            if (blockingMessages.Count > 0)
            {
                WpfWindowService.ShowDialog(new MessageListBox(blockingMessages), this);
                return null;
            }

            return FileRenamePlanBuilder.GetPlan(candidates);
        }

        private List<FileRenameCandidate> GetRenameCandidates()
        {
            List<FileRenameCandidate> candidates = new List<FileRenameCandidate>();

            // Every row becomes a candidate, selected or not, with its selection passed as a flag,
            // so the validation can compare names across the whole grid.
            for (int rowIndex = 0; rowIndex < dataGridView_main.Rows.Count; rowIndex++)
            {
                candidates.Add(new FileRenameCandidate(
                    rowIndex,
                    int.Parse(GetCellText(rowIndex, AppServices.columns.file_number)),
                    GetCellText(rowIndex, AppServices.columns.path),
                    GetCellText(rowIndex, AppServices.columns.file_name_first_load),
                    GetCellText(rowIndex, AppServices.columns.file_name),
                    IsRowSelected(dataGridView_main.Rows[rowIndex])));
            }

            return candidates;
        }

        private string GetCellText(int rowIndex, int columnIndex)
        {
            // Every cell read here must hold a value, because ToString is called directly on
            // Cell.Value.
            return dataGridView_main.Rows[rowIndex].Cells[columnIndex].Value.ToString();
        }

        /// <summary>
        /// Builds the list of existing rename directories plus the optional reference search
        /// folder, collecting all .SLDASM and .SLDDRW files recursively from each directory.
        /// </summary>
        private static string[] GetFilesToCheckForReferenceReplace(List<string> directories, string searchFolder)
        {
            // An empty search folder means no extra folder is used. A folder already in the list
            // is not added a second time.
            if (searchFolder.Length > 0 && !directories.Contains(searchFolder))
            {
                directories.Add(searchFolder);
            }

            List<string> files = new List<string>();

            foreach (string directory in directories)
            {
                // Assemblies and drawings are the only documents searched, each recursively,
                // because they are the files that can hold references to renamed models.
                files.AddRange(AppServices.get_folder_files(directory, "*.SLDASM", System.IO.SearchOption.AllDirectories));
                files.AddRange(AppServices.get_folder_files(directory, "*.SLDDRW", System.IO.SearchOption.AllDirectories));
            }

            return files.ToArray();
        }

        private void ReplaceReferencesInFiles(
            SldWorks swApp,
            string[] filesToCheck,
            List<string[]> fileNamePairs,
            List<string> errors)
        {
            // Every collected file is passed to the updater with all rename pairs. The progress
            // bar advances one step per referencing file.
            AppServices.progress_bar_start(filesToCheck.Count(), progressBar_main);
            int index = 0;
            SolidWorksReferenceUpdateService updater = new SolidWorksReferenceUpdateService();
            foreach (string referencingDocumentPath in filesToCheck)
            {
                // If the progress step returns false, the loop stops and the files after it are
                // not updated.
                if (!AppServices.progress_bar_next_value(progressBar_main, 0))
                {
                    break;
                }
                SolidWorksReferenceUpdateResult updateResult = updater.UpdateReferences(
                    swApp,
                    GetReferenceChanges(referencingDocumentPath, fileNamePairs),
                    null);
                // Each failure is recorded together with the referencing document's path, and the
                // loop goes on to the next file.
                foreach (SolidWorksReferenceUpdateFailure failure in updateResult.Failures)
                {
                    errors.Add("[FILEREF-001] Failed to update references in "
                        + referencingDocumentPath + ": " + failure.ErrorMessage);
                }
                index++;
                AppServices.SetProgressCounter(index, filesToCheck.Length);
                Application.DoEvents();
            }
            AppServices.progress_bar_close(progressBar_main);
        }

        private static List<SolidWorksReferenceChange> GetReferenceChanges(
            string referencingDocumentPath, List<string[]> fileNamePairs)
        {
            List<SolidWorksReferenceChange> changes = new List<SolidWorksReferenceChange>();
            // One change is built per rename pair, all sharing the referencing path. Two pairs
            // produce two changes for the same document, with pair[0] and pair[1] passed in that
            // order.
            foreach (string[] pair in fileNamePairs)
            {
                changes.Add(new SolidWorksReferenceChange(
                    referencingDocumentPath, pair[0], pair[1]));
            }
            return changes;
        }
        #endregion File Rename / Close / Reopen

        #endregion Methods
    }
}
