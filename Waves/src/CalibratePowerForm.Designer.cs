namespace Waves
{
	partial class CalibratePowerForm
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
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.MeasuredSpectrumLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.OldPowerLabel = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.NewValueTextBox = new ScienceKit.FloatTextBox();
			this.SelectionOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// MeasuredSpectrumLabel
			// 
			this.MeasuredSpectrumLabel.AutoSize = true;
			this.MeasuredSpectrumLabel.Location = new System.Drawing.Point(124, 18);
			this.MeasuredSpectrumLabel.Name = "MeasuredSpectrumLabel";
			this.MeasuredSpectrumLabel.Size = new System.Drawing.Size(16, 13);
			this.MeasuredSpectrumLabel.TabIndex = 28;
			this.MeasuredSpectrumLabel.Text = "...";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(15, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(103, 13);
			this.label1.TabIndex = 27;
			this.label1.Text = "Measured spectrum:";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(15, 162);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 29;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(96, 162);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 30;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// StatusLabel
			// 
			this.StatusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Location = new System.Drawing.Point(15, 136);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(16, 13);
			this.StatusLabel.TabIndex = 31;
			this.StatusLabel.Text = "...";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 74);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(58, 13);
			this.label2.TabIndex = 32;
			this.label2.Text = "Old power:";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(14, 97);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 13);
			this.label3.TabIndex = 33;
			this.label3.Text = "New power:";
			// 
			// OldPowerLabel
			// 
			this.OldPowerLabel.Location = new System.Drawing.Point(87, 74);
			this.OldPowerLabel.Name = "OldPowerLabel";
			this.OldPowerLabel.Size = new System.Drawing.Size(68, 13);
			this.OldPowerLabel.TabIndex = 34;
			this.OldPowerLabel.Text = "...";
			this.OldPowerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(161, 74);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(24, 13);
			this.label5.TabIndex = 35;
			this.label5.Text = "nW";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(161, 97);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(24, 13);
			this.label6.TabIndex = 36;
			this.label6.Text = "nW";
			// 
			// NewValueTextBox
			// 
			this.NewValueTextBox.CheckMinMax = false;
			this.NewValueTextBox.Increment = 0F;
			this.NewValueTextBox.Location = new System.Drawing.Point(87, 94);
			this.NewValueTextBox.Maximum = 100F;
			this.NewValueTextBox.Minimum = 0F;
			this.NewValueTextBox.Name = "NewValueTextBox";
			this.NewValueTextBox.Size = new System.Drawing.Size(68, 20);
			this.NewValueTextBox.TabIndex = 37;
			this.NewValueTextBox.Text = "0";
			this.NewValueTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.NewValueTextBox.Value = 0F;
			this.NewValueTextBox.ValueChangedByUser += new System.EventHandler(this.floatTextBox1_ValueChangedByUser);
			this.NewValueTextBox.TextChanged += new System.EventHandler(this.NewValueTextBox_TextChanged);
			// 
			// SelectionOnlyCheckBox
			// 
			this.SelectionOnlyCheckBox.AutoSize = true;
			this.SelectionOnlyCheckBox.Location = new System.Drawing.Point(18, 39);
			this.SelectionOnlyCheckBox.Name = "SelectionOnlyCheckBox";
			this.SelectionOnlyCheckBox.Size = new System.Drawing.Size(163, 17);
			this.SelectionOnlyCheckBox.TabIndex = 38;
			this.SelectionOnlyCheckBox.Text = "Only consider selected range";
			this.SelectionOnlyCheckBox.UseVisualStyleBackColor = true;
			this.SelectionOnlyCheckBox.CheckedChanged += new System.EventHandler(this.SelectionOnlyCheckBox_CheckedChanged);
			// 
			// CalibratePowerForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(337, 197);
			this.Controls.Add(this.SelectionOnlyCheckBox);
			this.Controls.Add(this.NewValueTextBox);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.OldPowerLabel);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.MeasuredSpectrumLabel);
			this.Controls.Add(this.label1);
			this.Name = "CalibratePowerForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "Calibrate Power";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CalibratePowerForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Label MeasuredSpectrumLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label StatusLabel;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label OldPowerLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private ScienceKit.FloatTextBox NewValueTextBox;
		private System.Windows.Forms.CheckBox SelectionOnlyCheckBox;
	}
}
