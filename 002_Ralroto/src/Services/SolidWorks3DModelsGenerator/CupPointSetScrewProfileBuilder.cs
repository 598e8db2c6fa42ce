/*
 * Draws the cup-point half-profile inside the shared SetScrewSketchTools sketch flow. The order is
 * the socket end, the 90° edge chamfer to the tip rim, the cup cone from the rim down to its apex
 * on the axis, and the axis line back to the origin. The dimensions add dp and CupAngle to the
 * shared set.
 */
using SolidWorks.Interop.sldworks;
using System.Linq;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds the half-profile for a cup point.
    /// </summary>
    internal static class CupPointSetScrewProfileBuilder
    {
        /// <summary>
        /// Shared names plus "dp" and "CupAngle", which are the two extra dimensions
        /// AddProfileDimensions creates.
        /// </summary>
        internal static readonly string[] DimensionNames =
            SetScrewSketchTools.CommonDimensionNames.Concat(new[] { "dp", "CupAngle" }).ToArray();

        public static SetScrewProfile CreateProfileSketch(
            SldWorks application, ModelDoc2 model, CupPointSetScrewGeometry geometry)
        {
            return SetScrewSketchTools.CreateProfileSketch(application, model,
                sketchManager => CreateProfileGeometry(sketchManager, geometry),
                profile => AddProfileDimensions(model, profile, geometry));
        }

        private static SetScrewProfile CreateProfileGeometry(
            SketchManager sketchManager, CupPointSetScrewGeometry geometry)
        {
            double screwLength = geometry.ScrewLength;
            double cupApexX = geometry.CupApexX;
            SetScrewProfile profile = SetScrewSketchTools.CreateSocketEnd(sketchManager, geometry);
            profile.PointCone = SetScrewSketchTools.CreateLine(sketchManager, geometry.PointStartX,
                geometry.Radius, screwLength, geometry.PointRadius);
            // The cup cone goes from the rim at (ScrewLength, PointRadius) to the apex at
            // (CupApexX, 0). BaseLine continues from that apex, so the axis line is shorter than
            // ScrewLength by CupDepth.
            profile.CupCone = SetScrewSketchTools.CreateLine(
                sketchManager, screwLength, geometry.PointRadius, cupApexX, 0);
            profile.BaseLine = SetScrewSketchTools.CreateLine(
                sketchManager, cupApexX, 0, 0, 0);
            profile.Axis = SetScrewSketchTools.CreateRevolutionAxis(sketchManager, geometry);
            return profile;
        }

        private static void AddProfileDimensions(ModelDoc2 model, SetScrewProfile profile,
            CupPointSetScrewGeometry geometry)
        {
            // This one CupCone sketch point anchors both the overall length l, measured from the
            // socket center, and the point diameter dp about the axis.
            SketchPoint cupApex = SketchConstraintBuilder.GetSegmentPoint(profile.CupCone, true);
            double screwLength = geometry.ScrewLength;
            double radius = geometry.Radius;

            SketchConstraintBuilder.AddPointDistanceDimension(
                model, SetScrewSketchTools.GetSocketCenter(profile), cupApex, true,
                screwLength / 2d, -radius * 0.6, "l");
            SetScrewSketchTools.AddSocketEndDimensions(model, profile, geometry);
            SetScrewSketchTools.AddPointConeAngleDimension(model, profile, geometry, 90d);
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model, cupApex, profile.Axis,
                new[] { screwLength + radius * 0.4, geometry.PointRadius / 2d, 0 },
                "dp");
            // CupAngle is measured between the cup cone and the axis line where they meet at the
            // apex.
            SetScrewSketchTools.AddAngleDimension(model, profile.CupCone, profile.BaseLine,
                geometry.CupApexX, 0, 30d, geometry.CupDepth * 0.5, "CupAngle");
        }
    }
}
