// Stand-in for the maker's PhotometricFunctions library: reading the IES LM-63
// "multiple use" line (the ten values after the TILT= line and its tilt data):
// number of lamps, lumens per lamp (-1 = absolute photometry), candela multiplier,
// vertical and horizontal angle counts, photometric type, units, width, length, height.
using System;
using System.Collections.Generic;

namespace PhotometricFunctions
{
    public class PhotometricIESFunctions
    {
        public const int MultipleUseFieldCount = 10;

        public bool GetMultipleUseLine(List<string> lines, out string[] fields)
        {
            fields = new string[0];
            var tokens = new List<string>();
            var index = FindTiltLine(lines);
            if (index < 0)
                return false;

            var tilt = lines[index].Trim().Substring(5).Trim();
            var position = index + 1;
            if (tilt.Equals("INCLUDE", StringComparison.OrdinalIgnoreCase))
            {
                // lamp-to-luminaire geometry, number of pairs, angles, multiplying factors
                var reader = new TokenReader(lines, position);
                reader.Next();
                var pairs = (int)double.Parse(reader.Next(), System.Globalization.CultureInfo.InvariantCulture);
                for (var i = 0; i < 2 * pairs; i++)
                    reader.Next();
                position = reader.NextLineIndex;
            }

            var valueReader = new TokenReader(lines, position);
            for (var i = 0; i < MultipleUseFieldCount; i++)
            {
                var token = valueReader.Next();
                if (token == null)
                    break;
                tokens.Add(token);
            }
            fields = tokens.ToArray();
            return tokens.Count == MultipleUseFieldCount;
        }

        internal static int FindTiltLine(IList<string> lines)
        {
            for (var i = 0; i < lines.Count; i++)
                if (lines[i] != null && lines[i].TrimStart().StartsWith("TILT", StringComparison.OrdinalIgnoreCase)
                    && lines[i].Contains("="))
                    return i;
            return -1;
        }

        /// <summary>Reads whitespace separated values over line ends.</summary>
        internal class TokenReader
        {
            private readonly IList<string> _lines;
            private int _line;
            private readonly Queue<string> _pending = new Queue<string>();

            public TokenReader(IList<string> lines, int firstLine)
            {
                _lines = lines;
                _line = firstLine;
            }

            /// <summary>Index of the first line not yet read (valid when no values of a read line are pending).</summary>
            public int NextLineIndex { get { return _line; } }

            public string Next()
            {
                while (_pending.Count == 0)
                {
                    if (_line >= _lines.Count)
                        return null;
                    foreach (var part in (_lines[_line++] ?? string.Empty).Split(new[] { ' ', '\t', ',', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                        _pending.Enqueue(part);
                }
                return _pending.Dequeue();
            }
        }
    }
}
