using ralroto.Models.StandardProducts;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Generates a lifting eye bolt from a revolved body, a revolved eye ring
    /// and an external threaded end.
    /// </summary>
    internal sealed partial class LiftingEyeBoltModelGenerator
    {
    }
}
