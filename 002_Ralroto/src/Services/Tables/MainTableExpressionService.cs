/*
 * Parses and evaluates spreadsheet-style formulas that start with "=" and read values from named
 * columns. CreateParser checks the raw rule, then a recursive-descent Parser turns the rest into a
 * tree of Evaluator closures and records every bracketed column name. Evaluation later runs the
 * root closure with a reader that maps a column name to its text. Precedence runs from a single
 * comparison at the lowest level, through '&', then '+' and '-', then '*' and '/', down to unary
 * signs and primaries. Syntax problems surface as FormatException, and run-time problems as
 * InvalidOperationException, which 'iferror' catches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ralroto.Models.Tables;

namespace ralroto.Services.Tables
{
    internal static class MainTableExpressionService
    {
        private const string Prefix = "=";
        /// <summary>
        /// Counts the whole rule including the leading "=", since CreateParser checks it before the
        /// prefix is removed.
        /// </summary>
        private const int MaximumLength = 4096;
        /// <summary>
        /// Checked after every '&amp;' step and again on the final text, so a long concatenation
        /// chain stops as soon as one intermediate string passes this size.
        /// </summary>
        private const int MaximumResultLength = 1048576;
        /// <summary>
        /// A relative tolerance that GetWholeIfClose scales by the size of the quotient: 0.3 / 0.1
        /// gives 2.9999999999999996, about 4.4e-16 away from 3, which is within 3 * 1e-15, so it
        /// counts as 3.
        /// </summary>
        private const double NoiseTolerance = 0.000000000000001d;

        internal static bool IsExpression(string rule)
        {
            // The comparison is ordinal and anchored at index 0, so a rule with spaces before "="
            // is not an expression; null is not one either.
            return rule != null && rule.StartsWith(Prefix, StringComparison.Ordinal);
        }

        internal static string GetReference(string columnKey)
        {
            return "[" + columnKey + "]";
        }

        /// <summary>
        /// Only parses and never evaluates, so run-time problems such as a missing column or
        /// division by zero are not reported here; an empty string means the rule parsed.
        /// </summary>
        internal static string GetValidationError(string rule)
        {
            try
            {
                CreateParser(rule).Parse();
                return "";
            }
            catch (FormatException exception)
            {
                return exception.Message;
            }
        }

        /// <summary>
        /// Parse must run first because the parser fills References while it reads bracketed names.
        /// Names are trimmed and deduplicated without regard to case, and a name inside an 'if'
        /// branch that would never run is still listed.
        /// </summary>
        internal static IReadOnlyCollection<string> GetReferences(string rule)
        {
            Parser parser = CreateParser(rule);
            parser.Parse();
            return parser.References;
        }

        internal static string Evaluate(string rule, Func<string, string> readColumn)
        {
            // Each call parses the rule again. The final value goes through GetText, so numbers
            // come out in the current culture and booleans as TRUE or FALSE, and a non-finite
            // number throws there.
            return ValidateResultLength(GetText(CreateParser(rule).Parse()(readColumn)));
        }

        /// <summary>
        /// The checks run in this order on the raw rule: prefix, total length, then an expression
        /// after the prefix. Trim catches "=" followed only by spaces: "=   " trims to "=" and
        /// yields EXPR-003.
        /// </summary>
        private static Parser CreateParser(string rule)
        {
            if (!IsExpression(rule))
                throw CreateSyntaxError("[EXPR-001] Start the formula with \"=\".");

            if (rule.Length > MaximumLength)
                throw CreateSyntaxError("[EXPR-002] The formula is too long.");

            if (rule.Trim().Length == Prefix.Length)
                throw CreateSyntaxError("[EXPR-003] Enter an expression after \"=\".");

            // The parser works on the text after "=", so its positions are zero-based within that
            // remainder; GetPosition adds the prefix back for messages.
            return new Parser(rule.Substring(Prefix.Length));
        }

        private static FormatException CreateSyntaxError(string message)
        {
            return new FormatException(message);
        }

        private static ExpressionValue ReadReference(Func<string, string> readColumn, string name)
        {
            // A null reader and a null value both mean the column is unavailable, and the
            // InvalidOperationException lets 'iferror' supply a fallback. An empty string is a
            // valid value and counts as 0 wherever a number is needed.
            string value = readColumn == null ? null : readColumn(name);

            if (value == null)
                throw new InvalidOperationException("[EXPR-004] The referenced column is unavailable: " + name);

            return ExpressionValue.FromText(value);
        }

        private static ExpressionValue Concatenate(ExpressionValue left, ExpressionValue right)
        {
            // Both sides are turned into text first, so 1&2 yields "12" and true&"x" yields
            // "TRUEx"; the length check runs on every step of a chain.
            return ExpressionValue.FromText(ValidateResultLength(GetText(left) + GetText(right)));
        }

        private static ExpressionValue Calculate(string operation, ExpressionValue left, ExpressionValue right)
        {
            // Both operands are converted before the operator is looked at, so non-numeric text
            // fails with EXPR-008 even for '+'. An infinite result is not caught here; it is
            // rejected only when formatted as text, or replaced inside 'iferror'.
            double leftNumber = GetNumber(left);
            double rightNumber = GetNumber(right);

            switch (operation)
            {
                case "+": return ExpressionValue.FromNumber(leftNumber + rightNumber);

                case "-": return ExpressionValue.FromNumber(leftNumber - rightNumber);

                case "*": return ExpressionValue.FromNumber(leftNumber * rightNumber);

                // The parser passes only '+', '-', '*' and '/', so this branch is division.
                default:
                    if (rightNumber == 0d)
                        throw new InvalidOperationException("[EXPR-005] Division by zero.");

                    return ExpressionValue.FromNumber(leftNumber / rightNumber);
            }
        }

        private static ExpressionValue Compare(string operation, ExpressionValue left, ExpressionValue right)
        {
            double leftNumber;
            double rightNumber;
            // Compares as numbers only when both sides convert, and blank text converts to 0, so
            // "" = 0 is true. Otherwise both sides are compared as text, ordinally and ignoring
            // case: "abc" = "ABC" is true, and "abc" < 5 compares "abc" with "5".
            int comparison = TryGetNumber(left, out leftNumber) && TryGetNumber(right, out rightNumber)
                ? leftNumber.CompareTo(rightNumber)
                : string.Compare(GetText(left), GetText(right), StringComparison.OrdinalIgnoreCase);

            switch (operation)
            {
                case "=": return ExpressionValue.FromBoolean(comparison == 0);

                case "<>": return ExpressionValue.FromBoolean(comparison != 0);

                case "<": return ExpressionValue.FromBoolean(comparison < 0);

                case ">": return ExpressionValue.FromBoolean(comparison > 0);

                case "<=": return ExpressionValue.FromBoolean(comparison <= 0);

                // The parser passes only the six comparison operators, so this branch is '>='.
                default: return ExpressionValue.FromBoolean(comparison >= 0);
            }
        }

        private static ExpressionValue Call(
            string function, IList<Evaluator> arguments, Func<string, string> read)
        {
            // Arguments arrive as unevaluated closures, so each function decides what runs: 'if'
            // evaluates only the chosen branch, and 'and' and 'or' stop at the first deciding
            // value through All and Any. ValidateArgumentCount has already checked the lower-cased
            // name and the count at parse time, so the indexing here stays in range and the
            // default branch is 'max'.
            switch (function)
            {
                case "if":
                    return GetBoolean(arguments[0](read))
                        ? arguments[1](read) : arguments[2](read);

                case "and":
                    return ExpressionValue.FromBoolean(
                        arguments.All(argument => GetBoolean(argument(read))));

                case "or":
                    return ExpressionValue.FromBoolean(
                        arguments.Any(argument => GetBoolean(argument(read))));

                case "not":
                    return ExpressionValue.FromBoolean(!GetBoolean(arguments[0](read)));

                case "iferror":
                    return GetValueOrFallback(arguments[0], arguments[1], read);

                case "round":
                    return Round(arguments, read);

                case "ceiling":
                case "floor":
                    return RoundToStep(function, arguments, read);

                case "abs":
                    return ExpressionValue.FromNumber(Math.Abs(GetNumber(arguments[0](read))));

                case "mod":
                    return GetRemainder(GetNumber(arguments[0](read)), GetNumber(arguments[1](read)));

                case "min":
                    return ExpressionValue.FromNumber(
                        arguments.Min(argument => GetNumber(argument(read))));

                case "split":
                    return GetTextPart(arguments, read);

                default:
                    return ExpressionValue.FromNumber(
                        arguments.Max(argument => GetNumber(argument(read))));
            }
        }

        private static ExpressionValue GetTextPart(IList<Evaluator> arguments, Func<string, string> read)
        {
            string text = GetText(arguments[0](read));
            string separator = GetText(arguments[1](read));

            if (separator.Length == 0)
                throw new InvalidOperationException("[EXPR-023] The separator of 'split' must not be empty.");

            // The part number is snapped to a whole number first, so 2.0000000000000004 counts as
            // 2; zero, fractions, NaN and infinity are then rejected.
            double number = GetWholeIfClose(GetNumber(arguments[2](read)));

            if (number == 0d || !IsFinite(number) || number != Math.Floor(number))
                throw new InvalidOperationException(
                    "[EXPR-024] The part number of 'split' must be a whole number other than 0: 1 is the first part, -1 is the last.");

            // Clamps to the int range before the cast, so 1e12 becomes int.MaxValue. The split
            // itself is done by PropertyFormulaService.GetTextPart.
            int partNumber = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, number));

            return ExpressionValue.FromText(PropertyFormulaService.GetTextPart(text, separator, partNumber));
        }

        private static ExpressionValue GetValueOrFallback(
            Evaluator expression, Evaluator fallback, Func<string, string> read)
        {
            ExpressionValue value;

            try
            {
                // Only InvalidOperationException, the type this service throws while evaluating,
                // is caught; other exceptions and any error raised by the fallback itself
                // propagate.
                value = expression(read);
            }
            catch (InvalidOperationException)
            {
                // A broken value yields the fallback instead of the error (#243).
                return fallback(read);
            }

            // An infinite or NaN number also selects the fallback: if [A] holds 1E308,
            // iferror([A]*10; 0) yields 0. Text and boolean values pass through unchanged.
            if (value.Kind == ExpressionValueKind.Number && !IsFinite(value.Number))
                return fallback(read);

            return value;
        }

        private static ExpressionValue Round(IList<Evaluator> arguments, Func<string, string> read)
        {
            double value = GetNumber(arguments[0](read));
            // The digit count is clamped to 0..10 and cast toward zero, so round(1.23456; 2.9)
            // uses 2 digits and gives 1.23, and a negative count gives 0. Midpoints go away from
            // zero: round(2.5) is 3 and round(-2.5) is -3.
            int digits = arguments.Count > 1
                ? (int)Math.Max(0d, Math.Min(10d, GetNumber(arguments[1](read))))
                : 0;

            return ExpressionValue.FromNumber(Math.Round(value, digits, MidpointRounding.AwayFromZero));
        }

        // Business rounding to a step (#240). The tiny noise correction keeps a quarter step
        // on its value despite binary floating point.
        private static ExpressionValue RoundToStep(
            string function, IList<Evaluator> arguments, Func<string, string> read)
        {
            double value = GetNumber(arguments[0](read));
            // The step defaults to 1 and must be positive, so a negative step is rejected too.
            // floor(7; 2) divides to 3.5 and gives 6, and ceiling(7; 2) gives 8. Without the
            // correction, floor(0.3; 0.1) would floor 2.9999999999999996 to 2 and give 0.2; with
            // it the quotient is 3, and FormatNumber shows 3 * 0.1 as 0.3.
            double step = arguments.Count > 1 ? GetNumber(arguments[1](read)) : 1d;

            if (step <= 0d)
                throw new InvalidOperationException(
                    "[EXPR-021] The step of '" + function + "' must be greater than zero.");

            double quotient = GetWholeIfClose(value / step);

            return ExpressionValue.FromNumber(
                (function == "floor" ? Math.Floor(quotient) : Math.Ceiling(quotient)) * step);
        }

        // A multiple remainder is exactly zero, even when the quotient lands just under it (#240).
        private static ExpressionValue GetRemainder(double value, double divisor)
        {
            if (divisor == 0d)
                throw new InvalidOperationException("[EXPR-022] Division by zero in 'mod'.");

            double quotient = GetWholeIfClose(value / divisor);
            double floor = Math.Floor(quotient);

            // The remainder takes the sign of the divisor because it subtracts the divisor times
            // the floored quotient: mod(-7; 3) gives -7 - 3 * -3 = 2, and mod(7; -3) gives 7 -
            // (-3) * (-3) = -2. When the corrected quotient is whole, as 3 for mod(0.3; 0.1), the
            // result is exactly 0.
            return ExpressionValue.FromNumber(quotient == floor ? 0d : value - divisor * floor);
        }

        // Absorbs the noise of binary floating point before a business rounding decides (#240).
        private static double GetWholeIfClose(double quotient)
        {
            double whole = Math.Round(quotient);

            // Rounds to the nearest whole number only when the gap is within the relative
            // tolerance, and a quotient of 0 stays 0. NaN and infinity come back unchanged because
            // their gap comparison is false, so later checks still see them.
            return Math.Abs(quotient - whole) <= NoiseTolerance * Math.Abs(quotient) ? whole : quotient;
        }

        /// <summary>
        /// Runs at parse time on the lower-cased name, so an unknown function or a wrong count is a
        /// FormatException before anything is evaluated. No function here accepts zero arguments.
        /// </summary>
        private static void ValidateArgumentCount(string function, int count)
        {
            int minimum;
            int maximum;

            switch (function)
            {
                case "if":
                case "split":
                    minimum = 3;
                    maximum = 3;
                    break;

                case "round":
                case "floor":
                case "ceiling":
                    minimum = 1;
                    maximum = 2;
                    break;

                case "abs":
                case "not":
                    minimum = 1;
                    maximum = 1;
                    break;

                case "iferror":
                case "mod":
                    minimum = 2;
                    maximum = 2;
                    break;

                case "or":
                case "min":
                case "max":
                case "and":
                    minimum = 1;
                    maximum = int.MaxValue;
                    break;

                default:
                    throw CreateSyntaxError("[EXPR-006] Unknown function '" + function + "'.");
            }

            if (count < minimum || count > maximum)
                throw CreateSyntaxError(
                    "[EXPR-007] Function '" + function + "' expects " +
                    GetArgumentCountText(minimum, maximum) + " argument(s).");
        }

        /// <summary>
        /// Builds the count wording for the message: (3, 3) gives "3", (1, int.MaxValue) gives "at
        /// least 1", and (1, 2) gives "1 to 2".
        /// </summary>
        private static string GetArgumentCountText(int minimum, int maximum)
        {
            string minimumText = minimum.ToString(CultureInfo.InvariantCulture);

            if (minimum == maximum)
                return minimumText;

            if (maximum == int.MaxValue)
                return "at least " + minimumText;

            return minimumText + " to " + maximum.ToString(CultureInfo.InvariantCulture);
        }

        private static double GetNumber(ExpressionValue value)
        {
            double number;

            // Numbers and booleans always convert, so only text reaches the error, and the message
            // quotes its raw text.
            if (TryGetNumber(value, out number))
                return number;

            throw new InvalidOperationException("[EXPR-008] Not a number: \"" + value.Text + "\".");
        }

        /// <summary>
        /// Booleans count as 1 or 0, and blank or whitespace-only text as 0; any other text goes
        /// through TryParseNumber.
        /// </summary>
        private static bool TryGetNumber(ExpressionValue value, out double number)
        {
            if (value.Kind == ExpressionValueKind.Number)
            {
                number = value.Number;
                return true;
            }

            if (value.Kind == ExpressionValueKind.Boolean)
            {
                number = value.Boolean ? 1d : 0d;
                return true;
            }

            if (value.Text.Trim().Length == 0)
            {
                number = 0d;
                return true;
            }

            return TryParseNumber(value.Text, out number);
        }

        /// <summary>
        /// Tries three readings in order: the current culture, the invariant culture, then a
        /// decimal comma. The last applies only to text with exactly one ',' and no '.', so "1,5"
        /// becomes 1.5 even when the current culture uses '.'. "1,234.5" fails all three because
        /// Float allows no group separators. Null reads as empty text and fails.
        /// </summary>
        internal static bool TryParseNumber(string text, out double number)
        {
            text = (text ?? "").Trim();

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                return true;

            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return true;

            return text.IndexOf(',') >= 0 && text.IndexOf(',') == text.LastIndexOf(',') &&
                text.IndexOf('.') < 0 && double.TryParse(
                    text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Numbers are true when non-zero. Text must read as true or false in any case after
        /// trimming, which also accepts the "TRUE" and "FALSE" that GetText produces; any other
        /// text, including blank, fails with EXPR-009.
        /// </summary>
        private static bool GetBoolean(ExpressionValue value)
        {
            if (value.Kind == ExpressionValueKind.Boolean)
                return value.Boolean;

            if (value.Kind == ExpressionValueKind.Number)
                return value.Number != 0d;

            bool boolean;

            if (bool.TryParse(value.Text.Trim(), out boolean))
                return boolean;

            throw new InvalidOperationException("[EXPR-009] The condition must be a comparison.");
        }

        private static string GetText(ExpressionValue value)
        {
            switch (value.Kind)
            {
                // Numbers go through FormatNumber, so a non-finite number throws here.
                case ExpressionValueKind.Number: return FormatNumber(value.Number);

                case ExpressionValueKind.Boolean: return value.Boolean ? "TRUE" : "FALSE";

                default: return value.Text;
            }
        }

        internal static string FormatNumber(double number)
        {
            if (!IsFinite(number))
                throw new InvalidOperationException("[EXPR-010] The result is not a finite number.");

            // Rounding to 10 decimals hides binary noise: 0.1 + 0.2 gives 0.30000000000000004 and
            // prints as 0.3. A tiny negative value such as -0.00000000001 rounds to negative zero,
            // which the assignment below replaces with plain 0 so the sign cannot show.
            double value = Math.Round(number, 10);

            if (value == 0d)
                value = 0d;

            // Uses the current culture with no group separator, so TryParseNumber, which tries the
            // current culture first, can read the text back.
            return value.ToString("0.##########", CultureInfo.CurrentCulture);
        }

        private static bool IsFinite(double number)
        {
            return !double.IsNaN(number) && !double.IsInfinity(number);
        }

        private static string ValidateResultLength(string text)
        {
            if (text.Length > MaximumResultLength)
                throw new InvalidOperationException(
                    "[EXPR-011] The formula result exceeds the supported length.");

            return text;
        }

        /// <summary>
        /// Each parsed node becomes one of these closures, holding its operands. It receives the
        /// column reader only at evaluation time, so the tree itself holds no row data.
        /// </summary>
        private delegate ExpressionValue Evaluator(Func<string, string> readColumn);

        private sealed class Parser
        {
            /// <summary>
            /// Two-character operators come first because ReadOperator takes the first match;
            /// otherwise "&lt;=" would be read as '&lt;' followed by a stray '='.
            /// </summary>
            private static readonly string[] ComparisonOperators = new[]
            {
                "<=", ">=", "<>", "<", ">", "="
            };

            /// <summary>
            /// Counted in ParseUnary, which every operand passes through, so nested parentheses,
            /// unary signs and function arguments all add to the depth: "((1))" reaches depth 3.
            /// </summary>
            private const int MaximumDepth = 64;
            private readonly string text;
            private int position;
            private int depth;

            /// <summary>
            /// Filled as bracketed names are parsed; names that differ only in case collapse into
            /// one entry.
            /// </summary>
            internal HashSet<string> References { get; } =
                new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            internal Parser(string text)
            {
                this.text = text;
            }

            internal Evaluator Parse()
            {
                Evaluator result = ParseComparison();
                SkipSpaces();

                // The whole remainder must be consumed. For "=1 2" the parser stops before '2' and
                // reports position 4, the 1-based index of '2' in the full rule.
                if (position < text.Length)
                    throw CreateSyntaxError(
                        "[EXPR-012] Unexpected text at position " + GetPosition() + ".");

                return result;
            }

            private Evaluator ParseComparison()
            {
                // Only one comparison is allowed and it binds loosest, so [A]&"x"="yx" compares
                // the joined text, while 1<2<3 leaves "<3" unread and fails in Parse.
                Evaluator left = ParseConcatenation();
                string operation = ReadOperator(ComparisonOperators);

                if (operation == null)
                    return left;

                Evaluator right = ParseConcatenation();

                return read => Compare(operation, left(read), right(read));
            }

            private Evaluator ParseConcatenation()
            {
                Evaluator result = ParseAdditive();

                while (ReadOperator("&") != null)
                {
                    // The loop reassigns result, so the closure must capture this copy; capturing
                    // result itself would make the new closure call itself.
                    Evaluator left = result;
                    Evaluator right = ParseAdditive();
                    result = read => Concatenate(left(read), right(read));
                }

                return result;
            }

            private Evaluator ParseAdditive()
            {
                return ParseBinary(ParseTerm, "+", "-");
            }

            private Evaluator ParseTerm()
            {
                return ParseBinary(ParseUnary, "*", "/");
            }

            private Evaluator ParseBinary(Func<Evaluator> parseOperand, params string[] operators)
            {
                Evaluator left = parseOperand();
                string operation;

                while ((operation = ReadOperator(operators)) != null)
                {
                    Evaluator right = parseOperand();
                    // Copies are needed because operation and left change on later passes. A
                    // lambda capturing operation would see the null it holds after the loop and
                    // fall into the division branch. The loop builds a left-leaning chain, so
                    // 8-3-2 is (8-3)-2 = 3.
                    string current = operation;
                    Evaluator previous = left;
                    left = read => Calculate(current, previous(read), right(read));
                }

                return left;
            }

            private Evaluator ParseUnary()
            {
                EnterNesting();

                try
                {
                    // Unary signs bind tighter than '*' and '/', so 1--2 is 1 minus -2, giving 3.
                    // A leading '+' returns its operand as is, without converting it to a number,
                    // so +"a" stays text.
                    if (ReadOperator("-") != null)
                    {
                        Evaluator operand = ParseUnary();

                        return read => ExpressionValue.FromNumber(-GetNumber(operand(read)));
                    }

                    if (ReadOperator("+") != null)
                        return ParseUnary();

                    return ParsePrimary();
                }
                finally { depth--; }
            }

            private Evaluator ParsePrimary()
            {
                SkipSpaces();

                if (position >= text.Length)
                    throw CreateSyntaxError("[EXPR-013] Unexpected end of the formula.");

                char character = text[position];

                if (character == '(')
                    return ParseGroup();

                if (character == '"')
                {
                    // The text is read once at parse time, and the closure returns the same value
                    // on each evaluation.
                    string value = ReadQuotedText();
                    return read => ExpressionValue.FromText(value);
                }

                if (character == '[')
                    return ParseReference();

                // Numbers must start with a digit, so ".5" fails with EXPR-014; the sign of a
                // literal comes from ParseUnary.
                if (char.IsDigit(character))
                {
                    double number = ReadNumber();
                    return read => ExpressionValue.FromNumber(number);
                }

                // Any name other than true or false is parsed as a function call, so a bare word
                // such as abc fails at the missing '('.
                if (char.IsLetter(character))
                    return ParseName(ReadName());

                throw CreateSyntaxError(
                    "[EXPR-014] Unexpected character '" + character + "' at position " +
                    GetPosition() + ".");
            }

            private Evaluator ParseGroup()
            {
                // Skips the '(' that ParsePrimary saw; the inner expression starts again at the
                // comparison level.
                position++;
                Evaluator result = ParseComparison();
                Expect(')');

                return result;
            }

            private Evaluator ParseReference()
            {
                // The name runs to the first ']', so a column name cannot contain ']'. Surrounding
                // spaces are trimmed, so "[ Price ]" refers to Price.
                int end = text.IndexOf(']', position);

                if (end < 0)
                    throw CreateSyntaxError("[EXPR-015] Close the column reference with ']'.");

                string name = text.Substring(position + 1, end - position - 1).Trim();

                if (name.Length == 0)
                    throw CreateSyntaxError(
                        "[EXPR-016] Enter a column name inside the brackets.");

                position = end + 1;
                // Recorded at parse time, whether or not this reference is later evaluated.
                References.Add(name);

                return read => ReadReference(read, name);
            }

            private Evaluator ParseName(string name)
            {
                // Lower-casing makes true, false and function names case-insensitive.
                string lower = name.ToLowerInvariant();

                if (lower == "true" || lower == "false")
                {
                    bool value = lower == "true";

                    return read => ExpressionValue.FromBoolean(value);
                }

                return ParseCall(lower);
            }

            private Evaluator ParseCall(string function)
            {
                // Spaces are allowed before '('. Arguments are separated by ';', since inside a
                // number literal ',' is a decimal mark. Empty parentheses give no arguments, which
                // ValidateArgumentCount then rejects.
                Expect('(');
                List<Evaluator> arguments = new List<Evaluator>();

                if (ReadOperator(")") == null)
                {
                    arguments.Add(ParseComparison());

                    while (ReadOperator(";") != null)
                        arguments.Add(ParseComparison());

                    Expect(')');
                }

                // Name and count are checked only after the arguments are parsed, so a syntax
                // error inside the arguments is reported first.
                ValidateArgumentCount(function, arguments.Count);

                return read => Call(function, arguments, read);
            }

            private void EnterNesting()
            {
                depth++;

                if (depth > MaximumDepth)
                    throw CreateSyntaxError("[EXPR-017] The formula is nested too deeply.");
            }

            private void SkipSpaces()
            {
                while (position < text.Length && char.IsWhiteSpace(text[position]))
                    position++;
            }

            private string GetPosition()
            {
                // Converts to a 1-based position in the full rule by adding back the "=" prefix
                // and one.
                return (position + Prefix.Length + 1).ToString(CultureInfo.InvariantCulture);
            }

            /// <summary>
            /// Skips spaces first, then takes the first listed operator that matches at the current
            /// position. With no match only the spaces are consumed and null is returned, so
            /// callers can probe for an operator.
            /// </summary>
            private string ReadOperator(params string[] operators)
            {
                SkipSpaces();

                foreach (string current in operators)
                {
                    if (string.CompareOrdinal(text, position, current, 0, current.Length) == 0)
                    {
                        position += current.Length;
                        return current;
                    }
                }

                return null;
            }

            private void Expect(char character)
            {
                if (ReadOperator(character.ToString()) != null)
                    return;

                throw CreateSyntaxError(
                    "[EXPR-018] Expected '" + character + "' at position " + GetPosition() + ".");
            }

            /// <summary>
            /// Starts on the opening quote. A doubled quote inside is an escaped quote, so "a""b"
            /// gives a"b.
            /// </summary>
            private string ReadQuotedText()
            {
                StringBuilder value = new StringBuilder();
                position++;

                while (position < text.Length)
                {
                    char current = text[position];
                    position++;

                    if (current != '"')
                    {
                        value.Append(current);
                        continue;
                    }

                    if (position < text.Length && text[position] == '"')
                    {
                        value.Append('"');
                        position++;
                        continue;
                    }

                    return value.ToString();
                }

                throw CreateSyntaxError("[EXPR-019] Close the quoted text.");
            }

            private double ReadNumber()
            {
                int start = position;
                SkipDigits();

                // Takes at most one '.' or ',' and no exponent, so 1,5 and 1.5 both parse as 1.5
                // in every culture. The invariant parse then fails only on characters such as
                // non-ASCII digits that char.IsDigit accepts.
                if (position < text.Length && (text[position] == '.' || text[position] == ','))
                {
                    position++;
                    SkipDigits();
                }

                double number;

                if (double.TryParse(
                    text.Substring(start, position - start).Replace(',', '.'),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return number;

                throw CreateSyntaxError(
                    "[EXPR-020] Invalid number at position " +
                    (start + Prefix.Length + 1).ToString() + ".");
            }

            private void SkipDigits()
            {
                while (position < text.Length && char.IsDigit(text[position]))
                    position++;
            }

            private string ReadName()
            {
                int start = position;

                // Only letters form a name, so a digit ends it: "log10(" reads "log" and then
                // fails where '(' is expected.
                while (position < text.Length && char.IsLetter(text[position]))
                    position++;

                return text.Substring(start, position - start);
            }
        }
    }
}
