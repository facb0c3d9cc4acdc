using System;
using System.Collections.Generic;

namespace ScienceKit
{
    /// <summary>
    /// Extension methods for statistics
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// calculates binomial coefficients
        /// </summary>
        /// <param name="n"></param>
        /// <param name="k"></param>
        /// <returns></returns>
        public static long BinominalCoefficient(long n, long k)
        {
            // After step d, r equals C(n, d), so each division is exact. For C(5,2): 5 / 1 = 5,
            // then 5 * 4 = 20 and 20 / 2 = 10. The product before division can exceed long even
            // when the result fits. A negative k returns 1.
            long r = 1;
            if (k > n) return 0;
            for (long d = 1; d <= k; d++)
            {
                r *= n--;
                r /= d;
            }
            return r;
        }

        /// <summary>
        /// Calculates the value which is in the middle of the list when sorted.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static T Median<T>(this IList<T> list) where T : IComparable<T>
        {
            // For an even count this is the lower middle element: with 4 items it is index 1. The
            // list is reordered, and an empty list throws.
            return NthOrderStatistic<T>(list, (list.Count - 1) / 2);
        }

        /// <summary>
        /// Calculates the value which is at position n of the list when sorted. The list is reordered.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static T NthOrderStatistic<T>(this IList<T> list, int n) where T : IComparable<T>
        {
            // This is quickselect with the last element as pivot. n must be between 0 and Count -
            // 1. Already sorted input takes quadratic time.
            int p = 0;
            int q = list.Count - 1;

            while (true)
            {
                T x = list[q];
                int storeIndex = p - 1;
                for (int j = p; j < q; ++j)
                {
                    if (list[j].CompareTo(x) <= 0)
                    {
                        ++storeIndex;
                        T tmp = list[j];
                        list[j] = list[storeIndex];
                        list[storeIndex] = tmp;
                    }
                }
                // The pivot is swapped into storeIndex, which is its final sorted position.
                // Everything left of it is less than or equal to it.
                ++storeIndex;
                T tmp2 = list[q];
                list[q] = list[storeIndex];
                list[storeIndex] = tmp2;

                int r = storeIndex;

                if (r == n)
                {
                    return list[r];
                }
                else if (n < r)
                {
                    q = r - 1;
                }
                else
                {
                    p = r + 1;
                }
            }
        }
    }
}
