/*
 * Builds part of a static catalog of SolidWorks document preference definitions by appending
 * entries to a list the caller supplies. It covers weld table borders and layer, document units,
 * and the auxiliary and detail view label pages. Each entry comes from a
 * SolidWorksPreferenceFactory method picked by value kind (Choice, Count, Toggle, Text, Length).
 * Each is keyed by a snake_case string, placed in a group constant and bound to one swconst
 * user-preference member; choices also get an option set from SolidWorksPreferenceOptionSets. Some
 * entries are then wrapped by WithDetailingOption, SinceVersion or both. The methods hold no
 * state, and list order follows call order because List.Add appends.
 */
namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Adds two line-weight choices for weld tables, one for the box border and one for the
        /// grid border. Both take their options from GetLineWeightsOptions, so the two settings
        /// offer the same list of weights.
        /// </summary>
        private static void AddWeldTablesBorderDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("weld_tables_border_box_border", WeldTablesGroup,
                "Border - Box Border.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingWeldTableBorderLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            // Differs from the box border entry only in key, description and the bound preference,
            // swDetailingWeldTableGridLineWeight.
            definitions.Add(SolidWorksPreferenceFactory.Choice("weld_tables_border_grid_border", WeldTablesGroup,
                "Border - Grid Border.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingWeldTableGridLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the weld table layer as a text setting. swDetailingLayer is also the string
        /// preference behind the auxiliary view labels layer further down. Apart from key, group
        /// and description, the swDetailingWeldTable option passed to WithDetailingOption is
        /// therefore the only argument that ties this entry to weld tables.
        /// </summary>
        private static void AddWeldTablesLayerDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // WithDetailingOption receives the finished Text definition, so the detailing option
            // is attached after key, group and preference are set.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Text("weld_tables_layer", WeldTablesGroup, "Layer."
                , global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingLayer, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingWeldTable));
        }

        /// <summary>
        /// Adds the unit-system choice first and then the length, angle, mass-property and motion
        /// unit entries. In the resulting list the unit system therefore comes before every
        /// individual unit setting its description refers to.
        /// </summary>
        private static void AddUnitDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("unit_system", UnitsGroup, "Unit system of the document. Individual unit settings require 'custom'.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitSystem, SolidWorksPreferenceOptionSets.GetUnitSystems(),
                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            // Each helper appends to the same list in turn, so reordering these four calls
            // reorders the unit entries in the catalog.
            AddLengthUnitDefinitions(definitions);
            AddAngleUnitDefinitions(definitions);
            AddMassPropertyUnitDefinitions(definitions);
            AddMotionUnitDefinitions(definitions);
        }

        /// <summary>
        /// Adds primary and dual length units, each followed by its decimal-places count. Both
        /// choices draw on GetLengthUnits, as does the mass-properties length choice, so a change
        /// to that option set shows up in all three.
        /// </summary>
        private static void AddLengthUnitDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("length_unit", UnitsGroup, "Unit used for lengths and dimensions.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsLinear, SolidWorksPreferenceOptionSets.GetLengthUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            // Decimal places are a Count on an integer preference, given the arguments 0 and 8.
            // The dual-length, angle and mass-property counts pass the same pair, so changing the
            // range here leaves those entries as they are.
            definitions.Add(SolidWorksPreferenceFactory.Count("length_decimal_places", UnitsGroup, "Number of decimal places shown for lengths.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsLinearDecimalPlaces, 0, 8, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            // Dual dimensions have their own unit and precision preferences, swUnitsDualLinear and
            // swUnitsDualLinearDecimalPlaces, which are separate from the primary pair above.
            definitions.Add(SolidWorksPreferenceFactory.Choice("dual_length_unit", UnitsGroup, "Unit used for dual dimensions.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsDualLinear, SolidWorksPreferenceOptionSets.GetLengthUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Count("dual_length_decimal_places", UnitsGroup, "Number of decimal places shown for dual dimensions.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsDualLinearDecimalPlaces, 0, 8, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the angular unit and its decimal-places count. Unlike the length entries, this
        /// choice takes its options from GetAngleUnits.
        /// </summary>
        private static void AddAngleUnitDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("angle_unit", UnitsGroup, "Unit used for angles.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsAngular, SolidWorksPreferenceOptionSets.GetAngleUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Count("angle_decimal_places", UnitsGroup, "Number of decimal places shown for angles.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsAngularDecimalPlaces, 0, 8, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the mass-properties settings: a length unit and its precision, plus mass and volume
        /// units. Mass and volume each have their own option set, while the length choice reuses
        /// GetLengthUnits.
        /// </summary>
        private static void AddMassPropertyUnitDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // Bound to swUnitsMassPropLength rather than swUnitsLinear, so it is a separate
            // preference from the dimension length unit even though both offer the same choices.
            definitions.Add(SolidWorksPreferenceFactory.Choice("mass_properties_length_unit", UnitsGroup, "Length unit used by mass properties.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsMassPropLength, SolidWorksPreferenceOptionSets.GetLengthUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Count("mass_properties_decimal_places", UnitsGroup, "Number of decimal places shown by mass properties.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsMassPropDecimalPlaces, 0, 8, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("mass_unit", UnitsGroup, "Unit used for mass.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsMassPropMass, SolidWorksPreferenceOptionSets.GetMassUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("volume_unit", UnitsGroup, "Unit used for volume.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsMassPropVolume, SolidWorksPreferenceOptionSets.GetVolumeUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds four unit choices, for force, time, power and energy. Each pairs one swUnits
        /// preference with its own option set.
        /// </summary>
        private static void AddMotionUnitDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // None of the motion units has a decimal-places Count with it, unlike the length,
            // angle and mass-property units.
            definitions.Add(SolidWorksPreferenceFactory.Choice("force_unit", UnitsGroup, "Unit used for force.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsForce, SolidWorksPreferenceOptionSets.GetForceUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("time_unit", UnitsGroup, "Unit used for time.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsTimeUnits, SolidWorksPreferenceOptionSets.GetTimeUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("power_unit", UnitsGroup, "Unit used for power.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsPowerUnits, SolidWorksPreferenceOptionSets.GetPowerUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("energy_unit", UnitsGroup, "Unit used for energy.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsEnergyUnits, SolidWorksPreferenceOptionSets.GetEnergyUnits(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Builds the view label pages in a fixed order: auxiliary, detail, orthographic, other,
        /// section. The same list is passed to each page method in turn.
        /// </summary>
        private static void AddViewLabelsDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddAuxiliaryViewLabelsPageDefinitions(definitions);
            AddDetailViewLabelsPageDefinitions(definitions);
            AddOrthographicViewLabelsPageDefinitions(definitions);
            AddOtherViewLabelsPageDefinitions(definitions);
            AddSectionViewLabelsPageDefinitions(definitions);
        }

        /// <summary>
        /// Appends the auxiliary view label page one subsection at a time: line style, three
        /// batches of label options, stacking, placement above the view, layer, view indication and
        /// location labels. Entries in AuxiliaryViewLabelsGroup end up in this call order.
        /// </summary>
        private static void AddAuxiliaryViewLabelsPageDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddAuxiliaryViewLabelsLineStyleDefinitions(definitions);
            AddAuxiliaryViewLabelsLabelOptionsDefinitions(definitions);
            AddAuxiliaryViewLabelsLabelOptionsDefinitions2(definitions);
            AddAuxiliaryViewLabelsLabelOptionsDefinitions3(definitions);
            AddAuxiliaryViewLabelsLabelOptionsStackedOrInLineDefinitions(definitions);
            AddAuxiliaryViewLabelsDisplayLabelAboveViewDefinitions(definitions);
            AddAuxiliaryViewLabelsLayerDefinitions(definitions);
            AddAuxiliaryViewLabelsViewIndicationDefinitions(definitions);
            AddAuxiliaryViewLabelsIncludeLocationLabelsForNewViewsDefinitions(definitions);
        }

        /// <summary>
        /// Adds line style and line thickness for auxiliary view arrows. Both bind to
        /// swLineFontViewArrow preferences rather than to auxiliary-specific members, and neither
        /// is wrapped with a detailing option.
        /// </summary>
        private static void AddAuxiliaryViewLabelsLineStyleDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice("auxiliary_view_labels_line_style_line_style", AuxiliaryViewLabelsGroup, "Line style - Line Style.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontViewArrowStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("auxiliary_view_labels_line_style_line_thickness", AuxiliaryViewLabelsGroup, "Line style - Line Thickness.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontViewArrowThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the first batch of label options: a per-standard toggle, a simplified/detailed
        /// toggle, a name choice and a custom name text. Only the custom name text is wrapped with
        /// swDetailingAuxiliaryView; the other three rely on their preference members alone.
        /// </summary>
        private static void AddAuxiliaryViewLabelsLabelOptionsDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
                    definitions.Add(SolidWorksPreferenceFactory.Toggle(
                        "auxiliary_view_labels_label_options_per_standard", AuxiliaryViewLabelsGroup,
                        "Label options - Per standard.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxViewLabels_PerStandard,
                        Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
                    // Wrapped by SinceVersion with 2014, while the per-standard toggle above
                    // carries no version.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                                "label_options_simplified_or_detailed", AuxiliaryViewLabelsGroup,
                                "Label options - Simplified or Detailed.",
                                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxView_SimplifiedDetailed,
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), 2014));
                    // Name options come from GetDetailingViewLabelsNameOptions, the same set the
                    // detail view Name entry uses.
                    definitions.Add(SolidWorksPreferenceFactory.Choice(
                        "auxiliary_view_labels_label_options_name", AuxiliaryViewLabelsGroup,
                        "Label options - Name.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAuxViewLabels_Name,
                        SolidWorksPreferenceOptionSets.GetDetailingViewLabelsNameOptions(),
                        Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
                    // The custom name is a string preference and takes both wrappers.
                    // WithDetailingOption is applied to the Text definition first, and
                    // SinceVersion then wraps the result. SinceVersion is given the
                    // SheetMetalBendNotesFontReleaseYear constant rather than a literal, so
                    // changing that constant also shifts the auxiliary custom scale and the detail
                    // view custom name and scale.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Text(
                                    "auxiliary_view_labels_label_options_name_custom", AuxiliaryViewLabelsGroup,
                                    "Label options - Name (CUSTOM).",
                                    global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingAuxViewLabels_CustomName,
                                    Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingAuxiliaryView),
                            SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Adds the second batch of label options, in this order: label choice, rotation, scale
        /// choice and custom scale text.
        /// </summary>
        private static void AddAuxiliaryViewLabelsLabelOptionsDefinitions2(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
                    // Label options come from GetDetailingViewLabelsLabelOptions, the same set the
                    // detail view Label entry uses.
                    definitions.Add(SolidWorksPreferenceFactory.Choice(
                        "auxiliary_view_labels_label_options_label", AuxiliaryViewLabelsGroup,
                        "Label options - Label.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAuxViewLabels_Label,
                        SolidWorksPreferenceOptionSets.GetDetailingViewLabelsLabelOptions(),
                        Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
                    // Rotation binds swDetailingAuxView_Rotation to
                    // GetDetailingViewRotationOptions and is wrapped with SinceVersion 2014. The
                    // detail view methods below add no rotation entry.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                                "auxiliary_view_labels_label_options_rotation", AuxiliaryViewLabelsGroup,
                                "Label options - Rotation.",
                                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAuxView_Rotation,
                                SolidWorksPreferenceOptionSets.GetDetailingViewRotationOptions(),
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), 2014));
                    definitions.Add(SolidWorksPreferenceFactory.Choice(
                        "auxiliary_view_labels_label_options_scale", AuxiliaryViewLabelsGroup,
                        "Label options - Scale.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAuxViewLabels_Scale,
                        SolidWorksPreferenceOptionSets.GetDetailingViewLabelsScaleOptions(),
                        Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
                    // Follows the custom name entry: the same wrapper nesting,
                    // swDetailingAuxiliaryView option and SheetMetalBendNotesFontReleaseYear gate,
                    // bound here to swDetailingAuxViewLabels_CustomScale.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Text(
                                    "auxiliary_view_labels_label_options_scale_custom", AuxiliaryViewLabelsGroup,
                                    "Label options - Scale (CUSTOM).",
                                    global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingAuxViewLabels_CustomScale,
                                    Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingAuxiliaryView),
                            SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Adds the delimiter choice and the remove-space-in-scale toggle. Only the toggle is
        /// wrapped with SinceVersion 2014.
        /// </summary>
        private static void AddAuxiliaryViewLabelsLabelOptionsDefinitions3(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
                    // Delimiter options come from GetDetailingViewLabelsDelimiterOptions, the same
                    // set the detail view delimiter uses.
                    definitions.Add(SolidWorksPreferenceFactory.Choice(
                        "auxiliary_view_labels_label_options_delimiter", AuxiliaryViewLabelsGroup,
                        "Label options - Delimiter.",
                        global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAuxViewLabels_Delimiter,
                        SolidWorksPreferenceOptionSets.GetDetailingViewLabelsDelimiterOptions(),
                        Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
                    // Unlike its detail view counterpart further down, this toggle gets no
                    // detailing option, only the version wrapper.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                                "auxiliary_view_labels_label_options_remove_space_in_scale_around_colon_and_slash",
                                AuxiliaryViewLabelsGroup,
                                "Label options - Remove space in scale around colon (:) and slash (/).",
                                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxView_RemoveSpaceInScale,
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), 2014));
        }

        /// <summary>
        /// Adds a single toggle for stacked versus in-line labels, bound to
        /// swDetailingAuxViewLabels_Stacked, with no version gate and no detailing option.
        /// </summary>
        private static void AddAuxiliaryViewLabelsLabelOptionsStackedOrInLineDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auxiliary_view_labels_label_options_stacked_or_in_line", AuxiliaryViewLabelsGroup, "Label options -Stacked or In-line.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxViewLabels_Stacked, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a single toggle bound to swDetailingAuxViewLabels_AboveView, with no version and no
        /// detailing option.
        /// </summary>
        private static void AddAuxiliaryViewLabelsDisplayLabelAboveViewDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auxiliary_view_labels_display_label_above_view", AuxiliaryViewLabelsGroup, "Display label above view.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxViewLabels_AboveView, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the auxiliary view layer. Like the weld table layer it binds swDetailingLayer, and
        /// the swDetailingAuxiliaryView option is what sets the two entries apart.
        /// </summary>
        private static void AddAuxiliaryViewLabelsLayerDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Text("auxiliary_view_labels_layer", AuxiliaryViewLabelsGroup, "Layer.", global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingLayer, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingAuxiliaryView));
        }

        /// <summary>
        /// Adds three view indication settings, each wrapped with SinceVersion 2014: two toggles
        /// about rotating the view and a choice of indicators.
        /// </summary>
        private static void AddAuxiliaryViewLabelsViewIndicationDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("view_indication_rotate_view_to_be_horizontal_to_sheet", AuxiliaryViewLabelsGroup, "View indication - Rotate view to be horizontal to sheet.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxView_RotateViewToHorizontalSheet, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), 2014));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("view_indication_clockwise_or_counterclockwise", AuxiliaryViewLabelsGroup, "View indication - Clockwise or Counterclockwise.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxView_RotateClockwiseCounterclockwise, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), 2014));
            // The only Choice in this subsection; its options come from GetViewIndicationOptions.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("view_indication_view_indicators", AuxiliaryViewLabelsGroup, "View indication - View indicators.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingAuxView_ViewIndication, SolidWorksPreferenceOptionSets.GetViewIndicationOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), 2014));
        }

        /// <summary>
        /// Adds the location-labels toggle. It is the one auxiliary entry wrapped with SinceVersion
        /// 2015 instead of 2014 or the shared constant.
        /// </summary>
        private static void AddAuxiliaryViewLabelsIncludeLocationLabelsForNewViewsDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("auxiliary_view_labels_include_location_labels_for_new_views", AuxiliaryViewLabelsGroup, "Include location labels for new views.", global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAuxView_IncludeLocationLabelsForNewViews, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), 2015));
        }

        /// <summary>
        /// Appends the detail view label page in this order: circle, border, three batches of label
        /// options, stacking, placement above the view, location labels, jagged-outline scaling and
        /// layer. The circle, border and label-options entries below are each wrapped with
        /// swDetailingDetailView, unlike most auxiliary entries.
        /// </summary>
        private static void AddDetailViewLabelsPageDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddDetailViewLabelsCircleDefinitions(definitions);
            AddDetailViewLabelsBorderDefinitions(definitions);
            AddDetailViewLabelsLabelOptionsDefinitions(definitions);
            AddDetailViewLabelsLabelOptionsDefinitions2(definitions);
            AddDetailViewLabelsLabelOptionsDefinitions3(definitions);
            AddDetailViewLabelsStackedOrInLineDefinitions(definitions);
            AddDetailViewLabelsDisplayLabelAboveViewDefinitions(definitions);
            AddDetailViewLabelsIncludeLocationLabelsForNewViewsDefinitions(definitions);
            AddDetailViewLabelsScaleByViewScaleForJaggedOutlineDefinitions(definitions);
            AddDetailViewLabelsLayerDefinitions(definitions);
        }

        /// <summary>
        /// Adds the detail circle line style, line thickness and custom thickness, each wrapped
        /// with swDetailingDetailView. Style and thickness reuse GetLineStylesOptions and
        /// GetLineWeightsOptions.
        /// </summary>
        private static void AddDetailViewLabelsCircleDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("circle_line_style", DetailViewLabelsGroup, "Circle - Line Style.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDetailCircleStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("circle_line_thickness", DetailViewLabelsGroup, "Circle - Line Thickness.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDetailCircleThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
            // Custom thickness is a Length on a double preference,
            // swLineFontDetailCircleThicknessCustom, rather than an integer Choice like the
            // thickness entry above.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("circle_custom_thickness", DetailViewLabelsGroup, "Circle - Custom thickness.", global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swLineFontDetailCircleThicknessCustom, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
        }

        /// <summary>
        /// Follows the same three-part pattern as the circle, bound to the detail border
        /// preferences: a style choice, a thickness choice and a Length on a double preference for
        /// custom thickness.
        /// </summary>
        private static void AddDetailViewLabelsBorderDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("border_line_style", DetailViewLabelsGroup, "Border - Line Style.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDetailBorderStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("border_line_thickness", DetailViewLabelsGroup, "Border - Line Thickness.", global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swLineFontDetailBorderThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("detail_view_labels_border_custom_thickness", DetailViewLabelsGroup, "Border - Custom thickness.", global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swLineFontDetailBorderThicknessCustom, Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All), global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
        }

        /// <summary>
        /// Adds per-standard, name, custom name and label, in that order. All four take
        /// swDetailingDetailView, and only the custom name is also wrapped with a version.
        /// </summary>
        private static void AddDetailViewLabelsLabelOptionsDefinitions(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
                    // Unlike the auxiliary per-standard toggle, this one is wrapped with a
                    // detailing option.
                    definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Toggle(
                                "detail_view_labels_label_options_per_standard", DetailViewLabelsGroup,
                                "Label options - Per standard.",
                                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingDetailViewLabels_PerStandard,
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                            global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
                    definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                                "detail_view_labels_label_options_name", DetailViewLabelsGroup,
                                "Label options - Name.",
                                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDetailViewLabels_Name,
                                SolidWorksPreferenceOptionSets.GetDetailingViewLabelsNameOptions(),
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                            global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
                    // Wrapper order matches the auxiliary custom name: the detailing option is
                    // applied inside, and SinceVersion with SheetMetalBendNotesFontReleaseYear is
                    // applied outside.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(
                                    SolidWorksPreferenceFactory.Text("detail_view_labels_label_options_name_custom",
                                        DetailViewLabelsGroup, "Label options - Name (CUSTOM).",
                                        global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingDetailViewLabels_CustomName,
                                        Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView),
                                SheetMetalBendNotesFontReleaseYear));
                    // Here Label comes after the custom name, whereas the auxiliary page adds it
                    // at the start of its second batch.
                    definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                                "detail_view_labels_label_options_label", DetailViewLabelsGroup,
                                "Label options - Label.",
                                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDetailViewLabels_Label,
                                SolidWorksPreferenceOptionSets.GetDetailingViewLabelsLabelOptions(),
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                            global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
        }

        /// <summary>
        /// Adds the scale choice, its custom text and the delimiter, each with
        /// swDetailingDetailView. Only the custom scale is wrapped with a version.
        /// </summary>
        private static void AddDetailViewLabelsLabelOptionsDefinitions2(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
                    definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                                "detail_view_labels_label_options_scale", DetailViewLabelsGroup,
                                "Label options - Scale.",
                                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDetailViewLabels_Scale,
                                SolidWorksPreferenceOptionSets.GetDetailingViewLabelsScaleOptions(),
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                            global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
                    // Uses the same nesting and the same SheetMetalBendNotesFontReleaseYear gate
                    // as the detail custom name.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(
                                    SolidWorksPreferenceFactory.Text("detail_view_labels_label_options_scale_custom",
                                        DetailViewLabelsGroup, "Label options - Scale (CUSTOM).",
                                        global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDetailingDetailViewLabels_CustomScale,
                                        Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                                    global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView),
                                SheetMetalBendNotesFontReleaseYear));
                    // The delimiter uses GetDetailingViewLabelsDelimiterOptions, like its
                    // auxiliary counterpart, but also takes the swDetailingDetailView option.
                    definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice(
                                "detail_view_labels_label_options_delimiter", DetailViewLabelsGroup,
                                "Label options - Delimiter.",
                                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDetailingDetailViewLabels_Delimiter,
                                SolidWorksPreferenceOptionSets.GetDetailingViewLabelsDelimiterOptions(),
                                Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                            global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView));
        }

        /// <summary>
        /// Adds the remove-space-in-scale toggle for detail views. It is the last entry appended by
        /// the methods here.
        /// </summary>
        private static void AddDetailViewLabelsLabelOptionsDefinitions3(System.Collections.Generic.List<Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
                    // Takes both wrappers: swDetailingDetailView inside and SinceVersion 2014
                    // outside. The auxiliary counterpart has only the version wrapper.
                    definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(
                                SolidWorksPreferenceFactory.Toggle(
                                    "detail_view_labels_label_options_remove_space_in_scale_around_colon_and_slash",
                                    DetailViewLabelsGroup,
                                    "Label options - Remove space in scale around colon (:) and slash (/).",
                                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingDetailView_RemoveSpaceInScale,
                                    Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                                global::SolidWorks.Interop.swconst.swUserPreferenceOption_e.swDetailingDetailView), 2014));
        }
    }
}
