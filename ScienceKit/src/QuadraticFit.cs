/*
 * Fits y = a·x² + b·x + c by least squares, keeping only running sums of powers of x and of y, so
 * each AddPoint costs constant time. The coefficients come from the normal equations solved by
 * Cramer's rule each time they are requested. Points are also stored, up to MaxPoints, only so
 * that RSquared can compute residuals.
 */
using System;

namespace ScienceKit
{
    /// <summary>
    /// Class to to a linear least squares quadratic fit, i.e. fit the data
    /// to an equation y = ax^2 + bx + c
    /// </summary>
    public class QuadraticFit : FitBaseClass
    {
        /// <summary>
        /// Running sums over every added point: Sx is Σx, Sx2 is Σx², Sxy is Σx·y, Sx2y is Σx²·y
        /// and so on; Reset zeroes all of them.
        /// </summary>
        private double Sx;
        private double Sy;
        private double Sx2;
        private double Sx3;
        private double Sx4;
        private double Sxy;
        private double Sx2y;

        /// <summary>
        /// This class allows to perform a least squares quadratic fit.
        /// </summary>
        /// <param name="MaxPoints">Number of point of the fit. 
        /// If more data are added than 'MaxPoints', RSquared cannot be computed. </param>
        public QuadraticFit(int MaxPoints)
        {
            maxPoints = MaxPoints;
            pointArrayX = new double[MaxPoints];
            pointArrayY = new double[MaxPoints];
            Reset();
        }

        /// <summary>
        /// resets the quadratic fit to recommence. 
        /// </summary>
        public override void Reset()
        {
            numPoints = 0;
            Sx = 0; Sy = 0 ; Sx2 = 0 ; Sx3 = 0 ; Sx4 = 0 ; Sxy = 0 ; Sx2y = 0 ;
        }
        /// <summary>
        /// Adds a Y value versus X used for the fit.
        /// </summary>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        public override void AddPoint(double x, double y)
        {
            double x2 = x * x;
            Sx += x; Sy += y; Sx2 += x2; Sx3 += x2 * x; Sx4 += x2 * x2; Sxy += x * y;
            Sx2y += x2 * y;
            // Points beyond maxPoints still enter the sums and the count, so the coefficients stay
            // correct, but RSquared then throws.
            if (numPoints < maxPoints)
            {
                pointArrayX[numPoints] = x;
                pointArrayY[numPoints] = y;
            }
            numPoints++;
        }

        public double aTerm()
        {
            if (numPoints < 3)
                throw new InvalidOperationException("Insufficient pairs of co-ordinates");

            // The shared denominator is the determinant of the normal matrix and is zero when
            // there are fewer than three distinct x values, giving an infinite or NaN result
            // rather than an exception. For (0,1),(1,2),(2,5) the sums are n 3, Sx 3, Sx2 5, Sx3
            // 9, Sx4 17, Sy 8, Sxy 12, Sx2y 22; the denominator is 4 and the numerator 4, so a =
            // 1.
            return (Sx2y * (Sx2 * numPoints - Sx * Sx) - Sxy * (Sx3 * numPoints - Sx * Sx2) + Sy * (Sx3 * Sx - Sx2 * Sx2))
                / (Sx4 * (Sx2 * numPoints - Sx * Sx) - Sx3 * (Sx3 * numPoints - Sx * Sx2) + Sx2 * (Sx3 * Sx - Sx2 * Sx2));
        }

        public double bTerm()
        {
            if (numPoints < 3)
                throw new InvalidOperationException("Insufficient pairs of co-ordinates");
            // For the same three points the numerator is 0, so b = 0.
            return (Sx4 * (Sxy * numPoints - Sy * Sx) - Sx3 * (Sx2y * numPoints - Sy * Sx2) + Sx2 * (Sx2y * Sx - Sxy * Sx2))
                / (Sx4 * (Sx2 * numPoints - Sx * Sx) - Sx3 * (Sx3 * numPoints - Sx * Sx2) + Sx2 * (Sx3 * Sx - Sx2 * Sx2));
        }

        public double cTerm()
        {
            if (numPoints < 3)
                throw new InvalidOperationException("Insufficient pairs of co-ordinates");
            // For the same three points the numerator is 4, so c = 1.
            return (Sx4 * (Sx2 * Sy - Sx * Sxy) - Sx3 * (Sx3 * Sy - Sx * Sx2y) + Sx2 * (Sx3 * Sxy - Sx2 * Sx2y))
                / (Sx4 * (Sx2 * numPoints - Sx * Sx) - Sx3 * (Sx3 * numPoints - Sx * Sx2) + Sx2 * (Sx3 * Sx - Sx2 * Sx2));
        }
        public override double Coeff(int Exponent)
        {
            // Any exponent other than 1 or 2 returns the constant term.
            switch (Exponent)
            {
                case 2:
                    return aTerm();
                case 1:
                    return bTerm();
                default:
                    return cTerm();
            }
        }

        

        public virtual double RSquared()
        {
            if (numPoints < 3)
                throw new InvalidOperationException("Insufficient pairs of co-ordinates");
            if (numPoints > maxPoints)
                throw new Exception("More points added than MaxPoints.");
            double sum1 = 0;
            double mean = Sy / numPoints;
            double sum2 = 0;
            double diff;
            double a = aTerm();
            double b = bTerm();
            double c = cTerm();
            double xval , yval ;
            for (int i = 0; i < numPoints; i++)
            {
                xval = pointArrayX[i];
                yval = pointArrayY[i];
                diff = yval  - mean ;
                sum1 += diff * diff;
                diff = yval - (a*xval*xval + b*xval + c);
                sum2 += diff * diff;
            }
            // If every y is equal, sum1 is zero and the result is NaN or an infinity rather than
            // an exception.
            return 1 - sum2 / sum1;
        }
        public override double FitValue(double x)
        {
            // Each call recomputes all three coefficients from the sums, so it reflects every
            // point added so far.
            return aTerm() * x * x + bTerm() * x + cTerm();
        }
    }
}
