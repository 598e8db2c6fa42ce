/*
 * Assigns a material from an on-disk library to a SolidWorks part, either the active document or a
 * part file that is found among the open documents or opened silently. Both entry points pass into
 * ApplyToPart, which validates the material request, turns COM and cast failures into failure
 * results, and sets the material on a target configuration. When a forced appearance is requested
 * for the active configuration, existing appearance overrides are removed first, and the colour is
 * written and read back afterwards. After a rebuild the stored material reference is compared with
 * the request before an optional save and reading of custom property values. The request object is
 * modified along the way: FilePath and ConfigurationName are written back.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models.Materials;

namespace ralroto.Services.Materials
{
    using SolidWorks = global::SolidWorks;
    /// <summary>Applies on-disk SolidWorks material assignments to the active part or a standalone part file.</summary>
    internal sealed class MaterialAssignmentService
    {
        /// <summary>Assigns a typed material request to the active SolidWorks part.</summary>
        public MaterialAssignmentResult ApplyToActivePart(
            SolidWorks.Interop.sldworks.SldWorks application,
            MaterialAssignmentRequest request)
        {
            if (application == null) { return MaterialAssignmentResult.Failure("SolidWorks is not running."); }
            // A document whose ActiveDoc is not a ModelDoc2 yields null through the as-cast, and
            // is then reported as having no active document.
            SolidWorks.Interop.sldworks.ModelDoc2 document =
                application.ActiveDoc as SolidWorks.Interop.sldworks.ModelDoc2;
            if (document == null) { return MaterialAssignmentResult.Failure("SolidWorks has no active document."); }
            // The interface cast selects the SolidWorks GetType, which returns a document type
            // code, instead of object.GetType.
            if (((SolidWorks.Interop.sldworks.IModelDoc2)document).GetType() != (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART)
            {
                return MaterialAssignmentResult.Failure("The active SolidWorks document is not a part.");
            }
            // The request is updated with the active document's path so the result reports where
            // the material went; a null path is stored as an empty string.
            request.FilePath = document.GetPathName() ?? "";
            return ApplyToPart(document, request);
        }

        /// <summary>Assigns a typed material request to a standalone part file.</summary>
        public MaterialAssignmentResult ApplyToFile(
            SolidWorks.Interop.sldworks.SldWorks application,
            MaterialAssignmentRequest request)
        {
            // ValidateFileRequest returns an empty string when the request is usable and a
            // user-facing message otherwise.
            string validation = ValidateFileRequest(application, request);
            if (validation.Length > 0) { return MaterialAssignmentResult.Failure(validation); }
            bool openedByService;
            SolidWorks.Interop.sldworks.ModelDoc2 document = GetOrOpenPart(application, request.FilePath, out openedByService);
            if (document == null) { return MaterialAssignmentResult.Failure("The SolidWorks part could not be opened."); }
            MaterialAssignmentResult result = ApplyToPart(document, request);
            // Documents that were already open are left open, and a document opened here is closed
            // only after a successful, saved assignment, so an unsaved or failed change stays open
            // in SolidWorks.
            if (openedByService && result.IsSuccessful && result.Saved)
            {
                // CloseDoc is addressed by the document title, not by its path.
                application.CloseDoc(document.GetTitle());
            }
            return result;
        }

        /// <summary>Applies the evaluated on-disk material to a part document.</summary>
        internal MaterialAssignmentResult ApplyToPart(SolidWorks.Interop.sldworks.ModelDoc2 document, MaterialAssignmentRequest request)
        {
            // Validation is repeated here because this internal method can also be called
            // directly, bypassing both public entry points.
            string validation = ValidateMaterialRequest(request);
            if (validation.Length > 0) { return MaterialAssignmentResult.Failure(validation); }
            try
            {
                return ApplyMaterial(document, request);
            }
            catch (COMException exception)
            {
                return MaterialAssignmentResult.Failure("SolidWorks rejected the material operation: " + exception.Message);
            }
            catch (InvalidCastException)
            {
                // The PartDoc cast in ApplyMaterial throws this when an open document matched by
                // path is not a part.
                return MaterialAssignmentResult.Failure("The target document is not a SolidWorks part.");
            }
        }

        private static MaterialAssignmentResult ApplyMaterial(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            MaterialAssignmentRequest request)
        {
            // Casting through object lets the runtime COM cast decide; a non-part document raises
            // InvalidCastException, which ApplyToPart catches.
            SolidWorks.Interop.sldworks.PartDoc part = (SolidWorks.Interop.sldworks.PartDoc)(object)document;
            string activeConfiguration = GetActiveConfigurationName(document);
            // A blank ConfigurationName in the request falls back to the active configuration's
            // name.
            string targetConfiguration = GetTargetConfiguration(request, activeConfiguration);
            if (document.GetConfigurationByName(targetConfiguration) == null)
            {
                return MaterialAssignmentResult.Failure("The target configuration was not found.");
            }
            // The comparison is ordinal, so "Default" and "default" count as different, and the
            // appearance step would then be skipped.
            bool isTargetActive = string.Equals(activeConfiguration, targetConfiguration, StringComparison.Ordinal);
            return ApplyConfiguredMaterial(document, part, request, targetConfiguration, isTargetActive);
        }

        /// <summary>
        /// The order of steps matters: overrides are cleared before the material is set, the
        /// appearance is written after it, and the rebuild comes before the check. A failed check
        /// returns before SaveDocument, so nothing is saved.
        /// </summary>
        private static MaterialAssignmentResult ApplyConfiguredMaterial(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            SolidWorks.Interop.sldworks.PartDoc part,
            MaterialAssignmentRequest request,
            string targetConfiguration,
            bool isTargetActive)
        {
            // Appearance work uses this-configuration options, so it is only attempted when the
            // target configuration is the active one.
            bool shouldApplyAppearance = CanApplyAppearance(request, isTargetActive);
            int clearedOverrides = ClearAppearanceOverridesIfNeeded(document, part, shouldApplyAppearance);
            // The return value is not checked here; whether SolidWorks kept the material is
            // verified after the rebuild by IsMaterialAssigned.
            part.SetMaterialPropertyName2(targetConfiguration, request.LibraryPath, request.MaterialName);
            SetUserVisibleMaterialName(part, request.UserVisibleMaterialName);
            bool appearanceVerified = ApplyAppearanceIfNeeded(document, part, request, shouldApplyAppearance);
            document.EditRebuild3();
            document.GraphicsRedraw2();
            if (!IsMaterialAssigned(part, request, targetConfiguration))
            {
                return MaterialAssignmentResult.Failure("SolidWorks did not retain the requested material.");
            }
            bool saved = SaveDocument(document, request.SaveDocument);
            return CreateSuccessfulAssignment(document, request, targetConfiguration, clearedOverrides, appearanceVerified, saved);
        }

        private static void SetUserVisibleMaterialName(SolidWorks.Interop.sldworks.PartDoc part, string materialName)
        {
            // A blank display name leaves MaterialUserName unchanged; otherwise surrounding
            // whitespace is trimmed before it is set.
            if (string.IsNullOrWhiteSpace(materialName)) { return; }
            part.MaterialUserName = materialName.Trim();
        }

        private static MaterialAssignmentResult CreateSuccessfulAssignment(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            MaterialAssignmentRequest request,
            string targetConfiguration,
            int clearedOverrides,
            bool appearanceVerified,
            bool saved)
        {
            // The resolved configuration is written back, so a request with a blank configuration
            // reports the active configuration's name.
            request.ConfigurationName = targetConfiguration;
            return MaterialAssignmentResult.Success(request, clearedOverrides, appearanceVerified, saved,
                GetCalculatedValue(document, targetConfiguration, request.MaterialPropertyName),
                GetCalculatedValue(document, targetConfiguration, request.WeightPropertyName));
        }

        private static int ClearAppearanceOverridesIfNeeded(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            SolidWorks.Interop.sldworks.PartDoc part,
            bool shouldClear)
        {
            if (!shouldClear) { return 0; }
            return ClearAppearanceOverrides(document, part);
        }

        private static bool ApplyAppearanceIfNeeded(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            SolidWorks.Interop.sldworks.PartDoc part,
            MaterialAssignmentRequest request,
            bool shouldApply)
        {
            // When nothing is applied, this returns true if no appearance was requested. It
            // returns false if one was requested but skipped, for example because the
            // configuration was inactive or the Appearance was null.
            if (!shouldApply) { return !request.ForceAppearance; }
            return ApplyAndVerifyAppearance(document, part, request.Appearance);
        }

        internal static bool CanApplyAppearance(MaterialAssignmentRequest request, bool isTargetActive)
        {
            // All four conditions must hold; a null request simply yields false.
            return request != null && request.ForceAppearance && request.Appearance != null && isTargetActive;
        }

        /// <summary>
        /// Returns the number of successful removals across the document, the feature tree, the
        /// bodies and their faces, all for the current configuration.
        /// </summary>
        private static int ClearAppearanceOverrides(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            SolidWorks.Interop.sldworks.PartDoc part)
        {
            int cleared = 0;
            int thisConfiguration = (int)SolidWorks.Interop.swconst.swInConfigurationOpts_e.swThisConfiguration;
            if (document.Extension.RemoveMaterialProperty(thisConfiguration, null)) { cleared++; }
            // FirstFeature's result is held as dynamic and bound to the Feature parameter at
            // runtime.
            dynamic feature = document.FirstFeature();
            cleared += ClearFeatureAppearances(feature, thisConfiguration);
            cleared += ClearBodyAppearances(part, thisConfiguration);
            return cleared;
        }

        /// <summary>
        /// Walks top-level features with GetNextFeature and descends into each feature's
        /// sub-feature chain.
        /// </summary>
        private static int ClearFeatureAppearances(SolidWorks.Interop.sldworks.Feature feature, int configurationOption)
        {
            int cleared = 0;
            while (feature != null)
            {
                if (feature.RemoveMaterialProperty2(configurationOption, null))
                {
                    cleared++;
                }
                cleared += ClearSubFeatureAppearances(feature.GetFirstSubFeature(), configurationOption);
                feature = feature.GetNextFeature();
            }
            return cleared;
        }

        /// <summary>
        /// Recurses once per nesting level and walks siblings with GetNextSubFeature, so every
        /// sub-feature at any depth is visited once.
        /// </summary>
        private static int ClearSubFeatureAppearances(SolidWorks.Interop.sldworks.Feature feature, int configurationOption)
        {
            int cleared = 0;
            while (feature != null)
            {
                if (feature.RemoveMaterialProperty2(configurationOption, null))
                {
                    cleared++;
                }
                cleared += ClearSubFeatureAppearances(feature.GetFirstSubFeature(), configurationOption);
                feature = feature.GetNextSubFeature();
            }
            return cleared;
        }

        private static int ClearBodyAppearances(SolidWorks.Interop.sldworks.PartDoc part, int configurationOption)
        {
            int cleared = 0;
            // Passing false includes hidden bodies as well as visible ones. A part with no bodies
            // gives no array and a count of zero.
            Array bodies = part.GetBodies2((int)SolidWorks.Interop.swconst.swBodyType_e.swAllBodies, false) as Array;
            if (bodies == null) { return cleared; }
            foreach (object bodyObject in bodies)
            {
                SolidWorks.Interop.sldworks.Body2 body = bodyObject as SolidWorks.Interop.sldworks.Body2;
                // Entries that are not Body2 are skipped rather than treated as an error.
                if (body == null) { continue; }
                if (body.RemoveMaterialProperty(configurationOption, null)) { cleared++; }
                cleared += ClearFaceAppearances(body, configurationOption);
            }
            return cleared;
        }

        private static int ClearFaceAppearances(SolidWorks.Interop.sldworks.Body2 body, int configurationOption)
        {
            int cleared = 0;
            Array faces = body.GetFaces() as Array;
            if (faces == null) { return cleared; }
            foreach (object faceObject in faces)
            {
                SolidWorks.Interop.sldworks.Face2 face = faceObject as SolidWorks.Interop.sldworks.Face2;
                // Both the body itself and each of its faces can carry an override, and each
                // successful removal adds one to the count.
                if (face != null && face.RemoveMaterialProperty2(configurationOption, null)) { cleared++; }
            }
            return cleared;
        }

        /// <summary>
        /// Sets the visual flags so the material colour drives the part display and section hatch,
        /// with appearance, RealView and blending switched off. It then writes the colour values
        /// and reads everything back to confirm that SolidWorks kept the flags and the RGB values.
        /// </summary>
        private static bool ApplyAndVerifyAppearance(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            SolidWorks.Interop.sldworks.PartDoc part,
            MaterialAppearance color)
        {
            if (color == null) { return false; }
            SolidWorks.Interop.sldworks.MaterialVisualPropertiesData visual = part.GetMaterialVisualProperties();
            if (visual == null) { return false; }
            visual.AdvancedGraphics = false;
            visual.RealView = false;
            visual.BlendColor = false;
            visual.ApplyMaterialColorToPart = true;
            visual.ApplyMaterialHatchToSection = true;
            visual.ApplyAppearance = false;
            int thisConfiguration = (int)SolidWorks.Interop.swconst.swInConfigurationOpts_e.swThisConfiguration;
            // The visual flags are set before MaterialPropertyValues is assigned, so the material
            // colour applies to the part.
            part.SetMaterialVisualProperties(visual, thisConfiguration, null);
            document.MaterialPropertyValues = CreateMaterialPropertyValues(color);
            // The properties are fetched again instead of reusing the local object, so the check
            // reflects what SolidWorks actually stored.
            SolidWorks.Interop.sldworks.MaterialVisualPropertiesData appliedVisual = part.GetMaterialVisualProperties();
            return appliedVisual != null && appliedVisual.ApplyMaterialColorToPart && appliedVisual.ApplyMaterialHatchToSection &&
                   !appliedVisual.ApplyAppearance &&
                   IsMaterialColorMatching(document.MaterialPropertyValues as Array, color);
        }

        /// <summary>
        /// Array order is RGB scaled to 0–1, then ambient, diffuse, specularity, shininess,
        /// transparency and emission as given. For example, Red 128 becomes 128/255 ≈ 0.50196.
        /// </summary>
        private static double[] CreateMaterialPropertyValues(MaterialAppearance color)
        {
            return new double[] { color.Red / 255d, color.Green / 255d, color.Blue / 255d,
                color.Ambient, color.Diffuse, color.Specularity, color.Shininess,
                color.Transparency, color.Emission };
        }

        private static bool IsMaterialColorMatching(Array values, MaterialAppearance color)
        {
            // Only the three colour channels are compared; an array with fewer than three values
            // counts as a mismatch.
            if (values == null || values.Length < 3) { return false; }
            return IsClose(Convert.ToDouble(values.GetValue(0)), color.Red / 255d) &&
                   IsClose(Convert.ToDouble(values.GetValue(1)), color.Green / 255d) &&
                   IsClose(Convert.ToDouble(values.GetValue(2)), color.Blue / 255d);
        }

        /// <summary>
        /// Uses an absolute tolerance of 1e-6. For example, a stored 0.50196 against 128/255 =
        /// 0.5019608 differs by about 7.8e-7 and matches.
        /// </summary>
        private static bool IsClose(double actual, double expected) { return Math.Abs(actual - expected) < 0.000001d; }

        /// <summary>
        /// Checks run in order and the first failure's message is returned. The extension test
        /// ignores case, so ".sldprt" passes and ".SLDASM" is rejected.
        /// </summary>
        private static string ValidateFileRequest(SolidWorks.Interop.sldworks.SldWorks application, MaterialAssignmentRequest request)
        {
            if (application == null) { return "SolidWorks is not running."; }
            if (request == null || string.IsNullOrWhiteSpace(request.FilePath)) { return "A SolidWorks part path is required."; }
            if (!File.Exists(request.FilePath)) { return "The target SolidWorks part does not exist."; }
            if (!string.Equals(Path.GetExtension(request.FilePath), ".SLDPRT", StringComparison.OrdinalIgnoreCase))
            {
                return "Only SolidWorks part files are supported.";
            }
            return "";
        }

        private static string ValidateMaterialRequest(MaterialAssignmentRequest request)
        {
            if (request == null) { return "Material assignment data is required."; }
            // File.Exists is false for a null or missing path, so an absent library path fails
            // here.
            if (!File.Exists(request.LibraryPath)) { return "The material library does not exist."; }
            return string.IsNullOrWhiteSpace(request.MaterialName) ? "Material name is required." : "";
        }

        private static SolidWorks.Interop.sldworks.ModelDoc2 GetOrOpenPart(
            SolidWorks.Interop.sldworks.SldWorks application,
            string filePath,
            out bool openedByService)
        {
            SolidWorks.Interop.sldworks.ModelDoc2 existing = FindOpenDocument(application, filePath);
            // The out flag is true only when the part was not already open, and it tells
            // ApplyToFile whether it may close the part later.
            openedByService = existing == null;
            if (existing != null) { return existing; }
            int warnings = 0;
            int errors = 0;
            // Opens silently with an empty configuration name. Warning and error codes are
            // discarded, and a null return becomes a failure result in the caller.
            return application.OpenDoc6(filePath, (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART,
                (int)SolidWorks.Interop.swconst.swOpenDocOptions_e.swOpenDocOptions_Silent, "", ref warnings, ref errors);
        }

        private static SolidWorks.Interop.sldworks.ModelDoc2 FindOpenDocument(
            SolidWorks.Interop.sldworks.SldWorks application,
            string filePath)
        {
            Array documents = application.GetDocuments() as Array;
            if (documents == null) { return null; }
            // Both sides are normalised with GetFullPath and compared ignoring case, so
            // "C:\Parts\A.SLDPRT" matches "c:\parts\.\a.sldprt".
            string target = Path.GetFullPath(filePath);
            foreach (object documentObject in documents)
            {
                SolidWorks.Interop.sldworks.ModelDoc2 document =
                    documentObject as SolidWorks.Interop.sldworks.ModelDoc2;
                // Documents with no path, such as unsaved ones, are skipped.
                string path = document == null ? "" : document.GetPathName();
                if (path.Length > 0 && string.Equals(Path.GetFullPath(path), target, StringComparison.OrdinalIgnoreCase))
                {
                    return document;
                }
            }
            return null;
        }

        private static string GetActiveConfigurationName(SolidWorks.Interop.sldworks.ModelDoc2 document)
        {
            SolidWorks.Interop.sldworks.Configuration configuration = document.ConfigurationManager.ActiveConfiguration;
            // Returns an empty string when the document reports no active configuration.
            return configuration == null ? "" : configuration.Name;
        }

        private static string GetTargetConfiguration(MaterialAssignmentRequest request, string activeConfiguration)
        {
            return string.IsNullOrWhiteSpace(request.ConfigurationName) ? activeConfiguration : request.ConfigurationName;
        }

        private static bool IsMaterialAssigned(SolidWorks.Interop.sldworks.PartDoc part, MaterialAssignmentRequest request, string configuration)
        {
            string database;
            // Reads back both the material name and the library (database) SolidWorks recorded for
            // the configuration.
            string material = part.GetMaterialPropertyName2(configuration, out database);
            return IsMaterialReferenceMatching(material, database, request.MaterialName, request.LibraryPath);
        }

        internal static bool IsMaterialReferenceMatching(
            string actualMaterial,
            string actualDatabase,
            string expectedMaterial,
            string expectedDatabase)
        {
            // Material names must match exactly, including case, and a blank library on either
            // side never matches.
            if (!string.Equals(actualMaterial, expectedMaterial, StringComparison.Ordinal)) { return false; }
            if (string.IsNullOrWhiteSpace(actualDatabase) || string.IsNullOrWhiteSpace(expectedDatabase)) { return false; }
            // When both library paths are rooted, they are compared as full paths ignoring case.
            // Otherwise only the file names without extensions are compared, so
            // "C:\Libs\custom.sldmat" matches "custom".
            if (Path.IsPathRooted(actualDatabase) && Path.IsPathRooted(expectedDatabase))
            {
                return string.Equals(
                    Path.GetFullPath(actualDatabase),
                    Path.GetFullPath(expectedDatabase),
                    StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(Path.GetFileNameWithoutExtension(actualDatabase),
                Path.GetFileNameWithoutExtension(expectedDatabase), StringComparison.OrdinalIgnoreCase);
        }

        private static bool SaveDocument(SolidWorks.Interop.sldworks.ModelDoc2 document, bool save)
        {
            // When saving is not requested, this reports false without touching the document,
            // which also keeps ApplyToFile from closing it.
            if (!save) { return false; }
            int warning = 0;
            int error = 0;
            // Saves silently; the returned flag becomes the result's Saved value, and warning and
            // error codes are ignored.
            return document.Save3((int)SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent,
                ref warning, ref error);
        }

        private static string GetCalculatedValue(
            SolidWorks.Interop.sldworks.ModelDoc2 document,
            string configuration,
            string propertyName)
        {
            // Reads the configuration-specific custom property value. A blank property name skips
            // the call, and a null value becomes an empty string.
            return string.IsNullOrWhiteSpace(propertyName) ? "" : document.GetCustomInfoValue(configuration, propertyName) ?? "";
        }
    }
}
