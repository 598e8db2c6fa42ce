/*
 * Cuts eye material away at the seat, using a rectangle sketch on the front plane, and does
 * nothing when geometry.RequiresSeatTrim is false. The rectangle extent is twice EyeOuterRadius,
 * the eye's outer diameter. The sketch is made, selected on its own, cut through with FeatureCut4
 * and named SeatTrimCut, and the selection is cleared at the end.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Removes eye material below the seating plane for eye bolts that require it.
    /// </summary>
    internal static partial class LiftingEyeBoltSeatTrimmer
    {
        /// <summary>
        /// Index of the front plane passed to ReferencePlaneSelector, the same plane the eye
        /// section is sketched on.
        /// </summary>
        private const int FrontPlaneIndex = 0;

        /// <summary>
        /// Trims the generated eye solid at the seating plane using a rectangle sketch.
        /// </summary>
        public static void TrimEyeBelowSeat(
            SldWorks application,
            ModelDoc2 model,
            LiftingEyeBoltGeometry geometry)
        {
            if (!geometry.RequiresSeatTrim)
            {
                return;
            }

            Feature cutSketch = CreateCutSketch(application, model, geometry.EyeOuterRadius * 2d);
            model.ClearSelection2(true);

            // The cut uses the current selection, so the sketch must be the only item selected.
            if (!cutSketch.Select2(false, 0))
            {
                throw new System.InvalidOperationException(
                    "[EYEBOLTSEAT-001] Failed to select the seating plane cut sketch.");
            }

            // Double-ended cut with both end conditions set to 1 (through all), so the rectangle
            // removes material on both sides of the sketch plane.
            Feature cutFeature = model.FeatureManager.FeatureCut4(
                false,
                false,
                false,
                1,
                1,
                0d,
                0d,
                false,
                false,
                false,
                false,
                0d,
                0d,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                0,
                0d,
                false,
                false);

            if (cutFeature == null)
            {
                throw new System.InvalidOperationException(
                    "[EYEBOLTSEAT-002] Failed to trim the eye at the seating plane.");
            }

            SketchDefinitionTools.SetFeatureName(model, cutFeature, "SeatTrimCut");

            model.ClearSelection2(true);
        }
    }
}
