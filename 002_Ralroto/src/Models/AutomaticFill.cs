using System.Collections.Generic;

namespace ralroto.Models
{
    /// <summary>One main-table cell an automatic fill is asked to compute.</summary>
    public sealed class AutomaticFillCell
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public string Rule { get; set; } = "";
        public string CurrentValue { get; set; } = "";
        public bool IsCalculationEnabled { get; set; } = true;
        public bool OverwriteExisting { get; set; } = true;
        public SWModelsData Model { get; set; }
    }

    /// <summary>
    /// Values an automatic fill computed, the cells it could not fill (Issues), the cells it
    /// refused to fill so SolidWorks shows no wrong value (Refusals), and the counts it skipped.
    /// </summary>
    public sealed class AutomaticFillResult
    {
        public List<CellUpdate> Updates { get; } = new List<CellUpdate>();
        public List<CellWriteIssue> Issues { get; } = new List<CellWriteIssue>();
        public List<CellWriteIssue> Refusals { get; } = new List<CellWriteIssue>();
        public int SkippedCells { get; set; }
        public int UnconfiguredCells { get; set; }
    }
}
