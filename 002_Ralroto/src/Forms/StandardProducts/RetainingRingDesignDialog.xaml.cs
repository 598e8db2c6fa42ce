/*
 * Lets the user choose between the tapered and stepped retaining ring designs, shown as pictures.
 * The constructor sets hint texts for a bore ring or a shaft ring, swaps in the bore ring pictures
 * when needed and checks the radio button matching the passed design. SelectedDesign holds the
 * passed design until the build button overwrites it from the radio buttons and closes with
 * DialogResult true.
 */
using System.Windows;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Forms.StandardProducts
{
    /// <summary>
    /// Shows figure 1 of DIN 471 or DIN 472 so the user can select the retaining ring design.
    /// </summary>
    public partial class RetainingRingDesignDialog : Window
    {
        /// <summary>
        /// WPF path markup that Geometry.Parse turns into the bore ring picture for design a. It is
        /// used only when the dialog is opened for a bore ring.
        /// </summary>
        private const string BoreTaperedPicture = "F0 M -2.67,10.413 L -1.627,6.345 L -4.678,5.562 A 1.05,1.05 0 0 0 -5.438,5.655 A 2.1,2.1 0 0 1 -8.333,4.704 A 9.217,9.217 0 1 1 8.333,4.704 A 2.1,2.1 0 0 1 5.438,5.655 A 1.05,1.05 0 0 0 4.678,5.562 L 1.627,6.345 L 2.67,10.413 A 10.75,10.75 0 1 0 -2.67,10.413 Z M -5.183,7.857 A 1,1 0 1 1 -3.183,7.857 A 1,1 0 1 1 -5.183,7.857 Z M 3.183,7.857 A 1,1 0 1 1 5.183,7.857 A 1,1 0 1 1 3.183,7.857 Z";

        /// <summary>
        /// Path markup for the bore ring picture of design b, parsed the same way.
        /// </summary>
        private const string BoreSteppedPicture = "F0 M -2.67,10.413 L -1.627,6.345 A 6.55,6.55 0 0 1 -3.934,5.237 L -4.466,5.945 A 2.1,2.1 0 0 1 -7.865,5.888 A 9.6,9.6 0 0 1 -4.225,-8.237 L -4.225,-7.318 A 8.45,8.45 0 0 1 4.225,-7.318 L 4.225,-8.237 A 9.6,9.6 0 0 1 7.865,5.888 A 2.1,2.1 0 0 1 4.466,5.945 L 3.934,5.237 A 6.55,6.55 0 0 1 1.627,6.345 L 2.67,10.413 A 10.75,10.75 0 1 0 -2.67,10.413 Z M -5.183,7.857 A 1,1 0 1 1 -3.183,7.857 A 1,1 0 1 1 -5.183,7.857 Z M 3.183,7.857 A 1,1 0 1 1 5.183,7.857 A 1,1 0 1 1 3.183,7.857 Z";

        internal RetainingRingDesignDialog(ShaftRetainingRingDesign design, bool isBoreRing)
        {
            InitializeComponent();
            SetTexts(isBoreRing);
            if (isBoreRing)
            {
                // A shaft ring keeps the pictures defined in the XAML.
                SetBoreRingPictures();
            }

            SetSelection(design);
        }

        /// <summary>The design chosen by the user.</summary>
        internal ShaftRetainingRingDesign SelectedDesign { get; private set; }

        /// <summary>
        /// Any design other than Stepped checks the tapered button. SelectedDesign still keeps the
        /// exact value passed in until the user confirms.
        /// </summary>
        private void SetSelection(ShaftRetainingRingDesign design)
        {
            SelectedDesign = design;
            bool stepped = design == ShaftRetainingRingDesign.Stepped;
            SteppedRadioButton.IsChecked = stepped;
            TaperedRadioButton.IsChecked = !stepped;
        }

        private void SetBoreRingPictures()
        {
            // Parse runs on each opening of a bore ring dialog and replaces whatever geometry the
            // XAML assigned to the paths.
            TaperedPicturePath.Data = System.Windows.Media.Geometry.Parse(BoreTaperedPicture);
            SteppedPicturePath.Data = System.Windows.Media.Geometry.Parse(BoreSteppedPicture);
        }

        private void SetTexts(bool isBoreRing)
        {
            Title = GetText("RingDesignTitle", "Retaining ring design");
            HintTextBlock.Text = isBoreRing
                ? GetText("BoreRingDesignHint", "Select the ring design from DIN 472, Figure 1. The standard leaves the shape to the manufacturer.")
                : GetText("RingDesignHint", "Select the ring design from DIN 471, Figure 1. The standard leaves the shape to the manufacturer.");
            TaperedTextBlock.Text = GetText("RingDesignTapered", "Design a");
            SteppedTextBlock.Text = GetText("RingDesignStepped", "Design b");
            BuildButton.Content = GetText("OkButton", "OK");
            CancelButton.Content = GetText("CancelButton", "Cancel");
        }

        private static string GetText(string key, string fallback)
        {
            return LocalizationText.StandardProducts(key, fallback);
        }

        private void BuildButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the stepped button is read, so any other state, including neither button
            // checked, yields Tapered.
            SelectedDesign = SteppedRadioButton.IsChecked == true
                ? ShaftRetainingRingDesign.Stepped
                : ShaftRetainingRingDesign.Tapered;
            DialogResult = true;
        }
    }
}
