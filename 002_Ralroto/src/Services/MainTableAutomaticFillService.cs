/*
 * Turns the automatic fill rule stored in each table cell into the text to write for that cell's
 * model. GetUpdates walks the cells, keeps per-call caches for dimensions, calculated values and
 * positions plus one counter service, and passes reader lambdas into GetValue. GetValue sorts a
 * rule by kind (expression, formula, counter, position, assembly quantity, calculated, linked
 * property, dimension, file field, date) and returns any other text unchanged; formulas recurse
 * back into GetValue for their parts. Failures are thrown as exceptions, which GetUpdates turns
 * into coded issues or refusals for the cell so the remaining cells still run. GetValidationError
 * and MigrateLegacyRule check and rewrite rule text without reading a model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ralroto.Models;
using ralroto.Models.Windows;
using ralroto.Services.Tables;
using ralroto.Services.Windows;

namespace ralroto.Services
{
    internal static class MainTableAutomaticFillService
    {
        /// <summary>
        /// GetCalculatedRule strips this prefix from a LinkProperties key to build the matching
        /// calculated rule, and MigrateLegacyLinkRule prepends it to a legacy rule.
        /// </summary>
        internal const string LinkedRulePrefix = "{linked-";

        private const string CalculatedRulePrefix = "{calculated-";

        internal const string SheetMetalThicknessRule = "{calculated-sheet-thickness}";

        /// <summary>
        /// This rule is not in CalculatedRules; only GetConfirmedPropertyLink passes it to the
        /// calculated reader, as a check before a thickness link is written.
        /// </summary>
        internal const string SheetMetalThicknessLinkCheckRule = "{confirmed-linked-sheet-thickness}";

        internal const string PartColorRule = "{calculated-color}";

        internal const string PartTransparencyRule = "{calculated-transparency}";

        /// <summary>
        /// Maps each linked rule to the property name written into the link text. Each key's suffix
        /// after LinkedRulePrefix also names a calculated rule, so "{linked-mass}" maps back to
        /// "{calculated-mass}" in GetCalculatedRule. SheetMetalThicknessLinkProperty is declared
        /// further down but is a const, so it already has its value here.
        /// </summary>
        private static readonly Dictionary<string, string> LinkProperties = new Dictionary<string, string>
        {
            { "{linked-material}", "SW-Material" },
            { "{linked-mass}", "SW-Mass" },
            { "{linked-density}", "SW-Density" },
            { "{linked-volume}", "SW-Volume" },
            { "{linked-surface-area}", "SW-SurfaceArea" },
            { "{linked-center-of-mass-x}", "SW-CenterofMassX" },
            { "{linked-center-of-mass-y}", "SW-CenterofMassY" },
            { "{linked-center-of-mass-z}", "SW-CenterofMassZ" },
            { "{linked-sheet-thickness}", SheetMetalThicknessLinkProperty }
        };

        /// <summary>
        /// Property names whose link GetPropertyLink refuses for .SLDASM models; the value is the
        /// issue text thrown.
        /// </summary>
        private static readonly Dictionary<string, string> PartOnlyLinkErrors = new Dictionary<string, string>
        {
            { "SW-Material", "[AUTOFILL-006] Assemblies have no material reference." },
            { SheetMetalThicknessLinkProperty, "[AUTOFILL-021] Assemblies have no sheet metal thickness reference." }
        };

        /// <summary>
        /// Older rule texts that MigrateLegacyLinkRule rewrites, for example "{material}" to
        /// "{linked-material}".
        /// </summary>
        private static readonly string[] LegacyLinkRules =
        {
            "{material}", "{mass}", "{volume}", "{surface-area}"
        };

        /// <summary>
        /// The position of a rule here is the index read from the three-element array returned by
        /// readDimensions: height 0, width 1, length 2.
        /// </summary>
        private static readonly string[] DimensionRules =
        {
            "{height}", "{width}", "{length}"
        };

        /// <summary>
        /// The order sets the axis index returned by GetCenterOfMassAxis: x is 0, y is 1, z is 2.
        /// </summary>
        private static readonly string[] CenterOfMassRules =
        {
            "{calculated-center-of-mass-x}",
            "{calculated-center-of-mass-y}",
            "{calculated-center-of-mass-z}"
        };

        /// <summary>
        /// GetValue sends any rule found here to the calculated reader. This static field is
        /// initialized in textual order after CenterOfMassRules; placed above it, Concat would
        /// receive null and the type initializer would throw.
        /// </summary>
        private static readonly string[] CalculatedRules =
            new[]
            {
                "{calculated-material}",
                "{calculated-mass}",
                "{calculated-density}",
                "{calculated-volume}",
                "{calculated-surface-area}"
            }.Concat(CenterOfMassRules).Concat(new[]
            {
                SheetMetalThicknessRule,
                PartColorRule,
                PartTransparencyRule
            })
            .ToArray();

        private const string MaterialLinkProperty = "SW-Material";

        /// <summary>
        /// GetConfirmedPropertyLink compares against this name to decide whether a link needs the
        /// thickness check first.
        /// </summary>
        private const string SheetMetalThicknessLinkProperty = "Thickness";

        /// <summary>
        /// A date rule is this prefix, a .NET date format string and a closing brace, for example
        /// "{date:dd.MM.yyyy}".
        /// </summary>
        private const string DatePrefix = "{date:";

        internal const string AssemblyQuantityRule = "{assembly-quantity}";

        internal const string PositionRule = "{position}";

        /// <summary>
        /// Builds the updates for one batch of cells in the order given. The readers are called at
        /// most once per model (and per rule for calculated values) within this call; without
        /// readCalculated every calculated rule fails with AUTOFILL-012.
        /// </summary>
        internal static AutomaticFillResult GetUpdates(
            IEnumerable<AutomaticFillCell> cells,
            DateTime date,
            Func<SWModelsData, double[]> readDimensions,
            Func<SWModelsData, string, string> readCalculated = null)
        {
            var result = new AutomaticFillResult();
            // These caches live only for this call, so cells of the same model share one read
            // while a new call reads again.
            var dimensions = new Dictionary<SWModelsData, double[]>();
            var calculated = new Dictionary<SWModelsData, Dictionary<string, string>>();
            // Positions are keyed by folder plus file name without regard to case, so the same
            // file in several cells gets one number.
            var positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var counters = new PropertyCounterService();
            // A null sequence gives an empty result with all counts at zero.
            if (cells == null)
            {
                return result;
            }

            foreach (var cell in cells)
            {
                // Null cells or cells without a model are passed over without being counted
                // anywhere.
                if (cell == null || cell.Model == null)
                {
                    continue;
                }
                if (!cell.IsCalculationEnabled)
                {
                    result.SkippedCells++;
                    continue;
                }
                if (string.IsNullOrEmpty(cell.Rule))
                {
                    result.UnconfiguredCells++;
                    continue;
                }

                try
                {
                    // A cell that already holds text keeps it unless overwriting is allowed, and
                    // counts as skipped.
                    if (!cell.OverwriteExisting && !string.IsNullOrEmpty(cell.CurrentValue))
                    {
                        result.SkippedCells++;
                        continue;
                    }

                    string value = GetValue(
                        cell.Rule,
                        cell.Model,
                        date,
                        model => GetCachedDimensions(model, dimensions, readDimensions),
                        (model, rule) => GetCachedCalculatedValue(model, rule, calculated, readCalculated),
                        model => GetPosition(model, positions),
                        rule => counters.GetValue(cell, rule));
                    // Commit is reached only after GetValue returned, so a cell whose value threw
                    // is never committed to the counters.
                    counters.Commit(cell);
                    // The new value is collected, not written; the caller applies the updates.
                    result.Updates.Add(new CellUpdate(cell.Row, cell.Column, value));
                }
                catch (FormatException error)
                {
                    AddIssue(result, cell, "[AUTOFILL-001] Invalid automatic fill rule. " + error.Message);
                }
                catch (AutomaticFillRefusalException error)
                {
                    result.Refusals.Add(new CellWriteIssue(cell.Row, cell.Column, error.Message));
                }
                catch (InvalidOperationException error)
                {
                    AddIssue(result, cell, error.Message);
                }
                catch (COMException)
                {
                    AddIssue(result, cell, "[AUTOFILL-002] SolidWorks could not read the model.");
                }
                catch (IOException)
                {
                    AddIssue(result, cell, "[AUTOFILL-003] The model file could not be read.");
                }
                catch (UnauthorizedAccessException)
                {
                    AddIssue(result, cell, "[AUTOFILL-004] Access to the model was denied.");
                }
                catch (ArgumentException)
                {
                    AddIssue(result, cell, "[AUTOFILL-009] The model reference is invalid.");
                }
            }

            return result;
        }

        /// <summary>
        /// Numbers files in the order they are first met: the first distinct file gets "0001", the
        /// second "0002", and a repeat gets its earlier number. D4 is only a minimum width, so the
        /// 10000th file gives "10000".
        /// </summary>
        private static string GetPosition(SWModelsData model, Dictionary<string, int> positions)
        {
            // The first-load file name is preferred over the current one so the key stays stable;
            // Path.Combine with an empty folder returns the name alone.
            string key = Path.Combine(model.path ?? "", model.file_name_first_load ?? model.file_name ?? "");
            if (!positions.TryGetValue(key, out int position))
            {
                position = positions.Count + 1;
                positions.Add(key, position);
            }
            return position.ToString("D4", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Resolves one rule for one model. The checks run in a fixed order, so a rule is handled
        /// by the first kind it matches, and any text matching no kind comes back from GetTextValue
        /// unchanged. The optional readers are null when this is called outside GetUpdates, which
        /// makes position and counter rules fail.
        /// </summary>
        internal static string GetValue(
            string rule,
            SWModelsData model,
            DateTime date,
            Func<SWModelsData, double[]> readDimensions,
            Func<SWModelsData, string, string> readCalculated = null,
            Func<SWModelsData, string> readPosition = null,
            Func<string, string> readCounter = null)
        {
            if (rule == null)
            {
                return "";
            }

            if (MainTableExpressionService.IsExpression(rule))
            {
                // Column names in the expression resolve through GetColumnReferenceValue, which
                // can follow property links.
                return MainTableExpressionService.Evaluate(
                    rule, name => GetColumnReferenceValue(model, name, readCalculated));
            }

            if (PropertyFormulaService.IsFormula(rule))
            {
                // Nested rules inside the formula recurse into this method with the same readers,
                // so their caches and counters are shared with the outer cell.
                return PropertyFormulaService.Evaluate(
                    PropertyFormulaService.Parse(rule),
                    name => GetReferencedPropertyValue(model, name),
                    source => GetValue(source, model, date, readDimensions,
                        readCalculated, readPosition, readCounter),
                    field => GetFormulaFieldValue(model, field));
            }

            if (PropertyCounterService.IsCounterRule(rule))
            {
                // A missing counter reader and a reader returning null both give AUTOFILL-016.
                string value = readCounter?.Invoke(rule);
                if (value == null)
                {
                    throw new InvalidOperationException(
                        "[AUTOFILL-016] A batch is required for counter numbering.");
                }
                return value;
            }

            if (rule == PositionRule)
            {
                string value = readPosition?.Invoke(model);
                if (value == null)
                {
                    throw new InvalidOperationException(
                        "[AUTOFILL-014] A batch is required for position numbering.");
                }
                return value;
            }

            if (rule == AssemblyQuantityRule)
            {
                return GetAssemblyQuantity(model);
            }

            // Calculated rules are checked before linked ones: "{calculated-mass}" reads the
            // value, while "{linked-mass}" below writes a link text.
            if (Array.IndexOf(CalculatedRules, rule) >= 0)
            {
                return GetCalculatedValue(model, rule, readCalculated);
            }

            if (LinkProperties.TryGetValue(rule, out string property))
            {
                return GetConfirmedPropertyLink(model, property, readCalculated);
            }

            int dimension = Array.IndexOf(DimensionRules, rule);
            if (dimension >= 0)
            {
                // The result must have exactly three values; for "{width}" index 1 is formatted in
                // the current culture, so 12.5 becomes "12,5" under a culture with a decimal
                // comma.
                double[] dimensions = readDimensions?.Invoke(model);
                if (dimensions == null || dimensions.Length != 3)
                {
                    throw new InvalidOperationException(
                        "[AUTOFILL-005] Model dimensions are unavailable.");
                }
                return dimensions[dimension].ToString(CultureInfo.CurrentCulture);
            }

            if (IsFileSystemRule(rule))
            {
                // The braces are removed before lookup: "{folder-name}" becomes "folder-name".
                return GetFileSystemValue(model, rule.Substring(1, rule.Length - 2));
            }

            if (IsDateRule(rule))
            {
                return date.ToString(GetDateFormat(rule), CultureInfo.CurrentCulture);
            }

            return GetTextValue(rule, model);
        }

        /// <summary>
        /// Both a missing reader and a null result give AUTOFILL-012; exceptions thrown by the
        /// reader itself pass through unchanged, which GetConfirmedPropertyLink relies on.
        /// </summary>
        private static string GetCalculatedValue(
            SWModelsData model, string rule, Func<SWModelsData, string, string> read)
        {
            string value = read == null ? null : read(model, rule);
            if (value == null)
            {
                throw new InvalidOperationException(
                    "[AUTOFILL-012] The calculated model property is unavailable.");
            }

            return value;
        }

        /// <summary>
        /// Returns 0, 1 or 2 for the x, y or z rule and -1 for any other text.
        /// </summary>
        internal static int GetCenterOfMassAxis(string rule)
        {
            return Array.IndexOf(CenterOfMassRules, rule);
        }

        /// <summary>
        /// Resolves a column name used in an expression: the two built-in names first, then a model
        /// property. A property whose value is a link text is resolved through its linked value;
        /// any other property, or a name with no property, goes to GetReferencedPropertyValue.
        /// </summary>
        private static string GetColumnReferenceValue(
            SWModelsData model,
            string name,
            Func<SWModelsData, string, string> readCalculated)
        {
            if (string.Equals(name, "file-name", StringComparison.OrdinalIgnoreCase))
            {
                return model?.file_name ?? "";
            }
            if (string.Equals(name, "configuration-name", StringComparison.OrdinalIgnoreCase))
            {
                return model?.name_config ?? "";
            }

            SolidWorksFileParameter property = FindProperty(model, name);
            if (property == null || !IsPropertyLink(property.Value))
            {
                return GetReferencedPropertyValue(model, name);
            }
            return GetLinkedPropertyValue(model, property, readCalculated);
        }

        private static string GetLinkedPropertyValue(
            SWModelsData model,
            SolidWorksFileParameter property,
            Func<SWModelsData, string, string> readCalculated)
        {
            if (property.IsResolvedValueCurrent
                && !string.IsNullOrEmpty(property.ResolvedValue)
                && !IsPropertyLink(property.ResolvedValue))
            {
                return property.ResolvedValue;
            }

            string calculatedRule = GetCalculatedRule(property.Value);
            if (calculatedRule != null && readCalculated != null)
            {
                return GetCalculatedValue(model, calculatedRule, readCalculated);
            }

            throw new InvalidOperationException(
                "[AUTOFILL-017] The linked value of \"" + property.Name
                + "\" is not resolved yet. Save the table and reload the properties,"
                + " or start SolidWorks to calculate it.");
        }

        private static bool IsPropertyLink(string value)
        {
            return value != null && value.Length > 2
                && value[0] == '"'
                && value[value.Length - 1] == '"'
                && value.IndexOf('@') > 0;
        }

        private static string GetCalculatedRule(string link)
        {
            foreach (var item in LinkProperties)
            {
                if (link.StartsWith("\"" + item.Value + "@", StringComparison.OrdinalIgnoreCase))
                {
                    return CalculatedRulePrefix + item.Key.Substring(LinkedRulePrefix.Length);
                }
            }
            return null;
        }

        /// <summary>
        /// Default parameters are skipped, names compare without regard to case, and the first
        /// match wins; a model without parameters gives null.
        /// </summary>
        private static SolidWorksFileParameter FindProperty(SWModelsData model, string name)
        {
            if (model == null)
            {
                return null;
            }
            return model.Parameters?.FirstOrDefault(item =>
                !item.IsDefault && string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A found property returns its value, with null turned into "". A name missing from the
        /// model but listed in the saved additional property rows gives "", since such a property
        /// may simply be unset; any other name fails with AUTOFILL-013.
        /// </summary>
        private static string GetReferencedPropertyValue(SWModelsData model, string name)
        {
            SolidWorksFileParameter property = FindProperty(model, name);
            if (property != null)
            {
                return property.Value ?? "";
            }

            bool isDefaultProperty = AdditionalPropertySettingsService
                .GetSavedAdditionalPropertyRows()
                .Any(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase));
            if (isDefaultProperty)
            {
                return "";
            }

            throw new InvalidOperationException(
                "[AUTOFILL-013] The referenced property is unavailable: " + name);
        }

        /// <summary>
        /// Fields other than the three names go to the file system readers, where an unknown field
        /// fails with AUTOFILL-015.
        /// </summary>
        private static string GetFormulaFieldValue(SWModelsData model, string field)
        {
            switch (field)
            {
                case "file-name":
                    return model?.file_name ?? "";
                case "configuration-name":
                    return model?.name_config ?? "";
                case "original-file-name":
                    return model?.file_name_first_load ?? "";
                default:
                    return GetFileSystemValue(model, field);
            }
        }

        /// <summary>
        /// The default branch returns the rule itself, so plain text such as "ABC" is written as
        /// given. A null model counts as "Detail".
        /// </summary>
        private static string GetTextValue(string rule, SWModelsData model)
        {
            switch (rule)
            {
                case "{file-name}":
                    return model?.file_name ?? "";
                case "{document-type}":
                    return model?.IsAssembly() == true ? "Assembly" : "Detail";
                case "{author}":
                    return Properties.Settings.Default.default_autor ?? "";
                case "{checked-by}":
                    return Properties.Settings.Default.default_checker ?? "";
                case "{approved-by}":
                    return Properties.Settings.Default.default_approver ?? "";
                default:
                    return rule;
            }
        }

        /// <summary>
        /// Caches one value per model and rule. Null is stored before the read, so when the reader
        /// throws, later cells for the same model and rule find null instead of reading again and
        /// GetCalculatedValue reports AUTOFILL-012; a null result is cached the same way.
        /// </summary>
        private static string GetCachedCalculatedValue(
            SWModelsData model,
            string rule,
            Dictionary<SWModelsData, Dictionary<string, string>> cache,
            Func<SWModelsData, string, string> read)
        {
            var byRule = cache.TryGetValue(model, out var rules)
                ? rules
                : cache[model] = new Dictionary<string, string>();
            if (!byRule.TryGetValue(rule, out string value))
            {
                byRule[rule] = null;
                value = read == null ? null : read(model, rule);
                byRule[rule] = value;
            }
            return value;
        }

        /// <summary>
        /// Same caching as GetCachedCalculatedValue: a reader that throws or returns null leaves
        /// null cached, and later dimension rules for that model fail with AUTOFILL-005.
        /// </summary>
        private static double[] GetCachedDimensions(
            SWModelsData model,
            Dictionary<SWModelsData, double[]> cache,
            Func<SWModelsData, double[]> readDimensions)
        {
            if (!cache.TryGetValue(model, out double[] dimensions))
            {
                cache[model] = null;
                dimensions = readDimensions?.Invoke(model);
                cache[model] = dimensions;
            }
            return dimensions;
        }

        private static string GetAssemblyQuantity(SWModelsData model)
        {
            // A negative quantity is treated like a missing one, so only values of zero or more
            // are written.
            if (model == null || model.AssemblyQuantity == null || model.AssemblyQuantity.Value < 0)
            {
                throw new InvalidOperationException(
                    "[AUTOFILL-011] Assembly quantity is unavailable. Load the model from an assembly first.");
            }
            return model.AssemblyQuantity.Value.ToString(CultureInfo.InvariantCulture);
        }

        private static void AddIssue(AutomaticFillResult result, AutomaticFillCell cell, string reason)
        {
            result.Issues.Add(new CellWriteIssue(cell.Row, cell.Column, reason));
        }

        /// <summary>
        /// Only the sheet metal thickness link is checked; every other property returns its link as
        /// built. The link is built first, so an assembly fails with AUTOFILL-021 before any check.
        /// The check result is discarded; only a refusal matters, and it is rethrown with an
        /// explanation in front of the reader's message. Other failures of the check, such as
        /// AUTOFILL-012, pass through.
        /// </summary>
        private static string GetConfirmedPropertyLink(
            SWModelsData model,
            string property,
            Func<SWModelsData, string, string> readCalculated)
        {
            string link = GetPropertyLink(model, property);
            if (property != SheetMetalThicknessLinkProperty)
            {
                return link;
            }

            try
            {
                GetCalculatedValue(model, SheetMetalThicknessLinkCheckRule, readCalculated);
            }
            catch (AutomaticFillRefusalException error)
            {
                throw new AutomaticFillRefusalException(
                    "[AUTOFILL-022] The sheet metal thickness link shows the default thickness of the part,"
                    + " so it is inserted only when every sheet metal body of the row configuration has this thickness."
                    + Environment.NewLine + error.Message);
            }
            return link;
        }

        internal static string GetPropertyLink(SWModelsData model, string property)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            string extension = Path.GetExtension(model.file_name_first_load ?? "");
            // The assembly check comes before the general extension check, so part-only properties
            // on an assembly get their specific message instead of AUTOFILL-007.
            if (extension.Equals(".SLDASM", StringComparison.OrdinalIgnoreCase)
                && PartOnlyLinkErrors.TryGetValue(property ?? "", out string error))
            {
                throw new InvalidOperationException(error);
            }
            if (!extension.Equals(".SLDPRT", StringComparison.OrdinalIgnoreCase)
                && !extension.Equals(".SLDASM", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "[AUTOFILL-007] A part or assembly is required for a property reference.");
            }

            string name = model.file_name;
            if (string.IsNullOrEmpty(name))
            {
                name = Path.GetFileNameWithoutExtension(model.file_name_first_load);
            }

            string config = model.name_config;
            // An empty configuration name and the localized outside-configuration name both give
            // the short "@" form.
            bool isOutsideConfiguration = string.IsNullOrEmpty(config)
                || config == Resources.Globalization.OutsideConfiguration;
            string separator = isOutsideConfiguration ? "@" : "@@" + config + "@";
            return "\"" + property + separator + name + extension + "\"";
        }

        internal static bool IsDateRule(string rule)
        {
            return rule != null && rule.StartsWith(DatePrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// The rule must end with a brace and hold at least one format character: "{date:}" throws,
        /// "{date:dd.MM.yyyy}" gives "dd.MM.yyyy". The FormatException carries only its default
        /// message, which GetUpdates appends to AUTOFILL-001.
        /// </summary>
        private static string GetDateFormat(string rule)
        {
            if (!rule.EndsWith("}", StringComparison.Ordinal) || rule.Length <= DatePrefix.Length + 1)
            {
                throw new FormatException();
            }

            return rule.Substring(DatePrefix.Length, rule.Length - DatePrefix.Length - 1);
        }

        /// <summary>
        /// Returns "" for a valid rule or the error text. In a formula only parts with source
        /// "auto" are checked, recursively, and the first error found is returned. Rules of no
        /// checked kind, including plain text, count as valid.
        /// </summary>
        internal static string GetValidationError(string rule)
        {
            if (MainTableExpressionService.IsExpression(rule))
            {
                return MainTableExpressionService.GetValidationError(rule);
            }
            if (PropertyCounterService.IsCounterRule(rule))
            {
                try
                {
                    PropertyCounterService.Parse(rule);
                    return "";
                }
                catch (FormatException error)
                {
                    return error.Message;
                }
            }
            if (PropertyFormulaService.IsFormula(rule))
            {
                try
                {
                    var formula = PropertyFormulaService.Parse(rule);
                    foreach (var part in formula.Parts.Where(part => part.Source == "auto"))
                    {
                        string error = GetValidationError(part.Value);
                        if (error.Length > 0)
                        {
                            return error;
                        }
                    }
                    return "";
                }
                catch (FormatException error)
                {
                    return error.Message;
                }
            }
            if (!IsDateRule(rule))
            {
                return "";
            }

            try
            {
                // The current time is formatted only to see whether the format throws; the text is
                // discarded. A FormatException from GetDateFormat itself also ends up as
                // AUTOFILL-008.
                DateTime.Now.ToString(GetDateFormat(rule), CultureInfo.CurrentCulture);
                return "";
            }
            catch (FormatException)
            {
                return "[AUTOFILL-008] Invalid date format. Example: {date:dd.MM.yyyy}";
            }
        }

        /// <summary>
        /// The known fields are exactly the names that GetFileSystemReader handles.
        /// </summary>
        internal static bool IsFileSystemField(string field)
        {
            return GetFileSystemReader(field) != null;
        }

        /// <summary>
        /// Requires braces around a known field, for example "{file-size-kb}"; "{}" is too short to
        /// match.
        /// </summary>
        private static bool IsFileSystemRule(string rule)
        {
            return rule.Length > 2
                && rule[0] == '{'
                && rule[rule.Length - 1] == '}'
                && IsFileSystemField(rule.Substring(1, rule.Length - 2));
        }

        private static string GetFileSystemValue(SWModelsData model, string field)
        {
            Func<FileInfo, string> read = GetFileSystemReader(field);
            if (read == null)
            {
                throw new InvalidOperationException(
                    "[AUTOFILL-015] The file information field is unavailable.");
            }

            // The file is located from the model's folder and first-load name, not its current
            // name.
            return read(GetModelFile(model));
        }

        /// <summary>
        /// Each reader works on a FileInfo: the extension loses its dot ("SLDPRT"), folder-path is
        /// the full directory and folder-name its last segment. Sizes and dates are read only when
        /// the reader runs, after GetModelFile has checked the path.
        /// </summary>
        private static Func<FileInfo, string> GetFileSystemReader(string field)
        {
            switch (field)
            {
                case "file-extension":
                    return file => file.Extension.TrimStart('.');
                case "folder-path":
                    return file => file.DirectoryName ?? "";
                case "folder-name":
                    return file => file.Directory?.Name ?? "";
                case "file-size-kb":
                    return file => GetFileSizeInKilobytes(file.Length);
                case "file-modified-date":
                    return file => GetFileDate(file.LastWriteTime);
                case "file-created-date":
                    return file => GetFileDate(file.CreationTime);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Rounds to one decimal in kilobytes of 1024 bytes: 1536 gives "1.5" and 100 gives "0.1"
        /// (0.0977 rounded), with the decimal mark of the current culture.
        /// </summary>
        private static string GetFileSizeInKilobytes(long bytes)
        {
            return Math.Round(bytes / 1024.0, 1, MidpointRounding.AwayFromZero)
                .ToString("F1", CultureInfo.CurrentCulture);
        }

        private static string GetFileDate(DateTime date)
        {
            // File dates use the user's configured format, not a format from the rule.
            return date.ToString(PropertyAutomaticFillSettingsService.GetUserDateFormat(),
                CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The path must name an existing file: a missing file and a directory both fail with
        /// AUTOFILL-018. If the file changes after this check, errors from reading the FileInfo
        /// surface in GetUpdates as IOException.
        /// </summary>
        private static FileInfo GetModelFile(SWModelsData model)
        {
            string path = Path.Combine(model?.path ?? "", model?.file_name_first_load ?? "");
            FileAttributes attributes = GetFileAttributes(path);
            if ((attributes & FileAttributes.Directory) != 0)
            {
                throw CreateMissingFileError(path);
            }
            return new FileInfo(path);
        }

        /// <summary>
        /// Turns attribute lookup failures into coded messages with the path. The not-found filter
        /// must stay ahead of the IOException filter, because both not-found types derive from
        /// IOException and would otherwise get AUTOFILL-019. An empty path, from a model with
        /// neither folder nor name, throws ArgumentException and gets AUTOFILL-019.
        /// </summary>
        private static FileAttributes GetFileAttributes(string path)
        {
            try
            {
                return File.GetAttributes(path);
            }
            catch (Exception error) when (error is FileNotFoundException
                || error is DirectoryNotFoundException)
            {
                throw CreateMissingFileError(path);
            }
            catch (Exception error) when (error is UnauthorizedAccessException
                || error is System.Security.SecurityException)
            {
                throw new InvalidOperationException(
                    "[AUTOFILL-020] Access to the model file was denied: \"" + path + "\".");
            }
            catch (Exception error) when (error is ArgumentException
                || error is NotSupportedException
                || error is IOException)
            {
                throw new InvalidOperationException(
                    "[AUTOFILL-019] The model file path is unavailable: \"" + path + "\". " + error.Message);
            }
        }

        private static InvalidOperationException CreateMissingFileError(string path)
        {
            return new InvalidOperationException(
                "[AUTOFILL-018] The model file was not found on disk: \"" + path + "\".");
        }

        /// <summary>
        /// Rewrites older rule texts to their current form. overwriteExisting starts true and only
        /// counter migration can change it. A plain rule is migrated as a whole; in a formula only
        /// "auto" parts that need migration are rewritten and the formula rebuilt, while a formula
        /// with none is returned as the original text. Text that fails to parse is returned as
        /// given.
        /// </summary>
        internal static string MigrateLegacyRule(string rule, out bool overwriteExisting)
        {
            overwriteExisting = true;
            try
            {
                if (!PropertyFormulaService.IsFormula(rule))
                {
                    return MigrateLegacyPart(rule, ref overwriteExisting);
                }

                var formula = PropertyFormulaService.Parse(rule);
                var parts = formula.Parts.Where(part => part.Source == "auto" && IsLegacyPart(part.Value)).ToList();
                if (parts.Count == 0)
                {
                    return rule;
                }

                foreach (var part in parts)
                {
                    part.Value = MigrateLegacyPart(part.Value, ref overwriteExisting);
                }
                return PropertyFormulaService.Build(formula);
            }
            catch (FormatException)
            {
                return rule;
            }
        }

        /// <summary>
        /// Every counter rule counts as needing migration; a link rule counts only when
        /// MigrateLegacyLinkRule would change it.
        /// </summary>
        private static bool IsLegacyPart(string rule)
        {
            return PropertyCounterService.IsCounterRule(rule)
                || MigrateLegacyLinkRule(rule) != rule;
        }

        private static string MigrateLegacyPart(string rule, ref bool overwriteExisting)
        {
            return PropertyCounterService.IsCounterRule(rule)
                ? PropertyCounterService.GetMigratedCounter(rule, ref overwriteExisting)
                : MigrateLegacyLinkRule(rule);
        }

        /// <summary>
        /// "{mass}" becomes "{linked-" plus "mass}", that is "{linked-mass}"; rules not in
        /// LegacyLinkRules, such as "{density}", are returned unchanged.
        /// </summary>
        private static string MigrateLegacyLinkRule(string rule)
        {
            return Array.IndexOf(LegacyLinkRules, rule) < 0
                ? rule
                : LinkedRulePrefix + rule.Substring(1);
        }
    }
}
