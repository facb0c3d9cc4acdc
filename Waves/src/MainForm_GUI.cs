/*
 * Keeps the main form's menus, toolbar buttons and open tool windows in step with the spectrum
 * list, and runs the dialogs that open, add and save spectrum files. The data set's change events
 * drive the form. dataSet_SomethingChanged enables commands according to the item count and
 * refreshes every visible tool window. The selection and check handlers refresh only the views
 * tied to those states. Each file command seeds its dialog from the last used filename in the
 * application settings and hands the chosen path to the data set. Any exception from that call is
 * shown in a message box instead of propagating.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Linq;
using System.IO;

using Waves.Properties;
using ScienceKit.Numbers;
using ScienceKit.Display;
using ScienceKit;
using SpectrumKit;
using DeviceSupport;

using RgbDriverKit;

namespace Waves
{
    /// <summary>
    /// Application main form.
    /// GUI (eventhandlers for GUI components, etc.)
    /// </summary>
    public partial class MainForm : System.Windows.Forms.Form
    {
        #region Application events

        /// <summary>
        /// called whenever data has changed
        /// </summary>
        private void dataSet_SomethingChanged(object sender, System.EventArgs e)
        {
            // The keep command is enabled only while the data set reports that its last item is
            // the live current spectrum.
            this.keepSpectrumMainMenu.Enabled = dataSet.LastItemIsCurrentSpectrum;

            // haveCurSpectrum is true for any non-empty list. Commands that need two spectra test
            // Count > 1 directly instead.
            bool haveCurSpectrum = dataSet.Count > 0;

            // spectrum menu
            this.clearAllMainMenu.Enabled = haveCurSpectrum;
            this.saveAllSpectraMainMenu.Enabled = haveCurSpectrum;
            this.saveAllSpectraAsMainMenu.Enabled = haveCurSpectrum;
            this.justSaveButton.Enabled = haveCurSpectrum;
            this.saveAsButton.Enabled = haveCurSpectrum;
            // Saving one selected spectrum on its own is offered only from two items upward, while
            // the save-all commands already work with a single item.
            saveSingleSpectrumMainMenu.Enabled = dataSet.Count > 1;
            this.addSpectrumFileMainMenu.Enabled = haveCurSpectrum;
            this.fitBlackBodySpectrumMainMenu.Enabled = haveCurSpectrum;

            // file saving menu
            if (dataSet.Count > 1)
            {
                // Captions follow the item count. For example, three items give "Save Spectra" and
                // "Save Spectra as...", and one item gives "Save Spectrum" and "Save Spectrum
                // as...".
                saveAllSpectraMainMenu.Text = "Save Spectra";
            }
            else
            {
                saveAllSpectraMainMenu.Text = "Save Spectrum";
            }
            // The "as..." caption is built from the plain one, so the two always agree in number.
            saveAllSpectraAsMainMenu.Text = saveAllSpectraMainMenu.Text + " as...";

            // The toolbar tooltips copy the menu captions, so they must be set after the captions
            // above.
            justSaveButton.ToolTipText = saveAllSpectraMainMenu.Text;
            saveAsButton.ToolTipText = saveAllSpectraAsMainMenu.Text;

            // Display menu
	        printMainMenu.Enabled = haveCurSpectrum;
	        exportPeaksToolStripMenuItem.Enabled = haveCurSpectrum;
    		exportDiagramToolStripMenuItem.Enabled = haveCurSpectrum;

            // Evaluate menu
            adjustOffsetMainMenu.Enabled = haveCurSpectrum;
            adjustOffsetForAllSpectraToolStripMenuItem.Enabled = haveCurSpectrum;
            differentiateMainMenu.Enabled = haveCurSpectrum;
            normalizeMainMenu.Enabled = haveCurSpectrum;
            normalizeAllByValueMainMenu.Enabled = haveCurSpectrum;
            normalizeAllSpectraToolStripMenuItem.Enabled = haveCurSpectrum;
            applySmoothingMainMenu.Enabled = haveCurSpectrum;
            adjustWavelengthsMainMenu.Enabled = haveCurSpectrum;
            // Spectrum arithmetic needs at least two operands, so this command uses Count > 1
            // rather than haveCurSpectrum.
            arithmeticsMainMenu.Enabled = dataSet.Count > 1;
            AddAverageMainMenu.Enabled = haveCurSpectrum;
            duplicateMainMenu.Enabled = haveCurSpectrum;
            correctBaselineToolStripMenuItem.Enabled = haveCurSpectrum;
            NewWavelengthScaleMainMenu.Enabled = haveCurSpectrum;
            // Wavelength calibration also requires the acquisition state to be Idle, so it is
            // disabled during a measurement even when spectra exist.
            calibrateWavelengthsMainMenu.Enabled = haveCurSpectrum && AcquState == AcquisitionState.Idle;

            // Each tool window is refreshed only if it has been created and is currently visible.
            // A window that was never opened stays null and is skipped.
            if (displayFWHM != null && displayFWHM.Visible)
            {
                displayFWHM.UpdateDisplay();
            }

            if (peakShapeDiagram != null && peakShapeDiagram.Visible)
            {
                peakShapeDiagram.UpdateDisplay();
            }

            if (peakHeightTool != null && peakHeightTool.Visible)
            {
                peakHeightTool.UpdateDisplay();
            }

            if (colorimetryDetails != null && colorimetryDetails.Visible)
            {
                colorimetryDetails.UpdateDisplay();
            }

            if (displayHistory != null && displayHistory.Visible)
            {
                displayHistory.UpdateDisplay();
            }

            if (histogramForm != null && histogramForm.Visible)
            {
                histogramForm.UpdateDisplay();
            }

            // for measurement plugins
            UpdateCustomEvaluationSpectrum();
        }

        /// <summary>
        /// Runs when a different item becomes the selected one. It refreshes the same visible tool
        /// windows and plugin spectrum as a data change, but leaves menu enabling alone.
        /// </summary>
        private void dataSet_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (displayFWHM != null && displayFWHM.Visible)
            {
                displayFWHM.UpdateDisplay();
            }

            if (peakShapeDiagram != null && peakShapeDiagram.Visible)
            {
                peakShapeDiagram.UpdateDisplay();
            }

            if (peakHeightTool != null && peakHeightTool.Visible)
            {
                peakHeightTool.UpdateDisplay();
            }

            if (colorimetryDetails != null && colorimetryDetails.Visible)
            {
                colorimetryDetails.UpdateDisplay();
            }

            if (displayHistory != null && displayHistory.Visible)
            {
                displayHistory.UpdateDisplay();
            }

            if (histogramForm != null && histogramForm.Visible)
            {
                histogramForm.UpdateDisplay();
            }

            // for measurement plugins
            UpdateCustomEvaluationSpectrum();
        }

        /// <summary>
        /// A change in the selection refreshes only the history view, and only if that view exists
        /// and is visible.
        /// </summary>
        private void dataSet_SelectionChanged(object sender, System.EventArgs e)
        {
            if (displayHistory != null && displayHistory.Visible)
            {
                displayHistory.UpdateDisplay();
            }
        }

        /// <summary>
        /// A change in the checked items likewise refreshes only the visible history view.
        /// </summary>
        private void dataSet_CheckedChanged(object sender, System.EventArgs e)
        {
            if (displayHistory != null && displayHistory.Visible)
            {
                displayHistory.UpdateDisplay();
            }
        }

        private void dataSet_ModifiedChanged(object sender, System.EventArgs e)
        {
            // update the window title to show the unsaved flag
            UpdateWindowTitle();
        }

        /// <summary>
        /// set window title, considering the dataSet filename and the unsaved flag
        /// </summary>
        private void UpdateWindowTitle()
        {
            // The title is WindowTitle, then "  -  " and the filename when one is set, then "
            // (modified)" when unsaved changes exist. For example, an unsaved list with no file
            // shows WindowTitle followed by "  (modified)".
            this.Text = WindowTitle
                + (dataSet.Filename == "" ? "" : "  -  " + dataSet.Filename)
                + (dataSet.Modified ? "  (modified)" : "");
        }

        /// <summary>
        /// update the peak finding parameters from the settings
        /// </summary>
        private void UpdatePeakFinderParameters(object sender, EventArgs e)
        {
            // Each settings value is cast to double and copied into the SpectrumSettings peak
            // parameters before peaks are detected again below.
            SpectrumSettings.PeakAbsThreshold = (double)Properties.Settings.Default.PeakAbsThreshold;
            SpectrumSettings.PeakRelThreshold = (double)Properties.Settings.Default.PeakRelThreshold;
            SpectrumSettings.PeakPosThreshold = (double)Properties.Settings.Default.PeakPosThreshold;
            SpectrumSettings.PeakWidthHeight = (double)Properties.Settings.Default.PeakWidthHeight;

            // re-detect peaks with new parameter settings
            dataSet.DoDataChanged(-1, true, false, false, dataSet.Modified);
        }

        #endregion

        #region FileEvents

        /// <summary>
        /// load spectrum file
        /// </summary>
        private void openSpectrumMainMenu_Click(object sender, System.EventArgs e)
        {
            // ask user to save data if unsaved data are present
            if (AskSaveModifiedData())
            {
                // AskSaveModifiedData returns true when the user cancels, or when a requested save
                // left the data still marked modified. The open is then abandoned and the current
                // list is kept.
                return;
            }

            // The using block disposes the dialog whether a file was chosen or the dialog was
            // dismissed.
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "Open spectrum";
                ofd.Filter = "Spectrum data files|*.spz;*.spc|All files|*.*";
                ofd.DefaultExt = "spz";

                // Seeding the dialog from LastFilename may throw, for example when the setting
                // holds characters that are not allowed in a path. The empty catch then leaves the
                // dialog at its defaults.
                try
                {
                    ofd.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastFilename);
                    ofd.FileName = Path.GetFileName(Properties.Settings.Default.LastFilename);
                }
                catch
                {
                }
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // OpenSpectrumUI does the loading and reports its own errors.
                    OpenSpectrumUI(ofd.FileName);
                }
            }
        }

        /// <summary>
        /// load spectra from SPZ- or SPC-file
        /// </summary>
        private void OpenSpectrumUI(string filename)
        {
            // The cursor is reset after the try/catch, so it returns to normal whether loading
            // succeeds or fails.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // If LoadSet throws, the title and the recent-file list are not updated and only
                // the error box appears.
                dataSet.LoadSet(filename);

                // update window title
                UpdateWindowTitle();

                // add to recent files if open was successful
                AddRecentFile(filename);
            }
            catch (Exception ex)
            {
                // The exception message becomes the box text, so the user sees the reason reported
                // by LoadSet.
                MessageBox.Show(ex.Message, "Can't open spectrum file", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// load spectrum file and add to list
        /// </summary>
        private void addSpectrumFileMainMenu_Click(object sender, System.EventArgs e)
        {
            // Adding keeps the current list, so unlike opening it does not first ask to save
            // modified data.
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "Add spectrum file";
                ofd.Filter = "Spectrum data files|*.spz;*.spc|All files|*.*";
                ofd.DefaultExt = "spz";

                try
                {
                    ofd.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastFilename);
                    ofd.FileName = Path.GetFileName(Properties.Settings.Default.LastFilename);
                }
                catch
                {
                }
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    try
                    {
                        // The file is read into a separate set first, so its spectra can be
                        // resampled before they join the current list.
                        SpectraSet set = new SpectraSet();
                        set.LoadSet(ofd.FileName);

                        // leave if no spectra were found in file
                        if (set.Count == 0)
                        {
                            // Throwing here sends an empty file to the same error box as a read
                            // failure, and nothing is added.
                            throw (new Exception("No spectra found in file."));
                        }

                        // get current data set lambda scale
                        double[] SetLambda = dataSet.Lambdas.Lambda;
                        int PixelCnt = SetLambda.Length;

                        // recalculate the spectra in the loaded file
                        // to match the measurement wavelength scale
                        for (int iCnt = 0; iCnt < set.Count; iCnt++)
                        {

                            // each spectrum in file
                            Spectrum oldSpec = set.Items[iCnt];

                            // the new spectrum to add to the data set
                            Spectrum newSpec = new Spectrum(dataSet.Lambdas);
                            // Only these metadata fields are copied. The intensity values are
                            // recomputed in the loop below.
                            newSpec.Name = oldSpec.Name;
                            newSpec.Date = oldSpec.Date;
                            newSpec.ExposureTime = oldSpec.ExposureTime;
                            newSpec.Averaging = oldSpec.Averaging;
                            newSpec.IntensityUnit = oldSpec.IntensityUnit;
                            newSpec.CCDLoadLevel = oldSpec.CCDLoadLevel;
                            newSpec.Temperature = oldSpec.Temperature;
                            newSpec.DiagrColor = oldSpec.DiagrColor;

                            // calculate new spectrum to fit new wavelength scale
                            for (int i = 0; i < PixelCnt; i++)
                            {
                                // Each new pixel takes the value that InterpolateValue returns at
                                // the list's wavelength for that pixel. A file spectrum with a
                                // different pixel count still yields PixelCnt values.
                                newSpec.Value[i] = oldSpec.InterpolateValue(SetLambda[i]);

                            }
                            // The resampled spectrum replaces the original in the temporary set,
                            // so later steps see only matching spectra.
                            set.Items[iCnt] = newSpec;

                        }

                        // update spectra lambda scale, calculate secondary values (peaks, etc.)
                        set.Lambdas = dataSet.Lambdas;
                        // The set adopts the list's wavelength object before DoDataChanged runs,
                        // so derived values such as peaks are computed on that scale.
                        set.DoDataChanged(-1, true, true, true, true);

                        // add new spectra to the data set
                        for (int i = 0; i < set.Count; i++)
                        {
                            // Spectra are appended in file order. If reading or resampling threw
                            // earlier, none of them are added.
                            dataSet.AddItem(set.Items[i], false);
                        }

                        // save this as most recent directory and filename
                        Properties.Settings.Default.LastFilename = ofd.FileName;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Can't add spectrum file to list", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// save selected spectrum to single file
        /// </summary>
        private void saveSingleSpectrumMainMenu_Click(object sender, System.EventArgs e)
        {
            // Both checks protect the Items lookup below from an empty list or a missing
            // selection. Either case returns silently.
            if (dataSet.Count == 0)
            {
                return;
            }
            if (dataSet.SelectedIndex < 0)
            {
                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "Save " + dataSet.Items[dataSet.SelectedIndex].Name + " to file";
                sfd.Filter = "Spectrum data files|*.spz|Text files|*.txt|All files|*.*";
                sfd.DefaultExt = "spz";

                try
                {
                    sfd.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastFilename);
                    sfd.FileName = Path.GetFileName(Properties.Settings.Default.LastFilename);
                }
                catch
                {
                }

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // The hint appears only for an exact ".txt" extension. It is informational,
                    // and saving continues once it is closed.
                    if (Path.GetExtension(sfd.FileName) == ".txt")
                    {
                        MessageBox.Show("The default .spz file format is already an ASCII text file (unless you selected 'Save spectrum data as compressed zip files' in the Options window)."
                            + Environment.NewLine+Environment.NewLine+"It is therefore recommended to save the spectrum data as .spz files. These files can be easily imported in evaluation software such as Excel or Origin.", 
                            "Please Note", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    Cursor.Current = Cursors.WaitCursor;
                    try
                    {
                        // Only the selected item is written, and the SaveZip option is passed
                        // through. A failure shows an error box and skips the recent-file entry.
                        dataSet.Save(sfd.FileName, dataSet.SelectedIndex, Properties.Settings.Default.SaveZip);

                        // add to recent files if open was successful
                        AddRecentFile(sfd.FileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Can't save spectrum", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// save spectra to default filename
        /// </summary>
        private void saveAllSpectraMainMenu_Click(object sender, System.EventArgs e)
        {
            // An empty Filename means there is no path to save to, so the command falls back to
            // the save-as dialog.
            if (dataSet.Filename != "")
            {
                SaveSpectraUI(dataSet.Filename);
            }
            else
            {
                // use "save as..." only alt least first time otherwise
                saveAllSpectraAsMainMenu_Click(sender, e);
            }
        }

        /// <summary>
        /// save spectra to file selected by user
        /// </summary>
        private void saveAllSpectraAsMainMenu_Click(object sender, System.EventArgs e)
        {
            // With nothing to save, the command returns before any dialog is shown.
            if (dataSet.Count == 0)
            {
                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                // The dialog title switches between singular and plural, matching the menu
                // captions.
                sfd.Title = dataSet.Count == 1 ? "Save spectrum" : "Save spectra";
                sfd.Filter = "Spectrum data files|*.spz|Text files|*.txt|All files|*.*";
                sfd.DefaultExt = "spz";

                try
                {
                    sfd.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.LastFilename);
                    sfd.FileName = Path.GetFileName(Properties.Settings.Default.LastFilename);
                }
                catch
                {
                }

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // This is the same informational hint as for single-spectrum saving. Saving
                    // proceeds afterwards.
                    if (Path.GetExtension(sfd.FileName) == ".txt")
                    {
                        MessageBox.Show("The default .spz file format is already an ASCII text file (unless you selected 'Save spectrum data as compressed zip files' in the Options window)."
                            + Environment.NewLine+Environment.NewLine+"It is therefore recommended to save the spectrum data as .spz files. These files can be easily imported in evaluation software such as Excel or Origin.", 
                            "Please Note", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // SaveSpectraUI receives the chosen path and writes the whole list.
                    SaveSpectraUI(sfd.FileName);
                }
            }
        }
        #endregion
    }
}
