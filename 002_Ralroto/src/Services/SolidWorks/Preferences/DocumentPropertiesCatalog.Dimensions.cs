/*
 * Builds the document-property catalog entries for hole callouts, general dimensions and angle
 * dimensions by appending SolidWorksPreferenceDefinition objects to a caller-supplied list. Each
 * entry comes from a SolidWorksPreferenceFactory method (Integer, Choice, Toggle, Text, Length or
 * Angle) that ties a string key, a group, a display label and a SolidWorks user-preference enum to
 * the document kinds it covers. An entry may also be wrapped by WithDetailingOption, which
 * attaches a swUserPreferenceOption_e value scoping it to one dimension type, and by SinceVersion,
 * which attaches a release year. AddDimensionsDefinitions and the page methods it calls run the
 * per-section helpers in a fixed sequence, so the order of calls sets the order of entries in the
 * list. Nothing is stored between calls; the list argument is the only state the methods share.
 */
using SolidWorks.Interop.swconst;
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Adds the two dual-precision entries for hole callouts. Unit precision is a plain
        /// integer, while tolerance precision is a choice limited to the values from
        /// GetDimensionPrecisionSettingsOptions.
        /// </summary>
        private static void AddHoleCalloutsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The same swDetailingAltLinearDimPrecision enum is also used in
            // AddDimensionsDualPrecisionDefinitions. The two entries have different keys and
            // differ in their detailing option: swDetailingHoleDimension here,
            // swDetailingDimension there. That option is what keeps them aimed at separate
            // settings.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Integer("hole_callouts_dual_precision_unit_precision", HoleCalloutsGroup, "Dual precision - Unit Precision.", swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision, SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingHoleDimension));

            // Shares its option set with the general dimensions tolerance-precision entry, so both
            // offer the same list of choices.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("hole_callouts_dual_precision_tolerance_precision", HoleCalloutsGroup, "Dual precision - Tolerance Precision.", swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision, SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingHoleDimension));
        }

        /// <summary>
        /// Reuses a radial-dimension toggle enum. The swDetailingHoleDimension option is what
        /// applies it to hole callouts instead of radial dimensions.
        /// </summary>
        private static void AddHoleCalloutsDisplaySecondOutsideArrowDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Toggle("hole_callouts_display_second_outside_arrow", HoleCalloutsGroup, "Display second outside arrow.", swUserPreferenceToggle_e.swDetailingRadialDimsDisplay2ndOutsideArrow, SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingHoleDimension));
        }

        /// <summary>
        /// SinceVersion is applied outside WithDetailingOption, so the version gate covers the
        /// entry that already carries its hole-dimension scope. The minimum year comes from the
        /// shared SheetMetalBendNotesFontReleaseYear constant, not a literal.
        /// </summary>
        private static void AddHoleCalloutsDisplayWithSolidLeaderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle("hole_callouts_display_with_solid_leader", HoleCalloutsGroup, "Display with solid leader.", swUserPreferenceToggle_e.swDetailingRadialDimsDisplayWithSolidLeader, SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingHoleDimension),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Gated at 2017, which is a literal year rather than the shared constant. Its key has no
        /// hole_callouts_ prefix, unlike the other entries in this group.
        /// </summary>
        private static void AddHoleCalloutsDisplayNearSideMessagesForAdvancedHoleCallDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle("display_near_side_messages_for_advanced_hole_callouts", HoleCalloutsGroup, "Display near side messages for Advanced Hole callouts.", swUserPreferenceToggle_e.swDetailingRadialDimsDisplayNearSideMessages, SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingHoleDimension),
                2017));
        }

        /// <summary>
        /// The only Text entry in the file. It maps to a string preference, swDetailingLayer,
        /// scoped to hole dimensions.
        /// </summary>
        private static void AddHoleCalloutsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text("hole_callouts_layer", HoleCalloutsGroup, "Layer.", swUserPreferenceStringValue_e.swDetailingLayer, SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingHoleDimension));
        }

        /// <summary>
        /// A choice over GetDisplayDimensionLeaderTextOptions, stored through the integer
        /// preference swDetailingDimensionTextAndLeaderStyle and scoped to hole dimensions.
        /// </summary>
        private static void AddHoleCalloutsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("hole_callouts_text_position", HoleCalloutsGroup, "Text position.", swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle, SolidWorksPreferenceOptionSets.GetDisplayDimensionLeaderTextOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingHoleDimension));
        }

        /// <summary>
        /// Entry point for the dimensions section. It fills the list page by page: general
        /// dimensions, angle, angular running, then arc length. Each page's entries follow those of
        /// the pages before it.
        /// </summary>
        private static void AddDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimensionsPageDefinitions(definitions);
            AddAngleDimensionsPageDefinitions(definitions);
            AddAngularRunningDimensionsPageDefinitions(definitions);
            AddArcLengthDimensionsPageDefinitions(definitions);
        }

        /// <summary>
        /// Runs the general Dimensions page helpers in the order listed. Every entry they add goes
        /// into DimensionsGroup, and any detailing scope they use is swDetailingDimension.
        /// </summary>
        private static void AddDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimensionsDualDimensionsDefinitions(definitions);
            AddDimensionsPrimaryPrecisionDefinitions(definitions);
            AddDimensionsDualPrecisionDefinitions(definitions);
            AddDimensionsFractionalDisplayDefinitions(definitions);
            AddDimensionsBentLeadersDefinitions(definitions);
            AddDimensionsZeroesDefinitions(definitions);
            AddDimensionsAddParenthesesByDefaultDefinitions(definitions);
            AddDimensionsCenterBetweenExtensionLinesDefinitions(definitions);
            AddDimensionsIncludePrefixInsideBasicToleranceBoxDefinitions(definitions);
            AddDimensionsDisplayDualBasicDimensionInOneBoxDefinitions(definitions);
            AddDimensionsShowDimensionsAsBrokenInBreakViewsDefinitions(definitions);
            AddDimensionsHighlightOverriddenDimensionsInADifferentCDefinitions(definitions);
            AddDimensionsApplyUpdatedRulesDefinitions(definitions);
            AddDimensionsRadialDiameterLeaderSnapAngleDefinitions(definitions);
            AddDimensionsArrowsDefinitions(definitions);
            AddDimensionsBreakDimensionExtensionLeaderLinesDefinitions(definitions);
        }

        /// <summary>
        /// The first entry is gated by SheetMetalBendNotesFontReleaseYear. The second has no
        /// version gate, so it is included whatever release year is checked later.
        /// </summary>
        private static void AddDimensionsDualDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle("dimensions_dual_dimensions_show_units_for_dual_display", DimensionsGroup, "Dual dimensions - Show units for dual display.", swUserPreferenceToggle_e.swDetailingShowUnitsForDualDisplay, SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingDimension),
                SheetMetalBendNotesFontReleaseYear));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("dimensions_dual_dimensions_dimension_position", DimensionsGroup, "Dual dimensions - Dimension Position.", swUserPreferenceIntegerValue_e.swDetailingDualDimPosition, SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingDimension));
        }

        /// <summary>
        /// The one primary-precision entry here is a link-with-model toggle. No separate primary
        /// unit or tolerance precision entry is added by this helper.
        /// </summary>
        private static void AddDimensionsPrimaryPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle("primary_precision_link_precisions_with_model", DimensionsGroup, "Primary precision - Link precisions with model.", swUserPreferenceToggle_e.swDetailingLinearDimPrecisionLinkWithModel, SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingDimension),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Mirrors the hole-callout dual-precision pair using swDetailingDimension scope. It then
        /// adds a link-with-model toggle gated by SheetMetalBendNotesFontReleaseYear, which is the
        /// only one of the three entries with a version gate.
        /// </summary>
        private static void AddDimensionsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Integer("dimensions_dual_precision_unit_precision", DimensionsGroup, "Dual precision - Unit Precision.", swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision, SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("dimensions_dual_precision_tolerance_precision", DimensionsGroup, "Dual precision - Tolerance Precision.", swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision, SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingDimension));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle("dual_precision_link_precisions_with_model", DimensionsGroup, "Dual precision - Link precisions with model.", swUserPreferenceToggle_e.swDetailingAltLinearDimPrecisionLinkWithModel, SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingDimension),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// None of these four entries is wrapped in WithDetailingOption, so no dimension-type
        /// option is attached to them. Style and stack size are choices, and the two prime-mark and
        /// leading-zero settings are toggles.
        /// </summary>
        private static void AddDimensionsFractionalDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("fractional_display_style", DimensionsGroup, "Fractional display - Style.", swUserPreferenceIntegerValue_e.swDetailingDimFractionStyle, SolidWorksPreferenceOptionSets.GetDetailingDimFractionStyleOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("fractional_display_stack_size", DimensionsGroup, "Fractional display - Stack size.", swUserPreferenceIntegerValue_e.swDetailingDimFractionScaleIndex, SolidWorksPreferenceOptionSets.GetDetailingDimFractionScaleIndexOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("fractional_display_show_double_prime_mark", DimensionsGroup, "Fractional display - Show double prime mark('').", swUserPreferenceToggle_e.swDoublePrimeMark, SolidWorksDocumentKinds.All));
            // The label ends in an escaped double quote, so the text shown reads as an inch mark
            // after 1.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("fractional_display_include_leading_zero_for_values_less_than_1", DimensionsGroup, "Fractional display - Include leading zero for values less than 1\".", swUserPreferenceToggle_e.swDetailingDimsShowLeadingZeros, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Uses the Length factory for a double preference, unlike the Angle factory used for the
        /// snap angle further down.
        /// </summary>
        private static void AddDimensionsBentLeadersDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length("dimensions_bent_leaders_leader_length", DimensionsGroup, "Bent leaders - Leader length.", swUserPreferenceDoubleValue_e.swDetailingDimBentLeaderLength, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Both trailing-zero entries use GetTrailingZeroModes as their option set and are gated at
        /// 2018. They write to different integer preferences, one for tolerances and one for
        /// properties.
        /// </summary>
        private static void AddDimensionsZeroesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice("dimensions_zeroes_trailing_zeroes_tolerances", DimensionsGroup, "Zeroes - Trailing zeroes - Tolerances.", swUserPreferenceIntegerValue_e.swDetailingTrailingZeroTolerance, SolidWorksPreferenceOptionSets.GetTrailingZeroModes(), SolidWorksDocumentKinds.All),
                2018));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice("zeroes_trailing_zeroes_properties", DimensionsGroup, "Zeroes - Trailing zeroes - Properties.", swUserPreferenceIntegerValue_e.swDetailingTrailingZeroProperties, SolidWorksPreferenceOptionSets.GetTrailingZeroModes(), SolidWorksDocumentKinds.All),
                2018));
        }

        /// <summary>
        /// This toggle and the three toggles in the next helpers are added without a detailing
        /// option or a version gate, so their definitions carry only key, group, label, enum and
        /// document kinds.
        /// </summary>
        private static void AddDimensionsAddParenthesesByDefaultDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("add_parentheses_by_default", DimensionsGroup, "Add parentheses by default.", swUserPreferenceToggle_e.swDetailingDimsShowParenthesisByDefault, SolidWorksDocumentKinds.All));
        }

        private static void AddDimensionsCenterBetweenExtensionLinesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("center_between_extension_lines", DimensionsGroup, "Center between extension lines.", swUserPreferenceToggle_e.swDetailingDimsCenterText, SolidWorksDocumentKinds.All));
        }

        private static void AddDimensionsIncludePrefixInsideBasicToleranceBoxDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("include_prefix_inside_basic_tolerance_box", DimensionsGroup, "Include prefix inside basic tolerance box.", swUserPreferenceToggle_e.swDetailingDimsPrefixInsideBasicTolBox, SolidWorksDocumentKinds.All));
        }

        private static void AddDimensionsDisplayDualBasicDimensionInOneBoxDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Gated by SheetMetalBendNotesFontReleaseYear but not scoped to a dimension type.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle("display_dual_basic_dimension_in_one_box", DimensionsGroup, "Display dual basic dimension in one box.", swUserPreferenceToggle_e.swDetailingDisplayDualBasicDimensionInOneBox, SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        private static void AddDimensionsShowDimensionsAsBrokenInBreakViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("show_dimensions_as_broken_in_break_views", DimensionsGroup, "Show dimensions as broken in break views.", swUserPreferenceToggle_e.swDetailingDimsShowBroken, SolidWorksDocumentKinds.All));
        }

        private static void AddDimensionsHighlightOverriddenDimensionsInADifferentCDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Gated at 2024, the latest year used in this file. Its enum name is not prefixed with
            // swDetailing, unlike its neighbours.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle("highlight_overridden_dimensions_in_a_different_color", DimensionsGroup, "Highlight overridden dimensions in a different color.", swUserPreferenceToggle_e.swDimOverriddenHighlight, SolidWorksDocumentKinds.All),
                2024));
        }

        private static void AddDimensionsApplyUpdatedRulesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Another toggle gated by the shared SheetMetalBendNotesFontReleaseYear constant, with
            // no detailing option.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle("apply_updated_rules", DimensionsGroup, "Apply updated rules.", swUserPreferenceToggle_e.swDetailingDimsApplyUpdatedRules, SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        private static void AddDimensionsRadialDiameterLeaderSnapAngleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The only Angle entry in the file. It wraps the double preference
            // swDetailingDimRadialSnapAngle.
            definitions.Add(SolidWorksPreferenceFactory.Angle("radial_diameter_leader_snap_angle", DimensionsGroup, "Radial/Diameter leader snap angle.", swUserPreferenceDoubleValue_e.swDetailingDimRadialSnapAngle, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds three arrow entries in a fixed order: the scale toggle, then the style choice from
        /// GetArrowStyleOptions, then the position choice from GetDimensionArrowsSideOptions.
        /// </summary>
        private static void AddDimensionsArrowsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("arrows_scale_with_dimension_height", DimensionsGroup, "Arrows - Scale with dimension height.", swUserPreferenceToggle_e.swDetailingScaleWithDimHeight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("arrows_style", DimensionsGroup, "Arrows - Style.", swUserPreferenceIntegerValue_e.swDetailingArrowStyleForDimensions, SolidWorksPreferenceOptionSets.GetArrowStyleOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("arrows_position", DimensionsGroup, "Arrows - Position.", swUserPreferenceIntegerValue_e.swDetailingDimensionArrowPosition, SolidWorksPreferenceOptionSets.GetDimensionArrowsSideOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Pairs a Length gap value with a toggle that limits breaks to the area around arrows.
        /// Neither entry has a version gate or detailing option.
        /// </summary>
        private static void AddDimensionsBreakDimensionExtensionLeaderLinesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length("break_dimension_extension_leader_lines_gap", DimensionsGroup, "Break dimension extension/leader lines - Gap.", swUserPreferenceDoubleValue_e.swDetailingDimBreakGap, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("break_dimension_extension_leader_lines_break_only_around_dimension_arrows", DimensionsGroup, "Break dimension extension/leader lines - Break only around dimension arrows.", swUserPreferenceToggle_e.swDetailingDimBreakAroundArrow, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Runs the Angle Dimensions page helpers in sequence. The extension-line style helper
        /// comes just before the same-as-leader toggle helper, so those entries sit next to each
        /// other in the list.
        /// </summary>
        private static void AddAngleDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAngleDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddAngleDimensionsExtensionLineStyleDefinitions(definitions);
            AddAngleDimensionsExtensionLineStyleDefinitions2(definitions);
            AddAngleDimensionsTextDefinitions(definitions);
            AddAngleDimensionsZeroesDefinitions(definitions);
            AddAngleDimensionsLayerDefinitions(definitions);
            AddAngleDimensionsTextPositionDefinitions(definitions);
            AddAngleDimensionsLeaderDisplayDefinitions(definitions);
        }

        /// <summary>
        /// Each leader entry is scoped to swDetailingAngleDimension, so these line-font preferences
        /// apply to angle dimensions only. Style and thickness are choices from the shared line
        /// style and line weight option sets.
        /// </summary>
        private static void AddAngleDimensionsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("angle_dimensions_leader_dimension_line_style_leader_style", AngleDimensionsGroup, "Leader/Dimension Line Style - Leader Style.", swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingAngleDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("angle_dimensions_leader_dimension_line_style_leader_thickness", AngleDimensionsGroup, "Leader/Dimension Line Style - Leader Thickness.", swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingAngleDimension));

            // Custom thickness is a separate Length entry next to the thickness choice. Both are
            // added regardless of which thickness choice is selected.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Length("angle_dimensions_leader_dimension_line_style_custom_thickness", AngleDimensionsGroup, "Leader/Dimension Line Style - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom, SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingAngleDimension));
        }

        /// <summary>
        /// Every extension-line entry is wrapped on its own with SinceVersion at 2014. The gate is
        /// attached to each definition rather than to the whole helper.
        /// </summary>
        private static void AddAngleDimensionsExtensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice("angle_dimensions_extension_line_style_extension_line_style", AngleDimensionsGroup, "Extension Line Style - Extension Line Style.", swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingAngleDimension),
                2014));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice("angle_dimensions_extension_line_style_extension_line_thickness", AngleDimensionsGroup, "Extension Line Style - Extension Line Thickness.", swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyleThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingAngleDimension),
                2014));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length("angle_dimensions_extension_line_style_custom_thickness", AngleDimensionsGroup, "Extension Line Style - Custom thickness.", swUserPreferenceDoubleValue_e.swDimensionsExtensionLineStyleThicknessCustom, SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingAngleDimension),
                2014));
        }

        /// <summary>
        /// Adds the same-as-leader toggle for extension lines with the same 2014 gate and
        /// angle-dimension scope as the entries before it.
        /// </summary>
        private static void AddAngleDimensionsExtensionLineStyleDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle("angle_dimensions_extension_line_style_same_as_leader_dimension_line_style", AngleDimensionsGroup, "Extension Line Style - Same as leader/dimension line style.", swUserPreferenceToggle_e.swDimensionsExtensionLineStyleSameAsLeader, SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingAngleDimension),
                2014));
        }

        /// <summary>
        /// Horizontal alignment uses GetTextJustificationOptions while vertical alignment uses
        /// GetTextAlignmentVerticalOptions. Both are scoped to angle dimensions and have no version
        /// gate.
        /// </summary>
        private static void AddAngleDimensionsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("angle_dimensions_text_horizontal", AngleDimensionsGroup, "Text - Horizontal.", swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal, SolidWorksPreferenceOptionSets.GetTextJustificationOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingAngleDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice("angle_dimensions_text_vertical", AngleDimensionsGroup, "Text - Vertical.", swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical, SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions(), SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingAngleDimension));
        }
    }
}
