/*
 * Keeps a read-only companion column beside each additional-property column, linked to it only by
 * name: the companion's name is the property column's name with the "evaluated_" prefix.
 * SynchronizeColumns removes companions whose property column is gone, creates missing ones
 * hidden, and copies the property's Tag and header onto them. It then sets visibility and column
 * order. Visibility comes from the ShowEvaluatedValue flag of the AdditionalPropertyDefinition
 * that both columns share through Tag. KeepColumnsNextToProperties places each companion right
 * after its property and widens the frozen boundary so a frozen pair stays frozen together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Services.Colors;
using ralroto.Services.Localization;
using ralroto.Services.Windows;

namespace ralroto.Services.Tables
{
    internal static class MainTableEvaluatedColumnsService
    {
        private const string ColumnNamePrefix = "evaluated_";

        internal static bool IsEvaluatedColumn(TableColumn column)
        {
            // The prefix test is ordinal, so it is case-sensitive. A null column counts as not
            // evaluated, which lets the lookups below accept null input.
            return column != null && column.Name.StartsWith(ColumnNamePrefix, StringComparison.Ordinal);
        }

        internal static TableColumn GetEvaluatedColumn(TableColumn propertyColumn)
        {
            // An evaluated column has no companion of its own, so it yields null. Otherwise the
            // companion is looked up by prefixed name in the owning table, for example "Mass"
            // gives "evaluated_Mass".
            return propertyColumn == null || IsEvaluatedColumn(propertyColumn) ? null
                : propertyColumn.Table?.Columns[ColumnNamePrefix + propertyColumn.Name];
        }

        internal static TableColumn GetPropertyColumn(TableColumn evaluatedColumn)
        {
            // Strips the prefix to find the owner, for example "evaluated_Mass" gives "Mass". Null
            // or non-evaluated input yields null.
            return !IsEvaluatedColumn(evaluatedColumn) ? null
                : evaluatedColumn.Table?.Columns[evaluatedColumn.Name.Substring(ColumnNamePrefix.Length)];
        }

        internal static TableColumn GetOwnerPropertyColumn(TableColumn column)
        {
            // Resolves either half of a pair to its property column: an evaluated column gives its
            // owner, an additional-property column gives itself, and any other column gives null.
            // The menu helpers below depend on this, so acting on either column of a pair has the
            // same effect.
            return IsEvaluatedColumn(column) ? GetPropertyColumn(column)
                : AdditionalPropertiesService.IsAdditionalPropertyColumn(column) ? column : null;
        }

        internal static bool HasVisibleEvaluatedColumn(TableColumn propertyColumn)
        {
            var evaluatedColumn = GetEvaluatedColumn(propertyColumn);
            // True only when the property column and its companion both exist and both are
            // visible.
            return propertyColumn != null && propertyColumn.Visible && evaluatedColumn != null && evaluatedColumn.Visible;
        }

        internal static string GetValueLabel()
        {
            return LocalizationText.Common("PropertyValueColumnLabel", "Value");
        }

        internal static string GetEvaluatedLabel()
        {
            return LocalizationText.Common("EvaluatedValueColumnLabel", "Evaluated");
        }

        internal static Color? GetColorSample(TableColumn column, string value)
        {
            if (!IsEvaluatedColumn(column))
            {
                return null;
            }

            // A missing definition makes the comparison with the rule text true, so it yields null
            // just like a non-matching rule. A sample is returned only when the rule is exactly
            // "{calculated-color}" and the cell text parses as a color.
            var definition = column.Tag as AdditionalPropertyDefinition;
            return definition?.AutomaticFillRule != "{calculated-color}"
                || !PartColorValueParser.TryParse(value, out var color)
                    ? (Color?)null
                    : color;
        }

        internal static bool CanShowEvaluatedColumn(TableState grid, int columnIndex)
        {
            return GetOwnerPropertyColumn(GetColumn(grid, columnIndex)) != null;
        }

        internal static bool IsEvaluatedColumnShown(TableState grid, int columnIndex)
        {
            var propertyColumn = GetOwnerPropertyColumn(GetColumn(grid, columnIndex));
            return (propertyColumn?.Tag as AdditionalPropertyDefinition)?.ShowEvaluatedValue == true;
        }

        internal static bool SetEvaluatedColumnShown(TableState grid, int columnIndex, bool shown)
        {
            var propertyColumn = GetOwnerPropertyColumn(GetColumn(grid, columnIndex));
            var definition = propertyColumn?.Tag as AdditionalPropertyDefinition;
            if (definition == null)
            {
                return false;
            }

            // The setting is stored under the property's header text first. The in-memory flag and
            // column visibility change only when that save succeeds, so on failure the grid stays
            // as it was.
            if (!AdditionalPropertySettingsService.SetShowEvaluatedValue(propertyColumn.HeaderText, shown))
            {
                return false;
            }

            definition.ShowEvaluatedValue = shown;
            UpdateVisibility(grid);
            return true;
        }

        private static TableColumn GetColumn(TableState grid, int columnIndex)
        {
            // A null grid or an out-of-range index gives null, which the callers above turn into
            // false.
            return grid == null || columnIndex < 0 || columnIndex >= grid.Columns.Count ? null : grid.Columns[columnIndex];
        }

        internal static void SynchronizeColumns(TableState grid)
        {
            if (grid == null)
            {
                return;
            }

            // Orphans are removed first so that stale companions are neither kept nor reordered
            // below.
            RemoveOrphanColumns(grid);
            // Iterates over a snapshot because CreateColumn adds to the same collection during the
            // loop.
            foreach (var propertyColumn in grid.Columns.Where(AdditionalPropertiesService.IsAdditionalPropertyColumn).ToList())
            {
                var evaluated = GetEvaluatedColumn(propertyColumn) ?? CreateColumn(grid, propertyColumn);
                // Sharing the same definition object means that setting ShowEvaluatedValue on the
                // property's definition is also seen through the companion by UpdateVisibility.
                evaluated.Tag = propertyColumn.Tag;
                // For example, a property headed "Mass" gets a companion headed "Mass
                // (Evaluated)", or the localized equivalent.
                evaluated.HeaderText = propertyColumn.HeaderText + " (" + GetEvaluatedLabel() + ")";
            }

            UpdateVisibility(grid);
            KeepColumnsNextToProperties(grid);
        }

        internal static void UpdateVisibility(TableState grid)
        {
            if (grid == null)
            {
                return;
            }

            foreach (var evaluated in grid.Columns.Where(IsEvaluatedColumn).ToList())
            {
                var property = GetPropertyColumn(evaluated);
                // Hiding a property column therefore also hides its companion, even when
                // ShowEvaluatedValue is set.
                evaluated.Visible = property != null && property.Visible
                    && (evaluated.Tag as AdditionalPropertyDefinition)?.ShowEvaluatedValue == true;
            }
        }

        private static void RemoveOrphanColumns(TableState grid)
        {
            // Works on a snapshot because matching columns are removed from the collection inside
            // the loop.
            foreach (var evaluated in grid.Columns.Where(IsEvaluatedColumn).ToList())
            {
                if (GetPropertyColumn(evaluated) == null)
                {
                    grid.Columns.Remove(evaluated);
                }
            }
        }

        private static TableColumn CreateColumn(TableState grid, TableColumn propertyColumn)
        {
            // New companions start hidden and read-only and are appended at the end.
            // UpdateVisibility and KeepColumnsNextToProperties later decide whether they show and
            // where they sit.
            var evaluated = new TableColumn
            {
                Name = ColumnNamePrefix + propertyColumn.Name,
                ReadOnly = true,
                Visible = false
            };
            grid.Columns.Add(evaluated);
            return evaluated;
        }

        internal static void KeepColumnsNextToProperties(TableState grid)
        {
            if (grid == null || grid.IsDisposed)
            {
                return;
            }

            // The last frozen column is captured as an object before reordering, because the
            // display indices that define the frozen range are about to change.
            var ordered = grid.Columns.OrderBy(column => column.DisplayIndex).ToList();
            var lastFrozen = grid.FrozenColumnCount > 0 ? ordered[grid.FrozenColumnCount - 1] : null;
            var paired = GetPairedOrder(ordered);
            // Display indices are rewritten and change notification is raised only when the paired
            // order differs from the current one.
            if (!paired.SequenceEqual(ordered))
            {
                for (var i = 0; i < paired.Count; i++)
                {
                    paired[i].SetDisplayIndex(i);
                }

                grid.NotifyColumnsChanged();
            }

            if (lastFrozen == null)
            {
                return;
            }

            // Example: frozen count 2 with order A, Mass, evaluated_Mass, B gives lastFrozen =
            // Mass. Its companion sits at index 2, so the count becomes 3 and the pair stays
            // frozen together.
            var frozenCount = GetFrozenColumnCount(paired, lastFrozen);
            if (frozenCount != grid.FrozenColumnCount)
            {
                grid.FrozenColumnCount = frozenCount;
            }
        }

        private static List<TableColumn> GetPairedOrder(List<TableColumn> ordered)
        {
            var result = new List<TableColumn>();
            // Walks non-evaluated columns in display order and appends each one directly followed
            // by its companion. For example, evaluated_Mass, A, Mass becomes A, Mass,
            // evaluated_Mass.
            foreach (var column in ordered.Where(column => !IsEvaluatedColumn(column)))
            {
                result.Add(column);
                var evaluated = GetEvaluatedColumn(column);
                if (evaluated != null)
                {
                    result.Add(evaluated);
                }
            }

            // Any evaluated column not placed by the loop is appended at the end, keeping its
            // relative order.
            result.AddRange(ordered.Where(column => !result.Contains(column)));
            return result;
        }

        private static int GetFrozenColumnCount(List<TableColumn> ordered, TableColumn lastFrozen)
        {
            // The frozen edge is moved to the companion of the frozen column's owner. When there
            // is no owner or no companion, the column itself is used.
            var property = GetOwnerPropertyColumn(lastFrozen) ?? lastFrozen;
            var evaluated = GetEvaluatedColumn(property) ?? property;
            return ordered.IndexOf(evaluated) + 1;
        }
    }
}
