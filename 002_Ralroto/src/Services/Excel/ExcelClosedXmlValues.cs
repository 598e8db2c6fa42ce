/*
 * Converts between JSON-shaped tool arguments and ClosedXML values. Decode walks arrays
 * recursively and turns "$xl_kind" descriptor dictionaries into dates, time spans, colors, errors,
 * enums, hyperlinks, sentinel objects, or objects resolved through a caller-supplied path
 * resolver. TryConvert then fits a decoded value to a parameter type and reports a score for how
 * it matched. TrySerializeScalar and SerializeCell go the other way, emitting the same descriptor
 * shapes for dates, time spans, enums and cell errors. GetTypeByName and IsLibraryType limit type
 * names to a fixed set of system types and public ClosedXML.Excel types.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ClosedXML.Excel;
using ralroto.Models.Excel;

namespace ralroto.Services.Excel
{
internal sealed class ExcelClosedXmlValues
{
    /// <summary>
    /// Sentinels compared by reference; Decode returns them for "missing" and "out" descriptors.
    /// </summary>
    internal static readonly object Missing = new object();
    internal static readonly object Out = new object();
    /// <summary>
    /// Given an object path (a validated dictionary) and returns the object it points to; used only
    /// for "reference" descriptors.
    /// </summary>
    private readonly Func<object, object> resolvePath;

    public ExcelClosedXmlValues(Func<object, object> resolvePath) { this.resolvePath = resolvePath; }

    public object Decode(object value)
    {
        object[] a = value as object[];
        // Arrays are decoded element by element into a new object array.
        if (a != null) return a.Select(Decode).ToArray();
        Dictionary<string, object> d = value as Dictionary<string, object>;
        if (d == null) return value;
        // A dictionary without a recognised "$xl_kind", including one with none, reaches the
        // default case below and throws.
        string kind = ExcelClosedXmlJson.GetString(d, "$xl_kind", null);
        if (kind == "reference") return DecodeReference(d);
        // These markers may carry no field other than "$xl_kind".
        if (kind == "missing" || kind == "out") { ExcelClosedXmlJson.ValidateFields(d, "$xl_kind"); return kind == "missing" ? Missing : Out; }
        // Only "enum" may add "type"; every other kind allows just "$xl_kind" and "value".
        ExcelClosedXmlJson.ValidateFields(d, kind == "enum" ? new string[] { "$xl_kind", "value", "type" } : new string[] { "$xl_kind", "value" });
        string s = ExcelClosedXmlJson.GetString(d, "value", null);
        switch (kind)
        {
            case "date": return ParseDate(s);
            // Constant format "c", for example "1.02:03:04" is one day, two hours, three minutes,
            // four seconds.
            case "timespan": return TimeSpan.ParseExact(s, "c", CultureInfo.InvariantCulture);
            case "color": return XLColor.FromHtml(s);
            case "error": return ParseEnum(typeof(XLError), s);
            // The "type" field goes through GetTypeByName, so only aliased system types or exposed
            // ClosedXML types can be named.
            case "enum": return ParseEnum(GetTypeByName(ExcelClosedXmlJson.GetString(d, "type", null)), s);
            case "hyperlink": return new XLHyperlink(s);
            default: throw new ExcelClosedXmlException("Unsupported ClosedXML value descriptor.");
        }
    }

    private static DateTime ParseDate(string text)
    {
        // Accepts a date, a date with time, or a time with up to seven fractional digits, all
        // without an offset; the result has unspecified kind.
        string[] formats = new string[] { "yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF" };
        return DateTime.ParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }
    private object DecodeReference(Dictionary<string, object> data)
    {
        ExcelClosedXmlJson.ValidateFields(data, "$xl_kind", "handle", "object_path", "type", "enumerable");
        bool path = data.ContainsKey("object_path");
        // Exactly one of handle and object_path is required; both or neither throws.
        if (path == data.ContainsKey("handle")) throw new ExcelClosedXmlException("A reference requires either handle or object_path.");
        // A bare handle is rewritten as the path { root: "handle", handle: id }, so both forms go
        // through the same validation and resolver.
        object objectPath = path ? data["object_path"] : new Dictionary<string, object> { { "root", "handle" }, { "handle", ExcelClosedXmlJson.GetString(data, "handle", null) } };
        ExcelClosedXmlRequest.ValidatePath(objectPath);
        return resolvePath(objectPath);
    }

    /// <summary>
    /// Maps a name to a Type, case-sensitively.
    /// </summary>
    public static Type GetTypeByName(string name)
    {
        switch (name)
        {
            case "string": case "String": return typeof(string);
            case "bool": case "Boolean": return typeof(bool);
            case "int": case "Int32": return typeof(int);
            case "long": case "Int64": return typeof(long);
            case "double": case "Double": return typeof(double);
            case "decimal": case "Decimal": return typeof(decimal);
            case "DateTime": return typeof(DateTime);
            case "TimeSpan": return typeof(TimeSpan);
            case "object": case "Object": return typeof(object);
            case "StringComparison": case "System.StringComparison": return typeof(StringComparison);
            case "CompareOptions": case "System.Globalization.CompareOptions": return typeof(CompareOptions);
            default:
                // Names not starting with "ClosedXML." are looked up under "ClosedXML.Excel.", so
                // "XLBorderStyleValues" becomes "ClosedXML.Excel.XLBorderStyleValues"; the lookup
                // returns null rather than throwing when the type is absent.
                Type t = typeof(XLWorkbook).Assembly.GetType(name.StartsWith("ClosedXML.", StringComparison.Ordinal) ? name : "ClosedXML.Excel." + name, false, false);
                // Rejects types that are not public, lie outside ClosedXML.Excel or its
                // sub-namespaces, or are open generics.
                if (t == null || !IsLibraryType(t) || t.ContainsGenericParameters) throw new ExcelClosedXmlException("The requested type is not part of the exposed ClosedXML API.");
                return t;
        }
    }
    public static bool IsLibraryType(Type type) { return type.IsVisible && type.Assembly == typeof(XLWorkbook).Assembly && (type.Namespace == "ClosedXML.Excel" || (type.Namespace ?? "").StartsWith("ClosedXML.Excel.", StringComparison.Ordinal)); }
    public static object ParseEnum(Type type, string value)
    {
        if (!type.IsEnum) throw new ExcelClosedXmlException("An enum type is required.");
        // Each comma-separated part must be an exact declared name, so numeric strings such as "3"
        // are rejected.
        string[] names = value.Split(',').Select(part => part.Trim()).ToArray();
        // More than one name, such as "A, B", is allowed only when the enum carries
        // FlagsAttribute.
        if (names.Any(name => !Enum.GetNames(type).Contains(name)) || (names.Length > 1 && !Attribute.IsDefined(type, typeof(FlagsAttribute)))) throw new ExcelClosedXmlException("The enum contains an unsupported name or flag.");
        return Enum.Parse(type, value, false);
    }

    /// <summary>
    /// Reports false for the listed conversion exceptions; any other exception propagates. Scores
    /// set below: 0 for a null or exact-type match, 1 for an assignable type, 2 for XLCellValue, 4
    /// for any converted value, 20 when the target is object.
    /// </summary>
    public static bool TryConvert(object value, Type type, out object result, out int score)
    {
        result = null; score = 0;
        try { result = ConvertValue(value, type, out score); return true; } catch (Exception error) when (error is InvalidCastException || error is OverflowException || error is ArgumentException || error is FormatException || error is ExcelClosedXmlException) { return false; }
    }
    private static object ConvertValue(object value, Type type, out int score)
    {
        score = 0;
        // An XLCellValue target is checked before the null test, so null becomes Blank here.
        if (type == typeof(XLCellValue)) { score = 2; return ToCellValue(value); }
        // Null fits reference types and Nullable<T>; for any other value type it fails.
        if (value == null && (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)) return null;
        if (value == null) throw new InvalidCastException();
        if (type == value.GetType()) return value;
        if (type.IsInstanceOfType(value)) { score = type == typeof(object) ? 20 : 1; return value; }
        // Nullable targets are unwrapped and the score comes from the inner conversion.
        Type underlying = Nullable.GetUnderlyingType(type); if (underlying != null) return ConvertValue(value, underlying, out score);
        score = 4;
        string s;
        if (type.IsEnum && (s = value as string) != null) return ParseEnum(type, s);
        if (type == typeof(XLColor) && (s = value as string) != null) return XLColor.FromHtml(s);
        if (type == typeof(Uri) && (s = value as string) != null) return new Uri(s, UriKind.RelativeOrAbsolute);
        object[] values = value as object[]; if (values != null) return ConvertArray(values, type);
        // Only numeric input to numeric targets; TypeCode range excludes bool and char.
        if (ExcelClosedXmlJson.IsNumber(value) && IsNumericType(type)) return ConvertNumber(value, type);
        throw new InvalidCastException();
    }
    private static object ConvertArray(object[] values, Type type)
    {
        // Only one-dimensional arrays and IEnumerable<T> are accepted; both produce a new T[]. For
        // example, object[] { 1L, 2L } to int[] gives { 1, 2 }.
        Type elementType = type.IsArray && type.GetArrayRank() == 1 ? type.GetElementType() : (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type.GetGenericArguments()[0] : null);
        if (elementType == null) throw new InvalidCastException();
        Array result = Array.CreateInstance(elementType, values.Length);
        // Element scores are discarded, and a single failing element fails the whole array.
        for (int i = 0; i < values.Length; i++) { int ignored; result.SetValue(ConvertValue(values[i], elementType, out ignored), i); }
        return result;
    }
    private static object ConvertNumber(object value, Type type)
    {
        // Integral targets reject fractions: 2.5 to int throws InvalidCastException, while 3.0
        // becomes 3.
        if (type != typeof(float) && type != typeof(double) && type != typeof(decimal)) { decimal d = Convert.ToDecimal(value, CultureInfo.InvariantCulture); if (d != decimal.Truncate(d)) throw new InvalidCastException(); }
        object result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        // Catches conversions that end non-finite, such as the double 1e300 converted to float,
        // which gives infinity and throws OverflowException.
        double r = Convert.ToDouble(result, CultureInfo.InvariantCulture); if (double.IsInfinity(r) || double.IsNaN(r)) throw new OverflowException();
        return result;
    }
    private static bool IsNumericType(Type type) { TypeCode c = Type.GetTypeCode(type); return c >= TypeCode.SByte && c <= TypeCode.Decimal; }
    /// <summary>
    /// Accepts only scalar values, dates, time spans and XLError; other objects throw.
    /// </summary>
    public static XLCellValue ToCellValue(object value)
    {
        if (value is XLCellValue) return (XLCellValue)value;
        if (value == null) return Blank.Value;
        if (value is string || value is bool || value is DateTime || value is TimeSpan || value is XLError || ExcelClosedXmlJson.IsNumber(value)) return XLCellValue.FromObject(value, CultureInfo.InvariantCulture);
        throw new ExcelClosedXmlException("A cell requires a scalar, date, timespan or Excel error.");
    }
    /// <summary>
    /// Returns true when the value is already JSON-friendly or was rewritten; on false, result
    /// still holds the original value.
    /// </summary>
    public static bool TrySerializeScalar(object value, out object result)
    {
        result = value;
        if (value is XLCellValue) { result = SerializeCell((XLCellValue)value); return true; }
        if (value is DateTime) { DateTime d = (DateTime)value; result = Descriptor("date", d.ToString("o", CultureInfo.InvariantCulture)); return true; }
        if (value is TimeSpan) { TimeSpan t = (TimeSpan)value; result = Descriptor("timespan", t.ToString("c", CultureInfo.InvariantCulture)); return true; }
        // The full type name lets GetTypeByName find ClosedXML enums again, and the flags text "A,
        // B" splits cleanly in ParseEnum.
        Enum e = value as Enum; if (e != null) { Dictionary<string, object> d = Descriptor("enum", e.ToString()); d["type"] = e.GetType().FullName; result = d; return true; }
        Uri uri = value as Uri; if (uri != null) { result = uri.OriginalString; return true; }
        return value == null || value is string || value is bool || ExcelClosedXmlJson.IsNumber(value);
    }
    /// <summary>
    /// Numbers come back as double; dates, time spans and errors use the same descriptor shape
    /// Decode reads.
    /// </summary>
    public static object SerializeCell(XLCellValue cell)
    {
        switch (cell.Type)
        {
            case XLDataType.Blank: return null;
            case XLDataType.Boolean: return cell.GetBoolean();
            case XLDataType.Number: return cell.GetNumber();
            case XLDataType.Text: return cell.GetText();
            case XLDataType.DateTime: return Descriptor("date", cell.GetDateTime().ToString("o", CultureInfo.InvariantCulture));
            case XLDataType.TimeSpan: return Descriptor("timespan", cell.GetTimeSpan().ToString("c", CultureInfo.InvariantCulture));
            case XLDataType.Error: return Descriptor("error", cell.GetError().ToString());
            default: throw new ExcelClosedXmlException("Unsupported cell value type.");
        }
    }
    private static Dictionary<string, object> Descriptor(string kind, string value) { return new Dictionary<string, object> { { "$xl_kind", kind }, { "value", value } }; }
}
}
