/*
 * Rebuilds the LUMsearch attribute and attribute-group tables of a product database from a
 * template, while each stored attribute value keeps pointing at the same attribute. FixIssue first
 * records every value row's article, attribute ID and that attribute's ReplicationID. It then
 * drops and recreates the definition tables and copies the template's groups, attributes and texts
 * into them. Next it rewrites the recorded attribute IDs to the IDs the same ReplicationIDs carry
 * now, and finally makes sure LS_AttributeValues has an ArticleNodeID index. Each step catches its
 * own exceptions, so later steps still run after an earlier one fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure.Databases;
using Structure.DB;

namespace Structure.FixTools
{
    internal class UpdateLumsearchTables : IIssueFixer
    {
        /// <summary>
        /// The caller's list, only appended to, so every failure logged by the steps is visible to
        /// the caller after FixIssue returns.
        /// </summary>
        private readonly List<ErrorItem> _errors;
        private readonly string _pathToTemplateDatabase;

        public UpdateLumsearchTables(string pathToTemplateDatabase, List<ErrorItem> errors)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate);
            dba.OpenDBConnection();

            List<Tuple<int, int, string>> lsAttributeValues;
            // Has to run before CreateLumSearchTables, because dropping LS_Attribute discards the
            // ReplicationIDs that later match old attribute IDs to new ones.
            ReadOldLsAttributeValues(dba, out lsAttributeValues);
            CreateLumSearchTables(dba);
            FillLumSearchTables(dba, _pathToTemplateDatabase);
            MapLsAttributeValues(dba, lsAttributeValues);
            // The bool result is discarded, and this step logs nothing to _errors.
            SetIndexForLumsearchValues(dba);

            dba.CloseDBConnection();
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.6.0");
        }

        /// <summary>
        /// Runs one LS_Attribute lookup per value row to find its ReplicationID. Value rows whose
        /// attribute ID has no LS_Attribute row are left out, so MapLsAttributeValues never touches
        /// them. On an exception the list keeps the rows gathered so far, and the out parameter is
        /// still assigned.
        /// </summary>
        private void ReadOldLsAttributeValues(DBA productDba, out List<Tuple<int /*articleNodeId*/, int /*attributeId*/, string /*replicationId*/>> lsAttributeValues)
        {
            var list = new List<Tuple<int, int, string>>();
            try
            {
                var lsAttributeValuesTable = productDba.ExecuteDBQuery("SELECT ArticleNodeID, AttributeID FROM LS_AttributeValues;", null);
                foreach (DataRow row in lsAttributeValuesTable.Rows)
                {
                    // A null ArticleNodeID or AttributeID makes Convert.ToInt32 throw, which ends
                    // the whole read at that row.
                    int articleId = Convert.ToInt32(row[0]);
                    int attributeId = Convert.ToInt32(row[1]);

                    var attribute = productDba.ExecuteDBQuery(
                                            "SELECT ReplicationID FROM LS_Attribute WHERE AttributeID = [AttributeID:];",
                                            new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                            {
                                                new OleDatabaseCommandParameter("[AttributeID:]", OleDbType.Integer, attributeId),
                                            });
                    if (attribute.Rows.Count > 0)
                    {
                        // If several LS_Attribute rows share the ID, only the first one returned
                        // is used.
                        string replicationId = attribute.Rows[0][0].ToString();
                        list.Add(new Tuple<int, int, string>(articleId, attributeId, replicationId));
                    }
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in ReadOldLsAttributeValues()."));
            }
            lsAttributeValues = list;
        }

        /// <summary>
        /// Drops whichever of six LS_ tables exist and creates LS_Attribute, LS_AttributeText,
        /// LS_AttributeGroup and LS_AttributeGroupText empty. LS_AttributeValues is never dropped:
        /// it is created only if absent, and otherwise gets IsDataMined and DataMinerVersion added
        /// when it lacks them.
        /// </summary>
        private void CreateLumSearchTables(DBA dba)
        {
            try
            {
                var tableNames = new List<string>();

                // The OLE DB Tables restriction slots are catalog, schema, table name and table
                // type. Only slot 3 is set, to "TABLE", which limits the result to ordinary
                // tables.
                var restrict = new string[4];
                restrict[3] = "TABLE";
                var sdTables = dba.OleDbConnection.GetSchema("Tables", restrict);
                // Column 2 of the Tables schema rows is TABLE_NAME. The list is a snapshot taken
                // before any drop below.
                tableNames.AddRange(sdTables.Rows.Cast<DataRow>().Select(row => row.ItemArray[2].ToString()));

                if (tableNames.Contains("LS_Attribute"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_Attribute;", null);
                }

                if (tableNames.Contains("LS_AttributeText"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeText;", null);
                }

                if (tableNames.Contains("LS_AttributeGroup"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeGroup;", null);
                }

                if (tableNames.Contains("LS_AttributeGroupText"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeGroupText;", null);
                }

                if (tableNames.Contains("LS_AttributeTemplate"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeTemplate;", null);
                }

                if (tableNames.Contains("LS_AttributeTemplateValues"))
                {
                    dba.ExecuteDBNonQuery("DROP TABLE LS_AttributeTemplateValues;", null);
                }

                dba.ExecuteDBNonQuery("CREATE TABLE LS_Attribute (AttributeID Long, AttributeGroupId Long, ReplicationId VarChar(255), InternalName VarChar(255), ParentId Long, AttributeType Long, DataMiningKeywords VarChar(255));", null);
                dba.ExecuteDBNonQuery("CREATE TABLE LS_AttributeText (AttributeID Long, LanguageID Long, DisplayName VarChar(255));", null);
                dba.ExecuteDBNonQuery("CREATE TABLE LS_AttributeGroup (AttributeGroupID Long, ReplicationId VarChar(255), InternalName VarChar(255));", null);
                dba.ExecuteDBNonQuery("CREATE TABLE LS_AttributeGroupText (AttributeGroupID Long, LanguageID Long, DisplayName VarChar(255));", null);
                // A LS_AttributeValues table that already exists keeps its rows; a missing one is
                // created already holding the two data-mining columns.
                if (!tableNames.Contains("LS_AttributeValues"))
                {
                    dba.ExecuteDBNonQuery("CREATE TABLE LS_AttributeValues (ArticleNodeId Long, AttributeID Long, TextValue Text, MinValue Double, MaxValue Double, SingleValue Double, DataState Long, IsDataMined Long, DataMinerVersion Long);", null);
                }

                try
                {
                    // Serves only as a column probe: the SELECT throws when either column is
                    // missing, and the catch then adds both in one ALTER.
                    dba.ExecuteDBQuery("SELECT IsDataMined, DataMinerVersion FROM LS_AttributeValues;", null);
                }
                catch (Exception)
                {
                    dba.ExecuteDBNonQuery("ALTER TABLE LS_AttributeValues ADD IsDataMined long, DataMinerVersion long;", null);
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in CreateLumSearchTables()."));
            }
        }

        private void FillLumSearchTables(DBA productDba, string templateDatabase)
        {
            // Created here but opened by each helper it calls, since both helpers open and close
            // the connection themselves.
            var templateDba = new DBA(templateDatabase);

            try
            {
                // Groups are copied before attributes; the ID of each copied row is the
                // template's.
                UpdateLsGroupsTable(productDba, templateDba);
                UpdateLsAttributesTable(productDba, templateDba);
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in FillLumSearchTables()."));
            }
            finally
            {
                // Closes the template connection even when a helper throws, although both helpers
                // already close it in their own finally blocks.
                templateDba.CloseDBConnection();
            }
        }

        /// <summary>
        /// Inserts every template LS_AttributeGroup row with its original AttributeGroupID. For
        /// each group it then copies the template's LS_AttributeGroupText rows that carry that ID.
        /// In FixIssue's order this runs right after CreateLumSearchTables has recreated the
        /// product tables.
        /// </summary>
        private void UpdateLsGroupsTable(DBA productDatabaseAccess, DBA templateDba)
        {
            var existingReplicationIds = new List<string>();

            try
            {
                productDatabaseAccess.OpenDBConnection();
                templateDba.OpenDBConnection();

                string query = "SELECT * FROM LS_AttributeGroup";
                // load from template
                var templateAttributeGroupTable = templateDba.ExecuteDBQuery(query, null);

                // load from DMS
                var productAttributeGroupTable = productDatabaseAccess.ExecuteDBQuery(query, null);
                foreach (DataRow productDbRow in productAttributeGroupTable.Rows)
                {
                    existingReplicationIds.Add(Convert.ToString(productDbRow["ReplicationID"]));
                }

                foreach (DataRow row in templateAttributeGroupTable.Rows)
                {
                    // Parameter names below include the brackets and colon exactly as the
                    // placeholders in this statement spell them.
                    string insertQuery = "INSERT INTO LS_AttributeGroup (AttributeGroupID, ReplicationID, InternalName) VALUES ([AttributeGroupID:], [ReplicationID:], [InternalName:]);";
                    var parameters1 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                         {
                                             new OleDatabaseCommandParameter("[AttributeGroupID:]", OleDbType.Integer, row["AttributeGroupID"]),
                                             new OleDatabaseCommandParameter("[ReplicationID:]", OleDbType.VarChar, row["ReplicationID"]),
                                             new OleDatabaseCommandParameter("[InternalName:]", OleDbType.VarChar, row["InternalName"])
                                         };
                    productDatabaseAccess.ExecuteDBNonQuery(insertQuery, parameters1);

                    const string LoadTextQuery = "SELECT * FROM LS_AttributeGroupText WHERE AttributeGroupID = [AttributeGroupId:];";
                    const string InsertTextQuery = "INSERT INTO LS_AttributeGroupText (AttributeGroupID, LanguageID, DisplayName) VALUES ([AttributeGroupID:], [LanguageID:], [DisplayName:]);";
                    // The lookup query spells its placeholder AttributeGroupId, so this collection
                    // uses that spelling and not the insert's AttributeGroupID.
                    var parameters2 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                         {
                                             new OleDatabaseCommandParameter("[AttributeGroupId:]", OleDbType.Integer, row["AttributeGroupID"])
                                         };
                    var texts = templateDba.ExecuteDBQuery(LoadTextQuery, parameters2);
                    foreach (DataRow textRow in texts.Rows)
                    {
                        var parameters4 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                             {
                                                 new OleDatabaseCommandParameter("[AttributeGroupID:]", OleDbType.Integer, textRow["AttributeGroupID"]),
                                                 new OleDatabaseCommandParameter("[LanguageID:]", OleDbType.Integer, textRow["LanguageID"]),
                                                 new OleDatabaseCommandParameter("[DisplayName:]", OleDbType.VarChar, textRow["DisplayName"]),
                                             };
                        productDatabaseAccess.ExecuteDBNonQuery(InsertTextQuery, parameters4);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the copy part-way through; rows inserted before it remain,
                // because no transaction is used.
                _errors.Add(new ErrorItem(ex, "Exception occured in UpdateLsGroupsTable()."));
            }
            finally
            {
                // Closes both connections on every path, so the next helper and
                // MapLsAttributeValues have to open the product database again.
                productDatabaseAccess.CloseDBConnection();
                templateDba.CloseDBConnection();
            }
        }

        /// <summary>
        /// Follows the same pattern for attributes: each template LS_Attribute row is inserted with
        /// its template AttributeID and group ID, then its LS_AttributeText rows are copied.
        /// </summary>
        private void UpdateLsAttributesTable(DBA productDatabaseAccess, DBA templateDba)
        {
            var existingReplicationIds = new List<string>();

            try
            {
                productDatabaseAccess.OpenDBConnection();
                templateDba.OpenDBConnection();

                const string Query = "SELECT * FROM LS_Attribute;";
                const string Query2 = "INSERT INTO LS_Attribute (AttributeID, AttributeGroupID, ReplicationID, InternalName, ParentID, AttributeType, DataMiningKeywords) VALUES ([AttributeID:], [AttributeGroupID:], [ReplicationID:], [InternalName:], [ParentID:], [AttributeType:], [DataMiningKeywords:]);";

                // load from template
                var templateAttributeTable = templateDba.ExecuteDBQuery(Query, null);

                // load from DMS
                var productAttributeTable = productDatabaseAccess.ExecuteDBQuery(Query, null);
                foreach (DataRow productDbRow in productAttributeTable.Rows)
                {
                    existingReplicationIds.Add(Convert.ToString(productDbRow["ReplicationID"]));
                }

                foreach (DataRow row in templateAttributeTable.Rows)
                {
                    var parameters1 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                         {
                                             new OleDatabaseCommandParameter("[AttributeID:]", OleDbType.Integer, row["AttributeID"]),
                                             new OleDatabaseCommandParameter("[AttributeGroupID:]", OleDbType.Integer, row["AttributeGroupID"]),
                                             new OleDatabaseCommandParameter("[ReplicationID:]", OleDbType.VarChar, row["ReplicationID"]),
                                             new OleDatabaseCommandParameter("[InternalName:]", OleDbType.VarChar, row["InternalName"]),
                                             new OleDatabaseCommandParameter("[ParentID:]", OleDbType.Integer, row["ParentID"]),
                                             new OleDatabaseCommandParameter("[AttributeType:]", OleDbType.Integer, row["AttributeType"]),
                                             new OleDatabaseCommandParameter("[DataMiningKeywords:]", OleDbType.VarChar, row["DataMiningKeywords"]),
                                         };
                    productDatabaseAccess.ExecuteDBNonQuery(Query2, parameters1);

                    // Read once so that the text lookup and every text insert for this attribute
                    // use the template's ID.
                    int attributeId = Convert.ToInt32(row["AttributeID"]);
                    const string LoadTextsQuery = "SELECT * FROM LS_AttributeText WHERE AttributeID = [AttributeId:];";
                    var parametrs = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                       {
                                           new OleDatabaseCommandParameter("[AttributeId:]", OleDbType.Integer, attributeId)
                                       };
                    var attributeTexts = templateDba.ExecuteDBQuery(LoadTextsQuery, parametrs);
                    const string InsertTextQuery = "INSERT INTO LS_AttributeText (AttributeID, DisplayName, LanguageID) VALUES ([AttributeID:], [DisplayName:], [LanguageID:]);";
                    foreach (DataRow textRow in attributeTexts.Rows)
                    {
                        var parameters2 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                             {
                                                 new OleDatabaseCommandParameter("[AttributeID]", OleDbType.Integer, attributeId),
                                                 new OleDatabaseCommandParameter("[DisplayName:]", OleDbType.VarChar, textRow["DisplayName"]),
                                                 new OleDatabaseCommandParameter("[LanguageID:]", OleDbType.Integer, textRow["LanguageID"])
                                             };
                        productDatabaseAccess.ExecuteDBNonQuery(InsertTextQuery, parameters2);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows inserted before a failure remain, because no transaction is used.
                _errors.Add(new ErrorItem(ex, "Exception occured in UpdateLsAttributesTable()."));
            }
            finally
            {
                productDatabaseAccess.CloseDBConnection();
                templateDba.CloseDBConnection();
            }
        }

        /// <summary>
        /// Re-points each recorded value row from its old attribute ID to the current ID of the
        /// same ReplicationID, in two passes so that swapped IDs are not confused. Example: if old
        /// 5 is now 8 and old 8 is now 5, a direct 5 to 8 update would mix those rows with the real
        /// 8 rows, and 8 to 5 would then catch both groups. Instead the first pass writes -newId-1,
        /// so 5 becomes -9 and 8 becomes -6. Negative values never match a later WHERE on an old
        /// ID. The final statement flips them back: -(-9)-1 is 8 and -(-6)-1 is 5.
        /// </summary>
        private void MapLsAttributeValues(DBA productDba, List<Tuple<int /*articleNodeId*/, int /*attributeId*/, string /*replicationId*/>> lsAttributeValues)
        {
            try
            {
                productDba.OpenDBConnection();

                foreach (var lsItem in lsAttributeValues)
                {
                    int articleNodeId = lsItem.Item1;
                    int attributeId = lsItem.Item2;
                    string replicationId = lsItem.Item3;

                    var attribute = productDba.ExecuteDBQuery(
                        "SELECT AttributeID FROM LS_Attribute WHERE ReplicationID = [ReplicationID:];",
                        new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                        {
                            new OleDatabaseCommandParameter("[ReplicationID:]", OleDbType.VarChar, replicationId)
                        });

                    // A ReplicationID with no attribute in the rebuilt table leaves its value rows
                    // at the old ID.
                    if (attribute.Rows.Count > 0)
                    {
                        int newAttributeId = Convert.ToInt32(attribute.Rows[0][0]);
                        // Unchanged IDs are never negated, so the final pass leaves them alone.
                        if (newAttributeId != attributeId)
                        {
                            // Matches every row of this article and old ID at once. A duplicate
                            // entry in the list finds nothing left to update, because its rows are
                            // already negative.
                            productDba.ExecuteDBNonQuery(
                                "UPDATE LS_AttributeValues SET AttributeID = [NewAttributeId:] WHERE ArticleNodeID = [ArticleNodeID:] AND AttributeID = [OldAttributeID:];",
                                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                                {
                                                    new OleDatabaseCommandParameter("[NewAttributeId:]", OleDbType.Integer, -newAttributeId - 1),
                                                    new OleDatabaseCommandParameter("[ArticleNodeID:]", OleDbType.Integer, articleNodeId),
                                                    new OleDatabaseCommandParameter("[OldAttributeID:]", OleDbType.Integer, attributeId),
                                                });
                        }
                    }
                }

                // The -1 offset keeps a new ID of 0 negative (-1) in the first pass, so that this
                // pass still finds it and restores it to 0.
                productDba.ExecuteDBNonQuery("UPDATE LS_AttributeValues SET AttributeID = -AttributeID - 1 WHERE AttributeID < 0;", null);
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in MapLsAttributeValues()."));
            }
            finally
            {
                productDba.CloseDBConnection();
            }
        }

        /// <summary>
        /// Returns true when an index named ArticleNodeID already exists on LS_AttributeValues.
        /// Otherwise it returns true only if ExecuteDBNonQuery reports a positive count for the
        /// CREATE INDEX. Any exception yields false without logging. The connection opened here is
        /// left open and is closed at the end of FixIssue.
        /// </summary>
        private bool SetIndexForLumsearchValues(DBA productDatabaseAccess)
        {
            bool success = false;
            try
            {
                productDatabaseAccess.OpenDBConnection();
                bool found = CheckIfIndexExists(productDatabaseAccess, "ArticleNodeID", "LS_AttributeValues");

                if (!found)
                {
                    const string query = "CREATE INDEX ArticleNodeID ON LS_AttributeValues (ArticleNodeID);";
                    success = 0 < productDatabaseAccess.ExecuteDBNonQuery(query, null);
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception)
            {
            }
            return success;
        }

        /// <summary>
        /// OLE DB Indexes restrictions are catalog, schema, index name, type and table name. Slots
        /// 2 and 4 filter by index name and table, so a match depends only on the name and not on
        /// the columns indexed.
        /// </summary>
        private bool CheckIfIndexExists(DBA productDatabaseAccess, string indexName, string tableName)
        {
            var restrictions = new string[5];
            restrictions[2] = indexName;
            restrictions[4] = tableName;
            var dataTable = productDatabaseAccess.OleDbConnection.GetSchema("Indexes", restrictions);
            return dataTable.Rows.Count > 0;
        }
    }
}
