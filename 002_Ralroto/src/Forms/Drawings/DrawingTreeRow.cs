using ralroto.Models;

namespace ralroto.Forms.Drawings
{
    /// <summary>One row of the drawings table in tree mode.</summary>
    internal sealed class DrawingTreeRow : TreeRowLayout
    {
        public DrawingTreeRow(DrawingProcessingTableItem item, int level, bool isRepeated)
            : base(level, isRepeated)
        {
            Item = item;
        }

        public DrawingProcessingTableItem Item { get; }
    }
}
