// Stand-in for the maker's DBI library: the catalogue database behind the repositories. The
// catalogue file (.dxb/.mdb) is an SQLite database here (see Dial.Data.OleDatabases.SqliteDatabase);
// the Access SQL of the callers is translated and run with named parameters.
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace DBI
{
    public class DBI
    {
        /// <summary>The database system number for MS Access, the first of the database types.</summary>
        private const int AccessType = 0;

        private readonly string _databasePath;
        private readonly OleDatabaseAccess _access;

        public DBI(string databasePath)
        {
            _databasePath = databasePath;
            _access = new OleDatabaseAccess(databasePath, string.Empty);
        }

        /// <summary>The database system the SQL is written for: Access.</summary>
        public static int DBType
        {
            get { return AccessType; }
        }

        public ConnectionState State
        {
            get { return _access.State; }
        }

        /// <summary>
        /// The OLE DB connection to the file. There is no Jet provider here and the catalogue is an SQLite file,
        /// so none can be made (Mono's OleDbConnection fails even when it is finalised).
        /// </summary>
        public OleDbConnection OleDbConnection
        {
            get { throw new System.NotSupportedException("No OLE DB connection to " + _databasePath + ": the catalogue is an SQLite database."); }
        }

        public void OpenDBConnection()
        {
            _access.OpenDBConnection();
        }

        public void CloseDBConnection()
        {
            _access.CloseDBConnection();
        }

        public void BeginTransaction()
        {
            _access.BeginTransaction();
        }

        public void EndTransaction()
        {
            _access.EndTransaction();
        }

        public void RollBackTransaction()
        {
            _access.RollBackTransaction();
        }

        public DataTable ExecuteDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction = false)
        {
            return _access.ExecuteDBQuery(sqlQuery, parameters, transaction);
        }

        public int ExecuteDBNonQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction = false)
        {
            return _access.ExecuteDBNonQuery(sqlQuery, parameters, transaction);
        }

        /// <summary>Runs the SQL as it is, untranslated.</summary>
        public DataTable ExecuteDBQueryRaw(string sql, bool transaction)
        {
            return _access.ExecuteRawQuery(sql);
        }

        /// <summary>Runs the SQL as it is, untranslated.</summary>
        public int ExecuteDBNonQueryRaw(string sql, bool transaction)
        {
            return _access.ExecuteRawNonQuery(sql);
        }
    }
}
