using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Structure
{
    /// <summary>
    /// The resources of the structure library (FileResource.resx) and the template catalogue,
    /// which is made from the schema Catalogue.sql on first use.
    /// </summary>
    internal static class FileResource
    {
        private const string CatalogueSchemaResource = "Structure.Resources.Catalogue.sql";

        private static readonly object TemplateLock = new object();
        private static ResourceManager _resourceManager;
        private static byte[] _templateDatabase;

        private static ResourceManager ResourceManager
        {
            get
            {
                return _resourceManager ??
                       (_resourceManager = new ResourceManager("Structure.Resources.FileResource", typeof(FileResource).Assembly));
            }
        }

        /// <summary>
        /// The public key the tool licences are checked against. None ships with the library,
        /// so every licence reads as invalid.
        /// </summary>
        internal static string PublicKey
        {
            get { return ResourceManager.GetString("PublicKey"); }
        }

        /// <summary>
        /// Spectrum (wavelength, tab, intensity per line) used where no illuminant spectrum is assigned.
        /// </summary>
        internal static string NotAssignedIlluminantSpectrum
        {
            get { return ResourceManager.GetString("NotAssignedIlluminantSpectrum"); }
        }

        /// <summary>
        /// Spectrum (wavelength, tab, transmission per line) used where no filter spectrum is assigned.
        /// </summary>
        internal static string NotAssignedFilterSpectrum
        {
            get { return ResourceManager.GetString("NotAssignedFilterSpectrum"); }
        }

        /// <summary>
        /// An empty catalogue database (file content), made from the catalogue schema.
        /// </summary>
        internal static byte[] TemplateDatabase
        {
            get
            {
                lock (TemplateLock)
                {
                    if (_templateDatabase == null)
                        _templateDatabase = CreateTemplateDatabase();
                    // The bytes are built once under the lock. Each caller gets its own copy, so
                    // edits cannot reach the cache.
                    return (byte[])_templateDatabase.Clone();
                }
            }
        }

        private static byte[] CreateTemplateDatabase()
        {
            string schema;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(CatalogueSchemaResource))
            {
                if (stream == null)
                    throw new InvalidOperationException("The catalogue schema is missing from the library.");
                using (var reader = new StreamReader(stream))
                    schema = reader.ReadToEnd();
            }

            // A unique name per call keeps concurrent builds from sharing one file.
            string path = Path.Combine(Path.GetTempPath(), "Template" + Guid.NewGuid().ToString("N") + ".dxb");
            try
            {
                // The file is created empty before DBI opens its path.
                System.IO.File.WriteAllBytes(path, new byte[0]);
                var dbi = new DBI.DBI(path);
                dbi.OpenDBConnection();
                try
                {
                    foreach (string statement in SplitStatements(schema))
                        dbi.ExecuteDBNonQuery(statement, null, false);
                }
                finally
                {
                    // The connection is closed before the file is read back, so the bytes are read
                    // after every statement has run.
                    dbi.CloseDBConnection();
                }
                return System.IO.File.ReadAllBytes(path);
            }
            finally
            {
                // Only an IOException on delete is swallowed, so a leftover temp file does not
                // fail the build.
                try
                {
                    System.IO.File.Delete(path);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// The statements of the schema: each ends with a semicolon at the end of a line; lines starting with -- are comments.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<string> SplitStatements(string schema)
        {
            var statement = new System.Text.StringBuilder();
            // Example: lines "-- note", "CREATE TABLE A (", "  x INT);", "DROP X" yield "CREATE
            // TABLE A (" + line break + "  x INT)" and then "DROP X".
            foreach (string rawLine in schema.Replace("\r", string.Empty).Split('\n'))
            {
                string line = rawLine.TrimEnd();
                if (line.TrimStart().StartsWith("--", StringComparison.Ordinal))
                    continue;
                statement.AppendLine(line);
                // A semicolon inside a line does not end a statement; only one at the line end
                // does.
                if (line.EndsWith(";", StringComparison.Ordinal))
                {
                    string text = statement.ToString().Trim().TrimEnd(';');
                    statement.Clear();
                    // A line holding only a semicolon yields nothing.
                    if (text.Length > 0)
                        yield return text;
                }
            }
            // Text after the last semicolon is still returned as a final statement.
            string rest = statement.ToString().Trim();
            if (rest.Length > 0)
                yield return rest;
        }
    }
}
