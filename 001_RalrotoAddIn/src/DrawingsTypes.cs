/*
 * Immutable data types passed between the host and an add-in for the drawings table: sheet format
 * resources, table snapshots made of column and row records, property updates with their write
 * result and issues, and the command set with its outcome. Each constructor replaces null
 * reference arguments with empty strings or empty collections, so readers of these objects need no
 * null checks; the only non-empty default is SheetTemplateState, which becomes "unknown". All
 * properties are get-only, so an instance never changes after construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;

namespace Ralroto.AddIn;

/// <summary>
/// Any is the zero value, so an unset field of this type reads as Any.
/// </summary>
public enum SheetFormatDocumentKind
{
    Any,
    Part,
    Assembly,
    Specification
}

/// <summary>
/// As with the document kind, Any is the zero value and is what an unset role reads as.
/// </summary>
public enum SheetFormatRole
{
    Any,
    FirstSheet,
    FollowingSheets
}

/// <summary>
/// Sizes are stored in meters, not millimetres, so an A4 portrait sheet would be given as 0.210 by
/// 0.297.
/// </summary>
public sealed class SheetFormatResource
{
    public SheetFormatResource(string path, string paperFormat, SheetFormatDocumentKind documentKind, SheetFormatRole role, bool isDefault, double widthMeters, double heightMeters)
    {
        Path = path ?? "";
        PaperFormat = paperFormat ?? "";
        DocumentKind = documentKind;
        Role = role;
        IsDefault = isDefault;
        WidthMeters = widthMeters;
        HeightMeters = heightMeters;
    }

    public string Path { get; }
    public string PaperFormat { get; }
    public SheetFormatDocumentKind DocumentKind { get; }
    public SheetFormatRole Role { get; }
    public bool IsDefault { get; }
    public double WidthMeters { get; }
    public double HeightMeters { get; }
}

/// <summary>
/// Null lists become Array.Empty, so an empty table gives zero columns and zero rows rather than
/// null.
/// </summary>
public sealed class DrawingsTableSnapshot
{
    public DrawingsTableSnapshot(IReadOnlyList<DrawingsTableColumnInfo> columns, IReadOnlyList<DrawingsTableRow> rows)
    {
        Columns = columns ?? Array.Empty<DrawingsTableColumnInfo>();
        Rows = rows ?? Array.Empty<DrawingsTableRow>();
    }

    public IReadOnlyList<DrawingsTableColumnInfo> Columns { get; }
    public IReadOnlyList<DrawingsTableRow> Rows { get; }
}

public sealed class DrawingsTableColumnInfo
{
    public DrawingsTableColumnInfo(string id, string title, bool isPropertyColumn, bool isVisible)
    {
        Id = id ?? "";
        Title = title ?? "";
        IsPropertyColumn = isPropertyColumn;
        IsVisible = isVisible;
    }

    public string Id { get; }
    public string Title { get; }
    public bool IsPropertyColumn { get; }
    public bool IsVisible { get; }
}

/// <summary>
/// A null properties argument becomes a new empty dictionary, so each such row gets its own
/// instance, while null lists share the empty array from Array.Empty.
/// </summary>
public sealed class DrawingsTableRow
{
    public DrawingsTableRow(int index, string name, string modelPath, string drawingPath, string sheetName, IReadOnlyList<string> sheetNames, bool drawingExists,
        bool canCreateDrawing, string draftingStandard, string sheetTemplatePath, string sheetTemplateState, bool isLoading, bool isBusy, string statusError, bool isRepeated, bool isSelected,
        IReadOnlyDictionary<string, string> properties, IReadOnlyList<string> modifiedProperties)
    {
        Index = index;
        Name = name ?? "";
        ModelPath = modelPath ?? "";
        DrawingPath = drawingPath ?? "";
        SheetName = sheetName ?? "";
        SheetNames = sheetNames ?? Array.Empty<string>();
        DrawingExists = drawingExists;
        CanCreateDrawing = canCreateDrawing;
        DraftingStandard = draftingStandard ?? "";
        SheetTemplatePath = sheetTemplatePath ?? "";
        // Unlike the other strings, a null template state falls back to "unknown" rather than
        // empty, so a missing value differs from an explicitly empty one.
        SheetTemplateState = sheetTemplateState ?? "unknown";
        IsLoading = isLoading;
        IsBusy = isBusy;
        StatusError = statusError ?? "";
        IsRepeated = isRepeated;
        IsSelected = isSelected;
        Properties = properties ?? new Dictionary<string, string>();
        ModifiedProperties = modifiedProperties ?? Array.Empty<string>();
    }

    public int Index { get; }
    public string Name { get; }
    public string ModelPath { get; }
    public string DrawingPath { get; }
    public string SheetName { get; }
    public IReadOnlyList<string> SheetNames { get; }
    public bool DrawingExists { get; }
    public bool CanCreateDrawing { get; }
    public string DraftingStandard { get; }
    public string SheetTemplatePath { get; }
    public string SheetTemplateState { get; }
    public bool IsLoading { get; }
    public bool IsBusy { get; }
    public string StatusError { get; }
    public bool IsRepeated { get; }
    public bool IsSelected { get; }
    public IReadOnlyDictionary<string, string> Properties { get; }
    public IReadOnlyList<string> ModifiedProperties { get; }
}

/// <summary>
/// A null value is stored as an empty string, so a null cannot be told apart from a request to
/// write an empty value.
/// </summary>
public sealed class DrawingPropertyUpdate
{
    public DrawingPropertyUpdate(int row, string name, string value)
    {
        Row = row;
        Name = name ?? "";
        Value = value ?? "";
    }

    public int Row { get; }
    public string Name { get; }
    public string Value { get; }
}

/// <summary>
/// Pairs a count of updated cells with the issues for writes that were skipped; a null list becomes
/// empty, so no skips reads as Skipped.Count == 0.
/// </summary>
public sealed class DrawingsTableWriteResult
{
    public DrawingsTableWriteResult(int updatedCells, IReadOnlyList<DrawingWriteIssue> skipped)
    {
        UpdatedCells = updatedCells;
        Skipped = skipped ?? Array.Empty<DrawingWriteIssue>();
    }

    public int UpdatedCells { get; }
    public IReadOnlyList<DrawingWriteIssue> Skipped { get; }
}

public sealed class DrawingWriteIssue
{
    public DrawingWriteIssue(int row, string name, string reason)
    {
        Row = row;
        Name = name ?? "";
        Reason = reason ?? "";
    }

    public int Row { get; }
    public string Name { get; }
    public string Reason { get; }
}

/// <summary>
/// These are the commands IDrawingsTable.RunAsync accepts; SaveProperties is the zero value.
/// </summary>
public enum DrawingsTableCommand
{
    SaveProperties,
    DeleteAllProperties,
    ReplaceDraftingStandard,
    ReplaceSheetFormats,
    ReplaceTables,
    ExportPdf,
    CreateDrawings,
    ApplyCodes
}

/// <summary>
/// The counts are stored as given, so a result such as 3 processed of 5 total sits beside
/// IsSuccessful, the error lines and a message.
/// </summary>
public sealed class DrawingsCommandResult
{
    public DrawingsCommandResult(bool isSuccessful, int processedCount, int totalCount, IReadOnlyList<string> errors, string message)
    {
        IsSuccessful = isSuccessful;
        ProcessedCount = processedCount;
        TotalCount = totalCount;
        Errors = errors ?? Array.Empty<string>();
        Message = message ?? "";
    }

    public bool IsSuccessful { get; }
    public int ProcessedCount { get; }
    public int TotalCount { get; }
    public IReadOnlyList<string> Errors { get; }
    public string Message { get; }
}
