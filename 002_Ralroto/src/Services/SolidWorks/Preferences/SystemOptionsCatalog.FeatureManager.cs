/*
 * Builds catalog entries for SolidWorks system options in the Display, View, Selection and
 * FeatureManager groups by appending SolidWorksPreferenceDefinition objects to a list that the
 * caller owns. Each helper creates its entries through SolidWorksPreferenceFactory, passing a
 * snake_case key, a group, a label, the swconst enum member for the option, and
 * SolidWorksDocumentKinds.All. Choice entries also get an option set from
 * SolidWorksPreferenceOptionSets. Entries tied to a release year are wrapped by SinceVersion with
 * that year. The page methods call their helpers in a fixed sequence, and that sequence sets the
 * order of entries in the list.
 */
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Appends one toggle for scrollbars in the drawing graphics view. The toggle is wrapped by
        /// SinceVersion with 2019, so this entry carries a version number and the untagged entries
        /// in this file do not. Every helper takes the shared list and only calls Add on it, so a
        /// null list fails here with the usual List exception.
        /// </summary>
        private static void AddDisplayDisplayScrollbarsInGraphicsViewForDrawingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "display_scrollbars_in_graphics_view_for_drawings",
                    DisplayGroup,
                    "Display scrollbars in graphics view for drawings.",
                    swUserPreferenceToggle_e.swDisplayScrollbarsInGraphicsViewDrawings,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Appends the draft-quality ambient occlusion toggle with no SinceVersion wrapper. It is
        /// one of the plain entries, and the factory result goes straight into the list.
        /// </summary>
        private static void AddDisplayDisplayDraftQualityAmbientOcclusionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "display_draft_quality_ambient_occlusion",
                    DisplayGroup,
                    "Display draft quality ambient occlusion.",
                    swUserPreferenceToggle_e.swDraftQualityAmbientOcclusion,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the Speedpak graphics circle toggle, tagged through SinceVersion with 2013. The
        /// inner Toggle call builds the definition first, and SinceVersion receives that definition
        /// together with the year.
        /// </summary>
        private static void AddDisplayDisplaySpeedpakGraphicsCircleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "display_speedpak_graphics_circle",
                    DisplayGroup,
                    "Display Speedpak graphics circle.",
                    swUserPreferenceToggle_e.swDisplaySpeedpakGraphicsCircle,
                    SolidWorksDocumentKinds.All),
                2013));
        }

        /// <summary>
        /// Appends the pattern information tooltip toggle, tagged with 2014. Its key, label and
        /// enum member follow the same pattern as the other Display entries.
        /// </summary>
        private static void AddDisplayDisplayPatternInformationTooltipsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "display_pattern_information_tooltips",
                    DisplayGroup,
                    "Display pattern information tooltips.",
                    swUserPreferenceToggle_e.swDisplayPatternInformationTooltips,
                    SolidWorksDocumentKinds.All),
                2014));
        }

        /// <summary>
        /// Appends two breadcrumb toggles, and each is tagged separately. The first, for showing
        /// breadcrumbs on selection, gets 2016. The second, for showing them at the mouse pointer,
        /// gets 2019. Both share the "breadcrumbs_" key prefix and the "Breadcrumbs - " label
        /// prefix.
        /// </summary>
        private static void AddDisplayBreadcrumbsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "breadcrumbs_show_breadcrumbs_on_selection",
                    DisplayGroup,
                    "Breadcrumbs - Show breadcrumbs on selection.",
                    swUserPreferenceToggle_e.swShowBreadcrumbsOnSelection,
                    SolidWorksDocumentKinds.All),
                2016));

            // This entry takes its own year rather than its sibling's: it is wrapped with 2019
            // while the entry above uses 2016. Changing one year does not affect the other.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "breadcrumbs_show_breadcrumbs_at_mouse_pointer",
                    DisplayGroup,
                    "Breadcrumbs - Show breadcrumbs at mouse pointer.",
                    swUserPreferenceToggle_e.swShowBreadcrumbsAtMousePointer,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Appends the toggle for facet fins in Mesh BREP bodies, tagged with 2023. The key spells
        /// out "mesh_brep", and the enum member is swDisplayMeshBREPFacetFins.
        /// </summary>
        private static void AddDisplayDisplayFacetFinsInMeshBrepBodiesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "display_facet_fins_in_mesh_brep_bodies",
                    DisplayGroup,
                    "Display facet fins in Mesh BREP bodies.",
                    swUserPreferenceToggle_e.swDisplayMeshBREPFacetFins,
                    SolidWorksDocumentKinds.All),
                2023));
        }

        /// <summary>
        /// Appends the appearance visual style toggle, tagged with 2026, the highest year given in
        /// this file. The label offers two choices, DSPBR and legacy appearances, but the entry is
        /// still a Toggle bound to swDisplayDspbrAppearances, so it is stored as a boolean rather
        /// than a Choice.
        /// </summary>
        private static void AddDisplayAppearanceVisualStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "appearance_visual_style_dspbr_or_legacy_appearances",
                    DisplayGroup,
                    "Appearance Visual Style - DSPBR or Legacy Appearances.",
                    swUserPreferenceToggle_e.swDisplayDspbrAppearances,
                    SolidWorksDocumentKinds.All),
                2026));
        }

        /// <summary>
        /// Builds the View group by calling four helpers in order: mouse wheel zoom direction, zoom
        /// to fit, view rotation, then transitions. Together they add eight definitions, and their
        /// entries appear in the list in that order. Reordering these calls reorders the entries.
        /// </summary>
        private static void AddViewPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddViewReverseMouseWheelZoomDirectionDefinitions(definitions);
            AddViewZoomToFitWhenChangingToStandardViewsDefinitions(definitions);
            AddViewViewRotationDefinitions(definitions);
            AddViewTransitionsDefinitions(definitions);
        }

        /// <summary>
        /// Appends an untagged View toggle for reversing the mouse wheel zoom direction. It is
        /// bound to swViewReverseWheelZoomDirection and applies to all document kinds.
        /// </summary>
        private static void AddViewReverseMouseWheelZoomDirectionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "reverse_mouse_wheel_zoom_direction",
                    ViewGroup,
                    "Reverse mouse wheel zoom direction.",
                    swUserPreferenceToggle_e.swViewReverseWheelZoomDirection,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends an untagged View toggle whose label is about zoom to fit on standard views. It
        /// is bound to swViewZoomFitAndCenter; the enum name and the label wording differ, and the
        /// key follows the label.
        /// </summary>
        private static void AddViewZoomToFitWhenChangingToStandardViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "zoom_to_fit_when_changing_to_standard_views",
                    ViewGroup,
                    "Zoom to fit when changing to standard views.",
                    swUserPreferenceToggle_e.swViewZoomFitAndCenter,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds two rotation entries of different kinds. The arrow-key step uses Angle with a
        /// swUserPreferenceDoubleValue_e member. The mouse speed uses Integer with a
        /// swUserPreferenceIntegerValue_e member. So one setting goes through the double-valued
        /// preference family and the other through the integer family.
        /// </summary>
        private static void AddViewViewRotationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Angle(
                    "view_rotation_arrow_keys",
                    ViewGroup,
                    "View rotation - Arrow keys.",
                    swUserPreferenceDoubleValue_e.swViewRotationArrowKeys,
                    SolidWorksDocumentKinds.All));

            // Mouse speed is an Integer definition with no option set, unlike the Choice entries
            // further down, which pass a list of allowed values.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "view_rotation_mouse_speed",
                    ViewGroup,
                    "View rotation - Mouse speed.",
                    swUserPreferenceIntegerValue_e.swViewRotationMouseSpeed,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends four transition speed entries. All are Number definitions backed by
        /// swUserPreferenceDoubleValue_e members. Only the last one, for the view selector, is
        /// wrapped with a year.
        /// </summary>
        private static void AddViewTransitionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Number(
                    "transitions_view_transition",
                    ViewGroup,
                    "Transitions - View transition.",
                    swUserPreferenceDoubleValue_e.swViewAnimationSpeed,
                    SolidWorksDocumentKinds.All));

            // This entry and the isolate entry below use dedicated swViewTransition* members. The
            // first entry in this method uses swViewAnimationSpeed even though its key is
            // transitions_view_transition.
            definitions.Add(
                SolidWorksPreferenceFactory.Number(
                    "transitions_hide_show_component",
                    ViewGroup,
                    "Transitions - Hide/show component.",
                    swUserPreferenceDoubleValue_e.swViewTransitionHideShowComponent,
                    SolidWorksDocumentKinds.All));

            definitions.Add(
                SolidWorksPreferenceFactory.Number(
                    "transitions_isolate",
                    ViewGroup,
                    "Transitions - Isolate.",
                    swUserPreferenceDoubleValue_e.swViewTransitionIsolate,
                    SolidWorksDocumentKinds.All));

            // The view selector speed entry is wrapped by SinceVersion with 2013. Its inner
            // definition is built with Number, the same factory used by the three untagged
            // transition entries above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Number(
                    "transitions_view_selector",
                    ViewGroup,
                    "Transitions - View selector.",
                    swUserPreferenceDoubleValue_e.swViewSelectorSpeed,
                    SolidWorksDocumentKinds.All),
                2013));
        }

        /// <summary>
        /// Builds the Selection group from four helpers that add five definitions in total. The
        /// call order is bulk selection method, hidden edges, selection through transparency, then
        /// small face precision.
        /// </summary>
        private static void AddSelectionPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSelectionDefaultBulkSelectionMethodDefinitions(definitions);
            AddSelectionSelectionOfHiddenEdgesDefinitions(definitions);
            AddSelectionEnableSelectionThroughTransparencyDefinitions(definitions);
            AddSelectionEnhanceSmallFaceSelectionPrecisionDefinitions(definitions);
        }

        /// <summary>
        /// Appends the bulk selection toggle, tagged with 2023. The label names two methods, Lasso
        /// or Box, yet the entry is a Toggle bound to swEdgesDefaultBulkSelection2, so its value is
        /// stored as a boolean.
        /// </summary>
        private static void AddSelectionDefaultBulkSelectionMethodDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "default_bulk_selection_method_lasso_or_box",
                    SelectionGroup,
                    "Default bulk selection method - Lasso or Box.",
                    swUserPreferenceToggle_e.swEdgesDefaultBulkSelection2,
                    SolidWorksDocumentKinds.All),
                2023));
        }

        /// <summary>
        /// Appends two untagged toggles for selecting hidden edges. One covers wireframe and HLV
        /// modes; the other covers HLR and shaded modes. The keys differ only in the mode part, so
        /// each mode pair keeps its own entry and enum member.
        /// </summary>
        private static void AddSelectionSelectionOfHiddenEdgesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "selection_of_hidden_edges_allow_selection_in_wireframe_and_hlv_modes",
                    SelectionGroup,
                    "Selection of hidden edges - Allow selection in wireframe and HLV modes.",
                    swUserPreferenceToggle_e.swEdgesHiddenEdgeSelectionInWireframe,
                    SolidWorksDocumentKinds.All));

            // This Add passes the factory call directly, without a line break before it. The
            // result is the same untagged Toggle shape as the entry above, bound to
            // swEdgesHiddenEdgeSelectionInHLR.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "selection_of_hidden_edges_allow_selection_in_hlr_and_shaded_modes",
                SelectionGroup,
                "Selection of hidden edges - Allow selection in HLR and shaded modes.",
                swUserPreferenceToggle_e.swEdgesHiddenEdgeSelectionInHLR,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one untagged toggle for selecting through transparent geometry. It is bound to a
        /// member with the swDisplay prefix even though it is filed under SelectionGroup, so the
        /// group comes from the argument and not from the enum name.
        /// </summary>
        private static void AddSelectionEnableSelectionThroughTransparencyDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "enable_selection_through_transparency",
                SelectionGroup,
                "Enable selection through transparency.",
                swUserPreferenceToggle_e.swDisplayEnableSelectionThroughTransparency,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the small face selection precision toggle, tagged with 2015, the only
        /// year-tagged entry in the Selection group besides the bulk selection method.
        /// </summary>
        private static void AddSelectionEnhanceSmallFaceSelectionPrecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "enhance_small_face_selection_precision",
                    SelectionGroup,
                    "Enhance small face selection precision.",
                    swUserPreferenceToggle_e.swEnhanceSmallFaceSelectionPrecision,
                    SolidWorksDocumentKinds.All),
                2015));
        }

        /// <summary>
        /// Builds the FeatureManager group by calling its helpers in a fixed order. The blank lines
        /// split the calls into clusters: basic tree behavior, component and filter handling,
        /// language and tree display overrides, component name and description, comments and
        /// configuration view, and hide/show tree items. The list receives entries in exactly this
        /// call order.
        /// </summary>
        private static void AddFeatureManagerPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddFeatureManagerScrollSelectedItemIntoViewDefinitions(definitions);
            AddFeatureManagerNameFeatureOnCreationDefinitions(definitions);
            AddFeatureManagerArrowKeyNavigationDefinitions(definitions);
            AddFeatureManagerDynamicHighlightDefinitions(definitions);

            // These three helpers follow the four basic tree toggles, and of the three only the
            // auto-resolve entry carries a year.
            AddFeatureManagerAutoResolveLightweightComponentsUponExpansDefinitions(definitions);
            AddFeatureManagerUseTransparentFlyoutFeatureManagerTreeInPaDefinitions(definitions);
            AddFeatureManagerEnableFeatureManagerTreeFilterDefinitions(definitions);

            // The language drop-down comes right after the translated-names toggle, and both are
            // tagged with 2021.
            AddFeatureManagerShowTranslatedFeatureNamesInFeatureManagerDefinitions(definitions);
            AddFeatureManagerLanguageDropDownDefinitions(definitions);
            AddFeatureManagerOverrideDocumentLevelTreeDisplayDefinitions(definitions);

            // The component name and description settings are split across three numbered helpers.
            // Together they add nine entries in this order: primary, secondary, tertiary, then the
            // single-configuration rule.
            AddFeatureManagerComponentNameAndDescriptionDefinitions(definitions);
            AddFeatureManagerComponentNameAndDescriptionDefinitions2(definitions);
            AddFeatureManagerComponentNameAndDescriptionDefinitions3(definitions);

            // Comments come before the configuration view choice.
            AddFeatureManagerCommentsDefinitions(definitions);
            AddFeatureManagerSelectAConfigurationViewForTheFeatureManagDefinitions(definitions);

            // The hide/show tree items are spread across five numbered helpers, and their entries
            // are appended in numeric order.
            AddFeatureManagerHideShowTreeItemsDefinitions(definitions);
            AddFeatureManagerHideShowTreeItemsDefinitions2(definitions);
            AddFeatureManagerHideShowTreeItemsDefinitions3(definitions);
            AddFeatureManagerHideShowTreeItemsDefinitions4(definitions);
            AddFeatureManagerHideShowTreeItemsDefinitions5(definitions);
        }

        /// <summary>
        /// Appends an untagged toggle for scrolling the selected item into view. It is bound to
        /// swFeatureManagerEnsureVisible.
        /// </summary>
        private static void AddFeatureManagerScrollSelectedItemIntoViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "scroll_selected_item_into_view",
                FeatureManagerGroup,
                "Scroll selected item into view.",
                swUserPreferenceToggle_e.swFeatureManagerEnsureVisible,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends an untagged toggle for naming a feature when it is created, bound to
        /// swFeatureManagerNameFeatureWhenCreated.
        /// </summary>
        private static void AddFeatureManagerNameFeatureOnCreationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "name_feature_on_creation",
                FeatureManagerGroup,
                "Name feature on creation.",
                swUserPreferenceToggle_e.swFeatureManagerNameFeatureWhenCreated,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends an untagged toggle for arrow key navigation in the tree. It is bound to
        /// swFeatureManagerKeyboardNavigation, and the key is shortened to arrow_key_navigation.
        /// </summary>
        private static void AddFeatureManagerArrowKeyNavigationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "arrow_key_navigation",
                FeatureManagerGroup,
                "Arrow key navigation.",
                swUserPreferenceToggle_e.swFeatureManagerKeyboardNavigation,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends an untagged toggle for dynamic highlighting in the tree, bound to
        /// swFeatureManagerDynamicHighlight.
        /// </summary>
        private static void AddFeatureManagerDynamicHighlightDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "dynamic_highlight",
                FeatureManagerGroup,
                "Dynamic highlight.",
                swUserPreferenceToggle_e.swFeatureManagerDynamicHighlight,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends a toggle tagged with 2025 for resolving lightweight components when they are
        /// expanded in the tree. The enum member is abbreviated as
        /// swAutoResolveLightweightCompUponExpInFMTree; the key spells the wording out in full.
        /// </summary>
        private static void AddFeatureManagerAutoResolveLightweightComponentsUponExpansDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "auto_resolve_lightweight_components_upon_expansion_in_featuremanager_tree",
                    FeatureManagerGroup,
                    "Auto-resolve lightweight components upon expansion in FeatureManager tree.",
                    swUserPreferenceToggle_e.swAutoResolveLightweightCompUponExpInFMTree,
                    SolidWorksDocumentKinds.All),
                2025));
        }

        /// <summary>
        /// Appends an untagged toggle for the transparent flyout tree in parts and assemblies. The
        /// label names two document types, but the entry still passes SolidWorksDocumentKinds.All
        /// like every other entry here.
        /// </summary>
        private static void AddFeatureManagerUseTransparentFlyoutFeatureManagerTreeInPaDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_transparent_flyout_featuremanager_tree_in_parts_assemblies",
                FeatureManagerGroup,
                "Use transparent flyout FeatureManager tree in parts/assemblies.",
                swUserPreferenceToggle_e.swFeatureManagerTransparentFlyout,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends an untagged toggle that enables the tree filter, bound to
        /// swFeatureManagerEnableTreeFilter.
        /// </summary>
        private static void AddFeatureManagerEnableFeatureManagerTreeFilterDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "enable_featuremanager_tree_filter",
                FeatureManagerGroup,
                "Enable FeatureManager tree filter.",
                 swUserPreferenceToggle_e.swFeatureManagerEnableTreeFilter,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the translated feature names toggle, tagged with 2021. It pairs with the
        /// language Choice added next, which uses the same year.
        /// </summary>
        private static void AddFeatureManagerShowTranslatedFeatureNamesInFeatureManagerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "show_translated_feature_names_in_featuremanager_tree",
                    FeatureManagerGroup,
                    "Show translated feature names in FeatureManager tree.",
                    swUserPreferenceToggle_e.swFeatureManagerShowTranslatedNameInFMTree,
                    SolidWorksDocumentKinds.All),
                2021));
        }

        /// <summary>
        /// Appends a Choice tagged with 2021. The Choice is backed by the integer preference
        /// swFeatureManagerTranslatedLanguage, and its allowed values come from
        /// GetUserPreferencesLanguagesOptions. The option set is passed between the enum member and
        /// the document kinds, the argument order every Choice call in this file follows.
        /// </summary>
        private static void AddFeatureManagerLanguageDropDownDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "language_drop_down",
                    FeatureManagerGroup,
                    "Language drop-down.",
                    swUserPreferenceIntegerValue_e.swFeatureManagerTranslatedLanguage,
                    SolidWorksPreferenceOptionSets.GetUserPreferencesLanguagesOptions(),
                    SolidWorksDocumentKinds.All),
                2021));
        }

        /// <summary>
        /// Appends a toggle tagged with 2025 that lets the system setting override the tree display
        /// set at document level. It is bound to swOverrideTreeDisplaySysSettings.
        /// </summary>
        private static void AddFeatureManagerOverrideDocumentLevelTreeDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "override_document_level_tree_display",
                    FeatureManagerGroup,
                    "Override document level tree display.",
                    swUserPreferenceToggle_e.swOverrideTreeDisplaySysSettings,
                    SolidWorksDocumentKinds.All),
                2025));
        }

        /// <summary>
        /// Appends the primary identifier as a Choice tagged with 2025, using
        /// GetComponentIdentifierOptions and the integer member swPrimaryComponentIdentifier. It
        /// also appends the first three secondary toggles. The primary key is cut short of its long
        /// label, and the four entries here all carry the same year.
        /// </summary>
        private static void AddFeatureManagerComponentNameAndDescriptionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "component_name_and_description_primary_physical_product_title_component_name_component",
                    FeatureManagerGroup,
                    "Component Name and Description - Primary - Physical Product Title Component Name Component Description Enterprise Item Number.",
                    swUserPreferenceIntegerValue_e.swPrimaryComponentIdentifier,
                    SolidWorksPreferenceOptionSets.GetComponentIdentifierOptions(),
                    SolidWorksDocumentKinds.All),
                2025));

            // Each secondary setting is its own boolean toggle with its own enum member, so
            // several secondary items can be on at the same time, unlike the single primary Choice
            // above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_secondary_physical_product_description",
                    FeatureManagerGroup,
                    "Component Name and Description - (Secondary) - Physical Product Description.",
                    swUserPreferenceToggle_e.swSecondaryPhysicalProductDescription,
                    SolidWorksDocumentKinds.All),
                2025));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_secondary_enterprise_item_number",
                    FeatureManagerGroup,
                    "Component Name and Description - (Secondary) - Enterprise Item Number.",
                    swUserPreferenceToggle_e.swSecondaryEnterpriseItemNumber,
                    SolidWorksDocumentKinds.All),
                2025));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_secondary_component_description",
                    FeatureManagerGroup,
                    "Component Name and Description - (Secondary) - Component Description.",
                    swUserPreferenceToggle_e.swSecondaryComponentDescription,
                    SolidWorksDocumentKinds.All),
                2025));
        }

        /// <summary>
        /// Appends the remaining secondary toggle and three tertiary toggles, all tagged with 2025.
        /// The secondary configuration description entry is bound to swSecondaryConfigurationName,
        /// as written.
        /// </summary>
        private static void AddFeatureManagerComponentNameAndDescriptionDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_secondary_configuration_description",
                    FeatureManagerGroup,
                    "Component Name and Description - (Secondary) - Configuration Description.",
                    swUserPreferenceToggle_e.swSecondaryConfigurationName,
                    SolidWorksDocumentKinds.All),
                2025));
            // Tertiary labels use angle brackets and secondary labels use parentheses. The keys
            // drop both and use only the words "tertiary" and "secondary".
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_tertiary_display_state_name",
                    FeatureManagerGroup,
                    "Component Name and Description - <Tertiary> - Display State Name.",
                    swUserPreferenceToggle_e.swTertiaryDisplayStateName,
                    SolidWorksDocumentKinds.All),
                2025));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_tertiary_file_title",
                    FeatureManagerGroup,
                    "Component Name and Description - <Tertiary> - File Title.",
                    swUserPreferenceToggle_e.swTertiaryFileTitle,
                    SolidWorksDocumentKinds.All),
                2025));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_tertiary_revision",
                    FeatureManagerGroup,
                    "Component Name and Description - <Tertiary> - Revision.",
                    swUserPreferenceToggle_e.swTertiaryRevision,
                    SolidWorksDocumentKinds.All),
                2025));
        }

        /// <summary>
        /// Appends a single toggle tagged with 2025 that hides the configuration or display state
        /// name when only one exists. The key is cut short before the end of the label.
        /// </summary>
        private static void AddFeatureManagerComponentNameAndDescriptionDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "component_name_and_description_do_not_show_configuration_or_display_state_name_if_only",
                    FeatureManagerGroup,
                    "Component Name and Description - Do not show Configuration or Display State name if only one exists.",
                    swUserPreferenceToggle_e.swDoNotShowConfigOrDisplayStateName,
                    SolidWorksDocumentKinds.All),
                2025));
        }

        /// <summary>
        /// Appends two comment toggles, each tagged with 2017: one adds a timestamp to comments,
        /// the other shows comments in the PropertyManager. Both are bound to members with the
        /// swCollab prefix.
        /// </summary>
        private static void AddFeatureManagerCommentsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "comments_automatically_add_timestamp_to_comments",
                    FeatureManagerGroup,
                    "Comments - Automatically add timestamp to comments.",
                    swUserPreferenceToggle_e.swCollabAddTimeStampToComments,
                    SolidWorksDocumentKinds.All),
                2017));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "comments_show_comments_in_propertymanager",
                    FeatureManagerGroup,
                    "Comments - Show Comments in PropertyManager.",
                    swUserPreferenceToggle_e.swCollabShowCommentsInPropertyManager,
                    SolidWorksDocumentKinds.All),
                2017));
        }

        /// <summary>
        /// Appends a Choice tagged with 2022 for the configuration view in the tree area. Its
        /// allowed values come from GetFeatureManagerTreeViewCadfamilyOptions, and it is backed by
        /// the integer member swConfigurationViewForFeatureManagerTree. Per its label, the setting
        /// applies only to the 3DEXPERIENCE-connected product.
        /// </summary>
        private static void AddFeatureManagerSelectAConfigurationViewForTheFeatureManagDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "select_a_configuration_view_for_the_featuremanager_tree_area_only_cad_family_view_or_both",
                    FeatureManagerGroup,
                    "Select a configuration view for the FeatureManager Tree Area - Only CAD Family View or Both CAD Family and Configurations (SOLIDWORKS Design connected to the 3DEXPERIENCE platform only).",
                    swUserPreferenceIntegerValue_e.swConfigurationViewForFeatureManagerTree,
                    SolidWorksPreferenceOptionSets.GetFeatureManagerTreeViewCadfamilyOptions(),
                    SolidWorksDocumentKinds.All),
                2022));
        }

        /// <summary>
        /// Appends five untagged visibility Choices for blocks, design binder, annotations, solid
        /// bodies and surface bodies. Each is backed by its own swFeatureManager*Visibility integer
        /// member and shares the same kind of option set.
        /// </summary>
        private static void AddFeatureManagerHideShowTreeItemsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // GetAutoHideShowResponseOptions is called again for each of the five entries rather
            // than once and reused. Each Choice is handed the result of its own call.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hide_show_tree_items_blocks",
                FeatureManagerGroup,
                "Hide/show tree items - Blocks.",
                swUserPreferenceIntegerValue_e.swFeatureManagerBlocksVisibility, 
                SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hide_show_tree_items_design_binder",
                FeatureManagerGroup,
                "Hide/show tree items - Design Binder.",
                swUserPreferenceIntegerValue_e.swFeatureManagerDesignBinderVisibility,
                SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hide_show_tree_items_annotations",
                FeatureManagerGroup,
                "Hide/show tree items - Annotations.",
                swUserPreferenceIntegerValue_e.swFeatureManagerAnnotationsVisibility,
                SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hide_show_tree_items_solid_bodies",
                FeatureManagerGroup,
                "Hide/show tree items - Solid Bodies.",
                swUserPreferenceIntegerValue_e.swFeatureManagerSolidBodiesVisibility,
                SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hide_show_tree_items_surface_bodies",
                FeatureManagerGroup,
                "Hide/show tree items - Surface Bodies.",
                swUserPreferenceIntegerValue_e.swFeatureManagerSurfaceBodiesVisibility,
                SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
                SolidWorksDocumentKinds.All));
        }
    }
}
