/*
 * Holds the outcome of one standard-product model generation: a status plus optional text and
 * flags, all fixed at construction because every setter is private and only the constructor
 * assigns them.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class StandardProductModelGenerationResult
    {
        public StandardProductModelGenerationResult(
            StandardProductModelGenerationStatus status,
            string diagnosticMessage = "",
            string suggestedFileName = "",
            string savedFilePath = "",
            StandardProductBuildTarget buildTarget = StandardProductBuildTarget.Unknown,
            bool isNewPart = false,
            bool isExtruded = false,
            bool saveDialogOpened = false,
            bool isProfile = false)
        {
            Status = status;
            // Null strings are stored as empty strings, so DiagnosticMessage, SuggestedFileName
            // and SavedFilePath can be read without null checks.
            DiagnosticMessage = diagnosticMessage ?? "";
            SuggestedFileName = suggestedFileName ?? "";
            SavedFilePath = savedFilePath ?? "";
            BuildTarget = buildTarget;
            IsNewPart = isNewPart;
            IsExtruded = isExtruded;
            SaveDialogOpened = saveDialogOpened;
            IsProfile = isProfile;
        }

        public StandardProductModelGenerationStatus Status { get; private set; }

        public string DiagnosticMessage { get; private set; }

        public string SuggestedFileName { get; private set; }

        public string SavedFilePath { get; private set; }

        // Whether the result ended up being written to disk.
        public bool IsSaved
        {
            // A path of only whitespace, such as "  ", counts as not saved, the same as an empty
            // path.
            get { return !string.IsNullOrWhiteSpace(SavedFilePath); }
        }

        public StandardProductBuildTarget BuildTarget { get; private set; }

        public bool IsNewPart { get; private set; }

        public bool IsExtruded { get; private set; }

        public bool SaveDialogOpened { get; private set; }

        public bool IsProfile { get; private set; }
    }
}
