/*
 * Extends a block of sample rows up or down to a target row, per column, by continuing a numeric
 * trend or by repeating the samples. SeriesFillRequest is an immutable description of the sample
 * range, the target row and the mode. GetUpdates keeps only visible, non-repeated rows for samples
 * and targets, and builds one position-to-text function per editable column. It emits updates only
 * for cells whose text would change. Samples sit at positions 0 to n-1; rows below take n, n+1 and
 * so on, rows above take -1, -2, so the same function extrapolates in both directions. Fill
 * applies the updates through SetTableValues and then selects the whole block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ralroto.Models;
using ralroto.Models.Tables;
namespace ralroto.Services.Tables
{
    public sealed class SeriesFillRequest
    {
        /// <summary>
        /// The target starts equal to the last sample row, so a new request stays empty until
        /// WithTarget moves it.
        /// </summary>
        public SeriesFillRequest(int[] columns, int firstSampleRow, int lastSampleRow)
            : this(columns, firstSampleRow, lastSampleRow, lastSampleRow, SeriesFillMode.Series)
        {
        }

        private SeriesFillRequest(int[] columns, int firstSampleRow, int lastSampleRow, int targetRow, SeriesFillMode mode)
        {
            // A null column array is stored as an empty one.
            Columns = columns ?? System.Array.Empty<int>();
            FirstSampleRow = firstSampleRow;
            LastSampleRow = lastSampleRow;
            TargetRow = targetRow;
            Mode = mode;
        }

        public int[] Columns { get; }
        public int FirstSampleRow { get; }
        public int LastSampleRow { get; }
        public int TargetRow { get; }
        public SeriesFillMode Mode { get; }
        public bool IsAlternateMode => Mode == SeriesFillMode.Alternate;
        public bool IsUpward => TargetRow < FirstSampleRow;
        /// <summary>
        /// A target inside the sample range leaves nothing to fill.
        /// </summary>
        public bool IsEmpty => TargetRow >= FirstSampleRow && TargetRow <= LastSampleRow;

        /// <summary>
        /// Returns a new request; the current one is never changed.
        /// </summary>
        public SeriesFillRequest WithTarget(int targetRow, bool isAlternateMode)
        {
            return new SeriesFillRequest(Columns, FirstSampleRow, LastSampleRow, targetRow, isAlternateMode ? SeriesFillMode.Alternate : SeriesFillMode.Series);
        }

        public SeriesFillRequest WithMode(SeriesFillMode mode)
        {
            return new SeriesFillRequest(Columns, FirstSampleRow, LastSampleRow, TargetRow, mode);
        }
    }

    internal static class MainTableSeriesFillService
    {
        /// <summary>
        /// Plain numbers are rounded to this many decimal places, and the format allows up to this
        /// many.
        /// </summary>
        private const int TrendDecimals = 10;
        /// <summary>
        /// Matches the whole trimmed text as an optional minus sign, 1 to 12 digits and an optional
        /// dot or comma with 1 to 10 fraction digits, such as "-3,25".
        /// </summary>
        private static readonly Regex PlainNumber = new Regex(@"^(?<number>-?\d{1,12})(?:(?<separator>[.,])(?<fraction>\d{1,10}))?$", RegexOptions.Compiled);
        /// <summary>
        /// Matches the last run of digits, which must follow a non-digit and be followed only by
        /// non-digits; "Part-07A" gives prefix "Part-", number "07" and suffix "A", and a run
        /// longer than 12 digits fails.
        /// </summary>
        private static readonly Regex TextNumber = new Regex(@"^(?<prefix>.*?)(?<!\d)(?<number>\d{1,12})(?<suffix>\D*)$", RegexOptions.Compiled | RegexOptions.Singleline);

        internal static TableWriteResult Fill(TableState table, SeriesFillRequest request)
        {
            if (table == null || request == null || request.IsEmpty)
                return new TableWriteResult();

            // Updates are computed and applied before the selection changes.
            TableWriteResult result = Forms.Main.AppServices.SetTableValues(GetUpdates(table, request));
            SelectFilledBlock(table, request);
            return result;
        }

        internal static List<CellUpdate> GetUpdates(TableState table, SeriesFillRequest request)
        {
            List<CellUpdate> updates = new List<CellUpdate>();
            if (table == null || table.ReadOnly || request == null || request.IsEmpty)
                return updates;

            List<int> sampleRows = GetFillableRows(table, request.FirstSampleRow, request.LastSampleRow);
            List<int> targetRows = GetTargetRows(table, request);
            // Without any usable sample row there is nothing to extend.
            if (sampleRows.Count == 0)
                return updates;

            // Columns that are not editable property columns are skipped silently.
            foreach (int column in request.Columns.Where(column => Forms.Main.GridRenderer.IsEditablePropertyColumn(table, column)))
                updates.AddRange(GetColumnUpdates(table, request, column, sampleRows, targetRows));

            return updates;
        }

        internal static List<int> GetTargetRows(TableState table, SeriesFillRequest request)
        {
            // Upward targets run from TargetRow to the row above the samples and are reversed, so
            // index 0 is the row nearest the samples.
            List<int> rows = request.IsUpward
                ? GetFillableRows(table, request.TargetRow, request.FirstSampleRow - 1)
                : GetFillableRows(table, request.LastSampleRow + 1, request.TargetRow);

            if (request.IsUpward)
                rows.Reverse();

            return rows;
        }

        /// <summary>
        /// With 3 samples, downward index 0 maps to position 3; upward index 0 maps to -1 and index
        /// 2 to -3.
        /// </summary>
        internal static int GetSeriesPosition(SeriesFillRequest request, int sampleCount, int targetIndex)
        {
            return request.IsUpward ? -1 - targetIndex : sampleCount + targetIndex;
        }

        internal static List<int> GetFillableRows(TableState table, int firstRow, int lastRow)
        {
            List<int> rows = new List<int>();
            // The range is clamped to the table, and hidden or repeated rows neither supply
            // samples nor receive values.
            for (int row = Math.Max(0, firstRow); row <= Math.Min(lastRow, table.RowCount - 1); row++)
            {
                if (table.Rows[row].Visible && !Forms.Main.GridRenderer.IsRepeatedRow(table, row))
                    rows.Add(row);
            }
            return rows;
        }

        private static IEnumerable<CellUpdate> GetColumnUpdates(TableState table, SeriesFillRequest request, int column, List<int> sampleRows, List<int> targetRows)
        {
            List<string> sample = sampleRows.Select(row => System.Convert.ToString(table[column, row].Value)).ToList();
            // CopyValues always repeats the samples; the other modes go through CreateSeries,
            // which may still fall back to repeating.
            Func<int, string> series = request.Mode == SeriesFillMode.CopyValues ? CreateCopySeries(sample) : CreateSeries(sample, request.IsAlternateMode);

            for (int index = 0; index < targetRows.Count; index++)
            {
                string value = series(GetSeriesPosition(request, sample.Count, index));
                // Values are compared as text, and unchanged cells produce no update.
                if (System.Convert.ToString(table[column, targetRows[index]].Value) != value)
                    yield return new CellUpdate(targetRows[index], column, value);
            }
        }

        internal static void SelectFilledBlock(TableState table, SeriesFillRequest request)
        {
            // The selection spans from the sample block to the target in either direction; hidden
            // rows and out-of-range columns are left out, but repeated rows are included.
            int firstRow = Math.Max(0, Math.Min(request.FirstSampleRow, request.TargetRow));
            int lastRow = Math.Min(table.RowCount - 1, Math.Max(request.LastSampleRow, request.TargetRow));
            List<TableCell> cells = new List<TableCell>();

            for (int row = firstRow; row <= lastRow; row++)
            {
                if (table.Rows[row].Visible)
                    cells.AddRange(request.Columns.Where(column => column >= 0 && column < table.Columns.Count).Select(column => table[column, row]));
            }

            table.SetSelection(cells);
        }

        internal static Func<int, string> CreateSeries(IList<string> sample, bool isAlternateMode)
        {
            if (sample == null || sample.Count == 0)
                return position => "";

            List<SeriesItem> items = sample.Select(ParseItem).ToList();
            if (!IsNumberSeries(items, isAlternateMode))
                return CreateCopySeries(sample);

            decimal slope;
            decimal intercept;
            GetTrend(items, out slope, out intercept);
            // The separator comes from the first sample that has one, or else from the current
            // culture.
            string separator = items.Select(item => item.Separator).FirstOrDefault(value => value.Length > 0) ?? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // The largest fraction length among the samples is kept as fixed decimals; "1.5" and
            // "2.25" give at least two decimals.
            int decimals = items.Max(item => item.Decimals);

            // Each generated value reuses the first sample's prefix, suffix and zero padding.
            return position => FormatValue(items[0], separator, decimals, intercept + slope * position);
        }

        internal static Func<int, string> CreateCopySeries(IList<string> sample)
        {
            if (sample == null || sample.Count == 0)
                return position => "";

            // The double modulo maps negative positions back into range; with 3 samples, position
            // -1 gives the last sample, so an upward fill repeats the samples in reverse.
            return position => sample[((position % sample.Count) + sample.Count) % sample.Count] ?? "";
        }

        private static bool IsNumberSeries(List<SeriesItem> items, bool isAlternateMode)
        {
            SeriesItem first = items[0];
            // All samples must parse and share the same kind, prefix and suffix; plain numbers
            // have empty prefix and suffix.
            if (items.Any(item => item == null || item.IsPlain != first.IsPlain || item.Prefix != first.Prefix || item.Suffix != first.Suffix))
                return false;

            // A single sample continues as a trend only when its kind matches the mode: in normal
            // mode "A1" counts up while "5" is copied, and alternate mode reverses this; several
            // samples make a trend only in normal mode.
            return items.Count == 1 ? first.IsPlain == isAlternateMode : !isAlternateMode;
        }

        private static void GetTrend(List<SeriesItem> items, out decimal slope, out decimal intercept)
        {
            int count = items.Count;
            // A single sample steps by 1 from its value, so "A7" continues as "A8", "A9".
            if (count == 1)
            {
                slope = 1M;
                intercept = items[0].Value;
                return;
            }

            // Least-squares line over positions 0 to n-1; samples 2, 4, 7 give slope
            // (3*18-3*13)/(3*5-9) = 2.5 and intercept (13-7.5)/3 ≈ 1.8333, so position 3 yields
            // about 9.3333.
            decimal sumX = 0, sumY = 0, sumXY = 0, sumXX = 0;
            for (int index = 0; index < count; index++)
            {
                sumX += index;
                sumY += items[index].Value;
                sumXY += index * items[index].Value;
                sumXX += (decimal)index * index;
            }

            slope = (count * sumXY - sumX * sumY) / (count * sumXX - sumX * sumX);
            intercept = (sumY - slope * sumX) / count;
        }

        private static string FormatValue(SeriesItem first, string separator, int decimals, decimal value)
        {
            // Plain values are rounded to TrendDecimals; text values are rounded to a whole number
            // and made non-negative, because the text pattern has no sign.
            decimal number = first.IsPlain ? Math.Round(value, TrendDecimals, MidpointRounding.AwayFromZero) : Math.Abs(Math.Round(value, MidpointRounding.AwayFromZero));
            // MinDigits is non-zero only for samples with a leading zero, so "007" continues as
            // "008"; otherwise at least one digit is printed.
            string format = new string('0', Math.Max(1, first.MinDigits));
            if (first.IsPlain)
                format += "." + new string('0', decimals) + new string('#', TrendDecimals - decimals);

            // Formatting uses the invariant culture, and its dot is then swapped for the sample's
            // separator; text formats contain no dot, so the swap leaves them unchanged.
            return first.Prefix + number.ToString(format, CultureInfo.InvariantCulture).Replace(".", separator) + first.Suffix;
        }

        private static SeriesItem ParseItem(string text)
        {
            // The plain pattern is tried on trimmed text, while the text pattern sees the
            // untrimmed text, so spaces stay in the prefix or suffix.
            Match plain = PlainNumber.Match((text ?? "").Trim());
            if (plain.Success)
                return CreatePlainItem(plain);

            Match match = TextNumber.Match(text ?? "");
            // Text without a suitable digit run returns null, which makes IsNumberSeries reject
            // the samples.
            if (!match.Success)
                return null;

            string digits = match.Groups["number"].Value;
            return new SeriesItem
            {
                Prefix = match.Groups["prefix"].Value,
                Suffix = match.Groups["suffix"].Value,
                Value = decimal.Parse(digits, CultureInfo.InvariantCulture),
                MinDigits = GetMinDigits(digits)
            };
        }

        private static SeriesItem CreatePlainItem(Match plain)
        {
            string integerDigits = plain.Groups["number"].Value;
            string fractionDigits = plain.Groups["fraction"].Value;
            // A comma separator is rebuilt as a dot so the invariant-culture parse accepts it.
            string number = fractionDigits.Length == 0 ? integerDigits : integerDigits + "." + fractionDigits;
            return new SeriesItem
            {
                IsPlain = true,
                Separator = plain.Groups["separator"].Value,
                Decimals = fractionDigits.Length,
                Value = decimal.Parse(number, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture),
                MinDigits = GetMinDigits(integerDigits.TrimStart('-'))
            };
        }

        private static int GetMinDigits(string digits)
        {
            // A leading zero counts only when there is more than one digit: "05" gives 2, while
            // "0" and "50" give 0.
            return digits.Length > 1 && digits[0] == '0' ? digits.Length : 0;
        }

        private sealed class SeriesItem
        {
            public decimal Value { get; set; }
            public string Prefix { get; set; } = "";
            public string Suffix { get; set; } = "";
            public int MinDigits { get; set; }
            public int Decimals { get; set; }
            public bool IsPlain { get; set; }
            public string Separator { get; set; } = "";
        }
    }
}
