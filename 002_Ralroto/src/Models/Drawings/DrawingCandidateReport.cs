/*
 * Groups path strings for one assembly path into four lists. The constructor creates every list,
 * so readers can iterate without null checks, and the private setters keep each list instance
 * fixed while callers fill it.
 */
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingCandidateReport
    {
        public DrawingCandidateReport()
        {
            Candidates = new List<string>();
            ExistingDrawings = new List<string>();
            StandardModels = new List<string>();
            IgnoredModels = new List<string>();
        }

        public string AssemblyPath { get; set; }
        public List<string> Candidates { get; private set; }
        public List<string> ExistingDrawings { get; private set; }
        public List<string> StandardModels { get; private set; }
        public List<string> IgnoredModels { get; private set; }
    }
}
