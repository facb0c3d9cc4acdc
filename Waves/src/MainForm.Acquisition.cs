using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;

using SpectrumKit;
using RgbDriverKit;
using ScienceKit;

namespace Waves {
    public partial class MainForm : Form {
        #region init
        /// <summary>
        /// Ties the two toggle buttons to whether a stored spectrum exists; unchecking a button
        /// that becomes disabled raises its CheckedChanged handler, which switches the icon to the
        /// Off image.
        /// </summary>
        private void BackRefSpecChanged() {
            UseBackSpecToolStripButton.Enabled = (backgroundSpectrum != null);
            if (!UseBackSpecToolStripButton.Enabled) {
                UseBackSpecToolStripButton.Checked = false;
            }
            UseRefSpecToolStripButton.Enabled = (referenceSpectrum != null);
            if (!UseRefSpecToolStripButton.Enabled) {
                UseRefSpecToolStripButton.Checked = false;
            }
        }
        /// <summary>
        /// Discards the stored background spectrum when there is no driver, when its length differs
        /// from the current pixel count, or when it was taken in another intensity unit than the
        /// spectrometer now produces; a null background on entry returns quietly without any
        /// message.
        /// </summary>
        private void CheckBackSpectrum() {
            if (backgroundSpectrum == null) {
                return;
            }
            if (AcquState == AcquisitionState.NoDriver) {
                backgroundSpectrum = null;
            }
            // The null test comes first so the pixel count is not read once the spectrum has
            // already been discarded.
            if (backgroundSpectrum != null && backgroundSpectrum.Length != Spectr.PixelCount) {
                backgroundSpectrum = null;
            }
            // CurrentSpectrometerUnit depends on the device's processing flags, so changing dark
            // or sensitivity correction invalidates a background taken before.
            if (backgroundSpecUnit != CurrentSpectrometerUnit) {
                backgroundSpectrum = null;

            }
            // The warning and button update happen only when this call actually discarded the
            // spectrum, because a null on entry already returned.
            if (backgroundSpectrum == null) {
                MessageBox.Show("The current background spectrum is not valid anymore. Please take a new background spectrum.", "Can't use background spectrum", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                BackRefSpecChanged();
            }
        }
        /// <summary>
        /// Same validation as CheckBackSpectrum, applied to the reference spectrum and its recorded
        /// unit.
        /// </summary>
        private void CheckRefSpectrum() {
            if ( referenceSpectrum == null) {
                return;
            }
            if (AcquState == AcquisitionState.NoDriver) {
                referenceSpectrum = null;
            }
            if (referenceSpectrum != null && referenceSpectrum.Length != Spectr.PixelCount) {
                referenceSpectrum = null;
            }
            if (referenceSpecUnit != CurrentSpectrometerUnit) {
                referenceSpectrum = null;

            }
            if (referenceSpectrum == null) {
                MessageBox.Show("The current reference spectrum is not valid anymore. Please take a new reference spectrum.", "Can't use reference spectrum", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                BackRefSpecChanged();
            }
        }
        // Enables/disables the use of the background spectrum and changes the background spectrum toolbar button.
        private void UseBackSpecToolStripButton_CheckedChanged(object sender, EventArgs e) {
            // Checking the button validates the stored background at once; if it is invalid,
            // CheckBackSpectrum clears it and BackRefSpecChanged unchecks the button, which
            // re-enters this handler through the else branch and restores the Off image.
            if (UseBackSpecToolStripButton.Checked) {
                UseBackSpecToolStripButton.Image = Properties.Resources.BackSpecOn;
                CheckBackSpectrum();
            }
            else {
                UseBackSpecToolStripButton.Image = Properties.Resources.BackSpecOff;
            }
        }
        // Enables/disables the use of the reference spectrum and changes the reference spectrum toolbar button.
        private void UseRefSpecToolStripButton_CheckedChanged(object sender, EventArgs e) {
            // If the reference turns out invalid, the button is unchecked again through
            // BackRefSpecChanged, re-entering this handler to show the Off image.
            if (UseRefSpecToolStripButton.Checked) {
                UseRefSpecToolStripButton.Image = Properties.Resources.RefSpecOn;
                CheckRefSpectrum();
            } else {
                UseRefSpecToolStripButton.Image = Properties.Resources.RefSpecOff;
            }
        }
        /// <summary>
        /// Finds which pin button raised the click, reads that pin's current level and reconfigures
        /// the pin as a constant output with the opposite level; any device exception is swallowed,
        /// so a failed toggle leaves the button image as it was.
        /// </summary>
        private void PinStateButton_Clicked(object sender, EventArgs e) {
            if (Spectr == null) { return; }
            
            try {
                for (int pin = 0; pin < MaxNumIOPins; pin++) {
                    if (sender == pinStateButtons[pin]) { // if this button was clicked
                        // toggle the button
                        if (Spectr.GetIOPin(pin)) {
                            Spectr.SetIOPinConfiguration(pin, SpectrometerIOConfiguration.writeLow); 
                        } else {
                            Spectr.SetIOPinConfiguration(pin, SpectrometerIOConfiguration.writeHigh);
                        }
                        // update image
                        pinStateButtons[pin].Image = (Spectr.GetIOPin(pin) ? pinStateImages[pin + 5] : pinStateImages[pin]);
                        break;
                    }
                }
            } catch { }
        }
        /// <summary>
        /// Polling keeps the pin buttons in step with pin changes that happen outside the click
        /// handler.
        /// </summary>
        private void PinStateButtonUpdateTimer_Tick(object sender, EventArgs e) {
            UpdatePinStateButtons();
        }
        /// <summary>
        /// Refreshes one button per existing pin, up to MaxNumIOPins; pins configured as constant
        /// outputs show their configured level without a read, any other configuration shows the
        /// level actually read from the pin. Also called when an exposure starts and when data is
        /// read out.
        /// </summary>
        private void UpdatePinStateButtons() {
            if (Spectr == null || !Properties.Settings.Default.ShowPinStateButtons) {return; }

            try {
                for (int i = 0; i < Spectr.NumIOPins; i++) { // for all existing pins
                    if (i >= MaxNumIOPins) { break; } // only use up to 5 buttons/pins even if more exist
                    switch (Spectr.GetIOPinConfiguration(i)) {
                        case SpectrometerIOConfiguration.writeLow:
                            pinStateButtons[i].Image = pinStateImages[i];
                            break;
                        case SpectrometerIOConfiguration.writeHigh:
                            pinStateButtons[i].Image = pinStateImages[i + 5];
                            break;
                        default:
                            pinStateButtons[i].Image = (Spectr.GetIOPin(i) ? pinStateImages[i + 5] : pinStateImages[i]);
                            break;
                    }
                }
            } catch { }
        }

        // The current state of the spectrometer application.
        private AcquisitionState AcquState {
            get {
                return acquState;
            }
            // Every assignment, even of the same state, re-applies all control states and resets
            // exposureBadCount and uncheckPreviousSpectrum, so each new run starts auto-exposure
            // counting and keep-all unchecking afresh.
            set {
                acquState = value;
                // Only enable timer during acquisition to save processor time.
                bool AcquInProgress = this.AcquInProgress;
                // The polling timer runs only in Continuous or SingleShot, so setting Idle or
                // NoDriver stops TakeSpecTimer_Tick from doing further work.
                TakeSpecTimer.Enabled = AcquInProgress;

                stopMainMenu.Enabled = AcquInProgress;
                stopButton.Enabled = AcquInProgress;

                // Start and calibration controls need exactly Idle, so they stay disabled under
                // NoDriver, while device setup uses !AcquInProgress and therefore stays available
                // when no driver is loaded.
                bool AcquNotInProgress = (acquState == AcquisitionState.Idle);
                startMainMenu.Enabled = AcquNotInProgress;
                runButton.Enabled = AcquNotInProgress;

                singleShotMainMenu.Enabled = AcquNotInProgress;
                runOnceButton.Enabled = AcquNotInProgress;

                fastSpectrumSeriesMainMenu.Enabled = (AcquNotInProgress && (Spectr is ThreadedCalibratedSpectrometer));

                TakeBackSpecButton.Enabled = AcquNotInProgress;
                TakeRefSpecButton.Enabled = AcquNotInProgress;

                deviceConfigurationMainMenu.Enabled = AcquNotInProgress;
                deviceSetupToolStripMenuItem.Enabled = !AcquInProgress;
                calibrateCCDDarkMainMenu.Enabled = AcquNotInProgress;
                // Wavelength calibration also needs at least one spectrum in the list.
                calibrateWavelengthsMainMenu.Enabled = (AcquNotInProgress && (dataSet.Count > 0));
                calibrateSensitivityMainMenu.Enabled = AcquNotInProgress;
                CalibrateNonlinearityMainMenu.Enabled = AcquNotInProgress;
                photonTransferCurveMainMenu.Enabled = AcquNotInProgress;

                binningParametersMainMenu.Enabled = (AcquNotInProgress && (Spectr is RgbSpectrometer));


                // Outside acquisition the progress bar is hidden by UpdateAcquProgressBar, because
                // its total time is taken as zero.
                if (!AcquInProgress) {
                    UpdateAcquProgressBar();
                    DebugStatusLabel.Text = "";
                }

                // Data read during the last acquisition tick is processed before the deferred
                // exposure time and averaging are applied; a PendingExpTime above zero and a
                // PendingAveraging of zero or more mark values still waiting.
                if (acquState == AcquisitionState.Idle) {
                    // process any pending data
                    if (PendingData != null) {
                        ProcessData(PendingData);
                        PendingData = null;
                    }
                    // update any pending settings
                    if (PendingExpTime > 0) { UpdateExpTime(PendingExpTime); }
                    if (PendingAveraging >= 0) { UpdateAveraging(PendingAveraging); }

                    StatusDisplay = "Idle";
                } else if (acquState == AcquisitionState.NoDriver) {
                    StatusDisplay = "";
                    // Under NoDriver pending data is dropped rather than processed, since
                    // processing uses the device's unit and wavelengths.
                    PendingData = null; // discard any pending data,
                }
                uncheckPreviousSpectrum = false;
                exposureBadCount = 0;
            }
        }
        /// <summary>
        /// Idle and NoDriver both count as not in progress.
        /// </summary>
        private bool AcquInProgress {
            get { return ((acquState == AcquisitionState.Continuous) || (acquState == AcquisitionState.SingleShot)); }
        }        


        // This timer is enabled only when spectrums are taken to save processor time.
        private void TakeSpecTimer_Tick(object sender, EventArgs e) {
                // A modal message box runs its own message loop, so this handler can be entered
                // again while a dialog it opened is still showing; the flag makes such calls
                // return at once.
                if (DoNotReenter) { return; }
                // Drops exactly one tick; set after processing data, while waiting for an interval
                // start, and while the progress bar shows that more than 0.1 of the exposure
                // remains.
                if (SkipNextTimerEvent) { SkipNextTimerEvent = false; return; }
                DoNotReenter = true;
            try {
                try {
                    // Only dataReady does real work: read out, adjust exposure, start the next
                    // exposure, then process; the other statuses just update the status text, and
                    // unknownError goes to the catch block.
                    SpectrometerStatus stat = Spectr.Status;
                    switch (stat) {
                        case SpectrometerStatus.dataReady:
                            if (Spectr.AvailableSpectra > 0) {
                                // read data after this 'if'
                                PendingData = ReadoutData();
                                if (keepAllToolStripButton.Checked) {
                                    // In keep-all mode the spectrum gets the number it will have
                                    // in the list; with three items, the last being the current
                                    // spectrum it replaces, the label ends in 3, and with three
                                    // kept items it ends in 4.
                                    PendingData.Name = SpectrumKit.SpectraSet.DefaultSpectrumLabel + (dataSet.Count + (dataSet.LastItemIsCurrentSpectrum ? 0 : 1)).ToString();
                                }

                                // check exposure time and change if necessary
                                // Total time mode is auto exposure up to the total time, capped at 4 s as in
                                // takeSpectrumAndKeepIt, with the averaging filling the total time.
                                float totalTime = TotalTimeTextBox.Value / Properties.Settings.Default.TimeUnitFactor;
                                // Index 0 is fixed exposure; index 1 limits auto-exposure by
                                // MaxTimeTextBox, and higher indices limit it by the total time
                                // but never beyond 4. exposureBadCount is 0 when the time is good,
                                // 100 when no further adjustment can help, and otherwise counts
                                // consecutive adjustments.
                                if (ExpModeComboBox.SelectedIndex >= 1) { // autoexposure
                                    switch (AutoExposureStep(ExpModeComboBox.SelectedIndex == 1 ? MaxTimeTextBox.Value / Properties.Settings.Default.TimeUnitFactor : Math.Min(totalTime, 4), false)) {
                                        case AutoExposureResults.tooLow: exposureBadCount = 100; break;
                                        case AutoExposureResults.goodTime: exposureBadCount = 0; break;
                                        case AutoExposureResults.change: exposureBadCount++; break;
                                        case AutoExposureResults.hitMinTime: exposureBadCount++; break;
                                        case AutoExposureResults.hitMaxTime: exposureBadCount = 100; break;
                                    } // end switch
                                    // In total-time mode the averaging is recomputed from the
                                    // total time on every shot.
                                    if (ExpModeComboBox.SelectedIndex == (int)ExposureMode.TotalTime) {
                                        int avg = TotalTimeAveraging(totalTime);
                                        // A shot with another averaging or exposure time did not fill the total time,
                                        // also when the exposure time has just been stopped at its maximum.
                                        if ((avg != Spectr.Averaging || PendingData.ExposureTime != Spectr.ExposureTime) && (exposureBadCount == 0 || exposureBadCount == 100)) { exposureBadCount = 1; }
                                        UpdateAveraging(avg);
                                    }
                                } // end autoexposure

                                // stop if current was single shot exposure and data is good
                                if ((AcquState == AcquisitionState.SingleShot) || 
                                    ((triggerMode == TriggerModes.Interval) && (DateTime.Now - ExpSeriesStartTime > TimeSpan.FromMinutes(this.StopAfterFloatTextBox.Value)))) {

                                    if ((exposureBadCount == 0) || (exposureBadCount > 4)) {
                                        AcquState = AcquisitionState.Idle;
                                    }
                                }
                            }
                            // update any pending settings
                            if (AcquInProgress) {
                                if (PendingExpTime > 0) { UpdateExpTime(PendingExpTime); }
                                if (PendingAveraging >= 0) { UpdateAveraging(PendingAveraging); }

                                // start new exposure
                                if (triggerMode == TriggerModes.Interval) {
                                    DateTime NextStartTime = ExpStartTime + TimeSpan.FromSeconds(TriggerIntervalFloatTextBox.Value);
                                    TimeSpan SleepTime = NextStartTime - DateTime.Now;
                                    if (SleepTime > TimeSpan.Zero) {
                                        StatusDisplay = "Waiting for interval trigger (" + ((int)(SleepTime.TotalSeconds + 1)).ToString("0") + " s)";
                                        SkipNextTimerEvent = true; // prevent data processing before start of next exposure to accurately keep exposure interval
                                    } else {
                                        StartSpectrum(false);
                                        // StartSpectrum records the actual start time, which is
                                        // replaced here by the scheduled one so late ticks do not
                                        // make the series drift.
                                        ExpStartTime = NextStartTime;
                                    }
                                } else {
                                    StartSpectrum(triggerMode == TriggerModes.External);
                                }
                            }
                            
                            // always perform data processing after aquisition loop iteration to limit time between spectrum exposures
                            // process pending data unrelated to Autoexposure
                            if (PendingData != null) {
                                ProcessData(PendingData);
                                PendingData = null;
                                SkipNextTimerEvent = true; // prevent current timer event to activate TakeSpecTimer_Tick next time to limit spectral acquisition dead time.
                                // In continuous keep-all mode, the flag makes the next processed
                                // spectrum uncheck this one, so only the newest spectrum of the
                                // run stays checked; the first spectrum after a start keeps
                                // earlier ones checked because the state setter cleared the flag.
                                if (keepAllToolStripButton.Checked && (AcquState == AcquisitionState.Continuous)) {
                                    uncheckPreviousSpectrum = true;
                                }
                            }
                            break;
                        case SpectrometerStatus.takingSpectrum:                            
                            StatusDisplay = "Taking spectrum";
                            break;
                        case SpectrometerStatus.waitingForTrigger:
                        StatusDisplay = "Waiting for trigger";
                            break;
                        case SpectrometerStatus.unknownError:
                        Spectr.GetSpectrum(); // will throw an exception
                            // This throw makes sure the error path runs even if GetSpectrum
                            // returns normally.
                            throw new Exception("Error while taking spectrum.");
                    }

                    // Update progress bar.
                    UpdateAcquProgressBar();
                    // Update state of trigger input and number of spectra taken
                    if (Spectr is CornerstoneSpectrometer) {
                        DebugStatusLabel.Text = (Spectr as CornerstoneSpectrometer).StatusText;
                    }

                } catch (Exception ex) {
                    // Clearing the pending values to -1 keeps the Idle setter below from
                    // processing a half-finished readout or applying settings to a failing device.
                    PendingData = null; PendingExpTime = -1; PendingAveraging = -1;
                    AcquState = AcquisitionState.Idle;
                    StatusDisplay = "Idle after error";
                    Thread.Sleep(50); // wait for device to maybe trigger 'removed' event.

                    if (Spectr.CheckDeviceRemoved()) {
                        DeviceStatusLabel.Text = "Spectrometer was removed";
                        DriverChanged();
                        MessageBox.Show("The spectrometer was removed.", "Error during measurement", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    } else {
                        MessageBox.Show(ex.Message, "Error during measurement", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        // Errors while cancelling are ignored because the original error has just
                        // been reported.
                        try { Spectr.CancelExposure(); } catch { }
                    }
                }
            } finally { 
                // The finally block clears the flag even when the error handling itself throws,
                // otherwise every later tick would return at once.
                DoNotReenter = false; // reset reentrance prevention
            }
        }

        /// <summary>
        /// Scales the exposure time proportionally to bring the load level into a target band: 0.7
        /// to 0.9 aiming at 0.8, or 0.7 to 0.8 aiming at 0.75 with NeedPrecision. Example: exposure
        /// 100 at load 0.5 gives 100 × 0.8 / 0.5 = 160 and returns change. At load 1.2 both steps
        /// apply, giving 100 × 0.4 × 0.8 / 1.2 ≈ 26.7. A load of exactly 0 divides to infinity and
        /// is clamped to MaxTime.
        /// </summary>
        private AutoExposureResults AutoExposureStep(float MaxTime, bool NeedPrecision) {
            if (Spectr.LoadLevel < 0) {
                // A negative load level leaves the exposure time unchanged.
                return AutoExposureResults.tooLow; 
            }
            float newExpTime = Spectr.ExposureTime;

            if (Spectr.LoadLevel > 1) {                
                newExpTime *= 0.4f; // quickly reduce exposure to react faster when laser is toggled.
            }

            if (NeedPrecision) {
                if ((Spectr.LoadLevel > 0.8) || (Spectr.LoadLevel < 0.7)) {
                    newExpTime = newExpTime * 0.75f / (float)Spectr.LoadLevel;
                }

            } else {
                if ((Spectr.LoadLevel > 0.9) || (Spectr.LoadLevel < 0.7)) { // outside load range: adapt exposure time
                    newExpTime = newExpTime * 0.8f / (float)Spectr.LoadLevel;
                }
            }

            // limit result
            if (newExpTime < Spectr.MinExposureTime) {
                newExpTime = Spectr.MinExposureTime;
                if (newExpTime != Spectr.ExposureTime) {
                    UpdateExpTime(newExpTime);
                }
                return AutoExposureResults.hitMinTime;
            } else if (newExpTime > MaxTime) {
                newExpTime = MaxTime;
                if (newExpTime != Spectr.ExposureTime) {
                    UpdateExpTime(newExpTime);
                }
                return AutoExposureResults.hitMaxTime;
            }

            // check if result is ok
            if (newExpTime != Spectr.ExposureTime) {
                UpdateExpTime(newExpTime);
                return AutoExposureResults.change;
            }
            return AutoExposureResults.goodTime;
        }

        // Try to stop acquisition.
        private void StopAcquisition() {
            // Setting Idle first stops the timer and processes any pending data before the device
            // is told to cancel.
            if (!AcquInProgress) { return; }
            AcquState = AcquisitionState.Idle;
            try { Spectr.CancelExposure(); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Error while stopping exposure", MessageBoxButtons.OK, MessageBoxIcon.Stop); }
        }

        // Start a new exposure..
        private void StartSpectrum(bool UseExternalTrigger) {
            // SpectraTakenSinceExposureChange counts every started exposure, and ExpStartTime
            // marks the start used by the progress bar and by interval scheduling.
            Spectr.UseExternalTrigger = UseExternalTrigger;
            Spectr.StartExposure();
            SpectraTakenSinceExposureChange++;
            if (Spectr.Status == SpectrometerStatus.waitingForTrigger) {
                StatusDisplay = "Waiting for trigger";
            } else {
                StatusDisplay = "Taking spectrum";
            }
            ExpStartTime = DateTime.Now;
            UpdatePinStateButtons();
        }

        // Read out the spectrum.
        private Spectrum ReadoutData() {
            // Builds a Spectrum on currentDeviceLambdas from the device values; on a length
            // mismatch, WavelengthCalibrationChanged(true) runs first, and the copy loop uses the
            // length of currentDeviceLambdas as read after that call.
            if (AcquState == AcquisitionState.NoDriver) {
                throw new Exception("Spectrometer not initialized");
            }

            UpdatePinStateButtons();

            Spectrum result; // return value
            // Calibrated spectrometers return the load level, time stamp, temperature, exposure
            // time and averaging together with the values; plain spectrometers are queried through
            // their properties after readout.
            if (Spectr is CalibratedSpectrometer) {
                SpectrumData data = (Spectr as CalibratedSpectrometer).GetSpectrumData();
                float[] values = data.Spectrum;
                // Check if spectrum length is correct.
                if (values.Length != currentDeviceLambdas.Length) {
                    WavelengthCalibrationChanged(true);
                }
                result = new Spectrum(currentDeviceLambdas);
                for (int i = currentDeviceLambdas.Length, j = 0; j < i; j++) {
                    result.Value[j] = values[j];
                }
                result.CCDLoadLevel = data.LoadLevel;
                result.Date = data.TimeStamp;
                result.Temperature = data.Temperature;
                // For a Qstick, the sample temperature replaces the sensor temperature when
                // PreferredTemperatureSensor is 1 and the device can read it.
                if ((Spectr is Qstick) && (Spectr as Qstick).CanReadSampleTemperature && Properties.Settings.Default.PreferredTemperatureSensor == 1) {
                    result.Temperature = (Spectr as Qstick).SampleTemperature;
                }
                result.ExposureTime = data.ExposureTime;
                result.Averaging = data.Averaging;

            } else { // plain spectrometer            
                float[] values = Spectr.GetSpectrum();
                // Check if spectrum length is correct.
                if (values.Length != currentDeviceLambdas.Length) {
                    WavelengthCalibrationChanged(true);
                }
                result = new Spectrum(currentDeviceLambdas);
                for (int i = currentDeviceLambdas.Length, j = 0; j < i; j++) {
                    result.Value[j] = values[j];
                }
                result.CCDLoadLevel = Spectr.LoadLevel;
                // read sensor temperature
                if (Spectr.CanReadTemperature) {
                    result.Temperature = Spectr.Temperature;
                }
                result.ExposureTime = Spectr.ExposureTime;
                result.Averaging = Spectr.Averaging;
            }

            // The label marks the spectrum as the current one; keep-all mode renames it in the
            // tick handler.
            result.Name = SpectrumKit.SpectraSet.CurrentSpectrumLabel;
            return result;
        }

        // Applies background and reference correction to the spectrum, adds it to the list and autosaves it if required.
        private void ProcessData(Spectrum data) {
            // Corrects the values in this order: background subtraction, unit tagging, reference
            // division and relative-unit conversion. Example: signal 600, background 100,
            // reference 1100 gives 500 / 1000 = 0.5, which is 50 in percent, 0.5 as absolute
            // reflectance and about 0.301 as base-10 extinction.
            int len = data.Length;
            double[] values = data.Value;
            bool backsubtracted = false;

            if (UseBackSpecToolStripButton.Checked) {
                // The stored background is revalidated here too, so a spectrum taken after a
                // device change is not corrected with an outdated background.
                CheckBackSpectrum();
                if (backgroundSpectrum != null) {
                    for (int i = 0; i < len; i++) {
                        values[i] = values[i] - backgroundSpectrum[i];
                    }
                    backsubtracted = true;
                }
            }

            // Without reference correction the spectrum keeps the spectrometer's own unit; the
            // reference branch replaces it with the preferred relative unit.
            data.IntensityUnit = CurrentSpectrometerUnit;

            if (UseRefSpecToolStripButton.Checked) {
                CheckRefSpectrum();            
                if (referenceSpectrum != null) {
                    double dif;
                    // With the background subtracted, the reference is background-subtracted too,
                    // giving (S − B) / (R − B); a zero denominator yields 0 for that pixel.
                    if (backsubtracted) {
                        for (int i = 0; i < len; i++) {
                            dif = (referenceSpectrum[i] - backgroundSpectrum[i]);
                            if (dif == 0) {
                                values[i] = 0;
                            } else {
                                values[i] = values[i] / dif;
                            }
                        }
                    } else {
                        for (int i = 0; i < len; i++) {
                            dif = referenceSpectrum[i];
                            if (dif == 0) {
                                values[i] = 0;
                            } else {
                                values[i] = values[i] / dif;
                            }
                        }
                    } 

                    data.IntensityUnit = Properties.Settings.Default.PreferredRelativeUnit;

                    // special calculations if required
                    if (data.IntensityUnit == IntensityUnits.percent) {
                        for (int i = 0; i < len; i++) { values[i] = values[i] * 100; }
                    } else if (data.IntensityUnit == IntensityUnits.absoluteReflectance) {
                        for (int i = 0; i < len; i++) { values[i] = 1 - values[i]; }
                    } else if (data.IntensityUnit == IntensityUnits.absoluteReflectancePercent) {
                        for (int i = 0; i < len; i++) { values[i] = (1 - values[i]) * 100; }
                    } else if (data.IntensityUnit == IntensityUnits.extinction10) {
                        for (int i = 0; i < len; i++) { 
                            // Ratios of zero or below have no logarithm and are set to 0.
                            if (values[i] > 0) {
                                values[i] = -Math.Log10(values[i]); 
                            } else {
                                values[i] = 0;                            
                            }
                            // negative ext. allowed
                        }
                    } else if (data.IntensityUnit == IntensityUnits.extinctionE) {
                        for (int i = 0; i < len; i++) {
                            if (values[i] > 0) {
                                values[i] = -Math.Log(values[i]);
                            } else {
                                values[i] = 0;                            
                            }
                            // negative ext. allowed
                        }
                    }
                }
            }

            // Add spectrum to spectrum list, eventually with a changed wavelength scale
            AddSpectrumToList(data, currentDeviceLambdas);

            // The second-to-last item is the spectrum processed before this one.
            if (keepAllToolStripButton.Checked && uncheckPreviousSpectrum && dataSet.Count > 1) {
                dataSet.SetChecked(dataSet.Count - 2, false);
            }

            // Autosave spectrum if required.            
            if (autosaveSpectra) {
                try {
                    // Saves only the newest list item under a name with millisecond time stamp; on
                    // failure autosave is switched off and its menu unchecked, so the error is not
                    // shown again for each following spectrum.
                    dataSet.Save(Path.Combine(autosaveFolderPath, String.Format("Spectrum_{0:yyyy-MM-dd_HH-mm-ss-fff}.spz", DateTime.Now)), dataSet.Count - 1, Properties.Settings.Default.SaveZip);
                } catch (Exception ex) {
                    MessageBox.Show(ex.Message, "Cannot Autosave Spectrum", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    autosaveSpectra = false;
                    autosaveAllAcquiredSpectraMainMenu.Checked = false;
                }
            }

        }

        // Returns the unit which fits acquiredSpectrum.
        public IntensityUnits CurrentSpectrometerUnit {
            // Maps the device's processing flags to a unit: dark and sensitivity correction give
            // absolute irradiance, or irradiance when the device is not marked as irradiance
            // calibrated; dark correction alone gives counts per second, sensitivity alone bare
            // counts, neither processed counts. A plain spectrometer gives bare counts, and no
            // spectrometer gives intensity.
            get {
                if (Spectr == null) {
                    return IntensityUnits.intensity;
                }
                if (Spectr is CalibratedSpectrometer) {
                    if ((Spectr as CalibratedSpectrometer).ProcessingSteps.HasFlag(SpectrometerProcessing.DarkCorrection)) {
                        if ((Spectr as CalibratedSpectrometer).ProcessingSteps.HasFlag(SpectrometerProcessing.Sensitivity)) {
                            if (Properties.Settings.Default.DeviceIrradianceCalibrated) {
                                return IntensityUnits.absoluteIrradiance;
                            } else {
                                return IntensityUnits.irradiance;
                            }
                        } else {
                            return IntensityUnits.countsPerSecond;
                        }
                    } else {
                        if ((Spectr as CalibratedSpectrometer).ProcessingSteps.HasFlag(SpectrometerProcessing.Sensitivity)) {
                            return IntensityUnits.bareCounts;
                        } else {
                            return IntensityUnits.processedCounts;
                        }
                    }
                } else {
                    return IntensityUnits.bareCounts;
                }
            }
        }

        // Adds a spectrum to the list of spectra.
        // newlambdas has to be specified since the wavelength scale of the new spectrum may have changed.
        private void AddSpectrumToList(Spectrum spectrum, WavelengthData newlambdas) {
            // Check and init metadata

            if (dataSet.MetaData.CannotSkipUpdate) {
                // Metadata is filled only while CannotSkipUpdate is set and the flag is cleared
                // afterwards, so later spectra do not overwrite it.
                dataSet.MetaData.UserName = System.Windows.Forms.SystemInformation.UserName;
                dataSet.MetaData.LightSource = listPropertiesControl1.CurrentLightSource;
                if (Spectr != null) {
                    dataSet.MetaData.DeviceName = Spectr.ModelName;
                    dataSet.MetaData.DeviceManufacturer = Spectr.Manufacturer;
                    dataSet.MetaData.DeviceSerialNo = Spectr.SerialNo;
                }
                dataSet.MetaData.CannotSkipUpdate = false;
                dataSet.DoDataChanged(-1, false, true, false, true);
            }

            // A wavelength mismatch has three outcomes: a list holding only the current spectrum
            // takes the new scale silently; otherwise any answer other than No resamples all
            // spectra; No throws, so the spectrum is not added and the exception goes back to
            // ProcessData's caller.
            bool newSpectrumReplacesCurrentSpectrum = false;
            if (!dataSet.CheckLambdasBeforeAddItem(newlambdas)) {
                if ((dataSet.Count == 1) && dataSet.LastItemIsCurrentSpectrum) {
                    // don't need to ask user because there is only a single spectrum which can be replaced automatically                    
                    dataSet.Lambdas = newlambdas; // don't need to change checkedness or label
                    newSpectrumReplacesCurrentSpectrum = true;
                } else if (MessageBox.Show("The wavelengths of the new spectrum do not match the wavelength scale of the spectrum list." + Environment.NewLine +
                                           Environment.NewLine +
                                           "Do you want to change the wavelength scale of the list to match the new spectrum and interpolate all other spectra accordingly?",
                                           "Can't add spectrum unless wavelength scale is changed", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.No) {
                    // change wavelength scale by interpolating all existing spectra to match the new wavelength scale
                    // first, get the wavelength axis of the new spectrum
                    double[] newLambda = newlambdas.Lambda;
                    // Each existing spectrum is rebuilt on the new scale with its metadata and
                    // diagram colour copied and its values interpolated at each new wavelength.
                    int newLength = newlambdas.Length;
                    // go through all existing spectra
                    Spectrum oldSpectrum, newSpectrum;
                    for (int i = 0; i < dataSet.Count; i++) {
                        // get spectrum and create new spectrum with new wavelengths
                        oldSpectrum = dataSet.Items[i];
                        newSpectrum = new Spectrum(newlambdas);                        
                        // add metainformation
                        newSpectrum.Name = oldSpectrum.Name;
                        newSpectrum.Date = oldSpectrum.Date;
                        newSpectrum.ExposureTime = oldSpectrum.ExposureTime;
                        newSpectrum.Averaging = oldSpectrum.Averaging;
                        newSpectrum.IntensityUnit = oldSpectrum.IntensityUnit;
                        newSpectrum.CCDLoadLevel = oldSpectrum.CCDLoadLevel;
                        newSpectrum.Temperature = oldSpectrum.Temperature;
                        newSpectrum.DiagrColor = oldSpectrum.DiagrColor;
                        // interpolate (this is the actual conversion to a new wavelength scale!)
                        for (int j = 0; j < newLength; j++) {
                            newSpectrum.Value[j] = oldSpectrum.InterpolateValue(newLambda[j]);
                        }
                        // replace spectrum with new-wavelength spectrum
                        dataSet.Items[i] = newSpectrum;
                    }
                    // put the new-wavelength spectrum scale also into the spectra set
                    dataSet.Lambdas = newlambdas;
                    dataSet.DoDataChanged(-1, true, true, true, true); // don't keep anything checked because dataSet.Lambdas changed
                } else {
                    throw new Exception("Can't add spectrum because wavelengths are different.");
                }                
            }
            // With the replace flag set, the new spectrum takes the place of the single current
            // spectrum instead of being appended.
            dataSet.AddItem(spectrum, newSpectrumReplacesCurrentSpectrum);
        }

        private string StatusDisplay {
            get { return statusdisplaytext; }
            // The label is touched only when the text changes; Update repaints the status strip at
            // once, because the caller is busy on the UI thread.
            set {
                if (statusdisplaytext != value) {
                    statusdisplaytext = value;
                    if (value == "") {
                        AcquStatusLabel.Text = "";
                    } else {
                        AcquStatusLabel.Text = "Status: " + value;
                    }
                    statusStrip1.Update();
                }
            }
        }

        // This function sets the acquisition progress bar values depending on expousre time and elapsed time.
        private void UpdateAcquProgressBar() {
            // Total exposure is exposure time times averaging, compared with elapsed seconds;
            // example: 0.5 × 2 = 1 keeps the bar hidden, 0.5 × 4 = 2 shows it.
            float SpectExpTime = 0;
            if (AcquInProgress) {
                SpectExpTime = (Spectr.ExposureTime * Spectr.Averaging);
            }
            if (SpectExpTime > 1.1) { // visible
                AcquProgressBar.Visible = true;
                double elapsedSeconds = (DateTime.Now - ExpStartTime).TotalSeconds;
                // The fraction done in ten-thousandths, rounded: 0.5 s elapsed of 0.5 × 4 = 2 s
                // gives 2500. Past the end it stays at 10000.
                int PBVal = (int)((elapsedSeconds / SpectExpTime) * 10000.0 + 0.5);
                if (PBVal > 10000) { PBVal = 10000; }
                AcquProgressBar.Value = PBVal + 1; // increment to lowest possible value (10000) which is PBVal
                AcquProgressBar.Value = PBVal; // got desired value with real animation
                if ((SpectExpTime - elapsedSeconds) > 0.1) {
                    SkipNextTimerEvent = true; // if expousre not finished: prevent event from being called again immediately.
                }
            } else { // invisible
                AcquProgressBar.Visible = false;
            }
        }

        // This method checks the temperture of the spectrometer and the I/O pin configuration.
        private void CheckTemperatureAndStuff() {
            // Shows each warning at most once per flag: an I/O pin conflict when the trigger fires
            // at exposure end and a pin changes state during exposure, and a calibration
            // temperature warning for calibrated spectrometers with a thermometer.
            if (Spectr == null) { return; }
            if (!Spectr.IsOpen) { return; }

            // check io pins
            if (Properties.Settings.Default.WarnOutputDuringExposure && !UserWarnedAboutOutputDuringExposure) { // cornerstone
                if (Spectr.TriggerOption == SpectrometerTriggerOptions.trigger_out) {
                    // The first conflicting pin triggers the message and ends the search.
                    for (int pin = 0; pin < Spectr.NumIOPins; pin++) {
                        SpectrometerIOConfiguration cfg = Spectr.GetIOPinConfiguration(pin);
                        if (cfg == SpectrometerIOConfiguration.trigoutLow || cfg == SpectrometerIOConfiguration.trigoutRisingEdge || cfg == SpectrometerIOConfiguration.writeEndHigh) {                            
                            MessageBox.Show("Your spectrometer is set to trigger on the end of the exposure time period and the I/O pin " + pin.ToString() + " is set to change its state during exposure."+
                                " Since the trigger event occurs after the exposure period has started, this pin changes its state only after the trigger event occured and not at the start of the exposure period." +
                                System.Environment.NewLine + System.Environment.NewLine +"If you need accurate timing for this I/O pin, please change one of these settings in the 'Device Properties' window." +
                                System.Environment.NewLine + System.Environment.NewLine + "(You can turn this warning off permanently in the 'Options' window.)", "I/O pin configuration conflicts with trigger mode", 
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            UserWarnedAboutOutputDuringExposure = true;
                            break;
                        }
                    }
                }
            }

            // only check this if spectrometer has internal thermometer
            if (!Spectr.CanReadTemperature) { return; }
            if (!(Spectr is CalibratedSpectrometer)) { return; }
            if (!Properties.Settings.Default.WarnCCDTemperature) { return; }
            if (UserWarnedAboutTemperature) { return; }

            try {
                bool DevWL, DevNonLin, DevCCDDark, DevSens;
                // Each out flag is true when that calibration still matches the current
                // temperature; a false flag lists the calibration as affected.
                if (!(Spectr as CalibratedSpectrometer).CheckTemperature(out DevWL, out DevNonLin, out DevCCDDark, out DevSens)) {
                    string MsgString = "";
                    // When only the dark calibration is affected, a dedicated message recommends
                    // recalibrating the dark spectrum.
                    if (!DevCCDDark && DevWL && DevNonLin && DevSens) { // only CCD dark differs:
                        MsgString = "The temperature inside your spectrometer has changed since the dark spectrum was calibrated." +
                            "This may increase the amount of noise in your measurements.";
                        MsgString += System.Environment.NewLine + System.Environment.NewLine;
                        MsgString += "It is therefore recommended that you recalibrate the dark spectrum by choosing \'Calibrate Dark Spectrum...\' from the Tools menu.";
                    } else { // some or all calibrations are made at different temperature:
                        if (!DevWL) { MsgString += "- Wavelengths" + System.Environment.NewLine; }
                        if (!DevNonLin) { MsgString += "- Nonlinearity" + System.Environment.NewLine; }
                        if (!DevCCDDark) { MsgString += "- Dark Spectra" + System.Environment.NewLine; }
                        if (!DevSens) { MsgString += "- Spectral sensitivity and power" + System.Environment.NewLine; }
                        // The list of affected calibrations is collected first and then appended
                        // after the explanatory text.
                        MsgString = "The temperature inside your spectrometer has changed since it was calibrated. This may reduce the accuracy of your measurements." +
                            System.Environment.NewLine + System.Environment.NewLine +
                            "It is therefore recommended that you recalibrate your spectrometer. Detailed instructions can be found in the manual." +
                            System.Environment.NewLine + System.Environment.NewLine +
                            "Calibrations affected at the current temperature of " + Spectr.Temperature.ToString("0.0") + " °C are:" +
                            System.Environment.NewLine + MsgString;
                    }
                    MessageBox.Show(MsgString + System.Environment.NewLine + System.Environment.NewLine + "(You can turn this warning off permanently in the 'Options' window.)",
                        "Recalibration recommended due to temperature change", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The flag is set only when a warning was shown, so after an exception a later
                    // call checks the temperature again.
                    UserWarnedAboutTemperature = true;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Can't measure device temperature", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
    #endregion
    }
}
