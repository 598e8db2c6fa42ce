/*
 * Builds a SolidWorks part for a reduced-shank hex head bolt. It validates the catalogue row into
 * geometry, opens a part document, revolves the bolt profile, cuts the hexagon flats and adds the
 * threaded end. It then zooms to fit and returns the model.
 */
using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ReducedShankHexHeadBoltModelGenerator
    {
        public ModelDoc2 GenerateReducedShankHexHeadBolt(SldWorks application, StandardProductParameters parameters)
        {
            if (application == null)
            {
                throw new System.ArgumentNullException("application", "[RSHANKGEN-001] SolidWorks application is not connected.");
            }
            // Geometry is built and validated before any document exists, so a rejected row throws
            // without creating a part.
            ReducedShankHexHeadBoltGeometry geometry = ReducedShankHexHeadBoltGeometry.Create(parameters);
            ModelDoc2 model = HexHeadFastenerPartBuilder.CreatePartDocument(application);
            CreateRevolvedBody(application, model, geometry);
            // The flats are cut from the revolved body, so this step must come after
            // CreateRevolvedBody.
            HexHeadFastenerPartBuilder.CutHexagonFlats(application, model, geometry.Fastener.WidthAcrossFlats);
            CreateThreadedEnd(model, geometry);
            model.ViewZoomtofit2();
            return model;
        }

        private static void CreateRevolvedBody(SldWorks application, ModelDoc2 model, ReducedShankHexHeadBoltGeometry geometry)
        {
            ReducedShankRevolveProfile sketch = ReducedShankHexHeadBoltProfileBuilder.CreateProfileSketch(application, model, geometry);
            HexHeadFastenerPartBuilder.RevolveProfile(model, sketch);
        }

        private static void CreateThreadedEnd(ModelDoc2 model, ReducedShankHexHeadBoltGeometry geometry)
        {
            HexHeadFastenerGeometry fastener = geometry.Fastener;
            // The thread uses the full thread radius rather than the thinner shank, and its end
            // chamfer is the point chamfer derived from the two diameters.
            ExternalThreadDefinition thread = new ExternalThreadDefinition
            {
                ShankRadius = geometry.ThreadRadius,
                MinorDiameter = fastener.MinorDiameter,
                ThreadLength = fastener.ThreadLength,
                EndChamfer = geometry.PointChamfer,
                ThreadCallout = fastener.ThreadCallout
            };
            ExternalThreadBuilder.CreateThreadedEnd(model, thread);
        }
    }
}
