/*
 * Stores and reads accessory combinations for luminaires and lamps, the modification linked to
 * each pairing, and the accessory, modification and modification-combination nodes. A combination
 * is a set of accessory node IDs identified by a SHA-256 hash of its members.
 * SaveAccessoryCombination looks that hash up and writes an AccessoryCombinationData row plus one
 * AccessoryCombinations row per member only when the hash is new. ArticleAccessoryModifications
 * and LampAccessoryModifications pair a luminaire or lamp node and a combination with an optional
 * modification node, and the get, has, update, count and delete methods read or change those rows.
 * Node-based objects are loaded and saved through StructureRepository, FileRepository,
 * LampRepository and SpectrumRepository, which are resolved from Locator on every call.
 */
namespace Structure.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.Text;

    using Dial.Data.OleDatabases;
    using Dial.Security.Cryptography;

    /// <summary>
    /// Every query uses named placeholders written as [Name:], which are bound from an
    /// OleDatabaseCommandParameterCollection. Results come back as a DataTable from ExecuteDBQuery
    /// or as an affected-row count from ExecuteDBNonQuery, both inherited from DataRepository. On
    /// the save paths an ID of -1 means "not yet stored"; on the lookup paths it means "not found".
    /// </summary>
    internal class AccessoryRepository : DataRepository
    {
        /// <summary>
        /// Hands the DBI object to DataRepository, which runs every query issued here.
        /// </summary>
        public AccessoryRepository(DBI.DBI dbi) : base(dbi) { }

        /// <summary>
        /// Replaces the modification node linked to one lamp/combination pair. It returns true only
        /// when exactly one row changed, so false covers both a pair that is absent and a pair
        /// stored more than once. Nothing is inserted for an absent pair;
        /// SaveLampAccessoryCombiModification does that.
        /// </summary>
        public bool UpdateLampModificationLink(int articleNodeId, int combiId, int modificationId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ModificationID", OleDbType.Integer, modificationId));
            param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.Integer, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = "UPDATE LampAccessoryModifications " +
                           "SET ModificationId = [ModificationID:] " +
                           "WHERE LampNodeId=[LampNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";

            return ExecuteDBNonQuery(query, param, transaction) == 1;
        }

        /// <summary>
        /// Replaces the modification node linked to one luminaire/combination pair. It returns true
        /// only when exactly one row changed. An absent pair is not created here;
        /// SaveLuminaireAccessoryCombiModification inserts one.
        /// </summary>
        public bool UpdateLuminaireModificationLink(int articleNodeId, int combiId, int modificationId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ModificationID", OleDbType.Integer, modificationId));
            param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = "UPDATE ArticleAccessoryModifications " +
                           "SET ModificationId = [ModificationID:] " +
                           "WHERE ArticleNodeId=[ArticleNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";

            return ExecuteDBNonQuery(query, param, transaction) == 1;
        }

        /// <summary>
        /// Reads the modification node of a lamp/combination pair from the first matching row. It
        /// returns -1 when there is no table, no row, or a NULL ModificationId, so callers must
        /// test for -1 before treating the result as a node ID.
        /// </summary>
        public int GetModificationNodeIdForLamp(int articleNodeId, int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.Integer, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = "SELECT ModificationId " +
                           "FROM LampAccessoryModifications " +
                           "WHERE LampNodeId=[LampNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                DataRow dataRow = dataTable.Rows[0];
                // A pairing row can exist without a modification, so NULL is checked first;
                // Convert.ToInt32 on DBNull.Value would throw.
                if (dataRow["ModificationId"] != DBNull.Value)
                {
                    return Convert.ToInt32(dataRow["ModificationId"]);
                }
            }

            return -1;
        }

        /// <summary>
        /// Luminaire counterpart of GetModificationNodeIdForLamp. It reads the first matching row
        /// of ArticleAccessoryModifications and returns -1 for no table, no row or a NULL
        /// ModificationId.
        /// </summary>
        public int GetModificationNodeIdForLuminaire(int articleNodeId, int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = "SELECT ModificationId " +
                           "FROM ArticleAccessoryModifications " +
                           "WHERE ArticleNodeId=[ArticleNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                DataRow dataRow = dataTable.Rows[0];
                if (dataRow["ModificationId"] != DBNull.Value)
                {
                    return Convert.ToInt32(dataRow["ModificationId"]);
                }
            }

            return -1;
        }

        /// <summary>
        /// Lists every combination ID paired with one luminaire node, in the order the database
        /// returns them. An unknown node gives an empty list, never null.
        /// </summary>
        public List<int> GetAccessoryCombinationsFromSelectedLuminaire(int articleNodeId, bool transaction)
        {
            List<int> res = new List<int>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId));

            string query = @"SELECT AccessoryCombinationId FROM ArticleAccessoryModifications WHERE ArticleNodeId=[ArticleNodeId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    int combiId = Convert.ToInt32(row["AccessoryCombinationId"]);
                    res.Add(combiId);
                }
            }
            return res;
        }

        /// <summary>
        /// Returns only the combination IDs that every given luminaire has. A single ID delegates
        /// to the single-node overload. Otherwise the first node's IDs seed the result and each
        /// later node removes any ID it lacks. For example, nodes with [1,2,3] and [2,3,4] give
        /// [1,2,3] and then [2,3]. An empty list skips the loop and returns an empty list.
        /// </summary>
        public List<int> GetAccessoryCombinationsFromSelectedLuminaire(List<int> articleNodeIds, bool transaction)
        {
            if (articleNodeIds.Count == 1)
            {
                return this.GetAccessoryCombinationsFromSelectedLuminaire(articleNodeIds[0], transaction);
            }
            else
            {
                List<int> res = new List<int>();
                int count = 0;

                foreach (int articleNodeId in articleNodeIds)
                {
                    List<int> a = new List<int>();
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId));

                    string query = @"SELECT AccessoryCombinationId FROM ArticleAccessoryModifications WHERE ArticleNodeId=[ArticleNodeId:]";

                    DataTable dataTable = ExecuteDBQuery(query, param, transaction);
                    if (dataTable != null)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            int combiId = Convert.ToInt32(row["AccessoryCombinationId"]);
                            a.Add(combiId);
                        }
                    }
                    // The count check tells the seeding pass apart from the later passes; after
                    // the first node, the result can only shrink.
                    if (count > 0)
                    {
                        // Removals are collected first because res is being enumerated; changing a
                        // List<T> inside its own foreach throws InvalidOperationException.
                        List<int> remove = new List<int>();

                        foreach (int e in res)
                        {
                            if (!a.Contains(e))
                            {
                                remove.Add(e);
                            }
                        }

                        // Each Remove call drops one occurrence, and the removal list holds one
                        // entry per occurrence found in res, so duplicated IDs disappear together.
                        foreach (int r in remove)
                        {
                            res.Remove(r);
                        }
                    }
                    else
                    {
                        res.AddRange(a);
                    }
                    count++;

                    // Once the intersection is empty it cannot regain members, so the remaining
                    // nodes are not queried.
                    if (res.Count == 0)
                    {
                        break;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Lists every combination ID paired with one lamp node, in database order. An unknown lamp
        /// gives an empty list.
        /// </summary>
        public List<int> GetAccessoryCombinationsFromSelectedLamp(int lampNodeId, bool transaction)
        {
            List<int> res = new List<int>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.Integer, lampNodeId));

            string query = @"SELECT AccessoryCombinationId FROM LampAccessoryModifications WHERE LampNodeId=[LampNodeId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    int combiId = Convert.ToInt32(row["AccessoryCombinationId"]);
                    res.Add(combiId);
                }
            }
            return res;
        }

        /// <summary>
        /// Lamp counterpart of the luminaire intersection. It returns the combination IDs shared by
        /// every lamp in the list, delegates a single ID, returns an empty list for an empty input,
        /// and stops querying as soon as the shared set is empty.
        /// </summary>
        public List<int> GetAccessoryCombinationsFromSelectedLamp(List<int> lampNodeIds, bool transaction)
        {
            if (lampNodeIds.Count == 1)
            {
                return this.GetAccessoryCombinationsFromSelectedLamp(lampNodeIds[0], transaction);
            }
            else
            {
                List<int> res = new List<int>();
                int count = 0;

                foreach (int lampNodeId in lampNodeIds)
                {
                    List<int> a = new List<int>();
                    OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.Integer, lampNodeId));

                    string query = @"SELECT AccessoryCombinationId FROM LampAccessoryModifications WHERE LampNodeId=[LampNodeId:]";

                    DataTable dataTable = ExecuteDBQuery(query, param, transaction);
                    if (dataTable != null)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            int combiId = Convert.ToInt32(row["AccessoryCombinationId"]);
                            a.Add(combiId);
                        }
                    }
                    // The first lamp seeds the result; every later lamp only narrows it.
                    if (count > 0)
                    {
                        // The IDs to drop are gathered apart from res, because res cannot be
                        // changed while the foreach walks it.
                        List<int> remove = new List<int>();

                        foreach (int e in res)
                        {
                            if (!a.Contains(e))
                            {
                                remove.Add(e);
                            }
                        }

                        foreach (int r in remove)
                        {
                            res.Remove(r);
                        }
                    }
                    else
                    {
                        res.AddRange(a);
                    }
                    count++;

                    // An empty intersection stays empty, so no further lamp needs a query.
                    if (res.Count == 0)
                    {
                        break;
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Builds the identity of a combination. The members are copied so that sorting never
        /// reorders the caller's sequence, and they are sorted only when order does not matter.
        /// Each member is then wrapped as +id+ and the whole string is hashed. For example, [5,3]
        /// without order becomes [3,5] and the string "+3++5+"; with order kept it stays "+5++3+"
        /// and hashes differently. The same IDs in the same effective order always give the same
        /// hash.
        /// </summary>
        public string ComputeAccessoryCombinationHash(IEnumerable<int> accessoryNodeIds, bool accessoryOrderMatters)
        {
            List<int> tempIds = new List<int>(accessoryNodeIds);

            if (!accessoryOrderMatters)
            {
                tempIds.Sort();
            }

            StringBuilder accSB = new StringBuilder();

            // The delimiters keep neighbouring numbers apart: [1,23] gives "+1++23+" while [12,3]
            // gives "+12++3+", so the two strings and their hashes differ.
            foreach (int accNodeId in tempIds)
            {
                accSB.Append("+");
                accSB.Append(accNodeId);
                accSB.Append("+");
            }

            return SHA256Hash.ComputeHash(accSB.ToString());
        }

        /// <summary>
        /// Lists the member accessory node IDs of a combination. The query has no ORDER BY, so the
        /// members come back in whatever order the database returns them; an unknown ID gives an
        /// empty list.
        /// </summary>
        public List<int> GetAccessoriesFromCombination(int combiId, bool transaction)
        {
            List<int> res = new List<int>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("Id", OleDbType.Integer, combiId));

            string query = @"SELECT AccessoryNodeId FROM AccessoryCombinations WHERE ID=[Id:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    int nodeId = Convert.ToInt32(row["AccessoryNodeId"]);
                    res.Add(nodeId);
                }
            }
            return res;
        }

        /// <summary>
        /// Passes 0 as the node subtype, the subtype used here for luminaire accessories.
        /// </summary>
        public List<int> GetLuminaireAccessoriesByType(StructureEnums.AccessoryType accessoryType, bool transaction)
        {
            return this.GetAccessoriesByType(accessoryType, 0, transaction);
        }

        /// <summary>
        /// Passes 2 as the node subtype, the subtype used here for lamp accessories.
        /// </summary>
        public List<int> GetLampAccessoriesByType(StructureEnums.AccessoryType accessoryType, bool transaction)
        {
            return this.GetAccessoriesByType(accessoryType, 2, transaction);
        }

        /// <summary>
        /// Finds nodes of type 28 with the given subtype that link to an Information row of type 37
        /// whose NumericContent equals the accessory type's integer value. The query has no
        /// DISTINCT, so a node linked to several matching Information rows is listed once per row.
        /// </summary>
        private List<int> GetAccessoriesByType(StructureEnums.AccessoryType accessoryType, int productType, bool transaction)
        {
            List<int> res = new List<int>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ProductType", OleDbType.Integer, productType));
            param.Add(new OleDatabaseCommandParameter("AccessoryType", OleDbType.Integer, (int)accessoryType));

            string query = @"SELECT Node.ID
                                      FROM Node INNER JOIN (Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID) ON Node.ID = InformationLink.ParentID
                                      WHERE Node.NodeTypeID=28 AND Node.NodeSubTypeID=[ProductType:] AND Information.NumericContent=[AccessoryType:] AND Information.InformationTypeID=37";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    int nodeId = Convert.ToInt32(row["ID"]);
                    res.Add(nodeId);
                }
            }
            return res;
        }

        /// <summary>
        /// Looks a combination up by its hash. The first row wins, and -1 means no combination with
        /// that hash is stored, which tells SaveAccessoryCombination to create one.
        /// </summary>
        public int GetAccessoryCombination(string hash, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("HashValue", OleDbType.VarWChar, hash));

            string query = @"SELECT ID FROM AccessoryCombinationData WHERE HashValue=[HashValue:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value)
            {
                return Convert.ToInt32(dataTable.Rows[0][0]);
            }
            return -1;
        }

        /// <summary>
        /// Gives the total uses of a combination: luminaire pairing rows plus template nodes whose
        /// content mentions it. For example, 2 pairing rows and 1 template give 3. The template
        /// part is the same count the lamp variant adds.
        /// </summary>
        public int GetLuminaireAccessoryCombinationUseCount(int combiId, bool transaction)
        {
            int a = this.GetLuminaireAccessoryCombinationUseInArticleCount(combiId, transaction);
            int b = this.GetAccessoryCombinationUseInTemplateCount(combiId, transaction);
            return a + b;
        }

        /// <summary>
        /// Gives lamp pairing rows plus template mentions for a combination. The template count is
        /// shared with the luminaire variant.
        /// </summary>
        public int GetLampAccessoryCombinationUseCount(int combiId, bool transaction)
        {
            int a = this.GetLampAccessoryCombinationUseInArticleCount(combiId, transaction);
            int b = this.GetAccessoryCombinationUseInTemplateCount(combiId, transaction);
            return a + b;
        }

        /// <summary>
        /// Counts lamp pairing rows that use the combination, returning 0 when the result is
        /// missing or NULL.
        /// </summary>
        private int GetLampAccessoryCombinationUseInArticleCount(int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = @"SELECT COUNT(LampNodeId) FROM LampAccessoryModifications WHERE AccessoryCombinationId=[AccessoryCombinationId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value)
            {
                return Convert.ToInt32(dataTable.Rows[0][0]);
            }
            return 0;
        }

        /// <summary>
        /// Counts luminaire pairing rows that use the combination, returning 0 when the result is
        /// missing or NULL.
        /// </summary>
        private int GetLuminaireAccessoryCombinationUseInArticleCount(int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = @"SELECT COUNT(ArticleNodeId) FROM ArticleAccessoryModifications WHERE AccessoryCombinationId=[AccessoryCombinationId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value)
            {
                return Convert.ToInt32(dataTable.Rows[0][0]);
            }
            return 0;
        }

        /// <summary>
        /// Counts nodes of type 21 and subtype 48 that are linked to a user-independent Information
        /// row of type 41 whose Content contains the combination ID followed by '#'. The ID is
        /// inserted into the LIKE pattern by string Replace, so the query is sent with a null
        /// parameter collection. For ID 7 the pattern becomes %7#%. The using block disposes the
        /// DataTable after the count is read.
        /// </summary>
        private int GetAccessoryCombinationUseInTemplateCount(int combiId, bool transaction)
        {
            string query = @"SELECT Count(Node.ID) AS AnzahlvonID FROM Node INNER JOIN (Information INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID) ON Node.ID = InformationLink.ParentID WHERE (((Node.NodeTypeID)=21) AND ((Node.NodeSubTypeID)=48) AND ((Information.DialDefined)=1) AND ((Information.InformationTypeID)=41) AND ((Information.[Content]) LIKE ""%[ContentToFind:]%"");".Replace("[ContentToFind:]", combiId + "#");

            using (DataTable dataTable = ExecuteDBQuery(query, null, transaction))
            {
                if (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value)
                {
                    return Convert.ToInt32(dataTable.Rows[0][0]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns true only when at least one pairing row exists for the luminaire and
        /// combination. A missing or NULL count reads as false.
        /// </summary>
        public bool HasLuminaireAccessoryCombination(int articleNodeId, int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = @"SELECT COUNT(ArticleNodeId) FROM ArticleAccessoryModifications WHERE ArticleNodeId=[ArticleNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            return (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value && Convert.ToInt32(dataTable.Rows[0][0]) > 0);
        }

        /// <summary>
        /// Lamp counterpart: returns true only when the lamp/combination pair has at least one row
        /// in LampAccessoryModifications.
        /// </summary>
        public bool HasLampAccessoryCombination(int articleNodeId, int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.Integer, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = @"SELECT COUNT(LampNodeId) FROM LampAccessoryModifications WHERE LampNodeId=[LampNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";

            DataTable dataTable = ExecuteDBQuery(query, param, transaction);
            return (dataTable != null && dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value && Convert.ToInt32(dataTable.Rows[0][0]) > 0);
        }

        /// <summary>
        /// Returns the ID of the combination that holds these accessories, creating it when its
        /// hash is unknown. A new ID comes from StructureRepository.GetNextFreeId for
        /// AccessoryCombinations. When order does not matter, [5,3] and [3,5] resolve to the same
        /// ID, and OrderNo keeps whichever order the first save used.
        /// </summary>
        public int SaveAccessoryCombination(List<int> accessoryIds, bool accessoryOrderMatters, bool transaction)
        {
            string hash = this.ComputeAccessoryCombinationHash(accessoryIds, accessoryOrderMatters);
            int combiId = this.GetAccessoryCombination(hash, transaction);
            if (combiId == -1)
            {
                // Save new Combination
                combiId = Locator.Resolve<StructureRepository>().GetNextFreeId("AccessoryCombinations", transaction);
                string query = "INSERT INTO AccessoryCombinationData (ID, HashValue) VALUES ([ID:], [HashValue:])";
                OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                param.Add(new OleDatabaseCommandParameter("ID", OleDbType.Integer, combiId));
                param.Add(new OleDatabaseCommandParameter("HashValue", OleDbType.VarWChar, hash));
                // AccessoryCombinationData holds one row per combination with its hash, while
                // AccessoryCombinations below holds one row per member under the same ID.
                ExecuteDBNonQuery(query, param, transaction);
                query = "INSERT INTO AccessoryCombinations (ID, AccessoryNodeId, OrderNo) VALUES ([CombinationId:], [AccessoryNodeId:], [OrderNo:])";
                // OrderNo follows the list as passed, 0, 1, 2 and so on, even when the hash was
                // built from the sorted copy.
                int count = 0;
                foreach (var accId in accessoryIds)
                {
                    // Each member insert gets a fresh parameter collection, since each one binds
                    // its own accessory and position.
                    param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                    param.Add(new OleDatabaseCommandParameter("CombinationId", OleDbType.Integer, combiId));
                    param.Add(new OleDatabaseCommandParameter("AccessoryNodeId", OleDbType.Integer, accId));
                    param.Add(new OleDatabaseCommandParameter("OrderNo", OleDbType.Integer, count));
                    ExecuteDBNonQuery(query, param, transaction);
                    count++;
                }
            }

            return combiId;
        }

        /// <summary>
        /// Inserts a pairing row linking a luminaire, a combination and a modification node, and
        /// returns true only when one row was inserted. No existing pair is looked for first;
        /// UpdateLuminaireModificationLink changes the modification of a stored pair.
        /// </summary>
        public bool SaveLuminaireAccessoryCombiModification(int articleNodeId, int combiId, int modificationId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.VarWChar, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));
            param.Add(new OleDatabaseCommandParameter("ModificationId", OleDbType.Integer, modificationId));

            string query = "INSERT INTO ArticleAccessoryModifications " +
                           "(ArticleNodeId, AccessoryCombinationId, ModificationId) VALUES " +
                           "([ArticleNodeId:], [AccessoryCombinationId:], [ModificationId:])";

            return ExecuteDBNonQuery(query, param, transaction) == 1;
        }

        /// <summary>
        /// Inserts a luminaire pairing without a modification. ModificationId is omitted, so it
        /// takes the column's default, and GetModificationNodeIdForLuminaire returns -1 when that
        /// default is NULL.
        /// </summary>
        public bool SaveLuminaireAccessoryCombiModification(int articleNodeId, int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.VarWChar, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = "INSERT INTO ArticleAccessoryModifications " +
                           "(ArticleNodeId, AccessoryCombinationId) VALUES " +
                           "([ArticleNodeId:], [AccessoryCombinationId:])";

            return ExecuteDBNonQuery(query, param, transaction) == 1;
        }

        /// <summary>
        /// Inserts a pairing row linking a lamp, a combination and a modification node. It returns
        /// true only when exactly one row was inserted.
        /// </summary>
        public bool SaveLampAccessoryCombiModification(int lampNodeId, int combiId, int modificationId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.VarWChar, lampNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));
            param.Add(new OleDatabaseCommandParameter("ModificationId", OleDbType.Integer, modificationId));

            string query = "INSERT INTO LampAccessoryModifications " +
                           "(LampNodeId, AccessoryCombinationId, ModificationId) VALUES " +
                           "([LampNodeId:], [AccessoryCombinationId:], [ModificationId:])";

            return ExecuteDBNonQuery(query, param, transaction) == 1;
        }

        /// <summary>
        /// Inserts a lamp pairing without a modification, leaving ModificationId to the column's
        /// default.
        /// </summary>
        public bool SaveLampAccessoryCombiModification(int lampNodeId, int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.VarWChar, lampNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = "INSERT INTO LampAccessoryModifications " +
                           "(LampNodeId, AccessoryCombinationId) VALUES " +
                           "([LampNodeId:], [AccessoryCombinationId:])";

            return ExecuteDBNonQuery(query, param, transaction) == 1;
        }

        /// <summary>
        /// Assembles a Modification from its node: the language-dependent and plain information
        /// lists, the files from FileRepository's cached list, and the node subtype. Only subtype 2
        /// loads LampData through LampRepository, so any other subtype leaves LampData as the
        /// Modification type initialises it.
        /// </summary>
        public Modification GetModification(int nodeId, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();
            LampRepository lampRep = Locator.Resolve<LampRepository>();

            Modification res = new Modification()
            {
                ID = nodeId,
                LangDepInfos = structureRep.GetLanguageDependentInformationList(nodeId, 0, transaction),
                Infos = structureRep.GetInformationList(nodeId, transaction),
                Files = fileRep.GetFileListUsingCache(nodeId, transaction),
            };

            res.NodeSubType = structureRep.GetNodeSubTypeId(nodeId, transaction);

            if (res.NodeSubType == 2)
            {
                //Lamp modification
                res.LampData = lampRep.GetLampData(nodeId, transaction);
            }

            return res;
        }

        /// <summary>
        /// Removes a modification or modification combination from the structure. The links of
        /// every type-30 subnode are removed, then the node's own links, and CleanUpDatabase runs
        /// once after all links are gone. The delete-pairing methods call this when
        /// deleteModifications is set.
        /// </summary>
        public void DeleteModification(int nodeId, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();

            List<Node> nodeList = structureRep.GetSubNodes(nodeId, 30, transaction);
            foreach (Node n in nodeList)
            {
                structureRep.DeleteNodeLinks(n.Id, transaction);
            }
            structureRep.DeleteNodeLinks(nodeId, transaction);

            structureRep.CleanUpDatabase(transaction);
        }

        /// <summary>
        /// Removes the accessory node's links and then runs CleanUpDatabase. Combination and
        /// pairing rows that name the accessory are not touched here.
        /// </summary>
        public void DeleteAccessory(int nodeId, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();

            structureRep.DeleteNodeLinks(nodeId, transaction);

            structureRep.CleanUpDatabase(transaction);
        }

        /// <summary>
        /// Builds a ModificationCombi from a node and its type-30 subnodes. Each subnode is loaded
        /// in full through GetModification, so each may carry its own LampData. Items are added
        /// straight to Modifications, so this relies on the ModificationCombi constructor creating
        /// that list.
        /// </summary>
        public ModificationCombi GetModificationCombi(int nodeId, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();

            ModificationCombi res = new ModificationCombi();
            res.ID = nodeId;
            List<Node> nodeList = structureRep.GetSubNodes(nodeId, 30, transaction);
            foreach (Node n in nodeList)
            {
                res.Modifications.Add(this.GetModification(n.Id, transaction));
            }

            res.LangDepInfos = structureRep.GetLanguageDependentInformationList(nodeId, 0, transaction);
            res.Infos = structureRep.GetInformationList(nodeId, transaction);
            res.Files = fileRep.GetFileListUsingCache(nodeId, transaction);

            return res;
        }

        /// <summary>
        /// Writes a modification combination as a node of type 29 and returns its ID. With ID -1 a
        /// node is created, and its ID is written back onto modCombi before the info and file
        /// saves, which receive modCombi. In both branches the combination is linked under node 3.
        /// A Modification with LinkOnly set is linked by its existing ID; every other one is saved
        /// through SaveModification first and linked by the ID that returns.
        /// </summary>
        public int SaveModificationCombi(ModificationCombi modCombi, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();
            if (modCombi.ID == -1)
            {
                //New ModCombi
                int id = structureRep.CreateNewNode(29, modCombi.NodeSubType, string.Empty, transaction);
                modCombi.ID = id;
                structureRep.SaveLangDepInfoList(modCombi, transaction);
                structureRep.SaveInformationList(modCombi, transaction);
                fileRep.SaveFileList(modCombi.ID, modCombi.Files, transaction);

                structureRep.CreateLinkIfNotExists(3, StructureEnums.TableNames.Node, modCombi.ID, StructureEnums.TableNames.Node);

                foreach (Modification mod in modCombi.Modifications)
                {
                    int modId = mod.ID;
                    if (!mod.LinkOnly)
                    {
                        modId = this.SaveModification(mod, transaction);
                    }

                    structureRep.CreateLinkIfNotExists(modCombi.ID, StructureEnums.TableNames.Node, modId, StructureEnums.TableNames.Node);
                }

                return modCombi.ID;
            }
            else
            {
                //Overwrite ModCombi
                List<Node> nodeList = structureRep.GetSubNodes(modCombi.ID, 30, transaction);
                foreach (Node n in nodeList)
                {
                    structureRep.DeleteNodeLinks(n.Id, transaction);
                }

                // The links to type-30 children and all info and language-dependent links are
                // removed before SaveLangDepInfoList and SaveInformationList rewrite them from
                // modCombi.
                structureRep.DeleteNodeLinkByChildNodeType(modCombi.ID, 30, transaction);
                structureRep.DeleteAllInfoLinks(modCombi.ID, transaction);
                structureRep.DeleteAllLangDepInfoLinks(modCombi.ID, transaction);
                structureRep.SaveLangDepInfoList(modCombi, transaction);
                structureRep.SaveInformationList(modCombi, transaction);

                fileRep.SaveFileList(modCombi.ID, modCombi.Files, transaction);

                structureRep.CreateLinkIfNotExists(3, StructureEnums.TableNames.Node, modCombi.ID, StructureEnums.TableNames.Node);

                foreach (Modification mod in modCombi.Modifications)
                {
                    int modId = mod.ID;
                    if (!mod.LinkOnly)
                    {
                        modId = this.SaveModification(mod, transaction);
                    }

                    structureRep.CreateLinkIfNotExists(modCombi.ID, StructureEnums.TableNames.Node, modId, StructureEnums.TableNames.Node);
                }

                // Only the overwrite branch runs CleanUpDatabase, after the old links have been
                // replaced.
                structureRep.CleanUpDatabase(transaction);

                return modCombi.ID;
            }
        }

        /// <summary>
        /// Saves one modification as a node of type 30 and returns its ID, which is also written
        /// back to mod.ID. With ID -1 a new node is created. Any other ID has its information and
        /// language-dependent links dropped and rewritten from mod. In both cases the node is
        /// linked under node 3.
        /// </summary>
        public int SaveModification(Modification mod, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();
            LampRepository lampRep = Locator.Resolve<LampRepository>();

            if (mod.ID == -1)
            {
                //New Modification
                mod.ID = structureRep.CreateNewNode(30, mod.NodeSubType, string.Empty, transaction);
                structureRep.SaveLangDepInfoList(mod, transaction);
                structureRep.SaveInformationList(mod, transaction);
                fileRep.SaveFileList(mod.ID, mod.Files, transaction);
            }
            else
            {
                //Overwrite Modification
                structureRep.DeleteAllInfoLinks(mod.ID, transaction);
                structureRep.DeleteAllLangDepInfoLinks(mod.ID, transaction);
                structureRep.SaveLangDepInfoList(mod, transaction);
                structureRep.SaveInformationList(mod, transaction);
                fileRep.SaveFileList(mod.ID, mod.Files, transaction);
            }

            structureRep.CreateLinkIfNotExists(3, StructureEnums.TableNames.Node, mod.ID, StructureEnums.TableNames.Node);

            // LampData with a negative ID is stored under a fresh LampData ID and linked to the
            // node. A non-negative ID is updated in place, so no new link is made for it.
            if (mod.LampData != null)
            {
                if (mod.LampData.ID < 0)
                {
                    // The ID is set on LampData before SaveLampData, so the stored row and the
                    // link made next share the same ID.
                    int lampDataId = structureRep.GetNextFreeId("LampData", transaction);
                    mod.LampData.ID = lampDataId;
                    lampRep.SaveLampData(mod.LampData);
                    structureRep.CreateLink(mod.ID, StructureEnums.TableNames.Node, mod.LampData.ID, StructureEnums.TableNames.LampData);
                }
                else
                {
                    lampRep.UpdateLampData(mod.LampData);
                }
            }

            return mod.ID;
        }

        /// <summary>
        /// Reads an accessory node together with its node type and subtype, spectrum reference,
        /// info lists and files, each from the repository that owns it. Nothing here checks that
        /// the node really is an accessory.
        /// </summary>
        public Accessory GetAccessory(int nodeId, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();
            SpectrumRepository spectrumRep = Locator.Resolve<SpectrumRepository>();

            Accessory res = new Accessory()
            {
                ID = nodeId,
                NodeType = structureRep.GetNodeTypeId(nodeId, transaction),
                NodeSubType = structureRep.GetNodeSubTypeId(nodeId, transaction),
                SpectrumRef = spectrumRep.GetSpectrumByNodeId(nodeId, transaction),
                LangDepInfos = structureRep.GetLanguageDependentInformationList(nodeId, 0, transaction),
                Infos = structureRep.GetInformationList(nodeId, transaction),
                Files = fileRep.GetFileListUsingCache(nodeId, transaction),
            };

            return res;
        }

        /// <summary>
        /// Saves an accessory node and returns its ID. With ID -1 a node of ObjectTypes.Accessory
        /// is created, its infos and files are written, it is linked under node 3, and a
        /// creation-date Information row is added. Otherwise the info links, language-dependent
        /// links and type-10 child links are dropped and rewritten, and no creation date is added.
        /// Both branches handle SpectrumRef in the same way.
        /// </summary>
        public int SaveAccessory(Accessory accessory, bool transaction)
        {
            StructureRepository structureRep = Locator.Resolve<StructureRepository>();
            FileRepository fileRep = Locator.Resolve<FileRepository>();
            SpectrumRepository spectrumRep = Locator.Resolve<SpectrumRepository>();

            if (accessory.ID == -1)
            {
                //New Accessory
                int id = structureRep.CreateNewNode((int)StructureEnums.ObjectTypes.Accessory, accessory.NodeSubType, string.Empty, transaction);
                accessory.ID = id;
                structureRep.SaveLangDepInfoList(accessory, transaction);
                structureRep.SaveInformationList(accessory, transaction);
                fileRep.SaveFileList(accessory.ID, accessory.Files, transaction);

                structureRep.CreateLinkIfNotExists(3, StructureEnums.TableNames.Node, accessory.ID, StructureEnums.TableNames.Node);

                // Spectrum
                if (accessory.SpectrumRef != null)
                {
                    DBAEventArgs dbaEventsArgs;

                    // A spectrum is stored only when GetSpectrum reports ID -1 (not in the
                    // database), the reference has a real ID, and it is a type 1 spectrum with a
                    // label and content. A failed save throws ReferenceNotFoundException, which
                    // aborts before the link below. A successful save is reported through
                    // OnOperationDebug with message code 1.
                    if (spectrumRep.GetSpectrum(accessory.SpectrumRef.ID, transaction).ID == -1 && accessory.SpectrumRef.ID != -1
                        && !string.IsNullOrEmpty(accessory.SpectrumRef.Label) && accessory.SpectrumRef.Type == 1 && !string.IsNullOrEmpty(accessory.SpectrumRef.Content))
                    {
                        if (!spectrumRep.SaveSpectrum(accessory.SpectrumRef, transaction))
                        {
                            throw new ReferenceNotFoundException("Spectrum could not be saved.");
                        }

                        dbaEventsArgs = new DBAEventArgs
                        {
                            MessageCode = 1,
                            Message = "Spectrum saved during accessory creation!",
                            MethodeName = "SaveAccessory"
                        };

                        OnOperationDebug(dbaEventsArgs);
                    }

                    // The node is linked to the referenced spectrum ID whether or not the check
                    // above stored it.
                    structureRep.CreateLinkIfNotExists(accessory.ID, StructureEnums.TableNames.Node, accessory.SpectrumRef.ID, StructureEnums.TableNames.Spectrum);
                }

                try
                {
                    // The date is written as invariant-culture text so it reads back the same on
                    // any machine culture. The link to the node is made only when SaveInformation
                    // reports success.
                    int newID = structureRep.GetNextFreeId(((StructureEnums.TableNames.Information).ToString()), true);
                    bool SaveInfo = structureRep.SaveInformation(new Information
                    {
                        Content = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        DialDefined = 1,
                        ID = newID,
                        InformationTypeID = 52  // 52 = Created
                    });

                    if (SaveInfo)
                    { // Link Node with Information
                        structureRep.CreateLink(accessory.ID, StructureEnums.TableNames.Node, newID, StructureEnums.TableNames.Information);
                    }
                }
                catch
                {
                    // Creation date of accessories is nice to have.
                }

                return accessory.ID;
            }
            else
            {
                //Overwrite Accessory
                structureRep.DeleteAllInfoLinks(accessory.ID, transaction);
                structureRep.DeleteAllLangDepInfoLinks(accessory.ID, transaction);
                // Child links of type 10 are removed together with the info links before anything
                // is rewritten.
                structureRep.DeleteLinkByChildType(accessory.ID, 10, transaction);

                structureRep.SaveLangDepInfoList(accessory, transaction);
                structureRep.SaveInformationList(accessory, transaction);

                fileRep.SaveFileList(accessory.ID, accessory.Files, transaction);

                structureRep.CreateLinkIfNotExists(3, StructureEnums.TableNames.Node, accessory.ID, StructureEnums.TableNames.Node);

                // Spectrum
                if (accessory.SpectrumRef != null)
                {
                    DBAEventArgs dbaEventsArgs;

                    // Same spectrum rule as for a new accessory: an unknown, complete type 1
                    // spectrum is stored first, and a failed store throws before the node is
                    // linked.
                    if (spectrumRep.GetSpectrum(accessory.SpectrumRef.ID, transaction).ID == -1 && accessory.SpectrumRef.ID != -1
                        && !string.IsNullOrEmpty(accessory.SpectrumRef.Label) && accessory.SpectrumRef.Type == 1 && !string.IsNullOrEmpty(accessory.SpectrumRef.Content))
                    {
                        if (!spectrumRep.SaveSpectrum(accessory.SpectrumRef, transaction))
                        {
                            throw new ReferenceNotFoundException("Spectrum could not be saved.");
                        }

                        dbaEventsArgs = new DBAEventArgs
                        {
                            MessageCode = 1,
                            Message = "Spectrum saved during accessory creation!",
                            MethodeName = "SaveAccessory"
                        };

                        OnOperationDebug(dbaEventsArgs);
                    }

                    structureRep.CreateLinkIfNotExists(accessory.ID, StructureEnums.TableNames.Node, accessory.SpectrumRef.ID, StructureEnums.TableNames.Spectrum);
                }

                return accessory.ID;
            }
        }

        /// <summary>
        /// Counts the luminaire and lamp pairing rows whose combination contains the accessory, and
        /// adds the two counts; for example, 3 luminaire rows and 2 lamp rows give 5. The inner
        /// join to Node counts only rows whose article or lamp node exists in Node. One parameter
        /// collection serves both queries, since each binds only AccessoryNodeId.
        /// </summary>
        public int GetUsedCountOfAccessory(int accessoryNodeId, bool transaction)
        {
            int res = 0;
            int tempres = 0;

            string query = "SELECT COUNT(c.ID) AS Used FROM ((AccessoryCombinations as c INNER JOIN ArticleAccessoryModifications AS m " +
                   "   ON c.ID = m.AccessoryCombinationId) INNER JOIN Node AS n " +
                   "   ON n.ID = m.ArticleNodeId) WHERE c.AccessoryNodeId = [AccessoryNodeId:]";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("AccessoryNodeId", OleDbType.Integer, accessoryNodeId));

            DataTable dt = this.ExecuteDBQuery(query, param, transaction);
            if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
            {
                res = Convert.ToInt32(dt.Rows[0][0]);
            }

            query = "SELECT COUNT(c.ID) AS Used FROM ((AccessoryCombinations as c INNER JOIN LampAccessoryModifications AS m " +
                    "   ON c.ID = m.AccessoryCombinationId) INNER JOIN Node AS n " +
                    "   ON n.ID = m.LampNodeId) WHERE c.AccessoryNodeId = [AccessoryNodeId:]";

            dt = this.ExecuteDBQuery(query, param, transaction);
            if (dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
            {
                tempres = Convert.ToInt32(dt.Rows[0][0]);
            }

            return tempres + res;
        }

        /// <summary>
        /// Lists the luminaire nodes paired with any combination that contains the accessory. The
        /// query has no DISTINCT, so a luminaire appears once per matching pairing row; two of its
        /// combinations that include the accessory list it twice.
        /// </summary>
        public List<int> GetArticlesToAccessory(int accessoryNodeId, bool transaction)
        {
            List<int> res = new List<int>();

            string query = @"SELECT ArticleNodeId FROM ArticleAccessoryModifications WHERE AccessoryCombinationId IN (
                                        SELECT ID FROM AccessoryCombinations WHERE AccessoryNodeId = [AccessoryNodeId:])";

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("AccessoryNodeId", OleDbType.Integer, accessoryNodeId));

            DataTable dt = this.ExecuteDBQuery(query, param, transaction);

            foreach (DataRow row in dt.Rows)
            {
                res.Add(Convert.ToInt32(row[0]));
            }

            return res;
        }

        /// <summary>
        /// Lists the accessory nodes of type 28 with the given subtype as ID, Name, Number and Ean
        /// columns in the given language, then drops those marked deleted. Name and number come
        /// from language-dependent info types 0 and 1 through inner joins, so a node missing either
        /// is left out. Ean is info type 31, joined with a left join, and may be NULL.
        /// </summary>
        private DataTable GetAccessoryListBySubType(int langID, int nodeSubType, bool transaction)
        {
            // Node
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("NodeType", OleDbType.Integer, 28));
            param.Add(new OleDatabaseCommandParameter("NodeSubType", OleDbType.Integer, nodeSubType));
            param.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID));
            // LangID is added twice, once for each [LangID:] placeholder in the query.
            param.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID));

            var node = this.ExecuteDBQuery(
                @"
                SELECT node.ID AS ID,
                    name.Content AS Name, num.Content as [Number], ean.Content AS Ean
    
                FROM ((((
                    SELECT *
                    FROM Node
                    WHERE NodeTypeID = [nodeType:] AND NodeSubTypeID = [nodeSubType:]) as node

                INNER JOIN (
                    SELECT link.ParentID AS ID, info.Content
                    FROM (LanguageDependentInfoLink AS link
                    INNER JOIN LanguageDependentInfo AS info ON
                        link.ChildID = info.ID)
                    WHERE info.DialDefined = 1 
                        AND info.LanguageDependentInfoTypeID = 0 
                        AND info.LanguageID = [LangID:]) as name ON
                    name.ID = node.ID)

                INNER JOIN (
                    SELECT link.ParentID AS ID, info.Content
                    FROM (LanguageDependentInfoLink AS link
                    INNER JOIN LanguageDependentInfo AS info ON
                        link.ChildID = info.ID)
                    WHERE info.DialDefined = 1 
                        AND info.LanguageDependentInfoTypeID = 1 
                        AND info.LanguageID = [LangID:]) as num on
                    num.ID = node.ID)

                LEFT JOIN (
                    SELECT link.ParentID AS ID, info.Content
                    FROM (InformationLink AS link
                    INNER JOIN Information AS info ON
                        link.ChildID = info.ID)
                    WHERE info.DialDefined = 1 
                        AND info.InformationTypeID = 31) as ean on
                    ean.ID = node.ID)", param, transaction);

            // Deleted Status
            param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            // A node linked to an Information row of type 8 whose Content is the text "0" is
            // treated as deleted.
            param.Add(new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, 8));
            param.Add(new OleDatabaseCommandParameter("StatusDeleted", OleDbType.VarWChar, Convert.ToString(0)));

            var deletedNodes = this.ExecuteDBQuery("SELECT InformationLink.ParentID AS ID\r\n" +
                                                   "            FROM (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID\r\n" +
                                                   "            WHERE (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoType:]) AND ((Information.Content)=[StatusDeleted:]))", param, transaction);

            // Rows are collected first and removed afterwards, because removing from node.Rows
            // inside the foreach would break the enumeration. The match is a nested loop, one pass
            // over deletedNodes for each accessory row.
            List<DataRow> dropList = new List<DataRow>();

            // Remove deleted
            foreach (DataRow dr in node.Rows)
            {
                foreach (DataRow drD in deletedNodes.Rows)
                {
                    if (Convert.ToInt32(dr["ID"]) == Convert.ToInt32(drD["ID"]))
                    {
                        dropList.Add(dr);
                        break;
                    }
                }
            }

            // Real remove
            foreach (DataRow dr in dropList)
            {
                node.Rows.Remove(dr);
            }

            return node;
        }

        /// <summary>
        /// Lists the luminaire accessories, subtype 0, excluding deleted ones.
        /// </summary>
        public DataTable GetAccessoryList(int langID, bool transaction)
        {
            return this.GetAccessoryListBySubType(langID, 0, transaction);
        }

        /// <summary>
        /// Lists the lamp accessories, subtype 2, excluding deleted ones.
        /// </summary>
        public DataTable GetLampAccessoryList(int langID, bool transaction)
        {
            return this.GetAccessoryListBySubType(langID, 2, transaction);
        }

        /// <summary>
        /// Removes one luminaire/combination pairing. With deleteModifications set, the linked
        /// modification is read first, while the pairing row still exists, and removed through
        /// DeleteModification when its node type is 30 or 29. The pairing row is then deleted. With
        /// deleteCombination set the combination also goes, and no check is made whether other
        /// luminaires, lamps or templates still use it; GetLuminaireAccessoryCombinationUseCount
        /// gives that count.
        /// </summary>
        public void DeleteLuminaireAccessoryCombination(int articleNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction)
        {
            string query;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("ArticleNodeId", OleDbType.Integer, articleNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            if (deleteModifications)
            {
                query = "SELECT ModificationId FROM ArticleAccessoryModifications WHERE ArticleNodeId =[ArticleNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";
                DataTable dataTable = this.ExecuteDBQuery(query, param, transaction);

                if (dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value)
                {
                    int modificationId = Convert.ToInt32(dataTable.Rows[0][0]);
                    int parent = Locator.Resolve<StructureRepository>().GetNodeTypeId(modificationId, transaction);
                    int child = Locator.Resolve<StructureRepository>().GetNodeTypeId(modificationId, transaction);

                    if (parent == 30 || child == 29)
                    {
                        this.DeleteModification(modificationId, transaction);
                    }
                }
            }

            // The pairing row is deleted only after its ModificationId has been read, since the
            // delete removes the only place that ID is stored.
            query = "DELETE FROM ArticleAccessoryModifications WHERE ArticleNodeId =[ArticleNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";
            this.ExecuteDBNonQuery(query, param, transaction);

            if (deleteCombination)
            {
                this.DeleteAccessoryCombination(combiId, transaction);
            }
        }

        /// <summary>
        /// Lamp counterpart of DeleteLuminaireAccessoryCombination. It reads and optionally removes
        /// the modification first, then deletes the pairing row, then optionally deletes the
        /// combination without checking its remaining uses.
        /// </summary>
        public void DeleteLampAccessoryCombination(int lampNodeId, int combiId, bool deleteCombination, bool deleteModifications, bool transaction)
        {
            string query;

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("LampNodeId", OleDbType.Integer, lampNodeId));
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            if (deleteModifications)
            {
                query = "SELECT ModificationId FROM LampAccessoryModifications WHERE LampNodeId =[LampNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";
                DataTable dataTable = this.ExecuteDBQuery(query, param, transaction);

                if (dataTable.Rows.Count > 0 && dataTable.Rows[0][0] != DBNull.Value)
                {
                    int modificationId = Convert.ToInt32(dataTable.Rows[0][0]);
                    int parent = Locator.Resolve<StructureRepository>().GetNodeTypeId(modificationId, transaction);
                    int child = Locator.Resolve<StructureRepository>().GetNodeTypeId(modificationId, transaction);

                    if (parent == 30 || child == 29)
                    {
                        this.DeleteModification(modificationId, transaction);
                    }
                }
            }

            // The same parameter collection binds the delete, because it uses the same
            // placeholders as the select above.
            query = "DELETE FROM LampAccessoryModifications WHERE LampNodeId =[LampNodeId:] AND AccessoryCombinationId=[AccessoryCombinationId:]";
            this.ExecuteDBNonQuery(query, param, transaction);

            if (deleteCombination)
            {
                this.DeleteAccessoryCombination(combiId, transaction);
            }
        }

        /// <summary>
        /// Deletes a combination's member rows and its hash row, both keyed by the same ID. Pairing
        /// rows that still name the ID are not touched. A later SaveAccessoryCombination with the
        /// same members finds no hash and creates a new ID.
        /// </summary>
        public void DeleteAccessoryCombination(int combiId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("AccessoryCombinationId", OleDbType.Integer, combiId));

            string query = "DELETE FROM AccessoryCombinations WHERE ID =[AccessoryCombinationId:]";
            this.ExecuteDBNonQuery(query, param, transaction);

            query = "DELETE FROM AccessoryCombinationData WHERE ID =[AccessoryCombinationId:]";
            this.ExecuteDBNonQuery(query, param, transaction);
        }

        /// <summary>
        /// Lists the luminaire articles, node type 0 and subtype 0, that have at least one
        /// accessory pairing. Each row gives the language 0 name and number, the Article
        /// InternalIdentifier and the status, ordered by InternalIdentifier. Rows whose status
        /// contains every bit of articleStatus are then dropped. For example, with articleStatus 2
        /// a status of 6 is removed (6 &amp; 2 = 2) and a status of 5 is kept (5 &amp; 2 = 0). A
        /// NULL status is kept.
        /// </summary>
        public DataTable GetLuminaireWithAccessoryTableWithoutStatusOrderBy(StructureEnums.ArticleStatus articleStatus, string orderByField, bool transaction)
        {
            string query = @"
                SELECT articleNode.ID AS ArticleNodeID, idf.InternalIdentifier, 
                    name.Content, num.Content as ArticleNumber,
                    ast.ArticleStatusID

                FROM (((((
                    SELECT DISTINCT Node.ID
                    FROM Node
                    INNER JOIN ArticleAccessoryModifications as lam ON lam.ArticleNodeId = node.ID
                    WHERE NodeTypeID = 0 AND NodeSubTypeID = 0
                ) as articleNode

                INNER JOIN (
                    SELECT link.ParentID AS ID, ldi.Content
                    FROM ((
                        SELECT *
                        FROM LanguageDependentInfo as info
                        WHERE info.DialDefined = 1 
                        AND info.LanguageDependentInfoTypeID = 0 
                        AND info.LanguageID = 0
                    ) as ldi
                    INNER JOIN LanguageDependentInfoLink as link ON
                        link.ChildID = ldi.ID)) as name ON
                    name.ID = articleNode.ID)

                INNER JOIN (
                    SELECT link.ParentID AS ID, ldi.Content
                    FROM ((
                        SELECT *
                        FROM LanguageDependentInfo as info
                        WHERE info.DialDefined = 1 
                        AND info.LanguageDependentInfoTypeID = 1
                        AND info.LanguageID = 0
                    ) as ldi
                    INNER JOIN LanguageDependentInfoLink as link ON
                        link.ChildID = ldi.ID)) as num on
                    num.ID = articleNode.ID)

                INNER JOIN (
                    SELECT link.ParentID as id, p.InternalIdentifier
                    FROM Link
                    INNER JOIN Article as p ON
                        p.ID = link.ChildID
                    WHERE link.ChildTableNameID=0) as idf on
                    idf.id = articleNode.id
                )

                INNER JOIN _ArticleStatus as ast on
                    ast.ArticleID = articleNode.ID)
    
                ORDER BY idf.InternalIdentifier;";

            DataTable dt = this.ExecuteDBQuery(query, null, transaction);

            // The loop runs backwards so that RemoveAt never shifts a row that has not been
            // checked yet. Column 4 is ArticleStatusID.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                if (dt.Rows[i][4] != DBNull.Value && (Convert.ToInt32(dt.Rows[i][4]) & (int)articleStatus) == (int)articleStatus)
                {
                    dt.Rows.RemoveAt(i);
                }
            }

            return dt;
        }

        /// <summary>
        /// Lists the lamp nodes, type 1 and subtype 2, that have accessory pairings and a LampData
        /// link through table name 12 whose IsAbsolutePhotometry is NULL or not 1. The language 0
        /// name is required and is also returned as InternalIdentifier. The number comes through a
        /// left join and may be NULL.
        /// </summary>
        public DataTable GetLampWithAccessoryTableWithoutStatus()
        {
            string query = @"
                SELECT lampNode.ID AS LampNodeID, 
                    name.Content as LampName, num.Content as LampNumber,
                    name.Content as InternalIdentifier
                FROM (((
                    SELECT DISTINCT Node.ID
                    FROM (((Node
    
                    INNER JOIN Link on link.ParentID = node.ID)
                    INNER JOIN TableName as tbl on link.ChildTableNameID = tbl.ID)
                    INNER JOIN LampData as ld on ld.ID = link.ChildID)
                    INNER JOIN LampAccessoryModifications as lam ON lam.LampNodeId = node.ID
                    WHERE node.NodeTypeID = 1 
                      AND node.NodeSubTypeID = 2
                      AND tbl.ID = 12
                      AND (ld.IsAbsolutePhotometry is null or ld.IsAbsolutePhotometry <> 1)
                ) as lampNode

                INNER JOIN (
                    SELECT link.ParentID AS ID, ldi.Content
                    FROM ((
                        SELECT *
                        FROM LanguageDependentInfo as info
                        WHERE info.DialDefined = 1 
                        AND info.LanguageDependentInfoTypeID = 0 
                        AND info.LanguageID = 0
                    ) as ldi
                    INNER JOIN LanguageDependentInfoLink as link ON
                        link.ChildID = ldi.ID)) as name ON
                    name.ID = lampNode.ID)

                LEFT JOIN (
                    SELECT link.ParentID AS ID, ldi.Content
                    FROM ((
                        SELECT *
                        FROM LanguageDependentInfo as info
                        WHERE info.DialDefined = 1 
                        AND info.LanguageDependentInfoTypeID = 1
                        AND info.LanguageID = 0
                    ) as ldi
                    INNER JOIN LanguageDependentInfoLink as link ON
                        link.ChildID = ldi.ID)) as num on
                    num.ID = lampNode.ID);";

            // This query always runs with false as its transaction flag.
            DataTable dt = this.ExecuteDBQuery(query, null, false);

            return dt;
        }

        /// <summary>
        /// Lists only the subtype-0 accessory nodes that carry the deleted status, the reverse of
        /// the filter in GetAccessoryListBySubType. Each row gives the name in the given language
        /// and a Used count of NodeLink rows that name the node as child. The RIGHT JOIN keeps
        /// nodes with no NodeLink rows, and their Used is 0 because COUNT skips NULL. The filters
        /// sit in HAVING, but every filtered column is grouped, so they select the same rows a
        /// WHERE would.
        /// </summary>
        public DataTable GetDeletedAccessoriesList(int langID, bool transaction)
        {
            // Node
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("NodeTypeID", OleDbType.Integer, 28)); // =28
            param.Add(new OleDatabaseCommandParameter("NodeSubTypeID", OleDbType.Integer, 0)); // =0
            param.Add(new OleDatabaseCommandParameter("LangID", OleDbType.Integer, langID));
            param.Add(new OleDatabaseCommandParameter("LDIType", OleDbType.Integer, 0)); // =0

            var node = this.ExecuteDBQuery("SELECT Node.ID, Left(LanguageDependentInfo.Content,65000) AS Name, Count(NodeLink.ChildID) AS Used\r\n" + // .Content,65000 because of MS Jet types compatability
                                      "            FROM NodeLink RIGHT JOIN (Node INNER JOIN (LanguageDependentInfo INNER JOIN LanguageDependentInfoLink ON LanguageDependentInfo.ID = LanguageDependentInfoLink.ChildID) ON Node.ID = LanguageDependentInfoLink.ParentID) ON NodeLink.ChildID = Node.ID\r\n" +
                                      "            GROUP BY Node.ID, Left(LanguageDependentInfo.Content,65000), Node.NodeTypeID, Node.NodeSubTypeID, LanguageDependentInfo.LanguageID, LanguageDependentInfo.DialDefined, LanguageDependentInfo.LanguageDependentInfoTypeID\r\n" +
                                      "            HAVING Node.NodeTypeID=[NodeTypeID:] AND Node.NodeSubTypeID=[NodeSubTypeID:] AND LanguageDependentInfo.LanguageID=[LangID:] AND LanguageDependentInfo.DialDefined=1 AND LanguageDependentInfo.LanguageDependentInfoTypeID=[LDIType:]", param, transaction);

            // Deleted Status
            param = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            param.Add(new OleDatabaseCommandParameter("InfoType", OleDbType.Integer, 8)); // =8
            param.Add(new OleDatabaseCommandParameter("StatusDeleted", OleDbType.VarWChar, Convert.ToString(0))); // =0

            var deletedNodes = this.ExecuteDBQuery("SELECT InformationLink.ParentID AS ID\r\n" +
                                                   "            FROM (InformationType INNER JOIN Information ON (InformationType.DialDefined = Information.DialDefined) AND (InformationType.ID = Information.InformationTypeID)) INNER JOIN InformationLink ON Information.ID = InformationLink.ChildID\r\n" +
                                                   "            WHERE (((Information.DialDefined)=1) AND ((Information.InformationTypeID)=[InfoType:]) AND ((Information.Content)=[StatusDeleted:]))", param, transaction);

            List<DataRow> dropList = new List<DataRow>();

            // Keep deleted
            foreach (DataRow dr in node.Rows)
            {
                // A row stays only when its ID appears in deletedNodes; all other rows are
                // collected and removed after the loop.
                bool found = false;
                foreach (DataRow drD in deletedNodes.Rows)
                {
                    if (Convert.ToInt32(dr["ID"]) == Convert.ToInt32(drD["ID"]))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    dropList.Add(dr);
                }
            }

            // Real remove
            foreach (DataRow dr in dropList)
            {
                node.Rows.Remove(dr);
            }

            return node;
        }
    }
}
