using System;
using System.Windows.Forms;
using RgbDriverKit;
using SpectrumKit;

namespace Waves
{
	/// <summary>
	/// Shifts the wavelength scale of all spectra by a fixed amount, and optionally the
	/// wavelength calibration of the open spectrometer with it.
	/// </summary>
	public class AdjustWavelengthsForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private ScienceKit.FloatTextBox shiftTextBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox deviceCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private SpectraSet dataSet;
		private Spectrometer spectr;

		public AdjustWavelengthsForm() {
			InitializeComponent();
		}

		public SpectraSet DataSet {
			get { return dataSet; }
			set { dataSet = value; }
		}

		/// <summary>
		/// The device option is offered only for an open spectrometer whose pixel count matches
		/// the list, i.e. when the list was most likely measured with it.
		/// </summary>
		public Spectrometer Spectr {
			get { return spectr; }
			// This reads dataSet, so DataSet must be set before Spectr, or the option stays
			// disabled.
			set {
				spectr = value;
				deviceCheckBox.Enabled = spectr != null && spectr.IsOpen && spectr.WavelengthCoefficients != null &&
					dataSet != null && spectr.PixelCount == dataSet.Lambdas.Length;
				deviceCheckBox.Checked = false;
			}
		}

		private void AdjustWavelengthsForm_FormClosing(object sender, FormClosingEventArgs e) {
			if (DialogResult != DialogResult.OK)
				return;
			shiftTextBox.Evaluate();
			double shift = shiftTextBox.Value;
			if (deviceCheckBox.Checked) {
				// The list shares its scale with the device's spectra, so it is shifted in place
				// together with the calibration: c0 moves every pixel by the same amount.
				double[] coeffs = (double[])spectr.WavelengthCoefficients.Clone();
				// For example, a shift of 0.5 nm turns c0 = 400.0 into 400.5 and leaves the higher
				// coefficients as they are.
				coeffs[0] += shift;
				spectr.WavelengthCoefficients = coeffs;
				// Only a CalibratedSpectrometer stores the calibration. A failed save is reported,
				// and the list is still shifted.
				if (spectr is CalibratedSpectrometer) {
					try {
						(spectr as CalibratedSpectrometer).SaveUserCalibration();
					} catch (Exception ex) {
						MessageBox.Show(ex.Message, "Can't save wavelength calibration to device", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				}
				for (int i = 0; i < dataSet.Lambdas.Length; i++)
					dataSet.Lambdas.Lambda[i] += shift;
				dataSet.DoDataChanged(-1, true, false, true, true);
				return;
			}
			// Otherwise the list gets a scale of its own, so the device's spectra keep theirs.
			WavelengthData newLambdas = new WavelengthData(dataSet.Lambdas.Length);
			for (int i = 0; i < newLambdas.Length; i++)
				newLambdas.Lambda[i] = dataSet.Lambdas.Lambda[i] + shift;
			newLambdas.CalcNewValues();
			// Each spectrum is rebuilt on the new scale with its details copied and its values
			// cloned, so no new spectrum shares an array with an old one.
			for (int i = 0; i < dataSet.Count; i++) {
				Spectrum oldspec = dataSet.Items[i];
				Spectrum newspec = new Spectrum(newLambdas);
				newspec.Name = oldspec.Name;
				newspec.Date = oldspec.Date;
				newspec.ExposureTime = oldspec.ExposureTime;
				newspec.Averaging = oldspec.Averaging;
				newspec.IntensityUnit = oldspec.IntensityUnit;
				newspec.CCDLoadLevel = oldspec.CCDLoadLevel;
				newspec.Temperature = oldspec.Temperature;
				newspec.DiagrColor = oldspec.DiagrColor;
				newspec.Value = (double[])oldspec.Value.Clone();
				dataSet.Items[i] = newspec;
			}
			// The set's scale is replaced only after every item refers to newLambdas.
			dataSet.Lambdas = newLambdas;
			dataSet.DoDataChanged(-1, true, true, true, true);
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
			this.shiftTextBox = new ScienceKit.FloatTextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.deviceCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(116, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Shift all wavelengths by:";
			// 
			// shiftTextBox
			// 
			this.shiftTextBox.CheckMinMax = false;
			this.shiftTextBox.Location = new System.Drawing.Point(145, 12);
			this.shiftTextBox.Name = "shiftTextBox";
			this.shiftTextBox.Size = new System.Drawing.Size(60, 20);
			this.shiftTextBox.TabIndex = 1;
			this.shiftTextBox.Text = "0";
			this.shiftTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(211, 15);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(21, 13);
			this.label2.TabIndex = 2;
			this.label2.Text = "nm";
			// 
			// deviceCheckBox
			// 
			this.deviceCheckBox.AutoSize = true;
			this.deviceCheckBox.Enabled = false;
			this.deviceCheckBox.Location = new System.Drawing.Point(15, 42);
			this.deviceCheckBox.Name = "deviceCheckBox";
			this.deviceCheckBox.Size = new System.Drawing.Size(221, 17);
			this.deviceCheckBox.TabIndex = 3;
			this.deviceCheckBox.Text = "Also shift the spectrometer\'s calibration";
			this.deviceCheckBox.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(15, 72);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 4;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(160, 72);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// AdjustWavelengthsForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(250, 108);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.deviceCheckBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.shiftTextBox);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AdjustWavelengthsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Adjust wavelengths";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AdjustWavelengthsForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
