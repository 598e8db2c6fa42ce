using System.Collections.Generic;

namespace ralroto.Models
{
    /// <summary>
    /// Row-level tree layout state. Level is fixed at construction; the rest is filled in
    /// afterwards. SubtreeStart and SubtreeEnd are -1 until set, and a row counts as a
    /// last sibling until told otherwise.
    /// </summary>
    internal abstract class TreeRowLayout
    {
        protected TreeRowLayout(int level, bool isRepeated)
        {
            Level = level;
            IsRepeated = isRepeated;
            IsLastSibling = true;
            NodePath = "";
            SubtreeStart = -1;
            SubtreeEnd = -1;
            GuideLevels = new List<int>();
        }

        public int Level { get; }
        public bool IsRepeated { get; set; }
        public string NodePath { get; set; } // RALROTO's own File/Path; never the cached SWModelsData.path.
        public bool HasChildren { get; set; }
        public int SubtreeStart { get; set; }
        public int SubtreeEnd { get; set; }
        public bool IsCollapsed { get; set; }
        public bool IsLastSibling { get; set; }
        public List<int> GuideLevels { get; }
    }
}
