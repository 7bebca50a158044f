using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.FixTools
{
    /// <summary>
    /// Corrects the lamp power in the case of absolute Leos.
    /// </summary>
    internal class CorrectLampPowerForAbsolutePhotometries : IIssueFixer
    {
        private readonly List<ErrorItem> _errors;
        /// <summary>
        /// Errors are appended to the caller's own list instance.
        /// </summary>
        public CorrectLampPowerForAbsolutePhotometries(List<ErrorItem> errors)
        {
            _errors = errors;
        }

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate);
            dba.OpenDBConnection();
            // The inner catch records the first failure and abandons the remaining rows. The
            // finally closes the connection either way.
            try
            {
                try
                {
                    //get all lampdata entries with absolute photometry
                    var lampDataResult = dba.ExecuteDBQuery("SELECT ID, Load, Flux, IsAbsolutePhotometry FROM LampData WHERE IsAbsolutePhotometry = 1;");

                    foreach (DataRow lampdataRow in lampDataResult.Rows)
                    {
                        //only adjust Lampdata values where both the Load and the flux value are the same which indicates that this value is wrong
                        if (Convert.ToInt32(lampdataRow["Load"]) == Convert.ToInt32(lampdataRow["Flux"]))
                        {
                            var newLoad = GetEquipmentLoad(dba, Convert.ToInt32(lampdataRow["ID"]));

                            // A result of -1 (no equipment information) or 0 is never written, and
                            // an unchanged load is skipped. Example: Load and Flux both 1200 with
                            // equipment value 28 sets Load to 28.
                            if (Convert.ToInt32(lampdataRow["Load"]) != newLoad && newLoad > 0)
                            {
                                SetCorrectLampLoad(dba, Convert.ToInt32(lampdataRow["ID"]), newLoad);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _errors.Add(new ErrorItem(e, "Error during correction of lamp power for absolute Leos"));
                }
            }
            finally
            {
                dba.CloseDBConnection();
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.6.0");
        }

        /// <summary>
        /// Gets the equipment load.
        /// </summary>
        /// <param name="dba">The DBAccess Object used for updating the DMS.</param>
        /// <param name="lampDataId">The ID of the LampData entry to search the equipment for.</param>
        /// <returns>The value of the information text if found; otherwise -1.</returns>
        private int GetEquipmentLoad(DBA dba, int lampDataId)
        {
            // The join path runs LampData, then Link to the lamp node (type 1, subtype 2), then
            // its NodeLink parent, then that parent's NodeLink children, then the equipment node
            // (type 1, subtype 1), then InformationLink to Information of type 5. The equipment
            // node is a sibling of the lamp node under a shared parent.
            var sql = "SELECT LampData.ID, EquipNode.ID, LampNode.ID, Information.NumericContent " +
                      "FROM Information " +
                      "INNER JOIN (InformationLink " +
                      "INNER JOIN ((((((LampData " +
                      "INNER JOIN Link ON LampData.ID = Link.ChildID) " +
                      "INNER JOIN Node AS LampNode ON Link.ParentID = LampNode.ID) " +
                      "INNER JOIN NodeLink ON LampNode.ID = NodeLink.ChildID) " +
                      "INNER JOIN Node ON NodeLink.ParentID = Node.ID) " +
                      "INNER JOIN NodeLink AS NodeLink_1 ON Node.ID = NodeLink_1.ParentID) " +
                      "INNER JOIN Node AS EquipNode ON NodeLink_1.ChildID = EquipNode.ID) ON InformationLink.ParentID = EquipNode.ID) ON Information.ID = InformationLink.ChildID " +
                      "WHERE (((LampData.ID)=[lampDataId:]) AND ((LampNode.NodeTypeID)=1) AND ((LampNode.NodeSubTypeID)=2) AND ((EquipNode.NodeTypeID)=1) AND ((EquipNode.NodeSubTypeID)=1) AND ((Information.InformationTypeID)=5));";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("[lampDataId:]", OleDbType.Integer, lampDataId));

            var res = dba.ExecuteDBQuery(sql, parameters);

            // With several matches, the first row returned is used, and there is no ORDER BY. A
            // null NumericContent throws, and that failure is recorded in FixIssue.
            if (res.Rows.Count > 0)
            {
                return Convert.ToInt32(res.Rows[0]["NumericContent"]);
            }

            return -1;
        }

        /// <summary>
        /// Sets the correct lamp load.
        /// </summary>
        /// <param name="dba">The dba.</param>
        /// <param name="lampDataId">The lamp data id.</param>
        /// <param name="equipmentLoad">The equipment load.</param>
        private void SetCorrectLampLoad(DBA dba, int lampDataId, int equipmentLoad)
        {
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("[load:]", OleDbType.Integer, equipmentLoad));
            parameters.Add(new OleDatabaseCommandParameter("[lampDataID:]", OleDbType.Integer, lampDataId));

            dba.ExecuteDBNonQuery("UPDATE LampData SET Load = [load:] WHERE ID = [lampDataID:]", parameters);
        }
    }
}
