/*
 * Lets the user tick one or more screw thread display ways and hands them back through
 * SelectedDisplays. The constructor maps each display to its checkbox, sets the localized texts
 * and ticks the boxes named by ScrewThreadDisplays.GetBuildDisplays for the passed list. The build
 * button reads the boxes in the order of GetAllBuildDisplays. With nothing ticked it shows the
 * validation text and stays open; otherwise it stores the displays and closes with DialogResult
 * true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Forms.StandardProducts
{
    /// <summary>
    /// Shows the user the screw thread display ways and returns the selected build ways.
    /// Two or more ways go into one part.
    /// </summary>
    public partial class ThreadDisplayOptionsDialog : Window
    {
        /// <summary>
        /// Filled in the constructor after InitializeComponent, because the checkbox fields are
        /// only assigned there.
        /// </summary>
        private readonly Dictionary<ScrewThreadDisplay, System.Windows.Controls.CheckBox> _displayBoxes;

        internal ThreadDisplayOptionsDialog(List<ScrewThreadDisplay> selectedDisplays)
        {
            InitializeComponent();
            _displayBoxes = new Dictionary<ScrewThreadDisplay, System.Windows.Controls.CheckBox>
            {
                [ScrewThreadDisplay.Cosmetic] = CosmeticCheckBox,
                [ScrewThreadDisplay.HelixCurve] = HelixCurveCheckBox,
                [ScrewThreadDisplay.FullThread] = FullThreadCheckBox
            };
            SetTexts();
            SetSelection(selectedDisplays);
        }

        /// <summary>The build ways chosen by the user. Each of them becomes one configuration.</summary>
        internal List<ScrewThreadDisplay> SelectedDisplays { get; private set; }

        private void SetSelection(List<ScrewThreadDisplay> selectedDisplays)
        {
            // Starts empty, so a caller reading it after the dialog was not confirmed gets an
            // empty list, not null.
            SelectedDisplays = new List<ScrewThreadDisplay>();
            // The passed list goes through GetBuildDisplays and is not checked here, so the
            // starting ticks come from whatever that call returns for it.
            List<ScrewThreadDisplay> build = ScrewThreadDisplays.GetBuildDisplays(selectedDisplays);
            foreach (KeyValuePair<ScrewThreadDisplay, System.Windows.Controls.CheckBox> item in _displayBoxes)
            {
                // Displays not returned by GetBuildDisplays are unticked explicitly.
                item.Value.IsChecked = build.Contains(item.Key);
            }
        }

        private void SetTexts()
        {
            Title = GetText("ThreadDisplayWaysTitle", "Thread display ways");
            HintTextBlock.Text = GetText("ThreadDisplayWaysHint", "Select how the thread is shown. Two or more ways go into one part, each in its own configuration.");
            ValidationTextBlock.Text = GetText("ThreadDisplayWaysRequired", "Select at least one thread display way.");
            CosmeticCheckBox.Content = GetText("ThreadDisplayCosmetic", "Cosmetic thread designation");
            HelixCurveCheckBox.Content = GetText("ThreadDisplayHelixCurve", "Helix curve on the shank surface");
            FullThreadCheckBox.Content = GetText("ThreadDisplayFullThread", "Full thread, modelled turns");
            BuildButton.Content = GetText("OkButton", "OK");
            CancelButton.Content = GetText("CancelButton", "Cancel");
        }

        private static string GetText(string key, string fallback)
        {
            return LocalizationText.StandardProducts(key, fallback);
        }

        private void BuildButton_Click(object sender, RoutedEventArgs e)
        {
            List<ScrewThreadDisplay> displays = GetCheckedDisplays();
            if (displays.Count == 0)
            {
                // The dialog stays open and SelectedDisplays keeps its earlier value.
                ValidationTextBlock.Visibility = Visibility.Visible;
                return;
            }

            SelectedDisplays = displays;
            DialogResult = true;
        }

        /// <summary>
        /// The order of the result follows GetAllBuildDisplays.
        /// </summary>
        private List<ScrewThreadDisplay> GetCheckedDisplays()
        {
            List<ScrewThreadDisplay> displays = new List<ScrewThreadDisplay>();
            foreach (ScrewThreadDisplay display in ScrewThreadDisplays.GetAllBuildDisplays())
            {
                // This uses the indexer directly, so every display that GetAllBuildDisplays
                // returns must have an entry in _displayBoxes, or a KeyNotFoundException is
                // thrown. Only a definite true counts as ticked.
                if (_displayBoxes[display].IsChecked == true)
                {
                    displays.Add(display);
                }
            }

            return displays;
        }
    }
}
