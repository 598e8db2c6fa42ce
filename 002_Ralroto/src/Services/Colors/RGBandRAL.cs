/*
 * Converts colors between text, number lists and Color values, and resolves RAL Classic codes.
 * RgbColorParser takes either a hex string or a list of three numbers and returns a Color, and it
 * formats a Color back as #RRGGBB or as an int array. On first use, RalColorService loads a JSON
 * palette embedded in the assembly and indexes its colors by four-digit code. It builds each
 * result through the hex parser and formatter. PartColorValueParser accepts only a #-prefixed
 * six-digit hex string for table cells. PartTransparencyValue turns a 0..1 transparency into a
 * rounded percentage string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ralroto.Services.Automation;
using ralroto.Services.Chat;

namespace ralroto.Services.Colors
{
static class RgbColorParser
{
    public static Color Parse(object hex, object rgb)
    {
        // The null checks are equal when both values or neither were supplied; both cases are
        // rejected so the source is never ambiguous.
        if ((hex == null) == (rgb == null))
            throw new ArgumentException("Provide exactly one of hex or rgb.");
        return hex != null ? ParseHex(hex) : ParseRgb(rgb);
    }

    public static Color ParseHex(object value)
    {
        string text = value as string;
        // The \A and \z anchors reject trailing newlines and extra characters; the # is optional
        // here but required by PartColorValueParser.
        if (text == null || !Regex.IsMatch(text, @"\A#?[0-9A-Fa-f]{6}\z"))
            throw new ArgumentException("hex must contain exactly six hexadecimal digits, with optional #.");
        int rgb = int.Parse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        // Splits the 24-bit value into bytes: 3A7F1C becomes R=0x3A=58, G=0x7F=127, B=0x1C=28.
        return Color.FromArgb((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
    }

    private static Color ParseRgb(object value)
    {
        IList list = value as IList;
        if (list == null || list.Count != 3)
            throw new ArgumentException("rgb must be an array of three integers in the range 0..255.");
        return Color.FromArgb(ParseChannel(list[0]), ParseChannel(list[1]), ParseChannel(list[2]));
    }

    private static int ParseChannel(object value)
    {
        // Only boxed numeric types pass, so a string such as "12" or a boolean is rejected rather
        // than converted.
        if (!(value is byte || value is short || value is int || value is long ||
            value is float || value is double || value is decimal))
            throw new ArgumentException("RGB channels must be numbers.");
        double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        // 12.0 is accepted as 12, while 12.5, -1, 256 and NaN throw.
        if (double.IsNaN(number) || number < 0 || number > 255 || number != Math.Truncate(number))
            throw new ArgumentException("RGB channels must be integers in the range 0..255.");
        return (int)number;
    }

    public static string GetHex(Color color)
    {
        // X2 pads each channel to two uppercase digits, so an input of #3a7f1c comes back as
        // #3A7F1C.
        return "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
    }

    public static int[] GetRgb(Color color)
    {
        return new int[] { color.R, color.G, color.B };
    }
}

static class RalColorService
{
    /// <summary>
    /// Accepts an optional RAL prefix in any case, optional whitespace, then exactly four digits:
    /// ral6003, RAL 6003 and 6003 all capture 6003.
    /// </summary>
    private static readonly Regex CodePattern = new Regex(
        @"\A(?:RAL\s*)?([0-9]{4})\z",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>
    /// Both values are Lazy, so the embedded resource is read and indexed on the first Resolve
    /// only. The default thread-safe mode runs each loader once and rethrows a cached load failure.
    /// </summary>
    private static readonly Lazy<Dictionary<string, object>> Palette =
        new Lazy<Dictionary<string, object>>(LoadPalette);
    private static readonly Lazy<Dictionary<string, Dictionary<string, object>>> ColorsByCode =
        new Lazy<Dictionary<string, Dictionary<string, object>>>(GetColorsByCode);

    public static Dictionary<string, object> Resolve(string code, string palette)
    {
        // A null or empty palette name means the default ral_classic.
        if (!string.IsNullOrEmpty(palette) && palette != "ral_classic")
            throw new ArgumentException("Only the bundled ral_classic palette is supported.");
        string normalized = NormalizeCode(code);
        Dictionary<string, object> color;
        if (!ColorsByCode.Value.TryGetValue(normalized, out color))
            throw new ArgumentException("RAL " + normalized + " is not present in the bundled ral_classic palette.");
        // Parsing the stored hex and formatting it again normalizes it to uppercase with a leading
        // #, and throws if the palette entry is malformed.
        Color parsed = RgbColorParser.ParseHex(color["hex"]);
        return new Dictionary<string, object>
        {
            { "palette", "ral_classic" },
            { "code", "RAL " + normalized },
            { "name", color["name"] },
            { "hex", RgbColorParser.GetHex(parsed) },
            { "rgb", RgbColorParser.GetRgb(parsed) },
            { "approximate", true },
            { "source", Palette.Value["source"] },
            { "note", "Digital approximation for visualization; use a physical RAL sample for production." }
        };
    }

    internal static string NormalizeCode(string code)
    {
        Match match = CodePattern.Match(code ?? "");
        if (!match.Success)
            throw new ArgumentException("code must be a four-digit RAL Classic code, for example RAL 6003.");
        return match.Groups[1].Value;
    }

    private static Dictionary<string, Dictionary<string, object>> GetColorsByCode()
    {
        Dictionary<string, Dictionary<string, object>> result =
            new Dictionary<string, Dictionary<string, object>>(StringComparer.Ordinal);
        foreach (Dictionary<string, object> color in JsonObjectReader.GetObjectList(Palette.Value, "colors"))
        {
            string code = JsonObjectReader.GetString(color, "code");
            // When codes repeat, the first palette entry wins and later ones are ignored.
            if (!result.ContainsKey(code))
                result.Add(code, color);
        }
        return result;
    }

    private static Dictionary<string, object> LoadPalette()
    {
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ralroto.Resources.ral-classic.json"))
        {
            // A null stream means no resource with this exact name is embedded in the assembly.
            if (stream == null)
                throw new InvalidOperationException("The bundled RAL palette is missing.");
            using (StreamReader reader = new StreamReader(stream))
                return AutomationJson.Parse(reader.ReadToEnd());
        }
    }
}

/// <summary>
/// Parses the deliberately small, locale-independent color value accepted by the editable
/// part-color columns. The value is a standard #RRGGBB hexadecimal RGB string.
/// </summary>
static class PartColorValueParser
{
    private static readonly Regex HexPattern = new Regex(
        @"\A#[0-9A-Fa-f]{6}\z",
        RegexOptions.CultureInvariant);

    public static bool TryParse(string text, out Color color)
    {
        color = Color.Empty;
        string value = (text ?? "").Trim();
        // Unlike RgbColorParser.ParseHex, the # is mandatory here and surrounding whitespace is
        // trimmed first; on failure color stays Color.Empty.
        if (!HexPattern.IsMatch(value))
            return false;

        color = RgbColorParser.ParseHex(value);
        return true;
    }
}

/// <summary>
/// Normalizes one SOLIDWORKS body-transparency value for display.
/// SOLIDWORKS stores transparency as a 0..1 value; it is shown as a percentage
/// rounded to one decimal place.
/// </summary>
static class PartTransparencyValue
{
    /// <summary>
    /// Formats the value for one body-color cell.
    /// </summary>
    public static string Format(double transparency)
    {
        // With the "0.#" format a whole percentage shows no separator: 0.5 shows as 50 and 0.1234
        // as 12.3, and the decimal separator follows the current culture.
        return ToPercent(transparency).ToString("0.#", CultureInfo.CurrentCulture);
    }

    private static double ToPercent(double transparency)
    {
        double percent = transparency * 100d;
        // AwayFromZero sends an exact midpoint away from zero rather than to the even digit; a
        // product from the multiplication may not land exactly on the midpoint.
        double rounded = Math.Round(percent, 1, MidpointRounding.AwayFromZero);
        // Avoid a negative zero, which would display as -0.
        return rounded + 0d;
    }
}
}
