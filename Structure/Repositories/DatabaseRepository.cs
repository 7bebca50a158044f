/*
 * Gathers maintenance operations on the connected database: reading and writing key/value rows of
 * the _DatabaseStatus table, checking the node graph against structural rules, managing PostgreSQL
 * login roles, and emptying tables. The structure check runs on a BackgroundWorker.
 * CheckDBStructure confirms the Assigned and NotAssigned root nodes, then walks the graph from
 * node 1 through the recursive GetChildren. GetChildren tests each parent-child pair with
 * IsValidLink, IsLoopFree and LCTest, tests each node's child count with IsValidChildNumber, and
 * adds every failure to a shared error counter. Progress is the share of article nodes visited,
 * held in m_NoArticles and m_ProcessedArticles, so one instance should run one check at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Windows.Forms;

using System.ComponentModel;

using Dial;

using ToolBox;
using Structure.Repositories;

using System.Linq;

using System.Data;

using Dial.Data.OleDatabases;
using Dial.Graphics;
using Dial.Photometry;

using Structure.Mapper;

using System.Data.OleDb;

using StructureEnums;
using System.IO;
using UnifiedLuminaireDataStructure;
using Dial.Dialux;
using Dial.Dialux.LuminaireData.Repositories;
using Dial.IO;
using Dial.Security.Cryptography;


namespace Structure.Repositories
{
    internal class DatabaseRepository : DataRepository
    {
        #region fields

        private bool m_GetOnlyLdcInfos;

        /// <summary>
        /// Number of article nodes counted at the start of CheckDBStructure; it is the denominator
        /// of the progress percentage, and zero means GetChildren reports no progress.
        /// </summary>
        private int m_NoArticles;
        /// <summary>
        /// Article visits so far in the current check; CheckDBStructure resets it to 0 and
        /// GetChildren raises it.
        /// </summary>
        private int m_ProcessedArticles;

        #endregion fields

        #region constructors

        public DatabaseRepository(DBI.DBI dbi) : base (dbi)
        {
            

        }

		#endregion constructors

		#region methods
        
        /// <summary>
        /// Diese Funktion verändert den Eintrag in _DatabaseStatus
        /// </summary>
        /// <param name="property">link/type</param>
        public void SetDataBaseStatus(string property, string value, bool transaction)
        {
            // Looks up the property first to choose between UPDATE and INSERT, so writes through
            // this method keep one row per property; placeholders in the [Name:] form are filled
            // from the parameter collection.
            string sqlQuery = "SELECT [Property], [Value] FROM [_DatabaseStatus] WHERE [Property]=[Property:]";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter param = new OleDatabaseCommandParameter("Property", OleDbType.VarWChar, property);
            parameters.Add(param);


            DataTable table = this.ExecuteDBQuery(sqlQuery, parameters, transaction);

            if (table.Rows.Count > 0)
            {
                sqlQuery = "UPDATE [_DatabaseStatus] SET [Value]=[Value:] WHERE [Property]=[Property:]";

                parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                param = new OleDatabaseCommandParameter("Value", OleDbType.VarWChar, value);
                OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("Property", OleDbType.VarWChar, property);
                // Parameters are added in the order their placeholders appear in the statement:
                // Value before Property here, Property before Value in the insert below.
                parameters.Add(param);
                parameters.Add(param2);

                this.ExecuteDBNonQuery(sqlQuery, parameters, transaction);

            }
            else
            {
                sqlQuery = "INSERT INTO [_DatabaseStatus] ([Property], [Value]) VALUES ([Property:],[Value:])";

                parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                param = new OleDatabaseCommandParameter("Property", OleDbType.VarWChar, property);
                OleDatabaseCommandParameter param2 = new OleDatabaseCommandParameter("Value", OleDbType.VarWChar, value);
                parameters.Add(param);
                parameters.Add(param2);

                this.ExecuteDBNonQuery(sqlQuery, parameters, transaction);
            }
        }


        /// <summary>
        /// Diese Funktion gibt den Eintrag in _DatabaseStatus zurück
        /// </summary>
        /// <param name="property">link/type</param>
        public string GetDatabaseStatus(string property, bool transaction)
        {
            string sqlQuery = "SELECT [Property], [Value] FROM [_DatabaseStatus] WHERE [Property]=[Property:]";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter param = new OleDatabaseCommandParameter("Property", OleDbType.VarWChar, property);
            parameters.Add(param);


            DataTable table = this.ExecuteDBQuery(sqlQuery, parameters, transaction);

            // Returns null both when the property has no row and when its value is DBNull, so
            // callers cannot tell the two apart; only the first matching row is read.
            if (table.Rows.Count > 0)
            {
                if (table.Rows[0]["Value"] != DBNull.Value)
                {
                    return ((string)table.Rows[0]["Value"]);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
                
        public CheckInfo CheckDBStructure(BackgroundWorker worker, DoWorkEventArgs e)
        {
            StructureRepository structureRepository = (StructureRepository)Locator.Resolve<StructureRepository>();
            
            this.m_ProcessedArticles = 0;
            // Counted before the walk so GetChildren can turn article visits into a percentage;
            // for example, 10 of 40 articles visited gives 25.
            this.m_NoArticles = structureRepository.GetNoNodesByType(NodeTypes.Article, false);
            
            CheckInfo ci = new CheckInfo(){ Name = "DB Struktur Check" };
            
            if (_dbi.State == ConnectionState.Open)
            {
                // Both fixed roots must exist with matching node and type labels: node 1 labelled
                // Assigned and node 0 labelled NotAssigned. DISTINCT collapses duplicate join
                // rows, so any count other than exactly two rows means one of them is missing or
                // mislabelled.
                string query = "SELECT DISTINCT Node.[ID], Node.[Label] " +
                                "FROM ([Node] INNER JOIN NodeType ON Node.NodeTypeID = NodeType.ID )" +
                                "WHERE (Node.[ID] = 1 AND Node.[Label] = \"Assigned\" AND NodeType.[Label] = \"Assigned\") OR " +
                                "(Node.[ID] = 0 AND Node.[Label] = \"NotAssigned\" AND NodeType.[Label] = \"NotAssigned\")";
                
                DataTable table = this.ExecuteDBQuery(query, null, false);

                int rowCount = table.Rows.Count;
                //Wenn nicht 2 Zeilen zurückgegeben werden, dann ist der Knoten NotAssigned oder Assigned (oder beide) defekt
                if (rowCount != 2)
                {
                    ci.Result = false;
                    ci.Message = "Assigned- und/oder NotAssigned-Knoten fehlen oder sind fehlerhaft!";
                    worker.ReportProgress(100); //Fortschrittsbalken auf 100% setzen
                    
                }
                else
                {
                    int errorCounter = 0;

                    // Only node 1, the Assigned root, is walked; nodes reachable only from
                    // NotAssigned (node 0) are not examined.
                    query = "SELECT DISTINCT TOP 50 [ID], [Label] FROM [Node] WHERE [ID] = 1";

                    table = this.ExecuteDBQuery(query, null, false);
                    rowCount = table.Rows.Count;

                    for (int i = 0; i < rowCount; i++)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }

                        int id = Convert.ToInt32(table.Rows[i]["ID"]);
                        string nodeLabel = (string)table.Rows[i]["Label"];

                        TreeNode node = new TreeNode(nodeLabel);
                        NodeInfo nodeInfo = new NodeInfo(id, nodeLabel);
                        // The root lists its own ID as an ancestor, so any link leading back to
                        // node 1 anywhere below it is reported as a loop.
                        nodeInfo.Ancestors.Add(1);

                        node.Tag = nodeInfo;

                        // The returned tree is not kept; only errorCounter, passed by ref through
                        // the whole recursion, decides the result.
                        node = GetChildren(node, worker, ref errorCounter, false);
                    }

                    if (errorCounter == 0)
                    {
                        ci.Result = true;
                        ci.Message = "Die Datenbankstruktur entspricht den gültigen Eingaberegeln!";
                    }
                    else
                    {

                        ci.Result = false;
                        ci.Message = "Die Datenbankstruktur entspricht nicht den gültigen Eingaberegeln!";
                    }
                }
            }
            else
            {
                ci.Result = false;
                ci.Message = "Die Datenbank konnte nicht geöffnet werden!";
            }

            // Also covers a cancellation seen inside GetChildren, which only stops its loops and
            // does not set e.Cancel itself.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }

            return ci;
        }

        /// <summary>
        /// The six combination and optional-group types listed are valid only with at least two
        /// children; for example, a GeometryOptionals node with one child counts as an error. Every
        /// other type passes with any number of children, including zero.
        /// </summary>
        private bool IsValidChildNumber(string nodeType, int noChildren)
        {
            switch (nodeType)
            {
                case "GeometryCombi":
                    if (noChildren >= 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                case "GeometryOptionals":
                    if (noChildren >= 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                case "FileCombi":
                    if (noChildren >= 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                case "MountingOptionals":
                    if (noChildren >= 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                case "GeometryCombiOptionals":
                    if (noChildren >= 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                case "LampOptionals":
                    if (noChildren >= 2)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                default:
                    return true;
            }
        }

        /// <summary>
        /// A loop exists when the child already appears among the parent's ancestors. A non-root
        /// parent's list holds the IDs above it but not its own ID, so a node linked to itself is
        /// caught one level later, when it shows up again beneath its own copy.
        /// </summary>
        private bool IsLoopFree(TreeNode parent, TreeNode child)
        {
            NodeInfo parentNode = (NodeInfo)parent.Tag;
            NodeInfo childNode = (NodeInfo)child.Tag;

            //Wenn der Vorfahre des Parents schon in der Node-Description-Table ist -> Loops vorhanden
            if (parentNode.Ancestors.Contains(childNode.ID))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private TreeNode GetChildren(TreeNode node, BackgroundWorker worker, ref int errors, bool transaction)
        {
            NodeInfo nodeInfo = (NodeInfo)node.Tag;
            double progress;

            // Each visit counts, so an article reached through several parents is counted once per
            // path.
            if (nodeInfo.Type == "Article")
            {
                this.m_ProcessedArticles++;

                // Skipped when the database holds no articles, which avoids dividing by zero; the
                // cast truncates, so 1 of 3 articles gives 33.
                if (this.m_NoArticles != 0)
                {
                    progress = ((double)this.m_ProcessedArticles / (double)this.m_NoArticles) * 100;

                    if (worker.WorkerReportsProgress == true)
                    {
                        worker.ReportProgress((int)progress);
                    }
                }
            }

            int parent_id = nodeInfo.ID;


            // Fetches every child of the node with its type and subtype labels; DISTINCT collapses
            // duplicate links to the same child into one row before the children are counted.
            string query = "SELECT DISTINCT NodeLink.ChildID, NodeType.[Label], NodeSubType.[Label] AS SubType " +
                "FROM ((NodeType INNER JOIN Node ON NodeType.ID = Node.NodeTypeID) INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID) " +
                "INNER JOIN NodeSubType ON Node.NodeSubTypeID = NodeSubType.ID " +
                "WHERE (((NodeLink.ParentID)=[nodeID:]))";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter param = new OleDatabaseCommandParameter("nodeID", OleDbType.Integer, parent_id);
            parameters.Add(param);

            DataTable subTable = this.ExecuteDBQuery(query, parameters, transaction);

            int childCount = subTable.Rows.Count;

            //Prüfen ob die Kinderanzahl dem NodeTyp entspricht
            if (!IsValidChildNumber(nodeInfo.Type, childCount))
            {
                errors++;
            }

            if (childCount > 0)
            {
                int childID;
                string childType;
                string childSubType;

                for (int j = 0; j < childCount; j++)
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    childID = Convert.ToInt32(subTable.Rows[j]["ChildID"]);
                    childType = (string)subTable.Rows[j]["Label"];
                    childSubType = (string)subTable.Rows[j]["SubType"];

                    //prüfen, ob es sich um einen ungültigen Link handelt
                    if (!IsValidLink(nodeInfo.Type, childType))
                    {
                        errors++;
                    }


                    TreeNode childNode = new TreeNode(childType);
                    NodeInfo childNodeInfo = new NodeInfo(childID, childType);

                    // The child inherits the parent's ancestor list plus the parent's own ID;
                    // IsLoopFree and the later recursion both test against this list.
                    childNodeInfo.Ancestors.AddRange(nodeInfo.Ancestors);
                    childNodeInfo.Ancestors.Add(nodeInfo.ID);

                    childNodeInfo.SubType = childSubType;

                    childNode.Tag = childNodeInfo;

                    //prüfen, ob ein unzulässiger Loop im Graph ist
                    if (!IsLoopFree(node, childNode))
                    {
                        // On a loop the child is not attached and its remaining siblings are
                        // skipped, so the recursion below cannot follow the cycle; children
                        // attached before it are still walked.
                        errors++;
                        break;
                    }

                    node.Nodes.Add(childNode);

                    //Prüfen, ob Language und Country nur getrennt verwendet werden
                    if (!LCTest(node, childNode))
                    {
                        errors++;
                    }

                }

                // Descends only after every child of this node has been checked; errors accumulate
                // through the ref parameter, and the return value is ignored.
                foreach (TreeNode child in node.Nodes)
                {
                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    GetChildren(child, worker, ref errors, transaction);
                }
            }
            return node;
        }
            
        /// <summary>
        /// Lists the allowed child types for each parent type. File accepts no children, and any
        /// unlisted parent type, such as Range, rejects every child, so each link under those nodes
        /// counts as an error.
        /// </summary>
        private bool IsValidLink(string parentType, string childType)
        {
            switch (parentType)
            {
                case "Assigned":
                    return (childType.Equals("Range") || childType.Equals("Article"));

                case "NotAssigned":
                    return (childType.Equals("Assigned"));

                case "Article":
                    return (childType.Equals("Geometry") || childType.Equals("GeometryCombi") || childType.Equals("GeometryOptionals") || childType.Equals("GeometryCombiOptionals") ||
                        childType.Equals("Language") || childType.Equals("Country") || childType.Equals("File") || childType.Equals("FileCombi") ||
                        childType.Equals("Mounting") || childType.Equals("MountingOptionals") || childType.Equals("Group") || childType.Equals("DesignCriterion"));


                case "GeometryCombi":
                    return (childType.Equals("Geometry") || childType.Equals("GeometryCombi") || childType.Equals("GeometryOptionals") || childType.Equals("GeometryCombiOptionals") ||
                        childType.Equals("Language") || childType.Equals("Country") || childType.Equals("File") || childType.Equals("Mounting") || childType.Equals("MountingOptionals"));


                case "GeometryCombiOptionals":
                    return (childType.Equals("GeometryCombi"));


                case "Geometry":
                    return (childType.Equals("Language") || childType.Equals("Country") || childType.Equals("File") || childType.Equals("DesignCriterion") || childType.Equals("LampOptionals") || childType.Equals("Mounting") || childType.Equals("MountingOptionals"));


                case "GeometryOptionals":
                    return (childType.Equals("Geometry"));

                case "File":
                    return false;


                case "Language":
                    return (childType.Equals("Country") || childType.Equals("File"));


                case "Mounting":
                    return (childType.Equals("Language") || childType.Equals("Country") || childType.Equals("File"));


                case "MountingOptionals":
                    return (childType.Equals("Mounting"));


                case "Country":
                    return (childType.Equals("Language") || childType.Equals("File"));


                case "Group":
                    return (childType.Equals("Language") || childType.Equals("Country") || childType.Equals("File"));


                default:
                    return false;
            }
        }

        /// <summary>
        /// Fails only when three consecutive levels are all Language or Country: Article, Language,
        /// Country passes, while Country, Language, Country fails. When the parent has no tree
        /// parent, as for children of the root, the test passes.
        /// </summary>
        private bool LCTest(TreeNode parent, TreeNode child)
        {

            if (parent.Parent != null)
            {
                NodeInfo grandParent = (NodeInfo)parent.Parent.Tag;
                NodeInfo parentNode = (NodeInfo)parent.Tag;
                NodeInfo childNode = (NodeInfo)child.Tag;

                if (grandParent.Type == "Language" || grandParent.Type == "Country")
                {
                    if (parentNode.Type == "Language" || parentNode.Type == "Country")
                    {
                        if (childNode.Type == "Language" || childNode.Type == "Country")
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            else
            {
                return true;
            }
        }
            
        /// <summary>
        /// es werden alle user aus der Datebank geholt 
        /// </summary>
        public DataTable GetUserTable()
        {
            DataTable table = new DataTable();

            // Only PostgreSQL is handled; other database types get an empty DataTable with no
            // columns.
            if (DBMSType == DatabaseTypes.PostgreSQL)
            {
                // Login roles carry the upper-cased licensee as a prefix; for example, licensee
                // abc and user bob give the role ABC_bob, which the pattern ABC_% matches.
                string licensee = ToolLicense.GetLicensee((String)ToolSettingsAccess.GetOption("LicenseKey")).ToUpper();

                string query = "SELECT rolname AS [Username] FROM pg_roles WHERE rolname LIKE \"" + licensee + "_%\" AND rolcanlogin = \"true\"";


                table = this.ExecuteDBQuery(query, null, false);
            }

            return table;
        }

        
        /// <summary>
        /// erstellt ein neuen Benutzer 
        /// </summary>
        public void CreateUser(string userName, string password)
        {
            if (DBMSType == DatabaseTypes.PostgreSQL)
            {
                this.BeginTransaction();

                string licensee = ToolLicense.GetLicensee((String)ToolSettingsAccess.GetOption("LicenseKey")).ToUpper();
                
                string query;

                // The role is created through the create_user_log database function from the
                // prefixed, trimmed name, the trimmed password and the application version;
                // EscapeLiteral doubles quotes before they are placed inside the single-quoted
                // literals.
                query = "SELECT create_user_log('" + EscapeLiteral(licensee + "_" + userName.Trim()) +
                        "','" + EscapeLiteral(password.Trim()) +
                        "','" + EscapeLiteral(Application.ProductVersion) + "');";

                _dbi.ExecuteDBNonQueryRaw(query, true);

                // Makes the new role a member of the licensee's Users_ group role within the same
                // transaction; the identifiers are double-quoted, so PostgreSQL keeps their case
                // as written.
                query = "GRANT \"Users_" + EscapeIdentifier(licensee) + "\" TO \"" + EscapeIdentifier(licensee + "_" + userName.Trim()) +"\"";
                _dbi.ExecuteDBNonQueryRaw(query, true);

                this.EndTransaction();
            }
        }
                
        /// <summary>
        /// ändert ein Passwort des Users
        /// </summary>
        public void ChangeUserPassword(string userName, string password)
        {
            if (DBMSType == DatabaseTypes.PostgreSQL)
            {
                this.BeginTransaction();

                string licensee = ToolLicense.GetLicensee((String)ToolSettingsAccess.GetOption("LicenseKey")).ToUpper();
                
                // Uses the same prefixed, trimmed role name as CreateUser, so the password set
                // here applies to a role created there; the password is trimmed too.
                string query = "ALTER ROLE \"" + EscapeIdentifier(licensee + "_" + userName.Trim()) + "\" WITH ENCRYPTED PASSWORD '" + EscapeLiteral(password.Trim()) + "'";

                _dbi.ExecuteDBNonQueryRaw(query, true);

                this.EndTransaction();
            }
        }

        
        /// <summary>
        /// löscht einen Benutzer 
        /// </summary>
        public bool DeleteUser(string userName)
        {
            if (DBMSType == DatabaseTypes.PostgreSQL)
            {
                bool retVal = false;
                
                this.BeginTransaction();
                // Unlike CreateUser, the name passed to delete_user_log is trimmed but gets no
                // licensee prefix.
                string query = "SELECT delete_user_log('" + EscapeLiteral(userName.Trim()) + "', '" + EscapeLiteral(Application.ProductVersion) + "');";

                DataTable table = _dbi.ExecuteDBQueryRaw(query, true);

                if (table.Rows.Count > 0)
                {
                    // The function's first returned value is taken as success; with no row
                    // returned, or on another database type, the method returns false.
                    retVal = Convert.ToBoolean(table.Rows[0][0]);
                }

                this.EndTransaction();

                return retVal;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes for use inside a single-quoted SQL literal, so it's becomes it''s;
        /// null passes through unchanged.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles double quotes for use inside a double-quoted identifier, so a"b becomes a""b;
        /// null passes through unchanged.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value == null ? value : value.Replace("\"", "\"\"");
        }

        
        public int ClearAllTablesInOldDB(bool transaction)
        {
            // Tables left untouched; their names are compared case-sensitively with those returned
            // by DBGetTableNames.
            ArrayList excludedTables = new ArrayList();

            excludedTables.Add("_Criteria");
            excludedTables.Add("_CriteriaNames");
            excludedTables.Add("_CriteriaTables");
            excludedTables.Add("_ReturnFields");
            excludedTables.Add("_Tables");
            excludedTables.Add("CIELampType");
            excludedTables.Add("CIELightEmittingObjType");
            excludedTables.Add("DataItemType");
            excludedTables.Add("Language");
            excludedTables.Add("LumDistType");
            excludedTables.Add("MountingType");
            excludedTables.Add("ReferencePlane");
            excludedTables.Add("ProductType");
            excludedTables.Add("Shape2D");
            excludedTables.Add("Shape3D");

            int retVal = 0;

            //3 mal durchlaufen, um alle abhängigen Einträge zu löschen
            for (int i = 0; i < 3; i++)
            {
                // The result is reset on each pass, so only the last pass decides it: 1 when every
                // deletion in the third pass succeeds, -1 when any fails, whatever happened in
                // earlier passes.
                retVal = 1;

                ArrayList tables = this.DBGetTableNames(transaction);

                for (int j = 0; j < tables.Count; j++)
                {
                    if (!excludedTables.Contains(tables[j].ToString()))
                    {
                        if (!this.DBClearTable(tables[j].ToString(),transaction))
                        {
                            retVal = -1;
                        }
                    }
                }
            }

            return retVal;
        }

        
        private ArrayList DBGetTableNames(bool transaction)
        {
            // Reads table names from the Access MSysObjects system table; the Type and Flags
            // filters limit which objects are listed.
            string sqlQuery = "SELECT Name FROM MSysObjects WHERE Type=1 AND Flags=0 ORDER BY Name ;";
            DataTable tabList = this.ExecuteDBQuery(sqlQuery, null, transaction);

            ArrayList tables = new ArrayList();
            int rows = tabList.Rows.Count;

            for (int i = 0; i < rows; i++)
            {
                tables.Add(tabList.Rows[i][0]);
            }

            return tables;

        }

        private bool DBClearTable(string TabName, bool transaction)
        {

            try
            {
                // Any exception from the delete is caught and reported as false, so
                // ClearAllTablesInOldDB goes on clearing the remaining tables.
                string sqlQuery = "DELETE * FROM [" + TabName + "] ;";

                this.ExecuteDBNonQuery(sqlQuery, null, transaction);

                return true;
            }
            catch
            {
                return false;
            }
           
        }

        #endregion methods

 
    }
}
