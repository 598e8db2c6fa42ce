/*
 * Turns chat text into WPF FlowDocuments. GetDocument asks MarkdownParser for blocks and maps each
 * block kind to a styled Paragraph or Table. It converts each block's text through
 * MarkdownParser.GetInlines into Runs, Hyperlinks and LineBreaks. GetPlainDocument skips parsing
 * and only splits the text into lines, so markup characters stay visible. The fonts and frozen
 * brushes are static and shared by every document built here, and hyperlinks are opened through
 * one static RequestNavigate handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Renders parsed Markdown into flow documents for the chat preview.
    /// </summary>
    internal static class MarkdownFlowDocumentWriter
    {
        private const double BlockSpacing = 6;
        /// <summary>
        /// Left margin per list nesting level; GetListItemBlock multiplies it by Level + 1, so even
        /// top-level items are indented.
        /// </summary>
        private const double ListIndent = 18;
        private const double CodeFontSize = 12;
        /// <summary>
        /// A comma-separated family list, so WPF uses Consolas and falls back to Courier New where
        /// it is missing; used by both code blocks and inline code spans.
        /// </summary>
        private static readonly FontFamily CodeFont = new FontFamily("Consolas, Courier New");
        /// <summary>
        /// Shaded background shared by fenced code blocks and inline code spans.
        /// </summary>
        private static readonly Brush CodeBackground =
            CreateBrush(241, 245, 249);
        /// <summary>
        /// Colour for quote bars, horizontal rules and table grid lines.
        /// </summary>
        private static readonly Brush LineBrush =
            CreateBrush(203, 213, 225);
        private static readonly Brush LinkBrush =
            CreateBrush(37, 99, 235);

        /// <summary>
        /// Creates a document that renders a central subset of Markdown without displaying the raw syntax.
        /// </summary>
        public static FlowDocument GetDocument(string markdown)
        {
            FlowDocument document = CreateDocument();
            // Each parsed block becomes exactly one WPF Block; blank lines produce no block, so
            // spacing between blocks comes only from the margins set per kind.
            foreach (MarkdownBlock block in MarkdownParser.GetBlocks(markdown))
            {
                document.Blocks.Add(GetBlock(block));
            }

            return document;
        }

        /// <summary>
        /// Creates a document that preserves export text as ordinary text, including file paths.
        /// </summary>
        public static FlowDocument GetPlainDocument(string text)
        {
            FlowDocument document = CreateDocument();
            // No Markdown parsing happens here: asterisks, backticks and brackets stay literal,
            // and only line ends become LineBreak elements.
            document.Blocks.Add(CreateParagraph(GetTextInlines(text)));
            return document;
        }

        private static FlowDocument CreateDocument()
        {
            // Removes the FlowDocument's default page padding so text starts at the document edge.
            return new FlowDocument
            {
                PagePadding = new Thickness(0)
            };
        }

        private static Block GetBlock(MarkdownBlock block)
        {
            // Paragraph blocks, and any kind without a case here, fall to the default branch and
            // render as a plain paragraph with inline formatting.
            switch (block.Kind)
            {
                case MarkdownBlockKind.Heading:
                    return GetHeadingBlock(block);
                case MarkdownBlockKind.ListItem:
                    return GetListItemBlock(block);
                case MarkdownBlockKind.Code:
                    return GetCodeBlock(block);
                case MarkdownBlockKind.Quote:
                    return GetQuoteBlock(block);
                case MarkdownBlockKind.Rule:
                    return GetRuleBlock();
                case MarkdownBlockKind.Table:
                    return GetTableBlock(block);
                default:
                    return CreateParagraph(GetInlines(block.Text));
            }
        }

        private static Brush CreateBrush(byte red, byte green, byte blue)
        {
            SolidColorBrush brush =
                new SolidColorBrush(Color.FromRgb(red, green, blue));
            // Freezing makes the brush read-only, which lets the static instances be shared by all
            // documents and across threads.
            brush.Freeze();
            return brush;
        }

        private static Block GetHeadingBlock(MarkdownBlock block)
        {
            Paragraph result = CreateParagraph(GetInlines(block.Text));
            result.FontSize = GetHeadingFontSize(block.Level);
            result.FontWeight = FontWeights.SemiBold;
            result.Margin = new Thickness(0, 9, 0, 3);
            return result;
        }

        /// <summary>
        /// Level 1 (or lower) gives 18, level 2 gives 16, level 3 gives 14.5, and every deeper
        /// level 13.5; the parser only produces levels 1 to 6.
        /// </summary>
        private static double GetHeadingFontSize(int level)
        {
            if (level <= 1)
            {
                return 18;
            }

            if (level == 2)
            {
                return 16;
            }

            if (level == 3)
            {
                return 14.5;
            }

            return 13.5;
        }

        private static Block GetListItemBlock(MarkdownBlock block)
        {
            // The left margin grows by ListIndent per level: level 0 gets 18, level 2 gets 54. The
            // negative TextIndent pulls the first line, which carries the marker, 9 units left of
            // any wrapped lines so the marker hangs.
            Paragraph result = new Paragraph
            {
                Margin = new Thickness(
                    ListIndent * (block.Level + 1),
                    1,
                    0,
                    1),
                TextIndent = -9,
                Inlines = { new Run(GetListMarker(block) + " ") }
            };

            AddInlines(result.Inlines, GetInlines(block.Text));
            return result;
        }

        private static string GetListMarker(MarkdownBlock block)
        {
            // Number holds only the digits, so both "3." and "3)" in the source render as "3.";
            // items without digits get a bullet.
            if (block.Number.Length > 0)
            {
                return block.Number + ".";
            }

            return "•";
        }

        private static Block GetCodeBlock(MarkdownBlock block)
        {
            // Code text goes into a single Run without inline parsing, so Markdown markers inside
            // it stay literal.
            return new Paragraph(new Run(block.Text))
            {
                FontFamily = CodeFont,
                FontSize = CodeFontSize,
                Background = CodeBackground,
                Padding = new Thickness(6, 4, 6, 4),
                Margin = new Thickness(0, 6, 0, 6)
            };
        }

        private static Block GetQuoteBlock(MarkdownBlock block)
        {
            Paragraph result = CreateParagraph(GetInlines(block.Text));
            result.Margin = new Thickness(6, 3, 0, 3);
            result.Padding = new Thickness(6, 0, 0, 0);
            result.BorderBrush = LineBrush;
            result.BorderThickness = new Thickness(3, 0, 0, 0);
            result.Foreground = SystemColors.GrayTextBrush;
            return result;
        }

        private static Block GetRuleBlock()
        {
            // The rule is drawn as the top border of a paragraph holding one space; the font size
            // of 1 keeps the paragraph's own height close to zero.
            return new Paragraph(new Run(" "))
            {
                FontSize = 1,
                Margin = new Thickness(0, 6, 0, 6),
                BorderBrush = LineBrush,
                BorderThickness = new Thickness(0, 1, 0, 0)
            };
        }

        private static Block GetTableBlock(MarkdownBlock block)
        {
            // The column count is that of the widest row, so ragged rows are padded rather than
            // cut.
            int columnCount = GetTableColumnCount(block);
            Table table = new Table();
            table.CellSpacing = 0;
            table.Margin = new Thickness(0, 6, 0, 6);
            table.BorderBrush = LineBrush;
            // The table draws only its top and left edges and each cell only its right and bottom
            // edges, so with zero cell spacing every grid line is drawn once.
            table.BorderThickness = new Thickness(1, 1, 0, 0);

            for (int index = 0; index < columnCount; index++)
            {
                table.Columns.Add(new TableColumn());
            }

            TableRowGroup group = new TableRowGroup();
            for (int index = 0; index < block.TableRows.Count; index++)
            {
                // Only the first row, the Markdown header row, is bold; the delimiter row never
                // arrives here because the parser does not store it.
                group.Rows.Add(GetTableRow(
                    block.TableRows[index],
                    index == 0,
                    columnCount));
            }

            table.RowGroups.Add(group);
            return table;
        }

        private static int GetTableColumnCount(MarkdownBlock block)
        {
            int result = 0;
            foreach (List<string> row in block.TableRows)
            {
                result = System.Math.Max(result, row.Count);
            }

            return result;
        }

        private static TableRow GetTableRow(
            List<string> cells,
            bool isHeader,
            int columnCount)
        {
            TableRow result = new TableRow();
            // Rows shorter than columnCount get empty cells, e.g. a row ["a"] in a 3-column table
            // yields cells "a", "" and "".
            for (int index = 0; index < columnCount; index++)
            {
                result.Cells.Add(GetTableCell(
                    index < cells.Count ? cells[index] : "",
                    isHeader));
            }

            return result;
        }

        private static TableCell GetTableCell(string text, bool isHeader)
        {
            TableCell result = new TableCell(CreateParagraph(GetInlines(text)));
            result.BorderBrush = LineBrush;
            result.BorderThickness = new Thickness(0, 0, 1, 1);
            result.Padding = new Thickness(5, 3, 5, 3);
            if (isHeader)
            {
                result.FontWeight = FontWeights.SemiBold;
            }

            return result;
        }

        private static Paragraph CreateParagraph(List<Inline> inlines)
        {
            // Paragraphs get only a 3-unit bottom margin; block kinds that need other spacing
            // overwrite Margin afterwards.
            Paragraph result = new Paragraph
            {
                Margin = new Thickness(0, 0, 0, 3)
            };
            AddInlines(result.Inlines, inlines);
            return result;
        }

        private static void AddInlines(
            InlineCollection target,
            List<Inline> inlines)
        {
            foreach (Inline inline in inlines)
            {
                target.Add(inline);
            }
        }

        private static List<Inline> GetInlines(string text)
        {
            List<Inline> result = new List<Inline>();
            // One parser fragment may expand to several WPF inlines, because text fragments are
            // split at line breaks.
            foreach (MarkdownInline fragment in MarkdownParser.GetInlines(text))
            {
                AddInline(result, fragment);
            }

            return result;
        }

        private static void AddInline(
            List<Inline> inlines,
            MarkdownInline fragment)
        {
            // Code spans keep their text in one Run, so newlines inside them are not turned into
            // LineBreak elements.
            if (fragment.Kind == MarkdownInlineKind.Code)
            {
                inlines.Add(GetCodeInline(fragment.Text));
                return;
            }

            if (fragment.Kind == MarkdownInlineKind.Link)
            {
                AddLinkInline(inlines, fragment);
                return;
            }

            // Text, Bold, Italic and BoldItalic fragments are split into lines, and the style is
            // set on each resulting Run and LineBreak.
            foreach (Inline inline in GetTextInlines(fragment.Text))
            {
                inlines.Add(SetInlineStyle(inline, fragment.Kind));
            }
        }

        private static Inline GetCodeInline(string text)
        {
            return new Run(text)
            {
                FontFamily = CodeFont,
                FontSize = CodeFontSize,
                Background = CodeBackground
            };
        }

        private static void AddLinkInline(
            List<Inline> inlines,
            MarkdownInline fragment)
        {
            Uri address;
            if (!Uri.TryCreate(
                    fragment.Url,
                    UriKind.Absolute,
                    out address))
            {
                inlines.AddRange(GetTextInlines(fragment.Text));
                return;
            }

            inlines.Add(GetLinkInline(fragment.Text, address));
        }

        private static Inline GetLinkInline(string text, Uri address)
        {
            Hyperlink result = new Hyperlink();
            AddInlines(result.Inlines, GetTextInlines(text));
            result.NavigateUri = address;
            // The tooltip shows the full target because the visible text may be a different label.
            result.ToolTip = address.AbsoluteUri;
            result.Foreground = LinkBrush;
            result.Cursor = System.Windows.Input.Cursors.Hand;
            result.RequestNavigate += LinkInline_RequestNavigate;
            return result;
        }

        /// <summary>
        /// Opens links through the Windows default browser.
        /// </summary>
        private static void LinkInline_RequestNavigate(
            object sender,
            System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Marking the event handled stops it from being routed further once the link has been
            // passed to ExternalLinkService.
            e.Handled = true;
            ExternalLinkService.OpenUrl(e.Uri.AbsoluteUri);
        }

        private static Inline SetInlineStyle(
            Inline inline,
            MarkdownInlineKind kind)
        {
            // BoldItalic passes both checks and gets weight and style; Text passes neither and is
            // returned unchanged.
            if (kind == MarkdownInlineKind.Bold ||
                kind == MarkdownInlineKind.BoldItalic)
            {
                inline.FontWeight = FontWeights.Bold;
            }

            if (kind == MarkdownInlineKind.Italic ||
                kind == MarkdownInlineKind.BoldItalic)
            {
                inline.FontStyle = FontStyles.Italic;
            }

            return inline;
        }

        private static List<Inline> GetTextInlines(string text)
        {
            List<Inline> result = new List<Inline>();
            // Normalises \r\n and lone \r to \n first, so all three line-end styles split the same
            // way; null counts as empty and yields no inlines.
            string[] lines = (text ?? "")
                .Replace("\r\n", "\n")
                .Replace('\r', '\n')
                .Split('\n');

            for (int index = 0; index < lines.Length; index++)
            {
                // A LineBreak goes between every pair of lines while empty lines add no Run, so
                // "a\n\nb" yields Run, LineBreak, LineBreak, Run.
                if (index > 0)
                {
                    result.Add(new LineBreak());
                }

                if (lines[index].Length > 0)
                {
                    result.Add(new Run(lines[index]));
                }
            }

            return result;
        }
    }
}
