namespace CSpectrumUtilities.Resources
{
    using System.Drawing;

    /// <summary>
    /// Bilder der Bibliothek (eingebettete Dateien).
    /// </summary>
    internal class Resource
    {
        /// <summary>
        /// Hintergrund der Spektrum-Darstellung (leeres Bild).
        /// </summary>
        internal static Bitmap SpectrumBackground
        {
            get
            {
                // the stream stays open for the lifetime of the bitmap, as GDI+ requires
                if (spectrumBackground == null)
                    spectrumBackground = new Bitmap(typeof(Resource).Assembly.GetManifestResourceStream("CSpectrumUtilities.Resources.SpectrumBackground.png"));
                return spectrumBackground;
            }
        }

        /// <summary>
        /// Created on first access and then cached. Every caller gets the same Bitmap, so disposing
        /// it affects all users.
        /// </summary>
        private static Bitmap spectrumBackground;
    }
}
