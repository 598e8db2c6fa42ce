/*
 * Builds the eye section sketch on the front plane. It draws a circle for the ring cross-section,
 * a vertical centerline as the revolve axis, two points on the circle and a horizontal
 * construction line across the outer diameter. Each item is first placed at its target position,
 * then relations tie it to the origin and to the other items, and the dimensions F, d3, E and m
 * are added, with d3 left driven. After any incomplete definition is traced, the sketch is closed
 * and returned with its feature so CreateEye can revolve it. Every x coordinate is shifted by
 * -EyeCenterHeight.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed partial class LiftingEyeBoltModelGenerator
    {
        /// <summary>
        /// Names of the dimensions AddEyeDimensions adds, in the order it adds them.
        /// </summary>
        internal static readonly string[] EyeDimensionNames = new[]
        {
            "F",
            "d3",
            "E",
            "m",
        };

        private static EyeSectionSketch SketchEyeSection(
            SldWorks application,
            ModelDoc2 model,
            LiftingEyeBoltGeometry geometry)
        {
            // Opening the sketch comes first, because every later call draws into the active
            // sketch.
            OpenEyeSketch(model);

            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "EyeProfile");
            SketchManager sketchManager = model.SketchManager;
            double centerX = -geometry.EyeCenterHeight;
            var sketch = new EyeSectionSketch();
            // Circle centered at x = centerX + EyeMeanRadius, y = 0. For example, EyeCenterHeight
            // 30 and mean radius 20 put the center at x = -10, with radius EyeSectionRadius.
            sketch.Section = SketchPrimitiveBuilder.CreateCircle(
                sketchManager,
                centerX + geometry.EyeMeanRadius,
                0d,
                geometry.EyeSectionRadius);
            sketch.Axis = CreateEyeAxis(sketchManager, geometry);
            CreateEyeReferenceGeometry(sketchManager, sketch, geometry);
            // Relations are added before the dimensions, so each dimension acts on geometry that
            // is already tied down.
            AddEyeRelations(model, sketch);
            AddEyeReferenceRelations(model, sketch);
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => AddEyeDimensions(model, sketch, geometry, sketchName));
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Toggles the active sketch closed. GetLastSketchFeature relies on this being the
            // newest feature.
            sketchManager.InsertSketch(true);
            sketch.SketchFeature = GetLastSketchFeature(model);

            return sketch;
        }

        private static void AddEyeRelations(ModelDoc2 model, EyeSectionSketch sketch)
        {
            SketchPoint originPoint = SketchOriginSelector.GetOriginPoint(model);

            // The centerline is made vertical, and the circle center and the axis start are each
            // held level with the origin, so both lie on the x axis.
            SketchConstraintBuilder.AddSegmentRelation(model, sketch.Axis, "sgVERTICAL2D");
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                GetCircleCenter(sketch.Section),
                originPoint,
                "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(sketch.Axis, true),
                originPoint,
                "sgHORIZONTAL2D");
        }

        private static void CreateEyeReferenceGeometry(
            SketchManager sketchManager,
            EyeSectionSketch sketch,
            LiftingEyeBoltGeometry geometry)
        {
            double centerX = -geometry.EyeCenterHeight;
            double outerRadius = geometry.EyeOuterRadius;

            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () =>
                {
                    // The bore point starts at centerX + EyeInnerDiameter / 2 on y = 0. The top
                    // point starts at the top of the circle.
                    sketch.BorePoint = sketchManager.CreatePoint(
                        centerX + (geometry.EyeInnerDiameter / 2d),
                        0d,
                        0d);
                    sketch.TopPoint = sketchManager.CreatePoint(
                        centerX + geometry.EyeMeanRadius,
                        geometry.EyeSectionRadius,
                        0d);
                });

            // Either point being null means the sketch manager did not create it, and the
            // relations below would fail.
            if (sketch.BorePoint == null || sketch.TopPoint == null)
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-012] Failed to create the eye bore or top point.");
            }

            // Construction line on y = 0 from centerX - outerRadius to centerX + outerRadius. For
            // example, centerX -30 and outerRadius 25 give x from -55 to -5.
            sketch.OuterDiameterLine = SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager,
                centerX - outerRadius,
                0d,
                centerX + outerRadius,
                0d);
        }

        private static void AddEyeReferenceRelations(ModelDoc2 model, EyeSectionSketch sketch)
        {
            // Being on the circle and level with its center puts the bore point at the circle's
            // left or right extreme. The vertical alignment puts the top point at its top or
            // bottom.
            AddPointOnSection(model, sketch, sketch.BorePoint, "sgHORIZONTAL2D");
            AddPointOnSection(model, sketch, sketch.TopPoint, "sgVERTICAL2D");

            SketchConstraintBuilder.AddSegmentRelation(
                model,
                sketch.OuterDiameterLine,
                "sgHORIZONTAL2D");
            // With its end on the circle and its midpoint at the axis start, the line spans
            // symmetrically about the axis, so its length follows from the circle's position.
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(sketch.OuterDiameterLine, false),
                sketch.Section);
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(sketch.Axis, true),
                sketch.OuterDiameterLine);
            // The axis end is held level with the top point, so the axis length follows the
            // section radius.
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(sketch.Axis, false),
                sketch.TopPoint,
                "sgHORIZONTAL2D");
        }

        private static void AddPointOnSection(
            ModelDoc2 model,
            EyeSectionSketch sketch,
            SketchPoint point,
            string alignmentToCenter)
        {
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, point, sketch.Section);
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                point,
                GetCircleCenter(sketch.Section),
                alignmentToCenter);
        }

        private static void AddEyeDimensions(
            ModelDoc2 model,
            EyeSectionSketch sketch,
            LiftingEyeBoltGeometry geometry,
            string sketchName)
        {
            double centerX = -geometry.EyeCenterHeight;
            double outerRadius = geometry.EyeOuterRadius;

            // F is the diameter of the section circle. Its text is placed below and to the left of
            // the circle, scaled by the section radius.
            SketchConstraintBuilder.AddDiameterDimension(
                model,
                sketch.Section,
                -geometry.EyeSectionRadius,
                -geometry.EyeSectionRadius * 1.8,
                "F");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                sketch.OuterDiameterLine,
                true,
                centerX,
                -outerRadius * 0.5,
                "d3");
            // The outer line's length is already fixed by its relations and the other dimensions,
            // so d3 is kept as a driven reference, not as a driving value.
            SketchDefinitionTools.SetDimensionDriven(model, sketchName, "d3");
            // E is measured from the bore point across the axis as a diameter, that is, twice the
            // distance from the point to the centerline.
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                sketch.BorePoint,
                sketch.Axis,
                new[]
                {
                    centerX + (geometry.EyeInnerDiameter / 4d),
                    outerRadius * 0.6,
                    0d,
                },
                "E");
            // m is the horizontal distance from the origin to the start of the outer diameter
            // line.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchOriginSelector.GetOriginPoint(model),
                SketchConstraintBuilder.GetSegmentPoint(sketch.OuterDiameterLine, true),
                true,
                (centerX - outerRadius) / 2d,
                outerRadius * 0.9,
                "m");
        }

        private static SketchPoint GetCircleCenter(SketchSegment circle)
        {
            // A segment that is not a SketchArc, or has no center point, throws error 011 rather
            // than yielding null.
            SketchArc arc = circle as SketchArc;
            SketchPoint point = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;
            if (point == null)
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-011] Failed to resolve an eye circle center.");
            }

            return point;
        }
    }
}
