/*
 * Draws the profile sketch of a tapered shaft retaining ring on the front plane, then adds
 * relations and dimensions and closes the sketch. CreateProfileSketch runs the whole sequence:
 * geometry inside SketchPrimitiveBuilder.BuildGeometry, relations, dimensions inside
 * SketchPrimitiveBuilder.AddDimensions, a definition trace, and closing. The Set* helpers draw the
 * outline in one continuous loop: left lug, outer rim, right lug, then the inner arc back to the
 * start. Neighbouring segments are given identical end coordinates, so the constraint code can
 * join them. The profile object carries the segments from drawing through to constraining.
 */
using SolidWorks.Interop.sldworks;
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class ShaftRetainingRingTaperedProfileBuilder
    {
        public static ShaftRetainingRingTaperedProfile CreateProfileSketch(SldWorks application, ModelDoc2 model, ShaftRetainingRingTaperedGeometry geometry)
        {
            string frontPlaneName = ShaftRetainingRingSketchTools.OpenFrontPlaneSketch(model, "BodyProfile");
            SketchManager sketchManager = model.SketchManager;
            // Stays null if the delegate never runs, and AddRelations then throws TAPEREDPROF-001
            // instead of failing on missing segments.
            ShaftRetainingRingTaperedProfile profile = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, delegate
            {
                profile = CreateProfileGeometry(sketchManager, geometry);
            });
            ShaftRetainingRingTaperedProfileConstraints.AddRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                ShaftRetainingRingTaperedProfileConstraints.AddDimensions(model, profile, geometry);
            });
            // The definition trace runs while the sketch is still open, before InsertSketch(true)
            // leaves sketch mode.
            SketchDefinitionTools.TraceIncompleteDefinition(model, frontPlaneName);
            sketchManager.InsertSketch(true);
            // Looked up only after the sketch is closed, so the last sketch feature is the one
            // just drawn.
            profile.SketchFeature = ShaftRetainingRingSketchTools.GetLastSketchFeature(model);
            return profile;
        }

        /// <summary>
        /// Draws the helpers in outline order, so each segment starts at the point where the
        /// previous one ended.
        /// </summary>
        private static ShaftRetainingRingTaperedProfile CreateProfileGeometry(SketchManager sketchManager, ShaftRetainingRingTaperedGeometry geometry)
        {
            ShaftRetainingRingTaperedProfile profile = new ShaftRetainingRingTaperedProfile();
            SetLeftLug(sketchManager, profile, geometry);
            SetRim(sketchManager, profile, geometry);
            SetRightLug(sketchManager, profile, geometry);
            SetInnerArc(sketchManager, profile, geometry);
            // The outer arc is centred at (0, OuterCenterOffset), so OuterCenterOffset +
            // OuterRadius is the height of its top point. The inner arc is centred at the origin.
            profile.BackWidthLine = ShaftRetainingRingSketchTools.CreateBackWidthLine(
                sketchManager,
                geometry.InnerRadius,
                geometry.OuterCenterOffset + geometry.OuterRadius);
            return profile;
        }

        /// <summary>
        /// Draws the left lug on negative X: down the gap edge, along the bottom edge, then around
        /// the tip arc and the root arc to the rim's left tangent point. The first point given to
        /// each CreateArc is the centre, so tipEnd and rimEnd are arc centres, not end points.
        /// </summary>
        private static void SetLeftLug(SketchManager sketchManager, ShaftRetainingRingTaperedProfile profile, ShaftRetainingRingTaperedGeometry geometry)
        {
            double[] gapStart = new double[] { -geometry.HalfGap, -geometry.InnerCornerHeight };
            double[] gapEnd = new double[] { -geometry.HalfGap, -geometry.LugBottomDepth };
            double[] bottomEnd = new double[] { -geometry.TipCenterX, -geometry.LugBottomDepth };
            double[] tipEnd = new double[] { -geometry.TipCenterX, geometry.TipCenterY };
            double[] rootEnd = new double[] { -geometry.TipTangentX, geometry.TipTangentY };
            double[] rimEnd = new double[] { -geometry.RootCenterX, geometry.RootCenterY };
            double[] innerEnd = new double[] { -geometry.RimTangentX, geometry.RimTangentY };
            profile.LeftGapEdge = ShaftRetainingRingSketchTools.CreateLine(sketchManager, gapStart, gapEnd);
            profile.LeftBottomEdge = ShaftRetainingRingSketchTools.CreateLine(sketchManager, gapEnd, bottomEnd);
            profile.LeftTipArc = ShaftRetainingRingSketchTools.CreateArc(sketchManager, tipEnd, bottomEnd, rootEnd, -1);
            profile.LeftRootArc = ShaftRetainingRingSketchTools.CreateArc(sketchManager, rimEnd, rootEnd, innerEnd, 1);
        }

        /// <summary>
        /// The rim arc runs from the left tangent point to the right one, around a centre on the Y
        /// axis. Both tangent points are shared with the root arcs.
        /// </summary>
        private static void SetRim(SketchManager sketchManager, ShaftRetainingRingTaperedProfile profile, ShaftRetainingRingTaperedGeometry geometry)
        {
            double[] center = new double[] { 0.0, geometry.OuterCenterOffset };
            double[] leftRoot = new double[] { -geometry.RimTangentX, geometry.RimTangentY };
            double[] rightRoot = new double[] { geometry.RimTangentX, geometry.RimTangentY };
            profile.OuterArc = ShaftRetainingRingSketchTools.CreateArc(sketchManager, center, leftRoot, rightRoot, -1);
        }

        /// <summary>
        /// Mirrors the left lug by negating X and walks it in the reverse order. Mirroring reverses
        /// a sweep, and swapping start and end reverses it back, so each arc keeps the same
        /// direction sign as its left twin.
        /// </summary>
        private static void SetRightLug(SketchManager sketchManager, ShaftRetainingRingTaperedProfile profile, ShaftRetainingRingTaperedGeometry geometry)
        {
            double[] rimEnd = new double[] { geometry.RimTangentX, geometry.RimTangentY };
            double[] rootEnd = new double[] { geometry.RootCenterX, geometry.RootCenterY };
            double[] tipEnd = new double[] { geometry.TipTangentX, geometry.TipTangentY };
            double[] tipCenter = new double[] { geometry.TipCenterX, geometry.TipCenterY };
            double[] rightBottom = new double[] { geometry.TipCenterX, -geometry.LugBottomDepth };
            double[] gapEnd = new double[] { geometry.HalfGap, -geometry.LugBottomDepth };
            // This is the same point as rightTip in SetInnerArc, so the right gap edge ends where
            // the inner arc starts.
            double[] tip = new double[] { geometry.HalfGap, -geometry.InnerCornerHeight };
            profile.RightRootArc = ShaftRetainingRingSketchTools.CreateArc(sketchManager, rootEnd, rimEnd, tipEnd, 1);
            profile.RightTipArc = ShaftRetainingRingSketchTools.CreateArc(sketchManager, tipCenter, tipEnd, rightBottom, -1);
            profile.RightBottomEdge = ShaftRetainingRingSketchTools.CreateLine(sketchManager, rightBottom, gapEnd);
            profile.RightGapEdge = ShaftRetainingRingSketchTools.CreateLine(sketchManager, gapEnd, tip);
        }

        /// <summary>
        /// Closes the loop by running from the right inner corner to the left one. Its centre is
        /// drawn at the origin, where AnchorCircleCenters later fixes it.
        /// </summary>
        private static void SetInnerArc(SketchManager sketchManager, ShaftRetainingRingTaperedProfile profile, ShaftRetainingRingTaperedGeometry geometry)
        {
            double[] center = new double[] { 0.0, 0.0 };
            double[] rightTip = new double[] { geometry.HalfGap, -geometry.InnerCornerHeight };
            double[] leftTip = new double[] { -geometry.HalfGap, -geometry.InnerCornerHeight };
            profile.InnerArc = ShaftRetainingRingSketchTools.CreateArc(sketchManager, center, rightTip, leftTip, 1);
        }
    }
}
