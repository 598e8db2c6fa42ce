/*
 * Holds the vertical placement of one graph branch: where its card starts, where its children
 * start, and its total height.
 */
using System.Windows;

namespace ralroto.Forms.FileExplorer
{
    internal sealed class FileGraphBranchLayout
    {
        internal double CardTop { get; set; }
        internal double ChildrenTop { get; set; }
        internal double Height { get; set; }
    }
}
