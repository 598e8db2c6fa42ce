/*
 * Turns an extrude request into a boss or cut extrusion on the open part, or deletes an extrusion
 * by name. Execute wraps the work so that COM and cast failures come back as coded messages.
 * ExecuteRequest opens a session, checks that it is ready, then hands deletion to
 * PartSketchFeatureTools or runs Create. Create finds the sketch, checks that a solid body exists
 * when the operation needs one, selects the sketch and calls FeatureExtrusion2 or FeatureCut4,
 * then names the feature and builds the report. Each failure returns null with the reason in the
 * out error, so callers must check the result before using it.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>Creates and deletes boss and cut extrusions on the active part document.</summary>
    internal sealed class PartExtrudeService
    {
        /// <summary>
        /// Feature type names handed to PartSketchFeatureTools.Delete for the extrusion lookup by
        /// name.
        /// </summary>
        private static readonly string[] ExtrusionTypeNames = { "Extrusion", "ICE", "Cut", "BossThin", "CutThin" };

        /// <summary>Executes an extrude action. Feature failures come back as readable messages.</summary>
        public PartSketchFeatureReport Execute(SldWorks application, PartExtrudeRequest request, out string error)
        {
            error = "";
            if (request == null)
            {
                error = "[PARTEXTRUDE-001] Extrude request is required.";
                return null;
            }

            // Only COMException and InvalidCastException are caught here; any other exception
            // reaches the caller.
            try
            {
                return ExecuteRequest(application, request, out error);
            }
            catch (COMException comException)
            {
                error = "[PARTEXTRUDE-002] SolidWorks could not complete the extrude request. " + comException.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARTEXTRUDE-003] Unable to read the active SolidWorks part.";
                return null;
            }
        }

        private static PartSketchFeatureReport ExecuteRequest(SldWorks application, PartExtrudeRequest request, out string error)
        {
            ModelingPartSession session = ModelingPartSession.TryOpen(application, out error);
            if (session == null)
            {
                return null;
            }

            // The readiness check runs after the session opens and before both the delete and the
            // create branches.
            if (!session.IsReadyForFeature(out error))
            {
                return null;
            }

            if (request.Action == PartFeatureAction.Delete)
            {
                // Deletion reuses the shared helper with the extrusion type names and passes the
                // request's IsSketchDeleted flag through unchanged.
                return PartSketchFeatureTools.Delete(
                    session, request.Name, ExtrusionTypeNames, "an extrusion", request.IsSketchDeleted, out error);
            }

            return Create(session, request, out error);
        }

        private static PartSketchFeatureReport Create(
            ModelingPartSession session, PartExtrudeRequest request, out string error)
        {
            // The sketch lookup runs before the body check, so a missing sketch is reported ahead
            // of a missing body.
            Feature sketch = PartSketchFeatureTools.FindSketch(session.Document, request.SketchName, "sketch", false, out error);
            if (sketch == null)
            {
                return null;
            }

            if (!IsBodyAvailable(session, request, out error))
            {
                return null;
            }

            Feature feature = InsertExtrusion(session.Document, sketch, request, out error);
            if (feature == null)
            {
                return null;
            }

            // The feature is renamed after it is inserted, and the result of SetName is not
            // checked here.
            ModelingFeatureTools.SetName(session.Document, feature, request.Name);
            PartSketchFeatureReport report = new PartSketchFeatureReport(
                PartSketchFeatureTools.CreateReport(session, PartFeatureAction.Create, ModelingFeatureTools.GetInfo(feature)));
            // A null sketch name is stored as an empty string.
            report.SketchNames.Add(sketch.Name ?? "");
            return report;
        }

        private static bool IsBodyAvailable(ModelingPartSession session, PartExtrudeRequest request, out string error)
        {
            error = "";
            // Any cut needs a body, and so does a boss when either direction has an end condition
            // for which IsDepthRequired is false. For example, a boss with a blind first direction
            // and no second direction gives needsBody false, so it passes even on an empty part.
            bool needsBody = request.Operation == PartFeatureOperation.Cut
                             || IsBodyEndCondition(request.FirstDirection)
                             || IsBodyEndCondition(request.SecondDirection);
            if (!needsBody || PartSketchFeatureTools.HasSolidBody(session))
            {
                return true;
            }

            // A cut always gets the cut wording, even when it also uses a no-depth end condition.
            error = "[PARTEXTRUDE-004] The part has no solid body yet. "
                    + (request.Operation == PartFeatureOperation.Cut ? "A cut" : "End conditions 'through_all' and 'up_to_next'")
                    + " need an existing body: create a boss extrusion with a blind or mid_plane depth first.";
            return false;
        }

        private static bool IsBodyEndCondition(ExtrudeDirection direction)
        {
            // A missing direction never counts, so a one-direction request only checks its first
            // direction.
            return direction != null && !ExtrudeDirection.IsDepthRequired(direction.EndCondition);
        }

        private static Feature InsertExtrusion(
            ModelDoc2 document, Feature sketch, PartExtrudeRequest request, out string error)
        {
            error = "";
            // Clearing first means the feature call sees only this sketch and no selection left
            // over from earlier work.
            document.ClearSelection2(true);
            if (!PartSketchFeatureTools.SelectSketch(document, sketch, false, 0))
            {
                error = "[PARTEXTRUDE-005] SolidWorks could not select the sketch '" + sketch.Name + "'.";
                return null;
            }

            Feature feature = request.Operation == PartFeatureOperation.Boss
                ? InsertBoss(document.FeatureManager, request)
                : InsertCut(document.FeatureManager, request);
            // The selection is cleared again whether or not SolidWorks created the feature, so the
            // next action starts with an empty selection.
            document.ClearSelection2(true);

            if (feature != null)
            {
                return feature;
            }

            error = "[PARTEXTRUDE-006] SolidWorks did not create the "
                    + (request.Operation == PartFeatureOperation.Boss ? "boss" : "cut")
                    + " extrusion from the sketch '" + sketch.Name + "'. " + GetFailureHint(request);
            return null;
        }

        private static string GetFailureHint(PartExtrudeRequest request)
        {
            // The hint grows with the request. A cut with through_all gets all three sentences,
            // while a blind boss gets only the contour sentence.
            string hint = "Check that the sketch has closed contours that do not intersect each other.";
            if (request.Operation == PartFeatureOperation.Cut)
            {
                hint += " A cut must reach the body in its direction: try reverse_direction.";
            }
            if (IsBodyEndCondition(request.FirstDirection) || IsBodyEndCondition(request.SecondDirection))
            {
                hint += " Through_all and up_to_next need body faces in the extrusion direction.";
            }
            return hint;
        }

        private static Feature InsertBoss(FeatureManager manager, PartExtrudeRequest request)
        {
            ExtrudeDirection second = request.SecondDirection;
            bool hasDraft = request.DraftAngleDegrees.HasValue;
            double draftRadians = GetDraftRadians(request);

            // Passing second == null as the first argument makes the extrusion single-direction
            // when no second direction is given. In that case the second end condition and depth
            // are both 0. Draft is enabled for the second direction only when a draft angle exists
            // and a second direction exists, and both directions share the same outward flag and
            // angle.
            return manager.FeatureExtrusion2(
                second == null, false, request.IsReversed,
                GetEndConditionCode(request.FirstDirection), GetEndConditionCode(second),
                GetDepthMeters(request.FirstDirection), GetDepthMeters(second),
                hasDraft, hasDraft && second != null,
                request.IsDraftOutward, request.IsDraftOutward, draftRadians, draftRadians,
                false, false, false, false,
                request.IsMergeResult, true, true, 0, 0, false);
        }

        private static Feature InsertCut(FeatureManager manager, PartExtrudeRequest request)
        {
            ExtrudeDirection second = request.SecondDirection;
            bool hasDraft = request.DraftAngleDegrees.HasValue;
            double draftRadians = GetDraftRadians(request);

            // Mirrors InsertBoss, with IsFlipSideToCut as the second argument and a fixed list of
            // cut-specific flags.
            return manager.FeatureCut4(
                second == null, request.IsFlipSideToCut, request.IsReversed,
                GetEndConditionCode(request.FirstDirection), GetEndConditionCode(second),
                GetDepthMeters(request.FirstDirection), GetDepthMeters(second),
                hasDraft, hasDraft && second != null,
                request.IsDraftOutward, request.IsDraftOutward, draftRadians, draftRadians,
                false, false, false, false, false, true, true, false, false, false,
                0, 0, false, false);
        }

        /// <summary>
        /// Maps the request's end conditions onto SolidWorks codes. A missing direction gives 0,
        /// which goes with the depth of 0 from GetDepthMeters, and any condition not listed falls
        /// back to blind.
        /// </summary>
        private static int GetEndConditionCode(ExtrudeDirection direction)
        {
            if (direction == null)
            {
                return 0;
            }

            switch (direction.EndCondition)
            {
                case ExtrudeEndCondition.MidPlane:
                    return (int)swEndConditions_e.swEndCondMidPlane;
                case ExtrudeEndCondition.ThroughAll:
                    return (int)swEndConditions_e.swEndCondThroughAll;
                case ExtrudeEndCondition.UpToNext:
                    return (int)swEndConditions_e.swEndCondUpToNext;
                default:
                    return (int)swEndConditions_e.swEndCondBlind;
            }
        }

        /// <summary>
        /// SolidWorks API lengths are in meters. A missing direction or a direction without a
        /// depth, such as through_all, passes 0.
        /// </summary>
        private static double GetDepthMeters(ExtrudeDirection direction)
        {
            if (direction == null || !direction.DepthMm.HasValue)
            {
                return 0;
            }

            return ModelingArgumentReader.ToMeters(direction.DepthMm.Value);
        }

        /// <summary>
        /// Without a draft angle this returns 0, and the matching hasDraft flag is false, so the
        /// angle is not used.
        /// </summary>
        private static double GetDraftRadians(PartExtrudeRequest request)
        {
            if (!request.DraftAngleDegrees.HasValue)
            {
                return 0;
            }

            return ModelingArgumentReader.ToRadians(request.DraftAngleDegrees.Value);
        }
    }
}
