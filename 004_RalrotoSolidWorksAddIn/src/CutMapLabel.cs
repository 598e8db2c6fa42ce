/*
 * Builds the text of a cut list item's label and sizes it to its cell. The lines are the item
 * name, followed by its DESCRIPTION and LENGTH properties when those are not blank, with the
 * length prefixed by "L=". Any line longer than a character budget derived from the cell width is
 * word-wrapped. The character height is then chosen so that the longest line fills 90% of the cell
 * width, clamped to the 0.0015 to 0.0025 range. BlockHeight and ReservedHeight tell
 * CutMapLabelWriter and CutMapViewFitter how much of the cell the label takes.
 */
using System.Collections.Generic;
using System.Text;

namespace Ralroto.SolidWorksAddIn {
    internal sealed class CutMapLabel {
        private const string DescriptionProperty = "DESCRIPTION";
        private const string LengthProperty = "LENGTH";
        private const string LengthPrefix = "L=";
        private const string LineSeparator = "\n";
        private const double MaximumCharHeight = 0.0025;
        private const double MinimumCharHeight = 0.0015;
        private const double LabelWidthFill = 0.9;
        private const int MinimumLineLength = 8;
        /// <summary>
        /// A fixed reference height, used only to estimate how many characters fit on one line. The
        /// final height comes from GetCharHeight.
        /// </summary>
        private const double DocumentCharHeight = 0.0035;
        /// <summary>
        /// The assumed average width of a character as a fraction of its height.
        /// </summary>
        private const double CharWidthRatio = 0.62;
        private const double LineSpacingRatio = 1.4;


        public static CutMapLabel Create(WeldmentCutListItem item, CutMapCell cell) {
            List<string> lines = GetWrappedLines(GetLines(item), GetMaxLineLength(cell));
            return new CutMapLabel(lines, GetCharHeight(lines, cell));
        }

        private CutMapLabel(List<string> lines, double charHeight) {
            Text = string.Join(LineSeparator, lines);
            CharHeight = charHeight;
            // Example: 3 lines at a height of 0.0025 give 3 × 0.0025 × 1.4 = 0.0105.
            BlockHeight = lines.Count * charHeight * LineSpacingRatio;
        }

        public string Text {
            get;
        }

        public double CharHeight {
            get;
        }

        public double BlockHeight {
            get;
        }

        /// <summary>
        /// Twice the block height. CutMapViewFitter keeps this much of the cell height free below
        /// the view.
        /// </summary>
        public double ReservedHeight {
            get { return BlockHeight * 2; }
        }

        private static List<string> GetLines(WeldmentCutListItem item) {
            List<string> lines = new List<string> { item.Name };
            string description = WeldmentCutListReader.GetPropertyValue(item.Feature, DescriptionProperty);

            if (!string.IsNullOrWhiteSpace(description)) {
                lines.Add(description.Trim());
            }

            string length = WeldmentCutListReader.GetPropertyValue(item.Feature, LengthProperty);

            if (!string.IsNullOrWhiteSpace(length)) {
                lines.Add(LengthPrefix + length.Trim());
            }

            return lines;
        }

        private static List<string> GetWrappedLines(List<string> lines, int maxLineLength) {
            List<string> wrappedLines = new List<string>();

            foreach (string line in lines) {
                SetWrappedLine(line, maxLineLength, wrappedLines);
            }

            return wrappedLines;
        }

        /// <summary>
        /// Lines are split only at single spaces. A word longer than the limit is kept whole on its
        /// own line, so a wrapped line can still exceed maxLineLength.
        /// </summary>
        private static void SetWrappedLine(string line, int maxLineLength, List<string> wrappedLines) {
            if (line.Length <= maxLineLength) {
                wrappedLines.Add(line);
                return;
            }

            StringBuilder currentLine = new StringBuilder();

            foreach (string word in line.Split(' ')) {
                if (IsLineFull(currentLine, word, maxLineLength)) {
                    wrappedLines.Add(currentLine.ToString());
                    currentLine.Clear();
                }

                if (currentLine.Length > 0) {
                    currentLine.Append(' ');
                }

                currentLine.Append(word);
            }

            if (currentLine.Length > 0) {
                wrappedLines.Add(currentLine.ToString());
            }
        }

        private static bool IsLineFull(StringBuilder currentLine, string word, int maxLineLength) {
            return currentLine.Length > 0 &&
                currentLine.Length + 1 + word.Length > maxLineLength;
        }

        /// <summary>
        /// Example: a cell width of 0.1 gives 0.1 × 0.9 / (0.0035 × 0.62) ≈ 41.5, truncated to 41
        /// characters. Narrow cells never go below 8 characters.
        /// </summary>
        private static int GetMaxLineLength(CutMapCell cell) {
            int maxLineLength = (int)(cell.Width * LabelWidthFill / (DocumentCharHeight * CharWidthRatio));

            return System.Math.Max(MinimumLineLength, maxLineLength);
        }

        /// <summary>
        /// Example: a longest line of 30 characters in a 0.1-wide cell gives 0.09 / (30 × 0.62) ≈
        /// 0.00484, which is clamped down to 0.0025. At the lower clamp, a very long line can be
        /// wider than the cell.
        /// </summary>
        private static double GetCharHeight(List<string> lines, CutMapCell cell) {
            double charHeight = cell.Width * LabelWidthFill / (GetLongestLineLength(lines) * CharWidthRatio);

            return System.Math.Max(MinimumCharHeight, System.Math.Min(MaximumCharHeight, charHeight));
        }

        private static int GetLongestLineLength(List<string> lines) {
            // Starting at 1 keeps the divisor in GetCharHeight above zero when every line is
            // empty.
            int longestLineLength = 1;

            foreach (string line in lines) {
                if (line.Length > longestLineLength) {
                    longestLineLength = line.Length;
                }
            }

            return longestLineLength;
        }
    }
}
