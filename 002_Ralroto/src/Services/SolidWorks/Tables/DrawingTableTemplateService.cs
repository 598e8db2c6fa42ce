/*
 * Finds the table template files for a table type and picks one of them as the default. It first
 * looks in the RALROTO resources folder and then in each folder listed in the SolidWorks File
 * Locations preference for that type, keeping files with the type's extension. The candidates are
 * merged without duplicates, ignoring case. The default is the only file in the resources folder,
 * or else the first file named after the SolidWorks default template, searched folder by folder in
 * that same order. When no default is found, the result carries a reason that lists the
 * candidates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.Tables
{
    /// <summary>
    /// Resolves the default editable template for a drawing table type.
    /// </summary>
    internal sealed class DrawingTableTemplateService
    {
        /// <summary>
        /// Keys are compared ordinally, so a table type must match exactly in case; a type that is
        /// not listed has no extension and no search. "general" and "title_block" share one
        /// extension, and so do both weld types.
        /// </summary>
        private static readonly Dictionary<string, string> TemplateExtensions = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "general", ".sldtbt" },
            { "title_block", ".sldtbt" },
            { "bill_of_materials", ".sldbomtbt" },
            { "hole_chart", ".sldholtbt" },
            { "revision_block", ".sldrevtbt" },
            { "weldment_cut_list", ".sldwldtbt" },
            { "weld_table", ".sldwldtbt" },
            { "bend_table", ".sldbndtbt" },
            { "punch_table", ".sldpuntbt" }
        };

        /// <summary>
        /// Maps each table type to the SolidWorks user preference that holds its template folders.
        /// </summary>
        private static readonly Dictionary<string, swUserPreferenceStringValue_e> LocationPreferences = new Dictionary<string, swUserPreferenceStringValue_e>(StringComparer.Ordinal)
        {
            { "general", swUserPreferenceStringValue_e.swFileLocationsGeneralTablesTemplate },
            { "title_block", swUserPreferenceStringValue_e.swFileLocationsTitleBlockTableTemplate },
            { "bill_of_materials", swUserPreferenceStringValue_e.swFileLocationsBOMTemplates },
            { "hole_chart", swUserPreferenceStringValue_e.swFileLocationsHoleTableTemplates },
            { "revision_block", swUserPreferenceStringValue_e.swFileLocationsRevisionTableTemplates },
            { "weldment_cut_list", swUserPreferenceStringValue_e.swFileLocationsWeldmentCutListTemplates },
            { "weld_table", swUserPreferenceStringValue_e.swFileLocationsWeldTableTemplate },
            { "bend_table", swUserPreferenceStringValue_e.swFileLocationsBendTableTemplate },
            { "punch_table", swUserPreferenceStringValue_e.swFileLocationsPunchTableTemplate }
        };

        /// <summary>
        /// Names of the SolidWorks default templates without '.template_type_extension', e.g. "title block" for the title block table.
        /// </summary>
        private static readonly Dictionary<string, string> DefaultTemplateNames = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "title_block", "title block" },
            { "bill_of_materials", "bom-standard" },
            { "hole_chart", "standard hole table--letters" },
            { "revision_block", "standard revision block" },
            { "weldment_cut_list", "cut list" },
            { "weld_table", "weldtable-standard" },
            { "bend_table", "bendtable-standard" },
            { "punch_table", "punchtable-standard" }
        };

        /// <summary>
        /// Returns the default editable template for a table type.
        /// </summary>
        public string GetTemplatePath(SldWorks application, string tableType)
        {
            // Returns an empty string when no default can be chosen.
            return this.GetTemplateInfo(application, tableType).DefaultTemplate;
        }

        /// <summary>
        /// Enumerates editable templates for a table type.
        /// </summary>
        public DrawingTableTemplateInfo GetTemplateInfo(SldWorks application, string tableType)
        {
            return GetTemplateInfo(DrawingCreationSettingsService.GetTemplatesFolder(), application, tableType);
        }

        /// <summary>
        /// Takes the resources folder as a parameter, so a caller can choose which folder is
        /// searched first.
        /// </summary>
        internal DrawingTableTemplateInfo GetTemplateInfo(string resourcesFolder, SldWorks application, string tableType)
        {
            var result = new DrawingTableTemplateInfo { TableType = tableType };
            var extension = GetTemplateExtension(tableType);
            // A null or unknown type stops here, and no folder is searched.
            if (extension.Length == 0)
            {
                result.DefaultTemplateReason = "SolidWorks has no template files for table type '" + tableType + "'; the table is created with the default SolidWorks layout.";
                return result;
            }

            var folders = GetTemplatesByFolder(resourcesFolder, application, tableType, extension);
            foreach (var files in folders)
            {
                AddTemplates(result, files);
            }

            result.DefaultTemplate = GetDefaultTemplate(folders, tableType);
            if (result.DefaultTemplate.Length == 0)
            {
                result.DefaultTemplateReason = GetMissingDefaultReason(tableType, extension, result.Templates);
            }

            return result;
        }

        /// <summary>
        /// folders[0] always exists and is the resources folder, because GetTemplatesByFolder adds
        /// it first. For example, a resources folder with exactly one .sldbomtbt file returns that
        /// file whatever its name; with two files, "bom-standard.sldbomtbt" is looked for in the
        /// resources folder first, then in the SolidWorks folders. "general" has no default name,
        /// so only the single-file rule applies to it.
        /// </summary>
        private static string GetDefaultTemplate(List<List<string>> folders, string tableType)
        {
            if (folders[0].Count == 1)
            {
                return folders[0][0];
            }

            string defaultName;
            if (!DefaultTemplateNames.TryGetValue(tableType, out defaultName))
            {
                return "";
            }

            foreach (var folder in folders)
            {
                // Files are sorted ignoring case, so when there are several matches the first in
                // that order is returned.
                var defaults = folder.FirstOrDefault(path => IsNamed(path, defaultName));
                if (defaults != null)
                {
                    return defaults;
                }
            }

            return "";
        }

        private static bool IsNamed(string path, string name)
        {
            // Compares names without the extension and ignoring case, so "BOM-Standard.sldbomtbt"
            // matches "bom-standard".
            return string.Equals(Path.GetFileNameWithoutExtension(path), name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Without candidates the reason says that nothing was found. Otherwise it explains both
        /// default rules and lists every candidate for template_path.
        /// </summary>
        private static string GetMissingDefaultReason(string tableType, string extension, List<string> candidates)
        {
            if (candidates.Count == 0)
            {
                return "No '" + extension + "' template files were found in the RALROTO resources folder or in the SolidWorks File Locations; the table is created with the default SolidWorks layout.";
            }

            string defaultName;
            var namedDefault = DefaultTemplateNames.TryGetValue(tableType, out defaultName)
                ? " or the SolidWorks default template '" + defaultName + extension + "'"
                : "; table type '" + tableType + "' has no SolidWorks default template name";
            return "No default template: none of the " + candidates.Count + " candidates is the only file in the RALROTO resources folder" + namedDefault + ". Pass 'template_path' with one of: " + string.Join("; ", candidates.ToArray()) + ".";
        }

        /// <summary>
        /// Each folder's files stay in a separate list so the default search can keep the folder
        /// order.
        /// </summary>
        private static List<List<string>> GetTemplatesByFolder(string resourcesFolder, SldWorks application, string tableType, string extension)
        {
            var folders = new List<List<string>> { GetTemplateFiles(resourcesFolder, extension) };
            foreach (var folder in GetSolidWorksFolders(application, tableType))
            {
                folders.Add(GetTemplateFiles(folder, extension));
            }

            return folders;
        }

        /// <summary>
        /// A file reached through two folders, for example when the resources folder is also listed
        /// in File Locations, is added once.
        /// </summary>
        private static void AddTemplates(DrawingTableTemplateInfo info, List<string> files)
        {
            foreach (var path in files)
            {
                if (!info.Templates.Contains(path, StringComparer.OrdinalIgnoreCase))
                {
                    info.Templates.Add(path);
                }
            }
        }

        /// <summary>
        /// A missing folder, an IOException or an access error gives an empty list. The Where keeps
        /// only files whose extension matches exactly, ignoring case, and the result is sorted
        /// ignoring case.
        /// </summary>
        private static List<string> GetTemplateFiles(string folder, string extension)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return new List<string>();
            }

            try
            {
                return Directory.GetFiles(folder, "*" + extension, SearchOption.TopDirectoryOnly)
                    .Where(path => string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (IOException)
            {
                return new List<string>();
            }
            catch (UnauthorizedAccessException)
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Without a running application or a known preference only the resources folder is
        /// searched.
        /// </summary>
        private static IEnumerable<string> GetSolidWorksFolders(SldWorks application, string tableType)
        {
            swUserPreferenceStringValue_e preference;
            if (application == null || !LocationPreferences.TryGetValue(tableType, out preference))
            {
                return new List<string>();
            }

            var locations = DrawingTableComAccess.ReadText(() => application.GetUserPreferenceStringValue((int)preference));
            return GetFolders(locations);
        }

        /// <summary>
        /// The preference may list several folders separated by ';' or line breaks. For example,
        /// "A; B\r\n" becomes "A" and "B", and each is kept only if the directory exists.
        /// </summary>
        private static IEnumerable<string> GetFolders(string locations)
        {
            return (locations ?? "")
                .Split(new[] { ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(value => value.Trim())
                .Where(Directory.Exists);
        }

        /// <summary>
        /// Maps null to "" so the dictionary lookup never gets a null key.
        /// </summary>
        private static string GetTemplateExtension(string tableType)
        {
            string extension;
            return TemplateExtensions.TryGetValue(tableType ?? "", out extension)
                ? extension
                : "";
        }
    }
}
