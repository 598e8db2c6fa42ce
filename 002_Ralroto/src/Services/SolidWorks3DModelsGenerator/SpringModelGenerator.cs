/*
 * Generates a spring part in SolidWorks. GenerateSpring checks its arguments, derives
 * SpringGeometry from the options, opens a new part from the user's default part template and
 * builds the model in a fixed order. Equations are prepared before any feature exists and finished
 * only after the helix sweeps and the ground-end cuts are done. One list starts with the axis
 * feature and gains each segment's plane and helix. At the end, that list and a walk of the
 * feature tree are used to blank the collected reference geometry and every sketch, and the view
 * is zoomed to fit.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds spring models in the SolidWorks part editor.
    /// </summary>
    internal sealed class SpringModelGenerator
    {
        /// <summary>
        /// Type names that GetTypeName2 reports for 2D and 3D sketch features; IsSketchFeature
        /// compares against them case-sensitively.
        /// </summary>
        private const string SketchFeatureType = "ProfileFeature";
        private const string Sketch3DFeatureType = "3DProfileFeature";

        /// <summary>
        /// The builders are created once per generator and shared by every GenerateSpring call on
        /// it; controlSketchBuilder supplies the axis, the control sketch and each segment's plane.
        /// </summary>
        private readonly SpringControlSketchBuilder controlSketchBuilder =
            new SpringControlSketchBuilder();
        private readonly SpringHelixSweepBuilder sweepBuilder =
            new SpringHelixSweepBuilder();
        private readonly SpringEndGrindingBuilder grindingBuilder =
            new SpringEndGrindingBuilder();

        /// <summary>
        /// Returns the new part document, left open; nothing here saves it.
        /// </summary>
        public ModelDoc2 GenerateSpring(
            SldWorks application,
            SpringModelOptions options)
        {
            // Runs first so that a null application or options fails with ArgumentNullException
            // before SpringGeometry.Create or any SolidWorks call uses them.
            ValidateInput(application, options);
            SpringGeometry geometry = SpringGeometry.Create(options);
            ModelDoc2 model = CreatePartDocument(application);
            SpringEquationLinker.PrepareEquations(model);
            // Collects every reference feature to be blanked at the end. It starts with the axis,
            // and BuildHelixSegments appends a plane and a helix per segment, so 3 segments leave
            // it with 7 features.
            List<Feature> referenceGeometry = new List<Feature>
            {
                controlSketchBuilder.CreateAxis(model)
            };
            // The control sketch feature is handed to the helix, sweep and end-grinding calls, so
            // it must exist before any of them.
            Feature controlSketch = controlSketchBuilder.BuildControlSketch(
                application,
                model,
                geometry);
            BuildHelixSegments(
                application,
                model,
                geometry,
                controlSketch,
                referenceGeometry);
            // Runs only after every segment has been swept and linked, with the same geometry and
            // control sketch.
            grindingBuilder.CutGroundEnds(
                application,
                model,
                geometry,
                controlSketch);
            // Closes the equation setup opened by PrepareEquations and follows every
            // feature-building step, including the helix linking and the end cuts.
            SpringEquationLinker.FinishEquations(model);
            // Hides sketches and the collected reference features, then leaves nothing selected.
            HideConstructionFeatures(model, referenceGeometry);
            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// For segment i, creates a plane at the segment's StartX, builds a helix on that plane
        /// from the control sketch and sweeps the section along it, passing i to each call. Planes
        /// and helixes are appended to referenceGeometry as they are made. Helix heights and active
        /// coils are linked only after all segments exist, with helixFeatures in segment order.
        /// </summary>
        private void BuildHelixSegments(
            SldWorks application,
            ModelDoc2 model,
            SpringGeometry geometry,
            Feature controlSketch,
            IList<Feature> referenceGeometry)
        {
            // Kept apart from referenceGeometry, which also holds the axis and planes, so the
            // linking calls receive helixes only.
            List<Feature> helixFeatures = new List<Feature>();
            for (int i = 0; i < geometry.Segments.Count; i++)
            {
                SpringHelixSegment segment = geometry.Segments[i];
                Feature plane = controlSketchBuilder.CreateSegmentPlane(
                    model,
                    segment.StartX,
                    i);
                referenceGeometry.Add(plane);
                Feature helix = sweepBuilder.CreateHelix(
                    application,
                    model,
                    geometry,
                    segment,
                    plane,
                    controlSketch,
                    i);
                referenceGeometry.Add(helix);
                sweepBuilder.SweepSection(
                    application,
                    model,
                    geometry,
                    segment,
                    helix,
                    controlSketch,
                    i);
                helixFeatures.Add(helix);
            }

            sweepBuilder.LinkHelixHeights(
                model,
                geometry,
                helixFeatures);
            sweepBuilder.LinkActiveCoils(
                model,
                geometry,
                helixFeatures);
        }

        /// <summary>
        /// Sketches are found by a full tree walk from FirstFeature, while reference geometry comes
        /// only from the collected list; the final ClearSelection2 drops the selection left by the
        /// last blank.
        /// </summary>
        private static void HideConstructionFeatures(
            ModelDoc2 model,
            IList<Feature> referenceGeometry)
        {
            Feature feature = model.FirstFeature() as Feature;
            HideSketchFeatures(model, feature);
            HideReferenceGeometry(model, referenceGeometry);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Walks the top-level features with GetNextFeature and descends into each one's
        /// sub-features, so sketches nested under other features are reached too.
        /// </summary>
        private static void HideSketchFeatures(
            ModelDoc2 model,
            Feature feature)
        {
            Feature current = feature;
            while (current != null)
            {
                HideSketchFeature(model, current);
                HideSketchSubFeatures(model, current.GetFirstSubFeature()
                    as Feature);
                current = current.GetNextFeature() as Feature;
            }
        }

        /// <summary>
        /// Depth-first walk: each sub-feature is handled, then its own children, then its next
        /// sibling via GetNextSubFeature; recursion depth follows the nesting depth.
        /// </summary>
        private static void HideSketchSubFeatures(
            ModelDoc2 model,
            Feature feature)
        {
            Feature current = feature;
            while (current != null)
            {
                HideSketchFeature(model, current);
                HideSketchSubFeatures(model, current.GetFirstSubFeature()
                    as Feature);
                current = current.GetNextSubFeature() as Feature;
            }
        }

        /// <summary>
        /// Non-sketch features are skipped. A sketch that cannot be selected aborts generation with
        /// SPRINGGEN-005 instead of being left visible.
        /// </summary>
        private static void HideSketchFeature(
            ModelDoc2 model,
            Feature feature)
        {
            if (!IsSketchFeature(feature))
            {
                return;
            }

            // The selection is cleared before each single-feature select so that BlankSketch acts
            // on this sketch alone.
            model.ClearSelection2(true);
            if (!feature.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[SPRINGGEN-005] Failed to select a spring sketch " +
                    "for hiding.");
            }

            model.BlankSketch();
        }

        private static bool IsSketchFeature(Feature feature)
        {
            // A null feature or a null type name becomes an empty string, which matches neither
            // constant, so the result is false rather than an exception.
            string typeName = feature == null
                ? string.Empty
                : feature.GetTypeName2() ?? string.Empty;
            return string.Equals(
                typeName,
                SketchFeatureType,
                StringComparison.Ordinal) ||
                string.Equals(
                    typeName,
                    Sketch3DFeatureType,
                    StringComparison.Ordinal);
        }

        private static void HideReferenceGeometry(
            ModelDoc2 model,
            IEnumerable<Feature> features)
        {
            // Blanking follows list order: the axis first, then the plane and helix of each
            // segment.
            foreach (Feature feature in features)
            {
                HideReferenceFeature(model, feature);
            }
        }

        private static void HideReferenceFeature(
            ModelDoc2 model,
            Feature feature)
        {
            model.ClearSelection2(true);
            // A null entry in the list is treated like a failed selection and throws
            // SPRINGGEN-006.
            if (feature == null || !feature.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[SPRINGGEN-006] Failed to select spring reference " +
                    "geometry for hiding.");
            }

            model.BlankRefGeom();
        }

        private static ModelDoc2 CreatePartDocument(
            SldWorks application)
        {
            // Reads the template path from the user's default-part-template preference; a null or
            // empty value throws SPRINGGEN-001 before NewDocument is called.
            string template = application
                .GetUserPreferenceStringValue(
                    (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
            {
                throw new InvalidOperationException(
                    "[SPRINGGEN-001] Default SolidWorks part template " +
                    "is not configured.");
            }

            // The template is passed with zero paper size, width and height; a null result throws
            // SPRINGGEN-002.
            ModelDoc2 model =
                (ModelDoc2)application.NewDocument(template, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGGEN-002] Failed to create a new SolidWorks " +
                    "part document.");
            }

            return model;
        }

        private static void ValidateInput(
            SldWorks application,
            SpringModelOptions options)
        {
            if (application == null)
            {
                throw new ArgumentNullException(
                    "application",
                    "[SPRINGGEN-003] SolidWorks application is not available.");
            }

            if (options == null)
            {
                throw new ArgumentNullException(
                    "options",
                    "[SPRINGGEN-004] Spring parameters are not provided.");
            }
        }
    }
}
