/*
 * Refreshes component-number sync marks on the drawing processing table. For each non-repeated
 * row, it clears the mark on every property cell except the linked number cell. When a drawing
 * property is linked, it then sets that cell's mark from the registry cache, or an empty mark if
 * the cache holds no data.
 */
using System.Collections.Generic;
using System.Linq;
using ralroto.Forms.Drawings;
using ralroto.Models.ComponentNumbers;

namespace ralroto.Services.ComponentNumbers
{
    internal static class DrawingTableComponentNumberMarkService
    {
        public static void Apply(IEnumerable<DrawingProcessingTableItem> rows)
        {
            if (rows == null)
                return;
            var link = ComponentNumberSettingsService.GetPropertyLink();
            bool registry = ComponentNumberRegistryCache.Current.HasData;
            // ToList snapshots the filtered rows before any cell is changed; null rows and
            // repeated rows are skipped entirely.
            foreach (var row in rows.Where(item => item != null && !item.IsRepeated).ToList())
            {
                ClearOtherCells(row, link.DrawingPropertyName);
                // With no linked drawing property, the other cells are still cleared but the
                // number cell keeps whatever mark it had.
                if (!link.IsDrawingLinked)
                    continue;
                var mark = registry ? GetMark(row, link) : ComponentNumberSyncMark.Empty;
                row.GetPropertyCell(link.DrawingPropertyName).SetSyncMark(mark.State, mark.ToolTip);
            }
        }

        private static ComponentNumberSyncMark GetMark(DrawingProcessingTableItem row,
            ComponentNumberPropertyLink link)
        {
            var candidate = ComponentNumberCandidateBuilder.CreateDrawingCandidate(row,
                link.DrawingPropertyName);
            // A null result from the cache becomes the empty mark, so Apply can always read State
            // and ToolTip.
            return ComponentNumberRegistryCache.Current.GetMark(candidate.Number, candidate.RalrotoId)
                ?? ComponentNumberSyncMark.Empty;
        }

        private static void ClearOtherCells(DrawingProcessingTableItem row, string numberPropertyName)
        {
            foreach (var cell in row.GetPropertyCells().ToList())
                if (!ComponentNumberCandidateBuilder.IsSameName(cell.Name, numberPropertyName))
                    cell.SetSyncMark(ComponentNumberSyncState.None, "");
        }
    }
}
