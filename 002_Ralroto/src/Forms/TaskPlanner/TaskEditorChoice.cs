/*
 * Immutable choice pairing an optional id and a code with text, which ToString returns for
 * display.
 */
namespace ralroto.Forms.TaskPlanner
{
    public sealed class TaskEditorChoice
    {
        internal TaskEditorChoice(int? id, string code, string text)
        {
            Id = id;
            Code = code;
            // Null text becomes empty, so ToString never returns null.
            Text = text ?? "";
        }

        public int? Id { get; }
        public string Code { get; }
        public string Text { get; }

        public override string ToString()
        {
            return Text;
        }
    }
}
