using System;
using System.Drawing;
using System.IO;
using SpectrumKit;
using Xunit;

namespace Waves.Tests
{
    public class SpectrumKitTests
    {
        /// <summary>
        /// CalcNewValues runs only after Lambda is filled, so whatever it derives is based on the
        /// final scale.
        /// </summary>
        private static WavelengthData Scale(params double[] lambda)
        {
            WavelengthData l = new WavelengthData(lambda.Length);
            lambda.CopyTo(l.Lambda, 0);
            l.CalcNewValues();
            return l;
        }

        /// <summary>
        /// Value[i] = factor*(i+1) + 0.125*i*i. For example, factor 3 and i = 1 give 3*2 + 0.125 =
        /// 6.125.
        /// </summary>
        private static Spectrum MakeSpectrum(WavelengthData l, string name, double factor)
        {
            Spectrum s = new Spectrum(l);
            for (int i = 0; i < l.Length; i++)
                s.Value[i] = factor * (i + 1) + 0.125 * i * i;
            s.Name = name;
            return s;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveSetAndLoadSetGiveTheSameSpectra(bool zip)
        {
            WavelengthData l = Scale(400.5, 401.25, 402, 403.125, 404);
            SpectraSet set = new SpectraSet();
            // The tab in the name, and the CR/LF and backslash in Comments below, check that
            // separator and control characters survive the text format, which uses "Name:\t" style
            // lines.
            Spectrum a = MakeSpectrum(l, "First\tspectrum", 1.1);
            a.Date = new DateTime(2021, 3, 4, 5, 6, 7, 890);
            a.ExposureTime = 0.125f;
            a.Averaging = 7;
            a.IntensityUnit = IntensityUnits.mWm2nm;
            a.CCDLoadLevel = 0.75f;
            a.Temperature = -12.5f;
            a.DiagrColor = Color.FromArgb(10, 20, 30);
            set.AddItem(a, false);
            // A tiny negative factor checks that small signed values are read back exactly.
            set.AddItem(MakeSpectrum(l, "Second", -3.3e-7), false);
            set.MetaData.UserName = "Ann";
            set.MetaData.LightSource = "LED 405 nm";
            set.MetaData.Comments = "two\r\nlines \\ back";
            set.MetaData.DeviceSerialNo = "SN 42";
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".spz");
            try
            {
                set.SaveSet(file, zip);
                // A ZIP archive starts with "PK", so the first byte tells the two formats apart.
                // The plain format must therefore never start with 'P'.
                Assert.Equal(zip, File.ReadAllBytes(file)[0] == 'P');
                Assert.False(set.Modified);

                SpectraSet loaded = new SpectraSet();
                loaded.LoadSet(file);
                Assert.Equal(file, loaded.Filename);
                Assert.Equal(2, loaded.Count);
                Assert.Equal(l.Lambda, loaded.Lambdas.Lambda);
                for (int i = 0; i < 2; i++)
                {
                    Assert.Equal(set.Items[i].Name, loaded.Items[i].Name);
                    Assert.Equal(set.Items[i].Value, loaded.Items[i].Value);
                }
                Spectrum b = loaded.Items[0];
                // Only the first spectrum had these properties set. They are compared as one array
                // so a failure shows every field at once.
                Assert.Equal(new object[] { a.Date, 0.125f, 7, IntensityUnits.mWm2nm, 0.75f, -12.5f, a.DiagrColorAsInteger },
                    new object[] { b.Date, b.ExposureTime, b.Averaging, b.IntensityUnit, b.CCDLoadLevel, b.Temperature, b.DiagrColorAsInteger });
                // The second spectrum never got a colour, and an unset colour must load back as
                // empty.
                Assert.True(loaded.Items[1].DiagrColor.IsEmpty);
                Assert.Equal(new[] { "Ann", "LED 405 nm", "two\r\nlines \\ back", "SN 42" },
                    new[] { loaded.MetaData.UserName, loaded.MetaData.LightSource, loaded.MetaData.Comments, loaded.MetaData.DeviceSerialNo });
                // Only LightSource was set, so the 405 here comes from the number in that text.
                Assert.Equal(405f, loaded.MetaData.LightSourceWavelength);

                // a single spectrum goes through the same writer
                set.Save(file, 1, zip);
                // Loading into a set that already holds spectra leaves only the file's content.
                // Index 1 alone was saved, so only "Second" remains.
                loaded.LoadSet(file);
                Assert.Equal("Second", Assert.Single(loaded.Items).Name);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void UnparsableFileIsReportedInTheImportLogAndKeepsTheSet()
        {
            SpectraSet set = new SpectraSet();
            set.AddItem(MakeSpectrum(Scale(1, 2, 3), "kept", 1), false);
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "Name:\tsome text\nno numbers here\n");
                // Assert.Throws needs exactly System.Exception. A derived exception type would
                // fail the test.
                Exception ex = Assert.Throws<Exception>(() => set.LoadSet(file));
                Assert.Contains("No spectrum data", ex.Message);
                Assert.Contains("Line 2 not understood: no numbers here", set.LoadFileLog);
                Assert.Contains(ex.Message, set.LoadFileLog);
                // A failed load must leave the earlier contents untouched.
                Assert.Equal("kept", Assert.Single(set.Items).Name);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ChangesRaiseEventsAndSetModified()
        {
            WavelengthData l = Scale(1, 2, 3, 4);
            SpectraSet set = new SpectraSet();
            string events = "";
            set.SomethingChanged += (s, e) => events += "S";
            set.LastItemChanged += (s, e) => events += "L";
            set.CheckedChanged += (s, e) => events += "C";
            set.ModifiedChanged += (s, e) => events += "M";
            set.SelectedIndexChanged += (s, e) => events += "I";
            set.SelectionChanged += (s, e) => events += "R";

            set.AddItem(MakeSpectrum(l, "Spectrum 1", 1), false);
            set.AddItem(MakeSpectrum(l, SpectraSet.CurrentSpectrumLabel, 2), false);
            Assert.True(set.LastItemIsCurrentSpectrum);
            // the next readout replaces the current spectrum
            set.AddItem(MakeSpectrum(l, SpectraSet.CurrentSpectrumLabel, 3), false);
            Assert.Equal(2, set.Count);
            // 3*2 + 0.125 = 6.125 shows that the factor-3 readout replaced the factor-2 one in
            // place, so Count stays 2.
            Assert.Equal(3 * 2 + 0.125, set.LastItem.Value[1]);
            // ModifiedChanged fires only once, when the set first becomes modified. Replacing the
            // current spectrum raises LastItemChanged instead of SomethingChanged.
            Assert.Equal("MSSL", events);
            Assert.True(set.Modified);

            events = "";
            set.SetChecked(0, false);
            set.SelectedIndex = 1;
            set.SelectionStart = 2;
            set.DoDataChanged(-1, false, false, false, false);
            // Each setter raises its own event in call order. DoDataChanged then adds M and S.
            Assert.Equal("CIRMS", events);
            Assert.False(set.Checked[0]);

            events = "";
            set.SuspendEvents = true;
            set.LastItemIsCurrentSpectrum = false;
            set.AddItem(MakeSpectrum(l, "Spectrum 3", 4), false);
            // Nothing fires while suspended. On resuming, the held changes arrive as a single S
            // followed by M.
            Assert.Equal("", events);
            set.SuspendEvents = false;
            Assert.Equal("SM", events);
            Assert.Equal(3, set.Count);

            set.DeleteAll();
            // DeleteAll resets everything, including Filename to "" and Lambdas to null, so the
            // next spectrum may bring any scale.
            Assert.Equal(new object[] { 0, -1, false, "", null }, new object[] { set.Count, set.SelectedIndex, set.Modified, set.Filename, set.Lambdas });
        }

        [Fact]
        public void SpectrumOnAnotherWavelengthScaleNeedsTheScaleChanged()
        {
            SpectraSet set = new SpectraSet();
            // An empty set accepts any scale. After that, a different length (5 points) or
            // different values (1, 2, 4) are refused.
            Assert.True(set.CheckLambdasBeforeAddItem(Scale(1, 2, 3)));
            set.AddItem(MakeSpectrum(Scale(1, 2, 3), "a", 1), false);
            Assert.True(set.CheckLambdasBeforeAddItem(Scale(1, 2, 3)));
            WavelengthData other = Scale(1, 1.5, 2, 2.5, 3);
            Assert.False(set.CheckLambdasBeforeAddItem(other));
            Assert.False(set.CheckLambdasBeforeAddItem(Scale(1, 2, 4)));

            // as the main window does: interpolate onto the new scale, then add
            Spectrum moved = new Spectrum(other);
            for (int i = 0; i < other.Length; i++)
                moved.Value[i] = set.Items[0].InterpolateValue(other.Lambda[i]);
            // The item and Lambdas are swapped before DoDataChanged, so the recalculation and the
            // next check already see the new scale.
            set.Items[0] = moved;
            set.Lambdas = other;
            set.DoDataChanged(-1, true, true, true, true);
            Assert.True(set.CheckLambdasBeforeAddItem(other));
            set.AddItem(MakeSpectrum(other, "b", 2), false);
            // Linear interpolation of 1, 2.125 and 3.5 (at 1, 2, 3). At 1.5 this gives (1 +
            // 2.125)/2 = 1.5625, and at 2.5 it gives (2.125 + 3.5)/2 = 2.8125.
            Assert.Equal(new[] { 1.0, 1.5625, 2.125, 2.8125, 3.5 }, set.Items[0].Value);
            Assert.Equal(3.5, set.Items[0].ValueMax);
        }

        [Fact]
        public void ColorimetryOfIlluminantsAndBlackBody()
        {
            WavelengthData l = WavelengthData.GenericWavelengths;
            Spectrum d65 = new Spectrum(l);
            d65.Value = ColorimetryTables.GetLampSpectrum(Illuminant.D65, l.Lambda);
            d65.CalcNewValues();
            // The D65 and A targets are the CIE chromaticities, compared to 3 decimals.
            Assert.Equal(0.3127, d65.Colors.ChromaX, 3);
            Assert.Equal(0.3290, d65.Colors.ChromaY, 3);
            Assert.InRange(d65.Colors.ColorTemperature, 6494, 6514);
            Assert.Equal(d65.Value, Colorimetry.GetCustomIlluminantD(6500, l));

            Spectrum a = new Spectrum(l);
            a.Value = ColorimetryTables.GetLampSpectrum(Illuminant.A, l.Lambda);
            a.CalcNewValues();
            Assert.Equal(0.4476, a.Colors.ChromaX, 3);
            Assert.Equal(0.4074, a.Colors.ChromaY, 3);
            // the reference white's own light has no colour in CIELAB
            Spectrum white = new Spectrum(l);
            white.Value = (double[])l.RefWhiteTable.Clone();
            white.CalcNewValues();
            Assert.InRange(Math.Abs(white.Colors.Lab_a) + Math.Abs(white.Colors.Lab_b), 0, 0.2);

            Spectrum bb = new Spectrum(l);
            bb.Value = Colorimetry.GetBlackBodySpectrum(3000, l);
            bb.IntensityUnit = IntensityUnits.mWm2nm;
            // In an irradiance unit, luminous flux is NaN while illuminance is computed.
            bb.Multiply(1000);
            bb.CalcNewValues();
            Assert.Equal(3000, bb.Colors.ColorTemperature, 1);
            Assert.Equal(double.NaN, bb.Colors.LuminousFlux);
            Assert.True(bb.Colors.Illuminance > 0);
        }

        [Fact]
        public void FindSpectralLinesAssignsKnownLinesToPeaks()
        {
            double[] lines = { 404.656, 435.833, 546.074, 576.960, 579.066, 696.543, 706.722, 738.398, 750.387, 763.511 };
            // 576.960 is left out while its close neighbour 579.066 is kept, so the search must
            // choose between the pair.
            int[] used = { 0, 1, 2, 4, 5, 9 };
            double[] peaks = new double[used.Length];
            // pixel positions of the lines on the scale lambda = 380 + 0.2 p + 2E-5 p^2
            for (int i = 0; i < used.Length; i++)
                peaks[i] = (Math.Sqrt(0.04 + 8E-5 * (lines[used[i]] - 380)) - 0.2) / 4E-5;
            FindSpectralLines find = new FindSpectralLines(peaks.Length, lines.Length, 2048);
            find.PeakPosIndex = peaks;
            find.UsePeakIndex = new[] { true, true, true, true, true, true };
            find.CalibrationLines = lines;
            find.Initialize();
            for (int g = 0; g < 30; g++)
            {
                find.SortByFitness();
                find.CreateNextGeneration();
            }
            // The final sort is what lets ensemble[0] be read as the best member.
            find.SortByFitness();
            SpectralLinesMember best = find.ensemble[0];
            Assert.Equal(used, best.Index);
            Assert.True(best.FitStdDev < 1E-3);
            // This evaluates the fitted polynomial at pixel 1000. The true scale gives 380 + 200 +
            // 20 = 600 nm there.
            Assert.Equal(600, best.coeff3 * 1E9 + best.coeff2 * 1E6 + best.coeff1 * 1000 + best.coeff0, 3);
        }
    }
}
