/*
 * Reads design category nodes and related name lists from the structure database, and deletes
 * design category links. Most lookups first run a query through the DataRepository base that
 * yields node IDs. Then, for each ID, they build a DesignCategory by asking StructureRepository,
 * resolved from Locator on each call, for the node subtype, the information list and the
 * language-dependent information list. The two methods that return names read the name columns
 * directly in one joined query instead. Every method passes its transaction flag unchanged to each
 * query and each StructureRepository call.
 */
using System.Collections.Generic;
using System.Data;
using Dial.Data.OleDatabases;
using System.Data.OleDb;
using System;

namespace Structure.Repositories
{
    /// <summary>
    /// Repository for design category nodes; it declares no fields of its own, so each call works
    /// only from its arguments and the database.
    /// </summary>
    internal class DesignCategoryRepository : DataRepository
    {
        #region CONSTRUCTOR

        /// <summary>
        /// Passes the DBI on to the DataRepository base, whose ExecuteDBQuery every query method
        /// below uses.
        /// </summary>
        public DesignCategoryRepository(DBI.DBI dbi)
            : base(dbi)
        {

        }

        #endregion
 
        /// <summary>
        /// Returns one DesignCategory per child of nodeID that is linked through NodeLink and has
        /// node type 20, in the order the rows come back. An empty result gives an empty list,
        /// never null. Each child costs one query here plus three StructureRepository calls in
        /// GetDesignCategory, and a child linked twice from the same parent appears twice.
        /// </summary>
        public List<DesignCategory> GetDesignCategoryList(int nodeID, int langID, bool transaction)
        {
            List<DesignCategory> dcList = new List<DesignCategory>();

            #region DEFINE SUB NODE COMMAND PARAMETERS
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("DCNodeTypeID", OleDbType.Integer, 20);

            parameters.Add(param1);
            parameters.Add(param2);

            #endregion

            #region GET CONNECTED (SUB)NODE

            // The Node table is joined twice under two aliases: ArticleNode is the parent matched
            // by NodeID, and DCNode is the child filtered by type. The bracketed names match the
            // parameter names added above.
            string nodeQuery = "SELECT DCNode.ID " +
                   "FROM (Node AS ArticleNode INNER JOIN NodeLink ON ArticleNode.ID = NodeLink.ParentID) INNER JOIN Node AS DCNode ON NodeLink.ChildID = DCNode.ID " +
                   "WHERE ArticleNode.ID=[NodeID:] AND DCNode.NodeTypeID=[DCNodeTypeID:]";
            DataTable nodeQueryResult = base.ExecuteDBQuery(nodeQuery, parameters, transaction);

            int nRecords = nodeQueryResult.Rows.Count;
            for (int i = 0; i < nRecords; i++)
            {
                // Convert.ToInt32 accepts whatever numeric type the provider returns for ID; a
                // DBNull value would throw.
                int childNodeID = System.Convert.ToInt32(nodeQueryResult.Rows[i]["ID"]);
                DesignCategory dc = this.GetDesignCategory(childNodeID, langID, transaction);
                dcList.Add(dc);
            }

            #endregion

            return dcList;
        }

        /// <summary>
        /// Builds the object from the node ID alone, without checking that the node exists or has
        /// type 20. The three fields come from separate StructureRepository reads, and only
        /// LangDepInfos is filtered by langID.
        /// </summary>
        public DesignCategory GetDesignCategory(int nodeID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            DesignCategory designCategory = new DesignCategory
            {
                ID = nodeID,
                NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction),
                Infos = structureRepository.GetInformationList(nodeID, transaction),
                LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction)
            };
            return designCategory;
        }

        /// <summary>
        /// Looks for a node of type 20 and subtype dcID that is linked through InformationLink to
        /// an information row of type 10. That row must have DialDefined set and a NumericContent
        /// equal to dxID. The node is built the same way as in the single-ID overload, or null is
        /// returned when nothing matches.
        /// </summary>
        public DesignCategory GetDesignCategory(int dxID, int dcID, int langID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("InfoTypeID", OleDbType.Integer, 10);
            OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 20);
            OleDatabaseCommandParameter param3 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, dcID);
            OleDatabaseCommandParameter param4 = new OleDatabaseCommandParameter("DXID", OleDbType.Integer, dxID);

            parameters.Add(param1);
            parameters.Add(param2);
            parameters.Add(param3);
            parameters.Add(param4);

            // InformationLink holds the node as ParentID and the information as ChildID, so the
            // join runs from the node to its information rows.
            string query = "SELECT Node.ID " +
            "FROM Information INNER JOIN (Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) ON Information.ID = InformationLink.ChildID " +
            "WHERE Information.DialDefined=1 AND Information.InformationTypeID=[InfoTypeID:] AND Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] " +
            "AND Information.NumericContent=[DXID:]";
            DataTable result = base.ExecuteDBQuery(query, parameters, transaction);
            int nRecords = result.Rows.Count;

            if (nRecords > 0)
            {
                // When several nodes match, only the first row is used. Which one that is depends
                // on the order the database returns, since the query has no ORDER BY.
                int nodeID = System.Convert.ToInt32(result.Rows[0]["ID"]);

                DesignCategory designCategory = new DesignCategory
                {
                    ID = nodeID,
                    NodeSubType = structureRepository.GetNodeSubTypeId(nodeID, transaction),
                    Infos = structureRepository.GetInformationList(nodeID, transaction),
                    LangDepInfos = structureRepository.GetLanguageDependentInformationList(nodeID, langID, transaction)
                };

                return designCategory;
            }

            // Callers must check for null before using the result.
            return null;

        }

        /// <summary>
        /// Get List of SearchCriterion
        /// </summary>
        public List<DesignCategory> GetSearchCriteriaList(int langID, int searchCriteriaID, bool transaction)
        {
            // Unlike GetDesignCategoryList, no link table is involved: every node of type 20 with
            // subtype searchCriteriaID is returned, each expanded by GetDesignCategory. No match
            // yields an empty list.
            List<DesignCategory> dcList = new List<DesignCategory>();

            #region DEFINE SUB NODE COMMAND PARAMETERS
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 20);
            OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, searchCriteriaID);

            parameters.Add(param1);
            parameters.Add(param2);

            #endregion

            #region GET CONNECTED (SUB)NODE

            // The \r\n only separates lines of SQL text and does not change the query.
            string nodeQuery = "SELECT Node.ID FROM Node\r\n" +
                    "WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:]";           
            DataTable nodeQueryResult = base.ExecuteDBQuery(nodeQuery, parameters, transaction);

            int nRecords = nodeQueryResult.Rows.Count;
            for (int i = 0; i < nRecords; i++)
            {
                int childNodeID = System.Convert.ToInt32(nodeQueryResult.Rows[i]["ID"]);
                DesignCategory dc = this.GetDesignCategory(childNodeID, langID, transaction);
                dcList.Add(dc);
            }

            #endregion

            return dcList;
        }        

        /// <summary>
        /// Get List of DC with name and Information
        /// </summary>
        public List<LanguageDependentInformation> GetDCList(int langID, int designCriterionID, bool transaction)
        {
            // Returns name entries rather than full categories, one LanguageDependentInformation
            // per joined row. A node with two matching information rows or two matching names
            // therefore produces two entries.
            List<LanguageDependentInformation> dxIDNameList = new List<LanguageDependentInformation>();

            #region DEFINE SUB NODE COMMAND PARAMETERS
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 20);
            OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, designCriterionID);
            OleDatabaseCommandParameter param3 = new OleDatabaseCommandParameter("InformationTypeID", OleDbType.Integer, 10);
            OleDatabaseCommandParameter param4 = new OleDatabaseCommandParameter("LDITypeID", OleDbType.Integer, 10);
            OleDatabaseCommandParameter param5 = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);

            parameters.Add(param1);
            parameters.Add(param2);
            parameters.Add(param3);
            parameters.Add(param4);
            parameters.Add(param5);

            #endregion

            #region GET CONNECTED (SUB)NODE

            // Because every join is an inner join, a node is left out unless it has both an
            // information row of type 10 with DialDefined set and a DialDefined name of type 10 in
            // langID.
            string query = "SELECT Node.ID AS NodeID, Information.ID AS InformationID, Information.Content AS DialuxID, LanguageDependentInfo.ID AS LangDepInfoID, LanguageDependentInfo.Content AS DCName\r\n" +
            "FROM (((Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) INNER JOIN Information ON InformationLink.ChildID = Information.ID) INNER JOIN LanguageDependentInfoLink ON Node.ID = LanguageDependentInfoLink.ParentID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID\r\n" +
            "WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND Information.InformationTypeID=[InformationTypeID:] AND Information.DialDefined=1 AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDITypeID:] AND LanguageDependentInfo.LanguageID=[LangID:]";
            DataTable result = ExecuteDBQuery(query, parameters, transaction);

            int nRecords = result.Rows.Count;
            for (int i = 0; i < nRecords; i++)
            {
                int langDepInfoID = System.Convert.ToInt32(result.Rows[i]["LangDepInfoID"]);
                // The direct cast throws InvalidCastException if DCName is DBNull.
                string designCriterionName = (string)result.Rows[i]["DCName"];
                int nodeID = System.Convert.ToInt32(result.Rows[i]["NodeID"]);
                // Tag carries the node ID and the requested subtype, so the node can be found
                // again from the entry; for example, node 57 under criterion 19 gives {57, 19}.
                int[] tag = { nodeID, designCriterionID };
                // ID is the LanguageDependentInfo row ID, not the node ID, and InformationTypeID
                // is always set to DesignGroupName whatever the row's own type. LangID and
                // DialDefined repeat the query filters.
                LanguageDependentInformation ldi = new LanguageDependentInformation {ID = langDepInfoID, Content = designCriterionName, LangID = langID, InformationTypeID = (int)StructureEnums.LanguageDependentInfoTypes.DesignGroupName, DialDefined = 1, Tag = tag};
                dxIDNameList.Add(ldi);
            }

            #endregion

            return dxIDNameList;
        }

        /// <summary>
        /// Get List of "Aufstellung" described in Document DX 2009 as "Installation ZZ-01"
        /// </summary>
        public List<Item> GetMountingPlaceList(int langID, bool transaction)
        {
            // With the subtype fixed at 19, this runs the same query as GetDCList called with
            // designCriterionID 19.
            int designCriterionID = 19;
            List<Item> itemIDNameList = new List<Item>();

            #region DEFINE SUB NODE COMMAND PARAMETERS
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 20);
            OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, designCriterionID);
            OleDatabaseCommandParameter param3 = new OleDatabaseCommandParameter("InformationTypeID", OleDbType.Integer, 10);
            OleDatabaseCommandParameter param4 = new OleDatabaseCommandParameter("LDITypeID", OleDbType.Integer, 10);
            OleDatabaseCommandParameter param5 = new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID);

            parameters.Add(param1);
            parameters.Add(param2);
            parameters.Add(param3);
            parameters.Add(param4);
            parameters.Add(param5);

            #endregion

            #region GET CONNECTED (SUB)NODE

            string query = "SELECT Node.ID AS NodeID, Information.ID AS InformationID, Information.Content AS DialuxID, LanguageDependentInfo.ID AS LangDepInfoID, LanguageDependentInfo.Content AS DCName\r\n" +
            "FROM (((Node INNER JOIN InformationLink ON Node.ID = InformationLink.ParentID) INNER JOIN Information ON InformationLink.ChildID = Information.ID) INNER JOIN LanguageDependentInfoLink ON Node.ID = LanguageDependentInfoLink.ParentID) INNER JOIN LanguageDependentInfo ON LanguageDependentInfoLink.ChildID = LanguageDependentInfo.ID\r\n" +
            "WHERE Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND Information.InformationTypeID=[InformationTypeID:] AND Information.DialDefined=1 AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDITypeID:] AND LanguageDependentInfo.LanguageID=[LangID:]";
            DataTable result = ExecuteDBQuery(query, parameters, transaction);

            int nRecords = result.Rows.Count;
            for (int i = 0; i < nRecords; i++)
            {
                int langDepInfoID = System.Convert.ToInt32(result.Rows[i]["LangDepInfoID"]);
                string designCriterionName = (string)result.Rows[i]["DCName"];
                // Item pairs the LanguageDependentInfo ID with the name; unlike the Tag in
                // GetDCList, the node ID is not kept.
                itemIDNameList.Add(new Item(langDepInfoID, designCriterionName));
            }

            #endregion

            return itemIDNameList;
        }

        /// <summary>
        /// Returns a node ID: the first child of nodeID, linked through NodeLink, that has node
        /// type 20 and subtype 22, or -1 when there is none.
        /// </summary>
        public int GetLampTypeID(int nodeID, bool transaction)
        {
            #region DEFINE SUB NODE COMMAND PARAMETERS
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters =
                new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();

            OleDatabaseCommandParameter param1 = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeID);
            OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 20);
            OleDatabaseCommandParameter param3 = new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, 22);

            parameters.Add(param1);
            parameters.Add(param2);
            parameters.Add(param3);

            #endregion

            #region GET CONNECTED (SUB)NODE

            string nodeQuery = "SELECT DCNode.ID\r\n" +
            "FROM (Node AS LampNode INNER JOIN NodeLink ON LampNode.ID = NodeLink.ParentID) INNER JOIN Node AS DCNode ON NodeLink.ChildID = DCNode.ID\r\n" +
            "WHERE LampNode.ID=[NodeID:] AND DCNode.NodeTypeID=[NodeTypeID:] AND DCNode.NodeSubTypeID=[NodeSubTypeID:]";            
            DataTable nodeQueryResult = base.ExecuteDBQuery(nodeQuery, parameters, transaction);

            // -1 marks that no linked node was found; callers must test for it before using the
            // value as an ID.
            int lampNodeID = -1;
            if (nodeQueryResult.Rows.Count > 0)
            {
                lampNodeID = System.Convert.ToInt32(nodeQueryResult.Rows[0]["ID"]);
            }

            #endregion

            return lampNodeID;
        }

        /// <summary>
        /// Get search criterion by given Name and Value. 
        /// </summary>
        /// <returns>True if Search creterion is found.</returns>
        public bool GetSearchCriterion(string criterionName, string criterionValue, int langId, bool transaction, out DesignCategory category)
        {
            // Enum.Parse with ignoreCase true maps criterionName to a NodeSubTypes member whatever
            // its casing. A name that matches no member throws ArgumentException, so the method
            // fails before any query runs.
            StructureEnums.NodeSubTypes subType = (StructureEnums.NodeSubTypes)Enum.Parse(typeof(StructureEnums.NodeSubTypes), criterionName, true);

            // The candidates are the type-20 children of the VeilingScriteria super node, each
            // fully loaded before any is compared. The cost therefore grows with every child, even
            // when the first one matches.
            List<DesignCategory> veilingList = this.GetDesignCategoryList((int)StructureEnums.SuperNodes.VeilingScriteria, langId, transaction);
            // As an out parameter, category must be assigned on every path; it stays null whenever
            // false is returned.
            category = null;
            foreach (DesignCategory veiling in veilingList)
            {
                if (veiling.NodeSubType == (int)subType)
                {
                    foreach (var ldi in veiling.LangDepInfos)
                    {
                        // A match needs an LName entry that is DialDefined and whose content
                        // equals criterionValue, ignoring case under the invariant culture. Other
                        // language-dependent types with the same text do not count.
                        if (ldi.InformationTypeID == (int) StructureEnums.LanguageDependentInfoTypes.LName && ldi.DialDefined == (int)StructureEnums.BooleanValues.True && string.Equals(ldi.Content, criterionValue, StringComparison.InvariantCultureIgnoreCase))
                        {
                            category = veiling;
                            // LinkOnly is set on the returned instance. GetDesignCategory builds a
                            // new object for every node, so no other list holds this one.
                            category.LinkOnly = true;
                            // The first matching category wins and later candidates are not
                            // examined.
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Delete Links from the node ArticleNode.
        /// </summary>
        public void DeleteAllDesignCategorieLinks(int parentID, bool transaction)
        {
            StructureRepository structureRepository = Locator.Resolve<StructureRepository>();
            // Delegates to StructureRepository, passing the DesignCategory node type so that only
            // links under parentID to children of that type are targeted.
            structureRepository.DeleteNodeLinkByChildNodeType(parentID, (int)StructureEnums.NodeTypes.DesignCategory, transaction);
        }
    }
}
