using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Resolves SOLIDWORKS edge and face topology for one rotated thread.
    /// </summary>
    internal static class ThreadFaceGeometry
    {
        /// <summary>
        /// The number of circular edge parameters required for location and size.
        /// </summary>
        private const int CircleParameterCount = 7;

        /// <summary>
        /// The number of values stored for one point.
        /// </summary>
        private const int PointValueCount = 3;

        /// <summary>
        /// The accepted geometric position tolerance in metres.
        /// </summary>
        private const double PositionTolerance = 0.000001;

        /// <summary>
        /// The accepted positional tolerance for a planar end face in metres.
        /// </summary>
        private const double EndTolerance = 0.00001;

        /// <summary>
        /// Gets the circle parameters from a circular edge.
        /// </summary>
        public static double[] GetCircleParameters(SolidWorks.Interop.sldworks.Edge edge)
        {
            // Lines, splines and missing edges all yield null, so callers can test a single
            // result.
            SolidWorks.Interop.sldworks.Curve curve = edge == null ? null : edge.GetCurve() as SolidWorks.Interop.sldworks.Curve;
            if (curve == null || !curve.IsCircle())
            {
                return null;
            }

            object parameters = curve.CircleParams;
            double[] values = parameters as double[];
            // At least 7 values are required because callers read the centre from indices 0 to 2
            // and the radius from index 6.
            return values != null && values.Length >= CircleParameterCount ? values : null;
        }

        /// <summary>
        /// Finds the circular edge at the requested position and radius.
        /// </summary>
        public static SolidWorks.Interop.sldworks.Edge GetCircularEdge(SolidWorks.Interop.sldworks.Face2 face, Vector3 center, double radius)
        {
            object edgesValue = face == null ? null : face.GetEdges();
            object[] edges = edgesValue as object[];
            if (edges == null)
            {
                return null;
            }

            foreach (object edgeValue in edges)
            {
                SolidWorks.Interop.sldworks.Edge edge = edgeValue as SolidWorks.Interop.sldworks.Edge;
                double[] parameters = GetCircleParameters(edge);
                if (parameters != null &&
                    IsSamePosition(new Vector3(parameters[0], parameters[1], parameters[2]), center) &&
                    (radius <= 0 || IsSameLength(parameters[6], radius)))
                {
                    return GetSafeEdge(edge);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the current edge instance when SOLIDWORKS returns a proxy.
        /// </summary>
        public static SolidWorks.Interop.sldworks.Edge GetSafeEdge(SolidWorks.Interop.sldworks.Edge edge)
        {
            SolidWorks.Interop.sldworks.Entity entity = edge as SolidWorks.Interop.sldworks.Entity;
            // Returns null when the edge is null or cannot be cast to Entity.
            return entity == null ? null : entity.GetSafeEntity() as SolidWorks.Interop.sldworks.Edge;
        }

        /// <summary>
        /// Detects a cylindrical face.
        /// </summary>
        public static bool IsCylindrical(SolidWorks.Interop.sldworks.Face2 face)
        {
            SolidWorks.Interop.sldworks.Surface surface = face == null ? null : face.GetSurface() as SolidWorks.Interop.sldworks.Surface;
            return surface != null && surface.IsCylinder();
        }

        /// <summary>
        /// Gets the cylindrical face bordered by a circular edge.
        /// </summary>
        public static SolidWorks.Interop.sldworks.Face2 GetCylindricalFace(SolidWorks.Interop.sldworks.Edge edge)
        {
            object facesValue = edge == null ? null : edge.GetTwoAdjacentFaces2();
            object[] faces = facesValue as object[];
            if (faces == null)
            {
                return null;
            }

            foreach (object faceValue in faces)
            {
                SolidWorks.Interop.sldworks.Face2 face = faceValue as SolidWorks.Interop.sldworks.Face2;
                if (IsCylindrical(face))
                {
                    return face;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the axial span of one cylindrical face.
        /// </summary>
        public static double GetCylinderLength(SolidWorks.Interop.sldworks.Face2 cylinder, Vector3 axis)
        {
            double start;
            double end;
            // A face without usable edges reports a length of 0 rather than failing.
            return TryGetAxialRange(cylinder, axis, out start, out end) ? end - start : 0;
        }

        /// <summary>
        /// Gets the axial interval covered by one face.
        /// </summary>
        public static bool TryGetAxialRange(
            SolidWorks.Interop.sldworks.Face2 face,
            Vector3 axis,
            out double start,
            out double end)
        {
            // These start as the opposite extremes, so start <= end only becomes true once at
            // least one edge vertex has been read.
            start = double.MaxValue;
            end = double.MinValue;
            object edgesValue = face == null ? null : face.GetEdges();
            object[] edges = edgesValue as object[];
            if (edges == null)
            {
                return false;
            }

            foreach (object edgeValue in edges)
            {
                SolidWorks.Interop.sldworks.Edge edge = edgeValue as SolidWorks.Interop.sldworks.Edge;
                SolidWorks.Interop.sldworks.CurveParamData parameters = edge == null ? null : edge.GetCurveParams3();
                if (parameters != null)
                {
                    // Only edge end points are projected. A closed circular edge contributes its
                    // seam point, which still lies at its axial position.
                    SetAxialRange(parameters.StartPoint, axis, ref start, ref end);
                    SetAxialRange(parameters.EndPoint, axis, ref start, ref end);
                }
            }

            return start <= end;
        }

        /// <summary>
        /// Expands the range by one SOLIDWORKS parameter-vertex value.
        /// </summary>
        private static void SetAxialRange(
            object pointValues,
            Vector3 axis,
            ref double start,
            ref double end)
        {
            double[] values = pointValues as double[];
            if (values == null || values.Length < PointValueCount)
            {
                return;
            }

            // This is the projection onto the axis; the axis is expected to be unit length for the
            // result to be a distance in metres.
            double position = Vector3.GetDotProduct(new Vector3(values[0], values[1], values[2]), axis);
            if (position < start)
            {
                start = position;
            }

            if (position > end)
            {
                end = position;
            }
        }

        /// <summary>
        /// Finds the planar end face bounded by a circular cylinder start edge.
        /// </summary>
        public static SolidWorks.Interop.sldworks.Face2 GetEndFace(
            SolidWorks.Interop.sldworks.Edge startEdge,
            Vector3 endCenter)
        {
            SolidWorks.Interop.sldworks.Face2 cylinder = GetCylindricalFace(startEdge);
            object edgesValue = cylinder == null ? null : cylinder.GetEdges();
            object[] edges = edgesValue as object[];
            if (edges == null)
            {
                return null;
            }

            foreach (object edgeValue in edges)
            {
                SolidWorks.Interop.sldworks.Edge edge = edgeValue as SolidWorks.Interop.sldworks.Edge;
                // A radius of 0 accepts a circle of any size centred at the end, within the looser
                // end tolerance.
                if (IsCircleAtEnd(edge, endCenter, 0.0))
                {
                    // A circular edge at the end may border a non-planar face, so the search
                    // continues to the next edge.
                    SolidWorks.Interop.sldworks.Face2 endFace = GetPlanarFace(edge);
                    if (endFace != null)
                    {
                        return endFace;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the planar face bordered by one circular edge.
        /// </summary>
        public static SolidWorks.Interop.sldworks.Face2 GetPlanarFace(SolidWorks.Interop.sldworks.Edge edge)
        {
            object facesValue = edge == null ? null : edge.GetTwoAdjacentFaces2();
            object[] faces = facesValue as object[];
            if (faces == null)
            {
                return null;
            }

            foreach (object faceValue in faces)
            {
                SolidWorks.Interop.sldworks.Face2 face = faceValue as SolidWorks.Interop.sldworks.Face2;
                SolidWorks.Interop.sldworks.Surface surface = face == null ? null : face.GetSurface() as SolidWorks.Interop.sldworks.Surface;
                if (surface != null && surface.IsPlane())
                {
                    return GetSafeFace(face);
                }
            }

            return null;
        }

        /// <summary>
        /// Detects an open end by the planar loop orientation.
        /// </summary>
        public static bool IsOpenEnd(SolidWorks.Interop.sldworks.Face2 endFace, Vector3 endCenter, double radius, bool isInternal)
        {
            // A missing face or loop list counts as a closed end.
            object loopsValue = endFace == null ? null : endFace.GetLoops();
            object[] loops = loopsValue as object[];
            if (loops == null)
            {
                return false;
            }

            foreach (object loopValue in loops)
            {
                SolidWorks.Interop.sldworks.Loop2 loop = loopValue as SolidWorks.Interop.sldworks.Loop2;
                if (loop != null && HasCylinderEdge(loop, endCenter, radius))
                {
                    // On an open end, an external thread's edge lies on the outer loop and an
                    // internal thread's edge lies on an inner loop. Any other combination means
                    // the end is closed.
                    return loop.IsOuter() == !isInternal;
                }
            }

            return false;
        }

        /// <summary>
        /// Detects a loop holding the circular cylinder edge at the end.
        /// </summary>
        private static bool HasCylinderEdge(SolidWorks.Interop.sldworks.Loop2 loop, Vector3 endCenter, double radius)
        {
            object edgesValue = loop.GetEdges();
            object[] edges = edgesValue as object[];
            if (edges == null)
            {
                return false;
            }

            foreach (object edgeValue in edges)
            {
                if (IsCircleAtEnd(edgeValue as SolidWorks.Interop.sldworks.Edge, endCenter, radius))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches a circle centred at endCenter within 1e-5 m. A radius of zero or less skips the
        /// size check.
        /// </summary>
        private static bool IsCircleAtEnd(SolidWorks.Interop.sldworks.Edge edge, Vector3 endCenter, double radius)
        {
            double[] parameters = GetCircleParameters(edge);
            return parameters != null &&
                (radius <= 0 || Math.Abs(parameters[6] - radius) <= EndTolerance) &&
                Vector3.GetDifference(new Vector3(parameters[0], parameters[1], parameters[2]), endCenter).GetLength() <= EndTolerance;
        }

        /// <summary>
        /// Gets the current face instance when SOLIDWORKS returns a proxy.
        /// </summary>
        public static SolidWorks.Interop.sldworks.Face2 GetSafeFace(SolidWorks.Interop.sldworks.Face2 face)
        {
            SolidWorks.Interop.sldworks.Entity entity = face as SolidWorks.Interop.sldworks.Entity;
            return entity == null ? null : entity.GetSafeEntity() as SolidWorks.Interop.sldworks.Face2;
        }

        /// <summary>
        /// Detects equal edge positions.
        /// </summary>
        public static bool IsSamePosition(Vector3 first, Vector3 second)
        {
            // The comparison is strict, so a distance equal to the tolerance does not count as the
            // same position; the end-face checks use <= instead.
            return Vector3.GetDifference(first, second).GetLength() < PositionTolerance;
        }

        /// <summary>
        /// Detects equal geometric lengths.
        /// </summary>
        public static bool IsSameLength(double first, double second)
        {
            return Math.Abs(first - second) < PositionTolerance;
        }
    }
}
