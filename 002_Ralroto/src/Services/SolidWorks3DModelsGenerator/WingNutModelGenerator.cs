/*
 * Builds a wing nut part in a running SolidWorks session from standard product parameters. The
 * generator first validates the dimensions through WingNutGeometry, then opens a part from the
 * default template. It draws the closed wing outline on the front plane and extrudes it
 * symmetrically to the root thickness. When the tip is thinner than the root, it trims the wing
 * faces with a trapezoid sketched on the right plane. The body and threaded hole then come from
 * WingNutBodyBuilder, and the view is zoomed to fit. WingNutProfileBuilder creates the sketch
 * segments and stores them in WingNutProfile, so the constraint helpers can reach each segment by
 * name.
 */
#region Using
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;
#endregion

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class WingNutModelGenerator
    {
        #region Constants
        /// <summary>
        /// Index passed to ReferencePlaneSelector to find the plane for the taper sketch.
        /// </summary>
        private const int RightPlaneIndex = 2;
        private const string ExtrusionDepthDimensionName = "D1";
        /// <summary>
        /// Share of OverallHeight by which the taper trapezoid reaches past the bottom and the top
        /// of the wings.
        /// </summary>
        internal const double TaperToolOverrunFactor = 0.1;
        private const bool DoubleEndedCut = false;
        private const bool CutOutsideProfile = true;
        #endregion

        /// <summary>
        /// The steps run in a fixed order. The geometry is checked before a document exists, the
        /// wings are made before they are tapered, and the body and hole are added last. A failure
        /// at any step throws and leaves the part as far as it got.
        /// </summary>
        public ModelDoc2 GenerateWingNut(SldWorks application, StandardProductParameters parameters)
        {
            ValidateApplication(application);

            WingNutGeometry geometry = WingNutGeometry.Create(parameters);
            ModelDoc2 model = CreatePartDocument(application);
            CreateWings(application, model, geometry);
            CutWingTaper(application, model, geometry);
            WingNutBodyBuilder.CreateBody(application, model, geometry);
            WingNutBodyBuilder.CreateThreadedHole(application, model, geometry);
            model.ViewZoomtofit2();
            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[WINGNUTGEN-001] SolidWorks application is not connected.");
            }
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // The template path comes from the user's SolidWorks preferences. An empty value stops
            // generation before any document is created.
            string templatePath = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);

            if (string.IsNullOrEmpty(templatePath))
            {
                throw new InvalidOperationException("[WINGNUTGEN-002] Default SolidWorks part template is not configured.");
            }

            ModelDoc2 model = (ModelDoc2)application.NewDocument(templatePath, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException("[WINGNUTGEN-003] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        private static void CreateWings(SldWorks application, ModelDoc2 model, WingNutGeometry geometry)
        {
            // This leaves the wing profile sketch closed and most recently added. The extrusion
            // that follows is given no sketch argument.
            WingNutProfileBuilder.CreateProfileSketch(application, model, geometry);

            // Mid-plane end condition: the full RootThickness is split evenly on both sides of the
            // sketch plane, so the wing faces sit at ±RootThickness / 2.
            Feature extrusion = model.FeatureManager.FeatureExtrusion2(
                true, false, false,
                (int)swEndConditions_e.swEndCondMidPlane, 0, geometry.RootThickness, 0.0,
                false, false, false, false, 0.0, 0.0, false, false, false, false,
                true, true, true,
                (int)swStartConditions_e.swStartSketchPlane, 0.0, false);

            if (extrusion == null)
            {
                throw new InvalidOperationException("[WINGNUTGEN-004] Failed to extrude the wing nut wings.");
            }

            SketchDefinitionTools.SetFeatureName(model, extrusion, "WingExtrusion");
            // Renames the extrusion's depth dimension from its default name "D1" to "g2".
            SketchDefinitionTools.SetFeatureDimensionName(extrusion, ExtrusionDepthDimensionName, "g2");
            model.ClearSelection2(true);
        }

        private static void CutWingTaper(SldWorks application, ModelDoc2 model, WingNutGeometry geometry)
        {
            // Equal tip and root thickness needs no trim, so no taper sketch or cut feature is
            // made.
            if (!geometry.HasWingTaper)
            {
                return;
            }

            Feature taperSketch = CreateTaperSketch(application, model, geometry);

            // Clearing first leaves the taper sketch as the only selection for FeatureCut4. A
            // failed selection throws instead of cutting with the wrong input.
            model.ClearSelection2(true);
            if (!taperSketch.Select2(false, 0))
            {
                throw new InvalidOperationException("[WINGNUTGEN-005] Failed to select the wing taper sketch.");
            }

            // A through-all cut from the taper sketch on the right plane, passing across the whole
            // wing span. The trapezoid's slanted sides set where the wing faces end.
            Feature taperCut = model.FeatureManager.FeatureCut4(
                false, true, false,
                (int)swEndConditions_e.swEndCondThroughAll, (int)swEndConditions_e.swEndCondThroughAll,
                0.0, 0.0,
                false, false, false, false, 0.0, 0.0,
                false, false, false, false, false,
                CutOutsideProfile, true, DoubleEndedCut, false, false,
                (int)swStartConditions_e.swStartSketchPlane, 0.0, false, false);

            if (taperCut == null)
            {
                throw new InvalidOperationException("[WINGNUTGEN-006] Failed to cut the wing taper.");
            }

            SketchDefinitionTools.SetFeatureName(model, taperCut, "WingTaperCut");
            model.ClearSelection2(true);
        }

        private static Feature CreateTaperSketch(SldWorks application, ModelDoc2 model, WingNutGeometry geometry)
        {
            // The trapezoid extends past both ends of the wing. Example: height 30 gives an
            // overrun of 3, so it spans z = -3 to 33. With root 6 and tip 4, the half thicknesses
            // there are 3.1 and 1.9.
            double taperOverrun = geometry.OverallHeight * TaperToolOverrunFactor;
            double bottomTaperZ = -taperOverrun;
            double topTaperZ = geometry.OverallHeight + taperOverrun;
            double bottomHalfThickness = geometry.GetWingHalfThickness(bottomTaperZ);
            double topHalfThickness = geometry.GetWingHalfThickness(topTaperZ);
            // A steep taper extrapolated past the tip can reach zero or go below it, and the
            // trapezoid's top edge would collapse or cross itself. This check stops that before
            // the sketch is opened.
            if (topHalfThickness <= 0.0)
            {
                throw new InvalidOperationException("[WINGNUTGEN-007] Wing thicknesses taper to zero before the wing tip.");
            }

            OpenTaperSketch(model);

            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "WingTaperProfile");
            SketchManager sketchManager = model.SketchManager;
            // The four corners are listed in loop order: bottom left, bottom right, top right, top
            // left. Each pair is symmetric about zero, matching the mid-plane extrusion.
            SketchSegment[] profile = SketchPrimitiveBuilder.CreateClosedProfile(sketchManager, new[]
            {
                new[] { -bottomHalfThickness, bottomTaperZ },
                new[] { bottomHalfThickness, bottomTaperZ },
                new[] { topHalfThickness, topTaperZ },
                new[] { -topHalfThickness, topTaperZ }
            });

            WingNutTaperSketchConstraints.Constrain(application, model, geometry, profile);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Closes the sketch, so the sketch feature is the last feature added and
            // GetTaperSketchFeature can read it right away.
            sketchManager.InsertSketch(true);
            return GetTaperSketchFeature(model);
        }

        private static void OpenTaperSketch(ModelDoc2 model)
        {
            // Clears the selection before selecting the plane, so the plane is the only selection
            // when InsertSketch opens the sketch on it.
            Feature rightPlane = ReferencePlaneSelector.GetReferencePlane(model, RightPlaneIndex);

            model.ClearSelection2(true);
            if (rightPlane == null || !rightPlane.Select2(false, 0))
            {
                throw new InvalidOperationException("[WINGNUTGEN-009] Right reference plane was not found.");
            }

            // With a plane selected, this call opens a new sketch on that plane. ActiveSketch is
            // checked to confirm that it opened.
            model.SketchManager.InsertSketch(true);

            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[WINGNUTGEN-010] Failed to open the wing taper sketch.");
            }
        }

        private static Feature GetTaperSketchFeature(ModelDoc2 model)
        {
            // Relies on nothing having been added after the sketch was closed.
            Feature sketchFeature = model.Extension.GetLastFeatureAdded() as Feature;
            if (sketchFeature == null)
            {
                throw new InvalidOperationException("[WINGNUTGEN-011] Failed to resolve the wing taper sketch.");
            }

            return sketchFeature;
        }
    }

    /// <summary>
    /// Draws the wing outline on the front plane as a closed loop, using the points WingNutGeometry
    /// computes. It also adds construction lines for the symmetry axis, the span and the height.
    /// </summary>
    internal static class WingNutProfileBuilder
    {
        private const int FrontPlaneIndex = 0;
        private const int CounterClockwiseArc = 1;
        /// <summary>
        /// Each envelope line reaches half a tip radius past the arc's extreme point on both sides.
        /// </summary>
        private const double EnvelopeOverrunFactor = 0.5;

        /// <summary>
        /// The order is fixed: open the sketch, create the segments, add relations, add dimensions,
        /// trace any incomplete definition, close. The sketch feature is attached last, because it
        /// exists only once the sketch is closed.
        /// </summary>
        public static WingNutProfile CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            WingNutGeometry geometry)
        {
            OpenProfileSketch(model);
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "WingProfile");

            SketchManager sketchManager = model.SketchManager;
            WingNutProfile profile = null;
            // The profile is assigned inside the callback passed to BuildGeometry, so it is set
            // only if that helper calls the callback.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () => profile = CreateProfileGeometry(sketchManager, geometry));
            WingNutProfileConstraints.AddRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(application, () => WingNutProfileConstraints.AddDimensions(model, profile, geometry));
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            sketchManager.InsertSketch(true);
            profile.SketchFeature = GetSketchFeature(model);
            return profile;
        }

        private static void OpenProfileSketch(ModelDoc2 model)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
            {
                throw new InvalidOperationException("[WINGNUTPROF-001] Front reference plane was not found.");
            }

            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[WINGNUTPROF-002] Failed to open the wing nut profile sketch.");
            }
        }

        private static Feature GetSketchFeature(ModelDoc2 model)
        {
            Feature sketchFeature = model.Extension.GetLastFeatureAdded() as Feature;
            if (sketchFeature == null)
            {
                throw new InvalidOperationException("[WINGNUTPROF-003] Failed to resolve the wing nut profile sketch.");
            }

            return sketchFeature;
        }

        private static WingNutProfile CreateProfileGeometry(
            SketchManager sketchManager,
            WingNutGeometry geometry)
        {
            // The base and top lines are split at x = 0, so each half starts or ends on the
            // symmetry axis. They run in the same direction as the loop, e.g. the right top line
            // goes from (TopRadius, BodyHeight) to the axis.
            var profile = new WingNutProfile
            {
                BaseRight = CreateLine(sketchManager, 0.0, 0.0, geometry.BaseRadius, 0.0),
                BaseLeft = CreateLine(sketchManager, -geometry.BaseRadius, 0.0, 0.0, 0.0),
                TopRight = CreateLine(sketchManager, geometry.TopRadius, geometry.BodyHeight, 0.0, geometry.BodyHeight),
                TopLeft = CreateLine(sketchManager, 0.0, geometry.BodyHeight, -geometry.TopRadius, geometry.BodyHeight)
            };

            // The right wing runs up from the base corner and the left wing runs down to its base
            // corner, so the outline forms one connected counterclockwise loop.
            SetRightWing(sketchManager, profile, geometry);
            SetLeftWing(sketchManager, profile, geometry);
            SetEnvelopeLines(sketchManager, profile, geometry);
            profile.SymmetryAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager, 0.0, 0.0, 0.0, geometry.OverallHeight);
            return profile;
        }

        private static void SetRightWing(
            SketchManager sketchManager,
            WingNutProfile profile,
            WingNutGeometry geometry)
        {
            // The chain runs base corner to outer tangent point, tip arc, inner tangent point to
            // top corner. Each segment ends where the next one starts.
            profile.RightOuterEdge = CreateLine(sketchManager,
                geometry.BaseRadius, 0.0,
                geometry.OuterTangentX, geometry.OuterTangentY);
            profile.RightTipArc = CreateTipArc(sketchManager, geometry, 1.0,
                geometry.OuterTangentX, geometry.OuterTangentY,
                geometry.InnerTangentX, geometry.InnerTangentY);
            profile.RightInnerEdge = CreateLine(sketchManager,
                geometry.InnerTangentX, geometry.InnerTangentY,
                geometry.TopRadius, geometry.BodyHeight);
        }

        private static void SetLeftWing(
            SketchManager sketchManager,
            WingNutProfile profile,
            WingNutGeometry geometry)
        {
            // Mirrors the right wing by negating X. The segments are made in reverse, so the loop
            // continues from the top corner down to the base corner.
            profile.LeftInnerEdge = CreateLine(sketchManager,
                -geometry.TopRadius, geometry.BodyHeight,
                -geometry.InnerTangentX, geometry.InnerTangentY);
            profile.LeftTipArc = CreateTipArc(sketchManager, geometry, -1.0,
                geometry.InnerTangentX, geometry.InnerTangentY,
                geometry.OuterTangentX, geometry.OuterTangentY);
            profile.LeftOuterEdge = CreateLine(sketchManager,
                -geometry.OuterTangentX, geometry.OuterTangentY,
                -geometry.BaseRadius, 0.0);
        }

        /// <summary>
        /// The side is +1 for the right wing and -1 for the left. Only X values are multiplied by
        /// it.
        /// </summary>
        private static SketchSegment CreateTipArc(
            SketchManager sketchManager,
            WingNutGeometry geometry,
            double side,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            // On the right, the counterclockwise arc from the outer point (angle < 0) to the inner
            // point (angle > π/2) passes the span and height points. On the left, start and end
            // are swapped after mirroring, so it still runs counterclockwise, across the top at
            // π/2 and the leftmost point at π.
            SketchSegment arc = sketchManager.CreateArc(
                side * geometry.WingTipCenterX, geometry.WingTipCenterY, 0.0,
                side * startX, startY, 0.0,
                side * endX, endY, 0.0,
                CounterClockwiseArc);
            if (arc == null)
            {
                throw new InvalidOperationException("[WINGNUTPROF-004] Failed to create the rounded wing tip.");
            }
            return arc;
        }

        private static void SetEnvelopeLines(
            SketchManager sketchManager,
            WingNutProfile profile,
            WingNutGeometry geometry)
        {
            // The span lines are vertical at x = ±WingSpan / 2, through the arcs' outermost
            // points. The top line is horizontal at OverallHeight. Example: radius 4 gives an
            // overrun of 2, so the right span line runs from y = 24 to 28 at x = 13.
            double overrun = geometry.WingTipRadius * EnvelopeOverrunFactor;
            double halfSpan = geometry.WingSpan / 2.0;
            profile.SpanRight = SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager, halfSpan, geometry.WingTipCenterY - overrun,
                halfSpan, geometry.WingTipCenterY + overrun);
            profile.SpanLeft = SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager, -halfSpan, geometry.WingTipCenterY - overrun,
                -halfSpan, geometry.WingTipCenterY + overrun);
            profile.TopEnvelope = SketchPrimitiveBuilder.CreateConstructionLine(
                sketchManager, -geometry.WingTipCenterX - overrun, geometry.OverallHeight,
                geometry.WingTipCenterX + overrun, geometry.OverallHeight);
        }

        /// <summary>
        /// Every segment sits at z = 0 in sketch space. A null return from CreateLine throws, so
        /// the profile never holds a missing segment.
        /// </summary>
        private static SketchSegment CreateLine(
            SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            SketchSegment line = sketchManager.CreateLine(startX, startY, 0.0, endX, endY, 0.0);
            if (line == null)
            {
                throw new InvalidOperationException("[WINGNUTPROF-005] Failed to create the wing nut profile.");
            }
            return line;
        }
    }

    /// <summary>
    /// Holds the segments and the sketch feature from one wing profile sketch, so the relation and
    /// dimension code can refer to each one by name.
    /// </summary>
    internal sealed class WingNutProfile
    {
        public Feature SketchFeature { get; set; }

        public SketchSegment BaseRight { get; set; }

        public SketchSegment RightOuterEdge { get; set; }

        public SketchSegment RightTipArc { get; set; }

        public SketchSegment RightInnerEdge { get; set; }

        public SketchSegment TopRight { get; set; }

        public SketchSegment TopLeft { get; set; }

        public SketchSegment LeftInnerEdge { get; set; }

        public SketchSegment LeftTipArc { get; set; }

        public SketchSegment LeftOuterEdge { get; set; }

        public SketchSegment BaseLeft { get; set; }

        public SketchSegment SpanRight { get; set; }

        public SketchSegment SpanLeft { get; set; }

        public SketchSegment TopEnvelope { get; set; }

        public SketchSegment SymmetryAxis { get; set; }

        /// <summary>
        /// Returns only the ten closed-loop segments, in drawing order, from the right half of the
        /// base back to the left half. The construction lines and the sketch feature are left out.
        /// </summary>
        public SketchSegment[] GetContour()
        {
            return new[]
            {
                BaseRight,
                RightOuterEdge,
                RightTipArc,
                RightInnerEdge,
                TopRight,
                TopLeft,
                LeftInnerEdge,
                LeftTipArc,
                LeftOuterEdge,
                BaseLeft
            };
        }
    }
}
