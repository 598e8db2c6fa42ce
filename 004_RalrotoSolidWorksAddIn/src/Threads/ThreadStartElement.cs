/*
 * Holds one selected item reduced to the geometry the start reader needs, tagged by Kind. Each
 * factory sets only the fields that mean something for its kind. The rest keep their defaults:
 * zero Radius and Length, null Edge and Face, and default Position or Direction. The reader
 * depends on those defaults when it looks for radius and length values above zero.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadStartElement
    {
        private ThreadStartElement(ThreadStartElementKind kind)
        {
            Kind = kind;
        }

        public ThreadStartElementKind Kind { get; }

        public Vector3 Position { get; private set; }

        public Vector3 Direction { get; private set; }

        public double Radius { get; private set; }

        public double Length { get; private set; }

        public Edge Edge { get; private set; }

        public Face2 Face { get; private set; }

        /// <summary>
        /// Point, Circle and Cylinder carry a usable start position; Plane and Axis do not.
        /// </summary>
        public bool HasCenter()
        {
            return Kind == ThreadStartElementKind.Point
                || Kind == ThreadStartElementKind.Circle
                || Kind == ThreadStartElementKind.Cylinder;
        }

        /// <summary>
        /// Circle, Cylinder and Axis carry a point on the thread axis that can be intersected with
        /// a plane; Point and Plane do not.
        /// </summary>
        public bool HasAxisPoint()
        {
            return Kind == ThreadStartElementKind.Circle
                || Kind == ThreadStartElementKind.Cylinder
                || Kind == ThreadStartElementKind.Axis;
        }

        public static ThreadStartElement CreatePoint(Vector3 position)
        {
            return new ThreadStartElement(ThreadStartElementKind.Point)
            {
                Position = position
            };
        }

        public static ThreadStartElement CreateCircle(
            Vector3 center,
            Vector3 axis,
            double radius,
            double cylinderLength,
            Edge edge)
        {
            return new ThreadStartElement(ThreadStartElementKind.Circle)
            {
                Position = center,
                Direction = axis,
                Radius = radius,
                Length = cylinderLength,
                Edge = edge
            };
        }

        /// <summary>
        /// Position is the center of the chosen end of the cylinder, and Direction points from
        /// there along the face.
        /// </summary>
        public static ThreadStartElement CreateCylinder(
            Vector3 endCenter,
            Vector3 axis,
            double radius,
            double length,
            Face2 face)
        {
            return new ThreadStartElement(ThreadStartElementKind.Cylinder)
            {
                Position = endCenter,
                Direction = axis,
                Radius = radius,
                Length = length,
                Face = face
            };
        }

        /// <summary>
        /// Direction holds the plane normal, which ThreadStartReader uses to intersect an axis with
        /// the plane.
        /// </summary>
        public static ThreadStartElement CreatePlane(Vector3 position, Vector3 normal, Face2 face)
        {
            return new ThreadStartElement(ThreadStartElementKind.Plane)
            {
                Position = position,
                Direction = normal,
                Face = face
            };
        }

        public static ThreadStartElement CreateAxis(Vector3 position, Vector3 direction)
        {
            return new ThreadStartElement(ThreadStartElementKind.Axis)
            {
                Position = position,
                Direction = direction
            };
        }
    }
}
