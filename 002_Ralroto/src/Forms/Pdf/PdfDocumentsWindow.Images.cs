/*
 * Adds pictures to PDF documents in three ways: as new pages, as images placed on the selected
 * pages of the shown file, and as watermarks held by the document service for all files. Each path
 * asks for files with AskImageFiles and loads them through LoadImagesAsync under the busy state,
 * then changes either the current document or the service's watermark set. Commands that await
 * loading remember which file was shown and skip the change if the user switched files meanwhile.
 * Watermark changes go through OnWatermarksChanged, which refreshes flags, renders and overlays
 * for every file; page image changes notify only the shown document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using ralroto.Forms.Common;
using ralroto.Models.Pdf;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf;

/// <summary>
/// Изображения на страницах PDF и водяные знаки.
/// </summary>
public partial class PdfDocumentsWindow
{
  private async void InsertImagePagesMenuItem_Click(object sender, RoutedEventArgs e)
  {
    if (_isBusy || _currentFile == null)
      return;

    // Captured before the dialog and loading; the insert below runs only if this is still the
    // shown file once loading ends.
    PdfDocumentListItem target_file = _currentFile;
    string[] file_paths = AskImageFiles(GetText("InsertImagePagesDialogTitle", "Choose images to insert as pages"));
    if (file_paths.Length == 0)
      return;

    // CreateImagePage turns each loaded image into a page on the worker thread.
    List<PdfPageReference> pages = await LoadImagesAsync(file_paths, _documentService.CreateImagePage);
    if (pages.Count > 0 && target_file == _currentFile)
    {
      // GetInsertionIndex puts the new pages after the last selected page, or at the end when no
      // page is selected; the new pages are then selected.
      _currentFile.Document.InsertPages(GetInsertionIndex(), pages);
      SelectPages(new HashSet<PdfPageReference>(pages));
    }

    // This also runs when nothing was inserted because the shown file changed or no image loaded.
    _documentService.ReleaseUnusedSources(GetDocuments());
  }

  private async void AddPageImagesMenuItem_Click(object sender, RoutedEventArgs e)
  {
    if (_isBusy || _currentFile == null)
      return;

    PdfDocumentListItem target_file = _currentFile;
    // Sorted so that the first placement returned belongs to the lowest selected page.
    List<int> page_indexes = GetSelectedPageIndexes().OrderBy(index => index).ToList();
    if (page_indexes.Count == 0)
      return;

    string[] file_paths = AskImageFiles(GetText("AddPageImagesDialogTitle", "Choose images to add to the selected pages"));
    if (file_paths.Length == 0)
      return;

    // The identity converter keeps the loaded sources as they are, because placements are created
    // per page later.
    List<PdfImageSource> images = await LoadImagesAsync(file_paths, image => image);
    if (images.Count == 0 || target_file != _currentFile)
      return;

    // Both page_indexes and images are known to be non-empty here, which AddImagesToPages needs in
    // order to return a first placement.
    PdfImagePlacement first_placement = AddImagesToPages(page_indexes, images);
    SelectImageOnPage(_currentFile.Document.FindImagePage(first_placement), first_placement);
  }

  /// <summary>
  /// Добавляет картинки на каждую из выбранных страниц и возвращает первую добавленную.
  /// </summary>
  private PdfImagePlacement AddImagesToPages(IEnumerable<int> pageIndexes, IReadOnlyList<PdfImageSource> images)
  {
    PdfImagePlacement? first_placement = null;
    foreach (int page_index in pageIndexes)
    {
      // Each page gets new placements from CreatePageImage for every image rather than sharing one
      // object across pages.
      PdfPageReference page = _currentFile!.Document.Pages[page_index];
      List<PdfImagePlacement> placements = images.Select(image => _documentService.CreatePageImage(page, image)).ToList();
      _currentFile.Document.AddImages(page_index, placements);
      first_placement ??= placements[0];
    }

    // Never null, because callers pass at least one page and one image.
    return first_placement!;
  }

  private async void AddWatermarksMenuItem_Click(object sender, RoutedEventArgs e)
  {
    if (_isBusy || _files.Count == 0)
      return;

    string[] file_paths = AskImageFiles(GetText("AddWatermarksDialogTitle", "Choose watermark images"));
    if (file_paths.Length == 0)
      return;

    List<PdfImageSource> images = await LoadImagesAsync(file_paths, image => image);
    if (images.Count == 0)
      return;

    // Watermarks are sized against one reference page: the active page, else the first page of the
    // shown file, else A4 portrait.
    PdfPageSize reference_page = GetWatermarkReferencePage();
    List<PdfImagePlacement> watermarks = images.Select(image => _documentService.Watermarks.Add(image, reference_page)).ToList();
    OnWatermarksChanged();

    // Selecting the newest watermark needs a page to show it on, so this step is skipped when no
    // page is active.
    if (_activePage != null)
      SelectImageOnPage(_activePage, watermarks.Last());
  }

  private PdfPageSize GetWatermarkReferencePage()
  {
    PdfPageReference? page = _activePage ?? _currentFile?.Document.Pages.FirstOrDefault();
    return page != null ? _documentService.GetPageSize(page) : PdfPageFormat.A4.PortraitSize;
  }

  private string[] AskImageFiles(string title)
  {
    OpenFileDialog dialog = new OpenFileDialog()
    {
      Title = title,
      Filter = GetText("ImageFileFilter", "Images (*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff)|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff"),
      Multiselect = true,
      CheckFileExists = true,
    };
    return dialog.ShowDialog(HostWindow) == true ? dialog.FileNames : Array.Empty<string>();
  }

  /// <summary>
  /// Загружает картинки по одной; неудачи собираются и показываются одним окном в конце.
  /// </summary>
  private async Task<List<T>> LoadImagesAsync<T>(IEnumerable<string> filePaths, Func<PdfImageSource, T> convert)
  {
    List<T> results = new List<T>();
    List<KeyValuePair<string, PdfDocumentException>> failures = new List<KeyValuePair<string, PdfDocumentException>>();
    await RunBusyAsync(GetText("AddingImagesStatus", "Adding images…"), async () =>
    {
      foreach (string filePath in filePaths)
      {
        try
        {
          // Loading and the caller's conversion both run on a worker thread, one file at a time; a
          // PdfDocumentException marks only that file as failed.
          results.Add(await Task.Run(() => convert(_documentService.LoadImage(filePath))));
        }
        catch (PdfDocumentException exception)
        {
          failures.Add(new KeyValuePair<string, PdfDocumentException>(filePath, exception));
        }
      }
    });
    // Failures are shown in one dialog after the busy state ends; results holds only the files
    // that loaded.
    ShowOpenFailures(failures);
    return results;
  }

  private void NotifySelectedImageChanged()
  {
    if (_selectedImage == null)
      return;

    // A watermark belongs to the service rather than to a document, so its change updates every
    // file; a page image notifies only the shown document.
    if (_documentService.Watermarks.Contains(_selectedImage))
    {
      _documentService.Watermarks.NotifyChanged();
      OnWatermarksChanged();
      return;
    }

    _currentFile?.Document.NotifyImageChanged(_selectedImage);
    UpdatePageOverlays();
  }

  /// <summary>
  /// Приводит вид в соответствие с водяными знаками, независимо от того, какие из них изменились.
  /// </summary>
  private void OnWatermarksChanged()
  {
    // Every file is checked again because a watermark change can affect all of them.
    foreach (PdfDocumentListItem file in _files)
      file.HasPendingWatermarks = _documentService.Watermarks.HasPending(file.Document);

    // RenderPagesAsync redraws only pages whose render stamp differs, and the stamp includes
    // Watermarks.Version.
    RenderPagesAsync();
    RefreshThumbnails();
    UpdatePageOverlays();
    // With a selection, the image list is hidden; it is reloaded through LoadPageSettings once the
    // selection is cleared.
    if (!HasSelection)
      LoadPageImagesList();

    UpdateState();
  }

  private void DeleteSelectedImage()
  {
    PdfImagePlacement image = _selectedImage!;
    // Remove returns true only for a watermark, which then needs every file redrawn; otherwise the
    // image is taken off the shown document.
    if (_documentService.Watermarks.Remove(image))
    {
      // The selection is cleared first, so OnWatermarksChanged sees no selection and reloads the
      // image list.
      ClearSelection();
      OnWatermarksChanged();
    }
    else
    {
      _currentFile?.Document.RemoveImage(image);
      ClearSelection();
    }
  }
}
