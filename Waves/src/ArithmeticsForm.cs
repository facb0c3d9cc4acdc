using System;
using System.Windows.Forms;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// Adds, subtracts, multiplies or divides two spectra of the list point by point and adds
	/// the result as a new spectrum.
	/// </summary>
	public class ArithmeticsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox firstComboBox;
		private System.Windows.Forms.ComboBox operationComboBox;
		private System.Windows.Forms.ComboBox secondComboBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private SpectraSet dataSet;

		public ArithmeticsForm() {
			InitializeComponent();
			// Index 1 is "-", so subtraction is the default. The closing code relies on the item
			// order "+ - * /" for indices 0 to 3.
			operationComboBox.SelectedIndex = 1;
		}

		/// <summary>
		/// The first spectrum starts as the selected one, the second as the one before it.
		/// </summary>
		public SpectraSet DataSet {
			get { return dataSet; }
			set {
				dataSet = value;
				for (int i = 0; i < dataSet.Count; i++) {
					firstComboBox.Items.Add(dataSet.Items[i].Name);
					secondComboBox.Items.Add(dataSet.Items[i].Name);
				}
				// No selection (-1) counts as the first spectrum.
				int sel = Math.Max(dataSet.SelectedIndex, 0);
				firstComboBox.SelectedIndex = sel;
				// With the first spectrum at index 0 the second is index 1, so the list must hold
				// at least two spectra.
				secondComboBox.SelectedIndex = sel > 0 ? sel - 1 : 1;
			}
		}

		private void ArithmeticsForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult != DialogResult.OK)
				return;
			Spectrum a = dataSet.Items[firstComboBox.SelectedIndex];
			Spectrum b = dataSet.Items[secondComboBox.SelectedIndex];
			// The result takes the list's wavelength scale, and both operands are combined index
			// by index on it.
			Spectrum result = new Spectrum(dataSet.Lambdas);
			// For example, spectra named Lamp and Dark give "Lamp - Dark".
			result.Name = a.Name + " " + operationComboBox.Text + " " + b.Name;
			result.Date = DateTime.Now;
			result.ExposureTime = a.ExposureTime;
			result.Averaging = a.Averaging;
			// A quotient of two spectra is a ratio; the other operations keep the first unit.
			result.IntensityUnit = operationComboBox.SelectedIndex == 3 ? IntensityUnits.Relative : a.IntensityUnit;
			for (int i = 0; i < result.Length; i++) {
				switch (operationComboBox.SelectedIndex) {
					case 0: result.Value[i] = a.Value[i] + b.Value[i]; break;
					case 1: result.Value[i] = a.Value[i] - b.Value[i]; break;
					case 2: result.Value[i] = a.Value[i] * b.Value[i]; break;
					// Division by zero gives 0 rather than an infinite value.
					default: result.Value[i] = b.Value[i] == 0 ? 0 : a.Value[i] / b.Value[i]; break;
				}
			}
			// The live spectrum is kept, so the result is added after it instead of replacing it.
			if (dataSet.LastItemIsCurrentSpectrum)
				dataSet.LastItemIsCurrentSpectrum = false;
			dataSet.AddItem(result, false);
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
			this.firstComboBox = new System.Windows.Forms.ComboBox();
			this.operationComboBox = new System.Windows.Forms.ComboBox();
			this.secondComboBox = new System.Windows.Forms.ComboBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// firstComboBox
			// 
			this.firstComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.firstComboBox.Location = new System.Drawing.Point(12, 12);
			this.firstComboBox.Name = "firstComboBox";
			this.firstComboBox.Size = new System.Drawing.Size(180, 21);
			this.firstComboBox.TabIndex = 0;
			// 
			// operationComboBox
			// 
			this.operationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.operationComboBox.Items.AddRange(new object[] {
			"+",
			"-",
			"*",
			"/"});
			this.operationComboBox.Location = new System.Drawing.Point(198, 12);
			this.operationComboBox.Name = "operationComboBox";
			this.operationComboBox.Size = new System.Drawing.Size(40, 21);
			this.operationComboBox.TabIndex = 1;
			// 
			// secondComboBox
			// 
			this.secondComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.secondComboBox.Location = new System.Drawing.Point(244, 12);
			this.secondComboBox.Name = "secondComboBox";
			this.secondComboBox.Size = new System.Drawing.Size(180, 21);
			this.secondComboBox.TabIndex = 2;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(12, 48);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 3;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(349, 48);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// ArithmeticsForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(436, 84);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.secondComboBox);
			this.Controls.Add(this.operationComboBox);
			this.Controls.Add(this.firstComboBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArithmeticsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Arithmetics";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ArithmeticsForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
