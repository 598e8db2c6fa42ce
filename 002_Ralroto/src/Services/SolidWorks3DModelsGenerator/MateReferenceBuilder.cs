/*
 * Adds a mate reference named "Default" to a SolidWorks part so the part can be seated on a round
 * feature. AddSeatingReference chooses a path by the number of configurations. With none or one,
 * the reference goes straight onto the seating edge or cylinder faces found by
 * MateReferenceTopology, and falls back to a reference axis through the origin. With two or more,
 * it goes onto reference axis and plane features that are unsuppressed in every listed
 * configuration. MateReferenceSeating reads the seating geometry as coordinate arrays, and
 * MateReferenceGeometry matches those arrays against existing features within fixed tolerances.
 * Failures give a Trace warning and a null result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class MateReferenceBuilder
    {
        /// <summary>
        /// Every path passes this as the name argument of InsertMateReference2.
        /// </summary>
        private const string ReferenceName = "Default";

        /// <summary>
        /// Returns the new mate reference feature, or null on a null model, on a COMException from
        /// SolidWorks, or when no usable geometry or reference feature is found.
        /// </summary>
        public static Feature AddSeatingReference(ModelDoc2 model)
        {
            if (model == null) { return null; }
            try
            {
                string[] configurations = model.GetConfigurationNames() as string[];
                // A null name list is handled like a single configuration. An empty array is
                // passed on so the product-axis fallback still gets a list.
                if (configurations == null || configurations.Length < 2)
                {
                    return InsertSeatingReference(model, configurations ?? new string[0]);
                }
                // With two or more configurations the reference is anchored to reference features
                // checked against every listed configuration, rather than to the faces of the
                // active body.
                return InsertReferenceGeometryReference(model, configurations);
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                // Only COM failures are caught here; any other exception type thrown further down
                // reaches the caller.
                Trace.TraceWarning("[MATEREF-001] Failed to add the mate reference. " + exception.Message);
                return null;
            }
        }

        private static Feature InsertSeatingReference(ModelDoc2 model, string[] configurations)
        {
            // A null topology means the part has nothing for MateReferenceTopology to read, so the
            // search moves on to an existing axis through the origin.
            MateReferenceTopology topology = MateReferenceTopology.Read(model);
            if (topology == null) { return InsertProductAxisReference(model, configurations); }
            Edge seatingEdge = topology.GetSeatingEdge();
            // A seating edge takes priority; the cylinder and end faces are used only when no edge
            // is found.
            Feature reference = seatingEdge != null
                ? InsertEdgeReference(model, seatingEdge)
                : InsertFaceReference(model, topology);
            if (reference == null)
            {
                Trace.TraceWarning("[MATEREF-003] SolidWorks rejected the mate reference.");
            }
            return reference;
        }

        /// <summary>
        /// The edge is the only entity passed; every type, alignment and flip argument is 0 and
        /// both secondary and tertiary entities are null.
        /// </summary>
        private static Feature InsertEdgeReference(ModelDoc2 model, Edge seatingEdge)
        {
            return model.FeatureManager.InsertMateReference2(ReferenceName,
                (Entity)seatingEdge, 0, 0, false, null, 0, 0, false, null, 0, 0);
        }

        /// <summary>
        /// The cylinder gets a concentric constraint, and the largest end face, when present, a
        /// coincident one. Without a cylinder face nothing is inserted and null comes back.
        /// </summary>
        private static Feature InsertFaceReference(ModelDoc2 model, MateReferenceTopology topology)
        {
            Face2 cylinderFace = topology.GetSeatingCylinderFace();
            if (cylinderFace == null) { return null; }
            Face2 endFace = topology.GetLargestEndFace();
            // When the end face is missing, its entity slot is null and its type is 0, so the
            // reference has only the concentric constraint.
            return model.FeatureManager.InsertMateReference2(ReferenceName,
                (Entity)cylinderFace,
                (int)swMateReferenceType_e.swMateReferenceType_Concentric,
                0, false,
                endFace == null ? null : (Entity)endFace,
                endFace == null ? 0 : (int)swMateReferenceType_e.swMateReferenceType_Coincident,
                0, false, null, 0, 0);
        }

        private static Feature InsertProductAxisReference(ModelDoc2 model, string[] configurations)
        {
            // The first RefAxis feature that passes within 1e-7 of the origin and is unsuppressed
            // in all given configurations; with an empty list the suppression check covers no
            // configuration.
            Feature axis = MateReferenceGeometry.GetProductAxis(model, configurations);
            if (axis == null)
            {
                Trace.TraceWarning("[MATEREF-002] The part has neither a cylindrical face nor a product axis to seat a mate reference on.");
                return null;
            }
            // Passing a null plane makes InsertAxisPlaneReference add only the concentric
            // constraint on the axis.
            Feature reference = InsertAxisPlaneReference(model, axis, null);
            if (reference == null)
            {
                Trace.TraceWarning("[MATEREF-008] SolidWorks rejected the mate reference on the product axis.");
            }
            return reference;
        }

        private static Feature InsertReferenceGeometryReference(ModelDoc2 model, string[] configurations)
        {
            // Null only when neither the active configuration nor any other listed configuration
            // yields a seating edge or cylinder.
            MateReferenceSeating seating = MateReferenceSeating.Read(model, configurations);
            if (seating == null)
            {
                Trace.TraceWarning("[MATEREF-004] No configuration of the part has a cylindrical face to seat a mate reference on.");
                return null;
            }
            // Reuses a matching reference axis if one exists; otherwise tries to build one from
            // the base planes.
            Feature axis = MateReferenceGeometry.GetAxis(model, seating, configurations);
            if (axis == null)
            {
                Trace.TraceWarning("[MATEREF-005] The product axis is not found on the base planes; the mate reference is not added.");
                return null;
            }
            // An edge seating normally carries a face point and normal, so a plane is usually
            // required; a cylinder seating without a planar end face has none, and the axis alone
            // is used.
            Feature plane = seating.HasFace
                ? MateReferenceGeometry.GetPlane(model, seating, configurations)
                : null;
            // Refuses a partial reference: if the seating has a face but no plane matches it, no
            // reference is added.
            if (seating.HasFace && plane == null)
            {
                Trace.TraceWarning("[MATEREF-007] No reference plane lies on the seating face in every configuration; the mate reference is not added.");
                return null;
            }
            Feature reference = InsertAxisPlaneReference(model, axis, plane);
            if (reference == null)
            {
                Trace.TraceWarning("[MATEREF-006] SolidWorks rejected the mate reference on the reference axis and plane.");
            }
            return reference;
        }

        /// <summary>
        /// The axis takes a concentric constraint and the optional plane a coincident one; a null
        /// plane leaves the secondary slot empty with type 0.
        /// </summary>
        private static Feature InsertAxisPlaneReference(ModelDoc2 model, Feature axis, Feature plane)
        {
            return model.FeatureManager.InsertMateReference2(ReferenceName,
                (Entity)axis, (int)swMateReferenceType_e.swMateReferenceType_Concentric, 0, false,
                plane == null ? null : (Entity)plane,
                plane == null ? 0 : (int)swMateReferenceType_e.swMateReferenceType_Coincident,
                0, false, null, 0, 0);
        }
    }

    /// <summary>
    /// Value holder for the seating geometry, each array being three coordinates: a point and
    /// direction along the seating axis, and optionally a point and normal on the seating face.
    /// </summary>
    internal sealed class MateReferenceSeating
    {
        internal MateReferenceSeating(double[] axisPoint, double[] axisDirection, double[] facePoint, double[] faceNormal)
        {
            AxisPoint = axisPoint;
            AxisDirection = axisDirection;
            FacePoint = facePoint;
            FaceNormal = faceNormal;
        }

        public double[] AxisPoint { get; private set; }
        public double[] AxisDirection { get; private set; }
        public double[] FacePoint { get; private set; }
        public double[] FaceNormal { get; private set; }

        /// <summary>
        /// False for seatings read from a cylinder whose end face is missing or not planar, which
        /// makes the caller skip the plane lookup.
        /// </summary>
        public bool HasFace { get { return FacePoint != null && FaceNormal != null; } }

        /// <summary>
        /// Tries the active configuration first, then shows each other configuration in list order
        /// until one yields a seating. The finally block shows the original configuration again, so
        /// the model leaves in the configuration it arrived in whether a seating is found, none is,
        /// or an exception is thrown.
        /// </summary>
        public static MateReferenceSeating Read(ModelDoc2 model, IList<string> configurations)
        {
            MateReferenceSeating seating = ReadActive(model);
            if (seating != null) { return seating; }
            string activeName = model.ConfigurationManager.ActiveConfiguration == null
                ? null : model.ConfigurationManager.ActiveConfiguration.Name;
            try
            {
                foreach (string name in configurations)
                {
                    // The active configuration was already read by the first call, so it is
                    // skipped.
                    if (name == activeName) { continue; }
                    // A configuration that SolidWorks refuses to show is skipped rather than
                    // ending the search.
                    if (!model.ShowConfiguration2(name)) { continue; }
                    seating = ReadActive(model);
                    if (seating != null) { return seating; }
                }
                return null;
            }
            finally
            {
                // When no configuration was active, nothing is restored and the model stays in
                // whichever configuration was shown last.
                if (activeName != null) { model.ShowConfiguration2(activeName); }
            }
        }

        /// <summary>
        /// Reads the geometry of the configuration currently shown, preferring the seating edge
        /// over the cylinder and end faces, as InsertSeatingReference does.
        /// </summary>
        private static MateReferenceSeating ReadActive(ModelDoc2 model)
        {
            MateReferenceTopology topology = MateReferenceTopology.Read(model);
            if (topology == null) { return null; }
            Edge seatingEdge = topology.GetSeatingEdge();
            return seatingEdge != null
                ? FromEdge(seatingEdge)
                : FromFaces(topology.GetSeatingCylinderFace(), topology.GetLargestEndFace());
        }

        /// <summary>
        /// Uses the circle parameters of the edge curve: elements 0 to 2 are the centre and 3 to 5
        /// the axis direction. The centre serves both as axis point and face point. A non-circular
        /// edge gives null.
        /// </summary>
        private static MateReferenceSeating FromEdge(Edge edge)
        {
            Curve curve = edge.GetCurve() as Curve;
            double[] circle = curve != null && curve.IsCircle() ? curve.CircleParams as double[] : null;
            if (circle == null) { return null; }
            double[] center = new double[] { circle[0], circle[1], circle[2] };
            double[] normal = new double[] { circle[3], circle[4], circle[5] };
            Face2 planarFace = GetPlanarFace(edge);
            // The normal of an adjacent planar face is used when there is one; otherwise the
            // circle axis stands in as the face normal.
            return new MateReferenceSeating(center, normal, center,
                planarFace == null ? normal : planarFace.Normal as double[]);
        }

        /// <summary>
        /// Cylinder parameters give the axis origin (elements 0 to 2) and direction (3 to 5). The
        /// end face point comes from elements 3 to 5 of the plane parameters. Without a planar end
        /// face, the face point and normal stay null and HasFace is false.
        /// </summary>
        private static MateReferenceSeating FromFaces(Face2 cylinder, Face2 endFace)
        {
            double[] cylinderParams = cylinder == null
                ? null : ((Surface)cylinder.GetSurface()).CylinderParams as double[];
            if (cylinderParams == null) { return null; }
            double[] origin = new double[] { cylinderParams[0], cylinderParams[1], cylinderParams[2] };
            double[] axis = new double[] { cylinderParams[3], cylinderParams[4], cylinderParams[5] };
            double[] planeParams = endFace == null
                ? null : ((Surface)endFace.GetSurface()).PlaneParams as double[];
            double[] facePoint = planeParams == null
                ? null : new double[] { planeParams[3], planeParams[4], planeParams[5] };
            return new MateReferenceSeating(origin, axis, facePoint,
                planeParams == null ? null : endFace.Normal as double[]);
        }

        /// <summary>
        /// Returns the first of the edge's two adjacent faces whose surface is a plane, or null if
        /// neither is.
        /// </summary>
        private static Face2 GetPlanarFace(Edge edge)
        {
            object[] faces = edge.GetTwoAdjacentFaces2() as object[];
            if (faces == null) { return null; }
            foreach (object value in faces)
            {
                Face2 face = value as Face2;
                if (face != null && ((Surface)face.GetSurface()).IsPlane()) { return face; }
            }
            return null;
        }
    }

    /// <summary>
    /// Finds or builds reference features that line up with a seating. Lengths are compared within
    /// 1e-7, parallel directions within 1e-9 of a unit dot product, and perpendicular directions
    /// within 1e-6 of zero.
    /// </summary>
    internal static class MateReferenceGeometry
    {
        private const int BasePlaneCount = 3;
        private const double LengthTolerance = 1e-7;
        private const double ParallelTolerance = 1e-9;
        private const double PerpendicularTolerance = 1e-6;

        /// <summary>
        /// The ?? operator means a new axis is created only when no existing unsuppressed RefAxis
        /// matches.
        /// </summary>
        public static Feature GetAxis(ModelDoc2 model, MateReferenceSeating seating, IList<string> configurations)
        {
            return FindFeature(model, "RefAxis", configurations,
                delegate(Feature feature) { return IsSeatingAxis(feature, seating); })
                ?? CreateAxis(model, seating);
        }

        public static Feature GetProductAxis(ModelDoc2 model, IList<string> configurations)
        {
            return FindFeature(model, "RefAxis", configurations, IsThroughOrigin);
        }

        private static bool IsThroughOrigin(Feature feature)
        {
            AxisLine line = GetAxisLine(feature);
            // A zero vector stands for the model origin; the test passes when the origin lies
            // within LengthTolerance of the infinite line through the axis.
            return line != null && GetLineDistance(new double[3], line.Start, line.Direction) < LengthTolerance;
        }

        private static bool IsSeatingAxis(Feature feature, MateReferenceSeating seating)
        {
            AxisLine line = GetAxisLine(feature);
            // Either direction along the line counts, because IsParallel accepts antiparallel
            // vectors.
            return line != null
                && IsParallel(line.Direction, seating.AxisDirection)
                && GetLineDistance(seating.AxisPoint, line.Start, line.Direction) < LengthTolerance;
        }

        private static AxisLine GetAxisLine(Feature feature)
        {
            RefAxis axis = feature.GetSpecificFeature2() as RefAxis;
            double[] paramsValue = axis == null ? null : axis.GetRefAxisParams() as double[];
            if (paramsValue == null) { return null; }
            double[] start = new double[] { paramsValue[0], paramsValue[1], paramsValue[2] };
            double[] end = new double[] { paramsValue[3], paramsValue[4], paramsValue[5] };
            // The reference axis parameters are read as a start point followed by an end point;
            // the direction is their difference, not normalised.
            return new AxisLine(start, Subtract(end, start));
        }

        /// <summary>
        /// Keeps the base planes that contain the seating axis and inserts an axis through two of
        /// them. For example, an axis along (0,0,1) through the origin drops a plane with normal
        /// (0,0,1), since its dot product is 1, but keeps planes with normals (1,0,0) and (0,1,0),
        /// whose intersection is that axis. An axis lying in fewer than two base planes yields
        /// null.
        /// </summary>
        private static Feature CreateAxis(ModelDoc2 model, MateReferenceSeating seating)
        {
            List<Feature> planes = new List<Feature>();
            for (int index = 0; index < BasePlaneCount; index++)
            {
                Feature plane = ReferencePlaneSelector.GetReferencePlane(model, index);
                if (plane != null && ContainsAxis(plane, seating)) { planes.Add(plane); }
            }
            if (planes.Count < 2) { return null; }
            model.ClearSelection2(true);
            // The first plane replaces any selection and the second is appended, so InsertAxis2
            // sees exactly these two planes.
            if (!planes[0].Select2(false, 0) || !planes[1].Select2(true, 0)) { return null; }
            if (!model.InsertAxis2(true)) { return null; }
            Feature feature = model.Extension.GetLastFeatureAdded() as Feature;
            return feature == null ? null : NameAndHide(model, feature, "SeatingAxis");
        }

        private static bool ContainsAxis(Feature plane, MateReferenceSeating seating)
        {
            // A plane contains the line when its normal is perpendicular to the line direction and
            // the axis point lies on the plane.
            return Math.Abs(Dot(GetPlaneNormal(plane), Normalize(seating.AxisDirection))) < PerpendicularTolerance
                && Math.Abs(GetPlaneDistance(plane, seating.AxisPoint)) < LengthTolerance;
        }

        public static Feature GetPlane(ModelDoc2 model, MateReferenceSeating seating, IList<string> configurations)
        {
            // A plane matches when its normal is parallel or antiparallel to the face normal and
            // the face point lies within LengthTolerance of it.
            return FindFeature(model, "RefPlane", configurations, delegate(Feature feature)
            {
                return IsParallel(GetPlaneNormal(feature), seating.FaceNormal)
                    && Math.Abs(GetPlaneDistance(feature, seating.FacePoint)) < LengthTolerance;
            });
        }

        /// <summary>
        /// Walks the feature tree in order and returns the first feature of the given type name
        /// that is unsuppressed in every listed configuration and passes isMatch; null if none
        /// does.
        /// </summary>
        private static Feature FindFeature(ModelDoc2 model, string typeName, IList<string> configurations, Func<Feature, bool> isMatch)
        {
            // The configuration list is copied into a string array for the IsSuppressed2 call.
            string[] names = new List<string>(configurations).ToArray();
            for (Feature feature = model.FirstFeature() as Feature;
                feature != null;
                feature = feature.GetNextFeature() as Feature)
            {
                if (feature.GetTypeName2() != typeName
                    || IsSuppressedAnywhere(feature, names)
                    || !isMatch(feature))
                {
                    continue;
                }
                return feature;
            }
            return null;
        }

        private static bool IsSuppressedAnywhere(Feature feature, string[] configurations)
        {
            Array states = feature.IsSuppressed2((int)swInConfigurationOpts_e.swSpecifyConfiguration,
                configurations) as Array;
            // A missing state array counts as suppressed, so such features are never returned.
            if (states == null) { return true; }
            foreach (object value in states)
            {
                if (Convert.ToBoolean(value)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Renames the feature, then hides it by selecting it alone and blanking reference
        /// geometry. The feature is returned even when selection fails and it stays visible.
        /// </summary>
        private static Feature NameAndHide(ModelDoc2 model, Feature feature, string name)
        {
            SketchDefinitionTools.SetFeatureName(model, feature, name);
            model.ClearSelection2(true);
            if (feature.Select2(false, 0)) { model.BlankRefGeom(); }
            model.ClearSelection2(true);
            return feature;
        }

        private static double[] GetPlaneNormal(Feature plane)
        {
            double[] data = GetPlaneTransform(plane);
            // Elements 6 to 8 of the transform are used as the plane normal. A plane without a
            // transform gets a zero normal, which IsParallel always rejects.
            return data == null ? new double[3] : new double[] { data[6], data[7], data[8] };
        }

        private static double GetPlaneDistance(Feature plane, double[] point)
        {
            double[] data = GetPlaneTransform(plane);
            // double.MaxValue makes every tolerance comparison fail, so a plane with no transform
            // never matches by distance.
            if (data == null) { return double.MaxValue; }
            double[] translation = new double[] { data[9], data[10], data[11] };
            // Signed distance from the point to the plane along its unit normal, with elements 9
            // to 11 used as a point on the plane; callers compare its absolute value.
            return Dot(Normalize(GetPlaneNormal(plane)), Subtract(point, translation));
        }

        private static double[] GetPlaneTransform(Feature plane)
        {
            RefPlane data = plane.GetSpecificFeature2() as RefPlane;
            MathTransform transform = data == null ? null : data.Transform;
            return transform == null ? null : transform.ArrayData as double[];
        }

        /// <summary>
        /// Perpendicular distance from a point to an infinite line, by Pythagoras. For point
        /// (3,4,5), start (0,0,0) and direction (0,0,2): along is 5, the squared length is 50, and
        /// sqrt(50 - 25) gives 5. Math.Max keeps rounding from producing a negative under the root.
        /// </summary>
        private static double GetLineDistance(double[] point, double[] start, double[] direction)
        {
            double[] unit = Normalize(direction);
            double[] toPoint = Subtract(point, start);
            double along = Dot(toPoint, unit);
            return Math.Sqrt(Math.Max(0d, Dot(toPoint, toPoint) - along * along));
        }

        private static bool IsParallel(double[] first, double[] second)
        {
            // Compares the absolute dot product of the unit vectors with 1, so opposite directions
            // count as parallel; a zero vector gives 0 and is never parallel.
            return Math.Abs(Math.Abs(Dot(Normalize(first), Normalize(second))) - 1d) < ParallelTolerance;
        }

        private static double[] Normalize(double[] vector)
        {
            double length = Math.Sqrt(Dot(vector, vector));
            // A zero-length vector is returned as the same array, not a copy, instead of dividing
            // by zero.
            return length == 0d ? vector : new double[]
            {
                vector[0] / length, vector[1] / length, vector[2] / length
            };
        }

        private static double[] Subtract(double[] first, double[] second)
        {
            return new double[]
            {
                first[0] - second[0], first[1] - second[1], first[2] - second[2]
            };
        }

        private static double Dot(double[] first, double[] second)
        {
            return first[0] * second[0] + first[1] * second[1] + first[2] * second[2];
        }

        private sealed class AxisLine
        {
            public AxisLine(double[] start, double[] direction)
            {
                Start = start;
                Direction = direction;
            }

            public double[] Start { get; private set; }
            public double[] Direction { get; private set; }
        }
    }
}
