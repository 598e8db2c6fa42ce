/*
 * Turns chat text into a flat list of MarkdownBlock objects and splits a block's text into
 * MarkdownInline fragments; the writer calls GetBlocks first and then GetInlines on each block's
 * text. GetBlocks walks the lines once, and each Add…Block helper consumes one or more lines and
 * returns the index of the next unread line. AddBlock tries block kinds in a fixed order, and a
 * line that matches none of them becomes part of a paragraph. GetInlines scans characters left to
 * right, trying links first and then code and emphasis markers, and leaves unmatched syntax in the
 * output as literal text. No nesting is built: list items, quotes and emphasis all produce flat
 * fragments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Parses a supported, safe Markdown subset for the chat preview.
    /// </summary>
    internal static class MarkdownParser
    {
        /// <summary>
        /// A line opens or closes a code block when, after leading whitespace, it starts with these
        /// three backticks; anything after them on that line is ignored.
        /// </summary>
        private const string CodeFence = "```";
        /// <summary>
        /// Two leading whitespace characters make one list nesting level; a tab counts as a single
        /// character.
        /// </summary>
        private const int ListIndentSize = 2;
        /// <summary>
        /// Deeper indentation is clamped to this level.
        /// </summary>
        private const int MaxListLevel = 4;
        private const int MaxHeadingLevel = 6;
        /// <summary>
        /// Tried in this order at each position: code first, then longer emphasis markers before
        /// shorter ones, so "**" is never read as two italic markers and "***" is not read as bold.
        /// </summary>
        private static readonly InlineMarker[] InlineMarkers =
        {
            new InlineMarker("`", MarkdownInlineKind.Code),
            new InlineMarker("***", MarkdownInlineKind.BoldItalic),
            new InlineMarker("**", MarkdownInlineKind.Bold),
            new InlineMarker("*", MarkdownInlineKind.Italic)
        };
        /// <summary>
        /// Prefixes recognised for bare links and required for [text](url) targets; matching
        /// ignores case.
        /// </summary>
        private static readonly string[] LinkPrefixes =
        {
            "https://",
            "http://",
            "www.",
            "mailto:"
        };
        /// <summary>
        /// Characters that, besides whitespace, end a bare link, so brackets, pipes and emphasis
        /// syntax around a URL stay outside it.
        /// </summary>
        private static readonly char[] LinkBoundarySymbols =
        {
            '<',
            '>',
            '"',
            '`',
            '|',
            '(',
            ')',
            '[',
            ']',
            '{',
            '}',
            '*'
        };
        /// <summary>
        /// Punctuation trimmed from the end of a bare link, so a sentence ending in a URL does not
        /// pull its full stop into the address.
        /// </summary>
        private static readonly char[] LinkTrailingSymbols =
        {
            '.',
            ',',
            ';',
            ':',
            '!',
            '?'
        };

        /// <summary>
        /// Groups lines into blocks and keeps malformed Markdown readable as ordinary text.
        /// </summary>
        public static List<MarkdownBlock> GetBlocks(string text)
        {
            List<MarkdownBlock> result = new List<MarkdownBlock>();
            string[] lines = GetLines(text);
            int index = 0;
            // Every AddBlock branch returns an index greater than the one passed in, so the loop
            // always advances and ends.
            while (index < lines.Length)
            {
                index = AddBlock(result, lines, index);
            }

            return result;
        }

        private static string[] GetLines(string text)
        {
            // Line ends are normalised so \r\n and lone \r split like \n; null gives one empty
            // line and therefore no blocks.
            string normalized = (text ?? "")
                .Replace("\r\n", "\n")
                .Replace('\r', '\n');
            return normalized.Split('\n');
        }

        private static int AddBlock(
            List<MarkdownBlock> blocks,
            string[] lines,
            int index)
        {
            string line = lines[index];
            // Blank lines only separate blocks; they never produce one.
            if (line.Trim().Length == 0)
            {
                return index + 1;
            }

            // Order matters: fences come first so "```" is never read as text, and rules come
            // before lists and paragraphs, so "***" and "---" become rules while "* * *" fails
            // IsRule because of its spaces and becomes a list item.
            if (IsCodeFence(line))
            {
                return AddCodeBlock(blocks, lines, index);
            }

            if (IsRule(line))
            {
                blocks.Add(CreateBlock(MarkdownBlockKind.Rule, ""));
                return index + 1;
            }

            // A table needs this line to contain '|' and the next line to be a delimiter row; it
            // is checked before headings, so "# a | b" followed by "|---|" starts a table.
            if (IsTableStart(lines, index))
            {
                return AddTableBlock(blocks, lines, index);
            }

            int headingLevel = GetHeadingLevel(line);
            if (headingLevel > 0)
            {
                return AddHeadingBlock(blocks, line, headingLevel, index);
            }

            if (IsQuote(line))
            {
                return AddQuoteBlock(blocks, lines, index);
            }

            if (IsListItem(line))
            {
                return AddListItemBlock(blocks, line, index);
            }

            return AddParagraphBlock(blocks, lines, index);
        }

        private static MarkdownBlock CreateBlock(
            MarkdownBlockKind kind,
            string text)
        {
            // Text is never null in a block, so callers can read its Length without checking.
            return new MarkdownBlock
            {
                Kind = kind,
                Text = text ?? ""
            };
        }

        private static bool IsCodeFence(string line)
        {
            return line.TrimStart().StartsWith(
                CodeFence,
                StringComparison.Ordinal);
        }

        private static int AddCodeBlock(
            List<MarkdownBlock> blocks,
            string[] lines,
            int index)
        {
            // The opening fence line, including any language name after the backticks, is not part
            // of the code.
            List<string> codeLines = new List<string>();
            int nextIndex = index + 1;
            // Lines are copied untrimmed so code indentation survives; any later line starting
            // with ``` closes the block.
            while (nextIndex < lines.Length && !IsCodeFence(lines[nextIndex]))
            {
                codeLines.Add(lines[nextIndex]);
                nextIndex++;
            }

            blocks.Add(CreateBlock(
                MarkdownBlockKind.Code,
                string.Join("\n", codeLines.ToArray())));

            // Skips the closing fence when there is one; an unclosed fence turns the rest of the
            // text into code.
            return nextIndex < lines.Length ? nextIndex + 1 : nextIndex;
        }

        private static bool IsRule(string line)
        {
            // Three or more of one symbol with nothing else, e.g. "---" or "___"; "- - -" fails
            // because of the spaces and "--" is too short.
            string trimmed = line.Trim();
            if (trimmed.Length < 3)
            {
                return false;
            }

            char symbol = trimmed[0];
            if (symbol != '-' && symbol != '*' && symbol != '_')
            {
                return false;
            }

            foreach (char item in trimmed)
            {
                if (item != symbol)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts leading '#' after indentation and requires a space next: "## Title" gives 2,
        /// while "#Title" and a lone "##" give 0.
        /// </summary>
        private static int GetHeadingLevel(string line)
        {
            string text = line.TrimStart();
            int level = 0;
            while (level < text.Length && text[level] == '#')
            {
                level++;
            }

            // More than MaxHeadingLevel hashes means the line is ordinary text.
            if (level == 0 || level > MaxHeadingLevel)
            {
                return 0;
            }

            if (level >= text.Length || text[level] != ' ')
            {
                return 0;
            }

            return level;
        }

        private static int AddHeadingBlock(
            List<MarkdownBlock> blocks,
            string line,
            int level,
            int index)
        {
            MarkdownBlock block = CreateBlock(
                MarkdownBlockKind.Heading,
                line.TrimStart().Substring(level).Trim());

            block.Level = level;
            blocks.Add(block);
            return index + 1;
        }

        private static bool IsQuote(string line)
        {
            return line.TrimStart().StartsWith(">", StringComparison.Ordinal);
        }

        private static int AddQuoteBlock(
            List<MarkdownBlock> blocks,
            string[] lines,
            int index)
        {
            List<string> quoteLines = new List<string>();
            // Consecutive '>' lines form one quote; the first line without '>', blank or not, ends
            // it.
            int nextIndex = index;
            while (nextIndex < lines.Length && IsQuote(lines[nextIndex]))
            {
                // Only the first '>' and the whitespace after it are removed, so "> > x" keeps ">
                // x" as text rather than nesting.
                quoteLines.Add(
                    lines[nextIndex].TrimStart().Substring(1).TrimStart());
                nextIndex++;
            }

            blocks.Add(CreateBlock(
                MarkdownBlockKind.Quote,
                string.Join("\n", quoteLines.ToArray())));

            return nextIndex;
        }

        private static bool IsListItem(string line)
        {
            string text = line.TrimStart();
            return GetBulletMarkerLength(text) > 0 ||
                GetNumberMarkerLength(text) > 0;
        }

        private static int GetBulletMarkerLength(string text)
        {
            // Needs a bullet symbol followed by a space: "- a" gives 2, while "-a" and "-" give 0.
            if (text.Length < 2)
            {
                return 0;
            }

            if (text[0] != '-' && text[0] != '*' && text[0] != '+')
            {
                return 0;
            }

            if (text[1] != ' ')
            {
                return 0;
            }

            return 2;
        }

        /// <summary>
        /// Returns the length of digits, delimiter and space, e.g. "12) x" gives 4; "1." with
        /// nothing after it, "1.x" and ". x" give 0.
        /// </summary>
        private static int GetNumberMarkerLength(string text)
        {
            int digitEnd = 0;
            while (digitEnd < text.Length && char.IsDigit(text[digitEnd]))
            {
                digitEnd++;
            }

            if (digitEnd == 0 || digitEnd + 1 >= text.Length)
            {
                return 0;
            }

            if (text[digitEnd] != '.' && text[digitEnd] != ')')
            {
                return 0;
            }

            if (text[digitEnd + 1] != ' ')
            {
                return 0;
            }

            return digitEnd + 2;
        }

        private static int AddListItemBlock(
            List<MarkdownBlock> blocks,
            string line,
            int index)
        {
            string listText = line.TrimStart();
            int numberLength = GetNumberMarkerLength(listText);
            int markerLength = numberLength > 0
                ? numberLength
                : GetBulletMarkerLength(listText);
            // Each list line becomes its own block; an indented line continuing an item is parsed
            // separately, usually as a paragraph.
            MarkdownBlock block = CreateBlock(
                MarkdownBlockKind.ListItem,
                listText.Substring(markerLength).Trim());

            // The level comes from the removed indentation: "    - x" has 4 whitespace characters
            // and gets level 2; 10 spaces would give 5, clamped to 4.
            block.Level = Math.Min(
                (line.Length - listText.Length) / ListIndentSize,
                MaxListLevel);
            // numberLength covers digits, delimiter and space, so subtracting 2 keeps only the
            // digits: "12) x" stores "12".
            block.Number = numberLength > 0
                ? listText.Substring(0, numberLength - 2)
                : "";
            blocks.Add(block);
            return index + 1;
        }

        private static bool IsTableStart(string[] lines, int index)
        {
            // A header row needs a following delimiter row, so the last line can never start a
            // table.
            if (index + 1 >= lines.Length)
            {
                return false;
            }

            if (lines[index].IndexOf('|') < 0)
            {
                return false;
            }

            return IsTableDelimiter(lines[index + 1]);
        }

        private static bool IsTableDelimiter(string line)
        {
            // A delimiter row must contain at least one '|' and one '-' and nothing but '|', '-',
            // ':' and spaces, e.g. "|---|:--:|".
            string text = line.Trim();
            if (text.IndexOf('|') < 0 || text.IndexOf('-') < 0)
            {
                return false;
            }

            foreach (char symbol in text)
            {
                if (symbol != '|' &&
                    symbol != '-' &&
                    symbol != ':' &&
                    symbol != ' ')
                {
                    return false;
                }
            }

            return true;
        }

        private static int AddTableBlock(
            List<MarkdownBlock> blocks,
            string[] lines,
            int index)
        {
            MarkdownBlock block = CreateBlock(MarkdownBlockKind.Table, "");
            // The first line is the header; the delimiter row at index + 1 is skipped and not
            // stored.
            block.TableRows.Add(GetTableCells(lines[index]));

            int nextIndex = index + 2;
            // Body rows continue while lines contain '|' anywhere; a blank or pipe-free line ends
            // the table.
            while (nextIndex < lines.Length && lines[nextIndex].IndexOf('|') >= 0)
            {
                block.TableRows.Add(GetTableCells(lines[nextIndex]));
                nextIndex++;
            }

            blocks.Add(block);
            return nextIndex;
        }

        private static List<string> GetTableCells(string line)
        {
            // One outer pipe is stripped at each end before splitting, so "| a | b |" gives ["a",
            // "b"] and "a||b" gives ["a", "", "b"].
            string text = line.Trim();
            if (text.StartsWith("|", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }

            if (text.EndsWith("|", StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - 1);
            }

            List<string> result = new List<string>();
            foreach (string cell in text.Split('|'))
            {
                result.Add(cell.Trim());
            }

            return result;
        }

        private static int AddParagraphBlock(
            List<MarkdownBlock> blocks,
            string[] lines,
            int index)
        {
            List<string> paragraphLines = new List<string>();
            int nextIndex = index;
            while (nextIndex < lines.Length && IsParagraphLine(lines, nextIndex))
            {
                // Lines are trimmed and kept apart with \n, which the writer turns into LineBreak
                // elements instead of joining them into one line.
                paragraphLines.Add(lines[nextIndex].Trim());
                nextIndex++;
            }

            blocks.Add(CreateBlock(
                MarkdownBlockKind.Paragraph,
                string.Join("\n", paragraphLines.ToArray())));

            return nextIndex;
        }

        /// <summary>
        /// Repeats AddBlock's tests so a paragraph stops right before any line that would start
        /// another block, including a table header line that carries no marker of its own.
        /// </summary>
        private static bool IsParagraphLine(string[] lines, int index)
        {
            string line = lines[index];
            if (line.Trim().Length == 0)
            {
                return false;
            }

            if (IsCodeFence(line) || IsRule(line) || IsQuote(line) ||
                IsListItem(line))
            {
                return false;
            }

            return GetHeadingLevel(line) == 0 &&
                !IsTableStart(lines, index);
        }

        /// <summary>
        /// Splits inline Markdown while preserving unmatched syntax as text.
        /// </summary>
        public static List<MarkdownInline> GetInlines(string text)
        {
            List<MarkdownInline> result = new List<MarkdownInline>();
            StringBuilder plainText = new StringBuilder();
            string source = text ?? "";
            int index = 0;

            // Each position either starts a recognised span, which is emitted and skipped whole,
            // or its character is appended to the plain buffer.
            while (index < source.Length)
            {
                int markerLength = AddMarkedInline(
                    result,
                    source,
                    index,
                    plainText);
                if (markerLength > 0)
                {
                    index += markerLength;
                    continue;
                }

                plainText.Append(source[index]);
                index++;
            }

            // Flushes any text left after the last span.
            AddPlainInline(result, plainText);
            return result;
        }

        private static int AddMarkedInline(
            List<MarkdownInline> inlines,
            string source,
            int index,
            StringBuilder plain)
        {
            // Links win over emphasis at the same position; span content is not parsed again, so
            // markup inside bold, italic or code stays literal.
            int linkLength = AddLinkInline(inlines, source, index, plain);
            if (linkLength > 0)
            {
                return linkLength;
            }

            foreach (InlineMarker marker in InlineMarkers)
            {
                string content;
                int markerLength;
                if (TryReadMarkedText(
                    source,
                    index,
                    marker.Marker,
                    out content,
                    out markerLength))
                {
                    // Buffered plain text is emitted first so fragment order matches the source.
                    AddPlainInline(inlines, plain);
                    inlines.Add(new MarkdownInline(marker.Kind, content));
                    return markerLength;
                }
            }

            return 0;
        }

        private static bool TryReadMarkedText(
            string source,
            int index,
            string marker,
            out string content,
            out int length)
        {
            content = "";
            length = 0;
            if (index + marker.Length > source.Length)
            {
                return false;
            }

            if (string.CompareOrdinal(source, index, marker, 0, marker.Length) != 0)
            {
                return false;
            }

            int contentStart = index + marker.Length;
            int closeIndex = source.IndexOf(
                marker,
                contentStart,
                StringComparison.Ordinal);
            // Fails when there is no closing marker (-1) or the span would be empty, as in "****";
            // the opening character then falls through to plain text and scanning resumes one
            // character later.
            if (closeIndex <= contentStart)
            {
                return false;
            }

            content = source.Substring(contentStart, closeIndex - contentStart);
            // The length covers both markers: "**ab**" at index 0 closes at 4, so the length is 4
            // + 2 - 0 = 6.
            length = closeIndex + marker.Length - index;
            return true;
        }

        private static void AddPlainInline(
            List<MarkdownInline> inlines,
            StringBuilder plain)
        {
            if (plain.Length == 0)
            {
                return;
            }

            inlines.Add(new MarkdownInline(
                MarkdownInlineKind.Text,
                plain.ToString()));
            // Clears the buffer so the same text is not emitted twice.
            plain.Length = 0;
        }

        private static int AddLinkInline(
            List<MarkdownInline> inlines,
            string source,
            int index,
            StringBuilder plain)
        {
            string text;
            string url;
            int length;
            // A bracketed link is tried before a bare one at the same position.
            if (TryReadMarkdownLink(
                source,
                index,
                out text,
                out url,
                out length))
            {
                return AddLink(inlines, plain, text, url, length);
            }

            if (TryReadPlainLink(source, index, out text, out url, out length))
            {
                return AddLink(inlines, plain, text, url, length);
            }

            return 0;
        }

        private static int AddLink(
            List<MarkdownInline> inlines,
            StringBuilder plain,
            string text,
            string url,
            int length)
        {
            AddPlainInline(inlines, plain);
            inlines.Add(new MarkdownInline(
                MarkdownInlineKind.Link,
                text,
                url));
            return length;
        }

        private static bool TryReadMarkdownLink(
            string source,
            int index,
            out string text,
            out string url,
            out int length)
        {
            text = "";
            url = "";
            length = 0;
            if (index >= source.Length || source[index] != '[')
            {
                return false;
            }

            // The label ends at the first ']', which must be followed directly by '(', so "[a]
            // (b)" is not a link.
            int textEnd = source.IndexOf(']', index + 1);
            if (textEnd < 0 || textEnd + 1 >= source.Length)
            {
                return false;
            }

            if (source[textEnd + 1] != '(')
            {
                return false;
            }

            // The target ends at the first ')' after the '('.
            int urlEnd = source.IndexOf(')', textEnd + 2);
            if (urlEnd < 0)
            {
                return false;
            }

            // A title after the address is dropped by cutting at the first space.
            string target = GetLinkTarget(
                source.Substring(textEnd + 2, urlEnd - textEnd - 2));
            // Targets without one of LinkPrefixes are refused, and the whole construct, brackets
            // included, stays text.
            if (!IsSupportedLinkUrl(target))
            {
                return false;
            }

            url = GetNavigationUrl(target);
            text = source.Substring(index + 1, textEnd - index - 1);
            if (text.Length == 0)
            {
                text = target;
            }

            // The length runs from '[' through ')'.
            length = urlEnd + 1 - index;
            return true;
        }

        private static bool TryReadPlainLink(
            string source,
            int index,
            out string text,
            out string url,
            out int length)
        {
            text = "";
            url = "";
            length = 0;
            int prefixLength = GetLinkPrefixLength(source, index);
            if (prefixLength == 0)
            {
                return false;
            }

            int end = GetLinkEnd(source, index + prefixLength);
            if (end <= index + prefixLength)
            {
                return false;
            }

            text = source.Substring(index, end - index);
            url = GetNavigationUrl(text);
            length = text.Length;
            return true;
        }

        private static int GetLinkPrefixLength(string source, int index)
        {
            if (index > 0 && IsLinkNeighbourSymbol(source[index - 1]))
            {
                return 0;
            }

            foreach (string prefix in LinkPrefixes)
            {
                if (IsTextAt(source, index, prefix))
                {
                    return prefix.Length;
                }
            }

            return 0;
        }

        private static bool IsLinkNeighbourSymbol(char symbol)
        {
            return char.IsLetterOrDigit(symbol) ||
                symbol == '@' ||
                symbol == '.' ||
                symbol == '/';
        }

        private static int GetLinkEnd(string source, int start)
        {
            int end = start;
            while (end < source.Length && !IsLinkBoundarySymbol(source[end]))
            {
                end++;
            }

            while (end > start &&
                Array.IndexOf(LinkTrailingSymbols, source[end - 1]) >= 0)
            {
                end--;
            }

            return end;
        }

        private static bool IsLinkBoundarySymbol(char symbol)
        {
            return char.IsWhiteSpace(symbol) ||
                Array.IndexOf(LinkBoundarySymbols, symbol) >= 0;
        }

        private static string GetLinkTarget(string text)
        {
            string result = text.Trim();
            int titleStart = result.IndexOf(' ');
            if (titleStart > 0)
            {
                result = result.Substring(0, titleStart);
            }

            return result;
        }

        private static string GetNavigationUrl(string url)
        {
            if (!IsTextAt(url, 0, "www."))
            {
                return url;
            }

            return "http://" + url;
        }

        private static bool IsSupportedLinkUrl(string url)
        {
            foreach (string prefix in LinkPrefixes)
            {
                if (IsTextAt(url, 0, prefix))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsTextAt(
            string source,
            int index,
            string text)
        {
            // The bounds check makes a prefix that would run past the end report false instead of
            // comparing beyond the string.
            if (index + text.Length > source.Length)
            {
                return false;
            }

            return string.Compare(
                source,
                index,
                text,
                0,
                text.Length,
                StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Pairs an inline delimiter with the fragment kind it produces; it is used through
        /// InlineMarkers.
        /// </summary>
        private sealed class InlineMarker
        {
            public InlineMarker(
                string marker,
                MarkdownInlineKind kind)
            {
                Marker = marker;
                Kind = kind;
            }

            public string Marker { get; }
            public MarkdownInlineKind Kind { get; }
        }
    }
}
