/*
 * Formats a DataTable as delimited text and compares two tables cell by cell. PrintTable and
 * PrintToCSVFile store the table in a shared static field and set the delimiter before reading
 * ResultString, which always formats whichever table was stored last. CompareTable first sorts
 * both tables by their ArticleNodeId column through DataTableSorter, which reorders the rows of
 * the passed tables themselves, and then compares the text of each cell with the cell at the same
 * position in the other table.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace SearchTableWorks
{
    public static class DataTableHelper
    {
        /// <summary>
        /// State shared by every caller: each print call overwrites it, and ResultString reads it,
        /// so ResultString needs an earlier print call to have set a table.
        /// </summary>
        private static DataTable _table;
        public static string Delim { get; set; }

        ///<summary>
        /// Prints a DataTable represented by the ResultString on the Console.
        ///</summary>
        public static void PrintTable(DataTable table)
        {
            _table = table;
            Delim = "\t";
            Console.WriteLine(ResultString);
        }

        public static void PrintToCSVFile(DataTable table)
        {
            _table = table;
            Delim = ";";
            File.WriteAllText("C:\\DataTablePrintout " + table.TableName + ".csv", ResultString);
        }

        public static string ResultString
        {
            get
            {
                // A null or empty delimiter falls back to a semicolon and is kept as the new Delim
                // value.
                if (String.IsNullOrEmpty(Delim))
                {
                    Delim = ";";
                }
                var result = new StringBuilder();

                // Print Header
                for (var i = 0; i < _table.Columns.Count; i++)
                {
                    // The delimiter goes before every column but the first, so columns A, B and C
                    // with ";" give "A;B;C".
                    result.AppendFormat("{0}{1}", (i > 0 ? Delim : String.Empty), _table.Columns[i].ColumnName);
                }
                // The second line break leaves one blank line between the header and the data
                // rows.
                result.AppendLine();
                result.AppendLine();

                // Print Values
                foreach (DataRow row in _table.Rows)
                {
                    for (var x = 0; x < row.ItemArray.Length; x++)
                    {
                        // Values are written through AppendFormat, so a DBNull cell appears as
                        // empty text between two delimiters.
                        result.AppendFormat("{0}{1}", (x > 0 ? Delim : String.Empty), row.ItemArray[x]);
                    }
                    result.AppendLine();
                }
                return result.ToString();
            }
        }

        /// <summary>
        /// Compares, if the given DataTable have the same values in the same cells.
        /// </summary>
        /// <param name="table1">The first DataTable</param>
        /// <param name="table2">The second DataTable</param>
        /// <returns>True, if all cells are equal with the other DataTable.</returns>
        public static bool CompareTable(DataTable table1, DataTable table2)
        {
            // Sort swaps the rows of the given table in place and returns false if the column is
            // missing or the rows are not in order afterwards.
            if (!DataTableSorter.Sort(ref table1, "ArticleNodeId", true))
            {
                return false;
            }
            if (!DataTableSorter.Sort(ref table2, "ArticleNodeId", true))
            {
                return false;
            }
            if (table1.Rows.Count != table2.Rows.Count)
            {
                return false;
            }
            //assume column consistency, if first columns count are equal
            if (table1.Columns.Count != table2.Columns.Count)
            {
                return false;
            }

            for (int i = 0; i < table1.Rows.Count; i++)
            {
                var row1 = table1.Rows[i];
                var row2 = table2.Rows[i];
                for (int t = 0; t < row1.ItemArray.Length; t++)
                {
                    var value1 = row1[t];
                    var foundMatchingValue = false;
                    // The loop runs exactly once, with j equal to t, so each cell is compared only
                    // with the cell at the same index in the other row.
                    for (int j = t; j <= t; j++)
                    {
                        var value2 = row2[j];
                        if (value1 == null && value2 == null)
                        {
                            foundMatchingValue = true;
                            break;
                        }
                        // A DBNull cell turns into empty text here, so it matches an empty string
                        // cell in the other table.
                        if (value1 != null && value2 != null)
                        {
                            // Only the text forms are compared, so an integer 5 and the string "5"
                            // count as equal.
                            if(String.Compare(value1.ToString(), value2.ToString()) == 0)
                            {
                                foundMatchingValue = true;
                                break;
                            }
                        }
                    }
                    if (!foundMatchingValue)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
