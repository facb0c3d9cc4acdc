using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// The Calibration menu on the simulated spectrometer. Each test starts from the factory calibration;
    /// the user calibration file of the simulated spectrometer is put back as it was afterwards.
    /// </summary>
    public class CalibrationJobsTests : IDisposable
    {
        /// <summary>
        /// This is the user calibration file of the simulated spectrometer. The constructor removes
        /// it so that each test opens the device with the factory calibration.
        /// </summary>
        private static readonly string CalibrationFile = Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "Calibration-Simulated spectrometer1.dat");
        private readonly byte[] userCalibration;
        private readonly string darkTimes = Properties.Settings.Default.TakeDarkSpecTimes;
        private readonly List<string> files = new List<string>();

        public CalibrationJobsTests()
        {
            // The file is read before it is deleted. Null means there was no user file, and
            // Dispose then deletes whatever file a job wrote.
            userCalibration = File.Exists(CalibrationFile) ? File.ReadAllBytes(CalibrationFile) : null;
            File.Delete(CalibrationFile);
        }

        public void Dispose()
        {
            // This restores the setting even when the dark test fails before it puts the value
            // back itself.
            Properties.Settings.Default.TakeDarkSpecTimes = darkTimes;
            files.ForEach(File.Delete);
            // Calibration jobs save to this file, so it must be written back or removed before the
            // next test starts.
            if (userCalibration != null)
                File.WriteAllBytes(CalibrationFile, userCalibration);
            else
                File.Delete(CalibrationFile);
        }

        /// <summary>
        /// Runs act and answers what opens: forms first; then message boxes, listed as "caption: text" and
        /// answered with reply; a file dialog gets file. Nothing else may open.
        /// </summary>
        private static List<string> Answer(Action act, Func<Form, bool> forms = null, string file = null, DialogResult reply = DialogResult.OK)
        {
            List<string> messages = new List<string>();
            // WithDialogs lists every form the callback returns false for, so Assert.Empty fails
            // the test on any window that was not answered.
            Assert.Empty(WithDialogs(f =>
            {
                // The test's own handler gets the first chance, so a form it handles is never
                // treated as a message box or a file dialog.
                if (forms != null && forms(f))
                    return true;
                if (f.GetType().Name == "MessageBoxForm")
                {
                    // This "caption: text" format is what the tests compare against.
                    messages.Add(f.Text + ": " + Field<string>(f, "msgbox_text"));
                    f.DialogResult = reply;
                    return true;
                }
                // A file dialog is found through its "owner" field. Without a file to give, it is
                // left unanswered and so fails the test.
                if (!(f.GetType().GetField("owner", Members)?.GetValue(f) is FileDialog dialog) || file == null)
                    return false;
                AnswerFileDialog(dialog, file);
                return true;
            }, act));
            return messages;
        }

        /// <summary>Runs steps in a modal form once it is shown (its Shown handler has run).</summary>
        private static bool Later(Form f, Action steps)
        {
            // BeginInvoke queues the steps behind the current message, so they run inside the
            // form's modal loop rather than before the form is up.
            f.BeginInvoke(steps);
            return true;
        }

        /// <summary>Picks the simulated device in the device dialog.</summary>
        private static bool PickSimulated(Form f)
        {
            if (!(f is DeviceSelectForm))
                return false;
            ListBox list = Field<ListBox>(f, "PortListBox");
            // If no entry starts with "Simulat", FindIndex gives -1 and nothing is selected.
            list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("Simulat"));
            f.DialogResult = DialogResult.OK;
            return true;
        }

        private static void Press(Form f, string button)
        {
            Field<Button>(f, button).PerformClick();
        }

        private static SpectraSet TakeSpectrum(MainForm form)
        {
            SpectraSet data = Field<SpectraSet>(form, "dataSet");
            DateTime before = DateTime.Now;
            Click(form, "runOnceButton");
            // This waits for a spectrum dated no earlier than one second before the click, so an
            // older one is not taken. It also waits until the acquisition flag is cleared.
            Assert.True(PumpUntil(() => data.Count > 0 && data.Items[data.Count - 1].Date >= before.AddSeconds(-1)
                && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            // Power calibration works on the selected spectrum, so the new one is selected.
            data.SelectedIndex = data.Count - 1;
            return data;
        }

        /// <summary>Closes the device with the connect button and opens it again from the device dialog.</summary>
        private static CalibratedSpectrometer Reopen(MainForm form)
        {
            // With a device open, the connect button closes it; the second click opens the device
            // dialog.
            Click(form, "ConnectButton");
            Assert.Null(Field<Spectrometer>(form, "Spectr"));
            Answer(() => Click(form, "ConnectButton"), PickSimulated);
            // The device is read back from the field only once it reports open.
            Assert.True(PumpUntil(() => Field<Spectrometer>(form, "Spectr")?.IsOpen == true));
            return Field<CalibratedSpectrometer>(form, "Spectr");
        }

        /// <summary>
        /// The wizards look for CalibrationLines*.dat in Application.StartupPath, which in a test is the test
        /// host's folder: hand them the list shipped beside Waves.exe as the one they would have read.
        /// </summary>
        private static void UseLines(Form f)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalibrationLines HgAr.dat");
            // AllCalibrLines holds one array per entry of the reference combo box. Index 0 here
            // matches the "HgAr" entry selected below, and values are parsed with the invariant
            // culture.
            f.GetType().GetField("AllCalibrLines", Members).SetValue(f, new[] { File.ReadAllLines(file).Select(l => double.Parse(l, CultureInfo.InvariantCulture)).ToArray() });
            ComboBox box = Field<ComboBox>(f, "RefSpectraComboBox");
            box.Items.Add("HgAr");
            box.SelectedIndex = 0;
            // The null-conditional skips the field in a wizard that has no canFit.
            f.GetType().GetField("canFit", Members)?.SetValue(f, true);
            // The controls are re-enabled after their state was set behind the form's back.
            Call(f, "SetUIEnabled", true);
        }

        /// <summary>Opens the simulated laser in the light source window and switches it on at full power.</summary>
        private static SimulatedLaser OpenLaser(MainForm form)
        {
            Answer(() => Click(form, "lightSourceControlMainMenu"), PickSimulated);
            SimulatedLaser laser = Assert.IsType<SimulatedLaser>(Field<LightSourceControlForm>(form, "lightSourceControl").Laser);
            laser.OutputPower = laser.MaxOutputPower;
            laser.Enabled = true;
            return laser;
        }

        [Fact]
        public void DarkCalibrationIsTakenShownAsSpectraAndKeptOnReopen()
        {
            using (MainForm form = Start())
            {
                SpectraSet data = Field<SpectraSet>(form, "dataSet");
                // The factory calibration has no dark spectra, so showing them is refused.
                Assert.Equal(new[] { "Can't show dark spectra.: The device driver does currently not have any dark spectra." },
                    Answer(() => Click(form, "LoadDarkSpectraMainMenu")));
                // The second time, 0.005, is below the first; the driver raises it to 0.011 as
                // asserted below.
                Properties.Settings.Default.TakeDarkSpecTimes = "0.01 0.005";
                float[] noise = null;
                Answer(() => Click(form, "calibrateCCDDarkMainMenu"), f => f is CalibrateDarkForm && Later(f, () =>
                {
                    Press(f, "TakeButton");
                    // The noise is read before OK closes the form.
                    noise = Field<float[]>(f, "diagr1_rawnoise");
                    Press(f, "okButton");
                }));
                Properties.Settings.Default.TakeDarkSpecTimes = darkTimes;
                CalibratedSpectrometer sp = Field<CalibratedSpectrometer>(form, "Spectr");
                // the times are made to rise
                Assert.Equal(new[] { 0.01f, 0.011f }, sp.DarkSpecTimes);
                Assert.All(noise, n => Assert.True(n > 0));

                Click(form, "LoadDarkSpectraMainMenu");
                Assert.Equal(new[] { "Dark spectrum for 0.01 s", "Dark spectrum for 0.011 s" }, data.Items.Select(s => s.Name));
                // dark current and offset-free lamp light at 10 ms are far above zero
                Assert.True(data.Items[0].Average > 10);

                // The new device instance from Reopen must load the same dark spectra, which shows
                // they were saved with the calibration.
                Assert.Equal(sp.darkSpec.Cast<float>(), Reopen(form).darkSpec.Cast<float>());
                form.Close();
            }
        }

        [Fact]
        public void WavelengthCalibrationWithBothWizardsFitsLampLinesAndIsKeptOnReopen()
        {
            using (MainForm form = Start())
            {
                CalibratedSpectrometer sp = Field<CalibratedSpectrometer>(form, "Spectr");
                SpectraSet data = TakeSpectrum(form);
                foreach (string item in new[] { "calibrateWavelengthsMainMenu", "calibrateWavelengths2ToolStripMenuItem" })
                {
                    // Both wizards start from the same wrong coefficients, so each one has to do
                    // the fit itself.
                    sp.WavelengthCoefficients = new double[] { 340, 0.27, 0, 0 };
                    Assert.Equal(new[] { "Wavelength calibration has changed: Do you want to apply the new wavelength calibration to the existing data?" },
                        Answer(() => Click(form, item), f => (f is CalibrateWavelengthForm || f is CalibrateWavelength2Form) && Later(f, () =>
                        {
                            UseLines(f);
                            Press(f, f is CalibrateWavelengthForm ? "button3" : "startButton");
                            Press(f, "button4");
                        }), reply: DialogResult.Yes));
                    // The fit moves the offset from 340 to about 345 nm and the slope from 0.27 to
                    // about 0.265 nm per pixel.
                    Assert.Equal(345, sp.WavelengthCoefficients[0], 0);
                    Assert.Equal(0.265, sp.WavelengthCoefficients[1], 3);
                    // Answering Yes re-maps the existing data, so pixel 0 now lies at the new
                    // offset.
                    Assert.Equal(sp.WavelengthCoefficients[0], data.Lambdas.Lambda[0], 3);
                }
                Assert.Equal(sp.WavelengthCoefficients, Reopen(form).WavelengthCoefficients);
                form.Close();
            }
        }

        [Fact]
        public void WavelengthFitNeedsThreeReferenceLinesInTheRange()
        {
            using (MainForm form = Start())
            {
                TakeSpectrum(form);
                List<string> messages = Answer(() => Click(form, "calibrateWavelengthsMainMenu"), f => f is CalibrateWavelengthForm && Later(f, () =>
                {
                    UseLines(f);
                    // Between 500 and 560 nm the HgAr list holds a single line, while the fit
                    // needs three.
                    Field<FloatTextBox>(f, "MinWavelengthFloatTextBox").Value = 500;
                    Field<FloatTextBox>(f, "MaxWavelengthFloatTextBox").Value = 560;
                    Press(f, "button3");
                    // The wizard is cancelled so that nothing is saved.
                    f.DialogResult = DialogResult.Cancel;
                }));
                Assert.Equal(new[] { "Cannot fit measured spectrum to reference spectrum: Only 1 reference spectrum lines in considered wavelength range." }, messages);
                form.Close();
            }
        }

        [Fact]
        public void SensitivityAndPowerCalibrationAndSensitivityFile()
        {
            using (MainForm form = Start())
            {
                CalibratedSpectrometer sp = Field<CalibratedSpectrometer>(form, "Spectr");
                SpectraSet data = Field<SpectraSet>(form, "dataSet");
                // reference: the halogen lamp of the simulator, a black body at 3000 K
                WavelengthData wl = new WavelengthData(121);
                for (int i = 0; i < wl.Length; i++)
                    wl.Lambda[i] = 300 + 5 * i;
                // This is called after the Lambda values are set and before the wavelengths are
                // used.
                wl.CalcNewValues();
                Spectrum lamp = new Spectrum(wl) { Name = "Halogen 3000 K", IntensityUnit = IntensityUnits.nW_per_nm };
                Colorimetry.GetBlackBodySpectrum(3000, wl).CopyTo(lamp.Value, 0);
                SpectraSet refSet = new SpectraSet();
                refSet.AddItem(lamp, false);
                string refFile = Path.Combine(Path.GetTempPath(), "CalibrationJobsRef" + Guid.NewGuid().ToString("N") + ".spz");
                files.Add(refFile);
                // The reference is written to a uniquely named temporary file, which Dispose
                // deletes.
                refSet.SaveSet(refFile, true);

                // asked first whether to go on without dark spectra
                Assert.StartsWith("No dark spectrum: No sensor dark spectrum available.", Assert.Single(
                    Answer(() => Click(form, "calibrateSensitivityMainMenu"), f => f is CalibrateSensitivityForm && Later(f, () =>
                    {
                        // auto exposure, then averaging for 1 s in total
                        Field<FloatTextBox>(f, "AutoExpTimeFloatTextBox").Value = 1;
                        Press(f, "TakeButton");
                        Press(f, "LoadRefButton");
                        Press(f, "okButton");
                    }), refFile, DialogResult.Yes)));
                Assert.True(sp.CanUseSensitivityCalibration);
                // the simulated detector responds most around 600 nm
                float[] sens = sp.SensitivityCalibration;
                // If the coefficients are near 345 and 0.265, pixel 970 lies near 345 + 0.265 ×
                // 970 ≈ 602 nm and pixel 1900 near 849 nm.
                Assert.InRange(sens[970] / sens[1900], 1.8, 2.8);

                Click(form, "AddSensitivityToSpectrumMainMenu");
                Click(form, "addSensitivitySmoothingToSpectrumListMainMenu");
                Assert.Equal(new[] { "Sensitivity in ADCvalues / nW/nm", "Sensitivity smoothing", "Sensitivity smoothing target curve" }, data.Items.Select(s => s.Name));
                Assert.Equal(sens[970], data.Items[0].Value[970], 3);

                // the sensitivity spectrum, doubled, loaded as sensitivity file
                data.Items[0].Multiply(2);
                string sensFile = Path.Combine(Path.GetTempPath(), "CalibrationJobsSens" + Guid.NewGuid().ToString("N") + ".spz");
                files.Add(sensFile);
                data.Save(sensFile, 0, true);
                Answer(() => Click(form, "LoadSensitivityFileMainMenu"), file: sensFile);
                Assert.Equal(2 * sens[970], sp.SensitivityCalibration[970], 3);
                // The reference file has 121 points, but the device has one value per pixel, so it
                // is refused.
                Assert.Equal(new[] { "Cannot write sensitivity calibration to device: Number of pixels does not match." },
                    Answer(() => Click(form, "LoadSensitivityFileMainMenu"), file: refFile));

                // power: a spectrum in counts is refused, one in nW/nm scales the sensitivity
                data.SelectedIndex = 0;
                Assert.Equal(new[] { "Can't calibrate power.: The selected spectrum must be in nW/nm." + Environment.NewLine + Environment.NewLine +
                    "Please take a new spectrum with corrected spectral sensitivity and without reference spectrum." }, Answer(() => Click(form, "calibratePowerMainMenu")));
                // With the calibrated-measurement button checked, the next spectrum comes out in
                // nW/nm.
                Field<ToolStripButton>(form, "CalibrMeasToolStripButton").Checked = true;
                TakeSpectrum(form);
                float before = sp.SensitivityCalibration[970];
                Answer(() => Click(form, "calibratePowerMainMenu"), f => f is CalibratePowerForm && Later(f, () =>
                {
                    FloatTextBox power = Field<FloatTextBox>(f, "NewValueTextBox");
                    // Entering twice the shown power must halve the sensitivity, as asserted
                    // below.
                    power.Text = (power.Value * 2).ToString(CultureInfo.InvariantCulture);
                    Press(f, "okButton");
                }));
                Assert.Equal(before / 2, sp.SensitivityCalibration[970], 2);
                form.Close();
            }
        }

        [Fact]
        public void NonlinearityCalibrationWithSimulatedLaser()
        {
            using (MainForm form = Start())
            {
                CalibratedSpectrometer sp = Field<CalibratedSpectrometer>(form, "Spectr");
                SimulatedLaser laser = OpenLaser(form);
                // Starting from the single coefficient 1 means no correction is applied while
                // measuring.
                sp.NonlinearityCoefficients = new float[] { 1 };
                Answer(() => Click(form, "CalibrateNonlinearityMainMenu"), f => f is CalibrateNonlinearityForm && Later(f, () =>
                {
                    Field<NumericUpDown>(f, "NumStepsNumericUpDown").Value = 10;
                    Field<NumericUpDown>(f, "AveragingNumericUpDown").Value = 2;
                    Press(f, "TakeButton");
                    Press(f, "OkButton");
                }));
                // the simulator loses 5 % of the signal at full scale, 3 % at 40000 counts
                float[] c = sp.NonlinearityCoefficients;
                // This evaluates c0 + c1·x + c2·x² at x = 40000 in Horner form. A 3 % loss gives
                // about 0.97.
                Assert.InRange(c[0] + 40000 * (c[1] + 40000 * c[2]), 0.955, 0.985);
                Assert.Equal(sp.NonlinearityCoefficients, Reopen(form).NonlinearityCoefficients);
                laser.Close();
                form.Close();
            }
        }

        [Fact]
        public void PhotonTransferCurveGivesGainAndAddsEfficiencySpectrum()
        {
            using (MainForm form = Start())
            {
                SimulatedLaser laser = OpenLaser(form);
                PtcMeasurementData meas = null;
                int steps = 0;
                string adc = null;
                Assert.Empty(Answer(() => Click(form, "photonTransferCurveMainMenu"), f => f is PhotonTransferCurveForm && Later(f, () =>
                {
                    // Three spectra are taken per exposure step.
                    Field<NumericUpDown>(f, "NumSpectraNumericUpDown").Value = 3;
                    Press(f, "TakeButton");
                    // The data are read inside the form, before OK closes it.
                    meas = Field<PtcMeasurementData>(f, "Meas");
                    steps = meas.MeasuredSteps;
                    adc = Field<Label>(f, "AdcBitsLabel").Text;
                    Press(f, "button1");
                    Press(f, "okButton");
                })));
                // an exposure series up to 1.5 times the time of full load
                Assert.Equal(steps, meas.Signal.GetLength(0));
                // single exposures in ADC values without the offset: the simulated 16 bit sensor with a gain of 1
                Assert.Equal("16 bit ADC", adc);
                // The simulated gain is 1, and 0.8 to 1.2 allows for noise with only three
                // spectra.
                Assert.InRange(meas.SystemGain, 0.8, 1.2);
                Assert.False(float.IsNaN(meas.DarkNoise));
                Assert.Equal("Total QE [electrons/pJ]", Field<SpectraSet>(form, "dataSet").Items.Last().Name);
                laser.Close();
                form.Close();
            }
        }

        [Fact]
        public void NoiseAnalysisOverExposureTimeIsSavedLoadedAndAddedAsSpectra()
        {
            using (MainForm form = Start())
            {
                SpectraSet data = TakeSpectrum(form);
                // The noise analysis window is modeless, so Answer returns with it still open.
                Answer(() => Click(form, "noiseAnalysisMainMenu"));
                NoiseAnalysisForm f = Field<NoiseAnalysisForm>(form, "noiseAnalysis");
                Field<NumericUpDown>(f, "NumSpectraNumericUpDown").Value = 3;
                // 1 to 10 ms in steps of 100 %: 4 steps
                Field<FloatTextBox>(f, "IntensityFromTextBox").Value = 1;
                Field<FloatTextBox>(f, "IntensityToTextBox").Value = 10;
                Field<FloatTextBox>(f, "IntensityStepTextBox").Value = 100;
                // The single message shown warns that the data are not calibrated in W/nm.
                Assert.Contains("is not calibrated in W/nm", Assert.Single(Answer(() => Press(f, "StartSeriesButton"))));
                NoiseMeasurementData meas = Field<NoiseMeasurementData>(f, "Meas");
                Assert.Equal(new[] { 0.001f, 0.002f, 0.004f, 0.008f }, meas.Intensities);
                Assert.Equal(4, meas.MeasuredSteps);
                Assert.True(meas.Noise[3, 970] > 0 && meas.MinTimeNoise[970] > 0);
                // each step measures its own exposure time, and no spectrum is left unread
                Assert.InRange(Enumerable.Range(770, 16).Sum(p => meas.Signal[3, p]) / Enumerable.Range(770, 16).Sum(p => meas.Signal[0, p]), 6, 10);
                Assert.Equal(0, Field<Spectrometer>(form, "Spectr").AvailableSpectra);

                string file = Path.Combine(Path.GetTempPath(), "NoiseMeasurementData" + Guid.NewGuid().ToString("N") + ".bin");
                files.Add(file);
                Answer(() => Press(f, "SaveDataButton"), file: file);
                // Clearing Meas makes the data asserted below come only from the file.
                f.GetType().GetField("Meas", Members).SetValue(f, null);
                Answer(() => Press(f, "LoadDataButton"), file: file);
                NoiseMeasurementData loaded = Field<NoiseMeasurementData>(f, "Meas");
                Assert.Equal(meas.Signal.Cast<float>(), loaded.Signal.Cast<float>());
                Assert.Equal(meas.Intensities, loaded.Intensities);

                int count = data.Count;
                Press(f, "AddToListButton");
                Press(f, "KeyDataSpectraButton");
                Assert.Contains(data.Items.Skip(count), s => s.Name == "Average at 0.008 s");
                Assert.Contains(data.Items.Skip(count), s => s.Name == "Camera gain [ADC values/e-]");
                // The form was opened modelessly and is disposed here.
                f.Dispose();
                form.Close();
            }
        }
    }
}
