/*
 * Builds a round hole through the part for each given X position by sketching one circle per
 * position on the front plane. All the circles are then removed with a single through-all cut.
 * CutCrossHoles checks the inputs and then calls SketchHoles, which opens the sketch and calls
 * SketchHole once for each center. Each circle is tied to the origin by a horizontal construction
 * line, and that line's length carries the hole's named position dimension. After the sketch
 * closes, its feature is selected on its own and passed to FeatureCut4, and the resulting cut is
 * renamed.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // Sketches the split-pin holes on the front plane, then cuts all of them
    // in one extrude operation.
    internal static class SplitPinHoleCutter
    {
        /// <summary>
        /// Index passed to ReferencePlaneSelector to choose the sketch plane. The path builder uses
        /// the same index, so the holes are sketched in the plane of the wire path.
        /// </summary>
        private const int FrontPlaneIndex = 0;

        /// <summary>
        /// Each entry of holeCenters is an X coordinate on the front plane, and every hole center
        /// has Y = 0. positionNames[i] names the position dimension of hole i. holeDiameter sets
        /// the sketched circle size, while pinDiameter only enters label coordinates.
        /// </summary>
        public static void CutCrossHoles(
            SldWorks application,
            ModelDoc2 model,
            double[] holeCenters,
            double holeDiameter,
            double pinDiameter,
            string[] positionNames)
        {
            // With no centers, no sketch and no cut are created, and the part is left unchanged.
            if (holeCenters == null || holeCenters.Length == 0)
            {
                return;
            }

            // Checked before the sketch is opened, so a mismatch throws without leaving a
            // half-built sketch in the model.
            ValidatePositionNames(holeCenters, positionNames);
            Feature sketch = SketchHoles(
                application,
                model,
                holeCenters,
                holeDiameter,
                pinDiameter,
                positionNames);
            // The cut takes its profile from the current selection, so the closed sketch feature
            // must be the only thing selected.
            SelectHoleSketch(model, sketch);

            // Both end conditions are through-all and the start condition is the sketch plane. One
            // call cuts every circle of the sketch together.
            Feature cut = model.FeatureManager.FeatureCut4(
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondThroughAll,
                (int)swEndConditions_e.swEndCondThroughAll,
                0,
                0,
                false,
                false,
                false,
                false,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                (int)swStartConditions_e.swStartSketchPlane,
                0,
                false,
                false);

            // When this throws, the hole sketch created above remains in the model.
            if (cut == null)
            {
                throw new InvalidOperationException("[SPLITPINHOLE-001] Failed to cut the split pin holes.");
            }

            SketchDefinitionTools.SetFeatureName(model, cut, "SplitPinHoleCut");
        }

        /// <summary>
        /// Exactly one name is required per center. A null array or a length mismatch, such as
        /// three centers with two names, raises ArgumentException.
        /// </summary>
        private static void ValidatePositionNames(double[] holeCenters, string[] positionNames)
        {
            if (positionNames == null || positionNames.Length != holeCenters.Length)
            {
                throw new ArgumentException(
                    "[SPLITPINHOLE-008] Every split pin hole needs a position dimension name.",
                    "positionNames");
            }
        }

        private static Feature SketchHoles(
            SldWorks application,
            ModelDoc2 model,
            double[] holeCenters,
            double holeDiameter,
            double pinDiameter,
            string[] positionNames)
        {
            OpenFrontSketch(model);
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "SplitPinHoleProfile");
            SketchManager sketchManager = model.SketchManager;
            // Stays null until the first hole is drawn. Later holes are made equal to this circle,
            // and the null test inside SketchHole decides which hole gets the diameter dimension.
            SketchSegment firstCircle = null;
            for (int index = 0; index < holeCenters.Length; index++)
            {
                SketchSegment circle = SketchHole(
                    application,
                    model,
                    holeCenters[index],
                    holeDiameter,
                    pinDiameter,
                    positionNames[index],
                    firstCircle);
                // Only the first circle is stored, so every later hole is tied to that one and not
                // to the hole drawn just before it.
                if (firstCircle == null)
                {
                    firstCircle = circle;
                }
            }

            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // InsertSketch(true) on the open sketch closes it, which makes the sketch the last
            // feature added so it can be read back below.
            sketchManager.InsertSketch(true);
            Feature sketch = model.Extension.GetLastFeatureAdded() as Feature;
            if (sketch == null)
            {
                throw new InvalidOperationException("[SPLITPINHOLE-002] Failed to resolve the split pin hole sketch.");
            }

            return sketch;
        }

        private static SketchSegment SketchHole(
            SldWorks application,
            ModelDoc2 model,
            double centerX,
            double holeDiameter,
            double pinDiameter,
            string positionName,
            SketchSegment firstCircle)
        {
            SketchManager sketchManager = model.SketchManager;
            SketchSegment circle = SketchPrimitiveBuilder.CreateCircle(sketchManager, centerX, 0, holeDiameter / 2);
            SketchSegment locationLine = CreateLocationLine(sketchManager, centerX);
            AddHoleRelations(model, circle, locationLine, firstCircle);
            // For centers 0.01 and 0.025, the first call adds a position dimension plus the d1
            // diameter. The second adds only its own position dimension, and its size follows the
            // first circle through the equal relation.
            SketchPrimitiveBuilder.AddDimensions(application, () => AddHoleDimensions(
                model,
                circle,
                locationLine,
                centerX,
                pinDiameter,
                positionName,
                firstCircle == null));
            return circle;
        }

        private static void OpenFrontSketch(ModelDoc2 model)
        {
            Feature reference = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            model.ClearSelection2(true);
            if (reference == null || !reference.Select2(false, 0))
            {
                throw new InvalidOperationException("[SPLITPINHOLE-003] Front reference plane was not found.");
            }

            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[SPLITPINHOLE-004] Failed to open the split pin hole sketch.");
            }
        }

        /// <summary>
        /// The line runs from the origin to the hole center, so its length equals centerX. Marking
        /// it as construction geometry keeps it out of the cut profile, so only the circles are
        /// cut.
        /// </summary>
        private static SketchSegment CreateLocationLine(SketchManager sketchManager, double centerX)
        {
            SketchSegment line = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () => line = sketchManager.CreateLine(0, 0, 0, centerX, 0, 0));
            if (line == null)
            {
                throw new InvalidOperationException("[SPLITPINHOLE-005] Failed to create the split pin hole reference line.");
            }

            line.ConstructionGeometry = true;
            return line;
        }

        private static void AddHoleRelations(
            ModelDoc2 model,
            SketchSegment circle,
            SketchSegment locationLine,
            SketchSegment firstCircle)
        {
            // A horizontal line whose start is on the origin and whose end is on the circle center
            // pins that center to Y = 0. This leaves the X position to the line's length
            // dimension.
            SketchConstraintBuilder.AddSegmentRelation(model, locationLine, "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(locationLine, true));
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(locationLine, false),
                GetCircleCenter(circle));

            if (firstCircle != null)
            {
                // sgSAMELENGTH between two circles makes their sizes equal, so the single d1
                // dimension sizes every hole.
                SketchConstraintBuilder.AddSegmentPairRelation(model, circle, firstCircle, "sgSAMELENGTH");
            }
        }

        private static SketchPoint GetCircleCenter(SketchSegment circle)
        {
            // The circle is read as a SketchArc to reach its center point for the coincident
            // relation. A segment that is not an arc throws.
            SketchArc arc = circle as SketchArc;
            SketchPoint center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;
            if (center == null)
            {
                throw new InvalidOperationException("[SPLITPINHOLE-006] Failed to resolve the split pin hole center.");
            }

            return center;
        }

        private static void AddHoleDimensions(
            ModelDoc2 model,
            SketchSegment circle,
            SketchSegment locationLine,
            double centerX,
            double pinDiameter,
            string positionName,
            bool hasDiameterDimension)
        {
            // Measures between the two ends of the location line. The label sits at X = centerX /
            // 2 and Y = -pinDiameter, so a hole at 0.02 with a 0.004 pin gets its label at (0.01,
            // -0.004).
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(locationLine, true),
                SketchConstraintBuilder.GetSegmentPoint(locationLine, false),
                true,
                centerX / 2,
                -pinDiameter,
                positionName);
            // The flag is true only for the first hole, so the sketch gets a single d1 diameter
            // dimension.
            if (!hasDiameterDimension)
            {
                return;
            }
            SketchConstraintBuilder.AddDiameterDimension(model, circle, centerX, pinDiameter, "d1");
        }

        private static void SelectHoleSketch(ModelDoc2 model, Feature sketch)
        {
            // Clearing the selection and turning contour selection off makes Select2 pick the
            // whole sketch feature rather than single regions, so all circles go into the cut.
            model.ClearSelection2(true);
            dynamic selectionManager = model.SelectionManager;
            selectionManager.EnableContourSelection = false;
            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException("[SPLITPINHOLE-007] Failed to select the split pin hole sketch.");
            }
        }
    }
}
