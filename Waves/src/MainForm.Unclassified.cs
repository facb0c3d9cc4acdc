/*
 * Menu handlers of the main form for device calibration, auxiliary tool windows, help and system
 * information, bulk offset and normalization of the loaded spectra, and loading device calibration
 * data as spectra. Most calibration handlers follow the same order: return unless acquisition is
 * idle, require the driver to be a CalibratedSpectrometer, stop acquisition, save the device
 * settings they change, run a modal calibration dialog, and restore the saved settings only if the
 * device is still open afterwards. They share the form's Spectr device, the dataSet of displayed
 * spectra and currentDeviceLambdas, the device's wavelength axis. Tool windows are created once,
 * kept in fields and shown again on later clicks, so their event handlers are attached only once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using RgbDriverKit;
using DeviceSupport;
using ScienceKit;
using System.Diagnostics;
using System.Drawing.Imaging;
using SpectrumKit;
using System.Xml.Linq;
using Waves.Properties;
using Microsoft.Win32;

namespace Waves {
    public partial class MainForm : Form {
        /// <summary>
        /// Runs the dark-spectrum calibration dialog with single, untriggered acquisitions and a
        /// fixed set of processing steps, then puts back the exposure time, processing steps,
        /// trigger mode and averaging that were active before.
        /// </summary>
        private void calibrateCCDDarkMainMenu_Click(object sender, EventArgs e) {
            // Returns unless acquisition is idle, so no calibration can start during a running or
            // driverless state.
            if (AcquState != AcquisitionState.Idle) return;
            if (!(Spectr is CalibratedSpectrometer)) {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support dark spectra.", "Can't calibrate dark spectra.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            StopAcquisition();
            // Snapshot of every device setting this handler changes, so it can be restored after
            // the dialog closes.
            float oldExpTime = Spectr.ExposureTime;
            SpectrometerProcessing oldProcessSteps = (Spectr as CalibratedSpectrometer).ProcessingSteps;
            bool oldExternalTrigger = Spectr.UseExternalTrigger;
            int oldAveraging = Spectr.Averaging;
            (Spectr as CalibratedSpectrometer).ProcessingSteps = SpectrometerProcessing.AdjustOffset |
                                                           SpectrometerProcessing.CorrectNonlinearity | SpectrometerProcessing.RemoveBadPixels;
            // When the driver cannot adjust the offset, nonlinearity correction is taken out of
            // the steps that were just set.
            if (((Spectr as CalibratedSpectrometer).AvailableProcessingSteps & SpectrometerProcessing.AdjustOffset) == SpectrometerProcessing.None) {
                (Spectr as CalibratedSpectrometer).ProcessingSteps &= ~SpectrometerProcessing.CorrectNonlinearity;
            }
            // Dark frames are taken one at a time and on the software trigger, so averaging and
            // the external trigger are switched off for the dialog.
            Spectr.UseExternalTrigger = false;
            Spectr.Averaging = 1;
            CalibrateDarkForm f = new CalibrateDarkForm();
            f.Spectrometer = Spectr as CalibratedSpectrometer;
            f.ShowDialog();
            // A changed dark calibration can make the stored background or reference spectrum
            // wrong, so the user is warned.
            if (f.CalibrationChanged) {
                RemindTakeBackRefSpectrum();
            }
            f.Dispose();
            // The device may have been closed or replaced while the dialog was open; in that case
            // the saved settings are not written back.
            if (Spectr == null || !Spectr.IsOpen) return;
            (Spectr as CalibratedSpectrometer).ProcessingSteps = oldProcessSteps;
            Spectr.UseExternalTrigger = oldExternalTrigger;
            // Exposure time is restored through UpdateExpTime instead of the device property.
            UpdateExpTime(oldExpTime);
            Spectr.Averaging = oldAveraging;
        }

        /// <summary>
        /// Runs one of two wavelength calibration dialogs, chosen by which menu item sent the
        /// click, and then optionally applies the new calibration to the spectra already loaded.
        /// </summary>
        private void calibrateWavelengthsMainMenu_Click(object sender, EventArgs e) {
            if (AcquInProgress) return;
            bool changedNewCalibration = false;
            if (sender==calibrateWavelengths2ToolStripMenuItem) {
                using (CalibrateWavelength2Form cwForm = new CalibrateWavelength2Form()) {
                    // The selected spectrum, if any, is handed to the dialog; with no selection
                    // the dialog gets no data.
                    if(dataSet.SelectedIndex >= 0)
                        cwForm.Data = dataSet.Items[dataSet.SelectedIndex];
                    cwForm.Spectr = Spectr;
                    cwForm.ShowDialog();
                    changedNewCalibration = cwForm.CalibrationChanged;
                }
            } else {
                using (CalibrateWavelengthForm cwForm = new CalibrateWavelengthForm()) {
                    if (dataSet.SelectedIndex >= 0)
                        cwForm.Data = dataSet.Items[dataSet.SelectedIndex];
                    cwForm.Spectr = Spectr;
                    // Only this dialog reports changes of the peak-finder parameters back to the
                    // main form.
                    cwForm.PeakFinderParameterChanged += new EventHandler(UpdatePeakFinderParameters);
                    cwForm.ShowDialog();
                    changedNewCalibration = cwForm.CalibrationChanged;
                }
            }
            // Nothing follows unless the dialog reports a changed calibration and a device is
            // present.
            if(changedNewCalibration && Spectr!=null) {
                // With no spectra loaded there is nothing to convert, so only the calibration
                // change is signalled.
                if(dataSet.Count==0) {
                    WavelengthCalibrationChanged(false); return;
                }
                // Answering No keeps the existing spectra on their old axis;
                // WavelengthCalibrationChanged gets true in that case and false in the others.
                if(MessageBox.Show("Do you want to apply the new wavelength calibration to the existing data?", "Wavelength calibration has changed",
                     MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) {
                    WavelengthCalibrationChanged(true); return;
                }
                // When the data set uses the device's own wavelength object, no recalculation is
                // done here; otherwise the data set's own axis is rewritten in place.
                if(!object.ReferenceEquals(dataSet.Lambdas, currentDeviceLambdas)) {
                    double w, x, y, z;
                    // The four device coefficients form a cubic polynomial of the pixel index,
                    // coefficient 0 being the constant term.
                    w = Spectr.WavelengthCoefficients[0];
                    x = Spectr.WavelengthCoefficients[1];
                    y = Spectr.WavelengthCoefficients[2];
                    z = Spectr.WavelengthCoefficients[3];
                    double[] lams = dataSet.Lambdas.Lambda;
                    double l = dataSet.Lambdas.Length;
                    double l2;   
                    // Each pixel i gets w + x·i + y·i² + z·i³; for example w = 400, x = 0.5, y = z
                    // = 0 gives 405 at pixel 10.
                    for (int i = 0; i < l; i++) {
                        l2 = i * i;
                        lams[i] = z * l2 * i + y * l2 + x * i + w;
                    }
                    // Values derived from the wavelength array are recomputed after it was
                    // overwritten.
                    dataSet.Lambdas.CalcNewValues();
                }
                WavelengthCalibrationChanged(false);
                // Signals a change for all spectra (index -1) so views pick up the new axis.
                dataSet.DoDataChanged(-1, false, false, true, true);
            }
        }

        /// <summary>
        /// Runs the nonlinearity calibration dialog with single, untriggered acquisitions, passing
        /// along an open light source and the selected wavelength range as pixel indices.
        /// </summary>
        private void CalibrateNonlinearityMainMenu_Click(object sender, EventArgs e) {
            if (AcquState != AcquisitionState.Idle) return;
            if (!(Spectr is CalibratedSpectrometer)) {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support nonlinearity correction.", "Can't calibrate nonlinearity.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            StopAcquisition();
            float oldExpTime = Spectr.ExposureTime;
            SpectrometerProcessing oldProcessSteps = (Spectr as CalibratedSpectrometer).ProcessingSteps;
            int oldAveraging = Spectr.Averaging;
            Spectr.UseExternalTrigger = false;
            Spectr.Averaging = 1;
            using (CalibrateNonlinearityForm f = new CalibrateNonlinearityForm()) {
                f.Spectrometer = Spectr as CalibratedSpectrometer;
                // The light source is passed only when its control window exists and its device is
                // open.
                if (lightSourceControl != null && lightSourceControl.Laser != null && lightSourceControl.Laser.IsOpen) f.LightSource = lightSourceControl.Laser;
                // A range is passed only when a selection exists and ends after its start; the
                // selected wavelengths are converted to pixel indices on the data set's axis.
                if(dataSet.SelectionStart>=0 && dataSet.SelectionEnd > dataSet.SelectionStart) {
                    f.SelectionStartIndex = dataSet.Lambdas.GetPixelFromLambda(dataSet.SelectionStart);
                    f.SelectionEndIndex = dataSet.Lambdas.GetPixelFromLambda(dataSet.SelectionEnd);
                }
                f.ShowDialog();
            }
            // Settings are restored only if the device is still open after the dialog.
            if (Spectr == null || !Spectr.IsOpen) return;
            UpdateExpTime(oldExpTime);
            // Errors while restoring averaging or processing steps are ignored, so the handler
            // always finishes without a message.
            try {
                Spectr.Averaging = oldAveraging;
                (Spectr as CalibratedSpectrometer).ProcessingSteps = oldProcessSteps;
            } catch (Exception) { }
        }

        /// <summary>
        /// Runs the sensitivity calibration dialog with the current selection and data set, after
        /// warning when no dark spectrum has been calibrated.
        /// </summary>
        private void calibrateSensitivityMainMenu_Click(object sender, EventArgs e) {
            if (AcquState != AcquisitionState.Idle) return;
            if (!(Spectr is CalibratedSpectrometer)) {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support sensitivity calibration.", "Can't calibrate sensitivity.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // An empty list of dark exposure times means no dark calibration exists; the user may
            // still go on.
            if (((Spectr as CalibratedSpectrometer).DarkSpecTimes).Length == 0) {
                if (MessageBox.Show("No sensor dark spectrum available." + Environment.NewLine + Environment.NewLine +
                                  "For precise measurements it is strongly recommended to calibrate" + Environment.NewLine +
                                  "the dark spectrum before calibrating the spectral sensitivity." + Environment.NewLine +
                                  Environment.NewLine + "Do you still want to continue?", "No dark spectrum",
                                  MessageBoxButtons.YesNo, MessageBoxIcon.Warning)== DialogResult.No) {
                    return;
                }
            }
            SpectrometerProcessing oldProcessSteps = (Spectr as CalibratedSpectrometer).ProcessingSteps;
            using(CalibrateSensitivityForm f = new CalibrateSensitivityForm()) {
                f.SelectionStart = dataSet.SelectionStart;
                f.SelectionEnd = dataSet.SelectionEnd;
                f.DataSet = dataSet;
                f.Spectr = Spectr as CalibratedSpectrometer;
                // OK from the dialog means the calibration was accepted, so the form reacts as to
                // a driver change.
                if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    DriverChanged();
            }
            // Processing steps are restored and the calibrated-measurement button handler runs
            // again, so the button's state is applied to the device once more.
            if (Spectr.IsOpen) {
                (Spectr as CalibratedSpectrometer).ProcessingSteps = oldProcessSteps;
                CalibrMeasToolStripButton_CheckedChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs the power calibration dialog on the selected spectrum after a chain of checks; any
        /// failed check shows an error and returns.
        /// </summary>
        private void calibratePowerMainMenu_Click(object sender, EventArgs e) {
            // Only a missing driver blocks this handler; unlike the other calibrations it neither
            // requires the idle state nor stops acquisition.
            if (AcquState == AcquisitionState.NoDriver) return;
            if (!(Spectr is CalibratedSpectrometer)) {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support sensitivity calibration.", "Can't calibrate power.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Power calibration builds on the spectral sensitivity, so it is refused until a
            // sensitivity calibration can be used.
            if (!(Spectr as CalibratedSpectrometer).CanUseSensitivityCalibration) {
                MessageBox.Show("Please calibrate the spectral sensitivity first before calibrating the power." , "Can't calibrate power.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (dataSet.Count == 0) {
                MessageBox.Show("Please take a spectrum first (with corrected spectral sensitivity)." + Environment.NewLine +
                    Environment.NewLine + "For power calibration, an LED spectrum in the middle of the wavelength range usually works best." , "Can't calibrate power.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Spectrum spec = dataSet.Items[dataSet.SelectedIndex];
            if (spec.Length == 0) return;
            // The expected unit depends on the irradiance setting: mW/m²/nm when set, nW/nm
            // otherwise. Any other unit means the spectrum was not taken with sensitivity
            // correction, or was divided by a reference.
            if (Settings.Default.DeviceIrradianceCalibrated) {
                if (spec.IntensityUnit != IntensityUnits.mW_per_m2_per_nm) {
                    MessageBox.Show("The selected spectrum must be in mW/m²/nm." + Environment.NewLine + Environment.NewLine +
                        "Please take a new spectrum with corrected spectral sensitivity and without reference spectrum.", "Can't calibrate power.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            } else {
                if (spec.IntensityUnit != IntensityUnits.nW_per_nm) {
                    MessageBox.Show("The selected spectrum must be in nW/nm." + Environment.NewLine + Environment.NewLine +
                        "Please take a new spectrum with corrected spectral sensitivity and without reference spectrum.", "Can't calibrate power.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // The average must exceed twice the noise level; with noise 5, an average of 10 is
            // rejected and 10.1 is accepted.
            if (spec.Average <= spec.NoiseLevel * 2) {
                MessageBox.Show("The selected spectrum is too weak for calibration.", "Can't calibrate power.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Raw data is switched off for the dialog and the previous value is put back on every
            // later exit path.
            bool oldUseRawData= (Spectr as CalibratedSpectrometer).RawData;
            (Spectr as CalibratedSpectrometer).RawData = false;
            // A pixel count that differs from the device shows that the spectrum came from another
            // device.
            if (spec.Length != Spectr.PixelCount) {
                MessageBox.Show("The selected spectrum does not seem to be taken with the current spectrometer." + Environment.NewLine + Environment.NewLine +
                    "Please take a new spectrum.", "Can't calibrate power.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                (Spectr as CalibratedSpectrometer).RawData = oldUseRawData;
                return;
            }
            CalibratePowerForm form = new CalibratePowerForm();
            form.Data = spec;
            form.Spectr = Spectr as CalibratedSpectrometer;
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                DriverChanged();
            }
            form.Dispose();
            // The raw-data flag and the calibrated-measurement state are restored only if the
            // device is still open.
            if (Spectr.IsOpen) {
                (Spectr as CalibratedSpectrometer).RawData = oldUseRawData;
                CalibrMeasToolStripButton_CheckedChanged(this, EventArgs.Empty);
            }
        }

		/// <summary>
		/// Warns that the background and/or reference spectrum may be outdated after a calibration
		/// change, naming only the ones that exist; with both it says "background and reference",
		/// with neither it shows nothing.
		/// </summary>
		private void RemindTakeBackRefSpectrum() {
            string what;
            if (referenceSpectrum != null) {
                if(backgroundSpectrum != null) {
                    what = "background and reference";
                } else {
                    what = "reference";
                }
            } else  {
                if (backgroundSpectrum != null) {
                    what = "background";
				} else {
                    return;
				}
            }
            MessageBox.Show("The current "+ what + " spectrum may not be valid anymore. Please take a new "+ what + " spectrum.","Calibration may have changed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

		/// <summary>
		/// Shows the light source window, creating it on first use near the lower right of the main
		/// form.
		/// </summary>
		private void lightSourceControlMainMenu_Click(object sender, EventArgs e) {
            if (lightSourceControl == null) {
                lightSourceControl = new LightSourceControlForm();
                lightSourceControl.Owner = this;
                // X is the form's right edge minus 40 minus the window width, Y the form's bottom
                // minus 130; a form at (100, 100) sized 800×600 with a 300-wide window gives (560,
                // 570).
                lightSourceControl.Location = new Point(Location.X + Width - 40- lightSourceControl.Width, Location.Y + Height - 130);
            }
            lightSourceControl.Show();
        }
		private void aboutMainMenu_Click(object sender, EventArgs e) {
            AboutBox1 aboutBox = new AboutBox1();
            aboutBox.ShowDialog();
            aboutBox.Dispose();
        }

        /// <summary>
        /// Opens the FAQ page from the application folder through the shell; a failure is shown to
        /// the user instead of being thrown.
        /// </summary>
        private void FaqMainMenu_Click(object sender, System.EventArgs e) {
            try {
                Process.Start(Path.Combine(Application.StartupPath,"WavesFAQ.htm"));
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Cannot open FAQ file in Internet Explorer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void technicalSupportMainMenu_Click(object sender, System.EventArgs e) {
            try {
                // The address comes from the application settings; a failure to start it is
                // reported in a message box.
                Process.Start(Settings.Default.TechnicalSupportURL);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Cannot open support website", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UpdateCheckMainMenu_Click(object sender, EventArgs e) {
            try {
                // Uses the update-check address from the settings, with the same error handling as
                // the support link.
                Process.Start(Settings.Default.CheckUpdatesURL);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Cannot open support website", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Shows system details, the display scaling, the calibration data folder and the version
        /// of a runtime read from the registry.
        /// </summary>
        private void systemInformationMainMenu_Click(object sender, EventArgs e) {
            string regKey;
            // The registry key path of that runtime depends on whether the process runs as 64-bit.
            if (SystemProperties.RunningAs64Bit) {
                regKey = @"Software\National Instruments\NI-VISA";
            } else {
                regKey = @"Software\National Instruments\NI-VISA for Windows 95/NT";
            }
            string niVisaCurrentVersion = GetRegKey(RegistryHive.LocalMachine, regKey, "CurrentVersion");
            // A missing key or value makes GetRegKey return null, which is shown as "not
            // installed."
            if (niVisaCurrentVersion == null) {
                niVisaCurrentVersion = "not installed.";
            } else {
                niVisaCurrentVersion = "version " + niVisaCurrentVersion + " installed.";
            }
            // Scaling is dpi relative to 96; 144 dpi is shown as 150 %.
            MessageBox.Show(SystemProperties.DetailedSystemInformation + Environment.NewLine +
                "Application pixel density: " + dpi + " dpi (" + (((float)dpi)/96f*100).ToString("0") + " %)" +
                Environment.NewLine + Environment.NewLine + "Local calibration data path:"+ Environment.NewLine+ CalibratedSpectrometer.CalibrationDataPath +
                Environment.NewLine + Environment.NewLine + "NI-VISA runtime "+ niVisaCurrentVersion, "System Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        
        /// <summary>
        /// Reads a value from a subkey of the given hive in the default registry view and returns
        /// it as text, or null when the subkey or the value does not exist.
        /// </summary>
        private static String GetRegKey(RegistryHive RegHive, string KeyName, string PropertyName) {
            RegistryKey hive, rKey;
            hive = RegistryKey.OpenBaseKey(RegHive, RegistryView.Default);
            rKey = hive.OpenSubKey(KeyName);
            if (rKey == null) return null;
            object val = rKey.GetValue(PropertyName);
            if (val == null) return null;
            return val.ToString();
        }
		/// <summary>
		/// Shows the climate change window after stopping acquisition, creating it once and wiring
		/// its spectrum requests to takeSpectrumAndKeepIt.
		/// </summary>
		private void climateChangeMainMenu_Click(object sender, EventArgs e) {
            StopAcquisition();
            if (climateChangeForm == null) {
                climateChangeForm = new ClimateChangeForm();
                climateChangeForm.TakeSpectrum += new TakeSpectrumEventHandler(takeSpectrumAndKeepIt);
                climateChangeForm.Spectrometer = Spectr;
                climateChangeForm.Owner = this;
            }
            climateChangeForm.Show();
        }
        /// <summary>
        /// Shows the laser control window after stopping acquisition; its spectrum requests also go
        /// through takeSpectrumAndKeepIt.
        /// </summary>
        private void laserControlMainMenu_Click(object sender, EventArgs e) {
            StopAcquisition();
            if (laserControlForm == null) {
                laserControlForm = new LaserControlForm();
                laserControlForm.TakeSpectrum += new TakeSpectrumEventHandler(takeSpectrumAndKeepIt);
                laserControlForm.Owner = this;
            }
            laserControlForm.Show();
        }

        /// <summary>
        /// Shows the noise analysis window after stopping acquisition; the data set and device are
        /// handed over only when the window is first created.
        /// </summary>
        private void noiseAnalysisMainMenu_Click(object sender, EventArgs e) {
            StopAcquisition();
            if (noiseAnalysis == null) {
                noiseAnalysis = new NoiseAnalysisForm();
                noiseAnalysis.Owner = this;
                noiseAnalysis.TakeSpectrum += new TakeSpectrumEventHandler(takeSpectrumAndKeepIt);
                noiseAnalysis.DataSet = dataSet;
                noiseAnalysis.Spectr = Spectr;
            }
            noiseAnalysis.Show();
        }

        /// <summary>
        /// Runs the photon transfer curve dialog with single, untriggered acquisitions, then
        /// restores exposure time, averaging and, for calibrated drivers, processing steps.
        /// </summary>
        private void photonTransferCurveMainMenu_Click(object sender, EventArgs e) {
            if (AcquState != AcquisitionState.Idle) return;
            StopAcquisition();
            float oldExpTime = Spectr.ExposureTime;
            // Drivers that are not CalibratedSpectrometer have no processing steps, so None is
            // kept and never written back.
            SpectrometerProcessing oldProcessSteps = SpectrometerProcessing.None;
            if (Spectr is CalibratedSpectrometer) oldProcessSteps = ((Spectr as CalibratedSpectrometer).ProcessingSteps);
            int oldAveraging = Spectr.Averaging;
            Spectr.UseExternalTrigger = false;
            Spectr.Averaging = 1;
            using (PhotonTransferCurveForm f = new PhotonTransferCurveForm()) {
                f.Spectrometer = Spectr;
                // An empty data set without a wavelength axis gets the device's axis first, so the
                // dialog can add spectra to it.
                if (dataSet.Lambdas == null) {
                    dataSet.Lambdas = currentDeviceLambdas;
                    dataSet.DoDataChanged(-1, false, false, true, true);
                }
                f.DataSet = dataSet;
                f.ShowDialog();
            }
            if (Spectr == null || !Spectr.IsOpen) return;
            UpdateExpTime(oldExpTime);
            Spectr.Averaging = oldAveraging;
            if (Spectr is CalibratedSpectrometer) (Spectr as CalibratedSpectrometer).ProcessingSteps = oldProcessSteps;
        }

        private void testDeviceMemoryMainMenu_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Moves the baseline of every spectrum: subtracts its minimum plus 3.7 times its noise
        /// level, so with a minimum of 100 and noise 10, 137 is subtracted from each value.
        /// </summary>
        private void adjustOffsetForAllSpectraToolStripMenuItem_Click(object sender, EventArgs e) {
            for (int i = 0; i < dataSet.Count; i++) {
                dataSet.Items[i].SubtractOffset(dataSet.Items[i].ValueMin + dataSet.Items[i].NoiseLevel * 3.7);
            }
            // A single change notification follows the loop over all spectra.
            dataSet.DoDataChanged(-1, true, false, false, true);
        }

        /// <summary>
        /// Subtracts each spectrum's average over the selected wavelength range, so afterwards that
        /// range averages to about zero.
        /// </summary>
        private void AdjustOffsetSelectionMainMenu_Click(object sender, EventArgs e) {
            if(dataSet.SelectionStart < 0) {
                MessageBox.Show("No Wavelength range is selected.", "Cannot adjust offset for selection average", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            for (int i = 0; i < dataSet.Count; i++) {
                // Selection values are computed per spectrum before SelectionAverage is read.
                dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
                dataSet.Items[i].SubtractOffset(dataSet.Items[i].SelectionAverage);
            }
            dataSet.DoDataChanged(-1, true, false, false, true);
        }

        /// <summary>
        /// Scales every spectrum so its maximum becomes 100; a maximum of 250 gives a factor of
        /// 0.4.
        /// </summary>
        private void normalizeAllMaximumMainMenu_Click(object sender, EventArgs e) {
            for (int i = 0; i < dataSet.Count; i++) {
                dataSet.Items[i].Multiply(100 / dataSet.Items[i].ValueMax);
            }
            dataSet.DoDataChanged(-1, true, false, false, true);
        }

        /// <summary>
        /// Scales every spectrum so its average becomes 100.
        /// </summary>
        private void normalizeAllAverageMainMenu_Click(object sender, EventArgs e) {
            for (int i = 0; i < dataSet.Count; i++) {
                dataSet.Items[i].Multiply(100 / dataSet.Items[i].Average);
            }
            dataSet.DoDataChanged(-1, true, false, false, true);
        }

        /// <summary>
        /// Scales every spectrum so its average over the selected range becomes 100; spectra whose
        /// selection average is zero are left unchanged.
        /// </summary>
        private void normalizeAllAverageSelectionMainMenu_Click(object sender, EventArgs e) {
            if (dataSet.SelectionStart < 0) {
                MessageBox.Show("No Wavelength range is selected.", "Cannot normalize for selection average", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            for (int i = 0; i < dataSet.Count; i++) {
                dataSet.Items[i].CalcSelectionValues(dataSet.SelectionStart, dataSet.SelectionEnd);
                if (dataSet.Items[i].SelectionAverage != 0) {
                    dataSet.Items[i].Multiply(100 / dataSet.Items[i].SelectionAverage);
                }
            }
            dataSet.DoDataChanged(-1, true, false, false, true);
        }

        /// <summary>
        /// Copies the menu item's checked state to the driver's raw-data flag; drivers that are not
        /// CalibratedSpectrometer are left alone, and a rejected change is reported.
        /// </summary>
        private void readRawDataToolStripMenuItem_Click(object sender, EventArgs e) {
            if (Spectr == null) return;
            if (Spectr is CalibratedSpectrometer) {
                try {
                    (Spectr as CalibratedSpectrometer).RawData = readRawDataToolStripMenuItem.Checked;
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message, "Cannot set processing steps", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// When the option is checked, asks for the autosave folder, starting from the last chosen
        /// folder or the user's documents folder; cancelling unchecks the option again.
        /// </summary>
        private void autosaveAllAcquiredSpectraMainMenu_Click(object sender, EventArgs e) {
            if (autosaveAllAcquiredSpectraMainMenu.Checked) {
                using (FolderBrowserDialog fbDlg = new FolderBrowserDialog()) {
                    fbDlg.Description = "Please choose the folder for autosaving spectra:";
                    fbDlg.ShowNewFolderButton = true;   // true to display the New Folder button; otherwise, false.
                    if (autosaveFolderPath == null) {
                        fbDlg.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    } else {
                        fbDlg.SelectedPath = autosaveFolderPath;
                    }
                    if (fbDlg.ShowDialog() == DialogResult.OK) {
                        autosaveFolderPath = fbDlg.SelectedPath;
                    } else {
                        autosaveAllAcquiredSpectraMainMenu.Checked = false;
                    }
                }
            }
            // The autosave flag follows the menu item's final state, so unchecking only turns it
            // off and keeps the stored folder.
            autosaveSpectra = autosaveAllAcquiredSpectraMainMenu.Checked;
        }

        /// <summary>
        /// Runs the exposure-time series dialog, which takes and keeps spectra through
        /// takeSpectrumAndKeepIt, and afterwards restores the exposure time it had before.
        /// </summary>
        private void MeasExpTimeSeriesMainMenu_Clicked(object sender, EventArgs e) {
            if (AcquInProgress) return;
            using (MeasurementSeriesForm f = new MeasurementSeriesForm()) {
                float oldExpTime = Spectr.ExposureTime;
                f.Spectrometer = Spectr;
                f.TakeSpectrum += new TakeSpectrumEventHandler(takeSpectrumAndKeepIt);
                f.ShowDialog();
                UpdateExpTime(oldExpTime);
            }
        }

        /// <summary>
        /// Replaces the loaded spectra with one spectrum per stored dark exposure time of the
        /// device, in digit counts.
        /// </summary>
        private void LoadDarkSpectraMainMenu_Click(object sender, EventArgs e) {
            if (Spectr == null) return;
            if (!(Spectr is CalibratedSpectrometer)) {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support dark spectra.", "Can't show dark spectra.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if ((Spectr as CalibratedSpectrometer).DarkSpecTimes.Length == 0) {
                MessageBox.Show("The device driver does currently not have any dark spectra.", "Can't show dark spectra.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Stops here if AskSaveModifiedData returns true; otherwise the current data set is
            // cleared.
            if (AskSaveModifiedData()) return;
            dataSet.DeleteAll();
            dataSet.MetaData.UserName = SystemInformation.UserName;
            dataSet.MetaData.DeviceName = Spectr.ModelName;
            dataSet.MetaData.DeviceManufacturer = Spectr.Manufacturer;
            dataSet.MetaData.DeviceSerialNo = Spectr.SerialNo;
            // Each dark spectrum is copied value by value into a new spectrum on the device's
            // wavelength axis and named with its exposure time, for example "Dark spectrum for 2.0
            // s".
            float[] darkTimes= (Spectr as CalibratedSpectrometer).DarkSpecTimes;
            int l = currentDeviceLambdas.Length;
            for (int i = 0; i < darkTimes.Length; i++) {
                Spectrum spec = new Spectrum(currentDeviceLambdas);
                float[] dark = (Spectr as CalibratedSpectrometer).DarkSpectrum(darkTimes[i]);
                for (int j = 0; j < l; j++) spec.Value[j] = dark[j];
                spec.Date = System.DateTime.Now;
                spec.Name = "Dark spectrum for " + darkTimes[i].ToString("0.0#####") + " s";
                spec.Temperature = (Spectr as CalibratedSpectrometer).CalibrationTemperatureDarkSpectra;
                spec.ExposureTime = darkTimes[i];
                spec.IntensityUnit = IntensityUnits.DigitCounts;
                AddSpectrumToList(spec, currentDeviceLambdas);
            }
            // One change notification is raised after all dark spectra were added.
            dataSet.DoDataChanged(-1, true, true, true, false);
        }

        /// <summary>
        /// Adds the device's sensitivity calibration as one spectrum in arbitrary units, with
        /// exposure time 1 and the calibration temperature.
        /// </summary>
        private void AddSensitivityToSpectrumMainMenu_Click(object sender, EventArgs e) {
            if (Spectr == null) return;
            if (!(Spectr is CalibratedSpectrometer)) {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support sensitivity calibration.", "Can't show spectral sensitivity.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!(Spectr as CalibratedSpectrometer).CanUseSensitivityCalibration) {
                MessageBox.Show("The device driver does currently not have a sensitivity calibration.", "Can't show spectral sensitivity.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Spectrum spec = new Spectrum(currentDeviceLambdas);
            int l = currentDeviceLambdas.Length;
            float[] cal = (Spectr as CalibratedSpectrometer).SensitivityCalibration;
            for (int i = 0; i < l; i++)  spec.Value[i]= cal[i];
            spec.Date = System.DateTime.Now;
            spec.Name = "Sensitivity in ADCvalues / nW/nm";
            spec.Temperature = (Spectr as CalibratedSpectrometer).CalibrationTemperatureSensitivity;
            spec.ExposureTime = 1;
            spec.IntensityUnit = IntensityUnits.ArbitraryUnits;
            AddSpectrumToList(spec, currentDeviceLambdas);
        }

        /// <summary>
        /// Loads a spectrum file and writes its first spectrum to the device as the sensitivity
        /// calibration, then saves it as the user calibration.
        /// </summary>
        private void LoadSensitivityFileMainMenu_Click(object sender, EventArgs e) {
            if (! (Spectr is CalibratedSpectrometer)) return;
            using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog()) {
                dlg.Title = "Load sensitivity calibration file to device";
                dlg.Filter = "Spectrum data files|*.spz;*.spc|All files|*.*";
                dlg.DefaultExt = "spz";
                if (dlg.ShowDialog() == DialogResult.OK) {
                    // The wait cursor is reset in the finally block, also when a check below
                    // returns early.
                    Cursor.Current = Cursors.WaitCursor;
                    try {
                        SpectraSet calset = null;
                        // Errors while loading or checking the file are reported as open errors
                        // and end the handler.
                        try {
                            calset = new SpectraSet();
                            calset.LoadSet(dlg.FileName);
                            if(calset.Count==0) {
                                throw new Exception("Cannot find any spectrum in this file.");
                            }
                            // If a file holds several spectra, the first one is used only after
                            // the user confirms with OK.
                            if (calset.Count > 1 && MessageBox.Show("This file contains multiple spectra. The first spectrum (" + calset.Items[0].Name + ") is going to be used.", "Multiple spectra found", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) {
                                return;
                            }
                        } catch(Exception ex1) {
                            MessageBox.Show(ex1.Message, "Can't open sensitivity calibration file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        try {
                            Spectrum spec = calset.Items[0];
                            // The spectrum must have exactly one value per device pixel; values
                            // are converted to float before they are written.
                            if (spec.Length != Spectr.PixelCount) {
                                throw new Exception("Number of pixels does not match.");
                            }
                            float[] sens = new float[Spectr.PixelCount];
                            for (int i = 0; i < Spectr.PixelCount; i++) {
                                sens[i] = (float)spec.Value[i];
                            }
                            (Spectr as CalibratedSpectrometer).SensitivityCalibration = sens;
                            (Spectr as CalibratedSpectrometer).SaveUserCalibration();
                        } catch (Exception ex1) {
                            // Errors from the pixel check, from setting the calibration or from
                            // saving it are reported here.
                            MessageBox.Show(ex1.Message, "Cannot write sensitivity calibration to device", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    } finally {
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
        }
    }
}
