/*
 * Implements a WPF catalog browser that moves from product groups to the standards in a group and
 * then to a paged table of one standard's products, building every card, row and filter input in
 * code. Each data fetch starts with BeginDataRequest, which cancels the previous fetch and its
 * image batch; a result is only applied while its token source is still the current one and the
 * window is open. Card and row images load in cancellable batches, and history cards use a
 * separate token so they survive standards searches. Product rows can copy a name, build a CAD
 * model after type-specific option dialogs and an existing-file check, or, in replacement mode,
 * swap selected assembly components for the chosen size. The same window also hosts a spring
 * generator view and the recently and frequently viewed lists.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Account;
using Ralroto.SolidWorksAddIn;
using ralroto.Models.StandardProducts;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Account;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks3DModelsGenerator;
using ralroto.Services.StandardProducts;

namespace ralroto.Forms.StandardProducts {
	public partial class StandardProductsWindow : Window, ILocalizableWindow {
		/// <summary>
		/// Selects which of the three result panels is active; the IsGroupsView, IsStandardsView
		/// and IsProductsView properties read it to decide what Back, Reset, paging and the filter
		/// group refer to.
		/// </summary>
		private enum CatalogViewMode {
			Groups,
			Standards,
			Products
		}

		/// <summary>
		/// Ties one filter definition to the text boxes built for it. ExactTextBox lives in the
		/// exact-mode panel. In range mode a range-capable numeric filter gets MinimumTextBox and
		/// MaximumTextBox, and any other filter gets RangeExactTextBox, so one side of each pair
		/// stays null; ClearTextBox and TryReadFilterValue accept null.
		/// </summary>
		private sealed class FilterInputControls {
			public StandardProductFilter Filter { get; set; }

			public TextBox ExactTextBox { get; set; }

			public TextBox RangeExactTextBox { get; set; }

			public TextBox MinimumTextBox { get; set; }

			public TextBox MaximumTextBox { get; set; }
		}

		/// <summary>
		/// Layout sizes in device-independent units.
		/// </summary>
		private const double TileWidth = 132;
		/// <summary>
		/// Shared by group tiles and the spring generator tile through CreateTileButton, so both
		/// kinds of tile line up in the same wrap panel.
		/// </summary>
		private const double TileHeight = 92;
		/// <summary>
		/// The product table viewport is max(180, content viewport - 110). With a 600 unit viewport
		/// it is 490; with a 250 unit viewport 140 is raised to 180.
		/// </summary>
		private const double MinimumProductResultsViewportHeight = 180;
		private const double ProductResultsViewportReservedHeight = 110;
		/// <summary>
		/// Widths of the filter cards: a single input card in either mode, and the wider min/max
		/// card for range-capable filters.
		/// </summary>
		private const double ExactFilterWidth = 170;
		private const double RangeFilterWidth = 236;
		/// <summary>
		/// Page size for standards queries, also used to find which group page holds a replacement
		/// standard so Back lands on the right page.
		/// </summary>
		private const int StandardsPerPage = 10;
		/// <summary>
		/// Trimmed search text must be empty or at least this long: "" and "abc" pass, "ab" is
		/// rejected by ValidateSearchText.
		/// </summary>
		private const int MinimumSearchTextLength = 3;
		/// <summary>
		/// Table width is parameter columns × 72 + 78 for the pinned action column; five columns
		/// give 438.
		/// </summary>
		private const double ProductColumnWidth = 72;
		private const double ProductHeaderTextWidth = 140;
		private const double ProductActionColumnWidth = 78;
		/// <summary>
		/// Appended to calculated values in the table; the footnote added by AddDerivedValuesNote
		/// explains the same mark.
		/// </summary>
		private const string DerivedValueMark = "*";
		/// <summary>
		/// Summary image height is the rendered width times pixel height over pixel width, clamped
		/// to 72..160. A 400×300 image at the default 102 width gives 76.5.
		/// </summary>
		private const double DefaultProductSummaryImageHeight = 96;
		private const double MinimumProductSummaryImageHeight = 72;
		private const double MaximumProductSummaryImageHeight = 160;
		private const double DefaultProductSummaryImageWidth = 102;
		private const string BuildModelIconResourceName = "ralroto.Resources.icons.file_active_model_download.png";
		private const string CopyNameIconGeometry = "M4.5,4.5 V1.5 H13.5 V10.5 H10.5 M1.5,4.5 H10.5 V13.5 H1.5 Z";
		/// <summary>
		/// Variant thumbnails share 64 units: width = min(64, floor(64 / count)) and height = width
		/// / 2, so three variants are 21 wide and 10.5 high.
		/// </summary>
		private const double VariantImageMaximumWidth = 64;
		private const double VariantImageAspectRatio = 2;
		private const double VariantPreviewWidth = 320;
		private const double VariantCellPadding = 8;
		private const double HintToolTipMaxWidth = 360;
		private const double HistoryCardImageSize = 22;
		private const double HistoryCardNumberMaxWidth = 150;
		private const double HistoryToolTipWidth = 260;
		private const string ReplaceIconGeometry = "M2,5 H13 M10,2 L13,5 L10,8 M14,11 H3 M6,8 L3,11 L6,14";

		/// <summary>
		/// Frozen once so the same decoration instance can be assigned to any number of hint
		/// labels.
		/// </summary>
		private static readonly TextDecorationCollection HintUnderline = CreateHintUnderline();

		/// <summary>
		/// Owned by the window and disposed when it closes; the image loader and the spring builder
		/// view also send their requests through it.
		/// </summary>
		private readonly StandardProductApiClient _apiClient = new StandardProductApiClient();
		private readonly StandardProductImageLoader _imageLoader;
		private readonly bool _isSolidWorksCatalog;
		/// <summary>
		/// Identifies the one data fetch whose result may still be applied; see
		/// IsCurrentDataRequest.
		/// </summary>
		private CancellationTokenSource _dataRequest;
		/// <summary>
		/// Covers images of the cards or rows currently in the result panels; replaced whenever
		/// those panels are rebuilt.
		/// </summary>
		private CancellationTokenSource _imageRequest;
		/// <summary>
		/// Kept apart from the card batch so starting a standards or products fetch does not cancel
		/// history thumbnails.
		/// </summary>
		private CancellationTokenSource _historyImageRequest;
		/// <summary>
		/// Null means the root group level is shown; otherwise its children are the tiles. It also
		/// decides whether Back, the generators section and the history section are visible.
		/// </summary>
		private StandardProductGroup _currentGroupParent;
		private StandardProductStandard _currentStandard;
		private CatalogViewMode _viewMode;
		/// <summary>
		/// Where Back from the product table goes: the cached standards list, or the group tiles
		/// when the standard was opened from history or its group page could not be found.
		/// </summary>
		private CatalogViewMode _productsBackView = CatalogViewMode.Standards;
		/// <summary>
		/// Besides marking groups as loaded, this flag is cleared while code changes GroupComboBox
		/// so HandleGroupSelectionAsync returns early instead of starting navigation.
		/// </summary>
		private bool _areGroupsLoaded;
		private bool _isBusy;
		private bool _isClosed;
		private bool _isFeaturedResults;
		/// <summary>
		/// Set while the page combo is refilled so its SelectionChanged does not start another page
		/// load.
		/// </summary>
		private bool _isUpdatingPageSelection;
		/// <summary>
		/// _groups is the flattened list bound to the combo with an "All groups" entry with empty
		/// code at index 0; _rootGroups holds only top-level groups for the tile view.
		/// </summary>
		private readonly List<StandardProductGroup> _groups = new List<StandardProductGroup>();
		private readonly List<StandardProductGroup> _rootGroups = new List<StandardProductGroup>();
		/// <summary>
		/// Last standards result, kept so Back from products can rebuild the cards without a new
		/// request.
		/// </summary>
		private StandardProductSearchResult _currentStandards = new StandardProductSearchResult();
		/// <summary>
		/// Last page of whichever list is shown; NavigateToPageAsync uses it as the upper bound.
		/// </summary>
		private int _lastPage = 1;
		private int _productPage = 1;
		private int _standardPage = 1;
		private readonly List<FilterInputControls> _filterInputs = new List<FilterInputControls>();
		/// <summary>
		/// Signature of the group whose filter inputs are on screen; inputs are rebuilt only when
		/// the signature changes, so typed values survive view switches within one group.
		/// </summary>
		private string _renderedFilterSignature = "";
		private readonly BitmapSource _buildModelIcon = WpfImageSourceService.CreateFromManifestResource(Assembly.GetExecutingAssembly(), BuildModelIconResourceName);
		private readonly List<StandardProductColumn> _currentProductColumns = new List<StandardProductColumn>();
		/// <summary>
		/// Lets a double-click or Enter on a row reuse that row's build button, including its
		/// enabled state; cleared whenever rows are rebuilt.
		/// </summary>
		private readonly Dictionary<StandardProductItem, Button> _buildModelButtons = new Dictionary<StandardProductItem, Button>();
		private readonly StandardProductModelGenerationService _modelGenerationService = new StandardProductModelGenerationService();
		/// <summary>
		/// Shared by the header grid and every pinned action cell, so one offset update in
		/// UpdatePinnedProductTableElements moves all of them.
		/// </summary>
		private readonly TranslateTransform _productHeaderTransform = new TranslateTransform();
		private readonly TranslateTransform _productActionTransform = new TranslateTransform();
		private Border _selectedProductRow;
		/// <summary>
		/// Last choices made in the option dialogs, passed back as initial values on the next build
		/// while the window is open.
		/// </summary>
		private List<RadialBearingDetailLevel> _bearingDetailLevels;
		private ShaftRetainingRingDesign _ringDesign;
		private List<ScrewThreadDisplay> _threadDisplays;
		private StandardProductsSummaryViewMode _productStandardSummaryView;
		private StandardProductBuildTarget _profileBuildTarget = StandardProductBuildTarget.NewPart;
		private decimal _profileLength;
		/// <summary>
		/// Used as the clipped height of the summary in partial view mode.
		/// </summary>
		private double _productStandardSummaryImageHeight = DefaultProductSummaryImageHeight;
		/// <summary>
		/// Maps each variant image URL to every Image showing it, so a URL is fetched once per
		/// render however many rows use it.
		/// </summary>
		private readonly Dictionary<string, List<Image>> _variantImageTargets = new Dictionary<string, List<Image>>(StringComparer.Ordinal);
		private readonly ExistingStandardProductModelService _existingModelService = new ExistingStandardProductModelService();
		private readonly StandardProductViewHistoryService _viewHistory = StandardProductViewHistoryService.Default;
		private readonly StandardProductReplacementService _replacementService = new StandardProductReplacementService();
		/// <summary>
		/// Non-null means replacement mode is active.
		/// </summary>
		private StandardProductReplacementTarget _replacementTarget;
		/// <summary>
		/// Set before the window loads; the Loaded handler starts the replacement after groups are
		/// available.
		/// </summary>
		private bool _isReplacementRequested;
		/// <summary>
		/// Zero accepts products of any standard; otherwise only rows of the standard found for the
		/// replaced part offer the replace button.
		/// </summary>
		private int _replacementStandardId;

		/// <summary>
		/// Opens the catalog without the workspace layout commands.
		/// </summary>
		public StandardProductsWindow()
			: this(false) {
		}

		/// <summary>
		/// InitializeComponent must run before any named element is touched. The SourceInitialized
		/// hook is added only when layout commands are shown, so the workspace layout is applied
		/// once the window handle exists.
		/// </summary>
		internal StandardProductsWindow(bool showsWorkspaceLayoutCommands) {
			_isSolidWorksCatalog = showsWorkspaceLayoutCommands;
			// Image bytes are fetched through the same API client as catalog data.
			_imageLoader = new StandardProductImageLoader(_apiClient.GetImageBytesAsync);
			InitializeComponent();
			WorkspaceLayoutMenu.Visibility = GetVisibility(showsWorkspaceLayoutCommands);
			if (showsWorkspaceLayoutCommands) {
				SourceInitialized += StandardProductsWindow_SourceInitialized;
			}
			// Localized texts are set before the first view is shown; UpdateFilterModePanels then
			// matches the filter panels to the mode combo's initial selection.
			ApplyLocalization();
			InitializeProductStandardSummaryView();
			SpringBuilderView.ConfigureMaterialClient(_apiClient);
			SpringBuilderView.StatusMessageChanged += SpringBuilderView_StatusMessageChanged;
			InitializeAccountIndicator();
			ShowGroupsView();
			UpdateFilterModePanels();
		}

		/// <summary>
		/// Groups must be loaded first because the pending replacement looks up its group in
		/// _groups; focus is set last so it lands in the view that ends up shown.
		/// </summary>
		private async void StandardProductsWindow_Loaded(object sender, RoutedEventArgs e) {
			await LoadInitialDataAsync();
			await StartRequestedReplacementAsync();
			FocusSearchField();
		}

		/// <summary>
		/// Unsubscribes itself so the layout runs only once; the placement is stored before
		/// arranging so the Closed handler can restore it.
		/// </summary>
		private void StandardProductsWindow_SourceInitialized(object sender, EventArgs e) {
			SourceInitialized -= StandardProductsWindow_SourceInitialized;
			DesktopWindowLayoutService.SetSolidWorksPlacementBeforeCatalog();
			DesktopWindowLayoutService.ApplyStandardProductsWorkspaceLayout(this);
		}

		private void StandardProductsWindow_SizeChanged(object sender, SizeChangedEventArgs e) {
			UpdateProductResultsViewportHeight();
		}

		/// <summary>
		/// _isClosed is set first so pending continuations drop their results. The override cursor
		/// is cleared in case the window closes during a load, and every token source is cancelled
		/// before the API client is disposed.
		/// </summary>
		private void StandardProductsWindow_Closed(object sender, EventArgs e) {
			_isClosed = true;
			Mouse.OverrideCursor = null;
			DisposeAccountIndicator();
			SpringBuilderView.DisposeMaterialRequests();
			SpringBuilderView.StatusMessageChanged -= SpringBuilderView_StatusMessageChanged;
			CancelAndDispose(ref _dataRequest);
			CancelAndDispose(ref _imageRequest);
			CancelAndDispose(ref _historyImageRequest);
			ClearCards();
			ProductStandardImage.Source = null;
			_apiClient.Dispose();
			if (_isSolidWorksCatalog) {
				DesktopWindowLayoutService.RestoreSolidWorksPlacementBeforeCatalog();
			}
		}

		private void ArrangeWorkspaceMenuItem_Click(object sender, RoutedEventArgs e) {
			DesktopWindowLayoutService.ApplyStandardProductsWorkspaceLayout(this);
		}

		private void SaveWorkspaceLayoutMenuItem_Click(object sender, RoutedEventArgs e) {
			var saved = DesktopWindowLayoutService.SaveCurrentStandardProductsWorkspaceLayout(this);
			SetWorkspaceLayoutStatus(saved, "WorkspaceLayoutSavedStatus", "Layout saved", "WorkspaceLayoutSaveFailedStatus", "Layout save failed");
		}

		private void ResetWorkspaceLayoutMenuItem_Click(object sender, RoutedEventArgs e) {
			var reset = DesktopWindowLayoutService.ResetSavedStandardProductsWorkspaceLayout(this);
			SetWorkspaceLayoutStatus(reset, "WorkspaceLayoutResetStatus", "Layout reset", "WorkspaceLayoutResetFailedStatus", "Layout reset failed");
		}

		private async void SearchButton_Click(object sender, RoutedEventArgs e) {
			await ExecuteSearchAsync();
		}

		private async void ProductSearchButton_Click(object sender, RoutedEventArgs e) {
			await SearchCurrentStandardProductsAsync();
		}

		/// <summary>
		/// In the product table only the product search and filter values are reset and page 1 of
		/// the same standard is reloaded; elsewhere all search controls are cleared and the root
		/// group tiles are shown.
		/// </summary>
		private async void ResetButton_Click(object sender, RoutedEventArgs e) {
			if (IsProductsView) {
				ProductSearchTextBox.Clear();
				ClearGeometryControls();
				await SearchCurrentStandardProductsAsync();
				return;
			}
			_currentGroupParent = null;
			ClearSearchControls();
			await RenderGroupCardsAsync();
		}

		private void FilterModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			UpdateFilterModePanels();
		}

		private async void SortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			await RefreshShownStandardsAsync();
		}

		private async void FreeOnlyCheckBox_Click(object sender, RoutedEventArgs e) {
			await RefreshShownStandardsAsync();
		}

		private async void GroupComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			await HandleGroupSelectionAsync();
		}

		/// <summary>
		/// From the product table, the standards cards are rebuilt from the cached result without a
		/// new request; from the other views Back moves up the group hierarchy.
		/// </summary>
		private async void BackButton_Click(object sender, RoutedEventArgs e) {
			if (IsProductsView) {
				if (_productsBackView == CatalogViewMode.Groups) {
					await RenderGroupCardsAsync();
					return;
				}
				ShowStandardsView();
				await RestoreStandardCardsAsync();
				return;
			}
			await NavigateBackToGroupsAsync();
		}

		private async void PreviousPageButton_Click(object sender, RoutedEventArgs e) {
			// The target page is checked in NavigateToPageAsync: Previous on page 1 asks for page
			// 0 and is ignored.
			await NavigateToPageAsync(GetCurrentPage() - 1);
		}

		private async void NextPageButton_Click(object sender, RoutedEventArgs e) {
			await NavigateToPageAsync(GetCurrentPage() + 1);
		}

		private async void PageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Ignores selection changes made while the combo is refilled and any item that is not
			// a page number.
			if (_isUpdatingPageSelection || !(PageComboBox.SelectedItem is int page)) {
				return;
			}
			await NavigateToPageAsync(page);
		}

		private async void SearchTextBox_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key != Key.Return) {
				return;
			}
			e.Handled = true;
			await ExecuteSearchAsync();
		}

		private async void ProductSearchTextBox_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key != Key.Return) {
				return;
			}
			e.Handled = true;
			await SearchCurrentStandardProductsAsync();
		}

		private void StandardProductsWindow_KeyDown(object sender, KeyEventArgs e) {
			// Only Ctrl+F with no other modifier keys; Ctrl+Shift+F is left to other handlers.
			if (e.Key != Key.F || Keyboard.Modifiers != ModifierKeys.Control) {
				return;
			}
			e.Handled = true;
			FocusSearchField();
		}

		private void SearchPanelToggleButton_Click(object sender, RoutedEventArgs e) {
			SetSearchPanelVisible(SearchPanel.Visibility != Visibility.Visible);
		}

		private void SetSearchPanelVisible(bool isVisible) {
			SearchPanel.Visibility = GetVisibility(isVisible);
			UpdateSearchPanelToggleButton();
		}

		/// <summary>
		/// Does nothing after closing or while the generator view replaces the catalog.
		/// SetFocusedElement sets logical focus so it applies when the window is activated;
		/// keyboard focus is moved only if the window is already active.
		/// </summary>
		private void FocusSearchField() {
			if (_isClosed || CatalogGrid.Visibility != Visibility.Visible) {
				return;
			}
			SetSearchPanelVisible(true);
			var searchTextBox = IsProductsView ? ProductSearchTextBox : SearchTextBox;
			FocusManager.SetFocusedElement(this, searchTextBox);
			if (IsActive) {
				searchTextBox.Focus();
			}
			searchTextBox.SelectAll();
		}

		private void UpdateSearchPanelToggleButton() {
			var isVisible = SearchPanel.Visibility == Visibility.Visible;
			// The arrow shows which way the panel will move when clicked.
			SearchPanelToggleButton.Content = isVisible ? "▲" : "▼";
			var text = string.Format("{0} / {1}", GetText("SearchLabel", "Search"), GetText("FilterFallbackLabel", "Filter"));
			SetButtonAccessibleText(SearchPanelToggleButton, text);
		}

		/// <summary>
		/// The outer scroll viewer takes every wheel event first, so the inner product table
		/// scrolls only when TryScrollProductResults claims the event. A positive delta scrolls up,
		/// so it is subtracted from the offset.
		/// </summary>
		private void WindowContentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			if (TryScrollProductResults(e.Delta)) {
				e.Handled = true;
				return;
			}
			if (WindowContentScrollViewer.ScrollableHeight <= 0) {
				return;
			}
			WindowContentScrollViewer.ScrollToVerticalOffset(WindowContentScrollViewer.VerticalOffset - e.Delta);
			e.Handled = true;
		}

		/// <summary>
		/// The table scrolls up whenever it has room above. It scrolls down only once the outer
		/// content is at its bottom, so the page first scrolls the whole table into view. In every
		/// other case the outer viewer handles the wheel.
		/// </summary>
		private bool TryScrollProductResults(int wheelDelta) {
			if (ProductTablePanel.Visibility != Visibility.Visible ||
				!ResultsScrollViewer.IsMouseOver ||
				ResultsScrollViewer.ScrollableHeight <= 0) {
				return false;
			}
			var isScrollingUp = wheelDelta > 0 && ResultsScrollViewer.VerticalOffset > 0;
			var isScrollingDown = wheelDelta < 0 && IsWindowContentAtBottom() &&
				ResultsScrollViewer.VerticalOffset < ResultsScrollViewer.ScrollableHeight;
			if (!isScrollingUp && !isScrollingDown) {
				return false;
			}
			ResultsScrollViewer.ScrollToVerticalOffset(ResultsScrollViewer.VerticalOffset - wheelDelta);
			return true;
		}

		private bool IsWindowContentAtBottom() {
			// The 0.5 tolerance absorbs fractional layout offsets that would otherwise never equal
			// the scrollable height exactly.
			return WindowContentScrollViewer.VerticalOffset >= WindowContentScrollViewer.ScrollableHeight - 0.5;
		}

		/// <summary>
		/// Validating before switching views leaves the current view in place when the text is too
		/// short; a new search always starts at page 1.
		/// </summary>
		private async Task ExecuteSearchAsync() {
			if (!ValidateStandardSearchText()) {
				return;
			}
			_standardPage = 1;
			ShowStandardsView();
			await SearchStandardsAsync();
		}

		/// <summary>
		/// Sort and the free-only box only refetch while standards are shown; in other views the
		/// next search picks up the new settings.
		/// </summary>
		private async Task RefreshShownStandardsAsync() {
			if (!_areGroupsLoaded || !IsStandardsView) {
				return;
			}
			_standardPage = 1;
			await SearchStandardsAsync();
		}

		private async Task SearchCurrentStandardProductsAsync() {
			if (_currentStandard == null) {
				return;
			}
			await LoadStandardProductsAsync(_currentStandard, 1);
		}

		/// <summary>
		/// Filter inputs follow the combo even during code-driven changes, before the guard. Then
		/// an empty group code with empty search shows root tiles, a parent group with empty search
		/// shows its children, and anything else searches standards with the group's parent kept so
		/// Back returns to its siblings.
		/// </summary>
		private async Task HandleGroupSelectionAsync() {
			UpdateFilterAvailability();
			if (!_areGroupsLoaded) {
				return;
			}

			var selectedGroup = GetSelectedGroup();
			if (ShouldShowRootGroups()) {
				_currentGroupParent = null;
				ClearGeometryControls();
				await RenderGroupCardsAsync();
				return;
			}

			if (selectedGroup != null && selectedGroup.HasChildren && IsSearchEmpty()) {
				_currentGroupParent = selectedGroup;
				await RenderGroupCardsAsync();
				return;
			}

			_currentGroupParent = selectedGroup == null ? null : selectedGroup.Parent;
			_standardPage = 1;
			ShowStandardsView();
			await SearchStandardsAsync();
		}

		private bool ShouldShowRootGroups() {
			return GetSelectedGroupCode().Length == 0 && IsSearchEmpty();
		}

		private bool IsSearchEmpty() {
			return SearchTextBox.Text.Trim().Length == 0;
		}

		/// <summary>
		/// A failed fetch shows the error dialog and leaves the groups unset, so the tile view
		/// stays empty.
		/// </summary>
		private async Task LoadInitialDataAsync() {
			var request = BeginDataRequest();
			SetBusy(true, GetText("StatusLoadingGroups", "Loading groups..."));
			var result = await _apiClient.GetGroupsAsync(request.Token);
			if (!IsCurrentDataRequest(request)) {
				return;
			}
			if (!result.IsSuccessful) {
				ShowRequestError(result.ErrorCode, result.Message);
				return;
			}
			SetGroups(result.Value);
			await RenderGroupCardsAsync();
		}

		/// <summary>
		/// Validation failures return before BeginDataRequest, so an invalid entry does not cancel
		/// a fetch already in progress.
		/// </summary>
		private async Task SearchStandardsAsync() {
			StandardProductQuery query;
			if (!TryBuildStandardsQuery(out query)) {
				return;
			}

			var request = BeginDataRequest();
			SetBusy(true, GetText("StatusSearchingStandards", "Searching standards..."));
			var result = await _apiClient.SearchStandardsAsync(query, request.Token);
			if (!IsCurrentDataRequest(request)) {
				return;
			}
			await RenderStandardsResultAsync(result, false);
		}

		/// <summary>
		/// The standard and page are stored before the query is built because the query and the
		/// filter group read them. Returns true only when the products were rendered; false covers
		/// invalid input, a superseded request and a failed response.
		/// </summary>
		private async Task<bool> LoadStandardProductsAsync(StandardProductStandard standard, int page) {
			_currentStandard = standard;
			_productPage = Math.Max(1, page);

			StandardProductQuery query;
			if (!TryBuildProductsQuery(out query)) {
				return false;
			}

			var request = BeginDataRequest();
			SetBusy(true, GetText("StatusLoadingProducts", "Loading products..."));
			var result = await _apiClient.GetProductsAsync(standard.Id, query, request.Token);
			if (!IsCurrentDataRequest(request)) {
				return false;
			}
			return await RenderProductsResultAsync(result);
		}

		/// <summary>
		/// For featured results the count shows the returned cards and paging is hidden. Image
		/// tasks are awaited last, after the busy state ends, so the cards are usable while images
		/// arrive.
		/// </summary>
		private async Task RenderStandardsResultAsync(StandardProductApiResult<StandardProductSearchResult> result, bool isFeatured) {
			if (!result.IsSuccessful) {
				ShowRequestError(result.ErrorCode, result.Message);
				return;
			}

			_currentStandards = NormalizeSearchResult(result.Value);
			_isFeaturedResults = isFeatured;
			ShowStandardsView();
			var imageTasks = PopulateStandardCards(_currentStandards.Standards);
			UpdateStandardsPagination(_currentStandards, isFeatured);
			ContentTitleTextBlock.Text = isFeatured ? GetText("FeaturedStandards", "Featured standards") : GetStandardsTitle();
			SetBusy(false, GetStandardsLoadedText(_currentStandards.Standards.Count));
			await Task.WhenAll(imageTasks);
		}

		/// <summary>
		/// Metadata is applied before ShowProductsView so the filter panel and table columns are
		/// rebuilt from the group's updated filters and columns. A standard object in the response
		/// replaces the current one.
		/// </summary>
		private async Task<bool> RenderProductsResultAsync(StandardProductApiResult<StandardProductProductsResult> result) {
			if (!result.IsSuccessful) {
				ShowRequestError(result.ErrorCode, result.Message);
				return false;
			}
			var productsResult = result.Value ?? new StandardProductProductsResult();
			var products = productsResult.Products ?? new List<StandardProductItem>();
			_currentStandard = productsResult.Standard ?? _currentStandard;
			SetMissingProductStandard(products);
			SetProductMetadata(productsResult);
			ShowProductsView();
			var imageTasks = PopulateProductRows(products);
			UpdateProductsPagination(productsResult.Pagination);
			SetBusy(false, GetProductsLoadedText(products.Count));
			await Task.WhenAll(imageTasks);
			return true;
		}

		/// <summary>
		/// Rows missing their own standard get the current one so standard-number checks such as
		/// build exclusions work per row.
		/// </summary>
		private void SetMissingProductStandard(List<StandardProductItem> products) {
			foreach (var product in products) {
				if (product != null && product.Standard == null) {
					product.Standard = _currentStandard;
				}
			}
		}

		/// <summary>
		/// Guarantees non-null lists and pagination so later code can count and index without
		/// checks.
		/// </summary>
		private static StandardProductSearchResult NormalizeSearchResult(StandardProductSearchResult result) {
			result = result ?? new StandardProductSearchResult();
			if (result.Standards == null) {
				result.Standards = new List<StandardProductStandard>();
			}
			if (result.Pagination == null) {
				result.Pagination = new StandardProductPagination();
			}
			return result;
		}

		private async Task RestoreStandardCardsAsync() {
			var imageTasks = PopulateStandardCards(_currentStandards.Standards);
			UpdateStandardsPagination(_currentStandards, _isFeaturedResults);
			SetBusy(false, GetStandardsLoadedText(_currentStandards.Standards.Count));
			await Task.WhenAll(imageTasks);
		}

		/// <summary>
		/// The loaded flag is cleared while the combo is rebound so setting index 0 does not
		/// trigger navigation. ItemsSource is set to null first so the same list instance is bound
		/// again with its new content.
		/// </summary>
		private void SetGroups(List<StandardProductGroup> loadedGroups) {
			_areGroupsLoaded = false;
			_rootGroups.Clear();
			if (loadedGroups != null) {
				_rootGroups.AddRange(loadedGroups);
			}
			_groups.Clear();
			_groups.Add(new StandardProductGroup {
				Id = 0,
				Code = "",
				Name = GetText("AllGroups", "All groups")
			});
			_groups.AddRange(StandardProductGroupHierarchy.GetFlattenedGroups(_rootGroups));
			GroupComboBox.ItemsSource = null;
			GroupComboBox.ItemsSource = _groups;
			GroupComboBox.SelectedIndex = 0;
			_areGroupsLoaded = true;
			UpdateFilterAvailability();
		}

		/// <summary>
		/// The previous flag value is restored rather than true, so clearing before groups are
		/// loaded does not mark them loaded.
		/// </summary>
		private void ClearSearchControls() {
			var wasLoaded = _areGroupsLoaded;
			_areGroupsLoaded = false;
			SearchTextBox.Clear();
			ProductSearchTextBox.Clear();
			GroupComboBox.SelectedIndex = _groups.Count == 0 ? -1 : 0;
			SortComboBox.SelectedIndex = 0;
			FreeOnlyCheckBox.IsChecked = false;
			ClearGeometryControls();
			_standardPage = 1;
			_productPage = 1;
			_areGroupsLoaded = wasLoaded;
			UpdateFilterAvailability();
		}

		/// <summary>
		/// Featured results count what was returned; a normal search shows the server total and
		/// shows paging only when there is more than one page.
		/// </summary>
		private void UpdateStandardsPagination(StandardProductSearchResult result, bool isFeatured) {
			var pagination = result.Pagination ?? new StandardProductPagination();
			var returnedCount = result.Standards == null ? 0 : result.Standards.Count;
			var visibleTotal = isFeatured ? returnedCount : pagination.Total;
			ContentCountTextBlock.Text = GetResultCountText(visibleTotal);
			_standardPage = Math.Max(1, pagination.CurrentPage);
			SetPagination(pagination, !isFeatured && pagination.LastPage > 1);
		}

		private void UpdateProductsPagination(StandardProductPagination pagination) {
			pagination = pagination ?? new StandardProductPagination();
			_productPage = Math.Max(1, pagination.CurrentPage);
			ContentCountTextBlock.Text = GetResultCountText(pagination.Total);
			SetPagination(pagination, pagination.LastPage > 1);
		}

		/// <summary>
		/// Page numbers are clamped to at least 1, so a pagination with zeros shows "Page 1 of 1"
		/// with both buttons disabled.
		/// </summary>
		private void SetPagination(StandardProductPagination pagination, bool isVisible) {
			var currentPage = Math.Max(1, pagination.CurrentPage);
			var lastPage = Math.Max(1, pagination.LastPage);
			_lastPage = lastPage;
			PageTextBlock.Text = GetPageText(currentPage, lastPage);
			PreviousPageButton.IsEnabled = currentPage > 1;
			NextPageButton.IsEnabled = currentPage < lastPage;
			UpdatePageSelection(currentPage, lastPage);
			PaginationPanel.Visibility = GetVisibility(isVisible);
		}

		/// <summary>
		/// The combo lists 1..lastPage, so lastPage 4 gives 1, 2, 3, 4; the boxed current page is
		/// matched to its entry by value.
		/// </summary>
		private void UpdatePageSelection(int currentPage, int lastPage) {
			_isUpdatingPageSelection = true;
			try {
				PageComboBox.ItemsSource = Enumerable.Range(1, lastPage);
				PageComboBox.SelectedItem = currentPage;
			}
			finally {
				_isUpdatingPageSelection = false;
			}
		}

		private int GetCurrentPage() {
			return IsProductsView ? _productPage : _standardPage;
		}

		/// <summary>
		/// Requests outside 1.._lastPage or for the page already shown are ignored. Product paging
		/// needs a current standard; standards paging stores the page before the query reads it.
		/// </summary>
		private async Task NavigateToPageAsync(int page) {
			if (page < 1 || page > _lastPage || page == GetCurrentPage()) {
				return;
			}
			if (IsProductsView) {
				if (_currentStandard != null) {
					await LoadStandardProductsAsync(_currentStandard, page);
				}
				return;
			}
			_standardPage = page;
			await SearchStandardsAsync();
		}

		/// <summary>
		/// The image batch is cancelled too because the cards it targets are about to be replaced.
		/// The returned source is later compared by reference to tell whether this fetch is still
		/// current.
		/// </summary>
		private CancellationTokenSource BeginDataRequest() {
			CancelAndDispose(ref _dataRequest);
			CancelAndDispose(ref _imageRequest);
			_dataRequest = new CancellationTokenSource();
			return _dataRequest;
		}

		/// <summary>
		/// A later BeginDataRequest replaces _dataRequest, so an older awaiter sees a different
		/// instance and returns without touching the UI or the busy state, which the newer fetch
		/// now owns.
		/// </summary>
		private bool IsCurrentDataRequest(CancellationTokenSource request) {
			return !_isClosed && ReferenceEquals(_dataRequest, request);
		}

		/// <summary>
		/// Blank URLs are skipped; an image is applied only if its batch was not cancelled
		/// meanwhile and the window is still open.
		/// </summary>
		private async Task LoadImageAsync(Image target, string imageUrl, CancellationToken cancellationToken) {
			if (string.IsNullOrWhiteSpace(imageUrl)) {
				return;
			}
			var source = await _imageLoader.GetImageAsync(imageUrl, cancellationToken);
			if (source != null && CanApplyImage(cancellationToken, target)) {
				SetLoadedImage(target, source);
			}
		}

		private void SetLoadedImage(Image target, BitmapSource source) {
			target.Source = source;
			// Only the summary image changes layout, because partial view clips to its height.
			if (ReferenceEquals(target, ProductStandardImage)) {
				UpdateProductStandardSummaryImageHeight(source);
			}
		}

		private bool CanApplyImage(CancellationToken token, Image target) {
			return !token.IsCancellationRequested && !_isClosed && target != null;
		}

		private CancellationToken BeginImageBatch() {
			CancelAndDispose(ref _imageRequest);
			_imageRequest = new CancellationTokenSource();
			return _imageRequest.Token;
		}

		/// <summary>
		/// Takes the field by ref so it is nulled after disposal; tokens handed out earlier still
		/// report cancellation to code that awaits them.
		/// </summary>
		private static void CancelAndDispose(ref CancellationTokenSource request) {
			if (request == null) {
				return;
			}
			request.Cancel();
			request.Dispose();
			request = null;
		}

		private void SetWorkspaceLayoutStatus(bool isSuccessful, string successKey, string successFallback, string failureKey, string failureFallback) {
			StatusTextBlock.Text = isSuccessful
				? GetText(successKey, successFallback)
				: GetText(failureKey, failureFallback);
		}

		/// <summary>
		/// Disables the input areas while loading and sets the wait cursor. Filter availability is
		/// recomputed because it also depends on _isBusy.
		/// </summary>
		private void SetBusy(bool isBusy, string message) {
			_isBusy = isBusy;
			Mouse.OverrideCursor = isBusy ? Cursors.Wait : null;
			SearchPanel.IsEnabled = !isBusy;
			BackButton.IsEnabled = !isBusy;
			ResultsScrollViewer.IsEnabled = !isBusy;
			GeneratorCardsPanel.IsEnabled = !isBusy;
			PaginationPanel.IsEnabled = !isBusy;
			BusyProgressBar.Visibility = GetVisibility(isBusy);
			StatusTextBlock.Text = message ?? "";
			UpdateFilterAvailability();
		}

		/// <summary>
		/// The status line and a modal warning both show the message, and focus moves to the
		/// offending input.
		/// </summary>
		private void ShowValidationError(Control control, string message) {
			StatusTextBlock.Text = message;
			if (control != null) {
				control.Focus();
			}
			MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// A blank server message is replaced by the generic failure text; the busy state is ended
		/// before the modal error dialog.
		/// </summary>
		private void ShowRequestError(string code, string message) {
			var description = string.IsNullOrWhiteSpace(message)
				? GetText("RequestFailed", "Request failed.")
				: message;
			SetBusy(false, description);
			ShowErrorDetails(code, description);
		}

		private void ShowErrorDetails(string code, string description) {
			using (var dialog = new ErrorDetailsDialog(code, description)) {
				WpfWindowService.ShowDialog(dialog, this);
			}
		}

		private static Visibility GetVisibility(bool isVisible) {
			return isVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private bool IsGroupsView {
			get { return _viewMode == CatalogViewMode.Groups; }
		}

		private bool IsStandardsView {
			get { return _viewMode == CatalogViewMode.Standards; }
		}

		private bool IsProductsView {
			get { return _viewMode == CatalogViewMode.Products; }
		}

		private StandardProductGroup GetSelectedGroup() {
			return GroupComboBox.SelectedItem as StandardProductGroup;
		}

		private string GetSelectedGroupCode() {
			var group = GetSelectedGroup();
			// Both a missing selection and a null code become an empty string, which callers treat
			// as "All groups".
			return group == null ? "" : group.Code ?? "";
		}

		/// <summary>
		/// Subscribes to shared service events; DisposeAccountIndicator must remove both handlers
		/// on close, or the services keep referencing this window.
		/// </summary>
		private void InitializeAccountIndicator() {
			AccountSessionService.Current.SessionChanged += AccountState_Changed;
			WorkingAccountService.Current.Changed += AccountState_Changed;
			UpdateAccountIndicator();
		}

		private void DisposeAccountIndicator() {
			AccountSessionService.Current.SessionChanged -= AccountState_Changed;
			WorkingAccountService.Current.Changed -= AccountState_Changed;
		}

		private void UpdateAccountIndicator() {
			var isSignedIn = AccountSessionService.Current.IsSignedIn();
			AccountButton.Content = GetAccountButtonText();
			SignInBanner.Visibility = isSignedIn ? Visibility.Collapsed : Visibility.Visible;
			SignInBannerTextBlock.Text = GetText("SignInBanner", "Sign in to access the full catalog.");
		}

		private static string GetAccountButtonText() {
			var workingAccountCaption = WorkingAccountService.Current.GetAccountCaption();
			return workingAccountCaption.Length > 0 ? workingAccountCaption : GetText("SignInButton", "Sign in");
		}

		/// <summary>
		/// Account events may arrive on another thread, so the update is marshalled to the
		/// dispatcher. An InvalidOperationException while queuing is ignored because the window is
		/// going away.
		/// </summary>
		private void AccountState_Changed(object sender, EventArgs e) {
			if (_isClosed || Dispatcher.HasShutdownStarted) {
				return;
			}
			if (Dispatcher.CheckAccess()) {
				UpdateAccountIndicator();
				return;
			}
			try {
				Dispatcher.BeginInvoke(new Action(UpdateAccountIndicator));
			}
			catch (InvalidOperationException) {
			}
		}

		private void AccountButton_Click(object sender, RoutedEventArgs e) {
			AccountWindowPresenter.Show(this);
		}

		/// <summary>
		/// Clicks during a load are ignored; the card's Tag carries its group.
		/// </summary>
		private async void GroupCard_Click(object sender, RoutedEventArgs e) {
			if (_isBusy) {
				return;
			}
			var button = sender as Button;
			var group = button == null ? null : button.Tag as StandardProductGroup;
			if (group != null) {
				await OpenGroupAsync(group);
			}
		}

		/// <summary>
		/// A group with children opens its child tiles; a leaf group searches its standards from
		/// page 1 with its parent kept for Back.
		/// </summary>
		private async Task OpenGroupAsync(StandardProductGroup group) {
			SelectGroup(group);
			if (group.HasChildren) {
				_currentGroupParent = group;
				await RenderGroupCardsAsync();
				return;
			}
			_currentGroupParent = group.Parent;
			_standardPage = 1;
			ShowStandardsView();
			await SearchStandardsAsync();
		}

		private async void StandardCard_Click(object sender, RoutedEventArgs e) {
			if (_isBusy) {
				return;
			}
			var button = sender as Button;
			var standard = button == null ? null : button.Tag as StandardProductStandard;
			if (standard == null) {
				return;
			}
			await OpenStandardAsync(standard, CatalogViewMode.Standards);
		}

		/// <summary>
		/// Group tiles and, at root level only, the history section render together; all their
		/// image loads are awaited once the status shows the count.
		/// </summary>
		private async Task RenderGroupCardsAsync() {
			ShowGroupsView();
			var imageTasks = PopulateGroupCards();
			imageTasks.AddRange(RenderHistorySection());
			var count = GetVisibleGroupCount();
			SetBusy(false, GetGroupsLoadedText(count));
			await Task.WhenAll(imageTasks);
		}

		/// <summary>
		/// Groups with a blank code are skipped here and in GetVisibleGroupCount so the tiles and
		/// the shown count agree.
		/// </summary>
		private List<Task> PopulateGroupCards() {
			PrepareCards();
			var cancellationToken = BeginImageBatch();
			var imageTasks = new List<Task>();
			foreach (var group in GetDisplayedGroups()) {
				if (group == null || string.IsNullOrWhiteSpace(group.Code)) {
					continue;
				}
				Image image;
				TileCardsPanel.Children.Add(CreateGroupCard(group, out image));
				imageTasks.Add(LoadImageAsync(image, group.ImageUrl, cancellationToken));
			}
			if (TileCardsPanel.Children.Count == 0) {
				AddEmptyState(TileCardsPanel, GetText("NoGroupsFound", "No product groups found."));
			}
			return imageTasks;
		}

		private Button CreateGroupCard(StandardProductGroup group, out Image image) {
			var button = CreateTileButton();
			button.Tag = group;
			button.Click += GroupCard_Click;
			var content = new StackPanel();
			image = new Image {
				Height = 58,
				Margin = new Thickness(4, 3, 4, 0),
				Stretch = Stretch.Uniform
			};
			content.Children.Add(image);
			content.Children.Add(CreateTileName(group.Name));
			button.Content = content;
			return button;
		}

		/// <summary>
		/// The style comes from the window's resources; FindResource throws if the key is absent.
		/// </summary>
		private Button CreateTileButton() {
			return new Button {
				Width = TileWidth,
				Height = TileHeight,
				Margin = new Thickness(0, 0, 4, 4),
				Style = (Style)FindResource("CardButtonStyle")
			};
		}

		private static TextBlock CreateTileName(string name) {
			return new TextBlock {
				Margin = new Thickness(4, 1, 4, 3),
				FontSize = 12,
				FontWeight = FontWeights.SemiBold,
				Foreground = GetBrush("#1D4ED8"),
				Text = name ?? "",
				TextAlignment = TextAlignment.Center,
				TextTrimming = TextTrimming.CharacterEllipsis,
				ToolTip = name ?? ""
			};
		}

		/// <summary>
		/// The loaded flag is cleared so the combo change does not start navigation; afterwards it
		/// is set to true regardless of its previous value.
		/// </summary>
		private void SelectGroup(StandardProductGroup group) {
			if (group == null) {
				return;
			}
			_areGroupsLoaded = false;
			GroupComboBox.SelectedItem = group;
			_areGroupsLoaded = true;
			UpdateFilterAvailability();
		}

		private int GetVisibleGroupCount() {
			var count = 0;
			foreach (var group in GetDisplayedGroups()) {
				if (group != null && !string.IsNullOrWhiteSpace(group.Code)) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// A parent with null children gives an empty list, which PopulateGroupCards turns into the
		/// empty-state message.
		/// </summary>
		private List<StandardProductGroup> GetDisplayedGroups() {
			if (_currentGroupParent == null) {
				return _rootGroups;
			}
			return _currentGroupParent.Children ?? new List<StandardProductGroup>();
		}

		private List<Task> PopulateStandardCards(List<StandardProductStandard> standards) {
			PrepareCards();
			var cancellationToken = BeginImageBatch();
			var imageTasks = new List<Task>();
			foreach (var standard in standards ?? new List<StandardProductStandard>()) {
				if (standard == null) {
					continue;
				}
				Image image;
				StandardCardsPanel.Children.Add(CreateStandardCard(standard, out image));
				imageTasks.Add(LoadImageAsync(image, standard.ImageUrl, cancellationToken));
			}
			if (StandardCardsPanel.Children.Count == 0) {
				AddEmptyState(StandardCardsPanel, GetText("NoStandardsFound", "No standards found."));
			}
			return imageTasks;
		}

		/// <summary>
		/// MinHeight matches the default summary image height so every standard card is at least as
		/// tall as its image.
		/// </summary>
		private Button CreateStandardCard(StandardProductStandard standard, out Image image) {
			var button = new Button {
				MinHeight = DefaultProductSummaryImageHeight,
				Margin = new Thickness(0, 0, 0, 4),
				Style = (Style)FindResource("CardButtonStyle"),
				Tag = standard
			};
			button.Click += StandardCard_Click;

			button.Content = CreateStandardCardContent(standard, out image);
			return button;
		}

		private Grid CreateStandardCardContent(StandardProductStandard standard, out Image image) {
			var contentGrid = new Grid {
				Margin = new Thickness(6)
			};
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(104)
			});
			contentGrid.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(1, GridUnitType.Star)
			});

			image = CreateCardImage();
			contentGrid.Children.Add(CreateImageBorder(image));

			var textPanel = CreateStandardTextPanel(standard);
			Grid.SetColumn(textPanel, 1);
			contentGrid.Children.Add(textPanel);
			return contentGrid;
		}

		private StackPanel CreateStandardTextPanel(StandardProductStandard standard) {
			var textPanel = new StackPanel {
				Margin = new Thickness(8, 0, 0, 0)
			};
			textPanel.Children.Add(CreateStandardTitle(standard));
			textPanel.Children.Add(CreateStandardMeta(standard));
			textPanel.Children.Add(CreateDescriptionText(GetStandardDescription(standard)));
			AddMatchingProducts(textPanel, standard);
			return textPanel;
		}

		/// <summary>
		/// Only paid standards get an access tooltip, locked or granted; free standards get an
		/// empty one.
		/// </summary>
		private static TextBlock CreateStandardTitle(StandardProductStandard standard) {
			var accessToolTip = standard.PaidAccess
				? standard.IsLocked ? PaidAccessRequiredText : PaidAccessGrantedText
				: "";
			return new TextBlock {
				FontSize = 14,
				FontWeight = FontWeights.SemiBold,
				Foreground = GetBrush("#1D4ED8"),
				Text = GetStandardTitle(standard),
				TextWrapping = TextWrapping.Wrap,
				ToolTip = accessToolTip
			};
		}

		private static string GetStandardStateText(StandardProductStandard standard) {
			return standard.IsCurrent
				? GetText("StandardCurrent", "Current")
				: GetText("StandardOutdated", "Outdated");
		}

		/// <summary>
		/// Outdated standards show their meta line in the alternate colour with the outdated label.
		/// </summary>
		private static TextBlock CreateStandardMeta(StandardProductStandard standard) {
			return new TextBlock {
				Margin = new Thickness(0, 2, 0, 0),
				Foreground = standard.IsCurrent ? GetBrush("#667085") : GetBrush("#B42318"),
				Text = GetStandardMeta(standard) + " · " + GetStandardStateText(standard),
				TextWrapping = TextWrapping.Wrap
			};
		}

		private static TextBlock CreateDescriptionText(string text) {
			return new TextBlock {
				Margin = new Thickness(0, 3, 0, 0),
				Foreground = GetBrush("#172033"),
				Text = text ?? "",
				TextWrapping = TextWrapping.Wrap
			};
		}

		/// <summary>
		/// Lists the matching products the server sent and summarises the rest: a count of 7 with 3
		/// listed adds "+ 4 more". A count at or below the listed number adds nothing.
		/// </summary>
		private void AddMatchingProducts(Panel panel, StandardProductStandard standard) {
			var products = standard.MatchingProducts ?? new List<StandardProductItem>();
			foreach (var product in products) {
				panel.Children.Add(CreateMatchingProductText("– " + GetProductSummary(product)));
			}
			var remainingCount = standard.MatchingProductsCount - products.Count;
			if (remainingCount > 0) {
				panel.Children.Add(CreateMatchingProductText(string.Format(GetText("MoreProductsFormat", "+ {0} more"), remainingCount)));
			}
		}

		private static TextBlock CreateMatchingProductText(string text) {
			return new TextBlock {
				Margin = new Thickness(0, 2, 0, 0),
				FontSize = 12,
				Foreground = GetBrush("#667085"),
				Text = text,
				TextTrimming = TextTrimming.CharacterEllipsis
			};
		}

		/// <summary>
		/// Back appears only below the root, and the generators section only at the root.
		/// Pagination is hidden because group tiles are not paged.
		/// </summary>
		private void ShowGroupsView() {
			_viewMode = CatalogViewMode.Groups;
			var hasCurrentGroup = _currentGroupParent != null;
			ContentTitleTextBlock.Text = hasCurrentGroup ? _currentGroupParent.Name : GetText("GroupsTitle", "Product groups");
			ContentCountTextBlock.Text = GetGroupsCountText(GetVisibleGroupCount());
			BackButton.Visibility = GetVisibility(hasCurrentGroup);
			SetResultPanel(TileCardsPanel);
			SetProductDetailsVisible(false);
			SetSortEnabled(false);
			PaginationPanel.Visibility = Visibility.Collapsed;
			SetGeneratorsSectionVisible(!hasCurrentGroup);
			SetProductSearchVisible(false);
			UpdateFilterAvailability();
		}

		/// <summary>
		/// The title falls back to the generic standards title when "All groups" is selected, and
		/// Back is shown only for a specific group.
		/// </summary>
		private void ShowStandardsView() {
			_viewMode = CatalogViewMode.Standards;
			var hasSelectedGroup = GetSelectedGroupCode().Length > 0;
			ContentTitleTextBlock.Text = hasSelectedGroup ? GetSelectedGroupName() : StandardsTitleText;
			BackButton.Visibility = GetVisibility(hasSelectedGroup);
			SetResultPanel(StandardCardsPanel);
			SetProductDetailsVisible(false);
			SetSortEnabled(true);
			SetGeneratorsSectionVisible(false);
			HideHistorySection();
			SetProductSearchVisible(false);
			UpdateFilterAvailability();
		}

		/// <summary>
		/// Back is always shown here because the product table is always entered from groups,
		/// standards or history.
		/// </summary>
		private void ShowProductsView() {
			_viewMode = CatalogViewMode.Products;
			ContentTitleTextBlock.Text = _currentStandard == null ? StandardFallbackText : _currentStandard.StandardNumber;
			ContentCountTextBlock.Text = "";
			BackButton.Visibility = Visibility.Visible;
			SetResultPanel(ProductTablePanel);
			SetProductDetailsVisible(true);
			SetSortEnabled(false);
			SetGeneratorsSectionVisible(false);
			HideHistorySection();
			SetProductSearchTexts();
			SetProductSearchVisible(true);
			UpdateFilterAvailability();
		}

		/// <summary>
		/// Only the product table scrolls horizontally; card panels wrap. The outer viewer is reset
		/// to the top for the table so the pinned header and action offsets start from a known
		/// position.
		/// </summary>
		private void SetResultPanel(Panel activePanel) {
			TileCardsPanel.Visibility = Visibility.Collapsed;
			StandardCardsPanel.Visibility = Visibility.Collapsed;
			ProductTablePanel.Visibility = Visibility.Collapsed;
			activePanel.Visibility = Visibility.Visible;
			var isProductTable = ReferenceEquals(activePanel, ProductTablePanel);
			ResultsScrollViewer.HorizontalScrollBarVisibility = isProductTable
				? ScrollBarVisibility.Auto
				: ScrollBarVisibility.Disabled;
			WindowContentScrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			if (isProductTable) {
				WindowContentScrollViewer.ScrollToTop();
			}
			UpdateProductResultsViewportHeight();
			UpdatePinnedProductTableElements();
		}

		/// <summary>
		/// Returns early while the named elements do not exist yet. Outside the product table the
		/// explicit height is cleared so the card panels size to their content.
		/// </summary>
		private void UpdateProductResultsViewportHeight() {
			if (ResultsScrollViewer == null || ProductTablePanel == null) {
				return;
			}
			if (ProductTablePanel.Visibility != Visibility.Visible) {
				ResultsScrollViewer.ClearValue(HeightProperty);
				return;
			}
			var viewportHeight = GetWindowContentViewportHeight();
			ResultsScrollViewer.Height = Math.Max(
				MinimumProductResultsViewportHeight,
				viewportHeight - ProductResultsViewportReservedHeight);
		}

		/// <summary>
		/// When the outer viewer has no usable viewport yet, the window height minus 30 is used:
		/// 700 gives 670, and a height under 30 gives 0.
		/// </summary>
		private double GetWindowContentViewportHeight() {
			var scrollViewerHeight = WindowContentScrollViewer.ViewportHeight;
			if (scrollViewerHeight > 0 && !double.IsInfinity(scrollViewerHeight)) {
				return scrollViewerHeight;
			}
			var windowHeight = ActualHeight > 0 ? ActualHeight : Height;
			return Math.Max(0, windowHeight - 30);
		}

		private void SetProductDetailsVisible(bool isVisible) {
			ProductStandardSummaryBorder.Visibility = GetVisibility(isVisible);
		}

		/// <summary>
		/// Switches which button Enter activates so it matches the visible search field.
		/// </summary>
		private void SetProductSearchVisible(bool isVisible) {
			ProductSearchPanel.Visibility = GetVisibility(isVisible);
			ProductSearchButton.IsDefault = isVisible;
			SearchButton.IsDefault = !isVisible;
		}

		private void SetSortEnabled(bool isEnabled) {
			SortLabel.IsEnabled = isEnabled;
			SortComboBox.IsEnabled = isEnabled;
		}

		private string GetSelectedGroupName() {
			var group = GetSelectedGroup();
			return group == null ? StandardsTitleText : group.Name;
		}

		private string GetStandardsTitle() {
			return GetSelectedGroupCode().Length == 0 ? StandardsTitleText : GetSelectedGroupName();
		}

		/// <summary>
		/// In the group view Back moves up one level, for example from the children of B under A to
		/// the children of A. From standards it returns to the tiles of the level the search
		/// started from, with that group reselected.
		/// </summary>
		private async Task NavigateBackToGroupsAsync() {
			var groupsLevel = IsGroupsView && _currentGroupParent != null
				? _currentGroupParent.Parent
				: _currentGroupParent;
			_currentGroupParent = groupsLevel;
			ClearSearchControls();
			if (groupsLevel != null) {
				SelectGroup(groupsLevel);
			}
			await RenderGroupCardsAsync();
		}

		/// <summary>
		/// Pending images are cancelled before the panels are cleared so late images never target
		/// removed elements.
		/// </summary>
		private void PrepareCards() {
			CancelAndDispose(ref _imageRequest);
			ClearCards();
			ResultsScrollViewer.ScrollToHome();
		}

		/// <summary>
		/// All three panels are emptied regardless of which is visible, so a stale panel cannot
		/// reappear when the view changes.
		/// </summary>
		private void ClearCards() {
			TileCardsPanel.Children.Clear();
			StandardCardsPanel.Children.Clear();
			ProductRowsPanel.Children.Clear();
			ClearSelectedProductRow();
		}

		private static void AddEmptyState(Panel panel, string message) {
			panel.Children.Add(new TextBlock {
				Margin = new Thickness(6, 8, 6, 8),
				Foreground = GetBrush("#667085"),
				Text = message
			});
		}

		private static Image CreateCardImage() {
			return new Image {
				Stretch = Stretch.Uniform
			};
		}

		private static Border CreateImageBorder(Image image) {
			return new Border {
				Background = Brushes.White,
				BorderBrush = GetBrush("#D8DEE4"),
				BorderThickness = new Thickness(1),
				Child = image
			};
		}

		/// <summary>
		/// Full name and description are joined on two lines when both exist; either one alone is
		/// used as is, and a null standard gives an empty string.
		/// </summary>
		private static string GetStandardDescription(StandardProductStandard standard) {
			if (standard == null) {
				return "";
			}
			if (string.IsNullOrWhiteSpace(standard.Description)) {
				return standard.FullName ?? "";
			}
			if (string.IsNullOrWhiteSpace(standard.FullName)) {
				return standard.Description;
			}
			return standard.FullName + Environment.NewLine + standard.Description;
		}

		/// <summary>
		/// Paid standards carry a lock or unlock glyph after the number; free ones show the number
		/// alone.
		/// </summary>
		private static string GetStandardTitle(StandardProductStandard standard) {
			if (standard == null) {
				return StandardFallbackText;
			}
			if (!standard.PaidAccess) {
				return standard.StandardNumber;
			}
			return standard.StandardNumber + (standard.IsLocked ? "  🔒" : "  🔓");
		}

		private static string GetStandardMeta(StandardProductStandard standard) {
			var group = standard.Group == null ? "" : standard.Group.Name;
			return string.Format(
				GetText("StandardMetaFormat", "{0} · {1} products"),
				group,
				standard.ProductsCount);
		}

		private static SolidColorBrush GetBrush(string color) {
			return new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
		}

		/// <summary>
		/// Returns early before the filter panel exists. Inputs are rebuilt when the active group
		/// changed, and are hidden unless that group defines filters; while busy they stay visible
		/// but disabled.
		/// </summary>
		private void UpdateFilterAvailability() {
			if (GeometryPanel == null) {
				return;
			}
			var activeGroup = GetActiveFilterGroup();
			EnsureFilterControls(activeGroup);
			var hasFilters = activeGroup != null && activeGroup.Filters != null && activeGroup.Filters.Count > 0;
			GeometryPanel.Visibility = GetVisibility(hasFilters);
			FilterModeComboBox.IsEnabled = hasFilters && !_isBusy;
			ExactFiltersPanel.IsEnabled = hasFilters && !_isBusy;
			RangeFiltersPanel.IsEnabled = hasFilters && !_isBusy;
		}

		/// <summary>
		/// In the product table the filters come from the standard's own group, which the products
		/// response may have updated; elsewhere from the combo selection.
		/// </summary>
		private StandardProductGroup GetActiveFilterGroup() {
			return IsProductsView && _currentStandard != null ? _currentStandard.Group : GetSelectedGroup();
		}

		/// <summary>
		/// A changed signature discards the old inputs and their typed values before building new
		/// ones; null filters are skipped.
		/// </summary>
		private void EnsureFilterControls(StandardProductGroup group) {
			var signature = GetFilterSignature(group);
			if (_renderedFilterSignature == signature) {
				return;
			}
			_renderedFilterSignature = signature;
			ClearFilterControls();
			if (group == null || group.Filters == null) {
				return;
			}
			foreach (var filter in group.Filters) {
				if (filter != null) {
					_filterInputs.Add(CreateFilterControls(filter));
				}
			}
		}

		/// <summary>
		/// Joins the group code with each filter's key, type, range flag, label, unit and hint.
		/// Group "G" with one filter gives "G|key:type:1:label:unit:hint", so a change to any of
		/// these rebuilds the inputs.
		/// </summary>
		private static string GetFilterSignature(StandardProductGroup group) {
			if (group == null) {
				return "";
			}
			var signature = new StringBuilder(group.Code ?? "");
			foreach (var filter in group.Filters ?? new List<StandardProductFilter>()) {
				if (filter == null) {
					continue;
				}
				signature.Append('|');
				signature.Append(filter.Key);
				signature.Append(':');
				signature.Append(filter.Type);
				signature.Append(':');
				signature.Append(filter.SupportsRange ? "1" : "0");
				signature.Append(':');
				signature.Append(filter.Label);
				signature.Append(':');
				signature.Append(filter.Unit);
				signature.Append(':');
				signature.Append(filter.Hint);
			}
			return signature.ToString();
		}

		/// <summary>
		/// Every filter gets an exact-mode input; range mode gets a min/max pair only for
		/// range-capable numeric filters and a single input otherwise.
		/// </summary>
		private FilterInputControls CreateFilterControls(StandardProductFilter filter) {
			var controls = new FilterInputControls {
				Filter = filter,
				ExactTextBox = AddSingleFilter(ExactFiltersPanel, filter, ExactFilterWidth, "")
			};
			if (IsRangeFilter(filter)) {
				AddRangeFilter(filter, controls);
			}
			else {
				controls.RangeExactTextBox = AddSingleFilter(RangeFiltersPanel, filter, ExactFilterWidth, "Range");
			}
			return controls;
		}

		/// <summary>
		/// The suffix keeps the Tag of the exact and range-mode inputs of one filter distinct, for
		/// example key plus "Range".
		/// </summary>
		private TextBox AddSingleFilter(Panel parent, StandardProductFilter filter, double width, string nameSuffix) {
			var textBox = CreateFilterTextBox(filter.Key + nameSuffix);
			var content = CreateFilterContent(GetFilterLabel(filter), filter.Hint);
			content.Children.Add(textBox);
			parent.Children.Add(CreateFilterCard(content, width));
			return textBox;
		}

		private void AddRangeFilter(StandardProductFilter filter, FilterInputControls controls) {
			var content = CreateFilterContent(
				string.Format(GetText("FilterRangeLabelFormat", "{0} (min / max)"), GetFilterLabel(filter)),
				filter.Hint);
			var rangeInputs = CreateRangeInputs();
			// The max box sits in the second grid column with a small left margin to separate it
			// from the min box.
			controls.MinimumTextBox = CreateFilterTextBox(filter.Key + "Minimum");
			controls.MaximumTextBox = CreateFilterTextBox(filter.Key + "Maximum");
			controls.MaximumTextBox.Margin = new Thickness(4, 0, 0, 0);
			controls.MinimumTextBox.ToolTip = string.Format(GetText("FilterMinimumToolTipFormat", "{0} minimum"), filter.Label);
			controls.MaximumTextBox.ToolTip = string.Format(GetText("FilterMaximumToolTipFormat", "{0} maximum"), filter.Label);
			Grid.SetColumn(controls.MaximumTextBox, 1);
			rangeInputs.Children.Add(controls.MinimumTextBox);
			rangeInputs.Children.Add(controls.MaximumTextBox);
			content.Children.Add(rangeInputs);
			RangeFiltersPanel.Children.Add(CreateFilterCard(content, RangeFilterWidth));
		}

		private static Border CreateFilterCard(StackPanel content, double width) {
			return new Border {
				Width = width,
				Margin = new Thickness(0, 0, 4, 4),
				Padding = new Thickness(5),
				Background = Brushes.White,
				BorderBrush = GetBrush("#D8DEE4"),
				BorderThickness = new Thickness(1),
				CornerRadius = new CornerRadius(3),
				Child = content
			};
		}

		private static StackPanel CreateFilterContent(string label, string hint) {
			var content = new StackPanel();
			var labelBlock = new TextBlock {
				Margin = new Thickness(0, 0, 0, 2),
				Foreground = GetBrush("#667085"),
				Text = label,
				TextTrimming = TextTrimming.CharacterEllipsis,
				ToolTip = label
			};
			SetNameHint(labelBlock, label, hint);
			content.Children.Add(labelBlock);
			return content;
		}

		/// <summary>
		/// The identifier goes into Tag, not Name, so repeated keys cannot clash with WPF name
		/// rules.
		/// </summary>
		private static TextBox CreateFilterTextBox(string name) {
			return new TextBox {
				Height = 30,
				Tag = name + "FilterTextBox"
			};
		}

		private static Grid CreateRangeInputs() {
			return new Grid {
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				}
			};
		}

		/// <summary>
		/// Adds the unit after the label when one is set, for example label and unit joined by the
		/// localized format.
		/// </summary>
		private static string GetFilterLabel(StandardProductFilter filter) {
			if (filter == null) {
				return GetText("FilterFallbackLabel", "Filter");
			}
			return string.IsNullOrWhiteSpace(filter.Unit)
				? filter.Label
				: string.Format(GetText("FilterLabelWithUnitFormat", "{0}, {1}"), filter.Label, filter.Unit);
		}

		private void ClearFilterControls() {
			_filterInputs.Clear();
			ExactFiltersPanel.Children.Clear();
			RangeFiltersPanel.Children.Clear();
		}

		/// <summary>
		/// Sort index 1 sends "name_desc"; any other index sends "name_asc". The page comes from
		/// _standardPage, so callers set it first.
		/// </summary>
		private bool TryBuildStandardsQuery(out StandardProductQuery query) {
			query = null;
			if (!ValidateStandardSearchText()) {
				return false;
			}
			StandardProductQuery geometryQuery;
			if (!TryBuildGeometryQuery(out geometryQuery)) {
				return false;
			}
			geometryQuery.GroupCode = GetSelectedGroupCode();
			geometryQuery.QueryText = SearchTextBox.Text.Trim();
			geometryQuery.Sort = SortComboBox.SelectedIndex == 1 ? "name_desc" : "name_asc";
			geometryQuery.FreeOnly = FreeOnlyCheckBox.IsChecked == true;
			geometryQuery.Page = _standardPage;
			geometryQuery.PerPage = StandardsPerPage;
			query = geometryQuery;
			return true;
		}

		/// <summary>
		/// Product pages are a fixed 25 rows; the group and sort controls do not apply to products.
		/// </summary>
		private bool TryBuildProductsQuery(out StandardProductQuery query) {
			query = null;
			if (!ValidateSearchText(ProductSearchTextBox, GetText("SearchFieldProduct", "Product search"))) {
				return false;
			}
			StandardProductQuery geometryQuery;
			if (!TryBuildGeometryQuery(out geometryQuery)) {
				return false;
			}
			geometryQuery.QueryText = ProductSearchTextBox.Text.Trim();
			geometryQuery.Page = _productPage;
			geometryQuery.PerPage = 25;
			query = geometryQuery;
			return true;
		}

		private bool ValidateStandardSearchText() {
			return ValidateSearchText(SearchTextBox, GetText("SearchFieldStandard", "Standard search"));
		}

		/// <summary>
		/// Only the trimmed length counts, so "  ab  " is rejected and whitespace-only text passes
		/// as empty.
		/// </summary>
		private bool ValidateSearchText(TextBox searchTextBox, string fieldName) {
			var queryText = searchTextBox.Text.Trim();
			if (queryText.Length == 0 || queryText.Length >= MinimumSearchTextLength) {
				return true;
			}
			ShowValidationError(
				searchTextBox,
				string.Format(GetText("SearchTooShortFormat", "{0} must be empty or at least 3 characters."), fieldName));
			return false;
		}

		/// <summary>
		/// Range mode is chosen by combo index 1. Inputs are first brought in line with the active
		/// group so the values read belong to its filters; with no filters the query carries only
		/// the mode.
		/// </summary>
		private bool TryBuildGeometryQuery(out StandardProductQuery query) {
			query = new StandardProductQuery {
				FilterMode = FilterModeComboBox.SelectedIndex == 1 ? "range" : "exact"
			};
			EnsureFilterControls(GetActiveFilterGroup());
			if (_filterInputs.Count == 0) {
				return true;
			}
			if (query.FilterMode == "range") {
				return TrySetRangeFilters(query);
			}
			return TrySetExactFilters(query);
		}

		/// <summary>
		/// Stops at the first invalid value, which has already shown its validation message.
		/// </summary>
		private bool TrySetExactFilters(StandardProductQuery query) {
			foreach (var controls in _filterInputs) {
				string value;
				if (!TryReadFilterValue(controls.Filter, controls.ExactTextBox, out value)) {
					return false;
				}
				AddFilterValue(query, controls.Filter.Key, value);
			}
			return true;
		}

		/// <summary>
		/// Range-capable filters send min/max pairs; other filters send their single range-mode
		/// value.
		/// </summary>
		private bool TrySetRangeFilters(StandardProductQuery query) {
			foreach (var controls in _filterInputs) {
				if (IsRangeFilter(controls.Filter)) {
					if (TrySetRangeFilter(query, controls)) {
						continue;
					}
					return false;
				}
				string value;
				if (!TryReadFilterValue(controls.Filter, controls.RangeExactTextBox, out value)) {
					return false;
				}
				AddFilterValue(query, controls.Filter.Key, value);
			}
			return true;
		}

		/// <summary>
		/// Both bounds are read and validated before anything is added, then sent as key plus
		/// "_min" and "_max", so 5 and 10 for "d" become "d_min"=5 and "d_max"=10.
		/// </summary>
		private bool TrySetRangeFilter(StandardProductQuery query, FilterInputControls controls) {
			if (!TryReadFilterValue(controls.Filter, controls.MinimumTextBox, out var minValue) ||
				!TryReadFilterValue(controls.Filter, controls.MaximumTextBox, out var maxValue)) {
				return false;
			}
			if (!ValidateFilterRange(controls, minValue, maxValue)) {
				return false;
			}
			AddFilterValue(query, controls.Filter.Key + "_min", minValue);
			AddFilterValue(query, controls.Filter.Key + "_max", maxValue);
			return true;
		}

		/// <summary>
		/// Non-numeric filters pass their text unchanged and empty text passes for any filter.
		/// Numbers accept a comma as decimal separator, must be non-negative and are sent in
		/// invariant form: "2,50" becomes "2.50".
		/// </summary>
		private bool TryReadFilterValue(StandardProductFilter filter, TextBox textBox, out string value) {
			value = textBox == null ? "" : textBox.Text.Trim();
			if (value.Length == 0 || !IsNumberFilter(filter)) {
				return true;
			}
			decimal number;
			if (decimal.TryParse(value.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out number) && number >= 0) {
				value = number.ToString(CultureInfo.InvariantCulture);
				return true;
			}
			ShowValidationError(textBox, string.Format(GetText("FilterNonNegativeFormat", "{0} must be a non-negative number."), filter.Label));
			return false;
		}

		/// <summary>
		/// Both strings were already normalised by TryReadFilterValue, so invariant parsing
		/// succeeds; an empty side leaves the range open on that end.
		/// </summary>
		private bool ValidateFilterRange(FilterInputControls controls, string minimum, string maximum) {
			if (minimum.Length == 0 || maximum.Length == 0) {
				return true;
			}
			var minimumValue = decimal.Parse(minimum, CultureInfo.InvariantCulture);
			var maximumValue = decimal.Parse(maximum, CultureInfo.InvariantCulture);
			if (minimumValue <= maximumValue) {
				return true;
			}
			ShowValidationError(controls.MaximumTextBox, string.Format(GetText("FilterRangeOrderFormat", "{0} minimum cannot exceed maximum."), controls.Filter.Label));
			return false;
		}

		/// <summary>
		/// Empty values are dropped so blank inputs do not filter; a repeated key overwrites the
		/// earlier value.
		/// </summary>
		private static void AddFilterValue(StandardProductQuery query, string key, string value) {
			if (!string.IsNullOrWhiteSpace(key) && value.Length > 0) {
				query.FilterValues[key] = value;
			}
		}

		private static bool IsRangeFilter(StandardProductFilter filter) {
			return filter != null && filter.SupportsRange && IsNumberFilter(filter);
		}

		/// <summary>
		/// Only filters whose type is "number", in any letter case, are validated as numbers or can
		/// be ranges.
		/// </summary>
		private static bool IsNumberFilter(StandardProductFilter filter) {
			return filter != null && string.Equals(filter.Type, "number", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns early while the panels do not exist yet, because the combo can raise
		/// SelectionChanged during initialisation.
		/// </summary>
		private void UpdateFilterModePanels() {
			if (ExactFiltersPanel == null || RangeFiltersPanel == null) {
				return;
			}
			var isRange = FilterModeComboBox.SelectedIndex == 1;
			ExactFiltersPanel.Visibility = GetVisibility(!isRange);
			RangeFiltersPanel.Visibility = GetVisibility(isRange);
		}

		/// <summary>
		/// Clears values only; the inputs themselves stay in place.
		/// </summary>
		private void ClearGeometryControls() {
			foreach (var controls in _filterInputs) {
				ClearTextBox(controls.ExactTextBox);
				ClearTextBox(controls.RangeExactTextBox);
				ClearTextBox(controls.MinimumTextBox);
				ClearTextBox(controls.MaximumTextBox);
			}
		}

		private static void ClearTextBox(TextBox textBox) {
			if (textBox != null) {
				textBox.Clear();
			}
		}

		/// <summary>
		/// Non-empty filters and columns from the response are written into the standard's group,
		/// so the filter panel and later summaries use them. Empty lists from the server keep what
		/// the group already had.
		/// </summary>
		private void SetProductMetadata(StandardProductProductsResult result) {
			var group = _currentStandard == null ? null : _currentStandard.Group;
			if (group != null && result.Filters != null && result.Filters.Count > 0) {
				group.Filters = result.Filters;
			}
			if (group != null && result.Columns != null && result.Columns.Count > 0) {
				group.Columns = result.Columns;
			}
			_currentProductColumns.Clear();
			var columns = result.Columns;
			if (columns == null || columns.Count == 0) {
				columns = group == null ? null : group.Columns;
			}
			if (columns != null) {
				_currentProductColumns.AddRange(columns);
			}
			BuildProductColumnsHeader();
		}

		/// <summary>
		/// With no columns a single "Parameters" header stands in; the last header cell belongs to
		/// the pinned action column and has no text.
		/// </summary>
		private void BuildProductColumnsHeader() {
			ProductColumnsHeaderGrid.Children.Clear();
			ConfigureProductGrid(ProductColumnsHeaderGrid);
			ProductColumnsHeaderGrid.RenderTransform = _productHeaderTransform;
			Panel.SetZIndex(ProductColumnsHeaderGrid, 2);
			if (_currentProductColumns.Count == 0) {
				AddProductHeader(GetText("ParametersHeader", "Parameters"), null, 0);
			}
			else {
				for (var index = 0; index < _currentProductColumns.Count; index++) {
					var column = _currentProductColumns[index];
					AddProductHeader(GetColumnHeaderText(column), column, index);
				}
			}
			AddProductHeader("", null, GetProductParameterColumnCount());
			UpdatePinnedProductTableElements();
		}

		/// <summary>
		/// Parameter headers are rotated so long labels fit narrow columns; their 140 width becomes
		/// the header height after the layout transform. The action header is not rotated and is
		/// pinned like the action cells.
		/// </summary>
		private void AddProductHeader(string text, StandardProductColumn column, int columnIndex) {
			var label = CreateProductHeaderLabel(text);
			SetNameHint(label, text, column == null ? null : column.Hint);
			var isPinnedActions = columnIndex == GetProductParameterColumnCount();
			if (!isPinnedActions) {
				label.Width = ProductHeaderTextWidth;
				label.LayoutTransform = new RotateTransform(-90);
			}
			var background = GetBrush("#EFF6FF");
			var border = CreateTableCell(label, background);
			if (isPinnedActions) {
				ConfigurePinnedActionCell(border, background);
			}
			Grid.SetColumn(border, columnIndex);
			ProductColumnsHeaderGrid.Children.Add(border);
		}

		private static TextBlock CreateProductHeaderLabel(string text) {
			return new TextBlock {
				Margin = new Thickness(4),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				FontWeight = FontWeights.SemiBold,
				Foreground = GetBrush("#172033"),
				Text = text ?? "",
				TextAlignment = TextAlignment.Center,
				TextWrapping = TextWrapping.Wrap,
				ToolTip = text ?? ""
			};
		}

		private void ResultsScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {
			UpdatePinnedProductTableElements();
		}

		/// <summary>
		/// The header moves down by the vertical offset so it stays on top. The action column moves
		/// by horizontal offset + viewport width - table width: a 438 table in a 300 viewport gives
		/// -138, and at the right end with offset 138 gives 0.
		/// </summary>
		private void UpdatePinnedProductTableElements() {
			var isProductTableVisible = ProductTablePanel.Visibility == Visibility.Visible;
			_productHeaderTransform.Y = isProductTableVisible ? ResultsScrollViewer.VerticalOffset : 0;
			_productActionTransform.X = isProductTableVisible && ResultsScrollViewer.ViewportWidth > 0
				? ResultsScrollViewer.HorizontalOffset + ResultsScrollViewer.ViewportWidth - GetProductTableWidth()
				: 0;
		}

		/// <summary>
		/// At least one parameter column is always counted.
		/// </summary>
		private double GetProductTableWidth() {
			return (GetProductParameterColumnCount() * ProductColumnWidth) + ProductActionColumnWidth;
		}

		/// <summary>
		/// Header and row grids are built by the same method with the same per-index size groups,
		/// so their columns have identical widths.
		/// </summary>
		private void ConfigureProductGrid(Grid grid) {
			grid.ColumnDefinitions.Clear();
			var parameterColumnCount = GetProductParameterColumnCount();
			for (var index = 0; index < parameterColumnCount; index++) {
				grid.ColumnDefinitions.Add(new ColumnDefinition {
					Width = new GridLength(ProductColumnWidth),
					SharedSizeGroup = "ProductColumn" + index
				});
			}
			grid.ColumnDefinitions.Add(new ColumnDefinition {
				Width = new GridLength(ProductActionColumnWidth),
				SharedSizeGroup = "ProductAction"
			});
		}

		/// <summary>
		/// Unit and label are joined with a comma; a missing label leaves only the unit.
		/// </summary>
		private static string GetColumnHeaderText(StandardProductColumn column) {
			if (column == null) {
				return "";
			}
			var label = column.Label ?? "";
			if (string.IsNullOrWhiteSpace(column.Unit)) {
				return label;
			}
			return label.Length == 0 ? column.Unit : label + ", " + column.Unit;
		}

		/// <summary>
		/// The saved view mode is read per catalog type and applied without saving it back.
		/// </summary>
		private void InitializeProductStandardSummaryView() {
			var viewMode = DesktopWindowLayoutService.GetStandardProductsSummaryView(_isSolidWorksCatalog);
			SetProductStandardSummaryView(viewMode, false);
		}

		private void FullSummaryViewButton_Click(object sender, RoutedEventArgs e) {
			SetProductStandardSummaryView(StandardProductsSummaryViewMode.Full, true);
		}

		private void PartialSummaryViewButton_Click(object sender, RoutedEventArgs e) {
			SetProductStandardSummaryView(StandardProductsSummaryViewMode.Partial, true);
		}

		private void HiddenSummaryViewButton_Click(object sender, RoutedEventArgs e) {
			SetProductStandardSummaryView(StandardProductsSummaryViewMode.Hidden, true);
		}

		/// <summary>
		/// Saving is skipped for the initial restore; a failed save only reports in the status
		/// line.
		/// </summary>
		private void SetProductStandardSummaryView(StandardProductsSummaryViewMode viewMode, bool saveView) {
			_productStandardSummaryView = viewMode;
			UpdateProductStandardSummaryLayout();
			if (!saveView) {
				return;
			}
			if (DesktopWindowLayoutService.SaveStandardProductsSummaryView(_isSolidWorksCatalog, viewMode)) {
				return;
			}
			StatusTextBlock.Text = GetText("SummaryViewSaveFailed", "Could not save the summary view.");
		}

		/// <summary>
		/// Partial view fixes the content height to the image height and clips the rest; full view
		/// sets NaN so the height follows the content; hidden collapses it.
		/// </summary>
		private void UpdateProductStandardSummaryLayout() {
			var isPartial = _productStandardSummaryView == StandardProductsSummaryViewMode.Partial;
			var isHidden = _productStandardSummaryView == StandardProductsSummaryViewMode.Hidden;
			ProductStandardSummaryContentGrid.Visibility = GetVisibility(!isHidden);
			ProductStandardSummaryContentGrid.Height = isPartial ? _productStandardSummaryImageHeight : double.NaN;
			ProductStandardSummaryContentGrid.ClipToBounds = isPartial;
			SetProductStandardSummaryTextLayout(isPartial);
			SetSummaryViewButtonState(FullSummaryViewButton, _productStandardSummaryView == StandardProductsSummaryViewMode.Full);
			SetSummaryViewButtonState(PartialSummaryViewButton, isPartial);
			SetSummaryViewButtonState(HiddenSummaryViewButton, isHidden);
		}

		private void SetProductStandardSummaryTextLayout(bool isPartial) {
			var wrapping = isPartial ? TextWrapping.NoWrap : TextWrapping.Wrap;
			var trimming = isPartial ? TextTrimming.CharacterEllipsis : TextTrimming.None;
			ProductStandardTitleTextBlock.TextWrapping = wrapping;
			ProductStandardTitleTextBlock.TextTrimming = trimming;
			ProductStandardAccessTextBlock.TextWrapping = wrapping;
			ProductStandardAccessTextBlock.TextTrimming = trimming;
			ProductStandardDescriptionTextBlock.TextTrimming = trimming;
		}

		private static void SetSummaryViewButtonState(Button button, bool isSelected) {
			button.Background = GetBrush(isSelected ? "#DBEAFE" : "#FFFFFF");
			button.BorderBrush = GetBrush(isSelected ? "#2563EB" : "#CBD5E1");
			button.Foreground = GetBrush(isSelected ? "#1D4ED8" : "#172033");
		}

		private void UpdateProductStandardSummaryImageHeight(BitmapSource source) {
			_productStandardSummaryImageHeight = GetProductStandardSummaryImageHeight(source);
			if (_productStandardSummaryView == StandardProductsSummaryViewMode.Partial) {
				UpdateProductStandardSummaryLayout();
			}
		}

		/// <summary>
		/// Images without pixel size get the default height; an unrendered border uses the default
		/// width in the ratio.
		/// </summary>
		private double GetProductStandardSummaryImageHeight(BitmapSource source) {
			if (source == null || source.PixelWidth <= 0 || source.PixelHeight <= 0) {
				return DefaultProductSummaryImageHeight;
			}
			var renderedWidth = ProductStandardImageBorder.ActualWidth;
			if (renderedWidth <= 0) {
				renderedWidth = DefaultProductSummaryImageWidth;
			}
			var imageHeight = renderedWidth * source.PixelHeight / source.PixelWidth;
			return Math.Max(MinimumProductSummaryImageHeight, Math.Min(MaximumProductSummaryImageHeight, imageHeight));
		}

		/// <summary>
		/// The summary is reset before its image loads, and rows register their variant images
		/// while being built, so those loads start only after all rows exist. The footnote goes
		/// after the rows.
		/// </summary>
		private List<Task> PopulateProductRows(List<StandardProductItem> products) {
			PrepareCards();
			var cancellationToken = BeginImageBatch();
			var imageTasks = new List<Task>();
			SetProductStandardSummary();
			var standardImageUrl = _currentStandard == null ? "" : _currentStandard.ImageUrl;
			imageTasks.Add(LoadImageAsync(ProductStandardImage, standardImageUrl, cancellationToken));
			_variantImageTargets.Clear();
			_buildModelButtons.Clear();
			foreach (var product in products ?? new List<StandardProductItem>()) {
				if (product != null) {
					ProductRowsPanel.Children.Add(CreateProductRow(product));
				}
			}
			imageTasks.AddRange(LoadVariantImages(cancellationToken));
			if (ProductRowsPanel.Children.Count == 0) {
				AddEmptyState(ProductRowsPanel, GetText("NoProductsFound", "No products found."));
			}
			AddDerivedValuesNote(products);
			return imageTasks;
		}

		/// <summary>
		/// Rows take focus when clicked so Enter can build, but are skipped by Tab.
		/// </summary>
		private Border CreateProductRow(StandardProductItem product) {
			var row = new Border {
				MinHeight = 34,
				Background = Brushes.White,
				BorderBrush = GetBrush("#D8DEE4"),
				BorderThickness = new Thickness(1, 0, 1, 1),
				Focusable = true,
				Tag = product
			};
			KeyboardNavigation.SetIsTabStop(row, false);
			row.MouseLeftButtonUp += ProductRow_MouseLeftButtonUp;
			row.MouseLeftButtonDown += ProductRow_MouseLeftButtonDown;
			row.KeyDown += ProductRow_KeyDown;
			row.Child = CreateProductValuesGrid(product);
			return row;
		}

		/// <summary>
		/// Without columns a row shows only the product name, with a lock glyph when locked.
		/// </summary>
		private Grid CreateProductValuesGrid(StandardProductItem product) {
			var valuesGrid = new Grid();
			ConfigureProductGrid(valuesGrid);
			if (_currentProductColumns.Count == 0) {
				AddProductValue(valuesGrid, CreateProductValueLabel(GetProductRowText(product)), 0);
			}
			else {
				for (var index = 0; index < _currentProductColumns.Count; index++) {
					AddProductValue(valuesGrid, CreateProductValueContent(product, _currentProductColumns[index]), index);
				}
			}
			AddProductAction(valuesGrid, product);
			return valuesGrid;
		}

		private static void AddProductValue(Grid grid, UIElement content, int columnIndex) {
			var border = CreateTableCell(content, Brushes.Transparent);
			Grid.SetColumn(border, columnIndex);
			grid.Children.Add(border);
		}

		private static TextBlock CreateProductValueLabel(string value) {
			return new TextBlock {
				Margin = new Thickness(3),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				FontWeight = FontWeights.SemiBold,
				Foreground = GetBrush("#172033"),
				Text = value,
				TextAlignment = TextAlignment.Center,
				TextWrapping = TextWrapping.Wrap
			};
		}

		/// <summary>
		/// A derived value gets the mark, italics and an explanatory tooltip; "-" is never marked.
		/// Other values may get the parameter's hint instead.
		/// </summary>
		private static TextBlock CreateProductValueLabel(StandardProductItem product, StandardProductColumn column) {
			var value = GetProductValue(product, column);
			if (value != "-" && column != null && product != null && product.IsDerivedParameter(column.Key)) {
				var derivedLabel = CreateProductValueLabel(value + DerivedValueMark);
				derivedLabel.FontStyle = FontStyles.Italic;
				derivedLabel.ToolTip = string.Format(
					GetText("DerivedValueToolTipFormat", "{0} is calculated from the dimensions the standard specifies; the standard does not list this value."),
					column.Label);
				return derivedLabel;
			}
			var exactLabel = CreateProductValueLabel(value);
			SetValueHint(exactLabel, product, column);
			return exactLabel;
		}

		private void AddDerivedValuesNote(List<StandardProductItem> products) {
			if (!HasDerivedValues(products)) {
				return;
			}
			ProductRowsPanel.Children.Add(new TextBlock {
				Margin = new Thickness(6, 8, 6, 8),
				MaxWidth = GetProductTableWidth(),
				HorizontalAlignment = HorizontalAlignment.Left,
				Foreground = GetBrush("#667085"),
				Text = GetText("DerivedValuesNote", "* Calculated value: worked out from the dimensions the standard specifies, not listed in the standard itself."),
				TextWrapping = TextWrapping.Wrap
			});
		}

		/// <summary>
		/// Locked products are ignored because their cells show a lock glyph instead of values.
		/// </summary>
		private static bool HasDerivedValues(List<StandardProductItem> products) {
			if (products == null) {
				return false;
			}
			foreach (var product in products) {
				if (product != null && !product.IsLocked && product.DerivedParameterKeys.Count > 0) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// In replacement mode the replace button takes the place of the build button; only build
		/// buttons are registered, so double-click and Enter on a replace row do nothing.
		/// </summary>
		private void AddProductAction(Grid grid, StandardProductItem product) {
			var actions = new StackPanel {
				Orientation = Orientation.Horizontal
			};
			actions.Children.Add(CreateCopyNameButton(product));
			if (IsReplaceAvailable(product)) {
				actions.Children.Add(CreateReplaceModelButton(product));
			}
			else if (IsModelBuildAvailable(product)) {
				var buildButton = CreateBuildModelButton(product);
				_buildModelButtons[product] = buildButton;
				actions.Children.Add(buildButton);
			}
			var border = CreateTableCell(actions, Brushes.White);
			ConfigurePinnedActionCell(border, Brushes.White);
			Grid.SetColumn(border, GetProductParameterColumnCount());
			grid.Children.Add(border);
		}

		/// <summary>
		/// Pinned cells get an opaque background and a higher Z index so scrolled cells pass
		/// beneath them.
		/// </summary>
		private void ConfigurePinnedActionCell(Border cell, Brush background) {
			cell.Background = background;
			cell.BorderThickness = new Thickness(1, 0, 1, 0);
			cell.RenderTransform = _productActionTransform;
			Panel.SetZIndex(cell, 1);
		}

		private static Border CreateTableCell(UIElement child, Brush background) {
			return new Border {
				Background = background,
				BorderBrush = GetBrush("#D8DEE4"),
				BorderThickness = new Thickness(0, 0, 1, 0),
				Child = child
			};
		}

		/// <summary>
		/// Selection follows the mouse release, so the first click of a double-click already
		/// selects the row.
		/// </summary>
		private void ProductRow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			var row = sender as Border;
			var product = row == null ? null : row.Tag as StandardProductItem;
			if (row == null || product == null) {
				return;
			}
			SelectProductRow(row);
			row.Focus();
			StatusTextBlock.Text = string.Format(GetText("StatusSelectedFormat", "Selected: {0}"), product.Name);
		}

		/// <summary>
		/// Only double-clicks are handled, and the event is marked handled only when a build
		/// started.
		/// </summary>
		private void ProductRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if (e.ClickCount != 2) {
				return;
			}
			e.Handled = TryBuildProductModelFromRow(sender as Border);
		}

		private void ProductRow_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key != Key.Return) {
				return;
			}
			e.Handled = true;
			TryBuildProductModelFromRow(sender as Border);
		}

		/// <summary>
		/// A disabled build button means a build is already running, so the row action is ignored.
		/// </summary>
		private bool TryBuildProductModelFromRow(Border row) {
			var product = row == null ? null : row.Tag as StandardProductItem;
			Button buildButton;
			if (product == null || !_buildModelButtons.TryGetValue(product, out buildButton) ||
				!buildButton.IsEnabled) {
				return false;
			}
			BuildProductModel(buildButton, product);
			return true;
		}

		/// <summary>
		/// A product can be built only if it is unlocked, has parameter values, is supported by the
		/// generation service and its standard is not excluded.
		/// </summary>
		private bool IsModelBuildAvailable(StandardProductItem product) {
			return HasProductDimensions(product) &&
				StandardProductModelGenerationService.IsSupportedProduct(product) &&
				!StandardProductGenerationExclusions.IsExcludedStandard(GetProductStandardNumber(product));
		}

		private static bool HasProductDimensions(StandardProductItem product) {
			return product != null && !product.IsLocked &&
				product.Parameters != null && product.Parameters.Values.Count > 0;
		}

		/// <summary>
		/// Falls back to the current standard when the product has none, and to an empty number
		/// when neither exists.
		/// </summary>
		private string GetProductStandardNumber(StandardProductItem product) {
			var productStandard = product == null ? null : product.Standard;
			if (productStandard == null) {
				productStandard = _currentStandard;
			}
			return productStandard == null ? "" : productStandard.StandardNumber;
		}

		private static string GetProductRowText(StandardProductItem product) {
			if (product == null) {
				return "-";
			}
			return product.IsLocked ? "🔒 " + product.Name : product.Name;
		}

		private int GetProductParameterColumnCount() {
			return Math.Max(1, _currentProductColumns.Count);
		}

		private Button CreateBuildModelButton(StandardProductItem product) {
			return CreateProductActionButton(
				product,
				GetText("BuildModelToolTip", "Build model in SolidWorks"),
				CreateBuildModelButtonContent(),
				BuildModelButton_Click);
		}

		private static Button CreateProductActionButton(StandardProductItem product, string toolTip, FrameworkElement content, RoutedEventHandler handler) {
			var button = new Button {
				Width = 32,
				Height = 28,
				MinWidth = 32,
				Margin = new Thickness(3, 2, 3, 2),
				Padding = new Thickness(4),
				Tag = product,
				ToolTip = toolTip,
				Content = content
			};
			AutomationProperties.SetName(button, toolTip);
			button.Click += handler;
			return button;
		}

		/// <summary>
		/// The arrow text stands in when the icon resource could not be loaded.
		/// </summary>
		private FrameworkElement CreateBuildModelButtonContent() {
			if (_buildModelIcon == null) {
				return new TextBlock {
					Text = "↓",
					TextAlignment = TextAlignment.Center
				};
			}
			return new Image {
				Source = _buildModelIcon,
				Stretch = Stretch.Uniform
			};
		}

		private void BuildModelButton_Click(object sender, RoutedEventArgs e) {
			var button = sender as Button;
			var product = button == null ? null : button.Tag as StandardProductItem;
			if (button == null || product == null) {
				return;
			}
			BuildProductModel(button, product);
		}

		/// <summary>
		/// Generation runs synchronously on the UI thread with the button disabled and the wait
		/// cursor shown; the finally block restores both even if generation throws. Null options
		/// select the service's default overload.
		/// </summary>
		private void BuildProductModel(Button buildButton, StandardProductItem product) {
			StandardProductModelGenerationOptions options;
			if (!TryRequestModelGenerationOptions(product, out options)) {
				return;
			}
			if (!TryResolveExistingModel(product, ref options)) {
				return;
			}
			SetModelGenerationBusy(buildButton, true);
			StandardProductModelGenerationResult result;
			try {
				result = options == null
					? _modelGenerationService.Generate(product)
					: _modelGenerationService.Generate(product, options);
			}
			finally {
				SetModelGenerationBusy(buildButton, false);
			}
			ShowModelGenerationResult(result);
		}

		/// <summary>
		/// Product types are checked in order: radial bearing, retaining ring, plasterboard screw,
		/// profile. Other products need no dialog and return true with null options; cancelling any
		/// dialog returns false.
		/// </summary>
		private bool TryRequestModelGenerationOptions(StandardProductItem product, out StandardProductModelGenerationOptions options) {
			options = null;
			if (StandardProductModelGenerationService.IsRadialBearingProduct(product)) {
				return TryGetBearingGenerationOptions(out options);
			}
			if (StandardProductModelGenerationService.IsRetainingRingProduct(product)) {
				return TryGetRingDesignOptions(product, out options);
			}
			if (StandardProductModelGenerationService.IsPlasterboardScrewProduct(product)) {
				return TryGetThreadDisplayOptions(out options);
			}
			return !StandardProductModelGenerationService.IsProfileProduct(product) ||
				TryGetProfileGenerationOptions(product, out options);
		}

		/// <summary>
		/// The last build target and length are offered again; part parameters are passed only for
		/// rolled steel profiles.
		/// </summary>
		private bool TryGetProfileGenerationOptions(StandardProductItem product, out StandardProductModelGenerationOptions options) {
			options = null;
			var dialog = new ProfileBuildOptionsDialog(
				_profileBuildTarget,
				_profileLength,
				StandardProductModelGenerationService.IsRolledSteelProfileProduct(product)
					? product.Parameters
					: null) {
				Owner = this
			};
			if (dialog.ShowDialog() != true) {
				return false;
			}
			_profileBuildTarget = dialog.SelectedBuildTarget;
			_profileLength = dialog.SelectedLength;
			options = dialog.SelectedOptions;
			return true;
		}

		private bool TryGetBearingGenerationOptions(out StandardProductModelGenerationOptions options) {
			options = null;
			var dialog = new BearingBuildOptionsDialog(_bearingDetailLevels) {
				Owner = this
			};
			if (dialog.ShowDialog() != true) {
				return false;
			}
			_bearingDetailLevels = dialog.SelectedLevels;
			options = StandardProductModelGenerationOptions.CreateNewPart();
			options.BearingDetailLevels = _bearingDetailLevels;
			return true;
		}

		private bool TryGetRingDesignOptions(StandardProductItem product, out StandardProductModelGenerationOptions options) {
			options = null;
			var isBoreRingProduct = StandardProductModelGenerationService.IsBoreRetainingRingProduct(product);
			var dialog = new RetainingRingDesignDialog(_ringDesign, isBoreRingProduct) {
				Owner = this
			};
			if (dialog.ShowDialog() != true) {
				return false;
			}
			_ringDesign = dialog.SelectedDesign;
			options = StandardProductModelGenerationOptions.CreateNewPart();
			options.RingDesign = _ringDesign;
			return true;
		}

		private bool TryGetThreadDisplayOptions(out StandardProductModelGenerationOptions options) {
			options = null;
			var dialog = new ThreadDisplayOptionsDialog(_threadDisplays) {
				Owner = this
			};
			if (dialog.ShowDialog() != true) {
				return false;
			}
			_threadDisplays = dialog.SelectedDisplays;
			options = StandardProductModelGenerationOptions.CreateNewPart();
			options.ThreadDisplays = _threadDisplays;
			return true;
		}

		/// <summary>
		/// The status text is set only when starting; the result message replaces it afterwards.
		/// </summary>
		private void SetModelGenerationBusy(Button button, bool isBusy) {
			button.IsEnabled = !isBusy;
			Mouse.OverrideCursor = isBusy ? Cursors.Wait : null;
			if (isBusy) {
				StatusTextBlock.Text = GetText("StatusBuildingModel", "Building model in SolidWorks...");
			}
		}

		/// <summary>
		/// A null result shows an error dialog, a created model only updates the status, a failure
		/// shows parsed error details, and any other status shows a warning box.
		/// </summary>
		private void ShowModelGenerationResult(StandardProductModelGenerationResult result) {
			if (result == null) {
				ShowErrorDetails("STDPRODUCT-001", GetText("ModelGenerationNoResult", "Model generation returned no result."));
				return;
			}
			if (result.Status == StandardProductModelGenerationStatus.Created) {
				StatusTextBlock.Text = GetCreatedModelMessage(result);
				return;
			}
			var message = GetModelGenerationMessage(result);
			StatusTextBlock.Text = message;
			if (result.Status == StandardProductModelGenerationStatus.Failed) {
				ShowModelGenerationError(result);
				return;
			}
			MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// Profile results distinguish a build on the selected plane, an extruded new part and a
		/// sketch in a new part.
		/// </summary>
		private static string GetCreatedModelMessage(StandardProductModelGenerationResult result) {
			if (!result.IsProfile) {
				return GetText("ModelCreated", "Model created.");
			}
			if (result.BuildTarget == StandardProductBuildTarget.SelectedPlane) {
				return GetText("ProfileCreatedOnPlane", "Profile created on the selected plane.");
			}
			return result.IsExtruded && result.IsNewPart
				? GetText("ProfilePartCreated", "Profile part created.")
				: GetText("ProfileSketchCreated", "Profile sketch created in a new part.");
		}

		private void ShowModelGenerationError(StandardProductModelGenerationResult result) {
			string code;
			string description;
			ParseDiagnosticMessage(result.DiagnosticMessage, out code, out description);
			ShowErrorDetails(code, description);
		}

		/// <summary>
		/// "[X1] text" gives code "X1" and description "text". Without a leading bracket, or with
		/// "[]", the whole message becomes the description and the code is empty; an empty
		/// description falls back to the generic failure text.
		/// </summary>
		private static void ParseDiagnosticMessage(string diagnosticMessage, out string code, out string description) {
			var message = (diagnosticMessage ?? "").Trim();
			var codeEnd = message.StartsWith("[", StringComparison.Ordinal) ? message.IndexOf(']') : -1;
			code = codeEnd > 1 ? message.Substring(1, codeEnd - 1) : "";
			description = codeEnd > 1 ? message.Substring(codeEnd + 1).Trim() : message;
			if (description.Length == 0) {
				description = ModelCreateFailedText;
			}
		}

		/// <summary>
		/// Every status not listed, including failures, gets the generic text followed by the
		/// diagnostic message.
		/// </summary>
		private static string GetModelGenerationMessage(StandardProductModelGenerationResult result) {
			switch (result.Status) {
				case StandardProductModelGenerationStatus.UnsupportedGroup:
					return GetText("ModelUnsupportedGroup", "Model generation is not supported for this product group.");
				case StandardProductModelGenerationStatus.SolidWorksNotRunning:
					return SolidWorksNotRunningText;
				default:
					return ModelCreateFailedText + Environment.NewLine + result.DiagnosticMessage;
			}
		}

		private Button CreateCopyNameButton(StandardProductItem product) {
			return CreateProductActionButton(
				product,
				GetText("CopyNameToolTip", "Copy product name"),
				CreateCopyNameButtonContent(),
				CopyNameButton_Click);
		}

		private static FrameworkElement CreateCopyNameButtonContent() {
			return new System.Windows.Shapes.Path {
				Width = 14,
				Height = 14,
				Stretch = Stretch.Uniform,
				Data = Geometry.Parse(CopyNameIconGeometry),
				Stroke = GetBrush("#172033"),
				StrokeThickness = 1.35,
				StrokeStartLineCap = PenLineCap.Round,
				StrokeEndLineCap = PenLineCap.Round,
				StrokeLineJoin = PenLineJoin.Round
			};
		}

		/// <summary>
		/// The copied text is the suggested model name, not the row's display name; a clipboard
		/// failure goes to the error dialog instead of propagating.
		/// </summary>
		private void CopyNameButton_Click(object sender, RoutedEventArgs e) {
			var button = sender as Button;
			var product = button == null ? null : button.Tag as StandardProductItem;
			if (product == null) {
				return;
			}
			var productName = StandardProductModelGenerationService.GetSuggestedModelName(product);
			try {
				Clipboard.SetText(productName);
				StatusTextBlock.Text = string.Format(GetText("StatusNameCopiedFormat", "Copied: {0}"), productName);
			}
			catch (Exception ex) {
				ShowErrorDetails("STDPRODUCT-002", ex.Message);
			}
		}

		/// <summary>
		/// Shows the product code followed by at most three non-empty values, for example "code | d
		/// 6 mm | l 20 mm | k 4 mm". Locked products show only the code and the access text.
		/// </summary>
		private string GetProductSummary(StandardProductItem product) {
			if (product != null && product.IsLocked) {
				return GetProductCode(product) + " | 🔒 " + PaidAccessRequiredText;
			}
			var summary = new StringBuilder(GetProductCode(product));
			var columns = GetProductColumns(product);
			var shownValues = 0;
			foreach (var column in columns) {
				var value = GetProductValue(product, column);
				if (value == "-") {
					continue;
				}
				AppendProductValue(summary, column, value);
				shownValues++;
				if (shownValues == 3) {
					break;
				}
			}
			return summary.ToString();
		}

		/// <summary>
		/// The column symbol is preferred over its label; the unit is added only when set.
		/// </summary>
		private static void AppendProductValue(StringBuilder summary, StandardProductColumn column, string value) {
			summary.Append(" | ");
			summary.Append(string.IsNullOrWhiteSpace(column.Symbol) ? column.Label : column.Symbol);
			summary.Append(" ");
			summary.Append(value);
			if (!string.IsNullOrWhiteSpace(column.Unit)) {
				summary.Append(" " + column.Unit);
			}
		}

		/// <summary>
		/// Prefers the columns of the product's own group and otherwise uses the table columns.
		/// </summary>
		private List<StandardProductColumn> GetProductColumns(StandardProductItem product) {
			var group = product == null ? null : product.Group;
			return group != null && group.Columns != null && group.Columns.Count > 0
				? group.Columns
				: _currentProductColumns;
		}

		/// <summary>
		/// The image height is reset to the default so partial view does not keep the previous
		/// standard's image height until the new image arrives.
		/// </summary>
		private void SetProductStandardSummary() {
			_productStandardSummaryImageHeight = DefaultProductSummaryImageHeight;
			ProductStandardTitleTextBlock.Text = _currentStandard == null ? StandardFallbackText : GetStandardTitle(_currentStandard);
			ProductStandardDescriptionTextBlock.Text = _currentStandard == null ? "" : GetStandardDescription(_currentStandard);
			ProductStandardAccessTextBlock.Text = GetStandardAccessText();
			ProductStandardImage.Source = null;
			UpdateProductStandardSummaryLayout();
		}

		private string GetStandardAccessText() {
			if (_currentStandard == null || !_currentStandard.PaidAccess) {
				return "";
			}
			return _currentStandard.IsLocked ? PaidAccessRequiredText : PaidAccessGrantedText;
		}

		private static string GetProductCode(StandardProductItem product) {
			return product != null && !string.IsNullOrWhiteSpace(product.ProductCode)
				? product.ProductCode
				: GetText("ProductFallback", "Product");
		}

		/// <summary>
		/// Missing products, parameters or columns and blank values show "-"; locked products show
		/// a lock glyph.
		/// </summary>
		private static string GetProductValue(StandardProductItem product, StandardProductColumn column) {
			if (product == null) {
				return "-";
			}
			if (product.IsLocked) {
				return "🔒";
			}
			var parameters = product.Parameters;
			if (parameters == null || column == null) {
				return "-";
			}
			var value = parameters.GetValue(column.Key);
			return string.IsNullOrWhiteSpace(value) ? "-" : value;
		}

		/// <summary>
		/// Only the previously selected row is reset, so at most one row is highlighted.
		/// </summary>
		private void SelectProductRow(Border row) {
			if (_selectedProductRow != null) {
				_selectedProductRow.Background = Brushes.White;
			}
			_selectedProductRow = row;
			_selectedProductRow.Background = GetBrush("#E8F0FE");
		}

		/// <summary>
		/// Only the reference is dropped; the rows themselves are removed by ClearCards.
		/// </summary>
		private void ClearSelectedProductRow() {
			_selectedProductRow = null;
		}

		private UIElement CreateProductValueContent(StandardProductItem product, StandardProductColumn column) {
			var valueLabel = CreateProductValueLabel(product, column);
			var variants = GetColumnVariants(product, column);
			if (variants.Count == 0) {
				return valueLabel;
			}
			var content = new StackPanel {
				VerticalAlignment = VerticalAlignment.Center
			};
			content.Children.Add(CreateVariantImagesPanel(variants));
			content.Children.Add(valueLabel);
			return content;
		}

		/// <summary>
		/// Keeps only variants with an image whose key matches the column key exactly.
		/// </summary>
		private static List<StandardProductVariant> GetColumnVariants(StandardProductItem product, StandardProductColumn column) {
			var variants = new List<StandardProductVariant>();
			if (product == null || column == null || product.Variants == null) {
				return variants;
			}
			foreach (var variant in product.Variants) {
				if (variant != null && !string.IsNullOrWhiteSpace(variant.ImageUrl) &&
					string.Equals(variant.Key, column.Key, StringComparison.Ordinal)) {
					variants.Add(variant);
				}
			}
			return variants;
		}

		private StackPanel CreateVariantImagesPanel(List<StandardProductVariant> variants) {
			var width = Math.Min(VariantImageMaximumWidth, Math.Floor(VariantImageMaximumWidth / variants.Count));
			var panel = new StackPanel {
				Margin = new Thickness(0, 3, 0, 0),
				HorizontalAlignment = HorizontalAlignment.Center,
				Orientation = Orientation.Horizontal
			};
			foreach (var variant in variants) {
				panel.Children.Add(CreateVariantImage(variant, width));
			}
			return panel;
		}

		/// <summary>
		/// Every image is registered under its URL so LoadVariantImages fills all copies from one
		/// fetch.
		/// </summary>
		private Image CreateVariantImage(StandardProductVariant variant, double width) {
			var image = new Image {
				Width = width,
				Height = width / VariantImageAspectRatio,
				Stretch = Stretch.Uniform
			};
			RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
			AutomationProperties.SetName(image, variant.Value ?? "");
			List<Image> targets;
			if (!_variantImageTargets.TryGetValue(variant.ImageUrl, out targets)) {
				targets = new List<Image>();
				_variantImageTargets[variant.ImageUrl] = targets;
			}
			targets.Add(image);
			return image;
		}

		private List<Task> LoadVariantImages(CancellationToken cancellationToken) {
			var tasks = new List<Task>();
			foreach (var entry in _variantImageTargets) {
				tasks.Add(LoadVariantImageAsync(entry.Key, entry.Value, cancellationToken));
			}
			return tasks;
		}

		/// <summary>
		/// A loaded image is applied to every registered target, each with its own larger preview
		/// tooltip.
		/// </summary>
		private async Task LoadVariantImageAsync(string imageUrl, List<Image> targets, CancellationToken cancellationToken) {
			var source = await _imageLoader.GetImageAsync(imageUrl, cancellationToken);
			if (source == null || cancellationToken.IsCancellationRequested || _isClosed) {
				return;
			}
			foreach (var target in targets) {
				SetVariantImage(target, source);
			}
		}

		private static void SetVariantImage(Image target, BitmapSource source) {
			target.Source = source;
			target.ToolTip = new Image {
				Width = VariantPreviewWidth,
				Height = MaximumProductSummaryImageHeight,
				Source = source,
				Stretch = Stretch.Uniform
			};
		}

		/// <summary>
		/// A hint replaces the plain tooltip with name and hint and marks the label with the dotted
		/// underline and help cursor.
		/// </summary>
		private static void SetNameHint(TextBlock label, string name, string hint) {
			if (!string.IsNullOrWhiteSpace(hint)) {
				SetHintToolTip(label, name + Environment.NewLine + hint);
			}
		}

		private static void SetValueHint(TextBlock label, StandardProductItem product, StandardProductColumn column) {
			var hint = product == null || column == null ? null : product.GetParameterHint(column.Key);
			if (!string.IsNullOrWhiteSpace(hint)) {
				SetHintToolTip(label, hint);
			}
		}

		private static void SetHintToolTip(TextBlock label, string text) {
			label.ToolTip = new TextBlock {
				MaxWidth = HintToolTipMaxWidth,
				Text = text,
				TextWrapping = TextWrapping.Wrap
			};
			label.Cursor = Cursors.Help;
			label.TextDecorations = HintUnderline;
		}

		private static TextDecorationCollection CreateHintUnderline() {
			var pen = new Pen(GetBrush("#667085"), 1) {
				DashStyle = DashStyles.Dot
			};
			var decorations = new TextDecorationCollection {
				new TextDecoration {
					Location = TextDecorationLocation.Underline,
					Pen = pen
				}
			};
			decorations.Freeze();
			return decorations;
		}

		/// <summary>
		/// The spring generator card is created the first time the section is shown and reused
		/// afterwards.
		/// </summary>
		private void SetGeneratorsSectionVisible(bool isVisible) {
			if (isVisible && GeneratorCardsPanel.Children.Count == 0) {
				GeneratorCardsPanel.Children.Add(CreateSpringGeneratorCard());
			}
			GeneratorsSection.Visibility = GetVisibility(isVisible);
		}

		private Button CreateSpringGeneratorCard() {
			var button = CreateTileButton();
			var content = new StackPanel();
			content.Children.Add(new Image {
				Height = 58,
				Margin = new Thickness(4, 3, 4, 0),
				Source = WpfImageSourceService.Create(Properties.Resources.spring_generator),
				Stretch = Stretch.Uniform
			});
			content.Children.Add(CreateTileName(GetText("SpringGeneratorName", "Spring generator")));
			button.Content = content;
			button.Click += SpringGeneratorCard_Click;
			return button;
		}

		private async void SpringGeneratorCard_Click(object sender, RoutedEventArgs e) {
			if (!_isBusy) {
				await ShowGeneratorViewAsync();
			}
		}

		/// <summary>
		/// The catalog is hidden rather than closed, so returning restores its controls; the
		/// generator's default button takes over Enter.
		/// </summary>
		private async Task ShowGeneratorViewAsync() {
			CatalogGrid.Visibility = Visibility.Collapsed;
			GeneratorGrid.Visibility = Visibility.Visible;
			StatusTextBlock.Text = SpringBuilderView.StatusMessage;
			SearchButton.IsDefault = false;
			SpringBuilderView.DefaultButton.IsDefault = true;
			await SpringBuilderView.EnsureMaterialsLoadedAsync();
		}

		private void ShowCatalogView() {
			GeneratorGrid.Visibility = Visibility.Collapsed;
			CatalogGrid.Visibility = Visibility.Visible;
			SpringBuilderView.DefaultButton.IsDefault = false;
			SearchButton.IsDefault = true;
		}

		private async void GeneratorBackButton_Click(object sender, RoutedEventArgs e) {
			await ReturnFromGeneratorAsync();
		}

		/// <summary>
		/// Coming back from the generator always resets the search and shows the root group tiles.
		/// </summary>
		private async Task ReturnFromGeneratorAsync() {
			ShowCatalogView();
			_currentGroupParent = null;
			ClearSearchControls();
			await RenderGroupCardsAsync();
		}

		/// <summary>
		/// Status messages from the generator are shown only while its view is visible.
		/// </summary>
		private void SpringBuilderView_StatusMessageChanged(object sender, EventArgs e) {
			if (GeneratorGrid.Visibility == Visibility.Visible) {
				StatusTextBlock.Text = SpringBuilderView.StatusMessage;
			}
		}

		/// <summary>
		/// Applies only to new-part builds. With a same-named existing model, CreateNew builds
		/// under the alternative base name; OpenExisting opens the existing file and cancels the
		/// build; any other choice also cancels it.
		/// </summary>
		private bool TryResolveExistingModel(StandardProductItem product, ref StandardProductModelGenerationOptions options) {
			if (!IsNewPartBuild(options)) {
				return true;
			}
			var existing = FindExistingModel(StandardProductModelGenerationService.GetSuggestedModelName(product));
			if (existing == null) {
				return true;
			}
			var choice = AskExistingModelChoice(existing);
			if (choice == ExistingStandardProductChoice.CreateNew) {
				options = options ?? StandardProductModelGenerationOptions.CreateNewPart();
				options.FileName = existing.NewBaseName;
				return true;
			}
			if (choice == ExistingStandardProductChoice.OpenExisting) {
				OpenExistingModel(existing);
			}
			return false;
		}

		private static bool IsNewPartBuild(StandardProductModelGenerationOptions options) {
			return options == null || options.BuildTarget == StandardProductBuildTarget.NewPart;
		}

		/// <summary>
		/// Expected lookup errors are traced and treated as no existing model, so the build goes
		/// ahead.
		/// </summary>
		private ExistingStandardProductModel FindExistingModel(string baseName) {
			Mouse.OverrideCursor = Cursors.Wait;
			try {
				return _existingModelService.Find(baseName);
			}
			catch (Exception ex) when (IsExpectedExistingModelError(ex)) {
				Trace.TraceWarning("[STDPRODUCT-003] Existing model search failed: " + ex.Message);
				return null;
			}
			finally {
				Mouse.OverrideCursor = null;
			}
		}

		private ExistingStandardProductChoice AskExistingModelChoice(ExistingStandardProductModel existing) {
			var dialog = new ExistingStandardProductDialog(existing);
			WpfWindowService.ShowDialog(dialog, this);
			return dialog.Choice;
		}

		private void OpenExistingModel(ExistingStandardProductModel existing) {
			try {
				_existingModelService.OpenForInsertion(existing);
				StatusTextBlock.Text = GetText("ExistingModelOpened", "Existing model opened. Place it in the assembly or press Esc.");
			}
			catch (Exception ex) when (IsExpectedExistingModelError(ex)) {
				string code;
				string description;
				ParseDiagnosticMessage(ex.Message, out code, out description);
				ShowErrorDetails(code.Length == 0 ? "STDPRODUCT-004" : code, description);
			}
		}

		/// <summary>
		/// Only these exception types are handled by the existing-model paths; any other type
		/// propagates.
		/// </summary>
		private static bool IsExpectedExistingModelError(Exception exception) {
			return exception is InvalidOperationException || exception is ArgumentException ||
				exception is IOException || exception is UnauthorizedAccessException || exception is COMException;
		}

		private static string PaidAccessRequiredText
		{
			get { return GetText("PaidAccessRequired", "Paid access required"); }
		}

		private static string PaidAccessGrantedText
		{
			get { return GetText("PaidAccessGranted", "Paid standard — access granted"); }
		}

		private static string StandardFallbackText
		{
			get { return GetText("StandardFallback", "Standard"); }
		}

		private static string StandardsTitleText
		{
			get { return GetText("StandardsTitle", "Standards"); }
		}

		private static string SolidWorksNotRunningText
		{
			get { return GetText("SolidWorksNotRunning", "Open SolidWorks and try again."); }
		}

		private static string ModelCreateFailedText
		{
			get { return GetText("ModelCreateFailed", "Could not create the model."); }
		}

		/// <summary>
		/// Resets all static texts; view titles and status lines built during rendering keep their
		/// language until the next render.
		/// </summary>
		public void ApplyLocalization() {
			Title = GetText("WindowTitle", "Standard products");
			UpdateAccountIndicator();
			SetWorkspaceLayoutTexts();
			SetSearchPanelTexts();
			SetFilterPanelTexts();
			SetContentTexts();
			SetHistoryTexts();
			SetGeneratorTexts();
			SetSummaryViewToolTips();
			SetReplacementTexts();
		}

		private void SetHistoryTexts() {
			RecentHistoryTitleTextBlock.Text = GetText("RecentHistoryTitle", "Recently viewed");
			FrequentHistoryTitleTextBlock.Text = GetText("FrequentHistoryTitle", "Frequently viewed");
			var clearText = GetText("ClearHistoryButton", "Clear");
			ClearRecentHistoryButton.Content = clearText;
			ClearFrequentHistoryButton.Content = clearText;
			SetButtonAccessibleText(
				ClearRecentHistoryButton,
				GetText("ClearRecentHistoryToolTip", "Clear recently viewed standards"));
			SetButtonAccessibleText(
				ClearFrequentHistoryButton,
				GetText("ClearFrequentHistoryToolTip", "Reset frequently viewed standards"));
		}

		private void SetSummaryViewToolTips() {
			FullSummaryViewButton.ToolTip = GetText("FullSummaryViewToolTip", "Full view");
			PartialSummaryViewButton.ToolTip = GetText("PartialSummaryViewToolTip", "Partial view");
			HiddenSummaryViewButton.ToolTip = GetText("HiddenSummaryViewToolTip", "Hide summary");
		}

		private void SetWorkspaceLayoutTexts() {
			var menuText = GetText("ArrangeWorkspaceMenuText", "Arrange workspace");
			WorkspaceLayoutMenuItem.ToolTip = menuText;
			ArrangeWorkspaceMenuItem.Header = menuText;
			SaveWorkspaceLayoutMenuItem.Header = GetText("SaveWorkspaceLayoutMenuText", "Save layout");
			ResetWorkspaceLayoutMenuItem.Header = GetText("ResetWorkspaceLayoutMenuText", "Reset layout");
			AutomationProperties.SetName(WorkspaceLayoutMenuItem, GetText("WorkspaceLayoutName", "Workspace layout"));
		}

		private void SetSearchPanelTexts() {
			UpdateSearchPanelToggleButton();
			SearchLabel.Text = GetText("StandardSearchLabel", "Search standards");
			var searchToolTip = GetText("SearchToolTip", "Enter at least 3 characters or leave empty");
			SearchTextBox.ToolTip = searchToolTip;
			ProductSearchTextBox.ToolTip = searchToolTip;
			SetProductSearchTexts();
			GroupLabel.Text = GetText("ProductGroupLabel", "Product group");
			SortLabel.Text = GetText("SortLabel", "Sort");
			SortAscendingItem.Content = GetText("SortAscending", "A–Z");
			SortDescendingItem.Content = GetText("SortDescending", "Z–A");
			FreeOnlyCheckBox.Content = GetText("FreeOnlyLabel", "Free only");
			SearchButton.Content = GetText("SearchButton", "Search");
			ResetButton.ToolTip = GetText("ResetToolTip", "Reset search and filters");
		}

		private void SetProductSearchTexts() {
			var standardNumber = _currentStandard == null || string.IsNullOrWhiteSpace(_currentStandard.StandardNumber)
				? StandardFallbackText
				: _currentStandard.StandardNumber;
			var label = string.Format(GetText("ProductSearchLabelFormat", "Search in {0}"), standardNumber);
			ProductSearchLabel.Text = label;
			SetButtonAccessibleText(ProductSearchButton, label);
		}

		private void SetFilterPanelTexts() {
			GeometryTitleTextBlock.Text = GetText("GeometryTitle", "Geometry");
			FilterModeLabel.Text = GetText("FilterModeLabel", "Mode");
			FilterModeExactItem.Content = GetText("FilterModeExact", "Exact");
			FilterModeRangeItem.Content = GetText("FilterModeRange", "Range");
		}

		private void SetContentTexts() {
			BackButtonText.Text = GetText("BackButton", "Back");
			ProductStandardTitleTextBlock.Text = StandardFallbackText;
			SetProductSummaryViewTexts();
			PreviousPageButton.Content = GetText("PreviousPageButton", "Previous");
			NextPageButton.Content = GetText("NextPageButton", "Next");
			StatusTextBlock.Text = GetText("StatusReady", "Ready.");
		}

		private void SetProductSummaryViewTexts() {
			SetButtonAccessibleText(FullSummaryViewButton, GetText("SummaryFullView", "Full view"));
			SetButtonAccessibleText(PartialSummaryViewButton, GetText("SummaryPartialView", "Partial view"));
			SetButtonAccessibleText(HiddenSummaryViewButton, GetText("SummaryHiddenView", "Hide summary"));
		}

		private static void SetButtonAccessibleText(Button button, string text) {
			button.ToolTip = text;
			AutomationProperties.SetName(button, text);
		}

		private void SetGeneratorTexts() {
			GeneratorsTitleTextBlock.Text = GetText("GeneratorsSectionTitle", "Generators / Calculators");
			GeneratorBackButtonText.Text = GetText("BackButton", "Back");
			GeneratorTitleTextBlock.Text = GetText("SpringGeneratorName", "Spring generator");
		}

		private static string GetText(string key, string fallback) {
			return LocalizationText.StandardProducts(key, fallback);
		}

		private static string GetGroupsLoadedText(int count) {
			return string.Format(GetText("StatusGroupsLoadedFormat", "{0} groups loaded."), count);
		}

		private static string GetStandardsLoadedText(int count) {
			return string.Format(GetText("StatusStandardsLoadedFormat", "{0} standards loaded."), count);
		}

		private static string GetProductsLoadedText(int count) {
			return string.Format(GetText("StatusProductsLoadedFormat", "{0} products loaded."), count);
		}

		private static string GetGroupsCountText(int count) {
			return string.Format(GetText("GroupsCountFormat", "{0} groups"), count);
		}

		/// <summary>
		/// The singular format is used for exactly one result.
		/// </summary>
		private static string GetResultCountText(int total) {
			return string.Format(
				total == 1 ? GetText("ResultCountOneFormat", "{0} result") : GetText("ResultsCountFormat", "{0} results"),
				total);
		}

		private static string GetPageText(int currentPage, int lastPage) {
			return string.Format(GetText("PageFormat", "Page {0} of {1}"), currentPage, lastPage);
		}

		/// <summary>
		/// Product search and filter values are cleared first because the history standard may
		/// differ; Back from it leads to the group tiles.
		/// </summary>
		private async void HistoryCard_Click(object sender, RoutedEventArgs e) {
			if (_isBusy) {
				return;
			}
			var button = sender as Button;
			var entry = button == null ? null : button.Tag as StandardProductHistoryEntry;
			if (entry == null) {
				return;
			}
			ProductSearchTextBox.Clear();
			ClearGeometryControls();
			await OpenStandardAsync(CreateStandardFromHistory(entry), CatalogViewMode.Groups);
		}

		private async void ClearRecentHistoryButton_Click(object sender, RoutedEventArgs e) {
			await ClearHistoryAsync(
				GetText("ClearRecentHistoryConfirmation", "Clear the list of recently viewed standards?"),
				_viewHistory.ClearRecentStandards);
		}

		private async void ClearFrequentHistoryButton_Click(object sender, RoutedEventArgs e) {
			await ClearHistoryAsync(
				GetText("ClearFrequentHistoryConfirmation", "Reset the view counts of frequently viewed standards?"),
				_viewHistory.ClearFrequentStandards);
		}

		/// <summary>
		/// The history section is repopulated even when clearing failed, so it shows what was
		/// actually stored.
		/// </summary>
		private async Task ClearHistoryAsync(string confirmation, Func<bool> clearHistory) {
			if (_isBusy) {
				return;
			}
			if (!IsHistoryClearingConfirmed(confirmation)) {
				return;
			}
			if (!clearHistory()) {
				StatusTextBlock.Text = GetText("HistoryClearFailed", "Could not clear the history.");
			}
			await Task.WhenAll(PopulateHistorySection());
		}

		private bool IsHistoryClearingConfirmed(string confirmation) {
			return MessageBox.Show(
				this,
				confirmation,
				Title,
				MessageBoxButton.YesNo,
				MessageBoxImage.Question) == MessageBoxResult.Yes;
		}

		/// <summary>
		/// The product search text is kept only when the same standard is reopened; the opening is
		/// recorded only after its products loaded.
		/// </summary>
		private async Task OpenStandardAsync(StandardProductStandard standard, CatalogViewMode backView) {
			_productsBackView = backView;
			if (!IsCurrentStandard(standard)) {
				ProductSearchTextBox.Clear();
			}
			if (await LoadStandardProductsAsync(standard, 1)) {
				RecordStandardOpening(standard);
			}
		}

		private bool IsCurrentStandard(StandardProductStandard standard) {
			return _currentStandard != null && _currentStandard.Id == standard.Id;
		}

		/// <summary>
		/// Fields from the standard returned by the server are preferred, and blanks are filled
		/// from the opened one, which may be a history stub with fewer fields. The time is stored
		/// in UTC.
		/// </summary>
		private void RecordStandardOpening(StandardProductStandard openedStandard) {
			var displayedStandard = _currentStandard ?? openedStandard;
			_viewHistory.RecordStandardOpening(new StandardProductHistoryEntry {
				StandardId = openedStandard.Id,
				StandardNumber = GetFilledText(displayedStandard.StandardNumber, openedStandard.StandardNumber),
				FullName = GetFilledText(displayedStandard.FullName, openedStandard.FullName),
				ImageUrl = GetFilledText(displayedStandard.ImageUrl, openedStandard.ImageUrl)
			}, DateTime.UtcNow);
		}

		private static string GetFilledText(string preferred, string fallback) {
			return string.IsNullOrWhiteSpace(preferred) ? fallback : preferred;
		}

		/// <summary>
		/// The stub has no group, so the filter group stays unknown until the products response
		/// supplies the standard.
		/// </summary>
		private static StandardProductStandard CreateStandardFromHistory(StandardProductHistoryEntry entry) {
			return new StandardProductStandard {
				Id = entry.StandardId,
				StandardNumber = entry.StandardNumber,
				FullName = entry.FullName,
				ImageUrl = entry.ImageUrl
			};
		}

		/// <summary>
		/// History appears only at the root group level.
		/// </summary>
		private List<Task> RenderHistorySection() {
			return _currentGroupParent == null
				? PopulateHistorySection()
				: HideHistorySection();
		}

		private List<Task> PopulateHistorySection() {
			var imageToken = BeginHistoryImageBatch();
			var imageTasks = PopulateHistoryCards(RecentHistoryCardsPanel, _viewHistory.GetRecentStandards(), imageToken);
			imageTasks.AddRange(PopulateHistoryCards(FrequentHistoryCardsPanel, _viewHistory.GetFrequentStandards(), imageToken));
			UpdateHistorySectionVisibility();
			return imageTasks;
		}

		private List<Task> HideHistorySection() {
			CancelAndDispose(ref _historyImageRequest);
			HistorySection.Visibility = Visibility.Collapsed;
			return new List<Task>();
		}

		private void UpdateHistorySectionVisibility() {
			var hasRecent = RecentHistoryCardsPanel.Children.Count > 0;
			var hasFrequent = FrequentHistoryCardsPanel.Children.Count > 0;
			RecentHistoryPanel.Visibility = GetVisibility(hasRecent);
			FrequentHistoryPanel.Visibility = GetVisibility(hasFrequent);
			HistorySection.Visibility = GetVisibility(hasRecent || hasFrequent);
		}

		private CancellationToken BeginHistoryImageBatch() {
			CancelAndDispose(ref _historyImageRequest);
			_historyImageRequest = new CancellationTokenSource();
			return _historyImageRequest.Token;
		}

		/// <summary>
		/// History entries are rendered in the order the history service returns them.
		/// </summary>
		private List<Task> PopulateHistoryCards(Panel panel, List<StandardProductHistoryEntry> entries, CancellationToken imageToken) {
			panel.Children.Clear();
			var imageTasks = new List<Task>();
			foreach (var entry in entries) {
				Image image;
				var card = CreateHistoryCard(entry, out image);
				panel.Children.Add(card);
				imageTasks.Add(LoadHistoryCardImageAsync(card, image, entry, imageToken));
			}
			return imageTasks;
		}

		/// <summary>
		/// The rich tooltip with a preview replaces the text tooltip only once the image has
		/// loaded.
		/// </summary>
		private async Task LoadHistoryCardImageAsync(Button card, Image image, StandardProductHistoryEntry entry, CancellationToken imageToken) {
			await LoadImageAsync(image, entry.ImageUrl, imageToken);
			if (image.Source == null) {
				return;
			}
			card.ToolTip = CreateHistoryCardToolTip(entry, image.Source);
		}

		private Button CreateHistoryCard(StandardProductHistoryEntry entry, out Image image) {
			var button = new Button {
				Height = 30,
				Margin = new Thickness(0, 0, 4, 4),
				Padding = new Thickness(4, 0, 8, 0),
				Style = (Style)FindResource("CardButtonStyle"),
				Tag = entry,
				ToolTip = GetHistoryCardToolTipText(entry)
			};
			AutomationProperties.SetName(button, entry.StandardNumber);
			button.Click += HistoryCard_Click;
			image = new Image {
				Width = HistoryCardImageSize,
				Height = HistoryCardImageSize,
				Margin = new Thickness(0, 0, 6, 0),
				Stretch = Stretch.Uniform
			};
			button.Content = CreateHistoryCardContent(entry, image);
			return button;
		}

		private static StackPanel CreateHistoryCardContent(StandardProductHistoryEntry entry, Image image) {
			return new StackPanel {
				Orientation = Orientation.Horizontal,
				VerticalAlignment = VerticalAlignment.Center,
				Children = {
					image,
					new TextBlock {
						MaxWidth = HistoryCardNumberMaxWidth,
						VerticalAlignment = VerticalAlignment.Center,
						FontWeight = FontWeights.SemiBold,
						Foreground = GetBrush("#1D4ED8"),
						Text = entry.StandardNumber,
						TextTrimming = TextTrimming.CharacterEllipsis
					}
				}
			};
		}

		private static StackPanel CreateHistoryCardToolTip(StandardProductHistoryEntry entry, ImageSource preview) {
			return new StackPanel {
				Children = {
					new Image {
						Width = HistoryToolTipWidth,
						MaxHeight = HistoryToolTipWidth,
						Margin = new Thickness(0, 0, 0, 6),
						Source = preview,
						Stretch = Stretch.Uniform
					},
					new TextBlock {
						MaxWidth = HistoryToolTipWidth,
						Text = GetHistoryCardToolTipText(entry),
						TextWrapping = TextWrapping.Wrap
					}
				}
			};
		}

		/// <summary>
		/// The opening count line is omitted when the count is zero or negative.
		/// </summary>
		private static string GetHistoryCardToolTipText(StandardProductHistoryEntry entry) {
			var nameText = string.IsNullOrWhiteSpace(entry.FullName)
				? entry.StandardNumber
				: entry.StandardNumber + Environment.NewLine + entry.FullName;
			if (entry.OpeningCount <= 0) {
				return nameText;
			}
			return nameText + Environment.NewLine + string.Format(
				GetText("HistoryOpeningCountFormat", "Times opened: {0}"),
				entry.OpeningCount);
		}

		private bool IsReplacementMode {
			get { return _replacementTarget != null; }
		}

		/// <summary>
		/// Used before the window loads; StartPendingReplacement serves a window that is already
		/// open.
		/// </summary>
		internal void SetReplacementRequested() {
			_isReplacementRequested = true;
		}

		internal async void StartPendingReplacement() {
			await StartReplacementAsync();
		}

		private async Task StartRequestedReplacementAsync() {
			if (!_isReplacementRequested) {
				return;
			}
			_isReplacementRequested = false;
			await StartReplacementAsync();
		}

		/// <summary>
		/// Returns when no request is pending; a target that is not Ready shows its warning and
		/// leaves replacement mode off.
		/// </summary>
		private async Task StartReplacementAsync() {
			var request = StandardProductReplaceRequest.Take();
			if (request == null) {
				return;
			}
			StandardProductReplacementTarget target;
			var status = _replacementService.TryGetTarget(request, out target);
			if (status != StandardProductReplacementStatus.Ready) {
				ShowReplacementWarning(status);
				return;
			}
			SetReplacementMode(target);
			await OpenReplacementStandardAsync(target);
		}

		/// <summary>
		/// A successful lookup with no standard means the part was not recognised, so a standards
		/// search based on its name is shown instead.
		/// </summary>
		private async Task OpenReplacementStandardAsync(StandardProductReplacementTarget target) {
			var request = BeginDataRequest();
			SetBusy(true, GetText("StatusSearchingStandards", "Searching standards..."));
			var result = await new StandardProductReplacementCatalogService(_apiClient).FindStandardAsync(target, request.Token);
			if (!IsCurrentDataRequest(request)) {
				return;
			}
			if (!result.IsSuccessful) {
				ShowRequestError(result.ErrorCode, result.Message);
				return;
			}
			if (result.Value == null) {
				await ShowUnrecognizedStandardAsync(GetReplacedPartName());
				return;
			}
			_replacementStandardId = result.Value.Id;
			await OpenStandardInGroupAsync(result.Value);
		}

		/// <summary>
		/// Selects the standard's group and loads the group page containing it, so Back from the
		/// products lists its neighbours. Without a loaded group or a found page, Back goes to the
		/// group tiles.
		/// </summary>
		private async Task OpenStandardInGroupAsync(StandardProductStandard standard) {
			ClearSearchControls();
			var group = FindLoadedGroup(standard.Group);
			SelectGroup(group);
			_currentGroupParent = group == null ? null : group.Parent;
			var found = group != null && await SetGroupPageAsync(standard);
			await OpenStandardAsync(standard, found ? CatalogViewMode.Standards : CatalogViewMode.Groups);
		}

		/// <summary>
		/// Starts its own data request and only caches the page, without rendering, for a later
		/// Back.
		/// </summary>
		private async Task<bool> SetGroupPageAsync(StandardProductStandard standard) {
			var request = BeginDataRequest();
			var result = await new StandardProductReplacementCatalogService(_apiClient)
				.FindGroupPageAsync(standard, StandardsPerPage, request.Token);
			if (!IsCurrentDataRequest(request) || result == null || !result.IsSuccessful) {
				return false;
			}
			_currentStandards = NormalizeSearchResult(result.Value);
			_isFeaturedResults = false;
			_standardPage = Math.Max(1, _currentStandards.Pagination.CurrentPage);
			return true;
		}

		/// <summary>
		/// Matched by exact code, since the standard's group object is not the instance held in
		/// _groups.
		/// </summary>
		private StandardProductGroup FindLoadedGroup(StandardProductGroup group) {
			if (group == null || string.IsNullOrWhiteSpace(group.Code)) {
				return null;
			}
			return _groups.FirstOrDefault(loaded => string.Equals(loaded.Code, group.Code, StringComparison.Ordinal));
		}

		/// <summary>
		/// The search text is derived from the part name and used only if it meets the minimum
		/// length; otherwise the search runs without text.
		/// </summary>
		private async Task ShowUnrecognizedStandardAsync(string partName) {
			ClearSearchControls();
			var searchText = StandardNumberMatcher.GetSearchText(partName);
			if (searchText.Length >= MinimumSearchTextLength) {
				SearchTextBox.Text = searchText;
			}
			ShowStandardsView();
			await SearchStandardsAsync();
			StatusTextBlock.Text = string.Format(
				GetText("ReplacementStandardNotFoundFormat", "The standard of part {0} was not recognized. Open it from the search results to choose the new size."),
				partName);
		}

		/// <summary>
		/// The all-instances option appears only when the assembly has more instances than were
		/// selected, for example 2 of 5.
		/// </summary>
		private void SetReplacementMode(StandardProductReplacementTarget target) {
			_replacementTarget = target;
			_replacementStandardId = 0;
			ReplacementTextBlock.Text = string.Format(
				GetText("ReplacementSelectedFormat", "Replacing {0}: {1} of {2} instances selected. Click the replace button in the row of the new size."),
				GetReplacedPartName(), target.ComponentNames.Count, target.InstanceCount);
			ReplaceAllInstancesCheckBox.Content = string.Format(
				GetText("ReplaceAllInstancesFormat", "All instances ({0})"), target.InstanceCount);
			ReplaceAllInstancesCheckBox.IsChecked = false;
			ReplaceAllInstancesCheckBox.Visibility = GetVisibility(target.InstanceCount > target.ComponentNames.Count);
			ReplacementBanner.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The current products page is reloaded so replace buttons revert to build buttons.
		/// </summary>
		private async Task ClearReplacementModeAsync() {
			_replacementTarget = null;
			_replacementStandardId = 0;
			ReplacementBanner.Visibility = Visibility.Collapsed;
			if (IsProductsView && _currentStandard != null) {
				await LoadStandardProductsAsync(_currentStandard, _productPage);
			}
		}

		private string GetReplacedPartName() {
			return _replacementTarget == null
				? ""
				: System.IO.Path.GetFileNameWithoutExtension(_replacementTarget.PartPath);
		}

		private void SetReplacementTexts() {
			CancelReplacementButton.Content = GetText("CancelReplacement", "Cancel replacement");
		}

		private async void CancelReplacementButton_Click(object sender, RoutedEventArgs e) {
			await ClearReplacementModeAsync();
		}

		private bool IsReplaceAvailable(StandardProductItem product) {
			return IsReplacementMode && IsReplacementStandard(product) &&
				IsModelBuildAvailable(product) &&
				StandardProductReplacementService.IsReplaceableProduct(product);
		}

		/// <summary>
		/// An unknown standard id of zero accepts any product.
		/// </summary>
		private bool IsReplacementStandard(StandardProductItem product) {
			return _replacementStandardId == 0 ||
				StandardProductReplacementCatalogService.IsSameStandard(product, _replacementStandardId);
		}

		private Button CreateReplaceModelButton(StandardProductItem product) {
			return CreateProductActionButton(
				product,
				GetText("ReplaceModelToolTip", "Replace with this size in SolidWorks"),
				CreateReplaceButtonContent(),
				ReplaceModelButton_Click);
		}

		private static FrameworkElement CreateReplaceButtonContent() {
			return new System.Windows.Shapes.Path {
				Width = 14,
				Height = 14,
				Stretch = Stretch.Uniform,
				Data = Geometry.Parse(ReplaceIconGeometry),
				Stroke = GetBrush("#172033"),
				StrokeThickness = 1.35,
				StrokeStartLineCap = PenLineCap.Round,
				StrokeEndLineCap = PenLineCap.Round,
				StrokeLineJoin = PenLineJoin.Round
			};
		}

		/// <summary>
		/// Uses the same option dialogs as building but skips the existing-model check; replacement
		/// mode ends only when components were replaced.
		/// </summary>
		private async void ReplaceModelButton_Click(object sender, RoutedEventArgs e) {
			var button = sender as Button;
			var product = button == null ? null : button.Tag as StandardProductItem;
			if (product == null || !IsReplacementMode) {
				return;
			}
			StandardProductModelGenerationOptions options;
			if (!TryRequestModelGenerationOptions(product, out options)) {
				return;
			}
			var result = ReplaceComponents(button, product, options, ReplaceAllInstancesCheckBox.IsChecked == true);
			ShowReplacementResult(result);
			if (result.Status == StandardProductReplacementStatus.Replaced) {
				await ClearReplacementModeAsync();
			}
		}

		/// <summary>
		/// Runs synchronously; the finally block restores the cursor and button even if the service
		/// throws.
		/// </summary>
		private StandardProductReplacementResult ReplaceComponents(Button button, StandardProductItem product, StandardProductModelGenerationOptions options, bool isAllInstances) {
			button.IsEnabled = false;
			Mouse.OverrideCursor = Cursors.Wait;
			StatusTextBlock.Text = GetText("StatusReplacing", "Replacing in SolidWorks...");
			try {
				return _replacementService.Replace(_replacementTarget, product, options, isAllInstances);
			}
			finally {
				Mouse.OverrideCursor = null;
				button.IsEnabled = true;
			}
		}

		/// <summary>
		/// Failures show parsed error details, other non-replaced statuses show a warning, and
		/// success shows the count and new size.
		/// </summary>
		private void ShowReplacementResult(StandardProductReplacementResult result) {
			if (result.Status == StandardProductReplacementStatus.Failed) {
				StatusTextBlock.Text = GetText("ReplacementFailed", "Could not replace the component.");
				string code;
				string description;
				ParseDiagnosticMessage(result.DiagnosticMessage, out code, out description);
				ShowErrorDetails(code, description);
				return;
			}
			if (result.Status != StandardProductReplacementStatus.Replaced) {
				ShowReplacementWarning(result.Status);
				return;
			}
			ShowReplacedMessage(result);
		}

		/// <summary>
		/// A warning box lists broken mates only when there are any; otherwise the status line is
		/// enough.
		/// </summary>
		private void ShowReplacedMessage(StandardProductReplacementResult result) {
			var message = string.Format(
				GetText("ReplacedFormat", "Components replaced: {0}. New size: {1}."),
				result.ReplacedCount, System.IO.Path.GetFileNameWithoutExtension(result.NewPartPath));
			StatusTextBlock.Text = message;
			if (result.Mates.BrokenMateNames.Count == 0) {
				return;
			}
			var details = message + Environment.NewLine + Environment.NewLine +
				GetText("ReplacementBrokenMates", "These mates need attention in SolidWorks:") +
				Environment.NewLine + string.Join(Environment.NewLine, result.Mates.BrokenMateNames);
			MessageBox.Show(this, details, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		private void ShowReplacementWarning(StandardProductReplacementStatus status) {
			var message = GetReplacementWarningText(status);
			StatusTextBlock.Text = message;
			MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		/// <summary>
		/// The default text covers unsupported products and every status not listed.
		/// </summary>
		private static string GetReplacementWarningText(StandardProductReplacementStatus status) {
			switch (status) {
				case StandardProductReplacementStatus.SolidWorksNotRunning:
					return SolidWorksNotRunningText;
				case StandardProductReplacementStatus.AssemblyNotOpen:
					return GetText("ReplacementAssemblyNotOpen", "The assembly is no longer open in SolidWorks.");
				case StandardProductReplacementStatus.ComponentsNotFound:
					return GetText("ReplacementComponentsNotFound", "The selected components are no longer in the assembly.");
				case StandardProductReplacementStatus.SameProduct:
					return GetText("ReplacementSameProduct", "This size is already in the assembly.");
				default:
					return GetText("ReplacementUnsupportedProduct", "This product cannot replace the component.");
			}
		}
	}
}
