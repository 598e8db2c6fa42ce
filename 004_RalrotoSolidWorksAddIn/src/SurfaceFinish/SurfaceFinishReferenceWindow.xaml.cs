/*
 * Code-behind for a window that lists surface finish grades and lets the user start placing a
 * symbol of one grade. The constructor builds one row per catalog grade with that grade's stored
 * options, binds the rows to the grid, and shows the placement session's symbol kind and current
 * grade. It also subscribes to the session's Stopped event to refresh which row is placing. A
 * Place click either stops the running placement for its row, or checks the allowance, starts
 * placement and closes the window. Closing unsubscribes from the session and saves every row's
 * options.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralroto.SolidWorksAddIn.TextEditing;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    internal partial class SurfaceFinishReferenceWindow : Window
    {
        private readonly SurfaceFinishPlacementSession _placement;
        private readonly SurfaceFinishTexts _texts = new SurfaceFinishTexts();
        private readonly List<SurfaceFinishGradeRow> _rows;

        public SurfaceFinishReferenceWindow(SurfaceFinishPlacementSession placement)
        {
            // Runs first because the later steps use the named controls and the XAML-defined
            // sizes.
            InitializeComponent();
            SetSizeWithinWorkArea();
            WpfTextBoxEditMenu.Attach(this);

            _placement = placement;
            // Removed again in OnClosed.
            _placement.Stopped += HandlePlacementStopped;
            _rows = CreateRows();
            ApplyTexts();
            GradesDataGrid.ItemsSource = _rows;
            SetSymbolKindSelection(_placement.SymbolKind);
            ShowPlacementState();
        }

        private void SetSizeWithinWorkArea()
        {
            // Each size is capped at the work area. For example, a width of 1200 on a 1024-wide
            // work area becomes 1024, and smaller values stay as they are. The minimums are capped
            // too, so they cannot exceed the capped size.
            Rect workArea = SystemParameters.WorkArea;
            MinWidth = Math.Min(MinWidth, workArea.Width);
            MinHeight = Math.Min(MinHeight, workArea.Height);
            Width = Math.Min(Width, workArea.Width);
            Height = Math.Min(Height, workArea.Height);
        }

        private List<SurfaceFinishGradeRow> CreateRows()
        {
            List<SurfaceFinishGradeRow> rows = new List<SurfaceFinishGradeRow>();
            // One choice list is shared by all rows.
            SurfaceFinishOptionChoices choices = new SurfaceFinishOptionChoices(_texts);
            foreach (SurfaceFinishGrade grade in SurfaceFinishCatalog.Grades)
            {
                SurfaceFinishGradeRow row = new SurfaceFinishGradeRow(
                    grade,
                    _texts,
                    SurfaceFinishImageService.GetPicture(grade),
                    choices);
                // Each row starts from the options stored for its grade.
                row.SetOptions(SurfaceFinishOptionsStore.Load(grade));
                rows.Add(row);
            }
            return rows;
        }

        private void SaveRowOptions()
        {
            foreach (SurfaceFinishGradeRow row in _rows)
            {
                // Writes every row, changed or not.
                SurfaceFinishOptionsStore.Save(row.Grade, row.GetOptions());
            }
        }

        private void ApplyTexts()
        {
            Title = _texts.WindowTitle;
            HeadingTextBlock.Text = _texts.Heading;
            SubtitleTextBlock.Text = _texts.Subtitle;
            SymbolTypeTextBlock.Text = _texts.SymbolTypeLabel;
            AnyProcessRadioButton.Content = _texts.SymbolAnyProcess;
            RemovalRequiredRadioButton.Content = _texts.SymbolRemovalRequired;
            RemovalProhibitedRadioButton.Content = _texts.SymbolRemovalProhibited;
            RaColumn.Header = _texts.RaColumn;
            MethodsColumn.Header = _texts.MethodsColumn;
            ApplicationsColumn.Header = _texts.ApplicationsColumn;
            PictureColumn.Header = _texts.PictureColumn;
            OptionsColumn.Header = _texts.OptionsColumn;
        }

        private void SetSymbolKindSelection(SurfaceFinishSymbolKind kind)
        {
            AnyProcessRadioButton.IsChecked = kind == SurfaceFinishSymbolKind.AnyProcess;
            RemovalRequiredRadioButton.IsChecked =
                kind == SurfaceFinishSymbolKind.MaterialRemovalRequired;
            RemovalProhibitedRadioButton.IsChecked =
                kind == SurfaceFinishSymbolKind.MaterialRemovalProhibited;
        }

        private SurfaceFinishSymbolKind GetSelectedSymbolKind()
        {
            // Checked in this order. When neither removal button is checked, the result is
            // AnyProcess.
            if (RemovalRequiredRadioButton.IsChecked == true)
            {
                return SurfaceFinishSymbolKind.MaterialRemovalRequired;
            }
            if (RemovalProhibitedRadioButton.IsChecked == true)
            {
                return SurfaceFinishSymbolKind.MaterialRemovalProhibited;
            }
            return SurfaceFinishSymbolKind.AnyProcess;
        }

        private void ShowPlacementState()
        {
            SurfaceFinishGrade placingGrade = _placement.CurrentGrade;
            SurfaceFinishGradeRow placingRow = null;
            foreach (SurfaceFinishGradeRow row in _rows)
            {
                // Compared by reference, so the session's current grade matches a row only if it
                // is the same object that came from SurfaceFinishCatalog.Grades.
                row.IsPlacing = ReferenceEquals(row.Grade, placingGrade);
                if (row.IsPlacing)
                {
                    placingRow = row;
                }
            }

            // With a placing row, the status shows that row's Ra text through PlacingHintFormat.
            // Otherwise it shows the ready hint.
            StatusTextBlock.Text = placingRow == null
                ? _texts.ReadyHint
                : string.Format(_texts.PlacingHintFormat, placingRow.RaText);
        }

        private void StartPlacing(SurfaceFinishGradeRow row)
        {
            // An invalid allowance blocks the start, names the row's Ra value in the status line,
            // and leaves the window open.
            if (!row.IsMachiningAllowanceValid)
            {
                StatusTextBlock.Text = string.Format(
                    _texts.InvalidAllowanceHintFormat, row.RaText);
                return;
            }
            // A false result from Start is reported with the no-drawing hint, and the window stays
            // open.
            if (!_placement.Start(row.Grade, row.GetOptions()))
            {
                StatusTextBlock.Text = _texts.NoDrawingHint;
                return;
            }
            // Closing runs OnClosed, which unsubscribes and saves the options of every row.
            Close();
        }

        private void HandlePlacementStopped()
        {
            ShowPlacementState();
        }

        private void PlaceButton_Click(object sender, RoutedEventArgs e)
        {
            // The row comes from the clicked element's DataContext. A click without a row is
            // ignored.
            FrameworkElement element = sender as FrameworkElement;
            SurfaceFinishGradeRow row = element == null
                ? null
                : element.DataContext as SurfaceFinishGradeRow;
            if (row == null) { return; }

            // The same button toggles: on the row being placed it stops placement, and on any
            // other row it starts one.
            if (row.IsPlacing)
            {
                _placement.Stop();
            }
            else
            {
                StartPlacing(row);
            }
        }

        private void SymbolKindRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Guards calls that arrive before the constructor assigns _placement.
            if (_placement == null) { return; }
            _placement.SymbolKind = GetSelectedSymbolKind();
        }

        private void CloseOnEscape(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape) { return; }
            // Marked handled so the Escape key is not processed further.
            e.Handled = true;
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Options are saved on every close, including the close that follows a successful
            // start.
            _placement.Stopped -= HandlePlacementStopped;
            SaveRowOptions();
            base.OnClosed(e);
        }
    }
}
