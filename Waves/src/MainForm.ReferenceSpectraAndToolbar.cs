/*
 * Menu and toolbar handlers of the main form add reference spectra to the data set, rescale its
 * wavelengths and keep the acquisition toolbar in step with the spectrometer held in Spectr. The
 * reference-spectrum handlers follow one pattern: make sure dataSet.Lambdas is set, build a
 * Spectrum on that scale from driver data, colorimetry tables, a file or a formula, and pass it to
 * AddSpectrumToList. The toolbar handlers send exposure time and averaging straight to the device,
 * or store them in PendingExpTime and PendingAveraging while AcquInProgress is set, and then read
 * the device value back into the edit boxes. Background and reference spectra are taken through a
 * modal dialog, after checks that normalized values are both supported and enabled, and optionally
 * with the IO pins reconfigured for the duration.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Xml.Serialization;
using System.IO;
using System.Management;
using System.Globalization;

using RgbDriverKit;
using ScienceKit;
using SpectrumKit;

namespace Waves
{
    // Waves-specific event handlers
    public partial class MainForm : Form
    {
        // Spectrum display settings menu
        private void addSensitivitySmoothingToSpectrumListMainMenu_Click(object sender, EventArgs e)
        {
            // With no spectrometer the command does nothing and shows no message.
            if (Spectr == null)
            {
                return;
            }
            // Sensitivity smoothing and calibration exist only on CalibratedSpectrometer, so any
            // other driver is refused with a message.
            if (!(Spectr is CalibratedSpectrometer))
            {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support sensitivity smoothing."
                    , "Can't show sensitivity smoothing."
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
                return;
            }
            if (!(Spectr as CalibratedSpectrometer).CanUseSensitivityCalibration)
            {
                MessageBox.Show("The device driver does currently not have a sensitivity calibration."
                    , "Can't show spectral sensitivity."
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
                return;
            }

            // Both driver arrays read below are indexed from 0 to len-1, where len comes from
            // currentDeviceLambdas, so they must hold at least as many entries as the current
            // wavelength scale. The first spectrum is the smoothing curve itself, stamped with the
            // calibration temperature, an exposure time of 1 and raw units.
            Spectrum lightmeterspec = new Spectrum(currentDeviceLambdas);
            int len = currentDeviceLambdas.Length;
            float[] sensitivitysmoothing = (Spectr as CalibratedSpectrometer).SensitivitySmoothing;
            for (int i = 0; i < len; i++)
            {
                if (sensitivitysmoothing[i] == 0)
                {
                    lightmeterspec.Value[i] = 0.0;
                }
                else
                {
                    lightmeterspec.Value[i] = (double)sensitivitysmoothing[i];
                }
            }
            lightmeterspec.Date = DateTime.Now;
            lightmeterspec.Name = "Sensitivity smoothing";
            lightmeterspec.ExposureTime = 1;
            lightmeterspec.Temperature = (Spectr as CalibratedSpectrometer).CalibrationTemperatureSensitivity;
            lightmeterspec.IntensityUnit = IntensityUnits.Raw;
            AddSpectrumToList(lightmeterspec, currentDeviceLambdas);

            // Add target spectrum
            lightmeterspec = new Spectrum(currentDeviceLambdas);
            float[] sensitivitycalibration = (Spectr as CalibratedSpectrometer).SensitivityCalibration;
            for (int i = 0; i < len; i++)
            {
                // The second spectrum is the element-wise product of smoothing and calibration,
                // e.g. smoothing 0.5 and calibration 2.0 at a pixel give 1.0 there.
                lightmeterspec.Value[i] = sensitivitysmoothing[i] * sensitivitycalibration[i];
            }
            lightmeterspec.Date = DateTime.Now;
            lightmeterspec.Name = "Sensitivity smoothing target curve";
            lightmeterspec.Temperature = (Spectr as CalibratedSpectrometer).CalibrationTemperatureSensitivity;
            lightmeterspec.ExposureTime = 1;
            lightmeterspec.IntensityUnit = IntensityUnits.Raw;
            AddSpectrumToList(lightmeterspec, currentDeviceLambdas);
        }

        // Spectrum calculation menu
        private void selectProcessingStepsMainMenu_Click(object sender, EventArgs e)
        {
            if (Spectr == null)
            {
                return;
            }
            if (!(Spectr is CalibratedSpectrometer))
            {
                MessageBox.Show("The device driver for " + Spectr.ModelName + " does not support spectrum processing."
                    , "Can't select processing steps"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
                return;
            }
            // The dialog is modal and works on the device's processing settings directly.
            // Afterwards the menu check mark and the calibration button are read back from the
            // device so they match what was chosen.
            using (SelectProcessingForm form = new SelectProcessingForm())
            {
                form.Spectrometer = Spectr as CalibratedSpectrometer;
                form.ShowDialog();
                if (Spectr != null)
                {
                    readRawDataToolStripMenuItem.Checked = (Spectr as CalibratedSpectrometer).RawData;
                    if (CalibrMeasToolStripButton.Enabled)
                    {
                        // Setting Checked raises CalibrMeasToolStripButton_CheckedChanged, which
                        // swaps the button image and writes the same value back to the device. The
                        // button is only touched while it is enabled.
                        CalibrMeasToolStripButton.Checked = (Spectr as CalibratedSpectrometer).UseSensitivityCalibration;
                    }
                }
            }
        }

        // Spectrum math menu
        private void addCalibrRefSpectrumMainMenu_Click(object sender, EventArgs e)
        {
            // Spectra are added on the data set's wavelength scale. When it has none yet, the
            // connected device's scale is adopted, or the generic scale if no device scale is
            // known. The same fallback opens every adding handler below.
            if (dataSet.Lambdas == null)
            {
                if (currentDeviceLambdas != null)
                {
                    dataSet.Lambdas = currentDeviceLambdas;
                }
                else
                {
                    dataSet.Lambdas = WavelengthData.GenericWavelengths;
                }
            }
            int numpix = dataSet.Lambdas.Length;
            // Each file in the program folder whose name starts with CalibrationLines and ends in
            // .dat becomes one spectrum of line intensities. A file that fails to read or parse
            // shows a message and is skipped, and the remaining files are still processed.
            string[] filenames = Directory.GetFiles(Application.StartupPath, "CalibrationLines*.dat");
            foreach (string filename in filenames)
            {
                try
                {
                    Spectrum calibrationlines = new Spectrum(dataSet.Lambdas);
                    string[] lines = File.ReadAllLines(filename);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        double wl, intens;
                        // Each line holds a wavelength in nm, optionally followed by a tab and an
                        // intensity, both in invariant culture. A missing or unparsable intensity
                        // counts as 100, while an unparsable wavelength throws and abandons the
                        // whole file.
                        int pos = lines[i].IndexOf('\t');
                        if (pos >= 0)
                        {
                            wl = double.Parse(lines[i].Substring(0, pos), NumberFormatInfo.InvariantInfo);
                            if (!double.TryParse(lines[i].Substring(pos + 1), NumberStyles.Float, NumberFormatInfo.InvariantInfo, out intens))
                            {
                                intens = 100;
                            }
                        }
                        else
                        {
                            wl = double.Parse(lines[i], NumberFormatInfo.InvariantInfo);
                            intens = 100;
                        }
                        // Lines outside the scale's first and last wavelength are dropped, so the
                        // nearest-pixel search below always finds a pixel.
                        if (wl >= dataSet.Lambdas.Lambda[0] && wl <= dataSet.Lambdas.Lambda[numpix - 1])
                        {
                            // Example with pixels at 500, 501 and 502 nm: a line at 500.6 fails at
                            // j = 0 (0.6 > 0.4) and lands in pixel 1. A line at exactly 500.5
                            // gives 0.5 <= 0.5 and lands in pixel 0, so ties go to the lower
                            // pixel.
                            for (int j = 0; j < numpix; j++)
                            {
                                // The nearest pixel gets the intensity: the first one that lies
                                // closer to the line than the next pixel. Lines that fall into the
                                // same pixel add up.
                                if (j == numpix - 1 || wl - dataSet.Lambdas.Lambda[j] <= dataSet.Lambdas.Lambda[j + 1] - wl)
                                {
                                    calibrationlines.Value[j] += intens;
                                    break;
                                }
                            }
                        }
                    }
                    calibrationlines.Date = DateTime.Now;
                    // The name is the file name after the CalibrationLines prefix, trimmed, so
                    // CalibrationLines Neon.dat becomes 'Neon calibr. lines'.
                    calibrationlines.Name = Path.GetFileNameWithoutExtension(filename).Substring("CalibrationLines".Length).Trim() + " calibr. lines";
                    calibrationlines.ExposureTime = 1;
                    calibrationlines.IntensityUnit = IntensityUnits.Raw;
                    AddSpectrumToList(calibrationlines, dataSet.Lambdas);
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Can't read reference spectrum file " + filename + Environment.NewLine + '(' + exc.Message + ')'
                        , "Error reading reference spectra"
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Hand
                        );
                }
            }
        }

        /// <summary>
        /// Adds five spectra from the tables attached to the wavelength scale: the three colour
        /// matching functions, the luminosity function and the reference white, each with its own
        /// plot colour and labelled with the setting it was computed for.
        /// </summary>
        private void AddColorimetrySpectrMainMenu_Click(object sender, EventArgs e)
        {
            if (dataSet.Lambdas == null)
            {
                if (currentDeviceLambdas != null)
                {
                    dataSet.Lambdas = currentDeviceLambdas;
                }
                else
                {
                    dataSet.Lambdas = WavelengthData.GenericWavelengths;
                }
            }
            try
            {
                string descr = "";
                // descr stays empty for any colour function setting other than the two listed.
                switch (SpectrumSettings.ColorFuncs)
                {
                    case ColorFunctions.CIE31:
                        descr = " (CIE31)";
                        break;
                    case ColorFunctions.CIE64:
                        descr = " (CIE64)";
                        break;
                }
                Spectrum colorx = new Spectrum(dataSet.Lambdas);
                // Cloning gives the spectrum its own array, so later edits of the spectrum leave
                // the tables of dataSet.Lambdas untouched. DiagrColor is then set through
                // dataSet.LastItem, the item at the end of the list after the add.
                colorx.Value = (double[])dataSet.Lambdas.ColorFuncX.Clone();
                colorx.Name = "Color function x_bar" + descr;
                colorx.IntensityUnit = IntensityUnits.Raw;
                AddSpectrumToList(colorx, dataSet.Lambdas);
                dataSet.LastItem.DiagrColor = Color.Red;

                Spectrum colory = new Spectrum(dataSet.Lambdas);
                colory.Value = (double[])dataSet.Lambdas.ColorFuncY.Clone();
                colory.Name = "Color function y_bar" + descr;
                colory.IntensityUnit = IntensityUnits.Raw;
                AddSpectrumToList(colory, dataSet.Lambdas);
                dataSet.LastItem.DiagrColor = Color.Green;

                Spectrum colorz = new Spectrum(dataSet.Lambdas);
                colorz.Value = (double[])dataSet.Lambdas.ColorFuncZ.Clone();
                colorz.Name = "Color function z_bar" + descr;
                colorz.IntensityUnit = IntensityUnits.Raw;
                AddSpectrumToList(colorz, dataSet.Lambdas);
                dataSet.LastItem.DiagrColor = Color.Blue;

                switch (SpectrumSettings.LuminosityFunction)
                {
                    case LuminosityFunctions.CIE24:
                        descr = " (CIE24)";
                        break;
                    case LuminosityFunctions.Judd51:
                        descr = " (Judd51)";
                        break;
                    case LuminosityFunctions.JuddVos78:
                        descr = " (JuddVos78)";
                        break;
                    case LuminosityFunctions.PhysSSJJ08_2deg:
                        descr = " (PhysSSJJ08_2deg)";
                        break;
                    case LuminosityFunctions.PhysSSJJ08_10deg:
                        descr = " (PhysSSJJ08_10deg)";
                        break;
                    case LuminosityFunctions.ScotopicCIE51:
                        descr = " (ScotopicCIE51)";
                        break;
                }
                // add a photopic luminous function
                Spectrum photopic = new Spectrum(dataSet.Lambdas);
                photopic.Value = (double[])dataSet.Lambdas.LuminosityFunc.Clone();
                photopic.Name = "Luminosity function V" + descr;
                photopic.IntensityUnit = IntensityUnits.Raw;
                AddSpectrumToList(photopic, dataSet.Lambdas);
                // The luminosity function is added unchecked, addressed by index Count - 1 as the
                // item just appended.
                dataSet.SetChecked(dataSet.Count - 1, false);
                dataSet.LastItem.DiagrColor = Color.Black;

                Spectrum refwhite = new Spectrum(dataSet.Lambdas);
                refwhite.Value = (double[])dataSet.Lambdas.RefWhiteTable.Clone();
                // The illuminant name is looked up by the numeric value of the ReferenceWhite
                // setting, so IlluminantName must be ordered like that enum.
                refwhite.Name = "Ref. White: CIE Illuminant " + ColorimetryTables.IlluminantName[(int)SpectrumSettings.ReferenceWhite];
                refwhite.IntensityUnit = IntensityUnits.Raw;
                AddSpectrumToList(refwhite, dataSet.Lambdas);
                dataSet.LastItem.DiagrColor = Color.Gray;

                // DoDataChanged is called once, after all five spectra are in.
                dataSet.DoDataChanged(-1, true, true, true, true);
            }
            catch (Exception x)
            {
                // An exception stops the sequence, and spectra added before it remain in the data
                // set.
                MessageBox.Show(x.Message
                    , "Cannot add colorimetry spectrum"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
            }
        }

        private void AddStandardIlluminantsMainMenu_Click(object sender, EventArgs e)
        {
            if (dataSet.Lambdas == null)
            {
                if (currentDeviceLambdas != null)
                {
                    dataSet.Lambdas = currentDeviceLambdas;
                }
                else
                {
                    dataSet.Lambdas = WavelengthData.GenericWavelengths;
                }
            }
            try
            {
                // One spectrum per value of the Illuminant enum, computed on the current
                // wavelengths and named from two tables indexed by the enum's numeric value. If
                // one fails, the ones already added stay.
                foreach (Illuminant il in Enum.GetValues(typeof(Illuminant)))
                {
                    Spectrum standardilluminant = new Spectrum(dataSet.Lambdas);
                    standardilluminant.Value = ColorimetryTables.GetLampSpectrum(il, dataSet.Lambdas.Lambda);
                    standardilluminant.Name = "CIE Illuminant " + ColorimetryTables.IlluminantName[(int)il] + " - " + ColorimetryTables.IlluminantDescription[(int)il];
                    standardilluminant.IntensityUnit = IntensityUnits.Raw;
                    AddSpectrumToList(standardilluminant, dataSet.Lambdas);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message
                    , "Cannot add illuminant spectrum"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
            }
        }

        private void AddCustomIlluminantDMainMenu_Click(object sender, EventArgs e)
        {
            // The dialog limits the correlated colour temperature to 4000 to 25000 K, starting at
            // 6500 K. Cancelling leaves the data set unchanged, including its wavelength scale.
            ValueDialogBox dlg = new ValueDialogBox();
            dlg.Title = "Add custom CIE Illuminant D";
            dlg.Description = "Correlated color temperature:";
            dlg.Unit = "K";
            dlg.Minimum = 4000;
            dlg.Maximum = 25000F;
            dlg.Value = 6500F;
            dlg.CheckMinMax = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            double cct = dlg.Value;

            if (dataSet.Lambdas == null)
            {
                if (currentDeviceLambdas != null)
                {
                    dataSet.Lambdas = currentDeviceLambdas;
                }
                else
                {
                    dataSet.Lambdas = WavelengthData.GenericWavelengths;
                }
            }
            Spectrum customilluminant = new Spectrum(dataSet.Lambdas);
            customilluminant.Value = Colorimetry.GetCustomIlluminantD(cct, customilluminant.Lambdas);
            // The '0.#' format keeps at most one decimal: 6500 gives 'CIE Illuminant D 6500 K',
            // and 5003.27 gives '5003.3'.
            customilluminant.Name = "CIE Illuminant D " + cct.ToString("0.#") + " K";
            customilluminant.IntensityUnit = IntensityUnits.Raw;
            AddSpectrumToList(customilluminant, dataSet.Lambdas);
        }

        private void addCriTcsMainMenu_Click(object sender, EventArgs e)
        {
            if (dataSet.Lambdas == null)
            {
                if (currentDeviceLambdas != null)
                {
                    dataSet.Lambdas = currentDeviceLambdas;
                }
                else
                {
                    dataSet.Lambdas = WavelengthData.GenericWavelengths;
                }
            }
            // Fourteen test colour samples, indices 0 to 13, shown to the user as 1 to 14.
            for (int i = 0; i < 14; i++)
            {
                Spectrum testcolorsample = new Spectrum(dataSet.Lambdas);
                testcolorsample.Value = ColorimetryTables.GetCriTestColorSample(i, testcolorsample.Lambdas.Lambda);
                testcolorsample.Name = (i + 1).ToString() + ": " + ColorimetryTables.CriTestColorSampleName[i];
                testcolorsample.IntensityUnit = IntensityUnits.Raw;
                testcolorsample.CalcNewValues();
                Color samplecolor = WavelengthData.GetScreenColorFromXY(testcolorsample.Colors.ChromaX, testcolorsample.Colors.ChromaY);
                // The screen colour of the sample's chromaticity is darkened to 80 % with
                // truncation, e.g. (200, 150, 99) becomes (160, 120, 79).
                testcolorsample.DiagrColor = Color.FromArgb((int)(samplecolor.R * 0.8d), (int)(samplecolor.G * 0.8d), (int)(samplecolor.B * 0.8d));
                AddSpectrumToList(testcolorsample, dataSet.Lambdas);
            }
        }

        private void AddluminosityFunctionsMainMenu_Click(object sender, EventArgs e)
        {
            if (dataSet.Lambdas == null)
            {
                if (currentDeviceLambdas != null)
                {
                    dataSet.Lambdas = currentDeviceLambdas;
                }
                else
                {
                    dataSet.Lambdas = WavelengthData.GenericWavelengths;
                }
            }
            try
            {
                // One spectrum per value of LuminosityFunctions. The data set comment gets the
                // unit note only if it was empty, so an existing comment is kept, and after the
                // first pass the check changes nothing.
                foreach (LuminosityFunctions lf in Enum.GetValues(typeof(LuminosityFunctions)))
                {
                    Spectrum spec = new Spectrum(dataSet.Lambdas);
                    spec.Value = ColorimetryTables.GetLuminosityFunction(lf, dataSet.Lambdas.Lambda);
                    spec.Name = ColorimetryTables.LuminosityFunctionName[(int)lf];
                    spec.IntensityUnit = IntensityUnits.Raw;
                    AddSpectrumToList(spec, dataSet.Lambdas);
                    if (String.IsNullOrEmpty(dataSet.MetaData.Comments))
                    {
                        dataSet.MetaData.Comments = "All luminosity functions in lm / W";
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message
                    , "Cannot add illuminant spectrum"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
            }
        }

        /// <summary>
        /// Shared by the fit menu item and the plain black body item. The fit path derives
        /// temperature and scale from the selected spectrum; any other sender asks for a
        /// temperature and uses a fixed factor of 1000.
        /// </summary>
        private void blackBodySpectrumMainMenu_Click(object sender, EventArgs e)
        {
            double cct;
            double factor;
            // Fitting needs a selected spectrum; with none selected, even the fit item falls
            // through to the temperature dialog.
            if (sender == fitBlackBodySpectrumMainMenu && dataSet.SelectedIndex >= 0)
            {
                Spectrum spec = dataSet.Items[dataSet.SelectedIndex];
                // Two coefficients are fitted with FitPlanck as the model: index 0 is the
                // temperature, started at 6500 K, and index 1 is the intensity factor, started at
                // 1.
                NonlinearFit fit = new NonlinearFit(spec.Length, new NonlinearFit.FitFunction(FitPlanck), 2);
                fit.SetInitialCoeff(0, 6500);
                fit.SetInitialCoeff(1, 1);
                fit.SetData(spec.Lambdas.Lambda, spec.Value);
                fit.Solve();
                cct = fit.Coeff(0);
                factor = fit.Coeff(1);
                // A non-positive factor, or a temperature outside the range above 0 up to 1E6 K,
                // counts as a failed fit, and nothing is added.
                if (factor <= 0 || cct <= 0 || cct > 1E6)
                {
                    MessageBox.Show("The selected spectrum cannot be approximated by a black body spectrum."
                        , "Black body spectrum fit failed"
                        , MessageBoxButtons.OK
                        , MessageBoxIcon.Information
                        );
                    return;
                }
                // The fitted spectrum is set checked so it is shown together with the curve added
                // below.
                dataSet.SetChecked(dataSet.SelectedIndex, true);
            }
            else
            {
                ValueDialogBox dlg = new ValueDialogBox();
                dlg.Title = "Add black body spectrum";
                dlg.Description = "Please enter the black body temperature:";
                dlg.Unit = "K";
                // The temperature is limited to 1 to 1E6 K, the same upper bound the fit accepts.
                dlg.Minimum = 1;
                dlg.Maximum = 1E6F;
                dlg.Value = 6500F;
                dlg.CheckMinMax = true;
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }
                cct = dlg.Value;
                factor = 1000;
            }
            if (dataSet.Lambdas == null)
            {
                if (currentDeviceLambdas != null)
                {
                    dataSet.Lambdas = currentDeviceLambdas;
                }
                else
                {
                    dataSet.Lambdas = WavelengthData.GenericWavelengths;
                }
            }
            Spectrum newspec = new Spectrum(dataSet.Lambdas);
            // Planck values are multiplied by the factor pixel by pixel. The unit is RawE when the
            // factor equals 1000 and Raw otherwise.
            double[] planckvals = Colorimetry.GetBlackBodySpectrum(cct, newspec.Lambdas);
            for (int i = 0; i < newspec.Length; i++)
            {
                newspec.Value[i] = factor * planckvals[i];
            }
            newspec.Name = "Black body T = " + cct.ToString("0.#") + " K";
            if (factor == 1000)
            {
                newspec.IntensityUnit = IntensityUnits.RawE;
            }
            else
            {
                newspec.IntensityUnit = IntensityUnits.Raw;
            }
            AddSpectrumToList(newspec, dataSet.Lambdas);
        }
        // arguments: wavelength in nm, coefficient array with two coefficients: black body T [K], intensity factor [arbitrary]
        // returns the black body spectral emission per nm, scaled by the intensity factor
        private double FitPlanck(double x, double[] a, ref double[] dyda)
        {
            // Model for NonlinearFit: returns the scaled Planck value at wavelength x and fills
            // dyda with the partial derivatives with respect to T (index 0) and the factor (index
            // 1).
            double t = a[0];
            double factor = a[1];
            // x is in nm. lambda is in metres to match the SI radiation constants, and the
            // trailing 1E-9 in refactor turns emission per metre into emission per nm.
            double lambda = x * 1E-9;
            // first radiation constant 2 pi h c^2 [W m^2]
            double refactor = 3.741771524664128E-16 / Math.Pow(lambda, 5) * 1E-9;
            // second radiation constant h c / kB [m K]
            double expo = 0.014387769599838155 / lambda;
            // expf = exp(c2 / (lambda T)). At 500 nm and 6500 K, c2 / lambda is about 28776, so
            // the exponent is about 4.43 and expf about 84.
            double expf = Math.Exp(expo / t);
            // Derivative of factor * refactor / (expf - 1) with respect to T: d expf / dT = -expf
            // * expo / T^2, and that minus sign cancels the one from differentiating 1 / (expf -
            // 1).
            dyda[0] = factor * refactor * expo * expf / (t * t * Math.Pow(expf - 1, 2)); // factor multiplicant of return value for t
            dyda[1] = refactor / (expf - 1); // factor multiplicant of return value for factor
            double val = factor * refactor / (expf - 1);
            return val;
        }

        // Wavelengths menu
        private void NewWavelengthScaleMainMenu_Click(object sender, EventArgs e)
        {
            using (NewWavelengthScaleForm dlg = new NewWavelengthScaleForm())
            {
                // The dialog starts with the current range widened to whole nanometres, e.g. 339.7
                // to 1001.2 becomes 339 to 1002.
                dlg.From = (float)Math.Floor(dataSet.Lambdas.Minimum);
                dlg.To = (float)Math.Ceiling(dataSet.Lambdas.Maximum);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // start wavelength
                    double from = dlg.From;
                    // end wavelength
                    double to = dlg.To;
                    // step size
                    double step = dlg.Step;
                    // Equal From and To values pass this check and give a single pixel.
                    if (from > to)
                    {
                        MessageBox.Show("'From' value must be smaller than 'To' value."
                            , "Cannot create new wavelength scale"
                            , MessageBoxButtons.OK
                            , MessageBoxIcon.Hand
                            );
                        return;
                    }
                    if (step <= 0)
                    {
                        MessageBox.Show("'Step' value must be positive."
                            , "Cannot create new wavelength scale"
                            , MessageBoxButtons.OK
                            , MessageBoxIcon.Hand
                            );
                        return;
                    }
                    // create new wavelength scale for number of pixels
                    int npixels = (int)((to - from) / step + 1 + 0.5);
                    // npixels counts the steps from 'from' to 'to', rounded to nearest: 400 to 700
                    // at step 1 gives 300 + 1 + 0.5 = 301.5, so 301 points. 400 to 401 at step 0.3
                    // gives 4.83, so 4 points at 400, 400.3, 400.6 and 400.9, stopping short of
                    // 'to'.
                    WavelengthData newLambda = new WavelengthData(npixels);
                    // fill the new wavelength scale
                    double[] newlambdatable = newLambda.Lambda;
                    for (int i = 0; i < npixels; i++)
                    {
                        newlambdatable[i] = from + (i * step);
                    }
                    newLambda.CalcNewValues();

                    // interpolate new spectra
                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        // Each spectrum is rebuilt on the new scale. Name, date, exposure,
                        // averaging, unit, load level, temperature and colour are copied, and
                        // every value is interpolated from the old spectrum at the new wavelength.
                        // The result replaces the old item at the same index, so the order is
                        // kept.
                        Spectrum oldspec = dataSet.Items[i];
                        Spectrum newspec = new Spectrum(newLambda);
                        newspec.Name = oldspec.Name;
                        newspec.Date = oldspec.Date;
                        newspec.ExposureTime = oldspec.ExposureTime;
                        newspec.Averaging = oldspec.Averaging;
                        newspec.IntensityUnit = oldspec.IntensityUnit;
                        newspec.CCDLoadLevel = oldspec.CCDLoadLevel;
                        newspec.Temperature = oldspec.Temperature;
                        newspec.DiagrColor = oldspec.DiagrColor;
                        for (int j = 0; j < npixels; j++)
                        {
                            newspec.Value[j] = oldspec.InterpolateValue(newlambdatable[j]);
                        }
                        dataSet.Items[i] = newspec;
                    }
                    // The data set's own scale is switched only after every spectrum has been
                    // rebuilt.
                    dataSet.Lambdas = newLambda;
                    dataSet.DoDataChanged(-1, true, true, true, true);
                }
            }
        }

        // Auxiliary Interface menu
        private void auxiliaryInterfaceMainMenu_Click(object sender, EventArgs e)
        {
            // At most one auxiliary interface window is kept in auxInterfaceForm: an open one is
            // closed, and a new one is created, owned by this form and bound to the current
            // Spectr.
            if (auxInterfaceForm != null)
            {
                auxInterfaceForm.Close();
            }
            auxInterfaceForm = new AuxInterfaceForm();
            auxInterfaceForm.Owner = this;
            auxInterfaceForm.Spectr = Spectr;
            auxInterfaceForm.Show();
        }

        // main tool strip
        // ---------------
        private void ExpModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateExposureControls();
        }

        /// <summary>
        /// Recomputes the enabled and visible state of the exposure controls from the connection
        /// and the exposure mode. Only a CalibratedSpectrometer offers mode selection; any other
        /// open device is forced to Simple.
        /// </summary>
        private void UpdateExposureControls()
        {
            bool connected = Spectr != null && Spectr.IsOpen;
            ExpModeComboBox.Enabled = connected && Spectr is CalibratedSpectrometer;
            if (connected && !(Spectr is CalibratedSpectrometer))
            {
                // Changing SelectedIndex raises ExpModeComboBox_SelectedIndexChanged and re-enters
                // this method. The nested call finds the index already at Simple, so assigning it
                // again is no change and the recursion ends.
                ExpModeComboBox.SelectedIndex = (int)ExposureMode.Simple;
            }
            MaxTimeTextBox.Enabled = connected;
            // The visible fields follow the mode: MaxTime for Average, TotalTime for TotalTime.
            // The exposure time box is editable only in Simple mode, and averaging is editable
            // unless the mode is TotalTime.
            int mode = ExpModeComboBox.SelectedIndex;
            MaxTimeLabel.Visible = mode == (int)ExposureMode.Average;
            MaxTimeTextBox.Visible = mode == (int)ExposureMode.Average;
            MaxTimeUnitLabel.Visible = mode == (int)ExposureMode.Average;
            TotalTimeTextBox.Enabled = connected;
            TotalTimeLabel.Visible = mode == (int)ExposureMode.TotalTime;
            TotalTimeTextBox.Visible = mode == (int)ExposureMode.TotalTime;
            TotalTimeUnitLabel.Visible = mode == (int)ExposureMode.TotalTime;
            ExpTimeTextBox.Enabled = connected && mode == (int)ExposureMode.Simple;
            TempAvgToolStripBox.Enabled = connected && mode != (int)ExposureMode.TotalTime;
            TriggerModeComboBox.Enabled = connected;
            // The trigger controls and the max-time clamp are applied again, since both depend on
            // the connection and the mode.
            TriggerModeComboBox_SelectedIndexChanged(this, EventArgs.Empty);
            MaxTimeTextBox_ValueChangedByUser(this, EventArgs.Empty);
        }
        private void MaxTimeTextBox_ValueChangedByUser(object sender, EventArgs e)
        {
            // In Average mode the exposure time may not exceed the maximum time. With max 100 and
            // exposure 250, the box is set to 100 and passed on as if the user had typed it.
            if (ExpModeComboBox.SelectedIndex == (int)ExposureMode.Average && ExpTimeTextBox.Value > MaxTimeTextBox.Value)
            {
                ExpTimeTextBox.Value = MaxTimeTextBox.Value;
                ExpTimeToolStripBox_ValueChangedByUser(this, EventArgs.Empty);
            }
        }

        private void TriggerModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo box index is cast straight to TriggerModes, so the list order must match
            // the enum. The interval fields are shown only for Interval mode, even with no device
            // connected.
            triggerMode = (TriggerModes)TriggerModeComboBox.SelectedIndex;
            toolStripLabel1.Visible = triggerMode == TriggerModes.Interval;
            toolStripLabel2.Visible = triggerMode == TriggerModes.Interval;
            toolStripLabel3.Visible = triggerMode == TriggerModes.Interval;
            TriggerIntervalFloatTextBox.Visible = triggerMode == TriggerModes.Interval;
            StopAfterFloatTextBox.Visible = triggerMode == TriggerModes.Interval;

            if (Spectr == null || !Spectr.IsOpen)
            {
                return;
            }
            // Choosing external trigger on a device without it resets the selection to the first
            // entry. That assignment raises this handler again, which updates the field visibility
            // for that entry before the message appears.
            if (triggerMode == TriggerModes.External && !Spectr.CanUseExternalTrigger)
            {
                TriggerModeComboBox.SelectedIndex = 0;
                MessageBox.Show("This device does not support external triggering."
                    , "Can't use external trigger"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
                return;
            }
        }

        /// <summary>
        /// Evaluate is called on the four numeric boxes whenever the window is deactivated, e.g.
        /// when a dialog opens or another program takes focus.
        /// </summary>
        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            ExpTimeTextBox.Evaluate();
            TriggerIntervalFloatTextBox.Evaluate();
            StopAfterFloatTextBox.Evaluate();
            TempAvgToolStripBox.Evaluate();
        }

        private void ExpTimeToolStripBox_ValueChangedByUser(object sender, EventArgs e)
        {
            // The box shows time in the user's chosen unit; dividing by TimeUnitFactor gives
            // seconds, e.g. 50 with a factor of 1000 gives 0.05 s.
            float seconds = ExpTimeTextBox.Value / Properties.Settings.Default.TimeUnitFactor;
            // if acquisition in progress, do not change it now, only remember
            if (AcquInProgress)
            {
                // During an acquisition the new time is only stored in PendingExpTime; otherwise
                // it is sent to the device at once.
                PendingExpTime = seconds;
            }
            else
            {
                UpdateExpTime(seconds);
            }
        }

        private void UpdateExpTime(float newtime)
        {
            // A missing or closed device is not written, and a value the driver rejects is
            // ignored. UpdateExpTimeDisplay then reloads the device's exposure time into the box
            // unless AcquState is NoDriver.
            if (Spectr != null && Spectr.IsOpen)
            {
                try
                {
                    Spectr.ExposureTime = newtime;
                }
                catch
                { }
            }
            // Resetting the counter makes the next background or reference dialog start with two
            // dummy spectra (see GetBackRefSpectrum).
            SpectraTakenSinceExposureChange = 0;
            // show new exposure time in drop-down menu item
            UpdateExpTimeDisplay();
        }

        private void TempAvgToolStripBox_ValueChangedByUser(object sender, EventArgs e)
        {
            // Same split as for the exposure time: stored in PendingAveraging during an
            // acquisition, applied at once otherwise.
            if (AcquInProgress)
            {
                PendingAveraging = TempAvgToolStripBox.Value;
            }
            else
            {
                UpdateAveraging(TempAvgToolStripBox.Value);
            }
        }

        private void UpdateAveraging(int newaveraging)
        {
            // Driver errors are swallowed, and UpdateTempAvgDisplay reloads the device's averaging
            // into the box.
            try
            {
                Spectr.Averaging = newaveraging;
            }
            catch
            { }
            UpdateTempAvgDisplay();
        }

        // Sets the exposure time shown in the main menu to the internal value
        private void UpdateExpTimeDisplay()
        {
            // Without a driver the display is left as it is. Otherwise the box is set from the
            // device in the user's unit, and PendingExpTime is set to -1.
            if (AcquState == AcquisitionState.NoDriver)
            {
                return;
            }
            ExpTimeTextBox.Value = Spectr.ExposureTime * Properties.Settings.Default.TimeUnitFactor;
            PendingExpTime = -1;
        }

        // Sets the averaging time shown in the main menu to the internal value
        private void UpdateTempAvgDisplay()
        {
            if (AcquState == AcquisitionState.NoDriver)
            {
                return;
            }
            // The box is enabled here regardless of the exposure mode.
            TempAvgToolStripBox.Value = Spectr.Averaging;
            TempAvgToolStripBox.Enabled = true;
            PendingAveraging = -1;
        }

        private void keepAllToolStripButton_CheckedChanged(object sender, EventArgs e)
        {
            if (keepAllToolStripButton.Checked)
            {
                keepAllToolStripButton.Image = Properties.Resources.PushPins_pushed;
            }
            else
            {
                keepAllToolStripButton.Image = Properties.Resources.PushPins;
            }
        }

        /// <summary>
        /// The icon always follows the button. The device setting is written only for an open
        /// CalibratedSpectrometer with a sensitivity calibration; otherwise only the check mark
        /// changes.
        /// </summary>
        private void CalibrMeasToolStripButton_CheckedChanged(object sender, EventArgs e)
        {
            if (CalibrMeasToolStripButton.Checked)
            {
                CalibrMeasToolStripButton.Image = Properties.Resources.LightMeterOn;
            }
            else
            {
                CalibrMeasToolStripButton.Image = Properties.Resources.LightMeterOff;
            }
            if (Spectr is CalibratedSpectrometer && (Spectr as CalibratedSpectrometer).CanUseSensitivityCalibration && Spectr.IsOpen)
            {
                (Spectr as CalibratedSpectrometer).UseSensitivityCalibration = CalibrMeasToolStripButton.Checked;
            }
        }

        /// <summary>
        /// Takes a background spectrum. When DontChangePinsForBackgroundSpectrum is true, the IO
        /// pins are switched for the time of the dialog and restored afterwards; when false, the
        /// pins stay as they are.
        /// </summary>
        private void TakeBackSpecButton_Click(object sender, EventArgs e)
        {
            double[] spectrum;
            // switch off CCD ICG during background spectrum acquisition?
            if (Properties.Settings.Default.DontChangePinsForBackgroundSpectrum)
            {
                // store current IO pin config
                SpectrometerIOConfiguration[] oldConfigs = new SpectrometerIOConfiguration[Spectr.NumIOPins];
                // Each pin's configuration is saved first. ADC, PWM and hardware trigger pins stay
                // as they are; general purpose and active-high inputs become the matching outputs,
                // and ICG or inverted ICG pins become general purpose outputs. Any configuration
                // not listed is left unchanged.
                for (int i = 0; i < Spectr.NumIOPins; ++i)
                {
                    oldConfigs[i] = Spectr.GetIOPinConfiguration(i);
                    switch (oldConfigs[i])
                    {
                        // ignore pins out of operator control
                        case SpectrometerIOConfiguration.ADC:
                        case SpectrometerIOConfiguration.PWM:
                        case SpectrometerIOConfiguration.HardwareTrigger:
                            break;
                        // set input pins to output temporarily
                        case SpectrometerIOConfiguration.GeneralPurposeInput:
                            Spectr.SetIOPinConfiguration(i, SpectrometerIOConfiguration.GeneralPurposeOutput);
                            break;
                        case SpectrometerIOConfiguration.ActiveHighInput:
                            Spectr.SetIOPinConfiguration(i, SpectrometerIOConfiguration.ActiveHighOutput);
                            break;
                        // set ICG signals to GPO 0
                        case SpectrometerIOConfiguration.ICG:
                        case SpectrometerIOConfiguration.ICGInverted:
                            Spectr.SetIOPinConfiguration(i, SpectrometerIOConfiguration.GeneralPurposeOutput);
                            break;
                    }
                }
                // take back-/reference spectrum
                spectrum = GetBackRefSpectrum(false);
                // restore previous IO pin configuration
                for (int i = 0; i < Spectr.NumIOPins; ++i)
                {
                    // Every pin is written back from the saved array, including those that were
                    // not changed.
                    Spectr.SetIOPinConfiguration(i, oldConfigs[i]);
                }
            }
            else
            {
                spectrum = GetBackRefSpectrum(false);
            }
            // A cancelled or refused dialog returns null and keeps the previous background
            // spectrum and unit. BackRefSpecChanged is called in either case.
            if (spectrum != null)
            {
                backgroundSpectrum = spectrum;
                backgroundSpecUnit = CurrentSpectrometerUnit;
            }
            BackRefSpecChanged();
        }

        private void TakeRefSpecButton_Click(object sender, EventArgs e)
        {
            // Same as the background case, but without any pin handling.
            double[] spectrum = GetBackRefSpectrum(true);
            if (spectrum != null)
            {
                referenceSpectrum = spectrum;
                referenceSpecUnit = CurrentSpectrometerUnit;
            }
            BackRefSpecChanged();
        }

        // takes background / reference spectrum
        // if isRefSpectrum is true, take reference, otherwise background spectrum
        // returns taken spectrum or null if nothing taken
        private double[] GetBackRefSpectrum(bool isRefSpectrum)
        {
            // The driver must offer NormalizedValues among AvailableProcessingSteps and have it
            // switched on in ProcessingSteps. Both are bit flags tested with &, and each failed
            // check shows its own message and returns null.
            if (Spectr == null)
            {
                return null;
            }
            if (!(Spectr is CalibratedSpectrometer) || ((Spectr as CalibratedSpectrometer).AvailableProcessingSteps & SpectrometerProcessing.NormalizedValues) == 0)
            {
                MessageBox.Show("The driver for this device does not support normalized intensity values, which are needed for using a "
                    + (isRefSpectrum ? "reference" : "background") + " spectrum."
                    , "Can't take " + (isRefSpectrum ? "reference" : "background") + " spectrum"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
                return null;
            }
            else if (((Spectr as CalibratedSpectrometer).ProcessingSteps & SpectrometerProcessing.NormalizedValues) == 0)
            {
                MessageBox.Show("Normalized intensity values are currently not enabled. Please change the acquisition settings or processing steps."
                    , "Can't take " + (isRefSpectrum ? "reference" : "background") + " spectrum"
                    , MessageBoxButtons.OK
                    , MessageBoxIcon.Hand
                    );
                return null;
            }
            using (TakeBackRefSpectrum dlg = new TakeBackRefSpectrum())
            {
                dlg.Spectr = Spectr;
                dlg.IsRefSpectrum = isRefSpectrum;
                // Dummy spectra make up two spectra since the last exposure change: a counter of 0
                // gives 2 and 1 gives 1, while 2 or more leaves NumDummySpectra as the dialog sets
                // it.
                if (SpectraTakenSinceExposureChange < 2)
                {
                    dlg.NumDummySpectra = 2 - SpectraTakenSinceExposureChange;
                }
                dlg.ShowDialog();
                // anything taken?
                if (dlg.DialogResult == DialogResult.OK)
                {
                    return dlg.Spectrum;
                }
            }
            return null;
        }
    }
}
