namespace ScienceKit
{
    /// <summary>
    /// Base class for mathematical curve fits. Handels the collection of data
    /// points in arrays. Not all available points might be actually used for the fit.
    /// </summary>
    public abstract class FitBaseClass
    {
        protected int maxPoints;
        /// <summary>
        /// Can exceed maxPoints, since every point is counted even when it is not stored.
        /// </summary>
        protected int numPoints; // total number points added
        /// <summary>
        /// Point arrays hold at most maxPoints entries; further points count in numPoints but are
        /// not stored.
        /// </summary>
        protected double[] pointArrayX;
        protected double[] pointArrayY;

        /// <summary>
        /// The number of points added to the fit.
        /// </summary>
        public int NumPoints { get { return numPoints; } }

        /// <summary>
        /// Resets the fit to recommence. 
        /// </summary>
        public abstract void Reset();
        /// <summary>
        /// Adds a Y value versus X used for the fit.
        /// </summary>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        public abstract void AddPoint(double x, double y);
        /// <summary>
        /// Reevaluates the coefficients.
        /// </summary>
        public abstract double Coeff(int Exponent);
        /// <summary>
        /// Evaluates the fit curve.
        /// </summary>
        public abstract double FitValue(double x);
    }
}
