/*
 * Gives every node that has an Information of type 32 but none of type 69 a new type-69
 * Information. Its OverrideModelGeometryEnum value is derived from the type-32 row's
 * NumericContent. FixIssue reads every type-32 and type-69 Information together with its parent
 * node in one joined query, groups the rows by parent, then saves and links the new rows. All of
 * this runs inside a single DbaConnectionScope.
 */
using System.Data;
using System.Linq;
using Dial.Data.OleDatabases;
using Structure.Databases;
using Structure.DataClasses;
using Structure.DB;
using StructureEnums;

namespace Structure.FixTools
{
    internal class OverrideModelGeometryEnumFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate);
            using (new DbaConnectionScope(dba))
            {
                var oldOverrideInfoRows = this.GetCurrentInfoFromDbs(dba);
                this.ConvertOverrideInfosToNewEnumInfos(dba, oldOverrideInfoRows);
            }
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.9.0.1");
        }
        
        private DataTable GetCurrentInfoFromDbs(DBA dba)
        {
            string sql = 
            @"SELECT Info.Id, InfoLink.ParentId, Info.NumericContent, Info.InformationTypeID 
              FROM Information AS Info 
              INNER JOIN InformationLink AS InfoLink ON Info.Id = InfoLink.ChildId 
              WHERE Info.InformationTypeID = 32 OR Info.InformationTypeID = 69";
            // Each result row holds the Information ID, its parent from InformationLink,
            // NumericContent and the type. An Information linked under several parents appears
            // once per parent.
            return dba.ExecuteDBQuery(sql, new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>());
        }

        private void ConvertOverrideInfosToNewEnumInfos(DBA dba, DataTable dt)
        {
            // Field<int> needs ParentId and InformationTypeID to be non-null integers; a DBNull
            // value makes it throw.
            var groupedByParent = dt.Rows.Cast<DataRow>().GroupBy(row => row.Field<int>("ParentId"));
            var oldEnumInfoTypeId = 32;
            var newEnumInfoTypeId = 69;

            foreach (var parentIfoGroups in groupedByParent)
            {
                var currentInfoTypeIds = parentIfoGroups.Select(row => row.Field<int>("InformationTypeID"));
                var oldOverrideInfo = parentIfoGroups.FirstOrDefault(row => row.Field<int>("InformationTypeID") == oldEnumInfoTypeId);
                // Parents that already carry a type-69 row are skipped, so running the fixer again
                // adds no second entry.
                if (oldOverrideInfo != null && !currentInfoTypeIds.Contains(newEnumInfoTypeId))
                {
                    var parentId = parentIfoGroups.Key;
                    double numericContent = oldOverrideInfo.Field<double>("NumericContent");
                    // Only an exact 0 maps to Default; any other value, for example 1 or 0.5, maps
                    // to Manual.
                    var newEnumValue = numericContent.Equals(0) ? OverrideModelGeometryEnum.Default : OverrideModelGeometryEnum.Manual;
                    int newId = dba.GetNextFreeID(TableNames.Information.ToString());
                    var newInfo = new Information
                    {
                        ID = newId,
                        InformationTypeID = newEnumInfoTypeId,
                        NumericContent = (int)newEnumValue,
                        Content = string.Empty
                    };
                    dba.SaveInformation(newInfo);
                    // Links the new Information under the parent node from the group key. On the
                    // next run, the join in GetCurrentInfoFromDbs returns it under that parent,
                    // and the parent is skipped.
                    dba.CreateLink(parentId, TableNames.Node, newInfo.ID, TableNames.Information);
                }
            }
        }

    }
}
