/*
 * Holds parsed markdown as blocks and as inline runs. MarkdownBlock starts with empty strings and
 * an empty table, so readers never see null. MarkdownInline is immutable and turns null text or a
 * null URL into "".
 */
using System.Collections.Generic;

namespace ralroto.Models.Chat
{
    public sealed class MarkdownBlock
    {
        public MarkdownBlock()
        {
            Number = "";
            Text = "";
            TableRows = new List<List<string>>();
        }

        public MarkdownBlockKind Kind { get; set; }

        public int Level { get; set; }

        public string Number { get; set; }

        public string Text { get; set; }

        public List<List<string>> TableRows { get; set; }
    }

    public sealed class MarkdownInline
    {
        /// <summary>
        /// A plain inline run with no link gets an empty URL.
        /// </summary>
        public MarkdownInline(MarkdownInlineKind kind, string text) : this(kind, text, "")
        {
        }

        public MarkdownInline(MarkdownInlineKind kind, string text, string url)
        {
            Kind = kind;
            Text = text ?? "";
            Url = url ?? "";
        }

        public MarkdownInlineKind Kind { get; }

        public string Text { get; }

        public string Url { get; }
    }
}
