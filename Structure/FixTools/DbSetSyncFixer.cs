/*
 * Base for fixers that copy rows from a template database into a product database. Derived classes
 * implement FixIssue and UpdateRequired and call one of the SyncTableIfDbSetsAreMissing overloads,
 * which all land in the six-argument form. That form reads the insert columns of every template
 * row and builds a parameterised existence check on the check columns. It inserts the row into the
 * product table only when that check returns no rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    internal abstract class DbSetSyncFixer : IIssueFixer
    {
        #region Methods

        public abstract void FixIssue(string pathToDatabaseToUpdate);

        public abstract bool UpdateRequired();

        /// <summary>
        /// Uses insertColumns as the check columns, so a row counts as present only if every
        /// inserted column matches.
        /// </summary>
        protected void SyncTableIfDbSetsAreMissing(DBA prod, DBA tpl, string table, string idColumnn,
                                                   string[] insertColumns)
        {
            SyncTableIfDbSetsAreMissing(prod, tpl, table, idColumnn, insertColumns, insertColumns);
        }

        /// <summary>
        /// Defaults the ID column to "ID" and matches on all inserted columns.
        /// </summary>
        protected void SyncTableIfDbSetsAreMissing(DBA prod, DBA tpl, string table, string[] insertColumns)
        {
            SyncTableIfDbSetsAreMissing(prod, tpl, table, "ID", insertColumns, insertColumns);
        }

        protected void SyncTableIfDbSetsAreMissing(DBA prod, DBA tpl, string table, string[] checkColumns,
                                                   string[] insertColumns)
        {
            SyncTableIfDbSetsAreMissing(prod, tpl, table, "ID", checkColumns, insertColumns);
        }

        protected void SyncTableIfDbSetsAreMissing(DBA prod, DBA tpl, string table, string idColumnn,
                                                   string[] checkColumns, string[] insertColumns)
        {
            // Column and table names are concatenated into the SQL text, so they must be plain
            // names valid in both databases; only the values travel as parameters.
            var colNames = String.Join(", ", insertColumns);
            var selectQuery = "SELECT " + colNames + " FROM " + table;

            var tplResult = tpl.ExecuteDBQuery(selectQuery, null, false);

            foreach (DataRow lampRow in tplResult.Rows)
            {
                var insertQuery = "INSERT INTO " + table + "(" + colNames + ") VALUES (";
                var checkExistsQuery = "SELECT * FROM " + table + " WHERE ";

                var prodPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                var checkPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                var colNameParams = new string[insertColumns.Length];

                for (var i = 0; i < insertColumns.Length; i++)
                {
                    var colName = insertColumns[i];
                    var val = lampRow[colName];
                    // The parameter type follows the boxed value: a string gives VarWChar, an int
                    // gives Integer, and anything else, including DBNull, stays Variant.
                    var databaseType = OleDbType.Variant;
                    colNameParams[i] = "[" + colName + ":]";
                    if (val is string)
                    {
                        databaseType = OleDbType.VarWChar;
                    }
                    if (val is int)
                    {
                        databaseType = OleDbType.Integer;
                    }
                    prodPara.Add(new OleDatabaseCommandParameter(colNameParams[i], databaseType, val));

                    if (checkColumns.Contains(insertColumns[i]))
                    {
                        // Example with check columns ID=5 and Name=NULL: the query becomes "SELECT
                        // * FROM T WHERE ID=[ID:] AND Name IS NULL AND  1;", with the trailing 1
                        // closing the last AND. A null column gets no check parameter.
                        checkExistsQuery += insertColumns[i] + (val is DBNull ? " IS NULL" : "=" + colNameParams[i]) + " AND ";
                        if (!(val is DBNull))
                            checkPara.Add(new OleDatabaseCommandParameter(colNameParams[i], databaseType, val));
                    }
                }

                checkExistsQuery += " 1;";

                insertQuery += string.Join(", ", colNameParams);
                insertQuery += ");";

                // True when the product already holds a matching row, in which case the insert
                // below is skipped.
                var insert = prod.ExecuteDBQuery(checkExistsQuery, checkPara, true).Rows.Count > 0;

                if (!insert)
                {
                    // When the insert columns lack ID and the ID column is "ID", the next free ID
                    // of the product table is appended as an extra column and value.
                    if (!insertColumns.Any(x => x.Equals("ID")) && idColumnn == "ID")
                    {
                        var targetId = prod.GetNextFreeID(table, idColumnn, true);
                        prodPara.Add(new OleDatabaseCommandParameter("ID:", OleDbType.Integer, targetId));
                        insertQuery = "INSERT INTO " + table + "(" + colNames + ", ID) VALUES (";
                        insertQuery += string.Join(", ", colNameParams);
                        insertQuery += ", [ID:]);";
                    }
                    prod.ExecuteDBNonQuery(insertQuery, prodPara, true);
                }
            }
        }

        #endregion
    }
}
