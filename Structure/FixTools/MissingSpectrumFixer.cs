/*
 * Brings missing Spectrum data from a template database into the target. Both databases are opened
 * through nested DbaConnectionScopes, and a transaction is opened on the target. The target and
 * template connections, the table name and two column lists are then handed to the inherited
 * SyncTableIfDbSetsAreMissing.
 */
using System;
using Structure.Databases;
using Structure.DB;
using StructureEnums;

namespace Structure.FixTools
{
    internal class MissingSpectrumFixer : DbSetSyncFixer
    {
        /// <summary>
        /// Set once in the constructor, so every FixIssue call reads from this same template
        /// database.
        /// </summary>
        private readonly string _pathToTemplateDatabase;

        public MissingSpectrumFixer(string pathToTemplateDatabase)
        {
            _pathToTemplateDatabase = pathToTemplateDatabase;
        }

        public override void FixIssue(string pathToDatabaseToUpdate)
        {
            using (var scope = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
            {
                using (var templateScope = new DbaConnectionScope(new DBA(_pathToTemplateDatabase)))
                {
                    // Only the target database gets a transaction; the template is only passed in
                    // for reading.
                    scope.Dba.BeginTransaction();

                    SyncTableIfDbSetsAreMissing(scope.Dba, templateScope.Dba, "Spectrum", new[] { "Label" },
                                                new[] { "Label", "Content", "Type" });

                    // Reached only if the sync returns normally; an exception leaves through both
                    // using blocks without calling EndTransaction.
                    scope.Dba.EndTransaction();
                }
            }
        }

        public override bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.0.1");
        }
    }
}
