// Stand-in for the maker's Dial.Catalogues.UpdateDetection library. The maker's
// update server is not reachable; the update index is read from the location the
// application setting "UpdateIndexLocation" names (a file path, or an http(s) URL,
// fetched as named). The index holds lines
// "<catalogue name>=<release date>" (ISO date/time, UTC). An update is available when
// the catalogue's release date in the index is later than the catalogue database
// file's last change. No setting, or no entry for the catalogue: no update.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;

namespace Dial.Catalogues.UpdateDetection
{
    public class UpdateDetector
    {
        public const string IndexLocationSetting = "UpdateIndexLocation";

        private readonly string _opkName;
        private readonly string _databasePath;
        private readonly string _productVersion;
        private volatile bool _aborted;
        private volatile WebRequest _request;

        public UpdateDetector(string opkName, string databasePath, string productVersion)
        {
            _opkName = opkName;
            _databasePath = databasePath;
            _productVersion = productVersion;
        }

        /// <summary>true: update available, false: none, null: the check failed.</summary>
        public event Action<bool?> IsUpdateAvailable;

        public void CheckForDatabaseUpdate()
        {
            bool? result;
            try
            {
                result = Check();
            }
            catch (Exception)
            {
                result = null;
            }
            if (_aborted)
                return;
            var handler = IsUpdateAvailable;
            if (handler != null)
                handler(result);
        }

        public void AbortUpdateCheck()
        {
            _aborted = true;
            var request = _request;
            if (request != null)
                request.Abort();
        }

        private bool Check()
        {
            var location = ConfigurationManager.AppSettings[IndexLocationSetting];
            if (string.IsNullOrWhiteSpace(location) || string.IsNullOrEmpty(_databasePath) || !File.Exists(_databasePath))
                return false;

            var index = ReadIndex(location);
            if (index == null)
                return false;
            var released = FindRelease(index);
            if (!released.HasValue)
                return false;
            return released.Value > File.GetLastWriteTimeUtc(_databasePath);
        }

        private string ReadIndex(string location)
        {
            Uri uri;
            if (Uri.TryCreate(location, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                var request = WebRequest.Create(uri);
                request.Timeout = 10000;
                _request = request;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            var path = uri != null && uri.IsFile ? uri.LocalPath : location;
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        private DateTime? FindRelease(string index)
        {
            foreach (var rawLine in index.Split('\n'))
            {
                var line = rawLine.Trim();
                var separator = line.IndexOf('=');
                if (separator <= 0)
                    continue;
                if (!string.Equals(line.Substring(0, separator).Trim(), _opkName, StringComparison.OrdinalIgnoreCase))
                    continue;
                DateTime released;
                if (DateTime.TryParse(line.Substring(separator + 1).Trim(), CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out released))
                    return released;
            }
            return null;
        }
    }
}
