/*
 * A dialog that reads a spectrometer's settings block, lets the user pick a binning window (start
 * pixel, a power-of-two pixel count per bin, number of bins) plus bimodal exposure, and writes the
 * packed values back on OK. Load fills the controls from the settings and the wavelength table and
 * keeps both in fields. Every control change runs SomethingChanged, which recomputes the end
 * pixel, the wavelengths and the buffer capacity, and turns labels red when a value is invalid.
 * FormClosing refuses OK while a label is red. FormClosed may first rebuild the user calibration,
 * then writes the settings and reopens the device.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RgbDriverKit;
using DeviceSupport;

namespace Waves
{
    public partial class BinningParametersForm : Form
    {
        /// <summary>
        /// Spectrometer passed in by the caller; the constructor only stores it, and the device is
        /// read in Load.
        /// </summary>
        RgbSpectrometer spectr;
        /// <summary>
        /// Read once in Load; index 5 holds the full pixel count, 12 packs the binning window and
        /// 14 packs the bin size and bimodal flag.
        /// </summary>
        RgbSpectrometerSettings settings;
        /// <summary>
        /// Per-pixel wavelengths, or null when the table length does not match the pixel count,
        /// which blanks the nm labels.
        /// </summary>
        double[] wavelengths;

        public BinningParametersForm(RgbSpectrometer Spectrometer)
        {
            InitializeComponent();
            spectr = Spectrometer;
        }

        private void BinningParametersForm_Load(object sender, EventArgs e)
        {
            try {
                settings = new RgbSpectrometerSettings(spectr);
                settings.ReadFromDevice();
                wavelengths = spectr.GetWavelengths();
                // A table of the wrong length cannot be indexed by pixel, so it is dropped instead
                // of shown misaligned.
                if (wavelengths.Length != settings[5])
                    wavelengths = null;

                // Bits 16–23 of setting 14 hold the bimodal flag; bits 8–15 hold the
                // pixels-per-bin exponent used as the combo index.
                bimodalExposureCheckBox.Checked = !((settings[14] >> 16 & 0xff) == 0);

                int ppb = settings[14] >> 8 & 0xff;
                int binning = settings[12];

                startPixelUpDown.Maximum = settings[5] - 1;
                numBinsUpDown.Maximum = settings[5];

                // A zero binning word means binning is off; an exponent above 11 has no combo
                // entry, so it is treated as off too and the remaining controls keep their
                // designer values.
                if (binning == 0 || ppb < 0 || ppb > 11) {
                    enableBinningCheckBox.Checked = false;
                    return;
                } else
                    enableBinningCheckBox.Checked = true;

                pixelsPerBinComboBox.SelectedIndex = ppb;

                // The low 16 bits hold the start pixel; an out-of-range value falls back to pixel
                // 0.
                int val = settings[12] & 0xffff;
                if (val < startPixelUpDown.Minimum || val > startPixelUpDown.Maximum) {
                    startPixelUpDown.Value = 0;
                } else {
                    startPixelUpDown.Value = val;
                }

                // The high bits store bins + 1, so one is subtracted; e.g. 257 read back gives 256
                // bins. Out-of-range values fall back to the maximum.
                val = (settings[12] >> 16) - 1;
                if (val < numBinsUpDown.Minimum || val > numBinsUpDown.Maximum) {
                    numBinsUpDown.Value = numBinsUpDown.Maximum;
                } else {
                    numBinsUpDown.Value = val;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message,
                                "Cannot read values from device",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                // Marks the dialog as cancelled so FormClosed writes nothing back.
                DialogResult = DialogResult.Cancel;
            }
        }

        private void SomethingChanged(object sender, EventArgs e)
        {
            // End pixel = start + 2^index × bins − 1; e.g. start 10, index 2 (4 pixels per bin),
            // 100 bins gives 10 + 400 − 1 = 409.
            int endPixel = (int)startPixelUpDown.Value +
                            (1 << pixelsPerBinComboBox.SelectedIndex) *
                            (int)numBinsUpDown.Value - 1;
            EndPixelLabel.Text = endPixel.ToString();
            // Red here is what FormClosing checks to block OK.
            if (endPixel > settings[5] - 1)
                EndPixelLabel.ForeColor = Color.Red;
            else
                EndPixelLabel.ForeColor = Color.Black;

            if (wavelengths == null) {
                label5.Text = "";
                label7.Text = "";
                label3.Text = "";
            } else {
                if (startPixelUpDown.Value < wavelengths.Length)
                    label5.Text = "= " + wavelengths[(int)startPixelUpDown.Value].ToString("0.00") + " nm";
                else
                    label5.Text = "";

                if (endPixel >= 0 && endPixel < wavelengths.Length)
                    label7.Text = "= " + wavelengths[endPixel].ToString("0.00") + " nm";
                else
                    label7.Text = "";

                // Mean pixel spacing over the whole table times pixels per bin; e.g. 400–800 nm
                // over 1025 entries is 0.390625 nm, times 4 shows "1.6 nm".
                label3.Text = "Δλ ≈ " +
                              ((wavelengths[wavelengths.Length - 1] - wavelengths[0]) /
                               (wavelengths.Length - 1) * (1 << pixelsPerBinComboBox.SelectedIndex)).ToString("0.0") + " nm";
            }

            // Each spectrum carries bins + 1 elements, doubled for bimodal exposure, at two bytes
            // each plus eight bytes; e.g. 100 bins: 101 × 2 + 8 = 210, padded to 212. The sum is
            // always even, so adding 2 reaches a multiple of four.
            int elementsPerSpec = ((int)numBinsUpDown.Value + 1) *
                                  (bimodalExposureCheckBox.Checked ? 2 : 1);
            int bytesPerSpec = elementsPerSpec * 2 + 8;
            if (bytesPerSpec % 4 != 0) bytesPerSpec += 2; // add padding to make it a multiple of four
            int numSpectra = 0x1ce5 / bytesPerSpec;

            numSpectraLabel.Text = numSpectra.ToString() + (numSpectra == 1 ? " spectrum" : " spectra");
            // Red when not even one spectrum fits; FormClosing checks this colour.
            numSpectraLabel.ForeColor = numSpectra > 0 ? Color.Black : Color.Red;
        }

        private void BinningParametersForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Both checks run, so the user may see two messages before the close is cancelled.
            if (DialogResult == DialogResult.OK) {
                if (EndPixelLabel.ForeColor == Color.Red) {
                    MessageBox.Show(
                        "End pixel is too large.",
                        "Invalid values",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    e.Cancel = true;
                }
                if (numSpectraLabel.ForeColor == Color.Red) {
                    MessageBox.Show(
                        "Not enough device memory.",
                        "Invalid values",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Resets to an unbinned full-width readout: pixel 0, one pixel per bin, as many bins as
        /// pixels, no bimodal exposure.
        /// </summary>
        private void defaultsButton_Click(object sender, EventArgs e)
        {
            startPixelUpDown.Value = 0;
            pixelsPerBinComboBox.SelectedIndex = 0;
            numBinsUpDown.Value = numBinsUpDown.Maximum;
            bimodalExposureCheckBox.Checked = false;
        }

        private void BinningParametersForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK) {
                // Runs before the write so it uses the values chosen in the dialog; its own
                // failures are reported there and do not stop the write.
                if (createCalibrationCheckBox.Checked)
                    createNewCalibration();

                Cursor.Current = Cursors.WaitCursor;
                try {
                    // The low byte of setting 14 is kept; the exponent goes into bits 8–15 and the
                    // bimodal flag into bit 16.
                    settings[14] = (settings[14] & 0xff) +
                                   pixelsPerBinComboBox.SelectedIndex * 0x100 +
                                   (bimodalExposureCheckBox.Checked ? 0x10000 : 0);
                    // Packs start + (bins + 1) × 65536, the layout Load decodes; e.g. start 100,
                    // 256 bins gives 100 + 257 × 65536.
                    if (enableBinningCheckBox.Checked)
                        settings[12] = (int)startPixelUpDown.Value + (int)(numBinsUpDown.Value + 1) * 0x10000;
                    else
                        settings[12] = 0;
                    settings.WriteToDevice();

                    // The device is opened again after the write, and the exposure time is raised
                    // to the new minimum if it now falls below it.
                    spectr.Open();
                    if (spectr.ExposureTime < spectr.MinExposureTime)
                        spectr.ExposureTime = spectr.MinExposureTime;
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message,
                                    "Cannot write new parameters to device",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
                Cursor.Current = Cursors.Default;
            }
        }

        private void createNewCalibration()
        {
            if (MessageBox.Show("Are you sure you want to create new calibration data for these binning parameters based on the factory calibration?" +
                    Environment.NewLine + Environment.NewLine +
                    "If you have already changed the calibration for this device, these changes are going to be overwritten.",
                    "Create new user calibration",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Information) == DialogResult.No)
                return;

            Cursor.Current = Cursors.WaitCursor;
            // Restored at the end even when a step throws, since the catch does not rethrow.
            int saved_numberOfPixels = spectr.numRealPixels;

            try {
                int currentStartPixel = (int)startPixelUpDown.Value;
                int currentPixelsPerBin = 1 << pixelsPerBinComboBox.SelectedIndex;
                int fullExposure = settings[5];
                int binnedExposure = (int)numBinsUpDown.Value;
                if (bimodalExposureCheckBox.Checked) binnedExposure = 2 * binnedExposure + 1;
                // The factory calibration is restored at full resolution, then the pixel count is
                // switched to the binned output length (bins, or 2 × bins + 1 when bimodal).
                spectr.numRealPixels = fullExposure;
                spectr.RestoreFactoryCalibration(true, false, true, true);
                spectr.numRealPixels = binnedExposure;

                if (enableBinningCheckBox.Checked) {
                    if (spectr.WavelengthCoefficients.Length != 4)
                        throw new Exception("Adjusting the wavelength coefficients is only supported for a 3rd order polynomial.");

                    double a = spectr.WavelengthCoefficients[0];
                    double b = spectr.WavelengthCoefficients[1];
                    double c = spectr.WavelengthCoefficients[2];
                    double d = spectr.WavelengthCoefficients[3];
                    // Rewrites λ(p) = a + bp + cp² + dp³ in bin index i by substituting p = x +
                    // n·i, where x is the first bin's centre; e.g. start 0, n 4 gives x = 1.5.
                    // Expanding the cubic yields the four new coefficients.
                    double x = currentStartPixel + ((double)currentPixelsPerBin - 1) / 2.0;
                    double n = (double)currentPixelsPerBin;
                    spectr.WavelengthCoefficients[0] = x * x * x * d + x * x * c + x * b + a;
                    spectr.WavelengthCoefficients[1] = 3.0 * n * x * x * d + 2.0 * n * x * c + n * b;
                    spectr.WavelengthCoefficients[2] = 3.0 * n * n * x * d + n * n * c;
                    spectr.WavelengthCoefficients[3] = n * n * n * d;

                    if (bimodalExposureCheckBox.Checked) {
                        // Dark spectra and sensitivity are not converted for bimodal output; darks
                        // are cleared and sensitivity is set to all ones.
                        MessageBox.Show("Please take a new set of dark spectra now. You may also need to recalibrate the spectral sensitivity.", "Cannot convert dark spectra and sensitivity for bimodal exposure", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        spectr.DarkSetValues(null, null);
                        float[] sens = new float[binnedExposure];
                        for (int i = 0; i < binnedExposure; ++i) sens[i] = 1;
                        spectr.SensitivityCalibration = sens;
                    } else {
                        float[,] newDarkSpec = new float[spectr.DarkSpecTimes.Length, binnedExposure];
                        for (int spec = 0; spec < spectr.DarkSpecTimes.Length; ++spec) {
                            for (int ix = 0; ix < binnedExposure; ++ix) {
                                float avg = 0;
                                // Each bin averages its n raw pixels; e.g. start 10, n 4: bin 2
                                // averages raw pixels 18 to 21.
                                for (int sub = 0; sub < currentPixelsPerBin; ++sub)
                                    avg += spectr.darkSpec[spec, currentStartPixel + ix * currentPixelsPerBin + sub];
                                newDarkSpec[spec, ix] = avg / currentPixelsPerBin;
                            }
                        }
                        spectr.DarkSetValues(spectr.DarkSpecTimes, newDarkSpec);
                        float[] newSens = new float[binnedExposure];
                        for (int ix = 0; ix < binnedExposure; ++ix) {
                            float avg = 0;
                            for (int sub = 0; sub < currentPixelsPerBin; ++sub) 
                                avg += spectr.SensitivityCalibration[currentStartPixel + ix * currentPixelsPerBin + sub];
                            newSens[ix] = avg / currentPixelsPerBin;
                        }
                        spectr.SensitivityCalibration = newSens;
                    }
                }
                spectr.SaveUserCalibration();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message +
                        Environment.NewLine + Environment.NewLine +
                        "Please check the device calibration.", "Can't creat new calibration data",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
            }

            spectr.numRealPixels = saved_numberOfPixels; // restore the original setting
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Turning binning off also resets the fields, so the exponent and bimodal flag written
        /// into setting 14 fall back to their defaults.
        /// </summary>
        private void enableBinningCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            startPixelUpDown.Enabled = enableBinningCheckBox.Checked;
            pixelsPerBinComboBox.Enabled = enableBinningCheckBox.Checked;
            numBinsUpDown.Enabled = enableBinningCheckBox.Checked;
            if (!enableBinningCheckBox.Checked)
                defaultsButton_Click(this, EventArgs.Empty);
        }
    }
}
