using System.Data;

namespace SearchTableWorks
{
    /// <summary>
    /// A Quicksort implementation to sort a given DataTable by an column alphanumerically. 
    /// </summary>
    public static class DataTableSorter
    {
        /// <summary>
        /// Sorts a given DataTable by quicksort algorithm by a specified column name.
        /// </summary>
        /// <param name="table">The DataTable, which should be sorted.</param>
        /// <param name="column">The column, which should be the hook for the quicksortAlgorithm.</param>
        /// <param name="test">A boolean indicating if the Sorting process should be tested after it has successfully been performed.</param>
        /// <returns></returns>
        public static bool Sort(ref DataTable table, string column, bool test)
        {
            // Stays false when the column does not exist, and the table is then left unchanged.
            var result = false;
            if (table.Columns.Contains(column))
            {
                // An empty table passes right = -1, so InnerSort returns at once.
                InnerSort(ref table, 0, table.Rows.Count - 1, column);
                if (test)
                {
                    result = Test(ref table, column);
                }
                else
                {
                    // Without the test, success is reported without checking the order.
                    result = true;
                }
            }
            return result;
        }


        /// <summary>
        /// The inner quicksort implementation.
        /// </summary>
        /// <param name="table">The source DataTable</param>
        /// <param name="left">The left side index.</param>
        /// <param name="right">The right side index.</param>
        /// <param name="column">The column the algorithm should lookup.</param>
        private static void InnerSort(ref DataTable table, int left, int right, string column)
        {
            if (left < right)
            {
                var pivot = Divide(ref table, left, right, column);
                InnerSort(ref table, left, pivot - 1, column);
                InnerSort(ref table, pivot + 1, right, column);
            }
        }

        /// <summary>
        /// Compares the current sorting configuration by looking up every cell and ensures that the values are lexicographically sorted.
        /// </summary>
        /// <param name="table">The DataTable</param>
        /// <param name="column">The column which was sorted.</param>
        /// <returns></returns>
        internal static bool Test(ref DataTable table, string column)
        {
            // This uses the same culture-aware string.Compare on ToString values as Divide, so
            // numbers compare as text, e.g. "10" before "9". Equal neighbours pass, and tables of
            // zero or one row always pass.
            for (int i = 0; i < table.Rows.Count-1; i++)
            {
                //Check if there is an inconsistency
                if (string.Compare(table.Rows[i][column].ToString(), table.Rows[i+1][column].ToString()) > 0)
                {
                    return false;
                }
                
            }
            //no inconsistency found
            return true;

        }

        /// <summary>
        /// Divides the quicksort into two parts.
        /// </summary>
        /// <param name="table">The source DataTable.</param>
        /// <param name="left">The left side index.</param>
        /// <param name="right">The right side index.</param>
        /// <param name="column">The sort column.</param>
        /// <returns></returns>
        private static int Divide(ref DataTable table, int left, int right, string column)
        {
            var valuePointer = left;
            var minusPointer = right - 1;
            // The last row of the range is the pivot, and rows are compared by their text form.
            var pivot = right;
            var pivotElement = table.Rows[pivot][column].ToString();

            while (valuePointer < minusPointer)
            {
                //Go forward
                while (valuePointer < right && string.Compare(table.Rows[valuePointer][column].ToString(), pivotElement) <= 0)
                {
                    valuePointer++;
                }
                //Go backwards
                while (minusPointer > left && string.Compare(table.Rows[minusPointer][column].ToString(), pivotElement) >= 0)
                {
                    minusPointer--;
                }
                //Swap values if they are incorrectly sorted
                if (valuePointer < minusPointer)
                {
                    Swap(ref table, valuePointer, minusPointer);
                }
            }
            // Moving the pivot onto a larger row at valuePointer places it between the two
            // partitions.
            if (string.Compare(table.Rows[valuePointer][column].ToString(), pivotElement) > 0)
            {
                Swap(ref table, valuePointer, pivot);
            }

            return valuePointer;
        }

        /// <summary>
        /// Swaps values within the DataTable. Needs two indexes which point to the swappable rows.
        /// </summary>
        /// <param name="table">The source DataTable which should get the rows swapped..</param>
        /// <param name="i">The index of the first row.</param>
        /// <param name="j">The index of the second row.</param>
        private static void Swap(ref DataTable table, int i, int j)
        {
            // We need to create a copy of the row, 
            // because we are exchanging the itemArray of two rows,
            // therefore we need to make a safe back-up for row i.
            var newRow = table.NewRow();
            // The NewRow row is never added to the table. It only holds row i's values while row i
            // is overwritten.
            newRow.ItemArray = table.Rows[i].ItemArray;
            
            // Only cell values move. The DataRow objects keep their positions, so references held
            // to them now see other data.
            table.Rows[i].ItemArray = table.Rows[j].ItemArray;
            table.Rows[j].ItemArray = newRow.ItemArray;
        }
    }
}
