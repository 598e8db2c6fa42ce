/*
 * Sums the numeric values of a selection. GetSummary turns each value into text, keeps those that
 * TryParseNumber accepts, and builds a SelectionNumberSummary holding the count, sum and average.
 * It returns null for a null sequence, for a selection without numbers, or when the decimal sum
 * overflows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ralroto.Services.Tables
{
    internal sealed class SelectionNumberSummary
    {
        internal SelectionNumberSummary(int count, decimal sum)
        {
            Count = count;
            Sum = sum;
            // A zero count yields an average of 0 instead of dividing by zero; GetSummary never
            // builds a summary with a zero count.
            Average = count > 0 ? sum / count : decimal.Zero;
        }

        public int Count { get; }

        public decimal Sum { get; }

        public decimal Average { get; }
    }

    internal static class MainTableSelectionSummaryService
    {
        private const string DisplayFormat = "0.##########";

        internal static SelectionNumberSummary GetSummary(IEnumerable<object> values)
        {
            if (values == null)
                return null;

            List<decimal> numbers = new List<decimal>();

            foreach (object value in values)
            {
                decimal number;

                if (TryParseNumber(Convert.ToString(value), out number))
                    numbers.Add(number);
            }

            if (numbers.Count == 0)
                return null;

            try
            {
                return new SelectionNumberSummary(numbers.Count, numbers.Sum());
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        internal static bool TryParseNumber(string text, out decimal value)
        {
            value = 0M;

            if (string.IsNullOrWhiteSpace(text))
                return false;

            // Accepts only a leading sign and one decimal mark, dot or comma, read with the
            // invariant culture. "-3,5" gives -3.5, while "1,234.5" becomes "1.234.5" and fails,
            // as do exponents.
            return decimal.TryParse(
                text.Trim().Replace(',', '.'),
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture,
                out value);
        }

        internal static string FormatNumber(decimal value, CultureInfo culture)
        {
            return value.ToString(DisplayFormat, culture ?? CultureInfo.CurrentCulture);
        }
    }
}
