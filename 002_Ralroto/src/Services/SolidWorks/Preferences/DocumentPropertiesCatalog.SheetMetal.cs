/*
 * Builds the sheet metal and sheet metal MBD entries of DocumentPropertiesCatalog by appending
 * SolidWorksPreferenceDefinition objects to a list the caller owns. Each helper creates its
 * definitions through SolidWorksPreferenceFactory, pairing a key, a group, a description and a
 * SolidWorks preference enum member. Every definition here targets SolidWorksDocumentKinds.All.
 * Many definitions are wrapped by SolidWorksPreferenceFactory.SinceVersion with a release year,
 * and every MBD entry uses the literal 2019. AddSheetMetalMbdPageDefinitions runs the eight MBD
 * helpers in a fixed order, so the list grows in that order. Nothing is deduplicated, so calling a
 * helper twice adds its entries twice.
 */
using System.Collections.Generic;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;
using swconst = global::SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Registers sheet metal flat-pattern color fields.
        /// </summary>
        private static void AddSheetMetalFlatPatternColorsDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Flat-pattern colors go through the Integer factory with
            // swUserPreferenceIntegerValue_e members, so each color is held as the integer value
            // of that preference. This helper adds six entries, and none of them is wrapped by
            // SinceVersion. The list must be non-null, because Add on a null list throws at this
            // first call.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "sheet_metal_flat_pattern_colors_bend_lines_up_direction",
                SheetMetalGroup,
                "Flat pattern colors - Bend Lines - Up Direction.",
                swconst.swUserPreferenceIntegerValue_e.swSheetMetalColorBendLinesUp,
                SolidWorksDocumentKinds.All));

            // Same shape as the up-direction entry; only the key, description and enum member
            // change. Adding another color means copying this block with a new key and member.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "sheet_metal_flat_pattern_colors_bend_lines_down_direction",
                SheetMetalGroup,
                "Flat pattern colors - Bend Lines - Down Direction.",
                swconst.swUserPreferenceIntegerValue_e.swSheetMetalColorBendLinesDown,
                SolidWorksDocumentKinds.All));

            // The MBD form-feature entry reuses this description text word for word. The group
            // (SheetMetalGroup versus SheetMetalMbdGroup) and the key are what tell the two apart.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "sheet_metal_flat_pattern_colors_form_feature",
                SheetMetalGroup,
                "Flat pattern colors - Form Feature.",
                swconst.swUserPreferenceIntegerValue_e.swSheetMetalColorFormFeature,
                SolidWorksDocumentKinds.All));

            // Unlike its neighbours, this key has no sheet_metal_ prefix. Any lookup by key must
            // match this exact string.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "flat_pattern_colors_bend_lines_hems",
                SheetMetalGroup,
                "Flat pattern colors - Bend Lines - Hems.",
                swconst.swUserPreferenceIntegerValue_e.swSheetMetalColorBendLinesHems,
                SolidWorksDocumentKinds.All));

            // Model-edge color for the standard sheet metal page. Its MBD counterpart is bound to
            // swFlatPatternColorsModelEdges rather than swSheetMetalColorModelEdges, so the two
            // pages read separate preferences.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "sheet_metal_flat_pattern_colors_model_edges",
                SheetMetalGroup,
                "Flat pattern colors - Model Edges.",
                swconst.swUserPreferenceIntegerValue_e.swSheetMetalColorModelEdges,
                SolidWorksDocumentKinds.All));

            // Last of the six ungated colors. The bounding-box color is registered in the next
            // helper because it carries a release year.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "sheet_metal_flat_pattern_colors_flat_pattern_sketch_color",
                SheetMetalGroup,
                "Flat pattern colors - Flat Pattern Sketch Color.",
                swconst.swUserPreferenceIntegerValue_e.swSheetMetalColorFlatPatternSketch,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Registers the version-gated bounding-box flat-pattern color field.
        /// </summary>
        private static void AddSheetMetalFlatPatternColorsDefinitions2(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // SinceVersion wraps a definition that is already built, so the inner Integer call
            // runs first and the wrapped result is what enters the list. The year comes from
            // SheetMetalBendNotesFontReleaseYear, the constant the bend-note helpers also use, so
            // changing that constant moves this color's threshold as well.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "sheet_metal_flat_pattern_colors_bounding_box",
                    SheetMetalGroup,
                    "Flat pattern colors - Bounding box.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalColorBoundingBox,
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Registers the first group of sheet metal bend-note fields.
        /// </summary>
        private static void AddSheetMetalBendNotesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The display toggle and the style choice below are added without a release year,
            // unlike the two leader fields that follow in this helper.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "sheet_metal_bend_notes_display_sheet_metal_bend_notes",
                SheetMetalGroup,
                "Bend notes - Display sheet metal bend notes.",
                swconst.swUserPreferenceToggle_e.swShowSheetMetalBendNotes,
                SolidWorksDocumentKinds.All));

            // Choice differs from Integer by taking an option set. Here GetBendNoteStyleOptions
            // supplies the allowed values for swBendNoteStyle, and the set is passed to the
            // factory when the definition is built.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "sheet_metal_bend_notes_style",
                SheetMetalGroup,
                "Bend notes - Style.",
                swconst.swUserPreferenceIntegerValue_e.swBendNoteStyle,
                SolidWorksPreferenceOptionSets.GetBendNoteStyleOptions(),
                SolidWorksDocumentKinds.All));

            // Line style and line thickness both take an option set and are wrapped with
            // SheetMetalBendNotesFontReleaseYear. This key starts with bend_notes_ rather than
            // sheet_metal_bend_notes_.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "bend_notes_leader_style_line_style",
                    SheetMetalGroup,
                    "Bend notes - Leader style - Line style.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalBendNotesLeaderLineStyle,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Uses GetLineWeightsOptions, not GetLineStylesOptions. Swapping the two would offer
            // line styles for a thickness preference.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "bend_notes_leader_style_line_thickness",
                    SheetMetalGroup,
                    "Bend notes - Leader style - Line thickness.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalBendNotesLeaderLineThickness,
                    SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Registers version-gated custom leader and alignment fields.
        /// </summary>
        private static void AddSheetMetalBendNotesDefinitions2(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Length is paired with swUserPreferenceDoubleValue_e members, so this custom size is
            // a double preference. It is registered on its own, and nothing here makes it depend
            // on the line-thickness choice in the previous helper.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "bend_notes_leader_style_line_thickness_custom_size",
                    SheetMetalGroup,
                    "Bend notes - Leader style - Line thickness - Custom Size.",
                    swconst.swUserPreferenceDoubleValue_e.swSheetMetalBendNotesLeaderLineThicknessCustom,
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Text alignment draws its options from GetTextJustificationOptions, which is also the
            // method the MBD alignment entry calls.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_bend_notes_text_text_alignment",
                    SheetMetalGroup,
                    "Bend notes - Text - Text alignment.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalBendNotesTextAlignment,
                    SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Leader anchor draws from GetLeaderSideOptions, while leader display below draws from
            // GetLeaderStyleOptions. Each choice is bound to its own integer enum member.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_bend_notes_leader_anchor",
                    SheetMetalGroup,
                    "Bend notes - Leader anchor.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalBendNotesLeaderAnchor,
                    SolidWorksPreferenceOptionSets.GetLeaderSideOptions(),
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Last entry of this helper. Like the three before it, it is passed through
            // SinceVersion with SheetMetalBendNotesFontReleaseYear.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_bend_notes_leader_display",
                    SheetMetalGroup,
                    "Bend notes - Leader display.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalBendNotesLeaderDisplay,
                    SolidWorksPreferenceOptionSets.GetLeaderStyleOptions(),
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Registers the version-gated bend-note leader display and layer fields.
        /// </summary>
        private static void AddSheetMetalBendNotesDefinitions3(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Toggles bind to swUserPreferenceToggle_e members. This toggle and the leader-length
            // entry after it are separate definitions, and nothing here makes one depend on the
            // other.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "sheet_metal_bend_notes_leader_display_use_document_leader_length",
                    SheetMetalGroup,
                    "Bend notes - Leader display - Use document leader length.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalBendNotesUseDocLeaderLength,
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Leader length is a Length definition over a double-valued preference, gated by the
            // same release-year constant as the toggle above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "sheet_metal_bend_notes_leader_display_leader_length",
                    SheetMetalGroup,
                    "Bend notes - Leader display - Leader length.",
                    swconst.swUserPreferenceDoubleValue_e.swSheetMetalBendNotesLeaderLength,
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Another toggle under the same year constant; all four entries of this helper share
            // it.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "sheet_metal_bend_notes_leader_display_leader_justification_snapping",
                    SheetMetalGroup,
                    "Bend notes - Leader display - Leader justification snapping.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalBendNotesLeaderJustificationSnapping,
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Text is the only factory in this file used with swUserPreferenceStringValue_e, so
            // the layer is held as a string preference. The key has no sheet_metal_ prefix.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Text(
                    "bend_notes_layer",
                    SheetMetalGroup,
                    "Bend notes - Layer.",
                    swconst.swUserPreferenceStringValue_e.swSheetMetalBendNotesLayer,
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Registers the remaining version-gated bend-note border fields.
        /// </summary>
        private static void AddSheetMetalBendNotesDefinitions4(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Border style uses GetBalloonStyleOptions, the same option method the MBD border
            // style calls.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_bend_notes_border_style",
                    SheetMetalGroup,
                    "Bend notes - Border - Style.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalBendNotesBorderStyle,
                    SolidWorksPreferenceOptionSets.GetBalloonStyleOptions(),
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // This border size uses GetSheetMetalBendNotesBorderSizeOptions, while the MBD border
            // size uses GetBalloonFitOptions. Changing one option set therefore leaves the other
            // page's choices untouched.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_bend_notes_border_size",
                    SheetMetalGroup,
                    "Bend notes - Border - Size.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalBendNotesBorderSize,
                    SolidWorksPreferenceOptionSets.GetSheetMetalBendNotesBorderSizeOptions(),
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));

            // Custom border size is a double preference registered beside the size choice. As with
            // the leader thickness, the two are independent definitions.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "sheet_metal_bend_notes_border_size_custom_size",
                    SheetMetalGroup,
                    "Bend notes - Border - Size - Custom Size.",
                    swconst.swUserPreferenceDoubleValue_e.swSheetMetalBendNotesBorderSizeCustom,
                    SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Registers the sheet metal fixed-face display toggle.
        /// </summary>
        private static void AddSheetMetalShowFixedFaceDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // A single ungated toggle for all document kinds. Its enum member carries the
            // swFlatPatternOpt_ prefix, like the flat-pattern option toggles.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "sheet_metal_show_fixed_face",
                SheetMetalGroup,
                "Show fixed face.",
                swconst.swUserPreferenceToggle_e.swFlatPatternOpt_ShowFixedFace,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Registers the sheet metal grain-direction display toggle.
        /// </summary>
        private static void AddSheetMetalShowGrainDirectionDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // A single ungated toggle bound to swFlatPatternOpt_ShowGrainDirection, kept in its
            // own helper like the fixed-face toggle.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "sheet_metal_show_grain_direction",
                SheetMetalGroup,
                "Show grain direction.",
                swconst.swUserPreferenceToggle_e.swFlatPatternOpt_ShowGrainDirection,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Registers flat-pattern behavior toggles, including version-gated gusset
        /// flattening preferences.
        /// </summary>
        private static void AddSheetMetalFlatPatternOptionsDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The first three flat-pattern toggles carry no release year; only the two gusset
            // toggles at the end are wrapped with SinceVersion.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "flat_pattern_options_simplify_bends",
                SheetMetalGroup,
                "Flat pattern options - Simplify bends.",
                swconst.swUserPreferenceToggle_e.swFlatPatternOpt_SimplifyBends,
                SolidWorksDocumentKinds.All));

            // Corner treatment is a plain toggle, and its key and description mirror the enum
            // member swFlatPatternOpt_CornerTreatment.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "flat_pattern_options_corner_treatment",
                SheetMetalGroup,
                "Flat pattern options - Corner treatment.",
                swconst.swUserPreferenceToggle_e.swFlatPatternOpt_CornerTreatment,
                SolidWorksDocumentKinds.All));

            // The key and description follow the wording of the option, but the preference is
            // bound through swFlatPatternOpt_DisableSplitters. The enum member, not the key text,
            // decides which setting is read or written. Anything that looks this entry up must
            // match the long key exactly.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "flat_pattern_options_create_multiple_flat_patterns_whenever_a_feature_creates_multiple",
                SheetMetalGroup,
                "Flat pattern options - Create multiple flat patterns whenever a feature creates multiple sheet metal bodies.",
                swconst.swUserPreferenceToggle_e.swFlatPatternOpt_DisableSplitters,
                SolidWorksDocumentKinds.All));

            // Gusset profile display passes the literal year 2015 instead of a named constant, so
            // it does not follow the bend-note year constant.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "flat_pattern_options_show_sheet_metal_gusset_profiles_when_flattened",
                    SheetMetalGroup,
                    "Flat pattern options - Show sheet metal gusset profiles when flattened.",
                    swconst.swUserPreferenceToggle_e.swFlatPatternOpt_WhenFlattenedShowGussetProfiles,
                    SolidWorksDocumentKinds.All),
                2015));

            // Uses the same 2015 literal as the profile toggle; changing the year means editing
            // both literals.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "flat_pattern_options_show_sheet_metal_gusset_centers_when_flattened",
                    SheetMetalGroup,
                    "Flat pattern options - Show sheet metal gusset centers when flattened.",
                    swconst.swUserPreferenceToggle_e.swFlatPatternOpt_WhenFlattenedShowGussetCenters,
                    SolidWorksDocumentKinds.All),
                2015));
        }

        /// <summary>
        /// Registers version-gated new sheet metal body behavior toggles.
        /// </summary>
        private static void AddSheetMetalNewSheetMetalBodiesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The three override toggles pass the literal 2017 to SinceVersion, and the material
            // toggle at the end passes 2019, so this helper mixes two years.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "new_sheet_metal_bodies_override_default_parameters",
                    SheetMetalGroup,
                    "New Sheet Metal Bodies - Override default parameters.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalOverrideTemplateParam,
                    SolidWorksDocumentKinds.All),
                2017));

            // Bend allowance override is bound to swSheetMetalOverrideTemplateAllowance. Like its
            // neighbours, it is a toggle for all document kinds.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "new_sheet_metal_bodies_override_bend_allowance_parameters",
                    SheetMetalGroup,
                    "New Sheet Metal Bodies - Override bend allowance parameters.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalOverrideTemplateAllowance,
                    SolidWorksDocumentKinds.All),
                2017));

            // Auto relief override is the third entry gated at 2017 and is bound to
            // swSheetMetalOverrideTemplateRelief.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "new_sheet_metal_bodies_override_auto_relief_parameters",
                    SheetMetalGroup,
                    "New Sheet Metal Bodies - Override auto relief parameters.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalOverrideTemplateRelief,
                    SolidWorksDocumentKinds.All),
                2017));

            // Uses 2019 rather than 2017, so this entry carries a later year than the three
            // overrides before it.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "new_sheet_metal_bodies_use_sheet_metal_parameters_from_material",
                    SheetMetalGroup,
                    "New Sheet Metal Bodies - Use sheet metal parameters from material.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalUseMaterial,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Registers all sheet metal MBD page fields.
        /// </summary>
        private static void AddSheetMetalMbdPageDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Each helper appends to the same list, so entries land in this call order:
            // flat-pattern colors, then bend notes, then fixed face and grain direction.
            // Reordering these calls reorders the resulting entries. A null list fails inside this
            // first helper, whose first step is Add.
            AddSheetMetalMbdFlatPatternColorsDefinitions(definitions);
            AddSheetMetalMbdFlatPatternColorsDefinitions2(definitions);
            // The bend-note helpers run in their numbered order, 1 to 4, so leader, alignment,
            // leader-display and border entries appear in that sequence.
            AddSheetMetalMbdBendNotesDefinitions(definitions);
            AddSheetMetalMbdBendNotesDefinitions2(definitions);
            AddSheetMetalMbdBendNotesDefinitions3(definitions);
            AddSheetMetalMbdBendNotesDefinitions4(definitions);
            // The two display helpers run last, after every bend-note entry has been appended.
            AddSheetMetalMbdShowFixedFaceDefinitions(definitions);
            AddSheetMetalMbdShowGrainDirectionDefinitions(definitions);
        }

        /// <summary>
        /// Registers MBD sheet metal flat-pattern color and line-style fields.
        /// </summary>
        private static void AddSheetMetalMbdFlatPatternColorsDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Every MBD entry is wrapped with SinceVersion and the literal 2019, and every one
            // uses SheetMetalMbdGroup. Here each bend-line color is followed by its line-style
            // choice, so colors and styles alternate in the list.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "sheet_metal_mbd_flat_pattern_colors_bend_lines_up_direction",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Bend Lines - Up Direction.",
                    swconst.swUserPreferenceIntegerValue_e.swFlatPatternColorsBendLinesUpDirection,
                    SolidWorksDocumentKinds.All),
                2019));

            // Line style for up-direction bend lines, bound to
            // swSheetMetalMBDLineStyle_BendLinesUp and offered the GetLineStylesOptions set. The
            // non-MBD color helper registers no line style.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "flat_pattern_colors_bend_lines_up_direction_line_style",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Bend Lines - Up Direction - Line style.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDLineStyle_BendLinesUp,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                2019));

            // The down-direction color is bound to swFlatPatternColorsBendLinesDownDirection, not
            // the swSheetMetalColorBendLinesDown member the non-MBD page uses, so the two pages
            // read separate preferences.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "sheet_metal_mbd_flat_pattern_colors_bend_lines_down_direction",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Bend Lines - Down Direction.",
                    swconst.swUserPreferenceIntegerValue_e.swFlatPatternColorsBendLinesDownDirection,
                    SolidWorksDocumentKinds.All),
                2019));

            // Down-direction line style uses the same option set as the up-direction style. Its
            // key omits the sheet_metal_mbd_ prefix.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "flat_pattern_colors_bend_lines_down_direction_line_style",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Bend Lines - Down Direction - Line style.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDLineStyle_BendLinesDown,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Registers the remaining MBD sheet metal flat-pattern color fields.
        /// </summary>
        private static void AddSheetMetalMbdFlatPatternColorsDefinitions2(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Bound to swFlatPatternColorsFromFeature. The four MBD colors in this helper are
            // plain Integer definitions without line-style companions.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "sheet_metal_mbd_flat_pattern_colors_form_feature",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Form Feature.",
                    swconst.swUserPreferenceIntegerValue_e.swFlatPatternColorsFromFeature,
                    SolidWorksDocumentKinds.All),
                2019));

            // Model-edge color for the MBD page. It has the same description text as the non-MBD
            // entry but its own key and group.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "sheet_metal_mbd_flat_pattern_colors_model_edges",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Model Edges.",
                    swconst.swUserPreferenceIntegerValue_e.swFlatPatternColorsModelEdges,
                    SolidWorksDocumentKinds.All),
                2019));

            // Sketch color, another Integer definition gated at 2019.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "sheet_metal_mbd_flat_pattern_colors_flat_pattern_sketch_color",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Flat Pattern Sketch Color.",
                    swconst.swUserPreferenceIntegerValue_e.swFlatPatternColorsFlatPatternSketchColor,
                    SolidWorksDocumentKinds.All),
                2019));

            // On the MBD page the bounding-box color uses the literal 2019, while the non-MBD
            // bounding-box entry uses SheetMetalBendNotesFontReleaseYear.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "sheet_metal_mbd_flat_pattern_colors_bounding_box",
                    SheetMetalMbdGroup,
                    "Flat pattern colors - Bounding box.",
                    swconst.swUserPreferenceIntegerValue_e.swFlatPatternColorsBoundingBox,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Registers the first group of MBD sheet metal bend-note fields.
        /// </summary>
        private static void AddSheetMetalMbdBendNotesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The MBD display toggle is gated at 2019, unlike the non-MBD display toggle, which is
            // added without a release year.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "sheet_metal_mbd_bend_notes_display_sheet_metal_bend_notes",
                    SheetMetalMbdGroup,
                    "Bend notes - Display sheet metal bend notes.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalMBDDisplaySheetMetalBendNotes,
                    SolidWorksDocumentKinds.All),
                2019));

            // Style choices come from GetSheetMetalMbdbendNotesStyleOptions, a different option
            // method from the GetBendNoteStyleOptions used on the non-MBD page.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_mbd_bend_notes_style",
                    SheetMetalMbdGroup,
                    "Bend notes - Style.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDBendNotesStyle,
                    SolidWorksPreferenceOptionSets.GetSheetMetalMbdbendNotesStyleOptions(),
                    SolidWorksDocumentKinds.All),
                2019));

            // Leader style takes the GetLineStylesOptions set, the same set the non-MBD leader
            // line style uses. Its key has no sheet_metal_mbd_ prefix.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "bend_notes_leader_style_leader_style",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader style - Leader style.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDLeaderStyle,
                    SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                    SolidWorksDocumentKinds.All),
                2019));

            // Thickness choices come from GetLineWeightsOptions, matching the non-MBD leader
            // thickness entry.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "bend_notes_leader_style_leader_thickness",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader style - Leader thickness.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDLeaderLineThickness,
                    SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Registers custom leader-thickness and alignment fields for MBD bend notes.
        /// </summary>
        private static void AddSheetMetalMbdBendNotesDefinitions2(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The custom thickness is a Length over a double preference and is registered apart
            // from the thickness choice in the previous helper.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "bend_notes_leader_style_leader_thickness_custom_thickness",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader style - Leader thickness - Custom Thickness.",
                    swconst.swUserPreferenceDoubleValue_e.swSheetMetalMBDLeaderLineThicknessCustom,
                    SolidWorksDocumentKinds.All),
                2019));

            // Alignment uses GetTextJustificationOptions, the same option method as the non-MBD
            // text alignment.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_mbd_bend_notes_text_text_alignment",
                    SheetMetalMbdGroup,
                    "Bend notes - Text - Text alignment.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDTextAlignment,
                    SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                    SolidWorksDocumentKinds.All),
                2019));

            // Leader anchor uses GetLeaderSideOptions with the MBD enum member
            // swSheetMetalMBDLeaderAnchor.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_mbd_bend_notes_leader_anchor",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader anchor.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDLeaderAnchor,
                    SolidWorksPreferenceOptionSets.GetLeaderSideOptions(),
                    SolidWorksDocumentKinds.All),
                2019));

            // Leader display uses GetLeaderStyleOptions. It is separate from the line-style leader
            // choice registered in the first MBD bend-note helper.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_mbd_bend_notes_leader_display",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader display.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDLeaderDisplay,
                    SolidWorksPreferenceOptionSets.GetLeaderStyleOptions(),
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Registers the leader display and border-style fields for MBD bend notes.
        /// </summary>
        private static void AddSheetMetalMbdBendNotesDefinitions3(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The use-document-length toggle and the length value after it are registered
            // separately, and each is gated at 2019.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "sheet_metal_mbd_bend_notes_leader_display_use_document_leader_length",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader display - Use document leader length.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalMBDUseDocumentLeaderLength,
                    SolidWorksDocumentKinds.All),
                2019));

            // Leader length is a double preference bound to swSheetMetalMBDLeaderLength.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "sheet_metal_mbd_bend_notes_leader_display_leader_length",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader display - Leader length.",
                    swconst.swUserPreferenceDoubleValue_e.swSheetMetalMBDLeaderLength,
                    SolidWorksDocumentKinds.All),
                2019));

            // Justification snapping toggle, the third entry of this helper.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "sheet_metal_mbd_bend_notes_leader_display_leader_justification_snapping",
                    SheetMetalMbdGroup,
                    "Bend notes - Leader display - Leader justification snapping.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalMBDLeaderJustificationSnapping,
                    SolidWorksDocumentKinds.All),
                2019));

            // Border style binds to swSheetMetalMBDBalloonStyle and uses GetBalloonStyleOptions.
            // The border size follows in the next helper, so style precedes size in the list.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_mbd_bend_notes_border_style",
                    SheetMetalMbdGroup,
                    "Bend notes - Border - Style.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDBalloonStyle,
                    SolidWorksPreferenceOptionSets.GetBalloonStyleOptions(),
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Registers the final border-size and format fields for MBD bend notes.
        /// </summary>
        private static void AddSheetMetalMbdBendNotesDefinitions4(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The MBD border size is bound to swSheetMetalMBDFit with GetBalloonFitOptions, not
            // the border-size option set used by the non-MBD page.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "sheet_metal_mbd_bend_notes_border_size",
                    SheetMetalMbdGroup,
                    "Bend notes - Border - Size.",
                    swconst.swUserPreferenceIntegerValue_e.swSheetMetalMBDFit,
                    SolidWorksPreferenceOptionSets.GetBalloonFitOptions(),
                    SolidWorksDocumentKinds.All),
                2019));

            // Custom border size is a double preference, independent of the size choice above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "sheet_metal_mbd_bend_notes_border_size_custom_size",
                    SheetMetalMbdGroup,
                    "Bend notes - Border - Size - Custom Size.",
                    swconst.swUserPreferenceDoubleValue_e.swSheetMetalMBDBorderSizeCustom,
                    SolidWorksDocumentKinds.All),
                2019));

            // Format is registered as a toggle over swSheetMetalMBDFormat and is the last entry
            // this helper appends. Its key has no sheet_metal_mbd_ prefix.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "bend_notes_format",
                    SheetMetalMbdGroup,
                    "Bend notes - Format.",
                    swconst.swUserPreferenceToggle_e.swSheetMetalMBDFormat,
                    SolidWorksDocumentKinds.All),
                2019));
        }
    }
}
