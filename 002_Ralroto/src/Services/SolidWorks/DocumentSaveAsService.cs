/*
 * Plain data holders: one names a document by type, title and path; the other reports a result
 * with its file path, previous path, copy and replacement flags, and a warning list that starts
 * empty.
 */
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks
{
    internal sealed class DocumentSaveAsTarget
    {
        public string DocumentType { get; set; }
        public string DocumentTitle { get; set; }
        public string DocumentPath { get; set; }
    }

    internal sealed class DocumentSaveAsReport
    {
        public DocumentSaveAsReport() { Warnings = new List<string>(); }
        public string DocumentType { get; set; }
        public string DocumentTitle { get; set; }
        public string FilePath { get; set; }
        public string PreviousPath { get; set; }
        public bool IsCopy { get; set; }
        public bool IsReplaced { get; set; }
        public List<string> Warnings { get; private set; }
    }
}
