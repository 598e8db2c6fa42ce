/*
 * Generates a retaining washer part in SolidWorks. It checks the connection, builds and validates
 * geometry from the product parameters, creates a part, sketches the profile, extrudes it to
 * thickness and fillets its corners. Each stage works on the model left by the one before. A
 * failure surfaces as an exception with a RETWASHGEN code or the code of the helper that failed.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class RetainingWasherModelGenerator
    {
        /// <summary>
        /// The +Z unit vector, passed to the corner fillet builder together with the corner radius.
        /// </summary>
        private static readonly double[] ExtrusionDirection = { 0.0, 0.0, 1.0 };

        /// <summary>
        /// Geometry is created and validated before any document is opened, so bad parameters fail
        /// without creating a part. Filleting follows the extrusion, which turns the sketch into a
        /// solid.
        /// </summary>
        public ModelDoc2 GenerateRetainingWasher(
            SldWorks application,
            Models.StandardProducts.StandardProductParameters parameters)
        {
            ValidateApplication(application);
            var geometry = RetainingWasherGeometry.Create(parameters);
            var model = CreatePartDocument(application);
            RetainingWasherProfileBuilder.CreateProfileSketch(application, model, geometry);
            Extrude(model, geometry);
            FilletCorners(model, geometry);
            model.ViewZoomtofit2();
            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application),
                    "[RETWASHGEN-001] SolidWorks application is not connected.");
            }
        }

        /// <summary>
        /// A null or empty default template path stops with RETWASHGEN-002; NewDocument returning
        /// null stops with RETWASHGEN-003.
        /// </summary>
        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            string templatePath = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(templatePath))
            {
                throw new InvalidOperationException(
                    "[RETWASHGEN-002] Default SolidWorks part template is not configured.");
            }

            var model = (ModelDoc2)application.NewDocument(templatePath, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException(
                    "[RETWASHGEN-003] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        private static void Extrude(
            ModelDoc2 model,
            RetainingWasherGeometry geometry)
        {
            // Blind, single-direction extrusion from the sketch plane to a depth of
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
                    "[RETWASHGEN-004] Failed to extrude the retaining washer.");
            }

            WasherSketchBuilder.SetBodyExtrusionNames(model, feature, "s");
            model.ClearSelection2(true);
        }

        private static void FilletCorners(
            ModelDoc2 model,
            RetainingWasherGeometry geometry)
        {
            // Example: CornerRadius is 0.5625 for groove 20, outer 30 and opening 10.
            ContourCornerFilletBuilder.FilletContourCorners(
                model, ExtrusionDirection, geometry.CornerRadius, "CornerFillet");
        }
    }
}
