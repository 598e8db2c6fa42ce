/*
 * Builds the nail shank solid and its flutes from a NailGeometry. CreateShank sketches the
 * cross-section on a plane at ShankStart, choosing a square, oval or round profile from Section.
 * It then either extrudes that profile straight or, when IsTwisted, sweeps it with a twist along a
 * line sketch that ends at TipX. CreateFlutes cuts one circular flute along the shank and patterns
 * it FluteCount times around the given axis, so the shank must already exist when it runs. Each
 * feature call is preceded by selecting the sketches it uses and followed by clearing the
 * selection.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class NailShankBuilder
    {
        /// <summary>
        /// Selection marks the sweep reads from the current selection: 1 tags the profile sketch
        /// and 4 tags the path sketch.
        /// </summary>
        private const int SweepProfileMark = 1;
        private const int SweepPathMark = 4;
        public static void CreateShank(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry)
        {
            var sketch = CreateSectionSketch(application, model, geometry);
            // The feature name on the next line uses the same IsTwisted test, so the name always
            // matches the kind of feature that was built.
            var feature = geometry.IsTwisted ? CreateTwistedShank(application, model, geometry, sketch) : CreateStraightShank(model, geometry, sketch);
            SketchDefinitionTools.SetFeatureName(model, feature, geometry.IsTwisted ? "ShankSweep" : "ShankExtrusion");
        }

        private static SolidWorks.Interop.sldworks.Feature CreateSectionSketch(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry)
        {
            var path = NailBuildTools.OpenSectionSketch(model, geometry.ShankStart, "ShankPlane", "ShankProfile");
            CreateSectionProfile(application, model, geometry);
            return NailBuildTools.CloseSketch(model, path);
        }

        private static void CreateSectionProfile(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry)
        {
            var sketchManager = model.SketchManager;
            // Default covers Round and any other section value, so an unlisted section gets a
            // circle of ShankRadius. For Oval the ellipse half-axes are half of ShankDiameterMajor
            // and ShankRadius, and the dimension names from GetSectionDimensionNames are D_max and
            // d.
            switch (geometry.Section)
            {
                case NailShankSection.Square:
                    var square = SketchPrimitiveBuilder.CreateRectangle(sketchManager, 0, 0, geometry.SquareSide, geometry.SquareSide);
                    NailSketchConstraints.ConstrainSquareSection(application, model, square, geometry);
                    break;
                case NailShankSection.Oval:
                    var ellipse = SketchPrimitiveBuilder.CreateEllipse(sketchManager, 0, 0, geometry.ShankDiameterMajor / 2, geometry.ShankRadius);
                    var dimensions = NailSketchConstraints.GetSectionDimensionNames(geometry);
                    NailSketchConstraints.ConstrainOvalSection(application, model, ellipse, geometry.ShankStart, dimensions[0], dimensions[1]);
                    break;
                default:
                    var circle = SketchPrimitiveBuilder.CreateCircle(sketchManager, 0, 0, geometry.ShankRadius);
                    NailSketchConstraints.ConstrainRoundSection(application, model, circle, geometry);
                    break;
            }
        }

        private static SolidWorks.Interop.sldworks.Feature CreateStraightShank(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry,
            SolidWorks.Interop.sldworks.Feature section)
        {
            NailBuildTools.SelectSketch(model, section, 0);
            // Single-direction blind extrusion: Sd is true, end condition 0, and depth ShankLength
            // measured from the section plane at ShankStart.
            var feature = model.FeatureManager.FeatureExtrusion2(
                true, false, false, 0, 0, geometry.ShankLength, 0,
                false, false, false, false, 0, 0, false, false,
                false, false, true, true, true, 0, 0, false);
            if (feature == null)
                throw new System.InvalidOperationException("[NAILSHANK-001] Failed to extrude the nail shank.");
            model.ClearSelection2(true);
            return feature;
        }

        private static SolidWorks.Interop.sldworks.Feature CreateTwistedShank(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry,
            SolidWorks.Interop.sldworks.Feature section)
        {
            // The path sketch is built first, then both sketches are selected with their marks,
            // because the sweep takes its profile and path from the current selection.
            var path = CreateSweepPath(application, model, geometry);
            SelectSweepElements(model, section, path);
            // The twist amount comes from geometry.TwistAngle; a null result is reported as
            // NAILSHANK-002.
            var feature = model.FeatureManager.InsertProtrusionSwept4(
                false, false, 8, false, false, 0, 0,
                false, 0, 0, 0, 0, true, false, true,
                geometry.TwistAngle, true, false, 0, 0);
            if (feature == null)
                throw new System.InvalidOperationException("[NAILSHANK-002] Failed to sweep the twisted nail shank.");
            model.ClearSelection2(true);
            return feature;
        }

        private static SolidWorks.Interop.sldworks.Feature CreateSweepPath(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry)
        {
            var path = NailBuildTools.OpenSketch(model, 0, "ShankPathProfile");
            SolidWorks.Interop.sldworks.SketchSegment line = null;
            // The line is captured from inside the BuildGeometry callback, so it stays null if the
            // callback does not assign it, and the check below turns that into NAILSHANK-003. It
            // runs along the x axis from ShankStart to TipX, which sets the length of the swept
            // shank.
            SketchPrimitiveBuilder.BuildGeometry(model.SketchManager, () =>
            {
                line = model.SketchManager.CreateLine(
                    geometry.ShankStart, 0, 0, geometry.TipX, 0, 0);
            });
            if (line == null)
                throw new System.InvalidOperationException("[NAILSHANK-003] Failed to create the twisted shank sweep path.");
            NailSketchConstraints.ConstrainSweepPath(application, model, line, geometry);
            return NailBuildTools.CloseSketch(model, path);
        }

        private static void SelectSweepElements(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.Feature section,
            SolidWorks.Interop.sldworks.Feature path)
        {
            NailBuildTools.SelectSketch(model, section, SweepProfileMark);
            NailBuildTools.AppendSelection(path, SweepPathMark, "NAILSHANK-004");
        }
        public static void CreateFlutes(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry,
            SolidWorks.Interop.sldworks.Feature axis)
        {
            var cut = CreateFlute(application, model, geometry);
            SketchDefinitionTools.SetFeatureName(model, cut, "FluteCut");
            var pattern = NailBuildTools.PatternAroundAxis(model, cut, axis, geometry.FluteCount);
            SketchDefinitionTools.SetFeatureName(model, pattern, "FlutePattern");
        }

        private static SolidWorks.Interop.sldworks.Feature CreateFlute(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            NailGeometry geometry)
        {
            var path = NailBuildTools.OpenSectionSketch(model, geometry.ShankStart, "FlutePlane", "FluteProfile");
            // The circle centre sits at InscribedRadius from the axis, so the flute reaches
            // FluteRadius below it. Example: InscribedRadius 1.5 and FluteRadius 0.3 span y 1.2 to
            // 1.8.
            var circle = SketchPrimitiveBuilder.CreateCircle(model.SketchManager, 0, geometry.InscribedRadius, geometry.FluteRadius);
            NailSketchConstraints.ConstrainFlute(application, model, circle, geometry);
            var section = NailBuildTools.CloseSketch(model, path);
            NailBuildTools.SelectSketch(model, section, 0);
            // Blind single-direction cut (Sd true, end condition 0) of depth FluteLength from the
            // section plane; only this one flute is cut here, and the rest come from the pattern
            // in CreateFlutes.
            var feature = model.FeatureManager.FeatureCut4(
                true, false, true, 0, 0, geometry.FluteLength, 0,
                false, false, false, false, 0, 0, false, false, false,
                false, false, true, true, false, false, false, 0, 0,
                false, false);
            if (feature == null)
                throw new System.InvalidOperationException("[NAILSHANK-005] Failed to cut the nail shank flute.");
            model.ClearSelection2(true);
            return feature;
        }
    }
}
