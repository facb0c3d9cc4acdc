/*
 * Part of the main form that holds the acquisition helpers, spectrum post-processing tools, I/O
 * pin toggles and a reflection-based plugin host. takeSpectrumAndKeepIt may first run an
 * auto-exposure loop and then takes one measurement through StartSpectrum, ReadoutData and
 * ProcessData. InitPlugins finds plugin DLLs in the startup folder by file-name suffix and stores
 * each full path in a menu item's ToolTipText. The click handlers load that path and create the
 * first non-abstract Form subclass that has the required property. The open evaluation and
 * measurement plugin forms and their PropertyInfo fields are shared state; the Update methods use
 * them to push the selected spectrum, user data, data set and spectrometer into a plugin, and
 * close the plugin if a push fails.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using RgbDriverKit;
using SpectrumKit;

namespace Waves
{
    public partial class MainForm : Form
{
        /// <summary>
        /// Take a single spectrum and store it in the DataSet, which contains the collection of all spectra.
        /// I.e. the returning spectrum is already part of the collection.
        /// </summary>
        private Spectrum takeSpectrumAndKeepIt(object sender, TakeSpectrumEventArgs e)
        {
            // Both preconditions are checked before anything changes. A running acquisition or a
            // missing driver throws straight to the caller, and the status text is left untouched.
            if (AcquInProgress) throw new Exception("Spectrum timer is already running");
            if (AcquState == AcquisitionState.NoDriver) throw new Exception("Spectrometer not initialized");

            // update sensitivity calibration
            if (e.ApplyUseSensitivityCorrection)
            {
                // Asking for sensitivity correction on a device that is not a
                // CalibratedSpectrometer, or that reports CanUseSensitivityCalibration false,
                // throws before the toolbar state changes. Turning correction off needs no device
                // check.
                if (e.UseSensitivityCorrection)
                {
                    if ((!(Spectr is CalibratedSpectrometer) || !(Spectr as CalibratedSpectrometer).CanUseSensitivityCalibration))
                        throw new InvalidOperationException("This device does not support sensitivity calibration.");
                }
                // The toolbar button's Checked state mirrors the requested mode.
                // toolStrip1.Update() repaints it at once, because the waits below block the UI
                // thread with Thread.Sleep.
                CalibrMeasToolStripButton.Checked = e.UseSensitivityCorrection;
                toolStrip1.Update();
            }
            // A positive e.Averaging is used as given. Zero or a negative value keeps the device's
            // current averaging, except that -2 is replaced after auto exposure by
            // TotalTimeAveraging.
            int avg;
            if (e.Averaging > 0)
                avg = e.Averaging;
            else
                avg = Spectr.Averaging;
            // Auto-exposure shots are taken with averaging 1, and the chosen averaging is applied
            // only just before the final measurement.
            UpdateAveraging(1);

            Spectrum result;
            DateTime startTime;
            // Each auto-exposure shot gets this fixed 5 s limit. The final measurement gets a
            // timeout computed from exposure time and averaging.
            TimeSpan timeout = TimeSpan.FromSeconds(5);
            // loopCounter is read again after the final measurement: if it equals 30, the search
            // never settled and the method throws.
            int loopCounter = 0;
            // The first TooDark or SignalTooStrong result only sets this flag. A second one of
            // either kind throws, so the search tolerates one out-of-range result.
            bool loopFinished = false;

            try
            {
                if (e.AutoExposureMaxTime > 0)
                {
                    StatusDisplay = "Auto exposure";
                    int stableCounter = 0;
                    float autoExposureMaxTime = e.AutoExposureMaxTime;
                    // In -2 mode, each search exposure is capped at 4 s, while the full
                    // AutoExposureMaxTime is later spent through averaging. Example: a limit of 10
                    // s searches with exposures of at most 4 s, then averages to fill 10 s.
                    if (e.Averaging == -2 && autoExposureMaxTime > 4)
                        autoExposureMaxTime = 4;
                    // auto exposure
                    do
                    {
                        StartSpectrum(false);
                        // The wait ends once a spectrum is available or the status is anything
                        // other than Idle or ExposeInProgress. Polling every 50 ms means the 5 s
                        // limit is checked with at most that delay.
                        startTime = DateTime.Now;
                        // A spectrum that is available, or any status other than Idle or ExposeInProgress, ends the wait. Each
                        // auto-exposure shot gets at most the 5-second timeout.
                        while ((Spectr.Status == SpectrometerStatus.Idle && Spectr.AvailableSpectra == 0) ||
                            Spectr.Status == SpectrometerStatus.ExposeInProgress)
                        {
                            Thread.Sleep(50);
                            if ((DateTime.Now - startTime) > timeout)
                                throw new Exception("Timeout while waiting for exposure to be finished");
                        }

                        // Each shot is read out and passed through ProcessData before
                        // AutoExposureStep judges the signal. This happens for every search
                        // iteration, not just the final one.
                        result = ReadoutData();
                        ProcessData(result);
                        AutoExposureResults res = AutoExposureStep(autoExposureMaxTime, true);
                        // FailedBlind aborts at once. SignalOk counts toward stability, while
                        // ExposureTimeTooLong, SignalTooStrong and TooDark reset the count; any
                        // other result leaves the count as it is.
                        if (res == AutoExposureResults.FailedBlind) throw new Exception("Auto exposure not available");
                        else if (res == AutoExposureResults.SignalOk) stableCounter++;
                        else if (res == AutoExposureResults.ExposureTimeTooLong) stableCounter = 0;
                        else if (res == AutoExposureResults.SignalTooStrong)
                        {
                            if (loopFinished) throw new Exception("Too much light.");
                            loopFinished = true; stableCounter = 0;
                        }
                        else if (res == AutoExposureResults.TooDark)
                        {
                            if (loopFinished) throw new Exception("Not enough light.");
                            loopFinished = true; stableCounter = 0;
                        }
                        // Ten SignalOk results without an intervening reset end the search early.
                        // Otherwise the loop stops after 30 passes, and the measurement still runs
                        // before the unstable-signal exception.
                        if (stableCounter >= 10) break;
                        loopCounter++;
                    } while (loopCounter != 30);
                    if (e.Averaging == -2)
                    {
                        // The search has fixed the exposure time, so the -2 averaging is derived
                        // from the uncapped maximum time divided by that exposure.
                        avg = TotalTimeAveraging(e.AutoExposureMaxTime);
                    }
                }
               
                StatusDisplay = "Taking spectrum";
                UpdateAveraging(avg);
                StartSpectrum(false);
                startTime = DateTime.Now;
                // The limit is (ExposureTime + 2) × (Averaging + 1) seconds. Example: 0.5 s
                // exposure with averaging 10 gives 2.5 × 11 = 27.5 s.
                timeout = TimeSpan.FromSeconds((Spectr.ExposureTime + 2) * (Spectr.Averaging + 1)); // extra two seconds
                while ((Spectr.Status == SpectrometerStatus.Idle && Spectr.AvailableSpectra == 0) ||
                    Spectr.Status == SpectrometerStatus.ExposeInProgress)
                {
                    Thread.Sleep(50);
                    if ((DateTime.Now - startTime) > timeout)
                        throw new Exception("Timeout while waiting for exposure to be finished");
                }
                result = ReadoutData();
                ProcessData(result);
                // The returned spectrum is named from the event arguments. The dataSet flag is
                // cleared so the last list item is not treated as the current spectrum.
                result.Name = e.Name;
                dataSet.LastItemIsCurrentSpectrum = false;

                // This check comes after readout and processing, so a spectrum is still acquired
                // and processed even when the caller then gets an exception for an unstable auto
                // exposure.
                if (loopCounter == 30)
                    throw new Exception("Auto exposure failed due to unstable signal.");

                return result;
            }
            finally
            {
                    // Runs on success and on every exception above, so the status display never
                    // stays on "Auto exposure" or "Taking spectrum".
                    StatusDisplay = "Idle";
            }
        }

        /// <summary>
        /// Averaging that fills the total time at the current exposure time.
        /// </summary>
        private int TotalTimeAveraging(float totalTime)
        {
            // Adding 0.5 before the int cast rounds to the nearest count. Example: 10 s total at
            // 0.3 s exposure gives 33.33 + 0.5 = 33.83, so 33. The result is then clamped to at
            // least 1 and at most both MaxAveraging and 3000.
            int avg = (int)(totalTime / Spectr.ExposureTime + 0.5f);
            if (avg < 1) avg = 1;
            if (avg > Spectr.MaxAveraging) avg = Spectr.MaxAveraging;
            if(avg > 3000) avg = 3000;
            return avg;
        }

        /// <summary>
        /// Estimates a baseline for the selected spectrum and subtracts it. Nothing happens when no
        /// spectrum is selected.
        /// </summary>
        private void baselineCorrectionMainMenu_Click(object sender, EventArgs e)
        {
            if (dataSet.SelectedIndex < 0)
                return;
            Spectrum sp = dataSet.Items[dataSet.SelectedIndex];
            // The loops below use the selected spectrum's wavelength count, while baseLine is
            // built on dataSet.Lambdas, so both arrays are assumed to have the same length.
            int ccdSize = sp.Lambdas.Length;
            double[] workOnSpectr = sp.Value;

            // A clone is used for the estimate, so clipping during the iterations does not alter
            // the data until the final subtraction.
            double[] firstarr = (double[])sp.Value.Clone();
           
           double value_point;
            Spectrum baseLine = new Spectrum(dataSet.Lambdas);
            // Each of the 20 passes smooths the current working copy with ApplySmoothing(101) and
            // lowers every point that lies above the smoothed curve down to it. Peaks are worn
            // away pass by pass, and the last smoothed curve serves as the baseline.
            for (int i = 0; i < 20; i++)
            { 
                baseLine.Value = (double[])firstarr.Clone();
                baseLine.ApplySmoothing(101);
                for(int j=0;j<ccdSize;j++)
                {
                    value_point = baseLine.Value[j];
                    if (firstarr[j] > value_point)
                        firstarr[j] = value_point;
                }
            }

            // The baseline from the last pass is subtracted point by point from the array returned
            // by sp.Value.
            for(int j=0;j<ccdSize;j++)
            {
                workOnSpectr[j] = workOnSpectr[j] - baseLine.Value[j];
            }

            // Signals the change for the selected index so dependent views can react.
            dataSet.DoDataChanged(dataSet.SelectedIndex, true, false, false, true);
        }

        /// <summary>
        /// Each of the ten calls estimates a new baseline from the already corrected spectrum and
        /// subtracts it again, so the effect accumulates.
        /// </summary>
        private void xBaselineCorrectionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < 10; i++)
                baselineCorrectionMainMenu_Click(this, EventArgs.Empty); // run multiple times
        }
       
        private void togglePin0PulsedOutputToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Devices without I/O pins are silently ignored.
            if (Spectr.NumIOPins == 0)
                return; // no IO pins available
            try
            {
                // Toggles pin 0 between pulsed output and OutputOff based on its current
                // configuration. A false return from SetIOPinConfiguration means the device
                // refused that configuration, while driver exceptions are caught below.
                if (Spectr.GetIOPinConfiguration(0) == SpectrometerIOConfiguration.UseAsOutputWithPulse)
                {
                    if (!Spectr.SetIOPinConfiguration(0, SpectrometerIOConfiguration.OutputOff))
                    {
                        MessageBox.Show("The required I/O configuration is not supported by this spectrometer.", "Cannot toggle pulsed output for pin 0", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else 
                {
                    if (!Spectr.SetIOPinConfiguration(0, SpectrometerIOConfiguration.UseAsOutputWithPulse))
                    {
                        MessageBox.Show("The required I/O configuration is not supported by this spectrometer.", "Cannot toggle pulsed output for pin 0", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Cannot toggle pulsed output for pin 0", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

           
        }

private void toggleAllPinsMainMenu_Click(object sender, EventArgs e)
        {
            // Available only for devices with exactly five I/O pins. Pins 1 to 4 are switched
            // together and pin 0 is not touched.
            if (Spectr == null || Spectr.NumIOPins != 5)
            {
                MessageBox.Show("This feature is not available for this device.", "Device not supported", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                // state stays true only if every pin from 1 to 4 reports DigitalOutput. In that
                // case all four are written with false; otherwise all four are written with true.
                bool state = true;
                for (int i = 1; i < Spectr.NumIOPins; i++)
                    if (Spectr.GetIOPinConfiguration(i) != SpectrometerIOConfiguration.DigitalOutput)
                        state = false;
                for (int i = 1; i < Spectr.NumIOPins; i++)
                    Spectr.SetIOPin(i, !state);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Cannot toggle output for pins 1 to 4", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void peakShapeDiagramMainMenu_Click(object sender, EventArgs e)
        {
            // Only one peak-shape window exists at a time: the previous one is closed before a new
            // one is created on the same dataSet.
            if (peakShapeDiagram != null)
                peakShapeDiagram.Close();

            peakShapeDiagram = new PeakShapeDiagramForm();
            peakShapeDiagram.DataSet = dataSet;
            peakShapeDiagram.Owner = this;
            peakShapeDiagram.Show();
        }

        /// <summary>
        /// Rebuilds the three plugin menus from DLLs in the application's startup folder. The full
        /// path goes into each item's ToolTipText, which the click handlers use to load the file.
        /// </summary>
        void InitPlugins()
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(Application.StartupPath);
            customEvaluationMainMenu.DropDownItems.Clear();
            
            foreach (FileInfo file in dir.GetFiles("*Evaluation.dll"))
            {
                // 14 is the length of "Evaluation.dll", so "Color Evaluation.dll" becomes the menu
                // text "Color" after TrimEnd. The other two menus cut 15 for "Measurement.dll" and
                // 17 for "Configuration.dll".
                ToolStripItem item = customEvaluationMainMenu.DropDownItems.Add(file.Name.Substring(0, file.Name.Length - 14).TrimEnd());
                item.ToolTipText = file.FullName;
            }
            // An empty menu gets a single disabled placeholder, so it never appears empty and the
            // placeholder cannot trigger a load.
            if (customEvaluationMainMenu.DropDownItems.Count == 0)
            {
                ToolStripItem item = customEvaluationMainMenu.DropDownItems.Add("No Plugins Found");
                item.Enabled = false;
            }

            //Measurement plugins
            CustomMeasurementMainMenu.DropDownItems.Clear();
            foreach (FileInfo file in dir.GetFiles("*Measurement.dll"))
            {
                ToolStripItem item = CustomMeasurementMainMenu.DropDownItems.Add(file.Name.Substring(0, file.Name.Length - 15).TrimEnd());
                item.ToolTipText = file.FullName;
            }
            if (CustomMeasurementMainMenu.DropDownItems.Count == 0)
            {
                ToolStripItem item = CustomMeasurementMainMenu.DropDownItems.Add("No Plugins Found");
                item.Enabled = false;
            }

            //Configuration plugins
            customConfigurationMainMenu.DropDownItems.Clear();
            foreach (FileInfo file in dir.GetFiles("*Configuration.dll"))
            {
                ToolStripItem item = customConfigurationMainMenu.DropDownItems.Add(file.Name.Substring(0, file.Name.Length - 17).TrimEnd());
                item.ToolTipText = file.FullName;
            }
            if (customConfigurationMainMenu.DropDownItems.Count == 0)
            {
                ToolStripItem item = customConfigurationMainMenu.DropDownItems.Add("No Plugins Found");
                item.Enabled = false;
            }
        }

        /// <summary>
        /// Only one evaluation plugin is open at a time. The previous form is closed before the
        /// clicked assembly is loaded from the path kept in ToolTipText.
        /// </summary>
        private void customEvaluationMainMenu_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                if (evaluationPluginForm != null)
                    evaluationPluginForm.Close();

                Assembly assembly = Assembly.LoadFrom(e.ClickedItem.ToolTipText);
                foreach (Type type in assembly.GetTypes())
                {
                    // The first non-abstract Form subclass with a public Spectrum property of
                    // exactly type Spectrum is used. Form subclasses without that property are
                    // skipped, and the search continues.
                    if (type.IsSubclassOf(typeof(Form)) && !type.IsAbstract)
                    { // yeah we found the class to start
                        evaluationSpectrumProperty = type.GetProperty("Spectrum");
                        if (evaluationSpectrumProperty != null && evaluationSpectrumProperty.PropertyType == typeof(Spectrum))
                        {
                            evaluationUserDataProperty = type.GetProperty("UserData");
                            // A UserData property of any type other than byte[] is ignored by
                            // nulling the field, so the plugin then never receives user data.
                            if (evaluationUserDataProperty != null && evaluationUserDataProperty.PropertyType != typeof(byte[]))
                                evaluationUserDataProperty = null; // wrong property type
                            // The form is created through its parameterless constructor. User data
                            // is pushed before the selected spectrum, and both pushes go through
                            // the same fields used later when the selection or device changes.
                            evaluationPluginForm = type.InvokeMember(null,
                                BindingFlags.CreateInstance, null, null, null) as Form;
                            evaluationPluginForm.Owner = this;
                            evaluationPluginForm.Show();
                            UpdateCustomEvaluationUserData();
                            UpdateCustomEvaluationSpectrum();
                            return;
                        }
                    }
                }
                // No suitable class was found, so the shared fields are cleared and the Update
                // methods then do nothing.
                evaluationPluginForm = null;
                evaluationSpectrumProperty = null;
                MessageBox.Show("No suitable class found in plugin.", "Cannot open evaluation plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                evaluationPluginForm = null;
                evaluationSpectrumProperty = null;
                MessageBox.Show(ex.Message, "Cannot open plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Works like the evaluation loader, but the form must expose a Spectrometer property of
        /// exactly type Spectrometer. An optional DataSet property is honoured only when its type
        /// is SpectraSet.
        /// </summary>
        private void CustomMeasurementMainMenu_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                if (measurementPluginForm != null)
                    measurementPluginForm.Close();

                Assembly assembly = Assembly.LoadFrom(e.ClickedItem.ToolTipText);

                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsSubclassOf(typeof(Form)) && !type.IsAbstract)
                    { // yeah we found the class to start
                        measurementSpectrometerProperty = type.GetProperty("Spectrometer");
                        if (measurementSpectrometerProperty != null && measurementSpectrometerProperty.PropertyType == typeof(Spectrometer))
                        {
                            measurementDataSetProperty = type.GetProperty("DataSet");
                            if (measurementDataSetProperty != null && measurementDataSetProperty.PropertyType != typeof(SpectraSet))
                                measurementDataSetProperty = null; // wrong property type
                            measurementPluginForm = type.InvokeMember(null,
                                BindingFlags.CreateInstance, null, null, null) as Form;
                            measurementPluginForm.Owner = this;
                            measurementPluginForm.Show();
                            // The data set is pushed before the spectrometer. Either push closes
                            // the plugin again if its property setter throws.
                            UpdateCustomMeasurementDataSet();
                            UpdateCustomMeasurementSpectrometer();
                            return;
                        }
                    }
                }
                measurementPluginForm = null;
                measurementSpectrometerProperty = null;
                measurementDataSetProperty = null;
                MessageBox.Show("No suitable class found in plugin.", "Cannot open measurement plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                measurementPluginForm = null;
                measurementSpectrometerProperty = null;
                measurementDataSetProperty = null;
                MessageBox.Show(ex.Message, "Cannot open plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Configuration plugins are modal and not kept in a field. The spectrometer, and the data
        /// set when a matching property exists, are injected before ShowDialog.
        /// </summary>
        private void customConfigurationMainMenu_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(e.ClickedItem.ToolTipText);
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsSubclassOf(typeof(Form)) && !type.IsAbstract)
                    { // yeah we found the class to start
                        PropertyInfo spectrometerProperty = type.GetProperty("Spectrometer");
                        if (spectrometerProperty != null && spectrometerProperty.PropertyType == typeof(Spectrometer))
                        {
                            Form form = type.InvokeMember(null,
                                BindingFlags.CreateInstance, null, null, null) as Form;
                            spectrometerProperty.SetValue(form, Spectr, null);
                            PropertyInfo dataSetProperty = type.GetProperty("DataSet");
                            if (dataSetProperty != null && dataSetProperty.PropertyType == typeof(SpectraSet))
                            {
                                dataSetProperty.SetValue(form, dataSet, null);
                            }
                            form.ShowDialog();
                            // When the dialog has closed the device, the form drops its
                            // spectrometer and calls DriverChanged so the rest of the UI follows.
                            if (!Spectr.IsOpen)
                            {
                                Spectr = null;
                                DriverChanged();
                            }
                            return;
                        }
                    }
                }
                MessageBox.Show("No suitable class found in plugin.", "Cannot open configuration plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Cannot open plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// As an assembly-resolve handler, it answers requests for four shared libraries with the
        /// copy already loaded in the current AppDomain, matched by simple name only. Plugins
        /// therefore use the host's types, which the exact PropertyType comparisons rely on.
        /// </summary>
        private Assembly PluginAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);
            if (assemblyName.Name == "RgbDriverKit" || assemblyName.Name == "SpectrumKit" ||
                assemblyName.Name == "ScienceKit" || assemblyName.Name == "DeviceSupport")
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly assembly in assemblies)
                {
                    AssemblyName an = assembly.GetName();
                    if (an.Name == assemblyName.Name)
                        return assembly;
                }
            }
            // Any other name, or a listed one not loaded yet, returns null, so normal resolution
            // failure applies.
            return null;
        }

        /// <summary>
        /// Sends the selected spectrum to an open evaluation plugin, or null when nothing is
        /// selected. It does nothing when no plugin is open or no Spectrum property was found.
        /// </summary>
        private void UpdateCustomEvaluationSpectrum()
        {
            if (evaluationPluginForm != null && evaluationSpectrumProperty != null)
            {
                try
                {
                    if (dataSet.SelectedIndex < 0)
                        evaluationSpectrumProperty.SetValue(evaluationPluginForm, null, null);
                    else
                        evaluationSpectrumProperty.SetValue(evaluationPluginForm, dataSet.Items[dataSet.SelectedIndex], null);
                }
                catch (Exception ex)
                {
                    // A throwing setter closes the plugin and clears evaluationPluginForm, so
                    // later updates skip it instead of failing repeatedly.
                    MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + "Closing plugin now.", "Cannot update data in plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    evaluationPluginForm.Close();
                    evaluationPluginForm = null;
                }
            }
        }
        private void UpdateCustomEvaluationUserData()
        {
            if (evaluationPluginForm != null && evaluationUserDataProperty != null)
            {
                try
                {
                    // Only a CalibratedSpectrometer has UserData; any other device, including
                    // none, makes the plugin receive null.
                    if (Spectr is CalibratedSpectrometer)
                        evaluationUserDataProperty.SetValue(evaluationPluginForm, (Spectr as CalibratedSpectrometer).UserData, null);
                    else
                        evaluationUserDataProperty.SetValue(evaluationPluginForm, null, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + "Closing plugin now.", "Cannot update data in plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    evaluationPluginForm.Close();
                    evaluationPluginForm = null;
                }
            }
        }
        /// <summary>
        /// Gives an open measurement plugin the same dataSet instance the form works on. It does
        /// nothing when no DataSet property was accepted.
        /// </summary>
        private void UpdateCustomMeasurementDataSet()
        {
            if (measurementPluginForm != null && measurementDataSetProperty != null)
            {
                try
                {
                    measurementDataSetProperty.SetValue(measurementPluginForm, dataSet, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + "Closing plugin now.", "Cannot update data in plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    measurementPluginForm.Close();
                    measurementPluginForm = null;
                }
            }
        }
        /// <summary>
        /// Pushes the current Spectr, which may be null, into an open measurement plugin. A failure
        /// closes the plugin the same way as the other update methods.
        /// </summary>
        private void UpdateCustomMeasurementSpectrometer()
        {
            if (measurementPluginForm != null && measurementSpectrometerProperty != null)
            {
                try
                {
                    measurementSpectrometerProperty.SetValue(measurementPluginForm, Spectr, null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + "Closing plugin now.", "Cannot update data in plugin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    measurementPluginForm.Close();
                    measurementPluginForm = null;
                }
            }
        }

        private void fileImportLogMainMenu_Click(object sender, EventArgs e)
        {
            // Shows the text dataSet collected while loading files.
            MessageBox.Show(dataSet.LoadFileLog, "File Import Log", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // Temporal noise measurement
        private void measureTemporalNoiseMainMenu_Click(object sender, EventArgs e)
        {
            // Takes 100 single exposures with StartExposure and keeps, per pixel, a float sum and
            // sum of squares for the mean and standard deviation. A timeout exception is not
            // caught here.
            int pixCount = Spectr.PixelCount;
            float[] sum = new float[pixCount];
            float[] squareSum = new float[pixCount];
            for (int i=0; i<100; i++)
            {
                Spectr.StartExposure();
                DateTime startTime = DateTime.Now;
                while ((Spectr.Status == SpectrometerStatus.Idle && Spectr.AvailableSpectra == 0) ||
                    Spectr.Status == SpectrometerStatus.ExposeInProgress)
                {
                    Thread.Sleep(10);
                    // Each exposure may take ExposureTime + 1 seconds before the wait gives up,
                    // checked every 10 ms.
                    if ((DateTime.Now - startTime) > TimeSpan.FromSeconds(Spectr.ExposureTime + 1))
                        throw new Exception("Timeout while waiting for exposure to be finished");
                }

                float[] dataArray = Spectr.GetSpectrum();
                for (int j = 0; j < pixCount; j++)
                {
                    sum[j] += dataArray[j];
                    squareSum[j] += dataArray[j] * dataArray[j];
                }
            }
            float[] stdDeviation = new float[pixCount];
            float[] average = new float[pixCount];
            for (int i = 0; i < pixCount; i++)
            {
                // Both statistics use the fixed sample count of 100, which must match the loop
                // above.
                average[i] = sum[i] / 100;
                stdDeviation[i] = StdDev(squareSum[i], sum[i], 100);
            }
            // When the pixel count and currentDeviceLambdas differ in length,
            // WavelengthCalibrationChanged(true) is called before those lambdas are used to build
            // the two result spectra.
            if (average.Length != currentDeviceLambdas.Length)
                WavelengthCalibrationChanged(true);
            Spectrum sp = new Spectrum(currentDeviceLambdas);
            for (int i = 0; i < average.Length; i++)
                sp.Value[i] = average[i];
            sp.Date = DateTime.Now;
            sp.Name = "Average value";
            sp.ExposureTime = Spectr.ExposureTime;
            sp.Averaging = Spectr.Averaging;

            // Two spectra are added in order, the per-pixel mean and then the per-pixel standard
            // deviation. Both carry the device's current exposure time and averaging.
            AddSpectrumToList(sp, currentDeviceLambdas);

            sp = new Spectrum(currentDeviceLambdas);
            for (int i = 0; i < stdDeviation.Length; i++)
                sp.Value[i] = stdDeviation[i];
            sp.Date = DateTime.Now;
            sp.Name = "Standard deviation";
            sp.ExposureTime = Spectr.ExposureTime;
            sp.Averaging = Spectr.Averaging;

            AddSpectrumToList(sp, currentDeviceLambdas);
        }

        /// <summary>
        /// Sample standard deviation from running sums: sqrt((Σx² − (Σx)²/n) / (n − 1)). Example:
        /// values 1, 2, 3 give Σ = 6, Σx² = 14, 14 − 36/3 = 2, 2/2 = 1, result 1.
        /// </summary>
        private float StdDev(float SquareSum, float Sum, int n)
        {
            // With n of 1 or less, no spread can be computed, so 0 is returned. A slightly
            // negative numerator from float cancellation is also clamped to 0 instead of producing
            // NaN.
            if (n > 1)
            {
                double nominator = (SquareSum - ((Sum * Sum) / n)) / (n - 1);
                if (nominator < 0) // Rounding errors due to float and int usage
                    return 0;
                return (float)Math.Sqrt((SquareSum - ((Sum * Sum) / n)) / (n - 1));
            }
            return 0;
        }

        private void LoadUserDataMainMenu_Click(object sender, EventArgs e)
        {
            // Loading user data only applies to a CalibratedSpectrometer; other devices make the
            // menu item do nothing.
            if (!(Spectr is CalibratedSpectrometer))
                return;

            // work out a name
            string defaultFileName = "UserData_" + Spectr.ModelName;
            // The serial number is appended to the suggested file name only if it is non-empty and
            // contains no character invalid in file names.
            if (!String.IsNullOrEmpty(Spectr.SerialNo) && Spectr.SerialNo.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                defaultFileName += "_sn" + Spectr.SerialNo;

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "Load user data from file";
                ofd.Filter = "Binary data files|*.bin|All files|*.*";
                ofd.DefaultExt = "bin";
                ofd.FileName = defaultFileName + ".bin";

                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // The file's bytes replace the device's UserData and are then saved with
                    // SaveUserCalibration. A read or save error only shows a message.
                    try
                    {
                        (Spectr as CalibratedSpectrometer).UserData = File.ReadAllBytes(ofd.FileName);
                        (Spectr as CalibratedSpectrometer).SaveUserCalibration();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Cannot load user data file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // Runs whether the dialog was confirmed or cancelled, so an open evaluation plugin
                // always sees the device's current user data.
                UpdateCustomEvaluationUserData();
            }
        }

        private void SaveUserDataMainMenu_Click(object sender, EventArgs e)
        {
            if (!(Spectr is CalibratedSpectrometer))
                return;

            // Nothing is written when the device holds no user data; the user gets an error
            // message instead.
            if ((Spectr as CalibratedSpectrometer).UserData == null)
            {
                MessageBox.Show("No user data is currently stored on the device.", "Cannot save user data to file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // work out a name
            string defaultFileName = "UserData_" + Spectr.ModelName;
            // Builds the same default name as the load handler, so a saved file is offered again
            // when loading on the same device.
            if (!String.IsNullOrEmpty(Spectr.SerialNo) && Spectr.SerialNo.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                defaultFileName += "_sn" + Spectr.SerialNo;

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Save user data to file";
                sfd.Filter = "Binary data files|*.bin|All files|*.*";
                sfd.DefaultExt = "bin";
                sfd.FileName = defaultFileName + ".bin";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        File.WriteAllBytes(sfd.FileName, (Spectr as CalibratedSpectrometer).UserData);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Cannot save user data file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Only one light-source window is kept. It receives the spectrometer at the moment it is
        /// opened.
        /// </summary>
        private void customLightSourceControlMainMenu_Click(object sender, EventArgs e)
        {
            if (customLightSourceControl != null)
                customLightSourceControl.Close();

            customLightSourceControl = new CustomLightSourceControl();
            customLightSourceControl.Owner = this;
            customLightSourceControl.Spectr = Spectr;
            customLightSourceControl.Show();
        }

        private void binningParametersMainMenu_Click(object sender, EventArgs e)
        {
            // Binning is offered only for RgbSpectrometer devices.
            if (!(Spectr is RgbSpectrometer))
                return;

            int modelID;
            // The ModelID after its first two characters is parsed as a number. If parsing fails,
            // modelID stays 0 and the dialog is still shown; only the two listed numbers are
            // refused.
            int.TryParse((Spectr as CalibratedSpectrometer).ModelID.Substring(2), out modelID);
            if (modelID == 8201 || modelID == 8202)
            {
                MessageBox.Show("The binning feature is not available for Avantes spectrometers.", "Binning not available", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (BinningParametersForm bpf = new BinningParametersForm(Spectr as RgbSpectrometer))
            {
                bpf.ShowDialog();
                if (bpf.DialogResult == DialogResult.OK)
                {
                    // get new calibration
                    DriverChanged();
                }
            }
        }

        private void testMeasurementToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Adds the point-by-point mean of the checked spectra, or of all spectra when the sender
        /// is AddAverageAllMainMenu.
        /// </summary>
        private void AddAverageMainMenu_Click(object sender, EventArgs e)
        {
            if (dataSet.Count == 0)
            {
                MessageBox.Show("The list of spectra is empty.", "Cannot add average spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            float exposureTime = 0;
            int averaging = 0;
            float ccdLoadLevel = 0f;
            // -2 is a sentinel for "no unit seen yet". The first included spectrum's unit is
            // adopted, and any later mismatch turns the unit into Arbitrary.
            IntensityUnits unit = (IntensityUnits)(-2);
            float temperature = 0f;
            int count = 0;
            for (int i = 0; i < dataSet.Count; i++)
            {
                if (dataSet.Checked[i] || (sender == AddAverageAllMainMenu))
                {
                    count++;
                    // Exposure time and averaging are summed and later divided by count. Averaging
                    // uses integer division, so 10 and 15 give 25 / 2 = 12.
                    exposureTime += dataSet.Items[i].ExposureTime;
                    averaging += dataSet.Items[i].Averaging;
                    // Once a temperature of -274 or below (unknown) is seen, the total becomes NaN
                    // and the average gets the unknown temperature -300.
                    if (dataSet.Items[i].Temperature > -274)
                        temperature += dataSet.Items[i].Temperature;
                    else
                        temperature = float.NaN;
                    // The result gets the highest CCD load level of the included spectra, not
                    // their mean.
                    if (dataSet.Items[i].CCDLoadLevel > ccdLoadLevel)
                        ccdLoadLevel = dataSet.Items[i].CCDLoadLevel;
                    if (unit == (IntensityUnits)(-2))
                        unit = dataSet.Items[i].IntensityUnit;
                    if (unit != dataSet.Items[i].IntensityUnit)
                        unit = IntensityUnits.Arbitrary; // mixed physical units
                }
            }
            if (count == 0)
            {
                MessageBox.Show("No spectra are selected. Please set a checkmark next to all spectra that you would like to average over.", "Cannot add average spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Spectrum newSpectr = new Spectrum(dataSet.Lambdas);
            // The loop runs over dataSet.Lambdas, so every included spectrum's Value must have at
            // least that many points.
            for (int i = 0; i < dataSet.Lambdas.Length; i++)
            {
                for (int j = 0; j < dataSet.Count; j++)
                {
                    if (dataSet.Checked[j] || (sender == AddAverageAllMainMenu))
                        newSpectr.Value[i] += dataSet.Items[j].Value[i];
                }
                // Each wavelength's sum is divided by the number of included spectra counted in
                // the first pass. The same inclusion test is used in both loops, so the counts
                // agree.
                newSpectr.Value[i] /= count;
            }
            newSpectr.Name = "Average of " + count + " spectra";
            newSpectr.Date = DateTime.Now;
            newSpectr.ExposureTime = exposureTime / count;
            newSpectr.Averaging = averaging / count;
            newSpectr.Temperature = float.IsNaN(temperature) ? -300f : temperature / count;
            newSpectr.CCDLoadLevel = ccdLoadLevel;
            newSpectr.IntensityUnit = unit;
            newSpectr.DiagrColor = System.Drawing.Color.Black;
            AddSpectrumToList(newSpectr, dataSet.Lambdas);
            // The new average is not treated as the current spectrum.
            dataSet.LastItemIsCurrentSpectrum = false;
        }

        private void robotControlMainMenu_Click(object sender, EventArgs e)
        {

        }

        private void fastSpectrumSeriesMainMenu_Click(object sender, EventArgs e)
        {
            using (FastSpectrumSeriesForm fsform = new FastSpectrumSeriesForm())
            {
                // The series sets its own exposure time, so the previous value is restored
                // afterwards.
                float oldExpTime = Spectr.ExposureTime;
                // The cast yields null when the device is not a ThreadedCalibratedSpectrometer.
                // The form also gets the dataSet and a handler that reads the buffered spectra.
                fsform.Spectrometer = Spectr as ThreadedCalibratedSpectrometer;
                fsform.DataSet = dataSet;
                fsform.ReadAllSpectra += new EventHandler(fastSpectrumSeries_ReadAllSpectra);
                fsform.ShowDialog();
                // Runs after the modal dialog closes, restoring the exposure time saved before the
                // series.
                UpdateExpTime(oldExpTime);
            }
        }
        void fastSpectrumSeries_ReadAllSpectra(object sender, EventArgs e)
        {
            // Events on dataSet are suspended while the device buffer is drained. The finally
            // block turns them back on even if a readout fails.
            dataSet.SuspendEvents = true;
            try
            {
                int i = 1;
                // Reads until the device reports no more available spectra, naming them "Spectrum
                // 1", "Spectrum 2" and so on in readout order before ProcessData handles each one.
                while (Spectr.AvailableSpectra > 0)
                {
                    Spectrum sp = ReadoutData();
                    sp.Name = "Spectrum " + i;
                    i++;
                    ProcessData(sp);
                }
            }
            finally
            {
                dataSet.SuspendEvents = false;
            }
        }

        private void temperatureControlMainMenu_Click(object sender, EventArgs e)
        {
            using (TemperatureControlForm frm = new TemperatureControlForm())
            {
                // The temperature dialog is modal and gets the current spectrometer, which may be
                // null.
                frm.Spectrometer = Spectr;
                frm.ShowDialog();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's component container only on an explicit dispose, then lets
            // the base Form release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
