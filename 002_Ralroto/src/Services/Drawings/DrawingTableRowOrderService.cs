/*
 * Reorders or removes drawing processing table rows while keeping adjacent rows that share one
 * existing drawing together as a block. GetBlocks splits the rows into these blocks, and every
 * public method acts on whole blocks. A block counts as selected when any of its rows has a
 * Primary item among the Primary items of the selected rows. Each method returns a new list and
 * leaves the input unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Forms.Drawings;

namespace ralroto.Services.Drawings
{
    internal static class DrawingTableRowOrderService
    {
        public static List<DrawingProcessingTableItem> MoveToEdge(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            IEnumerable<DrawingProcessingTableItem> selectedRows,
            bool toTop)
        {
            HashSet<DrawingProcessingTableItem> selected = GetSelectedModels(selectedRows);
            List<List<DrawingProcessingTableItem>> blocks = GetBlocks(rows);
            // Where keeps the original order inside each partition, so moving to an edge preserves
            // the relative order of the selected blocks and of the remaining blocks.
            List<List<DrawingProcessingTableItem>> selectedBlocks = blocks.Where(block => IsSelected(block, selected)).ToList();
            List<List<DrawingProcessingTableItem>> otherBlocks = blocks.Where(block => !IsSelected(block, selected)).ToList();
            return (toTop ? selectedBlocks.Concat(otherBlocks) : otherBlocks.Concat(selectedBlocks)).SelectMany(block => block).ToList();
        }

        public static List<DrawingProcessingTableItem> MoveByStep(
            IReadOnlyList<DrawingProcessingTableItem> rows,
            IEnumerable<DrawingProcessingTableItem> selectedRows,
            bool up)
        {
            HashSet<DrawingProcessingTableItem> selected = GetSelectedModels(selectedRows);
            List<List<DrawingProcessingTableItem>> blocks = GetBlocks(rows);
            // Moving down reverses the blocks, runs the same upward pass, and reverses them back.
            if (!up) blocks.Reverse();
            // A single left-to-right pass swaps each selected block with an unselected block just
            // before it, so a selected block moves at most one place. A run of selected blocks
            // moves up together: for example, [A, B*, C*] becomes [B*, A, C*] and then [B*, C*,
            // A]. A selected block already at the top stays where it is.
            for (int index = 1; index < blocks.Count; index++)
            {
                if (IsSelected(blocks[index], selected) && !IsSelected(blocks[index - 1], selected))
                {
                    List<DrawingProcessingTableItem> temporary = blocks[index - 1];
                    blocks[index - 1] = blocks[index];
                    blocks[index] = temporary;
                }
            }
            if (!up) blocks.Reverse();
            return blocks.SelectMany(block => block).ToList();
        }

        public static List<DrawingProcessingTableItem> GetRowsToRemove(IReadOnlyList<DrawingProcessingTableItem> rows, IEnumerable<DrawingProcessingTableItem> selectedRows)
        {
            HashSet<DrawingProcessingTableItem> selected = GetSelectedModels(selectedRows);
            return GetBlocks(rows).Where(block => IsSelected(block, selected)).SelectMany(block => block).ToList();
        }

        private static List<List<DrawingProcessingTableItem>> GetBlocks(IReadOnlyList<DrawingProcessingTableItem> rows)
        {
            List<List<DrawingProcessingTableItem>> result = new List<List<DrawingProcessingTableItem>>();
            foreach (DrawingProcessingTableItem row in rows ?? new DrawingProcessingTableItem[0])
            {
                if (row == null) continue;
                List<DrawingProcessingTableItem> last = result.Count == 0 ? null : result[result.Count - 1];
                // A row joins the previous block only when it matches that block's last row. Rows
                // with equal drawing paths separated by another row therefore form separate
                // blocks.
                if (last != null && IsSameDrawing(last[last.Count - 1], row))
                {
                    last.Add(row);
                }
                else
                {
                    result.Add(new List<DrawingProcessingTableItem> { row });
                }
            }
            return result;
        }

        /// <summary>
        /// A row with CanCreateDrawing set or with an empty drawing path never groups, so it forms
        /// its own block. Drawing paths are compared ignoring case.
        /// </summary>
        private static bool IsSameDrawing(DrawingProcessingTableItem first, DrawingProcessingTableItem second)
        {
            return !first.CanCreateDrawing && !second.CanCreateDrawing
                && first.DrawingPath.Length > 0
                && string.Equals(first.DrawingPath, second.DrawingPath, StringComparison.OrdinalIgnoreCase);
        }

        private static HashSet<DrawingProcessingTableItem> GetSelectedModels(IEnumerable<DrawingProcessingTableItem> selectedRows)
        {
            return new HashSet<DrawingProcessingTableItem>((selectedRows ?? Enumerable.Empty<DrawingProcessingTableItem>()).Where(row => row != null).Select(row => row.Primary));
        }

        private static bool IsSelected(List<DrawingProcessingTableItem> block, HashSet<DrawingProcessingTableItem> selected)
        {
            return block.Any(row => selected.Contains(row.Primary));
        }
    }
}
