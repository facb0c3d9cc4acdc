using System;
using System.Windows.Forms;

namespace Waves
{
	/// <summary>
	/// Asks for a single number with a description and a unit, optionally kept between Minimum
	/// and Maximum.
	/// </summary>
	public class ValueDialogBox : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label descriptionLabel;
		private ScienceKit.FloatTextBox valueTextBox;
		private System.Windows.Forms.Label unitLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		public ValueDialogBox() {
			InitializeComponent();
		}

		public string Title {
			get { return Text; }
			set { Text = value; }
		}

		public string Description {
			get { return descriptionLabel.Text; }
			set { descriptionLabel.Text = value; }
		}

		public string Unit {
			get { return unitLabel.Text; }
			set { unitLabel.Text = value; }
		}

		public float Minimum {
			get { return valueTextBox.Minimum; }
			set { valueTextBox.Minimum = value; }
		}

		public float Maximum {
			get { return valueTextBox.Maximum; }
			set { valueTextBox.Maximum = value; }
		}

		public bool CheckMinMax {
			get { return valueTextBox.CheckMinMax; }
			set { valueTextBox.CheckMinMax = value; }
		}

		public float Value {
			get { return valueTextBox.Value; }
			set { valueTextBox.Value = value; }
		}

		private void ValueDialogBox_FormClosing(object sender, FormClosingEventArgs e) {
			// Typed text counts even when the box still has the focus; an entry out of range is
			// clamped by the text box.
			valueTextBox.Evaluate();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.valueTextBox = new ScienceKit.FloatTextBox();
			this.unitLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// descriptionLabel
			// 
			this.descriptionLabel.Location = new System.Drawing.Point(12, 12);
			this.descriptionLabel.Name = "descriptionLabel";
			this.descriptionLabel.Size = new System.Drawing.Size(250, 30);
			this.descriptionLabel.TabIndex = 0;
			// 
			// valueTextBox
			// 
			this.valueTextBox.Location = new System.Drawing.Point(15, 45);
			this.valueTextBox.Name = "valueTextBox";
			this.valueTextBox.Size = new System.Drawing.Size(80, 20);
			this.valueTextBox.TabIndex = 1;
			this.valueTextBox.Text = "0";
			this.valueTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// unitLabel
			// 
			this.unitLabel.AutoSize = true;
			this.unitLabel.Location = new System.Drawing.Point(101, 48);
			this.unitLabel.Name = "unitLabel";
			this.unitLabel.Size = new System.Drawing.Size(0, 13);
			this.unitLabel.TabIndex = 2;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(106, 80);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(187, 80);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// ValueDialogBox
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(274, 115);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.unitLabel);
			this.Controls.Add(this.valueTextBox);
			this.Controls.Add(this.descriptionLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ValueDialogBox";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ValueDialogBox_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
