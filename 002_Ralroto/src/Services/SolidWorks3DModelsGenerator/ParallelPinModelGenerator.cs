/*
 * Checks the pin parameters and builds its geometry, opens a part from the default template, then
 * revolves one closed half profile a full turn around its centerline to make the only body.
 */
using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>Builds a parallel pin: one revolved body with chamfered or crowned ends.</summary>
    internal sealed class ParallelPinModelGenerator
    {
        public ModelDoc2 GenerateParallelPin(SldWorks application, StandardProductParameters parameters)
        {
            // Create throws on invalid sizes, so no document is opened for a bad pin.
            ParallelPinGeometry geometry = ParallelPinGeometry.Create(parameters);
            ModelDoc2 model = InternalThreadPinSketchTools.CreatePartDocument(application);
            InternalThreadPinRevolveSketch body = ParallelPinEndsProfileBuilder.CreateProfileSketch(application, model, geometry);
            InternalThreadPinSketchTools.Revolve(model, body, false, "BodyRevolve");
            model.ViewZoomtofit2();
            return model;
        }
    }
}
