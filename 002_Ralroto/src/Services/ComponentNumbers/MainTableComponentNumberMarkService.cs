/*
 * Repaints component-number sync marks in the main model grid. Apply resolves the property link
 * and, only when the registry cache has data, the grid column that holds the number. For each
 * distinct model behind the grid rows, it removes marks it recognises as its own by their corner
 * colour and adds a fresh mark in the number column. The grid is invalidated at the end so the
 * changed marks are redrawn.
 */
using System.Collections.Generic;
using ralroto.Forms;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.ComponentNumbers;
using ralroto.Models.Tables;

namespace ralroto.Services.ComponentNumbers
{
    internal static class MainTableComponentNumberMarkService
    {
        public static void Apply()
        {
            Apply(AppServices.my_dataGridView_main, AppServices.models_store);
        }

        internal static void Apply(TableState grid, ModelsStore store)
        {
            if (grid == null || grid.IsDisposed || store == null)
                return;

            var link = ComponentNumberSettingsService.GetPropertyLink();
            var registry = ComponentNumberRegistryCache.Current.HasData;
            // -1 means there is no number column; clearing still runs, so stale sync marks
            // disappear when the registry has no data.
            int numberColumn = registry ? FindNumberColumn(grid, link) : -1;
            // Several rows can map to the same model; the set makes sure each model is cleared and
            // marked only once.
            var applied = new HashSet<SWModelsData>();
            foreach (TableRow row in grid.Rows)
            {
                var model = GridRenderer.GetModel(store, row);
                if (model == null || !applied.Add(model))
                    continue;
                ClearOwnMarks(model, grid.Columns.Count);
                if (numberColumn >= 0)
                    SetNumberMark(model, numberColumn, link);
            }
            grid.Invalidate();
        }

        private static void SetNumberMark(SWModelsData model, int column, ComponentNumberPropertyLink link)
        {
            var existing = model.GetMark(column);
            // A mark still present here was not cleared by ClearOwnMarks because its corner colour
            // is not a sync state colour; that mark wins and is left unchanged.
            if (existing != null)
                return;
            var mark = GetMark(model, link);
            // A None state adds no mark, so the cell stays plain.
            if (mark.State == ComponentNumberSyncState.None)
                return;
            model.SetMark(column, new CellMark(System.Drawing.Color.Empty, mark.ToolTip,
                ComponentNumberSyncColors.GetColor(mark.State)));
        }

        private static ComponentNumberSyncMark GetMark(SWModelsData model, ComponentNumberPropertyLink link)
        {
            var candidate = ComponentNumberCandidateBuilder.CreateModelCandidate(model,
                link.ModelPropertyName);
            return ComponentNumberRegistryCache.Current.GetMark(candidate.Number, candidate.RalrotoId)
                ?? ComponentNumberSyncMark.Empty;
        }

        private static void ClearOwnMarks(SWModelsData model, int columnCount)
        {
            for (int column = 0; column < columnCount; column++)
                if (IsOwnMark(model.GetMark(column)))
                    model.ClearMark(column);
        }

        internal static bool IsOwnMark(CellMark mark)
        {
            // Ownership is decided only by the corner colour, so any mark whose corner uses a sync
            // state colour is treated as this service's mark and is cleared.
            return mark != null && ComponentNumberSyncColors.IsStateColor(mark.CornerColor);
        }

        internal static int FindNumberColumn(TableState grid, ComponentNumberPropertyLink link)
        {
            if (grid == null || link == null || !link.IsModelLinked)
                return -1;
            // Additional property columns are searched first by name. If none matches, the linked
            // property name is mapped to a standard field key, and that field's column index is
            // used. If there is no key, -1 is returned.
            for (int column = 0; column < grid.Columns.Count; column++)
            {
                string name = AdditionalPropertiesService.GetPropertyName(grid, column);
                if (name != null && ComponentNumberCandidateBuilder.IsSameName(name, link.ModelPropertyName))
                    return column;
            }
            string fieldKey = ComponentNumberCandidateBuilder.FindStandardFieldKey(link.ModelPropertyName);
            return fieldKey != null ? MainTableColumnsService.GetPropertyColumnIndex(fieldKey) : -1;
        }
    }
}
