/*
 * Builds the closed half-section of the pin body as a SolidWorks sketch that is later revolved
 * about a centre line. CreateProfileSketch opens a front sketch and then builds the segments from
 * an InternalThreadPinGeometry. It then adds relations, then dimensions, and closes the sketch
 * with the axis. A private BodyProfile object carries the created segments between these steps.
 * The plain end is a vertical line or, when the geometry has an end radius, an arc. The relations
 * and dimensions branch the same way. GetDimensionNames returns the dimension names in the order
 * AddProfileDimensions adds them.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class InternalThreadPinBodyProfileBuilder
    {
        /// <summary>
        /// The revolution axis is Math.Max(radius, Length * 0.2) long. For example, a pin 20 long
        /// with radius 5 gets an axis of 5, and a pin 40 long gets 8.
        /// </summary>
        private const double AxisLengthRatio = 0.2;
        /// <summary>
        /// Passed as the direction argument of SketchManager.CreateArc, where -1 draws the arc
        /// clockwise from the crown junction down to the tip at (Length, 0).
        /// </summary>
        private const int CrownArcDirection = -1;

        /// <summary>
        /// The order matches the order in which AddProfileDimensions adds them. "r" is left out
        /// here because it exists only for a crowned end.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "l", "d", "a", "ChamferAngle", "c", "LeadAngle"
        };

        /// <summary>
        /// Returns the six base names for a flat end. With a crowned end it returns the six base
        /// names followed by "r".
        /// </summary>
        internal static string[] GetDimensionNames(bool hasCrownedEnd)
        {
            if (!hasCrownedEnd)
            {
                // Cloned so that a caller changing the returned array cannot alter the shared
                // static one.
                return (string[])DimensionNames.Clone();
            }

            var names = new string[DimensionNames.Length + 1];
            DimensionNames.CopyTo(names, 0);
            names[DimensionNames.Length] = "r";

            return names;
        }

        /// <summary>
        /// The steps run in a fixed order. Geometry must exist before relations can refer to its
        /// segments. Dimensions come after the relations, and the axis segment is handed to
        /// CloseSketch as the revolve axis.
        /// </summary>
        public static InternalThreadPinRevolveSketch CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            InternalThreadPinGeometry geometry)
        {
            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(model, "BodyProfile");
            SketchManager sketchManager = model.SketchManager;
            // Assigned only inside the delegate. If it stays null, AddProfileRelations throws
            // ITPINBODY-002 before anything dereferences it.
            BodyProfile profile = null;

            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                delegate { profile = CreateProfileGeometry(sketchManager, geometry); });

            AddProfileRelations(model, profile, geometry);

            SketchPrimitiveBuilder.AddDimensions(
                application,
                delegate { AddProfileDimensions(model, profile, geometry); });

            return InternalThreadPinSketchTools.CloseSketch(model, sketchName, profile.Axis);
        }

        /// <summary>
        /// Uses x along the pin, from the threaded end at 0 to Length, and y as the radius. Each
        /// segment starts where the previous one ends, and BaseLine returns along the axis to the
        /// origin, which closes the loop.
        /// </summary>
        private static BodyProfile CreateProfileGeometry(
            SketchManager sketchManager,
            InternalThreadPinGeometry geometry)
        {
            double radius = geometry.Radius;

            return new BodyProfile
            {
                ThreadedFace = CreateLine(sketchManager, 0.0, 0.0, 0.0, geometry.ThreadEndFaceRadius),
                EdgeChamfer = CreateLine(sketchManager, 0.0, geometry.ThreadEndFaceRadius, geometry.ThreadEndChamfer, radius),
                Cylinder = CreateLine(sketchManager, geometry.ThreadEndChamfer, radius, geometry.LeadStartX, radius),
                Lead = CreateLine(sketchManager, geometry.LeadStartX, radius, geometry.CrownJunctionX, geometry.CrownJunctionY),
                PlainEnd = CreatePlainEnd(sketchManager, geometry),
                BaseLine = CreateLine(sketchManager, geometry.Length, 0.0, 0.0, 0.0),
                Axis = InternalThreadPinSketchTools.CreateRevolutionAxis(sketchManager, Math.Max(radius, geometry.Length * AxisLengthRatio))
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
        /// With no end radius, Lead already ends at (Length, PlainEndFaceRadius), because
        /// CrownLength is 0. A vertical line then drops from there to the axis.
        /// </summary>
        private static SketchSegment CreatePlainEnd(
            SketchManager sketchManager,
            InternalThreadPinGeometry geometry)
        {
            double length = geometry.Length;

            if (!geometry.HasCrownedEnd)
            {
                return CreateLine(sketchManager, length, geometry.PlainEndFaceRadius, length, 0.0);
            }

            // The centre lies on the axis at Length - EndRadius, so the arc's radius is EndRadius
            // and it passes through (Length, 0). Its start point is the crown junction, which is
            // the point where Lead ends.
            SketchSegment arc = sketchManager.CreateArc(
                geometry.CrownCenterX,
                0.0,
                0.0,
                geometry.CrownJunctionX,
                geometry.CrownJunctionY,
                0.0,
                length,
                0.0,
                0.0,
                CrownArcDirection);

            // CreateArc returns null when SolidWorks cannot build the arc, so the failure is
            // turned into a coded exception.
            if (arc == null)
            {
                throw new InvalidOperationException("[ITPINBODY-001] Failed to create the crowned end of the pin.");
            }

            return arc;
        }

        /// <summary>
        /// Connects the six contour segments. It sets the flat runs horizontal or vertical and pins
        /// the threaded face's start to the origin through the axis helper.
        /// </summary>
        private static void AddProfileRelations(
            ModelDoc2 model,
            BodyProfile profile,
            InternalThreadPinGeometry geometry)
        {
            if (profile == null)
            {
                throw new InvalidOperationException("[ITPINBODY-002] Parallel pin profile geometry was not created.");
            }

            InternalThreadPinSketchTools.ConnectContour(model, profile.GetContour());

            // BaseLine and Cylinder stay horizontal and ThreadedFace stays vertical. The chamfer
            // and lead lines are left free, so their slope is fixed by the angle dimensions
            // instead.
            InternalThreadPinSketchTools.AddSegmentRelations(
                model,
                "sgHORIZONTAL2D",
                new[] { profile.BaseLine, profile.Cylinder });

            InternalThreadPinSketchTools.AddSegmentRelations(
                model,
                "sgVERTICAL2D",
                new[] { profile.ThreadedFace });

            AddPlainEndRelation(model, profile, geometry);

            InternalThreadPinSketchTools.AnchorToOrigin(
                model,
                profile.Axis,
                SketchConstraintBuilder.GetSegmentPoint(profile.ThreadedFace, true));
        }

        /// <summary>
        /// A flat plain end is made vertical. A crowned end instead gets its arc centre placed on
        /// BaseLine, which keeps the crown centred on the pin axis.
        /// </summary>
        private static void AddPlainEndRelation(
            ModelDoc2 model,
            BodyProfile profile,
            InternalThreadPinGeometry geometry)
        {
            if (!geometry.HasCrownedEnd)
            {
                InternalThreadPinSketchTools.AddSegmentRelations(
                    model,
                    "sgVERTICAL2D",
                    new[] { profile.PlainEnd });
                return;
            }

            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                InternalThreadPinSketchTools.GetArcCenter(profile.PlainEnd),
                profile.BaseLine);
        }

        /// <summary>
        /// The placement values are scaled from Length and radius, so the labels move with the pin
        /// size. For example, "l" sits at mid-length, 0.6 radius below the axis.
        /// </summary>
        private static void AddProfileDimensions(
            ModelDoc2 model,
            BodyProfile profile,
            InternalThreadPinGeometry geometry)
        {
            double radius = geometry.Radius;

            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.BaseLine,
                true,
                geometry.Length / 2.0,
                -radius * 0.6,
                "l");

            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.Cylinder,
                profile.Axis,
                new[] { geometry.Length * 0.5, radius / 2.0, 0.0 },
                "d");

            AddThreadEndChamferDimensions(model, profile, geometry);
            AddLeadDimensions(model, profile, geometry);

            // "r" is added only for a crowned end, which matches the extra name from
            // GetDimensionNames(true).
            if (geometry.HasCrownedEnd)
            {
                SketchConstraintBuilder.AddRadialDimension(
                    model,
                    profile.PlainEnd,
                    geometry.Length + radius * 0.5,
                    radius * 0.4,
                    "r");
            }
        }

        /// <summary>
        /// "a" is measured horizontally between the two ends of EdgeChamfer, so its value is
        /// ThreadEndChamfer. The chamfer angle is placed near (chamfer, radius), where EdgeChamfer
        /// meets Cylinder.
        /// </summary>
        private static void AddThreadEndChamferDimensions(
            ModelDoc2 model,
            BodyProfile profile,
            InternalThreadPinGeometry geometry)
        {
            double radius = geometry.Radius;
            double chamfer = geometry.ThreadEndChamfer;

            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.EdgeChamfer, true),
                SketchConstraintBuilder.GetSegmentPoint(profile.EdgeChamfer, false),
                true,
                chamfer / 2.0,
                radius * 1.3,
                "a");

            InternalThreadPinSketchTools.AddAngleDimension(
                model,
                profile.EdgeChamfer,
                profile.Cylinder,
                chamfer,
                radius,
                geometry.ThreadEndChamferAngleDegrees / 2.0,
                radius * 0.5,
                "ChamferAngle");
        }

        /// <summary>
        /// "c" runs horizontally from the lead's start at LeadStartX to the tip at (Length, 0), so
        /// its value is PointChamfer. LeadAngle is placed near (LeadStartX, radius), where Lead
        /// meets Cylinder.
        /// </summary>
        private static void AddLeadDimensions(
            ModelDoc2 model,
            BodyProfile profile,
            InternalThreadPinGeometry geometry)
        {
            double radius = geometry.Radius;

            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Lead, true),
                SketchConstraintBuilder.GetSegmentPoint(profile.PlainEnd, false),
                true,
                geometry.Length - geometry.PointChamfer / 2.0,
                radius * 1.3,
                "c");

            InternalThreadPinSketchTools.AddAngleDimension(
                model,
                profile.Lead,
                profile.Cylinder,
                geometry.LeadStartX,
                radius,
                180.0 - geometry.PointChamferAngleDegrees / 2.0,
                radius * 0.5,
                "LeadAngle");
        }

        /// <summary>
        /// Holds the segments created in CreateProfileGeometry so that the relation and dimension
        /// steps can refer to them.
        /// </summary>
        private sealed class BodyProfile
        {
            public SketchSegment ThreadedFace { get; set; }

            public SketchSegment EdgeChamfer { get; set; }

            public SketchSegment Cylinder { get; set; }

            public SketchSegment Lead { get; set; }

            public SketchSegment PlainEnd { get; set; }

            public SketchSegment BaseLine { get; set; }

            public SketchSegment Axis { get; set; }

            /// <summary>
            /// Gives the segments in drawing order. Axis is left out because it is the revolve
            /// centre line and not part of the closed outline.
            /// </summary>
            public SketchSegment[] GetContour()
            {
                return new[]
                {
                    ThreadedFace,
                    EdgeChamfer,
                    Cylinder,
                    Lead,
                    PlainEnd,
                    BaseLine
                };
            }
        }
    }
}
