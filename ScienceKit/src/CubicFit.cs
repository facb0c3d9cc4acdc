using System;

namespace ScienceKit
{
    /// <summary>
    /// Least-square regression for xn-vs-y data (n-th order polynomial of the second type)
    /// </summary>
    public class CubicFit : PolynomialFit
    {
        /// <summary>
        /// The constructor parameter MaxPoints specifies the maximum number of points that can be stored.
        /// If more points will be added than MaxPoints, an exception will be generated.
        /// </summary>
        /// <param name="MaxPoints">Allocate memory only for this number of points</param>
        public CubicFit(int MaxPoints)
            : base(MaxPoints, 3)
        {
        }

        /// <summary>
        /// Returns the value of the fitted curve at a certain coordinate x
        /// </summary>
        /// <param name="x">Coordinate at which to calculate the value</param>
        /// <returns>Value of function</returns>
        public override double FitValue(double x)
        {
            // Coefficients are solved lazily on first use. C[0] is the constant term and C[3] the
            // cubic one: with C = {1, 0, 0, 2} and x = 2 the value is 2*8 + 1 = 17.
            if (!Finished)
                Solve();
            return C[3] * x * x * x + C[2] * x * x + C[1] * x + C[0];
        }

        /// <summary>
        /// Returns the value of R-Squared (values >0.95 are considered good)
        /// </summary>
        public override double RSquared()
        {
            // An overfilled point count throws here, before any solve is attempted.
            if (numPoints > maxPoints)
                throw new Exception("More points added than MaxPoints.");

            if (!Finished)
                Solve();

            double SumYY = 0.0;
            double Ym = SumYX[0] / numPoints;
            double SumYZ = 0.0;

            for (int i = 0; i < numPoints; i++)
            {
                double x = pointArrayX[i];
                double y = pointArrayY[i];
                double diff;

                diff = y - Ym;
                SumYY += diff * diff;

                diff = y - C[3] * x * x * x - C[2] * x * x - C[1] * x - C[0];
                SumYZ += diff * diff;
            }
            // Ym serves as the mean of y. For example, SumYY = 10 and SumYZ = 0.5 give 0.95. If
            // every y equals Ym, SumYY is zero and the result is NaN or negative infinity.
            return 1 - SumYZ / SumYY;       // R*R otherwise
        }

        /// <summary>
        /// Returns the standard deviation of the residuals
        /// </summary>
        public double StdDev()
        {
            if (numPoints > maxPoints)
                throw new Exception("More points added than MaxPoints.");

            if (!Finished)
                Solve();

            double SumYZ = 0.0;

            for (int i = 0; i < numPoints; i++)
            {
                double x = pointArrayX[i];
                double y = pointArrayY[i];
                double diff;
                
                diff = y - C[3] * x * x * x - C[2] * x * x - C[1] * x - C[0];
                SumYZ += diff * diff;
            }
            // Divides by the point count, not by the degrees of freedom. Residuals 1, -1, 1, -1
            // give sqrt(4 / 4) = 1.
            return Math.Sqrt(SumYZ / numPoints);  // sqrt((1-R2)*Var)
        }
    }
}
