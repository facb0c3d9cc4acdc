using System;
using System.Linq;
using ScienceKit;

namespace SpectrumKit
{
	/// <summary>
	/// Genetic algorithm to determine the wavelength of emission lines (used for wavelength calibration from mercury-tungsten lamps)
	/// </summary>
	public class FindSpectralLines : SingleInhGeneticOptimization
	{
		Random rnd = new Random();
		CubicFit fit;

		public int peakCount;
		int lineCount;
		SpectralLinesMember en;
		int[] indexBest;

		int pixelCount;

		/// <summary>
		/// Percent chance, checked repeatedly, of mutating a child again before it is placed.
		/// </summary>
		int twoGenerationsProbability = 10;
		public int TwoGenerationsProbability { get { return twoGenerationsProbability; } set { twoGenerationsProbability = value; } }

		public int NumParents;

		double[] peakPosIndex;
		bool[] usePeakIndex;
		double[] calibrationLines;

		/// <summary>
		/// Pixel positions of peaks.
		/// </summary>
		public double[] PeakPosIndex { get { return peakPosIndex; } set { peakPosIndex = value; } }

		/// <summary>
		/// Bool array of peaks to be considered for the wavelength fit.
		/// </summary>
		public bool[] UsePeakIndex { get { return usePeakIndex; } set { usePeakIndex = value; } }

		/// <summary>
		/// Wavelentgth of known emission lines.
		/// </summary>
		public double[] CalibrationLines { get { return calibrationLines; } set { calibrationLines = value; } }

		/// <summary>
		/// Current ensemble of individuals.
		/// </summary>
		public SpectralLinesMember[] ensemble;

		/// <summary>
		/// Create the ensemble to find spectral lines.
		/// </summary>
		/// <param name="PeakCount">Number of peaks to be found.</param>
		/// <param name="LineCount">Number of known emission lines.</param>
		/// <param name="PixelCount">Number of pixels.</param>
		public FindSpectralLines(int PeakCount, int LineCount, int PixelCount)
		{
			peakCount = PeakCount;
			lineCount = LineCount;
			pixelCount = PixelCount;
			// One fit point per peak, though only peaks flagged in UsePeakIndex are added.
			fit = new CubicFit(peakCount);
			indexBest = new int[peakCount];
		}

		/// <summary>
		/// Initialize genetic algorithm by creating generation 0.
		/// </summary>
		public override void Initialize()
		{
			ensemble = new SpectralLinesMember[numEnsembleMembers];
			currentGeneration = 0;

			// Three or more peaks are required before the cubic fit is attempted.
			if (peakCount < 3)
				throw new Exception("Not enough peaks found for wavelength calibration.");

			// Marks that no best assignment is stored yet.
			indexBest[0] = -1;

			for (int i = 0; i < numEnsembleMembers; i++)
			{
				ensemble[i] = new SpectralLinesMember(peakCount, lineCount, rnd, pixelCount);
				ensemble[i].GenerateRandom();
			}

			NumParents = 0;
		}

		/// <summary>
		/// Sorts the ensemble by fitness. The ensemble needs to be sorted by fitness after each iteration or CreateNextGeneration() will not work properly.
		/// </summary>
		public override void SortByFitness()
		{
			double tmp;

			for (int i = 0; i < numEnsembleMembers; i++)
			{
				en = ensemble[i];

				// Each member fits a cubic of pixel position to its assigned line wavelengths;
				// peaks and UsePeakIndex must have peakCount entries.
				fit.Reset();
				for (int p = 0; p < peakCount; p++)
					if (usePeakIndex[p])
						fit.AddPoint(peakPosIndex[p], calibrationLines[en.Index[p]]);

				en.coeff3 = fit.Coeff(3);
				en.coeff2 = fit.Coeff(2);
				en.coeff1 = fit.Coeff(1);
				en.coeff0 = fit.Coeff(0);

				en.FitStdDev = fit.StdDev();
				// Lower fit error plus validation penalty gives higher fitness; an exact zero is
				// capped at float.MaxValue instead of dividing by zero.
				tmp = en.FitStdDev + en.Validate();
				if (tmp == 0.0)
					en.Fitness = float.MaxValue;
				else
					en.Fitness = 1.0 / tmp;
			}

			Array.Sort(ensemble);
		}

		/// <summary>
		/// Creates next ensemble (generations). Must be called with sorted ensemble (through SortByFitness). Sorting the best two
		/// individuals would surely break the evolution chain.
		/// </summary>
		public override void CreateNextGeneration()
		{
			// Like it, love it, have sex with it.
			// Absolutely...
			//		...destroy it.

			bool noClones;
			// Children overwrite the ensemble from the worst end upward while parents are taken
			// from the best end; the loop stops when the two meet, so the top members survive
			// unchanged.
			int destroyer = numEnsembleMembers - 1;
			int veryFit = 0,
				numChildrenEachDone = 0;
			while (destroyer > veryFit)
			{
				en = ensemble[veryFit].HaveSex() as SpectralLinesMember;

				while (rnd.Next(100) < twoGenerationsProbability)
					en = en.HaveSex() as SpectralLinesMember;

				noClones = true;
				int Hash = en.Hash;
				// Hash equality alone is not trusted; all indices are compared so only exact
				// duplicates are discarded.
				for (int i = 0; i < numEnsembleMembers; i++)
				{
					if (Hash == ensemble[i].Hash)
					{
						int ii = 0;
						for (; ii < peakCount; ii++)
							if (en.Index[ii] != ensemble[i].Index[ii])
								break;
						if (ii == peakCount)
						{
							noClones = false;
							break;
						}
					}
				}
				if (noClones)
				{
					ensemble[destroyer] = en;
					destroyer--;
				}

				// A parent moves on after numChildrenEach attempts, rejected clones included, so a
				// parent yielding only clones is still left behind.
				numChildrenEachDone++;
				if (numChildrenEachDone == numChildrenEach)
				{
					veryFit++;
					numChildrenEachDone = 0;
				}
			}
			// Counts the parent in progress as used if it produced any attempts.
			if (numChildrenEachDone == 0)
				NumParents = veryFit;
			else
				NumParents = veryFit + 1;

			currentGeneration++;
		}
	}
}
