/*
 * Describes how a rolled steel profile sketch is laid out and dimensioned before anything is
 * drawn. RolledSteelProfileLayout maps each profile kind to fixed edge indices: angles get edges
 * 0–7 with a back edge, and other kinds get edges 0–11 with no back edge and centre axes instead.
 * RolledSteelProfileSketchPlan combines geometry, contour and layout. It picks how a sloped flange
 * is controlled from where the reference offset lies, and lists the dimensions in the order they
 * are placed.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class RolledSteelProfileLayout
    {
        /// <summary>
        /// These edge indices mean the same in both layouts, so constraint code can use them
        /// without checking the kind.
        /// </summary>
        public const int BottomEdge = 0;
        public const int TopEdge = 6;
        public const int RightTipEdge = 1;

        private RolledSteelProfileLayout()
        {
        }

        public int[] TipEdges { get; private set; }
        public int[] FlangeFaceEdges { get; private set; }
        public int[] WebEdges { get; private set; }
        public int BackEdge { get; private set; }
        public int LeftEdge { get; private set; }
        public int[][] AlignedVertices { get; private set; }

        /// <summary>
        /// A negative back edge marks the symmetric layout, which is dimensioned through axes
        /// centred on the origin.
        /// </summary>
        public bool HasCenterAxes => BackEdge < 0;

        public static RolledSteelProfileLayout Create(RolledSteelProfileKind kind)
        {
            if (kind == RolledSteelProfileKind.Angle)
            {
                return new RolledSteelProfileLayout
                {
                    TipEdges = new[] { 1, 5 },
                    FlangeFaceEdges = new[] { 2, 4 },
                    WebEdges = new[] { 3 },
                    BackEdge = 7,
                    LeftEdge = 7,
                    AlignedVertices = new[] { new[] { 1, 6 } }
                };
            }

            return new RolledSteelProfileLayout
            {
                TipEdges = new[] { 1, 5, 7, 11 },
                FlangeFaceEdges = new[] { 2, 4, 8, 10 },
                WebEdges = new[] { 3, 9 },
                BackEdge = -1,
                LeftEdge = 11,
                AlignedVertices = new[] { new[] { 1, 6 }, new[] { 0, 7 } }
            };
        }

        /// <summary>
        /// The back edge of −1 in the symmetric layout never matches, because edge indices start at
        /// 0.
        /// </summary>
        public bool IsVerticalEdge(int edge)
        {
            return Array.IndexOf(TipEdges, edge) >= 0 ||
                   Array.IndexOf(WebEdges, edge) >= 0 || edge == BackEdge;
        }

        public bool IsFlangeFaceEdge(int edge) => Array.IndexOf(FlangeFaceEdges, edge) >= 0;
    }

    internal sealed class RolledSteelProfileSketchPlan
    {
        /// <summary>
        /// Used to decide whether the reference offset coincides with the root or toe offset,
        /// absorbing rounding in the computed offsets.
        /// </summary>
        private const double Tolerance = 0.0000001;

        private RolledSteelProfileSketchPlan()
        {
        }

        public RolledSteelProfileGeometry Geometry { get; private set; }
        public RolledSteelProfileContour Contour { get; private set; }
        public RolledSteelProfileLayout Layout { get; private set; }
        public RolledSteelFlangeMode FlangeMode { get; private set; }
        public double GaugeX { get; private set; }
        public IList<ProfileSketchDimension> Dimensions { get; private set; }

        public bool IsColdFormed => Geometry.Form == RolledSteelProfileForm.ColdFormed;

        /// <summary>
        /// The returned indices point into both Contour.Corners and the sketch's Arcs, which is how
        /// the radius dimensions find their arc.
        /// </summary>
        public IList<int> GetArcCorners(RolledSteelCornerRole role)
        {
            var corners = new List<int>();
            for (var index = 0; index < Contour.Corners.Length; index++)
            {
                var corner = Contour.Corners[index];
                if (corner.HasArc && corner.Vertex.Role == role)
                    corners.Add(index);
            }

            return corners;
        }

        /// <summary>
        /// Dimensions are computed last because GetDimensions reads Geometry, FlangeMode and
        /// Contour, which must already be set.
        /// </summary>
        public static RolledSteelProfileSketchPlan Create(RolledSteelProfileGeometry geometry)
        {
            if (geometry == null)
                throw new ArgumentNullException("geometry",
                    "[STEELPLAN-001] Profile geometry is not provided.");

            var plan = new RolledSteelProfileSketchPlan
            {
                Geometry = geometry,
                Contour = RolledSteelProfileContour.Create(geometry),
                Layout = RolledSteelProfileLayout.Create(geometry.Kind),
                FlangeMode = GetFlangeMode(geometry),
                GaugeX = GetGaugeX(geometry)
            };
            plan.Dimensions = plan.GetDimensions();
            return plan;
        }

        /// <summary>
        /// A slope of zero or less means parallel flanges. Otherwise the thickness is dimensioned
        /// at the root or the toe when the reference offset matches either within tolerance. Any
        /// other offset needs the extra gauge and an "x" dimension.
        /// </summary>
        private static RolledSteelFlangeMode GetFlangeMode(RolledSteelProfileGeometry geometry)
        {
            if (geometry.Slope <= 0)
                return RolledSteelFlangeMode.Parallel;
            if (Math.Abs(geometry.ReferenceOffset - geometry.RootOffset) <= Tolerance)
                return RolledSteelFlangeMode.SlopeAtRoot;
            if (Math.Abs(geometry.ReferenceOffset - geometry.ToeOffset) <= Tolerance)
                return RolledSteelFlangeMode.SlopeAtToe;
            return RolledSteelFlangeMode.SlopeGauge;
        }

        private static double GetGaugeX(RolledSteelProfileGeometry geometry)
        {
            // Example for an angle: width 100 and reference offset 30 give sketch X −20.
            if (geometry.Kind != RolledSteelProfileKind.Angle)
                return geometry.ReferenceOffset;

            // The sketch origin is placed at the middle of the width, so convert to
            // a sketch X coordinate where x=0 is the center of the profile.
            return geometry.ReferenceOffset - geometry.Width / 2.0;
        }

        /// <summary>
        /// Cold-formed profiles list "tf" first as a reference dimension and skip slope and offset.
        /// All other profiles get a driving "tf" after "tw". Radii are listed only when matching
        /// arcs exist.
        /// </summary>
        private IList<ProfileSketchDimension> GetDimensions()
        {
            var planned = new List<ProfileSketchDimension>();
            if (IsColdFormed)
                planned.Add(ProfileSketchDimension.CreateReference("tf", Geometry.FlangeThickness));
            planned.Add(ProfileSketchDimension.CreateDriving("h", Geometry.Height));
            planned.Add(ProfileSketchDimension.CreateDriving("b", Geometry.Width));
            planned.Add(ProfileSketchDimension.CreateDriving("tw", Geometry.WebThickness));
            if (!IsColdFormed)
                AddFlangeDimensions(planned);
            AddRadius(planned, "r1", RolledSteelCornerRole.Root, Geometry.RootRadius);
            AddRadius(planned, "r2", RolledSteelCornerRole.Toe, Geometry.ToeRadius);
            return planned;
        }

        private void AddFlangeDimensions(ICollection<ProfileSketchDimension> planned)
        {
            planned.Add(ProfileSketchDimension.CreateDriving("tf", Geometry.FlangeThickness));
            if (FlangeMode == RolledSteelFlangeMode.Parallel)
                return;

            // The slope ratio becomes an angle in radians, for example 0.08 gives Math.Atan(0.08)
            // ≈ 0.0798.
            planned.Add(ProfileSketchDimension.CreateDriving("slope", Math.Atan(Geometry.Slope)));
            if (FlangeMode != RolledSteelFlangeMode.SlopeGauge)
                return;
            planned.Add(ProfileSketchDimension.CreateDriving("x", Geometry.ReferenceOffset));
        }

        private void AddRadius(ICollection<ProfileSketchDimension> planned, string name,
            RolledSteelCornerRole role, double radius)
        {
            // Skipping roles without arcs keeps AddRadiusDimension from failing on a profile with
            // sharp corners of that role.
            if (GetArcCorners(role).Count == 0)
                return;
            planned.Add(ProfileSketchDimension.CreateDriving(name, radius));
        }
    }
}
