using System;
using System.Linq;
using ScienceKit;

namespace SpectrumKit
{
	/// <summary>
	/// Finds spectral positions in mercury-tungsten spectrum for wavelength calibration.
	/// </summary>
	public class SpectralLinesMember : EnsembleMember
	{
		public int[] Index;

		int numPeaks;
		int numLines;
		Random rnd;
		int maxPixel;
		public double coeff0, coeff1, coeff2, coeff3;
		public double FitStdDev;
		public int Hash;

		public SpectralLinesMember(int NumPeaks, int NumLines, Random rnd, int MaxPixel)
		{
			this.numPeaks = NumPeaks;
			this.numLines = NumLines;
			this.rnd = rnd;
			this.maxPixel = MaxPixel;
			// Each peak takes a distinct line, so there cannot be more peaks than lines.
			if (numPeaks > numLines)
				throw new Exception("Too many peaks");
			this.Index = new int[numPeaks];
			this.Fitness = -1;
		}

		/// <summary>
		/// Generates a random instance of the ensemble member.
		/// </summary>
		public override void GenerateRandom()
		{
			bool isThere;
			for (int i = 0; i < numPeaks; )
			{
				// Draws until unused, then sorts, so Index is strictly increasing; numPeaks must
				// not exceed numLines or the loop never ends.
				Index[i] = rnd.Next(0, numLines);
				isThere = false;
				for (int ii = 0; ii < i; ii++)
					if (Index[ii] == Index[i])
					{
						isThere = true;
						break;
					}

				if (!isThere)
					i++;
			}
			Array.Sort(Index);

			CalculateHash();
		}

		/// <summary>
		/// Makes love to you. Returns one of the two offspring. (The second offspring can be obtained by repeating. Not that it matters.)
		/// </summary>
		/// <returns></returns>
		public override EnsembleMember HaveSex()
		{
			// The shallow clone shares Index with the parent, so the array is copied before it is
			// changed.
			SpectralLinesMember res = (SpectralLinesMember)MemberwiseClone();

			// If all lines are used as peaks, this is useless anyway
			if (numPeaks == numLines)
			{
				return res;
			}

			res.Index = Index.Clone() as int[];

			// Picks a peak and the run of consecutive line indices next to it; the whole run is
			// shifted one line so order and distinctness are kept.
			int startDeleteIndex = rnd.Next(numPeaks);
			int endDeleteIndex = startDeleteIndex;

			if (rnd.Next(2) == 1)
			{
				// Search forward
				do 
				{ 
					endDeleteIndex++; 
				} while (endDeleteIndex != numPeaks && Index[endDeleteIndex] == Index[startDeleteIndex] + endDeleteIndex - startDeleteIndex);
				// Failed?
				if (endDeleteIndex == numPeaks && Index[numPeaks - 1] == numLines - 1)
				{
					endDeleteIndex = startDeleteIndex;
					do { endDeleteIndex--; } while (endDeleteIndex != -1 && Index[endDeleteIndex] == Index[startDeleteIndex] - (startDeleteIndex - endDeleteIndex));
					// Failed again
					if (endDeleteIndex == -1 && Index[0] == 0)
						return res;
				}
			}
			else
			{
				// Search downward
				do { endDeleteIndex--; } while (endDeleteIndex != -1 && Index[endDeleteIndex] == Index[startDeleteIndex] - (startDeleteIndex - endDeleteIndex));
				// Failed?
				if (endDeleteIndex == -1 && Index[0] == 0)
				{
					endDeleteIndex = startDeleteIndex;
					do 
					{ 
						endDeleteIndex++; 
					} while (endDeleteIndex != numPeaks && Index[endDeleteIndex] == Index[startDeleteIndex] + (endDeleteIndex - startDeleteIndex));
					// Failed?
					if (endDeleteIndex == numPeaks && Index[numPeaks - 1] == numLines - 1)
						return res;
				}
			}

			// Example: Index {2,3,4,8}, start 2, search down stops at -1 with Index[0]=2, so
			// indices 0..2 drop to {1,2,3,8}.
			if (endDeleteIndex < startDeleteIndex)
			{
				for (int i = endDeleteIndex + 1; i <= startDeleteIndex; i++)
					res.Index[i]--;
			}
			else
			{
				for (int i = startDeleteIndex; i < endDeleteIndex; i++)
					res.Index[i]++;
			}
			res.CalculateHash();

			return res;
		}

		private void CheckIntegrity()
		{
			if (Index[0] < 0)
				throw new Exception("Index[0] < 0");
			for (int i = 1; i < numPeaks; i++)
				if (Index[i] <= Index[i-1])
					throw new Exception("Index[" + i + "] smaller than or equal to predecessor");
			if (Index[numPeaks - 1] > numLines - 1)
				throw new Exception("Last Index too large");
		}

		/// <summary>
		/// Returns worst-case validation error. Should be as close to zero as possible, everything above 20 is
		/// considered an invalid solution for the wavelength calibration. Checks for non-monotonic lambdas and 
		/// deviation from linear aspect at 1/4s
		/// </summary>
		/// <returns>Worst-case validation error. Everything above 20 is considered an invalid solution.</returns>
		public double Validate()
		{
			// A negative linear term or a very large end wavelength marks the fit as invalid with
			// the 1000 penalty.
			if (coeff1 < 0)
				return 1000;

			double lambda0 = lambda(0);
			double lambdaMax = lambda(maxPixel);
			double lambdaDiff = lambdaMax - lambda0;

			if (lambdaMax > 5000.0)
				return 1000;

			// Lambda function must be monotonically increasing, so dlambda/dpixel > 0
			// 3 * coeffs[3] * (x + b)^2 + 2 * coeffs[2] * (x + b) + coeffs[1]
			if (coeff3 != 0)
			{
				double a = Math.Sqrt(4 * coeff2 * coeff2 - 12 * coeff3 * coeff1);
				double b = (-2 * coeff2 + a) / (6 * coeff3);
				if (b > 0 && b < maxPixel)
					return 1000;
				b = (-2 * coeff2 - a) / (6 * coeff3);
				if (b > 0 && b < maxPixel)
					return 1000;
			}

			// Deviation from the straight line between the ends at 1/2, 1/4 and 3/4 of the range,
			// as a fraction of the total span.
			quadraticDiff = Math.Abs(lambda(maxPixel / 2) - (lambda0 * 0.5 + lambdaMax * 0.5)) / lambdaDiff;
			cubicDiff1 = Math.Abs(lambda(maxPixel / 4) - (lambda0 * 0.75 + lambdaMax * 0.25)) / lambdaDiff;
			cubicDiff2 = Math.Abs(lambda(maxPixel * 3 / 4) - (lambda0 * 0.25 + lambdaMax * 0.75)) / lambdaDiff;
			double max = Math.Max(quadraticDiff, Math.Max(cubicDiff1, cubicDiff2));
			// A deviation above 0.2 is capped at 20; otherwise the result is 0..0.4.
			if (max > 0.2)
				return 20.0;
			return max * 2.0;
		}
		public double quadraticDiff, cubicDiff1, cubicDiff2;

		/// <summary>
		/// Integer pixel products can overflow for very large maxPixel, since they are int before
		/// meeting a double coefficient.
		/// </summary>
		private double lambda(int pixel)
		{
			return coeff3 * pixel * pixel * pixel + coeff2 * pixel * pixel + coeff1 * pixel + coeff0;
		}

		public void CalculateHash()
		{
			// Order-sensitive base-7 hash; collisions are possible and may overflow, so it is only
			// a prefilter.
			Hash = 0;
			for (int i = 0; i < numPeaks; i++)
				Hash = (Hash * 7) + Index[i];
		}
	}
}
