/*
 * Builds a bore retaining ring model. The application is checked first, then the catalogue row
 * becomes checked geometry, which throws on bad dimensions. The ring builder is then given a
 * callback that draws the design's profile into the model it supplies.
 */
using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator;

internal sealed class BoreRetainingRingModelGenerator
{
    public ModelDoc2 GenerateBoreRetainingRing(
        SldWorks application,
        StandardProductParameters parameters,
        ShaftRetainingRingDesign design)
    {
        RetainingRingModelBuilder.ValidateApplication(application);
        var geometry = BoreRetainingRingGeometry.Create(parameters, design);

        return RetainingRingModelBuilder.CreateRing(application, geometry, model =>
        {
            CreateProfileSketch(application, model, geometry);
        });
    }

    private static void CreateProfileSketch(
        SldWorks application,
        ModelDoc2 model,
        BoreRetainingRingGeometry geometry)
    {
        // Dispatches on the concrete type. Create makes only the stepped or the tapered subclass,
        // so the cast below holds for geometry it built.
        var stepped = geometry as BoreRetainingRingSteppedGeometry;

        if (stepped != null)
        {
            BoreRetainingRingSteppedProfileBuilder.CreateProfileSketch(application, model, stepped);
            return;
        }

        BoreRetainingRingTaperedProfileBuilder.CreateProfileSketch(
            application,
            model,
            (BoreRetainingRingTaperedGeometry)geometry);
    }
}
