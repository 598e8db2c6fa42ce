/*
 * Builds a retaining ring part in SolidWorks: a new part from the default template, a profile
 * sketch from the caller's callback extruded to the ring thickness, then two mirrored lug openings
 * cut through the body. The side is passed as LeftSide (-1) or RightSide (1) and multiplies each X
 * coordinate, so one routine draws both openings. Each opening gets its own front-plane sketch
 * with one circle and three named dimensions. The opening sketch and cut are named by side and by
 * whether the lug is notched.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class RetainingRingModelBuilder
    {
        internal const int LeftSide = -1;
        internal const int RightSide = 1;

        public static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application),
                    "[RINGGEN-001] SolidWorks application is not connected.");
            }
        }

        /// <summary>
        /// The order is fixed: the extrusion needs the profile sketch made by createProfileSketch,
        /// and the through-all cuts need the extruded body to remove material from. Zoom to fit
        /// runs last so the view shows the finished part.
        /// </summary>
        public static ModelDoc2 CreateRing(
            SldWorks application,
            IRetainingRingGeometry geometry,
            Action<ModelDoc2> createProfileSketch)
        {
            var model = CreatePartDocument(application);
            createProfileSketch(model);
            Extrude(model, geometry);
            CutLugOpening(application, model, geometry, LeftSide);
            CutLugOpening(application, model, geometry, RightSide);
            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// Reads the default part template path from the SolidWorks user preferences. A null or
        /// empty path fails with RINGGEN-002 before any document exists, and a null result from
        /// NewDocument fails with RINGGEN-003.
        /// </summary>
        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            string templatePath = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(templatePath))
            {
                throw new InvalidOperationException(
                    "[RINGGEN-002] Default SolidWorks part template is not configured.");
            }

            var model = (ModelDoc2)application.NewDocument(templatePath, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException(
                    "[RINGGEN-003] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        private static void Extrude(
            ModelDoc2 model,
            IRetainingRingGeometry geometry)
        {
            // Single-direction blind extrusion from the sketch plane, with depth equal to
            // geometry.Thickness.
            var feature = (Feature)model.FeatureManager.FeatureExtrusion2(
                true, false, false,
                (int)swEndConditions_e.swEndCondBlind, 0,
                geometry.Thickness, 0, false, false, false, false, 0, 0,
                false, false, false, false, true, true, true,
                (int)swStartConditions_e.swStartSketchPlane, 0, false);
            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[RINGGEN-004] Failed to extrude the retaining ring.");
            }

            WasherSketchBuilder.SetBodyExtrusionNames(model, feature, "s");
            model.ClearSelection2(true);
        }

        private static void CutLugOpening(
            SldWorks application,
            ModelDoc2 model,
            IRetainingRingGeometry geometry,
            int side)
        {
            Feature sketch = CreateOpeningSketch(application, model, geometry, side);

            // The cut takes its profile from the current selection, so the selection is cleared
            // first and only the opening sketch is selected. A failed Select2 stops with
            // RINGGEN-005.
            model.ClearSelection2(true);
            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[RINGGEN-005] Failed to select a lug opening sketch.");
            }

            // Both end conditions are through-all, so the opening passes through the full body
            // whichever side of the sketch plane the material lies on.
            var feature = (Feature)model.FeatureManager.FeatureCut4(
                false, false, false,
                (int)swEndConditions_e.swEndCondThroughAll,
                (int)swEndConditions_e.swEndCondThroughAll,
                0, 0, false, false, false, false, 0, 0,
                false, false, false, false, false, true, true, false,
                false, false, 0, 0, false, false);
            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[RINGGEN-006] Failed to cut a lug opening.");
            }

            // Example: side -1 with a notched lug names the cut LeftLugNotchCut.
            SketchDefinitionTools.SetFeatureName(
                model, feature, GetLugOpeningCutName(side, geometry.IsNotchedLug));
            model.ClearSelection2(true);
        }

        private static Feature CreateOpeningSketch(
            SldWorks application,
            ModelDoc2 model,
            IRetainingRingGeometry geometry,
            int side)
        {
            // The sketch is named by side and lug type, for example RightLugHoleProfile for side 1
            // and a plain hole.
            string profileName = ShaftRetainingRingSketchTools.OpenFrontPlaneSketch(
                model, GetLugOpeningProfileName(side, geometry.IsNotchedLug));
            var sketchManager = model.SketchManager;
            // The center is mirrored by side. With HoleCenterX 10, side -1 puts it at x = -10 and
            // side 1 at x = 10; Y and radius are the same for both.
            var circle = SketchPrimitiveBuilder.CreateCircle(
                sketchManager,
                side * geometry.HoleCenterX,
                geometry.HoleCenterY,
                geometry.HoleRadius);

            SketchPrimitiveBuilder.AddDimensions(application,
                () => AddOpeningDimensions(model, circle, geometry, side));
            // This runs while the sketch is still open. InsertSketch(true) then leaves sketch
            // mode, and the sketch feature just added is returned so CutLugOpening can select it.
            SketchDefinitionTools.TraceIncompleteDefinition(model, profileName);
            sketchManager.InsertSketch(true);
            return ShaftRetainingRingSketchTools.GetLastSketchFeature(model);
        }

        /// <summary>
        /// Any side value other than LeftSide yields a right-hand name.
        /// </summary>
        internal static string GetLugOpeningProfileName(int side, bool isNotched)
        {
            if (side == LeftSide)
            {
                return isNotched ? "LeftLugNotchProfile" : "LeftLugHoleProfile";
            }

            return isNotched ? "RightLugNotchProfile" : "RightLugHoleProfile";
        }

        internal static string GetLugOpeningCutName(int side, bool isNotched)
        {
            if (side == LeftSide)
            {
                return isNotched ? "LeftLugNotchCut" : "LeftLugHoleCut";
            }

            return isNotched ? "RightLugNotchCut" : "RightLugHoleCut";
        }

        /// <summary>
        /// Names for the diameter, offset and depth dimensions, in that order. AddOpeningDimensions
        /// reads them by index 0, 1 and 2.
        /// </summary>
        internal static readonly string[] LugOpeningDimensionNames =
        {
            "d5",
            "LugHoleOffset",
            "LugHoleDepth"
        };

        private static void AddOpeningDimensions(
            ModelDoc2 model,
            SketchSegment circle,
            IRetainingRingGeometry geometry,
            int side)
        {
            // Both distance dimensions run from the circle center to the sketch origin. They
            // differ only in the boolean flag and in their placement coordinates.
            var center = ShaftRetainingRingSketchTools.GetArcCenter(circle);
            var origin = SketchOriginSelector.GetOriginPoint(model);
            // X shared by the diameter and depth dimensions, mirrored by side. Example:
            // HoleCenterX 10, HoleRadius 2 and side -1 give -(10 + 3) = -13.
            double diameterDimensionX = side *
                (geometry.HoleCenterX + geometry.HoleRadius * 1.5);
            SketchConstraintBuilder.AddDiameterDimension(
                model, circle,
                diameterDimensionX,
                geometry.HoleCenterY - geometry.HoleRadius * 1.5,
                LugOpeningDimensionNames[0]);
            SketchConstraintBuilder.AddPointDistanceDimension(
                model, center, origin, true,
                side * geometry.HoleCenterX / 2,
                geometry.HoleCenterY * 1.15,
                LugOpeningDimensionNames[1]);
            SketchConstraintBuilder.AddPointDistanceDimension(
                model, center, origin, false,
                diameterDimensionX,
                geometry.HoleCenterY / 2,
                LugOpeningDimensionNames[2]);
        }
    }
}
