/*
 * Runs a photon transfer measurement on the spectrometer set through the Spectrometer property and
 * plots noise variance against signal. TakeButton_Click drives the whole run on the UI thread: it
 * finds the exposure time for full load, estimates the ADC range, then steps the exposure time up,
 * storing the per-pixel mean and standard deviation of each step in a PtcMeasurementData.
 * takeSpectrum pumps window messages while it waits, so the Stop button and form closing can set
 * StopButtonPressed, which the loops poll. UpdatePtcDiagram redraws from the shared Meas object
 * after each step, when the saturation value changes and on resize; button1_Click turns the
 * finished result into a new spectrum in DataSet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using SpectrumKit;
using ScienceKit;
using RgbDriverKit;

namespace Waves
{
  public partial class PhotonTransferCurveForm : Form
  {
    /// <summary>
    /// Upper end of the signal axis and of the saturation input; starts at 65535 and is replaced by
    /// the range estimated during a run.
    /// </summary>
    int maxAdcValue;
    SpectraSet dataSet;
    Spectrometer spectr;
    int pixelCount;
    int numSteps;
    List<float[]> spectra = new List<float[]>();
    float[] pixelNumbers;
    float[] indexnumbers=new float[0];
    /// <summary>
    /// Set by the Stop button or by a system close, and polled by every measurement loop, which
    /// then returns early.
    /// </summary>
    bool StopButtonPressed;
    float maxTimeFullLoad;
    float maxTimeMeasured;
    float theMaxValue;
    float step;
    /// <summary>
    /// Stays null until the first run; UpdatePtcDiagram draws only axes and grid until it exists
    /// and has at least one measured step.
    /// </summary>
    PtcMeasurementData Meas;

    public PhotonTransferCurveForm()
    {
      InitializeComponent();
      // Hides the Stop button, so the form opens in the idle state.
      InProgress = false;
      maxAdcValue = 65535; // Annahme: 16 bit ADC
      SatCapTextBox.Maximum = maxAdcValue;
      // Raising the value triggers UpdateDiagram through ValueChanged; with Meas still null only
      // empty axes are drawn.
      SatCapTextBox.Value = SatCapTextBox.Maximum;
      ExpTimeFromToLabel.Text = "";
      AdcBitsLabel.Text = "";
      ExpTimeLabel.Text = "";
    }

    public SpectraSet DataSet
    {
      get { return dataSet; }
      set { dataSet = value; }
    }

    public Spectrometer Spectrometer
    {
      get { return spectr; }
      set { 
        // Must be set before a run starts, because the pixel count read here sizes the per-step
        // arrays in Meas.
        spectr = value;
        pixelCount = spectr.PixelCount;
        pixelNumbers = new float[pixelCount];
        }
    }

    bool InProgress
    {
      get
      {
        // Whether a run is in progress is read back from the Stop button's visibility instead of
        // being held in a separate field.
        return StopButton.Visible;
      }
      set
      {
        StopButton.Visible = value;
        // Re-enables Stop, which a previous click disabled, so the next run can be stopped again.
        StopButton.Enabled = true;
        TakeButton.Enabled = !value;
        okButton.Enabled = !value;
        NumSpectraNumericUpDown.Enabled = !value;
      }
    }

    private void PhotonTransferCurveForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      // A user close during a run is cancelled; any other close reason lets the form close and
      // sets the stop flag so the running loop returns.
      if (InProgress) // Dialog closed while measurement running
      {
        if (e.CloseReason == CloseReason.UserClosing)
        {
          e.Cancel = true;
          return;
        }
        // Dialog closed by Windows: Stop measurement and forward close
        StopButtonPressed = true;
      }
    }

    private void StopButton_Click(object sender, EventArgs e)
    {
      StopButtonPressed = true;
      // Disabling the button shows the request was taken; the loop stops only when it next checks
      // the flag.
      StopButton.Enabled = false;
    }

    private void TakeButton_Click(object sender, EventArgs e)
    {
      StopButtonPressed = false;
      InProgress = true;
      float oldExpTime = 0.1f;
      SpectrometerProcessing oldProcessingSteps = 0;
      // The numeric box allows 3 to 10000 spectra per step.
      int numSpectra = (int)Math.Round(NumSpectraNumericUpDown.Value);
      float[][] spectraOneSample = new float[numSpectra][];
      // Resets the small preview's Y range, because DrawSpectrum2 only ever enlarges MaxY.
      diagramControl2.MaxY = 0.0001f;
      try
      {
        oldExpTime = spectr.ExposureTime;
        if (spectr is CalibratedSpectrometer)
        {
          oldProcessingSteps = (spectr as CalibratedSpectrometer).ProcessingSteps;
          var procSteps = (spectr as CalibratedSpectrometer).AvailableProcessingSteps;
          // Raw counts are needed, so the corrections are cleared; the previous steps are saved
          // above and restored in finally.
          procSteps &= ~SpectrometerProcessing.AdcNonlinCorrect;
          procSteps &= ~SpectrometerProcessing.UseOffsetCalib;
          procSteps &= ~SpectrometerProcessing.ApplySpectralCalibration;
          procSteps &= ~SpectrometerProcessing.ApplyStraylightCorrection;
          procSteps &= ~SpectrometerProcessing.DarkCurrentCorrect;
          (spectr as CalibratedSpectrometer).ProcessingSteps = procSteps;
        }

        // Evtl. Problem mit Mittelung: bei f777 scheint sich die Integrationszeit bei Averaging=16
        // zu ändern. Darum keine Mittelung zur Ermittelung der max. Expositionszeit:
        spectr.Averaging = 1;

    // Anfangsexpositionszeit einstellen:
    // Erst korrigieren, dass Ocean Optics direkt nach Start
    // und Parameteränderung nicht liefert.
    float aimLoadLevel = 1.0f;
    if (spectr is OceanUsbSpectrometer) aimLoadLevel = 0.9f;
    else if (spectr is OceanStsSpectrometer) aimLoadLevel = 0.9f;
    else if (spectr is AvantesSpectrometer) aimLoadLevel = 0.9f;
    float oldLoad = 0;
        // Auto-exposure: each pass scales the exposure time by aim/load. Example with aim 0.9 and
        // time t: a load of 0.5 gives 1.8t; an overloaded 2.0 before pass 30 gives t·0.4·0.9/2 =
        // 0.18t.
        for (int n = 0; n < 40; n++)
        {
          StatusLabel.Text = "Status: Determining max. exp. time (" + n + " of 40)";
          ExpTimeLabel.Text = "Current exposure time: " + spectr.ExposureTime.ToString("0.######") + " s";
          // The last ten passes average five spectra, so the load the final check reads is less
          // noisy.
          spectr.Averaging = n >= 30 ? 5 : 1;
          takeSpectrum();
          float load = spectr.LoadLevel;
          float newExpTime = spectr.ExposureTime;
          if (load > 1.05 && n < 30) newExpTime *= 0.4f;
          newExpTime = newExpTime * aimLoadLevel / load;

          if (newExpTime < spectr.MinExposureTime) newExpTime = spectr.MinExposureTime;
          if (newExpTime > spectr.MaxExposureTime) newExpTime = spectr.MaxExposureTime;
          // Besides the device limits, the exposure time is capped at 4 s.
          if (newExpTime > 4) newExpTime = 4;
          spectr.ExposureTime = newExpTime;
          if (spectr is OceanUsbSpectrometer)
            Thread.Sleep((int)(newExpTime * 2000));
          oldLoad = load;
          if (StopButtonPressed)
          {
            StatusLabel.Text = "Status: Stopped";
            return;
          }
        }
        // After 40 passes the last load must lie within ±0.01 of the aim, otherwise the run ends
        // through the catch with a message.
        if (oldLoad < aimLoadLevel - 0.01f) throw new Exception("Auto-exposure failed: Not enough light");
        if (oldLoad > aimLoadLevel + 0.01f) throw new Exception("Auto-exposure failed: Too much light");
        
        // Extrapolates to 100 % load; e.g. 0.09 s at load 0.9 gives 0.1 s.
        maxTimeFullLoad = spectr.ExposureTime / oldLoad;
        spectr.ExposureTime = maxTimeFullLoad;
        ExpTimeLabel.Text = "100 % load level at " + maxTimeFullLoad.ToString("0.######") + " s";

        // Max. Wert bzw. Dunkel-Rauschen ermitteln
        int num = 10;
        float max = 0;
        float averageAll = 0;
        spectr.Averaging = 1;
        for (int frame = 0; frame < num; frame++)
        {
          StatusLabel.Text = "Status: Measuring max. value (" + frame + " of " + num + ")";
          float[] spectrum = takeSpectrum();
          float oneMax = 0;
          for (int i = 0; i < spectrum.Length; i++)
          {
            if (spectrum[i] > oneMax)
              oneMax = spectrum[i];
            averageAll += spectrum[i];
          }
          max += oneMax;
          if (StopButtonPressed)
          {
            StatusLabel.Text = "Status: Stopped";
            return;
          }
        }
        // Mean of the ten per-frame maxima at full-load exposure, used as the ADC ceiling
        // estimate.
        theMaxValue = max / num;

				// Rounds up to a whole number of bit pairs: a maximum of 65000 gives log4 ≈ 7.99,
				// so 8 and "16 bit", and maxAdcValue 4^8−1 = 65535; 4000 gives 6, "12 bit" and
				// 4095.
				int bits = (int)Math.Log(theMaxValue - 0.9, 4.0) + 1;
        AdcBitsLabel.Text = (bits * 2).ToString() + " bit ADC";
        maxAdcValue = (int)(Math.Pow(4, bits) + 0.5) - 1;
			  SatCapTextBox.Maximum = maxAdcValue;
				// Setting Maximum before Value keeps the value in range; the change also redraws
				// the diagram.
				SatCapTextBox.Value = (int)(theMaxValue + 0.5f);

        // Goes 50 % past the full-load time so the series reaches saturation, within the device
        // limit.
        maxTimeMeasured = maxTimeFullLoad * 1.5f;
        if (maxTimeMeasured > spectr.MaxExposureTime)
        {
          maxTimeMeasured = spectr.MaxExposureTime;
        }

        numSteps = 40;
        step = maxTimeMeasured / numSteps;
        // The step is snapped to a multiple of the minimum exposure time and the step count
        // recomputed, so every step time is a whole multiple. Example: limit 2 s, min 0.03 s: 2/40
        // = 0.05 becomes 0.06, steps round(33.3) = 33, range 1.98 s.
        step = (float)Math.Round(step / spectr.MinExposureTime) * spectr.MinExposureTime;
        if (step < spectr.MinExposureTime)
          step = spectr.MinExposureTime;
        numSteps = (int)Math.Round(maxTimeMeasured / step);
        spectr.ExposureTime = step;
        maxTimeMeasured = numSteps * step;
        ExpTimeFromToLabel.Text = "Exp.time from " + step.ToString() + " to " + maxTimeMeasured.ToString() + " sec";

        Meas = new PtcMeasurementData(numSteps, pixelCount);
        // Stays disabled until the run finishes, so the efficiency button never uses a partial
        // result.
        button1.Enabled = false;

        // Ein Messwert wird gebraucht, damit die Integrationszeit korrekt ist
        spectr.ExposureTime = step;
        // Forty spectra at the first step time are discarded so the device settles on the new
        // exposure time.
        for (int n = 0; n < 40; n++)
        {
          StatusLabel.Text = "Status: Taking dummy spectrum (" + n + " of 40)";
          takeSpectrum();
          if (StopButtonPressed)
          {
            StatusLabel.Text = "Status: Stopped";
            return;
          }
        }

        for (int stepNum = 0; stepNum < numSteps; stepNum ++)
        {
          // Step times are step, 2·step … numSteps·step, so the last one equals maxTimeMeasured.
          float expTime = (stepNum + 1) * step;
          StatusLabel.Text = "Status: Dummy spectrum with t = " + expTime.ToString("0.0000#") + " s";
          StatusLabel.Update();
          spectr.ExposureTime = expTime;
          // Ein Spektrum en bloc wird gebraucht, damit die Integrationszeit korrekt ist
          takeSpectrum();

          for (int num1 = 0; num1 < numSpectra; num1++)
          {
            StatusLabel.Text = "Status: Taking spectrum " + (num1 + 1).ToString() + " of " + numSpectra.ToString();
            ExpTimeLabel.Text = "Current exp. time: " + expTime.ToString("0.0000#") + " s";
            // The array is reused for every step; each entry is overwritten before the per-pixel
            // statistics read it.
            spectraOneSample[num1] = takeSpectrum();
            if (StopButtonPressed)
            {
              StatusLabel.Text = "Status: Stopped";
              // Returning inside try still runs finally, which restores the exposure time and
              // processing steps.
              return;
            }
            DrawSpectrum2(spectraOneSample[num1]);
          }

          // Mittlere Signalwerte und Rauschen berechnen
          StatusLabel.Text = "Status: Calculating";
          StatusLabel.Update();
          // Per pixel, sum and sum of squares over the step's spectra give the mean signal and the
          // sample standard deviation.
          for (int p = 0; p < pixelCount; p++)
          {
            float sum = 0;
            float sumSquared = 0;
            for (int t = 0; t < numSpectra; t++)
            {
              float val = spectraOneSample[t][p];
              sum += val;
              sumSquared += val * val;
            }

            Meas.Signal[stepNum, p] = (float)(sum / numSpectra);
            Meas.Noise[stepNum, p] = StdDev(sumSquared, sum, numSpectra);
            // MaxNoise holds the largest standard deviation seen so far and sets the Y scale of
            // the diagram.
            if (Meas.Noise[stepNum, p] > Meas.MaxNoise)
              Meas.MaxNoise = Meas.Noise[stepNum, p];
          }

          // Raising the count after each step lets UpdatePtcDiagram plot partial results while the
          // run continues.
          Meas.MeasuredSteps = stepNum + 1;

          UpdatePtcDiagram();
      } // for stepNum

    // Normalization factor

          StatusLabel.Text = "Status: Measuring normalization factor";
          StatusLabel.Update();
          // Two spectra at the last step time, first without and then with spectral calibration,
          // give the ratio of calibrated to raw sums.
          float [] arr1 = takeSpectrum();
          if (spectr is CalibratedSpectrometer)
            (spectr as CalibratedSpectrometer).ProcessingSteps |= SpectrometerProcessing.ApplySpectralCalibration;
          float [] arr2 = takeSpectrum();
          float sum1 = 0;
          float sum2 = 0;
          for(int t = 0; t < arr1.Length; t++)
          {
            sum1 += arr1[t];
            sum2 += arr2[t];
          }
          // The ratio is multiplied by the exposure time still set, which is the last step time;
          // button1_Click divides by this factor.
          Meas.NormalizationFactor = (sum2 / sum1) * spectr.ExposureTime;

          button1.Enabled = true;

          InProgress = false;
          StatusLabel.Text = "Status: Finished";
          ExpTimeLabel.Text = "";
        }
        catch (Exception exc)
        {
          StatusLabel.Text = "Status: Error";
          // Errors from auto-exposure, the timeout or the driver end the run here; finally still
          // resets the device.
          MessageBox.Show(exc.Message, "Can't take measurement series", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
          InProgress = false;
          spectr.ExposureTime = oldExpTime;
          if (spectr is CalibratedSpectrometer)
            (spectr as CalibratedSpectrometer).ProcessingSteps = oldProcessingSteps;
          // Redraws whatever steps were measured, including after a stop or error.
          UpdatePtcDiagram();
        }
    }

    float StdDev(float SquareSum, float Sum, int n)
    {
      if (n > 1)
      {
        // Sample variance from running sums: values 1, 2, 3 give (14 − 36/3)/2 = 1. Rounding can
        // make it slightly negative, hence the clamp to 0; one sample gives 0.
        double variance = (SquareSum - Sum * Sum / n) / (n - 1);
        if (variance < 0)
          return 0;

        return (float)Math.Sqrt(variance);
      }
      else
        return 0;
    }

    private void DrawSpectrum2(float[] spectrum)
    {
      try
      {
        float maxval = float.MinValue;
        int dataLen = spectrum.Length;
        // The x-axis index array is rebuilt only when the spectrum length changes.
        if (indexnumbers.Length != dataLen)
        {
          indexnumbers = new float[dataLen];
          for (int n = 0; n < dataLen; n++) indexnumbers[n] = n;
        }

        for (int i = 0; i < dataLen; i++)
        {
          if (spectrum[i] > maxval)
            maxval = spectrum[i];
        }

        diagramControl2.MinX = 0;
        diagramControl2.MaxX = dataLen - 1;
        diagramControl2.MinY = 0;
        // The preview's Y range only grows, to 1.1 times a new maximum, so the scale stays steady
        // across spectra.
        if (maxval > diagramControl2.MaxY)
          diagramControl2.MaxY = maxval * 1.1f;
        diagramControl2.Start();
        diagramControl2.DrawAxes();
        diagramControl2.DrawLinesFromArray(Pens.Maroon, indexnumbers, spectrum, 0, dataLen, CurveStyle.Normal);
        if (spectr is CalibratedSpectrometer)
        {
          float load = (spectr as CalibratedSpectrometer).LoadLevel;
          diagramControl2.DrawLabel(Brushes.Maroon, diagramControl2.MinX, diagramControl2.MaxY, 6, 10, LabelPosition.TopLeft, LabelOrientation.Angled, (load * 100).ToString("0.0") + " %");
          if (load > 1.0)
            diagramControl2.DrawLabel(Brushes.Maroon, diagramControl2.MaxX, diagramControl2.MaxY, -6, 10, LabelPosition.TopRight, LabelOrientation.Angled, "OVERLOAD");
        }
      }
      catch (Exception exc)
      {
        // Drawing errors appear as a label in the preview instead of stopping the measurement.
        diagramControl2.DrawLabel(Brushes.Red, diagramControl2.MinX, diagramControl2.MaxY, 10, 30, ScienceKit.LabelPosition.TopLeft, ScienceKit.LabelOrientation.Angled, exc.Message);
      }
      diagramControl2.Finish();
    }

    float[] takeSpectrum()
    {
      spectr.StartExposure();
      DateTime startTime = DateTime.Now;
      do
      {
        Thread.Sleep(10);
        // Pumping messages keeps the form responsive, so Stop and close events are handled during
        // the exposure.
        Application.DoEvents();
        // Gives up after one minute of waiting, and the exception ends the run.
        if (DateTime.Now - startTime > TimeSpan.FromMinutes(1))
          throw new Exception("Timeout while waiting for exposure to be finished");
      } while ((spectr.Status == SpectrometerStatus.Working) || (spectr.Status == SpectrometerStatus.Preparing));
      return spectr.GetSpectrum();
    }

    // Für scheinbar nicht ganz klare Reihenfolge im Designer nötig
    private void UpdateDiagram(object sender, EventArgs e)
    {
      // Shared handler for the saturation box and for resizing the diagram.
      UpdatePtcDiagram();
    }

    private void UpdatePtcDiagram()
    {
      ptcDiagram.Start();
      try
      {
      if ((Meas != null) && (Meas.MeasuredSteps > 0))
      {
        int saturationCapacity = (int)SatCapTextBox.Value;
        ptcDiagram.MinY = 0;
        ptcDiagram.MinX = 0;
        ptcDiagram.MaxX = maxAdcValue;
        ptcDiagram.AxisLabelX = "Signal [ADC value]";
        ptcDiagram.AxisLabelY = "Noise variance [ADC value²]";
        // Y range: below 20 a fixed 400; otherwise the largest variance, capped at maxAdcValue.
        if (Meas.MaxNoise < 20)
          ptcDiagram.MaxY = 400;
        else if(Meas.MaxNoise*Meas.MaxNoise > maxAdcValue)
          ptcDiagram.MaxY = maxAdcValue;
        else
          ptcDiagram.MaxY = Meas.MaxNoise*Meas.MaxNoise;
        
        ptcDiagram.Start();
        ptcDiagram.DrawGrid();

        // Fit over all pixels
        Meas.Fit(0, pixelCount - 1, saturationCapacity * 0.5f);

        // Show all pixels as gray points
        for (int step = 0; step < Meas.MeasuredSteps; step ++)
        {
          for (int pix = 0; pix < pixelCount; pix ++)
            ptcDiagram.DrawPoint(Brushes.DarkGray, Meas.Signal[step, pix], Meas.Noise[step, pix]*Meas.Noise[step, pix], 1);
        }

        // show average of pixels with same signal
        float[] signalpixel = new float[100];
        int[] numsignalpixel = new int[100];
        // Bins signals into 100 columns; the width is an integer division, e.g. 65535/100 = 655,
        // so a signal of 1000 falls into bin 1 and signals beyond bin 99 are skipped.
        float deltaX = maxAdcValue / 100;
        int xindex;
        for (int step = 0; step < Meas.MeasuredSteps; step ++)
        {
          for (int pix = 0; pix < pixelCount; pix ++)
          {
            xindex = (int)(Meas.Signal[step, pix] / deltaX);
            if ((xindex >= 0) && (xindex < 100))
            {
              numsignalpixel[xindex]++;
              signalpixel[xindex] += Meas.Noise[step, pix] * Meas.Noise[step, pix];
            }
          }
        }
        for (int step = 0; step < 100; step ++)
        {
          if (numsignalpixel[step] > 0)
            ptcDiagram.DrawPoint(Brushes.Black, step * deltaX, (float)(signalpixel[step] / numsignalpixel[step]), 2);
        }
        
        // Draw fit lines
        if (Meas.fit4.NumPoints > 2)
        {
          // The fit is drawn solid over its range up to half saturation and dotted when
          // extrapolated to the end of the axis.
          ptcDiagram.DrawLine(Pens.Red, ptcDiagram.MinX, (float)Meas.fit4.FitValue(ptcDiagram.MinX), saturationCapacity * 0.5f, (float)Meas.fit4.FitValue(saturationCapacity * 0.5f));
          Pen pen = new Pen(Color.Red);
          pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
          ptcDiagram.DrawLine(pen, saturationCapacity * 0.5f, (float)Meas.fit4.FitValue(saturationCapacity * 0.5f), ptcDiagram.MaxX, (float)Meas.fit4.FitValue(ptcDiagram.MaxX));
        }

        // Draw saturation capacity line
        ptcDiagram.DrawLine(Pens.Blue, saturationCapacity, ptcDiagram.MinY, saturationCapacity, ptcDiagram.MaxY);
        ptcDiagram.DrawLabel(Brushes.Blue, saturationCapacity, ptcDiagram.MinY, 10, -10, LabelPosition.BottomRight, LabelOrientation.Vertical, "Saturation");

        // Draw Full Well capacity line
        ptcDiagram.DrawLine(Pens.Green, Meas.MaxAdc, ptcDiagram.MinY, Meas.MaxAdc, ptcDiagram.MaxY);
        ptcDiagram.DrawLabel(Brushes.Green, Meas.MaxAdc, ptcDiagram.MinY, 10, -10, LabelPosition.BottomRight, LabelOrientation.Vertical, "Full well");

        // Write results
        if (Meas.fit4.NumPoints > 2)
        {
          ptcDiagram.DrawLabel(Brushes.Red, ptcDiagram.MinX, ptcDiagram.MaxY, 20, 20, LabelPosition.TopLeft, LabelOrientation.Angled, "System gain = " + Meas.SystemGain + " ADC values/electron");
          // The fit offset is the variance at zero signal, so its square root is the dark noise in
          // ADC values.
          ptcDiagram.DrawLabel(Brushes.Red, ptcDiagram.MinX, ptcDiagram.MaxY, 20, 36, LabelPosition.TopLeft, LabelOrientation.Angled, "Dark noise = " + (float)(Math.Sqrt((Meas.fit4 as LinearFit).Offset)) + " ADC values = " + Meas.DarkNoise + " electrons");

          // Example: saturation 60000 ADC values at a gain of 0.5 ADC values/electron is 120000
          // electrons, a maximum SNR of about 346.
          ptcDiagram.DrawLabel(Brushes.Blue, ptcDiagram.MinX, ptcDiagram.MaxY, 20, 52, LabelPosition.TopLeft, LabelOrientation.Angled, "Saturation capacity = " + (saturationCapacity / Meas.SystemGain).ToString() + " electrons");
          ptcDiagram.DrawLabel(Brushes.Blue, ptcDiagram.MinX, ptcDiagram.MaxY, 20, 68, LabelPosition.TopLeft, LabelOrientation.Angled, "Maximum SNR = " + (float)Math.Sqrt(saturationCapacity / Meas.SystemGain) + " electrons");
          ptcDiagram.DrawLabel(Brushes.Violet, ptcDiagram.MinX, ptcDiagram.MaxY, 20, 84, LabelPosition.TopLeft, LabelOrientation.Angled, "Dynamic range = " + (saturationCapacity / Meas.SystemGain / Meas.DarkNoise) + " : 1");

          ptcDiagram.DrawLabel(Brushes.Green, ptcDiagram.MinX, ptcDiagram.MaxY, 20, 100, LabelPosition.TopLeft, LabelOrientation.Angled, "Full well capacity = " + (Meas.MaxAdc / Meas.SystemGain) + " electrons");
        }
      }

      ptcDiagram.DrawAxes();
      }
      catch (Exception exc)
      {
        // Errors are shown inside the diagram; finally still completes the drawing.
        ptcDiagram.DrawLabel(Brushes.Black, ptcDiagram.MinX, ptcDiagram.MaxY, 20, 100, LabelPosition.TopLeft, LabelOrientation.Angled, exc.Message);
      }
      finally
      {
        ptcDiagram.Finish();
      }
    }

    private void button1_Click(object sender, EventArgs e)
    {
      // Without a positive gain no efficiency spectrum is built; for uncalibrated spectrometers
      // nothing is added.
      if (Meas.SystemGain <= 0) return;
      try
      {
        if (spectr is CalibratedSpectrometer)
        {
          DataSet.LastItemIsCurrentSpectrum = false;
          Spectrum newEfficiency = new Spectrum(DataSet.Lambdas);
          float[] arr = (spectr as CalibratedSpectrometer).SensitivityCalibration;
          for (int i = 0; i < arr.Length; i ++)
          {
            // Each sensitivity value is divided by the normalization factor, by 1000 and by the
            // system gain.
            newEfficiency.Value[i] = (float)(arr[i] / Meas.NormalizationFactor / 1000 / Meas.SystemGain);
          }
          newEfficiency.Date = DateTime.Now;
          newEfficiency.Name = "Total QE [electrons/pJ]";
          // The flag is cleared first so the new spectrum is added as a fixed item.
          DataSet.AddItem(newEfficiency, false);
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Cannot add spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }


  }
}
