/*
 * Runs the application's main WPF window. The constructor performs a fixed sequence of setup steps
 * and registers the form, its table state and its status values in the static AppServices
 * registry. It also exposes WinForms-style members (Handle, Invoke, BeginInvoke, TopMost, Text,
 * Visible, Enabled) that map onto the matching WPF Window and Dispatcher members. Menu items,
 * combo boxes and ribbon buttons are wired to small handlers that forward to same-named worker
 * methods. Closing passes through a chain of checks, and any one of them can cancel the close.
 * Ribbon tabs are rebuilt from scratch on each change and shared by the ribbon and the classic
 * menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Models.Tables;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Export;
using ralroto.Services.Files;
using ralroto.Services.SolidWorks;
using ralroto.Services.Windows;

namespace ralroto.Forms.Main
{
    using Settings = ralroto.Properties.Settings;
    public partial class MainForm : DesktopWindow
    {
        private bool _isColumnWidthLoaded;
        private bool isStartupComplete;
        private const string AiChatRibbonTabTag = "AiChat";
        private const string AccountRibbonTabTag = "Account";
        private const string OpenSolidWorksRibbonTabTag = "OpenSolidWorks";
        private const string TableRibbonTabTag = "Table";
        private MainMenuCommand topMostRibbonButton;
        private MainMenuCommand sameValueRibbonButton;
        private MainMenuCommand previewRibbonButton;
        private MainMenuCommand treeSortQuickButton;
        private string _applicationTitle;
        private Task<ralroto.Models.Updates.UpdateCheckResult> automaticUpdateCheck;
        private string previewFolder;
        private bool _isTableDiscardConfirmed;
        private ralroto.Forms.Drawings.DrawingProcessingWindow _drawingMode;
        private bool _waitingForDrawingRead;
        private const string AddInDefaultErrorCode = "TSFPADDIN-000";
        private ralroto.Forms.Chat.ChatForm chatForm;
        private bool isMainWindowHidden;
        /// <summary>
        /// Standard SolidWorks file extensions for part and assembly documents.
        /// </summary>
        private const string SolidWorksPartExtension = ".SLDPRT";
        private const string SolidWorksAssemblyExtension = ".SLDASM";
        private ralroto.Services.Tables.SeriesFillRequest pendingFillRequest;
        private bool isAddInCommandsSubscribed;
        private bool isAddInRibbonUpdatePending;
        private TableRow rowMenuTarget;
        private TableCell lastFoundCell;
        private bool searchRefreshPending;
        private ralroto.Forms.Pdf.PdfDocumentsWindow _pdfMode;
        private bool _isPdfDiscardConfirmed;
        private ralroto.Forms.FileExplorer.FileExplorerView _fileExplorerMode;
        private bool _isSwitchingWorkspaceMode;
        private ralroto.Forms.TaskPlanner.TaskPlannerView _taskPlannerMode;
        private const string TrayToolTip = "RALROTO";
        private TrayIconService trayIcon;
        private bool isApplicationExitRequested;
        private bool isSessionEnding;
        private bool isHiddenToTray;

        /// <summary>
        /// These non-visual state objects are created once per form and handed to AppServices in
        /// WireAppServiceReferences. The three StatusValue objects also feed the status bar text
        /// blocks through bindings.
        /// </summary>
        private readonly TableState dataGridView_main = new TableState();
        private readonly OperationProgress progressBar_main = new OperationProgress();
        private readonly StatusValue toolStripStatusLabel_counter = new StatusValue();
        private readonly StatusValue Label_time = new StatusValue();
        private readonly StatusValue toolStripStatusLabel_ctrl_z = new StatusValue();
        private bool isUpdatePending = true;
        /// <summary>
        /// Each dialog kind has its own presenter instance, so the standard products, materials,
        /// component numbers, about and name constructor windows are tracked independently of each
        /// other.
        /// </summary>
        private readonly SameNameFileRenameService sameNameFileRenameService = new SameNameFileRenameService();
        private readonly OpenDocumentsService openDocumentsService = new OpenDocumentsService();
        private readonly FileRenameValidationService fileRenameValidationService = new FileRenameValidationService();
        private readonly SingleWindowPresenter standardProductsPresenter = new SingleWindowPresenter();
        private readonly SingleWindowPresenter materialsPresenter = new SingleWindowPresenter();
        private readonly SingleWindowPresenter componentNumbersPresenter = new SingleWindowPresenter();
        private readonly SingleWindowPresenter aboutPresenter = new SingleWindowPresenter();
        private readonly SingleWindowPresenter nameConstructorPresenter = new SingleWindowPresenter();
        private readonly ExportService exportService = new ExportService();
        private readonly List<Window> windowsHiddenToTray = new List<Window>();

        /// <summary>
        /// InitializeComponent must run first because every later step reads elements it creates.
        /// For example, InitializeContextMenuEvents attaches handlers to menu items, and
        /// WireAppServiceReferences binds CounterText, ElapsedText and HistoryText. AppServices is
        /// filled before the table views, localization and ribbon steps run.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            InitializeContextMenuEvents();
            SubscribeQuickCommandState();
            InitializeCellMenuLabels();
            SetMainTableColumnIndexes();
            CreateMainTableColumns();
            WireAppServiceReferences();
            InitializeMainTableViews();
            ApplyLocalization();
            RestoreRibbonState();
            InitializeAccountCommand();
            StartTaskPlannerIndicator();
            InitializeTaskPlannerIntegration();
        }

        /// <summary>
        /// Attaches each menu item, combo box and menu event to its handler. This must run only
        /// once, because C# events add a handler again on each subscription, and a second call
        /// would make every click run its handler twice. Several items share a handler: both "move
        /// to top" items call MoveSelectedRowsToTop, and both "fill all" items call
        /// FillAllPropertiesAutomatically.
        /// </summary>
        private void InitializeContextMenuEvents()
        {
            alphabeticallyToolStripMenuItem.Click += SortColumnAscendingToolStripMenuItem_Click;
            alphabetToolStripMenuItem.Click += SortColumnDescendingToolStripMenuItem_Click;
            moveUpToolStripMenuItem.Click += MoveSelectedRowsUpToolStripMenuItem_Click;
            moveDownToolStripMenuItem.Click += MoveSelectedRowsDownToolStripMenuItem_Click;
            selectedToolStripMenuItem.Click += MoveSelectedRowsToTop;
            treeSortToolStripMenuItem.Click += TreeSortToolStripMenuItem_Click;
            collapseAssembliesToolStripMenuItem.Click += CollapseAssembliesToolStripMenuItem_Click;
            expandAssembliesToolStripMenuItem.Click += ExpandAssembliesToolStripMenuItem_Click;
            allToolStripMenuItem1.Click += SelectAllColumnCellsToolStripMenuItem_Click;
            partsToolStripMenuItem.Click += SelectPartColumnCellsToolStripMenuItem_Click;
            assembliesToolStripMenuItem.Click += SelectAssemblyColumnCellsToolStripMenuItem_Click;
            changedToolStripMenuItem.Click += SelectChangedColumnCellsToolStripMenuItem_Click;
            changedByTableToolStripMenuItem.Click += SelectChangedTableCellsToolStripMenuItem_Click;
            invertSelectionToolStripMenuItem.Click += InvertColumnSelectionToolStripMenuItem_Click;
            invertTableToolStripMenuItem.Click += InvertTableSelectionToolStripMenuItem_Click;
            // The column filter combo box reacts both to picking a listed value and to typing. Its
            // KeyUp handler closes the column menu on Enter.
            toolStripComboBox1.SelectedIndexChanged += ApplySelectedColumnFilterComboBox_SelectedIndexChanged;
            toolStripComboBox1.KeyUp += CloseColumnContextMenuOnEnterComboBox_KeyUp;
            toolStripComboBox1.TextChanged += ApplyTypedColumnFilterComboBox_TextChanged;
            calculateColumnToolStripMenuItem.Click += SetColumnCalculationEnabled;
            toolStripMenuItem_hide_column.Click += HideClickedColumnToolStripMenuItem_Click;
            freezeColumnMenuItem.Click += SetColumnFreezeState;
            contextMenuStrip_cell.Opening += UpdateCellInsertMenuOnOpening;
            InitializeOpenContextMenu();
            openLinkToolStripMenuItem.Click += openLinkToolStripMenuItem_Click;
            reloadToolStripMenuItem.Click += ReloadSelectedProperties;
            moveRowsToTopToolStripMenuItem.Click += MoveRowMenuTargetRowsToTop;
            moveRowsToBottomToolStripMenuItem.Click += MoveRowMenuTargetRowsToBottom;
            moveCellRowsToTopMenuItem.Click += MoveSelectedRowsToTop;
            moveCellRowsToBottomMenuItem.Click += MoveSelectedRowsToBottom;
            removeTableRowsToolStripMenuItem.Click += RemoveRowMenuTargetRows;
            loadImageToolStripMenuItem.Click += LoadSelectedPreview;
            assignMaterialContextMenuItem.Click += ShowMaterialLibraries;
            numbersContextMenuItem.Click += ShowComponentNumbers;
            insertToolStripMenuItem.DropDownItemClicked += InsertValueInSelectedCells;
            designerToolStripMenuItem.Click += ShowNameConstructor;
            fillAllAutomaticallyToolStripMenuItem.Click += FillAllPropertiesAutomatically;
            fillSelectedCellsAutomaticallyToolStripMenuItem.Click += FillSelectedCellsAutomatically;
            // The cell menu fills a column through FillColumnAutomatically, while the column
            // header menu uses FillHeaderColumnAutomatically on the next item.
            fillColumnAutomaticallyToolStripMenuItem.Click += FillColumnAutomatically;
            fillAllAutomaticallyColumnMenuItem.Click += FillAllPropertiesAutomatically;
            fillSelectedCellsAutomaticallyColumnMenuItem.Click += FillSelectedCellsAutomatically;
            fillColumnAutomaticallyColumnMenuItem.Click += FillHeaderColumnAutomatically;
            removeCellFormulaToolStripMenuItem.Click += RemoveSelectedCellFormulas;
            valueHistoryToolStripMenuItem.DropDownItemClicked += ValueHistoryToolStripMenuItem_DropDownItemClicked;
            toolStripComboBox_all_data_from_file.SelectedIndexChanged += InsertSelectedFileValue;
            toolStripComboBox_library.SelectedIndexChanged += InsertSelectedDictionaryValue;
        }

        /// <summary>
        /// Points each label's Target at the combo box it describes, which ties the label to its
        /// value list.
        /// </summary>
        private void InitializeCellMenuLabels()
        {
            fileValuesLabel.Target = toolStripComboBox_all_data_from_file;
            dictionaryValuesLabel.Target = toolStripComboBox_library;
        }

        /// <summary>
        /// Publishes the form and its state objects through static AppServices members so that
        /// other code can reach them without a reference to this window. The preview image list is
        /// replaced with a new ArrayList, and a new ServiceForm is created.
        /// </summary>
        private void WireAppServiceReferences()
        {
            AppServices.main_form = this;
            AppServices.my_dataGridView_main = dataGridView_main;
            AppServices.service.tool_strip_status_label_counter = toolStripStatusLabel_counter;
            AppServices.service.tool_strip_status_label_time = Label_time;
            AppServices.service.tool_strip_status_label_ctrl_z = toolStripStatusLabel_ctrl_z;
            AppServices.preview_class.images_preview = new ArrayList();
            AppServices.ServiceForm = new ServiceForm();
            AppServices.progress_bar_main = progressBar_main;
            // Each binding reads the Text property of a StatusValue. The status bar therefore
            // updates only when that object raises a property change for Text.
            CounterText.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = toolStripStatusLabel_counter });
            ElapsedText.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = Label_time });
            HistoryText.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = toolStripStatusLabel_ctrl_z });
        }

        /// <summary>
        /// Clears the list before adding, so each call replaces the previous entries instead of
        /// appending to them. A null array yields an empty list.
        /// </summary>
        internal void SetDictionaryEntries(string[] entries)
        {
            toolStripComboBox_library.Items.Clear();
            DesktopMenuCollectionExtensions.AddRange(toolStripComboBox_library.Items, entries ?? Array.Empty<string>());
        }

        /// <summary>
        /// EnsureHandle creates the native window handle if it does not exist yet, so reading this
        /// property can force handle creation.
        /// </summary>
        public IntPtr Handle
        {
            get { return new WindowInteropHelper(this).EnsureHandle(); }
        }

        public bool IsDisposed
        {
            get { return IsClosed; }
        }

        /// <summary>
        /// Set only in OnClosing, and only when the close went through without being cancelled.
        /// </summary>
        public bool Disposing { get; private set; }

        /// <summary>
        /// Unlike Handle, this check reads the handle without creating it, so it returns false
        /// until the native window exists.
        /// </summary>
        public bool IsHandleCreated
        {
            get { return new WindowInteropHelper(this).Handle != IntPtr.Zero; }
        }

        /// <summary>
        /// True when the caller runs on a thread other than the window's dispatcher thread. In that
        /// case the caller must marshal through Invoke or BeginInvoke.
        /// </summary>
        public bool InvokeRequired
        {
            get { return !Dispatcher.CheckAccess(); }
        }

        public bool TopMost
        {
            get { return Topmost; }
            set { Topmost = value; }
        }

        public string Text
        {
            get { return Title; }
            set { Title = value; }
        }

        public bool Visible
        {
            get { return IsVisible; }
        }

        public bool Enabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        /// <summary>
        /// This property is set-only. False sets Cursor to null, which drops the local cursor so
        /// the inherited one applies again.
        /// </summary>
        public bool UseWaitCursor
        {
            set { Cursor = value ? System.Windows.Input.Cursors.Wait : null; }
        }

        /// <summary>
        /// Runs the delegate on the UI thread with no arguments and blocks the caller until it
        /// finishes. A call made on the UI thread runs the delegate inline. The delegate must take
        /// no parameters.
        /// </summary>
        public object Invoke(Delegate action)
        {
            return Dispatcher.Invoke(action, Array.Empty<object>());
        }

        /// <summary>
        /// Queues the delegate asynchronously. When the window is closed or the dispatcher is
        /// shutting down, the call is silently dropped and nothing runs.
        /// </summary>
        public void BeginInvoke(Delegate action)
        {
            if (!IsClosed && !Dispatcher.HasShutdownStarted)
            {
                Dispatcher.BeginInvoke(action, Array.Empty<object>());
            }
        }

        /// <summary>
        /// Each step can stop the close. The tray redirect sets e.Cancel, and the other three
        /// helpers return true when they cancel or defer it. Order matters: the tray redirect is
        /// checked before any prompts about PDF documents or the unsaved table.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            RedirectCloseToTray(e);
            if (e.Cancel)
            {
                return;
            }
            if (IsCloseCancelledByPdfMode(e))
            {
                return;
            }
            if (IsCloseCancelledByUnsavedTable(e))
            {
                return;
            }
            if (DeferCloseUntilDrawingReadCompletes(e))
            {
                return;
            }
            // Disposing is set only after the base call, because Closing event subscribers can
            // still cancel the close there.
            base.OnClosing(e);
            Disposing = !e.Cancel;
        }

        /// <summary>
        /// The event is always marked handled, so the default context menu never opens by itself.
        /// WPF reports CursorLeft as -1 when the keyboard opens the menu. Mouse-opened menus
        /// therefore return here, while a keyboard request inside the grid is turned into a
        /// simulated right-click on the current cell.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
            if (e.CursorLeft >= 0 || !MainGrid.IsKeyboardFocusWithin)
            {
                return;
            }
            TableCell currentCell = dataGridView_main.CurrentCell;
            if (currentCell == null)
            {
                return;
            }
            OnMainCellPointer(this, new TablePointerEventArgs(currentCell.RowIndex, currentCell.ColumnIndex, System.Windows.Input.MouseButton.Right));
        }

        private void ShowGeneralSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowGeneralSettings(false);
        }

        private void ShowAiChatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAiChat();
        }

        private void OnAccountRequested(object sender, RoutedEventArgs e)
        {
            // Marks the routed event handled so it stops bubbling to parent elements before the
            // account view opens.
            e.Handled = true;
            ShowAccount();
        }

        private void ToggleTopMostToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ToggleTopMost();
        }

        private void TogglePreviewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TogglePreview();
        }

        private void OpenDocumentationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenDocumentation();
        }

        private void ShowAboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAbout();
        }

        private void ShowAutomaticFillSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowAutomaticFillSettings();
        }

        private void ShowSolidWorksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowSolidWorks();
        }

        private void ArrangeWorkspaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ArrangeWorkspace();
        }

        private void SaveWorkspaceLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SaveWorkspaceLayout();
        }

        private void ResetWorkspaceLayoutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResetWorkspaceLayout();
        }

        private void SelectAllColumnCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectAllColumnCells();
        }

        private void SelectPartColumnCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectPartColumnCells();
        }

        private void SelectAssemblyColumnCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectAssemblyColumnCells();
        }

        private void SortColumnAscendingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SortColumnAscending();
        }

        private void SortColumnDescendingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SortColumnDescending();
        }

        private void ApplySelectedColumnFilterComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ApplySelectedColumnFilter();
        }

        private void ApplyTypedColumnFilterComboBox_TextChanged(object sender, EventArgs e)
        {
            ApplyTypedColumnFilter();
        }

        private void CloseColumnContextMenuOnEnterComboBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                contextMenuStrip_columns.Close();
            }
        }

        private void InvertColumnSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InvertColumnSelection();
        }

        private void InvertTableSelectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            InvertTableSelection();
        }

        private void SelectChangedTableCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectChangedTableCells();
        }

        private void SelectChangedColumnCellsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectChangedColumnCells();
        }

        private void MoveSelectedRowsUpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MoveSelectedRowsUp();
        }

        private void MoveSelectedRowsDownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MoveSelectedRowsDown();
        }

        /// <summary>
        /// Passes the item's Checked state as it reads at click time.
        /// </summary>
        private void TreeSortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetTreeSortMode(treeSortToolStripMenuItem.Checked);
        }

        /// <summary>
        /// Both menu items share one method: true collapses all assemblies and false expands them.
        /// </summary>
        private void CollapseAssembliesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetAllAssembliesCollapsed(true);
        }

        private void ExpandAssembliesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetAllAssembliesCollapsed(false);
        }

        private void HideClickedColumnToolStripMenuItem_Click(object sender, EventArgs e)
        {
            HideClickedColumn();
        }

        /// <summary>
        /// Rebuilds all seven tabs and keeps the selected position. SelectedIndex is -1 when
        /// nothing is selected, so it is clamped up to 0 first and later down to the last tab. For
        /// example, -1 becomes 0, and 6 stays 6 with seven tabs. The same collection instance feeds
        /// both the ribbon and the classic menu, so both show identical command objects.
        /// </summary>
        private void UpdateRibbonTabs()
        {
            int selectedIndex = Math.Max(0, RibbonTabs.SelectedIndex);
            ObservableCollection<MainMenuTab> tabs = new ObservableCollection<MainMenuTab>
            {
                BuildFileRibbonTab(),
                BuildTableRibbonTab(),
                BuildAdditionalRibbonTab(),
                BuildAddInsRibbonTab(),
                BuildServiceRibbonTab(),
                BuildWorkspaceLayoutRibbonTab(),
                BuildHelpRibbonTab()
            };
            RibbonTabs.ItemsSource = tabs;
            RibbonTabs.SelectedIndex = Math.Min(selectedIndex, tabs.Count - 1);
            ClassicMenu.ItemsSource = tabs;
            UpdateQuickCommandBar();
        }

        /// <summary>
        /// Maps the boolean onto the two display modes: true gives image and text, and false gives
        /// image only.
        /// </summary>
        public void ApplyRibbonButtonText(bool showText)
        {
            SetRibbonButtonDisplay(showText ? RibbonButtonDisplay.ImageAndText : RibbonButtonDisplay.ImageOnly);
        }

        /// <summary>
        /// Persists the choice before rebuilding because CreateButton reads the saved setting for
        /// each new button. Only ImageAndText stores true; every other mode stores false.
        /// </summary>
        public void SetRibbonButtonDisplay(RibbonButtonDisplay mode)
        {
            Settings.Default.show_ribbon_button_text = mode == RibbonButtonDisplay.ImageAndText;
            Settings.Default.Save();
            UpdateRibbonTabs();
        }

        private void SetAccountCommandText(string text)
        {
            AccountCommandButton.SetCaption(text);
        }

        /// <summary>
        /// Adds the buttons in argument order. Calling this with no buttons gives an empty group.
        /// </summary>
        private MainMenuGroup CreateGroup(string text, params MainMenuCommand[] buttons)
        {
            MainMenuGroup group = new MainMenuGroup { TextLine1 = text };
            foreach (MainMenuCommand button in buttons)
            {
                group.Items.Add(button);
            }
            return group;
        }

        /// <summary>
        /// Finds the first embedded resource whose name ends with iconFile, ignoring case. A short
        /// name can also match a longer one with the same ending; for example, "save.png" also
        /// matches a resource ending in "autosave.png". When no resource matches, Array.Find
        /// returns null. Text is forced visible whenever no icon is produced, so a button is never
        /// left blank.
        /// </summary>
        private MainMenuCommand CreateButton(string id, string text, string iconFile, EventHandler action)
        {
            Assembly assembly = typeof(MainForm).Assembly;
            string resourceName = Array.Find(assembly.GetManifestResourceNames(), name => name.EndsWith(iconFile, StringComparison.OrdinalIgnoreCase));
            BitmapSource icon = WpfImageSourceService.CreateFromManifestResource(assembly, resourceName);
            return new MainMenuCommand
            {
                Id = id,
                Text = text,
                Action = action,
                Icon = icon,
                ShowText = Settings.Default.show_ribbon_button_text || icon == null
            };
        }
    }
}
