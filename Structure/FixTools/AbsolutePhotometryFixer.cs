/*
 * Moves a dial-defined language-dependent entry of one fixed type from each qualifying luminaire
 * node to its single lamp, when the last-opened version falls in a window. Each move is its own
 * transaction, and exceptions go into the error list passed to the constructor instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace Structure.FixTools
{
  internal class AbsolutePhotometryFixer : IIssueFixer
  {
    readonly List<ErrorItem> _errors;
    string _pathToDatabase;
    public AbsolutePhotometryFixer(List<ErrorItem> errors)
    {
      _errors = errors;
    }

    public void FixIssue(string pathToDatabaseToUpdate)
    {
      // An empty path or a missing file returns silently, before the version check.
      if (string.IsNullOrEmpty(pathToDatabaseToUpdate) || !System.IO.File.Exists(pathToDatabaseToUpdate)) return;

      _pathToDatabase = pathToDatabaseToUpdate;
      if (!UpdateRequired()) return;
      DBA _dba = new DBA(_pathToDatabase, false);

      try
      {
        _dba.OpenDBConnection();
          // Each row is one link whose parent node passes the fixed type and subtype filter and
          // whose child entry is dial-defined with the fixed info type.
          using (DataTable dt = _dba.ExecuteDBQuery("SELECT LanguageDependentInfoLink.ParentID, LanguageDependentInfoLink.ChildID FROM LanguageDependentInfo INNER JOIN (Node INNER JOIN LanguageDependentInfoLink ON Node.ID = LanguageDependentInfoLink.ParentID) ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID WHERE (((Node.NodeTypeID)=1) AND ((Node.NodeSubTypeID)=1) AND ((LanguageDependentInfo.DialDefined)=1) AND ((LanguageDependentInfo.LanguageDependentInfoTypeID)=7));", null, false))
          {
              foreach (DataRow dr in dt.Rows)
              {
                  int luminaireId = (int)dr["ParentID"];
                  int ldiId = (int)dr["ChildID"];

                  var lamps =_dba.GetEquipmentLamps(luminaireId, false);
                  // Only luminaires with exactly one lamp whose lamp data is absolute photometry
                  // are changed.
                  if (lamps.Count == 1 && lamps[0].LampData.IsAbsolutePhotometry)
                  {

                      try
                      {
                          // The link to the lamp is created before the luminaire's link is
                          // deleted; a failure rolls both back, is logged, and the loop goes on
                          // with the next row.
                          _dba.BeginTransaction();
                          _dba.CreateLink(lamps[0].ID, StructureEnums.TableNames.Node, ldiId, StructureEnums.TableNames.LanguageDependentInfo, 0, true);
                          _dba.DeleteLink(luminaireId, StructureEnums.TableNames.Node, ldiId, StructureEnums.TableNames.LanguageDependentInfo, true);
                          _dba.EndTransaction();
                      }
                      catch (Exception ex)
                      {
                          _errors.Add(new ErrorItem(ex, "Exception occured in AbsolutePhotometryFixer. While transaction."));
                          _dba.RollBackTransaction();
                      }
                  }
              }
          }


      }
      catch (Exception ex)
      {
        _errors.Add(new ErrorItem(ex, "Exception occured in AbsolutePhotometryFixer."));
      }
      finally
      {
        // Runs after errors too, closing the connection only if it is open.
        if (_dba.State == System.Data.ConnectionState.Open) _dba.CloseDBConnection();
      }
    }

    public bool UpdateRequired()
    {
      return Helper.IsSecondVersionBigger("3.7.99.9", Helper.LastOpenendWithDmsVersion) && (!Helper.IsSecondVersionBigger("3.8.1.0", Helper.LastOpenendWithDmsVersion));
    }
  }
}
