using ralroto.Models.Export;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// Outcome for one input document of an export request. It ends in
    /// exactly one of three buckets - exported, skipped (`SkippedReason`
    /// set), or failed (`Error` set). `SizeBytes` is set for exports only.
    /// </summary>
    internal sealed class DocumentExportResult
    {
        public DocumentExportResult(string documentPath, ExportFileItem file)
        {
            // A null path is normalised to "" so that `DocumentPath` is never null.
            DocumentPath  = documentPath ?? "";
            File          = file;
            OutputPath    = "";
            SkippedReason = "";
            Error         = "";
        }

        public string DocumentPath { get; private set; }

        public ExportFileItem File { get; private set; }

        public string OutputPath { get; set; }

        public bool Exported { get; private set; }

        /// <summary>
        /// `IsSkipped` keys off this being non-empty.
        /// </summary>
        public string SkippedReason { get; set; }

        public string Error { get; private set; }

        public long SizeBytes { get; private set; }

        /// <summary>
        /// Set on entries that passed planning; skipped and failed entries
        /// keep this false.
        /// </summary>
        public bool IsPlanned { get; set; }

        /// <summary>
        /// Not exported and not failed, with a reason given.
        /// </summary>
        public bool IsSkipped
        {
            // A result with no reason, no error and no export, such as a fresh entry, counts in
            // none of the three buckets.
            get { return !Exported && Error.Length == 0 && SkippedReason.Length > 0; }
        }

        public bool IsFailed
        {
            get { return !Exported && Error.Length > 0; }
        }

        /// <summary>
        /// First error wins: a second report for the same file must not
        /// shadow the original cause.
        /// </summary>
        public void SetError(string error)
        {
            if (Error.Length == 0)
            {
                Error = error ?? "";
            }
        }

        /// <summary>
        /// This does not clear `Error`. `IsFailed` and `IsSkipped` both require not exported, so an
        /// export call still takes the result out of those buckets.
        /// </summary>
        public void SetExported(long sizeBytes)
        {
            Exported  = true;
            SizeBytes = sizeBytes;
        }
    }
}
