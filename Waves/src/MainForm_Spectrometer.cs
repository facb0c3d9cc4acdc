/*
 * Manages the spectrometer connection for the main form: opening a device, noticing when it is
 * unplugged, closing it, and aligning controls and helper windows with whether a device is open.
 * InitializeDriver closes the previous driver, stores the new one in Spectr and opens it, offering
 * a firmware update when Open reports outdated firmware. It then warns about calibration load
 * errors or missing dark spectra. DriverChanged is the common refresh step after any of these
 * changes: it sets the acquisition state, enables menus, reloads exposure limits and the
 * wavelength scale, and passes Spectr to the open tool windows. Closing the form asks to save,
 * stores window placement and settings, disposes the tool windows and finally closes the driver.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

using RgbDriverKit;
using SpectrumKit;
using ScienceKit.Numbers;
using ScienceKit.Display;
using ScienceKit;
using DeviceSupport;
using System.Management;

namespace Waves
{
    /// <summary>
    /// Application main form.
    /// device handling
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// initialize spectrometer driver
        /// </summary>
        private void            InitializeDriver(Spectrometer NewSpectr)
        {
            // A device cannot be set up while an exposure runs. The current driver is left
            // untouched and no wait form is shown.
            if(AcquInProgress)
            {
                MessageBox.Show("Exposure is in progress.", "Can't initialize spectrometer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }            
            Cursor.Current = Cursors.WaitCursor;

            // The wait form is created before the try, so the catch can close it on every failure
            // path.
            InitWaitForm  pForm = new InitWaitForm();
            try
            {
                // Calling Update on the status strip paints the new status text immediately,
                // before the blocking open call below.
                this.DeviceStatusLabel.Text = "Initializing device ...";
                statusStrip1.Update();

                // The old driver is closed and cleared before the new one is stored. Spectr is
                // therefore null for a moment, and if a driver was open the controls show the
                // no-device state.
                CloseDriver();

                Spectr = NewSpectr;

                // A null device jumps to the outer catch, which reports "No device selected" and
                // leaves Spectr null.
                if(Spectr==null) throw(new Exception("No device selected"));

                // An information box is shown before opening for these three device types only.
                // Other types go straight to the wait form.
                if(  ( Spectr is OceanStsSpectrometer )   
                   | ( Spectr is OceanUsbSpectrometer )
                   | ( Spectr is AvantesSpectrometer )  )
                {
                    MessageBox.Show("Support for this spectrometer is currently experimental. It usually works fine, but may lead to unexpected results in some cases."
                        + Environment.NewLine + Environment.NewLine + "Bug reports are always appreciated at: support@spectro-vendor.example"
                        , "Experimental feature", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // show the wait form now
                pForm.Picture = DevicePropertiesForm.GetDevicePicture(Spectr);
                pForm.StatusText = "Initializing " + Spectr.ModelName + " ...";
                // Show followed by Update paints the non-modal wait form before Open blocks the UI
                // thread.
                pForm.Show();
                pForm.Update();

                try
                {
                    // Only FirmwareTooOldException is handled here. Any other exception from Open
                    // reaches the outer catch, which discards the driver.
                    Spectr.Open();
                }
                catch(FirmwareTooOldException fwe)
                {
                    // The wait form and cursor are reset first, so the question dialog is not
                    // hidden behind them.
                    pForm.Close();
                    Cursor.Current = Cursors.Default;

                    if(MessageBox.Show(fwe.Message + Environment.NewLine + Environment.NewLine
                                  + "Would you like to update the device firmware now?", "Device firmware out of date"
                                  , MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                    {
                        // The wizard may end up holding a different device object. In that case
                        // Spectr is replaced and DriverChanged runs, so the controls refer to the
                        // new object.
                        using(DeviceUpdateWizard dw = new DeviceUpdateWizard(Spectr, false))
                        {
                            this.DeviceStatusLabel.Text = "Updating firmware ...";
                            dw.ShowDialog();
					        
                            // update the driver pointer in case it has changed during the update
                            if (Spectr != dw.Device as Spectrometer)
                            {
                                Spectr = dw.Device as Spectrometer;
                                DriverChanged();
                            }
                        }
                        
                        // leave if Spectr is not open (i.e. a firmware update has been aborted on Spectr)
                        if (Spectr == null || !Spectr.IsOpen)
                        {
                            // This throw goes to the outer catch, which clears Spectr and shows
                            // this text as the error.
                            throw (new Exception("Please open the device again using the 'Device Setup' window."));
                        }
                    }
                    else
                    {
                        // Declining the update leaves no driver. The early return also skips the
                        // final DriverChanged and temperature check.
                        this.DeviceStatusLabel.Text = "Spectrometer not initialized";
                        Spectr = null;
                        return;
                    }
                }
				
				// init raw data mode
				if (Spectr is CalibratedSpectrometer)
                    (Spectr as CalibratedSpectrometer).RawData = this.readRawDataToolStripMenuItem.Checked;
                else
                    readRawDataToolStripMenuItem.Checked = false;

                // This is reached after a normal open, or after an update wizard has left an open
                // device in Spectr.
                this.DeviceStatusLabel.Text = "Found " + Spectr.DetailedDeviceName;

                // reset data calibration offset in case a new device has been connected
                if (Spectr is RgbSpectrometer || Spectr is Qstick)
                    Properties.Settings.Default.DataCalibrOffset = ApplyDataCalibrOffset;

                // Unlike the catch paths, a successful initialization closes the wait form here,
                // before any follow-up warnings.
                pForm.Close();
                Cursor.Current = Cursors.Default;


                // A calibration load error is reported for every calibrated device except
                // SpectronicDevicesBoard. The dark-spectrum reminder in the else branch applies
                // only to the listed types, and only when no load error was shown.
                if (    (Spectr is CalibratedSpectrometer) 
                     && (!(Spectr is SpectronicDevicesBoard))
					 && (((Spectr as CalibratedSpectrometer).CalibrationLoadError) != "" ) )
                {
                    MessageBox.Show("Can't load calibration data (" + (Spectr as CalibratedSpectrometer).CalibrationLoadError + ")."
                        + Environment.NewLine + Environment.NewLine
                        + "Please disconnect and reconnect the spectrometer. If the problem persists, please recalibrate wavelengths, nonlinearity, dark spectra and spectral sensitivity.", "Default calibration loaded", MessageBoxButtons.OK, MessageBoxIcon.Error);

                }
                else if(    ( Spectr is OceanStsSpectrometer )   
                       | ( Spectr is OceanUsbSpectrometer )
                       | ( Spectr is AvantesSpectrometer )
                       | ( Spectr is Tec5Spectrometer )
                       | ( Spectr is SpectronicDevicesBoard )
                       | ( Spectr is VersaPicBoard )  )
                {
                    // An empty DarkSpecTimes array triggers the reminder. Devices that already
                    // report dark spectrum times get no message.
                    if((Spectr as CalibratedSpectrometer).DarkSpecTimes.Length == 0)
                    {
                        MessageBox.Show("In order to minimize noise, please take a series of dark spectra by choosing 'Calibrate Dark Spectra' from the Calibration menu."
                            + Environment.NewLine + Environment.NewLine +
                            "You only have to do this once (unless the temperature changes). Dark spectra are saved on your computer and used for all future measurements with this device.", "No dark spectra taken yet", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure discards the driver and resets the status text. The return skips
                // DriverChanged and the temperature check, so controls keep whatever state
                // CloseDriver last set.
                pForm.Close();
                Cursor.Current = Cursors.Default;
                
                this.DeviceStatusLabel.Text = "Spectrometer not initialized";
                Spectr = null;
                MessageBox.Show(ex.Message, "Can't initialize spectrometer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Controls are refreshed only after a successful initialization, and the temperature
            // check follows the refresh.
            DriverChanged();

            CheckTemperatureAndStuff();
        }

        /// <summary>
        /// Watches device-change window messages to detect when the open spectrometer is unplugged.
        /// Every message, handled or not, is still passed on to base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if(m.Msg==WM_DEVICECHANGE)
            {
                // WParam carries the change type, and only removal-complete events are acted on.
                int DevType = (int)m.WParam;        // WPARAM  wParam  // change type
                if(DevType==DeviceNotification.DBT_DEVICEREMOVECOMPLETE)
                {
                    // The spectrometer check is skipped during an acquisition and when no device
                    // is open.
                    if((Spectr!= null) && (Spectr.IsOpen) && !AcquInProgress)
                    {
                        bool deviceRemoved = false;
                        // RgbSpectrometer and Qstick are matched by comparing the removed device's
                        // path with their own, ignoring case. Other device types decide through
                        // CheckDeviceRemoved.
                        if(Spectr is RgbSpectrometer)
                        {
                            deviceRemoved = string.Compare(DeviceNotification.GetDevicePath(m), (Spectr as RgbSpectrometer).DevicePath, true) == 0;
                        }
                        else if(Spectr is Qstick)
                        {
                            deviceRemoved = string.Compare(DeviceNotification.GetDevicePath(m), (Spectr as Qstick).DevicePath, true) == 0;
                        }
                        else
                        {
                            deviceRemoved = Spectr.CheckDeviceRemoved();
                        }

                        if (deviceRemoved == true)
                        {
                            DeviceStatusLabel.Text = "Spectrometer was removed";
                            // The driver is closed but Spectr keeps its reference. DriverChanged
                            // still treats it as no device, because it requires IsOpen.
                            Spectr.Close();

                            DriverChanged();
                        }
                    }
                    // The light source and noise analysis windows are told of every removal event,
                    // whatever the spectrometer state, so they can run their own removal checks.
                    if(lightSourceControl != null)
                        lightSourceControl.CheckDeviceRemoved();

                    if(noiseAnalysis != null)
                        noiseAnalysis.CheckDeviceRemoved();
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// free spectrometer resources
        /// </summary>
        private void CloseDriver()
        {
            // Does nothing when no driver is set. Otherwise it closes the driver, clears Spectr
            // and refreshes the controls through DriverChanged.
            if(this.Spectr != null)
            {
                Spectr.Close();

                DeviceStatusLabel.Text = "Spectrometer not initialized";
                Spectr = null;

                DriverChanged();
            }
        }

        /// <summary>
        /// be sure to deinit
        /// </summary>
        private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // ask user to save spectra if data was changed
            if (AskSaveModifiedData())
            {
                // Cancelling stops the form from closing, yet the window placement below is still
                // written to the settings.
                e.Cancel = true;
            }

            // save window position as default setting
            Properties.Settings.Default.WindowState = WindowState;
            // When maximized or minimized, RestoreBounds supplies the normal-state size and
            // location, so those values are stored instead of the current bounds.
            if (WindowState == FormWindowState.Normal)
            {
                Properties.Settings.Default.WindowSize = Size;
                Properties.Settings.Default.WindowLocation = Location;
            }
            else
            {
                Properties.Settings.Default.WindowSize = RestoreBounds.Size;
                Properties.Settings.Default.WindowLocation = RestoreBounds.Location;
            }
        }

        /// <summary>
        /// ask user to save spectra if data was changed
        /// </summary>
        /// <returns>true if closing shall be canceled</returns>
        private bool AskSaveModifiedData()
        {
            // ask user only in case of multiple temporary items
            // in case of one single temp item, it is no problem to lose it
            // because it is regarded as an empty spectrum list
            if (dataSet.Modified && Properties.Settings.Default.WarnDeletingUnsaved
                && (dataSet.Count != 1 || !dataSet.LastItemIsCurrentSpectrum))
            {
                // A prompt appears only if the data is modified, the warning setting is on, and
                // the list is not a single live current spectrum. For example, one live
                // measurement gives no prompt, while two items or one kept spectrum do.
                string filename;
                // The question names the target file when the list already has one.
                if(dataSet.Filename == "")filename = "Do you want to save the modified spectrum data?";
                else filename = "Do you want to save the modified spectrum data to " + Environment.NewLine + dataSet.Filename + " ?";
                switch (MessageBox.Show(filename + ""
                    , "Closing Waves", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                {
                    // Yes runs the normal save command, which may open a save-as dialog. If
                    // Modified is still set afterwards, the save is treated as cancelled or
                    // failed, and true tells the caller to stop.
                    case DialogResult.Yes:
                        // save spectrum data
                        saveAllSpectraMainMenu_Click(this, EventArgs.Empty);
                        // was saving canceled?
                        if (dataSet.Modified)
                        {
                            return true;
                        }
                        break;
                    // No discards the changes and lets the caller continue.
                    case DialogResult.No:
                        break;
                    // Cancel, or closing the box, returns true so the caller abandons its action.
                    default:
                        return true;
                }
            }
            // False is also returned when no prompt was needed at all.
            return false;
        }

        /// <summary>
        /// save settings
        /// </summary>
        private void MainForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e) 
        {
            // save list of recent spectra files
            SaveRecentFiles();

            // save current exposure mode as default
            Properties.Settings.Default.LastExposureMode = ExpModeComboBox.SelectedIndex;

            // save peak display options
            Properties.Settings.Default.LastDisplayPeaks = displaySpectrum1.showPeaksCheckBox.Checked;
            // The peak width and smoothing display choices are saved together with the peak
            // checkbox. The smoothing value is stored as an int.
            Properties.Settings.Default.LastDisplayPeakWidths = displaySpectrum1.showPeakWidthsCheckBox.Checked;
            Properties.Settings.Default.LastDisplaySmoothing = (int)displaySpectrum1.SmoothingNumericUpDown.Value;

            // save default settings
            try
            {
                // This line writes every setting changed above and elsewhere in the session,
                // including the window placement from FormClosing.
                Properties.Settings.Default.Save();
            }
            catch
            {
                // can happen in case of missing file permissions -> ignore
            }

            // Windows that drive their own hardware close their drivers before being disposed.
            if (climateChangeForm != null)
            {
                climateChangeForm.CloseDriver();
                climateChangeForm.Dispose();
            }
		
            if(laserControlForm != null)
            {
                laserControlForm.CloseDriver();
                laserControlForm.Dispose();
            }

            if(lightSourceControl != null)
            {
                lightSourceControl.CloseDriver();
                lightSourceControl.Dispose();
            }

            if(noiseAnalysis != null)
            {
                noiseAnalysis.CloseDriver();
                noiseAnalysis.Dispose();
            }

            // The remaining tool windows are disposed only if they were ever created.
            if (displayFWHM != null)
            {
                displayFWHM.Dispose();
            }

            if (peakShapeDiagram != null)
            {
                peakShapeDiagram.Dispose();
            }

            if (peakHeightTool != null)
            {
                peakHeightTool.Dispose();
            }

            if (colorimetryDetails != null)
            {
                colorimetryDetails.Dispose();
            }

            if (displayHistory != null)
            {
                displayHistory.Dispose();
            }

            if (peakSliders != null)
            {
                peakSliders.Dispose();
            }

            if (histogramForm != null)
            {
                histogramForm.Dispose();
            }

            if (auxInterfaceForm != null)
            {
                auxInterfaceForm.Dispose();
            }

            if (evaluationPluginForm != null)
            {
                evaluationPluginForm.Dispose();
            }

            if (measurementPluginForm != null)
            {
                measurementPluginForm.Dispose();
            }

            if (customLightSourceControl != null)
            {
                customLightSourceControl.Dispose();
            }
            
            // close driver
            CloseDriver();

            // The device notification object is disposed last, after the spectrometer driver has
            // been closed.
            deviceNotification.Dispose();
        }

        /// <summary>
        /// one unexpected exception ended in this function -> save the spectra data
        /// </summary>
        public void Application_ThreadException(object sender,
                System.Threading.ThreadExceptionEventArgs e) 
        {
            // This stays empty when the list holds no spectra, so the error message then contains
            // no save note.
            string savefiledesc = "";

            if(dataSet.Count>0)
            {
                try
                {
                    // extract filename for saving on desktop
                    string savefilename = Path.GetFileNameWithoutExtension(dataSet.Filename);
                    // An unnamed list is saved as "SpectrumData_recovered.spz". A list whose
                    // Filename is "run1.spz" becomes "run1_recovered.spz".
                    if(savefilename == "")
                        savefilename = "SpectrumData";
                    savefilename += "_recovered.spz";
                    
                    // save to desktop
                    dataSet.SaveSet(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), savefilename), false);
                    
                    // notify user that the file has been saved.
                    savefiledesc = "Your spectrum data was saved to the desktop as:" + Environment.NewLine + 
                        "\"" + savefilename + "\"";
                }
                catch(Exception saveexc)
                {
                    // A failed recovery save does not stop the error report. Its reason is
                    // appended to the message instead.
                    savefiledesc = "In addition, an attempt to save your spectrum data failed:"
                        + Environment.NewLine + saveexc.Message;
                }
            }

            // Quitting is offered, not forced. Answering No keeps the application running.
            if(MessageBox.Show("An unexpected error occurred:" + Environment.NewLine 
                + e.Exception.Message + Environment.NewLine + Environment.NewLine
                + savefiledesc + Environment.NewLine + Environment.NewLine
                + "If you receive this message repeatedly, please report it to:" + Environment.NewLine
                + "support@spectro-vendor.example" + Environment.NewLine + Environment.NewLine
                + "The application may be in an unstable state now. It is therefore recommended to quit and restart the application. Do you wish to quit the application now?",
                "Unexpected error", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
            {
                Application.Exit();                
            }
        }
       
        /// <summary>
        /// device has been changed
        /// </summary>
        private void DriverChanged()
        {
            // The whole refresh sits in one try, so a failing device property yields a single
            // error box. Any steps after the one that threw are then skipped.
            try
            {
            // A device counts as open only if it is assigned and IsOpen. A closed but still
            // assigned driver is handled like no driver.
            bool deviceOpen = Spectr != null && Spectr.IsOpen;

            if(deviceOpen)
            {
                ConnectButton.Image = Properties.Resources.DisconnectButton;
                ConnectButton.Text = "Close " + Spectr.ModelName;                                                  
            }
            else
            {
                ConnectButton.Image = Properties.Resources.ConnectButton;
                ConnectButton.Text = "Open Device";
            }

            closeDeviceMainMenu.Enabled = deviceOpen;
            
            calibrateSensitivityMainMenu.Enabled = deviceOpen;
            calibratePowerMainMenu.Enabled = deviceOpen;
            CalibrateNonlinearityMainMenu.Enabled = deviceOpen;
            photonTransferCurveMainMenu.Enabled = deviceOpen;
            climateChangeMainMenu.Enabled = deviceOpen;
            laserControlMainMenu.Enabled = deviceOpen;
            noiseAnalysisMainMenu.Enabled = deviceOpen;
            LoadDarkSpectraMainMenu.Enabled = deviceOpen;
            addSensitivitySmoothingToSpectrumListMainMenu.Enabled = deviceOpen;
            AddSensitivityToSpectrumMainMenu.Enabled = deviceOpen;
            measureExposureTimeSeriesToolStripMenuItem.Enabled = deviceOpen;
            selectProcessingStepsMainMenu.Enabled = deviceOpen;
            showDevicePropertiesToolStripMenuItem.Enabled = deviceOpen;            

            // Some commands also depend on the device's type or on an interface it implements.
            UserDataMainMenu.Enabled = deviceOpen && Spectr is CalibratedSpectrometer;
            LoadSensitivityFileMainMenu.Enabled = deviceOpen && Spectr is CalibratedSpectrometer;

            setWavelengthRangeMainMenu.Enabled = deviceOpen && Spectr is ScanningSpectrometer;
            customConfigurationMainMenu.Enabled = deviceOpen;
            temperatureControlMainMenu.Enabled = deviceOpen && Spectr is ITemperatureControlled;

            if(deviceOpen)
            {
                // Idle marks the device ready for acquisition, while NoDriver marks that no open
                // device is present.
                AcquState = AcquisitionState.Idle;
                // Exposure limits and a fresh wavelength scale are read only from an open device.
                // Passing true makes WavelengthCalibrationChanged build a new scale object.
                ExposureLimitsChanged();
                WavelengthCalibrationChanged(true);
                // The averaging box gets the device maximum, and Evaluate is called after the
                // limit is changed.
                this.TempAvgToolStripBox.Maximum = Spectr.MaxAveraging;
                this.TempAvgToolStripBox.Evaluate();
            }
            else
            {
                AcquState = AcquisitionState.NoDriver;
            }

            // These updates run for both open and closed devices, after AcquState has been set.
            UpdateExposureControls();
            UpdateExpTimeDisplay();
            UpdateTempAvgDisplay();

            // force the software to notice that device properties may have changed
            // (must be refreshed even if device properties haven't changed)
            if (dataSet.MetaData != null)
                dataSet.MetaData.CannotSkipUpdate = true;

            // enable calibration control
            this.CalibrMeasToolStripButton.Enabled
                = Spectr is CalibratedSpectrometer && Spectr.IsOpen
                    && (Spectr as CalibratedSpectrometer).CanUseSensitivityCalibration;

            // uncheck button if it is disabled
            if (!CalibrMeasToolStripButton.Enabled)
            {
                // A disabled calibration button is also unchecked. When enabled, it mirrors the
                // device's UseSensitivityCalibration setting.
                CalibrMeasToolStripButton.Checked = false;
            }
            else
            {
                CalibrMeasToolStripButton.Checked = (Spectr as CalibratedSpectrometer).UseSensitivityCalibration;
            }

            SpectraTakenSinceExposureChange = 0;   // CCD size doesen't change

            // Existing tool windows receive the current reference, which may be null or a closed
            // driver.
            if(noiseAnalysis != null)
                noiseAnalysis.Spectr = Spectr;               

            if(auxInterfaceForm != null)
                auxInterfaceForm.Spectr = Spectr;

            if(climateChangeForm != null)
                climateChangeForm.Spectrometer = Spectr;

            // update pin state buttons
            for(int pincount = 0; pincount < MaxNumIOPins; pincount++)
                pinStateButtons[pincount].Visible
                    = Spectr != null && Spectr.IsOpen && pincount < Spectr.NumIOPins 
                    && Properties.Settings.Default.ShowPinStateButtons;

            // Visibility is set before UpdatePinStateButtons runs. Buttons beyond the device's
            // NumIOPins, or all of them when the setting is off, stay hidden.
            UpdatePinStateButtons();

            // disable the timer if no iopins are supported
            PinStateButtonUpdateTimer.Enabled = Spectr != null && Spectr.IsOpen
                       && Spectr.NumIOPins > 0 && Properties.Settings.Default.ShowPinStateButtons;

            // The reference spectrum reminder is shown only when a device is open.
            if(deviceOpen)
                this.RemindTakeBackRefSpectrum();
			
			if(customLightSourceControl != null)
			    customLightSourceControl.Spectr = Spectr;

            // Measurement and evaluation plugins are refreshed last, after every other control
            // reflects the new driver.
            UpdateCustomEvaluationUserData();
            UpdateCustomMeasurementSpectrometer();
            }
            catch(Exception driverex)
            {
                // The exception message is followed by a hint about device settings, and the
                // application keeps running.
                MessageBox.Show(driverex.Message + Environment.NewLine + Environment.NewLine
                    + "This may indicate a problem with the device settings. Please contact customer support.", "Device Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }               
        }

        /// <summary>
        /// the exposure limits of the driver have changed
        /// </summary>
        private void ExposureLimitsChanged()
        {
            // The three time boxes get the device limits multiplied by TimeUnitFactor. For
            // example, a factor of 1000 with limits 0.001 and 10 gives a range of 1 to 10000.
            ExpTimeTextBox.Minimum = Spectr.MinExposureTime * Properties.Settings.Default.TimeUnitFactor;
            ExpTimeTextBox.Maximum = Spectr.MaxExposureTime * Properties.Settings.Default.TimeUnitFactor;

            TotalTimeTextBox.Minimum = Spectr.MinExposureTime * Properties.Settings.Default.TimeUnitFactor;
            TotalTimeTextBox.Maximum = Spectr.MaxExposureTime * Properties.Settings.Default.TimeUnitFactor;

            MaxTimeTextBox.Minimum = Spectr.MinExposureTime * Properties.Settings.Default.TimeUnitFactor;
            MaxTimeTextBox.Maximum = Spectr.MaxExposureTime * Properties.Settings.Default.TimeUnitFactor;

            // Only ExpTimeTextBox is evaluated again after its limits change.
            ExpTimeTextBox.Evaluate();
        }

        /// <summary>
        /// at startup and when wavelength calibration has changed
        /// </summary>
        /// <param name="CreateNewInstance">throw away old lambda scale data instead of reading calibration to current one (does not update peak type vector)</param>
        private void WavelengthCalibrationChanged(bool CreateNewInstance)
        {
            // Without an open device this does nothing, and currentDeviceLambdas keeps its
            // previous value.
            if(Spectr != null && Spectr.IsOpen)
            {
                // reset lambda scale only in case of creating a new instance
                if(CreateNewInstance || currentDeviceLambdas == null)
                    currentDeviceLambdas = new WavelengthData(Spectr.PixelCount);
                
                // read wavelenghts from spectrometer
                currentDeviceLambdas.Lambda = Spectr.GetWavelengths();

                // update FWHMs for new device
                currentDeviceLambdas.CalcNewValues();

                // do not change scale and peak data for spectra, since they can set an own lamda vector
            }
        }

    }
}
