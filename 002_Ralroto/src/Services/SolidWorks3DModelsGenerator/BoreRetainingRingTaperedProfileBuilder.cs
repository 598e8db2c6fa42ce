/*
 * Draws the tapered bore ring outline on the front plane from a precalculated
 * BoreRetainingRingTaperedGeometry and returns the filled BoreRetainingRingTaperedProfile.
 * CreateProfileSketch opens the sketch and draws inside a BuildGeometry callback. It then adds
 * relations and afterwards dimensions through BoreRetainingRingTaperedProfileConstraints, traces
 * incomplete definition, closes the sketch and stores the feature. The Set helpers chain ten
 * contour segments from the left outer corner round to the outer arc, each starting where the
 * previous one ended. Left-side points negate the geometry's X values.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class BoreRetainingRingTaperedProfileBuilder
    {
        /// <summary>
        /// On the front plane, sketches BodyProfile -- the lug outline and
        /// the outer arc -- built from a precalculated geometry and
        /// dimensioned from its values.
        /// </summary>
        public static BoreRetainingRingTaperedProfile CreateProfileSketch(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingTaperedGeometry geometry)
        {
            // The name is kept for TraceIncompleteDefinition at the end.
            string sketchName = ShaftRetainingRingSketchTools.OpenFrontPlaneSketch(
                model, "BodyProfile");
            SolidWorks.Interop.sldworks.SketchManager sketchManager = model.SketchManager;

            // Assigned only inside the BuildGeometry callback, which relation and dimension steps
            // rely on having run.
            BoreRetainingRingTaperedProfile profile = null;
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager, () => { profile = CreateProfileGeometry(sketchManager, geometry); });
            BoreRetainingRingTaperedProfileConstraints.AddRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(
                application, () => BoreRetainingRingTaperedProfileConstraints.AddDimensions(
                    model, profile, geometry));

            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Closes the sketch. SketchFeature is read only after this, so the profile refers to
            // the finished BodyProfile.
            sketchManager.InsertSketch(true);

            profile.SketchFeature = ShaftRetainingRingSketchTools.GetLastSketchFeature(model);
            return profile;
        }

        private static BoreRetainingRingTaperedProfile CreateProfileGeometry(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingTaperedGeometry geometry)
        {
            BoreRetainingRingTaperedProfile profile = new BoreRetainingRingTaperedProfile();

            // Called in contour order, because each helper starts at the point where the previous
            // one ended.
            SetLeftLug(sketchManager, profile, geometry);
            SetInnerArc(sketchManager, profile, geometry);
            SetRightLug(sketchManager, profile, geometry);
            SetOuterArc(sketchManager, profile, geometry);
            // Drawn outside the contour, from the top of the inner circle, InnerCenterY +
            // InnerRadius, out to OuterRadius.
            profile.BackWidthLine = ShaftRetainingRingSketchTools.CreateBackWidthLine(
                sketchManager, geometry.InnerCenterY + geometry.InnerRadius, geometry.OuterRadius);

            return profile;
        }

        /// <summary>
        /// The left lug runs outer corner, inner corner, edge end, then the tip arc and root
        /// fillet, ending at the rim tangent point where InnerArc starts.
        /// </summary>
        private static void SetLeftLug(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingTaperedProfile profile,
            BoreRetainingRingTaperedGeometry geometry)
        {
            double[] outerCorner = { -geometry.OuterCornerX, geometry.OuterCornerY };
            double[] innerCorner = { -geometry.InnerCornerX, geometry.InnerCornerY };
            double[] edgeEnd = { -geometry.EdgeEndX, geometry.EdgeEndY };
            double[] tipCenter = { -geometry.TipCenterX, geometry.TipCenterY };
            double[] tipTangent = { -geometry.TipTangentX, geometry.TipTangentY };
            double[] rootCenter = { -geometry.RootCenterX, geometry.RootCenterY };
            double[] rimTangent = { -geometry.RimTangentX, geometry.RimTangentY };

            profile.LeftGapEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, outerCorner, innerCorner);
            profile.LeftInnerEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, innerCorner, edgeEnd);
            // The tip arc uses direction 1 and the root fillet −1, so the two curve opposite ways
            // at the tip tangent point.
            profile.LeftTipArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, tipCenter, edgeEnd, tipTangent, 1);
            profile.LeftRootArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, rootCenter, tipTangent, rimTangent, -1);
        }

        private static void SetInnerArc(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingTaperedProfile profile,
            BoreRetainingRingTaperedGeometry geometry)
        {
            double[] innerCenter = { 0, geometry.InnerCenterY };
            double[] leftTangent = { -geometry.RimTangentX, geometry.RimTangentY };
            double[] rightTangent = { geometry.RimTangentX, geometry.RimTangentY };

            // Centered at (0, InnerCenterY), so both ends lie on the inner rim circle that the
            // fillets touch.
            profile.InnerArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, innerCenter, leftTangent, rightTangent, -1);
        }

        /// <summary>
        /// The left lug mirrored and traversed in reverse order. Mirroring and reversing each flip
        /// an arc's turning sense, so the tip and fillet keep directions 1 and −1.
        /// </summary>
        private static void SetRightLug(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingTaperedProfile profile,
            BoreRetainingRingTaperedGeometry geometry)
        {
            double[] rimTangent = { geometry.RimTangentX, geometry.RimTangentY };
            double[] rootCenter = { geometry.RootCenterX, geometry.RootCenterY };
            double[] tipTangent = { geometry.TipTangentX, geometry.TipTangentY };
            double[] tipCenter = { geometry.TipCenterX, geometry.TipCenterY };
            double[] edgeEnd = { geometry.EdgeEndX, geometry.EdgeEndY };
            double[] innerCorner = { geometry.InnerCornerX, geometry.InnerCornerY };
            double[] outerCorner = { geometry.OuterCornerX, geometry.OuterCornerY };

            profile.RightRootArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, rootCenter, rimTangent, tipTangent, -1);
            profile.RightTipArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, tipCenter, tipTangent, edgeEnd, 1);
            profile.RightInnerEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, edgeEnd, innerCorner);
            profile.RightGapEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, innerCorner, outerCorner);
        }

        private static void SetOuterArc(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingTaperedProfile profile,
            BoreRetainingRingTaperedGeometry geometry)
        {
            double[] center = { 0, 0 };
            double[] rightCorner = { geometry.OuterCornerX, geometry.OuterCornerY };
            double[] leftCorner = { -geometry.OuterCornerX, geometry.OuterCornerY };

            // Runs from the right outer corner to the left one with direction 1, closing the
            // contour at LeftGapEdge's start.
            profile.OuterArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, rightCorner, leftCorner, 1);
        }
    }
}
