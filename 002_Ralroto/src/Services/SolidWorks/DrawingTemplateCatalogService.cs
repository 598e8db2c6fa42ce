/*
 * Builds a catalog of drawing document templates, drafting standards and sheet templates from JSON
 * strings held in application settings. When a catalog setting is empty, it falls back to the
 * older single-path settings, and on first use it can also merge files found by scanning the
 * resource folder. Every load and save runs the same normalization over ids, names, paths and
 * usage fields, and then sets defaults. The public getters filter entries and return clones, so
 * callers never edit the catalog they came from. TrySave validates the catalog, writes it back as
 * JSON plus per-format paths, and restores the earlier in-memory settings if the write fails with
 * a recognized error.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ralroto.Models.Drawings;
using ralroto.Properties;
using Settings = ralroto.Properties.Settings;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Holds no catalog state of its own: every Load reads Settings.Default again and builds a new
    /// catalog object.
    /// </summary>
    internal sealed class DrawingTemplateCatalogService
    {
        /// <summary>
        /// Scans a folder for resource files; used by MergeFolderTemplates and
        /// GetDocumentTemplateCandidates.
        /// </summary>
        private readonly DrawingResourceFolderDiscoveryService _discoveryService;
        /// <summary>
        /// A single serializer both reads the catalog JSON in DeserializeVariants and writes it in
        /// ApplySettings, so saved lists come back in the same shape.
        /// </summary>
        private readonly System.Web.Script.Serialization.JavaScriptSerializer _serializer;

        public DrawingTemplateCatalogService()
        {
            _discoveryService = new DrawingResourceFolderDiscoveryService();
            _serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
        }

        public DrawingTemplateCatalog Load(bool includeFolderTemplates = false)
        {
            var catalog = new DrawingTemplateCatalog
            {
                ResourceFolder = DrawingCreationSettingsService.GetTemplatesFolder(),
                DocumentTemplates = DeserializeVariants<DrawingDocumentTemplateDefinition>(Settings.Default.drawings_document_template_catalog),
                DraftingStandards = DeserializeVariants<DrawingDraftingStandardDefinition>(Settings.Default.drawings_drafting_standard_catalog),
                SheetTemplates = DeserializeVariants<DrawingSheetTemplateDefinition>(Settings.Default.drawings_sheet_template_catalog)
            };
            // Each list falls back on its own: if the document template JSON is set but the sheet
            // template JSON is empty, only the A0–A4 path settings are imported.
            MergeLegacyResources(catalog);

            // The folder scan runs only when the caller asks and no sheet catalog has been saved
            // yet, so saved catalogs are not refilled with discovered files on every load.
            if (includeFolderTemplates && string.IsNullOrWhiteSpace(Settings.Default.drawings_sheet_template_catalog))
                MergeFolderTemplates(catalog, catalog.ResourceFolder, CancellationToken.None);

            // Normalizing last means entries added by the legacy and folder merges also get ids,
            // trimmed paths, usage values and defaults.
            NormalizeCatalog(catalog);
            return catalog;
        }

        /// <summary>
        /// Without a catalog, this loads one including folder templates. It keeps active templates
        /// whose format parses to a defined enum member, orders them by that format's position in
        /// the configured list with defaults first within a format, and returns clones.
        /// </summary>
        public List<DrawingSheetTemplateDefinition> GetAvailableSheetTemplates(DrawingTemplateCatalog catalog = null)
        {
            var source = catalog ?? Load(includeFolderTemplates: true);
            return source.SheetTemplates
                .Where(IsAvailableSheetTemplate)
                .OrderBy(template => GetFormatRank(template.FormatName))
                .ThenByDescending(template => template.IsDefault)
                .Select(template => template.Clone())
                .ToList();
        }

        /// <summary>
        /// Keeps only active standards, cloned, so the source catalog is left unchanged.
        /// </summary>
        public List<DrawingDraftingStandardDefinition> GetAvailableDraftingStandards(DrawingTemplateCatalog catalog = null)
        {
            var source = catalog ?? Load(includeFolderTemplates: true);
            return source.DraftingStandards
                .Where(standard => standard.IsActive)
                .Select(standard => standard.Clone())
                .ToList();
        }

        /// <summary>
        /// Same filter-and-clone pattern as the drafting standards, applied to document templates.
        /// </summary>
        public List<DrawingDocumentTemplateDefinition> GetAvailableDocumentTemplates(DrawingTemplateCatalog catalog = null)
        {
            var source = catalog ?? Load(includeFolderTemplates: true);
            return source.DocumentTemplates
                .Where(template => template.IsActive)
                .Select(template => template.Clone())
                .ToList();
        }

        /// <summary>
        /// Loads without a folder scan and returns an empty string when there is no default or it
        /// is not available, so callers test for "" rather than null.
        /// </summary>
        public string GetConfiguredDocumentTemplatePath()
        {
            var catalog = Load();
            var template = catalog.GetDefaultDocumentTemplate();
            return template != null && template.IsAvailable
                ? template.FilePath
                : "";
        }

        /// <summary>
        /// Unlike the document template path, this checks only for a missing default, not
        /// IsAvailable.
        /// </summary>
        public string GetDefaultDraftingStandardPath()
        {
            var catalog = Load();
            var standard = catalog.GetDefaultDraftingStandard();
            return standard != null ? standard.FilePath : "";
        }

        /// <summary>
        /// Returns true only when a folder is configured and it does not exist; a null catalog or a
        /// blank folder gives false.
        /// </summary>
        public bool IsResourceFolderUnavailable(DrawingTemplateCatalog catalog)
        {
            return catalog != null
                && !string.IsNullOrWhiteSpace(catalog.ResourceFolder)
                && !Directory.Exists(catalog.ResourceFolder);
        }

        /// <summary>
        /// Blank JSON, a JSON null, and malformed JSON each yield an empty list. Only the exception
        /// types listed in IsSerializationException are caught; other exceptions propagate.
        /// </summary>
        private List<T> DeserializeVariants<T>(string json) where T : DrawingResourceVariant
        {
            if (string.IsNullOrWhiteSpace(json))
                return new List<T>();

            try { return _serializer.Deserialize<List<T>>(json) ?? new List<T>(); }
            catch (Exception exception) when (IsSerializationException(exception))
            {
                // Logging and returning empty lets Load go on with the other lists when one
                // setting is corrupt.
                Trace.TraceWarning("[DRAWCAT-001] The drawing template catalog could not be read: " + exception.Message);
                return new List<T>();
            }
        }

        /// <summary>
        /// The scan runs even for a null catalog, so callers can still show what was found. The
        /// catalog's folder is replaced by the scanned one (null becomes ""), and paths already
        /// present are skipped.
        /// </summary>
        public DrawingResourceFolderScan MergeFolderTemplates(DrawingTemplateCatalog catalog,
                                                              string folderPath,
                                                              CancellationToken cancellation = default)
        {
            var scan = _discoveryService.Scan(folderPath, cancellation);
            if (catalog == null)
                return scan;

            catalog.ResourceFolder = folderPath ?? "";

            foreach (var path in scan.DocumentTemplates)
                AddVariant(catalog.DocumentTemplates, path, isEnabled: true);

            foreach (var path in scan.DraftingStandards)
                AddVariant(catalog.DraftingStandards, path, isEnabled: true);

            // group.Key.ToString() stores the enum member name, which IsAvailableSheetTemplate and
            // ValidateSheetTemplates parse back.
            foreach (var group in scan.SheetFormats)
                foreach (var path in group.Value)
                    AddDiscoveredTemplate(catalog, path, group.Key.ToString(), isEnabled: true);

            // Unrecognized sheet files are added disabled with no format. ValidateSheetTemplates
            // skips disabled entries and IsAvailableSheetTemplate rejects them, so they block
            // neither saving nor selection until a format is chosen.
            foreach (var path in scan.UnclassifiedSheetFormats)
                AddDiscoveredTemplate(catalog, path, "", isEnabled: false);

            // Only defaults are recomputed here; trimming and id repair wait for the next
            // NormalizeCatalog.
            catalog.NormalizeDefaults();
            return scan;
        }

        /// <summary>
        /// Combines every catalog document template, enabled or not, with a fresh scan of the
        /// resource folder. Each path is kept only if it has the .drwdot extension and exists;
        /// case-insensitive duplicates are dropped, and the result is sorted case-insensitively by
        /// current culture.
        /// </summary>
        public List<string> GetDocumentTemplateCandidates(DrawingTemplateCatalog catalog = null)
        {
            var source = catalog ?? Load();
            var candidates = new List<string>();
            foreach (var template in source.DocumentTemplates)
                AddCandidate(candidates, template.FilePath, ".drwdot");

            var scan = _discoveryService.Scan(source.ResourceFolder);
            foreach (var path in scan.DocumentTemplates)
                AddCandidate(candidates, path, ".drwdot");

            candidates.Sort(StringComparer.CurrentCultureIgnoreCase);
            return candidates;
        }

        /// <summary>
        /// A null catalog or path list does nothing. Each path is added only if
        /// DrawingResourceFileTypes accepts it for the kind, and defaults are recomputed once after
        /// the loop.
        /// </summary>
        public void MergeResourceFiles(DrawingTemplateCatalog catalog,
                                       DrawingResourceKind kind,
                                       IEnumerable<string> paths)
        {
            if (catalog == null || paths == null) return;
            foreach (var path in paths)
                if (DrawingResourceFileTypes.IsAvailable(path, kind))
                    AddResourceFile(catalog, kind, path);
            catalog.NormalizeDefaults();
        }

        private static void AddResourceFile(DrawingTemplateCatalog catalog,
                                            DrawingResourceKind kind,
                                            string path)
        {
            // Document templates and drafting standards are added enabled. Every other kind is
            // treated as a sheet format file: enabled with its format name when the path reveals a
            // format, otherwise disabled with an empty format.
            switch (kind)
            {
                case DrawingResourceKind.DocumentTemplate:
                    AddVariant(catalog.DocumentTemplates, path, true);
                    break;
                case DrawingResourceKind.DraftingStandard:
                    AddVariant(catalog.DraftingStandards, path, true);
                    break;
                default:
                    DrawingSheetFormat format;
                    var recognized = DrawingResourceFolderDiscoveryService.TryGetFormat(path, out format);
                    AddDiscoveredTemplate(catalog, path, recognized ? format.ToString() : "", recognized);
                    break;
            }
        }

        /// <summary>
        /// The wrong extension, a missing file, or a case-insensitive duplicate of a collected path
        /// leaves the list unchanged.
        /// </summary>
        private static void AddCandidate(ICollection<string> paths, string path, string extension)
        {
            if (!IsExistingFile(path, extension)) return;
            foreach (var existing in paths)
                if (string.Equals(existing, path, StringComparison.OrdinalIgnoreCase)) return;
            paths.Add(path);
        }

        /// <summary>
        /// Normalizes the caller's catalog in place before validating, so the caller sees trimmed
        /// paths and repaired ids even when validation fails. On success error is "".
        /// </summary>
        public bool TrySave(DrawingTemplateCatalog catalog, out string error)
        {
            NormalizeCatalog(catalog);
            error = Validate(catalog);
            // Validate returns "" rather than null when there is nothing wrong, so reading Length
            // is valid here.
            if (error.Length > 0) return false;

            // The snapshot must be taken before ApplySettings changes any value; otherwise Restore
            // would put the new values back.
            var snapshot = DrawingSettingsSnapshot.Create();
            try
            {
                ApplySettings(catalog);
                Settings.Default.Save();
                return true;
            }
            catch (Exception exception) when (IsSettingsException(exception))
            {
                // Restores only the in-memory values, so a failed catalog does not remain in
                // Settings.Default for a later Save. Exceptions not matched by IsSettingsException
                // propagate without this restore.
                snapshot.Restore();
                error = "[DRAWCAT-008] Failed to save drawing templates: " + exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Writes the folder and the three JSON catalogs, then the older per-format paths, so both
        /// ways of reading settings see the same defaults.
        /// </summary>
        private void ApplySettings(DrawingTemplateCatalog catalog)
        {
            Settings.Default.drawings_path_for_templates_folder = catalog.ResourceFolder ?? "";
            Settings.Default.drawings_document_template_catalog = _serializer.Serialize(catalog.DocumentTemplates);
            Settings.Default.drawings_drafting_standard_catalog = _serializer.Serialize(catalog.DraftingStandards);
            Settings.Default.drawings_sheet_template_catalog = _serializer.Serialize(catalog.SheetTemplates);
            // Each of A0–A4 gets the path of that format's default sheet template, or "" when the
            // format has no default.
            SetLegacyTemplatePaths(catalog);
        }

        private static void SetLegacyTemplatePaths(DrawingTemplateCatalog catalog)
        {
            Settings.Default.drawings_path_for_template_A0 = GetDefaultTemplatePath(catalog, DrawingSheetFormat.A0);
            Settings.Default.drawings_path_for_template_A1 = GetDefaultTemplatePath(catalog, DrawingSheetFormat.A1);
            Settings.Default.drawings_path_for_template_A2 = GetDefaultTemplatePath(catalog, DrawingSheetFormat.A2);
            Settings.Default.drawings_path_for_template_A3 = GetDefaultTemplatePath(catalog, DrawingSheetFormat.A3);
            Settings.Default.drawings_path_for_template_A4 = GetDefaultTemplatePath(catalog, DrawingSheetFormat.A4);
        }

        /// <summary>
        /// The enum name is the key, so it must match the FormatName strings stored on templates.
        /// </summary>
        internal static string GetDefaultTemplatePath(DrawingTemplateCatalog catalog, DrawingSheetFormat format)
        {
            var template = catalog.GetDefaultSheetTemplate(format.ToString());
            return template != null ? template.FilePath : "";
        }

        /// <summary>
        /// Checks document templates, then drafting standards, then sheet templates, and returns
        /// the first error found; "" means the catalog can be saved.
        /// </summary>
        private static string Validate(DrawingTemplateCatalog catalog)
        {
            if (catalog == null)
                return "[DRAWCAT-002] Drawing template settings were not provided.";

            string error = ValidateVariantPaths(catalog.DocumentTemplates,
                "[DRAWCAT-010] Enter an absolute SolidWorks .drwdot path for: ");
            if (error.Length > 0) return error;

            error = ValidateVariantPaths(catalog.DraftingStandards,
                "[DRAWCAT-011] Enter an absolute SolidWorks .sldstd path for: ");
            if (error.Length > 0) return error;

            return ValidateSheetTemplates(catalog.SheetTemplates);
        }

        /// <summary>
        /// Only enabled variants are checked, each against the extension for its own Kind. An empty
        /// or fully disabled list yields "".
        /// </summary>
        private static string ValidateVariantPaths(
            IEnumerable<DrawingResourceVariant> variants,
            string error)
        {
            foreach (var variant in variants.Where(item => item.IsEnabled))
            {
                string extension = DrawingResourceFileTypes.GetExtension(variant.Kind);
                if (!DrawingResourceFileService.IsValidPath(variant.FilePath, extension))
                    return error + variant.DisplayName;
            }
            return "";
        }

        /// <summary>
        /// Enabled templates need a non-blank name, a format that names a defined enum member, and
        /// a valid .slddrt path, checked in that order.
        /// </summary>
        private static string ValidateSheetTemplates(IEnumerable<DrawingSheetTemplateDefinition> templates)
        {
            foreach (var template in templates)
            {
                if (!template.IsEnabled) continue;
                if (string.IsNullOrWhiteSpace(template.Name))
                    return "[DRAWCAT-006] Enter a name for every enabled sheet template.";

                DrawingSheetFormat format;
                // IsDefined is needed because Enum.TryParse accepts numeric text: "42" parses
                // successfully even when no member has that value.
                if (!Enum.TryParse(template.FormatName, true, out format)
                    || !Enum.IsDefined(typeof(DrawingSheetFormat), format))
                {
                    return "[DRAWCAT-007] Select the sheet format for the enabled sheet template: " + template.Name;
                }

                if (!DrawingResourceFileService.IsValidPath(template.FilePath, ".slddrt"))
                    return "[DRAWCAT-012] Enter an absolute .slddrt path for: " + template.Name;
            }
            return "";
        }

        /// <summary>
        /// Same format test as validation, but gated on IsActive and null-safe, so it can filter
        /// catalog entries directly.
        /// </summary>
        private static bool IsAvailableSheetTemplate(DrawingSheetTemplateDefinition template)
        {
            DrawingSheetFormat format;
            return template != null
                && template.IsActive
                && Enum.TryParse(template.FormatName, true, out format)
                && Enum.IsDefined(typeof(DrawingSheetFormat), format);
        }

        /// <summary>
        /// The cheap string checks run before File.Exists. A path that makes GetExtension throw
        /// counts as not existing.
        /// </summary>
        private static bool IsExistingFile(string path, string extension)
        {
            try { return !string.IsNullOrWhiteSpace(path)
                         && string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase)
                         && File.Exists(path); }
            catch (Exception exception) when (IsPathException(exception))
            {
                return false;
            }
        }

        /// <summary>
        /// A null catalog is ignored. Every list is rebuilt without null entries, unknown usage
        /// values are reset, and defaults are recomputed last over the final lists.
        /// </summary>
        private static void NormalizeCatalog(DrawingTemplateCatalog catalog)
        {
            if (catalog == null) return;
            catalog.ResourceFolder = (catalog.ResourceFolder ?? "").Trim();
            catalog.DocumentTemplates = NormalizeVariants(catalog.DocumentTemplates);
            catalog.DraftingStandards = NormalizeVariants(catalog.DraftingStandards);
            catalog.SheetTemplates = NormalizeVariants(catalog.SheetTemplates);
            foreach (var template in catalog.SheetTemplates)
                NormalizeTemplateUsage(template);
            catalog.NormalizeDefaults();
        }

        /// <summary>
        /// Returns a new list rather than editing the old one. Ids are compared ignoring case, so
        /// given ids "abc" then "ABC", the second entry receives a fresh 32-digit GUID.
        /// </summary>
        private static List<T> NormalizeVariants<T>(List<T> variants) where T : DrawingResourceVariant
        {
            var source = (variants ?? new List<T>()).Where(variant => variant != null).ToList();
            var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var variant in source)
            {
                // Blank ids are filled before the duplicate check, so a freshly generated id also
                // takes part in it.
                NormalizeVariant(variant);
                if (!ids.Add(variant.Id))
                {
                    variant.Id = Guid.NewGuid().ToString("N");
                    ids.Add(variant.Id);
                }
            }
            return source;
        }

        /// <summary>
        /// With FilePath " A3 first.slddrt " and a blank Name, the path is trimmed and the name
        /// becomes "A3 first".
        /// </summary>
        private static void NormalizeVariant(DrawingResourceVariant variant)
        {
            if (string.IsNullOrWhiteSpace(variant.Id)) variant.Id = Guid.NewGuid().ToString("N");
            variant.FilePath = (variant.FilePath ?? "").Trim();
            variant.Name = string.IsNullOrWhiteSpace(variant.Name)
                ? GetFileNameWithoutExtension(variant.FilePath)
                : variant.Name.Trim();
        }

        /// <summary>
        /// Unrecognized values fall back to the same catch-all strings that InferDocumentKind and
        /// InferSheetRole return when no keyword matches.
        /// </summary>
        private static void NormalizeTemplateUsage(DrawingSheetTemplateDefinition template)
        {
            if (!DrawingTemplateDocumentKinds.IsValid(template.DocumentKind))
                template.DocumentKind = "Any model";
            if (!DrawingTemplateSheetRoles.IsValid(template.SheetRole))
                template.SheetRole = "Any sheet";
        }

        /// <summary>
        /// Each legacy setting is consulted only when its matching JSON catalog setting is blank.
        /// AddVariant skips blank and already listed paths.
        /// </summary>
        private static void MergeLegacyResources(DrawingTemplateCatalog catalog)
        {
            if (string.IsNullOrWhiteSpace(Settings.Default.drawings_document_template_catalog))
                AddVariant(catalog.DocumentTemplates, Settings.Default.drawings_path_for_document_template, true);
            if (string.IsNullOrWhiteSpace(Settings.Default.drawings_drafting_standard_catalog))
                AddVariant(catalog.DraftingStandards, Settings.Default.drawings_path_for_draft_standart, true);
            if (string.IsNullOrWhiteSpace(Settings.Default.drawings_sheet_template_catalog))
                MergeLegacyTemplates(catalog);
        }

        /// <summary>
        /// The five legacy settings map one to one onto A0–A4; blank settings add nothing.
        /// </summary>
        private static void MergeLegacyTemplates(DrawingTemplateCatalog catalog)
        {
            AddLegacyTemplate(catalog, DrawingSheetFormat.A0, Settings.Default.drawings_path_for_template_A0);
            AddLegacyTemplate(catalog, DrawingSheetFormat.A1, Settings.Default.drawings_path_for_template_A1);
            AddLegacyTemplate(catalog, DrawingSheetFormat.A2, Settings.Default.drawings_path_for_template_A2);
            AddLegacyTemplate(catalog, DrawingSheetFormat.A3, Settings.Default.drawings_path_for_template_A3);
            AddLegacyTemplate(catalog, DrawingSheetFormat.A4, Settings.Default.drawings_path_for_template_A4);
        }

        /// <summary>
        /// Legacy sheet paths become enabled templates, with the format taken from the setting they
        /// came from and the usage inferred from the file name.
        /// </summary>
        private static void AddLegacyTemplate(DrawingTemplateCatalog catalog,
                                              DrawingSheetFormat format,
                                              string path)
        {
            if (string.IsNullOrWhiteSpace(path) || HasPath(catalog.SheetTemplates, path)) return;
            catalog.SheetTemplates.Add(CreateTemplate(path, format.ToString(), isEnabled: true));
        }

        /// <summary>
        /// The Id is not set here; NormalizeVariant assigns one when it is blank. The stored path
        /// is trimmed.
        /// </summary>
        private static void AddVariant<T>(List<T> variants, string path, bool isEnabled)
            where T : DrawingResourceVariant, new()
        {
            if (string.IsNullOrWhiteSpace(path) || HasPath(variants, path)) return;
            variants.Add(new T
            {
                IsEnabled = isEnabled,
                Name = GetFileNameWithoutExtension(path),
                FilePath = path.Trim()
            });
        }

        private static void AddDiscoveredTemplate(DrawingTemplateCatalog catalog,
                                                  string path,
                                                  string formatName,
                                                  bool isEnabled)
        {
            // The duplicate check compares the trimmed path, but CreateTemplate stores the path
            // untrimmed; NormalizeVariant trims it later.
            if (HasPath(catalog.SheetTemplates, path)) return;
            catalog.SheetTemplates.Add(CreateTemplate(path, formatName, isEnabled));
        }

        private static DrawingSheetTemplateDefinition CreateTemplate(string path,
                                                                     string formatName,
                                                                     bool isEnabled)
        {
            return new DrawingSheetTemplateDefinition
            {
                IsEnabled = isEnabled,
                Name = GetFileNameWithoutExtension(path),
                FormatName = formatName,
                DocumentKind = InferDocumentKind(path),
                SheetRole = InferSheetRole(path),
                FilePath = path ?? ""
            };
        }

        /// <summary>
        /// Only the incoming path is trimmed here; stored paths are expected to be trimmed already
        /// by AddVariant or normalization. The comparison ignores case.
        /// </summary>
        private static bool HasPath(IEnumerable<DrawingResourceVariant> variants, string path)
        {
            return variants.Any(variant => string.Equals(
                variant.FilePath,
                (path ?? "").Trim(),
                StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The first matching group wins, in the order specification, assembly, part: a file named
        /// "asm_spec_A3" becomes Specification although it also contains "asm".
        /// </summary>
        private static string InferDocumentKind(string path)
        {
            string name = GetFileNameWithoutExtension(path).ToLowerInvariant();
            if (ContainsAny(name, "spec", "спец")) return "Specification";
            if (ContainsAny(name, "assembly", "asm", "збір", "сбор")) return "Assembly";
            if (ContainsAny(name, "part", "detail", "детал")) return "Part";
            return "Any model";
        }

        /// <summary>
        /// Following-sheet keywords are tested first, so "first_following" resolves to "Following
        /// sheets".
        /// </summary>
        private static string InferSheetRole(string path)
        {
            string name = GetFileNameWithoutExtension(path).ToLowerInvariant();
            if (ContainsAny(name, "following", "second", "2nd", "друг", "наступ"))
                return "Following sheets";
            if (ContainsAny(name, "first", "1st", "перш"))
                return "First sheet";
            return "Any sheet";
        }

        /// <summary>
        /// Substring match with ordinal case-insensitive comparison; returns on the first hit.
        /// </summary>
        private static bool ContainsAny(string source, params string[] values)
        {
            foreach (var value in values)
                if (source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            return false;
        }

        /// <summary>
        /// A null path gives "". If path parsing throws, the raw path is returned so the entry
        /// still has a readable name.
        /// </summary>
        private static string GetFileNameWithoutExtension(string path)
        {
            try { return Path.GetFileNameWithoutExtension(path ?? "") ?? ""; }
            catch (Exception exception) when (IsPathException(exception))
            {
                return path ?? "";
            }
        }

        /// <summary>
        /// A format's rank is its index in the configured format list; a name not in the list gets
        /// int.MaxValue and sorts after all others.
        /// </summary>
        private static int GetFormatRank(string formatName)
        {
            var formats = DrawingResourceSettings.GetFormats();
            for (int index = 0; index < formats.Length; index++)
                if (string.Equals(formatName, formats[index].ToString(), StringComparison.OrdinalIgnoreCase))
                    return index;
            return int.MaxValue;
        }

        /// <summary>
        /// These two types are treated as unreadable JSON in DeserializeVariants.
        /// </summary>
        private static bool IsSerializationException(Exception exception)
        {
            return exception is InvalidOperationException || exception is ArgumentException;
        }

        /// <summary>
        /// ConfigurationErrorsException is matched by its full type name rather than by type.
        /// </summary>
        private static bool IsSettingsException(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is InvalidOperationException
                || string.Equals(exception.GetType().FullName,
                                 "System.Configuration.ConfigurationErrorsException",
                                 StringComparison.Ordinal);
        }

        /// <summary>
        /// These are the errors that path parsing of malformed text can raise; callers map them to
        /// a fallback value instead of throwing.
        /// </summary>
        private static bool IsPathException(Exception exception)
        {
            return exception is ArgumentException
                || exception is NotSupportedException
                || exception is PathTooLongException;
        }

        /// <summary>
        /// Holds copies of the nine setting values that ApplySettings overwrites. Restore puts them
        /// back in memory only and does not call Save.
        /// </summary>
        private sealed class DrawingSettingsSnapshot
        {
            private string _folder;
            private string _documentTemplates;
            private string _draftingStandards;
            private string _sheetTemplates;
            /// <summary>
            /// Five paths in A0–A4 order; SetLegacyTemplates reads indexes 0–4 in the same order.
            /// </summary>
            private string[] _legacyTemplates;

            public static DrawingSettingsSnapshot Create()
            {
                return new DrawingSettingsSnapshot
                {
                    _folder = Settings.Default.drawings_path_for_templates_folder,
                    _documentTemplates = Settings.Default.drawings_document_template_catalog,
                    _draftingStandards = Settings.Default.drawings_drafting_standard_catalog,
                    _sheetTemplates = Settings.Default.drawings_sheet_template_catalog,
                    _legacyTemplates = GetLegacyTemplates()
                };
            }

            public void Restore()
            {
                Settings.Default.drawings_path_for_templates_folder = _folder;
                Settings.Default.drawings_document_template_catalog = _documentTemplates;
                Settings.Default.drawings_drafting_standard_catalog = _draftingStandards;
                Settings.Default.drawings_sheet_template_catalog = _sheetTemplates;
                SetLegacyTemplates(_legacyTemplates);
            }

            private static string[] GetLegacyTemplates()
            {
                return new[]
                {
                    Settings.Default.drawings_path_for_template_A0,
                    Settings.Default.drawings_path_for_template_A1,
                    Settings.Default.drawings_path_for_template_A2,
                    Settings.Default.drawings_path_for_template_A3,
                    Settings.Default.drawings_path_for_template_A4
                };
            }

            /// <summary>
            /// Expects the five-element array built by GetLegacyTemplates.
            /// </summary>
            private static void SetLegacyTemplates(string[] paths)
            {
                Settings.Default.drawings_path_for_template_A0 = paths[0];
                Settings.Default.drawings_path_for_template_A1 = paths[1];
                Settings.Default.drawings_path_for_template_A2 = paths[2];
                Settings.Default.drawings_path_for_template_A3 = paths[3];
                Settings.Default.drawings_path_for_template_A4 = paths[4];
            }
        }
    }
}
