/*
 * Part of the drawing processing work area. It builds the QR/barcode preview columns and menus
 * from the saved code definitions, applies those codes to the selected drawings, and handles
 * construction and first load. Definitions flow from DrawingCodeSettingsService.Load into
 * _drawingCodes, which drives both the grid columns (RebuildCodeColumns) and the ribbon and
 * context menu entries (BuildCodeMenus). A change to the DrawingCodes setting triggers a rebuild
 * on the dispatcher: column widths are saved first, and visibility and widths are reapplied
 * afterwards. The constructor takes its rows and edit history from the shared
 * DrawingsTableService.Current and registers itself there. The Loaded handler runs once: it hooks
 * the host window and starts loading models from the main table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Ralroto.AddIn;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Forms.Settings;
using ralroto.Models;
using ralroto.Models.Drawings;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.SolidWorks.RegularElements;

namespace ralroto.Forms.Drawings;

/// <summary>
/// Drawing processing work area.
/// </summary>
public partial class DrawingProcessingWindow
    : UserControl, ILocalizableWindow, IDisposable, IDrawingsTableView
{
    /// <summary>
    /// Set when the last load of code settings threw a FormatException. GetNoCodesMenuReason uses
    /// it to choose between the load-failed tooltip and the no-codes tooltip.
    /// </summary>
    private bool _drawingCodesLoadFailed;
    private readonly NewDrawingCreationService _creationService;
    private readonly DrawingTemplateCatalogService _templateCatalogService;
    private readonly FolderSelectionService _folderSelectionService;
    /// <summary>
    /// Supplies the models of the main table. The constructor substitutes a provider of an empty
    /// list when null is passed.
    /// </summary>
    private readonly Func<IReadOnlyList<SWModelsData>> _mainModelsProvider;
    private readonly Func<AssemblyStructure?> _mainStructureProvider;
    private readonly DrawingProcessingProgress _progress;
    private readonly DrawingsTableService _service;
    private readonly ObservableCollection<DrawingProcessingTableItem> _rows;
    private readonly DrawingPropertyEditHistory _propertyEditHistory;
    private readonly DrawingProcessingTableService _tableService;
    private readonly DrawingBatchInspectionService _inspectionService;
    private readonly DrawingSheetFormatReplacementService _sheetFormatService;
    private readonly DrawingLegacyTableService _legacyTableService;
    private readonly SolidWorksDrawingOpenService _drawingOpenService;
    private readonly ActiveAssemblyModelPathService _assemblyPathService;
    private readonly List<DrawingSheetTemplateDefinition> _sheetTemplates;
    private bool _isLoaded;
    private bool _isDisposed;
    private Window? _ownerWindow;
    /// <summary>
    /// Reads row data for a set of rows and honours cancellation. It defaults to
    /// _inspectionService.LoadRowsAsync when the constructor gets no reader.
    /// </summary>
    private readonly Func<IReadOnlyList<DrawingProcessingTableItem>,
        CancellationToken,
        Task<List<DrawingProcessingTableItem>>> _readRowsAsync;

    /// <summary>
    /// Removes every previously added code column from the grid, the system column list and the
    /// width map. It then reloads the definitions and adds one column per code. The menus are
    /// rebuilt last so their entries match the new _drawingCodes.
    /// </summary>
    private void RebuildCodeColumns()
    {
        foreach (var column in _codeColumns)
        {
            DrawingTable.Columns.Remove(column);
            // System column entries are matched by column reference, not by id.
            _systemColumns.RemoveAll(item => ReferenceEquals(item.Column, column));
            _columnWidths.Remove(column);
        }
        _codeColumns.Clear();
        // Reset before loading so that a successful load clears an earlier failure.
        _drawingCodesLoadFailed = false;
        try
        {
            _drawingCodes = DrawingCodeSettingsService.Load();
        }
        catch (FormatException exception)
        {
            // A malformed setting leaves an empty code list, so no code columns or per-code menu
            // entries are built. The error message is posted to the dispatcher, so it appears
            // after the rebuild finishes.
            _drawingCodesLoadFailed = true;
            _drawingCodes = new List<DrawingCodeDefinition>();
            Dispatcher.BeginInvoke(new Action(() => ShowError(exception.Message)));
        }
        foreach (var code in _drawingCodes)
        {
            var column = CreateCodeColumn(code);
            DrawingTable.Columns.Add(column);
            _codeColumns.Add(column);
            // The id is "code:" followed by the Guid's 32 hex digits without hyphens, so each code
            // column has an id that stays stable across rebuilds.
            _systemColumns.Add(new SystemTableColumn(column, "code:" + code.Id.ToString("N")));
        }
        BuildCodeMenus();
    }

    /// <summary>
    /// Builds a read-only, unsortable template column. Its cell is a stretched ContentControl bound
    /// one-way to the Value of the property cell named by code.PropertyName.
    /// DrawingCodePreviewConverter turns that value into the content shown by the
    /// DrawingCodePreviewTemplate resource.
    /// </summary>
    private DataGridColumn CreateCodeColumn(DrawingCodeDefinition code)
    {
        var content = new FrameworkElementFactory(typeof(ContentControl));
        content.SetValue(
            Control.HorizontalContentAlignmentProperty,
            HorizontalAlignment.Stretch);
        content.SetValue(
            Control.VerticalContentAlignmentProperty,
            VerticalAlignment.Stretch);
        var binding = CreatePropertyBinding(
            code.PropertyName,
            nameof(DrawingPropertyCell.Value),
            BindingMode.OneWay);
        binding.Converter = new DrawingCodePreviewConverter(code);
        content.SetBinding(ContentControl.ContentProperty, binding);
        // FindResource throws if the template key is not found in the resources in scope.
        content.SetValue(
            ContentControl.ContentTemplateProperty,
            FindResource("DrawingCodePreviewTemplate"));

        return new DataGridTemplateColumn
        {
            Header = code.Name,
            IsReadOnly = true,
            CanUserSort = false,
            MinWidth = 80,
            Width = 160,
            CellTemplate = new DataTemplate { VisualTree = content }
        };
    }

    /// <summary>
    /// Reacts only to the DrawingCodes setting. The rebuild is posted to the dispatcher, so it runs
    /// on the UI thread after the current handler returns, and it is skipped if the window was
    /// disposed in the meantime.
    /// </summary>
    private void DrawingCodeSettingsChanged(
        object? sender,
        PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ralroto.Properties.Settings.Default.DrawingCodes)) return;
        Dispatcher.BeginInvoke(new Action(() =>
        {
            if (_isDisposed) return;
            // Widths must be saved before the rebuild, because RebuildCodeColumns drops the width
            // entries of the old code columns.
            SaveColumnWidths();
            RebuildCodeColumns();
            ApplyColumnVisibility();
            ApplySavedColumnWidths();
        }));
    }

    /// <summary>
    /// Localizes the fixed code menu texts. The first child of the ribbon submenu is the all-codes
    /// entry added by BuildCodeMenus, so it is relabeled only when that entry exists.
    /// </summary>
    private void ApplyCodeLocalization()
    {
        CodeSettingsMenuItem.Text = GetText(
            "CodeSettingsMenuItem.Text", "QR/barcode");
        ApplyCodesMenuItem.Text = GetText(
            "ApplyCodesMenuItem.Text", "Insert/update QR/barcodes");
        AddCodeContextMenuItem.Header = GetText(
            "AddCodeContextMenuItem.Text", "Add QR/barcode");
        if (ApplyCodesMenuItem.Children.Count > 0)
            ApplyCodesMenuItem.Children[0].Text = GetText(
                "AllCodesMenuItem.Text", "All configured codes");
    }

    /// <summary>
    /// Rebuilds the ribbon submenu and the context submenu from _drawingCodes. The ribbon gets an
    /// untagged all-codes entry first, and both menus get one entry per code, tagged with its Id.
    /// Every entry shares ApplyCodesMenuItem_Click. With no codes, the ribbon menu is disabled.
    /// </summary>
    private void BuildCodeMenus()
    {
        ApplyCodesMenuItem.Children.Clear();
        AddCodeContextMenuItem.Items.Clear();
        var allCodes = new MainMenuCommand { Text = "All configured codes" };
        allCodes.Click += ApplyCodesMenuItem_Click;
        ApplyCodesMenuItem.Children.Add(allCodes);

        foreach (var code in _drawingCodes)
        {
            var ribbonCommand = new MainMenuCommand
            {
                Text = code.Name,
                Tag = code.Id
            };
            ribbonCommand.Click += ApplyCodesMenuItem_Click;
            ApplyCodesMenuItem.Children.Add(ribbonCommand);

            var menuCommand = new MenuItem
            {
                Header = code.Name,
                Tag = code.Id
            };
            menuCommand.Click += ApplyCodesMenuItem_Click;
            AddCodeContextMenuItem.Items.Add(menuCommand);
        }

        ApplyCodesMenuItem.Enabled = _drawingCodes.Count > 0;
        // Called last so that the English text set on the all-codes entry above is replaced by its
        // localized text.
        ApplyCodeLocalization();
    }

    /// <summary>
    /// The context item is shown only when drawings exist. It is enabled only when the ribbon is
    /// enabled and at least one code is set up. The reason text is the busy text while the ribbon
    /// is disabled, and otherwise the no-codes or load-failed text.
    /// </summary>
    private void ApplyCodeContextMenu(bool hasDrawings)
    {
        AddCodeContextMenuItem.Visibility = GetMenuVisibility(hasDrawings);
        MenuItemAvailability.Set(
            AddCodeContextMenuItem,
            DrawingRibbon.IsEnabled && _drawingCodes.Count > 0,
            DrawingRibbon.IsEnabled ? GetNoCodesMenuReason() : GetBusyMenuReason());
    }

    private string GetNoCodesMenuReason()
    {
        return _drawingCodesLoadFailed
            ? GetText("AddCodeContextMenuItem.LoadFailedToolTip",
                "The QR/barcode settings could not be read. " +
                "Check them in Settings on the QR/barcode tab.")
            : GetText("AddCodeContextMenuItem.DisabledToolTip",
                "No QR/barcodes are set up. " +
                "Add them in Settings on the QR/barcode tab.");
    }

    /// <summary>
    /// A Guid tag selects a single code. The all-codes entry has no tag, which gives null, and null
    /// applies every configured code. For example, a context item tagged with a code's Id passes
    /// that Id to ApplySelectedCodesAsync.
    /// </summary>
    private async void ApplyCodesMenuItem_Click(
        object sender,
        RoutedEventArgs e)
    {
        var tag = (sender as MainMenuCommand)?.Tag ?? (sender as MenuItem)?.Tag;
        Guid? id = tag is Guid code ? code : null;
        await RunDrawingCommandAsync(() => ApplySelectedCodesAsync(id));
    }

    private async Task ApplySelectedCodesAsync(Guid? id)
    {
        // Commits any pending row edit first and stops if the commit fails, so codes are not
        // applied while an edit is still open.
        if (!DrawingTable.CommitEdit(
                DataGridEditingUnit.Row,
                exitEditingMode: true))
            return;
        var selected = GetSelectedRows();
        int selectedCount = DrawingsTableService.GetDrawingPaths(selected).Count;
        // With no drawing paths among the selected rows, a no-selection message is shown and
        // nothing is written.
        if (selectedCount == 0)
        {
            ShowNoDrawingSelection();
            return;
        }
        // The user must confirm saving changes to the counted drawings before anything is written.
        if (!IsPropertySaveConfirmed(selectedCount)) return;
        // Definitions are read again from settings here rather than taken from _drawingCodes, then
        // filtered to the chosen Id when one is given.
        var codes = DrawingCodeSettingsService.Load()
            .Where(code => id == null || code.Id == id.Value)
            .ToList();
        var options = CreateCommandOptions(DrawingsTableCommand.ApplyCodes, null);
        // The progress title is the current, localized text of the ribbon menu.
        options.Title = ApplyCodesMenuItem.Text;
        var result = await _service.ApplyCodesAsync(selected, codes, options);
        ShowCommandResult(DrawingsTableCommand.ApplyCodes, result);
    }

    private async void CodeSettingsMenuItem_Click(
        object sender,
        RoutedEventArgs e)
    {
        // Opens the settings dialog on its QR/barcode tab, modal to the host window. The settings
        // form is disposed once ShowDialog returns.
        await RunDrawingActionAsync(() =>
        {
            using var settings = new MainSettings();
            settings.ShowDrawingCodeSettingsOnOpen();
            WpfWindowService.ShowDialog(settings, HostWindow);
        });
    }

    private string Title { get; set; }

    /// <summary>
    /// Falls back to the main form when the control is not inside a WPF window.
    /// </summary>
    private Window? HostWindow => Window.GetWindow(this) ?? AppServices.main_form;
    internal event EventHandler? BackRequested;
    internal event EventHandler? PdfModeRequested;

    /// <summary>
    /// Uses a provider that always returns an empty model list.
    /// </summary>
    public DrawingProcessingWindow() : this(() =>
        new List<SWModelsData>())
    {
    }

    private readonly List<DrawingDocumentTemplateDefinition>
        _documentTemplates = new();
    private readonly List<DrawingDraftingStandardDefinition>
        _draftingStandards = new();
    private readonly List<DataGridColumn> _codeColumns = new();
    private IReadOnlyList<DrawingCodeDefinition> _drawingCodes =
        new List<DrawingCodeDefinition>();

    /// <summary>
    /// Load and command tasks start as completed tasks, so awaiting them before the first load or
    /// command returns at once.
    /// </summary>
    private CancellationTokenSource _loadCancellation = new();
    private Task _loadingTask = Task.CompletedTask;
    private Task _commandTask = Task.CompletedTask;
    private bool _isModeActive = true;
    private string _commandSummary = "";
    private List<string> _mainTableOrder = new();
    private readonly DrawingProcessingLayoutSettingsService _layoutSettingsService =
        new();
    private readonly DrawingPdfExportService _pdfExportService = new();
    private readonly DrawingTableColumnsService _columnsService = new();
    private readonly List<SystemTableColumn> _systemColumns = new();
    private readonly HashSet<string> _hiddenColumns = new(
        StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<DataGridColumn, double> _columnWidths = new();
    private readonly List<string> _propertyColumns = new();
    private readonly List<DataGridColumn> _propertyColumnControls = new();
    private readonly List<DrawingProcessingTableItem> _flatRows = new();
    private readonly List<DrawingTreeRow> _treeRows = new();
    private readonly HashSet<string> _collapsedNodes = new(
        StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Starts at -1, which is below any row index.
    /// </summary>
    private int _fillTargetRow = -1;
    private readonly RegularElementStore _regularElementStore = new();
    private readonly RegularElementSourceService
        _regularElementSourceService = new();
    private readonly RegularElementInsertService
        _regularElementInsertService = new();

    /// <summary>
    /// InitializeComponent must run first, because InitializeDrawingView and the services it calls
    /// use the named XAML controls. InitializeDrawingView runs last because it binds the grid to
    /// _rows, which is taken from the shared service just before.
    /// </summary>
    internal DrawingProcessingWindow(
        Func<IReadOnlyList<SWModelsData>> mainModelsProvider,
        Func<IReadOnlyList<DrawingProcessingTableItem>,
            CancellationToken,
            Task<List<DrawingProcessingTableItem>>>? readRowsAsync = null,
        Func<AssemblyStructure?>? mainStructureProvider = null)
    {
        InitializeComponent();
        _mainModelsProvider = mainModelsProvider
            ?? (() => new List<SWModelsData>());
        _mainStructureProvider = mainStructureProvider
            ?? (() => null);
        _tableService = new DrawingProcessingTableService();
        _creationService = new NewDrawingCreationService();
        _templateCatalogService = new DrawingTemplateCatalogService();
        _folderSelectionService = new FolderSelectionService();
        _inspectionService = new DrawingBatchInspectionService();
        _readRowsAsync = readRowsAsync
            ?? new Func<IReadOnlyList<DrawingProcessingTableItem>,
                CancellationToken,
                Task<List<DrawingProcessingTableItem>>>(
                _inspectionService.LoadRowsAsync);
        _sheetFormatService = new DrawingSheetFormatReplacementService();
        _legacyTableService = new DrawingLegacyTableService();
        _drawingOpenService = new SolidWorksDrawingOpenService();
        _assemblyPathService = new ActiveAssemblyModelPathService();
        _sheetTemplates = new List<DrawingSheetTemplateDefinition>();
        // The progress reporter gets the dispatcher and a callback that returns the WinForms
        // window handle.
        _progress = new DrawingProcessingProgress(
            Dispatcher,
            new Func<System.Windows.Forms.IWin32Window>(GetWindowHandle));
        // Rows and edit history are the shared service's own instances, so changes made by the
        // service appear in this grid.
        _service = DrawingsTableService.Current;
        _service.RegisterView(this);
        _rows = _service.Rows;
        _propertyEditHistory = _service.EditHistory;
        InitializeDrawingView();
    }

    private void InitializeDrawingView()
    {
        LoadRowHeight();
        DrawingTable.ItemsSource = _rows;
        InitializeTableFonts();
        InitializeSearch();
        LoadTableColumns();
        LoadCursorPreviewSettings();
        ReloadSheetTemplates();
        // These are static settings events, so they keep a reference to this control until the
        // handlers are removed.
        ralroto.Properties.Settings.Default.PropertyChanged += DrawingResourceSettingsChanged;
        ralroto.Properties.Settings.Default.PropertyChanged += DrawingCodeSettingsChanged;
        InitializeComponentNumberMarks();
        InitializeQuickCommandBar();
        InitializeAddInsTab();
        LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
        ApplyLocalization();
    }

    private bool _isCommandRunning;
    private bool _isFindingRows;
    private DrawingProcessingTableItem? _rowHeightTarget;
    private int _sharedRowHeight;
    private int _templateRefreshVersion;
    private bool _templateRefreshQueued;
    private const int MaximumReportedFailures = 10;
    /// <summary>
    /// Prefix for property column ids, in the same way that "code:" prefixes code column ids.
    /// </summary>
    private const string PropertyColumnIdPrefix = "property:";
    private const double DefaultColumnWidth = 100;
    private DataGridColumn? _contextMenuColumn;
    private const double CursorPreviewGap = 18;
    private bool _isCursorPreviewEnabled;
    private int _cursorPreviewSize;
    private DrawingProcessingTableItem? _cursorPreviewRow;
    private AssemblyStructure? _assemblyStructure;
    private TreeColumn? _treeColumn;
    private List<DataGridColumn>? _fillColumns;
    private int _fillFirstRow;
    private int _fillLastRow;
    private DispatcherTimer? _fillScrollTimer;
    private bool _isFillDragging;
    private DrawingSearchCell _lastFoundCell;
    private bool _searchRefreshPending;

    // Anchor of the last row click, so a Shift+click can select
    // the range from the anchor to the clicked row.
    private DrawingProcessingTableItem? _rowSelectionAnchor;
    private bool _isSelectionBatch;
    private const int MaximumReportLines = 15;

    // Add-ins tab of this window's ribbon.
    private MainMenuTab? _addInsTab;

    // Quick command id of the tree sort toggle.
    private const string TreeSortQuickCommandId = "drawings.treeSort";

    private MainMenuCommand? _treeSortQuickButton;

    private MainMenuCommand? _customizeQuickAccessButton;

    /// <summary>
    /// Loaded can fire again when the control is re-added to the visual tree. The flag makes the
    /// host hookup and the model load run only once. The owner window is stored so that its
    /// Deactivated handler can be reached later.
    /// </summary>
    private async void DrawingProcessingWindow_Loaded(
        object sender,
        RoutedEventArgs e)
    {
        if (_isLoaded) return;
        _isLoaded = true;
        _ownerWindow = HostWindow;
        if (_ownerWindow != null)
            _ownerWindow.Deactivated += DrawingProcessingWindow_Deactivated;
        LoadTableLayout();
        await LoadModelsFromMainTableAsync();
    }
}
