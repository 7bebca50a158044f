/*
 * Caps the lamp count at 1 for lamp data sets flagged for absolute photometry. FixIssue opens one
 * connection and selects every LampData row with IsAbsolutePhotometry = 1. It hands each ID to
 * CorrectNumberOfLamps, which finds the lamp-count Information row of the equipment above that
 * data set. When that count exceeds 1, it passes the Information ID to SetNumberOfLamps. All three
 * methods share the same open DBA, so the connection is opened before the loop and closed once, at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    internal class CorrectNoLampsForAbsoluteLuminaires : IIssueFixer
    {
        /// <summary>
        /// List supplied by the caller; exceptions raised during FixIssue's queries are appended
        /// here instead of being thrown.
        /// </summary>
        private readonly List<ErrorItem> _errors;

        public CorrectNoLampsForAbsoluteLuminaires(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        #region Methods

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var productDatabaseAccess = new DBA(pathToDatabaseToUpdate);
            productDatabaseAccess.OpenDBConnection();

            // One try surrounds the whole loop. The first exception stops processing of the
            // remaining lamp data rows and adds a single ErrorItem, while updates already made
            // stay in place.
            try
            {
                var lampDataResult = productDatabaseAccess.ExecuteDBQuery("SELECT ID, Load, Flux, IsAbsolutePhotometry FROM LampData WHERE IsAbsolutePhotometry = 1;", null, false);
                foreach (DataRow lampRow in lampDataResult.Rows)
                {                    
                    CorrectNumberOfLamps(productDatabaseAccess, Convert.ToInt32(lampRow["ID"]));
                }
            }
            catch (Exception e)
            {
                _errors.Add(new ErrorItem(e, "Error during correction of number lamps for absolute luminaires"));
            }
            finally            
            {
                productDatabaseAccess.CloseDBConnection();                
            }            
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.6.0");
        }
        
        private void CorrectNumberOfLamps(DBA dba, int lampDataId)
        {
            // The joins climb from the LampData row through Link to its lamp node (type 1, subtype
            // 2), then through NodeLink up to a parent node. A second NodeLink leads back down to
            // an equipment node (type 1, subtype 1), and InformationLink finally reaches
            // Information rows of type 4.
            const string lampSql = @"SELECT Information.ID, Information.NumericContent
                                        FROM Information INNER JOIN (InformationLink INNER JOIN ((((((LampData INNER JOIN Link ON LampData.ID = Link.ChildID) INNER JOIN Node AS LampNode ON Link.ParentID = LampNode.ID) INNER JOIN NodeLink ON LampNode.ID = NodeLink.ChildID) INNER JOIN Node ON NodeLink.ParentID = Node.ID) INNER JOIN NodeLink AS NodeLink_1 ON Node.ID = NodeLink_1.ParentID) INNER JOIN Node AS EquipNode ON NodeLink_1.ChildID = EquipNode.ID) ON InformationLink.ParentID = EquipNode.ID) ON Information.ID = InformationLink.ChildID
                                        WHERE (((LampData.ID)=[lampDataId:]) AND ((LampNode.NodeTypeID)=1) AND ((LampNode.NodeSubTypeID)=2) AND ((EquipNode.NodeTypeID)=1) AND ((EquipNode.NodeSubTypeID)=1) AND ((Information.InformationTypeID)=4));
                                        ";

            var lampSqlParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                        {
                                            new OleDatabaseCommandParameter("[lampDataId:]", OleDbType.Integer, lampDataId)
                                        };
            var result = dba.ExecuteDBQuery(lampSql, lampSqlParameters, false);
            
            // block correction if lampdataset not within an equipment
            // block correction if number lamp == 1
            if (result.Rows.Count <= 0) return;

            // Only the first row is used. Example: NumericContent 3 becomes 1, while 1 or 0 is
            // left unchanged. A DBNull value makes Convert.ToInt32 throw, which ends the loop in
            // FixIssue.
            var numberOfLamps = Convert.ToInt32(result.Rows[0]["NumericContent"]);
            if (numberOfLamps > 1)
            {
                // correct number lamp to 1 for actual lampdataset row
                SetNumberOfLamps(dba, Convert.ToInt32(result.Rows[0]["ID"]));                
            }
        }

        private void SetNumberOfLamps(DBA dba, int informationId)
        {            
            // Sets the value unconditionally; the caller does the greater-than-1 check.
            const string lampUpdateSql = @"UPDATE Information SET NumericContent = 1 WHERE ID = [ID:]";
            var lampUpdateSqlParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>
                                               {
                                                   new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, informationId)
                                               };

            dba.ExecuteDBNonQuery(lampUpdateSql, lampUpdateSqlParameters, false);
        }

        #endregion
    }

}
