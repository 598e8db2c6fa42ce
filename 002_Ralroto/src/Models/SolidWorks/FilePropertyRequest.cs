/*
 * Converts the raw file-property tool arguments into one validated request. `TryCreate` first
 * resolves the action, then `Create` copies every field from the arguments without checks. Only
 * after that are target, configuration and action-specific contents validated, in that order,
 * stopping at the first error. Names and property items are read whatever the action, so data an
 * action does not use is kept but never checked; e.g. `properties` sent with action delete goes
 * unvalidated. The summary target tightens several checks: names must be editable catalog fields
 * and `configuration` must stay empty.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// Validated request passed to `solidworks_file_properties`.
    ///
    /// Invariants (enforced by `TryCreate`):
    ///   - `Action` is one of list/set/rename/delete/clear.
    ///   - `Target` is `custom` or `summary`; any other value is rejected with
    ///     the supported list in the error. Summary fields are fixed, so
    ///     rename/delete are rejected for them.
    ///   - `configuration` omitted on `list` means "*" for custom; on summary and the other actions it
    ///     stays empty. It is not valid for summary properties, which belong
    ///     to the whole document.
    ///   - Set items require both `name` and `value`; `type`, when given, must
    ///     be one of `FilePropertyCatalog`'s writable type names.
    ///   - Summary names must be one of `FilePropertyCatalog`'s editable fields.
    ///   - Rename items require `name` and a different `new_name`; names are exact.
    ///   - Delete/clear require at least one non-empty name in `Names`.
    ///   - `IsSaveRequested` reflects the raw `save` flag.
    /// </summary>
    internal sealed class FilePropertyRequest
    {
        /// <summary>
        /// Target and configuration comparisons against these constants are ordinal, so 'Custom' or
        /// 'SUMMARY' is an unsupported target.
        /// </summary>
        public const string CustomTarget = "custom";
        public const string SummaryTarget = "summary";
        public const string AllConfigurations = "*";

        /// <summary>
        /// The defaults are overwritten by `Create`; they only guarantee non-null strings and lists
        /// before that runs.
        /// </summary>
        private FilePropertyRequest()
        {
            Target        = CustomTarget;
            FilePath      = "";
            Configuration = "";
            Items         = new List<FilePropertyItem>();
            Names         = new List<string>();
        }

        public FilePropertyAction Action { get; private set; }

        public string Target { get; private set; }

        public string FilePath { get; private set; }

        public string Configuration { get; private set; }

        public bool IsSaveRequested { get; private set; }

        public List<FilePropertyItem> Items { get; private set; }

        public List<string> Names { get; private set; }

        public bool IsSummaryTarget
        {
            get { return string.Equals(Target, SummaryTarget, StringComparison.Ordinal); }
        }

        public bool IsReadAction
        {
            get { return Action == FilePropertyAction.List; }
        }

        /// <summary>
        /// This is true only for the literal '*'. `GetConfigurationName` supplies that value for
        /// list on a non-summary target when `configuration` is omitted.
        /// </summary>
        public bool IsAllConfigurations
        {
            get { return string.Equals(Configuration, AllConfigurations, StringComparison.Ordinal); }
        }

        public static bool TryCreate(
            Dictionary<string, object> data,
            out FilePropertyRequest request,
            out string error)
        {
            request = null;
            FilePropertyAction action;
            // The action is resolved first because `Create` needs it to pick the default
            // configuration.
            if (!TryGetAction(data, out action, out error))
            {
                return false;
            }

            FilePropertyRequest candidate = Create(data, action);
            // The target is checked first, so an unknown target is reported before any
            // configuration or item problem. For summary, this step also refuses rename and
            // delete.
            if (!candidate.IsValidTarget(out error))
            {
                return false;
            }
            if (!candidate.IsValidConfiguration(out error))
            {
                return false;
            }
            if (!candidate.IsValidAction(out error))
            {
                return false;
            }

            request = candidate;
            return true;
        }

        private static FilePropertyRequest Create(
            Dictionary<string, object> data,
            FilePropertyAction action)
        {
            // Only `Target` gets a default here (custom when blank). The other fields are copied
            // as given apart from trimming.
            FilePropertyRequest request = new FilePropertyRequest
            {
                Action        = action,
                Target        = GetTargetName(data),
                FilePath      = Services.Chat.JsonObjectReader.GetString(data, "file_path").Trim(),
                Configuration = GetConfigurationName(data, action),
                IsSaveRequested = Services.Chat.JsonObjectReader.GetBool(data, "save")
            };
            // Names are trimmed but not deduplicated. An empty entry survives here and is rejected
            // later by `IsNameValid`, for delete and clear only.
            request.Names.AddRange(GetTrimmedNames(data));

            // Each object in `properties` becomes one item in input order, whatever the action.
            foreach (Dictionary<string, object> item in Services.Chat.JsonObjectReader.GetObjectList(data, "properties"))
            {
                request.Items.Add(CreateItem(item));
            }

            return request;
        }

        private static List<string> GetTrimmedNames(Dictionary<string, object> data)
        {
            List<string> names = new List<string>();
            foreach (string name in Services.Chat.JsonObjectReader.GetStringList(data, "names"))
            {
                names.Add((name ?? "").Trim());
            }
            return names;
        }

        private static FilePropertyItem CreateItem(Dictionary<string, object> item)
        {
            // `Name`, `NewName` and `Type` are trimmed, but `Value` keeps its spaces. `HasValue`
            // comes from a separate presence check, and `AreSetItemsValid` tests it rather than
            // `Value`'s length.
            return new FilePropertyItem
            {
                Name     = Services.Chat.JsonObjectReader.GetString(item, "name").Trim(),
                NewName  = Services.Chat.JsonObjectReader.GetString(item, "new_name").Trim(),
                Value    = Services.Chat.JsonObjectReader.GetString(item, "value"),
                HasValue = Services.Chat.JsonObjectReader.HasValue(item, "value"),
                Type     = Services.Chat.JsonObjectReader.GetString(item, "type").Trim()
            };
        }

        private static string GetTargetName(Dictionary<string, object> data)
        {
            // A missing or blank target becomes custom. Any other text is kept as is and then
            // rejected by `IsValidTarget` unless it is exactly 'summary'.
            string target = Services.Chat.JsonObjectReader.GetString(data, "target").Trim();
            return target.Length > 0 ? target : CustomTarget;
        }

        private static string GetConfigurationName(
            Dictionary<string, object> data,
            FilePropertyAction action)
        {
            // A configuration that is present is used as given after trimming. The default below
            // applies only when the key is absent.
            if (Services.Chat.JsonObjectReader.HasValue(data, "configuration"))
            {
                return Services.Chat.JsonObjectReader.GetString(data, "configuration").Trim();
            }

            // The target is read again here, before it is validated. So list on custom gets '*',
            // while list on summary or any other action gets ''. An unknown target also gets '*'
            // on list but then fails `IsValidTarget`.
            return action == FilePropertyAction.List
                && !string.Equals(GetTargetName(data), SummaryTarget, StringComparison.Ordinal) ? AllConfigurations : "";
        }

        private static bool TryGetAction(
            Dictionary<string, object> data,
            out FilePropertyAction action,
            out string error)
        {
            error = "";
            string actionName = Services.Chat.JsonObjectReader.GetString(data, "action").Trim();
            // Matching is exact and case-sensitive, so 'List' or 'SET' fails. A fresh map is built
            // on each call.
            foreach (KeyValuePair<string, FilePropertyAction> supportedAction in GetActionNames())
            {
                if (!string.Equals(supportedAction.Key, actionName, StringComparison.Ordinal))
                {
                    continue;
                }

                action = supportedAction.Value;
                return true;
            }

            // The out parameter must be assigned on every path. Callers have to check the false
            // return and ignore this value.
            action = FilePropertyAction.List;
            error = "Argument 'action' does not support value '" + actionName + "'. "
                  + "Supported values: " + string.Join(", ", GetActionNameList()) + ".";
            return false;
        }

        /// <summary>
        /// Reverse lookup by scanning the map. It returns an empty string for an action that is not
        /// in the map.
        /// </summary>
        public static string GetActionName(FilePropertyAction action)
        {
            foreach (KeyValuePair<string, FilePropertyAction> supportedAction in GetActionNames())
            {
                if (supportedAction.Value == action)
                {
                    return supportedAction.Key;
                }
            }
            return "";
        }

        private static Dictionary<string, FilePropertyAction> GetActionNames()
        {
            return new Dictionary<string, FilePropertyAction>(StringComparer.Ordinal)
            {
                { "list", FilePropertyAction.List },
                { "set", FilePropertyAction.Set },
                { "rename", FilePropertyAction.Rename },
                { "delete", FilePropertyAction.Delete },
                { "clear", FilePropertyAction.Clear }
            };
        }

        /// <summary>
        /// Copies the keys into an array for `string.Join` in the error message.
        /// </summary>
        private static string[] GetActionNameList()
        {
            Dictionary<string, FilePropertyAction> actions = GetActionNames();
            string[] names = new string[actions.Count];
            actions.Keys.CopyTo(names, 0);
            return names;
        }

        private bool IsValidTarget(out string error)
        {
            error = "";
            if (string.Equals(Target, CustomTarget, StringComparison.Ordinal))
            {
                return true;
            }

            if (IsSummaryTarget)
            {
                return IsValidSummaryAction(out error);
            }

            error = "Argument 'target' does not support value '" + Target + "'. "
                  + "Supported values: " + CustomTarget + ", " + SummaryTarget + ".";
            return false;
        }

        private bool IsValidSummaryAction(out string error)
        {
            error = "";
            // Only rename and delete are refused for summary; list, set and clear pass.
            if (Action != FilePropertyAction.Rename && Action != FilePropertyAction.Delete)
            {
                return true;
            }

            error = "Target '" + SummaryTarget + "' does not support action '"
                  + GetActionName(Action) + "'. Summary information fields are fixed: use "
                  + "'" + GetActionName(FilePropertyAction.Set) + "' to write a value and "
                  + "'" + GetActionName(FilePropertyAction.Clear) + "' to remove it.";
            return false;
        }

        private bool IsValidConfiguration(out string error)
        {
            error = "";
            // Custom passes with any configuration, and summary passes only when the configuration
            // is empty. Since the summary default is '', only an explicitly given value triggers
            // this error.
            if (!IsSummaryTarget || Configuration.Length == 0)
            {
                return true;
            }

            error = "Argument 'configuration' is not supported for target '" + SummaryTarget
                  + "': summary information belongs to the whole document.";
            return false;
        }

        private bool IsValidAction(out string error)
        {
            error = "";
            // List needs nothing beyond the target and configuration checks, so it falls through
            // to true below.
            if (Action == FilePropertyAction.Set)
            {
                return AreSetItemsValid(out error);
            }

            if (Action == FilePropertyAction.Rename)
            {
                return AreRenameItemsValid(out error);
            }

            if (Action == FilePropertyAction.Delete || Action == FilePropertyAction.Clear)
            {
                return AreNamesValid(out error);
            }

            return true;
        }

        private bool AreSetItemsValid(out string error)
        {
            if (!HasItems(out error))
            {
                return false;
            }

            // Each item is checked for name, then presence of `value`, then type, and the first
            // bad item stops validation; e.g. an item with a name but no `value` key fails with
            // 'requires value'.
            foreach (FilePropertyItem item in Items)
            {
                if (!IsNameValid(item.Name, out error))
                {
                    return false;
                }
                if (!item.HasValue)
                {
                    error = "Property '" + item.Name + "' requires 'value'.";
                    return false;
                }
                if (!IsTypeValid(item, out error))
                {
                    return false;
                }
            }
            return true;
        }

        private bool AreRenameItemsValid(out string error)
        {
            if (!HasItems(out error))
            {
                return false;
            }

            foreach (FilePropertyItem item in Items)
            {
                if (!IsNameValid(item.Name, out error))
                {
                    return false;
                }
                if (!IsNewNameValid(item, out error))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsNewNameValid(FilePropertyItem item, out string error)
        {
            error = "";
            if (item.NewName.Length == 0)
            {
                error = "Property '" + item.Name + "' requires 'new_name'.";
                return false;
            }
            // Names compare ordinally, so renaming 'Rev' to 'REV' counts as a change and passes.
            if (!string.Equals(item.Name, item.NewName, StringComparison.Ordinal))
            {
                return true;
            }

            error = "Property '" + item.Name + "' already has this name.";
            return false;
        }

        private bool HasItems(out string error)
        {
            error = "";
            if (Items.Count > 0)
            {
                return true;
            }

            error = "Argument 'properties' must contain at least one property.";
            return false;
        }

        private bool AreNamesValid(out string error)
        {
            error = "";
            if (Names.Count == 0)
            {
                error = "Argument 'names' must contain at least one property name.";
                return false;
            }

            foreach (string name in Names)
            {
                if (!IsNameValid(name, out error))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsNameValid(string name, out string error)
        {
            error = "";
            // Empty names are rejected for both targets. Custom names are otherwise unrestricted,
            // while summary names must be editable fields in the catalog.
            if (name.Length == 0)
            {
                error = "A property name must not be empty.";
                return false;
            }

            if (!IsSummaryTarget)
            {
                return true;
            }

            if (Services.SolidWorks.FileProperties.FilePropertyCatalog.IsEditableSummaryField(name))
            {
                return true;
            }

            error = "Summary information has no editable field '" + name + "'. "
                  + "Editable fields: "
                  + string.Join(", ", Services.SolidWorks.FileProperties.FilePropertyCatalog
                        .GetEditableSummaryFieldNames().ToArray()) + ".";
            return false;
        }

        private static bool IsTypeValid(FilePropertyItem item, out string error)
        {
            error = "";
            // A blank or omitted type passes without consulting the catalog.
            if (item.Type.Length == 0)
            {
                return true;
            }

            List<string> supportedTypes = Services.SolidWorks.FileProperties.FilePropertyCatalog
                .GetWritableTypeNames();
            // `List.Contains` uses default string equality, so the type name must match a catalog
            // name exactly, including case.
            if (supportedTypes.Contains(item.Type))
            {
                return true;
            }

            error = "Property '" + item.Name + "' does not support type '" + item.Type + "'. "
                  + "Supported values: " + string.Join(", ", supportedTypes.ToArray()) + ".";
            return false;
        }
    }
}
