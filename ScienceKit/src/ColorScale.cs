/*
 * Maps a double onto an RGB colour across Minimum..Maximum, using a grayscale, a blue-green-red or
 * a five-band multi-colour scheme chosen by Type. Calc leaves its result in the red, green and
 * blue fields. GetColor and GetColorAsInt each run Calc and then round those fields, so the two
 * steps always run back to back. The Minimum and Maximum setters keep the range open and refresh
 * the cached interval that Calc divides by.
 */
using System;
using System.Drawing;
using ScienceKit.Display;

namespace ScienceKit
{
    public class ColorScale
    {
        public ColorScale() { }

        private ColorScaleType type;

        public ColorScaleType Type
        {
            get { return type; }
            set { type = value; }
        }

        private double minimum;

        public double Minimum
        {
            get { return minimum; }
            // Raising Minimum to or past Maximum pushes Maximum to Minimum + 1, so interval stays
            // positive. For example, with a range of 0..1, setting Minimum = 5 gives 5..6.
            set
            {
                minimum = value;
                if (minimum >= maximum) maximum = minimum + 1;
                interval = maximum - minimum;
            }
        }

        private double maximum = 1;

        public double Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                if (minimum >= maximum) minimum = maximum - 1;
                interval = maximum - minimum;
            }
        }

        private double interval = 1;

        /// <summary>
        /// Packs the colour as 0xRRGGBB with blue in the low byte, so red 255, green 128, blue 0
        /// gives 0xFF8000.
        /// </summary>
        public int GetColorAsInt(double value)
        {
            Calc(value);
            return (int)(blue + 0.5) + 256 * (int)(green + 0.5) + 65536 * (int)(red + 0.5);
        }

        public Color GetColor(double value)
        {
            Calc(value);
            return Color.FromArgb((int)(red + 0.5), (int)(green + 0.5), (int)(blue + 0.5));
        }

        double red, green, blue, c, f;

        /// <summary>
        /// Values at or below Minimum give black and values at or above Maximum give white, so the
        /// scheme branches only see positions strictly inside the range.
        /// </summary>
        protected void Calc(double value)
        {
            if (value <= minimum)
            {
                red = 0; green = 0; blue = 0;
                return;
            }
            if (value >= maximum)
            {
                red = 255; green = 255; blue = 255;
                return;
            }

            switch (type)
            {
                case ColorScaleType.AllColors:
                    // c runs over [0, 5) and picks one of five bands, with f as the fraction
                    // within the band: black to blue, blue to green, green to yellow, yellow to
                    // red, red to white. For a range of 0..10 and value 5, c = 2.5, giving red
                    // 127.5, green 227.5, blue 0.
                    c = (value - minimum) / interval * 5;
                    f = c % 1;
                    switch ((int)c)
                    {
                        case 5: red = 255; green = 255; blue = 255; break;
                        case 4: red = 255; green = f * 255; blue = f * 255; break;
                        case 3: red = 255; green = 255 - f * 255; blue = 0; break;
                        case 2: red = f * 255; green = 200 + f * 55; blue = 0; break;
                        case 1: red = 0; green = f * 200; blue = 255 - f * 255; break;
                        default: red = 0; green = 0; blue = f * 255; break;
                    }
                    break;

                case ColorScaleType.BlueGreenRed:
                    // i runs from 0 to 509. The lower half fades blue into green and the upper
                    // half fades green into red; the midpoint gives i = 255, pure green.
                    int i = (int)((value - minimum) / interval * 255 * 2);
                    if (i < 256)
                    {
                        red = 0;
                        green = i;
                        blue = 255 - i;
                    }
                    else
                    {
                        red = i - 255;
                        green = 255 * 2 - i;
                        blue = 0;
                    }
                    break;

                default:
                    red = (value - minimum) / interval * 255;
                    green = red;
                    blue = red;
                    break;
            }
        }
    }
}
