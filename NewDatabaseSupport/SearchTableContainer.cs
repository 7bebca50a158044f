/*
 * Builds one search table that shares the column names of the first table and collects the rows of
 * several tables. Each copied row's first column is overwritten with its ArticleNodeId and a
 * source tag, such as "42_Master" for rows of the first table.
 */
using System;
using System.Data;

namespace NewDatabaseSupport
{
    public class SearchTableContainer
    {
        public DataTable SearchTable { get; internal set; }

        public SearchTableContainer(DataTable main)
        {
            SearchTable = new DataTable(main.TableName);
            foreach (DataColumn column in main.Columns)
            {
                // Columns are added by name only, so they take the default string type.
                SearchTable.Columns.Add(column.ColumnName);
            }
            AddSearchTable(main, "Master");

        }

        public void AddSearchTable(DataTable table)
        {
            AddSearchTable(table, String.Empty);
        }

        public void AddSearchTable(DataTable table, string identifier)
        {
            foreach (DataRow oldRow in table.Rows)
            {
                DataRow newRow = SearchTable.NewRow();
                newRow.ItemArray = oldRow.ItemArray;
                // Source tables need an ArticleNodeId column; rows added without an identifier get
                // a key like "42_".
                newRow[0] = string.Format("{0}_{1}", oldRow["ArticleNodeId"], identifier);
                SearchTable.Rows.Add(newRow);
            }

        }
    }
}
