using System;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    /// <summary>
    /// For each article linked to node 30, replaces that link with links to nodes 28 and 29.
    /// </summary>
    internal class DcAdjustabilityFixer : IIssueFixer
    {
        #region Methods

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var productDatabaseAccess = new DBA(pathToDatabaseToUpdate);
            productDatabaseAccess.OpenDBConnection();
            // DISTINCT makes each article appear once, even if it has several status rows.
            const string articleNodeIdsSql = @"SELECT DISTINCT ArticleID FROM _ArticleStatus";
            var dtArticleNodes = productDatabaseAccess.ExecuteDBQuery(articleNodeIdsSql, null, false);
            foreach (DataRow articleNodeRow in dtArticleNodes.Rows)
            {
                var articleNodeId = Convert.ToInt32(articleNodeRow["ArticleID"]);

                // Articles without a link to node 30 are skipped. This also means a second run
                // finds nothing to change and creates no duplicate links.
                if (IsRotatableAndTiltableSet(productDatabaseAccess, articleNodeId))
                    RemapDcAdjustability(productDatabaseAccess, articleNodeId);
            }

            productDatabaseAccess.CloseDBConnection();
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.3.1");
        }

        private bool IsRotatableAndTiltableSet(DBA productDatabaseAccess, int articleNodeId)
        {
            // Any matching row is enough; only the row count is checked.
            const string rotatableAndTiltableSql =
                "SELECT DISTINCT * FROM NodeLink WHERE ParentID = [ParentID:] AND ChildID = [ChildID:]";
            var rotatableAndTiltablePara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                               {
                                                   new OleDatabaseCommandParameter(
                                                       "[ParentID:]", OleDbType.Integer, articleNodeId),
                                                   new OleDatabaseCommandParameter(
                                                       "[ChildID:]", OleDbType.Integer, 30)
                                               };
            var rotatableAndTiltableResult = productDatabaseAccess.ExecuteDBQuery(
                rotatableAndTiltableSql, rotatableAndTiltablePara, false);
            return (rotatableAndTiltableResult.Rows.Count > 0);
        }

        /// <summary>
        /// Runs without a transaction, so the delete and both CreateLink calls commit separately.
        /// If one CreateLink fails, the link to 30 is already gone.
        /// </summary>
        private void RemapDcAdjustability(DBA dba, int articleNodeId)
        {
            const string dcAdjustabilitySql = "DELETE FROM NodeLink WHERE ParentID = [ParentID:] AND ChildID = [ChildID:]";
            var dcAdjustabilityPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                               {
                                                   new OleDatabaseCommandParameter(
                                                       "[ParentID:]", OleDbType.Integer, articleNodeId),
                                                   new OleDatabaseCommandParameter(
                                                       "[ChildID:]", OleDbType.Integer, 30)
                                               };
            dba.ExecuteDBNonQuery(dcAdjustabilitySql, dcAdjustabilityPara, false);
            dba.CreateLink(articleNodeId, StructureEnums.TableNames.NODE, 28, StructureEnums.TableNames.NODE, 0);
            dba.CreateLink(articleNodeId, StructureEnums.TableNames.NODE, 29, StructureEnums.TableNames.NODE, 0);
        }

        #endregion
    }
}
