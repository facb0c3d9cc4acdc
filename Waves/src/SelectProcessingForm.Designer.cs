namespace Waves
{
    partial class SelectProcessingForm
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
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SubtractDarkCheckBox = new System.Windows.Forms.CheckBox();
            this.RemovePermanentBadPixelsCheckBox = new System.Windows.Forms.CheckBox();
            this.AdjustOffsetCheckBox = new System.Windows.Forms.CheckBox();
            this.RemoveTemporaryBadPixelsCheckBox = new System.Windows.Forms.CheckBox();
            this.CorrectNonlinearityCheckBox = new System.Windows.Forms.CheckBox();
            this.CompensateStraylightCheckBox = new System.Windows.Forms.CheckBox();
            this.NormalizeExposureTimeCheckBox = new System.Windows.Forms.CheckBox();
            this.SensitivityCalibrationCheckBox = new System.Windows.Forms.CheckBox();
            this.SensitivitySmoothingCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SmoothingCheckBox = new System.Windows.Forms.CheckBox();
            this.DefaultButton = new System.Windows.Forms.Button();
            this.TrimmingBinningCheckBox = new System.Windows.Forms.CheckBox();
            this.scale16BitCheckBox = new System.Windows.Forms.CheckBox();
            this.processInDeviceRadioButton = new System.Windows.Forms.RadioButton();
            this.processOnPcRadioButton = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // SubtractDarkCheckBox
            // 
            this.SubtractDarkCheckBox.AutoSize = true;
            this.SubtractDarkCheckBox.Location = new System.Drawing.Point(12, 79);
            this.SubtractDarkCheckBox.Name = "SubtractDarkCheckBox";
            this.SubtractDarkCheckBox.Size = new System.Drawing.Size(90, 17);
            this.SubtractDarkCheckBox.TabIndex = 0;
            this.SubtractDarkCheckBox.Text = "Subtract dark";
            this.SubtractDarkCheckBox.UseVisualStyleBackColor = true;
            this.SubtractDarkCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // RemovePermanentBadPixelsCheckBox
            // 
            this.RemovePermanentBadPixelsCheckBox.AutoSize = true;
            this.RemovePermanentBadPixelsCheckBox.Location = new System.Drawing.Point(12, 58);
            this.RemovePermanentBadPixelsCheckBox.Name = "RemovePermanentBadPixelsCheckBox";
            this.RemovePermanentBadPixelsCheckBox.Size = new System.Drawing.Size(169, 17);
            this.RemovePermanentBadPixelsCheckBox.TabIndex = 1;
            this.RemovePermanentBadPixelsCheckBox.Text = "Remove permanent bad pixels";
            this.RemovePermanentBadPixelsCheckBox.UseVisualStyleBackColor = true;
            this.RemovePermanentBadPixelsCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // AdjustOffsetCheckBox
            // 
            this.AdjustOffsetCheckBox.AutoSize = true;
            this.AdjustOffsetCheckBox.Location = new System.Drawing.Point(12, 16);
            this.AdjustOffsetCheckBox.Name = "AdjustOffsetCheckBox";
            this.AdjustOffsetCheckBox.Size = new System.Drawing.Size(84, 17);
            this.AdjustOffsetCheckBox.TabIndex = 2;
            this.AdjustOffsetCheckBox.Text = "Adjust offset";
            this.AdjustOffsetCheckBox.UseVisualStyleBackColor = true;
            this.AdjustOffsetCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // RemoveTemporaryBadPixelsCheckBox
            // 
            this.RemoveTemporaryBadPixelsCheckBox.AutoSize = true;
            this.RemoveTemporaryBadPixelsCheckBox.Location = new System.Drawing.Point(12, 100);
            this.RemoveTemporaryBadPixelsCheckBox.Name = "RemoveTemporaryBadPixelsCheckBox";
            this.RemoveTemporaryBadPixelsCheckBox.Size = new System.Drawing.Size(165, 17);
            this.RemoveTemporaryBadPixelsCheckBox.TabIndex = 3;
            this.RemoveTemporaryBadPixelsCheckBox.Text = "Remove temporary bad pixels";
            this.RemoveTemporaryBadPixelsCheckBox.UseVisualStyleBackColor = true;
            this.RemoveTemporaryBadPixelsCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // CorrectNonlinearityCheckBox
            // 
            this.CorrectNonlinearityCheckBox.AutoSize = true;
            this.CorrectNonlinearityCheckBox.Location = new System.Drawing.Point(12, 37);
            this.CorrectNonlinearityCheckBox.Name = "CorrectNonlinearityCheckBox";
            this.CorrectNonlinearityCheckBox.Size = new System.Drawing.Size(116, 17);
            this.CorrectNonlinearityCheckBox.TabIndex = 4;
            this.CorrectNonlinearityCheckBox.Text = "Correct nonlinearity";
            this.CorrectNonlinearityCheckBox.UseVisualStyleBackColor = true;
            this.CorrectNonlinearityCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // CompensateStraylightCheckBox
            // 
            this.CompensateStraylightCheckBox.AutoSize = true;
            this.CompensateStraylightCheckBox.Location = new System.Drawing.Point(12, 121);
            this.CompensateStraylightCheckBox.Name = "CompensateStraylightCheckBox";
            this.CompensateStraylightCheckBox.Size = new System.Drawing.Size(132, 17);
            this.CompensateStraylightCheckBox.TabIndex = 5;
            this.CompensateStraylightCheckBox.Text = "Compensate stray light";
            this.CompensateStraylightCheckBox.UseVisualStyleBackColor = true;
            this.CompensateStraylightCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // NormalizeExposureTimeCheckBox
            // 
            this.NormalizeExposureTimeCheckBox.AutoSize = true;
            this.NormalizeExposureTimeCheckBox.Location = new System.Drawing.Point(12, 142);
            this.NormalizeExposureTimeCheckBox.Name = "NormalizeExposureTimeCheckBox";
            this.NormalizeExposureTimeCheckBox.Size = new System.Drawing.Size(140, 17);
            this.NormalizeExposureTimeCheckBox.TabIndex = 6;
            this.NormalizeExposureTimeCheckBox.Text = "Normalize exposure time";
            this.NormalizeExposureTimeCheckBox.UseVisualStyleBackColor = true;
            this.NormalizeExposureTimeCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // SensitivityCalibrationCheckBox
            // 
            this.SensitivityCalibrationCheckBox.AutoSize = true;
            this.SensitivityCalibrationCheckBox.Location = new System.Drawing.Point(12, 163);
            this.SensitivityCalibrationCheckBox.Name = "SensitivityCalibrationCheckBox";
            this.SensitivityCalibrationCheckBox.Size = new System.Drawing.Size(124, 17);
            this.SensitivityCalibrationCheckBox.TabIndex = 7;
            this.SensitivityCalibrationCheckBox.Text = "Sensitivity calibration";
            this.SensitivityCalibrationCheckBox.UseVisualStyleBackColor = true;
            this.SensitivityCalibrationCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // SensitivitySmoothingCheckBox
            // 
            this.SensitivitySmoothingCheckBox.AutoSize = true;
            this.SensitivitySmoothingCheckBox.Location = new System.Drawing.Point(12, 184);
            this.SensitivitySmoothingCheckBox.Name = "SensitivitySmoothingCheckBox";
            this.SensitivitySmoothingCheckBox.Size = new System.Drawing.Size(124, 17);
            this.SensitivitySmoothingCheckBox.TabIndex = 8;
            this.SensitivitySmoothingCheckBox.Text = "Sensitivity smoothing";
            this.SensitivitySmoothingCheckBox.UseVisualStyleBackColor = true;
            this.SensitivitySmoothingCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(11, 343);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 9;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // SmoothingCheckBox
            // 
            this.SmoothingCheckBox.AutoSize = true;
            this.SmoothingCheckBox.Location = new System.Drawing.Point(12, 226);
            this.SmoothingCheckBox.Name = "SmoothingCheckBox";
            this.SmoothingCheckBox.Size = new System.Drawing.Size(76, 17);
            this.SmoothingCheckBox.TabIndex = 10;
            this.SmoothingCheckBox.Text = "Smoothing";
            this.SmoothingCheckBox.UseVisualStyleBackColor = true;
            this.SmoothingCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // DefaultButton
            // 
            this.DefaultButton.Location = new System.Drawing.Point(11, 270);
            this.DefaultButton.Name = "DefaultButton";
            this.DefaultButton.Size = new System.Drawing.Size(75, 23);
            this.DefaultButton.TabIndex = 11;
            this.DefaultButton.Text = "Set Default";
            this.DefaultButton.UseVisualStyleBackColor = true;
            this.DefaultButton.Click += new System.EventHandler(this.DefaultButton_Click);
            // 
            // TrimmingBinningCheckBox
            // 
            this.TrimmingBinningCheckBox.AutoSize = true;
            this.TrimmingBinningCheckBox.Location = new System.Drawing.Point(12, 205);
            this.TrimmingBinningCheckBox.Name = "TrimmingBinningCheckBox";
            this.TrimmingBinningCheckBox.Size = new System.Drawing.Size(126, 17);
            this.TrimmingBinningCheckBox.TabIndex = 12;
            this.TrimmingBinningCheckBox.Text = "Trimming and binning";
            this.TrimmingBinningCheckBox.UseVisualStyleBackColor = true;
            // 
            // scale16BitCheckBox
            // 
            this.scale16BitCheckBox.AutoSize = true;
            this.scale16BitCheckBox.Location = new System.Drawing.Point(12, 247);
            this.scale16BitCheckBox.Name = "scale16BitCheckBox";
            this.scale16BitCheckBox.Size = new System.Drawing.Size(158, 17);
            this.scale16BitCheckBox.TabIndex = 13;
            this.scale16BitCheckBox.Text = "Scale values to 16 bit range";
            this.scale16BitCheckBox.UseVisualStyleBackColor = true;
            this.scale16BitCheckBox.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // processInDeviceRadioButton
            // 
            this.processInDeviceRadioButton.AutoSize = true;
            this.processInDeviceRadioButton.Location = new System.Drawing.Point(12, 300);
            this.processInDeviceRadioButton.Name = "processInDeviceRadioButton";
            this.processInDeviceRadioButton.Size = new System.Drawing.Size(151, 17);
            this.processInDeviceRadioButton.TabIndex = 14;
            this.processInDeviceRadioButton.Text = "Process data in the device";
            this.processInDeviceRadioButton.UseVisualStyleBackColor = true;
            this.processInDeviceRadioButton.Visible = false;
            this.processInDeviceRadioButton.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // processOnPcRadioButton
            // 
            this.processOnPcRadioButton.AutoSize = true;
            this.processOnPcRadioButton.Checked = true;
            this.processOnPcRadioButton.Location = new System.Drawing.Point(12, 318);
            this.processOnPcRadioButton.Name = "processOnPcRadioButton";
            this.processOnPcRadioButton.Size = new System.Drawing.Size(137, 17);
            this.processOnPcRadioButton.TabIndex = 15;
            this.processOnPcRadioButton.TabStop = true;
            this.processOnPcRadioButton.Text = "Process data on the PC";
            this.processOnPcRadioButton.UseVisualStyleBackColor = true;
            this.processOnPcRadioButton.Visible = false;
            this.processOnPcRadioButton.Click += new System.EventHandler(this.SelectProcessingForm_SomethingChanged);
            // 
            // SelectProcessingForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(190, 378);
            this.Controls.Add(this.processOnPcRadioButton);
            this.Controls.Add(this.processInDeviceRadioButton);
            this.Controls.Add(this.scale16BitCheckBox);
            this.Controls.Add(this.TrimmingBinningCheckBox);
            this.Controls.Add(this.DefaultButton);
            this.Controls.Add(this.SmoothingCheckBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.SensitivitySmoothingCheckBox);
            this.Controls.Add(this.SensitivityCalibrationCheckBox);
            this.Controls.Add(this.NormalizeExposureTimeCheckBox);
            this.Controls.Add(this.CompensateStraylightCheckBox);
            this.Controls.Add(this.CorrectNonlinearityCheckBox);
            this.Controls.Add(this.RemoveTemporaryBadPixelsCheckBox);
            this.Controls.Add(this.AdjustOffsetCheckBox);
            this.Controls.Add(this.RemovePermanentBadPixelsCheckBox);
            this.Controls.Add(this.SubtractDarkCheckBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectProcessingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Select Processing Steps";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SelectProcessingForm_FormClosed);
            this.Load += new System.EventHandler(this.SelectProcessingForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox SubtractDarkCheckBox;
        private System.Windows.Forms.CheckBox RemovePermanentBadPixelsCheckBox;
        private System.Windows.Forms.CheckBox AdjustOffsetCheckBox;
        private System.Windows.Forms.CheckBox RemoveTemporaryBadPixelsCheckBox;
        private System.Windows.Forms.CheckBox CorrectNonlinearityCheckBox;
        private System.Windows.Forms.CheckBox CompensateStraylightCheckBox;
        private System.Windows.Forms.CheckBox NormalizeExposureTimeCheckBox;
        private System.Windows.Forms.CheckBox SensitivityCalibrationCheckBox;
        private System.Windows.Forms.CheckBox SensitivitySmoothingCheckBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.CheckBox SmoothingCheckBox;
        private System.Windows.Forms.Button DefaultButton;
        private System.Windows.Forms.CheckBox TrimmingBinningCheckBox;
        private System.Windows.Forms.CheckBox scale16BitCheckBox;
        private System.Windows.Forms.RadioButton processInDeviceRadioButton;
        private System.Windows.Forms.RadioButton processOnPcRadioButton;
    }
}
