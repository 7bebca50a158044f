/*
 * Stores and reads groups, which are nodes of group type whose content is a sorted list of
 * information, language-dependent information and files, through the OLE DB query layer inherited
 * from DataRepository. SaveGroup and DeleteGroup each run inside one transaction. They hand record
 * and link work to StructureRepository and FileRepository, resolved from Locator, and on any
 * exception they roll back and return -1 or false. Reads build a Group by querying the node's
 * subtype and then collecting its three content lists, and the list methods call GetGroup or
 * GetGroupUsingFileCache once per queried node ID. RepositoryStorage holds shared flags:
 * UseFileContentCache picks the file loader, UseCatalogueCache enables the object cache in
 * GetNodeGroupList, and ForUldUsageOnly turns that method off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

using Dial.Data.OleDatabases;

using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Repository for group nodes. It reaches the database through the ExecuteDBQuery and
    /// transaction helpers of its base class, and reaches other repositories through Locator.
    /// </summary>
    class GroupRepository: DataRepository
    {
        /// <summary>
        /// The DBI instance is passed straight to the base class, which owns the database access.
        /// </summary>
        public GroupRepository(DBI.DBI dbi)
            : base(dbi)
        {
        }

        #region Group Management

        /// <summary>
        /// Returns one dial-defined assignment text per group node of subtype groupID in language
        /// langID. Each result carries the node ID and subtype in its Tag, so
        /// GetIncompleteGroupList can turn it back into a group shell.
        /// </summary>
        public List<LanguageDependentInformation> GetGroupAssignmentList(int langID, int groupID, bool transaction)
        {
            List<LanguageDependentInformation> assignementList = new List<LanguageDependentInformation>();

            // Each parameter matches a [Name:] placeholder in the query below, and they are added
            // in the same order in which the placeholders appear.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeTypeIDCommandParameter = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Group);
            OleDatabaseCommandParameter nodeSubTypeIDCommandParameter = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, groupID);
            OleDatabaseCommandParameter ldiTypeCommandParameter = new OleDatabaseCommandParameter("LDIType", OleDbType.Integer, (int)LanguageDependentInformationTypes.AssignementInformation);
            OleDatabaseCommandParameter langIDCommandParameter = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);
            parameterCollection.Add(nodeTypeIDCommandParameter);
            parameterCollection.Add(nodeSubTypeIDCommandParameter);
            parameterCollection.Add(langIDCommandParameter);
            parameterCollection.Add(ldiTypeCommandParameter);

            // Node is joined to its assignment text and to NodeLink rows where it is the child,
            // and Used is the count of those parent links minus one; for example, a group linked
            // under three parents gives Used = 2. Because the NodeLink join is INNER, a group with
            // no parent link returns no row. Content is cut to its first 65000 characters by Left.
            DataTable result = ExecuteDBQuery(@"SELECT Node.ID AS NodeID, LanguageDependentInfo.ID AS LangDepInfoID, Left(LanguageDependentInfo.Content,65000) AS Content, Count(NodeLink.ParentID)-1 AS Used
            FROM ((LanguageDependentInfoLink INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID
            GROUP BY Node.ID, LanguageDependentInfo.ID, Left(LanguageDependentInfo.Content,65000), Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageID, LanguageDependentInfo.LanguageDependentInfoTypeID
            HAVING ((Node.NodeTypeID=[NodeTypeID:]) AND (Node.NodeSubTypeID=[NodeSubTypeID:]) AND (LanguageDependentInfo.DialDefined=1) AND (LanguageDependentInfo.LanguageID=[LangID:]) AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDIType:])", parameterCollection, transaction);
            int dataTableRowsCount = result.Rows.Count;
            for (int index = 0; index < dataTableRowsCount; index++)
            {
                // Convert.ToInt32 accepts whatever integer type the provider returns for the ID
                // columns.
                int langDepID = Convert.ToInt32(result.Rows[index]["LangDepInfoID"]);
                // Content is cast directly, so a DBNull value in this column would throw an
                // InvalidCastException.
                string content = (string)result.Rows[index]["Content"];
                int nodeID = Convert.ToInt32(result.Rows[index]["NodeID"]);
                int groupId = groupID;
                LanguageDependentInformation pid = new LanguageDependentInformation();
                pid.ID = langDepID;
                pid.Content = content;
                pid.LangID = langID;
                // The type and DialDefined values are not read from the row; they are the values
                // the query filtered on, so they hold for every row returned.
                pid.InformationTypeID = (int)LanguageDependentInformationTypes.AssignementInformation;
                pid.DialDefined = (int)Z_YesNoTypes.Yes;
                // Tag layout is [group node ID, subtype]. GetIncompleteGroupList reads index 0 as
                // Group.ID and index 1 as NodeSubType, so the order must not change.
                pid.Tag = new int[] { nodeID, groupId };
                assignementList.Add(pid);
            }
            return assignementList;
        }

        /// <summary>
        /// Returns the group node ID on success and -1 on any failure. When newGroup is true, a new
        /// group node is created and its content is linked to it. When false, groupItem.ID must be
        /// an existing group node, and its content links and file nodes are rebuilt from
        /// ContentList.
        /// </summary>
        public int SaveGroup(Group groupItem, bool newGroup)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fr = Locator.Resolve<FileRepository>();

            // Only an empty string triggers a new GUID; a null UpdateGUID is left as it is.
            if (groupItem.UpdateGUID == string.Empty)
            {
                groupItem.UpdateGUID = System.Guid.NewGuid().ToString();
            }

            if (newGroup)
            {
                // Node creation, record saves, links and file saves all share this transaction, so
                // a throw anywhere below undoes the whole group.
                BeginTransaction();
                try
                {
                    // Important: Reset unique information so that here also all non unique information have a "new" reference.
                    foreach (NumberedObject no in groupItem.ContentList)
                    {
                        // This pass runs only for new groups, before any record is checked or
                        // saved in the loop further down.
                        if (no.Content is Information)
                        {
                            Information NewInformation = (Information)no.Content;
                            if (NewInformation.DialDefined == 1)
                            {
                                // Only the first dial-defined catalogue number is looked at; the
                                // break below ends the scan once it has been handled, whether or
                                // not it was reset.
                                if (NewInformation.InformationTypeID == (int)InformationTypes.CatNumber)
                                {
                                    // Catalogue number
                                    int DBInformation = structureRepository.CheckInformationInDB(NewInformation, true);
                                    // A result other than -1 means the same catalogue number is
                                    // already stored, so the content is replaced by a fresh GUID
                                    // string before the save loop looks it up.
                                    if (DBInformation != -1)
                                    {
                                        // Reset only, if catalogue number already in use!
                                        NewInformation.Content = System.Guid.NewGuid().ToString();
                                    }
                                    else
                                    {
                                        // If Catalognumber is new, then therefor whole group is new. No reset needed!
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    // CreateNewNode signals failure with -1, and the bare exception below exists
                    // only to reach the rollback in the catch block.
                    int groupNodeID = structureRepository.CreateNewNode((int)NodeTypes.Group, groupItem.NodeSubType, string.Empty, true);
                    if (groupNodeID == -1)
                    {
                        throw new Exception();
                    }
                    // This link, built from the CatalogPart node-type value and the new node, is
                    // the one DeleteGroup removes with DeleteLink((int)NodeTypes.CatalogPart,
                    // nodeID, ...).
                    structureRepository.CreateLink((int)StructureEnums.NodeTypes.CatalogPart, StructureEnums.TableNames.Node, groupNodeID, StructureEnums.TableNames.Node);

                    // Each content item is linked to the group node with its own SortNo. Existing
                    // matching records are reused and new ones are stored first, so equal content
                    // is shared between groups, not duplicated.
                    foreach (NumberedObject no in groupItem.ContentList)
                    {
                        int sortNo = no.SortNo;
                        // content of type information
                        if (no.Content is Information && !(no.Content is LanguageDependentInformation))
                        {
                            Information newInformation = (Information)no.Content;
                            int informationID = structureRepository.CheckInformationInDB(newInformation, true);
                            if (informationID == -1)
                            {
                                // The ID is taken from GetNextFreeId and assigned before
                                // SaveInformation, because the link that follows uses
                                // newInformation.ID.
                                int newInformationID = structureRepository.GetNextFreeId("Information", true);
                                newInformation.ID = newInformationID;
                                structureRepository.SaveInformation(newInformation);
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, newInformation.ID, StructureEnums.TableNames.Information, sortNo);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, informationID, StructureEnums.TableNames.Information, sortNo);
                            }
                        }
                            // content of type languageDependentinformation
                        else if (no.Content is LanguageDependentInformation)
                        {
                            LanguageDependentInformation newLanguageDependentInformation = (LanguageDependentInformation)no.Content;
                            // A blank TypeName becomes "0" before the lookup, so the duplicate
                            // check, the save and the link all use the same type name.
                            if (string.IsNullOrWhiteSpace(newLanguageDependentInformation.TypeName))
                            {
                                newLanguageDependentInformation.TypeName = "0";
                            }
                            int langDepInfoID = structureRepository.CheckLanguageDependentInformationInDB(newLanguageDependentInformation, true);

                            if (langDepInfoID == -1)
                            {
                                int newLangDepInfoID = structureRepository.GetNextFreeId("LanguageDependentInfo", true);
                                newLanguageDependentInformation.ID = newLangDepInfoID;
                                structureRepository.SaveLanguageDependentInformation(newLanguageDependentInformation);
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, newLanguageDependentInformation.ID, StructureEnums.TableNames.LanguageDependentInformation, sortNo, newLanguageDependentInformation.TypeName);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, langDepInfoID, StructureEnums.TableNames.LanguageDependentInformation, sortNo, newLanguageDependentInformation.TypeName);
                            }
                        }
                            // content of type file
                        else if (no.Content is File)
                        {
                            File newFile = (File)no.Content;

                            // SaveFile returns the stored file's ID, or -1. Throwing on -1 rolls
                            // back everything done so far for this group.
                            int fileID = fr.SaveFile(newFile, true);
                            if (fileID == -1)
                            {
                                throw new Exception("File not saved");
                            }

                            // Files are linked as Node children of the group, which is why the
                            // update path and DeleteGroup treat them as file nodes.
                            structureRepository.CreateLink(groupNodeID, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node, sortNo);
                        }
                        else
                        {
                            // Any content type other than the three handled ones aborts the save,
                            // and the catch then returns -1.
                            throw new Exception("Type unknown");
                        }
                    }
                    EndTransaction();
                    return groupNodeID;
               }
               catch
               {
                   // Every exception in the new-group path ends here: the transaction is rolled
                   // back and -1 is returned, so callers must check for -1 and not expect an
                   // exception.
                   RollBackTransaction();
                   return -1;
               }
            }
            else
            {
                // Update path: the group node itself is kept, and everything hanging from it is
                // removed and then rebuilt from ContentList inside one transaction.
                BeginTransaction();
                try
                {
                    // File nodes of this group are removed completely, with their links and the
                    // node rows, because the loop below saves every file again as a new node.
                    List<int> fileNodeIdList = fr.GetFileNodeIDList(groupItem.ID, true);
                    foreach (int nodeID in fileNodeIdList)
                    {
                        structureRepository.DeleteLinks(nodeID, true);
                        structureRepository.DeleteAllInfoLinks(nodeID, true);
                        structureRepository.DeleteAllLangDepInfoLinks(nodeID, true);
                        structureRepository.DeleteAllNodeLinks(nodeID, true);
                        structureRepository.DeleteNode(nodeID, true);
                    }

                    // These three calls clear the group's information, language-dependent
                    // information and node links. The records they pointed to are kept, so the
                    // lookups below can find and reuse them.
                    structureRepository.DeleteAllInfoLinks(groupItem.ID, true);
                    structureRepository.DeleteAllLangDepInfoLinks(groupItem.ID, true);
                    structureRepository.DeleteAllNodeLinks(groupItem.ID, true);

                    // The existing node ID is reused, so references to the group from outside stay
                    // valid.
                    int groupNodeID = groupItem.ID;
                    foreach (NumberedObject no in groupItem.ContentList)
                    {
                        // Apart from the file ID reset, this loop follows the same check, save and
                        // link steps as the new-group loop above; a change to one usually needs
                        // the same change in the other.
                        int sortNo = no.SortNo;
                        // content of type information
                        if (no.Content is Information && !(no.Content is LanguageDependentInformation))
                        {
                            Information newInformation = (Information)no.Content;
                            int informationID = structureRepository.CheckInformationInDB(newInformation, true);
                            if (informationID == -1)
                            {
                                int newInformationID = structureRepository.GetNextFreeId("Information", true);
                                newInformation.ID = newInformationID;
                                structureRepository.SaveInformation(newInformation);
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, newInformation.ID, StructureEnums.TableNames.Information, sortNo);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, informationID, StructureEnums.TableNames.Information, sortNo);
                            }
                        }
                            // content of type languageDependentinformation
                        else if (no.Content is LanguageDependentInformation)
                        {
                            LanguageDependentInformation newLanguageDependentInformation = (LanguageDependentInformation)no.Content;
                            if(string.IsNullOrWhiteSpace(newLanguageDependentInformation.TypeName))
                            {
                                newLanguageDependentInformation.TypeName = "0";
                            }
                            int langDepInfoID = structureRepository.CheckLanguageDependentInformationInDB(newLanguageDependentInformation, true);
                            
                            if (langDepInfoID == -1)
                            {
                                int newLangDepInfoID = structureRepository.GetNextFreeId("LanguageDependentInfo", true);
                                newLanguageDependentInformation.ID = newLangDepInfoID;
                                structureRepository.SaveLanguageDependentInformation(newLanguageDependentInformation);
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, newLanguageDependentInformation.ID, StructureEnums.TableNames.LanguageDependentInformation, sortNo, newLanguageDependentInformation.TypeName);
                            }
                            else
                            {
                                structureRepository.CreateLinkIfNotExists(groupNodeID, StructureEnums.TableNames.Node, langDepInfoID, StructureEnums.TableNames.LanguageDependentInformation, sortNo, newLanguageDependentInformation.TypeName);
                            }
                        }
                            // content of type file
                        else if (no.Content is File)
                        {
                            File newFile = (File)no.Content;
                            newFile.ID = -1; // Reset id to force saving of an equal but new file, important for import mode!

                            int fileID = fr.SaveFile(newFile, true);
                            if (fileID == -1)
                            {
                                throw new Exception("File not saved");
                            }

                            // The new file node is linked with the item's SortNo, replacing the
                            // file node deleted at the start of this path.
                            structureRepository.CreateLink(groupNodeID, StructureEnums.TableNames.Node, fileID, StructureEnums.TableNames.Node, sortNo);
                        }
                        else
                        {
                            throw new Exception("Type unknown");
                        }
                    }
                    EndTransaction();
                    return groupNodeID;
                }
                catch
                {
                    // Any failure in the update path rolls back the deletions as well, so the
                    // group keeps its previous content.
                    RollBackTransaction();
                    return -1;
                }
            }
        }

        /// <summary>
        /// Removes the group node nodeID, its sub-nodes and its links in one transaction. It
        /// returns true on commit and false after a rollback. removeLinks controls whether
        /// DeleteNodeLinks also runs.
        /// </summary>
        public bool DeleteGroup(int nodeID, bool removeLinks)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fr = Locator.Resolve<FileRepository>();

            BeginTransaction();
            try
            {
                // Sub-nodes are read before DeleteSubNodes runs, so their IDs are still known for
                // the file-node link cleanup further down.
                List<Node> subNodes = structureRepository.GetSubNodes(nodeID, true);
                structureRepository.DeleteSubNodes(nodeID, true);

                //Delete Links
                structureRepository.DeleteLinks(nodeID, true);
                structureRepository.DeleteAllNodeLinks(nodeID, true);
                structureRepository.DeleteAllInfoLinks(nodeID, true);
                structureRepository.DeleteAllLangDepInfoLinks(nodeID, true);

                // File nodes are picked from the saved list by comparing Type with TableNames.Node
                // cast to NodeTypes and SubType with NodeSubTypes.File; only those get their own
                // links deleted.
                IEnumerable<Node> fileNodes = subNodes.Where(node => node.Type == (NodeTypes)TableNames.Node && node.SubType == NodeSubTypes.File);
                foreach (Node node in fileNodes)
                {
                    structureRepository.DeleteLinks(node.Id, true);
                }

                // The node row is deleted only after all its links have been removed.
                structureRepository.DeleteNode(nodeID, true);
                // Removes the CatalogPart link that SaveGroup creates for every new group.
                structureRepository.DeleteLink((int)NodeTypes.CatalogPart, nodeID, TableNames.Node, true);
                if (removeLinks)
                {
                    structureRepository.DeleteNodeLinks(nodeID, true);
                }

                EndTransaction();
                return true;
            }
            catch
            {
                RollBackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Returns the raw rows for the group nodes of subtype groupID in one language: node ID,
        /// assignment text ID, content cut to 65000 characters, the Used parent count, and the
        /// numeric sort number when one is linked.
        /// </summary>
        public DataTable GetGroupTable(int groupID, int langID, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeTypeIDCommandParameter = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Group);
            OleDatabaseCommandParameter nodeSubTypeIDCommandParameter = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, groupID);
            OleDatabaseCommandParameter nodeLanguageIDCommandParameter = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);
            OleDatabaseCommandParameter infoTypeCommandParameter = new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, (int)InformationTypes.SortNo);
            OleDatabaseCommandParameter ldiTypeCommandParameter = new OleDatabaseCommandParameter("LDIType", OleDbType.Integer, (int)LanguageDependentInformationTypes.AssignementInformation);
            parameterCollection.Add(nodeTypeIDCommandParameter);
            parameterCollection.Add(nodeSubTypeIDCommandParameter);
            parameterCollection.Add(nodeLanguageIDCommandParameter);
            parameterCollection.Add(infoTypeCommandParameter);
            parameterCollection.Add(ldiTypeCommandParameter);

            // InformationLink and Information are LEFT JOINed, and the Is Null alternatives keep
            // groups with no linked information; such rows carry DBNull in SortNo. Linked
            // information must be dial-defined and of the SortNo type to count.
            DataTable groupDataTable = ExecuteDBQuery(@"SELECT Node.ID AS NodeID, LanguageDependentInfo.ID AS LangDepInfoID, Left(LanguageDependentInfo.Content,65000) AS Content, Count(NodeLink.ParentID)-1 AS Used, Information.NumericContent AS SortNo
            FROM (((LanguageDependentInfoLink INNER JOIN Node ON LanguageDependentInfoLink.ParentID = Node.ID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID) LEFT JOIN (InformationLink LEFT JOIN Information ON Information.ID = InformationLink.ChildID) ON Node.ID = InformationLink.ParentID
            GROUP BY Node.ID, LanguageDependentInfo.ID, Left(LanguageDependentInfo.Content,65000), Information.NumericContent, Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageID, Information.DialDefined, Information.InformationTypeID, LanguageDependentInfo.LanguageDependentInfoTypeID
            HAVING (((Node.NodeTypeID)=[NodeTypeID:]) AND ((Node.NodeSubTypeID)=[NodeSubTypeID:]) AND ((LanguageDependentInfo.DialDefined)=1) AND ((LanguageDependentInfo.LanguageID)=[LangID:]) AND ((Information.DialDefined)=1 Or (Information.DialDefined) Is Null) AND ((Information.InformationTypeID)=[InfoType:] OR (Information.InformationTypeID) Is Null) AND ((LanguageDependentInfo.LanguageDependentInfoTypeID)=[LDIType:]));", parameterCollection, transaction);
            return groupDataTable;
        }

        /// <summary>
        /// Returns the full groups that are NodeLink children of nodeID, loaded in language langID
        /// and served from the shared object cache when it is on.
        /// </summary>
        public List<Group> GetNodeGroupList(int nodeID, int langID, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            // With ForUldUsageOnly set, an empty list is returned and no query runs.
            if (rs.ForUldUsageOnly)
            {
                return new List<Group>();
            }

            List<Group> nodeGroups = new List<Group>();
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeIDCommandParameter = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter nodeTypeGroup = new OleDatabaseCommandParameter("NodeTypeGroup", OleDbType.Integer, (int)NodeTypes.Group);
            parameterCollection.Add(nodeIDCommandParameter);
            parameterCollection.Add(nodeTypeGroup);

            // Node is the parent in NodeLink, and GroupNode is the child, kept only when its node
            // type is Group.
            DataTable groupIdTable = ExecuteDBQuery(@"SELECT GroupNode.ID AS GroupNodeID
            FROM (Node INNER JOIN NodeLink ON Node.ID = NodeLink.ParentID) INNER JOIN Node AS GroupNode ON NodeLink.ChildID = GroupNode.ID
            WHERE Node.ID=[NodeID:] AND GroupNode.NodeTypeID=[NodeTypeGroup:]", parameterCollection, transaction);
            int dataTableRowsCount = groupIdTable.Rows.Count;

            for (int index = 0; index < dataTableRowsCount; index++)
            {
                int groupNodeId = Convert.ToInt32(groupIdTable.Rows[index]["GroupNodeID"]);
                Group newGroup;
                // The object cache is keyed by the group node ID alone, so langID plays no part in
                // a cache hit. A group cached while loading one language is returned unchanged for
                // another.
                if (rs.UseCatalogueCache)
                {
                    if (rs.ObjectCache.ContainsKey(groupNodeId))
                    {
                        // ObjectCacheStats index 0 counts hits and index 1 counts misses.
                        rs.ObjectCacheStats[0]++;
                        newGroup = (Group)rs.ObjectCache.GetItem(groupNodeId);
                    }
                    else
                    {
                        rs.ObjectCacheStats[1]++;
                        if (rs.UseFileContentCache == false)
                        {
                            newGroup = GetGroup(groupNodeId, langID, transaction);
                        }
                        else
                        {
                            newGroup = GetGroupUsingFileCache(groupNodeId, langID, transaction);
                        }
                        // A group loaded on a miss is added to the cache, so later calls get the
                        // same Group instance.
                        rs.ObjectCache.Add(groupNodeId, newGroup);
                    }
                }
                else
                {
                    if (rs.UseFileContentCache == false)
                    {
                        newGroup = GetGroup(groupNodeId, langID, transaction);
                    }
                    else
                    {
                        newGroup = GetGroupUsingFileCache(groupNodeId, langID, transaction);
                    }
                }
                nodeGroups.Add(newGroup);
            }

            return nodeGroups;
        }

        /// <summary>
        /// Loads every group node of the given subtype in full. Unlike GetNodeGroupList, it does
        /// not use the object cache and does not check ForUldUsageOnly.
        /// </summary>
        public List<Group> GetGroupList(int groupSubTypeID, int langID, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            List<Group> groupList = new List<Group>();
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeTypeIDCommandParameter = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, (int)NodeTypes.Group);
            OleDatabaseCommandParameter nodeSubTypeIDCommandParameter = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, groupSubTypeID);
            parameterCollection.Add(nodeTypeIDCommandParameter);
            parameterCollection.Add(nodeSubTypeIDCommandParameter);

            DataTable groupIDTable = ExecuteDBQuery(@"SELECT Node.ID FROM Node
            WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]", parameterCollection, transaction);

            int dataTableRowsCount = groupIDTable.Rows.Count;
            for (int index = 0; index < dataTableRowsCount; index++)
            {
                int groupNodeID = Convert.ToInt32(groupIDTable.Rows[index]["ID"]);
                Group group;
                if (rs.UseFileContentCache == false)
                {
                    group = GetGroup(groupNodeID, langID, transaction);
                }
                else
                {
                    group = GetGroupUsingFileCache(groupNodeID, langID, transaction);
                }
                groupList.Add(group);
            }
            return groupList;
        }

        /// <summary>
        /// Builds lightweight groups holding only their assignment text, not their full content.
        /// For example, two assignment rows give two groups, each with one content item whose
        /// SortNo is 0.
        /// </summary>
        public List<Group> GetIncompleteGroupList(int groupSubTypeID, int langID, bool transaction)
        {
            List<Group> groupList = new List<Group>();
            List<LanguageDependentInformation> assignmentList = GetGroupAssignmentList(langID, groupSubTypeID, transaction);
            foreach (LanguageDependentInformation ldi in assignmentList)
            {
                Group group = new Group();
                // The ID and subtype come from the Tag array that GetGroupAssignmentList fills as
                // [node ID, subtype].
                group.ID = ((int[])ldi.Tag)[0];
                group.NodeSubType = ((int[])ldi.Tag)[1];
                NumberedObject numberedObject = new NumberedObject();
                numberedObject.Content = ldi;
                numberedObject.SortNo = 0;
                group.ContentList.Add(numberedObject);
                groupList.Add(group);
            }
            return groupList;
        }

        /// <summary>
        /// Sets the shared UseFileContentCache flag to true for the duration of GetGroupList and
        /// then puts the old value back, so every group in the list loads its files through the
        /// cache.
        /// </summary>
        public List<Group> GetGroupListUsingFileCache(int groupSubTypeID, int langID, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            bool UseFileContentCacheOldStatus = rs.UseFileContentCache;
            rs.UseFileContentCache = true;
            List<Group> groupList = GetGroupList(groupSubTypeID, langID, transaction);
            rs.UseFileContentCache = UseFileContentCacheOldStatus;
            return groupList;
        }

        /// <summary>
        /// Returns null when no Node row has this ID. Otherwise it returns a Group built from its
        /// subtype and its content items, each carrying its own SortNo.
        /// </summary>
        public Group GetGroup(int groupNodeID, int langID, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            FileRepository fr = Locator.Resolve<FileRepository>();
            Group resultGroup = new Group();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameterCollection = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeIDCommandParameter = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, groupNodeID);
            parameterCollection.Add(nodeIDCommandParameter);
            DataTable groupTypeTable = ExecuteDBQuery(@"SELECT Node.NodeSubTypeID
            FROM Node
            WHERE Node.ID=[NodeID:]", parameterCollection, transaction);
            int groupTypeTableRowCount = groupTypeTable.Rows.Count;
            int groupSubType;
            // An empty result means the node does not exist, and the null return tells callers so.
            // GetNodeGroupList and GetGroupList add that null to their lists as it is.
            if(groupTypeTableRowCount > 0)
            {
                // The value is unboxed directly, so the column must come back as a 32-bit integer.
                groupSubType = (int)groupTypeTable.Rows[0]["NodeSubTypeID"];
            }
            else
            {
                return null;
            }

            // NodeType is set to Group without being read from the row; only the subtype is
            // queried.
            resultGroup.NodeType = (int)NodeTypes.Group;
            resultGroup.ID = groupNodeID;
            resultGroup.NodeSubType = groupSubType;
            List<NumberedObject> langDepInfoList = structureRepository.GetLanguageDependentInformationListWithSortNo(groupNodeID, langID, transaction);
            List<NumberedObject> infoList = structureRepository.GetInformationListWithSortNo(groupNodeID, transaction);
            List<NumberedObject> fileList;
            // The shared flag chooses between the plain file loader and the cached one.
            // GetGroupUsingFileCache sets the flag before calling this method.
            if (rs.UseFileContentCache == false)
            {
                fileList = fr.GetFileListWithSortNo(groupNodeID, transaction);
            }
            else
            {
                fileList = fr.GetFileListWithSortNoUsingCache(groupNodeID, transaction);
            }
            // Items are appended in this order: language-dependent information, then information,
            // then files. ContentList is not sorted here, so callers that need order must use
            // SortNo.
            resultGroup.ContentList.AddRange(langDepInfoList);
            resultGroup.ContentList.AddRange(infoList);
            resultGroup.ContentList.AddRange(fileList);
            return resultGroup;
        }

        /// <summary>
        /// Same as GetGroup, but forces the shared file-content-cache flag on for the call and then
        /// restores the previous value.
        /// </summary>
        public Group GetGroupUsingFileCache(int groupNodeID, int langID, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            bool UseFileContentCacheOldStatus = rs.UseFileContentCache;
            rs.UseFileContentCache = true;
            Group group = GetGroup(groupNodeID, langID, transaction);
            rs.UseFileContentCache = UseFileContentCacheOldStatus;
            return group;
        }

        /// <summary>
        /// Removes the NodeLink rows under parentID whose child node is of group type; the work
        /// itself is done by StructureRepository.DeleteNodeLinkByChildNodeType.
        /// </summary>
        public void DeleteAllGroupLinks(int parentID, bool transaction)
        {
            StructureRepository sr = Locator.Resolve<StructureRepository>();
            sr.DeleteNodeLinkByChildNodeType(parentID, (int)NodeTypes.Group, transaction);
        }

        #endregion
    }
}
