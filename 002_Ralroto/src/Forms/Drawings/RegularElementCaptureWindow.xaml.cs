/*
 * Shows regular drawing elements read from a drawing in a grid, lets the user tick and name them,
 * and returns the ticked ones to the caller. The constructor binds the grid to an observable
 * collection and loads the first source. Choosing another drawing passes its path to the injected
 * reader and reloads the grid through SetSource. Every item's PropertyChanged re-runs
 * UpdateStatus, which enables Save and picks the status message. Save commits the grid edit,
 * writes trimmed names into the candidates' elements and sets SelectedCandidates before closing
 * with a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;

namespace ralroto.Forms.Drawings
{
    public partial class RegularElementCaptureWindow : DesktopWindow
    {
        /// <summary>
        /// Both brushes are built once, frozen and shared by every window, since a frozen brush
        /// cannot be changed afterwards.
        /// </summary>
        private static readonly Brush ErrorBrush = CreateFrozenBrush(0xB9, 0x1C, 0x1C);
        private static readonly Brush InfoBrush = CreateFrozenBrush(0x66, 0x70, 0x85);
        /// <summary>
        /// The caller supplies this reader, which turns a chosen file path into a source; if it is
        /// null, picking a file does nothing.
        /// </summary>
        private readonly Func<string, RegularElementSource> _readDrawing;
        private readonly ObservableCollection<RegularElementCandidateItem> _items = new ObservableCollection<RegularElementCandidateItem>();
        private RegularElementSource _source;

        /// <summary>
        /// Stays empty until Save succeeds, so a cancelled dialog hands back no candidates.
        /// </summary>
        internal IReadOnlyList<RegularElementCandidate> SelectedCandidates { get; private set; }
            = new List<RegularElementCandidate>();

        internal RegularElementCaptureWindow(
            RegularElementSource source,
            Func<string, RegularElementSource> readDrawing)
        {
            InitializeComponent();
            _readDrawing = readDrawing;
            ElementsGrid.ItemsSource = _items;
            SetSource(source);
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            UpdateStatus();
        }

        private void SetSource(RegularElementSource source)
        {
            // Handlers are detached before the items are dropped, so old rows no longer trigger
            // status updates.
            foreach (RegularElementCandidateItem item in _items)
                item.PropertyChanged -= Item_PropertyChanged;

            _items.Clear();
            _source = source;
            // Every row shares the same list of sheet scope choices.
            IReadOnlyList<RegularElementChoice<RegularElementSheetScope>> choices =
                RegularElementTexts.GetSheetScopeChoices();
            // A null source, or a source with null candidates, gives an empty grid instead of an
            // exception.
            foreach (RegularElementCandidate candidate in source?.Candidates
                ?? new List<RegularElementCandidate>())
            {
                RegularElementCandidateItem item = CreateItem(candidate, choices);
                item.PropertyChanged += Item_PropertyChanged;
                _items.Add(item);
            }
            SourcePathText.Text = source == null ? "" : source.DrawingPath;
            SourcePathText.ToolTip = SourcePathText.Text;
            UpdateStatus();
        }

        private RegularElementCandidateItem CreateItem(
            RegularElementCandidate candidate,
            IReadOnlyList<RegularElementChoice<RegularElementSheetScope>> choices)
        {
            return new RegularElementCandidateItem(candidate)
            {
                KindText = RegularElementTexts.GetKindText(candidate.Element.Kind),
                LocationText = GetLocationText(candidate),
                ContentText = RegularElementNaming.GetPreviewText(candidate.Element),
                PositionText = RegularElementTexts.GetPositionText(
                    candidate.PositionXMm,
                    candidate.PositionYMm),
                SheetScopeChoices = choices
            };
        }

        private string GetLocationText(RegularElementCandidate candidate)
        {
            // An empty view name means the element sits directly on the sheet rather than in a
            // view.
            string location = candidate.ViewName.Length == 0
                ? GetText("LocationSheet", "On the sheet")
                : string.Format(CultureInfo.CurrentCulture,
                    GetText("LocationView", "In view {0}"), candidate.ViewName);
            // Attached elements get a second line, so the location cell may span two lines.
            if (!candidate.IsAttached)
                return location;

            return location + Environment.NewLine + GetText("AttachedNote",
                "Attached: will be inserted without a leader");
        }

        private void ChooseDrawingButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = GetText("ChooseDrawingButton.Text", "Choose drawing…"),
                Filter = GetText("DrawingFileFilter",
                    "SolidWorks drawings (*.slddrw)|*.slddrw"),
                CheckFileExists = true,
                Multiselect = false
            };
            // If the file dialog is cancelled or there is no reader, the current list is left
            // untouched.
            if (dialog.ShowDialog(this) != true || _readDrawing == null)
                return;

            // The wait cursor is cleared in finally, so it is restored even if reading throws; the
            // exception still propagates to the caller.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try { SetSource(_readDrawing(dialog.FileName)); }
            finally { System.Windows.Input.Mouse.OverrideCursor = null; }
        }

        private void Item_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateStatus();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Commits the row first, so a name still being typed reaches its item before validity
            // is checked below.
            ElementsGrid.CommitEdit(
                System.Windows.Controls.DataGridEditingUnit.Row,
                true);
            List<RegularElementCandidateItem> selected = _items
                .Where(item => item.IsSelected)
                .ToList();
            // Commit may have changed names, so the check is repeated here. On failure, the status
            // is refreshed and the dialog stays open.
            if (selected.Count == 0 || selected.Any(item => !item.IsNameValid))
            {
                UpdateStatus();
                return;
            }

            foreach (RegularElementCandidateItem item in selected)
                item.Candidate.Element.Name = item.Name.Trim();
            SelectedCandidates = selected.Select(item => item.Candidate).ToList();
            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }

        private void UpdateStatus()
        {
            int selectedCount = _items.Count(item => item.IsSelected);
            // Only ticked rows are checked, so an unticked row with an empty name does not block
            // saving.
            bool hasInvalidName = _items.Any(item => item.IsSelected && !item.IsNameValid);
            SaveButton.IsEnabled = selectedCount > 0 && !hasInvalidName;
            string error = GetStatusError(hasInvalidName);
            // A non-empty error always wins. For example, with 2 of 5 ticked and no error, the
            // text reads "Selected: 2 of 5." in the info colour.
            StatusText.Foreground = error.Length > 0 ? ErrorBrush : InfoBrush;
            StatusText.Text = error.Length > 0 ? error : GetStatusInformation(selectedCount);
        }

        private string GetStatusError(bool hasInvalidName)
        {
            if (hasInvalidName)
                return GetText("EmptyNameError", "Enter a name for every selected element.");

            // When there is no name problem, any error reported by the source is shown; an empty
            // string means there is nothing to report.
            return _source == null ? "" : _source.Error;
        }

        private string GetStatusInformation(int selectedCount)
        {
            // A null source is reported as the active document not being a drawing.
            if (_source == null)
                return GetText("NoActiveDrawingText",
                    "The active SolidWorks document is not a drawing. Choose a drawing with the elements you need.");

            if (_items.Count == 0)
                return GetText("NoElementsText",
                    "The drawing has no notes, surface finish symbols or general tables outside the sheet format.");

            return string.Format(CultureInfo.CurrentCulture,
                GetText("SelectedCountText", "Selected: {0} of {1}."),
                selectedCount, _items.Count);
        }

        private static Brush CreateFrozenBrush(byte red, byte green, byte blue)
        {
            var brush = new SolidColorBrush(Color.FromRgb(red, green, blue));
            brush.Freeze();
            return brush;
        }
    }
}
