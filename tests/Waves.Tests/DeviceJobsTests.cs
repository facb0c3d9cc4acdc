using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RgbDriverKit;
using SpectrumKit;
using Xunit;
using static Waves.Tests.MainFormHarness;

namespace Waves.Tests
{
    public class DeviceJobsTests
    {
        private static Spectrum SingleShot(MainForm form)
        {
            SpectraSet data = Field<SpectraSet>(form, "dataSet");
            DateTime before = DateTime.Now;
            Click(form, "runOnceButton");
            Assert.True(PumpUntil(() => data.Count > 0 && data.Items[data.Count - 1].Date >= before.AddSeconds(-1)
                && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            return data.Items[data.Count - 1];
        }

        // TEMP until the harness tolerates the test host's command line
        private static MainForm StartSim()
        {
            Properties.Settings.Default.FirstProgramStart = false;
            Properties.Settings.Default.WarnDeletingUnsaved = false;
            MainForm form = new MainForm();
            WithDialogs(f =>
            {
                if (!(f is ScienceKit.DeviceSelectForm)) { if (f.Text == "Error parsing command line") { f.Close(); return true; } return false; }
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

        [Fact]
        public void Explore()
        {
            using (MainForm form = StartSim())
            {
                List<string> u = WithDialogs(f => { Console.WriteLine("FORM " + f.GetType().FullName + " " + f.Text); return false; }, () =>
                {
                    foreach (string item in new[] { "showDevicePropertiesToolStripMenuItem", "deviceConfigurationMainMenu", "selectProcessingStepsMainMenu",
                        "SaveUserDataMainMenu", "fastSpectrumSeriesMainMenu", "measureTemporalNoiseMainMenu", "binningParametersMainMenu",
                        "setWavelengthRangeMainMenu", "temperatureControlMainMenu", "customLightSourceControlMainMenu", "auxiliaryInterfaceMainMenu",
                        "climateChangeMainMenu", "laserControlMainMenu", "lightSourceControlMainMenu", "togglePin0PulsedOutputToolStripMenuItem", "toggleAllPinsMainMenu",
                        "measureExposureTimeSeriesToolStripMenuItem", "TakeBackSpecButton", "TakeRefSpecButton", "autosaveAllAcquiredSpectraMainMenu" })
                    {
                        Console.WriteLine("CLICK " + item + " enabled=" + Field<ToolStripItem>(form, item).Enabled);
                        try { Click(form, item); } catch (Exception ex) { Console.WriteLine("EXC " + ex); }
                        PumpUntil(() => false, 2);
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                            if (!(f is MainForm) && f.Visible) { Console.WriteLine("OPEN " + f.GetType().Name + " " + f.Text); f.Close(); }
                    }
                });
                foreach (string s in u) Console.WriteLine("DIALOG " + s);
                Console.WriteLine("COUNT " + Field<SpectraSet>(form, "dataSet").Count);
                form.Close();
            }
        }
    }
}
