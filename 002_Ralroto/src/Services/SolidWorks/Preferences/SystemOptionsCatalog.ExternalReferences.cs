/*
 * Appends SolidWorks system-option definitions to a list the caller owns, one helper per options
 * page or section: folder locations, templates, File Explorer, backup and auto-recover, external
 * references, general and naming options, and performance. Each entry pairs a snake_case key, a
 * group constant and a label with a member of a SolidWorks API preference enum. The factory method
 * matches that enum's kind: Toggle takes swUserPreferenceToggle_e members, Text takes
 * swUserPreferenceStringValue_e members, and Choice, Integer and Count take
 * swUserPreferenceIntegerValue_e members. Some entries are passed through SinceVersion together
 * with a year. Page-level methods only call their section helpers in a fixed order, so the order
 * of entries in the list follows the order of the calls.
 */
using System.Collections.Generic;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Adds five folder-path entries to FileLocationsGroup. The first three are added exactly
        /// as Text builds them. The last two go through SinceVersion with 2019 and 2022, so the
        /// list holds a mix of plain and year-tagged entries. The caller must pass a non-null list,
        /// because the first Add on a null reference throws a NullReferenceException before
        /// anything is added.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions9(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Appearance, light and scene folders are string-valued preferences, so Text is used
            // here rather than Toggle. Like every entry in this file, this one targets
            // SolidWorksDocumentKinds.All.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "show_folders_for_appearance_folders_folders",
                FileLocationsGroup,
                "Show folders for - Appearance Folders - Folders.",
                swUserPreferenceStringValue_e.swFileLocationsAppearances,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Text(
                "show_folders_for_light_folders_folders",
                FileLocationsGroup,
                "Show folders for - Light Folders - Folders.",
                swUserPreferenceStringValue_e.swFileLocationsLights,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Text(
                "show_folders_for_scene_folders_folders",
                FileLocationsGroup,
                "Show folders for - Scene Folders - Folders.",
                swUserPreferenceStringValue_e.swFileLocationsScenes,
                SolidWorksDocumentKinds.All));

            // The inner Text call builds the definition first. SinceVersion then receives that
            // definition and the year 2019, and its return value is what is added to the list.
            // This entry maps to swHoleTagsList, which has no swFileLocations prefix, unlike the
            // enum members of the neighbouring entries.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text(
                "show_folders_for_hole_tags_list_folders",
                FileLocationsGroup,
                "Show folders for - Hole Tags List - Folders.",
                swUserPreferenceStringValue_e.swHoleTagsList,
                SolidWorksDocumentKinds.All), 2019));

            // This entry follows the same wrapping pattern but is tagged with 2022, the latest
            // year used in this method.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text(
                "show_folders_for_structure_system_connection_elements_folders",
                FileLocationsGroup,
                "Show folders for - Structure System Connection Elements - Folders.",
                swUserPreferenceStringValue_e.swFileLocationsStructureSystemsConnectionElements,
                SolidWorksDocumentKinds.All), 2022));
        }

        /// <summary>
        /// Adds three inspection-folder entries, and all three are passed through SinceVersion with
        /// the same year, 2021. Each one maps to a different swFileLocationsInspection string
        /// preference (projects, reports, exports). The labels and keys differ only in their middle
        /// segment.
        /// </summary>
        private static void AddFileLocationsShowFoldersForDefinitions10(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The template-folder entries for projects and reports come first, and the default
            // export folder follows them, which sets the order these three keep in the list.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text(
                "show_folders_for_inspection_project_template_folder_folders",
                FileLocationsGroup,
                "Show folders for - Inspection Project Template Folder - Folders.",
                swUserPreferenceStringValue_e.swFileLocationsInspectionProjects,
                SolidWorksDocumentKinds.All), 2021));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text(
                "show_folders_for_inspection_report_template_folder_folders",
                FileLocationsGroup,
                "Show folders for - Inspection Report Template Folder - Folders.",
                swUserPreferenceStringValue_e.swFileLocationsInspectionReports,
                SolidWorksDocumentKinds.All), 2021));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text(
                "show_folders_for_inspection_default_export_folder_folders",
                FileLocationsGroup,
                "Show folders for - Inspection Default Export Folder - Folders.",
                swUserPreferenceStringValue_e.swFileLocationsInspectionExports,
                SolidWorksDocumentKinds.All), 2021));
        }

        /// <summary>
        /// Entry point for the Templates page, and it delegates to a single section helper. To add
        /// another section, add a call here at the position where its entries should appear in the
        /// list.
        /// </summary>
        private static void AddTemplatesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddTemplatesAlwaysUseTheseDefaultDocumentTemplatesDefinitions(definitions);
        }

        /// <summary>
        /// Adds one toggle that maps to swAlwaysUseDefaultTemplates. AddTemplateDefinitions also
        /// uses TemplatesGroup, for the three template paths, so that group collects entries from
        /// both methods. Their relative order depends on which of the two methods a caller runs
        /// first.
        /// </summary>
        private static void AddTemplatesAlwaysUseTheseDefaultDocumentTemplatesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "always_use_these_default_document_templates",
                TemplatesGroup,
                "Always use these default document templates.",
                swUserPreferenceToggle_e.swAlwaysUseDefaultTemplates,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Entry point for the File Explorer page. Like the Templates page, it only forwards to one
        /// section helper.
        /// </summary>
        private static void AddFileExplorerPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddFileExplorerShowInFileExplorerViewDefinitions(definitions);
        }

        /// <summary>
        /// Adds six File Explorer visibility toggles in this fixed order: documents, computer,
        /// network places, recent documents, hidden referenced documents, samples. Each key is the
        /// label lower-cased, with spaces and the dash turned into underscores and the full stop
        /// dropped. For example, "Show in File Explorer view - Samples." becomes
        /// show_in_file_explorer_view_samples.
        /// </summary>
        private static void AddFileExplorerShowInFileExplorerViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_in_file_explorer_view_my_documents",
                FileExplorerGroup,
                "Show in File Explorer view - My Documents.",
                swUserPreferenceToggle_e.swFileExplorerShowMyDocuments,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_in_file_explorer_view_my_computer",
                FileExplorerGroup,
                "Show in File Explorer view - My Computer.",
                swUserPreferenceToggle_e.swFileExplorerShowMyComputer,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_in_file_explorer_view_my_network_places",
                FileExplorerGroup,
                "Show in File Explorer view - My Network Places.",
                swUserPreferenceToggle_e.swFileExplorerShowMyNetworkPlaces,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_in_file_explorer_view_recent_documents",
                FileExplorerGroup,
                "Show in File Explorer view - Recent Documents.",
                swUserPreferenceToggle_e.swFileExplorerShowRecentDocuments,
                SolidWorksDocumentKinds.All));

            // Hidden referenced documents is the only entry in this set whose label continues in
            // lower case after the dash. The key is still fully lower-case, so a lookup by key
            // does not depend on the label's case.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_in_file_explorer_view_hidden_referenced_documents",
                FileExplorerGroup,
                "Show in File Explorer view - Hidden referenced documents.",
                swUserPreferenceToggle_e.swFileExplorerShowHiddenReferencedDocuments,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_in_file_explorer_view_samples",
                FileExplorerGroup,
                "Show in File Explorer view - Samples.",
                swUserPreferenceToggle_e.swFileExplorerShowSamples,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Backup page order is auto-recover, then backup cleanup, then save-to-version, and the
        /// entries land in the list in that order. AddBackupDefinitions also writes to BackupGroup,
        /// with different keys and enum members, so running both methods gives one group containing
        /// entries from each.
        /// </summary>
        private static void AddBackupPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddBackupAutoRecoverDefinitions(definitions);
            AddBackupBackupDefinitions(definitions);
            AddBackupSaveToVersionDefinitions(definitions);
        }

        /// <summary>
        /// Adds two auto-recover entries: an integer-valued choice and a folder path. The switch
        /// that enables auto-recover and the interval count are added by AddBackupDefinitions, not
        /// here.
        /// </summary>
        private static void AddBackupAutoRecoverDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Choice takes the option set returned by GetAutoSaveIntervalModeOptions, and that
            // call runs once each time this method runs. The preference itself is stored as an
            // integer (swAutoSaveIntervalMode), and the options are how that integer is presented.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "auto_recover_save_auto_recover_info_every_units",
                BackupGroup,
                "Auto-recover - Save auto-recover info every - < units >.",
                swUserPreferenceIntegerValue_e.swAutoSaveIntervalMode,
                SolidWorksPreferenceOptionSets.GetAutoSaveIntervalModeOptions(),
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Text(
                "auto_recover_auto_recover_folder",
                BackupGroup,
                "Auto-recover - Auto-recover folder.",
                swUserPreferenceStringValue_e.swAutoSaveDirectory,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a toggle and its companion number for removing old backups. The toggle maps to
        /// swBackupRemoveEnable and the number to swBackupRemoveInterval, and the two labels share
        /// the "Backup - Remove backups older" prefix.
        /// </summary>
        private static void AddBackupBackupDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "backup_remove_backups_older_not_supported_in_solidworks_design_connected_to_the",
                BackupGroup,
                "Backup - Remove backups older (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swBackupRemoveEnable,
                SolidWorksDocumentKinds.All));

            // Integer is given no numeric arguments. The Count calls elsewhere in this file each
            // pass two extra integers, so this day count carries none of the figures those entries
            // get.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "backup_remove_backups_older_than_n_days_not_supported_in_solidworks_design_connected_to",
                BackupGroup,
                "Backup - Remove backups older than < n > days (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceIntegerValue_e.swBackupRemoveInterval,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Both save-to-version entries are passed through SinceVersion with 2026, the highest year
        /// in this file. The toggle is added before the version choice, so it precedes that choice
        /// in the list.
        /// </summary>
        private static void AddBackupSaveToVersionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "enable_save_to_version_functionality",
                BackupGroup,
                "Enable Save to Version functionality.",
                swUserPreferenceToggle_e.swEnableSaveToVersion,
                SolidWorksDocumentKinds.All), 2026));

            // The choice gets its options from GetSaveToVersionOptions. The integer stored under
            // swSaveToVersion is one of the values that option set presents.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "save_to_version",
                BackupGroup,
                "Save to version - file format version used when saving documents.",
                swUserPreferenceIntegerValue_e.swSaveToVersion,
                SolidWorksPreferenceOptionSets.GetSaveToVersionOptions(),
                SolidWorksDocumentKinds.All), 2026));
        }

        /// <summary>
        /// Calls the ten external-reference section helpers in the order the entries should appear.
        /// Reordering these calls reorders the list, and removing one drops that section's entries
        /// without any other effect here.
        /// </summary>
        private static void AddExternalReferencesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddExternalReferencesOpenReferencedDocumentsWithReadOnlyAccessNDefinitions(definitions);
            AddExternalReferencesDonTPromptToSaveReadOnlyReferencedDocumentDefinitions(definitions);
            AddExternalReferencesAllowMultipleContextsForPartsWhenEditingInDefinitions(definitions);
            AddExternalReferencesLoadReferencedDocumentsDefinitions(definitions);
            AddExternalReferencesLoadDocumentsInMemoryOnlyDefinitions(definitions);
            AddExternalReferencesSearchExternalReferencesInDefinitions(definitions);
            AddExternalReferencesUpdateOutOfDateLinkedDesignTablesToNotSuppDefinitions(definitions);
            AddExternalReferencesAssembliesDefinitions(definitions);
            AddExternalReferencesShowXInFeatureTreeForBrokenExternalReferenDefinitions(definitions);
            AddExternalReferencesForceReferencedDocumentToSaveToCurrentMajoDefinitions(definitions);
        }

        /// <summary>
        /// Adds one toggle that maps to swExtRefOpenReadOnly. The label's note about the
        /// 3DEXPERIENCE platform is only text, and nothing in this code acts on it.
        /// </summary>
        private static void AddExternalReferencesOpenReferencedDocumentsWithReadOnlyAccessNDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "open_referenced_documents_with_read_only_access_not_supported_in_solidworks_design",
                ExternalReferencesGroup,
                "Open referenced documents with read-only access (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swExtRefOpenReadOnly,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one toggle that maps to swExtRefNoPromptOrSave. The key is the label lower-cased,
        /// with punctuation replaced by underscores and the tail cut off, so "Don't" becomes don_t.
        /// </summary>
        private static void AddExternalReferencesDonTPromptToSaveReadOnlyReferencedDocumentDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "don_t_prompt_to_save_read_only_referenced_documents_discard_changes_not_supported_in",
                ExternalReferencesGroup,
                "Don't prompt to save read-only referenced documents (discard changes) (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swExtRefNoPromptOrSave,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one toggle that maps to swExtRefMultipleContexts. Its key and label match word for
        /// word apart from case and separators.
        /// </summary>
        private static void AddExternalReferencesAllowMultipleContextsForPartsWhenEditingInDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "allow_multiple_contexts_for_parts_when_editing_in_assembly",
                ExternalReferencesGroup,
                "Allow multiple contexts for parts when editing in assembly.",
                swUserPreferenceToggle_e.swExtRefMultipleContexts,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the only Choice in the external-reference sections that is not year-tagged besides
        /// the design-table one. Its options come from GetLoadExternalReferencesOptions, and the
        /// value is stored as the integer preference swLoadExternalReferences.
        /// </summary>
        private static void AddExternalReferencesLoadReferencedDocumentsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "load_referenced_documents",
                ExternalReferencesGroup,
                "Load referenced documents.",
                swUserPreferenceIntegerValue_e.swLoadExternalReferences,
                SolidWorksPreferenceOptionSets.GetLoadExternalReferencesOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the in-memory loading toggle, passed through SinceVersion with 2017.
        /// </summary>
        private static void AddExternalReferencesLoadDocumentsInMemoryOnlyDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "load_documents_in_memory_only",
                ExternalReferencesGroup,
                "Load documents in memory only.",
                swUserPreferenceToggle_e.swExtRefLoadRefDocsInMemory,
                SolidWorksDocumentKinds.All), 2017));
        }

        /// <summary>
        /// Adds the search-folder toggle and two sub-options. The parent toggle
        /// (swUseFolderSearchRules) is added as built, while both sub-options are passed through
        /// SinceVersion with 2017. The parent always comes first in the list, ahead of its
        /// include-sub-folders and exclude-active-folders entries.
        /// </summary>
        private static void AddExternalReferencesSearchExternalReferencesInDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "search_external_references_in_reference_documents_specified_in_file_location_not",
                ExternalReferencesGroup,
                "Search external references in - Reference Documents specified in File Location (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swUseFolderSearchRules,
                SolidWorksDocumentKinds.All));

            // The include-sub-folders key shares its long prefix with the next entry's key and
            // differs only in the last segment: include_sub here, exclude below.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "search_external_references_in_reference_documents_specified_in_file_location_include_sub",
                ExternalReferencesGroup,
                "Search external references in - Reference Documents specified in File Location - Include sub-folders (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swExtRefIncludeSubFolders,
                SolidWorksDocumentKinds.All), 2017));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "search_external_references_in_reference_documents_specified_in_file_location_exclude",
                ExternalReferencesGroup,
                "Search external references in - Reference Documents specified in File Location - Exclude active folders and recent save locations (Not supported in SOLIDWORKS Design connected to the.",
                swUserPreferenceToggle_e.swExtRefExcludeActiveFoldersAndRecentSaveLocations,
                SolidWorksDocumentKinds.All), 2017));
        }

        /// <summary>
        /// Adds one Choice whose options come from
        /// GetExternalReferencesUpdateOutOfDateLinkedDesignTableOptions. It is stored as the
        /// integer preference swExternalReferencesUpdateOutOfDateLinkedDesignTable.
        /// </summary>
        private static void AddExternalReferencesUpdateOutOfDateLinkedDesignTablesToNotSuppDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "update_out_of_date_linked_design_tables_to_not_supported_in_solidworks_design_connected",
                ExternalReferencesGroup,
                "Update out-of-date linked design tables to (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceIntegerValue_e.swExternalReferencesUpdateOutOfDateLinkedDesignTable,
                SolidWorksPreferenceOptionSets.GetExternalReferencesUpdateOutOfDateLinkedDesignTableOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds five assembly toggles. The first two (swExtRefAutoGenNames and
        /// swExtRefUpdateCompNames) are added as built. The last three are passed through
        /// SinceVersion with 2020.
        /// </summary>
        private static void AddExternalReferencesAssembliesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "assemblies_automatically_generate_names_for_referenced_geometry",
                ExternalReferencesGroup,
                "Assemblies - Automatically generate names for referenced geometry.",
                swUserPreferenceToggle_e.swExtRefAutoGenNames,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "assemblies_update_component_names_when_documents_are_replaced_not_supported_in_solidworks",
                ExternalReferencesGroup,
                "Assemblies - Update component names when documents are replaced (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swExtRefUpdateCompNames,
                SolidWorksDocumentKinds.All));

            // The three year-tagged toggles share the key prefix
            // assemblies_allow_creation_of_references_external_to_the_model. The later two append
            // a suffix that distinguishes them, and each maps to its own toggle enum member.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "assemblies_allow_creation_of_references_external_to_the_model",
                ExternalReferencesGroup,
                "Assemblies - Allow creation of references external to the model.",
                swUserPreferenceToggle_e.swAllowCreationOfReferencesExternalToModel,
                SolidWorksDocumentKinds.All), 2020));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "assemblies_allow_creation_of_references_external_to_the_model_reference_component_type",
                ExternalReferencesGroup,
                "Assemblies - Allow creation of references external to the model - Reference component type:",
                swUserPreferenceToggle_e.swReferenceOnlyEnvelopeComponentType,
                SolidWorksDocumentKinds.All), 2020));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "assemblies_allow_creation_of_references_external_to_the_model_in_the_context_of",
                ExternalReferencesGroup,
                "Assemblies - Allow creation of references external to the model - In the context of:",
                swUserPreferenceToggle_e.swReferenceInContextOfTopLevelAssembly,
                SolidWorksDocumentKinds.All), 2020));
        }

        /// <summary>
        /// Adds one toggle that maps to swExtRefShowXInFeatureTree. The backslash-escaped quotes
        /// make the stored label contain literal quotation marks around x, while the key spells it
        /// as a plain x.
        /// </summary>
        private static void AddExternalReferencesShowXInFeatureTreeForBrokenExternalReferenDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_x_in_feature_tree_for_broken_external_references",
                ExternalReferencesGroup,
                "Show \"x\" in feature tree for broken external references.",
                swUserPreferenceToggle_e.swExtRefShowXInFeatureTree,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the last external-reference toggle, passed through SinceVersion with 2022, so it
        /// comes last in this page's part of the list.
        /// </summary>
        private static void AddExternalReferencesForceReferencedDocumentToSaveToCurrentMajoDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "force_referenced_document_to_save_to_current_major_version",
                ExternalReferencesGroup,
                "Force referenced document to save to current major version.",
                swUserPreferenceToggle_e.swExtRefForceSaveToCurrentVersion,
                SolidWorksDocumentKinds.All), 2022));
        }

        /// <summary>
        /// Adds four general toggles and then calls AddGeneralNamingDefinitions. The naming and
        /// display entries therefore always follow these four in the list, and both sets use
        /// GeneralGroup.
        /// </summary>
        private static void AddGeneralDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The keys in this method are short identifiers, not lower-cased labels, and the
            // labels describe the effect instead of repeating option text.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "input_dimension_value_on_create",
                GeneralGroup,
                "Prompt for the dimension value right after creating a dimension.",
                swUserPreferenceToggle_e.swInputDimValOnCreate,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "single_command_per_pick",
                GeneralGroup,
                "Close a sketch tool after a single use instead of keeping it active.",
                swUserPreferenceToggle_e.swSingleCommandPerPick,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_thumbnail_graphics",
                GeneralGroup,
                "Show thumbnail graphics of SolidWorks documents in Windows Explorer.",
                swUserPreferenceToggle_e.swThumbnailGraphics,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "open_last_used_document_at_start",
                GeneralGroup,
                "Reopen the last used document when SolidWorks starts.",
                swUserPreferenceToggle_e.swOpenLastUsedDocumentAtStart,
                SolidWorksDocumentKinds.All));

            AddGeneralNamingDefinitions(definitions);
        }

        /// <summary>
        /// Adds three language and dimension-name toggles and one year-tagged count. It is called
        /// only from AddGeneralDefinitions, at the end of that method.
        /// </summary>
        private static void AddGeneralNamingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_english_menus",
                GeneralGroup,
                "Use English menus and command names in a localized SolidWorks.",
                swUserPreferenceToggle_e.swUseEnglishLanguage,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_english_feature_names",
                GeneralGroup,
                "Use English names for new features and file names.",
                swUserPreferenceToggle_e.swUseEnglishLanguageFeatureNames,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_dimension_names",
                GeneralGroup,
                "Show dimension names next to dimension values.",
                swUserPreferenceToggle_e.swShowDimensionNames,
                SolidWorksDocumentKinds.All));

            // This is the only entry in the file where Count is wrapped in SinceVersion. Count
            // receives 0 and 100 as its two integer arguments, and SinceVersion then receives the
            // built entry with 2016.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Count(
                "maximum_recent_documents",
                GeneralGroup,
                "Number of documents kept in the recent documents list.",
                swUserPreferenceIntegerValue_e.swMaximumRecentDocuments,
                0,
                100,
                SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Adds five performance toggles, none of them year-tagged. Each maps to a
        /// swUserPreferenceToggle_e member, and the spelling
        /// swImageQualitySaveTesselationWithPartDoc is the enum member's own name.
        /// </summary>
        private static void AddPerformanceDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "verification_on_rebuild",
                PerformanceGroup,
                "Check every face against every other face during a rebuild. Slow but thorough.",
                swUserPreferenceToggle_e.swPerformanceVerifyOnRebuild,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "always_resolve_subassemblies",
                PerformanceGroup,
                "Resolve lightweight subassemblies automatically when an assembly opens.",
                swUserPreferenceToggle_e.swPerformanceAlwaysResolveSubassemblies,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_preview_during_open",
                PerformanceGroup,
                "Show the graphics preview while a document is opening.",
                swUserPreferenceToggle_e.swPerformancePreviewDuringOpen,
                SolidWorksDocumentKinds.All));

            // swShowErrorsEveryRebuild sits in PerformanceGroup beside the rebuild verification
            // toggle, so both rebuild-related options end up in the same group.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_errors_every_rebuild",
                PerformanceGroup,
                "Report rebuild errors after every rebuild instead of staying silent.",
                swUserPreferenceToggle_e.swShowErrorsEveryRebuild,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "save_tessellation_with_part",
                PerformanceGroup,
                "Save shaded tessellation data inside part documents.",
                swUserPreferenceToggle_e.swImageQualitySaveTesselationWithPartDoc,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds six backup and auto-recover entries to BackupGroup: an on/off switch and a count
        /// for each, then a location toggle and a folder path. These keys differ from the ones
        /// added by the Backup page helpers above, so running both methods adds no duplicate key.
        /// </summary>
        private static void AddBackupDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "auto_recover_enabled",
                BackupGroup,
                "Save auto-recover information for open documents.",
                swUserPreferenceToggle_e.swAutoSaveEnable,
                SolidWorksDocumentKinds.All));

            // Count receives 1 and 600 for the auto-recover interval. The interval's own enable
            // toggle is added just before it under the key auto_recover_enabled.
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "auto_recover_interval_minutes",
                BackupGroup,
                "Minutes between auto-recover saves.",
                swUserPreferenceIntegerValue_e.swAutoSaveInterval,
                1,
                600,
                SolidWorksDocumentKinds.All));

            // The backup switch and its copy count follow the same toggle-then-count pairing as
            // the auto-recover pair above.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "backup_enabled",
                BackupGroup,
                "Keep backup copies of previously saved documents.",
                swUserPreferenceToggle_e.swBackupEnable,
                SolidWorksDocumentKinds.All));

            // Count receives 1 and 10 for the number of backup copies. Unlike the
            // maximum-recent-documents count, whose first argument is 0, both counts in this
            // method start from 1.
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "backup_copies_per_document",
                BackupGroup,
                "Number of backup copies kept for each document.",
                swUserPreferenceIntegerValue_e.swBackupCopiesPerDocument,
                1,
                10,
                SolidWorksDocumentKinds.All));

            // This toggle (swSaveBackupFilesInSameLocationAsOriginal) and the backup_folder text
            // entry are separate preferences, and nothing here links one to the other.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "backup_in_original_folder",
                BackupGroup,
                "Store backup copies next to the original file instead of the backup folder.",
                swUserPreferenceToggle_e.swSaveBackupFilesInSameLocationAsOriginal,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Text(
                "backup_folder",
                BackupGroup,
                "Folder that stores backup copies.",
                swUserPreferenceStringValue_e.swBackupDirectory,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds three Text entries that hold template file paths for parts, assemblies and
        /// drawings, in that order. They share TemplatesGroup with the always-use-default-templates
        /// toggle added by AddTemplatesAlwaysUseTheseDefaultDocumentTemplatesDefinitions.
        /// </summary>
        private static void AddTemplateDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "default_part_template",
                TemplatesGroup,
                "Full path of the template used for new parts.",
                swUserPreferenceStringValue_e.swDefaultTemplatePart,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Text(
                "default_assembly_template",
                TemplatesGroup,
                "Full path of the template used for new assemblies.",
                swUserPreferenceStringValue_e.swDefaultTemplateAssembly,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Text(
                "default_drawing_template",
                TemplatesGroup,
                "Full path of the template used for new drawings.",
                swUserPreferenceStringValue_e.swDefaultTemplateDrawing,
                SolidWorksDocumentKinds.All));
        }
    }
}
