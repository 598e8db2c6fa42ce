/*
 * Reads and writes the drawing resource settings: the default drafting standard, a resource
 * folder, and a default template for each sheet format from A0 to A4. GetSettings builds a new
 * DrawingResourceSettings from a freshly loaded template catalog on every call. SetSettings
 * validates the input first, then changes a loaded catalog, saves it, and calls GetSettings again,
 * so the caller gets back what the catalog now holds rather than its own input. The templates
 * folder in the user settings is handled separately by two static accessors. The remaining static
 * helpers classify and derive file paths by text alone and turn malformed paths into empty or
 * false results.
 */
namespace ralroto.Services.SolidWorks
{
    using System;
    using System.IO;
    using System.Linq;
    using ralroto.Models.Drawings;
    using ralroto.Properties;

    internal sealed class DrawingCreationSettingsService
    {
        /// <summary>
        /// Returns the default drafting standard, the default template for each sheet
        /// format, and the resource folder of the template catalog.
        /// </summary>
        public DrawingResourceSettings GetSettings()
        {
            // A new catalog service and catalog are loaded on each call, so nothing is cached
            // between calls.
            var catalog = new DrawingTemplateCatalogService().Load(false);
            var draftingStandard = catalog.GetDefaultDraftingStandard();
            // A catalog without a default drafting standard yields an empty path instead of null.
            return new DrawingResourceSettings(
                draftingStandard == null ? "" : draftingStandard.FilePath,
                DrawingTemplateCatalogService.GetDefaultTemplatePath(catalog, DrawingSheetFormat.A0),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(catalog, DrawingSheetFormat.A1),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(catalog, DrawingSheetFormat.A2),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(catalog, DrawingSheetFormat.A3),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(catalog, DrawingSheetFormat.A4),
                catalog.ResourceFolder);
        }

        /// <summary>
        /// Gets the stored templates folder.
        /// </summary>
        public static string GetTemplatesFolder()
        {
            // A null setting comes back as an empty string, so callers do not receive null from
            // this method.
            return Settings.Default.drawings_path_for_templates_folder ?? "";
        }

        /// <summary>
        /// Stores the templates folder in the user settings.
        /// </summary>
        public static void SetTemplatesFolder(string folderPath)
        {
            // Null is stored as an empty string, and Save persists the change at once, so every
            // call writes the user settings.
            Settings.Default.drawings_path_for_templates_folder = folderPath ?? "";
            Settings.Default.Save();
        }

        /// <summary>
        /// Saves the default drafting standard, the resource folder and the default
        /// template for each sheet format into the template catalog.
        /// The existing catalog remains unchanged when validation fails.
        /// </summary>
        public DrawingResourceSettings SetSettings(DrawingResourceSettings settings, out string error)
        {
            // Validate signals success with an empty string. A non-empty message stops the method
            // before any catalog is loaded for writing, and the result then reflects the stored
            // settings.
            error = Validate(settings);
            if (error.Length > 0)
            {
                return GetSettings();
            }
            var service = new DrawingTemplateCatalogService();
            var catalog = service.Load(false);
            SetDefaultDraftingStandard(catalog, settings.DraftingStandard);
            // The TemplatesFolder of the settings is written to ResourceFolder, the same catalog
            // value that GetSettings passes as its last constructor argument.
            catalog.ResourceFolder = settings.TemplatesFolder;
            // Each format from GetFormats is applied in turn. A format whose selected path is
            // blank disables its templates instead of getting a default.
            foreach (var format in DrawingResourceSettings.GetFormats())
            {
                SetDefaultSheetTemplate(catalog, format, settings.GetSheetFormat(format));
            }
            // The caller learns the outcome only through error, which TrySave overwrites.
            // Reloading through GetSettings then shows what the catalog holds after the save
            // attempt.
            service.TrySave(catalog, out error);
            return GetSettings();
        }

        /// <summary>
        /// Finds the drafting standard whose FilePath equals path, ignoring case, and adds a new
        /// definition when none matches; either one is then passed to catalog.SetDefault. For
        /// example, C:\Standards\Metric.sldstd with no match adds an entry named Metric, and
        /// C:\STANDARDS\METRIC.SLDSTD would later reuse that entry.
        /// </summary>
        private static void SetDefaultDraftingStandard(DrawingTemplateCatalog catalog, string path)
        {
            var value = catalog.DraftingStandards.FirstOrDefault(item =>
                string.Equals(item.FilePath, path, StringComparison.OrdinalIgnoreCase));
            if (value == null)
            {
                value = new DrawingDraftingStandardDefinition
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    FilePath = path
                };
                catalog.DraftingStandards.Add(value);
            }
            catalog.SetDefault(value);
        }

        /// <summary>
        /// Makes the selected path the default template for one sheet format.
        /// An empty selection disables every template of that format.
        /// </summary>
        private static void SetDefaultSheetTemplate(DrawingTemplateCatalog catalog, DrawingSheetFormat format, string path)
        {
            // The enum name, such as A3, is the format key that HasFormat compares against and
            // that a new template stores in FormatName.
            var name = format.ToString();
            // Returning early skips SetDefault, so this call marks no template of this format as
            // the default.
            if (string.IsNullOrWhiteSpace(path))
            {
                foreach (var item in catalog.SheetTemplates.Where(item => item.HasFormat(name)))
                {
                    item.IsEnabled = false;
                }
                return;
            }
            // A match needs both the format and the path, so a file already listed under A2 gets a
            // second entry when it is chosen for A3.
            var value = catalog.SheetTemplates.FirstOrDefault(item =>
                item.HasFormat(name) && string.Equals(item.FilePath, path, StringComparison.OrdinalIgnoreCase));
            if (value == null)
            {
                value = new DrawingSheetTemplateDefinition
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    FilePath = path,
                    FormatName = name
                };
                catalog.SheetTemplates.Add(value);
            }
            catalog.SetDefault(value);
        }

        /// <summary>
        /// Returns an empty string when the settings are valid and a coded message otherwise. For
        /// example, configuration errors X and Y give "[DRAWSET-002] Invalid drawing resources: X,
        /// Y."
        /// </summary>
        private static string Validate(DrawingResourceSettings settings)
        {
            if (settings == null)
            {
                return "[DRAWSET-001] Drawing resources were not provided.";
            }
            var errors = settings.GetConfigurationErrors();
            return errors.Count == 0
                ? ""
                : "[DRAWSET-002] Invalid drawing resources: " + string.Join(", ", errors.ToArray()) + ".";
        }

        /// <summary>
        /// Converts a model path into the drawing path beside it.
        /// This text operation does not load or create a drawing.
        /// </summary>
        public static string GetSiblingDrawingPath(string modelPath)
        {
            // Null, empty and whitespace-only input all give an empty result.
            if (string.IsNullOrWhiteSpace(modelPath))
            {
                return "";
            }
            try
            {
                var folder = Path.GetDirectoryName(modelPath);
                var name = Path.GetFileNameWithoutExtension(modelPath);
                // For C:\Parts\Bracket.SLDPRT this yields C:\Parts\Bracket.SLDDRW. A root such as
                // C:\ has no directory name, and a bare file name has an empty folder, so both
                // give an empty result.
                return string.IsNullOrWhiteSpace(folder) || string.IsNullOrWhiteSpace(name)
                    ? ""
                    : Path.Combine(folder, name + ".SLDDRW");
            }
            catch (Exception exception) when (IsPathException(exception))
            {
                return "";
            }
        }

        /// <summary>
        /// Returns true only for the .sldprt and .sldasm extensions, compared ignoring case. Null
        /// is treated as an empty path and gives false.
        /// </summary>
        public static bool IsSupportedModelPath(string modelPath)
        {
            try
            {
                var extension = Path.GetExtension(modelPath ?? "");
                return string.Equals(extension, ".sldprt", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(extension, ".sldasm", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception) when (IsPathException(exception))
            {
                return false;
            }
        }

        /// <summary>
        /// The comparison ignores case, so the upper-case .SLDDRW paths built by
        /// GetSiblingDrawingPath are accepted.
        /// </summary>
        public static bool IsDrawingPath(string path)
        {
            try
            {
                return string.Equals(Path.GetExtension(path ?? ""), ".slddrw", StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception) when (IsPathException(exception))
            {
                return false;
            }
        }

        /// <summary>
        /// Path.IsPathRooted also accepts forms such as C:folder and \folder, so true means rooted,
        /// not necessarily fully qualified. Blank input returns false without that call.
        /// </summary>
        public static bool IsAbsolutePath(string path)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(path) && Path.IsPathRooted(path);
            }
            catch (Exception exception) when (IsPathException(exception))
            {
                return false;
            }
        }

        /// <summary>
        /// The exception filters in the path helpers use this list. Only these argument and path
        /// errors become empty or false results, and every other exception still propagates to the
        /// caller.
        /// </summary>
        private static bool IsPathException(Exception exception)
        {
            return exception is ArgumentException
                || exception is NotSupportedException
                || exception is PathTooLongException;
        }
    }
}
