/*
 * Shows the add-in store catalog as a list of rows and installs the item chosen in a row. A small
 * state machine (NotLoaded, Loading, Failed, Ready) drives the panel: the catalog loads the first
 * time the control becomes visible, or when Retry is clicked. ShowState stores the new state,
 * rebuilds the rows and sets the message text and Retry button. Rows are rebuilt by matching the
 * cached catalog items against the add-ins installed now. Only one install runs at a time; its id
 * locks every other row. One cancellation source serves both the catalog load and installs, and
 * CancelOperations fires it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Models.AddIns;
using ralroto.Services.AddIns;
using ralroto.Services.Localization;

namespace ralroto.Forms.Settings
{
    /// <summary>The Add-ins tab content: installs add-ins from the RALROTO add-in store.</summary>
    public partial class AddInStorePanel : UserControl
    {
        /// <summary>
        /// Prepended to every key in GetText, so "AddInStoreLoadingMessage" is looked up as
        /// "MainSettings.AddInStoreLoadingMessage".
        /// </summary>
        private const string TextKeyPrefix = "MainSettings.";

        private static readonly ResourceTextProvider SettingsTexts =
            new ResourceTextProvider("ralroto.Resources.Localization.DesktopSettings");

        private readonly AddInStoreClient client = new AddInStoreClient();
        private readonly AddInStoreInstaller installer = new AddInStoreInstaller();
        /// <summary>
        /// It is never replaced, so once CancelOperations has run, LoadCatalogAsync refuses to
        /// start again.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// Starts as an empty array rather than null, so the Count check in GetStateText and the
        /// Select in RefreshRows always have a list.
        /// </summary>
        private IReadOnlyList<AddInStoreItem> catalogItems = new AddInStoreItem[0];
        private CatalogState state = CatalogState.NotLoaded;
        /// <summary>
        /// Id of the row being installed, compared case-insensitively; null means no install is
        /// running.
        /// </summary>
        private string installingId;

        /// <summary>Raised on the UI thread after an install attempt, successful or failed;
        /// a cancelled install raises nothing.</summary>
        internal event Action<AddInOperationResult> InstallCompleted;

        public AddInStorePanel()
        {
            InitializeComponent();
            IsVisibleChanged += LoadCatalogOnFirstShow;
        }

        /// <summary>Rebuilds every row's text and the state text.</summary>
        internal void RefreshCatalogRows()
        {
            // Before the first load there are no rows to rebuild; afterwards ShowState builds new
            // rows and state text through GetText again.
            if (state != CatalogState.NotLoaded)
            {
                ShowState(state);
            }
        }

        /// <summary>Abandons in-flight catalog and install work.</summary>
        internal void CancelOperations()
        {
            cancellation.Cancel();
        }

        private async void LoadCatalogOnFirstShow(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the control raises the event too, and once a load has started or finished,
            // showing it again does not reload.
            if (!IsVisible || state != CatalogState.NotLoaded)
            {
                return;
            }

            await LoadCatalogAsync();
        }

        private async void RetryCatalogLoad(object sender, RoutedEventArgs e)
        {
            await LoadCatalogAsync();
        }

        private async Task LoadCatalogAsync()
        {
            // Blocks a second concurrent load, such as Retry being clicked while loading, and any
            // load after cancellation.
            if (state == CatalogState.Loading || cancellation.IsCancellationRequested)
            {
                return;
            }

            ShowState(CatalogState.Loading);
            CancellationToken token = cancellation.Token;
            // The language is read on the UI thread before the work moves to the thread pool.
            string language = LocalizationService.Current.CurrentLanguage.Iso6391;
            try
            {
                // If the token is cancelled before or during the fetch, the await throws and the
                // state stays Loading, because nothing calls ShowState.
                catalogItems = await Task.Run(() => client.GetCatalogAsync(language, token), token);
                ShowState(CatalogState.Ready);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Cancelled mid-load.
            }
            catch (AddInStoreException)
            {
                // Store errors show the failed state without tracing; other exceptions below are
                // traced first.
                ShowState(CatalogState.Failed);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[ADDINSTOREUI-001] Add-in catalog could not be loaded. " + exception.Message);
                ShowState(CatalogState.Failed);
            }
        }

        private async void InstallFromCatalog(object sender, RoutedEventArgs e)
        {
            // Ignores senders without a row, rows whose action is disabled, and any click while
            // another install runs.
            if (!((sender as FrameworkElement)?.DataContext is AddInStoreRow row)
                || !row.IsActionEnabled || installingId != null)
            {
                return;
            }

            // The row is marked as installing and all other rows are locked before the await, so
            // no second install can start meanwhile.
            SetInstallingId(row.Id);
            AddInOperationResult result = await InstallAsync(row.Item);
            if (result == null)
            {
                return; // cancelled mid-install
            }

            // Cleared before RefreshRows so the new rows are built unlocked; RefreshRows reads the
            // installed add-ins again, so the installed row shows its new state.
            SetInstallingId(null);
            RefreshRows();
            // Also raised for failures, because InstallAsync turns exceptions into a Failure
            // result.
            InstallCompleted?.Invoke(result);
        }

        private async Task<AddInOperationResult> InstallAsync(AddInStoreItem item)
        {
            CancellationToken token = cancellation.Token;
            try
            {
                return await Task.Run(() => installer.InstallAsync(item, token), token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Null is how InstallFromCatalog tells a cancellation apart from a finished
                // install.
                return null;
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[ADDINSTOREUI-002] Add-in could not be installed from the catalog. " + exception.Message);
                return AddInOperationResult.Failure("ADDINSTOREUI-002",
                    "Add-in could not be installed from the catalog: " + exception.Message, null);
            }
        }

        private void SetInstallingId(string id)
        {
            installingId = id;
            // Updates the existing row objects in place instead of rebuilding the list.
            foreach (AddInStoreRow row in AddInStoreList.Items.OfType<AddInStoreRow>())
            {
                ApplyInstallingState(row);
            }
        }

        private void ApplyInstallingState(AddInStoreRow row)
        {
            // With installingId "abc", the row "ABC" gets IsInstalling true and IsLocked false,
            // and every other row IsLocked true; with null, both are false for all rows.
            row.IsInstalling = installingId != null && string.Equals(row.Id, installingId, StringComparison.OrdinalIgnoreCase);
            row.IsLocked = installingId != null && !row.IsInstalling;
        }

        private void ShowState(CatalogState newState)
        {
            state = newState;
            // Rows are rebuilt first, which clears the list for every state other than Ready.
            RefreshRows();
            string text = GetStateText();
            AddInStoreStateText.Text = text;
            if (state == CatalogState.Failed)
            {
                AddInStoreStateText.Foreground = Brushes.Firebrick;
            }
            else
            {
                // Clearing the local value lets the foreground fall back to the style or inherited
                // colour.
                AddInStoreStateText.ClearValue(TextBlock.ForegroundProperty);
            }

            RetryAddInStoreButton.Visibility = state == CatalogState.Failed
                ? Visibility.Visible : Visibility.Collapsed;
            // The panel collapses when the text is empty, that is in NotLoaded or in Ready with at
            // least one item.
            AddInStoreStatePanel.Visibility = text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private string GetStateText()
        {
            switch (state)
            {
                case CatalogState.Loading:
                    return GetText("AddInStoreLoadingMessage", "Loading add-ins from the RALROTO website...");
                case CatalogState.Failed:
                    return GetText("AddInStoreLoadFailedMessage",
                        "The add-in list could not be loaded from the RALROTO website. Check your internet connection and try again.");
                case CatalogState.Ready:
                    return catalogItems.Count <= 0
                        ? GetText("AddInStoreEmptyMessage", "There are no add-ins for this version of RALROTO yet.")
                        : "";
                default:
                    return "";
            }
        }

        private void RefreshRows()
        {
            if (state != CatalogState.Ready)
            {
                AddInStoreList.ItemsSource = null;
                return;
            }

            IReadOnlyList<AddInRecord> installed = GetInstalledAddIns();
            // Each call creates new row objects from the cached catalog and replaces ItemsSource.
            AddInStoreList.ItemsSource = catalogItems.Select(item => CreateRow(item, installed)).ToList();
        }

        private AddInStoreRow CreateRow(AddInStoreItem item, IReadOnlyList<AddInRecord> installed)
        {
            var row = new AddInStoreRow(item,
                AddInStoreStateService.GetState(item, installed),
                AddInStoreStateService.GetInstalledVersion(item, installed),
                GetText);
            // Rows created while an install is running get the current lock state.
            ApplyInstallingState(row);
            return row;
        }

        private static IReadOnlyList<AddInRecord> GetInstalledAddIns()
        {
            try
            {
                return AddInCatalogService.Current.GetAll();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[ADDINSTOREUI-003] Installed add-ins could not be read for the catalog. " + exception.Message);
                // An empty list lets the row rebuild go on after the read error has been traced.
                return new AddInRecord[0];
            }
        }

        private static string GetText(string key, string fallback)
        {
            return SettingsTexts.GetString(TextKeyPrefix + key, fallback);
        }

        private enum CatalogState
        {
            NotLoaded,
            Loading,
            Failed,
            Ready
        }
    }
}
