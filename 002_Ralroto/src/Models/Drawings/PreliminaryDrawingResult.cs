/*
 * Records the outcome of each model as a result carrying a status string, and a batch object that
 * tallies those results. Status is compared with exact, case-sensitive strings "created", "failed"
 * and "skipped", so any other spelling is counted in none of the tallies. The factory methods turn
 * null text into empty strings and leave SheetFormat, Complexity, ViewCount and BomInserted at
 * their default values.
 */
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    /// <summary>
    /// Result for one model in a preliminary drawing batch.
    /// </summary>
    internal sealed class PreliminaryDrawingResult
    {
        public string ModelPath { get; set; }
        public string DrawingPath { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public DrawingSheetFormat SheetFormat { get; set; }
        public int Complexity { get; set; }
        public int ViewCount { get; set; }
        public bool BomInserted { get; set; }

        /// <summary>
        /// A failed result always has an empty DrawingPath, whatever the caller knew about the
        /// target file.
        /// </summary>
        public static PreliminaryDrawingResult CreateFailed(string modelPath, string message)
        {
            return new PreliminaryDrawingResult
            {
                ModelPath = modelPath ?? "",
                DrawingPath = "",
                Status = "failed",
                Message = message ?? ""
            };
        }

        public static PreliminaryDrawingResult CreateSkipped(string modelPath, string drawingPath, string message)
        {
            return new PreliminaryDrawingResult
            {
                ModelPath = modelPath ?? "",
                DrawingPath = drawingPath ?? "",
                Status = "skipped",
                Message = message ?? ""
            };
        }
    }

    internal sealed class PreliminaryDrawingBatchResult
    {
        public PreliminaryDrawingBatchResult()
        {
            Results = new List<PreliminaryDrawingResult>();
        }

        public List<PreliminaryDrawingResult> Results { get; private set; }

        /// <summary>
        /// Each count rescans Results on every read, so for statuses created, failed, created
        /// CreatedCount is 2, FailedCount 1 and SkippedCount 0.
        /// </summary>
        public int CreatedCount
        {
            get { return CountStatus("created"); }
        }

        public int FailedCount
        {
            get { return CountStatus("failed"); }
        }

        public int SkippedCount
        {
            get { return CountStatus("skipped"); }
        }

        /// <summary>
        /// Returns a new list in Results order; a created result whose DrawingPath was never set
        /// adds null.
        /// </summary>
        public List<string> GetCreatedPaths()
        {
            List<string> paths = new List<string>();

            foreach (PreliminaryDrawingResult result in Results)
            {
                if (result.Status == "created")
                {
                    paths.Add(result.DrawingPath);
                }
            }

            return paths;
        }

        private int CountStatus(string status)
        {
            int count = 0;

            foreach (PreliminaryDrawingResult result in Results)
            {
                if (result.Status == status) count++;
            }

            return count;
        }
    }
}
