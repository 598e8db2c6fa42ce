/*
 * Fillets the straight edges of a part's first solid body that run parallel to a given extrusion
 * direction and sit at a real corner, meaning the two faces that meet there are not tangent.
 * FilletContourCorners checks its arguments first. SelectCornerEdges then walks the body's edges
 * and adds each qualifying edge to the selection under one shared mark. CreateFillet then turns
 * that selection into a single fillet of the given radius. Both the direction test and the
 * tangency test use the same cosine threshold. The selection is cleared before edges are chosen
 * and again after the feature is named.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class ContourCornerFilletBuilder
    {
        /// <summary>
        /// Mark carried by the shared SelectData onto every corner edge this class selects.
        /// </summary>
        private const int FilletEdgeSelectionMark = 1;
        /// <summary>
        /// Two vectors count as parallel when the absolute cosine between them is at least 0.9999,
        /// which is within about 0.81 degrees. Opposite directions also pass.
        /// </summary>
        private const double ParallelCosine = 0.9999;

        public static Feature FilletContourCorners(
            ModelDoc2 model,
            double[] extrusionDirection,
            double radius,
            string featureName)
        {
            ValidateArguments(model, extrusionDirection, radius);
            // Must run before CreateFillet, because the fillet is built from the edges selected
            // here. A body with no qualifying edge ends in CORNERFILLET-004.
            int edgeCount = SelectCornerEdges(model, extrusionDirection);
            if (edgeCount == 0)
            {
                throw new InvalidOperationException(
                    "[CORNERFILLET-004] The extruded contour has no corner edges to fillet.");
            }

            Feature feature = CreateFillet(model, radius);
            SketchDefinitionTools.SetFeatureName(model, feature, featureName);
            // Leaves the document with an empty selection once the fillet is named.
            model.ClearSelection2(true);
            return feature;
        }

        private static void ValidateArguments(ModelDoc2 model, double[] extrusionDirection, double radius)
        {
            if (model == null)
            {
                throw new ArgumentNullException(
                    "model",
                    "[CORNERFILLET-001] Model is required to fillet contour corners.");
            }

            if (extrusionDirection == null || extrusionDirection.Length < 3)
            {
                throw new ArgumentException(
                    "[CORNERFILLET-002] Extrusion direction must have three components.",
                    "extrusionDirection");
            }

            if (radius <= 0)
            {
                throw new ArgumentException(
                    "[CORNERFILLET-003] Fillet radius must be greater than zero.",
                    "radius");
            }
        }

        private static Feature CreateFillet(ModelDoc2 model, double radius)
        {
            const int filletOptions = 194;
            Feature feature = model.FeatureManager.FeatureFillet3(
                filletOptions,
                radius,
                0,
                0,
                0,
                0,
                0,
                null,
                null,
                null,
                null,
                null,
                null,
                null) as Feature;

            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[CORNERFILLET-005] Failed to fillet the contour corners.");
            }

            return feature;
        }

        private static int SelectCornerEdges(ModelDoc2 model, double[] extrusionDirection)
        {
            // A null edge list is replaced by an empty array in the loop below. Selecting nothing
            // gives a count of zero, which the caller rejects.
            object[] edges = GetSolidBody(model).GetEdges() as object[];
            SelectData selectData = ((dynamic)model.SelectionManager).CreateSelectData();
            selectData.Mark = FilletEdgeSelectionMark;
            // Clears the selection first so that only corner edges found below end up in it;
            // Select4 is called with append set to true.
            model.ClearSelection2(true);

            int selectedEdgeCount = 0;
            foreach (object item in edges ?? new object[0])
            {
                Edge edge = item as Edge;
                if (edge == null || !IsCornerEdge(edge, extrusionDirection))
                {
                    continue;
                }

                // If one selection fails, the method throws at once, and any edges selected before
                // it stay selected.
                if (!((Entity)edge).Select4(true, selectData))
                {
                    throw new InvalidOperationException(
                        "[CORNERFILLET-006] Failed to select a contour corner edge.");
                }

                selectedEdgeCount++;
            }

            return selectedEdgeCount;
        }

        private static Body2 GetSolidBody(ModelDoc2 model)
        {
            PartDoc part = model as PartDoc;
            // A document that is not a part, and a part with no solid body, both end in
            // CORNERFILLET-007. Only the first solid body is examined; any others are ignored.
            object[] bodies = part == null
                ? null
                : part.GetBodies2((int)swBodyType_e.swSolidBody, true) as object[];
            Body2 body = bodies == null || bodies.Length == 0
                ? null
                : bodies[0] as Body2;
            if (body == null)
            {
                throw new InvalidOperationException(
                    "[CORNERFILLET-007] The part has no solid body to fillet.");
            }

            return body;
        }

        private static bool IsCornerEdge(Edge edge, double[] extrusionDirection)
        {
            if (!IsAlongDirection(edge, extrusionDirection))
            {
                return false;
            }

            // A line parallel to the direction is still rejected when its faces meet tangentially,
            // for example where a straight side of the contour runs smoothly into an arc.
            return !IsTangentTransition(edge);
        }

        private static bool IsAlongDirection(Edge edge, double[] direction)
        {
            Curve curve = edge.GetCurve() as Curve;
            if (curve == null || !curve.IsLine())
            {
                return false;
            }

            double[] lineParams = curve.LineParams as double[];
            if (lineParams == null || lineParams.Length < 6)
            {
                return false;
            }

            // LineParams holds a root point followed by a direction; elements 3 to 5 are the
            // direction, and its length does not matter to IsParallel.
            double[] edgeDirection = new double[] { lineParams[3], lineParams[4], lineParams[5] };
            return IsParallel(edgeDirection, direction);
        }

        private static bool IsTangentTransition(Edge edge)
        {
            object[] faces = edge.GetTwoAdjacentFaces2() as object[];
            Vertex startVertex = edge.GetStartVertex() as Vertex;
            double[] vertexPoint = startVertex == null ? null : startVertex.GetPoint() as double[];
            // An edge without two faces or a start point is treated as non-tangent, so it still
            // counts as a corner.
            if (faces == null || faces.Length < 2 || vertexPoint == null)
            {
                return false;
            }

            // Both normals are evaluated at the edge's start vertex only.
            double[] firstNormal = GetSurfaceNormal(faces[0] as Face2, vertexPoint);
            double[] secondNormal = GetSurfaceNormal(faces[1] as Face2, vertexPoint);
            if (firstNormal == null || secondNormal == null)
            {
                return false;
            }

            return IsParallel(firstNormal, secondNormal);
        }

        private static double[] GetSurfaceNormal(Face2 face, double[] point)
        {
            Surface surface = face == null ? null : face.GetSurface() as Surface;
            // Only the first three values returned by EvaluateAtPoint are kept, as the normal.
            double[] normal = surface == null
                ? null
                : surface.EvaluateAtPoint(point[0], point[1], point[2]) as double[];
            if (normal == null || normal.Length < 3)
            {
                return null;
            }

            return new double[] { normal[0], normal[1], normal[2] };
        }

        private static bool IsParallel(double[] first, double[] second)
        {
            double denominator = GetLength(first) * GetLength(second);
            // A zero-length vector makes the denominator zero, so it is never reported as
            // parallel.
            if (denominator <= 0)
            {
                return false;
            }

            double dotProduct = first[0] * second[0] + first[1] * second[1] + first[2] * second[2];
            // Example: edge direction (0,0,2) against extrusion (0,0,-1) gives |dot| = 2 and
            // denominator 2, so the ratio is 1 and the vectors are parallel; the sign of the dot
            // product is ignored.
            return Math.Abs(dotProduct) / denominator >= ParallelCosine;
        }

        private static double GetLength(double[] vector)
        {
            return Math.Sqrt(vector[0] * vector[0] + vector[1] * vector[1] + vector[2] * vector[2]);
        }
    }
}
