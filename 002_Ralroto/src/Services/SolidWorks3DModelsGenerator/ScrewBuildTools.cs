/*
 * Wraps the selection-driven SolidWorks calls used while building a screw part: creating the axis
 * and offset section planes, opening and closing sketches, selecting features with marks, and
 * hiding reference geometry and sketches. Most methods clear the selection before selecting what
 * the next API call acts on and clear it again afterwards, so an earlier selection does not feed
 * into a call. Failed selections and null or false results from the main steps become
 * InvalidOperationException with a coded message.
 */
using System;

using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal static class ScrewBuildTools {
        /// <summary>
        /// These indexes are passed to ReferencePlaneSelector.GetReferencePlane, and the Front, Top
        /// and Right names are how this code refers to the planes they return.
        /// </summary>
        public const int FrontPlaneIndex = 0;
        public const int TopPlaneIndex = 1;
        public const int RightPlaneIndex = 2;
        public const int RevolveAxisMark = 16;
        /// <summary>
        /// Absolute tolerance for comparing a plane's position with the requested x, in the API's
        /// length units.
        /// </summary>
        private const double PlaneTolerance = 1e-6;

        /// <summary>
        /// InsertAxis2 acts on the current selection, so the Front plane is selected first and the
        /// Top plane appended. The axis then lies where the two planes meet.
        /// </summary>
        public static Feature CreateAxis(ModelDoc2 model, string name) {
            model.ClearSelection2(true);
            SelectReferencePlane(model, FrontPlaneIndex, false);
            SelectReferencePlane(model, TopPlaneIndex, true);
            bool created = model.InsertAxis2(true);
            if (!created)
                throw new InvalidOperationException("[SCREWBUILD-001] Failed to create the screw axis.");

            model.ClearSelection2(true);
            // The new axis is read back as the last feature added before it is renamed and hidden.
            Feature feature = model.Extension.GetLastFeatureAdded();
            if (feature == null)
                throw new InvalidOperationException("[SCREWBUILD-002] Failed to resolve the screw axis feature.");
            SketchDefinitionTools.SetFeatureName(model, feature, name);
            HideReferenceGeometry(model, feature);
            return feature;
        }

        /// <summary>
        /// append false replaces the selection and true adds to it; a missing plane and a failed
        /// select both throw.
        /// </summary>
        public static void SelectReferencePlane(ModelDoc2 model, int planeIndex, bool append) {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, planeIndex);
            if (plane == null || !plane.Select2(append, 0))
                throw new InvalidOperationException("[SCREWBUILD-003] Required reference plane was not found.");
        }

        public static void OpenSketch(ModelDoc2 model, int planeIndex) {
            model.ClearSelection2(true);
            SelectReferencePlane(model, planeIndex, false);
            OpenSketchOnSelection(model);
        }

        public static void OpenSketch(ModelDoc2 model, Feature plane) {
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
                throw new InvalidOperationException("[SCREWBUILD-004] Failed to select a screw section plane.");
            OpenSketchOnSelection(model);
        }

        /// <summary>
        /// InsertSketch toggles sketch mode, so here it opens a sketch on the selected plane, and a
        /// null ActiveSketch afterwards means no sketch opened.
        /// </summary>
        private static void OpenSketchOnSelection(ModelDoc2 model) {
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
                throw new InvalidOperationException("[SCREWBUILD-005] Failed to open a screw sketch.");
        }

        /// <summary>
        /// The same InsertSketch toggle closes the active sketch, and the sketch feature is then
        /// the last feature added. This must follow OpenSketch while that sketch is still open.
        /// </summary>
        public static Feature CloseSketch(ModelDoc2 model) {
            model.SketchManager.InsertSketch(true);
            Feature sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
                throw new InvalidOperationException("[SCREWBUILD-006] Failed to resolve a screw sketch feature.");
            model.ClearSelection2(true);
            return sketch;
        }

        /// <summary>
        /// Contour selection is switched off through a dynamic call, and the sketch is then
        /// selected as a whole with the given mark.
        /// </summary>
        public static void SelectSketch(ModelDoc2 model, Feature sketch, int mark) {
            model.ClearSelection2(true);
            ((dynamic)model.SelectionManager).EnableContourSelection = false;
            if (sketch == null || !sketch.Select2(false, mark))
                throw new InvalidOperationException("[SCREWBUILD-007] Failed to select a screw sketch for a feature.");
        }

        public static void AppendSelection(Feature feature, int mark) {
            if (feature == null || !feature.Select2(true, mark))
                throw new InvalidOperationException("[SCREWBUILD-008] Failed to append a screw feature to the selection.");
        }

        /// <summary>
        /// The plane is first offset from the Right plane by x without flipping, and if its
        /// position does not match x it is deleted and rebuilt flipped. Example: x = 0.005 with the
        /// first plane at -0.005 differs by 0.01, which is above the 1e-6 tolerance, so the flipped
        /// plane is tried.
        /// </summary>
        public static Feature CreateSectionPlane(ModelDoc2 model, double x, string name) {
            Feature plane = InsertOffsetPlane(model, x, false);
            if (!IsPlaneAt(plane, x)) {
                DeleteFeature(model, plane);
                plane = InsertOffsetPlane(model, x, true);
            }
            if (!IsPlaneAt(plane, x))
                throw new InvalidOperationException("[SCREWBUILD-009] Section plane was created on the wrong side of the origin.");
            SketchDefinitionTools.SetFeatureName(model, plane, name);
            HideReferenceGeometry(model, plane);
            return plane;
        }

        private static Feature InsertOffsetPlane(ModelDoc2 model, double distance, bool isFlipped) {
            // The two flags are combined with a bitwise OR into the constraint argument of
            // InsertRefPlane.
            const int offsetedType = 8;
            const int reverseDirection = 256;
            int reverse = isFlipped ? reverseDirection : 0;

            model.ClearSelection2(true);
            SelectReferencePlane(model, RightPlaneIndex, false);
            object plane = model.FeatureManager.InsertRefPlane(offsetedType | reverse, distance, 0, 0, 0, 0);
            model.ClearSelection2(true);
            Feature feature = plane == null ? null : model.Extension.GetLastFeatureAdded();
            if (feature == null)
                throw new InvalidOperationException("[SCREWBUILD-010] Failed to create a screw section plane.");
            return feature;
        }

        /// <summary>
        /// MathTransform.ArrayData keeps the translation in elements 9 to 11, so data[9] is the
        /// plane's x offset. When the transform or its data cannot be read, the method returns true
        /// and the position check passes.
        /// </summary>
        private static bool IsPlaneAt(Feature plane, double x) {
            var reference = plane.GetSpecificFeature2() as RefPlane;
            var transform = reference == null ? null : reference.Transform;
            var data = transform == null ? null : transform.ArrayData as double[];
            return data == null || data.Length < 12 || Math.Abs(data[9] - x) < PlaneTolerance;
        }

        /// <summary>
        /// The feature is deleted only if it can be selected; otherwise it stays and no error is
        /// raised.
        /// </summary>
        private static void DeleteFeature(ModelDoc2 model, Feature feature) {
            model.ClearSelection2(true);
            if (feature.Select2(false, 0))
                model.EditDelete();
            model.ClearSelection2(true);
        }

        /// <summary>
        /// BlankRefGeom hides the selected reference geometry, and the method throws if the feature
        /// cannot be selected first.
        /// </summary>
        public static void HideReferenceGeometry(ModelDoc2 model, Feature feature) {
            model.ClearSelection2(true);
            if (feature == null || !feature.Select2(false, 0))
                throw new InvalidOperationException("[SCREWBUILD-011] Failed to select screw reference geometry for hiding.");
            model.BlankRefGeom();
            model.ClearSelection2(true);
        }

        public static void HideSketch(ModelDoc2 model, Feature sketch) {
            model.ClearSelection2(true);
            if (sketch == null || !sketch.Select2(false, 0))
                throw new InvalidOperationException("[SCREWBUILD-012] Failed to select a screw sketch for hiding.");
            model.BlankSketch();
            model.ClearSelection2(true);
        }
    }
}
