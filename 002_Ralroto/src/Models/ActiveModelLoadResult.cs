/*
 * Carries the outcome of loading the active model as an immutable value built by one of two
 * factories. Success fills the path, file name, document type and row count, while Fail fills only
 * the message. All string properties come out non-null, so callers can display them without null
 * checks.
 */
using System.IO;

namespace ralroto.Models
{
    public sealed class ActiveModelLoadResult
    {
        public bool IsSuccessful { get; private set; }
        public string ErrorMessage { get; private set; }
        public string FilePath { get; private set; }
        public string FileName { get; private set; }
        public string DocumentType { get; private set; }
        public int RowsLoaded { get; private set; }

        /// <summary>
        /// FileName is taken from the null-coalesced path, so a null path gives an empty name
        /// rather than an exception.
        /// </summary>
        public static ActiveModelLoadResult Success(string filePath, string documentType, int rowsLoaded)
        {
            return new ActiveModelLoadResult
            {
                IsSuccessful = true,
                ErrorMessage = "",
                FilePath = filePath ?? "",
                FileName = Path.GetFileName(filePath ?? ""),
                DocumentType = documentType ?? "",
                RowsLoaded = rowsLoaded
            };
        }

        /// <summary>
        /// A null, empty or whitespace-only message is replaced by a generic default text, so a
        /// failure never reports a blank error.
        /// </summary>
        public static ActiveModelLoadResult Fail(string errorMessage)
        {
            return new ActiveModelLoadResult
            {
                IsSuccessful = false,
                ErrorMessage = string.IsNullOrWhiteSpace(errorMessage) ? "Failed to load the active model." : errorMessage,
                FilePath = "",
                FileName = "",
                DocumentType = "",
                RowsLoaded = 0
            };
        }
    }
}
