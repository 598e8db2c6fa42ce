using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>Builds a hexagon socket shoulder screw: head, shoulder of the catalogue length, then the thread.</summary>
    internal sealed class ShoulderScrewModelGenerator
    {
        public ModelDoc2 GenerateShoulderScrew(SldWorks application, StandardProductParameters parameters)
        {
            // The geometry is checked in full before a document is created.
            return SocketScrewPartBuilder.Build(application, SocketScrewGeometry.Create(parameters, SocketScrewHead.Shoulder));
        }
    }
}
