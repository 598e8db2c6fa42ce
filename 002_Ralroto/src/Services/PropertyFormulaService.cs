/*
 * Converts property rules between text and PropertyFormula objects and evaluates them. A rule is a
 * series of brace-delimited parts, each holding a source (text, ref, auto or field) with a quoted
 * value, followed by pipe-separated text operations. Parse and Build convert in both directions,
 * and Build reparses its own output so both sides accept the same syntax. Evaluate first runs
 * Build as a validation pass, then reads each source through caller-supplied delegates, applies
 * the steps in order and concatenates the parts. Syntax errors are FormatException with a
 * [FORMULA-001] prefix, while an unavailable source or an oversized result raises
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

using ralroto.Models.Windows;
using ralroto.Services.Windows;

namespace ralroto.Services;

/// <summary>
/// Validates and evaluates the structural property formulas.
/// </summary>
internal static class PropertyFormulaService
{
    /// <summary>
    /// MaximumRuleLength limits rule text in characters. MaximumValueLength limits every
    /// intermediate and final evaluated value. MaximumItems caps both the parts per formula and the
    /// steps per part.
    /// </summary>
    private const int MaximumRuleLength = 32768;
    private const int MaximumValueLength = 1048576;
    private const int MaximumItems = 64;
    /// <summary>Whether the saved property rule uses the structural formula syntax.</summary>
    internal static bool IsFormula(string? rule)
        => rule?.StartsWith("{ref:", StringComparison.Ordinal) == true ||
            rule?.StartsWith("{text:", StringComparison.Ordinal) == true ||
            rule?.StartsWith("{auto:", StringComparison.Ordinal) == true ||
            rule?.StartsWith("{field:", StringComparison.Ordinal) == true;

    /// <summary>
    /// Creates a formula from the seed property or leaves a stored formula unchanged.
    /// </summary>
    internal static PropertyFormula CreateFormula(string? rule, string? defaultProperty)
    {
        // A rule already in formula syntax goes through Parse, so its syntax errors propagate as
        // FormatException; any other input becomes a single part.
        if (IsFormula(rule)) return Parse(rule!);
        rule ??= "";
        // A non-empty rule starting with "{" or "=" becomes an auto part, and any other non-empty
        // rule becomes literal text. An empty rule becomes a ref to defaultProperty when one is
        // given, otherwise empty text. For example, "=A1" gives auto "=A1", and "" with "Mass"
        // gives ref "Mass".
        var firstPart = new PropertyFormulaPart
        {
            Source = rule.Length > 0 ? rule.StartsWith("{", StringComparison.Ordinal) || rule.StartsWith("=", StringComparison.Ordinal) ? "auto" : "text" : string.IsNullOrEmpty(defaultProperty) ? "text" : "ref",
            Value = rule.Length > 0 ? rule : defaultProperty ?? ""
        };
        var result = new PropertyFormula();
        result.Parts.Add(firstPart);
        return result;
    }

    /// <summary>
    /// Parses the restricted formula syntax.
    /// </summary>
    internal static PropertyFormula Parse(string rule)
    {
        // Checking IsFormula first also rejects null and empty rules with a syntax error before
        // any indexing.
        if (!IsFormula(rule)) throw CreateSyntaxError("Choose a property or text source.");
        if (rule.Length > MaximumRuleLength) throw CreateSyntaxError("The formula is too long.");
        var result = new PropertyFormula();
        var position = 0;

        // Whitespace between parts is skipped, and any other character outside a part must open
        // one. For example, {text:"A"} {ref:"B"} yields two parts.
        while (position < rule.Length)
        {
            if (char.IsWhiteSpace(rule[position])) { position++; continue; }
            if (rule[position] != '{') throw CreateSyntaxError("Put each source inside braces.");
            // The text strictly between the braces goes to ParsePart. The limit is checked after
            // adding, so the 65th part throws.
            var end = GetPartEnd(rule, position + 1);
            result.Parts.Add(ParsePart(rule.Substring(position + 1, end - position - 1)));
            if (result.Parts.Count > MaximumItems) throw CreateSyntaxError("Use at most 64 parts.");
            position = end + 1;
        }
        return result;
    }

    /// <summary>
    /// Finds the delimiter for a part, so quoted text may contain braces.
    /// </summary>
    private static int GetPartEnd(string rule, int position)
    {
        // A backslash inside quotes skips the next character, so an escaped quote does not end the
        // quoted text. An unquoted "{" is rejected so parts cannot nest. Reaching the end without
        // an unquoted "}" throws.
        var inQuotes = false;
        for (var index = position; index < rule.Length; index++)
        {
            var character = rule[index];
            if (inQuotes && character == '\\') { index++; continue; }
            if (character == '"') { inQuotes = !inQuotes; continue; }
            if (!inQuotes && character == '}') return index;
            if (!inQuotes && character == '{') throw CreateSyntaxError("Quote text containing braces.");
        }
        throw CreateSyntaxError("Close the formula part and any quoted text.");
    }

    /// <summary>
    /// Parses one source and its linear operations.
    /// </summary>
    private static PropertyFormulaPart ParsePart(string text)
    {
        // The first pipe-separated command is the source. It must split into exactly two pieces on
        // unquoted colons, so a stray extra colon makes the count three and fails.
        var commands = SplitOutsideQuotes(text, '|');
        var sourceArguments = SplitOutsideQuotes(commands[0], ':');
        if (sourceArguments.Count != 2) throw CreateSyntaxError("A source needs one quoted value.");
        var part = new PropertyFormulaPart { Source = sourceArguments[0].Trim(), Value = ReadString(sourceArguments[1]) };
        ValidateSource(part);

        // GetArgumentCount throws for unknown operations, and the argument count must match
        // exactly. For example, |split:"-":2 becomes a split step with separator "-" and part 2.
        foreach (var command in commands.Skip(1))
        {
            var arguments = SplitOutsideQuotes(command, ':');
            var operation = arguments[0].Trim();
            var argumentCount = GetArgumentCount(operation);
            if (arguments.Count != argumentCount + 1) throw CreateSyntaxError("Check the operation arguments.");
            var first = argumentCount > 0 ? ReadArgument(operation, 0, arguments[1]) : "";
            var second = argumentCount > 1 ? ReadArgument(operation, 1, arguments[2]) : "";
            part.Steps.Add(CreateStep(operation, first, second));
        }
        // The step limit is checked only after all steps of the part have been parsed.
        if (part.Steps.Count > MaximumItems) throw CreateSyntaxError("Use at most 64 steps per part.");
        return part;
    }

    /// <summary>
    /// Splits text by a separator outside double quotes.
    /// </summary>
    private static List<string> SplitOutsideQuotes(string text, char separator)
    {
        // This uses the same quote and escape rules as GetPartEnd. The result always has at least
        // one element, so commands[0] exists even for empty text, and a trailing separator adds an
        // empty last element.
        var result = new List<string>();
        var inQuotes = false;
        var start = 0;
        for (var index = 0; index < text.Length; index++)
        {
            if (inQuotes && text[index] == '\\') { index++; continue; }
            if (text[index] == '"') { inQuotes = !inQuotes; continue; }
            if (!inQuotes && text[index] == separator) { result.Add(text.Substring(start, index - start)); start = index + 1; }
        }
        if (inQuotes) throw CreateSyntaxError("Close the quoted text.");
        result.Add(text.Substring(start));
        return result;
    }

    /// <summary>
    /// Reads a string or numeric operation argument.
    /// </summary>
    private static string ReadArgument(string operation, int argumentIndex, string text)
        => IsNumericArgument(operation, argumentIndex) ? text.Trim() : ReadString(text);

    /// <summary>
    /// Reads a quoted string literal with standard JSON-style escapes.
    /// </summary>
    private static string ReadString(string text)
    {
        // The literal must be wrapped in double quotes. JavaScriptSerializer then decodes it as a
        // JSON string, so an escape such as \" becomes a plain quote.
        text = text.Trim();
        if (text.Length < 2 || text[0] != '"' || text[text.Length - 1] != '"')
            throw CreateSyntaxError("Put property names and text in double quotes.");
        // Serializer failures are turned into the same syntax error type as the rest of the
        // parser.
        try
        {
            return new JavaScriptSerializer().Deserialize<string>(text);
        }
        catch (ArgumentException)
        {
            throw CreateSyntaxError("Use valid quoted text and escapes.");
        }
        catch (InvalidOperationException)
        {
            throw CreateSyntaxError("Use a quoted text value.");
        }
    }

    /// <summary>
    /// Serializes a validated editor formula to structural rule text.
    /// </summary>
    internal static string Build(PropertyFormula formula)
    {
        // A null formula and a part count outside 1 to 64 are rejected before any text is built.
        if (formula is null || formula.Parts.Count == 0 || formula.Parts.Count > MaximumItems)
            throw CreateSyntaxError("Use between 1 and 64 parts.");
        var result = new StringBuilder();
        foreach (var part in formula.Parts)
        {
            ValidateSource(part);
            // Each part is written as {source:"value"} followed by its steps. The length is
            // checked after each part, so an overlong rule stops early.
            result.Append('{').Append(part.Source).Append(':').Append(Quote(part.Value));
            foreach (var step in part.Steps) AppendStep(result, step);
            result.Append('}');
            if (result.Length > MaximumRuleLength) throw CreateSyntaxError("The formula is too long.");
        }
        var text = result.ToString();
        // Reparsing the result enforces the step limit and the round trip, so any text Build
        // returns can be read back by Parse.
        Parse(text);
        return text;
    }

    private static void AppendStep(StringBuilder result, PropertyFormulaStep step)
    {
        if (step is null) throw CreateSyntaxError("Choose an operation.");
        // CreateStep validates the step and normalizes its numbers, for example "007" to "7". It
        // also clears arguments the operation does not take, so the output matches what Parse
        // expects.
        var normalized = CreateStep(step.Operation, step.First, step.Second);
        var argumentCount = GetArgumentCount(normalized.Operation);
        result.Append('|').Append(normalized.Operation);
        if (argumentCount > 0) result.Append(':').Append(FormatArgument(normalized.Operation, 0, normalized.First));
        if (argumentCount > 1) result.Append(':').Append(FormatArgument(normalized.Operation, 1, normalized.Second));
    }

    /// <summary>
    /// Numeric arguments are written bare and all others quoted, mirroring ReadArgument.
    /// </summary>
    private static string FormatArgument(string operation, int argumentIndex, string value)
        => IsNumericArgument(operation, argumentIndex) ? value : Quote(value);

    /// <summary>
    /// Serializes a string as an escaped double-quoted literal.
    /// </summary>
    private static string Quote(string? value)
        => new JavaScriptSerializer().Serialize(value ?? "");

    /// <summary>
    /// Text accepts any value, including an empty one, while every other source needs a non-blank
    /// value. An auto value must not itself be formula syntax, which prevents nesting. Field values
    /// are limited to three names plus the file system fields. Any other source name, including
    /// null, throws.
    /// </summary>
    private static void ValidateSource(PropertyFormulaPart? part)
    {
        if (part is null) throw CreateSyntaxError("Choose a source.");
        if (part.Source == "text") return;
        if (string.IsNullOrWhiteSpace(part.Value)) throw CreateSyntaxError("Choose a source value.");
        if (part.Source == "ref") return;
        if (part.Source == "auto" && !IsFormula(part.Value)) return;
        if (part.Source == "field" && (new[] { "file-name", "configuration-name", "original-file-name" }.Contains(part.Value) ||
            MainTableAutomaticFillService.IsFileSystemField(part.Value ?? ""))) return;
        throw CreateSyntaxError("Choose a supported source; formulas cannot be nested.");
    }

    /// <summary>
    /// Every syntax error is a FormatException with the same prefix, which keeps it separate from
    /// the evaluation errors [FORMULA-002] and [FORMULA-003], raised as InvalidOperationException.
    /// </summary>
    private static FormatException CreateSyntaxError(string detail) =>
        new("[FORMULA-001] " + detail);
    /// <summary>
    /// Normalizes one operation and validates its required arguments.
    /// </summary>
    internal static PropertyFormulaStep CreateStep(string operation, string first, string second)
    {
        // GetArgumentCount runs first, so an unknown operation throws before any argument check.
        // Cut and lines turn both arguments into canonical counts, and split needs a separator and
        // a non-zero part number. Replace needs a search text but accepts an empty replacement.
        var argumentCount = GetArgumentCount(operation);
        first ??= "";
        second ??= "";
        if (operation == "replace" && first.Length == 0) throw CreateSyntaxError("Enter the text to replace.");
        if (operation == "cut" || operation == "lines")
        {
            first = GetCount(first).ToString(CultureInfo.InvariantCulture);
            second = GetCount(second).ToString(CultureInfo.InvariantCulture);
        }
        if (operation == "split" && first.Length == 0) throw CreateSyntaxError("Enter a separator.");
        if (operation == "split") second = GetPartNumber(second).ToString(CultureInfo.InvariantCulture);
        return new PropertyFormulaStep
        {
            Operation = operation,
            First = argumentCount > 0 ? first : "",
            Second = argumentCount > 1 ? second : ""
        };
    }

    /// <summary>
    /// Returns the accepted argument count for a linear text operation.
    /// </summary>
    internal static int GetArgumentCount(string operation) => operation switch { "prefix" or "suffix" => 1, "replace" or "cut" or "lines" or "split" => 2, "upper" or "lower" or "trim" => 0, _ => throw CreateSyntaxError("Choose a supported text operation.") };

    /// <summary>
    /// Identifies the operation arguments that are intentionally unquoted numbers.
    /// </summary>
    internal static bool IsNumericArgument(string operation, int argumentIndex)
        => operation == "cut" || operation == "lines" || (operation == "split" && argumentIndex == 1);
    /// <summary>Parses a nonnegative whole number used by cut and lines.</summary>
    private static int GetCount(string text)
    {
        // NumberStyles.None rejects signs, surrounding whitespace and values beyond int range, so
        // "-1", " 3" and "" all throw.
        if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var result)) throw CreateSyntaxError("Enter a non-negative whole number.");
        return result;
    }
    /// <summary>Parses a nonzero split part number: 1 is the first, -1 the last.</summary>
    private static int GetPartNumber(string text)
    {
        // A leading sign is allowed, so "-1" and "+2" parse. Zero is rejected because part numbers
        // start at 1 from the front or -1 from the back.
        if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var result) || result == 0)
            throw CreateSyntaxError("Enter a whole part number other than 0: 1 is the first part, -1 is the last.");
        return result;
    }

    /// <summary>
    /// Evaluates a validated formula against caller-supplied property values.
    /// </summary>
    internal static string Evaluate(PropertyFormula formula, Func<string?, string?> readProperty,
        Func<string?, string?>? readAutomatic = null, Func<string, string>? readField = null)
    {
        // Build runs as validation, so an invalid formula throws before any delegate is called.
        Build(formula);
        var result = new StringBuilder();

        foreach (var part in formula.Parts)
        {
            var value = GetSourceValue(part, readProperty, readAutomatic, readField);
            // The length is checked after reading the source, after each step and before
            // appending, using long sums so large lengths cannot overflow. For example, two parts
            // of 600000 characters each throw when the second would be appended.
            ValidateValueLength(value.Length);
            foreach (var step in part.Steps)
            {
                value = ApplyStep(value, step);
                ValidateValueLength(value.Length);
            }

            ValidateValueLength((long)result.Length + value.Length);
            result.Append(value);
        }

        return result.ToString();
    }

    /// <summary>
    /// Reads a text, property, automatic reference, or title block field source value.
    /// </summary>
    private static string GetSourceValue(PropertyFormulaPart part, Func<string?, string?> readProperty,
        Func<string?, string?>? readAutomatic, Func<string, string>? readField)
    {
        // A text part returns its stored value directly. Ref reads through readProperty, auto
        // through readAutomatic, and field, the only source left after validation, through
        // readField.
        if (part.Source == "text") return part.Value ?? "";
        var reader = part.Source == "ref" ? readProperty : part.Source == "auto" ? readAutomatic : readField;
        var value = reader?.Invoke(part.Value);
        // A missing delegate or a null result is an error, while an empty string is accepted as a
        // value.
        if (value is null) throw new InvalidOperationException("[FORMULA-002] The source value is unavailable.");
        return value;
    }

    /// <summary>
    /// Applies one validated linear text operation.
    /// </summary>
    private static string ApplyStep(string value, PropertyFormulaStep step) => step.Operation switch
    {
        "prefix" => step.First + value,
        "suffix" => value + step.First,
        "replace" => ReplaceText(value, step.First, step.Second),
        "cut" => NameConstructionService.TrimEnds(value, GetCount(step.First), GetCount(step.Second)),
        "lines" => CutLines(value, GetCount(step.First), GetCount(step.Second)),
        "split" => GetTextPart(value, step.First, GetPartNumber(step.Second)),
        "trim" => value.Trim(),
        "upper" => value.ToUpper(CultureInfo.CurrentCulture),
        "lower" => value.ToLower(CultureInfo.CurrentCulture),
        _ => throw CreateSyntaxError("Choose a supported text operation.")
    };

    private static string CutLines(string value, int start, int end)
    {
        // The join uses one line break style: CRLF if the value has any, else LF, else CR. Mixed
        // breaks are normalized to that one.
        var lineBreak = value.Contains("\r\n") ? "\r\n" : value.Contains("\n") ? "\n" : "\r";
        var lines = value.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
        // start lines are dropped from the front and end lines from the back, and the long sum
        // avoids overflow. For example, "a\nb\nc\nd" with 1 and 1 gives "b\nc"; if nothing would
        // remain, the result is empty.
        if ((long)start + end >= lines.Length) return "";
        return string.Join(lineBreak, lines.Skip(start).Take(lines.Length - start - end));
    }

    /// <summary>
    /// Returns a separator-delimited part. 1 is the first part; -1 is the last.
    /// </summary>
    internal static string GetTextPart(string text, string separator, int number)
    {
        if (string.IsNullOrEmpty(separator) || number == 0)
            throw new ArgumentException("[FORMULA-004] The separator must not be empty and the part number must not be 0.");
        // Null text is treated as empty and gives a single empty part.
        var parts = (text ?? "").Split(new[] { separator }, StringSplitOptions.None);
        // A positive number counts from the front and a negative one from the back; an
        // out-of-range position returns an empty string. For example, "A-B-C" split on "-" gives
        // "B" for 2, "C" for -1 and "" for 4.
        long position = number > 0 ? number - 1L : parts.Length + (long)number;
        return position < 0 || position >= parts.Length ? "" : parts[position];
    }

    /// <summary>
    /// Replaces every non-overlapping occurrence without revisiting inserted text.
    /// </summary>
    private static string ReplaceText(string value, string search, string replacement)
    {
        var builder = new StringBuilder();
        var position = 0;
        int index;
        // Matching is ordinal, and each search resumes after the previous match, so inserted text
        // is never matched again. For example, replacing "a" with "aa" in "aa" gives "aaaa". The
        // search text must be non-empty, which CreateStep enforces.
        while ((index = value.IndexOf(search, position, StringComparison.Ordinal)) >= 0)
        {
            // The growth is checked before each append, so an oversized result fails before the
            // string is built.
            ValidateValueLength((long)builder.Length + index - position + replacement.Length);
            builder.Append(value, position, index - position).Append(replacement);
            position = index + search.Length;
        }
        ValidateValueLength((long)builder.Length + value.Length - position);
        return builder.Append(value, position, value.Length - position).ToString();
    }

    /// <summary>
    /// The parameter is long so callers can pass sums of lengths without int overflow.
    /// </summary>
    private static void ValidateValueLength(long length)
    {
        if (length > MaximumValueLength) throw new InvalidOperationException("[FORMULA-003] The formula result exceeds the supported length.");
    }
}
