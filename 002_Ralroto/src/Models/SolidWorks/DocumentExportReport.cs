/*
 * Collects the per-document outcomes of one export request and counts them by bucket on demand.
 * Every count is recomputed from `Results` on each read, so it reflects entries added or changed
 * after construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// `Warnings` collects request-level notices in order, never outcomes.
    /// </summary>
    internal sealed class DocumentExportReport
    {
        public DocumentExportReport()
        {
            Results  = new List<DocumentExportResult>();
            Warnings = new List<string>();
        }

        public List<DocumentExportResult> Results { get; private set; }

        public List<string> Warnings { get; private set; }

        /// <summary>
        /// A planned entry that has not been exported yet has no error and no skip reason, so it
        /// falls in none of the three counts. Their sum can therefore be below `Results.Count`.
        /// </summary>
        public int ExportedCount
        {
            get { return Results.Count(delegate(DocumentExportResult result) { return result.Exported; }); }
        }

        public int SkippedCount
        {
            get { return Results.Count(delegate(DocumentExportResult result) { return result.IsSkipped; }); }
        }

        public int FailedCount
        {
            get { return Results.Count(delegate(DocumentExportResult result) { return result.IsFailed; }); }
        }

        public List<DocumentExportResult> GetPlannedResults()
        {
            return Results.Where(delegate(DocumentExportResult result) { return result.IsPlanned; }).ToList();
        }
    }
}
