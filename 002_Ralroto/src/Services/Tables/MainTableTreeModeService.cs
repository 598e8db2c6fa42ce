/*
 * Switches the main table between a flat list and an assembly tree, reorders flat rows and
 * resolves rows to files on disk. MainTableTreeModeService keeps the saved on/off setting, the
 * collapsed node paths and an optional sibling comparison. Each relayout snapshots the store's
 * rows, rebuilds or restores the order, remaps the undo history's row indexes to the new
 * positions, and then refreshes the grid's rows, visibility and marks. StateChanged is raised
 * after enabling, loading and reapplying. MainTableRowOrderService moves rows in flat mode and
 * remaps history the same way. MainTableOpenFileService turns rows into a list of distinct model
 * or drawing paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Tables;

namespace ralroto.Services.Tables
{
static internal class MainTableTreeModeService
{
    /// <summary>
    /// Stores node paths, not row indexes, so collapsed state survives relayouts and sorting. It is
    /// cleared on load and on return to flat mode, and rewritten when files are renamed.
    /// </summary>
    private static readonly HashSet<string> collapsedNodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null until SortSiblings sets it and reset on load and restore; it is passed unchanged to
    /// MainTableTreeLayoutService.Build.
    /// </summary>
    private static Comparison<SWModelsData> siblingOrder;

    internal static bool IsEnabled
    {
        // This is the saved user choice. IsActive instead reports whether the store currently
        // holds a tree, which differs when tree mode is enabled but no structure is available.
        get { return Properties.Settings.Default.main_table_tree_mode; }
    }

    internal static event EventHandler StateChanged;

    internal static bool IsActive
    {
        get { return AppServices.models_store != null && AppServices.models_store.IsTreeLayout; }
    }

    /// <summary>Tree mode is available only when a non-empty assembly structure and models are loaded.</summary>
    internal static bool IsAvailable
    {
        get
        {
            AssemblyStructure structure = AppServices.load.LoadedAssemblyStructure;
            return structure != null && !structure.IsEmpty
                && AppServices.models_store != null && AppServices.models_store.Count > 0;
        }
    }

    internal static void SetEnabled(bool enabled)
    {
        Properties.Settings.Default.main_table_tree_mode = enabled;
        // The setting is saved before the relayout, so it persists even if Apply or Restore
        // throws.
        Properties.Settings.Default.Save();

        if (enabled)
            Apply();
        else
            Restore();
        NotifyStateChanged();
    }

    internal static void ApplyAfterLoad()
    {
        // A new load discards the earlier sibling order and collapsed paths, whose node paths
        // refer to the previous structure.
        siblingOrder = null;
        collapsedNodes.Clear();

        if (IsEnabled)
            Apply();
        NotifyStateChanged();
    }

    internal static void Reapply()
    {
        // Relayouts only when a tree is already shown, so flat mode keeps its manual order; the
        // event is raised either way.
        if (IsActive)
            Apply();
        NotifyStateChanged();
    }

    internal static void SortSiblings(Comparison<SWModelsData> comparison)
    {
        siblingOrder = comparison;
        // Calls Apply without checking IsEnabled or IsActive, so a tree is laid out whenever one
        // is available, and StateChanged is not raised.
        Apply();
    }

    private static void NotifyStateChanged()
    {
        // Copying the delegate first means a handler removed between the null check and the call
        // cannot cause a null invocation.
        EventHandler handler = StateChanged;
        if (handler != null)
            handler(null, EventArgs.Empty);
    }

    private static void Apply()
    {
        // Without a non-empty structure and loaded models, the current order is left as it is.
        if (!IsAvailable)
            return;

        ModelsStore store = AppServices.models_store;
        // The snapshot is taken before the relayout so RemapHistory can map each old index to the
        // same model object at its new position.
        List<SWModelsData> previous = new List<SWModelsData>(store.GetAll());
        List<MainTableTreeRow> rows = MainTableTreeLayoutService.Build(
            store.GetFlatModels(),
            AppServices.load.LoadedAssemblyStructure,
            siblingOrder);
        store.ApplyTreeLayout(rows);
        RemapHistory(AppServices.history.text_thread, previous, store);
        RefreshGrid(store);
    }

    private static void Restore()
    {
        ModelsStore store = AppServices.models_store;
        if (store == null || !store.IsTreeLayout)
            return;

        List<SWModelsData> previous = new List<SWModelsData>(store.GetAll());
        store.RestoreFlatOrder();
        siblingOrder = null;
        collapsedNodes.Clear();
        RemapHistory(AppServices.history.text_thread, previous, store);
        RefreshGrid(store);
    }

    internal static void ToggleCollapsed(int rowIndex)
    {
        ModelsStore store = AppServices.models_store;
        MainTableTreeRow row = store == null ? null : store.GetTreeRow(rowIndex);
        if (row == null || !row.HasChildren)
            return;

        // Remove returns false when the path was not collapsed, so one call toggles in both
        // directions.
        if (!collapsedNodes.Remove(row.NodePath))
            collapsedNodes.Add(row.NodePath);
        ApplyCollapsedState(store, AppServices.my_dataGridView_main);
        InvalidateGrid();
    }

    internal static void SetAllCollapsed(bool collapsed)
    {
        ModelsStore store = AppServices.models_store;
        if (store == null || !store.IsTreeLayout)
            return;

        collapsedNodes.Clear();
        if (collapsed)
        {
            foreach (MainTableTreeRow row in store.GetTreeRows())
            {
                // Level-0 rows are skipped, so top-level nodes stay open and their direct children
                // remain visible.
                if (row.HasChildren && row.Level > 0)
                    collapsedNodes.Add(row.NodePath);
            }
        }
        ApplyCollapsedState(store, AppServices.my_dataGridView_main);
        InvalidateGrid();
    }

    private static void ApplyCollapsedState(ModelsStore store, TableState grid)
    {
        if (grid == null || grid.IsDisposed)
            return;
        HashSet<int> hidden_rows = TreeLayoutService.SetCollapsedNodes(store.GetTreeRows(), collapsedNodes);
        // Grid row i is shown unless tree row i lies inside a collapsed subtree range.
        for (int index = 0; index < grid.Rows.Count; index++)
            grid.Rows[index].Visible = !hidden_rows.Contains(index);
        // Selected cells in rows that just became hidden are dropped from the selection; when
        // nothing is hidden, the selection is left alone.
        if (hidden_rows.Count > 0)
            grid.SetSelection(grid.SelectedCells
                .Where((TableCell cell) => cell.OwningRow.Visible)
                .ToList());
    }

    /// <summary>
    /// Rewrites file names in the structure and node paths after SOLIDWORKS renames selected files.
    /// </summary>
    internal static void RenameFiles(IEnumerable<string[]> fileNamePairs)
    {
        if (fileNamePairs == null)
            return;
        AssemblyStructure structure = AppServices.load.LoadedAssemblyStructure;
        ModelsStore store = AppServices.models_store;
        foreach (string[] pair in fileNamePairs)
        {
            if (structure != null)
                structure.RenameFile(pair[0], pair[1]);
            // Runs even without a structure, so row paths and collapsed paths follow each rename;
            // each pair holds the old name, then the new name.
            RenameNodePaths(store == null ? null : store.GetTreeRows(), collapsedNodes, pair[0], pair[1]);
        }
    }

    internal static void RenameNodePaths(IEnumerable<TreeRowLayout> rows, ISet<string> collapsed,
        string oldPath, string newPath)
    {
        string oldFile = AssemblyStructure.NormalizePath(oldPath);
        string newFile = AssemblyStructure.NormalizePath(newPath);
        foreach (TreeRowLayout row in rows ?? Enumerable.Empty<TreeRowLayout>())
            row.NodePath = RenameNodePath(row.NodePath, oldFile, newFile);
        if (collapsed == null)
            return;
        // ToList forces the renamed paths before Clear, because the lazy Select would otherwise
        // read a set that has already been emptied; renames that collide merge into one entry.
        List<string> renamed = collapsed
            .Select(delegate(string node) { return RenameNodePath(node, oldFile, newFile); })
            .ToList();
        collapsed.Clear();
        collapsed.UnionWith(renamed);
    }

    private static string RenameNodePath(string nodePath, string oldFile, string newFile)
    {
        // Node paths are file keys joined by '>' with a leading '>', such as >a.asm>b.prt.
        // Renaming b.prt to c.prt gives >a.asm>c.prt, and only whole parts that match, ignoring
        // case, are replaced.
        string[] parts = (nodePath ?? "").Split('>');
        for (int index = 0; index < parts.Length; index++)
        {
            if (string.Equals(parts[index], oldFile, StringComparison.OrdinalIgnoreCase))
                parts[index] = newFile;
        }
        return string.Join(">", parts);
    }

    internal static void RemapHistory(System.Collections.IList history, IReadOnlyList<SWModelsData> previousRows, ModelsStore store)
    {
        if (history == null || previousRows == null || store == null)
            return;

        // Walks backwards so that RemoveAt does not shift entries that have not been visited yet.
        for (int index = history.Count - 1; index >= 0; index--)
        {
            object[] item = history[index] as object[];
            // Entries without an int row index in slot 2 are left untouched.
            if (item == null || item.Length < 3 || !(item[2] is int))
                continue;

            int previousIndex = (int)item[2];
            SWModelsData previous = previousIndex >= 0 && previousIndex < previousRows.Count
                ? previousRows[previousIndex]
                : null;
            // Finds the same model object in the new order: a model that moved from old index 4 to
            // index 1 gets 1, and a negative result removes the history entry.
            int newIndex = store.GetPrimaryIndex(previous);
            if (newIndex < 0)
                history.RemoveAt(index);
            else
                item[2] = newIndex;
        }
    }

    private static void RefreshGrid(ModelsStore store)
    {
        TableState grid = AppServices.my_dataGridView_main;
        if (grid == null || grid.IsDisposed)
            return;
        // Selection is cleared first because its row indexes would point at other models after the
        // reorder.
        grid.ClearSelection();
        GridRenderer.SetRowCount(grid, store);
        ApplyCollapsedState(store, grid);
        grid.NotifyColumnsChanged();
        AppServices.UpdateSameValueDuplicateMarks(-1);
        AppServices.history.UpdateUndoCounter();
    }

    private static void InvalidateGrid()
    {
        TableState grid = AppServices.my_dataGridView_main;
        if (grid != null && !grid.IsDisposed)
            grid.Invalidate();
    }
}

/// <summary>Direct manual ordering for an editable flat table.</summary>
static internal class MainTableRowOrderService
{
    internal static void MoveRowsToTop(ModelsStore store, IEnumerable<int> rowIndexes, System.Collections.IList history)
    {
        MoveRows(store, rowIndexes, history, true);
    }

    internal static void MoveRowsToBottom(ModelsStore store, IEnumerable<int> rowIndexes, System.Collections.IList history)
    {
        MoveRows(store, rowIndexes, history, false);
    }

    private static void MoveRows(ModelsStore store, IEnumerable<int> rowIndexes,
        System.Collections.IList history, bool toTop)
    {
        if (store == null)
            throw new ArgumentNullException("store");
        // Manual moves apply only to the flat order; in tree mode the call does nothing.
        if (store.IsTreeLayout)
            return;

        int[] rows = GetValidRows(store, rowIndexes);
        // Moving no rows or every row would leave the order unchanged, so both cases return early.
        if (rows.Length == 0 || rows.Length == store.Count)
            return;

        List<SWModelsData> previous = new List<SWModelsData>(store.GetAll());
        if (toTop)
            MoveToTop(store, rows);
        else
            MoveToBottom(store, rows);
        MainTableTreeModeService.RemapHistory(history, previous, store);
    }

    private static void MoveToTop(ModelsStore store, int[] rows)
    {
        // Rows arrive sorted ascending, and the i-th goes to slot i: rows 3 and 5 end at 0 and 1
        // with their order kept.
        for (int index = 0; index < rows.Length; index++)
            store.Move(rows[index], index);
    }

    private static void MoveToBottom(ModelsStore store, int[] rows)
    {
        int targetEnd = store.Count - 1;
        // Fills slots from the end, starting with the highest row: with 10 rows, row 6 goes to 9
        // and then row 2 to 8, so the order is kept.
        for (int index = 0; index < rows.Length; index++)
            store.Move(rows[rows.Length - 1 - index], targetEnd - index);
    }

    private static int[] GetValidRows(ModelsStore store, IEnumerable<int> rowIndexes)
    {
        // Drops out-of-range and repeated indexes and sorts the rest ascending, which MoveToTop
        // and MoveToBottom depend on.
        return (rowIndexes ?? Enumerable.Empty<int>())
            .Where(index => index >= 0 && index < store.Count)
            .Distinct()
            .OrderBy(index => index)
            .ToArray();
    }

    internal static int[] GetStandardRowIndexes(ModelsStore store)
    {
        if (store == null)
            return Array.Empty<int>();
        return Enumerable.Range(0, store.Count).Where(index => IsStandardRow(store, index)).ToArray();
    }

    internal static bool IsStandardRow(ModelsStore store, int rowIndex)
    {
        SWModelsData item = store?.GetByIndex(rowIndex);
        return item != null && Ralroto.ProjectOrganization.StandardModelNameClassifier.IsStandardModelName(item.file_name_first_load);
    }
}

/// <summary>Resolves checked main-table rows to their saved SOLIDWORKS model/drawing paths.</summary>
static internal class MainTableOpenFileService
{
    internal static List<string> GetFilesToOpen(IEnumerable<SWModelsData> models, MainTableFileKind kind)
    {
        List<string> files = new List<string>();
        HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (SWModelsData model in (models ?? Enumerable.Empty<SWModelsData>()))
        {
            string file = GetFile(model, kind);
            // Empty results are skipped and paths are deduplicated ignoring case, keeping the
            // first-seen order.
            if (file.Length > 0 && seen.Add(file))
                files.Add(file);
        }
        return files;
    }

    internal static bool IsAnyFileAvailable(IEnumerable<SWModelsData> models, MainTableFileKind kind)
    {
        return models != null && models.Any(model => GetFile(model, kind).Length > 0);
    }

    /// <summary>
    /// Only models saved on disk have a native file to open.
    /// </summary>
    internal static string GetFile(SWModelsData model, MainTableFileKind kind)
    {
        if (model == null)
            return "";
        if (kind == MainTableFileKind.Drawing)
        {
            // A drawing path is returned only when the model reports a drawing.
            if (!model.HasDrawing)
                return "";
            return model.GetDrawingPath();
        }

        if (string.IsNullOrWhiteSpace(model.file_name_first_load))
            return "";
        try
        {
            // Path.Combine can throw ArgumentException for invalid path characters, and such a
            // model then counts as having no file.
            return System.IO.Path.Combine(model.path ?? "", model.file_name_first_load);
        }
        catch (System.ArgumentException)
        {
            return "";
        }
    }
}
}
