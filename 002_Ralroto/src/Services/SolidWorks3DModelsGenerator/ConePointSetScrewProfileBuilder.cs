/*
 * Draws the cone-point set screw half-profile inside the shared SetScrewSketchTools sketch flow.
 * That flow calls CreateProfileGeometry to draw and AddProfileDimensions to dimension. The socket
 * end comes from the shared tools; this class adds the cone, an optional tip face, the line along
 * the axis and the revolution axis.
 */
using SolidWorks.Interop.sldworks;
using System.Linq;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds the half-profile for a socket set screw with a cone point.
    /// </summary>
    internal static class ConePointSetScrewProfileBuilder
    {
        /// <summary>
        /// "dp" is added only when the tip is flat. This mirrors the TipFace branch in
        /// AddProfileDimensions, which dimensions the tip only in that case.
        /// </summary>
        internal static string[] GetDimensionNames(bool hasPointFlat)
        {
            return hasPointFlat
                ? SetScrewSketchTools.CommonDimensionNames.Concat(new[] { "dp" }).ToArray()
                : SetScrewSketchTools.CommonDimensionNames.ToArray();
        }

        public static SetScrewProfile CreateProfileSketch(
            SldWorks application, ModelDoc2 model, ConePointSetScrewGeometry geometry)
        {
            return SetScrewSketchTools.CreateProfileSketch(application, model,
                sketchManager => CreateProfileGeometry(sketchManager, geometry),
                profile => AddProfileDimensions(model, profile, geometry));
        }

        private static SetScrewProfile CreateProfileGeometry(
            SketchManager sketchManager, ConePointSetScrewGeometry geometry)
        {
            double screwLength = geometry.ScrewLength;
            SetScrewProfile profile = SetScrewSketchTools.CreateSocketEnd(sketchManager, geometry);
            // The cone runs from full radius at PointStartX to the tip radius at the screw end.
            // With no flat, PointRadius is 0, so the cone itself ends on the axis at (ScrewLength,
            // 0).
            profile.PointCone = SetScrewSketchTools.CreateLine(sketchManager, geometry.PointStartX,
                geometry.Radius, screwLength, geometry.PointRadius);
            // TipFace stays null for a sharp point; BaseLine then starts at the cone's end point,
            // and the contour still closes.
            profile.TipFace = geometry.HasPointFlat
                ? SetScrewSketchTools.CreateLine(sketchManager, screwLength, geometry.PointRadius,
                    screwLength, 0)
                : null;
            // Runs along the axis from the screw end back to the origin, closing the region to be
            // revolved.
            profile.BaseLine = SetScrewSketchTools.CreateLine(
                sketchManager, screwLength, 0, 0, 0);
            profile.Axis = SetScrewSketchTools.CreateRevolutionAxis(sketchManager, geometry);
            return profile;
        }

        private static void AddProfileDimensions(ModelDoc2 model, SetScrewProfile profile,
            ConePointSetScrewGeometry geometry)
        {
            SetScrewSketchTools.AddScrewLengthDimension(model, profile, geometry);
            SetScrewSketchTools.AddSocketEndDimensions(model, profile, geometry);
            SetScrewSketchTools.AddPointConeAngleDimension(model, profile, geometry,
                geometry.PointAngleDegrees);
            if (profile.TipFace != null)
                SetScrewSketchTools.AddTipFaceDimension(model, profile, geometry,
                    geometry.PointRadius);
        }
    }
}
