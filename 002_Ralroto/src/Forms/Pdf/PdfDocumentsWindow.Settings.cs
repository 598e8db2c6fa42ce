/*
 * Drives the properties panel, which shows one of three sections: settings of the selected image,
 * settings of the selected page element, or the size, image list and change list of the selected
 * pages. ShowSettingsSection picks the section from the current selection and loads its values.
 * All loading goes through RunLoadingSettings, which raises _isLoadingSettings so the controls'
 * change handlers do not write the values back. User edits flow the other way: page sizes go to
 * the shown document through SetSelectedPagesSize, and image edits are copied onto the selected
 * placement and announced through NotifySelectedImageChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Models.Pdf;
using ralroto.Services.Pdf;

namespace ralroto.Forms.Pdf;

/// <summary>
/// Размеры, ориентация и изображения на выбранных страницах.
/// </summary>
public partial class PdfDocumentsWindow
{
  private const int SettingsDecimalPlaces = 2;
  private const int PageSizeDecimalPlaces = 1;
  private bool _isLoadingSettings;

  private void InitializeSettingsPanel()
  {
    // Named formats are inserted just before the custom size item in the order of
    // PdfPageFormat.All; the index moves on after each insert.
    int anchor_index = PageFormatComboBox.Items.IndexOf(CustomPageFormatItem);
    foreach (PdfPageFormat format in PdfPageFormat.All)
    {
      PageFormatComboBox.Items.Insert(anchor_index++, new ComboBoxItem()
      {
        Content = format.Name,
        Tag = format,
      });
    }

    // Page and element inputs are in millimetres and image inputs in percent and degrees, as their
    // labels state.
    PageWidthInput.Configure(new decimal(10), new decimal(5000), 1, PageSizeDecimalPlaces, new decimal(210));
    PageHeightInput.Configure(new decimal(10), new decimal(5000), 1, PageSizeDecimalPlaces, new decimal(297));
    ImageXInput.Configure(new decimal(-1000), new decimal(1000), 1, SettingsDecimalPlaces, 0);
    ImageYInput.Configure(new decimal(-1000), new decimal(1000), 1, SettingsDecimalPlaces, 0);
    ImageWidthInput.Configure(new decimal(0.1), new decimal(1000), 1, SettingsDecimalPlaces, new decimal(30));
    ImageHeightInput.Configure(new decimal(0.1), new decimal(1000), 1, SettingsDecimalPlaces, new decimal(30));
    ImageRotationInput.Configure(new decimal(-360), new decimal(360), 15, SettingsDecimalPlaces, 0);
    ElementXInput.Configure(new decimal(-10000), new decimal(10000), 1, SettingsDecimalPlaces, 0);
    ElementYInput.Configure(new decimal(-10000), new decimal(10000), 1, SettingsDecimalPlaces, 0);
  }

  private void ApplySettingsPanelLocalization()
  {
    PageSettingsHeader.Text = GetText("PageSettingsHeader.Text", "Size of the selected pages");
    PageSettingsHint.Text = GetText("PageSettingsHint.Text", "Select pages to change their size. The page content is scaled to fit the new size.");
    PageFormatLabel.Text = GetText("PageFormatLabel.Text", "Format");
    PageOrientationLabel.Text = GetText("PageOrientationLabel.Text", "Orientation");
    PageWidthLabel.Text = GetText("PageWidthLabel.Text", "Width, mm");
    PageHeightLabel.Text = GetText("PageHeightLabel.Text", "Height, mm");
    OriginalPageFormatItem.Content = GetText("OriginalPageFormatItem.Content", "Original size");
    CustomPageFormatItem.Content = GetText("CustomPageFormatItem.Content", "Custom size");
    PortraitOrientationItem.Content = GetText("PortraitOrientationItem.Content", "Portrait");
    LandscapeOrientationItem.Content = GetText("LandscapeOrientationItem.Content", "Landscape");
    PageImagesHeader.Text = GetText("PageImagesHeader.Text", "Images on the page");
    PageImagesHint.Text = GetText("PageImagesHint.Text", "Click an image on a page or in this list to change it.");
    PageChangesHeader.Text = GetText("PageChangesHeader.Text", "Changes on the page");
    PageChangesHint.Text = GetText(
      "PageChangesHint.Text",
      "Click a text, line or picture on the page to move, delete or edit it. Changed elements are listed here and can be restored."
    );
    RestoreElementButton.Content = GetText("RestoreElementButton.Content", "Restore the element");
    ApplyImageSettingsLocalization();
    ApplyElementSettingsLocalization();
    // Reloads the visible section so texts built from resources, such as element names, use the
    // new language.
    ShowSettingsSection();
  }

  private void ApplyElementSettingsLocalization()
  {
    ElementSettingsHeader.Text = GetText("ElementSettingsHeader.Text", "Page element");
    ElementOriginHint.Text = GetText(
      "ElementOriginHint.Text",
      "Zero is the bottom-left corner of the page: X goes right, Y goes up. The position is the bottom-left corner of the element's frame. To move the element, drag it on the page."
    );
    ElementXLabel.Text = GetText("ElementXLabel.Text", "X, mm");
    ElementYLabel.Text = GetText("ElementYLabel.Text", "Y, mm");
    ElementTextLabel.Text = GetText("ElementTextLabel.Text", "Text");
    SystemFontCheckBox.Content = GetText("SystemFontCheckBox.Content", "Replace the font with Arial");
    SystemFontHint.Text = GetText("SystemFontHint.Text", "Tick it if some letters disappear: a PDF often keeps only the letters it uses.");
    DeleteSelectionButton.Content = GetText("DeleteSelectionButton.Content", "Delete");
    CloseSelectionButton.Content = GetText("CloseSelectionButton.Content", "Back to the page");
  }

  private void ApplyImageSettingsLocalization()
  {
    ImageOriginHint.Text = GetText(
      "ImageOriginHint.Text",
      "Zero is the bottom-left corner of the page: X goes right, Y goes up. The position is the bottom-left corner of the image; the image turns around it counterclockwise."
    );
    RandomPositionCheckBox.Content = GetText("RandomPositionCheckBox.Content", "Random position on each page");
    ShufflePositionsButton.Content = GetText("ShufflePositionsButton.Content", "Shuffle positions");
    ImageXLabel.Text = GetText("ImageXLabel.Text", "X, % of the page width");
    ImageYLabel.Text = GetText("ImageYLabel.Text", "Y, % of the page height");
    ImageWidthLabel.Text = GetText("ImageWidthLabel.Text", "Width, % of the page width");
    ImageHeightLabel.Text = GetText("ImageHeightLabel.Text", "Height, % of the page height");
    KeepProportionsCheckBox.Content = GetText("KeepProportionsCheckBox.Content", "Keep proportions");
    ImageRotationLabel.Text = GetText("ImageRotationLabel.Text", "Rotation, °");
  }

  private void ShowSettingsSection()
  {
    bool isImage = _selectedImage != null;
    bool isElement = _selectedElementEdit != null;
    // Exactly one section is visible: image, element or page settings. The selection buttons show
    // with either kind of selection.
    ImageSettingsSection.Visibility = isImage ? Visibility.Visible : Visibility.Collapsed;
    ElementSettingsSection.Visibility = isElement ? Visibility.Visible : Visibility.Collapsed;
    SelectionButtonsPanel.Visibility = HasSelection ? Visibility.Visible : Visibility.Collapsed;
    PageSettingsSection.Visibility = HasSelection ? Visibility.Collapsed : Visibility.Visible;
    if (isImage)
      LoadImageSettings();
    else if (isElement)
      LoadElementSettings();
    else
      LoadPageSettings();
  }

  private void RunLoadingSettings(Action load)
  {
    // The previous value is restored rather than cleared, so nested calls, such as
    // ShowElementPosition inside LoadElementSettings, keep the flag raised until the outermost
    // call ends.
    bool wasLoading = _isLoadingSettings;
    _isLoadingSettings = true;
    try
    {
      load();
    }
    finally
    {
      _isLoadingSettings = wasLoading;
    }
  }

  private void LoadPageSettings()
  {
    System.Collections.Generic.List<int> indexes = GetSelectedPageIndexes();
    // Values come from the selected page with the lowest index; with several pages selected, only
    // that page is shown.
    PdfPageReference? page = _currentFile != null && indexes.Count > 0 ? _currentFile.Document.Pages[indexes.Min()] : null;
    PageSizeGrid.Visibility = page != null ? Visibility.Visible : Visibility.Collapsed;
    if (page != null)
      RunLoadingSettings(() => ShowPageSize(page));

    LoadPageImagesList();
    LoadPageChangesList();
  }

  private void ShowPageSize(PdfPageReference page)
  {
    PdfPageSize size = _documentService.GetPageSize(page);
    // A page without a TargetSize shows Original size; a target matching a known format selects
    // that format, and any other target shows Custom size.
    PdfPageFormat? format = page.TargetSize == null ? null : PdfPageFormat.Find(size);
    PageFormatComboBox.SelectedItem = page.TargetSize == null
      ? OriginalPageFormatItem
      : format == null
        ? CustomPageFormatItem
        : PageFormatComboBox.Items.OfType<ComboBoxItem>().First(item => item.Tag == format);
    PageOrientationComboBox.SelectedItem = size.IsLandscape ? LandscapeOrientationItem : PortraitOrientationItem;
    PageWidthInput.Value = (decimal)size.WidthMillimeters;
    PageHeightInput.Value = (decimal)size.HeightMillimeters;
    UpdatePageSizeInputsState();
  }

  private void UpdatePageSizeInputsState()
  {
    // Orientation applies only to named formats, and width and height can be typed only for Custom
    // size.
    bool hasFormat = (PageFormatComboBox.SelectedItem as ComboBoxItem)?.Tag is PdfPageFormat;
    bool isCustom = PageFormatComboBox.SelectedItem == CustomPageFormatItem;
    PageOrientationComboBox.IsEnabled = hasFormat;
    PageWidthInput.IsEnabled = isCustom;
    PageHeightInput.IsEnabled = isCustom;
  }

  private void PageFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    if (_isLoadingSettings || _currentFile == null)
      return;

    ComboBoxItem? item = PageFormatComboBox.SelectedItem as ComboBoxItem;
    PdfPageFormat? format = item?.Tag as PdfPageFormat;
    // Switching to Custom applies the sizes already in the inputs to every selected page.
    if (item == CustomPageFormatItem)
    {
      SetSelectedPagesSize(GetEnteredPageSize());
      UpdatePageSizeInputsState();
      return;
    }

    bool isLandscape = PageOrientationComboBox.SelectedItem == LandscapeOrientationItem;
    // Original size has no format tag, so null is passed for it; the panel is then reloaded from
    // the pages.
    SetSelectedPagesSize(format?.GetSize(isLandscape));
    LoadPageSettings();
  }

  private void PageSizeInput_ValueChanged(object sender, EventArgs e)
  {
    if (_isLoadingSettings || _currentFile == null)
      return;

    // Typed sizes apply only while Custom size is selected.
    if (PageFormatComboBox.SelectedItem != CustomPageFormatItem)
      return;

    SetSelectedPagesSize(GetEnteredPageSize());
  }

  private PdfPageSize GetEnteredPageSize()
  {
    return PdfPageSize.FromMillimeters((double)PageWidthInput.Value, (double)PageHeightInput.Value);
  }

  private void SetSelectedPagesSize(PdfPageSize? size)
  {
    // Applies to every selected page of the shown file; callers check first that a file is shown.
    _currentFile!.Document.SetPageSize(GetSelectedPageIndexes(), size);
  }

  private void LoadPageImagesList()
  {
    RunLoadingSettings(() =>
    {
      PageImagesList.Items.Clear();
      // Lists the images of the active page, watermarks included, or nothing when no page is
      // active.
      foreach (PdfImagePlacement image in _activePage != null ? _documentService.GetPageImages(_activePage) : Enumerable.Empty<PdfImagePlacement>())
        PageImagesList.Items.Add(CreateListItem(GetImageListName(image), image));
    });
  }

  private static ListBoxItem CreateListItem(string text, object tag)
  {
    return new ListBoxItem()
    {
      Content = new TextBlock() { Text = text, TextWrapping = TextWrapping.Wrap },
      Tag = tag,
    };
  }

  private string GetImageListName(PdfImagePlacement image)
  {
    return _documentService.Watermarks.Contains(image)
      ? FormatText("WatermarkListItemFormat", "{0} (watermark)", image.Image.FileName)
      : image.Image.FileName;
  }

  private void PageImagesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
    if (_isLoadingSettings)
      return;

    // Picking an entry selects that image, which switches the panel to image settings.
    if ((PageImagesList.SelectedItem as ListBoxItem)?.Tag is PdfImagePlacement image)
      SelectImage(image);
  }

  private void LoadImageSettings()
  {
    PdfImagePlacement image = _selectedImage!;
    bool isWatermark = _documentService.Watermarks.Contains(image);
    // The same inputs edit either a watermark, shared by all pages of all files, or one page
    // image.
    ImageSettingsHeader.Text = isWatermark
      ? GetText("WatermarkSettingsHeader", "Watermark on all pages of all files")
      : GetText("PageImageSettingsHeader", "Image on the page");
    ImageFileNameText.Text = image.Image.FileName;
    ImageFileNameText.ToolTip = image.Image.FilePath;
    RunLoadingSettings(() =>
    {
      ImageXInput.Value = (decimal)image.XPercent;
      ImageYInput.Value = (decimal)image.YPercent;
      ImageWidthInput.Value = (decimal)image.WidthPercent;
      ImageRotationInput.Value = (decimal)image.RotationDegrees;
      KeepProportionsCheckBox.IsChecked = image.KeepProportions;
      RandomPositionCheckBox.IsChecked = image.IsRandomPosition;
      ShowImageHeight();
    });
    UpdateImageInputsState(isWatermark);
  }

  private void ShowImageHeight()
  {
    PdfImagePlacement image = _selectedImage!;
    // Высота отображается приведённой к пропорциям: изменить её при включённом сохранении пропорций нельзя.
    double heightPercent = image.KeepProportions && _activePage != null
      ? PdfImageLayout.GetHeightPercent(image, GetActivePageSize())
      : image.HeightPercent;
    // The value is clamped between 0.1 and 1000, the same numbers passed to
    // ImageHeightInput.Configure.
    RunLoadingSettings(() => ImageHeightInput.Value = (decimal)Math.Min(1000, Math.Max(0.1, heightPercent)));
  }

  private PdfPageSize GetActivePageSize()
  {
    // The size from the rendered page item is preferred; the service is asked only when the page
    // has not been rendered yet.
    PdfPageSize? size = _pages.FirstOrDefault(page => page.Page == _activePage)?.PageSize;
    return size ?? _documentService.GetPageSize(_activePage!);
  }

  private void UpdateImageInputsState(bool isWatermark)
  {
    // Random position applies only to watermarks; when it is on, X and Y are disabled and the
    // shuffle button appears.
    bool isRandom = isWatermark && _selectedImage!.IsRandomPosition;
    RandomPositionCheckBox.Visibility = isWatermark ? Visibility.Visible : Visibility.Collapsed;
    ShufflePositionsButton.Visibility = isRandom ? Visibility.Visible : Visibility.Collapsed;
    ImageXInput.IsEnabled = !isRandom;
    ImageYInput.IsEnabled = !isRandom;
    ImageHeightInput.IsEnabled = !_selectedImage!.KeepProportions;
  }

  /// <summary>
  /// Переносит значения из полей в выбранное изображение.
  /// </summary>
  private void ImageSettingInput_ValueChanged(object sender, EventArgs e)
  {
    if (_isLoadingSettings || _selectedImage == null)
      return;

    // Every input is copied on any change, not only the sender's.
    _selectedImage.XPercent = (double)ImageXInput.Value;
    _selectedImage.YPercent = (double)ImageYInput.Value;
    _selectedImage.WidthPercent = (double)ImageWidthInput.Value;
    _selectedImage.RotationDegrees = (double)ImageRotationInput.Value;
    // With free proportions, the typed height is stored directly.
    if (!_selectedImage.KeepProportions)
      _selectedImage.HeightPercent = (double)ImageHeightInput.Value;
    else if (sender != ImageHeightInput)
      ShowImageHeight(); // Высота при сохранении пропорций следует за шириной; поле высоты обновляется.

    NotifySelectedImageChanged();
  }

  private void KeepProportionsCheckBox_Click(object sender, RoutedEventArgs e)
  {
    if (_selectedImage == null)
      return;

    // This reads the value from before the click. When proportions are being switched off, the
    // derived height is stored first, so the image keeps its current size.
    if (_selectedImage.KeepProportions && _activePage != null)
      _selectedImage.HeightPercent = PdfImageLayout.GetHeightPercent(_selectedImage, GetActivePageSize());

    _selectedImage.KeepProportions = KeepProportionsCheckBox.IsChecked == true;
    ShowImageHeight();
    UpdateImageInputsState(_documentService.Watermarks.Contains(_selectedImage));
    NotifySelectedImageChanged();
  }

  private void RandomPositionCheckBox_Click(object sender, RoutedEventArgs e)
  {
    if (_selectedImage == null)
      return;

    _selectedImage.IsRandomPosition = RandomPositionCheckBox.IsChecked == true;
    // The argument is true because the checkbox is visible only for watermarks.
    UpdateImageInputsState(true);
    NotifySelectedImageChanged();
  }

  private void ShufflePositionsButton_Click(object sender, RoutedEventArgs e)
  {
    if (_selectedImage == null || !_documentService.Watermarks.Contains(_selectedImage))
      return;

    // Only watermarks can be shuffled, and every file is redrawn afterwards.
    _documentService.Watermarks.Shuffle(_selectedImage);
    OnWatermarksChanged();
  }
}
