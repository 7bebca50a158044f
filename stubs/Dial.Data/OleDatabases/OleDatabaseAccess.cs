// Stand-in for the maker's Dial.Data.OleDatabases library: access to one catalogue database
// (an SQLite file here, see SqliteDatabase) running Access SQL with named parameters, within
// an optional transaction.
using System.Data;
using Mono.Data.Sqlite;

namespace Dial.Data.OleDatabases
{
    public class OleDatabaseAccess
    {
        private readonly string _databasePath;
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;

        public OleDatabaseAccess(string databasePath, string password)
        {
            _databasePath = databasePath;
        }

        public ConnectionState State
        {
            get { return _connection == null ? ConnectionState.Closed : _connection.State; }
        }

        public void OpenDBConnection()
        {
            if (State == ConnectionState.Open) return;
            _connection = SqliteDatabase.Open(_databasePath);
        }

        public void CloseDBConnection()
        {
            if (_connection == null) return;
            RollBackTransaction();
            _connection.Dispose();
            _connection = null;
        }

        public void BeginTransaction()
        {
            _transaction = Connection.BeginTransaction();
        }

        public void EndTransaction()
        {
            if (_transaction == null) return;
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = null;
        }

        public void RollBackTransaction()
        {
            if (_transaction == null) return;
            _transaction.Rollback();
            _transaction.Dispose();
            _transaction = null;
        }

        public DataTable ExecuteDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            return SqliteDatabase.Execute(Connection, _transaction, sqlQuery, parameters, SqliteDatabase.ReadTable);
        }

        public int ExecuteDBNonQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            return SqliteDatabase.Execute(Connection, _transaction, sqlQuery, parameters, c => c.ExecuteNonQuery());
        }

        public object ExecuteScalarDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            return SqliteDatabase.Execute(Connection, _transaction, sqlQuery, parameters, SqliteDatabase.ReadScalar);
        }

        internal DataTable ExecuteRawQuery(string sql)
        {
            return SqliteDatabase.ExecuteRaw(Connection, _transaction, sql, SqliteDatabase.ReadTable);
        }

        internal int ExecuteRawNonQuery(string sql)
        {
            return SqliteDatabase.ExecuteRaw(Connection, _transaction, sql, c => c.ExecuteNonQuery());
        }

        private SqliteConnection Connection
        {
            get
            {
                if (State != ConnectionState.Open)
                    throw new System.InvalidOperationException("The database connection is not open.");
                return _connection;
            }
        }
    }
}
