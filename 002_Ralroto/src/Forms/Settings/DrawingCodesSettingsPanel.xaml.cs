/*
 * Lets the user maintain a list of QR/barcode definitions, edit one at a time, preview it against
 * a drawing from the drawings table, and save the list. LoadDefinitions fills the bound collection
 * from the settings service and keeps a serialized snapshot. TrySave compares against that
 * snapshot so unchanged settings are not written. Editing subscribes to the open definition's
 * PropertyChanged, so each change reruns layout sync and the preview. If loading fails, adding,
 * editing and removing are ignored and saving becomes a no-op. A separate example area renders a
 * code from typed text and can export it as a PNG file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using ZXing;
using Microsoft.Win32;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;
using ralroto.Forms.Drawings;

namespace ralroto.Forms.Settings
{
    public partial class DrawingCodesSettingsPanel : UserControl
    {
        private static readonly ResourceTextProvider TextProvider = new ResourceTextProvider(
                "ralroto.Resources.Localization.DesktopSettings");
        /// <summary>
        /// Bound to CodesList, so adding or removing items here updates the list directly; edits
        /// change the items in place.
        /// </summary>
        private readonly ObservableCollection<DrawingCodeDefinition> _codes =
                new ObservableCollection<DrawingCodeDefinition>();
        /// <summary>
        /// Set when Load throws a FormatException. While true, add, edit and remove clicks do
        /// nothing and TrySave returns true without writing, so unreadable stored settings are left
        /// untouched.
        /// </summary>
        private bool _loadFailed;
        /// <summary>
        /// Serialized form of the last loaded or saved list. TrySave compares against it to skip
        /// writes when nothing changed; LoadDefinitions replaces this initial value.
        /// </summary>
        private string _saved = "[]";
        /// <summary>
        /// The definition open in the editor, or null. While it is set, this panel is subscribed to
        /// its PropertyChanged, and HideEditor is the place that unsubscribes.
        /// </summary>
        private DrawingCodeDefinition _editedCode;

        public DrawingCodesSettingsPanel()
        {
            InitializeComponent();
            // WPF bindings format with en-US unless Language is set, so this makes numbers in the
            // editor parse and display with the user's culture.
            Language = XmlLanguage.GetLanguage(
                    CultureInfo.CurrentCulture.IetfLanguageTag);
            CodesList.ItemsSource = _codes;
            CodeFormatBox.ItemsSource = DrawingCodeImageService.Formats;
            CodeExampleFormatBox.ItemsSource = DrawingCodeImageService.Formats;
            CodeExampleFormatBox.SelectedValue = ZXing.BarcodeFormat.QR_CODE;
            // Shows each row's format through FormatLabelConverter, so formats the image service
            // doesn't support appear as an empty cell.
            CodeListFormatColumn.Binding = new System.Windows.Data.Binding(
                    "Format")
            {
                Converter = new FormatLabelConverter()
            };
            CodeCornerBox.ItemsSource = new Dictionary<DrawingCodeCorner, string>
            {
                { DrawingCodeCorner.BottomLeft, GetChoiceText("CodeBottomLeft", "Bottom left") },
                { DrawingCodeCorner.BottomRight, GetChoiceText("CodeBottomRight", "Bottom right") },
                { DrawingCodeCorner.TopLeft, GetChoiceText("CodeTopLeft", "Top left") },
                { DrawingCodeCorner.TopRight, GetChoiceText("CodeTopRight", "Top right") }
            };
            CodeSheetsBox.ItemsSource = new Dictionary<DrawingCodeSheets, string>
            {
                { DrawingCodeSheets.First, GetChoiceText("CodeFirstSheet", "First sheet") },
                { DrawingCodeSheets.All, GetChoiceText("CodeAllSheets", "All sheets") },
                { DrawingCodeSheets.FromSecond, GetChoiceText("CodeFromSecondSheet", "From the second sheet") }
            };
        }

        /// <summary>
        /// Builds the resource key from the short key, for example "CodeTopLeft" becomes
        /// "MainSettings.CodeTopLeft.Text", and passes the English fallback to the provider.
        /// </summary>
        private static string GetChoiceText(string key, string fallback)
        {
            return TextProvider.GetString(
                    "MainSettings." + key + ".Text", fallback);
        }

        internal void LoadDefinitions()
        {
            // Closing the editor first drops the subscription to an item that is about to be
            // cleared from the list.
            HideEditor();
            _codes.Clear();
            CodeSettingsError.Text = "";
            _loadFailed = false;
            try
            {
                foreach (DrawingCodeDefinition code in
                        DrawingCodeSettingsService.Load())
                    _codes.Add(code);
                // The snapshot is taken right after loading, so saving without any edits writes
                // nothing.
                _saved = DrawingCodeSettingsService.Serialize(_codes);
                SetPropertyChoices(Enumerable.Empty<string>());
                LoadPreviewDrawings();
            }
            catch (System.FormatException exception)
            {
                _loadFailed = true;
                CodeSettingsError.Text = exception.Message;
            }
            AddCodeButton.IsEnabled = !_loadFailed;
        }

        private void SetPropertyChoices(IEnumerable<string> additional)
        {
            // The name is captured before ItemsSource is replaced. A selection reset during that
            // swap could overwrite PropertyName through the binding, so the captured value is
            // written back below.
            DrawingCodeDefinition edited = _editedCode;
            string current = edited == null
                    ? null : edited.PropertyName;
            // Candidate names come from each table row's document properties, the property
            // columns, names already used by codes, the extra names passed in, and the current
            // name. Together these keep the edited value present in the list.
            IEnumerable<string> properties = DrawingsTableService.Current.Rows
                    .SelectMany(row => row.GetDocumentProperties().Keys)
                    .Concat(new DrawingTableColumnsService()
                    .GetPropertyColumns())
                    .Concat(_codes.Select(code => code.PropertyName))
                    .Concat(additional)
                    .Concat(new[] { current });
            CodePropertyBox.ItemsSource = DrawingTableColumnsService
                    .NormalizeNames(properties)
                    .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
            if (edited != null)
            {
                edited.PropertyName = current;
                CodePropertyBox.SelectedItem = current;
            }
        }

        /// <summary>
        /// Adds the property names of the active document to the choices, for properties that no
        /// table row carries yet.
        /// </summary>
        private void RefreshProperties(object sender, RoutedEventArgs e)
        {
            DrawingPropertySources sources = new DrawingPropertySourceService()
                    .GetActiveDocumentSources();
            SetPropertyChoices(sources.DocumentProperties);
        }

        private void ShowEditor(DrawingCodeDefinition code)
        {
            // Hiding first unsubscribes from any previously edited definition, so only one
            // definition drives the editor at a time.
            HideEditor();
            _editedCode = code;
            CodeEditor.DataContext = code;
            _editedCode.PropertyChanged += UpdateEditorAfterCodeChange;
            UpdateEditor();
            RevealEditor();
        }

        private void RevealEditor()
        {
            CodeExample.Visibility = Visibility.Collapsed;
            CodeExampleHeading.Visibility = Visibility.Collapsed;
            CodeEditor.Visibility = Visibility.Visible;
            CodeEditorTitle.Visibility = Visibility.Visible;
            CodeEditorGroup.Visibility = Visibility.Visible;
            // Deferred to Loaded priority so the newly visible editor is laid out before scrolling
            // and focusing. The check runs again because the editor may have been closed, or
            // replaced by the example view, in the meantime.
            Dispatcher.BeginInvoke((System.Action)delegate
            {
                if (_editedCode == null
                        || CodeEditor.Visibility != Visibility.Visible)
                    return;
                CodeEditorHeading.BringIntoView();
                CodeNameBox.Focus();
                CodeNameBox.SelectAll();
            }, DispatcherPriority.Loaded);
        }

        private void HideEditor()
        {
            if (_editedCode != null)
                _editedCode.PropertyChanged -= UpdateEditorAfterCodeChange;
            _editedCode = null;
            CodeEditor.DataContext = null;
            CodeEditorGroup.Visibility = Visibility.Collapsed;
            CodeEditorError.Text = "";
            // With _editedCode now null, this only clears the preview.
            UpdatePreview();
        }

        private void UpdateEditorAfterCodeChange(object sender,
                PropertyChangedEventArgs e)
        {
            UpdateEditor();
        }

        private void UpdateEditor()
        {
            // Runs on every property change of the edited definition. The height box stays
            // editable only for non-square formats.
            DrawingCodeLayoutService.SynchronizeSquareSize(_editedCode);
            CodeHeightBox.IsEnabled = _editedCode != null
                    && !DrawingCodeImageService.IsSquare(_editedCode.Format);
            EditingCodeName.Text = _editedCode?.Name ?? "";
            UpdatePreview();
        }

        private void AddCode(object sender, RoutedEventArgs e)
        {
            if (_loadFailed)
                return;
            // The new definition goes straight into the list and the editor. It is persisted only
            // when TrySave succeeds.
            DrawingCodeDefinition code =
                    DrawingCodeSettingsService.CreateDefinition();
            _codes.Add(code);
            ShowEditor(code);
        }

        private void EditCode(object sender, RoutedEventArgs e)
        {
            // Row buttons carry their definition as DataContext; any other sender yields null and
            // is ignored.
            DrawingCodeDefinition code = (sender as FrameworkElement)
                    ?.DataContext as DrawingCodeDefinition;
            if (_loadFailed || code == null)
                return;
            ShowEditor(code);
        }

        private void CloseEditor(object sender, RoutedEventArgs e)
        {
            HideEditor();
        }

        private void RemoveCode(object sender, RoutedEventArgs e)
        {
            DrawingCodeDefinition code = (sender as FrameworkElement)
                    ?.DataContext as DrawingCodeDefinition;
            if (_loadFailed || code == null)
                return;
            // Closes the editor when its own definition is removed, so the panel does not keep
            // editing or listening to a detached item.
            if (ReferenceEquals(_editedCode, code))
                HideEditor();
            _codes.Remove(code);
        }

        /// <summary>
        /// Returns false only when validation or writing fails, after showing a message. Callers
        /// can treat true as safe to continue, including the load-failure case where nothing is
        /// written.
        /// </summary>
        internal bool TrySave()
        {
            if (_loadFailed)
                return true;
            if (!ValidateCodes())
                return false;
            try
            {
                string current = DrawingCodeSettingsService.Serialize(_codes);
                if (current != _saved)
                    DrawingCodeSettingsService.Save(_codes);
                // The snapshot advances only after a successful write; the exception path leaves
                // it unchanged.
                _saved = current;
                CodeSettingsError.Text = "";
                return true;
            }
            catch (System.Exception exception)
            {
                CodeSettingsError.Text = "[CODEUI-002] Cannot save QR/barcode "
                        + "settings: " + exception.Message;
                return false;
            }
        }

        private bool ValidateCodes()
        {
            // Input that fails a binding's conversion, such as non-numeric text in a size box,
            // never reaches the model. The editor's visual tree is therefore checked for
            // validation errors first.
            if (_editedCode != null && HasValidationErrors(CodeEditor))
            {
                ShowCodeError(_editedCode,
                        "[CODEUI-001] Enter valid numbers for the dimensions and offsets.");
                return false;
            }
            // The service returns a message plus the definition it concerns, which may be null.
            // ShowCodeError uses that to choose where the message appears.
            string error = DrawingCodeSettingsService.GetValidationError(
                    _codes, out DrawingCodeDefinition duplicate);
            if (error != null)
            {
                ShowCodeError(duplicate, "[CODEUI-003] Cannot save this QR/barcode: " + error);
                return false;
            }
            CodeEditorError.Text = "";
            return true;
        }

        /// <summary>
        /// A null definition puts the message in the panel-level error text. Otherwise the
        /// definition is opened, or re-revealed if it is already open, and the message is shown in
        /// the editor, scrolled into view after layout.
        /// </summary>
        private void ShowCodeError(DrawingCodeDefinition code, string message)
        {
            if (code == null)
            {
                CodeSettingsError.Text = message;
                return;
            }
            if (ReferenceEquals(_editedCode, code))
                RevealEditor();
            else
                ShowEditor(code);
            CodeEditorError.Text = message;
            Dispatcher.BeginInvoke((System.Action)CodeEditorError.BringIntoView,
                    DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Depth-first walk over the visual tree that stops at the first element with a validation
        /// error.
        /// </summary>
        private static bool HasValidationErrors(DependencyObject element)
        {
            if (Validation.GetHasError(element))
                return true;
            for (int index = 0;
                    index < System.Windows.Media.VisualTreeHelper
                    .GetChildrenCount(element); index++)
            {
                if (HasValidationErrors(System.Windows.Media.VisualTreeHelper
                        .GetChild(element, index)))
                    return true;
            }
            return false;
        }

        private void ShowCodeExample(object sender, RoutedEventArgs e)
        {
            // The editor is only hidden, not collapsed, and _editedCode stays set. RevealEditor's
            // deferred focus step sees the editor is not visible and skips focusing.
            CodeEditor.Visibility = Visibility.Hidden;
            CodeEditorTitle.Visibility = Visibility.Collapsed;
            CodeExample.Visibility = Visibility.Visible;
            CodeExampleHeading.Visibility = Visibility.Visible;
            CodeEditorGroup.Visibility = Visibility.Visible;
            UpdateExample();
            CodeExampleHeading.BringIntoView();
            CodeExampleValue.Focus();
        }

        private void ChangeExampleValue(object sender,
                System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdateExample();
        }

        private void ChangeExampleFormat(object sender,
                System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdateExample();
        }

        private void UpdateExample()
        {
            // Text and selection events can fire during XAML loading, before the named elements
            // are assigned, and they also fire while the example area is closed. Both cases return
            // here.
            if (CodeExample == null
                    || CodeExample.Visibility != Visibility.Visible)
                return;
            CodeExampleImage.Source = null;
            CodeExampleError.Text = "";
            SaveCodeExampleButton.IsEnabled = false;
            if (string.IsNullOrEmpty(CodeExampleValue.Text))
                return;
            // Format items are key/label pairs; the key selects the barcode format.
            if (!(CodeExampleFormatBox.SelectedItem is
                    KeyValuePair<BarcodeFormat, string> format))
                return;
            // Uses the same converter as the drawing preview, but with an example definition built
            // for the chosen format instead of a saved one.
            DrawingCodePreview preview = (DrawingCodePreview)
                    new DrawingCodePreviewConverter(
                    DrawingCodeImageService.CreateExampleDefinition(
                    format.Key)).Convert(CodeExampleValue.Text,
                    typeof(DrawingCodePreview), null,
                    CultureInfo.CurrentCulture);
            CodeExampleImage.Source = preview.Image;
            CodeExampleError.Text = preview.Error;
            // Export is allowed only when an image was produced. A rendering error leaves the
            // button disabled and shows the error text.
            SaveCodeExampleButton.IsEnabled = preview.Image != null;
        }

        private void SaveCodeExample(object sender, RoutedEventArgs e)
        {
            if (CodeExampleImage.Source == null
                    || !(CodeExampleFormatBox.SelectedItem is
                    KeyValuePair<BarcodeFormat, string> format))
                return;
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = "PNG (*.png)|*.png",
                DefaultExt = ".png",
                AddExtension = true,
                FileName = "QR-barcode.png",
                OverwritePrompt = true
            };
            try
            {
                // A cancelled or closed dialog returns null or false, and nothing is written.
                if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                    return;
                // The PNG is produced again from the format and text rather than taken from the
                // displayed image source.
                DrawingCodeImageService.SaveExampleAsPng(format.Key,
                        CodeExampleValue.Text, dialog.FileName);
                CodeExampleError.Text = "";
            }
            catch (System.Exception exception)
            {
                CodeExampleError.Text =
                        "[CODEUI-005] Cannot save the QR/barcode image: "
                        + exception.Message;
            }
        }

        private void LoadPreviewDrawings()
        {
            // Only ready rows with a drawing path are offered. Rows that share a path, compared
            // case-insensitively, collapse to the first one.
            CodePreviewDrawingBox.ItemsSource = DrawingsTableService.Current.Rows
                    .Where(row => row.IsReady
                            && !string.IsNullOrWhiteSpace(row.DrawingPath))
                    .GroupBy(row => row.DrawingPath,
                    StringComparer.OrdinalIgnoreCase)
                    .Select(group => group.First())
                    .ToList();
            // Choosing the first drawing triggers SelectPreviewDrawing, so a preview appears as
            // soon as a definition with a property name is edited.
            CodePreviewDrawingBox.SelectedIndex =
                    CodePreviewDrawingBox.Items.Count > 0 ? 0 : -1;
        }

        private void SelectPreviewDrawing(object sender,
                System.Windows.Controls.SelectionChangedEventArgs e)
        {
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // The fields are cleared first, so any early return below leaves an empty preview.
            CodePreviewValue.Text = "";
            CodePreviewImage.Source = null;
            CodePreviewError.Text = "";
            if (!(CodePreviewDrawingBox.SelectedItem is
                    DrawingProcessingTableItem row)
                    || _editedCode == null
                    || string.IsNullOrWhiteSpace(_editedCode.PropertyName))
                return;
            // The preview value is that drawing's cell for the edited definition's property name,
            // shown as text and rendered with the definition's settings.
            string value = row.GetPropertyCell(_editedCode.PropertyName).Value;
            CodePreviewValue.Text = value;
            DrawingCodePreview preview = (DrawingCodePreview)
                    new DrawingCodePreviewConverter(_editedCode).Convert(value,
                    typeof(DrawingCodePreview), null, CultureInfo.CurrentCulture);
            CodePreviewImage.Source = preview.Image;
            CodePreviewError.Text = preview.Error;
        }

        private sealed class FormatLabelConverter
                : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType,
                    object parameter, CultureInfo culture)
            {
                // Unsupported formats and non-format values map to an empty label instead of
                // failing the dictionary lookup below.
                if (!(value is BarcodeFormat format)
                        || !DrawingCodeImageService.IsSupported(format))
                    return "";
                return DrawingCodeImageService.Formats[format];
            }

            public object ConvertBack(object value, Type targetType,
                    object parameter, CultureInfo culture)
            {
                // The column is display-only, so values are never converted back.
                return System.Windows.Data.Binding.DoNothing;
            }
        }
    }
}
