/*
 * Fills a list supplied by the caller with SolidWorks system-option definitions for the Colors and
 * Display areas, one factory call per option. Each Add method appends straight to that shared
 * list, so the final order of the list is the order in which these methods run.
 * AddDisplayDefinitions and AddDisplayPageDefinitions fix that order for the display pages by
 * calling their helpers one after another. Each entry is built by SolidWorksPreferenceFactory as
 * an Integer, Toggle or Choice definition holding a snake_case key, a group constant, a label, a
 * SolidWorks API preference enum member and SolidWorksDocumentKinds.All. Some entries are then
 * passed with a year to SinceVersion, and what it returns is what gets stored; nothing is
 * deduplicated, so calling a method twice adds its entries twice.
 */
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Adds six color-scheme entries, one of them through SinceVersion with 2017. The numbered
        /// suffix splits one long run of color-scheme entries into batches, so where these entries
        /// land depends on the order in which a caller invokes the 10 through 15 methods. The list
        /// must not be null, or the first Add throws.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions10(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Integer pairs the key with a member of swUserPreferenceIntegerValue_e, so the color
            // is addressed as an integer-valued SolidWorks user preference; no range or color
            // format is checked here.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sheet_metal_temporary_graphics_color", ColorsGroup, "Color scheme settings - Sheet Metal Temporary Graphics color.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsSheetMetalTemporaryGraphics, SolidWorksDocumentKinds.All));
            // Both the key and the label come from the option's wording; the enum member is the
            // part that ties the definition to the actual SolidWorks setting.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_surfaces_open_edges", ColorsGroup, "Color scheme settings - Surfaces, Open Edges.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsSurfacesOpenEdge, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_edges_in_shaded_with_edges_mode", ColorsGroup, "Color scheme settings - Edges in Shaded With Edges Mode.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsShadedEdge, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_featuremanager_design_tree_text", ColorsGroup, "Color scheme settings - FeatureManager Design Tree Text.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsTreeItemNormal, SolidWorksDocumentKinds.All));
            // The plain definition is built first, then SinceVersion receives it together with
            // 2017, and only its result is added. The enum member comes from the swGraphics
            // family, unlike the plain FeatureManager text color just above, which uses
            // swSystemColors.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_flyout_featuremanager_design_tree_text", ColorsGroup, "Color scheme settings - Flyout FeatureManager Design Tree Text.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swGraphicsTreeItemNormalColor, SolidWorksDocumentKinds.All), 2017));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_annotations_imported", ColorsGroup, "Color scheme settings - Annotations, Imported.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsImportedAnnotation, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds six more color-scheme entries, with only the last one wrapped by SinceVersion
        /// (2013); the list must again be non-null.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions11(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Imported and non-imported annotation colors are a pair split across two batches, so
            // both batches must run for the pair to be complete.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_annotations_non_imported", ColorsGroup, "Color scheme settings - Annotations, Non Imported.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsNonImportedAnnotation, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_interference_volume", ColorsGroup, "Color scheme settings - Assembly Interference Volume.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsAsmInterferenceVolume, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_hidden_edge_selection_show_color", ColorsGroup, "Color scheme settings - Hidden Edge Selection Show Color.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsHiddenEdgeSelectionShow, SolidWorksDocumentKinds.All));
            // Healthy and warning mate callout colors are added here. The error color comes from
            // AddColorsColorSchemeSettingsMateCalloutErrorDefinitions, so its position in the list
            // depends on when that method is called.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_mate_callout_healthy", ColorsGroup, "Color scheme settings - Mate Callout, Healthy.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsMateCalloutHealthy, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_mate_callout_warning", ColorsGroup, "Color scheme settings - Mate Callout, Warning.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsMateCalloutWarning, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_envelope_components", ColorsGroup, "Color scheme settings - Envelope Components.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swEnvelopeComponentColor, SolidWorksDocumentKinds.All), 2013));
        }

        /// <summary>
        /// Adds the first four of the six assembly-visualization color slots, each through
        /// SinceVersion with 2013. Slots five and six are in
        /// AddColorsColorSchemeSettingsDefinitions13, so calling 12 before 13 keeps the ordinal
        /// keys first through sixth in sequence.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions12(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The ordinal in each key matches the digit on the enum member, for example first goes
            // with swAssemblyVisualizationComponentColor1.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_visualization_first", ColorsGroup, "Color scheme settings - Assembly Visualization First.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swAssemblyVisualizationComponentColor1, SolidWorksDocumentKinds.All), 2013));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_visualization_second", ColorsGroup, "Color scheme settings - Assembly Visualization Second.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swAssemblyVisualizationComponentColor2, SolidWorksDocumentKinds.All), 2013));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_visualization_third", ColorsGroup, "Color scheme settings - Assembly Visualization Third.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swAssemblyVisualizationComponentColor3, SolidWorksDocumentKinds.All), 2013));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_visualization_fourth", ColorsGroup, "Color scheme settings - Assembly Visualization Fourth.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swAssemblyVisualizationComponentColor4, SolidWorksDocumentKinds.All), 2013));
        }

        /// <summary>
        /// Finishes the assembly-visualization slots and adds manipulator and DimXpert colors. The
        /// batch mixes SinceVersion years 2013 and 2016 with unwrapped entries, so definitions in
        /// one batch need not share a version number.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions13(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Fifth and sixth slots keep the same 2013 year as slots one to four, so all six
            // visualization colors are gated alike.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_visualization_fifth", ColorsGroup, "Color scheme settings - Assembly Visualization Fifth.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swAssemblyVisualizationComponentColor5, SolidWorksDocumentKinds.All), 2013));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_visualization_sixth", ColorsGroup, "Color scheme settings - Assembly Visualization Sixth.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swAssemblyVisualizationComponentColor6, SolidWorksDocumentKinds.All), 2013));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_manipulator_connection_point_color", ColorsGroup, "Color scheme settings - Manipulator connection point color.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swManipConnectionPointColor, SolidWorksDocumentKinds.All), 2016));
            // Key and label use the DimXpert name, while the enum keeps the swSystemColorsSwift
            // name; the constraint-state colors that follow use the same pairing.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_annotations_dimxpert", ColorsGroup, "Color scheme settings - Annotations, DimXpert.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsSwiftAnnotations, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimxpert_under_constrained", ColorsGroup, "Color scheme settings - DimXpert, Under Constrained.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsSwiftUnderConstrained, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the remaining DimXpert constraint colors, the TolAnalyst dimension color, and two
        /// entries wrapped by SinceVersion with 2017 and 2025.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions14(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimxpert_fully_constrained", ColorsGroup, "Color scheme settings - DimXpert, Fully Constrained.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsSwiftFullyConstrained, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimxpert_over_constrained", ColorsGroup, "Color scheme settings - DimXpert, Over Constrained.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsSwiftOverConstrained, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_annotations_tolanalyst_dimension", ColorsGroup, "Color scheme settings - Annotations, TolAnalyst Dimension.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsToleranceAnalysisDim, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_zone_row_column_lines", ColorsGroup, "Color scheme settings - Zone row/column lines.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swZoneLineColor, SolidWorksDocumentKinds.All), 2017));
            // Recognized and unrecognized mesh face colors are a pair split across two batches.
            // This one is added here with 2025, and its counterpart opens
            // AddColorsColorSchemeSettingsDefinitions15 with the same year.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_recognized_mesh_face", ColorsGroup, "Color scheme settings - Recognized mesh face.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swRecognizedMeshFaceColor, SolidWorksDocumentKinds.All), 2025));
        }

        /// <summary>
        /// Adds the unrecognized mesh face color, the parent and child reference-visualization
        /// colors under 2016, and the background appearance choice.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions15(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_unrecognized_mesh_face", ColorsGroup, "Color scheme settings - Unrecognized mesh face.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnrecognizedMeshFaceColor, SolidWorksDocumentKinds.All), 2025));
            // Parent maps to swRefVisualizationParentColor and child to
            // swRefVisualizationChildrenColor; both share the 2016 year, so the pair is gated
            // together.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dynamic_reference_visualization_parent", ColorsGroup, "Color scheme settings - Dynamic Reference Visualization (Parent).", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swRefVisualizationParentColor, SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dynamic_reference_visualization_child", ColorsGroup, "Color scheme settings - Dynamic Reference Visualization (Child).", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swRefVisualizationChildrenColor, SolidWorksDocumentKinds.All), 2016));
            // A Choice, not an Integer: it passes the option set returned by
            // GetColorsBackgroundAppearanceOptions, which is fetched again every time this method
            // runs. The key and label name one option, use document scene background, but the
            // definition covers the whole swColorsBackgroundAppearance setting.
            definitions.Add(SolidWorksPreferenceFactory.Choice("color_scheme_settings_background_appearance_use_document_scene_background", ColorsGroup, "Color scheme settings - Background appearance: Use document scene background.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swColorsBackgroundAppearance, SolidWorksPreferenceOptionSets.GetColorsBackgroundAppearanceOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds only the mate callout error color, the third of the healthy, warning and error set;
        /// the other two come from AddColorsColorSchemeSettingsDefinitions11.
        /// </summary>
        private static void AddColorsColorSchemeSettingsMateCalloutErrorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_mate_callout_error", ColorsGroup, "Color scheme settings -Mate Callout, Error.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsMateCalloutError, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one Toggle. Toggle takes a swUserPreferenceToggle_e member, so this is an on/off
        /// SolidWorks preference rather than an integer one.
        /// </summary>
        private static void AddColorsUseSpecifiedColorForDrawingsPaperColorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("use_specified_color_for_drawings_paper_color", ColorsGroup, "Use specified color for drawings paper color.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDrawingSheetBackgroundAsPicture, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one Toggle backed by swColorsUseShadedEdgeColor, which sits beside
        /// swSystemColorsShadedEdge, the integer color entry added in batch 10.
        /// </summary>
        private static void AddColorsUseSpecifiedColorForShadedWithEdgesModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("use_specified_color_for_shaded_with_edges_mode", ColorsGroup, "Use specified color for Shaded With Edges mode.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swColorsUseShadedEdgeColor, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one Toggle for the edit-colors switch in ColorsGroup, registered for all document
        /// kinds like every entry here.
        /// </summary>
        private static void AddColorsUseSpecifiedColorsWhenEditingPartsInAssembDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("use_specified_colors_when_editing_parts_in_assemblies", ColorsGroup, "Use specified colors when editing parts in assemblies.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swColorsUseSpecifiedEditColors, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one Toggle mapped to swUseChangedDimensions; like the other single-entry helpers,
        /// each call appends exactly one definition.
        /// </summary>
        private static void AddColorsUseSpecifiedColorForChangedDrawingDimensioDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("use_specified_color_for_changed_drawing_dimensions_on_open", ColorsGroup, "Use specified color for changed drawing dimensions on open.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swUseChangedDimensions, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a Choice over swSystemColorsEnvelopes, with options from
        /// GetSystemColorsEnvelopesOptions, wrapped by SinceVersion with 2013. SinceVersion is
        /// applied in this file to Integer, Toggle and Choice results alike.
        /// </summary>
        private static void AddColorsEnvelopesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("envelopes", ColorsGroup, "Envelopes.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemColorsEnvelopes, SolidWorksPreferenceOptionSets.GetSystemColorsEnvelopesOptions(), SolidWorksDocumentKinds.All), 2013));
        }

        /// <summary>
        /// Entry point for the display-related pages. It appends the Display, View, Selection and
        /// FeatureManager page definitions to the same list in that fixed order, so reordering
        /// these four calls reorders the catalogue.
        /// </summary>
        private static void AddDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDisplayPageDefinitions(definitions);
            AddViewPageDefinitions(definitions);
            AddSelectionPageDefinitions(definitions);
            AddFeatureManagerPageDefinitions(definitions);
        }

        /// <summary>
        /// Appends the Display page options one helper at a time, and this call order is the order
        /// of the entries in the list. Most helpers add a single definition; a few add a related
        /// pair, such as the transparency type plus slider.
        /// </summary>
        private static void AddDisplayPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDisplayHiddenEdgesDisplayedAsDefinitions(definitions);
            AddDisplayPartAssemblyTangentEdgeDisplayDefinitions(definitions);
            AddDisplayEdgeDisplayInShadedWithEdgesModeDefinitions(definitions);
            AddDisplayAssemblyTransparencyForInContextEditDefinitions(definitions);
            AddDisplayAntiAliasingDefinitions(definitions);
            AddDisplayUseShadedFaceHighlightingDefinitions(definitions);
            AddDisplayHighlightAllEdgesOfFeaturesSelectedInGraphDefinitions(definitions);
            AddDisplayDynamicHighlightFromGraphicsViewDefinitions(definitions);
            AddDisplayDisplayTemporaryAxesUponHoverOverCylindricDefinitions(definitions);
            AddDisplayShowOpenEdgesOfSurfacesInDifferentColorDefinitions(definitions);
            AddDisplayDisplayShadedPlanesDefinitions(definitions);
            AddDisplayDisplayDimensionsFlatToScreenDefinitions(definitions);
            AddDisplayDisplayDimXpertDimensionsOnTopOfModelDefinitions(definitions);
            AddDisplayDisplayNotesFlatToScreenDefinitions(definitions);
            AddDisplayDisplayReferenceTriadDefinitions(definitions);
            AddDisplayDisplayScrollbarsInGraphicsViewForPartsAndDefinitions(definitions);
            AddDisplayDisplayScrollbarsInGraphicsViewForDrawingsDefinitions(definitions);
            AddDisplayDisplayDraftQualityAmbientOcclusionDefinitions(definitions);
            AddDisplayDisplaySpeedpakGraphicsCircleDefinitions(definitions);
            AddDisplayDisplayPatternInformationTooltipsDefinitions(definitions);
            AddDisplayBreadcrumbsDefinitions(definitions);
            AddDisplayDisplayFacetFinsInMeshBrepBodiesDefinitions(definitions);
            AddDisplayAppearanceVisualStyleDefinitions(definitions);
        }

        /// <summary>
        /// Choice over swEdgesHiddenEdgeDisplay, with options from
        /// GetEdgesHiddenEdgeDisplayOptions. The key ends in _solid, the name of one option, yet
        /// the definition carries the whole option set.
        /// </summary>
        private static void AddDisplayHiddenEdgesDisplayedAsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("hidden_edges_displayed_as_solid", DisplayGroup, "Hidden edges displayed as - Solid.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swEdgesHiddenEdgeDisplay, SolidWorksPreferenceOptionSets.GetEdgesHiddenEdgeDisplayOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Same pattern for tangent edges: the key names the as-visible option, while the Choice
        /// carries every option from GetEdgesTangentEdgeDisplayOptions.
        /// </summary>
        private static void AddDisplayPartAssemblyTangentEdgeDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("part_assembly_tangent_edge_display_as_visible", DisplayGroup, "Part/Assembly tangent edge display - As visible.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swEdgesTangentEdgeDisplay, SolidWorksPreferenceOptionSets.GetEdgesTangentEdgeDisplayOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the shaded-with-edges display Choice, then its thin-parts Toggle. The Toggle key
        /// extends the Choice key, and only the Toggle goes through SinceVersion (2014).
        /// </summary>
        private static void AddDisplayEdgeDisplayInShadedWithEdgesModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("edge_display_in_shaded_with_edges_mode_hlr", DisplayGroup, "Edge display in shaded with edges mode - HLR.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swEdgesShadedModeDisplay, SolidWorksPreferenceOptionSets.GetEdgesShadedModeDisplayOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("edge_display_in_shaded_with_edges_mode_hlr_optimize_for_thin_parts", DisplayGroup, "Edge display in shaded with edges mode - HLR - Optimize for thin parts.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swEdgesShadedModeDisplayOptimizeForThinParts, SolidWorksDocumentKinds.All), 2014));
        }

        /// <summary>
        /// Adds two entries that belong together: a Choice for the transparency type and an Integer
        /// for the slider amount. They are backed by the neighbouring members
        /// swEdgesInContextEditTransparencyType and swEdgesInContextEditTransparency.
        /// </summary>
        private static void AddDisplayAssemblyTransparencyForInContextEditDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("assembly_transparency_for_in_context_edit_selection_box", DisplayGroup, "Assembly transparency for in context edit - < selection box>.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swEdgesInContextEditTransparencyType, SolidWorksPreferenceOptionSets.GetInContextEditTransparencyTypeOptions(), SolidWorksDocumentKinds.All));
            // The slider amount is a plain Integer definition, and no bounds are passed here.
            definitions.Add(SolidWorksPreferenceFactory.Integer("assembly_transparency_for_in_context_edit_slider", DisplayGroup, "Assembly transparency for in context edit - < slider>.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swEdgesInContextEditTransparency, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Anti-aliasing is a Choice, not a Toggle, so its allowed values are whatever
        /// GetSystemOptionDisplayAntiAliasingOptions returns.
        /// </summary>
        private static void AddDisplayAntiAliasingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("anti_aliasing", DisplayGroup, "Anti-aliasing.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSystemOptionDisplayAntiAliasing, SolidWorksPreferenceOptionSets.GetSystemOptionDisplayAntiAliasingOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one Toggle in DisplayGroup; from here on, the Display page helpers use DisplayGroup
        /// instead of ColorsGroup.
        /// </summary>
        private static void AddDisplayUseShadedFaceHighlightingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("use_shaded_face_highlighting", DisplayGroup, "Use shaded face highlighting.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swUseShadedFaceHighlight, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one Toggle backed by swEdgesHighlightFeatureEdges.
        /// </summary>
        private static void AddDisplayHighlightAllEdgesOfFeaturesSelectedInGraphDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("highlight_all_edges_of_features_selected_in_graphics_view", DisplayGroup, "Highlight all edges of features selected in graphics view.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swEdgesHighlightFeatureEdges, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one Toggle backed by swEdgesDynamicHighlight, with no version wrapping.
        /// </summary>
        private static void AddDisplayDynamicHighlightFromGraphicsViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("dynamic_highlight_from_graphics_view", DisplayGroup, "Dynamic highlight from graphics view.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swEdgesDynamicHighlight, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The Toggle is wrapped by SinceVersion with 2022, while the toggles around it are added
        /// unwrapped.
        /// </summary>
        private static void AddDisplayDisplayTemporaryAxesUponHoverOverCylindricDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("display_temporary_axes_upon_hover_over_cylindrical_faces", DisplayGroup, "Display temporary axes upon hover over cylindrical faces.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayTempAxesOnMouseHover, SolidWorksDocumentKinds.All), 2022));
        }

        private static void AddDisplayShowOpenEdgesOfSurfacesInDifferentColorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This Toggle is the display switch whose color lives in the separate
            // color_scheme_settings_surfaces_open_edges Integer entry from batch 10.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("show_open_edges_of_surfaces_in_different_color", DisplayGroup, "Show open edges of surfaces in different color.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swEdgesOpenEdgesDifferentColor, SolidWorksDocumentKinds.All));
        }

        private static void AddDisplayDisplayShadedPlanesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Adds one unwrapped Toggle backed by swEdgesDisplayShadedPlanes.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_shaded_planes", DisplayGroup, "Display shaded planes.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swEdgesDisplayShadedPlanes, SolidWorksDocumentKinds.All));
        }

        private static void AddDisplayDisplayDimensionsFlatToScreenDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Dimensions and notes each get their own flat-to-screen Toggle; this helper handles
            // dimensions only.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_dimensions_flat_to_screen", DisplayGroup, "Display dimensions flat to screen.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayDimensionsFlatToScreen, SolidWorksDocumentKinds.All));
        }

        private static void AddDisplayDisplayDimXpertDimensionsOnTopOfModelDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Toggle wrapped by SinceVersion with 2024 and backed by
            // swDispDimXpertDimOnTopOfModel.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("display_dimxpert_dimensions_on_top_of_model", DisplayGroup, "Display DimXpert dimensions on top of model.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDispDimXpertDimOnTopOfModel, SolidWorksDocumentKinds.All), 2024));
        }

        private static void AddDisplayDisplayNotesFlatToScreenDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The notes counterpart of the flat-to-screen dimensions Toggle, backed by
            // swDisplayNotesFlatToScreen.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_notes_flat_to_screen", DisplayGroup, "Display notes flat to screen.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayNotesFlatToScreen, SolidWorksDocumentKinds.All));
        }

        private static void AddDisplayDisplayReferenceTriadDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Adds one unwrapped Toggle backed by swDisplayReferenceTriad.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_reference_triad", DisplayGroup, "Display reference triad.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayReferenceTriad, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Parts-and-assemblies scrollbar Toggle, wrapped by SinceVersion with 2019. The drawings
        /// scrollbar entry comes from a separate helper that AddDisplayPageDefinitions calls right
        /// after this one.
        /// </summary>
        private static void AddDisplayDisplayScrollbarsInGraphicsViewForPartsAndDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("display_scrollbars_in_graphics_view_for_parts_and_assemblies", DisplayGroup, "Display scrollbars in graphics view for parts and assemblies.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayScrollbarsInGraphicsViewPartsAndAssemblies, SolidWorksDocumentKinds.All), 2019));
        }
    }
}
