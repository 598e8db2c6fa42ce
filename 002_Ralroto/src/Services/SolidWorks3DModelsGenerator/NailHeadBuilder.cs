using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds the nail head at the origin, the head top on the Right plane and the head running
    /// along +X to the shank start: round heads are revolved from their half section, oval heads
    /// are extruded from an ellipse.
    /// </summary>
    internal static class NailHeadBuilder
    {
        public static void CreateHead(SldWorks application, ModelDoc2 model, NailGeometry geometry)
        {
            if (geometry.HasOvalHead)
            {
                CreateOvalHead(application, model, geometry);
                return;
            }

            string sketchName = InternalThreadPinSketchTools.OpenFrontSketch(model, "HeadProfile");
            SketchSegment[] contour = SketchPrimitiveBuilder.CreateClosedProfile(model.SketchManager, GetProfilePoints(geometry));
            SketchSegment axis = null;
            SketchPrimitiveBuilder.BuildGeometry(model.SketchManager, () =>
                axis = InternalThreadPinSketchTools.CreateRevolutionAxis(model.SketchManager, geometry.HeadRadius));
            NailSketchConstraints.ConnectContour(model, contour);
            // A cup head's top is recessed, so only the other profiles start at the origin.
            if (GetProfileShape(geometry) != NailHeadProfileShape.Cup)
                SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(contour[0], true));
            SketchConstraintBuilder.AddOriginRelation(model, SketchConstraintBuilder.GetSegmentPoint(axis, false));
            SketchConstraintBuilder.AddSegmentRelation(model, axis, "sgHORIZONTAL2D");
            InternalThreadPinSketchTools.Revolve(model, InternalThreadPinSketchTools.CloseSketch(model, sketchName, axis), false, "HeadRevolve");
        }

        internal static NailHeadProfileShape GetProfileShape(NailGeometry geometry)
        {
            switch (geometry.HeadForm)
            {
                case NailHeadForm.Countersunk:
                    return NailHeadProfileShape.Cone;
                case NailHeadForm.Cup:
                    return NailHeadProfileShape.Cup;
                case NailHeadForm.LostRound:
                    return geometry.IsGrooved ? NailHeadProfileShape.Cone : NailHeadProfileShape.RoundUpset;
                case NailHeadForm.Spring:
                    return NailHeadProfileShape.Spring;
                case NailHeadForm.Washer:
                    return NailHeadProfileShape.Washer;
                default:
                    return NailHeadProfileShape.Disc;
            }
        }

        /// <summary>
        /// The half section as a closed polygon starting on the axis at the head top, in sketch
        /// coordinates (x along the nail, y radial). A round upset is drawn as its chord polygon.
        /// </summary>
        internal static double[][] GetProfilePoints(NailGeometry geometry)
        {
            double height = geometry.HeadHeight;
            double radius = geometry.HeadRadius;
            double shank = geometry.CircumscribedRadius;
            switch (GetProfileShape(geometry))
            {
                case NailHeadProfileShape.Cone:
                    return new[] { P(0, 0), P(0, radius), P(height, shank), P(height, 0) };
                case NailHeadProfileShape.Cup:
                    return new[] { P(geometry.CupRecessDepth, 0), P(0, geometry.CupRecessRadius), P(0, radius), P(height, shank), P(height, 0) };
                case NailHeadProfileShape.RoundUpset:
                    return new[] { P(0, 0), P(0, shank), P(height / 2, radius), P(height, shank), P(height, 0) };
                case NailHeadProfileShape.Spring:
                    // The plate sits under the dome, so the shank starts at the plate thickness.
                    return new[] { P(0, 0), P(0, shank), P(geometry.SpringHeadRise, radius), P(height, radius), P(height, 0) };
                case NailHeadProfileShape.Washer:
                    double cap = geometry.WasherCapHeight;
                    return new[] { P(0, 0), P(0, Math.Min(shank * 2, radius)), P(cap, radius), P(height, radius), P(height, 0) };
                default:
                    return new[] { P(0, 0), P(0, radius), P(height, radius), P(height, 0) };
            }
        }

        private static void CreateOvalHead(SldWorks application, ModelDoc2 model, NailGeometry geometry)
        {
            string sketchName = NailBuildTools.OpenSketch(model, NailBuildTools.RightPlaneIndex, "HeadProfile");
            SketchSegment ellipse = SketchPrimitiveBuilder.CreateEllipse(model.SketchManager, 0, 0, geometry.HeadDiameterMajor / 2, geometry.HeadRadius);
            NailSketchConstraints.ConstrainOvalSection(application, model, ellipse, 0,
                StandardDimensionNames.Nails.HeadMajorDiameter, StandardDimensionNames.NailHeadDiameter);
            Feature sketch = NailBuildTools.CloseSketch(model, sketchName);
            NailBuildTools.SelectSketch(model, sketch, 0);
            Feature feature = model.FeatureManager.FeatureExtrusion2(
                true, false, NailBuildTools.ReverseBossAlongShank, 0, 0, geometry.HeadHeight, 0,
                false, false, false, false, 0, 0, false, false,
                false, false, true, true, true, 0, 0, false);
            if (feature == null)
                throw new InvalidOperationException("[NAILHEAD-001] Failed to extrude the nail head.");
            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, feature, "HeadExtrusion");
        }

        private static double[] P(double x, double y)
        {
            return new[] { x, y };
        }
    }
}
