/*
 * Converts preference values between the form SolidWorks stores and the form users read and write,
 * and checks loosely typed input before it is written. Stored lengths are in meters and stored
 * angles are in radians; the display side uses millimeters and degrees. The Try methods share one
 * pattern: they return false with a readable error message, or true with a converted result.
 * Integer preferences either map to named options or are checked as whole numbers against the
 * definition's bounds. Font values are dictionaries keyed by fixed field names, read by
 * GetFontValue, parsed into an update by TryGetFontUpdate, and checked afterwards by
 * GetFontMismatch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.Drawings;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static class SolidWorksPreferenceValueConverter
    {
        private const double MillimetersInMeter = 1000d;
        private const int DisplayDecimals = 6;

        public static double GetDisplayNumber(SolidWorksPreferenceDefinition definition, double rawValue)
        {
            // Rounding to six decimals removes floating-point noise from the unit conversion; for
            // example, a raw 0.0025 becomes 2.5 rather than 2.4999999999999996.
            return Math.Round(FromRawNumber(definition.Unit, rawValue), DisplayDecimals);
        }

        /// <summary>
        /// Millimeter preferences are stored in meters and degree preferences in radians; for
        /// example, 0.01 becomes 10 mm and π/2 becomes 90 degrees. Any other unit is passed through
        /// unchanged.
        /// </summary>
        private static double FromRawNumber(SolidWorksPreferenceUnit unit, double rawValue)
        {
            if (unit == SolidWorksPreferenceUnit.Millimeters)
            {
                return rawValue * MillimetersInMeter;
            }

            if (unit == SolidWorksPreferenceUnit.Degrees)
            {
                return rawValue * 180d / Math.PI;
            }

            return rawValue;
        }

        /// <summary>
        /// This is the inverse of FromRawNumber, so 10 mm is stored as 0.01 and 90 degrees as π/2.
        /// </summary>
        private static double ToRawNumber(SolidWorksPreferenceUnit unit, double displayValue)
        {
            if (unit == SolidWorksPreferenceUnit.Millimeters)
            {
                return displayValue / MillimetersInMeter;
            }

            if (unit == SolidWorksPreferenceUnit.Degrees)
            {
                return displayValue * Math.PI / 180d;
            }

            return displayValue;
        }

        /// <summary>
        /// Accepts a real bool, or text that bool.TryParse accepts, such as "true" or " False ".
        /// Numbers are not accepted: the value 1 becomes "1" and fails.
        /// </summary>
        public static bool TryGetToggle(object value, out bool result, out string error)
        {
            result = false;
            error = "";
            if (value is bool)
            {
                result = (bool)value;
                return true;
            }

            if (bool.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "", out result))
            {
                return true;
            }

            error = "Value must be true or false.";
            return false;
        }

        /// <summary>
        /// Preferences with options take an option name or a valid option code; all other integer
        /// preferences are checked as bounded whole numbers.
        /// </summary>
        public static bool TryGetInteger(SolidWorksPreferenceDefinition definition, object value, out int result, out string error)
        {
            if (definition.HasOptions)
            {
                return TryGetOptionValue(definition, value, out result, out error);
            }

            return TryGetNumberValue(definition, value, out result, out error);
        }

        private static bool TryGetOptionValue(
            SolidWorksPreferenceDefinition definition,
            object value,
            out int result,
            out string error)
        {
            result = 0;
            error = "";
            // Option names are tried first, after trimming, and a numeric code is tried only if no
            // name matches.
            string text = (Convert.ToString(value, CultureInfo.InvariantCulture) ?? "").Trim();
            if (definition.TryGetOptionValue(text, out result))
            {
                return true;
            }

            int parsedValue;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedValue))
            {
                // A numeric code is accepted only when it maps to an option that has a non-empty
                // name, so undefined codes are rejected.
                if (definition.GetOptionName(parsedValue).Length > 0)
                {
                    result = parsedValue;
                    return true;
                }
            }

            error = "Value must be one of: " + definition.GetOptionNameList() + ".";
            return false;
        }

        private static bool TryGetNumberValue(
            SolidWorksPreferenceDefinition definition,
            object value,
            out int result,
            out string error)
        {
            result = 0;
            double number;
            if (!TryGetNumber(value, out number))
            {
                error = "Value must be a whole number.";
                return false;
            }

            // Fractions are rejected, so 3.0 and "3" pass but 3.5 fails. NaN also fails, because
            // it never equals its own floor.
            if (number != Math.Floor(number))
            {
                error = "Value must be a whole number.";
                return false;
            }

            // Integer preferences have no unit conversion, so the bounds are checked against the
            // value exactly as entered.
            if (!IsInRange(definition, number, out error))
            {
                return false;
            }

            result = (int)number;
            return true;
        }

        public static bool TryGetDouble(SolidWorksPreferenceDefinition definition, object value, out double rawValue, out string error)
        {
            rawValue = 0d;
            double number;
            if (!TryGetNumber(value, out number))
            {
                error = "Value must be a number.";
                return false;
            }

            // Bounds are checked in display units before conversion. With a millimeter maximum of
            // 10, input 5 passes and is stored as 0.005.
            if (!IsInRange(definition, number, out error))
            {
                return false;
            }

            rawValue = ToRawNumber(definition.Unit, number);
            return true;
        }

        public static bool TryGetText(object value, out string result, out string error)
        {
            result = "";
            error = "";
            // Only null is rejected; any other value is turned into invariant-culture text, so 1.5
            // becomes "1.5" and true becomes "True".
            if (value == null)
            {
                error = "Value must be a text.";
                return false;
            }

            result = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            return true;
        }

        public const string FontNameField = "font_name";
        public const string HeightPtField = "height_pt";
        public const string HeightMmField = "height_mm";
        /// <summary>
        /// This field is written by GetFontValue but is not in FontUpdateFields, so an update that
        /// includes it is rejected as an unknown field.
        /// </summary>
        public const string HeightInPointsField = "height_in_points";
        public const string BoldField = "bold";
        public const string ItalicField = "italic";
        public const string UnderlineField = "underline";

        /// <summary>
        /// Millimeter heights count as matching when they differ by no more than 0.01 mm, because
        /// point and millimeter values do not convert exactly.
        /// </summary>
        private const double FontHeightMmTolerance = 0.01;

        /// <summary>
        /// Lists the only keys an update may contain; key checks against this list are
        /// case-sensitive, so "Bold" is rejected.
        /// </summary>
        private static readonly string[] FontUpdateFields = new string[]
        {
            FontNameField,
            HeightPtField,
            HeightMmField,
            BoldField,
            ItalicField,
            UnderlineField
        };

        public static Dictionary<string, object> GetFontValue(DrawingTableTextFormat format)
        {
            Dictionary<string, object> value = new Dictionary<string, object>();
            value[FontNameField] = format.FontName;
            value[HeightPtField] = format.FontHeightPt;
            value[HeightMmField] = format.FontHeightMm;
            value[HeightInPointsField] = format.HeightInPoints;
            value[BoldField] = format.Bold;
            value[ItalicField] = format.Italic;
            value[UnderlineField] = format.Underline;
            return value;
        }

        /// <summary>
        /// Checks run in a fixed order: the value's type, then unknown keys, name, height, style,
        /// and finally that at least one field was set. The first failure stops the rest and its
        /// message is returned.
        /// </summary>
        public static bool TryGetFontUpdate(object value, out DrawingTableFormatUpdate update, out string error)
        {
            update = new DrawingTableFormatUpdate();
            // Only a Dictionary<string, object> is accepted; any other object, including null,
            // fails here.
            Dictionary<string, object> fields = value as Dictionary<string, object>;
            if (fields == null)
            {
                error = "Value must be an object with fields: " + GetFontFieldList() + ".";
                return false;
            }

            if (!IsKnownFontFields(fields, out error))
            {
                return false;
            }

            if (!TryReadFontName(fields, update, out error))
            {
                return false;
            }

            if (!TryReadFontHeight(fields, update, out error))
            {
                return false;
            }

            if (!TryReadFontStyle(fields, update, out error))
            {
                return false;
            }

            if (!update.HasFontFields)
            {
                error = "Value must set at least one of: " + GetFontFieldList() + ".";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a comma-separated list of the requested fields whose current value differs, or
        /// an empty string when every requested field matches. An empty FontName and null heights
        /// or flags count as not requested. For example, requesting 3.5 mm against a current 3.505
        /// mm matches, while 3.52 mm does not.
        /// </summary>
        public static string GetFontMismatch(DrawingTableTextFormat current, DrawingTableFormatUpdate update)
        {
            List<string> fields = new List<string>();
            // Font names are compared without regard to case, so "arial" matches "Arial".
            if (update.FontName.Length > 0 && !string.Equals(current.FontName, update.FontName, StringComparison.OrdinalIgnoreCase))
            {
                fields.Add(FontNameField);
            }

            if (update.FontHeightPt.HasValue && current.FontHeightPt != update.FontHeightPt.Value)
            {
                fields.Add(HeightPtField);
            }

            if (update.FontHeightMm.HasValue && Math.Abs(current.FontHeightMm - update.FontHeightMm.Value) > FontHeightMmTolerance)
            {
                fields.Add(HeightMmField);
            }

            AddFlagMismatch(fields, BoldField, update.Bold, current.Bold);
            AddFlagMismatch(fields, ItalicField, update.Italic, current.Italic);
            AddFlagMismatch(fields, UnderlineField, update.Underline, current.Underline);
            return string.Join(", ", fields.ToArray());
        }

        private static void AddFlagMismatch(List<string> fields, string name, bool? requested, bool current)
        {
            if (requested.HasValue && requested.Value != current)
            {
                fields.Add(name);
            }
        }

        /// <summary>
        /// Collects every unknown key before failing, so one error message names all of them.
        /// </summary>
        private static bool IsKnownFontFields(Dictionary<string, object> fields, out string error)
        {
            List<string> unknown = new List<string>();
            foreach (string key in fields.Keys)
            {
                if (Array.IndexOf(FontUpdateFields, key) < 0)
                {
                    unknown.Add(key);
                }
            }

            if (unknown.Count > 0)
            {
                error = "Unknown font fields: " + string.Join(", ", unknown.ToArray())
                    + ". Allowed fields: " + GetFontFieldList() + ".";
                return false;
            }

            error = "";
            return true;
        }

        private static bool TryReadFontName(Dictionary<string, object> fields, DrawingTableFormatUpdate update, out string error)
        {
            error = "";
            object raw = GetFontField(fields, FontNameField);
            if (raw == null)
            {
                return true;
            }

            // A value that is not a string is treated as empty and rejected, so 12 fails just like
            // "   " does.
            string name = (raw as string ?? "").Trim();
            if (name.Length == 0)
            {
                error = "Field 'font_name' must be a non-empty font name.";
                return false;
            }

            update.FontName = name;
            return true;
        }

        private static bool TryReadFontHeight(Dictionary<string, object> fields, DrawingTableFormatUpdate update, out string error)
        {
            error = "";
            object heightPt = GetFontField(fields, HeightPtField);
            object heightMm = GetFontField(fields, HeightMmField);
            // Supplying both heights is an error even when they would agree, because only one
            // height may be given.
            if (heightPt != null && heightMm != null)
            {
                error = "Fields 'height_pt' and 'height_mm' are mutually exclusive: pass only one of them.";
                return false;
            }

            if (heightPt != null)
            {
                return TryReadFontHeightPoints(heightPt, update, out error);
            }

            if (heightMm != null)
            {
                return TryReadFontHeightMillimeters(heightMm, update, out error);
            }

            return true;
        }

        private static bool TryReadFontHeightPoints(object raw, DrawingTableFormatUpdate update, out string error)
        {
            error = "";
            double number;
            // Points must be a whole number from 1 to 200; for example, 10 and "12" pass, while
            // 10.5 and 0 fail.
            if (TryGetNumber(raw, out number)
                && number == Math.Floor(number)
                && number >= 1d
                && number <= 200d)
            {
                update.FontHeightPt = (int)number;
                return true;
            }

            error = "Field 'height_pt' must be a whole number from "
                + 1.ToString(CultureInfo.InvariantCulture)
                + " to "
                + 200.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        private static bool TryReadFontHeightMillimeters(object raw, DrawingTableFormatUpdate update, out string error)
        {
            error = "";
            double number;
            // Any positive number is accepted; NaN fails the greater-than-zero test.
            if (TryGetNumber(raw, out number) && number > 0d)
            {
                update.FontHeightMm = number;
                return true;
            }

            error = "Field 'height_mm' must be a number greater than 0.";
            return false;
        }

        private static bool TryReadFontStyle(Dictionary<string, object> fields, DrawingTableFormatUpdate update, out string error)
        {
            bool? bold;
            if (!TryReadFontFlag(fields, BoldField, out bold, out error))
            {
                return false;
            }

            bool? italic;
            if (!TryReadFontFlag(fields, ItalicField, out italic, out error))
            {
                return false;
            }

            bool? underline;
            if (!TryReadFontFlag(fields, UnderlineField, out underline, out error))
            {
                return false;
            }

            // The flags are assigned only after all three have parsed, so a bad later flag leaves
            // the update's earlier flags unset.
            update.Bold = bold;
            update.Italic = italic;
            update.Underline = underline;
            return true;
        }

        private static bool TryReadFontFlag(Dictionary<string, object> fields, string name, out bool? flag, out string error)
        {
            flag = null;
            error = "";
            object raw = GetFontField(fields, name);
            if (raw == null)
            {
                return true;
            }

            bool value;
            string toggleError;
            if (TryGetToggle(raw, out value, out toggleError))
            {
                flag = value;
                return true;
            }

            // The error from TryGetToggle is replaced with a message that names the field.
            error = "Field '" + name + "' must be true or false.";
            return false;
        }

        private static object GetFontField(Dictionary<string, object> fields, string name)
        {
            object value;
            // A missing key and a key whose value is null both return null, so callers treat them
            // alike.
            return fields.TryGetValue(name, out value) ? value : null;
        }

        private static string GetFontFieldList()
        {
            return string.Join(", ", FontUpdateFields);
        }

        /// <summary>
        /// Both bounds are inclusive and each is optional; a value equal to the minimum or maximum
        /// passes.
        /// </summary>
        private static bool IsInRange(SolidWorksPreferenceDefinition definition, double number, out string error)
        {
            error = "";
            if (definition.Minimum.HasValue && number < definition.Minimum.Value)
            {
                error = "Value must not be less than " + GetNumberText(definition.Minimum.Value) + ".";
                return false;
            }

            if (definition.Maximum.HasValue && number > definition.Maximum.Value)
            {
                error = "Value must not be greater than " + GetNumberText(definition.Maximum.Value) + ".";
                return false;
            }

            return true;
        }

        private static string GetNumberText(double value)
        {
            // Shows up to six decimals and no trailing zeros: 2 becomes "2", 0.5 becomes "0.5",
            // and 1.23456789 becomes "1.234568".
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        private static bool TryGetNumber(object value, out double number)
        {
            number = 0d;
            // Bools are rejected explicitly, so true is never read as 1.
            if (value == null || value is bool)
            {
                return false;
            }

            if (value is double)
            {
                number = (double)value;
                return true;
            }

            if (value is float)
            {
                number = (float)value;
                return true;
            }

            if (value is decimal)
            {
                number = (double)(decimal)value;
                return true;
            }

            if (value is int || value is long || value is short || value is byte)
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }

            // Any other type, including strings and unsigned integers, is parsed as invariant text
            // with NumberStyles.Float, so "1e3" gives 1000 while "1,5" and "1,000" fail.
            return double.TryParse(
                Convert.ToString(value, CultureInfo.InvariantCulture) ?? "",
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out number);
        }
    }
}
