/*
 * Handles clicks and drags on the rendered pages and the panel that edits a selected page element.
 * GetPageClick converts a position in the PageImageArea element from pixels to page points with
 * the origin at the bottom-left. Images are hit-tested first, then text and lines from the page
 * content. Selection is held in _activePage plus at most one of _selectedImage or
 * _selectedElementEdit, which are only assigned through SetSelection so that the panel and
 * overlays follow. A drag starts on mouse down over the selection, moves it on each mouse move and
 * is committed once in FinishDrag; element edits reach the document through CommitSelectedElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ralroto.Models.Pdf;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf;

/// <summary>
/// Выбор и перетаскивание графических объектов на странице предпросмотра.
/// </summary>
public partial class PdfDocumentsWindow
{
  /// <summary>
  /// PDF points per millimetre: 72 points per inch divided by 25.4 mm per inch, so 10 mm is about
  /// 28.35 points.
  /// </summary>
  private const double PointsPerMillimetre = 2.834645669291339;

  private async void PageList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
  {
    // A release that ends a drag commits the drag and is consumed, so it is not also handled as a
    // click.
    if (_drag != null)
    {
      FinishDrag();
      e.Handled = true;
      return;
    }

    PageClick? click = GetPageClick(e);
    if (_isBusy || click == null)
      return;

    // Images take priority: an image at the point is selected even when text lies beneath it.
    PdfImagePlacement? image = PdfImageLayout.FindImageAt(_documentService.GetPageImages(click.Item.Page), click.PageSize, click.Item.Page.LayoutKey, click.PagePoint);
    if (image != null)
    {
      SelectImageOnPage(click.Item.Page, image);
      return;
    }

    // The page becomes active before the asynchronous search, and the result is applied only if no
    // later click changed _activePage meanwhile.
    _activePage = click.Item.Page;
    PdfElementView? element = await FindElementAtAsync(click);
    if (_activePage == click.Item.Page)
      SelectElement(element?.Element);
  }

  /// <summary>
  /// Ищет текст или линию на странице в пределах нескольких пикселей от указателя.
  /// </summary>
  private async Task<PdfElementView?> FindElementAtAsync(PageClick click)
  {
    PdfPageReference page = click.Item.Page;
    try
    {
      // The page content is read on a worker thread and the result discarded. A
      // PdfDocumentException or ObjectDisposedException is logged and counts as no hit.
      await Task.Run(() => _documentService.GetPageContent(page));
    }
    catch (Exception exception) when (exception is PdfDocumentException || exception is ObjectDisposedException)
    {
      System.Diagnostics.Trace.TraceWarning("[PDFMODE-002] Could not read the elements of a PDF page. " + exception.Message);
      return null;
    }

    // The tolerance is HitTolerancePixels converted to page points, so the clickable margin stays
    // four screen pixels at any page size.
    return PdfElementHitTest.FindAt(_documentService.GetElementViews(page), click.PagePoint, GetHitTolerance(click.PageSize));
  }

  private double GetHitTolerance(PdfPageSize page)
  {
    return HitTolerancePixels * GetPointsPerPixel(page);
  }

  private double GetPointsPerPixel(PdfPageSize page)
  {
    // Points per screen pixel, from the longer page side and PageSize. An 842-point-tall page
    // shown at 260 pixels gives about 3.24, so the 4-pixel tolerance is about 12.95 points. Values
    // of PageSize below 1 are treated as 1.
    return Math.Max(page.Width, page.Height) / Math.Max(1, PageSize);
  }

  private PageClick? GetPageClick(MouseEventArgs e)
  {
    // Returns null when the event did not come from inside a page image area.
    return FindPageImageArea(e.OriginalSource as DependencyObject) is var area && area != null
      ? GetPageClick(area, e)
      : null;
  }

  private static PageClick? GetPageClick(FrameworkElement area, MouseEventArgs e)
  {
    // A click needs a page item with a known PageSize and an area with a real size; otherwise the
    // scaling below would divide by zero or have no page to scale to.
    if (area.DataContext is not PdfPageListItem item || item.PageSize == null || area.ActualWidth <= 0 || area.ActualHeight <= 0)
      return null;

    PdfPageSize page_size = item.PageSize.Value;
    Point area_point = e.GetPosition(area);
    // Pixels map linearly onto the page, and Y is flipped because page coordinates grow upward. A
    // click at (50, 70) in a 200 × 283 area on a 595 × 842 page gives x = 148.75 and y ≈ 633.7.
    double x = area_point.X / area.ActualWidth * page_size.Width;
    double y = (1 - area_point.Y / area.ActualHeight) * page_size.Height;
    return new PageClick(area, item, page_size, new Point(x, y));
  }

  private static FrameworkElement? FindPageImageArea(DependencyObject? element)
  {
    while (element != null)
    {
      if (element is FrameworkElement frameworkElement && frameworkElement.Name == PageImageAreaName)
        return frameworkElement;

      // Content elements such as Run inside a TextBlock are not Visuals, so the walk uses the
      // logical tree for them.
      element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
    }

    return null;
  }

  private void SelectImageOnPage(PdfPageReference page, PdfImagePlacement image)
  {
    _activePage = page;
    SelectImage(image);
  }

  private void SelectImage(PdfImagePlacement image)
  {
    SetSelection(image, null);
  }

  private void SelectElement(PdfPageElement? element)
  {
    // If the page already has an edit for the element, it is reused, so earlier moves and text
    // changes show. Otherwise a fresh edit is made, and it reaches the document only through
    // CommitSelectedElement.
    PdfElementEdit? edit = element == null || _activePage == null ? null : _activePage.FindElementEdit(element) ?? new PdfElementEdit(element);
    SetSelection(null, edit);
  }

  private void ClearSelection()
  {
    SetSelection(null, null);
  }

  /// <summary>
  /// Setting both fields together keeps at most one object selected. Every call refreshes the panel
  /// and overlays.
  /// </summary>
  private void SetSelection(PdfImagePlacement? image, PdfElementEdit? elementEdit)
  {
    _selectedImage = image;
    _selectedElementEdit = elementEdit;
    ShowSettingsSection();
    UpdatePageOverlays();
  }

  /// <summary>
  /// Убирает выделение, если выделенный объект больше не существует.
  /// </summary>
  private void ClearUnavailableSelection()
  {
    // The active page is dropped when it is no longer in the shown document, for example after
    // page deletion, which makes any selection on it unavailable too.
    if (_activePage != null && !(_currentFile?.Document.Pages.Contains(_activePage) ?? false))
      _activePage = null;

    bool isImageUnavailable = _selectedImage != null &&
      (_activePage == null || !_documentService.GetPageImages(_activePage).Contains(_selectedImage));
    // A selected element whose edit is marked deleted can no longer be shown or moved.
    bool isElementUnavailable = _selectedElementEdit != null && (_activePage == null || _selectedElementEdit.IsDeleted);
    if (isImageUnavailable || isElementUnavailable)
      ClearSelection();
  }

  private void UpdatePageOverlays()
  {
    // Every page item is reassigned, and CreateOverlay returns null for all pages but the active
    // one.
    foreach (PdfPageListItem item in _pages)
      item.Overlay = CreateOverlay(item);
  }

  private PdfPageOverlay? CreateOverlay(PdfPageListItem item)
  {
    if (item.Page != _activePage || item.PageSize == null)
      return null;

    PdfPageSize page = item.PageSize.Value;
    if (_selectedImage != null)
    {
      // The image frame is computed for the rendered page size and the page's LayoutKey, and its
      // first corner anchors the overlay.
      IReadOnlyList<Point> corners = PdfImageLayout.GetFrame(_selectedImage, page, item.Page.LayoutKey).GetCorners();
      return PdfPageOverlay.Create(page, corners, corners[0], GetPointsPerPixel(page));
    }

    PdfElementView? view = GetSelectedElementView();
    // Element overlays are anchored at the left and top of the element's bounds.
    return view == null ? null : PdfPageOverlay.Create(page, view.Corners, new Point(view.Bounds.Left, view.Bounds.Top), GetPointsPerPixel(page));
  }

  private PdfElementView? GetSelectedElementView()
  {
    if (_selectedElementEdit == null || _activePage == null)
    {
      return null;
    }

    // The view uses the page content's geometry for the page's TargetSize, which
    // MoveSelectedElement also uses.
    PdfPageGeometry geometry = _documentService.GetPageContent(_activePage).GetGeometry(_activePage.TargetSize);
    return new PdfElementView(_selectedElementEdit.Element, _selectedElementEdit, geometry);
  }

  private void DeleteSelection()
  {
    if (_isBusy)
      return;

    if (_selectedImage != null)
      DeleteSelectedImage();
    else if (_selectedElementEdit != null)
      DeleteSelectedElement();
  }

  private void DeleteSelectionButton_Click(object sender, RoutedEventArgs e)
  {
    DeleteSelection();
  }

  private void CloseSelectionButton_Click(object sender, RoutedEventArgs e)
  {
    ClearSelection();
  }

  private bool HasSelection => _selectedImage != null || _selectedElementEdit != null;

  /// <summary>
  /// Values are filled inside RunLoadingSettings, so the inputs' change handlers do not write them
  /// back as edits.
  /// </summary>
  private void LoadElementSettings()
  {
    PdfElementView? view = GetSelectedElementView();
    if (view == null)
    {
      return;
    }

    PdfElementEdit edit = _selectedElementEdit!;
    bool isText = edit.Element.Type == PdfPageElementType.Text;
    ElementNameText.Text = GetElementName(edit.Element);
    ElementTextPanel.Visibility = isText ? Visibility.Visible : Visibility.Collapsed;
    RunLoadingSettings(() =>
    {
      ShowElementPosition(view);
      ElementTextBox.Text = isText ? edit.CurrentText : "";
      SystemFontCheckBox.IsChecked = edit.UsesSystemFont;
    });
  }

  private void ShowElementPosition(PdfElementView view)
  {
    RunLoadingSettings(() =>
    {
      // Bounds in points are shown in millimetres: 28.35 points display as 10.00.
      ElementXInput.Value = (decimal)(view.Bounds.Left / PointsPerMillimetre);
      ElementYInput.Value = (decimal)(view.Bounds.Top / PointsPerMillimetre);
    });
  }

  /// <summary>
  /// Перемещает элемент в положение, заданное в полях.
  /// </summary>
  private void ElementPositionInput_ValueChanged(object sender, EventArgs e)
  {
    if (_isLoadingSettings || _selectedElementEdit == null)
      return;

    PdfElementView view = GetSelectedElementView()!;
    // The inputs hold an absolute position, so the move is the difference from the current bounds.
    // Typing X = 20 mm when the left edge is 28.35 points moves by 56.69 − 28.35 = 28.35 points.
    Vector display_offset = new Vector(
      (double)ElementXInput.Value * PointsPerMillimetre - view.Bounds.Left,
      (double)ElementYInput.Value * PointsPerMillimetre - view.Bounds.Top
    );
    MoveSelectedElement(display_offset);
    CommitSelectedElement();
  }

  private void MoveSelectedElement(Vector displayOffset)
  {
    PdfPageGeometry geometry = _documentService.GetPageContent(_activePage!).GetGeometry(_activePage!.TargetSize);
    // The display offset is converted to a page vector by the page geometry before it adds to
    // Offset.
    _selectedElementEdit!.Offset += geometry.ToPageVector(displayOffset);
  }

  private void ElementTextBox_TextChanged(object sender, TextChangedEventArgs e)
  {
    if (_isLoadingSettings || _selectedElementEdit == null)
      return;

    string text = ElementTextBox.Text ?? "";
    // Text equal to the original is stored as null, so typing the original text back removes the
    // text change.
    _selectedElementEdit.NewText = text == _selectedElementEdit.Element.Text ? null : text;
    CommitSelectedElement();
  }

  private void SystemFontCheckBox_Click(object sender, RoutedEventArgs e)
  {
    if (_selectedElementEdit == null)
      return;

    _selectedElementEdit.UsesSystemFont = SystemFontCheckBox.IsChecked == true;
    CommitSelectedElement();
  }

  private void CommitSelectedElement()
  {
    // Nothing is written unless a file, an active page and an element edit are all present.
    if (_currentFile == null || _activePage == null || _selectedElementEdit == null)
      return;

    _currentFile.Document.UpdateElementEdit(_activePage, _selectedElementEdit);
    UpdatePageOverlays();
  }

  private void DeleteSelectedElement()
  {
    // Deletion is an edit flag rather than a removal, so the element stays in the change list and
    // can be restored.
    _selectedElementEdit!.IsDeleted = true;
    CommitSelectedElement();
    ClearSelection();
  }

  private void LoadPageChangesList()
  {
    RunLoadingSettings(() =>
    {
      PageChangesList.Items.Clear();
      if (_activePage == null)
        return;

      // Each stored edit is listed with its description and kept in Tag for restoring.
      foreach (PdfElementEdit edit in _activePage.ElementEdits)
        PageChangesList.Items.Add(CreateListItem(GetChangeDescription(edit), edit));
    });
    // Restore stays disabled until an entry is picked.
    RestoreElementButton.IsEnabled = false;
  }

  private void PageChangesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    PdfElementEdit? edit = (PageChangesList.SelectedItem as ListBoxItem)?.Tag as PdfElementEdit;
    RestoreElementButton.IsEnabled = edit != null;
    // Any entry can be restored, but a deleted element is not selected on the page.
    if (_isLoadingSettings || edit == null || edit.IsDeleted)
      return;

    SelectElement(edit.Element);
  }

  private void RestoreElementButton_Click(object sender, RoutedEventArgs e)
  {
    PdfElementEdit? edit = (PageChangesList.SelectedItem as ListBoxItem)?.Tag as PdfElementEdit;
    if (_isBusy || edit == null || _currentFile == null || _activePage == null)
      return;

    // The panel is reloaded after the revert so it shows the remaining edits.
    _currentFile.Document.RevertElementEdit(_activePage, edit);
    ShowSettingsSection();
  }

  private string GetChangeDescription(PdfElementEdit edit)
  {
    string name = GetElementName(edit.Element);
    // Checks run from deleted, to moved with changed text, to one of them; an edit that is neither
    // moved nor text-changed falls into the text changed wording.
    if (edit.IsDeleted)
      return FormatText("ElementDeletedFormat", "{0}: deleted", name);

    if (edit.IsMoved && edit.IsTextChanged)
      return FormatText("ElementMovedAndTextChangedFormat", "{0}: moved, text changed", name);

    return edit.IsMoved
      ? FormatText("ElementMovedFormat", "{0}: moved", name)
      : FormatText("ElementTextChangedFormat", "{0}: text changed", name);
  }

  private static string GetElementName(PdfPageElement element)
  {
    switch (element.Type)
    {
      case PdfPageElementType.Text:
        return FormatText("ElementTextFormat", "Text «{0}»", GetTextPreview(element.Text));
      case PdfPageElementType.Image:
        return GetText("ElementImageName", "Image");
      case PdfPageElementType.Shading:
        return GetText("ElementShadingName", "Gradient fill");
      default:
        return GetText("ElementPathName", "Line or shape");
    }
  }

  private const int ElementTextPreviewLength = 30;

  private static string GetTextPreview(string? text)
  {
    string clean = (text ?? "").Trim();
    // Whitespace is trimmed, and text longer than 30 characters keeps its first 30 plus an
    // ellipsis; a 45-character line shows 30.
    return clean.Length <= ElementTextPreviewLength ? clean : clean.Substring(0, ElementTextPreviewLength) + "…";
  }

  private void PageList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
  {
    PageClick? click = GetPageClick(e);
    // A drag starts only on the active page over the current selection; other presses go on to
    // normal list handling.
    if (_isBusy || click == null || click.Item.Page != _activePage || !IsSelectionAt(click))
      return;

    _drag = new DragState(click.Area, click.PagePoint);
    // Capturing the mouse keeps move and up events coming even when the pointer leaves the page
    // image.
    click.Area.CaptureMouse();
    e.Handled = true;
  }

  private void PageList_PreviewMouseMove(object sender, MouseEventArgs e)
  {
    if (_drag == null)
    {
      // Without a drag, moves only update the move cursor.
      UpdateMoveCursor(e);
      return;
    }

    e.Handled = true;
    // If the left button is no longer held, the drag ends here as if it had been released.
    if (e.LeftButton != MouseButtonState.Pressed)
    {
      FinishDrag();
      return;
    }

    // Positions are read against the area where the drag began.
    PageClick? click = GetPageClick(_drag.Area, e);
    if (click == null)
      return;

    // The offset is measured from the previous move, not from the start, so each step adds only
    // its own delta; near-zero steps are skipped.
    Vector offset = click.PagePoint - _drag.LastPoint;
    _drag.LastPoint = click.PagePoint;
    if (offset.LengthSquared < 1e-12)
      return;

    MoveSelection(offset, click.PageSize);
    _drag.IsMoved = true;
    // Only the overlay is refreshed while dragging; the document or the watermarks are notified
    // once, in FinishDrag.
    UpdatePageOverlays();
  }

  private void FinishDrag()
  {
    DragState drag = _drag!;
    // The drag is cleared before capture is released, so any handler raised by the release sees no
    // drag in progress.
    _drag = null;
    drag.Area.ReleaseMouseCapture();
    // A press and release without movement changes nothing.
    if (!drag.IsMoved)
      return;

    if (_selectedImage != null)
      NotifySelectedImageChanged();
    else
      CommitSelectedElement();

    // Reloading the panel makes the position inputs show where the object was dropped.
    ShowSettingsSection();
  }

  private void MoveSelection(Vector offset, PdfPageSize page)
  {
    if (_selectedImage != null)
    {
      // Image positions are percentages of the page: a 59.5-point move on a 595-point-wide page
      // adds 10 to XPercent.
      _selectedImage.XPercent += offset.X / page.Width * 100;
      _selectedImage.YPercent += offset.Y / page.Height * 100;
    }
    else if (_selectedElementEdit != null)
    {
      MoveSelectedElement(offset);
    }
  }

  private bool IsSelectionAt(PageClick click)
  {
    if (_selectedImage != null)
    {
      // Images set to a random position on each page cannot be dragged.
      return !_selectedImage.IsRandomPosition &&
             PdfImageLayout.GetFrame(_selectedImage, click.PageSize, click.Item.Page.LayoutKey).Contains(click.PagePoint);
    }

    PdfElementView? view = GetSelectedElementView();
    return view != null && PdfElementHitTest.FindAt(new[] { view }, click.PagePoint, GetHitTolerance(click.PageSize)) != null;
  }

  private void UpdateMoveCursor(MouseEventArgs e)
  {
    // Hit-testing runs only with a selection, but the area is still looked up so its cursor can be
    // reset.
    PageClick? click = HasSelection ? GetPageClick(e) : null;
    FrameworkElement? area = click?.Area ?? FindPageImageArea(e.OriginalSource as DependencyObject);
    if (area == null)
      return;

    bool canMove = click != null && click.Item.Page == _activePage && IsSelectionAt(click);
    area.Cursor = canMove ? Cursors.SizeAll : null;
  }

  /// <summary>
  /// A pointer position resolved to a page: the area it was over, the page item, the rendered page
  /// size and the point in page coordinates.
  /// </summary>
  private sealed class PageClick
  {
    public PageClick(FrameworkElement area, PdfPageListItem item, PdfPageSize pageSize, Point pagePoint)
    {
      Area = area;
      Item = item;
      PageSize = pageSize;
      PagePoint = pagePoint;
    }

    public FrameworkElement Area { get; }

    public PdfPageListItem Item { get; }

    public PdfPageSize PageSize { get; }

    public Point PagePoint { get; }
  }

  /// <summary>
  /// State of one drag: the captured area, the last page point seen and whether anything has moved.
  /// </summary>
  private sealed class DragState
  {
    public DragState(FrameworkElement area, Point startPoint)
    {
      Area = area;
      LastPoint = startPoint;
    }

    public FrameworkElement Area { get; }

    public Point LastPoint { get; set; }

    public bool IsMoved { get; set; }
  }
}
