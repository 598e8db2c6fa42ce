/*
 * Defines immutable result objects for main-table operations: row selection, filling, saving and
 * column visibility changes. Each is created through static factories that replace null lists and
 * strings with empty ones. FillCounters is the mutable accumulator a fill pass increments, and
 * MainTableFillResult.Applied copies its two totals at the moment of the call.
 * MainTableColumnState describes one column and is shared by the fill and visibility results.
 * ModelLoadLimitResult records how many model files were allowed against how many were requested.
 */
using System.Collections.Generic;

namespace ralroto.Models
{
    /// <summary>
    /// Reports which requested rows were selected and which were unknown. A failure always carries
    /// empty lists, so callers can iterate without checking IsSuccessful first.
    /// </summary>
    public sealed class MainTableSelectionResult
    {
        public bool IsSuccessful { get; private set; }
        public string ErrorMessage { get; private set; }
        public List<int> SelectedRows { get; private set; }
        public List<int> UnknownRows { get; private set; }

        public static MainTableSelectionResult Success(List<int> selectedRows, List<int> unknownRows)
        {
            return new MainTableSelectionResult
            {
                IsSuccessful = true,
                ErrorMessage = "",
                SelectedRows = selectedRows ?? new List<int>(),
                UnknownRows = unknownRows ?? new List<int>()
            };
        }

        public static MainTableSelectionResult Failed(string message)
        {
            return new MainTableSelectionResult
            {
                IsSuccessful = false,
                ErrorMessage = message ?? "",
                SelectedRows = new List<int>(),
                UnknownRows = new List<int>()
            };
        }
    }

    /// <summary>
    /// Counters incremented during a fill. Only the two Mark methods change them, each adding
    /// exactly one.
    /// </summary>
    public sealed class FillCounters
    {
        public int UpdatedCells { get; private set; }
        public int SkippedRows { get; private set; }

        public void MarkUpdated() { UpdatedCells++; }
        public void MarkSkipped() { SkippedRows++; }
    }

    public sealed class MainTableFillResult
    {
        public bool IsApplied { get; private set; }
        public string Reason { get; private set; }
        public int SelectedRowCount { get; private set; }
        public int UpdatedCells { get; private set; }
        public int SkippedRows { get; private set; }
        public List<MainTableColumnState> Columns { get; private set; }

        /// <summary>
        /// Copies the counters' current totals, so later MarkUpdated or MarkSkipped calls do not
        /// change this result. A null counters object yields zero updated cells and zero skipped
        /// rows.
        /// </summary>
        public static MainTableFillResult Applied(int selectedRowCount, FillCounters counters, List<MainTableColumnState> columns)
        {
            return new MainTableFillResult
            {
                IsApplied = true,
                Reason = "",
                SelectedRowCount = selectedRowCount,
                UpdatedCells = counters == null ? 0 : counters.UpdatedCells,
                SkippedRows = counters == null ? 0 : counters.SkippedRows,
                Columns = columns ?? new List<MainTableColumnState>()
            };
        }

        /// <summary>
        /// Leaves SelectedRowCount, UpdatedCells and SkippedRows at zero but still returns the
        /// column list, so the caller can show the current column state.
        /// </summary>
        public static MainTableFillResult NotApplied(string reason, List<MainTableColumnState> columns)
        {
            return new MainTableFillResult
            {
                IsApplied = false,
                Reason = reason ?? "",
                Columns = columns ?? new List<MainTableColumnState>()
            };
        }
    }

    /// <summary>
    /// Distinguishes three outcomes: Applied with a saved row count, NotApplied with a reason, and
    /// Failed with an error message. Both non-applied forms report zero saved rows.
    /// </summary>
    public sealed class MainTableSaveResult
    {
        public bool IsApplied { get; private set; }
        public string Reason { get; private set; }
        public string ErrorMessage { get; private set; }
        public int SavedRowCount { get; private set; }

        public static MainTableSaveResult Applied(int savedRowCount)
        {
            return new MainTableSaveResult
            {
                IsApplied = true,
                Reason = "",
                ErrorMessage = "",
                SavedRowCount = savedRowCount
            };
        }

        public static MainTableSaveResult NotApplied(string reason)
        {
            return new MainTableSaveResult
            {
                IsApplied = false,
                Reason = reason ?? "",
                ErrorMessage = ""
            };
        }

        public static MainTableSaveResult Failed(string message)
        {
            return new MainTableSaveResult
            {
                IsApplied = false,
                Reason = "",
                ErrorMessage = message ?? ""
            };
        }
    }

    /// <summary>
    /// Immutable description of one table column, including its visibility and whether it is an
    /// additional property column. A null name or title becomes an empty string.
    /// </summary>
    public sealed class MainTableColumnState
    {
        public MainTableColumnState(int index, string name, string title, bool isVisible, bool isAdditionalProperty)
        {
            Index = index;
            Name = name ?? "";
            Title = title ?? "";
            IsVisible = isVisible;
            IsAdditionalProperty = isAdditionalProperty;
        }

        public int Index { get; }

        public string Name { get; }

        public string Title { get; }

        public bool IsVisible { get; }

        public bool IsAdditionalProperty { get; }
    }

    /// <summary>
    /// Requested visibility for a column identified by name; a null name becomes an empty string.
    /// </summary>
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

    /// <summary>
    /// Result of applying visibility updates. On success it holds the resulting columns plus the
    /// names that matched no column; on failure both lists are empty.
    /// </summary>
    public sealed class ColumnsVisibilityResult
    {
        public bool IsSuccessful { get; private set; }
        public string ErrorMessage { get; private set; }
        public List<MainTableColumnState> Columns { get; private set; }
        public List<string> UnknownColumns { get; private set; }

        public static ColumnsVisibilityResult Success(List<MainTableColumnState> columns, List<string> unknownColumns)
        {
            return new ColumnsVisibilityResult
            {
                IsSuccessful = true,
                ErrorMessage = "",
                Columns = columns ?? new List<MainTableColumnState>(),
                UnknownColumns = unknownColumns ?? new List<string>()
            };
        }

        public static ColumnsVisibilityResult Failed(string message)
        {
            return new ColumnsVisibilityResult
            {
                IsSuccessful = false,
                ErrorMessage = message ?? "",
                Columns = new List<MainTableColumnState>(),
                UnknownColumns = new List<string>()
            };
        }
    }

    internal sealed class ModelLoadLimitResult
    {
        public ModelLoadLimitResult(string[] allowedFiles, int requestedModelCount, int? modelLimit)
        {
            AllowedFiles = allowedFiles ?? new string[0];
            // Negative request counts are clamped to zero, so IsLimited always compares against a
            // non-negative number.
            RequestedModelCount = System.Math.Max(0, requestedModelCount);
            ModelLimit = modelLimit;
        }

        public string[] AllowedFiles { get; private set; }
        public int RequestedModelCount { get; private set; }
        public int? ModelLimit { get; private set; }
        /// <summary>
        /// True when fewer files were allowed than requested. For example, 3 allowed of 5 requested
        /// is limited, while 5 of 5 is not. ModelLimit is stored but plays no part in this check.
        /// </summary>
        public bool IsLimited { get { return AllowedFiles.Length < RequestedModelCount; } }
    }
}
