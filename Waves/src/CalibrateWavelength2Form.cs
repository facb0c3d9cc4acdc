/*
 * Lets the user fit a cubic pixel-to-wavelength polynomial to a measured line-source spectrum and
 * optionally store it on the spectrometer. When shown, the form loads every CalibrationLines*.dat
 * file in the application folder as a list of reference wavelengths. Start filters the chosen list
 * to the entered range and hands it, with the spectrum, to one of two nested search classes:
 * FourPeaksWavelengthCalibration, which tries seed combinations exhaustively, or
 * EvolutionaryWavelengthCalibration. Both run synchronously on the UI thread and call back through
 * their DoEvents and NewBestFit events, which pump window messages, pass Stop on as Cancel and
 * redraw the model and deviation diagrams. The coefficient boxes hold the result, and closing with
 * OK writes them to the assigned Spectr device.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ScienceKit;
using SpectrumKit;
using System.Diagnostics;
using RgbDriverKit;
using System.Globalization;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Waves
{
    public partial class CalibrateWavelength2Form : Form
    {
        /// <summary>
        /// False when there is no spectrum or no readable reference file; SetUIEnabled then keeps
        /// Start disabled. Recomputed each time the form is shown.
        /// </summary>
        private bool canFit = true;
        private Spectrum data;
        /// <summary>
        /// One wavelength array per successfully parsed reference file, in step with the
        /// RefSpectraComboBox items, so SelectedIndex picks the matching list.
        /// </summary>
        double[][] AllCalibrLines;
        /// <summary>
        /// Filled by Start with only the chosen file's lines inside the min/max range, in file
        /// order; the search and both diagrams index into this filtered array.
        /// </summary>
        double[] refLines; // Array of calibration reference
        PeakAssignment bestFit; // Fit for the best so far assigned peaks.
        Spectrometer spectr;
        /// <summary>
        /// Set only after an OK close wrote coefficients to spectr; the caller reads it through
        /// CalibrationChanged.
        /// </summary>
        bool calibrChanged = false;
        /// <summary>
        /// True once a coefficient box's text changed after Spectr was assigned; gates the OK
        /// button and the save in FormClosing.
        /// </summary>
        bool textboxmodified = false;
        /// <summary>
        /// Stays true until a best fit with deviation below c1 arrives; if still true at an OK
        /// close, the user must confirm the save.
        /// </summary>
        bool WarnBadFit = true;
        /// <summary>
        /// Median peak width in nm reported by the last search; scales the deviations diagram.
        /// </summary>
        double avgPeakWidth = 0;
        /// <summary>
        /// Combo index of the search used for the last run, 0 evolutionary and 1 four peaks;
        /// UpdateDiagram highlights seed peaks only for 1.
        /// </summary>
        private int algorithm;

        /// <summary>
        /// Clears the designer placeholder texts of the status and result labels so they start
        /// empty.
        /// </summary>
        public CalibrateWavelength2Form()
        {
            InitializeComponent();
            ExitStatusLabel.Text = "";
            label1.Text = "";
            label2.Text = "";
        }

        /// <summary>
        /// Runs each time the form appears: checks for a spectrum, rebuilds the reference list from
        /// disk, restores the last used file and enables the controls to match canFit.
        /// </summary>
        private void CalibrateWavelengthForm_Shown(object sender, EventArgs e)
        {
            canFit = true;
            if (data == null)
            {
                label5.Text = "Cannot calibrate: no spectrum available.";
                MeasuredSpectrumLabel.Text = "";
                canFit = false;
            }
            else
            {
                MeasuredSpectrumLabel.Text = data.Name + " (" + data.PeakCount + " peaks)";
            }

            // Put list into combobox.
            int n = 0;
            // The list order is whatever Directory.GetFiles returns.
            string[] files = Directory.GetFiles(Application.StartupPath, "CalibrationLines*.dat");
            AllCalibrLines = new double[files.Length][];
            RefSpectraComboBox.Items.Clear();
            foreach (string f in files)
                try
                {
                    // Each line holds one wavelength, optionally followed by a tab and further
                    // text that is ignored. Parsing uses the invariant culture, so the decimal
                    // separator is always a dot. A line that fails to parse, an empty one
                    // included, throws and the whole file is skipped with a message.
                    string[] lines = File.ReadAllLines(f);
                    AllCalibrLines[n] = new double[lines.Length];
                    for (int i = 0; i < lines.Length; i++)
                    {
                        int j = lines[i].IndexOf('\t');
                        if (j >= 0)
                            AllCalibrLines[n][i] = double.Parse(lines[i].Substring(0, j), NumberFormatInfo.InvariantInfo);
                        else
                            AllCalibrLines[n][i] = double.Parse(lines[i], NumberFormatInfo.InvariantInfo);
                    }
                    // The item text is the file name without extension and without the
                    // CalibrationLines prefix, trimmed; e.g. "CalibrationLines Neon.dat" becomes
                    // "Neon". Adding the item and incrementing n only after the whole file parsed
                    // keeps combo indices and AllCalibrLines slots aligned, because a failed
                    // file's slot is overwritten by the next file.
                    RefSpectraComboBox.Items.Add(Path.GetFileNameWithoutExtension(f).Substring("CalibrationLines".Length).Trim());
                    n++;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Can't read reference spectrum file " + f + Environment.NewLine + "(" + ex.Message + ")",
                        "Error reading reference spectra", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            // Trailing slots left by failed files stay null but no combo index reaches them.
            if (n == 0)
            {
                canFit = false; // Can't calibrate if there is no reference data.
            }
            else
            {
                // The setting holds the displayed name stored in FormClosing; if that file is
                // gone, the first entry is selected.
                int ind = RefSpectraComboBox.Items.IndexOf(Properties.Settings.Default.LastCalibrLinesFile);
                if (ind >= 0)
                    RefSpectraComboBox.SelectedIndex = ind;
                else
                    RefSpectraComboBox.SelectedIndex = 0;
            }

            // Selects "Four Peaks" from the designer's item list as the default search.
            algorithmComboBox.SelectedIndex = 1;

            // Also hides Stop and the progress bar and clears any pending stop request.
            SetUIEnabled(true);
        }

        public Spectrum Data // Spektrum das kalibriert werden soll.
        {
            get { return data; }
            set { data = value; }
        }


        // Calculate the wavelength calibration of the current spectrum and show the best fits found.
        private void startButton_Click(object sender, EventArgs e)
        {
            // Disables inputs and shows Stop and the progress bar. The search runs synchronously
            // inside Go, so this method returns only when the search finishes, fails or is
            // cancelled, and the finally block restores the idle UI.
            SetUIEnabled(false);
            try
            {
                Stopwatch t = new Stopwatch();
                t.Start();

                // Get reference wavelength values for wavelength calibration.
                double[] rl = AllCalibrLines[RefSpectraComboBox.SelectedIndex];
                // A coarse check on the whole file; both searches later demand at least five lines
                // inside the chosen range.
                if (rl.Length < 3)
                    throw new Exception("Only " + rl.Length + " reference spectrum lines.");

                // Set up search parameters
                double minWav = MinWavelengthFloatTextBox.Value;
                double maxWav = MaxWavelengthFloatTextBox.Value;
                refLines = new double[rl.Length];
                int count = 0;
                for (int i = 0; i < rl.Length; i++)
                {
                    if ((rl[i] >= minWav) && (rl[i] <= maxWav))
                        refLines[count++] = rl[i];
                }
                Array.Resize(ref refLines, count);

                // Display the initial best match to the user, i.e. none is good.
                label1.Text = "No solution found yet.";
                label1.ForeColor = Color.Red;
                label2.Text = "";
                // Reset so a good result from a previous run cannot suppress the save warning for
                // this run.
                WarnBadFit = true;

                algorithm = algorithmComboBox.SelectedIndex;

                WavelengthCalibration wavecal;

                // The four-peaks search also gets the divisor from the minDist box; its seed peaks
                // must lie at least spectrum length divided by this value apart.
                if (algorithm == 0)
                    wavecal = new EvolutionaryWavelengthCalibration();
                else
                {
                    wavecal = new FourPeaksWavelengthCalibration();
                    (wavecal as FourPeaksWavelengthCalibration).minDistanceDivider = (int)minDistTextBox.Value;
                }

                // All inputs are set before Go; for the evolutionary search, assigning Data also
                // sizes its per-peak usage array.
                wavecal.Data = data;
                wavecal.refLines = refLines;
                wavecal.AllowInflectionPoint = allowInflectionPointCheckBox.Checked;
                wavecal.BadPeakWeight = badPeakWeightTextBox.Value;
                wavecal.MinWavelength = MinWavelengthFloatTextBox.Value;
                wavecal.MaxWavelength = MaxWavelengthFloatTextBox.Value;

                // These events are the form's only view into the running search: DoEvents keeps
                // the window responsive and carries Stop to Cancel, NewBestFit copies each
                // improved fit into the form.
                wavecal.DoEvents += Wavecal_DoEvents;
                wavecal.NewBestFit += Wavecal_NewBestFit;

                // Cleared so resize-triggered redraws draw nothing until the new search reports
                // its first fit.
                bestFit = null;
                wavecal.Go();
            }
            catch (Exception ex)
            {
                // Exceptions thrown by Go, such as too few peaks or reference lines, end the run
                // here; a best fit already reported stays in the text boxes.
                MessageBox.Show(ex.Message, "Cannot fit measured spectrum to reference spectrum",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                SetUIEnabled(true);
            }
        }

        /// <summary>
        /// Raised from inside Go whenever a candidate beats the previous best; copies the fit and
        /// median width, redraws both diagrams and writes the coefficients into the boxes that the
        /// OK path later saves.
        /// </summary>
        private void Wavecal_NewBestFit(object sender, EventArgs e)
		{
            bestFit = (sender as WavelengthCalibration).bestFit;
            avgPeakWidth = (sender as WavelengthCalibration).avgPeakWidth;
            UpdateDiagram();
            UpdateDeviationsDiagram();
            label1.Text = "Avg. deviation: " + bestFit.StdDev.ToString("0.###") + " nm";
            label2.Text = "Bad peaks: " + bestFit.BadPeaks;
            Calibr0TextBox.Value = (float)bestFit.c0;
            Calibr1TextBox.Value = (float)bestFit.c1;
            Calibr2TextBox.Value = (float)bestFit.c2;
            Calibr3TextBox.Value = (float)bestFit.c3;
            // The fit counts as good when its deviation in nm is below c1, the slope of the
            // polynomial at pixel zero, roughly one pixel's wavelength step. E.g. StdDev 0.08 nm
            // with c1 = 0.2 nm per pixel turns the label green and drops the save warning.
            if (bestFit.StdDev < bestFit.c1)
            {
                label1.ForeColor = Color.Green;
                WarnBadFit = false;
            }
            else
            {
                label1.ForeColor = Color.Red;
                WarnBadFit = true;
            }
            // Forces an immediate repaint, since the UI thread is busy in the search loop and
            // would otherwise paint only at the next DoEvents.
            this.Update();
        }
        
        private void Wavecal_DoEvents(object sender, EventArgs e)
		{
            // Progress runs 0..100. Application.DoEvents processes queued window messages, so Stop
            // clicks, resizes and repaints are handled mid-search; the stop flag set by such a
            // click is then copied to Cancel, which the search checks right after raising this
            // event.
            progressBar1.Value = (sender as WavelengthCalibration).Progress;
            Application.DoEvents();
            if (StopButtonPressed)
                (sender as WavelengthCalibration).Cancel = true;
        }

        public Spectrometer Spectr
        {
            // Indicate which camera we are currently calibrating (on update, show camera calibration).
            get { return spectr; }
            // Assigning a device loads its stored coefficients and derives a search range around
            // them; a null device, fewer than four coefficients or a simulated device shows
            // all-zero coefficients and leaves the range boxes unchanged.
            set
            {
                spectr = value;
                if (spectr == null)
                {
                    Calibr0TextBox.Value = 0.0f;
                    Calibr1TextBox.Value = 0.0f;
                    Calibr2TextBox.Value = 0.0f;
                    Calibr3TextBox.Value = 0.0f;
                }
                else
                {
                    if (spectr.WavelengthCoefficients == null ||
                        spectr.WavelengthCoefficients.Length < 4 ||
                        spectr is SimulatedSpectrometer)
                    {
                        Calibr0TextBox.Value = 0.0f;
                        Calibr1TextBox.Value = 0.0f;
                        Calibr2TextBox.Value = 0.0f;
                        Calibr3TextBox.Value = 0.0f;
                    }
                    else
                    {
                        Calibr0TextBox.Value = (float)spectr.WavelengthCoefficients[0];
                        Calibr1TextBox.Value = (float)spectr.WavelengthCoefficients[1];
                        Calibr2TextBox.Value = (float)spectr.WavelengthCoefficients[2];
                        Calibr3TextBox.Value = (float)spectr.WavelengthCoefficients[3];
                        // The range is widened by 100 nm beyond the device's current span. E.g. c0
                        // = 350.7 gives 250; with 2048 pixels (last = 2047), c1 = 0.2 and c2 = c3
                        // = 0 the end is 760.1, truncated to 760, giving 860.
                        MinWavelengthFloatTextBox.Value = (float)((int)spectr.WavelengthCoefficients[0] - 100);
                        int last = spectr.PixelCount - 1;
                        MaxWavelengthFloatTextBox.Value = (float)((int)(spectr.WavelengthCoefficients[3] * last * last * last +
                            spectr.WavelengthCoefficients[2] * last * last + spectr.WavelengthCoefficients[1] * last +
                            spectr.WavelengthCoefficients[0]) + 100);
                    }
                }
                // Cleared after the boxes were filled, so the form starts with no pending edit and
                // OK disabled, whatever change events those assignments raised.
                textboxmodified = false;
                ExitStatusLabel.Text = "";
                button4.Enabled = false; // Disable changing calibration.
                calibrChanged = false;
            }
        }

        // Return whether the calibration has been changed
        public bool CalibrationChanged
        {
            get { return calibrChanged; }
        }

        /// <summary>
        /// Draws the pixel-to-wavelength view of bestFit; it needs a spectrum, a filtered reference
        /// list and a fit, and does nothing until all three exist.
        /// </summary>
        private void UpdateDiagram()
        {
            if (data == null)
                return;
            if (refLines == null)
                return;
            if (bestFit == null)
                return;
            // npeaks comes from the spectrum, while positions and assignments come from bestFit,
            // whose own peak order must be used because the four-peaks search reorders peaks. With
            // that search, the first four entries are its seed peaks and are drawn darker.
            int npeaks = data.PeakCount;  // Number of peaks in the spectrum.
            try
            {
                // Draw diagram with 1st guy from measured lines + best guess and comparison of reference to measured lines
                // --------- Start Diagram ------
                diagramControl1.MinX = 0;
                diagramControl1.MaxX = data.Length;
                // The Y range runs from the fitted wavelength at pixel 0 to that at the last
                // pixel, each with a 50 nm margin; e.g. c0 = 400 and 810 nm at the end give
                // 350..860.
                diagramControl1.MinY = (float)bestFit.c0 - 50;
                double x = (data.Length - 1);
                diagramControl1.MaxY = (float)(bestFit.c3 * x * x * x + bestFit.c2 * x * x + bestFit.c1 * x + bestFit.c0) + 50;
                diagramControl1.Start();

                // Draw unassigned reference lines
                for (int i = 0; i < refLines.Length; i++)
                    diagramControl1.DrawHorizontalLine((float)refLines[i], Pens.LightBlue);

                // Draw measured lines
                for (int i = 0; i < npeaks; i++)
                    diagramControl1.DrawVerticalLine((float)bestFit.peakPosIndex[i], algorithm == 1 && i < 4 ? Pens.Blue : Pens.LightBlue);

                // Draw current model
                int N = 40;
                // The model curve is drawn through 40 samples, step pixels apart, starting at
                // pixel 0.
                float step = data.Length / (N - 1);
                float[] Xmodel = new float[N];
                float[] Ymodel = new float[N];
                for (int i = 0; i < N; i++)
                {
                    x = i * step;
                    Ymodel[i] = (float)(bestFit.c3 * x * x * x + bestFit.c2 * x * x + bestFit.c1 * x + bestFit.c0);
                    Xmodel[i] = (float)x;
                }
                diagramControl1.DrawLinesFromArray(Pens.Red, Xmodel, Ymodel, 0, Xmodel.Length, CurveStyle.Straight);

                // Draw assigned reference lines
                for (int i = 0; i < npeaks; i++)
                    if (bestFit.assignedRefLineIndex[i] >= 0)
                        diagramControl1.DrawPoint(Brushes.Blue, (float)bestFit.peakPosIndex[i], (float)refLines[bestFit.assignedRefLineIndex[i]]);

                // Draw inflection point
                if (bestFit.c3 != 0)
                {
                    // The cubic's inflection point is where its second derivative 6*c3*x + 2*c2
                    // vanishes; it is marked only on the sensor. E.g. c2 = -1e-5 and c3 = 1e-9
                    // give x = 3333, off a 2048-pixel sensor.
                    x = -bestFit.c2 / (3 * bestFit.c3);
                    if (x >= 0 && x < data.Length)
                        diagramControl1.DrawPoint(Brushes.Red, (float)x, (float)(bestFit.c3 * x * x * x + bestFit.c2 * x * x + bestFit.c1 * x + bestFit.c0));
                }

                diagramControl1.DrawAxes();
            }
            catch (Exception ex)
            {
                // A drawing failure is shown as text in the diagram instead of propagating, and
                // Finish still runs below.
                diagramControl1.DrawLabel(Brushes.Black, diagramControl1.MinX, diagramControl1.MaxY, 20, 20, LabelPosition.MiddleCenter, LabelOrientation.Horizontal, ex.Message);
            }
            diagramControl1.Finish();
        }

        /// <summary>
        /// Plots each assigned peak's residual in nm against its pixel position, with the same
        /// preconditions as UpdateDiagram.
        /// </summary>
        private void UpdateDeviationsDiagram()
        {
            if (data == null)
                return;
            if (refLines == null)
                return;
            if (bestFit == null)
                return;
            int npeaks = data.PeakCount;  // Number of peaks in the spectrum.
            try
            {
                // Draw diagram with 1st guy from measured lines + best guess and comparison of reference to measured lines
                // --------- Start Diagram ------
                deviationsDiagram.MinX = 0;
                deviationsDiagram.MaxX = data.Length;
                // The Y range is 1.2 times half the median peak width either side of zero; e.g. a
                // 1.0 nm width gives -0.6..0.6 nm, so larger residuals fall outside the plot.
                float yLimit = (float)avgPeakWidth / 2;
                deviationsDiagram.MinY = -yLimit * 1.2f;
                deviationsDiagram.MaxY = yLimit * 1.2f;
                deviationsDiagram.Start();

                deviationsDiagram.DrawGrid();

                // The green pair of lines marks plus and minus half a pixel's wavelength step at
                // pixel zero.
                float value = (float)bestFit.c1 / 2;
                deviationsDiagram.DrawHorizontalLine(value, Pens.Green);
                deviationsDiagram.DrawHorizontalLine(-value, Pens.Green);
                deviationsDiagram.DrawLabel(Brushes.Green, (float)deviationsDiagram.MinX, value, 15, -10, LabelPosition.MiddleCenter, LabelOrientation.Horizontal, "pixel size");

                // Draw measured lines
                for (int i = 0; i < npeaks; i++)
                {
                    // Unassigned peaks carry index -1 and have no meaningful deviation, so they
                    // are skipped.
                    if (bestFit.assignedRefLineIndex[i] >= 0)
                    {
                        float x = (float)bestFit.peakPosIndex[i];
                        float y = (float)bestFit.deviations[i];
                        deviationsDiagram.DrawPoint(Brushes.Blue, x, y);
                    }
                }

                deviationsDiagram.DrawAxes();
            }
            catch (Exception ex)
            {
                deviationsDiagram.DrawLabel(Brushes.Black, (float)deviationsDiagram.MinX, (float)deviationsDiagram.MaxY, 20, 20, LabelPosition.MiddleCenter, LabelOrientation.Horizontal, ex.Message);
            }
            deviationsDiagram.Finish();
        }

        // Display float in text box with maximum number of chars and thousands separator.
        private string FloatToStringDisplay (float f)
        {
            // Three bands: magnitudes below 1e-7 print as "0", those from 0.001 up to 100000 with
            // at most five decimals (0.25 gives "0.25"), and all others in two-decimal scientific
            // notation (0.00012 gives "1.20E-4").
            if (Math.Abs(f) < 0.0000001)
                return ("0");
            else if ((Math.Abs(f) < 100000.0) && (Math.Abs(f) >= 0.001))
                return (f.ToString("0.#####"));
            else
                return (f.ToString("0.00E0"));
        }

        /// <summary>
        /// Redraws at the new size; the draw methods return early while no fit exists.
        /// </summary>
        private void pictureBox1_SizeChanged(object sender, EventArgs e)
        {
            UpdateDiagram();
        }

        private void deviationsDiagram_SizeChanged(object sender, EventArgs e)
        {
            UpdateDeviationsDiagram();
        }
         /// <summary>
         /// Single switch between idle (en true) and searching (en false). Start also needs canFit;
         /// OK also needs a pending coefficient edit and a device. Stop (button6) is visible
         /// exactly while searching, which other handlers use as their "search running" test.
         /// Resetting StopButtonPressed on both transitions keeps a late Stop click from cancelling
         /// the next run.
         /// </summary>
         private void SetUIEnabled(bool en)
        {
            startButton.Enabled = en && canFit;
            button4.Enabled = en && textboxmodified && (spectr != null);
            button5.Enabled = en;
            RefSpectraComboBox.Enabled = en;
            algorithmComboBox.Enabled = en;
            MinWavelengthFloatTextBox.Enabled = en;
            MaxWavelengthFloatTextBox.Enabled = en;
            button6.Visible = !en;
            progressBar1.Value = 0;
            progressBar1.Visible = !en;
            StopButtonPressed = false;
        }

        /// <summary>
        /// Set by Stop or by a non-user close; polled by Wavecal_DoEvents, which turns it into the
        /// search's Cancel flag.
        /// </summary>
        private bool StopButtonPressed = false; 
        private void StopButton_Click(object sender, EventArgs e)
        {
            StopButtonPressed = true;
        }

        /// <summary>
        /// Runs on any text change in the four coefficient boxes.
        /// </summary>
        private void CalibrTextBox_TextChanged(object sender, EventArgs e)
        {
            textboxmodified = true;
            if(spectr != null)
            {
                ExitStatusLabel.Text = "Click OK to save changes to device.";
                // OK is enabled only while no search runs, i.e. while Stop is hidden.
                button4.Enabled = !button6.Visible && textboxmodified;
            }
            double c0, c1, c2, c3;
            // Parsing here uses the current culture, unlike the reference files. The end value is
            // the polynomial at the last pixel of the device or, without one, of the spectrum;
            // e.g. c0 = 400, c1 = 0.2, c2 = c3 = 0 and 2048 pixels give "Resulting range: 400.0 -
            // 809.4 nm". If any box does not parse, the label is cleared.
            if (double.TryParse(Calibr0TextBox.Text, out c0) &&
                double.TryParse(Calibr1TextBox.Text, out c1) &&
                double.TryParse(Calibr2TextBox.Text, out c2) &&
                double.TryParse(Calibr3TextBox.Text, out c3))
            {
                double lastXCoord;
                if (spectr != null)
                    lastXCoord = spectr.PixelCount - 1;
                else
                    lastXCoord = Data.Length - 1;
                double end = c0 + c1 * lastXCoord + c2 * lastXCoord * lastXCoord + c3 * lastXCoord * lastXCoord * lastXCoord;
                WavelengthRangeLabel.Text = "Resulting range: " + c0.ToString("0.0") + " - " + end.ToString("0.0") + " nm";
            }
            else
                WavelengthRangeLabel.Text = "";
        }
    
        /// <summary>
        /// Runs for OK, Cancel and window closing alike; only an OK result with a device and edited
        /// coefficients writes anything.
        /// </summary>
        private void CalibrateWavelengthForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A user close is refused while a search runs, because the close request is being
            // handled inside that search's DoEvents call; other close reasons instead request a
            // stop.
            if (button6.Visible) //  Fit is still running
            {
                if (e.CloseReason == CloseReason.UserClosing)
                    e.Cancel = true; // Don't close window until fit has completed.
                else
                    StopButtonPressed = true;
            }
            if ((textboxmodified)&&(spectr != null) && (DialogResult == DialogResult.OK))
            {
                // Answering No returns before anything is written: the form still closes, and the
                // last used reference file is not remembered either.
                if (WarnBadFit && MessageBox.Show("The new wavelength calibration does not seem to be correct." + Environment.NewLine +
                    Environment.NewLine + "Are you sure you want to save it to the device?", "Wavelength calibration warning",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    return;

                // first , set the user calibration, possibly faulty, but it's uploaded to the device as long as the user does
                // not close the aplication
                double[] calCoeffs = new double[4];
                // The box values are floats, so the coefficients are stored at float precision.
                calCoeffs[0] = Calibr0TextBox.Value;
                calCoeffs[1] = Calibr1TextBox.Value;
                calCoeffs[2] = Calibr2TextBox.Value;
                calCoeffs[3] = Calibr3TextBox.Value;
                spectr.WavelengthCoefficients = calCoeffs;

                // Savew the calibration only to the device
                if (spectr is CalibratedSpectrometer)
                {
                    // Only CalibratedSpectrometer devices persist the calibration. A failure is
                    // reported but does not stop closing, and calibrChanged is set regardless,
                    // since the in-memory coefficients already changed.
                    Cursor.Current = Cursors.WaitCursor;
                    try
                    {
                        ExitStatusLabel.Text = "Saving calibration to device ...";
                        ExitStatusLabel.Update();
                        (spectr as CalibratedSpectrometer).SaveUserCalibration();
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Can't save wavelength calibration to device",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Cursor.Current = Cursors.Default;
                }
                calibrChanged = true;
            }
            // Stores the displayed name, which Shown matches against the combo items next time.
            Properties.Settings.Default.LastCalibrLinesFile = RefSpectraComboBox.Text;
        }

        /// <summary>
        /// Bundles the current spectrum into a one-item SpectraSet and writes it as an .spz file to
        /// a fixed network share folder; any error, a missing spectrum or an unreachable share
        /// included, is only shown in a message box.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                if (data == null)
                    throw new Exception("No spectrum loaded.");

                SpectraSet ss = new SpectraSet();
                ss.AddItem(data, true);
                // The file name carries the local date and time; colons are replaced with hyphens
                // because Windows does not allow them in file names.
                string fileName = @"\\fileserver.example\public\Für Alex\CalibrateWavelengths\Spectrum " + DateTime.Now.ToString().Replace(':', '-') + ".spz";
                ss.Save(fileName, 0, false);
                MessageBox.Show("Spectrum saved.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Common contract of the two searches: the caller fills refLines, Data and the limits,
        /// subscribes to the events and calls Go, which runs to completion on the calling thread.
        /// Go stores each improvement in bestFit and avgPeakWidth before raising NewBestFit, raises
        /// DoEvents after updating Progress, and returns early once Cancel was set during a
        /// DoEvents callback.
        /// </summary>
        public abstract class WavelengthCalibration
        {
            public abstract void Go();

            public event EventHandler DoEvents;
            /// <summary>
            /// Both raisers pass the calculation object as sender; the form's handlers cast it back
            /// to read Progress and bestFit.
            /// </summary>
            protected void DoDoEvents()
            {
                if (DoEvents != null)
                    DoEvents(this, EventArgs.Empty);
            }

            public event EventHandler NewBestFit;
            protected void DoNewBestFit()
            {
                if (NewBestFit != null)
                    NewBestFit(this, EventArgs.Empty);
            }

            public double[] refLines;       // Reference spectrum calibration lines in nm.
            /// <summary>
            /// Defaults only; the form overwrites both from the range boxes. The four-peaks search
            /// rejects candidates whose wavelength at pixel 0 is below MinWavelength or at the end
            /// above MaxWavelength.
            /// </summary>
            public double MinWavelength = 10;      // Minimal value of calibration wavelength to consider
            public double MaxWavelength = 100000;          // Maximal value of calibration wavelength to consider
            /// <summary>
            /// Used only by the four-peaks search: when false, candidates with an inflection point
            /// on the sensor and a strong cubic term are skipped.
            /// </summary>
            public bool AllowInflectionPoint;
            /// <summary>
            /// Base of the exponential penalty per bad peak when the four-peaks search compares
            /// candidates; 1 makes bad peaks irrelevant, and the form's default is 1.4.
            /// </summary>
            public float BadPeakWeight;

            /// <summary>
            /// Reset to false at the start of each Go.
            /// </summary>
            public bool Cancel { get; set; }
            /// <summary>
            /// Percentage read by the form's DoEvents handler for the progress bar.
            /// </summary>
            public int Progress { get; set; }
            protected Spectrum data;
            public virtual Spectrum Data // The measured spectrum
            {
                get { return data; }
                set { data = value; }
            }

            public double avgPeakWidth = 0; // in nm
            public PeakAssignment bestFit; // Struct for assigning spectrum peaks to calibration spectrum lines and finding the total deviation of fit.

        }
        /// <summary>
        /// One candidate calibration: the cubic coefficients, the peak positions in the order the
        /// search used and, per peak, the reference index or -1. A new instance is worse than any
        /// real fit because StdDev and BadPeaks start at their maximum values.
        /// </summary>
        public class PeakAssignment
		{
            public double c0, c1, c2, c3; // Polynomial coefficients.
            public double[] peakPosIndex;         // Measured peak positions for the currently best fit.
            public int[] assignedRefLineIndex;        // The assignment of the currently best fit, i.e. indices: peakPosIndex[i] is assigned to refererence index assignedRefLineIndex[i] with i=0..(N-1)
            /// <summary>
            /// Per peak, reference wavelength minus fitted wavelength in nm; only meaningful where
            /// assignedRefLineIndex is not negative.
            /// </summary>
            public double[] deviations;
            public double StdDev = double.MaxValue; // Residual of fit for the currently best fit
            public int BadPeaks = int.MaxValue; // Number of peaks that are not assigned with a "good" reference
        }

        /// <summary>
        /// Exhaustive search: four well-separated tall peaks are matched to every ordered
        /// 4-combination of reference lines, each seed fit predicts and assigns the remaining
        /// peaks, outliers are dropped, and the candidate scoring best on deviation and bad peaks
        /// is kept.
        /// </summary>
        public class FourPeaksWavelengthCalibration : WavelengthCalibration
        {
            /// <summary>
            /// Divides the spectrum length to give the minimum pixel distance between seed peaks;
            /// the form copies it from the minDist box, whose minimum is 1.
            /// </summary>
            public int minDistanceDivider;

            public override void Go()
            {
                Cancel = false;
                int numRefLines = refLines.Length;   // Number of reference lines.
                // At least five of each are needed: four for the seeds and one more to test the
                // prediction.
                if (data.PeakCount < 5)
                    throw new Exception("Not enough peaks in spectrum.");
                if (numRefLines < 5)
                    throw new Exception("Only " + numRefLines + " reference spectrum lines in considered wavelength range.");

                // A fresh instance with maximal StdDev and BadPeaks, so the first candidate that
                // passes all checks wins.
                bestFit = new PeakAssignment();

                // Calculate Median PeakWidth
                if (data.PeakCount > 0)
                {
                    // Widths in nm are taken per peak; their median sets the outlier cut-off of
                    // half a width used below.
                    double[] peakWidth_nm = new double[data.PeakCount];
                    for (int i = 0; i < data.PeakCount; i++)
                        peakWidth_nm[i] = data.GetPeakWidth_nm(i);
                    avgPeakWidth = Statistics.Median(peakWidth_nm);
                }

                // Retrieve measured peak positions
                double[] peakPosIndex = (double[])data.PeakPosIndex.Clone();
                // Copies keep the sorting below from reordering the spectrum's own arrays; both
                // are then trimmed to PeakCount entries.
                double[] peakHeight = (double[])data.PeakHeight.Clone();
                int npeaks = data.PeakCount;
                Array.Resize<double>(ref peakPosIndex, npeaks);
                Array.Resize<double>(ref peakHeight, npeaks);

                // Sort them according to peak height to speed up initial fit
                Array.Sort(peakHeight, peakPosIndex);
                // The sort is ascending by height, so both arrays are reversed to put the tallest
                // peak first, positions following their heights.
                Array.Reverse(peakHeight);
                Array.Reverse(peakPosIndex);

                // Assure that the first 4 peaks are not too close to each other (empirical)
                int nonSimilarCount = 1;
                double similarityDistance;
                // E.g. a 2048-pixel spectrum with divider 8 requires seeds at least 256 pixels
                // apart.
                double minDistPixels = data.Length / minDistanceDivider;
                double tempDouble; int j = nonSimilarCount;
                // The tallest peak always stays seed 0 and slots 1 to 3 are filled in turn.
                // nonSimilarCount only moves forward in height order, so a peak swapped out of a
                // slot lands behind the scan position and is not checked again.
                while (j < 4)
                {
                    // For seed slot j, take the next peak in height order that is at least
                    // minDistPixels from every seed already chosen. The bound leaves enough peaks for
                    // the remaining slots. If none qualifies, the last allowed index is used
                    // anyway.
                    while (nonSimilarCount < npeaks - (4 - j))
                    {
                        similarityDistance = Double.MaxValue;
                        for (int i = 0; i < j; i++)
                            if ((tempDouble = Math.Abs(peakPosIndex[nonSimilarCount] - peakPosIndex[i])) < similarityDistance)
                                similarityDistance = tempDouble;
                        if (similarityDistance >= minDistPixels)
                            break;
                        nonSimilarCount++;
                    }
                    // Swaps the chosen peak into slot j in both arrays so position and height stay
                    // paired.
                    if (nonSimilarCount != j)
                    {
                        double tmp = peakPosIndex[nonSimilarCount]; peakPosIndex[nonSimilarCount] = peakPosIndex[j]; peakPosIndex[j] = tmp;
                        tmp = peakHeight[nonSimilarCount]; peakHeight[nonSimilarCount] = peakHeight[j]; peakHeight[j] = tmp;
                    }
                    nonSimilarCount++;
                    j++;
                }
                // Sort initial batch only inside itself.
                Array.Sort(peakPosIndex, peakHeight, 0, 4);
                // Seeds and the remaining peaks are each put into ascending pixel order; the seeds
                // stay in slots 0..3, which the loops below rely on.
                Array.Sort(peakPosIndex, peakHeight, 4, npeaks - 4);

                // Store all calibration points, i.e. the data.PeakCount with the initial calibration.
                int[] assignedRefLineIndex = new int[npeaks];
                double[] deviations = new double[npeaks];

                // One fit object, sized for all peaks, is reused and reset for every candidate.
                CubicFit cf = new CubicFit(npeaks);
                double c0, c1, c2, c3;     // Polynomial coefficients.
                double temp, temp2;

                int count = 0;
                // Total number of seed-to-line combinations, used for Progress; e.g. 20 reference
                // lines give C(20,4) = 4845.
                int sum = (int)Statistics.BinominalCoefficient((long)numRefLines, 4);    // Number of all combinations
                // Indices rise from i1 to i4 and the seeds are sorted by position, so only
                // assignments where reference file order follows pixel order are tried.
                for (int i1 = 0; i1 < numRefLines; i1++)      // Reference line for the first peak.
                {
                    for (int i2 = i1 + 1; i2 < numRefLines; i2++) // Reference line for the second peak
                    {
                        for (int i3 = i2 + 1; i3 < numRefLines; i3++) // Reference line for the third peak
                            for (int i4 = i3 + 1; i4 < numRefLines; i4++) // Reference line for the fourth peak
                            // Hint: none of the following steps change the measurement data.
                            // I.e. peakPosIndex[i] is constant throughout following procedure.
                            {
                                count++;
                                cf.Reset();

                                // Add the four selected peaks to the fit.
                                cf.AddPoint(peakPosIndex[0], refLines[i1]);
                                cf.AddPoint(peakPosIndex[1], refLines[i2]);
                                cf.AddPoint(peakPosIndex[2], refLines[i3]);
                                cf.AddPoint(peakPosIndex[3], refLines[i4]);

                                assignedRefLineIndex[0] = i1;
                                assignedRefLineIndex[1] = i2;
                                assignedRefLineIndex[2] = i3;
                                assignedRefLineIndex[3] = i4;
                                // Calculate inflection point
                                c3 = cf.Coeff(3);
                                c2 = cf.Coeff(2);
                                c1 = cf.Coeff(1);
                                c0 = cf.Coeff(0);
                                // The two x values below solve 3*c3*x^2 + 2*c2*x + c1 = 0, where
                                // the cubic's slope is zero; a candidate with such a turning point
                                // on the sensor is not monotonic and is dropped. With a negative
                                // discriminant Sqrt returns NaN, both comparisons are false and
                                // the candidate passes.
                                temp = Math.Sqrt(4 * c2 * c2 - 12 * c3 * c1);

                                double pp = (-2 * c2 + temp) / (6 * c3);
                                if (pp >= 0 && pp < data.Length)    // if inflection point in sensor region
                                    continue;
                                pp = (-2 * c2 - temp) / (6 * c3);
                                if (pp >= 0 && pp < data.Length)
                                    continue;
                                // Only go on if lower limit is still respected to avoid negative length spectrometers...
                                temp2 = c0;
                                // c0 is the wavelength at pixel 0.
                                if (temp2 < MinWavelength)
                                    continue;
                                // Only go on if upper limit is still respected to avoid ungigantic spectrometers...
                                temp = data.Length;
                                // The wavelength at x = data.Length, just past the last pixel,
                                // must not exceed MaxWavelength.
                                temp2 = c3 * temp * temp * temp + c2 * temp * temp + c1 * temp + c0;
                                if (temp2 > MaxWavelength)
                                    continue;
                                // Only go on if end of specrometer is not an inflection point
                                double a, b;
                                if (!AllowInflectionPoint)
                                {
                                    // -c2/(3*c3) is where the second derivative vanishes. If it
                                    // lies on the sensor, the candidate survives only if the cubic
                                    // term at the last pixel is at most a tenth of all
                                    // non-constant terms; e.g. 5 nm against 400 nm passes, 50 nm
                                    // fails.
                                    temp = -c2 / (3 * c3);
                                    if (temp >= 0 && temp < data.Length)
                                    {
                                        temp = data.Length - 1;
                                        a = Math.Abs(c3 * temp * temp * temp);
                                        b = (c3 * temp * temp * temp + c2 * temp * temp + c1 * temp);
                                        if (a > 0.1 * b)
                                            continue;
                                    }
                                }

                                // Add the other peaks to "predict" their position.
                                int k, index;
                                double distance;
                                int worstIndex;
                                // Each remaining peak is assigned to the reference line nearest to
                                // the seed fit's prediction, ties going to the lower index, and
                                // added to the fit; several peaks may share one line.
                                for (k = 4; k < npeaks; k++)
                                {
                                    index = 0;
                                    distance = Double.MaxValue;
                                    temp = peakPosIndex[k];
                                    temp2 = (c3 * temp * temp * temp + c2 * temp * temp + c1 * temp + c0);
                                    for (int k3 = 0; k3 < numRefLines; k3++) // Find nearest of the reference lines
                                        if ( (tempDouble=Math.Abs(temp2 - refLines[k3])) < distance)
                                        {
                                            distance = tempDouble;
                                            index = k3;
                                        }

                                    assignedRefLineIndex[k] = index;
                                    cf.AddPoint(peakPosIndex[k], refLines[assignedRefLineIndex[k]]);
                                }
                                // Repeatedly drops the non-seed point with the largest residual
                                // while it exceeds half the median peak width, refitting each
                                // time, but never goes below seven points. E.g. with avgPeakWidth
                                // 1.2 nm a 0.9 nm residual is removed and a 0.5 nm one ends the
                                // loop. Seeds are never candidates.
                                while (cf.NumPoints > 7)
                                {
                                    // Probably wrong assignment of assigned peak, remove it from fit
                                    c3 = cf.Coeff(3);
                                    c2 = cf.Coeff(2);
                                    c1 = cf.Coeff(1);
                                    c0 = cf.Coeff(0);

                                    worstIndex = -1;
                                    distance = -1;
                                    for (k = 4; k < npeaks; k++)
                                        if (assignedRefLineIndex[k] >= 0)
                                        {
                                            temp = peakPosIndex[k];
                                            tempDouble = Math.Abs(refLines[assignedRefLineIndex[k]] - (c3 * temp * temp * temp + c2 * temp * temp + c1 * temp + c0));
                                            if (tempDouble > distance)
                                            {
                                                distance = tempDouble;
                                                worstIndex = k;
                                            }
                                        }

                                    // Remove that calibration point that has highest deviation from fit at the moment
                                    if (distance > avgPeakWidth / 2)
                                    {
                                        assignedRefLineIndex[worstIndex] = -1;
                                        cf.Reset();
                                        for (int k2 = 0; k2 < npeaks; k2++)
                                            if (assignedRefLineIndex[k2] >= 0)
                                                cf.AddPoint(peakPosIndex[k2], refLines[assignedRefLineIndex[k2]]);
                                    }
                                    else
                                        break;
                                }

                                c3 = cf.Coeff(3);
                                c2 = cf.Coeff(2);
                                c1 = cf.Coeff(1);
                                c0 = cf.Coeff(0);

                                // Make a quality test for this fit. It's good if the error is low and
                                // there are few unassigned or doubly assigned peaks.

                                // Calculate the deviations of the assigned peaks from the fit.
                                for (int i = 0; i < npeaks; i++)    
                                    if (assignedRefLineIndex[i] >= 0)
                                    {
                                        temp = peakPosIndex[i];
                                        deviations[i] = refLines[assignedRefLineIndex[i]] - (c3 * temp * temp * temp + c2 * temp * temp + c1 * temp + c0);
                                    }

                                // Calculate the calibration errors
                                int badPeaks = npeaks - cf.NumPoints;
                                // Bad peaks are those removed as outliers plus one per pair of
                                // peaks sharing a reference line; e.g. three peaks on one line add
                                // three pairs.
                                for (int pos1 = 0; pos1 < npeaks; pos1++)
                                    if (assignedRefLineIndex[pos1] >= 0)
                                        for (int pos2 = pos1 + 1; pos2 < npeaks; pos2++)
                                            if (assignedRefLineIndex[pos1] == assignedRefLineIndex[pos2])
                                                badPeaks++;

                                bool IsBest = false;
                                // The score is the ratio of deviations times BadPeakWeight raised
                                // to the drop in bad peaks. E.g. best 0.5 nm with 3 bad peaks
                                // against candidate 0.6 nm with 2, weight 1.4: 0.5/0.6*1.4 = 1.17
                                // > 1, so the candidate wins. Against the initial instance the
                                // factor overflows to infinity.
                                double stdDev = cf.StdDev();
                                double factor = bestFit.StdDev / stdDev;
                                factor *= Math.Pow(BadPeakWeight, bestFit.BadPeaks - badPeaks);
                                if (factor > 1)
                                    IsBest = true;

                                if (IsBest)
                                {
                                    bestFit = new PeakAssignment();
                                    bestFit.c0 = c0;
                                    bestFit.c1 = c1;
                                    bestFit.c2 = c2;
                                    bestFit.c3 = c3;
                                    // Cloned because the working arrays are overwritten by the
                                    // next candidate while the form may still draw this fit.
                                    bestFit.peakPosIndex = (double[])peakPosIndex.Clone();
                                    bestFit.assignedRefLineIndex = (int[])assignedRefLineIndex.Clone();
                                    bestFit.deviations = (double[])deviations.Clone();
                                    bestFit.StdDev = stdDev;
                                    bestFit.BadPeaks = badPeaks;
                                    DoNewBestFit();
                                }
                            }

                        // Progress and cancellation are handled once per (i1, i2) pair, after all
                        // its i3/i4 combinations, so Stop takes effect only then.
                        Progress = 100 * count / sum;
                        DoDoEvents();
                        if (Cancel)
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Genetic search delegating to FindSpectralLines: each round restarts and evolves the
        /// population and keeps the fittest member across rounds, until a set number of rounds
        /// passes without improvement.
        /// </summary>
        public class EvolutionaryWavelengthCalibration : WavelengthCalibration
        {
            /// <summary>
            /// Population settings handed unchanged to FindSpectralLines at the start of Go.
            /// </summary>
            private int numEnsembleMembers = 500;
            private int numChildrenEach = 20;
            private int twoGenerationsProbability = 50;
            private SpectralLinesMember bestMember;
            private SpectralLinesMember currentMember;
            private int[] indexBest;
            private FindSpectralLines findLines;                // Actual algorithm that performs the fit.
            private bool[] usePeakIndex;

            public override Spectrum Data
            {
                get { return data; }
                // Setting the spectrum also marks every peak as usable; this array is handed to
                // the fit in Go.
                set
                {
                    base.Data = value;
                    usePeakIndex = new bool[data.PeakCount];
                    for (int i = 0; i < usePeakIndex.Length; i++)
                        usePeakIndex[i] = true;
                }
            }

            public override void Go()
            {
                Cancel = false;
                if (data.PeakCount < 5)
                    throw new Exception("Not enough peaks in spectrum.");
                if (refLines.Length < 5)
                    throw new Exception("Only " + refLines.Length + " reference spectrum lines in considered wavelength range.");

                // Calculate Median PeakWidth
                if (data.PeakCount > 0)
                {
                    double[] peakWidth_nm = new double[data.PeakCount];
                    for (int i = 0; i < data.PeakCount; i++)
                        peakWidth_nm[i] = data.GetPeakWidth_nm(i);
                    avgPeakWidth = Statistics.Median(peakWidth_nm);
                }

                // Initialize fit.
                findLines = new FindSpectralLines(data.PeakCount, refLines.Length, data.Length);

                // Positions are passed in the spectrum's own order, so the best member's index
                // array lines up with data.PeakPosIndex, which is cloned for bestFit below.
                findLines.PeakPosIndex = data.PeakPosIndex;
                findLines.UsePeakIndex = usePeakIndex;
                findLines.CalibrationLines = refLines;
                findLines.NumEnsembleMembers = numEnsembleMembers;
                findLines.NumChildrenEach = numChildrenEach;
                findLines.TwoGenerationsProbability = twoGenerationsProbability;
                bestMember = null;
                currentMember = null;

                // Evolve population until nothing seems to be happening anymore.
                // Do several rounds to test the stability of this assignment.
                // Counter how many rounds have passed without a better result:
                int rounds = 0, bestRound = 0;
                // So, stop after "minNumRounds" rounds with identical fitness value (about 3 to 6 times; more rounds on more complicated spectra!)
                int minNumRounds = 10;
                double avgFit, maxFit;
                // Ends once minNumRounds rounds in a row bring no better member; minNumRounds is
                // reset after every round from the current best's quality.
                while (rounds - bestRound < minNumRounds)
                {
                    findLines.Initialize();
                    while (findLines.CurrentGeneration < 1000)
                    {
                        // A round ends at 1000 generations or earlier when the population settles.
                        // Both loops fold the parent fitness values, in ensemble order, into one
                        // number with the 2.345 multiplier; the same number before and after
                        // SortByFitness is taken as the parents already being in fitness order,
                        // which stops the round.
                        avgFit = 0.0;
                        unchecked
                        {
                            for (int i = 0; i < findLines.NumParents; i++)
                                avgFit = 2.345f * avgFit + findLines.ensemble[i].Fitness;   // Just to compare numbers...
                        }
                        // Get a list of individals, sorted by their fitness
                        findLines.SortByFitness();
                        if (findLines.NumParents > 0)
                        {
                            maxFit = 0.0;
                            unchecked
                            {
                                for (int i = 0; i < findLines.NumParents; i++)
                                    maxFit = 2.345f * maxFit + findLines.ensemble[i].Fitness;   // Just to compare numbers...
                            }
                            if (avgFit == maxFit)
                                break;
                        }
                        // Generate next generation
                        findLines.CreateNextGeneration();
                    }

                    // Good enough! Keep this result if it is better than the previous ones:
                    currentMember = findLines.ensemble[0];
                    // Only a strictly higher fitness replaces the best, so equal results count as
                    // rounds without improvement.
                    if (bestMember == null || ((currentMember.Fitness > bestMember.Fitness)))
                    {
                        bestMember = currentMember;
                        bestRound = rounds;
                        indexBest = (int[])bestMember.Index.Clone();

                        // Good enough to search for a better match?
                        if (1/bestMember.Fitness <= 10)
                        {
                            // A fit is published only at fitness 0.1 or more, i.e. 1/Fitness <=
                            // 10; e.g. fitness 0.25 gives 4 and is shown, 0.05 gives 20 and is
                            // not.
                            this.bestFit = new PeakAssignment();
                            this.bestFit.c0 = bestMember.coeff0;
                            this.bestFit.c1 = bestMember.coeff1;
                            this.bestFit.c2 = bestMember.coeff2;
                            this.bestFit.c3 = bestMember.coeff3;
                            this.bestFit.StdDev = bestMember.FitStdDev;
                            // This search does not count bad peaks, so 0 is reported.
                            this.bestFit.BadPeaks = 0;
                            this.bestFit.peakPosIndex = (double[])data.PeakPosIndex.Clone();
                            this.bestFit.assignedRefLineIndex = (int[])indexBest.Clone();
                            this.bestFit.deviations = new double[data.PeakCount];
                            for (int i = 0; i < data.PeakCount; i++)
                            {
                                // Negative indices mark peaks the member left unassigned; their
                                // deviation stays 0.
                                if (bestFit.assignedRefLineIndex[i] < 0)
                                    continue;
                                double x = bestFit.peakPosIndex[i];
                                bestFit.deviations[i] = refLines[bestFit.assignedRefLineIndex[i]] - (this.bestFit.c3 * x * x * x + this.bestFit.c2 * x * x + this.bestFit.c1 * x + this.bestFit.c0);
                            }
                            DoNewBestFit();
                        }
                    }

                    // Decide how often to run this search based upon the current search results:
                    if (1/bestMember.Fitness > 10)
                        minNumRounds = 100;
                    else if (bestMember.FitStdDev > bestMember.coeff1)
                        minNumRounds = 100;
                    else minNumRounds = 4;
                    // The rounds budget chosen just above is 100 idle rounds while the best is
                    // poor (fitness below 0.1 or deviation above c1) and 4 once it is good.
                    rounds++;
                    // Progress estimates the share of rounds needed under the current budget; e.g.
                    // 3 rounds done, best found in round 1 and budget 4 give 300/5 = 60. Because
                    // the budget can jump to 100, the value can also fall back.
                    Progress = (rounds * 100) / (bestRound + minNumRounds);
                    if (Progress > 100)
                        Progress = 100;
                    DoDoEvents();
                    if (Cancel)
                        return;
                }
            }
        }
    }
}
