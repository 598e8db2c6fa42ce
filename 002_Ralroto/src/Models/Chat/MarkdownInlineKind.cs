/*
 * Inline Markdown span kinds, with bold and italic combined as a single kind.
 */
namespace ralroto.Models.Chat;

public enum MarkdownInlineKind
{
    Text,
    Bold,
    Italic,
    BoldItalic,
    Code,
    Link
}
