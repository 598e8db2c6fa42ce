/*
 * Lists the property candidates of a source as checkbox rows and lets the user apply only the rows
 * whose check differs from where it started. The window subscribes to each candidate's
 * PropertyChanged, so changes to HasChanges recount the changed rows and relabel the apply button.
 * Confirming needs at least one change, and removals are approved through the RemovalConfirmation
 * callback. Choosing another model is handed to ModelSelectionRequested subscribers. The source's
 * kind and path set the title, help text, path line and choose button. SetProperties may be called
 * again: it moves the handlers to the new list, and Dispose removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Models.Windows;
using ralroto.Services.Localization;

namespace ralroto.Forms.Settings
{
    /// <summary>
    /// Список свойств источника с галочками, по строке на свойство
    /// </summary>
    internal partial class ModelPropertySelectionWindow : DesktopWindow
    {
        /// <summary>
        /// Starts empty so the constructor's ApplyLocalization can count changes before any
        /// candidates are set.
        /// </summary>
        private List<ModelPropertyCandidate> properties = new();
        /// <summary>
        /// Null gives the model title, an empty path line and a visible choose button.
        /// </summary>
        private ModelPropertySource propertySource = null;

        public ModelPropertySelectionWindow()
        {
            InitializeComponent();
            ApplyLocalization();
        }

        internal ModelPropertySelectionWindow(IEnumerable<ModelPropertyCandidate> candidates, ModelPropertySource source = null) : this()
        {
            SetProperties(candidates, source);
        }

        /// <summary>
        /// Заменяет список свойств и их источник
        /// </summary>
        internal void SetProperties(IEnumerable<ModelPropertyCandidate> candidates, ModelPropertySource source = null)
        {
            // A null sequence becomes an empty list and null entries are dropped.
            List<ModelPropertyCandidate> loadedProperties = (candidates ?? Enumerable.Empty<ModelPropertyCandidate>()).Where(item => item != null).ToList();

            // Handlers are taken off the old candidates first, so they no longer update this
            // window after the list is replaced.
            foreach (ModelPropertyCandidate property in properties)
            {
                property.PropertyChanged -= UpdateChanges;
            }

            properties = loadedProperties;

            foreach (ModelPropertyCandidate property in properties)
            {
                property.PropertyChanged += UpdateChanges;
            }

            PropertyList.ItemsSource = properties;
            EmptyState.Visibility = properties.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            // Stored before UpdateSourceTexts, which reads it.
            propertySource = source;
            UpdateSourceTexts();
            UpdateApplyButton();
        }

        /// <summary>
        /// Свойства, у которых галочка стоит не так, как до открытия окна
        /// </summary>
        internal IEnumerable<ModelPropertyCandidate> ChangedProperties => properties.Where(property => property.HasChanges);

        /// <summary>
        /// Any other property notification is ignored.
        /// </summary>
        private void UpdateChanges(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(ModelPropertyCandidate.HasChanges))
            {
                UpdateApplyButton();
            }
        }

        private void UpdateApplyButton()
        {
            // Recounts over the whole list on each call.
            int count = ChangedProperties.Count();
            // With two changed rows the default text reads "Apply (2)".
            ApplyButton.Content = string.Format(GetText("ApplyButton.Text", "Apply ({0})"), count);
            ApplyButton.IsEnabled = count > 0;
        }

        private void ConfirmChanges(object sender, RoutedEventArgs e)
        {
            // Без изменений окно не закрывается; снятие свойств подтверждается отдельно
            if (!ChangedProperties.Any() || !IsRemovalConfirmed())
            {
                return;
            }

            DialogResult = true;
        }

        /// <summary>
        /// Все снятые свойства подтверждаются одним вопросом
        /// </summary>
        private bool IsRemovalConfirmed()
        {
            // Collects the names of every row being removed so that a single question covers all
            // of them.
            List<string> names = properties.Where(property => property.IsRemoved).Select(property => property.Name).ToList();

            // With no removals, or no callback set, confirmation passes without asking.
            if (names.Count == 0 || RemovalConfirmation == null)
            {
                return true;
            }

            return RemovalConfirmation(names);
        }

        /// <summary>
        /// Raised by the choose button; with no subscriber the button does nothing.
        /// </summary>
        internal event EventHandler ModelSelectionRequested;
        /// <summary>
        /// Receives the names of the rows being removed; returning false leaves the window open.
        /// </summary>
        internal Func<IList<string>, bool> RemovalConfirmation { get; set; }

        private void ChooseModel(object sender, RoutedEventArgs e)
        {
            ModelSelectionRequested?.Invoke(this, EventArgs.Empty);
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();

            // Set on each localization pass so these labels follow a language change.
            Resources["WillBeAddedText"] = GetText("WillBeAdded.Text", "Will be added");
            Resources["WillBeRemovedText"] = GetText("WillBeRemoved.Text", "Will be removed");
            Resources["DrawingPropertyText"] = GetText("DrawingProperty.Text", "Drawing property");
            UpdateSourceTexts();
            UpdateApplyButton();
        }

        private void UpdateSourceTexts()
        {
            UpdateSourceFileText();
            // A null source is treated as not a title block.
            bool isTitleBlock = propertySource != null && propertySource.IsTitleBlock;

            ChooseModelButton.Visibility = isTitleBlock ? Visibility.Collapsed : Visibility.Visible;
            Title = GetSourceTitle();
            SelectionHelp.Text = isTitleBlock
                ? GetText("TitleBlockSelectionHelp.Text",
                    "Names the title block refers to. Checked names are in the main table settings: check a name to add it, uncheck to remove it; the Visible column shows or hides its main table column. Names marked as drawing properties belong to the drawing document itself, so a main table column with such a name usually stays empty.")
                : GetText("SelectionHelp.Text",
                    "Checked properties are in the main table settings: check a property to add it, uncheck to remove it. The Visible column shows or hides its main table column.");
            EmptyState.Text = isTitleBlock
                ? GetText("TitleBlockEmptyState.Text", "The title block has no property links.")
                : GetText("EmptyState.Text", "No properties were found in this model.");
        }

        private string GetSourceTitle()
        {
            // A null source counts as Model, and any kind other than the two drawing kinds gets
            // the model title.
            switch (propertySource?.Kind ?? ModelPropertySourceKind.Model)
            {
                case ModelPropertySourceKind.ActiveDrawing:
                    return GetText("ActiveDrawingTitle.Text", "Add properties from drawing title block");
                case ModelPropertySourceKind.SheetFormat:
                    return GetText("SheetFormatTitle.Text", "Add properties from sheet format");
                default:
                    return GetText("$this.Text", "Add properties from model");
            }
        }

        private void UpdateSourceFileText()
        {
            if (propertySource == null)
            {
                SourceFilePath.Text = "";
                return;
            }

            // An empty path marks an unsaved document; Trim drops the leading space that the
            // default format leaves when the title is null or empty.
            SourceFilePath.Text = string.IsNullOrEmpty(propertySource.FilePath)
                ? string.Format(GetText("UnsavedSource.Text", "{0} (not saved)"), propertySource.DocumentTitle).Trim()
                : propertySource.FilePath;
        }

        /// <summary>
        /// Detaches from the current candidates so they do not hold references to the disposed
        /// window.
        /// </summary>
        public override void Dispose()
        {
            foreach (ModelPropertyCandidate property in properties)
            {
                property.PropertyChanged -= UpdateChanges;
            }

            base.Dispose();
        }
    }
}
