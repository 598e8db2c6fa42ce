/*
 * Lets the user tick one or more radial bearing detail levels and hands the ticked set back to the
 * caller through SelectedLevels. The constructor builds a level-to-checkbox map and sets the
 * localized texts. It then ticks the boxes for the levels passed in, or only Envelope when that
 * list is null or empty. Clicking the build button reads the boxes in the order of
 * RadialBearingDetailLevels.GetAllBuildLevels. If none is ticked it shows the validation text and
 * keeps the dialog open; otherwise it stores the levels and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Forms.StandardProducts
{
    /// <summary>
    /// Shows the user the available radial bearing build ways and returns the selected build ways.
    /// Two or more ways go into one part, each in its own configuration.
    /// </summary>
    public partial class BearingBuildOptionsDialog : Window
    {
        /// <summary>
        /// Shared by SetSelection and GetCheckedLevels, so a level missing here can be neither
        /// pre-ticked nor returned.
        /// </summary>
        private readonly Dictionary<RadialBearingDetailLevel, CheckBox> _levelBoxes;

        internal BearingBuildOptionsDialog(List<RadialBearingDetailLevel> selectedLevels)
        {
            // Must run before CreateLevelBoxes, because the checkbox fields are only assigned by
            // InitializeComponent and the map would otherwise hold nulls.
            InitializeComponent();
            _levelBoxes = CreateLevelBoxes();
            SetTexts();
            // Runs last because it needs _levelBoxes filled.
            SetSelection(selectedLevels);
        }

        /// <summary>The build ways chosen by the user. Each of them becomes one configuration.</summary>
        internal List<RadialBearingDetailLevel> SelectedLevels { get; private set; }

        private Dictionary<RadialBearingDetailLevel, CheckBox> CreateLevelBoxes()
        {
            return new Dictionary<RadialBearingDetailLevel, CheckBox>
            {
                [RadialBearingDetailLevel.Envelope] = EnvelopeCheckBox,
                [RadialBearingDetailLevel.Rings] = RingsCheckBox,
                [RadialBearingDetailLevel.RollingElements] = RollingElementsCheckBox,
                [RadialBearingDetailLevel.SimplifiedIso] = SimplifiedIsoCheckBox,
                [RadialBearingDetailLevel.SimplifiedGost] = SimplifiedGostCheckBox,
                [RadialBearingDetailLevel.SimplifiedIsoSolid] = SimplifiedIsoSolidCheckBox,
                [RadialBearingDetailLevel.SimplifiedGostSolid] = SimplifiedGostSolidCheckBox
            };
        }

        /// <summary>
        /// Resets SelectedLevels to an empty list, so a caller that reads it after the dialog was
        /// not confirmed gets an empty list, not null.
        /// </summary>
        private void SetSelection(List<RadialBearingDetailLevel> selectedLevels)
        {
            SelectedLevels = new List<RadialBearingDetailLevel>();
            // Example: null or an empty list ticks only Envelope, while { Rings, SimplifiedIso }
            // ticks exactly those two boxes and clears the rest.
            List<RadialBearingDetailLevel> levels = selectedLevels != null && selectedLevels.Count > 0
                ? selectedLevels
                : new List<RadialBearingDetailLevel> { RadialBearingDetailLevel.Envelope };

            foreach (KeyValuePair<RadialBearingDetailLevel, CheckBox> item in _levelBoxes)
            {
                // Boxes whose level is absent from the list are unticked explicitly, which
                // overrides any IsChecked value set in the XAML.
                item.Value.IsChecked = levels.Contains(item.Key);
            }
        }

        private void SetTexts()
        {
            Title = GetText("BearingBuildWaysTitle", "Bearing build ways");
            HintTextBlock.Text = GetText("BearingBuildWaysHint", "Select the build ways. Two or more ways go into one part, each in its own configuration.");
            ValidationTextBlock.Text = GetText("BearingBuildWaysRequired", "Select at least one build way.");
            BuildButton.Content = GetText("OkButton", "OK");
            CancelButton.Content = GetText("CancelButton", "Cancel");
            SetLevelTexts();
        }

        private void SetLevelTexts()
        {
            EnvelopeCheckBox.Content = GetText("BearingDetailEnvelope", "Envelope, one body");
            RingsCheckBox.Content = GetText("BearingDetailRings", "Rings and rolling track");
            RollingElementsCheckBox.Content = GetText("BearingDetailElements", "Rings and rolling elements");
            SimplifiedIsoCheckBox.Content = GetText("BearingDetailSimplifiedIso", "Simplified ISO 8826-1, surfaces");
            SimplifiedGostCheckBox.Content = GetText("BearingDetailSimplifiedGost", "Simplified GOST 2.420-69, surfaces");
            SimplifiedIsoSolidCheckBox.Content = GetText("BearingDetailSimplifiedIsoSolid", "Simplified ISO 8826-1, thin solid");
            SimplifiedGostSolidCheckBox.Content = GetText("BearingDetailSimplifiedGostSolid", "Simplified GOST 2.420-69, thin solid");
        }

        /// <summary>
        /// Looks the key up in the standard products texts and passes the English fallback along.
        /// </summary>
        private static string GetText(string key, string fallback)
        {
            return LocalizationText.StandardProducts(key, fallback);
        }

        private void BuildButton_Click(object sender, RoutedEventArgs e)
        {
            List<RadialBearingDetailLevel> levels = GetCheckedLevels();
            if (levels.Count == 0)
            {
                // The dialog stays open and SelectedLevels keeps its previous value.
                ValidationTextBlock.Visibility = Visibility.Visible;
                return;
            }

            SelectedLevels = levels;
            DialogResult = true;
        }

        /// <summary>
        /// The result follows the order of GetAllBuildLevels, not the map's order. A level with no
        /// checkbox is skipped by TryGetValue instead of throwing.
        /// </summary>
        private List<RadialBearingDetailLevel> GetCheckedLevels()
        {
            List<RadialBearingDetailLevel> levels = new List<RadialBearingDetailLevel>();
            foreach (RadialBearingDetailLevel level in RadialBearingDetailLevels.GetAllBuildLevels())
            {
                CheckBox box;
                // IsChecked is a nullable bool, so only a definite true counts and an
                // indeterminate box is treated as unticked.
                if (_levelBoxes.TryGetValue(level, out box) && box.IsChecked == true)
                {
                    levels.Add(level);
                }
            }

            return levels;
        }
    }
}
