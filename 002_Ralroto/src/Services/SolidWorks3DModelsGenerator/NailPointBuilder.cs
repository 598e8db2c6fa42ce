/*
 * Cuts one slanted facet at the nail tip and repeats it around the shank axis to form the point.
 * CreatePoint drives the flow. CreateFacetCut sketches a four-corner profile from GetFacetPoints,
 * constrains it, closes the sketch and cuts it through the part. The cut feature is then patterned
 * FacetCount times around the supplied axis, and the selection is cleared after the cut so the
 * pattern step starts from an empty selection.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class NailPointBuilder
    {
        private const double ProfileOversize = 1.2;
        private const double CapRadiusRatio = 2;
        private const double BeyondTipRatio = 0.5;
        /// <summary>
        /// Number of instances requested from the axis pattern of the facet cut.
        /// </summary>
        private const int FacetCount = 4;

        public static void CreatePoint(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry,
            SolidWorks.Interop.sldworks.Feature axis)
        {
            var cut = CreateFacetCut(application, model, geometry);
            SketchDefinitionTools.SetFeatureName(model, cut, "PointFacetCut");
            var pattern = NailBuildTools.PatternAroundAxis(model, cut, axis, FacetCount);
            SketchDefinitionTools.SetFeatureName(model, pattern, "PointPattern");
        }

        private static SolidWorks.Interop.sldworks.Feature CreateFacetCut(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry)
        {
            var path = NailBuildTools.OpenSketch(model, 0, "PointFacetProfile");
            var profile = SketchPrimitiveBuilder.CreateClosedProfile(model.SketchManager, GetFacetPoints(geometry));
            NailCutSketchConstraints.ConstrainPointFacet(application, model, profile, geometry);
            var sketch = NailBuildTools.CloseSketch(model, path);
            NailBuildTools.SelectSketch(model, sketch, 0);
            var feature = CreateThroughCut(model);
            if (feature == null)
                throw new System.InvalidOperationException("[NAILPOINT-001] Failed to cut the nail point facet.");
            model.ClearSelection2(true);
            return feature;
        }

        private static SolidWorks.Interop.sldworks.Feature CreateThroughCut(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            // Sd is false and both end conditions are 1, the through-all condition, so the profile
            // cuts the whole part on both sides of its sketch plane whatever the nail size.
            return model.FeatureManager.FeatureCut4(
                false, false, false, 1, 1, 0, 0,
                false, false, false, false, 0, 0, false, false,
                false, false, false, true, true, false, false,
                false, 0, 0, false, false);
        }

        /// <summary>
        /// The slanted edge from the first to the second point crosses y = 0 exactly at TipX and
        /// reaches CircumscribedRadius exactly PointLength before the tip; the oversize factor only
        /// starts the profile beyond that. Example: TipX 50, radius 2 and PointLength 5 give (44,
        /// 2.4), (51, -0.4), (51, 4), (44, 4); the edge is at y 2 when x is 45 and at y 0 when x is
        /// 50. PointLength must be non-zero, since tipX - bodyX is the divisor of beyondY.
        /// </summary>
        private static double[][] GetFacetPoints(NailGeometry geometry)
        {
            var tipX = geometry.TipX;
            var capRadius = geometry.CircumscribedRadius;
            var bodyX = tipX - geometry.PointLength * ProfileOversize;
            var beyondX = tipX + capRadius * BeyondTipRatio;
            var bodyY = capRadius * ProfileOversize;
            var beyondY = -bodyY * (beyondX - tipX) / (tipX - bodyX);
            var bodyRadius = capRadius * CapRadiusRatio;
            return new[]
            {
                new[] { bodyX, bodyY },
                new[] { beyondX, beyondY },
                new[] { beyondX, bodyRadius },
                new[] { bodyX, bodyRadius }
            };
        }
    }
}
