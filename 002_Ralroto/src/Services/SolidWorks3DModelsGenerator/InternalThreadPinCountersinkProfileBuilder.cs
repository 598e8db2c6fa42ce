/*
 * Builds the ring-shaped triangle sketch that is revolved about the pin axis to form the
 * countersink between the counterbore floor and the tap-drill wall. CreateProfileSketch opens a
 * front sketch and builds three contour lines plus a centre line. It then adds relations, adds the
 * single angle dimension, and closes the sketch with the centre line as the revolve axis. The
 * private CountersinkProfile carries the segments between these steps. All positions come from
 * InternalThreadPinGeometry, so the triangle starts at the counterbore depth and ends at
 * CountersinkEndDepth.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class InternalThreadPinCountersinkProfileBuilder
    {
        /// <summary>
        /// Holds the single dimension that AddCountersinkAngleDimension adds.
        /// </summary>
        internal static readonly string[] DimensionNames = { "CountersinkAngle" };

        /// <summary>
        /// Relations take the SolidWorks application as well as the model, because the pierce
        /// relations on the floor endpoints are added through NutSketchTools with both.
        /// </summary>
        public static InternalThreadPinRevolveSketch CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            InternalThreadPinGeometry geometry)
        {
            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(model, "CountersinkProfile");
            SketchManager sketchManager = model.SketchManager;
            // Assigned only inside the delegate. A null value is caught by the ITPINCSINK-002
            // check in AddProfileRelations.
            CountersinkProfile profile = null;

            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                delegate { profile = CreateProfileGeometry(sketchManager, geometry); });

            AddProfileRelations(application, model, profile);

            SketchPrimitiveBuilder.AddDimensions(
                application,
                delegate { AddCountersinkAngleDimension(model, profile, geometry); });

            return InternalThreadPinSketchTools.CloseSketch(model, sketchName, profile.Axis);
        }

        /// <summary>
        /// Draws a triangle in the x-y half plane. Floor is vertical at the counterbore depth, from
        /// the counterbore radius down to the drill radius. DrillWall runs along the drill radius
        /// to CountersinkEndDepth. Countersink is the sloped line back to the floor's start.
        /// </summary>
        private static CountersinkProfile CreateProfileGeometry(
            SketchManager sketchManager,
            InternalThreadPinGeometry geometry)
        {
            double floorDepth = geometry.CounterboreDepth;
            double counterboreRadius = geometry.CounterboreDiameter / 2.0;
            double drillRadius = geometry.DrillRadius;
            double coneEndDepth = geometry.CountersinkEndDepth;

            return new CountersinkProfile
            {
                Floor = CreateLine(sketchManager, floorDepth, counterboreRadius, floorDepth, drillRadius),
                DrillWall = CreateLine(sketchManager, floorDepth, drillRadius, coneEndDepth, drillRadius),
                Countersink = CreateLine(sketchManager, coneEndDepth, drillRadius, floorDepth, counterboreRadius),
                Axis = CreateRevolutionAxis(sketchManager, floorDepth)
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

        /// <summary>
        /// Creates a SolidWorks centre line from the origin to (floorDepth, 0). It is used only as
        /// the revolve axis and as a reference for the anchoring relations.
        /// </summary>
        private static SketchSegment CreateRevolutionAxis(SketchManager sketchManager, double floorDepth)
        {
            SketchSegment axis = sketchManager.CreateCenterLine(0.0, 0.0, 0.0, floorDepth, 0.0, 0.0);

            // CreateCenterLine returns null on failure, so the failure is turned into a coded
            // exception.
            if (axis == null)
            {
                throw new InvalidOperationException("[ITPINCSINK-001] Failed to create the countersink revolution axis.");
            }

            return axis;
        }

        private static void AddProfileRelations(
            SldWorks application,
            ModelDoc2 model,
            CountersinkProfile profile)
        {
            if (profile == null)
            {
                throw new InvalidOperationException("[ITPINCSINK-002] Parallel pin countersink profile geometry was not created.");
            }

            InternalThreadPinSketchTools.ConnectContour(model, profile.GetContour());

            // Only DrillWall is made horizontal. Floor's position comes from the pierce relations
            // on its two endpoints and from the axis end lying on it.
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                profile.DrillWall,
                "sgHORIZONTAL2D");

            // Both endpoints of Floor get a pierce relation, first the start at the counterbore
            // radius and then the end at the drill radius.
            NutSketchTools.AddBodyEdgePierce(
                application,
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Floor, true));

            NutSketchTools.AddBodyEdgePierce(
                application,
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Floor, false));

            AnchorRevolutionAxis(model, profile);
        }

        /// <summary>
        /// Fixes the centre line horizontally with its start at the origin. Its other end is put on
        /// Floor, which ties the axis length to the counterbore depth.
        /// </summary>
        private static void AnchorRevolutionAxis(ModelDoc2 model, CountersinkProfile profile)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                profile.Axis,
                "sgHORIZONTAL2D");

            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Axis, true));

            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false),
                profile.Floor);
        }

        /// <summary>
        /// The angle is placed near (CountersinkEndDepth, DrillRadius), where the sloped line meets
        /// DrillWall, with an offset of 0.4 pin radius.
        /// </summary>
        private static void AddCountersinkAngleDimension(
            ModelDoc2 model,
            CountersinkProfile profile,
            InternalThreadPinGeometry geometry)
        {
            double halfAngleDegrees = InternalThreadPinGeometry.CountersinkHalfAngleDegrees;

            InternalThreadPinSketchTools.AddAngleDimension(
                model,
                profile.Countersink,
                profile.DrillWall,
                geometry.CountersinkEndDepth,
                geometry.DrillRadius,
                180.0 - halfAngleDegrees / 2.0,
                geometry.Radius * 0.4,
                "CountersinkAngle");
        }

        /// <summary>
        /// Holds the segments created in CreateProfileGeometry so that the relation and dimension
        /// steps can refer to them. GetContour returns only the three triangle sides and leaves out
        /// the axis.
        /// </summary>
        private sealed class CountersinkProfile
        {
            public SketchSegment Floor { get; set; }

            public SketchSegment DrillWall { get; set; }

            public SketchSegment Countersink { get; set; }

            public SketchSegment Axis { get; set; }

            public SketchSegment[] GetContour()
            {
                return new[]
                {
                    Floor,
                    DrillWall,
                    Countersink
                };
            }
        }
    }
}
