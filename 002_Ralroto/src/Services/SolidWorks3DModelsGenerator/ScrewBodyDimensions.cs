/*
 * Describes the drawn screw outline and plans its dimensions. ScrewOutlineSegment holds one line
 * or arc with its role, and ScrewSketchPoint addresses the start or end of a segment by index.
 * ScrewSketchDimension records the kind of dimension, the segment or points it measures, and its
 * name. PlasterboardScrewBodyDimensions.GetPlan walks the outline once and returns the dimensions
 * in the order the sketch code places them, and GetNames yields the same names in the same order.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator {
    /// <summary>
    /// CreateLine leaves IsArc false and the center and ArcDirection at zero, so only arcs carry
    /// those values.
    /// </summary>
    internal sealed class ScrewOutlineSegment {
        public bool IsArc { get; private set; }
        public double StartX { get; private set; }
        public double StartY { get; private set; }
        public double EndX { get; private set; }
        public double EndY { get; private set; }
        public double CenterX { get; private set; }
        public double CenterY { get; private set; }
        public short ArcDirection { get; private set; }
        public ScrewOutlineRole Role { get; private set; }

        public static ScrewOutlineSegment CreateLine(double startX, double startY, double endX, double endY, ScrewOutlineRole role) {
            return new ScrewOutlineSegment { StartX = startX, StartY = startY, EndX = endX, EndY = endY, Role = role };
        }

        public static ScrewOutlineSegment CreateArc(double startX, double startY, double endX, double endY, double centerX, double centerY, short direction, ScrewOutlineRole role) {
            return new ScrewOutlineSegment {
                IsArc = true,
                StartX = startX,
                StartY = startY,
                EndX = endX,
                EndY = endY,
                CenterX = centerX,
                CenterY = centerY,
                ArcDirection = direction,
                Role = role
            };
        }
    }

    /// <summary>
    /// Segment is an index into the outline, and IsEnd selects that segment's end point instead of
    /// its start.
    /// </summary>
    internal sealed class ScrewSketchPoint {
        public ScrewSketchPoint(int segment, bool isEnd) {
            Segment = segment;
            IsEnd = isEnd;
        }

        public int Segment { get; private set; }
        public bool IsEnd { get; private set; }
    }

    /// <summary>
    /// Segment-based kinds read Segment, PointDiameter reads Point, and Distance reads Point and
    /// OtherPoint; the members a kind does not use keep their default values.
    /// </summary>
    internal sealed class ScrewSketchDimension {
        public ScrewSketchDimensionKind Kind { get; private set; }

        public string Name { get; private set; }

        public int Segment { get; private set; }

        public ScrewSketchPoint Point { get; private set; }

        public ScrewSketchPoint OtherPoint { get; private set; }

        public static ScrewSketchDimension ForSegment(ScrewSketchDimensionKind kind, int segment, string name) {
            return new ScrewSketchDimension { Kind = kind, Segment = segment, Name = name };
        }

        public static ScrewSketchDimension ForPoint(ScrewSketchPoint point, string name) {
            return new ScrewSketchDimension {
                Kind = ScrewSketchDimensionKind.PointDiameter,
                Point = point,
                Name = name
            };
        }

        public static ScrewSketchDimension ForDistance(ScrewSketchPoint from, ScrewSketchPoint to, string name) {
            return new ScrewSketchDimension {
                Kind = ScrewSketchDimensionKind.Distance,
                Point = from,
                OtherPoint = to,
                Name = name
            };
        }
    }

    internal static class PlasterboardScrewBodyDimensions {
        /// <summary>
        /// Dimensions follow outline order, with the head-end dimensions right after the last head
        /// segment and l last. Example: roles TopFace, HeadRim, HeadCone, Core, PointCone, Axis
        /// give headEnd 2 and the plan dk, RimHeight, HeadAngle, HeadHeight unless countersunk, d,
        /// d2, PointAngle, l; TopFace and Axis add nothing.
        /// </summary>
        public static List<ScrewSketchDimension> GetPlan(PlasterboardScrewGeometry geometry, IList<ScrewOutlineSegment> outline) {
            var plan = new List<ScrewSketchDimension>();
            int headEnd = GetHeadEnd(outline);
            int lastSegment = outline.Count - 1;
            for (int i = 0; i < outline.Count; i++) {
                AddSegmentDimensions(plan, outline[i].Role, i, lastSegment);
                if (i == headEnd) {
                    AddHeadEndDimensions(plan, geometry, headEnd);
                }
            }

            // When the length is measured under the head, l starts at the end of the last head
            // segment; otherwise it starts at segment 0. In both cases it ends at the start of the
            // last segment.
            ScrewSketchPoint start = geometry.IsLengthUnderHead ? new ScrewSketchPoint(headEnd, true) : new ScrewSketchPoint(0, false);
            plan.Add(ScrewSketchDimension.ForDistance(start, new ScrewSketchPoint(lastSegment, false), "l"));
            return plan;
        }

        /// <summary>
        /// Builds the full plan, so the names and their order always match what ConstrainBody
        /// places.
        /// </summary>
        public static List<string> GetNames(PlasterboardScrewGeometry geometry, IList<ScrewOutlineSegment> outline) {
            var names = new List<string>();
            foreach (ScrewSketchDimension dimension in GetPlan(geometry, outline))
                names.Add(dimension.Name);
            return names;
        }

        /// <summary>
        /// Returns the index of the last segment with a head role, not the first. It throws when no
        /// segment has one, including for an empty outline.
        /// </summary>
        public static int GetHeadEnd(IList<ScrewOutlineSegment> outline) {
            int end = -1;
            for (int i = 0; i < outline.Count; i++) {
                if (IsHeadRole(outline[i].Role))
                    end = i;
            }
            if (end < 0)
                throw new InvalidOperationException("[DRYWALLSKETCH-001] The drywall screw outline has no head.");
            return end;
        }

        private static bool IsHeadRole(ScrewOutlineRole role) {
            return role == ScrewOutlineRole.HeadRim ||
                role == ScrewOutlineRole.HeadCurve ||
                role == ScrewOutlineRole.HeadCone ||
                role == ScrewOutlineRole.HeadDome ||
                role == ScrewOutlineRole.WaferCone ||
                role == ScrewOutlineRole.TopFace ||
                role == ScrewOutlineRole.Underside;
        }

        /// <summary>
        /// axis receives the last segment's index, so for a Neck the b distance runs from the
        /// neck's end to the start of the last segment.
        /// </summary>
        private static void AddSegmentDimensions(List<ScrewSketchDimension> plan, ScrewOutlineRole role, int index, int axis) {
            switch (role) {
            case ScrewOutlineRole.HeadRim:
                plan.Add(Diameter(index, "dk"));
                plan.Add(Length(index, "RimHeight"));
                break;
            case ScrewOutlineRole.WaferCone:
                plan.Add(ScrewSketchDimension.ForPoint(new ScrewSketchPoint(index, false), "TopDiameter"));
                break;
            case ScrewOutlineRole.Neck:
                plan.Add(ScrewSketchDimension.ForDistance(new ScrewSketchPoint(index, true), new ScrewSketchPoint(axis, false), "b"));
                break;
            case ScrewOutlineRole.Core:
                plan.Add(Diameter(index, "d2"));
                break;
            case ScrewOutlineRole.Pilot:
                plan.Add(Diameter(index, "PilotDiameter"));
                plan.Add(Length(index, "PilotLength"));
                break;
            // Unlisted roles go to the angle lookup, which adds nothing for roles without an angle
            // name.
            default:
                AddAngleDimension(plan, role, index);
                break;
            }
        }

        private static void AddAngleDimension(List<ScrewSketchDimension> plan, ScrewOutlineRole role, int index) {
            string name = GetAngleName(role);
            if (name != null)
                plan.Add(ScrewSketchDimension.ForSegment(ScrewSketchDimensionKind.AxisAngle, index, name));
        }

        private static string GetAngleName(ScrewOutlineRole role) {
            switch (role) {
            case ScrewOutlineRole.HeadCone:
                return "HeadAngle";
            case ScrewOutlineRole.NeckCone:
                return "NeckAngle";
            case ScrewOutlineRole.PilotCone:
                return "PilotAngle";
            case ScrewOutlineRole.DrillTip:
                return "DrillTipAngle";
            case ScrewOutlineRole.PointCone:
                return "PointAngle";
            default:
                return null;
            }
        }

        /// <summary>
        /// HeadHeight, from the start of segment 0 to the head end, is skipped for countersunk
        /// heads, while the point diameter d at the head end is always added.
        /// </summary>
        private static void AddHeadEndDimensions(List<ScrewSketchDimension> plan, PlasterboardScrewGeometry geometry, int headEnd) {
            var end = new ScrewSketchPoint(headEnd, true);
            if (geometry.Head != PlasterboardScrewHead.Countersunk)
                plan.Add(ScrewSketchDimension.ForDistance(new ScrewSketchPoint(0, false), end, "HeadHeight"));
            plan.Add(ScrewSketchDimension.ForPoint(end, "d"));
        }

        private static ScrewSketchDimension Diameter(int index, string name) {
            return ScrewSketchDimension.ForSegment(ScrewSketchDimensionKind.AxisDiameter, index, name);
        }

        private static ScrewSketchDimension Length(int index, string name) {
            return ScrewSketchDimension.ForSegment(ScrewSketchDimensionKind.Length, index, name);
        }
    }
}
