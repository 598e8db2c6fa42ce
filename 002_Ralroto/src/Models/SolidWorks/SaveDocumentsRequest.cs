using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks
{
    /// <summary>
    /// Args for `solidworks_save_documents`, validated up front into one
    /// request.
    ///
    /// Invariants (enforced by `TryCreate`, which tools rely on):
    ///   - Path-string invariants belong to `SolidWorksDocumentPathList` (absolute, one of the three SolidWorks
    ///     extensions, no duplicates).
    ///   - `DocumentPaths` is empty when the default scope applies (the active
    ///     document); `IsActiveDocument` is the matching predicate.
    ///   - `OnlyIfModified` defaults to true when `only_if_modified` is omitted.
    /// </summary>
    internal sealed class SaveDocumentsRequest
    {
        private SaveDocumentsRequest()
        {
            DocumentPaths  = new List<string>();
            // Defaults to true so that omitting `only_if_modified` skips unmodified documents.
            // Only an explicit false forces the save.
            OnlyIfModified = true;
        }

        public List<string> DocumentPaths { get; private set; }

        public bool OnlyIfModified { get; private set; }

        public bool IsActiveDocument
        {
            get { return DocumentPaths.Count == 0; }
        }

        public static bool TryCreate(
            Dictionary<string, object> data,
            out SaveDocumentsRequest request,
            out string error)
        {
            request = null;

            List<string> documentPaths;
            // The path list is the only part that can fail. On failure `request` stays null.
            if (!SolidWorksDocumentPathList.TryRead(data, out documentPaths, out error))
            {
                return false;
            }

            request = new SaveDocumentsRequest
            {
                DocumentPaths  = documentPaths,
                OnlyIfModified = JsonObjectReader.GetNullableBool(data, "only_if_modified") ?? true
            };
            return true;
        }
    }
}
