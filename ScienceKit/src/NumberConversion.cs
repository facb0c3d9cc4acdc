using System;
using System.Text;
using System.Globalization;

namespace ScienceKit
{
    /// <summary>
    /// Number formatting conversion functions
    /// </summary>
    public class NumberConversion
    {
        /// <summary>
        /// Converts a number to a string of limited length.
        /// </summary>
        /// <param name="Number">The number to be converted</param>
        /// <param name="MaxChars">Maximum number of characters to return (4 to 8); 0 gives an integer,
        /// -1 to -5 give that many digits after the dot</param>
        /// <returns>A string containing the converted number</returns>
        public static string FormatFloat(float Number, int MaxChars)
        {
            if (float.IsNaN(Number)) return "n/a";
            // Zero returns early because it would fail every lower bound below and be printed in
            // exponent form.
            if (Number == 0) return "0";
        
            float x = Math.Abs(Number);

            switch (MaxChars)
            {
                case 4:
                    // The lower bounds sit just under the power of ten so that values rounding up
                    // to it stay in fixed format. For example, 0.00996 gives "0.01", while 0.005
                    // gives "5E-3".
                    if ((x < 10000) && (x >= 0.00999))
                        return Number.ToString("0.##");
                    else
                        return Number.ToString("0E0");

                case 5:
                    if ((x < 100000) && (x >= 0.000999))
                        return Number.ToString("0.###");
                    else
                        return Number.ToString("0.0E0");

                case 6:
                    if ((x < 1000000) && (x >= 9.99e-05))
                        return Number.ToString("0.####");
                    else
                        return Number.ToString("0.00E0");

                case 7:
                    if ((x < 10000000) && (x >= 9.99e-06))
                        return Number.ToString("0.#####");
                    else
                        return Number.ToString("0.000E0");

                case 8:
                    if ((x < 100000000) && (x >= 9.99e-07))
                        return Number.ToString("0.######");
                    else
                        return Number.ToString("0.000E0");

                case 0:
                    // Formatting uses the current culture, so the decimal separator may be a
                    // comma.
                    return Number.ToString("0");

                case -1:
                    return Number.ToString("0.0");

                case -2:
                    return Number.ToString("0.00");

                case -3:
                    return Number.ToString("0.000");

                case -4:
                    return Number.ToString("0.0000");

                case -5:
                    return Number.ToString("0.00000");

                // Any other MaxChars value has no length limit.
                default:
                    return Number.ToString();
            }
        }

        /// <summary>
        /// Format a number in engineering units and following a space the unit specified (using SI prefixes).
        /// Uses four characters (including at most one digit after the dot) for formatting. Examples are "8.2 k",
        /// "48 m", "470 µ", "0 ".
        /// </summary>
        /// <param name="x">The number to be formatted</param>
        /// <param name="unit">The unit to be added at the end</param>
        /// <returns>The number formatted for engineering units</returns>
        public static string FormatFloatEngUnits(float x, string unit)
        {
            // A unit longer than one character that starts with n, µ, m, -, k, M or G is treated
            // as prefixed. The value is scaled to the base unit and a new prefix is chosen. For
            // example, 2200 with "mV" gives 2.2, which is formatted as "2.2 V". A one-character
            // unit such as "m" is appended unchanged.
            if (unit.Length > 1)
            {
                for (int i = 3; i < 10; i++)
                {
                    if (unit[0] == prefix[i])
                    {
                        return FormatFloatEngUnits(x * factor[i]) + unit.Substring(1);
                    }
                }
            }
            return FormatFloatEngUnits(x) + unit;
        }


        /// <summary>
        /// Format a number in engineering units and following a space (using SI prefixes). Uses four characters
        /// (including at most one digit after the dot) for formatting. Examples are "8.2 k", "48 m", "470 µ", "0 ".
        /// </summary>
        /// <param name="x">The number to be formatted</param>
        /// <returns>The number formatted for engineering units</returns>
        public static string FormatFloatEngUnits(float x)
        {
            int n;

            if (x == 0) return "0 ";

            // n counts thousands. For 8200, log10 is 3.91 and 3.91 / 3 = 1.30, so n = 1 and the
            // result is "8.2 k". For 0.048, log10 is -1.32 and -1.32 / 3 = -0.44, so n = -1 and
            // the result is "48 m".
            n = (int)Math.Floor(Math.Log10((double)Math.Abs(x)) / 3.0);

            // Values from 1 up to 1000 print without a prefix, so index 6 is never emitted. Values
            // beyond the a..T range print plainly.
            if ((n > 4) || (n < -6) || (n == 0))
            {
                return x.ToString("0.##") + ' ';
            }
            else
            {
                return (x / factor[n + 6]).ToString("0.##") + ' ' + prefix[n + 6];
            }
        }

        /// <summary>
        /// similar to FormatFloatEngUnits, but specialiced for formatting time intervals.
        /// Values of one and above are formatted without prefix, smaller values get prefixes such as m and µ.
        /// </summary>
        public static string FormatFloatEngUnitsTime(float x)
        {
            if (x == 0) return "0 ";

            int n = (int)Math.Floor(Math.Log10((double)Math.Abs(x)) / 3.0);

            // Every value of one or more prints unscaled. For example, 3600 gives "3600 ".
            if (n >= 0 || n < -6)
            {
                return x.ToString("0.##") + ' ';
            }
            else
            {
                return (x / factor[n + 6]).ToString("0.##") + ' ' + prefix[n + 6];
            }
        }

        /// <summary>
        /// this constructor does nothing
        /// </summary>
        public NumberConversion()
        {
        }


        /// <summary>
        /// Prefix and factor entries are aligned, with index 6 being unity, so the exponent n maps
        /// to index n + 6.
        /// </summary>
        private static char[] prefix = new char[] { 'a', 'f', 'p', 'n', 'µ', 'm', '-', 'k', 'M', 'G', 'T' };

        private static float[] factor = new float[] { 1e-18f, 1e-15f, 1e-12f, 1E-9f, 1E-6f, 1E-3f, 1.0f, 1E3f, 1E6f, 1E9f, 1E12f };

        /// <summary>
        /// converts a software version string, as reported by devices, to the corresponding integer.
        /// 
        /// </summary>
        /// <param name="version">The version string, in the form aa.bb.cc.dd</param>
        /// <returns>Integer representation</returns>
        public static int SoftwareVersionToInt(string version)
        {
            string[] s = version.Split('.');
            if (s.Length > 4) throw new ArgumentException("Can't parse software version");
            int v = int.Parse(s[0], NumberFormatInfo.InvariantInfo) * 256 * 256 * 256;
            if (s.Length > 1) v += int.Parse(s[1], NumberFormatInfo.InvariantInfo) * 256 * 256;
            if (s.Length > 2) v += int.Parse(s[2], NumberFormatInfo.InvariantInfo) * 256;
            if (s.Length > 3) v += int.Parse(s[3], NumberFormatInfo.InvariantInfo);
            return v;
        }

        /// <summary>
        /// converts the integer representation back to the original strimg
        /// </summary>
        /// <param name="value">integer representation</param>
        /// <returns>Version string</returns>
        public static string IntToSoftwareVersion(int value)
        {
            byte[] s = BitConverter.GetBytes(value);
            return s[3].ToString() + '.' + s[2].ToString() + '.' + s[1].ToString() + '.' + s[0].ToString();
        }
    }
}
