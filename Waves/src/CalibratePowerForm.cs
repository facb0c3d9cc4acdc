/*
 * Lets the user rescale a spectrometer's sensitivity calibration so that a measured spectrum's
 * integral matches a known optical power. The caller sets Data, which fills the labels and the
 * entry box, and Spectr before showing the dialog. The checkbox chooses between the whole-spectrum
 * integral and the selection integral. On closing with OK, the closing handler checks the entered
 * value, divides each sensitivity entry by the new-to-measured ratio and saves the result to the
 * device; a failed check cancels the close.
 */
using System;
using System.Windows.Forms;
using RgbDriverKit;
using SpectrumKit;
using System.Globalization;

namespace Waves
{
	/// <summary>
	/// Dialog for entering power calibration for the spectrometer.
	/// </summary>
	public partial class CalibratePowerForm : Form
	{
		public CalibratePowerForm()
		{
			InitializeComponent();
			// OK stays disabled until NewValueTextBox_TextChanged sees text that parses as a
			// number.
			okButton.Enabled = false;
		}


		/// <summary>
		/// Measured spectrum.
		/// </summary>
		public Spectrum Data
		{
			get { return data; }
			set
			{
				data = value;
				MeasuredSpectrumLabel.Text = data.Name;

				// select correct units
				if (data.IntensityUnit == IntensityUnits.mW_per_M2)
				{
					label5.Text = "mW/m²";
					label6.Text = "mW/m²";
				}

				// enable/disable limiting to selection
				SelectionOnlyCheckBox.Enabled = !double.IsNaN(data.SelectionIntegral) && data.SelectionAverage > (data.NoiseLevel * 2) && data.SelectionIntegral > 0;

				// display
				SelectionOnlyCheckBox_CheckedChanged(this, EventArgs.Empty);
			}
		}
		private Spectrum data;


		/// <summary>
		/// Instance of calibrated spectrometer.
		/// </summary>
		public CalibratedSpectrometer Spectr
		{
			get { return spectr; }
			set { spectr = value; }
		}
		private CalibratedSpectrometer spectr;


		/// <summary>
		/// New value entered by user.
		/// </summary>
		private void NewValueTextBox_TextChanged(object sender, EventArgs e)
		{
			double y;
			// The invariant culture is used, so "1.5" parses but "1,5" is read as 1.5
			// thousand-grouped text rather than a decimal.
			if (double.TryParse(NewValueTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out y))
			{
				okButton.Enabled = true;
				StatusLabel.Text = "Click OK to save the new calibration to the device.";
			}
			else
			{
				okButton.Enabled = false;
				StatusLabel.Text = "";
			}
		}


		/// <summary>
		/// New calibration selected.
		/// </summary>
		private void floatTextBox1_ValueChangedByUser(object sender, EventArgs e)
		{
			if (NewValueTextBox.Value <= 0)
			{
				MessageBox.Show("New power must be positive.", "Can't calibrate power", MessageBoxButtons.OK, MessageBoxIcon.Error);
				// Resets the entry box to the measured integral after the user enters zero or a
				// negative value.
				SelectionOnlyCheckBox_CheckedChanged(this, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Dialog is closing. Calculate new sensitivity profile and save it to device.
		/// </summary>
		private void CalibratePowerForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
			{
				// Forces the text to be converted into Value before it is checked.
				NewValueTextBox.Evaluate();
				if (NewValueTextBox.Value <= 0)
				{
					MessageBox.Show("New power must be positive.", "Can't calibrate power", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Cancel = true;
					return;
				}

				try
				{
					StatusLabel.Text = "Saving calibration to device ...";
					StatusLabel.Update();
					Cursor.Current = Cursors.WaitCursor;

					//factor between measured an true value
					float integral;
					if (SelectionOnlyCheckBox.Checked)
						integral = (float)data.SelectionIntegral;
					else
						integral = (float)data.Integral;
					// Written as a negation so that a NaN integral is rejected as well as zero or
					// negative values.
					if (!(integral > 0))
					{
						Cursor.Current = Cursors.Default;
						MessageBox.Show("Measured power must be positive.", "Can't calibrate power", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Cancel = true;
						return;
					}
					// Example: an entered value of 100 with a measured integral of 50 gives a
					// factor of 2, so every sensitivity entry is halved.
					float factor = NewValueTextBox.Value / integral;

					// Current calibration
					float[] ss = spectr.SensitivityCalibration;

					// new calibration values
					for (int i = 0; i < ss.Length; i++)
						ss[i] = ss[i] / factor;

					// save to device
					spectr.SaveUserCalibration();

					Cursor.Current = Cursors.Default;
				}
				catch (Exception ex)
				{
					Cursor.Current = Cursors.Default;
					// e.Cancel is not set here, so the dialog still closes after a save error.
					MessageBox.Show(ex.Message, "Can't save calibration", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}


		/// <summary>
		/// Limiting of power measurement to selection has changed.
		/// </summary>
		private void SelectionOnlyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			if (SelectionOnlyCheckBox.Checked)
			{
				OldPowerLabel.Text = data.SelectionIntegral.ToString("0.000");
				NewValueTextBox.Value = (float)data.SelectionIntegral;
				StatusLabel.Text = "Please enter the actual optical power of the selected range.";
			}
			else
			{
				OldPowerLabel.Text = data.Integral.ToString("0.000");
				NewValueTextBox.Value = (float)data.Integral;
				StatusLabel.Text = "Please enter the actual optical power of the measured spectrum.";
			}
		}

		
	}
}
