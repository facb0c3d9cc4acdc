namespace SpectrumKit
{
	/// <summary>
	/// Member order is used as the first index into the white point tables.
	/// </summary>
	public enum Illuminant { A, B, C, D50, D55, D65, D75, E, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 };
	public enum RGBSpaces { sRGB, AdobeRGB, NTSC, PALSECAM, WideGamutRGB, Linear_sRGB };
	/// <summary>
	/// Member order is used as the second white point table index.
	/// </summary>
	public enum ColorFunctions { CIE31, CIE64 };
	public enum LuminosityFunctions { CIE24, Judd51, JuddVos78, PhysSSJJ08_2deg, PhysSSJJ08_10deg, ScotopicCIE51 }
}
