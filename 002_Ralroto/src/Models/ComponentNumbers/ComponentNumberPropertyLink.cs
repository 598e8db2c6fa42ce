/*
 * Holds a model-side and a drawing-side property name, trimmed, with null read as empty. Each side
 * counts as linked only when its trimmed name is non-empty, so "  " means unlinked.
 */
namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberPropertyLink
    {
        public ComponentNumberPropertyLink(string modelPropertyName, string drawingPropertyName)
        {
            ModelPropertyName = (modelPropertyName ?? "").Trim();
            DrawingPropertyName = (drawingPropertyName ?? "").Trim();
        }

        public string ModelPropertyName { get; private set; }
        public string DrawingPropertyName { get; private set; }

        public bool IsModelLinked
        {
            get { return ModelPropertyName.Length > 0; }
        }

        public bool IsDrawingLinked
        {
            get { return DrawingPropertyName.Length > 0; }
        }
    }
}
