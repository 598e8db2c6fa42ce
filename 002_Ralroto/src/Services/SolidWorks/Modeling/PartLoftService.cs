/*
 * Creates boss or cut lofts from named profile sketches and optional guide curve sketches, or
 * deletes a loft by name. Create resolves every sketch name first, requires a body only for cuts,
 * then InsertLoft works out tangent reversals from the profile geometry before it selects
 * anything. Profiles are selected with mark 1, picked at a computed point where possible, and
 * guide curves with mark 2; then InsertProtrusionBlend2 or InsertCutBlend runs. A boss receives
 * the reversals in its insert call. A cut gets them afterwards through LoftFeatureData, and the
 * cut is deleted again if they cannot be applied.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>Creates and deletes boss and cut lofts on the active part document.</summary>
    internal sealed class PartLoftService
    {
        /// <summary>
        /// Selection marks that tell the loft call which selections are profiles and which are
        /// guide curves.
        /// </summary>
        private const int ProfileMark = 1;
        private const int GuideCurveMark = 2;
        /// <summary>
        /// Fixed values passed to the loft insert calls for both ends.
        /// </summary>
        private const double TessellationToleranceFactor = 1.0;
        private const double TangentLength = 1.0;

        /// <summary>
        /// Selection type used by SelectByID2 when a profile is picked at a point.
        /// </summary>
        private const string SketchSelectionType = "SKETCH";

        private static readonly string[] LoftTypeNames = { "Blend", "BlendCut" };

        /// <summary>Executes a loft action. Feature failures come back as readable messages.</summary>
        public PartSketchFeatureReport Execute(SldWorks application, PartLoftRequest request, out string error)
        {
            error = "";
            if (request == null)
            {
                error = "[PARTLOFT-001] Loft request is required.";
                return null;
            }

            try
            {
                return ExecuteRequest(application, request, out error);
            }
            catch (COMException comException)
            {
                error = "[PARTLOFT-002] SolidWorks could not complete the loft request. " + comException.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARTLOFT-003] Unable to read the active SolidWorks part.";
                return null;
            }
        }

        private static PartSketchFeatureReport ExecuteRequest(
            SldWorks application, PartLoftRequest request, out string error)
        {
            ModelingPartSession session = ModelingPartSession.TryOpen(application, out error);
            if (session == null)
            {
                return null;
            }

            if (!session.IsReadyForFeature(out error))
            {
                return null;
            }

            if (request.Action == PartFeatureAction.Delete)
            {
                return PartSketchFeatureTools.Delete(
                    session, request.Name, LoftTypeNames, "a loft", request.AreSketchesDeleted, out error);
            }

            return Create(session, request, out error);
        }

        private static PartSketchFeatureReport Create(
            ModelingPartSession session, PartLoftRequest request, out string error)
        {
            // Profiles are resolved before guide curves, and the first name that cannot be found
            // ends the request with its error.
            List<Feature> profiles = FindSketches(session.Document, request.Profiles, "profiles", out error);
            if (profiles == null)
            {
                return null;
            }

            // An empty name list yields an empty list, not null, so a loft without guide curves
            // carries on.
            List<Feature> guideCurves = FindSketches(session.Document, request.GuideCurves, "guide_curves", out error);
            if (guideCurves == null)
            {
                return null;
            }

            // Only a cut loft requires an existing solid body.
            if (!IsBodyAvailable(session, request, out error))
            {
                return null;
            }

            Feature feature = InsertLoft(session.Document, profiles, guideCurves, request, out error);
            if (feature == null)
            {
                return null;
            }

            ModelingFeatureTools.SetName(session.Document, feature, request.Name);
            PartSketchFeatureReport report = new PartSketchFeatureReport(
                PartSketchFeatureTools.CreateReport(session, PartFeatureAction.Create, ModelingFeatureTools.GetInfo(feature)));
            // The report lists the profiles in loft order, and keeps guide curves in a separate
            // list.
            foreach (Feature profile in profiles)
            {
                report.SketchNames.Add(profile.Name ?? "");
            }
            foreach (Feature guideCurve in guideCurves)
            {
                report.GuideCurveNames.Add(guideCurve.Name ?? "");
            }

            return report;
        }

        /// <summary>
        /// Resolves names in order into Feature objects. It returns null at the first name that
        /// cannot be found and keeps FindSketch's error. With no names it returns an empty list and
        /// leaves the error empty.
        /// </summary>
        private static List<Feature> FindSketches(
            ModelDoc2 document, IEnumerable<string> names, string argument, out string error)
        {
            error = "";
            List<Feature> sketches = new List<Feature>();
            foreach (string name in names)
            {
                Feature sketch = PartSketchFeatureTools.FindSketch(document, name, argument, true, out error);
                if (sketch == null)
                {
                    return null;
                }

                sketches.Add(sketch);
            }

            return sketches;
        }

        private static bool IsBodyAvailable(ModelingPartSession session, PartLoftRequest request, out string error)
        {
            error = "";
            if (request.Operation != PartFeatureOperation.Cut || PartSketchFeatureTools.HasSolidBody(session))
            {
                return true;
            }

            error = "[PARTLOFT-004] The part has no solid body yet. A cut loft needs an existing body: create a boss first.";
            return false;
        }

        private static Feature InsertLoft(
            ModelDoc2 document, List<Feature> profiles, List<Feature> guideCurves, PartLoftRequest request, out string error)
        {
            // Reversals depend only on geometry, so they are computed before the selection
            // changes. When a tangency is requested, this expects at least two profiles, because
            // it reads the second and the second-to-last profile.
            bool[] reversals = GetTangentReversals(profiles, request);
            document.ClearSelection2(true);
            // Guide curves are selected only if every profile was selected, so the error describes
            // the first selection that failed.
            bool selected = SelectProfiles(document, profiles, out error);
            if (selected)
            {
                selected = SelectGuideCurves(document, guideCurves, out error);
            }

            // A partial selection is cleared before returning, so it cannot leak into the next
            // action.
            if (!selected)
            {
                document.ClearSelection2(true);
                return null;
            }

            Feature feature = request.Operation == PartFeatureOperation.Boss
                ? InsertBoss(document.FeatureManager, request, reversals)
                : InsertCut(document.FeatureManager, request);
            document.ClearSelection2(true);
            if (feature == null)
            {
                error = "[PARTLOFT-005] SolidWorks did not create the "
                        + (request.Operation == PartFeatureOperation.Boss ? "boss" : "cut")
                        + " loft. Check that every profile is one closed contour on its own plane, that the profiles are"
                        + " listed in loft order and that every guide curve touches all profiles.";
                return null;
            }

            // A boss already received the reversals in its insert call. A cut must pass
            // SetCutTangentDirections, or it is discarded and null is returned.
            return request.Operation == PartFeatureOperation.Boss
                ? feature
                : SetCutTangentDirections(document, feature, request, reversals, out error) ? feature : null;
        }

        private static bool SetCutTangentDirections(
            ModelDoc2 document, Feature feature, PartLoftRequest request, bool[] reversals, out string error)
        {
            error = "";
            // With no tangency at either end there is no direction to correct.
            if (request.StartTangency == LoftTangency.None && request.EndTangency == LoftTangency.None)
            {
                return true;
            }

            // If the definition cannot be read as LoftFeatureData, the code goes straight to
            // deleting the cut.
            LoftFeatureData data = feature.GetDefinition() as LoftFeatureData;
            // When SolidWorks already set the directions as required, the definition is left
            // untouched.
            if (data != null && IsCutTangencyCorrect(data, request, reversals))
            {
                return true;
            }

            if (data != null)
            {
                // Both flags are written, even for an end without tangency, because
                // IsCutTangencyCorrect ignores such an end.
                data.ReverseStartTangentDirection = reversals[0];
                data.ReverseEndTangentDirection = reversals[1];
                if (feature.ModifyDefinition(data, document, null))
                {
                    return true;
                }
            }

            // The cut is removed so that no loft with a wrong tangency stays in the part. Trim
            // drops the trailing space when the delete produced no error text.
            string deleteError;
            ModelingFeatureTools.Delete(document, feature, false, out deleteError);
            error = ("[PARTLOFT-008] SolidWorks could not direct the tangency of the cut loft into the loft, so the"
                     + " cut was removed. Repeat without start_tangency and end_tangency. " + deleteError).Trim();
            return false;
        }

        private static bool IsCutTangencyCorrect(LoftFeatureData data, PartLoftRequest request, bool[] reversals)
        {
            // An end without tangency always counts as correct. For example, a start of
            // NormalToProfile, an end of None and reversals {true, false} pass whenever the start
            // flag is true.
            bool startIsCorrect = request.StartTangency == LoftTangency.None
                                  || data.ReverseStartTangentDirection == reversals[0];
            bool endIsCorrect = request.EndTangency == LoftTangency.None
                                || data.ReverseEndTangentDirection == reversals[1];
            return startIsCorrect && endIsCorrect;
        }

        private static bool SelectGuideCurves(ModelDoc2 document, List<Feature> guideCurves, out string error)
        {
            error = "";
            foreach (Feature guideCurve in guideCurves)
            {
                // Guide curves are appended to the selection with mark 2, after the profiles.
                if (!PartSketchFeatureTools.SelectSketch(document, guideCurve, true, GuideCurveMark))
                {
                    error = "[PARTLOFT-006] SolidWorks could not select the guide curve sketch '" + guideCurve.Name + "'.";
                    return false;
                }
            }

            return true;
        }

        private static Feature InsertBoss(FeatureManager manager, PartLoftRequest request, bool[] reversals)
        {
            // reversals[0] and reversals[1] go straight into the start and end tangent reversal
            // arguments.
            return manager.InsertProtrusionBlend2(
                request.IsClosed, false, false,
                TessellationToleranceFactor, GetTangencyCode(request.StartTangency), GetTangencyCode(request.EndTangency),
                TangentLength, TangentLength, reversals[0], reversals[1], false, 0, 0, 0,
                request.IsMergeResult, true, true, 0);
        }

        private static Feature InsertCut(FeatureManager manager, PartLoftRequest request)
        {
            // This call takes tangency types but no reversal flags, which is why cuts are
            // corrected afterwards.
            return manager.InsertCutBlend(
                request.IsClosed, false, false,
                TessellationToleranceFactor, GetTangencyCode(request.StartTangency), GetTangencyCode(request.EndTangency),
                false, 0, 0, 0, true, true);
        }

        /// <summary>
        /// Only NormalToProfile maps to a tangency; every other value becomes none.
        /// </summary>
        private static short GetTangencyCode(LoftTangency tangency)
        {
            return tangency == LoftTangency.NormalToProfile
                ? (short)swTangencyType_e.swTangencyNormalToProfile
                : (short)swTangencyType_e.swTangencyNone;
        }

        private static bool SelectProfiles(ModelDoc2 document, List<Feature> profiles, out string error)
        {
            error = "";
            // One reference direction, taken from the first profile, is used for every profile. If
            // the first profile is not a Sketch, the direction is null and every profile falls
            // back to plain selection.
            Sketch profile = profiles[0].GetSpecificFeature2() as Sketch;
            double[] direction = profile == null ? null : PartLoftProfileGeometry.GetReferenceDirection(profile);
            foreach (Feature sketch in profiles)
            {
                if (!SelectProfile(document, sketch, direction))
                {
                    error = "[PARTLOFT-007] SolidWorks could not select the profile sketch '" + sketch.Name + "'.";
                    return false;
                }
            }

            return true;
        }

        private static bool SelectProfile(ModelDoc2 document, Feature profile, double[] direction)
        {
            Sketch sketch = profile.GetSpecificFeature2() as Sketch;
            // 3D sketches, a missing direction or a missing pick point fall back to selecting the
            // whole sketch.
            double[] point = sketch == null || direction == null || sketch.Is3D()
                ? null
                : PartLoftProfileGeometry.GetPickPoint(sketch, direction);
            if (point == null)
            {
                return PartSketchFeatureTools.SelectSketch(document, profile, true, ProfileMark);
            }

            // Contour selection is switched off before the point pick, and this code does not
            // switch it back on.
            dynamic selectionManager = document.SelectionManager;
            selectionManager.EnableContourSelection = false;
            // Selects the sketch by name at the computed point, appended to the selection with the
            // profile mark.
            return document.Extension.SelectByID2(profile.Name, SketchSelectionType, point[0], point[1], point[2], true, ProfileMark, null, 0);
        }

        private static bool[] GetTangentReversals(List<Feature> profiles, PartLoftRequest request)
        {
            int lastIndex = profiles.Count - 1;
            // The start profile is compared with the second profile, and the end profile with the
            // one before it. For profiles A, B, C, the start uses the side of B relative to A and
            // is reversed when that value is positive. The end uses B relative to C and is
            // reversed when it is negative.
            bool reverseStart = request.StartTangency == LoftTangency.NormalToProfile
                                && GetNeighborSide(profiles[0], profiles[1]) > 0;
            bool reverseEnd = request.EndTangency == LoftTangency.NormalToProfile
                              && GetNeighborSide(profiles[lastIndex], profiles[lastIndex - 1]) < 0;
            return new[] { reverseStart, reverseEnd };
        }

        private static double GetNeighborSide(Feature profile, Feature neighbor)
        {
            return PartLoftProfileGeometry.GetNeighborSide(
                profile.GetSpecificFeature2() as Sketch, neighbor.GetSpecificFeature2() as Sketch);
        }
    }
}
