/*
 * Runs one spring request against a running SolidWorks session and reports the outcome as a
 * StandardProductModelGenerationResult instead of throwing. GenerateSpring connects to SolidWorks,
 * imports the optional material and records the active assembly. It then builds the part, assigns
 * the material, opens the save dialog and starts interactive insertion into that assembly. Any
 * exception along the way becomes a failed result whose message carries a bracketed code.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using System;
    using global::SolidWorks.Interop.sldworks;
    using ralroto.Models.Materials;
    using ralroto.Services.Materials;

    internal sealed class SpringModelGenerationService
    {
        private readonly SpringModelGenerator generator = new SpringModelGenerator();
        private readonly GeneratedModelSavePromptService savePromptService = new GeneratedModelSavePromptService();
        private readonly GeneratedModelAssemblyInsertionService assemblyInsertionService = new GeneratedModelAssemblyInsertionService();
        private readonly SolidWorksMaterialImportService materialImportService = new SolidWorksMaterialImportService();
        private readonly MaterialAssignmentService materialAssignmentService = new MaterialAssignmentService();

        public StandardProductModelGenerationResult Generate(SpringModelOptions options)
        {
            // With no material, both the import and the assignment are skipped.
            return Generate(options, null, "");
        }

        public StandardProductModelGenerationResult Generate(SpringModelOptions options, SolidWorksMaterial material, string standard)
        {
            if (options == null)
            {
                return CreateFailedResult("[SPRINGSVC-001] Spring parameters are not available.");
            }

            // One catch covers the whole run, so SolidWorks and builder errors reach the caller
            // only as a failed result.
            try
            {
                return GenerateSpring(options, material, standard);
            }
            catch (Exception exception)
            {
                return CreateFailedResult(GetExceptionDiagnostic(exception));
            }
        }

        private StandardProductModelGenerationResult GenerateSpring(SpringModelOptions options, SolidWorksMaterial material, string standard)
        {
            // A missing SolidWorks instance gets its own status rather than a failure.
            var application = SolidWorksConnectionService.GetRunningApplication();

            if (application == null)
            {
                return new StandardProductModelGenerationResult(StandardProductModelGenerationStatus.SolidWorksNotRunning,
                    "", "", "", StandardProductBuildTarget.Unknown, false, false, false, false);
            }

            SolidWorksConnectionService.ShowAndActivate(application);
            // Read before the import, so a material without a designation stops the run with
            // SPRINGSVC-005 before anything is imported. That bracketed message passes through
            // GetExceptionDiagnostic unchanged.
            string userVisibleMaterialName = GetUserVisibleMaterialName(material);
            MaterialLibraryMutationResult imported = ImportMaterial(application, material, standard);

            if (imported != null && !imported.IsSuccessful)
            {
                return CreateFailedResult("[SPRINGSVC-003] " + imported.ErrorMessage);
            }

            // Captured before the part is generated, so it records the assembly that was active
            // when the request began.
            var targetAssembly = assemblyInsertionService.CaptureActiveAssembly(application);
            var model = generator.GenerateSpring(application, options);
            var assignment = AssignMaterial(model, imported, userVisibleMaterialName);

            if (assignment != null && !assignment.IsSuccessful)
            {
                return CreateFailedResult("[SPRINGSVC-004] " + assignment.ErrorMessage);
            }

            return SavePart(application, targetAssembly, model, options);
        }

        private MaterialLibraryMutationResult ImportMaterial(SldWorks application, SolidWorksMaterial material, string standard)
        {
            return material == null ? null : materialImportService.Import(application, material, standard);
        }

        /// <summary>
        /// A null import means no material was requested, so nothing is assigned. Otherwise the
        /// imported library path and material name are applied without saving the document.
        /// </summary>
        private MaterialAssignmentResult AssignMaterial(ModelDoc2 model, MaterialLibraryMutationResult imported,
            string userVisibleMaterialName)
        {
            return imported == null ? null : materialAssignmentService.ApplyToPart(model, new MaterialAssignmentRequest
            {
                LibraryPath = imported.Library.FilePath,
                MaterialName = imported.Material.Name,
                UserVisibleMaterialName = userVisibleMaterialName,
                ForceAppearance = false,
                SaveDocument = false
            });
        }

        private static string GetUserVisibleMaterialName(SolidWorksMaterial material)
        {
            if (material == null)
            {
                return "";
            }

            if (!string.IsNullOrWhiteSpace(material.Designation))
            {
                return material.Designation.Trim();
            }

            throw new ArgumentException("[SPRINGSVC-005] Web material designation is not available.");
        }

        /// <summary>
        /// Opens the save dialog, starts insertion into the captured assembly, and then reports
        /// Created with the suggested name and the path the model holds at that moment.
        /// </summary>
        private StandardProductModelGenerationResult SavePart(SldWorks application, ModelDoc2 targetAssembly, ModelDoc2 model,
            SpringModelOptions options)
        {
            string fileName = GetDefaultFileName(options);
            string suggestedFileName = GeneratedModelSavePromptService.GetSuggestedFileName("", fileName, model.GetType());
            savePromptService.OpenSaveAsDialog(application, model, "", fileName);
            assemblyInsertionService.StartInteractiveInsertion(application, targetAssembly, model);
            return new StandardProductModelGenerationResult(StandardProductModelGenerationStatus.Created,
                "", suggestedFileName, model.GetPathName(), StandardProductBuildTarget.NewPart, true, true, true, false);
        }

        /// <summary>
        /// A round compression spring with outer diameter 20, wire 2 and free length 50 gives
        /// "Spring compression D20 d2 L50". A 3 by 1.5 rectangular section puts "3x1.5" in place of
        /// "d2". Any type other than Extension is named compression.
        /// </summary>
        private static string GetDefaultFileName(SpringModelOptions options)
        {
            string type = options.Type == SpringType.Extension ? "extension" : "compression";
            string section = options.Section == SpringSectionShape.Round
                ? "d" + FormatSize(options.WireDiameter)
                : FormatSize(options.SectionWidth) + "x" + FormatSize(options.SectionThickness);

            return "Spring " + type + " D" + FormatSize(options.OuterDiameter) + " " + section +
                " L" + FormatSize(options.FreeLength);
        }

        private static string FormatSize(decimal value)
        {
            // Writes at most three decimals with a dot; for example, 2.500 gives "2.5" and 1.2346
            // gives "1.235".
            return value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Keeps a message that already carries a code, meaning it starts with "[" and has "]"
        /// after at least one character. "[SPRINGSWEEP-007] ..." is kept, "[]x" or plain text gets
        /// the SPRINGSVC-002 prefix, and an empty message gets a default text.
        /// </summary>
        private static string GetExceptionDiagnostic(Exception exception)
        {
            string message = exception == null ? "" : exception.Message;

            if (!string.IsNullOrWhiteSpace(message) && message.StartsWith("[", StringComparison.Ordinal) &&
                message.IndexOf(']') > 1)
            {
                return message;
            }

            return "[SPRINGSVC-002] " + (string.IsNullOrWhiteSpace(message) ? "Spring generation failed." : message);
        }

        private static StandardProductModelGenerationResult CreateFailedResult(string message)
        {
            return new StandardProductModelGenerationResult(StandardProductModelGenerationStatus.Failed, message, "", "",
                StandardProductBuildTarget.Unknown, false, false, false, false);
        }
    }
}
