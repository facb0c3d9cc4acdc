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

namespace Waves.Tests
{
    public class MainFormTests
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Members).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Members).Invoke(o, args);
        }

        private static bool PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Creates and shows MainForm as Program does and, in the device dialog its Shown event opens,
        /// picks the simulated spectrometer. Any other dialog is closed and counts as a failure.
        /// </summary>
        private static MainForm StartWithSimulatedSpectrometer()
        {
            Properties.Settings.Default.FirstProgramStart = false;
            Properties.Settings.Default.WarnDeletingUnsaved = false;
            MainForm form = new MainForm();
            List<string> unexpected = new List<string>();
            System.Windows.Forms.Timer dialogs = new System.Windows.Forms.Timer { Interval = 100 };
            dialogs.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f is DeviceSelectForm && f.Visible)
                    {
                        ListBox list = Field<ListBox>(f, "PortListBox");
                        list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("Simulat"));
                        f.DialogResult = DialogResult.OK;
                    }
                    else if (f != form && f.Modal)
                    {
                        // Shown also reads the command line, which here is the test host's.
                        if (f.Text != "Error parsing command line")
                            unexpected.Add(f.Text);
                        f.Close();
                    }
                }
            };
            dialogs.Start();
            form.Show();
            bool open = PumpUntil(() => Field<Spectrometer>(form, "Spectr")?.IsOpen == true);
            dialogs.Dispose();
            Assert.Empty(unexpected);
            Assert.True(open);
            return form;
        }

        private static SpectraSet TakeSingleShot(MainForm form)
        {
            SpectraSet data = Field<SpectraSet>(form, "dataSet");
            int count = data.Count;
            Field<ToolStripButton>(form, "runOnceButton").PerformClick();
            Assert.True(PumpUntil(() => data.Count > count && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            return data;
        }

        [Fact]
        public void MainWindowHasItsMenus()
        {
            using (MainForm form = new MainForm())
            {
                string[] menus = form.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Select(m => m.Text.Replace("&", "")).ToArray();
                Assert.Equal(new[] { "File", "Acquisition", "Analysis", "Tools", "Calibration", "Device", "Special", "Help" }, menus);
                Assert.All(form.MainMenuStrip.Items.Cast<ToolStripMenuItem>(), m => Assert.NotEmpty(m.DropDownItems));
            }
        }

        [Fact]
        public void ChoosingSimulatedSpectrometerConnectsAndConnectButtonToggles()
        {
            using (MainForm form = StartWithSimulatedSpectrometer())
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
            using (MainForm form = StartWithSimulatedSpectrometer())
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
            using (MainForm form = StartWithSimulatedSpectrometer())
            {
                Call(form, "takeSpectrumAndKeepIt", form, new TakeSpectrumEventArgs("auto", 2));
                Assert.InRange(Field<Spectrometer>(form, "Spectr").LoadLevel, 0.7, 0.8);
                Assert.Equal("auto", Field<SpectraSet>(form, "dataSet").LastItem.Name);
                form.Close();
            }
        }

        [Fact]
        public void SavedSpectraOpenAgain()
        {
            string file = Path.Combine(Path.GetTempPath(), "mainform" + Guid.NewGuid().ToString("N") + ".spz");
            using (MainForm form = StartWithSimulatedSpectrometer())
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
