/*
 * Draws the stepped ring profile into a new front-plane sketch and returns the filled-in profile.
 * CreateProfileSketch opens the sketch and draws every segment from the precomputed geometry
 * coordinates. It then adds relations, then dimensions, reports any under-definition, closes the
 * sketch and stores its feature. The left lug, back sector, right lug and inner arc are drawn in
 * contour order with shared start and end coordinates, so the shapes already meet before
 * ConnectSegments turns the joins into relations. The two construction lines are drawn last.
 */
using SolidWorks.Interop.sldworks;
namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal static class ShaftRetainingRingSteppedProfileBuilder {
        public static ShaftRetainingRingSteppedProfile CreateProfileSketch(
            SldWorks application, ModelDoc2 model,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            string sketchName = ShaftRetainingRingSketchTools.OpenFrontPlaneSketch(
                model, "BodyProfile"
            );
            SketchManager sketchManager = model.SketchManager;
            // Assigned inside the BuildGeometry delegate; if that delegate never runs, profile
            // stays null and AddRelations throws STEPPEDPROF-001.
            ShaftRetainingRingSteppedProfile profile = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, delegate() {
                profile = CreateProfileGeometry(sketchManager, geometry);
            });
            // Relations are added only after the delegate returns, because they link segments from
            // every part of the outline.
            ShaftRetainingRingSteppedProfileConstraints.AddRelations(
                model, profile
            );
            SketchPrimitiveBuilder.AddDimensions(application, delegate() {
                ShaftRetainingRingSteppedProfileConstraints.AddDimensions(
                    model, profile, geometry
                );
            });
            // Runs while the sketch is still active, using the name returned by
            // OpenFrontPlaneSketch.
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Closing the sketch makes it the last added feature, which GetLastSketchFeature reads
            // next.
            sketchManager.InsertSketch(true);
            profile.SketchFeature = ShaftRetainingRingSketchTools.GetLastSketchFeature(
                model
            );
            return profile;
        }
        private static ShaftRetainingRingSteppedProfile CreateProfileGeometry(
            SketchManager sketchManager, ShaftRetainingRingSteppedGeometry geometry
        ) {
            ShaftRetainingRingSteppedProfile profile =
                new ShaftRetainingRingSteppedProfile();
            // This order follows the contour. The left lug ends at the bottom of the left step,
            // and the back sector carries on to the bottom of the right step. The right lug runs
            // down to the gap, and the inner arc closes the loop.
            SetLeftLug(sketchManager, profile, geometry);
            SetBackSector(sketchManager, profile, geometry);
            SetRightLug(sketchManager, profile, geometry);
            SetInnerArc(sketchManager, profile, geometry);
            SetConstructionLines(sketchManager, profile, geometry);
            return profile;
        }
        private static void SetConstructionLines(
            SketchManager sketchManager, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            profile.BackWidthLine = ShaftRetainingRingSketchTools
                .CreateBackWidthLine(
                    sketchManager, geometry.InnerRadius, geometry.BackRadius
                );
            // The left far-bottom corner sits on the lug outer circle, LugOuterRadius from the
            // origin. Scaling it by InnerRadius / LugOuterRadius gives the point on the inner
            // circle along the same ray. The line is therefore radial and LugRadialWidth long:
            // with InnerRadius 10 and LugRadialWidth 3, the scale is 10/13 and the line spans
            // radius 10 to 13.
            double scale = geometry.InnerRadius / geometry.LugOuterRadius;
            profile.LugWidthLine = SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager, -geometry.LugFarX * scale,
                geometry.FarCornerY * scale, -geometry.LugFarX,
                geometry.FarCornerY
            );
        }
        private static void SetLeftLug(
            SketchManager sketchManager, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            // Left lug points at negative x, mirroring the right lug. The far edge rises from the
            // lug outer circle to the height of the root fillet centre, where the fillet meets it
            // tangentially.
            double[] center = new double[] { 0.0, 0.0 };
            double[] thinCenter = new double[] {
                0.0, geometry.OuterCenterOffset
            };
            double[] gapBottom = new double[] {
                -geometry.HalfGap, -geometry.InnerCornerHeight
            };
            double[] gapTop = new double[] { -geometry.HalfGap, geometry.GapCornerY };
            double[] farBottom = new double[] {
                -geometry.LugFarX, geometry.FarCornerY
            };
            double[] farTop = new double[] {
                -geometry.LugFarX, geometry.RootCenterY
            };
            double[] root = new double[] {
                -geometry.RootCenterX, geometry.RootCenterY
            };
            double[] rimTangent = new double[] {
                -geometry.RimTangentX, geometry.RimTangentY
            };
            double[] stepTop = new double[] {
                -geometry.StepX, geometry.StepBottomY
            };
            profile.LeftGapEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, gapBottom, gapTop
            );
            // Clockwise around the origin, from the gap corner out to the far corner, along the
            // lug outer circle.
            profile.LeftBottomArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, gapTop, farBottom, ShaftRetainingRingSketchTools.ClockwiseArc
            );
            profile.LeftFarEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, farBottom, farTop
            );
            // Counterclockwise around the root centre, so the fillet curves from the top of the
            // far edge to the rim tangent point.
            profile.LeftRootArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, root, farTop, rimTangent, ShaftRetainingRingSketchTools.CounterClockwiseArc
            );
            // Clockwise around the raised rim centre, from the lower-left tangent point over the
            // left side up to the bottom of the step.
            profile.LeftThinArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, thinCenter, rimTangent, stepTop, ShaftRetainingRingSketchTools.ClockwiseArc
            );
        }
        private static void SetBackSector(
            SketchManager sketchManager, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            double[] center = new double[] { 0.0, 0.0 };
            double[] leftBottom = new double[] {
                -geometry.StepX, geometry.StepBottomY
            };
            double[] leftTop = new double[] {
                -geometry.StepX, geometry.StepTopY
            };
            double[] rightTop = new double[] {
                geometry.StepX, geometry.StepTopY
            };
            double[] rightBottom = new double[] {
                geometry.StepX, geometry.StepBottomY
            };
            // The steps rise from the rim at StepBottomY to the back arc at StepTopY, and the back
            // arc runs clockwise over the top from left to right.
            profile.LeftStep = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, leftBottom, leftTop
            );
            profile.BackArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, leftTop, rightTop, ShaftRetainingRingSketchTools.ClockwiseArc
            );
            profile.RightStep = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, rightTop, rightBottom
            );
        }
        private static void SetRightLug(
            SketchManager sketchManager, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            double[] center = new double[] { 0.0, 0.0 };
            double[] thinCenter = new double[] {
                0.0, geometry.OuterCenterOffset
            };
            double[] stepBottom = new double[] {
                geometry.StepX, geometry.StepBottomY
            };
            double[] rimTangent = new double[] {
                geometry.RimTangentX, geometry.RimTangentY
            };
            double[] root = new double[] {
                geometry.RootCenterX, geometry.RootCenterY
            };
            double[] farTop = new double[] {
                geometry.LugFarX, geometry.RootCenterY
            };
            double[] farBottom = new double[] {
                geometry.LugFarX, geometry.FarCornerY
            };
            double[] gapTop = new double[] {
                geometry.HalfGap, geometry.GapCornerY
            };
            double[] gapBottom = new double[] {
                geometry.HalfGap, -geometry.InnerCornerHeight
            };
            // The right side mirrors the left in reverse order, beginning at the bottom of the
            // right step so it continues from RightStep's end.
            profile.RightThinArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, thinCenter, stepBottom, rimTangent, ShaftRetainingRingSketchTools.ClockwiseArc
            );
            profile.RightRootArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, root, rimTangent, farTop, ShaftRetainingRingSketchTools.CounterClockwiseArc
            );
            profile.RightFarEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, farTop, farBottom
            );
            profile.RightBottomArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, farBottom, gapTop, ShaftRetainingRingSketchTools.ClockwiseArc
            );
            profile.RightGapEdge = ShaftRetainingRingSketchTools.CreateLine(
                sketchManager, gapTop, gapBottom
            );
        }
        private static void SetInnerArc(
            SketchManager sketchManager, ShaftRetainingRingSteppedProfile profile,
            ShaftRetainingRingSteppedGeometry geometry
        ) {
            double[] center = new double[] { 0.0, 0.0 };
            double[] right = new double[] {
                geometry.HalfGap, -geometry.InnerCornerHeight
            };
            double[] left = new double[] {
                -geometry.HalfGap, -geometry.InnerCornerHeight
            };
            // Counterclockwise from the right gap corner, round through the top, to the left one.
            // The arc covers the whole bore except the gap at the bottom, and its end meets the
            // start of LeftGapEdge.
            profile.InnerArc = ShaftRetainingRingSketchTools.CreateArc(
                sketchManager, center, right, left, ShaftRetainingRingSketchTools.CounterClockwiseArc
            );
        }
    }
}
