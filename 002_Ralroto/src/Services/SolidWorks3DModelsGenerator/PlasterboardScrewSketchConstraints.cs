/*
 * Turns a drawn screw outline and its cutting profiles into sketches that carry geometric
 * relations and named dimensions. ConstrainBody pairs each outline description with the sketch
 * segment at the same index and joins the segments into a closed loop. It pins the start of
 * segment 0 to the origin, ties the axis line to the loop, and adds orientation relations by role.
 * It then places the dimensions that PlasterboardScrewBodyDimensions plans. The point-cut,
 * recess-wing and flute methods do the same for profiles in which points[i] is the start of
 * sides[i], and every method adds its relations before its dimensions, which go inside a callback
 * passed to SketchPrimitiveBuilder.AddDimensions.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal static class PlasterboardScrewSketchConstraints {
        /// <summary>
        /// outline and segments must run in parallel, with outline[i] describing segments[i],
        /// because each point is found by taking outline coordinates and picking the nearest end of
        /// the segment at the same index.
        /// </summary>
        public static void ConstrainBody(SldWorks application, ModelDoc2 model, PlasterboardScrewGeometry geometry, IList<ScrewOutlineSegment> outline, SketchSegment[] segments, SketchSegment axisLine) {
            var sketch = new OutlineSketch(outline, segments);
            ConnectOutline(model, sketch);

            SketchPoint origin = sketch.GetPoint(new ScrewSketchPoint(0, false));
            SketchConstraintBuilder.AddOriginRelation(model, origin);
            // The axis line spans from the origin to the start of the last segment, the same two
            // points as the last outline segment, whose end ConnectOutline already joined to the
            // start of segment 0.
            SketchConstraintBuilder.AddCoincidentRelation(model, SketchConstraintBuilder.GetSegmentPoint(axisLine, true), origin);
            SketchConstraintBuilder.AddCoincidentRelation(model, SketchConstraintBuilder.GetSegmentPoint(axisLine, false), sketch.GetPoint(new ScrewSketchPoint(outline.Count - 1, false)));
            for (int i = 0; i < outline.Count; i++)
                AddRoleRelation(model, sketch, i);

            List<ScrewSketchDimension> dimensions = PlasterboardScrewBodyDimensions.GetPlan(geometry, outline);
            // Each planned dimension gets a growing multiple of 40% of the head radius as its
            // label offset: with HeadRadius 4, dimension 0 gets 1.6, dimension 1 gets 3.2 and
            // dimension 2 gets 4.8, so stacked labels stay apart; only Length and Distance kinds
            // use this offset.
            double labelStep = geometry.HeadRadius * 0.4;
            SketchPrimitiveBuilder.AddDimensions(application, () => {
                for (int i = 0; i < dimensions.Count; i++)
                    AddPlannedDimension(model, sketch, axisLine, dimensions[i], labelStep * (i + 1));
            });
        }

        /// <summary>
        /// Makes the end of each segment coincident with the start of the next, and the modulo
        /// wraps the last one back to segment 0: with 5 segments the pairs are 0→1, 1→2, 2→3, 3→4
        /// and 4→0, which closes the loop.
        /// </summary>
        private static void ConnectOutline(ModelDoc2 model, OutlineSketch sketch) {
            int count = sketch.Outline.Count;
            for (int index = 0; index < count; index++)
                SketchConstraintBuilder.AddCoincidentRelation(model, sketch.GetPoint(new ScrewSketchPoint(index, true)), sketch.GetPoint(new ScrewSketchPoint((index + 1) % count, false)));
        }

        /// <summary>
        /// Roles in the first group are made horizontal and those in the second vertical; any other
        /// role goes to AddArcCenterRelation, which acts only on HeadCurve and HeadDome and adds
        /// nothing for the rest.
        /// </summary>
        private static void AddRoleRelation(ModelDoc2 model, OutlineSketch sketch, int index) {
            SketchSegment segment = sketch.Segments[index];
            switch (sketch.Outline[index].Role) {
            case ScrewOutlineRole.HeadRim:
            case ScrewOutlineRole.Shank:
            case ScrewOutlineRole.Neck:
            case ScrewOutlineRole.Core:
            case ScrewOutlineRole.Pilot:
            case ScrewOutlineRole.Axis:
                SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgHORIZONTAL2D");
                break;
            case ScrewOutlineRole.TopFace:
            case ScrewOutlineRole.Underside:
            case ScrewOutlineRole.TipFace:
                SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgVERTICAL2D");
                break;
            default:
                AddArcCenterRelation(model, sketch, index);
                break;
            }
        }

        /// <summary>
        /// A HeadCurve arc's center is aligned vertically with the arc's own end point, while a
        /// HeadDome arc's center is aligned horizontally with the start of segment 0, which puts
        /// the dome center at the origin's height.
        /// </summary>
        private static void AddArcCenterRelation(ModelDoc2 model, OutlineSketch sketch, int index) {
            ScrewOutlineRole role = sketch.Outline[index].Role;
            if (role != ScrewOutlineRole.HeadCurve && role != ScrewOutlineRole.HeadDome)
                return;

            SketchPoint center = SketchDefinitionTools.GetArcCenter(sketch.Segments[index]);
            if (role == ScrewOutlineRole.HeadCurve)
                SketchConstraintBuilder.AddPointPairRelation(model, center, sketch.GetPoint(new ScrewSketchPoint(index, true)), "sgVERTICAL2D");
            else
                SketchConstraintBuilder.AddPointPairRelation(model, center, sketch.GetPoint(new ScrewSketchPoint(0, false)), "sgHORIZONTAL2D");
        }

        private static void AddPlannedDimension(ModelDoc2 model, OutlineSketch sketch, SketchSegment axisLine, ScrewSketchDimension dimension, double labelOffset) {
            // Point-based kinds take their label anchor from their ScrewSketchPoint, and
            // segment-based kinds take it from the chord midpoint of their outline segment.
            double[] coordinates = dimension.Kind == ScrewSketchDimensionKind.PointDiameter || dimension.Kind == ScrewSketchDimensionKind.Distance ? sketch.GetCoordinates(dimension.Point) : sketch.GetMiddle(dimension.Segment);
            // Halving y moves the label toward y = 0: an anchor at (10, 3) gives text at (10, 1.5,
            // 0).
            double[] text = new double[] { coordinates[0], coordinates[1] * 0.5, 0 };
            switch (dimension.Kind) {
            case ScrewSketchDimensionKind.AxisDiameter:
                SketchConstraintBuilder.AddAxisDiameterDimension(model, sketch.Segments[dimension.Segment], axisLine, text, dimension.Name);
                break;
            case ScrewSketchDimensionKind.PointDiameter:
                SketchConstraintBuilder.AddAxisDiameterDimension(model, sketch.GetPoint(dimension.Point), axisLine, text, dimension.Name);
                break;
            case ScrewSketchDimensionKind.Length:
                // Length labels sit at the segment midpoint, raised by this dimension's own
                // offset.
                SketchConstraintBuilder.AddSegmentLengthDimension(model, sketch.Segments[dimension.Segment], true, coordinates[0], coordinates[1] + labelOffset, dimension.Name);
                break;
            case ScrewSketchDimensionKind.AxisAngle:
                SketchConstraintBuilder.AddAngleDimension(model, sketch.Segments[dimension.Segment], axisLine, text[0], text[1], dimension.Name);
                break;
            default:
                // Distance dimensions land here, with the label at the first point's x and the
                // offset below y = 0, for example at y = -3.2 for the second planned dimension
                // with HeadRadius 4.
                SketchConstraintBuilder.AddPointDistanceDimension(model, sketch.GetPoint(dimension.Point), sketch.GetPoint(dimension.OtherPoint), true, coordinates[0], -labelOffset, dimension.Name);
                break;
            }
        }

        /// <summary>
        /// sides needs at least five entries and points one per side. Sides 1 and 3 are made
        /// horizontal and sides 2 and 4 vertical, and the start of side 1 is held level with the
        /// origin.
        /// </summary>
        public static void ConstrainPointCut(SldWorks application, ModelDoc2 model, SketchSegment[] sides, double[][] points) {
            var sketch = new ProfileSketch(sides, points);
            sketch.Connect(model);
            sketch.AddRelations(model, "sgHORIZONTAL2D", 1, 3);
            sketch.AddRelations(model, "sgVERTICAL2D", 2, 4);
            SketchPoint origin = GetOrigin(model);
            SketchConstraintBuilder.AddPointPairRelation(model, sketch.GetPoint(1), origin, "sgHORIZONTAL2D");

            // Label offsets scale with the y of points[3]: with points[3][1] = 2, labels sit 0.6
            // away.
            double offset = points[3][1] * 0.3;
            SketchPrimitiveBuilder.AddDimensions(application, () => {
                // The array order must match the order used below: l from the origin to point 1,
                // PointAngle, CutOverrun as the length of side 1, CutHeight as the length of side
                // 2, and CutLength from point 4 to point 1 with its label above points[3].
                string[] names = PointCutDimensionNames;
                SketchConstraintBuilder.AddPointDistanceDimension(model, origin, sketch.GetPoint(1), true, points[1][0] / 2d, -offset, names[0]);
                double[] angleText = sketch.GetMiddle(0);
                // The angle between sides 0 and 1 is labelled at the midpoint of side 0 with its y
                // halved.
                SketchConstraintBuilder.AddAngleDimension(model, sides[0], sides[1], angleText[0], angleText[1] * 0.5, names[1]);
                sketch.AddLength(model, 1, true, -offset, names[2]);
                sketch.AddLength(model, 2, false, offset, names[3]);
                SketchConstraintBuilder.AddPointDistanceDimension(model, sketch.GetPoint(4), sketch.GetPoint(1), true, points[0][0], points[3][1] + offset, names[4]);
            });
        }

        /// <summary>
        /// A horizontal construction line at y = 0 runs from the x of points[0] to the x of
        /// points[1], and its ends are tied to the midpoints of the vertical sides 3 and 1. Putting
        /// the origin on that line makes both side midpoints lie at the origin's height.
        /// </summary>
        public static void ConstrainRecessWing(SldWorks application, ModelDoc2 model, SketchSegment[] sides, double[][] points) {
            var sketch = new ProfileSketch(sides, points);
            sketch.Connect(model);
            SketchSegment axis = SketchPrimitiveBuilder.CreateConstructionLine(model.SketchManager, points[0][0], 0, points[1][0], 0);
            sketch.AddRelations(model, "sgVERTICAL2D", 1, 3);
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgHORIZONTAL2D");
            SketchDefinitionTools.AddMidpointRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, true), sides[3]);
            SketchDefinitionTools.AddMidpointRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, false), sides[1]);
            SketchPoint origin = GetOrigin(model);
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, origin, axis);

            // The offset is 60% of the y of points[0]: with points[0][1] = 1.5, labels sit 0.9
            // away.
            double offset = points[0][1] * 0.6;
            SketchPrimitiveBuilder.AddDimensions(application, () => {
                string[] names = RecessWingDimensionNames;
                // RecessDepth runs from the origin to the axis end at the midpoint of side 1, and
                // CutOverrun from the origin to the axis start at the midpoint of side 3.
                // BottomSpan and TopSpan are the lengths of sides 1 and 3.
                SketchConstraintBuilder.AddPointDistanceDimension(model, origin, SketchConstraintBuilder.GetSegmentPoint(axis, false), true, points[1][0] / 2d, -offset, names[0]);
                SketchConstraintBuilder.AddPointDistanceDimension(model, origin, SketchConstraintBuilder.GetSegmentPoint(axis, true), true, points[0][0] / 2d, offset, names[1]);
                sketch.AddLength(model, 1, false, offset, names[2]);
                sketch.AddLength(model, 3, false, -offset, names[3]);
            });
        }

        /// <summary>
        /// Sides 0 and 2 are made horizontal and sides 1 and 3 vertical. A horizontal FluteStart
        /// distance and a vertical FluteWeb distance from the origin locate points[0], and
        /// FluteLength and FluteHeight size sides 0 and 1.
        /// </summary>
        public static void ConstrainFlute(SldWorks application, ModelDoc2 model, SketchSegment[] sides, double[][] points) {
            var sketch = new ProfileSketch(sides, points);
            sketch.Connect(model);
            sketch.AddRelations(model, "sgHORIZONTAL2D", 0, 2);
            sketch.AddRelations(model, "sgVERTICAL2D", 1, 3);
            SketchPoint origin = GetOrigin(model);
            double offset = points[2][1] * 0.2;
            SketchPrimitiveBuilder.AddDimensions(application, () => {
                string[] names = FluteDimensionNames;
                SketchConstraintBuilder.AddPointDistanceDimension(model, origin, sketch.GetPoint(0), true, points[0][0] / 2d, -offset, names[0]);
                SketchConstraintBuilder.AddPointDistanceDimension(model, origin, sketch.GetPoint(0), false, points[0][0] - offset, points[0][1] / 2d, names[1]);
                sketch.AddLength(model, 0, true, -offset, names[2]);
                sketch.AddLength(model, 1, false, offset, names[3]);
            });
        }

        private static SketchPoint GetOrigin(ModelDoc2 model) {
            return ScrewThreadSketchConstraints.GetOrigin(model);
        }

        /// <summary>
        /// Both sketch wrappers use this to turn a model coordinate into the SketchPoint at the
        /// matching end of a segment.
        /// </summary>
        private static SketchPoint GetNearestEnd(SketchSegment segment, double x, double y) {
            return ScrewThreadSketchConstraints.GetNearestEnd(segment, x, y);
        }

        /// <summary>
        /// Each array is read by index in its Constrain method, so reordering entries attaches
        /// names to the wrong dimensions.
        /// </summary>
        internal static readonly string[] PointCutDimensionNames = { "l", "PointAngle", "CutOverrun", "CutHeight", "CutLength" };
        internal static readonly string[] RecessWingDimensionNames = { "RecessDepth", "CutOverrun", "BottomSpan", "TopSpan" };
        internal static readonly string[] FluteDimensionNames = { "FluteStart", "FluteWeb", "FluteLength", "FluteHeight" };

        /// <summary>
        /// A point is addressed as a segment index plus start or end, and it is resolved through
        /// the outline coordinates of that segment.
        /// </summary>
        private sealed class OutlineSketch {
            public OutlineSketch(IList<ScrewOutlineSegment> outline, SketchSegment[] segments) {
                Outline = outline;
                Segments = segments;
            }

            public IList<ScrewOutlineSegment> Outline { get; private set; }
            public SketchSegment[] Segments { get; private set; }

            /// <summary>
            /// IsEnd selects EndX and EndY; otherwise the start coordinates are returned.
            /// </summary>
            public double[] GetCoordinates(ScrewSketchPoint point) {
                ScrewOutlineSegment segment = Outline[point.Segment];
                return point.IsEnd ? new[] { segment.EndX, segment.EndY } : new[] { segment.StartX, segment.StartY };
            }

            public SketchPoint GetPoint(ScrewSketchPoint point) {
                double[] coordinates = GetCoordinates(point);
                return PlasterboardScrewSketchConstraints.GetNearestEnd(Segments[point.Segment], coordinates[0], coordinates[1]);
            }

            /// <summary>
            /// Takes the midpoint of the chord between start and end, so for arcs the label anchor
            /// lies on the chord and not on the curve.
            /// </summary>
            public double[] GetMiddle(int index) {
                ScrewOutlineSegment segment = Outline[index];
                return new[] { (segment.StartX + segment.EndX) / 2d, (segment.StartY + segment.EndY) / 2d };
            }
        }

        /// <summary>
        /// points[i] is the start of sides[i] and points[i + 1] its end, with the last side ending
        /// at points[0].
        /// </summary>
        private sealed class ProfileSketch {
            private readonly SketchSegment[] sides;
            private readonly double[][] points;

            public ProfileSketch(SketchSegment[] sides, double[][] points) {
                this.sides = sides;
                this.points = points;
            }

            public SketchPoint GetPoint(int index) {
                return PlasterboardScrewSketchConstraints.GetNearestEnd(sides[index], points[index][0], points[index][1]);
            }

            public void Connect(ModelDoc2 model) {
                ScrewThreadSketchConstraints.ConnectSides(model, sides, points);
            }

            /// <summary>
            /// With four points, side 3 runs from points[3] to points[0], so its middle is their
            /// average.
            /// </summary>
            public double[] GetMiddle(int side) {
                double[] start = points[side];
                double[] end = points[(side + 1) % points.Length];
                return new[] { (start[0] + end[0]) / 2d, (start[1] + end[1]) / 2d };
            }

            public void AddRelations(ModelDoc2 model, string relation, params int[] indexes) {
                foreach (int index in indexes)
                    SketchConstraintBuilder.AddSegmentRelation(model, sides[index], relation);
            }

            /// <summary>
            /// A horizontal dimension keeps the midpoint x and shifts the label up by offset, while
            /// a vertical one keeps the midpoint y and shifts it right. A negative offset shifts
            /// the other way: a middle of (2, 1) with offset 0.5 gives text at (2, 1.5) or (2.5,
            /// 1).
            /// </summary>
            public void AddLength(ModelDoc2 model, int side, bool isHorizontal, double offset, string name) {
                double[] middle = GetMiddle(side);
                SketchConstraintBuilder.AddSegmentLengthDimension(model, sides[side], isHorizontal, isHorizontal ? middle[0] : middle[0] + offset, isHorizontal ? middle[1] + offset : middle[1], name);
            }
        }
    }
}
