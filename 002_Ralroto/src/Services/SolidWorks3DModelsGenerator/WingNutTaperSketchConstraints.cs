/*
 * Constrains a four-sided side outline of a wing nut against two construction lines that gauge
 * thickness at the root and at the top. Constrain draws the root gauge at y = 0 and the tip gauge
 * at overall height, each centred on x = 0 with the matching thickness as its length. It then adds
 * relations that keep both gauges horizontal with their ends on the left and right sides. Last, it
 * hands the dimension step to SketchPrimitiveBuilder.AddDimensions as a lambda. The five dimension
 * names created there are listed in DimensionNames.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Связывает боковой контур профиля со вспомогательными линиями толщины.
    /// </summary>
    internal static class WingNutTaperSketchConstraints
    {
        /// <summary>
        /// Indexes into the sides array: bottom, right, top, left. An array shorter than four
        /// throws IndexOutOfRangeException.
        /// </summary>
        private const int BottomSide = 0;
        private const int RightSide = 1;
        private const int TopSide = 2;
        private const int LeftSide = 3;
        private const double TextOffsetFactor = 0.8;

        public static void Constrain(
            SldWorks application,
            ModelDoc2 model,
            WingNutGeometry geometry,
            SketchSegment[] sides)
        {
            SketchManager manager = model.SketchManager;
            // Half thicknesses centre each gauge on x = 0. For example, a RootThickness of 8 gives
            // a root gauge from (−4, 0) to (4, 0).
            double rootHalf = geometry.RootThickness / 2;
            double tipHalf = geometry.TipThickness / 2;
            double height = geometry.OverallHeight;
            SketchSegment rootGauge = SketchPrimitiveBuilder.CreateConstructionLine(
                manager,
                -rootHalf, 0, rootHalf, 0);
            SketchSegment tipGauge = SketchPrimitiveBuilder.CreateConstructionLine(
                manager,
                -tipHalf, height, tipHalf, height);
            AddRelations(model, sides, rootGauge, tipGauge);
            // The lambda captures both gauges, so the dimension step works on the same segments
            // that were just constrained.
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                AddDimensions(application, model, geometry, sides, rootGauge, tipGauge));
        }

        private static void AddRelations(
            ModelDoc2 model,
            SketchSegment[] sides,
            SketchSegment rootGauge,
            SketchSegment tipGauge)
        {
            // Bottom and top sides are made horizontal, the root gauge's midpoint is put on the
            // origin, both gauges are made horizontal, and the gauge ends are tied to the sides.
            // Right and left sides are then given equal length.
            AddHorizontal(model, sides[BottomSide]);
            AddHorizontal(model, sides[TopSide]);
            SketchDefinitionTools.AddOriginMidpointRelation(model, rootGauge);
            AddHorizontal(model, rootGauge);
            AddHorizontal(model, tipGauge);
            AddEndsOnSides(model, rootGauge, sides);
            AddEndsOnSides(model, tipGauge, sides);
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                sides[RightSide],
                sides[LeftSide],
                "sgSAMELENGTH");
        }

        private static void AddEndsOnSides(
            ModelDoc2 model,
            SketchSegment gauge,
            SketchSegment[] sides)
        {
            // A gauge's start point lies on the left side and its end point on the right side,
            // matching the −half to +half direction in which both gauges are drawn.
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(gauge, true),
                sides[LeftSide]);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(gauge, false),
                sides[RightSide]);
        }

        private static void AddDimensions(
            SldWorks application,
            ModelDoc2 model,
            WingNutGeometry geometry,
            SketchSegment[] sides,
            SketchSegment rootGauge,
            SketchSegment tipGauge)
        {
            double height = geometry.OverallHeight;
            // The offset is one tenth of the height. With a height of 20, the "g2" text sits at y
            // = −1, just below the root gauge, and the "g1" text at y = 21, just above the tip
            // gauge.
            double gaugeOffset = height * 0.1;

            NutSketchTools.AddSegmentsDimension(
                application, model,
                0, -gaugeOffset / 2,
                "g2",
                new[] { rootGauge });
            NutSketchTools.AddSegmentsDimension(
                application, model,
                0, height + gaugeOffset / 2,
                "g1",
                new[] { tipGauge });
            // "h" spans the two gauges, with its text on the right at 1.3 × root thickness. Both
            // "CutOverrun" dimensions have their text on the left: the first measures from the
            // bottom side to the root gauge, and the second from the tip gauge to the top side.
            NutSketchTools.AddSegmentsDimension(
                application, model,
                geometry.RootThickness * 1.3, height / 2,
                "h",
                new[] { rootGauge, tipGauge });
            NutSketchTools.AddSegmentsDimension(
                application, model,
                -geometry.RootThickness * 1.3, -gaugeOffset / 2,
                "CutOverrun",
                new[] { sides[BottomSide], rootGauge });
            NutSketchTools.AddSegmentsDimension(
                application, model,
                -geometry.RootThickness * 1.3, height + gaugeOffset / 2,
                "CutOverrun_2",
                new[] { tipGauge, sides[TopSide] });
        }

        private static void AddHorizontal(ModelDoc2 model, SketchSegment segment)
        {
            SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgHORIZONTAL2D");
        }

        /// <summary>
        /// The same five names that AddDimensions assigns.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "g2",
            "g1",
            "h",
            "CutOverrun",
            "CutOverrun_2"
        };
    }
}
