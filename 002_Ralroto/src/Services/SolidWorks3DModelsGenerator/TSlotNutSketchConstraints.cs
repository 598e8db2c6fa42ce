/*
 * Constrains and dimensions the ten-sided T-slot nut profile so its driving dimensions carry the
 * names a, e, h, k, f and ChamferAngle. The generator calls CreateSymmetryAxis, then
 * AddBodyRelations, then AddBodyDimensions. The relations tie the profile to a vertical
 * construction axis through the origin and to shoulder level, leaving the dimensions to fix the
 * sizes. Sides are addressed by fixed indices, which stay valid only while
 * TSlotNutGeometry.GetProfilePoints keeps its point order.
 */
using SolidWorks.Interop.sldworks;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class TSlotNutSketchConstraints
    {
        // Ten-sided closed profile: top, right neck, right shoulder, right base side, right chamfer,
        // bottom, left chamfer, left base side, left shoulder, left neck (sides 0 through 9, in
        // SketchPrimitiveBuilder.CreateClosedProfile order).
        private const int TopSide = 0;
        private const int NeckRightSide = 1;
        private const int RightShoulderSide = 2;
        private const int BaseRightSide = 3;
        private const int RightChamferSide = 4;
        private const int BottomSide = 5;
        private const int LeftChamferSide = 6;
        private const int BaseLeftSide = 7;
        private const int LeftShoulderSide = 8;
        private const int NeckLeftSide = 9;

        // Label direction of the chamfer angle, halfway between the bottom side and the 45-degree chamfer.
        private const double ChamferAngleLabelDirection = 0.125 * Math.PI;

        public static SketchSegment CreateSymmetryAxis(SketchManager sketchManager, TSlotNutGeometry geometry)
        {
            var neckHeight = geometry.OverallHeight - geometry.BaseHeight;
            // The axis runs from the bottom midpoint (0, -k) to the top midpoint (0, h - k); for k
            // = 8 and h = 14 that is (0, -8) to (0, 6).
            return SketchPrimitiveBuilder.CreateConstructionLine(sketchManager, 0.0, -geometry.BaseHeight, 0.0, neckHeight);
        }

        public static void AddBodyRelations(ModelDoc2 model, SketchSegment[] sides, SketchSegment axis)
        {
            WasherSketchBuilder.ConnectClosedContour(model, sides);
            AddOrientations(model, sides);
            AddShoulderRelations(model, sides);
            AddAxisRelations(model, sides, axis);
            AddChamferSymmetry(model, sides);
        }

        private static void AddOrientations(ModelDoc2 model, SketchSegment[] sides)
        {
            // Top, bottom and both shoulders are horizontal. The chamfers get no orientation here
            // and are fixed instead by AddChamferSymmetry and the angle dimension.
            foreach (var side in new[] { TopSide, RightShoulderSide, BottomSide, LeftShoulderSide })
            {
                SketchConstraintBuilder.AddSegmentRelation(model, sides[side], "sgHORIZONTAL2D");
            }

            foreach (var side in new[] { NeckRightSide, BaseRightSide, BaseLeftSide, NeckLeftSide })
            {
                SketchConstraintBuilder.AddSegmentRelation(model, sides[side], "sgVERTICAL2D");
            }
        }

        private static void AddShoulderRelations(ModelDoc2 model, SketchSegment[] sides)
        {
            // Tying both shoulder endpoints to the origin's height fixes the profile vertically,
            // matching the y = 0 shoulders in the point list.
            var origin = SketchOriginSelector.GetOriginPoint(model);

            // The shoulders lie level with the sketch origin.
            SketchConstraintBuilder.AddPointPairRelation(model, origin,
                SketchConstraintBuilder.GetSegmentPoint(sides[RightShoulderSide], false),
                "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddPointPairRelation(model, origin,
                SketchConstraintBuilder.GetSegmentPoint(sides[LeftShoulderSide], true),
                "sgHORIZONTAL2D");
        }

        private static void AddAxisRelations(ModelDoc2 model, SketchSegment[] sides, SketchSegment axis)
        {
            var axisTop = SketchConstraintBuilder.GetSegmentPoint(axis, true);

            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgVERTICAL2D");
            // One end of the axis goes to the bottom's midpoint and the other to the top's
            // midpoint, so both bars are centred on it. The vertical pairing with the origin then
            // puts the axis, and the whole profile, on x = 0.
            SketchDefinitionTools.AddMidpointRelation(model, axisTop, sides[BottomSide]);
            SketchDefinitionTools.AddMidpointRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, false), sides[TopSide]);
            SketchConstraintBuilder.AddPointPairRelation(model, SketchOriginSelector.GetOriginPoint(model), axisTop,
                "sgVERTICAL2D");
        }

        private static void AddChamferSymmetry(ModelDoc2 model, SketchSegment[] sides)
        {
            // Equal lengths plus endpoints at the same height keep the left chamfer a mirror of
            // the right one, so only the right chamfer needs dimensions.
            SketchConstraintBuilder.AddSegmentPairRelation(model, sides[LeftChamferSide], sides[RightChamferSide],
                "sgSAMELENGTH");
            SketchConstraintBuilder.AddPointPairRelation(model,
                SketchConstraintBuilder.GetSegmentPoint(sides[RightChamferSide], true),
                SketchConstraintBuilder.GetSegmentPoint(sides[LeftChamferSide], false),
                "sgHORIZONTAL2D");
        }

        public static void AddBodyDimensions(SldWorks application, ModelDoc2 model,
            SketchSegment[] sides, TSlotNutGeometry geometry)
        {
            // All dimensions are added inside the delegate passed to
            // SketchPrimitiveBuilder.AddDimensions, after the relations are already in place.
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                AddWidthDimensions(model, sides, geometry);
                AddHeightDimensions(model, sides, geometry);
                AddChamferDimensions(model, sides, geometry);
            });
            model.ClearSelection2(true);
        }

        private static void AddWidthDimensions(ModelDoc2 model, SketchSegment[] sides, TSlotNutGeometry geometry)
        {
            // The neck width label sits labelOffset above the top side at h - k, and the base
            // width label sits the same distance below the bottom side at -k.
            var labelOffset = GetLabelOffset(geometry);

            // Neck width a between the inner faces of the shoulder walls.
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, sides[NeckLeftSide], sides[NeckRightSide], true,
                0.0, geometry.OverallHeight - geometry.BaseHeight + labelOffset, "a");

            // Base width e between the outer faces of the widened bottom bar.
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, sides[BaseLeftSide], sides[BaseRightSide], true,
                0.0, -geometry.BaseHeight - labelOffset, "e");
        }

        private static void AddHeightDimensions(ModelDoc2 model, SketchSegment[] sides, TSlotNutGeometry geometry)
        {
            var labelOffset = GetLabelOffset(geometry);
            // The h label sits left of the base at y = (h - 2k) / 2, midway between top and
            // bottom. The k label sits on the right at -k / 2, midway between bottom and
            // shoulders. For h = 14 and k = 8 these are -1 and -4.
            var baseHalfWidth = geometry.BaseWidth / 2.0;

            // Overall height h from the top side to the base bottom, measured on the left of the profile.
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, sides[BottomSide], sides[TopSide], false,
                -baseHalfWidth - labelOffset, (geometry.OverallHeight - 2.0 * geometry.BaseHeight) / 2.0, "h");

            // Base height k from the bottom side to the right shoulder.
            SketchConstraintBuilder.AddSegmentDistanceDimension(model, sides[BottomSide], sides[RightShoulderSide], false,
                baseHalfWidth + 2.0 * labelOffset, -geometry.BaseHeight / 2.0, "k");
        }

        private static void AddChamferDimensions(ModelDoc2 model, SketchSegment[] sides, TSlotNutGeometry geometry)
        {
            // Depth f is measured between the two endpoints of the right chamfer and labelled
            // right of the base, half the chamfer height above the bottom.
            var labelOffset = GetLabelOffset(geometry);
            var chamfer = geometry.BaseChamfer;
            // The angle label sits 1.5 f from the lower chamfer end along the 22.5-degree
            // direction; for f = 1 that is about 1.386 to the right and 0.574 up from (e/2 - f,
            // -k).
            var chamferInnerX = geometry.BaseWidth / 2.0 - geometry.BaseChamferWidth;

            // Chamfer depth f measured on the right side of the profile.
            SketchConstraintBuilder.AddPointDistanceDimension(model,
                SketchConstraintBuilder.GetSegmentPoint(sides[RightChamferSide], true),
                SketchConstraintBuilder.GetSegmentPoint(sides[RightChamferSide], false), false,
                geometry.BaseWidth / 2.0 + labelOffset, -geometry.BaseHeight + chamfer / 2.0, "f");

            // Angle between the chamfer and the bottom side, which fixes the chamfer width.
            SketchConstraintBuilder.AddAngleDimension(model, sides[RightChamferSide], sides[BottomSide],
                chamferInnerX + 1.5 * chamfer * Math.Cos(ChamferAngleLabelDirection),
                -geometry.BaseHeight + 1.5 * chamfer * Math.Sin(ChamferAngleLabelDirection),
                "ChamferAngle");
        }

        private static double GetLabelOffset(TSlotNutGeometry geometry)
        {
            return SketchDefinitionTools.GetLabelOffset(geometry.BaseWidth, geometry.OverallHeight);
        }

        /// <summary>
        /// Lists the six dimension names assigned in this class, in the order they are added.
        /// </summary>
        internal static readonly string[] BodyDimensionNames = new[] { "a", "e", "h", "k", "f", "ChamferAngle" };
    }
}
