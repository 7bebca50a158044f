/*
 * Sets LanguageDependentInfoTypeID to 10 on the LanguageDependentInfo row with ID 135 and
 * LanguageID 1041. UpdateRequired is true unless IsSecondVersionBigger reports the last-opened
 * version as bigger than 3.8.6.1.
 */
using Structure.Databases;
using Structure.DB;

namespace Structure.FixTools
{
    internal class DcControllabilityFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate, false);
            try
            {
                dba.OpenDBConnection();
                const string updateStatement = @"UPDATE LanguageDependentInfo SET LanguageDependentInfoTypeID = 10 WHERE ID = 135
                                                    AND LanguageID = 1041";
                dba.ExecuteDBNonQuery(updateStatement, null);
            }
            finally
            {
                // Runs even when the update throws, so the connection is closed before the
                // exception reaches the caller.
                dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired()
        {
            return !Helper.IsSecondVersionBigger("3.8.6.1", Helper.LastOpenendWithDmsVersion);
        }
    }
}
