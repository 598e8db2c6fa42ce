using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>Validates Part-only feature arguments before any task reaches SolidWorks.</summary>
    internal static class PartFeatureArguments
    {
        public const string OperationArgument = "operation";
        public const string MergeResultArgument = "merge_result";

        public static Dictionary<string, PartFeatureAction> GetActionNames()
        {
            // A new dictionary is built on every call, so a caller can change the one it gets
            // without affecting others. Ordinal comparison makes the names case-sensitive, so
            // "Create" is not accepted.
            return new Dictionary<string, PartFeatureAction>(StringComparer.Ordinal)
            {
                { "create", PartFeatureAction.Create },
                { "delete", PartFeatureAction.Delete }
            };
        }

        public static string GetActionName(PartFeatureAction action)
        {
            return ModelingArgumentReader.GetActionName(GetActionNames(), action);
        }

        public static bool TryGetOperation(
            Dictionary<string, object> data,
            out PartFeatureOperation operation,
            out string error)
        {
            // Operation names are case-sensitive. Boss is the default handed to the option reader.
            var operations = new Dictionary<string, PartFeatureOperation>(StringComparer.Ordinal)
            {
                { "boss", PartFeatureOperation.Boss },
                { "cut", PartFeatureOperation.Cut }
            };
            return ModelingArgumentReader.TryGetOption(
                data, OperationArgument, operations, PartFeatureOperation.Boss, out operation, out error);
        }

        /// <summary>Checks that a feature name is given for the action that needs one.</summary>
        public static bool IsNameGiven(string name, out string error)
        {
            error = "";
            // An empty name is rejected. The caller must not pass null, because reading Length
            // would throw. The message always names 'delete', whichever action called this.
            if (name.Length > 0) return true;

            error = "Argument 'name' is required for action 'delete': the feature name from the FeatureManager tree.";
            return false;
        }

        /// <summary>Rejects arguments that the selected action cannot apply.</summary>
        public static bool IsNotGiven(Dictionary<string, object> data, IEnumerable<string> keys, string action, out string error)
        {
            // Uses "action" as the owner label, so the message reads "applies only to action
            // '<action>'".
            return IsNotGiven(data, keys, action, "action", out error);
        }

        /// <summary>Rejects arguments that the selected value or action cannot use.</summary>
        public static bool IsNotGiven(
            Dictionary<string, object> data,
            IEnumerable<string> keys,
            string ownerValue,
            string owner,
            out string error)
        {
            error = "";
            // Stops at the first key that has a value, so only one offending argument is reported.
            // An empty key list always passes.
            foreach (var key in keys)
            {
                if (!JsonObjectReader.HasValue(data, key)) continue;

                error = "Argument '" + key + "' applies only to " + owner + " '" + ownerValue + "'. Remove it from this request.";
                return false;
            }
            return true;
        }

        /// <summary>Reads an optional Boolean flag, using the default when no value is read.</summary>
        public static bool GetFlag(Dictionary<string, object> data, string key, bool defaultValue)
        {
            // A missing value, or one that reads as null, falls back to defaultValue.
            return JsonObjectReader.GetNullableBool(data, key) ?? defaultValue;
        }
    }

    /// <summary>Summarises a modeling feature together with the sketches and guide curves it used.</summary>
    internal sealed class PartSketchFeatureReport
    {
        /// <summary>
        /// Both name lists start empty rather than null. AreSketchesDeleted starts false.
        /// </summary>
        public PartSketchFeatureReport(ModelingFeatureReport feature)
        {
            Feature = feature;
            SketchNames = new List<string>();
            GuideCurveNames = new List<string>();
        }

        /// <summary>The feature report.</summary>
        public ModelingFeatureReport Feature { get; private set; }

        /// <summary>Sketches the feature used.</summary>
        public List<string> SketchNames { get; private set; }

        /// <summary>Guide curves the feature used.</summary>
        public List<string> GuideCurveNames { get; private set; }

        /// <summary>True when the source sketches were deleted.</summary>
        public bool AreSketchesDeleted { get; set; }
    }
}
