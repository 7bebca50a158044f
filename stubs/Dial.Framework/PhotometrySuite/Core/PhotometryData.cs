// Stand-in for the maker's Dial.PhotometrySuite.Core library: the parsed photometry
// of a luminaire (EULUMDAT or IES LM-63), as C-plane x gamma intensity table with
// symmetry, lamp sets, dimensions and light output ratio.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dial.PhotometrySuite.Core
{
    public enum PhotometryFileFormat
    {
        Eulumdat,
        Ies
    }

    /// <summary>Symmetry of the measured data (EULUMDAT indicator Isym).</summary>
    public enum PhotometrySymmetry
    {
        None = 0,
        VerticalAxis = 1,
        PlaneC0C180 = 2,
        PlaneC90C270 = 3,
        PlanesC0C180AndC90C270 = 4
    }

    public interface IPhotometryData
    {
        /// <summary>C-plane angles in degrees, all planes 0 &lt;= C &lt; 360.</summary>
        double[] CPlanes { get; }

        /// <summary>Gamma angles in degrees (0 = nadir).</summary>
        double[] GammaAngles { get; }

        /// <summary>Intensities [c][g]: cd/klm for relative photometry, cd for absolute photometry.</summary>
        double[][] Intensities { get; }

        bool IsAbsolutePhotometry { get; }

        /// <summary>Light output ratio in percent.</summary>
        double LightOutputRatio { get; }

        /// <summary>Intensity in any direction (interpolated, symmetry applied).</summary>
        double GetIntensity(double cAngle, double gamma);
    }

    [Serializable]
    public class LampSet
    {
        public int NumberOfLamps { get; set; }
        public string LampType { get; set; }
        /// <summary>Total luminous flux of the lamps of the set in lm.</summary>
        public double TotalFlux { get; set; }
        public string ColorTemperature { get; set; }
        public string ColorRenderingIndex { get; set; }
        /// <summary>Wattage including ballast in W.</summary>
        public double Wattage { get; set; }
    }

    [Serializable]
    public class PhotometryData : IPhotometryData
    {
        public PhotometryData()
        {
            LampSets = new List<LampSet>();
            CPlanes = new double[0];
            GammaAngles = new double[0];
            Intensities = new double[0][];
        }

        public PhotometryFileFormat Format { get; set; }
        public PhotometrySymmetry Symmetry { get; set; }

        public string Manufacturer { get; set; }
        public string LuminaireName { get; set; }
        public string LuminaireNumber { get; set; }
        public string MeasurementReport { get; set; }
        public string FileName { get; set; }

        public double[] CPlanes { get; set; }
        public double[] GammaAngles { get; set; }
        public double[][] Intensities { get; set; }
        public bool IsAbsolutePhotometry { get; set; }

        /// <summary>Light output ratio in percent (as returned by the parser's LorReturnMode).</summary>
        public double LightOutputRatio { get; set; }
        /// <summary>Light output ratio in percent as stated in the file (0 if the format has none).</summary>
        public double StatedLightOutputRatio { get; set; }
        /// <summary>Light output ratio in percent integrated from the intensities.</summary>
        public double CalculatedLightOutputRatio { get; set; }
        /// <summary>Downward flux fraction in percent.</summary>
        public double DownwardFluxFraction { get; set; }
        /// <summary>Tilt of the luminaire during measurement in degrees.</summary>
        public double Tilt { get; set; }

        public List<LampSet> LampSets { get; set; }

        /// <summary>Dimensions in mm; width 0 means a circular luminaire.</summary>
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double LuminousLength { get; set; }
        public double LuminousWidth { get; set; }
        public double LuminousHeightC0 { get; set; }
        public double LuminousHeightC90 { get; set; }
        public double LuminousHeightC180 { get; set; }
        public double LuminousHeightC270 { get; set; }

        public double GetIntensity(double cAngle, double gamma)
        {
            if (CPlanes.Length == 0 || GammaAngles.Length == 0)
                return 0;
            gamma = Math.Abs(gamma) % 360.0;
            if (gamma > 180.0)
                gamma = 360.0 - gamma;
            var c = Normalize(cAngle);

            if (CPlanes.Length == 1)
                return AlongGamma(Intensities[0], gamma);

            // planes are sorted ascending in [0, 360); wrap from the last plane to the first
            var upper = 0;
            while (upper < CPlanes.Length && CPlanes[upper] < c)
                upper++;
            int lowerIndex, upperIndex;
            double lowerAngle, upperAngle;
            if (upper == 0 && Math.Abs(CPlanes[0] - c) < 1e-9)
                return AlongGamma(Intensities[0], gamma);
            if (upper == 0 || upper == CPlanes.Length)
            {
                lowerIndex = CPlanes.Length - 1;
                upperIndex = 0;
                lowerAngle = CPlanes[lowerIndex];
                upperAngle = CPlanes[0] + 360.0;
                if (c < lowerAngle)
                    c += 360.0;
            }
            else
            {
                lowerIndex = upper - 1;
                upperIndex = upper;
                lowerAngle = CPlanes[lowerIndex];
                upperAngle = CPlanes[upperIndex];
            }
            var lower = AlongGamma(Intensities[lowerIndex], gamma);
            var higher = AlongGamma(Intensities[upperIndex], gamma);
            var span = upperAngle - lowerAngle;
            return span <= 0 ? lower : lower + (higher - lower) * (c - lowerAngle) / span;
        }

        private double AlongGamma(double[] values, double gamma)
        {
            var angles = GammaAngles;
            if (gamma <= angles[0])
                return gamma < angles[0] - 1e-9 ? 0 : values[0];
            for (var i = 1; i < angles.Length; i++)
            {
                if (gamma <= angles[i])
                {
                    var span = angles[i] - angles[i - 1];
                    return span <= 0 ? values[i] : values[i - 1] + (values[i] - values[i - 1]) * (gamma - angles[i - 1]) / span;
                }
            }
            return gamma > angles[angles.Length - 1] + 1e-9 ? 0 : values[angles.Length - 1];
        }

        /// <summary>
        /// Luminous flux from the intensity table: integral of I sin(gamma) over gamma
        /// (intensity linear between gamma angles) and over the C-planes (each plane
        /// standing for half the angle to each neighbour). lm per klm lamp flux for
        /// relative photometry, lm for absolute photometry.
        /// </summary>
        public double IntegrateFlux()
        {
            if (CPlanes.Length == 0 || GammaAngles.Length < 2)
                return 0;
            var flux = 0.0;
            for (var c = 0; c < CPlanes.Length; c++)
            {
                double weight;
                if (CPlanes.Length == 1)
                    weight = 2 * Math.PI;
                else
                {
                    var previous = CPlanes[(c + CPlanes.Length - 1) % CPlanes.Length];
                    var next = CPlanes[(c + 1) % CPlanes.Length];
                    var toPrevious = Normalize(CPlanes[c] - previous);
                    var toNext = Normalize(next - CPlanes[c]);
                    weight = (toPrevious + toNext) / 2.0 * Math.PI / 180.0;
                }
                flux += weight * IntegrateGamma(Intensities[c]);
            }
            return flux;
        }

        private double IntegrateGamma(double[] values)
        {
            var sum = 0.0;
            for (var i = 0; i + 1 < GammaAngles.Length; i++)
            {
                var a = GammaAngles[i] * Math.PI / 180.0;
                var b = GammaAngles[i + 1] * Math.PI / 180.0;
                if (b <= a)
                    continue;
                var ia = values[i];
                var ib = values[i + 1];
                sum += ia * (Math.Cos(a) - Math.Cos(b))
                       + (ib - ia) / (b - a) * (Math.Sin(b) - Math.Sin(a) - (b - a) * Math.Cos(b));
            }
            return sum;
        }

        internal static double Normalize(double angle)
        {
            angle %= 360.0;
            if (angle < 0)
                angle += 360.0;
            return angle;
        }

        /// <summary>
        /// Fills the intensity table for the given C-planes from the measured planes,
        /// using the symmetry to map each plane onto the measured range.
        /// </summary>
        internal static double[][] Expand(double[] targetPlanes, double[] measuredPlanes, double[][] measured,
            PhotometrySymmetry symmetry, int gammaCount)
        {
            var result = new double[targetPlanes.Length][];
            for (var t = 0; t < targetPlanes.Length; t++)
            {
                var values = new double[gammaCount];
                if (measured.Length == 1 || symmetry == PhotometrySymmetry.VerticalAxis)
                    Array.Copy(measured[0], values, gammaCount);
                else
                {
                    var c = targetPlanes[t];
                    if (!TryInterpolate(c, measuredPlanes, measured, gammaCount, symmetry == PhotometrySymmetry.None, values))
                    {
                        var mirrored = Mirror(c, symmetry);
                        if (!TryInterpolate(mirrored, measuredPlanes, measured, gammaCount, false, values)
                            && symmetry == PhotometrySymmetry.PlanesC0C180AndC90C270)
                            TryInterpolate(Normalize(mirrored + 180.0), measuredPlanes, measured, gammaCount, false, values);
                    }
                }
                result[t] = values;
            }
            return result;
        }

        private static double Mirror(double c, PhotometrySymmetry symmetry)
        {
            switch (symmetry)
            {
                case PhotometrySymmetry.PlaneC0C180:
                    return Normalize(360.0 - c);
                case PhotometrySymmetry.PlaneC90C270:
                    return Normalize(180.0 - c);
                case PhotometrySymmetry.PlanesC0C180AndC90C270:
                    var reduced = Normalize(c) % 180.0;
                    return reduced > 90.0 ? 180.0 - reduced : reduced;
                default:
                    return c;
            }
        }

        /// <summary>Interpolates between measured planes (given in file order, possibly wrapping through 0).</summary>
        private static bool TryInterpolate(double c, double[] planes, double[][] measured, int gammaCount, bool wrap, double[] values)
        {
            // unwrap the measured angles into an ascending sequence
            var angles = new double[planes.Length];
            for (var i = 0; i < planes.Length; i++)
            {
                angles[i] = planes[i];
                if (i > 0)
                    while (angles[i] < angles[i - 1])
                        angles[i] += 360.0;
            }
            var count = planes.Length;
            var first = angles[0];
            var last = angles[count - 1];
            if (wrap && last < first + 360.0)
            {
                angles = angles.Concat(new[] { first + 360.0 }).ToArray();
                measured = measured.Concat(new[] { measured[0] }).ToArray();
                count++;
                last = first + 360.0;
            }
            foreach (var candidate in new[] { c, c + 360.0, c - 360.0, c + 720.0 })
            {
                if (candidate < first - 1e-6 || candidate > last + 1e-6)
                    continue;
                for (var i = 0; i < count; i++)
                {
                    if (Math.Abs(angles[i] - candidate) < 1e-6)
                    {
                        Array.Copy(measured[i], values, gammaCount);
                        return true;
                    }
                    if (i + 1 < count && candidate > angles[i] && candidate < angles[i + 1])
                    {
                        var f = (candidate - angles[i]) / (angles[i + 1] - angles[i]);
                        for (var g = 0; g < gammaCount; g++)
                            values[g] = measured[i][g] + (measured[i + 1][g] - measured[i][g]) * f;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
