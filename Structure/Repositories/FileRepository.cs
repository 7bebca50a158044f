using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.Repositories
{
    /// <summary>
    /// Allows reading and writing file-related data from an access database.
    /// </summary>
    internal class FileRepository : DataRepository
    {
        /// <summary>
        /// Hands the database interface to the base repository. No state of its own is kept here:
        /// each method resolves RepositoryStorage or StructureRepository from Locator when it runs.
        /// </summary>
        public FileRepository(DBI.DBI dbi) : base(dbi)
        {
        }

        /// <summary>
        /// Gets a list of asset files.
        /// </summary>
        public List<Item> GetLDCItems(bool transaction)
        {
            // Builds one Item per distinct file name found under nodes of the file node type with
            // the asset-file subtype. When nothing matches, an empty list is returned.
            var result = new List<Item>();
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            // The three filters admit only parent nodes of the file node type with the asset-file
            // subtype, and only Link rows whose child lives in the FileName table. Links from
            // those nodes to information rows therefore drop out of the join.
            var nodeTypeIDParameter = new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
            var nodeSubTypeIDParameter = new OleDatabaseCommandParameter("NodeSubTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeSubTypes.AssetFile);
            var tableNameIDParameter = new OleDatabaseCommandParameter("TableNameID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);

            parameters.Add(nodeTypeIDParameter);
            parameters.Add(nodeSubTypeIDParameter);
            parameters.Add(tableNameIDParameter);
            // DISTINCT collapses repeats when the same FileName row is linked from several asset
            // nodes. For example, two asset nodes both linked to FileName 12 yield a single row.
            // ORDER BY Label fixes the result in label order.
            DataTable resFileItems = ExecuteDBQuery(@"SELECT DISTINCT FileName.ID AS FileNodeID, FileName.Label, FileContent.ID AS FileContentID, FileContent.CheckSum
            FROM (Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID
            WHERE (((Node.NodeTypeID)=[NodeTypeID:]) AND ((Node.NodeSubTypeID)=[NodeSubTypeID:]) AND ((Link.ChildTableNameID)=[TableNameID:])) ORDER BY FileName.Label", parameters, transaction);

            int fileItemsCount = resFileItems.Rows.Count;
            for (int fileItemsIndex = 0; fileItemsIndex < fileItemsCount; fileItemsIndex++)
            {
                // Despite the FileNodeID alias, this column carries FileName.ID. The first value
                // handed to Item is therefore a FileName row ID and not a Node ID.
                int fileNodeID = Convert.ToInt32(resFileItems.Rows[fileItemsIndex]["FileNodeID"]);
                // The direct string cast needs a non-null Label: a NULL label arrives as DBNull
                // and the cast throws InvalidCastException.
                string label = (string)resFileItems.Rows[fileItemsIndex]["Label"];
                int fileContentID = Convert.ToInt32(resFileItems.Rows[fileItemsIndex]["FileContentID"]);
                Item item = new Item(fileNodeID, label, fileContentID);

                result.Add(item);
            }

            return result;
        }
        
        /// <summary>
        /// Gets the file list for a structure node ID.
        /// </summary>
        public List<File> GetFileList(int nodeId, bool transaction)
        {
            // The storage flags are read at call time and choose between three loading paths:
            // metadata only, cache-backed, or a single query that also selects the bytes.
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            // Search-table building needs only metadata. This path returns files whose
            // BinaryContent is not filled in.
            if (rs.ForSearchTableBuilderOnly)
            {
                return GetFileListWithoutContent(nodeId, transaction);
            }

            // With caching requested and not deactivated, bytes come from the checksum cache.
            // GetFileListUsingCache falls back to this method only when DeactivateFileCache is
            // set, and then this branch is skipped, so the two methods cannot call each other
            // endlessly.
            if (rs.UseFileContentCache && !rs.DeactivateFileCache)
            {
                return GetFileListUsingCache(nodeId, transaction);
            }

            // StructureRepository is needed only on this path, for the per-file information and
            // language-dependent information loads below.
            var structureRepository = Locator.Resolve<StructureRepository>();

            List<File> fileList = new List<File>();

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("FileNameTableID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName));
            parameters.Add(new OleDatabaseCommandParameter("TopNodeID", System.Data.OleDb.OleDbType.Integer, nodeId));
            parameters.Add(new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File));

            // The join runs from the top node through NodeLink to each direct child Node of file
            // type, then through Link to that node's FileName row and on to its FileContent row. A
            // child file node with no FileName link, or a name with no content row, does not
            // appear. The bytes are selected in the same query.
            DataTable resFile = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.Label AS NodeLabel, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum, Node.ID AS FileNodeID
            FROM (NodeLink INNER JOIN Node AS TopNode ON NodeLink.ParentID = TopNode.ID) INNER JOIN ((Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON NodeLink.ChildID = Node.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND TopNode.ID=[TopNodeID:] AND Node.NodeTypeID=[NodeTypeID:]", parameters, transaction);

            int filesCount = resFile.Rows.Count;
            for (int filesIndex = 0; filesIndex < filesCount; filesIndex++)
            {
                // FileNodeID is the child Node ID and becomes File.ID. SaveFileList compares this
                // ID with the IDs in the list being saved.
                int fileNodeID = Convert.ToInt32(resFile.Rows[filesIndex]["FileNodeID"]);
                int fileNameID = Convert.ToInt32(resFile.Rows[filesIndex]["FileNameID"]);

                int fileContentID = Convert.ToInt32(resFile.Rows[filesIndex]["FileContentID"]);

                string fileName = (string)resFile.Rows[filesIndex]["Label"];

                int nodeSubType = Convert.ToInt32(resFile.Rows[filesIndex]["NodeSubTypeID"]);

                int fileCategory;
                // Convert.ToInt32 throws on a DBNull category. The catch maps a NULL FileCategory,
                // or any other conversion failure, to 0 instead of aborting the whole list.
                try
                {
                    fileCategory = Convert.ToInt32(resFile.Rows[filesIndex]["FileCategory"]);
                }
                catch
                {
                    fileCategory = 0;
                }

                // BinaryContent and CheckSum are cast directly, so both columns must be non-null
                // in every matching row; a DBNull in either makes the cast throw.
                byte[] binaryContent = (byte[])resFile.Rows[filesIndex]["BinaryContent"];
                string checksum = (string)resFile.Rows[filesIndex]["CheckSum"];

                File file = new File();
                file.ID = fileNodeID;
                file.FileNameID = fileNameID;
                file.FileContentID = fileContentID;
                file.FileName = fileName;
                file.FileCategory = fileCategory;
                file.BinaryContent = binaryContent;
                file.Checksum = checksum;
                file.ID = fileNodeID;
                // NodeType is fixed to the file node type because the WHERE clause admits no other
                // node type.
                file.NodeType = (int)NodeTypes.File;
                file.NodeSubType = nodeSubType;

                // Each file triggers its own information and language-dependent information loads
                // through StructureRepository. The work therefore grows with the number of rows
                // returned, not just with the one query above.
                file.Infos = structureRepository.GetInformationList(fileNodeID, transaction);
                file.LangDepInfos = structureRepository.GetLanguageDependentInformationList(fileNodeID, 0, transaction);

                fileList.Add(file);
            }

            return fileList;
        }

        /// <summary>
        /// Gets the file list for a structure node ID, including the binary contents from the repository storage if the file content cache flag is set.
        /// </summary>
        /// <remarks>
        /// Use this method instead of GetFileList to avoid multiple loading of file contents in one session.
        /// </remarks>
        public List<File> GetFileListUsingCache(int nodeID, bool transaction)
        {
            // A node ID of zero or below returns a new empty list without running any query.
            if (nodeID <= 0)
            {
                return new List<File>();
            }

            // DeactivateFileCache is checked again here because callers can reach this method
            // directly, not only through GetFileList.
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            if (!rs.DeactivateFileCache)
            {
                // Rows are loaded without bytes first. BinaryContent is then filled per file,
                // either from the cache or from one checksum lookup.
                List<File> fileList = GetFileListWithoutContent(nodeID, transaction);

                for (int i = 0; i < fileList.Count; i++)
                {
                    // Files that share a checksum share one cache entry. For example, three files
                    // with the same checksum cause one GetFileContent call for the first; the
                    // second and third are served from the entry that call added.
                    if (rs.FileContentCache.ContainsKey(fileList[i].Checksum))
                    {
                        // Take the file content from the repository storage using the checksum.
                        fileList[i].BinaryContent = rs.FileContentCache.GetItem(fileList[i].Checksum);
                    }
                    else
                    {
                        // Take the file content from the database and put it into the repository storage.
                        byte[] content = GetFileContent(fileList[i].Checksum, transaction);
                        // The fetched bytes are stored under the checksum before being assigned.
                        // Later files in this loop, and later calls in the same session, then
                        // reuse them instead of querying again.
                        rs.FileContentCache.Add(fileList[i].Checksum, content);
                        fileList[i].BinaryContent = content;
                    }
                }

                return fileList;
            }
            else
            {
                // With the cache deactivated, GetFileList loads the bytes with its own query. Its
                // cache branch requires the cache to be active, so it does not route back here.
                return GetFileList(nodeID, transaction);
            }
        }

        /// <summary>
        /// Gets the file list for a structure node ID.
        /// </summary>
        public List<File> GetFileListWithoutContent(int nodeID, bool transaction)
        {
            // Uses the same joins and field mapping as GetFileList, but without selecting
            // BinaryContent. Each File leaves here without bytes, and callers fill them from the
            // cache or by checksum.
            StructureRepository sr = Locator.Resolve<StructureRepository>();
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            List<File> fileList = new List<File>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter fileNameTableIDParameter = new OleDatabaseCommandParameter("FileNameTableID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);
            OleDatabaseCommandParameter topNodeIDParameter = new OleDatabaseCommandParameter("TopNodeID", System.Data.OleDb.OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter nodeTypeIDParameter = new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
            parameters.Add(fileNameTableIDParameter);
            parameters.Add(topNodeIDParameter);
            parameters.Add(nodeTypeIDParameter);

            DataTable resFile = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.Label AS NodeLabel, FileContent.FileCategory, FileContent.CheckSum, Node.ID AS FileNodeID
            FROM (NodeLink INNER JOIN Node AS TopNode ON NodeLink.ParentID = TopNode.ID) INNER JOIN ((Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON NodeLink.ChildID = Node.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND TopNode.ID=[TopNodeID:] AND Node.NodeTypeID=[NodeTypeID:]", parameters, transaction);

            int filesCount = resFile.Rows.Count;
            for (int filesIndex = 0; filesIndex < filesCount; filesIndex++)
            {
                int fileNodeID = Convert.ToInt32(resFile.Rows[filesIndex]["FileNodeID"]);
                int fileNameID = Convert.ToInt32(resFile.Rows[filesIndex]["FileNameID"]);

                int fileContentID = Convert.ToInt32(resFile.Rows[filesIndex]["FileContentID"]);

                string fileName = (string)resFile.Rows[filesIndex]["Label"];

                int nodeSubType = Convert.ToInt32(resFile.Rows[filesIndex]["NodeSubTypeID"]);

                int fileCategory;
                try
                {
                    // As in the other readers, a NULL category, or any failure converting it,
                    // becomes 0.
                    fileCategory = Convert.ToInt32(resFile.Rows[filesIndex]["FileCategory"]);
                }
                catch
                {
                    fileCategory = 0;
                }
                // The checksum must be non-null. The cache-aware callers use it as the key into
                // FileContentCache.
                string checksum = (string)resFile.Rows[filesIndex]["CheckSum"];
                File file = new File();
                file.ID = fileNodeID;
                file.FileNameID = fileNameID;
                file.FileContentID = fileContentID;
                file.FileName = fileName;
                file.FileCategory = fileCategory;
                file.Checksum = checksum;
                file.ID = fileNodeID;
                file.NodeType = (int)NodeTypes.File;
                file.NodeSubType = nodeSubType;
                // Information is always loaded. The language-dependent list below depends on a
                // storage flag.
                file.Infos = sr.GetInformationList(fileNodeID, transaction);

                // When LoadFileContentWithoutLdi is set, the language-dependent information query
                // is skipped and this method does not assign LangDepInfos, which saves one call
                // per file.
                if (!rs.LoadFileContentWithoutLdi)
                {
                    file.LangDepInfos = sr.GetLanguageDependentInformationList(fileNodeID, 0, transaction);
                }
                
                fileList.Add(file);
            }

            return fileList;
        }

        /// <summary>
        /// Save the file list for a structure node ID.
        /// </summary>
        public void SaveFileList(int baseObjectID, List<File> fileList, bool transaction)
        {
            // Makes the files stored under baseObjectID match fileList in two passes: first it
            // removes stored files whose node ID is absent from the list, then it saves each
            // entry. Example: stored IDs are 10 and 11, and the list holds the file with ID 10
            // plus a new one with ID -1. Node 11 and its links are removed, 10 is updated in place
            // by SaveFile, and the -1 entry gets a new node linked to the base object.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // Delete Links and Nodes
            List<File> databaseFileList = GetFileList(baseObjectID, transaction);
            // Only the IDs of the stored files matter here. They come from GetFileList, so the
            // comparison sees the same node set the readers return.
            foreach (File databaseFile in databaseFileList)
            {
                bool inFileList = false;
                // Null entries are skipped. An entry whose FileName is null still counts as
                // present here, so its stored node survives even though the save loop below
                // ignores that entry.
                foreach (File file in fileList)
                {
                    if (file != null)
                    {
                        if (databaseFile.ID == file.ID)
                        {
                            inFileList = true;
                            break;
                        }
                    }
                }
                // Removal runs in this order: the node's own links, its information links, its
                // language-dependent links, the node itself, and last the link from the base
                // object.
                if (!inFileList)
                {
                    structureRepository.DeleteLinks(databaseFile.ID, transaction);
                    structureRepository.DeleteAllInfoLinks(databaseFile.ID, transaction);
                    structureRepository.DeleteAllLangDepInfoLinks(databaseFile.ID, transaction);
                    structureRepository.DeleteNode(databaseFile.ID, transaction);
                    // The base-object link is checked before deletion, so DeleteLink runs only for
                    // a link that exists.
                    if (structureRepository.CheckLinkInDb(baseObjectID, TableNames.File, databaseFile.ID, TableNames.File, transaction))
                    {
                        structureRepository.DeleteLink(baseObjectID, databaseFile.ID, TableNames.File, transaction);
                    }
                }
            }
            
            // Insert and update Nodes
            foreach (File file in fileList)
            {
                if (file != null)
                {
                    // Entries without a file name are neither saved nor linked to the base object.
                    if (file.FileName != null)
                    {
                        // SaveFile returns the node ID. It is newly assigned for entries with ID
                        // -1 and unchanged for existing nodes. That ID is what the base object is
                        // linked to.
                        int fileID = SaveFile(file, true);

                        // Create link
                        structureRepository.CreateLinkIfNotExists(baseObjectID, TableNames.File, fileID, TableNames.File);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the binary, i.e. real files into db. The contents are saved in FileContent, the filenames are saved in FileName.
        /// </summary>
        public int SaveFile(File file, bool transaction)
        {
            // The checksum cache is primed with the caller's bytes before anything is written.
            // Readers in the same session then get these bytes for this checksum without a query.
            // An entry already present under the checksum is left as it is.
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            // Verify if the checksum already exists in the file cache.
            if (!rs.DeactivateFileCache && !rs.FileContentCache.ContainsKey(file.Checksum))
            {
                rs.FileContentCache.Add(file.Checksum, file.BinaryContent);
            }

            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // ID -1 marks a file that has no node yet. This branch creates a fresh Node row; any
            // other ID takes the update branch, which keeps the node and rebuilds its links.
            if (file.ID == -1)
            {
                // Content is deduplicated by checksum. If a FileContent row already has this
                // checksum, its ID is reused and no bytes are written. Example: saving two files
                // with identical bytes and checksum leaves one FileContent row shared by two
                // FileName rows.
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    // The ID comes from GetNextFreeId for the FileContent table and is written
                    // explicitly in the INSERT rather than generated by the database.
                    file.FileContentID = structureRepository.GetNextFreeId("FileContent", transaction);

                    // Save File Content
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters1 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter iDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileContentID);
                    OleDatabaseCommandParameter binaryContentParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.Binary, file.BinaryContent);
                    OleDatabaseCommandParameter checkSumParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.Checksum);
                    OleDatabaseCommandParameter fileCategoryCommandParameter = new OleDatabaseCommandParameter("FileCategory", System.Data.OleDb.OleDbType.Integer, file.FileCategory);

                    parameters1.Add(iDParameter);
                    parameters1.Add(binaryContentParameter);
                    parameters1.Add(checkSumParameter);
                    parameters1.Add(fileCategoryCommandParameter);
                    // Exactly one affected row is expected. Any other count throws before the
                    // name, node or links are written.
                    if (ExecuteDBNonQuery(@"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])", parameters1, transaction) != 1)
                    {
                        throw new Exception();
                    }
                    
                }
                
                // Save FileName
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);
                // A FileName row is reused only when both the label and the content ID match. The
                // same label over different bytes gets its own row; for example, saving 'logo.png'
                // with new bytes adds a second FileName row pointing at the new content.
                if (file.FileNameID == -1)
                {
                    file.FileNameID = structureRepository.GetNextFreeId("FileName", transaction);

                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters2 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter fileNameIDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileNameID);
                    OleDatabaseCommandParameter fileNameParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.VarWChar, file.FileName);
                    OleDatabaseCommandParameter fileContentIDParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.FileContentID);

                    parameters2.Add(fileNameIDParameter);
                    parameters2.Add(fileNameParameter);
                    parameters2.Add(fileContentIDParameter);
                    if (ExecuteDBNonQuery(@"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])", parameters2, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }

                // Save File Node
                file.ID = structureRepository.GetNextFreeId("Node", transaction);
                // A new Node row is inserted on every pass through this branch, even when content
                // and name were reused, so each saved file has a node of its own.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters3 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                OleDatabaseCommandParameter fileNodeIDParameter = new OleDatabaseCommandParameter("FileNodeID", System.Data.OleDb.OleDbType.Integer, file.ID);
                OleDatabaseCommandParameter nodeTypeIDParameter = new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
                OleDatabaseCommandParameter nodeSubTypeIDParameter = new OleDatabaseCommandParameter("NodeSubTypeID", System.Data.OleDb.OleDbType.Integer, file.NodeSubType);

                parameters3.Add(fileNodeIDParameter);
                parameters3.Add(nodeTypeIDParameter);
                parameters3.Add(nodeSubTypeIDParameter);
                // As with the other inserts, anything but one affected row aborts with an
                // exception. This happens before the node-to-name link and the information links
                // are created.
                if (ExecuteDBNonQuery(@"INSERT INTO Node (ID, NodeTypeID, NodeSubTypeID) VALUES ([FileNodeID:], [NodeTypeID:], [NodeSubTypeID:])", parameters3, transaction) != 1)
                {
                    throw new Exception();
                }

                // Save Link
                structureRepository.CreateLinkIfNotExists(file.ID, TableNames.File, file.FileNameID, TableNames.FileName);
                
                // Save lang dep info list
                foreach (LanguageDependentInformation langDepInfo in file.LangDepInfos)
                {
                    // Each language-dependent item is matched against existing rows. A match is
                    // only linked to the new node; a miss gets a new ID, is saved, then linked.
                    // Both LangDepInfos and Infos must be non-null here, because foreach over null
                    // throws.
                    int langDepInfoID = structureRepository.CheckLanguageDependentInformationInDB(langDepInfo, transaction);
                    if (langDepInfoID == -1)
                    {
                        int newLangDepInfoID = structureRepository.GetNextFreeId("LanguageDependentInfo", transaction);

                        // The new ID is written onto the caller's object before saving, so the
                        // caller's list holds the stored IDs once SaveFile returns.
                        langDepInfo.ID = newLangDepInfoID;
                        structureRepository.SaveLanguageDependentInformation(langDepInfo);
                        structureRepository.CreateLinkIfNotExists(file.ID, TableNames.File, langDepInfo.ID, TableNames.LanguageDependentInfo);
                    }
                    else
                    {
                        structureRepository.CreateLinkIfNotExists(file.ID, TableNames.File, langDepInfoID, TableNames.LanguageDependentInfo);
                    }
                }

                // Save info list
                foreach (Information info in file.Infos)
                {
                    // Information items follow the same reuse-or-insert rule.
                    // CreateLinkIfNotExists keeps a repeated item from producing a second
                    // identical link.
                    int infoID = structureRepository.CheckInformationInDB(info, transaction);
                    if (infoID == -1)
                    {
                        int newInfoID = structureRepository.GetNextFreeId("Information", transaction);

                        info.ID = newInfoID;
                        structureRepository.SaveInformation(info);
                        structureRepository.CreateLinkIfNotExists(file.ID, TableNames.File, info.ID, TableNames.Information);
                    }
                    else
                    {
                        structureRepository.CreateLinkIfNotExists(file.ID, TableNames.File, infoID, TableNames.Information);
                    }
                }

                // Returns the newly assigned node ID, which has also been written to file.ID.
                return file.ID;
            }
            else
            {
                // Update path: the node's existing link to a FileName row is dropped first.
                // Content and name are then resolved again from the current checksum and label, so
                // changed bytes or a changed label end up linked to the matching rows while the
                // node ID stays the same.
                structureRepository.DeleteLinkByChildType(file.ID, (int)TableNames.FileName, transaction);
                // Same checksum rule as the create branch: an existing content row is reused,
                // otherwise a new one is inserted with the current bytes and category.
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    file.FileContentID = structureRepository.GetNextFreeId("FileContent", transaction);

                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters1 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter iDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileContentID);
                    OleDatabaseCommandParameter binaryContentParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.Binary, file.BinaryContent);
                    OleDatabaseCommandParameter checkSumParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.Checksum);
                    OleDatabaseCommandParameter fileCategoryCommandParameter = new OleDatabaseCommandParameter("FileCategory", System.Data.OleDb.OleDbType.Integer, file.FileCategory);

                    parameters1.Add(iDParameter);
                    parameters1.Add(binaryContentParameter);
                    parameters1.Add(checkSumParameter);
                    parameters1.Add(fileCategoryCommandParameter);
                    if (ExecuteDBNonQuery(@"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])", parameters1, transaction) != 1)
                    {
                        throw new Exception();
                    }
                    
                }

                // Save FileName
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);
                // Same label-plus-content rule as the create branch. A new FileName row is
                // inserted only when no existing row matches both.
                if (file.FileNameID == -1)
                {
                    file.FileNameID = structureRepository.GetNextFreeId("FileName", transaction);

                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters2 = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter fileNameIDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileNameID);
                    OleDatabaseCommandParameter fileNameParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.VarWChar, file.FileName);
                    OleDatabaseCommandParameter fileContentIDParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.FileContentID);

                    parameters2.Add(fileNameIDParameter);
                    parameters2.Add(fileNameParameter);
                    parameters2.Add(fileContentIDParameter);
                    if (ExecuteDBNonQuery(@"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])", parameters2, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }

                // Relinks the node to the resolved FileName row. The previous FileName and
                // FileContent rows stay in the database; DeleteFile and SaveFileWithoutNode are
                // the paths that remove rows nothing refers to.
                structureRepository.CreateLinkIfNotExists(file.ID, TableNames.File, file.FileNameID, TableNames.FileName);
                // All information and language-dependent links are cleared, then rebuilt from the
                // File's lists. Removing an item from a list therefore removes its link on the
                // next save.
                structureRepository.DeleteAllInfoLinks(file.ID, transaction);
                structureRepository.DeleteAllLangDepInfoLinks(file.ID, transaction);
                structureRepository.SaveLangDepInfoList(file, transaction);
                structureRepository.SaveInformationList(file, transaction);

                // The update branch returns the node ID it was given.
                return file.ID;
            }
        }

        /// <summary>
        /// Returns the binary file content for a file content ID.
        /// </summary>
        /// <remarks>
        /// Use GetFileContentUsingFileCache instead.
        /// </remarks>
        [Obsolete("Use GetFileContentUsingFileCache for improved performance")]
        public byte[] GetFileContent(int fileContentID, bool transaction)
        {
            // Prepare parameters
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            // Reads the bytes straight from the database by FileContent ID and bypasses the cache.
            // Returns null when no row has that ID.
            OleDatabaseCommandParameter intArch0Parameter = new OleDatabaseCommandParameter("FileContentID",
                System.Data.OleDb.OleDbType.Integer, fileContentID);

            parameters.Add(intArch0Parameter);

            // Execute
            DataTable res = ExecuteDBQuery(@"SELECT BinaryContent FROM FileContent WHERE ID = [FileContentID:]", parameters, transaction);

            byte[] contents = null;

            if (res.Rows.Count > 0)
            {
                // The cast needs a non-null BinaryContent; a DBNull value throws here.
                contents = (byte[])res.Rows[0]["BinaryContent"];
            }

            return contents;
        }

        /// <summary>
        /// Returns the binary file content for a checksum value.
        /// </summary>
        /// <remarks>
        /// Use GetFileContentUsingFileCache instead.
        /// </remarks>
        [Obsolete("Use GetFileContentUsingFileCache for improved performance")]
        public byte[] GetFileContent(string checksum, bool transaction)
        {
            // Prepare parameters
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            // Looks up bytes by checksum without the cache. The writers insert a FileContent row
            // only when CheckFileContentInDB finds none with the checksum, so the first row
            // returned is the one they created.
            OleDatabaseCommandParameter fileCheckSumParameter = new OleDatabaseCommandParameter("FileCheckSum",
                System.Data.OleDb.OleDbType.VarChar, checksum);

            parameters.Add(fileCheckSumParameter);

            // Execute
            DataTable result = ExecuteDBQuery(@"SELECT BinaryContent FROM FileContent WHERE CheckSum = [FileCheckSum:]", parameters, transaction);

            // Stays null when no row has this checksum. The cache-aware callers store whatever
            // comes back here under the checksum.
            byte[] contents = null;

            if (result.Rows.Count > 0)
            {
                contents = (byte[])result.Rows[0]["BinaryContent"];
            }

            return contents;
        }

        /// <summary>
        /// Returns the binary file content for a file content ID. The binary data is stored in the repository storage and loaded only once per session.
        /// </summary>
        public byte[] GetFileContentUsingFileCache(int fileContentID, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            // With the cache off, the bytes are read by ID. Otherwise only the checksum is read
            // first, and the work is handed to the checksum overload, so requests by ID and by
            // checksum share one cache entry.
            if (rs.DeactivateFileCache)
            {
                return GetFileContent(fileContentID, transaction);
            }

            // Prepare parameters
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter intArch0Parameter = new OleDatabaseCommandParameter("FileContentID",
                System.Data.OleDb.OleDbType.Integer, fileContentID);

            parameters.Add(intArch0Parameter);

            // Execute SQL query to get the checksum associated to the file content id.
            DataTable resClientNode = ExecuteDBQuery(@"SELECT CheckSum FROM FileContent WHERE ID = [FileContentID:]", parameters, transaction);
            // An ID with no FileContent row returns null and leaves the cache untouched.
            if (resClientNode.Rows.Count > 0)
            {
                string checksum = Convert.ToString(resClientNode.Rows[0]["CheckSum"]);

                return GetFileContentUsingFileCache(checksum, transaction);
            }

            return null;
        }

        /// <summary>
        /// Returns the binary file content for a checksum value. The binary data is stored in the repository storage and loaded only once per session.
        /// </summary>
        public byte[] GetFileContentUsingFileCache(string checksum, bool transaction)
        {
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            // Three outcomes: with the cache off, every call reads the database; a cached checksum
            // returns the stored entry; otherwise the bytes are read once, stored and returned.
            if (rs.DeactivateFileCache)
            {
                return GetFileContent(checksum, transaction);
            }
            else if (rs.FileContentCache.ContainsKey(checksum))
            {
                return rs.FileContentCache.GetItem(checksum);
            }
            else
            {
                // Get the file content from the database and put it into the repository storage
                byte[] content = GetFileContent(checksum, transaction);
                // Stored under the checksum, so the next request for the same checksum in this
                // session skips the query.
                rs.FileContentCache.Add(checksum, content);
                return content;
            }
        }

        /// <summary>
        /// Checks the db for the given checksum and returns the fileContent ID.
        /// DB-Duplicate-Prevention.
        /// </summary>
        public int CheckFileContentInDB(File file, bool transaction)
        {
            // Returns the ID of the first FileContent row with this checksum, or -1 when none
            // exists. The save methods treat -1 as the signal to insert a new content row.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter checkSumIDParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.Checksum);
            parameters.Add(checkSumIDParameter);

            DataTable resFileContent = ExecuteDBQuery(@"SELECT ID FROM FileContent WHERE CheckSum=[CheckSum:]", parameters, transaction);

            if (resFileContent.Rows.Count > 0)
            {
                return Convert.ToInt32(resFileContent.Rows[0]["ID"]);
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Gets the nodes of a parent.
        /// </summary>
        public DataTable GetFileNodesWithSortNo(int parentNodeID, bool transaction)
        {
            // Returns the raw result for the direct NodeLink children of parentNodeID that have
            // the file node type. The columns are SortNo, FileNodeID and NodeSubTypeID, ascending
            // by SortNo. Unlike the File readers, this query does not require a FileName link.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter parentIDParameter = new OleDatabaseCommandParameter("ParentNodeID", System.Data.OleDb.OleDbType.Integer, parentNodeID);
            OleDatabaseCommandParameter fileNodeTypeIDParameter = new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
            parameters.Add(parentIDParameter);
            parameters.Add(fileNodeTypeIDParameter);

            DataTable result = ExecuteDBQuery(@"SELECT NodeLink.SortNo, FileNode.ID AS FileNodeID, FileNode.NodeSubTypeID
            FROM (Node AS ParentNode INNER JOIN NodeLink ON ParentNode.ID = NodeLink.ParentID) INNER JOIN Node AS FileNode ON NodeLink.ChildID = FileNode.ID
            WHERE ParentNode.ID=[ParentNodeID:] AND FileNode.NodeTypeID=[NodeTypeID:] ORDER BY NodeLink.SortNo", parameters, transaction);

            return result;
        }

        /// <summary>
        /// Gets the list of file node ids.
        /// </summary>
        public List<int> GetFileNodeIDList(int parentID, bool transaction)
        {
            // Collects the IDs of the direct NodeLink children of parentID that have the file node
            // type. The query has no ORDER BY, so the list order is not fixed, and an empty list
            // comes back when there are no such children.
            List<int> fileNodeIDList = new List<int>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter parentIDParameter = new OleDatabaseCommandParameter("ParentNodeID", System.Data.OleDb.OleDbType.Integer, parentID);
            OleDatabaseCommandParameter fileNodeTypeIDParameter = new OleDatabaseCommandParameter("FileNodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);

            parameters.Add(parentIDParameter);
            parameters.Add(fileNodeTypeIDParameter);

            DataTable resFileNodes = ExecuteDBQuery(@"SELECT Node.ID
            FROM Node INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID
            WHERE NodeLink.ParentID=[ParentNodeID:] AND Node.NodeTypeID=[FileNodeTypeID:]", parameters, transaction);

            int fileNodesCount = resFileNodes.Rows.Count;
            for (int fileNodesIndex = 0; fileNodesIndex < fileNodesCount; fileNodesIndex++)
            {
                // The (int) cast unboxes the value directly, so it relies on the provider
                // returning Node.ID as a 32-bit integer; any other boxed type throws.
                fileNodeIDList.Add((int)resFileNodes.Rows[fileNodesIndex]["ID"]);
            }

            return fileNodeIDList;
        }

        /// <summary>
        /// Gets the file list with sortno for a node id.
        /// </summary>
        /// <remarks>
        /// Use GetFileListWithSortNoUsingCache for improved performance.
        /// </remarks>
        [Obsolete("Use GetFileListWithSortNoUsingCache for improved performance")]
        public List<NumberedObject> GetFileListWithSortNo(int parentNodeID, bool transaction)
        {
            // Loads the files under a parent node, including bytes, and wraps each File with the
            // SortNo of its NodeLink row in a NumberedObject. The query has no ORDER BY, so
            // putting entries in order by SortNo is left to the caller.
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();
            StructureRepository sr = Locator.Resolve<StructureRepository>();

            List<NumberedObject> fileList = new List<NumberedObject>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter fileNodeTypeIDParameter = new OleDatabaseCommandParameter("FileNodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
            OleDatabaseCommandParameter fileNameTableIDParameter = new OleDatabaseCommandParameter("FileNameTableID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);
            OleDatabaseCommandParameter parentIDParameter = new OleDatabaseCommandParameter("ParentNodeID", System.Data.OleDb.OleDbType.Integer, parentNodeID);

            parameters.Add(fileNodeTypeIDParameter);
            parameters.Add(fileNameTableIDParameter);
            parameters.Add(parentIDParameter);

            // The joins run from the parent node through NodeLink to child file nodes, then
            // through Link to each node's FileName row and its content. A child without a FileName
            // link is left out.
            DataTable resFileNodes = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum, FileNode.NodeSubTypeID, FileNode.Label AS NodeLabel, NodeLink.SortNo, FileNode.ID AS FileNodeID
            FROM (NodeLink INNER JOIN (Node AS FileNode INNER JOIN (Link INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON FileNode.ID = Link.ParentID) ON NodeLink.ChildID = FileNode.ID) INNER JOIN Node AS ParentNode ON NodeLink.ParentID = ParentNode.ID
            WHERE FileNode.NodeTypeID=[FileNodeTypeID:] AND Link.ChildTableNameID=[FileNameTableID:] AND ParentNode.ID=[ParentNodeID:]", parameters, transaction);

            int fileNodesCount = resFileNodes.Rows.Count;
            for (int fileNodesIndex = 0; fileNodesIndex < fileNodesCount; fileNodesIndex++)
            {
                int sortNo = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["SortNo"]);
                int fileNodeID = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileNodeID"]);
                int fileNameID = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileNameID"]);

                int fileContentID = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileContentID"]);

                string fileName = (string)resFileNodes.Rows[fileNodesIndex]["Label"];

                int nodeSubType = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["NodeSubTypeID"]);

                int fileCategory;
                try
                {
                    fileCategory = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileCategory"]);
                }
                catch
                {
                    fileCategory = 0;
                }
                byte[] binaryContent = null;
                // During search-table building, BinaryContent stays null on each File even though
                // the row carries the column.
                if (!rs.ForSearchTableBuilderOnly)
                {
                    binaryContent = (byte[])resFileNodes.Rows[fileNodesIndex]["BinaryContent"];
                }
                string checksum = (string)resFileNodes.Rows[fileNodesIndex]["CheckSum"];

                File file = new File();
                file.FileNameID = fileNameID;
                file.FileContentID = fileContentID;
                file.FileName = fileName;
                file.FileCategory = fileCategory;
                file.BinaryContent = binaryContent;
                file.Checksum = checksum;
                file.ID = fileNodeID;
                file.NodeType = (int)NodeTypes.File;
                file.NodeSubType = nodeSubType;
                // Each File gets both its information and its language-dependent information, at
                // two loads per file.
                file.Infos = sr.GetInformationList(file.ID, transaction);
                file.LangDepInfos = sr.GetLanguageDependentInformationList(file.ID, 0, transaction);

                // The SortNo comes from the NodeLink row joining the parent and the file node. The
                // same file node under two parents can therefore carry different numbers.
                NumberedObject numberedObject = new NumberedObject();
                numberedObject.SortNo = sortNo;
                numberedObject.Content = file;

                fileList.Add(numberedObject);
            }

            return fileList;
        }

        /// <summary>
        /// Gets the file list with sortno for a node id, including the binary contents from the repository storage if the file content cache flag is set.
        /// </summary>
        /// <remarks>
        /// Use this method instead of GetFileListWithSortNo to avoid multiple loading of file contents in one session.
        /// </remarks>
        public List<NumberedObject> GetFileListWithSortNoUsingCache(int parentNodeID, bool transaction)
        {
            List<NumberedObject> fileList;
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            // With the cache active, the entries come from GetIncompleteFileListWithSortNo and
            // their bytes from the cache or one query per unseen checksum; these files carry no
            // LangDepInfos. With the cache off, the obsolete loader supplies bytes and
            // LangDepInfos in one pass.
            if (!rs.DeactivateFileCache)
            {
                fileList = GetIncompleteFileListWithSortNo(parentNodeID, transaction);

                for (int i = 0; i < fileList.Count; i++)
                {
                    // Content can be cast to File because GetIncompleteFileListWithSortNo stores
                    // only File objects there.
                    if (rs.FileContentCache.ContainsKey(((File)fileList[i].Content).Checksum))
                    {
                        // Take the file content from the repository storage using the checksum.
                        ((File)fileList[i].Content).BinaryContent = rs.FileContentCache.GetItem(((File)fileList[i].Content).Checksum);
                    }
                    else
                    {
                        // Take the file content from the database and put it into the repository storage.
                        ((File)fileList[i].Content).BinaryContent = GetFileContent(((File)fileList[i].Content).Checksum, transaction);
                        // The bytes just read are cached under the file's checksum, so other
                        // entries in this loop with the same checksum become cache hits.
                        rs.FileContentCache.Add(((File)fileList[i].Content).Checksum, ((File)fileList[i].Content).BinaryContent);
                    }
                }
            }
            else
            {
                fileList = GetFileListWithSortNo(parentNodeID, transaction);
            }

            return fileList;
        }

        /// <summary>
        /// Gets the file list with sortno for a node id.
        /// </summary>
        public List<NumberedObject> GetIncompleteFileListWithSortNo(int parentNodeID, bool transaction)
        {
            // Produces the same NumberedObject entries as GetFileListWithSortNo, but BinaryContent
            // is set to null and language-dependent information is not loaded; only Infos is
            // filled.
            StructureRepository sr = Locator.Resolve<StructureRepository>();

            List<NumberedObject> fileList = new List<NumberedObject>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter fileNodeTypeIDParameter = new OleDatabaseCommandParameter("FileNodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
            OleDatabaseCommandParameter fileNameTableIDParameter = new OleDatabaseCommandParameter("FileNameTableID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);
            OleDatabaseCommandParameter parentIDParameter = new OleDatabaseCommandParameter("ParentNodeID", System.Data.OleDb.OleDbType.Integer, parentNodeID);

            parameters.Add(fileNodeTypeIDParameter);
            parameters.Add(fileNameTableIDParameter);
            parameters.Add(parentIDParameter);

            DataTable resFileNodes = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, FileContent.FileCategory, FileContent.CheckSum, FileNode.NodeSubTypeID, FileNode.Label AS NodeLabel, NodeLink.SortNo, FileNode.ID AS FileNodeID
            FROM (NodeLink INNER JOIN (Node AS FileNode INNER JOIN (Link INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID) ON FileNode.ID = Link.ParentID) ON NodeLink.ChildID = FileNode.ID) INNER JOIN Node AS ParentNode ON NodeLink.ParentID = ParentNode.ID
            WHERE FileNode.NodeTypeID=[FileNodeTypeID:] AND Link.ChildTableNameID=[FileNameTableID:] AND ParentNode.ID=[ParentNodeID:]", parameters, transaction);

            int fileNodesCount = resFileNodes.Rows.Count;
            for (int fileNodesIndex = 0; fileNodesIndex < fileNodesCount; fileNodesIndex++)
            {
                int sortNo = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["SortNo"]);
                int fileNodeID = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileNodeID"]);
                int fileNameID = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileNameID"]);

                int fileContentID = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileContentID"]);

                string fileName = (string)resFileNodes.Rows[fileNodesIndex]["Label"];

                int nodeSubType = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["NodeSubTypeID"]);

                int fileCategory;
                try
                {
                    // A NULL category, or any failure converting it, becomes 0, as in the other
                    // readers.
                    fileCategory = Convert.ToInt32(resFileNodes.Rows[fileNodesIndex]["FileCategory"]);
                }
                catch
                {
                    fileCategory = 0;
                }

                // The checksum must be non-null. GetFileListWithSortNoUsingCache uses it as the
                // cache key.
                string checksum = (string)resFileNodes.Rows[fileNodesIndex]["CheckSum"];

                File file = new File();
                file.FileNameID = fileNameID;
                file.FileContentID = fileContentID;
                file.FileName = fileName;
                file.FileCategory = fileCategory;
                file.BinaryContent = null;
                file.Checksum = checksum;
                file.ID = fileNodeID;
                file.NodeType = (int)NodeTypes.File;
                file.NodeSubType = nodeSubType;
                file.Infos = sr.GetInformationList(file.ID, transaction);

                NumberedObject numberedObject = new NumberedObject();
                numberedObject.SortNo = sortNo;
                numberedObject.Content = file;

                fileList.Add(numberedObject);
            }

            return fileList;
        }

        /// <summary>
        /// Gets the file object from the db.
        /// </summary>
        /// <remarks>
        /// Use GetFile(fileNodeID, true, transaction) instead.
        /// </remarks>
        [Obsolete("Use GetFile(fileNodeID, true, transaction) for improved performance")]
        public File GetFile(int fileNodeID, bool transaction)
        {
            // Loads one file by node ID, including its bytes. Returns null when the node does not
            // exist, is not of the file node type, or has no FileName link. If several FileName
            // links exist, only the first row is used.
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            File file = null;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter fileNameTableIDParameter = new OleDatabaseCommandParameter("FileNameTableID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);
            OleDatabaseCommandParameter fileNodeIDParameter = new OleDatabaseCommandParameter("FileNodeID", System.Data.OleDb.OleDbType.Integer, fileNodeID);
            OleDatabaseCommandParameter nodeTypeIDParameter = new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
            parameters.Add(fileNameTableIDParameter);
            parameters.Add(fileNodeIDParameter);
            parameters.Add(nodeTypeIDParameter);

            DataTable resFile = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID, FileName.[Label], FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.[Label] AS NodeLabel, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum
            FROM (Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND Node.ID=[FileNodeID:] AND Node.NodeTypeID=[NodeTypeID:]", parameters, transaction);

            if (resFile.Rows.Count > 0)
            {
                int fileNameID = Convert.ToInt32(resFile.Rows[0]["FileNameID"]);

                int fileContentID = Convert.ToInt32(resFile.Rows[0]["FileContentID"]);

                string fileName = (string)resFile.Rows[0]["Label"];

                int nodeSubType = Convert.ToInt32(resFile.Rows[0]["NodeSubTypeID"]);

                int fileCategory;
                try
                {
                    // A NULL category, or any failure converting it, becomes 0.
                    fileCategory = Convert.ToInt32(resFile.Rows[0]["FileCategory"]);
                }
                catch
                {
                    fileCategory = 0;
                }
                // BinaryContent and CheckSum are cast directly and must be non-null in the row
                // used.
                byte[] binaryContent = (byte[])resFile.Rows[0]["BinaryContent"];
                string checksum = (string)resFile.Rows[0]["CheckSum"];

                file = new File();
                file.FileNameID = fileNameID;
                file.FileContentID = fileContentID;
                file.FileName = fileName;
                file.FileCategory = fileCategory;
                file.BinaryContent = binaryContent;
                file.Checksum = checksum;
                file.ID = fileNodeID;
                file.NodeType = (int)NodeTypes.File;
                file.NodeSubType = nodeSubType;
                // Only Infos is loaded here. LangDepInfos is not assigned by this method.
                file.Infos = structureRepository.GetInformationList(fileNodeID, transaction);
            }

            return file;
        }

        /// <summary>
        /// Gets the file object from the db, including the binary contents from the repository storage if the file content cache flag is set.
        /// </summary>
        /// <remarks>
        /// Use this method instead of GetFile to avoid multiple loading of file contents in one session.
        /// </remarks>
        public File GetFile(int fileNodeID, bool usingCache, bool transaction)
        {
            // Only usingCache true with the cache active goes through the checksum cache.
            // usingCache false, or a deactivated cache, both fall back to the obsolete loader,
            // which reads the bytes in its own query.
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            if (usingCache)
            {
                File file;

                if (!rs.DeactivateFileCache)
                {
                    file = GetFileWithoutContent(fileNodeID, transaction);

                    // A node that yields no file row returns null before the cache is consulted,
                    // so no entry is created for a missing file.
                    if (file == null)
                    {
                        return null;
                    }

                    if (rs.FileContentCache.ContainsKey(file.Checksum))
                    {
                        // Take the file content from the repository storage using the checksum.
                        file.BinaryContent = rs.FileContentCache.GetItem(file.Checksum);
                    }
                    else
                    {
                        // Take the file content from the database and put it into the repository storage.
                        file.BinaryContent = GetFileContent(file.Checksum, transaction);
                        // The bytes are cached under the file's checksum for later calls in this
                        // session.
                        rs.FileContentCache.Add(file.Checksum, file.BinaryContent);
                    }
                }
                else
                {
                    file = GetFile(fileNodeID, transaction);
                }

                return file;
            }
            else
            {
                return GetFile(fileNodeID, transaction);
            }
        }

        /// <summary>
        /// Gets the file object from the db.
        /// </summary>
        public File GetFileWithoutContent(int fileNodeID, bool transaction)
        {
            // Performs the same single-file lookup as the obsolete GetFile, without the
            // BinaryContent column. BinaryContent is set to null and LangDepInfos is not assigned.
            StructureRepository sr = Locator.Resolve<StructureRepository>();

            File file = null;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter fileNameTableIDParameter = new OleDatabaseCommandParameter("FileNameTableID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);
            OleDatabaseCommandParameter fileNodeIDParameter = new OleDatabaseCommandParameter("FileNodeID", System.Data.OleDb.OleDbType.Integer, fileNodeID);
            OleDatabaseCommandParameter nodeTypeIDParameter = new OleDatabaseCommandParameter("NodeTypeID", System.Data.OleDb.OleDbType.Integer, (int)NodeTypes.File);
            parameters.Add(fileNameTableIDParameter);
            parameters.Add(fileNodeIDParameter);
            parameters.Add(nodeTypeIDParameter);

            DataTable resFile = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID, FileName.[Label], FileContent.ID AS FileContentID, Node.NodeSubTypeID, Node.[Label] AS NodeLabel, FileContent.FileCategory, FileContent.CheckSum
            FROM (Link INNER JOIN Node ON Link.ParentID = Node.ID) INNER JOIN (FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) ON Link.ChildID = FileName.ID
            WHERE Link.ChildTableNameID=[FileNameTableID:] AND Node.ID=[FileNodeID:] AND Node.NodeTypeID=[NodeTypeID:]", parameters, transaction);

            if (resFile.Rows.Count > 0)
            {
                int fileNameID = Convert.ToInt32(resFile.Rows[0]["FileNameID"]);

                int fileContentID = Convert.ToInt32(resFile.Rows[0]["FileContentID"]);

                string fileName = (string)resFile.Rows[0]["Label"];

                int nodeSubType = Convert.ToInt32(resFile.Rows[0]["NodeSubTypeID"]);

                int fileCategory;
                try
                {
                    fileCategory = Convert.ToInt32(resFile.Rows[0]["FileCategory"]);
                }
                catch
                {
                    fileCategory = 0;
                }
                string checksum = (string)resFile.Rows[0]["CheckSum"];

                file = new File();
                file.FileNameID = fileNameID;
                file.FileContentID = fileContentID;
                file.FileName = fileName;
                file.FileCategory = fileCategory;
                file.BinaryContent = null;
                file.Checksum = checksum;
                file.ID = fileNodeID;
                file.NodeType = (int)NodeTypes.File;
                file.NodeSubType = nodeSubType;
                file.Infos = sr.GetInformationList(fileNodeID, transaction);
            }

            return file;
        }

        /// <summary>
        /// Gets the file object from the db by its fileNameID.
        /// </summary>
        public File GetNewFileNodeByFileNameID(int fileNameID, NodeSubTypes nodeSubType, bool transaction)
        {
            // Builds an unsaved File from an existing FileName row and its content, or returns
            // null if the row does not exist. ID is set to -1, so a later SaveFile takes its
            // create branch: it makes a new node and finds these content and name rows again by
            // checksum and label. Infos and LangDepInfos are not set here.
            File newFile = null;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter fileNameIDParameter = new OleDatabaseCommandParameter("FileNameID:", System.Data.OleDb.OleDbType.Integer, fileNameID);
            parameters.Add(fileNameIDParameter);

            DataTable resFile = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID, FileName.[Label], FileContent.ID AS FileContentID, FileContent.FileCategory, FileContent.BinaryContent, FileContent.CheckSum
            FROM FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID
            WHERE FileName.ID = [FileNameID:]", parameters, transaction);

            if (resFile.Rows.Count > 0)
            {
                int resFileNameID = Convert.ToInt32(resFile.Rows[0]["FileNameID"]);
                int fileContentID = Convert.ToInt32(resFile.Rows[0]["FileContentID"]);
                string fileName = (string)resFile.Rows[0]["Label"];

                int fileCategory;
                try
                {
                    fileCategory = Convert.ToInt32(resFile.Rows[0]["FileCategory"]);
                }
                catch
                {
                    fileCategory = 0;
                }
                // BinaryContent and CheckSum are cast directly, so the content row must hold
                // non-null values for both.
                byte[] binaryContent = (byte[])resFile.Rows[0]["BinaryContent"];
                string checksum = (string)resFile.Rows[0]["CheckSum"];

                newFile = new File();
                newFile.FileNameID = resFileNameID;
                newFile.FileContentID = fileContentID;
                newFile.FileName = fileName;
                newFile.FileCategory = fileCategory;
                newFile.BinaryContent = binaryContent;
                newFile.Checksum = checksum;
                newFile.ID = -1;
                newFile.NodeType = (int)NodeTypes.File;
                // The node subtype comes from the argument, since a FileName row has no node of
                // its own to read it from.
                newFile.NodeSubType = (int)nodeSubType;
            }

            return newFile;
        }

        /// <summary>
        /// Gets the file name id of a file object from the db.
        /// </summary>
        public int GetFileNameID(string fileName, int fileContentID, bool transaction)
        {
            // Finds a FileName row with exactly this label that points at this content ID. Returns
            // the first match, or -1, which the save methods treat as the signal to insert a new
            // FileName row.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter fileNameParameter = new OleDatabaseCommandParameter("FileName", System.Data.OleDb.OleDbType.VarWChar, fileName);
            OleDatabaseCommandParameter fileContentIDParameter = new OleDatabaseCommandParameter("FileContentID", System.Data.OleDb.OleDbType.Integer, fileContentID);
            parameters.Add(fileNameParameter);
            parameters.Add(fileContentIDParameter);

            DataTable resFileName = ExecuteDBQuery(@"SELECT FileName.ID AS FileNameID
            FROM FileName INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID
            WHERE (((FileName.Label)=[FileName:]) AND ((FileContent.ID)=[FileContentID:]))", parameters, transaction);

            if (resFileName.Rows.Count > 0)
            {
                return Convert.ToInt32(resFileName.Rows[0]["FileNameID"]);
            }
            else
            {
                return -1;
            }

        }

        /// <summary>
        /// Gets a table with all the filenames for the filebrowser.
        /// </summary>
        public DataTable GetFileTable(bool transaction)
        {
            // get all available filenames inkl. filecategory
            string sqlFFN = @"SELECT FileName.ID AS FileNameID, FileName.Label, FileContent.ID AS FileContentID, FileContent.FileCategory, First(FileContent.CheckSum) AS CheckSum
                                FROM FileContent INNER JOIN FileName ON FileContent.ID = FileName.FileContentID
                                GROUP BY FileName.ID, FileName.Label, FileContent.ID, FileContent.FileCategory
                                ORDER BY FileContent.FileCategory, FileName.Label;
                                ";
            // The first query lists every FileName with its content ID and category, ordered by
            // category then label. First(CheckSum) is an aggregate, which lets CheckSum sit
            // alongside the GROUP BY columns.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            DataTable resFFN = ExecuteDBQuery(sqlFFN, parameter, transaction);

            // get the used filename-ids
            sqlFFN = @"SELECT Link.ChildID, Count(Link.ChildID) AS Used FROM Link
            GROUP BY Link.ChildID, Link.ChildTableNameID
            HAVING Link.ChildTableNameID=[FileNameTableID:]";
            // The second query counts the Link rows whose child is in the FileName table, per
            // child ID. Each count is the number of links pointing at that FileName row.
            parameter = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter tableParameter = new OleDatabaseCommandParameter("FileNameTableID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);
            parameter.Add(tableParameter);
            DataTable resFFN2 = ExecuteDBQuery(sqlFFN, parameter, transaction);

            // The Used column exists only in the returned DataTable; nothing is written back to
            // the database.
            resFFN.Columns.Add("Used", System.Type.GetType("System.Int32"));

            // A nested scan matches each FileName row against the counts, so the work grows with
            // names times counted names. For example, 100 names and 80 counted names take up to
            // 8000 comparisons.
            for (int rowID = 0; rowID < resFFN.Rows.Count; rowID++)
            {
                bool foundIt = false;
                for (int resFFN2ID = 0; resFFN2ID < resFFN2.Rows.Count; resFFN2ID++)
                {
                    // Both IDs are converted to unsigned integers before comparing, so the match
                    // is by numeric value whatever boxed types the two queries return.
                    if (Convert.ToUInt32(resFFN2.Rows[resFFN2ID]["ChildID"]) == Convert.ToUInt32(resFFN.Rows[rowID]["FileNameID"]))
                    {
                        resFFN.Rows[rowID]["Used"] = Convert.ToUInt32(resFFN2.Rows[resFFN2ID]["Used"]);
                        foundIt = true;
                        break;
                    }
                }
                if (foundIt == false)
                {
                    // Names with no link get Used = 0, so every row carries a value. For example,
                    // a FileName 7 linked from two nodes gets 2, while an unlinked FileName 9 gets
                    // 0.
                    resFFN.Rows[rowID]["Used"] = 0;
                }
            }

            return (resFFN);
        }

        /// <summary>
        /// Saves the binary, i.e. the real file into the db.
        /// </summary>
        public int SaveFileWithoutNode(File file, bool update, bool transaction)
        {
            // Writes the content and name rows without creating or touching a node. Returns the
            // FileName ID, or -2 when an update finds nothing changed. The checksum cache is
            // primed first, as in SaveFile.
            RepositoryStorage rs = Locator.Resolve<RepositoryStorage>();

            // Verify if the checksum already exists in the file cache.
            if (!rs.DeactivateFileCache && !rs.FileContentCache.ContainsKey(file.Checksum))
            {
                rs.FileContentCache.Add(file.Checksum, file.BinaryContent);
            }

            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();

            // Insert mode takes the same reuse-or-insert steps as SaveFile for the content and
            // name rows.
            if (!update)
            {
                // A content row with the same checksum is reused; only when none exists are the
                // bytes inserted under a new ID.
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    file.FileContentID = structureRepository.GetNextFreeId("FileContent", transaction);

                    // Save File Content
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter iDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileContentID);
                    OleDatabaseCommandParameter binaryContentParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.Binary, file.BinaryContent);
                    OleDatabaseCommandParameter checkSumParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.Checksum);
                    OleDatabaseCommandParameter fileCategoryCommandParameter = new OleDatabaseCommandParameter("FileCategory", System.Data.OleDb.OleDbType.Integer, file.FileCategory);

                    parameters.Add(iDParameter);
                    parameters.Add(binaryContentParameter);
                    parameters.Add(checkSumParameter);
                    parameters.Add(fileCategoryCommandParameter);
                    if (ExecuteDBNonQuery(@"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])", parameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                    
                }

                // Save FileName
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);
                if (file.FileNameID == -1)
                {
                    file.FileNameID = structureRepository.GetNextFreeId("FileName", transaction);
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter fileNameIDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileNameID);
                    OleDatabaseCommandParameter fileNameParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.VarWChar, file.FileName);
                    OleDatabaseCommandParameter fileContentIDParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.FileContentID);

                    parameters.Add(fileNameIDParameter);
                    parameters.Add(fileNameParameter);
                    parameters.Add(fileContentIDParameter);
                    if (ExecuteDBNonQuery(@"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])", parameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }

                // Insert mode returns the FileName ID, whether it was found or created. Linking it
                // to a node is left to the caller.
                return file.FileNameID;
            }
            else
            {
                // Update mode: the content ID the caller holds is remembered before resolving. The
                // old rows can then be compared with the resolved ones, and relinked or cleaned up
                // afterwards.
                int oldFileContentID = file.FileContentID;
                // Resolves the content by the file's current checksum. Changed bytes lead to a
                // different or new content row, while the old one is dealt with further down.
                file.FileContentID = CheckFileContentInDB(file, transaction);
                if (file.FileContentID == -1)
                {
                    file.FileContentID = structureRepository.GetNextFreeId("FileContent", transaction);


                    string sqlCommand = @"INSERT INTO FileContent (ID, BinaryContent, CheckSum, FileCategory) VALUES ([ID:], [BinaryContent:], [CheckSum:], [FileCategory:])";
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter iDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileContentID);
                    OleDatabaseCommandParameter binaryContentParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.Binary, file.BinaryContent);
                    OleDatabaseCommandParameter checkSumParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.Checksum);
                    OleDatabaseCommandParameter fileCategoryCommandParameter = new OleDatabaseCommandParameter("FileCategory", System.Data.OleDb.OleDbType.Integer, file.FileCategory);

                    parameters.Add(iDParameter);
                    parameters.Add(binaryContentParameter);
                    parameters.Add(checkSumParameter);
                    parameters.Add(fileCategoryCommandParameter);
                    if (ExecuteDBNonQuery(sqlCommand, parameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }

                // FileName
                int oldFileNameID = file.FileNameID;
                // Resolves the name by the current label and the resolved content ID. A changed
                // label or changed content therefore yields a different FileName ID, or -1.
                file.FileNameID = GetFileNameID(file.FileName, file.FileContentID, transaction);


                // Example: the caller holds content 5 and name 7. The same checksum resolves to
                // content 5 and the same label to name 7, so nothing changed, RollBackTransaction
                // is called and -2 is returned.
                if (file.FileNameID == oldFileNameID && file.FileContentID == oldFileContentID)
                {
                    // Identical filename and content, no changes have to be made. Roll back the transaction to speed up things.
                    RollBackTransaction();
                    // -2 is kept apart from -1, the not-found value used elsewhere in this class,
                    // so callers can tell "no change" from a returned FileName ID.
                    return -2;
                }

                // No row matches the label and resolved content, so a new FileName row is inserted
                // under the next free ID.
                if (file.FileNameID == -1)
                {
                    file.FileNameID = structureRepository.GetNextFreeId("FileName", transaction);

                    string sqlCommand = @"INSERT INTO FileName (ID, Label, FileContentID) VALUES ([ID:], [BinaryContent:], [CheckSum:])";
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter fileNameIDParameter = new OleDatabaseCommandParameter("ID", System.Data.OleDb.OleDbType.Integer, file.FileNameID);
                    OleDatabaseCommandParameter fileNameParameter = new OleDatabaseCommandParameter("BinaryContent", System.Data.OleDb.OleDbType.VarWChar, file.FileName);
                    OleDatabaseCommandParameter fileContentIDParameter = new OleDatabaseCommandParameter("CheckSum", System.Data.OleDb.OleDbType.VarWChar, file.FileContentID);

                    parameters.Add(fileNameIDParameter);
                    parameters.Add(fileNameParameter);
                    parameters.Add(fileContentIDParameter);
                    if (ExecuteDBNonQuery(sqlCommand, parameters, transaction) != 1)
                    {
                        throw new Exception();
                    }
                }

                // Every Link that pointed at the old FileName row is moved to the resolved one,
                // then the old row is deleted. Example: the label changes from 'a.png' to 'b.png'
                // with the same bytes, so content 5 is reused, name 8 is inserted, links move from
                // 7 to 8 and row 7 is removed. A caller-held name ID of -1 skips this step.
                if (oldFileNameID != -1)
                {
                    string sqlCommand = @"UPDATE Link SET ChildID=[NewChildID:] WHERE ChildTableNameID=[ChildTableNameID:] AND ChildID=[ChildID:]";
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter parameter1 = new OleDatabaseCommandParameter("NewChildID", System.Data.OleDb.OleDbType.Integer, file.FileNameID);
                    OleDatabaseCommandParameter parameter2 = new OleDatabaseCommandParameter("ChildTableNameID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);
                    OleDatabaseCommandParameter parameter3 = new OleDatabaseCommandParameter("ChildID", System.Data.OleDb.OleDbType.Integer, oldFileNameID);

                    parameters.Add(parameter1);
                    parameters.Add(parameter2);
                    parameters.Add(parameter3);
                    // Neither the link update nor the delete below checks its affected-row count,
                    // so zero matching links is accepted.
                    ExecuteDBNonQuery(sqlCommand, parameters, transaction);

                    sqlCommand = @"DELETE FileName.* FROM FileName WHERE ID=[OldFileNameID:]";
                    parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    parameter1 = new OleDatabaseCommandParameter("OldFileNameID", System.Data.OleDb.OleDbType.Integer, oldFileNameID);

                    parameters.Add(parameter1);
                    ExecuteDBNonQuery(sqlCommand, parameters, transaction);
                }

                // The old content is counted against the remaining FileName rows after the old
                // name was deleted. The LEFT JOIN yields Used = 0 for content with no names, and
                // count starts at 1, so a missing result row never triggers a delete.
                if (oldFileContentID != -1)
                {
                    int count = 1;
                    string sqlCommand = @"SELECT FileContent.ID, Count(FileName.ID) AS Used FROM FileContent LEFT JOIN FileName ON FileContent.ID = FileName.FileContentID
                    GROUP BY FileContent.ID HAVING FileContent.ID=[FileContentID:]";
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    OleDatabaseCommandParameter parameter1 = new OleDatabaseCommandParameter("FileContentID", System.Data.OleDb.OleDbType.Integer, oldFileContentID);

                    parameters.Add(parameter1);
                    DataTable result = ExecuteDBQuery(sqlCommand, parameters, transaction);

                    if (result.Rows.Count > 0)
                    {
                        count = Convert.ToInt32(result.Rows[0]["Used"]);
                    }
                    // Only content that no FileName row references is removed. In the rename
                    // example, content 5 is still used by name 8 and stays.
                    if (count == 0)
                    {
                        // Delete the unused content
                        sqlCommand = @"DELETE FileContent.* FROM FileContent WHERE FileContent.ID=[FileContentID:]";
                        parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        parameter1 = new OleDatabaseCommandParameter("FileContentID", System.Data.OleDb.OleDbType.Integer, oldFileContentID);

                        parameters.Add(parameter1);
                        if (ExecuteDBNonQuery(sqlCommand, parameters, transaction) != 1)
                        {
                            throw new Exception();
                        }
                    }
                }

                // Update mode returns the resolved FileName ID, which the moved links now point
                // at.
                return file.FileNameID;
            }
        }

        /// <summary>
        /// Deletes the binary, i.e. the real file from the db.
        /// </summary>
        public void DeleteFile(int fileNameID, bool withTopLinks, bool transaction)
        {
            // fileContentID starts at -1. If no FileName row has this ID, the count query below
            // finds no row, typeCount stays 1 and no content is deleted.
            int fileContentID = -1;

            // The content ID has to be read before the FileName row is deleted, because that row
            // is the only link from the name to its content.
            string sqlCommand = @"SELECT FileName.FileContentID FROM FileName WHERE FileName.ID=[FileNameID:]";
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter parameter1 = new OleDatabaseCommandParameter("FileNameID", System.Data.OleDb.OleDbType.Integer, fileNameID);

            parameters.Add(parameter1);
            DataTable result = ExecuteDBQuery(sqlCommand, parameters, transaction);
            if (result.Rows.Count > 0)
            {
                fileContentID = Convert.ToInt32(result.Rows[0]["FileContentID"]);
            }

            sqlCommand = @"DELETE FileName.* FROM FileName WHERE FileName.ID=[FileNameID:]";
            parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            parameter1 = new OleDatabaseCommandParameter("FileNameID", System.Data.OleDb.OleDbType.Integer, fileNameID);

            parameters.Add(parameter1);
            ExecuteDBNonQuery(sqlCommand, parameters, transaction);

            // withTopLinks also removes every Link pointing at this FileName row. Without it,
            // those links remain and still refer to the deleted row's ID.
            if (withTopLinks)
            {
                sqlCommand = @"DELETE FROM Link WHERE ChildID=[ChildID:] AND ChildTableNameID=[TableNameID:]";
                parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

                parameter1 = new OleDatabaseCommandParameter("ChildID", System.Data.OleDb.OleDbType.Integer, fileNameID);
                OleDatabaseCommandParameter parameter2 = new OleDatabaseCommandParameter("TableNameID", System.Data.OleDb.OleDbType.Integer, (int)TableNames.FileName);

                parameters.Add(parameter1);
                parameters.Add(parameter2);
                ExecuteDBNonQuery(sqlCommand, parameters, transaction);
            }

            // typeCount starts at 1, so a missing result never deletes. The count runs after the
            // name was removed; with two names over content 5, deleting one gives Used = 1 and the
            // content is kept.
            int typeCount = 1;
            sqlCommand = @"SELECT FileContent.ID, Count(FileName.ID) AS Used FROM FileContent LEFT JOIN FileName ON FileContent.ID = FileName.FileContentID
                GROUP BY FileContent.ID HAVING FileContent.ID=[FileContentID:]";
            parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameter1 = new OleDatabaseCommandParameter("FileContentID", System.Data.OleDb.OleDbType.Integer, fileContentID);

            parameters.Add(parameter1);
            result = ExecuteDBQuery(sqlCommand, parameters, transaction);
            if (result.Rows.Count > 0)
            {
                typeCount = Convert.ToInt32(result.Rows[0]["Used"]);
            }
            if (typeCount == 0)
            {
                sqlCommand = @"DELETE FileContent.* FROM FileContent WHERE FileContent.ID=[FileContentID:]";
                parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                parameter1 = new OleDatabaseCommandParameter("FileContentID", System.Data.OleDb.OleDbType.Integer, fileContentID);

                parameters.Add(parameter1);
                // Here exactly one deleted content row is required, otherwise an exception is
                // thrown.
                if (ExecuteDBNonQuery(sqlCommand, parameters, transaction) != 1)
                {
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Gets a picture for a file content id.
        /// </summary>
        public Image GetPicture(int fileContentID, bool transaction)
        {
            // Reads the bytes by FileContent ID, without the cache, and decodes them as an image.
            // Returns null when no row matches.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter fileContentIDParameter = new OleDatabaseCommandParameter("FileContentID", System.Data.OleDb.OleDbType.Integer, fileContentID);
            parameters.Add(fileContentIDParameter);

            DataTable resFileContent = ExecuteDBQuery(@"SELECT BinaryContent FROM FileContent WHERE ID=[FileContentID:]", parameters, transaction);

            int fileContentCount = resFileContent.Rows.Count;
            byte[] pictureContent;
            if (fileContentCount > 0)
            {
                pictureContent = (byte[])resFileContent.Rows[0]["BinaryContent"];
            }
            else
            {
                return null;
            }

            Image pictureImage;
            // The MemoryStream is not disposed here. GDI+ keeps reading from the stream for the
            // life of an Image created by FromStream, so disposing it early would break later use
            // of the image. Bytes that are not a supported image format make FromStream throw
            // ArgumentException.
            MemoryStream st = new MemoryStream(pictureContent);
            pictureImage = Image.FromStream(st);

            return pictureImage;
        }

        /// <summary>
        /// Gets a list with all pictures in the db.
        /// </summary>
        public List<Item> GetPictureList(bool transaction)
        {
            // Lists every FileName whose content has the image category, sorted by label. Each
            // Item carries the FileName ID, the label and the content ID, independent of any node.
            List<Item> itemList = new List<Item>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter fileCategoryParameter = new OleDatabaseCommandParameter("FC", System.Data.OleDb.OleDbType.Integer, (int)FileCategories.Image);
            parameters.Add(fileCategoryParameter);

            DataTable resPictures = ExecuteDBQuery(@"SELECT [FileName].[Label], [FileName].[ID] AS [FileNameID], [FileContent].[ID] AS [FCID] FROM [FileName] INNER JOIN [FileContent] ON [FileName].[FileContentID] = [FileContent].[ID] WHERE [FileContent].[FileCategory]=[FC:] ORDER BY [FileName].[Label]", parameters, transaction);

            int resPicturesCount = resPictures.Rows.Count;
            for (int resPicturesIndex = 0; resPicturesIndex < resPicturesCount; resPicturesIndex++)
            {
                int fileNameID = Convert.ToInt32(resPictures.Rows[resPicturesIndex]["FileNameID"]);
                string label = (string)resPictures.Rows[resPicturesIndex]["Label"];
                int fileContentID = Convert.ToInt32(resPictures.Rows[resPicturesIndex]["FCID"]);
                Item item = new Item(fileNameID, label, fileContentID);

                itemList.Add(item);
            }

            return itemList;
        }

        /// <summary>
        /// Gets a list with all files of a category in the db.
        /// </summary>
        public List<Item> GetFileItemList(FileCategories fileCategory, bool transaction)
        {
            // Runs the same query as GetPictureList, with the category supplied by the caller.
            // GetFileItemList(FileCategories.Image, ...) therefore returns the same items as
            // GetPictureList.
            List<Item> itemList = new List<Item>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter fileCategoryParameter = new OleDatabaseCommandParameter("FC", System.Data.OleDb.OleDbType.Integer, (int)fileCategory);
            parameters.Add(fileCategoryParameter);

            DataTable resPictures = ExecuteDBQuery(@"SELECT [FileName].[Label], [FileName].[ID] AS [FileNameID], [FileContent].[ID] AS [FCID] FROM [FileName] INNER JOIN [FileContent] ON [FileName].[FileContentID] = [FileContent].[ID] WHERE [FileContent].[FileCategory]=[FC:] ORDER BY [FileName].[Label]", parameters, transaction);

            int resPicturesCount = resPictures.Rows.Count;
            for (int resPicturesIndex = 0; resPicturesIndex < resPicturesCount; resPicturesIndex++)
            {
                int fileNameID = Convert.ToInt32(resPictures.Rows[resPicturesIndex]["FileNameID"]);
                string label = (string)resPictures.Rows[resPicturesIndex]["Label"];
                int fileContentID = Convert.ToInt32(resPictures.Rows[resPicturesIndex]["FCID"]);
                // The Item holds the FileName row ID first and the content ID last, matching the
                // layout GetPictureList produces.
                Item item = new Item(fileNameID, label, fileContentID);

                itemList.Add(item);
            }

            return itemList;
        }
    }
}
