/*
 * Lists a part's edges or faces through one shared path. TryGetScope resolves the bodies to search
 * and the exact feature name to filter by, and fails with an error message for an unknown body or
 * feature. Every entity of those bodies is turned into a candidate only if it passes the type,
 * feature and distance filters, and all candidates are gathered before SelectCandidates records
 * the match count, orders by distance when a point is given and cuts to the limit. AddEdge and
 * AddFace then read each kept entity's geometry, dropping unreadable ones with a warning, so the
 * listed items can be fewer than MatchedCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks.Modeling;
using ralroto.Services.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>
    /// Lists a part's edges or faces that match the requested body, feature, type and distance to a point. Matches are ordered
    /// by distance when a point is given and cut at the reply limit; the reported count covers every match.
    /// </summary>
    internal static class PartTopologyListReader
    {
        /// <summary>
        /// Clearance below this, in millimetres, triggers the narrow-face warning in AddFace.
        /// </summary>
        private const double MinimumFaceClearanceMm = 0.1;

        /// <summary>
        /// Returns false, with error set, only when the scope cannot be resolved; an empty result
        /// is still a success.
        /// </summary>
        public static bool ReadEdges(ModelingPartSession session, PartGeometryInspectionRequest request, PartGeometryInspectionReport report,
            out string error)
        {
            List<Body2> bodies;
            string scope;
            if (!TryGetScope(session, request, out bodies, out scope, out error))
                return false;

            // Every matching edge is collected first so that MatchedCount and IsTruncated reflect
            // all matches, not only the listed ones.
            List<Candidate<Edge>> candidates = new List<Candidate<Edge>>();
            foreach (Body2 body in bodies)
            {
                string bodyName = body.Name ?? "";
                foreach (Edge edge in ModelingTopologyLocator.GetEdges(body))
                {
                    Candidate<Edge> candidate = CreateEdgeCandidate(edge, bodyName, request, scope);
                    if (candidate != null)
                        candidates.Add(candidate);
                }
            }

            foreach (Candidate<Edge> candidate in SelectCandidates(candidates, request, report))
                AddEdge(report, candidate);
            return true;
        }

        /// <summary>
        /// featureName is the resolved scope name, empty when no feature filter applies.
        /// </summary>
        private static Candidate<Edge> CreateEdgeCandidate(Edge edge, string bodyName, PartGeometryInspectionRequest request, string featureName)
        {
            // The edge shape is read here only when a type filter needs it; otherwise it is left
            // for AddEdge, which then reads it only for the edges that survive the limit.
            PartEdgeShape shape = request.TypeName.Length == 0 ? null : PartTopologyGeometryReader.GetEdgeShape(edge);
            if (shape != null && !IsWantedType(shape.Type, request))
                return null;
            // An edge belongs to the feature when either of its two adjacent faces came from that
            // feature.
            if (featureName.Length > 0 && !IsEdgeOfFeature(edge, featureName))
                return null;

            double? distanceMm = null;
            if (request.NearPointMm != null)
            {
                // The request point is in millimetres; it is converted for GetClosestPointOn, and
                // GetDistanceMm gives the distance back in millimetres.
                double[] point = ModelingArgumentReader.ToMeters(request.NearPointMm);
                distanceMm = PartTopologyGeometryReader.GetDistanceMm(edge.GetClosestPointOn(point[0], point[1], point[2]), point);
                if (!IsWithin(distanceMm.Value, request))
                    return null;
            }

            return new Candidate<Edge> { Entity = edge, BodyName = bodyName, Shape = shape, DistanceMm = distanceMm };
        }

        private static void AddEdge(PartGeometryInspectionReport report, Candidate<Edge> candidate)
        {
            // Reuses the shape read while filtering when there was one, avoiding a second geometry
            // call.
            PartEdgeShape shape = candidate.Shape as PartEdgeShape ?? PartTopologyGeometryReader.GetEdgeShape(candidate.Entity);
            PartEdgeInfo info = PartTopologyGeometryReader.ReadEdge(candidate.Entity, shape, candidate.BodyName);
            // An unreadable edge has already been counted in MatchedCount, so it is reported by
            // warning instead of silently vanishing.
            if (info == null)
            {
                AddUnreadableWarning(report, "edge", candidate.BodyName);
                return;
            }

            info.DistanceMm = candidate.DistanceMm;
            report.Edges.Add(info);
        }

        private static bool IsEdgeOfFeature(Edge edge, string featureName)
        {
            // A result that is not an object array, such as null, means the edge is treated as
            // outside the feature.
            object faces = edge.GetTwoAdjacentFaces2();
            object[] items = faces as object[];
            if (items == null)
                return false;

            foreach (object item in items)
            {
                Face2 face = item as Face2;
                if (face != null && IsFaceOfFeature(face, featureName))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same flow as ReadEdges, applied to faces.
        /// </summary>
        public static bool ReadFaces(ModelingPartSession session, PartGeometryInspectionRequest request, PartGeometryInspectionReport report,
            out string error)
        {
            List<Body2> bodies;
            string scope;
            if (!TryGetScope(session, request, out bodies, out scope, out error))
                return false;

            List<Candidate<Face2>> candidates = new List<Candidate<Face2>>();
            foreach (Body2 body in bodies)
            {
                string bodyName = body.Name ?? "";
                foreach (Face2 face in ModelingTopologyLocator.GetFaces(body))
                {
                    Candidate<Face2> candidate = CreateFaceCandidate(face, bodyName, request, scope);
                    if (candidate != null)
                        candidates.Add(candidate);
                }
            }

            foreach (Candidate<Face2> candidate in SelectCandidates(candidates, request, report))
                AddFace(report, candidate);
            return true;
        }

        private static Candidate<Face2> CreateFaceCandidate(Face2 face, string bodyName, PartGeometryInspectionRequest request, string featureName)
        {
            // Unlike edges, the surface and its type are always read, because AddFace needs both
            // even when no type filter is set.
            Surface surface = face.GetSurface() as Surface;
            string type = PartTopologyGeometryReader.GetFaceType(surface);
            if (!IsWantedType(type, request))
                return null;
            if (featureName.Length > 0 && !IsFaceOfFeature(face, featureName))
                return null;

            double? distanceMm = null;
            if (request.NearPointMm != null)
            {
                double[] point = ModelingArgumentReader.ToMeters(request.NearPointMm);
                distanceMm = PartTopologyGeometryReader.GetDistanceMm(face.GetClosestPointOn(point[0], point[1], point[2]), point);
                if (!IsWithin(distanceMm.Value, request))
                    return null;
            }

            // Shape holds the face's Surface so AddFace can pass it on without reading it again.
            return new Candidate<Face2> { Entity = face, BodyName = bodyName, Shape = surface, Type = type, DistanceMm = distanceMm };
        }

        private static void AddFace(PartGeometryInspectionReport report, Candidate<Face2> candidate)
        {
            double clearanceMm;
            PartFaceInfo info = PartTopologyGeometryReader.ReadFace(candidate.Entity, candidate.Shape as Surface, candidate.Type,
                candidate.BodyName, out clearanceMm);
            // A face with no point is treated as unreadable and left out with a warning.
            if (info.PointMm == null)
            {
                AddUnreadableWarning(report, "face", candidate.BodyName);
                return;
            }

            info.DistanceMm = candidate.DistanceMm;
            report.Faces.Add(info);
            // A negative clearance skips the check; with the 0.1 mm limit, a clearance of 0.05
            // warns and 0.1 does not.
            if (clearanceMm >= 0 && clearanceMm < MinimumFaceClearanceMm)
                report.Warnings.Add("[PARTTOPO-004] The " + info.Type + " face of '" + info.BodyName + "' at " +
                    ModelingTopologyLocator.FormatPoint(info.PointMm) + " mm is narrower than " + ModelingArgumentReader.FormatNumber(0.2) +
                    " mm; its point may also touch a neighbouring face.");
        }

        private static bool IsFaceOfFeature(Face2 face, string featureName)
        {
            Feature feature = face.GetFeature() as Feature;
            // Exact, case-sensitive comparison, which is why TryGetScope supplies the found
            // feature's own name.
            return feature != null && string.Equals(feature.Name, featureName, StringComparison.Ordinal);
        }

        private static bool TryGetScope(ModelingPartSession session, PartGeometryInspectionRequest request, out List<Body2> bodies,
            out string featureName, out string error)
        {
            // An empty feature name means no feature filter, and it must be set before any early
            // return because it is an out parameter.
            featureName = "";
            bodies = GetBodies(session.Part, request.BodyName, out error);
            if (bodies == null)
                return false;
            if (request.FeatureName.Length == 0)
                return true;

            Feature feature = ModelingSelection.FindFeature(session.Document, request.FeatureName);
            if (feature == null)
            {
                error = "[PARTTOPO-002] The part has no feature '" + request.FeatureName + "'. Use a feature name from desktop_solidworks_read_feature_tree.";
                return false;
            }
            // The found feature's own name, not the request text, is what the face and edge checks
            // compare against.
            featureName = feature.Name ?? "";
            return true;
        }

        private static List<Body2> GetBodies(PartDoc part, string bodyName, out string error)
        {
            error = "";
            // An empty body name means every visible body is searched.
            if (bodyName.Length == 0)
                return ModelingTopologyLocator.GetBodies(part);

            Body2 body = ModelingTopologyLocator.FindBody(part, bodyName);
            if (body != null)
                return new List<Body2> { body };

            // The error lists the available body names so the caller can retry with one of them.
            error = "[PARTTOPO-001] The part has no visible body '" + bodyName + "'. Bodies: " +
                string.Join(", ", ModelingTopologyLocator.GetBodyNames(part).ToArray()) + ".";
            return null;
        }

        private static bool IsWantedType(string type, PartGeometryInspectionRequest request)
        {
            // An empty TypeName accepts every type; otherwise the type must match exactly,
            // including case.
            return request.TypeName.Length == 0 || string.Equals(type, request.TypeName, StringComparison.Ordinal);
        }

        private static bool IsWithin(double distanceMm, PartGeometryInspectionRequest request)
        {
            // No WithinMm keeps every candidate; with WithinMm 5, a distance of 5.0 is kept and
            // 5.01 is dropped.
            return !request.WithinMm.HasValue || distanceMm <= request.WithinMm.Value;
        }

        private static List<Candidate<T>> SelectCandidates<T>(List<Candidate<T>> candidates, PartGeometryInspectionRequest request,
            PartGeometryInspectionReport report)
        {
            // Counted before the limit: 30 matches with a limit of 10 give MatchedCount 30,
            // IsTruncated true and 10 listed items.
            report.MatchedCount = candidates.Count;
            report.IsTruncated = candidates.Count > request.Limit;
            IEnumerable<Candidate<T>> ordered = candidates;
            if (request.NearPointMm != null)
                ordered = candidates.OrderBy(candidate => candidate.DistanceMm ?? 0);
            // Without a point the list keeps body order, then the order in which each body yields
            // its entities.
            return ordered.Take(request.Limit).ToList();
        }

        private static void AddUnreadableWarning(PartGeometryInspectionReport report, string kind, string bodyName)
        {
            report.Warnings.Add("[PARTTOPO-003] SolidWorks returned no geometry for one " + kind + " of '" + bodyName +
                "'; it is left out of the list.");
        }

        /// <summary>
        /// One entity that passed the filters, carrying the body name, shape, type and distance
        /// computed while filtering so they are not read again.
        /// </summary>
        private sealed class Candidate<T>
        {
            public T Entity { get; set; }
            public string BodyName { get; set; }
            public object Shape { get; set; }
            public string Type { get; set; }
            public double? DistanceMm { get; set; }
        }
    }
}
