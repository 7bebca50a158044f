/*
 * Deletes all LS_AttributeValues rows of attributes in the attribute group whose InternalName is
 * "MountingType". FixIssue opens the product connection and resolves the group IDs with
 * GetAttributeGroupID. It collects the attribute IDs of every matching group with
 * GetLS_Attributes, then issues one delete per attribute ID. Both helpers run on the same DBA
 * instance opened by FixIssue, each wrapped in a DbaConnectionScope.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    internal class DeleteLsMountingTypeAttributes : IIssueFixer
    {
        #region Public Methods

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var productDatabaseAccess = new DBA(pathToDatabaseToUpdate);
            productDatabaseAccess.OpenDBConnection();
            var attributeGroupId = GetAttributeGroupID(productDatabaseAccess, "MountingType");
            // If no group matches, the list is empty and the loop below runs zero times; the
            // connection is still closed in finally.
            var lsAttributeIDs = GetLS_Attributes(attributeGroupId, productDatabaseAccess);

            try
            {
                // Any exception ends the loop without a report. Deletes already issued remain, and
                // the connection is still closed in finally.
                foreach (var id in lsAttributeIDs)
                {
                    const string sqlStatementDeleteValues =
                        "DELETE FROM LS_AttributeValues WHERE AttributeID = [AttributeID:];";
                    var deleteValuesPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                               {
                                                   new OleDatabaseCommandParameter("[AttributeID:]", OleDbType.Integer, id)
                                               };

                    productDatabaseAccess.ExecuteDBNonQuery(sqlStatementDeleteValues, deleteValuesPara, true);
                }
            }
            catch (Exception)
            {
                
            }
            finally
            {
                productDatabaseAccess.CloseDBConnection();
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.5.1");
        }

        /// <summary>
        /// Returns the whole result table, so every group with that internal name is passed on, not
        /// just one.
        /// </summary>
        private DataTable GetAttributeGroupID(DBA dba, string groupName)
        {
            DataTable dt;
            using (var productDatabaseAccess = new DbaConnectionScope(dba))
            {                
                const string sqlStatementGetAttrGroupId = "SELECT AttributeGroupID FROM LS_AttributeGroup WHERE InternalName = [InternalName:];";
                var groupNamePara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                        {
                                            new OleDatabaseCommandParameter("[InternalName:]", OleDbType.VarWChar, groupName)
                                        };

                dt = productDatabaseAccess.Dba.ExecuteDBQuery(sqlStatementGetAttrGroupId, groupNamePara, false);
            }

            return dt;
        }

        private List<int> GetLS_Attributes(DataTable attributeGroupId, DBA productDatabaseAccess)
        {
            var attributes = new List<int>();

            using (var productDatabaseAccess2 = new DbaConnectionScope(productDatabaseAccess))
            {
                try
                {
                    foreach (DataRow groupRow in attributeGroupId.Rows)
                    {
                        // Runs one query per group row; each group's attribute IDs are appended to
                        // the same list.
                        const string getAttributesQuery = "SELECT AttributeID FROM LS_Attribute WHERE AttributeGroupId = [AttributeGroupId:];";
                        var attributeGroupPara = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                                     {
                                                         new OleDatabaseCommandParameter("[AttributeGroupId:]", OleDbType.Integer,
                                                                                         groupRow["AttributeGroupId"])
                                                     };

                        var attributeIdResult = productDatabaseAccess2.Dba.ExecuteDBQuery(getAttributesQuery, attributeGroupPara,
                                                                                           false);

                        // Cast<int> unboxes each value, so a non-Int32 AttributeID throws. The
                        // catch below then prints the exception, and the IDs gathered from earlier
                        // groups are still returned.
                        var ids =
                            attributeIdResult.Rows.OfType<DataRow>()
                                             .Select((DataRow row) => row["AttributeID"])
                                             .Cast<int>()
                                             .ToList();

                        attributes.AddRange(ids);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            return attributes;
        }

        #endregion
    }
}
