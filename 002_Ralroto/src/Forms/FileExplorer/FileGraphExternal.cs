/*
 * Describes one drawn link target: its path, its rectangle, whether it is external or missing, and
 * the height its path text takes.
 */
using System.Windows;

namespace ralroto.Forms.FileExplorer
{
    internal sealed class FileGraphExternal
    {
        internal string Path { get; set; }
        internal Rect Bounds { get; set; }
        internal bool IsExternal { get; set; }
        internal bool IsMissing { get; set; }
        internal double PathTextHeight { get; set; }
    }
}
