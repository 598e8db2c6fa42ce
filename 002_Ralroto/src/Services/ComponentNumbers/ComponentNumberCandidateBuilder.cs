/*
 * Turns rows of the main model table and the drawing list into ComponentNumberCandidate records
 * for the number registry. For the main table, CreateFromMainTable reads the property link, skips
 * repeated rows and resolves each row to a model. CreateFromModels then drops later candidates
 * whose combined file path matches an earlier one, ignoring case. For drawings,
 * CreateFromDrawingTable keeps rows that are not repeated, whose drawing exists and whose path is
 * not blank, and removes duplicate drawing paths. Each drawing candidate takes its values from the
 * row's property cells, its document properties and its source model. SelectValue, CombinePath and
 * IsSameName set the trimming, empty-fallback and case-insensitive name rules, and
 * ComponentNumberRalrotoIdUpdater calls CombinePath and IsSameName as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Forms.Drawings;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.ComponentNumbers;
using ralroto.Models.Tables;
using ralroto.Services.Windows;

namespace ralroto.Services.ComponentNumbers
{
    /// <summary>
    /// Строит записи для реестра номеров на основе уже отображённых главной таблицы и списка чертежей.
    /// </summary>
    internal static class ComponentNumberCandidateBuilder
    {
        /// <summary>
        /// Name of the identifier property, read from model parameters and from drawing document
        /// properties.
        /// </summary>
        private const string RalrotoIdPropertyName = "ralroto_id";

        /// <summary>
        /// Field keys whose property names come from AdditionalPropertySettingsService;
        /// FindStandardFieldKey maps a configured name back to one of them so that its legacy name
        /// can be tried.
        /// </summary>
        private static readonly string[] StandardFieldKeys = { "description", "name", "position", "project" };

        /// <summary>
        /// Создаёт записи моделей из обновлённого состояния главной таблицы.
        /// </summary>
        public static IReadOnlyList<ComponentNumberCandidate> CreateFromMainTable(TableState grid,
            ModelsStore store)
        {
            // The link is read before the null checks; when model numbers are not linked to a
            // property, the result is an empty list rather than candidates with blank numbers.
            ComponentNumberPropertyLink link = ComponentNumberSettingsService.GetPropertyLink();
            if (grid == null || store == null || !link.IsModelLinked)
                return new List<ComponentNumberCandidate>();

            List<SWModelsData> models = new List<SWModelsData>();
            foreach (TableRow row in grid.Rows)
            {
                // Repeated rows are skipped here; identical paths that still get through are
                // removed in CreateFromModels.
                if (store.IsRepeatedRow(row.Index))
                    continue;

                // GetModel may return null, and such rows add no candidate.
                SWModelsData model = GridRenderer.GetModel(store, row);
                if (model != null)
                    models.Add(model);
            }
            return CreateFromModels(models, link.ModelPropertyName);
        }

        internal static IReadOnlyList<ComponentNumberCandidate> CreateFromModels(
            IEnumerable<SWModelsData> models,
            string numberPropertyName)
        {
            List<ComponentNumberCandidate> candidates = new List<ComponentNumberCandidate>();
            // The first candidate for a path wins. "C:\A\x.sldprt" and "c:\a\X.SLDPRT" count as
            // one, and two configurations of one file also share a path, so only the first
            // configuration seen is kept.
            HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (SWModelsData model in models ?? Enumerable.Empty<SWModelsData>())
            {
                if (model == null)
                    continue;

                ComponentNumberCandidate candidate = CreateModelCandidate(model, numberPropertyName);
                if (paths.Add(candidate.FilePath))
                    candidates.Add(candidate);
            }
            return candidates;
        }

        internal static ComponentNumberCandidate CreateModelCandidate(SWModelsData model,
            string numberPropertyName)
        {
            // Model candidates have IsDrawing false and an empty ModelPath, and only their
            // DisplayName carries the configuration.
            return new ComponentNumberCandidate
            {
                FilePath = CombinePath(model.path, model.file_name_first_load),
                IsDrawing = false,
                ModelPath = "",
                Number = GetModelPropertyValue(model, numberPropertyName),
                Name = SelectValue(model.nomination, ""),
                RalrotoId = GetParameterValue(model, RalrotoIdPropertyName),
                DisplayName = GetModelDisplayName(model.file_name_first_load, model.name_config)
            };
        }

        /// <summary>
        /// The configured name is tried first. If its value is blank and the name matches a
        /// standard field's original name, the field's legacy name is tried. Example: the name
        /// equals GetOriginalPropertyName("position") and that parameter is blank, so the value
        /// under GetLegacyPropertyName("position") is returned.
        /// </summary>
        internal static string GetModelPropertyValue(SWModelsData model, string propertyName)
        {
            if (model == null)
                return "";

            string value = GetParameterValue(model, propertyName);
            if (value.Length > 0)
                return value;

            string fieldKey = FindStandardFieldKey(propertyName);
            return fieldKey == null
                ? ""
                : GetParameterValue(model, AdditionalPropertySettingsService
                    .GetLegacyPropertyName(fieldKey));
        }

        /// <summary>
        /// Returns null for a blank name or when no key matches; otherwise the first matching key
        /// in StandardFieldKeys order.
        /// </summary>
        internal static string FindStandardFieldKey(string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                return null;

            return StandardFieldKeys.FirstOrDefault(key => IsSameName(
                AdditionalPropertySettingsService.GetOriginalPropertyName(key), propertyName));
        }

        /// <summary>
        /// Parameters flagged IsDefault are ignored. The first other parameter whose name matches,
        /// ignoring case and outer spaces, supplies the trimmed value, and no match gives "".
        /// </summary>
        private static string GetParameterValue(SWModelsData model, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
                return "";

            SolidWorksFileParameter parameter = model.Parameters.FirstOrDefault(item =>
                !item.IsDefault && IsSameName(item.Name, propertyName));
            return SelectValue(parameter == null ? "" : parameter.Value, "");
        }

        /// <summary>
        /// Example: ("Bracket.sldprt", " Var1 ") gives "Bracket.sldprt (Var1)". A blank
        /// configuration, or one equal to the localized OutsideConfiguration text, gives the file
        /// name alone.
        /// </summary>
        internal static string GetModelDisplayName(string fileName, string configurationName)
        {
            string configuration = (configurationName ?? "").Trim();
            return configuration.Length == 0 || configuration == ralroto.Resources.Globalization.OutsideConfiguration
                ? fileName ?? ""
                : fileName + " (" + configuration + ")";
        }

        /// <summary>
        /// Создаёт записи чертежей, не считая отсутствующие и повторные строки.
        /// </summary>
        public static IReadOnlyList<ComponentNumberCandidate> CreateFromDrawingTable(
            IEnumerable<DrawingProcessingTableItem> rows)
        {
            // Reads the current link from settings; the overload below takes the link explicitly.
            return CreateFromDrawingTable(rows, ComponentNumberSettingsService.GetPropertyLink());
        }

        internal static IReadOnlyList<ComponentNumberCandidate> CreateFromDrawingTable(
            IEnumerable<DrawingProcessingTableItem> rows,
            ComponentNumberPropertyLink link)
        {
            List<ComponentNumberCandidate> candidates = new List<ComponentNumberCandidate>();
            // When the drawing number is not linked to a property, the result is an empty list.
            if (rows == null || link == null || !link.IsDrawingLinked)
                return candidates;

            HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DrawingProcessingTableItem row in rows)
            {
                // Because of short-circuiting, only rows that pass IsDrawingRow reach paths.Add,
                // so a skipped repeated row does not claim its path ahead of a valid one.
                if (!IsDrawingRow(row) || !paths.Add(row.DrawingPath))
                    continue;

                candidates.Add(CreateDrawingCandidate(row, link.DrawingPropertyName));
            }
            return candidates;
        }

        private static bool IsDrawingRow(DrawingProcessingTableItem row)
        {
            return row != null && !row.IsRepeated && row.DrawingExists && !string.IsNullOrWhiteSpace(row.DrawingPath);
        }

        internal static ComponentNumberCandidate CreateDrawingCandidate(DrawingProcessingTableItem row,
            string numberPropertyName)
        {
            // Document properties are fetched once and serve as the fallback for both Name and
            // RalrotoId.
            IDictionary<string, string> properties = row.GetDocumentProperties();
            SWModelsData model = row.SourceModel;
            string identifierName = RalrotoIdPropertyName;
            // The model's nomination and its ralroto_id parameter take precedence. The drawing's
            // own "name" property and its ralroto_id property are used only when the model value
            // is blank or the row has no source model.
            return new ComponentNumberCandidate
            {
                FilePath = row.DrawingPath,
                IsDrawing = true,
                ModelPath = row.ModelPath ?? "",
                Number = GetDrawingPropertyValue(row, numberPropertyName),
                Name = SelectValue(model?.nomination, GetValue(properties, GetStandardPropertyName("name"))),
                RalrotoId = SelectValue(model == null ? "" : GetParameterValue(model, identifierName),
                    GetValue(properties, identifierName)),
                DisplayName = GetFileName(row.DrawingPath)
            };
        }

        /// <summary>
        /// A property cell with a matching name, ignoring case, wins even when its value is blank;
        /// only when no cell matches are the document properties searched, by that dictionary's own
        /// key comparison.
        /// </summary>
        internal static string GetDrawingPropertyValue(DrawingProcessingTableItem row, string propertyName)
        {
            if (row == null || string.IsNullOrWhiteSpace(propertyName))
                return "";

            DrawingPropertyCell cell = row.GetPropertyCells()
                .FirstOrDefault(item => IsSameName(item.Name, propertyName));
            if (cell != null)
                return SelectValue(cell.Value, "");

            return GetValue(row.GetDocumentProperties(), propertyName);
        }

        /// <summary>
        /// The legacy name is used when it is non-empty; otherwise the original name is used.
        /// </summary>
        internal static string GetStandardPropertyName(string fieldKey)
        {
            string legacyName = AdditionalPropertySettingsService.GetLegacyPropertyName(fieldKey);
            return legacyName.Length > 0
                ? legacyName
                : AdditionalPropertySettingsService.GetOriginalPropertyName(fieldKey);
        }

        /// <summary>
        /// A null dictionary or name gives ""; a found value is trimmed.
        /// </summary>
        private static string GetValue(IDictionary<string, string> properties, string name)
        {
            return properties != null && name != null && properties.TryGetValue(name, out string value)
                ? SelectValue(value, "")
                : "";
        }

        /// <summary>
        /// If Path.GetFileName rejects the path with ArgumentException, the whole path is displayed
        /// instead.
        /// </summary>
        private static string GetFileName(string path)
        {
            try
            {
                return Path.GetFileName(path ?? "") ?? "";
            }
            catch (ArgumentException)
            {
                return path ?? "";
            }
        }

        /// <summary>
        /// Example: ("  ", " B ") gives "B", and (null, null) gives "".
        /// </summary>
        internal static string SelectValue(string primary, string fallback)
        {
            string result = (primary ?? "").Trim();
            return result.Length > 0 ? result : (fallback ?? "").Trim();
        }

        /// <summary>
        /// Example: ("C:\Parts\", "a.sldprt") gives "C:\Parts\a.sldprt". Trailing slashes of either
        /// kind are trimmed, a backslash is always used to join, and an empty folder returns the
        /// file name alone.
        /// </summary>
        internal static string CombinePath(string folder, string fileName)
        {
            string normalizedFolder = (folder ?? "").TrimEnd('\\', '/');
            string normalizedFileName = fileName ?? "";
            return normalizedFolder.Length == 0
                ? normalizedFileName
                : normalizedFolder + "\\" + normalizedFileName;
        }

        /// <summary>
        /// Null counts as empty, and " Name" equals "name".
        /// </summary>
        internal static bool IsSameName(string first, string second)
        {
            return string.Equals((first ?? "").Trim(), (second ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
