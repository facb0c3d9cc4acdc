namespace ScienceKit.Display
{
    /// <summary>
    /// Colour ranges of ColorScale between black (Minimum) and white (Maximum).
    /// </summary>
    public enum ColorScaleType
    {
        /// <summary>Grey levels</summary>
        Grayscale = 0,
        /// <summary>Black, blue, green, yellow, red, white</summary>
        AllColors,
        /// <summary>Blue through green to red</summary>
        BlueGreenRed
    }
}
