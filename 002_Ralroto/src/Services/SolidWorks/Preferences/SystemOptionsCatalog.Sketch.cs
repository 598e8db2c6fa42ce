/*
 * Builds catalog entries for the Sketch, Sketch Snaps and Spin Box Increments system options by
 * appending SolidWorksPreferenceDefinition objects to a list the caller owns; nothing is returned,
 * so every method works only through that shared list. Each entry pairs a snake_case key, a group
 * constant, a display label and a swconst user-preference enum member. The factory method matches
 * that enum's kind: Toggle for swUserPreferenceToggle_e, Integer for
 * swUserPreferenceIntegerValue_e, and Angle, Length or Number for swUserPreferenceDoubleValue_e.
 * Some entries are passed through SinceVersion with a year. The two page methods fix the order
 * their helpers run in, and that is the order entries land in the list.
 */
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;
using swconst = global::SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class SystemOptionsCatalog
    {
        /// <summary>
        /// Appends one toggle under SketchGroup. Like every entry in this file, it passes
        /// SolidWorksDocumentKinds.All as the document-kind argument. The key string is the
        /// identifier the definition is registered under, so changing it changes how the option is
        /// looked up, while the label is text only.
        /// </summary>
        private static void AddSketchPromptToCloseSketchDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The enum member decides which SolidWorks setting the definition reads and writes;
            // keep it a swUserPreferenceToggle_e value, because Toggle only accepts that enum
            // type.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("prompt_to_close_sketch", SketchGroup, "Prompt to close sketch.", swconst.swUserPreferenceToggle_e.swSketchPromptToCloseSketch, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one boolean entry for the create-sketch-on-new-part option, keyed
        /// "create_sketch_on_new_part".
        /// </summary>
        private static void AddSketchCreateSketchOnNewPartDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("create_sketch_on_new_part", SketchGroup, "Create sketch on new part.", swconst.swUserPreferenceToggle_e.swSketchCreateSketchOnNewPart, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Binds the key override_dimensions_on_drag_move to swSketchOverrideDimensionsOnDrag; the
        /// key and the enum member name differ in wording, so edit them separately.
        /// </summary>
        private static void AddSketchOverrideDimensionsOnDragMoveDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("override_dimensions_on_drag_move", SketchGroup, "Override dimensions on drag/move.", swconst.swUserPreferenceToggle_e.swSketchOverrideDimensionsOnDrag, SolidWorksDocumentKinds.All));
        }

        private static void AddSketchDisplayPlaneWhenShadedDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_plane_when_shaded", SketchGroup, "Display plane when shaded.", swconst.swUserPreferenceToggle_e.swSketchDisplayPlaneWhenShaded, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The label keeps the lowercase "3d" exactly as written, and the key follows it as
        /// "_in_3d".
        /// </summary>
        private static void AddSketchLineLengthMeasuredBetweenVirtualSharpsIn3dDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("line_length_measured_between_virtual_sharps_in_3d", SketchGroup, "Line length measured between virtual sharps in 3d.", swconst.swUserPreferenceToggle_e.swSketchLineLengthVirtualSharp3d, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key speaks of tangency and curvature handles, but the toggle bound is
        /// swDisplayAllSplineHandles; the enum member, not the key, picks the setting.
        /// </summary>
        private static void AddSketchEnableSplineTangencyAndCurvatureHandlesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("enable_spline_tangency_and_curvature_handles", SketchGroup, "Enable spline tangency and curvature handles.", swconst.swUserPreferenceToggle_e.swDisplayAllSplineHandles, SolidWorksDocumentKinds.All));
        }

        private static void AddSketchShowSplineControlPolygonByDefaultDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("show_spline_control_polygon_by_default", SketchGroup, "Show spline control polygon by default.", swconst.swUserPreferenceToggle_e.swSketchShowSplineControlPolygon, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key ghost_image_on_drag is bound to swSketchShadowDrag, so searching by the enum
        /// name will not find this key.
        /// </summary>
        private static void AddSketchGhostImageOnDragDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("ghost_image_on_drag", SketchGroup, "Ghost image on drag.", swconst.swUserPreferenceToggle_e.swSketchShadowDrag, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key mentions a bounding curve while the bound toggle is swSketchShowSplineOuterComb.
        /// </summary>
        private static void AddSketchShowCurvatureCombBoundingCurveDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("show_curvature_comb_bounding_curve", SketchGroup, "Show curvature comb bounding curve.", swconst.swUserPreferenceToggle_e.swSketchShowSplineOuterComb, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Built as a plain toggle first and then handed to SinceVersion with 2016. The result of
        /// that wrapping is what is added, so the stored entry carries the year tag as well as the
        /// toggle data.
        /// </summary>
        private static void AddSketchScaleSketchOnFirstDimensionCreationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("scale_sketch_on_first_dimension_creation", SketchGroup, "Scale sketch on first dimension creation.", swconst.swUserPreferenceToggle_e.swScaleSketchOnFirstDimension, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// The key says on-screen numeric input, and the bound member is
        /// swSketchAcceptNumericInput.
        /// </summary>
        private static void AddSketchEnableOnScreenNumericInputOnEntityCreationDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("enable_on_screen_numeric_input_on_entity_creation", SketchGroup, "Enable on screen numeric input on entity creation.", swconst.swUserPreferenceToggle_e.swSketchAcceptNumericInput, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Also wrapped by SinceVersion, here with 2013.
        /// </summary>
        private static void AddSketchCreateDimensionOnlyWhenValueIsEnteredDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("create_dimension_only_when_value_is_entered", SketchGroup, "Create dimension only when value is entered.", swconst.swUserPreferenceToggle_e.swSketchCreateDimensionOnlyWhenEntered, SolidWorksDocumentKinds.All), 2013));
        }

        /// <summary>
        /// The key string is shorter than the label and stops at "sketching_an"; the label carries
        /// the full wording.
        /// </summary>
        private static void AddSketchCorrespondsToTheSketchNumericInputButtonOnDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("corresponds_to_the_sketch_numeric_input_button_on_the_shortcut_menu_while_sketching_an", SketchGroup, "Corresponds to the Sketch Numeric Input button on the shortcut menu while sketching an entity.", swconst.swUserPreferenceToggle_e.swAddDimensionsToSketchEntity, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Bound to swAddDimensionsToLineEntity. The label names both the shortcut-menu button and
        /// the Add dimensions check box it toggles.
        /// </summary>
        private static void AddSketchCorrespondsToTheAddDimensionButtonOnTheShoDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("corresponds_to_the_add_dimension_button_on_the_shortcut_menu_while_sketching_an_entity", SketchGroup, "Corresponds to the Add Dimension button on the shortcut menu while sketching an entity and toggles the Add dimensions check box on that entity's PropertyManager page.", swconst.swUserPreferenceToggle_e.swAddDimensionsToLineEntity, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Bound to swAddDrivenDimensions; as with the two methods above, the key is built from the
        /// label text rather than from the enum name.
        /// </summary>
        private static void AddSketchCorrespondsToTheSketchDimensionDrivenButtoDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("corresponds_to_the_sketch_dimension_driven_button_on_the_shortcut_menu_while_sketching_an", SketchGroup, "Corresponds to the Sketch Dimension Driven button on the shortcut menu while sketching an entity.", swconst.swUserPreferenceToggle_e.swAddDrivenDimensions, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Wrapped with SinceVersion 2024, the latest year used in this file.
        /// </summary>
        private static void AddSketchPreviewSketchDimensionWhenSelectedDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("preview_sketch_dimension_when_selected", SketchGroup, "Preview sketch dimension when selected.", swconst.swUserPreferenceToggle_e.swSketchPreviewDimensionOnSelect, SolidWorksDocumentKinds.All), 2024));
        }

        /// <summary>
        /// Adds two toggles in a fixed order, first prompt-to-set-driven-state and then
        /// set-driven-by-default; they are separate enum members and separate keys, both under the
        /// "Over defining dimensions" label prefix.
        /// </summary>
        private static void AddSketchOverDefiningDimensionsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("over_defining_dimensions_prompt_to_set_driven_state", SketchGroup, "Over defining dimensions - Prompt to set driven state.", swconst.swUserPreferenceToggle_e.swSketchOverdefiningDimsPromptToSetState, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("over_defining_dimensions_set_driven_by_default", SketchGroup, "Over defining dimensions - Set driven by default.", swconst.swUserPreferenceToggle_e.swSketchOverdefiningDimsSetDrivenByDefault, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Registered with 2018, the same year as the integer threshold entry added by the next
        /// method. The label ends in "more than..." and the next entry's label continues it with
        /// the number of sketch entities.
        /// </summary>
        private static void AddSketchTurnOffAutomaticSolveModeAndUndoWhenSketchDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("turn_off_automatic_solve_mode_and_undo_when_sketch_contains_more_than", SketchGroup, "Turn off Automatic Solve Mode and Undo when sketch contains more than...", swconst.swUserPreferenceToggle_e.swSketchTurnOffAutomaticSolveModeAndUndo, SolidWorksDocumentKinds.All), 2018));
        }

        /// <summary>
        /// The only Integer entry in this file, bound to swSketch_Auto_Solve_Threshold. Unlike most
        /// keys here, its key carries a "sketch_" prefix.
        /// </summary>
        private static void AddSketchThisNumberOfSketchEntitiesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Integer("sketch_this_number_of_sketch_entities", SketchGroup, "This number of sketch entities.", swconst.swUserPreferenceIntegerValue_e.swSketch_Auto_Solve_Threshold, SolidWorksDocumentKinds.All), 2018));
        }

        /// <summary>
        /// The key mentions suppressed dimensions; the bound member is
        /// swSketchSuppressedDimProfileErrorOption. Registered with SinceVersion 2024.
        /// </summary>
        private static void AddSketchHideMissingGeometryErrorForSuppressedDimenDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("hide_missing_geometry_error_for_suppressed_dimensions", SketchGroup, "Hide missing geometry error for suppressed dimensions.", swconst.swUserPreferenceToggle_e.swSketchSuppressedDimProfileErrorOption, SolidWorksDocumentKinds.All), 2024));
        }

        /// <summary>
        /// Runs the six snap helpers in the order shown and appends 19 entries in total:
        /// enable_snapping, snap_to_model_geometry and automatic_relations first, then 6, 6 and 4
        /// "Sketch Snaps" entries. Reordering these calls reorders the list.
        /// </summary>
        private static void AddSketchSnapsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSketchSnapsEnableSnappingDefinitions(definitions);
            AddSketchSnapsSnapToModelGeometryDefinitions(definitions);
            AddSketchSnapsAutomaticRelationsDefinitions(definitions);
            AddSketchSnapsSketchSnapsDefinitions(definitions);
            AddSketchSnapsSketchSnapsDefinitions2(definitions);
            AddSketchSnapsSketchSnapsDefinitions3(definitions);
        }

        private static void AddSketchSnapsEnableSnappingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key enable_snapping binds swSketchInference; the setting's name in the enum
            // differs from the key.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("enable_snapping", SketchSnapsGroup, "Enable snapping.", swconst.swUserPreferenceToggle_e.swSketchInference, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The key snap_to_model_geometry binds swSketchInferFromModel.
        /// </summary>
        private static void AddSketchSnapsSnapToModelGeometryDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("snap_to_model_geometry", SketchSnapsGroup, "Snap to model geometry.", swconst.swUserPreferenceToggle_e.swSketchInferFromModel, SolidWorksDocumentKinds.All));
        }

        private static void AddSketchSnapsAutomaticRelationsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("automatic_relations", SketchSnapsGroup, "Automatic relations.", swconst.swUserPreferenceToggle_e.swSketchAutomaticRelations, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// First of three helpers splitting the "Sketch Snaps" entries; this one appends the
        /// point-type snaps, six toggles, in the order listed.
        /// </summary>
        private static void AddSketchSnapsSketchSnapsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_end_points_and_sketch_points", SketchSnapsGroup, "Sketch Snaps - End points and sketch points.", swconst.swUserPreferenceToggle_e.swSketchSnapsPoints, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_center_points", SketchSnapsGroup, "Sketch Snaps - Center Points.", swconst.swUserPreferenceToggle_e.swSketchSnapsCenterPoints, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_mid_points", SketchSnapsGroup, "Sketch Snaps - Mid-points.", swconst.swUserPreferenceToggle_e.swSketchSnapsMidPoints, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_quadrant_points", SketchSnapsGroup, "Sketch Snaps - Quadrant Points.", swconst.swUserPreferenceToggle_e.swSketchSnapsQuadrantPoints, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_intersections", SketchSnapsGroup, "Sketch Snaps - Intersections.", swconst.swUserPreferenceToggle_e.swSketchSnapsIntersections, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_nearest", SketchSnapsGroup, "Sketch Snaps - Nearest.", swconst.swUserPreferenceToggle_e.swSketchSnapsNearest, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends six more snap toggles, from tangent through length. Two of them bind the HVLines
        /// and HVPoints members.
        /// </summary>
        private static void AddSketchSnapsSketchSnapsDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_tangent", SketchSnapsGroup, "Sketch Snaps - Tangent.", swconst.swUserPreferenceToggle_e.swSketchSnapsTangent, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_perpendicular", SketchSnapsGroup, "Sketch Snaps - Perpendicular.", swconst.swUserPreferenceToggle_e.swSketchSnapsPerpendicular, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_parallel", SketchSnapsGroup, "Sketch Snaps - Parallel.", swconst.swUserPreferenceToggle_e.swSketchSnapsParallel, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_horizontal_vertical_lines", SketchSnapsGroup, "Sketch Snaps - Horizontal/vertical lines.", swconst.swUserPreferenceToggle_e.swSketchSnapsHVLines, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_horizontal_vertical_to_points", SketchSnapsGroup, "Sketch Snaps - Horizontal/vertical to points.", swconst.swUserPreferenceToggle_e.swSketchSnapsHVPoints, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_length", SketchSnapsGroup, "Sketch Snaps - Length.", swconst.swUserPreferenceToggle_e.swSketchSnapsLength, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends four entries. The grid-only toggle binds swSketchSnapToGridIfDisplayed. The last
        /// entry is an Angle built from a swUserPreferenceDoubleValue_e member and follows the
        /// angle-snap toggle it goes with.
        /// </summary>
        private static void AddSketchSnapsSketchSnapsDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_grid", SketchSnapsGroup, "Sketch Snaps - Grid.", swconst.swUserPreferenceToggle_e.swSketchSnapsGrid, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_snap_only_when_grid_is_displayed", SketchSnapsGroup, "Sketch Snaps - Snap only when grid is displayed.", swconst.swUserPreferenceToggle_e.swSketchSnapToGridIfDisplayed, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("sketch_snaps_angle", SketchSnapsGroup, "Sketch Snaps - Angle.", swconst.swUserPreferenceToggle_e.swSketchSnapsAngle, SolidWorksDocumentKinds.All));
            // Angle is used instead of Number because the double value is an angle. This is the
            // only non-toggle entry under SketchSnapsGroup.
            definitions.Add(SolidWorksPreferenceFactory.Angle("sketch_snaps_snap_angle", SketchSnapsGroup, "Sketch Snaps - Snap angle.", swconst.swUserPreferenceDoubleValue_e.swSketchSnapsAngleValue, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends four entries under SpinBoxIncrementsGroup in order: two lengths, one angle, one
        /// time value.
        /// </summary>
        private static void AddSpinBoxIncrementsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddSpinBoxIncrementsLengthIncrementsDefinitions(definitions);
            AddSpinBoxIncrementsAngleIncrementsDefinitions(definitions);
            AddSpinBoxIncrementsTimeIncrementsDefinitions(definitions);
        }

        /// <summary>
        /// Adds two Length entries in a fixed order, English units first and then metric, each
        /// bound to its own double-value member, so the two unit systems are stored as separate
        /// settings.
        /// </summary>
        private static void AddSpinBoxIncrementsLengthIncrementsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length("length_increments_english_units", SpinBoxIncrementsGroup, "Length increments - English units.", swconst.swUserPreferenceDoubleValue_e.swSpinBoxEnglishLengthIncrement, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("length_increments_metric_units", SpinBoxIncrementsGroup, "Length increments - Metric units.", swconst.swUserPreferenceDoubleValue_e.swSpinBoxMetricLengthIncrement, SolidWorksDocumentKinds.All));
        }

        private static void AddSpinBoxIncrementsAngleIncrementsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Angle("angle_increments", SpinBoxIncrementsGroup, "Angle increments.", swconst.swUserPreferenceDoubleValue_e.swSpinBoxAngleIncrement, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Time increments use Number instead of Length or Angle, so this double value is
        /// registered as a plain number; the member is still a swUserPreferenceDoubleValue_e, as
        /// Number expects.
        /// </summary>
        private static void AddSpinBoxIncrementsTimeIncrementsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Number("time_increments", SpinBoxIncrementsGroup, "Time increments.", swconst.swUserPreferenceDoubleValue_e.swSpinBoxTimeIncrement, SolidWorksDocumentKinds.All));
        }
    }
}
