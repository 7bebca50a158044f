/*
 * Holds a spectrum as a list of wavelength/intensity pairs and provides the operations that build,
 * edit, convert and draw it. Growth through Add is capped at 81 entries, which is what 380 to 780
 * nm in 5 nm steps yields. The data constructors (except the double[] one), the Add/AddRange
 * family and the indexers route new pairs through Add(pair, bSort), which rejects duplicates and
 * -1 values; bulk loads sort once and raise a single change event. MakeNullSpectrum,
 * CreateDaylightSpectrum and SpectrumFromColorTemperature rebuild the list on the 81-point grid.
 * The colour calculations (xyYfromSpectrum, ColorTemperatureFromSpectrum, ConvertToULDSpectrum)
 * match list positions to colour matching table rows, so they expect that grid and usually call
 * Interpolate first. Changes reach subscribers through OnSpectrumDataChanged, carrying either the
 * changed pair's values or negative code values for bulk operations.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CSpectrumUtilities.Resources;
using System.Text;
using System.IO;
using System.Drawing;
using Dial.Dialux.UnifiedLuminaireData;

namespace CSpectrumUtilities
{
    /// <summary>
    /// Hält ein Spektrum (bestehend aus Paaren von Wellenlänge und Intensitätswerten)
    /// Die Werte reichen von 380nm bis 780nm.
    /// Die Schrittweite oder besser immer konkrete Positionen im Spektrum erhält man 
    /// mit dem Operator this[]. 
    /// Diese Klasse hat aber noch einige weitere Hilfsfunktionen. 
    /// </summary>
    public class CSpectrum : IComparable<CSpectrum>
    {
        #region ''' Konstruktoren

        /// <summary>
        /// Constructors that take data reset every field to its default, store ID and name where
        /// given, and hand the data to the matching AddRange overload. Pairs that Add refuses
        /// (duplicates, a -1 field, anything past the 81st) are dropped without error.
        /// </summary>
        public CSpectrum(int ID, List<CSpectrumDataPair> list, string Name)
        {
            // Each constructor sets these defaults again before applying its arguments, so a new
            // spectrum starts with name "", ID -1, emission type and a fresh empty list. AddRange
            // needs that list to be non-null, because the field initialiser leaves it null.
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_iID = ID;
            m_strName = Name;
            // No handler can be attached while the constructor runs, so the change event that
            // AddRange would raise reaches nobody here.
            this.AddRange(list);
        }
        public CSpectrum(int ID, List<string[]> list, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_iID = ID;
            m_strName = Name;
            this.AddRange(list);
        }
        public CSpectrum(int ID, List<string> list, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_iID = ID;
            m_strName = Name;
            this.AddRange(list);
        }
        public CSpectrum(int ID, string[] list, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum; 
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_iID = ID;
            m_strName = Name;
            this.AddRange(list);
        }

        /// <summary>
        /// strData is one string with one pair per line; AddRange(string) splits it on \n and hands
        /// each line to the pair's string parser.
        /// </summary>
        public CSpectrum(int ID, string strData, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_iID = ID;
            m_strName = Name;
            this.AddRange(strData);
        }

        /// <summary>
        /// Without an ID argument the spectrum keeps ID -1.
        /// </summary>
        public CSpectrum(List<CSpectrumDataPair> list, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            this.m_strName = Name;
            this.AddRange(list);
        }
        public CSpectrum(List<string[]> list, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_strName = Name;
            this.AddRange(list);
        }
        public CSpectrum(List<string> list, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_strName = Name;
            this.AddRange(list);
        }
        public CSpectrum(string[] list, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_strName = Name;
            this.AddRange(list);
        }

        public CSpectrum(string strData, string Name)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            m_strName = Name;
            this.AddRange(strData);
        }

        /// <summary>
        /// Without a name argument the name stays empty.
        /// </summary>
        public CSpectrum(List<CSpectrumDataPair> list)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            this.AddRange(list);
        }
        public CSpectrum(List<string[]> list)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            this.AddRange(list);
        }
        public CSpectrum(List<string> list)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            this.AddRange(list);
        }

        /// <summary>
        /// Intensities are placed on a fixed grid that starts at 380 nm and rises by 5 nm per
        /// element, so an array of 81 values ends at 780 nm. The pairs go into the list directly,
        /// bypassing Add. There is no 81-entry cap, no duplicate or -1 check, and m_dMaxIntensity
        /// stays 0.
        /// </summary>
        public CSpectrum(double[] listIntensities)
        {
            this.m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            int wavelength = 380;
            for (int i = 0; i < listIntensities.Length; i++)
            {
                m_SpectrumData.Add(new CSpectrumDataPair(wavelength, listIntensities[i]));
                wavelength += 5;
            }
        }

        public CSpectrum(string[] list)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            this.AddRange(list);
        }

        public CSpectrum(string strData)
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();

            this.AddRange(strData);
        }

        /// <summary>
        /// Creates an empty spectrum; NormSpectrum, GetCopy and Interpolate start from this
        /// constructor and fill the instance afterwards.
        /// </summary>
        public CSpectrum()
        {
            m_strName = "";
            m_iID = -1;
            m_Type = SpectrumType.EmissionSpectrum;
            m_SpectrumData = new List<CSpectrumDataPair>();
        }

        #endregion

        #region ''' Member Variablen, Eigenschaften und Events

        /// <summary>
        /// The pairs of the spectrum. Add and AddRange sort the list, while assignment through the
        /// integer indexer does not re-sort. The indexers and GetEnumerator hand out the stored
        /// pair objects themselves, so changing one of them changes this spectrum.
        /// </summary>
        private List<CSpectrumDataPair> m_SpectrumData = null;
        private string m_strName = "";
        /// <summary>
        /// Running maximum. Add and the indexer setters raise it whenever a larger intensity
        /// arrives, and only Clear resets it to 0. Del, Scale and the generators never lower it.
        /// GetMaxIntensity does not read it and scans the list instead.
        /// </summary>
        private double m_dMaxIntensity = 0;
        /// <summary>
        /// Stays at -1 unless a constructor, the ID setter or SetNameAndID supplies a value.
        /// </summary>
        private int m_iID = -1;
        /// <summary>
        /// Only the Type setter and CreateDaylightSpectrum change it. GetCopy does not copy it, so
        /// a copy reverts to EmissionSpectrum.
        /// </summary>
        private SpectrumType m_Type = SpectrumType.EmissionSpectrum;
        /// <summary>
        /// Anzahl der Spektrum-Wertepaare.
        /// </summary>
        public int DataPairCount
        {
            get
            {
                return m_SpectrumData.Count;
            }
        }

        /// <summary>
        /// Gibt das Norm A (Normlicht) Spektrum zurück
        /// </summary>
        public static CSpectrum NormSpectrum
        {
            // Builds a new instance on every read by parsing the Norm resource text with
            // AddRange(string), so a caller that edits the result does not affect later reads.
            get
            {
                CSpectrum spec = new CSpectrum();
                spec.AddRange(Resource1.Norm);
                spec.Name = "Norm Spectrum";
                return spec;
            }
        }

        public string Name
        {
            set
            {
                // The old name is kept so that (-2, -2) is raised only when the value actually
                // changes; assigning the same name is silent.
                string oldname = this.m_strName;
                this.m_strName = value;
                if (OnSpectrumDataChanged != null)
                {
                    if (this.m_strName != oldname)
                        OnSpectrumDataChanged(this, new SpectrumEventArgs(-2, -2));
                }
            }
            get
            {
                return this.m_strName;
            }
        }
        public int ID
        {
            set
            {
                // Unlike Name, the ID setter raises (-4, -4) even when the new ID equals the old
                // one.
                this.m_iID = value;
                if (OnSpectrumDataChanged != null)
                    OnSpectrumDataChanged(this, new SpectrumEventArgs(-4, -4));
            }
            get
            {
                return this.m_iID;
            }
        }
        /// <summary>
        /// Finds the stored pair equal to the probe, using the pair type's own equality as
        /// List.IndexOf does. It returns that stored object, so callers can edit it in place, or
        /// null when nothing matches.
        /// </summary>
        public CSpectrumDataPair this[CSpectrumDataPair pair]
        {
            get
            {
                int i = 0;
                i = m_SpectrumData.IndexOf(pair);
                if (i != -1)
                    return m_SpectrumData[i];
                else
                    return null;

            }

            // When a match exists, its wavelength and intensity are overwritten in place and the
            // value object itself is not stored. When none exists, value is inserted as a new
            // entry as long as fewer than 81 are held; otherwise the assignment is ignored without
            // notice.
            set
            {
                int i = 0;
                i = m_SpectrumData.IndexOf(pair);
                if (i != -1)
                {
                    // The running maximum only grows here; replacing a large intensity with a
                    // smaller one leaves it unchanged.
                    m_dMaxIntensity = m_dMaxIntensity < value.Intensity ? value.Intensity : m_dMaxIntensity;
                    m_SpectrumData[i].Intensity = value.Intensity;
                    m_SpectrumData[i].Wavelength = value.Wavelength;
                    if (OnSpectrumDataChanged != null)
                        OnSpectrumDataChanged(this, new CSpectrumUtilities.SpectrumEventArgs(value.Wavelength, value.Intensity));
                }
                else
                {
                    //nur wenn Anzahl < 81 Elemente dann neuer Eintrag mgl:
                    if (this.m_SpectrumData.Count < 81)
                    {
                        // Add with sorting raises its own change event when it accepts the pair,
                        // in addition to the one raised just below.
                        this.Add(value);
                        this.m_SpectrumData.Sort();
                        if (OnSpectrumDataChanged != null)
                            OnSpectrumDataChanged(this, new CSpectrumUtilities.SpectrumEventArgs(value.Wavelength, value.Intensity));
                    }
                }
            }
        }
        /// <summary>
        /// Positional access into the list. Both getter and setter throw
        /// ArgumentOutOfRangeException for an idx outside 0 to DataPairCount - 1.
        /// </summary>
        public CSpectrumDataPair this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= this.m_SpectrumData.Count)
                    throw new ArgumentOutOfRangeException("idx", idx,
                      "This index is not in the range of the spectrumdata list");
                else
                    return this.m_SpectrumData[idx];
            }
            set
            {
                if (idx < 0 || idx >= this.m_SpectrumData.Count)
                    throw new ArgumentOutOfRangeException("idx", idx,
                      "This index is not in the range of the spectrumdata list");
                else
                {
                    m_dMaxIntensity = m_dMaxIntensity < value.Intensity ? value.Intensity : m_dMaxIntensity;

                    // The setter replaces the stored object with value and does not sort. Giving
                    // it a different wavelength can leave the list out of order until Sort,
                    // AddRange, a sorting Add or an enumeration sorts it again.
                    this.m_SpectrumData[idx] = value;

                    if (OnSpectrumDataChanged != null)
                        OnSpectrumDataChanged(this, new CSpectrumUtilities.SpectrumEventArgs(value.Wavelength, value.Intensity));
                }
            }
        }
        /// <summary>
        /// Builds a probe pair from wave and intens and defers to the pair indexer, so the lookup
        /// depends on how the pair type compares both fields.
        /// </summary>
        public CSpectrumDataPair this[int wave, double intens]
        {

            set
            {
                this[new CSpectrumDataPair(wave, intens)] = value;
            }

            get
            {
                return this[new CSpectrumDataPair(wave, intens)];
            }
        }

        /// <summary>
        /// Uses the same lookup and update rules as the pair indexer, with the probe pair built
        /// from the grid row by the pair's row constructor.
        /// </summary>
        public CSpectrumDataPair this[DataGridViewRow row]
        {
            get
            {
                int i = 0;
                i = m_SpectrumData.IndexOf(new CSpectrumDataPair(row));
                if (i != -1)
                    return m_SpectrumData[i];
                else
                    return null;
            }

            set
            {
                int i = 0;
                i = m_SpectrumData.IndexOf(new CSpectrumDataPair(row));
                if (i != -1)
                {
                    m_dMaxIntensity = m_dMaxIntensity < value.Intensity ? value.Intensity : m_dMaxIntensity;
                    m_SpectrumData[i].Intensity = value.Intensity;
                    m_SpectrumData[i].Wavelength = value.Wavelength;
                    if (OnSpectrumDataChanged != null)
                        OnSpectrumDataChanged(this, new CSpectrumUtilities.SpectrumEventArgs(value.Wavelength, value.Intensity));
                }
                else
                {
                    //nur wenn Anzahl < 81 Elemente dann neuer Eintrag mgl:
                    if (this.m_SpectrumData.Count < 81)
                    {
                        this.Add(value);
                        this.m_SpectrumData.Sort();
                        if (OnSpectrumDataChanged != null)
                            OnSpectrumDataChanged(this, new CSpectrumUtilities.SpectrumEventArgs(value.Wavelength, value.Intensity));
                    }
                }
            }
        }
        /// <summary>
        /// Plain storage: changing Type raises no change event and leaves the data as it is.
        /// </summary>
        public SpectrumType Type
        {
            set
            {
                this.m_Type = value;
            }
            get
            {
                return m_Type;
            }
        }
        #endregion

        #region ''' öffentliche Funktionen

        /// <summary>
        /// Single-pair edits (Add, Del and the indexers) raise this with the changed pair's
        /// wavelength and intensity. Other operations use negative code values: (-1,-1) from Clear,
        /// (-2,-2) from Name, (-4,-4) from ID, (-8,-8) from SpectrumFromColorTemperature, (-16,
        /// count) from AddRange and (-32,-32) from MakeNullSpectrum. Handlers run synchronously
        /// inside the call that raised the event.
        /// </summary>
        public event SpectrumDataChangedEventHandler OnSpectrumDataChanged;

       /// <summary>
       /// Solves the 3×3 system A·x = b by Gaussian elimination with partial pivoting. n is fixed
       /// at 3, so only the first three rows and columns are used. A and b are modified in place,
       /// and x must have at least three elements to receive the solution.
       /// </summary>
       private static void GaussElimination(double[][] A, double[] b, ref double[] x)
        {
            int n = 3;
            for (int i = 0; i < n - 1; i++)
            {
                // The row with the largest absolute value in column i is swapped up, which keeps
                // the divisor as large as possible. For example, with column values 0.1, -4 and 2,
                // the row holding -4 becomes the pivot row.
                double maxEl = Math.Abs(A[i][i]);
                int pivot = i;
                for (int ii = i + 1; ii < n; ii++)
                {
                    if (Math.Abs(A[ii][i]) > maxEl)
                    {
                        maxEl = Math.Abs(A[ii][i]);
                        pivot = ii;
                    }
                }
                if (pivot != i)
                {
                    // Only columns from i onward are swapped, since columns left of i are no
                    // longer read by elimination or back substitution.
                    for (int j = i; j < n; j++)
                    {
                        double tmp = A[i][j];
                        A[i][j] = A[pivot][j];
                        A[pivot][j] = tmp;
                    }
                    double t = b[i];
                    b[i] = b[pivot];
                    b[pivot] = t;
                }
                // maxEl now holds the signed pivot, which serves as the divisor for every row
                // below.
                maxEl = A[i][i];
                for (int k = i + 1; k < n; k++)
                {
                    // Entries below the diagonal are never zeroed. The inner loop starts at i + 1,
                    // so A[k][i] stays intact until b[k] has been updated with it. Back
                    // substitution only reads entries with j > i, so the leftover values are never
                    // used.
                    for (int j = i + 1; j < n; j++)
                       A[k][j] -= A[k][i] * A[i][j] / maxEl;

                    b[k] -= A[k][i] * b[i] / maxEl;
                }
            }

            // Back substitution runs from the last row upward, and each x[i] uses the already
            // solved x[j] for j > i. For rows (2,1,0), (0,1,1), (0,0,4) and b = (3,2,4): x2 = 1,
            // x1 = 2 - 1 = 1, x0 = (3 - 1)/2 = 1.
            for (int i = n - 1; i >= 0; i--)
            {
                for (int j = i + 1; j < n; j++)
                    b[i] -= A[i][j] * x[j];
                x[i] = b[i] / A[i][i];
            }
        }
        /// <summary>
        /// Bild punktweise das toModify Spektrum mit dem emission Spektrum.
        /// Das tomodify wird mit dem emission punktweise multipliziert.
        /// somit wird eine Beleuchtung erstellt.
        /// </summary>
        /// <param name="toModify">Spektrum, welches punktweise multipliziert wird.</param>
        /// <param name="emission">Emmisions Spektrum z.B. der Beleuchtung.</param>
        /// <returns></returns>
        public static CSpectrum Multiplicate(CSpectrum toModify, CSpectrum emission)
        {
            // Works on a deep copy, so neither input is changed. Pairs are matched by list
            // position, not by wavelength, so both spectra should share the same grid. When
            // emission has fewer entries, the extra entries of the copy keep their intensity; for
            // example, 81 points times a 41-point emission multiplies indices 0 to 40 only.
            CSpectrum toRet = toModify.GetCopy();
            for (int i = 0; i < toRet.DataPairCount; i++)
            {
                //Absicherung bei Arrayüberschreibung, falls Spektren unterschiedlich lang.
                if (i < emission.DataPairCount)
                {
                    // The integer indexer returns the stored pair object, so multiplying its
                    // intensity changes the copy directly. No event fires and the copy's running
                    // maximum is not updated.
                    CSpectrumDataPair currentData = toRet[i];
                    currentData.Intensity *= emission[i].Intensity;
                }
            }
            return toRet;
        }

        /// <summary>
        /// Gaussian bump with value 1 at dPeak and a standard deviation of dPeakWidth/2. For
        /// dLambda 630, dPeak 680 and dPeakWidth 100: temp = 2·(−50)/100 = −1, exponent = −0.5,
        /// result ≈ 0.607.
        /// </summary>
        private static double SpectrumBasisFunction(double dLambda, double dPeak, double dPeakWidth)
        {
            double temp = 2 * (dLambda - dPeak) / dPeakWidth;
            double exponent = -0.5 * temp * temp;
            return Math.Exp(exponent);
        }

        /// <summary>
        /// Compare Spektrumobjekt to another one.
        /// </summary>
        /// <param name="obj">another spectrumobject</param>
        /// <returns>true, if spektrum is Equal to the new one </returns>

        public override bool Equals(Object obj)
        {
            // Equality is delegated to IsEqual, which compares the name and the contained pairs
            // and ignores ID and Type.
            if (obj is CSpectrum)
                return this.IsEqual((CSpectrum)obj);
            else
                return false;
        }

        /// <summary>
        /// Gibt intern vorhanden Spektraldaten als formatierten String zurück.
        /// Werte werden mit \t voneinander getrennt. Die Wertepaare mit
        /// \r\n.
        /// </summary>
        /// <returns>string in der Form "wlänge\t value+\r\n</returns>
        public override string ToString()
        {
            // Each pair contributes one line in the format of the pair's own ToString, ended by
            // AppendLine with Environment.NewLine; SaveToFile writes exactly this text.
            StringBuilder strBuild = new StringBuilder();
            foreach (CSpectrumDataPair dataPair in this.m_SpectrumData)
                strBuild.AppendLine(dataPair.ToString());
            return strBuild.ToString();
        }

        /// <summary>
        /// Splits the LightColors resource into lines, keeps those that start with "E" and splits
        /// each of them at '/'. It then writes one text file per line into the current working
        /// directory, named after the line's second field. Each file holds the fields from the
        /// third onward as intensities on a 380 nm grid in 5 nm steps, one tab-separated pair per
        /// line.
        /// </summary>
        private void ConvertFile()
        {
            string strTemp = Resource1.LightColors_en_gb;
            string[] allSpec = strTemp.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            List<string[]> list = new List<string[]>();
            foreach (string toConv in allSpec)
            {
                if (toConv.StartsWith("E"))
                {
                    string[] SingleResult = toConv.Replace("\r", "").Split(new string[] { "/" }, System.StringSplitOptions.RemoveEmptyEntries);
                    list.Add(SingleResult);
                }
            }

            foreach (string[] output in list)
            {
                int val = 380;
                // output[1] becomes the file name, so each kept line needs at least two fields;
                // fields from index 2 on become successive intensities.
                StreamWriter sw = new StreamWriter(output[1] + ".txt");
                for (int i = 2; i < output.GetLength(0); i++)
                {
                    sw.WriteLine(val.ToString() + "\t" + output[i].Trim());
                    val += 5;
                }
                sw.Close();
                sw.Dispose();
            }
        }

        /// <summary>
        /// Resamples the spectrum onto the fixed grid 380, 385, …, 780 (81 points) by piecewise
        /// linear interpolation and returns it as a new spectrum, leaving this object unchanged. An
        /// empty spectrum yields an empty result. The result carries no name or ID of the source
        /// and has the default Type.
        /// </summary>
        public CSpectrum Interpolate()
        {
            CSpectrum toRet = new CSpectrum();

            List<CSpectrumDataPair> list = new List<CSpectrumDataPair>();

            // Works on copies of the pairs, so the endpoints added below never enter this
            // spectrum's own list.
            foreach (CSpectrumDataPair item in this.m_SpectrumData)
            {
                list.Add(new CSpectrumDataPair(item.Wavelength, item.Intensity));
            }

            {
                if (this.m_SpectrumData.Count >= 1)
                {
                    int numberPoints = 81;
                    int startLambda = 380;
                    int stepLambda = 5;
                    double lamdaEval;
                    double lambda1, lambda2, int1, int2;

                    double lambdaSpan;

                    bool flag1 = false;
                    bool flag2 = false;

                    for (int i = 0; i < list.Count; i++)
                    {
                        // Missing endpoints are filled with intensity 0, so a spectrum measured
                        // only from 400 to 700 nm ramps linearly down to 0 at 380 and 780. The
                        // check compares exact wavelengths.
                        if (list[i].Wavelength == 380) flag1 = true;
                        if (list[i].Wavelength == 780) flag2 = true;

                    }

                    if (!flag1)
                        list.Add(new CSpectrumDataPair(380, 0));

                    if (!flag2)
                        list.Add(new CSpectrumDataPair(780, 0));

                    // The scan below relies on this sort leaving the pairs in ascending
                    // wavelength.
                    list.Sort();

                    // Grid points are generated in ascending order and added with bSort false,
                    // which skips both the sorting and the change event.
                    for (int i = 0; i < numberPoints; i++)
                    {
                        lamdaEval = startLambda + i * stepLambda;

                        // The default segment is the first two points. It is used when no point
                        // lies below lamdaEval, which happens at 380 unless the data hold
                        // wavelengths below 380.
                        lambda1 = list[0].Wavelength;
                        lambda2 = list[1].Wavelength;
                        int1 = list[0].Intensity;
                        int2 = list[1].Intensity;

                        // Picks the last point with a wavelength strictly below the grid point,
                        // together with its successor, giving the segment that contains lamdaEval.
                        // Take points 380 (0, added), 500 (10) and 780 (0, added): for 450 the
                        // segment is 380–500, for 500 it is also 380–500 because 500 is not below
                        // 500, and for 600 it is 500–780.
                        for (int j = 0; j < list.Count - 1; j++)
                        {
                            if (list[j].Wavelength < lamdaEval)
                            {
                                lambda1 = list[j].Wavelength;
                                lambda2 = list[j + 1].Wavelength;
                                int1 = list[j].Intensity;
                                int2 = list[j + 1].Intensity;

                            }
                        }
                        // Segments no wider than the 5 nm step are not interpolated: the right
                        // value is taken when the grid point equals lambda2, otherwise the left
                        // value. With data every 5 nm, grid point 385 falls on segment 380–385 and
                        // takes the 385 value; with data at 384 and 387, it takes the 384 value.
                        // Re-interpolating an already gridded spectrum therefore returns the same
                        // values.
                        lambdaSpan = lambda2 - lambda1;
                        if (lambdaSpan <= stepLambda)
                            toRet.Add((int)lamdaEval, lamdaEval == lambda2 ? int2 : int1, false);
                        else
                        {
                            // Linear interpolation across a wider gap. For segment 380 (0) to 500
                            // (10) and grid point 450, lambdaDif 70 over span 120 gives 10·70/120
                            // ≈ 5.83; at 500 it gives exactly 10.
                            double lambdaDif = lamdaEval - lambda1;
                            toRet.Add((int)lamdaEval, (lambdaDif / lambdaSpan) * (int2 - int1) + int1, false);
                        }
                    }
                }
                return toRet;

            }
        }

        /// <summary>
        /// Fügt neues Wertepaar an.
        /// </summary>
        /// <param name="pair">a new spectrumpair</param>
        /// <returns>true, if pair is added</returns>
        public bool Add(CSpectrumDataPair pair)
        {
            // Adds with sorting and, when a handler is attached, raises an event for the pair.
            return this.Add(pair, true);
        }

        /// <summary>
        /// Refuses the pair when 81 entries are already held, when an equal pair is already
        /// present, or when its intensity or wavelength is -1. bSort decides both whether the list
        /// is sorted now and whether the change event fires. Batch callers therefore pass false and
        /// sort and notify once at the end.
        /// </summary>
        public bool Add(CSpectrumDataPair pair, bool bSort)
        {
            bool added = false;
            if (this.m_SpectrumData.Count >= 81)
                return false;
            else
            {
                if (!this.m_SpectrumData.Contains(pair) && pair.Intensity != -1 && pair.Wavelength != -1 && this.m_SpectrumData.Count < 81)
                {
                    // Only this path and the indexer setters raise m_dMaxIntensity; a negative
                    // intensity never does.
                    if (pair.Intensity > this.m_dMaxIntensity)
                        this.m_dMaxIntensity = pair.Intensity;

                    this.m_SpectrumData.Add(pair);
                    if (bSort)
                        this.m_SpectrumData.Sort();
                    added = true;
                }
            }
            if (added)
                if (this.OnSpectrumDataChanged != null)
                {
                    if (bSort)
                        this.OnSpectrumDataChanged(this, new SpectrumEventArgs(pair.Wavelength, pair.Intensity));

                }
            return added;

        }

        /// <summary>
        /// overloads the Add method. Very similar, but the string will be converted to 
        /// the correct values.
        /// </summary>
        /// <param name="vals">wavelength and intensity in a string ("wavelength intencity")</param>    
        /// 
        /// <returns>true, if addition was successfull</returns>
        public bool Add(string vals, bool bSort)
        {
            // The string is parsed by the pair's string constructor, and the resulting pair passes
            // through the same checks as any other.
            CSpectrumDataPair pair = new CSpectrumDataPair(vals);
            return this.Add(pair, bSort);
        }

        public bool Add(string[] vals, bool bSort)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(vals);
            return this.Add(pair, bSort);
        }

        public bool Add(DataGridViewRow row, bool bSort)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(row);
            return this.Add(pair, bSort);
        }

        public bool Add(int wavelength, double intensity, bool bSort)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(wavelength, intensity);
            return this.Add(pair, bSort);
        }

        /// <summary>
        /// Did the same as single add methods. 
        /// </summary>
        /// <param name="list">List with spectrumdatapairs</param>
        /// <returns>number of spektrumpairs that was added</returns>
        public int AddRange(List<CSpectrumDataPair> list)
        {
            // Adds each pair without sorting or per-pair events, then sorts once and raises a
            // single (-16, count) event when at least one pair was taken. The pair objects
            // themselves are stored, so the caller's list and this spectrum share them. Pairs past
            // the 81st, duplicates and -1 pairs are not counted; 100 distinct valid pairs added to
            // an empty spectrum return 81.
            int addedPairs = 0;
            foreach (CSpectrumDataPair pair in list)
            {
                if (this.Add(pair, false))
                    addedPairs++;
            }

            if (addedPairs > 0)
            {
                this.m_SpectrumData.Sort();
                if (this.OnSpectrumDataChanged != null)
                    this.OnSpectrumDataChanged(this, new SpectrumEventArgs(-16, addedPairs));

            }
            return addedPairs;
        }

        /// <summary>
        /// Each string array is parsed into one pair by the pair's array constructor; otherwise
        /// this behaves like the pair-list overload.
        /// </summary>
        public int AddRange(List<string[]> list)
        {
            int addPairs = 0;
            foreach (string[] s in list)
            {
                if (this.Add(s, false))
                    addPairs++;
            }

            if (addPairs > 0)
            {
                this.m_SpectrumData.Sort();
                if (this.OnSpectrumDataChanged != null)
                    this.OnSpectrumDataChanged(this, new SpectrumEventArgs(-16, addPairs));
            }
            return addPairs;
        }

        /// <summary>
        /// Each string is one pair in the format that the pair's string constructor reads.
        /// </summary>
        public int AddRange(string[] list)
        {
            int addPairs = 0;
            foreach (string s in list)
            {
                if (this.Add(s, false))
                    addPairs++;
            }

            if (addPairs > 0)
            {
                this.m_SpectrumData.Sort();
                if (this.OnSpectrumDataChanged != null)
                    this.OnSpectrumDataChanged(this, new SpectrumEventArgs(-16, addPairs));
            }
            return addPairs;
        }

        public int AddRange(List<string> list)
        {
            int addPairs = 0;
            foreach (string s in list)
            {
                if (this.Add(s, false))
                    addPairs++;
            }

            if (addPairs > 0)
            {
                this.m_SpectrumData.Sort();
                if (this.OnSpectrumDataChanged != null)
                    this.OnSpectrumDataChanged(this, new SpectrumEventArgs(-16, addPairs));
            }
            return addPairs;
        }

        /// <summary>
        /// Splits on \n only and drops empty pieces. Any \r stays at the end of each line and is
        /// left to the pair parser; LoadFromFile strips \r itself before calling the array
        /// overload.
        /// </summary>
        public int AddRange(string StrData)
        {
            string[] list = StrData.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            int addPairs = 0;
            foreach (string s in list)
            {
                if (this.Add(s, false))
                    addPairs++;
            }

            if (addPairs > 0)
            {
                this.m_SpectrumData.Sort();
                if (this.OnSpectrumDataChanged != null)
                    this.OnSpectrumDataChanged(this, new SpectrumEventArgs(-16, addPairs));
            }
            return addPairs;
        }

        /// <summary>
        /// Removes all spectrumpairs from spectrum
        /// </summary>
        public void Clear()
        {
            // The maximum is reset together with the data, so the next Add starts from 0.
            this.m_dMaxIntensity = 0;
            this.m_SpectrumData.Clear();
            if (this.OnSpectrumDataChanged != null)
                this.OnSpectrumDataChanged(this, new SpectrumEventArgs(-1, -1));
        }

        public int ColorRenderingIndex()
        {
            // The calculator works over this spectrum and is disposed by the using block once
            // Calculate returns.
            using (ColorRenderingCalculator c = new ColorRenderingCalculator(this))
            {
                return c.Calculate();
            }
        }

        public double ColorTemperatureFromSpectrum()
        {
            // Interpolates first, because xyYfromSpectrum weights the n-th entry with table row n.
            // That matches the 380 + 5·n layout that SpectrumFromColorTemperature uses when it
            // reads the same table. The result is rounded to whole kelvin, or 0 when the
            // conversion from XYZ reports failure.
            CColorTools.someColor toRet = this.Interpolate().xyYfromSpectrum(true);
            CColorTools.xyYtoXYZ(ref toRet);
            double retTemperature = 0;
            if (CColorTools.ColorTemperatureFromXYZ(toRet, ref retTemperature))
                return Math.Round(retTemperature, 0);
            else
                return 0;
        }

        /// <summary>
        /// Compare stored Data with other spectrum
        /// </summary>
        /// <param name="other">the other Object</param>
        /// <returns>-1 if name or data arent equal, 0 if equal</returns>
        public int CompareTo(CSpectrum other)
        {
            // Reports equality only: 0 when IsEqual holds, otherwise -1 and never a positive
            // value, so it does not define an order.
            if (this.IsEqual(other))
                return 0;
            else
                return -1;
        }

#pragma warning disable 1591
        public _SPECTRUM ConvertToULDSpectrum()
        {
            // Interpolating first makes Values one intensity per 5 nm from 380 to 780, or empty
            // for an empty spectrum. ColorTemperatureFromSpectrum interpolates the already gridded
            // copy again, which leaves its values unchanged. Type is always set to inorganic.
            CSpectrum spect = this.Interpolate();
            _SPECTRUM spectrum = default(_SPECTRUM);
            spectrum.ColorTemperature = spect.ColorTemperatureFromSpectrum();
            spectrum.Type = tagSpectrumType.eSpectrumType_Inorganic;
            List<double> values = new List<double>();

            for (int i = 0; i < spect.DataPairCount; i++)
            {
                values.Add(spect[i].Intensity);
            }

            spectrum.Values = values.ToArray();
            return spectrum;
        }
#pragma warning restore 1591

        /// <summary>
        /// Creates the datapair (wavelength [] and intensities []
        /// of spectrum and stores it to a ULDValues struct.
        /// </summary>
        /// <returns>ULDValues containing the data of the spectrum.</returns>
        public ULDValues ConvertToULDValues()
        {
            ULDValues toRet;
            // Copies the pairs as stored, without interpolation, into two parallel arrays of equal
            // length; index i of both arrays describes the same pair.
            toRet.m_iEntryCount = m_SpectrumData.Count;
            toRet.m_arriWavelengthes = new int[m_SpectrumData.Count];
            toRet.m_arrdIntensities = new double[m_SpectrumData.Count];
            for (int i = 0; i < m_SpectrumData.Count; i++)
            {
                toRet.m_arriWavelengthes[i] = m_SpectrumData[i].Wavelength;
                toRet.m_arrdIntensities[i] = m_SpectrumData[i].Intensity;
            }
            return toRet;
        }

        /// <summary>
        /// Creates a black body spectrum for a given temperature.
        /// The intensities are normalized to the larger value at the
        /// smallest and the largest wavelength.
        /// </summary>
        /// <param name="colorTemperature">The color temperature in Kelvin.</param>
        public void CreateBlackBodySpectrum(double colorTemperature)
        {
            // Keeps the existing entries and only recomputes their intensities, so an empty
            // spectrum stays empty. Wavelengths are assumed to run from the first entry in 5 nm
            // steps: entry i is evaluated at e + 5·i regardless of its stored wavelength.
            int stepBetweenValuesInNm = 5;
            //e ist der kleinste Wert im sichtbaren spektrum,
            //welcher innerhalb des m_SpectrumData abgelegt ist.
            double e = m_SpectrumData.Count > 0 ? m_SpectrumData[0].Wavelength : 380;
            //h ist der höchste Wert (welcher in m_SpectrumData abgelegt ist. )
            double h = m_SpectrumData.Count > 0 ? m_SpectrumData[m_SpectrumData.Count - 1].Wavelength : 780;
            //intensität des Blackbody Körpers bei der kleinsten und größten Wellenlänge beträgt.
            double intensityEMin = CColorTools.BlackBodyEnergy(e, colorTemperature);
            double intensityEMax = CColorTools.BlackBodyEnergy(h, colorTemperature);

            // The end values are divided by the larger of the two, so that end becomes exactly 1
            // and the other end at most 1; points in between can exceed 1 when the curve peaks
            // inside the range. If the first value is 0.2 and the last 0.5, the divisor is 0.5 and
            // the first entry becomes 0.4. The divisor uses the stored last wavelength h, which
            // matches the loop's last point only on a 5 nm grid.
            double minMax = Math.Max(intensityEMin, intensityEMax);
            for (int i = 0; i < m_SpectrumData.Count; i++)
            {
                double wavelenth = e + (i * stepBetweenValuesInNm);
                double intensity = CColorTools.BlackBodyEnergy(wavelenth, colorTemperature) / minMax;
                // Intensities are written straight into the stored pairs, so no change event fires
                // and m_dMaxIntensity is not updated.
                m_SpectrumData[i].Intensity = intensity;
            }
        }

        /// <summary>
        /// Creates the daylight spectrum approximation equations
        /// in Colour appearance calculation.
        /// Adopted from Adv. Rend. S10.10
        /// </summary>
        /// <param name="colorTemperature">Has to be in the range of 4000 to 25000. If it
        /// is not within this range, it will set to the boundaries.</param>
		public void CreateDaylightSpectrum(double colorTemperature)
        {
            // Out-of-range temperatures are clamped without notice rather than rejected.
            if (colorTemperature < 4000) colorTemperature = 4000;
            if (colorTemperature > 25000) colorTemperature = 25000;
            // Rebuilds the list as 81 zero pairs from 380 to 780 nm, which the index arithmetic
            // below depends on. Subscribers receive (-32, -32) from this call before the
            // intensities are set, and no event afterwards.
            this.MakeNullSpectrum();
            m_Type = SpectrumType.EmissionSpectrum;
            double temperature2 = 0;
            // Two coefficient sets for a cubic in 1/T, switched at 7000 K. For 6500 K:
            // −4607000000/6500³ ≈ −0.016776, 2967800/6500² ≈ 0.070243, 99.11/6500 ≈ 0.015248, and
            // adding 0.244063 gives ≈ 0.312778.
            if (colorTemperature < 7000)
            {
                temperature2 = -4607000000.0 / Math.Pow(colorTemperature, 3)
                        + 2967800.0 / Math.Pow(colorTemperature, 2)
                        + 99.11 / colorTemperature + 0.244063;
            }
            else
            {
                temperature2 = -2006400000.0 / Math.Pow(colorTemperature, 3)
                        + 1901800.0 / Math.Pow(colorTemperature, 2)
                        + 247.48 / colorTemperature + 0.23704;
            }
            // yD is a quadratic in temperature2, and M1 and M2 share one denominator. Continuing
            // the 6500 K example: yD ≈ 0.329183, denominator ≈ −0.137419, M1 ≈ −0.296, M2 ≈
            // −0.689.
            double yD = -3 * Math.Pow(temperature2, 2) +
                2.87 * temperature2 - 0.275;
            double M1 = (-1.3515 - 1.7703 * temperature2
                         + 5.9114 * yD) / (0.0241 + 0.2562 * temperature2
                                           - 0.7341 * yD);
            double M2 = (0.0300 - 31.4424 * temperature2
                         + 30.0717 * yD) / (0.0241 + 0.2562 * temperature2
                                            - 0.7341 * yD);

            // The three tables have 41 entries each and are combined as S0 + M1·S1 + M2·S2 at
            // every entry.
            double[] S0 = {63.4, 65.8, 94.8, 104.8, 105.9, 96.8, 113.9,
        125.6, 125.5, 121.3, 121.3, 113.5, 113.1, 110.8, 106.5,
        108.8, 105.3, 104.4, 100.0, 96.0, 95.1, 89.1, 90.5, 90.3,
        88.4, 84.0, 85.1, 81.9, 82.6, 84.9, 81.3, 71.9, 74.3, 76.4,
        63.3, 71.7, 77.0, 65.2, 47.7, 68.6, 65.0 };
            double[] S1 = {38.5, 35.0, 43.4, 46.3, 43.9, 37.1, 36.7,
        35.9, 32.6, 27.9, 24.3, 20.1, 16.2, 13.2, 8.6, 6.1, 4.2,
        1.9, 0.0, -1.6, -3.5, -3.5, -5.8, -7.2, -8.6, -9.5, -10.9,
        -10.7, -12.0, -14.0, -13.6, -12.0, -13.3, -12.9, -10.6, -11.6,
        -12.2, -10.2, -7.8, -11.2, -10.4 };
            double[] S2 = {2, 1.2, -1.1, -0.5, -0.7, -1.2, -2.6, -2.9,
        -2.8, -2.6, -2.6, -1.8, -1.5, -1.3, -1.2, -1.0, -0.5, -0.3, 0.0,
        0.2, 0.5, 2.1, 3.2, 4.1, 4.7, 5.1, 6.7, 7.3, 8.6, 9.8, 10.2, 8.3,
        9.6, 8.5, 7.0, 7.6, 8.0, 6.7, 5.2, 7.4, 6.8 };

            // Entry i of the tables lands on list index 2i, which on the 5 nm grid is 380 + 10·i
            // nm; for i = 40 that is index 80, at 780 nm.
            for (int i = 0; i < 41; i++)
            {
                double value = S0[i] + M1 * S1[i] + M2 * S2[i];
                m_SpectrumData[i * 2].Intensity = value;
            }
            // Odd indices (385, 395, …, 775 nm) get the mean of their two neighbours. The last odd
            // index is 79, whose right neighbour 80 exists, so the loop stays inside the 81-entry
            // list.
            for (int i = 1; i < m_SpectrumData.Count; i += 2)
            {
                m_SpectrumData[i].Intensity = ((m_SpectrumData[i - 1].Intensity +
                                                m_SpectrumData[i + 1].Intensity) / 2);
            }
        }

        /// <summary>
        /// calls Del with Event Raising.
        /// </summary>
        public bool Del(CSpectrumDataPair pair)
        {
            // Deletes and raises the change event.
            return this.Del(pair, true);
        }
        /// <summary>
        /// calls Del with Event Raising.
        /// </summary>
        public bool Del(string vals)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(vals);
            return this.Del(pair);
        }
        /// <summary>
        /// calls Del with Event Raising.
        /// </summary>
        public bool Del(DataGridViewRow row)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(row);
            return this.Del(pair);
        }
        /// <summary>
        /// calls Del with Event Raising.
        /// </summary>
        public bool Del(string[] vals)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(vals);
            return this.Del(pair);
        }

        public bool Del(CSpectrumDataPair pair, bool bRaiseEvent)
        {
            // List.Remove takes the first entry that the pair type's equality matches to the
            // probe. The event reports the probe's values. m_dMaxIntensity is left as it was, even
            // when the largest value is removed.
            bool retVal = this.m_SpectrumData.Remove(pair);
            if (retVal)
                if (this.OnSpectrumDataChanged != null)
                    if (bRaiseEvent)
                        this.OnSpectrumDataChanged(this, new SpectrumEventArgs(pair.Wavelength, pair.Intensity));
            return retVal;
        }

        public bool Del(int wavelength, double intensity)
        {
            // Builds a probe pair from both values, so deletion succeeds only when a stored pair
            // compares equal to it.
            CSpectrumDataPair pair = new CSpectrumDataPair(wavelength, intensity);
            return this.Del(pair);
        }

        /// <summary>
        /// Deletes an Spectrum pair from the data list. Raises an event only if bRaiseEvent is set.
        /// </summary>
        /// <param name="vals">a string with the complete information of the spektral line</param>
        /// <returns>true if spektral line was deleted</returns>
        public bool Del(string vals, bool bRaiseEvent)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(vals);
            return this.Del(pair, bRaiseEvent);
        }

        public bool Del(DataGridViewRow row, bool bRaiseEvent)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(row);
            return this.Del(pair, bRaiseEvent);
        }

        public bool Del(string[] vals, bool bRaiseEvent)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(vals);
            return this.Del(pair, bRaiseEvent);
        }

        public bool Del(int wavelength, double intensity, bool bRaiseEvent)
        {
            CSpectrumDataPair pair = new CSpectrumDataPair(wavelength, intensity);
            return this.Del(pair, bRaiseEvent);
        }

        /// <summary>
        /// Returns a copy of a spectrum object
        /// </summary>
        /// <returns></returns>
        public CSpectrum GetCopy()
        {
            // A new spectrum has no handlers, so setting ID here raises nothing, and subscribers
            // of this object are not carried over.
            CSpectrum spectrum = new CSpectrum();
            spectrum.ID = this.ID;
            // Copies name, ID and the running maximum, and clones each pair so that edits to the
            // copy never reach this spectrum. Type is not copied and stays EmissionSpectrum.
            spectrum.m_dMaxIntensity = this.m_dMaxIntensity;
            spectrum.m_iID = this.m_iID;
            spectrum.m_strName = this.m_strName;
            spectrum.m_SpectrumData = new List<CSpectrumDataPair>();
            CSpectrumDataPair adoptedPair;
            foreach (CSpectrumDataPair pair in this.m_SpectrumData)
            {
                adoptedPair = new CSpectrumDataPair();
                adoptedPair.Intensity = pair.Intensity;
                adoptedPair.Wavelength = pair.Wavelength;
                spectrum.m_SpectrumData.Add(adoptedPair);
            }
            return spectrum;
        }
        /// <summary>
        /// get the index of a spectrum pair inside the intern value list
        /// </summary>
        /// <param name="pair"></param>
        /// <returns></returns>
        public int GetIdx(CSpectrumDataPair pair)
        {
            // Uses the pair type's equality and returns -1 when no stored pair matches.
            return this.m_SpectrumData.IndexOf(pair);
        }

        /// <summary>
        /// See GetIdx(CSpectrumDataPair pair);
        /// </summary>
        /// <param name="wavelength"></param>
        /// <param name="intensity"></param>
        /// <returns></returns>
        public int GetIdx(int wavelength, double intensity)
        {
            return this.GetIdx(new CSpectrumDataPair(wavelength, intensity));
        }

        /// <summary>
        /// Gets the biggest intensity inside spectrum.
        /// </summary>
        /// <returns></returns>
        public double GetMaxIntensity()
        {
            // Scans the data instead of reading m_dMaxIntensity. Because it starts from 0, an
            // empty or all-negative spectrum reports 0.
            double maximum = 0;
            foreach (CSpectrumDataPair pair in this.m_SpectrumData)
                maximum = maximum < pair.Intensity ? pair.Intensity : maximum;
            return maximum;
        }

        public bool IsEmpty()
        {
            return this.m_SpectrumData.Count == 0 ? true : false;
        }

        public bool IsEqual(CSpectrum other)
        {
            // Two conditions apply: the same name, and every pair of this spectrum present in
            // other. The test is one-directional, so other may hold extra pairs; an empty spectrum
            // named "A" equals any spectrum named "A". ID and Type are not compared.
            if (this.m_strName == other.m_strName)
            {
                int checkValue = 0;
                foreach (CSpectrumDataPair c in this.m_SpectrumData)
                {
                    // The loop stops at the first missing pair, leaving checkValue below Count so
                    // the result is false.
                    if (!other.m_SpectrumData.Contains(c))
                    {
                        break;
                    }
                    checkValue++;
                }
                if (checkValue == this.m_SpectrumData.Count)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Load spectrum from file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool LoadFromFile(string path)
        {
            bool toRet = false;
            // Clearing and blanking the name happen before the existence check, so a missing file
            // leaves this spectrum empty and nameless and returns false.
            this.Clear();
            this.Name = "";
            if (File.Exists(path))
            {
                StreamReader sr = new System.IO.StreamReader(path);
                // Line breaks become '#' separators and carriage returns are dropped, so files
                // with \r\n and with \n split into the same lines. A '#' inside the file content
                // also ends a line. The array overload of AddRange then parses each line as one
                // pair.
                string content = sr.ReadToEnd().Replace("\n", "#").Replace("\r", "");
                string[] data = content.Split(new string[] { "#" }, System.StringSplitOptions.RemoveEmptyEntries);
                this.AddRange(data);
                // The name is set after the data. A handler therefore sees (-2, -2) after the
                // (-16, count) event from AddRange, provided the name differs from "".
                this.Name = Path.GetFileNameWithoutExtension(path);
                sr.Close();
                toRet = true;
            }
            return toRet;
        }

        /// <summary>
        /// Generates Norm Daylight A
        /// </summary>
        public void MakeNormSpectrum()
        {
            // Loads the same data as NormSpectrum into this object while keeping its name and ID.
            // Subscribers receive (-1, -1) from Clear followed by (-16, count).
            this.Clear();
            this.AddRange(Resource1.Norm);
        }

        public void MakeNullSpectrum()
        {
            this.Clear();
            // Pairs are added directly, bypassing Add, which yields exactly 81 entries in
            // ascending order without per-pair events.
            for (int i = 380; i <= 780; i += 5)
            {
                this.m_SpectrumData.Add(new CSpectrumDataPair(i, 0));

            }
            if (OnSpectrumDataChanged != null)
                OnSpectrumDataChanged(this, new SpectrumEventArgs(-32, -32));
        }

        /// <summary>
        /// Writes spektral data to "path"
        /// </summary>
        /// <param name="path">the path where data is to be saved</param>
        /// <param name="bOverwrite">overwrite flag.</param>
        /// <returns></returns>
        public bool SaveToFile(string path, bool bOverwrite)
        {
            // Returns false only when the file exists and overwriting is not allowed. Otherwise
            // the file is created or truncated and the ToString text is written as ASCII, where
            // characters outside ASCII become '?'.
            if (!bOverwrite && File.Exists(path))
            {
                return false;
            }
            else
            {
                StreamWriter sw = new StreamWriter(path, false, Encoding.ASCII);
                sw.Write(this.ToString());
                sw.Close();
                return true;
            }
        }

        /// <summary>
        /// Multiplies all intensity values with the given factor.
        /// </summary>
        /// <param name="factor"></param>
        public void Scale(double factor)
        {
            // Changes each stored pair in place; no change event fires and the running maximum is
            // not adjusted.
            for (int i = 0; i < this.m_SpectrumData.Count; i++)
            {
                CSpectrumDataPair current = m_SpectrumData[i];
                current.Intensity *= factor;
            }
        }

        public void SetNameAndID(string vals)
        {
            // Expects exactly two tab-separated fields, ID then name, such as "12\tLamp"; any
            // other field count leaves both unchanged. A non-numeric ID sets m_iID to 0, since
            // int.TryParse writes 0 on failure. The fields are written directly, so no change
            // event fires.
            string[] temp = vals.Split(new string[] { "\t" }, System.StringSplitOptions.None);
            if (temp.GetLength(0) == 2)
            {
                int.TryParse(temp[0], out m_iID);
                m_strName = temp[1];
            }
        }

        public void Sort()
        {
            // Orders the list by the pair type's comparison. It is needed after assignments
            // through the integer indexer, which do not sort.
            this.m_SpectrumData.Sort();
        }

        /// <summary>
        /// Generates a spectrum from three gaussian basis functions whose
        /// color matches the given color temperature.
        /// </summary>
        /// <param name="temperature">1667K - 25000K</param>
        public bool SpectrumFromColorTemperature(double temperature)
        {
            // The temperature is clamped to 1667–25000 K without notice.
            if (temperature < 1667) temperature = 1667;
            if (temperature > 25000) temperature = 25000;
            bool retVal = false;

            // Replaces the list outright instead of calling Clear, so no (-1, -1) event fires and
            // m_dMaxIntensity keeps its old value.
            this.m_SpectrumData = new List<CSpectrumDataPair>();

            // toApply holds the target XYZ for the temperature; its three components become the
            // right-hand side b below.
            CColorTools.someColor toApply = CColorTools.XYZfromTemperature(temperature);

            double[][] d = new double[3][] { new double[3], new double[3], new double[3] };
            // d[i][j] sums colour matching component i times basis function j over the 81 grid
            // points from 380 to 780 nm, so d maps the three basis weights to X, Y and Z. Basis 0
            // peaks at 680 nm, basis 1 at 550 nm and basis 2 at 429 nm, each with width 100.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    d[i][j] = 0;
                    int m = 380, n = 0;
                    while (m <= 780)
                    {
                        double dBasis = 0.0;
                        switch (j)
                        {
                            case 0:
                                dBasis = SpectrumBasisFunction(m, 680.0, 100.0);
                                break;
                            case 1:
                                dBasis = SpectrumBasisFunction(m, 550.0, 100.0);
                                break;
                            case 2:
                                dBasis = SpectrumBasisFunction(m, 429.0, 100.0);
                                break;
                        }
                        // n counts grid points, so table row n belongs to 380 + 5·n nm; the table
                        // needs at least 81 rows.
                        d[i][j] += CColorTools.CIEModifiedColorMatchTableXYZ[n][i] * dBasis;
                        m += 5;
                        ++n;
                    }
                }
            }

            double[] b = new double[3] { toApply.val1, toApply.val2, toApply.val3 };

            double[] g = new double[3];

            // Solving d·g = b gives the weights g of the three basis functions whose combined
            // colour equals the target. The elimination overwrites d and b.
            GaussElimination(d, b, ref g);

            int wavelength = 380, n1 = 0;

            while (wavelength <= 780)
            {
                // Each grid point starts at 0 and receives the weighted sum of the three basis
                // functions at that wavelength.
                this.m_SpectrumData.Add(new CSpectrumDataPair(wavelength, 0.0));
                int ni = this.m_SpectrumData.Count - 1;
                for (int j = 0; j < 3; ++j)
                {
                    double f1 = 0.0;
                    switch (j)
                    {
                        case 0:
                            f1 = SpectrumBasisFunction(wavelength, 680.0, 100.0);
                            break;
                        case 1:
                            f1 = SpectrumBasisFunction(wavelength, 550.0, 100.0);
                            break;
                        case 2:
                            f1 = SpectrumBasisFunction(wavelength, 429.0, 100.0);
                            break;
                    }
                    CSpectrumDataPair item = this.m_SpectrumData[ni];
                    item.Intensity += g[j] * f1;
                }
                // Negative results, which occur when a weight is negative, are clamped to 0. After
                // clamping, the spectrum's colour can differ from the target.
                if (this.m_SpectrumData[ni].Intensity < 0)
                    m_SpectrumData[ni].Intensity = 0;
                wavelength += 5;
                ++n1;
            }
            // The loop always adds 81 entries, so this branch is taken: it raises (-8, -8) when a
            // handler is attached and returns true.
            if (this.m_SpectrumData.Count > 0)
            {
                this.m_SpectrumData.Sort();
                if (OnSpectrumDataChanged != null)
                    OnSpectrumDataChanged(this, new SpectrumEventArgs(-8, -8));
                return true;
            }
            return retVal;
        }

        public List<DataGridViewRow> ToRows(ref DataGridView dgv)
        {
            // Builds one row per pair from a template created on dgv's columns. Cell 0 gets a
            // running number from 1, cell 1 the wavelength and cell 2 the intensity, so dgv needs
            // at least three columns. The rows are returned, not added to the grid, and follow the
            // list's current order.
            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            int i = 1;
            DataGridViewRow row = new DataGridViewRow();
            row.CreateCells(dgv);
            foreach (CSpectrumDataPair pair in this.m_SpectrumData)
            {

                DataGridViewRow newRow = (DataGridViewRow)row.Clone();
                newRow.Cells[0].Value = i;
                newRow.Cells[1].Value = pair.Wavelength;
                newRow.Cells[2].Value = pair.Intensity;
                rows.Add(newRow);
                i++;

            }
            return rows;
        }

        /// <summary>
        /// returns the xyY values of the current spectrum
        /// </summary>
        /// <param name="useDialModifiedTable">if true, the modified
        /// Color Matching table values will used. If not the original ones.</param>
        /// <returns></returns>
        public CColorTools.someColor xyYfromSpectrum(bool useDialModifiedTable)
        {
            // Sums intensity times each colour matching component by list position, so entry n is
            // weighted with table row n. The spectrum must therefore already be on the 81-point
            // grid, which callers obtain through Interpolate. The flag selects the modified or the
            // original table.
            double X = 0.0f, Y = 0.0f, Z = 0.0f, val = 0.0f;
            int n = 0;
            if (useDialModifiedTable)
            {
                foreach (CSpectrumDataPair dp in this.m_SpectrumData)
                {
                    double intensity = dp.Intensity;
                    X += intensity * CColorTools.CIEModifiedColorMatchTableXYZ[n][0];
                    Y += intensity * CColorTools.CIEModifiedColorMatchTableXYZ[n][1];
                    Z += intensity * CColorTools.CIEModifiedColorMatchTableXYZ[n][2];
                    n++;
                }
            }
            else
            {
                foreach (CSpectrumDataPair dp in this.m_SpectrumData)
                {
                    double intensity = dp.Intensity;
                    X += intensity * CColorTools.CIEOriginalColorMatchTableXYZ[n][0];
                    Y += intensity * CColorTools.CIEOriginalColorMatchTableXYZ[n][1];
                    Z += intensity * CColorTools.CIEOriginalColorMatchTableXYZ[n][2];
                    n++;
                }
            }
            // val1 returns x = X/(X+Y+Z), val2 returns y = Y/(X+Y+Z) and val3 the unnormalised Y
            // sum. For X = 2, Y = 3, Z = 5: x = 0.2, y = 0.3, val3 = 3.
            val = X + Y + Z;
            return new CColorTools.someColor()
            {
                val1 = X / val,
                val2 = Y / val,
                val3 = Y
            };
        }

        #region ''' psydo constants

        /// <summary>
        /// gets a spektrums object, that uses the A spektral values.
        /// </summary>
        public static CSpectrumDataPair[] SpectrumAData = new CSpectrumDataPair[]
				    {
					    new CSpectrumDataPair(380, 9.7951),
					    new CSpectrumDataPair(385, 10.8996),
					    new CSpectrumDataPair(390, 12.0853),
					    new CSpectrumDataPair(395, 13.3543),
					    new CSpectrumDataPair(400, 14.7080),
					    new CSpectrumDataPair(405, 16.1480),
					    new CSpectrumDataPair(410, 17.6753),
					    new CSpectrumDataPair(415, 19.2907),
					    new CSpectrumDataPair(420, 20.9950),
					    new CSpectrumDataPair(425, 22.7883),
					    new CSpectrumDataPair(430, 24.6709),
					    new CSpectrumDataPair(435, 26.6425),
					    new CSpectrumDataPair(440, 28.7027),
					    new CSpectrumDataPair(445, 30.8508),
					    new CSpectrumDataPair(450, 33.0859),
					    new CSpectrumDataPair(455, 35.4068),
					    new CSpectrumDataPair(460, 37.8121),
					    new CSpectrumDataPair(465, 40.3002),
					    new CSpectrumDataPair(470, 42.8693),
					    new CSpectrumDataPair(475, 45.5174),
					    new CSpectrumDataPair(480, 48.2423),
					    new CSpectrumDataPair(485, 51.0418),
					    new CSpectrumDataPair(490, 53.9132),
					    new CSpectrumDataPair(495, 56.8539),
					    new CSpectrumDataPair(500, 59.8611),
					    new CSpectrumDataPair(505, 62.9320),
					    new CSpectrumDataPair(510, 66.0635),
					    new CSpectrumDataPair(515, 69.2525),
					    new CSpectrumDataPair(520, 72.4959),
					    new CSpectrumDataPair(525, 75.7903),
					    new CSpectrumDataPair(530, 79.1326),
					    new CSpectrumDataPair(535, 82.5193),
					    new CSpectrumDataPair(540, 85.9470),
					    new CSpectrumDataPair(545, 89.4124),
					    new CSpectrumDataPair(550, 92.9120),
					    new CSpectrumDataPair(555, 96.4423),
					    new CSpectrumDataPair(560, 100.0000),
					    new CSpectrumDataPair(565, 103.5820),
					    new CSpectrumDataPair(570, 107.1840),
					    new CSpectrumDataPair(575, 110.8030),
					    new CSpectrumDataPair(580, 114.4360),
					    new CSpectrumDataPair(585, 118.0800),
					    new CSpectrumDataPair(590, 121.7310),
					    new CSpectrumDataPair(595, 125.3860),
					    new CSpectrumDataPair(600, 129.0430),
					    new CSpectrumDataPair(605, 132.6970),
					    new CSpectrumDataPair(610, 136.3460),
					    new CSpectrumDataPair(615, 139.9880),
					    new CSpectrumDataPair(620, 143.6180),
					    new CSpectrumDataPair(625, 147.2350),
					    new CSpectrumDataPair(630, 150.8360),
					    new CSpectrumDataPair(635, 154.4180),
					    new CSpectrumDataPair(640, 157.9790),
					    new CSpectrumDataPair(645, 161.5160),
					    new CSpectrumDataPair(650, 165.0280),
					    new CSpectrumDataPair(655, 168.5100),
					    new CSpectrumDataPair(660, 171.9630),
					    new CSpectrumDataPair(665, 175.3830),
					    new CSpectrumDataPair(670, 178.7690),
					    new CSpectrumDataPair(675, 182.1180),
					    new CSpectrumDataPair(680, 185.4290),
					    new CSpectrumDataPair(685, 188.7010),
					    new CSpectrumDataPair(690, 191.9310),
					    new CSpectrumDataPair(695, 195.1180),
					    new CSpectrumDataPair(700, 198.2610),
					    new CSpectrumDataPair(705, 201.2590),
					    new CSpectrumDataPair(710, 204.4090),
					    new CSpectrumDataPair(715, 207.4110),
					    new CSpectrumDataPair(720, 210.3650),
					    new CSpectrumDataPair(725, 213.2680),
					    new CSpectrumDataPair(730, 216.1200),
					    new CSpectrumDataPair(735, 218.9200),
					    new CSpectrumDataPair(740, 221.6700),
					    new CSpectrumDataPair(745, 224.3600),
					    new CSpectrumDataPair(750, 227.0000),
					    new CSpectrumDataPair(755, 229.5900),
					    new CSpectrumDataPair(760, 232.1300),
					    new CSpectrumDataPair(765, 234.5900),
					    new CSpectrumDataPair(770, 237.0100),
					    new CSpectrumDataPair(775, 239.3700),
					    new CSpectrumDataPair(780, 241.6800)
				    };
        /// <summary>
        /// gets a spektrums object, that uses the D65 spektral values.
        /// </summary>
        public static CSpectrumDataPair[] SpectrumD65Data = new CSpectrumDataPair[]
			{
				new CSpectrumDataPair(380,49.9755),
			  new CSpectrumDataPair(385,52.3118),
			  new CSpectrumDataPair(390,54.6482),
			  new CSpectrumDataPair(395,68.7015),
			  new CSpectrumDataPair(400,82.7549),
			  new CSpectrumDataPair(405,87.1204),
			  new CSpectrumDataPair(410,91.4860),
			  new CSpectrumDataPair(415,92.4589),
			  new CSpectrumDataPair(420,93.4318),
			  new CSpectrumDataPair(425,90.0570),
			  new CSpectrumDataPair(430,86.6823),
			  new CSpectrumDataPair(435,95.7736),
			  new CSpectrumDataPair(440,104.8650),
			  new CSpectrumDataPair(445,110.9360),
			  new CSpectrumDataPair(450,117.0080),
			  new CSpectrumDataPair(455,117.4100),
			  new CSpectrumDataPair(460,117.8120),
			  new CSpectrumDataPair(465,116.3360),
			  new CSpectrumDataPair(470,114.8610),
			  new CSpectrumDataPair(475,115.3920),
			  new CSpectrumDataPair(480,115.9230),
			  new CSpectrumDataPair(485,112.3670),
			  new CSpectrumDataPair(490,108.8110),
			  new CSpectrumDataPair(495,109.0820),
			  new CSpectrumDataPair(500,109.3540),
			  new CSpectrumDataPair(505,108.5780),
			  new CSpectrumDataPair(510,107.8020),
			  new CSpectrumDataPair(515,106.2960),
			  new CSpectrumDataPair(520,104.7900),
			  new CSpectrumDataPair(525,106.2390),
			  new CSpectrumDataPair(530,107.6890),
			  new CSpectrumDataPair(535,106.0470),
			  new CSpectrumDataPair(540,104.4050),
			  new CSpectrumDataPair(545,104.2250),
			  new CSpectrumDataPair(550,104.0460),
			  new CSpectrumDataPair(555,102.0230),
			  new CSpectrumDataPair(560,100.0000),
			  new CSpectrumDataPair(565,98.1671),
			  new CSpectrumDataPair(570,96.3342),
			  new CSpectrumDataPair(575,96.0611),
			  new CSpectrumDataPair(580,95.7880),
			  new CSpectrumDataPair(585,92.2368),
			  new CSpectrumDataPair(590,88.6856),
			  new CSpectrumDataPair(595,89.3459),
			  new CSpectrumDataPair(600,90.0062),
			  new CSpectrumDataPair(605,89.8026),
			  new CSpectrumDataPair(610,89.5991),
			  new CSpectrumDataPair(615,88.6489),
			  new CSpectrumDataPair(620,87.6987),
			  new CSpectrumDataPair(625,85.4936),
			  new CSpectrumDataPair(630,83.2996),
			  new CSpectrumDataPair(635,83.4939),
			  new CSpectrumDataPair(640,83.6992),
			  new CSpectrumDataPair(645,81.8630),
			  new CSpectrumDataPair(650,80.0268),
			  new CSpectrumDataPair(655,80.1207),
			  new CSpectrumDataPair(660,80.2146),
			  new CSpectrumDataPair(665,81.2462),
			  new CSpectrumDataPair(670,82.2778),
			  new CSpectrumDataPair(675,80.2810),
			  new CSpectrumDataPair(680,78.2842),
			  new CSpectrumDataPair(685,74.0027),
			  new CSpectrumDataPair(690,69.7215),
			  new CSpectrumDataPair(695,70.6652),
			  new CSpectrumDataPair(700,71.6091),
			  new CSpectrumDataPair(705,72.9790),
			  new CSpectrumDataPair(710,74.3490),
			  new CSpectrumDataPair(715,67.9765),
			  new CSpectrumDataPair(720,61.6040),
			  new CSpectrumDataPair(725,65.7448),
			  new CSpectrumDataPair(730,69.8856),
			  new CSpectrumDataPair(735,72.4863),
			  new CSpectrumDataPair(740,75.0870),
			  new CSpectrumDataPair(745,69.3398),
			  new CSpectrumDataPair(750,63.5927),
			  new CSpectrumDataPair(755,55.0054),
			  new CSpectrumDataPair(760,46.4182),
			  new CSpectrumDataPair(765,56.6118),
			  new CSpectrumDataPair(770,66.8054),
			  new CSpectrumDataPair(775,65.0941),
			  new CSpectrumDataPair(780,63.3828)
			};
        /// <summary>
        /// Gets a spektrum object, that contains 1 (at every point)
        /// </summary>
        public static CSpectrumDataPair[] SpectrumOneData = new CSpectrumDataPair[]
			{
				new CSpectrumDataPair(380,1),
			    new CSpectrumDataPair(385,1),
			    new CSpectrumDataPair(390,1),
			    new CSpectrumDataPair(395,1),
			    new CSpectrumDataPair(400,1),
			    new CSpectrumDataPair(405,1),
			    new CSpectrumDataPair(410,1),
			    new CSpectrumDataPair(415,1),
			    new CSpectrumDataPair(420,1),
			    new CSpectrumDataPair(425,1),
			    new CSpectrumDataPair(430,1),
			    new CSpectrumDataPair(435,1),
			    new CSpectrumDataPair(440,1),
			    new CSpectrumDataPair(445,1),
			    new CSpectrumDataPair(450,1),
			    new CSpectrumDataPair(455,1),
			    new CSpectrumDataPair(460,1),
			    new CSpectrumDataPair(465,1),
			    new CSpectrumDataPair(470,1),
			    new CSpectrumDataPair(475,1),
			    new CSpectrumDataPair(480,1),
			    new CSpectrumDataPair(485,1),
			    new CSpectrumDataPair(490,1),
			    new CSpectrumDataPair(495,1),
			    new CSpectrumDataPair(500,1),
			    new CSpectrumDataPair(505,1),
			    new CSpectrumDataPair(510,1),
			    new CSpectrumDataPair(515,1),
			    new CSpectrumDataPair(520,1),
			    new CSpectrumDataPair(525,1),
			    new CSpectrumDataPair(530,1),
			    new CSpectrumDataPair(535,1),
			    new CSpectrumDataPair(540,1),
			    new CSpectrumDataPair(545,1),
			    new CSpectrumDataPair(550,1),
			    new CSpectrumDataPair(555,1),
			    new CSpectrumDataPair(560,1),
			    new CSpectrumDataPair(565,1),
			    new CSpectrumDataPair(570,1),
			    new CSpectrumDataPair(575,1),
			    new CSpectrumDataPair(580,1),
			    new CSpectrumDataPair(585,1),
			    new CSpectrumDataPair(590,1),
			    new CSpectrumDataPair(595,1),
			    new CSpectrumDataPair(600,1),
			    new CSpectrumDataPair(605,1),
			    new CSpectrumDataPair(610,1),
			    new CSpectrumDataPair(615,1),
			    new CSpectrumDataPair(620,1),
			    new CSpectrumDataPair(625,1),
			    new CSpectrumDataPair(630,1),
			    new CSpectrumDataPair(635,1),
			    new CSpectrumDataPair(640,1),
			    new CSpectrumDataPair(645,1),
			    new CSpectrumDataPair(650,1),
			    new CSpectrumDataPair(655,1),
			    new CSpectrumDataPair(660,1),
			    new CSpectrumDataPair(665,1),
			    new CSpectrumDataPair(670,1),
			    new CSpectrumDataPair(675,1),
			    new CSpectrumDataPair(680,1),
			    new CSpectrumDataPair(685,1),
			    new CSpectrumDataPair(690,1),
			    new CSpectrumDataPair(695,1),
			    new CSpectrumDataPair(700,1),
			    new CSpectrumDataPair(705,1),
			    new CSpectrumDataPair(710,1),
			    new CSpectrumDataPair(715,1),
			    new CSpectrumDataPair(720,1),
			    new CSpectrumDataPair(725,1),
			    new CSpectrumDataPair(730,1),
			    new CSpectrumDataPair(735,1),
			    new CSpectrumDataPair(740,1),
			    new CSpectrumDataPair(745,1),
			    new CSpectrumDataPair(750,1),
			    new CSpectrumDataPair(755,1),
			    new CSpectrumDataPair(760,1),
			    new CSpectrumDataPair(765,1),
			    new CSpectrumDataPair(770,1),
			    new CSpectrumDataPair(775,1),
                new CSpectrumDataPair(780, 1)
                };

        #endregion

        /// <summary>
        /// Converts a spectrum to its visualisazion (for example for a System.Windows.Forms.Image)
        /// </summary>
        /// <param name="width">Width of the bitmap</param>
        /// <param name="height">Height of the bitmap</param>
        /// <returns></returns>
        public Bitmap DrawSpectrumToBitmap(int width, int height)
        {
            // The bitmap is created from the background resource at the requested size; it is then
            // cleared to black and the background is drawn again, stretched over the whole
            // rectangle. The caller owns the returned bitmap.
            Bitmap bmp = new Bitmap(CSpectrumUtilities.Resources.Resource.SpectrumBackground, width, height);

            Graphics g = Graphics.FromImage(bmp);

            g.Clear(Color.Black);


            System.Drawing.GraphicsUnit sipUnit = System.Drawing.GraphicsUnit.Pixel;
            RectangleF ZeichenRect = new System.Drawing.RectangleF(0, 0, width, height);
            g.DrawImage(CSpectrumUtilities.Resources.Resource.SpectrumBackground, ZeichenRect,
              CSpectrumUtilities.Resources.Resource.SpectrumBackground.GetBounds(ref sipUnit), sipUnit);

            // An empty spectrum, or one whose maximum is 0 or less, gets only the background; this
            // also keeps heightRatio from dividing by zero.
            float max = (float)this.GetMaxIntensity();
            if (!this.IsEmpty() && max > 0)
            {
                // The x axis spans 400 nm starting at 380, and the maximum intensity fills the
                // full height, with y flipped because pixel rows grow downward. For width 400,
                // height 200 and maximum 50, a pair at 480 nm with intensity 25 maps to (100,
                // 100).
                float widthRatio = ZeichenRect.Width / 400;
                float heightRatio = ZeichenRect.Height / max;

                List<PointF> points = new List<PointF>();

                // foreach goes through GetEnumerator, which sorts the list first, so the points
                // run from left to right.
                foreach (CSpectrumDataPair pair in this)
                {
                    points.Add(new PointF(((pair.Wavelength - 380) * widthRatio) + ZeichenRect.X,
                      (float)(ZeichenRect.Height - (pair.Intensity * heightRatio))));
                }



                Pen WellenPen = new Pen(Color.Blue, 1);
                WellenPen.Color = Color.Blue;

                PointF upperLeft = new PointF(ZeichenRect.X - 0.1F, 0);
                PointF lowerLeft = new PointF(ZeichenRect.X - 0.1F, ZeichenRect.Height);
                PointF lowerRight = new PointF(ZeichenRect.Width + 0.1F - ZeichenRect.X, ZeichenRect.Height);
                PointF upperRight = new PointF(ZeichenRect.Width + 0.1F - ZeichenRect.X, 0);

                // Corner points frame the curve: top-left and bottom-left before it, bottom-right
                // and top-right after it. The closed polygon therefore covers the area above the
                // curve, which the translucent control-coloured fill dims. The area below the
                // curve keeps the background at full strength.
                points.Insert(0, upperLeft);
                points.Insert(1, lowerLeft);
                points.Add(lowerRight);
                points.Add(upperRight);

                // The outline is an open polyline that includes the left and right frame edges;
                // FillPolygon closes the shape along the top edge.
                g.DrawLines(WellenPen, points.ToArray());
                using (SolidBrush fillBrush = new SolidBrush(Color.FromArgb(200, Color.FromKnownColor(KnownColor.Control))))
                    g.FillPolygon(fillBrush, points.ToArray());
                WellenPen.Dispose();
            }
            g.Dispose();
            return bmp;
        }

        /// <summary>
        /// Enumerator for easy enumeration
        /// </summary>
        /// <returns></returns>
        public List<CSpectrumDataPair>.Enumerator GetEnumerator()
		{
      // Sorting before each enumeration makes foreach follow the pair comparison's order and
      // reorders the stored list as a side effect. Like any List enumerator, it throws if the list
      // changes during the loop.
      m_SpectrumData.Sort();
			return m_SpectrumData.GetEnumerator();
		}

        #endregion
    }
}
