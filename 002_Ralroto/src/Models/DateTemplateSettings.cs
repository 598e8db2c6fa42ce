/*
 * Pairs a date template with its example, turning nulls into empty strings. Validity depends only
 * on the example being non-empty.
 */
namespace ralroto.Models
{
    public sealed class DateTemplateSettings
    {
        public DateTemplateSettings(string template, string example)
        {
            Template = template ?? "";
            Example = example ?? "";
        }

        public string Template { get; }
        public string Example { get; }
        public bool IsValid { get { return Example.Length > 0; } }
    }
}
