/*
 * Colorimetry helpers: Planck spectral radiance, the CIE 1931 2° color matching table and a copy
 * scaled so its y column sums to 1, xyY-to-XYZ conversion, the chromaticity of a Planckian source
 * from its temperature, and Robertson's correlated color temperature from XYZ. Every table uses
 * the same index scheme, with row n standing for 380 + 5n nm. The someColor struct carries three
 * values whose meaning, XYZ or xyY, depends on the call. XYZfromTemperature passes its xyY result
 * through xyYtoXYZ, and ColorTemperatureFromXYZ goes the other way, from XYZ to kelvin. The tables
 * are built once by static initialisers, and nothing else holds state.
 */
using System;

namespace CSpectrumUtilities
{
    /// <summary>
    /// Farbmetrische Hilfsfunktionen: Planckscher Strahler, CIE 1931 Normspektralwertfunktionen (2°),
    /// Umrechnung xyY / XYZ und ähnlichste Farbtemperatur.
    /// Alle Tabellen laufen von 380nm bis 780nm in 5nm Schritten (81 Werte), wie die Spektren.
    /// </summary>
    public static class CColorTools
    {
        /// <summary>
        /// Drei Farbwerte (XYZ oder xyY, je nach Verwendung).
        /// </summary>
        public struct someColor
        {
            /// <summary>
            /// val1 to val3 carry X, Y, Z or x, y, Y in that order. Because this is a struct,
            /// assignment and by-value parameters copy it, which is why xyYtoXYZ takes it by ref to
            /// change the caller's value.
            /// </summary>
            public double val1;
            public double val2;
            public double val3;
        }

        // second radiation constant c2 = h*c/k in m*K
        private const double C2 = 1.438776877e-2;
        // first radiation constant c1 = 2*pi*h*c^2 in W*m^2
        private const double C1 = 3.741771852e-16;

        /// <summary>
        /// Spektrale spezifische Ausstrahlung des Planckschen Strahlers (W/m^3).
        /// </summary>
        /// <param name="wavelength">Wellenlänge in nm.</param>
        /// <param name="kelvin">Temperatur in Kelvin.</param>
        public static double BlackBodyEnergy(double wavelength, double kelvin)
        {
            // Converts nm to metres so the SI constants apply, so the result is per metre of
            // wavelength. For example, 550 nm becomes 5.5e-7 m.
            double lambda = wavelength * 1e-9;
            // Planck's law M = c1 / (λ^5 (e^(c2/(λT)) - 1)). For a positive wavelength, a kelvin
            // of 0 or a very small λT makes Math.Exp return infinity, and the result comes out as
            // 0 rather than an exception.
            return C1 / (Math.Pow(lambda, 5) * (Math.Exp(C2 / (lambda * kelvin)) - 1.0));
        }

        /// <summary>
        /// CIE 1931 2° Normspektralwertfunktionen x, y, z von 380nm bis 780nm in 5nm Schritten.
        /// </summary>
        public static readonly double[][] CIEOriginalColorMatchTableXYZ = new double[][]
        {
            new double[] { 0.001368, 0.000039, 0.006450 }, // 380
            new double[] { 0.002236, 0.000064, 0.010550 },
            new double[] { 0.004243, 0.000120, 0.020050 },
            new double[] { 0.007650, 0.000217, 0.036210 },
            new double[] { 0.014310, 0.000396, 0.067850 }, // 400
            new double[] { 0.023190, 0.000640, 0.110200 },
            new double[] { 0.043510, 0.001210, 0.207400 },
            new double[] { 0.077630, 0.002180, 0.371300 },
            new double[] { 0.134380, 0.004000, 0.645600 }, // 420
            new double[] { 0.214770, 0.007300, 1.039050 },
            new double[] { 0.283900, 0.011600, 1.385600 },
            new double[] { 0.328500, 0.016840, 1.622960 },
            new double[] { 0.348280, 0.023000, 1.747060 }, // 440
            new double[] { 0.348060, 0.029800, 1.782600 },
            new double[] { 0.336200, 0.038000, 1.772110 },
            new double[] { 0.318700, 0.048000, 1.744100 },
            new double[] { 0.290800, 0.060000, 1.669200 }, // 460
            new double[] { 0.251100, 0.073900, 1.528100 },
            new double[] { 0.195360, 0.090980, 1.287640 },
            new double[] { 0.142100, 0.112600, 1.041900 },
            new double[] { 0.095640, 0.139020, 0.812950 }, // 480
            new double[] { 0.057950, 0.169300, 0.616200 },
            new double[] { 0.032010, 0.208020, 0.465180 },
            new double[] { 0.014700, 0.258600, 0.353300 },
            new double[] { 0.004900, 0.323000, 0.272000 }, // 500
            new double[] { 0.002400, 0.407300, 0.212300 },
            new double[] { 0.009300, 0.503000, 0.158200 },
            new double[] { 0.029100, 0.608200, 0.111700 },
            new double[] { 0.063270, 0.710000, 0.078250 }, // 520
            new double[] { 0.109600, 0.793200, 0.057250 },
            new double[] { 0.165500, 0.862000, 0.042160 },
            new double[] { 0.225750, 0.914850, 0.029840 },
            new double[] { 0.290400, 0.954000, 0.020300 }, // 540
            new double[] { 0.359700, 0.980300, 0.013400 },
            new double[] { 0.433450, 0.994950, 0.008750 },
            new double[] { 0.512050, 1.000000, 0.005750 },
            new double[] { 0.594500, 0.995000, 0.003900 }, // 560
            new double[] { 0.678400, 0.978600, 0.002750 },
            new double[] { 0.762100, 0.952000, 0.002100 },
            new double[] { 0.842500, 0.915400, 0.001800 },
            new double[] { 0.916300, 0.870000, 0.001650 }, // 580
            new double[] { 0.978600, 0.816300, 0.001400 },
            new double[] { 1.026300, 0.757000, 0.001100 },
            new double[] { 1.056700, 0.694900, 0.001000 },
            new double[] { 1.062200, 0.631000, 0.000800 }, // 600
            new double[] { 1.045600, 0.566800, 0.000600 },
            new double[] { 1.002600, 0.503000, 0.000340 },
            new double[] { 0.938400, 0.441200, 0.000240 },
            new double[] { 0.854450, 0.381000, 0.000190 }, // 620
            new double[] { 0.751400, 0.321000, 0.000100 },
            new double[] { 0.642400, 0.265000, 0.000050 },
            new double[] { 0.541900, 0.217000, 0.000030 },
            new double[] { 0.447900, 0.175000, 0.000020 }, // 640
            new double[] { 0.360800, 0.138200, 0.000010 },
            new double[] { 0.283500, 0.107000, 0.000000 },
            new double[] { 0.218700, 0.081600, 0.000000 },
            new double[] { 0.164900, 0.061000, 0.000000 }, // 660
            new double[] { 0.121200, 0.044580, 0.000000 },
            new double[] { 0.087400, 0.032000, 0.000000 },
            new double[] { 0.063600, 0.023200, 0.000000 },
            new double[] { 0.046770, 0.017000, 0.000000 }, // 680
            new double[] { 0.032900, 0.011920, 0.000000 },
            new double[] { 0.022700, 0.008210, 0.000000 },
            new double[] { 0.015840, 0.005723, 0.000000 },
            new double[] { 0.011359, 0.004102, 0.000000 }, // 700
            new double[] { 0.008111, 0.002929, 0.000000 },
            new double[] { 0.005790, 0.002091, 0.000000 },
            new double[] { 0.004109, 0.001484, 0.000000 },
            new double[] { 0.002899, 0.001047, 0.000000 }, // 720
            new double[] { 0.002049, 0.000740, 0.000000 },
            new double[] { 0.001440, 0.000520, 0.000000 },
            new double[] { 0.001000, 0.000361, 0.000000 },
            new double[] { 0.000690, 0.000249, 0.000000 }, // 740
            new double[] { 0.000476, 0.000172, 0.000000 },
            new double[] { 0.000332, 0.000120, 0.000000 },
            new double[] { 0.000235, 0.000085, 0.000000 },
            new double[] { 0.000166, 0.000060, 0.000000 }, // 760
            new double[] { 0.000117, 0.000042, 0.000000 },
            new double[] { 0.000083, 0.000030, 0.000000 },
            new double[] { 0.000059, 0.000021, 0.000000 },
            new double[] { 0.000042, 0.000015, 0.000000 }  // 780
        };

        /// <summary>
        /// Die CIE 1931 2° Tabelle, so skaliert, dass die Summe der y-Werte 1 ist: ein Spektrum mit
        /// überall der Intensität 1 ergibt Y = 1. Die Farbörter bleiben gleich.
        /// </summary>
        public static readonly double[][] CIEModifiedColorMatchTableXYZ = ScaleTable(CIEOriginalColorMatchTableXYZ);

        /// <summary>
        /// Static field initialisers run in textual order, so CIEOriginalColorMatchTableXYZ is
        /// already set when CIEModifiedColorMatchTableXYZ calls this. Declaring the scaled table
        /// above the original would pass null here. Every entry of all three columns is divided by
        /// the y sum into new row arrays, and the input stays unchanged. Because X, Y and Z are
        /// scaled alike, the chromaticities x = X/(X+Y+Z) and y do not move.
        /// </summary>
        private static double[][] ScaleTable(double[][] table)
        {
            double sumY = 0;
            foreach (double[] row in table)
                sumY += row[1];
            double[][] scaled = new double[table.Length][];
            for (int i = 0; i < table.Length; i++)
                scaled[i] = new double[] { table[i][0] / sumY, table[i][1] / sumY, table[i][2] / sumY };
            return scaled;
        }

        /// <summary>
        /// Wandelt xyY (val1 = x, val2 = y, val3 = Y) in XYZ (val1 = X, val2 = Y, val3 = Z) um.
        /// </summary>
        public static void xyYtoXYZ(ref someColor color)
        {
            // All three inputs are read before any are overwritten, because val1 and val2 are
            // reused for the X and Y of the result.
            double x = color.val1, y = color.val2, Y = color.val3;
            // A y of 0 has no defined XYZ, so the color becomes (0, 0, 0) instead of dividing by
            // zero.
            if (y == 0)
            {
                color.val1 = color.val2 = color.val3 = 0;
                return;
            }
            // Example: x = 0.3135, y = 0.3237, Y = 1 gives X = 0.3135/0.3237 ≈ 0.969 and Z = (1 -
            // 0.3135 - 0.3237)/0.3237 ≈ 1.121.
            color.val1 = x * Y / y;
            color.val2 = Y;
            color.val3 = (1 - x - y) * Y / y;
        }

        /// <summary>
        /// XYZ (mit Y = 1) des Planckschen Strahlers der gegebenen Temperatur (1667K - 25000K),
        /// Farbort nach der kubischen Näherung von Kim et al.
        /// </summary>
        public static someColor XYZfromTemperature(double kelvin)
        {
            // The input is clamped into the range of the polynomials, so 1000 K is treated as 1667
            // K and 40000 K as 25000 K, and no error is reported.
            double t = Math.Min(Math.Max(kelvin, 1667), 25000);
            // The cubics are in 1000/T. For 6500 K, t1 ≈ 0.15385, t2 ≈ 0.023669 and t3 ≈
            // 0.0036413.
            double t1 = 1e3 / t, t2 = t1 * t1, t3 = t2 * t1;
            // x uses one cubic up to and including 4000 K and another above it. At 6500 K the
            // second cubic gives x ≈ -0.01102 + 0.04987 + 0.03425 + 0.24039 ≈ 0.3135.
            double x = t <= 4000
                ? -0.2661239 * t3 - 0.2343589 * t2 + 0.8776956 * t1 + 0.179910
                : -3.0258469 * t3 + 2.1070379 * t2 + 0.2226347 * t1 + 0.240390;
            double y;
            // y is a cubic in x with three pieces, split at 2222 K and 4000 K. At 6500 K the last
            // piece gives y ≈ 0.3237.
            if (t <= 2222)
                y = -1.1063814 * x * x * x - 1.34811020 * x * x + 2.18555832 * x - 0.20219683;
            else if (t <= 4000)
                y = -0.9549476 * x * x * x - 1.37418593 * x * x + 2.09137015 * x - 0.16748867;
            else
                y = 3.0817580 * x * x * x - 5.87338670 * x * x + 3.75112997 * x - 0.37001483;
            // Setting Y = 1 fixes the brightness, so the returned XYZ always has val2 = 1 and only
            // X and Z vary with temperature.
            someColor c = new someColor() { val1 = x, val2 = y, val3 = 1.0 };
            xyYtoXYZ(ref c);
            return c;
        }

        // Robertson's isotemperature lines: reciprocal temperature (1e-6/K), u, v (CIE 1960) and slope t
        private static readonly double[] robertsonMired = { 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 125, 150, 175, 200, 225, 250, 275, 300, 325, 350, 375, 400, 425, 450, 475, 500, 525, 550, 575, 600 };
        /// <summary>
        /// Row k holds u, v and slope t of the isotemperature line at robertsonMired[k]. Both
        /// arrays have 31 entries in the same order, because the search below indexes them
        /// together.
        /// </summary>
        private static readonly double[][] robertsonUVT = new double[][]
        {
            new double[] { 0.18006, 0.26352, -0.24341 },
            new double[] { 0.18066, 0.26589, -0.25479 },
            new double[] { 0.18133, 0.26846, -0.26876 },
            new double[] { 0.18208, 0.27119, -0.28539 },
            new double[] { 0.18293, 0.27407, -0.30470 },
            new double[] { 0.18388, 0.27709, -0.32675 },
            new double[] { 0.18494, 0.28021, -0.35156 },
            new double[] { 0.18611, 0.28342, -0.37915 },
            new double[] { 0.18740, 0.28668, -0.40955 },
            new double[] { 0.18880, 0.28997, -0.44278 },
            new double[] { 0.19032, 0.29326, -0.47888 },
            new double[] { 0.19462, 0.30141, -0.58204 },
            new double[] { 0.19962, 0.30921, -0.70471 },
            new double[] { 0.20525, 0.31647, -0.84901 },
            new double[] { 0.21142, 0.32312, -1.0182 },
            new double[] { 0.21807, 0.32909, -1.2168 },
            new double[] { 0.22511, 0.33439, -1.4512 },
            new double[] { 0.23247, 0.33904, -1.7298 },
            new double[] { 0.24010, 0.34308, -2.0637 },
            new double[] { 0.24792, 0.34655, -2.4681 },
            new double[] { 0.25591, 0.34951, -2.9641 },
            new double[] { 0.26400, 0.35200, -3.5814 },
            new double[] { 0.27218, 0.35407, -4.3633 },
            new double[] { 0.28039, 0.35577, -5.3762 },
            new double[] { 0.28863, 0.35714, -6.7262 },
            new double[] { 0.29685, 0.35823, -8.5955 },
            new double[] { 0.30505, 0.35907, -11.324 },
            new double[] { 0.31320, 0.35968, -15.628 },
            new double[] { 0.32129, 0.36011, -23.325 },
            new double[] { 0.32931, 0.36038, -40.770 },
            new double[] { 0.33724, 0.36051, -116.45 }
        };

        /// <summary>
        /// Ähnlichste Farbtemperatur aus XYZ nach Robertson (CIE 1960 UCS).
        /// </summary>
        /// <returns>false, wenn der Farbort außerhalb des Bereichs 1667K bis unendlich liegt.</returns>
        public static bool ColorTemperatureFromXYZ(someColor color, ref double kelvin)
        {
            double X = color.val1, Y = color.val2, Z = color.val3;
            double denominator = X + 15 * Y + 3 * Z;
            // A non-positive denominator or Y gives no usable chromaticity, so the method reports
            // failure. On every false return, kelvin is left as the caller passed it.
            if (denominator <= 0 || Y <= 0)
                return false;
            // CIE 1960 UCS coordinates: u = 4X/(X+15Y+3Z) and v = 6Y/(X+15Y+3Z).
            double us = 4 * X / denominator;
            double vs = 6 * Y / denominator;
            double dm = 0, di = 0;
            int i;
            // Walks the lines in order of rising mired, that is, falling temperature. di is an
            // unnormalised signed distance of (us, vs) from line i. The loop stops at the first
            // line whose sign differs from the previous line's, so the point lies between lines
            // i-1 and i.
            for (i = 0; i < robertsonUVT.Length; i++)
            {
                double[] uvt = robertsonUVT[i];
                di = (vs - uvt[1]) - uvt[2] * (us - uvt[0]);
                // The i > 0 test makes the first pass only record dm.
                if (i > 0 && ((di < 0 && dm >= 0) || (di >= 0 && dm < 0)))
                    break;
                dm = di;
            }
            // If no sign change occurs across all 31 lines, no pair of neighbouring lines between
            // 0 and 600 mired brackets the point.
            if (i == robertsonUVT.Length)
                return false;
            // Dividing by sqrt(1 + t²) turns both values into perpendicular distances to their
            // lines. The sign test above did not need this, because the factor is always positive.
            di = di / Math.Sqrt(1 + robertsonUVT[i][2] * robertsonUVT[i][2]);
            dm = dm / Math.Sqrt(1 + robertsonUVT[i - 1][2] * robertsonUVT[i - 1][2]);
            // Because di and dm have opposite signs or di is 0, p lies in [0, 1], the fraction of
            // the way from line i-1 to line i.
            double p = dm / (dm - di);
            // Example: between the 150 and 175 mired lines with p = 0.4, mired = 150 + 0.4 × 25 =
            // 160, and kelvin = 1e6/160 = 6250.
            double mired = robertsonMired[i - 1] + p * (robertsonMired[i] - robertsonMired[i - 1]);
            // mired is 0 only when the point sits on the first, infinite-temperature line (i = 1,
            // p = 0). Rejecting that case avoids dividing by zero.
            if (mired <= 0)
                return false;
            kelvin = 1e6 / mired;
            return true;
        }
    }
}
