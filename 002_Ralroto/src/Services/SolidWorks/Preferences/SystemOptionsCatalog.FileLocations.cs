/*
 * Builds preference definitions for drawing display, drawing performance, area hatch and
 * file-location settings by appending factory-made entries to a list the caller supplies. Each
 * helper appends one or more entries, and each entry pairs a snake_case key, a group constant, a
 * label and a swconst enum value with SolidWorksDocumentKinds.All. Page-level methods call their
 * section helpers in a fixed sequence, so the list ends up in page order, then section order, then
 * entry order. Some entries are wrapped in SolidWorksPreferenceFactory.SinceVersion with a
 * year-style number, and others are added unwrapped. The only state is the shared list, which
 * every method mutates in place.
 */
using System;
using System.Collections.Generic;
using swconst = SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Appends exactly one entry to the list passed in. A null list throws a
        /// NullReferenceException on the Add call, and no key is checked for a duplicate, so
        /// calling this twice adds the scale entry twice.
        /// </summary>
        private static void AddAreaHatchFillScaleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Number is used with a swUserPreferenceDoubleValue_e member, so this entry is backed
            // by a double-valued preference and not by an integer or toggle.
            definitions.Add(SolidWorksPreferenceFactory.Number("scale", AreaHatchFillGroup, "Scale.", swconst.swUserPreferenceDoubleValue_e.swDrawingAreaHatchScale, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the angle companion to the scale entry above, in the same AreaHatchFillGroup, so
        /// both hatch settings share one group in the list.
        /// </summary>
        private static void AddAreaHatchFillAngleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Angle pairs with a double-valued enum member, like Number, but is built by a
            // separate factory method, so the two kinds are not interchangeable at this call site.
            definitions.Add(SolidWorksPreferenceFactory.Angle("angle", AreaHatchFillGroup, "Angle.", swconst.swUserPreferenceDoubleValue_e.swDrawingAreaHatchAngle, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Fills the drawing display style page by running its four section helpers in order, which
        /// appends 2 + 2 + 1 + 1 = 6 entries, all in DrawingDisplayStyleGroup.
        /// </summary>
        private static void AddDrawingDisplayStylePageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The display style pair goes first, so the wireframe choice and the shaded toggle
            // lead this page's entries in the list.
            AddDrawingDisplayStyleDisplayStyleDefinitions(definitions);
            // Tangent edge entries follow the display style entries, keeping the visible choice
            // and the hide-ends toggle next to each other.
            AddDrawingDisplayStyleTangentEdgesDefinitions(definitions);
            // The two edge quality helpers come last, and each adds a single version-tagged
            // toggle.
            AddDrawingDisplayStyleEdgeQualityForWireframeAndHiddenViewsDefinitions(definitions);
            AddDrawingDisplayStyleEdgeQualityForShadedEdgeViewsDefinitions(definitions);
        }

        /// <summary>
        /// Adds one Choice and one Toggle. The two use different enum families, integer for the
        /// choice and toggle for the flag, so they are read and written through different
        /// preference kinds.
        /// </summary>
        private static void AddDrawingDisplayStyleDisplayStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Choice takes its allowed values from
            // SolidWorksPreferenceOptionSets.GetDisplayModeOptions, so the selectable values for
            // this integer preference come from that option set and not from this call.
            definitions.Add(SolidWorksPreferenceFactory.Choice("display_style_wireframe", DrawingDisplayStyleGroup, "Display style - Wireframe.", swconst.swUserPreferenceIntegerValue_e.swHiddenEdgeDisplayDefault, SolidWorksPreferenceOptionSets.GetDisplayModeOptions(), SolidWorksDocumentKinds.All));
            // The shaded style is a plain on/off toggle, unlike the wireframe entry, and it
            // carries no SinceVersion tag.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_style_shaded", DrawingDisplayStyleGroup, "Display style - Shaded.", swconst.swUserPreferenceToggle_e.swDrawingsDefaultDisplayTypeHLREdgesWhenShaded, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the tangent edge choice and its hide-ends flag, in that order, to the display style
        /// group.
        /// </summary>
        private static void AddDrawingDisplayStyleTangentEdgesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Uses GetDisplayTangentEdgesOptions, not the display mode set, so a change to one
            // option set does not affect the other choice.
            definitions.Add(SolidWorksPreferenceFactory.Choice("tangent_edges_visible", DrawingDisplayStyleGroup, "Tangent edges - Visible.", swconst.swUserPreferenceIntegerValue_e.swTangentEdgeDisplayDefault, SolidWorksPreferenceOptionSets.GetDisplayTangentEdgesOptions(), SolidWorksDocumentKinds.All));
            // Goes right after the visibility choice so the two tangent edge settings stay
            // adjacent in the list.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("tangent_edges_hide_ends", DrawingDisplayStyleGroup, "Tangent edges - Hide ends.", swconst.swUserPreferenceToggle_e.swDrawingHideEnds, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one toggle wrapped in SinceVersion with 2014; the wrapper receives the built
        /// definition and its result is what lands in the list.
        /// </summary>
        private static void AddDrawingDisplayStyleEdgeQualityForWireframeAndHiddenViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The inner Toggle call builds the definition first, and SinceVersion then takes it
            // together with 2014, so the number is attached to the finished entry.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("edge_quality_for_wireframe_and_hidden_views_high_draft_quality", DrawingDisplayStyleGroup, "Edge quality for wireframe and hidden views - High/Draft quality.", swconst.swUserPreferenceToggle_e.swEdgeQualityWireframeHiddenViews, SolidWorksDocumentKinds.All), 2014));
        }

        /// <summary>
        /// Mirrors the wireframe edge quality helper with the same 2014 number, but is bound to
        /// swEdgeQualityShadedEdgeViews.
        /// </summary>
        private static void AddDrawingDisplayStyleEdgeQualityForShadedEdgeViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Only the key, label and enum member differ from the wireframe edge quality entry;
            // group, kinds and version number are the same.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("edge_quality_for_shaded_edge_views_high_draft_quality", DrawingDisplayStyleGroup, "Edge quality for shaded edge views - High/Draft quality.", swconst.swUserPreferenceToggle_e.swEdgeQualityShadedEdgeViews, SolidWorksDocumentKinds.All), 2014));
        }

        /// <summary>
        /// Fills the drawing performance page with six entries in DrawingPerformanceGroup. Three
        /// are unwrapped, two carry 2018 and one carries 2025.
        /// </summary>
        private static void AddDrawingPerformancePageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The three unwrapped performance toggles are appended first, ahead of the
            // version-tagged entries.
            AddDrawingPerformanceShowContentsWhileDraggingDrawingViewDefinitions(definitions);
            AddDrawingPerformanceAllowAutoUpdateWhenOpeningDrawingsDefinitions(definitions);
            AddDrawingPerformanceSaveTessellatedDataForDrawingsWithShadedAnDefinitions(definitions);
            // This call and the next must stay adjacent and in this order. The toggle's label ends
            // with "more than..." and the following integer entry supplies the count that
            // completes it.
            AddDrawingPerformanceTurnOffAutomaticSolveModeAndUndoAndTurnOnNDefinitions(definitions);
            // Adds the sketch entity count that the preceding toggle's label refers to.
            AddDrawingPerformanceThisNumberOfSketchEntitiesDefinitions(definitions);
            // The last performance entry carries the highest version number on this page, 2025.
            AddDrawingPerformanceAlwaysOpenADrawingInDetailingModeDefinitions(definitions);
        }

        /// <summary>
        /// Appends one toggle for drawing view dragging, with no version tag.
        /// </summary>
        private static void AddDrawingPerformanceShowContentsWhileDraggingDrawingViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Bound to swDrawingViewShowContentsWhileDragging from the toggle enum family.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("show_contents_while_dragging_drawing_view", DrawingPerformanceGroup, "Show contents while dragging drawing view.", swconst.swUserPreferenceToggle_e.swDrawingViewShowContentsWhileDragging, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one toggle for updating views when a drawing opens, with no version tag.
        /// </summary>
        private static void AddDrawingPerformanceAllowAutoUpdateWhenOpeningDrawingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key says allow_auto_update while the enum member is
            // swAutomaticDrawingViewUpdateDefault. Keys and enum names are not derived from each
            // other, so each must be kept in step by hand.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("allow_auto_update_when_opening_drawings", DrawingPerformanceGroup, "Allow auto-update when opening drawings.", swconst.swUserPreferenceToggle_e.swAutomaticDrawingViewUpdateDefault, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one toggle for saving tessellated data, with no version tag.
        /// </summary>
        private static void AddDrawingPerformanceSaveTessellatedDataForDrawingsWithShadedAnDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key spells out "shaded_and_draft_quality_views" in full, so keys can be longer
            // than the method name suggests.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("save_tessellated_data_for_drawings_with_shaded_and_draft_quality_views", DrawingPerformanceGroup, "Save tessellated data for drawings with shaded and draft quality views.", swconst.swUserPreferenceToggle_e.swDrawingSaveShadedData, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the solve-mode toggle tagged with 2018, the same number as its companion integer
        /// entry.
        /// </summary>
        private static void AddDrawingPerformanceTurnOffAutomaticSolveModeAndUndoAndTurnOnNDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The enum member swDrawingTurnOffAutomaticSolveModeAndUndo is a toggle, so this entry
            // only switches the behaviour on or off. The threshold lives in the separate integer
            // entry.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("turn_off_automatic_solve_mode_and_undo_and_turn_on_no_solve_mode_when_drawing_view", DrawingPerformanceGroup, "Turn Off Automatic Solve Mode and Undo and turn on No Solve Mode when drawing view contains more than...", swconst.swUserPreferenceToggle_e.swDrawingTurnOffAutomaticSolveModeAndUndo, SolidWorksDocumentKinds.All), 2018));
        }

        /// <summary>
        /// Appends the threshold as an Integer entry tagged with 2018, matching the toggle it
        /// completes.
        /// </summary>
        private static void AddDrawingPerformanceThisNumberOfSketchEntitiesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Integer pairs with swDrawing_Auto_Solve_Threshold from the integer enum family, so
            // this value is a whole number, not a double like the hatch scale.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("drawing_performance_this_number_of_sketch_entities", DrawingPerformanceGroup, "This number of sketch entities.", swconst.swUserPreferenceIntegerValue_e.swDrawing_Auto_Solve_Threshold, SolidWorksDocumentKinds.All), 2018));
        }

        /// <summary>
        /// Appends one toggle tagged with 2025.
        /// </summary>
        private static void AddDrawingPerformanceAlwaysOpenADrawingInDetailingModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The only performance entry tagged with 2025; the other tagged entries on this page
            // use 2018.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("always_open_a_drawing_in_detailing_mode", DrawingPerformanceGroup, "Always open a drawing in detailing mode.", swconst.swUserPreferenceToggle_e.swDrawingOpenInDetailingMode, SolidWorksDocumentKinds.All), 2025));
        }

        /// <summary>
        /// Runs the file-related page builders in a fixed order (file locations, templates, file
        /// explorer, backup, external references), and that order sets their order in the list.
        /// </summary>
        private static void AddFilesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // File locations come first, so their many folder entries precede every other file
            // page's entries.
            AddFileLocationsPageDefinitions(definitions);
            AddTemplatesPageDefinitions(definitions);
            AddFileExplorerPageDefinitions(definitions);
            AddBackupPageDefinitions(definitions);
            AddExternalReferencesPageDefinitions(definitions);
        }

        /// <summary>
        /// Calls the numbered folder helpers from 1 to 10 in sequence. The numbers only split the
        /// folder entries into smaller methods, and the call order is what keeps the entries in the
        /// order their helpers list them.
        /// </summary>
        private static void AddFileLocationsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The first helper carries no number suffix but still runs first.
            AddFileLocationsShowFoldersForDefinitions(definitions);
            AddFileLocationsShowFoldersForDefinitions2(definitions);
            AddFileLocationsShowFoldersForDefinitions3(definitions);
            AddFileLocationsShowFoldersForDefinitions4(definitions);
            AddFileLocationsShowFoldersForDefinitions5(definitions);
            AddFileLocationsShowFoldersForDefinitions6(definitions);
            AddFileLocationsShowFoldersForDefinitions7(definitions);
            AddFileLocationsShowFoldersForDefinitions8(definitions);
            AddFileLocationsShowFoldersForDefinitions9(definitions);
            AddFileLocationsShowFoldersForDefinitions10(definitions);
        }

        /// <summary>
        /// Adds five text entries for folder paths, one of them tagged with 2019.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Text pairs with a swUserPreferenceStringValue_e member, so each folder setting is
            // held as a string.
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_referenced_documents_folders", FileLocationsGroup, "Show folders for - Referenced Documents - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsDocuments, SolidWorksDocumentKinds.All));
            // SinceVersion wraps a single entry, so entries in the same helper can carry different
            // numbers or none; here only the default save folder entry gets 2019.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_default_save_folder_folders", FileLocationsGroup, "Show folders for - Default Save Folder - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsDefaultSave, SolidWorksDocumentKinds.All), 2019));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_bend_table_template_folders", FileLocationsGroup, "Show folders for - Bend Table Template - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsBendTableTemplate, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_blocks_folders", FileLocationsGroup, "Show folders for - Blocks - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsBlocks, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_bom_templates_folders", FileLocationsGroup, "Show folders for - BOM Templates - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsBOMTemplates, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds six folder entries; only the first is version-tagged.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The family templates entry carries 2025, the highest number in the file locations
            // helpers shown here.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_family_templates_folders", FileLocationsGroup, "Show folders for - Family Templates - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsFamilyTableTemplates, SolidWorksDocumentKinds.All), 2025));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_color_swatches_folders", FileLocationsGroup, "Show folders for - Color Swatches - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsColorSwatches, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_costing_report_template_folder_folders", FileLocationsGroup, "Show folders for - Costing Report Template Folder - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsCostingReportTemplateFolder, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_costing_templates_folders", FileLocationsGroup, "Show folders for - Costing templates - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsCostingTemplates, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_custom_appearances_folders", FileLocationsGroup, "Show folders for - Custom - Appearances - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsCustomAppearances, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_custom_decals_folders", FileLocationsGroup, "Show folders for - Custom - Decals - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsCustomDecals, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds six folder entries; only the defeature rule sets entry is tagged, with 2024.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_custom_scenes_folders", FileLocationsGroup, "Show folders for - Custom - Scenes - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsCustomScenes, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_custom_property_files_folders", FileLocationsGroup, "Show folders for - Custom Property Files - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsCustomPropertyFile, SolidWorksDocumentKinds.All));
            // The 2024 tag sits on the third of six entries, so tagged and untagged entries are
            // interleaved and not sorted by number.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_defeature_rule_sets_folders", FileLocationsGroup, "Show folders for - Defeature Rule Sets - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsDefeatureRuleSets, SolidWorksDocumentKinds.All), 2024));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_design_journal_template_folders", FileLocationsGroup, "Show folders for - Design Journal Template - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsDesignJournalTemplate, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_dimension_annotation_favorites_folders", FileLocationsGroup, "Show folders for - Dimension/Annotation Favorites - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsDimensionFavorites, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_dimxpert_callout_format_file_folders", FileLocationsGroup, "Show folders for - DimXpert Callout Format File - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsTxCalloutFormatFile, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds four entries, three of them tagged (2018, 2020, 2018), which is the most tagged
        /// entries of any folder helper here.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions4(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This key and label drop the "_folders" and "- Folders" endings that most folder
            // entries use, so keys here cannot be built from a shared pattern.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_dimxpert_general_tolerance_file", FileLocationsGroup, "Show folders for - DimXpert General Tolerance File.", swconst.swUserPreferenceStringValue_e.swFileLocationsTxGeneralFileLocation, SolidWorksDocumentKinds.All), 2018));
            // Tagged with 2020, between two entries tagged 2018, which again shows that entry
            // order does not follow the version numbers.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_drawing_scale_standards_folders", FileLocationsGroup, "Show folders for - Drawing Scale Standards - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsDrawingScaleStandard, SolidWorksDocumentKinds.All), 2020));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_function_builder_segment_type_definitions_folders", FileLocationsGroup, "Show folders for - Function Builder Segment Type Definitions - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsFuncBldrSegTypeDefinitions, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_general_tables_template", FileLocationsGroup, "Show folders for - General Tables template.", swconst.swUserPreferenceStringValue_e.swFileLocationsGeneralTablesTemplate, SolidWorksDocumentKinds.All), 2018));
        }

        /// <summary>
        /// Adds six folder entries; the hatch pattern file entry is the only one tagged, with 2021.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions5(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The hatch pattern folder carries 2021 even though the area hatch scale and angle
            // entries above carry no tag.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_hatch_pattern_file_folders", FileLocationsGroup, "Show folders for - Hatch Pattern File - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsHatchPatternFile, SolidWorksDocumentKinds.All), 2021));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_hole_callout_format_file_folders", FileLocationsGroup, "Show folders for - Hole Callout Format File - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsHoleCalloutFormatFile, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_hole_table_templates_folders", FileLocationsGroup, "Show folders for - Hole Table Templates - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsHoleTableTemplates, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_hole_wizard_favorites_database_folders", FileLocationsGroup, "Show folders for - Hole Wizard Favorites Database - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsHoleWizardFavoritesDB, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_line_style_definitions_folders", FileLocationsGroup, "Show folders for - Line Style Definitions - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsLineStyleDefinitions, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_macros_folders", FileLocationsGroup, "Show folders for - Macros - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsMacros, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds six folder entries and wraps none of them in SinceVersion.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions6(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_macro_feature_files_folders", FileLocationsGroup, "Show folders for - Macro Feature Files - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsMacroFeatures, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_punch_table_template_folders", FileLocationsGroup, "Show folders for - Punch Table Template - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsPunchTableTemplate, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_revision_table_templates_folders", FileLocationsGroup, "Show folders for - Revision Table Templates - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsRevisionTableTemplates, SolidWorksDocumentKinds.All));
            // The key says search_paths while the enum member is swFileLocationsSearchPaths, and
            // the label still follows the "Show folders for - X - Folders." form.
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_search_paths_folders", FileLocationsGroup, "Show folders for - Search Paths - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsSearchPaths, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_sheet_metal_bend_line_note_file_folders", FileLocationsGroup, "Show folders for - Sheet Metal Bend Line Note File - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsBendNoteFormatFile, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_sheet_metal_bend_tables_folders", FileLocationsGroup, "Show folders for - Sheet Metal Bend Tables - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsBendTable, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds five folder entries; only the symbol library entry is tagged, with 2014.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions7(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_sheet_metal_gauge_table_folders", FileLocationsGroup, "Show folders for - Sheet Metal Gauge Table - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsSheetMetalGaugeTable, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_spelling_folders_folders", FileLocationsGroup, "Show folders for - Spelling Folders - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsSpellingFolders, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_sustainability_report_template_folder_folders", FileLocationsGroup, "Show folders for - Sustainability Report Template Folder - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsSustainabilityReportTemplateFolder, SolidWorksDocumentKinds.All));
            // Carries 2014, the lowest number used in this file, the same as the two edge quality
            // toggles.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_symbol_library_file_folders", FileLocationsGroup, "Show folders for - Symbol Library File - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsSymbolLibraryFolder, SolidWorksDocumentKinds.All), 2014));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_textures_folders", FileLocationsGroup, "Show folders for - Textures - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsTextures, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds six folder entries; the thread profiles entry is the only tagged one, with 2017.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions8(List<SolidWorksPreferenceDefinition> definitions)
        {
            // 2017 appears only on this entry among the definitions in this file.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("show_folders_for_thread_profiles_folders", FileLocationsGroup, "Show folders for - Thread Profiles - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsThreadProfiles, SolidWorksDocumentKinds.All), 2017));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_title_block_table_template_folders", FileLocationsGroup, "Show folders for - Title Block Table Template - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsTitleBlockTableTemplate, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_weld_table_template_folders", FileLocationsGroup, "Show folders for - Weld Table Template - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsWeldTableTemplate, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_weldment_cut_list_templates_folders", FileLocationsGroup, "Show folders for - Weldment Cut List Templates - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsWeldmentCutListTemplates, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_weldment_property_file_folders", FileLocationsGroup, "Show folders for - Weldment Property File - Folders.", swconst.swUserPreferenceStringValue_e.swFileLocationsWeldmentPropertyFile, SolidWorksDocumentKinds.All));
            // Ends with the 3D PDF themes entry, whose key and label omit the "Folders" ending. It
            // is bound to swFileLocationsThemeFolder and is appended untagged.
            definitions.Add(SolidWorksPreferenceFactory.Text("show_folders_for_3d_pdf_themes", FileLocationsGroup, "Show folders for - 3D PDF Themes.", swconst.swUserPreferenceStringValue_e.swFileLocationsThemeFolder, SolidWorksDocumentKinds.All));
        }
    }
}
