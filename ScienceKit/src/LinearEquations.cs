using System;

namespace ScienceKit.Numbers
{
    /// <summary>
    /// Solves the normal equations of the least-squares fits.
    /// </summary>
    internal static class LinearEquations
    {
        /// <summary>
        /// Solves a·x = b for a symmetric, positive semidefinite matrix a by Gaussian elimination
        /// with partial pivoting; a and b are left unchanged. The matrix is scaled to a unit
        /// diagonal first, so an unknown whose pivot then falls below 1e-14 is taken as
        /// undetermined (a singular system, e.g. fewer points than coefficients) and set to 0.
        /// </summary>
        public static double[] Solve(double[,] a, double[] b)
        {
            int n = b.Length;
            double[,] m = new double[n, n];
            double[] r = new double[n];
            double[] scale = new double[n];
            for (int i = 0; i < n; i++)
                scale[i] = a[i, i] > 0 ? 1 / Math.Sqrt(a[i, i]) : 0;
            for (int i = 0; i < n; i++)
            {
                r[i] = b[i] * scale[i];
                for (int j = 0; j < n; j++)
                    m[i, j] = a[i, j] * scale[i] * scale[j];
            }

            for (int k = 0; k < n; k++)
            {
                int p = k;
                for (int i = k + 1; i < n; i++)
                    if (Math.Abs(m[i, k]) > Math.Abs(m[p, k]))
                        p = i;
                for (int j = 0; j < n; j++)
                {
                    double t = m[k, j]; m[k, j] = m[p, j]; m[p, j] = t;
                }
                double tr = r[k]; r[k] = r[p]; r[p] = tr;
                if (Math.Abs(m[k, k]) < 1e-14)
                    continue;
                for (int i = k + 1; i < n; i++)
                {
                    double f = m[i, k] / m[k, k];
                    for (int j = k; j < n; j++)
                        m[i, j] -= f * m[k, j];
                    r[i] -= f * r[k];
                }
            }

            double[] x = new double[n];
            for (int k = n - 1; k >= 0; k--)
            {
                if (Math.Abs(m[k, k]) < 1e-14)
                    continue;
                double s = r[k];
                for (int j = k + 1; j < n; j++)
                    s -= m[k, j] * x[j];
                x[k] = s / m[k, k];
            }
            for (int i = 0; i < n; i++)
                x[i] *= scale[i];
            return x;
        }
    }
}
