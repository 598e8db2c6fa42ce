/*
 * Writes identifiers taken from the registry back into loaded model data and drawing rows. Both
 * public methods receive a map from file path to identifier. For models the key is the path built
 * by ComponentNumberCandidateBuilder.CombinePath, and for drawings it is the drawing path as
 * stored. Blank identifiers in the map count as absent, and each method returns how many items
 * received a value. A drawing row also updates its source model, and it borrows the model's
 * identifier when its own path has no entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Forms.Drawings;
using ralroto.Models;
using ralroto.Models.ComponentNumbers;

namespace ralroto.Services.ComponentNumbers
{
    /// <summary>
    /// Переносит сохранённые файловые идентификаторы в строки файлового состава.
    /// </summary>
    internal static class ComponentNumberRalrotoIdUpdater
    {
        /// <summary>
        /// Same property name as the one the candidate builder reads.
        /// </summary>
        private const string RalrotoIdPropertyName = "ralroto_id";

        /// <summary>
        /// Присваивает идентификаторы совпавшим записям списка моделей.
        /// </summary>
        public static int UpdateModels(IEnumerable<SWModelsData> models,
            IReadOnlyDictionary<string, string> ralrotoIdsByPath)
        {
            // Null inputs or an empty map return 0 without touching anything.
            if (models == null || ralrotoIdsByPath == null || ralrotoIdsByPath.Count == 0)
                return 0;

            int updated = 0;
            foreach (SWModelsData model in models)
            {
                if (model == null)
                    continue;

                // This path must be built the same way as the keys in ralrotoIdsByPath; the lookup is
                // exact and case-sensitive unless the dictionary has its own comparer.
                string filePath = ComponentNumberCandidateBuilder.CombinePath(model.path, model.file_name_first_load);
                string ralrotoId = FindRalrotoId(ralrotoIdsByPath, filePath);
                if (ralrotoId == null)
                    continue;

                SetModelRalrotoId(model, ralrotoId);
                // Counts every matched model, whether or not it already held the same value.
                updated++;
            }
            return updated;
        }

        /// <summary>
        /// The model must not be null, since its Parameters are read directly.
        /// </summary>
        internal static void SetModelRalrotoId(SWModelsData model, string ralrotoId)
        {
            string propertyName = RalrotoIdPropertyName;
            // Reuses the existing parameter's spelling, so a differently cased "RALROTO_ID" is
            // overwritten instead of a second parameter being added.
            SolidWorksFileParameter existing = model.Parameters.FirstOrDefault(item =>
                !item.IsDefault && ComponentNumberCandidateBuilder.IsSameName(item.Name, propertyName));
            model.SetParameterValue(existing == null ? propertyName : existing.Name, ralrotoId);
        }

        /// <summary>
        /// Присваивает идентификаторы строкам управляемого списка чертежей.
        /// </summary>
        public static int UpdateDrawingRows(IEnumerable<DrawingProcessingTableItem> rows,
            IReadOnlyDictionary<string, string> ralrotoIdsByPath)
        {
            if (rows == null || ralrotoIdsByPath == null || ralrotoIdsByPath.Count == 0)
                return 0;

            int updated = 0;
            // Null and repeated rows are skipped, and the filtered rows are copied to a list
            // before any row is updated.
            foreach (DrawingProcessingTableItem row in rows.Where(item => item != null && !item.IsRepeated).ToList())
            {
                if (UpdateDrawingRow(row, ralrotoIdsByPath))
                    updated++;
            }
            return updated;
        }

        /// <summary>
        /// Returns true when either the source model or the drawing received an identifier.
        /// </summary>
        private static bool UpdateDrawingRow(DrawingProcessingTableItem row,
            IReadOnlyDictionary<string, string> ralrotoIdsByPath)
        {
            bool updated = false;
            string modelRalrotoId = row.SourceModel == null ? null : FindRalrotoId(ralrotoIdsByPath,
                ComponentNumberCandidateBuilder.CombinePath(row.SourceModel.path, row.SourceModel.file_name_first_load));
            if (modelRalrotoId != null)
            {
                SetModelRalrotoId(row.SourceModel, modelRalrotoId);
                updated = true;
            }

            // The drawing's own entry wins; otherwise it takes the model's identifier. Example:
            // the map holds only "C:\P\a.sldprt" → X, so that model and its drawing
            // "C:\P\a.slddrw" both receive X.
            string ralrotoId = FindRalrotoId(ralrotoIdsByPath, row.DrawingPath) ?? modelRalrotoId;
            if (ralrotoId == null)
                return updated;

            row.SetDocumentProperty(RalrotoIdPropertyName, ralrotoId);
            return true;
        }

        /// <summary>
        /// A blank path, a missing key or a blank value gives null; found values are trimmed.
        /// </summary>
        private static string FindRalrotoId(IReadOnlyDictionary<string, string> ralrotoIdsByPath, string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !ralrotoIdsByPath.TryGetValue(filePath, out string ralrotoId))
                return null;

            return string.IsNullOrWhiteSpace(ralrotoId) ? null : ralrotoId.Trim();
        }
    }
}
