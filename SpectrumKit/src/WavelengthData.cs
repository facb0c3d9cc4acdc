using System;
using System.Drawing;
using ScienceKit;

namespace SpectrumKit
{
	/// <summary>
	/// Contains wavelength dependent information.
	/// </summary>
	public class WavelengthData
	{
		public double[] Lambda;
		public int Length;
		public double[] PixelWidth;

		// CIE color matching functions
		public double[] ColorFuncX;
		public double[] ColorFuncY;
		public double[] ColorFuncZ;
		public double[] ColorFuncX_dLambda;
		public double[] ColorFuncY_dLambda;
		public double[] ColorFuncZ_dLambda;
		public double[] ColorFuncX_CIE31_dLambda;	// Always contains CIE 1931 2° observer CMFs
		public double[] ColorFuncY_CIE31_dLambda;
		public double[] ColorFuncZ_CIE31_dLambda;

		public double[] LuminosityFunc;
		public double[] LuminosityFunc_dLambda;
		public double[] RefWhiteTable;

		public double RefWhiteXr, RefWhiteYr, RefWhiteZr, RefWhiteChromaX, RefWhiteChromaY;
		public double N;

		public double Maximum { get { return Lambda[Length - 1]; } }
		public double Minimum { get { return Lambda[0]; } }
		public double Center { get { return Lambda[Length / 2]; } }
		public double AvgPixelDispersion { get { return (Maximum - Minimum) / (Length - 1); } }

		public int ColorimetryStartIndex;
		public int ColorimetryEndIndex;

		// Daylight illuminant basis functions
		public double[] IllumD_S0;
		public double[] IllumD_S1;
		public double[] IllumD_S2;

		// TCS01-TCS14
		public double[][] CriTcs;

		/// <summary>
		/// Wavelength data from 360nm to 830nm with steps of 1nm.
		/// </summary>
		public static WavelengthData GenericWavelengths
		{
			get
			{
				// 471 samples cover 360..830 inclusive at 1 nm, so Lambda[i] = i + 360 ends
				// exactly at 830.
				WavelengthData wd = new WavelengthData(471);
				for (int i = 0; i < 471; i++)
					wd.Lambda[i] = i + 360;
				wd.CalcNewValues();
				return wd;
			}
		}

		/// <summary>
		/// Create a new WavelengthData structure for a given length. Lambdas should be set after instanciating the structure.
		/// </summary>
		/// <param name="Length">Length of wavelength data arrays.</param>
		public WavelengthData(int Length)
		{
			// At least two samples are needed because PixelWidth and AvgPixelDispersion divide by
			// neighbour spacing.
			if (Length < 2)
				throw new ArgumentException("Length of wavelength data must be at least 2.");

			this.Length = Length;
			Lambda = new double[Length];
			PixelWidth = new double[Length];

			ColorFuncX_dLambda = new double[Length];
			ColorFuncY_dLambda = new double[Length];
			ColorFuncZ_dLambda = new double[Length];

			LuminosityFunc_dLambda = new double[Length];

			ColorFuncX_CIE31_dLambda = new double[Length];
			ColorFuncY_CIE31_dLambda = new double[Length];
			ColorFuncZ_CIE31_dLambda = new double[Length];

			CriTcs = new double[14][];
		}

		/// <summary>
		/// Recalculates the color matching functions, the PixelWidths etc. Use this if you manipulated lambdas.
		/// </summary>
		public void CalcNewValues()
		{
			// Indices bound the 360..830 nm range; if the whole grid starts at or above 830 the
			// range collapses to index 0.
			ColorimetryStartIndex = 0;
			ColorimetryEndIndex = Length - 1;
			if (Lambda[0] >= 830.0)
				ColorimetryEndIndex = 0;

			int i;
			for (i = 1; i < Length; i++)
			{
				if (Lambda[i] < Lambda[i - 1])
					throw new Exception("Lambda values must be monotonically increasing.");
				// Keeps the last sample at or below 360 nm, so the range starts on the lowest edge
				// sample rather than inside the visible band.
				if (Lambda[i] <= 360.0)
					ColorimetryStartIndex = i;
				// Only the first sample reaching 830 nm is taken, because the end index is set
				// only while it still equals Length - 1.
				if (Lambda[i] >= 830.0 && ColorimetryEndIndex == Length - 1)
					ColorimetryEndIndex = i;
			}

			// Each width is half the span between neighbours, edges use one side only; for 1 nm
			// steps the inner widths are 1 and both ends 0.5.
			this.PixelWidth[0] = (Lambda[1] - Lambda[0]) / 2.0;
			for (i = 1; i < Length - 1; i++)
				this.PixelWidth[i] = (Lambda[i + 1] - Lambda[i - 1]) / 2.0;
			this.PixelWidth[Length - 1] = (Lambda[Length - 1] - Lambda[Length - 2]) / 2.0;

			LuminosityFunc = ColorimetryTables.GetLuminosityFunction(SpectrumSettings.LuminosityFunction, Lambda);
			RefWhiteTable = ColorimetryTables.GetLampSpectrum(SpectrumSettings.ReferenceWhite, Lambda);

			// CIE 1931 values are always filled into the CIE31 arrays first, before ColorFuncX..Z
			// may be replaced by the selected observer below.
			ColorFuncX = ColorimetryTables.GetColorMatchingFunction(ColorFunctions.CIE31, 0, Lambda);
			ColorFuncY = ColorimetryTables.GetColorMatchingFunction(ColorFunctions.CIE31, 1, Lambda);
			ColorFuncZ = ColorimetryTables.GetColorMatchingFunction(ColorFunctions.CIE31, 2, Lambda);
			double PixelWidth;
			for (int i2 = 0; i2 < Length; i2++)
			{
				PixelWidth = this.PixelWidth[i2];
				ColorFuncX_CIE31_dLambda[i2] = ColorFuncX[i2] * PixelWidth;
				ColorFuncY_CIE31_dLambda[i2] = ColorFuncY[i2] * PixelWidth;
				ColorFuncZ_CIE31_dLambda[i2] = ColorFuncZ[i2] * PixelWidth;
			}

			if (SpectrumSettings.ColorFuncs == ColorFunctions.CIE64)
			{
				ColorFuncX = ColorimetryTables.GetColorMatchingFunction(SpectrumSettings.ColorFuncs, 0, Lambda);
				ColorFuncY = ColorimetryTables.GetColorMatchingFunction(SpectrumSettings.ColorFuncs, 1, Lambda);
				ColorFuncZ = ColorimetryTables.GetColorMatchingFunction(SpectrumSettings.ColorFuncs, 2, Lambda);
			}

			// N is the Y integral of the reference white; a zero sum becomes MaxValue so dividing
			// by N gives near zero instead of infinity.
			N = 0.0;
			for (int i3 = 0; i3 < Length; i3++)
			{
				PixelWidth = this.PixelWidth[i3];

				ColorFuncX_dLambda[i3] = ColorFuncX[i3] * PixelWidth;
				ColorFuncY_dLambda[i3] = ColorFuncY[i3] * PixelWidth;
				ColorFuncZ_dLambda[i3] = ColorFuncZ[i3] * PixelWidth;
				N += ColorFuncY[i3] * RefWhiteTable[i3] * PixelWidth;
				LuminosityFunc_dLambda[i3] = LuminosityFunc[i3] * PixelWidth;
			}

			if (N == 0.0)
				N = double.MaxValue;

			RefWhiteChromaX = ColorimetryTables.IlluminantWhitePointsChromaX[(int)SpectrumSettings.ReferenceWhite, (int)SpectrumSettings.ColorFuncs];
			RefWhiteChromaY = ColorimetryTables.IlluminantWhitePointsChromaY[(int)SpectrumSettings.ReferenceWhite, (int)SpectrumSettings.ColorFuncs];
			// White point normalised to Y = 1: X = x/y, Z = (1 - x - y)/y.
			RefWhiteXr = RefWhiteChromaX / RefWhiteChromaY;
			RefWhiteYr = 1.0;
			RefWhiteZr = (1.0 - RefWhiteChromaX - RefWhiteChromaY) / RefWhiteChromaY;

			IllumD_S0 = ColorimetryTables.GetIlluminantDCoeff(0, Lambda);
			IllumD_S1 = ColorimetryTables.GetIlluminantDCoeff(1, Lambda);
			IllumD_S2 = ColorimetryTables.GetIlluminantDCoeff(2, Lambda);

			for (int i4 = 0; i4 < 14; i4++)
				CriTcs[i4] = ColorimetryTables.GetCriTestColorSample(i4, Lambda);
		}

		/// <summary>
		/// Returns wavelength of pixel position. Interpolates between lambdas.
		/// </summary>
		/// <param name="pixel">Pixel position.</param>
		/// <returns>Wavelength at the given pixel position.</returns>
		public double GetLambdaFromPixel(double pixel)
		{
			// Truncation plus the early returns clamp to the grid ends, so pixels below 1 or at or
			// past Length - 1 return an end wavelength without interpolating.
			int pixelI = (int)pixel;
			if (pixelI >= Length - 1)
				return Lambda[Length - 1];
			if (pixelI <= 0)
				return Lambda[0];
			return Lambda[pixelI] + (Lambda[pixelI + 1] - Lambda[pixelI]) * (pixel - pixelI);
		}

		/// <summary>
		/// Returns pixel position for a given wavelength. Returns postion of closest lambda.
		/// </summary>
		/// <param name="lambda">Wavelength.</param>
		/// <returns>Pixel position of closest match.</returns>
		public int GetPixelFromLambda(double lambda)
		{
			int pixel = 0;
			// Linear scan needs Lambda ascending; stops at the first sample not below lambda or at
			// the last index.
			while (lambda > Lambda[pixel] && pixel < Length - 1)
				pixel++;
			// Steps back when the previous sample is strictly closer; a tie keeps the higher
			// index.
			if (pixel > 0 && Lambda[pixel] - lambda > lambda - Lambda[pixel-1])
				pixel--;
			return pixel;
		}

		/// <summary>
		/// Return a System.Drawing.Color for a given wavelength, depicting the the perceived color of a pure spectrum.
		/// Uses pixel positions, doesn't interpolate.
		/// </summary>
		/// <param name="lambda">Wavelength</param>
		/// <returns>Perceived spectrum color.</returns>
		public Color GetScreenColorFromLambda(double lambda)
		{
			int pixel = GetPixelFromLambda(lambda);

			double r = ColorFuncX[pixel];
			double g = ColorFuncY[pixel];
			double b = ColorFuncZ[pixel];

			// linear XYZ -> RGB
			double R = 3.240478992462158 * r - 1.5371500253677368 * g - 0.49853500723838806 * b;
			double G = -0.9692559838294983 * r + 1.875991940498352 * g + 0.04155600070953369 * b;
			double B = 0.05564799904823303 * r - 0.20404300093650818 * g + 1.0573110580444336 * b;

			// clamping
			R /= 1.5;
			G /= 1.5;
			B /= 1.5;

			double max = Math.Max(R, Math.Max(G, B));
			if (max > 1.0)
			{
				R /= max;
				G /= max;
				B /= max;
			}
			// Negative channels are outside the gamut and are cut to 0 after normalising, so
			// Math.Pow never gets a negative base.
			if (R < 0.0) R = 0.0;
			if (G < 0.0) G = 0.0;
			if (B < 0.0) B = 0.0;

			// linear -> gamma
			R = Math.Pow(R, 1.0 / 2.2f);
			G = Math.Pow(G, 1.0 / 2.2f);
			B = Math.Pow(B, 1.0 / 2.2f);

			return Color.FromArgb((int)(R * 255), (int)(G * 255), (int)(B * 255));
		}

		/// <summary>
		/// Returns a System.Drawing.Color for a given ChromaX and ChromaY, depicting the perceived color of a pure spectrum.
		/// </summary>
		/// <param name="ChromaX">ChromaX</param>
		/// <param name="ChromaY">ChromaY</param>
		/// <returns>Perceived spectrum color.</returns>
		public static Color GetScreenColorFromXY(double ChromaX, double ChromaY)
		{
			// Chromaticity is lifted to XYZ with Y fixed at 1; ChromaY must be nonzero.
			double y = 1.0;
			double x = y / ChromaY * ChromaX;
			double z = y / ChromaY * (1.0 - ChromaX - ChromaY);

			// linear XYZ -> RGB
			double R = 3.240478992462158 * x - 1.5371500253677368 * y - 0.49853500723838806 * z;
			double G = -0.9692559838294983 * x + 1.875991940498352 * y + 0.04155600070953369 * z;
			double B = 0.05564799904823303 * x - 0.20404300093650818 * y + 1.0573110580444336 * z;

			// clamping
			R /= 1.3f;
			G /= 1.3f;
			B /= 1.3f;

			double max = Math.Max(R, Math.Max(G, B));
			if (max > 1.0)
			{
				R /= max;
				G /= max;
				B /= max;
			}
			if (R < 0.0) R = 0.0;
			if (G < 0.0) G = 0.0;
			if (B < 0.0) B = 0.0;

			// linear -> gamma
			R = Math.Pow(R, 1.0 / 2.2f);
			G = Math.Pow(G, 1.0 / 2.2f);
			B = Math.Pow(B, 1.0 / 2.2f);

			return Color.FromArgb((int)(R * 255), (int)(G * 255), (int)(B * 255));
		}
	}
}
