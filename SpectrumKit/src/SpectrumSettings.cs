/*
 * Process-wide static settings. Spectrum.CalcNewValues reads the four peak values on every call,
 * so changing them affects the next recalculation of every spectrum.
 */
namespace SpectrumKit
{
    public static class SpectrumSettings
    {
        public static double PeakAbsThreshold { get; set; }
        public static double PeakRelThreshold { get; set; }
        public static double PeakPosThreshold { get; set; }
        public static double PeakWidthHeight { get; set; }
        public static ColorFunctions ColorFuncs { get; set; }
        public static LuminosityFunctions LuminosityFunction { get; set; }
        public static Illuminant ReferenceWhite { get; set; }
        public static RGBSpaces RgbSpace { get; set; }
    }
}
