using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds a parallel pin with internal thread: the revolved body, the drilled and counterbored
    /// thread hole and its countersink cut from the threaded end, then the cosmetic thread.
    /// </summary>
    internal sealed class InternalThreadPinModelGenerator
    {
        public ModelDoc2 GenerateInternalThreadPin(SldWorks application, StandardProductParameters parameters)
        {
            InternalThreadPinGeometry geometry = InternalThreadPinGeometry.Create(parameters);
            ModelDoc2 model = InternalThreadPinSketchTools.CreatePartDocument(application);
            InternalThreadPinSketchTools.Revolve(model,
                InternalThreadPinBodyProfileBuilder.CreateProfileSketch(application, model, geometry), false, "BodyRevolve");
            InternalThreadPinSketchTools.Revolve(model,
                InternalThreadPinHoleProfileBuilder.CreateProfileSketch(application, model, geometry), true, "ThreadHoleCut");
            InternalThreadPinSketchTools.Revolve(model,
                InternalThreadPinCountersinkProfileBuilder.CreateProfileSketch(application, model, geometry), true, "CountersinkCut");
            InternalThreadBuilder.AddBlindCosmeticThread(model, geometry.ThreadDiameter, geometry.ThreadLength, geometry.ThreadCallout);
            model.ViewZoomtofit2();
            return model;
        }
    }
}
