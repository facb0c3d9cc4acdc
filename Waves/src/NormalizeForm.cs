using System;
using System.Windows.Forms;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// Scales the selected spectrum, or every spectrum when ApplyToAll is set, so that its
	/// maximum, its average or its value at a given wavelength becomes the new value.
	/// </summary>
	public class NormalizeForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.RadioButton maximumRadioButton;
		private System.Windows.Forms.RadioButton averageRadioButton;
		private System.Windows.Forms.RadioButton wavelengthRadioButton;
		private ScienceKit.FloatTextBox wavelengthTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private ScienceKit.FloatTextBox newValueTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private SpectraSet dataSet;
		private bool applyToAll;

		public NormalizeForm() {
			InitializeComponent();
		}

		public SpectraSet DataSet {
			get { return dataSet; }
			set {
				dataSet = value;
				// Without wavelengths the box keeps 0; otherwise it starts at the center, rounded
				// to a whole nm.
				if (dataSet.Lambdas != null)
					wavelengthTextBox.Value = (float)Math.Round(dataSet.Lambdas.Center);
			}
		}

		public bool ApplyToAll {
			get { return applyToAll; }
			set {
				applyToAll = value;
				Text = applyToAll ? "Normalize all spectra" : "Normalize selected spectrum";
			}
		}

		/// <summary>
		/// The value each spectrum is divided by: its maximum, its average or its interpolated
		/// value at the wavelength.
		/// </summary>
		private double ReferenceValue(Spectrum sp) {
			if (maximumRadioButton.Checked)
				return sp.ValueMax;
			if (averageRadioButton.Checked)
				return sp.Average;
			return sp.InterpolateValue(wavelengthTextBox.Value);
		}

		private void NormalizeForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult != DialogResult.OK)
				return;
			// Both boxes are evaluated before any Value is read in the loop.
			wavelengthTextBox.Evaluate();
			newValueTextBox.Evaluate();
			int first = applyToAll ? 0 : dataSet.SelectedIndex;
			int last = applyToAll ? dataSet.Count - 1 : dataSet.SelectedIndex;
			// No selection gives a SelectedIndex below zero, so nothing is scaled or announced.
			// With ApplyToAll, first is 0, so an empty set skips the loop yet still reaches
			// DoDataChanged.
			if (first < 0) return;
			for (int i = first; i <= last; i++) {
				double reference = ReferenceValue(dataSet.Items[i]);
				// Only an exact zero is caught, since dividing by it would give an infinite
				// factor. That spectrum is left as it is and the rest are still scaled.
				if (reference == 0) {
					MessageBox.Show("\"" + dataSet.Items[i].Name + "\" is zero at the reference and stays as it is.", "Can't normalize",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
					continue;
				}
				// Example: a maximum of 2500 and a new value of 100 give factor 0.04.
				dataSet.Items[i].Multiply(newValueTextBox.Value / reference);
			}
			// -1 stands for the whole set; otherwise the single index that was scaled is passed.
			dataSet.DoDataChanged(applyToAll ? -1 : first, true, false, false, true);
		}

		private void wavelengthTextBox_Enter(object sender, EventArgs e) {
			// Typing a wavelength switches the reference to it.
			wavelengthRadioButton.Checked = true;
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
			this.maximumRadioButton = new System.Windows.Forms.RadioButton();
			this.averageRadioButton = new System.Windows.Forms.RadioButton();
			this.wavelengthRadioButton = new System.Windows.Forms.RadioButton();
			this.wavelengthTextBox = new ScienceKit.FloatTextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.newValueTextBox = new ScienceKit.FloatTextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Reference:";
			// 
			// maximumRadioButton
			// 
			this.maximumRadioButton.AutoSize = true;
			this.maximumRadioButton.Checked = true;
			this.maximumRadioButton.Location = new System.Drawing.Point(24, 32);
			this.maximumRadioButton.Name = "maximumRadioButton";
			this.maximumRadioButton.Size = new System.Drawing.Size(69, 17);
			this.maximumRadioButton.TabIndex = 1;
			this.maximumRadioButton.TabStop = true;
			this.maximumRadioButton.Text = "Maximum";
			// 
			// averageRadioButton
			// 
			this.averageRadioButton.AutoSize = true;
			this.averageRadioButton.Location = new System.Drawing.Point(24, 55);
			this.averageRadioButton.Name = "averageRadioButton";
			this.averageRadioButton.Size = new System.Drawing.Size(65, 17);
			this.averageRadioButton.TabIndex = 2;
			this.averageRadioButton.Text = "Average";
			// 
			// wavelengthRadioButton
			// 
			this.wavelengthRadioButton.AutoSize = true;
			this.wavelengthRadioButton.Location = new System.Drawing.Point(24, 78);
			this.wavelengthRadioButton.Name = "wavelengthRadioButton";
			this.wavelengthRadioButton.Size = new System.Drawing.Size(93, 17);
			this.wavelengthRadioButton.TabIndex = 3;
			this.wavelengthRadioButton.Text = "Value at [nm]:";
			// 
			// wavelengthTextBox
			// 
			this.wavelengthTextBox.CheckMinMax = false;
			this.wavelengthTextBox.Location = new System.Drawing.Point(130, 77);
			this.wavelengthTextBox.Name = "wavelengthTextBox";
			this.wavelengthTextBox.Size = new System.Drawing.Size(70, 20);
			this.wavelengthTextBox.TabIndex = 4;
			this.wavelengthTextBox.Text = "0";
			this.wavelengthTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.wavelengthTextBox.Enter += new System.EventHandler(this.wavelengthTextBox_Enter);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(86, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "becomes value:";
			// 
			// newValueTextBox
			// 
			this.newValueTextBox.CheckMinMax = false;
			this.newValueTextBox.Location = new System.Drawing.Point(130, 109);
			this.newValueTextBox.Name = "newValueTextBox";
			this.newValueTextBox.Size = new System.Drawing.Size(70, 20);
			this.newValueTextBox.TabIndex = 6;
			this.newValueTextBox.Text = "100";
			this.newValueTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.newValueTextBox.Value = 100F;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(15, 145);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(125, 145);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// NormalizeForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(214, 180);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.newValueTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.wavelengthTextBox);
			this.Controls.Add(this.wavelengthRadioButton);
			this.Controls.Add(this.averageRadioButton);
			this.Controls.Add(this.maximumRadioButton);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NormalizeForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Normalize";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NormalizeForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
