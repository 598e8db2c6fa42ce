/*
 * Finds top-level components of an open SolidWorks assembly that point at one part file and swaps
 * them for a part file matching a chosen standard product. TryGetActiveTarget checks the active
 * document and its selection, builds a request, and passes it to TryGetTarget. TryGetTarget looks
 * the assembly up by name and records the requested instances, the total instance count and the
 * part's standard id. Replace checks the product, then ReplaceInAssembly fetches the assembly
 * again, picks the components, finds or builds the new part file, captures mates, runs the
 * SolidWorks replace, rebuilds and repairs mates. Exceptions raised during replacement become a
 * Failed result with a bracketed diagnostic code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Ralroto.SolidWorksAddIn;
using ralroto.Models.StandardProducts;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.StandardProducts
{
    /// <summary>Looks up a standard component and replaces it in SolidWorks.</summary>
    internal sealed class StandardProductReplacementService
    {
        /// <summary>
        /// Used both to recognise part components by path and to name found or generated files;
        /// paths are compared with this extension case-insensitively.
        /// </summary>
        private const string PartExtension = ".SLDPRT";
        /// <summary>
        /// Called again by each resolve or replace operation; a null return is reported as
        /// SolidWorksNotRunning.
        /// </summary>
        private readonly Func<SldWorks> applicationProvider;
        private readonly StandardProductModelGenerationService generationService =
            new StandardProductModelGenerationService();
        private readonly StandardPartIdentityService identityService =
            new StandardPartIdentityService();
        private readonly ReplacedComponentMateRepairService mateRepairService =
            new ReplacedComponentMateRepairService();

        /// <summary>
        /// The default constructor binds to the running SolidWorks session; the internal overload
        /// accepts another provider.
        /// </summary>
        public StandardProductReplacementService()
            : this(SolidWorksConnectionService.GetRunningApplication)
        {
        }

        internal StandardProductReplacementService(Func<SldWorks> applicationProvider)
        {
            // A null provider is rejected here, at construction, rather than at the first
            // operation.
            this.applicationProvider = applicationProvider ?? throw new ArgumentNullException("applicationProvider");
        }

        /// <summary>Resolves the replacement target from a replace request.</summary>
        public StandardProductReplacementStatus TryGetTarget(
            StandardProductReplaceRequest request,
            out StandardProductReplacementTarget target)
        {
            // The target stays null on every return other than Ready.
            target = null;
            SldWorks application = applicationProvider();
            if (application == null)
            {
                return StandardProductReplacementStatus.SolidWorksNotRunning;
            }

            ModelDoc2 assembly = GetAssembly(application, request.AssemblyName);
            if (assembly == null)
            {
                return StandardProductReplacementStatus.AssemblyNotOpen;
            }

            // Instances are every top-level component pointing at PartPath; selected narrows them
            // to the requested names. For example, with three instances of one file and one
            // requested name, selected holds 1 and InstanceCount is 3, so a caller can offer to
            // replace all instances.
            var instances = GetInstances(assembly, request.PartPath);
            var selected = instances
                .Where(component => request.ComponentNames.Contains(component.Name2))
                .ToList();
            if (selected.Count == 0)
            {
                return StandardProductReplacementStatus.ComponentsNotFound;
            }

            target = CreateTarget(request, selected, instances.Count);
            // All selected components share one file because of the path filter, so the first one
            // is enough to read the standard id.
            target.StandardId = GetStandardId(application, selected[0], request.PartPath);
            return StandardProductReplacementStatus.Ready;
        }

        /// <summary>Resolves the target from the active assembly: by the given component names,
        /// or by the current selection when no names are given.</summary>
        public StandardProductReplacementStatus TryGetActiveTarget(
            IList<string> componentNames,
            out StandardProductReplacementTarget target)
        {
            target = null;
            SldWorks application = applicationProvider();
            if (application == null)
            {
                return StandardProductReplacementStatus.SolidWorksNotRunning;
            }

            // ActiveDoc may also be a part or drawing; the AssemblyDoc check turns those into
            // AssemblyNotOpen.
            var assembly = application.ActiveDoc as ModelDoc2;
            if (!(assembly is AssemblyDoc))
            {
                return StandardProductReplacementStatus.AssemblyNotOpen;
            }

            // With no names given, the components currently selected in the assembly are used.
            var selected = componentNames == null || componentNames.Count == 0
                ? SelectedComponentReader.GetComponents(assembly)
                : GetNamedComponents(assembly, componentNames);
            StandardProductReplacementStatus selectionStatus = GetSelectionStatus(selected);
            if (selectionStatus != StandardProductReplacementStatus.Ready)
            {
                return selectionStatus;
            }

            // The request is resolved again through TryGetTarget, which finds the assembly by
            // name, so both entry points end in the same lookup.
            StandardProductReplaceRequest request =
                StandardProductReplaceSelection.CreateRequest(assembly, selected);
            return TryGetTarget(request, out target);
        }

        /// <summary>Components are searched only among the top level, by exact name.</summary>
        private static List<Component2> GetNamedComponents(ModelDoc2 assembly, IList<string> names)
        {
            // Names are matched ordinally, so case matters here, unlike the case-insensitive path
            // comparison.
            var selected = GetTopLevelComponents(assembly)
                .Where(component => names.Contains(component.Name2, StringComparer.Ordinal))
                .ToList();
            // Duplicate requested names count once. If any requested name is missing, an empty
            // list makes the caller report ComponentsNotFound; for example names {"A-1", "A-1",
            // "B-1"} expect 2, and finding only A-1 gives 1, so nothing is returned.
            var expected = names.Distinct(StringComparer.Ordinal).Count();
            if (selected.Count != expected)
            {
                return new List<Component2>();
            }

            return selected;
        }

        /// <summary>Checks the selection in descending priority.</summary>
        private static StandardProductReplacementStatus GetSelectionStatus(List<Component2> components)
        {
            // The first failing check wins, so an empty selection is reported before any part-type
            // or nesting problem.
            if (components.Count == 0)
            {
                return StandardProductReplacementStatus.ComponentsNotFound;
            }

            // Only the first component's path is tested here.
            if (!IsPartPath(components[0].GetPathName()))
            {
                return StandardProductReplacementStatus.NotPart;
            }

            if (!StandardProductReplaceSelection.IsSinglePart(components))
            {
                return StandardProductReplacementStatus.MixedSelection;
            }

            if (StandardProductReplaceSelection.HasNestedComponent(components))
            {
                return StandardProductReplacementStatus.NestedComponent;
            }

            return StandardProductReplacementStatus.Ready;
        }

        private static bool IsPartPath(string path)
        {
            // A null path counts as empty and so fails the check instead of throwing.
            return (path ?? "").EndsWith(PartExtension, StringComparison.OrdinalIgnoreCase);
        }

        private static StandardProductReplacementTarget CreateTarget(
            StandardProductReplaceRequest request,
            List<Component2> selected,
            int instanceCount)
        {
            var target = new StandardProductReplacementTarget
            {
                AssemblyName = request.AssemblyName,
                PartPath = request.PartPath,
                InstanceCount = instanceCount
            };
            // Only the selected names are stored, not COM objects; components are looked up again
            // by name at replacement time.
            target.ComponentNames.AddRange(selected.Select(component => component.Name2));
            return target;
        }

        private int GetStandardId(SldWorks application, Component2 component, string partPath)
        {
            // When the component gives no model, the part is looked up among open documents by its
            // path; the identity service receives whatever this yields, possibly null.
            ModelDoc2 model = component.GetModelDoc2() as ModelDoc2;
            if (model == null)
            {
                model = application.GetOpenDocumentByName(partPath) as ModelDoc2;
            }

            return identityService.GetStandardId(model);
        }

        private static ModelDoc2 GetAssembly(SldWorks application, string assemblyName)
        {
            // A blank name yields null, which callers report as AssemblyNotOpen.
            if (string.IsNullOrWhiteSpace(assemblyName))
            {
                return null;
            }

            // A document with this name that is not an assembly also yields null.
            var document = application.GetOpenDocumentByName(assemblyName) as ModelDoc2;
            if (document is AssemblyDoc)
            {
                return document;
            }

            return null;
        }

        /// <summary>Top-level instances that refer to the same file, whatever their names.</summary>
        private static List<Component2> GetInstances(ModelDoc2 assembly, string partPath)
        {
            // Components are matched by full file path, case-insensitively, regardless of their
            // names.
            return GetTopLevelComponents(assembly)
                .Where(component => IsSamePath(component.GetPathName(), partPath))
                .ToList();
        }

        private static List<Component2> GetTopLevelComponents(ModelDoc2 assembly)
        {
            // GetComponents(true) returns top-level components only; a result that is not an array
            // gives an empty list.
            if (((AssemblyDoc)assembly).GetComponents(true) is object[] components)
            {
                return components.OfType<Component2>().ToList();
            }

            return new List<Component2>();
        }

        private static bool IsSamePath(string first, string second)
        {
            // Null is treated as empty, so two null paths compare equal.
            return string.Equals(first ?? "", second ?? "", StringComparison.OrdinalIgnoreCase);
        }

        public StandardProductReplacementResult Replace(
            StandardProductReplacementTarget target,
            StandardProductItem product,
            StandardProductModelGenerationOptions options,
            bool isAllInstances)
        {
            if (target == null || product == null)
            {
                return CreateFailedResult("[STDREPLACE-010] The replacement target or product is not specified.");
            }

            // An unsupported product returns without a diagnostic message.
            if (!IsReplaceableProduct(product))
            {
                return new StandardProductReplacementResult(
                    StandardProductReplacementStatus.UnsupportedProduct, "");
            }

            // If the product's suggested name equals the current file name, the swap would change
            // nothing. For example, a suggestion of "M8x20" against ".../M8x20.SLDPRT" gives
            // SameProduct.
            string newName = StandardProductModelGenerationService.GetSuggestedModelName(product);
            if (string.Equals(newName, Path.GetFileNameWithoutExtension(target.PartPath), StringComparison.OrdinalIgnoreCase))
            {
                return new StandardProductReplacementResult(
                    StandardProductReplacementStatus.SameProduct, "");
            }

            // Any exception from the replacement steps is turned into a Failed result instead of
            // reaching the caller.
            try
            {
                return ReplaceInAssembly(target, product, options, isAllInstances, newName);
            }
            catch (Exception exception)
            {
                return CreateFailedResult(GetExceptionDiagnostic(exception));
            }
        }

        public static bool IsReplaceableProduct(StandardProductItem product)
        {
            // Profile and excluded products are rejected even when model generation supports them.
            return product != null &&
                StandardProductModelGenerationService.IsSupportedProduct(product) &&
                !StandardProductModelGenerationService.IsProfileProduct(product) &&
                !StandardProductGenerationExclusions.IsExcludedProduct(product);
        }

        private StandardProductReplacementResult ReplaceInAssembly(
            StandardProductReplacementTarget target,
            StandardProductItem product,
            StandardProductModelGenerationOptions options,
            bool isAllInstances,
            string newName)
        {
            // The application and assembly are fetched again because the target holds only names
            // and paths, and documents may have closed since the target was resolved.
            SldWorks application = applicationProvider();
            if (application == null)
            {
                return new StandardProductReplacementResult(
                    StandardProductReplacementStatus.SolidWorksNotRunning, "");
            }

            ModelDoc2 assembly = GetAssembly(application, target.AssemblyName);
            if (assembly == null)
            {
                return new StandardProductReplacementResult(
                    StandardProductReplacementStatus.AssemblyNotOpen, "");
            }

            List<Component2> components = GetComponentsToReplace(
                assembly, target, isAllInstances);
            if (components.Count == 0)
            {
                return new StandardProductReplacementResult(
                    StandardProductReplacementStatus.ComponentsNotFound, "");
            }

            // The new part path is settled, and built if needed, before any component is touched,
            // so a failed build throws before the assembly changes.
            string newPartPath = GetReplacementPartPath(
                application, assembly, target, product, options, newName, out bool isNewPartBuilt);

            MateRepairResult mates = ReplaceComponents(
                application, assembly, components, newPartPath);

            return new StandardProductReplacementResult(
                StandardProductReplacementStatus.Replaced, "")
            {
                ReplacedCount = components.Count,
                NewPartPath = newPartPath,
                IsNewPartBuilt = isNewPartBuilt,
                Mates = mates
            };
        }

        private static List<Component2> GetComponentsToReplace(
            ModelDoc2 assembly,
            StandardProductReplacementTarget target,
            bool isAllInstances)
        {
            var instances = GetInstances(assembly, target.PartPath);
            // With isAllInstances false, only names recorded in the target are kept; names no
            // longer present are dropped, and if none remain the caller reports
            // ComponentsNotFound.
            if (!isAllInstances)
            {
                return instances
                    .Where(component => target.ComponentNames.Contains(component.Name2))
                    .ToList();
            }

            return instances;
        }

        private MateRepairResult ReplaceComponents(
            SldWorks application,
            ModelDoc2 assembly,
            List<Component2> components,
            string newPartPath)
        {
            // The assembly is activated and components resolved first so mates can be captured
            // while the old references still exist.
            ActivateAssembly(application, assembly);
            SetResolved(components);

            ComponentMateSnapshot mateSnapshot = mateRepairService.Capture(application, components);

            // The selection is cleared first so that only the components being replaced are
            // selected when ReplaceComponents runs.
            assembly.ClearSelection2(true);
            foreach (Component2 component in components)
            {
                component.Select4(true, null, false);
            }

            bool isReplaced = ((AssemblyDoc)assembly).ReplaceComponents(
                newPartPath, "", false, true);
            assembly.ClearSelection2(true);

            // A false result throws, and Replace turns it into a Failed result carrying this code.
            if (!isReplaced)
            {
                throw new InvalidOperationException(
                    "[STDREPLACE-011] SolidWorks did not replace the selected components.");
            }

            // The rebuild comes before mate repair so the repair works against the replaced
            // geometry.
            assembly.ForceRebuild3(false);
            return mateRepairService.Repair(application, assembly, mateSnapshot);
        }

        private static void SetResolved(List<Component2> components)
        {
            foreach (Component2 component in components)
            {
                // Only unsuppressed components without a loaded model are set to fully resolved;
                // suppressed ones are left as they are.
                if (component.GetModelDoc2() == null && !component.IsSuppressed())
                {
                    component.SetSuppression2((int)swComponentSuppressionState_e.swComponentFullyResolved);
                }
            }
        }

        private static void ActivateAssembly(SldWorks application, ModelDoc2 assembly)
        {
            int errors = 0;
            // Activation skips the rebuild; the error code is not checked.
            application.ActivateDoc3(assembly.GetTitle(), false, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref errors);
        }

        private string GetReplacementPartPath(
            SldWorks application,
            ModelDoc2 assembly,
            StandardProductReplacementTarget target,
            StandardProductItem product,
            StandardProductModelGenerationOptions options,
            string newName,
            out bool isNewPartBuilt)
        {
            // Lookup order: a file next to the old part, then a matching model under the assembly
            // folder, then a newly built part saved next to the old one.
            isNewPartBuilt = false;
            var fileName = newName + PartExtension;
            // For example, a target of C:\p\M8x16.SLDPRT with newName M8x20 gives
            // C:\p\M8x20.SLDPRT.
            var sidePath = Path.Combine(Path.GetDirectoryName(target.PartPath), fileName);
            if (File.Exists(sidePath))
            {
                return sidePath;
            }

            var projectPath = FindProjectModel(assembly, fileName);
            if (projectPath.Length > 0)
            {
                return projectPath;
            }

            isNewPartBuilt = true;
            return BuildPart(application, product, options, sidePath);
        }

        private static string FindProjectModel(ModelDoc2 assembly, string fileName)
        {
            string assemblyPath = assembly.GetPathName();
            string assemblyFolder = string.IsNullOrWhiteSpace(assemblyPath)
                ? ""
                : Path.GetDirectoryName(assemblyPath);
            // An unsaved assembly has no path, so no folder is searched and "" is returned.
            if (assemblyFolder.Length == 0 || !Directory.Exists(assemblyFolder))
            {
                return "";
            }

            // The first match wins; "" means nothing was found.
            return ExistingStandardProductModelService.FindModelFiles(assemblyFolder, fileName).FirstOrDefault() ?? "";
        }

        private string BuildPart(SldWorks application, StandardProductItem product,
            StandardProductModelGenerationOptions options, string path)
        {
            ModelDoc2 model = generationService.BuildStandardPartModel(application, product, options);
            int errors = 0;
            int warnings = 0;
            // Saved silently in the current format; a failed save throws with the SolidWorks error
            // code.
            bool isSaved = model.Extension.SaveAs(
                path, (int)swSaveAsVersion_e.swSaveAsCurrentVersion,
                (int)swSaveAsOptions_e.swSaveAsOptions_Silent, null, ref errors, ref warnings);
            if (!isSaved)
            {
                throw new InvalidOperationException(
                    "[STDREPLACE-012] The new part was not saved to '" + path + "', SolidWorks error " + errors + ".");
            }

            // The generated document is closed after saving; the replacement then uses the file by
            // its path.
            application.CloseDoc(model.GetTitle());
            return path;
        }

        private static string GetExceptionDiagnostic(Exception exception)
        {
            string message = exception.Message ?? "";
            // Messages that already start with a bracketed code are kept; others get code 013. For
            // example, "Access denied" becomes "[STDREPLACE-013] Access denied".
            if (!message.StartsWith("[", StringComparison.Ordinal))
            {
                return "[STDREPLACE-013] " + message;
            }

            return message;
        }

        private static StandardProductReplacementResult CreateFailedResult(string message)
        {
            return new StandardProductReplacementResult(
                StandardProductReplacementStatus.Failed, message);
        }
    }
}
