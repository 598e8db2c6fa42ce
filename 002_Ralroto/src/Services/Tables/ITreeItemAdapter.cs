using ralroto.Models;

namespace ralroto.Services.Tables
{
    // Describes how one adapted item maps to table files and structural nodes.
    internal interface ITreeItemAdapter<TItem, TRow>
        where TRow : TreeRowLayout
    {
        // Normalizes a model or drawing path for comparison with repeated structural paths.
        string GetFileKey(TItem item);

        // Indicates whether the item owns child entries.
        bool IsAssembly(TItem item);

        // Uses the structural selection path so identical files can appear in multiple locations.
        string GetItemKey(TItem item);

        // Keeps row construction consistent across model and drawing workflows.
        TRow CreateRow(TItem item, int level, bool isRepeated);
    }
}
