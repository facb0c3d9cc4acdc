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

        [Fact]
        public void WavelengthCalibrationFitsLampLines()
        {
            MainForm form = StartSim();
            CalibratedSpectrometer sp = Field<CalibratedSpectrometer>(form, "Spectr");
            SpectraSet data = TakeSpectrum(form);
            Console.WriteLine("peaks " + data.Items[0].PeakCount);
            double[] found = null;
            var unexpected = WithDialogs(f =>
            {
                if (f is CalibrateWavelengthForm)
                {
                    Field<Button>(f, "button3").PerformClick();
                    found = new double[] { Field<FloatTextBox>(f, "Calibr0TextBox").Value, Field<FloatTextBox>(f, "Calibr1TextBox").Value };
                    Console.WriteLine(Field<Label>(f, "label2").Text + " " + string.Join(",", found));
                    Field<Button>(f, "button4").PerformClick();
                    return true;
                }
                Console.WriteLine("dialog " + f.Text);
                return false;
            }, () => Click(form, "calibrateWavelengthsMainMenu"));
            Console.WriteLine(string.Join("|", unexpected));
            Console.WriteLine(string.Join(",", sp.WavelengthCoefficients));
            form.Close();
            form.Dispose();
        }
    }
}
