/*
 * Maps sheet size codes and sheet dimensions to the A0 to A4 sheet-format template paths, and
 * holds the four legacy table template paths. DrawingSheetFormatResources is built from five paths
 * or from the template catalog. Get resolves a sheet to a resource, GetSelected swaps in a chosen
 * template while keeping the sheet's size, and GetTemplateState compares a sheet's current
 * template with the catalog and the defaults. DrawingTableTemplateResources reads its paths from
 * application settings and finds templates by feature name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Drawings;
using ralroto.Properties;

namespace ralroto.Services.SolidWorks
{
    internal sealed class DrawingSheetFormatResources
    {
        /// <summary>
        /// The table sizes are the ISO A-series sizes in metres, so this allows a difference of a
        /// hundredth of a millimetre per side.
        /// </summary>
        private const double SizeTolerance = 0.00001;
        /// <summary>
        /// Keyed by size codes 6 to 11. Codes 6 and 7 are A4 in landscape and portrait and share
        /// one path.
        /// </summary>
        private readonly Dictionary<int, DrawingSheetFormatResource> _resources;
        /// <summary>
        /// Set only by FromSettings. When it is null, GetTemplateState skips the catalog check.
        /// </summary>
        private List<DrawingSheetTemplateDefinition> _catalogTemplates;

        public DrawingSheetFormatResources(
            string a0Path,
            string a1Path,
            string a2Path,
            string a3Path,
            string a4Path)
        {
            _resources = CreateResources(a0Path, a1Path, a2Path, a3Path, a4Path);
        }

        public static DrawingSheetFormatResources FromSettings()
        {
            // Each format's default path comes from the loaded catalog; a null default becomes an
            // empty path in the resource.
            var catalog = new DrawingTemplateCatalogService().Load(false);
            return new DrawingSheetFormatResources(
                DrawingTemplateCatalogService.GetDefaultTemplatePath(
                    catalog, DrawingSheetFormat.A0),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(
                    catalog, DrawingSheetFormat.A1),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(
                    catalog, DrawingSheetFormat.A2),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(
                    catalog, DrawingSheetFormat.A3),
                DrawingTemplateCatalogService.GetDefaultTemplatePath(
                    catalog, DrawingSheetFormat.A4))
            {
                _catalogTemplates = catalog.SheetTemplates
            };
        }

        /// <summary>
        /// A known code returns its entry, resized to the given dimensions when both are positive.
        /// For code 12 the dimensions are matched against every entry in either orientation, and
        /// any other code gives null. Example: Get(12, 0.297, 0.420) matches A3 (0.420 by 0.297)
        /// turned, giving A3 sized 0.297 by 0.420.
        /// </summary>
        public DrawingSheetFormatResource Get(int sheetSize, double width = 0.0, double height = 0.0)
        {
            DrawingSheetFormatResource resource;
            if (_resources.TryGetValue(sheetSize, out resource))
            {
                // The negated comparisons also treat NaN as absent.
                if (!(width > 0.0) || !(height > 0.0))
                {
                    return resource;
                }
                return new DrawingSheetFormatResource(
                    resource.FormatName, resource.TemplatePath, width, height);
            }
            if (sheetSize != 12)
            {
                return null;
            }
            // Both A4 entries carry the same name and path, so whichever matches first gives the
            // same result.
            foreach (DrawingSheetFormatResource candidate in _resources.Values)
            {
                if (IsSameSize(width, height, candidate.Width, candidate.Height) ||
                    IsSameSize(width, height, candidate.Height, candidate.Width))
                {
                    return new DrawingSheetFormatResource(candidate.FormatName,
                        candidate.TemplatePath, width, height);
                }
            }
            return null;
        }

        /// <summary>
        /// A matching enabled catalog template with the sheet's current path decides alone: Current
        /// if its file is available, else Unknown. Otherwise the default path is compared. The
        /// result is Unknown when no resource exists or either path is blank, Different when the
        /// paths differ ignoring case, and Current when they are equal.
        /// </summary>
        public DrawingSheetTemplateState GetTemplateState(
            int sheetSize,
            string currentTemplatePath,
            double width = 0.0,
            double height = 0.0)
        {
            DrawingSheetFormatResource resource = Get(sheetSize, width, height);
            if (resource != null && _catalogTemplates != null)
            {
                DrawingSheetTemplateDefinition definition = _catalogTemplates.FirstOrDefault(
                    template => template.IsEnabled &&
                        string.Equals(template.FormatName, resource.FormatName,
                            StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(template.FilePath, currentTemplatePath,
                            StringComparison.OrdinalIgnoreCase));
                if (definition != null)
                {
                    return DrawingResourceFileService.IsAvailable(definition.FilePath, ".slddrt")
                        ? DrawingSheetTemplateState.Current
                        : DrawingSheetTemplateState.Unknown;
                }
            }
            if (resource == null || string.IsNullOrWhiteSpace(resource.TemplatePath) ||
                string.IsNullOrWhiteSpace(currentTemplatePath))
            {
                return DrawingSheetTemplateState.Unknown;
            }
            if (!string.Equals(resource.TemplatePath, currentTemplatePath,
                StringComparison.OrdinalIgnoreCase))
            {
                return DrawingSheetTemplateState.Different;
            }
            return DrawingSheetTemplateState.Current;
        }

        /// <summary>
        /// Takes the first entry with the selected template's format name and uses the selected
        /// file path. The size comes from current when its format name matches exactly
        /// (case-sensitive), and from the table otherwise. A disabled template or an unknown format
        /// gives null.
        /// </summary>
        public DrawingSheetFormatResource GetSelected(
            DrawingSheetTemplateDefinition selected,
            DrawingSheetFormatResource current)
        {
            if (selected == null || !selected.IsEnabled)
            {
                return null;
            }
            foreach (DrawingSheetFormatResource resource in _resources.Values)
            {
                if (!string.Equals(resource.FormatName, selected.FormatName,
                    StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                bool hasCurrentSize = current != null && current.FormatName == resource.FormatName;
                return new DrawingSheetFormatResource(resource.FormatName, selected.FilePath,
                    hasCurrentSize ? current.Width : resource.Width,
                    hasCurrentSize ? current.Height : resource.Height);
            }
            return null;
        }

        private static bool IsSameSize(double width, double height, double expectedWidth, double expectedHeight)
        {
            // Both sides must be within SizeTolerance; callers try both orientations.
            return Math.Abs(width - expectedWidth) <= SizeTolerance &&
                Math.Abs(height - expectedHeight) <= SizeTolerance;
        }

        private static Dictionary<int, DrawingSheetFormatResource> CreateResources(
            string a0Path,
            string a1Path,
            string a2Path,
            string a3Path,
            string a4Path)
        {
            return new Dictionary<int, DrawingSheetFormatResource>
            {
                { 11, new DrawingSheetFormatResource("A0", a0Path, 1.189, 0.841) },
                { 10, new DrawingSheetFormatResource("A1", a1Path, 0.841, 0.594) },
                { 9, new DrawingSheetFormatResource("A2", a2Path, 0.594, 0.420) },
                { 8, new DrawingSheetFormatResource("A3", a3Path, 0.420, 0.297) },
                { 7, new DrawingSheetFormatResource("A4", a4Path, 0.210, 0.297) },
                { 6, new DrawingSheetFormatResource("A4", a4Path, 0.297, 0.210) }
            };
        }
    }

    internal sealed class DrawingSheetFormatResource
    {
        public DrawingSheetFormatResource(
            string formatName,
            string templatePath,
            double width,
            double height)
        {
            // Null names and paths become empty strings, so callers can test Length and compare
            // without null checks.
            FormatName = formatName ?? "";
            TemplatePath = templatePath ?? "";
            Width = width;
            Height = height;
        }

        public string FormatName { get; private set; }
        public string TemplatePath { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
    }

    internal sealed class DrawingTableTemplateResources
    {
        public DrawingTableTemplateResources(
            string stampPath,
            string tolerancePath,
            string weldPath,
            string revisionPath)
        {
            // Each template gets its kind, a name, its path and an array of names.
            // FindByFeatureName depends on this list order.
            Templates = new List<DrawingLegacyTableTemplate>
            {
                new DrawingLegacyTableTemplate(
                    DrawingLegacyTableKind.Stamp, "Shtamp", stampPath, new[] { "Shtamp", "Stamp" }),
                new DrawingLegacyTableTemplate(
                    DrawingLegacyTableKind.Tolerance, "Dopuska", tolerancePath, new[] { "Dopuska" }),
                new DrawingLegacyTableTemplate(
                    DrawingLegacyTableKind.Weld, "Svarka", weldPath, new[] { "Svarka" }),
                new DrawingLegacyTableTemplate(
                    DrawingLegacyTableKind.Revision, "Izmeneniya", revisionPath, new[] { "Izmeneniya" })
            };
        }

        public IReadOnlyList<DrawingLegacyTableTemplate> Templates { get; private set; }

        public static DrawingTableTemplateResources FromSettings()
        {
            return new DrawingTableTemplateResources(
                Settings.Default.drawings_path_for_table_shtamp,
                Settings.Default.drawings_path_for_table_dopuska,
                Settings.Default.drawings_path_for_table_svarka,
                Settings.Default.drawings_path_for_table_izmeneniya);
        }

        public string GetFirstMissingPath()
        {
            foreach (DrawingLegacyTableTemplate template in Templates)
            {
                // Checks in list order and returns the first path with no file, including a null
                // or empty path, for which File.Exists is false. An empty string means all four
                // files exist.
                if (!System.IO.File.Exists(template.TemplatePath))
                {
                    return template.TemplatePath;
                }
            }
            return "";
        }

        public DrawingLegacyTableTemplate FindByFeatureName(string featureName)
        {
            // Returns the first template whose IsMatch accepts the name, in Stamp, Tolerance,
            // Weld, Revision order, or null when none does.
            foreach (DrawingLegacyTableTemplate template in Templates)
            {
                if (template.IsMatch(featureName))
                {
                    return template;
                }
            }
            return null;
        }
    }
}
