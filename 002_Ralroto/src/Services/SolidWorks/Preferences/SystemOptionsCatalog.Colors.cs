/*
 * Builds catalog entries for the Hole Wizard and Colors system options by appending them to a list
 * the caller supplies. Each helper creates its entries with SolidWorksPreferenceFactory, using
 * Toggle for swUserPreferenceToggle_e settings, Choice for integer settings that have an option
 * set, and Integer for plain integer settings. Some entries are wrapped in SinceVersion with a
 * number. AddColorsDefinitions enters the Colors part through AddColorsPageDefinitions, which
 * calls its helpers in a fixed order, so the list order follows the call order. None of the
 * helpers return a value or check for duplicates; they only call Add.
 */
using ralroto.Models.SolidWorks.Preferences;
using swconst = SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Adds one toggle to HoleWizardGroup. It is not wrapped in SinceVersion, unlike the other
        /// Hole Wizard helpers here, so it reaches the caller's list as Toggle built it. Passing a
        /// null list throws NullReferenceException at the Add call.
        /// </summary>
        private static void AddHoleWizardMakeThisFolderTheDefaultSearchLocationForTDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key string, the label and the swUseFolderAsDefaultSearchLocation enum member are
            // fixed together in this one call. Changing the key changes the identity the entry is
            // known by in the list, even if the enum member stays the same.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("make_this_folder_the_default_search_location_for_toolbox_components", HoleWizardGroup, "Make this folder the default search location for Toolbox components.", swconst.swUserPreferenceToggle_e.swUseFolderAsDefaultSearchLocation, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one toggle, wrapped in SinceVersion with the argument 2016, to the shared list.
        /// </summary>
        private static void AddHoleWizardToolboxTaskPaneDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // SinceVersion takes the finished Toggle definition as its first argument, so the
            // Toggle call runs first and its result is then wrapped.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("toolbox_task_pane_display_toolbox_favorites_folder", HoleWizardGroup, "Toolbox Task Pane - Display Toolbox Favorites folder.", swconst.swUserPreferenceToggle_e.swShowToolboxFavoritesFolder, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Appends one SinceVersion-wrapped toggle for concentric-mate rotation locking, filed
        /// under HoleWizardGroup.
        /// </summary>
        private static void AddHoleWizardToolboxMatesDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key spells out the label, while the enum member swLockRotationConcentricMates is
            // shorter. When looking for an entry by its setting, search for the enum member, not
            // the key.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("toolbox_mates_lock_rotation_of_new_concentric_mates_to_toolbox_components", HoleWizardGroup, "Toolbox Mates - Lock rotation of new concentric mates to Toolbox components.", swconst.swUserPreferenceToggle_e.swLockRotationConcentricMates, SolidWorksDocumentKinds.All), 2019));
        }

        /// <summary>
        /// Despite its repeated name, this helper adds one entry: the toggle keyed
        /// "hole_wizard_settings", wrapped in SinceVersion with 2018.
        /// </summary>
        private static void AddHoleWizardHoleWizardSettingsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The short key and label "hole_wizard_settings" are bound to
            // swTransferHoleWizardSizeComboBoxSettings. The enum name carries more detail than the
            // key, so the key does not tell you which setting is read or written.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("hole_wizard_settings", HoleWizardGroup, "Hole Wizard settings.", swconst.swUserPreferenceToggle_e.swTransferHoleWizardSizeComboBoxSettings, SolidWorksDocumentKinds.All), 2018));
        }

        /// <summary>
        /// Adds the DELMIA data toggle under HoleWizardGroup, wrapped in SinceVersion with 2020,
        /// for all document kinds.
        /// </summary>
        private static void AddHoleWizardIncludeDataForDelmiaApplicationsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // As in every call in this file, the last argument to the inner factory call is
            // SolidWorksDocumentKinds.All, so no entry here is limited to a single document kind.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("include_data_for_delmia_applications", HoleWizardGroup, "Include data for DELMIA applications.", swconst.swUserPreferenceToggle_e.swIncludeDataForDelmia, SolidWorksDocumentKinds.All), 2020));
        }

        /// <summary>
        /// Entry point for the Colors entries. It forwards the same list to
        /// AddColorsPageDefinitions, so everything it adds is appended after whatever the caller
        /// already put in the list.
        /// </summary>
        private static void AddColorsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // A single delegation. Calling AddColorsDefinitions twice on the same list adds every
            // Colors entry twice, because List.Add does not reject duplicates.
            AddColorsPageDefinitions(definitions);
        }

        /// <summary>
        /// Runs the Colors helpers in a fixed sequence: the icon color and background choices, the
        /// current scheme choice, fifteen numbered scheme-settings helpers, then helpers for the
        /// mate callout error, paper color, shaded-with-edges, in-context editing, changed drawing
        /// dimensions and envelopes. Reordering these lines reorders the resulting list.
        /// </summary>
        private static void AddColorsPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The icon color choice goes in first, so it comes before every color-scheme integer.
            AddColorsIconColorNotSupportedInSolidworksDesignConDefinitions(definitions);
            // Background comes second and, like the icon color entry, is a Choice rather than an
            // Integer.
            AddColorsBackgroundDefinitions(definitions);
            // The current color scheme choice comes before the per-item scheme colors that the
            // following helpers append.
            AddColorsCurrentColorSchemeDefinitions(definitions);
            AddColorsColorSchemeSettingsDefinitions(definitions);
            // The numbered suffixes carry no meaning of their own. Each numbered helper holds the
            // next few scheme-settings entries, roughly five or six at a time, and the numbers
            // only fix the order of appending.
            AddColorsColorSchemeSettingsDefinitions2(definitions);
            AddColorsColorSchemeSettingsDefinitions3(definitions);
            AddColorsColorSchemeSettingsDefinitions4(definitions);
            AddColorsColorSchemeSettingsDefinitions5(definitions);
            AddColorsColorSchemeSettingsDefinitions6(definitions);
            AddColorsColorSchemeSettingsDefinitions7(definitions);
            AddColorsColorSchemeSettingsDefinitions8(definitions);
            AddColorsColorSchemeSettingsDefinitions9(definitions);
            AddColorsColorSchemeSettingsDefinitions10(definitions);
            AddColorsColorSchemeSettingsDefinitions11(definitions);
            AddColorsColorSchemeSettingsDefinitions12(definitions);
            AddColorsColorSchemeSettingsDefinitions13(definitions);
            AddColorsColorSchemeSettingsDefinitions14(definitions);
            AddColorsColorSchemeSettingsDefinitions15(definitions);
            // After the fifteenth numbered helper, the named helpers append the remaining Colors
            // entries, starting with the mate callout error entry.
            AddColorsColorSchemeSettingsMateCalloutErrorDefinitions(definitions);
            AddColorsUseSpecifiedColorForDrawingsPaperColorDefinitions(definitions);
            AddColorsUseSpecifiedColorForShadedWithEdgesModeDefinitions(definitions);
            AddColorsUseSpecifiedColorsWhenEditingPartsInAssembDefinitions(definitions);
            AddColorsUseSpecifiedColorForChangedDrawingDimensioDefinitions(definitions);
            // Envelopes is the last helper called, so its entries end up at the tail of the Colors
            // part of the list.
            AddColorsEnvelopesDefinitions(definitions);
        }

        /// <summary>
        /// Adds the icon color choice. Its option list comes from
        /// SolidWorksPreferenceOptionSets.GetSystemColorsIconColorOptions, and the whole entry is
        /// wrapped in SinceVersion with 2016.
        /// </summary>
        private static void AddColorsIconColorNotSupportedInSolidworksDesignConDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Choice takes an extra argument that Integer does not: the option set produced by a
            // SolidWorksPreferenceOptionSets call. Here that argument comes between the enum
            // member and the document kinds.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("icon_color_not_supported_in_solidworks_design_connected_to_the_3dexperience_platform", ColorsGroup, "Icon color (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).", swconst.swUserPreferenceIntegerValue_e.swSystemColorsIconColor, SolidWorksPreferenceOptionSets.GetSystemColorsIconColorOptions(), SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Adds the Background choice under ColorsGroup, bound to swSystemColorsBackground and
        /// wrapped in SinceVersion with 2016.
        /// </summary>
        private static void AddColorsBackgroundDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The option set here comes from GetInterfaceBrightnessThemeOptions rather than from a
            // method named after system colors. The choices offered for this entry are therefore
            // whatever that method returns.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("background", ColorsGroup, "Background.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsBackground, SolidWorksPreferenceOptionSets.GetInterfaceBrightnessThemeOptions(), SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Adds the current color scheme choice, wrapped in SinceVersion with 2013. Its options
        /// come from GetSystemColorsCurrentColorSchemeOptions.
        /// </summary>
        private static void AddColorsCurrentColorSchemeDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // This is the only entry in the file that passes 2013 to SinceVersion. The other
            // wrapped entries use values from 2016 to 2024.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("current_color_scheme", ColorsGroup, "Current color scheme.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsCurrentColorScheme, SolidWorksPreferenceOptionSets.GetSystemColorsCurrentColorSchemeOptions(), SolidWorksDocumentKinds.All), 2013));
        }

        /// <summary>
        /// Appends six Integer entries for viewport background, the two gradient colors, dynamic
        /// highlight, highlight and selected item 1. None of them is wrapped in SinceVersion.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Integer entries take no option set. Each one pairs a key and a label with a
            // swUserPreferenceIntegerValue_e member, and the value stays an unconstrained integer
            // as far as this call shows.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_viewport_background", ColorsGroup, "Color scheme settings - Viewport Background.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsViewportBackground, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_top_gradient_color", ColorsGroup, "Color scheme settings - Top Gradient Color.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsTopGradientColor, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_bottom_gradient_color", ColorsGroup, "Color scheme settings - Bottom Gradient Color.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsBottomGradientColor, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dynamic_highlight", ColorsGroup, "Color scheme settings - Dynamic Highlight.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDynamicHighlight, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_highlight", ColorsGroup, "Color scheme settings - Highlight.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsHighlight, SolidWorksDocumentKinds.All));
            // Selected item 1 closes this helper. Items 2 to 6 continue in the next helper, so the
            // selected-item entries stay next to each other in the list.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_item_1", ColorsGroup, "Color scheme settings - Selected Item 1.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSelectedItem1, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends selected items 2 to 6. Items 2 to 4 are plain Integer entries; items 5 and 6 are
        /// wrapped in SinceVersion with 2021.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions2(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_item_2", ColorsGroup, "Color scheme settings - Selected Item 2.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSelectedItem2, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_item_3", ColorsGroup, "Color scheme settings - Selected Item 3.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSelectedItem3, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_item_4", ColorsGroup, "Color scheme settings - Selected Item 4.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSelectedItem4, SolidWorksDocumentKinds.All));
            // Within one helper, wrapping is decided entry by entry, so plain and
            // SinceVersion-wrapped definitions can sit side by side in the same group.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_item_5", ColorsGroup, "Color scheme settings - Selected Item 5.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSelectedItem5, SolidWorksDocumentKinds.All), 2021));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_item_6", ColorsGroup, "Color scheme settings - Selected Item 6.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSelectedItem6, SolidWorksDocumentKinds.All), 2021));
        }

        /// <summary>
        /// Appends measure highlight, missing-reference selection, selected shaded face and the
        /// first three drawing colors (paper, background, visible model edges) as plain Integer
        /// entries.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions3(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key says "measure_highlight" but the bound member is
            // swSystemColorsMeasureSelection. The label starts with "Color Scheme" in capitals,
            // unlike its neighbours, while the key stays lowercase.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_measure_highlight", ColorsGroup, "Color Scheme settings - Measure Highlight.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsMeasureSelection, SolidWorksDocumentKinds.All));
            // The key "selected_item_missing_reference" is bound to swSystemColorsGhostSelColor.
            // The names do not line up, so find this entry by its key rather than by the member
            // name.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_item_missing_reference", ColorsGroup, "Color scheme settings - Selected Item Missing Reference.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsGhostSelColor, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_selected_face_shaded", ColorsGroup, "Color scheme settings - Selected Face, Shaded.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSelectedFaceShaded, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_paper_color", ColorsGroup, "Color scheme settings - Drawings, Paper Color.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsPaper, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_background", ColorsGroup, "Color scheme settings - Drawings, Background.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsBackground, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_visible_model_edges", ColorsGroup, "Color scheme settings - Drawings, Visible Model Edges.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsVisibleModelEdge, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Continues the drawing colors: hidden edges, SpeedPak edges, tangent edges and changed
        /// dimensions as plain Integer entries, then modified BOM cells wrapped in SinceVersion
        /// with 2023.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions4(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_hidden_model_edges", ColorsGroup, "Color scheme settings - Drawings, Hidden Model Edges.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsHiddenModelEdge, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_model_edges_speedpak", ColorsGroup, "Color scheme settings - Drawings, Model Edges (SpeedPak).", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsSpeedPakModelEdge, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_model_tangent_edges", ColorsGroup, "Color scheme settings - Drawings, Model Tangent Edges.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsModelTangentEdges, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_changed_dimensions", ColorsGroup, "Color scheme settings - Drawings, Changed dimensions.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsChangedDimensions, SolidWorksDocumentKinds.All));
            // This entry is bound to swBomOverriddenCellValueColor, which is not a swSystemColors
            // member, but it sits under ColorsGroup and uses the same "Color scheme settings"
            // label prefix as the rest.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_modified_cells_bom", ColorsGroup, "Color scheme settings - Drawings, Modified Cells (BOM).", swconst.swUserPreferenceIntegerValue_e.swBomOverriddenCellValueColor, SolidWorksDocumentKinds.All), 2023));
        }

        /// <summary>
        /// Starts with overridden drawing dimensions, wrapped in SinceVersion with 2024, then adds
        /// five plain Integer entries for imported, driven, dangling, not-marked and design-table
        /// dimension colors.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions5(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // 2024 is the highest value passed to SinceVersion in this file, and it is bound to
            // swDimOverriddenCellValueColor.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_drawings_overridden_dimensions", ColorsGroup, "Color scheme settings - Drawings, Overridden Dimensions.", swconst.swUserPreferenceIntegerValue_e.swDimOverriddenCellValueColor, SolidWorksDocumentKinds.All), 2024));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimensions_imported_driving", ColorsGroup, "Color scheme settings - Dimensions, Imported (Driving).", swconst.swUserPreferenceIntegerValue_e.swSystemColorsImportedDrivingAnnotation, SolidWorksDocumentKinds.All));
            // The key and label say "Non Imported (Driven)" while the bound member is
            // swSystemColorsImportedDrivenAnnotation. Key and member name differ here too, so
            // match on the member name, not the key text.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimensions_non_imported_driven", ColorsGroup, "Color scheme settings - Dimensions, Non Imported (Driven).", swconst.swUserPreferenceIntegerValue_e.swSystemColorsImportedDrivenAnnotation, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimensions_dangling", ColorsGroup, "Color scheme settings - Dimensions, Dangling.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDanglingDimension, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimensions_not_marked_for_drawing", ColorsGroup, "Color scheme settings - Dimensions, Not Marked for Drawing.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDimsNotMarkedForDrawing, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_dimensions_controlled_by_design_table", ColorsGroup, "Color scheme settings - Dimensions, Controlled by Design Table.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsDTDim, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the graphical annotations color, wrapped in SinceVersion with 2018, followed by
        /// text and four sketch-state colors as plain Integer entries.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions6(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Bound to swGraphicalAnnotationsColor, a member outside the swSystemColors naming
            // used by its plain neighbours, and wrapped separately from them.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_graphical_annotations", ColorsGroup, "Color scheme settings - Graphical Annotations.", swconst.swUserPreferenceIntegerValue_e.swGraphicalAnnotationsColor, SolidWorksDocumentKinds.All), 2018));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_text", ColorsGroup, "Color scheme settings - Text.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsText, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_over_defined", ColorsGroup, "Color scheme settings - Sketch, Over Defined.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSketchOverDefined, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_fully_defined", ColorsGroup, "Color scheme settings - Sketch, Fully Defined.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSketchFullyDefined, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_under_defined", ColorsGroup, "Color scheme settings - Sketch, Under Defined.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSketchUnderDefined, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_invalid_geometry", ColorsGroup, "Color scheme settings - Sketch, Invalid Geometry.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSketchInvalidGeometry, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends two plain sketch-state colors, then shaded contours (2017) and exploded sketch
        /// (2023), both SinceVersion-wrapped, and ends with the minor grid-line color.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions7(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_not_solved", ColorsGroup, "Color scheme settings - Sketch, Not Solved.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSketchNotSolved, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_inactive", ColorsGroup, "Color scheme settings - Sketch, Inactive.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsSketchInactive, SolidWorksDocumentKinds.All));
            // The SinceVersion value is written after the inner Integer call's closing
            // parenthesis, so the wrapper's argument is easy to misread as an Integer argument
            // when editing these lines.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_shaded_contours", ColorsGroup, "Color scheme settings - Sketch, Shaded Contours.", swconst.swUserPreferenceIntegerValue_e.swShadedSketchContourColor, SolidWorksDocumentKinds.All), 2017));
            // Exploded sketch is bound to swSketchExplodedColor. It sits among the sketch-state
            // entries but comes from outside the swSystemColors member names.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_sketch_exploded", ColorsGroup, "Color scheme settings - Sketch, Exploded.", swconst.swUserPreferenceIntegerValue_e.swSketchExplodedColor, SolidWorksDocumentKinds.All), 2023));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_grid_lines_minor", ColorsGroup, "Color scheme settings - Grid Lines, Minor.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsGridLinesMinor, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends six plain Integer entries: major grid lines, construction geometry, three
        /// assembly edit colors and inactive entities.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions8(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Major grid lines open this helper right after minor grid lines closed the previous
            // one, so the two grid entries stay next to each other in the list.
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_grid_lines_major", ColorsGroup, "Color scheme settings - Grid Lines, Major.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsGridLinesMajor, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_construction_geometry", ColorsGroup, "Color scheme settings - Construction Geometry.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsConstructionGeometry, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_edit_part", ColorsGroup, "Color scheme settings - Assembly, Edit Part.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsAssemblyEditPart, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_hidden_lines_of_edit_part", ColorsGroup, "Color scheme settings - Assembly, Hidden Lines of Edit Part.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsAssemblyEditPartHiddenLines, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_assembly_non_edit_parts", ColorsGroup, "Color scheme settings - Assembly, Non-Edit Parts.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsAssemblyNonEditPart, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_inactive_entities", ColorsGroup, "Color scheme settings - Inactive Entities.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsInactiveEntity, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends inactive handles and the two temporary-graphics colors as plain Integer entries,
        /// then the add-material and remove-material colors, each wrapped in SinceVersion with
        /// 2016.
        /// </summary>
        private static void AddColorsColorSchemeSettingsDefinitions9(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_inactive_handles", ColorsGroup, "Color scheme settings - Inactive Handles.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsInactiveHandles, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_temporary_graphics", ColorsGroup, "Color scheme settings - Temporary Graphics.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsTemporaryGraphics, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Integer("color_scheme_settings_temporary_graphics_shaded", ColorsGroup, "Color scheme settings - Temporary Graphics, Shaded.", swconst.swUserPreferenceIntegerValue_e.swSystemColorsTemporaryGraphicsShaded, SolidWorksDocumentKinds.All));
            // The add-material and remove-material labels use " - " where the neighbouring shaded
            // entry uses a comma. These two are bound to swTempGraphics members rather than
            // swSystemColors members.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_temporary_graphics_add_material", ColorsGroup, "Color scheme settings - Temporary Graphics - Add Material.", swconst.swUserPreferenceIntegerValue_e.swTempGraphicsAddMaterialColor, SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("color_scheme_settings_temporary_graphics_remove_material", ColorsGroup, "Color scheme settings - Temporary Graphics - Remove Material.", swconst.swUserPreferenceIntegerValue_e.swTempGraphicsRemoveMaterialColor, SolidWorksDocumentKinds.All), 2016));
        }
    }
}
