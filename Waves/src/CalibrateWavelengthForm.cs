/*
 * Fits a cubic polynomial that maps sensor pixel to wavelength by matching the measured spectrum's
 * peaks against reference lines read from CalibrationLines*.dat files beside the executable, using
 * a FindSpectralLines genetic search. The Data spectrum is read once when the form is shown, and
 * Spectr loads the device's current coefficients into the four text boxes. "Start fit" restarts
 * the search repeatedly, keeps the fittest member in bestFit and indexBest, and redraws a
 * line-versus-pixel picture and a residual diagram. Shift-clicks on either plot toggle entries of
 * the shared usePeakIndex array. Closing with OK writes the coefficients back to the spectrometer
 * and sets CalibrationChanged.
 */
using System;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using SpectrumKit;
using ScienceKit;


namespace Waves {
  public partial class CalibrateWavelengthForm : Form {

    /// <summary>
    /// Pixel margins of the plot area in pictureBox1; UpdateDiagram draws inside them and its saved
    /// transform depends on them.
    /// </summary>
    const int BrdrTop = 8;
    const int BrdrBottom = 38;
    const int BrdrLeft = 48;
    const int BrdrRight = 10;

    RgbDriverKit.Spectrometer spectr;
    bool stop_button_pressed;
    /// <summary>
    /// Data-to-screen transform of the last UpdateDiagram call (x scale, y scale, offsets), kept so
    /// pictureBox1_MouseClick maps points exactly as they were drawn.
    /// </summary>
    float m11, m22, dx, dy;
    System.Drawing.Font font = new Font("Microsoft Sans Serif", 9);
    /// <summary>
    /// Set by the fit loop when the best fit is poor; when closing with OK it triggers a
    /// confirmation before saving.
    /// </summary>
    bool warn_bad_fit;
    /// <summary>
    /// textboxmodified is set by any coefficient text change and cleared by the Spectr setter;
    /// calibr_changed becomes true only after coefficients were written to the device.
    /// </summary>
    bool calibr_changed, textboxmodified = false;
    Spectrum data;
    /// <summary>
    /// One wavelength array per reference file. A file that fails to parse leaves its slot to be
    /// overwritten by the next file, so slot k always matches combo box item k.
    /// </summary>
    double[][] AllCalibrLines;
    double[] refLines;           // selected reference wavelengths
    bool[] usePeakIndex;         // whether or not to use index i in matching
    int[] indexBest;             // reference wavelength index for measurements with calibr. coeffs.
    SpectralLinesMember bestFit; // stores the best calibration solutions
    SpectralLinesMember currentFit;
    FindSpectralLines findLines;
    /// <summary>
    /// Genetic search parameters handed to each new FindSpectralLines on every start.
    /// </summary>
    protected int numEnsembleMembers = 500;
    protected int numChildrenEach = 20;
    protected int twoGenerationsProbability = 50;

    /// <summary>
    /// SetUIEnabled(true) leaves OK disabled here, because textboxmodified is false and no
    /// spectrometer is attached yet.
    /// </summary>
    public CalibrateWavelengthForm() {
      InitializeComponent();
      ExitStatusLabel.Text = "";
      label1.Text = "";
      label2.Text = "";
      SetUIEnabled(true);
    }

    private void CalibrateWavelengthForm_Shown(object sender, EventArgs e) {
      bool valid = true;
      // Restores the last peak threshold from the user settings.
      AbsThresholdNumericUpDown.Value = (decimal) Properties.Settings.Default.PeakAbsThreshold;
      AbsThresholdNumericUpDown.ValueChanged += new EventHandler(AbsThresholdNumericUpDown_ValueChanged);
      if (data == null) {
        label5.Text = "Cannot calibrate: no spectrum available.";
        MeasuredSpectrumLabel.Text = "";
        valid = false;
      } else {
        MeasuredSpectrumLabel.Text = data.Name + " (" + data.PeakCount.ToString() + " peaks)";
      }
      // Every peak of the current peak list starts out enabled for matching.
      ResetUsePeakIndex();

      int i = 0;
      // Only files matching the pattern in the startup directory are offered; they are taken in
      // the order Directory.GetFiles returns them.
      string[] refFiles = Directory.GetFiles(Application.StartupPath, "CalibrationLines*.dat");
      AllCalibrLines = new double[refFiles.Length][];
      RefSpectraComboBox.Items.Clear();
      foreach(string refFile in refFiles) {   // only *.dat in app directory
        try {
          string[] sa = File.ReadAllLines(refFile);
          AllCalibrLines[i] = new double[sa.Length];
          for (int j = 0; j < sa.Length; j++) {
            // Each line contributes its first tab-separated column, parsed with the invariant
            // culture (decimal point). A blank or unparsable line throws, and the whole file is
            // reported and skipped.
            int index = sa[j].IndexOf('\t');  // remove optional 2nd and 3rd column
            if (index >= 0)
              AllCalibrLines[i][j] = double.Parse(sa[j].Substring(0, index),  // first column and delimiter
                  NumberFormatInfo.InvariantInfo);
            else
              AllCalibrLines[i][j] = double.Parse(sa[j], NumberFormatInfo.InvariantInfo);
          }
          // The item text is the file name after the prefix, trimmed; e.g. "CalibrationLines
          // Neon.dat" becomes "Neon". The same text is saved as LastCalibrLinesFile on closing.
          RefSpectraComboBox.Items.Add(Path.GetFileNameWithoutExtension(refFile).Substring("CalibrationLines".Length).Trim());
          i++;
        } catch (System.Exception ex) {
          MessageBox.Show("Can't read reference spectrum file " + refFile + Environment.NewLine +
              '(' + ex.Message + ')', "Error reading reference spectra", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
      }
      // i counts files read successfully; with none, the fit cannot be started.
      if (i == 0) {
        valid = false;
      } else {
        int ind = RefSpectraComboBox.Items.IndexOf(Properties.Settings.Default.LastCalibrLinesFile);
        if (ind >= 0) {
          RefSpectraComboBox.SelectedIndex = ind;
        } else {
          RefSpectraComboBox.SelectedIndex = 0;
        }
      }
      if (!valid) {
        button3.Enabled = false;
      }
    }

    /// <summary>
    /// Resets the usePeakIndex matrix, indicating that each peak shall be used for matching.
    /// Needs to be executed each time the parameters of the peak finder change.
    /// </summary>
    private void ResetUsePeakIndex() {
      // Without a spectrum nothing is reset, and usePeakIndex keeps its previous value.
      if (data == null)
        return;
      // The array length follows the current peak count, which the drawing and click code index in
      // parallel with indexBest.
      usePeakIndex = new bool[data.PeakCount];
      // The previous fit refers to the old peak list.
      indexBest = null;
      bestFit = null;
      for (int i = 0; i < usePeakIndex.Length; i++) {
        usePeakIndex[i] = true;
      }
    } // ResetUsePeakIndex()

    /// <summary>
    /// Spectrum whose PeakPosIndex and PeakCount drive matching; Shown reads it only once.
    /// </summary>
    public Spectrum Data {
      get { return data; }
      set { data = value; }
    }

    /// <summary>
    /// Runs the whole search on the UI thread, pumping messages through DoEvents so the Stop button
    /// and repaints still work.
    /// </summary>
    private void button3_Click(object sender, EventArgs e) {
      SetUIEnabled(false);
      // Number of restarts without improvement allowed before the search ends; the quality checks
      // below raise it to 100 or lower it to 4.
      int stallLimit = 10;
      try {
        double [] calibrLines = AllCalibrLines[RefSpectraComboBox.SelectedIndex];
        if (calibrLines.Length < 3) {  // at least 3 lines and 3 peaks for solving system of equations
          throw new Exception("Only " + calibrLines.Length + " reference spectrum lines.");
        }
        // filter reference spectrum lines
        double minWave = MinWavelengthFloatTextBox.Value, maxWave = MaxWavelengthFloatTextBox.Value;
        refLines = new double[calibrLines.Length];
        int count = 0;
        for (int i = 0; i < calibrLines.Length; i++) {
          if (calibrLines[i] >= minWave && calibrLines[i] <= maxWave) {
            refLines[count] = calibrLines[i];
            count++;
          }
        }
        if (count < 3) {  // at least 3 lines and 3 peaks for solving system of equations
          throw new Exception("Only " + count + " reference spectrum lines in considered wavelength range.");
        }
        Array.Resize(ref refLines, count);

        // A fresh finder per start, sized by peak count, reference line count and sensor pixel
        // count, and handed the usePeakIndex array.
        findLines = new FindSpectralLines(data.PeakCount, refLines.Length, data.Length);
        findLines.PeakPosIndex = data.PeakPosIndex;
        findLines.UsePeakIndex = usePeakIndex;
        findLines.CalibrationLines = refLines;
        findLines.NumEnsembleMembers = numEnsembleMembers;
        findLines.NumChildrenEach = numChildrenEach;
        findLines.TwoGenerationsProbability = twoGenerationsProbability;
        bestFit = null;
        currentFit = null;

        // i2 counts restarts and count2 holds the restart at which bestFit last improved. Example
        // with stallLimit 4: an improvement at i2 = 3 sets count2 = 3, and the loop stops when i2
        // reaches 7, after three more restarts without improvement.
        int i2 = 0;
        int count2 = 0;
        while (i2 - count2 < stallLimit) {
          // Each restart begins with a newly initialized ensemble.
          this.findLines.Initialize();
          while (findLines.CurrentGeneration < 1000) {
            // Convergence test: the parent slots' fitness values are folded into an
            // order-sensitive sum before and after sorting; an unchanged sum means the last
            // generation produced no better parent, and this restart ends early.
            double previousParent = 0, newParent = 0;
            // create some hash from maximum value of ensemble to compare
            for (int i = 0; i < findLines.NumParents; i++) {
              previousParent = 2.345f * previousParent + ((EnsembleMember) findLines.ensemble[i]).Fitness;
            }
            findLines.SortByFitness();
            // With no parents both sums stay 0, so the test is skipped and only the
            // 1000-generation cap ends the restart.
            if (findLines.NumParents > 0) {
              for (int i = 0; i < findLines.NumParents; i++) {
                newParent = 2.345f * newParent + ((EnsembleMember) findLines.ensemble[i]).Fitness;
              }
              if (previousParent == newParent) {
                break;
              }
            }
            this.findLines.CreateNextGeneration();
          }

          // ensemble[0] is taken as this restart's result; a higher Fitness counts as better.
          currentFit = findLines.ensemble[0];
          if (bestFit == null || currentFit.Fitness > bestFit.Fitness) {
            bestFit = currentFit;
            count2 = i2;
            // Index maps each peak to a reference line index; the clone keeps indexBest
            // independent of the member's own array.
            indexBest = bestFit.Index.Clone() as int[];
            UpdateDeviationsDiagram();
            Calibr0TextBox.Value = (float) bestFit.coeff0;
            Calibr1TextBox.Value = (float) bestFit.coeff1;
            Calibr2TextBox.Value = (float) bestFit.coeff2;
            Calibr3TextBox.Value = (float) bestFit.coeff3;
          }
          this.UpdateDiagram();
          this.pictureBox1.Update();
          this.label1.Update();

          // A Fitness below 0.1 is treated as no solution: red text and up to 100 restarts without
          // improvement.
          if (1 / bestFit.Fitness > 10) {
            this.label2.Text = "no solution found yet";
            this.label2.ForeColor = Color.Red;
            stallLimit = 100;
            this.warn_bad_fit = true;
          } else {
            this.label2.Text = "Avg. Deviation: " +
                bestFit.FitStdDev.ToString("0.00000") + " nm";
            // A residual spread larger than coeff1, the linear term, is about one pixel width in
            // nm; anything above it is marked poor.
            if (bestFit.FitStdDev > bestFit.coeff1) {
              this.label2.ForeColor = Color.Red;
              stallLimit = 100;
              this.warn_bad_fit = true;
            } else {
              this.label2.ForeColor = Color.Green;
              stallLimit = 4;
              this.warn_bad_fit = false;
            }
          }
          this.label2.Update();
          i2++;
          this.label1.Text = "Iteration: " + i2;
          this.label1.Update();
          // Processes pending clicks and paints. A Stop press returns right away; the finally
          // block still re-enables the UI and the text boxes already hold the best coefficients.
          Application.DoEvents();

          if (stop_button_pressed) {
            return;
          }
        }
        // Clearing currentFit makes the final redraw show only the best polynomial.
        this.label1.Text = "Ended after " + i2 + " iterations.";
        this.currentFit = null;
        this.UpdateDiagram();
        this.UpdateDeviationsDiagram();

        this.Calibr0TextBox.Value = (float) bestFit.coeff0;
        this.Calibr1TextBox.Value = (float) bestFit.coeff1;
        this.Calibr2TextBox.Value = (float) bestFit.coeff2;
        this.Calibr3TextBox.Value = (float) bestFit.coeff3;

      } catch (Exception ex) {
        MessageBox.Show(ex.Message, "Cannot fit measured spectrum to reference spectrum",
            MessageBoxButtons.OK, MessageBoxIcon.Stop);
      } finally {
        // Also clears stop_button_pressed through SetUIEnabled.
        SetUIEnabled(true);
      }
    }

    /// <summary>
    /// Loads the device coefficients, or zeros when fewer than four exist, and sets the search
    /// range to 30 nm beyond the polynomial at the first and last pixel. Example: coefficients 300,
    /// 0.5, 0, 0 and 1024 pixels give minimum 270 and maximum (int)811.5 + 31 = 842.
    /// </summary>
    public RgbDriverKit.Spectrometer Spectr {
      get { return spectr; }
      set {
        spectr = value;
        if (spectr == null || spectr.WavelengthCoefficients == null ||
            spectr.WavelengthCoefficients.Length < 4) {
          Calibr0TextBox.Value = 0;
          Calibr1TextBox.Value = 0;
          Calibr2TextBox.Value = 0;
          Calibr3TextBox.Value = 0;
        } else {
          Calibr0TextBox.Value = (float) spectr.WavelengthCoefficients[0];
          Calibr1TextBox.Value = (float) spectr.WavelengthCoefficients[1];
          Calibr2TextBox.Value = (float) spectr.WavelengthCoefficients[2];
          Calibr3TextBox.Value = (float) spectr.WavelengthCoefficients[3];
          MinWavelengthFloatTextBox.Value = (int) spectr.WavelengthCoefficients[0] - 30;
          int pixelCount = spectr.PixelCount - 1;
          MaxWavelengthFloatTextBox.Value = (int) (spectr.WavelengthCoefficients[3] * pixelCount * pixelCount * pixelCount +
              spectr.WavelengthCoefficients[2] * pixelCount * pixelCount + spectr.WavelengthCoefficients[1] * pixelCount +
              spectr.WavelengthCoefficients[0]) + 30 + 1;
        }
        // Setting the text boxes fired CalibrTextBox_TextChanged, which marked them modified;
        // these resets make loading count as unchanged.
        textboxmodified = false;
        ExitStatusLabel.Text = "";
        button4.Enabled = false;
        calibr_changed = false;
      }
    }

    /// <summary>
    /// True only after an OK close wrote new coefficients to the spectrometer.
    /// </summary>
    public bool CalibrationChanged {
      get { return this.calibr_changed; }
    }

    /// <summary>
    /// Redraws a new bitmap with wavelength on x and sensor pixel on y: light blue lines for
    /// reference lines and peaks, squares for matched pairs, a gray curve for the running fit and a
    /// maroon curve for the best fit.
    /// </summary>
    private void UpdateDiagram() {
      if (data == null)
        return;
      if (refLines == null)
        return;

      int w = pictureBox1.Width, h = pictureBox1.Height;
      Bitmap bmp = new Bitmap(w, h);
      Graphics g = Graphics.FromImage(bmp);
      g.FillRectangle(SystemBrushes.Control, 0, 0, w, h);
      g.FillRectangle(Brushes.White, BrdrLeft, BrdrTop, w - BrdrLeft - BrdrRight, h - BrdrTop - BrdrBottom);
      g.DrawRectangle(Pens.Black, BrdrLeft, BrdrTop, w - BrdrLeft - BrdrRight, h - BrdrTop - BrdrBottom);
      // The x-range reaches 50 nm beyond the outer reference lines, and the y-range spans all
      // sensor pixels.
      float xmin = (float) refLines[0] - 50f, xmax = (float) refLines[refLines.Length - 1] + 50f;
      float ymin = 0f, ymax = data.Length;
      float gridX = 100f, gridY = 100f;  // in data units
      try {
        int wdraw = w - BrdrLeft - BrdrRight - 1, hdraw = h - BrdrTop - BrdrBottom - 1;
        // Example: drawing width 400, xmin 250 and xmax 850 give m11 = 0.667 and dx = 48 - 166.7 =
        // -118.7, so 550 nm lands at x = 248. m22 is negative, so pixel numbers grow upward.
        m11 = wdraw / (xmax - xmin);
        m22 = -hdraw / (ymax - ymin);
        dx = BrdrLeft - xmin * m11;
        dy = h - BrdrBottom - ymin * m22;
        // The same transform as a Matrix, used to map the sampled polynomial points in one call.
        Matrix ma = new Matrix(m11, 0, 0, m22, dx, dy);
        string str;
        float xscr, yscr;

        // draw x axis
        float lineheight = g.MeasureString("0", font).Height;
#region x
        // Ticks every 100 data units, starting at the first multiple of 100 at or above xmin.
        for (float xval = (float) Math.Ceiling(xmin/gridX)*gridX; xval <= xmax; xval += gridX) {
          xscr = xval * m11 + dx;
          g.DrawLine(Pens.Black, xscr, h - BrdrBottom, xscr, h - BrdrBottom + 4);
          g.DrawLine(Pens.Black, xscr, BrdrTop, xscr, BrdrTop - 4);
          str = FloatToStringDisplay(xval);
          g.DrawString(str, font, Brushes.Black, xscr - g.MeasureString(str, font).Width / 2, h - BrdrBottom + 7);
        }
        str = "Calibration Lines";
        g.DrawString(str, font, Brushes.Black, w - BrdrRight - g.MeasureString(str, font).Width, h - BrdrBottom + 22);
#endregion

        // draw y axis
#region y
        for (float yval = (float) Math.Ceiling(ymin/gridY)*gridY; yval <= ymax; yval += gridY) {
          yscr = yval * m22 + dy;
          g.DrawLine(Pens.Black, BrdrLeft - 4, yscr, BrdrLeft, yscr);
          g.DrawLine(Pens.Black, w - BrdrRight + 4, yscr, w - BrdrRight, yscr);
          str = FloatToStringDisplay(yval);
          g.DrawString(str, font, Brushes.Black, BrdrLeft - 7 - g.MeasureString(str, font).Width, yscr - lineheight/2);
        }
        str = "Sensor pixel";
        // The vertical axis title is drawn rotated; the transform is reset so later drawing is not
        // rotated.
        g.RotateTransform(270f);
        g.DrawString(str, font, Brushes.Black, -g.MeasureString(str, font).Width - BrdrTop, 0);
        g.ResetTransform();
#endregion

        // draw measured lines
#region measured
        for (int i = 0; i < refLines.Length; i++) {
          xscr = (float) refLines[i] * m11 + dx;
          g.DrawLine(Pens.LightBlue, xscr, BrdrTop + 1, xscr, h - BrdrBottom - 1);
        }
        // indexBest has one entry per peak, so this draws a horizontal line at each peak's pixel
        // position.
        for (int i = 0; i < indexBest.Length; i++) {
          yscr = (float) data.PeakPosIndex[i] * m22 + dy;
          g.DrawLine(Pens.LightBlue, BrdrLeft + 1, yscr, w - BrdrRight - 1, yscr);
        }
#endregion
        // Each curve is sampled at 40 pixel positions, and the polynomial gives the wavelength (x)
        // for each pixel (y).
        int numpol = 40;
        float deltay = data.Length / (numpol - 1);
        PointF[] p = new PointF[numpol];
        // draw selected polynomial
#region polynomial actual fit
        if (this.currentFit != null) {
          double coeff0 = currentFit.coeff0;
          double coeff1 = currentFit.coeff1;
          double coeff2 = currentFit.coeff2;
          double coeff3 = currentFit.coeff3;
          for (int i = 0; i < numpol; i++) {
            float yval = i * deltay;
            p[i].X = (float) (coeff3 * yval * yval * yval + coeff2 * yval * yval +
                coeff1 * yval + coeff0);
            p[i].Y = yval;
          }
          ma.TransformPoints(p);
          g.DrawLines(Pens.LightGray, p);
        }
        
        // Each peak is drawn at its matched reference wavelength; dark blue means used for
        // matching, light blue means excluded by a shift-click.
        for (int i = 0; i < indexBest.Length; i++) {
          xscr = (float) refLines[indexBest[i]] * m11 + dx;
          yscr = (float) data.PeakPosIndex[i] * m22 + dy;
          g.FillRectangle(usePeakIndex[i] ? Brushes.Blue : Brushes.LightBlue, xscr - 2, yscr - 2, 5, 5);
        }
#endregion
        // draw best polynomial
#region polynomial best fit
        {
          double coeff0 = bestFit.coeff0;
          double coeff1 = bestFit.coeff1;
          double coeff2 = bestFit.coeff2;
          double coeff3 = bestFit.coeff3;
          for (int i = 0; i < numpol; i++) {
            float yval = i * deltay;
            p[i].X = (float) (coeff3 * yval * yval * yval + coeff2 * yval * yval +
                coeff1 * yval + coeff0);
            p[i].Y = yval;
          }
          ma.TransformPoints(p);
          g.DrawLines(Pens.Maroon, p);
        }
#endregion
      } catch (Exception ex) {
        // Any drawing failure is reported inside the bitmap instead of being thrown.
        g.DrawString("Cannot draw diagram: " + ex.Message, font, Brushes.Red, 60, 60);
      }
      // The picture box takes over the bitmap; only the Graphics object is released here.
      pictureBox1.Image = bmp;
      g.Dispose();
    } // UpdateDiagram()

    /// <summary>
    /// Plots each peak's residual, its matched reference wavelength minus the best polynomial at
    /// its pixel, against wavelength.
    /// </summary>
    private void UpdateDeviationsDiagram() {
      if (data == null)
        return;
      if (refLines == null || indexBest == null || bestFit == null)
        return;
      deviationsDiagram.MinX = (float) refLines[0] - 50f;
      deviationsDiagram.MaxX = (float) refLines[refLines.Length - 1] + 50f;
      // The y-scale is at least 0.2 nm and coeff1, and covers the largest residual among used
      // peaks. Example: largest used residual 0.5 and coeff1 0.3 give a range of ±0.6.
      float scalY = 0.2f;
      for (int i = 0; i < indexBest.Length; i++) {
        if (usePeakIndex[i]) {
          float yval = (float) data.PeakPosIndex[i];
          float dev = Math.Abs((float) refLines[indexBest[i]] - (float) (bestFit.coeff3 * yval * yval * yval +
              bestFit.coeff2 * yval * yval + bestFit.coeff1 * yval + bestFit.coeff0));
          if (dev > scalY)
            scalY = dev;
        }
      }
      if (bestFit.coeff1 > scalY)
        scalY = (float) bestFit.coeff1;
      deviationsDiagram.MinY = -scalY * 1.2f;
      deviationsDiagram.MaxY = scalY * 1.2f;
      deviationsDiagram.Start();
      try {
        deviationsDiagram.DrawGrid();
        // coeff1 is the slope at pixel 0, so lines at ±coeff1/2 mark a band about one pixel wide.
        float halfHeight = (float)bestFit.coeff1/2;
        deviationsDiagram.DrawHorizontalLine(halfHeight, null);
        deviationsDiagram.DrawHorizontalLine(-halfHeight, null);
        deviationsDiagram.DrawLabel(Brushes.Green, deviationsDiagram.MinX, halfHeight, 20, -15,
          LabelPosition.TopRight, LabelOrientation.Horizontal, "approximate pixel size");
        float xval, yval, dev;
        // All peaks are plotted, excluded ones in light blue, though only used peaks set the
        // scale.
        for (int i = 0; i < indexBest.Length; i++) {
          xval = (float) refLines[indexBest[i]];
          yval = (float) data.PeakPosIndex[i];
          dev = (float) refLines[indexBest[i]] - (float) (bestFit.coeff3 * yval * yval * yval +
              bestFit.coeff2 * yval * yval + bestFit.coeff1 * yval + bestFit.coeff0);
          deviationsDiagram.DrawPoint(usePeakIndex[i] ? Brushes.Blue : Brushes.LightBlue, xval, dev);
        }

        deviationsDiagram.DrawAxes();
      } catch (Exception ex) {
        deviationsDiagram.DrawLabel(Brushes.Black, deviationsDiagram.MinX,
            deviationsDiagram.MaxY, 20, 20, LabelPosition.TopRight, LabelOrientation.Horizontal, ex.Message);
      }
      // Finish closes the drawing begun by Start, including the failure path.
      deviationsDiagram.Finish();
    } // UpdateDeviationsDiagram()

    /// <summary>
    /// Examples: 1e-8 gives "0", 550 gives "550", 0.0005 gives "5.00E-4" and 250000 gives "2.50E5";
    /// formatting uses the current culture.
    /// </summary>
    private string FloatToStringDisplay(float f) {
      if (Math.Abs(f) < 0.0000001)
        return "0";
      else if (Math.Abs(f) < 100000 && Math.Abs(f) >= 0.001)
        return f.ToString("0.#####");
      else
        return f.ToString("0.00E0");
    } // FloatToStringDisplay()

    private void pictureBox1_SizeChanged(object sender, EventArgs e) {
      UpdateDiagram();
    }

    private void deviationsDiagram_SizeChanged(object sender, EventArgs e) {
      UpdateDeviationsDiagram();
    }

    /// <summary>
    /// OK is enabled only when idle, the coefficients were edited and a spectrometer is attached;
    /// Stop is shown only while busy. The stop flag is cleared, so this must run before each
    /// search.
    /// </summary>
    private void SetUIEnabled(bool en) {
      this.button3.Enabled = en;
      this.button4.Enabled = en && textboxmodified && spectr != null;
      this.button5.Enabled = en;
      this.AbsThresholdNumericUpDown.Enabled = en;
      this.RefSpectraComboBox.Enabled = en;
      button6.Visible = !en;
      stop_button_pressed = false;
    }

    private void StopButton_Click(object sender, EventArgs e) {
      stop_button_pressed = true;
    }

    /// <summary>
    /// Any coefficient edit marks the dialog modified; OK is enabled only while no search runs.
    /// </summary>
    private void CalibrTextBox_TextChanged(object sender, EventArgs e) {
      textboxmodified = true;
      if (spectr != null) {
        ExitStatusLabel.Text = "Click OK to save changes to device.";
        button4.Enabled = !button6.Visible && textboxmodified;
      }
      // Shows the wavelengths at pixel 0 and at the last pixel. Example: 350, 0.4, 1e-5, 0 with
      // 2048 pixels gives 350 + 818.8 + 41.9 = 1210.7 nm. TryParse uses the current culture.
      double v0, v1, v2, v3;
      if (double.TryParse(Calibr0TextBox.Text, out v0) &&
          double.TryParse(Calibr1TextBox.Text, out v1) && double.TryParse(Calibr2TextBox.Text, out v2) &&
          double.TryParse(Calibr3TextBox.Text, out v3)) {
        double pixelCount;
        if (spectr != null) {
          pixelCount = spectr.PixelCount - 1;
        } else {
          // Without a spectrometer the pixel count comes from the spectrum.
          pixelCount = Data.Length - 1;
        }
        double start = v0;
        double end = v0 + v1 * pixelCount + v2 * pixelCount * pixelCount +
            v3 * pixelCount * pixelCount * pixelCount;
        WavelengthRangeLabel.Text = "Resulting range: " + start.ToString("0.0") + " - "
          + end.ToString("0.0") + " nm";
      }
      else {
        WavelengthRangeLabel.Text = "";
      }
    } // CalibrTextBox_TextChanged()

    /// <summary>
    /// While a search runs, a user close is cancelled; other close reasons set the stop flag
    /// instead.
    /// </summary>
    void CalibrateWavelengthForm_FormClosing(object sender, FormClosingEventArgs e) {
      if (button6.Visible) {  // still busy ...
        if (e.CloseReason == CloseReason.UserClosing) {
          e.Cancel = true;
        } else {              // forced
          stop_button_pressed = true;
        }
      }
      // Saves only for an OK close after edits with a device attached. Declining the warning
      // returns before saving and before the source choice is stored, and the form still closes.
      if (textboxmodified && spectr != null && DialogResult == DialogResult.OK) {
        if (warn_bad_fit && MessageBox.Show("The new wavelength calibration does not seem to be correct." +
            Environment.NewLine + Environment.NewLine + "Are you sure you want to save it to the device?",
            "Wavelength calibration warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
            == DialogResult.No)
          return;
        double[] coeffs = new double[4];
        coeffs[0] = Calibr0TextBox.Value;
        coeffs[1] = Calibr1TextBox.Value;
        coeffs[2] = Calibr2TextBox.Value;
        coeffs[3] = Calibr3TextBox.Value;
        // Every spectrometer gets the coefficients; only a CalibratedSpectrometer also persists
        // them. A failed save is reported, but calibr_changed is still set.
        spectr.WavelengthCoefficients = coeffs;
        if (spectr is RgbDriverKit.CalibratedSpectrometer) {
          Cursor.Current = Cursors.WaitCursor;
          try {
            ExitStatusLabel.Text = "Saving calibration to device ...";
            ExitStatusLabel.Update();
            (spectr as RgbDriverKit.CalibratedSpectrometer).SaveUserCalibration();
          } catch (Exception ex) {
            MessageBox.Show(ex.Message, "Can't save wavelength calibration to device",
                MessageBoxButtons.OK, MessageBoxIcon.Stop);
          }
          Cursor.Current = Cursors.Default;
        }
        calibr_changed = true;
      }
      // Remembers the chosen source so Shown can preselect it next time.
      string calibrLinesString = RefSpectraComboBox.Text;
      Properties.Settings.Default.LastCalibrLinesFile = calibrLinesString;
    } // CalibrateWavelengthForm_FormClosing()

    /// <summary>
    /// Occurs when the parameters of the peak finder have changed.
    /// </summary>
    public event EventHandler PeakFinderParameterChanged;
    /// <summary>
    /// Stores the threshold and raises PeakFinderParameterChanged, then re-reads the peak count and
    /// rebuilds the per-peak flags to match it.
    /// </summary>
    private void AbsThresholdNumericUpDown_ValueChanged(object sender, EventArgs e) {
      Properties.Settings.Default.PeakAbsThreshold = (float)AbsThresholdNumericUpDown.Value;
      if (PeakFinderParameterChanged != null)
        PeakFinderParameterChanged(this, EventArgs.Empty);
      if (data != null)
        MeasuredSpectrumLabel.Text = data.Name + " (" + data.PeakCount.ToString() + " peaks)";
      ResetUsePeakIndex();
    }

    /// <summary>
    /// A shift-click toggles the residual point nearest the cursor, within 8 screen pixels, using
    /// the diagram's own coordinate conversion, then redraws both plots.
    /// </summary>
    private void deviationsDiagram_MouseClick(object sender, MouseEventArgs e) {
      if (Control.ModifierKeys == Keys.Shift) {
        if (data == null)
          return;
        if (refLines == null || indexBest == null || bestFit == null)
          return;
        int x = e.X;
        int y = e.Y;

        // select/deselect nearest spectral line
        float xval, yval, xscr, yscr, dev;
        double diff;
        double mindiff = 8;  // that is a max. of 8 pixels deviation
        int minindex = -1;
        for (int i = 0; i < indexBest.Length; i++) {
          xval = (float) refLines[indexBest[i]];
          yval = (float) data.PeakPosIndex[i];
          dev = (float) refLines[indexBest[i]] - (float) (bestFit.coeff3 * yval * yval * yval +
              bestFit.coeff2 * yval * yval + bestFit.coeff1 * yval + bestFit.coeff0);
          xscr = x - deviationsDiagram.CoordToScreenX(xval);
          yscr = y - deviationsDiagram.CoordToScreenY(dev);
          diff = (float) Math.Sqrt(xscr * xscr + yscr * yscr); // just approximative, since y-axis scaled different than x-axis
          if (diff < mindiff) {
            mindiff = diff;
            minindex = i;
          }
        }
        if (minindex >= 0) {
          usePeakIndex[minindex] = !usePeakIndex[minindex];
        }
        UpdateDiagram();
        UpdateDeviationsDiagram();
      }
    } // deviationsDiagram_MouseClick()

    /// <summary>
    /// Same toggle on the main picture, using the transform saved by the last UpdateDiagram.
    /// </summary>
    private void pictureBox1_MouseClick(object sender, MouseEventArgs e) {
      if (Control.ModifierKeys == Keys.Shift) {
        if (data == null)
          return;
        if (refLines == null || indexBest == null || bestFit == null)
          return;
        int x = e.X;
        int y = e.Y;

        // select/deselect nearest spectral line
        float xscr, yscr, xdiff, ydiff;
        double diff;
        double mindiff = 8;  // that is a max. of 8 pixels deviation
        int minimumIndex = -1;
        for (int i = 0; i < indexBest.Length; i++) {
          xscr = (float) refLines[indexBest[i]] * m11 + dx;
          yscr = (float) data.PeakPosIndex[i] * m22 + dy;
          xdiff = x - xscr;
          ydiff = y - yscr;
          diff = (float) Math.Sqrt(xdiff * xdiff + ydiff * ydiff);
          if (diff < mindiff) {
            mindiff = diff;
            minimumIndex = i;
          }
        }
        if (minimumIndex >= 0) {
          usePeakIndex[minimumIndex] = !usePeakIndex[minimumIndex];
        }
        UpdateDiagram();
        UpdateDeviationsDiagram();
      }
    } // pictureBox1_MouseClick()

    private void savePointsButton_Click(object sender, EventArgs e) {
    } // savePointsButton_Click()

  } // class CalibrateWavelengthForm

} // namespace Waves
