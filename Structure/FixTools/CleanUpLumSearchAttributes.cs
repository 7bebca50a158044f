/*
 * Converts legacy search-attribute rows stored in LS_AttributeValues into other structures of the
 * same database and then deletes most of the converted rows. FixIssue opens one DBA connection,
 * passes it to three conversion steps in a fixed order and closes it at the end. The first step
 * links articles to data-class nodes chosen by attribute ID. The second step turns power-supply
 * attributes into Information entries linked to the article. The third does the same for
 * current-type and option attributes, concatenating several values into one entry. Deletion goes
 * through a single helper keyed by article node and attribute ID.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;
using StructureEnums;

namespace Structure.FixTools
{
    /// <summary>
    /// Removes obsolete LS_Attribute values and maps them to the corresponding data classes and information entries.
    /// </summary>
    internal class CleanUpLumSearchAttributes : IIssueFixer
    {
        /// <summary>
        /// Runs the migration on the database at the given path. Every step shares the one
        /// connection opened here, so the helpers never open or close connections themselves.
        /// </summary>
        public void FixIssue(string pathToDatabaseToUpdate)
        {
            var dba = new DBA(pathToDatabaseToUpdate);
            dba.OpenDBConnection();

            // The shape and adjustability mapping only reads LS_AttributeValues and adds links, so
            // its source rows stay in place; the two later steps delete the rows they convert.
            MapOldLumSearchValues(dba);
            MovePowerSupplyAttributesToInfoTable(dba);
            MoveElectricCurrentAttributesToInfoTable(dba);

            dba.CloseDBConnection();
        }

        public bool UpdateRequired()
        {
            return Helper.IsSecondVersionBigger(Helper.LastOpenendWithDmsVersion, "3.8.3.1");
        }

        #region Private Members

        /// <summary>
        /// Handles two groups of attribute IDs, one after the other. Each article that has at least
        /// one value in a group is linked to a data-class node, unless a data-class container of
        /// the matching subtype is already linked to it. The attribute rows themselves are kept.
        /// </summary>
        private void MapOldLumSearchValues(DBA dba)
        {
            // DISTINCT yields each article once, even when it carries several values from the
            // group, so the mapping below runs at most once per article per group.
            var sql = "SELECT DISTINCT LS_AttributeValues.ArticleNodeId " +
                      "FROM LS_AttributeValues " +
                      "WHERE LS_AttributeValues.AttributeID IN (1099,1100,1101,1102,1103,1104,1105)";

            DataTable res = dba.ExecuteDBQuery(sql);

            foreach (DataRow dr in res.Rows)
            {
                var articleNodeId = Convert.ToInt32(dr["ArticleNodeId"]);

                // Articles that already have a shape data-class container are skipped, so running
                // the fixer again adds no second shape link.
                if (!IsDcSet(dba, articleNodeId, NodeSubTypes.DC_Shape))
                {
                    MapShapesToDc(dba, articleNodeId);
                }
            }

            // The same pattern as above, but for the adjustability group, checked against the
            // DC_Adjustable subtype.
            sql = "SELECT DISTINCT LS_AttributeValues.ArticleNodeId " +
                  "FROM LS_AttributeValues " +
                  "WHERE LS_AttributeValues.AttributeID IN (849,850,851,852,853,854)";

            res = dba.ExecuteDBQuery(sql);

            foreach (DataRow dr in res.Rows)
            {
                var articleNodeId = Convert.ToInt32(dr["ArticleNodeId"]);

                if (!IsDcSet(dba, articleNodeId, NodeSubTypes.DC_Adjustable))
                {
                    MapAdjustabilityToDc(dba, articleNodeId);
                }
            }
        }

        /// <summary>
        /// For each of the three replication IDs, reads every article value of the matching
        /// attribute. A value of 1 becomes an Information entry of type LTable holding a fixed
        /// text, linked to the article through InformationLink. Each row read is deleted
        /// afterwards, whatever its value was.
        /// </summary>
        private void MovePowerSupplyAttributesToInfoTable(DBA productDatabaseAccess)
        {
            // ID for attribute "Specific power supply"
            var uniqueIdsOfValues = new System.Collections.Generic.List<string>
                {
                    "93bb104944544ba9a3c6fa5005ed1ad0", //specific power supply
                    "48a7143df8f341d59039b04b2ed10fc8", //emergency light 1h
                    "63119281b7344ddca6cbd8506ba37442"  //emergency light 3h
                };

            // The loop order follows the list, so an article flagged for several of these
            // attributes gets one Information entry per flagged attribute.
            foreach (var id in uniqueIdsOfValues)
            {
                //get the values for the attributes
                var sql = "SELECT LS_Attribute.ReplicationId, LS_Attribute.AttributeID, LS_AttributeValues.ArticleNodeId, LS_AttributeValues.SingleValue " +
                          "FROM LS_Attribute " +
                          "INNER JOIN LS_AttributeValues ON LS_Attribute.AttributeID = LS_AttributeValues.AttributeID " +
                          "WHERE LS_Attribute.ReplicationId = [ReplicationId:]";

                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                parameters.Add(new OleDatabaseCommandParameter("[ReplicationId:]", OleDbType.VarChar, id));

                // The join on AttributeID resolves the replication ID to the numeric attribute ID.
                // That ID is read back from each row so that the delete below can target it.
                var attributesValues = productDatabaseAccess.ExecuteDBQuery(sql, parameters);

                foreach (DataRow attributes in attributesValues.Rows)
                {
                    var darticleNodeId = Convert.ToInt32(attributes["ArticleNodeId"]);
                    var singleValue = Convert.ToInt32(attributes["SingleValue"]);
                    var attributeId = Convert.ToInt32(attributes["AttributeID"]);

                    // Rows whose SingleValue is anything other than 1 (for example 0) produce no
                    // Information entry. They still reach the delete call after this block.
                    if (singleValue == 1)
                    {
                        //value (Single value / Central power supply), from DmsData
                        var infoContent = string.Empty;

                        // Each replication ID maps to exactly one content string, e.g. a flagged
                        // row of the second ID yields the content "Single;1h". The switch covers
                        // every ID in the list, so infoContent is never left empty.
                        switch (id)
                        {
                            //specific power supply
                            case "93bb104944544ba9a3c6fa5005ed1ad0":
                                infoContent = "Central";
                                break;
                            //emergency light 1h
                            case "48a7143df8f341d59039b04b2ed10fc8":
                                infoContent = "Single;1h";
                                break;
                            //emergency light 3h
                            case "63119281b7344ddca6cbd8506ba37442":
                                infoContent = "Single;3h";
                                break;
                        }

                        // = LuminaireDataTypeID
                        var luminaireDataTypeId = (int)LuminaireDataTypeIds.LTable;
                        // A new ID is fetched right before each insert and used at once for both
                        // the Information row and its link.
                        var id_info = productDatabaseAccess.GetNextFreeID("Information", false);
                        // The insert is positional, so the value order must match the column order
                        // of the Information table.
                        var sql_info = "INSERT INTO Information VALUES ([ID:], 1, 0, [InformationTypeId:], [Content:], 0)";

                        var parameters_info = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        parameters_info.Add(new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, id_info));
                        parameters_info.Add(new OleDatabaseCommandParameter("[InformationTypeId:]", OleDbType.Integer, luminaireDataTypeId));
                        parameters_info.Add(new OleDatabaseCommandParameter("[Content:]", OleDbType.VarChar, infoContent));

                        productDatabaseAccess.ExecuteDBNonQuery(sql_info, parameters_info);

                        // The article node becomes the parent and the new Information row the
                        // child. Without this link the entry would not be attached to any article.
                        var sql_infolink = "INSERT INTO InformationLink VALUES ([ParentID:], [ChildID:], 0)";

                        var parameters_infolink = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        parameters_infolink.Add(new OleDatabaseCommandParameter("[ParentID:]", OleDbType.Integer, darticleNodeId));
                        parameters_infolink.Add(new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, id_info));

                        productDatabaseAccess.ExecuteDBNonQuery(sql_infolink, parameters_infolink);
                    }

                    //delete entry from LS_AttributeValues Table to avoid problems of inconsistency
                    DeleteLumSearchAttributes(productDatabaseAccess, darticleNodeId, attributeId);
                }
            }
        }

        /// <summary>
        /// Works in two passes. First, flagged AC or DC values become an LOptions Information
        /// entry, optionally enriched with the values of a separate option attribute for the same
        /// article. Second, every article holding values of attribute 1286 gets an LOptions entry
        /// built from those values with a "--" prefix. Every source row that is converted is then
        /// deleted.
        /// </summary>
        private void MoveElectricCurrentAttributesToInfoTable(DBA productDatabaseAccess)
        {
            var IdsOfAC_DC = new System.Collections.Generic.List<string>
                {
                    "f50a97bfcb194781a21b682e292d6ee0", //alternating current
                    "7078e301e24645488e8e28d04956b950" //direct current
                };

            //get the nodes that belong to the attributes that should be moved
            foreach (var id in IdsOfAC_DC)
            {
                var sql = "SELECT LS_Attribute.ReplicationId, LS_Attribute.AttributeID, LS_AttributeValues.ArticleNodeId, LS_AttributeValues.SingleValue " +
                          "FROM LS_Attribute " +
                          "INNER JOIN LS_AttributeValues ON LS_Attribute.AttributeID = LS_AttributeValues.AttributeID " +
                          "WHERE LS_Attribute.ReplicationId = [ReplicationId:]";

                var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                parameters.Add(new OleDatabaseCommandParameter("[ReplicationId:]", OleDbType.VarChar, id));
                var attributesValues = productDatabaseAccess.ExecuteDBQuery(sql, parameters);

                foreach (DataRow attributes in attributesValues.Rows)
                {
                    var darticleNodeId = Convert.ToInt32(attributes["ArticleNodeId"]);
                    var singleValue = Convert.ToInt32(attributes["SingleValue"]);
                    var attributeId = Convert.ToInt32(attributes["AttributeID"]);

                    if (singleValue == 1)
                    {
                        //         isTransformerOptionalAttribute
                        var id_option = "6eb6c2b34e7142909cf6a487cea8f87d";
                        // Reads the option attribute's values only for the current article, so the
                        // text built below contains nothing from other articles.
                        var sqlIsTransformerOptionalAttribute = "SELECT LS_Attribute.ReplicationId, LS_Attribute.AttributeID, LS_AttributeValues.ArticleNodeId, LS_AttributeValues.SingleValue " +
                                  "FROM LS_Attribute " +
                                  "INNER JOIN LS_AttributeValues ON LS_Attribute.AttributeID = LS_AttributeValues.AttributeID " +
                                  "WHERE LS_Attribute.ReplicationId = [ReplicationId:] AND LS_AttributeValues.ArticleNodeId = [ArticleNodeId:]";

                        var parameters_option = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        parameters_option.Add(new OleDatabaseCommandParameter("[ReplicationId:]", OleDbType.VarChar, id_option));
                        parameters_option.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, darticleNodeId));

                        var IDOption = productDatabaseAccess.ExecuteDBQuery(sqlIsTransformerOptionalAttribute, parameters_option);

                        //value (Single value / Central power supply), from DmsData
                        var valueOfCurrent = string.Empty;
                        // The switch covers both IDs in the list, so valueOfCurrent is always "AC"
                        // or "DC" at this point.
                        switch (id)
                        {
                            case "f50a97bfcb194781a21b682e292d6ee0": //alternating current
                                valueOfCurrent = "AC";
                                break;
                            case "7078e301e24645488e8e28d04956b950": //direct current
                                valueOfCurrent = "DC";
                                break;
                        }

                        var concatedByValue = string.Empty;

                        // Each option value is prefixed with the current type and closed with a
                        // semicolon. For example, AC with option values 230 and 110 gives
                        // "AC230;AC110;", and the trim below turns it into "AC230;AC110".
                        foreach (DataRow dr in IDOption.Rows)
                        {
                            concatedByValue += valueOfCurrent + dr["SingleValue"] + ";";
                        }
                        concatedByValue = concatedByValue.TrimEnd(';');
                        // When the article has no option rows, the string stays empty and the
                        // content falls back to the plain current type, e.g. "DC".
                        if (string.IsNullOrWhiteSpace(concatedByValue))
                        {
                            concatedByValue = valueOfCurrent;
                        }

                        // = LuminaireDataTypeID
                        var luminaireDataTypeId = (int)LuminaireDataTypeIds.LOptions;
                        // This follows the same insert-and-link sequence as the power-supply step,
                        // but the information type is LOptions instead of LTable.
                        var id_info = productDatabaseAccess.GetNextFreeID("Information", false);
                        var sql_info = "INSERT INTO Information VALUES ([ID:], 1, 0, [InformationTypeId:], [Content:], 0)";

                        var parameters_info = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        parameters_info.Add(new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, id_info));
                        parameters_info.Add(new OleDatabaseCommandParameter("[InformationTypeId:]", OleDbType.Integer, luminaireDataTypeId));
                        parameters_info.Add(new OleDatabaseCommandParameter("[Content:]", OleDbType.VarChar, concatedByValue));

                        productDatabaseAccess.ExecuteDBNonQuery(sql_info, parameters_info);

                        var sql_infolink = "INSERT INTO InformationLink VALUES ([ParentID:], [ChildID:], 0)";

                        var parameters_infolink = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                        parameters_infolink.Add(new OleDatabaseCommandParameter("[ParentID:]", OleDbType.Integer, darticleNodeId));
                        parameters_infolink.Add(new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, id_info));

                        productDatabaseAccess.ExecuteDBNonQuery(sql_infolink, parameters_infolink);

                        // The option rows are deleted using the AttributeID of the first row, and
                        // the delete removes every row of that article with that ID. If an article
                        // has both AC and DC flagged, AC is handled first by list order, so only
                        // the AC entry receives the option values.
                        if(IDOption.Rows.Count > 0)
                        {
                            var IDOptionAttributeId = Convert.ToInt32(IDOption.Rows[0]["AttributeID"]);
                            DeleteLumSearchAttributes(productDatabaseAccess, darticleNodeId, IDOptionAttributeId);
                        }
                    }

                    //delete entry from LS_AttributeValues Table to avoid problems of inconsistency
                    DeleteLumSearchAttributes(productDatabaseAccess, darticleNodeId, attributeId);
                }
            }

            //values of this attribute are moved to the options without a current type
            var valuesAttributeId = 1286;
            // This second pass runs after both current types are done. DISTINCT gives one
            // Information entry per article, however many values the article holds for this
            // attribute.
            var sqlArticles = "SELECT DISTINCT LS_AttributeValues.ArticleNodeId " +
                              "FROM LS_AttributeValues " +
                              "WHERE LS_AttributeValues.AttributeID = [ValuesAttributeId:]";

            var parametersArticles = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parametersArticles.Add(new OleDatabaseCommandParameter("[ValuesAttributeId:]", OleDbType.VarChar, valuesAttributeId));
            var articles = productDatabaseAccess.ExecuteDBQuery(sqlArticles, parametersArticles);

            foreach (DataRow article in articles.Rows)
            {
                var articleNodeId = Convert.ToInt32(article["ArticleNodeId"]);

                // Collects all values of the attribute for one article, so that they can be merged
                // into a single text.
                var sqlValues = "SELECT LS_AttributeValues.SingleValue, LS_AttributeValues.AttributeID " +
                                "FROM LS_AttributeValues " +
                                "WHERE LS_AttributeValues.AttributeID = [ValuesAttributeId:] AND LS_AttributeValues.ArticleNodeId = [ArticleNodeId:]";

                var parametersValues = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                parametersValues.Add(new OleDatabaseCommandParameter("[ValuesAttributeId:]", OleDbType.VarChar, valuesAttributeId));
                parametersValues.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.VarChar, articleNodeId));
                var values = productDatabaseAccess.ExecuteDBQuery(sqlValues, parametersValues);

                // With the "--" prefix, values 12 and 24 become "--12;--24" after the trailing
                // semicolon is trimmed.
                var valuePrefix = "--";
                var concatedValues = string.Empty;

                foreach (DataRow valueRow in values.Rows)
                {
                    concatedValues += valuePrefix + valueRow["SingleValue"] + ";";
                }
                concatedValues = concatedValues.TrimEnd(';');
                // When no value rows come back, the content is just the prefix "--".
                if (string.IsNullOrWhiteSpace(concatedValues))
                {
                    concatedValues = valuePrefix;
                }

                // = LuminaireDataTypeID
                var optionsDataTypeId = (int)LuminaireDataTypeIds.LOptions;
                // Again, the ID is fetched per article and used immediately for the Information
                // insert and for its link to the article.
                var idInfo = productDatabaseAccess.GetNextFreeID("Information", false);
                var sqlInfo = "INSERT INTO Information VALUES ([ID:], 1, 0, [InformationTypeId:], [Content:], 0)";

                var parametersInfo = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                parametersInfo.Add(new OleDatabaseCommandParameter("[ID:]", OleDbType.Integer, idInfo));
                parametersInfo.Add(new OleDatabaseCommandParameter("[InformationTypeId:]", OleDbType.Integer, optionsDataTypeId));
                parametersInfo.Add(new OleDatabaseCommandParameter("[Content:]", OleDbType.VarChar, concatedValues));

                productDatabaseAccess.ExecuteDBNonQuery(sqlInfo, parametersInfo);

                var sqlInfoLink = "INSERT INTO InformationLink VALUES ([ParentID:], [ChildID:], 0)";

                var parametersInfoLink = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
                parametersInfoLink.Add(new OleDatabaseCommandParameter("[ParentID:]", OleDbType.Integer, articleNodeId));
                parametersInfoLink.Add(new OleDatabaseCommandParameter("[ChildID:]", OleDbType.Integer, idInfo));

                productDatabaseAccess.ExecuteDBNonQuery(sqlInfoLink, parametersInfoLink);

                // Only runs when values were found. The delete clears every row of this article
                // for the attribute ID read from the first value row.
                if (values.Rows.Count > 0)
                {
                    var valuesRowAttributeId = Convert.ToInt32(values.Rows[0]["AttributeID"]);
                    DeleteLumSearchAttributes(productDatabaseAccess, articleNodeId, valuesRowAttributeId);
                }
            }
        }

        /// <summary>
        /// Returns true when the article node is the parent in at least one NodeLink whose child is
        /// a node of type DataclassContainer with the given subtype. The rows are only counted,
        /// never read.
        /// </summary>
        private bool IsDcSet(DBA dba, int articleNodeId, NodeSubTypes nodeSubTypeOfDc)
        {
            var NodeTypeID = (int)NodeTypes.DataclassContainer;
            // The subquery picks all nodes of the given type and subtype, and the outer filter
            // keeps only the links whose parent is this article.
            var sql = "SELECT * FROM NodeLink " +
                      "WHERE ChildID IN (SELECT ID FROM Node WHERE NodeTypeID = [NodeType:] AND NodeSubTypeID = [NodeSubType:]) AND ParentID = [ArticleNodeId:]";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("[NodeType:]", OleDbType.Integer, NodeTypeID));
            parameters.Add(new OleDatabaseCommandParameter("[NodeSubType:]", OleDbType.Integer, nodeSubTypeOfDc));
            parameters.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));

            var res = dba.ExecuteDBQuery(sql, parameters);

            if (res.Rows.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Links the article to one shape node chosen from a single one of its shape attribute
        /// rows. The caller only passes articles found by the same ID list, so at least one row
        /// exists.
        /// </summary>
        private void MapShapesToDc(DBA dba, int articleNodeId)
        {
            var sql = "SELECT * FROM LS_AttributeValues WHERE LS_AttributeValues.ArticleNodeId = [ArticleNodeId:] AND LS_AttributeValues.AttributeID IN (1099,1100,1101,1102,1103,1104,1105)";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));
            var lsResultSet = dba.ExecuteDBQuery(sql, parameters);

            var newId = 0;
            var rowToUse = 0;

            // The query has no ORDER BY, so the "first" and "second" rows follow the order the
            // provider returns. The second row is chosen only when there are at least two rows and
            // the first has IsDataMined equal to 1.
            if (lsResultSet.Rows.Count > 1)
            {
                //if data mined he set his preference on the second.
                if (Convert.ToInt16(lsResultSet.Rows[0]["IsDataMined"]) == 1)
                {
                    rowToUse = 1;
                }
            }

            // For example, if the rows are 1102 with IsDataMined 1 followed by 1104, row 1 is
            // chosen and the article is linked to ShapeRound.
            var attributeId = Convert.ToInt32(lsResultSet.Rows[rowToUse]["AttributeID"]);

            // Only 1100 to 1104 have a target here. If the chosen row is 1099 or 1105, newId stays
            // 0 and no link is created.
            switch (attributeId)
            {
                case 1100:
                    newId = (int)DcElementsIds.ShapeCube;
                    break;
                case 1101:
                    newId = (int)DcElementsIds.ShapeConical;
                    break;
                case 1102:
                    newId = (int)DcElementsIds.ShapeCylindrical;
                    break;
                case 1103:
                    newId = (int)DcElementsIds.ShapeRectangular;
                    break;
                case 1104:
                    newId = (int)DcElementsIds.ShapeRound;
                    break;
            }

            if (newId != 0)
            {
                // Any exception from CreateLink is caught and discarded, so the loop in
                // MapOldLumSearchValues goes on with the next article.
                try
                {
                    dba.CreateLink(articleNodeId, TableNames.Node, newId, TableNames.Node);
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Unlike the shape mapping, every matching row produces its own link. For example, an
        /// article with 850 and 852 is linked to both AdjTrack and AdjSusp.
        /// </summary>
        private void MapAdjustabilityToDc(DBA dba, int articleNodeId)
        {
            var sql = "SELECT * FROM LS_AttributeValues WHERE LS_AttributeValues.ArticleNodeId = [ArticleNodeId:] AND LS_AttributeValues.AttributeID IN (849,850,851,852,853,854)";
            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));
            var dataset = dba.ExecuteDBQuery(sql, parameters);

            // All six IDs in the query have a case below, so each row returned leads to a
            // CreateLink call.
            for (var i = 0; i < dataset.Rows.Count; i++)
            {
                var newId = 0;

                var attributeId = Convert.ToInt32(dataset.Rows[i]["AttributeID"]);
                switch (attributeId)
                {
                    case 849:
                        newId = (int)DcElementsIds.AdjWall;
                        break;
                    case 850:
                        newId = (int)DcElementsIds.AdjTrack;
                        break;
                    case 851:
                        newId = (int)DcElementsIds.AdjRecessed;
                        break;
                    case 852:
                        newId = (int)DcElementsIds.AdjSusp;
                        break;
                    case 853:
                        newId = (int)DcElementsIds.AdjGround;
                        break;
                    case 854:
                        newId = (int)DcElementsIds.AdjDeck;
                        break;
                }

                if (newId != 0)
                {
                    // A failing link is discarded in the same way as for shapes, and the remaining
                    // rows of the article are still processed.
                    try
                    {
                        dba.CreateLink(articleNodeId, TableNames.Node, newId, TableNames.Node);
                    }
// ReSharper disable once EmptyGeneralCatchClause
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Removes every LS_AttributeValues row that matches both the article node and the
        /// attribute ID, not just the row that was read.
        /// </summary>
        private void DeleteLumSearchAttributes(DBA productDatabaseAccess, int articleNodeId, int attributeId)
        {
            var sql = "DELETE FROM LS_AttributeValues WHERE ArticleNodeID=[ArticleNodeId:] AND AttributeID=[AttributeId:]";

            var parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            parameters.Add(new OleDatabaseCommandParameter("[ArticleNodeId:]", OleDbType.Integer, articleNodeId));
            parameters.Add(new OleDatabaseCommandParameter("[AttributeId:]", OleDbType.Integer, attributeId));

            productDatabaseAccess.ExecuteDBNonQuery(sql, parameters);
        }

        #endregion
    }
}
