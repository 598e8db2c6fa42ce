/*
 * Locates what a modeling operation acts on: a body by exact name, or an edge or face by a point
 * given in millimetres. A point is converted to metres, each edge or face of every visible solid
 * and sheet body is asked for its closest point to it, and the ones within ToleranceMm are
 * collected. GetSingleMatch then turns that list into the one object or a MODELTOPO error.
 * FormatPoint and the ModelingArgumentReader number formatting keep the coordinates in error
 * messages in millimetres, as the caller passed them.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    // Find the body a model operation needs by its name, or the edge or the face through a point in millimetres.
    // Every match is checked against the geometry itself and against a tolerance, so the caller
    // always gets either one object or a message telling why there is none / more than one.
    internal static class ModelingTopologyLocator
    {
        /// <summary>
        /// Compared in millimetres inside IsNear. 0.05 mm is 0.00005 m in the metre units the
        /// SolidWorks geometry calls use.
        /// </summary>
        public const double ToleranceMm = 0.05;

        // Solid bodies and sheet bodies of a part, visible ones only.
        public static List<Body2> GetBodies(PartDoc part)
        {
            // Solid bodies come before sheet bodies, so when names clash FindBody returns the
            // solid body.
            List<Body2> bodies = GetBodies(part, swBodyType_e.swSolidBody);
            bodies.AddRange(GetBodies(part, swBodyType_e.swSheetBody));
            return bodies;
        }

        public static List<Body2> GetBodies(PartDoc part, swBodyType_e bodyType)
        {
            List<Body2> bodies = new List<Body2>();
            // The true argument limits the result to visible bodies. A null or non-array result
            // gives an empty list rather than an exception.
            object[] raw = part.GetBodies2((int)bodyType, true) as object[];
            if (raw == null)
            {
                return bodies;
            }
            foreach (object item in raw)
            {
                Body2 body = item as Body2;
                if (body != null)
                {
                    bodies.Add(body);
                }
            }
            return bodies;
        }

        // The body with this exact name, or null if there is none.
        public static Body2 FindBody(PartDoc part, string name)
        {
            foreach (Body2 body in GetBodies(part))
            {
                // Ordinal comparison: case-sensitive and exact, with no trimming.
                if (string.Equals(body.Name, name, StringComparison.Ordinal))
                {
                    return body;
                }
            }
            return null;
        }

        public static List<string> GetBodyNames(PartDoc part)
        {
            List<string> names = new List<string>();
            foreach (Body2 body in GetBodies(part))
            {
                // A null body name becomes "", so the list keeps one entry per body, in GetBodies
                // order.
                names.Add(body.Name ?? "");
            }
            return names;
        }

        // The edge that passes through this point. Exactly one match is expected.
        public static Edge FindEdge(PartDoc part, double[] pointMm, out string error)
        {
            // pointMm must hold at least three coordinates, since meters[0..2] are read below.
            double[] meters = ModelingArgumentReader.ToMeters(pointMm);
            List<Edge> matches = new List<Edge>();
            foreach (Body2 body in GetBodies(part))
            {
                foreach (Edge edge in GetEdges(body))
                {
                    // The closest point on the edge lies within tolerance of the query point only
                    // when the point is on the edge. Coincident edges of different bodies each
                    // count as a separate match.
                    if (IsNear(edge.GetClosestPointOn(meters[0], meters[1], meters[2]), meters))
                    {
                        matches.Add(edge);
                    }
                }
            }
            return GetSingleMatch(matches, pointMm, "edge", out error);
        }

        public static List<Edge> GetEdges(Body2 body)
        {
            List<Edge> edges = new List<Edge>();
            object[] raw = body.GetEdges() as object[];
            if (raw == null)
            {
                return edges;
            }
            foreach (object item in raw)
            {
                Edge edge = item as Edge;
                if (edge != null)
                {
                    edges.Add(edge);
                }
            }
            return edges;
        }

        // The face that passes through this point. With planarOnly the face must also be a plane.
        // Exactly one match is expected.
        public static Face2 FindFace(PartDoc part, double[] pointMm, bool planarOnly, out string error)
        {
            double[] meters = ModelingArgumentReader.ToMeters(pointMm);
            List<Face2> matches = new List<Face2>();
            foreach (Body2 body in GetBodies(part))
            {
                foreach (Face2 face in GetFaces(body))
                {
                    // Non-planar faces are dropped before the distance test, so a curved face
                    // through the same point cannot make the match ambiguous.
                    if (planarOnly && !IsPlanar(face))
                    {
                        continue;
                    }
                    // A point on an edge touches both adjacent faces, giving two matches and the
                    // MODELTOPO-002 error. That is why callers must pass a point inside the face.
                    if (IsNear(face.GetClosestPointOn(meters[0], meters[1], meters[2]), meters))
                    {
                        matches.Add(face);
                    }
                }
            }
            string kind = planarOnly ? "planar face" : "face";
            return GetSingleMatch(matches, pointMm, kind, out error);
        }

        public static List<Face2> GetFaces(Body2 body)
        {
            List<Face2> faces = new List<Face2>();
            object[] raw = body.GetFaces() as object[];
            if (raw == null)
            {
                return faces;
            }
            foreach (object item in raw)
            {
                Face2 face = item as Face2;
                if (face != null)
                {
                    faces.Add(face);
                }
            }
            return faces;
        }

        public static bool IsPlanar(Face2 face)
        {
            Surface surface = face.GetSurface() as Surface;
            // A face whose surface cannot be read counts as not planar.
            return surface != null && surface.IsPlane();
        }

        private static bool IsNear(object closestPoint, double[] point)
        {
            double[] closest = closestPoint as double[];
            // A missing or short closest-point result counts as not near, so a failed query skips
            // that entity instead of throwing.
            if (closest == null || closest.Length < 3)
            {
                return false;
            }
            double dx = closest[0] - point[0];
            double dy = closest[1] - point[1];
            double dz = closest[2] - point[2];
            // Metres times 1000 gives millimetres. For example, closest (0.01, 0.02, 0.03001)
            // against (0.01, 0.02, 0.03) is 0.00001 m, which is 0.01 mm, within 0.05.
            double distanceMm = Math.Sqrt(dx * dx + dy * dy + dz * dz) * 1000.0;
            return distanceMm <= ToleranceMm;
        }

        private static T GetSingleMatch<T>(List<T> matches, double[] pointMm, string kind, out string error) where T : class
        {
            error = "";
            // Exactly one match returns it with error left as "".
            if (matches.Count == 1)
            {
                return matches[0];
            }
            string point = FormatPoint(pointMm);
            if (matches.Count == 0)
            {
                error = "[MODELTOPO-001] No " + kind + " of the part passes through the point " + point + " mm (tolerance " + ModelingArgumentReader.FormatNumber(ToleranceMm) + " mm). Read the part edges and faces with desktop_solidworks_inspect_part_geometry to get exact points.";
            }
            else
            {
                // The count is formatted with the invariant culture, giving text such as "lies on
                // 2 edges at once".
                error = "[MODELTOPO-002] The point " + point + " mm lies on " + matches.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + kind + "s at once. Pass a point inside the wanted " + kind + ", away from its boundaries.";
            }
            return null;
        }

        public static string FormatPoint(double[] pointMm)
        {
            if (pointMm == null)
            {
                return "[]";
            }
            // Points of any length are formatted. Only a null array gives "[]".
            string[] parts = new string[pointMm.Length];
            for (int index = 0; index < pointMm.Length; index++)
            {
                parts[index] = ModelingArgumentReader.FormatNumber(pointMm[index]);
            }
            return "[" + string.Join(", ", parts) + "]";
        }
    }
}
