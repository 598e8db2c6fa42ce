/*
 * Defines the SDK constants, the AddInCommand model that add-ins hand to ICommandRegistry, and the
 * main table contract with its data types. A command raises Changed whenever Text, Hint, IconPng,
 * IsEnabled or IsChecked is set, so subscribers can refresh, while Placement and IsCheckable raise
 * nothing. IMainTable exposes snapshots of columns and rows, selection, cell writes that report
 * skipped cells, column management, and load, fill and save actions returning ActionResult. The
 * row, column and result types are immutable and replace null arguments with empty strings or
 * collections, with ValueType defaulting to "string".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Ralroto.AddIn;

public static class RalrotoAddInSdk
{
    /// <summary>
    /// Major is a compile-time constant and is copied into code that uses it when that code is
    /// compiled, whereas Version is a readonly static and is read at run time.
    /// </summary>
    public const int Major = 1;
    public static readonly Version Version = new(1, 1, 0);

    public const string ManifestFileName = "ralroto-add-in.json";
    public const string StorageFileName = "settings.json";
    public const string LogFileName = "ralroto-add-in.log";
}

public enum CommandPlacement
{
    MainWindow,
    DrawingsMode
}

public sealed class AddInCommand
{
    private string _text;
    /// <summary>
    /// Hint and IconPng start as null and accept null, whereas Text is never null because both the
    /// constructor and its setter turn null into an empty string.
    /// </summary>
    private string _hint;
    private byte[] _iconPng;
    /// <summary>
    /// A new command starts enabled and unchecked.
    /// </summary>
    private bool _isEnabled = true;
    private bool _isChecked;

    public AddInCommand(string id, string text, Action execute)
    {
        // Null, empty or whitespace-only ids are rejected, so an id of " " throws
        // ArgumentException; a null text becomes empty, but a null execute throws
        // ArgumentNullException.
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentException("Command id is required.", nameof(id));

        Id = id;
        _text = text ?? "";
        Execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    public string Id { get; }

    public string Text
    {
        get => _text;
        // Every setter below raises Changed even when the new value equals the old one, so
        // assigning the same text twice notifies twice.
        set { _text = value ?? ""; RaiseChanged(); }
    }

    public string Hint
    {
        get => _hint;
        set { _hint = value; RaiseChanged(); }
    }

    public byte[] IconPng
    {
        get => _iconPng;
        set { _iconPng = value; RaiseChanged(); }
    }

    /// <summary>
    /// Placement and IsCheckable are auto-properties, so changing them raises no Changed event;
    /// Placement defaults to MainWindow, the enum's zero value.
    /// </summary>
    public CommandPlacement Placement { get; set; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set { _isEnabled = value; RaiseChanged(); }
    }

    public bool IsCheckable { get; set; }

    public bool IsChecked
    {
        get => _isChecked;
        set { _isChecked = value; RaiseChanged(); }
    }

    /// <summary>
    /// Execute is fixed at construction and has no setter, so the action cannot be swapped later.
    /// </summary>
    public Action Execute { get; }
    public event EventHandler Changed;

    /// <summary>
    /// The null-conditional call does nothing when nobody is subscribed; handlers otherwise run
    /// synchronously on the thread that set the property.
    /// </summary>
    private void RaiseChanged() => Changed?.Invoke(this, EventArgs.Empty);
}

public interface ICommandRegistry
{
    IReadOnlyList<AddInCommand> Commands { get; }
    void Add(AddInCommand command);
    bool Remove(string id);
}

public interface IMainTable
{
    TableSnapshot GetSnapshot(bool includeHiddenColumns);
    IReadOnlyList<TableColumnInfo> GetColumns();
    IReadOnlyList<int> GetSelectedRows();
    IReadOnlyList<int> SelectRows(RowSelectionMode mode);
    IReadOnlyList<int> SelectRows(IEnumerable<int> rows);
    /// <summary>
    /// Cells are addressed by row and column number through CellUpdate, and the result pairs the
    /// count written with a CellWriteIssue carrying a reason for skipped cells.
    /// </summary>
    TableWriteResult SetValues(IEnumerable<CellUpdate> updates);
    TableColumnInfo AddPropertyColumn(string name, bool isVisible);
    bool DeletePropertyColumn(string name);
    void SetColumnsVisibility(IEnumerable<ColumnVisibilityUpdate> updates);
    ActionResult LoadActiveModel();
    ActionResult LoadActiveAssembly();
    ActionResult Fill(MainTableFillKind kind);
    ActionResult SaveToFiles();
    object OpenModelDocument(int row);
    event EventHandler Changed;
    event EventHandler SelectionChanged;
}

public enum MainTableFillKind
{
    Positions,
    ResponsiblePersons,
    Date,
    MaterialLink,
    MassLink,
    VolumeLink,
    SurfaceAreaLink
}

public enum RowSelectionMode
{
    All,
    None,
    Parts,
    Assemblies
}

public sealed class TableSnapshot
{
    public TableSnapshot(IReadOnlyList<TableColumnInfo> columns, IReadOnlyList<TableRowInfo> rows)
    {
        Columns = columns ?? Array.Empty<TableColumnInfo>();
        Rows = rows ?? Array.Empty<TableRowInfo>();
    }

    public IReadOnlyList<TableColumnInfo> Columns { get; }
    public IReadOnlyList<TableRowInfo> Rows { get; }
}

public sealed class TableColumnInfo
{
    /// <summary>
    /// A null valueType falls back to "string", the only non-empty default among the table types in
    /// this file.
    /// </summary>
    public TableColumnInfo(int index, string name, string title, string valueType, bool isEditable, bool isAdditionalProperty, bool isVisible)
    {
        Index = index;
        Name = name ?? "";
        Title = title ?? "";
        ValueType = valueType ?? "string";
        IsEditable = isEditable;
        IsAdditionalProperty = isAdditionalProperty;
        IsVisible = isVisible;
    }

    public int Index { get; }
    public string Name { get; }
    public string Title { get; }
    public string ValueType { get; }
    public bool IsEditable { get; }
    public bool IsAdditionalProperty { get; }
    public bool IsVisible { get; }
}

public sealed class TableRowInfo
{
    /// <summary>
    /// Values holds cell text as strings whatever the column's ValueType, and a null list becomes
    /// empty.
    /// </summary>
    public TableRowInfo(int index, string modelKey, string filePath, string configuration, bool isRepeated, bool isSelected, IReadOnlyList<string> values)
    {
        Index = index;
        ModelKey = modelKey ?? "";
        FilePath = filePath ?? "";
        Configuration = configuration ?? "";
        IsRepeated = isRepeated;
        IsSelected = isSelected;
        Values = values ?? Array.Empty<string>();
    }

    public int Index { get; }
    public string ModelKey { get; }
    public string FilePath { get; }
    public string Configuration { get; }
    public bool IsRepeated { get; }
    public bool IsSelected { get; }
    public IReadOnlyList<string> Values { get; }
}

public sealed class CellUpdate
{
    public CellUpdate(int row, int column, string value)
    {
        Row = row;
        Column = column;
        Value = value ?? "";
    }

    public int Row { get; }
    public int Column { get; }
    public string Value { get; }
}

public sealed class TableWriteResult
{
    public TableWriteResult(int updatedCells, IReadOnlyList<CellWriteIssue> skipped)
    {
        UpdatedCells = updatedCells;
        Skipped = skipped ?? Array.Empty<CellWriteIssue>();
    }

    public int UpdatedCells { get; }
    public IReadOnlyList<CellWriteIssue> Skipped { get; }
}

public sealed class CellWriteIssue
{
    public CellWriteIssue(int row, int column, string reason)
    {
        Row = row;
        Column = column;
        Reason = reason ?? "";
    }

    public int Row { get; }
    public int Column { get; }
    public string Reason { get; }
}

public sealed class ColumnVisibilityUpdate
{
    public ColumnVisibilityUpdate(string name, bool isVisible)
    {
        Name = name ?? "";
        IsVisible = isVisible;
    }

    public string Name { get; }
    public bool IsVisible { get; }
}

public sealed class ActionResult
{
    /// <summary>
    /// Reason and Message are nullable parameters but stored as empty strings when null, so readers
    /// never see null.
    /// </summary>
    public ActionResult(bool isSuccessful, string? reason, string? message, int updatedCells, int skippedRows)
    {
        IsSuccessful = isSuccessful;
        Reason = reason ?? "";
        Message = message ?? "";
        UpdatedCells = updatedCells;
        SkippedRows = skippedRows;
    }

    /// <summary>
    /// Success leaves Reason and Message empty; for example Success(4) gives IsSuccessful true, 4
    /// updated cells and 0 skipped rows.
    /// </summary>
    public static ActionResult Success(int updatedCells = 0, int skippedRows = 0)
        => new(true, "", "", updatedCells, skippedRows);

    /// <summary>
    /// Failure always reports zero updated cells and zero skipped rows; a failed result with counts
    /// needs the public constructor.
    /// </summary>
    public static ActionResult Failure(string reason, string message)
        => new(false, reason, message, 0, 0);

    public bool IsSuccessful { get; }
    public string Reason { get; }
    public string Message { get; }
    public int UpdatedCells { get; }
    public int SkippedRows { get; }
}
