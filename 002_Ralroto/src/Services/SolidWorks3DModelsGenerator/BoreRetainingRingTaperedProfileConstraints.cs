/*
 * Turns a tapered bore retaining ring profile that has already been drawn into a constrained,
 * dimensioned sketch. AddRelations joins the contour segments, fixes the arc centres to the sketch
 * origin, then adds radial, perpendicular, tangent, equal, same-height and back-width relations
 * between the named sketch segments. AddDimensions places the rim dimensions first and then the
 * lug dimensions, taking every text position from a BoreRetainingRingTaperedGeometry. Both methods
 * work on the same ModelDoc2 and the same profile object.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class BoreRetainingRingTaperedProfileConstraints
    {
        /// <summary>
        /// Lists eight dimension names; all but "b" are passed here as explicit names to the
        /// dimension calls below.
        /// </summary>
        internal static readonly string[] DimensionNames = new[]
        {
            "d3", "InnerRadius", "b", "a", "GapWidth",
            "LugInnerEdgeLength", "LugTipRadius", "LugRootRadius"
        };
        /// <summary>
        /// Adds relations in a fixed order: it connects the contour first, so later relations act
        /// on joined segments, then anchors centres, lug edges, tangencies, mirror equalities, gap
        /// height and back width.
        /// </summary>
        public static void AddRelations(ModelDoc2 model, BoreRetainingRingTaperedProfile profile)
        {
            // A null profile stops the sketch at once with a coded error instead of failing inside
            // the first relation call.
            if (profile == null) throw new System.InvalidOperationException("[BORETAPPROF-001] Bore retaining ring profile geometry was not created.");
            ShaftRetainingRingSketchTools.ConnectSegments(model, profile.GetContour());
            AnchorCircleCenters(model, profile); AddLugEdgeRelations(model, profile);
            AddTangencyRelations(model, profile); AddEqualRelations(model, profile);
            // Keeps the left gap edge start and the right gap edge end at the same height, which
            // keeps the gap level across the ring.
            ShaftRetainingRingSketchTools.AddSameHeight(model, ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftGapEdge), ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightGapEdge));
            ShaftRetainingRingSketchTools.AddBackWidthRelations(model, profile.BackWidthLine, profile.InnerArc, profile.OuterArc);
        }
        /// <summary>
        /// Fixes the outer arc centre on the origin and puts the inner arc centre on a vertical
        /// line through the origin, so the inner arc can only shift up or down relative to the
        /// outer arc.
        /// </summary>
        private static void AnchorCircleCenters(ModelDoc2 model, BoreRetainingRingTaperedProfile profile)
        {
            SketchConstraintBuilder.AddOriginRelation(model, ShaftRetainingRingSketchTools.GetArcCenter(profile.OuterArc));
            SketchConstraintBuilder.AddPointPairRelation(model, ShaftRetainingRingSketchTools.GetArcCenter(profile.InnerArc), SketchOriginSelector.GetOriginPoint(model), "sgVERTICAL2D");
        }
        private static void AddLugEdgeRelations(ModelDoc2 model, BoreRetainingRingTaperedProfile profile)
        {
            // Both gap edges get a radial relation, and each lug inner edge is set perpendicular
            // to its own gap edge.
            BoreRetainingRingSketchTools.AddRadialRelation(model, profile.LeftGapEdge); BoreRetainingRingSketchTools.AddRadialRelation(model, profile.RightGapEdge);
            BoreRetainingRingSketchTools.AddPerpendicular(model, profile.LeftInnerEdge, profile.LeftGapEdge);
            BoreRetainingRingSketchTools.AddPerpendicular(model, profile.RightInnerEdge, profile.RightGapEdge);
        }
        /// <summary>
        /// Builds one tangent chain on each side, running inner edge, tip arc, root arc, inner arc,
        /// so the lug contour has no corners where these pieces meet.
        /// </summary>
        private static void AddTangencyRelations(ModelDoc2 model, BoreRetainingRingTaperedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftTipArc, profile.LeftInnerEdge);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftTipArc, profile.LeftRootArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftRootArc, profile.InnerArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightRootArc, profile.InnerArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightRootArc, profile.RightTipArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightTipArc, profile.RightInnerEdge);
        }
        /// <summary>
        /// The right lug copies each left-lug size, so dimensioning only the left side fixes both
        /// lugs.
        /// </summary>
        private static void AddEqualRelations(ModelDoc2 model, BoreRetainingRingTaperedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightGapEdge, profile.LeftGapEdge);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightInnerEdge, profile.LeftInnerEdge);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightTipArc, profile.LeftTipArc);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightRootArc, profile.LeftRootArc);
        }
        public static void AddDimensions(ModelDoc2 model, BoreRetainingRingTaperedProfile profile, BoreRetainingRingTaperedGeometry geometry)
        {
            AddRimDimensions(model, profile, geometry); AddLugDimensions(model, profile, geometry);
        }
        private static void AddRimDimensions(ModelDoc2 model, BoreRetainingRingTaperedProfile profile, BoreRetainingRingTaperedGeometry geometry)
        {
            // Text positions scale with the ring size; with OuterRadius 0.05 the d3 text sits at
            // (0.04, 0.045).
            SketchConstraintBuilder.AddDiameterDimension(model, profile.OuterArc, geometry.OuterRadius * 0.8, geometry.OuterRadius * 0.9, "d3");
            SketchConstraintBuilder.AddRadialDimension(model, profile.InnerArc, -geometry.InnerRadius * 0.5, geometry.InnerRadius * 0.3, "InnerRadius");
            // The back width text is placed at x = 0.25·OuterRadius, y = OuterRadius −
            // BackWidth/2; for example 0.05 − 0.004/2 = 0.048.
            ShaftRetainingRingSketchTools.AddBackWidthDimension(model, profile.BackWidthLine, geometry.OuterRadius * 0.25, geometry.OuterRadius - geometry.BackWidth / 2.0);
        }
        private static void AddLugDimensions(ModelDoc2 model, BoreRetainingRingTaperedProfile profile, BoreRetainingRingTaperedGeometry geometry)
        {
            // The geometry stores lug corner coordinates with positive X, and negating X gives the
            // matching points on the left lug, the one that gets the dimensions.
            double[] outerPoint = new[] { -geometry.OuterCornerX, geometry.OuterCornerY };
            double[] innerPoint = new[] { -geometry.InnerCornerX, geometry.InnerCornerY };
            double[] endPoint = new[] { -geometry.EdgeEndX, geometry.EdgeEndY };
            double offset = geometry.LugRadialWidth;
            // Both aligned dimensions are pushed out by the lug radial width in the negative
            // direction.
            BoreRetainingRingSketchTools.AddAlignedLengthDimension(model, profile.LeftGapEdge, outerPoint, innerPoint, -offset, "a");
            BoreRetainingRingSketchTools.AddAlignedLengthDimension(model, profile.LeftInnerEdge, innerPoint, endPoint, -offset, "LugInnerEdgeLength");
            // GapWidth measures from the left gap edge start to the right gap edge end and is
            // placed at x = 0 below the ring; with OuterRadius 0.05 its text sits at y = −0.0575.
            SketchConstraintBuilder.AddPointDistanceDimension(model, ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftGapEdge), ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightGapEdge), true, 0.0, -geometry.OuterRadius * 1.15, "GapWidth");
            // The tip radius text sits two tip radii beyond the tip centre; the root radius text
            // sits 1.5 root radii above the root centre.
            SketchConstraintBuilder.AddRadialDimension(model, profile.LeftTipArc, -(geometry.TipCenterX + geometry.LugTipRadius * 2.0), geometry.TipCenterY + geometry.LugTipRadius * 2.0, "LugTipRadius");
            SketchConstraintBuilder.AddRadialDimension(model, profile.LeftRootArc, -geometry.RootCenterX, geometry.RootCenterY + geometry.LugRootRadius * 1.5, "LugRootRadius");
        }
    }
}
