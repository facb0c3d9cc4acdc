using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RgbDriverKit;
using ScienceKit;
using SpectrumKit;
using Xunit;
using static Waves.Tests.MainFormHarness;

namespace Waves.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Clicks the single-shot button and pumps messages until acquisition has ended. Requiring
        /// Date &gt;= start keeps an older spectrum from counting.
        /// </summary>
        private static SpectraSet TakeSingleShot(MainForm form)
        {
            SpectraSet data = Field<SpectraSet>(form, "dataSet");
            DateTime start = DateTime.Now;
            Field<ToolStripButton>(form, "runOnceButton").PerformClick();
            // AcquInProgress is not public, so it is read through reflection.
            Assert.True(PumpUntil(() => data.Count > 0 && data.LastItem.Date >= start && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            return data;
        }

        [Fact]
        public void ChoosingSimulatedSpectrometerConnectsAndConnectButtonToggles()
        {
            using (MainForm form = Start())
            {
                Assert.StartsWith("Found", Field<ToolStripStatusLabel>(form, "DeviceStatusLabel").Text);
                ToolStripButton connect = Field<ToolStripButton>(form, "ConnectButton");
                // While a device is connected, the button offers to close it.
                Assert.StartsWith("Close", connect.Text);
                connect.PerformClick();
                // Disconnecting clears the spectrometer reference.
                Assert.Null(Field<Spectrometer>(form, "Spectr"));
                Assert.Equal("Open Device", connect.Text);
                form.Close();
            }
        }

        [Fact]
        public void SingleShotShowsSpectrumInDataSetInEachExposureMode()
        {
            // TimeUnitFactor is a shared application setting, so it is saved here and put back at
            // the end.
            int unit = Properties.Settings.Default.TimeUnitFactor;
            Properties.Settings.Default.TimeUnitFactor = 1000; // times in ms
            using (MainForm form = Start())
            {
                SpectraSet data = TakeSingleShot(form);
                Spectrometer device = Field<Spectrometer>(form, "Spectr");
                Assert.Equal(1, data.Count);
                Assert.Equal(device.PixelCount, data.Items[0].Length);
                Assert.True(data.Items[0].ValueMax > 0);

                // Auto exposure: the lamp alone would need more than the maximum of 500 ms.
                ToolStripComboBox mode = Field<ToolStripComboBox>(form, "ExpModeComboBox");
                // Index 1 selects auto exposure.
                mode.SelectedIndex = 1;
                Field<FloatToolStripTextBox>(form, "MaxTimeTextBox").Value = 500;
                TakeSingleShot(form);
                // 500 ms at a time unit factor of 1000 is an exposure time of 0.5 s.
                Assert.Equal(0.5f, device.ExposureTime);

                // Total time on the lamp alone: 50 ms x 2 before, the exposure time stops at 1000 ms
                // and the kept spectrum is 1 s x 1.
                mode.SelectedIndex = 2;
                Field<FloatToolStripTextBox>(form, "TotalTimeTextBox").Value = 1000;
                // These private methods take times in seconds: 0.05 is 50 ms.
                Call(form, "UpdateExpTime", 0.05f);
                Call(form, "UpdateAveraging", 2);
                Spectrum dim = TakeSingleShot(form).LastItem;
                Assert.Equal(1f, dim.ExposureTime);
                Assert.Equal(1, dim.Averaging);

                // Total time: auto exposure on the laser line, and averaging that fills 1000 ms.
                SimulatedLaser laser = new SimulatedLaser { OutputPower = 100 };
                laser.Open();
                laser.Enabled = true;
                Spectrum total = TakeSingleShot(form).LastItem;
                laser.Close();
                mode.SelectedIndex = 0;
                // Auto exposure has to bring the detector load into 0.7 to 0.9.
                Assert.InRange(total.CCDLoadLevel, 0.7, 0.9);
                Assert.True(total.Averaging > 1);
                // Averaging fills 1 s to within half an exposure. For example, 0.1 s x 10 must lie
                // between 0.95 and 1.05 s.
                Assert.InRange(total.ExposureTime * total.Averaging, 1 - total.ExposureTime / 2, 1 + total.ExposureTime / 2);
                form.Close();
            }
            Properties.Settings.Default.TimeUnitFactor = unit;
        }

        [Fact]
        public void AutoExposedSpectrumSettlesAndIsKept()
        {
            SimulatedLaser laser = new SimulatedLaser { OutputPower = 100 };
            laser.Open();
            laser.Enabled = true;
            using (MainForm form = Start())
            {
                // The private handler is called directly, with the form as sender.
                Call(form, "takeSpectrumAndKeepIt", form, new TakeSpectrumEventArgs("auto", 2));
                Assert.InRange(Field<Spectrometer>(form, "Spectr").LoadLevel, 0.7, 0.8);
                Assert.Equal("auto", Field<SpectraSet>(form, "dataSet").LastItem.Name);
                form.Close();
            }
            laser.Close();
        }

        [Fact]
        public void SavedSpectraOpenAgain()
        {
            string file = Path.Combine(Path.GetTempPath(), "mainform" + Guid.NewGuid().ToString("N") + ".spz");
            using (MainForm form = Start())
            {
                SpectraSet data = TakeSingleShot(form);
                // Cloned because DeleteAll below drops the spectrum that holds these values.
                double[] values = (double[])data.Items[0].Value.Clone();
                Call(form, "SaveSpectraUI", file);
                // Saving clears the modified flag.
                Assert.False(data.Modified);
                data.DeleteAll();
                Call(form, "OpenSpectrumUI", file);
                Assert.Equal(1, data.Count);
                // Values must match to 1e-3 relative, or 1e-3 absolute below magnitude 1.
                Assert.True(values.Zip(data.Items[0].Value, (a, b) => Math.Abs(a - b) <= 1e-3 * Math.Max(1, Math.Abs(a))).All(same => same));
                // After opening, the window title shows the file path.
                Assert.Contains(file, form.Text);
                form.Close();
            }
            File.Delete(file);
        }
    }
}
