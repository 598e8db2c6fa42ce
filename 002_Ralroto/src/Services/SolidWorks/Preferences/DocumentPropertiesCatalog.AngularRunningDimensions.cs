/*
 * Builds the catalog entries for the angle, angular running and arc length dimension document
 * properties, and the entry points for the DimXpert pages. Each method appends
 * SolidWorksPreferenceDefinition objects to a list the caller passes in. Each entry is built by
 * nesting factory calls. A base Toggle, Choice, Text, Length or Integer definition carries a key,
 * a group constant, a label and a SolidWorks preference enum value. Most entries are then wrapped
 * by WithDetailingOption to attach a swUserPreferenceOption_e, and some are wrapped again by
 * SinceVersion with a number. Page methods call their section helpers in a fixed sequence, so the
 * list grows in exactly that order, and the list is the only shared state: methods here only call
 * Add on it or pass it on.
 */
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Adds the zero-handling entries for the Angle dimensions group: one toggle and two
        /// trailing-zero choices. All three are bound to swDetailingAngleDimension, so each entry
        /// targets the angle-dimension variant of its preference id.
        /// </summary>
        private static void AddAngleDimensionsZeroesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The nesting order decides how a definition is assembled. Toggle creates the base
            // definition, WithDetailingOption attaches the option to it, and SinceVersion wraps
            // that result with 2015. This entry carries 2015, while the two trailing-zero entries
            // below carry 2018.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "zeroes_remove_units_with_0_value_for_deg_min_and_deg_min_sec",
                            AngleDimensionsGroup,
                            "Zeroes - Remove units with 0 value for deg/min and deg/min/sec.",
                            swUserPreferenceToggle_e.swDetailingAngDimensionsRemoveInsignificantZeros),
                        swUserPreferenceOption_e.swDetailingAngleDimension),
                    2015));
            // The dimension and tolerance trailing-zero entries draw their allowed values from the
            // same GetTrailingZeroModes set. They differ only in key, label and integer preference
            // id (swDetailingAngleTrailingZero versus swDetailingAngleTrailingZeroTolerance).
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angle_dimensions_zeroes_trailing_zeroes_dimension",
                            AngleDimensionsGroup,
                            "Zeroes - Trailing zeroes - Dimension.",
                            swUserPreferenceIntegerValue_e.swDetailingAngleTrailingZero,
                            SolidWorksPreferenceOptionSets.GetTrailingZeroModes()),
                        swUserPreferenceOption_e.swDetailingAngleDimension),
                    2018));
            // This is added after the dimension entry, so for this group the list holds the
            // dimension trailing-zero choice first and the tolerance one second.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angle_dimensions_zeroes_trailing_zeroes_tolerances",
                            AngleDimensionsGroup,
                            "Zeroes - Trailing zeroes - Tolerances.",
                            swUserPreferenceIntegerValue_e.swDetailingAngleTrailingZeroTolerance,
                            SolidWorksPreferenceOptionSets.GetTrailingZeroModes()),
                        swUserPreferenceOption_e.swDetailingAngleDimension),
                    2018));
        }

        /// <summary>
        /// Adds one Text definition for the layer name. swDetailingLayer is a string preference id
        /// that this file reuses for angle, angular running and arc length dimensions. The
        /// swDetailingAngleDimension option is what makes this entry the angle-dimension layer. The
        /// group-prefixed key keeps it apart from the other two layer keys.
        /// </summary>
        private static void AddAngleDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Unlike the zeroes entries, this entry is not wrapped in SinceVersion, so it has only
            // the detailing option and no version number attached.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Text(
                            "angle_dimensions_layer",
                            AngleDimensionsGroup,
                            "Layer.",
                            swUserPreferenceStringValue_e.swDetailingLayer),
                        swUserPreferenceOption_e.swDetailingAngleDimension));
        }

        /// <summary>
        /// Text position is a Choice over GetDisplayDimensionLeaderTextOptions using
        /// swDetailingDimensionTextAndLeaderStyle. The same id and option set appear again for
        /// angular running and arc length, separated only by the group, the key and the option
        /// value.
        /// </summary>
        private static void AddAngleDimensionsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angle_dimensions_text_position",
                            AngleDimensionsGroup,
                            "Text position.",
                            swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle,
                            SolidWorksPreferenceOptionSets.GetDisplayDimensionLeaderTextOptions()),
                        swUserPreferenceOption_e.swDetailingAngleDimension));
        }

        /// <summary>
        /// Adds the bent-leader toggle for angle dimensions with no SinceVersion wrapper, unlike
        /// the zeroes toggle that is tagged 2015.
        /// </summary>
        private static void AddAngleDimensionsLeaderDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The toggle id swDetailingDimANSIBentLeader is scoped here with
            // swDetailingAngleDimension, the same option every other angle entry uses.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "leader_display_use_bent_leaders",
                            AngleDimensionsGroup,
                            "Leader display - Use bent leaders.",
                            swUserPreferenceToggle_e.swDetailingDimANSIBentLeader),
                        swUserPreferenceOption_e.swDetailingAngleDimension));
        }

        /// <summary>
        /// Builds the whole Angular Running Dimensions page by calling section helpers in order:
        /// leader line style, extension line style, same-as-leader toggle, text alignment, type
        /// toggles, automatic jog, layer, text position and zeroes. Reordering these calls reorders
        /// the entries in the list. A new section needs both a helper and a call here, because a
        /// helper that is never called contributes nothing.
        /// </summary>
        private static void AddAngularRunningDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The leader section goes first, so the leader style, thickness and custom thickness
            // are the first three entries this page appends.
            AddAngularRunningDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddAngularRunningDimensionsExtensionLineStyleDefinitions(definitions);
            // The same-as-leader toggle has its own helper and runs after the three extension-line
            // style entries, so in the list it follows the style, thickness and custom thickness
            // entries.
            AddAngularRunningDimensionsExtensionLineStyleDefinitions2(definitions);
            AddAngularRunningDimensionsTextDefinitions(definitions);
            // The type toggles come after both text alignment choices and before the jog toggle.
            AddAngularRunningDimensionsTypeDefinitions(definitions);
            AddAngularRunningDimensionsAutomaticallyJogDefinitions(definitions);
            AddAngularRunningDimensionsLayerDefinitions(definitions);
            AddAngularRunningDimensionsTextPositionDefinitions(definitions);
            // Zeroes come last, so the two entries tagged 2018 are the final ones this page
            // appends.
            AddAngularRunningDimensionsZeroesDefinitions(definitions);
        }

        /// <summary>
        /// The leader and dimension line section has two Choices and one Length. The style and
        /// thickness Choices draw on the line style and line weight sets, and the Length entry
        /// holds the custom thickness. None of the three is wrapped in SinceVersion, unlike the
        /// extension-line entries that follow.
        /// </summary>
        private static void AddAngularRunningDimensionsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // swLineFontDimensionsStyle is also used on the arc length page.
            // swDetailingAngularRunningDimension is what ties this copy to angular running
            // dimensions.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_leader_dimension_line_style_leader_style",
                            AngularRunningDimensionsGroup,
                            "Leader/Dimension Line Style - Leader Style.",
                            swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                            SolidWorksPreferenceOptionSets.GetLineStylesOptions()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension));
            // Thickness is a Choice over GetLineWeightsOptions, so it is limited to that set. The
            // free-form value is kept in the separate custom thickness entry below.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_leader_dimension_line_style_leader_thickness",
                            AngularRunningDimensionsGroup,
                            "Leader/Dimension Line Style - Leader Thickness.",
                            swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                            SolidWorksPreferenceOptionSets.GetLineWeightsOptions()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension));
            // Length pairs with a double-valued id from swUserPreferenceDoubleValue_e. In this
            // file, Choice and Integer pair with integer ids, Toggle with toggle ids and Text with
            // string ids.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Length(
                            "angular_running_dimensions_leader_dimension_line_style_custom_thickness",
                            AngularRunningDimensionsGroup,
                            "Leader/Dimension Line Style - Custom Thickness.",
                            swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension));
        }

        /// <summary>
        /// The extension line style, thickness and custom thickness entries follow the same Choice,
        /// Choice, Length pattern as the leader section, using the extension-line preference ids.
        /// Each is tagged 2014 by SinceVersion around the detailing option.
        /// </summary>
        private static void AddAngularRunningDimensionsExtensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Style reuses GetLineStylesOptions, the same set the leader style choice offers.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_extension_line_style_extension_line_style",
                            AngularRunningDimensionsGroup,
                            "Extension Line Style - Extension Line Style.",
                            swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyle,
                            SolidWorksPreferenceOptionSets.GetLineStylesOptions()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
            // Thickness reuses GetLineWeightsOptions, so the leader and extension line thickness
            // selectors offer identical values.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_extension_line_style_extension_line_thickness",
                            AngularRunningDimensionsGroup,
                            "Extension Line Style - Extension Line Thickness.",
                            swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyleThickness,
                            SolidWorksPreferenceOptionSets.GetLineWeightsOptions()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
            // The custom extension line thickness is a double id, like the leader custom
            // thickness, and it also carries 2014.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Length(
                            "angular_running_dimensions_extension_line_style_custom_thickness",
                            AngularRunningDimensionsGroup,
                            "Extension Line Style - Custom Thickness.",
                            swUserPreferenceDoubleValue_e.swDimensionsExtensionLineStyleThicknessCustom),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
        }

        /// <summary>
        /// Holds only the same-as-leader toggle for angular running dimensions, tagged 2014 like
        /// the three extension-line entries added before it.
        /// </summary>
        private static void AddAngularRunningDimensionsExtensionLineStyleDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The toggle id swDimensionsExtensionLineStyleSameAsLeader is shared with the arc
            // length page, and the swDetailingAngularRunningDimension option separates the two.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "angular_running_dimensions_extension_line_style_same_as_leader_dimension_line_style",
                            AngularRunningDimensionsGroup,
                            "Extension Line Style - Same as leader/dimension line style.",
                            swUserPreferenceToggle_e.swDimensionsExtensionLineStyleSameAsLeader),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
        }

        /// <summary>
        /// Text alignment is added as two Choices. Horizontal draws on GetTextJustificationOptions
        /// and vertical on GetTextAlignmentVerticalOptions. Neither is wrapped in SinceVersion.
        /// </summary>
        private static void AddAngularRunningDimensionsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_text_horizontal",
                            AngularRunningDimensionsGroup,
                            "Text - Horizontal.",
                            swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                            SolidWorksPreferenceOptionSets.GetTextJustificationOptions()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension));
            // Vertical alignment uses its own option set, so the horizontal and vertical choices
            // do not share values.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_text_vertical",
                            AngularRunningDimensionsGroup,
                            "Text - Vertical.",
                            swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                            SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension));
        }

        /// <summary>
        /// Adds three Type toggles for angular running dimensions, each tagged 2014: display as
        /// chain, extension line from the center of the set, and run bidirectionally. They are
        /// appended in that order.
        /// </summary>
        private static void AddAngularRunningDimensionsTypeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Each toggle id here is specific to angular running dimensions, yet each is still
            // wrapped with swDetailingAngularRunningDimension, like every other entry on this
            // page.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "type_display_as_chain_dimension",
                            AngularRunningDimensionsGroup,
                            "Type - Display as chain dimension.",
                            swUserPreferenceToggle_e.swDetailingAngularRunningDisplayAsChain),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "type_extension_line_extends_from_center_of_set",
                            AngularRunningDimensionsGroup,
                            "Type - Extension line extends from center of set.",
                            swUserPreferenceToggle_e.swDetailingAngularRunningExtensionLineExtend),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "type_run_bidirectionally",
                            AngularRunningDimensionsGroup,
                            "Type - Run bidirectionally.",
                            swUserPreferenceToggle_e.swDetailingAngularRunningRunBidirectionally),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
        }

        /// <summary>
        /// Adds the automatic-jog toggle, tagged 2014. Its id swDetailingDimsAutoJogAngularRunning
        /// already names angular running, and it still carries the same detailing option as its
        /// neighbours.
        /// </summary>
        private static void AddAngularRunningDimensionsAutomaticallyJogDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "automatically_jog",
                            AngularRunningDimensionsGroup,
                            "Automatically jog.",
                            swUserPreferenceToggle_e.swDetailingDimsAutoJogAngularRunning),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2014));
        }

        /// <summary>
        /// Adds the angular running layer as a Text entry. It shares the string id swDetailingLayer
        /// with the angle and arc length layers and is told apart by its option and its prefixed
        /// key.
        /// </summary>
        private static void AddAngularRunningDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Text(
                            "angular_running_dimensions_layer",
                            AngularRunningDimensionsGroup,
                            "Layer.",
                            swUserPreferenceStringValue_e.swDetailingLayer),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension));
        }

        /// <summary>
        /// Text position for angular running dimensions uses the same id and option set as the
        /// angle and arc length text position entries. Only the group, the key and
        /// swDetailingAngularRunningDimension differ.
        /// </summary>
        private static void AddAngularRunningDimensionsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_text_position",
                            AngularRunningDimensionsGroup,
                            "Text position.",
                            swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle,
                            SolidWorksPreferenceOptionSets.GetDisplayDimensionLeaderTextOptions()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension));
        }

        /// <summary>
        /// Trailing-zero choices for angular running dimensions, both tagged 2018. They use the ids
        /// swDetailingAngularRunningTrailingZero and
        /// swDetailingAngularRunningTrailingZeroTolerance, which are specific to angular running,
        /// and draw on the same GetTrailingZeroModes set as the angle dimension entries.
        /// </summary>
        private static void AddAngularRunningDimensionsZeroesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "angular_running_dimensions_zeroes_trailing_zeroes_dimension",
                            AngularRunningDimensionsGroup,
                            "Zeroes - Trailing zeroes - Dimension.",
                            swUserPreferenceIntegerValue_e.swDetailingAngularRunningTrailingZero,
                            SolidWorksPreferenceOptionSets.GetTrailingZeroModes()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2018));
            // The tolerance entry offers the same mode set as the dimension entry above, so both
            // selectors accept the same values.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "zeroes_trailing_zeroes_tolerance",
                            AngularRunningDimensionsGroup,
                            "Zeroes - Trailing zeroes - Tolerance.",
                            swUserPreferenceIntegerValue_e.swDetailingAngularRunningTrailingZeroTolerance,
                            SolidWorksPreferenceOptionSets.GetTrailingZeroModes()),
                        swUserPreferenceOption_e.swDetailingAngularRunningDimension),
                    2018));
        }


        /// <summary>
        /// Builds the Arc Length Dimensions page by calling these helpers in order: leader line
        /// style, extension line style, same-as-leader toggle, text alignment, dual dimensions,
        /// dual precision, layer and text position. Compared with the angular running page, it adds
        /// the dual dimension and dual precision sections and has no type, jog or zeroes sections.
        /// The list order follows this call order.
        /// </summary>
        private static void AddArcLengthDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddArcLengthDimensionsLeaderDimensionLineStyleDefinitions(definitions);
            AddArcLengthDimensionsExtensionLineStyleDefinitions(definitions);
            // The same-as-leader toggle is added after the three extension-line entries, as on the
            // angular running page.
            AddArcLengthDimensionsExtensionLineStyleDefinitions2(definitions);
            AddArcLengthDimensionsTextDefinitions(definitions);
            // The dual dimension and dual precision sections sit between text alignment and the
            // layer, so their five entries come in the middle of this page's list.
            AddArcLengthDimensionsDualDimensionsDefinitions(definitions);
            AddArcLengthDimensionsDualPrecisionDefinitions(definitions);
            AddArcLengthDimensionsLayerDefinitions(definitions);
            AddArcLengthDimensionsTextPositionDefinitions(definitions);
        }

        /// <summary>
        /// The leader and dimension line section has the same shape as the angular running one:
        /// style and thickness Choices and a custom thickness Length. It uses
        /// ArcLengthDimensionsGroup and swDetailingArcLengthDimension instead.
        /// </summary>
        private static void AddArcLengthDimensionsLeaderDimensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The shared id swLineFontDimensionsStyle is tied to arc length dimensions only
            // through the swDetailingArcLengthDimension option.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_leader_dimension_line_style_leader_style",
                            ArcLengthDimensionsGroup,
                            "Leader/Dimension Line Style - Leader Style.",
                            swUserPreferenceIntegerValue_e.swLineFontDimensionsStyle,
                            SolidWorksPreferenceOptionSets.GetLineStylesOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_leader_dimension_line_style_leader_thickness",
                            ArcLengthDimensionsGroup,
                            "Leader/Dimension Line Style - Leader Thickness.",
                            swUserPreferenceIntegerValue_e.swLineFontDimensionsThickness,
                            SolidWorksPreferenceOptionSets.GetLineWeightsOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
            // The custom leader thickness is a double-valued Length entry with no version number,
            // matching the angular running leader section.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Length(
                            "arc_length_dimensions_leader_dimension_line_style_custom_thickness",
                            ArcLengthDimensionsGroup,
                            "Leader/Dimension Line Style - Custom Thickness.",
                            swUserPreferenceDoubleValue_e.swLineFontDimensionsThicknessCustom),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
        }

        /// <summary>
        /// Adds three extension-line entries for arc length dimensions, each tagged 2014: style,
        /// thickness and custom thickness.
        /// </summary>
        private static void AddArcLengthDimensionsExtensionLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The style choice is wrapped with swDetailingArcLengthDimension before SinceVersion
            // adds 2014, the same nesting as the angular running extension-line entries.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_extension_line_style_extension_line_style",
                            ArcLengthDimensionsGroup,
                            "Extension Line Style - Extension Line Style.",
                            swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyle,
                            SolidWorksPreferenceOptionSets.GetLineStylesOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension),
                    2014));
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.Choice(
                        "arc_length_dimensions_extension_line_style_extension_line_thickness",
                        ArcLengthDimensionsGroup,
                        "Extension Line Style - Extension Line Thickness.",
                        swUserPreferenceIntegerValue_e.swDimensionsExtensionLineStyleThickness,
                        SolidWorksPreferenceOptionSets.GetLineWeightsOptions()),
                    2014));
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.Length(
                        "arc_length_dimensions_extension_line_style_custom_thickness",
                        ArcLengthDimensionsGroup,
                        "Extension Line Style - Custom Thickness.",
                        swUserPreferenceDoubleValue_e.swDimensionsExtensionLineStyleThicknessCustom),
                    2014));
        }

        /// <summary>
        /// Holds only the same-as-leader toggle for arc length dimensions, tagged 2014 and bound to
        /// swDetailingArcLengthDimension.
        /// </summary>
        private static void AddArcLengthDimensionsExtensionLineStyleDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "arc_length_dimensions_extension_line_style_same_as_leader_dimension_line_style",
                            ArcLengthDimensionsGroup,
                            "Extension Line Style - Same as leader/dimension line style.",
                            swUserPreferenceToggle_e.swDimensionsExtensionLineStyleSameAsLeader),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension),
                    2014));
        }

        /// <summary>
        /// Text alignment for arc length uses the same horizontal and vertical ids and option sets
        /// as the angular running text section, with no version number.
        /// </summary>
        private static void AddArcLengthDimensionsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_text_horizontal",
                            ArcLengthDimensionsGroup,
                            "Text - Horizontal.",
                            swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentHorizontal,
                            SolidWorksPreferenceOptionSets.GetTextJustificationOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_text_vertical",
                            ArcLengthDimensionsGroup,
                            "Text - Vertical.",
                            swUserPreferenceIntegerValue_e.swDetailingDimensionTextAlignmentVertical,
                            SolidWorksPreferenceOptionSets.GetTextAlignmentVerticalOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));

        }

        /// <summary>
        /// Adds the dual dimension settings: a show-units toggle, a split toggle and a dimension
        /// position Choice over GetDetailingDualDimPositionOptions. Only the split toggle is
        /// wrapped in SinceVersion (2014), and all three are bound to
        /// swDetailingArcLengthDimension.
        /// </summary>
        private static void AddArcLengthDimensionsDualDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "arc_length_dimensions_dual_dimensions_show_units_for_dual_display",
                            ArcLengthDimensionsGroup,
                            "Dual dimensions - Show units for dual display.",
                            swUserPreferenceToggle_e.swDetailingShowDualDimensionUnits),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
            // The label escapes the double quotes with \", so the stored label contains the
            // literal quotation marks around the text position name.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Toggle(
                            "arc_length_dimensions_dual_dimensions_split_when_text_position_is_solid_leader_aligned",
                            ArcLengthDimensionsGroup,
                            "Dual dimensions - Split when text position is \"Solid Leader, Aligned Text\".",
                            swUserPreferenceToggle_e.swDetailingSplitDualDimensions),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension),
                    2014));
            // The dimension position is a Choice, so its value is limited to the entries
            // GetDetailingDualDimPositionOptions returns.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_dual_dimensions_dimension_position",
                            ArcLengthDimensionsGroup,
                            "Dual dimensions - Dimension Position.",
                            swUserPreferenceIntegerValue_e.swDetailingDualDimPosition,
                            SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
        }

        /// <summary>
        /// Dual precision is added as two different kinds of entry. Unit precision is an Integer
        /// with no option set, while tolerance precision is a Choice limited to
        /// GetDimensionPrecisionSettingsOptions. Both use the alternate linear precision ids,
        /// scoped to arc length dimensions.
        /// </summary>
        private static void AddArcLengthDimensionsDualPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Integer is called with only a key, group, label and preference id, so this entry
            // carries no list of allowed values.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Integer(
                            "arc_length_dimensions_dual_precision_unit_precision",
                            ArcLengthDimensionsGroup,
                            "Dual precision - Unit Precision.",
                            swUserPreferenceIntegerValue_e.swDetailingAltLinearDimPrecision),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
            // Tolerance precision takes its allowed values from
            // GetDimensionPrecisionSettingsOptions, unlike the unit precision entry above.
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_dual_precision_tolerance_precision",
                            ArcLengthDimensionsGroup,
                            "Dual precision - Tolerance Precision.",
                            swUserPreferenceIntegerValue_e.swDetailingAltLinearTolPrecision,
                            SolidWorksPreferenceOptionSets.GetDimensionPrecisionSettingsOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
        }

        /// <summary>
        /// Adds the arc length layer as a Text entry on the shared string id swDetailingLayer,
        /// separated from the other two layers by swDetailingArcLengthDimension and its prefixed
        /// key.
        /// </summary>
        private static void AddArcLengthDimensionsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Text(
                            "arc_length_dimensions_layer",
                            ArcLengthDimensionsGroup,
                            "Layer.",
                            swUserPreferenceStringValue_e.swDetailingLayer),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
        }

        /// <summary>
        /// Text position for arc length dimensions is the last entry on this page. It shares its id
        /// and option set with the angle and angular running text position entries.
        /// </summary>
        private static void AddArcLengthDimensionsTextPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                    SolidWorksPreferenceFactory.WithDetailingOption(
                        SolidWorksPreferenceFactory.Choice(
                            "arc_length_dimensions_text_position",
                            ArcLengthDimensionsGroup,
                            "Text position.",
                            swUserPreferenceIntegerValue_e.swDetailingDimensionTextAndLeaderStyle,
                            SolidWorksPreferenceOptionSets.GetDisplayDimensionLeaderTextOptions()),
                        swUserPreferenceOption_e.swDetailingArcLengthDimension));
        }

        /// <summary>
        /// Adds nothing directly. It calls eight DimXpert page helpers in a fixed order, so the
        /// DimXpert entries land in the list in this page sequence.
        /// </summary>
        private static void AddDimXpertDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The first page helper splits into four further sections, shown in
            // AddDimxpertPageDefinitions below.
            AddDimxpertPageDefinitions(definitions);
            AddDimxpertChainDimensionsPageDefinitions(definitions);
            AddDimxpertChamfersPageDefinitions(definitions);
            AddDimxpertDisplayPageDefinitions(definitions);
            AddDimxpertGeometricTolerancesPageDefinitions(definitions);
            AddDimxpertLocationDimensionsPageDefinitions(definitions);
            AddDimxpertSizeDimensionsPageDefinitions(definitions);
            // The standard page is added last, after the size dimensions page.
            AddDimxpertStandardPageDefinitions(definitions);
        }

        /// <summary>
        /// Builds the main DimXpert page by calling four section helpers in order: methods, block
        /// tolerance, angular unit dimensions and general tolerance. Swapping these calls changes
        /// where each section's entries appear in the list.
        /// </summary>
        private static void AddDimxpertPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimxpertMethodsDefinitions(definitions);
            AddDimxpertBlockToleranceDefinitions(definitions);
            AddDimxpertAngularUnitDimensionsDefinitions(definitions);
            AddDimxpertGeneralToleranceDefinitions(definitions);
        }
    }
}
