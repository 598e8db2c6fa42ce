/*
 * Builds a rectangular tube profile with rounded corners. It reads five section lengths from the
 * product parameters, derives and validates the inner size, then hands a drawing delegate to
 * HollowProfileGenerationWorkflow, which prepares the document and sketch before the delegate runs
 * and extrudes afterwards. The delegate works in a fixed order: plan the contours, name the
 * sketch, create geometry, add relations, add dimensions, then clear the selection and trace any
 * incomplete definition. Geometry is centered on the sketch origin, with construction axes along
 * both center lines and one construction wall line across the wall for each side the plan lists.
 */
using System;
using ralroto.Models.StandardProducts;
using sl = SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class RectangularHollowProfileModelGenerator
    {
        public ProfileModelGenerationData Generate(
            sl.SldWorks application,
            StandardProductParameters parameters,
            StandardProductModelGenerationOptions options)
        {
            // Workflow inputs are checked first, so a bad build target fails before any parameter
            // is parsed.
            HollowProfileGenerationWorkflow.ValidateInput(application, options);

            // Dimensions are parsed and validated before the delegate exists; the lambda captures
            // them, so a bad parameter throws before any document is created.
            RectangularHollowProfileDimensions dimensions = GetDimensions(parameters);
            return HollowProfileGenerationWorkflow.Generate(
                application,
                options,
                model => CreateProfile(application, model, dimensions));
        }

        private static void CreateProfile(
            sl.SldWorks application,
            sl.ModelDoc2 model,
            RectangularHollowProfileDimensions dimensions)
        {
            // One plan drives both geometry and constraints, so relations and dimensions refer to
            // the same contours and wall sides that were drawn.
            RectangularHollowProfileSketchPlan plan = RectangularHollowProfileSketchPlan.Create(dimensions);
            // The returned name, not the literal, is what dimensioning and definition tracing
            // receive.
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "RectangularTubeProfile");
            RectangularHollowProfileSketch sketch = CreateGeometry(model.SketchManager, plan, dimensions);
            // Relations are added before dimensions, and both work on the segments recorded in the
            // sketch object.
            RectangularHollowProfileSketchConstraints.AddRelations(model, sketch, plan);

            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => RectangularHollowProfileSketchConstraints.AddDimensions(model, sketch, plan, sketchName));

            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        }

        private static RectangularHollowProfileSketch CreateGeometry(
            sl.SketchManager sketchManager,
            RectangularHollowProfileSketchPlan plan,
            RectangularHollowProfileDimensions dimensions)
        {
            // Half-sizes make the axes run edge to edge through the origin: a width of 50 gives x
            // from -25 to 25.
            double halfWidth = dimensions.Width / 2;
            double halfHeight = dimensions.Height / 2;
            var sketch = new RectangularHollowProfileSketch(dimensions.Width, dimensions.Height);

            // All segments are created inside the BuildGeometry delegate, which fills the sketch
            // object as a side effect before it is returned.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                sketch.Outer = CreateContour(sketchManager, plan.Outer);
                sketch.Inner = CreateContour(sketchManager, plan.Inner);
                sketch.WidthAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    -halfWidth,
                    0d,
                    halfWidth,
                    0d);
                sketch.HeightAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    0d,
                    -halfHeight,
                    0d,
                    halfHeight);

                // Only sides listed in plan.Walls get a wall line.
                foreach (RoundedRectangleSide side in plan.Walls)
                {
                    sketch.SetWall(side, CreateWall(sketchManager, side, dimensions));
                }
            });

            return sketch;
        }

        private static RoundedRectangleSketch CreateContour(
            sl.SketchManager sketchManager,
            RoundedRectangleContour contour)
        {
            // Segments keep the plan's order, so each created segment sits at the same index as
            // the planned segment it was drawn from.
            sl.SketchSegment[] segments = new sl.SketchSegment[contour.Segments.Count];
            for (int index = 0; index < segments.Length; index++)
            {
                segments[index] = CreateSegment(sketchManager, contour.Segments[index]);
            }

            return new RoundedRectangleSketch(contour, segments);
        }

        private static sl.SketchSegment CreateSegment(
            sl.SketchManager sketchManager,
            RoundedRectangleSegment segment)
        {
            // Lines and arcs follow their kind; any other kind is drawn as a full circle from its
            // center and radius. The final CreateArc argument 1 draws the arc counterclockwise.
            switch (segment.Kind)
            {
                case RoundedRectangleSegmentKind.Line:
                    return GetCreatedSegment(sketchManager.CreateLine(
                        segment.StartX,
                        segment.StartY,
                        0d,
                        segment.EndX,
                        segment.EndY,
                        0d));
                case RoundedRectangleSegmentKind.Arc:
                    return GetCreatedSegment(sketchManager.CreateArc(
                        segment.CenterX,
                        segment.CenterY,
                        0d,
                        segment.StartX,
                        segment.StartY,
                        0d,
                        segment.EndX,
                        segment.EndY,
                        0d,
                        1));
                default:
                    return GetCreatedSegment(sketchManager.CreateCircleByRadius(
                        segment.CenterX,
                        segment.CenterY,
                        0d,
                        segment.Radius));
            }
        }

        private static sl.SketchSegment CreateWall(
            sl.SketchManager sketchManager,
            RoundedRectangleSide side,
            RectangularHollowProfileDimensions dimensions)
        {
            // Right and Top walls lie on the positive side of the origin; every other side lies on
            // the negative side.
            double outwardSign = side == RoundedRectangleSide.Right || side == RoundedRectangleSide.Top
                ? 1d
                : -1d;

            // This branch draws the wall along the x axis from the outer to the inner half-width:
            // with width 50, inner width 44 and a positive sign, it runs from x=25 to x=22 on y=0.
            if (RectangularHollowProfileSketchConstraints.IsHorizontalSide(side))
            {
                double outerX = outwardSign * dimensions.Width / 2d;
                double innerX = outwardSign * dimensions.InnerWidth / 2d;
                return SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    outerX,
                    0d,
                    innerX,
                    0d);
            }

            // Otherwise the wall runs along the y axis: height 30 and inner height 24 on the
            // positive side give y from 15 to 12.
            double outerY = outwardSign * dimensions.Height / 2d;
            double innerY = outwardSign * dimensions.InnerHeight / 2d;
            return SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager,
                0d,
                outerY,
                0d,
                innerY);
        }

        /// <summary>
        /// SketchManager returns null when it could not create an entity; every segment passes
        /// through here so such a failure stops with error 011.
        /// </summary>
        private static sl.SketchSegment GetCreatedSegment(sl.SketchSegment segment)
        {
            if (segment == null)
            {
                throw new InvalidOperationException("[PROFILEGEN-011] Failed to create profile sketch geometry.");
            }

            return segment;
        }

        private static RectangularHollowProfileDimensions GetDimensions(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[PROFILEGEN-013] Profile parameters are not provided.");
            }

            // A blank unit means mm, and the same unit applies to all five lengths.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            // Each key carries its own error number, 14 to 18, so a missing value names exactly
            // which field is absent.
            var dimensions = new RectangularHollowProfileDimensions
            {
                Height = GetRequiredLength(parameters, "section_height", unit, 14),
                Width = GetRequiredLength(parameters, "section_width", unit, 15),
                WallThickness = GetRequiredLength(parameters, "wall_thickness", unit, 16),
                OuterRadius = GetRequiredLength(parameters, "outer_corner_radius", unit, 17),
                InnerRadius = GetRequiredLength(parameters, "inner_corner_radius", unit, 18),
            };
            // Must come before validation, which reads InnerHeight and InnerWidth.
            dimensions.SetInnerDimensions();

            ValidateDimensions(dimensions);
            return dimensions;
        }

        private static double GetRequiredLength(
            StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            // For example, section_height with number 14 yields "[PROFILEGEN-014] section height
            // is required."
            return ProductLengthUnits.GetRequiredLength(
                parameters,
                key,
                unit,
                string.Format("[PROFILEGEN-{0:000}] {1} is required.", errorNumber, key.Replace('_', ' ')));
        }

        private static void ValidateDimensions(RectangularHollowProfileDimensions dimensions)
        {
            // Radii are not checked for sign here; they are checked only through IsRadiusFitting
            // below.
            if (dimensions.Height <= 0 || dimensions.Width <= 0 || dimensions.WallThickness <= 0)
            {
                throw new ArgumentException("[PROFILEGEN-019] Profile dimensions must be greater than zero.");
            }

            // For example, a width of 20 with a wall of 10 leaves an inner width of 0 and fails
            // with error 020.
            if (dimensions.InnerHeight <= 0 || dimensions.InnerWidth <= 0)
            {
                throw new ArgumentException("[PROFILEGEN-020] Wall thickness must leave a hollow profile section.");
            }

            // The outer radius is checked against the outer section and the inner radius against
            // the derived inner section.
            if (!RoundedRectangleContour.IsRadiusFitting(
                    dimensions.OuterRadius,
                    dimensions.Width,
                    dimensions.Height)
                || !RoundedRectangleContour.IsRadiusFitting(
                    dimensions.InnerRadius,
                    dimensions.InnerWidth,
                    dimensions.InnerHeight))
            {
                throw new ArgumentException("[PROFILEGEN-021] Profile corner radii do not fit the section dimensions.");
            }
        }

    }
}
