namespace Ralroto.SolidWorksAddIn.Threads
{
    internal partial class ThreadParametersForm
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip languageToolStrip;
        private System.Windows.Forms.Label allowanceLabel;
        private System.Windows.Forms.TextBox allowanceTextBox;
        private System.Windows.Forms.Label fitPresetLabel;
        private System.Windows.Forms.ComboBox fitPresetComboBox;
        private System.Windows.Forms.ToolTip allowanceToolTip;
        private System.Windows.Forms.ToolStripDropDownButton languageDropDown;
        private System.Windows.Forms.Label chamferLabel;
        private System.Windows.Forms.TextBox chamferTextBox;
        private System.Windows.Forms.CheckBox fullLengthCheckBox;
        private System.Windows.Forms.Label edgeLabel;
        private System.Windows.Forms.TextBox diameterTextBox;
        private System.Windows.Forms.GroupBox typeGroupBox;
        private System.Windows.Forms.Panel sidePanel;
        private System.Windows.Forms.Panel operationPanel;
        private System.Windows.Forms.RadioButton externalRadioButton;
        private System.Windows.Forms.RadioButton internalRadioButton;
        private System.Windows.Forms.RadioButton cutRadioButton;
        private System.Windows.Forms.RadioButton addRadioButton;
        private System.Windows.Forms.CheckBox leftHandCheckBox;
        private System.Windows.Forms.CheckBox reverseCheckBox;
        private System.Windows.Forms.GroupBox catalogGroupBox;
        private System.Windows.Forms.Label standardLabel;
        private System.Windows.Forms.ComboBox standardComboBox;
        private System.Windows.Forms.CheckBox standardDimensionsCheckBox;
        private System.Windows.Forms.Label standardDimensionsHintLabel;
        private System.Windows.Forms.ListView sizeListView;
        private System.Windows.Forms.ColumnHeader designationColumn;
        private System.Windows.Forms.ColumnHeader majorColumn;
        private System.Windows.Forms.ColumnHeader minorColumn;
        private System.Windows.Forms.ColumnHeader pitchColumn;
        private System.Windows.Forms.ColumnHeader blankColumn;
        private System.Windows.Forms.Label catalogHintLabel;
        private System.Windows.Forms.Label fitVerdictLabel;
        private System.Windows.Forms.GroupBox profileGroupBox;
        private System.Windows.Forms.ComboBox profileComboBox;
        private System.Windows.Forms.PictureBox profilePictureBox;
        private System.Windows.Forms.Label leadAngleLabel;
        private System.Windows.Forms.TextBox leadAngleTextBox;
        private System.Windows.Forms.Label trailAngleLabel;
        private System.Windows.Forms.TextBox trailAngleTextBox;
        private System.Windows.Forms.Label crestFlatLabel;
        private System.Windows.Forms.TextBox crestFlatTextBox;
        private System.Windows.Forms.Label crestRadiusLabel;
        private System.Windows.Forms.TextBox crestRadiusTextBox;
        private System.Windows.Forms.RadioButton roundedRootRadioButton;
        private System.Windows.Forms.TextBox rootRadiusTextBox;
        private System.Windows.Forms.RadioButton flatRootRadioButton;
        private System.Windows.Forms.Label depthLabel;
        private System.Windows.Forms.TextBox depthTextBox;
        private System.Windows.Forms.GroupBox dimensionsGroupBox;
        private System.Windows.Forms.Label pitchLabel;
        private System.Windows.Forms.TextBox pitchTextBox;
        private System.Windows.Forms.Label lengthLabel;
        private System.Windows.Forms.TextBox lengthTextBox;
        private System.Windows.Forms.Label shrinkageLabel;
        private System.Windows.Forms.TextBox shrinkageTextBox;
        private System.Windows.Forms.Label majorDiameterLabel;
        private System.Windows.Forms.Label minorDiameterLabel;
        private System.Windows.Forms.GroupBox undercutGroupBox;
        private System.Windows.Forms.CheckBox undercutCheckBox;
        private System.Windows.Forms.ComboBox undercutFormComboBox;
        private System.Windows.Forms.Label undercutWidthLabel;
        private System.Windows.Forms.TextBox undercutWidthTextBox;
        private System.Windows.Forms.Label undercutRadiusLabel;
        private System.Windows.Forms.TextBox undercutRadiusTextBox;
        private System.Windows.Forms.Label undercutDiameterLabel;
        private System.Windows.Forms.TextBox undercutDiameterTextBox;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.FlowLayoutPanel buttonsPanel;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;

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
            this.components = new System.ComponentModel.Container();
            this.languageToolStrip = new System.Windows.Forms.ToolStrip();
            this.languageDropDown = new System.Windows.Forms.ToolStripDropDownButton();
            this.chamferLabel = new System.Windows.Forms.Label();
            this.chamferTextBox = new System.Windows.Forms.TextBox();
            this.fullLengthCheckBox = new System.Windows.Forms.CheckBox();
            this.edgeLabel = new System.Windows.Forms.Label();
            this.diameterTextBox = new System.Windows.Forms.TextBox();
            this.typeGroupBox = new System.Windows.Forms.GroupBox();
            this.sidePanel = new System.Windows.Forms.Panel();
            this.operationPanel = new System.Windows.Forms.Panel();
            this.externalRadioButton = new System.Windows.Forms.RadioButton();
            this.internalRadioButton = new System.Windows.Forms.RadioButton();
            this.cutRadioButton = new System.Windows.Forms.RadioButton();
            this.addRadioButton = new System.Windows.Forms.RadioButton();
            this.leftHandCheckBox = new System.Windows.Forms.CheckBox();
            this.reverseCheckBox = new System.Windows.Forms.CheckBox();
            this.catalogGroupBox = new System.Windows.Forms.GroupBox();
            this.standardLabel = new System.Windows.Forms.Label();
            this.standardComboBox = new System.Windows.Forms.ComboBox();
            this.standardDimensionsCheckBox = new System.Windows.Forms.CheckBox();
            this.standardDimensionsHintLabel = new System.Windows.Forms.Label();
            this.sizeListView = new System.Windows.Forms.ListView();
            this.designationColumn = new System.Windows.Forms.ColumnHeader();
            this.majorColumn = new System.Windows.Forms.ColumnHeader();
            this.minorColumn = new System.Windows.Forms.ColumnHeader();
            this.pitchColumn = new System.Windows.Forms.ColumnHeader();
            this.blankColumn = new System.Windows.Forms.ColumnHeader();
            this.catalogHintLabel = new System.Windows.Forms.Label();
            this.fitVerdictLabel = new System.Windows.Forms.Label();
            this.profileGroupBox = new System.Windows.Forms.GroupBox();
            this.profileComboBox = new System.Windows.Forms.ComboBox();
            this.profilePictureBox = new System.Windows.Forms.PictureBox();
            this.leadAngleLabel = new System.Windows.Forms.Label();
            this.leadAngleTextBox = new System.Windows.Forms.TextBox();
            this.trailAngleLabel = new System.Windows.Forms.Label();
            this.trailAngleTextBox = new System.Windows.Forms.TextBox();
            this.crestFlatLabel = new System.Windows.Forms.Label();
            this.crestFlatTextBox = new System.Windows.Forms.TextBox();
            this.crestRadiusLabel = new System.Windows.Forms.Label();
            this.crestRadiusTextBox = new System.Windows.Forms.TextBox();
            this.roundedRootRadioButton = new System.Windows.Forms.RadioButton();
            this.rootRadiusTextBox = new System.Windows.Forms.TextBox();
            this.flatRootRadioButton = new System.Windows.Forms.RadioButton();
            this.depthLabel = new System.Windows.Forms.Label();
            this.depthTextBox = new System.Windows.Forms.TextBox();
            this.dimensionsGroupBox = new System.Windows.Forms.GroupBox();
            this.pitchLabel = new System.Windows.Forms.Label();
            this.pitchTextBox = new System.Windows.Forms.TextBox();
            this.lengthLabel = new System.Windows.Forms.Label();
            this.lengthTextBox = new System.Windows.Forms.TextBox();
            this.shrinkageLabel = new System.Windows.Forms.Label();
            this.shrinkageTextBox = new System.Windows.Forms.TextBox();
            this.allowanceLabel = new System.Windows.Forms.Label();
            this.allowanceTextBox = new System.Windows.Forms.TextBox();
            this.fitPresetLabel = new System.Windows.Forms.Label();
            this.fitPresetComboBox = new System.Windows.Forms.ComboBox();
            this.allowanceToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.majorDiameterLabel = new System.Windows.Forms.Label();
            this.minorDiameterLabel = new System.Windows.Forms.Label();
            this.undercutGroupBox = new System.Windows.Forms.GroupBox();
            this.undercutCheckBox = new System.Windows.Forms.CheckBox();
            this.undercutFormComboBox = new System.Windows.Forms.ComboBox();
            this.undercutWidthLabel = new System.Windows.Forms.Label();
            this.undercutWidthTextBox = new System.Windows.Forms.TextBox();
            this.undercutRadiusLabel = new System.Windows.Forms.Label();
            this.undercutRadiusTextBox = new System.Windows.Forms.TextBox();
            this.undercutDiameterLabel = new System.Windows.Forms.Label();
            this.undercutDiameterTextBox = new System.Windows.Forms.TextBox();
            this.messageLabel = new System.Windows.Forms.Label();
            this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.typeGroupBox.SuspendLayout();
            this.sidePanel.SuspendLayout();
            this.operationPanel.SuspendLayout();
            this.catalogGroupBox.SuspendLayout();
            this.profileGroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.profilePictureBox)).BeginInit();
            this.dimensionsGroupBox.SuspendLayout();
            this.undercutGroupBox.SuspendLayout();
            this.buttonsPanel.SuspendLayout();
            this.languageToolStrip.SuspendLayout();
            this.SuspendLayout();
            //
            // edgeLabel
            //
            this.edgeLabel.AutoEllipsis = true;
            this.edgeLabel.Location = new System.Drawing.Point(12, 12);
            this.edgeLabel.Name = "edgeLabel";
            this.edgeLabel.Size = new System.Drawing.Size(330, 17);
            this.edgeLabel.TabIndex = 0;
            this.edgeLabel.Text = "Selected edge diameter";
            //
            // diameterTextBox
            //
            this.diameterTextBox.Location = new System.Drawing.Point(348, 9);
            this.diameterTextBox.Name = "diameterTextBox";
            this.diameterTextBox.Size = new System.Drawing.Size(80, 23);
            this.diameterTextBox.TabIndex = 1;
            this.diameterTextBox.Visible = false;
            this.diameterTextBox.TextChanged += new System.EventHandler(this.DiameterTextBox_TextChanged);
            //
            // typeGroupBox
            //
            this.typeGroupBox.Controls.Add(this.sidePanel);
            this.typeGroupBox.Controls.Add(this.operationPanel);
            this.typeGroupBox.Controls.Add(this.leftHandCheckBox);
            this.typeGroupBox.Controls.Add(this.reverseCheckBox);
            this.typeGroupBox.Location = new System.Drawing.Point(12, 36);
            this.typeGroupBox.Name = "typeGroupBox";
            this.typeGroupBox.Size = new System.Drawing.Size(430, 96);
            this.typeGroupBox.TabIndex = 1;
            this.typeGroupBox.TabStop = false;
            this.typeGroupBox.Text = "Thread";
            //
            // sidePanel
            //
            this.sidePanel.Controls.Add(this.externalRadioButton);
            this.sidePanel.Controls.Add(this.internalRadioButton);
            this.sidePanel.Location = new System.Drawing.Point(10, 18);
            this.sidePanel.Name = "sidePanel";
            this.sidePanel.Size = new System.Drawing.Size(196, 48);
            this.sidePanel.TabIndex = 0;
            //
            // operationPanel
            //
            this.operationPanel.Controls.Add(this.cutRadioButton);
            this.operationPanel.Controls.Add(this.addRadioButton);
            this.operationPanel.Location = new System.Drawing.Point(206, 18);
            this.operationPanel.Name = "operationPanel";
            this.operationPanel.Size = new System.Drawing.Size(210, 48);
            this.operationPanel.TabIndex = 1;
            //
            // externalRadioButton
            //
            this.externalRadioButton.Checked = true;
            this.externalRadioButton.Location = new System.Drawing.Point(6, 2);
            this.externalRadioButton.Name = "externalRadioButton";
            this.externalRadioButton.Size = new System.Drawing.Size(180, 19);
            this.externalRadioButton.TabIndex = 0;
            this.externalRadioButton.TabStop = true;
            this.externalRadioButton.Text = "External thread (shaft)";
            this.externalRadioButton.UseVisualStyleBackColor = true;
            this.externalRadioButton.CheckedChanged += new System.EventHandler(this.ThreadType_CheckedChanged);
            //
            // internalRadioButton
            //
            this.internalRadioButton.Location = new System.Drawing.Point(6, 25);
            this.internalRadioButton.Name = "internalRadioButton";
            this.internalRadioButton.Size = new System.Drawing.Size(180, 19);
            this.internalRadioButton.TabIndex = 1;
            this.internalRadioButton.Text = "Internal thread (hole)";
            this.internalRadioButton.UseVisualStyleBackColor = true;
            this.internalRadioButton.CheckedChanged += new System.EventHandler(this.ThreadType_CheckedChanged);
            //
            // cutRadioButton
            //
            this.cutRadioButton.Checked = true;
            this.cutRadioButton.Location = new System.Drawing.Point(6, 2);
            this.cutRadioButton.Name = "cutRadioButton";
            this.cutRadioButton.Size = new System.Drawing.Size(200, 19);
            this.cutRadioButton.TabIndex = 0;
            this.cutRadioButton.TabStop = true;
            this.cutRadioButton.Text = "Cut material";
            this.cutRadioButton.UseVisualStyleBackColor = true;
            this.cutRadioButton.CheckedChanged += new System.EventHandler(this.ThreadType_CheckedChanged);
            //
            // addRadioButton
            //
            this.addRadioButton.Location = new System.Drawing.Point(6, 25);
            this.addRadioButton.Name = "addRadioButton";
            this.addRadioButton.Size = new System.Drawing.Size(200, 19);
            this.addRadioButton.TabIndex = 1;
            this.addRadioButton.Text = "Add material";
            this.addRadioButton.UseVisualStyleBackColor = true;
            this.addRadioButton.CheckedChanged += new System.EventHandler(this.ThreadType_CheckedChanged);
            //
            // leftHandCheckBox
            //
            this.leftHandCheckBox.Location = new System.Drawing.Point(16, 68);
            this.leftHandCheckBox.Name = "leftHandCheckBox";
            this.leftHandCheckBox.Size = new System.Drawing.Size(180, 19);
            this.leftHandCheckBox.TabIndex = 2;
            this.leftHandCheckBox.Text = "Left-hand thread";
            this.leftHandCheckBox.UseVisualStyleBackColor = true;
            //
            // reverseCheckBox
            //
            this.reverseCheckBox.Location = new System.Drawing.Point(212, 68);
            this.reverseCheckBox.Name = "reverseCheckBox";
            this.reverseCheckBox.Size = new System.Drawing.Size(200, 19);
            this.reverseCheckBox.TabIndex = 3;
            this.reverseCheckBox.Text = "Reverse direction";
            this.reverseCheckBox.UseVisualStyleBackColor = true;
            //
            // catalogGroupBox
            //
            this.catalogGroupBox.Controls.Add(this.standardLabel);
            this.catalogGroupBox.Controls.Add(this.standardComboBox);
            this.catalogGroupBox.Controls.Add(this.standardDimensionsCheckBox);
            this.catalogGroupBox.Controls.Add(this.standardDimensionsHintLabel);
            this.catalogGroupBox.Controls.Add(this.sizeListView);
            this.catalogGroupBox.Controls.Add(this.fitVerdictLabel);
            this.catalogGroupBox.Controls.Add(this.catalogHintLabel);
            this.catalogGroupBox.Location = new System.Drawing.Point(12, 140);
            this.catalogGroupBox.Name = "catalogGroupBox";
            this.catalogGroupBox.Size = new System.Drawing.Size(430, 488);
            this.catalogGroupBox.TabIndex = 2;
            this.catalogGroupBox.TabStop = false;
            this.catalogGroupBox.Text = "Standard sizes";
            //
            // standardLabel
            //
            this.standardLabel.Location = new System.Drawing.Point(16, 26);
            this.standardLabel.Name = "standardLabel";
            this.standardLabel.Size = new System.Drawing.Size(60, 17);
            this.standardLabel.TabIndex = 0;
            this.standardLabel.Text = "Standard";
            //
            // standardComboBox
            //
            this.standardComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.standardComboBox.Location = new System.Drawing.Point(80, 22);
            this.standardComboBox.Name = "standardComboBox";
            this.standardComboBox.Size = new System.Drawing.Size(334, 23);
            this.standardComboBox.TabIndex = 1;
            this.standardComboBox.SelectedIndexChanged += new System.EventHandler(this.StandardComboBox_SelectedIndexChanged);
            //
            // standardDimensionsCheckBox
            //
            this.standardDimensionsCheckBox.Location = new System.Drawing.Point(16, 54);
            this.standardDimensionsCheckBox.Name = "standardDimensionsCheckBox";
            this.standardDimensionsCheckBox.Checked = true;
            this.standardDimensionsCheckBox.Size = new System.Drawing.Size(398, 19);
            this.standardDimensionsCheckBox.TabIndex = 2;
            this.standardDimensionsCheckBox.Text = "Use standard dimensions";
            this.standardDimensionsCheckBox.UseVisualStyleBackColor = true;
            this.standardDimensionsCheckBox.CheckedChanged += new System.EventHandler(this.StandardDimensionsCheckBox_CheckedChanged);
            //
            // standardDimensionsHintLabel
            //
            this.standardDimensionsHintLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.standardDimensionsHintLabel.Location = new System.Drawing.Point(34, 74);
            this.standardDimensionsHintLabel.Name = "standardDimensionsHintLabel";
            this.standardDimensionsHintLabel.Size = new System.Drawing.Size(380, 50);
            this.standardDimensionsHintLabel.TabIndex = 3;
            this.standardDimensionsHintLabel.Text = "On: the diameter is taken from the table, and the blank is trimmed to it if needed. Off: the thread is built on the diameter of the selected edge.";
            //
            // sizeListView
            //
            this.sizeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]
            {
                this.designationColumn,
                this.majorColumn,
                this.minorColumn,
                this.pitchColumn,
                this.blankColumn
            });
            this.sizeListView.FullRowSelect = true;
            this.sizeListView.GridLines = true;
            this.sizeListView.HideSelection = false;
            this.sizeListView.Location = new System.Drawing.Point(16, 126);
            this.sizeListView.MultiSelect = false;
            this.sizeListView.Name = "sizeListView";
            this.sizeListView.ShowItemToolTips = true;
            this.sizeListView.Size = new System.Drawing.Size(398, 258);
            this.sizeListView.TabIndex = 4;
            this.sizeListView.UseCompatibleStateImageBehavior = false;
            this.sizeListView.View = System.Windows.Forms.View.Details;
            this.sizeListView.SelectedIndexChanged += new System.EventHandler(this.SizeListView_SelectedIndexChanged);
            this.sizeListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.SizeListView_MouseClick);
            //
            // designationColumn
            //
            this.designationColumn.Text = "Designation";
            this.designationColumn.Width = 108;
            //
            // majorColumn
            //
            this.majorColumn.Text = "Major";
            this.majorColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.majorColumn.Width = 62;
            //
            // minorColumn
            //
            this.minorColumn.Text = "Minor";
            this.minorColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.minorColumn.Width = 62;
            //
            // pitchColumn
            //
            this.pitchColumn.Text = "Pitch";
            this.pitchColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.pitchColumn.Width = 56;
            //
            // blankColumn
            //
            this.blankColumn.Text = "Blank";
            this.blankColumn.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.blankColumn.Width = 72;
            //
            // catalogHintLabel
            //
            this.catalogHintLabel.Location = new System.Drawing.Point(16, 410);
            this.catalogHintLabel.Name = "catalogHintLabel";
            this.catalogHintLabel.Size = new System.Drawing.Size(398, 70);
            this.catalogHintLabel.TabIndex = 5;
            //
            // fitVerdictLabel
            //
            this.fitVerdictLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.fitVerdictLabel.Location = new System.Drawing.Point(16, 390);
            this.fitVerdictLabel.Name = "fitVerdictLabel";
            this.fitVerdictLabel.Size = new System.Drawing.Size(398, 18);
            this.fitVerdictLabel.TabIndex = 6;
            //
            // profileGroupBox
            //
            this.profileGroupBox.Controls.Add(this.profileComboBox);
            this.profileGroupBox.Controls.Add(this.profilePictureBox);
            this.profileGroupBox.Controls.Add(this.leadAngleLabel);
            this.profileGroupBox.Controls.Add(this.leadAngleTextBox);
            this.profileGroupBox.Controls.Add(this.trailAngleLabel);
            this.profileGroupBox.Controls.Add(this.trailAngleTextBox);
            this.profileGroupBox.Controls.Add(this.crestFlatLabel);
            this.profileGroupBox.Controls.Add(this.crestFlatTextBox);
            this.profileGroupBox.Controls.Add(this.crestRadiusLabel);
            this.profileGroupBox.Controls.Add(this.crestRadiusTextBox);
            this.profileGroupBox.Controls.Add(this.roundedRootRadioButton);
            this.profileGroupBox.Controls.Add(this.rootRadiusTextBox);
            this.profileGroupBox.Controls.Add(this.flatRootRadioButton);
            this.profileGroupBox.Controls.Add(this.depthLabel);
            this.profileGroupBox.Controls.Add(this.depthTextBox);
            this.profileGroupBox.Location = new System.Drawing.Point(456, 36);
            this.profileGroupBox.Name = "profileGroupBox";
            this.profileGroupBox.Size = new System.Drawing.Size(436, 300);
            this.profileGroupBox.TabIndex = 3;
            this.profileGroupBox.TabStop = false;
            this.profileGroupBox.Text = "Profile";
            //
            // profileComboBox
            //
            this.profileComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.profileComboBox.Location = new System.Drawing.Point(16, 22);
            this.profileComboBox.Name = "profileComboBox";
            this.profileComboBox.Size = new System.Drawing.Size(404, 23);
            this.profileComboBox.TabIndex = 0;
            this.profileComboBox.SelectedIndexChanged += new System.EventHandler(this.ProfileComboBox_SelectedIndexChanged);
            //
            // profilePictureBox
            //
            this.profilePictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.profilePictureBox.Location = new System.Drawing.Point(16, 54);
            this.profilePictureBox.Name = "profilePictureBox";
            this.profilePictureBox.Size = new System.Drawing.Size(404, 122);
            this.profilePictureBox.TabIndex = 1;
            this.profilePictureBox.TabStop = false;
            //
            // leadAngleLabel
            //
            this.leadAngleLabel.Location = new System.Drawing.Point(16, 189);
            this.leadAngleLabel.Name = "leadAngleLabel";
            this.leadAngleLabel.Size = new System.Drawing.Size(130, 17);
            this.leadAngleLabel.TabIndex = 2;
            this.leadAngleLabel.Text = "Lead flank angle";
            //
            // leadAngleTextBox
            //
            this.leadAngleTextBox.Location = new System.Drawing.Point(150, 186);
            this.leadAngleTextBox.Name = "leadAngleTextBox";
            this.leadAngleTextBox.Size = new System.Drawing.Size(58, 23);
            this.leadAngleTextBox.TabIndex = 3;
            this.leadAngleTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // trailAngleLabel
            //
            this.trailAngleLabel.Location = new System.Drawing.Point(214, 189);
            this.trailAngleLabel.Name = "trailAngleLabel";
            this.trailAngleLabel.Size = new System.Drawing.Size(130, 17);
            this.trailAngleLabel.TabIndex = 4;
            this.trailAngleLabel.Text = "Trail flank angle";
            //
            // trailAngleTextBox
            //
            this.trailAngleTextBox.Location = new System.Drawing.Point(348, 186);
            this.trailAngleTextBox.Name = "trailAngleTextBox";
            this.trailAngleTextBox.Size = new System.Drawing.Size(58, 23);
            this.trailAngleTextBox.TabIndex = 5;
            this.trailAngleTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // crestFlatLabel
            //
            this.crestFlatLabel.Location = new System.Drawing.Point(16, 218);
            this.crestFlatLabel.Name = "crestFlatLabel";
            this.crestFlatLabel.Size = new System.Drawing.Size(130, 17);
            this.crestFlatLabel.TabIndex = 6;
            this.crestFlatLabel.Text = "Crest flat, mm";
            //
            // crestFlatTextBox
            //
            this.crestFlatTextBox.Location = new System.Drawing.Point(150, 215);
            this.crestFlatTextBox.Name = "crestFlatTextBox";
            this.crestFlatTextBox.Size = new System.Drawing.Size(58, 23);
            this.crestFlatTextBox.TabIndex = 7;
            this.crestFlatTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // crestRadiusLabel
            //
            this.crestRadiusLabel.Location = new System.Drawing.Point(214, 218);
            this.crestRadiusLabel.Name = "crestRadiusLabel";
            this.crestRadiusLabel.Size = new System.Drawing.Size(130, 17);
            this.crestRadiusLabel.TabIndex = 8;
            this.crestRadiusLabel.Text = "Crest radius, mm";
            //
            // crestRadiusTextBox
            //
            this.crestRadiusTextBox.Location = new System.Drawing.Point(348, 215);
            this.crestRadiusTextBox.Name = "crestRadiusTextBox";
            this.crestRadiusTextBox.Size = new System.Drawing.Size(58, 23);
            this.crestRadiusTextBox.TabIndex = 9;
            this.crestRadiusTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // roundedRootRadioButton
            //
            this.roundedRootRadioButton.Checked = true;
            this.roundedRootRadioButton.Location = new System.Drawing.Point(16, 245);
            this.roundedRootRadioButton.Name = "roundedRootRadioButton";
            this.roundedRootRadioButton.Size = new System.Drawing.Size(130, 19);
            this.roundedRootRadioButton.TabIndex = 10;
            this.roundedRootRadioButton.TabStop = true;
            this.roundedRootRadioButton.Text = "Root radius, mm";
            this.roundedRootRadioButton.UseVisualStyleBackColor = true;
            this.roundedRootRadioButton.CheckedChanged += new System.EventHandler(this.RootShape_CheckedChanged);
            //
            // rootRadiusTextBox
            //
            this.rootRadiusTextBox.Location = new System.Drawing.Point(150, 244);
            this.rootRadiusTextBox.Name = "rootRadiusTextBox";
            this.rootRadiusTextBox.Size = new System.Drawing.Size(58, 23);
            this.rootRadiusTextBox.TabIndex = 11;
            this.rootRadiusTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // flatRootRadioButton
            //
            this.flatRootRadioButton.Location = new System.Drawing.Point(214, 245);
            this.flatRootRadioButton.Name = "flatRootRadioButton";
            this.flatRootRadioButton.Size = new System.Drawing.Size(130, 19);
            this.flatRootRadioButton.TabIndex = 12;
            this.flatRootRadioButton.Text = "Flat root";
            this.flatRootRadioButton.UseVisualStyleBackColor = true;
            this.flatRootRadioButton.CheckedChanged += new System.EventHandler(this.RootShape_CheckedChanged);
            //
            // depthLabel
            //
            this.depthLabel.Location = new System.Drawing.Point(214, 271);
            this.depthLabel.Name = "depthLabel";
            this.depthLabel.Size = new System.Drawing.Size(130, 17);
            this.depthLabel.TabIndex = 13;
            this.depthLabel.Text = "Thread depth, mm";
            //
            // depthTextBox
            //
            this.depthTextBox.Location = new System.Drawing.Point(348, 268);
            this.depthTextBox.Name = "depthTextBox";
            this.depthTextBox.Size = new System.Drawing.Size(58, 23);
            this.depthTextBox.TabIndex = 14;
            this.depthTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // dimensionsGroupBox
            //
            this.dimensionsGroupBox.Controls.Add(this.pitchLabel);
            this.dimensionsGroupBox.Controls.Add(this.pitchTextBox);
            this.dimensionsGroupBox.Controls.Add(this.lengthLabel);
            this.dimensionsGroupBox.Controls.Add(this.lengthTextBox);
            this.dimensionsGroupBox.Controls.Add(this.chamferLabel);
            this.dimensionsGroupBox.Controls.Add(this.chamferTextBox);
            this.dimensionsGroupBox.Controls.Add(this.fullLengthCheckBox);
            this.dimensionsGroupBox.Controls.Add(this.shrinkageLabel);
            this.dimensionsGroupBox.Controls.Add(this.shrinkageTextBox);
            this.dimensionsGroupBox.Controls.Add(this.allowanceLabel);
            this.dimensionsGroupBox.Controls.Add(this.allowanceTextBox);
            this.dimensionsGroupBox.Controls.Add(this.fitPresetLabel);
            this.dimensionsGroupBox.Controls.Add(this.fitPresetComboBox);
            this.dimensionsGroupBox.Controls.Add(this.majorDiameterLabel);
            this.dimensionsGroupBox.Controls.Add(this.minorDiameterLabel);
            this.dimensionsGroupBox.Location = new System.Drawing.Point(456, 344);
            this.dimensionsGroupBox.Name = "dimensionsGroupBox";
            this.dimensionsGroupBox.Size = new System.Drawing.Size(436, 201);
            this.dimensionsGroupBox.TabIndex = 4;
            this.dimensionsGroupBox.TabStop = false;
            this.dimensionsGroupBox.Text = "Dimensions";
            //
            // pitchLabel
            //
            this.pitchLabel.Location = new System.Drawing.Point(16, 29);
            this.pitchLabel.Name = "pitchLabel";
            this.pitchLabel.Size = new System.Drawing.Size(130, 17);
            this.pitchLabel.TabIndex = 0;
            this.pitchLabel.Text = "Pitch, mm";
            //
            // pitchTextBox
            //
            this.pitchTextBox.Location = new System.Drawing.Point(150, 26);
            this.pitchTextBox.Name = "pitchTextBox";
            this.pitchTextBox.Size = new System.Drawing.Size(58, 23);
            this.pitchTextBox.TabIndex = 1;
            this.pitchTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            this.pitchTextBox.Validated += new System.EventHandler(this.PitchTextBox_Validated);
            //
            // lengthLabel
            //
            this.lengthLabel.Location = new System.Drawing.Point(214, 29);
            this.lengthLabel.Name = "lengthLabel";
            this.lengthLabel.Size = new System.Drawing.Size(130, 17);
            this.lengthLabel.TabIndex = 2;
            this.lengthLabel.Text = "Thread length, mm";
            //
            // lengthTextBox
            //
            this.lengthTextBox.Location = new System.Drawing.Point(348, 26);
            this.lengthTextBox.Name = "lengthTextBox";
            this.lengthTextBox.Size = new System.Drawing.Size(58, 23);
            this.lengthTextBox.TabIndex = 3;
            this.lengthTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // chamferLabel
            //
            this.chamferLabel.Location = new System.Drawing.Point(16, 58);
            this.chamferLabel.Name = "chamferLabel";
            this.chamferLabel.Size = new System.Drawing.Size(130, 17);
            this.chamferLabel.TabIndex = 4;
            this.chamferLabel.Text = "Chamfer 45 deg, mm";
            //
            // chamferTextBox
            //
            this.chamferTextBox.Location = new System.Drawing.Point(150, 55);
            this.chamferTextBox.Name = "chamferTextBox";
            this.chamferTextBox.Size = new System.Drawing.Size(58, 23);
            this.chamferTextBox.TabIndex = 5;
            this.chamferTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // fullLengthCheckBox
            //
            this.fullLengthCheckBox.Location = new System.Drawing.Point(214, 57);
            this.fullLengthCheckBox.Name = "fullLengthCheckBox";
            this.fullLengthCheckBox.Size = new System.Drawing.Size(206, 19);
            this.fullLengthCheckBox.TabIndex = 6;
            this.fullLengthCheckBox.Text = "Full length of the cylinder";
            this.fullLengthCheckBox.UseVisualStyleBackColor = true;
            this.fullLengthCheckBox.CheckedChanged += new System.EventHandler(this.FullLengthCheckBox_CheckedChanged);
            //
            // shrinkageLabel
            //
            this.shrinkageLabel.Location = new System.Drawing.Point(16, 87);
            this.shrinkageLabel.Name = "shrinkageLabel";
            this.shrinkageLabel.Size = new System.Drawing.Size(130, 17);
            this.shrinkageLabel.TabIndex = 7;
            this.shrinkageLabel.Text = "Shrinkage, %";
            //
            // shrinkageTextBox
            //
            this.shrinkageTextBox.Location = new System.Drawing.Point(150, 84);
            this.shrinkageTextBox.Name = "shrinkageTextBox";
            this.shrinkageTextBox.Size = new System.Drawing.Size(58, 23);
            this.shrinkageTextBox.TabIndex = 8;
            this.shrinkageTextBox.TextChanged += new System.EventHandler(this.ShrinkageTextBox_TextChanged);
            //
            // allowanceLabel
            //
            this.allowanceLabel.Location = new System.Drawing.Point(214, 87);
            this.allowanceLabel.Name = "allowanceLabel";
            this.allowanceLabel.Size = new System.Drawing.Size(130, 17);
            this.allowanceLabel.TabIndex = 9;
            this.allowanceLabel.Text = "Radial allowance, mm";
            //
            // allowanceTextBox
            //
            this.allowanceTextBox.Location = new System.Drawing.Point(348, 84);
            this.allowanceTextBox.Name = "allowanceTextBox";
            this.allowanceTextBox.Size = new System.Drawing.Size(70, 23);
            this.allowanceTextBox.TabIndex = 10;
            this.allowanceTextBox.TextChanged += new System.EventHandler(this.AllowanceTextBox_TextChanged);
            this.allowanceToolTip.SetToolTip(this.allowanceTextBox, "Radial offset for this part. Shrinks a shaft and enlarges a hole. Mating allowances add together; pitch is unchanged.");
            //
            // fitPresetLabel
            //
            this.fitPresetLabel.Location = new System.Drawing.Point(16, 118);
            this.fitPresetLabel.Name = "fitPresetLabel";
            this.fitPresetLabel.Size = new System.Drawing.Size(130, 17);
            this.fitPresetLabel.TabIndex = 11;
            this.fitPresetLabel.Text = "Fit preset";
            //
            // fitPresetComboBox
            //
            this.fitPresetComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fitPresetComboBox.Location = new System.Drawing.Point(150, 115);
            this.fitPresetComboBox.Name = "fitPresetComboBox";
            this.fitPresetComboBox.Size = new System.Drawing.Size(256, 23);
            this.fitPresetComboBox.TabIndex = 12;
            this.fitPresetComboBox.SelectedIndexChanged += new System.EventHandler(this.FitPresetComboBox_SelectedIndexChanged);
            //
            // majorDiameterLabel
            //
            this.majorDiameterLabel.Location = new System.Drawing.Point(16, 149);
            this.majorDiameterLabel.Name = "majorDiameterLabel";
            this.majorDiameterLabel.Size = new System.Drawing.Size(404, 17);
            this.majorDiameterLabel.TabIndex = 13;
            this.majorDiameterLabel.Text = "Major diameter";
            //
            // minorDiameterLabel
            //
            this.minorDiameterLabel.Location = new System.Drawing.Point(16, 171);
            this.minorDiameterLabel.Name = "minorDiameterLabel";
            this.minorDiameterLabel.Size = new System.Drawing.Size(404, 17);
            this.minorDiameterLabel.TabIndex = 14;
            this.minorDiameterLabel.Text = "Minor diameter";
            //
            // undercutGroupBox
            //
            this.undercutGroupBox.Controls.Add(this.undercutCheckBox);
            this.undercutGroupBox.Controls.Add(this.undercutFormComboBox);
            this.undercutGroupBox.Controls.Add(this.undercutWidthLabel);
            this.undercutGroupBox.Controls.Add(this.undercutWidthTextBox);
            this.undercutGroupBox.Controls.Add(this.undercutRadiusLabel);
            this.undercutGroupBox.Controls.Add(this.undercutRadiusTextBox);
            this.undercutGroupBox.Controls.Add(this.undercutDiameterLabel);
            this.undercutGroupBox.Controls.Add(this.undercutDiameterTextBox);
            this.undercutGroupBox.Location = new System.Drawing.Point(456, 553);
            this.undercutGroupBox.Name = "undercutGroupBox";
            this.undercutGroupBox.Size = new System.Drawing.Size(436, 112);
            this.undercutGroupBox.TabIndex = 5;
            this.undercutGroupBox.TabStop = false;
            this.undercutGroupBox.Text = "Thread undercut (DIN 76-1)";
            //
            // undercutCheckBox
            //
            this.undercutCheckBox.Location = new System.Drawing.Point(16, 23);
            this.undercutCheckBox.Name = "undercutCheckBox";
            this.undercutCheckBox.Size = new System.Drawing.Size(214, 19);
            this.undercutCheckBox.TabIndex = 0;
            this.undercutCheckBox.Text = "Undercut for tool runout";
            this.undercutCheckBox.UseVisualStyleBackColor = true;
            this.undercutCheckBox.CheckedChanged += new System.EventHandler(this.UndercutCheckBox_CheckedChanged);
            //
            // undercutFormComboBox
            //
            this.undercutFormComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.undercutFormComboBox.Location = new System.Drawing.Point(236, 21);
            this.undercutFormComboBox.Name = "undercutFormComboBox";
            this.undercutFormComboBox.Size = new System.Drawing.Size(182, 23);
            this.undercutFormComboBox.TabIndex = 1;
            this.undercutFormComboBox.SelectedIndexChanged += new System.EventHandler(this.UndercutFormComboBox_SelectedIndexChanged);
            //
            // undercutWidthLabel
            //
            this.undercutWidthLabel.Location = new System.Drawing.Point(16, 54);
            this.undercutWidthLabel.Name = "undercutWidthLabel";
            this.undercutWidthLabel.Size = new System.Drawing.Size(130, 17);
            this.undercutWidthLabel.TabIndex = 2;
            this.undercutWidthLabel.Text = "Width g2, mm";
            //
            // undercutWidthTextBox
            //
            this.undercutWidthTextBox.Location = new System.Drawing.Point(150, 51);
            this.undercutWidthTextBox.Name = "undercutWidthTextBox";
            this.undercutWidthTextBox.Size = new System.Drawing.Size(58, 23);
            this.undercutWidthTextBox.TabIndex = 3;
            this.undercutWidthTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // undercutRadiusLabel
            //
            this.undercutRadiusLabel.Location = new System.Drawing.Point(214, 54);
            this.undercutRadiusLabel.Name = "undercutRadiusLabel";
            this.undercutRadiusLabel.Size = new System.Drawing.Size(130, 17);
            this.undercutRadiusLabel.TabIndex = 4;
            this.undercutRadiusLabel.Text = "Radius r, mm";
            //
            // undercutRadiusTextBox
            //
            this.undercutRadiusTextBox.Location = new System.Drawing.Point(348, 51);
            this.undercutRadiusTextBox.Name = "undercutRadiusTextBox";
            this.undercutRadiusTextBox.Size = new System.Drawing.Size(58, 23);
            this.undercutRadiusTextBox.TabIndex = 5;
            this.undercutRadiusTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // undercutDiameterLabel
            //
            this.undercutDiameterLabel.Location = new System.Drawing.Point(16, 83);
            this.undercutDiameterLabel.Name = "undercutDiameterLabel";
            this.undercutDiameterLabel.Size = new System.Drawing.Size(130, 17);
            this.undercutDiameterLabel.TabIndex = 6;
            this.undercutDiameterLabel.Text = "Diameter dg, mm";
            //
            // undercutDiameterTextBox
            //
            this.undercutDiameterTextBox.Location = new System.Drawing.Point(150, 80);
            this.undercutDiameterTextBox.Name = "undercutDiameterTextBox";
            this.undercutDiameterTextBox.Size = new System.Drawing.Size(58, 23);
            this.undercutDiameterTextBox.TabIndex = 7;
            this.undercutDiameterTextBox.TextChanged += new System.EventHandler(this.ProfileField_TextChanged);
            //
            // messageLabel
            //
            this.messageLabel.ForeColor = System.Drawing.Color.FromArgb(176, 48, 36);
            this.messageLabel.Location = new System.Drawing.Point(456, 673);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new System.Drawing.Size(436, 52);
            this.messageLabel.TabIndex = 6;
            //
            // buttonsPanel
            //
            this.buttonsPanel.Controls.Add(this.cancelButton);
            this.buttonsPanel.Controls.Add(this.okButton);
            this.buttonsPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.buttonsPanel.Location = new System.Drawing.Point(692, 733);
            this.buttonsPanel.Name = "buttonsPanel";
            this.buttonsPanel.Size = new System.Drawing.Size(200, 34);
            this.buttonsPanel.TabIndex = 7;
            //
            // cancelButton
            //
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(105, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(92, 26);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // okButton
            //
            this.okButton.Location = new System.Drawing.Point(7, 3);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(92, 26);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "Create";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            //
            // languageToolStrip
            //
            this.languageToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.languageToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.languageToolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.languageToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[]
            {
                this.languageDropDown
            });
            this.languageToolStrip.Location = new System.Drawing.Point(834, 6);
            this.languageToolStrip.Name = "languageToolStrip";
            this.languageToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.languageToolStrip.Size = new System.Drawing.Size(62, 27);
            this.languageToolStrip.TabIndex = 20;
            this.languageToolStrip.TabStop = false;
            //
            // languageDropDown
            //
            this.languageDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.languageDropDown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.languageDropDown.Name = "languageDropDown";
            this.languageDropDown.Size = new System.Drawing.Size(38, 24);
            //
            // ThreadParametersForm
            //
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(904, 779);
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.Controls.Add(this.languageToolStrip);
            this.Controls.Add(this.edgeLabel);
            this.Controls.Add(this.diameterTextBox);
            this.Controls.Add(this.typeGroupBox);
            this.Controls.Add(this.catalogGroupBox);
            this.Controls.Add(this.profileGroupBox);
            this.Controls.Add(this.dimensionsGroupBox);
            this.Controls.Add(this.undercutGroupBox);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.buttonsPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ThreadParametersForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RALROTO Thread";
            this.sidePanel.ResumeLayout(false);
            this.operationPanel.ResumeLayout(false);
            this.typeGroupBox.ResumeLayout(false);
            this.catalogGroupBox.ResumeLayout(false);
            this.profileGroupBox.ResumeLayout(false);
            this.profileGroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.profilePictureBox)).EndInit();
            this.dimensionsGroupBox.ResumeLayout(false);
            this.dimensionsGroupBox.PerformLayout();
            this.undercutGroupBox.ResumeLayout(false);
            this.undercutGroupBox.PerformLayout();
            this.buttonsPanel.ResumeLayout(false);
            this.languageToolStrip.ResumeLayout(false);
            this.languageToolStrip.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
