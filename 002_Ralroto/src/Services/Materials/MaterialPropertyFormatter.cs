/*
 * Turns a stored physical property into display text and a sort rank. GetValueText parses the
 * invariant-culture value string and reformats it in the requested culture. Stress codes are
 * divided by a million and shown in MPa, and a few other codes get a fixed unit suffix.
 * GetDisplayOrder ranks a property by the position of its code in a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.Materials;

namespace ralroto.Services.Materials
{
    internal static class MaterialPropertyFormatter
    {
        private static readonly string[] DisplayOrder = { "EX", "NUXY", "GXY", "DENS", "SIGXT", "SIGXC", "SIGYLD", "ALPX", "KX", "C", "MDAMP" };
        private static readonly HashSet<string> StressCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "EX", "EY", "EZ", "GXY", "GXZ", "GYZ", "SIGXT", "SIGXC", "SIGYLD" };
        private static readonly Dictionary<string,string> Units = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase) { { "DENS","kg/m³" },{ "ALPX","1/K" },{ "KX","W/(m·K)" },{ "C","J/(kg·K)" } };
        public static string GetValueText(MaterialPhysicalProperty property, CultureInfo culture)
        {
            if (property == null) return "";
            double value;
            // Text that does not parse as a number is shown exactly as stored, with null becoming
            // an empty string.
            if (!double.TryParse(property.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return property.Value ?? "";
            string code = property.Code ?? "";
            // Stored stresses are treated as pascals. For example, "2.1E+11" becomes 210000 and is
            // shown as "210000 MPa".
            if (StressCodes.Contains(code)) return FormatNumber(value / 1000000.0, culture) + " MPa";
            string unit;
            return Units.TryGetValue(code, out unit) ? FormatNumber(value, culture) + " " + unit : FormatNumber(value, culture);
        }
        private static string FormatNumber(double value, CultureInfo culture)
        {
            // G6 keeps at most six significant digits. When no culture is given, the thread's
            // current culture is used.
            return value.ToString("G6", culture ?? CultureInfo.CurrentCulture);
        }
        public static int GetDisplayOrder(MaterialPhysicalProperty property)
        {
            int index = Array.FindIndex(DisplayOrder, delegate(string code) { return string.Equals(code, property == null ? "" : property.Code, StringComparison.OrdinalIgnoreCase); });
            // Codes not in the list, and null properties, share rank 11, so they sort after all
            // eleven listed codes.
            return index >= 0 ? index : DisplayOrder.Length;
        }
    }
}
