/*
 * Builds the half-section of the threaded hole (mouth, counterbore, tap drill and drill tip) as a
 * SolidWorks sketch that is revolved about a centre line. CreateProfileSketch opens a front sketch
 * and creates the six contour lines and the axis from InternalThreadPinGeometry. It then adds
 * horizontal and vertical relations, adds five dimensions, and closes the sketch with the axis as
 * the revolve axis. The private HoleProfile carries the segments between these steps. The
 * dimension names in DimensionNames match the order in which AddProfileDimensions adds them.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class InternalThreadPinHoleProfileBuilder
    {
        /// <summary>
        /// Listed in the same order in which AddProfileDimensions and AddDrillPointAngleDimension
        /// add them.
        /// </summary>
        internal static readonly string[] DimensionNames = { "d3", "t3", "DrillDiameter", "t2", "DrillPointAngle" };

        public static InternalThreadPinRevolveSketch CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            InternalThreadPinGeometry geometry)
        {
            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(model, "ThreadHoleProfile");
            SketchManager sketchManager = model.SketchManager;
            // Assigned only inside the delegate. A null value is caught by the ITPINHOLE-001 check
            // in AddProfileRelations.
            HoleProfile profile = null;

            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                delegate { profile = CreateProfileGeometry(sketchManager, geometry); });

            AddProfileRelations(model, profile);

            SketchPrimitiveBuilder.AddDimensions(
                application,
                delegate { AddProfileDimensions(model, profile, geometry); });

            return InternalThreadPinSketchTools.CloseSketch(model, sketchName, profile.Axis);
        }

        /// <summary>
        /// The outline starts at the origin on the pin's threaded face and steps out to the
        /// counterbore radius. It runs along the counterbore to its depth, steps in to the drill
        /// radius, and runs to DrillDepth. The drill point then goes down to the axis at HoleDepth,
        /// and BaseLine closes back to the origin. The axis length is the pin radius.
        /// </summary>
        private static HoleProfile CreateProfileGeometry(
            SketchManager sketchManager,
            InternalThreadPinGeometry geometry)
        {
            double counterboreRadius = geometry.CounterboreDiameter / 2.0;
            double drillRadius = geometry.DrillRadius;
            double counterboreDepth = geometry.CounterboreDepth;

            return new HoleProfile
            {
                Mouth = CreateLine(sketchManager, 0.0, 0.0, 0.0, counterboreRadius),
                CounterboreWall = CreateLine(sketchManager, 0.0, counterboreRadius, counterboreDepth, counterboreRadius),
                CounterboreFloor = CreateLine(sketchManager, counterboreDepth, counterboreRadius, counterboreDepth, drillRadius),
                DrillWall = CreateLine(sketchManager, counterboreDepth, drillRadius, geometry.DrillDepth, drillRadius),
                DrillPoint = CreateLine(sketchManager, geometry.DrillDepth, drillRadius, geometry.HoleDepth, 0.0),
                BaseLine = CreateLine(sketchManager, geometry.HoleDepth, 0.0, 0.0, 0.0),
                Axis = InternalThreadPinSketchTools.CreateRevolutionAxis(sketchManager, geometry.Radius)
            };
        }

        private static SketchSegment CreateLine(
            SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            return InternalThreadPinSketchTools.CreateLine(sketchManager, startX, startY, endX, endY);
        }

        private static void AddProfileRelations(ModelDoc2 model, HoleProfile profile)
        {
            if (profile == null)
            {
                throw new InvalidOperationException("[ITPINHOLE-001] Parallel pin hole profile geometry was not created.");
            }

            InternalThreadPinSketchTools.ConnectContour(model, profile.GetContour());

            // The three axial runs are held horizontal and the two radial steps vertical.
            // DrillPoint is left free, and its slope is set by the DrillPointAngle dimension.
            InternalThreadPinSketchTools.AddSegmentRelations(
                model,
                "sgHORIZONTAL2D",
                new[] { profile.BaseLine, profile.CounterboreWall, profile.DrillWall });

            InternalThreadPinSketchTools.AddSegmentRelations(
                model,
                "sgVERTICAL2D",
                new[] { profile.Mouth, profile.CounterboreFloor });

            // The start of Mouth is the origin point (0, 0), so anchoring it fixes the hole at the
            // pin's threaded face.
            InternalThreadPinSketchTools.AnchorToOrigin(
                model,
                profile.Axis,
                SketchConstraintBuilder.GetSegmentPoint(profile.Mouth, true));
        }

        private static void AddProfileDimensions(
            ModelDoc2 model,
            HoleProfile profile,
            InternalThreadPinGeometry geometry)
        {
            // A spacing of 0.4 pin radius for the labels. DrillDiameter uses twice this spacing so
            // that it does not overlap "d3".
            double label = geometry.Radius * 0.4;

            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.CounterboreWall,
                profile.Axis,
                new[] { -label, geometry.CounterboreDiameter / 4.0, 0.0 },
                "d3");

            // "t3" is the length of the horizontal counterbore wall, so its value is
            // CounterboreDepth.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.CounterboreWall,
                true,
                geometry.CounterboreDepth / 2.0,
                geometry.Radius + label,
                "t3");

            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.DrillWall,
                profile.Axis,
                new[] { -(label * 2.0), geometry.DrillRadius / 2.0, 0.0 },
                "DrillDiameter");

            // Measured horizontally from the mouth's start at x = 0 to the far end of DrillWall at
            // DrillDepth, so "t2" equals DrillDepth.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Mouth, true),
                SketchConstraintBuilder.GetSegmentPoint(profile.DrillWall, false),
                true,
                geometry.DrillDepth / 2.0,
                -label,
                "t2");

            AddDrillPointAngleDimension(model, profile, geometry, label);
        }

        /// <summary>
        /// The angle is placed at (HoleDepth, 0), the drill tip where DrillPoint meets BaseLine.
        /// </summary>
        private static void AddDrillPointAngleDimension(
            ModelDoc2 model,
            HoleProfile profile,
            InternalThreadPinGeometry geometry,
            double label)
        {
            double halfAngleDegrees = InternalThreadPinGeometry.DrillPointHalfAngleDegrees;

            InternalThreadPinSketchTools.AddAngleDimension(
                model,
                profile.DrillPoint,
                profile.BaseLine,
                geometry.HoleDepth,
                0.0,
                180.0 - halfAngleDegrees / 2.0,
                label,
                "DrillPointAngle");
        }

        /// <summary>
        /// Holds the segments created in CreateProfileGeometry so that the relation and dimension
        /// steps can refer to them. GetContour returns the six outline segments in drawing order
        /// and leaves out the axis.
        /// </summary>
        private sealed class HoleProfile
        {
            public SketchSegment Mouth { get; set; }

            public SketchSegment CounterboreWall { get; set; }

            public SketchSegment CounterboreFloor { get; set; }

            public SketchSegment DrillWall { get; set; }

            public SketchSegment DrillPoint { get; set; }

            public SketchSegment BaseLine { get; set; }

            public SketchSegment Axis { get; set; }

            public SketchSegment[] GetContour()
            {
                return new[]
                {
                    Mouth,
                    CounterboreWall,
                    CounterboreFloor,
                    DrillWall,
                    DrillPoint,
                    BaseLine
                };
            }
        }
    }
}
