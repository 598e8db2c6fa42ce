/*
 * Builds part of a catalog of SolidWorks document-level preference definitions by appending
 * entries to a list the caller passes in. Two entry points, AddModelDefinitions and
 * AddSheetMetalDefinitions, call per-page methods, and those call small per-section methods that
 * add definitions through SolidWorksPreferenceFactory. Nothing is returned. The only shared state
 * is the list passed down every call, so the order of the calls decides the order of the entries.
 * Each entry is built from a snake_case key, a group constant, a display label, a member of one of
 * the swUserPreference enums and SolidWorksDocumentKinds.All. Some entries are passed through
 * SolidWorksPreferenceFactory.SinceVersion together with a number before they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.SolidWorks.Preferences;
using global::SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends the model-side pages in a fixed sequence: units, material properties, mates,
        /// document performance, configurations, miscellaneous, document window. Entries already in
        /// the list are kept, and new ones go after them. No method here checks whether a key is
        /// already present, so calling this twice adds every entry twice. A null list throws
        /// NullReferenceException at the first Add, and by then the first factory call has already
        /// run.
        /// </summary>
        private static void AddModelDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddUnitsPageDefinitions(definitions);
            AddMaterialPropertiesPageDefinitions(definitions);
            AddMatesPageDefinitions(definitions);
            AddDocumentPerformancePageDefinitions(definitions);
            AddConfigurationsPageDefinitions(definitions);
            AddDocumentMiscellaneousPageDefinitions(definitions);
            AddDocumentWindowPageDefinitions(definitions);
        }

        /// <summary>
        /// The units page has five sections. Basic units is split across two methods that run back
        /// to back, so together they add eight adjacent entries: primary length first, then dual
        /// dimension length.
        /// </summary>
        private static void AddUnitsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddUnitsBasicUnitsDefinitions(definitions);
            AddUnitsBasicUnitsDefinitions2(definitions);
            AddUnitsMotionAnalysisDefinitions(definitions);
            AddUnitsDecimalRoundingDefinitions(definitions);
            AddUnitsOnlyApplyRoundingMethodToDimensionsDefinitions(definitions);
        }
        /// <summary>
        /// Adds six entries. Primary length gets a Choice, an Integer and two More toggles. Dual
        /// dimension length then gets its own Choice and Integer, and its two toggles follow in the
        /// next method.
        /// </summary>
        private static void AddUnitsBasicUnitsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Choice and Integer both take a swUserPreferenceIntegerValue_e member, but Choice
            // also takes the list returned by GetFractionDisplayOptions. The dual-dimension Choice
            // below calls GetFractionDisplayOptions again instead of reusing a value.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "basic_units_length_decimals_or_fractions",
                UnitsGroup,
                "Basic Units - Length - Decimals or fractions?",
                swUserPreferenceIntegerValue_e.swUnitsLinearDecimalDisplay,
                SolidWorksPreferenceOptionSets.GetFractionDisplayOptions(),
                SolidWorksDocumentKinds.All));

            // A plain Integer entry. Unlike the Count entries in the motion analysis section, it
            // is given no extra numeric pair.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "basic_units_length_fractions",
                UnitsGroup,
                "Basic Units - Length - Fractions.",
                swUserPreferenceIntegerValue_e.swUnitsLinearFractionDenominator,
                SolidWorksDocumentKinds.All));

            // Toggle entries take a swUserPreferenceToggle_e member rather than an integer-valued
            // enum member. The key keeps the "more" segment that appears in the label.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "basic_units_length_more_convert_feet_and_inches_format",
                UnitsGroup,
                "Basic Units - Length - More - Convert feet and inches format.",
                swUserPreferenceToggle_e.swUnitsLinearFeetAndInchesFormat,
                SolidWorksDocumentKinds.All));

            // Primary length adds feet-and-inches first and round-to-nearest-fraction second. The
            // dual dimension method below adds them in the opposite order.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "basic_units_length_more_round_to_nearest_fraction",
                UnitsGroup,
                "Basic Units - Length - More - Round to nearest fraction.",
                swUserPreferenceToggle_e.swUnitsLinearRoundToNearestFraction,
                SolidWorksDocumentKinds.All));

            // This starts the dual-dimension block, which mirrors the primary length entries with
            // the swUnitsDual enum members and a dual_dimension segment in every key.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "basic_units_dual_dimension_length_decimals_or_fractions",
                UnitsGroup,
                "Basic Units - Dual Dimension Length - Decimals or fractions?",
                swUserPreferenceIntegerValue_e.swUnitsDualLinearDecimalDisplay,
                SolidWorksPreferenceOptionSets.GetFractionDisplayOptions(),
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "basic_units_dual_dimension_length_fractions",
                UnitsGroup,
                "Basic Units - Dual Dimension Length - Fractions.",
                swUserPreferenceIntegerValue_e.swUnitsDualLinearFractionDenominator,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// Runs immediately after AddUnitsBasicUnitsDefinitions, so its two toggles land right
        /// after the dual fractions Integer. Round-to-nearest-fraction comes before feet-and-inches
        /// here, the reverse of the primary length pair.
        /// </summary>
        private static void AddUnitsBasicUnitsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "basic_units_dual_dimension_length_more_round_to_nearest_fraction",
                UnitsGroup,
                "Basic Units - Dual Dimension Length - More - Round to nearest fraction.",
                swUserPreferenceToggle_e.swUnitsDualLinearRoundToNearestFraction,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "basic_units_dual_dimension_length_more_convert_feet_and_inches_format",
                UnitsGroup,
                "Basic Units - Dual Dimension Length - More - Convert feet and inches format.",
                swUserPreferenceToggle_e.swUnitsDualLinearFeetAndInchesFormat,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// Adds four Count entries, for time, force, power and energy decimal places. Each is given
        /// the same trailing pair, 0 then 8, before the document kinds. The pair is written out in
        /// every call, so changing it for one quantity leaves the other three unchanged.
        /// </summary>
        private static void AddUnitsMotionAnalysisDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Count receives two more integer arguments than Integer does, passed in the order 0
            // then 8 after the enum member.
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "motion_analysis_time_decimals",
                UnitsGroup,
                "Motion Analysis - Time - Decimals.",
                swUserPreferenceIntegerValue_e.swUnitsTimeDecimalPlaces,
                0,
                8,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Count(
                "motion_analysis_force_decimals",
                UnitsGroup,
                "Motion Analysis - Force - Decimals.",
                swUserPreferenceIntegerValue_e.swUnitsForceDecimalPlaces,
                0,
                8,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Count(
                "motion_analysis_power_decimals",
                UnitsGroup,
                "Motion Analysis - Power - Decimals.",
                swUserPreferenceIntegerValue_e.swUnitsPowerDecimalPlaces,
                0,
                8,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Count(
                "motion_analysis_energy_decimals",
                UnitsGroup,
                "Motion Analysis - Energy - Decimals.",
                swUserPreferenceIntegerValue_e.swUnitsEnergyDecimalPlaces,
                0,
                8,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The Choice is built first, and its result becomes the first argument to SinceVersion.
        /// Whatever SinceVersion returns is what goes into the list. The last two units sections
        /// use this wrapped form, and the earlier units sections add factory results directly.
        /// </summary>
        private static void AddUnitsDecimalRoundingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key lists three rounding names, while the label also includes Truncate without
            // rounding. Editing the label leaves the key unchanged, and the reverse is also true.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "decimal_rounding_round_half_away_from_zero_round_half_towards_zero_round_half_to_even",
                UnitsGroup,
                "Decimal rounding - Round half away from zero Round half towards zero Round half to even Truncate without rounding.",
                swUserPreferenceIntegerValue_e.swUnitsDecimalRounding,
                SolidWorksPreferenceOptionSets.GetUnitsDecimalRoundingOptions(),
                SolidWorksDocumentKinds.All),
                2015));
        }
        /// <summary>
        /// Runs after the decimal rounding section, so this toggle is the last units entry. Its
        /// SinceVersion number is the same as the rounding entry's.
        /// </summary>
        private static void AddUnitsOnlyApplyRoundingMethodToDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "only_apply_rounding_method_to_dimensions",
                UnitsGroup,
                "Only apply rounding method to dimensions.",
                swUserPreferenceToggle_e.swDetailingNoDimSpecificOptionSpecified,
                SolidWorksDocumentKinds.All),
                2015));
        }

        /// <summary>
        /// Density comes first, followed by the four area hatch/fill entries, all under
        /// MaterialPropertiesGroup.
        /// </summary>
        private static void AddMaterialPropertiesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddMaterialPropertiesDensityDefinitions(definitions);
            AddMaterialPropertiesAreaHatchFillDefinitions(definitions);
        }
        private static void AddMaterialPropertiesDensityDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Density is a double preference, so it goes through Number with a
            // swUserPreferenceDoubleValue_e member.
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "density",
                MaterialPropertiesGroup,
                "Density.",
                swUserPreferenceDoubleValue_e.swMaterialPropertyDensity,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The four hatch entries use four different factory methods. The integer style uses
        /// Choice, the string pattern uses Text, and the double scale and angle use Number and
        /// Angle.
        /// </summary>
        private static void AddMaterialPropertiesAreaHatchFillDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Only this key starts with material_properties_. The other three hatch keys start
            // with area_hatch_fill_, so any lookup by key has to use each spelling exactly as
            // written.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "material_properties_area_hatch_fill_style",
                MaterialPropertiesGroup,
                "Area Hatch/Fill - Style.",
                swUserPreferenceIntegerValue_e.swMaterialPropertyAreaHatchFillStyle,
                SolidWorksPreferenceOptionSets.GetAreaHatchFillStyleOptions(),
                SolidWorksDocumentKinds.All));

            // Text is the only factory method in this catalog section that takes a
            // swUserPreferenceStringValue_e member.
            definitions.Add(SolidWorksPreferenceFactory.Text(
                "area_hatch_fill_pattern",
                MaterialPropertiesGroup,
                "Area Hatch/Fill - Pattern.",
                swUserPreferenceStringValue_e.swMaterialPropertyCrosshatchPattern,
                SolidWorksDocumentKinds.All));

            // Scale goes through Number, while the angle entry just below uses Angle, even though
            // both pass a swUserPreferenceDoubleValue_e member.
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "area_hatch_fill_scale",
                MaterialPropertiesGroup,
                "Area Hatch/Fill - Scale.",
                swUserPreferenceDoubleValue_e.swMaterialPropertyCrosshatchScale,
                SolidWorksDocumentKinds.All));

            // Angle takes the same argument shape as Number: key, group, label, double enum member
            // and document kinds.
            definitions.Add(SolidWorksPreferenceFactory.Angle(
                "area_hatch_fill_angle",
                MaterialPropertiesGroup,
                "Area Hatch/Fill - Angle.",
                swUserPreferenceDoubleValue_e.swMaterialPropertyCrosshatchAngle,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// A one-section page. Both of its entries are wrapped by SinceVersion with the same
        /// number.
        /// </summary>
        private static void AddMatesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddMatesMisalignedMatesDefinitions(definitions);
        }
        private static void AddMatesMisalignedMatesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Length is a third factory method for double preferences, alongside Number and Angle,
            // and it is used here for the maximum deviation. The Length result is wrapped before
            // it is added.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length(
                "misaligned_mates_maximum_deviation",
                MatesGroup,
                "Misaligned mates - Maximum deviation.",
                swUserPreferenceDoubleValue_e.swMatesMaximumDeviationForMisalignedMates,
                SolidWorksDocumentKinds.All),
                2018));

            // Choice with the options from GetMatesDefaultMisalignmentOptions, wrapped like the
            // deviation entry above so the two mates entries share a SinceVersion number.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "misaligned_mates_default_misalignment",
                MatesGroup,
                "Misaligned mates - Default misalignment.",
                swUserPreferenceIntegerValue_e.swMatesDefaultMisalignedType,
                SolidWorksPreferenceOptionSets.GetMatesDefaultMisalignmentOptions(),
                SolidWorksDocumentKinds.All),
                2018));
        }

        /// <summary>
        /// A one-section page that adds two detailing-mode toggles under DocumentPerformanceGroup.
        /// </summary>
        private static void AddDocumentPerformancePageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDocumentPerformanceDetailingModeDefinitions(definitions);
        }
        /// <summary>
        /// Both toggles are wrapped by SinceVersion with the same number and added in this order:
        /// save model data first, then standard views in the View Palette.
        /// </summary>
        private static void AddDocumentPerformanceDetailingModeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "detailing_mode_save_model_data",
                DocumentPerformanceGroup,
                "Detailing mode - Save model data.",
                swUserPreferenceToggle_e.swDetailingModeSaveModelData,
                SolidWorksDocumentKinds.All),
                2022));

            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "detailing_mode_include_standard_views_in_view_palette",
                DocumentPerformanceGroup,
                "Detailing mode - Include standard views in View Palette.",
                swUserPreferenceToggle_e.swDetailingModeIncludeStandardViewsInViewPalette,
                SolidWorksDocumentKinds.All),
                2022));
        }

        /// <summary>
        /// Three one-entry sections under ConfigurationsGroup. Each passes a different number to
        /// SinceVersion, and they run in ascending order of that number.
        /// </summary>
        private static void AddConfigurationsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddConfigurationsAddRebuildSaveMarkToNewConfigurationsDefinitions(definitions);
            AddConfigurationsAddDisplayDataMarkToNewConfigurationsDefinitions(definitions);
            AddConfigurationsDefaultBillOfMaterialsPartNumberForNewConfDefinitions(definitions);
        }
        /// <summary>
        /// A Toggle on swRebuildSaveNewConfig, wrapped before being added. It is the first
        /// configurations entry in the list.
        /// </summary>
        private static void AddConfigurationsAddRebuildSaveMarkToNewConfigurationsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "add_rebuild_save_mark_to_new_configurations",
                ConfigurationsGroup,
                "Add Rebuild/Save mark to new configurations.",
                swUserPreferenceToggle_e.swRebuildSaveNewConfig,
                SolidWorksDocumentKinds.All),
                2014));
        }
        /// <summary>
        /// Runs between the rebuild/save toggle and the BOM part number choice, so its entry takes
        /// the middle configurations position.
        /// </summary>
        private static void AddConfigurationsAddDisplayDataMarkToNewConfigurationsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "add_display_data_mark_to_new_configurations",
                ConfigurationsGroup,
                "Add Display Data Mark to new configurations.",
                swUserPreferenceToggle_e.swDisplayDataMarkNewConfig,
                SolidWorksDocumentKinds.All),
                2020));
        }
        /// <summary>
        /// The only configurations entry built with Choice. Its options come from
        /// GetDefaultBompartNumberSourceOptions.
        /// </summary>
        private static void AddConfigurationsDefaultBillOfMaterialsPartNumberForNewConfDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key spells out bill_of_materials and new_configurations, while the method name
            // shortens them. Only the key string is stored with the definition.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "default_bill_of_materials_part_number_for_new_configurations",
                ConfigurationsGroup,
                "Default Bill Of Materials part number for new configurations.",
                swUserPreferenceIntegerValue_e.swDefaultBOMPartNumberForNewConfig,
                SolidWorksPreferenceOptionSets.GetDefaultBompartNumberSourceOptions(),
                SolidWorksDocumentKinds.All),
                2023));
        }

        /// <summary>
        /// Seventeen sections, each adding exactly one entry under DocumentMiscellaneousGroup, so
        /// their positions follow this call order. Four of them are wrapped by SinceVersion (show
        /// annotation, component DimXpert annotations, global bounding box, PDF bookmarks), and the
        /// other thirteen are added directly from Toggle.
        /// </summary>
        private static void AddDocumentMiscellaneousPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDocumentMiscellaneousShowAnnotationInAnnotationViewsDefinitions(definitions);
            AddDocumentMiscellaneousDetailingDisplayWithBrokenLeadersDefinitions(definitions);
            AddDocumentMiscellaneousDetailingDimensionsAngularToleranceUsePareDefinitions(definitions);
            AddDocumentMiscellaneousDetailingDimLeaderOverrideStandardDefinitions(definitions);
            AddDocumentMiscellaneousDetailingDimOffsetTextDefinitions(definitions);
            AddDocumentMiscellaneousDetailingDimsFollowDimXpertLayoutDefinitions(definitions);
            AddDocumentMiscellaneousDetailingDimsSnapTextToGridDefinitions(definitions);
            AddDocumentMiscellaneousDisplayComponentDimXpertAnnotationsDefinitions(definitions);
            AddDocumentMiscellaneousSnapOnlyIfGridDisplayedDefinitions(definitions);
            AddDocumentMiscellaneousSnapToAngleDefinitions(definitions);
            AddDocumentMiscellaneousSnapToPointsDefinitions(definitions);
            AddDocumentMiscellaneousMaterialPropertySolidFillDefinitions(definitions);
            AddDocumentMiscellaneousDetailingNotesDisplayWithBentLeaderDefinitions(definitions);
            AddDocumentMiscellaneousPlaneDisplayShowEdgesDefinitions(definitions);
            AddDocumentMiscellaneousDisplayCameraFovboxDefinitions(definitions);
            AddDocumentMiscellaneousViewDispGlobalBboxDefinitions(definitions);
            AddDocumentMiscellaneousPdfIncludeBookmarksDefinitions(definitions);
        }
        /// <summary>
        /// Wrapped by SinceVersion, unlike the six detailing toggles added after it.
        /// </summary>
        private static void AddDocumentMiscellaneousShowAnnotationInAnnotationViewsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key is the enum member name without the sw prefix, converted to snake_case, and
            // the label is the same words in title case. Most of the miscellaneous entries follow
            // this pattern.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "show_annotation_in_annotation_views",
                DocumentMiscellaneousGroup,
                "Show Annotation In Annotation Views.",
                swUserPreferenceToggle_e.swShowAnnotationInAnnotationViews,
                SolidWorksDocumentKinds.All),
                2015));
        }
        private static void AddDocumentMiscellaneousDetailingDisplayWithBrokenLeadersDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "detailing_display_with_broken_leaders",
                DocumentMiscellaneousGroup,
                "Detailing Display With Broken Leaders.",
                swUserPreferenceToggle_e.swDetailingDisplayWithBrokenLeaders,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The method name shortens Parentheses, but the key and label spell it out in full. Only
        /// the key and label are passed on.
        /// </summary>
        private static void AddDocumentMiscellaneousDetailingDimensionsAngularToleranceUsePareDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "detailing_dimensions_angular_tolerance_use_parentheses",
                DocumentMiscellaneousGroup,
                "Detailing Dimensions Angular Tolerance Use Parentheses.",
                swUserPreferenceToggle_e.swDetailingDimensionsAngularToleranceUseParentheses,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// A direct Toggle on swDetailingDimLeaderOverrideStandard, with no SinceVersion wrapper.
        /// </summary>
        private static void AddDocumentMiscellaneousDetailingDimLeaderOverrideStandardDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "detailing_dim_leader_override_standard",
                DocumentMiscellaneousGroup,
                "Detailing Dim Leader Override Standard.",
                swUserPreferenceToggle_e.swDetailingDimLeaderOverrideStandard,
                SolidWorksDocumentKinds.All));
        }
        private static void AddDocumentMiscellaneousDetailingDimOffsetTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "detailing_dim_offset_text",
                DocumentMiscellaneousGroup,
                "Detailing Dim Offset Text.",
                swUserPreferenceToggle_e.swDetailingDimOffsetText,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The key splits DimXpert into dim_xpert, and the label shows it as Dim Xpert. Searches by
        /// key need that spelling.
        /// </summary>
        private static void AddDocumentMiscellaneousDetailingDimsFollowDimXpertLayoutDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "detailing_dims_follow_dim_xpert_layout",
                DocumentMiscellaneousGroup,
                "Detailing Dims Follow Dim Xpert Layout.",
                swUserPreferenceToggle_e.swDetailingDimsFollowDimXpertLayout,
                SolidWorksDocumentKinds.All));
        }
        private static void AddDocumentMiscellaneousDetailingDimsSnapTextToGridDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "detailing_dims_snap_text_to_grid",
                DocumentMiscellaneousGroup,
                "Detailing Dims Snap Text To Grid.",
                swUserPreferenceToggle_e.swDetailingDimsSnapTextToGrid,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The first wrapped entry after the run of plain detailing toggles. Its SinceVersion
        /// number matches the global bounding box and PDF bookmark entries.
        /// </summary>
        private static void AddDocumentMiscellaneousDisplayComponentDimXpertAnnotationsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "display_component_dim_xpert_annotations",
                DocumentMiscellaneousGroup,
                "Display Component Dim Xpert Annotations.",
                swUserPreferenceToggle_e.swDisplayComponentDimXpertAnnotations,
                SolidWorksDocumentKinds.All),
                2018));
        }
        /// <summary>
        /// This toggle and the next two form a consecutive run of snap-related entries: grid-only,
        /// angle, then points.
        /// </summary>
        private static void AddDocumentMiscellaneousSnapOnlyIfGridDisplayedDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "snap_only_if_grid_displayed",
                DocumentMiscellaneousGroup,
                "Snap Only If Grid Displayed.",
                swUserPreferenceToggle_e.swSnapOnlyIfGridDisplayed,
                SolidWorksDocumentKinds.All));
        }
        private static void AddDocumentMiscellaneousSnapToAngleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "snap_to_angle",
                DocumentMiscellaneousGroup,
                "Snap To Angle.",
                swUserPreferenceToggle_e.swSnapToAngle,
                SolidWorksDocumentKinds.All));
        }
        private static void AddDocumentMiscellaneousSnapToPointsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "snap_to_points",
                DocumentMiscellaneousGroup,
                "Snap To Points.",
                swUserPreferenceToggle_e.swSnapToPoints,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// Sits under DocumentMiscellaneousGroup even though swMaterialPropertySolidFill shares the
        /// material property prefix with the hatch entries in MaterialPropertiesGroup. The group
        /// argument, not the enum name, decides where it is listed.
        /// </summary>
        private static void AddDocumentMiscellaneousMaterialPropertySolidFillDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "material_property_solid_fill",
                DocumentMiscellaneousGroup,
                "Material Property Solid Fill.",
                swUserPreferenceToggle_e.swMaterialPropertySolidFill,
                SolidWorksDocumentKinds.All));
        }
        private static void AddDocumentMiscellaneousDetailingNotesDisplayWithBentLeaderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "detailing_notes_display_with_bent_leader",
                DocumentMiscellaneousGroup,
                "Detailing Notes Display With Bent Leader.",
                swUserPreferenceToggle_e.swDetailingNotesDisplayWithBentLeader,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// A direct Toggle on swPlaneDisplayShowEdges.
        /// </summary>
        private static void AddDocumentMiscellaneousPlaneDisplayShowEdgesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "plane_display_show_edges",
                DocumentMiscellaneousGroup,
                "Plane Display Show Edges.",
                swUserPreferenceToggle_e.swPlaneDisplayShowEdges,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The key lowercases FOVBox to fovbox as a single word, while the label keeps FOVBox. The
        /// enum member is swDisplayCameraFOVBox.
        /// </summary>
        private static void AddDocumentMiscellaneousDisplayCameraFovboxDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_camera_fovbox",
                DocumentMiscellaneousGroup,
                "Display Camera FOVBox.",
                swUserPreferenceToggle_e.swDisplayCameraFOVBox,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The key and label shorten the words exactly as the enum member swViewDispGlobalBBox
        /// does. The entry is wrapped by SinceVersion.
        /// </summary>
        private static void AddDocumentMiscellaneousViewDispGlobalBboxDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "view_disp_global_bbox",
                DocumentMiscellaneousGroup,
                "View Disp Global BBox.",
                swUserPreferenceToggle_e.swViewDispGlobalBBox,
                SolidWorksDocumentKinds.All),
                2018));
        }
        /// <summary>
        /// The last miscellaneous section, so PDF bookmarks is the final entry of that page in the
        /// list.
        /// </summary>
        private static void AddDocumentMiscellaneousPdfIncludeBookmarksDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle(
                "pdf_include_bookmarks",
                DocumentMiscellaneousGroup,
                "Pdf Include Bookmarks.",
                swUserPreferenceToggle_e.swPdfIncludeBookmarks,
                SolidWorksDocumentKinds.All),
                2018));
        }

        /// <summary>
        /// A one-section page, and the last page that AddModelDefinitions runs, so its entry ends
        /// the model-side block.
        /// </summary>
        private static void AddDocumentWindowPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDocumentWindowFourViewDefinitions(definitions);
        }
        /// <summary>
        /// A single Toggle on swFourViewportProjectionType under DocumentWindowGroup, added
        /// directly without a SinceVersion wrapper.
        /// </summary>
        private static void AddDocumentWindowFourViewDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "four_view",
                DocumentWindowGroup,
                "Four View.",
                swUserPreferenceToggle_e.swFourViewportProjectionType,
                SolidWorksDocumentKinds.All));
        }
        /// <summary>
        /// The second entry point. It runs the sheet metal, sheet metal MBD and weldments pages in
        /// that order, so weldments entries belong to this block rather than to the one
        /// AddModelDefinitions builds. It shares the same list-appending rules: entries go after
        /// any already present, and nothing is deduplicated.
        /// </summary>
        private static void AddSheetMetalDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSheetMetalPageDefinitions(definitions);
            AddSheetMetalMbdPageDefinitions(definitions);
            AddWeldmentsPageDefinitions(definitions);
        }
        /// <summary>
        /// Runs ten section methods. Flat pattern colors is split across two numbered methods and
        /// bend notes across four, and each set runs consecutively, so their entries stay adjacent
        /// in the list.
        /// </summary>
        private static void AddSheetMetalPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSheetMetalFlatPatternColorsDefinitions(definitions);
            AddSheetMetalFlatPatternColorsDefinitions2(definitions);
            AddSheetMetalBendNotesDefinitions(definitions);
            AddSheetMetalBendNotesDefinitions2(definitions);
            AddSheetMetalBendNotesDefinitions3(definitions);
            AddSheetMetalBendNotesDefinitions4(definitions);
            AddSheetMetalShowFixedFaceDefinitions(definitions);
            AddSheetMetalShowGrainDirectionDefinitions(definitions);
            AddSheetMetalFlatPatternOptionsDefinitions(definitions);
            AddSheetMetalNewSheetMetalBodiesDefinitions(definitions);
        }
    }
}
