/*
 * Holds the file paths and draft text handed to the planner. GetFilePaths cleans up the list, and
 * IsEmpty tells whether anything is left to share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// A request to share local files and a draft message text with the planner.
    /// </summary>
    internal sealed class TaskPlannerShareRequest
    {
        public TaskPlannerShareRequest()
        {
        }

        public TaskPlannerShareRequest(IEnumerable<string> filePaths, string draftText)
        {
            // The sequence is copied into a list here, so later changes to the source do not
            // affect the request.
            FilePaths = (filePaths ?? Enumerable.Empty<string>()).ToList();
            DraftText = draftText ?? "";
        }

        public IReadOnlyList<string> FilePaths { get; set; } = new string[0];
        public string DraftText { get; set; } = "";

        public IReadOnlyList<string> GetFilePaths()
        {
            // Blank paths are dropped and paths differing only in case are merged, keeping the
            // first; for example, C:\a.txt and c:\A.TXT give one entry. A null FilePaths counts as
            // empty.
            return (FilePaths ?? new string[0])
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// True only when no usable path remains and the text is blank.
        /// </summary>
        public bool IsEmpty => GetFilePaths().Count == 0 && string.IsNullOrWhiteSpace(DraftText);
    }
}
