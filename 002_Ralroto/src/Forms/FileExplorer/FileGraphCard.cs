/*
 * Mutable record for one folder card in the file graph: the folder, the card and header
 * rectangles, the file rows, the collapse flags and the file and subfolder counts. FileGraphRow
 * pairs each file with its own rectangle inside the card.
 */
using System.Collections.Generic;
using System.Windows;
using ralroto.Models.FileExplorer;

namespace ralroto.Forms.FileExplorer
{
    internal sealed class FileGraphCard
    {
        internal FileGraphFolder Folder { get; set; }
        internal Rect Bounds { get; set; }
        internal Rect Header { get; set; }
        /// <summary>
        /// The list is created once and has no setter, so callers add rows to it or clear it rather
        /// than replace it.
        /// </summary>
        internal List<FileGraphRow> Rows { get; } = new List<FileGraphRow>();
        internal bool IsCollapsed { get; set; }
        internal bool AreSubfoldersCollapsed { get; set; }
        internal int CollapsedSubfolderCount { get; set; }
        internal int TotalFiles { get; set; }
        internal int UnlinkedFiles { get; set; }
        internal int ChildFolders { get; set; }
    }

    internal sealed class FileGraphRow
    {
        internal FileGraphFile File { get; set; }
        internal Rect Bounds { get; set; }
    }
}
