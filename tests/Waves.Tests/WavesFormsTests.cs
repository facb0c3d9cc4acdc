using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ScienceKit;
using SpectrumKit;
using Xunit;

namespace Waves.Tests
{
    public class WavesFormsTests
    {
        /// <summary>
        /// Calibration of the made-up 1024-pixel spectrometer.
        /// </summary>
        static double Lambda(double p) { return 400 + 0.3 * p + 2e-5 * p * p - 5e-9 * p * p * p; }

        static readonly int[] peakPixels = { 20, 110, 250, 400, 520, 650, 800, 950 };

        /// <summary>
        /// The wavelengths of the peaks, and one line (at pixel 330) that the spectrum lacks.
        /// </summary>
        static readonly double[] refLines = peakPixels.Concat(new[] { 330 }).OrderBy(p => p).Select(p => Lambda(p)).ToArray();

        static Spectrum LineSpectrum()
        {
            SpectrumSettings.PeakAbsThreshold = 10;
            SpectrumSettings.PeakRelThreshold = 0.8;
            SpectrumSettings.PeakPosThreshold = 0.5;
            SpectrumSettings.PeakWidthHeight = 0.5;
            WavelengthData wd = new WavelengthData(1024);
            for (int i = 0; i < wd.Length; i++)
                wd.Lambda[i] = Lambda(i);
            wd.CalcNewValues();
            Spectrum sp = new Spectrum(wd);
            Random rnd = new Random(1);
            for (int i = 0; i < sp.Length; i++)
                sp.Value[i] = 100 + rnd.NextDouble() + peakPixels.Sum(p => 1000 * Math.Exp(-(i - p) * (i - p) / 8.0));
            sp.CalcNewValues();
            return sp;
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static SpectraSet SetOf(params Spectrum[] spectra)
        {
            SpectraSet set = new SpectraSet();
            foreach (Spectrum sp in spectra)
                set.AddItem(sp, false);
            return set;
        }

        [Fact]
        public void FourPeaksCalibrationFindsKnownCoefficients()
        {
            var cal = new CalibrateWavelength2Form.FourPeaksWavelengthCalibration();
            cal.Data = LineSpectrum();
            cal.refLines = refLines;
            cal.minDistanceDivider = 8;
            cal.BadPeakWeight = 1.4f;
            cal.MinWavelength = 300;
            cal.MaxWavelength = 1000;
            cal.Go();
            Assert.Equal(0, cal.bestFit.BadPeaks);
            Assert.Equal(400, cal.bestFit.c0, 1);
            Assert.Equal(0.3, cal.bestFit.c1, 3);
            Assert.Equal(2e-5, cal.bestFit.c2, 6);
        }

        [Fact]
        public void GeneticCalibrationOfCalibrateWavelengthFormFindsKnownCoefficients()
        {
            using (CalibrateWavelengthForm form = new CalibrateWavelengthForm())
            {
                form.Data = LineSpectrum();
                typeof(CalibrateWavelengthForm).GetField("AllCalibrLines", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(form, new double[][] { refLines });
                ComboBox refCombo = Field<ComboBox>(form, "RefSpectraComboBox");
                refCombo.Items.Add("Test lines");
                refCombo.SelectedIndex = 0;
                MethodInfo reset = typeof(CalibrateWavelengthForm).GetMethod("ResetUsePeakIndex", BindingFlags.NonPublic | BindingFlags.Instance);
                reset.Invoke(form, null);
                MethodInfo fit = typeof(CalibrateWavelengthForm).GetMethod("button3_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                fit.Invoke(form, new object[] { null, EventArgs.Empty });
                Assert.Equal(400, Field<FloatTextBox>(form, "Calibr0TextBox").Value, 0);
                Assert.Equal(0.3, Field<FloatTextBox>(form, "Calibr1TextBox").Value, 2);
            }
        }

        [Fact]
        public void ColorimetryDetailsShowBlackBodyFigures()
        {
            SpectrumSettings.ColorFuncs = ColorFunctions.CIE31;
            WavelengthData wd = new WavelengthData(401);
            for (int i = 0; i < wd.Length; i++)
                wd.Lambda[i] = 380 + i;
            wd.CalcNewValues();
            Spectrum sp = new Spectrum(wd);
            sp.Value = Colorimetry.GetBlackBodySpectrum(2856, wd);
            sp.Name = "Planck 2856 K";
            SpectraSet set = SetOf(sp);
            set.SelectedIndex = 0;
            using (ColorimetryDetailsForm form = new ColorimetryDetailsForm())
            {
                form.DataSet = set;
                form.Show();
                ListView list = form.Controls.OfType<ListView>().Single();
                Func<string, string> figure = name => list.Items.Cast<ListViewItem>().Single(it => it.Text == name).SubItems[1].Text;
                Assert.Equal("Planck 2856 K", figure("Spectrum"));
                // Illuminant A is a black body at 2856 K with x = 0.4476, y = 0.4074.
                Assert.Equal(0.4476, double.Parse(figure("x")), 3);
                Assert.Equal(0.4074, double.Parse(figure("y")), 3);
                Assert.InRange(double.Parse(figure("Color temperature").Replace(" K", "")), 2840, 2870);
            }
        }

        [Fact]
        public void NormalizeAllScalesEachMaximumToTheNewValueOnOk()
        {
            Spectrum a = LineSpectrum();
            Spectrum b = (Spectrum)a.Clone();
            b.Multiply(3);
            b.CalcNewValues();
            SpectraSet set = SetOf(a, b);
            using (NormalizeForm form = new NormalizeForm())
            {
                form.ApplyToAll = true;
                form.DataSet = set;
                form.Shown += (s, e) => form.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.OK, form.ShowDialog());
            }
            Assert.Equal(100, set.Items[0].Value.Max(), 6);
            Assert.Equal(100, set.Items[1].Value.Max(), 6);
            Assert.True(set.Modified);
        }
    }
}
