/*
 * Builds the catalog of SOLIDWORKS system-option definitions that the program gets from
 * GetDefinitions. GetDefinitions creates one list and passes it down a chain of Add methods, and
 * each of them appends entries built by SolidWorksPreferenceFactory, so the order of the calls
 * fixes the order of the returned entries. An entry combines a snake_case key, one of the group
 * constants, a display label, a member of a swconst preference enum and a document-kind value.
 * Some entries are wrapped by SinceVersion together with a number. Every definition built in this
 * file passes SolidWorksDocumentKinds.All.
 */
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Group identifiers passed as the second argument of each factory call. Definitions from
        /// different Add methods end up in the same group only because they reuse the same
        /// constant, so changing a value here changes the group of every definition that uses that
        /// constant.
        /// </summary>
        private const string GeneralGroup = "general";
        private const string MessagesGroup = "messages";
        private const string SearchGroup = "search";
        private const string CollaborationGroup = "collaboration";
        private const string SynchronizeSettingsGroup = "synchronize_settings";
        private const string TouchGroup = "touch";
        private const string MbdGroup = "mbd";
        private const string PlatformIntegrationGroup = "platform_integration";
        private const string AssembliesGroup = "assemblies";
        private const string PerformanceGroup = "performance";
        private const string HoleWizardGroup = "hole_wizard";
        private const string ColorsGroup = "colors";
        private const string DisplayGroup = "display";
        private const string ViewGroup = "view";
        private const string SelectionGroup = "selection";
        private const string FeatureManagerGroup = "feature_manager";
        private const string DrawingsGroup = "drawings";
        private const string AreaHatchFillGroup = "area_hatch_fill";
        private const string DrawingDisplayStyleGroup = "drawing_display_style";
        private const string DrawingPerformanceGroup = "drawing_performance";
        private const string FileLocationsGroup = "file_locations";
        private const string TemplatesGroup = "templates";
        private const string FileExplorerGroup = "file_explorer";
        private const string BackupGroup = "backup";
        private const string ExternalReferencesGroup = "external_references";
        private const string MiscellaneousGroup = "miscellaneous";
        private const string SketchGroup = "sketch";
        private const string SketchSnapsGroup = "sketch_snaps";
        private const string SpinBoxIncrementsGroup = "spin_box_increments";

        /// <summary>
        /// Rebuilds the whole catalog from scratch on each call, with no caching. Nothing here
        /// checks keys, so if two Add methods emitted the same key, both entries would appear in
        /// the result.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<SolidWorksPreferenceDefinition> GetDefinitions()
        {
            // The one list that every Add method below appends to in place; no method returns a
            // list of its own.
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions = new System.Collections.Generic.List<SolidWorksPreferenceDefinition>();

            // These calls run in sequence, and the result keeps their order: entries from
            // AddGeneralDefinitions come first and those from AddApplicationDefinitions come last.
            // Reordering these calls reorders the returned catalog.
            AddGeneralDefinitions(definitions);
            AddPerformanceDefinitions(definitions);
            AddBackupDefinitions(definitions);
            AddTemplateDefinitions(definitions);
            AddFileLocationDefinitions(definitions);
            AddColorsDefinitions(definitions);
            AddMiscellaneousDefinitions(definitions);
            AddFilesDefinitions(definitions);
            AddDisplayDefinitions(definitions);
            AddDrawingsDefinitions(definitions);
            AddSketchDefinitions(definitions);
            AddAssembliesDefinitions(definitions);
            // Runs last, so the entries for the general, messages, search, collaboration,
            // synchronize-settings, touch and other application pages it fans out to follow the
            // entries of every page method called above.
            AddApplicationDefinitions(definitions);

            // The caller gets the List itself, typed as IEnumerable, with entries in insertion
            // order.
            return definitions;
        }

        /// <summary>
        /// Only forwards the shared list to the per-page methods. A new page is added by inserting
        /// one call here, at the position its entries should take in the result.
        /// </summary>
        private static void AddApplicationDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The general-page entries lead the application-page block because this call comes
            // first.
            AddGeneralPageDefinitions(definitions);
            AddMessagesPageDefinitions(definitions);
            AddSearchPageDefinitions(definitions);
            AddCollaborationPageDefinitions(definitions);
            AddSynchronizeSettingsPageDefinitions(definitions);
            AddTouchPageDefinitions(definitions);
            AddMbdPageDefinitions(definitions);
            AddPlatformIntegrationPageDefinitions(definitions);
        }

        /// <summary>
        /// Each call appends the entries for one option of the general page, in the listed order.
        /// Every method called here uses GeneralGroup and SolidWorksDocumentKinds.All.
        /// </summary>
        private static void AddGeneralPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddGeneralRecentDocumentsDefinitions(definitions);
            AddGeneralUseSystemSeparatorForDimensionsDefinitions(definitions);
            AddGeneralEnableConfirmationCornerDefinitions(definitions);
            AddGeneralAutoShowPropertyManagerDefinitions(definitions);
            AddGeneralAutoSizePropertyManagerWhenPanelsAreSplitDefinitions(definitions);
            AddGeneralAutomaticallyEditMacroAfterRecordingDefinitions(definitions);
            AddGeneralStopVstaDebuggerOnMacroExitDefinitions(definitions);
            AddGeneralEnableFeatureXpertDefinitions(definitions);
            AddGeneralEnableFreezeBarDefinitions(definitions);
            AddGeneralWhenRebuildErrorOccursDefinitions(definitions);
            AddGeneralCustomPropertyUsedAsComponentDescriptionDefinitions(definitions);
            AddGeneralShowLatestTechnicalAlertsAndNewsInWelcomeDDefinitions(definitions);
            AddGeneralCheckForSolutionsWhenSolidworksCrashesDefinitions(definitions);
            AddGeneralEnableSoundsForSolidworksEventsDefinitions(definitions);
            AddGeneralAllowCosmeticThreadsForUpgradeDefinitions(definitions);
            AddGeneralSolidworksCustomerExperienceImprovementProDefinitions(definitions);
        }

        /// <summary>
        /// Builds the toggle first and then passes it to SinceVersion with 2019. The list receives
        /// what SinceVersion returns rather than the bare Toggle result, so code that reads the
        /// catalog sees the wrapped definition.
        /// </summary>
        private static void AddGeneralRecentDocumentsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "recent_documents_include_documents_opened_from_other_documents",
                    GeneralGroup,
                    "Recent documents - Include documents opened from other documents.",
                    swUserPreferenceToggle_e.swIncludeDocumentsOpenedFromOtherDocuments,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// A plain Toggle with no SinceVersion wrapper. Its arguments are, in order: the key, the
        /// group, the label, the swUserPreferenceToggle_e member the entry maps to, and the
        /// document kinds.
        /// </summary>
        private static void AddGeneralUseSystemSeparatorForDimensionsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_system_separator_for_dimensions",
                GeneralGroup,
                "Use system separator for dimensions.",
                swUserPreferenceToggle_e.swUseSystemSeparatorForDims,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Another unwrapped toggle. Key and label follow the option text, and the enum member is
        /// named the same way.
        /// </summary>
        private static void AddGeneralEnableConfirmationCornerDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "enable_confirmation_corner",
                GeneralGroup,
                "Enable Confirmation Corner.",
                swUserPreferenceToggle_e.swEnableConfirmationCorner,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key spells PropertyManager as one lowercase word, "propertymanager", and does not
        /// split it on word boundaries.
        /// </summary>
        private static void AddGeneralAutoShowPropertyManagerDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "auto_show_propertymanager",
                GeneralGroup,
                "Auto-show PropertyManager.",
                swUserPreferenceToggle_e.swAutoShowPropertyManager,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The enum member swAutoSizePropertyManager omits the "when panels are split" part that
        /// the key and label carry. Match entries by key or by enum member, not by comparing one
        /// name with the other.
        /// </summary>
        private static void AddGeneralAutoSizePropertyManagerWhenPanelsAreSplitDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "auto_size_propertymanager_when_panels_are_split",
                GeneralGroup,
                "Auto-size PropertyManager when panels are split.",
                swUserPreferenceToggle_e.swAutoSizePropertyManager,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The enum member name (swEditMacroAfterRecord) differs from the key wording, so a search
        /// for the key will not find the enum member.
        /// </summary>
        private static void AddGeneralAutomaticallyEditMacroAfterRecordingDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "automatically_edit_macro_after_recording",
                GeneralGroup,
                "Automatically edit macro after recording.",
                swUserPreferenceToggle_e.swEditMacroAfterRecord,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// An unwrapped toggle that maps to swStopDebuggingVstaOnExit.
        /// </summary>
        private static void AddGeneralStopVstaDebuggerOnMacroExitDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "stop_vsta_debugger_on_macro_exit",
                GeneralGroup,
                "Stop VSTA debugger on macro exit.",
                swUserPreferenceToggle_e.swStopDebuggingVstaOnExit,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The FeatureXpert option maps to swUserEnableAutoFix. The enum name shares no words with
        /// the key or label, so changing this mapping needs care.
        /// </summary>
        private static void AddGeneralEnableFeatureXpertDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "enable_featurexpert",
                GeneralGroup,
                "Enable FeatureXpert.",
                swUserPreferenceToggle_e.swUserEnableAutoFix,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// An unwrapped toggle; the enum member here is swUserEnableFreezeBar.
        /// </summary>
        private static void AddGeneralEnableFreezeBarDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "enable_freeze_bar",
                GeneralGroup,
                "Enable Freeze bar.",
                swUserPreferenceToggle_e.swUserEnableFreezeBar,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Choice uses a swUserPreferenceIntegerValue_e member, unlike Toggle, and adds an option
        /// set as the fifth argument. GetStopContinuePromptOptions runs once per GetDefinitions
        /// call, because the whole catalog is rebuilt each time.
        /// </summary>
        private static void AddGeneralWhenRebuildErrorOccursDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "when_rebuild_error_occurs",
                GeneralGroup,
                "When rebuild error occurs.",
                swUserPreferenceIntegerValue_e.swRebuildErrorAction,
                SolidWorksPreferenceOptionSets.GetStopContinuePromptOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Text is the string-valued kind, so it takes a swUserPreferenceStringValue_e member. The
        /// three enum families used in this file match the three value shapes: toggle, integer or
        /// choice, and text.
        /// </summary>
        private static void AddGeneralCustomPropertyUsedAsComponentDescriptionDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "custom_property_used_as_component_description",
                GeneralGroup,
                "Custom property used as component description.",
                swUserPreferenceStringValue_e.swCustomPropertyUsedAsComponentDescription,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key is cut short of the full label, ending at "not_supported_in_solidworks", and the
        /// label keeps the whole parenthetical. The enum member is swShowNewsFeedsInTaskPane, whose
        /// name does not match the key.
        /// </summary>
        private static void AddGeneralShowLatestTechnicalAlertsAndNewsInWelcomeDDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_latest_technical_alerts_and_news_in_welcome_dialog_not_supported_in_solidworks",
                GeneralGroup,
                "Show latest Technical Alerts and News in Welcome dialog (Not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
                swUserPreferenceToggle_e.swShowNewsFeedsInTaskPane,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Wrapped by SinceVersion with 2018.
        /// </summary>
        private static void AddGeneralCheckForSolutionsWhenSolidworksCrashesDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "check_for_solutions_when_solidworks_crashes",
                    GeneralGroup,
                    "Check for solutions when SOLIDWORKS crashes.",
                    swUserPreferenceToggle_e.swCheckCrashSolutions,
                    SolidWorksDocumentKinds.All),
                2018));
        }

        /// <summary>
        /// Wrapped by SinceVersion with 2013, the smallest number passed to SinceVersion in this
        /// file.
        /// </summary>
        private static void AddGeneralEnableSoundsForSolidworksEventsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "enable_sounds_for_solidworks_events",
                    GeneralGroup,
                    "Enable sounds for SOLIDWORKS events.",
                    swUserPreferenceToggle_e.swEnableSoundsForSolidWorksEvents,
                    SolidWorksDocumentKinds.All),
                2013));
        }

        /// <summary>
        /// Wrapped with 2019, the same number as the recent-documents toggle at the top of this
        /// page.
        /// </summary>
        private static void AddGeneralAllowCosmeticThreadsForUpgradeDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "allow_cosmetic_threads_for_upgrade",
                    GeneralGroup,
                    "Allow cosmetic threads for upgrade.",
                    swUserPreferenceToggle_e.swEnableAllowCosmeticThreadsUpgrade,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// A Choice backed by swPerformanceFeedback, whose option set comes from
        /// GetPerformanceFeedbackOptions. The key is much shorter than the label.
        /// </summary>
        private static void AddGeneralSolidworksCustomerExperienceImprovementProDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "solidworks_customer_experience_improvement_program_help_make_solidworks_products_better",
                GeneralGroup,
                "SOLIDWORKS Customer Experience Improvement Program - Help make SOLIDWORKS products better by automatically sending your log files to DS SOLIDWORKS Corporation (Not supported in SOLIDWORKS.",
                swUserPreferenceIntegerValue_e.swPerformanceFeedback,
                SolidWorksPreferenceOptionSets.GetPerformanceFeedbackOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the messages-page entries in this order. Every entry uses MessagesGroup, and
        /// some methods add more than one entry.
        /// </summary>
        private static void AddMessagesPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddMessagesNotificationsDefinitions(definitions);
            AddMessagesRebuildErrorsDefinitions(definitions);
            AddMessagesWarnStartingASketchInTheContextOfAnAssemblDefinitions(definitions);
            AddMessagesFeatureManagerTreeDefinitions(definitions);
            AddMessagesAssembliesDefinitions(definitions);
            AddMessagesCircularReferencesDefinitions(definitions);
            AddMessagesSystemNotificationsDefinitions(definitions);
            AddMessagesDismissedMessagesDefinitions(definitions);
        }

        /// <summary>
        /// Adds two toggle-and-value pairs, four entries in all. The first pair
        /// (swSaveReminderEnable with swSaveReminderInterval) is unwrapped. The second pair (the
        /// auto-dismiss toggle and its interval) is wrapped with 2013 on both halves.
        /// </summary>
        private static void AddMessagesNotificationsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "notifications_remind_me_when_a_document_has_not_been_saved_for",
                MessagesGroup,
                "Notifications - Remind me when a document has not been saved for.",
                swUserPreferenceToggle_e.swSaveReminderEnable,
                SolidWorksDocumentKinds.All));
            // The integer companion of the toggle above. It reuses the toggle's key with an "_n"
            // suffix, and its label adds "- < n >", so each of the two entries keeps its own key
            // while both stay recognizably linked.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "notifications_remind_me_when_a_document_has_not_been_saved_for_n",
                MessagesGroup,
                "Notifications - Remind me when a document has not been saved for - < n >.",
                swUserPreferenceIntegerValue_e.swSaveReminderInterval,
                SolidWorksDocumentKinds.All));
            // Both halves of the auto-dismiss pair carry 2013, so the toggle and its interval are
            // tagged alike. If only one of the two numbers were changed, the pair would be tagged
            // differently.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "notifications_automatically_dismiss_notifications_after",
                    MessagesGroup,
                    "Notifications - Automatically dismiss notifications after.",
                    swUserPreferenceToggle_e.swSaveReminderAutoDismissEnable,
                    SolidWorksDocumentKinds.All),
                2013));
            // Integer entries can be wrapped by SinceVersion the same way toggles are, because the
            // factory result is passed in as the first argument whatever its kind.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "notifications_automatically_dismiss_notifications_after_n",
                    MessagesGroup,
                    "Notifications - Automatically dismiss notifications after - < n >.",
                    swUserPreferenceIntegerValue_e.swSaveReminderAutoDismissInterval,
                    SolidWorksDocumentKinds.All),
                2013));
        }

        /// <summary>
        /// A single unwrapped toggle that maps to swWarnSaveUpdateErrors.
        /// </summary>
        private static void AddMessagesRebuildErrorsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "rebuild_errors_warn_me_when_saving_documents_with_rebuild_errors",
                MessagesGroup,
                "Rebuild errors - Warn me when saving documents with rebuild errors.",
                swUserPreferenceToggle_e.swWarnSaveUpdateErrors,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Wrapped with 2014, the same number the assemblies-message pair uses below.
        /// </summary>
        private static void AddMessagesWarnStartingASketchInTheContextOfAnAssemblDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "warn_starting_a_sketch_in_the_context_of_an_assembly",
                    MessagesGroup,
                    "Warn starting a sketch in the context of an assembly.",
                    swUserPreferenceToggle_e.swWarnStartingSketchInContextAssembly,
                    SolidWorksDocumentKinds.All),
                2014));
        }

        /// <summary>
        /// Adds two entries with different wrapping. The display-warnings Choice is unwrapped and
        /// takes its options from GetFeatureManagerDisplayWarningsOptions. The
        /// missing-mate-references toggle is wrapped with 2015.
        /// </summary>
        private static void AddMessagesFeatureManagerTreeDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "featuremanager_tree_display_featuremanager_tree_warnings",
                MessagesGroup,
                "FeatureManager tree - Display FeatureManager tree warnings.",
                swUserPreferenceIntegerValue_e.swFeatureManagerDisplayWarnings,
                SolidWorksPreferenceOptionSets.GetFeatureManagerDisplayWarningsOptions(),
                SolidWorksDocumentKinds.All));
            // The only definition in this file that passes 2015 to SinceVersion.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "featuremanager_tree_treat_missing_mate_references_as_errors",
                    MessagesGroup,
                    "FeatureManager tree - Treat missing mate references as errors.",
                    swUserPreferenceToggle_e.swShowMateReferenceErrors,
                    SolidWorksDocumentKinds.All),
                2015));
        }

        /// <summary>
        /// Another toggle-and-value pair, with both halves wrapped with 2014. The integer key ends
        /// in "seconds" rather than "_n", so the "_n" suffix is not the only companion-key pattern
        /// in the catalog.
        /// </summary>
        private static void AddMessagesAssembliesDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "assemblies_automatically_dismiss_reference_and_update_messages_after",
                    MessagesGroup,
                    "Assemblies - Automatically dismiss reference and update messages after.",
                    swUserPreferenceToggle_e.swWhileOpeningAssembliesAutoDismissMessages,
                    SolidWorksDocumentKinds.All),
                2014));
            // The key and label spell "upate", unlike the toggle above. Lookups by key must use
            // the string exactly as written here.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "assemblies_automatically_dismiss_reference_and_upate_messages_after_seconds",
                    MessagesGroup,
                    "Assemblies - Automatically dismiss reference and upate messages after - seconds.",
                    swUserPreferenceIntegerValue_e.swAssemblyOpenMessagesDismissTime,
                    SolidWorksDocumentKinds.All),
                2014));
        }

        /// <summary>
        /// Two Choice entries, each with its own option-set method. The second key differs from the
        /// first only by "potential", so the two keys stay distinct.
        /// </summary>
        private static void AddMessagesCircularReferencesDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "circular_references_display_circular_references_in_equations",
                MessagesGroup,
                "Circular references - Display circular references in equations.",
                swUserPreferenceIntegerValue_e.swShowEquationCircularReferencesMessage,
                SolidWorksPreferenceOptionSets.GetDisplayCircularReferencesInEquationsOptions(),
                SolidWorksDocumentKinds.All));
            // This Choice maps to swShowEquationPotentialCircularReferencesMessage and uses the
            // options from GetDisplayPotentialCircularReferencesInEquationsOptions.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "circular_references_display_potential_circular_references_in_equations",
                MessagesGroup,
                "Circular references - Display potential circular references in equations.",
                swUserPreferenceIntegerValue_e.swShowEquationPotentialCircularReferencesMessage,
                SolidWorksPreferenceOptionSets.GetDisplayPotentialCircularReferencesInEquationsOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Wrapped with 2022. The enum member is swSystemNotificationHideGraphicsNotification.
        /// </summary>
        private static void AddMessagesSystemNotificationsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "system_notifications_hide_graphics_card_driver_notifications",
                    MessagesGroup,
                    "System Notifications - Hide graphics card/driver notifications.",
                    swUserPreferenceToggle_e.swSystemNotificationHideGraphicsNotification,
                    SolidWorksDocumentKinds.All),
                2022));
        }

        /// <summary>
        /// Wrapped with 2026, the largest number passed to SinceVersion in this file.
        /// </summary>
        private static void AddMessagesDismissedMessagesDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "dismissed_messages_show_dismissed_messages_icon_in_status_bar",
                    MessagesGroup,
                    "Dismissed messages - Show dismissed messages icon in status bar.",
                    swUserPreferenceToggle_e.swShowDismissedMessagesIconInStatusBar,
                    SolidWorksDocumentKinds.All),
                2026));
        }

        /// <summary>
        /// Appends the search-page entries. Every one of them uses SearchGroup.
        /// </summary>
        private static void AddSearchPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSearchShowSolidworksSearchBoxDefinitions(definitions);
            AddSearchFileAndModelSearchDefinitions(definitions);
        }

        /// <summary>
        /// Wrapped with 2013, unlike the four file-and-model-search entries added after it.
        /// </summary>
        private static void AddSearchShowSolidworksSearchBoxDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "show_solidworks_search_box",
                    SearchGroup,
                    "Show SOLIDWORKS search box.",
                    swUserPreferenceToggle_e.swSearchShowSolidWorksSearchBox,
                    SolidWorksDocumentKinds.All),
                2013));
        }

        /// <summary>
        /// Adds four unwrapped entries of three kinds: a toggle, two integers and a Choice. This
        /// shows that one page method can mix value kinds.
        /// </summary>
        private static void AddSearchFileAndModelSearchDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "file_and_model_search_search_while_typing_incremental_search",
                SearchGroup,
                "File and Model Search - Search while typing (incremental search).",
                swUserPreferenceToggle_e.swSearchWhileTyping,
                SolidWorksDocumentKinds.All));
            // An integer entry that stands alone, with no enabling toggle paired to it.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "file_and_model_search_results_per_page",
                SearchGroup,
                "File and Model Search - Results per page.",
                swUserPreferenceIntegerValue_e.swSearchResultsPerPage,
                SolidWorksDocumentKinds.All));
            // An integer mapped to swSearchMaxResultsPerDataSource. The key follows the label
            // wording.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "file_and_model_search_maximum_results_per_data_source",
                SearchGroup,
                "File and Model Search - Maximum results per data source.",
                swUserPreferenceIntegerValue_e.swSearchMaxResultsPerDataSource,
                SolidWorksDocumentKinds.All));
            // The option set comes from GetSearchIndexingPerformanceOptions and is called once per
            // catalog build.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "file_and_model_search_indexing_performance",
                SearchGroup,
                "File and Model Search - Indexing Performance.",
                swUserPreferenceIntegerValue_e.swSearchIndexingPerformance,
                SolidWorksPreferenceOptionSets.GetSearchIndexingPerformanceOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends three collaboration toggles. Each is unwrapped and uses CollaborationGroup.
        /// </summary>
        private static void AddCollaborationPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddCollaborationEnableMultiUserEnvironmentDefinitions(definitions);
            AddCollaborationAddShortcutMenuItemsForMultiUserEnvironmenDefinitions(definitions);
            AddCollaborationCheckIfFilesOpenedReadOnlyHaveBeenModifiedDefinitions(definitions);
        }

        /// <summary>
        /// Maps to swCollabEnableMultiUser. The other two collaboration entries use the same
        /// swCollab prefix.
        /// </summary>
        private static void AddCollaborationEnableMultiUserEnvironmentDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "enable_multi_user_environment",
                CollaborationGroup,
                "Enable multi-user environment.",
                swUserPreferenceToggle_e.swCollabEnableMultiUser,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The method name is spelled "Environmen", while the key and label spell it in full. The
        /// call in the page method must use the name as declared.
        /// </summary>
        private static void AddCollaborationAddShortcutMenuItemsForMultiUserEnvironmenDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "add_shortcut_menu_items_for_multi_user_environment",
                CollaborationGroup,
                "Add shortcut menu items for multi-user environment.",
                swUserPreferenceToggle_e.swCollabAddShortcutMenuItems,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The last collaboration entry; the enum member is swCollabCheckReadOnlyModifiedByOthers.
        /// </summary>
        private static void AddCollaborationCheckIfFilesOpenedReadOnlyHaveBeenModifiedDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "check_if_files_opened_read_only_have_been_modified_by_other_users",
                CollaborationGroup,
                "Check if files opened read-only have been modified by other users.",
                swUserPreferenceToggle_e.swCollabCheckReadOnlyModifiedByOthers,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Both methods called here wrap every entry they add with 2021, so the whole
        /// synchronize-settings page carries one number.
        /// </summary>
        private static void AddSynchronizeSettingsPageDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSynchronizeSettingsLastSynchronizationDefinitions(definitions);
            AddSynchronizeSettingsAutomaticSynchronizationDefinitions(definitions);
        }

        /// <summary>
        /// The only Text entry on this page. It maps to swLastSynchronizationTimeStamp and is
        /// wrapped with 2021.
        /// </summary>
        private static void AddSynchronizeSettingsLastSynchronizationDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Text(
                    "last_synchronization",
                    SynchronizeSettingsGroup,
                    "Last Synchronization.",
                    swUserPreferenceStringValue_e.swLastSynchronizationTimeStamp,
                    SolidWorksDocumentKinds.All),
                2021));
        }

        /// <summary>
        /// Adds a master toggle and three toggles for the settings to include, four entries in all.
        /// Each one is wrapped with 2021 and uses SynchronizeSettingsGroup.
        /// </summary>
        private static void AddSynchronizeSettingsAutomaticSynchronizationDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "automatic_synchronization_automatically_synchronize_settings",
                    SynchronizeSettingsGroup,
                    "Automatic Synchronization - Automatically synchronize settings.",
                    swUserPreferenceToggle_e.swAutomaticSyncSettings,
                    SolidWorksDocumentKinds.All),
                2021));
            // The keys of the include-settings toggles start with
            // "automatic_synchronization_settings_to_include_", followed by the name of the
            // setting. The enum members follow the same pattern with an underscore before the
            // setting.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "automatic_synchronization_settings_to_include_system_options",
                    SynchronizeSettingsGroup,
                    "Automatic Synchronization - Settings to include - System Options.",
                    swUserPreferenceToggle_e.swAutoSyncSettingsToInclude_SystemOptions,
                    SolidWorksDocumentKinds.All),
                2021));
            // The second include toggle maps to swAutoSyncSettingsToInclude_FileLocations.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "automatic_synchronization_settings_to_include_file_locations",
                    SynchronizeSettingsGroup,
                    "Automatic Synchronization - Settings to include - File Locations.",
                    swUserPreferenceToggle_e.swAutoSyncSettingsToInclude_FileLocations,
                    SolidWorksDocumentKinds.All),
                2021));
            // The third include toggle. It is the last entry appended for this page.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "automatic_synchronization_settings_to_include_customizations",
                    SynchronizeSettingsGroup,
                    "Automatic Synchronization - Settings to include - Customizations.",
                    swUserPreferenceToggle_e.swAutoSyncSettingsToInclude_Customizations,
                    SolidWorksDocumentKinds.All),
                2021));
        }

        /// <summary>
        /// Forwards the list to the two touch-page methods in order, so rotate-and-pan entries come
        /// before the automatic pop-up selection-tool entries.
        /// </summary>
        private static void AddTouchPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddTouchRotateAndPanDefinitions(definitions);
            AddTouchAutomaticallyPopUpSelectionToolWhileHuntinDefinitions(definitions);
        }
    }
}
