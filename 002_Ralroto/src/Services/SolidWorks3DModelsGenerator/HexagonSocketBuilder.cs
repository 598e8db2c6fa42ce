/*
 * Cuts a hexagon socket into an existing part. A hexagon of the given size is sketched on the
 * right reference plane, and the closed sketch is taken as the last feature added and selected on
 * its own. A blind cut of socketDepth is then made from it. Afterwards the cut is renamed
 * SocketCut and its depth dimension D1 becomes t, alongside the hexagon size dimension s. Each
 * failure throws InvalidOperationException with a HEXSOCKET code.
 */
using System;
using SldWorks = SolidWorks.Interop.sldworks.SldWorks;
using ModelDoc2 = SolidWorks.Interop.sldworks.ModelDoc2;
using Feature = SolidWorks.Interop.sldworks.Feature;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class HexagonSocketBuilder
    {
        /// <summary>
        /// Passed to ReferencePlaneSelector; the plane must exist and select for the sketch to
        /// open.
        /// </summary>
        private const int RightPlaneIndex = 2;      // zero-based Right Plane index
        private const bool ReverseCutIntoHead = true;
        /// <summary>
        /// Name under which the cut depth is found before it is renamed to t.
        /// </summary>
        private const string DepthDimensionName = "D1";

        public static void CutHexagonSocket(SldWorks application, ModelDoc2 model, double socketSize, double socketDepth)
        {
            // The sketch is closed and selected before FeatureCut4, which cuts from the current
            // selection.
            Feature sketch = SketchHexagonSocket(application, model, socketSize);
            SelectSocketSketch(model, sketch);

            Feature cutFeature = model.FeatureManager.FeatureCut4(
                true,            // Sd: single depth
                false,           // Flip side to cut
                ReverseCutIntoHead, // Dir: cut into the selected direction
                0, 0,
                socketDepth,     // D1: cut depth
                0.0,             // D2: not used for blind cut
                false, false, false, false, // draft/taper options
                0.0, 0.0, false, false, false, false,
                false,
                true, true,      // feature scope and auto-select
                false, false, false,
                0, 0.0, false, false);

            if (cutFeature == null)
            {
                throw new InvalidOperationException("[HEXSOCKET-001] Failed to cut the hexagon socket.");
            }

            // The selection is cleared after the cut and before the renaming steps.
            model.ClearSelection2(true);

            SketchDefinitionTools.SetFeatureName(model, cutFeature, "SocketCut");
            SketchDefinitionTools.SetFeatureDimensionName(
                cutFeature,
                DepthDimensionName,
                "t");
        }

        private static Feature SketchHexagonSocket(SldWorks application, ModelDoc2 model, double socketSize)
        {
            Feature rightPlane = ReferencePlaneSelector.GetReferencePlane(model, RightPlaneIndex);
            model.ClearSelection2(true);

            if (rightPlane == null || !rightPlane.Select2(false, 0))
            {
                throw new InvalidOperationException("[HEXSOCKET-002] Right reference plane was not found.");
            }

            // This InsertSketch opens on the selected plane; the one after CreateHexagon closes
            // it.
            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[HEXSOCKET-003] Failed to open the hexagon socket sketch.");
            }

            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "SocketProfile");
            SketchPrimitiveBuilder.CreateHexagon(
                application,
                model,
                model.SketchManager,
                socketSize,
                "s");
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);

            model.SketchManager.InsertSketch(true);
            // Relies on the closed sketch being the newest feature, so nothing may be added in
            // between.
            return GetLastSketchFeature(model);
        }

        private static Feature GetLastSketchFeature(ModelDoc2 model)
        {
            Feature sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
            {
                throw new InvalidOperationException("[HEXSOCKET-004] Failed to resolve the hexagon socket sketch.");
            }

            return sketch;
        }

        private static void SelectSocketSketch(ModelDoc2 model, Feature sketch)
        {
            model.ClearSelection2(true);
            ((dynamic)model.SelectionManager).EnableContourSelection = false;

            if (!sketch.Select2(false, 0))
            {
                throw new InvalidOperationException("[HEXSOCKET-005] Failed to select the hexagon socket sketch.");
            }
        }
    }
}
