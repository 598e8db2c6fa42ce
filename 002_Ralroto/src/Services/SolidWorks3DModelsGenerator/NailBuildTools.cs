/*
 * Wraps the SolidWorks selection and feature calls used to build a nail part. It opens and closes
 * named sketches on reference planes or on offset section planes, selects sketches and features
 * with marks, and makes full-circle circular patterns. Each step sets up or clears the selection
 * itself. When SolidWorks returns null or a selection fails, it throws InvalidOperationException
 * with a coded message. A sketch opened with OpenSketch or OpenSectionSketch is ended by
 * CloseSketch, and the closed sketch feature it returns feeds SelectSketch.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator {

    /// <summary>
    /// Provides deterministic SolidWorks operations for nail parts.
    /// </summary>
    internal static class NailBuildTools {
        /// <summary>
        /// Indexes handed to ReferencePlaneSelector.GetReferencePlane; RightPlaneIndex is also the
        /// base for offset section planes.
        /// </summary>
        public const int FrontPlaneIndex = 0;
        public const int TopPlaneIndex = 1;
        public const int RightPlaneIndex = 2;
        public const bool ReverseBossAlongShank = false;
        public const bool ReverseCutAlongShank = true;
        /// <summary>
        /// Select2 marks that tell the circular pattern which selection is the axis (1) and which
        /// is the feature being patterned (4).
        /// </summary>
        private const int PatternAxisMark = 1;
        private const int PatternFeatureMark = 4;
        /// <summary>
        /// A full turn in radians, so pattern instances spread over the whole circle.
        /// </summary>
        private const double FullRevolution = Math.PI * 2d;

        public static void SelectReferencePlane(ModelDoc2 model, int planeIndex, bool append) {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, planeIndex);
            // A plane that exists but cannot be selected raises the same error as a missing one.
            if (plane == null || !plane.Select2(append, 0)) {
                throw new InvalidOperationException("[NAILBUILD-001] Required reference plane was not found.");
            }
        }

        public static string OpenSketch(ModelDoc2 model, int planeIndex, string sketchBaseName) {
            // Clears the selection so that only the chosen plane is selected when the sketch is
            // inserted.
            model.ClearSelection2(true);
            SelectReferencePlane(model, planeIndex, false);
            // InsertSketch(true) opens a sketch on the selected plane; CloseSketch calls it again
            // to leave sketch mode.
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null) {
                throw new InvalidOperationException("[NAILBUILD-002] Failed to open a nail sketch.");
            }
            
            // Returns the name reported by SetActiveSketchName, which callers later pass to
            // CloseSketch.
            return SketchDefinitionTools.SetActiveSketchName(model, sketchBaseName);
        }

        public static string OpenSectionSketch(ModelDoc2 model, double position, string planeBaseName, string sketchBaseName) {
            // A zero offset sketches directly on the right plane instead of creating a plane at
            // distance zero.
            if (position == 0d) {
                return OpenSketch(model, RightPlaneIndex, sketchBaseName);
            }

            Feature plane = CreateSectionPlane(model, position, planeBaseName);
            // Hides the reference geometry, then selects the new plane again so that the sketch is
            // placed on it.
            model.BlankRefGeom();
            plane.Select2(false, 0);
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null) {
                throw new InvalidOperationException("[NAILBUILD-009] Failed to open a nail section sketch.");
            }

            return SketchDefinitionTools.SetActiveSketchName(model, sketchBaseName);
        }

        private static Feature CreateSectionPlane(ModelDoc2 model, double position, string planeBaseName) {
            model.ClearSelection2(true);
            SelectReferencePlane(model, RightPlaneIndex, false);
            // Creates a plane parallel to the right plane at the given distance; both the returned
            // reference and the last added feature must be non-null.
            object reference = model.FeatureManager.InsertRefPlane((int)swRefPlaneReferenceConstraints_e.swRefPlaneReferenceConstraint_Distance, position,
                0, 0, 0, 0);
            Feature plane = model.Extension.GetLastFeatureAdded() as Feature;
            if (reference == null || plane == null) {
                throw new InvalidOperationException("[NAILBUILD-008] Failed to create a nail section plane.");
            }

            SketchDefinitionTools.SetFeatureName(model, plane, planeBaseName);
            if (!plane.Select2(false, 0)) {
                throw new InvalidOperationException("[NAILBUILD-010] Failed to select a nail section plane.");
            }

            return plane;
        }

        public static Feature CloseSketch(ModelDoc2 model, string sketchName) {
            // Runs while the sketch is still active, before InsertSketch exits sketch mode.
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            model.SketchManager.InsertSketch(true);
            // After exiting, the last feature added is the closed sketch.
            Feature sketch = model.Extension.GetLastFeatureAdded() as Feature;
            if (sketch == null) {
                throw new InvalidOperationException("[NAILBUILD-003] Failed to resolve a nail sketch feature.");
            }

            model.ClearSelection2(true);
            return sketch;
        }

        public static void SelectSketch(ModelDoc2 model, Feature sketch, int mark) {
            model.ClearSelection2(true);
            dynamic selection = model.SelectionManager;
            // Contour selection is turned off so that Select2 selects the whole sketch feature.
            selection.EnableContourSelection = false;
            if (sketch == null || !sketch.Select2(false, mark)) {
                throw new InvalidOperationException("[NAILBUILD-004] Failed to select a nail sketch for a feature.");
            }
        }

        public static void AppendSelection(Feature feature, int mark, string errorCode) {
            // Appends to the selection, so selections made earlier with their marks stay in place.
            if (feature == null || !feature.Select2(true, mark)) {
                throw new InvalidOperationException("[" + errorCode + "] Failed to append a nail selection.");
            }
        }

        public static Feature PatternAroundAxis(ModelDoc2 model, Feature feature, Feature axis, int count) {
            model.ClearSelection2(true);
            AppendSelection(axis, PatternAxisMark, "NAILBUILD-005");
            AppendSelection(feature, PatternFeatureMark, "NAILBUILD-006");
            // With equal spacing on, the 2π value is the total angle, so a count of 8 places
            // instances 45° apart.
            Feature pattern = model.FeatureManager.FeatureCircularPattern4(count, FullRevolution, false, "NULL", false, true, false) as Feature;
            if (pattern == null) {
                throw new InvalidOperationException("[NAILBUILD-007] Failed to pattern a nail feature around the axis.");
            }

            // Leaves an empty selection for the next operation.
            model.ClearSelection2(true);
            return pattern;
        }
    }
}
