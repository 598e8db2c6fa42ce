/*
 * Finds, on a part's visible solid bodies, the faces and edges to mate against along its main
 * rotational axis. Read collects every face, groups cylindrical faces by shared axis and picks the
 * axis with the most parallel cylinder area, preferring one that carries bore area. It then keeps
 * the cylinders and planar faces that line up with that axis, plus the closed circular edges of
 * those planar faces. The instance holds these lists unchanged, and its getters choose among them.
 * They take smallest radii when any axial cylinder is concave, and largest radii or areas
 * otherwise.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal sealed class MateReferenceTopology
    {
        /// <summary>
        /// Tolerance for comparing distances, radii and axial positions, so numeric noise neither
        /// splits equal values nor makes a closed edge look open.
        /// </summary>
        private const double DistanceTolerance = 0.000001;

        private readonly ProductAxis axis;
        private readonly System.Collections.Generic.List<CylinderFace> cylinders;
        private readonly System.Collections.Generic.List<EndFace> endFaces;
        /// <summary>
        /// Closed circular edges of the end faces, centred on and square to the axis, each tagged
        /// with its radius, the area of its end face and whether its adjacent curved face runs past
        /// the end face outwards.
        /// </summary>
        private readonly System.Collections.Generic.List<SeatingEdgeCandidate> candidates;
        /// <summary>
        /// True when any axial cylinder is concave; it switches every getter between choosing
        /// smallest radii and choosing largest radii or areas.
        /// </summary>
        private readonly bool hasBore;

        private MateReferenceTopology(ProductAxis axis, System.Collections.Generic.List<CylinderFace> cylinders, System.Collections.Generic.List<EndFace> endFaces, System.Collections.Generic.List<SeatingEdgeCandidate> candidates)
        {
            this.axis = axis;
            this.cylinders = cylinders;
            this.endFaces = endFaces;
            this.candidates = candidates;
            hasBore = cylinders.Exists(delegate (CylinderFace cylinder) { return cylinder.IsConcave; });
        }

        /// <summary>
        /// Returns null when no cylinder faces are found, either because the model is not a part or
        /// because no solid face is cylindrical, since no axis can then be chosen. The axis search
        /// uses every cylinder, but only the cylinders the axis contains are kept, so holes on
        /// other axes never become seating references.
        /// </summary>
        public static MateReferenceTopology Read(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            System.Collections.Generic.List<SolidWorks.Interop.sldworks.Face2> faces = GetSolidFaces(model);
            System.Collections.Generic.List<CylinderFace> cylinders = FindCylinders(faces);
            ProductAxis axis = FindMainAxis(cylinders);
            if (axis == null) return null;
            System.Collections.Generic.List<CylinderFace> axialCylinders = cylinders.FindAll(delegate (CylinderFace cylinder) { return axis.Contains(cylinder.Origin, cylinder.Direction); });
            System.Collections.Generic.List<EndFace> endFaces = FindEndFaces(faces, axis);
            return new MateReferenceTopology(axis, axialCylinders, endFaces, FindSeatingEdges(endFaces, axis));
        }

        public SolidWorks.Interop.sldworks.Edge GetSeatingEdge()
        {
            // With a bore, the smallest-radius seating edge wins. Without one, the largest-radius
            // under-head candidate is taken, then the largest of all candidates; with no
            // candidates at all, the largest circle at an axial end of the cylinders is used.
            SeatingEdgeCandidate chosen = hasBore
                ? GetEdge(candidates, true)
                : GetEdge(candidates.FindAll(delegate (SeatingEdgeCandidate candidate) { return candidate.IsUnderHead; }), false) ?? GetEdge(candidates, false);
            if (chosen != null) return chosen.Edge;
            return GetBodyEndEdge();
        }

        /// <summary>
        /// Considers only cylinders whose concavity matches hasBore: with a bore, the concave face
        /// of smallest radius wins, otherwise the convex face of largest area. Returns null when
        /// none match; strict comparisons keep the earlier face on ties.
        /// </summary>
        public SolidWorks.Interop.sldworks.Face2 GetSeatingCylinderFace()
        {
            CylinderFace chosen = null;
            foreach (CylinderFace cylinder in cylinders)
            {
                if (cylinder.IsConcave != hasBore) continue;
                if (chosen == null || IsBetterCylinder(cylinder, chosen)) chosen = cylinder;
            }
            return chosen != null ? chosen.Face : null;
        }

        /// <summary>
        /// Ties keep the first face found; returns null when no planar face is square to the axis.
        /// </summary>
        public SolidWorks.Interop.sldworks.Face2 GetLargestEndFace()
        {
            EndFace chosen = null;
            foreach (EndFace endFace in endFaces)
            {
                if (chosen == null || endFace.Area > chosen.Area) chosen = endFace;
            }
            return chosen != null ? chosen.Face : null;
        }

        private bool IsBetterCylinder(CylinderFace cylinder, CylinderFace best)
        {
            return hasBore ? cylinder.Radius < best.Radius : cylinder.Area > best.Area;
        }

        /// <summary>
        /// Fallback when the end faces give no candidates. Among circles on the axial cylinders'
        /// edges that sit at the lowest or highest axial position, it keeps the largest radius. A
        /// circle must beat the current best by more than the tolerance, so near-equal radii keep
        /// the earlier circle.
        /// </summary>
        private SolidWorks.Interop.sldworks.Edge GetBodyEndEdge()
        {
            System.Collections.Generic.List<AxisCircle> circles = FindAxisCircles();
            AxisCircle best = null;
            foreach (AxisCircle circle in circles)
            {
                if (!IsAtBodyEnd(circle, circles)) continue;
                if (best == null || circle.Radius > best.Radius + DistanceTolerance) best = circle;
            }
            return best != null ? best.Edge : null;
        }

        /// <summary>
        /// A circle counts as an end when no other circle lies more than the tolerance before it,
        /// or none lies more than the tolerance after it. For positions 0, 0.01 and 0.02, only 0
        /// and 0.02 qualify; a lone circle qualifies too.
        /// </summary>
        private static bool IsAtBodyEnd(AxisCircle circle, System.Collections.Generic.List<AxisCircle> circles)
        {
            bool before = circles.Exists(delegate (AxisCircle other) { return other.Position < circle.Position - DistanceTolerance; });
            bool after = circles.Exists(delegate (AxisCircle other) { return other.Position > circle.Position + DistanceTolerance; });
            return !before || !after;
        }

        /// <summary>
        /// Collects the closed circular edges of the axial cylinder faces that are parallel to and
        /// centred on the axis, with each edge's radius and its position along the axis. An edge
        /// bounding two axial cylinders is visited once per face.
        /// </summary>
        private System.Collections.Generic.List<AxisCircle> FindAxisCircles()
        {
            System.Collections.Generic.List<AxisCircle> result = new System.Collections.Generic.List<AxisCircle>();
            foreach (CylinderFace cylinder in cylinders)
            {
                object[] edges = cylinder.Face.GetEdges() as object[];
                if (edges == null) continue;
                foreach (object objectEdge in edges)
                {
                    SolidWorks.Interop.sldworks.Edge edge = objectEdge as SolidWorks.Interop.sldworks.Edge;
                    double[] circle = GetClosedCircle(edge);
                    if (circle == null) continue;
                    // CircleParams holds the centre in entries 0 to 2, the axis direction in 3 to
                    // 5 and the radius in 6, which is why GetClosedCircle requires at least seven
                    // values.
                    double[] origin = AxisMath.Take(circle, 0);
                    if (!axis.IsParallel(AxisMath.Take(circle, 3)) || !axis.IsOnAxis(origin)) continue;
                    result.Add(new AxisCircle { Edge = edge, Radius = circle[6], Position = axis.GetPosition(origin) });
                }
            }
            return result;
        }

        /// <summary>
        /// Asks only for visible solid bodies. Any document that is not a part gives an empty list,
        /// which later makes Read return null.
        /// </summary>
        private static System.Collections.Generic.List<SolidWorks.Interop.sldworks.Face2> GetSolidFaces(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            System.Collections.Generic.List<SolidWorks.Interop.sldworks.Face2> faces = new System.Collections.Generic.List<SolidWorks.Interop.sldworks.Face2>();
            SolidWorks.Interop.sldworks.PartDoc part = model as SolidWorks.Interop.sldworks.PartDoc;
            object[] bodies = part == null ? null : part.GetBodies2((int)SolidWorks.Interop.swconst.swBodyType_e.swSolidBody, true) as object[];
            if (bodies == null) return faces;
            foreach (object objectBody in bodies)
            {
                SolidWorks.Interop.sldworks.Body2 body = objectBody as SolidWorks.Interop.sldworks.Body2;
                object[] bodyFaces = body == null ? null : body.GetFaces() as object[];
                if (bodyFaces == null) continue;
                foreach (object objectFace in bodyFaces)
                {
                    SolidWorks.Interop.sldworks.Face2 face = objectFace as SolidWorks.Interop.sldworks.Face2;
                    if (face != null) faces.Add(face);
                }
            }
            return faces;
        }

        private static System.Collections.Generic.List<CylinderFace> FindCylinders(System.Collections.Generic.List<SolidWorks.Interop.sldworks.Face2> faces)
        {
            System.Collections.Generic.List<CylinderFace> cylinders = new System.Collections.Generic.List<CylinderFace>();
            foreach (SolidWorks.Interop.sldworks.Face2 face in faces)
            {
                SolidWorks.Interop.sldworks.Surface surface = face.GetSurface() as SolidWorks.Interop.sldworks.Surface;
                // CylinderParams gives the origin in entries 0 to 2, the axis direction in 3 to 5
                // and the radius in 6; shorter arrays are skipped.
                double[] cylinder = surface == null || !surface.IsCylinder() ? null : surface.CylinderParams as double[];
                if (cylinder == null || cylinder.Length < 7) continue;
                // A face whose sense is reversed from its cylindrical surface has its material
                // outside the cylinder, as in a bore, so it is recorded as concave.
                cylinders.Add(new CylinderFace
                {
                    Face = face,
                    Origin = AxisMath.Take(cylinder, 0),
                    Direction = AxisMath.Take(cylinder, 3),
                    Radius = cylinder[6],
                    Area = face.GetArea(),
                    IsConcave = !face.FaceInSurfaceSense()
                });
            }
            return cylinders;
        }

        /// <summary>
        /// First finds the direction with the most cylinder area summed over all parallel axes.
        /// Among the axes with that direction, it prefers the one with the most bore area, else the
        /// most total area. Example: A (area 3) and B (area 2) are parallel and C (area 4) is not;
        /// A and B each score 5 and beat C, and if only B has bore area, B becomes the axis.
        /// Returns null when there are no cylinders.
        /// </summary>
        private static ProductAxis FindMainAxis(System.Collections.Generic.List<CylinderFace> cylinders)
        {
            System.Collections.Generic.List<AxisCandidate> candidates = GroupByAxis(cylinders);
            AxisCandidate direction = GetLargestDirection(candidates);
            if (direction == null) return null;
            System.Collections.Generic.List<AxisCandidate> parallel = candidates.FindAll(delegate (AxisCandidate candidate) { return candidate.Axis.IsParallel(direction.Axis.Direction); });
            // The direction's own axis is returned only when no parallel axis has a positive area.
            AxisCandidate preferred = GetLargest(parallel, true) ?? GetLargest(parallel, false);
            return preferred != null ? preferred.Axis : direction.Axis;
        }

        /// <summary>
        /// Each cylinder joins the first existing group whose axis contains its origin and
        /// direction; otherwise it starts a new group, so the first cylinder seen on a line defines
        /// that group's axis. Area sums all members, while BoreArea sums only the concave ones.
        /// </summary>
        private static System.Collections.Generic.List<AxisCandidate> GroupByAxis(System.Collections.Generic.List<CylinderFace> cylinders)
        {
            System.Collections.Generic.List<AxisCandidate> candidates = new System.Collections.Generic.List<AxisCandidate>();
            foreach (CylinderFace cylinder in cylinders)
            {
                AxisCandidate candidate = candidates.Find(delegate (AxisCandidate axis) { return axis.Axis.Contains(cylinder.Origin, cylinder.Direction); });
                if (candidate == null)
                {
                    candidate = new AxisCandidate { Axis = new ProductAxis(cylinder.Origin, cylinder.Direction) };
                    candidates.Add(candidate);
                }
                candidate.Area += cylinder.Area;
                if (cylinder.IsConcave) candidate.BoreArea += cylinder.Area;
            }
            return candidates;
        }

        /// <summary>
        /// Scores each axis by the total area of all axes parallel to it, itself included, so
        /// coaxial and offset parallel cylinders count together; the strict comparison lets the
        /// first axis win a tie.
        /// </summary>
        private static AxisCandidate GetLargestDirection(System.Collections.Generic.List<AxisCandidate> axes)
        {
            AxisCandidate result = null;
            double bestArea = 0;
            foreach (AxisCandidate axis in axes)
            {
                double area = 0;
                foreach (AxisCandidate other in axes)
                {
                    if (!other.Axis.IsParallel(axis.Axis.Direction)) continue;
                    area += other.Area;
                }
                if (result != null && area <= bestArea) continue;
                result = axis;
                bestArea = area;
            }
            return result;
        }

        /// <summary>
        /// Zero or negative areas never qualify, so with byBoreArea set and no concave cylinders it
        /// returns null and the caller falls back to total area.
        /// </summary>
        private static AxisCandidate GetLargest(System.Collections.Generic.List<AxisCandidate> axes, bool byBoreArea)
        {
            AxisCandidate result = null;
            double bestArea = 0;
            foreach (AxisCandidate axis in axes)
            {
                double area = byBoreArea ? axis.BoreArea : axis.Area;
                if (area <= 0 || (result != null && area <= bestArea)) continue;
                result = axis;
                bestArea = area;
            }
            return result;
        }

        /// <summary>
        /// Keeps planar faces whose normal is parallel to the axis and records which way along the
        /// axis each one faces: +1 when the normal has a positive component along the axis
        /// direction, otherwise -1.
        /// </summary>
        private static System.Collections.Generic.List<EndFace> FindEndFaces(System.Collections.Generic.List<SolidWorks.Interop.sldworks.Face2> faces, ProductAxis axis)
        {
            System.Collections.Generic.List<EndFace> result = new System.Collections.Generic.List<EndFace>();
            foreach (SolidWorks.Interop.sldworks.Face2 face in faces)
            {
                SolidWorks.Interop.sldworks.Surface surface = face.GetSurface() as SolidWorks.Interop.sldworks.Surface;
                double[] normal = surface == null || !surface.IsPlane() ? null : GetOutwardNormal(face);
                if (normal == null || !axis.IsParallel(normal)) continue;
                result.Add(new EndFace { Face = face, Area = face.GetArea(), OutwardDirection = AxisMath.Dot(normal, axis.Direction) > 0 ? 1 : -1 });
            }
            return result;
        }

        /// <summary>
        /// Edges that fail any check in CreateCandidate are dropped. The result can therefore be
        /// empty, which sends GetSeatingEdge to its body-end fallback.
        /// </summary>
        private static System.Collections.Generic.List<SeatingEdgeCandidate> FindSeatingEdges(System.Collections.Generic.List<EndFace> endFaces, ProductAxis axis)
        {
            System.Collections.Generic.List<SeatingEdgeCandidate> candidates = new System.Collections.Generic.List<SeatingEdgeCandidate>();
            foreach (EndFace endFace in endFaces)
            {
                object[] edges = endFace.Face.GetEdges() as object[];
                if (edges == null) continue;
                foreach (object objectEdge in edges)
                {
                    SeatingEdgeCandidate candidate = CreateCandidate(objectEdge as SolidWorks.Interop.sldworks.Edge, endFace, axis);
                    if (candidate != null) candidates.Add(candidate);
                }
            }
            return candidates;
        }

        /// <summary>
        /// Accepts a closed circle centred on and square to the axis whose other adjacent face is
        /// curved. IsUnderHead is judged from that curved face relative to the circle's axial
        /// position and the end face's outward direction.
        /// </summary>
        private static SeatingEdgeCandidate CreateCandidate(SolidWorks.Interop.sldworks.Edge edge, EndFace endFace, ProductAxis axis)
        {
            double[] circle = GetClosedCircle(edge);
            if (circle == null) return null;

            double[] origin = AxisMath.Take(circle, 0);
            if (!axis.IsParallel(AxisMath.Take(circle, 3)) || !axis.IsOnAxis(origin)) return null;
            SolidWorks.Interop.sldworks.Face2 curvedFace = GetCurvedFace(edge);
            if (curvedFace == null) return null;

            return new SeatingEdgeCandidate
            {
                Edge = edge,
                Radius = circle[6],
                EndFaceArea = endFace.Area,
                IsUnderHead = IsFaceOutside(curvedFace, axis, axis.GetPosition(origin), endFace.OutwardDirection)
            };
        }

        /// <summary>
        /// An edge qualifies only if its curve is a circle and its start and end points coincide
        /// within the tolerance, making it a full circle rather than an arc. Those points are
        /// entries 0 to 2 and 3 to 5 of the curve parameters.
        /// </summary>
        private static double[] GetClosedCircle(SolidWorks.Interop.sldworks.Edge edge)
        {
            SolidWorks.Interop.sldworks.Curve curve = edge == null ? null : edge.GetCurve() as SolidWorks.Interop.sldworks.Curve;
            if (curve == null || !curve.IsCircle()) return null;
            double[] parameters = edge.GetCurveParams2() as double[];
            if (parameters == null || parameters.Length < 6) return null;
            if (AxisMath.Distance(AxisMath.Take(parameters, 0), AxisMath.Take(parameters, 3)) > DistanceTolerance) return null;
            double[] circle = curve.CircleParams as double[];
            return circle != null && circle.Length >= 7 ? circle : null;
        }

        /// <summary>
        /// Returns the first adjacent face whose surface is not a plane, or null when both
        /// neighbours are planar or missing.
        /// </summary>
        private static SolidWorks.Interop.sldworks.Face2 GetCurvedFace(SolidWorks.Interop.sldworks.Edge edge)
        {
            object[] faces = edge.GetTwoAdjacentFaces2() as object[];
            if (faces == null) return null;
            foreach (object objectFace in faces)
            {
                SolidWorks.Interop.sldworks.Face2 face = objectFace as SolidWorks.Interop.sldworks.Face2;
                SolidWorks.Interop.sldworks.Surface surface = face == null ? null : face.GetSurface() as SolidWorks.Interop.sldworks.Surface;
                if (surface != null && !surface.IsPlane()) return face;
            }
            return null;
        }

        /// <summary>
        /// True when any edge of the curved face has an endpoint beyond the seat plane in the end
        /// face's outward direction. Example: with the seat at 0.01, outward direction -1 and an
        /// edge running from 0.01 to 0.004, the end gives (0.004 - 0.01) * -1 = 0.006, above the
        /// tolerance, so the face counts as outside.
        /// </summary>
        private static bool IsFaceOutside(SolidWorks.Interop.sldworks.Face2 face, ProductAxis axis, double seatPosition, int outwardDirection)
        {
            object[] edges = face.GetEdges() as object[];
            if (edges == null) return false;
            foreach (object objectEdge in edges)
            {
                SolidWorks.Interop.sldworks.Edge edge = objectEdge as SolidWorks.Interop.sldworks.Edge;
                double[] parameters = edge == null ? null : edge.GetCurveParams2() as double[];
                if (parameters == null || parameters.Length < 6) continue;
                double start = axis.GetPosition(AxisMath.Take(parameters, 0)) - seatPosition;
                double end = axis.GetPosition(AxisMath.Take(parameters, 3)) - seatPosition;
                if (start * outwardDirection > DistanceTolerance || end * outwardDirection > DistanceTolerance) return true;
            }
            return false;
        }

        /// <summary>
        /// Takes the first three entries of the face normal; a missing or short array gives null,
        /// which FindEndFaces treats as not an end face.
        /// </summary>
        private static double[] GetOutwardNormal(SolidWorks.Interop.sldworks.Face2 face)
        {
            double[] normal = face.Normal as double[];
            return normal != null && normal.Length >= 3 ? AxisMath.Take(normal, 0) : null;
        }

        /// <summary>
        /// Returns null for an empty list; otherwise the best candidate by IsBetter, with the
        /// earlier candidate kept on a full tie.
        /// </summary>
        private static SeatingEdgeCandidate GetEdge(System.Collections.Generic.List<SeatingEdgeCandidate> candidates, bool preferSmaller)
        {
            SeatingEdgeCandidate result = null;
            foreach (SeatingEdgeCandidate candidate in candidates)
            {
                if (result == null || IsBetter(candidate, result, preferSmaller)) result = candidate;
            }
            return result;
        }

        /// <summary>
        /// Radii that differ by more than the tolerance decide by size in the preferred direction;
        /// closer radii fall back to the larger end-face area. Example: radii 0.005 and
        /// 0.0050000004 count as equal, so the edge on the larger face wins.
        /// </summary>
        private static bool IsBetter(SeatingEdgeCandidate candidate, SeatingEdgeCandidate best, bool preferSmaller)
        {
            double radiusDifference = candidate.Radius - best.Radius;
            if (System.Math.Abs(radiusDifference) > DistanceTolerance) return preferSmaller ? radiusDifference < 0 : radiusDifference > 0;
            return candidate.EndFaceArea > best.EndFaceArea;
        }

        private sealed class CylinderFace
        {
            public SolidWorks.Interop.sldworks.Face2 Face { get; set; }
            public double[] Origin { get; set; }
            public double[] Direction { get; set; }
            public double Radius { get; set; }
            public double Area { get; set; }
            public bool IsConcave { get; set; }
        }

        /// <summary>
        /// One group of cylinders sharing an axis; BoreArea counts only the concave members.
        /// </summary>
        private sealed class AxisCandidate
        {
            public ProductAxis Axis { get; set; }
            public double Area { get; set; }
            public double BoreArea { get; set; }
        }

        /// <summary>
        /// OutwardDirection is +1 or -1 relative to the main axis direction.
        /// </summary>
        private sealed class EndFace
        {
            public SolidWorks.Interop.sldworks.Face2 Face { get; set; }
            public double Area { get; set; }
            public int OutwardDirection { get; set; }
        }

        private sealed class SeatingEdgeCandidate
        {
            public SolidWorks.Interop.sldworks.Edge Edge { get; set; }
            public double Radius { get; set; }
            public double EndFaceArea { get; set; }
            public bool IsUnderHead { get; set; }
        }

        /// <summary>
        /// Position is the circle centre's coordinate along the main axis, which IsAtBodyEnd
        /// compares.
        /// </summary>
        private sealed class AxisCircle
        {
            public SolidWorks.Interop.sldworks.Edge Edge { get; set; }
            public double Radius { get; set; }
            public double Position { get; set; }
        }
    }
}
