/*
 * Builds the revolve profile of a hex head bolt whose shank radius differs from a separate thread
 * cylinder, and reuses the shared hex-head builder for the head, the under-head part, the base
 * line and the axis. CreateProfileSketch gives the shared builder three callbacks: one draws the
 * contour, one adds relations and one adds dimensions. Each callback first takes the shared part
 * and then adds the thread cylinder and run-out pieces. The three extra names in DimensionNames,
 * d, b and x, match the three extra dimensions that AddProfileDimensions adds.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using global::SolidWorks.Interop.sldworks;
    using global::SolidWorks.Interop.swconst;
    using System.Linq;
    using Models.StandardProducts;

    /// <summary>
    /// Builds the complete reduced-shank construct cut profile: base line, closed contour,
    /// construction axis and all sketch definition constraints.
    /// </summary>
    internal static class ReducedShankHexHeadBoltProfileBuilder
    {
        /// <summary>
        /// Dimension names of the successfully built profile.
        /// </summary>
        internal static readonly string[] DimensionNames =
            HexHeadFastenerProfileBuilder.GetDimensionNames(true)
                .Concat(new[] { "d", "b", "x" }).ToArray();

        /// <summary>
        /// Creates and fully dimensions the reduced-shank profile.
        /// </summary>
        /// <param name="application">Live SolidWorks application.</param>
        /// <param name="model">Temporary construct-cut part.</param>
        /// <param name="geometry">Validated reduced-shank head geometry.</param>
        /// <returns>Created SolidWorks sketch primitives.</returns>
        public static ReducedShankRevolveProfile CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            ReducedShankHexHeadBoltGeometry geometry)
        {
            return HexHeadFastenerProfileBuilder.CreateProfileSketch(
                application,
                model,
                sketchManager => CreateProfileGeometry(sketchManager, geometry),
                profile => AddProfileRelations(model, profile),
                profile => AddProfileDimensions(model, profile, geometry));
        }

        /// <summary>
        /// Creates the contour from the shared underhead part and the explicitly modelled
        /// intermediate thread cylinder up to the thread start.
        /// </summary>
        /// <param name="sketchManager">Active sketch manager.</param>
        /// <param name="geometry">Validated reduced-shank geometry.</param>
        /// <returns>Created SolidWorks line primitives.</returns>
        private static ReducedShankRevolveProfile CreateProfileGeometry(
            SketchManager sketchManager,
            ReducedShankHexHeadBoltGeometry geometry)
        {
            var fastener = geometry.Fastener;
            var totalLength = fastener.TotalLength;
            var threadRadius = geometry.ThreadRadius;
            var shankRadius = fastener.ShankRadius;

            // The outline starts at the free end and sits between the axis (y = 0) and the radii.
            // The end face rises at x = TotalLength to the thread radius, the thread cylinder runs
            // back to ThreadStart, the run-out joins the thread radius to the shank radius at
            // ShankEnd, and the shank continues at shank radius to ShankStart.
            var profile = new ReducedShankRevolveProfile
            {
                EndFace = CreateLine(sketchManager, totalLength, 0, totalLength, threadRadius),
                ThreadCylinder = CreateLine(sketchManager, totalLength, threadRadius, geometry.ThreadStart, threadRadius),
                RunOut = CreateLine(sketchManager, geometry.ThreadStart, threadRadius, geometry.ShankEnd, shankRadius),
                Shank = CreateLine(sketchManager, geometry.ShankEnd, shankRadius, fastener.ShankStart, shankRadius)
            };
            // The under-head and head segments are filled into the same profile object by the
            // shared helper.
            HexHeadFastenerProfileBuilder.SetHeadSegments(sketchManager, fastener, profile);
            // The base line lies on y = 0 from x = 0 to the end face, along the axis side of the
            // outline.
            profile.BaseLine = CreateLine(sketchManager, 0, 0, totalLength, 0);
            profile.Axis = HexHeadFastenerProfileBuilder.CreateRevolutionAxis(sketchManager, fastener);
            return profile;
        }


        private static SketchSegment CreateLine(
            SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            // Forwards the same coordinates unchanged to the shared line helper.
            return HexHeadFastenerProfileBuilder.CreateLine(
                sketchManager, startX, startY, endX, endY);
        }

        private static void AddProfileRelations(ModelDoc2 model, ReducedShankRevolveProfile profile)
        {
            HexHeadFastenerProfileBuilder.AddProfileRelations(model, profile);
            // The shared relations come first; then one more relation is placed on the thread
            // cylinder, the segment this variant adds.
            HexHeadFastenerProfileBuilder.AddSegmentRelation(model, profile.ThreadCylinder, true);
        }

        private static void AddProfileDimensions(
            ModelDoc2 model,
            ReducedShankRevolveProfile profile,
            ReducedShankHexHeadBoltGeometry geometry)
        {
            var fastener = geometry.Fastener;
            HexHeadFastenerProfileBuilder.AddProfileDimensions(model, profile, fastener);
            // d measures the thread cylinder against the revolve axis. Its text sits half way
            // along the nominal thread length and at half the thread radius, e.g. TotalLength 60,
            // ThreadLength 20 and ThreadRadius 5 place it at (50, 2.5).
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.ThreadCylinder,
                profile.Axis,
                new[] { fastener.TotalLength - fastener.ThreadLength / 2.0, geometry.ThreadRadius / 2.0, 0.0 },
                "d");
            // b is the length of the thread cylinder, with its text at 1.6 times the thread radius
            // above the axis.
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.ThreadCylinder,
                true,
                fastener.TotalLength - fastener.ThreadLength / 2.0,
                geometry.ThreadRadius * 1.6,
                "b");
            // x spans the two end points of the run-out segment, and its text is centred on the
            // run-out at ShankEnd + RunOutLength / 2.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.RunOut, true),
                SketchConstraintBuilder.GetSegmentPoint(profile.RunOut, false),
                true,
                geometry.ShankEnd + geometry.RunOutLength / 2.0,
                geometry.ThreadRadius * 1.6,
                "x");
        }
    }

    /// <summary>
    /// Revolve profile of a hex head bolt with a reduced shank and a separate thread cylinder.
    /// </summary>
    internal sealed class ReducedShankRevolveProfile : HexHeadFastenerRevolveProfile
    {
        public SketchSegment ThreadCylinder { get; set; }
        public SketchSegment RunOut { get; set; }

        /// <summary>
        /// Ten segments in outline order: from the end face along thread, run-out and shank,
        /// through the under-head and head segments, and back along the base line. The revolve axis
        /// is not part of it.
        /// </summary>
        public override SketchSegment[] GetContour()
        {
            return new[]
            {
                EndFace, ThreadCylinder, RunOut, Shank, UnderHeadArc, UnderHeadFace,
                HeadOuter, HeadChamfer, HeadFace, BaseLine
            };
        }
    }

}
