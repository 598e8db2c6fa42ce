/*
 * Supplies every label, hint, list entry and error message of the thread parameters dialog as a
 * read-only string property. Each property calls Get on every read, which asks AddInText for the
 * key ThreadParametersForm. followed by the property's name and passes the bare name as a second
 * argument. The class holds no state of its own. Four mapping methods turn profile kinds, thread
 * standards, fit verdicts and validation errors into the matching property, so callers that show
 * an enum value never build keys themselves. Every mapping has a default branch, so an unlisted
 * value still yields a string.
 */
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.Threads
{
    // The dialog's wordings, one per control but named by role rather than by position so a
    // reshuffled layout does not have to touch the logic.
    internal sealed class ThreadTexts
    {
        /// <summary>
        /// The string literal forms the key, not the property name. The two are written alike, so
        /// renaming a property needs the literal and the resource entry renamed with it to keep the
        /// lookup unchanged.
        /// </summary>
        public string FormTitle => Get("FormTitle");
        /// <summary>
        /// EdgeDiameterFormat and the other Format texts come back exactly as stored; this class
        /// inserts no values into them.
        /// </summary>
        public string EdgeDiameterFormat => Get("EdgeDiameterFormat");
        public string BlankDiameterLabel => Get("BlankDiameterLabel");
        public string CreateButton => Get("CreateButton");
        public string CancelButton => Get("CancelButton");

        /// <summary>
        /// Texts for the thread side, material and direction options. None of these is returned by
        /// the mapping methods below.
        /// </summary>
        public string ThreadGroup => Get("ThreadGroup");
        public string ExternalThread => Get("ExternalThread");
        public string InternalThread => Get("InternalThread");
        public string CutMaterial => Get("CutMaterial");
        public string AddMaterial => Get("AddMaterial");
        public string LeftHandThread => Get("LeftHandThread");
        public string ReverseDirection => Get("ReverseDirection");

        /// <summary>
        /// Catalog group texts, including the entries named Column for the size table and the hints
        /// for each catalog state. None of these passes through the mapping methods.
        /// </summary>
        public string CatalogGroup => Get("CatalogGroup");
        public string StandardLabel => Get("StandardLabel");
        public string UseStandardDimensions => Get("UseStandardDimensions");
        public string StandardDimensionsHint => Get("StandardDimensionsHint");
        public string StandardSizeRequired => Get("StandardSizeRequired");
        public string CatalogHintStandardFormat => Get("CatalogHintStandardFormat");
        public string DesignationColumn => Get("DesignationColumn");
        public string MajorColumn => Get("MajorColumn");
        public string MinorColumn => Get("MinorColumn");
        public string PitchColumn => Get("PitchColumn");
        public string BlankColumn => Get("BlankColumn");
        public string CatalogHintNoSelection => Get("CatalogHintNoSelection");
        public string CatalogHintMatchFormat => Get("CatalogHintMatchFormat");
        public string CatalogHintMismatchFormat => Get("CatalogHintMismatchFormat");
        public string CatalogHintSizeAppliedFormat => Get("CatalogHintSizeAppliedFormat");
        public string CatalogHintEnteredFormat => Get("CatalogHintEnteredFormat");

        /// <summary>
        /// Standard names read through GetStandardName, where StandardMetric also serves as the
        /// fallback for any standard without its own case.
        /// </summary>
        public string StandardMetric => Get("StandardMetric");
        public string StandardUnified => Get("StandardUnified");
        public string StandardPipe => Get("StandardPipe");
        public string StandardTrapezoidal => Get("StandardTrapezoidal");
        public string StandardButtress => Get("StandardButtress");
        public string StandardButtressReversed => Get("StandardButtressReversed");
        public string StandardRound => Get("StandardRound");

        /// <summary>
        /// Profile group labels, followed by the profile names read through GetProfileName, where
        /// ProfileSharpTriangle is the fallback. ProfilePreviewUnavailable is not reached by any
        /// mapping.
        /// </summary>
        public string ProfileGroup => Get("ProfileGroup");
        public string LeadFlankAngleLabel => Get("LeadFlankAngleLabel");
        public string TrailFlankAngleLabel => Get("TrailFlankAngleLabel");
        public string CrestFlatLabel => Get("CrestFlatLabel");
        public string CrestRadiusLabel => Get("CrestRadiusLabel");
        public string RootRadiusLabel => Get("RootRadiusLabel");
        public string FlatRootLabel => Get("FlatRootLabel");
        public string DepthLabel => Get("DepthLabel");
        public string ProfilePreviewUnavailable => Get("ProfilePreviewUnavailable");
        public string ProfileSharpTriangle => Get("ProfileSharpTriangle");
        public string ProfileIsoMetric => Get("ProfileIsoMetric");
        public string ProfileWhitworth => Get("ProfileWhitworth");
        public string ProfileTrapezoidal => Get("ProfileTrapezoidal");
        public string ProfileButtress => Get("ProfileButtress");
        public string ProfileButtressReversed => Get("ProfileButtressReversed");
        public string ProfileRound => Get("ProfileRound");
        public string ProfileSquare => Get("ProfileSquare");

        /// <summary>
        /// Dimension labels and the allowance hint. None of these is returned by the mapping
        /// methods.
        /// </summary>
        public string DimensionsGroup => Get("DimensionsGroup");
        public string PitchLabel => Get("PitchLabel");
        public string LengthLabel => Get("LengthLabel");
        public string FullLengthLabel => Get("FullLengthLabel");
        public string ChamferLabel => Get("ChamferLabel");
        public string MajorDiameterFormat => Get("MajorDiameterFormat");
        public string MinorDiameterFormat => Get("MinorDiameterFormat");
        public string ShrinkageLabel => Get("ShrinkageLabel");
        public string AllowanceLabel => Get("AllowanceLabel");
        public string AllowanceHint => Get("AllowanceHint");

        /// <summary>
        /// Fit preset texts. Of these, only FitVerdictGood, FitVerdictPoor and
        /// FitVerdictChooseAnother are returned by GetFitVerdict.
        /// </summary>
        public string FitPresetLabel => Get("FitPresetLabel");
        public string FitIsoTable => Get("FitIsoTable");
        public string FitTableUnavailable => Get("FitTableUnavailable");
        public string FitLimitsInternalFormat => Get("FitLimitsInternalFormat");
        public string FitLimitsExternalFormat => Get("FitLimitsExternalFormat");
        public string FitNominal => Get("FitNominal");
        public string FitFinePrintFormat => Get("FitFinePrintFormat");
        public string FitFdmPrintFormat => Get("FitFdmPrintFormat");
        public string FitLoosePrintFormat => Get("FitLoosePrintFormat");
        public string FitVerdictGood => Get("FitVerdictGood");
        public string FitVerdictPoor => Get("FitVerdictPoor");
        public string FitVerdictChooseAnother => Get("FitVerdictChooseAnother");
        public string FitCustom => Get("FitCustom");
        public string AfterShrinkageFormat => Get("AfterShrinkageFormat");

        /// <summary>
        /// Undercut texts. The last three are error messages that GetValidationMessage returns for
        /// the matching ThreadValidationError values.
        /// </summary>
        public string UndercutGroup => Get("UndercutGroup");
        public string UndercutCheckBox => Get("UndercutCheckBox");
        public string UndercutNormal => Get("UndercutNormal");
        public string UndercutShort => Get("UndercutShort");
        public string UndercutWidthLabel => Get("UndercutWidthLabel");
        public string UndercutDiameterLabel => Get("UndercutDiameterLabel");
        public string UndercutRadiusLabel => Get("UndercutRadiusLabel");
        public string UndercutDiameterOutOfRange => Get("UndercutDiameterOutOfRange");
        public string UndercutShapeInvalid => Get("UndercutShapeInvalid");
        public string UndercutLongerThanThread => Get("UndercutLongerThanThread");

        /// <summary>
        /// Parse and range messages. The NotNumber texts have no case in GetValidationMessage,
        /// while AllowanceNotNonNegative and BlankCannotFormFullProfile do.
        /// </summary>
        public string FieldNotNumber => Get("FieldNotNumber");
        public string RootRadiusNotNumber => Get("RootRadiusNotNumber");
        public string DepthNotNumber => Get("DepthNotNumber");
        public string LengthNotNumber => Get("LengthNotNumber");
        public string ChamferNotNumber => Get("ChamferNotNumber");
        public string ShrinkageNotNumber => Get("ShrinkageNotNumber");
        public string AllowanceNotNumber => Get("AllowanceNotNumber");
        public string AllowanceNotNonNegative => Get("AllowanceNotNonNegative");
        public string BlankCannotFormFullProfile => Get("BlankCannotFormFullProfile");

        /// <summary>
        /// Validation messages. Each one has a case in GetValidationMessage except
        /// RoundedRootNeedsAngles, which has none there.
        /// </summary>
        public string RoundedRootNeedsAngles => Get("RoundedRootNeedsAngles");
        public string PitchNotPositive => Get("PitchNotPositive");
        public string FlankAngleOutOfRange => Get("FlankAngleOutOfRange");
        public string CrestFlatOutOfRange => Get("CrestFlatOutOfRange");
        public string CrestRadiusWithFlat => Get("CrestRadiusWithFlat");
        public string CrestRadiusNeedsEqualAngles => Get("CrestRadiusNeedsEqualAngles");
        public string CrestRadiusNeedsAngle => Get("CrestRadiusNeedsAngle");
        public string DepthNotPositive => Get("DepthNotPositive");
        public string FlanksCrossBeforeDepth => Get("FlanksCrossBeforeDepth");
        public string RoundingsOverlap => Get("RoundingsOverlap");
        public string BlankDiameterMissing => Get("BlankDiameterMissing");
        public string LengthNotPositive => Get("LengthNotPositive");
        public string ChamferTooLarge => Get("ChamferTooLarge");
        public string DepthReachesAxis => Get("DepthReachesAxis");
        public string ShrinkageOutOfRange => Get("ShrinkageOutOfRange");

        /// <summary>
        /// Looks the text up on every call, so no property keeps a wording of its own. Because of
        /// the prefix, a resource for CreateButton must be stored under
        /// ThreadParametersForm.CreateButton.
        /// </summary>
        private static string Get(string name)
        {
            return AddInText.Get("ThreadParametersForm." + name, name);
        }

        /// <summary>
        /// Maps a profile kind to its display name. Any kind without a case, such as an undefined
        /// numeric value, falls to ProfileSharpTriangle.
        /// </summary>
        public string GetProfileName(ThreadProfileKind kind)
        {
            switch (kind)
            {
                case ThreadProfileKind.IsoMetric: return ProfileIsoMetric;
                case ThreadProfileKind.Whitworth: return ProfileWhitworth;
                case ThreadProfileKind.Trapezoidal: return ProfileTrapezoidal;
                case ThreadProfileKind.Buttress: return ProfileButtress;
                case ThreadProfileKind.ButtressReversed: return ProfileButtressReversed;
                case ThreadProfileKind.Round: return ProfileRound;
                case ThreadProfileKind.Square: return ProfileSquare;
                default: return ProfileSharpTriangle;
            }
        }

        /// <summary>
        /// No case names a metric standard. The metric name is reached only through default, so any
        /// standard other than the six listed shows it.
        /// </summary>
        public string GetStandardName(ThreadStandardKind standard)
        {
            switch (standard)
            {
                case ThreadStandardKind.Unified: return StandardUnified;
                case ThreadStandardKind.Pipe: return StandardPipe;
                case ThreadStandardKind.Trapezoidal: return StandardTrapezoidal;
                case ThreadStandardKind.Buttress: return StandardButtress;
                case ThreadStandardKind.ButtressReversed: return StandardButtressReversed;
                case ThreadStandardKind.Round: return StandardRound;
                default: return StandardMetric;
            }
        }

        /// <summary>
        /// Only Good and Poor have cases; every other verdict value shows FitVerdictChooseAnother.
        /// </summary>
        public string GetFitVerdict(ThreadSizeFitVerdict verdict)
        {
            switch (verdict)
            {
                case ThreadSizeFitVerdict.Good: return FitVerdictGood;
                case ThreadSizeFitVerdict.Poor: return FitVerdictPoor;
                default: return FitVerdictChooseAnother;
            }
        }

        /// <summary>
        /// Each case returns the property of the same name. An error value without a case yields an
        /// empty string rather than a key or an exception, so a new error needs its own case here
        /// before any text appears for it.
        /// </summary>
        public string GetValidationMessage(ThreadValidationError error)
        {
            switch (error)
            {
                case ThreadValidationError.PitchNotPositive: return PitchNotPositive;
                case ThreadValidationError.FlankAngleOutOfRange: return FlankAngleOutOfRange;
                case ThreadValidationError.CrestFlatOutOfRange: return CrestFlatOutOfRange;
                case ThreadValidationError.CrestRadiusWithFlat: return CrestRadiusWithFlat;
                case ThreadValidationError.CrestRadiusNeedsEqualAngles: return CrestRadiusNeedsEqualAngles;
                case ThreadValidationError.CrestRadiusNeedsAngle: return CrestRadiusNeedsAngle;
                case ThreadValidationError.DepthNotPositive: return DepthNotPositive;
                case ThreadValidationError.FlanksCrossBeforeDepth: return FlanksCrossBeforeDepth;
                case ThreadValidationError.RoundingsOverlap: return RoundingsOverlap;
                case ThreadValidationError.BlankDiameterMissing: return BlankDiameterMissing;
                case ThreadValidationError.LengthNotPositive: return LengthNotPositive;
                case ThreadValidationError.ChamferTooLarge: return ChamferTooLarge;
                case ThreadValidationError.DepthReachesAxis: return DepthReachesAxis;
                case ThreadValidationError.ShrinkageOutOfRange: return ShrinkageOutOfRange;
                case ThreadValidationError.AllowanceNotNonNegative: return AllowanceNotNonNegative;
                case ThreadValidationError.BlankCannotFormFullProfile: return BlankCannotFormFullProfile;
                case ThreadValidationError.UndercutDiameterOutOfRange: return UndercutDiameterOutOfRange;
                case ThreadValidationError.UndercutShapeInvalid: return UndercutShapeInvalid;
                case ThreadValidationError.UndercutLongerThanThread: return UndercutLongerThanThread;
                default: return string.Empty;
            }
        }
    }
}
