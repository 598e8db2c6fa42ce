/*
 * Fills a catalog of document-level preferences by appending factory-built definitions to a list
 * that the caller supplies. Each options group or sub-section has its own Add method. Every
 * definition pairs a key string, a group constant, a description, a typed interop enum member and
 * the document kinds it applies to. Choice entries also take an option set, and Count entries take
 * two integer limits. Page-level methods, such as the geometric tolerances, dimensions and linear
 * dimensions ones, only call their sub-methods in a fixed sequence, so the order of entries in the
 * list follows the order of calls. The list is the only state these methods share, and none of
 * them reads, replaces or removes entries.
 */
using ralroto.Models.SolidWorks.Preferences;
namespace ralroto.Services.SolidWorks.Preferences
{
    /// <summary>Curated definitions of user preferences that belong to a document, grouped by the options page
    /// they appear on.</summary>
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends three entries to the datums group: two toggles, then one choice whose allowed
        /// values come from the GB leader style option set. In the shown calls, each factory takes
        /// the enum type that matches its value kind: Toggle takes a swUserPreferenceToggle_e
        /// member, and Choice takes a swUserPreferenceIntegerValue_e member plus options.
        /// </summary>
        private static void AddAnnotationDatumsAnchorStyleDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The two anchor toggles are separate entries with different toggle ids. Nothing in
            // this method ties them together, so any rule about setting both at once is not
            // enforced here.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "anchor_style_filled",
                AnnotationDatumsGroup,
                "Anchor style - Filled.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingDatumsAnchorFilled,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "anchor_style_with_shoulder",
                AnnotationDatumsGroup,
                "Anchor style - With shoulder.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingDatumsAnchorShoulder,
                SolidWorksDocumentKinds.All));
            // A group can mix value kinds. This choice sits in the same AnnotationDatumsGroup as
            // the toggles above and differs only in its factory, enum type and option set.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "anchor_style_gb",
                AnnotationDatumsGroup,
                "Anchor style - GB.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDatumGbLeaderStyle,
                SolidWorksPreferenceOptionSets.GetDatumGbLeaderStyleOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a single toggle to the datums group. Like every method in this file, it calls Add
        /// on the given list directly, so a null list throws a NullReferenceException at the first
        /// Add.
        /// </summary>
        private static void AddAnnotationDatumsDisplayDatumsPer1982Definitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_datums_per_1982",
                AnnotationDatumsGroup,
                "Display datums per 1982.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingDisplayDatumsPer1982,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a text entry. It is the only Text factory call in this file, and it takes a
        /// swUserPreferenceStringValue_e member rather than a toggle, integer or double id.
        /// </summary>
        private static void AddAnnotationDatumsLayerDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "annotation_datums_layer",
                AnnotationDatumsGroup,
                "Layer.",
                global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingLayer,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the geometric tolerance entries in a fixed order: leader style, frame style, leader
        /// anchor, leader display, material condition placement, decimal separator. The list grows
        /// by 3 + 3 + 1 + 3 + 1 + 1 = 12 entries. Reordering these calls reorders the entries.
        /// </summary>
        private static void AddAnnotationGeometricTolerancesPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAnnotationGeometricTolerancesLeaderStyleDefinitions(definitions);
            AddAnnotationGeometricTolerancesFrameStyleDefinitions(definitions);
            AddAnnotationGeometricTolerancesLeaderAnchorDefinitions(definitions);
            AddAnnotationGeometricTolerancesLeaderDisplayDefinitions(definitions);
            AddAnnotationGeometricTolerancesMaterialConditionSymbolPlacementDefinitions(definitions);
            AddAnnotationGeometricTolerancesDecimalSeparatorDefinitions(definitions);
        }

        /// <summary>
        /// Adds three related entries. Line style and line thickness are choices over the shared
        /// line-style and line-weight option sets. The custom thickness is a separate Length entry
        /// on a swUserPreferenceDoubleValue_e id, and nothing here links it to a particular
        /// thickness choice.
        /// </summary>
        private static void AddAnnotationGeometricTolerancesLeaderStyleDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_geometric_tolerances_leader_style_leader_style",
                AnnotationGeometricTolerancesGroup,
                "Leader style - Leader Style.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingGtolLeaderLineStyle,
                SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                SolidWorksDocumentKinds.All));
            // Thickness choices draw their values from GetLineWeightsOptions. The frame and
            // linear-dimension methods use the same option set, so any change to that set reaches
            // all of them.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_geometric_tolerances_leader_style_leader_thickness",
                AnnotationGeometricTolerancesGroup,
                "Leader style - Leader Thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingGtolLeaderLineThickness,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            // In this file, Length entries receive only a double-valued id and the document kinds,
            // with no option set or numeric limits.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "annotation_geometric_tolerances_leader_style_custom_thickness",
                AnnotationGeometricTolerancesGroup,
                "Leader style - Custom thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingGtolLeaderLineThicknessCustom,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Mirrors the leader-style method entry for entry, using the frame ids in place of the
        /// leader ids and the same two option sets.
        /// </summary>
        private static void AddAnnotationGeometricTolerancesFrameStyleDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // GetLineStylesOptions is shared by the leader, frame, linear leader and extension
            // line style choices in this file.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_geometric_tolerances_frame_style_frame_style",
                AnnotationGeometricTolerancesGroup,
                "Frame style - Frame Style.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingGtolFrameLineStyle,
                SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_geometric_tolerances_frame_style_frame_thickness",
                AnnotationGeometricTolerancesGroup,
                "Frame style - Frame Thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingGtolFrameLineThickness,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            // The lowercase "custom" in this description differs from the leader counterpart only
            // in its text. The key and double id follow the same pattern.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "annotation_geometric_tolerances_frame_style_custom_thickness",
                AnnotationGeometricTolerancesGroup,
                "Frame style - custom thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingGtolFrameLineThicknessCustom,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one choice whose options come from GetLeaderSideOptions. The single-entry method
        /// still goes through the page method, so its position in the list is fixed by that call
        /// order.
        /// </summary>
        private static void AddAnnotationGeometricTolerancesLeaderAnchorDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_geometric_tolerances_leader_anchor_closest_left_or_right",
                AnnotationGeometricTolerancesGroup,
                "Leader anchor - Closest, Left, or Right.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingGtolLeaderSide,
                SolidWorksPreferenceOptionSets.GetLeaderSideOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds three entries: a straight-or-bent choice, a toggle, and a length. They are stored
        /// as independent definitions.
        /// </summary>
        private static void AddAnnotationGeometricTolerancesLeaderDisplayDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_geometric_tolerances_leader_display_straight_or_bent",
                AnnotationGeometricTolerancesGroup,
                "Leader display - Straight or Bent.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingGtolLeaderStyle,
                SolidWorksPreferenceOptionSets.GetLeaderStyleOptions(),
                SolidWorksDocumentKinds.All));
            // Whether the Length entry below takes effect when this toggle is on or off is not
            // decided in this method. Both values are catalogued separately.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "annotation_geometric_tolerances_leader_display_use_document_leader_length",
                AnnotationGeometricTolerancesGroup,
                "Leader display - Use document leader length.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingGtolUseDocBentLeaderLength,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "annotation_geometric_tolerances_leader_display_leader_length",
                AnnotationGeometricTolerancesGroup,
                "Leader display - Leader length.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingGtolBentLeaderLength,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The Choice is built first and then passed to SinceVersion with 2022. The list receives
        /// whatever SinceVersion returns, not the bare Choice.
        /// </summary>
        private static void AddAnnotationGeometricTolerancesMaterialConditionSymbolPlacementDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "material_condition_symbol_placement_asme_or_iso",
                AnnotationGeometricTolerancesGroup,
                "Material Condition Symbol Placement - ASME or ISO.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingGtolMaterialConditionSymbolPlacement,
                SolidWorksPreferenceOptionSets.GetDetailingGtolMaterialConditionSymbolPlacementOptions(),
                SolidWorksDocumentKinds.All), 2022));
        }

        /// <summary>
        /// Follows the same SinceVersion pattern as the method above, but with 2024.
        /// </summary>
        private static void AddAnnotationGeometricTolerancesDecimalSeparatorDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key is the bare string "decimal_separator", without the
            // "annotation_geometric_tolerances_" prefix that the other entries in this group
            // carry.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "decimal_separator",
                AnnotationGeometricTolerancesGroup,
                "Decimal Separator.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swGtolDecimalSeparatorType,
                SolidWorksPreferenceOptionSets.GetGtolDecimalSeparatorTypeOptions(),
                SolidWorksDocumentKinds.All), 2024));
        }

        /// <summary>
        /// Adds five entries to DraftingStandardGroup: three choices (standard, leading zeroes,
        /// trailing zeroes), then two toggles. All of them apply to SolidWorksDocumentKinds.All.
        /// </summary>
        private static void AddDraftingStandardDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "dimensioning_standard",
                DraftingStandardGroup,
                "Overall drafting standard of the document.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionStandard,
                SolidWorksPreferenceOptionSets.GetDraftingStandards(),
                SolidWorksDocumentKinds.All));
            // The leading and trailing zero choices use separate option sets, GetLeadingZeroModes
            // and GetTrailingZeroModes, even though both describe zero display in dimensions.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "leading_zeroes",
                DraftingStandardGroup,
                "How leading zeroes are displayed in dimensions.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingLeadingZero,
                SolidWorksPreferenceOptionSets.GetLeadingZeroModes(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "trailing_zeroes",
                DraftingStandardGroup,
                "How trailing zeroes are displayed in dimensions.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimTrailingZero,
                SolidWorksPreferenceOptionSets.GetTrailingZeroModes(),
                SolidWorksDocumentKinds.All));
            // This dual-dimension toggle sits in the drafting standard group. A separate toggle
            // for dual-dimension units is added later under the linear dimensions group with its
            // own id.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "dual_dimensions",
                DraftingStandardGroup,
                "Show dual dimensions in a second unit.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingDualDimensions,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_dimension_units",
                DraftingStandardGroup,
                "Show the unit symbol next to dimension values.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingShowDimensionUnits,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Runs the precision method first, then the geometry method. The geometry method ends by
        /// calling AddWitnessLineDefinitions, so DimensionsGroup receives four precision counts,
        /// four geometry lengths and five witness-line lengths, 13 entries in that order.
        /// </summary>
        private static void AddDimensionDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimensionPrecisionDefinitions(definitions);
            AddDimensionGeometryDefinitions(definitions);
        }

        /// <summary>
        /// Adds four Count entries. Each one passes the same pair of limits, 0 and 8, after its
        /// integer id, so changing the range means editing every call.
        /// </summary>
        private static void AddDimensionPrecisionDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Count takes an integer id plus two bounds. Linear and angular precision, and their
            // tolerance counterparts, are separate ids with identical bounds.
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "linear_dimension_precision",
                DimensionsGroup,
                "Decimal places used by linear dimensions.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingLinearDimPrecision,
                0,
                8,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "linear_tolerance_precision",
                DimensionsGroup,
                "Decimal places used by linear dimension tolerances.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingLinearTolPrecision,
                0,
                8,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "angular_dimension_precision",
                DimensionsGroup,
                "Decimal places used by angular dimensions.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAngularDimPrecision,
                0,
                8,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "angular_tolerance_precision",
                DimensionsGroup,
                "Decimal places used by angular dimension tolerances.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAngularTolPrecision,
                0,
                8,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends four Length entries, for font height and the three arrowhead dimensions, before
        /// delegating to the witness-line method.
        /// </summary>
        private static void AddDimensionGeometryDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "dimension_font_height",
                DimensionsGroup,
                "Font height of dimension text, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingDimFontHeight,
                SolidWorksDocumentKinds.All));
            // Arrow height, width and length are three independent double-valued ids. This method
            // enforces no relation among them.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "arrow_height",
                DimensionsGroup,
                "Height of dimension arrowheads, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingArrowHeight,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "arrow_width",
                DimensionsGroup,
                "Width of dimension arrowheads, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingArrowWidth,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "arrow_length",
                DimensionsGroup,
                "Length of dimension arrowheads, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingArrowLength,
                SolidWorksDocumentKinds.All));
            // This call comes last, so the witness-line entries follow arrow_length in the list
            // rather than standing as a separate step in AddDimensionDefinitions.
            AddWitnessLineDefinitions(definitions);
        }

        /// <summary>
        /// Appends five Length entries to DimensionsGroup: gap, extension, two offsets and center
        /// mark size. Each takes only a double id and SolidWorksDocumentKinds.All.
        /// </summary>
        private static void AddWitnessLineDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "witness_line_gap",
                DimensionsGroup,
                "Gap between the model and the extension line, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingWitnessLineGap,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "witness_line_extension",
                DimensionsGroup,
                "Extension line length beyond the dimension line, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingWitnessLineExtension,
                SolidWorksDocumentKinds.All));
            // The two offset entries below use distinct ids: object-to-dimension first, then
            // dimension-to-dimension.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "object_to_dimension_offset",
                DimensionsGroup,
                "Offset between the model and the first dimension, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingObjectToDimOffset,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "dimension_to_dimension_offset",
                DimensionsGroup,
                "Offset between neighbouring dimensions, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingDimToDimOffset,
                SolidWorksDocumentKinds.All));
            // Center mark size shares DimensionsGroup with the witness-line values even though its
            // description is not about extension lines.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "center_mark_size",
                DimensionsGroup,
                "Size of center marks, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingCenterMarkSize,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the only method in the file that narrows the document kinds. Part and Assembly
        /// are combined with a bitwise OR, so these three entries carry those two flags instead of
        /// All.
        /// </summary>
        private static void AddImageQualityDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The shaded and wireframe choices each have their own option set. Changing one set
            // does not affect the other entry.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "shaded_image_quality",
                ImageQualityGroup,
                "Resolution preset used for shaded and draft quality views.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swImageQualityShaded,
                SolidWorksPreferenceOptionSets.GetShadedImageQualityModes(),
                SolidWorksDocumentKinds.Part | SolidWorksDocumentKinds.Assembly));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "wireframe_image_quality",
                ImageQualityGroup,
                "Resolution preset used for wireframe and high quality views.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swImageQualityWireframe,
                SolidWorksPreferenceOptionSets.GetWireframeImageQualityModes(),
                SolidWorksDocumentKinds.Part | SolidWorksDocumentKinds.Assembly));
            // The toggle gets the same Part | Assembly mask as the two choices, so all three
            // entries in the image quality group share their applicability.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "apply_image_quality_to_referenced_parts",
                ImageQualityGroup,
                "Apply the image quality settings to all referenced part documents.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swImageQualityApplyToAllReferencedPartDoc,
                SolidWorksDocumentKinds.Part | SolidWorksDocumentKinds.Assembly));
        }

        /// <summary>
        /// Adds five grid entries: three toggles, one Length for major spacing, and one Count for
        /// minor lines.
        /// </summary>
        private static void AddGridDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "grid_display",
                GridGroup,
                "Display the sketch grid.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swGridDisplay,
                SolidWorksDocumentKinds.All));
            // The dashed-lines and automatic-scaling toggles are stored independently of the grid
            // display toggle. Nothing here makes them depend on it.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "grid_dashed_lines",
                GridGroup,
                "Draw grid lines dashed instead of solid.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swGridDisplayDashed,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "grid_automatic_scaling",
                GridGroup,
                "Scale the grid automatically with the zoom level.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swGridAutomaticScaling,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "grid_major_spacing",
                GridGroup,
                "Distance between major grid lines, in millimeters.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swGridMajorSpacing,
                SolidWorksDocumentKinds.All));
            // This Count passes 1 and 100, unlike the 0 and 8 used for precision. A zero lower
            // bound would allow zero minor lines between major lines.
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "grid_minor_lines_per_major",
                GridGroup,
                "Number of minor grid lines between two major grid lines.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swGridMinorLinesPerMajor,
                1,
                100,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the dimension forms in order: linear, then ordinate, then radius. Each page method
        /// appends its entries before the next begins.
        /// </summary>
        private static void AddDimensionFormsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddLinearDimensionsPageDefinitions(definitions);
            AddOrdinateDimensionsPageDefinitions(definitions);
            AddRadiusDimensionsPageDefinitions(definitions);
        }

        /// <summary>
        /// Makes eleven sub-calls. The two methods with a 2 suffix are called right after their
        /// namesakes, so their entries sit next to them in the list.
        /// </summary>
        private static void AddLinearDimensionsPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddLinearDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddLinearDimensionsExtensionLineStyleDefinitions(definitions);
            AddLinearDimensionsExtensionLineStyleDefinitions2(definitions);
            AddLinearDimensionsTextDefinitions(definitions);
            AddLinearDimensionsDualDimensionsDefinitions(definitions);
            AddLinearDimensionsDualPrecisionDefinitions(definitions);
            AddLinearDimensionsForeshortenedDefinitions(definitions);
            AddLinearDimensionsLayerDefinitions(definitions);
            AddLinearDimensionsTextPositionDefinitions(definitions);
            AddLinearDimensionsChainDimensionDefinitions(definitions);
            AddLinearDimensionsChainDimensionDefinitions2(definitions);
        }

        /// <summary>
        /// Every entry here is wrapped by WithDetailingOption with swDetailingLinearDimension. The
        /// wrapper receives the already-built definition, whereas the geometric tolerance entries
        /// above are added unwrapped.
        /// </summary>
        private static void AddLinearDimensionsLeaderDimensionLineStyleDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                "linear_dimensions_leader_dimension_line_style_leader_style",
                LinearDimensionsGroup,
                "Leader/Dimension Line Style - Leader Style.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                "linear_dimensions_leader_dimension_line_style_leader_thickness",
                LinearDimensionsGroup,
                "Leader/Dimension Line Style - Leader Thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension));
            // Like the tolerance pages, this method pairs a Choice over line weights with a Length
            // for custom thickness. Both are wrapped with the same detailing option.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length(
                "linear_dimensions_leader_dimension_line_style_custom_thickness",
                LinearDimensionsGroup,
                "Leader/Dimension Line Style - Custom Thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom,
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension));
        }

        /// <summary>
        /// Nests three layers: the factory call innermost, WithDetailingOption in the middle, and
        /// SinceVersion outermost with 2014. SinceVersion therefore receives what
        /// WithDetailingOption returned.
        /// </summary>
        private static void AddLinearDimensionsExtensionLineStyleDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                "linear_dimensions_extension_line_style_extension_line_style",
                LinearDimensionsGroup,
                "Extension Line Style - Extension Line Style.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyle,
                SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension), 2014));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                "linear_dimensions_extension_line_style_extension_line_thickness",
                LinearDimensionsGroup,
                "Extension Line Style - Extension Line Thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyleThickness,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension), 2014));
            // The custom thickness Length gets the same two wrappers and the same 2014 value as
            // the two choices before it.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length(
                "linear_dimensions_extension_line_style_custom_thickness",
                LinearDimensionsGroup,
                "Extension Line Style - Custom Thickness.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDimensionsExtensionLineStyleThicknessCustom,
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension), 2014));
        }

        /// <summary>
        /// Adds a single toggle with the same double wrapping and 2014 value as the extension line
        /// style entries.
        /// </summary>
        private static void AddLinearDimensionsExtensionLineStyleDefinitions2(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Toggle(
                "linear_dimensions_extension_line_style_same_as_leader_dimension_line_style",
                LinearDimensionsGroup,
                "Extension Line Style - Same as leader/dimension line style.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDimensionsExtensionLineStyleSameAsLeader,
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension), 2014));
        }

        /// <summary>
        /// Adds two choices with different option sets. Horizontal uses
        /// GetTextJustificationOptions, and vertical uses GetTextAlignmentVerticalOptions.
        /// </summary>
        private static void AddLinearDimensionsTextDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                "linear_dimensions_text_horizontal",
                LinearDimensionsGroup,
                "Text - Horizontal.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                "linear_dimensions_text_vertical",
                LinearDimensionsGroup,
                "Text - Vertical.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions(),
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension));
        }

        /// <summary>
        /// Adds three entries. Only the middle one is also wrapped by SinceVersion, so the first
        /// and third carry the detailing option with no SinceVersion wrapper.
        /// </summary>
        private static void AddLinearDimensionsDualDimensionsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Toggle(
                "linear_dimensions_dual_dimensions_show_units_for_dual_display",
                LinearDimensionsGroup,
                "Dual dimensions - Show units for dual display.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingShowDualDimensionUnits,
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension));
            // The description uses escaped quotation marks, so the stored text contains the phrase
            // Solid Leader, Aligned Text inside literal quotes.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Toggle(
                "linear_dimensions_dual_dimensions_split_when_text_position_is_solid_leader_aligned_text",
                LinearDimensionsGroup,
                "Dual dimensions - Split when text position is \"Solid Leader, Aligned Text\".",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingSplitDualDimensions,
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension), 2014));
            // The dimension position choice draws on GetDetailingDualDimPositionOptions. This
            // method is its only use in the file.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                "linear_dimensions_dual_dimensions_dimension_position",
                LinearDimensionsGroup,
                "Dual dimensions - Dimension position.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDualDimPosition,
                SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(),
                SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingLinearDimension));
        }
    }
}
