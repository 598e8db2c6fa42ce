/*
 * Builds the preference definitions for the dimension-type pages of the document properties
 * catalog by appending entries to a list that the caller passes in. AddDimensionTypesDefinitions
 * runs three page builders: chamfer dimensions, then diameter dimensions, then hole callouts. Each
 * page builder calls its section helpers in a fixed order, and every helper only calls Add, so the
 * list order follows that call sequence exactly. Each entry comes from the
 * SolidWorksPreferenceFactory method that matches the value kind: Choice, Toggle, Integer, Length
 * or Text. Most entries are passed through WithDetailingOption to tie them to one dimension type,
 * and some are then wrapped in SinceVersion with a year. The passed list is the only state these
 * methods change, and nothing here removes entries or checks keys for duplicates.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences {
    internal static partial class DocumentPropertiesCatalog {
        /// <summary>
        /// Appends one Choice entry for the radius dimension text position, with options from
        /// GetDisplayDimensionLeaderTextOptions. It uses the same integer preference,
        /// swDetailingDimensionTextAndLeaderStyle, as the chamfer and diameter text-position
        /// entries. Only the detailing option given to WithDetailingOption
        /// (swDetailingRadiusDimension) and the key tell these entries apart.
        /// </summary>
        private static void AddRadiusDimensionsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            // The call nesting sets the build order. Choice first fixes the key, group, label,
            // preference id, option set and document kinds. WithDetailingOption then receives that
            // finished definition together with the option value.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "radius_dimensions_text_position",
                    RadiusDimensionsGroup,
                    "Text position.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle,
                    SolidWorksPreferenceOptionSets.GetDisplayDimensionLeaderTextOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingRadiusDimension));
        }

        /// <summary>
        /// Entry point for the dimension-type pages. The result is chamfer entries, then diameter
        /// entries, then hole-callout entries, in that order. Moving one of these calls moves that
        /// whole page's block within the list, because the helpers only append.
        /// </summary>
        private static void AddDimensionTypesDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            AddChamferDimensionsPageDefinitions(definitions);
            AddDiameterDimensionsPageDefinitions(definitions);
            AddHoleCalloutsPageDefinitions(definitions);
        }

        /// <summary>
        /// Chamfer page, built from seven section helpers. The list order runs leader/dimension
        /// line style, text alignment, dual dimensions, dual precision, layer, text position, and
        /// chamfer text format. Every entry uses ChamferDimensionsGroup. All except the "X" format
        /// entry are scoped with swDetailingChamferDimension.
        /// </summary>
        private static void AddChamferDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            AddChamferDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddChamferDimensionsTextDefinitions(definitions);
            AddChamferDimensionsDualDimensionsDefinitions(definitions);
            AddChamferDimensionsDualPrecisionDefinitions(definitions);
            AddChamferDimensionsLayerDefinitions(definitions);
            AddChamferDimensionsTextPositionDefinitions(definitions);
            AddChamferDimensionsChamferTextFormatDefinitions(definitions);
        }

        /// <summary>
        /// Adds three leader/dimension line entries. The first two are Choice entries: the style
        /// picks from GetLineStylesOptions and the thickness from GetLineWeightsOptions. The third
        /// is a custom thickness stored as a double.
        /// </summary>
        private static void AddChamferDimensionsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimensions_leader_dimension_line_style_leader_style",
                    ChamferDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Style.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));

            // The thickness uses the integer preference swLineFontDimensionsThickness. The custom
            // value below is a separate double preference, so the two are read and written
            // independently.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimensions_leader_dimension_line_style_leader_thickness",
                    ChamferDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Thickness.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                    SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));

            // The custom thickness is a swUserPreferenceDoubleValue_e preference, so it goes
            // through Length instead of Choice and takes no option set.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Length(
                    "chamfer_dimensions_leader_dimension_line_style_custom_thickness",
                    ChamferDimensionsGroup,
                    "Leader/Dimension Line Style - Custom Thickness.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));
        }

        /// <summary>
        /// Adds two text alignment choices. The horizontal one draws on GetTextJustificationOptions
        /// and the vertical one on GetTextAlignmentVerticalOptions, each backed by its own integer
        /// preference.
        /// </summary>
        private static void AddChamferDimensionsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimensions_text_horizontal",
                    ChamferDimensionsGroup,
                    "Text - Horizontal.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                    SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimensions_text_vertical",
                    ChamferDimensionsGroup,
                    "Text - Vertical.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                    SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));
        }

        /// <summary>
        /// Adds three dual-dimension entries in this order: the show-units toggle, the split
        /// toggle, and the dimension-position choice. Only the split toggle carries a version
        /// wrapper.
        /// </summary>
        private static void AddChamferDimensionsDualDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Toggle(
                    "chamfer_dimensions_dual_dimensions_show_units_for_dual_display",
                    ChamferDimensionsGroup,
                    "Dual dimensions - Show units for dual display.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingShowDualDimensionUnits,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));

            // The wrappers nest in this order: Toggle, then WithDetailingOption, then SinceVersion
            // with 2014. The year therefore applies to the definition after it is already scoped
            // to chamfer dimensions. The key is used as written, without the chamfer_dimensions_
            // prefix that the other keys on this page have, so any lookup must use this exact
            // string.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "dual_dimensions_split_when_text_position_is_horizontal_underlined_text_or_horizontal_text",
                        ChamferDimensionsGroup,
                        "Dual dimensions - Split when text position is \"Horizontal, Underlined Text\" or \"Horizontal Text, Along the model line extension\".",
                        global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingSplitDualDimensions,
                        SolidWorksDocumentKinds.All),
                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension),
                2014));

            // Dimension position reads swDetailingDualDimPosition, with choices from
            // GetDetailingDualDimPositionOptions.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimensions_dual_dimensions_dimension_position",
                    ChamferDimensionsGroup,
                    "Dual dimensions - Dimension position.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDualDimPosition,
                    SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));
        }

        /// <summary>
        /// Adds two dual-precision entries built with different factories. Unit precision uses
        /// Integer, with no option set. Tolerance precision uses Choice, with values offered from
        /// GetDimensionPrecisionSettingsOptions.
        /// </summary>
        private static void AddChamferDimensionsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            // Integer takes no option set, so the factory receives no list of allowed values for
            // swDetailingAltLinearDimPrecision.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Integer(
                    "chamfer_dimensions_dual_precision_unit_precision",
                    ChamferDimensionsGroup,
                    "Dual precision - Unit Precision.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimensions_dual_precision_tolerance_precision",
                    ChamferDimensionsGroup,
                    "Dual precision - Tolerance Precision.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision,
                    SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));
        }

        /// <summary>
        /// The layer is a string preference (swDetailingLayer), so it is built with Text and, like
        /// the other entries here, scoped by the chamfer detailing option.
        /// </summary>
        private static void AddChamferDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "chamfer_dimensions_layer",
                    ChamferDimensionsGroup,
                    "Layer.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));
        }

        /// <summary>
        /// Reads the same swDetailingDimensionTextAndLeaderStyle preference as the radius and
        /// diameter text positions. However, its choices come from
        /// GetDetailingChamferDimLeaderStyleOptions and not from the leader-text set those two use.
        /// Changing the option set here affects only chamfer dimensions.
        /// </summary>
        private static void AddChamferDimensionsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimensions_text_position",
                    ChamferDimensionsGroup,
                    "Text position.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle,
                    SolidWorksPreferenceOptionSets.GetDetailingChamferDimLeaderStyleOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingChamferDimension));
        }

        /// <summary>
        /// Unlike every other chamfer entry, this Choice is added directly, without
        /// WithDetailingOption. It therefore carries no swDetailingChamferDimension option. It
        /// reads swDetailingChamferDimXStyle with choices from GetDetailingChamferDimXstyleOptions.
        /// </summary>
        private static void AddChamferDimensionsChamferTextFormatDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "chamfer_text_format_x_format",
                ChamferDimensionsGroup,
                "Chamfer text format - \"X\" format.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingChamferDimXStyle,
                SolidWorksPreferenceOptionSets.GetDetailingChamferDimXstyleOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Diameter page, built from eleven section helpers that all use DiameterDimensionsGroup.
        /// Compared with the chamfer page, it adds extension line style, foreshortening, second
        /// outside arrow and solid leader sections. Its text position is the last section, and it
        /// has no chamfer text format.
        /// </summary>
        private static void AddDiameterDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            AddDiameterDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddDiameterDimensionsExtensionLineStyleDefinitions(definitions);
            AddDiameterDimensionsExtensionLineStyleDefinitions2(definitions);
            AddDiameterDimensionsTextDefinitions(definitions);
            AddDiameterDimensionsDualDimensionsDefinitions(definitions);
            AddDiameterDimensionsDualPrecisionDefinitions(definitions);
            AddDiameterDimensionsForeshortenedDefinitions(definitions);
            AddDiameterDimensionsDisplaySecondOutsideArrowDefinitions(definitions);
            AddDiameterDimensionsDisplayWithSolidLeaderDefinitions(definitions);
            AddDiameterDimensionsLayerDefinitions(definitions);
            AddDiameterDimensionsTextPositionDefinitions(definitions);
        }

        /// <summary>
        /// Mirrors the chamfer leader/dimension line entries: the same three preference ids and
        /// option sets, scoped with swDetailingDiameterDimension and keyed with the
        /// diameter_dimensions_ prefix.
        /// </summary>
        private static void AddDiameterDimensionsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "diameter_dimensions_leader_dimension_line_style_leader_style",
                    DiameterDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Style.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "diameter_dimensions_leader_dimension_line_style_leader_thickness",
                    DiameterDimensionsGroup,
                    "Leader/Dimension Line Style - Leader Thickness.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                    SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Length(
                    "diameter_dimensions_leader_dimension_line_style_custom_thickness",
                    DiameterDimensionsGroup,
                    "Leader/Dimension Line Style - Custom Thickness.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));
        }

        /// <summary>
        /// Adds three extension line entries: a style choice, a thickness choice, and a custom
        /// double thickness. Each is built as Choice or Length, scoped to diameter dimensions, and
        /// then wrapped in SinceVersion with 2014. They read the swDimensionsExtensionLine*
        /// preferences, not the swLineFontDimensions* preferences the leader entries use.
        /// </summary>
        private static void AddDiameterDimensionsExtensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "diameter_dimensions_extension_line_style_extension_line_style",
                        DiameterDimensionsGroup,
                        "Extension Line Style - Extension Line Style.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyle,
                        SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                        SolidWorksDocumentKinds.All),
                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension),
                2014));

            // The thickness choice reuses GetLineWeightsOptions, the same set as the leader
            // thickness, but is stored under swDimensionsExtensionLineStyleThickness.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "diameter_dimensions_extension_line_style_extension_line_thickness",
                        DiameterDimensionsGroup,
                        "Extension Line Style - Extension Line Thickness.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyleThickness,
                        SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                        SolidWorksDocumentKinds.All),
                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension),
                2014));

            // The custom extension thickness is a double preference, so it uses Length and takes
            // no option set. Its year wrapper matches the two entries above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "diameter_dimensions_extension_line_style_custom_thickness",
                        DiameterDimensionsGroup,
                        "Extension Line Style - Custom Thickness.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDimensionsExtensionLineStyleThicknessCustom,
                        SolidWorksDocumentKinds.All),
                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension),
                2014));
        }

        /// <summary>
        /// Holds only the "same as leader/dimension line style" toggle, also wrapped in
        /// SinceVersion with 2014. The diameter page calls it immediately after the method above,
        /// so this toggle follows the three extension line entries in the list.
        /// </summary>
        private static void AddDiameterDimensionsExtensionLineStyleDefinitions2(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "diameter_dimensions_extension_line_style_same_as_leader_dimension_line_style",
                        DiameterDimensionsGroup,
                        "Extension Line Style - Same as leader/dimension line style.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDimensionsExtensionLineStyleSameAsLeader,
                        SolidWorksDocumentKinds.All),
                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension),
                2014));
        }

        /// <summary>
        /// Adds the horizontal and vertical text alignment choices for diameter dimensions, using
        /// the same preference ids and option sets as the chamfer text entries.
        /// </summary>
        private static void AddDiameterDimensionsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "diameter_dimensions_text_horizontal",
                    DiameterDimensionsGroup,
                    "Text - Horizontal.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                    SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "diameter_dimensions_text_vertical",
                    DiameterDimensionsGroup,
                    "Text - Vertical.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                    SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));
        }

        /// <summary>
        /// Adds two dual-dimension entries: the show-units toggle and the dimension-position
        /// choice. This page has no split toggle, so it adds one entry fewer than the chamfer
        /// dual-dimension section.
        /// </summary>
        private static void AddDiameterDimensionsDualDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Toggle(
                    "diameter_dimensions_dual_dimensions_show_units_for_dual_display",
                    DiameterDimensionsGroup,
                    "Dual dimensions - Show units for dual display.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingShowDualDimensionUnits,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "diameter_dimensions_dual_dimensions_dimension_position",
                    DiameterDimensionsGroup,
                    "Dual dimensions - Dimension position.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDualDimPosition,
                    SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));
        }

        /// <summary>
        /// Dual precision for diameters. Unit precision is a plain Integer, and tolerance precision
        /// is a Choice over GetDimensionPrecisionSettingsOptions, the same as on the chamfer page.
        /// </summary>
        private static void AddDiameterDimensionsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Integer(
                    "diameter_dimensions_dual_precision_unit_precision",
                    DiameterDimensionsGroup,
                    "Dual precision - Unit Precision.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "diameter_dimensions_dual_precision_tolerance_precision",
                    DiameterDimensionsGroup,
                    "Dual precision - Tolerance Precision.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision,
                    SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));
        }

        /// <summary>
        /// Adds two foreshortening entries. The Automatic toggle is scoped to diameter dimensions
        /// and wrapped in SinceVersion with 2016.
        /// </summary>
        private static void AddDiameterDimensionsForeshortenedDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "diameter_dimensions_foreshortened_automatic",
                        DiameterDimensionsGroup,
                        "Foreshortened - Automatic.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingDiameterForeshortenedAutomatic,
                        SolidWorksDocumentKinds.All),
                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension),
                2016));

            // The style choice, between double arrow and zigzag, is added directly from Choice. It
            // has no detailing option and no version wrapper, unlike the Automatic toggle just
            // above it.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "foreshortened_double_arrow_or_zigzag",
                DiameterDimensionsGroup,
                "Foreshortened - Double Arrow or Zigzag.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingForeshortenedDiameterStyle,
                SolidWorksPreferenceOptionSets.GetDetailingForeshortenedDiameterStyleOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The second outside arrow toggle reads swDetailingRadialDimsDisplay2ndOutsideArrow. The
        /// detailing option passed to WithDetailingOption (swDetailingDiameterDimension) scopes it
        /// to diameter dimensions.
        /// </summary>
        private static void AddDiameterDimensionsDisplaySecondOutsideArrowDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Toggle(
                    "diameter_dimensions_display_second_outside_arrow",
                    DiameterDimensionsGroup,
                    "Display second outside arrow.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingRadialDimsDisplay2ndOutsideArrow,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));
        }

        /// <summary>
        /// The solid leader toggle is wrapped in SinceVersion with the constant
        /// SheetMetalBendNotesFontReleaseYear instead of a literal year. Changing that constant
        /// changes the version attached to this entry as well.
        /// </summary>
        private static void AddDiameterDimensionsDisplayWithSolidLeaderDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "diameter_dimensions_display_with_solid_leader",
                        DiameterDimensionsGroup,
                        "Display with solid leader.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingRadialDimsDisplayWithSolidLeader,
                        SolidWorksDocumentKinds.All),
                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Layer name for diameter dimensions, a string preference built with Text under the
        /// diameter detailing option.
        /// </summary>
        private static void AddDiameterDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "diameter_dimensions_layer",
                    DiameterDimensionsGroup,
                    "Layer.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));
        }

        /// <summary>
        /// Diameter text position. It uses the same preference id and option set as the radius text
        /// position, and only the detailing option and key tell the two apart.
        /// </summary>
        private static void AddDiameterDimensionsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "diameter_dimensions_text_position",
                    DiameterDimensionsGroup,
                    "Text position.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle,
                    SolidWorksPreferenceOptionSets.GetDisplayDimensionLeaderTextOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDiameterDimension));
        }

        /// <summary>
        /// Hole callouts page, built from nine section helpers in this order: leader/dimension line
        /// style, text, dual dimensions, dual precision, second outside arrow, solid leader,
        /// near-side messages, layer, and text position. Every entry uses HoleCalloutsGroup.
        /// </summary>
        private static void AddHoleCalloutsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            AddHoleCalloutsLeaderDimensionLineStyleDefinitions(definitions);
            AddHoleCalloutsTextDefinitions(definitions);
            AddHoleCalloutsDualDimensionsDefinitions(definitions);
            AddHoleCalloutsDualPrecisionDefinitions(definitions);
            AddHoleCalloutsDisplaySecondOutsideArrowDefinitions(definitions);
            AddHoleCalloutsDisplayWithSolidLeaderDefinitions(definitions);
            AddHoleCalloutsDisplayNearSideMessagesForAdvancedHoleCallDefinitions(definitions);
            AddHoleCalloutsLayerDefinitions(definitions);
            AddHoleCalloutsTextPositionDefinitions(definitions);
        }

        /// <summary>
        /// Mirrors the leader/dimension line entries of the other pages, here scoped with
        /// swDetailingHoleDimension and keyed with the hole_callouts_ prefix.
        /// </summary>
        private static void AddHoleCalloutsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "hole_callouts_leader_dimension_line_style_leader_style",
                    HoleCalloutsGroup,
                    "Leader/Dimension Line Style - Leader Style.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingHoleDimension));

            // The thickness choice reads the same integer preference as on the chamfer and
            // diameter pages. The swDetailingHoleDimension option is what keeps this entry's value
            // separate.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "hole_callouts_leader_dimension_line_style_leader_thickness",
                    HoleCalloutsGroup,
                    "Leader/Dimension Line Style - Leader Thickness.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                    SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingHoleDimension));

            // The custom thickness is a double preference, so it is built with Length and has no
            // option set.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Length(
                    "hole_callouts_leader_dimension_line_style_custom_thickness",
                    HoleCalloutsGroup,
                    "Leader/Dimension Line Style - Custom Thickness.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingHoleDimension));
        }

        /// <summary>
        /// Horizontal and vertical text alignment for hole callouts, with the same preference ids
        /// and option sets as the other two pages.
        /// </summary>
        private static void AddHoleCalloutsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "hole_callouts_text_horizontal",
                    HoleCalloutsGroup,
                    "Text - Horizontal.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                    SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingHoleDimension));

            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "hole_callouts_text_vertical",
                    HoleCalloutsGroup,
                    "Text - Vertical.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                    SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions(),
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingHoleDimension));
        }

        /// <summary>
        /// Adds only the show-units toggle. The hole callouts dual-dimension section has no
        /// dimension-position choice and no split toggle, unlike the chamfer page.
        /// </summary>
        private static void AddHoleCalloutsDualDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions) {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Toggle(
                    "hole_callouts_dual_dimensions_show_units_for_dual_display",
                    HoleCalloutsGroup,
                    "Dual dimensions - Show units for dual display.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingShowDualDimensionUnits,
                    SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingHoleDimension));
        }
    }
}
