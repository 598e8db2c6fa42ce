/*
 * Sketches the centerline of a split pin wire as a chain of five segments on the front plane, then
 * relates and dimensions it. CreatePathSegments places the legs and arcs at coordinates from
 * SplitPinGeometry. AddPathRelations joins neighbouring segments with coincident and tangent
 * relations, keeps the legs horizontal and ties the construction axis to the origin and the eye.
 * AddPathDimensions adds the named dimensions. After the sketch closes, CreatePath stores its
 * feature in the returned SplitPinPath, whose tip points later place the wire end plane and
 * profile.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // Sketches the split pin wire path on the front plane: the short leg, the
    // lower transition arc, the eye arc, the upper transition arc and the long
    // leg, joined tangentially in a chain, plus a horizontal construction axis
    // from the origin to the eye.
    internal static class SplitPinPathSketchBuilder
    {
        private const int FrontPlaneIndex = 0;

        // Direction flag for arcs drawn counterclockwise.
        private const short CounterClockwiseArc = 1;

        // The neck points are kept symmetric about the horizontal construction axis.
        private const string SymmetricRelation = "sgSYMMETRIC";

        /// <summary>
        /// Segments are created before relations, and relations before dimensions. The sketch is
        /// closed last so that GetLastFeatureAdded returns this sketch.
        /// </summary>
        public static SplitPinPath CreatePath(SldWorks application, ModelDoc2 model, SplitPinGeometry geometry)
        {
            string sketchName = OpenFrontPlaneSketch(model);
            SplitPinPath path = null;
            // path is assigned inside the callback, so it stays null if BuildGeometry never runs
            // it. AddPathRelations checks for that case.
            SketchPrimitiveBuilder.BuildGeometry(model.SketchManager, () => path = CreatePathSegments(model.SketchManager, geometry));
            AddPathRelations(model, path, geometry);
            SketchPrimitiveBuilder.AddDimensions(application, () => AddPathDimensions(model, path, geometry));

            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            model.SketchManager.InsertSketch(true);
            path.SketchFeature = model.Extension.GetLastFeatureAdded() as Feature;
            if (path.SketchFeature == null)
            {
                throw new InvalidOperationException("[SPLITPINPATH-001] Failed to resolve the split pin path sketch.");
            }

            model.ClearSelection2(true);
            return path;
        }

        private static string OpenFrontPlaneSketch(ModelDoc2 model)
        {
            Feature reference = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            model.ClearSelection2(true);
            if (reference == null || !reference.Select2(false, 0))
            {
                throw new InvalidOperationException("[SPLITPINPATH-002] Front reference plane was not found.");
            }

            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[SPLITPINPATH-003] Failed to open the split pin path sketch.");
            }

            // The returned sketch name is later passed to TraceIncompleteDefinition.
            return SketchDefinitionTools.SetActiveSketchName(model, "WirePathProfile");
        }

        private static SplitPinPath CreatePathSegments(SketchManager sketchManager, SplitPinGeometry geometry)
        {
            // Only the upper arc data comes from the geometry. The lower arc data is its mirror
            // across the X axis, so the bend is symmetric. The necks sit at (0, -radius) and (0,
            // radius), and the legs run along those two Y values.
            double radius = geometry.Radius;
            double[] upperCenter = geometry.UpperTransitionCenter;
            double[] upperTangent = geometry.UpperTangentPoint;
            double[] lowerCenter = Mirror(upperCenter);
            double[] lowerTangent = Mirror(upperTangent);

            double[] eyeCenter = new double[] { geometry.EyeCenterX, 0 };
            double[] necksCenter = new double[] { 0, -radius };
            double[] longNeck = new double[] { 0, radius };

            SplitPinPath path = new SplitPinPath();
            // The short leg is drawn from its tip at X = Length to its neck, while the long leg is
            // drawn neck first. The tip and neck getters of SplitPinPath rely on this order.
            path.ShortLeg = CreateLine(sketchManager, new double[] { geometry.Length, -radius }, necksCenter);
            // Arcs run counterclockwise from start to end. The lower transition goes from the neck
            // to the lower tangent point, the eye from the upper to the lower tangent point, and
            // the upper transition from the upper tangent point to the long leg neck.
            path.LowerTransition = CreateArc(sketchManager, lowerCenter, necksCenter, lowerTangent);
            path.Eye = CreateArc(sketchManager, eyeCenter, upperTangent, lowerTangent);
            path.UpperTransition = CreateArc(sketchManager, upperCenter, upperTangent, longNeck);
            path.LongLeg = CreateLine(sketchManager, longNeck, new double[] { geometry.LongLegLength, radius });
            // The axis runs from the origin to X = -EyeLength along Y = 0. For EyeLength 0.005 it
            // ends at (-0.005, 0), and AddAxisRelations puts that end on the eye arc.
            path.Axis = SketchPrimitiveBuilder.CreateConstructionLine(sketchManager, 0, 0, -geometry.EyeLength, 0);
            return path;
        }

        private static double[] Mirror(double[] point)
        {
            // Reflects a point across the X axis, so (0.003, 0.001) becomes (0.003, -0.001).
            return new double[] { point[0], -point[1] };
        }

        private static SketchSegment CreateLine(SketchManager sketchManager, double[] start, double[] end)
        {
            SketchSegment line = sketchManager.CreateLine(start[0], start[1], 0, end[0], end[1], 0);
            if (line == null)
            {
                throw new InvalidOperationException("[SPLITPINPATH-004] Failed to create a split pin leg line.");
            }

            return line;
        }

        private static SketchSegment CreateArc(
            SketchManager sketchManager,
            double[] center,
            double[] start,
            double[] end)
        {
            SketchSegment arc = sketchManager.CreateArc(
                center[0], center[1], 0,
                start[0], start[1], 0,
                end[0], end[1], 0,
                CounterClockwiseArc);
            if (arc == null)
            {
                throw new InvalidOperationException("[SPLITPINPATH-005] Failed to create a split pin eye arc.");
            }

            return arc;
        }

        private static void AddPathRelations(ModelDoc2 model, SplitPinPath path, SplitPinGeometry geometry)
        {
            if (path == null)
            {
                throw new InvalidOperationException("[SPLITPINPATH-006] Split pin path geometry was not created.");
            }

            // Joints are made coincident first. Tangent relations are added afterwards between
            // each neighbouring pair.
            ConnectPath(model, path, geometry);
            AddAxisRelations(model, path);
            foreach (SketchSegment leg in new SketchSegment[] { path.ShortLeg, path.LongLeg })
            {
                SketchConstraintBuilder.AddSegmentRelation(model, leg, "sgHORIZONTAL2D");
            }

            // GetChain follows the wire order, so five segments give four tangent relations: short
            // leg to lower arc, lower arc to eye, eye to upper arc, and upper arc to long leg.
            SketchSegment[] chain = path.GetChain();
            for (int index = 0; index + 1 < chain.Length; index++)
            {
                SketchConstraintBuilder.AddSegmentPairRelation(model, chain[index], chain[index + 1], "sgTANGENT");
            }

            AddNeckRelations(model, path);
        }

        private static void ConnectPath(ModelDoc2 model, SplitPinPath path, SplitPinGeometry geometry)
        {
            double radius = geometry.Radius;
            double[] necksCenter = new double[] { 0, -radius };
            double[] longNeck = new double[] { 0, radius };
            double[] upperTangent = geometry.UpperTangentPoint;
            double[] lowerTangent = Mirror(upperTangent);

            // Arc ends are found by nearest location rather than by start or end, so each joint
            // links the two ends drawn at the same point.
            SketchConstraintBuilder.AddCoincidentRelation(
                model, path.ShortLegNeck, GetEndNear(path.LowerTransition, necksCenter));
            SketchConstraintBuilder.AddCoincidentRelation(
                model, GetEndNear(path.LowerTransition, lowerTangent), GetEndNear(path.Eye, lowerTangent));
            SketchConstraintBuilder.AddCoincidentRelation(
                model, GetEndNear(path.Eye, upperTangent), GetEndNear(path.UpperTransition, upperTangent));
            SketchConstraintBuilder.AddCoincidentRelation(
                model, GetEndNear(path.UpperTransition, longNeck), path.LongLegNeck);
        }

        private static void AddAxisRelations(ModelDoc2 model, SplitPinPath path)
        {
            // The axis starts on the origin, stays horizontal, ends on the eye arc and carries the
            // eye center. This keeps the eye center on Y = 0 and lets dimension b set how far the
            // eye reaches.
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(path.Axis, true));
            SketchConstraintBuilder.AddSegmentRelation(model, path.Axis, "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model, SketchConstraintBuilder.GetSegmentPoint(path.Axis, false), path.Eye);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model, SketchDefinitionTools.GetArcCenter(path.Eye), path.Axis);
        }

        private static void AddNeckRelations(ModelDoc2 model, SplitPinPath path)
        {
            // Making the long leg neck vertical to the origin puts it at X = 0. The symmetric
            // relation then mirrors the short leg neck across the axis.
            SketchConstraintBuilder.AddPointPairRelation(
                model, path.LongLegNeck, SketchOriginSelector.GetOriginPoint(model), "sgVERTICAL2D");
            model.ClearSelection2(true);
            // SketchAddConstraints applies to the current selection, so the two points and then
            // the axis are selected in that order. The first select replaces any earlier
            // selection.
            SketchConstraintBuilder.SelectPoint(path.ShortLegNeck, false);
            SketchConstraintBuilder.SelectPoint(path.LongLegNeck, true);
            SketchConstraintBuilder.SelectSegment(path.Axis, true);
            model.SketchAddConstraints(SymmetricRelation);
            model.ClearSelection2(true);
        }

        private static SketchPoint GetEndNear(SketchSegment segment, double[] location)
        {
            SketchPoint start = SketchConstraintBuilder.GetSegmentPoint(segment, true);
            SketchPoint end = SketchConstraintBuilder.GetSegmentPoint(segment, false);
            // Returns whichever end is closer, and the start on a tie. For a line from (0.02,
            // -0.001) to (0, -0.001) and the location (0, -0.001), the end is returned.
            return GetDistance(start, location) <= GetDistance(end, location) ? start : end;
        }

        private static double GetDistance(SketchPoint point, double[] location)
        {
            double deltaX = point.X - location[0];
            double deltaY = point.Y - location[1];
            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }

        private static void AddPathDimensions(ModelDoc2 model, SplitPinPath path, SplitPinGeometry geometry)
        {
            // A single label offset, derived from the overall length and the eye width, spaces all
            // five labels away from the wire.
            double labelOffset = SketchDefinitionTools.GetLabelOffset(geometry.LongLegLength + geometry.EyeLength, geometry.EyeWidth);
            double radius = geometry.Radius;
            // d relates the long leg to the axis. Its label sits at mid-length of the short leg,
            // above the long leg.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model, path.LongLeg, path.Axis, new double[] { geometry.Length / 2, radius + labelOffset, 0 }, "d");
            // l is the short leg length, labelled below that leg.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model, path.ShortLeg, true, geometry.Length / 2, -radius - labelOffset, "l");
            // a spans the two leg tips, with its label placed past the short leg tip at X = Length
            // + LegOffset / 2.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model, path.ShortLegTip, path.LongLegTip, true,
                geometry.Length + geometry.LegOffset / 2, radius + labelOffset, "a");
            // c sizes the eye arc and b sets the axis length, which reaches the eye. Both labels
            // sit around the eye.
            SketchConstraintBuilder.AddDiameterDimension(
                model, path.Eye, geometry.EyeCenterX, geometry.EyeRadius + labelOffset, "c");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model, path.Axis, true, -geometry.EyeLength / 2, -geometry.EyeRadius - labelOffset, "b");
        }

        // Names of the dimensions placed on the path sketch.
        internal static readonly string[] DimensionNames = new string[] { "d", "l", "a", "c", "b" };
    }

    // Sketch entities for the split pin path.
    internal sealed class SplitPinPath
    {
        /// <summary>
        /// Null until CreatePath has closed the sketch and read the feature back.
        /// </summary>
        public Feature SketchFeature { get; set; }
        public SketchSegment ShortLeg { get; set; }
        public SketchSegment LowerTransition { get; set; }
        public SketchSegment Eye { get; set; }
        public SketchSegment UpperTransition { get; set; }
        public SketchSegment LongLeg { get; set; }
        public SketchSegment Axis { get; set; }

        /// <summary>
        /// These getters read the points from the segments on each call. They depend on the drawing
        /// direction in CreatePathSegments: the short leg starts at its tip, and the long leg
        /// starts at its neck.
        /// </summary>
        public SketchPoint ShortLegTip { get { return SketchConstraintBuilder.GetSegmentPoint(ShortLeg, true); } }
        public SketchPoint ShortLegNeck { get { return SketchConstraintBuilder.GetSegmentPoint(ShortLeg, false); } }
        public SketchPoint LongLegNeck { get { return SketchConstraintBuilder.GetSegmentPoint(LongLeg, true); } }
        public SketchPoint LongLegTip { get { return SketchConstraintBuilder.GetSegmentPoint(LongLeg, false); } }

        /// <summary>
        /// The order follows the wire from short leg to long leg. The tangent loop relates each
        /// entry to the next one, so reordering changes which segments become tangent.
        /// </summary>
        public SketchSegment[] GetChain()
        {
            return new SketchSegment[] { ShortLeg, LowerTransition, Eye, UpperTransition, LongLeg };
        }
    }
}
