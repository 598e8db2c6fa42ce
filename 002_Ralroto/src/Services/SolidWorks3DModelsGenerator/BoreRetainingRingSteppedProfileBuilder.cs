/*
 * Draws the stepped bore ring outline on the front plane from a precalculated
 * BoreRetainingRingSteppedGeometry and returns the filled BoreRetainingRingSteppedProfile.
 * CreateProfileSketch opens the sketch and draws the segments inside a BuildGeometry callback. It
 * then hands the profile to BoreRetainingRingSteppedProfileConstraints for relations and
 * afterwards for dimensions, traces incomplete definition, closes the sketch and stores the new
 * sketch feature. The Set helpers walk the contour from the left gap edge round to the outer arc,
 * each segment starting where the previous one ended. Left-side points are the geometry's
 * coordinates with X negated.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class BoreRetainingRingSteppedProfileBuilder
    {
        /// <summary>
        /// On the front plane, sketches BodyProfile — the two-level thin
        /// sector — built from a precalculated geometry and dimensioned from
        /// its values.
        /// </summary>
        public static BoreRetainingRingSteppedProfile CreateProfileSketch(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedGeometry geometry)
        {
            // The returned name is kept for TraceIncompleteDefinition after all relations and
            // dimensions are in.
            string sketchName = ShaftRetainingRingSketchTools.OpenFrontPlaneSketch(
                model, "BodyProfile");
            SolidWorks.Interop.sldworks.SketchManager sketchManager = model.SketchManager;

            // Assigned only inside the callback, so it stays null if BuildGeometry does not run
            // it. AddRelations then throws.
            BoreRetainingRingSteppedProfile profile = null;
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager, () => { profile = CreateProfileGeometry(sketchManager, geometry); });
            BoreRetainingRingSteppedProfileConstraints.AddRelations(model, profile);
            // Dimensions are added through a separate callback that also receives the application,
            // and only after every relation exists.
            SketchPrimitiveBuilder.AddDimensions(
                application, () => BoreRetainingRingSteppedProfileConstraints.AddDimensions(model, profile, geometry));

            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Closes the sketch. SketchFeature is read only after this, so the profile refers to
            // the finished BodyProfile.
            sketchManager.InsertSketch(true);

            profile.SketchFeature = ShaftRetainingRingSketchTools.GetLastSketchFeature(model);
            return profile;
        }

        private static BoreRetainingRingSteppedProfile CreateProfileGeometry(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingSteppedGeometry geometry)
        {
            // The Set calls run in contour order, left lug to outer arc, because each helper's
            // first point repeats the previous helper's last point.
            BoreRetainingRingSteppedProfile profile = new BoreRetainingRingSteppedProfile();

            SetLeftLug(sketchManager, profile, geometry);
            SetLeftRim(sketchManager, profile, geometry);
            SetBackSector(sketchManager, profile, geometry);
            SetRightRim(sketchManager, profile, geometry);
            SetRightLug(sketchManager, profile, geometry);
            SetOuterArc(sketchManager, profile, geometry);
            // Drawn apart from the contour, from BackRadius to OuterRadius.
            profile.BackWidthLine = ShaftRetainingRingSketchTools.CreateBackWidthLine(
                sketchManager, geometry.BackRadius, geometry.OuterRadius);

            return profile;
        }

        /// <summary>
        /// Draws the left gap edge, a lug arc around the origin, the far edge and the root arc. It
        /// ends at the rim tangent point where SetLeftRim starts.
        /// </summary>
        private static void SetLeftLug(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            double[] center = { 0, 0 };
            double[] outerCorner = { -geometry.OuterCornerX, geometry.OuterCornerY };
            double[] innerCorner = { -geometry.InnerCornerX, geometry.InnerCornerY };
            double[] farCorner = { -geometry.FarCornerX, geometry.FarCornerY };
            double[] farTangent = { -geometry.EdgeTangentX, geometry.EdgeTangentY };
            double[] rootCenter = { -geometry.RootCenterX, geometry.RootCenterY };
            // Computed exactly as in SetLeftRim, so the root arc's end and the thin arc's start
            // are the same point.
            double[] rimTangent = { -geometry.RimTangentX, geometry.RimTangentY };

            profile.LeftGapEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, outerCorner, innerCorner);
            profile.LeftLugArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, innerCorner, farCorner, -1);
            profile.LeftFarEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, farCorner, farTangent);
            profile.LeftRootArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, rootCenter, farTangent, rimTangent, -1);
        }

        /// <summary>
        /// The thin arc is centered at (0, InnerCenterY) and runs from the rim tangent point to the
        /// top of the left step.
        /// </summary>
        private static void SetLeftRim(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            double[] innerCenter = { 0, geometry.InnerCenterY };
            double[] rimTangent = { -geometry.RimTangentX, geometry.RimTangentY };
            double[] stepRim = { -geometry.StepX, geometry.StepRimY };

            profile.LeftThinArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, innerCenter, rimTangent, stepRim, -1);
        }

        /// <summary>
        /// The back arc is centered at the origin, unlike the thin arcs. The steps join the two
        /// levels at X = ±StepX, from StepRimY to StepBackY.
        /// </summary>
        private static void SetBackSector(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            double[] innerCenter = { 0, 0 };
            double[] stepRim = { -geometry.StepX, geometry.StepRimY };
            double[] stepBack = { -geometry.StepX, geometry.StepBackY };
            double[] rightStepBack = { geometry.StepX, geometry.StepBackY };
            double[] rightStepRim = { geometry.StepX, geometry.StepRimY };

            profile.LeftStep = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, stepRim, stepBack);
            profile.BackArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, innerCenter, stepBack, rightStepBack, -1);
            profile.RightStep = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, rightStepBack, rightStepRim);
        }

        /// <summary>
        /// Mirror of SetLeftRim with the end points swapped, so the contour keeps running in one
        /// direction.
        /// </summary>
        private static void SetRightRim(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            double[] innerCenter = { 0, geometry.InnerCenterY };
            double[] stepRim = { geometry.StepX, geometry.StepRimY };
            double[] rimTangent = { geometry.RimTangentX, geometry.RimTangentY };

            profile.RightThinArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, innerCenter, stepRim, rimTangent, -1);
        }

        /// <summary>
        /// Mirror of SetLeftLug in reverse order: root arc, far edge, lug arc, then the gap edge
        /// ending at the right outer corner.
        /// </summary>
        private static void SetRightLug(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            double[] center = { 0, 0 };
            double[] rimTangent = { geometry.RimTangentX, geometry.RimTangentY };
            double[] rootCenter = { geometry.RootCenterX, geometry.RootCenterY };
            double[] farTangent = { geometry.EdgeTangentX, geometry.EdgeTangentY };
            double[] farCorner = { geometry.FarCornerX, geometry.FarCornerY };
            double[] innerCorner = { geometry.InnerCornerX, geometry.InnerCornerY };
            double[] outerCorner = { geometry.OuterCornerX, geometry.OuterCornerY };

            profile.RightRootArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, rootCenter, rimTangent, farTangent, -1);
            profile.RightFarEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, farTangent, farCorner);
            profile.RightLugArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, farCorner, innerCorner, -1);
            profile.RightGapEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, innerCorner, outerCorner);
        }

        /// <summary>
        /// Runs from the right outer corner to the left one with direction 1, closing the contour
        /// at LeftGapEdge's start.
        /// </summary>
        private static void SetOuterArc(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            double[] center = { 0, 0 };
            double[] rightCorner = { geometry.OuterCornerX, geometry.OuterCornerY };
            double[] leftCorner = { -geometry.OuterCornerX, geometry.OuterCornerY };

            profile.OuterArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, rightCorner, leftCorner, 1);
        }
    }
}
