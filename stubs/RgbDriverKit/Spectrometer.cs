// Stands in for the missing driver library RgbDriverKit: the base class of all spectrometers.
using System;

namespace RgbDriverKit
{
    /// <summary>
    /// Base class of all spectrometers: exposure time, averaging, exposure cycle, wavelengths, I/O pins and trigger.
    /// </summary>
    public abstract class Spectrometer : Device
    {
        protected int pixelCount;
        protected float minExposureTime;
        protected float maxExposureTime;
        protected int averaging = 1;
        protected int maxAveraging = 1;
        protected double[] wavelengthCoefficients = new double[] { 0, 1, 0, 0 };
        protected int numIOPins;
        private bool useExternalTrigger;
        private bool externalTriggerRisingEdge = true;

        /// <summary>
        /// Raised when the exposure time has changed.
        /// </summary>
        public event EventHandler ExposureTimeChanged;

        /// <summary>
        /// Raised when the averaging has changed.
        /// </summary>
        public event EventHandler AveragingChanged;

        /// <summary>
        /// Exposure time in seconds.
        /// </summary>
        public abstract float ExposureTime { get; set; }

        /// <summary>
        /// Number of exposures averaged for each spectrum, 1 to MaxAveraging.
        /// </summary>
        public virtual int Averaging
        {
            get { return averaging; }
            set
            {
                if (value < 1 || value > maxAveraging)
                    throw new ArgumentOutOfRangeException("Averaging", "Averaging must be between 1 and " + maxAveraging + ".");
                averaging = value;
                OnAveragingChanged();
            }
        }

        /// <summary>
        /// Starts one (averaged) exposure and returns at once.
        /// </summary>
        public abstract void StartExposure();

        /// <summary>
        /// Stops a running exposure; pending spectra are discarded.
        /// </summary>
        public abstract void CancelExposure();

        /// <summary>
        /// Number of finished spectra that have not been read.
        /// </summary>
        public abstract int AvailableSpectra { get; }

        public abstract SpectrometerStatus Status { get; }

        /// <summary>
        /// Returns and consumes the next finished spectrum.
        /// </summary>
        public abstract float[] GetSpectrum();

        /// <summary>
        /// Start time of the last spectrum.
        /// </summary>
        public abstract DateTime TimeStamp { get; }

        /// <summary>
        /// Saturation of the last spectrum: 0 none, 1 full scale, negative unknown.
        /// </summary>
        public abstract float LoadLevel { get; }

        /// <summary>
        /// Wavelength of each pixel in nm, the polynomial of WavelengthCoefficients over the pixel index.
        /// </summary>
        public virtual double[] GetWavelengths()
        {
            double[] result = new double[pixelCount];
            for (int i = 0; i < pixelCount; i++)
            {
                double x = 1, sum = 0;
                for (int k = 0; k < wavelengthCoefficients.Length; k++)
                {
                    sum += wavelengthCoefficients[k] * x;
                    x *= i;
                }
                result[i] = sum;
            }
            return result;
        }

        public int PixelCount
        {
            get { return pixelCount; }
        }

        public float MinExposureTime
        {
            get { return minExposureTime; }
        }

        public float MaxExposureTime
        {
            get { return maxExposureTime; }
        }

        public int MaxAveraging
        {
            get { return maxAveraging; }
        }

        public double[] WavelengthCoefficients
        {
            get { return wavelengthCoefficients; }
            set { wavelengthCoefficients = value; }
        }

        public int NumIOPins
        {
            get { return numIOPins; }
        }

        /// <summary>
        /// Levels of the I/O pins, bit i for pin i.
        /// </summary>
        public virtual int IOPins
        {
            get { return 0; }
        }

        /// <summary>
        /// Configures an I/O pin; false if the configuration is not supported.
        /// </summary>
        public virtual bool SetIOPinConfiguration(int pin, SpectrometerIOConfiguration config)
        {
            if (pin < 0 || pin >= numIOPins)
                throw new ArgumentOutOfRangeException("pin", "Pin number out of range.");
            return false;
        }

        public virtual SpectrometerIOConfiguration GetIOPinConfiguration(int pin)
        {
            if (pin < 0 || pin >= numIOPins)
                throw new ArgumentOutOfRangeException("pin", "Pin number out of range.");
            return SpectrometerIOConfiguration.Input;
        }

        /// <summary>
        /// Sets an output pin high or low.
        /// </summary>
        public void SetIOPin(int pin, bool state)
        {
            if (!SetIOPinConfiguration(pin, state ? SpectrometerIOConfiguration.writeHigh : SpectrometerIOConfiguration.writeLow))
                throw new NotSupportedException("The pin cannot be used as an output.");
        }

        public bool GetIOPin(int pin)
        {
            if (pin < 0 || pin >= numIOPins)
                throw new ArgumentOutOfRangeException("pin", "Pin number out of range.");
            return (IOPins & (1 << pin)) != 0;
        }

        public virtual SpectrometerTriggerOptions TriggerOption
        {
            get { return SpectrometerTriggerOptions.TriggerStart; }
            set
            {
                if (value != SpectrometerTriggerOptions.TriggerStart)
                    throw new NotSupportedException("This trigger option is not supported.");
            }
        }

        /// <summary>
        /// True if the device offers the trigger option (only the one in use, as it can't be changed here).
        /// </summary>
        public bool TriggerOptionAvailable(SpectrometerTriggerOptions option)
        {
            return CanUseExternalTrigger && option == TriggerOption;
        }

        /// <summary>
        /// If true, the next exposure waits for the external trigger.
        /// </summary>
        public virtual bool UseExternalTrigger
        {
            get { return useExternalTrigger; }
            set
            {
                if (value && !CanUseExternalTrigger)
                    throw new NotSupportedException("This device has no external trigger.");
                useExternalTrigger = value;
            }
        }

        public virtual bool CanUseExternalTrigger
        {
            get { return false; }
        }

        public virtual bool ExternalTriggerRisingEdge
        {
            get { return externalTriggerRisingEdge; }
            set { externalTriggerRisingEdge = value; }
        }

        public virtual bool CanReadTemperature
        {
            get { return false; }
        }

        /// <summary>
        /// Detector temperature in °C.
        /// </summary>
        public virtual float Temperature
        {
            get { throw new NotSupportedException("This device has no temperature sensor."); }
        }

        protected void OnExposureTimeChanged()
        {
            if (ExposureTimeChanged != null)
                ExposureTimeChanged(this, EventArgs.Empty);
        }

        protected void OnAveragingChanged()
        {
            if (AveragingChanged != null)
                AveragingChanged(this, EventArgs.Empty);
        }
    }
}
