/*
 * Rewrites NodeLink parents so that every node of type 7, 33 or 34, or of subtype 77, that hangs
 * under the Assigned top node is moved under the Pool top node. Required when the last-opened
 * version parses to at most 3.9.0.0.
 */
using System;
using System.Linq;
using Structure.Databases;
using Structure.DB;
using StructureEnums;

namespace Structure.FixTools
{
    internal class RegionalizationParentNodeFixer : IIssueFixer
    {
        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate);
            dba.OpenDBConnection();

            var obsoleteTopNodes = new[] { 7, 33, 34 }.Select(x => x.ToString());
            // In the format string, {0} becomes "7, 33, 34", {1} becomes 77, {2} the Assigned ID
            // and {3} the Pool ID. Links with any other parent stay as they are.
            string updateQuery1 = string.Format(
@"UPDATE NodeLink SET NodeLink.ParentID = {3} WHERE (NodeLink.ChildID IN
    (SELECT Node.ID FROM Node
        WHERE NodeTypeId IN ({0})
        OR NodeSubTypeID = {1}))
    AND NodeLink.ParentID = {2};", 
            string.Join(", ", obsoleteTopNodes),
            77, (int)TopNode.Assigned, (int)TopNode.Pool);

            dba.ExecuteDBNonQuery(updateQuery1, null);

            dba.CloseDBConnection();
        }

        public bool UpdateRequired()
        {
            // new Version throws if the stored version is null or cannot be parsed.
            var oldVersion = new Version(Helper.LastOpenendWithDmsVersion);
            return oldVersion <= new Version(3, 9, 0, 0);
        }
    }
}
