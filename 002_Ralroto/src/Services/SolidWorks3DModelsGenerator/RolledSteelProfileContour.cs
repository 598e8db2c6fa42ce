/*
 * Turns the vertex list of a rolled steel section into corners with fillet data and checks that
 * the radii fit. Create pairs each vertex with its previous and next neighbour, wrapping at both
 * ends. For a rounded corner, CreateCorner works out where the fillet touches both sides, its
 * centre, its trim length and its arc direction. ValidateStraightSides then checks that every side
 * keeps a straight piece between the trims of its two corners. Failures surface as
 * ArgumentException with STEELCURVE codes.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using System;

    /// <summary>
    /// Immutable 2D point that is also used as a direction vector; GetOffset moves a true distance
    /// only when the direction has unit length.
    /// </summary>
    internal sealed class ProfilePoint
    {
        public ProfilePoint(double x, double y) { X = x; Y = y; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double GetDistance(ProfilePoint other)
        {
            var dx = X - other.X;
            var dy = Y - other.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
        public ProfilePoint GetOffset(ProfilePoint direction, double length)
        {
            return new ProfilePoint(X + direction.X * length, Y + direction.Y * length);
        }
    }

    internal sealed class RolledSteelProfileVertex
    {
        public RolledSteelProfileVertex(ProfilePoint point, RolledSteelCornerRole role, double radius)
        {
            Point = point;
            Role = role;
            Radius = radius;
        }
        public ProfilePoint Point { get; private set; }
        public RolledSteelCornerRole Role { get; private set; }
        public double Radius { get; private set; }
    }

    internal sealed class RolledSteelProfileCorner
    {
        public RolledSteelProfileCorner(RolledSteelProfileVertex vertex)
        {
            // A sharp corner keeps both tangent points on the vertex, with zero trim and no
            // centre, so the adjoining sides meet at the vertex itself.
            Vertex = vertex;
            Incoming = vertex.Point;
            Outgoing = vertex.Point;
        }
        public RolledSteelProfileVertex Vertex { get; private set; }
        public ProfilePoint Incoming { get; set; }
        public ProfilePoint Outgoing { get; set; }
        public ProfilePoint Center { get; set; }
        public short ArcDirection { get; set; }
        public double TrimLength { get; set; }
        public bool HasArc { get { return Vertex.Radius > 0; } }
    }

    internal sealed class RolledSteelProfileContour
    {
        private const double Tolerance = 1e-10;
        private RolledSteelProfileContour(RolledSteelProfileCorner[] corners) { Corners = corners; }
        public RolledSteelProfileCorner[] Corners { get; private set; }

        public static RolledSteelProfileContour Create(RolledSteelProfileGeometry geometry)
        {
            var vertices = geometry.GetVertices();
            var corners = new RolledSteelProfileCorner[vertices.Length];
            // (i + n − 1) % n gives the previous index without going negative, so vertex 0 pairs
            // with the last vertex and the last pairs with vertex 0.
            for (int i = 0; i < vertices.Length; i++) corners[i] = CreateCorner(
                vertices[i], vertices[(i + vertices.Length - 1) % vertices.Length].Point,
                vertices[(i + 1) % vertices.Length].Point);
            ValidateStraightSides(corners);
            return new RolledSteelProfileContour(corners);
        }

        private static RolledSteelProfileCorner CreateCorner(
            RolledSteelProfileVertex vertex, ProfilePoint previous, ProfilePoint next)
        {
            var corner = new RolledSteelProfileCorner(vertex);
            if (!corner.HasArc) return corner;
            var incoming = GetDirection(vertex.Point, previous);
            var outgoing = GetDirection(vertex.Point, next);
            // This is half the angle between the two sides: acos of the dot product of the unit
            // vectors. The dot product is clamped to [−1, 1] so rounding cannot push Acos out of
            // its domain.
            var angle = Math.Acos(Math.Max(-1, Math.Min(1, incoming.X * outgoing.X + incoming.Y * outgoing.Y))) / 2.0;
            // A half angle near 0 means the sides fold back on each other, and one near π/2 means
            // they are collinear; neither admits a fillet touching both sides.
            if (angle <= Tolerance || Math.PI / 2.0 - angle <= Tolerance)
                throw new ArgumentException("[STEELCURVE-001] Profile corner angle cannot carry a radius.");
            // Distance from the vertex to each tangent point. At a 90° corner the half angle is
            // 45°, so a radius of 10 trims 10 along each side.
            corner.TrimLength = vertex.Radius / Math.Tan(angle);
            corner.Incoming = vertex.Point.GetOffset(incoming, corner.TrimLength);
            corner.Outgoing = vertex.Point.GetOffset(outgoing, corner.TrimLength);
            var bisector = new ProfilePoint(incoming.X + outgoing.X, incoming.Y + outgoing.Y);
            // The centre lies on the bisector at radius / sin(half angle) from the vertex; in the
            // 90° example that is 10 / 0.7071 ≈ 14.14.
            corner.Center = vertex.Point.GetOffset(GetDirection(new ProfilePoint(0, 0), bisector), vertex.Radius / Math.Sin(angle));
            // The sign of the 2D cross product sets the arc's turn from Incoming to Outgoing.
            // Example: with the vertex at the origin, previous at (0, −1) and next at (−1, 0),
            // incoming is (0, −1) and outgoing (−1, 0), giving value 1. The short arc from (0, −r)
            // to (−r, 0) around (−r, −r) then turns counter-clockwise.
            corner.ArcDirection = (short)(incoming.Y * outgoing.X - incoming.X * outgoing.Y > 0 ? 1 : -1);
            return corner;
        }

        private static ProfilePoint GetDirection(ProfilePoint from, ProfilePoint to)
        {
            var distance = from.GetDistance(to);
            // This also rejects two consecutive vertices at the same point.
            if (distance <= Tolerance) throw new ArgumentException("[STEELCURVE-002] Profile contains a zero-length side.");
            return new ProfilePoint((to.X - from.X) / distance, (to.Y - from.Y) / distance);
        }

        private static void ValidateStraightSides(RolledSteelProfileCorner[] corners)
        {
            for (int i = 0; i < corners.Length; i++)
            {
                var start = corners[i];
                var end = corners[(i + 1) % corners.Length];
                // Side length minus both corner trims must stay positive. A side of 20 between two
                // corners that each trim 10 leaves 0 and is rejected.
                if (start.Vertex.Point.GetDistance(end.Vertex.Point) - start.TrimLength - end.TrimLength <= Tolerance)
                    throw new ArgumentException("[STEELCURVE-003] Profile radii overlap or leave no straight flange or web section.");
            }
        }
    }
}
