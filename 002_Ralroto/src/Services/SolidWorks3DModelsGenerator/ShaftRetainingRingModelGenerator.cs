/*
 * Builds one shaft retaining ring part. The application is checked first, the catalogue row
 * becomes a design-specific geometry, and RetainingRingModelBuilder.CreateRing receives a callback
 * that draws the ring profile in the model it is given.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Orchestrates the creation of one shaft retaining ring part document
    /// through SolidWorks COM.
    /// </summary>
    internal sealed class ShaftRetainingRingModelGenerator
    {
        public ModelDoc2 GenerateShaftRetainingRing(
            SldWorks application,
            StandardProductParameters parameters,
            ShaftRetainingRingDesign design)
        {
            RetainingRingModelBuilder.ValidateApplication(application);

            // Create throws for missing or invalid catalogue values before CreateRing is called.
            ShaftRetainingRingGeometry geometry =
                ShaftRetainingRingGeometry.Create(parameters, design);

            return RetainingRingModelBuilder.CreateRing(
                application,
                geometry,
                model => CreateProfileSketch(application, model, geometry));
        }

        private static void CreateProfileSketch(
            SldWorks application,
            ModelDoc2 model,
            ShaftRetainingRingGeometry geometry)
        {
            // Create yields only stepped or tapered geometry, so any geometry that is not stepped
            // can be cast to the tapered type below.
            if (geometry is ShaftRetainingRingSteppedGeometry stepped)
            {
                ShaftRetainingRingSteppedProfileBuilder.CreateProfileSketch(
                    application,
                    model,
                    stepped);
                return;
            }

            ShaftRetainingRingTaperedProfileBuilder.CreateProfileSketch(
                application,
                model,
                (ShaftRetainingRingTaperedGeometry)geometry);
        }
    }
}
