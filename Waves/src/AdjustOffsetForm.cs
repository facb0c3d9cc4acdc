using System;
using System.Windows.Forms;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// Subtracts an offset from the selected spectrum. The offset starts at the spectrum's
	/// minimum, which then becomes zero.
	/// </summary>
	public class AdjustOffsetForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private ScienceKit.FloatTextBox offsetTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private SpectraSet dataSet;

		public AdjustOffsetForm() {
			InitializeComponent();
		}

		public SpectraSet DataSet {
			get { return dataSet; }
			set {
				dataSet = value;
				// Assigning needs a selected spectrum: SelectedIndex must be a valid index into
				// Items.
				Spectrum sp = dataSet.Items[dataSet.SelectedIndex];
				Text = "Adjust offset of " + sp.Name;
				offsetTextBox.Value = (float)sp.ValueMin;
			}
		}

		/// <summary>
		/// Only OK changes the spectrum; Cancel, Escape and the close box leave it as it was.
		/// </summary>
		private void AdjustOffsetForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult != DialogResult.OK)
				return;
			// The typed text is evaluated first, so Value holds what the box shows.
			offsetTextBox.Evaluate();
			dataSet.Items[dataSet.SelectedIndex].SubtractOffset(offsetTextBox.Value);
			dataSet.DoDataChanged(dataSet.SelectedIndex, true, false, false, true);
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
			this.label1 = new System.Windows.Forms.Label();
			this.offsetTextBox = new ScienceKit.FloatTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(97, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Offset to subtract:";
			// 
			// offsetTextBox
			// 
			this.offsetTextBox.CheckMinMax = false;
			this.offsetTextBox.Location = new System.Drawing.Point(125, 12);
			this.offsetTextBox.Name = "offsetTextBox";
			this.offsetTextBox.Size = new System.Drawing.Size(80, 20);
			this.offsetTextBox.TabIndex = 1;
			this.offsetTextBox.Text = "0";
			this.offsetTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(15, 48);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(130, 48);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// AdjustOffsetForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(220, 84);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.offsetTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdjustOffsetForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Adjust offset";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdjustOffsetForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
