/*
 * Modal WPF dialog that collects where a rolled-steel profile is built, its length, and any
 * profile values the catalog parameters leave open: flange slope, inside bend radius and approval
 * of sharp corners. The constructor sets the texts and the initial selection, then shows or hides
 * the profile panels based on the profile parameters. Change handlers keep OK enabled only while
 * the visible length input and the number fields parse. On OK the dialog fills an options object
 * and test-builds the profile parameters from it. DialogResult becomes true only if that succeeds,
 * and the caller then reads the Selected properties.
 */
using System;
using System.Windows;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks3DModelsGenerator;
using ralroto.Models.StandardProducts;

namespace ralroto.Forms.StandardProducts
{
    public partial class ProfileBuildOptionsDialog : Window
    {
        /// <summary>
        /// May be null, in which case TryValidateProfileOptions skips all profile checks.
        /// </summary>
        private readonly StandardProductParameters _profileParameters;

        internal ProfileBuildOptionsDialog(
            StandardProductBuildTarget selectedBuildTarget,
            decimal selectedLength,
            StandardProductParameters profileParameters = null)
        {
            InitializeComponent();
            _profileParameters = profileParameters;
            LengthInput.Configure(0m, 1000000m, 1m, 3, selectedLength);
            SetTexts();
            // SetSelection must run before UpdateLengthVisibility because the latter reads the
            // combo box index that SetSelection sets.
            SetSelection(selectedBuildTarget);
            UpdateLengthVisibility();
            // Runs last and sets the panel visibilities that TryReadProfileSlope and
            // TryReadProfileRootRadius later check to decide whether their fields must be read.
            SetProfileRequirements();
        }

        /// <summary>
        /// These three properties are assigned only in BuildButton_Click, so SelectedOptions stays
        /// null if the user never presses OK.
        /// </summary>
        internal StandardProductBuildTarget SelectedBuildTarget { get; private set; }
        internal decimal SelectedLength { get; private set; }
        internal StandardProductModelGenerationOptions SelectedOptions { get; private set; }

        private void SetSelection(StandardProductBuildTarget selectedBuildTarget)
        {
            // Index 1 is the selected-plane item, and every other target maps to index 0.
            // GetSelectedBuildTarget and UpdateLengthVisibility use the same index convention.
            BuildTargetComboBox.SelectedIndex = selectedBuildTarget == StandardProductBuildTarget.SelectedPlane ? 1 : 0;
        }

        private void SetTexts()
        {
            Title = GetText("ProfileBuildOptionsTitle", "Profile build options");
            HintTextBlock.Text = GetText("ProfileBuildOptionsHint", "Choose where to build the profile and its length for a new part.");
            BuildTargetLabel.Text = GetText("BuildTargetLabel", "Build target");
            NewPartItem.Content = GetText("BuildTargetNewPart", "New part");
            SelectedPlaneItem.Content = GetText("BuildTargetSelectedPlane", "Selected plane");
            LengthLabel.Text = GetText("ProfileLengthLabel", "Length, mm (0 = sketch)");
            BuildButton.Content = GetText("OkButton", "OK");
            CancelButton.Content = GetText("CancelButton", "Cancel");
            SetProfileRequirementTexts();
        }

        private void SetProfileRequirementTexts()
        {
            SlopeLabel.Text = GetText("ProfileFlangeSlopeLabel", "Flange slope, %");
            SlopeHintTextBlock.Text = GetText(
                "ProfileFlangeSlopeHint",
                "Choose the exact slope for this CAD model. The catalog does not specify an exact value.");
            SharpCornersHintTextBlock.Text = GetText(
                "ProfileSharpCornersHint",
                "The catalog does not specify corner radii. Sharp corners are a CAD approximation.");
            SharpCornersCheckBox.Content = GetText(
                "ProfileAllowSharpCorners",
                "Allow sharp corners where radii are not specified");
            RootRadiusLabel.Text = GetText("ProfileInsideBendRadiusLabel", "Inside bend radius, mm");
        }

        private void SetProfileRequirements()
        {
            SlopePanel.Visibility = RolledSteelProfileBuildParameters.IsMissing(
                _profileParameters,
                "flange_slope_percent") ? Visibility.Visible : Visibility.Collapsed;
            bool hasMissingCornerRadius = RolledSteelProfileBuildParameters.IsMissing(_profileParameters, "root_radius")
                || RolledSteelProfileBuildParameters.IsMissing(_profileParameters, "toe_radius");
            // Cold-formed profiles never show the sharp-corner panel, even when a radius is
            // missing.
            if (RolledSteelProfileGeometry.GetProfileForm(_profileParameters) == RolledSteelProfileForm.ColdFormed)
            {
                hasMissingCornerRadius = false;
            }
            SharpCornersPanel.Visibility = hasMissingCornerRadius
                ? Visibility.Visible
                : Visibility.Collapsed;
            // Range texts are assigned whether or not their panels end up visible.
            SlopeRangeTextBlock.Text = RolledSteelProfileBuildParameters.GetSlopeRangeText(_profileParameters);
            RootRadiusPanel.Visibility = RolledSteelProfileBuildParameters.RequiresRootRadiusSelection(_profileParameters)
                ? Visibility.Visible
                : Visibility.Collapsed;
            RootRadiusHintTextBlock.Text = RolledSteelProfileBuildParameters.GetRootRadiusRangeText(_profileParameters);
        }

        private void BuildTargetComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Guards against the event firing while the named element fields are still unassigned,
            // so the handlers below never touch a null BuildButton.
            if (BuildButton == null)
            {
                return;
            }

            UpdateLengthVisibility();
            UpdateBuildButtonState();
        }

        private void UpdateLengthVisibility()
        {
            // Selected-plane builds hide the length, and IsInputValid then ignores the length
            // input's validity.
            LengthPanel.Visibility = BuildTargetComboBox.SelectedIndex == 1
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private void LengthInput_ValidStateChanged(object sender, EventArgs e)
        {
            UpdateBuildButtonState();
        }

        private void ProfileNumberTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Handles the number text boxes. A sender that is not a TextBox skips the coloring but
            // still refreshes the OK button.
            var textBox = sender as System.Windows.Controls.TextBox;
            if (textBox != null)
            {
                SetNumberFieldState(textBox, IsNumberFieldValid(textBox));
            }
            UpdateBuildButtonState();
        }

        private static void SetNumberFieldState(System.Windows.Controls.TextBox textBox, bool isValid)
        {
            if (isValid)
            {
                // ClearValue drops the local error brushes so the style or default brushes apply
                // again, instead of assigning fixed colors.
                textBox.ClearValue(System.Windows.Controls.TextBox.BackgroundProperty);
                textBox.ClearValue(System.Windows.Controls.TextBox.BorderBrushProperty);
                return;
            }
            textBox.Background = InputStateBrushes.ErrorBackground;
            textBox.BorderBrush = InputStateBrushes.ErrorAccent;
        }

        private void UpdateBuildButtonState()
        {
            if (BuildButton == null)
            {
                return;
            }

            BuildButton.IsEnabled = IsInputValid();
        }

        private static string GetText(string key, string fallback)
        {
            return LocalizationText.StandardProducts(key, fallback);
        }

        private void BuildButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInputValid())
            {
                return;
            }

            SelectedBuildTarget = GetSelectedBuildTarget();
            // An empty length is stored as 0, which CreateSelectedOptions turns into a null
            // Length.
            SelectedLength = LengthInput.IsEmpty ? 0m : LengthInput.Value;
            SelectedOptions = CreateSelectedOptions();
            // If profile validation fails, the dialog stays open with a message, and the Selected
            // properties keep the values assigned just above.
            if (!TryValidateProfileOptions(SelectedOptions))
            {
                return;
            }

            DialogResult = true;
        }

        private bool IsInputValid()
        {
            // Blank number fields count as valid here. A blank field is rejected only at OK time,
            // and only when its panel is visible.
            return (LengthPanel.Visibility != Visibility.Visible || LengthInput.IsValid)
                && IsNumberFieldValid(SlopeTextBox)
                && IsNumberFieldValid(RootRadiusTextBox);
        }

        private static bool IsNumberFieldValid(System.Windows.Controls.TextBox textBox)
        {
            decimal value;
            return string.IsNullOrWhiteSpace(textBox.Text) || TryReadNumber(textBox.Text, out value);
        }

        private bool TryValidateProfileOptions(StandardProductModelGenerationOptions options)
        {
            if (_profileParameters == null)
            {
                return true;
            }

            if (!TryReadProfileSlope(options))
            {
                return false;
            }

            if (!TryReadProfileRootRadius(options))
            {
                return false;
            }

            // The checkbox state is copied even when its panel is collapsed.
            options.AllowSharpProfileCorners = SharpCornersCheckBox.IsChecked == true;
            try
            {
                // Called only to validate the combined options, and its result is discarded. Only
                // an ArgumentException is caught and shown; other exception types propagate out of
                // the click handler.
                RolledSteelProfileBuildParameters.Create(_profileParameters, options);
                return true;
            }
            catch (ArgumentException ex)
            {
                ValidationTextBlock.Text = ex.Message;
                return false;
            }
        }

        private bool TryReadProfileSlope(StandardProductModelGenerationOptions options)
        {
            if (SlopePanel.Visibility == Visibility.Visible)
            {
                decimal value;
                if (!TryReadNumber(SlopeTextBox.Text, out value))
                {
                    ValidationTextBlock.Text = GetText(
                        "ProfileSlopeRequired",
                        "Enter an exact flange slope in percent.");
                    return false;
                }
                // The slope is written only when its panel is visible; otherwise the option keeps
                // its initial value.
                options.ProfileFlangeSlopePercent = value;
            }
            return true;
        }

        private bool TryReadProfileRootRadius(StandardProductModelGenerationOptions options)
        {
            if (RootRadiusPanel.Visibility != Visibility.Visible)
            {
                return true;
            }

            decimal value;
            if (!TryReadNumber(RootRadiusTextBox.Text, out value))
            {
                ValidationTextBlock.Text = GetText(
                    "ProfileInsideBendRadiusRequired",
                    "Enter an exact inside bend radius in millimeters.");
                return false;
            }
            // The user types millimetres, and dividing by the millimetres in one profile unit
            // converts the value into the profile's unit. For example, if GetMillimeters(1, unit)
            // returned 10, an entry of 5 would be stored as 0.5. _profileParameters is non-null
            // here because TryValidateProfileOptions returns early when it is null.
            options.ProfileRootRadius = value
                / ProductLengthUnits.GetMillimeters(1m, _profileParameters.Unit);
            return true;
        }

        private static bool TryReadNumber(string text, out decimal value)
        {
            // Thousands separators are disallowed so a group separator is never silently dropped.
            // The current culture is tried first, then the invariant culture. In a culture with a
            // comma decimal separator, "2,5" parses as 2.5 on the first try. "2.5" fails there
            // because the dot is a group separator, then parses as 2.5 in the invariant culture.
            return decimal.TryParse(text,
                    System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands,
                    System.Globalization.CultureInfo.CurrentCulture, out value)
                || decimal.TryParse(text,
                    System.Globalization.NumberStyles.Number & ~System.Globalization.NumberStyles.AllowThousands,
                    System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        private StandardProductBuildTarget GetSelectedBuildTarget()
        {
            // Any index other than 1, including -1 when nothing is selected, yields NewPart.
            if (BuildTargetComboBox.SelectedIndex != 1)
            {
                return StandardProductBuildTarget.NewPart;
            }

            return StandardProductBuildTarget.SelectedPlane;
        }

        private StandardProductModelGenerationOptions CreateSelectedOptions()
        {
            // Length is set only for a new part with a positive value; a zero length, or any
            // selected-plane build, gives null. The unit is fixed to "mm", matching the millimetre
            // label of the length input.
            bool isNewPart = SelectedBuildTarget == StandardProductBuildTarget.NewPart;
            return new StandardProductModelGenerationOptions
            {
                BuildTarget = SelectedBuildTarget,
                Length = isNewPart && SelectedLength > 0m ? SelectedLength : (decimal?)null,
                Unit = "mm"
            };
        }
    }
}
