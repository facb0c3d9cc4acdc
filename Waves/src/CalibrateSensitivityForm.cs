/*
 * Runs a dialog that measures a broadband light source with a calibrated spectrometer, divides
 * that measurement by a loaded reference spectrum and offers the result as the device's new
 * spectral sensitivity. The measured spectrum comes either from TakeButton_Click, which can first
 * tune exposure with AutoExposureStep and then set averaging, or from a spectrum already selected
 * in DataSet. The reference comes from a file opened in button1_Click. Each time either input or
 * an option changes, CalculateSens rebuilds the shared sens array and UpdateDiagram redraws all
 * curves. The new calibration is written to the device only when the form closes with OK and sens
 * is not null.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ScienceKit;
using SpectrumKit;
using RgbDriverKit;

namespace Waves
{
    public partial class CalibrateSensitivityForm : Form
    {
        /// <summary>
        /// The spectrometer being calibrated; it has to be set through Spectr before the form
        /// loads, because Load, the measurement, CalculateSens and UpdateDiagram all read it.
        /// </summary>
        private CalibratedSpectrometer spectr;
        /// <summary>
        /// Raw measured spectrum, from a new measurement or from the DataSet selection; null until
        /// one exists and reset to null when a measurement fails.
        /// </summary>
        private Spectrum data;
        /// <summary>
        /// Loaded reference set; only its first item is used as the true spectrum of the light
        /// source.
        /// </summary>
        private SpectraSet refdata;
        /// <summary>
        /// New sensitivity, one value per pixel; null until CalculateSens succeeds, and OK is
        /// enabled only while it is not null.
        /// </summary>
        private float[] sens;
        /// <summary>
        /// Polled by the measurement loops so a Stop click can cancel the exposure; SetInProgress
        /// resets it to false.
        /// </summary>
        private bool stopButtonClicked;
        /// <summary>
        /// Pixel indices of the wavelength selection; they stay -1 unless Load finds a valid
        /// selection and sensitivity calibration is usable.
        /// </summary>
        private int selectionStartIndex = -1;
        private int selectionEndIndex = -1;
        /// <summary>
        /// With a half size of 5 the transition window covers 11 pixels, which is the divisor 11
        /// used in the blend in CalculateSens.
        /// </summary>
        private const int transitionRegionHalfSize = 5; // When a range for sens update is selected, there is a transition between old and measured sens values. This is the half size of this transitional range.

        public CalibrateSensitivityForm()
        {
            // SetInProgress(false) also leaves OK disabled, because sens is still null at this
            // point.
            InitializeComponent();

            SetInProgress(false);
            StatusLabel.Text = "";

            // Runs the handler once so the expert controls match the unchecked box from the start;
            // the noise option has no Visible setting in the designer and is hidden only by this
            // call.
            ExpertCheckBox_CheckedChanged(this, new EventArgs());
        }

        /// <summary>
        /// Host's spectra set; it must be set before Load, which reads its SelectedIndex and
        /// wavelength table.
        /// </summary>
        public SpectraSet DataSet { get; set; }
        /// <summary>
        /// Selection bounds in wavelength units; Load converts them to pixel indices through
        /// DataSet.Lambdas.
        /// </summary>
        public double SelectionStart { get; set; }
        public double SelectionEnd { get; set; }
        
        public CalibratedSpectrometer Spectr
        {
            get { return spectr; }
            set { spectr = value; }
        }

        /// <summary>
        /// Gives the caller the spectrum used for the calibration, or null if none was measured or
        /// selected.
        /// </summary>
        public Spectrum Spectrum
        {
            get { return data; }
        }

        private void CalibrateSensitivityForm_Load(object sender, EventArgs e)
        {
            // The selected-spectrum button only works when DataSet has a selected item, since its
            // handler indexes Items with SelectedIndex.
            UseSelectedSpectrumButton.Enabled = (DataSet.SelectedIndex >= 0);

            // A selection counts only when the device has a sensitivity calibration, the start is
            // not negative and the end lies above the start.
            if (spectr.CanUseSensitivityCalibration && SelectionStart >= 0 && SelectionEnd > SelectionStart)
            {
                selectionStartIndex = DataSet.Lambdas.GetPixelFromLambda(SelectionStart);
                selectionEndIndex = DataSet.Lambdas.GetPixelFromLambda(SelectionEnd);

                UseSelectionCheckBox.Enabled = (selectionStartIndex == 0) && (selectionEndIndex - transitionRegionHalfSize >= 0) && (selectionEndIndex + transitionRegionHalfSize < spectr.PixelCount);
                UseSelectionCheckBox.Enabled = true; // Forget that restriction
            }
            else
                UseSelectionCheckBox.Enabled = false;

            // First drawing: with no measured data yet, the x range comes from the spectrometer's
            // own wavelengths.
            UpdateDiagram();
        }

        private void diagram_SizeChanged(object sender, EventArgs e)
        {
            // The diagram is drawn into a fixed buffer, so it is redrawn whenever the control
            // changes size.
            UpdateDiagram();
        }

        private void TakeButton_Click(object sender, EventArgs e)
        {
            // Disables Take, Load, OK and Cancel and shows Stop; the finally block restores them
            // on every path out of the try, including the early returns after a cancel.
            SetInProgress(true);
            int origAveraging = spectr.Averaging;
            try
            {
                if (AutoExpToolBox.Checked)
                {
                    // Removes three processing steps from the defaults so the returned spectrum
                    // stays a raw intensity, as later stored under RawIntensity.
                    spectr.ProcessingSteps = spectr.DefaultProcessingSteps & ~SpectrometerProcessing.ForegroundSubtraction
                        & ~SpectrometerProcessing.LinearScaling & ~SpectrometerProcessing.ZeroScaling;


                    // Exposure time changes between test runs, so the default processing steps
                    // must include ForegroundSubVarExpTime or the measurement stops with an error.
                    if ((spectr.ProcessingSteps & SpectrometerProcessing.ForegroundSubVarExpTime) == 0)
                        throw new Exception("Spectrometer driver does not support exposure time normalization.");

                    label1.Text = "Measuring exposure ...";
                    label1.Update();

                    // Test runs use a single scan each so every auto-exposure step is quick.
                    spectr.Averaging = 1;

                    // At most 30 test runs; the exposure counts as settled after 10 runs in a row
                    // with no change.
                    const int maxLoop = 30;
                    const int stableCount = 10;

                    int loopCount = 0;
                    bool tooStrong = false;
                    int stableCounter = 0;
                    do
                    {
                        // do a test run
                        spectr.StartExposure();
                        // Application.DoEvents keeps the dialog responsive so a Stop click can set
                        // stopButtonClicked while the device is busy.
                        do
                        {
                            Application.DoEvents();
                            if (stopButtonClicked)
                            {
                                spectr.CancelExposure();
                                label1.Text = "Cancelled.";
                                return;
                            }
                            System.Threading.Thread.Sleep(10);
                        }
                        while (spectr.Status == SpectrometerStatus.Exposing || spectr.Status == SpectrometerStatus.Processing);
                        // The test spectrum is read only so the spectrometer updates its
                        // LoadLevel, which AutoExposureStep reads next.
                        spectr.GetSpectrum();

                        // make a step
                        switch (AutoExposureStep(4, true))
                        {
                            case AutoExposureResult.NotAvailable:
                                throw new Exception("Auto exposure not available");

                            case AutoExposureResult.NotChanged:
                                stableCounter++;
                                break;

                            case AutoExposureResult.Changed:
                                stableCounter = 0;
                                break;

                            case AutoExposureResult.TooMuchLight:
                                // tooStrong is set by either limit result, so a second limit
                                // result of either kind, in any order, ends the measurement with
                                // an error.
                                if (tooStrong)
                                    throw new Exception("Too much light.");
                                tooStrong = true;
                                stableCounter = 0;
                                break;

                            case AutoExposureResult.TooLittleLight:
                                if (tooStrong)
                                    throw new Exception("Not enough light.");
                                tooStrong = true;
                                stableCounter = 0;
                                break;
                        }

                        // break if stable
                        if (stableCounter >= stableCount)
                            break;

                        // control loop counter
                        loopCount++;
                        if (loopCount == maxLoop)
                            throw new Exception("Auto exposure failed due to unstable signal.");
                    }
                    while (true);

                    // Set averaging to match the requested total time
                    float ExpTime = spectr.ExposureTime;
                    // Averaging = total time / exposure, rounded; with 30 s and an exposure of 0.4
                    // s, 30 / 0.4 + 0.5 = 75.5 gives 75 scans. The 0.01 s floor keeps the division
                    // bounded.
                    if (ExpTime < 0.01f) ExpTime = 0.01f;
                    int AveNow = (int)(AutoExpTimeFloatTextBox.Value / ExpTime + 0.5f);
                    if (AveNow < 1) AveNow = 1;
                    // The scan count is clamped to between 1 and the device's MaxAveraging.
                    if (AveNow > spectr.MaxAveraging) AveNow = spectr.MaxAveraging;

                    spectr.Averaging = AveNow;
                    label1.Text = "Taking spectrum (with " + spectr.Averaging + " x averaging) ...";
                }
                else
                {
                    label1.Text = "Taking spectrum ...";
                }

                spectr.StartExposure();
                do
                {
                    Application.DoEvents();
                    if (stopButtonClicked)
                    {
                        spectr.CancelExposure();
                        label1.Text = "Cancelled.";
                        return;
                    }
                    System.Threading.Thread.Sleep(10);
                }
                while (spectr.Status == SpectrometerStatus.Exposing || spectr.Status == SpectrometerStatus.Processing);

                // Final measurement, made with the tuned exposure and averaging or, without the
                // automatic option, with the device's current settings.
                float[] values = spectr.GetSpectrum();
                // A fresh wavelength table is built from the device, so the spectrum covers
                // exactly the spectrometer's pixels.
                WavelengthData lambdas = new WavelengthData(spectr.PixelCount);
                lambdas.Lambda = spectr.GetWavelengths();
                lambdas.CalcNewValues();

                data = new Spectrum(lambdas);
                for (int i = 0; i < lambdas.Length; i++)
                    data.Value[i] = values[i];

                // LoadLevel is stored with the spectrum and drives the weak and overload warnings
                // after the measurement.
                data.CCDLoadLevel = spectr.LoadLevel;
                data.Date = spectr.TimeStamp;
                data.Name = "Sensitivity calibration";
                data.ExposureTime = spectr.ExposureTime;
                data.Averaging = spectr.Averaging;
                data.IntensityUnit = IntensityUnits.RawIntensity;
                data.CalcNewValues();

                label1.Text = "Calibration spectrum taken.";

                spectr.Averaging = origAveraging;
            }
            catch (Exception ex)
            {
                label1.Text = "ERROR: " + ex.Message;
                // Clearing data and sens makes the CalculateSens call in finally only redraw, and
                // keeps OK disabled.
                data = null;
                sens = null;
                MessageBox.Show(ex.Message, "Cannot take spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // SetInProgress runs before CalculateSens, which may then enable OK if a new
                // sensitivity can be computed.
                SetInProgress(false);
                CalculateSens();
                // Averaging is restored here as well, so a cancel or an error does not leave the
                // device at the test value of 1 or at the computed value.
                if (spectr != null) spectr.Averaging = origAveraging;
            }

            if (data != null)
            {
                // Warn when the peak load is below half or above 95 percent of full scale; the
                // calibration is still offered.
                if (data.CCDLoadLevel < 0.5f)
                {
                    MessageBox.Show("The measured spectrum is quite weak." + Environment.NewLine + Environment.NewLine
                        + "For a precise calibration, please increase the light intensity or the exposure time.",
                        "Signal too weak", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                if (data.CCDLoadLevel > 0.95f)
                {
                    MessageBox.Show("The spectrum is overloaded." + Environment.NewLine + Environment.NewLine
                        + "Please decrease the light intensity or the exposure time.",
                        "Signal too strong", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private void UseSelectedSpectrumButton_Click(object sender, EventArgs e)
        {
            // The selected spectrum replaces any measured one; its wavelength grid is used as it
            // is.
            data = DataSet.Items[DataSet.SelectedIndex];
            CalculateSens();
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            stopButtonClicked = true;
        }

        /// <summary>
        /// Central switch for the busy state; OK needs both an idle form and a computed sens.
        /// </summary>
        private void SetInProgress(bool inProgress)
        {
            TakeButton.Enabled = !inProgress;
            StopButton.Visible = inProgress;

            LoadRefButton.Enabled = !inProgress;

            okButton.Enabled = (!inProgress && (sens != null));
            cancelButton.Enabled = !inProgress;

            // Resetting the flag here clears any old Stop click before a new measurement starts.
            stopButtonClicked = false;
        }


        /// <summary>
        /// Loads the reference spectrum file and then recomputes the sensitivity.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = "Open reference spectrum for sensitivity calibration";
                dlg.Filter = "Spectrum data files|*.spz;*.spc|All files|*.*";
                dlg.DefaultExt = "spz";

                // Restores the last used folder and file from the settings; if the stored path
                // cannot be split, the dialog opens with its defaults.
                try
                {
                    dlg.InitialDirectory = System.IO.Path.GetDirectoryName(Properties.Settings.Default.LastSensRefFile);
                    dlg.FileName = System.IO.Path.GetFileName(Properties.Settings.Default.LastSensRefFile);
                }
                catch { }

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        refdata = new SpectraSet();
                        refdata.LoadSet( dlg.FileName);
                        // The path is remembered as soon as the file loads, even if it then turns
                        // out to hold no spectrum.
                        Properties.Settings.Default.LastSensRefFile = dlg.FileName;

                        if (refdata.Count == 0)
                            throw new Exception("Cannot find any spectrum in this file.");

                        // Only the first spectrum is used; the user is warned when more are
                        // present.
                        if (refdata.Count > 1)
                        {
                            MessageBox.Show("This file contains multiple spectra. The first spectrum (" + refdata.Items[0].Name + ") is going to be used.",
                                "Multiple spectra found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }

                        label2.Text = "Reference file: " + System.IO.Path.GetFileName(dlg.FileName);
                    }
                    catch (Exception ex)
                    {
                        // Clearing refdata makes the following CalculateSens only redraw, so no
                        // sensitivity from an older reference remains.
                        refdata = null;
                        sens = null;
                        MessageBox.Show(ex.Message, "Can't open spectrum file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    CalculateSens();
                }
            }

        }

        /// <summary>
        /// Handler for the option boxes; it recomputes from the stored spectra, so options take
        /// effect without a new measurement.
        /// </summary>
        private void SomethingChanged(object sender, EventArgs e)
        {
            CalculateSens();
        }

        /// <summary>
        /// Builds sens in four steps: the ratio of measured to reference per pixel, an optional
        /// splice into the old curve, a lower clamp, and a rescale to the old total. Without both
        /// inputs it only redraws.
        /// </summary>
        private void CalculateSens()
        {
            if (refdata != null && data != null)
            {
                try
                {
                    // Total intensity of current sens
                    float referenceIntensity = 0f;
                    // The sum of the old sensitivity is the target total for the final rescale.
                    float[] oldSens = spectr.SensitivityCalibration;
                    if (spectr.CanUseSensitivityCalibration)
                    {
                        for (int i = 0; i < oldSens.Length; i++)
                            referenceIntensity += oldSens[i];
                    }
                    else
                    {
                        // If there is no sensitivity calibration available, assume a flat sensitivity of 1 per pixel
                        referenceIntensity = data.Length;
                    }

                    // sensitivity to calibrate
                    sens = new float[spectr.PixelCount];
                    // Sensitivity per pixel = measured raw value / reference value interpolated at
                    // that pixel's wavelength; pixels where the reference is zero give infinity or
                    // NaN here.
                    for (int i = 0; i < data.Length; i++)
                    {
                        sens[i] = (float)(data.Value[i] / refdata.Items[0].InterpolateValue(data.Lambdas.Lambda[i]));
                    }

                    // Do measurement in selected range only
                    if (UseSelectionCheckBox.Checked && oldSens != null)
                    {
                        // Calibrate the new sens from sens in selected range (Only make this continuous at segment ends, otherwise modify sens)

                        float mold = 0f;
                        // mold and mnew are sums of the old and new curves over the 11 pixels
                        // around the selection end; their ratio scales the new curve so both meet
                        // at that point.
                        float mnew = 0f;

                        // Calc mean sens in transition range
                        for (int i = selectionEndIndex - transitionRegionHalfSize; i <= selectionEndIndex + transitionRegionHalfSize; i++)
                        {
                            mold += oldSens[i];
                            mnew += sens[i];
                        }

                        // Pixels below the window take the scaled new values, for example sums of
                        // 22 (old) and 44 (new) halve them.
                        for (int i = 0; i < selectionEndIndex - 5; i++)
                            sens[i] = sens[i] / mnew * mold;

                        // Linear blend across the window: at end-5 the weights are 11/11 on the
                        // scaled new value and 0 on the old; at end+5 they are 1/11 and 10/11.
                        for (int i = selectionEndIndex - transitionRegionHalfSize; i <= selectionEndIndex + transitionRegionHalfSize; i++) // "-5 ... +5" (or "-1 ... +1" etc.) is the transition range at the end 'corner' of the segment
                            sens[i] = sens[i] / mnew * mold * (selectionEndIndex + transitionRegionHalfSize + 1 - i) / 11 + oldSens[i] * (i - (selectionEndIndex - transitionRegionHalfSize)) / 11;

                        // Pixels above the window keep their old sensitivity unchanged.
                        for (int i = selectionEndIndex + transitionRegionHalfSize + 1; i < data.Length; i++)
                            sens[i] = oldSens[i];
                    }

                    // Look for maximum (we assume there is at least 1)
                    float maxy = float.MinValue;
                    for (int i = 0; i < data.Length; i++)
                        if (sens[i] > maxy) maxy = sens[i];

                    // A largest value of zero or below means no usable signal, and the clamp and
                    // rescale below would make no sense.
                    if (maxy <= 0)
                        throw new Exception("Invalid data. Make sure spectrum and reference data are positive.");

                    // Suppress noise at spectrum edges (reduce dynamic range of sens)
                    float minval;
                    // Values are raised to at least max/8 with the noise option, otherwise
                    // max/1000; with a peak of 800 that gives floors of 100 and 0.8, limiting the
                    // gain at weak spectrum edges.
                    if (SuppressNoiseCheckBox1.Checked)
                        minval = maxy / 8f;
                    else
                        minval = maxy / 1000f;

                    for (int i = 0; i < data.Length; i++)
                        if (sens[i] < minval)
                            sens[i] = minval;

                    float refIntens = 0f;

                    for (int i = 0; i < data.Length; i++)
                        refIntens += sens[i];

                    float correctionFactor;

                    // With the keep option, sens is divided by (new total / old total), so its sum
                    // matches the old calibration; an old total of 500 and a new total of 1000
                    // give a factor of 2. Totals outside 1e-20 to 1e20 leave the values unscaled.
                    if ((referenceIntensity > 1.0E-20) && (referenceIntensity < 1.0E+20) && KeepAbsCalibrRadioButton.Checked)
                    {
                        correctionFactor = refIntens / referenceIntensity;
                    }
                    else
                    {
                        correctionFactor = 1f;
                    }

                    for (int i = 0; i < data.Length; i++)
                    {
                        sens[i] /= correctionFactor;
                    }

                    okButton.Enabled = true;
                    StatusLabel.Text = "Click OK to save the new calibration to the device.";
                }
                catch (Exception ex)
                {
                    // Any failure discards sens and disables OK, so a partial result can never be
                    // saved.
                    sens = null;
                    okButton.Enabled = false;
                    StatusLabel.Text = "";
                    MessageBox.Show(ex.Message, "Can't calculate sensitivity", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            UpdateDiagram();
        }

        /// <summary>
        /// Draws up to four curves, each scaled to 100 percent of its own maximum; MaxY 115 leaves
        /// room above the peaks for the labels.
        /// </summary>
        private void UpdateDiagram()
        {
            if (spectr == null)
                return;

            // The measured spectrum sets the x range, otherwise the device's first and last
            // wavelengths are used.
            if (data != null)
            {
                // New data has priority, so we display its range
                diagram.MinX = (float)data.Lambdas.Minimum;
                diagram.MaxX = (float)data.Lambdas.Maximum;
            }
            else
            {
                // Just show the spectrometer range
                double[] lambdas = spectr.GetWavelengths();
                diagram.MinX = (float)lambdas[0];
                diagram.MaxX = (float)lambdas[lambdas.Length - 1];
            }

            diagram.MinY = 0;
            diagram.MaxY = 115;

            diagram.AxisLabelX = "Wavelength [nm]";
            diagram.AxisLabelY = "Relative intensity [%]";

            diagram.Start();
            diagram.DrawGrid();

            double[] yy;
            double maxy;

            try
            {
                if (data != null)
                {
                    // ValueMax is taken as the spectrum's peak, which turns the red curve into a
                    // percentage.
                    yy = new double[data.Lambdas.Length];
                    for (int i = 0; i < data.Lambdas.Length; i++)
                        yy[i] = data.Value[i] / data.ValueMax * 100;
                    diagram.DrawLinesFromArray(Pens.Red, data.Lambdas.Lambda, yy, 0, data.Length, CurveStyle.Curve_single_color);
                    diagram.DrawLabel(Brushes.Red, diagram.MinX, diagram.MaxY, 10, 15, LabelPosition.DownRight, LabelOrientation.Horizontal, "Measured spectrum");
                }
            }
            catch (Exception ex)
            {
                diagram.DrawLabel(Brushes.LightGray, diagram.MinX, diagram.MaxY, 10, 15, LabelPosition.DownRight, LabelOrientation.Horizontal, "Cannot draw measured spectrum: " + ex.Message);
            }

            try
            {
                if (spectr.CanUseSensitivityCalibration)
                {
                    float[] s = spectr.SensitivityCalibration;
                    double[] l = spectr.GetWavelengths();

                    // Starting the search at 1e-40 keeps the division defined when every value is
                    // zero or negative.
                    maxy = 1e-40;
                    yy = new double[s.Length];
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (s[i] > maxy) maxy = s[i];
                    }
                    for (int i = 0; i < s.Length; i++)
                        yy[i] = (s[i] / maxy) * 100;

                    diagram.DrawLinesFromArray(Pens.LightGreen, l, yy, 0, l.Length, CurveStyle.Curve_single_color);
                    // Each label sits at its own vertical offset (15, 30, 45 or 60) so the four
                    // legends do not overlap.
                    diagram.DrawLabel(Brushes.LightGreen, diagram.MinX, diagram.MaxY, 10, 45, LabelPosition.DownRight, LabelOrientation.Horizontal, "Old sensitivity");
                }
            }
            catch (Exception ex)
            {
                diagram.DrawLabel(Brushes.LightGray, diagram.MinX, diagram.MaxY, 10, 45, LabelPosition.DownRight, LabelOrientation.Horizontal, "Cannot draw old sensitivity: " + ex.Message);
            }

            // sens can only be non-null after refdata was loaded, so the reference curve is drawn
            // only in that case.
            if (sens != null)
            {
                try
                {
                    yy = new double[refdata.Lambdas.Length];
                    for (int i = 0; i < refdata.Lambdas.Length; i++)
                        yy[i] = refdata.Items[0].Value[i] / refdata.Items[0].ValueMax * 100;

                    diagram.DrawLinesFromArray(Pens.Blue, refdata.Lambdas.Lambda, yy, 0, refdata.Lambdas.Length, CurveStyle.Curve_single_color);
                    diagram.DrawLabel(Brushes.Blue, diagram.MinX, diagram.MaxY, 10, 30, LabelPosition.DownRight, LabelOrientation.Horizontal, "Real spectrum");
                }
                catch (Exception ex)
                {
                    diagram.DrawLabel(Brushes.LightGray, diagram.MinX, diagram.MaxY, 10, 30, LabelPosition.DownRight, LabelOrientation.Horizontal, "Cannot draw real spectrum: " + ex.Message);
                }

                try
                {
                    maxy = 1e-40;
                    yy = new double[sens.Length];
                    for (int i = 0; i < sens.Length; i++)
                    {
                        if (sens[i] > maxy) maxy = sens[i];
                    }
                    for (int i = 0; i < sens.Length; i++)
                        yy[i] = (sens[i] / maxy) * 100;
                    // The new sensitivity is plotted against the measured spectrum's wavelengths,
                    // since sens was computed pixel by pixel from that spectrum.
                    diagram.DrawLinesFromArray(Pens.Green, data.Lambdas.Lambda, yy, 0, data.Length, CurveStyle.Curve_single_color);
                    diagram.DrawLabel(Brushes.Green, diagram.MinX, diagram.MaxY, 10, 60, LabelPosition.DownRight, LabelOrientation.Horizontal, "New sensitivity");
                }
                catch (Exception ex)
                {
                    diagram.DrawLabel(Brushes.LightGray, diagram.MinX, diagram.MaxY, 10, 60, LabelPosition.DownRight, LabelOrientation.Horizontal, "Cannot draw new sensitivity: " + ex.Message);
                }
            }
            // Axes are drawn last, on top of the curves, before Finish.
            diagram.DrawAxes();
            diagram.Finish();
        }

        private void CalibrateSensitivityForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Take is disabled only while a measurement is running.
            if (!TakeButton.Enabled)
            {
                // Still measuring
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    // A user close during a measurement is refused; any other close reason sets
                    // the stop flag so the polling loop cancels the exposure.
                    e.Cancel = true;
                }
                else
                {
                    // ... else force closing
                    stopButtonClicked = true;
                }
            }

            // Save sens data (if available & valid & user is OK)
            if (sens != null)
            {
                try
                {
                    // The new calibration reaches the device only when the dialog ends with OK;
                    // any other result drops sens.
                    if (DialogResult == DialogResult.OK)
                    {
                        StatusLabel.Text = "Saving calibration to device ...";
                        StatusLabel.Update();
                        Cursor.Current = Cursors.WaitCursor;

                        // The calibration is assigned first and then persisted with
                        // SaveUserCalibration; a failure in either is reported and the form still
                        // closes.
                        spectr.SensitivityCalibration = sens;
                        spectr.SaveUserCalibration();

                        Cursor.Current = Cursors.Default;
                    }
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;
                    MessageBox.Show(ex.Message, "Can't save spectral sensitivity", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Outcome of one AutoExposureStep; the measurement loop in TakeButton_Click uses it to
        /// count stable runs or to stop with an error.
        /// </summary>
        private enum AutoExposureResult
        {
            NotChanged,
            Changed,
            TooMuchLight,
            TooLittleLight,
            NotAvailable
        }

        // Changes Exposure.
        private AutoExposureResult AutoExposureStep(float MaxTime, bool NeedPrecision)
        {
            // A negative LoadLevel from the device means no load level is available, so no
            // exposure step is possible.
            if (Spectr.LoadLevel < 0)
                return AutoExposureResult.NotAvailable;

            // New exposure from the last load level: an overload first cuts the time to 0.4 times,
            // then a load outside the target band scales it to 0.75 / load. Example: 0.2 s at a
            // load of 0.5 becomes 0.3 s; at a load of 1.2 it becomes 0.08 s and then 0.05 s.
            float ExpTime = Spectr.ExposureTime;

            // Target exposure:
            if (Spectr.LoadLevel > 1.0)
                ExpTime *= 0.4f;

            // Precision
            if (NeedPrecision)
            {
                if (Spectr.LoadLevel > 0.8 || Spectr.LoadLevel < 0.7)
                    ExpTime = (ExpTime * 0.750f / (float)Spectr.LoadLevel);
            }
            else
            {
                if (Spectr.LoadLevel > 0.9 || Spectr.LoadLevel < 0.7)
                    ExpTime = (ExpTime * 0.80f / (float)Spectr.LoadLevel);
            }

            // Limits:
            if (ExpTime < Spectr.MinExposureTime)
            {
                ExpTime = Spectr.MinExposureTime;

                if (ExpTime != Spectr.ExposureTime)
                    spectr.ExposureTime = ExpTime;
                return AutoExposureResult.TooMuchLight;
            }
            if (ExpTime > MaxTime)
            {
                ExpTime = MaxTime;

                if (ExpTime != Spectr.ExposureTime)
                    spectr.ExposureTime = ExpTime;
                return AutoExposureResult.TooLittleLight;
            }

            // Change value if necessary
            if (ExpTime != Spectr.ExposureTime)
            {
                spectr.ExposureTime = ExpTime;
                return AutoExposureResult.Changed;
            }

            return AutoExposureResult.NotChanged;
        }


        /// <summary>
        /// One checkbox shows or hides all the expert controls together.
        /// </summary>
        private void ExpertCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            SuppressNoiseCheckBox1.Visible = ExpertCheckBox.Checked;
            UseSelectionCheckBox.Visible = ExpertCheckBox.Checked;
            KeepAbsCalibrRadioButton.Visible = ExpertCheckBox.Checked;
            UseAbsValuesRadioButton.Visible = ExpertCheckBox.Checked;
            UseSelectedSpectrumButton.Visible = ExpertCheckBox.Checked;
        }
    }
}
