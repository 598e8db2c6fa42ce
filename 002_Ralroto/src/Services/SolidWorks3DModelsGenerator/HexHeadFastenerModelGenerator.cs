/*
 * Builds a hex head bolt or screw as a SolidWorks part from standard product parameters. The
 * public methods check the application and compute the validated geometry before GenerateFastener
 * runs, so bad parameters throw before any document is opened. GenerateFastener then creates the
 * part, revolves the profile, cuts the hexagon flats from that body and adds the threaded end, in
 * that order, because each step works on the body the previous one left.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class HexHeadFastenerModelGenerator
    {
        public ModelDoc2 GenerateHexHeadBolt(SldWorks application, ralroto.Models.StandardProducts.StandardProductParameters parameters)
        {
            ValidateApplication(application);
            return GenerateFastener(application, HexHeadFastenerGeometry.CreateBolt(parameters));
        }

        public ModelDoc2 GenerateHexHeadScrew(SldWorks application, ralroto.Models.StandardProducts.StandardProductParameters parameters)
        {
            ValidateApplication(application);
            return GenerateFastener(application, HexHeadFastenerGeometry.CreateScrew(parameters));
        }

        private static ModelDoc2 GenerateFastener(SldWorks application, HexHeadFastenerGeometry geometry)
        {
            ModelDoc2 model = HexHeadFastenerPartBuilder.CreatePartDocument(application);
            CreateRevolvedBody(application, model, geometry);
            HexHeadFastenerPartBuilder.CutHexagonFlats(application, model, geometry.WidthAcrossFlats);
            CreateThreadedEnd(model, geometry);
            // Zooming comes last so the view fits the finished body.
            model.ViewZoomtofit2();
            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[HEXFASTGEN-001] SolidWorks application is not connected.");
            }
        }

        private static void CreateRevolvedBody(
            SldWorks application,
            ModelDoc2 model,
            HexHeadFastenerGeometry geometry)
        {
            HexHeadFastenerRevolveProfile profile = HexHeadFastenerProfileBuilder.CreateProfileSketch(application, model, geometry);
            HexHeadFastenerPartBuilder.RevolveProfile(model, profile);
        }

        /// <summary>
        /// The thread uses CosmeticThreadLength rather than ThreadLength, so it stops short of the
        /// under-head radius. Its end chamfer is PointChamfer, whose radial size equals the step
        /// from the shank to the thread root.
        /// </summary>
        private static void CreateThreadedEnd(ModelDoc2 model, HexHeadFastenerGeometry geometry)
        {
            ExternalThreadBuilder.CreateThreadedEnd(
                model,
                new ExternalThreadDefinition
                {
                    ShankRadius = geometry.ShankRadius,
                    MinorDiameter = geometry.MinorDiameter,
                    ThreadLength = geometry.CosmeticThreadLength,
                    EndChamfer = geometry.PointChamfer,
                    ThreadCallout = geometry.ThreadCallout
                });
        }
    }
}
