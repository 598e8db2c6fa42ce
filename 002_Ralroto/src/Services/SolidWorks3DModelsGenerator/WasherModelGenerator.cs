/*
 * Builds a flat ring washer as a SolidWorks part. GenerateWasher checks the parameters, converts
 * both diameters to radii and the thickness to a length through ProductLengthUnits, and creates a
 * part from the user's default part template. WasherSketchBuilder then draws the ring sketch,
 * which is extruded one way by the thickness. Bad input is caught before any document is opened,
 * and each failure throws with a WASHERGEN code.
 */
using ralroto.Models.StandardProducts;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class WasherModelGenerator
    {
        public ModelDoc2 GenerateWasher(
            SldWorks application,
            StandardProductParameters parameters)
        {
            ValidateInput(application, parameters);

            // The .Value reads cannot hit a missing value, because ValidateInput has already
            // required all three.
            var outerRadius = ProductLengthUnits.GetRadiusInMeters(parameters.OuterDiameter.Value, parameters.Unit);
            var innerRadius = ProductLengthUnits.GetRadiusInMeters(parameters.InnerDiameter.Value, parameters.Unit);
            var thickness = ProductLengthUnits.GetLengthInMeters(parameters.Thickness.Value, parameters.Unit);
            var model = CreatePartDocument(application);
            WasherSketchBuilder.CreateRingSketch(application, model, outerRadius, innerRadius);
            ExtrudeProfile(model, thickness);

            model.ViewZoomtofit2();
            return model;
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // The template comes from the default part template preference, so a setup without one
            // stops here with WASHERGEN-006.
            var templatePath = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);

            if (string.IsNullOrEmpty(templatePath))
            {
                throw new InvalidOperationException("[WASHERGEN-006] Default SolidWorks part template is not configured.");
            }

            var model = (ModelDoc2)application.NewDocument(templatePath, 0, 0, 0);

            if (model == null)
            {
                throw new InvalidOperationException("[WASHERGEN-007] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        private static void ExtrudeProfile(ModelDoc2 model, double thickness)
        {
            // A blind extrusion in one direction from the sketch plane, so the washer grows by the
            // thickness on one side of the ring sketch.
            var feature = model.FeatureManager.FeatureExtrusion2(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                thickness,
                0.0,
                false,
                false,
                false,
                false,
                0.0,
                0.0,
                false,
                false,
                false,
                false,
                true,
                true,
                true,
                (int)swStartConditions_e.swStartSketchPlane,
                0.0,
                false);

            if (feature == null)
            {
                throw new InvalidOperationException("[WASHERGEN-008] Failed to extrude the washer profile.");
            }

            WasherSketchBuilder.SetBodyExtrusionNames(model, feature, "s");
        }

        private static void ValidateInput(
            SldWorks application,
            StandardProductParameters parameters)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[WASHERGEN-001] SolidWorks application is not connected.");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters", "[WASHERGEN-002] Washer parameters are not provided.");
            }

            var innerDiameter = parameters.InnerDiameter;
            var outerDiameter = parameters.OuterDiameter;
            var thickness = parameters.Thickness;

            // All three values must be present before any comparison, so a partly filled parameter
            // set reports WASHERGEN-003 rather than a size error.
            if (!innerDiameter.HasValue || !outerDiameter.HasValue || !thickness.HasValue)
            {
                throw new ArgumentException("[WASHERGEN-003] Inner diameter, outer diameter and thickness are required.");
            }

            // Zero counts as invalid, the same as negative values.
            if (innerDiameter.Value <= 0m || outerDiameter.Value <= 0m || thickness.Value <= 0m)
            {
                throw new ArgumentException("[WASHERGEN-004] Washer dimensions must be greater than zero.");
            }

            // Equal diameters are rejected too, since they leave no ring between the circles; 8
            // and 8 fail, while 8.4 and 16 pass.
            if (innerDiameter.Value >= outerDiameter.Value)
            {
                throw new ArgumentException("[WASHERGEN-005] Inner diameter must be smaller than outer diameter.");
            }
        }
    }
}
