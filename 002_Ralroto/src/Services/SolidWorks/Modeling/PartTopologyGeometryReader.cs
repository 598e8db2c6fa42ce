/*
 * Reads SolidWorks edges and faces into report objects measured in millimetres. For each one it
 * works out a shape type, a representative point on the entity, and axis, radius or direction
 * values. GetEdgeShape classifies an edge and hands its curve and parameter bounds to ReadEdge.
 * GetFaceType feeds ReadFace, which finds an interior point through FaceInteriorPointCalculator.
 * That calculator chooses, from the face's tessellation triangles, the incenter lying farthest
 * from the mesh's open boundary. PartSketchFeatureTools finds sketches, deletes sketch-based
 * features and builds feature reports, adding rebuild warnings when a feature is created.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    internal static class PartTopologyGeometryReader
    {
        /// <summary>
        /// A point counts as lying on an edge when it is within 1e-6 m (0.001 mm) of its projection
        /// onto that edge.
        /// </summary>
        private const double OnEntityToleranceMeters = 0.000001;
        /// <summary>
        /// A circular edge whose start and end points are within 1e-8 m of each other is classed as
        /// a full circle rather than an arc.
        /// </summary>
        private const double ClosedEdgeToleranceMeters = 0.00000001;
        /// <summary>
        /// The code reads the start point from indices 0..2, the end point from 3..5 and the
        /// parameter range from indices 6 and 7, so it needs at least eight values.
        /// </summary>
        private const int CurveBoundsLength = 8;
        private const int VectorDigits = 6;
        /// <summary>
        /// One square metre is 1,000,000 mm², so a face area of 0.0025 m² is reported as 2500 mm².
        /// </summary>
        private const double SquareMillimetersPerSquareMeter = 1000000.0;

        /// <summary>
        /// Returns Type "other" with a null Curve when the edge has no curve or too few parameter
        /// values; ReadEdge returns null for such a shape.
        /// </summary>
        public static PartEdgeShape GetEdgeShape(Edge edge)
        {
            Curve curve = edge.GetCurve() as Curve;
            double[] bounds = curve == null ? null : edge.GetCurveParams2() as double[];
            if (bounds == null || bounds.Length < CurveBoundsLength)
            {
                return new PartEdgeShape { Type = "other" };
            }
            return new PartEdgeShape { Curve = curve, Bounds = bounds, Type = GetCurveType(curve, bounds) };
        }

        private static string GetCurveType(Curve curve, double[] bounds)
        {
            if (curve.IsLine())
            {
                return "line";
            }
            if (curve.IsCircle())
            {
                // Example: a start of (0.01, 0, 0) and an end of (0.01, 0, 0) are 0 m apart, so
                // the edge is a "circle"; an end of (0, 0.01, 0) lies about 0.014 m away, so it is
                // an "arc".
                return GetDistance(Take(bounds, 0), Take(bounds, 3)) <= ClosedEdgeToleranceMeters ? "circle" : "arc";
            }
            if (curve.IsEllipse())
            {
                return "ellipse";
            }
            // The tests run in a fixed order (line, circle, ellipse, B-curve), and the first match
            // decides the type.
            return curve.IsBcurve() ? "spline" : "other";
        }

        /// <summary>
        /// The returned strings are compared literally by GetInteriorPoint and SetSurfaceShape, so
        /// a new type needs matching branches there. A null surface gives "other".
        /// </summary>
        public static string GetFaceType(Surface surface)
        {
            if (surface == null)
            {
                return "other";
            }
            if (surface.IsPlane())
            {
                return "plane";
            }
            if (surface.IsCylinder())
            {
                return "cylinder";
            }
            if (surface.IsCone())
            {
                return "cone";
            }
            if (surface.IsSphere())
            {
                return "sphere";
            }
            return surface.IsTorus() ? "torus" : "other";
        }

        /// <summary>
        /// Expects a shape from GetEdgeShape for this same edge. Start, end, point and length are
        /// all converted from metres with ModelingArgumentReader.ToMillimeters.
        /// </summary>
        public static PartEdgeInfo ReadEdge(Edge edge, PartEdgeShape shape, string bodyName)
        {
            if (shape.Curve == null)
            {
                return null;
            }
            Curve curve = shape.Curve;
            double[] bounds = shape.Bounds;
            double[] edgeStart = Take(bounds, 0);
            double[] edgeEnd = Take(bounds, 3);
            string shapeType = shape.Type;
            PartEdgeInfo info = new PartEdgeInfo { BodyName = bodyName, Type = shapeType };
            bool isLine = shapeType == "line";
            // For a line, the chord midpoint lies on the edge. For a curved edge it usually does
            // not, so GetPointOnEdge searches the curve instead.
            double[] point = isLine ? GetMiddle(edgeStart, edgeEnd) : GetPointOnEdge(edge, shape, edgeStart, edgeEnd);
            info.PointMm = ModelingArgumentReader.ToMillimeters(point);
            info.StartMm = ModelingArgumentReader.ToMillimeters(edgeStart);
            info.EndMm = ModelingArgumentReader.ToMillimeters(edgeEnd);
            // A line's length is its chord. Other edges are measured along the curve between
            // parameters 6 and 7, and the absolute value keeps the length non-negative whatever
            // order those parameters come in.
            info.LengthMm = ModelingArgumentReader.ToMillimeters(isLine ? GetDistance(edgeStart, edgeEnd) : Math.Abs(curve.GetLength3(bounds[6], bounds[7])));
            SetCurveShape(info, curve, edgeStart, edgeEnd);
            return info;
        }

        /// <summary>
        /// Tries three candidates in turn. First it evaluates the curve at the middle of the edge's
        /// parameter range. If the range wraps across the seam of a periodic curve, that point can
        /// land on the unused part of the curve, so it then tries half a period further on. As a
        /// last resort it projects the chord midpoint onto the edge, and falls back to the start
        /// point if that also fails.
        /// </summary>
        private static double[] GetPointOnEdge(Edge edge, PartEdgeShape shape, double[] start, double[] end)
        {
            double middle = (shape.Bounds[6] + shape.Bounds[7]) / 2.0;
            double[] point = GetCurvePoint(shape.Curve, middle);
            if (point != null && IsOnEdge(edge, point))
            {
                return point;
            }
            double period = GetPeriod(shape.Curve);
            point = period > 0 ? GetCurvePoint(shape.Curve, middle + period / 2.0) : null;
            if (point != null && IsOnEdge(edge, point))
            {
                return point;
            }
            double[] middlePoint = GetMiddle(start, end);
            object closest = edge.GetClosestPointOn(middlePoint[0], middlePoint[1], middlePoint[2]);
            return GetClosestPoint(closest) ?? start;
        }

        /// <summary>
        /// Returns 0 when the end parameters are unavailable or the curve is not periodic, which
        /// skips the half-period retry.
        /// </summary>
        private static double GetPeriod(Curve curve)
        {
            double startParam;
            double endParam;
            bool isClosed;
            bool isPeriodic;
            if (!curve.GetEndParams(out startParam, out endParam, out isClosed, out isPeriodic) || !isPeriodic)
            {
                return 0.0;
            }
            return endParam - startParam;
        }

        private static double[] GetCurvePoint(Curve curve, double parameter)
        {
            // Evaluate2 with zero derivatives returns the position first; only those first three
            // values are kept.
            double[] point = curve.Evaluate2(parameter, 0) as double[];
            return point != null && point.Length >= 3 ? Take(point, 0) : null;
        }

        /// <summary>
        /// Projects the point onto the edge and accepts it only if the projection moved it by no
        /// more than OnEntityToleranceMeters.
        /// </summary>
        private static bool IsOnEdge(Edge edge, double[] point)
        {
            double[] closest = GetClosestPoint(edge.GetClosestPointOn(point[0], point[1], point[2]));
            return closest != null && GetDistance(closest, point) <= OnEntityToleranceMeters;
        }

        /// <summary>
        /// A line gets a unit direction from start to end. A circle or arc gets its center from
        /// values 0..2, its axis from 3..5 and its radius from value 6 of CircleParams. Every other
        /// type, or a short array, leaves these fields unset.
        /// </summary>
        private static void SetCurveShape(PartEdgeInfo info, Curve curve, double[] start, double[] end)
        {
            if (info.Type == "line")
            {
                info.Direction = GetUnitVector(new[] { end[0] - start[0], end[1] - start[1], end[2] - start[2] });
                return;
            }
            if (info.Type != "circle" && info.Type != "arc")
            {
                return;
            }
            double[] circle = curve.CircleParams as double[];
            if (circle == null || circle.Length < 7)
            {
                return;
            }
            info.CenterMm = ModelingArgumentReader.ToMillimeters(Take(circle, 0));
            info.Axis = GetUnitVector(Take(circle, 3));
            info.RadiusMm = ModelingArgumentReader.ToMillimeters(circle[6]);
        }

        /// <summary>
        /// clearanceMm is the interior point's distance from the tessellation boundary in
        /// millimetres, or -1 when the tessellation gave no point. A face without a feature reports
        /// an empty FeatureName, and the area is rounded to four decimals in mm².
        /// </summary>
        public static PartFaceInfo ReadFace(Face2 face, Surface surface, string type, string bodyName, out double clearanceMm)
        {
            double[] point = GetInteriorPoint(face, surface, type, out clearanceMm);
            Feature feature = face.GetFeature() as Feature;
            PartFaceInfo info = new PartFaceInfo
            {
                BodyName = bodyName,
                FeatureName = feature == null ? "" : feature.Name ?? "",
                Type = type,
                PointMm = ModelingArgumentReader.ToMillimeters(point),
                AreaMm2 = Math.Round(face.GetArea() * SquareMillimetersPerSquareMeter, 4)
            };
            SetSurfaceShape(info, face, surface);
            return info;
        }

        /// <summary>
        /// Prefers the tessellation-based point and falls back to the point at the middle of the UV
        /// box. A tessellated point on a plane already lies on the face. On a curved face, though,
        /// an incenter sits on a flat triangle inside the true surface, and a UV midpoint may fall
        /// outside a trimmed face, so both are projected with GetClosestPointOn.
        /// </summary>
        private static double[] GetInteriorPoint(Face2 face, Surface surface, string type, out double clearanceMm)
        {
            double measuredClearance;
            double[] point = FaceInteriorPointCalculator.Find(face.GetTessTriangles(true) as float[], out measuredClearance);
            // Example: a measured clearance of 0.002 m is reported as 2 mm.
            clearanceMm = point == null ? -1 : measuredClearance * 1000.0;
            point = point ?? GetUvMiddlePoint(face, surface);
            if (point == null)
            {
                return null;
            }
            if (clearanceMm >= 0 && type == "plane")
            {
                return point;
            }
            double[] inside = face.GetClosestPointOn(point[0], point[1], point[2]) as double[];
            return inside != null && inside.Length >= 3 ? Take(inside, 0) : point;
        }

        /// <summary>
        /// The UV bounds are read as umin, umax, vmin, vmax. Returns null if they are missing,
        /// there are fewer than four, or the surface is null.
        /// </summary>
        private static double[] GetUvMiddlePoint(Face2 face, Surface surface)
        {
            double[] bounds = face.GetUVBounds() as double[];
            if (bounds == null || bounds.Length < 4 || surface == null)
            {
                return null;
            }
            double[] point = surface.Evaluate((bounds[0] + bounds[1]) / 2.0, (bounds[2] + bounds[3]) / 2.0, 0, 0) as double[];
            return point != null && point.Length >= 3 ? Take(point, 0) : null;
        }

        /// <summary>
        /// A plane takes the face normal. A cylinder takes its axis from values 3..5 and its radius
        /// from value 6 of CylinderParams. A cone takes only an axis from 3..5, so it needs six
        /// values. Sphere, torus and other types get none of these.
        /// </summary>
        private static void SetSurfaceShape(PartFaceInfo info, Face2 face, Surface surface)
        {
            if (info.Type == "plane")
            {
                info.Normal = GetUnitVector(face.Normal as double[]);
                return;
            }
            if (info.Type == "cylinder")
            {
                double[] cylinder = surface.CylinderParams as double[];
                if (cylinder == null || cylinder.Length < 7)
                {
                    return;
                }
                info.Axis = GetUnitVector(Take(cylinder, 3));
                info.RadiusMm = ModelingArgumentReader.ToMillimeters(cylinder[6]);
                return;
            }
            if (info.Type != "cone")
            {
                return;
            }
            double[] cone = surface.ConeParams as double[];
            if (cone != null && cone.Length >= 6)
            {
                info.Axis = GetUnitVector(Take(cone, 3));
            }
        }

        /// <summary>
        /// Returns positive infinity when the closest-point result is unusable, so that candidate
        /// never compares as nearer than a real distance.
        /// </summary>
        public static double GetDistanceMm(object closestPoint, double[] pointMeters)
        {
            double[] closest = GetClosestPoint(closestPoint);
            return closest == null ? double.PositiveInfinity : ModelingArgumentReader.ToMillimeters(GetDistance(closest, pointMeters));
        }

        /// <summary>
        /// Accepts any array of at least three values and keeps only the first three.
        /// </summary>
        private static double[] GetClosestPoint(object value)
        {
            double[] point = value as double[];
            return point != null && point.Length >= 3 ? Take(point, 0) : null;
        }

        /// <summary>
        /// Copies three consecutive values; the caller must make sure offset + 2 is inside the
        /// array.
        /// </summary>
        private static double[] Take(double[] values, int offset)
        {
            return new[] { values[offset], values[offset + 1], values[offset + 2] };
        }

        private static double[] GetMiddle(double[] start, double[] end)
        {
            return new[] { (start[0] + end[0]) / 2.0, (start[1] + end[1]) / 2.0, (start[2] + end[2]) / 2.0 };
        }

        private static double GetDistance(double[] first, double[] second)
        {
            double x = first[0] - second[0];
            double y = first[1] - second[1];
            double z = first[2] - second[2];
            return Math.Sqrt(x * x + y * y + z * z);
        }

        /// <summary>
        /// Returns null for a missing, short or zero-length vector. Otherwise each component is
        /// rounded to six digits, so (3, 0, 4) becomes (0.6, 0, 0.8).
        /// </summary>
        private static double[] GetUnitVector(double[] vector)
        {
            if (vector == null || vector.Length < 3)
            {
                return null;
            }
            double length = Math.Sqrt(vector[0] * vector[0] + vector[1] * vector[1] + vector[2] * vector[2]);
            if (length <= 0)
            {
                return null;
            }
            double x = Math.Round(vector[0] / length, VectorDigits);
            double y = Math.Round(vector[1] / length, VectorDigits);
            double z = Math.Round(vector[2] / length, VectorDigits);
            // Adding 0.0 turns a negative zero, such as a tiny negative component rounded away,
            // into positive zero.
            return new[] { x + 0.0, y + 0.0, z + 0.0 };
        }
    }

    /// <summary>
    /// Picks a point well inside a face by scoring triangle incenters by their distance to the
    /// mesh's open boundary.
    /// </summary>
    internal static class FaceInteriorPointCalculator
    {
        /// <summary>
        /// Each triangle is three vertices of x, y and z floats.
        /// </summary>
        private const int ValuesPerTriangle = 9;
        private const int MaximumCandidateCount = 2000;
        /// <summary>
        /// Coordinates are scaled by 1e7 and rounded to whole numbers for vertex keys, so
        /// 0.0123456789 becomes 123457. This lets vertices shared by neighbouring triangles match
        /// exactly.
        /// </summary>
        private const double VertexKeyScale = 10000000.0;

        /// <summary>
        /// Returns null with clearance 0 when there are no whole triangles; any trailing values
        /// beyond a multiple of nine are ignored.
        /// </summary>
        public static double[] Find(float[] triangles, out double clearance)
        {
            clearance = 0;
            int triangleCount = triangles == null ? 0 : triangles.Length / ValuesPerTriangle;
            if (triangleCount == 0)
            {
                return null;
            }
            var boundary = GetBoundarySegments(triangles, triangleCount);
            // The stride limits how many triangles are scored. With 5000 triangles the stride is 2
            // and 2500 are tested, while 3999 triangles give a stride of 1 and all are tested.
            int stride = Math.Max(1, triangleCount / MaximumCandidateCount);
            double[] best = null;
            double bestClearance = double.NegativeInfinity;
            for (int i = 0; i < triangleCount; i += stride)
            {
                double[] candidate = GetIncenter(triangles, i);
                if (candidate == null)
                {
                    continue;
                }
                double candidateClearance = GetDistanceToSegments(candidate, boundary);
                // The comparison is strict, so on a tie the earliest candidate is kept. When the
                // mesh has no boundary segments, every clearance is infinite and the first valid
                // incenter wins.
                if (candidateClearance > bestClearance)
                {
                    best = candidate;
                    bestClearance = candidateClearance;
                }
            }
            clearance = best == null ? 0 : bestClearance;
            return best;
        }

        /// <summary>
        /// Weights each vertex by the length of the opposite side. For (0,0,0), (4,0,0), (0,3,0)
        /// the sides are 5, 3 and 4, with a perimeter of 12, giving (1, 1, 0). A triangle of zero
        /// perimeter yields null.
        /// </summary>
        private static double[] GetIncenter(float[] triangles, int index)
        {
            double[] a = GetVertex(triangles, index, 0);
            double[] b = GetVertex(triangles, index, 1);
            double[] c = GetVertex(triangles, index, 2);
            double bc = GetDistance(b, c);
            double ac = GetDistance(a, c);
            double ab = GetDistance(a, b);
            double perimeter = bc + ac + ab;
            if (perimeter <= 0)
            {
                return null;
            }
            return new[]
            {
                (bc * a[0] + ac * b[0] + ab * c[0]) / perimeter,
                (bc * a[1] + ac * b[1] + ab * c[1]) / perimeter,
                (bc * a[2] + ac * b[2] + ab * c[2]) / perimeter
            };
        }

        /// <summary>
        /// Boundary segments are the triangle sides used exactly once. Interior sides shared by two
        /// triangles, and sides used three or more times, are left out.
        /// </summary>
        private static System.Collections.Generic.List<double[][]> GetBoundarySegments(float[] triangles, int triangleCount)
        {
            var counts = new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.Ordinal);
            var endpoints = new System.Collections.Generic.Dictionary<string, double[][]>(System.StringComparer.Ordinal);
            for (int i = 0; i < triangleCount; i++)
            {
                for (int edge = 0; edge < 3; edge++)
                {
                    double[] start = GetVertex(triangles, i, edge);
                    double[] end = GetVertex(triangles, i, (edge + 1) % 3);
                    string key = GetSegmentKey(start, end);
                    int count;
                    counts.TryGetValue(key, out count);
                    counts[key] = count + 1;
                    // Only the first occurrence's endpoints are stored, since later occurrences
                    // are the same side.
                    if (count == 0)
                    {
                        endpoints[key] = new[] { start, end };
                    }
                }
            }
            var segments = new System.Collections.Generic.List<double[][]>();
            foreach (var item in counts)
            {
                if (item.Value == 1)
                {
                    segments.Add(endpoints[item.Key]);
                }
            }
            return segments;
        }

        private static string GetSegmentKey(double[] start, double[] end)
        {
            string first = GetVertexKey(start);
            string second = GetVertexKey(end);
            // The two vertex keys are put in ordinal order, so a side traversed A→B and B→A gives
            // the same key.
            return string.CompareOrdinal(first, second) <= 0 ? first + "|" + second : second + "|" + first;
        }

        private static string GetVertexKey(double[] vertex)
        {
            return GetCoordinateKey(vertex[0]) + ";" + GetCoordinateKey(vertex[1]) + ";" + GetCoordinateKey(vertex[2]);
        }

        private static string GetCoordinateKey(double coordinate)
        {
            long scaled = (long)Math.Round(coordinate * VertexKeyScale);
            return scaled.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static double[] GetVertex(float[] triangles, int triangle, int vertex)
        {
            int offset = triangle * ValuesPerTriangle + vertex * 3;
            // Widens each float coordinate to double for the distance arithmetic.
            return new[] { (double)triangles[offset], triangles[offset + 1], triangles[offset + 2] };
        }

        private static double GetDistanceToSegments(double[] point, System.Collections.Generic.List<double[][]> segments)
        {
            double best = double.PositiveInfinity;
            foreach (var segment in segments)
            {
                best = Math.Min(best, GetDistanceToSegment(point, segment[0], segment[1]));
            }
            return best;
        }

        /// <summary>
        /// Projects the point onto the line through the segment and clamps the parameter to [0, 1];
        /// a zero-length segment uses its start. Example: point (2,1,0) and segment (0,0,0)–(1,0,0)
        /// give a parameter of 2, clamped to 1, so the distance is √2.
        /// </summary>
        internal static double GetDistanceToSegment(double[] point, double[] start, double[] end)
        {
            double[] edge = Subtract(end, start);
            double lengthSquared = Dot(edge, edge);
            double parameter = lengthSquared <= 0 ? 0 : Dot(Subtract(point, start), edge) / lengthSquared;
            parameter = Math.Max(0, Math.Min(1, parameter));
            double[] closest = new[] { start[0] + edge[0] * parameter, start[1] + edge[1] * parameter, start[2] + edge[2] * parameter };
            return GetDistance(point, closest);
        }

        private static double GetDistance(double[] first, double[] second)
        {
            double[] difference = Subtract(first, second);
            return Math.Sqrt(Dot(difference, difference));
        }

        private static double[] Subtract(double[] first, double[] second)
        {
            return new[] { first[0] - second[0], first[1] - second[1], first[2] - second[2] };
        }

        private static double Dot(double[] first, double[] second)
        {
            return first[0] * second[0] + first[1] * second[1] + first[2] * second[2];
        }
    }

    internal static class PartSketchFeatureTools
    {
        /// <summary>
        /// These are the GetTypeName2 results that mark 2D and 3D sketch features.
        /// </summary>
        private const string SketchTypeName = "ProfileFeature";
        private const string Sketch3DTypeName = "3DProfileFeature";

        /// <summary>
        /// Fails with PARTFEATURE-001 when no feature has the name and PARTFEATURE-002 for the
        /// wrong type. A 3D sketch is accepted only when allow3D is true.
        /// </summary>
        public static Feature FindSketch(ModelDoc2 document, string name, string argument, bool allow3D, out string error)
        {
            error = "";
            Feature feature = ModelingSelection.FindFeature(document, name);
            if (feature == null)
            {
                error = "[PARTFEATURE-001] The part has no sketch '" + name + "' (argument '" + argument + "'). Check the sketch name in the FeatureManager tree.";
                return null;
            }
            string type = feature.GetTypeName2() ?? "";
            if (string.Equals(type, SketchTypeName, System.StringComparison.Ordinal))
            {
                return feature;
            }
            if (allow3D && string.Equals(type, Sketch3DTypeName, System.StringComparison.Ordinal))
            {
                return feature;
            }
            error = "[PARTFEATURE-002] '" + feature.Name + "' (argument '" + argument + "') is a " + type + " feature, not a " + (allow3D ? "sketch" : "2D sketch") + ".";
            return null;
        }

        public static bool SelectSketch(ModelDoc2 document, Feature sketch, bool append, int mark)
        {
            // Contour selection is switched off even when the sketch is null, in which case the
            // method returns false without selecting.
            document.SelectionManager.EnableContourSelection = false;
            return sketch != null && sketch.Select2(append, mark);
        }

        /// <summary>
        /// Walks the feature's sub-features in order and keeps the 2D and 3D sketches. The walk
        /// ends at the first sub-feature that is not a Feature.
        /// </summary>
        public static System.Collections.Generic.List<Feature> GetSketches(Feature feature)
        {
            var sketches = new System.Collections.Generic.List<Feature>();
            object subValue = feature.GetFirstSubFeature();
            while (subValue != null)
            {
                Feature sub = subValue as Feature;
                if (sub != null)
                {
                    string type = sub.GetTypeName2() ?? "";
                    if (string.Equals(type, SketchTypeName, System.StringComparison.Ordinal) || string.Equals(type, Sketch3DTypeName, System.StringComparison.Ordinal))
                    {
                        sketches.Add(sub);
                    }
                }
                subValue = sub == null ? null : sub.GetNextSubFeature();
            }
            return sketches;
        }

        public static bool HasSolidBody(ModelingPartSession session)
        {
            return ModelingTopologyLocator.GetBodies(session.Part, swBodyType_e.swSolidBody).Count > 0;
        }

        /// <summary>
        /// The geometry summary reflects the part at the time of the call. Rebuild warnings are
        /// added only for the Create action.
        /// </summary>
        public static ModelingFeatureReport CreateReport(ModelingPartSession session, PartFeatureAction action, ModelingFeatureInfo feature)
        {
            var report = new ModelingFeatureReport
            {
                Action = PartFeatureArguments.GetActionName(action),
                DocumentName = session.DocumentName,
                DocumentPath = session.DocumentPath,
                Feature = feature,
                Geometry = PartGeometrySummaryReader.Read(session.Part)
            };
            if (action == PartFeatureAction.Create)
            {
                AddRebuildWarning(report);
            }
            return report;
        }

        /// <summary>
        /// An ErrorCode of 0 adds nothing. A rebuild error, which means the feature adds no
        /// geometry, gets PARTFEATURE-003, and any other non-zero code gets PARTFEATURE-004.
        /// </summary>
        private static void AddRebuildWarning(ModelingFeatureReport report)
        {
            ModelingFeatureInfo feature = report.Feature;
            if (feature == null || feature.ErrorCode == 0)
            {
                return;
            }
            if (ModelingFeatureTools.HasRebuildError(feature))
            {
                report.Warnings.Add("[PARTFEATURE-003] SolidWorks created the feature '" + feature.Name + "' with the rebuild error " + feature.ErrorName + ": it adds no geometry. Delete it and repeat with a corrected sketch or arguments.");
                return;
            }
            report.Warnings.Add("[PARTFEATURE-004] SolidWorks reports the rebuild warning " + feature.ErrorName + " for the feature '" + feature.Name + "'.");
        }

        /// <summary>
        /// The feature info and sketch names are captured before ModelingFeatureTools.Delete runs,
        /// because the report is built from them afterwards. The shared-sketch check runs only when
        /// sketches are to be deleted. AreSketchesDeleted stays false when the feature had no
        /// sketches.
        /// </summary>
        public static PartSketchFeatureReport Delete(ModelingPartSession session, string name, System.Collections.Generic.ICollection<string> typeNames, string featureKind, bool deleteSketches, out string error)
        {
            Feature feature = FindFeatureOfType(session.Document, name, typeNames, featureKind, out error);
            if (feature == null)
            {
                return null;
            }
            var info = ModelingFeatureTools.GetInfo(feature);
            var sketches = GetSketches(feature);
            if (deleteSketches && !AreSketchesUnshared(feature, sketches, out error))
            {
                return null;
            }
            var names = new System.Collections.Generic.List<string>();
            foreach (Feature sketch in sketches)
            {
                names.Add(sketch.Name ?? "");
            }
            if (!ModelingFeatureTools.Delete(session.Document, feature, deleteSketches, out error))
            {
                return null;
            }
            var report = new PartSketchFeatureReport(CreateReport(session, PartFeatureAction.Delete, info));
            report.SketchNames.AddRange(names);
            report.AreSketchesDeleted = deleteSketches && names.Count > 0;
            return report;
        }

        /// <summary>
        /// The feature's own name is removed from each sketch's dependents. The first sketch that
        /// still has other users stops the check with PARTFEATURE-007 naming those users.
        /// </summary>
        private static bool AreSketchesUnshared(Feature feature, System.Collections.Generic.List<Feature> sketches, out string error)
        {
            error = "";
            foreach (Feature sketch in sketches)
            {
                var users = ModelingFeatureTools.GetDependentNames(sketch);
                users.Remove(feature.Name);
                if (users.Count > 0)
                {
                    error = "[PARTFEATURE-007] The sketch '" + sketch.Name + "' is also used by: " + string.Join(", ", users.ToArray()) + ". Repeat with the sketches kept or delete those features first.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts the feature only if its GetTypeName2 result appears in typeNames. Otherwise it
        /// reports PARTFEATURE-005 for a missing name or PARTFEATURE-006 for a type mismatch.
        /// </summary>
        private static Feature FindFeatureOfType(ModelDoc2 document, string name, System.Collections.Generic.ICollection<string> typeNames, string featureKind, out string error)
        {
            error = "";
            Feature feature = ModelingSelection.FindFeature(document, name);
            if (feature == null)
            {
                error = "[PARTFEATURE-005] The part has no feature '" + name + "'. Check the feature name in the FeatureManager tree.";
                return null;
            }
            string type = feature.GetTypeName2() ?? "";
            if (typeNames.Contains(type))
            {
                return feature;
            }
            error = "[PARTFEATURE-006] The feature '" + feature.Name + "' is a " + type + " feature, not " + featureKind + ". Delete it with the tool that created it.";
            return null;
        }
    }
}
