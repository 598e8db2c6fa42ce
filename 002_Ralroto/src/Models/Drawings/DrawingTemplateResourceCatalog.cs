/*
 * Describes the catalog of drawing resource files: document templates, drafting standards and
 * sheet templates. Each entry is a variant with an id, a name, a file path, and enabled and
 * default flags, and it raises PropertyChanged for every visible change. Whether a file is
 * available is worked out lazily from three checks: the path is rooted, its extension fits the
 * kind, and the file exists. The result is cached until FilePath changes. The catalog chooses
 * defaults among enabled variants, per kind and, for sheet templates, per format name ignoring
 * case. SetDefault and NormalizeDefaults each leave at most one default in a group. Clone
 * deep-copies every variant and keeps its Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Web.Script.Serialization;
using ralroto.Services.Localization;

namespace ralroto.Models.Drawings
{
    internal static class DrawingResourceFileTypes
    {
        /// <summary>
        /// Two kinds have explicit extensions. Every other kind, including SheetFormat, falls
        /// through to the default branch.
        /// </summary>
        public static string GetExtension(DrawingResourceKind kind)
        {
            switch (kind)
            {
                case DrawingResourceKind.DocumentTemplate:
                    return ".drwdot";
                case DrawingResourceKind.DraftingStandard:
                    return ".sldstd";
                default:
                    return ".slddrt";
            }
        }

        /// <summary>
        /// The checks short-circuit in order, so File.Exists is reached only for a rooted path with
        /// the right extension. A relative path returns false without touching the disk. Path and
        /// file APIs can throw on malformed paths, and each of those exceptions is turned into
        /// false.
        /// </summary>
        public static bool IsAvailable(string path, DrawingResourceKind kind)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(path) &&
                       System.IO.Path.IsPathRooted(path) &&
                       string.Equals(System.IO.Path.GetExtension(path), GetExtension(kind), StringComparison.OrdinalIgnoreCase) &&
                       System.IO.File.Exists(path);
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (System.IO.PathTooLongException)
            {
                return false;
            }
        }
    }

    internal abstract class DrawingResourceVariant : INotifyPropertyChanged
    {
        private bool _isEnabled;
        private bool _isDefault;
        private string _name;
        private string _filePath;
        private bool? _isAvailable;

        /// <summary>
        /// Each new variant gets a fresh GUID in "N" form, which is 32 hex digits without hyphens.
        /// Id has a public setter, so CopyTo and the serializer can overwrite it.
        /// </summary>
        protected DrawingResourceVariant(DrawingResourceKind kind)
        {
            Kind = kind;
            Id = Guid.NewGuid().ToString("N");
            _isEnabled = true;
            _name = "";
            _filePath = "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Kind is excluded from serialization and has only a getter, so it always comes from the
        /// concrete type's constructor and never from stored data.
        /// </summary>
        [ScriptIgnore]
        public DrawingResourceKind Kind { get; }
        public string Id { get; set; }

        /// <summary>
        /// An unchanged value returns early and raises no events. Disabling a variant also clears
        /// IsDefault, and IsActive is notified because it depends on IsEnabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (!SetField(ref _isEnabled, value)) return;
                if (!value) IsDefault = false;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public bool IsDefault
        {
            get { return _isDefault; }
            set { SetField(ref _isDefault, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetDisplayField(ref _name, value); }
        }

        /// <summary>
        /// A real change clears the cached availability so the next read checks the disk again,
        /// then notifies the properties derived from the path. Setting the same path keeps the
        /// cached result.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (!SetDisplayField(ref _filePath, value)) return;
                _isAvailable = null;
                OnPropertyChanged(nameof(IsAvailable));
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged(nameof(Availability));
            }
        }

        [ScriptIgnore]
        public bool IsAvailable
        {
            get
            {
                if (!_isAvailable.HasValue)
                    _isAvailable = DrawingResourceFileTypes.IsAvailable(FilePath, Kind);
                return _isAvailable.Value;
            }
        }

        /// <summary>
        /// The setter writes only IsEnabled. Reading needs the file to be available too, so setting
        /// true can still read back false.
        /// </summary>
        [ScriptIgnore]
        public bool IsActive
        {
            get { return IsEnabled && IsAvailable; }
            set { IsEnabled = value; }
        }

        [ScriptIgnore]
        public string Availability
        {
            get
            {
                return IsAvailable
                    ? DrawingTemplateTexts.GetText("SheetTemplate.Available", "Available")
                    : DrawingTemplateTexts.GetText("SheetTemplate.Unavailable", "Unavailable");
            }
        }

        /// <summary>
        /// Returns the trimmed Name when it has visible text. Otherwise it returns the file name
        /// without extension. For example, Name "  " with FilePath @"C:\t\A4.slddrt" gives "A4". If
        /// the path contains characters that GetFileNameWithoutExtension rejects, the raw path is
        /// returned.
        /// </summary>
        [ScriptIgnore]
        public virtual string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Name))
                    return Name.Trim();

                try { return System.IO.Path.GetFileNameWithoutExtension(FilePath ?? "") ?? ""; }
                catch (ArgumentException) { return FilePath ?? ""; }
            }
        }

        /// <summary>
        /// The Id is copied as well, so a copy keeps the same identity. IsEnabled is set before
        /// IsDefault because setting IsEnabled to false clears IsDefault; the later IsDefault
        /// assignment restores the source's value. Setting FilePath resets the copy's availability
        /// cache instead of copying it.
        /// </summary>
        protected void CopyTo(DrawingResourceVariant copy)
        {
            copy.Id = Id;
            copy.IsEnabled = IsEnabled;
            copy.IsDefault = IsDefault;
            copy.Name = Name;
            copy.FilePath = FilePath;
        }

        /// <summary>
        /// Null is stored as an empty string. Every real change also notifies DisplayName, and the
        /// returned flag lets callers chain further notifications.
        /// </summary>
        protected bool SetDisplayField(ref string field, string value, [CallerMemberName] string name = null)
        {
            if (!SetField(ref field, value ?? "", name)) return false;
            OnPropertyChanged(nameof(DisplayName));
            return true;
        }

        /// <summary>
        /// Compares with object.Equals, so strings compare by value. The event carries the caller's
        /// member name; for example, the IsEnabled setter raises "IsEnabled".
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    internal sealed class DrawingDocumentTemplateDefinition : DrawingResourceVariant
    {
        public DrawingDocumentTemplateDefinition()
            : base(DrawingResourceKind.DocumentTemplate)
        {
        }

        /// <summary>
        /// The new object's own GUID is replaced by the source Id in CopyTo.
        /// </summary>
        public DrawingDocumentTemplateDefinition Clone()
        {
            var copy = new DrawingDocumentTemplateDefinition();
            CopyTo(copy);
            return copy;
        }
    }

    internal sealed class DrawingDraftingStandardDefinition : DrawingResourceVariant
    {
        public DrawingDraftingStandardDefinition()
            : base(DrawingResourceKind.DraftingStandard)
        {
        }

        public DrawingDraftingStandardDefinition Clone()
        {
            var copy = new DrawingDraftingStandardDefinition();
            CopyTo(copy);
            return copy;
        }
    }

    internal static class DrawingTemplateTexts
    {
        /// <summary>
        /// Created once, when this class is first used, and shared by every lookup.
        /// </summary>
        private static readonly ResourceTextProvider TextProvider =
            new ResourceTextProvider("ralroto.Resources.Localization.DesktopDrawings");

        public static string GetText(string key, string fallback)
        {
            return TextProvider.GetString(key, fallback);
        }

        /// <summary>
        /// Turns a stored value into localized text. A null value gives "". A value missing from
        /// the map comes back unchanged. A value found in the map is looked up by its key, with the
        /// value itself as the fallback text.
        /// </summary>
        public static string GetText(IDictionary<string, string> keys, string value)
        {
            string key;
            return value != null && keys.TryGetValue(value, out key) ? GetText(key, value) : value ?? "";
        }
    }

    /// <summary>
    /// The stored values are the English constants below. Lookups use ordinal, case-sensitive
    /// comparison, so IsValid("part") is false. GetText is used only to produce display text.
    /// </summary>
    internal static class DrawingTemplateDocumentKinds
    {
        public const string Any = "Any model";
        public const string Part = "Part";
        public const string Assembly = "Assembly";
        public const string Specification = "Specification";

        private static readonly Dictionary<string, string> TextKeys = new Dictionary<string, string>
        {
            { Any, "SheetTemplate.AnyModel" },
            { Part, "SheetTemplate.Part" },
            { Assembly, "SheetTemplate.Assembly" },
            { Specification, "SheetTemplate.Specification" }
        };

        /// <summary>
        /// A new array on each call, so callers can change it without affecting the constants.
        /// </summary>
        public static string[] GetAll()
        {
            return new[] { Any, Part, Assembly, Specification };
        }

        public static string GetText(string kind)
        {
            return DrawingTemplateTexts.GetText(TextKeys, kind);
        }

        public static bool IsValid(string value)
        {
            foreach (var kind in GetAll())
                if (string.Equals(value, kind, StringComparison.Ordinal)) return true;
            return false;
        }
    }

    internal static class DrawingTemplateSheetRoles
    {
        /// <summary>
        /// Same scheme as the document kinds: fixed English values are stored and compared
        /// ordinally, and the localized text is used only for display.
        /// </summary>
        public const string Any = "Any sheet";
        public const string First = "First sheet";
        public const string Following = "Following sheets";

        private static readonly Dictionary<string, string> TextKeys = new Dictionary<string, string>
        {
            { Any, "SheetTemplate.AnySheet" },
            { First, "SheetTemplate.FirstSheet" },
            { Following, "SheetTemplate.FollowingSheets" }
        };

        public static string[] GetAll()
        {
            return new[] { Any, First, Following };
        }

        public static string GetText(string role)
        {
            return DrawingTemplateTexts.GetText(TextKeys, role);
        }

        public static bool IsValid(string value)
        {
            foreach (var role in GetAll())
                if (string.Equals(value, role, StringComparison.Ordinal)) return true;
            return false;
        }
    }

    internal sealed class DrawingSheetTemplateDefinition : DrawingResourceVariant
    {
        private string _formatName;
        private string _documentKind;
        private string _sheetRole;

        /// <summary>
        /// A new sheet template defaults to the name of DrawingSheetFormat.A4 and to the Any value
        /// for both document kind and sheet role.
        /// </summary>
        public DrawingSheetTemplateDefinition()
            : base(DrawingResourceKind.SheetFormat)
        {
            _formatName = DrawingSheetFormat.A4.ToString();
            _documentKind = DrawingTemplateDocumentKinds.Any;
            _sheetRole = DrawingTemplateSheetRoles.Any;
        }

        public string FormatName
        {
            get { return _formatName; }
            // Goes through SetDisplayField, so null becomes "" and DisplayName is re-notified,
            // because the display text includes these fields.
            set { SetDisplayField(ref _formatName, value); }
        }

        public string DocumentKind
        {
            get { return _documentKind; }
            set { SetDisplayField(ref _documentKind, value); }
        }

        public string SheetRole
        {
            get { return _sheetRole; }
            set { SetDisplayField(ref _sheetRole, value); }
        }

        [ScriptIgnore]
        public override string DisplayName
        {
            get
            {
                var fileName = !string.IsNullOrWhiteSpace(Name) ? Name.Trim() : FilePath ?? "";
                var parts = new List<string> { FormatName };
                if (DocumentKind != DrawingTemplateDocumentKinds.Any)
                    parts.Add(DrawingTemplateDocumentKinds.GetText(DocumentKind));
                if (SheetRole != DrawingTemplateSheetRoles.Any)
                    parts.Add(DrawingTemplateSheetRoles.GetText(SheetRole));
                parts.Add(fileName);
                return string.Join(" — ", parts);
            }
        }

        public DrawingSheetTemplateDefinition Clone()
        {
            // The three sheet fields are set in the initializer, and CopyTo then copies the shared
            // fields. The two sets do not overlap, so their order does not matter.
            var copy = new DrawingSheetTemplateDefinition
            {
                FormatName = FormatName,
                DocumentKind = DocumentKind,
                SheetRole = SheetRole
            };
            CopyTo(copy);
            return copy;
        }

        public bool HasFormat(string formatName)
        {
            // Case-insensitive, with null treated as "", so a null FormatName matches a null or
            // empty formatName.
            return string.Equals(FormatName ?? "", formatName ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }

    internal sealed class DrawingTemplateCatalog
    {
        public DrawingTemplateCatalog()
        {
            ResourceFolder = "";
            DocumentTemplates = new List<DrawingDocumentTemplateDefinition>();
            DraftingStandards = new List<DrawingDraftingStandardDefinition>();
            SheetTemplates = new List<DrawingSheetTemplateDefinition>();
        }

        public string ResourceFolder { get; set; }
        public List<DrawingDocumentTemplateDefinition> DocumentTemplates { get; set; }
        public List<DrawingDraftingStandardDefinition> DraftingStandards { get; set; }
        public List<DrawingSheetTemplateDefinition> SheetTemplates { get; set; }

        public DrawingDocumentTemplateDefinition GetDefaultDocumentTemplate()
        {
            // Null when no document template is enabled.
            return GetDefault(DocumentTemplates);
        }

        public DrawingDraftingStandardDefinition GetDefaultDraftingStandard()
        {
            return GetDefault(DraftingStandards);
        }

        public DrawingSheetTemplateDefinition GetDefaultSheetTemplate(string formatName)
        {
            // Picks only among templates whose format name matches, ignoring case. Null when none
            // of them is enabled.
            return GetDefault(SheetTemplates.Where(delegate (DrawingSheetTemplateDefinition template)
            {
                return template.HasFormat(formatName);
            }));
        }

        /// <summary>
        /// A null variant or one outside its group is ignored. Contains uses default equality, and
        /// no class here overrides Equals, so this means reference identity. The variant is enabled
        /// first because GetDefault skips disabled items. Every other item in the group, including
        /// disabled ones, then has its default flag cleared.
        /// </summary>
        public void SetDefault(DrawingResourceVariant variant)
        {
            if (variant == null) return;
            var group = GetDefaultGroup(variant);
            if (!group.Contains(variant)) return;

            variant.IsEnabled = true;
            foreach (var item in group)
                item.IsDefault = object.ReferenceEquals(item, variant);
        }

        /// <summary>
        /// In each group, keeps the first enabled item that is flagged default or, failing that,
        /// the first enabled item. Every other item is cleared, and a group with no enabled items
        /// ends with no default. Sheet templates are grouped by FormatName ignoring case, with null
        /// as "", which matches HasFormat.
        /// </summary>
        public void NormalizeDefaults()
        {
            NormalizeDefaults(DocumentTemplates);
            NormalizeDefaults(DraftingStandards);
            foreach (var formatGroup in SheetTemplates.GroupBy(
                delegate (DrawingSheetTemplateDefinition template) { return template.FormatName ?? ""; },
                StringComparer.OrdinalIgnoreCase))
            {
                NormalizeDefaults(formatGroup);
            }
        }

        /// <summary>
        /// Returns a new list, so changing it does not touch the catalog. Any kind other than the
        /// first two is treated as a sheet template, and its group is every template whose format
        /// matches, including the variant itself.
        /// </summary>
        private List<DrawingResourceVariant> GetDefaultGroup(DrawingResourceVariant variant)
        {
            switch (variant.Kind)
            {
                case DrawingResourceKind.DocumentTemplate:
                    return DocumentTemplates.Cast<DrawingResourceVariant>().ToList();
                case DrawingResourceKind.DraftingStandard:
                    return DraftingStandards.Cast<DrawingResourceVariant>().ToList();
                default:
                    var formatName = ((DrawingSheetTemplateDefinition)variant).FormatName;
                    return SheetTemplates
                        .Where(delegate (DrawingSheetTemplateDefinition template)
                        {
                            return template.HasFormat(formatName);
                        })
                        .Cast<DrawingResourceVariant>()
                        .ToList();
            }
        }

        /// <summary>
        /// ToList enumerates the group once, so GetDefault and the loop see the same items. For
        /// example, [A disabled and default, B enabled, C enabled and default] leaves only C as
        /// default.
        /// </summary>
        private static void NormalizeDefaults<T>(IEnumerable<T> variants) where T : DrawingResourceVariant
        {
            var list = variants.ToList();
            var defaultVariant = GetDefault(list);
            foreach (var variant in list)
                variant.IsDefault = object.ReferenceEquals(variant, defaultVariant);
        }

        /// <summary>
        /// Filters on IsEnabled alone, so a variant whose file is missing can still be returned.
        /// For example, [A, B default], both enabled, gives B, and [A, B], both enabled and neither
        /// default, gives A. Returns null if nothing is enabled.
        /// </summary>
        private static T GetDefault<T>(IEnumerable<T> variants) where T : DrawingResourceVariant
        {
            var available = variants.Where(delegate (T item) { return item.IsEnabled; }).ToList();
            return available.FirstOrDefault(delegate (T item) { return item.IsDefault; })
                   ?? available.FirstOrDefault();
        }

        /// <summary>
        /// A null variant makes Kind null and falls to the default branch, which returns false.
        /// Removal is by reference, and the return value tells whether the item was found in the
        /// list for its kind.
        /// </summary>
        public bool Remove(DrawingResourceVariant variant)
        {
            switch (variant?.Kind)
            {
                case DrawingResourceKind.DocumentTemplate:
                    return DocumentTemplates.Remove((DrawingDocumentTemplateDefinition)variant);
                case DrawingResourceKind.DraftingStandard:
                    return DraftingStandards.Remove((DrawingDraftingStandardDefinition)variant);
                case DrawingResourceKind.SheetFormat:
                    return SheetTemplates.Remove((DrawingSheetTemplateDefinition)variant);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The copy shares no list or variant objects with this catalog, so edits to one do not
        /// affect the other. Every variant keeps its Id. Event subscribers are not carried over,
        /// because each variant is a new object.
        /// </summary>
        public DrawingTemplateCatalog Clone()
        {
            return new DrawingTemplateCatalog
            {
                ResourceFolder = ResourceFolder,
                DocumentTemplates = DocumentTemplates.Select(delegate (DrawingDocumentTemplateDefinition item)
                {
                    return item.Clone();
                }).ToList(),
                DraftingStandards = DraftingStandards.Select(delegate (DrawingDraftingStandardDefinition item)
                {
                    return item.Clone();
                }).ToList(),
                SheetTemplates = SheetTemplates.Select(delegate (DrawingSheetTemplateDefinition item)
                {
                    return item.Clone();
                }).ToList()
            };
        }
    }
}
