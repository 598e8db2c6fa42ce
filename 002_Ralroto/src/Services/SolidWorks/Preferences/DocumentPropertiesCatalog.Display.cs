/*
 * Builds part of a catalog of SolidWorks document preferences by appending
 * SolidWorksPreferenceDefinition entries to a list the caller supplies. Page-level methods such as
 * AddDisplayDefinitions, AddDimxpertSizeDimensionsPageDefinitions and
 * AddDimxpertStandardPageDefinitions call section methods in a fixed order. Each section method
 * calls SolidWorksPreferenceFactory once per setting, passing a snake_case key, a group constant,
 * a display label, a SolidWorks user-preference enum value, an option set for choices, and the
 * document kinds. The passed list is the only shared state, and entries land in call order, so
 * reordering calls reorders the catalog. Some entries are wrapped by SinceVersion with a year
 * before they are added.
 */
using System.Collections.Generic;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Adds the four Angle entries of the DimXpert location-dimensions group, in this order:
        /// tolerance type, upper value, lower value, then block precision. Two factory kinds are
        /// mixed here. Choice takes a swUserPreferenceIntegerValue_e id plus an option set, and
        /// Angle takes a swUserPreferenceDoubleValue_e id. The factory call has to match the enum
        /// family of the id. For example, passing a double id to Choice would not compile against
        /// these overloads. A null list throws NullReferenceException on the first Add, before any
        /// entry is built into it.
        /// </summary>
        private static void AddDimxpertLocationDimensionsAngleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The tolerance type is an integer preference offered through the options from
            // GetDimXpertTolTypeOptions. Every entry in this file passes
            // SolidWorksDocumentKinds.All, so none is limited to one document kind here.
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "angle_tolerance_type",
                    DimxpertLocationDimensionsGroup,
                    "Angle - Tolerance type.",
                    swUserPreferenceIntegerValue_e.swPartDimXpertLocationAngleTolType,
                    SolidWorksPreferenceOptionSets.GetDimXpertTolTypeOptions(),
                    SolidWorksDocumentKinds.All));
            // The upper value uses the double-valued id swPartDimXpertLocationAngleTolUpperValue.
            // Its label covers both the bilateral and the symmetric case, while the lower value
            // added next names only bilateral.
            definitions.Add(
                SolidWorksPreferenceFactory.Angle(
                    "angle_bilateral_or_symmetric_tolerance_upper_value",
                    DimxpertLocationDimensionsGroup,
                    "Angle - Bilateral or Symmetric tolerance upper value.",
                    swUserPreferenceDoubleValue_e.swPartDimXpertLocationAngleTolUpperValue,
                    SolidWorksDocumentKinds.All));
            // The lower value is a separate double preference with its own key and id. The upper
            // and lower values are stored independently, and nothing in this method relates one to
            // the other.
            definitions.Add(
                SolidWorksPreferenceFactory.Angle(
                    "angle_bilateral_tolerance_lower_value",
                    DimxpertLocationDimensionsGroup,
                    "Angle - Bilateral tolerance lower value.",
                    swUserPreferenceDoubleValue_e.swPartDimXpertLocationAngleTolLowerValue,
                    SolidWorksDocumentKinds.All));
            // The block tolerance is an integer id ending in BlockPrecision, shown through the
            // shared GetDimXpertBlockPrecisionOptions set. The four size-dimension sections below
            // use the same getter, so all five block-precision choices offer whatever that getter
            // returns.
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "angle_block_tolerance_value",
                    DimxpertLocationDimensionsGroup,
                    "Angle - Block tolerance value.",
                    swUserPreferenceIntegerValue_e.swPartDimXpertLocationAngleBlockPrecision,
                    SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one toggle, keyed for the inclined-plane dimension scheme, to the same
        /// location-dimensions group as the Angle entries. A Toggle takes a
        /// swUserPreferenceToggle_e id and no option set, so the label's two alternatives map onto
        /// that toggle's two states.
        /// </summary>
        private static void AddDimxpertLocationDimensionsInclinedPlaneDimensionSchemeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "inclined_plane_dimension_scheme_linear_or_linear_and_angle",
                    DimxpertLocationDimensionsGroup,
                    "Inclined Plane Dimension Scheme - Linear or Linear and angle.",
                    swUserPreferenceToggle_e.swPartDimXpertLocationInclinedPlane,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Builds the size-dimensions page from four one-entry sections. The call order fixes the
        /// list order: countersink angle, length, width, then depth. Each section adds exactly one
        /// block-precision Choice to DimxpertSizeDimensionsGroup, so the page contributes four
        /// entries.
        /// </summary>
        private static void AddDimxpertSizeDimensionsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Countersink angle comes first.
            AddDimxpertSizeDimensionsCountersinkAngleDefinitions(definitions);
            AddDimxpertSizeDimensionsLengthDefinitions(definitions);
            AddDimxpertSizeDimensionsWidthDefinitions(definitions);
            AddDimxpertSizeDimensionsDepthDefinitions(definitions);
        }

        /// <summary>
        /// Adds the countersink-angle block precision as an integer Choice. It follows the same
        /// key, group and option-set pattern as the location Angle block tolerance, but its id
        /// carries Size rather than Location.
        /// </summary>
        private static void AddDimxpertSizeDimensionsCountersinkAngleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "countersink_angle_block_tolerance_value",
                    DimxpertSizeDimensionsGroup,
                    "Countersink angle - Block tolerance value.",
                    swUserPreferenceIntegerValue_e.swPartDimXpertSizeCountersinkAngleBlockPrecision,
                    SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key and label both name slot/notch length. The id is
        /// swPartDimXpertSizeLengthSlotBlockPrecision, and its options again come from
        /// GetDimXpertBlockPrecisionOptions.
        /// </summary>
        private static void AddDimxpertSizeDimensionsLengthDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "length_slot_notch_block_tolerance_value",
                    DimxpertSizeDimensionsGroup,
                    "Length - slot/notch - Block tolerance value.",
                    swUserPreferenceIntegerValue_e.swPartDimXpertSizeLengthSlotBlockPrecision,
                    SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The width entry's label lists slot, notch and width, and its key repeats "width" to
        /// match the label. The id is the integer swPartDimXpertSizeWidthSlotBlockPrecision.
        /// </summary>
        private static void AddDimxpertSizeDimensionsWidthDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "width_slot_notch_width_block_tolerance_value",
                    DimxpertSizeDimensionsGroup,
                    "Width - slot/notch/width - Block tolerance value.",
                    swUserPreferenceIntegerValue_e.swPartDimXpertSizeWidthSlotBlockPrecision,
                    SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The depth entry is the last of the size page's four block-precision choices, and it uses
        /// the same option set as the other three.
        /// </summary>
        private static void AddDimxpertSizeDimensionsDepthDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "depth_block_tolerance_value",
                    DimxpertSizeDimensionsGroup,
                    "Depth - Block tolerance value.",
                    swUserPreferenceIntegerValue_e.swPartDimXpertSizeDepthBlockPrecision,
                    SolidWorksPreferenceOptionSets.GetDimXpertBlockPrecisionOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Builds the DimXpert standard page from four one-entry sections in this order: chamfer
        /// scheme, slot scheme, fillet options, chamfer options. Each entry is an integer Choice in
        /// DimxpertStandardGroup. Unlike the location and size sections, whose ids start with
        /// swPart, these ids start with swDetailing.
        /// </summary>
        private static void AddDimxpertStandardPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDimxpertStandardChamferDimensionSchemeDefinitions(definitions);
            AddDimxpertStandardSlotDimensionSchemeDefinitions(definitions);
            AddDimxpertStandardFilletOptionsDefinitions(definitions);
            AddDimxpertStandardChamferOptionsDefinitions(definitions);
        }

        /// <summary>
        /// The chamfer dimension scheme draws its options from
        /// GetDetailingDimXpertChamferStyleOptions, not from the block-precision set. So the
        /// integer it maps is one of the chamfer style options.
        /// </summary>
        private static void AddDimxpertStandardChamferDimensionSchemeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_dimension_scheme",
                    DimxpertStandardGroup,
                    "Chamfer dimension scheme.",
                    swUserPreferenceIntegerValue_e.swDetailingDimXpertChamferScheme,
                    SolidWorksPreferenceOptionSets.GetDetailingDimXpertChamferStyleOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The slot dimension scheme uses its own slot-style option set from
        /// SolidWorksPreferenceOptionSets, with the integer id swDetailingDimXpertSlotScheme.
        /// </summary>
        private static void AddDimxpertStandardSlotDimensionSchemeDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "slot_dimension_scheme",
                    DimxpertStandardGroup,
                    "Slot dimension scheme.",
                    swUserPreferenceIntegerValue_e.swDetailingDimXpertSlotScheme,
                    SolidWorksPreferenceOptionSets.GetDetailingDimXpertSlotStyleOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The fillet options pair swDetailingDimXpertFilletOptions with the fillet instance-style
        /// option set.
        /// </summary>
        private static void AddDimxpertStandardFilletOptionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "fillet_options",
                    DimxpertStandardGroup,
                    "Fillet options.",
                    swUserPreferenceIntegerValue_e.swDetailingDimXpertFilletOptions,
                    SolidWorksPreferenceOptionSets.GetDetailingDimXpertFilletInstanceStyleOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The chamfer options are a second chamfer entry, separate from the chamfer dimension
        /// scheme above. They use the instance-style set rather than the style set, and their key
        /// and id differ, so the two chamfer entries do not collide.
        /// </summary>
        private static void AddDimxpertStandardChamferOptionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Choice(
                    "chamfer_options",
                    DimxpertStandardGroup,
                    "Chamfer options.",
                    swUserPreferenceIntegerValue_e.swDetailingDimXpertChamferOptions,
                    SolidWorksPreferenceOptionSets.GetDetailingDimXpertChamferInstanceStyleOptions(),
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Entry point for the Display section. It fills five pages in a fixed order: document
        /// colors, plane display, drawing sheets, grid, then image quality. Because every page
        /// appends to the same list, the entries for all five pages follow one another in that
        /// order.
        /// </summary>
        private static void AddDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Document colors first, so its entries lead the Display section.
            AddDocumentColorsPageDefinitions(definitions);
            AddPlaneDisplayPageDefinitions(definitions);
            AddDrawingSheetsPageDefinitions(definitions);
            AddGridPageDefinitions(definitions);
            AddImageQualityPageDefinitions(definitions);
        }

        /// <summary>
        /// Fills the document-colors page from ten section calls. The first six split the
        /// Model/Feature colors entries into batches. Each of the first five adds six integer
        /// colors, and the sixth adds four colors and then two toggles. The last four calls add one
        /// entry each, and three of those are wrapped by SinceVersion. The page therefore
        /// contributes 42 entries.
        /// </summary>
        private static void AddDocumentColorsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDocumentColorsModelFeatureColorsDefinitions(definitions);
            AddDocumentColorsModelFeatureColorsDefinitions2(definitions);
            AddDocumentColorsModelFeatureColorsDefinitions3(definitions);
            AddDocumentColorsModelFeatureColorsDefinitions4(definitions);
            AddDocumentColorsModelFeatureColorsDefinitions5(definitions);
            AddDocumentColorsModelFeatureColorsDefinitions6(definitions);
            // The four single-entry sections after the color batches append their settings after
            // every Model/Feature colors entry.
            AddDocumentColorsStoreAppearanceDecalAndSceneDataInModelFilDefinitions(definitions);
            AddDocumentColorsStoreImagesForOleObjectDataInModelFileNoteDefinitions(definitions);
            AddDocumentColorsAutomaticallyScaleAppearanceTexturesSurfacDefinitions(definitions);
            AddDocumentColorsCartoonEdgeThicknessRange1Definitions(definitions);
        }

        /// <summary>
        /// First batch of Model/Feature colors: the wireframe/HLR, shading and hidden colors, then
        /// the bend, boss and cavity feature colors. Integer takes only an integer id, with no
        /// option set or bounds arguments, so the color values are carried as plain integers.
        /// </summary>
        private static void AddDocumentColorsModelFeatureColorsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The wireframe/HLR color comes first. The toggle swColorsWireframeHLRShadedSame,
            // added in the sixth batch, is labeled as applying one color to wireframe, HLR and
            // shaded.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_wireframe_hlr",
                    DocumentColorsGroup,
                    "Model/Feature colors - Wireframe/HLR.",
                    swUserPreferenceIntegerValue_e.swDocumentColorWireFrame,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_shading",
                    DocumentColorsGroup,
                    "Model/Feature colors - Shading.",
                    swUserPreferenceIntegerValue_e.swDocumentColorShading,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_hidden",
                    DocumentColorsGroup,
                    "Model/Feature colors - Hidden.",
                    swUserPreferenceIntegerValue_e.swDocumentColorHidden,
                    SolidWorksDocumentKinds.All));
            // From here on, the ids switch from display colors to swDocumentColorFeat* feature
            // colors.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_bend",
                    DocumentColorsGroup,
                    "Model/Feature colors - Bend.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatBend,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_boss",
                    DocumentColorsGroup,
                    "Model/Feature colors - Boss.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatBoss,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_cavity",
                    DocumentColorsGroup,
                    "Model/Feature colors - Cavity.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatCavity,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Second batch of six feature colors: chamfer, cut, and the three cut variants, then weld
        /// bead. Each key adds a suffix to model_feature_colors_ so that keys stay distinct within
        /// the group.
        /// </summary>
        private static void AddDocumentColorsModelFeatureColorsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_chamfer",
                    DocumentColorsGroup,
                    "Model/Feature colors - Chamfer.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatChamfer,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_cut",
                    DocumentColorsGroup,
                    "Model/Feature colors - Cut.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatCut,
                    SolidWorksDocumentKinds.All));
            // The key and label read Cut-Loft, while the id name is swDocumentColorFeatLoftCut.
            // The key string, not the id name, is what distinguishes this entry from the plain
            // loft color added in the third batch.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_cut_loft",
                    DocumentColorsGroup,
                    "Model/Feature colors - Cut-Loft.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatLoftCut,
                    SolidWorksDocumentKinds.All));
            // The Cut-Surface entry maps to swDocumentColorFeatSurfCut.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_cut_surface",
                    DocumentColorsGroup,
                    "Model/Feature colors - Cut-Surface.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatSurfCut,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_cut_sweep",
                    DocumentColorsGroup,
                    "Model/Feature colors - Cut-Sweep.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatSweepCut,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_weld_bead",
                    DocumentColorsGroup,
                    "Model/Feature colors - Weld Bead.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatWeldBead,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Third batch of six feature colors, from extrude through midsurface, with the same
        /// Integer pattern as the earlier batches.
        /// </summary>
        private static void AddDocumentColorsModelFeatureColorsDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_extrude",
                    DocumentColorsGroup,
                    "Model/Feature colors - Extrude.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatExtrude,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_fillet",
                    DocumentColorsGroup,
                    "Model/Feature colors - Fillet.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatFillet,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_hole",
                    DocumentColorsGroup,
                    "Model/Feature colors - Hole.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatHole,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_library_feature",
                    DocumentColorsGroup,
                    "Model/Feature colors - Library Feature.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatLibrary,
                    SolidWorksDocumentKinds.All));
            // Plain loft color, with the key model_feature_colors_loft. It is separate from the
            // cut_loft entry in the second batch.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_loft",
                    DocumentColorsGroup,
                    "Model/Feature colors - Loft.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatLoft,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_midsurface",
                    DocumentColorsGroup,
                    "Model/Feature colors - MidSurface.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatMidSurface,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Fourth batch of six feature colors: pattern, surface, revolution, shell, derived part
        /// and sweep.
        /// </summary>
        private static void AddDocumentColorsModelFeatureColorsDefinitions4(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_pattern",
                    DocumentColorsGroup,
                    "Model/Feature colors - Pattern.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatPattern,
                    SolidWorksDocumentKinds.All));
            // The key and label say Surface, while the id is swDocumentColorFeatRefSurface.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_surface",
                    DocumentColorsGroup,
                    "Model/Feature colors - Surface.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatRefSurface,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_revolution",
                    DocumentColorsGroup,
                    "Model/Feature colors - Revolution.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatRevolution,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_shell",
                    DocumentColorsGroup,
                    "Model/Feature colors - Shell.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatShell,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_derived_part",
                    DocumentColorsGroup,
                    "Model/Feature colors - Derived Part.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatDerivedPart,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_sweep",
                    DocumentColorsGroup,
                    "Model/Feature colors - Sweep.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatSweep,
                    SolidWorksDocumentKinds.All));
        }

        private static void AddDocumentColorsModelFeatureColorsDefinitions5(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Fifth batch of six feature colors, from thicken through replace face.
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_thicken",
                    DocumentColorsGroup,
                    "Model/Feature colors - Thicken.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatThicken,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_rib",
                    DocumentColorsGroup,
                    "Model/Feature colors - Rib.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatRib,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_dome",
                    DocumentColorsGroup,
                    "Model/Feature colors - Dome.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatDome,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_form_feature",
                    DocumentColorsGroup,
                    "Model/Feature colors - Form feature.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatForm,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_shape_feature",
                    DocumentColorsGroup,
                    "Model/Feature colors - Shape Feature.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatShape,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_replace_face",
                    DocumentColorsGroup,
                    "Model/Feature colors - Replace Face.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatReplaceFace,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Sixth and last batch. It adds four integer feature colors, then two toggles that still
        /// belong to DocumentColorsGroup and keep the model_feature_colors_ key prefix.
        /// </summary>
        private static void AddDocumentColorsModelFeatureColorsDefinitions6(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_structural_member",
                    DocumentColorsGroup,
                    "Model/Feature colors - Structural Member.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatStructuralMember,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_gusset",
                    DocumentColorsGroup,
                    "Model/Feature colors - Gusset.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatGusset,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_end_cap",
                    DocumentColorsGroup,
                    "Model/Feature colors - End cap.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatEndCap,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "model_feature_colors_wrap",
                    DocumentColorsGroup,
                    "Model/Feature colors - Wrap.",
                    swUserPreferenceIntegerValue_e.swDocumentColorFeatWrap,
                    SolidWorksDocumentKinds.All));
            // This toggle uses swColorsWireframeHLRShadedSame. It comes after every color entry
            // because it is added last in the final batch.
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "model_feature_colors_apply_same_color_to_wireframe_hlr_and_shaded",
                    DocumentColorsGroup,
                    "Model/Feature colors - Apply same color to wireframe, HLR, and shaded.",
                    swUserPreferenceToggle_e.swColorsWireframeHLRShadedSame,
                    SolidWorksDocumentKinds.All));
            // Ignore feature colors is the final Model/Feature colors entry. It is a Toggle keyed
            // with the same prefix as the integer colors.
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "model_feature_colors_ignore_feature_colors",
                    DocumentColorsGroup,
                    "Model/Feature colors - Ignore feature colors.",
                    swUserPreferenceToggle_e.swIgnoreFeatureColors,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one toggle whose label warns that storing appearance, decal and scene data
        /// increases file size. The id is swStoreImagesWithModel.
        /// </summary>
        private static void AddDocumentColorsStoreAppearanceDecalAndSceneDataInModelFilDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "store_appearance_decal_and_scene_data_in_model_file_note_will_increase_file_size",
                    DocumentColorsGroup,
                    "Store appearance, decal, and scene data in model file (Note: will increase file size).",
                    swUserPreferenceToggle_e.swStoreImagesWithModel,
                    SolidWorksDocumentKinds.All));
        }

        private static void AddDocumentColorsStoreImagesForOleObjectDataInModelFileNoteDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The toggle is built first and then passed with the year 2022 to SinceVersion, and
            // the value SinceVersion returns is what goes into the list. Changing the number
            // changes only this entry's version argument.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.Toggle(
                        "store_images_for_ole_object_data_in_model_file_note_wil_increase_file_size",
                        DocumentColorsGroup,
                        "Store images for OLE object data in model file (Note: wil increase file size).",
                        swUserPreferenceToggle_e.swStoreOLEImagesWithModel,
                        SolidWorksDocumentKinds.All),
                    2022));
        }

        /// <summary>
        /// Adds the texture auto-scale toggle wrapped by SinceVersion.
        /// </summary>
        private static void AddDocumentColorsAutomaticallyScaleAppearanceTexturesSurfacDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The version argument here is the constant SheetMetalBendNotesFontReleaseYear rather
            // than a literal year. Editing that constant also changes the version this
            // document-colors entry is wrapped with, along with any other entry that uses it.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.Toggle(
                        "automatically_scale_appearance_textures_surface_finishes_and_decals_to_the_model_size",
                        DocumentColorsGroup,
                        "Automatically scale appearance textures, surface finishes, and decals to the model size.",
                        swUserPreferenceToggle_e.swAutoScaleTextureSFDecalsToModelSize,
                        SolidWorksDocumentKinds.All),
                    SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Adds the cartoon edge thickness entry, wrapped with the year 2016.
        /// </summary>
        private static void AddDocumentColorsCartoonEdgeThicknessRange1Definitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Integer is called with the id alone. The 1–6 pixel range appears only in the key and
            // label text and is not passed to the factory.
            definitions.Add(
                SolidWorksPreferenceFactory.SinceVersion(
                    SolidWorksPreferenceFactory.Integer(
                        "cartoon_edge_thickness_range_1_6_pixels",
                        DocumentColorsGroup,
                        "Cartoon edge thickness (Range = 1 - 6 pixels).",
                        swUserPreferenceIntegerValue_e.swCartoonEdgeThickness,
                        SolidWorksDocumentKinds.All),
                    2016));
        }

        /// <summary>
        /// Fills the plane-display page in two sections: faces first (two colors and transparency),
        /// then intersections.
        /// </summary>
        private static void AddPlaneDisplayPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddPlaneDisplayFacesDefinitions(definitions);
            AddPlaneDisplayIntersectionsDefinitions(definitions);
        }

        /// <summary>
        /// Adds the front and back face colors as integers, then the transparency entry built
        /// through Count.
        /// </summary>
        private static void AddPlaneDisplayFacesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "faces_front_face_color",
                    PlaneDisplayGroup,
                    "Faces - Front Face Color...",
                    swUserPreferenceIntegerValue_e.swPlaneDisplayFrontFaceColor,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "faces_back_face_color",
                    PlaneDisplayGroup,
                    "Faces - Back Face Color...",
                    swUserPreferenceIntegerValue_e.swPlaneDisplayBackFaceColor,
                    SolidWorksDocumentKinds.All));
            // Count differs from Integer by taking two more integers after the id, here 0 and 100.
            // The label names the value as transparency, and those two numbers are part of the
            // definition passed to the factory.
            definitions.Add(
                SolidWorksPreferenceFactory.Count(
                    "faces_transparency",
                    PlaneDisplayGroup,
                    "Faces - Transparency.",
                    swUserPreferenceIntegerValue_e.swPlaneDisplayTransparency,
                    0,
                    100,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the show-intersections toggle before the intersection line color.
        /// </summary>
        private static void AddPlaneDisplayIntersectionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(
                SolidWorksPreferenceFactory.Toggle(
                    "intersections_show_intersections",
                    PlaneDisplayGroup,
                    "Intersections - Show intersections.",
                    swUserPreferenceToggle_e.swPlaneDisplayShowIntersections,
                    SolidWorksDocumentKinds.All));
            definitions.Add(
                SolidWorksPreferenceFactory.Integer(
                    "intersections_line_color",
                    PlaneDisplayGroup,
                    "Intersections - Line Color...",
                    swUserPreferenceIntegerValue_e.swPlaneDisplayIntersectionLineColor,
                    SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Fills the drawing-sheets page in this order: sheet format for new sheets, zones, then
        /// the multi-sheet custom properties source.
        /// </summary>
        private static void AddDrawingSheetsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddDrawingSheetsSheetFormatForNewSheetsDefinitions(definitions);
            AddDrawingSheetsZonesDefinitions(definitions);
            AddDrawingSheetsMultiSheetCustomPropertiesSourceDefinitions(definitions);
        }
    }
}
