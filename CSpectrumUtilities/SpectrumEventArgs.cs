using System;

namespace CSpectrumUtilities
{
    /// <summary>
    /// Daten zum Ereignis OnSpectrumDataChanged: das geänderte Wertepaar, oder ein negativer Code
    /// in beiden Werten (-1 geleert, -2 Name, -4 ID, -8 aus Farbtemperatur, -32 Nullspektrum;
    /// -16 mit der Anzahl der hinzugefügten Paare als Intensität).
    /// </summary>
    public class SpectrumEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as given. A negative wavelength marks one of the codes above rather
        /// than a real pair.
        /// </summary>
        public SpectrumEventArgs(int wavelength, double intensity)
        {
            Wavelength = wavelength;
            Intensity = intensity;
        }

        public int Wavelength { get; private set; }

        public double Intensity { get; private set; }
    }
}
