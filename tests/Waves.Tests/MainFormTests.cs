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
        private static SpectraSet TakeSingleShot(MainForm form)
        {
            SpectraSet data = Field<SpectraSet>(form, "dataSet");
            int count = data.Count;
            Field<ToolStripButton>(form, "runOnceButton").PerformClick();
            Assert.True(PumpUntil(() => data.Count > count && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            return data;
        }

        [Fact]
        public void ChoosingSimulatedSpectrometerConnectsAndConnectButtonToggles()
        {
            using (MainForm form = Start())
            {
                Assert.StartsWith("Found", Field<ToolStripStatusLabel>(form, "DeviceStatusLabel").Text);
                ToolStripButton connect = Field<ToolStripButton>(form, "ConnectButton");
                Assert.StartsWith("Close", connect.Text);
                connect.PerformClick();
                Assert.Null(Field<Spectrometer>(form, "Spectr"));
                Assert.Equal("Open Device", connect.Text);
                form.Close();
            }
        }

        [Fact]
        public void SingleShotShowsSpectrumInDataSet()
        {
            using (MainForm form = Start())
            {
                SpectraSet data = TakeSingleShot(form);
                Assert.Equal(1, data.Count);
                Assert.Equal(Field<Spectrometer>(form, "Spectr").PixelCount, data.Items[0].Length);
                Assert.True(data.Items[0].ValueMax > 0);
                form.Close();
            }
        }

        [Fact]
        public void AutoExposedSpectrumSettlesAndIsKept()
        {
            SimulatedLaser laser = new SimulatedLaser { OutputPower = 100 };
            laser.Open();
            laser.Enabled = true;
            using (MainForm form = Start())
            {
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
                double[] values = (double[])data.Items[0].Value.Clone();
                Call(form, "SaveSpectraUI", file);
                Assert.False(data.Modified);
                data.DeleteAll();
                Call(form, "OpenSpectrumUI", file);
                Assert.Equal(1, data.Count);
                Assert.True(values.Zip(data.Items[0].Value, (a, b) => Math.Abs(a - b) <= 1e-3 * Math.Max(1, Math.Abs(a))).All(same => same));
                Assert.Contains(file, form.Text);
                form.Close();
            }
            File.Delete(file);
        }
    }
}
