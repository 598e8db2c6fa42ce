using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>Builds a hexagon socket countersunk head screw, whose length is measured overall.</summary>
    internal sealed class SocketCountersunkHeadScrewModelGenerator
    {
        public ModelDoc2 GenerateSocketCountersunkHeadScrew(SldWorks application, StandardProductParameters parameters)
        {
            // The geometry is checked in full before a document is created.
            return SocketScrewPartBuilder.Build(application, SocketScrewGeometry.Create(parameters, SocketScrewHead.Countersunk));
        }
    }
}
