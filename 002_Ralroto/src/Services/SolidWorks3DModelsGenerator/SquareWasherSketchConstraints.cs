/*
 * Adds the relations and named dimensions that define the square washer's two sketches: the body
 * outline with its hole, and the taper-cut profile. SquareWasherModelGenerator draws the segments
 * and then calls into this class. The side index constants assume that the taper profile's four
 * segments come in slope, thick-edge, far and thin-edge order, matching the point list they were
 * drawn from.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class SquareWasherSketchConstraints
    {
        /// <summary>
        /// Positions of the taper profile's segments in the sides array, in drawing order.
        /// </summary>
        private const int SlopeSide = 0;
        private const int ThickEdgeSide = 1;
        private const int FarSide = 2;
        private const int ThinEdgeSide = 3;

        /// <summary>
        /// Dimension names for the body and the taper sketch; the body names match those
        /// SquareWasherModelGenerator assigns, with "b" present only in the rectangular case.
        /// </summary>
        internal static readonly string[] SquareBodyDimensionNames = { "a", "d" };
        internal static readonly string[] RectangularBodyDimensionNames = { "b", "a", "d" };
        internal static readonly string[] TaperDimensionNames =
        {
            "TaperAngle",
            "s",
            "CutOverrun",
            "CutWidth"
        };

        /// <summary>
        /// The horizontal axis spans the full side width and the vertical axis the full side
        /// length, both centred on the origin.
        /// </summary>
        public static SketchSegment[] CreateBodyAxes(
            SketchManager sketchManager,
            SquareWasherGeometry geometry)
        {
            return new SketchSegment[]
            {
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    -geometry.SideWidth / 2d,
                    0,
                    geometry.SideWidth / 2d,
                    0),
                SketchPrimitiveBuilder.CreateConstructionLine(
                    sketchManager,
                    0,
                    -geometry.SideLength / 2d,
                    0,
                    geometry.SideLength / 2d)
            };
        }

        /// <summary>
        /// Joins the four sides into one closed contour in top, left, bottom, right order and fixes
        /// their orientations. Each axis is then passed to AddCenterAxisRelations with the pair of
        /// sides it crosses, and the hole centre is tied to the origin.
        /// </summary>
        public static void AddBodyRelations(
            ModelDoc2 model,
            RectangleSketch outline,
            SketchSegment hole,
            SketchSegment[] axes)
        {
            SketchSegment top = outline.HorizontalSides[0];
            SketchSegment bottom = outline.HorizontalSides[1];
            SketchSegment left = outline.VerticalSides[0];
            SketchSegment right = outline.VerticalSides[1];

            WasherSketchBuilder.ConnectClosedContour(
                model,
                new SketchSegment[] { top, left, bottom, right });
            AddOrientation(model, top, "sgHORIZONTAL2D");
            AddOrientation(model, bottom, "sgHORIZONTAL2D");
            AddOrientation(model, left, "sgVERTICAL2D");
            AddOrientation(model, right, "sgVERTICAL2D");
            WasherSketchBuilder.AddCenterAxisRelations(
                model,
                axes[0],
                "sgHORIZONTAL2D",
                right,
                left);
            WasherSketchBuilder.AddCenterAxisRelations(
                model,
                axes[1],
                "sgVERTICAL2D",
                top,
                bottom);
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchDefinitionTools.GetArcCenter(hole));
        }

        public static void ConstrainTaperProfile(
            SldWorks application,
            ModelDoc2 model,
            SketchSegment[] sides,
            double[][] points)
        {
            // The hole axis runs from the origin to the midpoint of the first two points, which
            // are the ends of the slope side.
            double[] middle = GetMiddle(points[0], points[1]);
            SketchSegment holeAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                model.SketchManager,
                0,
                0,
                middle[0],
                middle[1]);
            // Relations are added before dimensions, so dimensioning acts on a sketch that is
            // already related.
            AddTaperRelations(model, sides, holeAxis);
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                AddTaperDimensions(model, sides, holeAxis, points);
            });
            model.ClearSelection2(true);
        }

        /// <summary>
        /// The thick and thin edges are made vertical and the far side horizontal, leaving the
        /// slope side free so its angle can be dimensioned. The axis starts at the origin, stays
        /// vertical and ends at the slope side's midpoint, so the middle of that side lies directly
        /// above or below the origin.
        /// </summary>
        private static void AddTaperRelations(
            ModelDoc2 model,
            SketchSegment[] sides,
            SketchSegment holeAxis)
        {
            WasherSketchBuilder.ConnectClosedContour(model, sides);
            AddOrientation(
                model,
                sides[ThickEdgeSide],
                "sgVERTICAL2D");
            AddOrientation(
                model,
                sides[ThinEdgeSide],
                "sgVERTICAL2D");
            AddOrientation(
                model,
                sides[FarSide],
                "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(holeAxis, true));
            AddOrientation(model, holeAxis, "sgVERTICAL2D");
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(holeAxis, false),
                sides[SlopeSide]);
        }

        /// <summary>
        /// Placement arguments are derived from the drawn points. angleX lies 1.3 cut widths on the
        /// negative side, and thickEdge extends the slope line to angleX. Example: points[0] = {-5,
        /// 2}, points[1] = {5, 4} and points[2][1] = 10 give angleX = -6.5, thickEdge = 2 +
        /// (-1.5)(2)/10 = 1.7, and a second coordinate of 5.85 for the angle dimension.
        /// </summary>
        private static void AddTaperDimensions(
            ModelDoc2 model,
            SketchSegment[] sides,
            SketchSegment holeAxis,
            double[][] points)
        {
            double cutWidth = points[1][0];
            double taperFace = points[2][1];
            double angleX = -1.3 * cutWidth;
            double thickEdge = points[0][1] +
                (angleX - points[0][0]) *
                (points[1][1] - points[0][1]) /
                (points[1][0] - points[0][0]);
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                sides[SlopeSide],
                sides[FarSide],
                angleX,
                (thickEdge + taperFace) / 2d,
                TaperDimensionNames[0]);
            // "s" dimensions the hole axis alone, positioned just right of it at half the height
            // of its end.
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                holeAxis,
                null,
                0.3 * cutWidth,
                GetMiddle(points[0], points[1])[1] / 2d,
                TaperDimensionNames[1]);
            // CutOverrun dimensions the thick-edge side alone, positioned at 1.3 cut widths,
            // midway between points[1] and taperFace.
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                sides[ThickEdgeSide],
                null,
                1.3 * cutWidth,
                (points[1][1] + taperFace) / 2d,
                TaperDimensionNames[2]);
            // CutWidth spans from the thick edge to the thin edge, positioned at zero and 0.3 of
            // the thick-edge span beyond taperFace, on the side away from points[1].
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                sides[ThickEdgeSide],
                sides[ThinEdgeSide],
                0,
                taperFace - 0.3 * (points[1][1] - taperFace),
                TaperDimensionNames[3]);
        }

        private static void AddOrientation(
            ModelDoc2 model,
            SketchSegment segment,
            string relation)
        {
            SketchConstraintBuilder.AddSegmentRelation(model, segment, relation);
        }

        /// <summary>
        /// Midpoint of two 2D points.
        /// </summary>
        private static double[] GetMiddle(double[] first, double[] second)
        {
            return new double[]
            {
                (first[0] + second[0]) / 2d,
                (first[1] + second[1]) / 2d
            };
        }
    }
}
