using System;

namespace SpectrumKit
{
	/// <summary>
	/// Base class for single island genetic optimization algorithms.
	/// </summary>
	abstract public class SingleInhGeneticOptimization
	{
		/// <summary>
		/// Stays -1 until Initialize sets generation 0.
		/// </summary>
		protected int currentGeneration = -1;
		protected int numEnsembleMembers = 500;
		protected int numChildrenEach = 20;
		public int CurrentGeneration { get { return currentGeneration; } }
		public int NumEnsembleMembers { get { return numEnsembleMembers; } set { numEnsembleMembers = value; } }
		public int NumChildrenEach { get { return numChildrenEach; } set { numChildrenEach = value; } }

		/// <summary>
		/// Initializes the optimization algorithm.
		/// </summary>
		public abstract void Initialize();

		/// <summary>
		/// Sorts the ensemble by fitness. The ensemble needs to be sorted by fitness after each iteration or CreateNextGeneration() will not
		/// work properly.
		/// </summary>
		public abstract void SortByFitness();

		/// <summary>
		/// Creates a new generation of ensemble members. This method should be called at the start of each iteration.
		/// </summary>
		public abstract void CreateNextGeneration();
	}

	/// <summary>
	/// Abstract class for ensemble members used in a genetic optimization algorithm.
	/// </summary>
	abstract public class EnsembleMember : IComparable
	{
		public double Fitness;

		/// <summary>
		/// Generates a random instance of the ensemble member.
		/// </summary>
		public abstract void GenerateRandom();

		/// <summary>
		/// Makes love to you. Returns one of the two offspring. (The second offspring can be obtained by repeating. Not that it matters.)
		/// </summary>
		/// <returns></returns>
		public abstract EnsembleMember HaveSex();

		/// <summary>
		/// Compares two ensemble members by fitness. Only used by Array.Sort()
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>Numeric comparison of fitness values, reversed (largest number first)</returns>
		public int CompareTo(object obj)
		{
			// Negated so Array.Sort puts the highest fitness first; the argument must be a
			// SpectralLinesMember or the cast gives null and this throws.
			return -Fitness.CompareTo((obj as SpectralLinesMember).Fitness);
		}
	}
}
