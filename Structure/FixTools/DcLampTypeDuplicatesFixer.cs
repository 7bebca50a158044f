/*
 * Merges lamp types in a product database whose texts differ only by letter case. FixIssue loads
 * the lamp type list once and groups entries by lower-cased Content. For each group with more than
 * one member, it calls CleanDuplicates with the lowest and highest ID. CleanDuplicates finds the
 * node owning each language-dependent entry through LanguageDependentInfoLink. It then detaches
 * and redirects the node of the entry to delete, removes that node and its links, and finally
 * deletes the entry itself.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    internal class DcLampTypeDuplicatesFixer : IIssueFixer
    {
        #region Public Methods

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            using (var proDbContext = new DbaConnectionScope(new DBA(pathToDatabaseToUpdate)))
            {
                var lampTypes = proDbContext.Dba.GetLampTypeList(0, false);
                foreach (var lampTypeInfo in lampTypes)
                {
                    // Singletons are skipped; a case-insensitive match always includes the entry
                    // itself, so the count is at least 1.
                    if (lampTypes.Count(l => l.Content.ToLower().Equals(lampTypeInfo.Content.ToLower())) <= 1)
                        continue;

                    var doubleEntries = lampTypes.Where(l => l.Content.ToLower().Equals(lampTypeInfo.Content.ToLower())).ToList();

                    var idMin = doubleEntries.Select(d => d.ID).Min();
                    var idMax = doubleEntries.Select(d => d.ID).Max();
                    // Each group is handled once, when the loop reaches its lowest-ID member.
                    // Example: IDs 4, 7 and 9 sharing a text give CleanDuplicates(4, 9).
                    if (lampTypeInfo.ID != idMin)
                        continue;

                    CleanDuplicates(idMin, idMax, proDbContext.Dba);
                }
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.0.0");
        }

        private void CleanDuplicates(int ldiIdCorrect, int ldiIdToDelete, DBA dba)
        {
            // parentIdMin holds the node of the entry being deleted and parentIdMax the node of
            // the kept entry. GetParentId yields 0 if no link exists.
            var parentIdMin = GetParentId(ldiIdToDelete, dba);
            var parentIdMax = GetParentId(ldiIdCorrect, dba);

            // The link under parent 2 is deleted before the remap; otherwise MapIds would rewrite
            // it to point at the kept node instead of removing it.
            DeleteFromNodeLinkTable(parentIdMin, dba);
            MapIds(parentIdMin, parentIdMax, dba);
            CleanLinkTables(parentIdMin, dba);
            
            const string deleteLdiSql = "DELETE FROM LanguageDependentInfo WHERE ID = [ID:]";

            var deleteLdiPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                    {
                                        new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, ldiIdToDelete)
                                    };

            dba.ExecuteDBNonQuery(deleteLdiSql, deleteLdiPara, false);
        }

        private int GetParentId(int id, DBA dba)
        {
            const string parentIdSql = "SELECT * FROM LanguageDependentInfoLink WHERE ChildID = [ChildID:]";

            var parentIdPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                   {
                                       new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, id)
                                   };
            var result = dba.ExecuteDBQuery(parentIdSql, parentIdPara, false);
            var parentId = 0;
            if (result.Rows.Count > 0)
            {
                // Only the first link row is read when several exist.
                parentId = Convert.ToInt32(result.Rows[0]["ParentID"]);
            }

            return parentId;
        }

        private void DeleteFromNodeLinkTable(int id, DBA dba)
        {
            const string deleteNodeLinkSql = "DELETE FROM NodeLink WHERE ParentID = 2 AND ChildID = [ChildID:]";
            var deleteNodeLinkPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                         {
                                             new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, id)
                                         };

            dba.ExecuteDBNonQuery(deleteNodeLinkSql, deleteNodeLinkPara, false);
        }

        private void MapIds(int oldId, int newId, DBA dba)
        {
            // Redirects every NodeLink row that pointed at the old node, whatever its parent.
            const string remapIdSql = "UPDATE NodeLink SET ChildID = [NewID:] WHERE ChildID = [ChildID:]";
            var remapIdPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                  {
                                      new OleDatabaseCommandParameter("[NewID:]", OleDbType.Integer, newId),
                                      new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, oldId)
                                  };

            dba.ExecuteDBNonQuery(remapIdSql, remapIdPara, false);
        }

        private void CleanLinkTables(int id, DBA dba)
        {
            const string deletNodeSql = "DELETE FROM Node WHERE ID = [ID:]";
            const string deleteLdiLinkSql = "DELETE FROM LanguageDependentInfoLink WHERE ParentID = [ID:]";
            var deletePara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                 {
                                     new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, id)
                                 };

            // Deletes the node row and every LanguageDependentInfoLink row it parents, using the
            // same ID parameter for both statements.
            dba.ExecuteDBNonQuery(deletNodeSql, deletePara, false);
            dba.ExecuteDBNonQuery(deleteLdiLinkSql, deletePara, false);
        }

        #endregion
    }
}
