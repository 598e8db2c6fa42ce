/*
 * Lets the user choose which found add-in sources to install. The search result becomes one row
 * per candidate, with the service's default selection ticked. Whenever a row becomes selected,
 * every other row whose candidate Id matches under IdComparer is cleared, so at most one build per
 * Id stays picked. Install is enabled only while some row is selected, and SelectedCandidates
 * reads the ticked rows once the dialog returns true. Dispose detaches the row handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ralroto.Forms.Common;
using ralroto.Models.AddIns;
using ralroto.Services.AddIns;

namespace ralroto.Forms.Settings
{
    internal partial class AddInSourceSelectionWindow : DesktopWindow
    {
        /// <summary>
        /// Starts empty so that SelectedCandidates, UpdateInstallButton and Dispose work even when
        /// no search was supplied.
        /// </summary>
        private List<AddInSourceSelectionRow> rows = new List<AddInSourceSelectionRow>();

        public AddInSourceSelectionWindow()
        {
            InitializeComponent();
            ApplyLocalization();
        }

        internal AddInSourceSelectionWindow(AddInSourceSearchResult search) : this()
        {
            SetCandidates(search);
        }

        internal IReadOnlyList<AddInSourceCandidate> SelectedCandidates
        {
            get
            {
                // The result keeps the candidates' original order, not the order in which they
                // were ticked.
                return rows.Where(row => row.IsSelected)
                    .Select(row => row.Candidate)
                    .ToList();
            }
        }

        private void SetCandidates(AddInSourceSearchResult search)
        {
            // A null search is treated as no candidates, which leaves an empty list, an empty
            // folder path and a disabled Install button.
            var candidates = search == null
                ? (IReadOnlyList<AddInSourceCandidate>)new AddInSourceCandidate[0]
                : search.Candidates;
            var preselected = new HashSet<AddInSourceCandidate>(
                AddInSourceSearchService.GetDefaultSelection(candidates));

            // Preselection is applied when each row is constructed, before OnRowChanged is
            // attached, so ClearOtherBuilds does not run for it.
            rows = candidates.Select(candidate =>
                new AddInSourceSelectionRow(candidate, preselected.Contains(candidate))).ToList();
            foreach (var row in rows)
            {
                row.PropertyChanged += OnRowChanged;
            }
            CandidateList.ItemsSource = rows;
            SourceFolderPath.Text = search == null ? "" : search.RootFolder;
            UpdateInstallButton();
        }

        private void OnRowChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on a row are ignored.
            if (!(sender is AddInSourceSelectionRow changed) || e.PropertyName != nameof(AddInSourceSelectionRow.IsSelected))
            {
                return;
            }
            if (changed.IsSelected)
            {
                // Only a row becoming selected clears its siblings; deselecting a row only
                // refreshes the button.
                ClearOtherBuilds(changed);
            }
            UpdateInstallButton();
        }

        private void ClearOtherBuilds(AddInSourceSelectionRow selected)
        {
            foreach (var row in rows.Where(row =>
                !ReferenceEquals(row, selected) &&
                AddInSourceSearchService.IdComparer.Equals(row.Candidate.Id, selected.Candidate.Id)))
            {
                row.IsSelected = false;
            }
        }

        private void UpdateInstallButton()
        {
            InstallButton.IsEnabled = rows.Any(row => row.IsSelected);
        }

        private void ConfirmSelection(object sender, RoutedEventArgs e)
        {
            // When nothing is selected, DialogResult stays unset and the window stays open.
            if (!rows.Any(row => row.IsSelected))
            {
                return;
            }
            DialogResult = true;
        }

        public override void Dispose()
        {
            foreach (var row in rows)
            {
                // Removing the handlers drops this window's references from rows that
                // SelectedCandidates may still hand out.
                row.PropertyChanged -= OnRowChanged;
            }
            base.Dispose();
        }
    }
}
