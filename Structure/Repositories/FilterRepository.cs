/*
 * Saves, loads, lists and removes filter nodes, handing node, link, information and file work to
 * repositories resolved from Locator on each call. Saving creates the node on first save (ID -1)
 * or rewrites its stored information on later saves, and in both cases links it under node 3 and
 * to its spectrum. Both list methods run the same grouped query over nodes of type 1, subtype 31,
 * then split the rows in memory against the nodes whose type 8 information holds "0". GetFilter
 * assembles a Filter from several repository reads, and DeleteFilter removes links before a
 * database cleanup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using Structure.Repositories;

namespace Structure.Repositories
{
    /// <summary>
    /// Queries go through the inherited ExecuteDBQuery, and every method passes its transaction
    /// flag unchanged to each repository call it makes.
    /// </summary>
    internal class FilterRepository : DataRepository
    {
        /// <summary>
        /// The initializing constructor.
        /// </summary>
        /// <param name="dbi"></param>
        public FilterRepository(DBI.DBI dbi) : base(dbi) { }

        #region save

        /// <summary>
        ///     Saves a filter node and returns its id.
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int SaveFilter(Filter filter, bool transaction)
        {
            // The repositories are resolved per call rather than held in fields, so each save uses
            // whatever instances Locator returns at that moment.
            var structureRepository = Locator.Resolve<StructureRepository>();
            var fileRepository = Locator.Resolve<FileRepository>();

            // A GUID is generated only when none is set, so a filter that is saved again keeps the
            // UpdateGUID it already has.
            if (String.IsNullOrEmpty(filter.UpdateGUID)) filter.UpdateGUID = Guid.NewGuid().ToString();

            // ID -1 marks an unsaved filter. This branch replaces it with the id from
            // CreateNewNode and returns early, so the delete-and-rewrite steps below run only for
            // filters that already exist.
            if (filter.ID == -1) //new
            {
                //save basic part of node
                filter.ID = structureRepository.CreateNewNode(filter.NodeType, filter.NodeSubType, string.Empty, transaction);
                // Links node 3 as parent and the filter as child. The info lists are saved after
                // this, once filter.ID holds the new id.
                structureRepository.CreateLinkIfNotExists(3, StructureEnums.TableNames.NODE, filter.ID, StructureEnums.TableNames.NODE, 0, transaction);
                structureRepository.SaveLangDepInfoList(filter, transaction);
                structureRepository.SaveInformationList(filter, transaction);
                // The spectrum link is made only when SpectrumRef is set, so a filter saved
                // without one gets no spectrum link.
                if (filter.SpectrumRef != null)
                {
                    structureRepository.CreateLinkIfNotExists(filter.ID, StructureEnums.TableNames.NODE, filter.SpectrumRef.ID, StructureEnums.TableNames.SPECTRUM, 0, transaction);
                }
                fileRepository.SaveFileList(filter.ID, filter.Files, transaction);                
                return filter.ID;
            }
            // The update path also ensures the link to node 3, so an existing filter that lacks it
            // gains it here.
            structureRepository.CreateLinkIfNotExists(3, StructureEnums.TableNames.NODE, filter.ID, StructureEnums.TableNames.NODE, 0, transaction);
            // Existing info and language dependent info links are removed before the lists are
            // saved again. Without this, each save would add to the stored entries instead of
            // replacing them.
            structureRepository.DeleteAllInfoLinks(filter.ID, transaction);
            structureRepository.DeleteAllLangDepInfoLinks(filter.ID, transaction);
            structureRepository.SaveLangDepInfoList(filter, transaction);
            structureRepository.SaveInformationList(filter, transaction);
            // Links from this filter to children of type 10 are removed before the spectrum link
            // is recreated. If SpectrumRef is null, none is recreated.
            structureRepository.DeleteLinkByChildType(filter.ID, 10, transaction);
            if (filter.SpectrumRef != null)
            {
                structureRepository.CreateLinkIfNotExists(filter.ID, StructureEnums.TableNames.NODE, filter.SpectrumRef.ID, StructureEnums.TableNames.SPECTRUM, 0, transaction);
            }
            // Files are saved on both paths, after the node links are settled.
            fileRepository.SaveFileList(filter.ID, filter.Files, transaction);
            return filter.ID;
        }
#endregion save

        #region get

        /// <summary>
        ///     Get all filters, that are left in the database
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public DataTable GetFilterList(int langID, bool transaction)
        {
            {

                // Get all filters that are not chosen as deleted
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> filterList = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                // The parameters bind by name to the [Name:] placeholders in the SQL. LDIType is 1
                // here and 0 in GetDeletedFilterList, so the two lists read different language
                // dependent info, returned as Number here and Name there.
                OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 1);
                OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, 31);
                OleDatabaseCommandParameter param4 = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);
                OleDatabaseCommandParameter param7 = new OleDatabaseCommandParameter("LDIType", OleDbType.Integer, 1);
                filterList.Add(param1);
                filterList.Add(param2);
                filterList.Add(param4);
                filterList.Add(param7);

                // The RIGHT JOIN keeps filters that are not the child of any NodeLink. Count skips
                // their NULL ChildID, so such a filter gets Used = 0 - 1 = -1. A filter linked
                // only under node 3 gets 0, and one with three parent links gets 2. Content is cut
                // to 65000 characters so it can be grouped on. HAVING applies the type, language
                // and LDI filters after grouping.
                DataTable filterList1 = ExecuteDBQuery(@"SELECT Node.ID, LEFT(LanguageDependentInfo.Content, 65000) AS [Number], Count(NodeLink.ChildID)-1 AS Used
            FROM NodeLink RIGHT JOIN (Node INNER JOIN (LanguageDependentInfo INNER JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) ON NodeLink.ChildID = Node.ID
            GROUP BY Node.ID, LEFT(LanguageDependentInfo.Content, 65000), Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.LanguageID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageDependentInfoTypeID
            HAVING Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND LanguageDependentInfo.LanguageID=[LangID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDIType:]",
                    filterList, transaction);

                // Right here, all the deleted filters are chosen.
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> deletedFilterList = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                // The status is compared as text: Convert.ToString(0) gives "0", matched against
                // Information.Content.
                OleDatabaseCommandParameter param9 = new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, 8);
                OleDatabaseCommandParameter param10 = new OleDatabaseCommandParameter("StatusDeleted", OleDbType.VarWChar, Convert.ToString(0));
                deletedFilterList.Add(param9);
                deletedFilterList.Add(param10);

                // Returns the ParentID of every node carrying DialDefined type 8 information whose
                // content is "0". A node can appear more than once.
                DataTable deletedFilterList1 = ExecuteDBQuery(@"SELECT InformationLink.ParentID AS ID
            FROM (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID
            WHERE (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoType:]) AND ((Information.Content)=[StatusDeleted:]))",
                    deletedFilterList, transaction);

                // Now, we remove all the deleted filters from the Table.
                List<DataRow> toRemove = new List<DataRow>();
                // A nested scan costing rows × deleted rows. The break stops at the first match,
                // so each filter row is queued at most once even if its ID repeats among the
                // deleted rows.
                foreach (DataRow row in filterList1.Rows)
                {
                    foreach (DataRow row1 in deletedFilterList1.Rows)
                    {
                        if (Convert.ToInt32(row["ID"]) == Convert.ToInt32(row1["ID"]))
                        {
                            toRemove.Add(row);
                            break;
                        }
                    }
                }

                // Rows are removed only after the scan, because removing from Rows while a foreach
                // enumerates it would throw InvalidOperationException.
                foreach (DataRow row in toRemove)
                {
                    filterList1.Rows.Remove(row);
                }
                
                return filterList1;
            }
        }

        /// <summary>
        ///     Get all filters that are marked as deleted
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public DataTable GetDeletedFilterList(int langID, bool transaction)
        {
            // Get all filters
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> filterList = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 1);
            OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, 31);
            OleDatabaseCommandParameter param4 = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);
            // LDIType 0 selects the language dependent info returned as Name, unlike the type 1
            // Number column in GetFilterList.
            OleDatabaseCommandParameter param7 = new OleDatabaseCommandParameter("LDIType", OleDbType.Integer, 0);
            filterList.Add(param1);
            filterList.Add(param2);
            filterList.Add(param4);
            filterList.Add(param7);

            // Used here is the raw link count, without the -1 applied in GetFilterList. For
            // example, a filter linked only under node 3 shows 1 here but would show 0 there.
            DataTable filterList1 = ExecuteDBQuery(@"SELECT Node.ID, Left(LanguageDependentInfo.Content,65000) AS Name, Count(NodeLink.ChildID) AS Used
            FROM NodeLink RIGHT JOIN (Node INNER JOIN (LanguageDependentInfo INNER JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) ON NodeLink.ChildID = Node.ID
            GROUP BY Node.ID, Left(LanguageDependentInfo.Content,65000), Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.LanguageID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageDependentInfoTypeID
            HAVING Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND LanguageDependentInfo.LanguageID=[LangID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDIType:]",
                filterList, transaction);

            // Right here, all the deleted filters are chosen.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> deletedFilterList = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter param9 = new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, 8);
            OleDatabaseCommandParameter param10 = new OleDatabaseCommandParameter("StatusDeleted", OleDbType.VarWChar, Convert.ToString(0));
            deletedFilterList.Add(param9);
            deletedFilterList.Add(param10);

            DataTable deletedFilterList1 = ExecuteDBQuery(@"SELECT InformationLink.ParentID AS ID
            FROM (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID
            WHERE (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoType:]) AND ((Information.Content)=[StatusDeleted:]))",
                deletedFilterList, transaction);

            // Now, we remove all not deleted filters from the Table.
            List<DataRow> toRemove = new List<DataRow>();
            // This is the inverse of GetFilterList: a row is kept only if its ID appears in the
            // deleted set, and every other row is queued for removal.
            foreach (DataRow row in filterList1.Rows)
            {
                bool found = false;
                foreach (DataRow row1 in deletedFilterList1.Rows)
                {
                    if (Convert.ToInt32(row["ID"]) == Convert.ToInt32(row1["ID"]))
                    {
                        found = true;
                        break;
                    }
                }
                // A filter with no match in the deleted set is removed. If that set is empty, the
                // returned table is empty.
                if (!found)
                {
                    toRemove.Add(row);
                }
            }

            // Removal is again deferred until enumeration of Rows has finished.
            foreach (DataRow row in toRemove)
            {
                filterList1.Rows.Remove(row);
            }

            return filterList1;
        }

        /// <summary>
        ///     Gets a filter by id
        /// </summary>
        /// <param name="filterNodeID"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Filter GetFilter(int filterNodeID, bool transaction)
        {
            var structureRepository = Locator.Resolve<StructureRepository>();
            var fileRepository = Locator.Resolve<FileRepository>();
            var spectrumRepository = Locator.Resolve<SpectrumRepository>();

            Filter filter = new Filter();
            filter.NodeType = structureRepository.GetNodeTypeId(filterNodeID, transaction);
            filter.NodeSubType = structureRepository.GetNodeSubTypeId(filterNodeID, transaction);
            // ID is taken from the argument, not from any lookup result, so the returned Filter
            // always carries the requested id.
            filter.ID = filterNodeID;
            filter.Infos = structureRepository.GetInformationList(filterNodeID, transaction);
            // The language dependent info is read with 0 as its second argument.
            // GetDeletedFilterList also selects LDIType 0.
            filter.LangDepInfos = structureRepository.GetLanguageDependentInformationList(filterNodeID,0, transaction);
            filter.Files = fileRepository.GetFileList(filterNodeID, transaction);
            // SpectrumRef is whatever GetSpectrumByNodeId returns for this node. SaveFilter
            // recreates the spectrum link only when this is non-null.
            filter.SpectrumRef = spectrumRepository.GetSpectrumByNodeId(filterNodeID, transaction);
            return filter;
        }

        /// <summary>
        /// Deletes a filter        
        /// </summary>
        /// <param name="filterID"></param>
        /// <param name="transaction"></param>
        public void DeleteFilter(int filterID, bool transaction)
        {
            var structureRepository = Locator.Resolve<StructureRepository>();
            // Only the filter's node links are removed here. CleanUpDatabase runs afterwards with
            // the same transaction flag, so it sees the filter already unlinked.
            structureRepository.DeleteNodeLinks(filterID, transaction);
            structureRepository.CleanUpDatabase(transaction);
        }
        #endregion get
    }
}
