/*
 * Fills every null Article.LastModified with the current local time and leaves rows that already
 * have a value untouched. A DbaConnectionScope holds the connection open for this single update.
 */
using System;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using Structure.Databases;
using Structure.DB;

namespace Structure.FixTools
{
    internal class LastModifiedSetFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate);
            using (new DbaConnectionScope(dba))
            {
                // DateTime.Now is read once, when the parameter is built, so every updated row
                // gets the same timestamp.
                var parms = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                {
                    new OleDatabaseCommandParameter("ModifiedData:", OleDbType.DBDate, DateTime.Now)
                };
                dba.ExecuteDBNonQuery("UPDATE Article SET LastModified = [ModifiedData:] WHERE LastModified is null", parms);
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.0.0");
        }
    }
}
