/*
 * Applies set, rename, delete and clear requests to the custom properties of one configuration, or
 * of the document when the configuration is "", through a SolidWorks CustomPropertyManager. Each
 * public method gets the manager once and then builds one FilePropertyChange per item, so one bad
 * item does not stop the rest. The possible statuses are added, updated, cleared, deleted,
 * renamed, unchanged and failed. Success is judged by reading the property back after the call,
 * and the returned code only appears in failure messages. A missing manager gives a single failed
 * change with an empty name.
 */
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.FileProperties
{
    internal sealed class FilePropertyWriter
    {
        /// <summary>
        /// Used only by RenameProperty, to fetch the current value of the property being renamed.
        /// </summary>
        private readonly FilePropertyReader reader = new FilePropertyReader();

        public List<FilePropertyChange> SetProperties(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string configuration, IEnumerable<FilePropertyItem> items)
        {
            global::SolidWorks.Interop.sldworks.CustomPropertyManager manager = FilePropertyReader.GetManager(document, configuration);
            if (manager == null)
            {
                return CreateManagerFailure(configuration);
            }

            List<FilePropertyChange> changes = new List<FilePropertyChange>();
            foreach (FilePropertyItem item in items)
            {
                changes.Add(SetProperty(manager, configuration, item));
            }

            return changes;
        }

        /// <summary>
        /// An existing property whose type stays the same and whose value is already exact is
        /// reported as unchanged, without any write. Otherwise the property is updated or added and
        /// then checked by reading it back. For example, an existing "Rev" = "A" with item Value
        /// "A" and an empty Type is unchanged.
        /// </summary>
        private FilePropertyChange SetProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, string configuration, FilePropertyItem item)
        {
            bool existed = FilePropertyReader.HasProperty(manager, item.Name);
            if (existed && IsAlreadySet(manager, item))
            {
                return CreateUnchanged(configuration, item.Name, item.Value, "");
            }

            int code = existed ? UpdateProperty(manager, item) : AddProperty(manager, item);
            return CreateValueChange(manager, configuration, item.Name, existed ? "updated" : "added", item.Value, code);
        }

        private static bool IsAlreadySet(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, FilePropertyItem item)
        {
            // The ordinal comparison makes "a" against "A" count as a change.
            return !IsTypeChanged(manager, item) && string.Equals(FilePropertyReader.GetRawValue(manager, item.Name), item.Value, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// When a type is given and differs from the stored one, the property is deleted and added
        /// again with that type instead of only setting its value. The result of Delete is not
        /// checked here, but CreateValueChange checks the outcome afterwards.
        /// </summary>
        private static int UpdateProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, FilePropertyItem item)
        {
            if (!IsTypeChanged(manager, item))
            {
                return manager.Set(item.Name, item.Value);
            }

            manager.Delete(item.Name);
            return AddProperty(manager, item);
        }

        private static int AddProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, FilePropertyItem item)
        {
            return manager.Add2(item.Name, GetTypeValue(manager, item), item.Value);
        }

        /// <summary>
        /// An empty Type means "keep the stored type", so it never counts as a type change.
        /// </summary>
        private static bool IsTypeChanged(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, FilePropertyItem item)
        {
            return item.Type.Length != 0 && manager.GetType2(item.Name) != FilePropertyCatalog.GetTypeValue(item.Type);
        }

        /// <summary>
        /// A type given in the item wins. Otherwise the stored type of item.Name is used, and a
        /// GetType2 result of 0 falls back to the catalog's text type.
        /// </summary>
        private static int GetTypeValue(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, FilePropertyItem item)
        {
            if (item.Type.Length > 0)
            {
                return FilePropertyCatalog.GetTypeValue(item.Type);
            }

            int type = manager.GetType2(item.Name);
            return type == 0 ? FilePropertyCatalog.GetTypeValue("text") : type;
        }

        public List<FilePropertyChange> ClearProperties(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string configuration, IEnumerable<string> names)
        {
            global::SolidWorks.Interop.sldworks.CustomPropertyManager manager = FilePropertyReader.GetManager(document, configuration);
            if (manager == null)
            {
                return CreateManagerFailure(configuration);
            }

            List<FilePropertyChange> changes = new List<FilePropertyChange>();
            foreach (string name in names)
            {
                changes.Add(ClearProperty(manager, configuration, name));
            }

            return changes;
        }

        /// <summary>
        /// Clearing keeps the property and empties its value. A missing property is unchanged and
        /// carries a message; a property that is already empty is unchanged with no message.
        /// </summary>
        private static FilePropertyChange ClearProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, string configuration, string name)
        {
            if (!FilePropertyReader.HasProperty(manager, name))
            {
                return CreateUnchanged(configuration, name, "", GetMissingPropertyText(name));
            }

            if (FilePropertyReader.GetRawValue(manager, name).Length == 0)
            {
                return CreateUnchanged(configuration, name, "", "");
            }

            int code = manager.Set(name, "");
            return CreateValueChange(manager, configuration, name, "cleared", "", code);
        }

        public List<FilePropertyChange> DeleteProperties(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string configuration, IEnumerable<string> names)
        {
            global::SolidWorks.Interop.sldworks.CustomPropertyManager manager = FilePropertyReader.GetManager(document, configuration);
            if (manager == null)
            {
                return CreateManagerFailure(configuration);
            }

            List<FilePropertyChange> changes = new List<FilePropertyChange>();
            foreach (string name in names)
            {
                changes.Add(DeleteProperty(manager, configuration, name));
            }

            return changes;
        }

        private static FilePropertyChange DeleteProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, string configuration, string name)
        {
            if (!FilePropertyReader.HasProperty(manager, name))
            {
                return CreateUnchanged(configuration, name, "", GetMissingPropertyText(name));
            }

            // Success is decided by checking whether the property still exists, not by the
            // returned code.
            int code = manager.Delete(name);
            return FilePropertyReader.HasProperty(manager, name)
                ? CreateFailure(configuration, name, "[PROPWRITER-001] SolidWorks did not delete the property '" + name + "'" + GetCodeText(code) + ".")
                : CreateChange(configuration, name, "deleted", "", "");
        }

        public List<FilePropertyChange> RenameProperties(global::SolidWorks.Interop.sldworks.ModelDoc2 document, string configuration, IEnumerable<FilePropertyItem> items)
        {
            global::SolidWorks.Interop.sldworks.CustomPropertyManager manager = FilePropertyReader.GetManager(document, configuration);
            if (manager == null)
            {
                return CreateManagerFailure(configuration);
            }

            List<FilePropertyChange> changes = new List<FilePropertyChange>();
            foreach (FilePropertyItem item in items)
            {
                changes.Add(RenameProperty(manager, configuration, item));
            }

            return changes;
        }

        /// <summary>
        /// A rename is done as an add under the new name, then a delete of the old name. The value
        /// comes from the item when it has one, or else is carried over from the current property.
        /// </summary>
        private FilePropertyChange RenameProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, string configuration, FilePropertyItem item)
        {
            FilePropertyChange conflict = GetRenameConflict(manager, configuration, item);
            if (conflict != null)
            {
                return conflict;
            }

            FilePropertyInfo current = reader.GetProperty(manager, item.Name);
            string value = item.HasValue ? item.Value : current.Value;
            // GetTypeValue looks up item.Name, the old name, so when no type is given the old
            // property's type carries over to the new one.
            int code = manager.Add2(item.NewName, GetTypeValue(manager, item), value);
            // Only the existence of the new property is checked here; its value is not compared.
            if (!FilePropertyReader.HasProperty(manager, item.NewName))
            {
                return CreateFailure(configuration, item.Name, "[PROPWRITER-002] SolidWorks did not create the property '" + item.NewName + "'" + GetCodeText(code) + ".");
            }

            return DeleteRenamedProperty(manager, configuration, item, value);
        }

        /// <summary>
        /// If the old property survives the delete, the change still has the status "renamed" but
        /// carries a message. Both names then exist in the document.
        /// </summary>
        private static FilePropertyChange DeleteRenamedProperty(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, string configuration, FilePropertyItem item, string value)
        {
            int code = manager.Delete(item.Name);
            FilePropertyChange change = CreateChange(configuration, item.Name, "renamed", item.NewName, value);
            if (FilePropertyReader.HasProperty(manager, item.Name))
            {
                change.Message = "[PROPWRITER-003] The property '" + item.Name + "' was copied to '" + item.NewName + "' but SolidWorks did not delete the old one" + GetCodeText(code) + ".";
            }

            return change;
        }

        /// <summary>
        /// All conflicts are found before any write: the old name must exist and the new name must
        /// not.
        /// </summary>
        private static FilePropertyChange GetRenameConflict(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, string configuration, FilePropertyItem item)
        {
            if (!FilePropertyReader.HasProperty(manager, item.Name))
            {
                return CreateFailure(configuration, item.Name, "[PROPWRITER-004] " + GetMissingPropertyText(item.Name));
            }

            return FilePropertyReader.HasProperty(manager, item.NewName) ? CreateFailure(configuration, item.Name, "[PROPWRITER-005] The property '" + item.NewName + "' already exists.") : null;
        }

        /// <summary>
        /// The property must exist and its value must read back exactly, compared ordinally. The
        /// Value recorded in the change is the value that was read back.
        /// </summary>
        private static FilePropertyChange CreateValueChange(global::SolidWorks.Interop.sldworks.CustomPropertyManager manager, string configuration, string name, string status, string expectedValue, int code)
        {
            string value = FilePropertyReader.GetRawValue(manager, name);
            return FilePropertyReader.HasProperty(manager, name) && string.Equals(value, expectedValue, System.StringComparison.Ordinal)
                ? CreateChange(configuration, name, status, "", value)
                : CreateFailure(configuration, name, "[PROPWRITER-006] SolidWorks rejected the value of the property '" + name + "'" + GetCodeText(code) + ".");
        }

        private static FilePropertyChange CreateChange(string configuration, string name, string status, string newName, string value)
        {
            return new FilePropertyChange
            {
                Configuration = configuration,
                Name = name,
                NewName = newName,
                Value = value,
                Status = status
            };
        }

        private static FilePropertyChange CreateUnchanged(string configuration, string name, string value, string message)
        {
            FilePropertyChange change = CreateChange(configuration, name, "unchanged", "", value);
            change.Message = message;
            return change;
        }

        private static FilePropertyChange CreateFailure(string configuration, string name, string message)
        {
            FilePropertyChange change = CreateChange(configuration, name, "failed", "", "");
            change.Message = message;
            return change;
        }

        private static List<FilePropertyChange> CreateManagerFailure(string configuration)
        {
            return new List<FilePropertyChange> { CreateFailure(configuration, "", "[PROPWRITER-007] SolidWorks did not return the property set of " + GetConfigurationText(configuration) + ".") };
        }

        private static string GetConfigurationText(string configuration)
        {
            return configuration.Length == 0 ? "the document" : "configuration '" + configuration + "'";
        }

        private static string GetMissingPropertyText(string name)
        {
            return "The document has no property '" + name + "'.";
        }

        /// <summary>
        /// The invariant culture keeps the code text the same under any locale.
        /// </summary>
        private static string GetCodeText(int code)
        {
            return " (code " + code.ToString(CultureInfo.InvariantCulture) + ")";
        }
    }
}
