/*
 * Adds a cosmetic thread to a bore in a generated SolidWorks part. Both public methods first pick
 * the cylindrical face with the smallest positive radius across all solid bodies. The through
 * version uses that face's first edge; the blind version uses the circular edge whose center is
 * closest to the origin. InsertCosmeticThread then selects that edge and inserts the feature,
 * clearing the selection before and after.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class InternalThreadBuilder
    {
        public static void AddCosmeticThread(
            ModelDoc2 model,
            double threadDiameter,
            double threadLength,
            string threadCallout)
        {
            Face2 boreFace = GetNarrowestBoreFace(model);
            object[] edges = boreFace.GetEdges() as object[];
            // edges has at least one item here, because SetNarrowestBoreFace only keeps faces with
            // a non-empty edge list; which edge is first follows the order GetEdges returns.
            InsertCosmeticThread(model, edges[0] as Edge, swCosmeticThreadType_e.swApplyCosmeticThread_ThroughFeature,
                threadDiameter, threadLength, threadCallout);
        }

        public static void AddBlindCosmeticThread(
            ModelDoc2 model,
            double threadDiameter,
            double threadLength,
            string threadCallout)
        {
            Face2 boreFace = GetNarrowestBoreFace(model);
            InsertCosmeticThread(model, GetEdgeNearestToOrigin(boreFace), swCosmeticThreadType_e.swApplyCosmeticThread_Blind,
                threadDiameter, threadLength, threadCallout);
        }

        private static void InsertCosmeticThread(
            ModelDoc2 model,
            Edge threadEdge,
            swCosmeticThreadType_e threadType,
            double threadDiameter,
            double threadLength,
            string threadCallout)
        {
            model.ClearSelection2(true);
            Entity entity = threadEdge as Entity;
            // A null edge, or one that does not cast to Entity or fails to select, ends in
            // INTTHREAD-001.
            if (entity == null || !entity.Select4(false, null))
            {
                throw new InvalidOperationException(
                    "[INTTHREAD-001] Failed to select the thread edge.");
            }

            Feature feature = model.FeatureManager.InsertCosmeticThread2(
                (short)threadType,
                threadDiameter,
                threadLength,
                threadCallout);
            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[INTTHREAD-002] Failed to add the cosmetic thread designation.");
            }

            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, feature, "ThreadCosmetic");
        }

        private static Face2 GetNarrowestBoreFace(ModelDoc2 model)
        {
            PartDoc partDoc = model as PartDoc;
            object[] bodies = partDoc == null
                ? null
                : partDoc.GetBodies2((int)swBodyType_e.swSolidBody, true) as object[];
            if (bodies == null || bodies.Length == 0)
            {
                throw new InvalidOperationException(
                    "[INTTHREAD-003] The generated part has no solid body.");
            }

            Face2 boreFace = null;
            // Starting at double.MaxValue lets the first positive radius replace it; boreFace and
            // boreRadius carry the best match across all bodies through ref.
            double boreRadius = double.MaxValue;
            foreach (object o in bodies)
            {
                Body2 body = o as Body2;
                if (body != null)
                {
                    SetNarrowestBoreFace(body, ref boreFace, ref boreRadius);
                }
            }

            if (boreFace == null)
            {
                throw new InvalidOperationException(
                    "[INTTHREAD-004] The generated part has no cylindrical thread face.");
            }

            return boreFace;
        }

        private static void SetNarrowestBoreFace(
            Body2 body, ref Face2 boreFace, ref double boreRadius)
        {
            object[] faces = body.GetFaces() as object[];
            if (faces == null)
            {
                return;
            }

            foreach (object o in faces)
            {
                Face2 face = o as Face2;
                Surface surface = face == null ? null : face.GetSurface() as Surface;
                if (surface != null && surface.IsCylinder())
                {
                    double radius = GetCylinderRadius(surface);
                    // Strict less-than keeps the first face on ties, and radius 0 marks unreadable
                    // params and is skipped; e.g. radii 0.005, 0.003, 0.003 keep the first 0.003
                    // face.
                    if (radius > 0 && radius < boreRadius)
                    {
                        object[] edges = face.GetEdges() as object[];
                        if (edges != null && edges.Length > 0)
                        {
                            boreFace = face;
                            boreRadius = radius;
                        }
                    }
                }
            }
        }

        private static double GetCylinderRadius(Surface surface)
        {
            double[] cylinder = surface.CylinderParams as double[];
            // Index 6 of CylinderParams is the radius, after the origin and axis triples.
            return cylinder == null || cylinder.Length < 7 ? 0 : cylinder[6];
        }

        private static Edge GetEdgeNearestToOrigin(Face2 bore)
        {
            // A null edge array becomes empty, so the method falls through to INTTHREAD-005.
            object[] edges = bore.GetEdges() as object[] ?? new object[0];
            Edge nearestEdge = null;
            double nearestDistance = double.MaxValue;
            foreach (object o in edges)
            {
                Edge edge = o as Edge;
                Curve curve = edge == null ? null : edge.GetCurve() as Curve;
                double[] circle = curve == null || !curve.IsCircle() ? null : curve.CircleParams as double[];
                if (circle != null && circle.Length >= 7)
                {
                    // Squared distance from the origin to the circle center; without the square
                    // root the ordering is the same, e.g. centers (0,0,0) and (0,0,-0.01) give 0
                    // and 0.0001, so the first wins.
                    double distance = circle[0] * circle[0] + circle[1] * circle[1] + circle[2] * circle[2];
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestEdge = edge;
                    }
                }
            }

            if (nearestEdge == null)
            {
                throw new InvalidOperationException(
                    "[INTTHREAD-005] The thread hole has no circular edge.");
            }
            return nearestEdge;
        }
    }
}
