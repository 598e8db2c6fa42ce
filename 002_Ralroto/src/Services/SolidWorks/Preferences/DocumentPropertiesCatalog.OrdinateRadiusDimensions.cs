/*
 * Builds the ordinate and radius dimension entries of the document-properties catalog, plus
 * several linear dimension entries, by appending SolidWorksPreferenceDefinition objects to a list
 * the caller passes in. Each entry comes from a SolidWorksPreferenceFactory method chosen by value
 * kind (Integer, Choice, Toggle, Length or Text). Most entries are then wrapped by
 * WithDetailingOption to bind them to one dimension type, and some are wrapped again by
 * SinceVersion to tag them with a release year. The two page methods call their section methods in
 * a fixed order, so the list grows in that order. Every method here only appends to the list and
 * never reads or clears it, so calling one twice adds its entries twice.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends the two dual-precision entries for linear dimensions. Unit precision is built
        /// with Integer and carries no option set. Tolerance precision is built with Choice and is
        /// limited to GetDimensionPrecisionSettingsOptions. Both target the alternate-unit integer
        /// preferences and carry the linear detailing option.
        /// </summary>
        private static void AddLinearDimensionsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // swDetailingAltLinearDimPrecision is also registered for ordinate and radius
            // dimensions further down. Apart from key and group, the detailing option is the only
            // argument that differs among those three entries, so removing this wrapper would
            // leave them differing by key and group alone.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Integer(
                    "linear_dimensions_dual_precision_unit_precision",
                    LinearDimensionsGroup,
                    "Dual precision - Unit Precision.",
                    swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingLinearDimension));
            // Uses Choice rather than Integer, so unlike the unit-precision entry above it carries
            // the option set returned by GetDimensionPrecisionSettingsOptions.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "linear_dimensions_dual_precision_tolerance_precision",
                    LinearDimensionsGroup,
                    "Dual precision - Tolerance Precision.",
                    swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision,
                    SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingLinearDimension));
        }
        /// <summary>
        /// Appends the two foreshortened-dimension entries for linear dimensions. Both are tagged
        /// with release year 2016 through SinceVersion, on top of the linear detailing option.
        /// </summary>
        private static void AddLinearDimensionsForeshortenedDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Wrapping runs from the inside out. Toggle builds the definition, WithDetailingOption
            // binds it to swDetailingLinearDimension, and SinceVersion takes that bound definition
            // plus 2016 and returns the value that is added.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "linear_dimensions_foreshortened_automatic",
                        LinearDimensionsGroup,
                        "Foreshortened - Automatic.",
                        swUserPreferenceToggle_e.swDetailingLinearForeshortenedAutomatic,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingLinearDimension),
                2016));
            // Unlike the automatic toggle above, this key has no linear_dimensions_ prefix, though
            // the group still comes from LinearDimensionsGroup. The allowed values come from
            // GetDetailingLinearForeshortenedOptions.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "foreshortened_double_arrow_zigzag_line_or_single_arrow",
                        LinearDimensionsGroup,
                        "Foreshortened - Double Arrow, Zigzag, Line, or Single Arrow.",
                        swUserPreferenceIntegerValue_e.swDetailingLinearForeshortened,
                        SolidWorksPreferenceOptionSets.GetDetailingLinearForeshortenedOptions(),
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingLinearDimension),
                2016));
        }
        /// <summary>
        /// Appends the layer entry for linear dimensions, a string preference built with Text. It
        /// targets swDetailingLayer, which the ordinate and radius layer entries also target. They
        /// differ only by key, group and detailing option.
        /// </summary>
        private static void AddLinearDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "linear_dimensions_layer",
                    LinearDimensionsGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingLinearDimension));
        }
        /// <summary>
        /// Appends the linear text-position choice. Its options come from
        /// GetDisplayDimensionLeaderTextOptions and it targets
        /// swDetailingDimensionTextAndLeaderStyle. It has no version tag.
        /// </summary>
        private static void AddLinearDimensionsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "linear_dimensions_text_position",
                    LinearDimensionsGroup,
                    "Text position.",
                    swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle,
                    SolidWorksPreferenceOptionSets.GetDisplayDimensionLeaderTextOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingLinearDimension));
        }
        /// <summary>
        /// Appends the first three chain-dimension toggles for linear dimensions. Two are tagged
        /// 2020: adding the overall dimension, and its last-reference sub-option. One is tagged
        /// 2024: offsetting text when space is limited.
        /// </summary>
        private static void AddLinearDimensionsChainDimensionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "chain_dimension_add_overall_dimension_to_chain_dimensions",
                        LinearDimensionsGroup,
                        "Chain Dimension - Add overall dimension to chain dimensions.",
                        swUserPreferenceToggle_e.swDetailingChainDimensionAddOverallDimensions,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingLinearDimension),
                2020));
            // The key is the previous key with _add_last_reference_dimension appended, matching
            // the nested label. It maps to a different swUserPreferenceToggle_e value than the
            // entry above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "chain_dimension_add_overall_dimension_to_chain_dimensions_add_last_reference_dimension",
                        LinearDimensionsGroup,
                        "Chain Dimension - Add overall dimension to chain dimensions - Add last reference dimension.",
                        swUserPreferenceToggle_e.swDetailingChainDimensionAddLastReferenceDimension,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingLinearDimension),
                2020));
            // This entry and the two in AddLinearDimensionsChainDimensionDefinitions2 share the
            // 2024 tag and the Collinearity Options label prefix.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "chain_dimension_collinearity_options_offset_text_automatically_when_space_is_limited",
                        LinearDimensionsGroup,
                        "Chain Dimension - Collinearity Options - Offset text automatically when space is limited.",
                        swUserPreferenceToggle_e.swCollinearChainDimensionOffsetText,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingLinearDimension),
                2024));
        }
        /// <summary>
        /// Appends the remaining two collinearity entries, both tagged 2024. One is a toggle for
        /// substituting the arrowhead termination; the other is a choice of termination style.
        /// Calling only the earlier chain-dimension method leaves these two out.
        /// </summary>
        private static void AddLinearDimensionsChainDimensionDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The label ends with a colon. The choice added next, with options from
            // GetCollinearChainDimArrowHeadStyleOptions, holds the termination style that the
            // label leads into.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "chain_dimension_collinearity_options_when_arrowhead_overlaps_substitute_arrowhead",
                        LinearDimensionsGroup,
                        "Chain Dimension - Collinearity Options - When arrowhead overlaps substitute arrowhead termination automatically with:",
                        swUserPreferenceToggle_e.swCollinearChainDimensionArrowHeadTermination,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingLinearDimension),
                2024));
            // Targets the integer preference swCollinearChainDimensionArrowHeadTerminationStyle,
            // while the toggle above targets a toggle preference, so the on/off state and the
            // style are stored separately.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "chain_dimension_collinearity_options_points_or_oblique_strokes",
                        LinearDimensionsGroup,
                        "Chain Dimension - Collinearity Options - Points or Oblique Strokes.",
                        swUserPreferenceIntegerValue_e.swCollinearChainDimensionArrowHeadTerminationStyle,
                        SolidWorksPreferenceOptionSets.GetCollinearChainDimArrowHeadStyleOptions(),
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingLinearDimension),
                2024));
        }
        /// <summary>
        /// Assembles the ordinate-dimension page by calling its section methods in sequence. The
        /// order is leader style, the two extension-line methods, text, dual dimensions, dual
        /// precision, chain display, auto jog, size and layer. Moving a call moves that section's
        /// entries within the list. Dropping either extension-line call leaves out part of the four
        /// extension-line entries.
        /// </summary>
        private static void AddOrdinateDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddOrdinateDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddOrdinateDimensionsExtensionLineStyleDefinitions(definitions);
            AddOrdinateDimensionsExtensionLineStyleDefinitions2(definitions);
            AddOrdinateDimensionsTextDefinitions(definitions);
            AddOrdinateDimensionsDualDimensionsDefinitions(definitions);
            AddOrdinateDimensionsDualPrecisionDefinitions(definitions);
            // These two sections add bare toggles with neither a detailing option nor a version
            // tag, unlike the other sections this page adds.
            AddOrdinateDimensionsDisplayAsChainDimensionDefinitions(definitions);
            AddOrdinateDimensionsAutomaticallyJogOrdinatesDefinitions(definitions);
            AddOrdinateDimensionsSizeDefinitions(definitions);
            AddOrdinateDimensionsLayerDefinitions(definitions);
        }
        /// <summary>
        /// Appends leader style, leader thickness and custom thickness for ordinate dimensions,
        /// none with a version tag. Style and thickness are choices drawn from GetLineStylesOptions
        /// and GetLineWeightsOptions.
        /// </summary>
        private static void AddOrdinateDimensionsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "ordinate_dimensions_leader_dimension_line_style_leader_style",
                    OrdinateDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Style.",
                    swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "ordinate_dimensions_leader_dimension_line_style_leader_thickness",
                    OrdinateDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Thickness.",
                    swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                    SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
            // Length targets swUserPreferenceDoubleValue_e, so this is the only entry in the
            // method that holds a floating-point value instead of an integer.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Length(
                    "ordinate_dimensions_leader_dimension_line_style_custom_thickness",
                    OrdinateDimensionsGroup,
                    "Leader/Dimension Line Style - Custom Thickness.",
                    swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
        }
        /// <summary>
        /// Appends three extension-line style entries for ordinate dimensions, each tagged 2014.
        /// They reuse the line-style and line-weight option sets of the leader section but target
        /// the swDimensionsExtensionLineStyle preferences instead of swLineFontDimensions.
        /// </summary>
        private static void AddOrdinateDimensionsExtensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "ordinate_dimensions_extension_line_style_extension_line_style",
                        OrdinateDimensionsGroup,
                        "Extension Line Style - Extension Line Style.",
                        swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyle,
                        SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingOrdinateDimension),
                2014));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "ordinate_dimensions_extension_line_style_extension_line_thickness",
                        OrdinateDimensionsGroup,
                        "Extension Line Style - Extension Line Thickness.",
                        swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyleThickness,
                        SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingOrdinateDimension),
                2014));
            // The custom-thickness value here is a double, like the leader custom thickness, but
            // it is stored under its own swDimensionsExtensionLineStyleThicknessCustom preference.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "ordinate_dimensions_extension_line_style_custom_thickness",
                        OrdinateDimensionsGroup,
                        "Extension Line Style - Custom Thickness.",
                        swUserPreferenceDoubleValue_e.swDimensionsExtensionLineStyleThicknessCustom,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingOrdinateDimension),
                2014));
        }
        /// <summary>
        /// Appends the toggle that makes extension lines use the leader/dimension line style, also
        /// tagged 2014. Because it lives in its own method, AddOrdinateDimensionsPageDefinitions
        /// must call it to include this entry, and does so right after the three style entries.
        /// </summary>
        private static void AddOrdinateDimensionsExtensionLineStyleDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "ordinate_dimensions_extension_line_style_same_as_leader_dimension_line_style",
                        OrdinateDimensionsGroup,
                        "Extension Line Style - Same as leader/dimension line style.",
                        swUserPreferenceToggle_e.swDimensionsExtensionLineStyleSameAsLeader,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingOrdinateDimension),
                2014));
        }
        /// <summary>
        /// Appends horizontal and vertical text alignment for ordinate dimensions. Each axis has
        /// its own option set: GetTextJustificationOptions for horizontal and
        /// GetTextAlignmentVerticalOptions for vertical.
        /// </summary>
        private static void AddOrdinateDimensionsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "ordinate_dimensions_text_horizontal",
                    OrdinateDimensionsGroup,
                    "Text - Horizontal.",
                    swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                    SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "ordinate_dimensions_text_vertical",
                    OrdinateDimensionsGroup,
                    "Text - Vertical.",
                    swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                    SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
        }
        /// <summary>
        /// Appends the ordinate dual-dimension pair: a toggle for showing units and a position
        /// choice from GetDetailingDualDimPositionOptions. The radius page adds the same pair with
        /// a 2014 split toggle between them. Ordinate has no split entry.
        /// </summary>
        private static void AddOrdinateDimensionsDualDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Toggle(
                    "ordinate_dimensions_dual_dimensions_show_units_for_dual_display",
                    OrdinateDimensionsGroup,
                    "Dual dimensions - Show units for dual display.",
                    swUserPreferenceToggle_e.swDetailingShowDualDimensionUnits,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "ordinate_dimensions_dual_dimensions_dimension_position",
                    OrdinateDimensionsGroup,
                    "Dual dimensions - Dimension position.",
                    swUserPreferenceIntegerValue_e.swDetailingDualDimPosition,
                    SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
        }
        /// <summary>
        /// Mirrors AddLinearDimensionsDualPrecisionDefinitions with ordinate keys, group and
        /// detailing option. Because the three dual-precision methods are separate copies, a change
        /// to one is not picked up by the other two.
        /// </summary>
        private static void AddOrdinateDimensionsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Integer(
                    "ordinate_dimensions_dual_precision_unit_precision",
                    OrdinateDimensionsGroup,
                    "Dual precision - Unit Precision.",
                    swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "ordinate_dimensions_dual_precision_tolerance_precision",
                    OrdinateDimensionsGroup,
                    "Dual precision - Tolerance Precision.",
                    swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision,
                    SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
        }
        /// <summary>
        /// Appends a plain toggle. It has no WithDetailingOption and no SinceVersion, so it carries
        /// neither the ordinate detailing option nor a release year. Its key has no
        /// ordinate_dimensions_ prefix; only OrdinateDimensionsGroup ties it to this page.
        /// </summary>
        private static void AddOrdinateDimensionsDisplayAsChainDimensionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_as_chain_dimension",
                OrdinateDimensionsGroup,
                "Display as chain dimension.",
                swUserPreferenceToggle_e.swDetailingOrdinateDisplayAsChain,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// Built the same way as the chain-display toggle: no detailing option, no version tag and
        /// an unprefixed key. It targets swDetailingDimsAutoJogOrdinates.
        /// </summary>
        private static void AddOrdinateDimensionsAutomaticallyJogOrdinatesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "automatically_jog_ordinates",
                OrdinateDimensionsGroup,
                "Automatically jog ordinates.",
                swUserPreferenceToggle_e.swDetailingDimsAutoJogOrdinates,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// Appends the ordinate size as a Length entry. Trace: Length("size", ...) builds a
        /// double-valued definition on swDetailingOrdinateSize, WithDetailingOption binds it to
        /// swDetailingOrdinateDimension, and SinceVersion tags it 2017 before it is added. The key
        /// is just size.
        /// </summary>
        private static void AddOrdinateDimensionsSizeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "size",
                        OrdinateDimensionsGroup,
                        "Size.",
                        swUserPreferenceDoubleValue_e.swDetailingOrdinateSize,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingOrdinateDimension),
                2017));
        }
        /// <summary>
        /// Appends the ordinate layer string entry on swDetailingLayer. It is the last entry the
        /// ordinate page adds.
        /// </summary>
        private static void AddOrdinateDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "ordinate_dimensions_layer",
                    OrdinateDimensionsGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingOrdinateDimension));
        }
        /// <summary>
        /// Assembles the radius-dimension page. The order is leader style, text, dual dimensions,
        /// dual precision, arrow placement, solid leader, layer and then text position. It has no
        /// extension-line, chain, jog or size sections, so it adds fewer kinds of entries than the
        /// ordinate page.
        /// </summary>
        private static void AddRadiusDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddRadiusDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddRadiusDimensionsTextDefinitions(definitions);
            AddRadiusDimensionsDualDimensionsDefinitions(definitions);
            AddRadiusDimensionsDualPrecisionDefinitions(definitions);
            AddRadiusDimensionsArrowPlacementDefinitions(definitions);
            AddRadiusDimensionsDisplayWithSolidLeaderDefinitions(definitions);
            AddRadiusDimensionsLayerDefinitions(definitions);
            AddRadiusDimensionsTextPositionDefinitions(definitions);
        }
        /// <summary>
        /// Appends the radius leader style, thickness and custom thickness. These are the same
        /// factory calls, option sets and preference ids as the ordinate leader section, bound
        /// instead to swDetailingRadiusDimension.
        /// </summary>
        private static void AddRadiusDimensionsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "radius_dimensions_leader_dimension_line_style_leader_style",
                    RadiusDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Style.",
                    swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "radius_dimensions_leader_dimension_line_style_leader_thickness",
                    RadiusDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Thickness.",
                    swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                    SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Length(
                    "radius_dimensions_leader_dimension_line_style_custom_thickness",
                    RadiusDimensionsGroup,
                    "Leader/Dimension Line Style - Custom Thickness.",
                    swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
        }
        /// <summary>
        /// Appends horizontal and vertical text alignment for radius dimensions. The option sets
        /// match the ordinate text section, and the detailing option is radius.
        /// </summary>
        private static void AddRadiusDimensionsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "radius_dimensions_text_horizontal",
                    RadiusDimensionsGroup,
                    "Text - Horizontal.",
                    swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                    SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "radius_dimensions_text_vertical",
                    RadiusDimensionsGroup,
                    "Text - Vertical.",
                    swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                    SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
        }
        /// <summary>
        /// Appends three radius dual-dimension entries in this order: the show-units toggle, a
        /// 2014-tagged split toggle, and the position choice. The split toggle refers to the Solid
        /// Leader, Aligned Text position in its label.
        /// </summary>
        private static void AddRadiusDimensionsDualDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Toggle(
                    "radius_dimensions_dual_dimensions_show_units_for_dual_display",
                    RadiusDimensionsGroup,
                    "Dual dimensions - Show units for dual display.",
                    swUserPreferenceToggle_e.swDetailingShowDualDimensionUnits,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
            // This is the only entry in the method wrapped by SinceVersion. The escaped quotes in
            // the label keep the position name quoted inside the string.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "radius_dimensions_dual_dimensions_split_when_text_position_is_solid_leader_aligned_text",
                        RadiusDimensionsGroup,
                        "Dual dimensions - Split when text position is \"Solid Leader, Aligned Text\".",
                        swUserPreferenceToggle_e.swDetailingSplitWhenTextIsSolidLeaderAligned,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingRadiusDimension),
                2014));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "radius_dimensions_dual_dimensions_dimension_position",
                    RadiusDimensionsGroup,
                    "Dual dimensions - Dimension position.",
                    swUserPreferenceIntegerValue_e.swDetailingDualDimPosition,
                    SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
        }
        /// <summary>
        /// Third copy of the dual-precision pair, now with radius keys, group and
        /// swDetailingRadiusDimension. Unit precision stays a free Integer and tolerance precision
        /// a Choice.
        /// </summary>
        private static void AddRadiusDimensionsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Integer(
                    "radius_dimensions_dual_precision_unit_precision",
                    RadiusDimensionsGroup,
                    "Dual precision - Unit Precision.",
                    swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "radius_dimensions_dual_precision_tolerance_precision",
                    RadiusDimensionsGroup,
                    "Dual precision - Tolerance Precision.",
                    swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision,
                    SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
        }
        /// <summary>
        /// Appends the radius arrow-placement choice from GetArrowPlacementOptions. Its version tag
        /// is the SheetMetalBendNotesFontReleaseYear constant rather than a literal year. The key
        /// arrow_placement has no radius prefix.
        /// </summary>
        private static void AddRadiusDimensionsArrowPlacementDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "arrow_placement",
                        RadiusDimensionsGroup,
                        "Arrow placement.",
                        swUserPreferenceIntegerValue_e.swDetailingRadialDimsArrowPlacement,
                        SolidWorksPreferenceOptionSets.GetArrowPlacementOptions(),
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingRadiusDimension),
                SheetMetalBendNotesFontReleaseYear));
        }
        /// <summary>
        /// Appends the solid-leader toggle, tagged with the same SheetMetalBendNotesFontReleaseYear
        /// constant as arrow placement. Changing that constant moves both radius entries' tags
        /// together.
        /// </summary>
        private static void AddRadiusDimensionsDisplayWithSolidLeaderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "radius_dimensions_display_with_solid_leader",
                        RadiusDimensionsGroup,
                        "Display with solid leader.",
                        swUserPreferenceToggle_e.swDetailingRadialDimsDisplayWithSolidLeader,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingRadiusDimension),
                SheetMetalBendNotesFontReleaseYear));
        }
        /// <summary>
        /// Appends the radius layer string entry on swDetailingLayer. This is the fourth entry in
        /// this file built on that preference id, after the linear and ordinate layer entries.
        /// </summary>
        private static void AddRadiusDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "radius_dimensions_layer",
                    RadiusDimensionsGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRadiusDimension));
        }
    }
}
