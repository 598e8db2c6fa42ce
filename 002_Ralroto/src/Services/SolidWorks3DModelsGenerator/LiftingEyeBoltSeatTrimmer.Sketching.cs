/*
 * Creates the closed rectangle sketch for the seat trim cut on the front plane and returns it as a
 * feature. The rectangle is drawn from extent, related, dimensioned and traced, and then the
 * sketch is closed. The newest feature is taken as the sketch, so nothing may be added between
 * closing and fetching.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static partial class LiftingEyeBoltSeatTrimmer
    {
        /// <summary>
        /// Names of the dimensions AddCutSketchDimensions adds, in the order it adds them.
        /// </summary>
        internal static readonly string[] DimensionNames = new[]
        {
            "CutOverrun",
            "SeatTrimWidth",
        };

        private static Feature CreateCutSketch(
            SldWorks application,
            ModelDoc2 model,
            double extent)
        {
            OpenCutSketch(model);

            string sketchName = SketchDefinitionTools.SetActiveSketchName(
                model, "SeatTrimProfile");
            SketchManager sketchManager = model.SketchManager;
            // Every size comes from extent. For example, extent 40 gives the arguments 20, 0, 40
            // and 80.
            RectangleSketch rectangle = SketchPrimitiveBuilder.CreateRectangle(
                sketchManager,
                extent / 2d,
                0d,
                extent,
                extent * 2d);
            AddCutSketchRelations(model, rectangle);
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => AddCutSketchDimensions(model, rectangle, extent));
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Closes the sketch so that GetLastFeatureAdded returns it on the next line.
            sketchManager.InsertSketch(true);

            Feature sketchFeature = model.Extension.GetLastFeatureAdded();
            if (sketchFeature == null)
            {
                throw new System.InvalidOperationException(
                    "[EYEBOLTSEAT-005] Failed to resolve the seating plane cut sketch.");
            }

            return sketchFeature;
        }

        private static void OpenCutSketch(ModelDoc2 model)
        {
            Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(
                model,
                FrontPlaneIndex);
            // The selection is cleared so that only the front plane is selected when InsertSketch
            // opens the new sketch.
            model.ClearSelection2(true);

            if (frontPlane == null || !frontPlane.Select2(false, 0))
            {
                throw new System.InvalidOperationException(
                    "[EYEBOLTSEAT-003] Front reference plane was not found.");
            }

            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new System.InvalidOperationException(
                    "[EYEBOLTSEAT-006] Failed to open the seating plane cut sketch.");
            }
        }
    }
}
