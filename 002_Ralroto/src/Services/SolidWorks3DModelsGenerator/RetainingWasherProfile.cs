/*
 * Holds the sketch segments of one retaining washer profile so relations, dimensions and later
 * features can refer to each by its role, along with the feature of the closed sketch.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class RetainingWasherProfile
    {
        public Feature SketchFeature { get; set; }
        public SketchSegment ProngLeftFlank { get; set; }
        public SketchSegment LeftUndercutArc { get; set; }
        public SketchSegment LeftStep { get; set; }
        public SketchSegment LeftSeatArc { get; set; }
        public SketchSegment LeftOpeningEdge { get; set; }
        public SketchSegment LeftTipArc { get; set; }
        public SketchSegment OuterArc { get; set; }
        public SketchSegment RightTipArc { get; set; }
        public SketchSegment RightOpeningEdge { get; set; }
        public SketchSegment RightSeatArc { get; set; }
        public SketchSegment RightStep { get; set; }
        public SketchSegment RightUndercutArc { get; set; }
        public SketchSegment ProngRightFlank { get; set; }
        public SketchSegment SeatCircle { get; set; }
        public SketchSegment OuterCircle { get; set; }
        public SketchSegment Axis { get; set; }

        /// <summary>
        /// Returns the thirteen outline segments in path order. As RetainingWasherProfileBuilder
        /// draws them, each segment ends where the next starts, and the last flank returns to the
        /// first flank's start at (0, SeatRadius), closing the outline.
        /// </summary>
        public SketchSegment[] GetContour()
        {
            return new[]
            {
                ProngLeftFlank, LeftUndercutArc, LeftStep,
                LeftSeatArc, LeftOpeningEdge, LeftTipArc, OuterArc,
                RightTipArc, RightOpeningEdge, RightSeatArc,
                RightStep, RightUndercutArc, ProngRightFlank
            };
        }

        /// <summary>
        /// Returns the five contour arcs drawn about the origin. The tip arcs are left out because
        /// their centers sit off the origin.
        /// </summary>
        public SketchSegment[] GetOriginCenteredArcs()
        {
            return new[]
            {
                LeftUndercutArc, LeftSeatArc, OuterArc,
                RightSeatArc, RightUndercutArc
            };
        }
    }
}
