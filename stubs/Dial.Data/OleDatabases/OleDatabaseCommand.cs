// Stand-in for the maker's Dial.Data.OleDatabases library: one Access SQL statement without
// parameters on an open OleDatabaseConnection.
using System;

namespace Dial.Data.OleDatabases
{
    public class OleDatabaseCommand : IDisposable
    {
        private readonly OleDatabaseConnectionReference _connection;
        private readonly string _sql;

        public OleDatabaseCommand(OleDatabaseConnectionReference connection, string sql)
        {
            _connection = connection;
            _sql = sql;
        }

        /// <summary>Runs the statement; the answer is a DataTable of its rows.</summary>
        public object Execute()
        {
            return SqliteDatabase.Execute(_connection.Connection, null, _sql, null, SqliteDatabase.ReadTable);
        }

        public void Dispose()
        {
        }
    }
}
