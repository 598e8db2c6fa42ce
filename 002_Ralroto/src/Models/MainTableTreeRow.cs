/*
 * Attaches a loaded model to a tree layout row; Model is settable so updates can replace it.
 */
namespace ralroto.Models
{
    internal sealed class MainTableTreeRow : TreeRowLayout
    {
        public MainTableTreeRow(SWModelsData model, int level, bool isRepeated)
            : base(level, isRepeated)
        {
            Model = model;
        }

        public SWModelsData Model { get; set; }
    }
}
