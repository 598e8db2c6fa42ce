/*
 * Adds a cosmetic thread designation to a stud part by finding the end circle of the thread
 * cylinder and giving that edge to SolidWorks. AddCosmeticThread first has SelectThreadEdge make
 * the chosen edge the only selection, and InsertCosmeticThread2 then places the thread on it.
 * GetThreadEdge scans the solid-body edges from GetBodyEdges, and TryGetCirclePosition keeps only
 * circles of the thread radius whose axis lies along X.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class StudThreadBuilder
    {
        /// <summary>
        /// Absolute tolerance for comparing the circle radius and the axis X component with their
        /// expected values.
        /// </summary>
        private const double Tolerance = 0.000001;

        public static void AddCosmeticThread(ModelDoc2 model, StudGeometry geometry, StudThreadRegion region)
        {
            SelectThreadEdge(model, geometry.Radius, region.StartsAtNegativeEnd);

            var feature = model.FeatureManager.InsertCosmeticThread2(
                0,
                geometry.MinorDiameter,
                region.Length,
                geometry.ThreadCallout);
            if (feature == null)
            {
                throw new InvalidOperationException("[STUDTHREAD-001] Failed to add the cosmetic thread designation of the stud.");
            }

            // Clearing the selection before renaming leaves no edge selected for the next feature
            // call.
            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, feature, region.FeatureName);
        }

        private static void SelectThreadEdge(ModelDoc2 model, double radius, bool atNegativeEnd)
        {
            var edge = GetThreadEdge(model, radius, atNegativeEnd);
            // Clearing comes before the null check, so a failed search also leaves nothing
            // selected; Select4 with false then makes the edge the only selection.
            model.ClearSelection2(true);
            if (edge == null)
            {
                throw new InvalidOperationException("[STUDTHREAD-002] The circular edge of the thread cylinder at the stud end was not found.");
            }

            if (!((Entity)edge).Select4(false, null))
            {
                throw new InvalidOperationException("[STUDTHREAD-003] Failed to select the thread edge at the stud end.");
            }
        }

        private static Edge GetThreadEdge(ModelDoc2 model, double radius, bool atNegativeEnd)
        {
            Edge selectedEdge = null;
            // The starting 0.0 is never compared on its own, because the first matching edge is
            // always taken while selectedEdge is still null.
            double axisExtreme = 0.0;
            foreach (var edge in GetBodyEdges(model))
            {
                double axisPosition;
                if (!TryGetCirclePosition(edge, radius, out axisPosition))
                {
                    continue;
                }

                // Strict comparison keeps the earlier edge on a tie. With atNegativeEnd false,
                // positions 0.01, -0.02 and 0.03 first select 0.01, keep it against -0.02, then
                // switch to 0.03.
                var isBoundary = atNegativeEnd ? axisPosition < axisExtreme : axisPosition > axisExtreme;
                if (selectedEdge == null || isBoundary)
                {
                    selectedEdge = edge;
                    axisExtreme = axisPosition;
                }
            }

            // Null when no circle matches, which SelectThreadEdge reports as STUDTHREAD-002.
            return selectedEdge;
        }

        private static bool TryGetCirclePosition(Edge edge, double radius, out double position)
        {
            position = 0.0;
            var curve = edge == null ? null : edge.GetCurve() as Curve;
            if (curve == null || !curve.IsCircle())
            {
                return false;
            }

            var parameters = curve.CircleParams as double[];
            if (parameters == null || parameters.Length < 7)
            {
                return false;
            }

            // [x, y, z, axis i, axis j, axis k, radius]: only circles of the thread radius
            // whose axis runs along X are accepted.
            if (Math.Abs(parameters[6] - radius) > Tolerance || Math.Abs(Math.Abs(parameters[3]) - 1.0) > Tolerance)
            {
                return false;
            }

            // The X coordinate of the circle centre gives the circle's position along the stud
            // axis.
            position = parameters[0];
            return true;
        }

        private static IEnumerable<Edge> GetBodyEdges(ModelDoc2 model)
        {
            var partDoc = model as PartDoc;
            // A model that is not a part document has no bodies here, so the iterator yields
            // nothing and no thread edge is found.
            var bodies = partDoc == null ? null : partDoc.GetBodies2((int)swBodyType_e.swSolidBody, true) as object[];
            if (bodies == null)
            {
                yield break;
            }

            foreach (var rawBody in bodies)
            {
                var body = rawBody as Body2;
                var rawEdges = body == null ? null : body.GetEdges() as object[];
                if (rawEdges == null)
                {
                    continue;
                }

                foreach (var rawEdge in rawEdges)
                {
                    var edge = rawEdge as Edge;
                    if (edge != null)
                    {
                        yield return edge;
                    }
                }
            }
        }
    }
}
