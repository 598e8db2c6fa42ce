/*
 * Builds a round tube profile. It reads outer diameter and wall thickness, checks that they leave
 * a hollow section, then passes a drawing delegate to HollowProfileGenerationWorkflow. The
 * delegate draws two circles at the sketch origin and a construction wall line on the y axis
 * spanning the wall. It ties them together with relations, then dimensions the outer diameter as D
 * and the wall line as T. Parameter errors use ROUNDPROF codes.
 */
using System;
using ralroto.Models.StandardProducts;
using sl = SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class RoundHollowProfileModelGenerator
    {
        public ProfileModelGenerationData Generate(
            sl.SldWorks application,
            StandardProductParameters parameters,
            StandardProductModelGenerationOptions options)
        {
            HollowProfileGenerationWorkflow.ValidateInput(application, options);

            // Parsing happens before the delegate is built, so a bad parameter throws before any
            // document is created.
            RoundHollowProfileDimensions dimensions = GetDimensions(parameters);
            return HollowProfileGenerationWorkflow.Generate(
                application,
                options,
                model => CreateProfile(application, model, dimensions));
        }

        private static void CreateProfile(
            sl.SldWorks application,
            sl.ModelDoc2 model,
            RoundHollowProfileDimensions dimensions)
        {
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "RoundTubeProfile");
            sl.SketchManager sketchManager = model.SketchManager;

            // A 60 outer diameter with a 4 wall gives radii of 30 and 26.
            double outerRadius = dimensions.OuterDiameter / 2;
            double innerRadius = dimensions.InnerDiameter / 2;

            // The circles are created directly; only the construction wall line goes through
            // BuildGeometry.
            sl.SketchSegment outerCircle = SketchPrimitiveBuilder.CreateCircle(sketchManager, 0d, 0d, outerRadius);
            sl.SketchSegment innerCircle = SketchPrimitiveBuilder.CreateCircle(sketchManager, 0d, 0d, innerRadius);

            sl.SketchSegment wall = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                // The line runs from (0, inner radius) to (0, outer radius), so with the radii
                // above it spans y 26 to 30 and its length equals the wall thickness.
                wall = SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    0d,
                    innerRadius,
                    0d,
                    outerRadius);
            });

            AddRelations(model, outerCircle, innerCircle, wall);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                AddDimensions(model, outerCircle, wall, dimensions));
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        }

        private static void AddRelations(
            sl.ModelDoc2 model,
            sl.SketchSegment outerCircle,
            sl.SketchSegment innerCircle,
            sl.SketchSegment wall)
        {
            // The outer center is fixed to the origin and the inner center made coincident with
            // it, so both circles share one fixed center.
            sl.SketchPoint center = SketchDefinitionTools.GetArcCenter(outerCircle);
            SketchConstraintBuilder.AddOriginRelation(model, center);
            SketchConstraintBuilder.AddCoincidentRelation(model, SketchDefinitionTools.GetArcCenter(innerCircle), center);

            // The wall end taken with true is held on the inner circle and the other end on the
            // outer circle, so the wall line spans exactly the gap between the circles.
            sl.SketchPoint innerWallEnd = SketchConstraintBuilder.GetSegmentPoint(wall, true);
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                wall,
                "sgVERTICAL2D");
            // A vertical relation between that end and the sketch origin keeps the wall line on
            // the vertical axis through the center.
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                innerWallEnd,
                SketchOriginSelector.GetOriginPoint(model),
                "sgVERTICAL2D");
            SketchConstraintBuilder.AddPointOnSegmentRelation(model, innerWallEnd, innerCircle);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(wall, false),
                outerCircle);
        }

        private static void AddDimensions(
            sl.ModelDoc2 model,
            sl.SketchSegment outerCircle,
            sl.SketchSegment wall,
            RoundHollowProfileDimensions dimensions)
        {
            // The D label sits at 0.7 of the radius to the right and below, pushed out by the
            // offset: with a radius of 30 it lands at (21 + offset, -21 - offset).
            double outerRadius = dimensions.OuterDiameter / 2;
            double labelOffset = SketchDefinitionTools.GetLabelOffset(
                dimensions.OuterDiameter,
                dimensions.OuterDiameter);
            const double first = 0.7;
            const double second = -0.7;

            SketchConstraintBuilder.AddDiameterDimension(
                model,
                outerCircle,
                outerRadius * first + labelOffset,
                outerRadius * second - labelOffset,
                "D");
            // The T label goes at x = offset, just above the outer circle at y = outer radius +
            // offset.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                wall,
                false,
                labelOffset,
                outerRadius + labelOffset,
                "T");
        }

        private static RoundHollowProfileDimensions GetDimensions(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[ROUNDPROF-001] Profile parameters are not provided.");
            }

            // A blank unit means mm for both lengths; error numbers 002 and 003 identify which key
            // is missing.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var dimensions = new RoundHollowProfileDimensions
            {
                OuterDiameter = GetRequiredLength(parameters, "outer_diameter", unit, 2),
                WallThickness = GetRequiredLength(parameters, "wall_thickness", unit, 3),
            };

            ValidateDimensions(dimensions);
            return dimensions;
        }

        private static double GetRequiredLength(
            StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            return ProductLengthUnits.GetRequiredLength(
                parameters,
                key,
                unit,
                string.Format("[ROUNDPROF-{0:000}] {1} is required.", errorNumber, key.Replace('_', ' ')));
        }

        private static void ValidateDimensions(RoundHollowProfileDimensions dimensions)
        {
            // Zero or negative values fail here, before the inner diameter is checked.
            if (dimensions.OuterDiameter <= 0 || dimensions.WallThickness <= 0)
            {
                throw new ArgumentException("[ROUNDPROF-004] Profile dimensions must be greater than zero.");
            }

            // For example, a 20 outer diameter with a 10 wall gives an inner diameter of 0 and
            // fails with error 005.
            if (dimensions.InnerDiameter <= 0)
            {
                throw new ArgumentException("[ROUNDPROF-005] Wall thickness must leave a hollow profile section.");
            }
        }

    }
}
