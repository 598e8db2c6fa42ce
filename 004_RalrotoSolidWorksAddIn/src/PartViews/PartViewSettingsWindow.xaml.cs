/*
 * A modal dialog that collects the parts to draw, the label template and the border option. The
 * constructor builds one row per source, subscribes to each row's changes, fills the link source
 * list and the default template, and then computes the initial state. The reference helper inserts
 * a catalog reference at the caret of the template box. GetRequest shows the dialog owned by the
 * SOLIDWORKS window and returns Request only when the dialog ends with true, otherwise null.
 * Create stays enabled only while at least one row is included and the template is non-blank and
 * contains no null character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using Ralroto.SolidWorksAddIn.Localization;
using Ralroto.SolidWorksAddIn.TextEditing;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    /// <summary>
    /// Owned WPF window that creates the selection list and returns only supported label links.
    /// </summary>
    internal partial class PartViewSettingsWindow : Window
    {
        /// <summary>
        /// Created once in the constructor; the grid and the bulk buttons work on these same row
        /// objects.
        /// </summary>
        private readonly List<PartViewSelectionItem> _parts;

        public PartViewSettingsWindow(
            IReadOnlyList<PartViewSource> parts,
            IReadOnlyList<PartViewLabelSource> sources)
        {
            InitializeComponent();
            WpfTextBoxEditMenu.Attach(this);
            // The texts defined in XAML act as fallbacks, so this must run after
            // InitializeComponent.
            ApplyLocalization();
            _parts = PartViewSelectionService.CreateSelection(parts);
            foreach (PartViewSelectionItem part in _parts)
            {
                // Each row change, whether from a checkbox or a bulk button, refreshes the count
                // and the Create button.
                part.PropertyChanged += Part_PropertyChanged;
            }
            PartsGrid.ItemsSource = _parts;
            LinkSourceComboBox.ItemsSource = sources.Select(source => new LinkSourceChoice(source)).ToList();
            LinkSourceComboBox.SelectedIndex = 0;
            TemplateTextBox.Text = PartViewOptions.GetDefaultLabelTemplate();
            // Sets the initial count text and the Create button state, since no row event has
            // fired yet.
            UpdateSelection();
        }

        public PartViewRequest Request { get; private set; }

        public static PartViewRequest GetRequest(
            IReadOnlyList<PartViewSource> parts,
            IReadOnlyList<PartViewLabelSource> sources)
        {
            var window = new PartViewSettingsWindow(parts, sources);
            SolidWorksOwnerWindow.SetOwner(window);
            // ShowDialog returns a nullable bool; any result other than true, such as closing the
            // window, yields null.
            return window.ShowDialog() == true ? window.Request : null;
        }

        private void ApplyLocalization()
        {
            Title = GetText("$this", Title);
            PartsHeader.Text = GetText(nameof(PartsHeader), PartsHeader.Text);
            TemplateHeader.Text = GetText(nameof(TemplateHeader), TemplateHeader.Text);
            TemplateHintText.Text = GetText(nameof(TemplateHintText), TemplateHintText.Text);
            LinkSourceLabel.Content = GetText(nameof(LinkSourceLabel), (string)LinkSourceLabel.Content);
            ReferenceLabel.Content = GetText(nameof(ReferenceLabel), (string)ReferenceLabel.Content);
            SelectAllButton.Content = GetText(nameof(SelectAllButton), (string)SelectAllButton.Content);
            ClearSelectionButton.Content = GetText(nameof(ClearSelectionButton), (string)ClearSelectionButton.Content);
            ExcludeStandardButton.Content = GetText(nameof(ExcludeStandardButton), (string)ExcludeStandardButton.Content);
            InsertReferenceButton.Content = GetText(nameof(InsertReferenceButton), (string)InsertReferenceButton.Content);
            IncludeColumn.Header = GetText(nameof(IncludeColumn), (string)IncludeColumn.Header);
            PartNameColumn.Header = GetText(nameof(PartNameColumn), (string)PartNameColumn.Header);
            ConfigurationColumn.Header = GetText(nameof(ConfigurationColumn), (string)ConfigurationColumn.Header);
            StandardColumn.Header = GetText(nameof(StandardColumn), (string)StandardColumn.Header);
            DrawBordersCheckBox.Content = GetText(nameof(DrawBordersCheckBox), (string)DrawBordersCheckBox.Content);
            CreateButton.Content = GetText(nameof(CreateButton), (string)CreateButton.Content);
            // The Cancel button reuses a text key that belongs to another form.
            CancelButton.Content = AddInText.Get("BomPreviewOptionsForm.cancelButton.Text", (string)CancelButton.Content);
        }

        private static string GetText(string name, string fallback)
        {
            // The key has the form "PartViewSettingsWindow.CreateButton.Text"; the fallback is
            // used when no text is found for that key.
            return AddInText.Get("PartViewSettingsWindow." + name + ".Text", fallback);
        }

        private void UpdateSelection()
        {
            // TextChanged can fire while the XAML is loading, before _parts or the named elements
            // exist, so the update is skipped then.
            if (_parts == null || CreateButton == null)
            {
                return;
            }

            int selectedCount = _parts.Count(part => part.IsIncluded);
            // For example, 3 included rows out of 5 give "3 of 5 parts selected" with the fallback
            // format.
            SelectedCountText.Text = string.Format(GetText(nameof(SelectedCountText), "{0} of {1} parts selected"), selectedCount, _parts.Count);
            CreateButton.IsEnabled = selectedCount > 0 && !string.IsNullOrWhiteSpace(TemplateTextBox.Text) &&
                    TemplateTextBox.Text.IndexOf('\0') < 0;
        }

        private void Part_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateSelection();
        }

        private void TemplateTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSelection();
        }

        private void SelectAllButton_Click(object sender, RoutedEventArgs e)
        {
            PartViewSelectionService.SetIncluded(_parts, true);
        }

        private void ClearSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            PartViewSelectionService.SetIncluded(_parts, false);
        }

        private void ExcludeStandardButton_Click(object sender, RoutedEventArgs e)
        {
            PartViewSelectionService.ExcludeStandardParts(_parts);
        }

        private void LinkSourceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(LinkSourceComboBox.SelectedItem is LinkSourceChoice choice))
            {
                return;
            }

            ReferenceComboBox.ItemsSource = choice.Source.Names;
            // NativeExpression and Dimension sources show the source's own name as the label;
            // every other kind shows the generic label text.
            ReferenceLabel.Content = choice.Source.Kind == PartViewLinkKind.NativeExpression
                ? choice.Name
                : choice.Source.Kind == PartViewLinkKind.Dimension
                    ? choice.Name
                    : GetText(nameof(ReferenceLabel), "Property or dimension");
            // Default reference: "SW-File Name" for ViewModel, "SW-View Scale" for Drawing, and
            // otherwise the first name, or an empty string when there are none.
            ReferenceComboBox.Text = choice.Source.Kind == PartViewLinkKind.ViewModel
                ? "SW-File Name"
                : choice.Source.Kind == PartViewLinkKind.Drawing
                    ? "SW-View Scale"
                    : choice.Source.Names.FirstOrDefault() ?? "";
        }

        private void InsertReferenceButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(LinkSourceComboBox.SelectedItem is LinkSourceChoice choice))
            {
                return;
            }

            try
            {
                // An ArgumentException from building or inserting the reference is caught below,
                // and its message is shown to the user.
                string reference = PartViewLabelCatalog.GetReference(
                    choice.Source.Kind, ReferenceComboBox.Text);
                // The caret position is read before Text is replaced, because replacing the text
                // resets the selection.
                int selectionStart = TemplateTextBox.SelectionStart;
                TemplateTextBox.Text = PartViewLabelCatalog.InsertReference(
                    TemplateTextBox.Text, selectionStart, TemplateTextBox.SelectionLength, reference);
                // The caret moves to the saved start plus the reference length, for example 4 + 10
                // = 14.
                TemplateTextBox.CaretIndex = selectionStart + reference.Length;
                TemplateTextBox.Focus();
            }
            catch (ArgumentException exception)
            {
                // The message form needs a Windows Forms owner, so the WPF window handle is
                // wrapped for the call and released in finally, even if Show throws.
                var owner = new System.Windows.Forms.NativeWindow();
                owner.AssignHandle(new WindowInteropHelper(this).Handle);
                try
                {
                    AddInMessageForm.Show("RALROTO Part views", exception.Message, owner);
                }
                finally
                {
                    owner.ReleaseHandle();
                }
            }
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            // CreateRequest throws if no row is included; the enabled state of the button normally
            // prevents this.
            Request = PartViewSelectionService.CreateRequest(
                _parts, TemplateTextBox.Text, DrawBordersCheckBox.IsChecked == true);
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private sealed class LinkSourceChoice
        {
            public LinkSourceChoice(PartViewLabelSource source)
            {
                Source = source;
                // The fallbacks are indexed by the numeric value of Kind, so their order must
                // follow PartViewLinkKind; a value outside 0 to 5 throws IndexOutOfRangeException.
                string[] fallbacks = { "View model", "Drawing", "Sheet model", "Attached component", "Dimension", "SolidWorks expression" };
                // The key is built from the enum name, for example
                // "PartViewSettingsWindow.SourceDrawing.Text".
                Name = GetText("Source" + source.Kind, fallbacks[(int)source.Kind]);
            }

            public string Name { get; }

            public PartViewLabelSource Source { get; }
        }
    }
}
