using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SpectrumKit;
using Xunit;

namespace Waves.Tests
{
    public class WavesControlsTests
    {
        /// <summary>
        /// The two curve colours differ from each other and from the white background, so the pixel
        /// counts can tell the spectra apart.
        /// </summary>
        private static readonly Color shownColor = Color.FromArgb(200, 0, 0), hiddenColor = Color.FromArgb(0, 0, 200);

        private static Spectrum Peak(WavelengthData l, string name, Color color)
        {
            Spectrum s = new Spectrum(l) { Name = name, DiagrColor = color };
            for (int i = 0; i < l.Length; i++)
                s.Value[i] = 100 * Math.Exp(-(l.Lambda[i] - 550) * (l.Lambda[i] - 550) / 800);
            return s;
        }

        private static SpectraSet TwoSpectra(string lastName)
        {
            // 301 points at 1 nm steps, from 400 to 700 nm.
            WavelengthData l = new WavelengthData(301);
            for (int i = 0; i < l.Length; i++)
                l.Lambda[i] = 400 + i;
            l.CalcNewValues();
            SpectraSet set = new SpectraSet();
            set.AddItem(Peak(l, "Spectrum 1", shownColor), false);
            set.AddItem(Peak(l, lastName, hiddenColor), false);
            return set;
        }

        private static int CountPixels(Bitmap bm, Color c)
        {
            int n = 0;
            for (int x = 0; x < bm.Width; x++)
                for (int y = 0; y < bm.Height; y++)
                    if (bm.GetPixel(x, y).ToArgb() == c.ToArgb())
                        n++;
            return n;
        }

        [Fact]
        public void DiagramShowsOnlyCheckedSpectra()
        {
            SpectraSet set = TwoSpectra("Spectrum 2");
            set.SetChecked(1, false);
            DisplaySpectrum display = new DisplaySpectrum { Size = new Size(600, 400) };
            display.DataSet = set;
            Bitmap bitmap = new Bitmap(600, 400);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clip = new Region(new Rectangle(0, 0, 600, 400));
                g.Clear(Color.White);
                display.DrawDiagramToGraphics(g, new Font("Microsoft Sans Serif", 9), "", false);
            }
            Assert.True(CountPixels(bitmap, shownColor) > 100);
            Assert.Equal(0, CountPixels(bitmap, hiddenColor));
        }

        [Fact]
        public void ListShowsNamesAndKeepAndClearAllChangeTheSet()
        {
            SpectraSet set = TwoSpectra(SpectraSet.CurrentSpectrumLabel);
            ListPropertiesControl control = new ListPropertiesControl();
            control.DataSet = set;
            ListView list = control.Controls.OfType<ListView>().Single();
            Assert.Equal(new[] { "Spectrum 1", SpectraSet.CurrentSpectrumLabel }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

            // The handler is called directly. The list must follow the set's change without a
            // manual refresh.
            control.keepButton_Click(this, EventArgs.Empty);
            Assert.False(set.LastItemIsCurrentSpectrum);
            Assert.Equal("Spectrum 2", set.Items[1].Name);
            Assert.Equal("Spectrum 2", list.Items[1].Text);

            // Settings.Default is shared process-wide, so the warning is only switched off around
            // the click and is always restored.
            bool warn = Properties.Settings.Default.WarnDeletingUnsaved;
            Properties.Settings.Default.WarnDeletingUnsaved = false;
            try
            {
                control.clearAllButton_Click(this, EventArgs.Empty);
            }
            finally
            {
                Properties.Settings.Default.WarnDeletingUnsaved = warn;
            }
            Assert.Equal(0, set.Count);
            Assert.Empty(list.Items);
        }
    }
}
