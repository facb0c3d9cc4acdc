/*
 * Holds noise and signal readings for each measurement step and pixel, with results derived from
 * them. The constructor sizes both arrays from the step and pixel counts. The caller fills rows
 * and sets MeasuredSteps to the number of filled rows, which must not exceed NumSteps. Fit then
 * fits noise variance against signal over a pixel range to get SystemGain and DarkNoise.
 */
using System;
using ScienceKit;

namespace Waves {
    class PtcMeasurementData {
        public float[,] Noise;
        public float[,] Signal;
        public float NormalizationFactor;
        public float MaxNoise;
        /// <summary>
        /// Stays -1 until Fit has run.
        /// </summary>
        public float SystemGain = -1;
        public float[] SensitvityCalibration;
        public float DarkNoise;
        public float MaxAdc;

        public int MeasuredSteps;

        private int numSteps;
        private int pixelCount;

        public int NumSteps {
            get {
                return numSteps;
            }
        }

        public int PixelCount {
            get {
                return pixelCount;
            }
        }

        public FitBaseClass fit4;

        public PtcMeasurementData(int NumSteps, int PixelCount) {
            numSteps = NumSteps;
            pixelCount = PixelCount;
            Noise = new float[numSteps, pixelCount];
            Signal = new float[numSteps, pixelCount];
            SensitvityCalibration = new float[pixelCount];
        }

        /// <summary>
        /// Pixel range start..end is inclusive, and only the first MeasuredSteps rows are read.
        /// </summary>
        public void Fit(int start, int end, float limit) {
            fit4 = new ScienceKit.LinearFit();
            MaxAdc = 0;
            for (int i = 0; i < MeasuredSteps; i++)
                for (int b = start; b <= end; b++) {
                    if (Signal[i, b] > MaxAdc) MaxAdc = Signal[i, b];
                    // Samples above limit are left out of the fit but still raise MaxAdc.
                    if (Signal[i, b] > limit) continue;
                    fit4.AddPoint(Signal[i, b], Noise[i, b] * Noise[i, b]);
                }
            SystemGain = (float)(fit4 as LinearFit).Slope;
            // Square root of the fitted variance offset divided by the gain, e.g. offset 4 and
            // gain 0.5 give 4; a negative offset yields NaN.
            DarkNoise = (float)(Math.Sqrt((fit4 as LinearFit).Offset) / SystemGain);
        }
    }

}
