/*
 * Copies attribute catalog rows from a template database into a product database wherever the
 * product lacks them. FixIssue opens both databases and starts a transaction on the product side.
 * It then calls the inherited SyncTableIfDbSetsAreMissing for four DA_ tables in turn before
 * ending the transaction.
 */
namespace Structure.FixTools
{
    internal class CreateAttributeEntries : DbSetSyncFixer
    {
        #region Fields

        /// <summary>
        /// Source of the rows to copy; it is only read from.
        /// </summary>
        private readonly string _pathToTemplateDatabase;

        #endregion

        #region Constructors and Destructors

        public CreateAttributeEntries(string pathToTemplateDatabase)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;
        }

        #endregion

        #region Public Methods

        public override void FixIssue(string pathToDatabaseToUpdate)
        {
            using (var proDbContext = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
            {
                using (var tempDbContext = new DbaConnectionScope(new DBA(_pathToTemplateDatabase)))
                {
                    proDbContext.Dba.BeginTransaction();
                    SyncTableIfDbSetsAreMissing(proDbContext.Dba, tempDbContext.Dba, "DA_Category",
                                                new[] {"ID", "Name", "SectionId"});
                    SyncTableIfDbSetsAreMissing(proDbContext.Dba, tempDbContext.Dba, "DA_Section",
                                                new[] {"ID", "Name", "NodeType", "NodeSubType"});
                    SyncTableIfDbSetsAreMissing(proDbContext.Dba, tempDbContext.Dba, "DA_Type", new[] {"ID", "Name"});
                    // DA_SectionNodes is matched on all three columns and uses SectionId as the ID
                    // column, so the base class never generates a new ID for it. The three tables
                    // above supply their own ID column and are also matched on all listed columns.
                    SyncTableIfDbSetsAreMissing(proDbContext.Dba, tempDbContext.Dba, "DA_SectionNodes", "SectionId",
                                                new[] {"SectionId", "NodeTypeId", "NodeSubTypeId"});
                    proDbContext.Dba.EndTransaction();
                }
            }
        }


        public override bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.1.0");
        }

        #endregion
    }
}
