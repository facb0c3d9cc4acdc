using System.IO;
using PdfSharp.Fonts;

namespace ScienceKit
{
    /// <summary>
    /// Gives PDF output the DejaVu Sans fonts of Debian's fonts-dejavu-core package for every
    /// font family, so that text comes out where no Windows fonts are installed. Italic is
    /// simulated.
    /// </summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string FontFolder = "/usr/share/fonts/truetype/dejavu/";

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(FontFolder + faceName + ".ttf");
        }
    }
}
