using System;
using System.Linq;
using System.Threading;
using RgbDriverKit;
using Xunit;

namespace Waves.Tests
{
    public class DriverTests
    {
        private static SpectrumData Acquire(Spectrometer spectr)
        {
            spectr.StartExposure();
            DateTime limit = DateTime.Now.AddSeconds(10);
            while (spectr.Status > SpectrometerStatus.Idle && DateTime.Now < limit)
                Thread.Sleep(5);
            Assert.Equal(1, spectr.AvailableSpectra);
            return (spectr as CalibratedSpectrometer).GetSpectrumData();
        }

        [Fact]
        public void SimulatedSpectrometerDeliversSpectrumWithLines()
        {
            Assert.True(SimulatedSpectrometer.SearchDevices()[0].ModelName.StartsWith("Simulat"));
            SimulatedSpectrometer spectr = new SimulatedSpectrometer();
            spectr.Open();
            try
            {
                spectr.ExposureTime = 0.02f;
                spectr.Averaging = 3;
                SpectrumData d = Acquire(spectr);
                double[] lambda = spectr.GetWavelengths();

                Assert.Equal(spectr.PixelCount, d.Spectrum.Length);
                Assert.Equal(3, d.Averaging);
                Assert.InRange(d.LoadLevel, 0.005f, 0.1f);
                int line = Array.FindIndex(lambda, l => l >= 546.07);
                int between = Array.FindIndex(lambda, l => l >= 520);
                Assert.True(d.Spectrum[line] > 10 * d.Spectrum[between]);
                Assert.Throws<ArgumentOutOfRangeException>(() => spectr.Averaging = 0);
                Assert.Throws<InvalidOperationException>(() => spectr.GetSpectrumData());
            }
            finally
            {
                spectr.Close();
            }
            Assert.Equal(SpectrometerStatus.Closed, spectr.Status);
        }

        [Fact]
        public void DarkSpectrumIsInterpolatedAndSubtracted()
        {
            SimulatedSpectrometer spectr = new SimulatedSpectrometer();
            spectr.Open();
            try
            {
                spectr.RawData = true;
                spectr.ProcessingSteps = SpectrometerProcessing.AdjustOffset | SpectrometerProcessing.RemovePermanentBadPixels;
                float[,] dark = new float[2, spectr.PixelCount];
                for (int i = 0; i < spectr.PixelCount; i++)
                {
                    dark[0, i] = 300;
                    dark[1, i] = 100;
                }
                spectr.DarkSetValues(new float[] { 0.3f, 0.1f }, dark);
                Assert.Equal(new float[] { 0.1f, 0.3f }, spectr.DarkSpecTimes);
                Assert.Equal(200, spectr.DarkSpectrum(0.2f)[5], 3);
                Assert.Equal(500, spectr.DarkSpectrum(0.5f)[5], 3);

                spectr.ExposureTime = 0.2f;
                double before = Acquire(spectr).Spectrum.Take(200).Average();
                spectr.ProcessingSteps |= SpectrometerProcessing.SubtractDark;
                double after = Acquire(spectr).Spectrum.Take(200).Average();
                Assert.InRange(before - after, 195, 205);
            }
            finally
            {
                spectr.DarkSetValues(null, null);
                spectr.Close();
            }
        }

        [Fact]
        public void UserCalibrationIsSavedAndLoadedPerDevice()
        {
            SimulatedSpectrometer spectr = new SimulatedSpectrometer();
            spectr.Open();
            try
            {
                spectr.WavelengthCoefficients = new double[] { 350, 0.25, 1e-6, 0 };
                spectr.UserData = new byte[] { 1, 2, 3 };
                spectr.DarkSetValues(new float[] { 0.1f }, new float[1, spectr.PixelCount]);
                float[] sens = new float[spectr.PixelCount];
                for (int i = 0; i < sens.Length; i++)
                    sens[i] = 2;
                spectr.SensitivityCalibration = sens;
                spectr.SaveUserCalibration();
                spectr.Close();

                SimulatedSpectrometer reopened = new SimulatedSpectrometer();
                reopened.Open();
                Assert.Equal("", reopened.CalibrationLoadError);
                Assert.Equal(new double[] { 350, 0.25, 1e-6, 0 }, reopened.WavelengthCoefficients);
                Assert.Equal(new byte[] { 1, 2, 3 }, reopened.UserData);
                Assert.Single(reopened.DarkSpecTimes);
                Assert.True(reopened.CanUseSensitivityCalibration);
                Assert.Equal(2, reopened.SensitivityCalibration[100]);

                reopened.RestoreFactoryCalibration(true, true, true, true);
                Assert.Empty(reopened.DarkSpecTimes);
                Assert.False(reopened.CanUseSensitivityCalibration);
                Assert.Equal(new byte[] { 1, 2, 3 }, reopened.UserData);
                reopened.UserData = null;
                reopened.SaveUserCalibration();
                reopened.Close();
            }
            finally
            {
                spectr.Close();
            }
        }

        private class FailingSpectrometer : ThreadedCalibratedSpectrometer
        {
            public FailingSpectrometer() { maxExposureTime = 1; }
            public override float ExposureTime { get; set; }
            public override void Open() { base.Open(); isOpen = true; }
            public override void Close() { SetStatus(SpectrometerStatus.Closed); isOpen = false; }
            protected override void threadStartExposure(bool UseTrigger) { }
            protected override void threadCancelExposure() { }
            protected override SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep)
            {
                throw new TimeoutException("Device does not answer.");
            }
        }

        [Fact]
        public void ExceptionInExposureThreadIsRethrown()
        {
            FailingSpectrometer spectr = new FailingSpectrometer();
            spectr.Open();
            spectr.StartExposure();
            DateTime limit = DateTime.Now.AddSeconds(5);
            while (spectr.Status != SpectrometerStatus.Failed && DateTime.Now < limit)
                Thread.Sleep(5);
            Assert.Throws<TimeoutException>(() => spectr.GetSpectrumData());
            spectr.CancelExposure();
            Assert.Equal(SpectrometerStatus.Idle, spectr.Status);
            spectr.Close();
        }
    }
}
