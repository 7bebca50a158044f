/*
 * For attribute 1293 in LS_AttributeValues, turns a stored range into a single value. Rows without
 * a SingleValue take their MinValue, and then MinValue and MaxValue are cleared on every row of
 * that attribute. A null or empty path, or a file that does not exist, makes the fix return
 * without touching anything.
 */
using System.Data;
using System.IO;
using Structure.Databases;
using Structure.DB;

namespace Structure.FixTools
{
    internal class LumSearchColorRenderingIndexFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
            {
                return;
            }

            var dba = new DBA(pathToDatabaseToUpdate, false);
            try
            {
                dba.OpenDBConnection();
                // Has to run before the clearing statement below, which would otherwise erase the
                // MinValue copied here; rows that already have a SingleValue keep it.
                dba.ExecuteDBNonQuery("UPDATE LS_AttributeValues SET  SingleValue = MinValue WHERE AttributeID = 1293 AND SingleValue IS null", null);
                dba.ExecuteDBNonQuery("UPDATE LS_AttributeValues SET  MinValue = null,  MaxValue = null WHERE AttributeID = 1293", null);
            }
            finally
            {
                // The state check keeps the finally block from closing a connection that
                // OpenDBConnection never opened.
                if (dba.State == ConnectionState.Open)
                {
                    dba.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.0.0");
        }
    }
}
