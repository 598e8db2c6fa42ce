/*
 * Turns a selected face into a start element, or null when anything cannot be read. A cylindrical
 * face becomes a Cylinder element placed at the end nearest the pick point, or at the range start
 * when there is no pick, with the axis pointing toward the other end. A planar face becomes a
 * Circle when exactly one circular edge bounds it and a Plane otherwise. Other surfaces give null.
 * Axial positions are dot products with the unit axis, so start, end, pick and origin compare on
 * one scale.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal static class ThreadStartFaceReader
    {
        /// <summary>
        /// Represents one span along the axis, where Start is the end the thread begins at and
        /// IsReversed records that Start and End were swapped.
        /// </summary>
        private sealed class ThreadAxialRange
        {
            public ThreadAxialRange(double start, double end, bool isReversed)
            {
                Start = start;
                End = end;
                IsReversed = isReversed;
            }

            public double Start { get; }

            public double End { get; }

            public bool IsReversed { get; }

            public double GetLength()
            {
                return Math.Abs(End - Start);
            }
        }

        private const int PlaneParameterCount = 6;
        private const int CylinderParameterCount = 7;

        public static ThreadStartElement GetElement(Face2 face, Vector3? pickedPoint)
        {
            // A null face, or a face without a readable surface, gives null.
            Surface surface = face?.GetSurface() as Surface;
            if (surface == null)
            {
                return null;
            }

            return surface.IsCylinder()
                ? GetCylinderElement(face, surface, pickedPoint)
                : surface.IsPlane()
                    ? GetPlaneElement(face, surface)
                    : null;
        }

        private static ThreadStartElement GetCylinderElement(
            Face2 face,
            Surface surface,
            Vector3? pickedPoint)
        {
            double[] parameters = surface.CylinderParams as double[];
            // The origin sits in values 0 to 2, the axis in 3 to 5 and the radius in 6.
            if (parameters == null || parameters.Length < CylinderParameterCount)
            {
                return null;
            }

            Vector3 axis;
            if (!new Vector3(parameters[3], parameters[4], parameters[5]).TryGetNormalized(out axis))
            {
                return null;
            }

            double start;
            double end;
            if (!ThreadFaceGeometry.TryGetAxialRange(face, axis, out start, out end))
            {
                return null;
            }

            Vector3 origin = new Vector3(parameters[0], parameters[1], parameters[2]);
            return GetCylinderElement(
                face,
                origin,
                axis,
                parameters[6],
                GetRange(start, end, axis, pickedPoint));
        }

        private static ThreadStartElement GetCylinderElement(
            Face2 face,
            Vector3 origin,
            Vector3 axis,
            double radius,
            ThreadAxialRange range)
        {
            Vector3 startCenter = GetCylinderCenter(origin, axis, range);
            Vector3 direction = range.IsReversed ? Vector3.GetScaled(axis, -1) : axis;
            return ThreadStartElement.CreateCylinder(
                startCenter,
                direction,
                radius,
                range.GetLength(),
                face);
        }

        private static Vector3 GetCylinderCenter(Vector3 origin, Vector3 axis, ThreadAxialRange range)
        {
            // Moves origin along the unit axis to the axial position Start. Example: origin
            // (0,0,2), axis (0,0,1) and Start 5 give offset 3 and center (0,0,5).
            double offset = range.Start - Vector3.GetDotProduct(origin, axis);
            Vector3 alongAxis = Vector3.GetScaled(axis, offset);
            return Vector3.GetSum(origin, alongAxis);
        }

        private static ThreadAxialRange GetRange(
            double start,
            double end,
            Vector3 axis,
            Vector3? pickedPoint)
        {
            if (!pickedPoint.HasValue)
            {
                return new ThreadAxialRange(start, end, false);
            }

            double pickedValue = Vector3.GetDotProduct(pickedPoint.Value, axis);
            // The end closer to the pick becomes Start, with ties going to start. Example: range 0
            // to 10 and a pick at 7 compare 7 with 3, so the range becomes 10 to 0, reversed. The
            // direction later flips to minus the axis, and the length stays 10.
            bool startIsNearestPick = pickedValue - start <= end - pickedValue;
            return startIsNearestPick
                ? new ThreadAxialRange(start, end, false)
                : new ThreadAxialRange(end, start, true);
        }

        private static ThreadStartElement GetPlaneElement(Face2 face, Surface surface)
        {
            double[] parameters = surface.PlaneParams as double[];
            if (parameters == null || parameters.Length < PlaneParameterCount)
            {
                return null;
            }

            Vector3 faceNormal;
            double[] normal = face.Normal as double[];
            // Only three values of face.Normal are read, and a zero normal rejects the face.
            if (normal == null || !new Vector3(normal[0], normal[1], normal[2]).TryGetNormalized(out faceNormal))
            {
                return null;
            }

            // The element direction is the reverse of face.Normal, and the origin comes from
            // values 3 to 5 of the plane parameters.
            Vector3 direction = Vector3.GetScaled(faceNormal, -1);
            Vector3 origin = new Vector3(parameters[3], parameters[4], parameters[5]);
            return GetSingleCircleElement(face, direction)
                ?? ThreadStartElement.CreatePlane(origin, direction, face);
        }

        private static ThreadStartElement GetSingleCircleElement(
            Face2 face,
            Vector3 direction)
        {
            Edge circularEdge = GetSingleCircularEdge(face);
            ThreadStartElement element = ThreadStartEdgeReader.GetElement(circularEdge);
            // An edge element with a cylinder length keeps the edge reader's direction. One
            // without a length gets the plane-derived direction and zero length. Null, from zero
            // or several circular edges, falls back to a Plane element.
            if (element == null || element.Length > 0)
            {
                return element;
            }

            return ThreadStartElement.CreateCircle(
                element.Position,
                direction,
                element.Radius,
                0,
                element.Edge);
        }

        private static Edge GetSingleCircularEdge(Face2 face)
        {
            object[] edges = face.GetEdges() as object[];
            if (edges == null)
            {
                return null;
            }

            Edge circular = null;
            foreach (object edge in edges)
            {
                // Items that are not edges, and edges without circle parameters, are skipped.
                if (!(edge is Edge candidate)
                    || ThreadFaceGeometry.GetCircleParameters(candidate) == null)
                {
                    continue;
                }

                // A second circular edge makes the choice ambiguous, so no edge is returned.
                if (circular != null)
                {
                    return null;
                }

                circular = candidate;
            }

            return circular;
        }
    }
}
