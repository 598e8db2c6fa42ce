/*
 * Converts sketch coordinates to model space and adds sketch relations and dimensions to nut
 * sketches through the SolidWorks API. GetModelLocation maps a point of the active sketch to model
 * coordinates. FindPiercingEdge uses it to place one point on the sketch plane and one just off
 * it, then scans the part's solid-body edges for one passing through the sketch point;
 * AddBodyEdgePierce ties the point to that edge. The pierce and dimension helpers clear the
 * selection and rebuild it in a fixed order before adding the relation or dimension.
 * GetAngleTextPoint is pure geometry and needs no open document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;

    /// <summary>
    /// Sketch helpers for nut models.
    /// </summary>
    internal static class NutSketchTools
    {
        /// <summary>
        /// This relation name is passed to SketchAddConstraints and acts on the current selection
        /// of point, then edge.
        /// </summary>
        private const string PierceRelation = "sgATPIERCE";

        // On-face boundary tolerance and piercing probe offset, in metres.
        private const double EdgeTolerance = 0.0000001;
        /// <summary>
        /// This is 0.1 mm off the sketch plane; FindPiercingEdge uses it to filter edges.
        /// </summary>
        private const double PierceProbeStep = 0.0001;

        /// <summary>
        /// Returns the model coordinates of a local sketch point.
        /// </summary>
        public static double[] GetModelLocation(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            double x,
            double y)
        {
            // z is 0, so the point lies in the sketch plane.
            return GetModelLocation(application, model, x, y, 0.0);
        }

        private static double[] GetModelLocation(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            double x,
            double y,
            double z)
        {
            SolidWorks.Interop.sldworks.MathUtility math =
                application.GetMathUtility() as SolidWorks.Interop.sldworks.MathUtility;
            // An active sketch is required; without one, the chain yields null and the call throws
            // NUTSKETCH-001.
            SolidWorks.Interop.sldworks.Sketch sketch = model.SketchManager.ActiveSketch;
            SolidWorks.Interop.sldworks.MathTransform sketchToModel =
                sketch == null ? null : sketch.ModelToSketchTransform;
            // The point is multiplied by the inverse of the sketch's ModelToSketchTransform, which
            // takes it from sketch space to model space. z is measured along the sketch normal.
            SolidWorks.Interop.sldworks.MathTransform modelToSketch = sketchToModel == null
                ? null
                : sketchToModel.Inverse() as SolidWorks.Interop.sldworks.MathTransform;
            SolidWorks.Interop.sldworks.MathPoint point = math == null
                ? null
                : math.CreatePoint(new double[] { x, y, z }) as SolidWorks.Interop.sldworks.MathPoint;
            SolidWorks.Interop.sldworks.MathPoint modelPoint = point == null || modelToSketch == null
                ? null
                : point.MultiplyTransform(modelToSketch) as SolidWorks.Interop.sldworks.MathPoint;
            double[] coordinates = modelPoint == null
                ? null
                : modelPoint.ArrayData as double[];

            if (coordinates == null || coordinates.Length < 3)
            {
                throw new InvalidOperationException(
                    "[NUTSKETCH-001] Failed to convert a sketch point to model coordinates.");
            }

            // Only the first three values are copied, into a new array.
            return new double[] { coordinates[0], coordinates[1], coordinates[2] };
        }

        /// <summary>
        /// Constrains the sketch point to the body edge that pierces the
        /// sketch plane at it (SolidWorks Pierce relation).
        /// </summary>
        /// <param name="application">SOLIDWORKS application.</param>
        /// <param name="model">Active document.</param>
        /// <param name="point">Sketch point, selected as the pierced entity.</param>
        public static void AddBodyEdgePierce(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchPoint point)
        {
            SolidWorks.Interop.sldworks.Entity edge =
                FindPiercingEdge(application, model, point) as SolidWorks.Interop.sldworks.Entity;
            // Any leftover selection is cleared before the relation's own selection is built.
            model.ClearSelection2(true);

            if (edge == null)
            {
                Trace.TraceWarning(
                    "[NUTSKETCH-002] No body edge pierces the sketch plane at the sketch point, so the point stays free.");
                return;
            }

            // The point goes first and replaces the selection, then the edge is appended. If the
            // edge cannot be selected, the partial selection is cleared and no relation is added.
            SketchConstraintBuilder.SelectPoint(point, false);
            if (!edge.Select4(true, null))
            {
                model.ClearSelection2(true);

                Trace.TraceWarning(
                    "[NUTSKETCH-003] SolidWorks did not select the body edge for the pierce relation, so the point stays free.");
                return;
            }

            model.SketchAddConstraints(PierceRelation);
            model.ClearSelection2(true);
        }

        private static SolidWorks.Interop.sldworks.Edge FindPiercingEdge(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchPoint point)
        {
            // This computes two model points: the sketch point itself, and one PierceProbeStep
            // away along the sketch normal on its positive side.
            double[] atPlane = GetModelLocation(application, model, point.X, point.Y, 0.0);
            double[] atProbe = GetModelLocation(
                application,
                model,
                point.X,
                point.Y,
                PierceProbeStep);

            foreach (SolidWorks.Interop.sldworks.Edge edge in GetBodyEdges(model))
            {
                // The edge must pass within 1e-7 m of the point and come within half a step of the
                // probe. A straight edge at angle α from the normal lies step × sin α from the
                // probe, so only edges within 30° of the normal that reach the positive side pass.
                // An edge lying in the plane is a full 0.0001 away and fails.
                if (GetDistance(edge, atPlane) <= EdgeTolerance &&
                    GetDistance(edge, atProbe) <= PierceProbeStep * 0.5)
                {
                    // The first matching edge in body and edge order is returned.
                    return edge;
                }
            }

            return null;
        }

        private static IEnumerable<SolidWorks.Interop.sldworks.Edge> GetBodyEdges(
            SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            // Non-part documents give no bodies, so no edge is found and the point stays free.
            SolidWorks.Interop.sldworks.PartDoc part = model as SolidWorks.Interop.sldworks.PartDoc;
            object[] bodies = part == null
                ? null
                : part.GetBodies2((int)SolidWorks.Interop.swconst.swBodyType_e.swSolidBody, true) as object[];
            if (bodies == null)
            {
                yield break;
            }

            foreach (object item in bodies)
            {
                SolidWorks.Interop.sldworks.Body2 body = item as SolidWorks.Interop.sldworks.Body2;
                object[] rawEdges = body == null ? null : body.GetEdges() as object[];
                if (rawEdges == null)
                {
                    continue;
                }

                foreach (object rawEdge in rawEdges)
                {
                    // Only items that are Edge objects are yielded, and they are produced lazily
                    // as the caller iterates.
                    if (rawEdge is SolidWorks.Interop.sldworks.Edge)
                    {
                        yield return (SolidWorks.Interop.sldworks.Edge)rawEdge;
                    }
                }
            }
        }

        private static double GetDistance(SolidWorks.Interop.sldworks.Edge edge, double[] location)
        {
            double[] closest = edge.GetClosestPointOn(location[0], location[1], location[2]) as double[];
            if (closest == null || closest.Length < 3)
            {
                // An edge with no closest point counts as infinitely far away, so it never
                // matches.
                return double.MaxValue;
            }

            double deltaX = closest[0] - location[0];
            double deltaY = closest[1] - location[1];
            double deltaZ = closest[2] - location[2];
            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);
        }

        /// <summary>
        /// Adds a dimension to the chosen segments.
        /// </summary>
        public static void AddSegmentsDimension(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            double textX,
            double textY,
            string name,
            params SolidWorks.Interop.sldworks.SketchSegment[] segments)
        {
            // The text position is computed from the active sketch before the selection is
            // replaced.
            double[] text = GetModelLocation(application, model, textX, textY);
            model.ClearSelection2(true);

            for (int index = 0; index < segments.Length; index++)
            {
                // The first segment replaces any selection and the rest are appended, so the
                // dimension applies to all given segments in order.
                SketchConstraintBuilder.SelectSegment(segments[index], index > 0);
            }

            SketchConstraintBuilder.AddSelectionDimension(model, text, name);
        }

        /// <summary>
        /// Places an angle dimension text at the radius around the angle vertex.
        /// The text must sit inside the angle: SolidWorks picks the non-reflex
        /// angle between the two rays, so text outside the enclosed sector
        /// dimensions the complementary angle by mistake.
        /// </summary>
        internal static double[] GetAngleTextPoint(
            double vertexX,
            double vertexY,
            double firstRayX,
            double firstRayY,
            double secondRayX,
            double secondRayY,
            double distance)
        {
            // Both rays are normalised before they are added, so a longer ray does not pull the
            // bisector toward itself.
            double[] first = GetUnitVector(firstRayX, firstRayY);
            double[] second = GetUnitVector(secondRayX, secondRayY);
            // For example, vertex (0,0), rays (1,0) and (0,1) and distance 0.01 give the bisector
            // (0.7071, 0.7071) and text at (0.00707, 0.00707). Opposite rays sum to zero and make
            // GetUnitVector throw.
            double[] bisector = GetUnitVector(first[0] + second[0], first[1] + second[1]);
            return new double[]
            {
                vertexX + bisector[0] * distance,
                vertexY + bisector[1] * distance
            };
        }

        private static double[] GetUnitVector(double x, double y)
        {
            double length = Math.Sqrt(x * x + y * y);
            // This guards the division below; a zero ray, or the zero sum of two opposite rays, is
            // rejected.
            if (length <= 0.0)
            {
                throw new ArgumentException(
                    "[NUTSKETCH-004] An angle ray direction must not be zero.");
            }

            return new[] { x / length, y / length };
        }
    }
}
