using System.Collections.Generic;
using System.IO;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// Outcome for one target of a save request. Exactly one of three buckets
    /// holds afterwards: saved, skipped (not saved, no error), or failed
    /// (Error set).
    /// </summary>
    internal sealed class DocumentSaveResult
    {
        public DocumentSaveResult()
        {
            Path     = "";
            Title    = "";
            Error    = "";
            Warnings = new List<string>();
        }

        public string Path { get; set; }

        public string Title { get; set; }

        public bool Saved { get; set; }

        public bool WasModified { get; set; }

        public bool ReadOnly { get; set; }

        public string Error { get; set; }

        public List<string> Warnings { get; private set; }

        /// <summary>
        /// Skipped and failed are both derived from `Saved` and `Error`. Setting `Error` while
        /// `Saved` is true makes the result count as saved only.
        /// </summary>
        public bool IsSkipped
        {
            get { return !Saved && Error.Length == 0; }
        }

        public bool IsFailed
        {
            get { return !Saved && Error.Length > 0; }
        }

        public string DisplayName
        {
            get
            {
                // Falls back to `Title` when there is no path, or the path ends in a separator,
                // for example an unsaved document.
                string fileName = Path.Length > 0 ? System.IO.Path.GetFileName(Path) : "";
                return fileName.Length > 0 ? fileName : Title;
            }
        }
    }
}
