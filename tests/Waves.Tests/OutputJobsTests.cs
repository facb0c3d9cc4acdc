/*
 * Starts MainForm through the harness, loads a generated spectrum file with two peaks and drives
 * the export, print, peak-export, clear, exit, help and plug-in menu items, answering every dialog
 * that opens through Answer or WithDialogs. All tests share the static Temp folder; StartWithFile
 * creates it and Dispose removes it after each test. Exported images and rendered PDF pages are
 * checked pixel by pixel, with WatermarkPixels for the grey watermark and HasPixel for text or
 * curves in given rectangles. Poppler runs the poppler-utils tools that find the printed PDF, list
 * its images and render it to PNG.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.CSharp;
using RgbDriverKit;
using SpectrumKit;
using Xunit;
using static Waves.Tests.MainFormHarness;

namespace Waves.Tests
{
    /// <summary>
    /// The file and output jobs of the main window, help and plug-ins, on a spectrum file with two peaks.
    /// </summary>
    public class OutputJobsTests : IDisposable
    {
        // Digits only: a printed page joins "ff" of the path into a ligature, which pdftotext does not read back.
        private static readonly string Temp = Path.Combine(Path.GetTempPath(), "output" + BitConverter.ToUInt64(Guid.NewGuid().ToByteArray(), 0));

        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose after it, so each test's
        /// files go away, though the folder name stays the same for the whole run.
        /// </summary>
        public void Dispose()
        {
            // Tests that only call Start never create the folder, and Directory.Delete throws on a
            // folder that does not exist.
            if (Directory.Exists(Temp))
                Directory.Delete(Temp, true);
        }

        /// <summary>
        /// Starts MainForm and opens a file with two Gaussian peaks, "Led A" at 500 nm and "Led B" at 600 nm,
        /// sample name "Leaf" and one line the reader does not know.
        /// </summary>
        private static MainForm StartWithFile(out SpectraSet data, bool simulated = false)
        {
            // Does nothing when the folder is already there.
            Directory.CreateDirectory(Temp);
            string file = Path.Combine(Temp, "leds.spc");
            StringBuilder text = new StringBuilder("Waves spectrum data\nSample name:\tLeaf\nBogus line\nWavelength [nm]\tLed A\tLed B\n");
            // The file has 301 rows, 400 to 700 nm. Each value is a baseline of 20 plus 0 to 10
            // from the modulo, plus a Gaussian with a 5 nm width parameter. At 500 nm Led A is 20
            // + 18500 % 11 (= 9) + 1000 = 1029, and its FWHM is 2·5·√ln2 ≈ 8.33 nm, which is what
            // the peak test checks.
            for (int wl = 400; wl <= 700; wl++)
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\n", wl,
                    20 + wl * 37 % 11 + 1000 * Math.Exp(-Math.Pow((wl - 500) / 5.0, 2)), 20 + wl * 53 % 7 + 500 * Math.Exp(-Math.Pow((wl - 600) / 5.0, 2)));
            File.WriteAllText(file, text.ToString());
            // With simulated false the device dialog is cancelled, so no spectrometer is open.
            MainForm form = Start(simulated);
            // Calls OpenSpectrumUI directly with the path, so no file dialog has to be answered.
            Call(form, "OpenSpectrumUI", file);
            // This is the form's own SpectraSet, so later asserts see what the menu actions do to
            // it.
            data = Field<SpectraSet>(form, "dataSet");
            Assert.Equal(2, data.Count);
            return form;
        }

        /// <summary>
        /// Runs act and answers its dialogs: a file dialog with file, the image size dialog with 50 x 40 mm at
        /// dpi (100 unless asked), the print dialog with the PDF printer (portrait if asked), a message box with reply.
        /// Returns the message boxes as "caption: text".
        /// </summary>
        private static List<string> Answer(Action act, string file = null, DialogResult reply = DialogResult.OK, bool portrait = false, int dpi = 100)
        {
            List<string> messages = new List<string>();
            List<string> unexpected = WithDialogs(f =>
            {
                // Matched by type name, and its text is read from a private field.
                if (f.GetType().Name == "MessageBoxForm")
                {
                    messages.Add(f.Text + ": " + Field<string>(f, "msgbox_text"));
                    // The caller's reply becomes the result that the code under test reads from
                    // the box.
                    f.DialogResult = reply;
                }
                else if (f.GetType().GetField("owner", Members)?.GetValue(f) is FileDialog dialog && file != null)
                {
                    // When file is null, a file dialog falls through every branch to return false.
                    // Being modal, it is then closed and listed as unexpected, which fails the
                    // test.
                    AnswerFileDialog(dialog, file);
                }
                else if (f is SelectImageSizeForm size)
                {
                    // 50 x 40 mm at 100 dpi is 196.85 x 157.48 pixels, and the export test expects
                    // 197 x 157.
                    size.ImageWidth = 50;
                    size.ImageHeight = 40;
                    size.ImageResolution = dpi;
                    size.DialogResult = DialogResult.OK;
                }
                else if (f is PrintForm print)
                {
                    // "PDF" is the CUPS queue that the print test checks is installed.
                    Field<ComboBox>(print, "printerComboBox").SelectedItem = "PDF";
                    Field<RadioButton>(print, portrait ? "portraitRadioButton" : "landscapeRadioButton").Checked = true;
                    print.DialogResult = DialogResult.OK;
                }
                else
                    return false;
                // Returning true keeps the form in WithDialogs' answered set, so later ticks leave
                // it alone.
                return true;
            }, act);
            Assert.Empty(unexpected);
            return messages;
        }

        /// <summary>Runs a program of poppler-utils and returns what it writes, "" while its file is incomplete.</summary>
        private static string Poppler(string program, string args)
        {
            // UseShellExecute must be false for standard output to be redirected.
            using (Process p = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // The output is read to its end before WaitForExit, so a full pipe cannot block
                // the child while the test waits for it.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // A failing run gives "", so a PumpUntil poll just tries again until CUPS has
                // finished writing the file.
                return p.ExitCode == 0 ? output : "";
            }
        }

        /// <summary>Counts the pixels within r that have the grey of the watermark placeholder over white.</summary>
        private static int WatermarkPixels(Bitmap bm, Rectangle r)
        {
            // Only equal-channel greys from 200 to 212 count. For example (206,206,206) counts,
            // but white (255,255,255) and black do not.
            int n = 0;
            for (int x = r.Left; x < r.Right; x++)
                for (int y = r.Top; y < r.Bottom; y++)
                {
                    Color c = bm.GetPixel(x, y);
                    if (c.R == c.G && c.G == c.B && c.R >= 200 && c.R <= 212) n++;
                }
            return n;
        }

        /// <summary>Tells whether a pixel within r has a colour that fits.</summary>
        private static bool HasPixel(Bitmap bm, Rectangle r, Func<Color, bool> fits)
        {
            // Index i walks r row by row: with a width of 190, i = 195 is column r.X + 5 of row
            // r.Y + 1. Any stops at the first pixel that fits.
            return Enumerable.Range(0, r.Width * r.Height).Any(i => fits(bm.GetPixel(r.X + i % r.Width, r.Y + i / r.Width)));
        }

        [Fact]
        public void FileImportLogTellsWhatTheLastFileHeld()
        {
            using (MainForm form = StartWithFile(out SpectraSet data))
            {
                // Single also checks that the log comes as exactly one message box.
                string log = Answer(() => Click(form, "fileImportLogMainMenu")).Single();
                Assert.Contains("Line 3 not understood: Bogus line", log);
                // 301 is the number of rows from 400 to 700 nm written by StartWithFile.
                Assert.Contains("2 spectra with 301 wavelengths (400 to 700 nm) loaded.", log);

                // A file without spectra is refused, keeps the list, and the log says why.
                string empty = Path.Combine(Temp, "empty.spc");
                // Only the header line, with no wavelength rows.
                File.WriteAllText(empty, "Waves spectrum data\n");
                Assert.Equal("Can't open spectrum file: No spectrum data found in empty.spc.", Answer(() => Call(form, "OpenSpectrumUI", empty)).Single());
                // The refused file leaves the two loaded spectra in place.
                Assert.Equal(2, data.Count);
                // The log now describes only the refused file, so it ends with its reason.
                Assert.EndsWith("No spectrum data found in empty.spc." + Environment.NewLine, Answer(() => Click(form, "fileImportLogMainMenu")).Single());
                form.Close();
            }
        }

        [Fact]
        public void ExportWritesEachFormatWithWatermarkWhileNoRealDeviceWasOpened()
        {
            using (MainForm form = StartWithFile(out SpectraSet data, simulated: true))
            {
                List<string> messages = new List<string>();
                // The extension of each target file selects the image format that is written.
                foreach (string ext in new[] { "pdf", "png", "tif", "bmp", "jpg" })
                    messages.AddRange(Answer(() => Click(form, "exportDiagramToolStripMenuItem"), Path.Combine(Temp, "diagram." + ext)));
                messages.AddRange(Answer(() => Click(form, "exportDiagramToolStripMenuItem"), Path.Combine(Temp, "diagram300.png"), dpi: 300));

                // The simulated spectrometer is no Qstick or RgbSpectrometer: the notice comes once, the
                // watermark goes into every file.
                Assert.NotEqual(398, Properties.Settings.Default.DataCalibrOffset);
                // Six exports, one notice: the evaluation message is shown only the first time.
                Assert.StartsWith("Evaluation mode: A watermark logo will be included on the exported image.", messages.Single());
                // "/Subtype/Image" marks an image object embedded in the PDF, where the watermark
                // is expected.
                Assert.Contains("/Subtype/Image", File.ReadAllText(Path.Combine(Temp, "diagram.pdf")));
                ImageFormat[] formats = { ImageFormat.Png, ImageFormat.Tiff, ImageFormat.Bmp, ImageFormat.Jpeg };
                string[] files = { "diagram.png", "diagram.tif", "diagram.bmp", "diagram.jpg" };
                for (int i = 0; i < files.Length; i++)
                    using (Bitmap bm = new Bitmap(Path.Combine(Temp, files[i])))
                    {
                        // 50 x 40 mm at 100 dpi
                        Assert.Equal(formats[i].Guid, bm.RawFormat.Guid);
                        // 197 x 157 is 50 x 40 mm at 100 dpi, rounded.
                        Assert.Equal(new Size(197, 157), bm.Size);
                        // Only the PNG is checked for the watermark; the rectangle is its upper
                        // right quarter, x 98 to 196 and y 0 to 77.
                        if (i == 0)
                            Assert.InRange(WatermarkPixels(bm, new Rectangle(98, 0, 99, 78)), 300, 2000);
                    }
                // The chosen image width is kept in the settings.
                Assert.Equal(50f, Properties.Settings.Default.ExportImageWidth);

                // At 300 dpi the text sits where it sits at 100 dpi, scaled: each grey pixel of the tick labels and
                // axis titles at 100 dpi has a dark pixel within 4 pixels of its place, times 3, at 300 dpi.
                using (Bitmap small = new Bitmap(Path.Combine(Temp, "diagram.png")), large = new Bitmap(Path.Combine(Temp, "diagram300.png")))
                {
                    // The same size at 300 dpi: 590.55 x 472.44 pixels.
                    Assert.Equal(new Size(591, 472), large.Size);
                    // A pixel counts as dark when none of its channels reaches 110.
                    Func<Color, bool> dark = c => Math.Max(c.R, Math.Max(c.G, c.B)) < 110;
                    // Keeps dark pixels whose red equals blue and is above zero, which leaves out
                    // pure black.
                    Point[] text = (from x in Enumerable.Range(0, small.Width) from y in Enumerable.Range(0, small.Height)
                                    let c = small.GetPixel(x, y) where dark(c) && c.R > 0 && c.R == c.B select new Point(x, y)).ToArray();
                    // The 27-pixel window runs from 3p − 12 to 3p + 14, which covers the 3 x 3
                    // block that a pixel at p becomes plus 12 pixels on each side. For p.X = 10
                    // that is x 18 to 44.
                    int near = text.Count(p => (from x in Enumerable.Range(3 * p.X - 12, 27) from y in Enumerable.Range(3 * p.Y - 12, 27)
                                                where x >= 0 && y >= 0 && x < large.Width && y < large.Height select large.GetPixel(x, y)).Any(dark));
                    // The lower bound makes sure text was found at all, so the ratio below means
                    // something.
                    Assert.InRange(text.Length, 200, 1000);
                    // At least 90 percent of the small image's text pixels must have a dark
                    // counterpart.
                    Assert.InRange(near, text.Length * 9 / 10, text.Length);
                }

                // An extension of no known format writes nothing.
                string gif = Path.Combine(Temp, "diagram.gif");
                // The error message comes instead of a file dialog error, and Single shows it is
                // the only box.
                Assert.Equal("Can't export diagram: Unknown file format '.gif'.", Answer(() => Click(form, "exportDiagramToolStripMenuItem"), gif).Single());
                Assert.False(File.Exists(gif));
                form.Close();
            }
        }

        [Fact]
        public void PrintGoesToThePdfPrinterAndDrawsDiagramLegendTableAndWatermark()
        {
            // The printer combo box answer in Answer depends on this queue.
            Assert.Contains("PDF", System.Drawing.Printing.PrinterSettings.InstalledPrinters.Cast<string>());
            // The PDF printer of CUPS writes each job into PDF in the user's home folder.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            // CUPS writes into this folder; it is created so that GetFiles does not throw before
            // the first job.
            Directory.CreateDirectory(dir);
            using (MainForm form = StartWithFile(out SpectraSet data))
            {
                // Each layout is printed and its page drawn at 100 dpi, where a unit of the page code is a pixel: the
                // legend of the landscape page, the table below the diagram of the portrait page (Led B in red), the x
                // tick labels below the x axis 40 units above the diagram's bottom, and the watermark.
                List<string> messages = new List<string>();
                // Landscape first, then portrait.
                foreach (bool landscape in new[] { true, false })
                {
                    // A snapshot of the folder, so the new job can be told from older PDFs.
                    string[] before = Directory.GetFiles(dir);
                    messages.AddRange(Answer(() => Click(form, "printMainMenu"), portrait: !landscape));
                    string page = null;
                    // The new PDF must hold the spectrum file name in its text. It can take up to
                    // 60 s, since the job goes through CUPS.
                    Assert.True(PumpUntil(() => (page = Directory.GetFiles(dir).Except(before)
                        .FirstOrDefault(f => Poppler("pdftotext", "\"" + f + "\" -").Contains(data.Filename))) != null, 60));
                    // The watermark shows up in the pdfimages list as an image.
                    Assert.Contains(" image ", Poppler("pdfimages", "-list \"" + page + "\""));
                    // At 100 dpi one page unit is one pixel. With -singlefile the output name is
                    // page.png, with no page number added.
                    Poppler("pdftoppm", "-png -r 100 -singlefile \"" + page + "\" \"" + Path.Combine(Temp, "page") + "\"");
                    // Removing the job keeps the printer folder from filling up across runs.
                    File.Delete(page);
                    using (Bitmap bm = new Bitmap(Path.Combine(Temp, "page.png")))
                    {
                        // The margins are 100 pixels on each side.
                        Rectangle margins = new Rectangle(100, 100, bm.Width - 200, bm.Height - 200);
                        // The landscape diagram fills the margins and the portrait one the upper
                        // half. On a page 1100 pixels tall, portrait gives 100 + 450 − 40 = 510.
                        int axis = 100 + (landscape ? margins.Height : margins.Height / 2) - 40;
                        // Landscape looks at the legend box; portrait looks at the 200 pixels
                        // below the diagram, where the table is.
                        Rectangle text = landscape ? new Rectangle(880, 200, 190, 80) : new Rectangle(100, 100 + margins.Height / 2, margins.Width, 200);
                        // A red pixel there is Led B's entry.
                        Assert.True(HasPixel(bm, text, c => c.R > 200 && c.G < 80 && c.B < 80));
                        // The tick labels are looked for in a 12-pixel band starting 3 pixels
                        // below the axis.
                        Assert.True(HasPixel(bm, new Rectangle(250, axis + 3, margins.Width - 200, 12), c => c.R < 110 && c.R == c.B));
                        // The watermark sits in the upper right of the page, within the top
                        // quarter of the margins.
                        Assert.InRange(WatermarkPixels(bm, new Rectangle(bm.Width / 2, 100, bm.Width / 2 - 100, margins.Height / 4)), 2000, 30000);
                    }
                }
                // Two print jobs, one evaluation notice.
                Assert.StartsWith("Evaluation mode: A watermark logo will be included on the printed page.", messages.Single());
                form.Close();
            }
        }

        [Fact]
        public void ExportPeaksWritesThePeakTableOfTheSelectedSpectrum()
        {
            using (MainForm form = StartWithFile(out SpectraSet data))
            {
                // Without a selection nothing is asked and nothing written.
                Assert.Empty(Answer(() => Click(form, "exportPeaksToolStripMenuItem")));

                string file = Path.Combine(Temp, "peaks.dat");
                // Selects Led A, the spectrum whose 1000-high peak is at 500 nm.
                data.SelectedIndex = 0;
                // The third parameter of Answer is the file name given to the save dialog.
                Answer(() => Click(form, "exportPeaksToolStripMenuItem"), file);
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(new[] { "Peaks in Led A", "Wavelength [nm]\tHeight\tFWHM [nm]" }, lines.Take(2));
                // Single also checks that the 0 to 10 baseline noise gives no second peak.
                double[] peak = lines.Skip(2).Single().Split('\t').Select(double.Parse).ToArray();
                Assert.InRange(peak[0], 499.5, 500.5);
                // Expected near 1029, the baseline plus the peak at 500 nm.
                Assert.InRange(peak[1], 1020, 1040);
                // Expected near the Gaussian's 8.33 nm.
                Assert.InRange(peak[2], 8, 9);
                form.Close();
            }
        }

        [Fact]
        public void OutputJobsNeedSpectra()
        {
            // Start(false) cancels the device dialog and loads no file, so the data set is empty.
            using (MainForm form = Start(false))
            {
                foreach (string item in new[] { "exportDiagramToolStripMenuItem", "exportPeaksToolStripMenuItem", "printMainMenu", "clearAllMainMenu" })
                {
                    // The items are disabled while there is no spectrum.
                    Assert.False(Field<ToolStripItem>(form, item).Enabled);
                    // Clicking them opens no dialog and no message.
                    Assert.Empty(Answer(() => Click(form, item)));
                }
                form.Close();
            }
        }

        [Fact]
        public void ClearAllAndExitAskAboutUnsavedSpectraAndExitStoresTheWindow()
        {
            // There is no using here: exit disposes the form itself.
            MainForm form = StartWithFile(out SpectraSet data);
            // Start turned this warning off; it is needed here for the prompts.
            Properties.Settings.Default.WarnDeletingUnsaved = true;
            // Marks the data as changed, so the clear and exit prompts below treat it as unsaved.
            data.DoDataChanged(-1, false, true, false, true);

            // Cancel stops the exit, so the form stays open.
            Assert.StartsWith("Closing Waves: Do you want to save the modified spectrum data to", Answer(() => Click(form, "exitToolStripMenuItem"), reply: DialogResult.Cancel).Single());
            Assert.False(form.IsDisposed);
            // No keeps both spectra.
            Assert.StartsWith("Clear all: The spectra have not been saved.", Answer(() => Click(form, "clearAllMainMenu"), reply: DialogResult.No).Single());
            Assert.Equal(2, data.Count);
            // Yes empties the data set.
            Answer(() => Click(form, "clearAllMainMenu"), reply: DialogResult.Yes);
            Assert.Equal(0, data.Count);

            // Nothing is left to save: exit closes and stores the window and the settings.
            form.Location = new Point(31, 47);
            // With nothing unsaved, no message box comes.
            Assert.Empty(Answer(() => Click(form, "exitToolStripMenuItem")));
            Assert.True(form.IsDisposed);
            // Reload reads the stored settings again, so a match shows that exit saved them.
            Properties.Settings.Default.Reload();
            Assert.Equal(new Point(31, 47), Properties.Settings.Default.WindowLocation);
        }

        [Fact]
        public void HelpShowsSystemInformationAndAboutAndStartsNoOutsideHost()
        {
            using (MainForm form = Start(false))
            {
                // The system information comes as a single message box.
                string info = Answer(() => Click(form, "systemInformationMainMenu")).Single();
                Assert.Contains(CalibratedSpectrometer.CalibrationDataPath, info);
                Assert.EndsWith("NI-VISA runtime not installed.", info);

                string about = null;
                // The about box is handled directly because Answer would fail it as unknown; it is
                // read and then closed.
                WithDialogs(f =>
                {
                    if (!(f is AboutBox1)) return false;
                    about = f.Text + ": " + Field<Label>(f, "versionLabel").Text;
                    f.Close();
                    return true;
                }, () => Click(form, "aboutMainMenu"));
                // The version shown is the version of the program's assembly.
                Assert.Equal("About Waves: Version " + typeof(MainForm).Assembly.GetName().Version, about);

                // The FAQ ships beside the exe; under Mono a document that is no program can't be started, and
                // the handler says so.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "WavesFAQ.htm")));
                Assert.All(Answer(() => Click(form, "FaqMainMenu")), m => Assert.StartsWith("Cannot open FAQ file", m));

                // The support and update addresses are empty by default: nothing is started.
                Assert.Equal("", Properties.Settings.Default.TechnicalSupportURL + Properties.Settings.Default.CheckUpdatesURL);
                // The support and update items both report the same empty file name.
                Assert.Equal(Enumerable.Repeat("Cannot open support website: Cannot start process because a file name has not been provided.", 2),
                    Answer(() => Click(form, "technicalSupportMainMenu")).Concat(Answer(() => Click(form, "UpdateCheckMainMenu"))));
                form.Close();
            }
        }

        [Fact]
        public void PluginsBesideTheExeGetTheSpectrumTheSpectrometerAndTheDataSet()
        {
            // EmptyEvaluation gets no properties, which makes it the plug-in to be refused.
            string[] names = { "TestEvaluation", "TestMeasurement", "TestConfiguration", "EmptyEvaluation" };
            string[] properties = {
                "public SpectrumKit.Spectrum Spectrum { get; set; } public byte[] UserData { get; set; }",
                "public RgbDriverKit.Spectrometer Spectrometer { get; set; } public SpectrumKit.SpectraSet DataSet { get; set; }",
                "public RgbDriverKit.Spectrometer Spectrometer { get; set; } public SpectrumKit.SpectraSet DataSet { get; set; }",
                "" };
            // The DLLs go into the folder of the running program, beside the exe.
            string[] dlls = names.Select(n => Path.Combine(Application.StartupPath, n + ".dll")).ToArray();
            // The finally removes the DLLs even when an assert fails.
            try
            {
                // Each DLL holds one PluginForm class with the given properties, and it must
                // compile without errors.
                using (CSharpCodeProvider compiler = new CSharpCodeProvider())
                    for (int i = 0; i < names.Length; i++)
                        Assert.Empty(compiler.CompileAssemblyFromSource(new CompilerParameters(new[] { "System.dll", "System.Windows.Forms.dll",
                            typeof(Spectrum).Assembly.Location, typeof(Spectrometer).Assembly.Location }, dlls[i]),
                            "public class PluginForm : System.Windows.Forms.Form { " + properties[i] + " }").Errors);

                using (MainForm form = StartWithFile(out SpectraSet data, simulated: true))
                {
                    ToolStripItem Item(string menu, string text) => Field<ToolStripMenuItem>(form, menu).DropDownItems.Cast<ToolStripItem>().Single(x => x.Text == text);
                    object Get(Form f, string property) => f.GetType().GetProperty(property).GetValue(f);

                    // The selection is set before the plug-in opens, so its Spectrum starts as Led
                    // B.
                    data.SelectedIndex = 1;
                    Item("customEvaluationMainMenu", "Test").PerformClick();
                    Form evaluation = Field<Form>(form, "evaluationPluginForm");
                    Assert.Same(data.Items[1], Get(evaluation, "Spectrum"));
                    data.SelectedIndex = 0;
                    // Spectrum changes with the selection after the form is open.
                    Assert.Same(data.Items[0], Get(evaluation, "Spectrum"));

                    Item("CustomMeasurementMainMenu", "Test").PerformClick();
                    Form measurement = Field<Form>(form, "measurementPluginForm");
                    Assert.Same(Field<Spectrometer>(form, "Spectr"), Get(measurement, "Spectrometer"));
                    Assert.Same(data, Get(measurement, "DataSet"));

                    object[] configured = null;
                    // The configuration plug-in opens modally, so its values are read inside
                    // WithDialogs and the form is closed there.
                    WithDialogs(f =>
                    {
                        if (f.GetType().Name != "PluginForm" || !f.Modal) return false;
                        configured = new[] { Get(f, "Spectrometer"), Get(f, "DataSet") };
                        f.Close();
                        return true;
                    }, () => Item("customConfigurationMainMenu", "Test").PerformClick());
                    // Assert.Equal compares the arrays element by element.
                    Assert.Equal(new object[] { Field<Spectrometer>(form, "Spectr"), data }, configured);

                    // A plug-in without a form of the right shape is refused.
                    Assert.Equal("Cannot open evaluation plugin: No suitable class found in plugin.", Answer(() => Item("customEvaluationMainMenu", "Empty").PerformClick()).Single());
                    form.Close();
                }
            }
            finally
            {
                // File.Delete does not throw for a file that is not there.
                foreach (string dll in dlls)
                    File.Delete(dll);
            }
        }
    }
}
