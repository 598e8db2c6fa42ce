/*
 * Declares host services for drawing work: paths to the document template, drafting standard and
 * sheet formats, allowed-value lists for main table columns, and the drawings table contract. The
 * drawings table reports changes and selection through events, takes property writes and reports
 * skipped ones, and runs loading and batch commands as tasks, the commands with an optional
 * progress sink and a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Ralroto.AddIn;

public interface IDrawingResources
{
    string GetDocumentTemplatePath();
    string GetDraftingStandardPath();
    IReadOnlyList<SheetFormatResource> GetSheetFormats();
}

public interface IMainTableValueLists
{
    bool SetAllowedValues(string columnName, IEnumerable<string>? values);
    bool ClearAllowedValues(string columnName);
}

public interface IDrawingsTable
{
    bool IsOpen { get; }
    event EventHandler Changed;
    event EventHandler SelectionChanged;
    void Open();
    DrawingsTableSnapshot GetSnapshot();
    IReadOnlyList<int> GetSelectedRows();
    IReadOnlyList<int> SelectRows(IEnumerable<int> rows);
    DrawingsTableWriteResult SetProperties(IEnumerable<DrawingPropertyUpdate> updates);
    IReadOnlyList<string> GetPropertyColumns();
    void SetPropertyColumns(IEnumerable<string> names);
    Task<ActionResult> LoadFromMainTableAsync();
    Task<ActionResult> LoadFilesAsync(IEnumerable<string> paths);
    Task<DrawingsCommandResult> RunAsync(DrawingsTableCommand command, IEnumerable<int>? rows, IProgress<string>? progress, CancellationToken cancellationToken);
}
