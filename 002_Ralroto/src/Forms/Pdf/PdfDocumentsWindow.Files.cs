/*
 * Manages the list of open PDF files: picking or dropping them, opening them on worker threads,
 * removing and reordering them, and reacting to changes in their documents. Both the dialog and
 * drag-and-drop go through OpenFilePathsAsync, which wraps AddFilesAsync in RunBusyAsync and then
 * refreshes thumbnails. AddFilesAsync turns each opened document into a list item through
 * AddFileItem, which subscribes Document_Changed. RemoveFiles detaches that handler and tells the
 * service which documents remain. Selection in FileList decides the shown file through
 * ShowDocumentPages, and Document_Changed rebuilds page items only for that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ralroto.Services;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf;

/// <summary>
/// Работа со списком файлов: открытие, сохранение, склейка.
/// </summary>
public partial class PdfDocumentsWindow
{
  private async void OpenFilesMenuItem_Click(object sender, RoutedEventArgs e)
  {
    await OpenFilesAsync();
  }

  private async Task OpenFilesAsync()
  {
    // The busy check comes before the dialog, so no file dialog opens while another action is
    // running.
    if (_isBusy)
      return;

    await OpenFilePathsAsync(AskFilesToOpen());
  }

  private async Task OpenFilePathsAsync(string[] filePaths)
  {
    // An empty array, from a cancelled dialog or a drop with no PDF files, does nothing.
    if (_isBusy || filePaths.Length == 0)
      return;

    await RunBusyAsync(GetText("OpeningStatus", "Opening files…"), () => AddFilesAsync(filePaths));
    // Thumbnails are refreshed after the busy state has been cleared.
    RefreshThumbnails();
  }

  private string[] AskFilesToOpen()
  {
    OpenFileDialog dialog = new OpenFileDialog()
    {
      Title = GetText("OpenFilesDialogTitle", "Open PDF files"),
      Filter = GetPdfFileFilter(),
      Multiselect = true,
      CheckFileExists = true,
    };
    return dialog.ShowDialog(HostWindow) == true ? dialog.FileNames : Array.Empty<string>();
  }

  private async Task AddFilesAsync(IEnumerable<string> filePaths)
  {
    List<KeyValuePair<string, PdfDocumentException>> failures = new List<KeyValuePair<string, PdfDocumentException>>();
    PdfDocumentListItem? first_added_item = null;
    // Files open one after another, each on a worker thread. A PdfDocumentException for one path
    // is recorded and the other paths still open; other exception types are not caught here.
    foreach (string filePath in filePaths)
    {
      try
      {
        PdfEditableDocument document = await Task.Run(() => _documentService.OpenDocument(filePath));
        PdfDocumentListItem item = AddFileItem(document);
        first_added_item ??= item;
      }
      catch (PdfDocumentException exception)
      {
        failures.Add(new KeyValuePair<string, PdfDocumentException>(filePath, exception));
      }
    }

    // Only the first successfully added file is selected, and only when no file is shown yet, so
    // opening more files keeps the present view.
    if (_currentFile == null && first_added_item != null)
      FileList.SelectedItem = first_added_item;

    ShowOpenFailures(failures);
  }

  private PdfDocumentListItem AddFileItem(PdfEditableDocument document)
  {
    PdfDocumentListItem item = new PdfDocumentListItem(document);
    item.PageCountText = GetPageCountText(item);
    item.HasPendingWatermarks = _documentService.Watermarks.HasPending(document);
    // Subscribed here and detached in RemoveFiles and Dispose.
    document.Changed += Document_Changed;
    _files.Add(item);
    UpdateState();
    return item;
  }

  internal static string GetPdfFileFilter()
  {
    return GetText("PdfFileFilter", "PDF documents (*.pdf)|*.pdf");
  }

  private static string GetPageCountText(PdfDocumentListItem item)
  {
    return FormatText("PageCountText", "Pages: {0}", item.Document.Pages.Count);
  }

  private void FileList_PreviewFileDrag(object sender, DragEventArgs e)
  {
    if (!e.Data.GetDataPresent(DataFormats.FileDrop))
      return;

    // Copy is offered only when at least one dropped path ends in .pdf and no action is running;
    // otherwise the drop is refused.
    bool can_open = !_isBusy && GetDroppedPdfPaths(e.Data).Length > 0;
    e.Effects = can_open ? DragDropEffects.Copy : DragDropEffects.None;
    e.Handled = true;
  }

  private async void FileList_PreviewDrop(object sender, DragEventArgs e)
  {
    if (!e.Data.GetDataPresent(DataFormats.FileDrop))
      return;

    e.Handled = true;
    await OpenFilePathsAsync(GetDroppedPdfPaths(e.Data));
  }

  private static string[] GetDroppedPdfPaths(IDataObject data)
  {
    // The extension comparison ignores case: "Scan.PDF" is kept and "scan.png" is dropped. Drop
    // data that is not a string array gives an empty result.
    return (data.GetData(DataFormats.FileDrop) as string[] ?? Array.Empty<string>()).Where(path => string.Equals(Path.GetExtension(path), ".pdf", StringComparison.OrdinalIgnoreCase)).ToArray();
  }

  private void RemoveFilesMenuItem_Click(object sender, RoutedEventArgs e)
  {
    RemoveFiles(GetSelectedFiles());
  }

  private void ClearListMenuItem_Click(object sender, RoutedEventArgs e)
  {
    RemoveFiles(_files.ToList());
  }

  private void RemoveFiles(List<PdfDocumentListItem> items)
  {
    // Only the items being removed are checked for unsaved changes; if the user declines, nothing
    // is removed.
    if (_isBusy || items.Count == 0 || !ConfirmDiscardChanges(items))
      return;

    foreach (PdfDocumentListItem item in items)
    {
      // Detaching first keeps later Changed events of a removed document from reaching the window.
      item.Document.Changed -= Document_Changed;
      _files.Remove(item);
    }

    // The documents still in the list are passed, so the service knows what is in use after the
    // removal.
    _documentService.ReleaseUnusedSources(GetDocuments());
    UpdateState();
  }

  private List<PdfDocumentListItem> GetSelectedFiles()
  {
    return FileList.SelectedItems.Cast<PdfDocumentListItem>().ToList();
  }

  private List<PdfEditableDocument> GetDocuments()
  {
    return _files.Select(item => item.Document).ToList();
  }

  /// <summary>
  /// Called by the ListBoxDragReorder attached to FileList; the moved item is reselected so the
  /// selection follows it.
  /// </summary>
  private void MoveFile(int fromIndex, int toIndex)
  {
    if (_isBusy)
      return;

    _files.Move(fromIndex, toIndex);
    FileList.SelectedItem = _files[toIndex];
  }

  private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    // With multi-select, the last newly added item becomes the shown file. If the change only
    // removed items and the shown file is no longer selected, the view falls back to SelectedItem,
    // which is null when nothing remains and then clears the page view.
    PdfDocumentListItem? newlySelected = e.AddedItems.OfType<PdfDocumentListItem>().LastOrDefault();
    if (newlySelected != null)
      ShowDocumentPages(newlySelected);
    else if (!FileList.SelectedItems.Contains(_currentFile))
      ShowDocumentPages(FileList.SelectedItem as PdfDocumentListItem);

    UpdateState();
  }

  private void Document_Changed(object sender, EventArgs e)
  {
    // If Changed is raised off the UI thread, the handler runs itself again synchronously through
    // the Dispatcher before it touches collections or controls.
    if (!Dispatcher.CheckAccess())
    {
      Dispatcher.Invoke(() => Document_Changed(sender, e));
      return;
    }

    // Items are looked up by document reference, and a sender no longer in the list is ignored.
    PdfDocumentListItem? item = _files.FirstOrDefault(file => file.Document == sender);
    if (item == null)
      return;

    item.HasPendingWatermarks = _documentService.Watermarks.HasPending(item.Document);
    item.NotifyDocumentChanged();
    item.PageCountText = GetPageCountText(item);
    // Only the shown file needs its page items rebuilt. The current page selection is passed so
    // that it survives a changed page list, and any selection that points to vanished pages or
    // objects is then dropped.
    if (item == _currentFile)
    {
      RebuildPageItems(GetSelectedPageReferences());
      ClearUnavailableSelection();
    }
    RefreshThumbnails();
    UpdateState();
  }
}
