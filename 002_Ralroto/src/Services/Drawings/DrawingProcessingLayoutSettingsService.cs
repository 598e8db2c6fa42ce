/*
 * Reads and writes the drawing-processing layout preferences through the application's
 * Settings.Default store: column widths, row height, and the cursor preview's size and on/off
 * state. Each getter logs a trace warning and returns a default or empty value when the store
 * throws. Each setter logs and swallows the failure, so callers never see exceptions. Row height
 * and preview size are clamped on load and on save. Column widths are kept as one string of
 * escaped-key=width pairs joined by semicolons, written by SerializeColumnWidths and read back by
 * ParseColumnWidths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using ralroto.Properties;

namespace ralroto.Services.Drawings
{
	/// <summary>Persists drawing processing table layout defaults.</summary>
	internal sealed class DrawingProcessingLayoutSettingsService
	{
		/// <summary>
		/// ClampRowHeight pins row heights to 24..240, so 300 becomes 240 and 10 becomes 24.
		/// </summary>
		public const int DefaultRowHeight = 96;
		public const int MaximumRowHeight = 240;
		public const int MinimumRowHeight = 24;
		/// <summary>
		/// Only IsValidColumnWidth checks this bound; parsing and serializing accept any positive
		/// finite width.
		/// </summary>
		public const int MaximumColumnWidth = 2000;
		/// <summary>
		/// Keys are URI-escaped before joining, so a ';' or '=' inside a column key cannot split an
		/// entry.
		/// </summary>
		private const char ColumnSeparator = ';';
		private const char WidthSeparator = '=';

		public const int DefaultCursorPreviewSize = 256;
		/// <summary>
		/// ClampCursorPreviewSize pins sizes to 96..768, so 50 becomes 96 and 1000 becomes 768.
		/// </summary>
		public const int MinimumCursorPreviewSize = 96;
		public const int CursorPreviewSizeStep = 32;
		public const int MaximumCursorPreviewSize = 768;

		/// <summary>Loads saved column widths keyed by column identity.</summary>
		public IReadOnlyDictionary<string, double> GetColumnWidths()
		{
			try {
				// Malformed entries are skipped inside ParseColumnWidths, so this catch mainly
				// covers failures of the settings store itself.
				return ParseColumnWidths(Settings.Default.DrawingProcessingColumnWidths);
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-001] Could not load saved column widths. " + exception.Message);
				// Unlike the dictionary from ParseColumnWidths, this fallback compares keys
				// case-sensitively.
				return new Dictionary<string, double>();
			}
		}

		/// <summary>Loads the saved cursor preview size.</summary>
		public int GetCursorPreviewSize()
		{
			try {
				// Clamping on load keeps an out-of-range stored value from reaching the caller.
				return ClampCursorPreviewSize(Settings.Default.DrawingProcessingCursorPreviewSize);
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-005] Could not load the cursor preview size. " + exception.Message);
				return DefaultCursorPreviewSize;
			}
		}

		/// <summary>Loads whether the cursor preview is enabled.</summary>
		public bool GetCursorPreviewEnabled()
		{
			try {
				return Settings.Default.DrawingProcessingCursorPreviewEnabled;
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-006] Could not load the cursor preview state. " + exception.Message);
				return false;
			}
		}

		/// <summary>Loads the saved row height.</summary>
		public int GetRowHeight()
		{
			try {
				return ClampRowHeight(Settings.Default.DrawingProcessingRowHeight);
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-002] Could not load the saved row height. " + exception.Message);
				return DefaultRowHeight;
			}
		}

		/// <summary>Saves user-adjusted column widths keyed by column identity.</summary>
		public void SaveColumnWidths(IEnumerable<KeyValuePair<string, double>> widths)
		{
			try {
				// The new string replaces every previously saved width, and invalid entries are
				// dropped during serialization.
				Settings.Default.DrawingProcessingColumnWidths = SerializeColumnWidths(widths);
				Settings.Default.Save();
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-003] Could not save column widths. " + exception.Message);
			}
		}

		/// <summary>Saves the user-adjusted row height.</summary>
		public void SaveRowHeight(int rowHeight)
		{
			try {
				// Clamping before storing keeps later loads within 24..240.
				Settings.Default.DrawingProcessingRowHeight = ClampRowHeight(rowHeight);
				Settings.Default.Save();
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-004] Could not save the row height. " + exception.Message);
			}
		}

		/// <summary>Saves the cursor preview size.</summary>
		public void SaveCursorPreviewSize(int previewSize)
		{
			try {
				Settings.Default.DrawingProcessingCursorPreviewSize = ClampCursorPreviewSize(previewSize);
				Settings.Default.Save();
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-007] Could not save the cursor preview size. " + exception.Message);
			}
		}

		/// <summary>Saves whether the cursor preview is enabled.</summary>
		public void SaveCursorPreviewEnabled(bool isEnabled)
		{
			try {
				Settings.Default.DrawingProcessingCursorPreviewEnabled = isEnabled;
				Settings.Default.Save();
			} catch ( Exception exception ) {
				Trace.TraceWarning("[DRAWLAYOUT-008] Could not save the cursor preview state. " + exception.Message);
			}
		}

		internal static int ClampRowHeight(int rowHeight)
		{
			return Math.Max(MinimumRowHeight, Math.Min(MaximumRowHeight, rowHeight));
		}

		internal static bool IsValidRowHeight(int rowHeight)
		{
			// Validity means clamping leaves the value unchanged, which is true exactly for
			// 24..240 inclusive.
			return rowHeight == ClampRowHeight(rowHeight);
		}

		internal static bool IsValidColumnWidth(int width)
		{
			return width >= 1 && width <= MaximumColumnWidth;
		}

		internal static int ClampCursorPreviewSize(int previewSize)
		{
			return Math.Max(MinimumCursorPreviewSize, Math.Min(MaximumCursorPreviewSize, previewSize));
		}

		internal static IReadOnlyDictionary<string, double> ParseColumnWidths(string value)
		{
			// Keys compare case-insensitively, so if "Name" and "name" both appear, the later
			// entry wins.
			var widths = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
			foreach ( var item in (value ?? "").Split(ColumnSeparator) ) {
				var separatorIndex = item.IndexOf(WidthSeparator);
				double width;
				// The value is split at the first '=', so "Name=120.5" gives width 120.5. An index
				// of -1 or 0 skips entries such as "Width" or "=50".
				if ( separatorIndex <= 0 || !TryParsePositiveNumber(item.Substring(separatorIndex + 1), out width) ) continue;

				// The key is unescaped only after the width parses, and whitespace-only keys are
				// dropped.
				var key = Uri.UnescapeDataString(item.Substring(0, separatorIndex));
				if ( !string.IsNullOrWhiteSpace(key) ) widths[key] = width;
			}

			return widths;
		}

		internal static string SerializeColumnWidths(IEnumerable<KeyValuePair<string, double>> widths)
		{
			// A null input serializes to an empty string, which parses back to an empty
			// dictionary.
			if ( widths == null ) return "";

			var values = new List<string>();
			foreach ( var width in widths ) {
				if ( string.IsNullOrWhiteSpace(width.Key) || !IsPositiveNumber(width.Value) ) continue;
				// The round-trip "R" format with the invariant culture keeps the exact double and
				// a '.' decimal point in any locale, so 120.5 is written as "120.5".
				values.Add(Uri.EscapeDataString(width.Key) + "=" +
					width.Value.ToString("R", CultureInfo.InvariantCulture));
			}

			return string.Join(ColumnSeparator.ToString(), values);
		}

		private static bool TryParsePositiveNumber(string value, out double number)
		{
			// The invariant culture matches the serializer's output, and NumberStyles.Float
			// rejects thousands separators.
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) &&
				IsPositiveNumber(number);
		}

		private static bool IsPositiveNumber(double value)
		{
			// Zero, negative, NaN and infinite values are all rejected, in both parsing and
			// serializing.
			return value > 0 && !double.IsNaN(value) && !double.IsInfinity(value);
		}
	}
}
