// Stands in for the missing driver library RgbDriverKit: a simulated spectrometer that needs no hardware.
using System;

namespace RgbDriverKit
{
    /// <summary>
    /// Simulated spectrometer: 2048 pixels from 345 to 854 nm plus 16 dark pixels, a 16-bit ADC with an
    /// offset of 1000 counts. It sees a mercury-argon calibration lamp on a weak halogen continuum and the
    /// light of an open, switched-on SimulatedLaser; each exposure adds dark current, shot and read noise
    /// and a slight nonlinearity, and takes as long as its exposure time.
    /// </summary>
    public class SimulatedSpectrometer : ThreadedCalibratedSpectrometer
    {
        private const int RealPixels = 2048;
        private const int DarkPixels = 16;
        private const float Offset = 1000;
        private const float FullScale = 65535;
        private const float ReadNoise = 4;
        /// <summary>Relative loss of signal at full scale.</summary>
        private const float Nonlinearity = 0.05f;
        private static readonly double[] factoryWavelengthCoefficients = { 345, 0.265, -8e-6, 0 };
        private static readonly float[] factoryNonlinearityCoefficients = { 1, -Nonlinearity / FullScale };
        /// <summary>Mercury and argon lines: wavelength in nm, peak signal in counts/s.</summary>
        private static readonly double[,] lampLines = {
            { 365.015, 4000 }, { 404.656, 9000 }, { 435.833, 20000 }, { 546.074, 30000 }, { 576.960, 6000 },
            { 579.066, 6500 }, { 696.543, 3000 }, { 706.722, 2500 }, { 738.398, 2000 }, { 750.387, 5000 },
            { 763.511, 9000 }, { 772.376, 2500 }, { 794.818, 3000 }, { 800.616, 2000 }, { 811.531, 6000 },
            { 826.452, 2000 }, { 842.465, 2500 } };

        private float[] signal;
        private float[] laserProfile;
        private readonly Random random = new Random();
        private float exposureTime = 0.1f;
        private DateTime threadStartTime;
        private int threadNumExposures;
        private float threadMaxLevel;

        /// <summary>
        /// Finds the one simulated spectrometer.
        /// </summary>
        public static SimulatedSpectrometer[] SearchDevices()
        {
            return new SimulatedSpectrometer[] { new SimulatedSpectrometer() };
        }

        public SimulatedSpectrometer()
        {
            modelName = "Simulated spectrometer";
            manufacturer = "Simulation";
            serialNo = "1";
            minExposureTime = 1e-4f;
            maxExposureTime = 60;
            maxAveraging = 1000;
            numDataValues = RealPixels + DarkPixels;
            numRealPixels = RealPixels;
            firstRealPixel = 0;
            firstDarkPixel = RealPixels;
            numDarkPixels = DarkPixels;
            availableProcessingSteps = SpectrometerProcessing.AdjustOffset | SpectrometerProcessing.CorrectNonlinearity |
                SpectrometerProcessing.SubtractDark | SpectrometerProcessing.RemovePermanentBadPixels |
                SpectrometerProcessing.NormalizeExposureTime |
                SpectrometerProcessing.SensitivityCalibrationSpectrum | SpectrometerProcessing.SensitivityCalibrationSpectrmSmoothing;
            defaultProcessingSteps = SpectrometerProcessing.AdjustOffset | SpectrometerProcessing.CorrectNonlinearity |
                SpectrometerProcessing.SubtractDark | SpectrometerProcessing.RemovePermanentBadPixels |
                SpectrometerProcessing.NormalizeExposureTime;
            canRestoreFactoryCalibration = true;
        }

        public override bool IsSameDeviceAs(Device OtherDevice)
        {
            return OtherDevice is SimulatedSpectrometer;
        }

        /// <summary>
        /// Computes the light on each pixel, starts the exposure thread and loads the user calibration.
        /// </summary>
        public override void Open()
        {
            Close();
            wavelengthCoefficients = (double[])factoryWavelengthCoefficients.Clone();
            ProcessingSteps = defaultProcessingSteps;
            ComputeSignal();
            threadSpecBuffer = new float[numDataValues];
            base.Open();
            isOpen = true;
            LoadUserCalibration();
        }

        public override void Close()
        {
            SetStatus(SpectrometerStatus.Closed);
            isOpen = false;
        }

        private void ComputeSignal()
        {
            Random pattern = new Random(1);
            signal = new float[numDataValues];
            laserProfile = new float[numDataValues];
            for (int i = 0; i < numDataValues; i++)
            {
                signal[i] = 200 + 100 * (float)pattern.NextDouble();    // dark current, counts/s
                if (i >= RealPixels)
                    continue;
                double l = 0, x = 1;
                foreach (double c in factoryWavelengthCoefficients)
                {
                    l += c * x;
                    x *= i;
                }
                // halogen lamp (black body at 3000 K) seen through a detector response around 600 nm
                double planck = Math.Pow(1000 / l, 5) / (Math.Exp(14388e3 / (l * 3000)) - 1);
                signal[i] += (float)(1500 * planck / 0.00434 * Math.Exp(-Math.Pow((l - 600) / 250, 2)));
                for (int k = 0; k < lampLines.GetLength(0); k++)
                    signal[i] += (float)(lampLines[k, 1] * Math.Exp(-Math.Pow((l - lampLines[k, 0]) / 0.6, 2) / 2));
                laserProfile[i] = (float)(2000 * Math.Exp(-Math.Pow((l - 532) / 0.3, 2) / 2));    // per mW
            }
        }

        public override float ExposureTime
        {
            get { return exposureTime; }
            set
            {
                if (Status > SpectrometerStatus.Idle)
                    throw new InvalidOperationException("Spectrometer is not idle");
                if (value < minExposureTime || value > maxExposureTime)
                    throw new ArgumentOutOfRangeException("ExposureTime", "Exposure time must be between " + minExposureTime + " and " + maxExposureTime + " s.");
                exposureTime = value;
                OnExposureTimeChanged();
            }
        }

        protected override void threadStartExposure(bool UseTrigger)
        {
            Array.Clear(threadSpecBuffer, 0, threadSpecBuffer.Length);
            threadAveraging = averaging;
            threadExposureTime = exposureTime;
            threadStartTime = DateTime.Now;
            threadNumExposures = 0;
            threadMaxLevel = 0;
        }

        protected override void threadCancelExposure()
        {
        }

        /// <summary>
        /// Adds each exposure whose time has passed; after the last one the sum goes to the queue.
        /// </summary>
        protected override SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep)
        {
            NewSpectrumAvailable = false;
            CanSleep = true;
            double elapsed = (DateTime.Now - threadStartTime).TotalSeconds;
            while (threadNumExposures < threadAveraging && elapsed >= threadExposureTime * (threadNumExposures + 1))
            {
                AddExposure();
                threadNumExposures++;
            }
            if (threadNumExposures < threadAveraging)
                return SpectrometerStatus.TakingSpectrum;
            SpectrumData d = new SpectrumData();
            d.Spectrum = (float[])threadSpecBuffer.Clone();
            d.ExposureTime = threadExposureTime;
            d.Averaging = threadAveraging;
            d.TimeStamp = threadStartTime;
            d.SaturationValue = FullScale;
            d.LoadLevel = (threadMaxLevel - Offset) / (FullScale - Offset);
            lock (spectraQueue)
                spectraQueue.Enqueue(d);
            NewSpectrumAvailable = true;
            return SpectrometerStatus.Idle;
        }

        private void AddExposure()
        {
            float laser = SimulatedLaser.EmittedPower;
            for (int i = 0; i < threadSpecBuffer.Length; i++)
            {
                float x = (signal[i] + laser * laserProfile[i]) * threadExposureTime;
                double gauss = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
                x += (float)(gauss * Math.Sqrt(x + ReadNoise * ReadNoise));
                float raw = Math.Min(FullScale, Math.Max(0, Offset + x * (1 - Nonlinearity * x / FullScale)));
                raw = (float)Math.Round(raw);
                threadSpecBuffer[i] += raw;
                // A clipped pixel counts with the light it got, so saturation reads as a load level above 1.
                threadMaxLevel = Math.Max(threadMaxLevel, raw >= FullScale ? Offset + x * (1 - Nonlinearity * x / FullScale) : raw);
            }
        }

        /// <summary>
        /// The factory calibration: true wavelengths and nonlinearity, no dark spectra or sensitivity.
        /// </summary>
        protected override void LoadDefaultCalibration(string Reason)
        {
            base.LoadDefaultCalibration(Reason);
            wavelengthCoefficients = (double[])factoryWavelengthCoefficients.Clone();
            nonlinearityCoefficients = (float[])factoryNonlinearityCoefficients.Clone();
        }
    }
}
