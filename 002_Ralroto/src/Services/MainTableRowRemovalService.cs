/*
 * Removes rows from a model store and returns the distinct file paths still listed. RemoveRows
 * widens the chosen rows to every row of the same model, drops or shifts row-indexed history
 * entries, then deletes rows from the end backwards. The tree helpers find which rows go when an
 * assembly is removed together with its nested rows, by matching file names in each row's
 * '>'-separated node path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ralroto.Models;

namespace ralroto.Services
{
    internal static class MainTableRowRemovalService
    {
        internal static string[] RemoveRows(ModelsStore store, IEnumerable<int> rowIndexes, IList history)
        {
            if (store == null)
            {
                throw new ArgumentNullException(nameof(store));
            }

            int[] indexesToRemove = GetRowsOfSameModels(store, rowIndexes ?? Enumerable.Empty<int>());
            UpdateHistoryRowIndexes(history, indexesToRemove);

            // Deleting from the highest index down keeps pending indexes valid; removing 2 then 5
            // in ascending order would delete the row that had shifted to 5.
            foreach (int rowIndex in Enumerable.Reverse(indexesToRemove))
            {
                store.RemoveAt(rowIndex);
            }
            // Null path parts become empty, and case-insensitive comparison folds paths differing
            // only in letter case into one entry.
            return store.GetAll()
                .Select(model => Path.Combine(model.path ?? "", model.file_name_first_load ?? ""))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
        }

        private static int[] GetRowsOfSameModels(ModelsStore store, IEnumerable<int> rowIndexes)
        {
            // The set drops duplicates when several selected rows share a model; the result is
            // sorted ascending, which the reverse loop in RemoveRows relies on.
            HashSet<int> result = new HashSet<int>();
            foreach (int rowIndex in rowIndexes)
            {
                SWModelsData model = store.GetByIndex(rowIndex);
                if (model != null)
                {
                    result.UnionWith(store.GetRowIndexes(model));
                }
            }
            return result.OrderBy(index => index).ToArray();
        }

        private static void UpdateHistoryRowIndexes(IList history, int[] removedIndexes)
        {
            if (history == null || removedIndexes.Length == 0)
            {
                return;
            }

            HashSet<int> removedIndexSet = new HashSet<int>(removedIndexes);
            // Walking backwards lets RemoveAt run without skipping the next entry. Only object
            // arrays whose third element is an int row are touched.
            for (int index = history.Count - 1; index >= 0; index--)
            {
                if (!(history[index] is object[] entry) || entry.Length < 3 || !(entry[2] is int row))
                {
                    continue;
                }

                if (removedIndexSet.Contains(row))
                {
                    history.RemoveAt(index);
                    continue;
                }
                // Shifts the row down by the count of removed rows above it: with {1, 3} removed,
                // row 5 becomes 3.
                entry[2] = row - removedIndexes.Count(removedRow => removedRow < row);
            }
        }

        internal static int[] GetAssemblyWithComponentsRows(IReadOnlyList<MainTableTreeRow> treeRows, IEnumerable<int> rowIndexes)
        {
            if (treeRows == null || rowIndexes == null)
            {
                return new int[0];
            }

            List<int> targetIndexes = rowIndexes.Where(index => index >= 0 && index < treeRows.Count).ToList();
            HashSet<string> targetFiles = GetNodeFiles(treeRows, targetIndexes);
            HashSet<string> targetModels = new HashSet<string>(targetIndexes.Select(index => treeRows[index].Model.GetKey()), StringComparer.Ordinal);
            // A model is kept if any of its rows lies outside the selection and its subtrees, so
            // its rows inside a subtree also stay.
            HashSet<string> keptModels = new HashSet<string>(treeRows
                .Where(row => !targetModels.Contains(row.Model.GetKey()) && !IsInsideNodes(row, targetFiles))
                .Select(row => row.Model.GetKey()), StringComparer.Ordinal);
            return Enumerable.Range(0, treeRows.Count)
                .Where(index => !keptModels.Contains(treeRows[index].Model.GetKey()))
                .ToArray();
        }

        internal static bool HasAssemblyWithComponents(IReadOnlyList<MainTableTreeRow> treeRows, IEnumerable<int> rowIndexes)
        {
            return treeRows != null
                && rowIndexes != null
                && rowIndexes.Any(index => index >= 0 && index < treeRows.Count && treeRows[index].HasChildren);
        }

        private static HashSet<string> GetNodeFiles(IReadOnlyList<MainTableTreeRow> treeRows, IEnumerable<int> rowIndexes)
        {
            HashSet<string> nodeFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (int index in rowIndexes)
            {
                // The last path segment is the node's own file.
                string ownFile = GetNodePathFiles(treeRows[index]).LastOrDefault();
                if (!string.IsNullOrEmpty(ownFile))
                {
                    nodeFiles.Add(ownFile);
                }
            }
            return nodeFiles;
        }

        private static bool IsInsideNodes(TreeRowLayout row, ISet<string> nodeFiles)
        {
            // Matches any segment, so the selected node's own row and every descendant count as
            // inside.
            return nodeFiles.Count > 0 && GetNodePathFiles(row).Any(nodeFiles.Contains);
        }

        private static string[] GetNodePathFiles(TreeRowLayout row)
        {
            return (row.NodePath ?? "").Split(new[] { '>' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
