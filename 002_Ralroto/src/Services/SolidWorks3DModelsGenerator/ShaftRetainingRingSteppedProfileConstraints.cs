/*
 * Turns the drawn stepped profile into a constrained sketch. AddRelations first closes the
 * contour. It then fixes arc centres to the origin or the y axis, keeps the straight edges
 * vertical, makes the fillets tangent, pairs left and right arcs with equal relations, levels
 * matching left and right points, and positions the two construction lines. AddDimensions then
 * adds the named rim and lug dimensions; several are placed only on left-hand features and reach
 * the right side through the relations. Both act on the sketch the builder still has open.
 */
using System;
using SolidWorks.Interop.sldworks;
namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal static class ShaftRetainingRingSteppedProfileConstraints {
        public static void AddRelations(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile
        ) {
            if (profile == null) {
                throw new InvalidOperationException(
                    "[STEPPEDPROF-001] Shaft retaining ring profile geometry was not created."
                );
            }
            ShaftRetainingRingSketchTools.ConnectSegments(
                model, profile.GetContour()
            );
            AnchorCircleCenters(model, profile);
            AddOrientationRelations(model, profile);
            AddTangencyRelations(model, profile);
            AddEqualRelations(model, profile);
            AddSymmetryRelations(model, profile);
            ShaftRetainingRingSketchTools.AddBackWidthRelations(
                model, profile.BackWidthLine, profile.InnerArc, profile.BackArc
            );
            AddLugWidthRelations(model, profile);
        }
        private static void AddLugWidthRelations(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile
        ) {
            SketchSegment line = profile.LugWidthLine;
            // The line's end meets the bottom corner of the left far edge, its start sits on the
            // inner arc, and the origin lies on the line. This keeps the line radial, so its
            // length is the lug's radial width.
            SketchConstraintBuilder.AddCoincidentRelation(
                model, ShaftRetainingRingSketchTools.GetSegmentEnd(line),
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftFarEdge)
            );
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model, ShaftRetainingRingSketchTools.GetSegmentStart(line),
                profile.InnerArc
            );
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model, SketchOriginSelector.GetOriginPoint(model), line
            );
        }
        private static void AnchorCircleCenters(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile
        ) {
            foreach (SketchSegment arc in profile.GetOriginCenteredArcs()) {
                // The inner arc, back arc and both bottom arcs share the origin as their centre.
                SketchConstraintBuilder.AddOriginRelation(
                    model, ShaftRetainingRingSketchTools.GetArcCenter(arc)
                );
            }
            // The two thin arcs share one centre, held vertically in line with the origin, so that
            // centre can only move along the y axis by the amount the OuterCenterOffset dimension
            // sets.
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                ShaftRetainingRingSketchTools.GetArcCenter(profile.LeftThinArc),
                ShaftRetainingRingSketchTools.GetArcCenter(profile.RightThinArc)
            );
            SketchConstraintBuilder.AddPointPairRelation(
                model,
                ShaftRetainingRingSketchTools.GetArcCenter(profile.LeftThinArc),
                SketchOriginSelector.GetOriginPoint(model), "sgVERTICAL2D"
            );
        }
        private static void AddOrientationRelations(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile
        ) {
            // Gap edges, far edges and step lines are all held vertical.
            SketchSegment[] lines = new SketchSegment[] {
                profile.LeftGapEdge, profile.RightGapEdge, profile.LeftFarEdge,
                profile.RightFarEdge, profile.LeftStep, profile.RightStep
            };
            foreach (SketchSegment line in lines) {
                ShaftRetainingRingSketchTools.AddOrientation(
                    model, line, "sgVERTICAL2D"
                );
            }
        }
        private static void AddTangencyRelations(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile
        ) {
            // Each root fillet is tangent to its far edge and to its thin arc, matching how the
            // geometry classes place the fillet centre.
            ShaftRetainingRingSketchTools.AddTangency(
                model, profile.LeftRootArc, profile.LeftFarEdge
            );
            ShaftRetainingRingSketchTools.AddTangency(
                model, profile.LeftRootArc, profile.LeftThinArc
            );
            ShaftRetainingRingSketchTools.AddTangency(
                model, profile.RightRootArc, profile.RightThinArc
            );
            ShaftRetainingRingSketchTools.AddTangency(
                model, profile.RightRootArc, profile.RightFarEdge
            );
        }
        private static void AddEqualRelations(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile
        ) {
            // Each right arc is paired with its left counterpart, so OuterRadius and
            // LugRootRadius, dimensioned only on the left arcs, also govern the right ones.
            ShaftRetainingRingSketchTools.AddEqual(
                model, profile.RightBottomArc, profile.LeftBottomArc
            );
            ShaftRetainingRingSketchTools.AddEqual(
                model, profile.RightThinArc, profile.LeftThinArc
            );
            ShaftRetainingRingSketchTools.AddEqual(
                model, profile.RightRootArc, profile.LeftRootArc
            );
        }
        private static void AddSymmetryRelations(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile
        ) {
            // Together with the vertical lines, these horizontal relations level the gap bottoms,
            // the far bottom corners and the step tops in pairs, mirroring the two sides about the
            // y axis.
            ShaftRetainingRingSketchTools.AddSameHeight(
                model,
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftGapEdge),
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightGapEdge)
            );
            ShaftRetainingRingSketchTools.AddSameHeight(
                model,
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.LeftFarEdge),
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.RightFarEdge)
            );
            ShaftRetainingRingSketchTools.AddSameHeight(
                model,
                ShaftRetainingRingSketchTools.GetSegmentEnd(profile.LeftStep),
                ShaftRetainingRingSketchTools.GetSegmentStart(profile.RightStep)
            );
        }
        /// <summary>
        /// The nine names given to the dimensions below, in the order AddDimensions creates them;
        /// "b" comes from AddBackWidthDimension and "a" from AddLugWidthDimension.
        /// </summary>
        internal static readonly string[] DimensionNames = new string[] {
            "d3", "OuterRadius", "OuterCenterOffset", "b", "BackSectorWidth",
            "a", "GapWidth", "LugSpan", "LugRootRadius"
        };
        public static void AddDimensions(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            AddRimDimensions(model, profile, geometry);
            AddLugDimensions(model, profile, geometry);
        }
        private static void AddRimDimensions(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            // The coordinates after the segment arguments are passed on as placement points,
            // scaled from the ring's own radii.
            SketchConstraintBuilder.AddDiameterDimension(
                model, profile.InnerArc, geometry.InnerRadius * 0.45,
                geometry.InnerRadius * 0.45, "d3"
            );
            SketchConstraintBuilder.AddRadialDimension(
                model, profile.LeftThinArc, -geometry.OuterRadius * 1.3, 0.0,
                "OuterRadius"
            );
            SketchConstraintBuilder.AddPointDistanceDimension(
                model,
                ShaftRetainingRingSketchTools.GetArcCenter(profile.LeftThinArc),
                SketchOriginSelector.GetOriginPoint(model), false,
                geometry.InnerRadius * 0.25, geometry.OuterCenterOffset / 2.0,
                "OuterCenterOffset"
            );
            ShaftRetainingRingSketchTools.AddBackWidthDimension(
                model, profile.BackWidthLine, geometry.BackRadius * 0.4,
                geometry.InnerRadius + geometry.BackWidth / 2.0
            );
            // Horizontal distance between the two step lines, which the geometry draws at 2 *
            // StepX.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model, profile.LeftStep, profile.RightStep, true, 0.0,
                geometry.BackRadius * 1.2, "BackSectorWidth"
            );
        }
        private static void AddLugDimensions(
            ModelDoc2 model, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            AddLugWidthDimension(model, profile.LugWidthLine, geometry);
            // GapCornerY is negative, so the 1.15 and 1.3 factors place the GapWidth and LugSpan
            // labels below the lugs, one under the other.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model, profile.LeftGapEdge, profile.RightGapEdge, true, 0.0,
                geometry.GapCornerY * 1.15, "GapWidth"
            );
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model, profile.LeftGapEdge, profile.LeftFarEdge, true,
                -(geometry.HalfGap + geometry.LugWidth / 2.0),
                geometry.GapCornerY * 1.3, "LugSpan"
            );
            SketchConstraintBuilder.AddRadialDimension(
                model, profile.LeftRootArc,
                -(geometry.RootCenterX + geometry.LugRootRadius * 1.5),
                geometry.RootCenterY, "LugRootRadius"
            );
        }
        private static void AddLugWidthDimension(
            ModelDoc2 model, SketchSegment line,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            // (ux, uy) is the unit vector from the origin to the left far-bottom corner, which
            // lies on the lug outer circle. The label point sits at mid-band radius along that
            // vector, shifted one radial width sideways along (uy, -ux), which is the vector
            // turned a quarter turn clockwise. For example, u = (-0.6, -0.8) gives a shift along
            // (-0.8, 0.6).
            double ux = -geometry.LugFarX / geometry.LugOuterRadius;
            double uy = geometry.FarCornerY / geometry.LugOuterRadius;
            double midRadius = geometry.InnerRadius + geometry.LugRadialWidth / 2.0;
            double width = geometry.LugRadialWidth;
            double[] point = new double[] {
                ux * midRadius + uy * width,
                uy * midRadius - ux * width, 0.0
            };
            // Clears the selection so the dimension is attached to the construction line alone.
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(line, false);
            SketchConstraintBuilder.AddSelectionDimension(model, point, "a");
        }
    }
}
