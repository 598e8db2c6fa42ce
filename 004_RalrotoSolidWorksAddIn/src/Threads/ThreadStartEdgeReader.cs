/*
 * Turns a selected circular edge into a Circle start element. The center, unit axis and radius
 * come from the edge's circle parameters. When the axial range of the cylindrical face that
 * ThreadFaceGeometry finds for the edge can be read, the axis is flipped as needed to point toward
 * the farther end of that face.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadStartEdgeReader
    {
        public static ThreadStartElement GetElement(Edge edge)
        {
            double[] parameters = ThreadFaceGeometry.GetCircleParameters(edge);
            if (parameters == null)
            {
                return null;
            }

            Vector3 center = new Vector3(parameters[0], parameters[1], parameters[2]);
            return TryCreateElement(parameters, center, edge);
        }

        private static ThreadStartElement TryCreateElement(
            IList<double> parameters,
            Vector3 center,
            Edge edge)
        {
            // Indices 0 to 2 hold the center, 3 to 5 the axis and 6 the radius, so at least seven
            // values are needed. A zero-length axis rejects the edge.
            Vector3 normal = new Vector3(parameters[3], parameters[4], parameters[5]);
            if (!normal.TryGetNormalized(out Vector3 axis))
            {
                return null;
            }

            Face2 cylinder = ThreadFaceGeometry.GetCylindricalFace(edge);
            Vector3 direction = GetMaterialDirection(cylinder, center, axis);
            double length = ThreadFaceGeometry.GetCylinderLength(cylinder, axis);
            return ThreadStartElement.CreateCircle(
                center,
                direction,
                parameters[6],
                length,
                ThreadFaceGeometry.GetSafeEdge(edge));
        }

        private static Vector3 GetMaterialDirection(
            Face2 cylinder,
            Vector3 center,
            Vector3 axis)
        {
            if (!ThreadFaceGeometry.TryGetAxialRange(cylinder, axis, out double start, out double end))
            {
                return axis;
            }

            double centerValue = Vector3.GetDotProduct(center, axis);
            // Example: an axial range of 0 to 10 with the center at 10 leaves 0 ahead and 10
            // behind, so the reversed axis is returned. A tie keeps the axis.
            double remaining = end - centerValue >= centerValue - start ? end : start;
            return remaining < centerValue ? Vector3.GetScaled(axis, -1) : axis;
        }
    }
}
