/*
 * Gathers the save outcomes of one request and merges each result's warnings into one report-level
 * list. Each warning is prefixed with its document's display name so a reader can tell which
 * document raised it.
 */
using System.Collections.Generic;

namespace ralroto.Models.SolidWorks
{
    internal sealed class DocumentSaveReport
    {
        public DocumentSaveReport()
        {
            Results  = new List<DocumentSaveResult>();
            Warnings = new List<string>();
        }

        public List<DocumentSaveResult> Results { get; private set; }

        public List<string> Warnings { get; private set; }

        /// <summary>
        /// `DocumentSaveResult` treats any result that is not saved and has no error as skipped.
        /// Every entry therefore lands in exactly one of the three counts, and the counts add up to
        /// `Results.Count`.
        /// </summary>
        public int SavedCount
        {
            get { return Results.FindAll(delegate(DocumentSaveResult result) { return result.Saved; }).Count; }
        }

        public int SkippedCount
        {
            get { return Results.FindAll(delegate(DocumentSaveResult result) { return result.IsSkipped; }).Count; }
        }

        public int FailedCount
        {
            get { return Results.FindAll(delegate(DocumentSaveResult result) { return result.IsFailed; }).Count; }
        }

        /// <summary>
        /// Appends `result` and copies each of its warnings, prefixed with
        /// the document's display name.
        /// </summary>
        public void Add(DocumentSaveResult result)
        {
            Results.Add(result);
            foreach (string warning in result.Warnings)
            {
                // `DisplayName` is the file name of `Path`, or `Title` when `Path` is empty; e.g.
                // a path ending in `b.sldprt` gives "b.sldprt: " before the warning text.
                Warnings.Add(result.DisplayName + ": " + warning);
            }
        }
    }
}
