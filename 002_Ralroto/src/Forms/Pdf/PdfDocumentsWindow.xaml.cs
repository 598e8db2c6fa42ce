/*
 * Hosts the PDF mode as a user control. It owns the document service, the file and page
 * collections shown in FileList and PageList, the saved layout and the busy flag that the other
 * parts of the class read. The constructor binds the lists, restores the row height and page size,
 * attaches drag reordering and sets up rendering and the settings panel before localizing.
 * UpdateState recomputes commands, context menus, hints and status after each change, and SetBusy
 * disables the interactive parts during long actions. Dispose stops rendering, saves the layout
 * and detaches handlers before disposing the service.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft;
using Microsoft.Win32;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Main;
using ralroto.Forms.StandardProducts;
using ralroto.Models.Pdf;
using ralroto.Services;
using ralroto.Services.Localization;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf;

/// <summary>
/// Окно работы с PDF-файлами: склейка в один и правка страниц.
/// </summary>
public partial class PdfDocumentsWindow : UserControl, ILocalizableWindow, IDisposable
{
  /// <summary>
  /// Texts come from resources keyed by this class's full name; the ribbon toggle text comes from
  /// the main form's resources.
  /// </summary>
  private static readonly ResourceTextProvider TextProvider = new ResourceTextProvider(typeof(PdfDocumentsWindow).FullName!);
  private static readonly ResourceTextProvider MainFormTextProvider = new ResourceTextProvider(typeof(Main.MainForm).FullName!);

  public static readonly DependencyProperty FileRowHeightProperty = DependencyProperty.Register(
    nameof(FileRowHeight),
    typeof(double),
    typeof(PdfDocumentsWindow),
    new PropertyMetadata(96d)
  );

  /// <summary>
  /// Changes go through OnPageSizeChanged, which delays re-rendering.
  /// </summary>
  public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(
    nameof(PageSize),
    typeof(double),
    typeof(PdfDocumentsWindow),
    new PropertyMetadata(260d, OnPageSizeChanged)
  );

  /// <summary>
  /// One service holds the documents, watermarks and sources of all files and is disposed with the
  /// control.
  /// </summary>
  private readonly PdfDocumentService _documentService = new PdfDocumentService();
  private readonly ObservableCollection<PdfDocumentListItem> _files = new ObservableCollection<PdfDocumentListItem>();
  private readonly ObservableCollection<PdfPageListItem> _pages = new ObservableCollection<PdfPageListItem>();
  private readonly PdfDocumentsLayoutSettingsService _layoutSettings = new PdfDocumentsLayoutSettingsService();
  /// <summary>
  /// True while RunBusyAsync runs an action; most commands return at once while it is set.
  /// </summary>
  private bool _isBusy;
  /// <summary>
  /// Set once by Dispose; the rendering loops check it to stop.
  /// </summary>
  private bool _isDisposed;

  /// <summary>
  /// Происходит, когда оператор хочет вернуться к главному экрану.
  /// </summary>
  internal event EventHandler? BackRequested;

  /// <summary>
  /// Происходит, когда оператор хочет перейти в режим чертежей.
  /// </summary>
  internal event EventHandler? DrawingModeRequested;

  /// <summary>
  /// Высота строки с файлом в списке, в пикселах.
  /// </summary>
  public double FileRowHeight
  {
    get => (double)GetValue(FileRowHeightProperty);
    set => SetValue(FileRowHeightProperty, value);
  }

  /// <summary>
  /// Размер страниц на экране, в пикселах.
  /// </summary>
  public double PageSize
  {
    get => (double)GetValue(PageSizeProperty);
    set => SetValue(PageSizeProperty, value);
  }

  /// <summary>
  /// Есть ли в каком-либо файле несохранённые изменения.
  /// </summary>
  public bool HasUnsavedChanges => _files.Any(item => item.IsModified);

  /// <summary>
  /// Заголовок режима; он же — заголовок окон сообщений.
  /// </summary>
  private string Title => GetText("$this.Text", "PDF documents");

  /// <summary>
  /// Dialogs need an owner; the main form is used when the control is not in a window.
  /// </summary>
  private Window HostWindow => Window.GetWindow(this) ?? Main.AppServices.main_form;

  public PdfDocumentsWindow()
  {
    InitializeComponent();

    FileList.ItemsSource = _files;
    PageList.ItemsSource = _pages;
    FileRowHeight = _layoutSettings.GetRowHeight();
    // PageSize is assigned before InitializePageRendering, so its change callback finds no timer
    // yet and starts nothing.
    PageSize = _layoutSettings.GetPageSize();

    // The reorder helpers call MoveFile and MovePage: file rows move vertically, page thumbnails
    // horizontally.
    new ListBoxDragReorder(FileList, System.Windows.Controls.Orientation.Vertical, MoveFile);
    new ListBoxDragReorder(PageList, System.Windows.Controls.Orientation.Horizontal, MovePage);
    InitializePageRendering();
    InitializeSettingsPanel();

    LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
    ApplyLocalization();
    UpdateState();
  }

  public void Dispose()
  {
    // Calls after the first do nothing.
    if (_isDisposed)
      return;

    _isDisposed = true;
    // Rendering is cancelled and Document_Changed detached from every document before the service
    // is disposed.
    CancelPageRendering();
    SaveLayout();
    LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
    foreach (PdfDocumentListItem item in _files)
      item.Document.Changed -= Document_Changed;

    _documentService.Dispose();
    // Clears a wait cursor that SetBusy can leave when disposal happens during an action.
    Mouse.OverrideCursor = null;
  }

  private void PdfMode_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
  {
    // The layout is saved whenever the mode is hidden, not only on dispose; on show, the ribbon
    // text setting is applied again.
    if (!IsVisible)
    {
      SaveLayout();
      return;
    }

    ApplyMenuAppearance();
  }

  private void SaveLayout()
  {
    // Sizes are rounded to whole pixels before they are saved.
    _layoutSettings.SaveLayout((int)Math.Round(FileRowHeight), (int)Math.Round(PageSize));
  }

  private void BackButton_Click(object sender, RoutedEventArgs e)
  {
    BackRequested?.Invoke(this, EventArgs.Empty);
  }

  private void DrawingModeButton_Click(object sender, RoutedEventArgs e)
  {
    DrawingModeRequested?.Invoke(this, EventArgs.Empty);
  }

  private async void PdfDocumentsWindow_PreviewKeyDown(object sender, KeyEventArgs e)
  {
    // Only keys accepted by IsShortcutKey are handled; all others reach the controls.
    if (_isBusy || !IsShortcutKey(e))
      return;

    e.Handled = true;
    // Delete in the page list removes the selected object, or the selected pages when nothing is
    // selected; otherwise Delete can only come from the file list and removes the selected files.
    if (e.Key == Key.O)
      await OpenFilesAsync();
    else if (e.Key == Key.S)
      await SaveCurrentDocumentAsync();
    else if (e.Key == Key.Escape)
      ClearSelection();
    else if (PageList.IsKeyboardFocusWithin)
      DeleteSelectionOrPages();
    else
      RemoveFiles(GetSelectedFiles());
  }

  private bool IsShortcutKey(KeyEventArgs e)
  {
    // Ctrl+O and Ctrl+S need Control alone; Escape and Delete need no modifier.
    if (Keyboard.Modifiers == ModifierKeys.Control && (e.Key == Key.O || e.Key == Key.S))
      return true;

    if (Keyboard.Modifiers != ModifierKeys.None)
      return false;

    // Escape is taken only with a selection and focus in the page list; otherwise it is left to
    // other handlers.
    if (e.Key == Key.Escape)
      return HasSelection && PageList.IsKeyboardFocusWithin;

    return e.Key == Key.Delete && (PageList.IsKeyboardFocusWithin || FileList.IsKeyboardFocusWithin);
  }

  private void DeleteSelectionOrPages()
  {
    if (HasSelection)
      DeleteSelection();
    else
      DeleteSelectedPages();
  }

  public void ApplyLocalization()
  {
    ModeSelector.ApplyLocalization();
    PdfRibbonToggle.Content = MainFormTextProvider.GetString("showRibbonToggle.Text", "Ribbon");
    PdfRibbonToggle.ToolTip = PdfRibbonToggle.Content;
    ApplyMenuLocalization();
    ApplyPanelLocalization();
    ApplyMenuAppearance();
    UpdateState();
  }

  private void ApplyMenuLocalization()
  {
    MainTab.Text = GetText("MainTab.Text", "Main");
    MainGroup.TextLine1 = MainTab.Text;
    DocumentGroup.TextLine1 = GetText("DocumentTab.Text", "Document");
    ImagesGroup.TextLine1 = GetText("ImagesTab.Text", "Images");
    OpenFilesMenuItem.Text = GetText("OpenFilesMenuItem.Text", "Open files (Ctrl+O)");
    MergeMenuItem.Text = GetText("MergeMenuItem.Text", "Merge into one PDF");
    RemoveFilesMenuItem.Text = GetText("RemoveFilesMenuItem.Text", "Remove from the list");
    ClearListMenuItem.Text = GetText("ClearListMenuItem.Text", "Clear the list");
    SaveMenuItem.Text = GetText("SaveMenuItem.Text", "Save (Ctrl+S)");
    SaveAsMenuItem.Text = GetText("SaveAsMenuItem.Text", "Save as...");
    InsertPagesMenuItem.Text = GetText("InsertPagesMenuItem.Text", "Insert pages from a file");
    DeletePagesMenuItem.Text = GetText("DeletePagesMenuItem.Text", "Delete selected pages");
    InsertImagePagesMenuItem.Text = GetText("InsertImagePagesMenuItem.Text", "Insert images as pages");
    AddPageImagesMenuItem.Text = GetText("AddPageImagesMenuItem.Text", "Add images to the selected pages");
    AddWatermarksMenuItem.Text = GetText("AddWatermarksMenuItem.Text", "Add watermarks");
  }

  private void ApplyPanelLocalization()
  {
    FilesHeader.Text = GetText("FilesHeader.Text", "Files");
    RowHeightLabel.Text = GetText("RowHeightLabel.Text", "Row height");
    PageSizeLabel.Text = GetText("PageSizeLabel.Text", "Page size");
    FilesEmptyHint.Text = GetText("FilesEmptyHint.Text", "Open PDF files to merge them or edit their pages.");
    PagesEmptyHint.Text = GetText("PagesEmptyHint.Text", "Select a file on the left to see its pages.");
    RemoveFilesContextMenuItem.Header = RemoveFilesMenuItem.Text;
    ClearListContextMenuItem.Header = ClearListMenuItem.Text;
    SaveContextMenuItem.Header = SaveMenuItem.Text;
    SaveAsContextMenuItem.Header = SaveAsMenuItem.Text;
    InsertPagesContextMenuItem.Header = InsertPagesMenuItem.Text;
    DeletePagesContextMenuItem.Header = DeletePagesMenuItem.Text;
    InsertImagePagesContextMenuItem.Header = InsertImagePagesMenuItem.Text;
    AddPageImagesContextMenuItem.Header = AddPageImagesMenuItem.Text;
    AddWatermarksContextMenuItem.Header = AddWatermarksMenuItem.Text;
    foreach (PdfDocumentListItem item in _files)
      item.PageCountText = GetPageCountText(item);

    UpdatePagesHeader();
    ApplySettingsPanelLocalization();
  }

  private void ApplyMenuAppearance()
  {
    foreach (object tabItem in PdfRibbon.Items)
    {
      foreach (MainMenuGroup group in ((MainMenuTab)tabItem).Groups)
      {
        foreach (MainMenuCommand command in group.Items)
          command.ShowText = Properties.Settings.Default.show_ribbon_button_text || command.Icon == null;
      }
    }
  }

  internal static string GetText(string key, string fallback)
  {
    return TextProvider.GetString(key, fallback);
  }

  private static string FormatText(string key, string fallback, params object[] values)
  {
    // Numbers in formatted texts use the current culture.
    return string.Format(System.Globalization.CultureInfo.CurrentCulture, GetText(key, fallback), values);
  }

  private void LocalizationService_LanguageChanged(object? sender, EventArgs e)
  {
    // A language change raised on another thread is applied synchronously on the UI thread.
    if (Dispatcher.CheckAccess())
      ApplyLocalization();
    else
      Dispatcher.Invoke(ApplyLocalization);
  }

  private void UpdateState()
  {
    PdfDocumentListItem? currentItem = _currentFile;
    bool isIdle = !_isBusy;
    // Commands are enabled only when idle and when their inputs exist; UpdateContextMenuState
    // copies this state to the context menus.
    MergeMenuItem.Enabled = isIdle && _files.Count > 0;
    RemoveFilesMenuItem.Enabled = isIdle && FileList.SelectedItems.Count > 0;
    ClearListMenuItem.Enabled = isIdle && _files.Count > 0;
    SaveMenuItem.Enabled = isIdle && currentItem != null && currentItem.IsModified;
    SaveAsMenuItem.Enabled = isIdle && currentItem != null;
    InsertPagesMenuItem.Enabled = isIdle && currentItem != null;
    DeletePagesMenuItem.Enabled = isIdle && CanDeleteSelectedPages();
    UpdateImageCommandsState(isIdle);
    UpdateContextMenuState();
    FilesEmptyHint.Visibility = _files.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    PagesEmptyHint.Visibility = currentItem == null ? Visibility.Visible : Visibility.Collapsed;
    PropertiesPanel.Visibility = currentItem == null ? Visibility.Collapsed : Visibility.Visible;
    // While busy, the status line keeps the text SetBusy put there.
    if (isIdle)
      StatusTextBlock.Text = GetStatusText();
  }

  private void UpdateImageCommandsState(bool isIdle)
  {
    InsertImagePagesMenuItem.Enabled = isIdle && _currentFile != null;
    AddPageImagesMenuItem.Enabled = isIdle && _currentFile != null && PageList.SelectedItems.Count > 0;
    AddWatermarksMenuItem.Enabled = isIdle && _files.Count > 0;
  }

  private void UpdateContextMenuState()
  {
    // Fallback used when no resource gives the busy tooltip.
    const string busy = "Wait until the current action finishes.";
    string no_files = GetText("NoFilesContextMenu.DisabledToolTip", "Open PDF files first.");
    string no_file = GetText("NoCurrentFileContextMenu.DisabledToolTip", "Select a file in the list first.");

    // Disabled reasons are chained so that busy wins over no files, and no files over no shown
    // file; each item otherwise falls back to its own reason.
    string? busy_reason = _isBusy ? GetText("BusyContextMenu.DisabledToolTip", busy) : null;
    string? files_reason = busy_reason ?? (_files.Count == 0 ? no_files : null);
    string? file_reason = files_reason ?? (_currentFile == null ? no_file : null);

    SetContextMenuItemState(
      RemoveFilesContextMenuItem,
      RemoveFilesMenuItem,
      files_reason ?? GetText("RemoveFilesContextMenuItem.DisabledToolTip", "Select the files to remove from the list.")
    );
    SetContextMenuItemState(
      ClearListContextMenuItem,
      ClearListMenuItem,
      busy_reason ?? GetText("ClearListContextMenuItem.DisabledToolTip", "The list is already empty.")
    );
    SetContextMenuItemState(
      SaveContextMenuItem,
      SaveMenuItem,
      file_reason ?? GetText("SaveContextMenuItem.DisabledToolTip", "The file has no unsaved changes.")
    );
    SetContextMenuItemState(SaveAsContextMenuItem, SaveAsMenuItem, file_reason);
    SetContextMenuItemState(InsertPagesContextMenuItem, InsertPagesMenuItem, file_reason);
    SetContextMenuItemState(
      DeletePagesContextMenuItem,
      DeletePagesMenuItem,
      file_reason ?? GetText("DeletePagesContextMenuItem.DisabledToolTip", "Select the pages to delete.")
    );
    SetContextMenuItemState(InsertImagePagesContextMenuItem, InsertImagePagesMenuItem, file_reason);
    SetContextMenuItemState(
      AddPageImagesContextMenuItem,
      AddPageImagesMenuItem,
      file_reason ?? GetText("AddPageImagesContextMenuItem.DisabledToolTip", "Select the pages to add images to.")
    );
    SetContextMenuItemState(AddWatermarksContextMenuItem, AddWatermarksMenuItem, files_reason);
  }

  private static void SetContextMenuItemState(MenuItem item, MainMenuCommand command, string? disabledReason)
  {
    // The enabled state comes from the matching ribbon command, so the context menu and ribbon
    // agree.
    MenuItemAvailability.Set(item, command.Enabled, disabledReason);
  }

  private string GetStatusText()
  {
    // The total across all files is the page count a merge would produce.
    int total_pages = _files.Sum(item => item.Document.Pages.Count);
    int modified_count = _files.Count(item => item.IsModified);
    return FormatText("StatusText", "Files: {0} · pages in the merged PDF: {1} · unsaved: {2}", _files.Count, total_pages, modified_count);
  }

  private void SetBusy(bool isBusy, string? statusText)
  {
    // The mode selector, ribbon, lists and properties are disabled together, and the wait cursor
    // is forced application-wide while busy.
    _isBusy = isBusy;
    ModeSelector.IsEnabled = !isBusy;
    PdfRibbon.IsEnabled = !isBusy;
    FileList.IsEnabled = !isBusy;
    PageList.IsEnabled = !isBusy;
    PropertiesPanel.IsEnabled = !isBusy;
    Mouse.OverrideCursor = isBusy ? Cursors.Wait : null;
    if (isBusy)
      StatusTextBlock.Text = statusText;

    // On becoming idle, UpdateState replaces the busy text with the normal status.
    UpdateState();
  }
}
