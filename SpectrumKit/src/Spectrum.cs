/*
 * Holds one spectrum as values over a wavelength grid and derives statistics from it. After Value
 * changes, CalcNewValues recomputes the extremes, integral, per-nm average, half-area wavelength,
 * noise level and peaks, and then passes the spectrum to its Colorimetry. CalcSelectionValues
 * computes the same statistics for a wavelength window. Peak thresholds are read from
 * SpectrumSettings at call time. The smoothing, offset, scaling and differentiation methods change
 * Value in place or swap in a new array, and they leave the derived fields stale until
 * CalcNewValues runs again.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace SpectrumKit
{
    public class Spectrum : ICloneable
    {
        /// <summary>
        /// Display labels for intensity units, in the same order as the file tokens on the next
        /// line.
        /// </summary>
        public static string[] intensityUnitDisplayStr = new string[] { "Intensity", "Intensity [arb. unit]", "ADC value", "Normalized ADC value", "Radiant power [nW/nm]", "Radiant power [photons/sec/nm]", "Irradiance [mW/m²/nm]", "Irradiance [uW/cm²/nm]", "Irradiance [photons/sec/cm²/nm]", "Radiance [W/sr/m²/nm]", "Radiance [uW/sr/cm²/nm]", "Radiance [photons/sec/sr/cm²/nm]", "Radiant intensity [W/sr/nm]", "Radiant intensity [photons/sec/sr/nm]", "Ratio", "Transmittance/Reflectance [ratio]", "Transmittance/Reflectance [%]", "Absorptance [ratio]", "Absorptance [%]", "Absorbance (log 10)", "Absorbance (log e)", "Extinction coeff. [l/mol/cm/nm]", "concentration [mol/l/nm]" };
        public static string[] intensityUnitFileStr = new string[] { "unknown", "arbitrary", "ADCvalue", "ADCnormalized", "nW/nm", "photons/sec/nm", "mW/m2/nm", "uW/cm2/nm", "photons/sec/cm2/nm", "W/sr/m2/nm", "uW/sr/cm2/nm", "photons/sec/sr/cm2/nm", "W/sr/nm", "photons/sec/sr/nm", "ratio", "transmReflRatio", "transmReflPercent", "absorptanceRatio", "absorptancePercent", "absorbanceLog10", "absorbanceLogE", "l/mol/cm/nm", "mol/l/nm", "transmittance" };

        /// <summary>
        /// Sets the size of the peak arrays, which caps how many peaks are stored. It is also the
        /// noise segment length for spectra longer than 200 points.
        /// </summary>
        private const int MaxPeakCount = 100;

        public string Name = "";
        public WavelengthData Lambdas;
        public double[] Value;
        public int Length, Averaging = 1;
        public double ValueMax, ValueMin, Integral, Average, Centroid, StandardDeviation;
        public double NoiseLevel;
        /// <summary>
        /// Noise bookkeeping: nlis is the segment length, nnli is the segment count, and inl holds
        /// the median step size CalcNewValues finds in each segment.
        /// </summary>
        private double[] inl;
        private int nlis, nnli;
        public double SelectionMax, SelectionMin, SelectionIntegral, SelectionAverage, SelectionCentroid, SelectionStandardDeviation;
        public Colorimetry Colors;
        /// <summary>
        /// Only the first PeakCount entries are meaningful. Positions and width edges are
        /// fractional pixel indices, and a width edge of -1 means no crossing was found.
        /// </summary>
        public double[] PeakPosIndex;
        public double[] PeakHeight;
        public double[] PeakWidthBeforeIndex;
        public double[] PeakWidthAfterIndex;
        public int PeakCount;
        public DateTime Date;
        public float ExposureTime;
        public IntensityUnits IntensityUnit;
        /// <summary>
        /// Converts DiagrColor to a Win32 colour integer and back, so the colour can be held as a
        /// number.
        /// </summary>
        public int DiagrColorAsInteger { get { return ColorTranslator.ToWin32(DiagrColor); } set { DiagrColor = ColorTranslator.FromWin32(value); } }
        public float CCDLoadLevel = -1, Temperature = -300f;
        public Color DiagrColor = Color.Empty;
        /// <summary>
        /// Wavelength of each pixel and its width, taken from Lambdas. The widths weight every
        /// integral.
        /// </summary>
        private double[] Lambda, pixelWidth;
        private bool selectionEnabled;

        public Spectrum(WavelengthData Lambdas)
        {
            this.Lambdas = Lambdas;
            Length = Lambdas.Length;
            Value = new double[Length];
            Lambda = Lambdas.Lambda;
            pixelWidth = Lambdas.PixelWidth;
            PeakCount = 0;
            ValueMax = 0;
            ValueMin = 0;
            Colors = new Colorimetry(Lambdas);
            // Example: Length 1024 gives segments of 100 and nnli = 1023/100 + 1 = 11. Length 150
            // gives a single segment covering the whole spectrum.
            if (Length > 200)
                nlis = MaxPeakCount;
            else
                nlis = Length;
            nnli = (Length - 1) / nlis + 1;
            inl = new double[nnli];

            PeakPosIndex = new double[MaxPeakCount];
            PeakHeight = new double[MaxPeakCount];
            PeakWidthBeforeIndex = new double[MaxPeakCount];
            PeakWidthAfterIndex = new double[MaxPeakCount];
        }

        public object Clone()
        {
            // MemberwiseClone copies references, so the copy still shares Lambdas, Colors, inl and
            // the wavelength arrays with this object. Only the value and peak arrays are
            // duplicated below.
            Spectrum copy = (Spectrum)MemberwiseClone();
            copy.Value = (double[])Value.Clone();
            copy.PeakPosIndex = (double[])PeakPosIndex.Clone();
            copy.PeakHeight = (double[])PeakHeight.Clone();
            copy.PeakWidthBeforeIndex = (double[])PeakWidthBeforeIndex.Clone();
            copy.PeakWidthAfterIndex = (double[])PeakWidthAfterIndex.Clone();
            return copy;
        }

        public void CalcNewValues()
        {
            int i;
            double x, y;
            double LargeIn, SmallIn, IntFact;
            double NoiseFactor;
            double b, c;

            LargeIn = Value[0];
            SmallIn = Value[0];
            // Starting at minus half of each end pixel's contribution makes the loop produce a
            // trapezoid-style integral: end samples count half, inner samples count fully, and
            // each is weighted by pixel width.
            Integral = -(Value[0] * pixelWidth[0] + Value[Length - 1] * pixelWidth[Length - 1]) / 2;
            x = 0;
            y = 0;
            for (i = 0; i < Length; i++)
            {
                if (LargeIn < Value[i])
                    LargeIn = Value[i];
                if (SmallIn > Value[i])
                    SmallIn = Value[i];
                Integral += Value[i] * pixelWidth[i];
                y += Value[i];
                x += Value[i] * Value[i];
            }
            ValueMax = LargeIn;
            ValueMin = SmallIn;
            double absThreshold = SpectrumSettings.PeakAbsThreshold;
            double relThreshold = SpectrumSettings.PeakRelThreshold;
            double posThreshold = SpectrumSettings.PeakPosThreshold;
            double widthHeight = SpectrumSettings.PeakWidthHeight;
            // The integral divided by the wavelength span gives a mean intensity per nm. A
            // zero-width grid falls back to the first value.
            if (Lambdas.Maximum == Lambdas.Minimum)
                Average = Value[0];
            else
                Average = Integral / (Lambdas.Maximum - Lambdas.Minimum);
            // Centroid is set where the cumulative area first passes half the integral, midway
            // between the two pixels that straddle that point. The running sum starts with half
            // the first pixel to match the integral's end weighting. If the sum never passes half,
            // Maximum is used.
            if (Integral == 0)
                Centroid = (Lambdas.Maximum + Lambdas.Minimum) / 2;
            else
            {
                double part = Value[0] * pixelWidth[0] / 2;
                double half = Integral / 2;
                for (i = 1; i < Length; i++)
                {
                    part += Value[i] * pixelWidth[i];
                    if (part > half)
                    {
                        Centroid = (Lambda[i] + Lambda[i - 1]) / 2;
                        break;
                    }
                }
                if (i >= Length)
                    Centroid = Lambdas.Maximum;
            }
            // This is the spread of the sample values themselves, not of wavelength.
            StandardDeviation = StdDev(x, y, Length);

            // Every step |Value[a] - Value[b]| is at most ValueMax - ValueMin. Scaling by this
            // factor therefore maps steps into the int range, so they can be sorted as integers
            // while keeping resolution.
            IntFact = 2147483646.0 / (ValueMax - ValueMin);
	        int[] buf = new int[this.nlis - 1];
	        NoiseLevel = 0.0;
            int i1;
	        // Each segment's noise is the median absolute step between neighbours: index
	        // (nlis-1)/2 of the sorted buffer, which is 49 of 99 for 100-point segments.
	        // NoiseLevel is the mean over all segments. The last segment starts at Length - nlis
	        // so that it ends on the final point, and it overlaps its neighbour when Length isn't
	        // a multiple of nlis.
	        for (int i0 = 0; i0 < this.nnli; i0++) 
            {
                i1 = (i0 == (this.nnli - 1)) ? Length - nlis : (i0 * nlis);
		        for (i = 0; i < this.nlis-1; i++)
			        buf[i] = (int)(Math.Abs(this.Value[i1+i+1] - this.Value[i1+i]) * IntFact);
		        Array.Sort(buf);
		        this.inl[i0] = (double)buf[(this.nlis - 1) / 2] / IntFact;
		        NoiseLevel += this.inl[i0];
	        }
	        NoiseLevel /= this.nnli;

            // When NoiseLevel is not positive, peak search is skipped, and PeakCount and the peak
            // arrays keep their earlier contents.
            if (NoiseLevel > 0)
            {
                int Ind1 = 0;
                int Ind2 = 0;
                PeakCount = 0;
                // The scan has two states. While Ind2 is 0, Ind1 follows the lowest value so far.
                // A rise starts when a value beats that valley by absThreshold times the local
                // segment noise and Value*relThreshold also exceeds the valley. After that, Ind2
                // follows the highest value, and the peak is recorded once a value drops below it
                // by the same margin and Value/relThreshold is below it. For example, with
                // relThreshold 0.5 a rise needs more than twice the valley.
                for (i = 1; i < Length; i++)
                {
                    if (PeakCount == MaxPeakCount)
                        break;
                    // Zero, negative and NaN samples are ignored and never become a valley or a
                    // peak.
                    if (!(Value[i] > 0)) continue;
                    if (Ind2 == 0)
                    {
                        if (Value[i] < Value[Ind1])
                            Ind1 = i;
                        else if (Value[i] - absThreshold * inl[i/nlis] > Value[Ind1])
                            if (Value[i] * relThreshold > Value[Ind1])
                            {
                                Ind2 = i;
                            }
                    }
                    else
                    {
                        if (Value[i] > Value[Ind2])
                            Ind2 = i;
                        else if (Value[i] + absThreshold * inl[i/nlis] < Value[Ind2])
                            if (Value[i] / relThreshold < Value[Ind2])
                            {
                                PeakPosIndex[PeakCount] = Ind2;
                                PeakHeight[PeakCount] = Value[Ind2];
                                // For now, the before and after slots hold the valley indices that
                                // bound each peak. The valley that ends one peak is the start
                                // valley of the next, and the last peak ends at the final Ind1.
                                PeakWidthBeforeIndex[PeakCount] = Ind1;
                                if (PeakCount > 0) PeakWidthAfterIndex[PeakCount - 1] = Ind1;
                                PeakCount++;
                                Ind1 = i;
                                Ind2 = 0;
                            }
                    }
                }
                if (PeakCount > 0)
                    PeakWidthAfterIndex[PeakCount - 1] = Ind1;
                //Пересчет пиков
                for (i = 0; i < PeakCount; i++)
                {
                    // b is half the area above PosThreshold between the bounding valleys. The
                    // position is where the running excess reaches b, interpolated inside pixel j,
                    // which is taken to span j-0.5 to j+0.5. Example: excesses 1, 2, 1 at pixels
                    // 4, 5, 6 give b = 2. At j = 5, c = 3 and pv_st = 1, so the position is 5 +
                    // (2-1)/(3-1) - 0.5 = 5.0.
                    double PosThreshold = PeakHeight[i] * posThreshold;
                    b = 0;
                    for (int j = (int)PeakWidthBeforeIndex[i]; j <= PeakWidthAfterIndex[i]; j++)
                        if (Value[j] > PosThreshold)
                            b += Value[j] - PosThreshold;
                    b *= 0.5;
                    c = 0;
                    for (int j = (int)PeakWidthBeforeIndex[i]; j <= PeakWidthAfterIndex[i]; j++)
                    {
                        if (Value[j] > PosThreshold)
                        {
                            c += Value[j] - PosThreshold;
                            if (c >= b)
                            {
                                double pv_st = c - Value[j] + PosThreshold;
                                PeakPosIndex[i] = j + (b - pv_st) / (c - pv_st) - 0.5;
                                break;
                            }
                        }
                    }
                    // The width slots still hold valley indices, so these loops use them as scan
                    // limits before overwriting them with the points where the curve crosses
                    // PeakHeight*widthHeight. Each crossing is linearly interpolated, and several
                    // crossings are averaged. Example: Value[j]=2, Value[j+1]=6 and a level of 5
                    // give j + 0.75.
                    NoiseFactor = PeakHeight[i] * widthHeight;
                    y = 0;
                    double xx = 0;
                    for (int j = (int)PeakWidthBeforeIndex[i]; j < PeakPosIndex[i]; j++)
                    {
                        if (Value[j] < NoiseFactor && Value[j + 1] > NoiseFactor)
                        {
                            y++;
                            xx = xx + j + (NoiseFactor - Value[j]) / (Value[j + 1] - Value[j]);
                        }
                    }
                    if (y == 0)
                        PeakWidthBeforeIndex[i] = -1;
                    else
                        PeakWidthBeforeIndex[i] = xx / y;
                    y = 0;
                    xx = 0;
                    // The falling side is searched from the refined position up to the end valley,
                    // looking for downward crossings.
                    for (int j = (int)PeakPosIndex[i]; j < PeakWidthAfterIndex[i]; j++)
                    {
                        if (Value[j] > NoiseFactor && Value[j + 1] < NoiseFactor)
                        {
                            y++;
                            xx = xx + j + (Value[j] - NoiseFactor) / (Value[j] - Value[j + 1]);
                        }
                    }
                    if (y == 0)
                        PeakWidthAfterIndex[i] = -1;
                    else
                        PeakWidthAfterIndex[i] = xx / y;
                }
            }

            // Colorimetry is updated last, after all statistics above are refreshed.
            Colors.SetSpectrum(this, true);
        }

        /// <summary>
        /// Sample standard deviation from the sum and the sum of squares, with n - 1 in the
        /// denominator. A variance made slightly negative by rounding is clamped to 0. An n of 0 or
        /// 1 gives 0.
        /// </summary>
        private double StdDev(double SquareSum, double Sum, int n)
        {
            double V;
            if (n > 1)
            {
                V = (SquareSum - Sum * Sum / n) / (n - 1);
                if (V < 0) return 0;
                return Math.Sqrt(V);
            }
            return 0;
        }

        /// <summary>
        /// Returns the first token of Name that parses as a number, splitting on space, colon,
        /// equals, tab and underscore and accepting comma decimals. For example, "Sample_T=12,5"
        /// gives 12.5. Returns NaN if no token parses.
        /// </summary>
        public double GetValueFromName()
        {
            char[] splitChars = { ' ', ':', '=', '\t', '_' };
            double result;
            string[] names = Name.Split(splitChars, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = names[i].Replace(",", ".");
                if (double.TryParse(names[i], NumberStyles.Any, CultureInfo.InvariantCulture, out result))
                    return result;
            }
            return double.NaN;
        }

        /// <summary>
        /// Returns the width in nm between the two edges found by CalcNewValues. If one edge is -1,
        /// the distance from the position to the found edge is doubled and returned negative. For
        /// example, a position at 500 nm with a left edge at 498 nm gives -4. With no edges found,
        /// the result is 0.
        /// </summary>
        public double GetPeakWidth_nm(int peak)
        {
            if (PeakWidthBeforeIndex[peak] >= 0)
            {
                if (PeakWidthAfterIndex[peak] >= 0)
                {
                    return Lambdas.GetLambdaFromPixel(PeakWidthAfterIndex[peak]) - Lambdas.GetLambdaFromPixel(PeakWidthBeforeIndex[peak]);
                }
                else
                {
                    return -(Lambdas.GetLambdaFromPixel(PeakPosIndex[peak]) - Lambdas.GetLambdaFromPixel(PeakWidthBeforeIndex[peak])) * 2;
                }
            }
            else
            {
                if (PeakWidthAfterIndex[peak] >= 0)
                {
                    return -(Lambdas.GetLambdaFromPixel(PeakWidthAfterIndex[peak]) - Lambdas.GetLambdaFromPixel(PeakPosIndex[peak])) * 2;
                }
                else
                {
                    return 0;
                }
            }
        }

        public void CalcSelectionValues(double selectionStart, double selectionEnd)
        {
            int i, sS, sE;
            double LargeIn, SmallIn, y;
            double LogSum;
            double Sample;

            // A negative start turns the selection off and sets every selection statistic to NaN.
            selectionEnabled = selectionStart >= 0;

            if (!selectionEnabled)
            {
                SelectionAverage = double.NaN;
                SelectionCentroid = double.NaN;
                SelectionIntegral = double.NaN;
                SelectionMax = double.NaN;
                SelectionMin = double.NaN;
                SelectionStandardDeviation = double.NaN;
                return;
            }

            // Each bound snaps to the nearest pixel: move to the first wavelength not below the
            // bound, then step back if the previous pixel is closer. Example: on grid 400, 401,
            // 402 with start 400.4, the scan reaches 401, and since 0.6 > 0.4, sS becomes 0. The
            // end search continues from sS, so an end below the start gives sE = sS.
            i = 0;
            while (selectionStart > Lambda[i] && i < Length - 1) i++;
            if (i > 0 && Lambda[i] - selectionStart > selectionStart - Lambda[i - 1]) i--;
            sS = i;
            while (selectionEnd > Lambda[i] && i < Length - 1) i++;
            if (i > sS && Lambda[i] - selectionEnd > selectionEnd - Lambda[i - 1]) i--;
            sE = i;
            LargeIn = double.MinValue;
            SmallIn = double.MaxValue;
            // Uses the same half-weighted ends, per-nm average and half-area wavelength as
            // CalcNewValues, limited to pixels sS through sE.
            SelectionIntegral = -(Value[sS] * pixelWidth[sS] + Value[sE] * pixelWidth[sE]) / 2;
            y = 0;
            LogSum = 0;
            for (i = sS; i <= sE; i++)
            {
                Sample = Value[i];
                if (LargeIn < Sample)
                    LargeIn = Sample;
                if (SmallIn > Sample)
                    SmallIn = Sample;
                SelectionIntegral += Sample * pixelWidth[i];
                LogSum += Sample;
                y += Sample * Sample;
            }
            SelectionMax = LargeIn;
            SelectionMin = SmallIn;
            if (sS == sE)
                SelectionAverage = Value[sS] ;
            else
                SelectionAverage = SelectionIntegral / (Lambda[sE] - Lambda[sS]);
            if (SelectionIntegral == 0)
                SelectionCentroid = (Lambda[sE] + Lambda[sS]) / 2;
            else
            {
                double x = Value[sS] * pixelWidth[sS] / 2;
                double y1 = SelectionIntegral / 2;
                for (i = sS+1; i <= sE; i++)
                {
                    x += Value[i] * pixelWidth[i];
                    if (x > y1)
                    {
                        SelectionCentroid = (Lambda[i] + Lambda[i - 1]) / 2;
                        break;
                    }
                }
                if (i > sE)
                    SelectionCentroid = Lambda[sE];
            }
            SelectionStandardDeviation = StdDev(y, LogSum, sE - sS + 1);
        }

        public bool SelectionEnabled {
            get { return selectionEnabled; }
        }

        /// <summary>
        /// Does linear interpolation on an ascending grid. An exact grid match returns its own
        /// sample, and wavelengths outside the grid clamp to the first or last sample. Example:
        /// wavelengths 500 and 502 with values 10 and 20 give 15 at 501. Fewer than two points
        /// throws.
        /// </summary>
        public double InterpolateValue(double myLambda)
        {
            if (Length < 2)
                throw new Exception("Not enough data points in spectrum");
            int i = 0;
            while (i != Lambda.Length)
            {
                if (Lambda[i] == myLambda)
                    return Value[i];
                if (Lambda[i] > myLambda)
                    break;
                i++;
            }
            if (i == 0)
                return Value[0];
            if (i == Lambda.Length)
                return Value[i - 1];
            double w = (Value[i] - Value[i - 1]) / (Lambda[i] - Lambda[i - 1]);
            return Value[i - 1] + w * (myLambda - Lambda[i - 1]);
        }

        public void SubtractOffset(double Offset)
        {
            for (int i = 0; i < Length; i++)
            {
                Value[i] -= Offset;
            }
        }

        public void Multiply(double factor)
        {
            for (int i = 0; i < Length; i++)
            {
                Value[i] *= factor;
            }
        }

        /// <summary>
        /// Forward difference per pixel, not divided by the wavelength step. The last sample has no
        /// successor and becomes 0.
        /// </summary>
        public void Differentiate()
        {
            for (int i = 1; i < Length ; i++)
                Value[i-1] = Value[i] - Value[i-1];
            Value[Length - 1] = 0;
        }

        /// <summary>
        /// Moving average over Before points back and After points forward, so an even window leans
        /// backward. Points 5 uses 2 + 1 + 2 = 5 samples, and Points 4 uses 2 + 1 + 1 = 4.
        /// Positions past either end repeat the end values. Value is replaced by a new array.
        /// </summary>
        public void ApplySmoothing(int Points)
        {
            int Before = (int)(Points/ 2f + 0.25f);
            int After = (int)(Points / 2f - 0.25f);
            int Total = Before + After + 1;
            double[] pv_Temp = new double[Length];
            for (int i = 0; i < Length; i++)
            {
                double sum = 0;
                for (int j = i - Before; j <= i + After; j++)
                {
                    if (j < 0)
                        sum += Value[0];
                    else if (j >= Length)
                        sum += Value[Length - 1];
                    else
                        sum += Value[j];
                }
                pv_Temp[i] = sum / Total;
            }
            Value = pv_Temp;
        }

        /// <summary>
        /// The weights Before - |j|, for j from -(Before-1) to Before-1, sum to Before squared,
        /// which is the divisor. Example: Points 3 gives Before 2 and weights 1, 2, 1 with a total
        /// of 4. Positions past either end repeat the end values.
        /// </summary>
        public void ApplyTriangularSmoothing(int Points)
        {
            int Before = (int)(Points / 2f + 0.25f) + 1;
            int Total = Before * Before;

            double[] pv_Temp = new double[Length];
            for (int i = 0; i < Length; i++)
            {
                double sum = 0;
                for (int j = -Before + 1; j < Before; j++)
                {
                    if (i + j < 0)
                        sum += (Before - Math.Abs(j)) * Value[0];
                    else if (i + j >= Length)
                        sum += (Before - Math.Abs(j)) * Value[Length - 1];
                    else
                        sum += (Before - Math.Abs(j)) * Value[i + j];
                }
                pv_Temp[i] = sum / Total;
            }
            Value = pv_Temp;
        }

        public void ApplySavitzkyGolaySmoothing(int Points, int Order)
        {
            // The filter writes into a fresh array, which then replaces Value.
            ScienceKit.SavitzkyGolay p1 = new ScienceKit.SavitzkyGolay(Points, 0, Order);
            double[] Temp = new double[Length];
            p1.Apply(Value, Temp);
            Value = Temp;
        }

        /// <summary>
        /// Index of the highest peak, taking the first one on ties, or -1 when PeakCount is 0.
        /// </summary>
        public int StrongestPeak {
            get {
                int sp = -1;
                double v = double.MinValue;
                for (int i = 0; i < PeakCount; i++) {
                    if (PeakHeight[i] > v) {
                        v = PeakHeight[i];
                        sp = i;
                    }
                }
                return sp;
            }
        }

        /// <summary>
        /// Prefixed units are scaled to their base SI unit before engineering formatting, for
        /// example nW to W by 1e-9, so the formatter picks the prefix. Percentage units are
        /// multiplied by 100 and shown with four digits. The value passes through float.
        /// </summary>
        public string FormatDoubleWithIntensityUnit(double value)
        {
            switch (IntensityUnit)
            {
                case IntensityUnits.nWnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-9f) + "W/nm";
                case IntensityUnits.Photonssecnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s/nm";
                case IntensityUnits.mWm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-3f) + "W/m²/nm";
                case IntensityUnits.uWcm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-6f) + "W/cm²/nm";
                case IntensityUnits.Photonssecm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s/cm²/nm";
                case IntensityUnits.Wsrm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "W/sr/m²/nm";
                case IntensityUnits.uWsrcm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-6f) + "W/sr/cm²/nm";
                case IntensityUnits.Photonssecsrcm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s/sr/cm²/nm";
                case IntensityUnits.Wsrnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "W/sr/nm";
                case IntensityUnits.Photonssecsrnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s/sr/nm";
                case IntensityUnits.TransmittancePercentage:
                case IntensityUnits.AbsorptancePercentage:
                    return ScienceKit.NumberConversion.FormatFloat((float)value * 100f, 4) + " %";
                default:
                    return ScienceKit.NumberConversion.FormatFloat((float)value, 6);
            }
        }

        /// <summary>
        /// Uses the same scaling for a value already integrated over wavelength, so the trailing
        /// /nm is dropped. Percentage units fall through to the plain default.
        /// </summary>
        public string FormatDoubleWithIntegratedIntensityUnit(double value)
        {
            switch (IntensityUnit)
            {
                case IntensityUnits.nWnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-9f) + "W";
                case IntensityUnits.Photonssecnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s";
                case IntensityUnits.mWm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-3f) + "W/m²";
                case IntensityUnits.uWcm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-6f) + "W/cm²";
                case IntensityUnits.Photonssecm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s/cm²";
                case IntensityUnits.Wsrm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "W/sr/m²";
                case IntensityUnits.uWsrcm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value * 1e-6f) + "W/sr/cm²";
                case IntensityUnits.Photonssecsrcm2nm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s/sr/cm²";
                case IntensityUnits.Wsrnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "W/sr";
                case IntensityUnits.Photonssecsrnm:
                    return ScienceKit.NumberConversion.FormatFloatEngUnits((float)value) + "Photons/s/sr";
                default:
                    return ScienceKit.NumberConversion.FormatFloat((float)value, 6);
            }
        }

        /// <summary>
        /// Depends on enum order: Ratio and every member declared after it count as relative.
        /// </summary>
        public bool IntensityUnitIsRelative { get { return (int)IntensityUnit >= (int)IntensityUnits.Ratio; } }

        /// <summary>
        /// Only the two power-based irradiance units count; the photon irradiance unit returns
        /// false.
        /// </summary>
        public bool IntensityUnitIsIrradiance { get { return IntensityUnit == IntensityUnits.mWm2nm || IntensityUnit == IntensityUnits.uWcm2nm; } }
    }

}
