/*
 * Holds one spectrum sample, an integer wavelength in nanometres with an intensity, parsed from a
 * grid row, a tab-separated line or a string pair. Every path runs through the two property
 * setters, which replace out-of-range values with -1 as an invalid marker. Sorting and equality
 * look only at wavelength, so a sorted collection is ordered by wavelength and two samples at one
 * wavelength count as equal. The file also declares an event delegate, a spectrum-kind enum and a
 * plain array container.
 */
namespace CSpectrumUtilities
{
    using System;
    using System.Globalization;
    using System.Windows.Forms;

    public class CSpectrumDataPair : IComparable<CSpectrumDataPair>, IEquatable<CSpectrumDataPair>
    {
        /// <summary>
        /// Shared marker for an invalid wavelength.
        /// </summary>
        private const int m_constInvalid = -1;
        private int m_iWaveLength;
        private double m_dIntensity;

        public int Wavelength
        {
            get { return this.m_iWaveLength; }
            set
            {
                // Only the visible range 380 to 780 nm is kept; for example 900 is stored as -1.
                if (value >= 380 && value <= 780)
                {
                    this.m_iWaveLength = value;
                }
                else
                {
                    this.m_iWaveLength = m_constInvalid;
                }
            }
        }
        public double Intensity
        {
            get { return this.m_dIntensity; }
            set
            {
                // Zero is kept, but any negative intensity becomes -1.0.
                if (value >= 0.0)
                {
                    this.m_dIntensity = value;
                }
                else
                {
                    this.m_dIntensity = -1.0;
                }
            }
        }

        public CSpectrumDataPair()
        {
            this.m_iWaveLength = m_constInvalid;
            this.m_dIntensity = -1.0;
        }
        public CSpectrumDataPair(int wavelength, double intensity)
        {
            this.Wavelength = wavelength;
            this.Intensity = intensity;
        }
        public CSpectrumDataPair(DataGridViewRow row)
        {
            // If the row has fewer than three cells, or the wavelength cell is empty, both fields
            // keep their default of zero rather than -1.
            if (row.Cells.Count < 3) return;
            string strwave = (row.Cells[1].Value != null) ? row.Cells[1].Value.ToString() : "";
            string sintens = (row.Cells[2].Value != null) ? row.Cells[2].Value.ToString() : "";
            if (strwave != "")
                this.SetValues(strwave, sintens);
        }
        public CSpectrumDataPair(string vals)
        {
            // The line must split into exactly two tab-separated parts, as ToString writes it, or
            // nothing is set.
            this.SetValues(vals.Split(new string[] { "\t" }, StringSplitOptions.None));
        }
        public CSpectrumDataPair(string[] vals)
        {
            SetValues(vals);
        }
        public bool SetValues(string[] vals)
        {
            return ((vals.GetLength(0) == 2) && this.SetValues(vals[0], vals[1]));
        }
        public bool SetValues(string strwave, string strintens)
        {
            bool bOK = false;
            Int32 wavelength = -1;
            double intensity = -1.0;

            // A failed TryParse leaves 0 in its out value, and that 0 is still assigned below, so
            // a failed wavelength becomes -1 while a failed intensity becomes 0.0.
            bOK = Int32.TryParse(strwave, out wavelength);

            System.Globalization.NumberStyles flags = System.Globalization.NumberStyles.Float;
            string decimalsep = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            // Commas and dots are both turned into the current culture's decimal separator, so
            // "1,5" and "1.5" both parse as one and a half.
            bOK &= double.TryParse(strintens.Replace(",", decimalsep).Replace(".", decimalsep), flags, null, out intensity);

            this.Wavelength = wavelength;
            this.Intensity = intensity;

            return bOK;
        }

        /// <summary>
        /// Samples order by wavelength alone, so every invalid one sorts first at -1.
        /// </summary>
        public Int32 CompareTo(CSpectrumDataPair other)
        {
            return this.m_iWaveLength.CompareTo(other.m_iWaveLength);
        }
        public override String ToString()
        {
            return this.m_iWaveLength.ToString() + "\t" + this.m_dIntensity.ToString();
        }
        public override bool Equals(System.Object obj)
        {
            // Intensity is ignored, so two samples at one wavelength are equal whatever their
            // intensities.
            if ((obj is CSpectrumDataPair) && ((CSpectrumDataPair)obj).Wavelength == this.m_iWaveLength)
                return true;
            else
                return false;
        }

        #region convenience functions
        public String[] ToStringArr()
        {
            String[] res = new String[2];
            res[0] = this.m_iWaveLength.ToString();
            res[1] = this.m_dIntensity.ToString();
            return res;
        }
        #endregion

        #region IEquatable<CSpectrumDataPair> Members

        public bool Equals(CSpectrumDataPair other)
        {
            return (this.m_iWaveLength == other.m_iWaveLength);
        }

        #endregion
    }
    public delegate void SpectrumDataChangedEventHandler(object sender, SpectrumEventArgs e);
    public enum SpectrumType
    {
        GenericSpectrum,
        EmissionSpectrum,
        BlackBodySpectrum,
        ModifyingSpectrum
    }
    /// <summary>
    /// Parallel arrays, where index i of each array describes the same entry.
    /// </summary>
    public struct ULDValues
    {
        public int m_iEntryCount; // should be equal to array length
        public int[] m_arriWavelengthes; // nm
        public double[] m_arrdIntensities;
    }
}
