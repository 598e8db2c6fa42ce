/*
 * Builds the Lines part of the document-properties catalog by appending preference definitions to
 * a list the caller owns. AddLinesDefinitions fills the Line Font page and then the Line Thickness
 * page, and each helper adds a fixed run of entries in source order, so the order of calls is the
 * order of the list. Each entry comes from SolidWorksPreferenceFactory: Choice pairs an integer
 * preference with an option set, and Length takes a double preference. Some entries also pass
 * through SinceVersion with a release year. Group names and that year come from other parts of
 * this partial class.
 */
using System.Collections.Generic;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Entry point for the Lines pages. It adds 60 definitions in total: 52 for Line Font and 8
        /// for Line Thickness. It only appends, so anything already in the list stays ahead of
        /// them. Calling it twice adds every entry twice, because nothing here checks for
        /// duplicates.
        /// </summary>
        private static void AddLinesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Line Font comes first, so all of its entries sit in the list before any Line
            // Thickness entry.
            AddLineFontPageDefinitions(definitions);
            // Line Thickness entries follow the Line Font ones, using LineThicknessGroup instead
            // of LineFontGroup.
            AddLineThicknessPageDefinitions(definitions);
        }

        /// <summary>
        /// Runs one helper per kind of line, in the order shown. Four kinds add four entries each
        /// (visible edges, hidden edges, sketch curves and emphasized section outline), and the
        /// other twelve add three each. That makes 4×4 + 12×3 = 52 definitions, all with
        /// LineFontGroup.
        /// </summary>
        private static void AddLineFontPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddLineFontVisibleEdgesDefinitions(definitions);
            AddLineFontHiddenEdgesDefinitions(definitions);
            AddLineFontSketchCurvesDefinitions(definitions);
            // Construction curves get no end cap entry, unlike the three kinds added before them.
            AddLineFontConstructionCurvesDefinitions(definitions);
            AddLineFontAreaHatchFillDefinitions(definitions);
            AddLineFontTangentEdgesDefinitions(definitions);
            AddLineFontCosmeticThreadDefinitions(definitions);
            AddLineFontHiddenTangentEdgesDefinitions(definitions);
            AddLineFontExplodeLinesDefinitions(definitions);
            AddLineFontBreakLinesDefinitions(definitions);
            // The kinds from here up to adjoining components are added with no version gate. The
            // last four helpers wrap every entry in SinceVersion.
            AddLineFontVisibleEdgesSpeedPakDefinitions(definitions);
            AddLineFontAdjoiningComponentDefinitions(definitions);
            // The two bend-line helpers and the envelope helper share the year
            // SheetMetalBendNotesFontReleaseYear. Changing that constant moves all nine of their
            // entries together.
            AddLineFontBendUpFlatPatternDefinitions(definitions);
            AddLineFontBendDownFlatPatternDefinitions(definitions);
            AddLineFontEnvelopeComponentsDefinitions(definitions);
            // Last in the Line Font page. It uses the literal year 2017 instead of a named
            // constant.
            AddLineFontEmphasizedSectionOutlineDefinitions(definitions);
        }

        /// <summary>
        /// Adds style, thickness, custom thickness and end cap for visible edges, in that order.
        /// The first two and the last are Choice entries over integer preferences. The third is a
        /// Length over a double preference, so it takes a measured value instead of an option.
        /// </summary>
        private static void AddLineFontVisibleEdgesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("visible_edges_style", LineFontGroup, "Visible Edges - Style.", swUserPreferenceIntegerValue_e.swLineFontVisibleEdgesStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("visible_edges_thickness", LineFontGroup, "Visible Edges - Thickness.", swUserPreferenceIntegerValue_e.swLineFontVisibleEdgesThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            // The custom thickness is a separate double preference that sits beside the thickness
            // choice.
            definitions.Add(SolidWorksPreferenceFactory.Length("visible_edges_custom_thickness", LineFontGroup, "Visible Edges - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontVisibleEdgesThicknessCustom, SolidWorksDocumentKinds.All));
            // Uses the end-cap option set, which only the four-entry kinds in this file use.
            definitions.Add(SolidWorksPreferenceFactory.Choice("visible_edges_end_cap_style", LineFontGroup, "Visible Edges - End cap style.", swUserPreferenceIntegerValue_e.swLineFontVisibleEdgesEndCap, SolidWorksPreferenceOptionSets.GetLineEndCapsOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Same four-entry pattern as visible edges, with the hidden-edge preferences. The keys
        /// follow the same prefix-plus-suffix form.
        /// </summary>
        private static void AddLineFontHiddenEdgesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("hidden_edges_style", LineFontGroup, "Hidden Edges - Style.", swUserPreferenceIntegerValue_e.swLineFontHiddenEdgesStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("hidden_edges_thickness", LineFontGroup, "Hidden Edges - Thickness.", swUserPreferenceIntegerValue_e.swLineFontHiddenEdgesThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("hidden_edges_custom_thickness", LineFontGroup, "Hidden Edges - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontHiddenEdgesThicknessCustom, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("hidden_edges_end_cap_style", LineFontGroup, "Hidden Edges - End cap style.", swUserPreferenceIntegerValue_e.swLineFontHiddenEdgesEndCap, SolidWorksPreferenceOptionSets.GetLineEndCapsOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Same four-entry pattern for sketch curves, including an end cap choice.
        /// </summary>
        private static void AddLineFontSketchCurvesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("sketch_curves_style", LineFontGroup, "Sketch Curves - Style.", swUserPreferenceIntegerValue_e.swLineFontSketchCurvesStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("sketch_curves_thickness", LineFontGroup, "Sketch Curves - Thickness.", swUserPreferenceIntegerValue_e.swLineFontSketchCurvesThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("sketch_curves_custom_thickness", LineFontGroup, "Sketch Curves - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontSketchCurvesThicknessCustom, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("sketch_curves_end_cap_style", LineFontGroup, "Sketch Curves - End cap style.", swUserPreferenceIntegerValue_e.swLineFontSketchCurvesEndCap, SolidWorksPreferenceOptionSets.GetLineEndCapsOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Three entries only: style, thickness and custom thickness, with no end cap. This
        /// three-entry shape is the one every later Line Font helper uses except the emphasized
        /// section outline.
        /// </summary>
        private static void AddLineFontConstructionCurvesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("construction_curves_style", LineFontGroup, "Construction Curves - Style.", swUserPreferenceIntegerValue_e.swLineFontConstructionCurvesStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("construction_curves_thickness", LineFontGroup, "Construction Curves - Thickness.", swUserPreferenceIntegerValue_e.swLineFontConstructionCurvesThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("construction_curves_custom_thickness", LineFontGroup, "Construction Curves - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontConstructionCurvesThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The preferences bound here are the Crosshatch members of the enums, under Area
        /// Hatch/Fill labels.
        /// </summary>
        private static void AddLineFontAreaHatchFillDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This style key has a line_font_ prefix, but the thickness and custom keys below it
            // do not. The key strings are kept exactly as written because each one is the
            // identifier the definition is created with.
            definitions.Add(SolidWorksPreferenceFactory.Choice("line_font_area_hatch_fill_style", LineFontGroup, "Area Hatch/Fill - Style.", swUserPreferenceIntegerValue_e.swLineFontCrosshatchStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("area_hatch_fill_thickness", LineFontGroup, "Area Hatch/Fill - Thickness.", swUserPreferenceIntegerValue_e.swLineFontCrosshatchThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("area_hatch_fill_custom_thickness", LineFontGroup, "Area Hatch/Fill - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontCrosshatchThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Three entries for tangent edges, bound to the TangentEdges members of both enums.
        /// </summary>
        private static void AddLineFontTangentEdgesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("tangent_edges_style", LineFontGroup, "Tangent Edges - Style.", swUserPreferenceIntegerValue_e.swLineFontTangentEdgesStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("tangent_edges_thickness", LineFontGroup, "Tangent Edges - Thickness.", swUserPreferenceIntegerValue_e.swLineFontTangentEdgesThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("tangent_edges_custom_thickness", LineFontGroup, "Tangent Edges - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontTangentEdgesThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Three entries for cosmetic threads, all for every document kind and with no version
        /// gate.
        /// </summary>
        private static void AddLineFontCosmeticThreadDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("cosmetic_thread_style", LineFontGroup, "Cosmetic Thread - Style.", swUserPreferenceIntegerValue_e.swLineFontCosmeticThreadStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("cosmetic_thread_thickness", LineFontGroup, "Cosmetic Thread - Thickness.", swUserPreferenceIntegerValue_e.swLineFontCosmeticThreadThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("cosmetic_thread_custom_thickness", LineFontGroup, "Cosmetic Thread - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontCosmeticThreadThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The labels say Hidden Tangent Edges, but the bound enum members are the HideTangentEdge
        /// ones.
        /// </summary>
        private static void AddLineFontHiddenTangentEdgesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key uses hidden_tangent_edges, which differs from the enum member's
            // HideTangentEdge wording. The key follows the label, not the enum name.
            definitions.Add(SolidWorksPreferenceFactory.Choice("hidden_tangent_edges_style", LineFontGroup, "Hidden Tangent Edges - Style.", swUserPreferenceIntegerValue_e.swLineFontHideTangentEdgeStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("hidden_tangent_edges_thickness", LineFontGroup, "Hidden Tangent Edges - Thickness.", swUserPreferenceIntegerValue_e.swLineFontHideTangentEdgeThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("hidden_tangent_edges_custom_thickness", LineFontGroup, "Hidden Tangent Edges - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontHideTangentEdgeThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The labels and keys say Explode Lines, while the enum members say ExplodedLines.
        /// </summary>
        private static void AddLineFontExplodeLinesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Same style/thickness/custom triple as the other three-entry helpers. The Choice
            // entries take the line-style and line-weight option sets.
            definitions.Add(SolidWorksPreferenceFactory.Choice("explode_lines_style", LineFontGroup, "Explode Lines - Style.", swUserPreferenceIntegerValue_e.swLineFontExplodedLinesStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("explode_lines_thickness", LineFontGroup, "Explode Lines - Thickness.", swUserPreferenceIntegerValue_e.swLineFontExplodedLinesThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("explode_lines_custom_thickness", LineFontGroup, "Explode Lines - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontExplodedLinesThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Three entries for break lines, bound to the BreakLine enum members in the singular.
        /// </summary>
        private static void AddLineFontBreakLinesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("break_lines_style", LineFontGroup, "Break Lines - Style.", swUserPreferenceIntegerValue_e.swLineFontBreakLineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("break_lines_thickness", LineFontGroup, "Break Lines - Thickness.", swUserPreferenceIntegerValue_e.swLineFontBreakLineThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("break_lines_custom_thickness", LineFontGroup, "Break Lines - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontBreakLineThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Binds the SpeedPakDrawingsModelEdges preferences under Visible Edges (SpeedPak) labels.
        /// The keys use a visible_edges_speedpak prefix, which keeps them apart from the plain
        /// visible_edges keys added earlier.
        /// </summary>
        private static void AddLineFontVisibleEdgesSpeedPakDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("visible_edges_speedpak_style", LineFontGroup, "Visible Edges (SpeedPak) - Style.", swUserPreferenceIntegerValue_e.swLineFontSpeedPakDrawingsModelEdgesStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("visible_edges_speedpak_thickness", LineFontGroup, "Visible Edges (SpeedPak) - Thickness.", swUserPreferenceIntegerValue_e.swLineFontSpeedPakDrawingsModelEdgesThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("visible_edges_speedpak_custom_thickness", LineFontGroup, "Visible Edges (SpeedPak) - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontSpeedPakDrawingsModelEdgesThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Unlike its siblings, the thickness and custom entries here bind enum members that have
        /// no Thickness in their names.
        /// </summary>
        private static void AddLineFontAdjoiningComponentDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("adjoining_component_style", LineFontGroup, "Adjoining Component - Style.", swUserPreferenceIntegerValue_e.swLineFontAdjoiningComponentStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            // The thickness choice is bound to swLineFontAdjoiningComponent, the member without a
            // Style or Thickness suffix. It still gets the line-weight option set.
            definitions.Add(SolidWorksPreferenceFactory.Choice("adjoining_component_thickness", LineFontGroup, "Adjoining Component - Thickness.", swUserPreferenceIntegerValue_e.swLineFontAdjoiningComponent, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("adjoining_component_custom_thickness", LineFontGroup, "Adjoining Component - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontAdjoiningComponentCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// First of the version-gated helpers. Each Choice or Length is built first and then handed
        /// to SinceVersion with SheetMetalBendNotesFontReleaseYear, and what SinceVersion returns
        /// is what goes into the list.
        /// </summary>
        private static void AddLineFontBendUpFlatPatternDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Because the factory call is nested inside SinceVersion, the key, group, label and
            // preference are fixed before the year is attached.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("bend_up_flat_pattern_style", LineFontGroup, "Bend Up, Flat Pattern - Style.", swUserPreferenceIntegerValue_e.swLineFontBendLineUpStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("bend_up_flat_pattern_thickness", LineFontGroup, "Bend Up, Flat Pattern - Thickness.", swUserPreferenceIntegerValue_e.swLineFontBendLineUpThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("bend_up_flat_pattern_custom_thickness", LineFontGroup, "Bend Up, Flat Pattern - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontBendLineUpThicknessCustom, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Mirrors the bend-up helper with the BendLineDown preferences and the same release-year
        /// constant.
        /// </summary>
        private static void AddLineFontBendDownFlatPatternDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("bend_down_flat_pattern_style", LineFontGroup, "Bend Down, Flat Pattern - Style.", swUserPreferenceIntegerValue_e.swLineFontBendLineDownStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("bend_down_flat_pattern_thickness", LineFontGroup, "Bend Down, Flat Pattern - Thickness.", swUserPreferenceIntegerValue_e.swLineFontBendLineDownThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("bend_down_flat_pattern_custom_thickness", LineFontGroup, "Bend Down, Flat Pattern - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontBendLineDownThicknessCustom, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Envelope components are gated with the same year constant as the two bend-line helpers.
        /// </summary>
        private static void AddLineFontEnvelopeComponentsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Apart from the SinceVersion wrapper and its year, these arguments follow the ungated
            // style entries.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("envelope_components_style", LineFontGroup, "Envelope Components - Style.", swUserPreferenceIntegerValue_e.swLineFontEnvelopeComponentStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("envelope_components_thickness", LineFontGroup, "Envelope Components - Thickness.", swUserPreferenceIntegerValue_e.swLineFontEnvelopeComponentThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("envelope_components_custom_thickness", LineFontGroup, "Envelope Components - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontEnvelopeComponentThicknessCustom, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// The only version-gated kind with four entries. Each of them, including the end cap, is
        /// wrapped in SinceVersion with 2017.
        /// </summary>
        private static void AddLineFontEmphasizedSectionOutlineDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The thickness and custom thickness below bind EmphasizedSection members, not
            // EmphasizedSectionOutline ones. Only this style entry uses the longer name.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("emphasized_section_outline_style", LineFontGroup, "Emphasized Section Outline - Style.", swUserPreferenceIntegerValue_e.swLineFontEmphasizedSectionOutlineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All), 2017));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("emphasized_section_outline_thickness", LineFontGroup, "Emphasized Section Outline - Thickness.", swUserPreferenceIntegerValue_e.swLineFontEmphasizedSectionThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All), 2017));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("emphasized_section_outline_custom_thickness", LineFontGroup, "Emphasized Section Outline - Custom thickness.", swUserPreferenceDoubleValue_e.swLineFontEmphasizedSectionThicknessCustom, SolidWorksDocumentKinds.All), 2017));
            // The end cap entry takes the end-cap option set like the three ungated four-entry
            // kinds, and it also carries the 2017 gate.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("emphasized_section_outline_end_cap_style", LineFontGroup, "Emphasized Section Outline - End cap style.", swUserPreferenceIntegerValue_e.swLineFontEmphasizedSectionEndCapStyle, SolidWorksPreferenceOptionSets.GetLineEndCapsOptions(), SolidWorksDocumentKinds.All), 2017));
        }

        /// <summary>
        /// Adds eight Length entries with LineThicknessGroup, split across two helpers. Their
        /// combined order runs Thin, Normal, Thick, then Thick(2) through Thick(6).
        /// </summary>
        private static void AddLineThicknessPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Adds the first six print-weight entries, from Thin through Thick(4).
            AddLineThicknessLineThicknessPrintSettingsDefinitions(definitions);
            // Adds Thick(5) and Thick(6), so it must run after the first helper to keep the list
            // in ascending order.
            AddLineThicknessLineThicknessPrintSettingsDefinitions2(definitions);
        }

        /// <summary>
        /// Every entry here is a Length bound to a PageSetupPrinter line-weight double preference.
        /// None has an option set or a version gate, and all apply to every document kind.
        /// </summary>
        private static void AddLineThicknessLineThicknessPrintSettingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Thin, Normal and Thick have no number in their keys, and the numbered keys that
            // follow start at thick_2.
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_thin", LineThicknessGroup, "Line thickness print settings - Thin.", swUserPreferenceDoubleValue_e.swPageSetupPrinterThinLineWeight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_normal", LineThicknessGroup, "Line thickness print settings - Normal.", swUserPreferenceDoubleValue_e.swPageSetupPrinterNormalLineWeight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_thick", LineThicknessGroup, "Line thickness print settings - Thick.", swUserPreferenceDoubleValue_e.swPageSetupPrinterThickLineWeight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_thick_2", LineThicknessGroup, "Line thickness print settings - Thick(2).", swUserPreferenceDoubleValue_e.swPageSetupPrinterThick2LineWeight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_thick_3", LineThicknessGroup, "Line thickness print settings - Thick(3).", swUserPreferenceDoubleValue_e.swPageSetupPrinterThick3LineWeight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_thick_4", LineThicknessGroup, "Line thickness print settings - Thick(4).", swUserPreferenceDoubleValue_e.swPageSetupPrinterThick4LineWeight, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Continues the numbered series with thick_5 and thick_6, in the same form as the entries
        /// before it.
        /// </summary>
        private static void AddLineThicknessLineThicknessPrintSettingsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Uses the same key pattern, line_thickness_print_settings_thick_N, with N taken from
            // the matching Thick(N) label and enum member.
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_thick_5", LineThicknessGroup, "Line thickness print settings - Thick(5).", swUserPreferenceDoubleValue_e.swPageSetupPrinterThick5LineWeight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("line_thickness_print_settings_thick_6", LineThicknessGroup, "Line thickness print settings - Thick(6).", swUserPreferenceDoubleValue_e.swPageSetupPrinterThick6LineWeight, SolidWorksDocumentKinds.All));
        }
    }
}
