/*
 * Adds an integer MaintenanceType column to the LampData table when the table does not have it
 * yet, so running the fix again changes nothing.
 */
namespace Structure.FixTools
{
    internal class MaintenanceTypeFixer : IIssueFixer
    {
        private DBA _dba;

        #region Public Methods

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            using (var proDbContext = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
            {
                // Must be set before the check, because IsColumnExistsWithinTable reads _dba.
                _dba = proDbContext.Dba;
                if (!IsMaintainanceTypeColumnExists())
                    proDbContext.Dba.ExecuteDBNonQuery("ALTER TABLE LampData ADD COLUMN `MaintenanceType` INTEGER", null, false);
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.1.0");
        }

        #endregion

        #region Methods

        private bool IsMaintainanceTypeColumnExists()
        {            
            return IsColumnExistsWithinTable("MaintenanceType");
        }

        private bool IsColumnExistsWithinTable(string columnName)
        {
            // TOP 1 keeps the read small; only the result's column set is inspected.
            var lampDataTable = _dba.ExecuteDBQuery("SELECT TOP 1 * FROM LampData", null, false);

            return lampDataTable.Columns.Contains(columnName);
        }

        #endregion
    }
}
