/*
 * Builds catalog entries for SolidWorks system options on the touch, MBD, platform integration,
 * assemblies, performance and hole wizard pages, appending each one to a list the caller supplies.
 * The factory method for each entry matches the swconst enum it binds: Toggle for
 * swUserPreferenceToggle_e, Number for swUserPreferenceDoubleValue_e, Integer or Choice for
 * swUserPreferenceIntegerValue_e, and Text for swUserPreferenceStringValue_e. Many entries are
 * passed through SinceVersion together with a year. Page methods call small per-option methods in
 * a fixed order, and that order decides where entries land in the list. Nothing here reads, sorts
 * or clears the list, and every entry in this file targets SolidWorksDocumentKinds.All.
 */
using System.Collections.Generic;

using SolidWorks.Interop.swconst;

using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences {
    internal static partial class SystemOptionsCatalog {

        /// <summary>
        /// Appends one touch-group entry. It uses Number, so the value is a double bound through
        /// swUserPreferenceDoubleValue_e rather than an on/off toggle.
        /// </summary>
        private static void AddTouchRotateAndPanDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Number builds the definition first, and SinceVersion then receives that definition
            // with 2014. The list gets the result of SinceVersion, so the year stays attached to
            // the entry.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Number(
                    "rotate_and_pan_rotate_width",
                    TouchGroup,
                    "Rotate and Pan - Rotate width.",
                    swUserPreferenceDoubleValue_e.swSystemTouchRotateWidth,
                    SolidWorksDocumentKinds.All),
                2014));

        }
        /// <summary>
        /// Appends one touch-group Toggle tagged with 2019 through SinceVersion. The method name
        /// stays as written, while the stored key spells out the full option text.
        /// </summary>
        private static void AddTouchAutomaticallyPopUpSelectionToolWhileHuntinDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Every factory call in this file takes key, group, label, enum member and document
            // kinds in that order. The key and the label are both strings, so swapping them would
            // still compile but would store the label as the key.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "automatically_pop_up_selection_tool_while_hunting_for_precise_location",
                    TouchGroup,
                    "Automatically pop up Selection tool while hunting for precise location.",
                    swUserPreferenceToggle_e.swAutomaticallyPopupSelectionToolForPreciseLocation,
                    SolidWorksDocumentKinds.All),
                2019));

        }
        /// <summary>
        /// Page method for the MBD group. It calls one per-option method, so a new MBD option needs
        /// its own method and a call added here.
        /// </summary>
        private static void AddMbdPageDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            AddMbdAllowEditingOfTemplatesFor3DpdfSDefinitions(definitions);
        }
        /// <summary>
        /// Binds swEdit3DPDFTemplate as a toggle under MbdGroup with the year 2019. The key keeps
        /// the trailing "_s" taken from the label's "3DPDF's".
        /// </summary>
        private static void AddMbdAllowEditingOfTemplatesFor3DpdfSDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Like the touch toggle above, this is a Toggle wrapped in SinceVersion. The group
            // argument decides which page the entry belongs to, not the year.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "allow_editing_of_templates_for_3dpdf_s",
                    MbdGroup,
                    "Allow editing of Templates for 3DPDF's.",
                    swUserPreferenceToggle_e.swEdit3DPDFTemplate,
                    SolidWorksDocumentKinds.All),
                2019));

        }
        /// <summary>
        /// Page method for the platform integration group. It calls a single per-option method.
        /// </summary>
        private static void AddPlatformIntegrationPageDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            AddPlatformIntegrationUpdateSolidworksFilesForCompatibilityWithTDefinitions(definitions);
        }
        /// <summary>
        /// Appends one toggle under PlatformIntegrationGroup, tagged 2021. The key is the full
        /// option text in snake_case, while the method name is cut short.
        /// </summary>
        private static void AddPlatformIntegrationUpdateSolidworksFilesForCompatibilityWithTDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // swEnable3DEXPERIENCEFileCompatibilityUpdate is a swUserPreferenceToggle_e member,
            // which is why Toggle is used here and not Integer or Choice.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "update_solidworks_files_for_compatibility_with_the_3d_experience_platform",
                    PlatformIntegrationGroup,
                    "Update SOLIDWORKS files for compatibility with the 3D EXPERIENCE platform.",
                    swUserPreferenceToggle_e.swEnable3DEXPERIENCEFileCompatibilityUpdate,
                    SolidWorksDocumentKinds.All),
                2021));

        }
        /// <summary>
        /// Entry point for the three assembly-related pages. Because of the call order, all 22
        /// AssembliesGroup entries go into the list before the 20 PerformanceGroup entries, and
        /// those go before the hole wizard entries.
        /// </summary>
        private static void AddAssembliesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAssembliesPageDefinitions(definitions);
            AddPerformancePageDefinitions(definitions);
            AddHoleWizardPageDefinitions(definitions);
        }
        /// <summary>
        /// Calls fifteen per-option methods, which append 22 entries in all. Their order in the
        /// list follows the call order below, so moving a call moves that option's entries.
        /// </summary>
        private static void AddAssembliesPageDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAssembliesMoveComponentsByDraggingDefinitions(definitions);
            AddAssembliesOptimizeComponentPlacementWhenAddingMatesDefinitions(definitions);
            AddAssembliesAllowCreationOfMisalignedMatesDefinitions(definitions);
            AddAssembliesUseAiFastenerRecognitionToCreateSmartMatesDefinitions(definitions);
            AddAssembliesSaveNewComponentsToExternalFilesDefinitions(definitions);
            AddAssembliesUpdateModelGraphicsWhenSavingFilesDefinitions(definitions);
            AddAssembliesAutomaticallyCheckAndUpdateAllComponentsInDefinitions(definitions);
            AddAssembliesAllowGraphicsComponentDefinitions(definitions);
            AddAssembliesChangeMateAlignmentsOnEditDefinitions(definitions);
            AddAssembliesUpdateOutOfDateSpeedpakConfigurationsWhenSDefinitions(definitions);
            AddAssembliesOpeningALargeAssemblyDefinitions(definitions);
            // The large-assembly-mode options are split across two methods. This call appends five
            // entries and the next appends two, and together they give seven entries whose keys
            // start with when_large_assembly_mode_is_active.
            AddAssembliesWhenLargeAssemblyModeIsActiveDefinitions(definitions);
            AddAssembliesWhenLargeAssemblyModeIsActiveDefinitions2(definitions);
            AddAssembliesEnvelopeComponentsDefinitions(definitions);
            AddAssembliesPrefixSuffixDefaultsDefinitions(definitions);
        }
        /// <summary>
        /// A plain Toggle with no SinceVersion wrapper, so no year is attached. Most other
        /// assemblies entries carry a year.
        /// </summary>
        private static void AddAssembliesMoveComponentsByDraggingDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The enum member swAssemblyAllowComponentMoveByDragging is a toggle, which matches
            // the factory kind used here.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "move_components_by_dragging",
                AssembliesGroup,
                "Move components by dragging.",
                swUserPreferenceToggle_e.swAssemblyAllowComponentMoveByDragging,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// Appends one assemblies toggle tagged 2017. It is bound to swOptimizeMatePlacement.
        /// </summary>
        private static void AddAssembliesOptimizeComponentPlacementWhenAddingMatesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "optimize_component_placement_when_adding_mates",
                    AssembliesGroup,
                    "Optimize component placement when adding mates.",
                    swUserPreferenceToggle_e.swOptimizeMatePlacement,
                    SolidWorksDocumentKinds.All),
                2017));

        }
        /// <summary>
        /// Appends one assemblies toggle tagged 2018. It is bound to
        /// swAssemblyAllowCreationOfMisalignedMates.
        /// </summary>
        private static void AddAssembliesAllowCreationOfMisalignedMatesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "allow_creation_of_misaligned_mates",
                    AssembliesGroup,
                    "Allow creation of misaligned mates.",
                    swUserPreferenceToggle_e.swAssemblyAllowCreationOfMisalignedMates,
                    SolidWorksDocumentKinds.All),
                2018));

        }
        /// <summary>
        /// Tagged 2025, the highest year on the assemblies page. The years attached by the calls on
        /// that page range from 2013 to 2025.
        /// </summary>
        private static void AddAssembliesUseAiFastenerRecognitionToCreateSmartMatesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "use_ai_fastener_recognition_to_create_smartmates_when_inserting_components",
                    AssembliesGroup,
                    "Use AI fastener recognition to create SmartMates when inserting components.",
                    swUserPreferenceToggle_e.swAssemblyEnableCreationOfMatesUsingAI,
                    SolidWorksDocumentKinds.All),
                2025));

        }
        /// <summary>
        /// An untagged toggle, added the same way as the drag-move option: Toggle with no
        /// SinceVersion wrapper.
        /// </summary>
        private static void AddAssembliesSaveNewComponentsToExternalFilesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "save_new_components_to_external_files",
                AssembliesGroup,
                "Save new components to external files.",
                swUserPreferenceToggle_e.swSaveNewComponentsToExternalFile,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// Appends one assemblies toggle tagged 2014. It is bound to
        /// swAssemblyUpdateModelGraphicsWhenSavingFiles.
        /// </summary>
        private static void AddAssembliesUpdateModelGraphicsWhenSavingFilesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "update_model_graphics_when_saving_files",
                    AssembliesGroup,
                    "Update model graphics when saving files.",
                    swUserPreferenceToggle_e.swAssemblyUpdateModelGraphicsWhenSavingFiles,
                    SolidWorksDocumentKinds.All),
                2014));

        }
        /// <summary>
        /// Tagged 2013. The bound member, swLargeAsmModeAutoCheckUpdateAllComponents, is in the
        /// same swLargeAsmMode family as the entries added by the large-assembly methods further
        /// down.
        /// </summary>
        private static void AddAssembliesAutomaticallyCheckAndUpdateAllComponentsInDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "automatically_check_and_update_all_components_in_large_design_review",
                    AssembliesGroup,
                    "Automatically check and update all components in Large Design Review.",
                    swUserPreferenceToggle_e.swLargeAsmModeAutoCheckUpdateAllComponents,
                    SolidWorksDocumentKinds.All),
                2013));

        }
        /// <summary>
        /// Appends one assemblies toggle tagged 2018. It is bound to
        /// swAssemblyAllowGraphicsComponent.
        /// </summary>
        private static void AddAssembliesAllowGraphicsComponentDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "allow_graphics_component",
                    AssembliesGroup,
                    "Allow graphics component.",
                    swUserPreferenceToggle_e.swAssemblyAllowGraphicsComponent,
                    SolidWorksDocumentKinds.All),
                2018));

        }
        /// <summary>
        /// Uses Integer, not Toggle or Choice. The member comes from swUserPreferenceIntegerValue_e
        /// and no option set is passed, so the entry holds a bare integer with no list of allowed
        /// values.
        /// </summary>
        private static void AddAssembliesChangeMateAlignmentsOnEditDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "change_mate_alignments_on_edit",
                    AssembliesGroup,
                    "Change mate alignments on edit.",
                    swUserPreferenceIntegerValue_e.swEnableAutoMateFlip,
                    SolidWorksDocumentKinds.All),
                2021));

        }
        /// <summary>
        /// Choice takes one more argument than Integer: an option set, passed sixth, between the
        /// enum member and the document kinds. Here the set comes from GetSpeedpakUpdateOptions().
        /// The entry is tagged 2018.
        /// </summary>
        private static void AddAssembliesUpdateOutOfDateSpeedpakConfigurationsWhenSDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "update_out_of_date_speedpak_configurations_when_saving_files",
                    AssembliesGroup,
                    "Update out-of-date Speedpak configurations when saving files.",
                    swUserPreferenceIntegerValue_e.swUpdateOutOfDateSpeedPakConfigOnSave,
                    SolidWorksPreferenceOptionSets.GetSpeedpakUpdateOptions(),
                    SolidWorksDocumentKinds.All),
                2018));

        }
        /// <summary>
        /// Only the on/off toggle swLargeAsmModeEnabled is bound here, with no year. The
        /// component-count threshold named in the label has no entry of its own in this method.
        /// </summary>
        private static void AddAssembliesOpeningALargeAssemblyDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key is much shorter than the long label. Both are passed unchanged to Toggle.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "opening_a_large_assembly_use_lightweight_mode_and_large_assembly_settings_when_the_number",
                AssembliesGroup,
                "Opening a large assembly - Use Lightweight mode and Large Assembly Settings when the number of components exceeds: (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swLargeAsmModeEnabled,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// Appends five large-assembly-mode toggles. Two are tagged through SinceVersion (2013 and
        /// 2017) and three have no year. Their order here is their order in the list.
        /// </summary>
        private static void AddAssembliesWhenLargeAssemblyModeIsActiveDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "when_large_assembly_mode_is_active_do_not_save_auto_recover_info",
                AssembliesGroup,
                "When Large Assembly Mode is active - Do not save auto recover info.",
                swUserPreferenceToggle_e.swLargeAsmModeAutoRecover,
                SolidWorksDocumentKinds.All));
            // This toggle is tagged 2013, while the entries just before and after it have no year.
            // Keeping or removing a tag is done separately for each entry.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "when_large_assembly_mode_is_active_do_not_rebuild_when_switching_to_assembly_window",
                    AssembliesGroup,
                    "When Large Assembly Mode is active - Do not rebuild when switching to assembly window.",
                    swUserPreferenceToggle_e.swLargeAsmModeDismissAutoUpdate,
                    SolidWorksDocumentKinds.All),
                2013));
            // An untagged toggle bound to swLargeAsmModeHideAllItems.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "when_large_assembly_mode_is_active_hide_all_planes_axes_sketches_curves_annotations_etc",
                AssembliesGroup,
                "When Large Assembly Mode is active - Hide all planes, axes, sketches, curves, annotations, etc.",
                swUserPreferenceToggle_e.swLargeAsmModeHideAllItems,
                SolidWorksDocumentKinds.All));
            // An untagged toggle. The enum member swLargeAsmModeUseHLREdgesInShaded is bound as it
            // stands under the key and label given here.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "when_large_assembly_mode_is_active_do_not_display_edges_in_shaded_mode",
                AssembliesGroup,
                "When Large Assembly Mode is active - Do not display edges in shaded mode.",
                swUserPreferenceToggle_e.swLargeAsmModeUseHLREdgesInShaded,
                SolidWorksDocumentKinds.All));
            // The last of the five entries from this method, tagged 2017 and bound to
            // swLargeAsmModePreviewHiddenComponent.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "when_large_assembly_mode_is_active_do_not_preview_hidden_component",
                    AssembliesGroup,
                    "When Large Assembly Mode is active - Do not preview hidden component.",
                    swUserPreferenceToggle_e.swLargeAsmModePreviewHiddenComponent,
                    SolidWorksDocumentKinds.All),
                2017));

        }
        /// <summary>
        /// Continues the large-assembly-mode entries from the previous method. It appends one
        /// toggle tagged 2017, then one with no year.
        /// </summary>
        private static void AddAssembliesWhenLargeAssemblyModeIsActiveDefinitions2(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Bound to swLargeAsmModeVerificationOnRebuild, tagged 2017, and stored under a key
            // that says "disable".
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "when_large_assembly_mode_is_active_disable_verification_on_rebuild",
                    AssembliesGroup,
                    "When Large Assembly Mode is active - Disable verification on rebuild.",
                    swUserPreferenceToggle_e.swLargeAsmModeVerificationOnRebuild,
                    SolidWorksDocumentKinds.All),
                2017));
            // An untagged toggle bound to swLargeAsmModeSuspendAutoRebuild. It is the seventh and
            // last large-assembly-mode entry.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "when_large_assembly_mode_is_active_suspend_automatic_rebuild",
                AssembliesGroup,
                "When Large Assembly Mode is active - Suspend automatic rebuild.",
                swUserPreferenceToggle_e.swLargeAsmModeSuspendAutoRebuild,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// Appends two envelope-component toggles, both tagged 2013. One is bound to
        /// swLoadEnvelopeLightweight and the other to swLoadEnvelopeReadOnly.
        /// </summary>
        private static void AddAssembliesEnvelopeComponentsDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "envelope_components_automatically_load_lightweight",
                    AssembliesGroup,
                    "Envelope Components - Automatically load lightweight.",
                    swUserPreferenceToggle_e.swLoadEnvelopeLightweight,
                    SolidWorksDocumentKinds.All),
                2013));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "envelope_components_load_read_only",
                    AssembliesGroup,
                    "Envelope Components - Load read-only.",
                    swUserPreferenceToggle_e.swLoadEnvelopeReadOnly,
                    SolidWorksDocumentKinds.All),
                2013));

        }
        /// <summary>
        /// Appends three entries tagged 2024 with mixed value types. The first is an Integer bound
        /// to swOppHandMirrorComp, and the other two are Text entries bound to
        /// swUserPreferenceStringValue_e members.
        /// </summary>
        private static void AddAssembliesPrefixSuffixDefaultsDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "prefix_suffix_defaults_opposite_hand_mirror_components",
                    AssembliesGroup,
                    "Prefix/Suffix defaults - Opposite hand mirror components:",
                    swUserPreferenceIntegerValue_e.swOppHandMirrorComp,
                    SolidWorksDocumentKinds.All),
                2024));
            // Text pairs a string preference enum with the same key, group, label and
            // document-kinds arguments that the other factory kinds take.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Text(
                    "prefix_suffix_defaults_prefix_or_suffix_text",
                    AssembliesGroup,
                    "Prefix/Suffix defaults - prefix or suffix text.",
                    swUserPreferenceStringValue_e.swOppPrefixSuffixText,
                    SolidWorksDocumentKinds.All),
                2024));
            // The second Text entry, bound to swVirtualComponentPrefixedit, is the last assemblies
            // entry added to the list.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Text(
                    "prefix_suffix_defaults_prefix_for_virtual_components_created_from_external_files",
                    AssembliesGroup,
                    "Prefix/Suffix defaults - Prefix for virtual components created from external files:",
                    swUserPreferenceStringValue_e.swVirtualComponentPrefixedit,
                    SolidWorksDocumentKinds.All),
                2024));

        }
        /// <summary>
        /// Calls eleven per-option methods, which append 20 PerformanceGroup entries. Because
        /// AddAssembliesDefinitions runs this method second, these entries follow every assemblies
        /// entry in the list.
        /// </summary>
        private static void AddPerformancePageDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            AddPerformanceIgnoresSelfIntersectionCheckForSomeSheetMeDefinitions(definitions);
            AddPerformanceTransparencyDefinitions(definitions);
            AddPerformanceCurvatureGenerationDefinitions(definitions);
            AddPerformanceLevelOfDetailDefinitions(definitions);
            AddPerformanceAssemblyLoadingDefinitions(definitions);
            AddPerformanceMatesDefinitions(definitions);
            AddPerformanceSaveDefinitions(definitions);
            AddPerformanceUseShadedPreviewDefinitions(definitions);
            AddPerformanceUseSoftwareOpenGlDefinitions(definitions);
            AddPerformanceEnhancedGraphicsPerformanceRequiresSolidwoDefinitions(definitions);
            AddPerformanceHardwareAcceleratedSilhouetteEdgesDefinitions(definitions);
        }
        /// <summary>
        /// An untagged toggle bound to swPerformanceSheetMetalIgnoreSelfIntersect. It is the first
        /// performance entry added.
        /// </summary>
        private static void AddPerformanceIgnoresSelfIntersectionCheckForSomeSheetMeDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "ignores_self_intersection_check_for_some_sheet_metal_features",
                PerformanceGroup,
                "Ignores self-intersection check for some sheet metal features.",
                swUserPreferenceToggle_e.swPerformanceSheetMetalIgnoreSelfIntersect,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// Appends two untagged transparency toggles, first for normal view mode and then for
        /// dynamic view mode. They are bound to two different enum members.
        /// </summary>
        private static void AddPerformanceTransparencyDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The normal-view entry is bound to swUseAlphaTransparency, and the dynamic-view entry
            // that follows is bound to swTransparencyHighQualityDynamic.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "transparency_high_quality_for_normal_view_mode",
                PerformanceGroup,
                "Transparency - High quality for normal view mode.",
                swUserPreferenceToggle_e.swUseAlphaTransparency,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "transparency_high_quality_for_dynamic_view_mode",
                PerformanceGroup,
                "Transparency - High quality for dynamic view mode.",
                swUserPreferenceToggle_e.swTransparencyHighQualityDynamic,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// An untagged toggle bound to swPerformanceAlwaysGenerateCurvature.
        /// </summary>
        private static void AddPerformanceCurvatureGenerationDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "curvature_generation",
                PerformanceGroup,
                "Curvature generation.",
                swUserPreferenceToggle_e.swPerformanceAlwaysGenerateCurvature,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// An untagged Integer with no option set, so the entry holds the raw swLevelOfDetail
        /// integer.
        /// </summary>
        private static void AddPerformanceLevelOfDetailDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "level_of_detail",
                PerformanceGroup,
                "Level of detail.",
                swUserPreferenceIntegerValue_e.swLevelOfDetail,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// Appends five assembly-loading entries of three factory kinds: three Choice, one Toggle
        /// and one Integer. Only the first entry is tagged with a year, 2022.
        /// </summary>
        private static void AddPerformanceAssemblyLoadingDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The option set comes from GetAssemblyLoadComponentsOptions(), the method named for
            // swAssemblyLoadComponents.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "assembly_loading_automatically_load_component_data_on_demand_or_manually_manage_resolved",
                    PerformanceGroup,
                    "Assembly loading - Automatically load component data on demand - or - Manually manage resolved and lightweight modes.",
                    swUserPreferenceIntegerValue_e.swAssemblyLoadComponents,
                    SolidWorksPreferenceOptionSets.GetAssemblyLoadComponentsOptions(),
                    SolidWorksDocumentKinds.All),
                2022));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "assembly_loading_load_component_lightweight",
                PerformanceGroup,
                "Assembly loading - Load component lightweight.",
                swUserPreferenceToggle_e.swAutoLoadPartsLightweight,
                SolidWorksDocumentKinds.All));
            // An untagged Choice whose options come from GetCheckOutOfDateOptions(). It is bound
            // to swCheckForOutOfDateLightweightComponents.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "assembly_loading_check_out_of_date_lightweight_components",
                PerformanceGroup,
                "Assembly loading - Check out-of-date lightweight components.",
                swUserPreferenceIntegerValue_e.swCheckForOutOfDateLightweightComponents,
                SolidWorksPreferenceOptionSets.GetCheckOutOfDateOptions(),
                SolidWorksDocumentKinds.All));
            // Unlike the Choice entries around it, this integer preference gets no option set.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "assembly_loading_resolve_lightweight_components",
                PerformanceGroup,
                "Assembly loading - Resolve lightweight components.",
                swUserPreferenceIntegerValue_e.swResolveLightweight,
                SolidWorksDocumentKinds.All));
            // The options come from GetPromptAlwaysNeverOptions(), the same method used for the
            // cosmetic-changes entry in AddPerformanceSaveDefinitions.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "assembly_loading_rebuild_assembly_on_load",
                PerformanceGroup,
                "Assembly loading - Rebuild assembly on load:",
                swUserPreferenceIntegerValue_e.swPerformanceAssemRebuildOnLoad,
                SolidWorksPreferenceOptionSets.GetPromptAlwaysNeverOptions(),
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// Appends three mate entries: an untagged Number for animation speed, a Number tagged 2014
        /// for SmartMate sensitivity, and a Toggle tagged 2017.
        /// </summary>
        private static void AddPerformanceMatesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // Number binds swMateAnimationSpeed from swUserPreferenceDoubleValue_e, so its value
            // is a double and not an integer.
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "mates_mate_animation_speed",
                PerformanceGroup,
                "Mates - Mate animation speed.",
                swUserPreferenceDoubleValue_e.swMateAnimationSpeed,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Number(
                    "mates_smartmate_sensitivity",
                    PerformanceGroup,
                    "Mates - SmartMate Sensitivity.",
                    swUserPreferenceDoubleValue_e.swSmartMateSensitivity,
                    SolidWorksDocumentKinds.All),
                2014));
            // A toggle bound to swMagMatePreAlign, tagged 2017.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "mates_magnetic_mate_pre_alignment",
                    PerformanceGroup,
                    "Mates - Magnetic mate pre-alignment.",
                    swUserPreferenceToggle_e.swMagMatePreAlign,
                    SolidWorksDocumentKinds.All),
                2017));

        }
        /// <summary>
        /// Appends three save-related entries: a toggle tagged 2013, an untagged toggle, and a
        /// Choice tagged 2026.
        /// </summary>
        private static void AddPerformanceSaveDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key and label speak of purging cached configuration data, while the bound member
            // is swPurgeAllBodiesForNonActiveConfigurations.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "save_purge_cached_configuration_data",
                    PerformanceGroup,
                    "Save - Purge cached configuration data.",
                    swUserPreferenceToggle_e.swPurgeAllBodiesForNonActiveConfigurations,
                    SolidWorksDocumentKinds.All),
                2013));
            // An untagged toggle bound to swUpdateMassPropsDuringSave.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "save_update_mass_properties_while_saving_document",
                PerformanceGroup,
                "Save - Update mass properties while saving document.",
                swUserPreferenceToggle_e.swUpdateMassPropsDuringSave,
                SolidWorksDocumentKinds.All));
            // Tagged 2026, the highest year in this file. It reuses GetPromptAlwaysNeverOptions()
            // as its option set, as the rebuild-on-load entry does.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "save_mark_assembly_as_modified_when_cosmetic_changes_are_made_to_referenced",
                    PerformanceGroup,
                    "Save - Mark assembly as modified when cosmetic changes are made to referenced documents.",
                    swUserPreferenceIntegerValue_e.swMarkAssyAsModifiedWhenCosmeticChangesToRefDocs,
                    SolidWorksPreferenceOptionSets.GetPromptAlwaysNeverOptions(),
                    SolidWorksDocumentKinds.All),
                2026));

        }
        /// <summary>
        /// An untagged toggle bound to swUseShadedPreview.
        /// </summary>
        private static void AddPerformanceUseShadedPreviewDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_shaded_preview",
                PerformanceGroup,
                "Use shaded preview.",
                swUserPreferenceToggle_e.swUseShadedPreview,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// An untagged toggle. The key says software OpenGL, while the bound member is
        /// swUseSimpleOpenGL.
        /// </summary>
        private static void AddPerformanceUseSoftwareOpenGlDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_software_opengl",
                PerformanceGroup,
                "Use software OpenGL.",
                swUserPreferenceToggle_e.swUseSimpleOpenGL,
                SolidWorksDocumentKinds.All));

        }
        /// <summary>
        /// A toggle tagged 2019 and bound to swEnablePerformancePipeline. The label notes that the
        /// option needs a restart; nothing in this method acts on that.
        /// </summary>
        private static void AddPerformanceEnhancedGraphicsPerformanceRequiresSolidwoDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "enhanced_graphics_performance_requires_solidworks_restart",
                    PerformanceGroup,
                    "Enhanced graphics performance (requires SOLIDWORKS restart).",
                    swUserPreferenceToggle_e.swEnablePerformancePipeline,
                    SolidWorksDocumentKinds.All),
                2019));

        }
        /// <summary>
        /// A toggle tagged 2024 and bound to swHardwareAccSilhouetteEdges. It is the last
        /// performance entry appended.
        /// </summary>
        private static void AddPerformanceHardwareAcceleratedSilhouetteEdgesDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "hardware_accelerated_silhouette_edges",
                    PerformanceGroup,
                    "Hardware accelerated silhouette edges.",
                    swUserPreferenceToggle_e.swHardwareAccSilhouetteEdges,
                    SolidWorksDocumentKinds.All),
                2024));

        }
        /// <summary>
        /// Page method for the hole wizard group, run last by AddAssembliesDefinitions. It calls
        /// six per-option methods in the order listed, so their entries follow every performance
        /// entry.
        /// </summary>
        private static void AddHoleWizardPageDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            AddHoleWizardHoleWizardAndToolboxFolderDefinitions(definitions);
            AddHoleWizardMakeThisFolderTheDefaultSearchLocationForTDefinitions(definitions);
            AddHoleWizardToolboxTaskPaneDefinitions(definitions);
            AddHoleWizardToolboxMatesDefinitions(definitions);
            AddHoleWizardHoleWizardSettingsDefinitions(definitions);
            AddHoleWizardIncludeDataForDelmiaApplicationsDefinitions(definitions);
        }
        /// <summary>
        /// Appends one untagged Text entry under HoleWizardGroup. It binds the string preference
        /// swHoleWizardToolBoxFolder, so the value is a folder path held as a string.
        /// </summary>
        private static void AddHoleWizardHoleWizardAndToolboxFolderDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "hole_wizard_and_toolbox_folder",
                HoleWizardGroup,
                "Hole Wizard and Toolbox folder.",
                swUserPreferenceStringValue_e.swHoleWizardToolBoxFolder,
                SolidWorksDocumentKinds.All));

        }
    }
}
