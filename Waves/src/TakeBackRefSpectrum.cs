/*
 * Takes one background or reference spectrum from the caller-supplied Spectrometer, shows it in a
 * diagram and hands it back through the public Spectrum field. Spectr and IsRefSpectrum must be
 * set before the form is shown, because the Shown handler reads both. The Shown handler optionally
 * loads a reference-sample spectrum and then calls TakeSpectrum. TakeSpectrum polls the device
 * while pumping UI messages and copies the raw result into originalSpectrum. CalcSpectrum then
 * derives Spectrum and its value range, and DrawDiagram plots them. A Cancel click during an
 * exposure only sets a flag, which the polling loop reads.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using RgbDriverKit;
using DeviceSupport;
using SpectrumKit;
using ScienceKit;
using Waves.Properties;

namespace Waves
{
    public partial class TakeBackRefSpectrum : Form
    {
        public TakeBackRefSpectrum()
        {
            InitializeComponent();
            // OK stays disabled until TakeSpectrum has stored a spectrum successfully.
            okButton.Enabled = false;
        }

        public Spectrometer Spectr { get; set; }
        /// <summary>
        /// Counts extra exposures that are taken and thrown away before the one that is kept.
        /// TakeSpectrum resets it to zero, so Try Again takes only the kept exposure.
        /// </summary>
        public int NumDummySpectra { get { return numDummySpectra; } set { numDummySpectra = value; } }

        private int numDummySpectra;

        /// <summary>
        /// Setting this picks the wording used in labels and message boxes. For a background
        /// spectrum it also unchecks calibration and hides the calibration group, so the spectrum
        /// is never divided by a reference-sample spectrum.
        /// </summary>
        public bool IsRefSpectrum
        {
            get { return isRefSpectrum; }
            set
            {
                isRefSpectrum = value;
                if (isRefSpectrum)
                {
                    specstr = "reference";
                    Text = "Reference spectrum";
                }
                else
                {
                    specstr = "background";
                    Text = "Background spectrum";
                    UseReflCalCheckBox.Checked = false;
                }
                StatusLabel2.Text = "New " + specstr + " spectrum:";
                ReflCalGroupBox.Visible = IsRefSpectrum;
            }
        }

        private bool isRefSpectrum;
        private string specstr;
        /// <summary>
        /// Result for the caller. It is null after a failed exposure.
        /// </summary>
        public double[] Spectrum;
        /// <summary>
        /// Raw device values as doubles, allocated to pixelCount in the Shown handler.
        /// </summary>
        private double[] originalSpectrum;
        private double minValue, maxValue;
        private int pixelCount;
        private double[] lambdas;
        private bool inProgress;
        private bool cancelButtonClicked;
        /// <summary>
        /// Reference-sample spectrum resampled onto lambdas, or null when calibration is off or
        /// failed to load.
        /// </summary>
        private double[] reflCalSpectrum;

        private void TakeBackRefSpectrum_Shown(object sender, EventArgs e)
        {
            // Without a spectrometer there is nothing to measure, so the dialog closes at once.
            if (Spectr == null)
            {
                Close();
                return;
            }

            pixelCount = Spectr.PixelCount;

            lambdas = Spectr.GetWavelengths();
            originalSpectrum = new double[pixelCount];

            if (isRefSpectrum)
            {
                // Restores the saved checkbox state and loads the stored file before the first
                // exposure, so the first result is already calibrated.
                UseReflCalCheckBox.Checked = Settings.Default.UseReferenceSampleSpectrum;
                LoadReflCalSpectrum(false);
            }
            
            TakeSpectrum();
        }

        private void TakeSpectrum()
        {
            okButton.Enabled = false;
            tryAgainButton.Enabled = false;
            inProgress = true;
            try
            {
                StatusLabel1.Visible = true;
                diagramControl1.Visible = false;
                StatusLabel2.Visible = false;
                Cursor.Current = Cursors.WaitCursor;
                Spectr.UseExternalTrigger = false;
                float[] spect;
                // The count is copied and the property is cleared, so only the first run of this
                // method takes dummy exposures.
                int num = numDummySpectra;
                numDummySpectra = 0;
                // Runs num+1 times and keeps only the last spectrum. For example, with 2 dummies,
                // num goes 2, 1, 0: the first two passes show "dummy", the third shows the real
                // text, num becomes -1 and the loop ends.
                do
                {
                    if (num > 0)
                        StatusLabel1.Text = "Taking dummy spectrum ...";
                    else
                        StatusLabel1.Text = "Taking " + specstr + " spectrum ...";
                    num--;
                    Spectr.StartExposure();
                    DateTime startTime = DateTime.Now;
                    // Allows the exposure plus 2, per averaged scan plus one. For example,
                    // ExposureTime 0.5 and Averaging 3 give (0.5+2)*4 = 10 seconds.
                    TimeSpan timeout = TimeSpan.FromSeconds((Spectr.ExposureTime + 2) * (Spectr.Averaging + 1));
                    // Sleeping 20 ms and calling DoEvents keeps the form responsive, so a Cancel
                    // click can set cancelButtonClicked while the exposure runs.
                    while (Spectr.Status == SpectrometerStatus.Waiting || Spectr.Status == SpectrometerStatus.Integrating)
                    {
                        Thread.Sleep(20);
                        Application.DoEvents();
                        if (cancelButtonClicked)
                        {
                            // Stops the device, and setting DialogResult closes the modal dialog.
                            // The return skips the final status reset below.
                            Spectr.CancelExposure();
                            Cursor.Current = Cursors.Default;
                            DialogResult = DialogResult.Cancel;
                            return;
                        }
                        if (DateTime.Now - startTime > timeout)
                            throw new Exception("Timeout while waiting for exposure to be finished");
                    }
                    spect = Spectr.GetSpectrum();
                }
                while (num >= 0);
                // Only calibrated spectrometers are checked for overload. Above 1 the user is
                // warned, but the spectrum is still accepted.
                if (Spectr is CalibratedSpectrometer)
                {
                    if (Spectr.LoadLevel > 1)
                    {
                        MessageBox.Show("Sensor overload. Please reduce the exposure time and take a new " + specstr + " spectrum." + Environment.NewLine + Environment.NewLine +
                            "You can ignore this warning, but using this " + specstr + " spectrum may cause inaccurate measurements.", "Sensor overload", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // Copies only the first pixelCount values, converting float to double.
                for (int i = 0; i < pixelCount; i++)
                    originalSpectrum[i] = spect[i];

                CalcSpectrum();
                okButton.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Can't take " + specstr + " spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Null makes DrawDiagram hide the plot, and OK stays disabled.
                Spectrum = null;
            }
            // Reached after success or failure, so the user can always retry with Try Again.
            Cursor.Current = Cursors.Default;
            StatusLabel1.Visible = false;
            inProgress = false;
            tryAgainButton.Enabled = true;
            tryAgainButton.Visible = true;
        }

        private void CalcSpectrum()
        {
            Spectrum = new double[pixelCount];

            // Starting at the opposite float extremes lets the first pixel set both bounds.
            maxValue = float.MinValue;
            minValue = float.MaxValue;

            // The range covers both the divided curve and the raw curve, because DrawDiagram plots
            // both. For example, raw 2000 over calibration 0.8 gives 2500, so the maximum is at
            // least 2500.
            if (reflCalSpectrum != null)
            {
                for (int i = 0; i < pixelCount; i++)
                {
                    Spectrum[i] = originalSpectrum[i] / reflCalSpectrum[i];

                    if (Spectrum[i] > maxValue)
                        maxValue = Spectrum[i];
                    if (Spectrum[i] < minValue)
                        minValue = Spectrum[i];
                    if (originalSpectrum[i] > maxValue)
                        maxValue = originalSpectrum[i];
                    if (originalSpectrum[i] < minValue)
                        minValue = originalSpectrum[i];

                }
            }
            else
            {
                for (int i = 0; i < pixelCount; i++)
                {
                    Spectrum[i] = originalSpectrum[i];
                    if (Spectrum[i] > maxValue)
                        maxValue = Spectrum[i];
                    if (Spectrum[i] < minValue)
                        minValue = Spectrum[i];
                }
            }

            DrawDiagram();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // During an exposure the polling loop in TakeSpectrum must cancel the device itself,
            // so only the flag is set here.
            if (inProgress)
            {
                cancelButtonClicked = true;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }


        private void tryAgainButton_Click(object sender, EventArgs e)
        {
            TakeSpectrum();
        }

        private void TakeBackRefSpectrum_SizeChanged(object sender, EventArgs e)
        {
            DrawDiagram();
        }

        private void DrawDiagram()
        {
            // With no spectrum, the plot and its caption stay hidden.
            if (Spectrum == null)
            {
                diagramControl1.Visible = false;
                StatusLabel2.Visible = false;
                return;
            }

            try
            {
                // The X axis spans the first to the last wavelength. The Y axis uses the range
                // computed by CalcSpectrum.
                diagramControl1.MinX = (float)lambdas[0];
                diagramControl1.MaxX = (float)lambdas[pixelCount - 1];
                diagramControl1.MinY = (float)minValue;
                diagramControl1.MaxY = (float)maxValue;
                diagramControl1.Start();
                diagramControl1.DrawGrid();
                diagramControl1.DrawAxes();

                // Maroon is the resulting spectrum. When calibration is active, the raw
                // measurement is added in gray.
                diagramControl1.DrawLinesFromArray(Pens.Maroon, lambdas, Spectrum, 0, pixelCount, CurveStyle.DrawLine);
                if (reflCalSpectrum != null)
                    diagramControl1.DrawLinesFromArray(Pens.Gray, lambdas, originalSpectrum, 0, pixelCount, CurveStyle.DrawLine);
            }
            catch (Exception ex)
            {
                // A drawing error is shown as text inside the diagram instead of being raised.
                diagramControl1.DrawLabel(Brushes.Black, diagramControl1.MinX, diagramControl1.MaxY, 20, 20, LabelPosition.BottomRight, LabelOrientation.Horizontal, ex.Message);
            }

            diagramControl1.Finish();
            diagramControl1.Visible = true;
            StatusLabel2.Visible = true;
        }

        private void ReflCalButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Title = "Choose reference sample spectrum file";
                openFileDialog.Filter = "Spectrum data files|*.spz;*.spc|All files|*.*";
                openFileDialog.DefaultExt = "spz";
                try
                {
                    // Errors from an unusable stored path are ignored, so the dialog still opens
                    // with its defaults.
                    openFileDialog.InitialDirectory = Path.GetDirectoryName(Settings.Default.ReferenceSampeSpectrumFile);
                    openFileDialog.FileName = Path.GetFileName(Settings.Default.ReferenceSampeSpectrumFile);
                }
                catch { };

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // The checkbox and the stored path are set first, because LoadReflCalSpectrum
                    // reads both.
                    UseReflCalCheckBox.Checked = true;
                    Settings.Default.ReferenceSampeSpectrumFile = openFileDialog.FileName;
                    LoadReflCalSpectrum(true); // Load file
                }
            }
        }

        /// <summary>
        /// Clears any previous calibration and, if the box is checked, loads the first spectrum in
        /// the file and samples it at every wavelength of this device. A missing file or a load
        /// error unchecks the box and leaves reflCalSpectrum null. IsNewFile only controls the
        /// multiple-spectra warning. The final state is saved and Spectrum is recalculated.
        /// </summary>
        private void LoadReflCalSpectrum(bool IsNewFile)
        {
            string filename = Settings.Default.ReferenceSampeSpectrumFile;
            reflCalSpectrum = null;
            ReflCalFilenameTextBox.Text = filename;
            if (UseReflCalCheckBox.Checked)
            {
                if (!File.Exists(filename))
                {
                    UseReflCalCheckBox.Checked = false;
                    MessageBox.Show("The reference sample spectrum file cannot be found.", "File not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    SpectraSet set = new SpectraSet();
                    try
                    {
                        set.LoadSet(filename);
                        // A file with no spectra goes to the same error path as a failed load.
                        if (set.Count == 0)
                            throw new Exception("Cannot find any spectrum in this file.");
                        if (IsNewFile && (set.Count > 1))
                            MessageBox.Show("This file contains multiple spectra. The first spectrum (" + set.Items[0].Name + ") is going to be used.", "Multiple spectra found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        reflCalSpectrum = new double[pixelCount];
                        for (int i = 0; i < pixelCount; i++)
                            reflCalSpectrum[i] = set.Items[0].InterpolateValue(lambdas[i]);                       
                    }
                    catch (Exception ex)
                    {
                        UseReflCalCheckBox.Checked = false;
                        reflCalSpectrum = null;
                        MessageBox.Show(ex.Message, "Cannot load reference sample spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            // Stores the outcome, so a failed load is saved as unchecked.
            Settings.Default.UseReferenceSampleSpectrum = UseReflCalCheckBox.Checked;
            CalcSpectrum();
        }

        private void UseReflCalCheckBox_Click(object sender, EventArgs e)
        {
            if (UseReflCalCheckBox.Checked)
            {
                // Checking the box with no existing file opens the file chooser instead, which
                // then handles loading.
                if (!File.Exists(Settings.Default.ReferenceSampeSpectrumFile))
                {
                    ReflCalButton_Click(this, EventArgs.Empty); // Choose file
                    return;
                }
            }
            // Also reached when the box is unchecked. LoadReflCalSpectrum then just clears the
            // calibration and recalculates.
            LoadReflCalSpectrum(false); // Apply settings
        }
    }
}
