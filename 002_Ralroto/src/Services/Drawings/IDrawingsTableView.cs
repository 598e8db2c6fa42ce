/*
 * Contract for the drawings table view. It covers whether the view is shown, its progress, its
 * displayed, selected and command rows, row selection, columns, committing edits, loading rows
 * from the main table or from file lists, and running commands.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ralroto.Services.Drawings
{
    internal interface IDrawingsTableView
    {
        bool IsShown { get; }

        Forms.Drawings.DrawingProcessingProgress Progress { get; }

        string RefreshProgressTitle { get; }

        IReadOnlyList<Forms.Drawings.DrawingProcessingTableItem> GetDisplayedRows();

        IReadOnlyList<Forms.Drawings.DrawingProcessingTableItem> GetSelectedItems();

        IReadOnlyList<Forms.Drawings.DrawingProcessingTableItem> GetCommandRows();

        void SelectRows(IEnumerable<Forms.Drawings.DrawingProcessingTableItem> rows);

        IReadOnlyList<Ralroto.AddIn.DrawingsTableColumnInfo> GetColumns();

        void RefreshPropertyColumns();

        void CommitEdit();

        string GetCommandTitle(Ralroto.AddIn.DrawingsTableCommand command);

        Task<Ralroto.AddIn.ActionResult> LoadFromMainTableAsync();

        /// <summary>
        /// Model paths and drawing paths are passed as two separate lists.
        /// </summary>
        Task<Ralroto.AddIn.ActionResult> LoadFilesAsync(IReadOnlyList<string> modelPaths, IReadOnlyList<string> drawingPaths);

        /// <summary>
        /// The class constraint lets the result be a nullable reference, so callers must handle a
        /// null result.
        /// </summary>
        Task<T?> RunCommandAsync<T>(Func<Task<T>> command, bool isGateHeld)
            where T : class;
    }
}
