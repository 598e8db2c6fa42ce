/*
 * Builds a lifting eye bolt part. It checks the application, derives the geometry from the
 * standard product parameters, opens a new part from the default part template and then adds the
 * revolved body, the revolved eye ring and the threaded end, all on the same ModelDoc2. The order
 * of the two revolves depends on geometry.IsDin580. In that case the eye is revolved first and
 * trimmed at the seat, and the body is revolved after it, so the cut meets only the eye solid
 * because the body does not exist yet. Otherwise the body comes first and no trim step runs.
 */
using System;
using ralroto.Models.StandardProducts;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed partial class LiftingEyeBoltModelGenerator
    {
        private const int FrontPlaneIndex = 0;
        private const int RevolveProfileSelectionMark = 0;
        /// <summary>
        /// Mark placed on the centerline selection so the revolve reads it as the axis, while the
        /// sketch itself keeps mark 0.
        /// </summary>
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// Angle in radians (about 6.283), so the revolve runs a full turn.
        /// </summary>
        private const double FullRevolution = 2d * Math.PI;

        public ModelDoc2 GenerateLiftingEyeBolt(
            SldWorks application,
            StandardProductParameters parameters,
            string standardNumber = "ISO 3266")
        {
            ValidateApplication(application);

            // The geometry object decides IsDin580 and every size used below, so it is resolved
            // before any document is created.
            LiftingEyeBoltGeometry geometry = LiftingEyeBoltGeometry.Create(
                parameters,
                standardNumber);

            ModelDoc2 model = CreatePartDocument(application);
            if (geometry.IsDin580)
            {
                CreateEye(application, model, geometry);
                // The trimmer returns at once when geometry.RequiresSeatTrim is false, so this
                // call may add nothing.
                LiftingEyeBoltSeatTrimmer.TrimEyeBelowSeat(application, model, geometry);
                CreateBody(application, model, geometry);
            }
            else
            {
                CreateBody(application, model, geometry);
                CreateEye(application, model, geometry);
            }

            // The thread is added last, after both revolved solids exist.
            CreateThreadedEnd(model, geometry);

            model.ViewZoomtofit2();
            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(
                    "application",
                    "[EYEBOLTGEN-001] SolidWorks application is not connected.");
            }
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // An empty preference means no default part template is set, and NewDocument is never
            // reached in that case.
            string templatePath = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);

            if (string.IsNullOrEmpty(templatePath))
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-002] Default SolidWorks part template is not configured.");
            }

            ModelDoc2 model = (ModelDoc2)application.NewDocument(
                templatePath,
                (int)swDwgPaperSizes_e.swDwgPaperAsize,
                0d,
                0d);

            if (model == null)
            {
                throw new InvalidOperationException(
                    "[EYEBOLTGEN-003] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        private static void CreateBody(
            SldWorks application,
            ModelDoc2 model,
            LiftingEyeBoltGeometry geometry)
        {
            // The profile builder returns both the closed sketch feature and the centerline the
            // body is revolved about.
            LiftingEyeBoltRevolveProfile profile = LiftingEyeBoltProfileBuilder.CreateProfileSketch(
                application,
                model,
                geometry);
            Feature revolveFeature = CreateRevolvedFeature(
                model,
                profile.SketchFeature,
                profile.Axis,
                "eye bolt body");
            // Fixed feature names let later steps and users find each revolve in the feature tree.
            SketchDefinitionTools.SetFeatureName(model, revolveFeature, "BodyRevolve");
        }

        private static void CreateEye(
            SldWorks application,
            ModelDoc2 model,
            LiftingEyeBoltGeometry geometry)
        {
            EyeSectionSketch sketch = SketchEyeSection(application, model, geometry);
            Feature revolveFeature = CreateRevolvedFeature(
                model,
                sketch.SketchFeature,
                sketch.Axis,
                "eye ring");
            SketchDefinitionTools.SetFeatureName(model, revolveFeature, "EyeRevolve");
        }
    }
}
