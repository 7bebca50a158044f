/*
 * Adds the ProductPart and SearchCategory columns, both VarChar(255), to DA_Attributes when they
 * are absent, so a second run changes nothing. The connection scope opens the database only if
 * needed, and _dba is set inside it before the column checks, which read it.
 */
using System.Data;

namespace Structure.FixTools
{
  internal class AddSearchTableColumns : IIssueFixer
  {
    DBA _dba;

    public void FixIssue(string pathToDatabaseToUpdate)
    {
      using (var conn = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
      {
        _dba = conn.Dba;

        if (!IsProductPartColumnExists())
          conn.Dba.ExecuteDBNonQuery("ALTER TABLE DA_Attributes ADD COLUMN `ProductPart` VarChar(255)", null, false);

        if (!IsSearchCategoryColumnExists())
          conn.Dba.ExecuteDBNonQuery("ALTER TABLE DA_Attributes ADD COLUMN `SearchCategory` VarChar(255)", null, false);
      }
    }

    public bool UpdateRequired()
    {
      return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.1.0");
    }

    private bool IsProductPartColumnExists()
    {
      return IsColumnExistsWithinTable("ProductPart");
    }

    private bool IsSearchCategoryColumnExists()
    {
      return IsColumnExistsWithinTable("SearchCategory");
    }

    private bool IsColumnExistsWithinTable(string columnName)
    {
      DataTable dt = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM DA_Attributes", null, false);

      return dt.Columns.Contains(columnName);
    }
  }
}
