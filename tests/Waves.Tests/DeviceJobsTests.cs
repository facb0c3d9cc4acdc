/*
 * Runs the main window's acquisition and device jobs end to end on the simulated spectrometer and
 * laser. Private fields and methods are read, set and called by name through the static harness.
 * Each test starts a window, clicks a menu item or button, answers the dialogs that come up with a
 * handler passed along with the action, and then checks the spectra in the window's data set or
 * the state of the device. Shoot waits for a finished new spectrum, so tests can chain single
 * runs. Dispose puts back the shared laser and the calibration file that jobs write to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RgbDriverKit;
using ScienceKit;
using SpectrumKit;
using Xunit;
using static Waves.Tests.MainFormHarness;

namespace Waves.Tests
{
    /// <summary>
    /// Acquisition and device jobs of the main window, run on the simulated spectrometer and laser.
    /// </summary>
    public class DeviceJobsTests : IDisposable
    {
        /// <summary>
        /// Calibration data file of the simulated spectrometer, which some jobs, such as loading
        /// user data, save into.
        /// </summary>
        private static readonly string CalibrationFile = Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "Calibration-Simulated spectrometer1.dat");
        /// <summary>
        /// Read when each test instance is built, before any job runs, so Dispose can write the
        /// same bytes back; null means no file existed, and Dispose then deletes whatever a job
        /// wrote.
        /// </summary>
        private readonly byte[] userCalibration = File.Exists(CalibrationFile) ? File.ReadAllBytes(CalibrationFile) : null;
        /// <summary>Light for the simulated spectrometer, which sees every open simulated laser.</summary>
        private readonly SimulatedLaser laser = new SimulatedLaser();

        /// <summary>Switches the laser off and restores the user calibration that a job saved.</summary>
        public void Dispose()
        {
            // Closing the laser keeps its light out of spectra acquired afterwards.
            laser.Close();
            if (userCalibration != null)
                File.WriteAllBytes(CalibrationFile, userCalibration);
            else
                File.Delete(CalibrationFile);
        }

        /// <summary>
        /// The window's private data set, where every acquired spectrum is appended; tests read
        /// Count, LastItem and Items from it.
        /// </summary>
        private static SpectraSet Data(MainForm form)
        {
            return Field<SpectraSet>(form, "dataSet");
        }

        /// <summary>
        /// The window's private driver, used to change processing steps, calibration and settings
        /// without going through the UI.
        /// </summary>
        private static CalibratedSpectrometer Device(MainForm form)
        {
            return Field<CalibratedSpectrometer>(form, "Spectr");
        }

        private static Spectrum Shoot(MainForm form)
        {
            SpectraSet data = Data(form);
            // Taken before the click, so the wait accepts only a spectrum dated at or after it,
            // not one left from an earlier run.
            DateTime start = DateTime.Now;
            Click(form, "runOnceButton");
            // Pumps messages until the set holds a spectrum, the last one is new and the window's
            // AcquInProgress property reads false, so the returned spectrum is complete; the
            // assert fails if the wait gives up.
            Assert.True(PumpUntil(() => data.Count > 0 && data.LastItem.Date >= start
                && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            return data.LastItem;
        }

        /// <summary>Runs act on the dialog once it is up, outside the timer that found it.</summary>
        private static Func<Form, bool> On<T>(Action<T> act) where T : Form
        {
            // The handler claims only forms of type T. It queues the action with BeginInvoke, so
            // the action runs on the dialog's own message loop after the handler has returned, and
            // can press buttons and close the dialog from there.
            return f =>
            {
                // Other forms are declined and left for the caller's check.
                if (!(f is T)) return false;
                f.BeginInvoke(new Action(() => act((T)f)));
                return true;
            };
        }

        /// <summary>Picks the simulated device in a device selection dialog.</summary>
        private static bool PickSimulated(Form f)
        {
            if (!(f is DeviceSelectForm)) return false;
            ListBox list = Field<ListBox>(f, "PortListBox");
            // Selects the first entry that starts with the prefix; with no match FindIndex gives
            // -1, which clears the selection.
            list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("Simulat"));
            // Setting DialogResult on a modal form closes it with that result.
            f.DialogResult = DialogResult.OK;
            return true;
        }

        /// <summary>Clicks OK of a background/reference dialog once its spectrum is taken.</summary>
        private static bool TakeBackRef(Form f)
        {
            if (!(f is TakeBackRefSpectrum)) return false;
            Button ok = Field<Button>(f, "okButton");
            // OK becomes enabled only once the dialog has its spectrum, so the click waits for
            // EnabledChanged and is queued out of the event handler.
            ok.EnabledChanged += (s, e) => { if (ok.Enabled) f.BeginInvoke(new Action(ok.PerformClick)); };
            // Covers a dialog whose OK is already enabled when it is found, since no
            // EnabledChanged would follow.
            if (ok.Enabled) f.BeginInvoke(new Action(ok.PerformClick));
            return true;
        }

        [Fact]
        public void AutosaveWritesEveryAcquiredSpectrumToTheChosenFolder()
        {
            // A unique folder per run, so files left by other runs can't be counted.
            string dir = Path.Combine(Path.GetTempPath(), "autosave" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (MainForm form = Start())
            {
                // The folder dialog starts in the folder chosen before; OK keeps it.
                form.GetType().GetField("autosaveFolderPath", Members).SetValue(form, dir);
                // The folder browser is found by its title and confirmed with its OK button; since
                // it opens in the preset folder, that folder becomes the autosave target, and no
                // other dialog may appear.
                Assert.Empty(WithDialogs(f =>
                {
                    if (f.Text != "Browse For Folder") return false;
                    f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                    return true;
                }, () => Click(form, "autosaveAllAcquiredSpectraMainMenu")));
                // Two single runs must give two files in the folder, each holding a set with
                // exactly one spectrum.
                Shoot(form);
                Shoot(form);
                string[] files = Directory.GetFiles(dir, "Spectrum_*.spz");
                Assert.Equal(2, files.Length);
                SpectraSet saved = new SpectraSet();
                saved.LoadSet(files[0]);
                Assert.Equal(1, saved.Count);

                // A folder that has gone switches autosave off after one message.
                Directory.Delete(dir, true);
                // With the folder deleted, the next save fails, and the only dialog listed is the
                // error message.
                Assert.Equal(new[] { "MessageBoxForm: Cannot Autosave Spectrum OK" }, WithDialogs(f => false, () => Shoot(form)));
                Assert.False(Field<ToolStripMenuItem>(form, "autosaveAllAcquiredSpectraMainMenu").Checked);
                form.Close();
            }
        }

        [Fact]
        public void BackgroundAndReferenceGiveTheRatioInThePreferredUnit()
        {
            // Kept so the user setting can be put back after the test changes it.
            IntensityUnits oldUnit = Properties.Settings.Default.PreferredRelativeUnit;
            // Opened but not enabled, so the background below is taken without laser light.
            laser.Open();
            using (MainForm form = Start())
            {
                Assert.Empty(WithDialogs(TakeBackRef, () => Click(form, "TakeBackSpecButton")));
                Click(form, "UseBackSpecToolStripButton");
                // The reference is taken with the laser at power 20.
                laser.OutputPower = 20;
                laser.Enabled = true;
                Assert.Empty(WithDialogs(TakeBackRef, () => Click(form, "TakeRefSpecButton")));
                Click(form, "UseRefSpecToolStripButton");
                // At power 10 the sample gets about half the reference light, so at 532 the
                // percent value should be near 50.
                laser.OutputPower = 10;
                Properties.Settings.Default.PreferredRelativeUnit = IntensityUnits.percent;
                Spectrum percent = Shoot(form);
                Assert.Equal(IntensityUnits.percent, percent.IntensityUnit);
                Assert.InRange(percent.InterpolateValue(532), 45, 55);
                Properties.Settings.Default.PreferredRelativeUnit = IntensityUnits.extinction10;
                // The same ratio as extinction: -log10(0.5) ≈ 0.30, accepted between 0.26 and
                // 0.34.
                Assert.InRange(Shoot(form).InterpolateValue(532), 0.26, 0.34);

                // A reference taken in another unit is refused.
                Device(form).ProcessingSteps &= ~SpectrometerProcessing.SubtractDark;
                List<string> refused = WithDialogs(f => false, () => Shoot(form));
                Assert.Contains(refused, s => s.StartsWith("MessageBoxForm: Can't use reference spectrum"));
                Assert.False(Field<ToolStripButton>(form, "UseRefSpecToolStripButton").Enabled);
                form.Close();
            }
            Properties.Settings.Default.PreferredRelativeUnit = oldUnit;
        }

        [Fact]
        public void BackgroundNeedsNormalizedValues()
        {
            using (MainForm form = Start())
            {
                // Without exposure-time normalization the window refuses to take a background,
                // shows a message and leaves the use-background button disabled.
                Device(form).ProcessingSteps &= ~SpectrometerProcessing.NormalizeExposureTime;
                List<string> refused = WithDialogs(f => false, () => Click(form, "TakeBackSpecButton"));
                Assert.Contains(refused, s => s.StartsWith("MessageBoxForm: Can't take background spectrum"));
                Assert.False(Field<ToolStripButton>(form, "UseBackSpecToolStripButton").Enabled);
                form.Close();
            }
        }

        [Fact]
        public void ReferenceIsDividedByTheReferenceSampleSpectrum()
        {
            using (MainForm form = Start())
            {
                // The shot spectrum is set to 4 at every pixel and saved as the reference sample
                // file, so the stored reference should be the raw reference divided by 4.
                Spectrum sample = Shoot(form);
                for (int i = 0; i < sample.Length; i++)
                    sample.Value[i] = 4;
                string file = Path.Combine(Path.GetTempPath(), "ReferenceSample" + Guid.NewGuid().ToString("N") + ".spz");
                Data(form).Save(file, 0, false);
                Properties.Settings.Default.ReferenceSampeSpectrumFile = file;
                Properties.Settings.Default.UseReferenceSampleSpectrum = true;
                Form dialog = null;
                // The handler also keeps the dialog, so its raw spectrum can still be read after
                // it has closed.
                Assert.Empty(WithDialogs(f => TakeBackRef(dialog = f), () => Click(form, "TakeRefSpecButton")));
                // Switched off right away, so the setting doesn't carry into other tests.
                Properties.Settings.Default.UseReferenceSampleSpectrum = false;
                // Example: a raw reference value of 1000 counts must be stored as 250 in the
                // window's referenceSpectrum.
                Assert.Equal(Field<double[]>(dialog, "originalSpectrum").Select(v => v / 4), Field<double[]>(form, "referenceSpectrum"));
                form.Close();
                File.Delete(file);
            }
        }

        [Fact]
        public void SensitivityCalibratedMeasurementGivesIrradiance()
        {
            using (MainForm form = Start())
            {
                // A sensitivity factor of 2 for every pixel.
                Device(form).SensitivityCalibration = Enumerable.Repeat(2f, Device(form).PixelCount).ToArray();
                // Called by name so the window takes up the new calibration before the
                // calibrated-measurement button is clicked.
                Call(form, "DriverChanged");
                Click(form, "CalibrMeasToolStripButton");
                Assert.True(Device(form).UseSensitivityCalibration);
                Spectrum calibrated = Shoot(form);
                Assert.Equal(IntensityUnits.irradiance, calibrated.IntensityUnit);
                // The second click switches calibration off again, so the next spectrum comes in
                // counts per second.
                Click(form, "CalibrMeasToolStripButton");
                Spectrum counts = Shoot(form);
                Assert.Equal(IntensityUnits.countsPerSecond, counts.IntensityUnit);
                // The calibrated value should be about the counts per second divided by the factor
                // 2, so the ratio at 546 is near 0.5.
                Assert.InRange(calibrated.InterpolateValue(546) / counts.InterpolateValue(546), 0.4, 0.6);
                form.Close();
            }
        }

        [Fact]
        public void ExposureTimeSeriesKeepsOneSpectrumPerTimeAndRefusesBadEntries()
        {
            using (MainForm form = Start())
            {
                List<string> shown = WithDialogs(On<MeasurementSeriesForm>(f =>
                {
                    // An entry that isn't a number must give exactly one invalid exposure time
                    // message and add no spectra.
                    Field<TextBox>(f, "ExpTimesTextBox").Text = "5 abc";
                    Field<Button>(f, "GoButton").PerformClick();
                    // Times are entered in milliseconds: 5 and 20 give spectra named t = 5 ms and
                    // t = 20 ms, the last with an exposure time of 0.02 s.
                    Field<TextBox>(f, "ExpTimesTextBox").Text = "5 20";
                    Field<Button>(f, "GoButton").PerformClick();
                    f.Close();
                }), () => Click(form, "measureExposureTimeSeriesToolStripMenuItem"));
                Assert.Equal(new[] { "MessageBoxForm: Invalid exposure time OK" }, shown);
                Assert.Equal(new[] { "t = 5 ms", "t = 20 ms" }, Data(form).Items.Select(s => s.Name));
                Assert.Equal(0.02f, Data(form).LastItem.ExposureTime);
                form.Close();
            }
        }

        [Fact]
        public void FastSeriesAndTemporalNoiseAddTheirSpectra()
        {
            using (MainForm form = Start())
            {
                // Kept to check that the series puts the window's exposure time back once it is
                // done.
                float exposureTime = Device(form).ExposureTime;
                Assert.Empty(WithDialogs(On<FastSpectrumSeriesForm>(f =>
                {
                    // Three spectra at 2 ms, each stored with an exposure time of 0.002 s.
                    Field<NumericUpDown>(f, "NumSpectraNumericUpDown").Value = 3;
                    Field<FloatTextBox>(f, "ExpTimeTextBox").Value = 2;
                    Field<Button>(f, "GoButton").PerformClick();
                    f.Close();
                }), () => Click(form, "fastSpectrumSeriesMainMenu")));
                Assert.Equal(new[] { "Spectrum 1", "Spectrum 2", "Spectrum 3" }, Data(form).Items.Select(s => s.Name));
                Assert.All(Data(form).Items, s => Assert.Equal(0.002f, s.ExposureTime));
                Assert.Equal(exposureTime, Device(form).ExposureTime);

                // The temporal noise job appends an average and a standard deviation after the
                // three series spectra, at indices 3 and 4.
                Click(form, "measureTemporalNoiseMainMenu");
                Spectrum average = Data(form).Items[3], deviation = Data(form).Items[4];
                Assert.Equal("Average value", average.Name);
                Assert.Equal("Standard deviation", deviation.Name);
                // Shot noise: the deviation grows with the square root of the signal.
                double a = average.InterpolateValue(546), d = deviation.InterpolateValue(546);
                // With a in counts per second, a·t counts have noise √(a·t), which is √(a/t) in
                // counts per second; for example a = 10000 at t = 0.01 gives 1000, accepted
                // between 500 and 2000.
                Assert.InRange(d, 0.5 * Math.Sqrt(a / exposureTime), 2 * Math.Sqrt(a / exposureTime));
                form.Close();
            }
        }

        [Fact]
        public void DevicePropertiesConfigurationAndProcessingSteps()
        {
            using (MainForm form = Start())
            {
                string[] properties = null;
                Assert.Empty(WithDialogs(f =>
                {
                    if (!(f is DevicePropertiesForm)) return false;
                    // Each row is read as its name and first sub-item, for example "Pixels: 2048".
                    properties = Field<ListView>(f, "propertiesListView").Items.Cast<ListViewItem>().Select(i => i.Text + ": " + i.SubItems[1].Text).ToArray();
                    f.Close();
                    return true;
                }, () => Click(form, "showDevicePropertiesToolStripMenuItem")));
                Assert.Contains("Serial number: 1", properties);
                Assert.Contains("Pixels: 2048", properties);

                CalibratedSpectrometer device = Device(form);
                // The wavelength coefficients are overwritten so that restoring the factory
                // calibration can be seen; afterwards the first coefficient must be 345 again.
                device.WavelengthCoefficients = new double[] { 300, 0.3, 0, 0 };
                string restored = null;
                Assert.Empty(WithDialogs(On<DeviceConfigurationForm>(f =>
                {
                    Assert.False(Field<Button>(f, "FirmwareUpdateButton").Visible);
                    Field<CheckBox>(f, "RestoreWavelengthsCheckBox").Checked = true;
                    Field<Button>(f, "RestoreButton").PerformClick();
                    restored = Field<Label>(f, "RestoreStatusLabel").Text;
                    Field<CheckBox>(f, "SensitivitySmoothingCheckBox").Checked = true;
                    // OK makes the window apply the smoothing choice to the device.
                    f.DialogResult = DialogResult.OK;
                }), () => Click(form, "deviceConfigurationMainMenu")));
                Assert.Equal("Factory calibration restored.", restored);
                Assert.Equal(345, device.WavelengthCoefficients[0]);
                Assert.True((device.ProcessingSteps & SpectrometerProcessing.SensitivitySmoothing) != 0);

                Assert.Empty(WithDialogs(On<SelectProcessingForm>(f =>
                {
                    Field<CheckBox>(f, "CorrectNonlinearityCheckBox").Checked = false;
                    f.Close();
                }), () => Click(form, "selectProcessingStepsMainMenu")));
                // Closing the processing dialog applies the cleared nonlinearity correction.
                Assert.Equal(SpectrometerProcessing.None, device.ProcessingSteps & SpectrometerProcessing.CorrectNonlinearity);

                // Reading raw data clears every processing step and gives bare counts; a second
                // click brings back the steps chosen before, here smoothing on and nonlinearity
                // correction off.
                Click(form, "readRawDataToolStripMenuItem");
                Assert.Equal(SpectrometerProcessing.None, device.ProcessingSteps);
                Spectrum raw = Shoot(form);
                Assert.Equal(IntensityUnits.bareCounts, raw.IntensityUnit);
                Click(form, "readRawDataToolStripMenuItem");
                Assert.Equal(SpectrometerProcessing.SensitivitySmoothing, device.ProcessingSteps & (SpectrometerProcessing.SensitivitySmoothing | SpectrometerProcessing.CorrectNonlinearity));
                form.Close();
            }
            // Five pins, the trigger on the last one: the form loads the pin into its range 0..4.
            using (DeviceConfigurationForm config = new DeviceConfigurationForm { Spectr = new FivePinSpectrometer { ExternalTriggerSource = 4 } })
            {
                // Showing the form raises its Load, which fills the controls from Spectr.
                config.Show();
                Assert.Equal(4, Field<NumericUpDown>(config, "TriggerPinNumericUpDown").Value);
            }
        }

        /// <summary>A simulated spectrometer with five I/O pins and an external trigger input.</summary>
        private class FivePinSpectrometer : SimulatedSpectrometer
        {
            /// <summary>
            /// Sets the pin count kept in the base class directly.
            /// </summary>
            public FivePinSpectrometer() { numIOPins = 5; }
            public override bool CanUseExternalTrigger { get { return true; } }
        }

        /// <summary>A switched-on laser with an error flag whose switch-off fails, as when its connection is lost.</summary>
        private class FailingLaser : SimulatedLaser
        {
            /// <summary>
            /// Starts switched on with a status flag set, so the control form's first timer tick
            /// finds it on and in error.
            /// </summary>
            public FailingLaser() { type = LightSourceType.QuasarQS4RN50S1A; status = (LightSourceStatusFlags)1; enabled = true; }
            public override bool Enabled
            {
                get { return enabled; }
                // Switching on is ignored and switching off throws, which the closing path has to
                // report.
                set { if (!value) throw new InvalidOperationException("Device connection is closed."); }
            }
        }

        [Fact]
        public void UserDataIsSavedToAndLoadedFromAFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "UserData" + Guid.NewGuid().ToString("N") + ".bin");
            // Answers only forms whose private owner field holds a FileDialog, giving it the temp
            // file path.
            Func<Form, bool> accept = f =>
            {
                if (!(f.GetType().GetField("owner", Members)?.GetValue(f) is FileDialog dialog)) return false;
                AnswerFileDialog(dialog, file);
                return true;
            };
            using (MainForm form = Start())
            {
                // With no user data on the device, saving ends in one error message.
                Device(form).UserData = null;
                Assert.Equal(new[] { "MessageBoxForm: Cannot save user data to file OK" }, WithDialogs(f => false, () => Click(form, "SaveUserDataMainMenu")));
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                Assert.Empty(WithDialogs(accept, () => Click(form, "LoadUserDataMainMenu")));
                Assert.Equal(new byte[] { 1, 2, 3 }, Device(form).UserData);
                // Deleted so the save below has to write the file anew.
                File.Delete(file);
                Assert.Empty(WithDialogs(accept, () => Click(form, "SaveUserDataMainMenu")));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(file));
                form.Close();
            }
            // The loaded data was saved with the calibration, so it is there after a new start.
            using (MainForm form = Start())
            {
                Assert.Equal(new byte[] { 1, 2, 3 }, Device(form).UserData);
                form.Close();
            }
            File.Delete(file);
        }

        [Fact]
        public void LightSourceAndLaserControlDriveTheSimulatedLaser()
        {
            using (MainForm form = Start())
            {
                // Taken with no light, as the baseline for the laser signal below.
                Spectrum dark = Shoot(form);
                LightSourceControlForm light = null;
                Assert.Empty(WithDialogs(PickSimulated, () =>
                {
                    Click(form, "lightSourceControlMainMenu");
                    light = Field<LightSourceControlForm>(form, "lightSourceControl");
                    // The light source form opens its driver after the click; the wait keeps
                    // pumping messages until the device selection is answered and a laser is set.
                    Assert.True(PumpUntil(() => light.Laser != null));
                }));
                Assert.IsType<SimulatedLaser>(light.Laser);
                Assert.Equal(IndicatorState.Off, Field<IndicatorControl>(light, "indicatorControl1").State);
                Field<ValueSlider>(light, "PowerSlider").Value = 50;
                // OnClick is invoked by name on the power button; the first call switches the
                // laser on at the slider's 50, the second switches it off.
                Call(Field<PowerButtonControl>(light, "powerButtonControl1"), "OnClick", EventArgs.Empty);
                Assert.True(light.Laser.Enabled);
                Assert.Equal(50, light.Laser.OutputPower);
                // The 532 line should rise by about 100000 over the dark spectrum.
                Assert.InRange(Shoot(form).InterpolateValue(532) - dark.InterpolateValue(532), 80000, 120000);
                Call(Field<PowerButtonControl>(light, "powerButtonControl1"), "OnClick", EventArgs.Empty);
                Assert.False(light.Laser.Enabled);

                Click(form, "laserControlMainMenu");
                LaserControlForm control = Field<LaserControlForm>(form, "laserControlForm");
                Assert.Empty(WithDialogs(PickSimulated, () => Field<Button>(control, "OpenButton").PerformClick()));
                // Two steps from 50 mW give spectra named for 50 and 100 mW, the last two in the
                // set.
                Field<NumericUpDown>(control, "StepsNumericUpDown").Value = 2;
                Field<FloatTextBox>(control, "FromTextBox").Value = 50;
                Assert.Empty(WithDialogs(f => false, () => Field<Button>(control, "GoButton").PerformClick()));
                Assert.Equal(new[] { "Laser at 50 mW", "Laser at 100 mW" }, Data(form).Items.Skip(Data(form).Count - 2).Select(s => s.Name));
                Assert.InRange(Data(form).LastItem.CCDLoadLevel, 0.65, 0.85);
                // Closing the main window closes both lasers.
                form.Close();
                // Both forms must have let go of their lasers once the main window is closed.
                Assert.Null(light.Laser);
                Assert.Null(Field<AdjustableLightSource>(control, "laser"));
            }
            // The error shows red; a failed switch-off on closing is reported and the driver closed all the same.
            using (LightSourceControlForm light = new LightSourceControlForm())
            {
                // The failing laser is put straight into the private field, with no device dialog.
                typeof(LightSourceControlForm).GetField("laser", Members).SetValue(light, new FailingLaser());
                // One timer tick reads the laser status and sets the indicator.
                Call(light, "timer_Tick", light, EventArgs.Empty);
                Assert.Equal(IndicatorState.Red, Field<IndicatorControl>(light, "indicatorControl1").State);
                List<string> shown = new List<string>();
                Assert.Empty(WithDialogs(f =>
                {
                    if (f.GetType().Name != "MessageBoxForm") return false;
                    shown.Add(f.Text);
                    // Every message box is answered Yes and its title kept, so the error report
                    // can be checked.
                    f.DialogResult = DialogResult.Yes;
                    return true;
                }, light.CloseDriver));
                Assert.Contains("Light source error", shown);
                Assert.Null(light.Laser);
            }
        }

        [Fact]
        public void HardwareJobsEndCleanlyWithoutTheirDevice()
        {
            using (MainForm form = Start())
            {
                // Binning, temperature control and a scanning wavelength range need devices the search did not find.
                Assert.False(Field<ToolStripItem>(form, "binningParametersMainMenu").Enabled);
                Assert.False(Field<ToolStripItem>(form, "temperatureControlMainMenu").Enabled);
                Assert.False(Field<ToolStripItem>(form, "setWavelengthRangeMainMenu").Enabled);
                // Toggling pins on a device without support ends in one message.
                Assert.Equal(new[] { "MessageBoxForm: Device not supported OK" }, WithDialogs(f => false, () => Click(form, "toggleAllPinsMainMenu")));

                // These jobs open their forms all the same and report the missing hardware in a
                // label.
                Click(form, "auxiliaryInterfaceMainMenu");
                Assert.Equal("The spectrometer has no auxiliary interface.", Field<Label>(Field<Form>(form, "auxInterfaceForm"), "InterfaceLabel").Text);
                Click(form, "customLightSourceControlMainMenu");
                Assert.Equal("Device not supported.", Field<Label>(Field<Form>(form, "customLightSourceControl"), "StatusLabel").Text);

                Click(form, "climateChangeMainMenu");
                Form climate = Field<Form>(form, "climateChangeForm");
                Assert.Empty(WithDialogs(f =>
                {
                    if (!(f is DeviceSelectForm)) return false;
                    // Cancelling the device selection leaves no chamber open and the start button
                    // disabled.
                    f.DialogResult = DialogResult.Cancel;
                    return true;
                }, () => Field<Button>(climate, "OpenButton").PerformClick()));
                Assert.Equal("No climate chamber open.", Field<Label>(climate, "ChamberLabel").Text);
                Assert.False(Field<Button>(climate, "StartButton").Enabled);
                form.Close();
            }
        }
    }
}
