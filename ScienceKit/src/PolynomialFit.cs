using System;
using ScienceKit.Numbers;

namespace ScienceKit
{
    /// <summary>
    /// Least-squares fit of a polynomial of any order. Points are gathered in running sums, and
    /// the normal equations are solved from them on demand.
    /// </summary>
    public abstract class PolynomialFit : FitBaseClass
    {
        private int order;
        /// <summary>
        /// SumX[k] = Σx^k up to k = 2·order; SumYX[k] = Σy·x^k up to k = order.
        /// </summary>
        private double[] SumX;
        protected double[] SumYX;
        /// <summary>
        /// The fitted coefficients, C[k] for x^k; valid while Finished is set.
        /// </summary>
        protected double[] C;
        protected bool Finished;

        /// <param name="MaxPoints">Only this many points are stored (for RSquared and StdDev); all
        /// points enter the fit.</param>
        /// <param name="Order">Highest power of x</param>
        protected PolynomialFit(int MaxPoints, int Order)
        {
            maxPoints = MaxPoints;
            order = Order;
            pointArrayX = new double[MaxPoints];
            pointArrayY = new double[MaxPoints];
            SumX = new double[2 * Order + 1];
            SumYX = new double[Order + 1];
            Reset();
        }

        public override void Reset()
        {
            Array.Clear(SumX, 0, SumX.Length);
            Array.Clear(SumYX, 0, SumYX.Length);
            numPoints = 0;
            Finished = false;
        }

        public override void AddPoint(double x, double y)
        {
            double p = 1;
            for (int k = 0; k < SumX.Length; k++)
            {
                SumX[k] += p;
                if (k <= order)
                    SumYX[k] += y * p;
                p *= x;
            }
            if (numPoints < maxPoints)
            {
                pointArrayX[numPoints] = x;
                pointArrayY[numPoints] = y;
            }
            numPoints++;
            Finished = false;
        }

        /// <summary>
        /// Solves the normal equations. Coefficients that the points do not determine (fewer
        /// distinct x values than coefficients) are 0, so three points give a quadratic.
        /// </summary>
        protected void Solve()
        {
            double[,] a = new double[order + 1, order + 1];
            for (int i = 0; i <= order; i++)
                for (int j = 0; j <= order; j++)
                    a[i, j] = SumX[i + j];
            C = LinearEquations.Solve(a, SumYX);
            Finished = true;
        }

        /// <summary>
        /// Returns the coefficient of x^Exponent.
        /// </summary>
        public override double Coeff(int Exponent)
        {
            if (!Finished)
                Solve();
            return C[Exponent];
        }

        public abstract double RSquared();
    }
}
