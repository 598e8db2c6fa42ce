using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    // Create, edit, reorder, delete and template columns. Every change
    // refreshes the workspace's columns, and tasks too when a column move can
    // change where a status comes out (creating or editing a column's flag,
    // deleting a column whose tasks move to another one). The board header
    // only reads the workspace, so it picks the changes up on its own.
    internal sealed class BoardColumnService
    {
        /// <summary>
        /// Upper bound read by CanAddColumn. CreateAsync does not check it itself, so the caller
        /// must gate the add on CanAddColumn.
        /// </summary>
        public const int MaxColumns = 12;
        public const int MaxNameLength = 60;

        private readonly TaskPlannerWorkspace workspace;

        public BoardColumnService(TaskPlannerWorkspace workspace)
        {
            this.workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));
        }

        public async Task<ChatOperationResult<TaskPlannerColumn>> CreateAsync(
            string name, string color, bool isDone)
        {
            var input = new TaskPlannerColumnInput { Name = name, Color = color, IsDone = isDone };
            var result = await workspace.Api.CreateColumnAsync(
                workspace.BusinessAccountId, input);

            if (!result.IsSuccessful)
            {
                return result;
            }

            // Columns are reloaded first because GetColumnlessTaskIds compares task column ids
            // against workspace.Columns, and that list must already hold the server's current set.
            await workspace.RefreshColumnsAsync();
            // Tasks without a known column may now land in the new one.
            await workspace.RefreshTasksAsync(GetColumnlessTaskIds());
            return result;
        }

        public async Task<ChatOperationResult<TaskPlannerColumn>> UpdateAsync(
            int columnId, TaskPlannerColumnInput changes)
        {
            var result = await workspace.Api.UpdateColumnAsync(
                workspace.BusinessAccountId, columnId, changes);

            if (!result.IsSuccessful)
            {
                return result;
            }

            await workspace.RefreshColumnsAsync();

            // Only the done flag changes anything on the tasks. A name or color change needs the
            // columns reloaded and nothing more.
            if (changes.Fields.Contains("is_done"))
            {
                // Its tasks' flags follow.
                await workspace.RefreshTasksAsync(GetColumnTaskIds(columnId));
            }

            return result;
        }

        public async Task<ChatOperationResult<List<TaskPlannerColumn>>> MoveAsync(int columnId, int offset)
        {
            // The new order is built from the sorted columns the board shows, so offset counts
            // steps in that order.
            List<int> ids = BoardLayout.GetReorderedIds(
                BoardLayout.SortColumns(workspace.Columns).Select(column => column.Id).ToList(),
                columnId, offset);

            // A null order means there is nothing to move. The call reports success without
            // reaching the server or reloading anything.
            if (ids == null)
            {
                // Already at that end.
                return ChatOperationResult<List<TaskPlannerColumn>>.Success(null);
            }

            var result = await workspace.Api.ReorderColumnsAsync(
                workspace.BusinessAccountId, ids);

            if (result.IsSuccessful)
            {
                // Tasks keep their position and column, so the board only
                // needs its columns back.
                await workspace.RefreshColumnsAsync();
            }

            return result;
        }

        public async Task<ChatOperationResult<List<int>>> DeleteAsync(int columnId, int? moveToColumnId)
        {
            // Captured before the delete, because afterwards the column is gone from
            // workspace.Columns and its tasks could no longer be found by their column.
            List<int> affected = GetColumnTaskIds(columnId);

            var result = await workspace.Api.DeleteColumnAsync(
                workspace.BusinessAccountId, columnId, moveToColumnId);

            if (!result.IsSuccessful)
            {
                return result;
            }

            await workspace.RefreshColumnsAsync();
            // The moved tasks and those the server reports back are reloaded.
            await workspace.RefreshTasksAsync(affected.Concat(result.Value ?? new List<int>()));
            return result;
        }

        public async Task<ChatOperationResult<List<TaskPlannerColumn>>> ApplyTemplateAsync(string templateKey)
        {
            List<string> names = GetTemplateNames(templateKey);

            // A key with no template, or a template with no columns, fails here without a server
            // call.
            if (names.Count == 0)
            {
                return ChatOperationResult<List<TaskPlannerColumn>>.Failure(
                    "Unknown column template.",
                    "VALIDATION_ERROR");
            }

            var result = await workspace.Api.ApplyColumnTemplateAsync(
                workspace.BusinessAccountId, templateKey, names);

            if (!result.IsSuccessful)
            {
                return result;
            }

            await workspace.RefreshColumnsAsync();
            await workspace.RefreshTasksAsync(GetColumnlessTaskIds());
            return result;
        }

        /// <summary>
        /// Counts only the columns loaded in the workspace.
        /// </summary>
        public bool CanAddColumn => workspace.Columns.Count < MaxColumns;

        // The template's columns, names resolved to the admin's language.
        public static List<string> GetTemplateNames(string templateKey)
        {
            TaskPlannerColumnTemplate template = TaskPlannerPalette.GetTemplate(templateKey);
            // An unknown key gives an empty list, which ApplyTemplateAsync treats as a validation
            // error.
            return template == null
                ? new List<string>()
                : template.Columns.Select(column => TaskPlannerText.Get(column.Item3, column.Item4)).ToList();
        }

        // The next free color, falling back to the palette rotation when
        // every swatch is taken somewhere.
        public static string GetNextColor(IEnumerable<TaskPlannerColumn> columns)
        {
            // Colors are compared upper-cased, so a palette entry only counts as free or taken
            // when it is written in upper case.
            List<string> used = (columns ?? Enumerable.Empty<TaskPlannerColumn>())
                .Select(column => (column.Color ?? "").ToUpperInvariant())
                .ToList();

            // Once every swatch is used, the pick rotates by column count. For example, 14 columns
            // over a 12-color palette take entry 2.
            return TaskPlannerPalette.ColumnColors
                       .FirstOrDefault(color => !used.Contains(color))
                   ?? TaskPlannerPalette.ColumnColors[used.Count % TaskPlannerPalette.ColumnColors.Count];
        }

        private List<int> GetColumnTaskIds(int columnId)
        {
            List<TaskPlannerColumn> ordered = BoardLayout.SortColumns(workspace.Columns);
            // Matches the column the board places the task in, not the raw ColumnId, so tasks
            // shown in a column by the layout are included.
            return workspace.Tasks.Where(task => BoardLayout.GetColumnId(task, ordered) == columnId)
                .Select(task => task.Id)
                .ToList();
        }

        private List<int> GetColumnlessTaskIds()
        {
            var known = new HashSet<int>(workspace.Columns.Select(column => column.Id));
            // A task with no column, or with a column id no longer among the loaded columns,
            // counts as columnless.
            return workspace.Tasks.Where(task => !task.ColumnId.HasValue || !known.Contains(task.ColumnId.Value))
                .Select(task => task.Id)
                .ToList();
        }
    }
}
