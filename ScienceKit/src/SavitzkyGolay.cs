using System;
using ScienceKit.Numbers;

namespace ScienceKit
{
    /// <summary>
    /// Savitzky–Golay filter: each output point is the value (or a derivative) of the polynomial
    /// fitted by least squares to the points of a window around it. Near the ends the window stays
    /// inside the data and its polynomial is evaluated off centre.
    /// </summary>
    public class SavitzkyGolay
    {
        /// <summary>
        /// Half width of the window.
        /// </summary>
        private int m;
        /// <summary>
        /// coeff[t + m, j + m] weighs the point at offset j for the result at offset t, both
        /// counted from the window centre.
        /// </summary>
        private double[,] coeff;

        /// <param name="Points">Window width; an even width is widened by one</param>
        /// <param name="Derivative">0 smooths, 1 gives the first derivative per point spacing, and so on</param>
        /// <param name="Order">Order of the fitted polynomial</param>
        public SavitzkyGolay(int Points, int Derivative, int Order)
        {
            m = Points / 2;
            int n = Order + 1;
            double[,] a = new double[n, n];
            for (int j = -m; j <= m; j++)
                for (int r = 0; r < n; r++)
                    for (int c = 0; c < n; c++)
                        a[r, c] += Math.Pow(j, r + c);

            coeff = new double[2 * m + 1, 2 * m + 1];
            for (int t = -m; t <= m; t++)
            {
                // Derivative of each power x^k at t; the weights follow from the inverse normal
                // matrix applied to it.
                double[] d = new double[n];
                for (int k = Derivative; k < n; k++)
                {
                    d[k] = Math.Pow(t, k - Derivative);
                    for (int f = k; f > k - Derivative; f--)
                        d[k] *= f;
                }
                double[] h = LinearEquations.Solve(a, d);
                for (int j = -m; j <= m; j++)
                    for (int l = 0; l < n; l++)
                        coeff[t + m, j + m] += h[l] * Math.Pow(j, l);
            }
        }

        /// <summary>
        /// Filters Input into Output, which must be at least as long. Input needs at least as
        /// many points as the window.
        /// </summary>
        public void Apply(double[] Input, double[] Output)
        {
            int length = Input.Length;
            for (int i = 0; i < length; i++)
            {
                int centre = Math.Min(Math.Max(i, m), length - 1 - m);
                double sum = 0;
                for (int j = -m; j <= m; j++)
                    sum += coeff[i - centre + m, j + m] * Input[centre + j];
                Output[i] = sum;
            }
        }
    }
}
