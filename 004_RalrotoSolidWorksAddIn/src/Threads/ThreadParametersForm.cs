/*
 * Runs the thread dialog: it collects side, operation, standard size, profile geometry, pitch,
 * length, chamfer, shrinkage, radial allowance and undercut, and hands back a ThreadParameters
 * object or null. GetParameters builds and shows the form modally, and OnLoad fills every list and
 * field before trying to pick the catalog size that best fits the edge diameter. Change handlers
 * feed into the same pair of refreshes: SetCatalogHint rewrites the fit verdict and hint, and
 * UpdatePreview re-reads the fields, redraws the profile, updates the diameter labels and enables
 * Create only when CreateParameters yields valid parameters. The _isUpdating flag is shared by all
 * handlers; code that writes controls itself sets it so the resulting change events return early,
 * and many helpers save and restore it so nested calls do not clear it too soon. _blankDiameter
 * and _shrinkageFactor feed nearly every diameter shown, so changing either requires the size
 * list, hint and preview to be refreshed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ralroto.SolidWorksAddIn.TextEditing;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal partial class ThreadParametersForm : Form
    {
        /// <summary>
        /// Item order of standardComboBox; GetSelectedStandard maps the combo index straight back
        /// into this array.
        /// </summary>
        private static readonly ThreadStandardKind[] Standards = new[]
        {
            ThreadStandardKind.Metric,
            ThreadStandardKind.Unified,
            ThreadStandardKind.Pipe,
            ThreadStandardKind.Trapezoidal,
            ThreadStandardKind.Buttress,
            ThreadStandardKind.ButtressReversed,
            ThreadStandardKind.Round
        };

        /// <summary>
        /// Background given to a field that fails to parse or to validate.
        /// </summary>
        private static readonly Color InvalidFieldColor = Color.FromArgb(255, 232, 228);
        /// <summary>
        /// Item order of profileComboBox; SetSelectedProfileKind finds a kind's index here and
        /// falls back to the first entry when the kind is absent.
        /// </summary>
        private static readonly ThreadProfileKind[] ProfileKinds = new[]
        {
            ThreadProfileKind.SharpTriangle,
            ThreadProfileKind.IsoMetric,
            ThreadProfileKind.Whitworth,
            ThreadProfileKind.Trapezoidal,
            ThreadProfileKind.Buttress,
            ThreadProfileKind.ButtressReversed,
            ThreadProfileKind.Round,
            ThreadProfileKind.Square
        };

        /// <summary>
        /// Two diameters within 0.01 of each other count as the same blank when the expected size
        /// blank is compared with the current one.
        /// </summary>
        private const double BlankTolerance = 0.01;
        /// <summary>
        /// Default thread length is the blank diameter times this factor, rounded to one decimal; a
        /// 12 mm blank gives 18.
        /// </summary>
        private const double DefaultLengthFactor = 1.5;
        /// <summary>
        /// Fallback root radius as a share of depth when the standard profile has none; a depth of
        /// 0.6 gives 0.12.
        /// </summary>
        private const double DefaultRootRadiusShare = 0.2;
        /// <summary>
        /// Decimals kept when the full cylinder length is copied into the length field.
        /// </summary>
        private const int LengthDecimals = 2;
        /// <summary>
        /// Index of the short form in undercutFormComboBox, which relies on the item order set in
        /// SetUndercutFormList.
        /// </summary>
        private const int ShortUndercutIndex = 1;

        /// <summary>
        /// A length of zero or less leaves the full-length option disabled.
        /// </summary>
        private readonly double _cylinderLength;
        /// <summary>
        /// True when the caller passed a positive edge diameter; the diameter text box then stays
        /// hidden and a chosen size never changes the blank diameter.
        /// </summary>
        private readonly bool _isDiameterKnown;

        /// <summary>
        /// Edge diameter, or when that is unknown, the typed diameter or the blank of the selected
        /// size; zero means no diameter yet.
        /// </summary>
        private double _blankDiameter;
        private ThreadTexts _texts;
        /// <summary>
        /// Set while the form writes its own controls so that change handlers return early instead
        /// of cascading.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Assigned only by a successful Create; stays null on cancel, which is what GetParameters
        /// then returns.
        /// </summary>
        private ThreadParameters _result;
        /// <summary>
        /// Last text SetDefaultLength wrote, used to tell an automatic length from one the user
        /// typed.
        /// </summary>
        private string _defaultLengthText;


        /// <summary>
        /// Restores the last used allowance and preset; for a non-custom preset ApplyFitPreset then
        /// replaces the restored number with the preset's value at the current pitch.
        /// </summary>
        private void SetInitialAllowance()
        {
            // The list must hold its items before a preset index can be selected.
            SetFitPresetList();
            allowanceTextBox.Text = ThreadNumberFormat.FormatAllowance(ThreadFitAllowance.CurrentMillimetres);
            fitPresetComboBox.SelectedIndex = (int)ThreadFitAllowance.CurrentPreset;
            ApplyFitPreset();
        }

        /// <summary>
        /// Rebuilds the preset names because some of them show the allowance for the current pitch,
        /// and keeps the selection by index; the item order must match the ThreadFitPreset values,
        /// since GetSelectedFitPreset casts the index.
        /// </summary>
        private void SetFitPresetList()
        {
            var selectedIndex = fitPresetComboBox.SelectedIndex;
            fitPresetComboBox.Items.Clear();
            fitPresetComboBox.Items.AddRange(new object[]
            {
                _texts.FitIsoTable,
                _texts.FitNominal,
                GetPresetName(_texts.FitFinePrintFormat, ThreadFitPreset.FinePrint),
                GetPresetName(_texts.FitFdmPrintFormat, ThreadFitPreset.FdmPrint),
                GetPresetName(_texts.FitLoosePrintFormat, ThreadFitPreset.LoosePrint),
                _texts.FitCustom
            });
            // On the first fill the saved index is -1, which leaves the combo without a selection
            // until the caller sets one.
            fitPresetComboBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Fills the preset's name format with its allowance at the current pitch, formatted in
        /// hundredths.
        /// </summary>
        private string GetPresetName(string format, ThreadFitPreset preset)
        {
            var amount = ThreadNumberFormat.FormatHundredths(
                ThreadFitAllowance.GetPresetAllowance(preset, GetPresetPitch()));
            return string.Format(format, amount);
        }

        /// <summary>
        /// Entered pitch when it parses and is positive, otherwise the selected size's pitch,
        /// otherwise 0 when neither exists.
        /// </summary>
        private double GetPresetPitch()
        {
            if (ThreadNumberFormat.TryParse(pitchTextBox.Text, out double pitch) && pitch > 0.0)
            {
                return pitch;
            }

            var size = GetSelectedSize();
            return size == null ? 0.0 : size.Pitch;
        }

        /// <summary>
        /// Index -1 occurs while the list is being rebuilt; programmatic changes are skipped so
        /// they do not rewrite the allowance field.
        /// </summary>
        private void FitPresetComboBox_SelectedIndexChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating || fitPresetComboBox.SelectedIndex < 0)
            {
                return;
            }

            ApplyFitPreset();
            SetCatalogHint();
            UpdatePreview();
        }

        /// <summary>
        /// Valid only because the combo items are in ThreadFitPreset order.
        /// </summary>
        private ThreadFitPreset GetSelectedFitPreset()
        {
            return (ThreadFitPreset)fitPresetComboBox.SelectedIndex;
        }

        /// <summary>
        /// Refreshes the preset names for the current pitch and writes the selected preset's
        /// allowance into the field, keeping the caller's _isUpdating value so the field change
        /// does not pick a preset back.
        /// </summary>
        private void ApplyFitPreset()
        {
            var updating = _isUpdating;
            _isUpdating = true;
            SetFitPresetList();

            var allowance = GetPresetAllowance(GetSelectedFitPreset(), GetStandardSize());
            // Custom yields no value and leaves the typed text; the ISO table preset with no entry
            // for the size clears the field, so TryReadAllowance reports the missing table entry
            // instead of a stale number.
            if (allowance.HasValue || GetSelectedFitPreset() == ThreadFitPreset.IsoTable)
            {
                allowanceTextBox.Text = allowance.HasValue
                    ? ThreadNumberFormat.FormatAllowance(allowance.Value)
                    : string.Empty;
            }

            _isUpdating = updating;
        }

        /// <summary>
        /// Allowance a preset gives for a size: none for Custom, the table's radial allowance for
        /// the ISO preset, otherwise ThreadFitAllowance's value at the size's pitch or, with no
        /// size, the entered pitch.
        /// </summary>
        private double? GetPresetAllowance(ThreadFitPreset preset, ThreadSize size)
        {
            if (preset == ThreadFitPreset.Custom)
            {
                // Keep the gap the user typed when switching from a preset back to custom.
                return null;
            }

            if (preset == ThreadFitPreset.IsoTable)
            {
                // The ISO table differs for internal and external threads, so the side is part of
                // the lookup.
                var fit = MetricThreadFitTable.GetFit(size, internalRadioButton.Checked);
                return fit == null ? (double?)null : fit.RadialAllowance;
            }

            var pitch = size == null ? GetPresetPitch() : size.Pitch;
            return ThreadFitAllowance.GetPresetAllowance(preset, pitch);
        }

        /// <summary>
        /// Typing an allowance selects whichever preset ThreadFitAllowance.GetPreset assigns to
        /// that value at the current pitch, or Custom when the text does not parse.
        /// </summary>
        private void AllowanceTextBox_TextChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            // Guarded so that changing the preset does not run ApplyFitPreset and overwrite the
            // text being typed.
            _isUpdating = true;
            var parsed = ThreadNumberFormat.TryParse(allowanceTextBox.Text, out double allowance);
            fitPresetComboBox.SelectedIndex = parsed
                ? (int)ThreadFitAllowance.GetPreset(allowance, GetPresetPitch())
                : (int)ThreadFitPreset.Custom;
            _isUpdating = false;

            SetCatalogHint();
            UpdatePreview();
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each leaving its own message; an
        /// empty allowance field reads as 0.
        /// </summary>
        private bool TryReadAllowance(out double allowance)
        {
            allowance = 0.0;
            // The ISO preset needs a table entry; the message tells a missing size selection apart
            // from a size the table does not cover.
            if (GetSelectedFitPreset() == ThreadFitPreset.IsoTable
                && MetricThreadFitTable.GetFit(GetStandardSize(), internalRadioButton.Checked) == null)
            {
                messageLabel.Text = GetSelectedSize() == null
                    ? _texts.StandardSizeRequired
                    : _texts.FitTableUnavailable;
                return false;
            }

            if (!TryReadOptionalValue(allowanceTextBox, out allowance))
            {
                messageLabel.Text = _texts.AllowanceNotNumber;
                return false;
            }

            // A number that parses but fails ThreadFitAllowance.IsValid is marked on the field as
            // well as in the message.
            if (!ThreadFitAllowance.IsValid(allowance))
            {
                allowanceTextBox.BackColor = InvalidFieldColor;
                messageLabel.Text = _texts.AllowanceNotNonNegative;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Diameter change from the allowance currently in the field.
        /// </summary>
        private double GetAllowanceDiameter()
        {
            return GetAllowanceDiameter(GetEnteredAllowance());
        }

        /// <summary>
        /// ThreadDiameterCalculator turns the radial allowance into a diameter change using the
        /// side and the shrinkage factor.
        /// </summary>
        private double GetAllowanceDiameter(double allowance)
        {
            return ThreadDiameterCalculator.GetDiameterAllowance(
                allowance, internalRadioButton.Checked, _shrinkageFactor);
        }

        /// <summary>
        /// Lenient reading for hints, previews and size fitting: anything that fails
        /// ThreadFitAllowance.IsValid counts as 0, so these never fail on the allowance field.
        /// </summary>
        private double GetEnteredAllowance()
        {
            ThreadNumberFormat.TryParse(allowanceTextBox.Text, out double allowance);
            return ThreadFitAllowance.IsValid(allowance) ? allowance : 0.0;
        }

        /// <summary>
        /// Selection returns to the first standard; SetLocalizedLists restores the previous index
        /// afterwards.
        /// </summary>
        private void SetStandardList()
        {
            standardComboBox.Items.Clear();
            foreach (var standard in Standards)
            {
                standardComboBox.Items.Add(_texts.GetStandardName(standard));
            }
            // Callers run this with _isUpdating set, so the standard change handler returns early
            // here.
            standardComboBox.SelectedIndex = 0;
        }

        private void SetSizeColumns()
        {
            designationColumn.Text = _texts.DesignationColumn;
            majorColumn.Text = _texts.MajorColumn;
            minorColumn.Text = _texts.MinorColumn;
            pitchColumn.Text = _texts.PitchColumn;
            blankColumn.Text = _texts.BlankColumn;
        }

        /// <summary>
        /// Clearing the items drops the selection, so callers that want to keep it reselect by
        /// reference with SelectSizeRow; the guard keeps that drop from applying a size.
        /// </summary>
        private void SetSizeList()
        {
            var updating = _isUpdating;
            _isUpdating = true;
            sizeListView.BeginUpdate();
            sizeListView.Items.Clear();
            var standard = GetSelectedStandard();
            foreach (var size in ThreadCatalog.GetSizes(standard))
            {
                sizeListView.Items.Add(CreateSizeItem(size));
            }

            sizeListView.EndUpdate();
            _isUpdating = updating;
        }

        /// <summary>
        /// The diameter columns depend on side, operation and shrinkage, so the list is rebuilt
        /// whenever any of them changes; the ThreadSize is kept in Tag and the ISO fit limits
        /// become the row tooltip.
        /// </summary>
        private ListViewItem CreateSizeItem(ThreadSize size)
        {
            var isInternal = internalRadioButton.Checked;
            var isCut = cutRadioButton.Checked;
            var item = new ListViewItem(size.Designation);
            item.SubItems.Add(ThreadNumberFormat.FormatDiameter(
                ThreadDiameterCalculator.GetMajorDiameter(size, isInternal)));
            item.SubItems.Add(ThreadNumberFormat.FormatDiameter(
                ThreadDiameterCalculator.GetMinorDiameter(size, isInternal)));
            item.SubItems.Add(ThreadNumberFormat.Format(size.Pitch));
            item.SubItems.Add(ThreadNumberFormat.FormatDiameter(
                ThreadDiameterCalculator.GetBlankDiameter(size, isInternal, isCut, _shrinkageFactor)));
            item.Tag = size;
            item.ToolTipText = GetFitLimitsText(size);
            return item;
        }

        /// <summary>
        /// With no selection the first standard is used.
        /// </summary>
        private ThreadStandardKind GetSelectedStandard()
        {
            var index = standardComboBox.SelectedIndex;
            return Standards[index < 0 ? 0 : index];
        }

        /// <summary>
        /// Null when no row is selected.
        /// </summary>
        private ThreadSize GetSelectedSize()
        {
            if (sizeListView.SelectedItems.Count == 0)
            {
                return null;
            }

            return sizeListView.SelectedItems[0].Tag as ThreadSize;
        }

        /// <summary>
        /// With a positive entered pitch, returns the selected size varied to that pitch via
        /// CreateWithPitch; otherwise the size unchanged, or null.
        /// </summary>
        private ThreadSize GetSizeWithEnteredPitch()
        {
            var size = GetSelectedSize();
            if (size == null || !ThreadNumberFormat.TryParse(pitchTextBox.Text, out double pitch) || pitch <= 0.0)
            {
                return size;
            }

            return size.CreateWithPitch(pitch);
        }

        /// <summary>
        /// Matches rows by reference, so a null or unlisted size selects nothing.
        /// </summary>
        private void SelectSizeRow(ThreadSize size)
        {
            var updating = _isUpdating;
            _isUpdating = true;
            foreach (ListViewItem item in sizeListView.Items)
            {
                if (!ReferenceEquals(item.Tag, size))
                {
                    continue;
                }

                item.Selected = true;
                item.EnsureVisible();
                break;
            }

            _isUpdating = updating;
        }

        /// <summary>
        /// Only with a known edge diameter: ThreadCatalog.GetBestSize rates each size of the
        /// standard with GetSizeFit, each candidate with its own allowance, and the winner is
        /// selected and applied; false tells callers to refresh the form themselves.
        /// </summary>
        private bool SelectBestSize()
        {
            if (!_isDiameterKnown)
            {
                // Without the cylinder's diameter there is nothing to fit the sizes of the
                // standard against; no size is picked until one is chosen by hand.
                return false;
            }

            var best = ThreadCatalog.GetBestSize(GetSelectedStandard(),
                candidate => GetSizeFit(candidate, GetAllowanceDiameter(GetCandidateAllowance(candidate))));
            if (best == null)
            {
                return false;
            }

            SelectSizeRow(best);
            ApplySelectedSize();
            return true;
        }

        /// <summary>
        /// Custom applies the typed allowance to every candidate; a preset is evaluated at the
        /// candidate's own pitch, and an ISO table with no entry counts as 0.
        /// </summary>
        private double GetCandidateAllowance(ThreadSize size)
        {
            var preset = GetSelectedFitPreset();
            if (preset == ThreadFitPreset.Custom)
            {
                return GetEnteredAllowance();
            }

            return GetPresetAllowance(preset, size) ?? 0.0;
        }

        /// <summary>
        /// Compares the candidate's expected blank plus allowance with the actual blank, using the
        /// profile depth scaled by shrinkage, for the current side and operation.
        /// </summary>
        private ThreadSizeFit GetSizeFit(ThreadSize size, double allowanceDiameter)
        {
            var isInternal = internalRadioButton.Checked;
            var isCut = cutRadioButton.Checked;
            var profile = ThreadProfileGeometryFactory.Create(size.Profile, size.Pitch, isInternal);
            return ThreadSizeFit.Create(
                ThreadDiameterCalculator.GetBlankDiameter(size, isInternal, isCut, _shrinkageFactor),
                allowanceDiameter,
                _blankDiameter,
                profile.Depth * _shrinkageFactor,
                isInternal,
                isCut);
        }

        /// <summary>
        /// A click on a row that is already selected does not change the selection, so the size is
        /// applied again here, which resets edited pitch and profile fields to that size.
        /// </summary>
        private void SizeListView_MouseClick(object sender, MouseEventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            var item = sizeListView.GetItemAt(eventArguments.X, eventArguments.Y);
            if (item == null || !item.Selected)
            {
                return;
            }

            ApplySelectedSize();
        }

        /// <summary>
        /// Copies the size's profile kind, pitch and profile fields, then its diameter, undercut,
        /// hint and preview; without a selection only the allowance, hint and preview are
        /// refreshed.
        /// </summary>
        private void ApplySelectedSize()
        {
            var size = GetSelectedSize();
            if (size == null)
            {
                ApplyFitPreset();
                SetCatalogHint();
                UpdatePreview();
                return;
            }

            // The fields are written under the guard so each text change does not trigger a
            // preview with half-written values.
            _isUpdating = true;
            SetSelectedProfileKind(size.Profile);
            pitchTextBox.Text = ThreadNumberFormat.Format(size.Pitch);
            SetProfileFields(ThreadProfileGeometryFactory.Create(size.Profile, size.Pitch, internalRadioButton.Checked));
            // Runs after the pitch is written because preset allowances depend on the pitch.
            ApplyFitPreset();
            _isUpdating = false;

            // Changes the diameter only when the edge diameter is unknown.
            SetDiameterFromSize(size);
            ApplyUndercutDefaults();
            SetCatalogHint();
            UpdatePreview();
        }

        /// <summary>
        /// Picks the hint: no size; standard dimensions on; standard off with an unknown edge;
        /// standard off with a known edge, where the expected blank is compared with the edge
        /// within 0.01, so 9.85 against 10.00 differs by 0.15 and gives the mismatch warning.
        /// </summary>
        private void SetCatalogHint()
        {
            var size = GetSizeWithEnteredPitch();
            // The verdict is set first because SetHint reads the verdict label to choose its
            // colour.
            SetFitVerdict(size);
            if (size == null)
            {
                SetHint(standardDimensionsCheckBox.Checked
                    ? _texts.StandardSizeRequired
                    : _texts.CatalogHintNoSelection, false);
                return;
            }

            // Blank the size needs for the current side, operation and shrinkage, before the
            // allowance.
            var expected = ThreadDiameterCalculator.GetBlankDiameter(
                size, internalRadioButton.Checked, cutRadioButton.Checked, _shrinkageFactor);
            if (standardDimensionsCheckBox.Checked)
            {
                SetStandardDiameterHint(size, expected + GetAllowanceDiameter());
                return;
            }

            if (!_isDiameterKnown)
            {
                SetEnteredDiameterHint(size, expected);
                return;
            }

            if (Math.Abs(expected - _blankDiameter) <= BlankTolerance)
            {
                SetHint(string.Format(_texts.CatalogHintMatchFormat, size.Designation), false);
                return;
            }

            SetHint(string.Format(_texts.CatalogHintMismatchFormat, size.Designation,
                ThreadNumberFormat.FormatDiameter(expected), ThreadNumberFormat.FormatDiameter(_blankDiameter)), true);
        }

        private void SetEnteredDiameterHint(ThreadSize size, double expected)
        {
            // Without a known edge diameter the entered diameter is compared with the size's blank;
            // the hint says whether the current diameter came from the standard size.
            if (Math.Abs(expected - _blankDiameter) <= BlankTolerance)
            {
                // Difference within the tolerance means the current diameter is the size's own
                // blank.
                SetHint(string.Format(_texts.CatalogHintSizeAppliedFormat, size.Designation), false);
                return;
            }

            SetHint(string.Format(_texts.CatalogHintEnteredFormat, size.Designation,
                ThreadNumberFormat.FormatDiameter(expected), ThreadNumberFormat.FormatDiameter(_blankDiameter)), true);
        }

        private void SetStandardDiameterHint(ThreadSize size, double expected)
        {
            // The diameter is the size's own: a mismatch with the edge is normal, not a warning,
            // and the blank is trimmed to the diameter so the thread still fits the cylinder.
            var text = string.Format(_texts.CatalogHintStandardFormat, size.Designation,
                ThreadNumberFormat.FormatDiameter(expected), ThreadNumberFormat.FormatDiameter(_blankDiameter));
            // The ISO tolerance limits are added only when that preset is in use.
            if (GetSelectedFitPreset() == ThreadFitPreset.IsoTable)
            {
                text += Environment.NewLine + GetFitLimitsText(size);
            }

            // A differing edge is still flagged, but SetHint shows the warning colour only when no
            // verdict is displayed.
            SetHint(text, Math.Abs(expected - _blankDiameter) > BlankTolerance);
        }

        /// <summary>
        /// Used for the row tooltips and the standard hint; sizes the ISO table does not cover get
        /// the unavailable text.
        /// </summary>
        private string GetFitLimitsText(ThreadSize size)
        {
            var fit = MetricThreadFitTable.GetFit(size, internalRadioButton.Checked);
            if (fit == null)
            {
                return _texts.FitTableUnavailable;
            }

            return string.Format(fit.IsInternal ? _texts.FitLimitsInternalFormat : _texts.FitLimitsExternalFormat,
                fit.ToleranceClass,
                ThreadNumberFormat.FormatDiameter(fit.FirstDiameterMinimum),
                ThreadNumberFormat.FormatDiameter(fit.FirstDiameterMaximum),
                ThreadNumberFormat.FormatDiameter(fit.PitchDiameterMinimum),
                ThreadNumberFormat.FormatDiameter(fit.PitchDiameterMaximum));
        }

        /// <summary>
        /// The verdict is blank when there is no edge diameter to judge against or no size
        /// selected.
        /// </summary>
        private void SetFitVerdict(ThreadSize size)
        {
            if (!_isDiameterKnown || size == null)
            {
                fitVerdictLabel.Text = string.Empty;
                return;
            }

            var verdict = GetSizeFit(size, GetAllowanceDiameter()).Verdict;
            fitVerdictLabel.Text = _texts.GetFitVerdict(verdict);
            fitVerdictLabel.ForeColor = GetVerdictColor(verdict);
        }

        /// <summary>
        /// Good is green, Poor orange, any other verdict red.
        /// </summary>
        private static Color GetVerdictColor(ThreadSizeFitVerdict verdict)
        {
            switch (verdict)
            {
                case ThreadSizeFitVerdict.Good:
                    return Color.FromArgb(32, 128, 48);

                case ThreadSizeFitVerdict.Poor:
                    return Color.FromArgb(176, 96, 16);

                default:
                    return Color.FromArgb(192, 32, 32);
            }
        }

        /// <summary>
        /// The warning colour applies only when the verdict label is empty, so a hint never
        /// competes with a verdict.
        /// </summary>
        private void SetHint(string text, bool isWarning)
        {
            catalogHintLabel.Text = text;
            catalogHintLabel.ForeColor = isWarning && fitVerdictLabel.Text.Length == 0
                ? Color.FromArgb(176, 96, 16) // warning: the cylinder edge does not match the standard size
                : SystemColors.GrayText;
        }

        /// <summary>
        /// A diameter of zero or less marks the edge diameter as unknown; the controls must exist
        /// before the edit menu attaches to the text boxes, and values are filled in OnLoad.
        /// </summary>
        public ThreadParametersForm(double blankDiameter, double cylinderLength)
        {
            _blankDiameter = blankDiameter;
            _isDiameterKnown = blankDiameter > 0.0;
            _cylinderLength = cylinderLength;
            _texts = new ThreadTexts();
            InitializeComponent();
            TextBoxEditMenu.AttachToTextBoxes(this);
        }

        /// <summary>
        /// Shows the dialog modally over the owner window and returns the parameters from Create,
        /// or null when the dialog is closed any other way; the form is disposed after its result
        /// is read.
        /// </summary>
        public static ThreadParameters GetParameters(double blankDiameter, double cylinderLength)
        {
            var owner = SolidWorksOwnerWindow.Get();
            using (var form = new ThreadParametersForm(blankDiameter, cylinderLength))
            {
                form.SetSizeWithinScreen(owner);
                form.ShowDialog(owner);
                return form._result;
            }
        }

        /// <summary>
        /// Keeps the form on the screen that holds the owner or, without one, the cursor; a form
        /// that already fits is left as is.
        /// </summary>
        private void SetSizeWithinScreen(IWin32Window owner)
        {
            var workingArea = owner == null
                ? Screen.FromPoint(Cursor.Position).WorkingArea
                : Screen.FromHandle(owner.Handle).WorkingArea;

            if (Width <= workingArea.Width && Height <= workingArea.Height)
            {
                return;
            }

            // A scrollbar of its own appears only when the form is too tall for the screen; its width
            // must then be reserved, or the fields at the right edge would be covered by it.
            var width = Height > workingArea.Height ? Width + SystemInformation.VerticalScrollBarWidth : Width;
            // Both sides are clamped to the working area; the designer turns AutoScroll on, so
            // clipped fields stay reachable by scrolling.
            Size = new Size(Math.Min(width, workingArea.Width), Math.Min(Height, workingArea.Height));
        }

        protected override void OnLoad(EventArgs eventArguments)
        {
            base.OnLoad(eventArguments);
            // The fields are filled once the base load has run.
            SetInitialValues();
        }

        protected override void OnFormClosed(FormClosedEventArgs eventArguments)
        {
            // Releases the last preview bitmap, which the form created and owns.
            ClearPreviewImage();
            base.OnFormClosed(eventArguments);
        }

        /// <summary>
        /// Fills all fields under the guard, then sets the default length and size list and tries
        /// the best size; when none is picked, the hint and preview are computed here, otherwise
        /// ApplySelectedSize has done it.
        /// </summary>
        private void SetInitialValues()
        {
            _isUpdating = true;
            ApplyTexts();
            SetLanguageMenu();
            SetProfileList();
            SetStandardList();
            SetDiameterFieldState();
            chamferTextBox.Text = ThreadNumberFormat.Format(0.0);
            // Must come before SetSizeList, whose blank column uses the shrinkage factor.
            SetInitialShrinkage();
            SetInitialAllowance();
            SetInitialUndercut();
            SetStandardDimensionFieldState();
            // The full-length option needs a cylinder length from the caller.
            fullLengthCheckBox.Enabled = _cylinderLength > 0.0;
            _isUpdating = false;
            SetDefaultLength();
            // Runs after the guard is cleared; SetSizeList restores the flag it found, so
            // selection changes made later are not suppressed.
            SetSizeList();
            if (SelectBestSize() == false)
            {
                SetCatalogHint();
                UpdatePreview();
            }
        }

        /// <summary>
        /// Both buttons of a pair raise CheckedChanged; only the one becoming checked continues, so
        /// each switch is handled once.
        /// </summary>
        private void ThreadType_CheckedChanged(object sender, EventArgs eventArguments)
        {
            var radioButton = sender as RadioButton;
            if (_isUpdating || radioButton == null || !radioButton.Checked)
            {
                return;
            }

            var size = GetSelectedSize();
            // Rebuilt because the listed diameters depend on side and operation.
            SetSizeList();
            if (SelectBestSize() == false)
            {
                // Without a best fit, the previous size is kept and the profile is rebuilt for the
                // new side.
                SelectSizeRow(size);
                ApplyDefaultProfile();
            }
        }

        private void StandardComboBox_SelectedIndexChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            // The new standard's list starts without a selection; if no best size is found the ISO
            // preset has no size and the hint asks for one.
            SetSizeList();
            if (SelectBestSize() == false)
            {
                ApplyFitPreset();
                SetCatalogHint();
                UpdatePreview();
            }
        }

        /// <summary>
        /// Switches the profile group's editability and either rebuilds the profile from the size
        /// or keeps the current fields for manual editing.
        /// </summary>
        private void StandardDimensionsCheckBox_CheckedChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            var useStandardDimensions = standardDimensionsCheckBox.Checked;
            SetStandardDimensionFieldState();
            if (useStandardDimensions)
            {
                // Picking the size fills the profile, pitch, depth and both diameters at once.
                ApplyDefaultProfile();
                return;
            }

            // The ISO table needs a standard size, which GetStandardSize no longer returns, so the
            // preset falls back to Custom and keeps the allowance text.
            if (GetSelectedFitPreset() == ThreadFitPreset.IsoTable)
            {
                fitPresetComboBox.SelectedIndex = (int)ThreadFitPreset.Custom;
            }

            SetCatalogHint();
            UpdatePreview();
        }

        private void SetStandardDimensionFieldState()
        {
            // Profile fields are editable only when standard dimensions are off.
            profileGroupBox.Enabled = !standardDimensionsCheckBox.Checked;
        }

        private void SizeListView_SelectedIndexChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            ApplySelectedSize();
        }

        private void ProfileComboBox_SelectedIndexChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            // Choosing a profile fills in its dimensions for the current pitch.
            // The values stay editable.
            ApplyDefaultProfile();
        }

        /// <summary>
        /// Only the button becoming checked acts; rounded makes depth computed and fills a default
        /// root radius when the current one is zero, flat makes depth editable.
        /// </summary>
        private void RootShape_CheckedChanged(object sender, EventArgs eventArguments)
        {
            var radioButton = sender as RadioButton;
            if (_isUpdating || radioButton == null || !radioButton.Checked)
            {
                return;
            }

            _isUpdating = true;
            SetRootFieldState();
            SetDefaultRootRadius();
            _isUpdating = false;
            UpdatePreview();
        }

        private void FullLengthCheckBox_CheckedChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            SetLengthFieldState();
            UpdatePreview();
        }

        /// <summary>
        /// No guard here because UpdatePreview checks _isUpdating itself.
        /// </summary>
        private void ProfileField_TextChanged(object sender, EventArgs eventArguments)
        {
            UpdatePreview();
        }

        /// <summary>
        /// Raised once focus leaves the pitch field, so the profile is rebuilt for the new pitch
        /// then rather than on each keystroke.
        /// </summary>
        private void PitchTextBox_Validated(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            // The profile dimensions follow the new pitch.
            ApplyDefaultProfile();
        }

        /// <summary>
        /// CreateParameters leaves its own message on failure; on success the shrinkage, allowance
        /// and preset are stored as the defaults the next dialog restores, and the result is kept
        /// for GetParameters.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs eventArguments)
        {
            var parameters = CreateParameters();
            if (parameters == null)
            {
                return;
            }

            ThreadValidationError validationError;
            if (!parameters.IsValid(out validationError))
            {
                messageLabel.Text = _texts.GetValidationMessage(validationError);
                return;
            }

            ThreadShrinkage.CurrentPercent = parameters.ShrinkagePercent;
            ThreadFitAllowance.CurrentMillimetres = parameters.RadialAllowance;
            ThreadFitAllowance.CurrentPreset = GetSelectedFitPreset();
            _result = parameters;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Full length makes the field read-only and copies the cylinder length rounded to two
        /// decimals, so 37.456 becomes 37.46; unchecking leaves that text for editing.
        /// </summary>
        private void SetLengthFieldState()
        {
            var fullLength = fullLengthCheckBox.Checked;
            lengthTextBox.ReadOnly = fullLength;
            lengthTextBox.BackColor = fullLength ? SystemColors.Control : SystemColors.Window;
            if (!fullLength)
            {
                return;
            }

            _isUpdating = true;
            lengthTextBox.Text = ThreadNumberFormat.Format(Math.Round(_cylinderLength, LengthDecimals));
            _isUpdating = false;
        }

        /// <summary>
        /// Reads profile, dimensions, allowance and undercut in that order and stops at the first
        /// failure, which has already written its message; the standard size passed on is null when
        /// standard dimensions are off.
        /// </summary>
        private ThreadParameters CreateParameters()
        {
            ThreadProfileGeometry profile;
            string error;
            // Profile is also checked for null because TryGetProfile can report success through a
            // custom path without a geometry.
            if (!TryGetProfile(out profile, out error) || profile == null)
            {
                messageLabel.Text = error;
                return null;
            }

            double length, chamfer, shrinkage;
            if (!TryReadDimensions(out length, out chamfer, out shrinkage))
            {
                return null;
            }

            double allowance;
            if (!TryReadAllowance(out allowance))
            {
                return null;
            }

            ThreadUndercut undercut;
            if (!TryReadUndercut(out undercut))
            {
                return null;
            }

            return new ThreadParameters(GetSelectedProfileKind(), profile, GetDesignation(profile),
                _blankDiameter, length, chamfer, internalRadioButton.Checked, cutRadioButton.Checked,
                leftHandCheckBox.Checked, reverseCheckBox.Checked, shrinkage, GetStandardSize(), allowance,
                undercut, fullLengthCheckBox.Checked);
        }

        /// <summary>
        /// Length is required; chamfer and shrinkage may be left empty and then read as 0.
        /// </summary>
        private bool TryReadDimensions(out double length, out double chamfer, out double shrinkage)
        {
            chamfer = 0.0;
            shrinkage = 0.0;
            if (!TryReadValue(lengthTextBox, out length))
            {
                messageLabel.Text = _texts.LengthNotNumber;
                return false;
            }

            if (!TryReadOptionalValue(chamferTextBox, out chamfer))
            {
                messageLabel.Text = _texts.ChamferNotNumber;
                return false;
            }

            if (!TryReadOptionalValue(shrinkageTextBox, out shrinkage))
            {
                messageLabel.Text = _texts.ShrinkageNotNumber;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes the allowance and shrinkage from the model major diameter to get the blank size
        /// for the designation; a model major of 10.2 with no allowance and a factor of 1.02 gives
        /// 10.0.
        /// </summary>
        private string GetDesignation(ThreadProfileGeometry profile)
        {
            var blankSize = (GetMajorDiameter(profile) - GetAllowanceDiameter()) / _shrinkageFactor;
            return ThreadDesignation.Create(GetSelectedSize(), GetSelectedProfileKind(),
                profile.Pitch, blankSize, internalRadioButton.Checked);
        }


        /// <summary>
        /// The diameter field is shown only when the edge diameter is unknown, and stays empty
        /// while no diameter is set.
        /// </summary>
        private void SetDiameterFieldState()
        {
            diameterTextBox.Visible = !_isDiameterKnown;
            if (_isDiameterKnown)
            {
                return;
            }

            diameterTextBox.Text = _blankDiameter > 0.0
                ? ThreadNumberFormat.FormatDiameter(_blankDiameter)
                : string.Empty;
        }

        /// <summary>
        /// Empty text keeps the normal background, while bad text is marked; either way the blank
        /// diameter becomes 0 until a positive number is typed.
        /// </summary>
        private void DiameterTextBox_TextChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            var parsed = ThreadNumberFormat.TryParse(diameterTextBox.Text, out double diameter);
            var isValid = parsed && diameter > 0.0;
            diameterTextBox.BackColor = isValid || diameterTextBox.Text.Length == 0
                ? SystemColors.Window
                : InvalidFieldColor;
            SetBlankDiameter(isValid ? diameter : 0.0);
        }

        // With standard dimensions turned off, no standard size applies.
        private ThreadSize GetStandardSize()
        {
            if (!standardDimensionsCheckBox.Checked)
            {
                return null;
            }

            // The entered pitch varies the chosen size like it varies the custom profile.
            return GetSizeWithEnteredPitch();
        }

        /// <summary>
        /// Base diameter from ThreadDiameterCalculator for the blank, standard size, side,
        /// operation and shrinkage, shifted by the allowance; the major and minor diameters are
        /// measured from it.
        /// </summary>
        private double GetReferenceDiameter()
        {
            return ThreadDiameterCalculator.GetReferenceDiameter(
                _blankDiameter, GetStandardSize(), internalRadioButton.Checked, cutRadioButton.Checked,
                _shrinkageFactor)
                + GetAllowanceDiameter();
        }

        /// <summary>
        /// Returns at once when ThreadNumberFormat treats the value as unchanged; otherwise the
        /// default length, undercut, hint and preview follow the new diameter.
        /// </summary>
        private void SetBlankDiameter(double diameter)
        {
            if (ThreadNumberFormat.IsSameValue(_blankDiameter, diameter))
            {
                return;
            }

            _blankDiameter = diameter;
            SetDefaultLength();

            // The undercut is sized from the thread diameter, so it must follow it.
            ApplyUndercutDefaults();
            SetCatalogHint();
            UpdatePreview();
        }

        /// <summary>
        /// Only for an unknown edge: uses the size's blank as the diameter and writes it into the
        /// field under the guard so the text change is not parsed back.
        /// </summary>
        private void SetDiameterFromSize(ThreadSize size)
        {
            if (_isDiameterKnown || size == null)
            {
                return;
            }

            SetBlankDiameter(ThreadDiameterCalculator.GetBlankDiameter(
                size, internalRadioButton.Checked, cutRadioButton.Checked, _shrinkageFactor));
            _isUpdating = true;
            diameterTextBox.Text = ThreadNumberFormat.FormatDiameter(_blankDiameter);
            diameterTextBox.BackColor = SystemColors.Window;
            _isUpdating = false;
        }

        /// <summary>
        /// Overwrites the length only when the field is empty or still holds the last default, so a
        /// typed length is kept; with no diameter nothing is set.
        /// </summary>
        private void SetDefaultLength()
        {
            if ((lengthTextBox.Text.Length > 0 && lengthTextBox.Text != _defaultLengthText) || _blankDiameter <= 0.0)
            {
                return;
            }

            _isUpdating = true;
            lengthTextBox.Text = ThreadNumberFormat.Format(Math.Round(_blankDiameter * DefaultLengthFactor, 1));
            _defaultLengthText = lengthTextBox.Text;
            _isUpdating = false;
        }

        private void SetLanguageMenu()
        {
            // ApplyLanguage runs when a language is chosen from the menu.
            AddInLanguageMenu.Fill(languageDropDown, ApplyLanguage);
        }

        /// <summary>
        /// Texts and lists are rebuilt under the guard; the preview is redrawn afterwards because
        /// its image carries localized text.
        /// </summary>
        private void ApplyLanguage()
        {
            _isUpdating = true;
            ApplyTexts();
            SetLocalizedLists();
            _isUpdating = false;
            UpdatePreview();
        }

        /// <summary>
        /// Captures the profile, standard and size selection first because rebuilding the lists
        /// resets them; the standard index is restored before SetSizeList so the same standard's
        /// sizes are listed again.
        /// </summary>
        private void SetLocalizedLists()
        {
            var profileIndex = profileComboBox.SelectedIndex;
            var standardIndex = standardComboBox.SelectedIndex;
            var size = GetSelectedSize();
            SetProfileList();
            SetStandardList();
            profileComboBox.SelectedIndex = profileIndex;
            standardComboBox.SelectedIndex = standardIndex;
            SetFitPresetList();
            SetUndercutFormList();
            SetSizeColumns();
            SetSizeList();
            if (size != null)
            {
                SelectSizeRow(size);
            }

            SetCatalogHint();
        }

        private void ApplyTexts()
        {
            Text = _texts.FormTitle;
            // Shows the known edge diameter, or a plain label when the diameter is entered in the
            // field.
            edgeLabel.Text = _isDiameterKnown
                ? string.Format(_texts.EdgeDiameterFormat, ThreadNumberFormat.FormatDiameter(_blankDiameter))
                : _texts.BlankDiameterLabel;
            okButton.Text = _texts.CreateButton;
            cancelButton.Text = _texts.CancelButton;
            ApplyThreadGroupTexts();
            ApplyCatalogTexts();
            ApplyProfileTexts();
            ApplyDimensionTexts();
            ApplyUndercutTexts();
        }

        private void ApplyThreadGroupTexts()
        {
            typeGroupBox.Text = _texts.ThreadGroup;
            externalRadioButton.Text = _texts.ExternalThread;
            internalRadioButton.Text = _texts.InternalThread;
            cutRadioButton.Text = _texts.CutMaterial;
            addRadioButton.Text = _texts.AddMaterial;
            leftHandCheckBox.Text = _texts.LeftHandThread;
            reverseCheckBox.Text = _texts.ReverseDirection;
        }

        private void ApplyCatalogTexts()
        {
            catalogGroupBox.Text = _texts.CatalogGroup;
            standardLabel.Text = _texts.StandardLabel;
            standardDimensionsCheckBox.Text = _texts.UseStandardDimensions;
            standardDimensionsHintLabel.Text = _texts.StandardDimensionsHint;
            SetSizeColumns();
        }

        private void ApplyProfileTexts()
        {
            profileGroupBox.Text = _texts.ProfileGroup;
            leadAngleLabel.Text = _texts.LeadFlankAngleLabel;
            trailAngleLabel.Text = _texts.TrailFlankAngleLabel;
            crestFlatLabel.Text = _texts.CrestFlatLabel;
            crestRadiusLabel.Text = _texts.CrestRadiusLabel;
            roundedRootRadioButton.Text = _texts.RootRadiusLabel;
            flatRootRadioButton.Text = _texts.FlatRootLabel;
            depthLabel.Text = _texts.DepthLabel;
        }

        private void ApplyDimensionTexts()
        {
            dimensionsGroupBox.Text = _texts.DimensionsGroup;
            pitchLabel.Text = _texts.PitchLabel;
            lengthLabel.Text = _texts.LengthLabel;
            chamferLabel.Text = _texts.ChamferLabel;
            fullLengthCheckBox.Text = _texts.FullLengthLabel;
            shrinkageLabel.Text = _texts.ShrinkageLabel;
            allowanceLabel.Text = _texts.AllowanceLabel;
            fitPresetLabel.Text = _texts.FitPresetLabel;
            // The sign of the allowance is not obvious, so the hint is put on the
            // label and on both fields.
            allowanceToolTip.SetToolTip(allowanceLabel, _texts.AllowanceHint);
            allowanceToolTip.SetToolTip(allowanceTextBox, _texts.AllowanceHint);
            allowanceToolTip.SetToolTip(fitPresetComboBox, _texts.AllowanceHint);
        }

        private void ApplyUndercutTexts()
        {
            undercutGroupBox.Text = _texts.UndercutGroup;
            undercutCheckBox.Text = _texts.UndercutCheckBox;
            undercutWidthLabel.Text = _texts.UndercutWidthLabel;
            undercutRadiusLabel.Text = _texts.UndercutRadiusLabel;
            undercutDiameterLabel.Text = _texts.UndercutDiameterLabel;
        }

        /// <summary>
        /// Selection returns to the first profile; SetLocalizedLists restores it afterwards.
        /// </summary>
        private void SetProfileList()
        {
            profileComboBox.Items.Clear();
            foreach (var kind in ProfileKinds)
            {
                profileComboBox.Items.Add(_texts.GetProfileName(kind));
            }

            profileComboBox.SelectedIndex = 0;
        }

        private ThreadProfileKind GetSelectedProfileKind()
        {
            var index = profileComboBox.SelectedIndex;
            return ProfileKinds[index < 0 ? 0 : index];
        }

        private void SetSelectedProfileKind(ThreadProfileKind kind)
        {
            var index = Array.IndexOf(ProfileKinds, kind);
            profileComboBox.SelectedIndex = index < 0 ? 0 : index;
        }

        /// <summary>
        /// Without a positive entered pitch the fields are left as they are, but the hint and
        /// preview still refresh.
        /// </summary>
        private void ApplyDefaultProfile()
        {
            if (ThreadNumberFormat.TryParse(pitchTextBox.Text, out double pitch) && pitch > 0.0)
            {
                SetDefaultProfile(pitch);
            }

            SetCatalogHint();
            UpdatePreview();
        }

        /// <summary>
        /// Fills the fields from the factory for the selected profile kind, drops a selected size
        /// of another kind, recomputes the preset for the pitch, then updates the diameter from the
        /// size at that pitch and the undercut.
        /// </summary>
        private void SetDefaultProfile(double pitch)
        {
            _isUpdating = true;
            SetProfileFields(ThreadProfileGeometryFactory.Create(GetSelectedProfileKind(), pitch, internalRadioButton.Checked));
            ClearSizeOfOtherProfile();
            ApplyFitPreset();
            _isUpdating = false;
            SetDiameterFromSize(GetSizeWithEnteredPitch());
            ApplyUndercutDefaults();
        }

        /// <summary>
        /// Called under the guard, so clearing the selection does not apply a size again.
        /// </summary>
        private void ClearSizeOfOtherProfile()
        {
            var size = GetSelectedSize();
            if (size == null || size.Profile == GetSelectedProfileKind())
            {
                return;
            }

            sizeListView.SelectedItems.Clear();
        }

        /// <summary>
        /// Both radio buttons are set explicitly, and the root field state is refreshed because
        /// depth editability depends on the root shape.
        /// </summary>
        private void SetProfileFields(ThreadProfileGeometry profile)
        {
            leadAngleTextBox.Text = ThreadNumberFormat.Format(profile.LeadFlankAngle);
            trailAngleTextBox.Text = ThreadNumberFormat.Format(profile.TrailFlankAngle);
            crestFlatTextBox.Text = ThreadNumberFormat.Format(profile.CrestFlat);
            crestRadiusTextBox.Text = ThreadNumberFormat.Format(profile.CrestRadius);
            rootRadiusTextBox.Text = ThreadNumberFormat.Format(profile.RootRadius);
            depthTextBox.Text = ThreadNumberFormat.Format(profile.Depth);
            roundedRootRadioButton.Checked = profile.IsRootRounded;
            flatRootRadioButton.Checked = !profile.IsRootRounded;
            SetRootFieldState();
        }

        /// <summary>
        /// Acts only when the root is rounded and the radius field holds zero or less and the pitch
        /// is positive; it uses the standard profile's root radius or, if that is zero, a share of
        /// the entered depth.
        /// </summary>
        private void SetDefaultRootRadius()
        {
            if (!roundedRootRadioButton.Checked)
            {
                return;
            }

            if (!ThreadNumberFormat.TryParse(rootRadiusTextBox.Text, out double rootRadius) || rootRadius > 0.0)
            {
                return;
            }

            double pitch;
            if (!ThreadNumberFormat.TryParse(pitchTextBox.Text, out pitch) || pitch <= 0.0)
            {
                return;
            }

            var standardProfile = ThreadProfileGeometryFactory.Create(GetSelectedProfileKind(), pitch, internalRadioButton.Checked);
            var defaultRadius = standardProfile.RootRadius > 0.0
                ? standardProfile.RootRadius
                : GetRootRadiusFromDepth();
            rootRadiusTextBox.Text = ThreadNumberFormat.Format(defaultRadius);
        }

        private double GetRootRadiusFromDepth()
        {
            ThreadNumberFormat.TryParse(depthTextBox.Text, out double entered);
            return entered * DefaultRootRadiusShare;
        }

        /// <summary>
        /// Rounded root: radius editable and depth read-only, written by SetComputedDepth; flat
        /// root: radius disabled and depth typed.
        /// </summary>
        private void SetRootFieldState()
        {
            var isRounded = roundedRootRadioButton.Checked;
            rootRadiusTextBox.Enabled = isRounded;
            depthTextBox.ReadOnly = isRounded;
            depthTextBox.BackColor = isRounded ? SystemColors.Control : SystemColors.Window;
        }

        /// <summary>
        /// When the geometry fails its own validation the profile stays set while false is
        /// returned, which lets UpdatePreview still draw it next to the message.
        /// </summary>
        private bool TryGetProfile(out ThreadProfileGeometry profile, out string error)
        {
            var succeeded = standardDimensionsCheckBox.Checked
                ? TryReadStandardProfile(out profile, out error)
                : TryReadProfile(out profile, out error);
            if (!succeeded)
            {
                return false;
            }

            ThreadValidationError validationError;
            if (profile.IsValid(out validationError))
            {
                return true;
            }

            error = _texts.GetValidationMessage(validationError);
            return false;
        }

        /// <summary>
        /// The error is set before each step so that any early return carries the right message;
        /// the profile fields are ignored and the size's own profile is built at the entered pitch.
        /// </summary>
        private bool TryReadStandardProfile(out ThreadProfileGeometry profile, out string error)
        {
            profile = null;
            error = _texts.StandardSizeRequired;
            var size = GetSelectedSize();
            if (size == null)
            {
                return false;
            }

            // The standard profile is built at the entered pitch.
            error = _texts.FieldNotNumber;
            if (!TryReadValue(pitchTextBox, out double pitch))
            {
                return false;
            }

            error = null;
            profile = ThreadProfileGeometryFactory.Create(size.Profile, pitch, internalRadioButton.Checked);
            return true;
        }

        /// <summary>
        /// Each unparseable field is marked and leaves the generic message; root radius and depth
        /// set messages of their own.
        /// </summary>
        private bool TryReadProfile(out ThreadProfileGeometry profile, out string error)
        {
            profile = null;
            error = _texts.FieldNotNumber;
            if (!TryReadValue(pitchTextBox, out double pitch)) { return false; }
            if (!TryReadValue(leadAngleTextBox, out double leadAngle)) { return false; }
            if (!TryReadValue(trailAngleTextBox, out double trailAngle)) { return false; }
            if (!TryReadValue(crestFlatTextBox, out double crestFlat)) { return false; }
            if (!TryReadValue(crestRadiusTextBox, out double crestRadius)) { return false; }
            if (!TryGetRootRadius(out double rootRadius, out error)) { return false; }
            if (!TryGetDepth(pitch, leadAngle, trailAngle, crestFlat, crestRadius, rootRadius, out double depth, out error))
            {
                return false;
            }

            profile = new ThreadProfileGeometry(pitch, leadAngle, trailAngle, crestFlat, crestRadius, rootRadius, depth);
            return true;
        }

        /// <summary>
        /// A flat root has no radius and always succeeds with 0.
        /// </summary>
        private bool TryGetRootRadius(out double rootRadius, out string error)
        {
            rootRadius = 0.0;
            error = null;
            if (!roundedRootRadioButton.Checked)
            {
                return true;
            }

            if (TryReadValue(rootRadiusTextBox, out rootRadius))
            {
                return true;
            }

            error = _texts.RootRadiusNotNumber;
            return false;
        }

        // A rounded root gives up its depth field: the form shows the depth computed from the
        // profile in it, and that is what the thread is built on. An angle that makes the depth
        // meaningless is then reported through the same validation as any other dimension.
        private bool TryGetDepth(double pitch, double leadAngle, double trailAngle,
            double crestFlat, double crestRadius, double rootRadius, out double depth, out string error)
        {
            error = null;
            if (!roundedRootRadioButton.Checked)
            {
                if (TryReadValue(depthTextBox, out depth))
                {
                    return true;
                }

                error = _texts.DepthNotNumber;
                return false;
            }

            // A NaN or infinite depth from the profile formula is reported as a rounded root that
            // needs other angles.
            depth = ThreadProfileGeometry.GetRoundedRootDepth(
                pitch, leadAngle, trailAngle, crestFlat, crestRadius, rootRadius);
            if (!double.IsNaN(depth) && !double.IsInfinity(depth))
            {
                return true;
            }

            error = _texts.RoundedRootNeedsAngles;
            return false;
        }

        /// <summary>
        /// An empty or whitespace field reads as 0 and gets the normal background.
        /// </summary>
        private bool TryReadOptionalValue(TextBox field, out double value)
        {
            value = 0.0;
            if (field.Text.Trim().Length == 0)
            {
                field.BackColor = SystemColors.Window;
                return true;
            }

            return TryReadValue(field, out value);
        }

        private bool TryReadValue(TextBox field, out double value)
        {
            var isValid = ThreadNumberFormat.TryParse(field.Text, out value);
            // A valid read-only or disabled field keeps its grey background rather than turning
            // white.
            var normalColor = field.ReadOnly || !field.Enabled ? SystemColors.Control : SystemColors.Window;
            field.BackColor = isValid ? normalColor : InvalidFieldColor;
            return isValid;
        }

        /// <summary>
        /// Shows the profile error, updates depth, image and diameter labels for any profile that
        /// was built, even an invalid one, then decides whether Create is enabled.
        /// </summary>
        private void UpdatePreview()
        {
            if (_isUpdating)
            {
                return;
            }

            ThreadProfileGeometry profile;
            string error;
            var isProfileValid = TryGetProfile(out profile, out error);
            messageLabel.Text = isProfileValid ? string.Empty : error;

            if (profile != null)
            {
                SetComputedDepth(profile);
                SetPreviewImage(profile);
                SetDiameterLabels(profile);
            }

            UpdateBuildValidation(isProfileValid);
        }

        /// <summary>
        /// Create starts disabled and is enabled only when the full parameter set is read and
        /// passes IsValid.
        /// </summary>
        private void UpdateBuildValidation(bool isProfileValid)
        {
            okButton.Enabled = false;
            if (!isProfileValid)
            {
                return;
            }

            var parameters = CreateParameters();
            if (parameters == null)
            {
                return;
            }

            ThreadValidationError validationError;
            okButton.Enabled = parameters.IsValid(out validationError);
            messageLabel.Text = _texts.GetValidationMessage(validationError);
        }

        /// <summary>
        /// Shows the computed depth for a rounded root under the guard, so the text change does not
        /// start another preview.
        /// </summary>
        private void SetComputedDepth(ThreadProfileGeometry profile)
        {
            if (!profile.IsRootRounded)
            {
                return;
            }

            _isUpdating = true;
            depthTextBox.Text = ThreadNumberFormat.Format(profile.Depth);
            _isUpdating = false;
        }

        /// <summary>
        /// The new image is shown before the old one is disposed, so the picture box never holds a
        /// disposed bitmap.
        /// </summary>
        private void SetPreviewImage(ThreadProfileGeometry profile)
        {
            var image = profilePictureBox.Image;
            profilePictureBox.Image = ThreadProfileImageService.CreateImage(profile, cutRadioButton.Checked,
                profilePictureBox.ClientSize.Width, profilePictureBox.ClientSize.Height,
                _texts.ProfilePreviewUnavailable);
            if (image != null)
            {
                image.Dispose();
            }
        }

        private void ClearPreviewImage()
        {
            var image = profilePictureBox.Image;
            profilePictureBox.Image = null;
            if (image != null)
            {
                image.Dispose();
            }
        }

        /// <summary>
        /// An internal cut or an external add grows outward, so the major diameter is two scaled
        /// depths above the reference; a reference of 8.0 with depth 1.0 and no shrinkage gives
        /// 10.0 for an internal cut.
        /// </summary>
        private double GetMajorDiameter(ThreadProfileGeometry profile)
        {
            // The diameters below are what is drawn in the model, shrinkage included.
            var flank = profile.Depth * _shrinkageFactor;
            var isInternalCut = internalRadioButton.Checked && cutRadioButton.Checked;
            var isExternalAdded = !internalRadioButton.Checked && !cutRadioButton.Checked;
            return GetReferenceDiameter() + (isInternalCut || isExternalAdded ? 2.0 * flank : 0.0);
        }

        /// <summary>
        /// An external cut or an internal add grows inward; a reference of 10.0 with depth 0.6
        /// gives a minor of 8.8 for an external cut.
        /// </summary>
        private double GetMinorDiameter(ThreadProfileGeometry profile)
        {
            var flank = profile.Depth * _shrinkageFactor;
            var isExternalCut = !internalRadioButton.Checked && cutRadioButton.Checked;
            var isInternalAdded = internalRadioButton.Checked && !cutRadioButton.Checked;
            return GetReferenceDiameter() - (isExternalCut || isInternalAdded ? 2.0 * flank : 0.0);
        }

        private void SetDiameterLabels(ThreadProfileGeometry profile)
        {
            majorDiameterLabel.Text = GetDiameterText(_texts.MajorDiameterFormat, GetMajorDiameter(profile));
            minorDiameterLabel.Text = GetDiameterText(_texts.MinorDiameterFormat, GetMinorDiameter(profile));
        }


        /// <summary>
        /// Scale from design size to model size; 1.0 means no shrinkage, and design values are
        /// recovered by dividing by it.
        /// </summary>
        private double _shrinkageFactor = 1.0;

        /// <summary>
        /// Restores the last used percent and its scale factor.
        /// </summary>
        private void SetInitialShrinkage()
        {
            shrinkageTextBox.Text = ThreadNumberFormat.Format(ThreadShrinkage.CurrentPercent);
            _shrinkageFactor = ThreadShrinkage.GetScaleFactor(ThreadShrinkage.CurrentPercent);
        }

        /// <summary>
        /// Invalid input only refreshes the preview so the error shows, and the factor is kept;
        /// valid input rebuilds the size list and moves a size-derived blank to the new factor.
        /// </summary>
        private void ShrinkageTextBox_TextChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            double percent;
            if (!TryReadShrinkagePercent(out percent))
            {
                UpdatePreview();
                return;
            }

            // Checked before the factor changes, because the comparison must use the factor the
            // current blank was computed with.
            var sizeFollowsSelection = IsBlankDiameterFromSize();
            _shrinkageFactor = ThreadShrinkage.GetScaleFactor(percent);
            RefreshSizeList();
            if (sizeFollowsSelection)
            {
                SetDiameterFromSize(GetSelectedSize());
            }

            SetCatalogHint();
            UpdatePreview();
        }

        // Whether the blank diameter was taken from the selected size, so that it should
        // follow a changed shrinkage.
        private bool IsBlankDiameterFromSize()
        {
            var size = GetSelectedSize();
            if (_isDiameterKnown || size == null)
            {
                return false;
            }

            // Uses the current factor, which is why callers ask this before changing it.
            var diameter = ThreadDiameterCalculator.GetBlankDiameter(
                size, internalRadioButton.Checked, cutRadioButton.Checked, _shrinkageFactor);
            return Math.Abs(diameter - _blankDiameter) <= BlankTolerance;
        }

        /// <summary>
        /// Rebuilds the list for the new shrinkage and reselects the same size under the guard.
        /// </summary>
        private void RefreshSizeList()
        {
            var size = GetSelectedSize();
            _isUpdating = true;
            SetSizeList();
            if (size != null)
            {
                SelectSizeRow(size);
            }

            _isUpdating = false;
        }

        /// <summary>
        /// An empty field gives 0, which is then checked by ThreadShrinkage.IsValidPercent like any
        /// other value; a rejected value is marked.
        /// </summary>
        private bool TryReadShrinkagePercent(out double percent)
        {
            if (!TryReadOptionalValue(shrinkageTextBox, out percent))
            {
                return false;
            }

            if (ThreadShrinkage.IsValidPercent(percent))
            {
                return true;
            }

            shrinkageTextBox.BackColor = InvalidFieldColor;
            return false;
        }

        private bool HasShrinkage()
        {
            return _shrinkageFactor > 1.0;
        }

        /// <summary>
        /// With shrinkage the design diameter is appended; a model diameter of 10.2 with a factor
        /// of 1.02 shows 10.0 after shrinkage.
        /// </summary>
        private string GetDiameterText(string format, double modelDiameter)
        {
            var diameters = string.Format(format, ThreadNumberFormat.FormatDiameter(modelDiameter));
            if (!HasShrinkage())
            {
                return diameters;
            }

            var designDiameter = modelDiameter / _shrinkageFactor;
            return diameters + string.Format(_texts.AfterShrinkageFormat,
                ThreadNumberFormat.FormatDiameter(designDiameter));
        }


        private void SetInitialUndercut()
        {
            SetUndercutFormList();
            SetUndercutFieldState();
        }

        /// <summary>
        /// Item order must match ShortUndercutIndex; the selection is kept by index, defaulting to
        /// the first form.
        /// </summary>
        private void SetUndercutFormList()
        {
            var selectedIndex = undercutFormComboBox.SelectedIndex;
            undercutFormComboBox.Items.Clear();
            undercutFormComboBox.Items.AddRange(new object[]
            {
                _texts.UndercutNormal,
                _texts.UndercutShort
            });
            undercutFormComboBox.SelectedIndex = selectedIndex < 0 ? 0 : selectedIndex;
        }

        private void SetUndercutFieldState()
        {
            // The undercut fields are editable only while the undercut is switched on.
            var enabled = undercutCheckBox.Checked;
            undercutFormComboBox.Enabled = enabled;
            undercutWidthTextBox.Enabled = enabled;
            undercutRadiusTextBox.Enabled = enabled;
            undercutDiameterTextBox.Enabled = enabled;
        }

        private void UndercutCheckBox_CheckedChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            // Switching on fills the fields from the table for the current thread.
            SetUndercutFieldState();
            ApplyUndercutDefaults();
            UpdatePreview();
        }

        private void UndercutFormComboBox_SelectedIndexChanged(object sender, EventArgs eventArguments)
        {
            if (_isUpdating)
            {
                return;
            }

            ApplyUndercutDefaults();
            UpdatePreview();
        }

        /// <summary>
        /// Refills width, radius and diameter from ThreadUndercutTable each time pitch, diameter or
        /// form changes, overwriting typed values; it needs a profile with a positive pitch, even
        /// one that failed validation.
        /// </summary>
        private void ApplyUndercutDefaults()
        {
            if (!undercutCheckBox.Checked)
            {
                return;
            }

            ThreadProfileGeometry profile;
            string error;
            TryGetProfile(out profile, out error);
            if (profile == null || !(profile.Pitch > 0.0))
            {
                return;
            }

            // The groove is cut into the finished part, so it is sized for the finished thread
            // and stays the same in mm however much the model is shrunk.
            var tolerancedBlank = (GetMajorDiameter(profile) - GetAllowanceDiameter()) / _shrinkageFactor;
            // The last argument picks the short form by the combo index.
            var undercut = ThreadUndercutTable.Create(profile.Pitch, tolerancedBlank,
                internalRadioButton.Checked, undercutFormComboBox.SelectedIndex == ShortUndercutIndex);
            var updating = _isUpdating;
            _isUpdating = true;
            undercutWidthTextBox.Text = ThreadNumberFormat.Format(undercut.Width);
            undercutRadiusTextBox.Text = ThreadNumberFormat.Format(undercut.Radius);
            undercutDiameterTextBox.Text = ThreadNumberFormat.FormatDiameter(undercut.Diameter);
            _isUpdating = updating;
        }

        /// <summary>
        /// With the undercut off there is no undercut and reading succeeds; otherwise all three
        /// fields are read before checking, so each bad one is marked.
        /// </summary>
        private bool TryReadUndercut(out ThreadUndercut undercut)
        {
            undercut = null;
            if (!undercutCheckBox.Checked)
            {
                return true;
            }

            var parsedWidth = TryReadValue(undercutWidthTextBox, out double width);
            var parsedRadius = TryReadValue(undercutRadiusTextBox, out double radius);
            var parsedDiameter = TryReadValue(undercutDiameterTextBox, out double diameter);
            if (!parsedWidth || !parsedRadius || !parsedDiameter)
            {
                messageLabel.Text = _texts.FieldNotNumber;
                return false;
            }

            undercut = new ThreadUndercut(width, diameter, radius);
            return true;
        }

    }
}
