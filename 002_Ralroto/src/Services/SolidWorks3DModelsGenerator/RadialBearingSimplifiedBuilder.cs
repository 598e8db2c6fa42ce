/*
 * Builds a simplified radial bearing in an open SolidWorks model: an outline sketch is revolved a
 * full turn into a reference surface about an existing axis feature, and two cross-symbol
 * sketches, on plane indices 0 and 1, become either thin solids or mid-plane surfaces. Each step
 * clears the selection, selects the sketch (and the axis for the revolve), calls a FeatureManager
 * method that acts on that selection, names the new feature and clears the selection again.
 * RadialBearingSketcher draws the sketches and returns them in BearingSectionSketch. Any failed
 * selection or feature throws InvalidOperationException with a coded message.
 */
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class RadialBearingSimplifiedBuilder
    {
        /// <summary>
        /// ExtrudeThinSymbol passes this value both as the extrusion depth and as the wall
        /// thickness.
        /// </summary>
        public const double ThinSolidThickness = 0.00001; // m, 0.01 mm
        private const double SymbolSurfaceDepth = 0.0001; // m, 0.1 mm
        private const int FrontPlaneIndex = 0;
        private const int TopPlaneIndex = 1;
        private const int ProfileSelectionMark = 0;
        /// <summary>
        /// The axis is selected with this mark and the profile with mark 0, so the revolve call can
        /// tell the two selections apart.
        /// </summary>
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// 2π radians, one full 360° turn, so the outline surface closes on itself.
        /// </summary>
        private const double FullRevolution = 2 * System.Math.PI;
        /// <summary>
        /// GetSymbolSurface compares the last added feature's type name against this value.
        /// </summary>
        private const string SurfaceExtrudeTypeName = "ExtruRefSurface";
        private const string IsoStandardName = "Iso";
        private const string GostStandardName = "Gost";
        private const string SolidNameSuffix = "Solid";
        private const string FrontPlaneName = "Front";
        private const string TopPlaneName = "Top";
        private const string ProfileOperation = "Profile";
        private const string ExtrusionOperation = "Extrusion";

        // Reuses a revolve axis that already exists in the opened SolidWorks document.
        public static SolidWorks.Interop.sldworks.Feature BuildOutlineSurface(SolidWorks.Interop.sldworks.SldWorks application, SolidWorks.Interop.sldworks.ModelDoc2 model, RadialBearingGeometry geometry, SolidWorks.Interop.sldworks.Feature bearingAxis)
        {
            BearingSectionSketch section = RadialBearingSketcher.BuildOutlineSection(application, model, geometry);
            SelectOutlineProfile(model, section, bearingAxis);
            // Acts on the profile and axis that SelectOutlineProfile left selected, so the
            // selection must not change between the two calls; a null result means SolidWorks made
            // no feature.
            SolidWorks.Interop.sldworks.Feature feature = model.FeatureManager.InsertRevolvedRefSurface(FullRevolution, false, 0.0, 3);
            if (feature == null) throw new System.InvalidOperationException("[BEARINGSIMPL-003] Failed to revolve the bearing outline surface.");

            SketchDefinitionTools.SetFeatureName(model, feature, "OutlineRevolve");
            // Leaves the selection empty so the next step does not pick up the profile or axis.
            model.ClearSelection2(true);
            return feature;
        }

        // Selects the outline profile together with its existing revolve axis.
        private static void SelectOutlineProfile(SolidWorks.Interop.sldworks.ModelDoc2 model, BearingSectionSketch section, SolidWorks.Interop.sldworks.Feature bearingAxis)
        {
            model.ClearSelection2(true);
            // Append false replaces any selection with the sketch; the axis is then appended, so
            // this order must hold or the profile would be dropped.
            if (!section.SketchFeature.Select2(false, ProfileSelectionMark)) throw new System.InvalidOperationException("[BEARINGSIMPL-001] Failed to select the bearing outline sketch.");
            // A null axis is checked before Select2 so it throws the coded error too.
            if (bearingAxis == null || !bearingAxis.Select2(true, RevolveAxisSelectionMark)) throw new System.InvalidOperationException("[BEARINGSIMPL-002] Failed to select the bearing axis.");
        }

        // Builds both selected symbol extrusions.
        public static SolidWorks.Interop.sldworks.Feature[] BuildSymbols(SolidWorks.Interop.sldworks.SldWorks application, SolidWorks.Interop.sldworks.ModelDoc2 model, RadialBearingGeometry geometry, RadialBearingSymbolCross cross, RadialBearingSymbolStyle style)
        {
            // Front symbol first at plane index 0, then Top at index 1; each call builds its own
            // sketch and extrusion.
            return new[]
            {
                BuildSymbol(application, model, geometry, FrontPlaneIndex, cross, style, GetSymbolName(cross, style, FrontPlaneName)),
                BuildSymbol(application, model, geometry, TopPlaneIndex, cross, style, GetSymbolName(cross, style, TopPlaneName))
            };
        }

        // Returns the stable sketch and extrusion name for a selected symbol plane.
        internal static string GetSymbolName(RadialBearingSymbolCross cross, RadialBearingSymbolStyle style, string planeName)
        {
            // Example: Diagonal with ThinSolid and "Front" gives "SymbolGostSolidFront"; any other
            // cross with any other style and "Top" gives "SymbolIsoTop".
            var line = cross == RadialBearingSymbolCross.Diagonal ? GostStandardName : IsoStandardName;
            var appearance = style == RadialBearingSymbolStyle.ThinSolid ? SolidNameSuffix : "";
            return "Symbol" + line + appearance + planeName;
        }

        // Converts one cross sketch into either a 0.01 mm solid or a surface.
        private static SolidWorks.Interop.sldworks.Feature BuildSymbol(SolidWorks.Interop.sldworks.SldWorks application, SolidWorks.Interop.sldworks.ModelDoc2 model, RadialBearingGeometry geometry, int planeIndex, RadialBearingSymbolCross cross, RadialBearingSymbolStyle style, string symbolName)
        {
            // The sketch is named with the "Profile" suffix and its extrusion with "Extrusion",
            // e.g. "SymbolIsoTopProfile" and "SymbolIsoTopExtrusion".
            BearingSectionSketch section = RadialBearingSketcher.BuildSymbolSection(application, model, geometry, planeIndex, cross, symbolName + ProfileOperation);
            model.ClearSelection2(true);
            if (!section.SketchFeature.Select2(false, ProfileSelectionMark)) throw new System.InvalidOperationException("[BEARINGSIMPL-004] Failed to select the bearing symbol sketch.");

            // Only ThinSolid makes a solid; every other style value makes a surface.
            SolidWorks.Interop.sldworks.Feature feature = style == RadialBearingSymbolStyle.ThinSolid
                ? ExtrudeThinSymbol(model)
                : ExtrudeSymbolSurface(model);
            SketchDefinitionTools.SetFeatureName(model, feature, symbolName + ExtrusionOperation);
            model.ClearSelection2(true);
            return feature;
        }

        // Creates a mid-plane thin solid without starting a new thickness SolidWorks sketch.
        private static SolidWorks.Interop.sldworks.Feature ExtrudeThinSymbol(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            // Mid-plane end condition with a mid-plane thin wall centres the bar on the sketch
            // plane: 0.01 mm deep, 0.005 mm each side, and 0.01 mm thick.
            SolidWorks.Interop.sldworks.Feature feature = model.FeatureManager.FeatureExtrusionThin2(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondMidPlane,
                (int)swEndConditions_e.swEndCondBlind,
                ThinSolidThickness,
                0.0,
                false,
                false,
                false,
                false,
                0.0,
                0.0,
                false,
                false,
                false,
                false,
                false,
                ThinSolidThickness,
                0.0,
                0.0,
                (int)swThinWallType_e.swThinWallMidPlane,
                0,
                false,
                0.0,
                true,
                true,
                0,
                0.0,
                false);
            // A null result means SolidWorks made no thin extrusion from the selected sketch.
            if (feature == null) throw new System.InvalidOperationException("[BEARINGSIMPL-006] Failed to extrude the bearing symbol bars.");
            return feature;
        }

        // Creates an unthickened mid-plane surface without starting another thickness sketch.
        private static SolidWorks.Interop.sldworks.Feature ExtrudeSymbolSurface(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            // The return value is not used here; the new feature is read back with
            // GetLastFeatureAdded. The 0.1 mm mid-plane depth puts 0.05 mm on each side of the
            // sketch plane.
            model.FeatureManager.FeatureExtruRefSurface3(
                true,
                false,
                0,
                0.0,
                (int)swEndConditions_e.swEndCondMidPlane,
                (int)swEndConditions_e.swEndCondBlind,
                SymbolSurfaceDepth,
                0.0,
                false,
                false,
                false,
                false,
                0.0,
                0.0,
                false,
                false,
                false,
                false,
                false,
                false,
                false,
                false);

            return GetSymbolSurface(model);
        }

        // Confirms that SolidWorks produced a surface feature, not another solid extrusion.
        private static SolidWorks.Interop.sldworks.Feature GetSymbolSurface(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            SolidWorks.Interop.sldworks.Feature feature = model.Extension.GetLastFeatureAdded();
            // If the extrusion made nothing, the last feature is an earlier one, such as the
            // symbol sketch, whose type name differs, so the check throws.
            if (feature == null || feature.GetTypeName2() != SurfaceExtrudeTypeName) throw new System.InvalidOperationException("[BEARINGSIMPL-005] Failed to extrude the bearing symbol surface.");

            return feature;
        }
    }

    /// <summary>
    /// Carries a sketch built by RadialBearingSketcher: the sketch feature that gets selected for
    /// the revolve or extrusion, and a sketch segment for the axis of revolution.
    /// </summary>
    internal sealed class BearingSectionSketch
    {
        public SolidWorks.Interop.sldworks.Feature SketchFeature { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RevolutionAxis { get; set; }
    }
}
