/*
 * Base class that sends queries through a DBI instance supplied by a subclass; it fails fast when
 * the connection is not open and logs exception messages to the console before rethrowing.
 * Connection and transaction methods forward straight to the DBI, so callers must open the
 * connection before querying and pair each open with a close.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Abstract Repository to wrap all database calls.
    /// </summary>
    internal abstract class DataRepository
    {
        private const bool SafeMode = false;
        protected DBI.DBI _dbi;

        /// <summary>
        /// Incremented on every open and decremented on every close; it does not gate any call to
        /// the DBI.
        /// </summary>
        private int connectionCounter;


        protected DataRepository(DBI.DBI dbi)
        {
            _dbi = dbi;
        }

        public RepositoryLocator Locator { get; set; }

        public static DatabaseTypes DBMSType
        {
            // Static, so it reads the DBI type's static DBType rather than this instance's _dbi,
            // casting the int to DatabaseTypes.
            get { return (DatabaseTypes)DBI.DBI.DBType; }
        }

        public OleDbConnection OleDbConnection
        {
            get
            {
                return _dbi.OleDbConnection;
            }
        }

        #region Wrapper around all DBQueries

        public DataTable ExecuteDBQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = null, bool transaction = false)
        {
            // Rejects every state other than Open, including Connecting and Broken.
            if(_dbi.State != ConnectionState.Open) 
            {
                throw new DatabaseIsClosedExeption();
            }

            try
            {
                return _dbi.ExecuteDBQuery(sqlQuery, parameters, transaction);
            }
            catch (Exception e)
            {
                // The bare throw keeps the original stack trace after the message is logged.
                Console.WriteLine(e.Message);
                throw;
            }
        }

        public int ExecuteDBNonQuery(string sqlQuery, OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters, bool transaction)
        {
            // Unlike ExecuteDBQuery, only Closed is rejected, so other non-open states reach the
            // DBI call.
            if (_dbi.State == ConnectionState.Closed)
            {
                throw new DatabaseIsClosedExeption();
            }

            try
            {
                return _dbi.ExecuteDBNonQuery(sqlQuery,parameters, transaction);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        public void OpenDBConnection()
        {
            // Incremented before opening, so an open that throws is still counted.
            connectionCounter++;
            _dbi.OpenDBConnection();
        }

        /// <summary>
        /// Forwards only; the transaction flag on the query methods is passed to the DBI separately
        /// and does not depend on this call.
        /// </summary>
        public void BeginTransaction()
        {
            _dbi.BeginTransaction();
        }

        public void EndTransaction()
        {
            _dbi.EndTransaction();
        }

        public void RollBackTransaction()
        {
            _dbi.RollBackTransaction();
        }

        public void CloseDBConnection()
        {
            // Decremented before closing, so a close that throws is still counted.
            connectionCounter--;
            _dbi.CloseDBConnection();
        }

        #endregion

        #region DEBUG

        protected void OnOperationDebug(DBAEventArgs e)
        {
        }

        #endregion
    }
}
