using System;
using System.Collections.Generic;
using System.Linq;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>
    /// How the model is limited along one direction from the sketch plane.
    /// </summary>
    internal sealed class ExtrudeDirection
    {
        public ExtrudeDirection(ExtrudeEndCondition endCondition, double? depthMm)
        {
            EndCondition = endCondition;
            DepthMm = depthMm;
        }

        /// <summary>How far the model extends: "blind", "mid_plane", "through_all" or "up_to_next".</summary>
        public ExtrudeEndCondition EndCondition { get; private set; }

        /// <summary>The length in millimeters (null when the end condition is not blind or mid_plane).</summary>
        public double? DepthMm { get; private set; }

        /// <summary>
        /// Only blind and mid_plane ends have a length; through_all and up_to_next are bounded by
        /// the model itself.
        /// </summary>
        public static bool IsDepthRequired(ExtrudeEndCondition endCondition)
        {
            return endCondition == ExtrudeEndCondition.Blind || endCondition == ExtrudeEndCondition.MidPlane;
        }
    }

    /// <summary>
    /// A boss or a base thickens a sketch; a cut removes the material the sketch outlines.
    /// </summary>
    internal sealed class PartExtrudeRequest
    {
        /// <summary>
        /// The length of the extrusion in millimeters, along the first direction.
        /// </summary>
        public const string DepthArgument = "depth_mm";

        /// <summary>
        /// How the extrusion ends from the sketch plane: "blind", "mid_plane", "through_all" or "up_to_next".
        /// </summary>
        public const string EndConditionArgument = "end_condition";

        /// <summary>
        /// An object adding a second or an opposite direction: its "end_condition" and, when it is "blind", its "depth_mm".
        /// </summary>
        public const string SecondDirectionArgument = "second_direction";

        /// <summary>
        /// True to delete the sketch the feature used.
        /// </summary>
        public const string DeleteSketchArgument = "delete_sketch";

        /// <summary>
        /// The name of the sketch to extrude, which lies on a plane of the part and whose entities form closed contours.
        /// </summary>
        public const string SketchArgument = "sketch";

        /// <summary>
        /// True to thicken the other way from the sketch plane.
        /// </summary>
        public const string ReverseArgument = "reverse_direction";

        /// <summary>
        /// The angle in degrees the lateral faces are tapered from perpendicular: greater than 0 and less than 90; omitted for no draft.
        /// </summary>
        public const string DraftAngleArgument = "draft_angle_deg";

        /// <summary>
        /// True to taper an extruded boss outwards, to ease its removal from a mold.
        /// </summary>
        public const string DraftOutwardArgument = "draft_outward";

        /// <summary>
        /// True to remove what the cut would keep and keep what it would remove.
        /// </summary>
        public const string FlipSideArgument = "flip_side_to_cut";

        private PartExtrudeRequest()
        {
            Name = "";
            SketchName = "";
        }

        public PartFeatureAction Action { get; private set; }

        /// <summary>
        /// The name of the feature to create or to delete: required to delete one.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The name of the sketch to extrude, which lies on a plane of the part and whose entities form closed contours (empty for a delete).
        /// </summary>
        public string SketchName { get; private set; }

        public PartFeatureOperation Operation { get; private set; }

        /// <summary>
        /// How the extrusion ends on one side of the sketch plane, which is the whole or the half of the extrusion with one direction only.
        /// </summary>
        public ExtrudeDirection FirstDirection { get; private set; }

        /// <summary>
        /// How the extrusion ends on the other side of the sketch plane, which doubles it: absent for one direction only.
        /// </summary>
        public ExtrudeDirection SecondDirection { get; private set; }

        /// <summary>
        /// True when the first direction goes the other way from the sketch plane.
        /// </summary>
        public bool IsReversed { get; private set; }

        /// <summary>
        /// The angle in degrees the lateral faces are tapered from perpendicular: greater than 0 and less than 90; absent for no draft.
        /// </summary>
        public double? DraftAngleDegrees { get; private set; }

        /// <summary>
        /// True to taper an extruded boss outwards, to ease its removal from a mold.
        /// </summary>
        public bool IsDraftOutward { get; private set; }

        /// <summary>
        /// True when the extruded boss fuses with the material already there: a boss only.
        /// </summary>
        public bool IsMergeResult { get; private set; }

        /// <summary>
        /// True when the extrusion removes what its sketch contour encloses from the outside of the contour instead of keeping it: a cut only.
        /// </summary>
        public bool IsFlipSideToCut { get; private set; }

        /// <summary>
        /// True when the sketch the feature used is deleted with it: a delete only.
        /// </summary>
        public bool IsSketchDeleted { get; private set; }

        /// <summary>
        /// Reads the operation the conversation asked to create or to delete, with its arguments.
        /// </summary>
        public static bool TryCreate(
            Dictionary<string, object> data, out PartExtrudeRequest request, out string error)
        {
            // Set to null first so that every early return leaves no half-read request behind.
            request = null;
            PartFeatureAction action;
            if (!ModelingArgumentReader.TryGetAction(data, PartFeatureArguments.GetActionNames(),
                out action, out error))
                return false;

            // Name is read before the branch because both paths use it: a delete requires it and a
            // create may name the new feature.
            PartExtrudeRequest candidate = new PartExtrudeRequest
            {
                Action = action,
                Name = ralroto.Services.Chat.JsonObjectReader.GetString(data, "name").Trim(),
            };
            // Exactly one of the two readers runs; each one rejects arguments that belong only to
            // the other action.
            if (!(action == PartFeatureAction.Delete
                ? candidate.TrySetDelete(data, out error)
                : candidate.TrySetCreate(data, out error)))
                return false;

            request = candidate;
            return true;
        }

        /// <summary>
        /// Reads the feature to delete, which leaves nothing else to read.
        /// </summary>
        private bool TrySetDelete(Dictionary<string, object> data, out string error)
        {
            // A delete rejects every create-only argument, so a request that mixes the two actions
            // fails instead of having part of it ignored.
            if (!PartFeatureArguments.IsNameGiven(Name, out error))
                return false;
            if (!PartFeatureArguments.IsNotGiven(data, CreateOnlyArguments, "create", out error))
                return false;

            IsSketchDeleted = PartFeatureArguments.GetFlag(data, DeleteSketchArgument, false);
            return true;
        }

        /// <summary>
        /// Reads the operation to create: its sketch, its ends, its draft and whether it fuses with the rest of the body.
        /// </summary>
        private bool TrySetCreate(Dictionary<string, object> data, out string error)
        {
            // delete_sketch is rejected on a create because it applies only when a feature is
            // removed.
            if (!PartFeatureArguments.IsNotGiven(data, new[] { DeleteSketchArgument }, "delete", out error))
                return false;

            // Trimmed first, so a name that is only whitespace counts as missing.
            SketchName = ralroto.Services.Chat.JsonObjectReader.GetString(data, SketchArgument).Trim();
            if (SketchName.Length == 0)
            {
                error = "Argument 'sketch' is required: the name of the sketch to extrude.";
                return false;
            }

            PartFeatureOperation operation;
            if (!PartFeatureArguments.TryGetOperation(data, out operation, out error))
                return false;
            Operation = operation;

            // The order is directions, draft, then options; the first failure stops the read, and
            // its error is the one reported.
            if (!TrySetDirections(data, out error))
                return false;
            if (!TrySetDraft(data, out error))
                return false;
            return TrySetOperationOptions(data, out error);
        }

        /// <summary>
        /// Reads how the extrusion ends on each side of its sketch plane, which is one direction only or two.
        /// </summary>
        private bool TrySetDirections(Dictionary<string, object> data, out string error)
        {
            ExtrudeDirection first;
            if (!TryReadDirection(data, GetFirstDirectionNames(), out first, out error))
                return false;
            FirstDirection = first;

            // A mid-plane extrusion is split evenly across the sketch plane, so reversing it would
            // change nothing and is rejected rather than ignored.
            IsReversed = PartFeatureArguments.GetFlag(data, ReverseArgument, false);
            bool isMidPlane = first.EndCondition == ExtrudeEndCondition.MidPlane;
            if (isMidPlane && IsReversed)
            {
                error = "Argument 'reverse_direction' cannot be used with end_condition "
                    + "'mid_plane': a mid-plane extrusion is symmetric about the sketch plane.";
                return false;
            }

            // With no second_direction the extrusion goes one way only, and SecondDirection stays
            // null.
            if (!ralroto.Services.Chat.JsonObjectReader.HasValue(data, SecondDirectionArgument))
                return true;

            if (isMidPlane)
            {
                error = "Argument 'second_direction' cannot be used with end_condition "
                    + "'mid_plane': a mid-plane extrusion already goes to both sides.";
                return false;
            }
            return TrySetSecondDirection(data, out error);
        }

        private bool TrySetSecondDirection(Dictionary<string, object> data, out string error)
        {
            // Only a JSON object is accepted here; a string or an array gives null and is rejected
            // with the expected shape.
            Dictionary<string, object> values = data[SecondDirectionArgument]
                as Dictionary<string, object>;
            if (values == null)
            {
                error = "Argument 'second_direction' must be an object with 'end_condition' "
                    + "and 'depth_mm'.";
                return false;
            }

            ExtrudeDirection second;
            // The second direction has no mid_plane option, so "mid_plane" is rejected inside
            // second_direction.
            if (!TryReadDirection(values, GetSecondDirectionNames(), out second, out error))
            {
                // The prefix shows the caller which nested object held the bad value.
                error = "In argument 'second_direction': " + error;
                return false;
            }
            SecondDirection = second;
            return true;
        }

        /// <summary>
        /// Reads one direction: how the extrusion ends and, when the end is "blind" or "mid_plane", how long its length is.
        /// </summary>
        private static bool TryReadDirection(
            Dictionary<string, object> data, Dictionary<string, ExtrudeEndCondition> names,
            out ExtrudeDirection direction, out string error)
        {
            direction = null;
            ExtrudeEndCondition endCondition;
            // With end_condition omitted, the end is blind, so depth_mm becomes required.
            if (!ModelingArgumentReader.TryGetOption(data, EndConditionArgument, names,
                ExtrudeEndCondition.Blind, out endCondition, out error))
                return false;

            bool needsDepth = ExtrudeDirection.IsDepthRequired(endCondition);
            // A depth given with through_all or up_to_next is rejected rather than silently
            // dropped.
            if (!needsDepth && ralroto.Services.Chat.JsonObjectReader.HasValue(data, DepthArgument))
            {
                error = "Argument 'depth_mm' applies only to end conditions 'blind' and "
                    + "'mid_plane'. Remove it for end condition '" + GetEndConditionName(endCondition) + "'.";
                return false;
            }

            double? depthMm;
            // The depth is required only when needsDepth is true; otherwise it stays null, which
            // ExtrudeDirection.DepthMm depends on.
            if (!ModelingArgumentReader.TryGetPositiveLength(data, DepthArgument, needsDepth,
                out depthMm, out error))
                return false;

            direction = new ExtrudeDirection(endCondition, depthMm);
            return true;
        }

        /// <summary>
        /// Reads the angle the lateral faces are tapered at, and whether it is taken outwards from the sketch.
        /// </summary>
        private bool TrySetDraft(Dictionary<string, object> data, out string error)
        {
            double? draftAngleDegrees;
            // The bounds 0 and 90 are passed to the reader, and the open range is checked again
            // just below, so exactly 0 and 90 are still rejected.
            if (!ModelingArgumentReader.TryGetAngle(data, DraftAngleArgument,
                0, 90, out draftAngleDegrees, out error))
                return false;
            if (draftAngleDegrees.HasValue && (draftAngleDegrees.Value <= 0
                || draftAngleDegrees.Value >= 90))
            {
                error = "Argument 'draft_angle_deg' must be greater than 0 and less than 90 "
                    + "degrees. Omit it for an extrusion without draft.";
                return false;
            }

            // draft_outward without an angle would have no effect, so it is an error rather than a
            // silent no-op.
            if (!draftAngleDegrees.HasValue
                && ralroto.Services.Chat.JsonObjectReader.HasValue(data, DraftOutwardArgument))
            {
                error = "Argument 'draft_outward' needs 'draft_angle_deg'.";
                return false;
            }

            DraftAngleDegrees = draftAngleDegrees;
            IsDraftOutward = PartFeatureArguments.GetFlag(data, DraftOutwardArgument, false);
            return true;
        }

        /// <summary>
        /// Reads how the extrusion joins the rest of the body and which side of the sketch contour a cut removes.
        /// </summary>
        private bool TrySetOperationOptions(Dictionary<string, object> data, out string error)
        {
            // merge_result applies only to a boss, and flip_side_to_cut only to a cut; each
            // operation rejects the other's option.
            if (Operation == PartFeatureOperation.Cut)
            {
                if (!PartFeatureArguments.IsNotGiven(data, new[] { "merge_result" },
                    "boss", "operation", out error))
                    return false;
                IsFlipSideToCut = PartFeatureArguments.GetFlag(data, FlipSideArgument, false);
                return true;
            }
            if (!PartFeatureArguments.IsNotGiven(data, new[] { FlipSideArgument },
                "cut", "operation", out error))
                return false;
            // A boss merges with the existing body unless merge_result is explicitly false.
            IsMergeResult = PartFeatureArguments.GetFlag(data, "merge_result", true);
            return true;
        }

        /// <summary>
        /// Gets the name an end condition uses for the first direction in the agent's arguments.
        /// </summary>
        public static string GetEndConditionName(ExtrudeEndCondition endCondition)
        {
            return ModelingArgumentReader.GetActionName(GetFirstDirectionNames(), endCondition);
        }

        /// <summary>
        /// A new dictionary is built on each call, so no caller can change the shared names.
        /// Matching is ordinal: "Blind" does not match.
        /// </summary>
        private static Dictionary<string, ExtrudeEndCondition> GetFirstDirectionNames()
        {
            return new Dictionary<string, ExtrudeEndCondition>(StringComparer.Ordinal)
            {
                { "blind", ExtrudeEndCondition.Blind },
                { "mid_plane", ExtrudeEndCondition.MidPlane },
                { "through_all", ExtrudeEndCondition.ThroughAll },
                { "up_to_next", ExtrudeEndCondition.UpToNext },
            };
        }

        /// <summary>
        /// Same as the first-direction names but without mid_plane, which cannot be used as a
        /// second direction.
        /// </summary>
        private static Dictionary<string, ExtrudeEndCondition> GetSecondDirectionNames()
        {
            return new Dictionary<string, ExtrudeEndCondition>(StringComparer.Ordinal)
            {
                { "blind", ExtrudeEndCondition.Blind },
                { "through_all", ExtrudeEndCondition.ThroughAll },
                { "up_to_next", ExtrudeEndCondition.UpToNext },
            };
        }

        /// <summary>
        /// Every argument that only a create reads; a delete that is given any of these fails.
        /// </summary>
        private static readonly string[] CreateOnlyArguments = new[]
        {
            SketchArgument, "operation", EndConditionArgument,
            DepthArgument, ReverseArgument, SecondDirectionArgument, DraftAngleArgument,
            DraftOutwardArgument, "merge_result", FlipSideArgument,
        };
    }
}
