/*
 * Runs a dialog where the user builds a property rule from an ordered list of parts, each with a
 * source (property, text, automatic value, file information or counter) and its own ordered list
 * of text operations, and previews the result for one model row. The constructors clean the
 * property names and create a PropertyFormula that every handler edits in place. After each edit,
 * UpdatePreview builds the rule string, validates it and enables Apply only when both succeed. All
 * handlers share the isLoading flag: code that fills controls sets it, so the selection and text
 * events those fills raise do not write back into the formula. AcceptFormula closes the dialog
 * with a true DialogResult only after a fresh build succeeds.
 */
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Models;
using ralroto.Models.Windows;
using ralroto.Services;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    public partial class PropertyFormulaWizard : DesktopWindow
    {
        /// <summary>
        /// Holds the trimmed, non-blank names with case-insensitive duplicates removed; its first
        /// entry is the default value for new parts and the default reference for the formula.
        /// </summary>
        private readonly System.Collections.Generic.List<string> propertyNames;
        /// <summary>
        /// Holds the formula being edited; PartsList rows are kept in the same order as
        /// formula.Parts, so a list index is also a part index.
        /// </summary>
        private readonly PropertyFormula formula;
        private readonly SWModelsData previewModel;
        /// <summary>
        /// Holds the current value of the previewed cell, never null; it is shown as the preview
        /// when the service keeps the existing value.
        /// </summary>
        private readonly string previewCurrentValue;
        private readonly bool overwriteExisting;
        /// <summary>
        /// Rule is set to empty at the start of every UpdatePreview and receives the built rule
        /// only after validation passes, so a failed build leaves it empty.
        /// </summary>
        internal string Rule { get; private set; } = "";
        /// <summary>
        /// Starts as true so that events raised while InitializeComponent and ApplyLocalization
        /// fill the controls in the constructor are ignored.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// With no names, an empty rule and no model, the wizard opens with no preview and shows
        /// the NoPreview message instead.
        /// </summary>
        public PropertyFormulaWizard()
            : this(new string[0], "", null)
        {
        }

        internal PropertyFormulaWizard(System.Collections.Generic.IEnumerable<string> names, string rule, SWModelsData model)
            : this(names, rule, model, "", true)
        {
        }

        internal PropertyFormulaWizard(
            System.Collections.Generic.IEnumerable<string> names, string rule,
            SWModelsData model, string currentValue, bool overwriteExisting = true)
        {
            // For example, names " Part ", "part", "" and null collapse to a single entry: blanks
            // are dropped, the rest are trimmed, and case-insensitive duplicates are removed.
            propertyNames = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(
                System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.Where(
                        names ?? System.Linq.Enumerable.Empty<string>(),
                        delegate(string name) { return !string.IsNullOrWhiteSpace(name); }),
                    delegate(string name) { return name.Trim(); }),
                System.StringComparer.OrdinalIgnoreCase));
            // When no property names are given, FirstOrDefault passes null as the second argument.
            formula = PropertyFormulaService.CreateFormula(
                rule,
                System.Linq.Enumerable.FirstOrDefault(propertyNames));
            previewModel = model;
            previewCurrentValue = currentValue ?? "";
            this.overwriteExisting = overwriteExisting;
            // The controls must exist before ApplyLocalization fills the pickers. isLoading is
            // cleared only after that, so the part and preview are loaded once, explicitly, by the
            // next two calls.
            InitializeComponent();
            ApplyLocalization();
            isLoading = false;
            LoadSelectedPart();
            UpdatePreview();
        }

        public override void ApplyLocalization()
        {
            // Saves the flag so that a call from the constructor, where it is still true, skips
            // the reload at the end, while a later call reloads the part editor and preview.
            bool previousLoading = isLoading;
            isLoading = true;
            try
            {
                base.ApplyLocalization();
                // Each choice stores its key (ref, text, auto, field, counter) as the option's
                // Expression and its translated label as the display text; the handlers compare
                // the selected value with these keys.
                SourcePicker.ItemsSource = new[]
                {
                    GetChoice("Source", "ref", "Property"),
                    GetChoice("Source", "text", "Text"),
                    GetChoice("Source", "auto", "Automatic value"),
                    GetChoice("Source", "field", "File information"),
                    GetChoice("Source", "counter", "Counter")
                };
                OperationPicker.ItemsSource = new[]
                {
                    GetChoice("Operation", "prefix", "Add prefix"),
                    GetChoice("Operation", "suffix", "Add suffix"),
                    GetChoice("Operation", "replace", "Replace text"),
                    GetChoice("Operation", "cut", "Remove characters"),
                    GetChoice("Operation", "lines", "Remove lines"),
                    GetChoice("Operation", "split", "Part by separator"),
                    GetChoice("Operation", "trim", "Trim spaces"),
                    GetChoice("Operation", "upper", "Uppercase"),
                    GetChoice("Operation", "lower", "Lowercase")
                };
                // Part titles also use translated text, such as the counter label and "(Empty)",
                // so they are rebuilt here. Max(0, …) turns the initial selection of -1 into the
                // first part.
                RefreshParts(System.Math.Max(0, PartsList.SelectedIndex));
            }
            finally
            {
                isLoading = previousLoading;
            }
            if (!isLoading)
            {
                LoadSelectedPart();
                UpdatePreview();
            }
        }

        private AutomaticFillOption GetChoice(string group, string key, string fallback)
        {
            // Looks up a key such as "Source.ref" and falls back to the given English text.
            return new AutomaticFillOption(key, GetText(group + "." + key, fallback), "");
        }

        /// <summary>
        /// The text source gets no options, only free entry, and the counter source hides the value
        /// panel in favour of the counter fields.
        /// </summary>
        private void SetValueOptions(string source)
        {
            System.Collections.Generic.IEnumerable<AutomaticFillOption> options =
                System.Linq.Enumerable.Empty<AutomaticFillOption>();
            if (source == "ref")
            {
                options = System.Linq.Enumerable.Select(propertyNames,
                    delegate(string name) { return new AutomaticFillOption(name, name, ""); });
            }
            if (source == "auto")
            {
                // Leaves out empty expressions, formulas and counter rules, so an automatic value
                // cannot nest another formula or a counter.
                options = System.Linq.Enumerable.Where(
                    PropertyAutomaticFillSettingsService.GetOptions(),
                    delegate(AutomaticFillOption option)
                    { return option.Expression.Length > 0 && !PropertyFormulaService.IsFormula(option.Expression) &&
                             !PropertyCounterService.IsCounterRule(option.Expression); });
            }
            if (source == "field")
            {
                options = System.Linq.Enumerable.Concat(new[]
                {
                    GetChoice("Field", "file-name", "File name"),
                    GetChoice("Field", "configuration-name", "Configuration name"),
                    GetChoice("Field", "original-file-name", "Original file name")
                }, PropertyAutomaticFillSettingsService.GetFileSystemFields());
            }
            // Editable only for text and auto. This decides whether ChangeSourceText or
            // SelectSourceValue writes the value back, so only one of them acts for a given
            // source.
            ValuePicker.IsEditable = source == "text" || source == "auto";
            ValuePicker.ItemsSource = System.Linq.Enumerable.ToArray(options);
            SourceValuePanel.Visibility = source == "counter" ?
                Visibility.Collapsed : Visibility.Visible;
            CounterPanel.Visibility = source == "counter" ?
                Visibility.Visible : Visibility.Collapsed;
        }

        private PropertyFormulaPart GetSelectedPart()
        {
            int selection = PartsList.SelectedIndex;
            // Returns null when nothing is selected or when the index no longer falls inside
            // formula.Parts.
            return selection < 0 || selection >= formula.Parts.Count ?
                null : formula.Parts[selection];
        }

        private void RefreshParts(int selection)
        {
            PartsList.Items.Clear();
            foreach (PropertyFormulaPart part in formula.Parts)
                PartsList.Items.Add(GetPartTitle(part));
            // Clamps the requested row: asking for index 3 in a two-part list selects index 1, and
            // with no parts Count - 1 is -1, which clears the selection.
            PartsList.SelectedIndex = System.Math.Min(selection, formula.Parts.Count - 1);
        }

        private string GetPartTitle(PropertyFormulaPart part)
        {
            // A counter part is titled with its start text, for example "Counter: 0001", instead
            // of the raw rule.
            if (GetPartSource(part) == "counter")
                return GetText("Source.counter", "Counter") + ": " +
                    PropertyCounterService.Parse(part.Value).StartText;
            string value = string.IsNullOrEmpty(part.Value) ?
                GetText("EmptyText", "(Empty)") : part.Value;
            // Line breaks become spaces so a multi-line text value stays on one list row.
            return value.Replace("\r", " ").Replace("\n", " ");
        }

        private void SelectPart(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading) return;
            LoadSelectedPart();
            UpdatePreview();
        }

        private void LoadSelectedPart()
        {
            PropertyFormulaPart part = GetSelectedPart();
            // Setting the pickers below would otherwise fire ChangeSource and the value handlers,
            // which would reset the part's value to a default.
            isLoading = true;
            try
            {
                string source = GetPartSource(part);
                SourcePicker.SelectedValue = source;
                SetValueOptions(source);
                // Both SelectedValue and Text are set because the picker may be a pick-only list
                // or an editable box, depending on the source.
                ValuePicker.SelectedValue = part == null ? null : part.Value;
                ValuePicker.Text = part == null ? "" : part.Value;
                // part cannot be null here, because GetPartSource returns "counter" only for a
                // non-null part.
                if (source == "counter") LoadCounterSettings(part.Value);
                SourcePicker.IsEnabled = part != null;
                ValuePicker.IsEnabled = part != null;
                AddStepButton.IsEnabled = part != null;
                // With -1 no step is selected, since Min(-1, …) stays -1.
                RefreshSteps(-1);
            }
            finally
            {
                isLoading = false;
            }
            // Runs after the flag is cleared; with no step selected it resets the step editor to
            // its defaults.
            LoadSelectedStep();
        }

        private void ChangeSource(object sender, SelectionChangedEventArgs e)
        {
            if (isLoading || GetSelectedPart() == null) return;
            PropertyFormulaPart part = GetSelectedPart();
            string source = System.Convert.ToString(SourcePicker.SelectedValue);
            // A counter part is stored with the "auto" source and a counter rule as its value;
            // GetPartSource maps it back to "counter" when that rule validates.
            part.Source = source == "counter" ? "auto" : source;
            isLoading = true;
            try
            {
                SetValueOptions(source);
                AutomaticFillOption first = System.Linq.Enumerable.FirstOrDefault(
                    System.Linq.Enumerable.OfType<AutomaticFillOption>(ValuePicker.Items));
                // A new counter gets a default rule. Other sources take the first option's
                // Expression, or an empty string for text, which has no options.
                part.Value = source == "counter" ?
                    "{counter:0001:rows}" :
                    first == null ? "" : first.Expression;
                ValuePicker.SelectedValue = part.Value;
                ValuePicker.Text = part.Value;
                if (source == "counter") LoadCounterSettings(part.Value);
            }
            finally
            {
                isLoading = false;
            }
            // Called after the loading block so the part title and preview pick up the new default
            // value.
            UpdateSourceValue(part.Value);
        }

        private void ChangeSourceText(object sender, TextChangedEventArgs e)
        {
            // Runs only for editable sources (text and auto), where typed text is the value.
            if (!isLoading && ValuePicker.IsEditable) UpdateSourceValue(ValuePicker.Text);
        }

        private void SelectSourceValue(object sender, SelectionChangedEventArgs e)
        {
            // Runs only for pick-only sources, where the chosen option's value is stored.
            if (!isLoading && !ValuePicker.IsEditable)
                UpdateSourceValue(System.Convert.ToString(ValuePicker.SelectedValue));
        }

        private void UpdateSourceValue(string value)
        {
            PropertyFormulaPart part = GetSelectedPart();
            if (part == null) return;
            part.Value = value;
            RefreshSelectedPartTitle();
            UpdatePreview();
        }

        private void RefreshSelectedPartTitle()
        {
            int selection = PartsList.SelectedIndex;
            if (selection < 0) return;
            // Replacing the list item can disturb the selection, so the index is restored under
            // the flag to keep SelectPart from reloading the whole part editor.
            isLoading = true;
            try
            {
                PartsList.Items[selection] = GetPartTitle(GetSelectedPart());
                PartsList.SelectedIndex = selection;
            }
            finally
            {
                isLoading = false;
            }
        }

        private void AddPart(object sender, RoutedEventArgs e)
        {
            // A new part references the first property name when there is one; otherwise it is
            // empty text.
            formula.Parts.Add(new PropertyFormulaPart
            {
                Source = propertyNames.Count > 0 ? "ref" : "text",
                Value = System.Linq.Enumerable.FirstOrDefault(propertyNames) ?? ""
            });
            RefreshEditor(formula.Parts.Count - 1);
        }

        private void RemovePart(object sender, RoutedEventArgs e)
        {
            int selected = PartsList.SelectedIndex;
            if (selected < 0) return;
            formula.Parts.RemoveAt(selected);
            // Selects the previous part. Removing the only part asks for index 0, which
            // RefreshParts clamps to -1.
            RefreshEditor(System.Math.Max(0, selected - 1));
        }

        private void MovePart(object sender, RoutedEventArgs e)
        {
            // The button Tag carries a signed offset such as "-1" or "1".
            int selection = MoveItem(formula.Parts, PartsList.SelectedIndex,
                (string)((Button)sender).Tag);
            RefreshEditor(selection);
        }

        private void RefreshEditor(int selection)
        {
            isLoading = true;
            try { RefreshParts(selection); }
            finally { isLoading = false; }
            LoadSelectedPart();
            UpdatePreview();
        }

        private static int MoveItem<T>(System.Collections.Generic.IList<T> items,
            int index, string offset)
        {
            // For example, index 2 with offset "-1" gives target 1, and the item moves there. If
            // the index or target is out of range, the list is left unchanged and the old index is
            // returned.
            int target = index + int.Parse(offset);
            if (index < 0 || target < 0 || target >= items.Count) return index;
            T item = items[index];
            items.RemoveAt(index);
            items.Insert(target, item);
            return target;
        }

        private static string GetPartSource(PropertyFormulaPart part)
        {
            // A null part counts as "text". An "auto" part counts as a counter only if its value
            // is a counter rule that also passes validation.
            return part != null && part.Source == "auto" &&
                PropertyCounterService.IsCounterRule(part.Value) &&
                MainTableAutomaticFillService.GetValidationError(part.Value).Length == 0 ?
                "counter" : part?.Source ?? "text";
        }

        private void LoadCounterSettings(string rule)
        {
            PropertyCounterSettings settings = PropertyCounterService.Parse(rule);
            CounterStart.Text = settings.StartText;
            CounterByFile.IsChecked = settings.CountByFile;
        }

        private void ChangeCounterSettings(object sender, RoutedEventArgs e)
        {
            if (isLoading) return;
            // Comes before the title refresh because UpdatePreview, through UpdateCounterRule,
            // writes the counter fields into part.Value, which the title then reads.
            UpdatePreview();
            RefreshSelectedPartTitle();
        }

        private void UpdateCounterRule()
        {
            // Reads the picker rather than part.Source, because counter parts are stored with the
            // "auto" source.
            if (System.Convert.ToString(SourcePicker.SelectedValue) != "counter") return;
            PropertyFormulaPart part = GetSelectedPart();
            if (part == null) return;
            part.Value = PropertyCounterService.Build(new PropertyCounterSettings
            {
                StartText = CounterStart.Text,
                CountByFile = CounterByFile.IsChecked == true
            });
        }

        private void RefreshSteps(int selection)
        {
            StepsList.Items.Clear();
            PropertyFormulaPart part = GetSelectedPart();
            if (part == null) return;
            foreach (PropertyFormulaStep step in part.Steps)
            {
                // First throws if a step's operation is not one of the operation picker's keys.
                AutomaticFillOption operation = System.Linq.Enumerable.First(
                    System.Linq.Enumerable.OfType<AutomaticFillOption>(OperationPicker.Items),
                    delegate(AutomaticFillOption item) { return item.Expression == step.Operation; });
                // Produces titles such as "Add prefix: ABC" or "Replace text: a → b"; empty
                // arguments are omitted.
                StepsList.Items.Add(operation.Label +
                    (step.First.Length > 0 ? ": " + step.First : "") +
                    (step.Second.Length > 0 ? " → " + step.Second : ""));
            }
            StepsList.SelectedIndex = System.Math.Min(selection, part.Steps.Count - 1);
        }

        private void SelectStep(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoading) LoadSelectedStep();
        }

        private void LoadSelectedStep()
        {
            PropertyFormulaPart part = GetSelectedPart();
            // With no part or no selected step, the editor resets to "prefix" with empty arguments
            // and Update is disabled.
            PropertyFormulaStep step = part == null || StepsList.SelectedIndex < 0 ?
                null : part.Steps[StepsList.SelectedIndex];
            OperationPicker.SelectedValue = step == null ? "prefix" : step.Operation;
            FirstArgument.Text = step == null ? "" : step.First;
            SecondArgument.Text = step == null ? "" : step.Second;
            UpdateStepButton.IsEnabled = step != null;
            UpdateArgumentFields();
        }

        private void ChangeOperation(object sender, SelectionChangedEventArgs e)
        {
            if (!isLoading) UpdateArgumentFields();
        }

        private void UpdateArgumentFields()
        {
            string operation = System.Convert.ToString(OperationPicker.SelectedValue);
            // The value is empty when the picker has no selection, and then the fields are left as
            // they are.
            if (operation.Length == 0) return;
            int arguments = PropertyFormulaService.GetArgumentCount(operation);
            FirstArgumentPanel.Visibility = arguments > 0 ?
                Visibility.Visible : Visibility.Collapsed;
            SecondArgumentPanel.Visibility = arguments > 1 ?
                Visibility.Visible : Visibility.Collapsed;
            FirstArgumentLabel.Text = GetArgumentLabel(operation, 0);
            SecondArgumentLabel.Text = GetArgumentLabel(operation, 1);
            // Only empty fields that take numbers are filled, so text the user already typed is
            // kept when the operation changes.
            SetDefaultNumber(FirstArgument, operation, 0);
            SetDefaultNumber(SecondArgument, operation, 1);
        }

        private string GetArgumentLabel(string operation, int argumentIndex)
        {
            bool first = argumentIndex == 0;
            switch (operation)
            {
                case "cut":
                case "lines":
                    if (!first) return GetText("FromEnd", "From end");
                    return GetText("FromStart", "From start");
                case "split":
                    if (first) return GetText("Separator", "Separator");
                    return GetText("PartNumber", "Part number");
                case "replace":
                    if (first) return GetText("FindText", "Find");
                    return GetText("Replacement", "Replacement");
                default:
                    if (first) return GetText("Text", "Text");
                    return GetText("Replacement", "Replacement");
            }
        }

        private static void SetDefaultNumber(TextBox field, string operation, int argumentIndex)
        {
            if (field.Text.Length > 0 || !PropertyFormulaService.IsNumericArgument(operation, argumentIndex))
                return;
            // For example, the part number of "split" defaults to 1, and other numeric arguments
            // default to 0.
            field.Text = operation == "split" ? "1" : "0";
        }

        private void SaveStep(object sender, RoutedEventArgs e)
        {
            PropertyFormulaPart part = GetSelectedPart();
            if (part == null) return;
            try
            {
                // A FormatException from building the step leaves the steps unchanged and shows
                // the message in the status line.
                PropertyFormulaStep step = PropertyFormulaService.CreateStep(
                    System.Convert.ToString(OperationPicker.SelectedValue),
                    FirstArgument.Text, SecondArgument.Text);
                int index = StepsList.SelectedIndex;
                // The "update" tag replaces the selected step and does nothing when no step is
                // selected; any other tag appends the step and selects it.
                if ((string)((Button)sender).Tag == "update")
                {
                    if (index < 0) return;
                    part.Steps[index] = step;
                }
                else
                {
                    part.Steps.Add(step);
                    index = part.Steps.Count - 1;
                }
                RefreshStepEditor(index);
            }
            catch (System.FormatException error)
            {
                StatusMessage.Text = error.Message;
            }
        }

        private void RemoveStep(object sender, RoutedEventArgs e)
        {
            PropertyFormulaPart part = GetSelectedPart();
            int index = StepsList.SelectedIndex;
            if (part == null || index < 0) return;
            part.Steps.RemoveAt(index);
            // Selects the previous step; removing the first one gives -1, which means no
            // selection.
            RefreshStepEditor(index - 1);
        }

        private void MoveStep(object sender, RoutedEventArgs e)
        {
            PropertyFormulaPart part = GetSelectedPart();
            if (part == null) return;
            int selection = MoveItem(part.Steps, StepsList.SelectedIndex,
                (string)((Button)sender).Tag);
            RefreshStepEditor(selection);
        }

        private void RefreshStepEditor(int selection)
        {
            isLoading = true;
            try { RefreshSteps(selection); }
            finally { isLoading = false; }
            LoadSelectedStep();
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Everything is cleared first, so any failure below leaves Rule empty and Apply
            // disabled.
            Rule = "";
            FormulaText.Text = "";
            PreviewText.Text = "";
            ApplyButton.IsEnabled = false;
            try
            {
                // Writes the counter fields into the selected part so the build sees their latest
                // values.
                UpdateCounterRule();
                string rule = PropertyFormulaService.Build(formula);
                string validationError = MainTableAutomaticFillService.GetValidationError(rule);
                // A validation message is raised as a FormatException so it shares the catch path
                // with build errors.
                if (validationError.Length > 0) throw new System.FormatException(validationError);
                Rule = rule;
                FormulaText.Text = rule;
                ApplyButton.IsEnabled = true;
                ShowPreview(rule);
            }
            catch (System.FormatException error)
            {
                // On success ShowPreview sets or clears the status line; here it only reports the
                // failure.
                StatusMessage.Text = error.Message;
            }
        }

        private void ShowPreview(string rule)
        {
            if (previewModel == null)
            {
                StatusMessage.Text = GetText("NoPreview",
                    "Load a row in the main table to preview its values.");
                return;
            }
            // Previews a single cell built from the chosen row, using the current time.
            AutomaticFillResult preview = MainTableAutomaticFillService.GetUpdates(
                new[] { new AutomaticFillCell
                {
                    Model = previewModel,
                    Rule = rule,
                    CurrentValue = previewCurrentValue,
                    OverwriteExisting = overwriteExisting
                } }, System.DateTime.Now, null, null);
            // Only the first issue's reason is shown.
            if (preview.Issues.Count > 0)
            {
                StatusMessage.Text = GetText("PreviewUnavailable", "Preview unavailable: ") +
                    preview.Issues[0].Reason;
                return;
            }
            // When the service skips the cell, the preview shows the existing value and explains
            // that Overwrite is off.
            if (preview.SkippedCells > 0)
            {
                PreviewText.Text = previewCurrentValue;
                StatusMessage.Text = GetText("ExistingValueKept",
                    "The existing value is kept because Overwrite is off for this property.");
                return;
            }
            StatusMessage.Text = "";
            CellUpdate first = System.Linq.Enumerable.FirstOrDefault(preview.Updates);
            PreviewText.Text = first == null ? "" : first.Value;
        }

        private void AcceptFormula(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
            // Rebuilds first so that counter edits made since the last preview count; the dialog
            // closes only if that build succeeded.
            if (ApplyButton.IsEnabled) DialogResult = true;
        }
    }
}
