/*
 * Adds the Flag (BIT) and SortNo (INTEGER) columns to DA_Category when they are absent, so a
 * second run changes nothing. The connection scope opens the database only if needed, and _dba is
 * set inside it before the column checks, which read it.
 */
using System.Data;

namespace Structure.FixTools
{
  internal class AddDynAttrSortNoAndFlagColumnFixer : IIssueFixer
  {
    DBA _dba;
    public void FixIssue(string pathToDatabaseToUpdate)
    {
      using (var conn = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
      {
        _dba = conn.Dba;

        if (!IsFlagColumnExists())
          conn.Dba.ExecuteDBNonQuery("ALTER TABLE DA_Category ADD COLUMN `Flag` BIT", null, false);

        if (!IsSortNumberColumnExists())
          conn.Dba.ExecuteDBNonQuery("ALTER TABLE DA_Category ADD COLUMN `SortNo` INTEGER", null, false);
      }
    }

    public bool UpdateRequired()
    {
      return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.1.0");
    }

    private bool IsFlagColumnExists()
    {
      return IsColumnExistsWithinTable("Flag");
    }

    private bool IsSortNumberColumnExists()
    {
      return IsColumnExistsWithinTable("SortNo");
    }

    private bool IsColumnExistsWithinTable(string columnName)
    {
      DataTable dt = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM DA_Category", null, false);

      return dt.Columns.Contains(columnName);
    }
  }
}
