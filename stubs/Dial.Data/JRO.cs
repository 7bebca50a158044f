// Stand-in for the JRO (Jet Replication Objects) COM library: compacting a catalogue database.
// The catalogue is an SQLite file here; compacting writes a vacuumed copy of the source to the target.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace JRO
{
    public class JetEngine
    {
        /// <summary>Compacts the database named in the source connection string into the file named in the target one.</summary>
        public void CompactDatabase(string sourceConnection, string destConnection)
        {
            var source = DataSource(sourceConnection);
            var target = DataSource(destConnection);
            if (File.Exists(target))
                throw new IOException("The target database already exists: " + target);
            File.Copy(source, target);
            var builder = new SqliteConnectionStringBuilder { DataSource = target, FailIfMissing = true };
            using (var connection = new SqliteConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "VACUUM";
                    command.ExecuteNonQuery();
                }
            }
        }

        private static string DataSource(string connectionString)
        {
            var m = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]+)", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new ArgumentException("No Data Source in " + connectionString);
            return m.Groups[1].Value.Trim();
        }
    }
}
