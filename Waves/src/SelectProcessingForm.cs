/*
 * Provides a dialog that edits a spectrometer's processing steps as a flag set, with one check box
 * per flag. On load, each box is enabled only when its flag is in AvailableProcessingSteps and
 * ticked when it is in ProcessingSteps. Every click, and the closing of the form, rebuilds the
 * whole flag set from all boxes and writes it back. For a Qstick reporting software version 5.0.0
 * or later, two radio buttons also choose whether processing runs in the device or on the PC.
 */
using System;
using System.Windows.Forms;
using RgbDriverKit;
using ScienceKit;

namespace Waves
{
    public partial class SelectProcessingForm : Form
    {
        public SelectProcessingForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before the form is shown, because Load and every handler read it
        /// without a null check.
        /// </summary>
        public CalibratedSpectrometer Spectrometer { get; set; }

        /// <summary>
        /// Enabling and ticking are separate steps, so a step the device does not offer can still
        /// show as ticked (though disabled) if ProcessingSteps contains it.
        /// </summary>
        private void SelectProcessingForm_Load(object sender, EventArgs e)
        {
            this.CorrectNonlinearityCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.CorrectNonlinearity) != 0;
            this.SubtractDarkCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.SubtractDark) != 0;
            this.RemovePermanentBadPixelsCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.RemovePermanentBadPixels) != 0;
            this.AdjustOffsetCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.AdjustOffset) != 0;
            this.RemoveTemporaryBadPixelsCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.RemoveTemporaryBadPixels) != 0;
            this.CompensateStraylightCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.CompensateStraylight) != 0;
            this.NormalizeExposureTimeCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.NormalizeExposureTime) != 0;
            this.SensitivityCalibrationCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.SensitivityCalibrationSpectrum) != 0;
            this.SensitivitySmoothingCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.SensitivityCalibrationSpectrmSmoothing) != 0;
            this.TrimmingBinningCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.TrimmingBinning) != 0;
            this.SmoothingCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.Smoothing) != 0;
            this.scale16BitCheckBox.Enabled = (this.Spectrometer.AvailableProcessingSteps & SpectrometerProcessing.Scale16Bit) != 0;
            this.UpdateCheckBoxes();

            // The radio buttons start hidden, and they become visible only in this branch, so
            // later code can treat their visibility as proof that Spectrometer is a Qstick.
            if (this.Spectrometer is Qstick)
            {
                // Both sides go through the same conversion, so the comparison works on converted
                // values rather than on the raw strings.
                if (NumberConversion.SoftwareVersionToInt(this.Spectrometer.SoftwareVersion) >= NumberConversion.SoftwareVersionToInt("5.0.0"))
                {
                    // Show option.
                    this.processInDeviceRadioButton.Visible = true;
                    this.processOnPcRadioButton.Visible = true;

                    // Shows the current device setting: DoNotProcessInDevice true selects the PC
                    // option.
                    if((this.Spectrometer as Qstick).DoNotProcessInDevice)
                    {
                        this.processOnPcRadioButton.Checked = true;
                    }
                    else
                    {
                        this.processInDeviceRadioButton.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Copies ProcessingSteps into the check boxes only; enabled state and the radio buttons
        /// are left as they are.
        /// </summary>
        private void UpdateCheckBoxes()
        {
            this.CorrectNonlinearityCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.CorrectNonlinearity) != 0;
            this.SubtractDarkCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.SubtractDark) != 0;
            this.RemovePermanentBadPixelsCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.RemovePermanentBadPixels) != 0;
            this.AdjustOffsetCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.AdjustOffset) != 0;
            this.RemoveTemporaryBadPixelsCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.RemoveTemporaryBadPixels) != 0;
            this.CompensateStraylightCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.CompensateStraylight) != 0;
            this.NormalizeExposureTimeCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.NormalizeExposureTime) != 0;
            this.SensitivityCalibrationCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.SensitivityCalibrationSpectrum) != 0;
            this.SensitivitySmoothingCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.SensitivityCalibrationSpectrmSmoothing) != 0;
            this.TrimmingBinningCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.TrimmingBinning) != 0;
            this.SmoothingCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.Smoothing) != 0;
            this.scale16BitCheckBox.Checked = (this.Spectrometer.ProcessingSteps & SpectrometerProcessing.Scale16Bit) != 0;
        }

        /// <summary>
        /// Wired to every check box except trimming and binning, and to both radio buttons; the
        /// trimming box's state is picked up only when another control is clicked or the form
        /// closes.
        /// </summary>
        private void SelectProcessingForm_SomethingChanged(object sender, EventArgs e)
        {
            // Starts from no flags, so any box left unticked clears its flag; for example, ticking
            // only Subtract dark and Smoothing yields SubtractDark | Smoothing and drops
            // everything else.
            SpectrometerProcessing Processing = 0;
            if (this.CorrectNonlinearityCheckBox.Checked) Processing |= SpectrometerProcessing.CorrectNonlinearity;
            if (this.SubtractDarkCheckBox.Checked) Processing |= SpectrometerProcessing.SubtractDark;
            if (this.RemovePermanentBadPixelsCheckBox.Checked) Processing |= SpectrometerProcessing.RemovePermanentBadPixels;
            if (this.AdjustOffsetCheckBox.Checked) Processing |= SpectrometerProcessing.AdjustOffset;
            if (this.RemoveTemporaryBadPixelsCheckBox.Checked) Processing |= SpectrometerProcessing.RemoveTemporaryBadPixels;
            if (this.CompensateStraylightCheckBox.Checked) Processing |= SpectrometerProcessing.CompensateStraylight;
            if (this.NormalizeExposureTimeCheckBox.Checked) Processing |= SpectrometerProcessing.NormalizeExposureTime;
            if (this.SensitivityCalibrationCheckBox.Checked) Processing |= SpectrometerProcessing.SensitivityCalibrationSpectrum;
            if (this.SensitivitySmoothingCheckBox.Checked) Processing |= SpectrometerProcessing.SensitivityCalibrationSpectrmSmoothing;
            if (this.TrimmingBinningCheckBox.Checked) Processing |= SpectrometerProcessing.TrimmingBinning;
            if (this.SmoothingCheckBox.Checked) Processing |= SpectrometerProcessing.Smoothing;
            if (this.scale16BitCheckBox.Checked) Processing |= SpectrometerProcessing.Scale16Bit;
            // Replaces the whole set, including flags behind disabled boxes, whose ticked state
            // came from ProcessingSteps at load.
            this.Spectrometer.ProcessingSteps = Processing;

            // Visibility stands in for the Qstick check made in Load, which keeps the cast below
            // from producing null.
            if (this.processInDeviceRadioButton.Visible)
            {
                (this.Spectrometer as Qstick).DoNotProcessInDevice = this.processOnPcRadioButton.Checked;
            }
        }

        /// <summary>
        /// Commits the final state once more on close, whatever closed the form.
        /// </summary>
        private void SelectProcessingForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.SelectProcessingForm_SomethingChanged(sender, e);
        }

        private void DefaultButton_Click(object sender, EventArgs e)
        {
            // Resets only the flag set; the in-device or PC choice keeps its current value.
            this.Spectrometer.ProcessingSteps = this.Spectrometer.DefaultProcessingSteps;
            // Refreshes the boxes to match; no write-back is needed, since the spectrometer
            // already holds the default set.
            this.UpdateCheckBoxes();
        }
    }
}
