using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RgbDriverKit;
using ScienceKit;
using SpectrumKit;
using Xunit;
using static Waves.Tests.MainFormHarness;

namespace Waves.Tests
{
    /// <summary>
    /// Processing and analysis jobs of the Analysis and Tools menus, run from the main window on spectra of
    /// the simulated spectrometer or on reference curves. Shifting the device's wavelengths saves its user
    /// calibration file, which is put back as it was afterwards.
    /// </summary>
    public class AnalysisJobsTests : IDisposable
    {
        private static readonly string CalibrationFile = Path.Combine(CalibratedSpectrometer.CalibrationDataPath, "Calibration-Simulated spectrometer1.dat");
        private readonly byte[] userCalibration = File.Exists(CalibrationFile) ? File.ReadAllBytes(CalibrationFile) : null;

        public void Dispose()
        {
            if (userCalibration != null)
                File.WriteAllBytes(CalibrationFile, userCalibration);
            else
                File.Delete(CalibrationFile);
        }

        private static SpectraSet Data(MainForm form)
        {
            return Field<SpectraSet>(form, "dataSet");
        }

        /// <summary>Takes a single shot and keeps it, so that the next shot is added to the list.</summary>
        private static Spectrum Shoot(MainForm form)
        {
            SpectraSet data = Data(form);
            int count = data.Count;
            Click(form, "runOnceButton");
            Assert.True(PumpUntil(() => data.Count > count && !(bool)form.GetType().GetProperty("AcquInProgress", Members).GetValue(form)));
            Click(form, "keepSpectrumMainMenu");
            return data.LastItem;
        }

        /// <summary>Clicks the menu item; the dialog of type T that opens gets set up and OK.</summary>
        private static void ClickOk<T>(MainForm form, string item, Action<T> setup = null) where T : Form
        {
            bool seen = false;
            Assert.Empty(WithDialogs(f =>
            {
                if (!(f is T)) return false;
                setup?.Invoke((T)f);
                seen = true;
                f.DialogResult = DialogResult.OK;
                return true;
            }, () => Click(form, item)));
            Assert.True(seen);
        }

        /// <summary>Clicks the menu item and answers the message box that it shows; returns its title.</summary>
        private static string ClickMessage(MainForm form, string item)
        {
            string text = null;
            WithDialogs(f =>
            {
                text = f.Text;
                f.Close();
                return true;
            }, () => Click(form, item));
            return text;
        }

        /// <summary>
        /// Runs act and answers Save in the file dialog that it shows; the dialog starts at the
        /// LastStripChartFile setting, which is set to file.
        /// </summary>
        private static void SaveAs(Action act, string file)
        {
            Properties.Settings.Default.LastStripChartFile = file;
            Assert.Empty(WithDialogs(f =>
            {
                if (f is DisplayHistory) return false;
                f.BeginInvoke((Action)f.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick);
                return true;
            }, act));
            Assert.True(File.Exists(file));
        }

        private static void Close(MainForm form)
        {
            form.Close();
            form.Dispose();
        }

        [Fact]
        public void DuplicateArithmeticsAndAverage()
        {
            MainForm form = Start();
            SpectraSet data = Data(form);
            Spectrum a = Shoot(form);
            // needs two spectra: with one the menu item is off and the handler opens nothing
            Assert.False(Field<ToolStripItem>(form, "arithmeticsMainMenu").Enabled);
            Assert.Empty(WithDialogs(f => false, () => Call(form, "arithmeticsMainMenu_Click", form, EventArgs.Empty)));
            Assert.Equal(1, data.Count);
            // duplicate
            data.SelectedIndex = 0;
            Click(form, "duplicateMainMenu");
            Assert.Equal(2, data.Count);
            Assert.Equal("Copy of " + a.Name, data.LastItem.Name);
            // selected minus the one before it
            data.SelectedIndex = 1;
            ClickOk<ArithmeticsForm>(form, "arithmeticsMainMenu");
            Assert.Equal(3, data.Count);
            Assert.All(data.LastItem.Value, v => Assert.Equal(0, v));
            // average of all; one unknown temperature (-300) makes the average's unknown
            data.Items[0].Temperature = data.Items[1].Temperature = 25;
            data.Items[2].Temperature = -300;
            Click(form, "AddAverageAllMainMenu");
            Assert.Equal(4, data.Count);
            Assert.Equal(a.Value[100] * 2 / 3, data.LastItem.Value[100], 6);
            Assert.Equal(-300, data.LastItem.Temperature);
            // average of checked spectra: the two at 25 °C
            for (int i = 0; i < data.Count; i++) data.SetChecked(i, i < 2);
            Click(form, "AddAverageVisibleMainMenu");
            Assert.Equal(25, data.LastItem.Temperature);
            // none checked: refused
            for (int i = 0; i < data.Count; i++) data.SetChecked(i, false);
            Assert.Equal("Cannot add average spectrum", ClickMessage(form, "AddAverageVisibleMainMenu"));
            Assert.Equal(5, data.Count);
            Close(form);
        }

        [Fact]
        public void NormalizeAndOffset()
        {
            MainForm form = Start();
            SpectraSet data = Data(form);
            Shoot(form);
            Shoot(form);
            data.SelectedIndex = 0;
            // dialog for the selected spectrum, then all by value: maximum to 50
            ClickOk<NormalizeForm>(form, "normalizeMainMenu", f => Field<FloatTextBox>(f, "newValueTextBox").Text = "50");
            Assert.Equal(50, data.Items[0].ValueMax, 4);
            Assert.NotEqual(50, data.Items[1].ValueMax, 4);
            ClickOk<NormalizeForm>(form, "normalizeAllByValueMainMenu", f => Field<FloatTextBox>(f, "newValueTextBox").Text = "50");
            Assert.All(data.Items, s => Assert.Equal(50, s.ValueMax, 4));
            // all by maximum, by average, by selection average (refused without a selection)
            Click(form, "normalizeAllMaximumMainMenu");
            Assert.All(data.Items, s => Assert.Equal(100, s.ValueMax, 6));
            Click(form, "normalizeAllAverageMainMenu");
            Assert.All(data.Items, s => Assert.Equal(100, s.Average, 6));
            Assert.Equal("Cannot normalize for selection average", ClickMessage(form, "normalizeAllAverageSelectionMainMenu"));
            data.SelectionStart = data.Lambdas.Lambda[200];
            data.SelectionEnd = data.Lambdas.Lambda[400];
            Click(form, "normalizeAllAverageSelectionMainMenu");
            data.Items[1].CalcSelectionValues(data.SelectionStart, data.SelectionEnd);
            Assert.Equal(100, data.Items[1].SelectionAverage, 6);
            // by selection: the selection then averages 0
            Click(form, "AdjustOffsetSelectionMainMenu");
            data.Items[1].CalcSelectionValues(data.SelectionStart, data.SelectionEnd);
            Assert.Equal(0, data.Items[1].SelectionAverage, 6);
            // automatic for all: minimum + 3.7 noise levels subtracted
            double noise = data.Items[1].NoiseLevel;
            Click(form, "AdjustOffsetAutoMainMenu");
            Assert.Equal(-3.7 * noise, data.Items[1].ValueMin, 6);
            // dialog: the offset starts at the minimum, which becomes 0
            ClickOk<AdjustOffsetForm>(form, "adjustOffsetMainMenu");
            Assert.Equal(0, data.Items[0].ValueMin, 3);
            Close(form);
        }

        [Fact]
        public void SmoothDifferentiateAndBaseline()
        {
            MainForm form = Start();
            SpectraSet data = Data(form);
            Spectrum sp = Shoot(form);
            data.SelectedIndex = 0;
            // moving average lowers the sharp lines
            double max = sp.ValueMax;
            ClickOk<SpectralAvgForm>(form, "applySmoothingMainMenu", f => Field<NumericUpDown>(f, "pointsNumericUpDown").Value = 9);
            Assert.True(sp.ValueMax < max);
            // differentiate; Cancel restores, OK keeps
            double[] before = (double[])sp.Value.Clone();
            WithDialogs(f => { f.DialogResult = DialogResult.Cancel; return true; }, () => Click(form, "differentiateMainMenu"));
            Assert.Equal(before, sp.Value);
            WithDialogs(f => { f.DialogResult = DialogResult.OK; return true; }, () => Click(form, "differentiateMainMenu"));
            Assert.Equal(before[11] - before[10], sp.Value[10], 6);
            // baseline, normal and strong, pull the spectrum to a zero floor
            sp.Value = (double[])before.Clone();
            for (int i = 0; i < sp.Length; i++) sp.Value[i] += 1000 + i;
            Click(form, "NormalBaselineMainMenu");
            double median = sp.Value.OrderBy(v => v).ElementAt(sp.Length / 2);
            Assert.InRange(median, 0, 150);
            Click(form, "StrongBaselineMainMenu");
            Assert.InRange(sp.Value.OrderBy(v => v).ElementAt(sp.Length / 2), 0, median - 1);
            Close(form);
        }

        [Fact]
        public void AdjustWavelengthsAndNewScale()
        {
            MainForm form = Start();
            SpectraSet data = Data(form);
            Shoot(form);
            double first = data.Lambdas.Lambda[0];
            // shift by 1 nm together with the device's calibration, and back
            Spectrometer spectr = Field<Spectrometer>(form, "Spectr");
            double c0 = spectr.WavelengthCoefficients[0];
            foreach (string shift in new[] { "1", "-1" })
                ClickOk<AdjustWavelengthsForm>(form, "adjustWavelengthsMainMenu", f =>
                {
                    Field<FloatTextBox>(f, "shiftTextBox").Text = shift;
                    Field<CheckBox>(f, "deviceCheckBox").Checked = true;
                    if (shift == "-1") Assert.Equal(c0 + 1, spectr.WavelengthCoefficients[0], 6);
                });
            Assert.Equal(c0, spectr.WavelengthCoefficients[0], 6);
            Assert.Equal(first, data.Lambdas.Lambda[0], 4);
            // and by 2 nm in the list only
            ClickOk<AdjustWavelengthsForm>(form, "adjustWavelengthsMainMenu", f => Field<FloatTextBox>(f, "shiftTextBox").Text = "2");
            Assert.Equal(first + 2, data.Lambdas.Lambda[0], 4);
            Assert.Equal(first + 2, data.Items[0].Lambdas.Lambda[0], 4);
            Assert.Equal(c0, spectr.WavelengthCoefficients[0], 6);
            // new scale 400..700 nm in 1 nm steps; From > To is refused
            ClickOk<NewWavelengthScaleForm>(form, "NewWavelengthScaleMainMenu", f => { f.From = 400; f.To = 700; f.Step = 1; });
            Assert.Equal(301, data.Lambdas.Length);
            Assert.Equal(301, data.Items[0].Length);
            bool refused = false;
            WithDialogs(f =>
            {
                if (f is NewWavelengthScaleForm) { ((NewWavelengthScaleForm)f).From = 800; f.DialogResult = DialogResult.OK; }
                else { refused = f.Text == "Cannot create new wavelength scale"; f.Close(); }
                return true;
            }, () => Click(form, "NewWavelengthScaleMainMenu"));
            Assert.True(refused);
            Assert.Equal(301, data.Lambdas.Length);
            Close(form);
        }

        [Fact]
        public void ReferenceCurves()
        {
            MainForm form = Start(false);
            SpectraSet data = Data(form);
            // colour matching functions, V(lambda) and the reference white on the generic scale
            Click(form, "AddColorimetrySpectrMainMenu");
            Assert.Equal(5, data.Count);
            Assert.StartsWith("Color function x_bar", data.Items[0].Name);
            Click(form, "AddStandardIlluminantsMainMenu");
            Assert.Contains(data.Items, s => s.Name.StartsWith("CIE Illuminant A"));
            Click(form, "addCriTcsMainMenu");
            Assert.StartsWith("14: ", data.LastItem.Name);
            Click(form, "AddluminosityFunctionsMainMenu");
            Assert.Equal("All luminosity functions in lm / W", data.MetaData.Comments);
            ClickOk<ValueDialogBox>(form, "AddCustomIlluminantDMainMenu", f => f.Value = 5000);
            Assert.Equal("CIE Illuminant D 5000 K", data.LastItem.Name);
            // black body at a typed temperature: a bad entry is refused and the offered 6500 K stays
            ClickOk<ValueDialogBox>(form, "blackBodySpectrumMainMenu", f => Field<FloatTextBox>(f, "valueTextBox").Text = "hot");
            Assert.Equal("Black body T = 6500 K", data.LastItem.Name);
            // an entry above the maximum is clamped to 1E6 K
            ClickOk<ValueDialogBox>(form, "blackBodySpectrumMainMenu", f => Field<FloatTextBox>(f, "valueTextBox").Text = "2e6");
            Assert.Equal("Black body T = 1000000 K", data.LastItem.Name);
            ClickOk<ValueDialogBox>(form, "blackBodySpectrumMainMenu", f => Field<FloatTextBox>(f, "valueTextBox").Text = "3000");
            Assert.Equal("Black body T = 3000 K", data.LastItem.Name);
            // and fitted to the selected spectrum
            data.SelectedIndex = data.Count - 1;
            Click(form, "fitBlackBodySpectrumMainMenu");
            Assert.Equal("Black body T = 3000 K", data.LastItem.Name);
            Close(form);
        }

        [Fact]
        public void PeakAndColourWindows()
        {
            MainForm form = Start();
            SpectraSet data = Data(form);
            Shoot(form);
            data.SelectedIndex = 0;
            // peak finder sliders change the settings and the peaks found
            Click(form, "peakFinderParametersMainMenu");
            PeakSliderForm sliders = Field<PeakSliderForm>(form, "peakSliders");
            Assert.True(sliders.Visible);
            int peaks = data.Items[0].PeakCount;
            float rel = Properties.Settings.Default.PeakRelThreshold;
            Field<ValueSlider>(sliders, "relThresholdSlider").Value = 10;
            Assert.Equal(0.1f, Properties.Settings.Default.PeakRelThreshold, 3);
            Assert.True(data.Items[0].PeakCount < peaks);
            Field<ValueSlider>(sliders, "relThresholdSlider").Value = rel * 100;
            // FWHM, peak height, peak shape; histogram; colorimetry; loupe
            foreach (string item in new[] { "showFWHMMainMenu", "showPeakHeightAdjustmentToolMainMenu", "peakShapeDiagramMainMenu", "showHistogramMainMenu", "showColorimetryDetailsMainMenu", "showLoupeToolStripMenuItem" })
                Click(form, item);
            Application.DoEvents();
            Assert.StartsWith("Strongest peak", Field<Label>(Field<PeakHeightAdjustmentTool>(form, "peakHeightTool"), "peakLabel").Text);
            ListView figures = Field<ListView>(Field<ColorimetryDetailsForm>(form, "colorimetryDetails"), "figuresListView");
            Assert.Contains(figures.Items.Cast<ListViewItem>(), i => i.Text == "Color temperature");
            Assert.All(form.OwnedForms, f => Assert.True(f.Visible));
            Assert.Equal(7, form.OwnedForms.Length);
            Close(form);
        }

        [Fact]
        public void DisplayHistoryFitsAndExports()
        {
            MainForm form = Start();
            SpectraSet data = Data(form);
            Spectrum sp = Shoot(form);
            data.SelectedIndex = 0;
            Click(form, "duplicateMainMenu");
            Click(form, "duplicateMainMenu");
            data.Items[1].Multiply(2);
            data.Items[2].Multiply(3);
            data.DoDataChanged(-1, true, false, false, true);
            // maximum against number in list, with a linear fit: slope = the first maximum
            Click(form, "showHistoryMainMenu");
            DisplayHistory history = Field<DisplayHistory>(form, "displayHistory");
            Assert.True(history.Visible);
            Field<ComboBox>(history, "fitFunctionComboBox").SelectedIndex = 2;
            Assert.Equal(sp.ValueMax, Field<ScienceKit.FitBaseClass>(history, "fit").Coeff(1), 3);
            string last = Properties.Settings.Default.LastStripChartFile;
            string fitFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dat"), dataFile = Path.ChangeExtension(fitFile, "data.dat");
            SaveAs(() => Call(history, "saveFitParamsButton_Click", history, EventArgs.Empty), fitFile);
            SaveAs(() => Call(history, "ExportDataButton_Click", history, EventArgs.Empty), dataFile);
            Assert.Contains("Fit function:\ty = a x + b", File.ReadAllText(fitFile));
            Assert.Equal(4, File.ReadAllLines(dataFile).Length);
            // a Gauss fit is solved too
            Field<ComboBox>(history, "fitFunctionComboBox").SelectedIndex = 6;
            Assert.StartsWith("a = ", Field<Label>(history, "fitParametersLabel").Text);
            File.Delete(fitFile);
            File.Delete(dataFile);
            Properties.Settings.Default.LastStripChartFile = last;
            Close(form);
        }

        [Fact]
        public void OptionsAndMarkerLines()
        {
            string lines = Path.GetTempFileName();
            File.WriteAllText(lines, "486,1\tH-beta\n656.3\tH-alpha\nnot a line\n");
            int unit = Properties.Settings.Default.TimeUnitFactor;
            MainForm form = Start(false);
            // options OK applies the settings; marker lines come from SpectrLinesFile
            ClickOk<OptionsForm>(form, "optionsToolStripMenuItem", f =>
            {
                Field<TextBox>(f, "linesFileTextBox").Text = lines;
                Field<ComboBox>(f, "timeUnitComboBox").SelectedIndex = 1;
            });
            Assert.Equal("ms", Field<ToolStripLabel>(form, "ExpTimeUnitLabel").Text);
            DisplaySpectrum display = Field<DisplaySpectrum>(form, "displaySpectrum1");
            Assert.Equal(new[] { 486.1, 656.3 }, Field<List<double>>(display, "lineWavelengths"));
            Assert.Equal(new[] { "H-beta", "H-alpha" }, Field<List<string>>(display, "lineLabels"));
            Properties.Settings.Default.SpectrLinesFile = "";
            Properties.Settings.Default.TimeUnitFactor = unit;
            Close(form);
            File.Delete(lines);
        }
    }
}
