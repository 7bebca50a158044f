// Stand-in for the maker's Dial.PhotometrySuite.Import library: parsing of
// EULUMDAT (.ldt) and IES LM-63 (.ies) photometry files into PhotometryData
// (C-plane x gamma intensities, symmetry expanded to all C-planes, lamp sets,
// dimensions) with the light output ratio.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dial.PhotometrySuite.Core;
using PhotometricFunctions;

namespace Dial.PhotometrySuite.Import
{
    /// <summary>Where the parser's LightOutputRatio comes from.</summary>
    public enum LorReturnMode
    {
        /// <summary>The value the file states (EULUMDAT LORL); integrated from the intensities when the file states none.</summary>
        Efficacy,
        /// <summary>Integrated from the intensity distribution (luminaire flux / lamp flux).</summary>
        FromPhotometry
    }

    public class PhotometryParser
    {
        private readonly LorReturnMode _lorReturnMode;

        public PhotometryParser(LorReturnMode lorReturnMode)
        {
            _lorReturnMode = lorReturnMode;
        }

        public PhotometryData Parse(Stream stream, bool leaveOpen)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            byte[] content;
            try
            {
                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    content = buffer.ToArray();
                }
            }
            finally
            {
                if (!leaveOpen)
                    stream.Dispose();
            }
            return Parse(content);
        }

        public PhotometryData Parse(byte[] content)
        {
            var text = Decode(content);
            var lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').ToList();
            var data = IsIes(lines) ? ParseIes(lines) : ParseEulumdat(lines);
            data.CalculatedLightOutputRatio = data.IsAbsolutePhotometry ? 100.0 : data.IntegrateFlux() / 10.0;
            data.LightOutputRatio = _lorReturnMode == LorReturnMode.FromPhotometry || data.StatedLightOutputRatio <= 0
                ? data.CalculatedLightOutputRatio
                : data.StatedLightOutputRatio;
            return data;
        }

        private static string Decode(byte[] content)
        {
            if (content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF)
                return Encoding.UTF8.GetString(content, 3, content.Length - 3);
            try
            {
                return Encoding.GetEncoding(28591).GetString(content);
            }
            catch (Exception)
            {
                return Encoding.Default.GetString(content);
            }
        }

        private static bool IsIes(List<string> lines)
        {
            if (lines.Count > 0 && lines[0].TrimStart().StartsWith("IESNA", StringComparison.OrdinalIgnoreCase))
                return true;
            if (PhotometricIESFunctions.FindTiltLine(lines) < 0)
                return false;
            int ityp;
            return lines.Count < 2 || !int.TryParse(lines[1].Trim(), out ityp);
        }

        internal static double Number(string value)
        {
            if (value == null)
                throw new FormatException("Missing value in photometry file.");
            value = value.Trim().Replace(',', '.');
            if (value.Length == 0)
                return 0;
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        #region EULUMDAT

        private static PhotometryData ParseEulumdat(List<string> lines)
        {
            var position = 0;
            Func<string> line = () =>
            {
                if (position >= lines.Count)
                    throw new FormatException("EULUMDAT file ends early (line " + (position + 1) + ").");
                return lines[position++].Trim();
            };
            Func<double> number = () => Number(line());

            var data = new PhotometryData { Format = PhotometryFileFormat.Eulumdat };
            data.Manufacturer = line();
            line(); // Ityp
            var isym = (int)number();
            if (isym < 0 || isym > 4)
                throw new FormatException("Symmetry indicator out of range: " + isym);
            data.Symmetry = (PhotometrySymmetry)isym;
            var mc = (int)number();
            var dc = number();
            var ng = (int)number();
            var dg = number();
            if (mc < 1 || ng < 1)
                throw new FormatException("No C-planes or gamma angles.");
            data.MeasurementReport = line();
            data.LuminaireName = line();
            data.LuminaireNumber = line();
            data.FileName = line();
            line(); // date / user
            data.Length = number();
            data.Width = number();
            data.Height = number();
            data.LuminousLength = number();
            data.LuminousWidth = number();
            data.LuminousHeightC0 = number();
            data.LuminousHeightC90 = number();
            data.LuminousHeightC180 = number();
            data.LuminousHeightC270 = number();
            data.DownwardFluxFraction = number();
            data.StatedLightOutputRatio = number();
            var conversionFactor = number();
            if (conversionFactor <= 0)
                conversionFactor = 1;
            data.Tilt = number();
            var sets = (int)number();
            for (var i = 0; i < sets; i++)
                data.LampSets.Add(new LampSet());
            foreach (var set in data.LampSets) // lines 26a-26f, one block per set
            {
                set.NumberOfLamps = (int)number();
                set.LampType = line();
                set.TotalFlux = number();
                set.ColorTemperature = line();
                set.ColorRenderingIndex = line();
                set.Wattage = number();
            }
            data.IsAbsolutePhotometry = data.LampSets.Count > 0 && data.LampSets[0].NumberOfLamps < 0;
            for (var i = 0; i < 10; i++)
                line(); // direct ratios for room indices 0.6 ... 5

            var cAngles = new double[mc];
            for (var i = 0; i < mc; i++)
                cAngles[i] = number();
            var gAngles = new double[ng];
            for (var i = 0; i < ng; i++)
                gAngles[i] = number();

            int first, count;
            switch (isym)
            {
                case 1: first = 0; count = 1; break;
                case 2: first = 0; count = mc / 2 + 1; break;
                case 3: first = 3 * mc / 4; count = mc / 2 + 1; break;
                case 4: first = 0; count = mc / 4 + 1; break;
                default: first = 0; count = mc; break;
            }
            count = Math.Min(count, mc + (isym == 3 ? 1 : 0));
            var measuredPlanes = new double[count];
            var measured = new double[count][];
            for (var p = 0; p < count; p++)
            {
                measuredPlanes[p] = cAngles[(first + p) % mc];
                measured[p] = new double[ng];
                for (var g = 0; g < ng; g++)
                    measured[p][g] = number() * conversionFactor;
            }

            // all C-planes of the header, ascending in [0, 360)
            var planes = cAngles.Select(PhotometryData.Normalize).Distinct().OrderBy(a => a).ToArray();
            data.CPlanes = planes;
            data.GammaAngles = gAngles;
            data.Intensities = PhotometryData.Expand(planes, measuredPlanes, measured, data.Symmetry, ng);
            return data;
        }

        #endregion

        #region IES LM-63

        private static PhotometryData ParseIes(List<string> lines)
        {
            var data = new PhotometryData { Format = PhotometryFileFormat.Ies };
            var tiltLine = PhotometricIESFunctions.FindTiltLine(lines);
            if (tiltLine < 0)
                throw new FormatException("IES file without TILT line.");
            for (var i = 0; i < tiltLine; i++)
            {
                var keyword = lines[i].Trim();
                if (!keyword.StartsWith("[", StringComparison.Ordinal) || keyword.IndexOf(']') < 0)
                    continue;
                var name = keyword.Substring(1, keyword.IndexOf(']') - 1).Trim().ToUpperInvariant();
                var value = keyword.Substring(keyword.IndexOf(']') + 1).Trim();
                switch (name)
                {
                    case "MANUFAC": data.Manufacturer = value; break;
                    case "LUMINAIRE": data.LuminaireName = value; break;
                    case "LUMCAT": data.LuminaireNumber = value; break;
                    case "TEST": data.MeasurementReport = value; break;
                    case "LAMP": if (data.LampSets.Count == 0) data.LampSets.Add(new LampSet { LampType = value }); break;
                }
            }

            string[] fields;
            if (!new PhotometricIESFunctions().GetMultipleUseLine(lines, out fields))
                throw new FormatException("IES file without complete multiple use line.");
            var lampCount = (int)Number(fields[0]);
            var lumensPerLamp = Number(fields[1]);
            var multiplier = Number(fields[2]);
            var nv = (int)Number(fields[3]);
            var nh = (int)Number(fields[4]);
            var units = (int)Number(fields[6]);
            var toMillimetres = units == 1 ? 304.8 : 1000.0;
            data.Width = Math.Abs(Number(fields[7])) * toMillimetres;
            data.Length = Math.Abs(Number(fields[8])) * toMillimetres;
            data.Height = Math.Abs(Number(fields[9])) * toMillimetres;
            data.LuminousWidth = data.Width;
            data.LuminousLength = data.Length;
            data.LuminousHeightC0 = data.LuminousHeightC90 = data.LuminousHeightC180 = data.LuminousHeightC270 = data.Height;
            if (nv < 1 || nh < 1)
                throw new FormatException("No vertical or horizontal angles.");

            // the values after the multiple use line: ballast factor, ballast-lamp factor, input watts, angles, candelas
            var reader = new PhotometricIESFunctions.TokenReader(lines, tiltLine + 1);
            var tilt = lines[tiltLine].Substring(lines[tiltLine].IndexOf('=') + 1).Trim();
            if (tilt.Equals("INCLUDE", StringComparison.OrdinalIgnoreCase))
            {
                reader.Next(); // lamp-to-luminaire geometry
                var pairs = (int)Number(reader.Next());
                for (var i = 0; i < 2 * pairs; i++)
                    reader.Next();
            }
            for (var i = 0; i < PhotometricIESFunctions.MultipleUseFieldCount; i++)
                reader.Next();
            Func<double> next = () => Number(reader.Next());
            var ballastFactor = next();
            next(); // ballast-lamp photometric factor / future use
            var inputWatts = next();
            if (ballastFactor <= 0)
                ballastFactor = 1;

            var vertical = new double[nv];
            for (var i = 0; i < nv; i++)
                vertical[i] = next();
            var horizontal = new double[nh];
            for (var i = 0; i < nh; i++)
                horizontal[i] = next();
            var candela = new double[nh][];
            for (var h = 0; h < nh; h++)
            {
                candela[h] = new double[nv];
                for (var v = 0; v < nv; v++)
                    candela[h][v] = next() * multiplier * ballastFactor;
            }

            data.IsAbsolutePhotometry = lumensPerLamp < 0;
            var lampFlux = data.IsAbsolutePhotometry ? 0 : Math.Abs(lampCount) * lumensPerLamp;
            if (data.LampSets.Count == 0)
                data.LampSets.Add(new LampSet());
            data.LampSets[0].NumberOfLamps = data.IsAbsolutePhotometry ? -Math.Abs(lampCount) : lampCount;
            data.LampSets[0].TotalFlux = lampFlux;
            data.LampSets[0].Wattage = inputWatts;
            if (!data.IsAbsolutePhotometry && lampFlux > 0)
                foreach (var plane in candela)
                    for (var v = 0; v < nv; v++)
                        plane[v] = plane[v] * 1000.0 / lampFlux; // cd -> cd/klm

            // vertical angles descending (type C with 180 first) -> ascending
            if (nv > 1 && vertical[0] > vertical[nv - 1])
            {
                Array.Reverse(vertical);
                foreach (var plane in candela)
                    Array.Reverse(plane);
            }
            data.GammaAngles = vertical;

            var firstH = horizontal[0];
            var lastH = horizontal[nh - 1];
            if (nh == 1)
                data.Symmetry = PhotometrySymmetry.VerticalAxis;
            else if (Math.Abs(firstH) < 1e-6 && Math.Abs(lastH - 90) < 1e-6)
                data.Symmetry = PhotometrySymmetry.PlanesC0C180AndC90C270;
            else if (Math.Abs(firstH) < 1e-6 && Math.Abs(lastH - 180) < 1e-6)
                data.Symmetry = PhotometrySymmetry.PlaneC0C180;
            else if (Math.Abs(firstH - 90) < 1e-6 && Math.Abs(lastH - 270) < 1e-6)
                data.Symmetry = PhotometrySymmetry.PlaneC90C270;
            else
                data.Symmetry = PhotometrySymmetry.None;

            if (nh == 1)
            {
                data.CPlanes = new[] { 0.0 };
                data.Intensities = candela;
            }
            else
            {
                var step = double.MaxValue;
                for (var i = 1; i < nh; i++)
                    if (horizontal[i] - horizontal[i - 1] > 1e-6)
                        step = Math.Min(step, horizontal[i] - horizontal[i - 1]);
                var planes = new List<double>();
                for (var c = 0.0; c < 360.0 - 1e-6; c += step)
                    planes.Add(c);
                foreach (var h in horizontal)
                    if (!planes.Any(p => Math.Abs(p - PhotometryData.Normalize(h)) < 1e-6))
                        planes.Add(PhotometryData.Normalize(h));
                data.CPlanes = planes.OrderBy(p => p).ToArray();
                data.Intensities = PhotometryData.Expand(data.CPlanes, horizontal, candela, data.Symmetry, nv);
            }
            return data;
        }

        #endregion
    }
}
