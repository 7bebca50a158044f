/*
 * Computes the CIE general color rendering index Ra of one spectrum. Calculate reads the spectrum
 * as 81 intensities and gets its correlated color temperature from
 * CColorTools.ColorTemperatureFromXYZ. It builds a reference spectrum at that temperature, then
 * compares each of eight reflectance samples under both sources, scoring each as 100 - 4.6 ΔE and
 * averaging the scores. Values, Tristimulus and CD are the shared steps: fixed 81-entry arrays,
 * raw weighted sums over the unscaled CIE 1931 table, and CIE 1960 u, v with the adaptation terms
 * c, d. The only state is the spectrum, which Dispose drops.
 */
using System;

namespace CSpectrumUtilities
{
    /// <summary>
    /// Allgemeiner Farbwiedergabeindex Ra nach CIE 13.3 (1995):
    /// Testfarben 1-8, Bezugslichtart Planckscher Strahler (unter 5000K) bzw. CIE Tageslicht
    /// gleicher ähnlichster Farbtemperatur, von Kries Adaption im CIE 1960 UCS, Farbabstand im U*V*W*.
    /// </summary>
    public class ColorRenderingCalculator : IDisposable
    {
        /// <summary>
        /// Set by the constructor, which accepts null. After Dispose it is null, and Calculate then
        /// returns -1.
        /// </summary>
        private CSpectrum m_Spectrum;

        public ColorRenderingCalculator(CSpectrum spectrum)
        {
            m_Spectrum = spectrum;
        }

        /// <summary>
        /// Berechnet Ra (gerundet), -1 wenn das Spektrum leer ist oder keine Farbtemperatur hat.
        /// </summary>
        public int Calculate()
        {
            if (m_Spectrum == null || m_Spectrum.IsEmpty())
                return -1;
            // Intensities are taken by position, so entry n is weighted with color matching row n,
            // the 380 + 5n nm step.
            double[] test = Values(m_Spectrum.Interpolate());

            // A null reflectance weights every wavelength by 1, which gives the source's own XYZ.
            CColorTools.someColor xyz = Tristimulus(test, null);
            double kelvin = 0;
            // Without a color temperature there is no reference source, so no index is produced.
            if (!CColorTools.ColorTemperatureFromXYZ(xyz, ref kelvin))
                return -1;

            CSpectrum reference = new CSpectrum();
            reference.MakeNullSpectrum();
            // Exactly 5000 K takes the daylight branch.
            if (kelvin < 5000)
                reference.CreateBlackBodySpectrum(kelvin);
            else
                reference.CreateDaylightSpectrum(kelvin);
            double[] refValues = Values(reference);

            double ck, dk, cr, dr, uk, vk, ur, vr;
            // These are the c, d and u, v of each source's white. The adaptation step below scales
            // test-sample terms by cr/ck and dr/dk, and U*, V* are measured from ur, vr.
            CD(Tristimulus(test, null), out ck, out dk, out uk, out vk);
            CD(Tristimulus(refValues, null), out cr, out dr, out ur, out vr);

            // normalise both sources to Y = 100
            double kTest = 100 / Tristimulus(test, null).val2;
            double kRef = 100 / Tristimulus(refValues, null).val2;

            double sum = 0;
            for (int i = 0; i < 8; i++)
            {
                // Row i is the reflectance of sample i+1, one value per 5 nm step, multiplied into
                // the source spectrum by Tristimulus.
                double[] reflectance = TestColorSamples[i];

                CColorTools.someColor sr = Tristimulus(refValues, reflectance);
                double cri, dri, uri, vri;
                CD(sr, out cri, out dri, out uri, out vri);
                // W* = 25·Y^(1/3) - 17, with Y on the 0-100 scale of its own source. A sample with
                // Y = 30 gets 25 × 3.107 - 17 ≈ 60.7.
                double wr = 25 * Math.Pow(sr.val2 * kRef, 1.0 / 3) - 17;
                // U* and V* are the sample's chromaticity offset from the reference white, scaled
                // by 13·W*, so a sample at the white's own u, v has U* = V* = 0.
                double Ur = 13 * wr * (uri - ur);
                double Vr = 13 * wr * (vri - vr);

                CColorTools.someColor st = Tristimulus(test, reflectance);
                double cki, dki, uki, vki;
                CD(st, out cki, out dki, out uki, out vki);
                // von Kries adaptation of the sample seen under the test source
                double denominator = 16.518 + 1.481 * (cr / ck) * cki - (dr / dk) * dki;
                double ua = (10.872 + 0.404 * (cr / ck) * cki - 4 * (dr / dk) * dki) / denominator;
                double va = 5.520 / denominator;
                // wk uses kTest, so each sample's lightness is judged relative to the source it is
                // seen under.
                double wk = 25 * Math.Pow(st.val2 * kTest, 1.0 / 3) - 17;
                // After adaptation, the test white coincides with the reference white, so the test
                // sample's U* and V* are also measured from ur, vr.
                double Uk = 13 * wk * (ua - ur);
                double Vk = 13 * wk * (va - vr);

                // ΔE is the Euclidean distance between the two samples in U*V*W* space.
                double deltaE = Math.Sqrt((Ur - Uk) * (Ur - Uk) + (Vr - Vk) * (Vr - Vk) + (wr - wk) * (wr - wk));
                // The special index is Ri = 100 - 4.6 ΔE; for example, ΔE = 2 gives 90.8. Large
                // differences can make Ri, and so Ra, negative.
                sum += 100 - 4.6 * deltaE;
            }
            // Ra is the mean of the eight Ri, rounded half away from zero, so 82.5 becomes 83 and
            // -0.5 becomes -1.
            return (int)Math.Round(sum / 8, MidpointRounding.AwayFromZero);
        }

        public void Dispose()
        {
            // Only the spectrum reference is dropped, and nothing else is released. A later
            // Calculate returns -1.
            m_Spectrum = null;
        }

        private static double[] Values(CSpectrum spectrum)
        {
            // Always 81 entries. A shorter spectrum leaves the remaining entries at 0, and pairs
            // beyond the 81st are ignored.
            double[] values = new double[81];
            for (int i = 0; i < spectrum.DataPairCount && i < 81; i++)
                values[i] = spectrum[i].Intensity;
            return values;
        }

        private static CColorTools.someColor Tristimulus(double[] source, double[] reflectance)
        {
            double X = 0, Y = 0, Z = 0;
            // Plain sums over the 81 steps with the unscaled CIE 1931 table, with no step width or
            // normalising constant. The result only has meaning as ratios such as u, v, or after
            // rescaling, as Calculate does with kTest and kRef. Both arrays need at least 81
            // values.
            for (int n = 0; n < 81; n++)
            {
                double s = source[n] * (reflectance == null ? 1 : reflectance[n]);
                X += s * CColorTools.CIEOriginalColorMatchTableXYZ[n][0];
                Y += s * CColorTools.CIEOriginalColorMatchTableXYZ[n][1];
                Z += s * CColorTools.CIEOriginalColorMatchTableXYZ[n][2];
            }
            return new CColorTools.someColor() { val1 = X, val2 = Y, val3 = Z };
        }

        // CIE 1960 u, v and the c, d values of the von Kries transformation
        private static void CD(CColorTools.someColor xyz, out double c, out double d, out double u, out double v)
        {
            // Example: for u = 0.2 and v = 0.3, c = (4 - 0.2 - 3)/0.3 ≈ 2.667 and d = (0.5124 +
            // 0.404 - 0.2962)/0.3 ≈ 2.067.
            double denominator = xyz.val1 + 15 * xyz.val2 + 3 * xyz.val3;
            u = 4 * xyz.val1 / denominator;
            v = 6 * xyz.val2 / denominator;
            c = (4 - u - 10 * v) / v;
            d = (1.708 * v + 0.404 - 1.481 * u) / v;
        }

        /// <summary>
        /// Spektrale Remissionsgrade der CIE Testfarben 1-8 (CIE 13.3), 380nm bis 780nm in 5nm Schritten.
        /// </summary>
        private static readonly double[][] TestColorSamples = new double[][]
        {
            // TCS01 7.5 R 6/4
            new double[] { 0.219, 0.239, 0.252, 0.256, 0.256, 0.254, 0.252, 0.248, 0.244, 0.240, 0.237, 0.232, 0.230, 0.226, 0.225, 0.222, 0.220, 0.218, 0.216, 0.214, 0.214, 0.214, 0.216, 0.218, 0.223, 0.225, 0.226, 0.226, 0.225, 0.225, 0.227, 0.230, 0.236, 0.245, 0.253, 0.262, 0.272, 0.283, 0.298, 0.318, 0.341, 0.367, 0.390, 0.409, 0.424, 0.435, 0.442, 0.448, 0.450, 0.451, 0.451, 0.451, 0.451, 0.451, 0.450, 0.450, 0.451, 0.451, 0.453, 0.454, 0.455, 0.457, 0.458, 0.460, 0.462, 0.463, 0.464, 0.465, 0.466, 0.466, 0.466, 0.466, 0.467, 0.467, 0.467, 0.467, 0.467, 0.467, 0.467, 0.467, 0.467 },
            // TCS02 5 Y 6/4
            new double[] { 0.070, 0.079, 0.089, 0.101, 0.111, 0.116, 0.118, 0.120, 0.121, 0.122, 0.122, 0.122, 0.123, 0.124, 0.127, 0.128, 0.131, 0.134, 0.138, 0.143, 0.150, 0.159, 0.174, 0.190, 0.207, 0.225, 0.242, 0.253, 0.260, 0.264, 0.267, 0.269, 0.272, 0.276, 0.282, 0.289, 0.299, 0.309, 0.322, 0.329, 0.335, 0.339, 0.341, 0.341, 0.342, 0.342, 0.342, 0.341, 0.341, 0.339, 0.339, 0.338, 0.338, 0.337, 0.336, 0.335, 0.334, 0.332, 0.332, 0.331, 0.331, 0.330, 0.329, 0.328, 0.328, 0.327, 0.326, 0.325, 0.324, 0.324, 0.324, 0.323, 0.322, 0.321, 0.320, 0.318, 0.316, 0.315, 0.315, 0.314, 0.314 },
            // TCS03 5 GY 6/8
            new double[] { 0.065, 0.068, 0.070, 0.072, 0.073, 0.073, 0.074, 0.074, 0.074, 0.073, 0.073, 0.073, 0.073, 0.073, 0.074, 0.075, 0.077, 0.080, 0.085, 0.094, 0.109, 0.126, 0.148, 0.172, 0.198, 0.221, 0.241, 0.260, 0.278, 0.302, 0.339, 0.370, 0.392, 0.399, 0.400, 0.393, 0.380, 0.365, 0.349, 0.332, 0.315, 0.299, 0.285, 0.272, 0.264, 0.257, 0.252, 0.247, 0.241, 0.236, 0.229, 0.223, 0.220, 0.220, 0.220, 0.220, 0.223, 0.227, 0.233, 0.239, 0.244, 0.251, 0.258, 0.263, 0.268, 0.273, 0.278, 0.281, 0.283, 0.286, 0.291, 0.296, 0.302, 0.313, 0.325, 0.337, 0.351, 0.364, 0.376, 0.389, 0.401 },
            // TCS04 2.5 G 6/6
            new double[] { 0.074, 0.083, 0.093, 0.105, 0.116, 0.121, 0.124, 0.126, 0.128, 0.131, 0.135, 0.139, 0.144, 0.151, 0.161, 0.172, 0.186, 0.205, 0.229, 0.254, 0.281, 0.308, 0.332, 0.352, 0.370, 0.383, 0.390, 0.394, 0.395, 0.392, 0.385, 0.377, 0.367, 0.354, 0.341, 0.327, 0.312, 0.296, 0.280, 0.263, 0.247, 0.229, 0.214, 0.198, 0.185, 0.175, 0.169, 0.164, 0.160, 0.156, 0.154, 0.152, 0.151, 0.149, 0.148, 0.148, 0.148, 0.149, 0.151, 0.154, 0.158, 0.162, 0.165, 0.168, 0.170, 0.171, 0.170, 0.168, 0.166, 0.164, 0.164, 0.165, 0.170, 0.183, 0.195, 0.210, 0.226, 0.241, 0.256, 0.270, 0.284 },
            // TCS05 10 BG 6/4
            new double[] { 0.295, 0.306, 0.310, 0.312, 0.313, 0.315, 0.319, 0.322, 0.326, 0.330, 0.334, 0.339, 0.346, 0.352, 0.360, 0.369, 0.381, 0.394, 0.403, 0.410, 0.415, 0.418, 0.419, 0.417, 0.413, 0.409, 0.403, 0.396, 0.389, 0.381, 0.372, 0.363, 0.353, 0.342, 0.331, 0.320, 0.308, 0.296, 0.284, 0.271, 0.260, 0.247, 0.232, 0.220, 0.210, 0.200, 0.194, 0.189, 0.185, 0.183, 0.180, 0.177, 0.176, 0.175, 0.175, 0.175, 0.175, 0.177, 0.180, 0.183, 0.186, 0.189, 0.192, 0.195, 0.199, 0.200, 0.199, 0.198, 0.196, 0.195, 0.195, 0.196, 0.197, 0.200, 0.203, 0.205, 0.208, 0.212, 0.215, 0.217, 0.219 },
            // TCS06 5 PB 6/8
            new double[] { 0.151, 0.203, 0.265, 0.339, 0.410, 0.464, 0.492, 0.508, 0.517, 0.524, 0.531, 0.538, 0.544, 0.551, 0.556, 0.556, 0.554, 0.549, 0.541, 0.531, 0.519, 0.504, 0.488, 0.469, 0.450, 0.431, 0.414, 0.395, 0.377, 0.358, 0.341, 0.325, 0.309, 0.293, 0.279, 0.265, 0.253, 0.241, 0.234, 0.227, 0.225, 0.222, 0.221, 0.220, 0.220, 0.220, 0.220, 0.220, 0.223, 0.227, 0.233, 0.239, 0.244, 0.251, 0.258, 0.263, 0.268, 0.273, 0.278, 0.281, 0.283, 0.286, 0.291, 0.296, 0.302, 0.313, 0.325, 0.337, 0.351, 0.364, 0.376, 0.389, 0.401, 0.413, 0.425, 0.436, 0.447, 0.458, 0.469, 0.479, 0.489 },
            // TCS07 2.5 P 6/8
            new double[] { 0.378, 0.459, 0.524, 0.546, 0.551, 0.555, 0.559, 0.560, 0.561, 0.558, 0.556, 0.551, 0.544, 0.535, 0.522, 0.506, 0.488, 0.469, 0.448, 0.429, 0.408, 0.385, 0.363, 0.341, 0.324, 0.311, 0.301, 0.291, 0.283, 0.273, 0.265, 0.260, 0.257, 0.257, 0.259, 0.260, 0.260, 0.258, 0.256, 0.254, 0.254, 0.259, 0.270, 0.284, 0.302, 0.324, 0.344, 0.362, 0.377, 0.389, 0.400, 0.410, 0.420, 0.429, 0.438, 0.445, 0.452, 0.457, 0.462, 0.466, 0.468, 0.470, 0.473, 0.477, 0.483, 0.489, 0.496, 0.503, 0.511, 0.518, 0.525, 0.532, 0.539, 0.546, 0.553, 0.559, 0.565, 0.570, 0.575, 0.578, 0.581 },
            // TCS08 10 P 6/8
            new double[] { 0.104, 0.129, 0.170, 0.240, 0.319, 0.416, 0.462, 0.482, 0.490, 0.488, 0.482, 0.473, 0.462, 0.450, 0.439, 0.426, 0.413, 0.397, 0.382, 0.366, 0.352, 0.337, 0.325, 0.310, 0.299, 0.289, 0.283, 0.276, 0.270, 0.262, 0.256, 0.251, 0.250, 0.251, 0.254, 0.258, 0.264, 0.269, 0.272, 0.274, 0.278, 0.284, 0.295, 0.316, 0.348, 0.384, 0.434, 0.482, 0.528, 0.568, 0.604, 0.629, 0.648, 0.663, 0.676, 0.685, 0.693, 0.700, 0.705, 0.709, 0.712, 0.715, 0.717, 0.719, 0.721, 0.720, 0.719, 0.722, 0.725, 0.727, 0.729, 0.730, 0.730, 0.730, 0.730, 0.730, 0.730, 0.730, 0.730, 0.730, 0.730 }
        };
    }
}
