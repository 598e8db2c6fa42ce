/*
 * Holds the sketch segments of the stepped bore ring outline and adds the sketch relations and
 * dimensions that fix them. The builder fills a BoreRetainingRingSteppedProfile with fourteen
 * chained contour segments and a separate back width line. It then calls AddRelations and, after
 * that, AddDimensions. The three getters return fixed groups of those segments for the relation
 * steps. AddRelations connects the contour first, then anchors arc centers, orients edges and adds
 * tangent, equal and same-height relations. Every later dimension is placed on the left side or on
 * shared geometry only.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    /// <summary>
    /// The two-level bore thin sector's BodyProfile: the segments of its
    /// closed contour, from the left gap edge round the lugs, the thin rim
    /// arcs, the steps and the back arc to the outer arc, plus the back width
    /// line.
    /// </summary>
    internal sealed class BoreRetainingRingSteppedProfile
    {
        /// <summary>
        /// Null until the builder assigns it after closing the sketch, so it is still unset while
        /// the relations and dimensions are being added.
        /// </summary>
        public SolidWorks.Interop.sldworks.Feature SketchFeature { get; set; }
        /// <summary>
        /// Drawn from the left outer corner to the left inner corner. Its start point is the one
        /// that AddSymmetryRelations and the GapWidth dimension pair with the end of RightGapEdge.
        /// </summary>
        public SolidWorks.Interop.sldworks.SketchSegment LeftGapEdge { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftLugArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftFarEdge { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftRootArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftThinArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment LeftStep { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment BackArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightStep { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightThinArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightRootArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightFarEdge { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightLugArc { get; set; }
        public SolidWorks.Interop.sldworks.SketchSegment RightGapEdge { get; set; }
        /// <summary>
        /// The only contour segment drawn with direction 1. It runs from the right outer corner to
        /// the left one, which closes the chain at the start of LeftGapEdge.
        /// </summary>
        public SolidWorks.Interop.sldworks.SketchSegment OuterArc { get; set; }
        /// <summary>
        /// Outside the closed contour. It runs from BackRadius out to OuterRadius and is tied to
        /// BackArc and OuterArc by AddBackWidthRelations.
        /// </summary>
        public SolidWorks.Interop.sldworks.SketchSegment BackWidthLine { get; set; }

        /// <summary>
        /// Lists the fourteen contour segments in the order the builder chains them, each starting
        /// where the previous one ends. BackWidthLine is left out. A new array is built on each
        /// call.
        /// </summary>
        public SolidWorks.Interop.sldworks.SketchSegment[] GetContour()
        {
            return new[]
            {
                LeftGapEdge, LeftLugArc, LeftFarEdge, LeftRootArc,
                LeftThinArc, LeftStep, BackArc, RightStep,
                RightThinArc, RightRootArc, RightFarEdge, RightLugArc,
                RightGapEdge, OuterArc
            };
        }

        /// <summary>
        /// The four arcs the builder draws around (0, 0). The thin arcs are centered at (0,
        /// InnerCenterY) and the root arcs at their own centers, so they are handled separately.
        /// </summary>
        public SolidWorks.Interop.sldworks.SketchSegment[] GetOriginCenteredArcs()
        {
            return new[]
            {
                OuterArc, BackArc, LeftLugArc, RightLugArc
            };
        }

        /// <summary>
        /// The gap and far edges. Each gets a radial relation, while the step lines are made
        /// vertical instead.
        /// </summary>
        public SolidWorks.Interop.sldworks.SketchSegment[] GetRadialEdges()
        {
            return new[]
            {
                LeftGapEdge, RightGapEdge, LeftFarEdge, RightFarEdge
            };
        }
    }

    internal static class BoreRetainingRingSteppedProfileConstraints
    {
        /// <summary>
        /// Nine names. Every one except "b" is passed literally by AddRimDimensions or
        /// AddLugDimensions.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "d3",
            "InnerRadius",
            "InnerCenterOffset",
            "b",
            "BackSectorWidth",
            "a",
            "GapWidth",
            "LugSpanAngle",
            "LugRootRadius"
        };

        /// <summary>
        /// Runs after the geometry is drawn and before AddDimensions. A null profile means the
        /// builder's geometry callback never assigned it, and the sketch stops with
        /// BORESTEPPROF-001.
        /// </summary>
        public static void AddRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile)
        {
            if (profile == null)
            {
                throw new System.InvalidOperationException(
                    "[BORESTEPPROF-001] Bore retaining ring profile geometry was not created.");
            }

            // Only the contour is passed here. BackWidthLine is related last, through
            // AddBackWidthRelations.
            ShaftRetainingRingSketchTools.ConnectSegments(model, profile.GetContour());
            AnchorCircleCenters(model, profile);
            AddOrientationRelations(model, profile);
            AddTangencyRelations(model, profile);
            AddEqualRelations(model, profile);
            AddSymmetryRelations(model, profile);
            ShaftRetainingRingSketchTools.AddBackWidthRelations(
                model, profile.BackWidthLine, profile.BackArc, profile.OuterArc);
        }

        /// <summary>
        /// Anchors four arcs on the origin and makes the two thin arcs share one center. That
        /// shared center is held vertically in line with the origin, so its distance from the
        /// origin is left for the InnerCenterOffset dimension.
        /// </summary>
        private static void AnchorCircleCenters(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile)
        {
            foreach (SolidWorks.Interop.sldworks.SketchSegment arc in profile.GetOriginCenteredArcs())
            {
                SketchConstraintBuilder.AddOriginRelation(
                    model, ShaftRetainingRingSketchTools.GetArcCenter(arc));
            }

            // Both thin arcs are drawn around (0, InnerCenterY), so coincident centers keep them
            // on one circle.
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                ShaftRetainingRingSketchTools.GetArcCenter(profile.LeftThinArc),
                ShaftRetainingRingSketchTools.GetArcCenter(profile.RightThinArc));

            // Holds the shared thin-arc center on the vertical through the origin, leaving only
            // its offset free.
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                ShaftRetainingRingSketchTools.GetArcCenter(profile.LeftThinArc),
                SketchOriginSelector.GetOriginPoint(model),
                "sgVERTICAL2D");
        }

        /// <summary>
        /// The gap and far edges become radial. Each step is drawn between two points with the same
        /// X (±StepX) and is made vertical to keep that.
        /// </summary>
        private static void AddOrientationRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile)
        {
            foreach (SolidWorks.Interop.sldworks.SketchSegment edge in profile.GetRadialEdges())
            {
                BoreRetainingRingSketchTools.AddRadialRelation(model, edge);
            }

            ShaftRetainingRingSketchTools.AddOrientation(
                model, profile.LeftStep, "sgVERTICAL2D");
            ShaftRetainingRingSketchTools.AddOrientation(
                model, profile.RightStep, "sgVERTICAL2D");
        }

        /// <summary>
        /// The builder ends each far edge and each thin arc at a precomputed tangent point with a
        /// root arc. These relations hold those joins smooth.
        /// </summary>
        private static void AddTangencyRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftRootArc, profile.LeftFarEdge);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.LeftRootArc, profile.LeftThinArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightRootArc, profile.RightThinArc);
            ShaftRetainingRingSketchTools.AddTangency(model, profile.RightRootArc, profile.RightFarEdge);
        }

        /// <summary>
        /// Each right-side segment is made equal to its left mirror. Because the gap edge, thin arc
        /// and root arc are dimensioned only on the left, this sizes the right side.
        /// </summary>
        private static void AddEqualRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightGapEdge, profile.LeftGapEdge);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightThinArc, profile.LeftThinArc);
            ShaftRetainingRingSketchTools.AddEqual(model, profile.RightRootArc, profile.LeftRootArc);
        }

        /// <summary>
        /// The builder draws left segments outward-in and right segments inward-out. A left start
        /// and a right end are therefore mirrored outer corners or far corners, and LeftStep's end
        /// and RightStep's start are the two back-side step ends.
        /// </summary>
        private static void AddSymmetryRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile)
        {
            ShaftRetainingRingSketchTools.AddSameHeight(
                model,
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftGapEdge),
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightGapEdge));
            ShaftRetainingRingSketchTools.AddSameHeight(
                model,
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftFarEdge),
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightFarEdge));
            ShaftRetainingRingSketchTools.AddSameHeight(
                model,
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.LeftStep),
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.RightStep));
        }

        /// <summary>
        /// Called through SketchPrimitiveBuilder.AddDimensions after AddRelations. The placement
        /// coordinates below are all scaled from geometry values, so labels follow the ring size.
        /// </summary>
        public static void AddDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            AddRimDimensions(model, profile, geometry);
            AddLugDimensions(model, profile, geometry);
        }

        private static void AddRimDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            // The outer arc gets a diameter dimension placed at 0.8 and 0.9 times OuterRadius, for
            // example (16, 18) when OuterRadius is 20.
            SketchConstraintBuilder.AddDiameterDimension(
                model, profile.OuterArc, geometry.OuterRadius * 0.8, geometry.OuterRadius * 0.9,
                "d3");
            // Only the left thin arc gets a radius. AddEqualRelations carries it to RightThinArc.
            SketchConstraintBuilder.AddRadialDimension(
                model, profile.LeftThinArc, -geometry.InnerRadius * 0.5, geometry.InnerRadius * 0.3,
                "InnerRadius");
            // Distance from the shared thin-arc center to the origin, the one coordinate the
            // vertical relation leaves free. It is placed halfway up, at InnerCenterY / 2.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                ShaftRetainingRingSketchTools.GetArcCenter(profile.LeftThinArc),
                SketchOriginSelector.GetOriginPoint(model),
                false,
                geometry.OuterRadius * 0.25,
                geometry.InnerCenterY / 2,
                "InnerCenterOffset");
            // Placed at 0.15·OuterRadius across and OuterRadius − BackWidth/2 up, for example (3,
            // 18) for OuterRadius 20 and BackWidth 4.
            ShaftRetainingRingSketchTools.AddBackWidthDimension(
                model, profile.BackWidthLine, geometry.OuterRadius * 0.15,
                geometry.OuterRadius - geometry.BackWidth / 2);
            // Distance between the two vertical steps, which are drawn at −StepX and +StepX. It is
            // labeled at height 1.15·OuterRadius.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model, profile.LeftStep, profile.RightStep, true, 0,
                geometry.OuterRadius * 1.15,
                "BackSectorWidth");
        }

        /// <summary>
        /// Every lug dimension goes on the left lug. The equal and same-height relations give the
        /// right lug the same sizes.
        /// </summary>
        private static void AddLugDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BoreRetainingRingSteppedProfile profile,
            BoreRetainingRingSteppedGeometry geometry)
        {
            // The same corner points the builder used for LeftGapEdge, so the aligned "a"
            // dimension lies along the drawn edge, offset by −LugRadialWidth.
            double[] outerCorner = { -geometry.OuterCornerX, geometry.OuterCornerY };
            double[] innerCorner = { -geometry.InnerCornerX, geometry.InnerCornerY };
            BoreRetainingRingSketchTools.AddAlignedLengthDimension(
                model, profile.LeftGapEdge, outerCorner, innerCorner,
                -geometry.LugRadialWidth, "a");
            // Measures between the two outer gap corners, the start of the left gap edge and the
            // end of the right one, labeled at −1.15·OuterRadius.
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftGapEdge),
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightGapEdge),
                true, 0, -geometry.OuterRadius * 1.15,
                "GapWidth");
            // The label sits on the left lug's bisector, measured from the negative Y axis. For
            // example, with HalfGapAngle 0.2 rad, LugSpanAngle 0.4 rad, OuterRadius 20 and
            // LugRadialWidth 3, halfAngle is 0.4 and the point is about (−8.96, −21.18).
            double halfAngle = geometry.HalfGapAngle + geometry.LugSpanAngle / 2;
            double dimensionRadius = geometry.OuterRadius + geometry.LugRadialWidth;
            SketchConstraintBuilder.AddAngleDimension(
                model, profile.LeftGapEdge, profile.LeftFarEdge,
                -dimensionRadius * System.Math.Sin(halfAngle),
                -dimensionRadius * System.Math.Cos(halfAngle),
                "LugSpanAngle");
            // Labeled 1.5 root radii above the left root center.
            SketchConstraintBuilder.AddRadialDimension(
                model, profile.LeftRootArc,
                -geometry.RootCenterX, geometry.RootCenterY + geometry.LugRootRadius * 1.5,
                "LugRootRadius");
        }
    }
}
