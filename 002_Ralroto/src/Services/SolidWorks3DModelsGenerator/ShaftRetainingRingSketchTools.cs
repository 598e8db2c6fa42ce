/*
 * Thin wrappers over the SolidWorks sketch API for drawing a retaining ring profile on the front
 * plane. A caller first opens the sketch with OpenFrontPlaneSketch. It then draws arcs and lines
 * through CreateArc and CreateLine and ties them together with ConnectSegments and the relation
 * helpers. After closing the sketch, it fetches the sketch feature with GetLastSketchFeature. Each
 * creation or lookup that comes back null becomes an InvalidOperationException with a coded
 * message, so a failed API call stops the build instead of feeding a null segment into later
 * relations.
 */
using System;
using SolidWorks.Interop.sldworks;
namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal static class ShaftRetainingRingSketchTools {
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Direction codes for the last argument of SketchManager.CreateArc: +1 sweeps from the
        /// start point to the end point counterclockwise, -1 clockwise.
        /// </summary>
        public const short CounterClockwiseArc = 1;
        public const short ClockwiseArc = -1;
        public static string OpenFrontPlaneSketch(ModelDoc2 model, string sketchBaseName) {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            // Dropping any earlier selection leaves the plane as the only selected entity, which
            // is what InsertSketch uses to pick the sketch plane.
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0)) {
                throw new InvalidOperationException("[RINGSKETCH-001] Front reference plane was not found.");
            }
            // With the plane selected, InsertSketch(true) enters sketch mode on it; if
            // ActiveSketch is still null afterwards, no sketch was opened.
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null) {
                throw new InvalidOperationException("[RINGSKETCH-002] Failed to open a shaft retaining ring sketch.");
            }
            // Returns the name reported by SetActiveSketchName; CreateProfileSketch later hands
            // this name to TraceIncompleteDefinition.
            return SketchDefinitionTools.SetActiveSketchName(
                model,
                sketchBaseName
            );
        }
        /// <summary>
        /// Meant to run right after InsertSketch(true) closes the sketch, when the most recently
        /// added feature is that sketch. The feature type is not checked, so a call at any other
        /// moment returns whatever feature came last.
        /// </summary>
        public static Feature GetLastSketchFeature(ModelDoc2 model) {
            Feature feature = model.Extension.GetLastFeatureAdded();
            if (feature == null) {
                throw new InvalidOperationException(
                    "[RINGSKETCH-003] Failed to resolve a shaft retaining ring sketch."
                );
            }
            return feature;
        }
        public static SketchSegment CreateArc(
            SketchManager sketchManager, double[] center,
            double[] start, double[] end, short direction
        ) {
            // Only the first two entries of each point array are read, as sketch-plane x and y,
            // and z is fixed at 0. An array with fewer than two entries throws
            // IndexOutOfRangeException.
            SketchSegment arc = sketchManager.CreateArc(
                center[0], center[1], 0.0,
                start[0], start[1], 0.0,
                end[0], end[1], 0.0, direction
            );
            if (arc == null) {
                throw new InvalidOperationException(
                    "[RINGSKETCH-004] Failed to create a shaft retaining ring arc."
                );
            }
            return arc;
        }
        public static SketchSegment CreateLine(
            SketchManager sketchManager, double[] start, double[] end
        ) {
            SketchSegment line = sketchManager.CreateLine(
                start[0], start[1], 0.0, end[0], end[1], 0.0
            );
            if (line == null) {
                throw new InvalidOperationException(
                    "[RINGSKETCH-005] Failed to create a shaft retaining ring profile edge."
                );
            }
            return line;
        }
        public static SketchPoint GetArcCenter(
            SketchSegment arc
        ) {
            // A line or any other non-arc segment fails the cast, which leaves center null and
            // raises RINGSKETCH-006.
            SketchArc sketchArc = arc as SketchArc;
            SketchPoint center = sketchArc == null
                ? null
                : sketchArc.GetCenterPoint2() as SketchPoint;
            if (center == null) {
                throw new InvalidOperationException(
                    "[RINGSKETCH-006] Failed to resolve a shaft retaining ring arc center."
                );
            }
            return center;
        }
        public static SketchPoint GetSegmentStart(
            SketchSegment segment
        ) {
            return SketchConstraintBuilder.GetSegmentPoint(segment, true);
        }
        public static SketchPoint GetSegmentEnd(
            SketchSegment segment
        ) {
            return SketchConstraintBuilder.GetSegmentPoint(segment, false);
        }
        public static void ConnectSegments(
            ModelDoc2 model, SketchSegment[] segments
        ) {
            // Turns the list into a closed loop: each segment's end is made coincident with the
            // next segment's start, and the modulo wraps the last one back to the first. With 14
            // segments, index 13 links to index 0. The array must be in drawing order, with each
            // end meeting the following start. An empty array adds nothing, and a single segment
            // is joined to itself.
            for (int index = 0; index < segments.Length; index++) {
                SketchPoint start = GetSegmentStart(
                    segments[(index + 1) % segments.Length]
                );
                SketchConstraintBuilder.AddCoincidentRelation(
                    model, GetSegmentEnd(segments[index]), start
                );
            }
        }
        public static void AddOrientation(
            ModelDoc2 model, SketchSegment segment, string relation
        ) {
            SketchConstraintBuilder.AddSegmentRelation(
                model, segment, relation
            );
        }
        public static void AddTangency(
            ModelDoc2 model, SketchSegment first,
            SketchSegment second
        ) {
            SketchConstraintBuilder.AddSegmentPairRelation(
                model, first, second, "sgTANGENT"
            );
        }
        public static void AddEqual(
            ModelDoc2 model, SketchSegment first, SketchSegment second
        ) {
            SketchConstraintBuilder.AddSegmentPairRelation(
                model, first, second, "sgSAMELENGTH"
            );
        }
        public static void AddSameHeight(
            ModelDoc2 model, SketchPoint first, SketchPoint second
        ) {
            SketchConstraintBuilder.AddPointPairRelation(
                model, first, second, "sgHORIZONTAL2D"
            );
        }
        /// <summary>
        /// A construction line on the y axis from (0, innerRadius) up to (0, backTopY).
        /// AddBackWidthRelations then pins it so its length measures the radial width of the back.
        /// </summary>
        public static SketchSegment CreateBackWidthLine(
            SketchManager sketchManager, double innerRadius,
            double backTopY
        ) {
            return SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager, 0.0, innerRadius, 0.0, backTopY
            );
        }
        /// <summary>
        /// The bottom point lies on the inner arc and the top point on the back arc. The line is
        /// vertical, and its bottom is vertically in line with the origin. Together these keep the
        /// line radial on the y axis, so its length is the gap between the two arcs, which the "b"
        /// dimension then drives.
        /// </summary>
        public static void AddBackWidthRelations(
            ModelDoc2 model, SketchSegment line, SketchSegment innerArc,
            SketchSegment backArc
        ) {
            SketchPoint bottom = GetSegmentStart(line);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model, bottom, innerArc
            );
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model, GetSegmentEnd(line), backArc
            );
            AddOrientation(model, line, "sgVERTICAL2D");
            SketchConstraintBuilder.AddPointPairRelation(
                model, bottom, SketchOriginSelector.GetOriginPoint(model),
                "sgVERTICAL2D"
            );
        }
        /// <summary>
        /// Names the length dimension on the back width line "b"; x and y are passed on as its
        /// placement point.
        /// </summary>
        public static void AddBackWidthDimension(
            ModelDoc2 model, SketchSegment line, double x, double y
        ) {
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model, line, false, x, y, "b"
            );
        }
    }
}
