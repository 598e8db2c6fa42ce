/*
 * Drives a WPF window that lists materials from SolidWorks libraries, found through a running
 * SolidWorks session, together with materials downloaded from a web catalog, and lets the user
 * search, filter, inspect, copy, create and apply them. On load, local libraries are read first
 * and the web download is awaited afterwards. Each source replaces its item list, re-syncs local
 * state through the search service and rebuilds the row view models. List refreshes go through
 * ShowMaterials, which filters by purpose, text and library, updates filter counts, restores a
 * preferred selection and sets the status line. Typing is debounced by a timer, related-material
 * links push list states onto a navigator for Back, and write actions report through shared
 * message and error helpers.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Main;
using ralroto.Models.Materials;
using ralroto.Models.SolidWorks;
using ralroto.Models.StandardProducts;
using ralroto.Services;
using ralroto.Services.Materials;
using ralroto.Services.StandardProducts;

namespace ralroto.Forms.Materials
{
    // Window for browsing installed and web SolidWorks materials.
    public partial class WorkWithMaterials : DesktopWindow
    {
        // Waits before changing the result list while the text is still changing.
        private const int SearchDelayMilliseconds = 300;
        // List access and matching rules.
        private readonly MaterialLibraryService libraries = new MaterialLibraryService();
        /// <summary>
        /// Used for building items, matching text and purpose, and choosing a web row's standard
        /// and state against the library items.
        /// </summary>
        private readonly MaterialSearchService search = new MaterialSearchService();
        // Download cannot block the form after it is opened.
        private readonly StandardProductApiClient webCatalog = new StandardProductApiClient();
        /// <summary>
        /// Cancelled and disposed only in OnClosed; its token is passed to the one web download, so
        /// closing the window can end it.
        /// </summary>
        private readonly CancellationTokenSource webRequest = new CancellationTokenSource();
        // Material lists.
        private List<MaterialSearchItem> libraryItems = new List<MaterialSearchItem>();
        /// <summary>
        /// Stays empty until the web download succeeds, so code that runs before then, or after a
        /// failed download, sees only library items.
        /// </summary>
        private List<MaterialSearchItem> webItems = new List<MaterialSearchItem>();
        // List text.
        private List<MaterialRowViewModel> rows = new List<MaterialRowViewModel>();
        // Filter buttons.
        private List<MaterialLibraryFilter> filters = new List<MaterialLibraryFilter>();
        // Download state.
        private bool isWebLoading = true;
        /// <summary>
        /// Holds the prefixed web status so ShowMaterials can put it back into StatusText; an empty
        /// value means there is nothing to show.
        /// </summary>
        private string webStatus = "";
        // Related-material moves.
        private readonly MaterialAnalogueNavigator analogueNavigator = new MaterialAnalogueNavigator();
        /// <summary>
        /// Restarted on each text change, so it only ticks once typing has paused for
        /// SearchDelayMilliseconds; ShowSearchResults stops it on the tick, which makes it fire
        /// once per pause.
        /// </summary>
        private readonly DispatcherTimer searchTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SearchDelayMilliseconds) };

        // Creates the form.
        public WorkWithMaterials()
        {
            InitializeComponent();
            // Loading waits for Loaded so the XAML controls exist before the lists are filled.
            Loaded += LoadMaterialSources;
            searchTimer.Tick += ShowSearchResults;
        }

        // Starts loading local and web materials after the form is shown.
        private async void LoadMaterialSources(object sender, RoutedEventArgs e)
        {
            // Libraries load synchronously first, so local items are listed while the web request
            // is still pending; the await then resumes on the UI thread.
            ReloadLibraries();
            await LoadWebMaterialsAsync();
        }

        // Stops download-waiting timers and the web request.
        protected override void OnClosed(EventArgs e)
        {
            // The timer is stopped so no debounced tick runs after closing; the token is cancelled
            // before disposal, and the IsClosed check in LoadWebMaterialsAsync guards the code
            // that runs after the await.
            searchTimer.Stop();
            webRequest.Cancel();
            webRequest.Dispose();
            webCatalog.Dispose();
            base.OnClosed(e);
        }

        // Catches Escape in keyboard input.
        private void CloseOnEscape(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
            {
                return;
            }
            // Marking the key handled keeps Escape from reaching other handlers once the window
            // closes.
            e.Handled = true;
            Close();
        }

        // Updates list text after the language changes.
        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // Purpose filters are rebuilt because their All purposes item carries localized text;
            // the chosen purpose is kept by code.
            SetPurposeFilters();
            // Filters are empty until ReloadLibraries has run once; after that, index 0 is always
            // the All filter and the last entry the web filter, as SetLibraryFilters builds them.
            if (filters.Count == 0)
            {
                return;
            }
            filters[0].SetName(GetText("AllLibrariesFilter", "All libraries"));
            filters[filters.Count - 1].SetName(GetWebSourceName());
            // Reshowing the current selection re-reads detail labels through GetText and resets
            // the button states.
            ShowSelectedMaterial(this, null);
            UpdateBackButton();
        }

        // Loads installed material lists.
        private void ReloadLibraries()
        {
            // When the connection fails, a null application is passed on; which libraries are then
            // found is decided by MaterialLibraryService.
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            List<MaterialLibraryInfo> found = libraries.GetLibraries(connection.IsSuccessful ? connection.Application : null);
            libraryItems = search.GetLibraryItems(found);
            // Runs with both lists after every reload so the items reflect what exists locally
            // now; on the first load webItems is still empty.
            search.UpdateLocalState(webItems, libraryItems);
            // Filters are rebuilt before rows, so the ShowMaterials call reached through
            // RebuildRows counts against the new filter set.
            SetLibraryFilters(found);
            RebuildRows();
        }

        // Downloads the combined web material list.
        private async Task LoadWebMaterialsAsync()
        {
            SetWebStatus(GetText("LoadingStatus", "Loading materials..."));
            // The token lets OnClosed cancel the request while it is awaited.
            StandardProductApiResult<SolidWorksMaterialCatalog> result = await webCatalog.GetSolidWorksMaterialsAsync("", webRequest.Token);
            // The window may be closed during the await; returning here keeps the code below from
            // touching a closed window's controls.
            if (IsClosed)
            {
                return;
            }
            // Cleared before the success check, so the web filter leaves its loading state after
            // both success and failure.
            isWebLoading = false;
            if (!result.IsSuccessful)
            {
                SetWebStatus(GetWebLoadError(result.ErrorCode));
                // On failure, rows are not rebuilt; ShowMaterials refreshes the filter counts so
                // the web filter stops showing loading, and the status line keeps the error.
                ShowMaterials();
                return;
            }
            webItems = search.GetWebItems(result.Value, GetWebSourceName());
            // Re-synced after the download so the new web items are matched against the libraries
            // loaded earlier.
            search.UpdateLocalState(webItems, libraryItems);
            SetWebStatus("");
            // Purpose choices come only from web items, so they are rebuilt now; before this only
            // All purposes exists and the box is disabled.
            SetPurposeFilters();
            RebuildRows();
        }

        // Adds the web error code when the catalog returns one.
        private string GetWebLoadError(string code)
        {
            string message = GetText("LoadFailedMessage", "Could not load materials from the web catalog.");
            // A blank code leaves the message as is; a code such as E42 gives "[E42] Could not
            // load materials from the web catalog."
            return String.IsNullOrWhiteSpace(code) ? message : "[" + code + "] " + message;
        }

        // Shows the web-list status.
        private void SetWebStatus(string status)
        {
            // An empty status clears the text instead of leaving a bare source-name prefix.
            webStatus = status.Length == 0 ? "" : GetWebSourceName() + ": " + status;
            StatusText.Text = webStatus;
        }

        // Gets web-source text for filter buttons and status.
        private string GetWebSourceName()
        {
            return GetText("WebSourceName", "Web Material Catalog");
        }

        // Creates one row for each known material source.
        private void RebuildRows()
        {
            // Captured before the rows are replaced, because the new view models are new objects
            // and the selection must be found again by item.
            MaterialSearchItem selectedItem = GetSelectedRow()?.Item;
            // Library rows come first and web rows after, which sets the list order; each row gets
            // callbacks so its standard and state pickers call back into this window.
            rows = libraryItems.Concat(webItems)
                .Select(item => new MaterialRowViewModel(item, ChangeRowStandard, ChangeRowState))
                .ToList();
            ShowMaterials(selectedItem);
        }

        // Changes the selected standard in a web row.
        private void ChangeRowStandard(MaterialRowViewModel row, string standard)
        {
            // Library items are passed so the search service can relate the new choice to local
            // materials; the row then redraws itself, and the details too if it is selected.
            search.SetWebStandard(row.Item, standard, libraryItems);
            RefreshChangedRow(row);
        }

        // Changes the selected state in a web row.
        private void ChangeRowState(MaterialRowViewModel row, SolidWorksMaterialState state)
        {
            search.SetWebState(row.Item, state, libraryItems);
            RefreshChangedRow(row);
        }

        // Updates detail text when the selected row changes.
        private void RefreshChangedRow(MaterialRowViewModel row)
        {
            row.Refresh();
            // Only the selected row drives the detail panel, so other rows just refresh their own
            // text.
            if (ReferenceEquals(row, GetSelectedRow()))
            {
                ShowSelectedMaterial(this, null);
            }
        }

        // Copies the material name from the row button.
        private void CopyRowMaterialName(object sender, RoutedEventArgs e)
        {
            MaterialRowViewModel row = GetRow(sender);
            if (row == null)
            {
                return;
            }
            try
            {
                // Clipboard.SetText can throw ExternalException when the clipboard cannot be
                // opened; the error is shown with its own code instead of ending the handler.
                Clipboard.SetText(row.CopyName);
                StatusText.Text = String.Format(GetText("CopiedStatusFormat", "Copied: {0}"), row.CopyName);
            }
            catch (ExternalException exception)
            {
                ShowMaterialError("LIBMAT-005", GetText("CopyFailedMessage", "Could not copy the material name to the clipboard.") + " " + exception.Message);
            }
        }

        // Creates a local material from the row button.
        private void CreateRowMaterial(object sender, RoutedEventArgs e)
        {
            MaterialRowViewModel row = GetRow(sender);
            if (row == null)
            {
                return;
            }
            // The row is selected first so the detail panel matches the material being created.
            MaterialsList.SelectedItem = row;
            CreateMaterial(row.Item);
        }

        // Gets the row for a clicked button.
        private static MaterialRowViewModel GetRow(object sender)
        {
            // Row buttons take the row view model as their DataContext; any other sender gives
            // null, and the caller ignores the click.
            return (sender as FrameworkElement)?.DataContext as MaterialRowViewModel;
        }

        // Selects the row that receives keyboard focus.
        private void SelectFocusedRow(object sender, KeyboardFocusChangedEventArgs e)
        {
            // OriginalSource is the element that got focus; only focus inside a row gives a row,
            // and re-selecting the same row is skipped to avoid a redundant selection change.
            MaterialRowViewModel row = GetRow(e.OriginalSource);
            if (row != null && !ReferenceEquals(MaterialsList.SelectedItem, row))
            {
                MaterialsList.SelectedItem = row;
            }
        }

        // Creates the selected material from the detail panel.
        private void CreateSelectedMaterial(object sender, RoutedEventArgs e)
        {
            MaterialRowViewModel row = GetSelectedRow();
            if (row != null)
            {
                CreateMaterial(row.Item);
            }
        }

        // Creates one material in all installed local SolidWorks libraries.
        private void CreateMaterial(MaterialSearchItem item)
        {
            // A failed connection passes null, and AppServices.CreateLibraryMaterial reports the
            // outcome in its result.
            SolidWorksConnectionResult connection = SolidWorksConnectionService.ConnectToRunning();
            MaterialActionResult result = AppServices.CreateLibraryMaterial(connection.IsSuccessful ? connection.Application : null, item);
            // IsSuccessfulResult has already shown the error dialog when it returns false.
            if (!IsSuccessfulResult(result))
            {
                return;
            }
            // Libraries are reloaded before the message so the new material appears in the list;
            // the old selection is found again through IsSameMaterial by library path, category
            // and name.
            ReloadLibraries();
            // Only a warning or a required restart opens a message box; otherwise the status line
            // alone shows the result.
            ShowResult(GetCreationMessage(result.Import), HasImportWarning(result.Import));
        }

        // Applies the selected material to the active SolidWorks part.
        private void ApplyToActivePart(object sender, RoutedEventArgs e)
        {
            MaterialRowViewModel row = GetSelectedRow();
            if (row == null)
            {
                return;
            }
            // A null application ends the action here, with no further message from this window.
            SldWorks application = AppServices.solid_connect();
            if (application == null)
            {
                return;
            }
            // Asked after connecting, so the active part's title can appear in the question.
            if (!ConfirmActivePart(AppServices.GetActivePartTitle(application)))
            {
                return;
            }

            MaterialActionResult result = AppServices.ApplyMaterialToActivePart(application, row.Item);
            // Reload runs before the success check because a material can be written to a library
            // even when applying it fails, and the list should show it either way.
            ReloadLibrariesIfCreated(result);
            if (!IsSuccessfulResult(result))
            {
                return;
            }
            string message = GetText("AppliedActiveMessage", "Material was applied to the active SolidWorks part.");
            // HasCreationWarning requires MaterialCreated, so a warning attached to an already
            // existing material does not open a message box here.
            ShowResult(AppendCreationMessage(message, result.Import), HasCreationWarning(result.Import));
        }

        // Applies the selected material to checked main-table rows.
        private void ApplyToSelectedTableParts(object sender, RoutedEventArgs e)
        {
            MaterialRowViewModel row = GetSelectedRow();
            if (row == null)
            {
                return;
            }
            // Rows are confirmed before connecting, so an empty selection never starts any
            // SolidWorks work.
            List<int> selectedRows = AppServices.GetSelectedRowIndexes();
            if (!ConfirmSelectedRows(selectedRows.Count))
            {
                return;
            }
            SldWorks application = AppServices.solid_connect();
            if (application == null)
            {
                return;
            }

            MaterialActionResult result;
            try
            {
                // A COMException thrown during table assignment is reported with LIBMAT-003, the
                // code used for failures after the create step.
                result = ApplyToTableRows(application, row.Item, selectedRows);
            }
            catch (COMException exception)
            {
                ShowMaterialError("LIBMAT-003", exception.Message);
                return;
            }

            ReloadLibrariesIfCreated(result);
            if (!IsSuccessfulResult(result))
            {
                return;
            }
            // Skipped rows count as a warning, so the skip count reaches a message box even when
            // the call succeeded.
            bool hasWarnings = HasCreationWarning(result.Import) || result.TableAssignment.Skipped.Count > 0;
            ShowResult(AppendCreationMessage(GetTableMessage(result.TableAssignment), result.Import), hasWarnings);
        }

        // Shows progress only while updating several table rows.
        private MaterialActionResult ApplyToTableRows(SldWorks application, MaterialSearchItem item, List<int> tableRows)
        {
            // The using block disposes the scope whether the call returns or throws;
            // progress.Report is passed as the per-row callback, with the row count as the total.
            using (WindowProgressScope progress = new WindowProgressScope(this, tableRows.Count))
            {
                return AppServices.ApplyMaterialToTableRows(application, item, tableRows, progress.Report);
            }
        }

        // Reloads local material lists after a material was written to a library.
        private void ReloadLibrariesIfCreated(MaterialActionResult result)
        {
            // Each level is null-checked because a failed action may return no result or no import
            // step.
            if (result != null && result.Import != null && result.Import.MaterialCreated)
            {
                ReloadLibraries();
            }
        }

        // Makes sure the user selected table rows before updating the main table.
        private bool ConfirmSelectedRows(int count)
        {
            // Zero rows shows a notice and returns false, so the caller stops without asking a
            // yes-or-no question.
            if (count == 0)
            {
                ShowNotice(GetText("SelectRowsMessage", "Select at least one row in the main table."));
                return false;
            }
            string message = String.Format(GetText("ConfirmRowsFormat", "Apply this material to {0} selected table row(s)?"), count);
            return AskYesNo(message);
        }

        // Makes sure the user meant to change the open SolidWorks part.
        private bool ConfirmActivePart(string partTitle)
        {
            // A blank title falls back to the generic question; both texts warn that the part will
            // be saved.
            string message = String.IsNullOrWhiteSpace(partTitle)
                ? GetText("ConfirmActivePartMessage", "Apply this material to the active SolidWorks part? The part will be saved.")
                : String.Format(GetText("ConfirmActivePartFormat", "Apply this material to the active SolidWorks part '{0}'? The part will be saved."), partTitle);
            return AskYesNo(message);
        }

        // Shows a yes-or-no question.
        private bool AskYesNo(string message)
        {
            // Only an explicit Yes returns true; every other answer counts as No.
            return MessageBox.Show(this, message, GetText("OperationTitle", "Materials"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        // Builds a new-material message for the selected language.
        private string GetCreationMessage(MaterialLibraryMutationResult import)
        {
            // MaterialCreated picks the created or already-exists text, which is filled with the
            // material name and the library file path, and any warning from GetImportWarning is
            // appended.
            return String.Format(import.MaterialCreated ? GetText("CreatedFormat", "Material '{0}' was created in {1}.") : GetText("ExistingFormat", "Material '{0}' already exists in {1}."), import.Material.Name, import.Library.FilePath) + GetImportWarning(import);
        }

        // Adds the new-material message before a different result message.
        private string AppendCreationMessage(string message, MaterialLibraryMutationResult import)
        {
            // Only a newly created material adds a line in front; a null import or an existing
            // material leaves the message unchanged.
            return import != null && import.MaterialCreated ? GetCreationMessage(import) + Environment.NewLine + message : message;
        }

        // Gets the warning text from the support result.
        private string GetImportWarning(MaterialLibraryMutationResult import)
        {
            // A non-blank warning wins over the restart note; with neither, the result is empty,
            // and otherwise a leading newline puts it on its own line.
            if (!String.IsNullOrWhiteSpace(import.Warning))
            {
                return Environment.NewLine + import.Warning;
            }
            return import.RestartRequired ? Environment.NewLine + GetText("RestartRequiredMessage", "Restart SolidWorks before selecting this material from its material browser.") : "";
        }

        // Builds the main-table result message.
        private string GetTableMessage(TableMaterialAssignmentResult assignment)
        {
            // With 3 applied and 1 skipped, this gives "Material was applied to 3 selected
            // part(s)." and a second line "1 selected row(s) were skipped."
            string message = String.Format(GetText("AppliedTableFormat", "Material was applied to {0} selected part(s)."), assignment.Applied.Count);
            return assignment.Skipped.Count == 0 ? message : message + Environment.NewLine + String.Format(GetText("SkippedFormat", "{0} selected row(s) were skipped."), assignment.Skipped.Count);
        }

        // Shows an error when any write step fails.
        private bool IsSuccessfulResult(MaterialActionResult result)
        {
            // Shows the error itself and returns false, so callers only need to return when it
            // fails.
            if (result != null && result.IsSuccessful)
            {
                return true;
            }
            // A null result has no message of its own, so a generic text is used.
            string message = result == null ? GetText("OperationFailedMessage", "The material operation failed.") : result.ErrorMessage;
            if (result != null && result.TableAssignment != null)
            {
                message = AppendSkippedDetails(message, result.TableAssignment);
            }
            // LIBMAT-004 marks a failure in or before the create step (no result, no import, or a
            // failed import); LIBMAT-003 marks a failure after a successful import, such as
            // assigning the material.
            bool createFailed = result == null || result.Import == null || !result.Import.IsSuccessful;
            ShowMaterialError(createFailed ? "LIBMAT-004" : "LIBMAT-003", message);
            return false;
        }

        // Adds a few skipped-row reasons to the main material error.
        private static string AppendSkippedDetails(string message, TableMaterialAssignmentResult assignment)
        {
            StringBuilder builder = new StringBuilder(message ?? "");
            // At most five reasons are listed; keys are zero-based row indexes shown one-based, so
            // index 0 appears as "#1".
            foreach (KeyValuePair<int, string> skipped in assignment.Skipped.Take(5))
            {
                builder.AppendLine().Append("#").Append(skipped.Key + 1).Append(": ").Append(skipped.Value);
            }
            return builder.ToString();
        }

        // Updates status and shows important warnings.
        private void ShowResult(string message, bool hasWarnings)
        {
            // The status line holds one line, so newlines become spaces; the message box keeps the
            // full text.
            StatusText.Text = message.Replace(Environment.NewLine, " ");
            if (hasWarnings)
            {
                ShowNotice(message);
            }
        }

        // Shows a short notice message.
        private void ShowNotice(string message)
        {
            MessageBox.Show(this, message, GetText("OperationTitle", "Materials"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        // Checks warnings that need the user to read the full message.
        private static bool HasImportWarning(MaterialLibraryMutationResult import)
        {
            // Either a warning text or a required restart counts as a warning.
            return import != null && (!String.IsNullOrWhiteSpace(import.Warning) || import.RestartRequired);
        }

        // Checks warnings that belong to material creation.
        private static bool HasCreationWarning(MaterialLibraryMutationResult import)
        {
            return import != null && import.MaterialCreated && HasImportWarning(import);
        }

        // Shows an error with a ralroto error code.
        private void ShowMaterialError(string code, string message)
        {
            // The dialog is disposed once the modal call returns.
            using (ErrorDetailsDialog dialog = new ErrorDetailsDialog(code, message))
            {
                WpfWindowService.ShowDialog(dialog, this);
            }
        }

        // Shows or hides related-material links in the detail panel.
        private void ShowAnalogues(MaterialSearchItem webItem)
        {
            // A null web item or a null analogue list collapses the whole line; an empty list
            // keeps it visible and shows the no-analogues text.
            List<SolidWorksMaterialAnalogue> analogues = webItem == null ? null : webItem.WebMaterial.Analogues;
            AnaloguesLine.Visibility = analogues == null ? Visibility.Collapsed : Visibility.Visible;
            // Null entries are dropped before view models are made.
            List<MaterialAnalogueViewModel> links = (analogues ?? new List<SolidWorksMaterialAnalogue>())
                .Where(analogue => analogue != null)
                .Select(CreateAnalogueViewModel)
                .ToList();
            AnaloguesList.ItemsSource = links;
            NoAnaloguesText.Visibility = links.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        // Creates one related-material row.
        private MaterialAnalogueViewModel CreateAnalogueViewModel(SolidWorksMaterialAnalogue analogue)
        {
            // Analogues are looked up by code among web items; the target can be null, and
            // OpenAnalogue then ignores clicks on that link.
            MaterialSearchItem target = search.FindWebItem(webItems, analogue.Code);
            string message = GetText("AnalogueUnavailableToolTip", "This analogue is not in the material list.");
            return new MaterialAnalogueViewModel(analogue, target, message);
        }

        // Opens a related material.
        private void OpenAnalogue(object sender, RoutedEventArgs e)
        {
            MaterialAnalogueViewModel analogue = (sender as FrameworkElement)?.DataContext as MaterialAnalogueViewModel;
            if (analogue == null || analogue.Target == null)
            {
                return;
            }
            // The navigator gets the current list state, the target and whether the target is in
            // the shown list; the state it returns is applied by ShowListState.
            bool isVisible = MaterialsList.Items
                .OfType<MaterialRowViewModel>()
                .Any(row => ReferenceEquals(row.Item, analogue.Target));
            ShowListState(analogueNavigator.OpenAnalogue(GetListState(), analogue.Target, isVisible));
        }

        // Returns to the previous material.
        private void GoBackToMaterial(object sender, RoutedEventArgs e)
        {
            // A null state from GoBack makes ShowListState do nothing.
            ShowListState(analogueNavigator.GoBack());
        }

        // Gets the text and row state before the user opens a related material.
        private MaterialListState GetListState()
        {
            // Captures the query, filter key, purpose code and selected item, so ShowListState can
            // restore all four.
            return new MaterialListState(GetQuery(), GetSelectedFilter()?.Key, GetSelectedPurposeCode(), GetSelectedRow()?.Item);
        }

        // Restores the text after the user chooses Back.
        private void ShowListState(MaterialListState state)
        {
            if (state == null)
            {
                return;
            }
            // Setting the text raises TextChanged and starts the debounce timer; stopping it right
            // after keeps a delayed search from replacing the restored selection.
            SearchBox.Text = state.Query;
            searchTimer.Stop();
            // A filter key that no longer exists falls back to the All filter at index 0.
            LibrariesList.SelectedItem = filters.FirstOrDefault(filter => filter.Key == state.FilterKey) ?? filters[0];
            SelectPurpose(state.PurposeCode);
            // The filter and purpose changes above can raise their own handlers; this last call
            // uses the saved item as the preferred selection.
            ShowMaterials(state.Item);
            UpdateBackButton();
        }

        // Shows or hides the Back button with the previous material name.
        private void UpdateBackButton()
        {
            MaterialListState previous = analogueNavigator.Previous;
            BackButton.Visibility = previous == null ? Visibility.Collapsed : Visibility.Visible;
            if (previous == null)
            {
                return;
            }
            // Uses the previous state's item name, so the button names the material that Back
            // returns to.
            BackButtonText.Text = String.Format(GetText("BackToMaterialFormat", "Back to {0}"), previous.ItemName);
        }

        // Gets the selected material row.
        private MaterialRowViewModel GetSelectedRow()
        {
            // The null check covers calls made before the list control is assigned.
            return MaterialsList == null ? null : MaterialsList.SelectedItem as MaterialRowViewModel;
        }

        // Shows the selected material and related-material links.
        private void ShowSelectedMaterial(object sender, SelectionChangedEventArgs e)
        {
            MaterialRowViewModel row = GetSelectedRow();
            ShowMaterialDetails(row);
            // Create is offered only when the row reports CanCreate; both apply buttons need only
            // a selection.
            CreateMaterialButton.IsEnabled = row != null && row.CanCreate;
            ApplyActivePartButton.IsEnabled = row != null;
            ApplySelectedPartsButton.IsEnabled = row != null;
        }

        // Shows the selected material in one or two panels.
        private void ShowMaterialDetails(MaterialRowViewModel row)
        {
            // A web row looks up its matching library material; a library row is its own library
            // material.
            MaterialSearchItem libraryMaterial = row == null
                ? null
                : row.IsWeb
                    ? search.FindApplicationLibraryItem(row.Item, libraryItems)
                    : row.Item;
            // The reverse of the lookup above: a library row looks up its web source, and a web
            // row is its own web material.
            MaterialSearchItem webMaterial = row == null
                ? null
                : row.IsWeb ? row.Item : search.FindWebSource(row.Item, webItems);

            // Layout is set before the panels are filled; a hidden panel keeps its old
            // ItemsSource.
            SetDetailsLayout(libraryMaterial != null, webMaterial != null);
            if (libraryMaterial != null)
            {
                LibraryDetailsSource.Text = "SOLIDWORKS · " + libraryMaterial.Library.Name;
                LibraryDetailsList.ItemsSource = GetLibraryDetails(libraryMaterial.Material);
            }
            if (webMaterial != null)
            {
                WebDetailsSource.Text = GetWebSourceName();
                WebDetailsList.ItemsSource = GetWebDetails(webMaterial);
            }
            // Analogues come only from the web side, so a library row without a web source hides
            // them.
            ShowAnalogues(webMaterial);
        }

        // Uses one panel when only one source has this material.
        private void SetDetailsLayout(bool hasLibrary, bool hasWeb)
        {
            DetailsPlaceholderBlock.Visibility = hasLibrary || hasWeb ? Visibility.Collapsed : Visibility.Visible;
            LibraryDetailsBlock.Visibility = hasLibrary ? Visibility.Visible : Visibility.Collapsed;
            WebDetailsBlock.Visibility = hasWeb ? Visibility.Visible : Visibility.Collapsed;
            // With both sources, each panel spans one column and the web panel moves to column 2;
            // with one source, that panel starts at column 0 and spans three columns.
            Grid.SetColumnSpan(LibraryDetailsBlock, hasWeb ? 1 : 3);
            Grid.SetColumn(WebDetailsBlock, hasLibrary ? 2 : 0);
            Grid.SetColumnSpan(WebDetailsBlock, hasLibrary ? 1 : 3);
        }

        // Gets detail text from a SolidWorks library.
        private List<KeyValuePair<string, string>> GetLibraryDetails(MaterialInfo material)
        {
            List<KeyValuePair<string, string>> details = new List<KeyValuePair<string, string>>();
            // AddDetail skips blank values, so missing fields leave no empty lines.
            AddDetail(details, "CategoryLabel", "Category", material.CategoryPath);
            AddDetail(details, "DescriptionLabel", "Description", material.Description);
            details.AddRange(GetPropertyLines(material.PhysicalProperties));
            return details;
        }

        // Gets detail text from the web catalog.
        private List<KeyValuePair<string, string>> GetWebDetails(MaterialSearchItem item)
        {
            SolidWorksMaterial web = item.WebMaterial;
            SolidWorksMaterialState state = item.WebState;
            List<KeyValuePair<string, string>> details = new List<KeyValuePair<string, string>>();
            AddDetail(details, "DesignationLabel", "Designation", SolidWorksMaterialImportService.GetBaseName(web));
            AddDetail(details, "StandardsLabel", "Standards", String.Join(", ", item.WebStandards));
            // Without a selected state, the web condition is shown, or its default when blank; a
            // selected state supplies its own condition and hardness instead.
            AddDetail(details, "ConditionLabel", "Condition", state == null ? GetFirstText(web.Condition, web.DefaultCondition) : state.GetConditionText());
            AddDetail(details, "HardnessLabel", "Hardness", state == null ? web.Hardness : state.Hardness);
            AddDetail(details, "DescriptionLabel", "Description", GetFirstText(web.Description, web.DefaultDescription));
            // Physical properties come from item.Material rather than from the web record.
            details.AddRange(GetPropertyLines(item.Material.PhysicalProperties));
            AddDetail(details, "SourcesLabel", "Sources", GetSourcesText(web.Source));
            return details;
        }

        // Adds physical-property lines in library order.
        private IEnumerable<KeyValuePair<string, string>> GetPropertyLines(List<MaterialPhysicalProperty> properties)
        {
            // Null lists, null entries and blank values are dropped; MaterialPropertyFormatter
            // sets the order and formats values in the current culture.
            return (properties ?? new List<MaterialPhysicalProperty>())
                .Where(property => property != null && !String.IsNullOrWhiteSpace(property.Value))
                .OrderBy(MaterialPropertyFormatter.GetDisplayOrder)
                .Select(property => new KeyValuePair<string, string>(
                    GetPropertyLabel(property),
                    MaterialPropertyFormatter.GetValueText(property, CultureInfo.CurrentCulture)));
        }

        /// <summary>
        /// Known codes, compared upper-case, get a localized label from PropertyLabels, so "ex"
        /// gives the elastic modulus text; other codes use the display name, or the raw code when
        /// that is blank.
        /// </summary>
        private string GetPropertyLabel(MaterialPhysicalProperty property)
        {
            string[] label;
            if (PropertyLabels.TryGetValue((property.Code ?? "").ToUpperInvariant(), out label))
            {
                return GetText(label[0], label[1]);
            }
            return String.IsNullOrWhiteSpace(property.DisplayName) ? property.Code ?? "" : property.DisplayName;
        }

        /// <summary>
        /// Blank values add nothing; other values are trimmed and labelled through GetText with the
        /// English fallback.
        /// </summary>
        private void AddDetail(List<KeyValuePair<string, string>> lines, string key, string fallback, string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return;
            }
            lines.Add(new KeyValuePair<string, string>(GetText(key, fallback), value.Trim()));
        }

        // Joins full source text in catalog order.
        private static string GetSourcesText(SolidWorksMaterialSource source)
        {
            // The label comes before the URLs; blank entries are dropped and the rest are trimmed
            // and joined with line breaks.
            if (source == null)
            {
                return "";
            }
            IEnumerable<string> lines = new[] { source.Label }.Concat(source.Urls ?? new List<string>())
                .Where(value => !String.IsNullOrWhiteSpace(value))
                .Select(value => value.Trim());
            return String.Join("\n", lines);
        }

        /// <summary>
        /// Returns first unless it is blank; second is used otherwise, with null turned into an
        /// empty string.
        /// </summary>
        private static string GetFirstText(string first, string second)
        {
            return String.IsNullOrWhiteSpace(first) ? second ?? "" : first;
        }

        // Creates filters from libraries that were found.
        private void SetLibraryFilters(List<MaterialLibraryInfo> found)
        {
            // The selected key is kept across reloads; "*all" is used when nothing is selected
            // yet.
            string selectedKey = GetSelectedFilter()?.Key ?? "*all";
            // The order matters: index 0 is All and the last entry is the web filter, which
            // ApplyLocalization and ShowListState rely on.
            filters = new List<MaterialLibraryFilter> { MaterialLibraryFilter.CreateAll(GetText("AllLibrariesFilter", "All libraries")) };
            filters.AddRange(found.Select(MaterialLibraryFilter.CreateLibrary));
            filters.Add(MaterialLibraryFilter.CreateWeb(GetWebSourceName()));
            LibrariesList.ItemsSource = filters;
            LibrariesList.SelectedItem = filters.FirstOrDefault(filter => filter.Key == selectedKey) ?? filters[0];
        }

        // Gets the selected library filter.
        private MaterialLibraryFilter GetSelectedFilter()
        {
            return LibrariesList.SelectedItem as MaterialLibraryFilter;
        }

        // Updates counts after the search text changes.
        private void UpdateFilterCounts(List<MaterialRowViewModel> found)
        {
            foreach (MaterialLibraryFilter filter in filters)
            {
                // The web filter shows a loading state until the download ends, whatever its count
                // is.
                bool isLoading = isWebLoading && filter.Key == "*web";
                // Counts use rows that already pass the purpose and text filters but not the
                // library filter, so each button shows how many rows it would list.
                filter.SetCount(found.Count(row => filter.IsMatching(row.Item)), isLoading);
            }
        }

        // Updates visible materials after a library filter changes.
        private void ShowSelectedLibrary(object sender, SelectionChangedEventArgs e)
        {
            ShowMaterials(GetSelectedRow()?.Item);
        }

        // Waits a little before replacing the result list with the next search.
        private void SearchMaterials(object sender, TextChangedEventArgs e)
        {
            // Stop then Start restarts the interval, so a burst of keystrokes triggers one search
            // 300 ms after the last one.
            searchTimer.Stop();
            searchTimer.Start();
        }

        // Applies the result list that matches the latest search text.
        private void ShowSearchResults(object sender, EventArgs e)
        {
            searchTimer.Stop();
            // The selected row is passed as preferred, so it stays selected if it still matches.
            ShowMaterials(GetSelectedRow()?.Item);
        }

        // Gets materials visible with the chosen filter.
        private void ShowMaterials(MaterialSearchItem preferred = null)
        {
            // Returns without changes while the list controls are not yet available.
            if (MaterialsList == null || LibrariesList == null)
            {
                return;
            }
            string query = GetQuery();
            List<MaterialRowViewModel> found = GetFoundRows(query);
            UpdateFilterCounts(found);

            MaterialLibraryFilter selected = GetSelectedFilter();
            List<MaterialRowViewModel> visible = found
                .Where(row => selected == null || selected.IsMatching(row.Item))
                .ToList();
            MaterialsList.ItemsSource = visible;
            // The preferred item is kept while it stays visible; otherwise, non-empty search text
            // selects the first match, and empty text leaves nothing selected.
            MaterialsList.SelectedItem = visible.FirstOrDefault(row => IsSameMaterial(row.Item, preferred))
                ?? (query.Length > 0 ? visible.FirstOrDefault() : null);
            // Scrolls to the selection, or to the top row when nothing is selected.
            object scrollTarget = MaterialsList.SelectedItem ?? visible.FirstOrDefault();
            if (scrollTarget != null)
            {
                MaterialsList.ScrollIntoView(scrollTarget);
            }
            // The no-matches text appears only when search text or a purpose empties the list; an
            // empty library filter alone keeps the web status.
            bool isFiltered = query.Length > 0 || GetSelectedPurposeCode().Length > 0;
            StatusText.Text = visible.Count == 0 && isFiltered
                ? GetText("NoMatchesStatus", "No matching materials.")
                : webStatus;
        }

        // Gets rows that match both purpose and search text.
        private List<MaterialRowViewModel> GetFoundRows(string query)
        {
            string purposeCode = GetSelectedPurposeCode();
            // The local rows shadows the field; this.rows is the full, unfiltered list.
            List<MaterialRowViewModel> rows = this.rows.Where(row => search.IsPurposeMatching(row.Item, purposeCode)).ToList();
            // Matches go into a set so the filter below keeps the original row order.
            HashSet<MaterialSearchItem> matched = new HashSet<MaterialSearchItem>(search.Search(rows.Select(row => row.Item), query));
            List<MaterialRowViewModel> results = rows.Where(row => matched.Contains(row.Item)).ToList();

            // The search service may select a standard and state on each matching web row based on
            // the query; only rows where something changed are redrawn.
            foreach (MaterialRowViewModel row in results.Where(row => row.IsWeb))
            {
                bool changedStandard = search.SelectMatchingStandard(row.Item, query, libraryItems);
                bool changedState = search.SelectMatchingState(row.Item, query, libraryItems);
                if (changedStandard || changedState)
                {
                    row.Refresh();
                }
            }
            return results;
        }

        // Reads trimmed search text from the screen.
        private string GetQuery()
        {
            // Null text reads as empty, so callers can test Length safely.
            return (SearchBox.Text ?? "").Trim();
        }

        // Compares result-row identities without relying on row views.
        private static bool IsSameMaterial(MaterialSearchItem item, MaterialSearchItem other)
        {
            if (item == null || other == null)
            {
                return false;
            }
            if (ReferenceEquals(item, other))
            {
                return true;
            }
            // Web items match only by reference; library items are recreated on reload, so they
            // match by library file path, category path and name, ignoring case.
            if (item.IsWeb || other.IsWeb || item.Library == null || other.Library == null)
            {
                return false;
            }
            return String.Equals(item.Library.FilePath, other.Library.FilePath, StringComparison.OrdinalIgnoreCase)
                && String.Equals(item.Material.CategoryPath, other.Material.CategoryPath, StringComparison.OrdinalIgnoreCase)
                && String.Equals(item.Material.Name, other.Material.Name, StringComparison.OrdinalIgnoreCase);
        }

        // Selects the next result when there is one.
        private void FindNextMaterial(object sender, RoutedEventArgs e)
        {
            // A pending debounced search is applied first, so pressing Enter right after typing
            // steps through the new results instead of the old ones.
            if (searchTimer.IsEnabled)
            {
                ShowSearchResults(sender, e);
            }
            // With no selection SelectedIndex is -1, so the first row is chosen; on the last row
            // nothing changes.
            int nextIndex = MaterialsList.SelectedIndex + 1;
            if (nextIndex >= MaterialsList.Items.Count)
            {
                return;
            }
            MaterialsList.SelectedIndex = nextIndex;
            MaterialsList.ScrollIntoView(MaterialsList.SelectedItem);
        }

        // Starts the same action as the Find text button.
        private void HandleSearchKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                FindNextMaterial(sender, e);
            }
        }

        // Creates a purpose select.
        private void SetPurposeFilters()
        {
            // The current code is read before ItemsSource is replaced, then restored by code
            // below.
            string selectedCode = GetSelectedPurposeCode();
            // The local filters shadows the field of the same name and holds purposes, not library
            // filters.
            List<SolidWorksMaterialPurpose> filters = new List<SolidWorksMaterialPurpose>
            {
                new SolidWorksMaterialPurpose { Code = "", Name = GetText("AllPurposesFilter", "All purposes") }
            };
            filters.AddRange(search.GetPurposes(webItems));
            PurposeFilterBox.ItemsSource = filters;
            // Disabled while only All purposes exists, that is before web items load or when they
            // bring no purposes.
            PurposeFilterBox.IsEnabled = filters.Count > 1;
            SelectPurpose(selectedCode);
        }

        // Selects the purpose from the filter or from a related material.
        private void SelectPurpose(string code)
        {
            List<SolidWorksMaterialPurpose> filters = PurposeFilterBox.ItemsSource as List<SolidWorksMaterialPurpose>;
            if (filters == null || filters.Count == 0)
            {
                return;
            }
            // Codes compare trimmed and ignoring case; an unknown or null code falls back to All
            // purposes.
            PurposeFilterBox.SelectedItem = filters.FirstOrDefault(purpose => String.Equals((purpose.Code ?? "").Trim(), (code ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                ?? filters[0];
        }

        // Gets the selected purpose code.
        private string GetSelectedPurposeCode()
        {
            // The null-conditional covers calls made before the box exists; an empty result means
            // all purposes.
            return (PurposeFilterBox?.SelectedItem as SolidWorksMaterialPurpose)?.Code ?? "";
        }

        // Applies the current search when the purpose changes.
        private void ShowSelectedPurpose(object sender, SelectionChangedEventArgs e)
        {
            ShowMaterials(GetSelectedRow()?.Item);
        }

        /// <summary>
        /// Maps upper-case property codes to a localization key and its English fallback, read by
        /// GetPropertyLabel.
        /// </summary>
        private static readonly Dictionary<string, string[]> PropertyLabels = new Dictionary<string, string[]>
        {
            { "DENS", new[] { "MassDensityLabel", "Mass density" } },
            { "EX", new[] { "ElasticModulusLabel", "Elastic modulus" } },
            { "NUXY", new[] { "PoissonsRatioLabel", "Poisson's ratio" } },
            { "GXY", new[] { "ShearModulusLabel", "Shear modulus" } },
            { "SIGXT", new[] { "TensileStrengthLabel", "Tensile strength" } },
            { "SIGXC", new[] { "CompressiveStrengthLabel", "Compressive strength" } },
            { "SIGYLD", new[] { "YieldStrengthLabel", "Yield strength" } },
            { "ALPX", new[] { "ThermalExpansionLabel", "Thermal expansion" } },
            { "KX", new[] { "ThermalConductivityLabel", "Thermal conductivity" } },
            { "C", new[] { "SpecificHeatLabel", "Specific heat" } },
            { "MDAMP", new[] { "DampingLabel", "Material damping" } }
        };
    }
}
