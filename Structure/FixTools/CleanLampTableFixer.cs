namespace Structure.FixTools
{
  internal class CleanLampTableFixer : IIssueFixer
  {
    public void FixIssue(string pathToDatabaseToUpdate)
    {
      using (var conn = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
      {
        // A value of two literal double quotes becomes an empty string; the same is done for
        // UtilityFrequency.
        string query = "UPDATE LampData SET ZVEI = '' WHERE ZVEI = '\"\"'";
        conn.Dba.ExecuteDBNonQuery(query, null, false);

        query = "UPDATE LampData SET UtilityFrequency = '' WHERE UtilityFrequency = '\"\"'";
        conn.Dba.ExecuteDBNonQuery(query, null, false);
      }
    }

    public bool UpdateRequired()
    {
      // True when the last-opened version is below 3.9.0.0.
      return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.0.0");
    }
  }
}
