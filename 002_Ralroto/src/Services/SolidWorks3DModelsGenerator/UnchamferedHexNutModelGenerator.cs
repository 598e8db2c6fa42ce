/*
 * Builds a plain hexagonal nut without chamfers. It computes the geometry from the parameters,
 * creates the part through HexNutBodyBuilder, extrudes the sketch to the nut height, and adds the
 * cosmetic thread last, once the body exists.
 */
using System;
using SolidWorks.Interop.sldworks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class UnchamferedHexNutModelGenerator
    {
        public ModelDoc2 GenerateNut(SldWorks application, StandardProductParameters parameters)
        {
            ValidateApplication(application);
            HexNutGeometry geometry = HexNutGeometry.CreateUnchamfered(parameters);
            ModelDoc2 model = HexNutBodyBuilder.CreatePartDocument(application);
            HexNutBodyBuilder.SketchProfile(application, model, geometry);
            HexNutBodyBuilder.Extrude(model, geometry.Height);
            HexNutBodyBuilder.AddCosmeticThread(model, geometry);
            model.ViewZoomtofit2();
            return model;
        }

        /// <summary>
        /// Runs before any geometry or document work, so a missing connection is reported first.
        /// </summary>
        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(
                    "application",
                    "[UNCHAMFNUT-001] SolidWorks application is not connected.");
            }
        }
    }
}
