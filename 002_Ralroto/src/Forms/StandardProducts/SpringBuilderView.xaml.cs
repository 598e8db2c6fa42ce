/*
 * Provides a WPF control where the user enters spring geometry, end forms and an optional
 * calculation material, sees a pitch preview and a static verification, and asks a generation
 * service to build the part. The constructor configures the inputs and attaches handlers, then
 * sets a loaded flag that unlocks the update methods. Almost every input change runs
 * UpdatePreviews, which computes the pitch preview first because that step sets the geometry-valid
 * flag read by the verification preview and the Create button. The three diameter fields are
 * recalculated from whichever one was edited last. Materials come from an API client the host
 * passes in through ConfigureMaterialClient; each fetch gets its own cancellation source, and a
 * result is applied only if its source is still the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Dialogs;
using ralroto.Models.Materials;
using ralroto.Models.StandardProducts;
using ralroto.Services;
using ralroto.Services.Localization;
using ralroto.Services.StandardProducts;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Forms.StandardProducts
{
    public partial class SpringBuilderView : System.Windows.Controls.UserControl
    {
        #region Variables

        /// <summary>
        /// Shared by every Create click; GenerateAsync is not used, so generation runs
        /// synchronously on the UI thread inside CreateButton_Click.
        /// </summary>
        private readonly SpringModelGenerationService _generationService = new SpringModelGenerationService();
        private string _statusMessage = ReadyText;
        /// <summary>
        /// The diameter the user edited most recently. UpdateDependentDiameters recalculates the
        /// other two from it and never overwrites this one.
        /// </summary>
        private SpringDiameterKind _leadingDiameter = SpringDiameterKind.Outer;
        /// <summary>
        /// Stays false until the constructor has finished wiring everything. Update methods check
        /// it and do nothing before then, so handlers fired during setup cannot read
        /// half-configured controls.
        /// </summary>
        private bool _areControlsLoaded = false;
        private bool _isGenerating = false;
        /// <summary>
        /// Written only by the pitch preview (SetPitchPreviewInfo and SetPitchPreviewError). Read
        /// by the verification preview and by IsReadyForGeneration, so the pitch preview must run
        /// before either of them.
        /// </summary>
        private bool _isGeometryValid = false;
        /// <summary>
        /// Set while UpdateDependentDiameters writes the derived diameters, so
        /// Diameter_ValueChanged can ignore those writes instead of treating them as user edits.
        /// </summary>
        private bool _isDiameterUpdating = false;
        /// <summary>
        /// The text of the last failed material load, or empty when the last load succeeded or a
        /// new load has started. A non-empty value turns the missing-material message into an
        /// error.
        /// </summary>
        private string _materialLoadError = "";
        private readonly SpringVerificationService _verificationService = new SpringVerificationService();
        /// <summary>
        /// Purpose code that the purpose list always puts first and that GetSelectedPurposeCode
        /// falls back to when nothing is selected.
        /// </summary>
        private const string DefaultMaterialPurposeCode = "springs";
        private StandardProductApiClient _materialApiClient;
        /// <summary>
        /// The cancellation source of the newest material fetch, or null. Requests are matched by
        /// reference, so a reply is applied only if its source is still stored here.
        /// </summary>
        private CancellationTokenSource _materialRequest;
        private bool _areMaterialsLoaded = false;
        /// <summary>
        /// Set once by DisposeMaterialRequests and never cleared. After that no new fetch starts
        /// and any pending reply is discarded.
        /// </summary>
        private bool _isMaterialDisposed = false;
        private bool _isMaterialLoading = false;
        /// <summary>
        /// Guards programmatic changes to the purpose list so that refilling it does not start
        /// another fetch through the selection handler.
        /// </summary>
        private bool _isPurposeUpdating = false;

        /// <summary>
        /// Deflection axis range, relative to the working deflection, for springs without a solid limit.
        /// </summary>
        private const double ExtensionChartRangeFactor = 1.25;
        /// <summary>
        /// Static, so each choice image is converted once and reused by every instance of the view.
        /// </summary>
        private static readonly System.Windows.Media.Imaging.BitmapSource CompressionImage = CreateImage(ralroto.Properties.Resources.spring_type_compression);
        private static readonly System.Windows.Media.Imaging.BitmapSource ExtensionImage = CreateImage(ralroto.Properties.Resources.spring_type_extension);
        private static readonly System.Windows.Media.Imaging.BitmapSource RightHandImage = CreateImage(ralroto.Properties.Resources.spring_hand_right);
        private static readonly System.Windows.Media.Imaging.BitmapSource LeftHandImage = CreateImage(ralroto.Properties.Resources.spring_hand_left);
        private static readonly System.Windows.Media.Imaging.BitmapSource RoundSectionImage = CreateImage(ralroto.Properties.Resources.spring_section_round);
        private static readonly System.Windows.Media.Imaging.BitmapSource RectangularSectionImage = CreateImage(ralroto.Properties.Resources.spring_section_rectangular);
        private static readonly System.Windows.Media.Imaging.BitmapSource NoEndImage = CreateImage(ralroto.Properties.Resources.spring_end_none);
        private static readonly System.Windows.Media.Imaging.BitmapSource GroundEndImage = CreateImage(ralroto.Properties.Resources.spring_end_ground);
        private static readonly System.Windows.Media.Imaging.BitmapSource ClosedGroundEndImage = CreateImage(ralroto.Properties.Resources.spring_end_closed_ground);

        #endregion Variables

        #region Constructors

        /// <summary>
        /// The order matters: selections are set before handlers are attached, so setting them
        /// raises no change events. The loaded flag is set only after all wiring is done. The
        /// update calls after that flag bring images, visibility, diameters and previews in line
        /// with the initial values.
        /// </summary>
        public SpringBuilderView()
        {
            InitializeComponent();
            ApplyLocalization();
            ConfigureInputs();
            InitializeMaterialAndVerificationControls();
            SetInitialSelections();
            AttachEvents();
            AttachMaterialAndVerificationEvents();
            SetStaticImages();
            // Everything above ran with this flag false, so the guarded update methods were
            // no-ops. The calls below are the first real refresh.
            _areControlsLoaded = true;
            UpdateSectionFields();
            UpdateLoadFields();
            UpdateChoiceImages();
            UpdateDependentDiameters();
            UpdatePreviews();
        }

        #endregion Constructors

        #region Properties

        public string StatusMessage
        {
            get { return _statusMessage; }
        }

        internal System.Windows.Controls.Button DefaultButton
        {
            get { return CreateButton; }
        }

        #endregion Properties

        #region Events

        public event EventHandler StatusMessageChanged;

        #endregion Events

        #region Event Handlers

        /// <summary>
        /// Changes the status text and raises StatusMessageChanged only when the text actually
        /// differs. Null becomes empty text, so listeners never see null, and repeated identical
        /// messages from the frequent previews do not flood them.
        /// </summary>
        private void SetStatus(string message)
        {
            string text = message ?? "";
            if (_statusMessage == text)
            {
                return;
            }

            _statusMessage = text;
            // The delegate is copied to a local first, so an unsubscription between the null check
            // and the call cannot leave it null.
            EventHandler handler = StatusMessageChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Configures each geometry input with its own range and initial value. The two
        /// verification inputs are configured separately in ConfigureVerificationInputs.
        /// </summary>
        private void ConfigureInputs()
        {
            WireDiameterInput.Configure(0.01m, 100m, 0.1m, 2, 2m);
            SectionWidthInput.Configure(0.01m, 100m, 0.1m, 2, 3m);
            SectionThicknessInput.Configure(0.01m, 100m, 0.1m, 2, 2m);
            OuterDiameterInput.Configure(0.1m, 2000m, 0.5m, 2, 20m);
            MeanDiameterInput.Configure(0m, 2000m, 0.5m, 2, 18m);
            InnerDiameterInput.Configure(0m, 2000m, 0.5m, 2, 16m);
            FreeLengthInput.Configure(0.1m, 10000m, 1m, 2, 60m);
            TotalCoilsInput.Configure(1m, 500m, 0.5m, 2, 8m);
        }

        /// <summary>
        /// The combo box indexes here must match the item order in the XAML. The end-form boxes are
        /// set by casting the enum value, so their items must appear in the same order as the
        /// numeric values of SpringEndForm.
        /// </summary>
        private void SetInitialSelections()
        {
            SpringTypeComboBox.SelectedIndex = 0;
            HandComboBox.SelectedIndex = 0;
            SectionComboBox.SelectedIndex = 0;
            StartEndComboBox.SelectedIndex = (int)SpringEndForm.ClosedAndGround;
            EndEndComboBox.SelectedIndex = (int)SpringEndForm.ClosedAndGround;
        }

        /// <summary>
        /// SectionWidthInput goes to the plain parameter handler, not SectionSize_ValueChanged,
        /// because only the radial size (wire diameter or thickness) affects the derived diameters;
        /// the axial width does not.
        /// </summary>
        private void AttachEvents()
        {
            SpringTypeComboBox.SelectionChanged += SpringTypeComboBox_SelectionChanged;
            HandComboBox.SelectionChanged += HandComboBox_SelectionChanged;
            SectionComboBox.SelectionChanged += SectionComboBox_SelectionChanged;
            StartEndComboBox.SelectionChanged += EndComboBox_SelectionChanged;
            EndEndComboBox.SelectionChanged += EndComboBox_SelectionChanged;
            WireDiameterInput.ValueChanged += SectionSize_ValueChanged;
            SectionWidthInput.ValueChanged += Parameter_ValueChanged;
            SectionThicknessInput.ValueChanged += SectionSize_ValueChanged;
            OuterDiameterInput.ValueChanged += Diameter_ValueChanged;
            MeanDiameterInput.ValueChanged += Diameter_ValueChanged;
            InnerDiameterInput.ValueChanged += Diameter_ValueChanged;
            FreeLengthInput.ValueChanged += Parameter_ValueChanged;
            TotalCoilsInput.ValueChanged += Parameter_ValueChanged;
            CreateButton.Click += CreateButton_Click;
            // Any input switching between valid and invalid also refreshes the previews, so the
            // Create button and status follow the validity of the fields.
            AttachInputValidation();
        }

        private void AttachInputValidation()
        {
            DecimalInput[] inputs = GetAllInputs();
            foreach (DecimalInput input in inputs)
            {
                input.ValidStateChanged += Input_ValidStateChanged;
            }
        }

        /// <summary>
        /// Lists every numeric input, including the two verification inputs, so all of them get a
        /// validity handler.
        /// </summary>
        private DecimalInput[] GetAllInputs()
        {
            return new DecimalInput[]
            {
                WireDiameterInput,
                SectionWidthInput,
                SectionThicknessInput,
                OuterDiameterInput,
                MeanDiameterInput,
                InnerDiameterInput,
                FreeLengthInput,
                TotalCoilsInput,
                WorkingDeflectionInput,
                InitialTensionInput
            };
        }

        /// <summary>
        /// Switching type resets both end forms to the type's default and shows or hides the
        /// initial-tension row before the previews are recomputed.
        /// </summary>
        private void SpringTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SpringTypeImage.Source = GetSpringTypeImage();
            SetDefaultEnds();
            UpdateLoadFields();
            UpdatePreviews();
        }

        private void HandComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HandImage.Source = GetHandImage();
        }

        private void SectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SectionImage.Source = GetSectionImage();
            UpdateSectionFields();
            UpdateDependentDiameters();
            UpdatePreviews();
        }

        /// <summary>
        /// Both end-form boxes share this handler; UpdateEndImage uses the sender to pick which
        /// image to change.
        /// </summary>
        private void EndComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateEndImage(sender as System.Windows.Controls.ComboBox);
            UpdatePreviews();
        }

        private void Parameter_ValueChanged(object sender, EventArgs e)
        {
            UpdatePreviews();
        }

        private void Input_ValidStateChanged(object sender, EventArgs e)
        {
            UpdatePreviews();
        }

        /// <summary>
        /// Checks the fields first, then readiness. The readiness message depends on the cause: a
        /// material load in progress, or a selected material with no standard (the only other way
        /// IsReadyForGeneration can fail once geometry is valid).
        /// </summary>
        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInputValid())
            {
                SetStatus(InvalidInputText);
                return;
            }

            if (!IsReadyForGeneration())
            {
                string message = _isMaterialLoading
                    ? GetText("StatusWaitMaterials", "Wait until material loading is complete.")
                    : GetText("StatusSelectStandard", "Select a standard for the material.");
                SetStatus(message);
                return;
            }

            SpringModelOptions options = GetOptions();
            SolidWorksMaterial material = GetSelectedMaterial();
            string standard = GetSelectedStandard();

            // SetBusy(true) disables the parameter panel and the button for the duration of the
            // synchronous Generate call. The finally block restores them even if Generate throws;
            // in that case the exception propagates and no result is shown.
            SetBusy(true);
            StandardProductModelGenerationResult result;
            try
            {
                result = _generationService.Generate(options, material, standard);
            }
            finally
            {
                SetBusy(false);
            }

            // ShowGenerationResult runs only after the busy state has been cleared, so its status
            // text replaces the "building" message.
            ShowGenerationResult(result);
        }

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Applies the type's default end forms: none for extension springs, closed and ground
        /// otherwise. It does nothing before the control is loaded, so the initial selections made
        /// in SetInitialSelections are kept.
        /// </summary>
        private void SetDefaultEnds()
        {
            if (!_areControlsLoaded)
            {
                return;
            }

            // SelectedIndex is set from the enum value, which relies on the combo items being in
            // enum order.
            int endForm = GetSpringType() == SpringType.Extension ? (int)SpringEndForm.None : (int)SpringEndForm.ClosedAndGround;
            StartEndComboBox.SelectedIndex = endForm;
            EndEndComboBox.SelectedIndex = endForm;
        }

        /// <summary>
        /// Round sections show only the wire diameter row; rectangular sections show only the width
        /// and thickness rows.
        /// </summary>
        private void UpdateSectionFields()
        {
            bool isRound = GetSection() == SpringSectionShape.Round;
            WireDiameterRow.Visibility = GetVisibility(isRound);
            SectionWidthRow.Visibility = GetVisibility(!isRound);
            SectionThicknessRow.Visibility = GetVisibility(!isRound);
        }

        /// <summary>
        /// Builds the geometry from the current options to show pitch and active coils, and records
        /// whether the geometry is valid. Invalid fields and an ArgumentException from
        /// SpringGeometry.Create both count as invalid geometry. Other exception types are not
        /// caught.
        /// </summary>
        private void UpdatePitchPreview()
        {
            if (!_areControlsLoaded)
            {
                return;
            }

            // Field validity is checked before building the geometry, so Create never receives
            // values the inputs themselves reject.
            if (!IsInputValid())
            {
                SetPitchPreviewError(InvalidInputText);
                return;
            }

            try
            {
                SpringGeometry geometry = SpringGeometry.Create(GetOptions());
                string message = string.Format(
                    GetText("PitchPreviewFormat", "Pitch {0} mm, active coils {1}."),
                    FormatMillimeters(geometry.Pitch),
                    FormatNumber(geometry.ActiveCoils));
                SetPitchPreviewInfo(message);
            }
            catch (ArgumentException exception)
            {
                // The exception message may start with a bracketed code; GetDiagnosticDescription
                // keeps only the text after it.
                SetPitchPreviewError(GetDiagnosticDescription(exception.Message));
            }
        }

        /// <summary>
        /// The pitch preview must run first: it sets _isGeometryValid, which the verification
        /// preview reads.
        /// </summary>
        private void UpdatePreviews()
        {
            UpdatePitchPreview();
            UpdateVerificationPreview();
        }

        /// <summary>
        /// A valid pitch also resets the status to Ready, replacing any earlier error text. The
        /// verification preview that follows may set a new status.
        /// </summary>
        private void SetPitchPreviewInfo(string message)
        {
            _isGeometryValid = true;
            SetPitchPreviewState(message, false);
            SetStatus(ReadyText);
        }

        /// <summary>
        /// Marks the geometry as invalid and copies the error into both the pitch box and the
        /// status.
        /// </summary>
        private void SetPitchPreviewError(string message)
        {
            _isGeometryValid = false;
            SetPitchPreviewState(message, true);
            SetStatus(message);
        }

        /// <summary>
        /// Switches the pitch box between info and error brushes, then re-evaluates the Create
        /// button, since geometry validity has just been written.
        /// </summary>
        private void SetPitchPreviewState(string message, bool isError)
        {
            PitchTextBlock.Text = message;
            PitchTextBlock.Foreground = isError ? InputStateBrushes.ErrorAccent : InputStateBrushes.InfoText;
            PitchBorder.Background = isError ? InputStateBrushes.ErrorBackground : InputStateBrushes.InfoBackground;
            PitchBorder.BorderBrush = isError ? InputStateBrushes.ErrorAccent : InputStateBrushes.InfoBorder;
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Holds the generating flag, the disabled panel, the wait cursor and the button state
        /// together. Only entering the busy state changes the status; on exit the caller sets the
        /// result message.
        /// </summary>
        private void SetBusy(bool isBusy)
        {
            _isGenerating = isBusy;
            ParametersPanel.IsEnabled = !isBusy;
            UpdateCreateButtonState();
            Cursor = isBusy ? System.Windows.Input.Cursors.Wait : System.Windows.Input.Cursors.Arrow;
            if (isBusy)
            {
                SetStatus(GetText("StatusBuilding", "Building the spring in SolidWorks..."));
            }
        }

        private static Visibility GetVisibility(bool isVisible)
        {
            return isVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Checks only the section fields that are visible for the current section, plus the
        /// diameters, free length and coil count. The verification inputs are checked separately,
        /// because verification is optional for generation.
        /// </summary>
        private bool IsInputValid()
        {
            if (!IsSectionInputValid())
            {
                return false;
            }

            return OuterDiameterInput.IsValid && MeanDiameterInput.IsValid && InnerDiameterInput.IsValid &&
                FreeLengthInput.IsValid && TotalCoilsInput.IsValid;
        }

        private bool IsSectionInputValid()
        {
            if (GetSection() == SpringSectionShape.Round)
            {
                return WireDiameterInput.IsValid;
            }

            return SectionWidthInput.IsValid && SectionThicknessInput.IsValid;
        }

        /// <summary>
        /// Only the outer diameter is passed; mean and inner are derived from it and the section,
        /// so they do not appear in the options. The hand is right unless the second item is
        /// selected, which includes no selection (-1). Lengths are passed in millimetres.
        /// </summary>
        private SpringModelOptions GetOptions()
        {
            return new SpringModelOptions
            {
                Type = GetSpringType(),
                Section = GetSection(),
                WireDiameter = WireDiameterInput.Value,
                SectionWidth = SectionWidthInput.Value,
                SectionThickness = SectionThicknessInput.Value,
                OuterDiameter = OuterDiameterInput.Value,
                FreeLength = FreeLengthInput.Value,
                TotalCoils = TotalCoilsInput.Value,
                IsRightHand = HandComboBox.SelectedIndex != 1,
                StartEnd = GetEndForm(StartEndComboBox),
                EndEnd = GetEndForm(EndEndComboBox),
                Unit = "mm"
            };
        }

        private SpringType GetSpringType()
        {
            // Index 1 means extension; any other index, including -1, means compression.
            return SpringTypeComboBox.SelectedIndex == 1 ? SpringType.Extension : SpringType.Compression;
        }

        private SpringSectionShape GetSection()
        {
            return SectionComboBox.SelectedIndex == 1 ? SpringSectionShape.Rectangular : SpringSectionShape.Round;
        }

        /// <summary>
        /// Casts the selected index straight to the enum, so the item order must match the enum
        /// values. No selection (-1) maps to None.
        /// </summary>
        private static SpringEndForm GetEndForm(System.Windows.Controls.ComboBox comboBox)
        {
            return comboBox.SelectedIndex >= 0 ? (SpringEndForm)comboBox.SelectedIndex : SpringEndForm.None;
        }

        /// <summary>
        /// Ignores the writes made by UpdateDependentDiameters. A user edit makes the sender the
        /// leading diameter; for example, typing into the inner field makes Inner leading, and the
        /// outer and mean fields are then recalculated from it.
        /// </summary>
        private void Diameter_ValueChanged(object sender, EventArgs e)
        {
            if (_isDiameterUpdating)
            {
                return;
            }

            _leadingDiameter = GetDiameterKind(sender as DecimalInput);
            UpdateDependentDiameters();
            UpdatePreviews();
        }

        /// <summary>
        /// The wire diameter or thickness changes the gap between the outer, mean and inner
        /// diameters, so the dependent diameters are recalculated from the unchanged leading one.
        /// </summary>
        private void SectionSize_ValueChanged(object sender, EventArgs e)
        {
            UpdateDependentDiameters();
            UpdatePreviews();
        }

        /// <summary>
        /// Recalculates the two non-leading diameters from the leading value and the radial section
        /// size. It is skipped before load, or when the section size or leading diameter is
        /// invalid, so derived values are never computed from rejected input.
        /// </summary>
        private void UpdateDependentDiameters()
        {
            if (!_areControlsLoaded || !CanUpdateDiameters())
            {
                return;
            }

            SpringDiameterSet diameters = SpringDiameterSet.GetFrom(
                _leadingDiameter,
                GetLeadingDiameterInput().Value,
                GetRadialSectionSize());

            // The flag stays set while the three fields are written and is cleared in finally, so
            // a throwing setter cannot leave the diameter handler permanently muted.
            _isDiameterUpdating = true;
            try
            {
                SetDependentDiameter(OuterDiameterInput, SpringDiameterKind.Outer, diameters.Outer);
                SetDependentDiameter(MeanDiameterInput, SpringDiameterKind.Mean, diameters.Mean);
                SetDependentDiameter(InnerDiameterInput, SpringDiameterKind.Inner, diameters.Inner);
            }
            finally
            {
                _isDiameterUpdating = false;
            }
        }

        /// <summary>
        /// Skips the leading field so the value the user typed is never rewritten, even if the
        /// recalculated set would round it differently.
        /// </summary>
        private void SetDependentDiameter(DecimalInput input, SpringDiameterKind kind, decimal value)
        {
            if (_leadingDiameter == kind)
            {
                return;
            }

            input.Value = value;
        }

        /// <summary>
        /// Needs a valid radial size and a valid leading diameter. The other two diameters may be
        /// invalid, because they are about to be overwritten.
        /// </summary>
        private bool CanUpdateDiameters()
        {
            if (!IsSectionInputValid())
            {
                return false;
            }

            return GetLeadingDiameterInput().IsValid;
        }

        /// <summary>
        /// Returns the outer input for Outer and for any value not matched above.
        /// </summary>
        private DecimalInput GetLeadingDiameterInput()
        {
            if (_leadingDiameter == SpringDiameterKind.Mean)
            {
                return MeanDiameterInput;
            }

            if (_leadingDiameter == SpringDiameterKind.Inner)
            {
                return InnerDiameterInput;
            }

            return OuterDiameterInput;
        }

        /// <summary>
        /// Returns the radial section size: thickness for rectangular sections, wire diameter for
        /// round ones. The axial width is never used here.
        /// </summary>
        private decimal GetRadialSectionSize()
        {
            return GetSection() == SpringSectionShape.Rectangular
                ? SectionThicknessInput.Value
                : WireDiameterInput.Value;
        }

        /// <summary>
        /// Matches by reference to the three inputs. Any other sender, including null, counts as
        /// Outer.
        /// </summary>
        private SpringDiameterKind GetDiameterKind(DecimalInput input)
        {
            if (ReferenceEquals(input, MeanDiameterInput))
            {
                return SpringDiameterKind.Mean;
            }

            if (ReferenceEquals(input, InnerDiameterInput))
            {
                return SpringDiameterKind.Inner;
            }

            return SpringDiameterKind.Outer;
        }

        /// <summary>
        /// These images do not depend on a selection, so they are set once per instance. The choice
        /// images are swapped in UpdateChoiceImages and the handlers.
        /// </summary>
        private void SetStaticImages()
        {
            WireDiameterImage.Source = CreateImage(ralroto.Properties.Resources.spring_wire_diameter);
            SectionWidthImage.Source = CreateImage(ralroto.Properties.Resources.spring_section_width);
            SectionThicknessImage.Source = CreateImage(ralroto.Properties.Resources.spring_section_thickness);
            OuterDiameterImage.Source = CreateImage(ralroto.Properties.Resources.spring_outer_diameter);
            FreeLengthImage.Source = CreateImage(ralroto.Properties.Resources.spring_free_length);
            TotalCoilsImage.Source = CreateImage(ralroto.Properties.Resources.spring_total_coils);
        }

        /// <summary>
        /// Syncs every selection-dependent image with the current combo boxes. The constructor
        /// calls it once after loading, because the initial selections were made before any handler
        /// was attached.
        /// </summary>
        private void UpdateChoiceImages()
        {
            SpringTypeImage.Source = GetSpringTypeImage();
            HandImage.Source = GetHandImage();
            SectionImage.Source = GetSectionImage();
            StartEndImage.Source = GetEndFormImage(GetEndForm(StartEndComboBox));
            EndEndImage.Source = GetEndFormImage(GetEndForm(EndEndComboBox));
        }

        /// <summary>
        /// Does nothing if the sender is not a ComboBox. Any box other than the start-end box
        /// updates the opposite-end image.
        /// </summary>
        private void UpdateEndImage(System.Windows.Controls.ComboBox comboBox)
        {
            if (comboBox == null)
            {
                return;
            }

            System.Windows.Controls.Image image = ReferenceEquals(comboBox, StartEndComboBox)
                ? StartEndImage
                : EndEndImage;
            image.Source = GetEndFormImage(GetEndForm(comboBox));
        }

        private System.Windows.Media.Imaging.BitmapSource GetSpringTypeImage()
        {
            return GetSpringType() == SpringType.Extension ? ExtensionImage : CompressionImage;
        }

        private System.Windows.Media.Imaging.BitmapSource GetHandImage()
        {
            return HandComboBox.SelectedIndex == 1 ? LeftHandImage : RightHandImage;
        }

        private System.Windows.Media.Imaging.BitmapSource GetSectionImage()
        {
            return GetSection() == SpringSectionShape.Rectangular ? RectangularSectionImage : RoundSectionImage;
        }

        /// <summary>
        /// ClosedAndGround and Ground have their own images; None and any other value use the
        /// no-end image.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapSource GetEndFormImage(SpringEndForm form)
        {
            if (form == SpringEndForm.ClosedAndGround)
            {
                return ClosedGroundEndImage;
            }

            if (form == SpringEndForm.Ground)
            {
                return GroundEndImage;
            }

            return NoEndImage;
        }

        /// <summary>
        /// Converts a resource bitmap into a WPF image source through the shared image service.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapSource CreateImage(System.Drawing.Image image)
        {
            return WpfImageSourceService.Create(image);
        }

        /// <summary>
        /// A created part only updates the status. A missing running application shows a warning
        /// box. Every other status goes to the error dialog with the service's diagnostic message.
        /// </summary>
        private void ShowGenerationResult(StandardProductModelGenerationResult result)
        {
            if (result.Status == StandardProductModelGenerationStatus.Created)
            {
                SetStatus(GetText("StatusCreated", "Spring part created."));
                return;
            }

            if (result.Status == StandardProductModelGenerationStatus.SolidWorksNotRunning)
            {
                ShowWarning(GetText("SolidWorksNotRunning", "Open SolidWorks and try again."));
                return;
            }

            ShowFailure(result.DiagnosticMessage);
        }

        private void ShowWarning(string message)
        {
            SetStatus(message);
            ShowMessage(message, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Splits the diagnostic message into an optional bracketed code and a description. The
        /// description goes to the status; both go to a modal error dialog that is disposed when it
        /// closes.
        /// </summary>
        private void ShowFailure(string diagnosticMessage)
        {
            string description = GetDiagnosticDescription(diagnosticMessage);
            string code = GetDiagnosticCode(diagnosticMessage);
            SetStatus(description);
            using (ErrorDetailsDialog dialog = new ErrorDetailsDialog(code, description))
            {
                WpfWindowService.ShowDialog(dialog, GetDialogOwner());
            }
        }

        private void ShowMessage(string message, MessageBoxImage image)
        {
            MessageBox.Show(GetDialogOwner(), message, DialogTitle, MessageBoxButton.OK, image);
        }

        /// <summary>
        /// Uses the window that hosts this control; if none is found and an application exists,
        /// falls back to its main window. The result may still be null.
        /// </summary>
        private Window GetDialogOwner()
        {
            Window owner = Window.GetWindow(this);
            if (owner == null && Application.Current != null)
            {
                owner = Application.Current.MainWindow;
            }
            return owner;
        }

        /// <summary>
        /// Returns the text inside a leading bracket pair. For example, "[ABC] Wire too thin" gives
        /// "ABC". Returns empty text when there is no leading '[', no ']', or an empty pair such as
        /// "[] text", where closing is 1.
        /// </summary>
        private static string GetDiagnosticCode(string message)
        {
            string value = (message ?? "").Trim();
            int closing = value.StartsWith("[", StringComparison.Ordinal) ? value.IndexOf(']') : -1;
            if (closing <= 1)
            {
                return "";
            }

            return value.Substring(1, closing - 1);
        }

        private static string GetDiagnosticDescription(string message)
        {
            string value = (message ?? "").Trim();
            int closing = value.StartsWith("[", StringComparison.Ordinal) ? value.IndexOf(']') : -1;
            // Uses the same bracket rule as GetDiagnosticCode. "[ABC] Wire too thin" becomes "Wire
            // too thin". Without a valid code prefix the whole trimmed message is kept.
            string description = closing > 1 ? value.Substring(closing + 1).Trim() : value;

            if (description.Length > 0)
            {
                return description;
            }

            // An empty or whitespace description, or a message that was only a code, falls back to
            // a generic failure text.
            return GetText("CreateFailed", "Could not create the spring.");
        }

        /// <summary>
        /// Treats its input as metres and shows millimetres with up to three decimals in invariant
        /// culture; for example 0.0075 becomes "7.5".
        /// </summary>
        private static string FormatMillimeters(double meters)
        {
            return (meters * 1000d).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Shows up to two decimals in invariant culture; 6.5 stays "6.5" and 6.0 becomes "6".
        /// </summary>
        private static string FormatNumber(double value)
        {
            return value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        }

        #endregion Methods

        #region Material and Verification Methods

        /// <summary>
        /// Fills the material, standard and purpose lists with their fixed entries only (the
        /// not-specified material and the default and all-materials purposes), so they are usable
        /// before any fetch.
        /// </summary>
        private void InitializeMaterialAndVerificationControls()
        {
            ConfigureVerificationInputs();
            SetMaterialOptions(new List<SolidWorksMaterial>(), 0);
            SetMaterialPurposeOptions(new List<SolidWorksMaterialPurpose>(), DefaultMaterialPurposeCode);
        }

        private void AttachMaterialAndVerificationEvents()
        {
            MaterialPurposeComboBox.SelectionChanged += MaterialPurposeComboBox_SelectionChanged;
            MaterialComboBox.SelectionChanged += MaterialComboBox_SelectionChanged;
            StandardComboBox.SelectionChanged += StandardComboBox_SelectionChanged;
            ReloadMaterialsButton.Click += ReloadMaterialsButton_Click;
            AttachVerificationEvents();
        }

        /// <summary>
        /// Must be called before materials can load; without a client, LoadMaterialsAsync and the
        /// purpose handler return without doing anything.
        /// </summary>
        internal void ConfigureMaterialClient(StandardProductApiClient apiClient)
        {
            _materialApiClient = apiClient;
        }

        /// <summary>
        /// Starts a load only if none has succeeded, none is running and the view is not disposed.
        /// Calling it again while a load is in flight returns a completed task instead of starting
        /// a second request. Without a configured client the loaded flag stays false, so a later
        /// call can still load.
        /// </summary>
        internal Task EnsureMaterialsLoadedAsync()
        {
            if (_areMaterialsLoaded || _isMaterialLoading || _isMaterialDisposed)
            {
                return Task.CompletedTask;
            }

            return LoadMaterialsAsync();
        }

        /// <summary>
        /// Sets the disposed flag before cancelling, so the await in LoadMaterialsAsync that
        /// resumes after cancellation sees a stale request and returns without touching the
        /// controls.
        /// </summary>
        internal void DisposeMaterialRequests()
        {
            _isMaterialDisposed = true;
            CancelMaterialRequest();
        }

        /// <summary>
        /// async void because it is an event handler. The guard ignores programmatic purpose
        /// changes, changes made before load, and the case with no client. Each user change
        /// discards the loaded state and fetches materials for the new purpose.
        /// </summary>
        private async void MaterialPurposeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isPurposeUpdating || !_areControlsLoaded || _materialApiClient == null)
            {
                return;
            }

            _areMaterialsLoaded = false;
            await LoadMaterialsAsync();
        }

        /// <summary>
        /// A new material brings its own standards list, which can change both the verification
        /// result and whether Create is allowed.
        /// </summary>
        private void MaterialComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetStandardOptions(GetSelectedMaterial());
            UpdateVerificationPreview();
            UpdateCreateButtonState();
        }

        private void StandardComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Clears the loaded flag so the reload always fetches. BeginMaterialRequest cancels any
        /// fetch still running.
        /// </summary>
        private async void ReloadMaterialsButton_Click(object sender, RoutedEventArgs e)
        {
            _areMaterialsLoaded = false;
            await LoadMaterialsAsync();
        }

        /// <summary>
        /// Only the newest request may touch the controls. When a newer request or disposal has
        /// replaced this one, the method returns early and leaves the loading flag to the owner of
        /// that newer request. The standard box is re-enabled only by SetMaterialLoading(false),
        /// because ApplyMaterialCatalog runs while the loading flag is still true.
        /// </summary>
        private async Task LoadMaterialsAsync()
        {
            if (_materialApiClient == null || _isMaterialDisposed)
            {
                return;
            }

            // Cancels and disposes any previous request before creating this one.
            CancellationTokenSource request = BeginMaterialRequest();
            SetMaterialLoading(true);
            StandardProductApiResult<SolidWorksMaterialCatalog> result = await _materialApiClient.GetSolidWorksMaterialsAsync(
                GetSelectedPurposeCode(),
                request.Token);

            // A reference check, not a cancellation check: a reply that arrives after a newer
            // request has started is dropped even if its own token was never cancelled.
            if (!IsCurrentMaterialRequest(request))
            {
                return;
            }

            if (result.IsSuccessful)
            {
                ApplyMaterialCatalog(result.Value);
            }
            else
            {
                ShowMaterialLoadError(result.ErrorCode, result.Message);
            }

            // Runs after the catalog or error is applied, so the standard box, the button state
            // and the verification preview see the final lists.
            SetMaterialLoading(false);
            UpdateVerificationPreview();
        }

        /// <summary>
        /// The current purpose and material id are read before the lists are replaced, because
        /// replacing ItemsSource clears the selection. They are then restored if the new catalog
        /// still contains them. A null catalog or material list is treated as empty.
        /// </summary>
        private void ApplyMaterialCatalog(SolidWorksMaterialCatalog catalog)
        {
            catalog = catalog ?? new SolidWorksMaterialCatalog();
            _materialLoadError = "";
            string purposeCode = GetSelectedPurposeCode();
            int materialId = GetSelectedMaterialId();
            SetMaterialPurposeOptions(catalog.Purposes, purposeCode);
            // Sorted by display name, case-insensitive in the current culture; the not-specified
            // entry is added in front later by SetMaterialOptions.
            List<SolidWorksMaterial> materials = (catalog.Materials ?? new List<SolidWorksMaterial>())
                .OrderBy(item => item.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            SetMaterialOptions(materials, materialId);
            // Set only on success; the error path clears it, so EnsureMaterialsLoadedAsync retries
            // after a failure.
            _areMaterialsLoaded = true;
            MaterialStatusTextBlock.Text = GetMaterialsLoadedText(materials.Count);
        }

        /// <summary>
        /// The count covers catalog materials only, not the not-specified entry; 1 uses the
        /// singular text, and any other count, including 0, uses the plural format.
        /// </summary>
        private static string GetMaterialsLoadedText(int count)
        {
            if (count == 1)
            {
                return GetText("MaterialsLoadedOne", "1 material loaded.");
            }

            return string.Format(GetText("MaterialsLoadedManyFormat", "{0} materials loaded."), count);
        }

        /// <summary>
        /// On failure the material list keeps only the not-specified entry. A blank message is
        /// replaced by a generic text. The status box shows "[code] message" when a code exists,
        /// while the status line and _materialLoadError keep the message alone.
        /// </summary>
        private void ShowMaterialLoadError(string code, string message)
        {
            SetMaterialOptions(new List<SolidWorksMaterial>(), 0);
            _areMaterialsLoaded = false;
            string safeMessage = string.IsNullOrWhiteSpace(message)
                ? GetText("MaterialsLoadFailed", "Could not load calculation materials.")
                : message;
            _materialLoadError = safeMessage;
            MaterialStatusTextBlock.Text = string.IsNullOrWhiteSpace(code) ? safeMessage : "[" + code + "] " + safeMessage;
            SetStatus(safeMessage);
        }

        /// <summary>
        /// Starting a load clears the previous load error and disables all material controls.
        /// Ending a load re-enables them; the standard box is enabled only when a real material is
        /// selected and has at least one standard.
        /// </summary>
        private void SetMaterialLoading(bool isLoading)
        {
            _isMaterialLoading = isLoading;
            if (isLoading)
            {
                _materialLoadError = "";
            }

            MaterialPurposeComboBox.IsEnabled = !isLoading;
            MaterialComboBox.IsEnabled = !isLoading;
            StandardComboBox.IsEnabled = !isLoading && GetSelectedMaterial() != null && StandardComboBox.Items.Count > 0;
            ReloadMaterialsButton.IsEnabled = !isLoading;
            if (isLoading)
            {
                MaterialStatusTextBlock.Text = GetText("MaterialsLoading", "Loading materials...");
            }
            UpdateCreateButtonState();
        }

        /// <summary>
        /// Rebuilds the purpose list with the selection handler muted, then selects the entry whose
        /// code matches, ignoring case, or the first entry. The first entry always exists, because
        /// CreatePurposeOptions always adds two.
        /// </summary>
        private void SetMaterialPurposeOptions(List<SolidWorksMaterialPurpose> purposes, string selectedCode)
        {
            List<SolidWorksMaterialPurpose> options = CreatePurposeOptions(purposes);
            _isPurposeUpdating = true;
            try
            {
                MaterialPurposeComboBox.ItemsSource = options;
                MaterialPurposeComboBox.SelectedItem = options.FirstOrDefault(item =>
                    string.Equals(item.Code, selectedCode, StringComparison.OrdinalIgnoreCase)) ?? options[0];
            }
            finally
            {
                _isPurposeUpdating = false;
            }
        }

        /// <summary>
        /// Builds the purpose list in a fixed order: the springs purpose (taken from the catalog if
        /// present, otherwise created here), then an "all materials" entry with empty code, then
        /// the remaining catalog purposes sorted by display name.
        /// </summary>
        private static List<SolidWorksMaterialPurpose> CreatePurposeOptions(List<SolidWorksMaterialPurpose> purposes)
        {
            purposes = purposes ?? new List<SolidWorksMaterialPurpose>();
            SolidWorksMaterialPurpose springs = purposes.FirstOrDefault(item =>
                string.Equals(item.Code, DefaultMaterialPurposeCode, StringComparison.OrdinalIgnoreCase));
            List<SolidWorksMaterialPurpose> options = new List<SolidWorksMaterialPurpose>();
            // Entries whose code matches the springs code, ignoring case, are never repeated
            // below, so the springs purpose appears once even if the catalog lists it twice.
            options.Add(springs ?? new SolidWorksMaterialPurpose
            {
                Code = DefaultMaterialPurposeCode,
                Name = GetText("MaterialPurposeSprings", "Spring materials")
            });
            options.Add(new SolidWorksMaterialPurpose
            {
                Code = "",
                Name = GetText("MaterialPurposeAll", "All materials")
            });
            // Catalog purposes with a blank code are dropped so they cannot clash with the
            // all-materials entry. Duplicate codes other than springs are kept as they are.
            options.AddRange(purposes
                .Where(item => !string.IsNullOrWhiteSpace(item.Code) &&
                    !string.Equals(item.Code, DefaultMaterialPurposeCode, StringComparison.OrdinalIgnoreCase))
                .OrderBy(item => item.DisplayName, StringComparer.CurrentCultureIgnoreCase));
            return options;
        }

        /// <summary>
        /// Selects the material with the stored id, or the first item. In the list built by
        /// SetMaterialOptions the first item is the not-specified placeholder, so a lost selection
        /// means "no material".
        /// </summary>
        private void SelectMaterial(List<SolidWorksMaterial> materials, int materialId)
        {
            SolidWorksMaterial selected = materials.FirstOrDefault(item => item.Id == materialId);
            MaterialComboBox.SelectedItem = selected
                ?? materials.FirstOrDefault();
        }

        /// <summary>
        /// The placeholder with id 0 is always first. Its id is 0 so that a stored id of 0 selects
        /// it and GetSelectedMaterial maps it to null. The standards list is rebuilt for whatever
        /// ends up selected.
        /// </summary>
        private void SetMaterialOptions(List<SolidWorksMaterial> materials, int materialId)
        {
            List<SolidWorksMaterial> options = new List<SolidWorksMaterial>
            {
                new SolidWorksMaterial
                {
                    Id = 0,
                    Name = GetText("MaterialNotSpecified", "Not specified")
                }
            };
            options.AddRange(materials ?? new List<SolidWorksMaterial>());
            MaterialComboBox.ItemsSource = options;
            SelectMaterial(options, materialId);
            SetStandardOptions(GetSelectedMaterial());
        }

        /// <summary>
        /// Standards are trimmed, blanks removed and exact duplicates dropped after trimming, so "
        /// EN 10270" and "EN 10270" become one entry. The first standard is selected; an empty list
        /// leaves nothing selected and the box disabled.
        /// </summary>
        private void SetStandardOptions(SolidWorksMaterial material)
        {
            List<string> standards = material == null
                ? new List<string>()
                : material.Standards ?? new List<string>();
            List<string> options = standards
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Select(item => item.Trim())
                .Distinct(StringComparer.Ordinal)
                .ToList();
            StandardComboBox.ItemsSource = options;
            StandardComboBox.SelectedIndex = options.Count == 0 ? -1 : 0;
            StandardComboBox.IsEnabled = !_isMaterialLoading && options.Count > 0;
        }

        /// <summary>
        /// Only items with a positive id count as a material. The placeholder, and any catalog item
        /// with an id of 0 or less, give null.
        /// </summary>
        private SolidWorksMaterial GetSelectedMaterial()
        {
            SolidWorksMaterial selected = MaterialComboBox.SelectedItem as SolidWorksMaterial;
            return selected != null && selected.Id > 0 ? selected : null;
        }

        private int GetSelectedMaterialId()
        {
            SolidWorksMaterial material = GetSelectedMaterial();
            return material != null ? material.Id : 0;
        }

        /// <summary>
        /// Returns the trimmed selected standard, or empty text when nothing is selected.
        /// </summary>
        private string GetSelectedStandard()
        {
            string standard = StandardComboBox.SelectedItem as string;
            return string.IsNullOrWhiteSpace(standard) ? "" : standard.Trim();
        }

        /// <summary>
        /// A material is optional, but once one is chosen a standard is required: no material
        /// passes, and a material with an empty standard fails.
        /// </summary>
        private bool IsMaterialStandardSelectionValid()
        {
            return GetSelectedMaterial() == null || GetSelectedStandard().Length > 0;
        }

        /// <summary>
        /// Returns the selected purpose's code, with null mapped to empty text, or the springs code
        /// when nothing is selected.
        /// </summary>
        private string GetSelectedPurposeCode()
        {
            SolidWorksMaterialPurpose purpose = MaterialPurposeComboBox.SelectedItem as SolidWorksMaterialPurpose;
            return purpose != null ? purpose.Code ?? "" : DefaultMaterialPurposeCode;
        }

        private CancellationTokenSource BeginMaterialRequest()
        {
            CancelMaterialRequest();
            _materialRequest = new CancellationTokenSource();
            return _materialRequest;
        }

        /// <summary>
        /// The request is current only while the view is not disposed and the stored source is this
        /// same instance.
        /// </summary>
        private bool IsCurrentMaterialRequest(CancellationTokenSource request)
        {
            return !_isMaterialDisposed && ReferenceEquals(_materialRequest, request);
        }

        /// <summary>
        /// Cancels, disposes and forgets the current source; does nothing when there is none.
        /// </summary>
        private void CancelMaterialRequest()
        {
            if (_materialRequest == null)
            {
                return;
            }

            _materialRequest.Cancel();
            _materialRequest.Dispose();
            _materialRequest = null;
        }

        private void ConfigureVerificationInputs()
        {
            WorkingDeflectionInput.Configure(0m, 10000m, 1m, 2, 10m);
            InitialTensionInput.Configure(0m, 1000000m, 1m, 2, 0m);
        }

        private void AttachVerificationEvents()
        {
            WorkingDeflectionInput.ValueChanged += VerificationInput_ValueChanged;
            InitialTensionInput.ValueChanged += VerificationInput_ValueChanged;
        }

        private void VerificationInput_ValueChanged(object sender, EventArgs e)
        {
            UpdateVerificationPreview();
        }

        /// <summary>
        /// The initial tension row is shown only for extension springs, matching GetInitialTension
        /// and IsVerificationInputValid, which ignore the field otherwise.
        /// </summary>
        private void UpdateLoadFields()
        {
            InitialTensionRow.Visibility = GetVisibility(GetSpringType() == SpringType.Extension);
        }

        /// <summary>
        /// The checks run in a fixed order, each hiding the results with its own message: invalid
        /// geometry (an error, with the status already set by the pitch preview), loading (info),
        /// no material (an error only after a failed load), and invalid verification inputs. Only
        /// when all checks pass is the calculation run and shown.
        /// </summary>
        private void UpdateVerificationPreview()
        {
            if (!_areControlsLoaded)
            {
                return;
            }

            if (!_isGeometryValid)
            {
                // updateStatus is false because SetPitchPreviewError has already set the geometry
                // error as the status.
                SetVerificationUnavailable(GetText("VerificationFixGeometry", "Correct the spring geometry to calculate."), true, false);
                return;
            }

            if (_isMaterialLoading)
            {
                SetVerificationUnavailable(GetText("VerificationLoadingMaterials", "Loading calculation materials..."), false, true);
                return;
            }

            SolidWorksMaterial material = GetSelectedMaterial();
            if (material == null)
            {
                string message = GetMissingMaterialMessage();
                // Missing material counts as an error only when the last load failed; otherwise it
                // is just the hint that a material is optional.
                SetVerificationUnavailable(message, !string.IsNullOrWhiteSpace(_materialLoadError), true);
                return;
            }

            if (!IsVerificationInputValid())
            {
                SetVerificationUnavailable(InvalidInputText, true, true);
                return;
            }

            SpringVerificationResult result = _verificationService.Calculate(CreateVerificationRequest(material));
            RenderVerificationResult(result);
        }

        /// <summary>
        /// Uses the same options object as generation, so the verification describes the geometry
        /// that would be built. Initial tension is 0 for compression springs.
        /// </summary>
        private SpringVerificationRequest CreateVerificationRequest(SolidWorksMaterial material)
        {
            return new SpringVerificationRequest
            {
                Options = GetOptions(),
                Material = material,
                WorkingDeflectionMillimeters = WorkingDeflectionInput.Value,
                InitialTensionNewtons = GetInitialTension()
            };
        }

        /// <summary>
        /// Working deflection is always needed. Initial tension is checked only for extension
        /// springs, where its row is visible.
        /// </summary>
        private bool IsVerificationInputValid()
        {
            if (!WorkingDeflectionInput.IsValid)
            {
                return false;
            }

            return GetSpringType() != SpringType.Extension || InitialTensionInput.IsValid;
        }

        /// <summary>
        /// A load error takes priority. A loaded list with only the placeholder (one item or fewer)
        /// gets the "no materials" text. Otherwise the optional-material hint is shown, which also
        /// covers the state before any load.
        /// </summary>
        private string GetMissingMaterialMessage()
        {
            if (!string.IsNullOrWhiteSpace(_materialLoadError))
            {
                return _materialLoadError;
            }

            if (_areMaterialsLoaded && MaterialComboBox.Items.Count <= 1)
            {
                return GetText(
                    "VerificationNoMaterials",
                    "No calculation materials are available for the selected purpose. The spring can still be created without a material.");
            }

            return GetText("VerificationMaterialOptional", "Material is optional. Select one to calculate force and stress.");
        }

        /// <summary>
        /// A null or failed result hides the values and shows the error message, with any bracketed
        /// code removed. On success the message, values, notes and chart are filled in and the
        /// status is reset to Ready.
        /// </summary>
        private void RenderVerificationResult(SpringVerificationResult result)
        {
            if (result == null || !result.IsSuccessful)
            {
                string message = GetDiagnosticDescription(result == null ? GetText("VerificationFailed", "Spring verification failed.") : result.ErrorMessage);
                SetVerificationUnavailable(message, true, true);
                return;
            }

            VerificationResultsGrid.Visibility = Visibility.Visible;
            SetVerificationColors(false);
            VerificationMessageTextBlock.Text = GetText("VerificationCalculated", "Verification calculated for the entered geometry.");
            SetVerificationValues(result);
            SetVerificationWarnings(result);
            SetCharacteristicChart(result);
            UpdateCreateButtonState();
            SetStatus(ReadyText);
        }

        private void SetVerificationValues(SpringVerificationResult result)
        {
            SetMaterialResultValues(result);
            SetGeometryResultValues(result);
        }

        private void SetMaterialResultValues(SpringVerificationResult result)
        {
            // The modulus arrives in pascals and is divided by 1e9 for display; for example 79e9
            // Pa shows as "79 GPa".
            ShearModulusTextBlock.Text = FormatResult(result.ShearModulusPascal / 1e9, GetText("UnitGigapascal", "GPa"));
            SpringRateTextBlock.Text = FormatResult(result.SpringRateNewtonsPerMillimeter, GetText("UnitNewtonPerMillimeter", "N/mm"));
            ForceTextBlock.Text = FormatResult(result.ForceNewtons, NewtonUnit);
            ShearStressTextBlock.Text = FormatResult(result.MaximumShearStressMegapascal, GetText("UnitMegapascal", "MPa"));
            // A missing safety factor means no yield strength was available, so a text is shown
            // instead of a number.
            SafetyFactorTextBlock.Text = FormatNullable(result.StaticSafetyFactor, "", GetText("SafetyFactorUnavailable", "N/A — yield strength unavailable"));
        }

        /// <summary>
        /// The solid height and remaining travel are null when the result has no solid limit, and
        /// show the extension-spring text. A missing mass means no density was available.
        /// </summary>
        private void SetGeometryResultValues(SpringVerificationResult result)
        {
            string unavailableValueText = GetText("ValueUnavailableForExtension", "N/A for extension springs");
            SpringIndexTextBlock.Text = FormatResult(result.SpringIndex, "");
            SolidHeightTextBlock.Text = FormatNullable(result.SolidHeightMillimeters, MillimeterUnit, unavailableValueText);
            RemainingTravelTextBlock.Text = FormatNullable(result.RemainingTravelMillimeters, MillimeterUnit, unavailableValueText);
            StoredEnergyTextBlock.Text = FormatResult(result.StoredEnergyJoule, GetText("UnitJoule", "J"));
            MassTextBlock.Text = FormatNullable(result.MassGrams, GetText("UnitGram", "g"), GetText("MassUnavailable", "N/A — density unavailable"));
            WireLengthTextBlock.Text = FormatResult(result.WireLengthMillimeters, MillimeterUnit);
        }

        /// <summary>
        /// Notes are joined with single spaces into one line; no notes leaves the text empty.
        /// </summary>
        private void SetVerificationWarnings(SpringVerificationResult result)
        {
            VerificationWarningsTextBlock.Text = result.Warnings == null || result.Warnings.Count == 0
                ? ""
                : string.Format(GetText("VerificationNotesFormat", "Notes: {0}"), string.Join(" ", result.Warnings.ToArray()));
        }

        /// <summary>
        /// The chart panel is shown only when the chart data is renderable. The legend text depends
        /// on whether a solid limit exists.
        /// </summary>
        private void SetCharacteristicChart(SpringVerificationResult result)
        {
            SpringCharacteristicChartData chart = CreateChartData(result);
            CharacteristicChart.SetCharacteristic(chart);
            CharacteristicPanel.Visibility = GetVisibility(chart.IsRenderable);
            CharacteristicLegendTextBlock.Text = GetChartLegendText(chart.HasSolidLimit);
        }

        private void ClearCharacteristicChart()
        {
            CharacteristicChart.ClearCharacteristic();
            CharacteristicPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The working deflection comes from the input, not from the result. With a solid limit,
        /// the axis runs to the working deflection plus the remaining travel: 10 mm plus 4 mm gives
        /// 14 mm. Without one it runs to 1.25 times the working deflection: 10 mm gives 12.5 mm.
        /// </summary>
        private SpringCharacteristicChartData CreateChartData(SpringVerificationResult result)
        {
            double workingDeflection = (double)WorkingDeflectionInput.Value;
            // Only a value for remaining travel marks a solid limit, so whether the result
            // includes it decides which axis rule and legend apply.
            bool hasSolidLimit = result.RemainingTravelMillimeters.HasValue;
            return new SpringCharacteristicChartData
            {
                SpringRateNewtonsPerMillimeter = result.SpringRateNewtonsPerMillimeter,
                InitialTensionNewtons = (double)GetInitialTension(),
                WorkingDeflectionMillimeters = workingDeflection,
                WorkingForceNewtons = result.ForceNewtons,
                WorkingShearStressMegapascal = result.MaximumShearStressMegapascal,
                MaximumDeflectionMillimeters = hasSolidLimit
                    ? workingDeflection + result.RemainingTravelMillimeters.Value
                    : workingDeflection * ExtensionChartRangeFactor,
                HasSolidLimit = hasSolidLimit
            };
        }

        /// <summary>
        /// Returns 0 for any non-extension spring, even if the hidden field still holds an earlier
        /// value.
        /// </summary>
        private decimal GetInitialTension()
        {
            if (GetSpringType() != SpringType.Extension)
            {
                return 0m;
            }

            return InitialTensionInput.Value;
        }

        private static string GetChartLegendText(bool hasSolidLimit)
        {
            if (!hasSolidLimit)
            {
                return GetText(
                    "ChartLegendExtension",
                    "Shaded area is the stored energy; the line starts at the initial tension F0. Hover the plot to read values.");
            }

            return GetText(
                "ChartLegendCompression",
                "Shaded area is the stored energy; the light band is the travel to solid height Hs. Hover the plot to read values.");
        }

        /// <summary>
        /// Hides the result grid and clears the chart so no stale values stay visible next to the
        /// message. The button is re-evaluated every time. The status changes only when the caller
        /// asks.
        /// </summary>
        private void SetVerificationUnavailable(string message, bool isError, bool updateStatus)
        {
            VerificationResultsGrid.Visibility = Visibility.Collapsed;
            ClearCharacteristicChart();
            VerificationMessageTextBlock.Text = message;
            SetVerificationColors(isError);
            UpdateCreateButtonState();
            if (updateStatus)
            {
                SetStatus(message);
            }
        }

        private void SetVerificationColors(bool isError)
        {
            VerificationMessageTextBlock.Foreground = isError ? InputStateBrushes.ErrorAccent : InputStateBrushes.InfoText;
            VerificationBorder.Background = isError ? InputStateBrushes.ErrorBackground : InputStateBrushes.InfoBackground;
            VerificationBorder.BorderBrush = isError ? InputStateBrushes.ErrorAccent : InputStateBrushes.InfoBorder;
        }

        /// <summary>
        /// Generation needs valid geometry, no material load running, and a standard whenever a
        /// material is chosen. Verification success is not required.
        /// </summary>
        private bool IsReadyForGeneration()
        {
            return _isGeometryValid && !_isMaterialLoading && IsMaterialStandardSelectionValid();
        }

        /// <summary>
        /// Also blocked while generating; called after every change to any of these conditions.
        /// </summary>
        private void UpdateCreateButtonState()
        {
            CreateButton.IsEnabled = !_isGenerating && IsReadyForGeneration();
        }

        /// <summary>
        /// Formats with up to three decimals in invariant culture and appends the unit after a
        /// space; an empty unit adds nothing, so 12.34567 with "N" gives "12.346 N".
        /// </summary>
        private static string FormatResult(double value, string unit)
        {
            string text = value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            return unit.Length == 0 ? text : text + " " + unit;
        }

        /// <summary>
        /// Formats a present value like FormatResult, otherwise returns the given replacement text.
        /// </summary>
        private static string FormatNullable(double? value, string unit, string missingText)
        {
            return value.HasValue ? FormatResult(value.Value, unit) : missingText;
        }

        #endregion Material and Verification Methods

        #region Static Properties

        /// <summary>
        /// These texts are looked up on every access rather than cached, so they follow the current
        /// localization.
        /// </summary>
        private static string DialogTitle
        {
            get { return GetText("DialogTitle", "Spring builder"); }
        }

        private static string ReadyText
        {
            get { return GetText("StatusReady", "Ready."); }
        }

        private static string InvalidInputText
        {
            get { return GetText("InvalidInput", "Check the highlighted fields: a number within the allowed range is required."); }
        }

        private static string MillimeterUnit
        {
            get { return GetText("UnitMillimeter", "mm"); }
        }

        private static string NewtonUnit
        {
            get { return GetText("UnitNewton", "N"); }
        }

        #endregion Static Properties

        #region Localization

        /// <summary>
        /// Sets every label and static text from localized strings. The constructor calls it before
        /// any values exist, so the initial pitch and verification texts are placeholders that the
        /// first UpdatePreviews replaces.
        /// </summary>
        public void ApplyLocalization()
        {
            SetGeometryLabels();
            SetChoiceLabels();
            SetDiameterLabels();
            SetEndLabels();
            SetMaterialLabels();
            SetVerificationLabels();
            SetVerificationResultLabels();
            SetUnitLabels();
            CreateButton.Content = GetText("CreateButton", "Create");
        }

        private void SetGeometryLabels()
        {
            IntroTextBlock.Text = GetText("IntroText", "Set the spring geometry. Pitch is calculated from the free length and coil count.");
            WireDiameterLabel.Text = GetText("WireDiameterLabel", "Wire diameter d");
            SectionWidthLabel.Text = GetText("SectionWidthLabel", "Section width b (along axis)");
            SectionThicknessLabel.Text = GetText("SectionThicknessLabel", "Section thickness a (radial)");
            FreeLengthLabel.Text = GetText("FreeLengthLabel", "Free length L0");
            TotalCoilsLabel.Text = GetText("TotalCoilsLabel", "Total coils n");
            PitchTextBlock.Text = GetText("PitchTitle", "Pitch");
        }

        private void SetChoiceLabels()
        {
            SpringTypeLabel.Text = GetText("SpringTypeLabel", "Spring type");
            SpringTypeCompressionItem.Content = GetText("SpringTypeCompression", "Compression");
            SpringTypeExtensionItem.Content = GetText("SpringTypeExtension", "Extension");
            HandLabel.Text = GetText("HandLabel", "Hand of helix");
            HandRightItem.Content = GetText("HandRight", "Right");
            HandLeftItem.Content = GetText("HandLeft", "Left");
            SectionLabel.Text = GetText("SectionLabel", "Wire section");
            SectionRoundItem.Content = GetText("SectionRound", "Round");
            SectionRectangularItem.Content = GetText("SectionRectangular", "Rectangular");
        }

        /// <summary>
        /// All three diameter inputs share one tooltip, because editing any of them recalculates
        /// the other two.
        /// </summary>
        private void SetDiameterLabels()
        {
            string diameterToolTip = GetText("DiameterToolTip", "Enter any diameter; the other two are recalculated.");
            DiametersTitleTextBlock.Text = GetText("DiametersTitle", "Diameters");
            OuterDiameterLabel.Text = GetText("OuterDiameterLabel", "Outer diameter D");
            MeanDiameterLabel.Text = GetText("MeanDiameterLabel", "Mean diameter Dm");
            InnerDiameterLabel.Text = GetText("InnerDiameterLabel", "Inner diameter Di");
            OuterDiameterInput.ToolTip = diameterToolTip;
            MeanDiameterInput.ToolTip = diameterToolTip;
            InnerDiameterInput.ToolTip = diameterToolTip;
        }

        private void SetEndLabels()
        {
            string noneText = GetText("EndFormNone", "None");
            string groundText = GetText("EndFormGround", "Ground");
            string closedAndGroundText = GetText("EndFormClosedAndGround", "Closed and ground");
            StartEndLabel.Text = GetText("StartEndLabel", "Start end");
            EndEndLabel.Text = GetText("OppositeEndLabel", "Opposite end");
            StartEndNoneItem.Content = noneText;
            StartEndGroundItem.Content = groundText;
            StartEndClosedGroundItem.Content = closedAndGroundText;
            EndEndNoneItem.Content = noneText;
            EndEndGroundItem.Content = groundText;
            EndEndClosedGroundItem.Content = closedAndGroundText;
        }

        private void SetMaterialLabels()
        {
            MaterialSectionTitleTextBlock.Text = GetText("MaterialSectionTitle", "Calculation material");
            MaterialPurposeLabel.Text = GetText("MaterialPurposeLabel", "Material purpose");
            MaterialLabel.Text = GetText("MaterialLabel", "Material");
            StandardLabel.Text = GetText("StandardLabel", "Standard");
            ReloadMaterialsButton.Content = GetText("ReloadMaterialsButton", "Reload");
            MaterialStatusTextBlock.Text = GetText("MaterialStatusInitial", "Open the generator to load spring materials.");
        }

        private void SetVerificationLabels()
        {
            VerificationSectionTitleTextBlock.Text = GetText("VerificationSectionTitle", "Static verification");
            WorkingDeflectionLabel.Text = GetText("WorkingDeflectionLabel", "Working deflection s");
            InitialTensionLabel.Text = GetText("InitialTensionLabel", "Initial tension F0");
            // Before any load this shows the optional-material hint, since no load error exists
            // and no materials are loaded.
            VerificationMessageTextBlock.Text = GetMissingMaterialMessage();
            CharacteristicCaptionTextBlock.Text = GetText("ChartCaption", "Characteristic F(s)");
            VerificationDisclaimerTextBlock.Text = GetText(
                "VerificationDisclaimer",
                "Static verification only. Fatigue, buckling, relaxation, resonance, tolerances, and manufacturing limits are not checked.");
        }

        private void SetVerificationResultLabels()
        {
            ShearModulusLabel.Text = GetText("ShearModulusLabel", "Shear modulus");
            SpringRateLabel.Text = GetText("SpringRateLabel", "Spring rate");
            ForceLabel.Text = GetText("ForceLabel", "Force at deflection");
            ShearStressLabel.Text = GetText("ShearStressLabel", "Maximum shear stress");
            SpringIndexLabel.Text = GetText("SpringIndexLabel", "Spring index");
            SafetyFactorLabel.Text = GetText("SafetyFactorLabel", "Static shear safety factor");
            SolidHeightLabel.Text = GetText("SolidHeightLabel", "Estimated solid height");
            RemainingTravelLabel.Text = GetText("RemainingTravelLabel", "Remaining travel");
            StoredEnergyLabel.Text = GetText("StoredEnergyLabel", "Stored energy");
            MassLabel.Text = GetText("MassLabel", "Estimated mass");
            WireLengthLabel.Text = GetText("WireLengthLabel", "Wire length");
        }

        /// <summary>
        /// All lengths, including working deflection, use the millimetre unit; initial tension uses
        /// newtons.
        /// </summary>
        private void SetUnitLabels()
        {
            string millimeterUnit = MillimeterUnit;
            WireDiameterUnitLabel.Text = millimeterUnit;
            SectionWidthUnitLabel.Text = millimeterUnit;
            SectionThicknessUnitLabel.Text = millimeterUnit;
            OuterDiameterUnitLabel.Text = millimeterUnit;
            MeanDiameterUnitLabel.Text = millimeterUnit;
            InnerDiameterUnitLabel.Text = millimeterUnit;
            FreeLengthUnitLabel.Text = millimeterUnit;
            WorkingDeflectionUnitLabel.Text = millimeterUnit;
            InitialTensionUnitLabel.Text = NewtonUnit;
        }

        /// <summary>
        /// Every localized text goes through this helper, which passes the key and the English
        /// fallback to the spring-generator text lookup.
        /// </summary>
        private static string GetText(string key, string fallback)
        {
            return LocalizationText.SpringGenerator(key, fallback);
        }

        #endregion Localization

    }
}
