/*
 * A dialog that edits four light source default power values stored on an open spectrometer.
 * Assigning Spectr checks the device, builds a settings object for it, reads the current values
 * and loads them into the four sliders. Moving a slider enables OK and Apply. Apply copies the
 * slider values into the settings and writes them to the device, and OK does the same and then
 * closes.
 */
using System;
using System.Windows.Forms;
using RgbDriverKit;
using DeviceSupport;

namespace Waves
{
	public partial class CustomLightSourceControl : Form
	{
		private CalibratedSpectrometer spectr;
		private DeviceSettings Settings;
		/// <summary>
		/// Stays false until the device values have been loaded, so value changes during loading do
		/// not enable OK and Apply.
		/// </summary>
		private bool enableSliderValueChanged;

		public CustomLightSourceControl()
		{
			InitializeComponent();
		}

		public Spectrometer Spectr
		{
			get { return spectr; }
			set
			{
				valueSlider1.Enabled = false;
				okButton.Enabled = false;
				applyButton.Enabled = false;

				// Disable sliders.
				valueSlider1.Enabled = false;
				valueSlider2.Enabled = false;
				valueSlider3.Enabled = false;
				valueSlider4.Enabled = false;


				// No spectrometer or unknown device. Clear all controls and disable them where appropriate.
				StatusLabel.Text = ("No device open.");
				// A null value fails the type test and falls to the else branch, which clears
				// spectr.
				if ((value is CalibratedSpectrometer) && (((Device) value).IsOpen))
				{
					// Supported devices?
					spectr = value as CalibratedSpectrometer;
					// Only a Qstick with model ID "ID6202" is supported; other open devices keep
					// spectr set but leave the sliders disabled.
					if ((spectr is Qstick) && (spectr.ModelID == "ID6202"))
					{
						// Access settings and values via device settings.
						Settings = new TalvoRoSettings(Spectr as Qstick);

						StatusLabel.Text = ("Device intensity values are up-to-date.");

						valueSlider1.Enabled = true;
						valueSlider2.Enabled = true;
						valueSlider3.Enabled = true;
						valueSlider4.Enabled = true;
						try
						{
							Settings.ReadFromDevice();
							// Array.IndexOf returns -1 when a name is absent from ItemNames.
							valueSlider1.Value = Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[0]")];
							valueSlider2.Value = Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[1]")];
							valueSlider3.Value = Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[2]")];
							valueSlider4.Value = Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[3]")];
							enableSliderValueChanged = true;
						}
						catch (Exception e)
						{
							// The read error is only reported; the sliders stay enabled with
							// whatever values they held.
							MessageBox.Show(e.Message);
						}
					}
					else
					{
						StatusLabel.Text = ("Device not supported.");
						return;
					}
				}
				else
				{
					// No spectrometer.
					StatusLabel.Text = ("No device open.");
					spectr = null;
					okButton.Enabled = false;
					applyButton.Enabled = false;

					valueSlider1.Enabled = false;
					valueSlider2.Enabled = false;
					valueSlider3.Enabled = false;
					valueSlider4.Enabled = false;
				}
			}
		}


		/// <summary>
		/// The form closes even when the write fails, since applyButton_Click catches its own
		/// exceptions.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			applyButton_Click(sender, e);
			Close();
		}

		private void applyButton_Click(object sender, EventArgs e)
		{
			// Only a later slider change enables these buttons again, including after a failed
			// write.
			applyButton.Enabled = false;
			okButton.Enabled = false;

			try
			{
				// Access settings and values via device settings.
				Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[0]")] = (int)valueSlider1.Value;
				Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[1]")] = (int)valueSlider2.Value;
				Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[2]")] = (int)valueSlider3.Value;
				Settings[Array.IndexOf(Settings.ItemNames, "LightSourceDefaultPower_value[3]")] = (int)valueSlider4.Value;

				// All four values are staged in Settings first and then sent in a single write.
				Settings.WriteToDevice();
				StatusLabel.Text = ("No changes. Device intensity values up-to-date.");
			}
			catch (Exception w)
			{
				MessageBox.Show(w.Message, "Can't write settings", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			return;
		}

		/// <summary>
		/// Shared by all four sliders.
		/// </summary>
		private void ValueChangedEvent(object sender, EventArgs e)
		{
			if (enableSliderValueChanged == true)
			{
				applyButton.Enabled = true;
				okButton.Enabled = true;
				StatusLabel.Text = ("Click OK or Apply to save changes to device.");
			}
		}

		void cancelButton_Click(object sender, EventArgs e)
		{
			// Nothing is written, and values applied earlier stay on the device.
			Close();
		}
	}
}
