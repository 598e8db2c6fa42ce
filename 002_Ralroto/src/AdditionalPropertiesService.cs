/*
 * Keeps the additional property columns of a table in step with the saved property definitions,
 * and moves their values between SolidWorks custom properties, model data and table rows.
 * SynchronizeColumns cleans the saved definitions, drops columns that no longer match one, then
 * creates or updates a column for each remaining definition and applies the saved layout order.
 * For the main grid it then remaps column indices held in history entries and in model cell marks.
 * LoadModelValues and RefreshMissingModelValues read values only for property names the model data
 * does not yet hold. SaveRowValues writes row cells back only for definitions marked
 * IsWrittenToSolidWorks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Resources;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Services.Tables;
using ralroto.Services.Windows;

namespace ralroto
{
    /// <summary>
    /// Synchronizes dynamic SolidWorks columns and stores their component values.
    /// </summary>
    static class AdditionalPropertiesService
    {
        /// <summary>
        /// Every generated column name starts with this prefix, and it is the only test used to
        /// tell additional property columns from other columns.
        /// </summary>
        private const string ColumnNamePrefix = "additional_property_";

        /// <summary>
        /// A null grid does nothing. The steps run in a fixed order: columns are removed and
        /// created first, then ordered, and only after that are old indices remapped and headers
        /// refreshed.
        /// </summary>
        internal static void SynchronizeColumns(TableState grid)
        {
            if (grid == null)
            {
                return;
            }

            // Definitions are read once here and reused for removal, creation and ordering, so all
            // three steps see the same cleaned list.
            List<AdditionalPropertyDefinition> definitions = GetValidDefinitions();
            // This snapshot of old index to name must be taken before any column is removed or
            // added, because UpdateColumnReferences uses it to translate old indices into new
            // ones.
            Dictionary<int, string> originalColumns = grid.Columns
                .Cast<TableColumn>()
                .ToDictionary(column => column.Index, column => column.Name);

            RemoveUnusedColumns(grid, definitions);
            foreach (AdditionalPropertyDefinition definition in definitions)
            {
                TableColumn column = GetOrCreateColumn(grid, definition);
                UpdateColumnDefinition(column, definition);
                column.HeaderText = definition.Name;
                column.Visible = definition.IsVisible;
            }

            SetColumnsDisplayOrder(grid, definitions);
            MainTableEvaluatedColumnsService.SynchronizeColumns(grid);
            UpdateColumnReferences(grid, originalColumns);
            if (grid == AppServices.my_dataGridView_main) AppServices.columns.SetPropertyColumns();
            MainTableHeaderService.UpdateHeaders(grid);
        }

        /// <summary>
        /// Only the main grid is handled. Each old index whose column name still exists maps to
        /// that column's new index. For example, if the column at index 12 is now at index 10, then
        /// 12 maps to 10. Old indices whose column was removed are left out of the map.
        /// </summary>
        private static void UpdateColumnReferences(
            TableState grid,
            Dictionary<int, string> originalColumns)
        {
            if (grid != AppServices.my_dataGridView_main)
            {
                return;
            }

            Dictionary<int, int> columnMap = originalColumns
                .Where(pair => grid.Columns.Contains(pair.Value))
                .ToDictionary(pair => pair.Key, pair => grid.Columns[pair.Value].Index);
            // A null history list gives a count of 0, so the loop does not run.
            ArrayList historyEntries = AppServices.history.text_thread;
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // visited yet.
            for (int index = (historyEntries != null ? historyEntries.Count : 0) - 1;
                index >= 0;
                index--)
            {
                // Element 1 of each history entry is treated as a column index. It is rewritten
                // when its column survived and the whole entry is dropped when it did not.
                object[] entry = (object[])historyEntries[index];
                int newColumnIndex;
                if (columnMap.TryGetValue((int)entry[1], out newColumnIndex))
                {
                    entry[1] = newColumnIndex;
                }
                else
                {
                    historyEntries.RemoveAt(index);
                }
            }

            if (AppServices.models_store == null)
            {
                return;
            }
            foreach (SWModelsData model in AppServices.models_store.GetAll())
            {
                // All remapped marks are collected before ClearMarks runs. Old and new index
                // ranges can overlap, so moving marks one at a time could overwrite a mark that
                // has not been moved yet. Marks on removed columns are lost.
                Dictionary<int, CellMark> remappedMarks = columnMap
                    .Where(pair => model.GetMark(pair.Key) != null)
                    .ToDictionary(pair => pair.Value, pair => model.GetMark(pair.Key));
                model.ClearMarks();
                foreach (KeyValuePair<int, CellMark> pair in remappedMarks)
                {
                    model.SetMark(pair.Key, pair.Value);
                }
            }
        }

        internal static bool IsAdditionalPropertyColumn(TableColumn column)
        {
            if (column == null)
            {
                return false;
            }

            // This is an ordinal, case-sensitive check on the internal column name, not on the
            // header text.
            return column.Name.StartsWith(
                ColumnNamePrefix,
                StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns null for a null grid, an index out of range, or a column that is not an
        /// additional property column. Otherwise it returns the header text, which
        /// SynchronizeColumns sets to the definition name.
        /// </summary>
        internal static string GetPropertyName(TableState grid, int columnIndex)
        {
            if (grid == null ||
                columnIndex < 0 ||
                columnIndex >= grid.Columns.Count)
            {
                return null;
            }

            TableColumn column = grid.Columns[columnIndex];
            if (!IsAdditionalPropertyColumn(column))
            {
                return null;
            }

            return column.HeaderText;
        }

        /// <summary>
        /// Definitions whose name the data already holds are skipped, so values that were already
        /// loaded or edited are not overwritten. Each new parameter stores both the raw text and
        /// the resolved value, together with the definition's visibility.
        /// </summary>
        internal static void LoadModelValues(
            SWModelsData data,
            ModelDoc2 model,
            string configurationName)
        {
            if (data == null || model == null)
            {
                return;
            }

            foreach (AdditionalPropertyDefinition definition in GetValidDefinitions())
            {
                if (!data.HasParameter(definition.Name))
                {
                    string value = GetPropertyValue(
                        model,
                        configurationName,
                        definition.Name);
                    data.AddCustomParameter(
                        definition.Name,
                        value,
                        GetResolvedPropertyValue(model, configurationName, definition.Name),
                        definition.IsVisible);
                }
            }
        }

        /// <summary>
        /// This works like LoadModelValues, but it always adds the parameter as visible. It also
        /// writes the raw value into the original snapshot when one exists, so the snapshot holds
        /// the same value that was just loaded.
        /// </summary>
        internal static void RefreshMissingModelValues(
            SWModelsData data,
            ModelDoc2 model,
            string configurationName)
        {
            if (data == null || model == null)
            {
                return;
            }

            foreach (AdditionalPropertyDefinition definition in GetValidDefinitions())
            {
                if (!data.HasParameter(definition.Name))
                {
                    string value = GetPropertyValue(
                        model,
                        configurationName,
                        definition.Name);
                    data.AddCustomParameter(
                        definition.Name,
                        value,
                        GetResolvedPropertyValue(model, configurationName, definition.Name),
                        true);
                    if (data.OriginalSnapshot != null)
                    {
                        data.OriginalSnapshot.SetParameterValue(definition.Name, value);
                    }
                }
            }
        }

        /// <summary>
        /// Definitions not marked IsWrittenToSolidWorks are never written back.
        /// GetUnwrittenPropertyNames lists exactly those definitions.
        /// </summary>
        internal static void SaveRowValues(
            TableRow row,
            ModelDoc2 model,
            string configurationName)
        {
            if (row == null || model == null)
            {
                return;
            }

            foreach (AdditionalPropertyDefinition definition in GetValidDefinitions())
            {
                if (definition.IsWrittenToSolidWorks)
                {
                    SavePropertyValue(row, model, configurationName, definition.Name);
                }
            }
        }

        internal static List<string> GetUnwrittenPropertyNames()
        {
            return GetValidDefinitions()
                .Where(definition => !definition.IsWrittenToSolidWorks)
                .Select(definition => definition.Name)
                .ToList();
        }

        private static void SavePropertyValue(
            TableRow row,
            ModelDoc2 model,
            string configurationName,
            string propertyName)
        {
            // The column is found by header text. If no column matches, nothing is written for
            // that property.
            TableColumn column = GetColumn(row.Table, propertyName);
            if (column == null)
            {
                return;
            }

            // Convert.ToString turns a null cell value into an empty string, so the Length check
            // later is never made on null.
            string value = Convert.ToString(row.Cells[column.Index].Value);
            // An empty configuration name, or the outside-configuration marker, writes a general
            // custom property. Any other name writes a property of that configuration.
            if (IsOutsideConfiguration(configurationName))
            {
                SaveGeneralProperty(model, propertyName, value);
                return;
            }

            SaveConfigurationProperty(model, configurationName, propertyName, value);
        }

        private static void SaveGeneralProperty(
            ModelDoc2 model,
            string propertyName,
            string value)
        {
            // The property is deleted and then added again as text. Unlike the configuration case,
            // it is re-added even when the value is empty.
            model.DeleteCustomInfo(propertyName);
            model.AddCustomInfo2(
                propertyName,
                (int)
                    swCustomInfoType_e.swCustomInfoText,
                value);
        }

        private static void SaveConfigurationProperty(
            ModelDoc2 model,
            string configurationName,
            string propertyName,
            string value)
        {
            // An empty value only deletes the configuration property and does not add it back.
            model.DeleteCustomInfo2(configurationName, propertyName);
            if (value.Length == 0)
            {
                return;
            }

            model.AddCustomInfo3(
                configurationName,
                propertyName,
                (int)
                    swCustomInfoType_e.swCustomInfoText,
                value);
        }

        internal static string GetPropertyValue(
            ModelDoc2 model,
            string configurationName,
            string propertyName)
        {
            string value = IsOutsideConfiguration(configurationName)
                ? model.get_CustomInfo(propertyName)
                : model.get_CustomInfo2(configurationName, propertyName);

            // A missing property reads as an empty string rather than null.
            return value ?? "";
        }

        internal static string GetResolvedPropertyValue(
            ModelDoc2 model,
            string configurationName,
            string propertyName)
        {
            // For the outside case, an empty configuration name is passed to GetCustomInfoValue
            // instead of the marker string.
            string resolutionConfiguration = IsOutsideConfiguration(configurationName)
                ? ""
                : configurationName;
            return model.GetCustomInfoValue(resolutionConfiguration, propertyName) ?? "";
        }

        private static bool IsOutsideConfiguration(string configurationName)
        {
            return string.IsNullOrEmpty(configurationName) ||
                string.Equals(
                    configurationName,
                    Globalization.OutsideConfiguration,
                    StringComparison.Ordinal);
        }

        /// <summary>
        /// Names are trimmed, blank names are dropped, and repeated names are dropped without
        /// regard to case, keeping the first one. For example, "Mass" followed by " mass " gives
        /// only "Mass".
        /// </summary>
        private static List<AdditionalPropertyDefinition> GetValidDefinitions()
        {
            var result = new List<AdditionalPropertyDefinition>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (AdditionalPropertyDefinition definition in
                AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows())
            {
                AddValidDefinition(result, names, definition);
            }

            return result;
        }

        private static void AddValidDefinition(
            List<AdditionalPropertyDefinition> result,
            HashSet<string> names,
            AdditionalPropertyDefinition definition)
        {
            string name = (definition.Name ?? "").Trim();
            if (name.Length == 0)
            {
                return;
            }

            if (!names.Add(name))
            {
                return;
            }

            // A copy is added so that the trimmed name is used while every other setting is
            // carried over unchanged.
            result.Add(new AdditionalPropertyDefinition(name, definition.IsVisible)
            {
                AutomaticFillRule = definition.AutomaticFillRule,
                Comment = definition.Comment,
                LegacyKey = definition.LegacyKey,
                ShowEvaluatedValue = definition.ShowEvaluatedValue,
                IsWrittenToSolidWorks = definition.IsWrittenToSolidWorks
            });
        }

        private static void RemoveUnusedColumns(
            TableState grid,
            List<AdditionalPropertyDefinition> definitions)
        {
            HashSet<string> expectedColumns = GetColumnNames(definitions);
            // The loop runs backwards so that RemoveAt does not skip the column that moves into
            // the freed index. Columns without the prefix are never removed.
            for (int index = grid.Columns.Count - 1; index >= 0; index--)
            {
                TableColumn column = grid.Columns[index];
                if (IsAdditionalPropertyColumn(column) &&
                    !expectedColumns.Contains(column.Name))
                {
                    grid.Columns.RemoveAt(index);
                }
            }
        }

        private static HashSet<string> GetColumnNames(List<AdditionalPropertyDefinition> definitions)
        {
            var result = new HashSet<string>(StringComparer.Ordinal);
            foreach (AdditionalPropertyDefinition definition in definitions)
            {
                result.Add(GetColumnName(definition));
            }
            return result;
        }

        private static TableColumn GetOrCreateColumn(
            TableState grid,
            AdditionalPropertyDefinition definition)
        {
            string columnName = GetColumnName(definition);
            // The code relies on the indexer returning null for an unknown name, in which case a
            // new column is appended.
            TableColumn column = grid.Columns[columnName];
            if (column != null)
            {
                return column;
            }

            column = new TableColumn();
            column.Name = columnName;
            grid.Columns.Add(column);
            return column;
        }

        private static void SetColumnsDisplayOrder(
            TableState grid,
            List<AdditionalPropertyDefinition> definitions)
        {
            // The generated column names are passed in definition order for the saved layout to
            // place.
            MainTableLayoutService.ApplySavedLayout(
                grid,
                definitions.Select(GetColumnName));
        }

        private static TableColumn GetColumn(TableState grid, string propertyName)
        {
            if (grid == null)
            {
                return null;
            }

            foreach (TableColumn column in grid.Columns)
            {
                // The header match is exact and case-sensitive, and the first matching column
                // wins.
                if (IsAdditionalPropertyColumn(column) &&
                    column.HeaderText == propertyName)
                {
                    return column;
                }
            }

            return null;
        }

        /// <summary>
        /// The key is the legacy key, prefixed with "legacy:", when one is set, and otherwise the
        /// name. It is Base64-encoded with padding removed and with + and / replaced. For example,
        /// "Mass" encodes to "TWFzcw==", which becomes "additional_property_TWFzcw". Without a
        /// legacy key, renaming a property changes its column name.
        /// </summary>
        internal static string GetColumnName(AdditionalPropertyDefinition definition)
        {
            string stableKey = string.IsNullOrEmpty(definition.LegacyKey)
                ? definition.Name
                : "legacy:" + definition.LegacyKey;
            string encodedKey = Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(stableKey ?? ""))
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
            return ColumnNamePrefix + encodedKey;
        }

        private static void UpdateColumnDefinition(
            TableColumn column,
            AdditionalPropertyDefinition definition)
        {
            // Tag holds the definition the column was last built from. When that definition has a
            // different name, every model's parameter and snapshot parameter is renamed so values
            // follow the column. A freshly created column has no Tag, so no rename happens for it.
            var previous = column.Tag as AdditionalPropertyDefinition;
            if (previous != null &&
                previous.Name != definition.Name &&
                AppServices.models_store != null)
            {
                foreach (SWModelsData data in AppServices.models_store.GetAll())
                {
                    data.RenameParameter(previous.Name, definition.Name);
                    data.OriginalSnapshot?.RenameParameter(
                        previous.Name,
                        definition.Name);
                }
            }

            column.Tag = definition;
        }

    }
}
