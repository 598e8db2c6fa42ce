/*
 * Builds part of a preference catalog by adding SolidWorksPreferenceDefinition entries to a list
 * that the caller owns. Each entry combines a snake_case key, a group constant, an English
 * description and a swconst user-preference enum member through a SolidWorksPreferenceFactory
 * method. The factory kind always matches the enum family: Text goes with string values, Toggle
 * with toggles, Integer and Choice with integer values, and Number with double values.
 * AddFileLocationDefinitions fills the file-location group. AddMiscellaneousDefinitions goes
 * through three page methods to small helpers that each add one entry. Nothing is returned, the
 * list order follows the call order, and every entry shown applies to SolidWorksDocumentKinds.All.
 */
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;
using swconst = SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Adds six Text definitions under FileLocationsGroup in the order written. The method
        /// neither clears nor reads the list it is given, so calling it twice adds all six entries
        /// twice. Each value is a single string that can hold several folders joined by ';'. For
        /// example, two folders are stored as "A;B" in one entry. No splitting is done here.
        /// </summary>
        private static void AddFileLocationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key is the catalog's own name for this entry, and the swconst member picks the
            // SolidWorks setting. Change the two together, because changing only the key renames
            // the entry without moving it to another setting.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "document_templates_folders",
                FileLocationsGroup,
                "Folders searched for document templates. Multiple folders are separated by ';'.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsDocumentTemplates,
                SolidWorksDocumentKinds.All));

            // This entry concerns drawing sheet formats, yet it carries
            // SolidWorksDocumentKinds.All like every other entry in this file, not a drawing-only
            // kind.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "sheet_format_folders",
                FileLocationsGroup,
                "Folders searched for drawing sheet formats. Multiple folders are separated by ';'.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsSheetFormat,
                SolidWorksDocumentKinds.All));

            // This is the same pattern as the two entries above: Text factory, FileLocationsGroup,
            // a swUserPreferenceStringValue_e member and a ';'-joined folder list as one string
            // value.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "material_database_folders",
                FileLocationsGroup,
                "Folders searched for material databases. Multiple folders are separated by ';'.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsMaterialDatabases,
                SolidWorksDocumentKinds.All));

            // This is the fourth file-location entry. Its key ends in "_folders" like its
            // siblings, which tells callers the value may hold several ';'-separated paths.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "drafting_standard_folders",
                FileLocationsGroup,
                "Folders searched for drafting standard files. Multiple folders are separated by ';'.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsDraftingStandard,
                SolidWorksDocumentKinds.All));

            // The description says the folders are "used by" rather than "searched for", but the
            // stored value has the same form as the other entries here: one string that may hold
            // several paths joined by ';'.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "design_library_folders",
                FileLocationsGroup,
                "Folders used by the Design Library. Multiple folders are separated by ';'.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsDesignLibrary,
                SolidWorksDocumentKinds.All));

            // This is the last of the six file-location entries, so it sits at the end of the
            // group's block in the list.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "weldment_profile_folders",
                FileLocationsGroup,
                "Folders searched for weldment profiles. Multiple folders are separated by ';'.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsWeldmentProfiles,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the entry point for the miscellaneous group. It calls the three page methods in
        /// a fixed order. The miscellaneous entries therefore follow whatever the caller added
        /// earlier, page 1 first, then page 2, then page 3.
        /// </summary>
        private static void AddMiscellaneousDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Page 1 must run first: its entries come before those of pages 2 and 3, and moving
            // this call would move all of them in the list.
            AddMiscellaneousPageDefinitions(definitions);
            // Page 2 continues directly after the last page 1 entry, the clearance display option.
            AddMiscellaneousPageDefinitions2(definitions);
            // Page 3 runs last, so its entries end the miscellaneous block.
            AddMiscellaneousPageDefinitions3(definitions);
        }

        /// <summary>
        /// Page 1 makes 32 helper calls, and each one adds exactly one definition, so this page
        /// adds 32 entries. Swapping two calls swaps the two entries in the catalog.
        /// </summary>
        private static void AddMiscellaneousPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Toggle entries come first. The first Integer entry, the undo step maximum, is the
            // third one added.
            AddMiscellaneousEditDesignTableInSeparateWindowDefinitions(definitions);
            AddMiscellaneousNotifySnlnotObtainedForEdrawingsSaveDefinitions(definitions);
            AddMiscellaneousUndoStepsMaximumDefinitions(definitions);
            AddMiscellaneousAutomaticDrawingViewUpdateForceOffDefinitions(definitions);
            AddMiscellaneousDrawingAutomaticModelDimPlacementDefinitions(definitions);
            // The denominator helper runs before the numerator helper, so the denominator entry
            // sits first in the list.
            AddMiscellaneousDrawingDefaultSheetScaleDenominatorDefinitions(definitions);
            AddMiscellaneousDrawingDefaultSheetScaleNumeratorDefinitions(definitions);
            AddMiscellaneousDrawingDisplayViewBordersDefinitions(definitions);
            AddMiscellaneousDynamicDrawingViewActivationDefinitions(definitions);
            AddMiscellaneousDrawingPrintCrosshatchOutOfDateViewsDefinitions(definitions);
            AddMiscellaneousDrawingViewSmoothDynamicMotionDefinitions(definitions);
            // From here through the weld path selection call, there are ten system-colour helpers
            // in a row. All of them are Integer entries, so they stay next to each other in the
            // list.
            AddMiscellaneousSystemColorsActiveSelectionListBoxDefinitions(definitions);
            AddMiscellaneousSystemColorsCrossHairDefinitions(definitions);
            AddMiscellaneousSystemColorsDrawingsLockedFocusDefinitions(definitions);
            AddMiscellaneousSystemColorsDrawingsSheetBorderDefinitions(definitions);
            AddMiscellaneousSystemColorsDrawingsViewBorderDefinitions(definitions);
            AddMiscellaneousSystemColorsNoteEditHandleDefinitions(definitions);
            AddMiscellaneousSystemColorsNoteHandleDefinitions(definitions);
            AddMiscellaneousSystemColorsTemporarySketchDraggingDefinitions(definitions);
            AddMiscellaneousSystemColorsTreeViewBackgroundDefinitions(definitions);
            AddMiscellaneousSystemColorsWeldPathSelectionDefinitions(definitions);
            // After the colour block come display, edge and performance toggles. The integer
            // draft-quality entry and the rebuild choice sit among them in call order.
            AddMiscellaneousDisplayVirtualSharpsDefinitions(definitions);
            AddMiscellaneousDisplayMissingRefsWhenEditFeatureDefinitions(definitions);
            AddMiscellaneousEdgesShadedEdgesDifferentColorDefinitions(definitions);
            AddMiscellaneousPerformanceDynamicUpdateOnMoveDefinitions(definitions);
            AddMiscellaneousPerformanceWin95ZoomClippingDefinitions(definitions);
            AddMiscellaneousPerformanceViewsToDraftQualityDefinitions(definitions);
            AddMiscellaneousRebuildOnActivationDefinitions(definitions);
            // These last four page 1 calls add the clearance toggles. They stay together in this
            // order: show ignored, ignore equal, subassembly as component, display option.
            AddMiscellaneousClearanceShowIgnoredDefinitions(definitions);
            AddMiscellaneousClearanceIgnoreEqualDefinitions(definitions);
            AddMiscellaneousClearanceSubAssyAsCompDefinitions(definitions);
            AddMiscellaneousClearanceDisplayOptionDefinitions(definitions);
        }

        /// <summary>
        /// Page 2 adds its entries after all 32 from page 1. It starts with two toggles, then two
        /// Text entries for routing libraries. After that come the feature-manager, drawing-view,
        /// BOM and large-assembly helpers, in the order written.
        /// </summary>
        private static void AddMiscellaneousPageDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This is the first page 2 entry, a toggle. Its helper follows the same single-Add
            // pattern as page 1.
            AddMiscellaneousIncontextFeatureHolderVisibilityDefinitions(definitions);
            AddMiscellaneousWarnSavingReferencedDocDefinitions(definitions);
            // The two routing library helpers add Text entries under MiscellaneousGroup, so they
            // sit in the miscellaneous block, not next to the six file-location entries.
            AddMiscellaneousFileLocationsRouteCableLibraryDefinitions(definitions);
            AddMiscellaneousFileLocationsRouteCoveringLibraryDefinitions(definitions);

            // The blank line above has no effect: this call adds the fifth page 2 entry, directly
            // after the covering library entry.
            AddMiscellaneousFeatureManagerConfigTableFolderVisibilityDefinitions(definitions);
            AddMiscellaneousInsertViewForNewDrawingDefinitions(definitions);
            AddMiscellaneousViewShowAnnotationLinkErrorsDefinitions(definitions);
            AddMiscellaneousViewShowAnnotationLinkVariablesDefinitions(definitions);
            AddMiscellaneousLockRecentDocumentsListDefinitions(definitions);
            AddMiscellaneousCollabTopDocsNoPromptOrSaveDefinitions(definitions);
            // The BOM configuration helpers run before the BOM contents and BOM control helpers.
            // Keeping this order keeps the BOM entries grouped by prefix in the list.
            AddMiscellaneousBomconfigurationAlignBottomDefinitions(definitions);
            AddMiscellaneousBomconfigurationAnchorTypeDefinitions(definitions);
            AddMiscellaneousBomconfigurationUseDocumentFontDefinitions(definitions);
            AddMiscellaneousBomconfigurationUseSummaryInfoDefinitions(definitions);
            AddMiscellaneousBomconfigurationWhatToShowDefinitions(definitions);
            AddMiscellaneousBomcontentsDisplayAtTopDefinitions(definitions);
            AddMiscellaneousBomcontrolIdFromAssemblyDefinitions(definitions);
            AddMiscellaneousBomcontrolMissingRowDisplayDefinitions(definitions);
            AddMiscellaneousBomcontrolMissingRowsDefinitions(definitions);
            AddMiscellaneousBomcontrolSplitDirectionDefinitions(definitions);
            AddMiscellaneousBomcontrolSplitHeightDefinitions(definitions);
            // The large-assembly helpers start here and continue into page 3. Their list order
            // runs across both pages without a break.
            AddMiscellaneousLargeAsmModeAlwaysGenerateCurvatureDefinitions(definitions);
            AddMiscellaneousLargeAsmModeAntiAliasEdgesFastModeDefinitions(definitions);
            AddMiscellaneousLargeAsmModeAutoHideCompsDrawViewCreationDefinitions(definitions);
            AddMiscellaneousLargeAsmModeAutoRecoverCountDefinitions(definitions);
            AddMiscellaneousLargeAsmModeCheckOutOfDateLightweightDefinitions(definitions);
            AddMiscellaneousLargeAsmModeDisplayModeForNewDrawViewsDefinitions(definitions);
            AddMiscellaneousLargeAsmModeDrawingAutoLoadModelsDefinitions(definitions);
            AddMiscellaneousLargeAsmModeDrawingHlredgesWhenShadedDefinitions(definitions);
            AddMiscellaneousLargeAsmModeDynHighlightFeatureMgrDefinitions(definitions);
            AddMiscellaneousLargeAsmModeDynHighlightGraphicsViewDefinitions(definitions);
            AddMiscellaneousLargeAsmModeRemoveDetailDefinitions(definitions);
        }

        /// <summary>
        /// Page 3 continues the large-assembly sequence. It then adds the quick-tips,
        /// reference-triad, sketch-contour and viewpoint helpers, and ends with the MySldSettings
        /// helper as the final miscellaneous entry.
        /// </summary>
        private static void AddMiscellaneousPageDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This picks up the large-assembly sequence right after the page 2 "remove detail"
            // call, so the large-assembly entries stay next to each other in the list.
            AddMiscellaneousLargeAsmModeShadowsShadedModeDefinitions(definitions);
            AddMiscellaneousLargeAsmModeShowContentsDragDrawViewDefinitions(definitions);
            AddMiscellaneousLargeAsmModeSmoothDynamicMotionDrawViewDefinitions(definitions);
            AddMiscellaneousLargeAsmModeTransparencyDynamicViewModeDefinitions(definitions);
            AddMiscellaneousLargeAsmModeTransparencyNormalViewModeDefinitions(definitions);
            AddMiscellaneousLargeAsmModeUpdateMassPropsOnSaveDefinitions(definitions);
            // The three quick-tips helpers run in the order assembly, drawing, part.
            AddMiscellaneousQuickTipsAssemblyDefinitions(definitions);
            AddMiscellaneousQuickTipsDrawingDefinitions(definitions);
            AddMiscellaneousQuickTipsPartDefinitions(definitions);
            // The reference-triad label helpers run in X, Y, Z order, so the three label entries
            // appear in that order.
            AddMiscellaneousReferenceTriadXlabelDefinitions(definitions);
            AddMiscellaneousReferenceTriadYlabelDefinitions(definitions);
            AddMiscellaneousReferenceTriadZlabelDefinitions(definitions);
            AddMiscellaneousShadedSketchContoursDefinitions(definitions);
            AddMiscellaneousViewpointPreserveNormalsDefinitions(definitions);
            // This is the last call of the last page, so its entry is the final one that
            // AddMiscellaneousDefinitions adds.
            AddMiscellaneousMySldSettingsDefinitions(definitions);
        }

        /// <summary>
        /// Adds one toggle. Like every helper in this file, it takes the shared list, adds one
        /// factory-built definition and returns nothing, so its only effect is that the list grows
        /// by one.
        /// </summary>
        private static void AddMiscellaneousEditDesignTableInSeparateWindowDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Toggle here goes with a swUserPreferenceToggle_e member, as in every Toggle call in
            // this file.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "edit_design_table_in_separate_window",
                MiscellaneousGroup,
                "Edit Design Table In Separate Window.",
                swconst.swUserPreferenceToggle_e.swEditDesignTableInSeparateWindow,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key copies the enum member in lower case with underscores, including the
        /// run-together "snlnot", so any lookup by key has to use that exact text.
        /// </summary>
        private static void AddMiscellaneousNotifySnlnotObtainedForEdrawingsSaveDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The description text is separate from the key and the bound member. Editing the
            // description changes neither which entry this is nor which setting it binds.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "notify_snlnot_obtained_for_edrawings_save",
                MiscellaneousGroup,
                "Notify SNLNot Obtained For EDrawings Save.",
                swconst.swUserPreferenceToggle_e.swNotifySNLNotObtainedForEDrawingsSave,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the first Integer entry in page 1 order. It pairs the Integer factory with a
        /// swUserPreferenceIntegerValue_e member.
        /// </summary>
        private static void AddMiscellaneousUndoStepsMaximumDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Only a key, group, description, member and document kinds are passed. No minimum,
            // maximum or default step count is given in this definition.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "undo_steps_maximum",
                MiscellaneousGroup,
                "Undo Steps Maximum.",
                swconst.swUserPreferenceIntegerValue_e.swUndoStepsMaximum,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key repeats the member name swAutomaticDrawingViewUpdateForceOff word for word. Read
        /// its value by that member's meaning.
        /// </summary>
        private static void AddMiscellaneousAutomaticDrawingViewUpdateForceOffDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "automatic_drawing_view_update_force_off",
                MiscellaneousGroup,
                "Automatic Drawing View Update Force Off.",
                swconst.swUserPreferenceToggle_e.swAutomaticDrawingViewUpdateForceOff,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This toggle sits between the forced-off update entry and the sheet scale entries because
        /// page 1 calls it there.
        /// </summary>
        private static void AddMiscellaneousDrawingAutomaticModelDimPlacementDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "drawing_automatic_model_dim_placement",
                MiscellaneousGroup,
                "Drawing Automatic Model Dim Placement.",
                swconst.swUserPreferenceToggle_e.swDrawingAutomaticModelDimPlacement,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This uses Number, not Integer, because the member belongs to
        /// swUserPreferenceDoubleValue_e. The value is a double, so fractional values fit.
        /// </summary>
        private static void AddMiscellaneousDrawingDefaultSheetScaleDenominatorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Denominator and numerator are two separate entries. A scale written as 1:2 needs
            // numerator 1 in one entry and denominator 2 in the other, and changing one leaves the
            // other as it was.
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "drawing_default_sheet_scale_denominator",
                MiscellaneousGroup,
                "Drawing Default Sheet Scale Denominator.",
                swconst.swUserPreferenceDoubleValue_e.swDrawingDefaultSheetScaleDenominator,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the second Number entry. Its list position follows the denominator because page
        /// 1 calls the denominator helper first.
        /// </summary>
        private static void AddMiscellaneousDrawingDefaultSheetScaleNumeratorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "drawing_default_sheet_scale_numerator",
                MiscellaneousGroup,
                "Drawing Default Sheet Scale Numerator.",
                swconst.swUserPreferenceDoubleValue_e.swDrawingDefaultSheetScaleNumerator,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is a plain toggle bound to swDrawingDisplayViewBorders. It is separate from the
        /// integer view-border colour entry added later in page 1.
        /// </summary>
        private static void AddMiscellaneousDrawingDisplayViewBordersDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "drawing_display_view_borders",
                MiscellaneousGroup,
                "Drawing Display View Borders.",
                swconst.swUserPreferenceToggle_e.swDrawingDisplayViewBorders,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is a toggle. Its key matches the member swDynamicDrawingViewActivation with
        /// underscores added.
        /// </summary>
        private static void AddMiscellaneousDynamicDrawingViewActivationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "dynamic_drawing_view_activation",
                MiscellaneousGroup,
                "Dynamic Drawing View Activation.",
                swconst.swUserPreferenceToggle_e.swDynamicDrawingViewActivation,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the first Choice entry. It is still bound to a swUserPreferenceIntegerValue_e
        /// member, but it also takes an option set.
        /// </summary>
        private static void AddMiscellaneousDrawingPrintCrosshatchOutOfDateViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // GetPromptAlwaysNeverOptions is called each time this helper runs. Its result is
            // passed to the factory together with the integer member.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "drawing_print_crosshatch_out_of_date_views",
                MiscellaneousGroup,
                "Drawing Print Crosshatch Out Of Date Views.",
                swconst.swUserPreferenceIntegerValue_e.swDrawingPrintCrosshatchOutOfDateViews,
                SolidWorksPreferenceOptionSets.GetPromptAlwaysNeverOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This toggle is bound to swDrawingViewSmoothDynamicMotion. A separate large-assembly
        /// entry for smooth dynamic motion of drawing views is added in page 3.
        /// </summary>
        private static void AddMiscellaneousDrawingViewSmoothDynamicMotionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "drawing_view_smooth_dynamic_motion",
                MiscellaneousGroup,
                "Drawing View Smooth Dynamic Motion.",
                swconst.swUserPreferenceToggle_e.swDrawingViewSmoothDynamicMotion,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This starts the block of ten system-colour helpers. All of them use Integer with a
        /// swUserPreferenceIntegerValue_e member. The colour is kept as a plain integer, and these
        /// helpers do no colour conversion.
        /// </summary>
        private static void AddMiscellaneousSystemColorsActiveSelectionListBoxDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_active_selection_list_box",
                MiscellaneousGroup,
                "System Colors Active Selection List Box.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsActiveSelectionListBox,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is an Integer colour entry. Its key and member name match word for word.
        /// </summary>
        private static void AddMiscellaneousSystemColorsCrossHairDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_cross_hair",
                MiscellaneousGroup,
                "System Colors Cross Hair.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsCrossHair,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is an Integer colour entry. It is the first of the drawing-related colour entries:
        /// locked focus, sheet border, view border.
        /// </summary>
        private static void AddMiscellaneousSystemColorsDrawingsLockedFocusDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_drawings_locked_focus",
                MiscellaneousGroup,
                "System Colors Drawings Locked Focus.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsLockedFocus,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key and description name the sheet border, and the bound enum member is
        /// swSystemColorsDrawingsPaperBorder. The enum member decides which preference is read or
        /// written.
        /// </summary>
        private static void AddMiscellaneousSystemColorsDrawingsSheetBorderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This Integer entry sits in the colour block, so its value is a plain integer like
            // the neighbouring colour entries.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_drawings_sheet_border",
                MiscellaneousGroup,
                "System Colors Drawings Sheet Border.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsPaperBorder,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This colour entry is separate from the drawing_display_view_borders toggle. One holds an
        /// integer colour, the other a true or false value.
        /// </summary>
        private static void AddMiscellaneousSystemColorsDrawingsViewBorderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_drawings_view_border",
                MiscellaneousGroup,
                "System Colors Drawings View Border.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsDrawingsViewBorder,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The note edit handle entry is added before the note handle entry. They are two separate
        /// integer colour settings.
        /// </summary>
        private static void AddMiscellaneousSystemColorsNoteEditHandleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_note_edit_handle",
                MiscellaneousGroup,
                "System Colors Note Edit Handle.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsNoteEditHandle,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is an Integer colour entry. Its member name matches the key in order.
        /// </summary>
        private static void AddMiscellaneousSystemColorsNoteHandleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_note_handle",
                MiscellaneousGroup,
                "System Colors Note Handle.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsNoteHandle,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is an Integer colour entry bound to swSystemColorsTemporarySketchDragging.
        /// </summary>
        private static void AddMiscellaneousSystemColorsTemporarySketchDraggingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_temporary_sketch_dragging",
                MiscellaneousGroup,
                "System Colors Temporary Sketch Dragging.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsTemporarySketchDragging,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is an Integer colour entry bound to swSystemColorsTreeViewBackground.
        /// </summary>
        private static void AddMiscellaneousSystemColorsTreeViewBackgroundDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_tree_view_background",
                MiscellaneousGroup,
                "System Colors Tree View Background.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsTreeViewBackground,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the last of the ten colour helpers. The entries after it return to toggles.
        /// </summary>
        private static void AddMiscellaneousSystemColorsWeldPathSelectionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "system_colors_weld_path_selection",
                MiscellaneousGroup,
                "System Colors Weld Path Selection.",
                swconst.swUserPreferenceIntegerValue_e.swSystemColorsWeldPathSelection,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The description is in sentence case, unlike its neighbours. This changes neither the key
        /// nor the bound member.
        /// </summary>
        private static void AddMiscellaneousDisplayVirtualSharpsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_virtual_sharps",
                MiscellaneousGroup,
                "Display virtual sharps.",
                swconst.swUserPreferenceToggle_e.swDisplayVirtualSharps,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is a toggle. Its key shortens nothing beyond the member name: "refs" and
        /// "edit_feature" appear as in swDisplayMissingRefsWhenEditFeature.
        /// </summary>
        private static void AddMiscellaneousDisplayMissingRefsWhenEditFeatureDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_missing_refs_when_edit_feature",
                MiscellaneousGroup,
                "Display Missing Refs When Edit Feature.",
                swconst.swUserPreferenceToggle_e.swDisplayMissingRefsWhenEditFeature,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is a toggle. Its key keeps the doubled "edges" from the member name
        /// swEdgesShadedEdgesDifferentColor.
        /// </summary>
        private static void AddMiscellaneousEdgesShadedEdgesDifferentColorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "edges_shaded_edges_different_color",
                MiscellaneousGroup,
                "Edges Shaded Edges Different Color.",
                swconst.swUserPreferenceToggle_e.swEdgesShadedEdgesDifferentColor,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the first of three performance entries. The first two are toggles and the third
        /// is an integer.
        /// </summary>
        private static void AddMiscellaneousPerformanceDynamicUpdateOnMoveDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "performance_dynamic_update_on_move",
                MiscellaneousGroup,
                "Performance Dynamic Update On Move.",
                swconst.swUserPreferenceToggle_e.swPerformanceDynamicUpdateOnMove,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The digits in the member name carry into the key as "win95". Renaming the key would not
        /// change the bound member.
        /// </summary>
        private static void AddMiscellaneousPerformanceWin95ZoomClippingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "performance_win95_zoom_clipping",
                MiscellaneousGroup,
                "Performance Win95 Zoom Clipping.",
                swconst.swUserPreferenceToggle_e.swPerformanceWin95ZoomClipping,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This uses Integer, not Toggle, because the member belongs to
        /// swUserPreferenceIntegerValue_e, even though the two performance entries before it are
        /// toggles.
        /// </summary>
        private static void AddMiscellaneousPerformanceViewsToDraftQualityDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "performance_views_to_draft_quality",
                MiscellaneousGroup,
                "Performance Views To Draft Quality.",
                swconst.swUserPreferenceIntegerValue_e.swPerformanceViewsToDraftQuality,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the second Choice entry. Its option set comes from
        /// GetRebuildOnActivationOptions, a separate method from the prompt/always/never set used
        /// for the crosshatch entry.
        /// </summary>
        private static void AddMiscellaneousRebuildOnActivationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The option set is built when this helper runs and is passed with the integer member,
            // as in the crosshatch Choice above.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "rebuild_on_activation",
                MiscellaneousGroup,
                "Rebuild On Activation.",
                swconst.swUserPreferenceIntegerValue_e.swRebuildOnActivation,
                SolidWorksPreferenceOptionSets.GetRebuildOnActivationOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the first of four clearance toggles that page 1 adds one after another.
        /// </summary>
        private static void AddMiscellaneousClearanceShowIgnoredDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "clearance_show_ignored",
                MiscellaneousGroup,
                "Clearance Show Ignored.",
                swconst.swUserPreferenceToggle_e.swClearanceShowIgnored,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the second clearance toggle, bound to swClearanceIgnoreEqual.
        /// </summary>
        private static void AddMiscellaneousClearanceIgnoreEqualDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "clearance_ignore_equal",
                MiscellaneousGroup,
                "Clearance Ignore Equal.",
                swconst.swUserPreferenceToggle_e.swClearanceIgnoreEqual,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key keeps the member's short forms "sub_assy" and "comp" exactly as written.
        /// </summary>
        private static void AddMiscellaneousClearanceSubAssyAsCompDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "clearance_sub_assy_as_comp",
                MiscellaneousGroup,
                "Clearance Sub Assy As Comp.",
                swconst.swUserPreferenceToggle_e.swClearanceSubAssyAsComp,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is a Toggle despite the word "option" in its name, because the bound member is in
        /// swUserPreferenceToggle_e. It is the last entry page 1 adds.
        /// </summary>
        private static void AddMiscellaneousClearanceDisplayOptionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "clearance_display_option",
                MiscellaneousGroup,
                "Clearance Display Option.",
                swconst.swUserPreferenceToggle_e.swClearanceDisplayOption,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is the first entry page 2 adds, a toggle whose key writes "incontext" as one word,
        /// as in the member name.
        /// </summary>
        private static void AddMiscellaneousIncontextFeatureHolderVisibilityDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "incontext_feature_holder_visibility",
                MiscellaneousGroup,
                "Incontext Feature Holder Visibility.",
                swconst.swUserPreferenceToggle_e.swIncontextFeatureHolderVisibility,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This is a toggle and the second page 2 entry, bound to swWarnSavingReferencedDoc.
        /// </summary>
        private static void AddMiscellaneousWarnSavingReferencedDocDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "warn_saving_referenced_doc",
                MiscellaneousGroup,
                "Warn Saving Referenced Doc.",
                swconst.swUserPreferenceToggle_e.swWarnSavingReferencedDoc,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This Text entry uses a swFileLocations member, yet it is filed under MiscellaneousGroup,
        /// so it is not among the six file-location definitions. Its description also says nothing
        /// about ';' separators.
        /// </summary>
        private static void AddMiscellaneousFileLocationsRouteCableLibraryDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The value is one string, bound through swUserPreferenceStringValue_e like the
            // file-location entries.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "file_locations_route_cable_library",
                MiscellaneousGroup,
                "File Locations Route Cable Library.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsRouteCableLibrary,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// This follows the same pattern as the cable library helper, with the covering library
        /// member. It is the fourth entry page 2 adds.
        /// </summary>
        private static void AddMiscellaneousFileLocationsRouteCoveringLibraryDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This is Text with MiscellaneousGroup, like the cable library entry just before it in
            // page 2 order.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "file_locations_route_covering_library",
                MiscellaneousGroup,
                "File Locations Route Covering Library.",
                swconst.swUserPreferenceStringValue_e.swFileLocationsRouteCoveringLibrary,
                SolidWorksDocumentKinds.All));
        }
    }
}
