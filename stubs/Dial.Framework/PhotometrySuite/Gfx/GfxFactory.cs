// Stand-in for the maker's Dial.PhotometrySuite.Gfx.Factory library: turns the
// chart's XAML text into a reader for XamlReader.Load.
using System;
using System.IO;
using System.Xml;

namespace Dial.PhotometrySuite.Gfx.Factory
{
    public static class GfxFactory
    {
        public static XmlReader ConvertGfxToXaml(string gfx)
        {
            if (string.IsNullOrEmpty(gfx))
                throw new ArgumentException("No graphic given.", "gfx");
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            return XmlReader.Create(new StringReader(gfx), settings);
        }
    }
}
