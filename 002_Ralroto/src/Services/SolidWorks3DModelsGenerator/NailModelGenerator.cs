using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds a nail: the head at the origin, the shank from its start to the tip, the flutes of a
    /// grooved shank, then the faceted point, the last two patterned around the nail axis.
    /// </summary>
    internal sealed class NailModelGenerator
    {
        public ModelDoc2 GenerateNail(SldWorks application, StandardProductParameters parameters)
        {
            // The geometry is checked in full before a document is created.
            NailGeometry geometry = NailGeometry.Create(parameters);
            ModelDoc2 model = InternalThreadPinSketchTools.CreatePartDocument(application);
            NailHeadBuilder.CreateHead(application, model, geometry);
            NailShankBuilder.CreateShank(application, model, geometry);
            Feature axis = ScrewBuildTools.CreateAxis(model, "NailAxis");
            if (geometry.IsGrooved)
                NailShankBuilder.CreateFlutes(application, model, geometry, axis);
            NailPointBuilder.CreatePoint(application, model, geometry, axis);
            model.ViewZoomtofit2();
            return model;
        }
    }
}
