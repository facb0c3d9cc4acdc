// Stands in for the missing driver library RgbDriverKit: one spectrum with its acquisition data.
using System;

namespace RgbDriverKit
{
    /// <summary>
    /// A spectrum as read from a spectrometer, with exposure time, averaging and the processing applied.
    /// </summary>
    public class SpectrumData
    {
        /// <summary>Pixel values: the sum over Averaging before processing, the mean after it.</summary>
        public float[] Spectrum;
        /// <summary>Exposure time in seconds.</summary>
        public float ExposureTime;
        public int Averaging = 1;
        /// <summary>Start of the acquisition.</summary>
        public DateTime TimeStamp;
        /// <summary>Saturation: 0 none, 1 full scale, negative unknown.</summary>
        public float LoadLevel = -1;
        /// <summary>Detector temperature in °C.</summary>
        public float Temperature = float.NaN;
        /// <summary>Full scale of the ADC minus the offset.</summary>
        public float SaturationValue;
        public SpectrometerProcessing AppliedProcessingSteps;

        /// <summary>
        /// A copy with a spectrum of its own.
        /// </summary>
        internal SpectrumData Copy()
        {
            SpectrumData d = (SpectrumData)MemberwiseClone();
            d.Spectrum = (float[])Spectrum.Clone();
            return d;
        }
    }
}
