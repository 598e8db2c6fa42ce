/*
 * Modal dialog that turns the subassembly-folder checkbox into ProjectFileOrganizationOptions,
 * with a language menu that reapplies the form texts.
 */
using System.Windows.Forms;
using Ralroto.ProjectOrganization;
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.ProjectOrganizer
{
    internal partial class ProjectOrganizeForm : Form
    {
        public ProjectOrganizeForm()
        {
            InitializeComponent();
            // ApplyTexts is passed as the callback, so picking a language retranslates the open
            // form; the direct call sets the initial texts.
            AddInLanguageMenu.Fill(languageDropDown, ApplyTexts);
            ApplyTexts();
        }

        public static ProjectFileOrganizationOptions GetOptions()
        {
            using (var dialog = new ProjectOrganizeForm())
            {
                // Options are built before the using block disposes the dialog, and any result
                // other than OK returns null, which the command reads as cancel.
                return dialog.ShowDialog(SolidWorksOwnerWindow.Get()) == DialogResult.OK
                    ? dialog.CreateOptions()
                    : null;
            }
        }

        private void ApplyTexts()
        {
            AddInText.ApplyToForm(this);
        }

        private ProjectFileOrganizationOptions CreateOptions()
        {
            return new ProjectFileOrganizationOptions(
                subassemblyFolderCheckBox.Checked);
        }
    }
}
