/*
 * Shows the pages of the current file, keeps their images up to date and carries out page and file
 * commands: insert, delete and move pages, save, save as and merge. Page items in _pages are
 * rebuilt only when the document's page sequence changes, and already rendered images are reused
 * by page reference. RenderPagesAsync draws missing or stale images; each new call cancels the
 * previous run. It is triggered by page changes, watermark changes and, through a 250 ms timer, by
 * PageSize changes. Render stamps combine a page's edit version with the watermark version. Long
 * actions run under RunBusyAsync, and failures are shown by ShowPdfError or ShowOpenFailures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using ralroto.Forms.Common;
using ralroto.Forms.Dialogs;
using ralroto.Models.Pdf;
using ralroto.Services;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf;

/// <summary>
/// Показ страниц выбранного файла и их правка: склейка, вставка и удаление страниц.
/// </summary>
public partial class PdfDocumentsWindow
{
  /// <summary>
  /// Set while RefreshThumbnails loops, so a second call returns at once instead of starting
  /// another loop.
  /// </summary>
  private bool _isRenderingThumbnails;
  private const string PageImageAreaName = "PageImageArea";
  /// <summary>
  /// Thumbnails use a fixed render size that does not depend on PageSize.
  /// </summary>
  private const int ThumbnailRenderSize = 480;
  /// <summary>
  /// Page render sizes are rounded up to a multiple of this step.
  /// </summary>
  private const int PageRenderStep = 200;
  /// <summary>
  /// Click tolerance in screen pixels, converted to page points by GetHitTolerance.
  /// </summary>
  private const double HitTolerancePixels = 4;
  /// <summary>
  /// The file whose pages are shown; only ShowDocumentPages assigns it.
  /// </summary>
  private PdfDocumentListItem? _currentFile;
  /// <summary>
  /// Source of the running RenderPagesAsync loop; it is replaced on each call and cancelled on
  /// dispose.
  /// </summary>
  private CancellationTokenSource? _pageRenderCancellation;
  private DispatcherTimer? _pageSizeTimer;
  private PdfImagePlacement? _selectedImage;
  private PdfElementEdit? _selectedElementEdit;
  /// <summary>
  /// The page whose selection, overlay and settings are shown; ClearUnavailableSelection drops it
  /// when it leaves the shown document.
  /// </summary>
  private PdfPageReference? _activePage;
  /// <summary>
  /// Non-null only between a press on the selection and FinishDrag.
  /// </summary>
  private DragState? _drag;

  private void InitializePageRendering()
  {
    // The timer delays re-rendering until PageSize has stopped changing for 250 ms.
    _pageSizeTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(250) };
    _pageSizeTimer.Tick += PageSizeTimer_Tick;
  }

  private void ShowDocumentPages(PdfDocumentListItem? item)
  {
    // Reselecting the shown file keeps its page items and selection.
    if (item == _currentFile)
      return;

    _currentFile = item;
    _activePage = null;
    // With the list cleared first, any non-empty page list counts as changed, so new items are
    // built with an empty selection and no images carry over from the previous file.
    _pages.Clear();
    RebuildPageItems(new HashSet<PdfPageReference>());
    ClearSelection();
  }

  private void UpdatePagesHeader()
  {
    PagesHeader.Text = _currentFile == null ? GetText("PagesHeader.Text", "Pages") : _currentFile.DisplayName;
  }

  /// <summary>
  /// Перестраивает миниатюры страниц, сохраняя готовые картинки и выделение там, где это возможно.
  /// </summary>
  private void RebuildPageItems(ISet<PdfPageReference> pagesToSelect)
  {
    IReadOnlyList<PdfPageReference> pages = _currentFile?.Document.Pages ?? new List<PdfPageReference>();
    // The same page references in the same order keep the items and the selection; edits inside
    // pages still reach the screen because RenderPagesAsync compares stamps.
    if (!_pages.Select(item => item.Page).SequenceEqual(pages))
    {
      ReplacePageItems(pages);
      SelectPages(pagesToSelect);
    }

    UpdatePagesHeader();
    RenderPagesAsync();
    UpdatePageOverlays();
  }

  private void ReplacePageItems(IReadOnlyList<PdfPageReference> pages)
  {
    // Old items are keyed by page reference. GroupBy keeps the first item when a page appears
    // twice, where a plain ToDictionary would throw on the duplicate key.
    Dictionary<PdfPageReference, PdfPageListItem> old_items = _pages.GroupBy(item => item.Page).ToDictionary(group => group.Key, group => group.First());
    _pages.Clear();
    for (int index = 0; index < pages.Count; index++)
    {
      // Numbers start at 1; GetSelectedPageIndexes subtracts 1 to get document indexes back.
      PdfPageListItem item = new PdfPageListItem(pages[index], index + 1);
      if (old_items.TryGetValue(pages[index], out PdfPageListItem? old_item))
        item.SetImage(old_item.Image, old_item.RenderedSize, old_item.RenderedStamp, old_item.PageSize);

      _pages.Add(item);
    }
  }

  private void SelectPages(ICollection<PdfPageReference> pagesToSelect)
  {
    PageList.SelectedItems.Clear();
    foreach (PdfPageListItem item in _pages.Where(item => pagesToSelect.Contains(item.Page)))
      PageList.SelectedItems.Add(item);

    // Scrolls to the first selected page in document order.
    PdfPageListItem? first = _pages.FirstOrDefault(item => pagesToSelect.Contains(item.Page));
    if (first != null)
      PageList.ScrollIntoView(first);
  }

  private HashSet<PdfPageReference> GetSelectedPageReferences()
  {
    return new HashSet<PdfPageReference>(PageList.SelectedItems.Cast<PdfPageListItem>().Select(item => item.Page));
  }

  private void PageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // The last newly selected page becomes active. When pages were only deselected and the active
    // page is no longer selected, it falls back to SelectedItem, or to null when nothing remains.
    PdfPageListItem? newlySelected = e.AddedItems.OfType<PdfPageListItem>().LastOrDefault();
    if (newlySelected != null)
      _activePage = newlySelected.Page;
    else if (!GetSelectedPageReferences().Contains(_activePage))
      _activePage = (PageList.SelectedItem as PdfPageListItem)?.Page;

    ClearUnavailableSelection();
    ShowSettingsSection();
    UpdatePageOverlays();
    UpdateState();
  }

  private static void OnPageSizeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
  {
    // Each change restarts the timer, so rendering happens once, 250 ms after the last change. The
    // constructor assigns PageSize before InitializePageRendering, so the timer can still be null
    // here.
    PdfDocumentsWindow window = (PdfDocumentsWindow)sender;
    if (window._pageSizeTimer == null)
      return;

    window._pageSizeTimer.Stop();
    window._pageSizeTimer.Start();
  }

  private void PageSizeTimer_Tick(object? sender, EventArgs e)
  {
    // Stopped first so one burst of size changes gives one tick.
    _pageSizeTimer!.Stop();
    RenderPagesAsync();
    UpdatePageOverlays();
  }

  /// <summary>
  /// Рисует страницы, которые ещё не нарисованы в нужном размере или устарели.
  /// </summary>
  private async void RenderPagesAsync()
  {
    // A newer call cancels the older loop; each loop keeps its own source in a local, so it checks
    // its own token after the field is replaced.
    CancelPageRendering();
    CancellationTokenSource cancellation = new CancellationTokenSource();
    _pageRenderCancellation = cancellation;
    int render_size = GetPageRenderSize();
    // Iterates over a snapshot because _pages can be replaced while the loop awaits.
    foreach (PdfPageListItem item in _pages.ToList())
    {
      if (cancellation.IsCancellationRequested || _isDisposed)
        return;

      long stamp = GetRenderStamp(item.Page);
      // A page is skipped when its image is at least the needed size and its stamp is current, so
      // making pages smaller never re-renders them.
      if (item.RenderedSize >= render_size && item.RenderedStamp == stamp)
        continue;

      RenderedPage? rendered = await RenderComposedPageAsync(item.Page, render_size);
      // Checked again after the await, so a cancelled run does not overwrite the work of the newer
      // one.
      if (cancellation.IsCancellationRequested)
        return;

      // A failed render stores a null image with the current size and stamp, so it is not retried
      // until one of them changes.
      item.SetImage(rendered?.Image, render_size, stamp, rendered?.PageSize);
      if (item.Page == _activePage)
        UpdatePageOverlays();
    }
  }

  private void CancelPageRendering()
  {
    if (_pageRenderCancellation == null)
      return;

    _pageRenderCancellation.Cancel();
    _pageRenderCancellation.Dispose();
    _pageRenderCancellation = null;
  }

  private int GetPageRenderSize()
  {
    double dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;
    int required_size = (int)Math.Ceiling(PageSize * dpi);
    // Required pixels are rounded up to a multiple of 200: PageSize 260 at 125% scaling needs 325
    // pixels, giving 400, so small size changes reuse existing images.
    return (required_size + PageRenderStep - 1) / PageRenderStep * PageRenderStep;
  }

  /// <summary>
  /// Перерисовывает устаревшие миниатюры файлов по одной, пока такие остаются.
  /// </summary>
  private async void RefreshThumbnails()
  {
    if (_isRenderingThumbnails)
      return;

    _isRenderingThumbnails = true;
    try
    {
      PdfDocumentListItem? item;
      // Each turn searches again, so documents changed or added during a render are picked up; the
      // loop ends when none is outdated or the window is disposed.
      while (!_isDisposed && (item = FindOutdatedThumbnail()) != null)
      {
        // FindOutdatedThumbnail returns only files with at least one page, so index 0 exists.
        PdfPageReference first_page = item.Document.Pages[0];
        long stamp = GetRenderStamp(first_page);
        RenderedPage? rendered = await RenderComposedPageAsync(first_page, ThumbnailRenderSize);
        // The stamp was read before rendering, so an edit made during the render leaves the
        // thumbnail outdated and it is drawn again.
        item.SetThumbnail(first_page, stamp, rendered?.Image);
      }
    }
    finally
    {
      _isRenderingThumbnails = false;
    }
  }

  private PdfDocumentListItem? FindOutdatedThumbnail()
  {
    return _files.FirstOrDefault(item =>
      item.Document.Pages.Count > 0 &&
      (item.ThumbnailPage != item.Document.Pages[0] || item.ThumbnailStamp != GetRenderStamp(item.Document.Pages[0])));
  }

  private long GetRenderStamp(PdfPageReference page)
  {
    // The edit version fills the upper 32 bits and the watermark version the lower 32: edit
    // version 3 with watermark version 5 gives 12884901893, and changing either value changes the
    // stamp.
    return ((long)page.EditVersion << 32) | (uint)_documentService.Watermarks.Version;
  }

  internal async Task<ImageSource?> RenderPageAsync(PdfPageReference page, int maxSize)
  {
    // Renders the page directly, without GetComposedPage; the page selection dialog receives this
    // method.
    return (await RenderAsync(() => _documentService.RenderPage(page, maxSize, maxSize)))?.Image;
  }

  private Task<RenderedPage?> RenderComposedPageAsync(PdfPageReference page, int maxSize)
  {
    // The composed page is taken on the calling thread; only the drawing runs on a worker thread.
    PdfComposedPage composed_page = _documentService.GetComposedPage(page);
    return RenderAsync(() => _documentService.RenderPage(composed_page, maxSize, maxSize));
  }

  private static async Task<RenderedPage?> RenderAsync(Func<PdfPageImage> render)
  {
    try
    {
      // The bitmap is created on the worker thread too. PdfDocumentException and
      // ObjectDisposedException are logged and give null, which callers treat as a page without an
      // image.
      return await Task.Run(() =>
      {
        PdfPageImage image = render();
        return new RenderedPage(PdfPageBitmapFactory.Create(image), image.PageSize);
      });
    }
    catch (Exception exception) when (exception is PdfDocumentException || exception is ObjectDisposedException)
    {
      System.Diagnostics.Trace.TraceWarning("[PDFMODE-001] Could not draw a PDF page. " + exception.Message);
      return null;
    }
  }

  private void MovePage(int fromIndex, int toIndex)
  {
    if (_isBusy || _currentFile == null)
      return;

    // The page reference is read before the move so it can be reselected at its new index.
    PdfPageReference page = _currentFile.Document.Pages[fromIndex];
    _currentFile.Document.MovePage(fromIndex, toIndex);
    SelectPages(new HashSet<PdfPageReference>() { page });
  }

  private void DeletePagesMenuItem_Click(object sender, RoutedEventArgs e)
  {
    DeleteSelectedPages();
  }

  private void DeleteSelectedPages()
  {
    if (_isBusy || _currentFile == null)
      return;

    List<int> indexes = GetSelectedPageIndexes();
    if (indexes.Count == 0)
      return;

    // When CanDeletePages refuses the indexes, the user is told that the document must keep at
    // least one page, and nothing is deleted.
    if (!_currentFile.Document.CanDeletePages(indexes))
    {
      ShowInformation(GetText("LastPageMessage", "A document must keep at least one page."));
      return;
    }

    _currentFile.Document.DeletePages(indexes);
  }

  private bool CanDeleteSelectedPages()
  {
    // Used for command state; the rule that one page must remain is checked only when deleting.
    return _currentFile != null && GetSelectedPageIndexes().Count > 0;
  }

  private List<int> GetSelectedPageIndexes()
  {
    // Item numbers start at 1, document indexes at 0.
    return PageList.SelectedItems.Cast<PdfPageListItem>().Select(item => item.Number - 1).ToList();
  }

  private async void InsertPagesMenuItem_Click(object sender, RoutedEventArgs e)
  {
    if (_isBusy || _currentFile == null)
      return;

    // Remembered so the pages are inserted only if this file is still shown after the dialog and
    // loading.
    PdfDocumentListItem target_file = _currentFile;
    string? filePath = AskFileToInsert();
    if (filePath == null)
      return;

    IReadOnlyList<PdfPageReference>? available_pages = await OpenPagesToInsertAsync(filePath);
    if (available_pages == null)
      return;

    // A source with one page or none is used whole, without the selection dialog.
    List<PdfPageReference> pages_to_insert = ChoosePagesToInsert(filePath, available_pages);
    if (pages_to_insert.Count > 0 && target_file == _currentFile)
    {
      _currentFile.Document.InsertPages(GetInsertionIndex(), pages_to_insert);
      SelectPages(new HashSet<PdfPageReference>(pages_to_insert));
    }
    // This also runs when the insert was cancelled or the shown file changed after the source
    // pages were opened.
    _documentService.ReleaseUnusedSources(GetDocuments());
  }

  private string? AskFileToInsert()
  {
    OpenFileDialog dialog = new OpenFileDialog()
    {
      Title = GetText("InsertPagesDialogTitle", "Choose a PDF file to take pages from"),
      Filter = GetPdfFileFilter(),
      CheckFileExists = true,
    };
    return dialog.ShowDialog(HostWindow) == true ? dialog.FileName : null;
  }

  private async System.Threading.Tasks.Task<IReadOnlyList<PdfPageReference>?> OpenPagesToInsertAsync(string filePath)
  {
    try
    {
      return await RunBusyAsync(GetText("OpeningStatus", "Opening files…"), () => Task.Run(() => _documentService.OpenPages(filePath)));
    }
    catch (PdfDocumentException exception)
    {
      ShowPdfError(exception, filePath);
      return null;
    }
  }

  private List<PdfPageReference> ChoosePagesToInsert(string filePath, IReadOnlyList<PdfPageReference> sourcePages)
  {
    if (sourcePages.Count <= 1)
      return sourcePages.ToList();

    PdfPageSelectionWindow dialog = new PdfPageSelectionWindow(filePath, sourcePages, RenderPageAsync);
    return WpfWindowService.ShowDialog(dialog, HostWindow) == true ? dialog.SelectedPages.ToList() : new List<PdfPageReference>();
  }

  private int GetInsertionIndex()
  {
    List<int> indexes = GetSelectedPageIndexes();
    // New pages go after the last selected page: with pages 2 and 5 selected, the indexes are 1
    // and 4, so insertion is at 5. With no selection, the pages are appended.
    return indexes.Count == 0 ? _currentFile!.Document.Pages.Count : indexes.Max() + 1;
  }

  private async void SaveMenuItem_Click(object sender, RoutedEventArgs e)
  {
    await SaveCurrentDocumentAsync();
  }

  private async System.Threading.Tasks.Task SaveCurrentDocumentAsync()
  {
    PdfDocumentListItem? item = _currentFile;
    // Save needs a modified shown file and a confirmed overwrite; Save As needs neither.
    if (_isBusy || item == null || !item.IsModified)
      return;

    string question = FormatText("OverwriteQuestion", "Overwrite {0} with the changed document?", Path.GetFileName(item.FilePath));
    if (!Confirm(question))
      return;

    await SaveDocumentAsync(item, item.FilePath);
  }

  private async void SaveAsMenuItem_Click(object sender, RoutedEventArgs e)
  {
    PdfDocumentListItem? item = _currentFile;
    if (_isBusy || item == null)
      return;

    string? filePath = AskSavePath(
      SaveAsMenuItem.Text,
      Path.GetFileName(item.FilePath),
      Path.GetDirectoryName(item.FilePath)
    );
    if (filePath == null)
      return;

    await SaveDocumentAsync(item, filePath);
  }

  private async Task SaveDocumentAsync(PdfDocumentListItem item, string filePath)
  {
    try
    {
      // The file is written on a worker thread under the busy state; a PdfDocumentException is
      // shown with the target path and skips the release below.
      await RunBusyAsync(GetText("SavingStatus", "Saving…"), () => Task.Run(() => _documentService.SaveAs(item.Document, filePath)));
    }
    catch (PdfDocumentException exception)
    {
      ShowPdfError(exception, filePath);
      return;
    }

    _documentService.ReleaseUnusedSources(GetDocuments());
  }

  private async void MergeMenuItem_Click(object sender, RoutedEventArgs e)
  {
    if (_isBusy)
      return;

    if (_files.Count == 0)
    {
      ShowInformation(GetText("NoFilesMessage", "Open PDF files first."));
      return;
    }

    // The dialog opens in the folder of the first listed file and proposes a localized default
    // name.
    string? filePath = AskSavePath(MergeMenuItem.Text, GetText("MergedFileName", "Merged") + ".pdf", Path.GetDirectoryName(_files[0].FilePath));
    if (filePath == null)
      return;

    if (await MergeFilesAsync(filePath))
      StatusTextBlock.Text = FormatText("MergeDoneMessage", "The merged PDF has been saved:{0}{1}", " ", filePath);
  }

  private async System.Threading.Tasks.Task<bool> MergeFilesAsync(string filePath)
  {
    // The document list is taken before the busy state starts and passed in list order.
    List<PdfEditableDocument> documents = GetDocuments();
    try
    {
      await RunBusyAsync(GetText("MergingStatus", "Merging files…"), () => Task.Run(() => _documentService.Merge(documents, filePath)));
      return true;
    }
    catch (PdfDocumentException exception)
    {
      ShowPdfError(exception, filePath);
      return false;
    }
  }

  private string? AskSavePath(string title, string fileName, string folder)
  {
    SaveFileDialog dialog = new SaveFileDialog()
    {
      Title = title,
      Filter = GetPdfFileFilter(),
      DefaultExt = ".pdf",
      AddExtension = true,
      OverwritePrompt = true,
      FileName = fileName,
    };
    // The initial folder is set only when it exists.
    if (!string.IsNullOrEmpty(folder) && System.IO.Directory.Exists(folder))
      dialog.InitialDirectory = folder;

    return dialog.ShowDialog(HostWindow) == true ? dialog.FileName : null;
  }

  public bool ConfirmCloseWithUnsavedChanges()
  {
    return ConfirmDiscardChanges(_files);
  }

  private bool ConfirmDiscardChanges(IEnumerable<PdfDocumentListItem> items)
  {
    // No question is asked when no item is modified; otherwise the question gives the number of
    // modified items.
    int modified_count = items.Count(item => item.IsModified);
    if (modified_count == 0)
      return true;

    return Confirm(FormatText("DiscardChangesQuestion", "Documents with unsaved page changes: {0}. Discard the changes?", modified_count));
  }

  private async Task<T> RunBusyAsync<T>(string statusText, Func<Task<T>> action)
  {
    SetBusy(true, statusText);
    try
    {
      // The busy state is cleared in finally, so a failing action still re-enables the window
      // while its exception reaches the caller.
      return await action();
    }
    finally
    {
      SetBusy(false, null);
    }
  }

  private Task RunBusyAsync(string statusText, Func<Task> action)
  {
    // Adapts an action without a result to the generic overload.
    return RunBusyAsync(statusText, async () =>
    {
      await action();
      return true;
    });
  }

  private bool Confirm(string question)
  {
    // No is the default button.
    MessageBoxResult result = MessageBox.Show(HostWindow, question, Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
    return result == MessageBoxResult.Yes;
  }

  private void ShowInformation(string message)
  {
    MessageBox.Show(HostWindow, message, Title, MessageBoxButton.OK, MessageBoxImage.Information);
  }

  private void ShowPdfError(PdfDocumentException exception, string filePath)
  {
    // The failure text and the file path go into the details of one error dialog.
    string details = GetFailureText(exception.Reason) + Environment.NewLine + filePath;
    using ErrorDetailsDialog dialog = new ErrorDetailsDialog(exception.ErrorCode, details);
    WpfWindowService.ShowDialog(dialog, HostWindow);
  }

  private void ShowOpenFailures(IList<KeyValuePair<string, PdfDocumentException>> failures)
  {
    if (failures.Count == 0)
      return;

    // Each line names a file and its reason; the dialog shows only the error code of the first
    // failure.
    IEnumerable<string> lines = failures.Select(failure => Path.GetFileName(failure.Key) + " — " + GetFailureText(failure.Value.Reason));
    string details = GetText("OpenFailedMessage", "Some files could not be opened:") + Environment.NewLine + string.Join(Environment.NewLine, lines);
    using ErrorDetailsDialog dialog = new ErrorDetailsDialog(failures[0].Value.ErrorCode, details);
    WpfWindowService.ShowDialog(dialog, HostWindow);
  }

  private static string GetFailureText(PdfFailureReason reason)
  {
    switch (reason)
    {
      case PdfFailureReason.EngineUnavailable:
        return GetText("EngineUnavailableError", "The PDF engine could not be started. Reinstall RALROTO.");
      case PdfFailureReason.FileUnreadable:
        return GetText("FileUnreadableError", "The file could not be read. Check that it exists and is not locked by another program.");
      case PdfFailureReason.PasswordProtected:
        return GetText("PasswordProtectedError", "The file is protected with a password. Such files are not supported.");
      case PdfFailureReason.UnsupportedSecurity:
        return GetText("UnsupportedSecurityError", "The file is encrypted with an unsupported method.");
      case PdfFailureReason.PageUnavailable:
        return GetText("PageUnavailableError", "A page of the document could not be read.");
      case PdfFailureReason.WriteFailed:
        return GetText("WriteFailedError", "The file could not be written. Check that the folder is writable and the file is not open in another program.");
      case PdfFailureReason.ImageUnreadable:
        return GetText("ImageUnreadableError", "The image could not be read. Supported formats: JPEG, PNG, BMP, GIF and TIFF.");
      case PdfFailureReason.FontUnavailable:
        return GetText("FontUnavailableError", "The Arial font was not found in Windows. Turn off the font replacement or install the font.");
      // Any reason not listed above gets the text for a damaged or non-PDF file.
      default:
        return GetText("InvalidFormatError", "The file is not a PDF document or it is damaged.");
    }
  }

  private sealed class RenderedPage
  {
    public RenderedPage(ImageSource image, PdfPageSize pageSize)
    {
      Image = image;
      PageSize = pageSize;
    }

    public ImageSource Image { get; }

    public PdfPageSize PageSize { get; }
  }
}
