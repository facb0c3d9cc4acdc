using System;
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
    public class CalibrationJobsTests : IDisposable
    {
        private static readonly string CalibrationFile = Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "Calibration-Simulated spectrometer1.dat");
        private readonly byte[] userCalibration;

        /// <summary>Each test starts from the factory calibration; the user calibration is restored afterwards.</summary>
        public CalibrationJobsTests()
        {
            userCalibration = File.Exists(CalibrationFile) ? File.ReadAllBytes(CalibrationFile) : null;
            File.Delete(CalibrationFile);
        }

        public void Dispose()
        {
            if (userCalibration != null)
                File.WriteAllBytes(CalibrationFile, userCalibration);
            else
                File.Delete(CalibrationFile);
        }

        // TEMP until the harness tolerates the test host's command line
        private static MainForm StartSim()
        {
            Properties.Settings.Default.FirstProgramStart = false;
            Properties.Settings.Default.WarnDeletingUnsaved = false;
            MainForm form = new MainForm();
            WithDialogs(f =>
            {
                if (!(f is DeviceSelectForm)) { if (f.Text == "Error parsing command line") { f.Close(); return true; } return false; }
                ListBox list = Field<ListBox>(f, "PortListBox");
                list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("Simulat"));
                f.DialogResult = DialogResult.OK;
                return true;
            }, () =>
            {
                form.Show();
                Assert.True(PumpUntil(() => Field<Spectrometer>(form, "Spectr")?.IsOpen == true));
            });
            return form;
        }

        private static SpectraSet TakeSpectrum(MainForm form)
        {
            SpectraSet data = Field<SpectraSet>(form, "dataSet");
            int count = data.Count;
            Click(form, "runOnceButton");
            Assert.True(PumpUntil(() => data.Count > count && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            return data;
        }

        private static void Log(string s) { File.AppendAllText("/tmp/cal.log", s + Environment.NewLine); }

        /// <summary>Closes the device with the connect button and opens it again from the device dialog.</summary>
        private static CalibratedSpectrometer Reopen(MainForm form)
        {
            Click(form, "ConnectButton");
            Assert.Null(Field<Spectrometer>(form, "Spectr"));
            Assert.Empty(WithDialogs(f =>
            {
                if (!(f is DeviceSelectForm)) return false;
                ListBox list = Field<ListBox>(f, "PortListBox");
                list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("Simulat"));
                f.DialogResult = DialogResult.OK;
                return true;
            }, () => Click(form, "ConnectButton")));
            Assert.True(PumpUntil(() => Field<Spectrometer>(form, "Spectr")?.IsOpen == true));
            return Field<CalibratedSpectrometer>(form, "Spectr");
        }

        /// <summary>
        /// The wizards look for CalibrationLines*.dat in Application.StartupPath, which in a test is the test
        /// host's folder: hand them the list shipped beside Waves.exe as the one they would have read.
        /// </summary>
        private static void UseLines(Form f, string name = "HgAr")
        {
            PumpUntil(() => Field<Label>(f, "MeasuredSpectrumLabel").Text != "label7");
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalibrationLines " + name + ".dat");
            f.GetType().GetField("AllCalibrLines", Members).SetValue(f, new[] { File.ReadAllLines(file).Select(l => double.Parse(l, System.Globalization.CultureInfo.InvariantCulture)).ToArray() });
            ComboBox box = Field<ComboBox>(f, "RefSpectraComboBox");
            box.Items.Add(name);
            box.SelectedIndex = 0;
            f.GetType().GetField("canFit", Members)?.SetValue(f, true);
            Call(f, "SetUIEnabled", true);
        }

        [Fact]
        public void WavelengthCalibrationWithBothWizardsFitsLampLinesAndIsKeptOnReopen()
        {
            using (MainForm form = StartSim())
            {
                CalibratedSpectrometer sp = Field<CalibratedSpectrometer>(form, "Spectr");
                SpectraSet data = TakeSpectrum(form);
                data.SelectedIndex = 0;
                foreach (string item in new[] { "calibrateWavelengthsMainMenu", "calibrateWavelengths2ToolStripMenuItem" })
                {
                    sp.WavelengthCoefficients = new double[] { 340, 0.27, 0, 0 };
                    Log("set " + string.Join(",", sp.WavelengthCoefficients));
                    Assert.Empty(WithDialogs(f =>
                    {
                        if (f.Text == "Wavelength calibration has changed")
                            f.DialogResult = DialogResult.Yes;
                        else if (f is CalibrateWavelengthForm || f is CalibrateWavelength2Form)
                            f.BeginInvoke((Action)(() =>
                            {
                                UseLines(f);
                                Field<Button>(f, f is CalibrateWavelengthForm ? "button3" : "startButton").PerformClick();
                                Log(item + " " + Field<Label>(f, "label1").Text + " " + Field<Label>(f, "label2").Text);
                                Field<Button>(f, "button4").PerformClick();
                            }));
                        else
                            return false;
                        return true;
                    }, () => Click(form, item)));
                    Log(string.Join(",", sp.WavelengthCoefficients));
                    Assert.Equal(345, sp.WavelengthCoefficients[0], 0);
                    Assert.Equal(0.265, sp.WavelengthCoefficients[1], 3);
                    // applied to the data in the list
                    Assert.Equal(sp.WavelengthCoefficients[0], data.Lambdas.Lambda[0], 3);
                }
                double[] fitted = sp.WavelengthCoefficients;
                Assert.Equal(fitted, Reopen(form).WavelengthCoefficients);
                form.Close();
            }
        }
    }
}
