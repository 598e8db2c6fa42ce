/*
 * Generates a rolled steel profile model. It checks the application and options, builds and
 * validates the profile parameters, and derives geometry for the requested kind. It then lets the
 * shared hollow-profile workflow create the model, passing a callback that draws this profile's
 * sketch in the model the workflow supplies.
 */
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class RolledSteelProfileModelGenerator
    {
        public ProfileModelGenerationData Generate(SldWorks application, StandardProductParameters parameters,
            StandardProductModelGenerationOptions options, RolledSteelProfileKind kind)
        {
            HollowProfileGenerationWorkflow.ValidateInput(application, options);
            var buildParameters = RolledSteelProfileBuildParameters.Create(parameters, options);
            var geometry = RolledSteelProfileGeometry.Create(buildParameters, kind);

            return HollowProfileGenerationWorkflow.Generate(application, options,
                model => RolledSteelProfileSketchBuilder.Create(application, model, geometry));
        }
    }
}
