namespace Waves
{
    partial class BinningParametersForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.pixelsPerBinComboBox = new System.Windows.Forms.ComboBox();
            this.startPixelUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.numBinsUpDown = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.EndPixelLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.numSpectraLabel = new System.Windows.Forms.Label();
            this.defaultsButton = new System.Windows.Forms.Button();
            this.createCalibrationCheckBox = new System.Windows.Forms.CheckBox();
            this.bimodalExposureCheckBox = new System.Windows.Forms.CheckBox();
            this.enableBinningCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.startPixelUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBinsUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(12, 233);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(40, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Pixels per bin:";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(93, 233);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // pixelsPerBinComboBox
            // 
            this.pixelsPerBinComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pixelsPerBinComboBox.FormattingEnabled = true;
            this.pixelsPerBinComboBox.Items.AddRange(new object[] {
            "1",
            "2",
            "4",
            "8",
            "16",
            "32",
            "64",
            "128",
            "256",
            "512",
            "1024",
            "2048"});
            this.pixelsPerBinComboBox.Location = new System.Drawing.Point(118, 61);
            this.pixelsPerBinComboBox.Name = "pixelsPerBinComboBox";
            this.pixelsPerBinComboBox.Size = new System.Drawing.Size(56, 21);
            this.pixelsPerBinComboBox.TabIndex = 3;
            this.pixelsPerBinComboBox.SelectedIndexChanged += new System.EventHandler(this.SomethingChanged);
            // 
            // startPixelUpDown
            // 
            this.startPixelUpDown.Location = new System.Drawing.Point(118, 35);
            this.startPixelUpDown.Name = "startPixelUpDown";
            this.startPixelUpDown.Size = new System.Drawing.Size(56, 20);
            this.startPixelUpDown.TabIndex = 4;
            this.startPixelUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.startPixelUpDown.ValueChanged += new System.EventHandler(this.SomethingChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(56, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 5;
            this.label2.Text = "Start pixel:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(31, 90);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(81, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Number of bins:";
            // 
            // numBinsUpDown
            // 
            this.numBinsUpDown.Location = new System.Drawing.Point(118, 88);
            this.numBinsUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numBinsUpDown.Name = "numBinsUpDown";
            this.numBinsUpDown.Size = new System.Drawing.Size(56, 20);
            this.numBinsUpDown.TabIndex = 8;
            this.numBinsUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numBinsUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numBinsUpDown.ValueChanged += new System.EventHandler(this.SomethingChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(59, 121);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 13);
            this.label6.TabIndex = 10;
            this.label6.Text = "End pixel:";
            // 
            // EndPixelLabel
            // 
            this.EndPixelLabel.Location = new System.Drawing.Point(118, 121);
            this.EndPixelLabel.Name = "EndPixelLabel";
            this.EndPixelLabel.Size = new System.Drawing.Size(42, 13);
            this.EndPixelLabel.TabIndex = 11;
            this.EndPixelLabel.Text = "label7";
            this.EndPixelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(180, 37);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(35, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "label5";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(180, 121);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 13);
            this.label7.TabIndex = 13;
            this.label7.Text = "label7";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(180, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(35, 13);
            this.label3.TabIndex = 14;
            this.label3.Text = "label3";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 148);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(106, 13);
            this.label8.TabIndex = 15;
            this.label8.Text = "Spectrum buffer size:";
            // 
            // numSpectraLabel
            // 
            this.numSpectraLabel.AutoSize = true;
            this.numSpectraLabel.Location = new System.Drawing.Point(121, 148);
            this.numSpectraLabel.Name = "numSpectraLabel";
            this.numSpectraLabel.Size = new System.Drawing.Size(35, 13);
            this.numSpectraLabel.TabIndex = 16;
            this.numSpectraLabel.Text = "label9";
            // 
            // defaultsButton
            // 
            this.defaultsButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.defaultsButton.Location = new System.Drawing.Point(227, 233);
            this.defaultsButton.Name = "defaultsButton";
            this.defaultsButton.Size = new System.Drawing.Size(75, 23);
            this.defaultsButton.TabIndex = 17;
            this.defaultsButton.Text = "Set Defaults";
            this.defaultsButton.UseVisualStyleBackColor = true;
            this.defaultsButton.Click += new System.EventHandler(this.defaultsButton_Click);
            // 
            // createCalibrationCheckBox
            // 
            this.createCalibrationCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.createCalibrationCheckBox.AutoSize = true;
            this.createCalibrationCheckBox.Checked = true;
            this.createCalibrationCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.createCalibrationCheckBox.Location = new System.Drawing.Point(12, 205);
            this.createCalibrationCheckBox.Name = "createCalibrationCheckBox";
            this.createCalibrationCheckBox.Size = new System.Drawing.Size(264, 17);
            this.createCalibrationCheckBox.TabIndex = 18;
            this.createCalibrationCheckBox.Text = "Create new calibration data from factory calibration";
            this.createCalibrationCheckBox.UseVisualStyleBackColor = true;
            // 
            // bimodalExposureCheckBox
            // 
            this.bimodalExposureCheckBox.AutoSize = true;
            this.bimodalExposureCheckBox.Location = new System.Drawing.Point(12, 176);
            this.bimodalExposureCheckBox.Name = "bimodalExposureCheckBox";
            this.bimodalExposureCheckBox.Size = new System.Drawing.Size(144, 17);
            this.bimodalExposureCheckBox.TabIndex = 19;
            this.bimodalExposureCheckBox.Text = "Enable bimodal exposure";
            this.bimodalExposureCheckBox.UseVisualStyleBackColor = true;
            this.bimodalExposureCheckBox.CheckedChanged += new System.EventHandler(this.SomethingChanged);
            // 
            // enableBinningCheckBox
            // 
            this.enableBinningCheckBox.AutoSize = true;
            this.enableBinningCheckBox.Checked = true;
            this.enableBinningCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.enableBinningCheckBox.Location = new System.Drawing.Point(12, 12);
            this.enableBinningCheckBox.Name = "enableBinningCheckBox";
            this.enableBinningCheckBox.Size = new System.Drawing.Size(96, 17);
            this.enableBinningCheckBox.TabIndex = 20;
            this.enableBinningCheckBox.Text = "Enable binning";
            this.enableBinningCheckBox.UseVisualStyleBackColor = true;
            this.enableBinningCheckBox.CheckedChanged += new System.EventHandler(this.enableBinningCheckBox_CheckedChanged);
            // 
            // BinningParametersForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 268);
            this.Controls.Add(this.enableBinningCheckBox);
            this.Controls.Add(this.bimodalExposureCheckBox);
            this.Controls.Add(this.createCalibrationCheckBox);
            this.Controls.Add(this.defaultsButton);
            this.Controls.Add(this.numSpectraLabel);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.EndPixelLabel);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.numBinsUpDown);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.startPixelUpDown);
            this.Controls.Add(this.pixelsPerBinComboBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.okButton);
            this.Name = "BinningParametersForm";
            this.Text = "Binning Parameters";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BinningParametersForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BinningParametersForm_FormClosed);
            this.Load += new System.EventHandler(this.BinningParametersForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.startPixelUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBinsUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ComboBox pixelsPerBinComboBox;
        private System.Windows.Forms.NumericUpDown startPixelUpDown;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown numBinsUpDown;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label EndPixelLabel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label numSpectraLabel;
        private System.Windows.Forms.Button defaultsButton;
        private System.Windows.Forms.CheckBox createCalibrationCheckBox;
        private System.Windows.Forms.CheckBox bimodalExposureCheckBox;
        private System.Windows.Forms.CheckBox enableBinningCheckBox;
    }
}
