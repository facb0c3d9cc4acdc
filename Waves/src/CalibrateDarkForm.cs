/*
 * Records dark spectra on a spectrometer over a series of exposure times, and tests how well the
 * stored dark spectra cancel the dark signal. Take discards warm-up spectra at each time, keeps
 * the per-pixel median of several more and hands them to the device with DarkSetValues. Test takes
 * one spectrum per fixed test time, subtracts the stored dark spectrum and plots raw and processed
 * noise. Both runs poll the device while pumping UI messages, so the Stop button and form closing
 * act through the StopButtonPressed flag. On closing after a change, OK saves the calibration to
 * the device and any other result reloads the previous one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ScienceKit;
using RgbDriverKit;
using SpectrumKit;
using Waves.Properties;

namespace Waves
{
    public partial class CalibrateDarkForm : Form
    {
        /// <summary>
        /// spectr is still null here, so SetUIEnabled leaves Test and Delete disabled, and both
        /// diagrams are drawn empty because no data arrays are filled yet.
        /// </summary>
        public CalibrateDarkForm()
        {
            InitializeComponent();
            ExitStatusLabel.Text = "";
            SetStatusDisplay("idle",-1,0);
            SetUIEnabled(true);
            DrawNoiseDiagram();
            DrawSpectrumDiagram();
        }

        char[] SpaceDelim = new char[]{' '};
        CalibratedSpectrometer spectr;
        /// <summary>
        /// The value must not be null, because PixelCount is read from it at once; the setter
        /// builds the x values 0..pixelCount-1 for the spectrum plot and re-evaluates which buttons
        /// are enabled now that DarkSpecTimes can be read.
        /// </summary>
        public CalibratedSpectrometer Spectrometer
        {
            get
            {
                return spectr;
            }
            set
            {
                spectr = value;
                pixelCount = spectr.PixelCount;
                diagr2_pixelNumbers = new float[pixelCount];
                for(int i=0; i<pixelCount; i++)
                    diagr2_pixelNumbers[i] = (float)i;
                SetUIEnabled(true);
            }
        }
        int pixelCount;

        /// <summary>
        /// Set by Take and Delete; on closing it decides whether the device calibration is saved or
        /// restored, which differs from calibrationChanged below.
        /// </summary>
        bool CalibrChanged;

        /// <summary>
        /// Exposure times in seconds, ascending, used only by Test; values below the device minimum
        /// are raised to it when applied.
        /// </summary>
        float[] TestDarkTimes = new float[]{0.001f,0.002f,0.005f,0.010f,0.015f, 0.022f,0.033f,0.047f,0.068f,0.100f, 0.150f, 0.220f, 0.330f, 0.470f, 0.680f, 1.000f, 1.25f, 1.50f, 1.75f, 2.000f, 3.000f, 4.000f, 5.00f};

        /// <summary>
        /// Parallel arrays, one entry per exposure time; procnoise -1 marks that no processed value
        /// exists (Take), and slots left at exposure time 0 are skipped when plotting.
        /// </summary>
        float[] diagr1_exptime = new float[0];
        float[] diagr1_rawnoise = new float[0];
        float[] diagr1_procnoise = new float[0];
        float[] diagr1_offset = new float[0];

        /// <summary>
        /// X values and the raw (red) and processed (green) spectra for the lower plot; the
        /// processed one is null after Take.
        /// </summary>
        float[] diagr2_pixelNumbers;
        float[] diagr2_spectrum1;
        float[] diagr2_spectrum2;

        /// <summary>
        /// Becomes true when the form closes with OK after a change, just before the save to the
        /// device is attempted.
        /// </summary>
        bool calibrationChanged = false;
        public bool CalibrationChanged
        {
            get { return calibrationChanged; }
        }

        /// <summary>
        /// Set by Stop or by a non-user close, polled inside every acquisition loop; SetUIEnabled
        /// clears it so each run starts unstopped.
        /// </summary>
        bool StopButtonPressed;

        /// <summary>
        /// Builds a new dark calibration: parses and adjusts the exposure times, takes warm-up and
        /// kept spectra at each, stores per-pixel medians, plots their noise, and only at the end
        /// writes all of them to the device.
        /// </summary>
        private void goButton_Click(object sender, EventArgs e)
        {
            SetUIEnabled(false);
            try
            {
                // Times come from a space-separated setting parsed with invariant culture, so '.'
                // is the decimal point in any locale; an unparsable entry throws and is reported
                // by the catch below.
                string[] times1 = Settings.Default.TakeDarkSpecTimes.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
                if(times1.Length == 0)
                    throw new Exception("No exposure times available");
                float[] times = new float[times1.Length];
                int[] n = new int[times1.Length];
                int[] m = new int[times1.Length];
                float totalsecs = 0;
                float progress = 0;
                for(int i=0; i<times1.Length; i++)
                {
                    times[i] = float.Parse(times1[i], System.Globalization.NumberFormatInfo.InvariantInfo);
                    // Times are raised to the device minimum and then forced strictly increasing;
                    // with minimum 0.002 and setting "0.001 0.001 0.5", the result is 0.002,
                    // 0.003, 0.5.
                    if(times[i] < spectr.MinExposureTime)
                        times[i] = spectr.MinExposureTime;
                    if(i>0 && times[i] <= times[i-1])
                        times[i] = times[i-1]+0.001f;
                    // n warm-up spectra are discarded and m are kept; every m is odd so m/2 is the
                    // exact middle element after sorting.
                    if(times[i] < 0.5f)
                    {
                        n[i] = 40;
                        m[i] = 31;
                    }
                    else if(times[i] <2)
                    {
                        n[i] = 20;
                        m[i] = 17;
                    }
                    else
                    {
                        n[i] = 10;
                        m[i] = 5;
                    }
                    // Estimated run time with 0.1 s overhead per spectrum, e.g. t = 0.01 gives
                    // (40+31)*0.11 = 7.81 s; progress adds the same term per spectrum, so it
                    // reaches 1 at the end.
                    totalsecs += (n[i]+m[i])*(times[i]+0.1f);
                }
                diagr1_exptime  = new float[times.Length];
                diagr1_rawnoise = new float[times.Length];
                diagr1_procnoise= new float[times.Length];
                diagr1_offset   = new float[times.Length];
                float[,] dark = new float[times.Length, pixelCount];
                float[] row = new float[pixelCount];
                {
                    // The x range reaches 10% beyond the first and last time; MaxY starts at 1 and
                    // grows as noise values arrive.
                    diagramControl1.MinX = times[0]*0.9f;
                    diagramControl1.MaxX = times[times.Length-1]*1.1f;
                    diagramControl1.MinY = 0;
                    diagramControl1.MaxY = 1;
                }
                for(int i=0; i<times.Length; i++)
                {
                    spectr.ExposureTime = times[i];
                    for(int j2=0; j2 < n[i]; j2++)
                    {
                        spectr.StartExposure();
                        progress += times[i]+0.1f;
                        SetStatusDisplay("Dummy spectrum "+(j2+1).ToString()+" of "+(n[i]).ToString(), times[i], progress/totalsecs);
                        // DoEvents keeps the form responsive so a Stop click can set the flag;
                        // returning here still runs finally, which re-enables the UI and cancels
                        // the exposure if the device isn't ready.
                        do
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if(StopButtonPressed)
                            {
                                SetStatusDisplay("Cancelled", -1f, 0);
                                return;
                            }
                            System.Threading.Thread.Sleep(10);
                        }
                        while(spectr.Status == SpectrometerStatus.busy);
                        // Warm-up spectrum is read and dropped.
                        spectr.GetSpectrum();
                    }
                    float[,] rowa = new float[m[i],pixelCount];
                    for(int j2 = 0; j2 < m[i]; j2++)
                    {
                        spectr.StartExposure();
                        progress += times[i]+0.1f;
                        SetStatusDisplay("Taking spectrum "+(j2+1).ToString()+" of "+(m[i]).ToString(), times[i], progress/totalsecs);
                        do
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if(StopButtonPressed)
                            {
                                SetStatusDisplay("Cancelled", -1f, 0);
                                return;
                            }
                            System.Threading.Thread.Sleep(10);
                        }
                        while(spectr.Status == SpectrometerStatus.busy);
                        float[] row2 = spectr.GetSpectrum();
                        DrawSpectrum(row2, null);
                        for(int j=0; j <pixelCount; j++)
                            rowa[j2,j] = row2[j];
                    }
                    // Per-pixel median over the kept spectra; with m = 5 and values 3, 100, 7, 4,
                    // 9 the sorted middle a[2] = 7, so the outlier 100 has no effect.
                    for(int j=0; j <pixelCount; j++)
                    {
                        float[] a = new float[m[i]];
                        for(int j2=0; j2 < m[i]; j2++)
                            a[j2] = rowa[j2,j];
                        Array.Sort(a);
                        dark[i,j] = a[m[i]/2];
                        row[j] = dark[i,j];
                    }
                    // Noise is the standard deviation across pixels of the median dark spectrum,
                    // not over time.
                    float n2 = StandardDeviation(row);
                    if(n2 > diagramControl1.MaxY)
                        diagramControl1.MaxY = n2*1.2f;
                    diagr1_exptime[i] = times[i];
                    diagr1_rawnoise[i] = n2;
                    diagr1_procnoise[i] = -1;
                    DrawNoiseDiagram();
                }
                // Reached only when every time has finished, so a cancel or an error leaves the
                // device's previous dark values untouched.
                spectr.DarkSetValues(times, dark);
                CalibrChanged = true;
                SetStatusDisplay("Done", -1f, 1f);
            }
            catch(Exception ex)
            {
                // Any exposure still running is cancelled; failures of that cancel are ignored.
                MessageBox.Show(ex.Message, "Can't take dark spectrum series", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                SetStatusDisplay("Error", -1f, 0);
                try
                {
                    spectr.CancelExposure();
                }
                catch{}
            }
            finally
            {
                SetUIEnabled(true);
                if(spectr.Status != SpectrometerStatus.ready)
                {
                    try { spectr.CancelExposure(); } catch {}
                }
            }
        }
            

        /// <summary>
        /// Test run: at each test time, discards warm-up spectra, takes one spectrum, subtracts the
        /// stored dark spectrum for that time and plots raw and processed noise and both spectra;
        /// nothing is written to the device.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            SetUIEnabled(false);
            try
            {
                diagr1_exptime  = new float[TestDarkTimes.Length];
                diagr1_rawnoise = new float[TestDarkTimes.Length];
                diagr1_procnoise= new float[TestDarkTimes.Length];
                diagr1_offset   = new float[TestDarkTimes.Length];
                diagramControl1.MinX = TestDarkTimes[0]*0.9f;
                diagramControl1.MaxX = TestDarkTimes[TestDarkTimes.Length-1]*1.1f;
                diagramControl1.MinY = 0;
                diagramControl1.MaxY = 1;
                float[] row;
                float[] procrow = new float[pixelCount];
                int nred;
                float secstot = 0;
                float secs = 0;
                // The first time takes 40 warm-up plus 1 test spectrum (41), later times 10 plus 1
                // (11); secs adds the same unclamped times, so progress ends at 1.
                secstot += 41*(TestDarkTimes[0]+0.1f);
                for(int i=1; i<TestDarkTimes.Length; i++)
                    secstot += 11*(TestDarkTimes[i]+0.1f);
                for(int i=0; i<TestDarkTimes.Length; i++)
                {
                    // The clamped time is what gets recorded in diagr1_exptime and shown in the
                    // status.
                    if(TestDarkTimes[i] < spectr.MinExposureTime)
                    {
                        spectr.ExposureTime = spectr.MinExposureTime;
                    }
                    else
                        spectr.ExposureTime = TestDarkTimes[i];
                    if(i==0)
                        nred = 40;
                    else
                        nred = 10;
                    for(int j=0; j < nred; j++)
                    {
                        spectr.StartExposure();
                        secs += TestDarkTimes[i]+0.1f;
                        SetStatusDisplay("Dummy spectrum "+(j+1).ToString()+" of "+(nred).ToString(), spectr.ExposureTime, secs/secstot);
                        do
                        {
                            System.Windows.Forms.Application.DoEvents();
                            if(StopButtonPressed)
                            {
                                SetStatusDisplay("Cancelled", -1f, 0);
                                return;
                            }
                            System.Threading.Thread.Sleep(10);
                        }
                        while(spectr.Status == SpectrometerStatus.busy);
                        spectr.GetSpectrum();
                    }
                    spectr.StartExposure();
                    secs += TestDarkTimes[i]+0.1f;
                    SetStatusDisplay("Taking test spectrum", spectr.ExposureTime, secs/secstot);
                    do
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if(StopButtonPressed)
                        {
                            SetStatusDisplay("Cancelled", -1f, 0);
                            return;
                        }
                        System.Threading.Thread.Sleep(10);
                    }
                    while(spectr.Status == SpectrometerStatus.busy);
                    row = spectr.GetSpectrum();
                    // The stored dark spectrum for the actual exposure time is subtracted pixel by
                    // pixel to give the processed spectrum.
                    float[] dark1 = spectr.DarkSpectrum(spectr.ExposureTime);
                    for(int j=0; j<pixelCount; j++)
                        procrow[j] = row[j]-dark1[j];
                    // n and n2 are standard deviations across pixels before and after subtraction;
                    // offs is the mean residual after subtraction.
                    float n = StandardDeviation(row);
                    float n2 = StandardDeviation(procrow);
                    float offs = 0;
                    for(int j=0; j<pixelCount; j++)
                        offs += procrow[j];
                    offs /= pixelCount;
                    DrawSpectrum(row, procrow);
                    if(n > diagramControl1.MaxY)
                        diagramControl1.MaxY = n*1.2f;
                    if(n2 > diagramControl1.MaxY)
                        diagramControl1.MaxY = n2*1.2f;
                    diagr1_exptime[i] = spectr.ExposureTime;
                    diagr1_rawnoise[i] = n;
                    diagr1_procnoise[i] = n2;
                    diagr1_offset[i] = offs;
                    DrawNoiseDiagram();
                }
                SetStatusDisplay("Done", -1f, 1f);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message, "Can't test dark spectrum", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                SetStatusDisplay("Error", -1f, 0);
            }
            finally
            {
                SetUIEnabled(true);
                if(spectr.Status != SpectrometerStatus.ready)
                {
                    try { spectr.CancelExposure(); } catch {}
                }
            }
        }

        /// <summary>
        /// With no data only an empty frame is drawn; otherwise the x axis follows the log checkbox
        /// and red raw and green processed noise points are drawn, skipping slots with exposure
        /// time 0 so a partly finished run shows only measured points.
        /// </summary>
        private void DrawNoiseDiagram()
        {
            if(diagr1_exptime.Length == 0)
            {
                diagramControl1.Start();
                diagramControl1.Finish();
                return;
            }
            diagramControl1.LogX = checkBox1.Checked;
            diagramControl1.Start();
            diagramControl1.DrawGrid();
            diagramControl1.DrawAxes();
            diagramControl1.DrawLabel(Brushes.Red, diagramControl1.MinX, diagramControl1.MaxY, 10, 15, LabelPosition.TopLeft, LabelOrientation.Horizontal, "Raw spectrum");
            diagramControl1.DrawLabel(Brushes.Green, diagramControl1.MinX, diagramControl1.MaxY, 10, 30, LabelPosition.TopLeft, LabelOrientation.Horizontal, "Processed spectrum");
            for(int i=0; i<diagr1_exptime.Length; i++)
            {
                if(diagr1_exptime[i]>0)
                {
                    diagramControl1.DrawPoint(Brushes.Red, diagr1_exptime[i], diagr1_rawnoise[i]);
                    if(diagr1_procnoise[i]>=0)
                        diagramControl1.DrawPoint(Brushes.Green, diagr1_exptime[i], diagr1_procnoise[i]);
                }
            }
            diagramControl1.Finish();
        }
        /// <summary>
        /// min starts at 0, so the y range always includes zero: values 100..200 give the range
        /// 0..200; sp1 must not be null, sp2 may be.
        /// </summary>
        private void DrawSpectrum(float[] sp1, float[] sp2)
        {
            float max = float.MinValue;
            float min = 0;
            for(int i=0; i<sp1.Length; i++)
            {
                if(sp1[i] > max)
                    max = sp1[i];
                if(sp1[i] < min)
                    min = sp1[i];
            }
            if(sp2 != null)
            {
                for(int i=0; i<sp2.Length; i++)
                {
                    if(sp2[i] > max)
                        max = sp2[i];
                    if(sp2[i] < min)
                        min = sp2[i];
                }
            }
            diagr2_spectrum1 = sp1;
            diagr2_spectrum2 = sp2;
            diagramControl2.MinX = 0;
            diagramControl2.MaxX = sp1.Length;
            diagramControl2.MinY = min;
            diagramControl2.MaxY = max;
            DrawSpectrumDiagram();
        }

        /// <summary>
        /// Redraws the stored spectra, which lets a resize repaint the last one; axes are drawn
        /// only when there is a spectrum.
        /// </summary>
        private void DrawSpectrumDiagram()
        {
            diagramControl2.Start();
            if(diagr2_spectrum1 != null)
                diagramControl2.DrawLinesFromArray(Pens.Red, diagr2_pixelNumbers, diagr2_spectrum1, 0, pixelCount, CurveStyle.Step);
            if(diagr2_spectrum2 != null)
                diagramControl2.DrawLinesFromArray(Pens.Green, diagr2_pixelNumbers, diagr2_spectrum2, 0, pixelCount, CurveStyle.Step);
            if(diagr2_spectrum1 != null || diagr2_spectrum2 != null)
                diagramControl2.DrawAxes();
            diagramControl2.Finish();
        }

        // Berechnet die Standardabweichung
        private float StandardDeviation(float[] Values)
        {
            double squareSum = 0;
            double sum = 0;
            for(int i=0; i<Values.Length; i++)
            {
                sum += Values[i];
                squareSum += Values[i]*Values[i];
            }
            return (float)StdDev(squareSum, sum, Values.Length);
        }
        // Berechnet die Standardabweichung
        private double StdDev(double SquareSum, double Sum, int n)
        {
            if(n > 1)
            {
                double var = (SquareSum - Sum*Sum/n) / (n-1);
                if(var < 0)
                    return 0;
                else
                    return Math.Sqrt(var);
            }
            else
                return 0;
        }

        /// <summary>
        /// progress is a fraction 0..1 shown as a rounded percent, e.g. 0.456 gives 46; Update
        /// repaints at once because the UI thread is busy in the polling loops.
        /// </summary>
        private void SetStatusDisplay(string text, float exptime, float progress)
        {
            label2.Text = text;
            if(exptime > 0)
                ExpTimeLabel.Text = " with t = " + exptime.ToString("0.000") + " s";
            else
                ExpTimeLabel.Text = "";
            progressBar1.Value = (int)(progress*100+0.5f);
            StatusGroupBox.Update();
        }

        /// <summary>
        /// While a run is active (en false) all actions are disabled and Stop is shown; Test and
        /// Delete also need existing dark spectra on the device.
        /// </summary>
        void SetUIEnabled(bool en)
        {
            TakeButton.Enabled = en;
            TestButton.Enabled = en && spectr != null && spectr.DarkSpecTimes.Length > 0;
            okButton.Enabled = en;
            cancelButton.Enabled = en;
            StopButton.Visible = !en;
            StopButtonPressed = false;
            progressBar1.Enabled = !en;
            DeleteAllButton.Enabled = en && spectr != null && spectr.DarkSpecTimes.Length > 0;
            if(en)
                ExpTimeLabel.Text = "";
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            StopButtonPressed = true;
        }

        /// <summary>
        /// A disabled Take button means a run is in progress: a user close is refused, and any
        /// other close reason sets the stop flag so the loop exits on its next poll.
        /// </summary>
        private void CalibrateDarkForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(!TakeButton.Enabled)
            {
                if(e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    return;
                }
                else
                    StopButtonPressed = true;
            }
            if(CalibrChanged)
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // OK comes from the OK button's DialogResult; Cancel or the window's close box
                    // reloads the previous user calibration.
                    if(DialogResult == DialogResult.OK)
                    {
                        calibrationChanged = true;
                        ExitStatusLabel.Text = "Saving calibration to device ...";
                        ExitStatusLabel.Update();
                        spectr.SaveUserCalibration();
                    }
                    else
                    {
                        ExitStatusLabel.Text = "Restoring previous calibration ...";
                        ExitStatusLabel.Update();
                        spectr.LoadUserCalibration();
                    }
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message, DialogResult==DialogResult.OK ? "Can't save dark spectra" : "Can't restore dark spectra", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Also handles the log-axis checkbox, so toggling it redraws the noise plot.
        /// </summary>
        private void diagramControl1_SizeChanged(object sender, EventArgs e)
        {
            DrawNoiseDiagram();
        }

        private void diagramControl2_SizeChanged(object sender, EventArgs e)
        {
            DrawSpectrumDiagram();
        }

        private void diagramControl1_AxisDraggedY(object sender, EventArgs e)
        {
            DrawNoiseDiagram();
        }

        /// <summary>
        /// Clears all dark spectra on the device and marks the calibration changed, so closing with
        /// OK saves the empty state and Cancel restores the old one; SetUIEnabled then re-evaluates
        /// Test and Delete.
        /// </summary>
        private void DeleteAllButton_Click(object sender, EventArgs e)
        {
            spectr.DarkSetValues((float[])null,(float[,])null);
            CalibrChanged = true;
            SetStatusDisplay("All dark spectra deleted", -1, 1);
            SetUIEnabled(true);
        }
    }
}
