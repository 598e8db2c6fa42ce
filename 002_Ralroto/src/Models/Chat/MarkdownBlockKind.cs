/*
 * Block-level Markdown element kinds, such as paragraphs, headings and tables.
 */
namespace ralroto.Models.Chat;

public enum MarkdownBlockKind
{
    Paragraph,
    Heading,
    ListItem,
    Code,
    Quote,
    Rule,
    Table
}
