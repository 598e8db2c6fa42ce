/*
 * Lets the user edit default author, checker and approver names and write them into the main
 * table's rows as one history step. The boxes start from saved settings, and every later edit is
 * saved back as the new defaults. Labels show field names stored in settings rather than fixed
 * text. Applying first asks for confirmation showing row and selection counts, then closes the
 * dialog with a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Resources;
using ralroto.Services.Windows;

namespace ralroto.Forms.Dialogs
{
    using Settings = ralroto.Properties.Settings;
    public partial class AuthorCheckerApprover : DesktopWindow
    {
        /// <summary>
        /// Stays true until the constructor has filled all three boxes. Setting Text raises
        /// TextChanged, which would otherwise save half-filled defaults, for example a new author
        /// while the checker box is still empty.
        /// </summary>
        private bool isInitializing = true;

        public AuthorCheckerApprover()
        {
            InitializeComponent();
            AuthorBox.Text = Settings.Default.default_autor;
            CheckerBox.Text = Settings.Default.default_checker;
            ApproverBox.Text = Settings.Default.default_approver;
            isInitializing = false;
        }

        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // These captions take the field names from settings and are set after the base
            // localization has run.
            AuthorLabel.Text = Settings.Default.name_for_field_autor;
            CheckerLabel.Text = Settings.Default.name_for_field_checked;
            ApproverLabel.Text = Settings.Default.name_for_field_approved;
        }

        private void SaveDefaults(object sender, TextChangedEventArgs e)
        {
            if (!isInitializing)
            {
                // All three values are saved together whenever any one box changes.
                ResponsiblePersonsService.SetDefaults(AuthorBox.Text, CheckerBox.Text, ApproverBox.Text);
            }
        }

        private void ApplyResponsiblePersons(object sender, RoutedEventArgs e)
        {
            // The counts in the message come from the same list that is later passed to Apply; for
            // 10 rows with 3 selected it shows 10 and 3.
            List<WindowTableRow> rows = MainTableWindowAdapter.GetRows();
            string message = Globalization.MessageBoxActionIsValidForActiveRowsOnly + "\n" +
                Globalization.Rows + rows.Count.ToString() + "\n" +
                Globalization.Selected + rows.Count(row => row.IsSelected).ToString() + "\n" +
                Globalization.ContinueQuestion;

            // Any answer other than Yes, including closing the box, leaves both the rows and the
            // dialog untouched.
            if (System.Windows.MessageBox.Show(this, message, Title, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // Every cell change made by Apply is grouped into a single history step.
            AppServices.history.RunAsOneStep(delegate
            {
                ResponsiblePersonsService.Apply(
                    rows,
                    AppServices.columns.autor,
                    AppServices.columns.checker,
                    AppServices.columns.approver,
                    MainTableWindowAdapter.SetValue);
            });

            // Setting DialogResult closes the modal dialog and reports success to the caller.
            DialogResult = true;
        }
    }
}
