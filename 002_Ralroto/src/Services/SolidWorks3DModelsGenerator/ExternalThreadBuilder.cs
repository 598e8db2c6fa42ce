/*
 * Adds a threaded end to a generated SolidWorks part: after validating the definition, it places a
 * blind cosmetic thread and then a chamfer on the same circular edge. The edge is not passed in.
 * Each step finds it again by taking the first solid-body cylindrical face whose radius matches
 * ShankRadius, then the circular edge on that face whose center has the greatest X. Selection is
 * cleared before each select and after each feature, so no step relies on an earlier selection.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class ExternalThreadBuilder
    {
        /// <summary>
        /// Absolute tolerance, in model length units, when matching a cylinder radius to
        /// ShankRadius, e.g. 0.004 matches 0.0040005 but not 0.00401.
        /// </summary>
        private const double RadiusTolerance = 1E-06;

        public static void CreateThreadedEnd(
            ModelDoc2 model,
            ExternalThreadDefinition thread)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException(
                    "model", "[EXTTHREAD-001] Model is required to build a threaded end.");
            }

            if (thread == null)
            {
                throw new System.ArgumentNullException(
                    "thread", "[EXTTHREAD-002] Thread definition is required.");
            }

            thread.Validate();
            AddCosmeticThread(model, thread);
            CutEndChamfer(model, thread);
        }

        private static void AddCosmeticThread(
            ModelDoc2 model,
            ExternalThreadDefinition thread)
        {
            SelectEndEdge(model, thread.ShankRadius,
                "[EXTTHREAD-003] Failed to select the thread edge.");

            // The thread is blind, using MinorDiameter as its diameter and ThreadLength as its
            // length from the selected edge.
            Feature feature = model.FeatureManager.InsertCosmeticThread2(
                (short)swCosmeticThreadType_e.swApplyCosmeticThread_Blind,
                thread.MinorDiameter,
                thread.ThreadLength,
                thread.ThreadCallout);
            if (feature == null)
            {
                throw new System.InvalidOperationException(
                    "[EXTTHREAD-004] Failed to add the cosmetic thread designation.");
            }

            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, feature, "ThreadCosmetic");
        }

        private static void CutEndChamfer(
            ModelDoc2 model,
            ExternalThreadDefinition thread)
        {
            SelectEndEdge(model, thread.ShankRadius,
                "[EXTTHREAD-005] Failed to select the end edge for the chamfer.");

            // Distance-distance chamfer with EndChamfer on both legs, so the bevel is at 45°.
            Feature chamfer = model.FeatureManager.InsertFeatureChamfer(
                (int)swFeatureChamferOption_e.swFeatureChamferTangentPropagation,
                (int)swChamferType_e.swChamferDistanceDistance,
                thread.EndChamfer,
                0,
                thread.EndChamfer,
                0,
                0,
                0);
            if (chamfer == null)
            {
                throw new System.InvalidOperationException(
                    "[EXTTHREAD-006] Failed to chamfer the threaded end.");
            }

            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, chamfer, "EndChamfer");
        }

        internal static void SelectEndEdge(
            ModelDoc2 model, double shankRadius, string selectionError)
        {
            // A null edge means the matching cylinder had no circular edge; GetShankFace itself
            // throws when no body or cylinder matches.
            Edge endEdge = GetEndEdge(GetShankFace(model, shankRadius));
            if (endEdge == null)
            {
                throw new System.InvalidOperationException(
                    "[EXTTHREAD-007] The thread cylinder has no circular edge.");
            }

            model.ClearSelection2(true);
            // Select4 with false replaces the selection, and the ClearSelection2 before it leaves
            // only this edge selected for the following feature call.
            if (!((Entity)endEdge).Select4(false, null))
            {
                throw new System.InvalidOperationException(selectionError);
            }
        }

        private static Face2 GetShankFace(ModelDoc2 model, double shankRadius)
        {
            PartDoc partDoc = model as PartDoc;
            object[] bodies = partDoc == null ? null : partDoc.GetBodies2(
                (int)swBodyType_e.swSolidBody, true) as object[];
            if (bodies == null || bodies.Length == 0)
            {
                throw new System.InvalidOperationException(
                    "[EXTTHREAD-008] The generated part has no solid body.");
            }

            // Bodies are searched in order and the first face within tolerance is returned, so a
            // later cylinder of the same radius is never used.
            foreach (object b in bodies)
            {
                Body2 body = b as Body2;
                Face2 face = body == null ? null : GetCylindricalFace(body, shankRadius);
                if (face != null)
                {
                    return face;
                }
            }
            throw new System.InvalidOperationException(
                "[EXTTHREAD-009] The generated part has no thread cylinder.");
        }

        private static Face2 GetCylindricalFace(Body2 body, double radius)
        {
            object[] faces = body.GetFaces() as object[];
            if (faces == null)
            {
                return null;
            }

            foreach (object o in faces)
            {
                Face2 face = o as Face2;
                Surface surface = face == null ? null : face.GetSurface() as Surface;
                if (surface != null && surface.IsCylinder())
                {
                    // CylinderParams holds origin, axis and radius, so index 6 is the radius;
                    // shorter arrays are skipped.
                    double[] cylinder = surface.CylinderParams as double[];
                    if (cylinder != null && cylinder.Length >= 7 &&
                        System.Math.Abs(cylinder[6] - radius) <= RadiusTolerance)
                    {
                        return face;
                    }
                }
            }
            return null;
        }

        private static Edge GetEndEdge(Face2 face)
        {
            object[] edges = face.GetEdges() as object[];
            if (edges == null)
            {
                return null;
            }

            Edge endEdge = null;
            double greatestCenter = double.NegativeInfinity;
            foreach (object o in edges)
            {
                Edge edge = o as Edge;
                double center;
                // Strict greater-than keeps the first edge on ties; e.g. circle centers at X 0 and
                // 0.03 select the 0.03 edge.
                if (TryGetCircleAxisPosition(edge, out center) && center > greatestCenter)
                {
                    greatestCenter = center;
                    endEdge = edge;
                }
            }
            return endEdge;
        }

        private static bool TryGetCircleAxisPosition(Edge edge, out double position)
        {
            position = 0;
            Curve curve = edge == null ? null : edge.GetCurve() as Curve;
            if (curve == null || !curve.IsCircle())
            {
                return false;
            }

            double[] circle = curve.CircleParams as double[];
            if (circle == null || circle.Length < 7)
            {
                return false;
            }

            // CircleParams starts with the center point, so this is the center's X; non-circular
            // edges and short arrays return false and are ignored.
            position = circle[0];
            return true;
        }
    }
}
