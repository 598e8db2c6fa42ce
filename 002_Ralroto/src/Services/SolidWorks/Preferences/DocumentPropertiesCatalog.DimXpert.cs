/*
 * Builds the DimXpert part of a catalog of SolidWorks document preference definitions. Each
 * definition pairs a hand-written string key, a group, a display label and a swconst preference
 * id, and the factory method used (Toggle, Integer, Choice, Length, Angle or Number) sets the kind
 * of value it holds. Every method only appends to the caller's list, so the final order is the
 * order in which the methods and their Add calls run. The page methods call smaller section
 * methods in a fixed sequence, and Choice entries take their option lists from
 * SolidWorksPreferenceOptionSets. Every definition here uses SolidWorksDocumentKinds.All, and
 * exactly three are wrapped by SinceVersion.
 */
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends one definition for the DimXpert method selection, described as an integer
        /// preference with a fixed option list from GetPartDimXpertToleranceMethodOptions. The
        /// Choice result is then handed to SinceVersion together with 2026, and the list receives
        /// that wrapped result rather than the bare Choice.
        /// </summary>
        private static void AddDimxpertMethodsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The inner Choice call is evaluated first and becomes SinceVersion's first argument;
            // 2026 is SinceVersion's second argument, not part of the Choice call.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "methods_block_tolerance_or_general_tolerance_or_general_block_tolerance",
                DimxpertGroup,
                "Methods - Block Tolerance or General Tolerance or General Block Tolerance.",
                swUserPreferenceIntegerValue_e.swPartDimXpertToleranceMethod,
                SolidWorksPreferenceOptionSets.GetPartDimXpertToleranceMethodOptions(),
                SolidWorksDocumentKinds.All),
                2026));
        }

        /// <summary>
        /// Appends six definitions in three tiers, each a Decimals entry followed by a Value entry.
        /// Decimals entries use Integer with swUserPreferenceIntegerValue_e ids, and Value entries
        /// use Length with swUserPreferenceDoubleValue_e ids, so the two halves of a tier belong to
        /// different enum families. Called on an empty list, the indices come out as 0 Tol1
        /// decimals, 1 Tol1 value, 2 Tol2 decimals, 3 Tol2 value, 4 Tol3 decimals, 5 Tol3 value.
        /// </summary>
        private static void AddDimxpertBlockToleranceDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "block_tolerance_length_unit_dimensions_tolerance_1_decimals",
                DimxpertGroup,
                "Block Tolerance - Length unit dimensions - Tolerance 1 - Decimals.",
                swUserPreferenceIntegerValue_e.swPartDimXpertLengthUnitTol1Decimals,
                SolidWorksDocumentKinds.All));

            // The Value half of tier 1 is a Length built on the double-valued id, while its
            // Decimals sibling just above is an integer.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "block_tolerance_length_unit_dimensions_tolerance_1_value",
                DimxpertGroup,
                "Block Tolerance - Length unit dimensions - Tolerance 1 - Value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertLengthUnitTol1Value,
                SolidWorksDocumentKinds.All));

            // Tier 2 repeats the tier 1 pattern, and the key, label and enum member all name tier
            // 2. Changing one of them without the others would pair a tier 2 label with another
            // tier's setting.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "block_tolerance_length_unit_dimensions_tolerance_2_decimals",
                DimxpertGroup,
                "Block Tolerance - Length unit dimensions - Tolerance 2 - Decimals.",
                swUserPreferenceIntegerValue_e.swPartDimXpertLengthUnitTol2Decimals,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "block_tolerance_length_unit_dimensions_tolerance_2_value",
                DimxpertGroup,
                "Block Tolerance - Length unit dimensions - Tolerance 2 - Value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertLengthUnitTol2Value,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "block_tolerance_length_unit_dimensions_tolerance_3_decimals",
                DimxpertGroup,
                "Block Tolerance - Length unit dimensions - Tolerance 3 - Decimals.",
                swUserPreferenceIntegerValue_e.swPartDimXpertLengthUnitTol3Decimals,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "block_tolerance_length_unit_dimensions_tolerance_3_value",
                DimxpertGroup,
                "Block Tolerance - Length unit dimensions - Tolerance 3 - Value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertLengthUnitTol3Value,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one Angle definition backed by a double-valued id. This group's other double
        /// values, the block tolerance values, use Length instead.
        /// </summary>
        private static void AddDimxpertAngularUnitDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Angle(
                "angular_unit_dimensions_tolerance",
                DimxpertGroup,
                "Angular unit dimensions - Tolerance.",
                swUserPreferenceDoubleValue_e.swPartDimXpertAngularUnitTolValue,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one Choice for the general tolerance class, with its options from
        /// GetDimXpertGeneralTolClassOptions.
        /// </summary>
        private static void AddDimxpertGeneralToleranceDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "general_tolerance_tolerance_class",
                DimxpertGroup,
                "General tolerance - Tolerance class.",
                swUserPreferenceIntegerValue_e.swPartDimXpertGeneralToleranceClass,
                SolidWorksPreferenceOptionSets.GetDimXpertGeneralTolClassOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Runs the three chain-dimension section methods in order. They append 2, 5 and 3
        /// definitions, ten entries in all under DimxpertChainDimensionsGroup, placed after
        /// whatever the list already holds. The hole/slot/notch work is split across two methods
        /// that run back to back, so their entries stay contiguous.
        /// </summary>
        private static void AddDimxpertChainDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimxpertChainDimensionsDimensionMethodDefinitions(definitions);
            AddDimxpertChainDimensionsHoleSlotNotchPatternToleranceDefinitions(definitions);
            AddDimxpertChainDimensionsHoleSlotNotchPatternToleranceDefinitions2(definitions);
        }

        /// <summary>
        /// Appends two Toggle definitions, hole first and then pocket, each tied to a
        /// swUserPreferenceToggle_e member. The labels name a Chain or Baseline choice, but the
        /// code models each one as an on/off toggle.
        /// </summary>
        private static void AddDimxpertChainDimensionsDimensionMethodDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Toggle takes no option set, so only two states are described for this setting.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "dimension_method_hole_dimension_chain_or_baseline",
                DimxpertChainDimensionsGroup,
                "Dimension method - Hole dimension - Chain or Baseline.",
                swUserPreferenceToggle_e.swPartDimXpertChainHoleDimensionChain,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "dimension_method_pocket_dimension_chain_or_baseline",
                DimxpertChainDimensionsGroup,
                "Dimension method - Pocket dimension - Chain or Baseline.",
                swUserPreferenceToggle_e.swPartDimXpertChainPocketDimensionChain,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the four pattern-location entries (tolerance type, upper value, lower value,
        /// block precision) and then the tolerance type for distance between features. The rest of
        /// that distance group is added by
        /// AddDimxpertChainDimensionsHoleSlotNotchPatternToleranceDefinitions2. The tolerance type
        /// options come from GetDimXpertTolTypeOptions, which the chamfer and location sections
        /// also use.
        /// </summary>
        private static void AddDimxpertChainDimensionsHoleSlotNotchPatternToleranceDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_slot_notch_pattern_tolerance_pattern_location_tolerance_type",
                DimxpertChainDimensionsGroup,
                "Hole/slot/notch pattern tolerance - Pattern location - Tolerance type.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChainPatternLocTolType,
                SolidWorksPreferenceOptionSets.GetDimXpertTolTypeOptions(),
                SolidWorksDocumentKinds.All));

            // The upper value is a Length on a double-valued id. Its label covers both the
            // bilateral and symmetric cases, so a single entry serves both.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "hole_slot_notch_pattern_tolerance_pattern_location_bilateral_or_symmetric_tolerance_upper",
                DimxpertChainDimensionsGroup,
                "Hole/slot/notch pattern tolerance - Pattern location - Bilateral or Symmetric tolerance upper value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChainPatternLocTolUpperValue,
                SolidWorksDocumentKinds.All));

            // The lower value is labelled bilateral only, so no separate symmetric lower entry is
            // defined.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "hole_slot_notch_pattern_tolerance_pattern_location_bilateral_tolerance_lower_value",
                DimxpertChainDimensionsGroup,
                "Hole/slot/notch pattern tolerance - Pattern location - Bilateral tolerance lower value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChainPatternLocTolLowerValue,
                SolidWorksDocumentKinds.All));

            // The key and label say block tolerance value, but this is a Choice over
            // GetDimXpertBlockPrecisionOptions on an integer precision id, not a Length.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_slot_notch_pattern_tolerance_pattern_location_block_tolerance_value",
                DimxpertChainDimensionsGroup,
                "Hole/slot/notch pattern tolerance - Pattern location - Block tolerance value.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChainPatternLocBlockPrecision,
                SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_slot_notch_pattern_tolerance_distance_between_features_tolerance_type",
                DimxpertChainDimensionsGroup,
                "Hole/slot/notch pattern tolerance - Distance between features -Tolerance type.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChainInnerTolType,
                SolidWorksPreferenceOptionSets.GetDimXpertTolTypeOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Finishes the distance-between-features group begun at the end of the previous method:
        /// upper and lower values as Length, then block precision as a Choice. The keys are literal
        /// strings rather than built from the labels; the upper-value key, for example, ends at
        /// bilateral_or_symmetric, so editing a label leaves its key unchanged. All keys added in
        /// these methods are distinct from one another.
        /// </summary>
        private static void AddDimxpertChainDimensionsHoleSlotNotchPatternToleranceDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "hole_slot_notch_pattern_tolerance_distance_between_features_bilateral_or_symmetric",
                DimxpertChainDimensionsGroup,
                "Hole/slot notch pattern tolerance - Distance between features - Bilateral or Symmetric tolerance upper value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChainInnerTolUpperValue,
                SolidWorksDocumentKinds.All));

            // Like the pattern-location lower value, this is a bilateral-only lower bound on a
            // double-valued id.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "hole_slot_notch_pattern_tolerance_distance_between_features_bilateral_tolerance_lower",
                DimxpertChainDimensionsGroup,
                "Hole/slot notch pattern tolerance - Distance between features - Bilateral tolerance lower value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChainInnerTolLowerValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_slot_notch_pattern_tolerance_distance_between_features_block_tolerance_value",
                DimxpertChainDimensionsGroup,
                "Hole/slot notch pattern tolerance - Distance between features - Block tolerance value.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChainDistanceBwtnFeatBlockPrecision,
                SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the chamfer entries in order: 2 width settings, then 5 and 3 tolerance settings,
        /// ten in all under DimxpertChamfersGroup.
        /// </summary>
        private static void AddDimxpertChamfersPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimxpertChamfersWidthSettingsDefinitions(definitions);
            AddDimxpertChamfersToleranceSettingsDefinitions(definitions);
            AddDimxpertChamfersToleranceSettingsDefinitions2(definitions);
        }

        /// <summary>
        /// The width ratio uses Number and the maximum width uses Length, though both use
        /// double-valued ids. The choice of factory method, not the enum family, is what separates
        /// a plain number from a length here.
        /// </summary>
        private static void AddDimxpertChamfersWidthSettingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "width_settings_chamfer_width_ratio",
                DimxpertChamfersGroup,
                "Width settings - Chamfer width ratio.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChamferWidthRatio,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "width_settings_chamfer_maximum_width",
                DimxpertChamfersGroup,
                "Width settings - Chamfer maximum width.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChamferMaxWidth,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the distance set (tolerance type, upper, lower, block precision) and then only
        /// the angle tolerance type. The angle values and angle block precision come from
        /// AddDimxpertChamfersToleranceSettingsDefinitions2, so this method alone leaves those
        /// three out.
        /// </summary>
        private static void AddDimxpertChamfersToleranceSettingsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "tolerance_settings_distance_tolerance_type",
                DimxpertChamfersGroup,
                "Tolerance settings - Distance - Tolerance type.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChamferDistanceTolType,
                SolidWorksPreferenceOptionSets.GetDimXpertTolTypeOptions(),
                SolidWorksDocumentKinds.All));

            // The distance upper value uses Length. The matching angle values later use Angle even
            // though both use double-valued ids.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "tolerance_settings_distance_bilateral_or_symmetric_tolerance_upper_value",
                DimxpertChamfersGroup,
                "Tolerance settings - Distance - Bilateral or Symmetric tolerance upper value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChamferDistanceTolUpperValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "tolerance_settings_distance_bilateral_tolerance_lower_value",
                DimxpertChamfersGroup,
                "Tolerance settings - Distance - Bilateral tolerance lower value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChamferDistanceTolLowerValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "tolerance_settings_distance_block_tolerance_value",
                DimxpertChamfersGroup,
                "Tolerance settings - Distance - Block tolerance value.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChamferDistanceBlockPrecision,
                SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "tolerance_settings_angle_tolerance_type",
                DimxpertChamfersGroup,
                "Tolerance settings - Angle - Tolerance type.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChamferAngleTolType,
                SolidWorksPreferenceOptionSets.GetDimXpertTolTypeOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The angle upper and lower values use Angle instead of Length, the only change in kind
        /// from the distance entries. Block precision again uses GetDimXpertBlockPrecisionOptions,
        /// so distance and angle offer the same precision options.
        /// </summary>
        private static void AddDimxpertChamfersToleranceSettingsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Upper angle bound, shared by the bilateral and symmetric cases as the label states.
            definitions.Add(SolidWorksPreferenceFactory.Angle(
                "tolerance_settings_angle_bilateral_or_symmetric_tolerance_upper_value",
                DimxpertChamfersGroup,
                "Tolerance settings - Angle - Bilateral or Symmetric tolerance upper value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChamferAngleTolUpperValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Angle(
                "tolerance_settings_angle_bilateral_tolerance_lower_value",
                DimxpertChamfersGroup,
                "Tolerance settings - Angle - Bilateral tolerance lower value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertChamferAngleTolLowerValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "tolerance_settings_angle_block_tolerance_value",
                DimxpertChamfersGroup,
                "Tolerance settings - Angle - Block tolerance value.",
                swUserPreferenceIntegerValue_e.swPartDimXpertChamferAngleBlockPrecision,
                SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends two entries under DimxpertDisplayGroup: the instance-count toggle first, then
        /// the hole callout dimension type choice.
        /// </summary>
        private static void AddDimxpertDisplayPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimxpertDisplayRedundantDimensionsAndTolerancesDefinitions(definitions);
            AddDimxpertDisplayHoleCalloutsDefinitions(definitions);
        }

        private static void AddDimxpertDisplayRedundantDimensionsAndTolerancesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "redundant_dimensions_and_tolerances_show_instance_count",
                DimxpertDisplayGroup,
                "Redundant dimensions and tolerances - Show instance count.",
                swUserPreferenceToggle_e.swPartDimXpertDisplayShowInstanceCount,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one Choice whose options come from GetDimXpertDisplayHoleDimensionTypeOptions,
        /// an option set used only by this entry here.
        /// </summary>
        private static void AddDimxpertDisplayHoleCalloutsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "hole_callouts_dimension_type",
                DimxpertDisplayGroup,
                "Hole callouts - Dimension type.",
                swUserPreferenceIntegerValue_e.swPartDimXpertDisplayHoleDimensionType,
                SolidWorksPreferenceOptionSets.GetDimXpertDisplayHoleDimensionTypeOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Runs nine section methods in a fixed order, which together append 17 entries (1, 1, 2,
        /// 1, 1, 3, 4, 3, 1) under DimxpertGeometricTolerancesGroup. Reordering these calls changes
        /// where the entries sit in the list but not their keys or ids.
        /// </summary>
        private static void AddDimxpertGeometricTolerancesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimxpertGeometricTolerancesApplyMmcToDatumFeaturesOfSizeDefinitions(definitions);
            AddDimxpertGeometricTolerancesUseAsPrimaryDatumsFormGtolDefinitions(definitions);
            AddDimxpertGeometricTolerancesUseAsSecondaryDatumsOrientationOrLocationGDefinitions(definitions);
            // This call and the next are separate methods with near-identical names. The first
            // adds the tertiary features-of-size value, whose key contains orientation_of; the
            // second adds the tertiary plane-features value, whose key contains orientation_or.
            // Each adds exactly one entry, so dropping either removes a distinct setting.
            AddDimxpertGeometricTolerancesUseAsTertiaryDatumsOrientationOfLocationGtDefinitions(definitions);
            AddDimxpertGeometricTolerancesUseAsTertiaryDatumsOrientationOrLocationGtDefinitions(definitions);
            AddDimxpertGeometricTolerancesBasicDimensionsDefinitions(definitions);
            AddDimxpertGeometricTolerancesPositionDefinitions(definitions);
            AddDimxpertGeometricTolerancesSurfaceProfileDefinitions(definitions);
            AddDimxpertGeometricTolerancesRunoutDefinitions(definitions);
        }

        private static void AddDimxpertGeometricTolerancesApplyMmcToDatumFeaturesOfSizeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // A single toggle keyed apply_mmc_to_datum_features_of_size; the MMC toggle for
            // position tolerance is a separate entry further down.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "apply_mmc_to_datum_features_of_size",
                DimxpertGeometricTolerancesGroup,
                "Apply MMC to datum features of size.",
                swUserPreferenceToggle_e.swPartDimXpertGeometricApplyMMC,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one Length entry for the primary datum form tolerance value, backed by a
        /// double-valued id.
        /// </summary>
        private static void AddDimxpertGeometricTolerancesUseAsPrimaryDatumsFormGtolDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "use_as_primary_datums_form_gtol",
                DimxpertGeometricTolerancesGroup,
                "Use as primary datums: form gtol.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricPrimaryTolValue,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the secondary datum values for features of size and then for plane features,
        /// both as Length entries on separate ids.
        /// </summary>
        private static void AddDimxpertGeometricTolerancesUseAsSecondaryDatumsOrientationOrLocationGDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "use_as_secondary_datums_orientation_or_location_gtol_feature_of_size",
                DimxpertGeometricTolerancesGroup,
                "Use as secondary datums: orientation or location gtol - Feature of size.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricSecondFeatureSizeTolValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "use_as_secondary_datums_orientation_or_location_gtol_plane_features",
                DimxpertGeometricTolerancesGroup,
                "Use as secondary datums: orientation or location gtol - Plane features.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricSecondPlaneFeatureTolValue,
                SolidWorksDocumentKinds.All));
        }

        private static void AddDimxpertGeometricTolerancesUseAsTertiaryDatumsOrientationOfLocationGtDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The id here uses GeometricThirdFeatureSizeTolValue, the tertiary counterpart of the
            // secondary feature-of-size id.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "use_as_tertiary_datums_orientation_of_location_gtol_features_of_size",
                DimxpertGeometricTolerancesGroup,
                "Use as tertiary datums: orientation of location gtol - Features of size.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricThirdFeatureSizeTolValue,
                SolidWorksDocumentKinds.All));
        }

        private static void AddDimxpertGeometricTolerancesUseAsTertiaryDatumsOrientationOrLocationGtDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The id here uses GeometricThirdPlaneFeatureTolValue; together with the previous
            // method this completes the tertiary pair.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "use_as_tertiary_datums_orientation_or_location_gtol_plane_features",
                DimxpertGeometricTolerancesGroup,
                "Use as tertiary datums: orientation or location gtol - Plane features.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricThirdPlaneFeatureTolValue,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one unversioned toggle and then two entries wrapped by SinceVersion with 2017: a
        /// Choice over GetBasicDimTypeOptions and an Integer for the polar minimum hole count.
        /// Unlike every other id in these methods, these two use swBasicDimType and
        /// swPolarMinHoles, which lack the swPartDimXpert prefix.
        /// </summary>
        private static void AddDimxpertGeometricTolerancesBasicDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "basic_dimensions_create_basic_dimensions",
                DimxpertGeometricTolerancesGroup,
                "Basic dimensions - Create basic dimensions.",
                swUserPreferenceToggle_e.swPartDimXpertGeometricCreateBasicDimension,
                SolidWorksDocumentKinds.All));

            // As with the method selection entry, Choice is built first and then passed with 2017
            // to SinceVersion; the 2017 argument belongs to SinceVersion, not to Choice.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice(
                "basic_dimensions_create_basic_dimensions_chain_or_baseline_or_polar",
                DimxpertGeometricTolerancesGroup,
                "Basic dimensions - Create basic dimensions - Chain or Baseline or Polar.",
                swUserPreferenceIntegerValue_e.swBasicDimType,
                SolidWorksPreferenceOptionSets.GetBasicDimTypeOptions(),
                SolidWorksDocumentKinds.All),
                2017));

            // A plain Integer with no option set, so the hole count is not limited to a fixed list
            // here, and it gets the same 2017 wrapping as the Choice above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer(
                "basic_dimensions_create_basic_dimensions_polar_minimum_holes",
                DimxpertGeometricTolerancesGroup,
                "Basic dimensions - Create basic dimensions - Polar - Minimum # holes.",
                swUserPreferenceIntegerValue_e.swPolarMinHoles,
                SolidWorksDocumentKinds.All),
                2017));
        }

        /// <summary>
        /// Appends two toggles (at MMC, then composite) followed by two Length values (tolerance,
        /// then composite tolerance). Because the toggles come first, the composite tolerance value
        /// sits two entries after the composite toggle.
        /// </summary>
        private static void AddDimxpertGeometricTolerancesPositionDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "position_at_mmc",
                DimxpertGeometricTolerancesGroup,
                "Position - At MMC.",
                swUserPreferenceToggle_e.swPartDimXpertGeometricPositionAtMMC,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "position_composite",
                DimxpertGeometricTolerancesGroup,
                "Position - Composite.",
                swUserPreferenceToggle_e.swPartDimXpertGeometricPositionComposite,
                SolidWorksDocumentKinds.All));

            // The plain position tolerance value, kept separate from the composite tolerance value
            // added next.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "position_tolerance",
                DimxpertGeometricTolerancesGroup,
                "Position - Tolerance.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricPositionTolValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "position_composite_tolerance",
                DimxpertGeometricTolerancesGroup,
                "Position - Composite - Tolerance.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricPositionCompositeTolValue,
                SolidWorksDocumentKinds.All));
        }

        private static void AddDimxpertGeometricTolerancesSurfaceProfileDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Follows the same toggle-then-values layout as position but has no MMC toggle:
            // composite toggle, tolerance, composite tolerance, three entries in all.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "surface_profile_composite",
                DimxpertGeometricTolerancesGroup,
                "Surface profile - Composite.",
                swUserPreferenceToggle_e.swPartDimXpertGeometricSurfaceProfileComposite,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "surface_profile_tolerance",
                DimxpertGeometricTolerancesGroup,
                "Surface profile - Tolerance.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricSurfaceProfileTolValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "surface_profile_composite_tolerance",
                DimxpertGeometricTolerancesGroup,
                "Surface profile - Composite - Tolerance.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricSurfaceProfileCompositeTolValue,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends one Length entry whose key is the single word runout, with no section prefix.
        /// </summary>
        private static void AddDimxpertGeometricTolerancesRunoutDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "runout",
                DimxpertGeometricTolerancesGroup,
                "Runout.",
                swUserPreferenceDoubleValue_e.swPartDimXpertGeometricRunoutTolValue,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the location distance entries first, then the angle section, then the inclined
        /// plane dimension scheme section, each starting right after the previous one's last entry.
        /// </summary>
        private static void AddDimxpertLocationDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimxpertLocationDimensionsDistanceDefinitions(definitions);
            AddDimxpertLocationDimensionsAngleDefinitions(definitions);
            AddDimxpertLocationDimensionsInclinedPlaneDimensionSchemeDefinitions(definitions);
        }

        /// <summary>
        /// Appends the same four-entry pattern as chamfer distance: tolerance type choice, upper
        /// and lower Length values, then block precision choice. Here they go under
        /// DimxpertLocationDimensionsGroup with swPartDimXpertLocationDistance ids.
        /// </summary>
        private static void AddDimxpertLocationDimensionsDistanceDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "distance_tolerance_type",
                DimxpertLocationDimensionsGroup,
                "Distance - Tolerance type.",
                swUserPreferenceIntegerValue_e.swPartDimXpertLocationDistanceTolType,
                SolidWorksPreferenceOptionSets.GetDimXpertTolTypeOptions(),
                SolidWorksDocumentKinds.All));

            // The upper bound covers both bilateral and symmetric tolerance, while the following
            // lower bound is labelled bilateral only.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "distance_bilateral_or_symmetric_tolerance_upper_value",
                DimxpertLocationDimensionsGroup,
                "Distance - Bilateral or Symmetric tolerance upper value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertLocationDistanceTolUpperValue,
                SolidWorksDocumentKinds.All));

            definitions.Add(SolidWorksPreferenceFactory.Length(
                "distance_bilateral_tolerance_lower_value",
                DimxpertLocationDimensionsGroup,
                "Distance - Bilateral tolerance lower value.",
                swUserPreferenceDoubleValue_e.swPartDimXpertLocationDistanceTolLowerValue,
                SolidWorksDocumentKinds.All));

            // The block value is again a precision Choice on an integer id, like the chain and
            // chamfer block entries, so all these block settings share
            // GetDimXpertBlockPrecisionOptions.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "distance_block_tolerance_value",
                DimxpertLocationDimensionsGroup,
                "Distance - Block tolerance value.",
                swUserPreferenceIntegerValue_e.swPartDimXpertLocationDistanceBlockPrecision,
                SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                SolidWorksDocumentKinds.All));
        }
    }
}
