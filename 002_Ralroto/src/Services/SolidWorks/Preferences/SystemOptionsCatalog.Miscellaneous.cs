/*
 * Registers the Miscellaneous group's system-option entries and starts the Sketch group. Most
 * methods here append one SolidWorksPreferenceDefinition to a caller-supplied list through
 * SolidWorksPreferenceFactory. The factory method follows the SolidWorks preference enum family.
 * Toggle is used for swUserPreferenceToggle_e, Integer and Choice for
 * swUserPreferenceIntegerValue_e, Length for swUserPreferenceDoubleValue_e, and Text for
 * swUserPreferenceStringValue_e. Choice entries also take an option list from
 * SolidWorksPreferenceOptionSets, and two entries are wrapped by SinceVersion before being added.
 * AddSketchDefinitions and AddSketchPageDefinitions hold no data; they call per-entry methods in a
 * fixed order, and that order is the order in which entries land in the shared list.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;
using SwConst = SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Choice entry. The integer preference swFeatureManagerConfigTableFolderVisibility is
        /// paired with the shared option set from GetAutoHideShowResponseOptions, so its allowed
        /// values are defined there and not in this file. The key is the enum member with the sw
        /// prefix dropped and its words joined by underscores, for example
        /// swFeatureManagerConfigTableFolderVisibility becomes
        /// feature_manager_config_table_folder_visibility.
        /// </summary>
        private static void AddMiscellaneousFeatureManagerConfigTableFolderVisibilityDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("feature_manager_config_table_folder_visibility", MiscellaneousGroup, "Feature Manager Config Table Folder Visibility.", SwConst.swUserPreferenceIntegerValue_e.swFeatureManagerConfigTableFolderVisibility, SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Boolean entry built with Toggle from the toggle enum family. The label is the key's
        /// words in title case with a trailing period, the same pattern every Miscellaneous entry
        /// in this file follows.
        /// </summary>
        private static void AddMiscellaneousInsertViewForNewDrawingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("insert_view_for_new_drawing", MiscellaneousGroup, "Insert View For New Drawing.", SwConst.swUserPreferenceToggle_e.swInsertViewForNewDrawing, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for annotation link errors. It sits next to the link-variables entry, but the two
        /// are independent definitions with separate keys and enum members.
        /// </summary>
        private static void AddMiscellaneousViewShowAnnotationLinkErrorsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("view_show_annotation_link_errors", MiscellaneousGroup, "View Show Annotation Link Errors.", SwConst.swUserPreferenceToggle_e.swViewShowAnnotationLinkErrors, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swViewShowAnnotationLinkVariables. Like every method here it only appends to
        /// the list without checking what is already there, so calling it twice adds two entries
        /// with the same key.
        /// </summary>
        private static void AddMiscellaneousViewShowAnnotationLinkVariablesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("view_show_annotation_link_variables", MiscellaneousGroup, "View Show Annotation Link Variables.", SwConst.swUserPreferenceToggle_e.swViewShowAnnotationLinkVariables, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key is a fixed literal and is not computed from the enum member. Renaming the member
        /// therefore leaves the key unchanged, and changing the key does not affect which
        /// SolidWorks preference is addressed.
        /// </summary>
        private static void AddMiscellaneousLockRecentDocumentsListDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("lock_recent_documents_list", MiscellaneousGroup, "Lock Recent Documents List.", SwConst.swUserPreferenceToggle_e.swLockRecentDocumentsList, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle whose key keeps the shortened words of the enum member, collab and docs, exactly
        /// as they appear in swCollabTopDocsNoPromptOrSave.
        /// </summary>
        private static void AddMiscellaneousCollabTopDocsNoPromptOrSaveDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("collab_top_docs_no_prompt_or_save", MiscellaneousGroup, "Collab Top Docs No Prompt Or Save.", SwConst.swUserPreferenceToggle_e.swCollabTopDocsNoPromptOrSave, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// First of the BOMConfiguration entries. The acronym run in swBOMConfigurationAlignBottom
        /// is lower-cased as a single word, so BOMConfiguration becomes bomconfiguration and not
        /// bom_configuration; the label keeps the original casing.
        /// </summary>
        private static void AddMiscellaneousBomconfigurationAlignBottomDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("bomconfiguration_align_bottom", MiscellaneousGroup, "BOMConfiguration Align Bottom.", SwConst.swUserPreferenceToggle_e.swBOMConfigurationAlignBottom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Choice entry. The integer enum member selects which SolidWorks value is addressed, and
        /// GetBomconfigurationAnchorTypeOptions supplies the values offered for it.
        /// </summary>
        private static void AddMiscellaneousBomconfigurationAnchorTypeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("bomconfiguration_anchor_type", MiscellaneousGroup, "BOMConfiguration Anchor Type.", SwConst.swUserPreferenceIntegerValue_e.swBOMConfigurationAnchorType, SolidWorksPreferenceOptionSets.GetBomconfigurationAnchorTypeOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle in the BOMConfiguration run, keyed the same way as the align-bottom entry above.
        /// </summary>
        private static void AddMiscellaneousBomconfigurationUseDocumentFontDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("bomconfiguration_use_document_font", MiscellaneousGroup, "BOMConfiguration Use Document Font.", SwConst.swUserPreferenceToggle_e.swBOMConfigurationUseDocumentFont, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swBOMConfigurationUseSummaryInfo, registered under MiscellaneousGroup like
        /// its neighbours.
        /// </summary>
        private static void AddMiscellaneousBomconfigurationUseSummaryInfoDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("bomconfiguration_use_summary_info", MiscellaneousGroup, "BOMConfiguration Use Summary Info.", SwConst.swUserPreferenceToggle_e.swBOMConfigurationUseSummaryInfo, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Choice entry whose values come from GetBomconfigurationWhatToShowOptions. It is the
        /// second Choice in the BOMConfiguration run, alongside the anchor type entry.
        /// </summary>
        private static void AddMiscellaneousBomconfigurationWhatToShowDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("bomconfiguration_what_to_show", MiscellaneousGroup, "BOMConfiguration What To Show.", SwConst.swUserPreferenceIntegerValue_e.swBOMConfigurationWhatToShow, SolidWorksPreferenceOptionSets.GetBomconfigurationWhatToShowOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle with the BOMContents prefix. That acronym run is lower-cased as one word too,
        /// giving bomcontents_display_at_top.
        /// </summary>
        private static void AddMiscellaneousBomcontentsDisplayAtTopDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("bomcontents_display_at_top", MiscellaneousGroup, "BOMContents Display At Top.", SwConst.swUserPreferenceToggle_e.swBOMContentsDisplayAtTop, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// First BOMControl entry, a Toggle. The Id in swBOMControlIdFromAssembly keeps its own
        /// word, giving bomcontrol_id_from_assembly.
        /// </summary>
        private static void AddMiscellaneousBomcontrolIdFromAssemblyDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("bomcontrol_id_from_assembly", MiscellaneousGroup, "BOMControl Id From Assembly.", SwConst.swUserPreferenceToggle_e.swBOMControlIdFromAssembly, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Choice for how missing rows are displayed, with values from
        /// GetBomcontrolMissingRowDisplayOptions. The plain on/off missing-rows setting is a
        /// separate Toggle entry below.
        /// </summary>
        private static void AddMiscellaneousBomcontrolMissingRowDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("bomcontrol_missing_row_display", MiscellaneousGroup, "BOMControl Missing Row Display.", SwConst.swUserPreferenceIntegerValue_e.swBOMControlMissingRowDisplay, SolidWorksPreferenceOptionSets.GetBomcontrolMissingRowDisplayOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle counterpart to the missing-row display Choice above; each has its own key and
        /// enum member.
        /// </summary>
        private static void AddMiscellaneousBomcontrolMissingRowsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("bomcontrol_missing_rows", MiscellaneousGroup, "BOMControl Missing Rows.", SwConst.swUserPreferenceToggle_e.swBOMControlMissingRows, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Choice for split direction, with options from GetBomcontrolSplitDirectionOptions.
        /// </summary>
        private static void AddMiscellaneousBomcontrolSplitDirectionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("bomcontrol_split_direction", MiscellaneousGroup, "BOMControl Split Direction.", SwConst.swUserPreferenceIntegerValue_e.swBOMControlSplitDirection, SolidWorksPreferenceOptionSets.GetBomcontrolSplitDirectionOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The only Length entry and the only swUserPreferenceDoubleValue_e member in this file. It
        /// goes through the Length factory rather than Integer or Toggle, matching the
        /// double-valued enum family.
        /// </summary>
        private static void AddMiscellaneousBomcontrolSplitHeightDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length("bomcontrol_split_height", MiscellaneousGroup, "BOMControl Split Height.", SwConst.swUserPreferenceDoubleValue_e.swBOMControlSplitHeight, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Start of the large assembly mode run. The abbreviation Asm stays as written in the key,
        /// large_asm_mode_..., and in the label.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeAlwaysGenerateCurvatureDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_always_generate_curvature", MiscellaneousGroup, "Large Asm Mode Always Generate Curvature.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeAlwaysGenerateCurvature, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle. Each word of AntiAlias becomes its own key segment, giving anti_alias, because
        /// the member writes it as two capitalised words.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeAntiAliasEdgesFastModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_anti_alias_edges_fast_mode", MiscellaneousGroup, "Large Asm Mode Anti Alias Edges Fast Mode.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeAntiAliasEdgesFastMode, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swLargeAsmModeAutoHideCompsDrawViewCreation; the abbreviations Comps and Draw
        /// are kept as they stand.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeAutoHideCompsDrawViewCreationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_auto_hide_comps_draw_view_creation", MiscellaneousGroup, "Large Asm Mode Auto Hide Comps Draw View Creation.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeAutoHideCompsDrawViewCreation, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Integer entry with no option set, so this definition carries no list of allowed values
        /// of its own.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeAutoRecoverCountDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("large_asm_mode_auto_recover_count", MiscellaneousGroup, "Large Asm Mode Auto Recover Count.", SwConst.swUserPreferenceIntegerValue_e.swLargeAsmModeAutoRecoverCount, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Also Integer with no option set, unlike the Choice entries, which pair an integer enum
        /// member with an option list.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeCheckOutOfDateLightweightDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("large_asm_mode_check_out_of_date_lightweight", MiscellaneousGroup, "Large Asm Mode Check Out Of Date Lightweight.", SwConst.swUserPreferenceIntegerValue_e.swLargeAsmModeCheckOutOfDateLightweight, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Integer entry for swLargeAsmModeDisplayModeForNewDrawViews, again without an option set.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeDisplayModeForNewDrawViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer("large_asm_mode_display_mode_for_new_draw_views", MiscellaneousGroup, "Large Asm Mode Display Mode For New Draw Views.", SwConst.swUserPreferenceIntegerValue_e.swLargeAsmModeDisplayModeForNewDrawViews, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swLargeAsmModeDrawingAutoLoadModels in the large assembly run.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeDrawingAutoLoadModelsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_drawing_auto_load_models", MiscellaneousGroup, "Large Asm Mode Drawing Auto Load Models.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeDrawingAutoLoadModels, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The acronym run HLREdges is lower-cased as one word, giving hlredges in the key while
        /// the label keeps HLREdges.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeDrawingHlredgesWhenShadedDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_drawing_hlredges_when_shaded", MiscellaneousGroup, "Large Asm Mode Drawing HLREdges When Shaded.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeDrawingHLREdgesWhenShaded, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// First of a pair of dynamic-highlight toggles; this one uses
        /// swLargeAsmModeDynHighlightFeatureMgr.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeDynHighlightFeatureMgrDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_dyn_highlight_feature_mgr", MiscellaneousGroup, "Large Asm Mode Dyn Highlight Feature Mgr.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeDynHighlightFeatureMgr, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Second dynamic-highlight toggle, for swLargeAsmModeDynHighlightGraphicsView, kept as a
        /// separate definition from the one above.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeDynHighlightGraphicsViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_dyn_highlight_graphics_view", MiscellaneousGroup, "Large Asm Mode Dyn Highlight Graphics View.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeDynHighlightGraphicsView, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swLargeAsmModeRemoveDetail.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeRemoveDetailDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_remove_detail", MiscellaneousGroup, "Large Asm Mode Remove Detail.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeRemoveDetail, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swLargeAsmModeShadowsShadedMode.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeShadowsShadedModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_shadows_shaded_mode", MiscellaneousGroup, "Large Asm Mode Shadows Shaded Mode.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeShadowsShadedMode, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swLargeAsmModeShowContentsDragDrawView.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeShowContentsDragDrawViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_show_contents_drag_draw_view", MiscellaneousGroup, "Large Asm Mode Show Contents Drag Draw View.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeShowContentsDragDrawView, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Toggle for swLargeAsmModeSmoothDynamicMotionDrawView.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeSmoothDynamicMotionDrawViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_smooth_dynamic_motion_draw_view", MiscellaneousGroup, "Large Asm Mode Smooth Dynamic Motion Draw View.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeSmoothDynamicMotionDrawView, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// First of two transparency toggles, for the dynamic view mode.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeTransparencyDynamicViewModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_transparency_dynamic_view_mode", MiscellaneousGroup, "Large Asm Mode Transparency Dynamic View Mode.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeTransparencyDynamicViewMode, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Transparency toggle for the normal view mode, independent of the dynamic-mode entry
        /// above.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeTransparencyNormalViewModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_transparency_normal_view_mode", MiscellaneousGroup, "Large Asm Mode Transparency Normal View Mode.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeTransparencyNormalViewMode, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Last entry of the large assembly run, a Toggle for swLargeAsmModeUpdateMassPropsOnSave.
        /// </summary>
        private static void AddMiscellaneousLargeAsmModeUpdateMassPropsOnSaveDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("large_asm_mode_update_mass_props_on_save", MiscellaneousGroup, "Large Asm Mode Update Mass Props On Save.", SwConst.swUserPreferenceToggle_e.swLargeAsmModeUpdateMassPropsOnSave, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// First of three quick-tips toggles. The names mention assembly, drawing and part, yet
        /// each one is scoped with SolidWorksDocumentKinds.All, as every entry in this file is.
        /// </summary>
        private static void AddMiscellaneousQuickTipsAssemblyDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("quick_tips_assembly", MiscellaneousGroup, "Quick Tips Assembly.", SwConst.swUserPreferenceToggle_e.swQuickTipsAssembly, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Quick tips toggle for swQuickTipsDrawing.
        /// </summary>
        private static void AddMiscellaneousQuickTipsDrawingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("quick_tips_drawing", MiscellaneousGroup, "Quick Tips Drawing.", SwConst.swUserPreferenceToggle_e.swQuickTipsDrawing, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Quick tips toggle for swQuickTipsPart.
        /// </summary>
        private static void AddMiscellaneousQuickTipsPartDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("quick_tips_part", MiscellaneousGroup, "Quick Tips Part.", SwConst.swUserPreferenceToggle_e.swQuickTipsPart, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Text entry from the string enum family. XLabel is lower-cased as one word, giving
        /// reference_triad_xlabel; X, Y and Z are three separate definitions.
        /// </summary>
        private static void AddMiscellaneousReferenceTriadXlabelDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text("reference_triad_xlabel", MiscellaneousGroup, "Reference Triad XLabel.", SwConst.swUserPreferenceStringValue_e.swReferenceTriadXLabel, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Text entry for the Y label, keyed in the same way as the X label.
        /// </summary>
        private static void AddMiscellaneousReferenceTriadYlabelDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text("reference_triad_ylabel", MiscellaneousGroup, "Reference Triad YLabel.", SwConst.swUserPreferenceStringValue_e.swReferenceTriadYLabel, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Text entry for the Z label, the last of the three triad labels.
        /// </summary>
        private static void AddMiscellaneousReferenceTriadZlabelDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text("reference_triad_zlabel", MiscellaneousGroup, "Reference Triad ZLabel.", SwConst.swUserPreferenceStringValue_e.swReferenceTriadZLabel, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// SinceVersion receives the finished Toggle definition together with 2017. The value it
        /// returns, not the plain Toggle, is what enters the list.
        /// </summary>
        private static void AddMiscellaneousShadedSketchContoursDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("shaded_sketch_contours", MiscellaneousGroup, "Shaded Sketch Contours.", SwConst.swUserPreferenceToggle_e.swShadedSketchContours, SolidWorksDocumentKinds.All), 2017));
        }

        /// <summary>
        /// Plain Toggle for swViewpointPreserveNormals, added without a SinceVersion wrapper.
        /// </summary>
        private static void AddMiscellaneousViewpointPreserveNormalsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("viewpoint_preserve_normals", MiscellaneousGroup, "Viewpoint Preserve Normals.", SwConst.swUserPreferenceToggle_e.swViewpointPreserveNormals, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Text definition wrapped by SinceVersion with 2018. The factory calls nest, so the Text
        /// definition is built first and then passed in.
        /// </summary>
        private static void AddMiscellaneousMySldSettingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("my_sld_settings", MiscellaneousGroup, "My Sld Settings.", SwConst.swUserPreferenceStringValue_e.swMySldSettings, SolidWorksDocumentKinds.All), 2018));
        }

        /// <summary>
        /// Entry point for the Sketch group. It runs the Sketch page, the Sketch snaps page and the
        /// spin box increments page in that order, all appending to the same list, so Sketch page
        /// entries come first.
        /// </summary>
        private static void AddSketchDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSketchPageDefinitions(definitions);
            AddSketchSnapsPageDefinitions(definitions);
            AddSpinBoxIncrementsPageDefinitions(definitions);
        }

        /// <summary>
        /// Calls the Sketch page's per-option methods one after another. The call order fixes the
        /// order of these entries in the list, so a new option belongs where it should appear, and
        /// dropping a call removes that entry from the list without any error.
        /// </summary>
        private static void AddSketchPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSketchAutoRotateViewNormalToSketchPlaneOnSketchCDefinitions(definitions);
            AddSketchUseFullyDefinedSketchesDefinitions(definitions);
            AddSketchDisplayArcCenterpointsInPartAssemblySketchDefinitions(definitions);
            AddSketchDisplayEntityPointsInPartAssemblySketchesDefinitions(definitions);
            AddSketchPromptToCloseSketchDefinitions(definitions);
            AddSketchCreateSketchOnNewPartDefinitions(definitions);
            AddSketchOverrideDimensionsOnDragMoveDefinitions(definitions);
            AddSketchDisplayPlaneWhenShadedDefinitions(definitions);
            AddSketchLineLengthMeasuredBetweenVirtualSharpsIn3dDefinitions(definitions);
            AddSketchEnableSplineTangencyAndCurvatureHandlesDefinitions(definitions);
            AddSketchShowSplineControlPolygonByDefaultDefinitions(definitions);
            AddSketchGhostImageOnDragDefinitions(definitions);
            AddSketchShowCurvatureCombBoundingCurveDefinitions(definitions);
            AddSketchScaleSketchOnFirstDimensionCreationDefinitions(definitions);
            AddSketchEnableOnScreenNumericInputOnEntityCreationDefinitions(definitions);
            AddSketchCreateDimensionOnlyWhenValueIsEnteredDefinitions(definitions);
            AddSketchCorrespondsToTheSketchNumericInputButtonOnDefinitions(definitions);
            AddSketchCorrespondsToTheAddDimensionButtonOnTheShoDefinitions(definitions);
            AddSketchCorrespondsToTheSketchDimensionDrivenButtoDefinitions(definitions);
            AddSketchPreviewSketchDimensionWhenSelectedDefinitions(definitions);
            AddSketchOverDefiningDimensionsDefinitions(definitions);
            AddSketchTurnOffAutomaticSolveModeAndUndoWhenSketchDefinitions(definitions);
            AddSketchThisNumberOfSketchEntitiesDefinitions(definitions);
            AddSketchHideMissingGeometryErrorForSuppressedDimenDefinitions(definitions);
        }

        /// <summary>
        /// Sketch entries are keyed differently from the Miscellaneous ones. The key and label
        /// follow the option's wording, not the enum member, so
        /// auto_rotate_view_normal_to_sketch_plane_on_sketch_creation_and_sketch_edit maps to
        /// swAutoNormalToSketchMode, and the key cannot be derived from the member name.
        /// </summary>
        private static void AddSketchAutoRotateViewNormalToSketchPlaneOnSketchCDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auto_rotate_view_normal_to_sketch_plane_on_sketch_creation_and_sketch_edit", SketchGroup, "Auto-rotate view normal to sketch plane on sketch creation and sketch edit.", SwConst.swUserPreferenceToggle_e.swAutoNormalToSketchMode, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key use_fully_defined_sketches maps to swFullyConstrainedSketchMode. As above, the
        /// wording of the key and the enum member differ.
        /// </summary>
        private static void AddSketchUseFullyDefinedSketchesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("use_fully_defined_sketches", SketchGroup, "Use fully defined sketches.", SwConst.swUserPreferenceToggle_e.swFullyConstrainedSketchMode, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The slash in the label part/assembly becomes an underscore in the key, giving
        /// part_assembly, while the enum member is swDisplayArcCenterPoints.
        /// </summary>
        private static void AddSketchDisplayArcCenterpointsInPartAssemblySketchDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_arc_centerpoints_in_part_assembly_sketches", SketchGroup, "Display arc centerpoints in part/assembly sketches.", SwConst.swUserPreferenceToggle_e.swDisplayArcCenterPoints, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Same key pattern as the arc centerpoints entry: the label's slash becomes an underscore,
        /// and the enum member swDisplayEntityPoints has no part or assembly wording.
        /// </summary>
        private static void AddSketchDisplayEntityPointsInPartAssemblySketchesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_entity_points_in_part_assembly_sketches", SketchGroup, "Display entity points in part/assembly sketches.", SwConst.swUserPreferenceToggle_e.swDisplayEntityPoints, SolidWorksDocumentKinds.All));
        }
    }
}
