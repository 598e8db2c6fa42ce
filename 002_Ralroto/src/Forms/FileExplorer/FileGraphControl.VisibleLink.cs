/*
 * Carries one link's source and target rectangles, state flags and per-direction counts as
 * settable properties, with no logic beyond summing those counts.
 */
using System.Windows;

namespace ralroto.Forms.FileExplorer
{
    internal sealed class FileGraphVisibleLink
    {
        internal Rect Source { get; set; }
        internal Rect Target { get; set; }
        internal bool IsExternal { get; set; }
        internal bool IsUnscanned { get; set; }
        internal bool IsMissing { get; set; }
        internal bool IsSelected { get; set; }
        internal int ForwardCount { get; set; }
        internal int ReverseCount { get; set; }

        /// <summary>
        /// For example, 2 forward plus 1 reverse gives 3.
        /// </summary>
        internal int Count => ForwardCount + ReverseCount;
    }
}
