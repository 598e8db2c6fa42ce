/*
 * Builds the tree layout of drawing processing rows by passing them to the shared
 * TreeLayoutService with a row adapter and a default sort order, then gives each item its tree row
 * and row number. Row numbers are 1-based positions in the built list and are recorded only for
 * non-repeated rows. Each row looks up its number through its item's Primary, getting 0 when there
 * is no entry.
 */
using System;
using System.Collections.Generic;
using ralroto.Forms.Drawings;
using ralroto.Models;
using ralroto.Services.Tables;

namespace ralroto.Services.Drawings
{
    /// <summary>Тонкая адаптация общей BOM-иерархии под строки обработки чертежей.</summary>
    internal static class DrawingTreeLayoutService
    {
        public static List<DrawingTreeRow> Build(IReadOnlyList<DrawingProcessingTableItem> rows, AssemblyStructure structure)
        {
            List<DrawingTreeRow> result = TreeLayoutService.Build(rows, structure, RowAdapter.Instance, CompareByDefaultOrder);
            var rowNumbers = GetPrimaryRowNumbers(result);
            foreach (DrawingTreeRow row in result)
            {
                int rowNumber;
                rowNumbers.TryGetValue(row.Item.Primary, out rowNumber);
                row.Item.SetTreeRow(row, rowNumber);
            }
            return result;
        }

        internal static int CompareByDefaultOrder(DrawingProcessingTableItem first, DrawingProcessingTableItem second)
        {
            // Assemblies sort before other items; within each group, names compare by the current
            // culture.
            if (first.IsAssembly != second.IsAssembly) return first.IsAssembly ? -1 : 1;
            return string.Compare(first.Name, second.Name, StringComparison.CurrentCulture);
        }

        private static Dictionary<DrawingProcessingTableItem, int> GetPrimaryRowNumbers(List<DrawingTreeRow> rows)
        {
            var result = new Dictionary<DrawingProcessingTableItem, int>();
            for (int index = 0; index < rows.Count; index++)
            {
                if (!rows[index].IsRepeated) result[rows[index].Item] = index + 1;
            }
            return result;
        }

        private sealed class RowAdapter : ITreeItemAdapter<DrawingProcessingTableItem, DrawingTreeRow>
        {
            public static readonly RowAdapter Instance = new RowAdapter();
            public string GetFileKey(DrawingProcessingTableItem item) { return AssemblyStructure.NormalizePath(item.ModelPath); }
            public bool IsAssembly(DrawingProcessingTableItem item) { return item.IsAssembly; }
            /// <summary>
            /// Items with a SourceModel are keyed by that model's key. The others are keyed by
            /// their normalized model path, which also serves as the file key.
            /// </summary>
            public string GetItemKey(DrawingProcessingTableItem item) { return item.SourceModel == null ? GetFileKey(item) : item.SourceModel.GetKey(); }
            public DrawingTreeRow CreateRow(DrawingProcessingTableItem item, int level, bool isRepeated)
            {
                // Repeated rows get a copy made by CreateRepeat rather than the original item.
                return new DrawingTreeRow(isRepeated ? item.CreateRepeat() : item, level, isRepeated);
            }
        }
    }
}
