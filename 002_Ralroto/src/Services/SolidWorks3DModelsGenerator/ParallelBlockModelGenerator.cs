/*
 * Builds a rectangular block part in SolidWorks from standard product parameters. Generate derives
 * the geometry, creates an empty part, sketches the profile, extrudes it and zooms the view to
 * fit, in that order. The profile sketch is a Length by Height rectangle on the reference plane at
 * index 0, with a horizontal and a vertical construction axis through the origin. SketchProfile
 * adds the rectangle and axes, then relations, then dimensions, and finally checks how fully the
 * sketch is defined. ExtrudeProfile then gives the profile a depth of Width and names the
 * extrusion "B".
 */
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    // Sources:
    // DZhK.323112.001 GOST-23462-79_Parallel_key.pdf
    // Основания.pdf
    // ostgost.ru/gost_23462-79/
    internal sealed class ParallelBlockModelGenerator
    {
        /// <summary>
        /// Index of the reference plane passed to OpenSketch for the profile sketch.
        /// </summary>
        private const int FrontPlaneIndex = 0;

        /// <summary>
        /// These are the two names that AddProfileDimensions gives to the profile's dimensions, so
        /// both places must change together.
        /// </summary>
        internal static readonly string[] ProfileDimensionNames =
            { "L", "H" };

        /// <summary>
        /// The profile must be fully sketched before ExtrudeProfile runs, because the extrusion is
        /// built from that profile.
        /// </summary>
        public SolidWorks.Interop.sldworks.ModelDoc2 Generate(
            SolidWorks.Interop.sldworks.SldWorks application,
            StandardProductParameters parameters)
        {
            ParallelBlockGeometry geometry =
                ParallelBlockGeometry.Create(parameters);
            SolidWorks.Interop.sldworks.ModelDoc2 model =
                StandardPartCadBuilder.CreatePart(application);

            SketchProfile(application, model, geometry);
            ExtrudeProfile(model, geometry);

            model.ViewZoomtofit2();

            return model;
        }

        private static void SketchProfile(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            ParallelBlockGeometry geometry)
        {

            StandardPartCadBuilder.OpenSketch(model, FrontPlaneIndex);

            string sketchName =
                SketchDefinitionTools.SetActiveSketchName(
                    model,
                    "BodyProfile");

            SolidWorks.Interop.sldworks.SketchManager sketchManager =
                model.SketchManager;

            // The rectangle is created from the values 0, 0, Length and Height, and
            // CreateRectangle decides how they map to corners. The center-axis relations added
            // later tie the rectangle's position to the two axes.
            RectangleSketch outline = SketchPrimitiveBuilder.CreateRectangle(
                sketchManager,
                0,
                0,
                geometry.Length,
                geometry.Height);
            // The horizontal axis spans the full length and the vertical axis spans the full
            // height, both through the origin.
            SolidWorks.Interop.sldworks.SketchSegment[] axes =
                CreateCenterAxes(sketchManager, geometry);

            // Relations go on before the dimensions, so that the dimensions only fix sizes and do
            // not also have to fix shape.
            AddProfileRelations(model, outline, axes);

            // The dimension calls run inside a callback that receives the application.
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () =>
                {
                    AddProfileDimensions(model, outline, geometry);
                });

            // Clears the selections left over from the relation and dimension steps before the
            // definition check.
            model.ClearSelection2(true);
            SketchDefinitionTools.TraceIncompleteDefinition(
                model,
                sketchName);
        }

        private static void ExtrudeProfile(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            ParallelBlockGeometry geometry)
        {

            // The depth of the extrusion is the block's Width.
            SolidWorks.Interop.sldworks.Feature extrusion = StandardPartCadBuilder.Extrude(
                model,
                geometry.Width,
                0,
                true);
            WasherSketchBuilder.SetBodyExtrusionNames(model, extrusion, "B");
        }

        private static SolidWorks.Interop.sldworks.SketchSegment[] CreateCenterAxes(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            ParallelBlockGeometry geometry)
        {
            double halfLength = geometry.Length / 2;
            double halfHeight = geometry.Height / 2;

            return new[]
            {
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    -halfLength,
                    0,
                    halfLength,
                    0),
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    0,
                    -halfHeight,
                    0,
                    halfHeight)
            };
        }

        private static void AddProfileRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RectangleSketch outline,
            SolidWorks.Interop.sldworks.SketchSegment[] axes)
        {
            SolidWorks.Interop.sldworks.SketchSegment[] sides = outline.HorizontalSides;
            SolidWorks.Interop.sldworks.SketchSegment[] ends = outline.VerticalSides;
            // The four edges are passed as one closed loop in the order bottom or top side, end,
            // other side, other end.
            WasherSketchBuilder.ConnectClosedContour(
                model,
                new[] { sides[0], ends[0], sides[1], ends[1] });

            foreach (SolidWorks.Interop.sldworks.SketchSegment side in sides)
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    side,
                    "sgHORIZONTAL2D");
            }

            foreach (SolidWorks.Interop.sldworks.SketchSegment end in ends)
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    end,
                    "sgVERTICAL2D");
            }

            // Each axis is tied to the pair of opposite edges that it crosses, which positions the
            // rectangle relative to the axes.
            WasherSketchBuilder.AddCenterAxisRelations(
                model,
                axes[0],
                "sgHORIZONTAL2D",
                ends[1],
                ends[0]);
            WasherSketchBuilder.AddCenterAxisRelations(
                model,
                axes[1],
                "sgVERTICAL2D",
                sides[0],
                sides[1]);
        }

        private static void AddProfileDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RectangleSketch outline,
            ParallelBlockGeometry geometry)
        {
            // Each label array supplies the two coordinates used to place its dimension text.
            double[] length = geometry.GetLengthLabel();
            double[] height = geometry.GetHeightLabel();

            // The true and false flags are the only difference between the length dimension,
            // measured between the vertical sides, and the height dimension, measured between the
            // horizontal sides.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                outline.VerticalSides[0],
                outline.VerticalSides[1],
                true,
                length[0],
                length[1],
                "L");
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                outline.HorizontalSides[0],
                outline.HorizontalSides[1],
                false,
                height[0],
                height[1],
                "H");
        }
    }
}
