/*
 * Lets the user change one target column across the rows of the main table in three ways: build
 * values from up to four parts, replace found text, or trim by start and end counts. Each of the
 * four part slots is a combo box, matched by position with a counter-start text box and a
 * count-by-file check box. The three controls of a slot are read together into a NamePart. The
 * target column and part columns come from the current selection, or from a matching column title
 * when the text was typed. Every action goes through RunAction, which runs it through the
 * history's RunAsOneStep and turns ArgumentExceptions into message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Models.Windows;
using static ralroto.Resources.Globalization;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    /// <summary>
    /// Builds, replaces or trims text in a target column of the main table.
    /// </summary>
    public partial class NameConstructorForm : DesktopWindow
    {
        /// <summary>
        /// The constructor takes this snapshot of the main table's columns once; the option lists
        /// and all title lookups read from it.
        /// </summary>
        private readonly List<WindowTableColumn> columns;

        public NameConstructorForm()
        {
            InitializeComponent();
            Topmost = true;
            columns = MainTableWindowAdapter.GetColumns();
            // Only editable columns are offered as targets, matching the typed-title fallback in
            // GetTargetColumn.
            comboBox_will_change.ItemsSource = columns.Where(column => column.IsEditable).ToList();

            // Fills each part slot and sets the enabled state of its counter controls from the
            // slot's initial text.
            foreach (var box in GetPartBoxes())
            {
                SetPartOptions(box);
                SetCounterOptionsEnabled(box);
            }
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            FindLabel.Text = GetWindowText("PropertyFormulaWizard", "FindText", "Find");
            ReplacementLabel.Text = GetWindowText("PropertyFormulaWizard", "Replacement", "Replacement");
        }

        /// <summary>
        /// These three arrays run in parallel: index 0 of each belongs to the first slot, and
        /// SetCounterOptionsEnabled depends on that order.
        /// </summary>
        private ComboBox[] GetPartBoxes() => new[] { comboBox1, comboBox2, comboBox3, comboBox4 };
        private TextBox[] GetCounterBoxes() => new[] { textBox1, textBox2, textBox3, textBox4 };
        private CheckBox[] GetCountByFileBoxes() => new[]
        {
            checkBox1_counter_files,
            checkBox2_counter_files,
            checkBox3_counter_files,
            checkBox4_counter_files
        };

        private void SetPartOptions(ComboBox box)
        {
            // Options start with an empty entry and the counter label, then the columns, then the
            // outside-configuration label; the three listed column indexes are offered as sources
            // even when they are not editable.
            var options = new List<object> { string.Empty, NameDesigner_Counter };
            options.AddRange(columns.Where(column => column.IsEditable ||
                column.Index == AppServices.columns.name_config ||
                column.Index == AppServices.columns.material_calculated ||
                column.Index == AppServices.columns.weight_calculated));
            options.Add(OutsideConfiguration);
            box.ItemsSource = options;
        }

        private int GetTargetColumn()
        {
            // A typed title is accepted only when it names an editable column; otherwise this
            // throws an ArgumentException with the select-a-target message, which RunAction shows.
            var column = comboBox_will_change.SelectedItem as WindowTableColumn ??
                columns.FirstOrDefault(item => item.Title == comboBox_will_change.Text && item.IsEditable);

            if (column == null)
                throw new ArgumentException(SelectATargetColumn);

            return column.Index;
        }

        private NamePart GetPart(ComboBox box, TextBox counter, CheckBox byFile)
        {
            var column = GetPartColumn(box);

            return new NamePart
            {
                Kind = GetPartKind(box, column),
                Column = column == null ? 0 : column.Index,
                Text = box.Text,
                CounterStart = counter.Text,
                CountByFile = byFile.IsChecked.GetValueOrDefault()
            };
        }

        private WindowTableColumn GetPartColumn(ComboBox box)
        {
            // Unlike the target lookup, a typed title here matches any column, editable or not.
            return box.SelectedItem as WindowTableColumn ??
                columns.FirstOrDefault(item => item.Title == box.Text);
        }

        private static NamePartKind GetPartKind(ComboBox box, WindowTableColumn column)
        {
            // Order matters here: a matched column wins, so a column titled like the counter label
            // is read as a column. Any other unmatched text, including empty text, becomes a
            // literal Text part.
            if (column != null)
                return NamePartKind.Column;

            if (box.Text == NameDesigner_Counter)
                return NamePartKind.Counter;

            return box.Text == OutsideConfiguration ? NamePartKind.OutsideConfiguration : NamePartKind.Text;
        }

        private void UpdateCounterOptions(object sender, RoutedEventArgs e)
        {
            SetCounterOptionsEnabled(sender as ComboBox);
        }

        private void SetCounterOptionsEnabled(ComboBox box)
        {
            // A box outside the four slots, or a null sender from a failed cast, gives -1 and
            // changes nothing.
            int index = Array.IndexOf(GetPartBoxes(), box);
            if (index < 0)
                return;

            // Counter start and count-by-file are enabled only for a counter part; for example,
            // picking the counter label in comboBox2 enables textBox2 and checkBox2_counter_files.
            bool enabled = GetPartKind(box, GetPartColumn(box)) == NamePartKind.Counter;
            GetCounterBoxes()[index].IsEnabled = enabled;
            GetCountByFileBoxes()[index].IsEnabled = enabled;
        }

        private void ApplyConstructedNames(object sender, RoutedEventArgs e)
        {
            RunAction(() =>
            {
                // Parts are read in slot order 1 to 4, and empty slots are still passed on, as
                // Text parts with empty text.
                var parts = new[]
                {
                    GetPart(comboBox1, textBox1, checkBox1_counter_files),
                    GetPart(comboBox2, textBox2, checkBox2_counter_files),
                    GetPart(comboBox3, textBox3, checkBox3_counter_files),
                    GetPart(comboBox4, textBox4, checkBox4_counter_files)
                };

                // GetTargetColumn is evaluated as an argument, so a missing target throws before
                // Apply is called.
                new NameConstructionService().Apply(MainTableWindowAdapter.GetRows(), parts,
                    GetTargetColumn(), checkBox_false_if_change.IsChecked.GetValueOrDefault(),
                    MainTableWindowAdapter.SetValue);
            });
        }

        private void ReplaceText(object sender, RoutedEventArgs e)
        {
            // Replace writes through SetValueWithoutHistory, whereas Apply and Trim write through
            // SetValue.
            RunAction(() => NameConstructionService.Replace(MainTableWindowAdapter.GetRows(),
                GetTargetColumn(), textBox_find.Text, textBox_for_replace.Text,
                MainTableWindowAdapter.SetValueWithoutHistory));
        }

        private void TrimText(object sender, RoutedEventArgs e)
        {
            // Both counts must parse as integers before anything runs; negative values parse, and
            // this method does not check their range.
            if (!int.TryParse(textBox_count_start.Text, out int start))
            {
                MessageBox.Show(this, SpecifyCharactersNumber);
                return;
            }

            if (!int.TryParse(textBox_count_end.Text, out int end))
            {
                MessageBox.Show(this, SpecifyCharactersNumber);
                return;
            }

            RunAction(() => NameConstructionService.Trim(MainTableWindowAdapter.GetRows(),
                GetTargetColumn(), start, end, MainTableWindowAdapter.SetValue));
        }

        private void RunAction(Action action)
        {
            // Only ArgumentException is caught and shown under the window title; other exceptions
            // propagate to the caller.
            try { AppServices.history.RunAsOneStep(action); }
            catch (ArgumentException ex) { MessageBox.Show(this, ex.Message, Title); }
        }
    }
}
