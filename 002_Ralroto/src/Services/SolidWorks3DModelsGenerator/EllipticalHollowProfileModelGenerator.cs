/*
 * Builds a SolidWorks sketch of an elliptical hollow tube section from section_height,
 * section_width and wall_thickness. Generate validates input and builds the geometry first, then
 * passes CreateProfile to the shared hollow-profile workflow as a callback that receives the
 * model. CreateProfile draws two concentric ellipses and reads their axis points. It joins them
 * with four construction lines, ties everything with relations, and adds the H, B and T dimensions
 * to those lines. The ellipses get no dimensions of their own here; their sizes are driven through
 * the lengths of the construction lines.
 */
using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class EllipticalHollowProfileModelGenerator
    {
        public ProfileModelGenerationData Generate(
            SldWorks application,
            StandardProductParameters parameters,
            StandardProductModelGenerationOptions options)
        {
            HollowProfileGenerationWorkflow.ValidateInput(application, options);
            // Parameters are read and checked before the workflow is called, so missing or invalid
            // sizes fail with ELLIPPROF or ELLIPGEOM errors before the callback can run.
            EllipticalHollowProfileGeometry geometry = GetGeometry(parameters);
            return HollowProfileGenerationWorkflow.Generate(application, options,
                model => CreateProfile(application, model, geometry));
        }

        private static void CreateProfile(
            SldWorks application,
            ModelDoc2 model,
            EllipticalHollowProfileGeometry geometry)
        {
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "EllipticalTubeProfile");
            SketchManager sketchManager = model.SketchManager;
            EllipseAxisPoints outer = GetAxisPoints(SketchPrimitiveBuilder.CreateEllipse(
                sketchManager, 0, 0, geometry.OuterMajorRadius, geometry.OuterMinorRadius));
            EllipseAxisPoints inner = GetAxisPoints(SketchPrimitiveBuilder.CreateEllipse(
                sketchManager, 0, 0, geometry.InnerMajorRadius, geometry.InnerMinorRadius));
            // The wall lines join outer and inner axis points directly, so each pair must lie on
            // the same side of the center before any line is drawn.
            ValidateAxisSides(outer, inner);
            EllipticalProfileAxes axes = CreateAxes(sketchManager, outer, inner);
            AddRelations(model, outer, inner, axes);
            SketchPrimitiveBuilder.AddDimensions(application, () => AddDimensions(model, axes, geometry));
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
        }

        private static EllipseAxisPoints GetAxisPoints(SketchSegment segment)
        {
            // A segment that is not an ellipse, or any missing axis point, ends in ELLIPPROF-005
            // rather than a null reference later.
            SketchEllipse ellipse = segment as SketchEllipse;
            EllipseAxisPoints points = ellipse == null ? null : new EllipseAxisPoints(
                ellipse.GetCenterPoint2() as SketchPoint,
                ellipse.GetMajorPoint2() as SketchPoint,
                ellipse.GetMinorPoint2() as SketchPoint);
            if (points == null || points.Center == null || points.Major == null || points.Minor == null)
            {
                throw new System.InvalidOperationException(
                    "[ELLIPPROF-005] Failed to read the axis points of the profile ellipse.");
            }

            return points;
        }

        private static void ValidateAxisSides(EllipseAxisPoints outer, EllipseAxisPoints inner)
        {
            // Both ellipses are created at the origin, so a positive dot product means the two
            // points face the same way; zero or negative means perpendicular or opposite, where a
            // wall line would cut across the interior.
            if (GetDotProduct(outer.Major, inner.Major) <= 0 ||
                GetDotProduct(outer.Minor, inner.Minor) <= 0)
            {
                throw new System.InvalidOperationException(
                    "[ELLIPPROF-006] Profile ellipse axis points lie on opposite sides.");
            }
        }

        private static double GetDotProduct(SketchPoint first, SketchPoint second)
        {
            return first.X * second.X + first.Y * second.Y;
        }

        private static EllipticalProfileAxes CreateAxes(
            SketchManager sketchManager,
            EllipseAxisPoints outer,
            EllipseAxisPoints inner)
        {
            EllipticalProfileAxes axes = new EllipticalProfileAxes();
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                // Axis lines run from an outer axis point to its mirror through the origin, so
                // their lengths are H and B; wall lines run from an outer to the matching inner
                // axis point, so their lengths are the wall thickness at each axis.
                axes.HeightAxis = CreateLine(sketchManager, outer.Major, -outer.Major.X, -outer.Major.Y);
                axes.WidthAxis = CreateLine(sketchManager, outer.Minor, -outer.Minor.X, -outer.Minor.Y);
                axes.MajorWall = CreateLine(sketchManager, outer.Major, inner.Major.X, inner.Major.Y);
                axes.MinorWall = CreateLine(sketchManager, outer.Minor, inner.Minor.X, inner.Minor.Y);
            });
            return axes;
        }

        private static SketchSegment CreateLine(
            SketchManager sketchManager,
            SketchPoint start,
            double endX,
            double endY)
        {
            return SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager, start.X, start.Y, endX, endY);
        }

        private static void AddRelations(
            ModelDoc2 model,
            EllipseAxisPoints outer,
            EllipseAxisPoints inner,
            EllipticalProfileAxes axes)
        {
            SketchConstraintBuilder.AddOriginRelation(model, outer.Center);
            SketchConstraintBuilder.AddCoincidentRelation(model, inner.Center, outer.Center);
            // The height axis starts on the outer major point, has its midpoint on the origin and
            // is vertical, which stands the major axis upright; the width axis gets the same start
            // and midpoint rules with no orientation relation.
            AddAxisRelations(model, axes.HeightAxis, outer.Major);
            SketchConstraintBuilder.AddSegmentRelation(
                model, axes.HeightAxis, "sgVERTICAL2D");
            AddAxisRelations(model, axes.WidthAxis, outer.Minor);
            AddWallRelations(model, axes.MajorWall, outer.Major, inner.Major);
            SketchConstraintBuilder.AddSegmentRelation(
                model, axes.MajorWall, "sgVERTICAL2D");
            // MinorWall has no dimension; tying its length to MajorWall forces the same thickness
            // at both axes, e.g. outer 20×10 with T 2 gives inner 18×8.
            AddWallRelations(model, axes.MinorWall, outer.Minor, inner.Minor);
            SketchConstraintBuilder.AddSegmentPairRelation(
                model, axes.MinorWall, axes.MajorWall, "sgSAMELENGTH");
        }

        private static void AddAxisRelations(
            ModelDoc2 model, SketchSegment axis, SketchPoint start)
        {
            SketchConstraintBuilder.AddCoincidentRelation(
                model, SketchConstraintBuilder.GetSegmentPoint(axis, true), start);
            SketchDefinitionTools.AddOriginMidpointRelation(model, axis);
        }

        private static void AddWallRelations(
            ModelDoc2 model, SketchSegment wall, SketchPoint outerPoint, SketchPoint innerPoint)
        {
            SketchConstraintBuilder.AddCoincidentRelation(
                model, SketchConstraintBuilder.GetSegmentPoint(wall, true), outerPoint);
            SketchConstraintBuilder.AddCoincidentRelation(
                model, SketchConstraintBuilder.GetSegmentPoint(wall, false), innerPoint);
        }

        private static void AddDimensions(
            ModelDoc2 model,
            EllipticalProfileAxes axes,
            EllipticalHollowProfileGeometry geometry)
        {
            // Label positions are pushed past the outer semi-axes by a common offset, so they lie
            // outside the outer ellipse.
            double offset = SketchDefinitionTools.GetLabelOffset(
                geometry.Width, geometry.Height);
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                axes.HeightAxis,
                false,
                -geometry.OuterMinorRadius - offset,
                0,
                "H");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                axes.WidthAxis,
                true,
                0,
                -geometry.OuterMajorRadius - offset,
                "B");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                axes.MajorWall,
                false,
                offset,
                geometry.OuterMajorRadius + offset,
                "T");
        }

        private static EllipticalHollowProfileGeometry GetGeometry(
            StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new System.ArgumentNullException(
                    "parameters",
                    "[ELLIPPROF-001] Profile parameters are not provided.");
            }

            // A blank or missing unit falls back to millimetres.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit)
                ? "mm"
                : parameters.Unit;
            return EllipticalHollowProfileGeometry.Create(
                GetRequiredLength(parameters, "section_height", unit, 2),
                GetRequiredLength(parameters, "section_width", unit, 3),
                GetRequiredLength(parameters, "wall_thickness", unit, 4));
        }

        private static double GetRequiredLength(
            StandardProductParameters parameters,
            string key,
            string unit,
            int errorNumber)
        {
            // errorNumber fills the code and underscores become spaces, e.g. 2 and section_height
            // give "[ELLIPPROF-002] section height is required."
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit,
                string.Format(
                    "[ELLIPPROF-{0:000}] {1} is required.",
                    errorNumber,
                    key.Replace('_', ' ')));
        }
    }
}
