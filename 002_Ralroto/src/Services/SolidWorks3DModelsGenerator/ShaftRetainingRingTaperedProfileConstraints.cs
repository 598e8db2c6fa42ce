/*
 * Constrains the tapered retaining ring profile after the builder has drawn it. AddRelations must
 * run first: it joins the outline, anchors the arc centres, sets horizontal, vertical, tangent and
 * equal relations, and ties the back-width line to both rim arcs. AddDimensions then sizes the
 * inner diameter, outer radius and back width, and sizes only the left lug. Equal relations carry
 * the left lug's sizes to the right lug, so the ring stays symmetric with no right-side
 * dimensions.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class ShaftRetainingRingTaperedProfileConstraints
    {
        /// <summary>
        /// Seven of these names are passed literally to the dimension calls below, so renaming one
        /// means changing both places.
        /// </summary>
        internal static readonly string[] DimensionNames = new string[] { "d3", "OuterRadius", "b", "a", "GapWidth", "LugBottomLength", "LugTipRadius", "LugRootRadius" };

        public static void AddRelations(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile)
        {
            // A null profile means the geometry delegate in the builder never ran.
            if (profile == null)
            {
                throw new InvalidOperationException("[TAPEREDPROF-001] Shaft retaining ring profile geometry was not created.");
            }
            // Joins each contour segment to its neighbour. This works because the builder drew
            // neighbouring end points at identical coordinates.
            ShaftRetainingRingSketchTools.ConnectSegments(model, profile.GetContour());
            AnchorCircleCenters(model, profile);
            AddOrientationRelations(model, profile);
            AddTangencyRelations(model, profile);
            AddEqualRelations(model, profile);
            // Keeps the two inner corners, both drawn at y = -InnerCornerHeight, level with each
            // other. Together with the equal gap edges, this keeps the inner arc's end points
            // mirrored.
            ShaftRetainingRingSketchTools.AddSameHeight(
                model,
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftGapEdge),
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightGapEdge));
            ShaftRetainingRingSketchTools.AddBackWidthRelations(model, profile.BackWidthLine, profile.InnerArc, profile.OuterArc);
        }

        /// <summary>
        /// The inner arc's centre is pinned to the origin, while the outer arc's centre is only
        /// aligned vertically with it. This leaves the outer centre's height free for the radius
        /// and back-width dimensions to set.
        /// </summary>
        private static void AnchorCircleCenters(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile)
        {
            SketchConstraintBuilder.AddOriginRelation(model, ShaftRetainingRingSketchTools.GetArcCenter(profile.InnerArc));
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                ShaftRetainingRingSketchTools.GetArcCenter(profile.OuterArc),
                SketchOriginSelector.GetOriginPoint(model),
                "sgVERTICAL2D");
        }

        private static void AddOrientationRelations(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddOrientation(model, profile.LeftGapEdge, "sgVERTICAL2D");
            ShaftRetainingRingSketchTools.AddOrientation(model, profile.RightGapEdge, "sgVERTICAL2D");
            ShaftRetainingRingSketchTools.AddOrientation(model, profile.LeftBottomEdge, "sgHORIZONTAL2D");
            ShaftRetainingRingSketchTools.AddOrientation(model, profile.RightBottomEdge, "sgHORIZONTAL2D");
        }

        /// <summary>
        /// Each side gets a smooth chain from the bottom edge through the tip arc and root arc into
        /// the rim. The corner between the gap edge and the bottom edge gets no tangency and stays
        /// sharp.
        /// </summary>
        private static void AddTangencyRelations(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftTipArc, profile.LeftBottomEdge);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftTipArc, profile.LeftRootArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftRootArc, profile.OuterArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightRootArc, profile.OuterArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightRootArc, profile.RightTipArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightTipArc, profile.RightBottomEdge);
        }

        /// <summary>
        /// These equal relations copy the left lug's sizes to the right lug, which is why
        /// AddLugDimensions dimensions only the left side.
        /// </summary>
        private static void AddEqualRelations(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightGapEdge, profile.LeftGapEdge);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightBottomEdge, profile.LeftBottomEdge);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightTipArc, profile.LeftTipArc);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightRootArc, profile.LeftRootArc);
        }

        public static void AddDimensions(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile, ShaftRetainingRingTaperedGeometry geometry)
        {
            AddRimDimensions(model, profile, geometry);
            AddLugDimensions(model, profile, geometry);
        }

        /// <summary>
        /// Placement coordinates scale with the ring. For example, with InnerRadius 10 the d3
        /// diameter is placed at (4.5, 4.5).
        /// </summary>
        private static void AddRimDimensions(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile, ShaftRetainingRingTaperedGeometry geometry)
        {
            SketchConstraintBuilder.AddDiameterDimension(
                model,
                profile.InnerArc,
                geometry.InnerRadius * 0.45,
                geometry.InnerRadius * 0.45,
                "d3");
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.OuterArc,
                -geometry.OuterRadius * 0.80,
                geometry.OuterRadius * 1.10,
                "OuterRadius");
            ShaftRetainingRingSketchTools.AddBackWidthDimension(
                model,
                profile.BackWidthLine,
                geometry.InnerRadius * 0.25,
                geometry.InnerRadius + geometry.BackWidth / 2.0);
        }

        /// <summary>
        /// Only left-side segments are dimensioned; the right side follows through
        /// AddEqualRelations. Placements scale with the geometry: with LugBottomDepth 5, GapWidth
        /// is placed at y = -6 and LugBottomLength at y = -6.5.
        /// </summary>
        private static void AddLugDimensions(ModelDoc2 model, ShaftRetainingRingTaperedProfile profile, ShaftRetainingRingTaperedGeometry geometry)
        {
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.LeftGapEdge,
                false,
                -geometry.LugFarX * 1.80,
                -(geometry.InnerCornerHeight + geometry.LugRadialWidth / 2.0),
                "a");
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.LeftGapEdge,
                profile.RightGapEdge,
                true,
                0.0,
                -geometry.LugBottomDepth * 1.20,
                "GapWidth");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.LeftBottomEdge,
                true,
                -(geometry.HalfGap + geometry.LugBottomLength / 2.0),
                -geometry.LugBottomDepth * 1.30,
                "LugBottomLength");
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.LeftTipArc,
                -geometry.LugFarX * 1.40,
                -geometry.LugBottomDepth * 1.10,
                "LugTipRadius");
            // The root radius label sits level with the root arc centre, 1.5 radii further left of
            // it.
            SketchConstraintBuilder.AddRadialDimension(
                model,
                profile.LeftRootArc,
                -(geometry.RootCenterX + geometry.LugRootRadius * 1.50),
                geometry.RootCenterY,
                "LugRootRadius");
        }
    }
}
