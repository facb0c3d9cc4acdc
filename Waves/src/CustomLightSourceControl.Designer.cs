namespace Waves
{
	partial class CustomLightSourceControl
	{
		private System.ComponentModel.IContainer components = null;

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
			this.applyButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.StatusLabel = new System.Windows.Forms.Label();
			this.valueSlider4 = new Waves.ValueSlider();
			this.valueSlider3 = new Waves.ValueSlider();
			this.valueSlider2 = new Waves.ValueSlider();
			this.valueSlider1 = new Waves.ValueSlider();
			this.SuspendLayout();
			// 
			// applyButton
			// 
			this.applyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.applyButton.Enabled = false;
			this.applyButton.Location = new System.Drawing.Point(178, 165);
			this.applyButton.Name = "applyButton";
			this.applyButton.Size = new System.Drawing.Size(75, 23);
			this.applyButton.TabIndex = 8;
			this.applyButton.Text = "Apply";
			this.applyButton.UseVisualStyleBackColor = true;
			this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(97, 165);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 15;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Enabled = false;
			this.okButton.Location = new System.Drawing.Point(16, 165);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 14;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// StatusLabel
			// 
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Location = new System.Drawing.Point(13, 131);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new System.Drawing.Size(86, 13);
			this.StatusLabel.TabIndex = 17;
			this.StatusLabel.Text = "No device open.";
			// 
			// valueSlider4
			// 
			this.valueSlider4.DecimalPlaces = 0;
			this.valueSlider4.Enabled = false;
			this.valueSlider4.Increment = 1F;
			this.valueSlider4.Location = new System.Drawing.Point(-51, 93);
			this.valueSlider4.Maximum = 256F;
			this.valueSlider4.Minimum = 0F;
			this.valueSlider4.Name = "valueSlider4";
			this.valueSlider4.Size = new System.Drawing.Size(417, 21);
			this.valueSlider4.TabIndex = 21;
			this.valueSlider4.Unit = "";
			this.valueSlider4.Value = 0F;
			this.valueSlider4.ValueName = "Laser4";
			this.valueSlider4.ValueChanged += new System.EventHandler(this.ValueChangedEvent);
			// 
			// valueSlider3
			// 
			this.valueSlider3.DecimalPlaces = 0;
			this.valueSlider3.Enabled = false;
			this.valueSlider3.Increment = 1F;
			this.valueSlider3.Location = new System.Drawing.Point(-51, 66);
			this.valueSlider3.Maximum = 256F;
			this.valueSlider3.Minimum = 0F;
			this.valueSlider3.Name = "valueSlider3";
			this.valueSlider3.Size = new System.Drawing.Size(417, 21);
			this.valueSlider3.TabIndex = 20;
			this.valueSlider3.Unit = "";
			this.valueSlider3.Value = 0F;
			this.valueSlider3.ValueName = "Laser3";
			this.valueSlider3.ValueChanged += new System.EventHandler(this.ValueChangedEvent);
			// 
			// valueSlider2
			// 
			this.valueSlider2.DecimalPlaces = 0;
			this.valueSlider2.Enabled = false;
			this.valueSlider2.Increment = 1F;
			this.valueSlider2.Location = new System.Drawing.Point(-51, 39);
			this.valueSlider2.Maximum = 256F;
			this.valueSlider2.Minimum = 0F;
			this.valueSlider2.Name = "valueSlider2";
			this.valueSlider2.Size = new System.Drawing.Size(417, 21);
			this.valueSlider2.TabIndex = 19;
			this.valueSlider2.Unit = "";
			this.valueSlider2.Value = 0F;
			this.valueSlider2.ValueName = "Laser2";
			this.valueSlider2.ValueChanged += new System.EventHandler(this.ValueChangedEvent);
			// 
			// valueSlider1
			// 
			this.valueSlider1.DecimalPlaces = 0;
			this.valueSlider1.Enabled = false;
			this.valueSlider1.Increment = 1F;
			this.valueSlider1.Location = new System.Drawing.Point(-51, 12);
			this.valueSlider1.Maximum = 256F;
			this.valueSlider1.Minimum = 0F;
			this.valueSlider1.Name = "valueSlider1";
			this.valueSlider1.Size = new System.Drawing.Size(417, 21);
			this.valueSlider1.TabIndex = 18;
			this.valueSlider1.Unit = "";
			this.valueSlider1.Value = 0F;
			this.valueSlider1.ValueName = "Laser1";
			this.valueSlider1.ValueChanged += new System.EventHandler(this.ValueChangedEvent);
			// 
			// CustomLightSourceControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(397, 200);
			this.Controls.Add(this.valueSlider4);
			this.Controls.Add(this.valueSlider3);
			this.Controls.Add(this.valueSlider2);
			this.Controls.Add(this.valueSlider1);
			this.Controls.Add(this.StatusLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.applyButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CustomLightSourceControl";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "CustomLightSourceControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label StatusLabel;
		private ValueSlider valueSlider1;
		private ValueSlider valueSlider2;
		private ValueSlider valueSlider3;
		private ValueSlider valueSlider4;
	}
}
