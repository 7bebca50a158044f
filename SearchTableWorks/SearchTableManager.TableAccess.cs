/*
 * Builds and serves SearchTableManager's in-memory search table, _table, whose rows each hold one
 * ProductPart, Category, Value, NumericValue or Id for one ArticleNodeId. The table comes either
 * from a zipped XML cache beside the database or from PreFilterDbTable, and it is reloaded when
 * the requested language differs from LangId. GetArticleInfoTable pivots those rows into one row
 * per article, and GetArticleNodeIdList filters them into a list of distinct article ids. The
 * private helpers run schema and delete statements against _oleDatabaseAccess, opening the
 * connection when it is closed and restoring its earlier open state afterwards. WriteArticles
 * feeds articles to WriteArticleInSearchTable while reporting progress to a background worker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Dial.Data.OleDatabases;
using Dial.Infrastructure.Logging;
using ZipDeCompressor;

using Structure;

using SearchTableWorksEnums;
using StructureEnums;
using File = System.IO.File;

namespace SearchTableWorks
{
    public partial class SearchTableManager : IDisposable
    {
        /// <summary>
        /// Prepares the production of the Photometry information in a DataTable. Information for a Lamp in the different ProductParts and 
        /// Searchcategories given in infolist are linked and are stored in one row of the DataTable together with LDC, Text- and PictureId.
        /// </summary>
        /// <param name="langId">LCID for which the article information should be returned</param>
        /// <param name="table">Returned table of article information</param>
        /// <param name="filteredArticleIds">List of ArticleInfo.ArticleInfoIds which should be handled. if empty all ArticleInfoIds in the
        /// SearchTable will be handled.</param>
        /// <param name="overrideExisting">if true all data of the searchTable will be freshly read from the SearchTable.</param>
        /// <param name="infoList">KeyValuepair of IndexSortingCategory and photometric Category to select photometric data from the searchtable. NULL: Value_Id and LDC are returned.</param>
        /// <returns>
        ///     Succeeded: everything went ok
        ///     Failed: something by opening or reading the directory went wrong => exception was thrown.
        /// </returns>
        public QueryResult GetArticleInfoTable(int langId, out DataTable table, List<int> filteredArticleIds, bool overrideExisting,
           List<KeyValuePair<ProductParts, SearchCategories>> infoList)
        {
            // The result stays Succeeded unless the XML cache fails and PreFilterDbTable reports
            // something else.
            QueryResult result = QueryResult.Succeeded;
            table = null;

            // Reload when nothing is loaded, when the caller forces it, or when the loaded table
            // belongs to another language.
            if (_table == null || overrideExisting || LangId != langId)
            {
                // The zipped XML cache is tried first. A failed read leaves _table as a new empty
                // table, and the database is then pre-filtered instead.
                if (!ReadLanguageDependendXmlTable(langId))
                {
                    result = PreFilterDbTable(langId);
                }
            }

            if (result != QueryResult.Succeeded)
            {
                return result;
            }

            List<int> artIdList;
            bool isArtListEmpty = false;
            // Only a null list turns article filtering off, and isArtListEmpty records that case.
            if (filteredArticleIds == null)
            {
                isArtListEmpty = true;
                artIdList = new List<int>();
            }
            else
            {
                artIdList = filteredArticleIds;
                result = QueryResult.Succeeded;
            }

            // BinarySearch in the row loop needs ascending order. When the caller passed a list,
            // that list itself is sorted in place, because artIdList refers to the same object.
            artIdList.Sort();


            var productParts = new List<string>();
            var categories = new List<string>();

            // Create extra fields for each category and productpart given in infolist and an Article_LDC field
            if (result == QueryResult.Succeeded)
            {
                // A fresh output table is built on each call, so earlier results handed to callers
                // are not touched.
                table = new DataTable();

                // ArticleNodeId only gets a column for the Lamp and SearchTable table types, yet
                // each new row below writes to it.
                if (_searchTableType == SearchTableType.Lamp || _searchTableType == SearchTableType.SearchTable)
                {
                    table.Columns.Add("ArticleNodeId");
                }

                // These fixed columns are filled from special rows: Article_LDC takes the Id of an
                // Article_LeoID row, and Article_Picture takes the Id of an Article_ArtPicID row.
                table.Columns.Add("Article_LDC");
                table.Columns.Add("Article_DescriptionId");
                table.Columns.Add("Article_Picture");

                // A null infoList becomes the single pair (Article, Id). Its field name
                // "Article_Id" matches the case-insensitive "Article_ID" exclusion below, so only
                // the fixed columns appear, while the Article product part still lets the LDC and
                // picture rows through. The caller's variable stays null.
                if (infoList == null)
                {
                    infoList = new List<KeyValuePair<ProductParts, SearchCategories>>();
                    infoList.Add(new KeyValuePair<ProductParts, SearchCategories>(ProductParts.Article, SearchCategories.Id));
                }

                // Criteria whose multiple values may be joined with a delimiter.
                string fieldName;
                // Maps "ProductPart_Category" to its multi-value criterion, with the first
                // criterion per field name kept. PrintedItems is reset on the shared criterion
                // object, so the count covers every article joined during this call, not each row.
                var multiValueDictionary = new Dictionary<string, MultiValueInformation>();
                if (MultipleValueCriteria != null)
                {
                    foreach (var multiPartInformation in MultipleValueCriteria)
                    {
                        fieldName = $"{multiPartInformation.ProductPart}_{multiPartInformation.SearchCategory}";
                        if (!multiValueDictionary.ContainsKey(fieldName))
                        {
                            // Resetting the counter here means CanBePrinted is judged against
                            // joins made in this call only.
                            multiPartInformation.PrintedItems = 0;
                            multiValueDictionary.Add(fieldName, multiPartInformation);
                        }
                    }
                }

                string tmpproductPart;
                string tmpCategory;
                // Both hashtables act as sets of names. A storage row passes when its product part
                // is in the first set and its category is in the second, so pairs never requested
                // together can also pass. The column check further down drops those.
                var usedInLinkedList = new Hashtable();
                {
                    var usedOutLinkedList = new Hashtable();
                    {
                        foreach (var pair in infoList)
                        {
                            tmpproductPart = pair.Key.ToString();
                            tmpCategory = pair.Value.ToString();
                            if (!usedInLinkedList.ContainsKey(tmpproductPart))
                            {
                                usedInLinkedList.Add(tmpproductPart, null);
                                productParts.Add(tmpproductPart);
                            }

                            if (!usedOutLinkedList.ContainsKey(tmpCategory))
                            {
                                usedOutLinkedList.Add(tmpCategory, null);
                                categories.Add(tmpCategory);
                            }

                            fieldName = $"{pair.Key}_{pair.Value}";
                            // Each requested pair except Article_ID gets one string column, and
                            // duplicate pairs add it once.
                            if (string.Compare(fieldName, "Article_ID", true) != 0 && !table.Columns.Contains(fieldName))
                            {
                                table.Columns.Add(fieldName);
                            }

                        }

                        // These columns are mandatory for a distinct result.
                        {
                            // LeoID, DescriptionId and ArtPicID are added only to the category
                            // set. The Article_LDC and Article_Picture rows therefore pass the
                            // filter only when some infoList pair uses the Article product part.
                            var stringToHandle = "LeoID";
                            if (!usedOutLinkedList.ContainsKey(stringToHandle))
                            {
                                usedOutLinkedList.Add(stringToHandle, null);
                                categories.Add(stringToHandle);
                            }

                            stringToHandle = "DescriptionId";
                            if (!usedOutLinkedList.ContainsKey(stringToHandle))
                            {
                                usedOutLinkedList.Add(stringToHandle, null);
                                categories.Add(stringToHandle);
                            }

                            stringToHandle = "ArtPicID";
                            if (!usedOutLinkedList.ContainsKey(stringToHandle))
                            {
                                usedOutLinkedList.Add(stringToHandle, null);
                                categories.Add(stringToHandle);
                            }

                            // At this point the out table already has its columns, so a caller
                            // receiving Failed still gets a non-null, empty table.
                            if (_table == null)
                            {
                                return QueryResult.Failed;
                            }

                            DataRow articleRow;
                            int articleId;
                            // Keys are article ids and values are their output rows, so every
                            // storage row of one article merges into the same output row.
                            var articleIdRows = new Dictionary<int, DataRow>();
                            foreach (DataRow storageRow in _table.Rows)
                            {
                                // Skip rows whose product part or category appears in no requested
                                // pair.
                                if (!(usedInLinkedList.ContainsKey(storageRow["ProductPart"].ToString())
                                    && usedOutLinkedList.ContainsKey(storageRow["Category"].ToString())))
                                {
                                    continue;
                                }

                                //  process only items in range, ignore the others
                                articleId = (int)storageRow["ArticleNodeId"];
                                // A negative BinarySearch result means the id is absent from the
                                // sorted filter list. The (int) cast above throws if ArticleNodeId
                                // is stored as another type.
                                if (!isArtListEmpty &&  (artIdList.BinarySearch(articleId) < 0)) {
                                     continue;
                                }
                              
                                // Create if necessary and get the row for the lamp
                                if (articleIdRows.ContainsKey(articleId))
                                {
                                    articleRow = articleIdRows[articleId];
                                }
                                else
                                {
                                    // The first storage row seen for an article creates its output
                                    // row. Rows keep the order in which articles first appear in
                                    // _table.
                                    articleRow = table.NewRow();
                                    articleRow["ArticleNodeId"] = articleId;
                                    table.Rows.Add(articleRow);
                                    articleIdRows.Add(articleId, articleRow);
                                }

                                // Set the new values for that row
                                fieldName = $"{storageRow["ProductPart"]}_{storageRow["Category"]}";
                                // Both special fields are read from Id, not from Value, and they
                                // also fall through to the general column check.
                                if (fieldName == "Article_LeoID")
                                {
                                    articleRow["Article_LDC"] = storageRow["Id"];
                                }
                                if (fieldName == "Article_ArtPicID")
                                {
                                    articleRow["Article_Picture"] = storageRow["Id"];
                                }
                                // Precedence for the cell is: non-empty Value text, then a
                                // non-null NumericValue, then Id.
                                if (table.Columns.Contains(fieldName))
                                {
                                    if (!string.IsNullOrEmpty(storageRow["Value"].ToString()))
                                    {
                                        // A second, different text value is joined only for
                                        // multi-value criteria whose CanBePrinted allows it. For
                                        // example, "E27" followed by "GU10" with delimiter ";"
                                        // gives "E27;GU10". The comparison is against the whole
                                        // cell text built so far.
                                        if ((articleRow[fieldName] is string)
                                            && !string.IsNullOrEmpty(articleRow[fieldName] as string)
                                            && !string.Equals(articleRow[fieldName] as string, storageRow["Value"] as string)
                                            && multiValueDictionary.ContainsKey(fieldName)
                                            && multiValueDictionary[fieldName].CanBePrinted)
                                        {
                                            multiValueDictionary[fieldName].PrintedItems++;
                                            // PrintedItems counts each join, which is what
                                            // CanBePrinted is checked against on later rows.
                                            articleRow[fieldName] = $"{articleRow[fieldName]}{multiValueDictionary[fieldName].Delimiter}{storageRow["Value"]}";
                                        }
                                        else
                                        {
                                            // Without a join, a later storage row for the same
                                            // field replaces the earlier value, so the last row in
                                            // _table order wins.
                                            articleRow[fieldName] = storageRow["Value"];
                                        }
                                    }
                                    else if (storageRow["NumericValue"] != DBNull.Value)
                                    {
                                        articleRow[fieldName] = storageRow["NumericValue"];
                                    }
                                    else
                                    {
                                        articleRow[fieldName] = storageRow["Id"];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Delegates to the five-argument overload and then passes the table to
        /// DataTableSorter.Sort with orderBy, whatever result came back.
        /// </summary>
        public QueryResult GetArticleInfoTable(int langId, out DataTable table, List<int> filteredArticleIds, bool overrideExisting,
            List<KeyValuePair<ProductParts, SearchCategories>> infoList, string orderBy)
        {
            QueryResult result = GetArticleInfoTable(langId, out table, filteredArticleIds, overrideExisting, infoList);

            DataTableSorter.Sort(ref table, orderBy, false);

            return result;
        }

        /// <summary>
        /// Returns a copy of the internal search table.
        /// If the search table doesn't exist, the method re-generates the search table again.
        /// </summary>
        /// <param name="langId">LCID for which the article information should be returned</param>
        /// <param name="table">Returned table</param>
        /// <returns>Information, if the internal search table was re-generated or not.</returns>
        public QueryResult GetSearchTableFromDb(int langId, out DataTable table)
        {
            // NothingChanged tells the caller the loaded table was reused. This overload never
            // tries the XML cache.
            QueryResult result = QueryResult.NothingChanged;

            // Read the database structure if needed
            if (_table == null || LangId != langId)
            {
                result = PreFilterDbTable(langId);
            }

            if (_table != null)
            {
                // Copy gives the caller its own structure and data, so edits to it leave the
                // internal table unchanged.
                table = _table.Copy();
            }
            else
            {
                table = null;
            }

            return result;
        }

        /// <summary>
        /// Returns the internal search table DataTable.
        /// If the search table doesn't exist, the method re-generates the search table again.
        /// (You get no information about the internal state, so use the version GetSearchTableFromDb with an outs parameter).
        /// </summary>
        /// <param name="langId">LCID to select the search table.</param>
        /// <returns>Internal table DataTable.</returns>
        public DataTable GetSearchTableFromDb(int langId)
        {
            // Read the database structure if needed
            if (_table == null || LangId != langId)
            {
                // The XML cache is tried first here. A failed PreFilterDbTable is not reported, so
                // the caller may get an empty or null table.
                if (!ReadLanguageDependendXmlTable(langId))
                {
                   PreFilterDbTable(langId);
                }
            }

            // LangId is set to the requested language even when loading failed, so the next call
            // with the same langId will not reload a non-null table.
            LangId = langId;

            // Returns the internal instance itself, not a copy, so changes by the caller alter the
            // cached table.
            return _table;
        }
        /// <summary>
        /// Collects the distinct ArticleNodeIds of rows matching entry, or of every row when entry
        /// is null. On success the out list is non-null and unsorted. On a thrown exception it is
        /// null, and if no table exists after loading it is an empty list.
        /// </summary>
        public QueryResult GetArticleNodeIdList(int langId, SearchTableEntry entry, out List<int> articleIds)
        {
            articleIds = null;

            if (_table == null || LangId != langId)
            {
                // Unlike the other loaders, this path goes straight to PreFilterDbTable and never
                // tries the XML cache.
                QueryResult result = PreFilterDbTable(langId);
                if (result != QueryResult.Succeeded)
                {
                    return result;
                }
            }

            try
            {
                articleIds = new List<int>();
                // Reached when PreFilterDbTable reports success without producing a table.
                if (_table == null)
                {
                    return QueryResult.Failed;
                }

                DataRow[] tableFilter;

                if (entry != null)
                {
                    string searchString;
                    string sortString;
                    // The generated filter is in DataTable.Select expression syntax, not SQL sent
                    // to the database.
                    CreateSearchSortString(entry, out searchString, out sortString);
                    tableFilter = _table.Select(searchString, sortString);
                }
                else
                {
                    // With no entry, every row is taken, copied into an array of the same size.
                    tableFilter = new DataRow[_table.Rows.Count];
                    _table.Rows.CopyTo(tableFilter, 0);
                }

                // The dictionary serves as a set: writing the same id again only overwrites it.
                var articleIdList = new Dictionary<int, int>();

                int artId;
                foreach (DataRow row in tableFilter)
                {
                    // Remove duplicated entries with dictionary
                    artId = (int)row["ArticleNodeId"];
                    articleIdList[artId] = artId;
                }

                // Ids come out in dictionary key order, so the sort string passed to Select does
                // not fix the id order.
                articleIds.AddRange(articleIdList.Keys);

                return QueryResult.Succeeded;
            }
            catch
            {
                // Any failure, such as a filter expression Select rejects or an ArticleNodeId of
                // another type, yields a null list.
                articleIds = null;
                return QueryResult.Failed;
            }
        }


        /// <summary>
        /// Same as the three-argument overload with no filter entry, so it returns every distinct
        /// article id.
        /// </summary>
        public QueryResult GetArticleNodeIdList(int langId, out List<int> articleIds)
        {
            return GetArticleNodeIdList(langId, null, out articleIds);
        }


        #region helper methods

        /// <summary>
        /// Creates a list of logical Language Ids, which were used to write the search table. It returns the Language ids, which are used in this database
        /// independent wether the table is populated or not.
        /// </summary>
        /// <returns>List of major LCIDs.</returns>
        public List<int> GetUsedLanguageList()
        {
            var listLangIds = new List<int>();

            // A connection already open on entry is left open and used as it is. Only a connection
            // opened here is closed in the finally block.
            bool inTransaction = _oleDatabaseAccess.State == ConnectionState.Open;

            // Open connection if needed...
            if (!inTransaction)
            {
                _oleDatabaseAccess.OpenDBConnection();
            }

            try
            {
                // If opening failed without throwing, an empty list is returned rather than null.
                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    DataTable langIdTable = _oleDatabaseAccess.ExecuteDBQuery(SqlCommands.GetUsedLanguages, null, false);
                    foreach (DataRow r in langIdTable.Rows)
                    {
                        // Rows without columns are skipped. The first column is read as the
                        // language id.
                        if (r.ItemArray.Length <= 0)
                        {
                            continue;
                        }

                        listLangIds.Add(r[0] != null ? (int)r[0] : -1);
                    }
                }
            }
            catch
            {
                // Any exception while querying or converting turns the result into null, which
                // callers can tell apart from an empty list.
                listLangIds = null;
            }
            finally
            {
                if (!inTransaction)
                {
                    // Close connection if needed...
                    _oleDatabaseAccess.CloseDBConnection();
                }
            }
            return listLangIds;
        }

        #endregion

        #region Cache methods

        /// <summary>
        /// Serializes the table for lcid to a schema file and a data file in the temp folder and
        /// packs both into the language's zip beside the database. It returns true only when
        /// compression ran and succeeded, so keeping an existing zip without overrideExistent also
        /// gives false.
        /// </summary>
        public bool WriteLanguageDependendXmlTable(int lcid, bool overrideExistent)
        {
            bool succeeded = false;
            // Only Failed stops the method. Other results from PreFilterDbTable go on to write
            // whatever _table holds.
            if (lcid != LangId || _table == null)
            {
                if (PreFilterDbTable(lcid) == QueryResult.Failed)
                {
                    return false;
                }
            }

            var schemaFile = string.Empty;
            var tableFile = string.Empty;

            try
            {
                // XML serialization of a DataTable needs a table name, and the name carries the
                // language id.
                _table.TableName = string.Format(_searchTableName, lcid);
                
                // Both files use name patterns with the lcid, and ReadLanguageDependendXmlTable
                // looks for the same names after unpacking.
                schemaFile = Path.Combine(Path.GetTempPath(), string.Format(_xmlSchemaFileName, lcid));
                _table.WriteXmlSchema(schemaFile);
                
                tableFile = Path.Combine(Path.GetTempPath(), string.Format(_xmlTableFileName, lcid));
                _table.WriteXml(tableFile);

                // The zip sits in the database file's folder, so DbPath must have a directory
                // part.
                var zipFile = Path.Combine(Path.GetDirectoryName(DbPath), string.Format(_zipFileName, lcid));

                // An existing zip is replaced only on request. Otherwise nothing is compressed and
                // succeeded stays false.
                if (overrideExistent || !File.Exists(zipFile))
                {
                    succeeded = DeCompressor.CompressToFile(zipFile, new List<string> { schemaFile, tableFile });
                }             
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                succeeded = false;                
            }
            finally
            {               
                // The temporary XML files are removed whether or not compression succeeded.
                File.Delete(schemaFile);
                File.Delete(tableFile);               
            }

            return succeeded;
        }

        /// <summary>
        /// Loads the table for lcid from its zip cache by unpacking it into the database folder and
        /// reading the schema, then the data, with XmlReader. It returns true only when both files
        /// were read. It does not change LangId.
        /// </summary>
        public bool ReadLanguageDependendXmlTable(int lcid)
        {
            bool succeeded = false;

            // _table is replaced before anything is read, so after any failure it is an empty,
            // non-null table rather than the previous one.
            _table = new DataTable();

            var tempDir = Path.GetDirectoryName(DbPath);
            var zipFile = Path.Combine(tempDir, string.Format(_zipFileName, lcid));
            List<string> uncomporessedFiles;

            // A missing or unreadable zip gives false, and the caller then rebuilds from the
            // database.
            if (DeCompressor.DecompressToDirectory(zipFile, tempDir, out uncomporessedFiles))
            {
                var schemaFile = Path.Combine(tempDir, string.Format(_xmlSchemaFileName, lcid));
                if (File.Exists(schemaFile))
                {
                    try
                    {
                        // DTDs are rejected and no external resources are resolved while reading
                        // the cached files.
                        var xmlSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                        using (XmlReader schemaReader = XmlReader.Create(schemaFile, xmlSettings))
                        {
                            // Reading the schema first fixes the column names and types, so the
                            // data that follows is loaded into typed columns.
                            _table.ReadXmlSchema(schemaReader);
                        }
                        
                        var tableFile = Path.Combine(tempDir, string.Format(_xmlTableFileName, lcid));
                        if (File.Exists(tableFile))
                        {
                            using (XmlReader tableReader = XmlReader.Create(tableFile, xmlSettings))
                            {
                                _table.ReadXml(tableReader);
                            }
                            // The unpacked files are removed only after a complete read. The zip
                            // itself remains as the cache.
                            File.Delete(schemaFile);
                            File.Delete(tableFile);
                            succeeded = true;
                        }                        
                    }
                    catch
                    {
                        succeeded = false;
                    }
                }
            }
           
            return succeeded;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a DataTable.Select filter and a sort order from entry, choosing the column by the
        /// runtime type of entry.Value. For example, Value 3.5 gives "ProductPart = '&lt;Part&gt;'
        /// AND Category = '&lt;Category&gt;' AND NumericValue = 3.5" sorted by "NumericValue ASC".
        /// </summary>
        private static void CreateSearchSortString(SearchTableEntry entry, out string searchString, out string sortString)
        {
            var tmpSortString = string.Empty;

            var strBuild = new StringBuilder();
            strBuild.Append("ProductPart = '");
            strBuild.Append(entry.Part);
            strBuild.Append("' ");
            strBuild.Append("AND ");
            strBuild.Append("Category = '");
            strBuild.Append(entry.Category);
            strBuild.Append("' ");
            strBuild.Append("AND ");

            // Any other value type leaves the expression ending in "AND " with an empty sort
            // string. Select then throws, and GetArticleNodeIdList turns that into Failed.
            switch (entry.Value.GetType().ToString())
            {
                case "System.Double":
                    strBuild.Append("NumericValue = ");
                    // The invariant culture writes a decimal point, as the filter expression
                    // expects, whatever the current culture is.
                    strBuild.Append(Convert.ToString(entry.Value, CultureInfo.InvariantCulture));
                    tmpSortString = "NumericValue ASC";
                    break;
                case "System.String":
                    strBuild.Append("Value = '");
                    // Single quotes are doubled so a text value cannot end the quoted literal
                    // early.
                    strBuild.Append(entry.Value.ToString().Replace("'", "''"));
                    strBuild.Append("'");
                    tmpSortString = "Value ASC";
                    break;
                case "System.Int32":
                    strBuild.Append("Id = ");
                    strBuild.Append(entry.Value.ToString());
                    tmpSortString = "Id ASC";
                    break;
            }

            searchString = strBuild.ToString();
            sortString = tmpSortString;
        }

        /// <summary>
        /// Creates the search table and then indexes ArticleNodeId. The index is attempted only
        /// when the table was just created, so an existing table kept without overwrite gets no new
        /// index.
        /// </summary>
        private NonQueryResult CreateSearchTableStructure(bool overwrite)
        {
            NonQueryResult result = CreateTable(_searchTableDbName, _searchTableFields, overwrite);
            if (result == NonQueryResult.Succeeded)
            {
                // The ArticleNodeId index backs the per-article lookups and deletions made on this
                // table.
                result = CreateIndex(_searchTableDbName, "ArticleNodeId");
            }

            return result;
        }

        /// <summary>
        /// Creates an index named IDX on one column when the table exists. A failed statement is
        /// rolled back and reported as NothingChanged, while a failure to open or check the table
        /// gives Failed.
        /// </summary>
        private NonQueryResult CreateIndex(string tableName, string columnName)
        {
            var inTransaction = _oleDatabaseAccess.State == ConnectionState.Open;
            var result = NonQueryResult.NothingChanged;
            try
            {
                // Open connection if needed...
                if (!inTransaction)
                {
                    _oleDatabaseAccess.OpenDBConnection();
                }

                if (_oleDatabaseAccess.State == ConnectionState.Open && DoesTableExist(tableName))
                {
                    _oleDatabaseAccess.BeginTransaction();
                    try
                    {
                        // The index name is fixed, so only one index created this way can exist
                        // per table.
                        string indexCreateCmd = $"CREATE INDEX IDX ON {tableName} ({columnName})";
                        _oleDatabaseAccess.ExecuteDBNonQuery(indexCreateCmd, null, true);
                        _oleDatabaseAccess.EndTransaction();
                        result = NonQueryResult.Succeeded;
                    }
                    catch
                    {
                        // A rejected CREATE INDEX, for example when the index already exists,
                        // rolls back without reporting Failed.
                        _oleDatabaseAccess.RollBackTransaction();
                        result = NonQueryResult.NothingChanged;
                    }
                }
            }
            catch
            {
                result = NonQueryResult.Failed;
            }
            finally
            {
                // The connection is always closed. One that was open on entry is reopened rather
                // than left untouched, unlike GetUsedLanguageList and DeleteEntries.
                _oleDatabaseAccess.CloseDBConnection();
                if (inTransaction)
                {
                    _oleDatabaseAccess.OpenDBConnection();
                }
            }

            return result;
        }

        /// <summary>
        /// Builds and runs CREATE TABLE from name and type pairs, inside a transaction. A null
        /// field list throws before the connection is touched.
        /// </summary>
        private NonQueryResult CreateTable(string tableName, IList<KeyValuePair<string, string>> fields, bool overrideExistent)
        {
            if (fields == null)
            {
                throw new ArgumentNullException(nameof(fields));
            }

            bool inTransaction = _oleDatabaseAccess.State == ConnectionState.Open;
            var result = NonQueryResult.NothingChanged;
            try
            {
                // Open connection if needed...
                if (!inTransaction)
                {
                    _oleDatabaseAccess.OpenDBConnection();
                }

                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    // With overrideExistent, the old table is dropped first. DropTable gives
                    // NothingChanged for a missing table, which still allows the create below.
                    if (overrideExistent)
                    {
                        result = DropTable(tableName);
                    }


                    // Without override, the table is created only when it is missing, and an
                    // existing table leaves the result at NothingChanged.
                    if ((overrideExistent && result != NonQueryResult.Failed) ||
                        (!overrideExistent && !DoesTableExist(tableName)))
                    {
                        _oleDatabaseAccess.BeginTransaction();
                        try
                        {
                            var createTable = new StringBuilder(512);

                            createTable.Append("CREATE TABLE ");
                            createTable.Append(tableName);
                            createTable.Append(" ( ");
                            int nFields = fields.Count;
                            for (int i = 0; i < nFields; i++)
                            {
                                var keyValueEntry = fields[i];
                                // Each field name is bracketed so names with spaces or reserved
                                // words stay valid. For example, ("ArticleNodeId", "INTEGER")
                                // becomes "[ArticleNodeId] INTEGER".
                                if (!keyValueEntry.Key.Trim().StartsWith("["))
                                {
                                    createTable.Append("[");
                                }

                                createTable.Append(fields[i].Key);
                                keyValueEntry = fields[i];
                                if (!keyValueEntry.Key.Trim().EndsWith("] "))
                                {
                                    createTable.Append("] ");
                                }

                                createTable.Append(fields[i].Value);
                                if (i < nFields - 1)
                                {
                                    createTable.Append(", ");
                                }
                            }

                            createTable.Append(" );");

                            // The statement is run as one command, and a failure rolls the
                            // transaction back and reports Failed.
                            _oleDatabaseAccess.ExecuteDBNonQuery(createTable.ToString(), null, true);

                            _oleDatabaseAccess.EndTransaction();
                            result = NonQueryResult.Succeeded;
                        }
                        catch
                        {
                            _oleDatabaseAccess.RollBackTransaction();
                            result = NonQueryResult.Failed;
                        }
                    }
                }
            }
            catch
            {
                result = NonQueryResult.Failed;
            }
            finally
            {
                _oleDatabaseAccess.CloseDBConnection();

                if (inTransaction)
                {
                    _oleDatabaseAccess.OpenDBConnection();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the search table rows of each given article id within one transaction. One
        /// failure rolls back every deletion in the batch. An empty sequence commits an empty
        /// transaction and reports Succeeded.
        /// </summary>
        private NonQueryResult DeleteEntries(IEnumerable<int> articleIds)
        {
            if (articleIds == null)
            {
                throw new ArgumentNullException(nameof(articleIds));
            }

            bool inTransaction = _oleDatabaseAccess.State == ConnectionState.Open;
            var result = NonQueryResult.NothingChanged;
            try
            {
                // Open connection if needed...
                if (!inTransaction)
                {
                    _oleDatabaseAccess.OpenDBConnection();
                }

                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    // A single parameter object is reused, and only its value changes for each id.
                    var commandParameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>()
                    {
                        new OleDatabaseCommandParameter("ArtID:", OleDbType.Integer, 0)
                    };

                    // The transaction starts before the first delete, so the batch commits as a
                    // whole at EndTransaction.
                    _oleDatabaseAccess.BeginTransaction();

                    foreach (int id in articleIds)
                    {
                        commandParameter["ArtID:"].Value = id;
                        _oleDatabaseAccess.ExecuteDBNonQuery(SqlCommands.DeleteSearchTableEntries, commandParameter, true);
                    }

                    _oleDatabaseAccess.EndTransaction();
                    result = NonQueryResult.Succeeded;
                }
            }
            catch
            {
                // Any exception, including a failed open, leads to a rollback and Failed.
                _oleDatabaseAccess.RollBackTransaction();
                result = NonQueryResult.Failed;
            }
            finally
            {
                // A connection open on entry stays open for the caller's further work.
                if (!inTransaction)
                {
                    _oleDatabaseAccess.CloseDBConnection();
                }
            }

            return result;
        }

        /// <summary>
        /// Drops the table when it exists. It reports NothingChanged for a missing table and Failed
        /// for a rejected statement or a connection error.
        /// </summary>
        private NonQueryResult DropTable(string tableName)
        {
            bool inTransaction = _oleDatabaseAccess.State == ConnectionState.Open;
            var result = NonQueryResult.NothingChanged;
            try
            {
                // Open connection if needed...
                if (!inTransaction)
                {
                    _oleDatabaseAccess.OpenDBConnection();
                }

                if (_oleDatabaseAccess.State == ConnectionState.Open)
                {
                    // Checking existence first keeps DROP TABLE from being issued for a missing
                    // table.
                    if (DoesTableExist(tableName))
                    {
                        try
                        {
                            _oleDatabaseAccess.BeginTransaction();
                            _oleDatabaseAccess.ExecuteDBNonQuery($"DROP TABLE {tableName}", null, true);
                            _oleDatabaseAccess.EndTransaction();
                            result = NonQueryResult.Succeeded;
                        }
                        catch
                        {
                            _oleDatabaseAccess.RollBackTransaction();
                            result = NonQueryResult.Failed;
                        }
                    }
                }
            }
            catch
            {
                result = NonQueryResult.Failed;
            }
            finally
            {
                // As in CreateIndex, the connection is always closed and then reopened if it was
                // open on entry.
                _oleDatabaseAccess.CloseDBConnection();
                if (inTransaction)
                {
                    _oleDatabaseAccess.OpenDBConnection();
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches the article node ids to write, using a separate DBA on _databasePath that has
        /// its own open and close. The out list is never null. It is empty when the query fails,
        /// and Failed is returned then.
        /// </summary>
        private QueryResult GetArticleNodeIdListForTableBuilding(out List<int> idList)
        {
            QueryResult result = QueryResult.NothingChanged;

            idList = new List<int>();
            var structDba = new DBA(_databasePath);
            // The new DBA is registered with the structure cache before any query runs on it.
            StructureCacheSettings.SetDbaCache(structDba);

            structDba.OpenDBConnection();
            DataTable artTable;
            try
            {
                // An exception from opening the connection is not caught here. Only the query
                // itself is guarded.
                artTable = structDba.GetLuminaireTableWithoutStatus(ArticleStatus.ReplacedRevision, true);
            }
            catch
            {
                artTable = null;
                result = QueryResult.Failed;
            }
            finally
            {
                structDba.CloseDBConnection();
            }

            // Rows are converted after the connection is closed, since the DataTable is already
            // filled in memory.
            if (artTable != null)
            {
                foreach (DataRow r in artTable.Rows)
                {
                    idList.Add(Convert.ToInt32(r[@"ArticleNodeID"]));
                }

                result = QueryResult.Succeeded;
            }

            return result;
        }

        /// <summary>
        /// Maps a lamp product part to its node subtype and returns the indexes of every lamp group
        /// with that subtype. For example, groups [LampValues, LampComment, LampValues] with
        /// Lamp_Values give [0, 2]. An unmapped part matches groups with NoSpecialNode.
        /// </summary>
        private static List<int> GetGroupIndex(LampGeometry lamp, ProductParts productParts)
        {
            var subType = NodeSubTypes.NoSpecialNode;
            var invalidGroups = new List<int>();
            switch (productParts)
            {
                case ProductParts.Lamp_Service:
                    subType = NodeSubTypes.LampService;
                    break;
                case ProductParts.Lamp_Values:
                    subType = NodeSubTypes.LampValues;
                    break;
                case ProductParts.Lamp_SpectralData:
                    subType = NodeSubTypes.LampSpectralData;
                    break;
                case ProductParts.Lamp_Limits:
                    subType = NodeSubTypes.LampLimits;
                    break;
                case ProductParts.Lamp_GeneralInformation:
                    subType = NodeSubTypes.LampGeneralInformation;
                    break;
                case ProductParts.Lamp_Operating:
                    subType = NodeSubTypes.LampOperating;
                    break;
                case ProductParts.Lamp_Sockets:
                    subType = NodeSubTypes.LampSockets;
                    break;
                case ProductParts.Lamp_Advertisment:
                    subType = NodeSubTypes.LampAdvertisment;
                    break;
                case ProductParts.Lamp_Comment:
                    subType = NodeSubTypes.LampComment;
                    break;
                case ProductParts.Lamp_CAD_References:
                    subType = NodeSubTypes.Lamp_CAD_References;
                    break;
            }

            // Indexes follow the order of lamp.Groups, so they can be used directly against that
            // list.
            int nGroups = lamp.Groups.Count;
            for (int i = 0; i < nGroups; i++)
            {
                if (lamp.Groups[i].NodeSubType == (int)subType)
                {
                    invalidGroups.Add(i);
                }
            }
            return invalidGroups;
        }

        /// <summary>
        /// Same matching as the lamp overload, for article parts and the Reference and ReferencedBy
        /// parts. An unmapped part also falls back to NoSpecialNode.
        /// </summary>
        private static List<int> GetGroupIndex(Article art, ProductParts productParts)
        {
            var subType = NodeSubTypes.NoSpecialNode;
            var invalidGroups = new List<int>();
            switch (productParts)
            {
                case ProductParts.Article_Advertisment:
                    subType = NodeSubTypes.ArticleAdvertisment;
                    break;
                case ProductParts.Article_Comment:
                    subType = NodeSubTypes.ArticleComment;
                    break;
                case ProductParts.Article_Facts:
                    subType = NodeSubTypes.ArticleFacts;
                    break;
                case ProductParts.Article_GeneralInformation:
                    subType = NodeSubTypes.ArticleGeneralInformation;
                    break;
                case ProductParts.Article_Limits:
                    subType = NodeSubTypes.ArticleLimits;
                    break;
                case ProductParts.Article_LightingTechnique:
                    subType = NodeSubTypes.ArticleLightingTechnique;
                    break;
                case ProductParts.Article_Sockets:
                    subType = NodeSubTypes.ArticleSockets;
                    break;
                case ProductParts.Article_Values:
                    subType = NodeSubTypes.ArticleValues;
                    break;
                case ProductParts.Article_Service:
                    subType = NodeSubTypes.ArticleService;
                    break;
                case ProductParts.Article_CAD_References:
                    subType = NodeSubTypes.Article_CAD_References;
                    break;
                case ProductParts.Reference_Accessories:
                    subType = NodeSubTypes.Reference_Accessories;
                    break;
                case ProductParts.Reference_Controller:
                    subType = NodeSubTypes.Reference_Controller;
                    break;
                case ProductParts.Reference_Gear:
                    subType = NodeSubTypes.Reference_Gear;
                    break;
                case ProductParts.Reference_CAD_References:
                    subType = NodeSubTypes.Reference_CAD_References;
                    break;
                case ProductParts.Reference_Variants:
                    subType = NodeSubTypes.Reference_Variants;
                    break;
                case ProductParts.Reference_Descriptions:
                    subType = NodeSubTypes.Reference_Descriptions;
                    break;
                case ProductParts.Reference_Connector:
                    subType = NodeSubTypes.Reference_Connector;
                    break;
                case ProductParts.Reference_Information:
                    subType = NodeSubTypes.Reference_Information;
                    break;
                case ProductParts.ReferencedBy_Articles:
                    subType = NodeSubTypes.ReferencedBy_Articles;
                    break;
                case ProductParts.ReferencedBy_Lamps:
                    subType = NodeSubTypes.ReferencedBy_Lamps;
                    break;
            }

            // An empty Groups list gives an empty result.
            int nGroups = art.Groups.Count;
            for (int i = 0; i < nGroups; i++)
            {
                if (art.Groups[i].NodeSubType == (int)subType)
                {
                    invalidGroups.Add(i);
                }
            }
            return invalidGroups;
        }

        /// <summary>
        /// Splits the chosen languages into those found in the database and those not found, and
        /// records errors for the caller's error list. Language 0 is the default and must be among
        /// those found. Without nagMode, unsupported languages are dropped silently and
        /// NothingChanged is returned.
        /// </summary>
        private NonQueryResult CheckIfLanguagesOK(IEnumerable<int> listLangsChosen, out List<int> listLangsUsed, bool nagMode)
        {
            NonQueryResult result = NonQueryResult.NothingChanged;

            var listLangsNotUsed = new List<int>();
            // The used list starts as a copy of all chosen languages. Each one not in the database
            // is removed from it and noted in listLangsNotUsed.
            listLangsUsed = new List<int>(listLangsChosen);
            foreach (int lcid in listLangsChosen)
            {
                if (IsLangIdInDatabase(lcid))
                {
                    continue;
                }

                listLangsNotUsed.Add(lcid);
                listLangsUsed.Remove(lcid);
            }

            int tmpErrorId = -1;
            string tmpErrorDescription = string.Empty;

            // Failed when nothing usable remains or when default language 0 is missing. Only one
            // of these two checks applies, since the default check runs only when some language
            // remains.
            if (listLangsUsed.Count == 0)
            {
                tmpErrorId = -1000;
                tmpErrorDescription = @"No selected language supported!";
                result = NonQueryResult.Failed;

            }
            else if (!(listLangsUsed.Contains(0)))
            {
                tmpErrorId = -1000;
                tmpErrorDescription = @"Default Language NOT selected!";
                result = NonQueryResult.Failed;
            }
            else if (nagMode)
            {
                // In nagMode, choosing only the default language aborts. So do unsupported
                // languages: for example, chosen {0, 7, 9} with 9 not in the database gives used
                // {0, 7}, one error for 9, and Aborted.
                if (listLangsUsed.Count == 1 && listLangsUsed[0] == 0)
                {
                    tmpErrorId = -1000;
                    tmpErrorDescription = @"Only Default Language selected!";
                    result = NonQueryResult.Aborted;
                }

                // Each unsupported language gets its own error entry, with its id passed in the
                // second argument.
                if (listLangsNotUsed.Count > 0)
                {
                    foreach (var nextLang in listLangsNotUsed)
                    {
                        AddErrorToList(new EntryError(-1000, nextLang, SearchCategories.General,
                            ProductParts.System, null, $"Language {nextLang} not supported!", "->All Articles<-"));
                    }

                    result = NonQueryResult.Aborted;
                }
            }

            // One summary error is added for whichever Failed or Aborted condition set a message
            // above.
            if (tmpErrorId != -1)
            {
                AddErrorToList(new EntryError(-1000, tmpErrorId,
                    SearchCategories.General, ProductParts.System, null, tmpErrorDescription, "->All Articles<-"));
            }

            return result;
        }

        /// <summary>
        /// Writes each article id in turn through WriteArticleInSearchTable, compressing the
        /// database at intervals and reporting progress. It returns true once any article's write
        /// reports Succeeded. A null id collection returns false at once.
        /// </summary>
        private bool WriteArticles(ICollection<int> ids, IEnumerable<int> languageIds, IEnumerable<KeyValuePair<ProductParts, SearchCategories>> criteria,
            DBA structDba, DoWorkEventArgs e, bool nagMode)
        {
            if (ids == null)
            {
                return false;
            }

            // Progress is the number of articles written so far over ids.Count. For example, 50
            // written of 200 ids reports 50 * 100 / 200 = 25.
            double maxDouble = ids.Count;
            int currentProgress = 0;
            var errorFlag = false;

            int counter = 0;
            foreach (int id in ids)
            {
                // The cancellation token only ends the loop, so the final compression below still
                // runs.
                if (_cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // The counter includes skipped articles. _compressionArticleInterval must be
                // non-zero, since it is used as a modulus.
                if ((++counter) % _compressionArticleInterval == 0)
                {
                    CompressDatabase(structDba);
                }

                // Background-worker cancellation returns immediately, without the final
                // compression, and sets e.Cancel.
                if (_backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return errorFlag;
                }

                MyProfiler.TimeIt.Start("GetIncompleteLuminaire");
                Article currentArt = structDba.GetIncompleteLuminaire(id, 0);

                // Check if article is valid, otherwise skip it...
                if ((currentArt == null) || (currentArt.ArticleInfoID < 0) || string.IsNullOrEmpty(currentArt.InternalIdentifier))
                {
                    // Skipped articles neither write nor advance the progress count.
                    continue;
                }

                MyProfiler.TimeIt.Stop("GetIncompleteLuminaire");

                MyProfiler.TimeIt.Start("WriteArticleInSearchTable");
                NonQueryResult tmpResult = WriteArticleInSearchTable(currentArt, languageIds, criteria, nagMode, structDba);

                // errorFlag becomes true on the first successful article and stays true.
                if (tmpResult == NonQueryResult.Succeeded)
                {
                    errorFlag = true;
                }

                MyProfiler.TimeIt.Stop("WriteArticleInSearchTable");

                // e.Result is merged only when it already holds a NonQueryResult. Failed then
                // stays, Aborted gives way only to Failed, and any other value takes the latest
                // article's result. For example, Aborted followed by Succeeded stays Aborted.
                if (e.Result is NonQueryResult)
                {
                    if (((NonQueryResult)e.Result != NonQueryResult.Failed)
                        && (((NonQueryResult)e.Result != NonQueryResult.Aborted) || (tmpResult == NonQueryResult.Failed)))
                    {
                        e.Result = tmpResult;
                    }
                }

                // The percentage is computed in double arithmetic and truncated to int for
                // ReportProgress.
                _backgroundWorker.ReportProgress((int)((++currentProgress * 100) / maxDouble));
            }

            // One last compression runs after a normal finish or a token cancellation.
            CompressDatabase(structDba);

            return errorFlag;
        }

        #endregion
    }
}
