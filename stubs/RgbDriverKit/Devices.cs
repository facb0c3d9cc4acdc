// Stands in for the missing driver library RgbDriverKit: base classes of the other devices.
using System;

namespace RgbDriverKit
{
    /// <summary>
    /// Optical power meter.
    /// </summary>
    public abstract class OpticalPowermeter : Device
    {
        protected float minWavelength;
        protected float maxWavelength;
        /// <summary>Aperture diameter in mm.</summary>
        protected float apertureSize;

        /// <summary>Measured power in W.</summary>
        public abstract float Power { get; }

        /// <summary>Wavelength in nm used for the responsivity correction.</summary>
        public abstract float Wavelength { get; set; }
    }

    /// <summary>
    /// Monochromator with one or more gratings.
    /// </summary>
    public abstract class Monochromator : Device
    {
        protected int numGratings;
        protected string[] gratingName;
        protected float[] minWavelength;
        protected float[] maxWavelength;

        public event EventHandler WavelengthChanged;

        /// <summary>Wavelength in nm.</summary>
        public abstract double Wavelength { get; set; }

        public abstract bool WavelengthReached { get; }

        /// <summary>Index of the grating in use, 0 to NumGratings - 1.</summary>
        public abstract int Grating { get; set; }

        public int NumGratings
        {
            get { return numGratings; }
        }

        public float CurrentMinWavelength
        {
            get { return minWavelength[Grating]; }
        }

        public float CurrentMaxWavelength
        {
            get { return maxWavelength[Grating]; }
        }

        protected void OnWavelengthChanged()
        {
            if (WavelengthChanged != null)
                WavelengthChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Function generator.
    /// </summary>
    public abstract class FrequencyGenerator : Device
    {
        protected float maxFrequency;
        protected float maxVoltage;
        /// <summary>Indexed by (int)Waveforms.</summary>
        protected bool[] waveformAvailable = new bool[Enum.GetValues(typeof(Waveforms)).Length];

        /// <summary>Frequency in Hz.</summary>
        public abstract float Frequency { get; set; }

        /// <summary>Offset in V.</summary>
        public abstract float OffsetVoltage { get; set; }

        /// <summary>Amplitude in V.</summary>
        public abstract float Voltage { get; set; }

        public abstract bool Enabled { get; set; }

        public abstract Waveforms Waveform { get; set; }

        /// <summary>Duty cycle of the rectangular waveform, 0 to 1.</summary>
        public abstract float DutyCycle { get; set; }
    }

    /// <summary>
    /// Digital I/O interface.
    /// </summary>
    public abstract class DigitalInterface : Device
    {
        protected int numPins;

        public event EventHandler OutputChanged;

        public abstract bool GetPin(int pin);

        public abstract void SetPin(int pin, bool state);

        /// <summary>All pins, bit i for pin i.</summary>
        public abstract int AllPins { get; set; }

        protected void OnOutputChanged()
        {
            if (OutputChanged != null)
                OutputChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Temperature controller (climate chamber).
    /// </summary>
    public abstract class TempController : Device
    {
        protected float minTemp;
        protected float maxTemp;

        /// <summary>Target temperature in °C.</summary>
        public abstract float TargetTemp { get; set; }

        /// <summary>Actual temperature in °C.</summary>
        public abstract float ActualTemp { get; }

        public abstract bool SensorOK { get; }

        public abstract bool ActiveControl { get; set; }

        public abstract bool TargetReached { get; }
    }

    /// <summary>
    /// Device that controls its own temperature (e.g. a cooled detector).
    /// </summary>
    public interface ITemperatureControlled
    {
        float ActualTemperature { get; }
        bool CanSetTargetTemperature { get; }
        float TargetTemperature { get; set; }
        event EventHandler TargetTemperatureChanged;
        float MinTemperature { get; }
        float MaxTemperature { get; }
        float DefaultTemperature { get; }
        bool TargetTemperatureReached { get; }
        bool TemperatureControlEnabled { get; set; }
    }
}
