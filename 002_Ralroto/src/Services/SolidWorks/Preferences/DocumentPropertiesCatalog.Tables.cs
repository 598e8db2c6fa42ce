/*
 * Builds the catalog entries for the table pages of the SolidWorks document properties: bill of
 * materials, general, hole, punch, revision, title block and weld tables. Each Add method appends
 * one or more definitions to a list the caller passes in. Each definition is built through
 * SolidWorksPreferenceFactory from an id, a group constant, a display label, an swconst preference
 * enum member and SolidWorksDocumentKinds.All. Some entries are wrapped in WithDetailingOption,
 * SinceVersion or both. The page methods call their section methods in a fixed order, and the list
 * is the only state these methods share.
 */
using global::SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends three indented-BOM entries in this order: a toggle, a text value and a second
        /// toggle. Each is passed to SinceVersion with 2019, and the result of that call is what
        /// lands in the list. The text entry sits between the two toggles, so inserting before it
        /// shifts the position of the configuration toggle.
        /// </summary>
        private static void AddBillOfMaterialsTablesIndentedBomDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The inner Toggle call builds the definition, and the outer SinceVersion call
            // receives it together with 2019; nesting the calls the other way round would not
            // compile against these argument lists.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "indented_bom_show_custom_text_in_bom_header",
                    BillOfMaterialsTablesGroup,
                    "Indented BOM - Show Custom Text in BOM Header.",
                    swUserPreferenceToggle_e.swBomTableShowCustomTextinBOMHeader_ForIndentedBOM,
                    SolidWorksDocumentKinds.All),
                2019));
            // The text entry has two wrappers. WithDetailingOption is applied first and ties it to
            // swDetailingBillOfMaterial. SinceVersion then wraps that result, so the version tag
            // sits on the outermost object.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Text(
                        "indented_bom_custom_text",
                        BillOfMaterialsTablesGroup,
                        "Indented BOM - Custom text:",
                        swUserPreferenceStringValue_e.swBomTableBOMHeaderCustomText_ForIndentedBOM,
                        SolidWorksDocumentKinds.All),
                    swUserPreferenceOption_e.swDetailingBillOfMaterial),
                2019));
            // Uses the same group and version as the toggle above, but reads the configuration
            // flag for the indented BOM header instead of the custom-text flag.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "indented_bom_show_configuration_in_bom_header",
                    BillOfMaterialsTablesGroup,
                    "Indented BOM - Show Configuration in BOM Header.",
                    swUserPreferenceToggle_e.swBomTableShowConfigurationInBOMHeader_ForIndentedBOM,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// Adds a single unversioned toggle. Unlike the indented-BOM entries, it has no
        /// SinceVersion wrapper.
        /// </summary>
        private static void AddBillOfMaterialsTablesRestrictTopLevelOnlyBomsToOneConfigurationDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "restrict_top_level_only_boms_to_one_configuration",
                BillOfMaterialsTablesGroup,
                "Restrict top-level only BOMs to one configuration.",
                swUserPreferenceToggle_e.swOneConfigOnlyTopLevelBom,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one plain toggle for automatic BOM updates. It has no detailing-option or version
        /// wrapper.
        /// </summary>
        private static void AddBillOfMaterialsTablesAutomaticUpdateOfBomDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "automatic_update_of_bom",
                BillOfMaterialsTablesGroup,
                "Automatic update of BOM.",
                swUserPreferenceToggle_e.swDetailingAutoUpdateBOM,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one toggle that is wrapped in SinceVersion with 2019, the same way as the
        /// indented-BOM entries.
        /// </summary>
        private static void AddBillOfMaterialsTablesCombineSameLengthCutListItemsWithDifferentDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "combine_same_length_cut_list_items_with_different_profiles_pre_2019_behavior",
                    BillOfMaterialsTablesGroup,
                    "Combine same length cut list items with different profiles (pre-2019 behavior).",
                    swUserPreferenceToggle_e.swCombineCutlistItemsInBOM,
                    SolidWorksDocumentKinds.All),
                2019));
        }

        /// <summary>
        /// The layer entry reads swDetailingLayer, the same string value used by the general, hole,
        /// punch and revision layer entries. Only the detailing option passed to
        /// WithDetailingOption, here swDetailingBillOfMaterial, tells the five apart, so removing
        /// that wrapper would leave five entries bound to one identical setting.
        /// </summary>
        private static void AddBillOfMaterialsTablesLayerDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The id carries the page prefix because the label "Layer." repeats on several pages,
            // and the id is the field that separates them.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "bill_of_materials_tables_layer",
                    BillOfMaterialsTablesGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingBillOfMaterial));
        }

        /// <summary>
        /// Appends the general-table page: two border choices followed by one layer text entry,
        /// three definitions in all.
        /// </summary>
        private static void AddGeneralTablesPageDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The border entries are added before the layer entry, so the list holds them in that
            // order.
            AddGeneralTablesBorderDefinitions(definitions);
            AddGeneralTablesLayerDefinitions(definitions);
        }

        /// <summary>
        /// Both entries use the same line-weight option set and differ only in id, label and the
        /// integer preference they read: border weight for the box, grid weight for the grid.
        /// </summary>
        private static void AddGeneralTablesBorderDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // GetLineWeightsOptions is called once per definition, so each Choice receives the set
            // returned by its own call.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "general_tables_border_box_border",
                GeneralTablesGroup,
                "Border - Box Border.",
                swUserPreferenceIntegerValue_e.swDetailingGeneralTableBorderLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "general_tables_border_grid_border",
                GeneralTablesGroup,
                "Border - Grid Border.",
                swUserPreferenceIntegerValue_e.swDetailingGeneralTableGridLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Binds the shared swDetailingLayer string to general tables by passing
        /// swDetailingGeneralTable to WithDetailingOption.
        /// </summary>
        private static void AddGeneralTablesLayerDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "general_tables_layer",
                    GeneralTablesGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingGeneralTable));
        }

        /// <summary>
        /// Appends the hole-table page by calling thirteen section methods in turn, adding eighteen
        /// definitions: 2 border, 1 precision, 1 tag style, 2 scheme, 1 combine-size, 1 centers, 1
        /// auto-update, 1 reuse, 1 new-row, 1 layer, 1 origin, 2 tag angle/offset and 3
        /// dual-dimension.
        /// </summary>
        private static void AddHoleTablesPageDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The calls append in order, so moving a call moves its entries within the list.
            AddHoleTablesBorderDefinitions(definitions);
            AddHoleTablesLocationPrecisionDefinitions(definitions);
            AddHoleTablesAlphaNumericalControlDefinitions(definitions);
            AddHoleTablesSchemeDefinitions(definitions);
            AddHoleTablesSchemeCombineSameSizeDefinitions(definitions);
            AddHoleTablesShowHoleCentersDefinitions(definitions);
            AddHoleTablesAutomaticUpdateOfHoleTableDefinitions(definitions);
            AddHoleTablesReuseDeletedTagsDefinitions(definitions);
            AddHoleTablesAddNewRowAtTheEndOfTheTableDefinitions(definitions);
            AddHoleTablesLayerDefinitions(definitions);
            AddHoleTablesOriginIndicatorDefinitions(definitions);
            AddHoleTablesTagAngleOffsetFromProfileCenterDefinitions(definitions);
            AddHoleTablesDualDimensionsDefinitions(definitions);
        }

        /// <summary>
        /// Mirrors the general and punch border sections, but reads the hole-table box and grid
        /// line-weight integers.
        /// </summary>
        private static void AddHoleTablesBorderDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_tables_border_box_border",
                HoleTablesGroup,
                "Border - Box Border.",
                swUserPreferenceIntegerValue_e.swDetailingHoleTableBorderLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_tables_border_grid_border",
                HoleTablesGroup,
                "Border - Grid Border.",
                swUserPreferenceIntegerValue_e.swDetailingHoleTableGridLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Location precision is built with Integer instead of Choice, so no option set is attached
        /// and the value is kept as a plain integer preference.
        /// </summary>
        private static void AddHoleTablesLocationPrecisionDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "hole_tables_location_precision_unit_precision",
                HoleTablesGroup,
                "Location precision - Unit Precision.",
                swUserPreferenceIntegerValue_e.swHoleTableHoleLocationPrecision,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The tag style choice takes its allowed values from GetHoleTableTagStyleOptions. Punch
        /// and revision tables use their own tag-style option sets.
        /// </summary>
        private static void AddHoleTablesAlphaNumericalControlDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_tables_alpha_numerical_control",
                HoleTablesGroup,
                "Alpha/numerical control.",
                swUserPreferenceIntegerValue_e.swHoleTableTagStyle,
                SolidWorksPreferenceOptionSets.GetHoleTableTagStyleOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds two scheme toggles, combine-tags and ANSI inch drill sizes, in that order. The
        /// combine-same-size toggle comes from a separate method called next.
        /// </summary>
        private static void AddHoleTablesSchemeDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // This id has no hole-table prefix, unlike the border and layer ids on this page.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "scheme_combine_same_tags",
                HoleTablesGroup,
                "Scheme - Combine same tags.",
                swUserPreferenceToggle_e.swHoleTableCombineTags,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "scheme_show_ansi_inch_letter_and_number_drill_sizes",
                HoleTablesGroup,
                "Scheme - Show ANSI inch letter and number drill sizes.",
                swUserPreferenceToggle_e.swHoleTableShowAnsiInchSize,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the combine-same-size toggle as a separate call, placed after the two scheme
        /// toggles in the page order.
        /// </summary>
        private static void AddHoleTablesSchemeCombineSameSizeDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "scheme_combine_same_size",
                HoleTablesGroup,
                "Scheme -Combine same size.",
                swUserPreferenceToggle_e.swHoleTableCombineSameSize,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a single toggle bound to swHoleTableHoleCentersVisible.
        /// </summary>
        private static void AddHoleTablesShowHoleCentersDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "show_hole_centers",
                HoleTablesGroup,
                "Show hole centers.",
                swUserPreferenceToggle_e.swHoleTableHoleCentersVisible,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a single toggle bound to swHoleTableAutomaticUpdate. It is not wrapped in
        /// SinceVersion.
        /// </summary>
        private static void AddHoleTablesAutomaticUpdateOfHoleTableDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "automatic_update_of_hole_table",
                HoleTablesGroup,
                "Automatic update of hole table.",
                swUserPreferenceToggle_e.swHoleTableAutomaticUpdate,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a single toggle bound to swHoleTableReuseDeleted.
        /// </summary>
        private static void AddHoleTablesReuseDeletedTagsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "reuse_deleted_tags",
                HoleTablesGroup,
                "Reuse deleted tags.",
                swUserPreferenceToggle_e.swHoleTableReuseDeleted,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a single toggle bound to swHoleTableAddNewAtEnd.
        /// </summary>
        private static void AddHoleTablesAddNewRowAtTheEndOfTheTableDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "add_new_row_at_the_end_of_the_table",
                HoleTablesGroup,
                "Add new row at the end of the table.",
                swUserPreferenceToggle_e.swHoleTableAddNewAtEnd,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Follows the same layer pattern as the other pages, tying swDetailingLayer to hole tables
        /// through swDetailingHoleTable.
        /// </summary>
        private static void AddHoleTablesLayerDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Without the WithDetailingOption wrapper this entry would match the BOM, general,
            // punch and revision layer entries in everything except id and group.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "hole_tables_layer",
                    HoleTablesGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingHoleTable));
        }

        /// <summary>
        /// The origin indicator is a Choice whose values come from GetDraftingStandards rather than
        /// a table-specific option set; the punch page uses the same set.
        /// </summary>
        private static void AddHoleTablesOriginIndicatorDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_tables_origin_indicator",
                HoleTablesGroup,
                "Origin indicator.",
                swUserPreferenceIntegerValue_e.swHoleTableOriginStandard,
                SolidWorksPreferenceOptionSets.GetDraftingStandards(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a pair of double-valued preferences. The angle is built with Angle and the offset
        /// with Length, so the two entries carry different factory kinds even though both read
        /// swUserPreferenceDoubleValue_e members.
        /// </summary>
        private static void AddHoleTablesTagAngleOffsetFromProfileCenterDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The angle entry is added first, so it comes before the offset in the list.
            definitions.Add(SolidWorksPreferenceFactory.Angle(
                "hole_tables_tag_angle_offset_from_profile_center_angle",
                HoleTablesGroup,
                "Tag angle/offset from profile center - Angle.",
                swUserPreferenceDoubleValue_e.swHoleTableTagAngle,
                SolidWorksDocumentKinds.All));
            // The offset is built with Length rather than Angle, so it is a distance value and not
            // an angle.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "hole_tables_tag_angle_offset_from_profile_center_offset",
                HoleTablesGroup,
                "Tag angle/offset from profile center - Offset.",
                swUserPreferenceDoubleValue_e.swHoleTableTagOffset,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds three dual-dimension entries for hole tables: a display toggle, a show-units toggle
        /// and a position choice. The punch page has only the last two.
        /// </summary>
        private static void AddHoleTablesDualDimensionsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // This id has no hole-table prefix, while the other two entries in the section do.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "dual_dimensions_dual_dimensions_display",
                HoleTablesGroup,
                "Dual dimensions - Dual dimensions display.",
                swUserPreferenceToggle_e.swTableHoleDualDimensionDisplay,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "hole_tables_dual_dimensions_show_units_for_dual_display",
                HoleTablesGroup,
                "Dual dimensions - Show units for dual display.",
                swUserPreferenceToggle_e.swTableHoleShowUnitsForDualDisplay,
                SolidWorksDocumentKinds.All));
            // The position choice uses GetDetailingDualDimPositionOptions, the same option set as
            // the punch-table position entry.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_tables_dual_dimensions_position",
                HoleTablesGroup,
                "Dual dimensions - Position.",
                swUserPreferenceIntegerValue_e.swTableHoleDualDimensionPos,
                SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the punch-table page by calling eight section methods, twelve definitions in
        /// all: 2 border, 1 precision, 1 tag style, 2 combine, 1 layer, 1 origin, 2 tag
        /// angle/offset and 2 dual-dimension.
        /// </summary>
        private static void AddPunchTablesPageDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The punch page has no scheme, hole-center, auto-update, reuse or new-row sections,
            // which is why it holds six fewer entries than the hole page.
            AddPunchTablesBorderDefinitions(definitions);
            AddPunchTablesLocationPrecisionDefinitions(definitions);
            AddPunchTablesAlphaNumericalControlDefinitions(definitions);
            AddPunchTablesCombineSameTagsDefinitions(definitions);
            AddPunchTablesLayerDefinitions(definitions);
            AddPunchTablesOriginIndicatorDefinitions(definitions);
            AddPunchTablesTagAngleOffsetFromProfileCenterDefinitions(definitions);
            AddPunchTablesDualDimensionsDefinitions(definitions);
        }

        /// <summary>
        /// Has the same shape as the hole border section but reads the punch-table line-weight
        /// integers.
        /// </summary>
        private static void AddPunchTablesBorderDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "punch_tables_border_box_border",
                PunchTablesGroup,
                "Border - Box Border.",
                swUserPreferenceIntegerValue_e.swDetailingPunchTableBorderLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "punch_tables_border_grid_border",
                PunchTablesGroup,
                "Border - Grid Border.",
                swUserPreferenceIntegerValue_e.swDetailingPunchTableGridLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Like the hole-table precision entry, this is built with Integer and has no option set.
        /// </summary>
        private static void AddPunchTablesLocationPrecisionDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "punch_tables_location_precision_unit_precision",
                PunchTablesGroup,
                "Location precision - Unit Precision.",
                swUserPreferenceIntegerValue_e.swPunchTableLocationPrecision,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Uses GetPunchTableTagStyleOptions for the allowed tag styles.
        /// </summary>
        private static void AddPunchTablesAlphaNumericalControlDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "punch_tables_alpha_numerical_control",
                PunchTablesGroup,
                "Alpha/numerical control.",
                swUserPreferenceIntegerValue_e.swPunchTableTagStyle,
                SolidWorksPreferenceOptionSets.GetPunchTableTagStyleOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds two toggles with the same label. The ids differ by the _2 suffix, and the
        /// preferences differ: swPunchTableCombineTags and swPunchTableCombineSameSize.
        /// </summary>
        private static void AddPunchTablesCombineSameTagsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "punch_tables_combine_same_tags",
                PunchTablesGroup,
                "Combine same tags.",
                swUserPreferenceToggle_e.swPunchTableCombineTags,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "punch_tables_combine_same_tags_2",
                PunchTablesGroup,
                "Combine same tags.",
                swUserPreferenceToggle_e.swPunchTableCombineSameSize,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Ties the shared swDetailingLayer string to punch tables by passing
        /// swDetailingPunchTable.
        /// </summary>
        private static void AddPunchTablesLayerDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // As on the other pages, the detailing option is the only argument that separates this
            // entry's preference from the other layer entries.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "punch_tables_layer",
                    PunchTablesGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingPunchTable));
        }

        /// <summary>
        /// Reuses GetDraftingStandards, the same option set as the hole-table origin indicator, but
        /// reads swPunchTableOriginStandard.
        /// </summary>
        private static void AddPunchTablesOriginIndicatorDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "punch_tables_origin_indicator",
                PunchTablesGroup,
                "Origin indicator.",
                swUserPreferenceIntegerValue_e.swPunchTableOriginStandard,
                SolidWorksPreferenceOptionSets.GetDraftingStandards(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Builds the punch angle with Angle and the punch offset with Length, in that order,
        /// matching the hole-table section.
        /// </summary>
        private static void AddPunchTablesTagAngleOffsetFromProfileCenterDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Angle(
                "punch_tables_tag_angle_offset_from_profile_center_angle",
                PunchTablesGroup,
                "Tag angle/offset from profile center - Angle.",
                swUserPreferenceDoubleValue_e.swPunchTableTagAngle,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "punch_tables_tag_angle_offset_from_profile_center_offset",
                PunchTablesGroup,
                "Tag angle/offset from profile center - Offset.",
                swUserPreferenceDoubleValue_e.swPunchTableTagOffset,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the show-units toggle and then the position choice. Unlike the hole-table section,
        /// there is no dual-dimension display toggle here.
        /// </summary>
        private static void AddPunchTablesDualDimensionsDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Reads swTablePunchShowUnitsForDualDisplay, the punch counterpart of the hole-table
            // show-units entry.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "punch_tables_dual_dimensions_show_units_for_dual_display",
                PunchTablesGroup,
                "Dual dimensions - Show units for dual display.",
                swUserPreferenceToggle_e.swTablePunchShowUnitsForDualDisplay,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "punch_tables_dual_dimensions_position",
                PunchTablesGroup,
                "Dual dimensions - Position.",
                swUserPreferenceIntegerValue_e.swTablePunchDualDimensionPos,
                SolidWorksPreferenceOptionSets.GetDetailingDualDimPositionOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the revision-table page by calling five section methods, seven definitions in
        /// all: 2 border, 1 symbol shape, 2 tag-style entries, 1 multiple-sheet style and 1 layer.
        /// </summary>
        private static void AddRevisionTablesPageDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // Border entries come first, and the layer entry is appended last.
            AddRevisionTablesBorderDefinitions(definitions);
            AddRevisionTablesSymbolShapesDefinitions(definitions);
            AddRevisionTablesAlphaNumericalControlDefinitions(definitions);
            AddRevisionTablesMultipleSheetStyleDefinitions(definitions);
            AddRevisionTablesLayerDefinitions(definitions);
        }

        /// <summary>
        /// Has the same two-entry border shape as the other pages, but reads the revision-table
        /// line-weight integers.
        /// </summary>
        private static void AddRevisionTablesBorderDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "revision_tables_border_box_border",
                RevisionTablesGroup,
                "Border - Box Border.",
                swUserPreferenceIntegerValue_e.swDetailingRevisionTableBorderLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "revision_tables_border_grid_border",
                RevisionTablesGroup,
                "Border - Grid Border.",
                swUserPreferenceIntegerValue_e.swDetailingRevisionTableGridLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The symbol-shape choice takes its values from GetRevisionTableSymbolShapeOptions. Its id
        /// has no revision-table prefix.
        /// </summary>
        private static void AddRevisionTablesSymbolShapesDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "symbol_shapes",
                RevisionTablesGroup,
                "Symbol shapes.",
                swUserPreferenceIntegerValue_e.swRevisionTableSymbolShape,
                SolidWorksPreferenceOptionSets.GetRevisionTableSymbolShapeOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds a tag-style choice and then a toggle. Both use the "Alpha/numerical control" label
        /// stem, and the toggle reads swRevisionTableUpdateAllLabels.
        /// </summary>
        private static void AddRevisionTablesAlphaNumericalControlDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "revision_tables_alpha_numerical_control",
                RevisionTablesGroup,
                "Alpha/numerical control.",
                swUserPreferenceIntegerValue_e.swRevisionTableTagStyle,
                SolidWorksPreferenceOptionSets.GetRevisionTableTagStyleOptions(),
                SolidWorksDocumentKinds.All));
            // This toggle sits under the same label stem as the choice above, but it is a separate
            // boolean preference.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "alpha_numerical_control_start_from_where_user_left_or_change_all",
                RevisionTablesGroup,
                "Alpha/numerical control - Start from where user left or Change all.",
                swUserPreferenceToggle_e.swRevisionTableUpdateAllLabels,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// In this file, this is the only Choice entry wrapped in WithDetailingOption. Here
        /// swDetailingRevisionTable is attached to an integer choice rather than to a layer text
        /// entry.
        /// </summary>
        private static void AddRevisionTablesMultipleSheetStyleDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The option set comes from GetRevisionTableMultipleSheetStyleOptions, and the whole
            // Choice is built before the wrapper is applied.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Choice(
                    "multiple_sheet_style",
                    RevisionTablesGroup,
                    "Multiple sheet style.",
                    swUserPreferenceIntegerValue_e.swRevisionTableMultipleSheetStyle,
                    SolidWorksPreferenceOptionSets.GetRevisionTableMultipleSheetStyleOptions(),
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRevisionTable));
        }

        /// <summary>
        /// Ties the shared swDetailingLayer string to revision tables through
        /// swDetailingRevisionTable, so there are two detailing-option entries on this page.
        /// </summary>
        private static void AddRevisionTablesLayerDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "revision_tables_layer",
                    RevisionTablesGroup,
                    "Layer.",
                    swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swUserPreferenceOption_e.swDetailingRevisionTable));
        }

        /// <summary>
        /// The title-block page only calls the border section, so it adds two definitions and no
        /// layer entry.
        /// </summary>
        private static void AddTitleBlockTablesPageDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            AddTitleBlockTablesBorderDefinitions(definitions);
        }

        /// <summary>
        /// Reads the title-block box and grid line-weight integers and uses the shared line-weight
        /// option set.
        /// </summary>
        private static void AddTitleBlockTablesBorderDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "title_block_tables_border_box_border",
                TitleBlockTablesGroup,
                "Border - Box Border.",
                swUserPreferenceIntegerValue_e.swDetailingTitleBlockTableBorderLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "title_block_tables_border_grid_border",
                TitleBlockTablesGroup,
                "Border - Grid Border.",
                swUserPreferenceIntegerValue_e.swDetailingTitleBlockTableGridLineWeight,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the weld-table page by calling its border section and then its layer section, in
        /// that order.
        /// </summary>
        private static void AddWeldTablesPageDefinitions(
            System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
        {
            // The layer section runs after the border section, so weld-table layer entries follow
            // the border entries in the list.
            AddWeldTablesBorderDefinitions(definitions);
            AddWeldTablesLayerDefinitions(definitions);
        }
    }
}
