/*
 * Lets the user pick a BOM preview image style and view in a modal dialog and returns them as
 * BomPreviewOptions. GetOptions loads the starting options into the radio buttons with SetOptions,
 * shows the dialog and, only on OK, reads them back with CreateOptions. Two dictionaries pair each
 * button with its enum value, so both directions loop over the same pairs. The view group is
 * enabled only while a non-thumbnail style is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    internal class BomPreviewOptionsForm : Form
    {
        /// <summary>
        /// Style buttons paired with the style each stands for.
        /// </summary>
        private readonly Dictionary<RadioButton, BomPreviewStyle> _styles;
        private readonly Dictionary<RadioButton, BomPreviewView> _views;

        private IContainer components;
        private GroupBox styleGroupBox;
        private RadioButton thumbnailRadioButton;
        private RadioButton shadedRadioButton;
        private RadioButton linesRadioButton;
        private GroupBox viewGroupBox;
        private RadioButton isometricRadioButton;
        private RadioButton frontRadioButton;
        private RadioButton topRadioButton;
        private RadioButton rightRadioButton;
        private RadioButton leftRadioButton;
        private RadioButton backRadioButton;
        private RadioButton bottomRadioButton;
        private Label hintLabel;
        private FlowLayoutPanel buttonsPanel;
        private Button cancelButton;
        private Button okButton;
        private ToolStrip languageToolStrip;
        private ToolStripDropDownButton languageDropDown;

        public BomPreviewOptionsForm()
        {
            InitializeComponent();
            // Built after InitializeComponent, which creates the buttons used as keys; before it
            // the keys would be null.
            _styles = new Dictionary<RadioButton, BomPreviewStyle>
            {
                { thumbnailRadioButton, BomPreviewStyle.Thumbnail },
                { shadedRadioButton, BomPreviewStyle.ShadedWithEdges },
                { linesRadioButton, BomPreviewStyle.Lines }
            };
            _views = new Dictionary<RadioButton, BomPreviewView>
            {
                { isometricRadioButton, BomPreviewView.Isometric },
                { frontRadioButton, BomPreviewView.Front },
                { topRadioButton, BomPreviewView.Top },
                { rightRadioButton, BomPreviewView.Right },
                { leftRadioButton, BomPreviewView.Left },
                { backRadioButton, BomPreviewView.Back },
                { bottomRadioButton, BomPreviewView.Bottom }
            };
            // ApplyTexts is the callback for language changes; the direct call below sets the
            // starting texts.
            AddInLanguageMenu.Fill(languageDropDown, ApplyTexts);
            ApplyTexts();
            UpdateViewAvailability();
        }

        public static BomPreviewOptions GetOptions(BomPreviewOptions initial)
        {
            using (var form = new BomPreviewOptionsForm())
            {
                // Null falls back to the defaults.
                form.SetOptions(initial ?? BomPreviewOptions.Default);
                // Returns null unless the dialog closes with OK; options are read before the using
                // block disposes the form.
                return form.ShowDialog(SolidWorksOwnerWindow.Get()) == DialogResult.OK
                    ? form.CreateOptions()
                    : null;
            }
        }

        // 言語変更時に、このフォーム自身のテキストも更新する。
        private void ApplyTexts()
        {
            AddInText.ApplyToForm(this);
        }

        private void SetOptions(BomPreviewOptions options)
        {
            foreach (KeyValuePair<RadioButton, BomPreviewStyle> choice in _styles)
            {
                // Assigning every pair leaves only the matching button checked; a value with no
                // button leaves none checked.
                choice.Key.Checked = choice.Value == options.Style;
            }
            foreach (KeyValuePair<RadioButton, BomPreviewView> choice in _views)
            {
                choice.Key.Checked = choice.Value == options.View;
            }
            UpdateViewAvailability();
        }

        private BomPreviewOptions CreateOptions()
        {
            return new BomPreviewOptions(
                GetChecked(_styles),
                GetChecked(_views));
        }

        /// <summary>
        /// First checked button's value, or default(T) when none is checked.
        /// </summary>
        private static T GetChecked<T>(Dictionary<RadioButton, T> choices)
        {
            foreach (KeyValuePair<RadioButton, T> choice in choices)
            {
                if (choice.Key.Checked)
                {
                    return choice.Value;
                }
            }
            return default(T);
        }

        private void UpdateViewAvailability()
        {
            // Disables the whole view group, keeping its checked button, while the thumbnail style
            // is checked.
            viewGroupBox.Enabled = !thumbnailRadioButton.Checked;
        }

        /// <summary>
        /// Wired to all three style buttons, so it fires for both the button losing and the one
        /// gaining the check.
        /// </summary>
        private void StyleRadioButton_CheckedChanged(object sender, EventArgs eventArguments)
        {
            UpdateViewAvailability();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            styleGroupBox = new GroupBox();
            thumbnailRadioButton = new RadioButton();
            shadedRadioButton = new RadioButton();
            linesRadioButton = new RadioButton();
            viewGroupBox = new GroupBox();
            isometricRadioButton = new RadioButton();
            frontRadioButton = new RadioButton();
            topRadioButton = new RadioButton();
            rightRadioButton = new RadioButton();
            leftRadioButton = new RadioButton();
            backRadioButton = new RadioButton();
            bottomRadioButton = new RadioButton();
            hintLabel = new Label();
            buttonsPanel = new FlowLayoutPanel();
            cancelButton = new Button();
            okButton = new Button();
            languageToolStrip = new ToolStrip();
            languageDropDown = new ToolStripDropDownButton();
            styleGroupBox.SuspendLayout();
            viewGroupBox.SuspendLayout();
            buttonsPanel.SuspendLayout();
            languageToolStrip.SuspendLayout();
            SuspendLayout();
            //
            // styleGroupBox
            //
            styleGroupBox.Controls.Add(thumbnailRadioButton);
            styleGroupBox.Controls.Add(shadedRadioButton);
            styleGroupBox.Controls.Add(linesRadioButton);
            styleGroupBox.Location = new Point(12, 12);
            styleGroupBox.Name = "styleGroupBox";
            styleGroupBox.Size = new Size(376, 100);
            styleGroupBox.TabIndex = 0;
            styleGroupBox.TabStop = false;
            styleGroupBox.Text = "Image style";
            //
            // thumbnailRadioButton
            //
            thumbnailRadioButton.AutoSize = true;
            thumbnailRadioButton.Checked = true;
            thumbnailRadioButton.Location = new Point(18, 24);
            thumbnailRadioButton.Name = "thumbnailRadioButton";
            thumbnailRadioButton.Size = new Size(231, 19);
            thumbnailRadioButton.TabIndex = 0;
            thumbnailRadioButton.TabStop = true;
            thumbnailRadioButton.Text = "Windows thumbnail from the model file";
            thumbnailRadioButton.UseVisualStyleBackColor = true;
            thumbnailRadioButton.CheckedChanged += StyleRadioButton_CheckedChanged;
            //
            // shadedRadioButton
            //
            shadedRadioButton.AutoSize = true;
            shadedRadioButton.Location = new Point(18, 48);
            shadedRadioButton.Name = "shadedRadioButton";
            shadedRadioButton.Size = new Size(122, 19);
            shadedRadioButton.TabIndex = 1;
            shadedRadioButton.Text = "Shaded with edges";
            shadedRadioButton.UseVisualStyleBackColor = true;
            shadedRadioButton.CheckedChanged += StyleRadioButton_CheckedChanged;
            //
            // linesRadioButton
            //
            linesRadioButton.AutoSize = true;
            linesRadioButton.Location = new Point(18, 72);
            linesRadioButton.Name = "linesRadioButton";
            linesRadioButton.Size = new Size(92, 19);
            linesRadioButton.TabIndex = 2;
            linesRadioButton.Text = "Line drawing";
            linesRadioButton.UseVisualStyleBackColor = true;
            linesRadioButton.CheckedChanged += StyleRadioButton_CheckedChanged;
            //
            // viewGroupBox
            //
            viewGroupBox.Controls.Add(isometricRadioButton);
            viewGroupBox.Controls.Add(frontRadioButton);
            viewGroupBox.Controls.Add(topRadioButton);
            viewGroupBox.Controls.Add(rightRadioButton);
            viewGroupBox.Controls.Add(leftRadioButton);
            viewGroupBox.Controls.Add(backRadioButton);
            viewGroupBox.Controls.Add(bottomRadioButton);
            viewGroupBox.Location = new Point(12, 118);
            viewGroupBox.Name = "viewGroupBox";
            viewGroupBox.Size = new Size(376, 100);
            viewGroupBox.TabIndex = 1;
            viewGroupBox.TabStop = false;
            viewGroupBox.Text = "View";
            //
            // isometricRadioButton
            //
            isometricRadioButton.AutoSize = true;
            isometricRadioButton.Checked = true;
            isometricRadioButton.Location = new Point(18, 24);
            isometricRadioButton.Name = "isometricRadioButton";
            isometricRadioButton.Size = new Size(74, 19);
            isometricRadioButton.TabIndex = 0;
            isometricRadioButton.TabStop = true;
            isometricRadioButton.Text = "Isometric";
            isometricRadioButton.UseVisualStyleBackColor = true;
            //
            // frontRadioButton
            //
            frontRadioButton.AutoSize = true;
            frontRadioButton.Location = new Point(140, 24);
            frontRadioButton.Name = "frontRadioButton";
            frontRadioButton.Size = new Size(53, 19);
            frontRadioButton.TabIndex = 1;
            frontRadioButton.Text = "Front";
            frontRadioButton.UseVisualStyleBackColor = true;
            //
            // topRadioButton
            //
            topRadioButton.AutoSize = true;
            topRadioButton.Location = new Point(262, 24);
            topRadioButton.Name = "topRadioButton";
            topRadioButton.Size = new Size(45, 19);
            topRadioButton.TabIndex = 2;
            topRadioButton.Text = "Top";
            topRadioButton.UseVisualStyleBackColor = true;
            //
            // rightRadioButton
            //
            rightRadioButton.AutoSize = true;
            rightRadioButton.Location = new Point(18, 48);
            rightRadioButton.Name = "rightRadioButton";
            rightRadioButton.Size = new Size(53, 19);
            rightRadioButton.TabIndex = 3;
            rightRadioButton.Text = "Right";
            rightRadioButton.UseVisualStyleBackColor = true;
            //
            // leftRadioButton
            //
            leftRadioButton.AutoSize = true;
            leftRadioButton.Location = new Point(140, 48);
            leftRadioButton.Name = "leftRadioButton";
            leftRadioButton.Size = new Size(45, 19);
            leftRadioButton.TabIndex = 4;
            leftRadioButton.Text = "Left";
            leftRadioButton.UseVisualStyleBackColor = true;
            //
            // backRadioButton
            //
            backRadioButton.AutoSize = true;
            backRadioButton.Location = new Point(262, 48);
            backRadioButton.Name = "backRadioButton";
            backRadioButton.Size = new Size(50, 19);
            backRadioButton.TabIndex = 5;
            backRadioButton.Text = "Back";
            backRadioButton.UseVisualStyleBackColor = true;
            //
            // bottomRadioButton
            //
            bottomRadioButton.AutoSize = true;
            bottomRadioButton.Location = new Point(18, 72);
            bottomRadioButton.Name = "bottomRadioButton";
            bottomRadioButton.Size = new Size(65, 19);
            bottomRadioButton.TabIndex = 6;
            bottomRadioButton.Text = "Bottom";
            bottomRadioButton.UseVisualStyleBackColor = true;
            //
            // hintLabel
            //
            hintLabel.ForeColor = SystemColors.GrayText;
            hintLabel.Location = new Point(12, 226);
            hintLabel.Name = "hintLabel";
            hintLabel.Size = new Size(376, 64);
            hintLabel.TabIndex = 2;
            hintLabel.Text = "The thumbnail is the fastest. Other styles draw every model once and keep the image in the cache. Images follow the BOM table when it changes.";
            //
            // buttonsPanel
            //
            buttonsPanel.Controls.Add(cancelButton);
            buttonsPanel.Controls.Add(okButton);
            buttonsPanel.FlowDirection = FlowDirection.RightToLeft;
            buttonsPanel.Location = new Point(112, 296);
            buttonsPanel.Name = "buttonsPanel";
            buttonsPanel.Size = new Size(276, 35);
            buttonsPanel.TabIndex = 3;
            buttonsPanel.WrapContents = false;
            //
            // cancelButton
            //
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(198, 3);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(75, 27);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            //
            // okButton
            //
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(117, 3);
            okButton.Name = "okButton";
            okButton.Size = new Size(75, 27);
            okButton.TabIndex = 0;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            //
            // languageToolStrip
            //
            languageToolStrip.Dock = DockStyle.None;
            languageToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            languageToolStrip.ImageScalingSize = new Size(20, 20);
            languageToolStrip.Items.AddRange(new ToolStripItem[] { languageDropDown });
            languageToolStrip.Location = new Point(10, 300);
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
            // BomPreviewOptionsForm
            //
            AcceptButton = okButton;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(400, 340);
            Controls.Add(languageToolStrip);
            Controls.Add(buttonsPanel);
            Controls.Add(hintLabel);
            Controls.Add(viewGroupBox);
            Controls.Add(styleGroupBox);
            Font = new Font("Segoe UI", 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BomPreviewOptionsForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "BOM images";
            styleGroupBox.ResumeLayout(false);
            styleGroupBox.PerformLayout();
            viewGroupBox.ResumeLayout(false);
            viewGroupBox.PerformLayout();
            buttonsPanel.ResumeLayout(false);
            languageToolStrip.ResumeLayout(false);
            languageToolStrip.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
