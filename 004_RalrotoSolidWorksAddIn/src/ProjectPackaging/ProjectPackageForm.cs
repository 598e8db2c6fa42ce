using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// Modal dialog with one radio button per packaging mode; each mode adds to the one above it.
    /// </summary>
    internal sealed class ProjectPackageForm : Form
    {
        /// <summary>
        /// Keys are the radio buttons, so the chosen mode is found from whichever button is
        /// checked.
        /// </summary>
        private readonly Dictionary<RadioButton, ProjectPackageMode> _modes = new Dictionary<RadioButton, ProjectPackageMode>();

        public ProjectPackageForm()
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(12) };
            // The order of these calls is the order on screen, top to bottom, each mode adding to
            // the one above.
            AddMode(panel, ProjectPackageMode.ModelsOnly, "The model and the files it references");
            AddMode(panel, ProjectPackageMode.IncludeDrawings, "Also the drawings in its folder that show a packed model");
            AddMode(panel, ProjectPackageMode.IncludeMatchingFiles, "Also the files with the same name as a packed file");
            AddMode(panel, ProjectPackageMode.EntireFolder, "Also everything else in the folder of the model");
            var okButton = new Button { Name = "okButton", Text = "Pack", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttonsPanel = new FlowLayoutPanel { Name = "buttonsPanel", AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            // RightToLeft puts the first added, Cancel, at the right edge, with Pack to its left.
            buttonsPanel.Controls.AddRange(new Control[] { cancelButton, okButton });
            panel.Controls.Add(buttonsPanel);
            // One button is checked from the start, so GetOptions always finds a checked one;
            // First would throw if none were.
            _modes.Keys.First().Checked = true;

            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(400, 190);
            Controls.Add(panel);
            Font = new Font("Segoe UI", 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProjectPackageForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Pack to ZIP";
            // Called after every control and text is set, so it sees the finished form.
            AddInText.ApplyToForm(this);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled.
        /// </summary>
        public static ProjectPackageOptions GetOptions()
        {
            using (var dialog = new ProjectPackageForm())
            {
                // The SOLIDWORKS window owns the dialog, so CenterParent places it over that
                // window.
                return dialog.ShowDialog(SolidWorksOwnerWindow.Get()) == DialogResult.OK
                    ? new ProjectPackageOptions { Mode = dialog._modes.First(choice => choice.Key.Checked).Value }
                    : null;
            }
        }

        private void AddMode(FlowLayoutPanel panel, ProjectPackageMode mode, string text)
        {
            // The control name comes from the enum name, e.g. "ModelsOnlyRadioButton".
            var radioButton = new RadioButton { Name = mode + "RadioButton", Text = text, AutoSize = true };
            _modes.Add(radioButton, mode);
            panel.Controls.Add(radioButton);
        }
    }
}
