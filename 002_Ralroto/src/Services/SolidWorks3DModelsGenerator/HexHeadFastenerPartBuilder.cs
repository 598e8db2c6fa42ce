/*
 * Performs the SolidWorks feature operations for a hex head fastener part: it creates the document
 * from the default part template, revolves the prepared profile into a solid and cuts the hexagon
 * flats from a sketch on a reference plane. Each feature call acts on the current selection, so
 * every operation first clears the selection and then selects its inputs explicitly. Each step
 * throws a coded InvalidOperationException when SolidWorks returns null or false, and successful
 * features are renamed through SketchDefinitionTools.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class HexHeadFastenerPartBuilder
    {
        private const int RightPlaneIndex = 2;
        private const int RevolveProfileSelectionMark = 0;
        /// <summary>
        /// Mark given to the axis selection so the revolve can tell the axis apart from the profile
        /// sketch, which is selected with mark 0.
        /// </summary>
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// The angle is in radians, so 2π sweeps the profile through a full turn.
        /// </summary>
        private const double FullRevolution = 2.0 * Math.PI;
        private const bool ReverseCutAlongFastener = true;
        private const bool CutOutsideHexagon = true;

        public static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            // Throws when no default part template path is configured, since NewDocument needs
            // one.
            string templatePath = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(templatePath))
            {
                throw new InvalidOperationException("[HEXHEADPART-001] Default SolidWorks part template is not configured.");
            }

            // Zero paper size, width and height are passed; a null return means SolidWorks did not
            // create the document.
            ModelDoc2 model = (ModelDoc2)application.NewDocument(templatePath, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException("[HEXHEADPART-002] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        public static void RevolveProfile(ModelDoc2 model, HexHeadFastenerRevolveProfile profile)
        {
            // Selection must come first, because FeatureRevolve2 takes the profile and the axis
            // from whatever is selected.
            SelectRevolveProfile(model, profile);
            // A single-direction, blind, solid revolve through FullRevolution, merged into the
            // part.
            Feature feature = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                FullRevolution,
                0.0,
                false,
                false,
                0.0,
                0.0,
                (int)swThinWallType_e.swThinWallOneDirection,
                0.0,
                0.0,
                true,
                true,
                true);
            if (feature == null)
            {
                throw new InvalidOperationException("[HEXHEADPART-003] Failed to revolve the fastener body.");
            }

            SketchDefinitionTools.SetFeatureName(model, feature, "BodyRevolve");
        }

        private static void SelectRevolveProfile(ModelDoc2 model, HexHeadFastenerRevolveProfile profile)
        {
            // Clearing first stops stale selections from joining the feature. Contour selection is
            // turned off so the whole sketch feature is picked rather than a single region.
            model.ClearSelection2(true);
            SelectionMgr selectionManager = model.SelectionManager;
            selectionManager.EnableContourSelection = false;
            if (!profile.SketchFeature.Select2(false, 0))
            {
                throw new InvalidOperationException("[HEXHEADPART-004] Failed to select the fastener profile sketch.");
            }

            SelectData axisSelection = selectionManager.CreateSelectData();
            axisSelection.Mark = RevolveAxisSelectionMark;
            // Append is true here so the axis is added to the sketch selection instead of
            // replacing it.
            if (!profile.Axis.Select4(true, axisSelection))
            {
                throw new InvalidOperationException("[HEXHEADPART-005] Failed to select the fastener revolution axis.");
            }
        }

        public static void CutHexagonFlats(SldWorks application, ModelDoc2 model, double widthAcrossFlats)
        {
            // The hexagon is sketched and the sketch is reselected before the cut, since
            // FeatureCut4 works on the current selection.
            Feature sketch = SketchHexagonFlats(application, model, widthAcrossFlats);
            SelectHexagonSketch(model, sketch);
            // A single-direction, through-all cut with the flip-side flag set, so it removes the
            // material outside the closed hexagon rather than inside it.
            Feature feature = model.FeatureManager.FeatureCut4(
                true,
                true,
                true,
                (int)swEndConditions_e.swEndCondThroughAll,
                (int)swEndConditions_e.swEndCondBlind,
                0.0,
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
                false,
                true,
                true,
                false,
                false,
                false,
                (int)swStartConditions_e.swStartSketchPlane,
                0.0,
                false,
                false);
            if (feature == null)
            {
                throw new InvalidOperationException("[HEXHEADPART-006] Failed to cut the hexagon head flats.");
            }

            // The selection is cleared afterwards so later features do not pick up the hexagon
            // sketch.
            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, feature, "HexagonCut");
        }

        private static Feature SketchHexagonFlats(SldWorks application, ModelDoc2 model, double widthAcrossFlats)
        {
            Feature rightPlane = ReferencePlaneSelector.GetReferencePlane(model, RightPlaneIndex);
            model.ClearSelection2(true);
            if (rightPlane == null || !rightPlane.Select2(false, 0))
            {
                throw new InvalidOperationException("[HEXHEADPART-007] Right reference plane was not found.");
            }

            // InsertSketch toggles sketch mode: this call opens a sketch on the selected plane,
            // and the later call closes it.
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[HEXHEADPART-008] Failed to open the hexagon head sketch.");
            }

            string activeSketchName = SketchDefinitionTools.SetActiveSketchName(model, "HexagonProfile");
            SketchPrimitiveBuilder.CreateHexagon(
                application,
                model,
                model.SketchManager,
                widthAcrossFlats,
                "s");
            // The definition is traced while the sketch is still active, before it is closed.
            SketchDefinitionTools.TraceIncompleteDefinition(model, activeSketchName);
            model.SketchManager.InsertSketch(true);
            // After closing, the newest feature is the hexagon sketch, so this must run before any
            // other feature is added.
            return GetLastSketchFeature(model);
        }

        private static Feature GetLastSketchFeature(ModelDoc2 model)
        {
            Feature sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
            {
                throw new InvalidOperationException("[HEXHEADPART-009] Failed to resolve the hexagon head sketch.");
            }

            return sketch;
        }

        private static void SelectHexagonSketch(ModelDoc2 model, Feature sketch)
        {
            model.ClearSelection2(true);
            ((dynamic)model.SelectionManager).EnableContourSelection = false;
            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException("[HEXHEADPART-010] Failed to select the hexagon head sketch.");
            }
        }
    }
}
