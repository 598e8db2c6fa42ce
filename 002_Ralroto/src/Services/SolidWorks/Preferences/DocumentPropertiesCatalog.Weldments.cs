/*
 * Builds the weldments and tables parts of a catalogue of SolidWorks document-property
 * definitions, along with two sheet-metal MBD toggles. Each Add method takes the caller's list and
 * appends entries made by SolidWorksPreferenceFactory from a string key, a group, a display label,
 * a swconst preference enum member and DocKind.All. Toggle, Text, Integer, Length and Choice
 * choose the kind of value, and Choice also takes an option set from
 * SolidWorksPreferenceOptionSets. Some results are then wrapped by SinceVersion with a year
 * argument, or by WithDetailingOption with a swUserPreferenceOption_e value.
 * AddWeldmentsPageDefinitions and AddTablesDefinitions only call the smaller methods, so entries
 * land in the list in that call order; the list is the only shared state and nothing is returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ralroto.Models.SolidWorks.Preferences;
using SwConst = SolidWorks.Interop.swconst;

using DocKind = ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds;
using Options = ralroto.Services.SolidWorks.Preferences.SolidWorksPreferenceOptionSets;

namespace ralroto.Services.SolidWorks.Preferences;

internal static partial class DocumentPropertiesCatalog
{
    /// <summary>
    /// Appends one Toggle bound to swSheetMetalMBDShowFixedFace under SheetMetalMbdGroup. Every
    /// method here calls Add on the list it is given, so passing a null list throws
    /// NullReferenceException at the first Add.
    /// </summary>
    private static void AddSheetMetalMbdShowFixedFaceDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // The factory result is built inside out: Toggle creates the definition, and its return
        // value goes straight into SinceVersion together with the year, so the list receives the
        // wrapped result and never the bare toggle.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "sheet_metal_mbd_show_fixed_face",
                SheetMetalMbdGroup,
                "Show fixed face.",
                SwConst.swUserPreferenceToggle_e.swSheetMetalMBDShowFixedFace,
                DocKind.All),
            2019));
    }

    /// <summary>
    /// Has the same shape as the fixed-face method but binds swSheetMetalMBDShowGrainDirection.
    /// Because the two are separate methods, the caller decides whether each is added and where it
    /// falls in the list.
    /// </summary>
    private static void AddSheetMetalMbdShowGrainDirectionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "sheet_metal_mbd_show_grain_direction",
                SheetMetalMbdGroup,
                "Show grain direction.",
                SwConst.swUserPreferenceToggle_e.swSheetMetalMBDShowGrainDirection,
                DocKind.All),
            2019));
    }

    /// <summary>
    /// Fills the weldments page in a fixed order: cut list options, weldment options, bounding box
    /// properties, then cut list IDs. Reordering these calls reorders the entries in the list,
    /// since each callee simply appends.
    /// </summary>
    private static void AddWeldmentsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        AddWeldmentsCutListOptionsDefinitions(definitions);
        // Numbered suffixes split one section across several methods. The suffixed method has to
        // run right after its unsuffixed partner, or entries from another section end up between
        // them.
        AddWeldmentsCutListOptionsDefinitions2(definitions);
        AddWeldmentsWeldmentOptionsDefinitions(definitions);
        AddWeldmentsBoundingBoxPropertiesDefinitions(definitions);
        // The three bounding-box calls together append prefix, first property, first separator,
        // second property, second separator, third property, suffix, the solid-body default
        // toggle, and then the sheet-metal entries. Calling them in another order would break up
        // that sequence.
        AddWeldmentsBoundingBoxPropertiesDefinitions2(definitions);
        AddWeldmentsBoundingBoxPropertiesDefinitions3(definitions);
        AddWeldmentsCutListIdsDefinitions(definitions);
        AddWeldmentsCutListIdsDefinitions2(definitions);
    }

    /// <summary>
    /// Appends four cut-list toggles under WeldmentsGroup. The first three pass the same year to
    /// SinceVersion and the fourth, collect identical bodies, passes a later one, so the year
    /// belongs to each entry and is not shared by the method.
    /// </summary>
    private static void AddWeldmentsCutListOptionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "cut_list_options_automatically_create_cut_lists",
                WeldmentsGroup,
                "Cut list options - Automatically create cut lists.",
                SwConst.swUserPreferenceToggle_e.swWeldmentEnableAutomaticCutList,
                DocKind.All),
            2015));

        // The key copies the label word for word in snake case, parenthetical included. Any code
        // that refers to this entry by key has to repeat that full string exactly.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "cut_list_options_automatically_update_cut_lists_may_affect_performance_with_many_bodies",
                WeldmentsGroup,
                "Cut list options - Automatically update cut lists (may affect performance with many bodies).",
                SwConst.swUserPreferenceToggle_e.swWeldmentEnableAutomaticUpdate,
                DocKind.All),
            2015));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "cut_list_options_rename_cut_list_folders_with_description_property_value",
                WeldmentsGroup,
                "Cut list options - Rename cut list folders with Description property value.",
                SwConst.swUserPreferenceToggle_e.swWeldmentRenameCutlistDescriptionPropertyValue,
                DocKind.All),
            2015));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "cut_list_options_collect_identical_bodies",
                WeldmentsGroup,
                "Cut list options - Collect identical bodies.",
                SwConst.swUserPreferenceToggle_e.swWeldmentCollectIdenticalBodies,
                DocKind.All),
            2017));
    }

    /// <summary>
    /// Holds a single toggle for the English Description name in the cut list. It is wrapped with
    /// its own later year, and AddWeldmentsPageDefinitions calls it right after the first cut-list
    /// method so it sits at the end of that section.
    /// </summary>
    private static void AddWeldmentsCutListOptionsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "cut_list_options_use_english_description_property_name_in_weldment_cut_list",
                WeldmentsGroup,
                "Cut list options - Use English Description property name in Weldment Cut list.",
                SwConst.swUserPreferenceToggle_e.swWeldmentUseEnglishDescriptionNameInCutlist,
                DocKind.All),
            2023));
    }

    /// <summary>
    /// Appends the two weldment-option toggles. The first goes through SinceVersion; the second is
    /// added straight from Toggle with no year wrapper.
    /// </summary>
    private static void AddWeldmentsWeldmentOptionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "weldment_options_create_derived_configurations",
                WeldmentsGroup,
                "Weldment options - Create derived configurations.",
                SwConst.swUserPreferenceToggle_e.swDisableDerivedConfigurations,
                DocKind.All),
            2015));

        // Bound to swDisableWeldmentConfigStrings. As a bare Toggle it reaches the list exactly as
        // the factory returns it.
        definitions.Add(SolidWorksPreferenceFactory.Toggle(
            "weldment_options_assign_configuration_description_strings",
            WeldmentsGroup,
            "Weldment options - Assign configuration Description strings.",
            SwConst.swUserPreferenceToggle_e.swDisableWeldmentConfigStrings,
            DocKind.All));
    }

    /// <summary>
    /// Starts the solid-body description sequence. Text entries hold the literal pieces (prefix,
    /// separators, suffix) and are bound to swUserPreferenceStringValue_e members; Integer entries
    /// are bound to swUserPreferenceIntegerValue_e members whose names end in PropertyIndex.
    /// </summary>
    private static void AddWeldmentsBoundingBoxPropertiesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "bounding_box_properties_solid_bodies_description_prefix",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - Prefix.",
                SwConst.swUserPreferenceStringValue_e.swSolidBodiesBBoxDescriptionPrefix,
                DocKind.All),
            2018));

        // This is an Integer and not a Choice, so no option set is attached. The Apply to entry
        // further down uses Choice with its own option set.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Integer(
                "bounding_box_properties_solid_bodies_description_first_property",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - First property.",
                SwConst.swUserPreferenceIntegerValue_e.swSolidBodiesDescriptionFirstPropertyIndex,
                DocKind.All),
            2018));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "bounding_box_properties_solid_bodies_description_first_separator",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - First separator.",
                SwConst.swUserPreferenceStringValue_e.swSolidBodiesBBoxDescriptionFirstSeparator,
                DocKind.All),
            2018));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Integer(
                "bounding_box_properties_solid_bodies_description_second_property",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - Second property.",
                SwConst.swUserPreferenceIntegerValue_e.swSolidBodiesDescriptionSecondPropertyIndex,
                DocKind.All),
            2018));
    }

    /// <summary>
    /// Continues where the first bounding-box method stopped, with the second separator, third
    /// property and suffix. It ends with the solid-body use-default Toggle, so that toggle follows
    /// every piece of the solid-body description.
    /// </summary>
    private static void AddWeldmentsBoundingBoxPropertiesDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "bounding_box_properties_solid_bodies_description_second_separator",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - Second separator.",
                SwConst.swUserPreferenceStringValue_e.swSolidBodiesBBoxDescriptionSecondSeparator,
                DocKind.All),
            2018));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Integer(
                "bounding_box_properties_solid_bodies_description_third_property",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - Third property.",
                SwConst.swUserPreferenceIntegerValue_e.swSolidBodiesDescriptionThirdPropertyIndex,
                DocKind.All),
            2018));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "bounding_box_properties_solid_bodies_description_suffix",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - Suffix.",
                SwConst.swUserPreferenceStringValue_e.swSolidBodiesBBoxDescriptionSuffix,
                DocKind.All),
            2018));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "bounding_box_properties_solid_bodies_description_use_default_description",
                WeldmentsGroup,
                "Bounding Box Properties - Solid Bodies Description - Use default description.",
                SwConst.swUserPreferenceToggle_e.swSolidBBoxDescriptionUseDefault,
                DocKind.All),
            2018));
    }

    /// <summary>
    /// Covers sheet-metal bodies: a Text bound to swSheetMetalDescription, a use-default Toggle
    /// bound to swSheetMetalBodiesDescriptionUseDefault, and finally the shared Apply to choice.
    /// All three take the same year argument as the solid-body entries.
    /// </summary>
    private static void AddWeldmentsBoundingBoxPropertiesDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "bounding_box_properties_sheet_metal_bodies_description_description",
                WeldmentsGroup,
                "Bounding Box Properties - Sheet Metal Bodies Description - Description.",
                SwConst.swUserPreferenceStringValue_e.swSheetMetalDescription,
                DocKind.All),
            2018));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "bounding_box_properties_sheet_metal_bodies_description_use_default_description",
                WeldmentsGroup,
                "Bounding Box Properties - Sheet Metal Bodies Description - Use default description.",
                SwConst.swUserPreferenceToggle_e.swSheetMetalBodiesDescriptionUseDefault,
                DocKind.All),
            2018));

        // This is the only Choice on the weldments page. Its allowed values come from
        // GetBboxDescriptionApplyMethodOptions, and the stored value is the integer preference
        // swBBoxDescriptionApplyMethod.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Choice(
                "bounding_box_properties_apply_to",
                WeldmentsGroup,
                "Bounding Box Properties - Apply to.",
                SwConst.swUserPreferenceIntegerValue_e.swBBoxDescriptionApplyMethod,
                Options.GetBboxDescriptionApplyMethodOptions(),
                DocKind.All),
            2018));
    }

    /// <summary>
    /// Appends the generate-IDs Toggle first, then three Text entries for the structure,
    /// sheet-metal and generic cut list IDs. All four pass the same year to SinceVersion.
    /// </summary>
    private static void AddWeldmentsCutListIdsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "cut_list_ids_generate_cut_list_ids",
                WeldmentsGroup,
                "Cut list IDs - Generate Cut list IDs.",
                SwConst.swUserPreferenceToggle_e.swWeldmentGenerateCutlistIDs,
                DocKind.All),
            2020));

        // The three ID entries differ only in key, label and bound swUserPreferenceStringValue_e
        // member; the group, kind and year are identical.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "cut_list_ids_structure_cut_list_id",
                WeldmentsGroup,
                "Cut list IDs - Structure Cut list ID.",
                SwConst.swUserPreferenceStringValue_e.swWeldmentStructureCutlistID,
                DocKind.All),
            2020));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "cut_list_ids_sheet_metal_cut_list_id",
                WeldmentsGroup,
                "Cut list IDs - Sheet Metal Cut list ID.",
                SwConst.swUserPreferenceStringValue_e.swWeldmentSheetmetalCutlistID,
                DocKind.All),
            2020));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Text(
                "cut_list_ids_generic_cut_list_id",
                WeldmentsGroup,
                "Cut list IDs - Generic Cut list ID.",
                SwConst.swUserPreferenceStringValue_e.swWeldmentGenericCutlistID,
                DocKind.All),
            2020));
    }

    /// <summary>
    /// Holds the document-units toggle on its own because it carries a later year than the other
    /// cut-list ID entries. It is the last call in AddWeldmentsPageDefinitions, so it closes the
    /// weldments page.
    /// </summary>
    private static void AddWeldmentsCutListIdsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "cut_list_ids_use_document_unit_settings_converts_cut_list_ids_to_document_s_unit_settings",
                WeldmentsGroup,
                "Cut list IDs - Use document unit settings (Converts Cut list IDs to document's unit settings).",
                SwConst.swUserPreferenceToggle_e.swGenerateCutlistIDsInDocUnits,
                DocKind.All),
            2025));
    }

    /// <summary>
    /// Fills the tables pages in this order: the common tables page, then bend, bill of materials,
    /// general, hole, punch, revision, title block and weld tables. The list keeps that order.
    /// </summary>
    private static void AddTablesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        AddTablesPageDefinitions(definitions);
        AddBendTablesPageDefinitions(definitions);
        AddBillOfMaterialsTablesPageDefinitions(definitions);
        AddGeneralTablesPageDefinitions(definitions);
        AddHoleTablesPageDefinitions(definitions);
        AddPunchTablesPageDefinitions(definitions);
        AddRevisionTablesPageDefinitions(definitions);
        AddTitleBlockTablesPageDefinitions(definitions);
        AddWeldTablesPageDefinitions(definitions);
    }

    /// <summary>
    /// Adds the common tables page, with the template-settings toggle placed before the two padding
    /// lengths.
    /// </summary>
    private static void AddTablesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        AddTablesUseTemplateSettingsDefinitions(definitions);
        AddTablesCellPaddingsDefinitions(definitions);
    }

    /// <summary>
    /// A bare Toggle bound to swDetailingTablesUseTemplateSettings, with no SinceVersion wrapper
    /// and no detailing option.
    /// </summary>
    private static void AddTablesUseTemplateSettingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.Toggle(
            "use_template_settings",
            TablesGroup,
            "Use template settings.",
            SwConst.swUserPreferenceToggle_e.swDetailingTablesUseTemplateSettings,
            DocKind.All));
    }

    /// <summary>
    /// The two paddings are the only Length entries in this file and are bound to
    /// swUserPreferenceDoubleValue_e members. Both pass the named constant
    /// SheetMetalBendNotesFontReleaseYear to SinceVersion, so changing that constant moves both
    /// entries together with every other definition that uses it.
    /// </summary>
    private static void AddTablesCellPaddingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Length(
                "cell_paddings_horizontal_padding",
                TablesGroup,
                "Cell paddings - Horizontal padding.",
                SwConst.swUserPreferenceDoubleValue_e.swDetailingTablesHorizontalPadding,
                DocKind.All),
            SheetMetalBendNotesFontReleaseYear));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Length(
                "cell_paddings_vertical_padding",
                TablesGroup,
                "Cell paddings - Vertical padding.",
                SwConst.swUserPreferenceDoubleValue_e.swDetailingTablesVerticalPadding,
                DocKind.All),
            SheetMetalBendNotesFontReleaseYear));
    }

    /// <summary>
    /// Adds the bend-table entries in the order border, precision, alpha/numerical control, leading
    /// zeroes, layer.
    /// </summary>
    private static void AddBendTablesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        AddBendTablesBorderDefinitions(definitions);
        AddBendTablesPRecisionDefinitions(definitions);
        AddBendTablesAlphaNumericalControlDefinitions(definitions);
        AddBendTablesLeadingZeroesDefinitions(definitions);
        AddBendTablesLayerDefinitions(definitions);
    }

    /// <summary>
    /// Both borders are Choice entries over line weights. GetLineWeightsOptions is called once for
    /// each, so each definition holds whatever its own call returns.
    /// </summary>
    private static void AddBendTablesBorderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // Keys get a bend_tables_ prefix because the bill-of-materials borders reuse the same
        // label. For example, the label "Border - Box Border." appears twice, with the keys
        // bend_tables_border_box_border and bill_of_materials_tables_border_box_border.
        definitions.Add(SolidWorksPreferenceFactory.Choice(
            "bend_tables_border_box_border",
            BendTablesGroup,
            "Border - Box Border.",
            SwConst.swUserPreferenceIntegerValue_e.swDetailingBendTableBorderLineWeight,
            Options.GetLineWeightsOptions(),
            DocKind.All));

        definitions.Add(SolidWorksPreferenceFactory.Choice(
            "bend_tables_border_grid_border",
            BendTablesGroup,
            "Border - Grid Border.",
            SwConst.swUserPreferenceIntegerValue_e.swDetailingBendTableGridLineWeight,
            Options.GetLineWeightsOptions(),
            DocKind.All));
    }

    private static void AddBendTablesPRecisionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // The angular entry is added with no year wrapper. Inner radius and allowance go through
        // SinceVersion with SheetMetalBendNotesFontReleaseYear. All three are Integer entries
        // under BendTablesGroup, each bound to its own swBend precision member.
        definitions.Add(SolidWorksPreferenceFactory.Integer(
            "p_recision_angular",
            BendTablesGroup,
            "P recision - Angular.",
            SwConst.swUserPreferenceIntegerValue_e.swBendAngularPrecision,
            DocKind.All));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Integer(
                "precision_inner_radius",
                BendTablesGroup,
                "Precision - Inner Radius.",
                SwConst.swUserPreferenceIntegerValue_e.swBendInnerRadiusPrecision,
                DocKind.All),
            SheetMetalBendNotesFontReleaseYear));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Integer(
                "precision_allowance",
                BendTablesGroup,
                "Precision - Allowance.",
                SwConst.swUserPreferenceIntegerValue_e.swBendAllowancePrecision,
                DocKind.All),
            SheetMetalBendNotesFontReleaseYear));
    }

    /// <summary>
    /// A Choice bound to swBendTableTagStyle, whose allowed values come from
    /// GetBendTableTagStyleOptions. It has no year and no detailing option.
    /// </summary>
    private static void AddBendTablesAlphaNumericalControlDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.Choice(
            "bend_tables_alpha_numerical_control",
            BendTablesGroup,
            "Alpha/numerical control.",
            SwConst.swUserPreferenceIntegerValue_e.swBendTableTagStyle,
            Options.GetBendTableTagStyleOptions(),
            DocKind.All));
    }

    private static void AddBendTablesLeadingZeroesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // WithDetailingOption adds swDetailingBendTable to the integer preference
        // swBendLeadingZero, so the SolidWorks preference call for this entry can carry the
        // bend-table option. The allowed modes come from GetLeadingZeroModes.
        definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
            SolidWorksPreferenceFactory.Choice(
                "bend_tables_leading_zeroes",
                BendTablesGroup,
                "Leading zeroes.",
                SwConst.swUserPreferenceIntegerValue_e.swBendLeadingZero,
                Options.GetLeadingZeroModes(),
                DocKind.All),
            SwConst.swUserPreferenceOption_e.swDetailingBendTable));
    }

    private static void AddBendTablesLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // swDetailingLayer is a string preference that is not specific to any one table. Pairing
        // it with the swDetailingBendTable option ties this entry to bend tables, and the
        // bend_tables_layer key tells it apart within the catalogue.
        definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
            SolidWorksPreferenceFactory.Text(
                "bend_tables_layer",
                BendTablesGroup,
                "Layer.",
                SwConst.swUserPreferenceStringValue_e.swDetailingLayer,
                DocKind.All),
            SwConst.swUserPreferenceOption_e.swDetailingBendTable));
    }

    /// <summary>
    /// Adds the ten bill-of-materials calls in order, from borders through zero quantity, missing
    /// component, the BOM header styles, restriction, automatic update and cut-list combining,
    /// ending with layer.
    /// </summary>
    private static void AddBillOfMaterialsTablesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        AddBillOfMaterialsTablesBorderDefinitions(definitions);
        AddBillOfMaterialsTablesZeroQuantityDisplayDefinitions(definitions);
        AddBillOfMaterialsTablesMissingComponentDefinitions(definitions);
        AddBillOfMaterialsTablesTopLevelOnlyBomDefinitions(definitions);
        AddBillOfMaterialsTablesPartsOnlyBomDefinitions(definitions);
        AddBillOfMaterialsTablesIndentedBomDefinitions(definitions);
        AddBillOfMaterialsTablesRestrictTopLevelOnlyBomsToOneConfigurationDefinitions(definitions);
        AddBillOfMaterialsTablesAutomaticUpdateOfBomDefinitions(definitions);
        AddBillOfMaterialsTablesCombineSameLengthCutListItemsWithDifferentDefinitions(definitions);
        AddBillOfMaterialsTablesLayerDefinitions(definitions);
    }

    /// <summary>
    /// Same pattern as the bend-table borders, but bound to the BillOfMaterial border and grid
    /// line-weight members under BillOfMaterialsTablesGroup.
    /// </summary>
    private static void AddBillOfMaterialsTablesBorderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.Choice(
            "bill_of_materials_tables_border_box_border",
            BillOfMaterialsTablesGroup,
            "Border - Box Border.",
            SwConst.swUserPreferenceIntegerValue_e.swDetailingBillOfMaterialBorderLineWeight,
            Options.GetLineWeightsOptions(),
            DocKind.All));

        definitions.Add(SolidWorksPreferenceFactory.Choice(
            "bill_of_materials_tables_border_grid_border",
            BillOfMaterialsTablesGroup,
            "Border - Grid Border.",
            SwConst.swUserPreferenceIntegerValue_e.swDetailingBillOfMaterialGridLineWeight,
            Options.GetLineWeightsOptions(),
            DocKind.All));
    }

    private static void AddBillOfMaterialsTablesZeroQuantityDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // A Choice bound to swBomTableZeroQuantityDisplay, with options from
        // GetZeroQuantityDisplayOptions. WithDetailingOption attaches swDetailingBillOfMaterial to
        // it; there is no year wrapper.
        definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
            SolidWorksPreferenceFactory.Choice(
                "zero_quantity_display",
                BillOfMaterialsTablesGroup,
                "Zero quantity display.",
                SwConst.swUserPreferenceIntegerValue_e.swBomTableZeroQuantityDisplay,
                Options.GetZeroQuantityDisplayOptions(),
                DocKind.All),
            SwConst.swUserPreferenceOption_e.swDetailingBillOfMaterial));
    }

    private static void AddBillOfMaterialsTablesMissingComponentDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // Two bare toggles: keep the row for a missing component, and show that row with strikeout
        // text. They have no year wrapper and no detailing option.
        definitions.Add(SolidWorksPreferenceFactory.Toggle(
            "missing_component_keep_the_row_for_missing_component",
            BillOfMaterialsTablesGroup,
            "Missing component - Keep the row for missing component.",
            SwConst.swUserPreferenceToggle_e.swBomTableKeepMissingItems,
            DocKind.All));

        definitions.Add(SolidWorksPreferenceFactory.Toggle(
            "missing_component_display_with_strikeout_text",
            BillOfMaterialsTablesGroup,
            "Missing component - Display with strikeout text.",
            SwConst.swUserPreferenceToggle_e.swBomTableStrikeThroughMissingItems,
            DocKind.All));
    }

    private static void AddBillOfMaterialsTablesTopLevelOnlyBomDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        // Each BOM header style gets three entries: a show-custom-text toggle, the custom text
        // itself, and a show-configuration toggle. Only the text entry carries the
        // swDetailingBillOfMaterial option.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "top_level_only_bom_show_custom_text_in_bom_header",
                BillOfMaterialsTablesGroup,
                "Top level Only BOM - Show Custom Text in BOM Header.",
                SwConst.swUserPreferenceToggle_e.swBomTableShowCustomTextinBOMHeader_ForTopLevelOnlyBOM,
                DocKind.All),
            2019));

        // The Text first receives the BOM detailing option, and that result is then passed to
        // SinceVersion. The year wrapper therefore applies to a definition that already carries
        // the option; the custom text is the only entry in this file wrapped by both.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "top_level_only_bom_custom_text",
                    BillOfMaterialsTablesGroup,
                    "Top level Only BOM - Custom text:",
                    SwConst.swUserPreferenceStringValue_e.swBomTableBOMHeaderCustomText_ForTopLevelOnlyBOM,
                    DocKind.All),
                SwConst.swUserPreferenceOption_e.swDetailingBillOfMaterial),
            2019));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "top_level_only_bom_show_configuration_in_bom_header",
                BillOfMaterialsTablesGroup,
                "Top level Only BOM - Show Configuration in BOM Header.",
                SwConst.swUserPreferenceToggle_e.swBomTableShowConfigurationInBOMHeader_ForTopLevelOnlyBOM,
                DocKind.All),
            2019));
    }

    /// <summary>
    /// Mirrors the top-level-only method but binds the _ForPartOnlyBOM members. The keys differ
    /// only in prefix: for example, top_level_only_bom_custom_text against
    /// parts_only_bom_custom_text, so the two sets stay separate even though the labels match apart
    /// from the BOM type.
    /// </summary>
    private static void AddBillOfMaterialsTablesPartsOnlyBomDefinitions(List<SolidWorksPreferenceDefinition> definitions)
    {
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "parts_only_bom_show_custom_text_in_bom_header",
                BillOfMaterialsTablesGroup,
                "Parts Only BOM - Show Custom Text in BOM Header.",
                SwConst.swUserPreferenceToggle_e.swBomTableShowCustomTextinBOMHeader_ForPartOnlyBOM,
                DocKind.All),
            2019));

        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "parts_only_bom_custom_text",
                    BillOfMaterialsTablesGroup,
                    "Parts Only BOM - Custom text:",
                    SwConst.swUserPreferenceStringValue_e.swBomTableBOMHeaderCustomText_ForPartOnlyBOM,
                    DocKind.All),
                SwConst.swUserPreferenceOption_e.swDetailingBillOfMaterial),
            2019));

        // The final entry in this file. It uses the same year argument as its two neighbours, so
        // all three parts-only header entries share one year.
        definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
            SolidWorksPreferenceFactory.Toggle(
                "parts_only_bom_show_configuration_in_bom_header",
                BillOfMaterialsTablesGroup,
                "Parts Only BOM - Show Configuration in BOM Header.",
                SwConst.swUserPreferenceToggle_e.swBomTableShowConfigurationInBOMHeader_ForPartOnlyBOM,
                DocKind.All),
            2019));
    }
}
