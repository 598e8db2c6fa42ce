using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>Builds a hexagon socket button head screw: domed head, socket and threaded shank.</summary>
    internal sealed class SocketButtonHeadScrewModelGenerator
    {
        public ModelDoc2 GenerateSocketButtonHeadScrew(SldWorks application, StandardProductParameters parameters)
        {
            // The geometry is checked in full before a document is created.
            return SocketScrewPartBuilder.Build(application, SocketScrewGeometry.Create(parameters, SocketScrewHead.Button));
        }
    }
}
