/*
 * Draws the half-section of a parallel pin with optional chamfered and crowned ends on the front
 * plane, constrains and dimensions it, and closes it into an InternalThreadPinRevolveSketch. The
 * contour runs from the start end at the origin along the cylinder to the finish end at
 * OverallLength, then back on BaseLine. Optional segments stay null and are dropped from the
 * contour. Sizes are dimensioned only at the finish end, and same-length relations carry them to
 * the start end. GetDimensionNames lists the names that AddProfileDimensions adds, under the same
 * conditions.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class ParallelPinEndsProfileBuilder
    {
        /// <summary>
        /// The revolve axis is a fifth of the pin length, or the radius if that is larger; radius 3
        /// on a pin of length 20 gives 4.
        /// </summary>
        private const double AxisLengthRatio = 0.2;
        /// <summary>
        /// Crowns are drawn clockwise: the start crown rises from the axis to the face radius, and
        /// the finish crown falls from the face radius to the axis.
        /// </summary>
        private const int CrownArcDirection = -1;

        internal static string[] GetDimensionNames(
            ParallelPinGeometry geometry)
        {
            // l and d always come first, then c and ChamferAngle when HasChamfer, then r when
            // HasCrownedEnds; a chamfered, crowned pin gives five names, a plain one gives two.
            var names = new List<string> { "l", "d" };
            if (geometry.HasChamfer)
            {
                names.Add("c");
                names.Add("ChamferAngle");
            }
            if (geometry.HasCrownedEnds)
            {
                names.Add("r");
            }

            return names.ToArray();
        }

        public static InternalThreadPinRevolveSketch CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            ParallelPinGeometry geometry)
        {
            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(
                model,
                "BodyProfile");

            SketchManager sketchManager = model.SketchManager;
            // Set by the BuildGeometry callback; a null left there is caught in
            // AddProfileRelations.
            EndsProfile profile = null;

            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () => profile = CreateProfileGeometry(sketchManager, geometry));
            AddProfileRelations(model, profile, geometry);
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => AddProfileDimensions(model, profile, geometry));

            // Closes the sketch under the name returned by OpenFrontSketch and hands over the
            // centreline with it.
            return InternalThreadPinSketchTools.CloseSketch(
                model,
                sketchName,
                profile.Axis);
        }

        private static EndsProfile CreateProfileGeometry(
            SketchManager sketchManager,
            ParallelPinGeometry geometry)
        {
            var profile = new EndsProfile();
            // Segments are drawn in contour order: start end, cylinder, finish end, then BaseLine
            // from OverallLength back to the origin.
            SetStartEnd(sketchManager, geometry, profile);
            profile.Cylinder = CreateLine(
                sketchManager,
                geometry.CylinderStartX,
                geometry.Radius,
                geometry.CylinderEndX,
                geometry.Radius);
            SetFinishEnd(sketchManager, geometry, profile);
            profile.BaseLine = CreateLine(
                sketchManager,
                geometry.OverallLength,
                0,
                0,
                0);
            profile.Axis = InternalThreadPinSketchTools.CreateRevolutionAxis(
                sketchManager,
                Math.Max(
                    geometry.Radius,
                    geometry.OverallLength * AxisLengthRatio));

            return profile;
        }

        private static void SetStartEnd(
            SketchManager sketchManager,
            ParallelPinGeometry geometry,
            EndsProfile profile)
        {
            // The start end depends on HasStartChamfer, while the finish end depends on
            // HasChamfer; face radius and crown height are looked up for the chosen case.
            bool chamfered = geometry.HasStartChamfer;
            double faceRadius = geometry.GetFaceRadius(chamfered);
            double crownHeight = geometry.GetCrownHeight(chamfered);

            // A crowned start is an arc centred on the axis at x = EndRadius, running from the
            // origin up to (crownHeight, faceRadius); a flat start is a vertical line at x = 0
            // from the axis to faceRadius.
            profile.StartTerminal = geometry.HasCrownedEnds
                ? CreateCrown(
                    sketchManager,
                    geometry.EndRadius,
                    0,
                    0,
                    crownHeight,
                    faceRadius)
                : CreateLine(sketchManager, 0, 0, 0, faceRadius);
            if (chamfered)
            {
                // The chamfer climbs from the top of the end to the cylinder's start at full
                // Radius.
                profile.StartChamfer = CreateLine(
                    sketchManager,
                    crownHeight,
                    faceRadius,
                    geometry.CylinderStartX,
                    geometry.Radius);
            }
        }

        private static void SetFinishEnd(
            SketchManager sketchManager,
            ParallelPinGeometry geometry,
            EndsProfile profile)
        {
            double overallLength = geometry.OverallLength;
            double faceRadius = geometry.GetFaceRadius(geometry.HasChamfer);
            // crownStart is where the finish face or crown begins, one crown height short of the
            // pin end; the chamfer runs down to it from the cylinder end.
            double crownStart = overallLength -
                                geometry.GetCrownHeight(geometry.HasChamfer);
            if (geometry.HasChamfer)
            {
                profile.FinishChamfer = CreateLine(
                    sketchManager,
                    geometry.CylinderEndX,
                    geometry.Radius,
                    crownStart,
                    faceRadius);
            }
            // The finish crown is centred EndRadius back from the pin end, so it reaches the axis
            // at OverallLength; OverallLength 20 and EndRadius 5 put the centre at x = 15.
            profile.FinishTerminal = geometry.HasCrownedEnds
                ? CreateCrown(
                    sketchManager,
                    overallLength - geometry.EndRadius,
                    crownStart,
                    faceRadius,
                    overallLength,
                    0)
                : CreateLine(
                    sketchManager,
                    overallLength,
                    faceRadius,
                    overallLength,
                    0);
        }

        private static SketchSegment CreateCrown(
            SketchManager sketchManager,
            double centerX,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            // The centre's y is 0, so every crown is centred on the revolve axis.
            SketchSegment crown = sketchManager.CreateArc(
                centerX, 0, 0,
                startX, startY, 0,
                endX, endY, 0,
                CrownArcDirection);

            if (crown == null)
            {
                throw new InvalidOperationException(
                    "[PARPINENDS-001] Failed to create the crowned end of " +
                    "the pin.");
            }

            return crown;
        }

        private static SketchSegment CreateLine(
            SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            return InternalThreadPinSketchTools.CreateLine(
                sketchManager,
                startX,
                startY,
                endX,
                endY);
        }

        private static void AddProfileRelations(
            ModelDoc2 model,
            EndsProfile profile,
            ParallelPinGeometry geometry)
        {
            if (profile == null)
            {
                throw new InvalidOperationException(
                    "[PARPINENDS-002] Parallel pin profile geometry was " +
                    "not created.");
            }

            // Contour order keeps each segment's end on the next segment's start, from the start
            // terminal round to BaseLine, which returns to the origin.
            InternalThreadPinSketchTools.ConnectContour(
                model,
                profile.GetContour());
            InternalThreadPinSketchTools.AddSegmentRelations(
                model,
                "sgHORIZONTAL2D",
                new[] { profile.BaseLine, profile.Cylinder });
            AddTerminalRelations(model, profile, geometry);
            AddSecondEndRelations(model, profile, geometry);
            // Passes the axis and the start terminal's point taken with true to AnchorToOrigin;
            // both start-terminal shapes draw that point at the origin.
            InternalThreadPinSketchTools.AnchorToOrigin(
                model,
                profile.Axis,
                SketchConstraintBuilder.GetSegmentPoint(
                    profile.StartTerminal,
                    true));
        }

        private static void AddTerminalRelations(
            ModelDoc2 model,
            EndsProfile profile,
            ParallelPinGeometry geometry)
        {
            var terminals = new[]
            {
                profile.StartTerminal,
                profile.FinishTerminal
            };

            foreach (SketchSegment terminal in terminals)
            {
                // Flat ends get a vertical relation; crowned ends instead keep their arc centre on
                // BaseLine, that is, on the axis.
                if (!geometry.HasCrownedEnds)
                {
                    InternalThreadPinSketchTools.AddSegmentRelations(
                        model,
                        "sgVERTICAL2D",
                        new[] { terminal });
                    continue;
                }

                SketchConstraintBuilder.AddPointOnSegmentRelation(
                    model,
                    InternalThreadPinSketchTools.GetArcCenter(terminal),
                    profile.BaseLine);
            }
        }

        private static void AddSecondEndRelations(
            ModelDoc2 model,
            EndsProfile profile,
            ParallelPinGeometry geometry)
        {
            // The start end carries no dimension, so same-length relations tie its terminal and
            // chamfer to the dimensioned finish end; a flat, unchamfered pin needs none.
            if (geometry.HasCrownedEnds || geometry.HasStartChamfer)
            {
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model,
                    profile.StartTerminal,
                    profile.FinishTerminal,
                    "sgSAMELENGTH");
            }

            if (geometry.HasStartChamfer)
            {
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model,
                    profile.StartChamfer,
                    profile.FinishChamfer,
                    "sgSAMELENGTH");
            }
        }

        private static void AddProfileDimensions(
            ModelDoc2 model,
            EndsProfile profile,
            ParallelPinGeometry geometry)
        {
            double radius = geometry.Radius;
            double overallLength = geometry.OverallLength;
            // With IsLengthOverCylinder, l is measured along the cylinder line only; otherwise it
            // is measured along BaseLine, which spans the full OverallLength.
            SketchSegment lengthSegment = geometry.IsLengthOverCylinder
                ? profile.Cylinder
                : profile.BaseLine;

            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                lengthSegment,
                true,
                overallLength / 2,
                -radius * 0.6,
                "l");
            // d is the diameter of the cylinder line about the axis, labelled at mid-length.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.Cylinder,
                profile.Axis,
                new[] { overallLength * 0.5, radius / 2, 0 },
                "d");

            if (geometry.HasChamfer)
            {
                AddFinishChamferDimensions(model, profile, geometry);
            }

            if (geometry.HasCrownedEnds)
            {
                // r dimensions only the finish crown; the start crown follows through the
                // same-length relation.
                SketchConstraintBuilder.AddRadialDimension(
                    model,
                    profile.FinishTerminal,
                    overallLength + radius * 0.5,
                    radius * 0.4,
                    "r");
            }
        }

        private static void AddFinishChamferDimensions(
            ModelDoc2 model,
            EndsProfile profile,
            ParallelPinGeometry geometry)
        {
            double radius = geometry.Radius;
            // c is the distance between the two end points of the finish chamfer, labelled above
            // it.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(
                    profile.FinishChamfer,
                    true),
                SketchConstraintBuilder.GetSegmentPoint(
                    profile.FinishChamfer,
                    false),
                true,
                geometry.CylinderEndX + geometry.Chamfer / 2,
                radius * 1.3,
                "c");

            // 180 - ChamferAngleDegrees/2 is the corner angle between the cylinder and chamfer
            // lines when the chamfer leans half of ChamferAngleDegrees from the axis; 90 gives
            // 135.
            InternalThreadPinSketchTools.AddAngleDimension(
                model,
                profile.FinishChamfer,
                profile.Cylinder,
                geometry.CylinderEndX,
                radius,
                180 - geometry.ChamferAngleDegrees / 2,
                radius * 0.5,
                "ChamferAngle");
        }

        /// <summary>
        /// Segment holder for one pin profile; StartChamfer and FinishChamfer stay null when they
        /// are not drawn.
        /// </summary>
        private sealed class EndsProfile
        {
            public SketchSegment StartTerminal { get; set; }
            public SketchSegment StartChamfer { get; set; }
            public SketchSegment Cylinder { get; set; }
            public SketchSegment FinishChamfer { get; set; }
            public SketchSegment FinishTerminal { get; set; }
            public SketchSegment BaseLine { get; set; }
            public SketchSegment Axis { get; set; }

            public SketchSegment[] GetContour()
            {
                var segments = new List<SketchSegment>();
                var candidates = new[]
                {
                    StartTerminal,
                    StartChamfer,
                    Cylinder,
                    FinishChamfer,
                    FinishTerminal,
                    BaseLine
                };

                // Null segments are skipped, so ConnectContour links only drawn segments; an
                // unchamfered flat pin yields four: start face, cylinder, finish face and base
                // line.
                foreach (SketchSegment candidate in candidates)
                {
                    if (candidate != null)
                    {
                        segments.Add(candidate);
                    }
                }

                return segments.ToArray();
            }
        }
    }
}
