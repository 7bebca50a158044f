/*
 * Builds and maintains a search table in an OLE DB database, with one configurable set of columns
 * for either the ordinary or the lamp search table type. A constructor fixes the table type, the
 * name templates and a single database access object, and sets SearchTableType on SqlCommands
 * before any query here uses its command texts. BuildSearchTableInDb opens that connection,
 * creates the table structure, optionally deletes old rows for the target ids, then hands a
 * BwArgument to the BackgroundWorker. Completion always goes through m_BW_RunWorkerCompleted,
 * whether the worker ran or the build stopped early. The check helpers either open their own
 * short-lived connection or reuse the shared one and close it only if they opened it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Threading;
using Dial.Data.OleDatabases;
using Dial.Infrastructure.Logging;
using Dial.IO;
using PhotometrySuite.Core.Product;
using PhotometrySuite.Import.ImportData;
using PhotometrySuite.Import.Storage.Hybrid;
using Structure;
using SearchTableWorksEnums;
using ZipDeCompressor;

namespace SearchTableWorks
{
    public partial class SearchTableManager : IDisposable
    {
        /// <summary>
        /// One logger per instance, used to mark the stages of a build.
        /// </summary>
        private ILogger _logger = LoggerFactory.Instance.CreateForType<SearchTableManager>();

        /// <summary>
        /// Created by the parameterless constructor, which every other constructor chains to, so
        /// each instance has exactly one worker with its three handlers attached.
        /// </summary>
        private readonly BackgroundWorker _backgroundWorker;
        public BackgroundWorker BackgroundWorker
        {
            get { return _backgroundWorker; }
        }

        /// <summary>
        /// Assigned only by the constructors that take a path and password, so it keeps the path
        /// and password given there even if DbPath or Passwd change later.
        /// </summary>
        private readonly OleDatabaseAccess _oleDatabaseAccess;

        private string _databasePath;
        private DataTable _table;
        private Dictionary<int, Dictionary<int, string>> _productTypeNames;
        /// <summary>
        /// Column name and SQL type pairs for the search table, in column order; both path-taking
        /// constructors fill it with the same eight columns.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> _searchTableFields;
        /// <summary>
        /// Created lazily by AddErrorToList, so it stays null until the first error is recorded.
        /// </summary>
        private List<EntryError> _errors;
        /// <summary>
        /// Set by UpdateSearchTableInDB; while true, a non-overwriting build deletes existing rows
        /// for the target ids before refilling.
        /// </summary>
        private bool _isUpdate;
        private SearchTableType _searchTableType;
        /// <summary>
        /// Stays the default token unless the constructor that takes a CancellationToken is used.
        /// </summary>
        private CancellationToken _cancellationToken;

        private readonly List<KeyValuePair<ProductParts, SearchCategories>> _unimplementedCombinations =
            new List<KeyValuePair<ProductParts, SearchCategories>>();


        public int LangId { get; private set; }

        /// <summary>
        /// Returns a fresh copy on each call, so callers cannot change the internal list through
        /// it.
        /// </summary>
        public List<KeyValuePair<ProductParts, SearchCategories>> UnimplementedCombinations
        {
            get { return new List<KeyValuePair<ProductParts, SearchCategories>>(_unimplementedCombinations); }
        }

        /// <summary>
        /// SearchTableManager constructor
        /// </summary>
        /// <param name="path">Path to the database</param>
        /// <param name="passwd">Password for the database</param>
        public SearchTableManager(string path, string passwd)
            : this(path, passwd, SearchTableType.SearchTable)
        {
        }

        /// <summary>
        /// Runs the parameterless constructor first for the worker and list setup, then fixes the
        /// database location, table type and name templates.
        /// </summary>
        public SearchTableManager(string path, string passwd, SearchTableType searchTableType)
            : this()
        {           
            _databasePath = path;
            _databasePassword = passwd;
          
            // The access object is built once here; changing DbPath or Passwd afterwards does not
            // rebuild it.
            _oleDatabaseAccess = new OleDatabaseAccess(_databasePath, _databasePassword);

            _searchTableType = searchTableType;
            _searchTableFields = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ArticleNodeId", "INT"),
                new KeyValuePair<string, string>("LanguageId", "INT"),
                new KeyValuePair<string, string>("ProductPart", "VARCHAR(255)"),
                new KeyValuePair<string, string>("Category", "VARCHAR(255)"),
                new KeyValuePair<string, string>("Value", "MEMO"),
                new KeyValuePair<string, string>("NumericValue", "DOUBLE"),
                new KeyValuePair<string, string>("Id", "INT"),
                new KeyValuePair<string, string>("ParentId", "INT")
            };

            // Set before the switch, so it is already changed when an unsupported type makes the
            // constructor throw.
            SqlCommands.SearchTableType = searchTableType;

            // Replaces the default name templates from the field initializers; each template has a
            // {0} placeholder to be filled by String.Format.
            switch (searchTableType)
            {
                case SearchTableType.SearchTable:
                    _searchTableDbName = "SearchTable";
                    _searchTableName = "SearchTable{0}";
                    _xmlSchemaFileName = "SearchTableSchema({0}).xml";
                    _xmlTableFileName = "SearchTable({0}).xml";
                    _zipFileName = "SearchTable({0}).zip";
                    break;
                case SearchTableType.LampSearchTable:
                    _searchTableDbName = "LampSearchTable";
                    _searchTableName = "LampSearchTable{0}";
                    _xmlSchemaFileName = "LampSearchTableSchema({0}).xml";
                    _xmlTableFileName = "LampSearchTable({0}).xml";
                    _zipFileName = "LampSearchTable({0}).zip";
                    break;
                default:
                    // Any enum value other than the two handled ones fails at construction, so no
                    // instance exists with an unknown table type.
                    throw new NotImplementedException(String.Format("Unsupported SearchTableType {0}", searchTableType));
            }
        }

        /// <summary>
        /// Same setup as the three-argument constructor, plus the cancellation token stored for the
        /// build.
        /// </summary>
        public SearchTableManager(string path, string passwd, SearchTableType searchTableType, CancellationToken cancellationToken)
            : this()
        {
            _cancellationToken = cancellationToken;
            _databasePath = path;
            _databasePassword = passwd;

            _oleDatabaseAccess = new OleDatabaseAccess(_databasePath, _databasePassword);

            _searchTableType = searchTableType;
            _searchTableFields = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("ArticleNodeId", "INT"),
                new KeyValuePair<string, string>("LanguageId", "INT"),
                new KeyValuePair<string, string>("ProductPart", "VARCHAR(255)"),
                new KeyValuePair<string, string>("Category", "VARCHAR(255)"),
                new KeyValuePair<string, string>("Value", "MEMO"),
                new KeyValuePair<string, string>("NumericValue", "DOUBLE"),
                new KeyValuePair<string, string>("Id", "INT"),
                new KeyValuePair<string, string>("ParentId", "INT")
            };

            SqlCommands.SearchTableType = searchTableType;

            switch (searchTableType)
            {
                case SearchTableType.SearchTable:
                    _searchTableDbName = "SearchTable";
                    _searchTableName = "SearchTable{0}";
                    _xmlSchemaFileName = "SearchTableSchema({0}).xml";
                    _xmlTableFileName = "SearchTable({0}).xml";
                    _zipFileName = "SearchTable({0}).zip";
                    break;
                case SearchTableType.LampSearchTable:
                    _searchTableDbName = "LampSearchTable";
                    _searchTableName = "LampSearchTable{0}";
                    _xmlSchemaFileName = "LampSearchTableSchema({0}).xml";
                    _xmlTableFileName = "LampSearchTable({0}).xml";
                    _zipFileName = "LampSearchTable({0}).zip";
                    break;
                default:
                    throw new NotImplementedException(String.Format("Unsupported SearchTableType {0}", searchTableType));
            }
        }

        /// <summary>
        /// SearchTableManager constructor
        /// </summary>
        public SearchTableManager()
        {
            // Starts empty, so MultipleValueCriteria is never null after construction.
            MultipleValueCriteria = new List<MultiValueInformation>();

            // Progress reporting and cancellation are enabled, so the worker may call
            // ReportProgress and honour CancelAsync.
            _backgroundWorker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };
            _backgroundWorker.DoWork += m_BW_DoWork;
            _backgroundWorker.ProgressChanged += m_BW_ProgressChanged;
            _backgroundWorker.RunWorkerCompleted += m_BW_RunWorkerCompleted;
        }

        /// <summary>
        /// the database path
        /// </summary>
        public string DbPath
        {
            get { return _databasePath; }
            // Affects only members that open their own connection from _databasePath, such as
            // DoesTableExist, IsTableEmpty and GetAllLampNodeIds, not the shared access object.
            set { _databasePath = value; }
        }

        /// <summary>
        /// the database password
        /// </summary>
        public string Passwd
        {
            get { return _databasePassword; }
            // Used by DoesTableExist and IsTableEmpty for their own connections; the shared access
            // object keeps the constructor password.
            set { _databasePassword = value; }
        }

        /// <summary>
        /// Determines whether this instance is used to update the search table.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is used to update the search table; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpdate
        {
            get { return _isUpdate; }
        }

        /// <summary>
        /// List of errors
        /// </summary>
        public List<EntryError> Errors
        {
            // May return null when no error has been added.
            get { return _errors; }
        }

        public List<MultiValueInformation> MultipleValueCriteria { get; private set; }

        /// <summary>
        /// Event "OnFinished" is called when the work is done. The e.Result can be casted to NonQueryResult
        /// </summary>
        [Description("is called when the work is done. The e.Result can be casted to NonQueryResult")]
        public event RunWorkerCompletedEventHandler OnFinished;

        /// <summary>
        /// Reports the progress of creating the SearchTable in percent.
        /// </summary>
        [Description("reports the process percentage of creating the SearchTable")]
        public event ProgressChangedEventHandler OnProgressChanged;

        public DataTable SearchTable
        {
            get { return _table; }
        }

        /// <summary>
        /// updates the "DBTimeStamp" field in an existing database to identify actuality of SearchTable. If the field does not exist, it is created. 
        /// </summary>
        public void SetDatabaseStatus()
        {
            var data = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            // The timestamp is DateTime.UtcNow.Ticks stored as a 64-bit integer, so later values
            // compare numerically.
            data.Add(new OleDatabaseCommandParameter("Value:", OleDbType.BigInt, DateTime.UtcNow.Ticks));
            data.Add(new OleDatabaseCommandParameter("Property:", OleDbType.VarWChar, "DBTimeStamp"));
            if (_oleDatabaseAccess.ExecuteDBNonQuery("UPDATE _DatabaseStatus SET [Value]=[Value:] WHERE Property=[Property:]", data, false) < 1)
                _oleDatabaseAccess.ExecuteDBNonQuery("INSERT INTO _DatabaseStatus ([Value], [Property]) VALUES ([Value:], [Property:])", data, false);

            // A new parameter collection is built because both parameter values change for the
            // DBType row.
            data = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            data.Add(new OleDatabaseCommandParameter("Value:", OleDbType.VarWChar, "Catalogue"));
            data.Add(new OleDatabaseCommandParameter("Property:", OleDbType.VarWChar, "DBType"));
            if (_oleDatabaseAccess.ExecuteDBNonQuery("UPDATE _DatabaseStatus SET [Value]=[Value:] WHERE Property=[Property:]", data, false) < 1)
                _oleDatabaseAccess.ExecuteDBNonQuery("INSERT INTO _DatabaseStatus ([Value], [Property]) VALUES ([Value:], [Property:])", data, false);
        }

        #region SearchTable

        /// <summary>
        /// Forces recreation and adds SearchTable-Entries for langIds and handles logging
        /// </summary>
        /// <param name="langIds">Languages to build SearchTableRows for</param>
        /// <param name="articleIds">List of ArticleNodeIds to build rows for</param>
        /// <returns>Whether successful, and if not, the error code.</returns>
        public NonQueryResult BuildSearchTableInDb(IEnumerable<int> langIds, List<KeyValuePair<ProductParts, SearchCategories>> infosToUse, List<int> articleIds, bool overwrite, bool alwaysRefill)
        {
            // Same as the six-argument overload with nagMode set to false.
            return BuildSearchTableInDb(langIds, infosToUse, articleIds, overwrite, alwaysRefill, false);
        }

        // method is not safe for append, or rather overrid should not be true!
        /// <summary>
        /// Forces recreation and adds SearchTable-Entries for langIds and handles logging
        /// </summary>
        /// <param name="langIds">Languages to build SearchTableRows for</param>
        /// <param name="infosToUse">pairs of product parts and search categories for which values are to be fetched. No pairs dummy.</param>
        /// <param name="articleIds">List of ArticleNodeIds to build rows for</param>
        /// <param name="nagMode">Switch for special treatment, passed on to the background work.</param>
        /// <returns>Whether successful, and if not, the error code.</returns>
        public NonQueryResult BuildSearchTableInDb(IEnumerable<int> langIds, List<KeyValuePair<ProductParts, SearchCategories>> infosToUse, List<int> articleIds, bool overwrite, bool alwaysRefill, bool nagMode)
        {
            // All three inputs are checked before any connection is opened, so a null argument
            // throws without side effects.
            if (langIds == null)
                throw new ArgumentNullException("langIds");
            if (infosToUse == null)
                throw new ArgumentNullException("infosToUse");
            if (articleIds == null)
                throw new ArgumentNullException("articleIds");
            // Records whether the shared connection was already open; only when it was not does
            // this method open it.
            var toClose = _oleDatabaseAccess.State == ConnectionState.Open;

            // Stays the result if opening the connection fails, and is then reported through the
            // completion handler.
            var result = NonQueryResult.OpenDBConnectionFailed;
            if (!toClose) _oleDatabaseAccess.OpenDBConnection();
            if (_oleDatabaseAccess.State == ConnectionState.Open)
            {
                _logger.Info("Creating SearchTableStructure");
                result = CreateSearchTableStructure(overwrite);
                // The inner if belongs to this one. Old rows for articleIds are deleted only when
                // not overwriting, the structure step did not return Exists, and either
                // alwaysRefill or _isUpdate is set; DeleteEntries then supplies the result.
                if (!overwrite && result != NonQueryResult.Exists)
                    if (alwaysRefill || _isUpdate) result = DeleteEntries(articleIds);
                // The worker starts only on Zero. For example, with overwrite false and the
                // structure step returning Exists, no delete runs, result stays Exists, and
                // completion is reported at once with Exists.
                if (result == NonQueryResult.Zero)
                {
                    _logger.Info("Starting Backgroundworker");
                    // RunWorkerAsync throws InvalidOperationException if the worker is still busy
                    // from an earlier build.
                    _backgroundWorker.RunWorkerAsync(new BwArgument(articleIds, infosToUse, langIds, nagMode));
                }
                else
                    m_BW_RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(result, null, false));
            }
            else
                m_BW_RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(result, null, false));

            // Zero only means the background work was started; the final outcome arrives through
            // OnFinished.
            return result;
        }

        /// <summary>
        /// Forces recreation and adds SearchTable-Entries for langIds and handles logging
        /// </summary>
        /// <returns>Whether successful, and if not, the error code.</returns>
        public NonQueryResult BuildSearchTableInDb(IEnumerable<int> langIds, List<KeyValuePair<ProductParts, SearchCategories>> infosToUse, bool overwrite, bool alwaysRefill)
        {
            // Same as the five-argument overload with nagMode set to false.
            return BuildSearchTableInDb(langIds, infosToUse, overwrite, alwaysRefill, false);
        }

        /// <summary>
        /// Collects the distinct lamp IDs through a separate DBA connection opened from
        /// _databasePath. It returns RowsAffected on success, even with an empty list, IOEx if
        /// GetLampList throws, and OpenDBConnectionFailed if it returns null without throwing.
        /// </summary>
        private QueryResult GetAllLampNodeIds(out List<int> lampNodeIds)
        {
            var result = QueryResult.OpenDBConnectionFailed;
            lampNodeIds = new List<int>();
            var dba = new DBA(_databasePath);
            StructureCacheSettings.SetDbaCache(dba);
            dba.OpenDBConnection();
            DataTable lamps;
            var lampIds = new Dictionary<int, int>();
            try
            {
                lamps = dba.GetLampList(0, false, false);
            }
            catch
            {
                lamps = null;
                result = QueryResult.IOEx;
            }
            finally
            {
                // The DBA connection is closed whether or not the lamp list could be read.
                dba.CloseDBConnection();
            }
            if (lamps != null)
            {
                foreach (DataRow lamp in lamps.Rows)
                {
                    var lampId = Convert.ToInt32(lamp["ID"]);
                    // Keying by the ID removes duplicates, so rows with IDs 5, 5 and 7 give the
                    // two ids 5 and 7.
                    lampIds[lampId] = lampId;
                }
                lampNodeIds = new List<int>(lampIds.Keys);
                result = QueryResult.RowsAffected;
            }
            return result;
        }

        /// <summary>
        /// Forces recreation and adds SearchTable-Entries for langIds and handles logging
        /// </summary>
        /// <param name="langIds">Languages to build SearchTableRows for</param>
        /// <returns>Whether successful, and if not, the error code.</returns>
        public NonQueryResult BuildSearchTableInDb(IEnumerable<int> langIds, List<KeyValuePair<ProductParts, SearchCategories>> infosToUse, bool overwrite, bool alwaysRefill, bool nagMode)
        {
            // Picks the id source by table type: article node ids for the ordinary search table,
            // all lamp ids for the lamp search table.
            List<int> articleIds;
            QueryResult queryResult;
            if (_searchTableType == SearchTableType.SearchTable)
                queryResult = GetArticleNodeIdListForTableBuilding(out articleIds);
            else if (_searchTableType == SearchTableType.LampSearchTable)
                queryResult = GetAllLampNodeIds(out articleIds);
            else
                throw new NotImplementedException(_searchTableType.ToString());

            // Only a successful id query goes on to the build, and only then is OnFinished raised;
            // on failure this method returns without calling the completion handler.
            if (queryResult == QueryResult.RowsAffected)
                return BuildSearchTableInDb(langIds, infosToUse, articleIds, overwrite, alwaysRefill, nagMode);
            // A failed id query is mapped onto NonQueryResult: IOEx becomes Exists, and any other
            // result becomes OpenDBConnectionFailed.
            return queryResult == QueryResult.IOEx ? NonQueryResult.Exists : NonQueryResult.OpenDBConnectionFailed;
        }

        #endregion

        /// <summary>
        /// Marks the instance as updating, deletes rows for deleteList (its result is ignored),
        /// then rebuilds for the added and changed ids. Because _isUpdate is now true and overwrite
        /// is false, the build deletes rows for addList too before refilling, unless the structure
        /// step returns Exists.
        /// </summary>
        public NonQueryResult UpdateSearchTableInDB(IEnumerable<int> langIds, List<KeyValuePair<ProductParts, SearchCategories>> infosToUse, List<int> deleteList, List<int> changeList, List<int> addList)
        {
            _isUpdate = true;
            DeleteEntries(deleteList);
            // Appends to the caller's addList in place, so the caller sees changeList's ids added
            // to it.
            addList.AddRange(changeList);
            return BuildSearchTableInDb(langIds, infosToUse, addList, false, false);
        }

        /// <summary>
        /// Creates the error list on first use, so Errors is null only while no error has been
        /// recorded.
        /// </summary>
        private void AddErrorToList(EntryError error)
        {
            if (_errors == null)
                _errors = new List<EntryError>();
            _errors.Add(error);
        }

        /// <summary>
        /// Does a test query to test wether the table exists
        /// </summary>
        /// <returns>True if the table exists</returns>
        public bool DoesTableExist(string tableName)
        {
            // Uses a separate connection from _databasePath and _databasePassword and closes it in
            // every case; any exception counts as the table not existing.
            var result = false;
            DataTable table = null;
            var connect = new OleDatabaseConnection(_databasePath, _databasePassword);
            try
            {
                connect.Open();
                if (connect.State == ConnectionState.Open)
                    table = connect.Reference.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, tableName, "TABLE" });
                result = (table != null && table.Rows.Count > 0);
            }
            catch
            {
                result = false;
            }
            finally
            {
                connect.Close();
            }

            return result;
        }

        /// <summary>
        /// Counts ArticleNodeID values in the named table; the result is true unless a count above
        /// zero is read, so a missing table or a failed query also yields true.
        /// </summary>
        public bool IsTableEmpty(string tableName)
        {
            var result = true;
            var connect = new OleDatabaseConnection(_databasePath, _databasePassword);
            try
            {
                connect.Open();
                if (connect.State == ConnectionState.Open)
                    using (var command = new OleDatabaseCommand(connect.Reference, $"SELECT COUNT(ArticleNodeID) FROM {tableName};"))
                    {
                        var answer = command.Execute();
                        // Only a DataTable answer is inspected; any other answer leaves the result
                        // true.
                        if (answer is DataTable)
                            result = ((DataTable)answer).Rows.Count == 0 || Convert.ToInt32(((DataTable)answer).Rows[0][0]) == 0;
                    }
            }
            catch
            {
                result = true;
            }
            finally
            {
                connect.Close();
            }

            return result;
        }

        /// <summary>
        /// Checks if a language with the appropriate LCID is in the SearchTable
        /// </summary>
        /// <param name="lcid">LCID of the language</param>
        /// <returns>
        /// Does it contain
        /// </returns>
        public bool IsLangIdInDatabase(int lcid)
        {
            // Runs a scalar count query for the language on the shared connection. Only a boxed
            // int greater than zero counts as found, and the connection is closed afterwards only
            // if this method opened it.
            var result = false;
            var toClose = _oleDatabaseAccess.State == ConnectionState.Open;
            if (!toClose) _oleDatabaseAccess.OpenDBConnection();
            try
            {
                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    var sqlParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                        {
                            new OleDatabaseCommandParameter("langId", OleDbType.Integer, lcid)
                        };
                    var table = _oleDatabaseAccess.ExecuteScalarDBQuery(SqlCommands.CheckLangDepInfosForLanguage, sqlParams, false);
                    if (table is int && (int)table > 0)
                        result = true;
                }
            }
            catch
            {
                result = false;
            }
            finally
            {
                // Leaves a connection that was already open as it was, so callers holding it open
                // can go on using it.
                if (!toClose) _oleDatabaseAccess.CloseDBConnection();
            }
            return result;
        }

        /// <summary>
        /// Checks if a language with the appropriate LCID has values in the SearchTable
        /// </summary>
        /// <param name="lcid">LCID of the language</param>
        /// <returns>
        /// Does it have values
        /// </returns>
        public bool IsLangIdInSearchTable(int lcid)
        {
            // Same connection handling as IsLangIdInDatabase, but any row returned by the language
            // query counts as the language having values.
            var result = false;
            var toClose = _oleDatabaseAccess.State == ConnectionState.Open;
            if (!toClose) _oleDatabaseAccess.OpenDBConnection();
            try
            {
                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    var sqlParams = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                        {
                            new OleDatabaseCommandParameter("langId", OleDbType.Integer, lcid)
                        };
                    using (var table = _oleDatabaseAccess.ExecuteDBQuery(SqlCommands.CheckSearchTableForLanguage, sqlParams, false))
                        result = table != null && table.Rows.Count > 0;
                }
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (!toClose) _oleDatabaseAccess.CloseDBConnection();
            }
            return result;
        }

        /// <summary>
        /// These defaults hold only for the parameterless constructor; the other constructors
        /// replace them according to the table type.
        /// </summary>
        private readonly string _searchTableDbName = "SearchTable";
        private readonly string _searchTableName = "SearchTable{0}";
        private readonly string _xmlSchemaFileName = "SearchTableSchema({0}).xml";
        private readonly string _xmlTableFileName = "SearchTable({0}).xml";
        /// <summary>
        /// Like the other templates, it is a String.Format pattern with one {0} placeholder.
        /// </summary>
        private readonly string _zipFileName = "SearchTable({0}).zip";

        /// <summary>
        /// used to access the database
        /// </summary>
        private string _databasePassword = string.Empty;
        /// <summary>
        /// several member functions depend on rough checks, which are done every 1000 articles - default
        /// the user can change it of course
        /// </summary>
        private int _compressionArticleInterval = 1000;

        private readonly Hashtable _lampCache = new Hashtable();
        private readonly Hashtable _mountingTypeNameCache = new Hashtable();

        /// <summary>
        /// Gets the available information(product parts and search categories) for an ArticleNodeId and a language.
        /// </summary>
        /// <param name="langId">LanguageId for which the information is given</param>
        /// <param name="table">DataTable about which information is available for the specified ArticleNodeIds.</param>
        /// <returns>Whether the method was successful.</returns>
        public QueryResult GetArticleInfoTable(int langId, out DataTable table)
        {
            // Unfiltered read for all article ids, with overrideExisting false and no final
            // argument.
            return GetArticleInfoTable(langId, out table, null, false, null);
        }

        public QueryResult GetNewArticleInfoTable(int langId, out DataTable table)
        {
            // Same as the unfiltered read but passes true for overrideExisting.
            return GetArticleInfoTable(langId, out table, null, true, null);
        }

        /// <summary>
        /// Restricts the result to filteredArticleIds; passing null gives the same call as the
        /// unfiltered overload.
        /// </summary>
        public QueryResult GetArticleInfoTable(int langId, out DataTable table, List<int> filteredArticleIds)
        {
            return GetArticleInfoTable(langId, out table, filteredArticleIds, false, null);
        }

        /// <summary>
        /// Passes the caller's filter and override flag on, with null as the final argument.
        /// </summary>
        public QueryResult GetArticleInfoTable(int langId, out DataTable table, List<int> filteredArticleIds, bool overrideExisting)
        {
            return GetArticleInfoTable(langId, out table, filteredArticleIds, overrideExisting, null);
        }
    }
}
