/*
 * Wraps SolidWorks feature objects for tree-level work: it reads a feature's name, type and
 * rebuild state into a ModelingFeatureInfo, resolves what a creation call returned into a Feature,
 * renames features and deletes them. Delete runs the dependency check (the feature's direct
 * children, through GetDependentNames) first, and only then selects and deletes, clearing the
 * selection before and after. Failures come back as coded message strings through out parameters,
 * together with a false or empty result, instead of exceptions.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Modeling;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.SolidWorks.Modeling
{
    // Tree level operations on any feature, including the ones the user did not create through the add-in.
    internal static class ModelingFeatureTools
    {
        public static ModelingFeatureInfo GetInfo(Feature feature)
        {
            if (feature == null)
            {
                return null;
            }
            bool warning;
            // GetErrorCode2 returns the rebuild error code and sets the out flag telling whether
            // that error is only a warning.
            int code = feature.GetErrorCode2(out warning);
            ModelingFeatureInfo info = new ModelingFeatureInfo();
            info.Name = feature.Name ?? "";
            info.TypeName = feature.GetTypeName2() ?? "";
            info.ErrorCode = code;
            info.ErrorName = GetErrorName(code);
            // A zero code never counts as a warning, even if the flag comes back set.
            info.IsWarning = code != 0 && warning;
            info.IsSuppressed = feature.IsSuppressed();
            return info;
        }

        public static string GetErrorName(int errorCode)
        {
            if (errorCode == 0)
            {
                return "";
            }
            // Enum.GetName returns null for a value that is not a member of swFeatureError_e, so
            // unknown codes fall back to text such as "error 42". Code 0 gives "" so callers show
            // nothing.
            return Enum.GetName(typeof(swFeatureError_e), errorCode) ?? "error " + errorCode;
        }

        public static bool HasRebuildError(ModelingFeatureInfo info)
        {
            // A rebuild error is a nonzero code not flagged as a warning; a null info counts as no
            // error.
            return info != null && info.ErrorCode != 0 && !info.IsWarning;
        }

        // The created feature, or the last feature added when the returned object is not a feature.
        public static Feature GetCreatedFeature(ModelDoc2 document, object created)
        {
            if (created == null)
            {
                return null;
            }
            Feature feature = created as Feature;
            // The fallback reads the document's last added feature, so this must be called right
            // after the creation call, before anything else adds a feature.
            return feature ?? document.Extension.GetLastFeatureAdded();
        }

        public static string SetName(ModelDoc2 document, Feature feature, string name)
        {
            if (feature == null)
            {
                return "";
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                // A blank name keeps the current name and returns it, so the caller always gets
                // the name the feature ends up with.
                return feature.Name ?? "";
            }
            // The trimmed name is applied by SketchDefinitionTools.SetFeatureName, whose returned
            // name is passed on unchanged.
            return SketchDefinitionTools.SetFeatureName(document, feature, name.Trim());
        }

        // Delete the feature from the tree. A feature other features depend on is not deleted.
        public static bool Delete(ModelDoc2 document, Feature feature, bool deleteAbsorbed, out string error)
        {
            // A null feature passes this check because GetDependentNames returns an empty list for
            // null; the null test below then reports it as a selection failure.
            if (!IsFreeOfDependents(feature, out error))
            {
                return false;
            }
            // Clearing first, plus append=false in Select2, leaves this feature as the only
            // selection, so DeleteSelection2 removes nothing else.
            document.ClearSelection2(true);
            if (feature == null || !feature.Select2(false, 0))
            {
                error = "[MODELFEAT-001] SolidWorks could not select the feature to delete.";
                return false;
            }
            // With deleteAbsorbed, the absorbed features (such as a consumed sketch) are deleted
            // along with it; 0 deletes only the feature.
            int option = deleteAbsorbed ? (int)swDeleteSelectionOptions_e.swDelete_Absorbed : 0;
            bool deleted = document.Extension.DeleteSelection2(option);
            // The selection is cleared whether or not the delete worked, so it does not leak into
            // the next operation.
            document.ClearSelection2(true);
            if (!deleted)
            {
                error = "[MODELFEAT-002] SolidWorks did not delete the feature. Delete the features that depend on it first.";
                return false;
            }
            return true;
        }

        public static bool IsFreeOfDependents(Feature feature, out string error)
        {
            error = "";
            List<string> dependents = GetDependentNames(feature);
            if (dependents.Count == 0)
            {
                return true;
            }
            // The feature is non-null here, because a null feature always yields an empty
            // dependent list and returned earlier.
            error = "[MODELFEAT-003] '" + feature.Name + "' is used by: " + string.Join(", ", dependents.ToArray()) + ". Delete those features first.";
            return false;
        }

        // Direct child features of the given one (the ones that reference it).
        public static List<string> GetDependentNames(Feature feature)
        {
            List<string> names = new List<string>();
            object[] children = feature == null ? null : feature.GetChildren() as object[];
            if (children == null)
            {
                return names;
            }
            foreach (object item in children)
            {
                Feature child = item as Feature;
                // Names are deduplicated, so children [Fillet1, Fillet1, Cut1] give "Fillet1,
                // Cut1".
                if (child != null && !names.Contains(child.Name))
                {
                    names.Add(child.Name);
                }
            }
            return names;
        }
    }
}
