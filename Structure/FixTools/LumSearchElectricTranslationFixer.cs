using System.Data;
using System.IO;

namespace Structure.FixTools
{
    internal class LumSearchElectricTranslationFixer : IIssueFixer
    {
        private string _pathToDatabase;

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate)) return;

            _pathToDatabase = pathToDatabaseToUpdate;

            var dba = new DBA(_pathToDatabase, false);
            try
            {
                dba.OpenDBConnection();
                // Only the row for attribute 1299 with LanguageID 2057 changes. No transaction is
                // used, and exceptions reach the caller after closing.
                string updateQuery = "UPDATE LS_AttributeText SET DisplayName = 'Dimmable 1..10V' WHERE AttributeID = 1299 AND LanguageID = 2057";
                dba.ExecuteDBNonQuery(updateQuery);
            }
            finally
            {
                if (dba.State == ConnectionState.Open)
                {
                    dba.CloseDBConnection();
                }
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, @"3.8.3.0");
        }
    }
}
