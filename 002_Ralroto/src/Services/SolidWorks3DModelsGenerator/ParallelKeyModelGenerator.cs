/*
 * Reads and validates the key geometry before creating the part, so bad parameters throw before
 * any document exists. It then runs the body builder and the four cut builders on that part with
 * the same geometry, rebuilds it, and returns it in an isometric, zoomed-to-fit view.
 */
using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // Assembles a DIN 6885-1 parallel key: the body, then its counterbores,
    // jacking threads, exit taper and spring pin hole.
    internal sealed class ParallelKeyModelGenerator
    {
        public ModelDoc2 Generate(SldWorks application, StandardProductParameters parameters)
        {
            ParallelKeyGeometry geometry = ParallelKeyGeometry.Read(parameters);
            ModelDoc2 model = StandardPartCadBuilder.CreatePart(application);

            ParallelKeyBodyBuilder.CreateBody(application, model, geometry);
            ParallelKeyCutBuilder.CutCounterbores(application, model, geometry);
            ParallelKeyCutBuilder.AddJackingThreads(model, geometry);
            ParallelKeyCutBuilder.CutExitTaper(application, model, geometry);
            ParallelKeyCutBuilder.CutSpringPinHole(application, model, geometry);

            // A failed rebuild surfaces as an InvalidOperationException instead of returning the
            // model.
            if (!model.EditRebuild3())
            {
                throw new System.InvalidOperationException(
                    "[KEYGEN-001] Failed to rebuild the parallel key model.");
            }

            model.ShowNamedView2("*Isometric", 7);
            model.ViewZoomtofit2();
            return model;
        }
    }
}
