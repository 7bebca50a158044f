using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Structure.FixTools
{
    /// <summary>
    /// complete changes for Equipment behavior (optional, required)
    /// </summary>
    /// <remarks>
    /// the functionality of the Equipment switched from required to optional
    /// for GeometryCombis. The possibility to set the Equipment to required
    /// was removed and is now fix at optional.
    /// 
    /// Althoug the automatic migration for equipment migration already existed
    /// some projects created before that migration exists are broken. For those
    /// projects some correction scripts must be applied.
    /// 
    /// The most important script is to switch all existing equipments to optional.
    /// This must happen only for geometry combis with more than one equipment.
    /// In such cases the equipments are copied to a new geometry combi, which is
    /// optional without errors and is inserted between the old geometry combi and
    /// it's equipments. Inserting a new geometry combi is required because the equipments
    /// may be shared by many for example light series.
    /// 
    /// Dialog messages are not shown because not all creators are ready for that and project
    /// files on server side may be broken.
    /// 
    /// Also several steps must be done in one transaction, because not all creators
    /// update the version and nothing must be changed if other creators just open projects
    /// (e.g. point as product)
    /// 
    /// </remarks>
    internal class EquipmentFixer : IIssueFixer
    {
        #region Public Methods

        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate);

            using (var proDbContext = new DbaConnectionScope(dba))
            {
                // get equipment with wrong behavior 
                // there are some data with wrong behavior.. equipments in several geometry combis
                var sql = @"SELECT Node.ID AS LeoGC, Node_1.ID AS EqGC, Count(Node_2.ID) AS Anzahl
                    FROM (((Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN Node AS Node_1 ON NodeLink.ChildID = Node_1.ID) INNER JOIN NodeLink AS NodeLink_1 ON Node_1.ID = NodeLink_1.ParentID) INNER JOIN Node AS Node_2 ON NodeLink_1.ChildID = Node_2.ID
                    WHERE (((Node_1.NodeTypeID)=2) AND ((Node_1.NodeSubTypeID)=0) AND ((Node.NodeTypeID)=2) AND ((Node.NodeSubTypeID)=0) AND ((Node_2.NodeTypeID)=1) AND ((Node_2.NodeSubTypeID)=1))
                    GROUP BY Node.ID, Node_1.ID ORDER BY Node.ID;";

                // Each row holds an outer geometry combi, a geometry combi linked below it, and
                // the number of equipment nodes under that inner combi. The inner joins keep only
                // inner combis that have at least one equipment node.
                var result = proDbContext.Dba.ExecuteDBQuery(sql, null, false);

                // Maps each outer combi to its inner combis. GROUP BY returns each pair once, so a
                // list never holds an id twice.
                var gcParaCombiLinkDict = new Dictionary<int, List<int>>();

                foreach (System.Data.DataRow row in result.Rows)
                {
                    int gc = Convert.ToInt32(row["LeoGC"]);
                    int equipment = Convert.ToInt32(row["EqGC"]);

                    if (!gcParaCombiLinkDict.ContainsKey(gc))
                    {
                        gcParaCombiLinkDict[gc] = new List<int> { equipment };
                    }
                    else
                    {
                        gcParaCombiLinkDict[gc].Add(equipment);
                    }
                }

                foreach (var geoCombiId in gcParaCombiLinkDict.Keys)
                {
                    // Only outer combis with two or more inner combis are restructured. A single
                    // inner combi is left as it is.
                    if (gcParaCombiLinkDict[geoCombiId].Count < 2) continue;

                    // create new gc for light series
                    var newGc = new GeometryCombiOptional();

                    // The warning is logged before the transaction begins, and the completion
                    // message inside it.
                    proDbContext.Dba.AddLoggingInformation(StructureEnums.LoggingEvent.WARNING_OPENING, Application.ProductVersion, "Example Lighting Ltd",
                                        "GeometryCombi " + geoCombiId + " has multiple equipments", false);
                    // Each outer combi gets its own transaction, begun and ended within this
                    // iteration.
                    proDbContext.Dba.BeginTransaction();
                    // save new gc
                    var newGcId = proDbContext.Dba.SaveGeometryCombiOptional(newGc, true);

                    // create link between old gc and new gc
                    proDbContext.Dba.CreateLink(geoCombiId, StructureEnums.TableNames.NODE, newGcId,
                                                StructureEnums.TableNames.NODE, 0, true);

                    // The old link is removed before the new one is created, so each inner combi
                    // ends up under the new combi only. Example: outer 10 with inner 20 and 21
                    // becomes 10 → new → 20, 21.
                    foreach (var parameterCombiId in gcParaCombiLinkDict[geoCombiId])
                    {
                        // remove link geo combi to parameter geo combi
                        proDbContext.Dba.DeleteLink(geoCombiId, parameterCombiId, StructureEnums.TableNames.NODE, true);

                        // create link new geo combi to fxisting parameter combi
                        proDbContext.Dba.CreateLink(newGcId, StructureEnums.TableNames.NODE, parameterCombiId,
                                                    StructureEnums.TableNames.NODE, 0, true);
                    }

                    proDbContext.Dba.AddLoggingInformation(StructureEnums.LoggingEvent.OPENING,
                                        Application.ProductVersion, "Example Lighting Ltd",
                                        "GeometryCombi " + geoCombiId +
                                        ": equipments are optional now", true);
                    proDbContext.Dba.EndTransaction();
                }
            }
        }

        public bool UpdateRequired()
        {
            // Both version comparisons must hold for the fix to run.
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.3.9.9")
                && Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.4.0.6");
        }

        #endregion
    }
}
