using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RgbDriverKit;
using SpectrumKit;
using Xunit;

namespace Waves.Tests
{
    public class WavesMeasurementTests
    {
        [Fact]
        public void NoiseMeasurementDataSurvivesSaveAndLoad()
        {
            NoiseMeasurementData m = new NoiseMeasurementData(3, 2);
            m.VaryLight = true;
            m.ExpTime = 0.25f;
            m.Lambdas[1] = 500;
            m.RefSpectrum[1] = 2;
            m.Intensities[0] = 0.1f;
            m.Intensities[1] = 0.2f;
            m.Signal[1, 1] = 1000;
            m.Noise[1, 1] = 30;
            m.MinTimeNoise[0] = 4;
            m.Comments = "lamp A";
            string file = Path.GetTempFileName();
            m.Save(file);

            NoiseMeasurementData loaded = new NoiseMeasurementData(1, 1);
            loaded.Load(file);
            File.Delete(file);

            Assert.Equal(new[] { 3, 2 }, new[] { loaded.NumSteps, loaded.PixelCount });
            Assert.True(loaded.VaryLight);
            Assert.Equal(0.25f, loaded.ExpTime);
            Assert.Equal(500, loaded.Lambdas[1]);
            Assert.Equal(1000, loaded.Signal[1, 1]);
            Assert.Equal(30, loaded.Noise[1, 1]);
            Assert.Equal(4, loaded.MinTimeNoise[0]);
            Assert.Equal("lamp A", loaded.Comments);
            // The third step was never measured (intensity -1), so only two count.
            Assert.Equal(2, loaded.MeasuredSteps);
            Assert.Equal(1000f / 30, loaded.SNR[1, 1], 3);
        }

        [Fact]
        public void PtcFitGivesGainAndDarkNoiseAndSkipsSignalsAboveLimit()
        {
            PtcMeasurementData ptc = new PtcMeasurementData(4, 2);
            ptc.MeasuredSteps = 4;
            for (int i = 0; i < 4; i++)
            {
                for (int p = 0; p < 2; p++)
                {
                    // noise² = 0.5 * signal + 9: gain 0.5 counts per electron, 3 counts dark noise
                    ptc.Signal[i, p] = 1000 * (i + 1) + 100 * p;
                    ptc.Noise[i, p] = (float)System.Math.Sqrt(0.5 * ptc.Signal[i, p] + 9);
                }
            }
            // A saturated pixel above the limit whose noise has collapsed.
            ptc.Signal[3, 1] = 60000;
            ptc.Noise[3, 1] = 1;

            ptc.Fit(0, 1, 50000);

            Assert.Equal(0.5f, ptc.SystemGain, 4);
            Assert.Equal(6f, ptc.DarkNoise, 2);
            Assert.Equal(60000, ptc.MaxAdc);
        }

        [Fact]
        public void MeasurementSeriesTakesOneSpectrumPerExposureTime()
        {
            SimulatedSpectrometer sp = SimulatedSpectrometer.SearchDevices()[0];
            sp.Open();
            List<float> times = new List<float>();
            using (MeasurementSeriesForm f = new MeasurementSeriesForm())
            {
                f.Spectrometer = sp;
                f.TakeSpectrum += (s, e) => { times.Add(sp.ExposureTime); Assert.Equal(0, e.AutoExposureMaxTime); return null; };
                f.Show();
                f.Controls["ExpTimesTextBox"].Text = "5 20,5 100";
                ((Button)f.Controls["GoButton"]).PerformClick();
            }
            sp.Close();
            Assert.Equal(new[] { 0.005f, 0.0205f, 0.1f }, times);
        }

        [Fact]
        public void NonlinearityCalibrationFindsTheSimulatedNonlinearity()
        {
            SimulatedSpectrometer sp = SimulatedSpectrometer.SearchDevices()[0];
            sp.Open();
            using (CalibrateNonlinearityForm f = new CalibrateNonlinearityForm())
            {
                f.Spectrometer = sp;
                f.Show();
                ((NumericUpDown)f.Controls["NumStepsNumericUpDown"]).Value = 5;
                ((NumericUpDown)f.Controls["AveragingNumericUpDown"]).Value = 1;
                ((Button)f.Controls["TakeButton"]).PerformClick();
                f.DialogResult = DialogResult.OK;
                f.Close();
            }
            float[] c = sp.NonlinearityCoefficients;
            // The simulation reads x * (1 - 0.05 * x / 65535) for x true counts: 40000 counts
            // measured are 41300 true ones, so the correction must divide by 0.9685.
            double v = 40000;
            Assert.InRange(c[0] + v * (c[1] + v * c[2]), 0.9535, 0.9835);
            sp.RestoreFactoryCalibration(false, true, false, false);
            sp.SaveUserCalibration();
            sp.Close();
        }
    }
}
