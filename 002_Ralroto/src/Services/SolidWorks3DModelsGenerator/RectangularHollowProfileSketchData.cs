/*
 * Holds the geometric plan for a rectangular hollow profile and the sketch objects drawn from it.
 * RoundedRectangleContour.Create turns a width, height and corner radius into a closed,
 * counter-clockwise list of axis-aligned lines and arcs centred on the origin. It picks a sharp,
 * rounded, two-arc or circular shape and maps each side to a segment index.
 * RectangularHollowProfileSketchPlan builds the outer and inner contours from the profile
 * dimensions and decides concentricity, which walls to draw and which dimensions drive.
 * RoundedRectangleSketch and RectangularHollowProfileSketch pair those planned segments, index for
 * index, with the SolidWorks segments, axes and walls the constraint code reads.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Segments[i] must be the drawing of Contour.Segments[i], since GetSide, GetArcs and the
    /// constraint code pair the two lists by index.
    /// </summary>
    internal sealed class RoundedRectangleSketch
    {
        public RoundedRectangleSketch(RoundedRectangleContour contour, SketchSegment[] segments)
        {
            Contour = contour;
            Segments = segments;
        }

        public RoundedRectangleContour Contour { get; private set; }
        public SketchSegment[] Segments { get; private set; }

        public SketchSegment GetSide(RoundedRectangleSide side)
        {
            // Side lookup goes through the contour's side map. For a circle every side returns the
            // single circle segment, and for the two-arc shapes two of the sides return arcs.
            return Segments[Contour.GetSideSegmentIndex(side)];
        }

        /// <summary>
        /// The kind is read from the planned segment, not the SolidWorks one. Lines are excluded,
        /// so both arcs and a full circle are returned.
        /// </summary>
        public IList<SketchSegment> GetArcs()
        {
            List<SketchSegment> arcs = new List<SketchSegment>();
            for (int index = 0; index < Segments.Length; index += 1)
            {
                if (Contour.Segments[index].Kind != RoundedRectangleSegmentKind.Line)
                {
                    arcs.Add(Segments[index]);
                }
            }
            return arcs;
        }
    }

    /// <summary>
    /// Mutable holder filled while the sketch is drawn. It keeps the outer and inner contours, the
    /// two centre axes and the wall lines keyed by side.
    /// </summary>
    internal sealed class RectangularHollowProfileSketch
    {
        /// <summary>
        /// Only sides passed to SetWall are present, and GetWall on any other side throws
        /// KeyNotFoundException. Setting a side again replaces its wall.
        /// </summary>
        private readonly Dictionary<RoundedRectangleSide, SketchSegment> walls = new Dictionary<RoundedRectangleSide, SketchSegment>();

        public RectangularHollowProfileSketch(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; private set; }
        public double Height { get; private set; }
        public RoundedRectangleSketch Outer { get; set; }
        public RoundedRectangleSketch Inner { get; set; }
        public SketchSegment WidthAxis { get; set; }
        public SketchSegment HeightAxis { get; set; }

        public SketchSegment GetWall(RoundedRectangleSide side)
        {
            return walls[side];
        }

        public void SetWall(RoundedRectangleSide side, SketchSegment wall)
        {
            walls[side] = wall;
        }

        /// <summary>
        /// Left and Right walls meet the width axis, and Top and Bottom walls meet the height axis.
        /// Left and Bottom take the point chosen by the true flag, which AddAxisRelations puts on
        /// the outer left or bottom side. Example: the Top wall starts at the height axis point on
        /// the outer top side.
        /// </summary>
        public SketchPoint GetAxisEnd(RoundedRectangleSide side)
        {
            SketchSegment axis = RectangularHollowProfileSketchConstraints.IsHorizontalSide(side) ? WidthAxis : HeightAxis;
            bool isNegativeEnd = side == RoundedRectangleSide.Left || side == RoundedRectangleSide.Bottom;
            return SketchConstraintBuilder.GetSegmentPoint(axis, isNegativeEnd);
        }
    }

    /// <summary>
    /// Decides, from the profile dimensions alone, how the sketch is constrained and dimensioned.
    /// All of its state is set once in Create.
    /// </summary>
    internal sealed class RectangularHollowProfileSketchPlan
    {
        private const double CoincidenceTolerance = 1e-07;

        private RectangularHollowProfileSketchPlan()
        {
        }

        public RoundedRectangleContour Outer { get; private set; }
        public RoundedRectangleContour Inner { get; private set; }
        public bool IsConcentric { get; private set; }
        public bool IsInnerFixedByOuterCenters { get; private set; }
        /// <summary>
        /// Only a full rounded outer contour needs equal radii. The two-arc outer shapes and a
        /// circle do not get them.
        /// </summary>
        public bool IsOuterEqualRadiusRequired { get { return Outer.Shape == RoundedRectangleShape.Rounded; } }
        public bool IsInnerOrientationRequired { get { return !IsConcentric; } }
        /// <summary>
        /// True only with at least two inner arcs, and then for any concentric section or for an
        /// inner contour that is fully rounded.
        /// </summary>
        public bool IsInnerEqualRadiusRequired { get { return Inner.GetArcs().Count > 1 && (IsConcentric || Inner.Shape == RoundedRectangleShape.Rounded); } }
        public IList<RoundedRectangleSide> Walls { get; private set; }
        public IList<ProfileSketchDimension> Dimensions { get; private set; }

        /// <summary>
        /// Walls must be set before Dimensions, because T is planned only when walls exist.
        /// Example: outer 100 x 60 with radius 8, inner 92 x 52 with radius 4 and wall 4 is
        /// concentric with rounded inner corners. That gives one Right wall and the dimensions r_i
        /// (reference), r_o, B, H and T.
        /// </summary>
        public static RectangularHollowProfileSketchPlan Create(RectangularHollowProfileDimensions dimensions)
        {
            if (dimensions == null)
            {
                throw new System.ArgumentNullException("dimensions", "[RECTPLAN-001] Profile dimensions are not provided.");
            }
            var plan = new RectangularHollowProfileSketchPlan
            {
                Outer = RoundedRectangleContour.Create(dimensions.Width, dimensions.Height, dimensions.OuterRadius),
                Inner = RoundedRectangleContour.Create(dimensions.InnerWidth, dimensions.InnerHeight, dimensions.InnerRadius),
                IsConcentric = IsConcentricSection(dimensions)
            };
            // Sharp inner corners in a concentric section lie exactly on the outer arc centres,
            // which fixes the inner contour completely.
            plan.IsInnerFixedByOuterCenters = plan.IsConcentric && plan.Inner.Shape == RoundedRectangleShape.SharpCorners;
            plan.Walls = plan.GetWalls();
            plan.Dimensions = plan.GetDimensions(dimensions);
            return plan;
        }

        /// <summary>
        /// Outer radius must equal inner radius plus wall thickness within 1e-7, and it must be
        /// positive. Example: outer radius 8, inner radius 0 and wall 8 qualifies, but a sharp
        /// outer corner never does.
        /// </summary>
        public static bool IsConcentricSection(RectangularHollowProfileDimensions dimensions)
        {
            return dimensions.OuterRadius > 0.0 &&
                System.Math.Abs(dimensions.OuterRadius - dimensions.InnerRadius - dimensions.WallThickness) <= CoincidenceTolerance;
        }

        /// <summary>
        /// A fixed inner contour needs no wall lines, and a concentric one needs one to set the
        /// thickness. A circular inner contour gets three walls instead of four. Whenever the list
        /// is non-empty Right comes first, and Walls[0] carries T.
        /// </summary>
        private IList<RoundedRectangleSide> GetWalls()
        {
            if (IsInnerFixedByOuterCenters)
            {
                return new RoundedRectangleSide[0];
            }
            if (IsConcentric)
            {
                return new[] { RoundedRectangleSide.Right };
            }
            if (Inner.Shape == RoundedRectangleShape.Circle)
            {
                return new[] { RoundedRectangleSide.Right, RoundedRectangleSide.Left, RoundedRectangleSide.Top };
            }
            return new[] { RoundedRectangleSide.Right, RoundedRectangleSide.Left, RoundedRectangleSide.Top, RoundedRectangleSide.Bottom };
        }

        /// <summary>
        /// r_o drives only for a fully rounded outer contour. r_i is a reference in a concentric
        /// section, where it equals r_o minus the wall thickness. H becomes a reference when the
        /// outer contour is a circle.
        /// </summary>
        private IList<ProfileSketchDimension> GetDimensions(RectangularHollowProfileDimensions dimensions)
        {
            var planned = new List<ProfileSketchDimension>();
            AddCornerRadius(planned, "r_o", Outer, Outer.Shape == RoundedRectangleShape.Rounded);
            if (!IsInnerFixedByOuterCenters)
            {
                AddCornerRadius(planned, "r_i", Inner, !IsConcentric && Inner.Shape == RoundedRectangleShape.Rounded);
            }
            planned.Add(ProfileSketchDimension.CreateDriving("B", dimensions.Width));
            planned.Add(new ProfileSketchDimension(
                "H",
                dimensions.Height,
                Outer.Shape == RoundedRectangleShape.Circle));
            if (Walls.Count > 0)
            {
                planned.Add(ProfileSketchDimension.CreateDriving("T", dimensions.WallThickness));
            }
            return GetReferencesFirst(planned);
        }

        /// <summary>
        /// Sharp contours get no radius dimension. When isDriving is false, the radius is recorded
        /// as a reference.
        /// </summary>
        private static void AddCornerRadius(ICollection<ProfileSketchDimension> planned, string name, RoundedRectangleContour contour, bool isDriving)
        {
            if (contour.Shape == RoundedRectangleShape.SharpCorners)
            {
                return;
            }
            planned.Add(new ProfileSketchDimension(name, contour.Radius, !isDriving));
        }

        private static IList<ProfileSketchDimension> GetReferencesFirst(IEnumerable<ProfileSketchDimension> planned)
        {
            var references = new List<ProfileSketchDimension>();
            var drivers = new List<ProfileSketchDimension>();
            foreach (ProfileSketchDimension dimension in planned)
            {
                (dimension.IsReference ? references : drivers).Add(dimension);
            }
            // References go ahead of driving dimensions, and each group keeps its own order.
            // Example: r_o, r_i(ref), B, H, T becomes r_i, r_o, B, H, T.
            references.AddRange(drivers);
            return references;
        }
    }

    /// <summary>
    /// Planned outline centred on the origin. Its segments run counter-clockwise, each ending where
    /// the next starts, and sideSegments gives the segment index for each side.
    /// </summary>
    internal sealed class RoundedRectangleContour
    {
        /// <summary>
        /// A straight portion whose full length is not above this value is dropped, so the corner
        /// arcs meet directly.
        /// </summary>
        public const double MinStraightSideLength = 1e-07;

        private readonly Dictionary<RoundedRectangleSide, int> sideSegments;

        private RoundedRectangleContour(RoundedRectangleShape shape, double radius, IList<RoundedRectangleSegment> segments, Dictionary<RoundedRectangleSide, int> sideSegments)
        {
            Shape = shape;
            Radius = radius;
            Segments = segments;
            this.sideSegments = sideSegments;
        }

        public RoundedRectangleShape Shape { get; private set; }
        public double Radius { get; private set; }
        public IList<RoundedRectangleSegment> Segments { get; private set; }

        public int GetSideSegmentIndex(RoundedRectangleSide side)
        {
            return sideSegments[side];
        }

        public IList<RoundedRectangleSegment> GetArcs()
        {
            List<RoundedRectangleSegment> arcs = new List<RoundedRectangleSegment>();
            foreach (RoundedRectangleSegment segment in Segments)
            {
                if (segment.Kind != RoundedRectangleSegmentKind.Line)
                {
                    arcs.Add(segment);
                }
            }
            return arcs;
        }

        /// <summary>
        /// Straight half-lengths are width/2 - radius and height/2 - radius, set to zero when the
        /// full straight would not exceed MinStraightSideLength. A radius of zero or less gives a
        /// sharp rectangle; otherwise the remaining straights choose the shape. Example: 60 x 100
        /// with radius 30 leaves straightX 0 and straightY 20, so the contour is two vertical lines
        /// joined by top and bottom arcs. With no straights left, a single circle is returned and
        /// every side maps to it.
        /// </summary>
        public static RoundedRectangleContour Create(double width, double height, double radius)
        {
            double straightX = GetStraightHalfLength(width / 2.0, radius);
            double straightY = GetStraightHalfLength(height / 2.0, radius);
            if (radius <= 0.0)
            {
                return CreateSharp(width / 2.0, height / 2.0);
            }

            if (straightX > 0.0 && straightY > 0.0)
            {
                return CreateRounded(straightX, straightY, radius);
            }
            if (straightY > 0.0)
            {
                return CreateWithoutStraightWidth(straightY, radius);
            }
            if (straightX > 0.0)
            {
                return CreateWithoutStraightHeight(straightX, radius);
            }
            return new RoundedRectangleContour(
                RoundedRectangleShape.Circle,
                radius,
                new List<RoundedRectangleSegment> { RoundedRectangleSegment.CreateCircle(0.0, 0.0, radius) },
                CreateSideMap(0, 0, 0, 0));
        }

        /// <summary>
        /// True when the radius is non-negative and two radii fit within the shorter side, with
        /// MinStraightSideLength of slack. Example: width 20, height 30 and radius 10 fit.
        /// </summary>
        public static bool IsRadiusFitting(double radius, double width, double height)
        {
            return radius >= 0.0 && 2.0 * radius <= System.Math.Min(width, height) + MinStraightSideLength;
        }

        private static double GetStraightHalfLength(double halfSide, double radius)
        {
            double length = halfSide - radius;
            // Written as a negated comparison so that a NaN length also returns zero.
            if (!(2.0 * length > MinStraightSideLength))
            {
                return 0.0;
            }
            return length;
        }

        /// <summary>
        /// Segments go bottom, right, top, left, which gives the side map right 1, top 2, left 3,
        /// bottom 0.
        /// </summary>
        private static RoundedRectangleContour CreateSharp(double edgeX, double edgeY)
        {
            List<RoundedRectangleSegment> segments = new List<RoundedRectangleSegment>
            {
                RoundedRectangleSegment.CreateLine(-edgeX, -edgeY, edgeX, -edgeY),
                RoundedRectangleSegment.CreateLine(edgeX, -edgeY, edgeX, edgeY),
                RoundedRectangleSegment.CreateLine(edgeX, edgeY, -edgeX, edgeY),
                RoundedRectangleSegment.CreateLine(-edgeX, edgeY, -edgeX, -edgeY)
            };
            return new RoundedRectangleContour(RoundedRectangleShape.SharpCorners, 0.0, segments, CreateSideMap(1, 2, 3, 0));
        }

        /// <summary>
        /// Eight segments alternate line and arc, starting with the bottom line. Each arc is
        /// centred on a corner point (±straightX, ±straightY), and the lines sit at indexes 0, 2, 4
        /// and 6, which the side map uses.
        /// </summary>
        private static RoundedRectangleContour CreateRounded(double straightX, double straightY, double radius)
        {
            double edgeX = straightX + radius;
            double edgeY = straightY + radius;
            List<RoundedRectangleSegment> segments = new List<RoundedRectangleSegment>
            {
                RoundedRectangleSegment.CreateLine(-straightX, -edgeY, straightX, -edgeY),
                RoundedRectangleSegment.CreateArc(straightX, -straightY, straightX, -edgeY, edgeX, -straightY),
                RoundedRectangleSegment.CreateLine(edgeX, -straightY, edgeX, straightY),
                RoundedRectangleSegment.CreateArc(straightX, straightY, edgeX, straightY, straightX, edgeY),
                RoundedRectangleSegment.CreateLine(straightX, edgeY, -straightX, edgeY),
                RoundedRectangleSegment.CreateArc(-straightX, straightY, -straightX, edgeY, -edgeX, straightY),
                RoundedRectangleSegment.CreateLine(-edgeX, straightY, -edgeX, -straightY),
                RoundedRectangleSegment.CreateArc(-straightX, -straightY, -edgeX, -straightY, -straightX, -edgeY)
            };
            return new RoundedRectangleContour(RoundedRectangleShape.Rounded, radius, segments, CreateSideMap(2, 4, 6, 0));
        }

        /// <summary>
        /// Vertical lines at x = ±radius are joined by half-circle arcs centred at (0, ±straightY).
        /// Right and Left map to lines, while Top (1) and Bottom (3) map to arcs.
        /// </summary>
        private static RoundedRectangleContour CreateWithoutStraightWidth(double straightY, double radius)
        {
            List<RoundedRectangleSegment> segments = new List<RoundedRectangleSegment>
            {
                RoundedRectangleSegment.CreateLine(radius, -straightY, radius, straightY),
                RoundedRectangleSegment.CreateArc(0.0, straightY, radius, straightY, -radius, straightY),
                RoundedRectangleSegment.CreateLine(-radius, straightY, -radius, -straightY),
                RoundedRectangleSegment.CreateArc(0.0, -straightY, -radius, -straightY, radius, -straightY)
            };
            return new RoundedRectangleContour(RoundedRectangleShape.NoStraightWidth, radius, segments, CreateSideMap(0, 1, 2, 3));
        }

        /// <summary>
        /// Horizontal lines at y = ±radius are joined by half-circle arcs centred at (±straightX,
        /// 0). Right (1) and Left (3) map to arcs.
        /// </summary>
        private static RoundedRectangleContour CreateWithoutStraightHeight(double straightX, double radius)
        {
            List<RoundedRectangleSegment> segments = new List<RoundedRectangleSegment>
            {
                RoundedRectangleSegment.CreateLine(-straightX, -radius, straightX, -radius),
                RoundedRectangleSegment.CreateArc(straightX, 0.0, straightX, -radius, straightX, radius),
                RoundedRectangleSegment.CreateLine(straightX, radius, -straightX, radius),
                RoundedRectangleSegment.CreateArc(-straightX, 0.0, -straightX, radius, -straightX, -radius)
            };
            return new RoundedRectangleContour(RoundedRectangleShape.NoStraightHeight, radius, segments, CreateSideMap(1, 2, 3, 0));
        }

        private static Dictionary<RoundedRectangleSide, int> CreateSideMap(int right, int top, int left, int bottom)
        {
            return new Dictionary<RoundedRectangleSide, int>
            {
                { RoundedRectangleSide.Right, right },
                { RoundedRectangleSide.Top, top },
                { RoundedRectangleSide.Left, left },
                { RoundedRectangleSide.Bottom, bottom }
            };
        }
    }

    /// <summary>
    /// Planned line, arc or full circle. For a line the centre is stored as (0, 0) and is ignored
    /// by Radius.
    /// </summary>
    internal sealed class RoundedRectangleSegment
    {
        private RoundedRectangleSegment(RoundedRectangleSegmentKind kind, double centerX, double centerY, double startX, double startY, double endX, double endY)
        {
            Kind = kind;
            CenterX = centerX;
            CenterY = centerY;
            StartX = startX;
            StartY = startY;
            EndX = endX;
            EndY = endY;
        }

        public RoundedRectangleSegmentKind Kind { get; private set; }
        public double CenterX { get; private set; }
        public double CenterY { get; private set; }
        public double StartX { get; private set; }
        public double StartY { get; private set; }
        public double EndX { get; private set; }
        public double EndY { get; private set; }
        /// <summary>
        /// Computed as the distance from the start point to the centre. Example: an arc starting at
        /// (42, -30) around (42, -22) has radius 8, and lines report 0.
        /// </summary>
        public double Radius
        {
            get
            {
                if (Kind == RoundedRectangleSegmentKind.Line)
                {
                    return 0.0;
                }
                return System.Math.Sqrt(System.Math.Pow(StartX - CenterX, 2.0) + System.Math.Pow(StartY - CenterY, 2.0));
            }
        }

        public static RoundedRectangleSegment CreateLine(double startX, double startY, double endX, double endY)
        {
            return new RoundedRectangleSegment(RoundedRectangleSegmentKind.Line, 0.0, 0.0, startX, startY, endX, endY);
        }

        public static RoundedRectangleSegment CreateArc(double centerX, double centerY, double startX, double startY, double endX, double endY)
        {
            return new RoundedRectangleSegment(RoundedRectangleSegmentKind.Arc, centerX, centerY, startX, startY, endX, endY);
        }

        public static RoundedRectangleSegment CreateCircle(double centerX, double centerY, double radius)
        {
            // Start and end both sit at the rightmost point, so Radius gives back the radius that
            // was passed in.
            return new RoundedRectangleSegment(RoundedRectangleSegmentKind.Circle, centerX, centerY, centerX + radius, centerY, centerX + radius, centerY);
        }
    }

    /// <summary>
    /// Name selects the placement in AddDimension, and IsReference decides whether the dimension is
    /// made driven once it has been added.
    /// </summary>
    internal sealed class ProfileSketchDimension
    {
        public ProfileSketchDimension(string name, double value, bool isReference)
        {
            Name = name;
            Value = value;
            IsReference = isReference;
        }

        public string Name { get; private set; }
        public double Value { get; private set; }
        public bool IsReference { get; private set; }

        public static ProfileSketchDimension CreateDriving(string name, double value)
        {
            return new ProfileSketchDimension(name, value, false);
        }

        public static ProfileSketchDimension CreateReference(string name, double value)
        {
            return new ProfileSketchDimension(name, value, true);
        }
    }
}
