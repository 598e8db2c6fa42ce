/*
 * Renames model and drawing files on disk by copying each to its new name and deleting the
 * original only after the copy exists, then brings preview image paths, grid cells and model
 * snapshots in line with the new names. It also builds the main table's seven base columns,
 * localizes them, and restores saved visibility and widths. It runs window startup and shutdown,
 * the offer to load the active assembly, and lazy creation of the drawings mode. It applies a
 * drafting standard or unit preferences to the SolidWorks file behind each selected row. Much of
 * the state is static on AppServices: column indexes, models_store, the history flag and
 * preview_class, alongside a progress bar that each batch opens, advances and closes around its
 * loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Forms.Common;
using ralroto.Forms.Drawings;
using ralroto.Forms.Dialogs;
using ralroto.Models;
using ralroto.Models.Files;
using ralroto.Models.Tables;
using ralroto.Properties;
using ralroto.Resources;
using ralroto.Services.Automation.Setup;
using ralroto.Services.Chat;
using ralroto.Services.Files;
using ralroto.Services;
using ralroto.Services.SolidWorks;
using ralroto.Services.Windows;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ralroto.Forms.Main
{
    using Settings = ralroto.Properties.Settings;
    public partial class MainForm : DesktopWindow
    {
        /// <summary>
        /// Each pair is [old path, new path]. Pairs whose target already exists are skipped without
        /// an error. Each target that is still missing after the copy is added to files_error.
        /// </summary>
        private void RenameModelFiles(List<string[]> fileNamePairs, bool copy_file, List<string> files_error)
        {
            AppServices.progress_bar_start(fileNamePairs.Count, progressBar_main);
            int finished = 0;
            foreach (var pairs in fileNamePairs)
            {
                // When progress_bar_next_value returns false the whole loop stops, and later pairs
                // are left as they are.
                if (!AppServices.progress_bar_next_value(progressBar_main))
                    break;

                // An existing target is never overwritten; the pair is skipped but still counted
                // below.
                if (!File.Exists(pairs[1]))
                {
                    // The file is copied rather than moved, so the original survives until the
                    // copy is confirmed.
                    File.Copy(pairs[0], pairs[1]);
                    // The backup is made from the original while it still exists, which is only
                    // possible before the delete below.
                    if (copy_file)
                        CreateBackupCopy(pairs[0]);
                    // The original is deleted only when the target file exists, so a copy that
                    // produced nothing leaves the old file in place.
                    if (File.Exists(pairs[1]))
                    {
                        File.Delete(pairs[0]);
                        // Preview entries that point at the old path would go stale once it is
                        // deleted, so they are repointed here.
                        UpdatePreviewImagePaths(pairs[0], pairs[1]);
                    }
                    else
                        files_error.Add(pairs[1]);
                }
                // Skipped pairs advance the counter too, so a loop that runs to the end shows
                // Count of Count.
                finished++;
                AppServices.SetProgressCounter(finished, fileNamePairs.Count);
                // Pumping messages between files keeps the progress bar repainting during a long
                // batch.
                Application.DoEvents();
            }

            AppServices.progress_bar_close(progressBar_main);
        }

        /// <summary>
        /// Differs from RenameModelFiles in three ways: a missing source is skipped silently, an
        /// existing target is reported in a message box, and preview paths are not touched.
        /// </summary>
        private void RenameDrawingFiles(List<string[]> drawingPairs, bool copy_file, List<string> files_error)
        {
            AppServices.progress_bar_start(drawingPairs.Count, progressBar_main);
            int finished = 0;
            foreach (var pairs in drawingPairs)
            {
                if (!AppServices.progress_bar_next_value(progressBar_main))
                    break;

                // Only drawings that still exist at their old path are processed.
                if (File.Exists(pairs[0]))
                {
                    // The message names the existing target; that drawing is left unrenamed and
                    // does not count toward progress.
                    if (File.Exists(pairs[1]))
                        MessageBox.Show(this, Globalization.DrawingFileExists + "\r\n" + pairs[1] + "\r\n" + Globalization.FileMissed);
                    else
                    {
                        File.Copy(pairs[0], pairs[1]);
                        if (copy_file)
                            CreateBackupCopy(pairs[0]);

                        // Same copy-then-verify rule as for models: the original is removed only
                        // once the copy is on disk.
                        if (File.Exists(pairs[1]))
                            File.Delete(pairs[0]);
                        else
                            files_error.Add(pairs[1]);
                        // The counter advances only for drawings that were actually copied, so it
                        // can end below drawingPairs.Count.
                        finished++;
                        AppServices.SetProgressCounter(finished, drawingPairs.Count);
                        Application.DoEvents();
                    }
                }
            }

            AppServices.progress_bar_close(progressBar_main);
        }

        /// <summary>
        /// All file work is delegated to sameNameFileRenameService.RenameFile, which receives the
        /// copy word and the shared error list. An empty list returns before the progress bar is
        /// opened.
        /// </summary>
        private void RenameSameNameFiles(List<string[]> renames, bool keepCopy, List<string> files_error)
        {
            if (renames.Count == 0)
                return;

            // An empty copy word is passed when no backup copy is wanted; the service decides what
            // to do with it.
            string copyWord = keepCopy ? Globalization.copy : "";
            AppServices.progress_bar_start(renames.Count, progressBar_main);
            int finished = 0;

            foreach (var pairs in renames)
            {
                if (!AppServices.progress_bar_next_value(progressBar_main))
                    break;

                sameNameFileRenameService.RenameFile(pairs[0], pairs[1], copyWord, files_error);

                finished++;
                AppServices.SetProgressCounter(finished, renames.Count);
                Application.DoEvents();
            }

            AppServices.progress_bar_close(progressBar_main);
        }

        /// <summary>
        /// The backup path comes from the shared service helper with the localized copy word.
        /// File.Copy without an overwrite flag throws if that backup path already exists.
        /// </summary>
        private static void CreateBackupCopy(string originalPath)
        {
            string backupPath = SameNameFileRenameService.GetBackupPath(originalPath, Globalization.copy);
            File.Copy(originalPath, backupPath);
        }

        /// <summary>
        /// Every preview entry whose text contains the old path, ignoring case, is rewritten to the
        /// new path. Rewritten entries are moved to the end of the list.
        /// </summary>
        private static void UpdatePreviewImagePaths(string oldPath, string newPath)
        {
            for (int i = 0; i < AppServices.preview_class.images_preview.Count; i++)
            {
                var item = (string)AppServices.preview_class.images_preview[i];
                // Both the match and the Replace below ignore case.
                if (!item.ToLower().Contains(oldPath.ToLower()))
                    continue;

                // Regex.Escape makes the dots and backslashes of the path match literally. The
                // lambda evaluator inserts newPath as plain text, so a '$' in a path is not read
                // as a substitution pattern.
                string newItem = Regex.Replace(item, Regex.Escape(oldPath), m => newPath, RegexOptions.IgnoreCase);
                AppServices.preview_class.images_preview.RemoveAt(i);
                AppServices.preview_class.images_preview.Add(newItem);
                // RemoveAt shifts the next entry into slot i, so i is stepped back to avoid
                // skipping it.
                i--;
            }
        }

        /// <summary>
        /// Rebuilds files_first_load as one full path per file, from the current folder and name
        /// plus the last seven characters of the original name. Example: path C:\P, file_name Bolt,
        /// original Screw.SLDPRT gives C:\P\Bolt.SLDPRT. Original names shorter than seven
        /// characters make Substring throw.
        /// </summary>
        private void UpdateFilesFirstLoadAfterRename()
        {
            ArrayList files = new ArrayList();
            // The old array is dropped before the rebuild.
            AppServices.files_first_load = null;

            for (int row = 0; row < dataGridView_main.Rows.Count; row++)
            {
                string cellValue = GetCellText(row, AppServices.columns.file_name_first_load);
                files.Add(GetCellText(row, AppServices.columns.path) + "\\" +
                    GetCellText(row, AppServices.columns.file_name) + cellValue.Substring(cellValue.Length - 7));
            }

            // Distinct merges configuration rows of the same file into one path. It compares with
            // case.
            AppServices.files_first_load = ((string[])files.ToArray(typeof(string))).Distinct().ToArray();
        }

        /// <summary>
        /// Handles selected rows only. Each new original name is the current file name plus the old
        /// extension, e.g. Bolt with Screw.SLDPRT gives Bolt.SLDPRT. Matching grid rows are updated
        /// first, then the model snapshots.
        /// </summary>
        private void ApplyRenamedFileNamesToGridAndSnapshots()
        {
            for (int row = 0; row < dataGridView_main.Rows.Count; row++)
            {
                if (!IsRowSelected(dataGridView_main.Rows[row]))
                    continue;

                AppServices.history.my_datagridview_history_show = false;
                string firstLoadName = GetCellText(row, AppServices.columns.file_name_first_load);
                string newFirstLoadName = GetCellText(row, AppServices.columns.file_name) + Path.GetExtension(firstLoadName);

                // Every row that shares the original name and folder is updated, including
                // unselected rows that are other configurations of the same file, so they all
                // point at the renamed file.
                string folder = GetCellText(row, AppServices.columns.path);
                // Rows match on exact, case-sensitive equality of both the original name and the
                // folder.
                for (int targetRow = 0; targetRow < dataGridView_main.Rows.Count; targetRow++)
                    if (GetCellText(targetRow, AppServices.columns.file_name_first_load) == firstLoadName &&
                        GetCellText(targetRow, AppServices.columns.path) == folder)
                        GridRenderer.SetValue(dataGridView_main, AppServices.models_store,
                            targetRow, AppServices.columns.file_name_first_load, newFirstLoadName);

                // The old name is passed so snapshots still holding it can be found.
                UpdateSnapshotsForRenamedFile(firstLoadName, newFirstLoadName, GetCellText(row, AppServices.columns.file_name), folder);
            }
        }

        /// <summary>
        /// Models match when their path equals the folder and their snapshot still holds the old
        /// original name. Null models and models without an OriginalSnapshot are skipped. The
        /// snapshot's file_name is updated together with its original name.
        /// </summary>
        private void UpdateSnapshotsForRenamedFile(string oldFirstLoad, string newFirstLoad, string newFileName, string folder)
        {
            for (int modelIndex = 0; modelIndex < AppServices.models_store.Count; modelIndex++)
            {
                SWModelsData model = AppServices.models_store.GetByIndex(modelIndex);
                if (model != null && model.path == folder && model.OriginalSnapshot != null &&
                    model.OriginalSnapshot.file_name_first_load == oldFirstLoad)
                {
                    model.OriginalSnapshot.file_name_first_load = newFirstLoad;
                    model.OriginalSnapshot.file_name = newFileName;
                }
            }
        }

        /// <summary>
        /// Each issue marks the file-name cell of its own row and, when OtherRow is set, the other
        /// row as well, with the same text on both.
        /// </summary>
        private void MarkRenameIssues(List<FileRenameIssue> issues)
        {
            foreach (FileRenameIssue issue in issues)
            {
                string message = FileRenameIssueFormatter.GetMessage(issue);
                MarkFileNameCell(issue.Row.RowIndex, issue.IsBlocking, message);
                if (issue.OtherRow != null)
                    MarkFileNameCell(issue.OtherRow.RowIndex, issue.IsBlocking, message);
            }
        }

        /// <summary>
        /// Merges a new issue into any mark already on the cell. LightPink means blocking and
        /// Yellow non-blocking, and a cell that is already pink stays pink. Tooltip texts are
        /// joined by line breaks. Example: an existing yellow mark "A" plus a blocking message "B"
        /// gives a pink mark with tooltip "A\r\nB".
        /// </summary>
        private void MarkFileNameCell(int rowIndex, bool isBlocking, string message)
        {
            int column = AppServices.columns.file_name;
            // When the row has no model, ?. yields null and the cell is treated as unmarked.
            CellMark existing = GridRenderer.GetModel(AppServices.models_store, dataGridView_main.Rows[rowIndex])?.GetMark(column);
            // && binds tighter than ||, so an existing pink mark keeps the cell blocking even when
            // isBlocking is false.
            bool blocking = isBlocking || existing != null && existing.BackColor == System.Drawing.Color.LightPink;
            string text = existing == null || existing.ToolTip.Length == 0 ? message : existing.ToolTip + "\r\n" + message;
            GridRenderer.SetMark(dataGridView_main, AppServices.models_store, rowIndex, column,
                blocking ? System.Drawing.Color.LightPink : System.Drawing.Color.Yellow, text);
        }

        public void SaveFilePropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveSelectedFileProperties();
        }

		/// <summary>
		/// Saving is skipped while the grid is disabled, which is how the batch loops lock it. It
		/// is also skipped when EndEdit fails, so properties are never saved with an edit still
		/// uncommitted.
		/// </summary>
		private void SaveSelectedFileProperties()
        {
            if (!dataGridView_main.Enabled)
                return;
            if (!dataGridView_main.EndEdit())
                return;
            AppServices.save_file_properties(progressBar_main, false);
        }

        private void filesToAnotherFormatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WpfWindowService.Show(new ralroto.Forms.Export.ExportDwgPdfJpg(), this);
        }

        /// <summary>
        /// Runs the startup sequence only once, even if the Loaded event fires again. Headers are
        /// localized before saved widths are applied, because saved widths are matched by header
        /// text. Chat restore, startup questions and the advance creation of the drawings mode are
        /// queued on the dispatcher. The last two use ApplicationIdle priority, so they wait until
        /// the window has finished its pending work.
        /// </summary>
        private void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (isStartupComplete)
                return;

            // Set before any step that could re-enter, so a second Loaded event returns at once.
            isStartupComplete = true;
            SetMainTableColumnHeaders();
            ApplySavedColumnVisibility();
            ApplySavedColumnWidths(Settings.Default.main_table_columns_width);
            previewFolder = MainWindowStartupService.CreatePreviewFolder();
            // Preview images are written to this folder, which is deleted again when the window
            // closes.
            AppServices.preview_class.images_preview_path = previewFolder;
            toolStripComboBox_library.Items.AddRange(MainWindowStartupService.GetDictionaryItems());
            MainWindowStartupService.InitializeSolidWorksVersion();
            AppServices.history.my_datagridview_history_show = true;
            StartComponentNumberMarks();
            RestoreLastWorkspaceMode();
            ShowTestVersionWarningIfNeeded();
            ShowLanguageSettingsOnFirstLaunch();
            Dispatcher.BeginInvoke((Action)RestoreAiChatIfPreviouslyOpen);
            StartAutomaticUpdateCheck();
            Dispatcher.BeginInvoke((Action)RunStartupQuestions, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            Dispatcher.BeginInvoke((Action)CreateDrawingModeInAdvance, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            AiIntegrationSetupService.StartCodexRefresh();
        }

        /// <summary>
        /// Shutdown runs in a fixed order: subscriptions and modes are released, value history is
        /// saved, and the preview folder is deleted before the grid controls are disposed.
        /// </summary>
        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            UnsubscribeQuickCommandState();
            StopComponentNumberMarks();
            DisposeDrawingMode();
            DisposePdfMode();
            DisposeFileExplorerMode();
            DisposeTaskPlannerMode();
            DisposeTaskPlannerIntegration();
            MainTableValueHistoryService.Default.Save();
            MainWindowStartupService.DeletePreviewFolder(previewFolder);
            // The shared preview path is cleared only if it still points at the folder this window
            // created.
            if (AppServices.preview_class.images_preview_path == previewFolder)
                AppServices.preview_class.images_preview_path = null;

            MainGrid.Dispose();
            dataGridView_main.Dispose();
            progressBar_main.Dispose();
        }

        /// <summary>
        /// Skipped when the user has turned the warning off or has full access. The setting is
        /// saved only when "do not show again" was ticked.
        /// </summary>
        private void ShowTestVersionWarningIfNeeded()
        {
            if (Settings.Default.hide_first_message || AssistantAccessPolicy.HasFullAccess)
                return;

            using (TestVersionWarningDialog dialog = new TestVersionWarningDialog())
            {
                WpfWindowService.ShowDialog(dialog, this);
                if (!dialog.DoNotShowAgain)
                    return;

                Settings.Default.hide_first_message = true;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Set when an offer had to wait for a pending update, so OfferDeferredActiveAssemblyLoad
        /// can make it later.
        /// </summary>
        internal bool ShouldOfferActiveAssemblyLoad { get; set; }

        private void OfferDeferredActiveAssemblyLoad()
        {
            if (ShouldOfferActiveAssemblyLoad)
                OfferActiveAssemblyLoad();
        }

        /// <summary>
        /// The offer is made only after startup, while the window is open and the table is empty. A
        /// pending update defers it through the flag. A modal dialog drops it without deferring.
        /// The flag is cleared before asking, so a declined offer is not repeated.
        /// </summary>
        internal void OfferActiveAssemblyLoad()
        {
            if (!isStartupComplete || IsClosed || dataGridView_main.RowCount > 0)
                return;
            if (isUpdatePending)
            {
                ShouldOfferActiveAssemblyLoad = true;
                return;
            }
            if (WpfWindowService.IsBlockedByModalDialog(this))
                return;

            ShouldOfferActiveAssemblyLoad = false;
            if (!IsActiveAssemblyLoadAccepted())
                return;
            LoadActiveAssemblyIntoModels();
        }

        /// <summary>
        /// The window can close during the awaited mode switch, so IsClosed is checked again before
        /// the load runs.
        /// </summary>
        private async void LoadActiveAssemblyIntoModels()
        {
            await SwitchWorkspaceModeAsync(Common.WorkspaceMode.Models);
            if (IsClosed)
                return;

            CreateSolidWorksCommandHandler(LoadActiveAssembly).Invoke(this, EventArgs.Empty);
        }

        private bool IsActiveAssemblyLoadAccepted()
        {
            return System.Windows.MessageBox.Show(this,
                GetCommonText("LoadActiveAssemblyQuestion", "The active SolidWorks document is an assembly. Load it into the table?"),
                GetMenuText("activeAssemblyDownloadToolStripMenuItem"), System.Windows.MessageBoxButton.YesNo,
                System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
        }

        /// <summary>
        /// Returns true at once when there are no unsaved rows. Otherwise the unsaved row count is
        /// formatted into the localized question, and No is the default button.
        /// </summary>
        private bool IsTableReplaceConfirmed()
        {
            int modificationCount = GridRenderer.GetUnsavedRowCount(dataGridView_main, AppServices.models_store);
            if (modificationCount == 0)
                return true;

            string message = string.Format(System.Globalization.CultureInfo.CurrentCulture,
                GetMenuText("discardTableChangesQuestion"), modificationCount);
            return System.Windows.MessageBox.Show(this, message, Title,
                System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question,
                System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes;
        }

        /// <summary>
        /// Once discarding is confirmed the flag stays set, so later close attempts neither ask
        /// again nor cancel. A refusal cancels the close and returns true.
        /// </summary>
        private bool IsCloseCancelledByUnsavedTable(CancelEventArgs e)
        {
            if (_isTableDiscardConfirmed || IsTableReplaceConfirmed())
            {
                _isTableDiscardConfirmed = true;
                return false;
            }

            e.Cancel = true;
            return true;
        }

        /// <summary>
        /// The flag is set before disposal, so any later unsaved-table check passes without a
        /// prompt.
        /// </summary>
        public override void Dispose()
        {
            _isTableDiscardConfirmed = true;
            base.Dispose();
        }
        #region Main table columns

        /// <summary>
        /// The order of both arrays must match the indexes in SetMainTableColumnIndexes, 0 through
        /// 6. Only File_name (index 1) is editable. Four columns are visible: file name,
        /// configuration, drawings and preview. Widths are 96 for the preview, 55 for drawings and
        /// 160 for the rest. The English headers are replaced later by SetMainTableColumnHeaders.
        /// </summary>
        private void CreateMainTableColumns()
		{
			string[] columns_names = new string[]{
				"File_path", "File_name", "configuration_name", "file_name_first_load", "file_number",
				"has_drawing", "model_preview" };

			string[] columns_headers = new string[]{
				"Path", "File name", "Configuration", "Original file name", "File number",
				"Drawings", "Model preview" };

			for (int i = 0; i < columns_names.Length; i++)
            {
                dataGridView_main.Columns.Add(new TableColumn
                {
                    Name = columns_names[i],
                    HeaderText = columns_headers[i],
                    ReadOnly = i != 1,
					Visible = i == 1 || i == 2 || i == 5 || i == 6,
                    Width = i == 6 ? 96 : (i == 5 ? 55 : 160),
                });
            }

            SetDrawingPresenceColumnPosition();
        }

        /// <summary>
        /// Each index is the column's position in the arrays of CreateMainTableColumns.
        /// </summary>
        private void SetMainTableColumnIndexes()
        {
            AppServices.columns.path = 0;
            AppServices.columns.file_name = 1;
            AppServices.columns.name_config = 2;
            AppServices.columns.file_name_first_load = 3;
            AppServices.columns.file_number = 4;
            AppServices.columns.has_drawing = 5;
            AppServices.columns.model_preview = 6;
        }

        private void SetDrawingPresenceColumnTexts()
        {
            TableColumn column = dataGridView_main.Columns[AppServices.columns.has_drawing];
            column.HeaderText = Globalization.Drawings;
            column.ToolTipText = Globalization.ExistADrawingWithTheSameName;
        }

        /// <summary>
        /// The drawings column is placed right after the file name, and the preview right after
        /// drawings. The second line reads the result of the first, so their order matters.
        /// </summary>
        private void SetDrawingPresenceColumnPosition()
        {
            dataGridView_main.Columns[AppServices.columns.has_drawing].DisplayIndex = dataGridView_main.Columns[AppServices.columns.file_name].DisplayIndex + 1;
            dataGridView_main.Columns[AppServices.columns.model_preview].DisplayIndex = dataGridView_main.Columns[AppServices.columns.has_drawing].DisplayIndex + 1;
        }

        /// <summary>
        /// Headers are looked up as column name plus ".HeaderText", and the current header stays
        /// when no resource is found. Additional-property columns are left out here and
        /// synchronized separately afterwards.
        /// </summary>
        private void SetMainTableColumnHeaders()
        {
            foreach (TableColumn column in dataGridView_main.Columns)
                if (!AdditionalPropertiesService.IsAdditionalPropertyColumn(column))
                    column.HeaderText = MainMenuResources.GetString(column.Name + ".HeaderText") ?? column.HeaderText;
            SetDrawingPresenceColumnTexts();
            AdditionalPropertiesService.SynchronizeColumns(dataGridView_main);
        }

        /// <summary>
        /// Saved indexes beyond the current column count are ignored.
        /// </summary>
        private void ApplySavedColumnVisibility()
        {
            foreach (int index in MainTableColumnsService.GetHiddenColumnIndexes(Settings.Default.columns_visibility))
            {
                if (index < dataGridView_main.Columns.Count)
                    dataGridView_main.Columns[index].Visible = false;
            }
        }

        /// <summary>
        /// The setting holds entries such as "File name=200;Drawings=55". The loaded flag is set
        /// even when the string is empty, in which case every width stays at its default.
        /// </summary>
        private void ApplySavedColumnWidths(string col_width_prop)
        {
            _isColumnWidthLoaded = true;
            if (col_width_prop.Length == 0)
                return;

            string[] saved_widths = col_width_prop.Split(';');
            foreach (TableColumn column in dataGridView_main.Columns)
                ApplySavedColumnWidth(column, saved_widths);
        }

        /// <summary>
        /// The last '=' splits header from width, so a header that itself contains '=' still
        /// parses. The first entry whose header matches decides the outcome: a width that is not a
        /// number, or is below 1, ends the search and keeps the current width.
        /// </summary>
        private void ApplySavedColumnWidth(TableColumn column, string[] savedWidths)
        {
            foreach (string saved in savedWidths)
            {
                int equalsIndex = saved.LastIndexOf('=');
                if (equalsIndex < 0 || saved.Substring(0, equalsIndex) != column.HeaderText)
                    continue;

                if (!int.TryParse(saved.Substring(equalsIndex + 1), out int width) || width < 1)
                    break;

                column.Width = width;
                break;
            }
        }

        #endregion

        private void ShowStandardProductsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            standardProductsPresenter.Show(
                () => new ralroto.Forms.StandardProducts.StandardProductsWindow(),
                this);
        }

        /// <summary>
        /// The history flag is turned off while the materials window is shown. The previous value
        /// is then restored, and changed cells are redrawn.
        /// </summary>
        private void ShowMaterialLibraries(object sender, EventArgs e)
        {
            bool previousSnapshotState = AppServices.history.my_datagridview_history_show;
            AppServices.history.my_datagridview_history_show = false;
            materialsPresenter.Show(() => new ralroto.Forms.Materials.WorkWithMaterials(), this);
            AppServices.history.my_datagridview_history_show = previousSnapshotState;
            AppServices.history.show_changed_cells();
        }

        private void ShowAllModelProperties(object sender, EventArgs e)
        {
            WpfWindowService.Show(new ralroto.Forms.Dialogs.FilePropertiesForm(), this);
        }

        private void ToggleSameValueCheckToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetSameValueCheckEnabled(!AppServices.IsSameValueCheckEnabled);
        }

        /// <summary>
        /// The ribbon button can be null, so it is updated only when present. The marks are then
        /// recomputed with -1, the same value the "all" menu item passes.
        /// </summary>
        private void SetSameValueCheckEnabled(bool isEnabled)
        {
            AppServices.IsSameValueCheckEnabled = isEnabled;
            if (sameValueRibbonButton != null)
                sameValueRibbonButton.Checked = isEnabled;
            AppServices.UpdateSameValueDuplicateMarks(-1);
        }

        private void allToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(-1);
        }

        private void pathToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.path);
        }

        private void fileNameToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.file_name);
        }

        private void designationToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.description);
        }

        private void gostToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.nomination);
        }

        private void materialToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.material);
        }

        private void partNumberToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.position);
        }

        /// <summary>
        /// All three dimension columns are checked, each one independently.
        /// </summary>
        private void clearanceToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.thickness);
            ClearAndFindSameCells(AppServices.columns.width);
            ClearAndFindSameCells(AppServices.columns.length);
        }

        private void weightToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.weight);
        }

        private void machineNameToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            ClearAndFindSameCells(AppServices.columns.project);
        }

        /// <summary>
        /// Earlier LightPink marks in the column are cleared first, so the new search does not add
        /// to old results.
        /// </summary>
        private void ClearAndFindSameCells(int column)
        {
            AppServices.clear_colors(column, System.Drawing.Color.LightPink.ToString());
            AppServices.find_same_cells(column);
        }

        /// <summary>
        /// Applies the default drafting standard to the files of the selected rows. Checks run in
        /// this order: a non-empty grid, the standard file present, at least one selected row, user
        /// confirmation, then a SolidWorks connection.
        /// </summary>
        private void weightInKilogramsToolStripMenuItem_Click(object sender, EventArgs e)
        {
			if (!IsGridReadyForDraftStandard())
				return;

			int selectedCount = GetSelectedRowCount(dataGridView_main);
			if (selectedCount < 1)
			{
				MessageBox.Show(this, Globalization.ZeroRowsSelected);
				return;
			}

			if (!ConfirmRowsAction(selectedCount))
				return;

			var sw_app = AppServices.solid_connect();
			if (sw_app == null)
				return;

			ApplyDraftStandardToSelectedRows(sw_app);

			MessageBox.Show(this, Globalization.Done);
		}

		private bool IsGridReadyForDraftStandard()
		{
			if (dataGridView_main.Rows.Count == 0)
			{
				MessageBox.Show(this, Globalization.NoRowsToWork);
				return false;
			}

			if (!File.Exists(new ralroto.Services.SolidWorks.DrawingTemplateCatalogService().GetDefaultDraftingStandardPath()))
			{
				MessageBox.Show(this, Globalization.CanNotFindDraftStandardFile);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The grid is disabled for the whole loop, so the selection cannot change mid-run. Rows
		/// without a model still count toward progress but are skipped.
		/// </summary>
		private void ApplyDraftStandardToSelectedRows(SldWorks sw_app)
		{
			int selectedCount = GetSelectedRowCount(dataGridView_main);
			string standardPath = new ralroto.Services.SolidWorks.DrawingTemplateCatalogService().GetDefaultDraftingStandardPath();

			AppServices.progress_bar_start(selectedCount, progressBar_main);
			dataGridView_main.Enabled = false;

			int processedCount = 0;
			for (int row = 0; row < dataGridView_main.Rows.Count; row++)
			{
				if (!IsRowSelected(dataGridView_main.Rows[row]))
					continue;

				if (!AppServices.progress_bar_next_value(progressBar_main))
					break;

				processedCount++;
				AppServices.SetProgressCounter(processedCount, selectedCount);

				var model = GridRenderer.GetModel(AppServices.models_store, dataGridView_main.Rows[row]);
				if (model != null)
				{
					ApplyDraftStandardToModel(sw_app, model, standardPath);
					Application.DoEvents();
				}
			}

			AppServices.progress_bar_close(progressBar_main);
			dataGridView_main.Enabled = true;
		}

		/// <summary>
		/// The file is opened from its folder and original name. The standard is loaded and the
		/// document saved with Save2(true), and it is closed afterwards only when the
		/// close-after-change setting is on. Returns false after showing a message when the
		/// document cannot be obtained.
		/// </summary>
		private bool ApplyDraftStandardToModel(SldWorks sw_app, SWModelsData model, string standardPath)
		{
			string model_path = model.path + "\\" + model.file_name_first_load;
			ModelDoc2 active_model = AppServices.solid_get_model_doc_2(sw_app, model_path);

			if (active_model == null)
            {
				MessageBox.Show(this, Globalization.CannotConnectToSolidWorksFile + " : " + model_path);
                return false;
            }

			active_model.Extension.LoadDraftingStandard(standardPath);
			active_model.Save2(true);

			if (Settings.Default.close_file_if_changes_have_taken_force)
					sw_app.CloseDoc(model_path);
			return true;
		}

		/// <summary>
		/// The message shows the total row count and the selected count before asking to continue.
		/// </summary>
		private bool ConfirmRowsAction(int selectedCount)
		{
			string confirm_text = Globalization.PropertiesChanges + " " + Globalization.ActionIsValidForActiveRowsOnly + "\r\n" +
				Globalization.Rows + dataGridView_main.Rows.Count.ToString() + "\r\n" +
				Globalization.Selected + " " + selectedCount.ToString() + "\r\n" +
				Globalization.ContinueQuestion;

			DialogResult confirm_task = MessageBox.Show(this, confirm_text, Globalization.ContinueQuestion, MessageBoxButtons.YesNo);
			return confirm_task == System.Windows.Forms.DialogResult.Yes;
		}

		/// <summary>
		/// Unlike the drafting-standard command, this one connects to SolidWorks before it checks
		/// the selection.
		/// </summary>
		private void measurementUnitsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SldWorks sw_app = AppServices.solid_connect();
			if (sw_app == null)
				return;

			int selectedCount = GetSelectedRowCount(dataGridView_main);
			if (selectedCount < 1)
			{
				MessageBox.Show(this, Globalization.ZeroRowsSelected);
				return;
			}

			if (!IsMeasurementUnitsChangeConfirmed(selectedCount))
				return;

			ApplyMeasurementUnitsToSelectedRows(sw_app);

			MessageBox.Show(this, Globalization.ChangesAreTakeForce);
		}

		private bool IsMeasurementUnitsChangeConfirmed(int selectedCount)
		{
			string confirm_text = string.Format(System.Globalization.CultureInfo.CurrentCulture,
				GetMenuText("measurementUnitsConfirmText"), selectedCount);

			DialogResult confirm_task = MessageBox.Show(this, confirm_text, GetMenuText("measurementUnitsToolStripMenuItem"), MessageBoxButtons.YesNo);
			return confirm_task == System.Windows.Forms.DialogResult.Yes;
		}

		/// <summary>
		/// Works on AppServices.my_dataGridView_main and keeps the history flag off during the
		/// loop, restoring its previous value at the end.
		/// </summary>
		private void ApplyMeasurementUnitsToSelectedRows(SldWorks sw_app)
		{
			bool previousSnapshotState = AppServices.history.my_datagridview_history_show;
			AppServices.history.my_datagridview_history_show = false;
			int selectedCount = GetSelectedRowCount(AppServices.my_dataGridView_main);
			AppServices.progress_bar_start(selectedCount, progressBar_main);

			int processedCount = 0;
			for (int row = 0; row < AppServices.my_dataGridView_main.Rows.Count; row++)
			{
				if (!IsRowSelected(AppServices.my_dataGridView_main.Rows[row]))
					continue;

				if (!AppServices.progress_bar_next_value(progressBar_main))
					break;

				processedCount++;
				AppServices.SetProgressCounter(processedCount, selectedCount);

				var model = GridRenderer.GetModel(AppServices.models_store, AppServices.my_dataGridView_main.Rows[row]);
				if (model != null)
				{
					ApplyMeasurementUnitsToModel(sw_app, model, row);
					Application.DoEvents();
				}
			}

			AppServices.progress_bar_close(progressBar_main);
			AppServices.history.my_datagridview_history_show = previousSnapshotState;
		}

		/// <summary>
		/// Only part and assembly files are processed. The row's configuration is shown first, so
		/// the unit preferences and the rebuild apply to it. The weight custom property for that
		/// configuration is then copied into the calculated-weight column, and that cell's mark is
		/// reset to white with no tooltip. The document is saved, and closed if the setting asks
		/// for it.
		/// </summary>
		private bool ApplyMeasurementUnitsToModel(SldWorks sw_app, SWModelsData model, int rowIndex)
		{
			if (!IsKnownDocumentType(model.file_name_first_load))
				return false;

			string modelPath = model.path + "\\" + model.file_name_first_load;
			ModelDoc2 modelDoc2 = AppServices.solid_get_model_doc_2(sw_app, modelPath);

			if (modelDoc2 == null)
			{
				MessageBox.Show(this, Globalization.CannotConnectToSolidWorksFile + " : " + modelPath);
				return false;
			}

			string configName = GetConfigNameForModel(model);
			modelDoc2.ShowConfiguration2(configName);
			SolidWorksUnitPreferenceService.Apply(modelDoc2, Settings.Default.UnitsDecimals);
			modelDoc2.Rebuild((int)swRebuildOptions_e.swRebuildAll);

			int weightCalculatedColumn = AppServices.columns.weight_calculated;
			GridRenderer.SetValue(AppServices.my_dataGridView_main, AppServices.models_store, rowIndex,
				weightCalculatedColumn, modelDoc2.GetCustomInfoValue(configName, Settings.Default.name_for_field_weight));
			GridRenderer.SetMark(AppServices.my_dataGridView_main, AppServices.models_store, rowIndex, weightCalculatedColumn, System.Drawing.Color.White, "");

			modelDoc2.Save();

			if (Settings.Default.close_file_if_changes_have_taken_force)
				sw_app.CloseDoc(modelPath);
			return true;
		}

		/// <summary>
		/// The last seven characters, uppercased, are compared with the part and assembly extension
		/// constants; "Bolt.sldasm" gives ".SLDASM". Names shorter than seven characters make
		/// Substring throw.
		/// </summary>
		private bool IsKnownDocumentType(string fileName)
		{
			string extension = fileName.Substring(fileName.Length - 7).ToUpper();
			return extension == SolidWorksPartExtension || extension == SolidWorksAssemblyExtension;
		}

		/// <summary>
		/// The localized outside-configuration label becomes an empty configuration name; any other
		/// name passes through unchanged.
		/// </summary>
		private string GetConfigNameForModel(SWModelsData model)
		{
			return model.name_config == Globalization.OutsideConfiguration ? "" : model.name_config;
		}

        private async void ShowDrawingMode(object sender, EventArgs e)
        {
            await SwitchWorkspaceModeAsync(Common.WorkspaceMode.Drawings);
        }

        /// <summary>
        /// Starts the switch to the drawings mode without waiting for it to finish.
        /// </summary>
        internal void EnsureDrawingModeOpen()
        {
            ShowDrawingMode(this, EventArgs.Empty);
        }

        /// <summary>
        /// Created once and cached in _drawingMode, so its event handlers are attached only one
        /// time. The ribbon toggle is bound two-way to showRibbonToggle, so the ribbon's visibility
        /// stays the same in both modes. The drawings ribbon tab is restored from its saved
        /// setting.
        /// </summary>
        private DrawingProcessingWindow GetOrCreateDrawingMode()
        {
            if (_drawingMode != null)
                return _drawingMode;

            _drawingMode = new DrawingProcessingWindow(GetNewDrawingModels, null, GetNewDrawingStructure);
            _drawingMode.BackRequested += ReturnToMainMode;
            _drawingMode.PdfModeRequested += ShowPdfMode;
            _drawingMode.NumbersRequested += ShowComponentNumbers;
            _drawingMode.DrawingRibbonToggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
                new System.Windows.Data.Binding("IsChecked") { Source = showRibbonToggle, Mode = System.Windows.Data.BindingMode.TwoWay });
            RestoreRibbonTabSelection(_drawingMode.DrawingRibbon, "drawings_ribbon_tab_index");
            return _drawingMode;
        }

        /// <summary>
        /// Returns null rather than throwing when the window is closed or the drawings mode cannot
        /// be built, logging a trace warning in the second case. This lets the idle-time advance
        /// creation fail without disturbing startup.
        /// </summary>
        private DrawingProcessingWindow TryGetOrCreateDrawingMode()
        {
            if (IsClosed)
                return null;

            try
            {
                return GetOrCreateDrawingMode();
            }
            catch (Exception exception)
            {
                Trace.TraceWarning("[DRAWMODEUI-001] The drawings mode could not be created in advance. " + exception.Message);
                return null;
            }
        }

        private void CreateDrawingModeInAdvance()
        {
            TryGetOrCreateDrawingMode();
        }

        private async void ReturnToMainMode(object sender, EventArgs e)
        {
            await SwitchWorkspaceModeAsync(Common.WorkspaceMode.Models);
        }
    }
}
