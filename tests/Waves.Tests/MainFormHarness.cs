using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RgbDriverKit;
using ScienceKit;
using Xunit;

namespace Waves.Tests
{
    /// <summary>
    /// Starts MainForm as Program does and drives it the way a user would: menu clicks, and answers to the
    /// dialogs that open on the way.
    /// </summary>
    internal static class MainFormHarness
    {
        public const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Members).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Members).Invoke(o, args);
        }

        public static bool PumpUntil(Func<bool> done, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Runs act while every other form that opens is handed to answer. A form that answer does not take
        /// (returns false) and that is modal is closed and listed in the result.
        /// </summary>
        public static List<string> WithDialogs(Func<Form, bool> answer, Action act)
        {
            List<string> unexpected = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            // A timer does not tick again while its handler waits in a dialog that an answer opened, so a second
            // one takes the forms that open meanwhile.
            System.Windows.Forms.Timer[] timers = { new System.Windows.Forms.Timer { Interval = 100 }, new System.Windows.Forms.Timer { Interval = 150 } };
            EventHandler tick = (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (!f.Visible || f is MainForm || !answered.Add(f)) continue;
                    bool taken = false;
                    try { taken = answer(f); }
                    finally { if (!taken) answered.Remove(f); }
                    if (taken) continue;
                    if (f.Modal)
                    {
                        unexpected.Add(f.GetType().Name + ": " + f.Text + " " + string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)));
                        f.Close();
                    }
                }
            };
            foreach (System.Windows.Forms.Timer timer in timers)
            {
                timer.Tick += tick;
                timer.Start();
            }
            try { act(); }
            finally { Array.ForEach(timers, t => t.Dispose()); }
            return unexpected;
        }

        /// <summary>
        /// Creates and shows MainForm as Program does; in the device dialog its Shown event opens, picks the
        /// simulated spectrometer or, with simulated false, cancels. Any other modal dialog fails the test.
        /// </summary>
        public static MainForm Start(bool simulated = true)
        {
            Properties.Settings.Default.FirstProgramStart = false;
            Properties.Settings.Default.WarnDeletingUnsaved = false;
            MainForm form = new MainForm();
            bool asked = false;
            List<string> unexpected = WithDialogs(f =>
            {
                // Shown also reads the command line, which here is the test host's.
                if (f.Text == "Error parsing command line") { f.Close(); return true; }
                if (!(f is DeviceSelectForm)) return false;
                ListBox list = Field<ListBox>(f, "PortListBox");
                list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("Simulat"));
                f.DialogResult = simulated ? DialogResult.OK : DialogResult.Cancel;
                asked = true;
                return true;
            }, () =>
            {
                form.Show();
                Assert.True(PumpUntil(() => simulated ? Field<Spectrometer>(form, "Spectr")?.IsOpen == true : asked));
            });
            Assert.Empty(unexpected);
            return form;
        }

        /// <summary>
        /// Answers Mono's form of a file dialog with file. The dialog is first moved to the file's folder: it refuses
        /// any file while its own folder is missing, as the desktop folder it falls back to is on a machine without
        /// a desktop.
        /// </summary>
        public static void AnswerFileDialog(FileDialog dialog, string file)
        {
            object view = typeof(FileDialog).GetField("mwfFileView", Members).GetValue(dialog);
            view.GetType().GetMethod("ChangeDirectory", new[] { typeof(object), typeof(string), typeof(string) })
                .Invoke(view, new object[] { null, Path.GetDirectoryName(file), typeof(FileDialog).GetProperty("CustomFilter", Members).GetValue(dialog) });
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Members).GetValue(dialog)).Text = file;
            ((Button)typeof(FileDialog).GetField("openSaveButton", Members).GetValue(dialog)).PerformClick();
        }

        /// <summary>Clicks the menu item or tool bar button that MainForm holds in the field of that name.</summary>
        public static void Click(MainForm form, string name)
        {
            Field<ToolStripItem>(form, name).PerformClick();
        }
    }
}
