/*
 * Overwrites one LS_AttributeText display name (attribute 1299, language 2057) in a product
 * database inside a transaction. If anything throws, it rolls back and records an ErrorItem.
 */
using System;
using System.Data;
using System.Collections.Generic;

namespace Structure.FixTools
{
    internal class Dimmable1_10LSFixer : IIssueFixer
    {
        private readonly List<ErrorItem> _errors;
        private string _pathToDatabase; 

        public Dimmable1_10LSFixer(List<ErrorItem> errors)
        {
            _errors = errors;
        }      

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            // A missing or empty path ends the call without touching the errors list.
            if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate))
                return;

            _pathToDatabase = pathToDatabaseToUpdate;
            DBA prod = null;

            try
            {
                prod = new DBA(_pathToDatabase, false);
                prod.OpenDBConnection();

                var sql = "UPDATE LS_AttributeText SET DisplayName = 'Dimmable 1..10V' WHERE (AttributeID)=1299 AND (LanguageID)=2057;";
                prod.BeginTransaction();
                prod.ExecuteDBNonQuery(sql, null, true);
            }
            catch (Exception ex)
            {
                if (prod != null)
                {
                    // prod is non-null only once the constructor has succeeded, so the rollback
                    // and the cleanup below can rely on it.
                    prod.RollBackTransaction();
                }
                _errors.Add(new ErrorItem(ex, "Exception occured in Dimmable1_10LSFixer."));
            }
            finally
            {
                if (prod != null)
                {
                    // EndTransaction is called in every case after construction, including after a
                    // rollback; the connection is closed only if it is still open.
                    prod.EndTransaction();
                    if (prod.State == ConnectionState.Open) prod.CloseDBConnection();
                }             
            }
        }

        public bool UpdateRequired()
        {
            // Returns exactly the result of the version comparison against 3.8.2.2.
            if (!Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.2.2")) return false;
            return true;
        }
    }
}
