using System;
using ScienceKit.Numbers;

namespace ScienceKit
{
    /// <summary>
    /// Least-squares fit of a function that is nonlinear in its coefficients, by the
    /// Levenberg–Marquardt method. Set start values with SetInitialCoeff, add the points, then
    /// call Solve.
    /// </summary>
    public class NonlinearFit : FitBaseClass
    {
        /// <summary>
        /// Returns the function value at x for the coefficients a and fills dyda with its partial
        /// derivatives with respect to each coefficient.
        /// </summary>
        public delegate double FitFunction(double x, double[] a, ref double[] dyda);

        private FitFunction function;
        private double[] a;
        private double[] dyda;

        /// <param name="MaxPoints">Room for this many points; the storage grows when more are
        /// added.</param>
        /// <param name="Function">The function to fit</param>
        /// <param name="NumCoeff">Number of coefficients of the function</param>
        public NonlinearFit(int MaxPoints, FitFunction Function, int NumCoeff)
        {
            maxPoints = MaxPoints;
            pointArrayX = new double[MaxPoints];
            pointArrayY = new double[MaxPoints];
            function = Function;
            a = new double[NumCoeff];
            dyda = new double[NumCoeff];
        }

        public override void Reset()
        {
            numPoints = 0;
        }

        public override void AddPoint(double x, double y)
        {
            if (numPoints == maxPoints)
            {
                maxPoints = 2 * maxPoints + 16;
                Array.Resize(ref pointArrayX, maxPoints);
                Array.Resize(ref pointArrayY, maxPoints);
            }
            pointArrayX[numPoints] = x;
            pointArrayY[numPoints] = y;
            numPoints++;
        }

        public void SetInitialCoeff(int Index, double Value)
        {
            a[Index] = Value;
        }

        /// <summary>
        /// Improves the coefficients from their current values. A step that lowers the sum of
        /// squared residuals is taken and moves the method toward Gauss–Newton (lambda / 10); a
        /// failed step moves it toward gradient descent (lambda · 10). It ends when no step helps
        /// any more.
        /// </summary>
        public void Solve()
        {
            int n = a.Length;
            double lambda = 0.001;
            double chi2 = ChiSquare(a);
            for (int iteration = 0; iteration < 1000 && lambda < 1e10 && chi2 > 0; iteration++)
            {
                double[,] alpha = new double[n, n];
                double[] beta = new double[n];
                for (int i = 0; i < numPoints; i++)
                {
                    double dy = pointArrayY[i] - function(pointArrayX[i], a, ref dyda);
                    for (int k = 0; k < n; k++)
                    {
                        beta[k] += dy * dyda[k];
                        for (int l = 0; l < n; l++)
                            alpha[k, l] += dyda[k] * dyda[l];
                    }
                }
                for (int k = 0; k < n; k++)
                    alpha[k, k] *= 1 + lambda;
                double[] trial = LinearEquations.Solve(alpha, beta);
                for (int k = 0; k < n; k++)
                    trial[k] += a[k];
                double trialChi2 = ChiSquare(trial);
                if (trialChi2 < chi2)
                {
                    a = trial;
                    chi2 = trialChi2;
                    lambda = Math.Max(lambda / 10, 1e-12);
                }
                else
                    lambda *= 10;
            }
        }

        private double ChiSquare(double[] coeff)
        {
            double sum = 0;
            for (int i = 0; i < numPoints; i++)
            {
                double dy = pointArrayY[i] - function(pointArrayX[i], coeff, ref dyda);
                sum += dy * dy;
            }
            return sum;
        }

        /// <summary>
        /// Returns the coefficient a[Parameter] of the function.
        /// </summary>
        public override double Coeff(int Parameter)
        {
            return a[Parameter];
        }

        public override double FitValue(double x)
        {
            return function(x, a, ref dyda);
        }
    }
}
