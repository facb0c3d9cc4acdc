using System;

namespace SpectrumKit
{
	/// <summary>
	/// Colour figures of a spectrum on the wavelength scale it is bound to: tristimulus values, chromaticity,
	/// CIELAB and LCh, RGB, correlated colour temperature, luminous flux and illuminance.
	/// </summary>
	public class Colorimetry
	{
		private WavelengthData lambdas;

		// Primaries xr, yr, xg, yg, xb, yb and white point xw, yw of each RGBSpaces member
		private static readonly double[][] RgbPrimaries = {
			new double[] { 0.64, 0.33, 0.30, 0.60, 0.15, 0.06, 0.3127, 0.3290 },
			new double[] { 0.64, 0.33, 0.21, 0.71, 0.15, 0.06, 0.3127, 0.3290 },
			new double[] { 0.67, 0.33, 0.21, 0.71, 0.14, 0.08, 0.3101, 0.3162 },
			new double[] { 0.64, 0.33, 0.29, 0.60, 0.15, 0.06, 0.3127, 0.3290 },
			new double[] { 0.7347, 0.2653, 0.1152, 0.8264, 0.1566, 0.0177, 0.3457, 0.3585 },
			new double[] { 0.64, 0.33, 0.30, 0.60, 0.15, 0.06, 0.3127, 0.3290 } };

		public double X { get; private set; }
		public double Y { get; private set; }
		public double Z { get; private set; }
		public double ChromaX { get; private set; }
		public double ChromaY { get; private set; }
		public double Lab_L { get; private set; }
		public double Lab_a { get; private set; }
		public double Lab_b { get; private set; }
		public double Lab_C { get; private set; }
		/// <summary>
		/// Hue angle in degrees, 0 to 360.
		/// </summary>
		public double Lab_H { get; private set; }
		/// <summary>
		/// RGB in SpectrumSettings.RgbSpace, 0 to 1.
		/// </summary>
		public double RGB_R { get; private set; }
		public double RGB_G { get; private set; }
		public double RGB_B { get; private set; }
		/// <summary>
		/// Correlated colour temperature [K].
		/// </summary>
		public double ColorTemperature { get; private set; }
		/// <summary>
		/// Luminous flux [lm] of a spectrum in nW/nm, otherwise NaN.
		/// </summary>
		public double LuminousFlux { get; private set; }
		/// <summary>
		/// Illuminance [lx] of a spectrum in mW/m²/nm or uW/cm²/nm, otherwise NaN.
		/// </summary>
		public double Illuminance { get; private set; }

		public Colorimetry(WavelengthData l)
		{
			lambdas = l;
		}

		/// <summary>
		/// Recomputes all figures from the values of s if calculate is true.
		/// </summary>
		public void SetSpectrum(Spectrum s, bool calculate)
		{
			if (!calculate)
				return;
			WavelengthData l = lambdas;
			double[] v = s.Value;
			// Relative spectra (transmittance, reflectance) are seen in the reference white and scaled so that a
			// perfect white has Y = 1; other spectra give the plain integrals.
			bool relative = s.IntensityUnitIsRelative;
			double scale = 1 / l.N;
			if (s.IntensityUnit == IntensityUnits.TransmittancePercentage || s.IntensityUnit == IntensityUnits.AbsorptancePercentage)
				scale /= 100;
			double x = 0, y = 0, z = 0, x31 = 0, y31 = 0, z31 = 0, lum = 0;
			for (int i = l.ColorimetryStartIndex; i <= l.ColorimetryEndIndex; i++)
			{
				double p = relative ? v[i] * l.RefWhiteTable[i] * scale : v[i];
				x += p * l.ColorFuncX_dLambda[i];
				y += p * l.ColorFuncY_dLambda[i];
				z += p * l.ColorFuncZ_dLambda[i];
				x31 += p * l.ColorFuncX_CIE31_dLambda[i];
				y31 += p * l.ColorFuncY_CIE31_dLambda[i];
				z31 += p * l.ColorFuncZ_CIE31_dLambda[i];
				lum += v[i] * l.LuminosityFunc_dLambda[i];
			}
			X = x;
			Y = y;
			Z = z;
			ChromaX = x / (x + y + z);
			ChromaY = y / (x + y + z);

			// A light source is compared with the reference white at its own luminance.
			if (!relative)
			{
				x /= y;
				z /= y;
				y = 1;
			}
			double fx = LabF(x / l.RefWhiteXr), fy = LabF(y / l.RefWhiteYr), fz = LabF(z / l.RefWhiteZr);
			Lab_L = 116 * fy - 16;
			Lab_a = 500 * (fx - fy);
			Lab_b = 200 * (fy - fz);
			Lab_C = Math.Sqrt(Lab_a * Lab_a + Lab_b * Lab_b);
			Lab_H = Math.Atan2(Lab_b, Lab_a) * 180 / Math.PI;
			if (Lab_H < 0)
				Lab_H += 360;

			CalcRgb(x, y, z);
			ColorTemperature = CalcColorTemperature(x31, y31, z31);

			// The luminosity function is in lm/W.
			LuminousFlux = s.IntensityUnit == IntensityUnits.nWnm ? lum * 1E-9 : double.NaN;
			if (s.IntensityUnit == IntensityUnits.mWm2nm)
				Illuminance = lum * 1E-3;
			else if (s.IntensityUnit == IntensityUnits.uWcm2nm)
				Illuminance = lum * 1E-2;
			else
				Illuminance = double.NaN;
		}

		/// <summary>
		/// Black body spectral exitance [W/m²/nm] at temperature t [K] on the wavelengths of l.
		/// </summary>
		public static double[] GetBlackBodySpectrum(double t, WavelengthData l)
		{
			double[] result = new double[l.Length];
			for (int i = 0; i < result.Length; i++)
				result[i] = Planck(l.Lambda[i], t);
			return result;
		}

		/// <summary>
		/// CIE daylight illuminant of the correlated colour temperature cct [K] on the wavelengths of l, 100 at 560 nm.
		/// </summary>
		public static double[] GetCustomIlluminantD(double cct, WavelengthData l)
		{
			return ColorimetryTables.GetIlluminantD(cct, l.IllumD_S0, l.IllumD_S1, l.IllumD_S2);
		}

		private static double Planck(double nm, double t)
		{
			double lambda = nm * 1E-9;
			// first radiation constant 2 pi h c^2 [W m^2] per nm, second radiation constant h c / kB [m K]
			return 3.741771524664128E-16 / Math.Pow(lambda, 5) * 1E-9 / (Math.Exp(0.014387769599838155 / (lambda * t)) - 1);
		}

		private static double LabF(double t)
		{
			if (t > 216.0 / 24389)
				return Math.Pow(t, 1.0 / 3);
			return (24389.0 / 27 * t + 16) / 116;
		}

		private void CalcRgb(double x, double y, double z)
		{
			// XYZ to RGB from the primaries: rgb = P^-1 xyz / S, where S = P^-1 white scales the primaries.
			double[] p = RgbPrimaries[(int)SpectrumSettings.RgbSpace];
			double[,] m = new double[3, 3];
			for (int c = 0; c < 3; c++)
			{
				m[0, c] = p[2 * c] / p[2 * c + 1];
				m[1, c] = 1;
				m[2, c] = (1 - p[2 * c] - p[2 * c + 1]) / p[2 * c + 1];
			}
			double[,] inv = Invert(m);
			double[] white = { p[6] / p[7], 1, (1 - p[6] - p[7]) / p[7] };
			double[] rgb = new double[3];
			for (int r = 0; r < 3; r++)
			{
				double s = inv[r, 0] * white[0] + inv[r, 1] * white[1] + inv[r, 2] * white[2];
				rgb[r] = (inv[r, 0] * x + inv[r, 1] * y + inv[r, 2] * z) / s;
			}
			double max = Math.Max(rgb[0], Math.Max(rgb[1], rgb[2]));
			for (int r = 0; r < 3; r++)
			{
				if (max > 1)
					rgb[r] /= max;
				rgb[r] = Compand(Math.Max(rgb[r], 0));
			}
			RGB_R = rgb[0];
			RGB_G = rgb[1];
			RGB_B = rgb[2];
		}

		private static double Compand(double v)
		{
			switch (SpectrumSettings.RgbSpace)
			{
				case RGBSpaces.sRGB:
					return v <= 0.0031308 ? 12.92 * v : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
				case RGBSpaces.AdobeRGB:
					return Math.Pow(v, 256.0 / 563);
				case RGBSpaces.Linear_sRGB:
					return v;
				default:
					return Math.Pow(v, 1 / 2.2);
			}
		}

		private static double[,] Invert(double[,] m)
		{
			double[,] r = new double[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					r[j, i] = m[(i + 1) % 3, (j + 1) % 3] * m[(i + 2) % 3, (j + 2) % 3] - m[(i + 1) % 3, (j + 2) % 3] * m[(i + 2) % 3, (j + 1) % 3];
			double det = m[0, 0] * r[0, 0] + m[0, 1] * r[1, 0] + m[0, 2] * r[2, 0];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					r[i, j] /= det;
			return r;
		}

		/// <summary>
		/// The temperature of the black body nearest in the CIE 1960 uv plane, both taken with the CIE 1931
		/// functions on this wavelength scale.
		/// </summary>
		private double CalcColorTemperature(double x, double y, double z)
		{
			double d = x + 15 * y + 3 * z;
			if (!(d > 0))
				return double.NaN;
			double u = 4 * x / d, v = 6 * y / d;
			// Coarse steps of ln T from 1000 K to 1E6 K, then a golden section search around the nearest one.
			double lo = Math.Log(1000), step = (Math.Log(1E6) - lo) / 40;
			int best = 0;
			double bestDist = double.MaxValue;
			for (int k = 0; k <= 40; k++)
			{
				double dist = UvDistance(Math.Exp(lo + k * step), u, v);
				if (dist < bestDist)
				{
					bestDist = dist;
					best = k;
				}
			}
			double a = lo + Math.Max(best - 1, 0) * step, b = lo + Math.Min(best + 1, 40) * step;
			const double g = 0.6180339887498949;
			while (b - a > 1E-7)
			{
				double c = b - g * (b - a), e = a + g * (b - a);
				if (UvDistance(Math.Exp(c), u, v) < UvDistance(Math.Exp(e), u, v))
					b = e;
				else
					a = c;
			}
			return Math.Exp((a + b) / 2);
		}

		private double UvDistance(double t, double u, double v)
		{
			WavelengthData l = lambdas;
			double x = 0, y = 0, z = 0;
			for (int i = l.ColorimetryStartIndex; i <= l.ColorimetryEndIndex; i++)
			{
				double p = Planck(l.Lambda[i], t);
				x += p * l.ColorFuncX_CIE31_dLambda[i];
				y += p * l.ColorFuncY_CIE31_dLambda[i];
				z += p * l.ColorFuncZ_CIE31_dLambda[i];
			}
			double d = x + 15 * y + 3 * z;
			double du = 4 * x / d - u, dv = 6 * y / d - v;
			return du * du + dv * dv;
		}
	}
}
