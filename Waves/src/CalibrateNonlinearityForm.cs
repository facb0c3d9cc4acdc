using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RgbDriverKit;
using ScienceKit;

namespace Waves
{
    /// <summary>
    /// Calibrates the nonlinearity of a spectrometer: under constant light the signal is taken at
    /// exposure times up to near saturation. The counts per second of a linear detector would not
    /// change with the signal; their relative change is fitted as a quadratic polynomial P of the
    /// counts, and the spectrometer divides each value by P.
    /// </summary>
    public class CalibrateNonlinearityForm : Form
    {
        /// <summary>
        /// Load level the longest exposure of the series aims at.
        /// </summary>
        private const float TargetLoadLevel = 0.9f;

        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private NumericUpDown NumStepsNumericUpDown;
        private Label label2;
        private NumericUpDown AveragingNumericUpDown;
        private Label StatusLabel;
        private Button TakeButton;
        private Button StopButton;
        private Button OkButton;
        private Button CancelButton1;
        private DiagramControl diagram;

        private CalibratedSpectrometer spectr;
        /// <summary>
        /// -1 for both means the whole spectrum; see FitNonlinearity.
        /// </summary>
        private int selectionStartIndex = -1;
        private int selectionEndIndex = -1;
        private bool stopButtonClicked;
        private bool inProgress;

        /// <summary>
        /// The fitted coefficients (constant term 1), null until a series has been fitted.
        /// </summary>
        private float[] coefficients;
        /// <summary>
        /// These are parallel lists for the diagram: the same index gives one point's counts and
        /// relative response.
        /// </summary>
        private List<float> pointCounts = new List<float>();
        private List<float> pointResponse = new List<float>();

        public CalibrateNonlinearityForm()
        {
            InitializeComponent();
            // This also disables OK, since nothing has been fitted yet.
            SetInProgress(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.NumStepsNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.AveragingNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.TakeButton = new System.Windows.Forms.Button();
            this.StopButton = new System.Windows.Forms.Button();
            this.OkButton = new System.Windows.Forms.Button();
            this.CancelButton1 = new System.Windows.Forms.Button();
            this.diagram = new ScienceKit.DiagramControl();
            ((System.ComponentModel.ISupportInitialize)(this.NumStepsNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.AveragingNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 14);
            this.label1.Name = "label1";
            this.label1.Text = "Exposure steps:";
            // 
            // NumStepsNumericUpDown
            // 
            this.NumStepsNumericUpDown.Location = new System.Drawing.Point(100, 12);
            this.NumStepsNumericUpDown.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            this.NumStepsNumericUpDown.Name = "NumStepsNumericUpDown";
            this.NumStepsNumericUpDown.Size = new System.Drawing.Size(50, 20);
            this.NumStepsNumericUpDown.TabIndex = 1;
            this.NumStepsNumericUpDown.Value = new decimal(new int[] { 20, 0, 0, 0 });
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(170, 14);
            this.label2.Name = "label2";
            this.label2.Text = "Averaging:";
            // 
            // AveragingNumericUpDown
            // 
            this.AveragingNumericUpDown.Location = new System.Drawing.Point(235, 12);
            this.AveragingNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.AveragingNumericUpDown.Name = "AveragingNumericUpDown";
            this.AveragingNumericUpDown.Size = new System.Drawing.Size(50, 20);
            this.AveragingNumericUpDown.TabIndex = 2;
            this.AveragingNumericUpDown.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // StatusLabel
            // 
            this.StatusLabel.Location = new System.Drawing.Point(12, 40);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(440, 28);
            this.StatusLabel.Text = "Illuminate the spectrometer with constant light, then press Take.";
            // 
            // TakeButton
            // 
            this.TakeButton.Location = new System.Drawing.Point(300, 10);
            this.TakeButton.Name = "TakeButton";
            this.TakeButton.Size = new System.Drawing.Size(75, 23);
            this.TakeButton.TabIndex = 3;
            this.TakeButton.Text = "Take";
            this.TakeButton.UseVisualStyleBackColor = true;
            this.TakeButton.Click += new System.EventHandler(this.TakeButton_Click);
            // 
            // StopButton
            // 
            this.StopButton.Location = new System.Drawing.Point(381, 10);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(75, 23);
            this.StopButton.TabIndex = 4;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = true;
            this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
            // 
            // OkButton
            // 
            this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.OkButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkButton.Location = new System.Drawing.Point(300, 336);
            this.OkButton.Name = "OkButton";
            this.OkButton.Size = new System.Drawing.Size(75, 23);
            this.OkButton.TabIndex = 5;
            this.OkButton.Text = "OK";
            this.OkButton.UseVisualStyleBackColor = true;
            // 
            // CancelButton1
            // 
            this.CancelButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelButton1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton1.Location = new System.Drawing.Point(381, 336);
            this.CancelButton1.Name = "CancelButton1";
            this.CancelButton1.Size = new System.Drawing.Size(75, 23);
            this.CancelButton1.TabIndex = 6;
            this.CancelButton1.Text = "Cancel";
            this.CancelButton1.UseVisualStyleBackColor = true;
            // 
            // diagram
            // 
            this.diagram.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.diagram.AxisLabelX = "Signal [counts]";
            this.diagram.AxisLabelY = "Relative response";
            this.diagram.BorderBottom = 40;
            this.diagram.BorderLeft = 50;
            this.diagram.BorderRight = 10;
            this.diagram.BorderTop = 10;
            this.diagram.Location = new System.Drawing.Point(12, 72);
            this.diagram.Name = "diagram";
            this.diagram.Size = new System.Drawing.Size(444, 256);
            this.diagram.TabStop = false;
            this.diagram.SizeChanged += new System.EventHandler(this.diagram_SizeChanged);
            // 
            // CalibrateNonlinearityForm
            // 
            this.AcceptButton = this.OkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelButton1;
            this.ClientSize = new System.Drawing.Size(468, 371);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.NumStepsNumericUpDown);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.AveragingNumericUpDown);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.TakeButton);
            this.Controls.Add(this.StopButton);
            this.Controls.Add(this.OkButton);
            this.Controls.Add(this.CancelButton1);
            this.Controls.Add(this.diagram);
            this.MinimizeBox = false;
            this.Name = "CalibrateNonlinearityForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calibrate Nonlinearity";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CalibrateNonlinearityForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.NumStepsNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.AveragingNumericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// The spectrometer to calibrate.
        /// </summary>
        public CalibratedSpectrometer Spectrometer
        {
            get { return spectr; }
            set { spectr = value; }
        }

        /// <summary>
        /// An open light source that is switched on during the series; null if the user provides
        /// the light.
        /// </summary>
        public AdjustableLightSource LightSource { get; set; }

        /// <summary>
        /// First pixel of the range that enters the fit; -1 for the whole spectrum.
        /// </summary>
        public int SelectionStartIndex
        {
            get { return selectionStartIndex; }
            set { selectionStartIndex = value; }
        }

        /// <summary>
        /// Last pixel of the range that enters the fit; -1 for the whole spectrum.
        /// </summary>
        public int SelectionEndIndex
        {
            get { return selectionEndIndex; }
            set { selectionEndIndex = value; }
        }

        private void SetInProgress(bool InProgress)
        {
            inProgress = InProgress;
            TakeButton.Enabled = !inProgress;
            NumStepsNumericUpDown.Enabled = !inProgress;
            AveragingNumericUpDown.Enabled = !inProgress;
            // OK is enabled only with a fitted result, so OK never saves an old or missing fit.
            OkButton.Enabled = !inProgress && coefficients != null;
            CancelButton1.Enabled = !inProgress;
            StopButton.Visible = inProgress;
            // The flag is reset on entering and on leaving a series, so a Stop pressed earlier
            // cannot cancel the next one.
            stopButtonClicked = false;
        }

        private void TakeButton_Click(object sender, EventArgs e)
        {
            // The result is cleared first, so a failed or cancelled series leaves OK disabled and
            // nothing to save.
            coefficients = null;
            SetInProgress(true);
            // The settings are saved before the try, so the finally block restores them after
            // success, error and Stop alike.
            SpectrometerProcessing oldSteps = spectr.ProcessingSteps;
            int oldAveraging = spectr.Averaging;
            bool lightWasOn = false;
            try
            {
                // Only the steps that come before the nonlinearity correction stay on, so the
                // values are the counts the correction will later see.
                spectr.ProcessingSteps = oldSteps & (SpectrometerProcessing.AdjustOffset | SpectrometerProcessing.RemovePermanentBadPixels);
                // Averaging is capped at the device's maximum; for example, 5 requested with a
                // maximum of 3 gives 3.
                spectr.Averaging = (int)Math.Min(AveragingNumericUpDown.Value, spectr.MaxAveraging);
                if (LightSource != null)
                {
                    lightWasOn = LightSource.Enabled;
                    LightSource.Enabled = true;
                }

                // Auto exposure: the longest time of the series brings the strongest pixel to
                // the target load level.
                float maxTime = spectr.MinExposureTime;
                // There are at most 10 tries, and the last time found is used even if the target
                // was not reached.
                for (int i = 0; i < 10; i++)
                {
                    spectr.ExposureTime = maxTime;
                    StatusLabel.Text = "Finding the exposure time, " + (maxTime * 1000).ToString("0.###") + " ms";
                    // Returning here still runs the finally block, which restores the device
                    // settings.
                    if (TakeSpectrum() == null)
                        return;
                    float load = spectr.LoadLevel;
                    if (load < 0)
                        throw new InvalidOperationException("The spectrometer does not report its load level.");
                    // Loads from 0.85 to 0.95 are accepted.
                    if (Math.Abs(load - TargetLoadLevel) < 0.05f)
                        break;
                    // Without signal the time grows tenfold; a saturated spectrum halves it.
                    float next = load < 0.01f ? maxTime * 10 : (load > 1 ? maxTime / 2 : maxTime * TargetLoadLevel / load);
                    // The scaling assumes the load grows with the time: a load of 0.45 at 10 ms
                    // gives 20 ms. The result is kept within the device's exposure range.
                    maxTime = Math.Max(spectr.MinExposureTime, Math.Min(spectr.MaxExposureTime, next));
                    // Once the clamp holds the time at a limit, further tries would only repeat
                    // the same exposure.
                    if (maxTime == spectr.ExposureTime)
                        break;
                }

                // Series at evenly spaced exposure times, so the counts cover the range evenly.
                int steps = (int)NumStepsNumericUpDown.Value;
                List<float> times = new List<float>();
                List<float[]> spectra = new List<float[]>();
                for (int i = 1; i <= steps; i++)
                {
                    // With 20 steps and a longest time of 100 ms, the times are 5, 10, ... 100 ms.
                    // The minimum exposure is a floor.
                    spectr.ExposureTime = Math.Max(spectr.MinExposureTime, maxTime * i / steps);
                    StatusLabel.Text = "Taking spectrum " + i + " of " + steps;
                    float[] sp = TakeSpectrum();
                    if (sp == null)
                        return;
                    // Saturated spectra are left out.
                    if (spectr.LoadLevel < 1)
                    {
                        times.Add(spectr.ExposureTime);
                        spectra.Add(sp);
                    }
                }

                // This throws for too few unsaturated spectra or for no signal. The message is
                // then shown below and coefficients stay null.
                coefficients = FitNonlinearity(times, spectra);
                StatusLabel.Text = "Correction: value / (1 + " + coefficients[1].ToString("0.###e0") + " x + "
                    + coefficients[2].ToString("0.###e0") + " x²). Press OK to save it to the device.";
            }
            catch (Exception ex)
            {
                StatusLabel.Text = "ERROR: " + ex.Message;
                MessageBox.Show(ex.Message, "Can't calibrate nonlinearity", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Errors while restoring are ignored, so the controls are always enabled again.
                try
                {
                    if (LightSource != null)
                        LightSource.Enabled = lightWasOn;
                    spectr.ProcessingSteps = oldSteps;
                    spectr.Averaging = oldAveraging;
                }
                catch
                {
                }
                SetInProgress(false);
                DrawDiagram();
            }
        }

        /// <summary>
        /// Takes one spectrum; null if the user pressed Stop.
        /// </summary>
        private float[] TakeSpectrum()
        {
            // The loop below holds up the message loop except at DoEvents, so the label is
            // repainted now.
            StatusLabel.Update();
            spectr.StartExposure();
            while (spectr.Status > SpectrometerStatus.Idle)
            {
                // This keeps the form responsive and lets a Stop click set the flag. A close
                // request arriving here is handled in FormClosing.
                Application.DoEvents();
                if (stopButtonClicked)
                {
                    spectr.CancelExposure();
                    StatusLabel.Text = "Cancelled.";
                    return null;
                }
                System.Threading.Thread.Sleep(10);
            }
            return spectr.GetSpectrum();
        }

        /// <summary>
        /// Fits the relative response r = (counts / time) / k against the counts, with one factor k
        /// per pixel and one polynomial for all pixels; alternately k and the polynomial are
        /// fitted until both settle. Pixels with less than a third of the strongest signal are
        /// left out.
        /// </summary>
        /// <returns>Coefficients of the polynomial, constant term first and 1.</returns>
        private float[] FitNonlinearity(List<float> times, List<float[]> spectra)
        {
            // This is the same as the smallest step count, so with 5 steps every spectrum must be
            // unsaturated.
            if (times.Count < 5)
                throw new InvalidOperationException("Too few unsaturated spectra (" + times.Count + ").");
            // The last kept spectrum has the longest exposure, so it picks the pixels and sets
            // maxCounts.
            int last = spectra.Count - 1;
            int start = selectionStartIndex;
            int end = selectionEndIndex;
            // A missing or empty range falls back to the whole spectrum, and end is also clipped
            // to the spectrum length.
            if (start < 0 || end <= start)
            {
                start = 0;
                end = spectra[last].Length - 1;
            }
            end = Math.Min(end, spectra[last].Length - 1);

            float maxCounts = 0;
            for (int j = start; j <= end; j++)
                maxCounts = Math.Max(maxCounts, spectra[last][j]);
            List<int> pixels = new List<int>();
            for (int j = start; j <= end; j++)
            {
                // For example, with maxCounts of 30000 only pixels above 10000 counts enter the
                // fit.
                if (spectra[last][j] > maxCounts / 3)
                    pixels.Add(j);
            }
            if (maxCounts <= 0 || pixels.Count == 0)
                throw new InvalidOperationException("No signal in the selected range.");

            // The polynomial is fitted over counts / maxCounts, so its terms stay of similar size.
            double[] a = new double[] { 1, 0, 0 };
            double[] k = new double[pixels.Count];
            // There is one point per spectrum and pixel, for example 20 × 500 = 10000.
            QuadraticFit fit = new QuadraticFit(times.Count * pixels.Count);
            // The fit always runs 20 rounds; there is no test for convergence.
            for (int iteration = 0; iteration < 20; iteration++)
            {
                fit.Reset();
                for (int p = 0; p < pixels.Count; p++)
                {
                    // Least squares factor of this pixel for the present polynomial.
                    double sumRP = 0, sumPP = 0;
                    for (int i = 0; i < times.Count; i++)
                    {
                        double x = spectra[i][pixels[p]] / maxCounts;
                        // This is P(x) = a0 + a1 x + a2 x² in Horner form.
                        double poly = a[0] + x * (a[1] + x * a[2]);
                        sumRP += spectra[i][pixels[p]] / times[i] * poly;
                        sumPP += poly * poly;
                    }
                    // k = Σ r·P / Σ P² minimizes Σ (r − k·P)² for this pixel.
                    k[p] = sumRP / sumPP;
                    for (int i = 0; i < times.Count; i++)
                        fit.AddPoint(spectra[i][pixels[p]] / maxCounts, spectra[i][pixels[p]] / times[i] / k[p]);
                }
                // The constant term is scaled back to 1; the factors absorb it.
                double c0 = fit.Coeff(0);
                for (int n = 0; n < 3; n++)
                    a[n] = fit.Coeff(n) / c0;
            }

            // The plotted points use the final factors and the raw counts, the same x units as the
            // returned coefficients.
            pointCounts.Clear();
            pointResponse.Clear();
            for (int p = 0; p < pixels.Count; p++)
            {
                for (int i = 0; i < times.Count; i++)
                {
                    pointCounts.Add(spectra[i][pixels[p]]);
                    pointResponse.Add((float)(spectra[i][pixels[p]] / times[i] / k[p]));
                }
            }

            float[] result = new float[3];
            for (int n = 0; n < 3; n++)
                result[n] = (float)(a[n] / Math.Pow(maxCounts, n));
            return result;
        }

        private void DrawDiagram()
        {
            // Before the first fit, an empty diagram is drawn.
            if (pointCounts.Count == 0)
            {
                diagram.Start();
                diagram.Finish();
                return;
            }
            diagram.MinX = 0;
            diagram.MaxX = 0;
            diagram.MinY = float.MaxValue;
            diagram.MaxY = float.MinValue;
            for (int i = 0; i < pointCounts.Count; i++)
            {
                diagram.MaxX = Math.Max(diagram.MaxX, pointCounts[i]);
                diagram.MinY = Math.Min(diagram.MinY, pointResponse[i]);
                diagram.MaxY = Math.Max(diagram.MaxY, pointResponse[i]);
            }
            // A margin of 0.01 keeps the extreme points off the frame.
            diagram.MinY -= 0.01f;
            diagram.MaxY += 0.01f;
            diagram.Start();
            diagram.DrawGrid();
            for (int i = 0; i < pointCounts.Count; i++)
                diagram.DrawPoint(Brushes.Red, pointCounts[i], pointResponse[i], 2);
            if (coefficients != null)
            {
                // 101 samples from 0 to the largest count draw the fitted polynomial as 100 line
                // segments.
                float[] x = new float[101];
                float[] y = new float[101];
                for (int i = 0; i <= 100; i++)
                {
                    x[i] = diagram.MaxX * i / 100;
                    y[i] = coefficients[0] + x[i] * (coefficients[1] + x[i] * coefficients[2]);
                }
                diagram.DrawLinesFromArray(Pens.Blue, x, y, 0, x.Length, CurveStyle.Lines);
            }
            diagram.DrawAxes();
            diagram.Finish();
        }

        private void diagram_SizeChanged(object sender, EventArgs e)
        {
            DrawDiagram();
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            stopButtonClicked = true;
        }

        /// <summary>
        /// OK saves the fitted correction to the device; a close during a series is refused.
        /// </summary>
        private void CalibrateNonlinearityForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (inProgress)
            {
                // A user close is refused during a series; any other close reason, such as a
                // system shutdown, stops the series instead.
                if (e.CloseReason == CloseReason.UserClosing)
                    e.Cancel = true;
                else
                    stopButtonClicked = true;
                return;
            }
            // The dialog closes even when saving fails; the error is only shown.
            if (DialogResult == DialogResult.OK && coefficients != null)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    spectr.NonlinearityCoefficients = coefficients;
                    spectr.SaveUserCalibration();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Can't save nonlinearity calibration", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
