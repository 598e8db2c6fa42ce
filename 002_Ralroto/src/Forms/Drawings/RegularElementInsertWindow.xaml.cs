/*
 * Shows the regular elements held in a RegularElementStore, lets the user edit the selected one
 * (name, sheet scope, table anchor, corner and offsets), tick several, and hands the ticked ones
 * back for insertion into the drawings selected elsewhere. Edits go straight into the element
 * objects and are recorded in _changedElements. They are written to the store when Insert is
 * pressed, or when the window closes without a true DialogResult. The _isShowingElement flag mutes
 * the change handlers while the form is filled from code. UpdateStatus derives the button states
 * and the status line from the shared state after most changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;

namespace ralroto.Forms.Drawings
{
    public partial class RegularElementInsertWindow : DesktopWindow
    {
        /// <summary>
        /// Frozen brushes are immutable, so a single static instance can be shared by every window
        /// of this type.
        /// </summary>
        private static readonly Brush InvalidInputBrush = CreateFrozenBrush(220, 38, 38);
        private static readonly Brush ValidInputBrush = CreateFrozenBrush(203, 213, 225);
        private static readonly Brush ErrorBrush = CreateFrozenBrush(185, 28, 28);
        private static readonly Brush InfoBrush = CreateFrozenBrush(102, 112, 133);
        private readonly RegularElementStore _store;
        /// <summary>
        /// Number of drawings chosen by the caller, fixed for the window's lifetime; zero keeps
        /// Insert disabled and shows the "no drawings" status.
        /// </summary>
        private readonly int _drawingCount;
        private readonly ObservableCollection<RegularElementItem> _items = new ObservableCollection<RegularElementItem>();
        /// <summary>
        /// Elements edited since the last successful save; a set, so repeated edits to the same
        /// element record it once.
        /// </summary>
        private readonly HashSet<RegularElement> _changedElements = new HashSet<RegularElement>();
        /// <summary>
        /// Text boxes whose current text was rejected; while any remain, Insert is disabled and the
        /// status line shows an input error.
        /// </summary>
        private readonly HashSet<TextBox> _invalidInputs = new HashSet<TextBox>();
        /// <summary>
        /// True while inputs are filled from code, so the TextChanged and SelectionChanged handlers
        /// do not write those values back or mark the element changed.
        /// </summary>
        private bool _isShowingElement;
        /// <summary>
        /// Last storage failure message; when not empty it takes priority over every other status
        /// message.
        /// </summary>
        private string _storageError = "";

        /// <summary>
        /// Empty until Insert succeeds; the caller reads it after the dialog returns true.
        /// </summary>
        internal IReadOnlyList<RegularElement> ElementsToInsert { get; private set; } = new List<RegularElement>();

        internal RegularElementInsertWindow(RegularElementStore store, int drawingCount)
        {
            InitializeComponent();
            _store = store;
            _drawingCount = drawingCount;
            // Choice lists are assigned before the first ShowElement so that its SelectedValue
            // assignments have items to match.
            SheetScopeInput.ItemsSource = RegularElementTexts.GetSheetScopeChoices();
            CornerInput.ItemsSource = RegularElementTexts.GetCornerChoices();
            LoadItems();
            ElementsList.ItemsSource = _items;
            // Selects the first element, or nothing (-1) when the store is empty; ShowElement is
            // then called explicitly, and a null item disables the details panel.
            ElementsList.SelectedIndex = _items.Count > 0 ? 0 : -1;
            ShowElement(GetSelectedItem());
        }

        /// <summary>
        /// Re-showing the selected element rebuilds the localized source text and status line; it
        /// also replaces any rejected input text with the element's stored values.
        /// </summary>
        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            ShowElement(GetSelectedItem());
        }

        private void LoadItems()
        {
            foreach (RegularElement element in _store.GetElements())
            {
                RegularElementItem item = new RegularElementItem(element, RegularElementTexts.GetKindText(element.Kind));
                // Ticking an item raises IsChecked, which refreshes the ticked count and the
                // Insert button.
                item.PropertyChanged += Item_PropertyChanged;
                _items.Add(item);
            }
        }

        private RegularElementItem GetSelectedItem()
        {
            return ElementsList.SelectedItem as RegularElementItem;
        }

        private void ElementsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowElement(GetSelectedItem());
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateStatus();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            RegularElementItem item = GetSelectedItem();
            if (item == null || !IsDeleteConfirmed(item))
            {
                return;
            }

            try
            {
                // The store is changed first; if it throws a storage exception, the list, the
                // selection and the pending changes stay as they were.
                _store.Delete(item.Element);
                _changedElements.Remove(item.Element);
                item.PropertyChanged -= Item_PropertyChanged;
                // The index is captured before removal. Example: deleting index 2 of 3 leaves 2
                // items and Min(2, 1) selects the new last item; deleting the only item gives
                // Min(0, -1) = -1, which clears the selection.
                int selectedIndex = ElementsList.SelectedIndex;
                _items.Remove(item);
                ElementsList.SelectedIndex = Math.Min(selectedIndex, _items.Count - 1);
            }
            catch (Exception exception) when (IsStorageException(exception))
            {
                _storageError = "[REGINSERTWIN-001] Could not delete the regular element: " + exception.Message;
                UpdateStatus();
            }
        }

        private bool IsDeleteConfirmed(RegularElementItem item)
        {
            string message = string.Format(
                CultureInfo.CurrentCulture,
                GetText("DeleteConfirmation", "Delete the regular element \"{0}\"?"),
                item.Name);
            return MessageBox.Show(
                       this,
                       message,
                       Title,
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Question)
                   == MessageBoxResult.Yes;
        }

        /// <summary>
        /// The guard is reset in finally so that an exception while filling inputs cannot leave the
        /// handlers muted; UpdateStatus runs afterwards with the guard off.
        /// </summary>
        private void ShowElement(RegularElementItem item)
        {
            _isShowingElement = true;
            try
            {
                DetailsPanel.IsEnabled = item != null;
                // Invalid marks belong to the previous element's text, so they are dropped before
                // new values are shown.
                ClearInvalidInputs();
                if (item == null)
                {
                    ClearDetails();
                }
                else
                {
                    ShowDetails(item.Element);
                }
            }
            finally
            {
                _isShowingElement = false;
            }

            UpdateStatus();
        }

        private void ShowDetails(RegularElement element)
        {
            NameInput.Text = element.Name;
            SourceText.Text = GetSourceText(element);
            ShowPreview(element);
            SheetScopeInput.SelectedValue = element.Placement.SheetScope;
            // The anchor option only applies to tables; for other kinds it is hidden, but its
            // check state is still loaded.
            AttachToAnchorInput.Visibility = element.Kind == RegularElementKind.Table
                ? Visibility.Visible
                : Visibility.Collapsed;
            AttachToAnchorInput.IsChecked = element.Placement.AttachToTableAnchor;
            ShowOffsets(element.Placement);
            // Corner and offsets are disabled when a table is attached to its anchor.
            UpdateOffsetAvailability(element);
        }

        private void ClearDetails()
        {
            NameInput.Text = "";
            SourceText.Text = "";
            PreviewText.Text = "";
            // The sheet scope, corner and anchor inputs keep their last values here, but the
            // details panel is already disabled.
            PreviewTable.ItemsSource = null;
            OffsetXInput.Text = "";
            OffsetYInput.Text = "";
        }

        private void ShowOffsets(RegularElementPlacement placement)
        {
            CornerInput.SelectedValue = placement.Corner;
            OffsetXInput.Text = RegularElementTexts.GetMillimeters(placement.OffsetXMm);
            OffsetYInput.Text = RegularElementTexts.GetMillimeters(placement.OffsetYMm);
        }

        private string GetSourceText(RegularElement element)
        {
            // Example: a path ending in part.dwg, sheet "A", 420 × 297 gives "Saved from part.dwg,
            // sheet A (420 × 297 mm)."
            return string.Format(
                CultureInfo.CurrentCulture,
                GetText("SourceFormat", "Saved from {0}, sheet {1} ({2} × {3} mm)."),
                Path.GetFileName(element.SourceDrawingPath),
                element.SourceSheetName,
                RegularElementTexts.GetMillimeters(element.SourceSheetWidthMm),
                RegularElementTexts.GetMillimeters(element.SourceSheetHeightMm));
        }

        private void ShowPreview(RegularElement element)
        {
            // The grid preview needs table data; a table element without Table data falls back to
            // the text preview.
            bool tablePreview = element.Kind == RegularElementKind.Table && element.Table != null;
            PreviewTable.Visibility = tablePreview ? Visibility.Visible : Visibility.Collapsed;
            PreviewText.Visibility = tablePreview ? Visibility.Collapsed : Visibility.Visible;
            PreviewTable.ItemsSource = tablePreview ? CreatePreviewTable(element.Table).DefaultView : null;
            PreviewText.Text = tablePreview ? "" : GetPreviewText(element);
        }

        private string GetPreviewText(RegularElement element)
        {
            // Blank lines are skipped. Example: texts "Ra 3.2", " ", "Ra 1.6" give two lines.
            if (element.Kind == RegularElementKind.SurfaceFinish && element.SurfaceFinish != null)
            {
                return string.Join(
                    Environment.NewLine,
                    element.SurfaceFinish.Texts.Where(text => !string.IsNullOrWhiteSpace(text)));
            }

            return RegularElementNaming.GetPreviewText(element);
        }

        /// <summary>
        /// Builds one string column per table column, named C0, C1 and so on. Each row is cut to
        /// ColumnCount, which keeps Rows.Add from receiving more values than there are columns. A
        /// shorter row leaves its remaining cells at their default, and a null row becomes an empty
        /// row. Example: ColumnCount 2 and row a, b, c give a | b.
        /// </summary>
        private static DataTable CreatePreviewTable(RegularTableData table)
        {
            DataTable result = new DataTable();
            for (int index = 0; index < table.ColumnCount; index++)
            {
                result.Columns.Add("C" + index.ToString(CultureInfo.InvariantCulture));
            }

            foreach (List<string> row in table.DisplayedCells ?? new List<List<string>>())
            {
                object[] values = (row ?? new List<string>()).Take(table.ColumnCount).Cast<object>().ToArray();
                result.Rows.Add(values);
            }

            return result;
        }

        private void NameInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            RegularElementItem item = GetSelectedItem();
            if (_isShowingElement || item == null)
            {
                return;
            }

            // The stored name is trimmed. Empty or whitespace-only text is marked invalid, and the
            // element keeps its previous name.
            string name = NameInput.Text.Trim();
            if (!SetInputValidity(NameInput, name.Length > 0))
            {
                return;
            }

            item.Element.Name = name;
            // RegularElementItem.Name reads the element live, so this notification is what
            // refreshes the list entry.
            item.NotifyNameChanged();
            MarkChanged(item.Element);
        }

        private void SheetScopeInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RegularElementItem item = GetSelectedItem();
            // The type check also skips a null SelectedValue, which occurs when nothing is
            // selected.
            if (_isShowingElement || item == null || !(SheetScopeInput.SelectedValue is RegularElementSheetScope))
            {
                return;
            }

            item.Element.Placement.SheetScope = (RegularElementSheetScope)SheetScopeInput.SelectedValue;
            MarkChanged(item.Element);
        }

        private void AttachToAnchorInput_Click(object sender, RoutedEventArgs e)
        {
            RegularElementItem item = GetSelectedItem();
            if (_isShowingElement || item == null)
            {
                return;
            }

            // An indeterminate (null) check state counts as not attached.
            item.Element.Placement.AttachToTableAnchor = AttachToAnchorInput.IsChecked.GetValueOrDefault();
            // Attaching or detaching changes whether the corner and offsets may be edited.
            UpdateOffsetAvailability(item.Element);
            MarkChanged(item.Element);
        }

        private void CornerInput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RegularElementItem item = GetSelectedItem();
            if (_isShowingElement || item == null || !(CornerInput.SelectedValue is RegularElementCorner))
            {
                return;
            }

            // The new placement comes from the calculator for the chosen corner, so the offsets
            // shown afterwards are the recalculated ones.
            item.Element.Placement = RegularElementPlacementCalculator.ChangeCorner(
                item.Element,
                (RegularElementCorner)CornerInput.SelectedValue);
            // The recalculated offsets are written to the boxes under the guard, so they are not
            // parsed back or re-marked as changed. Old invalid marks are dropped because the boxes
            // are overwritten.
            _isShowingElement = true;
            try
            {
                ClearInvalidInputs();
                ShowOffsets(item.Element.Placement);
            }
            finally
            {
                _isShowingElement = false;
            }

            MarkChanged(item.Element);
        }

        private void OffsetInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            RegularElementItem item = GetSelectedItem();
            TextBox input = sender as TextBox;
            if (_isShowingElement || item == null || input == null)
            {
                return;
            }

            double value;
            // On rejected text the element keeps its last valid offset.
            if (!SetInputValidity(input, TryParseMillimeters(input.Text, out value)))
            {
                return;
            }

            // One handler serves both offset boxes; the sender decides which axis is set.
            if (input == OffsetXInput)
            {
                item.Element.Placement.OffsetXMm = value;
            }
            else
            {
                item.Element.Placement.OffsetYMm = value;
            }

            MarkChanged(item.Element);
        }

        private void UpdateOffsetAvailability(RegularElement element)
        {
            // Editable unless the element is a table attached to its table anchor.
            bool enabled = element.Kind != RegularElementKind.Table || !element.Placement.AttachToTableAnchor;
            CornerInput.IsEnabled = enabled;
            OffsetXInput.IsEnabled = enabled;
            OffsetYInput.IsEnabled = enabled;
        }

        /// <summary>
        /// Tries the current culture first, then the invariant one. Example: under a comma-decimal
        /// culture "12,5" gives 12.5; "12.5" fails there because NumberStyles.Float has no
        /// thousands separator, and the invariant pass then gives 12.5. Float also accepts a sign,
        /// surrounding spaces and exponents, so "1e2" is 100. Empty text fails both passes.
        /// </summary>
        private static bool TryParseMillimeters(string text, out double value)
        {
            string trimmed = (text ?? "").Trim();
            return double.TryParse(
                       trimmed,
                       NumberStyles.Float,
                       CultureInfo.CurrentCulture,
                       out value)
                   || double.TryParse(
                       trimmed,
                       NumberStyles.Float,
                       CultureInfo.InvariantCulture,
                       out value);
        }

        /// <summary>
        /// Returns isValid so callers can validate and stop in a single if.
        /// </summary>
        private bool SetInputValidity(TextBox input, bool isValid)
        {
            input.BorderBrush = isValid ? ValidInputBrush : InvalidInputBrush;
            if (isValid)
            {
                _invalidInputs.Remove(input);
            }
            else
            {
                _invalidInputs.Add(input);
            }

            UpdateStatus();
            return isValid;
        }

        /// <summary>
        /// Does not refresh the status; callers reach UpdateStatus afterwards.
        /// </summary>
        private void ClearInvalidInputs()
        {
            foreach (TextBox input in _invalidInputs)
            {
                input.BorderBrush = ValidInputBrush;
            }

            _invalidInputs.Clear();
        }

        private void MarkChanged(RegularElement element)
        {
            _changedElements.Add(element);
            UpdateStatus();
        }

        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            List<RegularElement> selected = _items.Where(item => item.IsChecked).Select(item => item.Element).ToList();
            // Repeats the conditions that enable the button, so an Insert click under those
            // conditions does nothing.
            if (selected.Count == 0 || _drawingCount == 0 || _invalidInputs.Count > 0)
            {
                return;
            }

            // If saving fails, the dialog stays open with the storage error and ElementsToInsert
            // is left unchanged.
            if (!SaveChangedElements())
            {
                return;
            }

            ElementsToInsert = selected;
            // Setting DialogResult closes the modal window; Window_Closing then sees true and
            // skips a second save.
            DialogResult = true;
        }

        /// <summary>
        /// Closing without inserting still saves pending edits; a failed save does not cancel the
        /// close.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == true)
            {
                return;
            }

            SaveChangedElements();
        }

        /// <summary>
        /// All pending elements go to the store in one Update call. The set is cleared only on
        /// success, so failed edits stay pending for the next attempt.
        /// </summary>
        private bool SaveChangedElements()
        {
            if (_changedElements.Count == 0)
            {
                return true;
            }

            try
            {
                _store.Update(_changedElements.ToList());
                _changedElements.Clear();
                return true;
            }
            catch (Exception exception) when (IsStorageException(exception))
            {
                _storageError = "[REGINSERTWIN-002] Could not save the regular element settings: " + exception.Message;
                UpdateStatus();
                return false;
            }
        }

        private void UpdateStatus()
        {
            int checkedCount = _items.Count(item => item.IsChecked);
            // Same conditions that InsertButton_Click checks: at least one ticked element, at
            // least one drawing, and no rejected input.
            InsertButton.IsEnabled = checkedCount > 0 && _drawingCount > 0 && _invalidInputs.Count == 0;
            DeleteButton.IsEnabled = GetSelectedItem() != null;

            string error = GetStatusError();
            StatusText.Foreground = error.Length > 0 ? ErrorBrush : InfoBrush;
            StatusText.Text = error.Length > 0 ? error : GetStatusInformation(checkedCount);
        }

        /// <summary>
        /// Priority order: storage error, empty name, bad offset, then no drawings; an empty string
        /// means no error.
        /// </summary>
        private string GetStatusError()
        {
            if (_storageError.Length > 0)
            {
                return _storageError;
            }

            if (_invalidInputs.Contains(NameInput))
            {
                return GetText("EmptyNameError", "Enter a name for the element.");
            }

            if (_invalidInputs.Count > 0)
            {
                return GetText("InvalidOffsetError", "Enter the offset as a number in millimetres.");
            }

            return _drawingCount == 0
                ? GetText("NoDrawingsText", "Select the drawings in the table to insert the elements into.")
                : "";
        }

        private string GetStatusInformation(int checkedCount)
        {
            if (_items.Count == 0)
            {
                return GetText(
                    "NoElementsText",
                    "There are no saved regular elements yet. Add them with the \"Add from a drawing\" command.");
            }

            // Example: 2 ticked elements and 3 drawings give "Elements to insert: 2. Drawings
            // selected in the table: 3."
            return string.Format(
                CultureInfo.CurrentCulture,
                GetText("InsertCountText", "Elements to insert: {0}. Drawings selected in the table: {1}."),
                checkedCount,
                _drawingCount);
        }

        private static bool IsStorageException(Exception exception)
        {
            // Used as an exception filter, so only these exception types are caught by the
            // handlers above.
            return exception is IOException || exception is UnauthorizedAccessException;
        }

        private static Brush CreateFrozenBrush(byte red, byte green, byte blue)
        {
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(red, green, blue));
            brush.Freeze();
            return brush;
        }
    }

    /// <summary>
    /// Pairs a value with its display text; ToString returns the text, so a combo box shows it
    /// without a template.
    /// </summary>
    internal sealed class RegularElementChoice<T>
    {
        public RegularElementChoice(T value, string text)
        {
            Value = value;
            Text = text;
        }

        public T Value { get; private set; }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Wraps an element candidate for a list row. The edited name is kept in its own field and not
    /// written to the element here, while SheetScope writes straight through to the candidate's
    /// placement.
    /// </summary>
    internal sealed class RegularElementCandidateItem : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isSelected;
        private string _name;

        public RegularElementCandidateItem(RegularElementCandidate candidate)
        {
            Candidate = candidate;
            _name = candidate.Element.Name;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public RegularElementCandidate Candidate { get; private set; }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                Notify("IsSelected");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Null becomes empty so that the Trim in IsNameValid cannot throw; IsNameValid is
                // notified together with Name because it depends on it.
                _name = value ?? "";
                Notify("Name");
                Notify("IsNameValid");
            }
        }

        public bool IsNameValid
        {
            get { return _name.Trim().Length > 0; }
        }

        public RegularElementSheetScope SheetScope
        {
            get { return Candidate.Element.Placement.SheetScope; }
            set
            {
                Candidate.Element.Placement.SheetScope = value;
                Notify("SheetScope");
            }
        }

        public IReadOnlyList<RegularElementChoice<RegularElementSheetScope>> SheetScopeChoices { get; set; }
        public string KindText { get; set; }
        public string SheetName { get { return Candidate.Element.SourceSheetName; } }
        public string LocationText { get; set; }
        public string ContentText { get; set; }
        public string PositionText { get; set; }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// List entry for a stored element. Name is read live from the element, so a rename only
    /// appears after NotifyNameChanged.
    /// </summary>
    internal sealed class RegularElementItem : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isChecked;

        public RegularElementItem(RegularElement element, string kindText)
        {
            Element = element;
            KindText = kindText;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public RegularElement Element { get; private set; }
        public string KindText { get; private set; }
        public string Name { get { return Element.Name; } }
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Notifies even when the value is unchanged, which triggers another status refresh
                // in the window.
                _isChecked = value;
                Notify("IsChecked");
            }
        }

        public void NotifyNameChanged()
        {
            Notify("Name");
        }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    internal static class RegularElementTexts
    {
        /// <summary>
        /// Every key is looked up under the "RegularElements." prefix, and the fallback text is
        /// passed along with it.
        /// </summary>
        private static readonly ResourceTextProvider TextProvider =
            new ResourceTextProvider("ralroto.Resources.Localization.DesktopDrawings");

        public static string GetText(string key, string fallback)
        {
            return TextProvider.GetString("RegularElements." + key, fallback);
        }

        public static string GetKindText(RegularElementKind kind)
        {
            if (kind == RegularElementKind.Note)
            {
                return GetText("KindNote", "Note");
            }

            // Any kind other than Note or SurfaceFinish is labelled as a table.
            return kind == RegularElementKind.SurfaceFinish
                ? GetText("KindSurfaceFinish", "Surface finish")
                : GetText("KindTable", "Table");
        }

        public static IReadOnlyList<RegularElementChoice<RegularElementSheetScope>> GetSheetScopeChoices()
        {
            return new List<RegularElementChoice<RegularElementSheetScope>>
            {
                new RegularElementChoice<RegularElementSheetScope>(
                    RegularElementSheetScope.FirstSheet,
                    GetText("FirstSheet", "First sheet")),
                new RegularElementChoice<RegularElementSheetScope>(
                    RegularElementSheetScope.AllSheets,
                    GetText("AllSheets", "All sheets"))
            };
        }

        public static IReadOnlyList<RegularElementChoice<RegularElementCorner>> GetCornerChoices()
        {
            return new List<RegularElementChoice<RegularElementCorner>>
            {
                new RegularElementChoice<RegularElementCorner>(
                    RegularElementCorner.BottomLeft,
                    GetText("CornerBottomLeft", "Bottom left corner")),
                new RegularElementChoice<RegularElementCorner>(
                    RegularElementCorner.BottomRight,
                    GetText("CornerBottomRight", "Bottom right corner")),
                new RegularElementChoice<RegularElementCorner>(
                    RegularElementCorner.TopLeft,
                    GetText("CornerTopLeft", "Top left corner")),
                new RegularElementChoice<RegularElementCorner>(
                    RegularElementCorner.TopRight,
                    GetText("CornerTopRight", "Top right corner"))
            };
        }

        public static string GetMillimeters(double value)
        {
            // At most two decimals and no trailing zeros. Example: 12.345 gives "12.35", 10 gives
            // "10", and 2.5 gives "2,5" in a comma-decimal culture.
            return value.ToString("0.##", CultureInfo.CurrentCulture);
        }

        public static string GetPositionText(double xMm, double yMm)
        {
            // Example: 10 and 2.5 give "X 10; Y 2.5 mm" with the fallback format.
            return string.Format(
                CultureInfo.CurrentCulture,
                GetText("PositionFormat", "X {0}; Y {1} mm"),
                GetMillimeters(xMm),
                GetMillimeters(yMm));
        }
    }
}
