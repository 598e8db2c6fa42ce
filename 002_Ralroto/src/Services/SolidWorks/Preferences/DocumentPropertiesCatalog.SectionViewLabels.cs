/*
 * Builds the SolidWorks document-property definitions for the detail, orthographic, other and
 * section view label groups, appending each one to a list the caller supplies. Each entry starts
 * from a factory call: Toggle, Choice, Text or Length. That call takes a string key, a group
 * constant, a display label, a SolidWorks user-preference enum id and the document kinds. The
 * result may then be wrapped by WithDetailingOption, which attaches a swUserPreferenceOption_e,
 * and by SinceVersion, which attaches a release year. The methods only append and never read or
 * remove entries, so the list order is the order in which the Add calls run, and calling a method
 * twice on one list adds its entries twice.
 */
using System.Collections.Generic;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
  internal static partial class DocumentPropertiesCatalog
  {
    /// <summary>
    /// Adds the detail-view stacked/in-line toggle. Its key "stacked_or_in_line" has no group
    /// prefix. The section-view toggle further down uses a prefixed key, so the two keys stay
    /// distinct.
    /// </summary>
    private static void AddDetailViewLabelsStackedOrInLineDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // Toggle builds the boolean definition first, and WithDetailingOption then pairs it with
      // swDetailingDetailView. Unlike the last two toggles in this group, it is not wrapped by
      // SinceVersion.
      definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
              SolidWorksPreferenceFactory.Toggle(
                      "stacked_or_in_line",
                      DetailViewLabelsGroup,
                      "Stacked or In-line.",
                      swUserPreferenceToggle_e.swDetailingDetailViewLabels_Stacked,
                      SolidWorksDocumentKinds.All),
              swUserPreferenceOption_e.swDetailingDetailView));
    }

    /// <summary>
    /// Adds the detail-view "Display label above view" toggle. The same label is used in the
    /// orthographic, other and section groups, so only the key and the group tell these entries
    /// apart.
    /// </summary>
    private static void AddDetailViewLabelsDisplayLabelAboveViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The wrapping matches the stacked toggle: a Toggle for
      // swDetailingDetailViewLabels_AboveView, scoped with swDetailingDetailView, and no
      // release-year wrapper.
      definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
              SolidWorksPreferenceFactory.Toggle(
                      "detail_view_labels_display_label_above_view",
                      DetailViewLabelsGroup,
                      "Display label above view.",
                      swUserPreferenceToggle_e.swDetailingDetailViewLabels_AboveView,
                      SolidWorksDocumentKinds.All),
              swUserPreferenceOption_e.swDetailingDetailView));
    }

    /// <summary>
    /// Adds the detail-view toggle for location labels on new views. This toggle carries a
    /// release-year floor.
    /// </summary>
    private static void AddDetailViewLabelsIncludeLocationLabelsForNewViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // Calls run inside out. Toggle creates the definition, WithDetailingOption adds
      // swDetailingDetailView, and SinceVersion wraps that result with 2015. Moving SinceVersion
      // inside would mean handing it a bare toggle rather than the option-scoped one.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Toggle(
                              "detail_view_labels_include_location_labels_for_new_views",
                              DetailViewLabelsGroup,
                              "Include location labels for new views.",
                              swUserPreferenceToggle_e.swDetailingDetailView_IncludeLocationLabelsForNewViews,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingDetailView),
              2015));
    }

    /// <summary>
    /// Adds the detail-view toggle for scaling the jagged outline by view scale. It has the latest
    /// floor among the entries in this group.
    /// </summary>
    private static void AddDetailViewLabelsScaleByViewScaleForJaggedOutlineDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // Built the same way as the entry above, but with 2017 as the year. This is the only literal
      // 2017 in this set of definitions.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Toggle(
                              "scale_by_view_scale_for_jagged_outline",
                              DetailViewLabelsGroup,
                              "Scale by view scale for Jagged outline.",
                              swUserPreferenceToggle_e.swDetailingDetailViewLabels_ScaleForJaggedOutline,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingDetailView),
              2017));
    }

    /// <summary>
    /// Adds the detail-view layer text preference.
    /// </summary>
    private static void AddDetailViewLabelsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // swDetailingLayer is the string id that the orthographic, other and section layer entries
      // also use. What separates the four entries is their keys and the detailing option each
      // passes. Here that option is swDetailingDetailView. Changing the option would make this
      // entry address another view type's layer setting.
      definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
              SolidWorksPreferenceFactory.Text(
                      "detail_view_labels_layer",
                      DetailViewLabelsGroup,
                      "Layer.",
                      swUserPreferenceStringValue_e.swDetailingLayer,
                      SolidWorksDocumentKinds.All),
              swUserPreferenceOption_e.swDetailingDetailView));
    }

    /// <summary>
    /// Builds the orthographic view-label group by calling five helpers in a fixed order. That
    /// order becomes the order of these entries in the list.
    /// </summary>
    private static void AddOrthographicViewLabelsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The view-label-on-creation toggle comes first, then the label-options entries, which are
      // split across two helpers. After them come display-above-view and, last, the layer.
      AddOrthographicViewLabelsAddViewLabelOnCreationDefinitions(definitions);
      AddOrthographicViewLabelsLabelOptionsDefinitions(definitions);
      AddOrthographicViewLabelsLabelOptionsDefinitions2(definitions);
      AddOrthographicViewLabelsDisplayLabelAboveViewDefinitions(definitions);
      AddOrthographicViewLabelsLayerDefinitions(definitions);
    }

    /// <summary>
    /// Adds the orthographic toggle for adding a view label when a view is created.
    /// </summary>
    private static void AddOrthographicViewLabelsAddViewLabelOnCreationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // This toggle is wrapped only by SinceVersion with 2014 and has no detailing option. The
      // matching other-view entry carries both wrappers.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Toggle(
                      "add_view_label_on_creation",
                      OrthographicViewLabelsGroup,
                      "Add view label on creation.",
                      swUserPreferenceToggle_e.swDetailingOrthoView_AddViewLabelOnViewCreation,
                      SolidWorksDocumentKinds.All),
              2014));
    }

    /// <summary>
    /// Adds the first four orthographic label-option entries in this order: per-standard toggle,
    /// name choice, custom name text and scale choice.
    /// </summary>
    private static void AddOrthographicViewLabelsLabelOptionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The per-standard toggle has no wrappers, so it is added as Toggle returns it.
      definitions.Add(SolidWorksPreferenceFactory.Toggle(
              "orthographic_view_labels_label_options_per_standard",
              OrthographicViewLabelsGroup,
              "Label options - Per standard.",
              swUserPreferenceToggle_e.swDetailingOrthoViewLabels_PerStandard,
              SolidWorksDocumentKinds.All));
      // A Choice definition draws its allowed values from SolidWorksPreferenceOptionSets. Here the
      // name options reuse GetDetailingViewLabelsNameOptions, the same set the other and section
      // groups use, and SinceVersion attaches 2014.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Choice(
                      "orthographic_view_labels_label_options_name",
                      OrthographicViewLabelsGroup,
                      "Label options - Name.",
                      swUserPreferenceIntegerValue_e.swDetailingOrthoView_Name,
                      SolidWorksPreferenceOptionSets.GetDetailingViewLabelsNameOptions(),
                      SolidWorksDocumentKinds.All),
              2014));
      // The custom name is a Text entry read through swDetailingOrthoView_CustomName. It is
      // wrapped with a detailing option and then with 2014.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Text(
                              "orthographic_view_labels_label_options_name_custom",
                              OrthographicViewLabelsGroup,
                              "Label options - Name (CUSTOM).",
                              swUserPreferenceStringValue_e.swDetailingOrthoView_CustomName,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingSectionView),
              2014));
      // The scale choice uses GetDetailingViewLabelsScaleOptions. It has no wrappers, so like the
      // per-standard toggle it carries no release year.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "orthographic_view_labels_label_options_scale",
              OrthographicViewLabelsGroup,
              "Label options - Scale.",
              swUserPreferenceIntegerValue_e.swDetailingOrthoViewLabels_Scale,
              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsScaleOptions(),
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Continues the orthographic label options. The page method calls it right after the first
    /// label-options helper, so these three entries follow the scale choice in the list.
    /// </summary>
    private static void AddOrthographicViewLabelsLabelOptionsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
    {
      // Custom scale text, read through swDetailingOrthoView_CustomScale. It is wrapped with a
      // detailing option and then with 2014, the same shape as the custom name entry.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Text(
                              "orthographic_view_labels_label_options_scale_custom",
                              OrthographicViewLabelsGroup,
                              "Label options - Scale (CUSTOM).",
                              swUserPreferenceStringValue_e.swDetailingOrthoView_CustomScale,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingSectionView),
              2014));
      // The delimiter choice uses GetDetailingViewLabelsDelimiterOptions and is added without a
      // version or detailing option.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "orthographic_view_labels_label_options_delimiter",
              OrthographicViewLabelsGroup,
              "Label options - Delimiter.",
              swUserPreferenceIntegerValue_e.swDetailingOrthoViewLabels_Delimiter,
              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsDelimiterOptions(),
              SolidWorksDocumentKinds.All));
      // Toggle for removing spaces around ":" and "/" in the scale text. It is wrapped only by
      // SinceVersion with 2014.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Toggle(
                      "orthographic_view_labels_label_options_remove_space_in_scale_around_colon_and_slash",
                      OrthographicViewLabelsGroup,
                      "Label options - Remove space in scale around colon (:) and slash (/).",
                      swUserPreferenceToggle_e.swDetailingOrthoView_RemoveSpaceInScale,
                      SolidWorksDocumentKinds.All),
              2014));
    }

    /// <summary>
    /// Adds the orthographic "Display label above view" toggle.
    /// </summary>
    private static void AddOrthographicViewLabelsDisplayLabelAboveViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // This toggle is wrapped with 2014 but has no detailing option. The other-view version below
      // has both wrappers, and the section version has neither.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Toggle(
                      "orthographic_view_labels_display_label_above_view",
                      OrthographicViewLabelsGroup,
                      "Display label above view.",
                      swUserPreferenceToggle_e.swDetailingOrthoView_DisplayLabelAboveView,
                      SolidWorksDocumentKinds.All),
              2014));
    }

    /// <summary>
    /// Adds the orthographic layer text preference.
    /// </summary>
    private static void AddOrthographicViewLabelsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // It reads the shared swDetailingLayer string id and is scoped with swDetailingOrthoView,
      // the only entry in this group that passes that option.
      definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
              SolidWorksPreferenceFactory.Text(
                      "orthographic_view_labels_layer",
                      OrthographicViewLabelsGroup,
                      "Layer.",
                      swUserPreferenceStringValue_e.swDetailingLayer,
                      SolidWorksDocumentKinds.All),
              swUserPreferenceOption_e.swDetailingOrthoView));
    }

    /// <summary>
    /// Builds the other-view label group through six helpers in a fixed order. The label options
    /// are spread over three helpers, which run between view-label-on-creation and
    /// display-above-view.
    /// </summary>
    private static void AddOtherViewLabelsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      AddOtherViewLabelsAddViewLabelOnViewCreationDefinitions(definitions);
      AddOtherViewLabelsLabelOptionsDefinitions(definitions);
      AddOtherViewLabelsLabelOptionsDefinitions2(definitions);
      AddOtherViewLabelsLabelOptionsDefinitions3(definitions);
      AddOtherViewLabelsDisplayLabelAboveViewDefinitions(definitions);
      AddOtherViewLabelsLayerDefinitions(definitions);
    }

    /// <summary>
    /// Adds the other-view toggle for adding a view label on view creation.
    /// </summary>
    private static void AddOtherViewLabelsAddViewLabelOnViewCreationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // In the other-view group, every entry before the layer is wrapped twice: first
      // WithDetailingOption, then SinceVersion with 2014. This entry passes swDetailingMiscView as
      // its option.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Toggle(
                              "add_view_label_on_view_creation",
                              OtherViewLabelsGroup,
                              "Add view label on view creation.",
                              swUserPreferenceToggle_e.swDetailingMiscView_AddViewLabelOnViewCreation,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
    }

    /// <summary>
    /// Adds the first three other-view label options in this order: per-standard toggle, name
    /// choice and custom name text.
    /// </summary>
    private static void AddOtherViewLabelsLabelOptionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The per-standard toggle has both wrappers here. The orthographic and section per-standard
      // toggles have none.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Toggle(
                              "other_view_labels_label_options_per_standard",
                              OtherViewLabelsGroup,
                              "Label options - Per standard.",
                              swUserPreferenceToggle_e.swDetailingMiscView_PerStandard,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
      // The name choice reuses GetDetailingViewLabelsNameOptions, the same set the orthographic
      // and section name choices use. It is scoped with swDetailingMiscView and given 2014.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Choice(
                              "other_view_labels_label_options_name",
                              OtherViewLabelsGroup,
                              "Label options - Name.",
                              swUserPreferenceIntegerValue_e.swDetailingMiscView_Name,
                              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsNameOptions(),
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
      // Custom name text, read through swDetailingMiscView_CustomName. It is wrapped with a
      // detailing option and then with 2014, like the rest of this group.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Text(
                              "other_view_labels_label_options_name_custom",
                              OtherViewLabelsGroup,
                              "Label options - Name (CUSTOM).",
                              swUserPreferenceStringValue_e.swDetailingMiscView_CustomName,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingSectionView),
              2014));
    }

    /// <summary>
    /// Adds the next three other-view label options in this order: scale choice, custom scale text
    /// and delimiter choice.
    /// </summary>
    private static void AddOtherViewLabelsLabelOptionsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The scale choice uses the same scale option set as the orthographic and section groups.
      // Unlike those, it is wrapped with swDetailingMiscView and with 2014.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Choice(
                              "other_view_labels_label_options_scale",
                              OtherViewLabelsGroup,
                              "Label options - Scale.",
                              swUserPreferenceIntegerValue_e.swDetailingMiscView_Scale,
                              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsScaleOptions(),
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
      // Custom scale text, read through swDetailingMiscView_CustomScale and scoped with
      // swDetailingMiscView.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Text(
                              "other_view_labels_label_options_scale_custom",
                              OtherViewLabelsGroup,
                              "Label options - Scale (CUSTOM).",
                              swUserPreferenceStringValue_e.swDetailingMiscView_CustomScale,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
      // The delimiter choice uses GetDetailingViewLabelsDelimiterOptions and has the same double
      // wrapping as the other entries in this group.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Choice(
                              "other_view_labels_label_options_delimiter",
                              OtherViewLabelsGroup,
                              "Label options - Delimiter.",
                              swUserPreferenceIntegerValue_e.swDetailingMiscView_Delimiter,
                              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsDelimiterOptions(),
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
    }

    /// <summary>
    /// Adds the last other-view label option, which is a single toggle.
    /// </summary>
    private static void AddOtherViewLabelsLabelOptionsDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
    {
      // Toggle for removing spaces around ":" and "/" in the scale text. It is scoped with
      // swDetailingMiscView and given 2014.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Toggle(
                              "other_view_labels_label_options_remove_space_in_scale_around_colon_and_slash",
                              OtherViewLabelsGroup,
                              "Label options - Remove space in scale around colon (:) and slash (/).",
                              swUserPreferenceToggle_e.swDetailingMiscView_RemoveSpaceInScale,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
    }

    /// <summary>
    /// Adds the other-view "Display label above view" toggle.
    /// </summary>
    private static void AddOtherViewLabelsDisplayLabelAboveViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The toggle is read through swDetailingMiscView_DisplayLabelAboveView and wrapped with
      // swDetailingMiscView and 2014.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Toggle(
                              "other_view_labels_display_label_above_view",
                              OtherViewLabelsGroup,
                              "Display label above view.",
                              swUserPreferenceToggle_e.swDetailingMiscView_DisplayLabelAboveView,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingMiscView),
              2014));
    }

    /// <summary>
    /// Adds the other-view layer text preference.
    /// </summary>
    private static void AddOtherViewLabelsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // This entry breaks the group's pattern: it has a detailing option (swDetailingMiscView) but
      // no SinceVersion. Its option is what keeps it apart from the other entries that use
      // swDetailingLayer.
      definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
              SolidWorksPreferenceFactory.Text(
                      "other_view_labels_layer",
                      OtherViewLabelsGroup,
                      "Layer.",
                      swUserPreferenceStringValue_e.swDetailingLayer,
                      SolidWorksDocumentKinds.All),
              swUserPreferenceOption_e.swDetailingMiscView));
    }

    /// <summary>
    /// Builds the section view-label group through twelve helpers called in a fixed order. Entries
    /// appear in the list in that order: line style first, then label options, display, layer,
    /// arrow sizes and arrow style.
    /// </summary>
    private static void AddSectionViewLabelsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      AddSectionViewLabelsLineStyleDefinitions(definitions);
      AddSectionViewLabelsLineStyleStandardWithConnectorAlternativeWDefinitions(definitions);
      AddSectionViewLabelsLabelOptionsDefinitions(definitions);
      AddSectionViewLabelsLabelOptionsDefinitions2(definitions);
      AddSectionViewLabelsLabelOptionsDefinitions3(definitions);
      AddSectionViewLabelsDisplayLabelAboveViewDefinitions(definitions);
      AddSectionViewLabelsLayerDefinitions(definitions);
      AddSectionViewLabelsSectionViewSizeDefinitions(definitions);
      AddSectionViewLabelsStyleDefinitions(definitions);
      AddSectionViewLabelsHalfSectionDefinitions(definitions);
      AddSectionViewLabelsGeneralDisplayDefinitions(definitions);
      AddSectionViewLabelsIncludeLocationLabelsForNewViewsDefinitions(definitions);
    }

    /// <summary>
    /// Adds the three section line-style entries: style choice, thickness choice and custom
    /// thickness length.
    /// </summary>
    private static void AddSectionViewLabelsLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // This choice reads the integer id swLineFontSectionLineStyle and restricts values to
      // GetLineStylesOptions.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "section_view_labels_line_style_line_style",
              SectionViewLabelsGroup,
              "Line style - Line Style.",
              swUserPreferenceIntegerValue_e.swLineFontSectionLineStyle,
              SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
              SolidWorksDocumentKinds.All));
      // The thickness choice draws its values from GetLineWeightsOptions rather than from a
      // view-label option set.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "section_view_labels_line_style_line_thickness",
              SectionViewLabelsGroup,
              "Line style - Line Thickness.",
              swUserPreferenceIntegerValue_e.swLineFontSectionLineThickness,
              SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
              SolidWorksDocumentKinds.All));
      // Length definitions read a swUserPreferenceDoubleValue_e id. Here it is the custom section
      // line thickness, which is stored as a double rather than as an option index.
      definitions.Add(SolidWorksPreferenceFactory.Length(
              "section_view_labels_line_style_custom_thickness",
              SectionViewLabelsGroup,
              "Line style - Custom Thickness.",
              swUserPreferenceDoubleValue_e.swLineFontSectionLineThicknessCustom,
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Adds the choice that selects how the section line is displayed, with or without a connector.
    /// </summary>
    private static void AddSectionViewLabelsLineStyleStandardWithConnectorAlternativeWDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The choice reads swDetailingSectionViewLineStyleDisplay, takes its values from
      // GetDetailingSectionViewLineStyleOptions and is wrapped with 2016. It is the only 2016
      // entry in these groups.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Choice(
                      "line_style_standard_with_connector_alternative_without_connector_standard_without",
                      SectionViewLabelsGroup,
                      "Line style- Standard with connector, Alternative without connector, Standard without connector.",
                      swUserPreferenceIntegerValue_e.swDetailingSectionViewLineStyleDisplay,
                      SolidWorksPreferenceOptionSets.GetDetailingSectionViewLineStyleOptions(),
                      SolidWorksDocumentKinds.All),
              2016));
    }

    /// <summary>
    /// Adds the first four section label options in this order: per-standard toggle, name choice,
    /// custom name text and label choice.
    /// </summary>
    private static void AddSectionViewLabelsLabelOptionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The per-standard toggle has no wrappers, the same as its orthographic counterpart.
      definitions.Add(SolidWorksPreferenceFactory.Toggle(
              "section_view_labels_label_options_per_standard",
              SectionViewLabelsGroup,
              "Label options - Per standard.",
              swUserPreferenceToggle_e.swDetailingSectionViewLabels_PerStandard,
              SolidWorksDocumentKinds.All));
      // The name choice reuses GetDetailingViewLabelsNameOptions and has no version or detailing
      // option.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "section_view_labels_label_options_name",
              SectionViewLabelsGroup,
              "Label options - Name.",
              swUserPreferenceIntegerValue_e.swDetailingSectionViewLabels_Name,
              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsNameOptions(),
              SolidWorksDocumentKinds.All));
      // Its floor comes from the constant SheetMetalBendNotesFontReleaseYear, not from a literal.
      // The section custom scale and half section entries use the same constant, so changing it
      // moves all three floors together.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Text(
                              "section_view_labels_label_options_name_custom",
                              SectionViewLabelsGroup,
                              "Label options - Name (CUSTOM).",
                              swUserPreferenceStringValue_e.swDetailingSectionViewLabels_CustomName,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingSectionView),
              SheetMetalBendNotesFontReleaseYear));
      // The label choice takes its values from GetDetailingViewLabelsLabelOptions. This option set
      // appears only in the section group.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "section_view_labels_label_options_label",
              SectionViewLabelsGroup,
              "Label options - Label.",
              swUserPreferenceIntegerValue_e.swDetailingSectionViewLabels_Label,
              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsLabelOptions(),
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Adds the next four section label options in this order: rotation choice, scale choice,
    /// custom scale text and delimiter choice.
    /// </summary>
    private static void AddSectionViewLabelsLabelOptionsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The rotation choice uses GetDetailingViewRotationOptions and is wrapped with 2014. No
      // other group has a rotation entry.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Choice(
                      "section_view_labels_label_options_rotation",
                      SectionViewLabelsGroup,
                      "Label options - Rotation.",
                      swUserPreferenceIntegerValue_e.swDetailingSectionView_Rotation,
                      SolidWorksPreferenceOptionSets.GetDetailingViewRotationOptions(),
                      SolidWorksDocumentKinds.All),
              2014));
      // The scale choice uses the shared scale option set and has no wrappers.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "section_view_labels_label_options_scale",
              SectionViewLabelsGroup,
              "Label options - Scale.",
              swUserPreferenceIntegerValue_e.swDetailingSectionViewLabels_Scale,
              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsScaleOptions(),
              SolidWorksDocumentKinds.All));
      // Custom scale text is scoped with swDetailingSectionView. Its floor is the same
      // SheetMetalBendNotesFontReleaseYear constant that the custom name entry uses.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.WithDetailingOption(
                      SolidWorksPreferenceFactory.Text(
                              "section_view_labels_label_options_scale_custom",
                              SectionViewLabelsGroup,
                              "Label options - Scale (CUSTOM).",
                              swUserPreferenceStringValue_e.swDetailingSectionViewLabels_CustomScale,
                              SolidWorksDocumentKinds.All),
                      swUserPreferenceOption_e.swDetailingSectionView),
              SheetMetalBendNotesFontReleaseYear));
      // The delimiter choice uses the shared delimiter option set and is added unwrapped.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "section_view_labels_label_options_delimiter",
              SectionViewLabelsGroup,
              "Label options - Delimiter.",
              swUserPreferenceIntegerValue_e.swDetailingSectionViewLabels_Delimiter,
              SolidWorksPreferenceOptionSets.GetDetailingViewLabelsDelimiterOptions(),
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Adds the last two section label options: the remove-space toggle and the stacked/in-line
    /// toggle.
    /// </summary>
    private static void AddSectionViewLabelsLabelOptionsDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The remove-space toggle is wrapped only with 2014, the same as its orthographic
      // counterpart.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Toggle(
                      "section_view_labels_label_options_remove_space_in_scale_around_colon_and_slash",
                      SectionViewLabelsGroup,
                      "Label options - Remove space in scale around colon (:) and slash (/).",
                      swUserPreferenceToggle_e.swDetailingSectionView_RemoveSpaceInScale,
                      SolidWorksDocumentKinds.All),
              2014));
      // This stacked/in-line toggle uses a prefixed key and swDetailingSectionViewLabels_Stacked.
      // That keeps it separate from the detail-view "stacked_or_in_line" entry, even though the
      // label text is almost the same.
      definitions.Add(SolidWorksPreferenceFactory.Toggle(
              "section_view_labels_label_options_stacked_or_in_line",
              SectionViewLabelsGroup,
              "Label options - Stacked or In-line.",
              swUserPreferenceToggle_e.swDetailingSectionViewLabels_Stacked,
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Adds the section "Display label above view" toggle.
    /// </summary>
    private static void AddSectionViewLabelsDisplayLabelAboveViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // This toggle has no wrappers at all. By contrast, the orthographic version has a 2014
      // floor, and the other-view version has a 2014 floor and a detailing option.
      definitions.Add(SolidWorksPreferenceFactory.Toggle(
              "section_view_labels_display_label_above_view",
              SectionViewLabelsGroup,
              "Display label above view.",
              swUserPreferenceToggle_e.swDetailingSectionViewLabels_AboveView,
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Adds the section layer text preference.
    /// </summary>
    private static void AddSectionViewLabelsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // It uses the shared swDetailingLayer id and is scoped with swDetailingSectionView. That
      // option is what separates it from the detail, orthographic and other layer entries.
      definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
              SolidWorksPreferenceFactory.Text(
                      "section_view_labels_layer",
                      SectionViewLabelsGroup,
                      "Layer.",
                      swUserPreferenceStringValue_e.swDetailingLayer,
                      SolidWorksDocumentKinds.All),
              swUserPreferenceOption_e.swDetailingSectionView));
    }

    /// <summary>
    /// Adds the section arrow size entries: three Length values and one toggle, none of them
    /// wrapped.
    /// </summary>
    private static void AddSectionViewLabelsSectionViewSizeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // Arrow width is read as a double through swDetailingSectionArrowWidth.
      definitions.Add(SolidWorksPreferenceFactory.Length(
              "section_view_size_arrow_width",
              SectionViewLabelsGroup,
              "Section/view size - Arrow width.",
              swUserPreferenceDoubleValue_e.swDetailingSectionArrowWidth,
              SolidWorksDocumentKinds.All));
      // This entry's key and label say "arrowhead length", and it reads the double id
      // swDetailingSectionArrowHeight.
      definitions.Add(SolidWorksPreferenceFactory.Length(
              "section_view_size_arrowhead_length",
              SectionViewLabelsGroup,
              "Section/view size - Arrowhead length.",
              swUserPreferenceDoubleValue_e.swDetailingSectionArrowHeight,
              SolidWorksDocumentKinds.All));
      // Arrow length is read as a double through swDetailingSectionArrowLength.
      definitions.Add(SolidWorksPreferenceFactory.Length(
              "section_view_size_arrow_length",
              SectionViewLabelsGroup,
              "Section/view size - Arrow length.",
              swUserPreferenceDoubleValue_e.swDetailingSectionArrowLength,
              SolidWorksDocumentKinds.All));
      // Boolean entry for scaling with the section view arrow letter height, read through
      // swDetailingScaleWithSectionTextHeight.
      definitions.Add(SolidWorksPreferenceFactory.Toggle(
              "section_view_size_scale_with_section_view_arrow_letter_height",
              SectionViewLabelsGroup,
              "Section/view size - Scale with section view arrow letter height.",
              swUserPreferenceToggle_e.swDetailingScaleWithSectionTextHeight,
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Adds the section arrow style choice.
    /// </summary>
    private static void AddSectionViewLabelsStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The key "style" has no group prefix. Its values come from GetArrowStyleOptions, and it
      // reads swDetailingSectionArrowStyle.
      definitions.Add(SolidWorksPreferenceFactory.Choice(
              "style",
              SectionViewLabelsGroup,
              "Style.",
              swUserPreferenceIntegerValue_e.swDetailingSectionArrowStyle,
              SolidWorksPreferenceOptionSets.GetArrowStyleOptions(),
              SolidWorksDocumentKinds.All));
    }

    /// <summary>
    /// Adds the half-section arrow choice.
    /// </summary>
    private static void AddSectionViewLabelsHalfSectionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
      // The half-section choice uses GetDetailingHalfSectionArrowOptions. Its floor is
      // SheetMetalBendNotesFontReleaseYear, the same constant used by the section custom name and
      // custom scale entries.
      definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
              SolidWorksPreferenceFactory.Choice(
                      "half_section",
                      SectionViewLabelsGroup,
                      "Half section.",
                      swUserPreferenceIntegerValue_e.swDetailingHalfSectionArrow,
                      SolidWorksPreferenceOptionSets.GetDetailingHalfSectionArrowOptions(),
                      SolidWorksDocumentKinds.All),
              SheetMetalBendNotesFontReleaseYear));
    }
  }
}
