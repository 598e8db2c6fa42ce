using System.Drawing;
using System.Windows.Forms;
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.ProjectOrganizer
{
    partial class ProjectOrganizeForm
    {
        private System.ComponentModel.IContainer components = null;
        private ToolStrip languageToolStrip;
        private ToolStripDropDownButton languageDropDown;
        private Label warningLabel;
        private CheckBox subassemblyFolderCheckBox;
        private Label hintLabel;
        private FlowLayoutPanel buttonsPanel;
        private Button cancelButton;
        private Button okButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            warningLabel = new Label();
            subassemblyFolderCheckBox = new CheckBox();
            hintLabel = new Label();
            buttonsPanel = new FlowLayoutPanel();
            cancelButton = new Button();
            okButton = new Button();
            languageToolStrip = new ToolStrip();
            languageDropDown = new ToolStripDropDownButton();
            buttonsPanel.SuspendLayout();
            languageToolStrip.SuspendLayout();
            SuspendLayout();

            //
            // warningLabel
            //
            warningLabel.Location = new Point(12, 12);
            warningLabel.Name = "warningLabel";
            warningLabel.Size = new Size(446, 100);
            warningLabel.TabIndex = 0;
            warningLabel.Text =
                "The project will be reorganized. Files move into other folders, and the references of "
                + "every SolidWorks file in the project folder are updated to the new locations. "
                + "Run the command from the top level assembly.\r\n\r\n"
                + "Open project documents are closed and reopened afterwards. Save them first: "
                + "the command stops if any document still has unsaved changes.";

            //
            // subassemblyFolderCheckBox
            //
            subassemblyFolderCheckBox.AutoSize = true;
            subassemblyFolderCheckBox.Location = new Point(12, 120);
            subassemblyFolderCheckBox.Name = "subassemblyFolderCheckBox";
            subassemblyFolderCheckBox.Size = new Size(263, 19);
            subassemblyFolderCheckBox.TabIndex = 1;
            subassemblyFolderCheckBox.Text = "Create a separate folder for every subassembly";
            subassemblyFolderCheckBox.UseVisualStyleBackColor = true;

            //
            // hintLabel
            //
            hintLabel.ForeColor = SystemColors.GrayText;
            hintLabel.Location = new Point(12, 148);
            hintLabel.Name = "hintLabel";
            hintLabel.Size = new Size(446, 68);
            hintLabel.TabIndex = 2;
            hintLabel.Text =
                "Parts go to the parts folder, and parts whose name carries a standard abbreviation "
                + "(ISO, DIN, ANSI, ДСТУ, DSTU, ГОСТ) go to the standard folder. Every file named like "
                + "a moved document travels with it. Library files outside the project folder stay where they are.";

            //
            // buttonsPanel
            //
            buttonsPanel.Controls.Add(cancelButton);
            buttonsPanel.Controls.Add(okButton);
            buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonsPanel.Location = new Point(72, 222);
            buttonsPanel.Name = "buttonsPanel";
            buttonsPanel.Size = new Size(386, 35);
            buttonsPanel.TabIndex = 3;
            buttonsPanel.WrapContents = false;

            //
            // cancelButton
            //
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(368, 3);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 27);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;

            //
            // okButton
            //
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(287, 3);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 27);
            okButton.TabIndex = 0;
            okButton.Text = "Organize";
            okButton.UseVisualStyleBackColor = true;

            //
            // languageToolStrip
            //
            languageToolStrip.Dock = DockStyle.None;
            languageToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            languageToolStrip.ImageScalingSize = new Size(20, 20);
            languageToolStrip.Items.AddRange(new ToolStripItem[] { languageDropDown });
            languageToolStrip.Location = new Point(10, 226);
            languageToolStrip.Name = "languageToolStrip";
            languageToolStrip.RenderMode = ToolStripRenderMode.System;
            languageToolStrip.Size = new Size(62, 27);
            languageToolStrip.TabIndex = 4;
            languageToolStrip.TabStop = false;

            //
            // languageDropDown
            //
            languageDropDown.DisplayStyle = ToolStripItemDisplayStyle.Image;
            languageDropDown.ImageScaling = ToolStripItemImageScaling.None;
            languageDropDown.Name = "languageDropDown";
            languageDropDown.Size = new Size(38, 24);

            //
            // ProjectOrganizeForm
            //
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(470, 269);
            Controls.Add(languageToolStrip);
            Controls.Add(buttonsPanel);
            Controls.Add(hintLabel);
            Controls.Add(subassemblyFolderCheckBox);
            Controls.Add(warningLabel);
            Font = new Font("Segoe UI", 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProjectOrganizeForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Organize project";
            buttonsPanel.ResumeLayout(false);
            languageToolStrip.ResumeLayout(false);
            languageToolStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
