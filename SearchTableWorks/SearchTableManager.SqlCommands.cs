/*
 * Holds the SQL text and small lookup helpers that SearchTableManager uses while building its
 * search tables. SqlCommands is a static holder whose SearchTableType switch picks, for each
 * table-specific statement, either the SearchTable or the LampSearchTable form, so it has to be
 * set before those strings are read, and every manager instance shares that one setting. The
 * helpers read mounting type names, light distribution texts, numeric infos and product type
 * labels through a DBA or the manager's own database access, keeping mounting names and product
 * type labels in instance caches. Dispose and CancelSearchTableCreation act on the connection,
 * background worker and table held by the rest of the class.
 */
namespace SearchTableWorks
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Linq;
    using System.Windows.Forms;
    using Dial.Data.OleDatabases;
    using SearchTableWorks.Properties;
    using SearchTableWorks.StructureReaders;
    using SearchTableWorks.Utilities;
    using SearchTableWorksEnums;
    using Structure;
    using StructureEnums;
    using ZipDeCompressor;

    public partial class SearchTableManager : IDisposable
    {
        /// <summary>
        /// Statement texts hold bracketed placeholders such as [LangId:]; as GetLumDistFromId
        /// shows, a parameter named LumDistTypeId fills [LumDistTypeId:], so callers bind values by
        /// those names.
        /// </summary>
        private static class SqlCommands
        {
            /// <summary>
            /// Static, so one value serves every SearchTableManager; Conventional selects
            /// SearchTable and any other value selects LampSearchTable in the properties below.
            /// </summary>
            public static SearchTableType SearchTableType
            {
                get;
                set;
            }

            /// <summary>
            /// Removes all rows of one article from the selected table, whatever their language or
            /// category.
            /// </summary>
            public static string DeleteSearchTableEntries
            {
                get
                {
                    return SearchTableType == SearchTableType.Conventional
                               ? "Delete * FROM SearchTable WHERE ArticleNodeId = [ArtID:];"
                               : "Delete * FROM LampSearchTable WHERE ArticleNodeId = [ArtID:];";
                }
            }

            /// <summary>
            /// Inserts one row per execution with eight parameters in the order of the column list;
            /// the two branches differ only in the table name.
            /// </summary>
            public static string InsertSearchTableEntry
            {
                get
                {
                    return SearchTableType == SearchTableType.Conventional
                               ? "INSERT INTO SearchTable ( ArticleNodeId, LanguageId, ProductPart, Category, [Value], NumericValue, Id, ParentId ) " +
                                  "VALUES ( [ArtId:], [LangId:], [ProdPart:], [Cat:], [Val:], [NumVal:], [IdVal:], [Parent:] );"
                               : "INSERT INTO LampSearchTable ( ArticleNodeId, LanguageId, ProductPart, Category, [Value], NumericValue, Id, ParentId ) " +
                                  "VALUES ( [ArtId:], [LangId:], [ProdPart:], [Cat:], [Val:], [NumVal:], [IdVal:], [Parent:] );";
                }
            }

            /// <summary>
            /// Returns every row of one language across all articles, with all listed columns
            /// except LanguageId.
            /// </summary>
            public static string PreFilterLangIdString
            {
                get
                {
                    return SearchTableType == SearchTableType.Conventional
                               ? "SELECT ArticleNodeId, ProductPart, Category, [Value], NumericValue, Id, ParentId " +
                                 "FROM SearchTable WHERE LanguageId = [LangId:]"
                               : "SELECT ArticleNodeId, ProductPart, Category, [Value], NumericValue, Id, ParentId " +
                                 "FROM LampSearchTable WHERE LanguageId = [LangId:]";
                }
            }

            /// <summary>
            /// A CountID of 0 means the language has no LanguageDependentInfo rows of any type.
            /// </summary>
            public static string CheckLangDepInfosForLanguage
            {
                get
                {
                    return "SELECT COUNT(ID) AS CountID " +
                           "FROM LanguageDependentInfo " +
                           "WHERE LanguageID=[langId]";
                }
            }

            /// <summary>
            /// DISTINCT on the filtered column gives at most one row, so any row at all means the
            /// selected table already holds entries for that language.
            /// </summary>
            public static string CheckSearchTableForLanguage
            {
                get
                {
                    return SearchTableType == SearchTableType.Conventional
                           ? "SELECT DISTINCT LanguageID " +
                                 "FROM SearchTable " +
                                 "WHERE LanguageID=[langId]"
                           : "SELECT DISTINCT LanguageID " +
                                 "FROM LampSearchTable " +
                                 "WHERE LanguageID=[langId]";
                }
            }


            /// <summary>
            /// Grouping by type and language and keeping only type ID 1 lists each language that
            /// has at least one row of that type, once per language.
            /// </summary>
            public static string GetUsedLanguages
            {
                get
                {
                    return "SELECT LanguageDependentInfo.LanguageID " +
                           "FROM LanguageDependentInfo " +
                           "GROUP BY LanguageDependentInfo.LanguageDependentInfoTypeID, LanguageDependentInfo.LanguageID " +
                           "HAVING (((LanguageDependentInfo.LanguageDependentInfoTypeID)=1));";
                }
            }
        }

        #region __ helper methods __

        /// <summary>
        /// The cache key joins mounting type, DialDefined and language with colons, so each
        /// mounting type is fetched from the database once per language and later calls are served
        /// from _mountingTypeNameCache.
        /// </summary>
        private object GetValueFromMountingNode(Mounting mounting, int langId, DBA structDba)
        {
            var key = String.Concat(mounting.MountingType, ":", mounting.DialDefined, ":", langId);
            object returnvalue;

            if (_mountingTypeNameCache.ContainsKey(key))
            {
                returnvalue = _mountingTypeNameCache[key];
            }
            else
            {
                returnvalue = structDba.GetMountingTypeName(mounting.MountingType, mounting.DialDefined, langId, false);
                _mountingTypeNameCache.Add(key, returnvalue);
            }
            return returnvalue;
        }

        /// <summary>
        /// Language 0 is replaced by 2057 before the query; when no row matches, the result is an
        /// empty string rather than null.
        /// </summary>
        private string GetLumDistFromId(int lumDistTypeId, int langId, DBA structDba)
        {
            if (langId == 0)
            {
                langId = 2057;
            }
            string returnValue = string.Empty;

            var queryParameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            queryParameters.Add(new OleDatabaseCommandParameter("LumDistTypeId", OleDbType.Integer, lumDistTypeId));
            queryParameters.Add(new OleDatabaseCommandParameter("LangId", OleDbType.Integer, langId));
            // The parameter names added above match the [LumDistTypeId:] and [LangId:]
            // placeholders in this statement.
            var query = structDba.ExecuteDBQuery("SELECT Content FROM LumDistType WHERE ID=[LumDistTypeId:] AND LanguageID=[LangId:]", queryParameters, false);

            if (query.Rows.Count > 0)
            {
                returnValue = (string)query.Rows[0]["Content"];
            }

            return returnValue;
        }

        /// <summary>
        /// Only infos with DialDefined above 0 count and the first one of the requested type wins;
        /// 0 is returned when none matches, which looks the same as a stored value of 0.
        /// </summary>
        private static double GetInfoNumericContent(BasicObject basicObject, InfoTypes infoType)
        {
            foreach (Information info in basicObject.Infos)
            {
                if (info.DialDefined > 0 && info.InformationTypeID == (int) infoType)
                {
                    return info.NumericContent;
                }
            }
            return 0;
        }

        #endregion

        #region __ public interface __
        /// <summary>
        /// Method implentation of the IDispose pattern. Makes sure to close all
        /// database connections and release resources gathered up by internal
        /// objects like the database connection, manager and background worker.
        /// </summary>
        public void Dispose()
        {
            if ((_oleDatabaseAccess != null) && (_oleDatabaseAccess.State == ConnectionState.Open))
            {
                _oleDatabaseAccess.CloseDBConnection();
            }
            if (_backgroundWorker != null)
            {
                _backgroundWorker.Dispose();
            }
            if (_table != null)
            {
                _table.Dispose();
            }
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; the worker's DoWork code has to notice the
        /// flag, so creation ends some time after this call returns rather than during it.
        /// </summary>
        public void CancelSearchTableCreation()
        {
            if (!_backgroundWorker.CancellationPending)
            {
                _backgroundWorker.CancelAsync();
            }
        }
        #endregion

        #region __ private methods __

        private void CompressDatabase(DBA dba)
        {

        }

        /// <summary>
        /// Fills photometricFiles and returns true when it holds at least one file; the list is
        /// never null, even when false is returned or the module is null.
        /// </summary>
        private static bool GetPhotometricFiles(Module module, out List<File> photometricFiles)
        {
            photometricFiles = new List<File>();
            if (module == null)
            {
                return false;
            }
            var tempPhotometricFiles = new Dictionary<string, File>();

            // For this subtype and the next the search stops at the first photometric file found,
            // so the result holds exactly one file; if none is found, control falls through to the
            // per-channel search below.
            if (module.NodeSubType == (int)ModuleSubTypes.ModuleLuxeonBin)
            {
                foreach (Geometry geometry in module.Geometries)
                {
                    if (geometry is PhotometricGeometry)
                    {
                        foreach (File file in geometry.Files)
                        {
                            if (file.NodeSubType == (int)FileSubTypes.PhotometricFile)
                            {
                                photometricFiles.Add(file);
                                return true;
                            }
                        }
                    }
                }
            }
            else if (module.NodeSubType == (int)ModuleSubTypes.ModuleMultiple )
            {
                // Same early return as above, walking every geometry of every channel in order.
                foreach (Channel channel in module.Channels)
                {
                    foreach (Geometry geometry in channel.Geometries)
                    {
                        foreach (File file in geometry.Files)
                        {
                            if (file.NodeSubType == (int)FileSubTypes.PhotometricFile)
                            {
                                photometricFiles.Add(file);
                                return true;
                            }
                        }
                    }
                }
            }

            // Reached for other module subtypes, or when the searches above found no photometric
            // file.
            if (module.Channels == null)
            {
                return false;
            }

            foreach (Channel channel in module.Channels)
            {
                // At most one file is kept per channel.
                File channelFile = null;
                
                foreach (Geometry geometry in channel.Geometries)
                {
                    // A match among Equipment files ends the search for this channel at once.
                    if (geometry is Equipment && ((Equipment)geometry).Files != null)
                    {
                        foreach (File file in ((Equipment)geometry).Files)
                        {
                            if (file.NodeSubType == (int)FileSubTypes.PhotometricFile)
                            {
                                channelFile = file;
                                break;
                            }
                        }
                        if (channelFile != null)
                        {
                            break;
                        }
                    }
                    else if (geometry is LampGeometry && ((LampGeometry)geometry).Files != null)
                    {
                        // Only the inner loop breaks here, so a later geometry in the same channel
                        // can replace this file: lamp geometries L1 then L2 that both hold one
                        // give L2's file, while an Equipment match ends the scan for the channel.
                        foreach (File file in ((LampGeometry)geometry).Files)
                        {
                            if (file.NodeSubType == (int)FileSubTypes.PhotometricFile)
                            {
                                channelFile = file;
                                break;
                            }
                        }
                    }
                }

                if (channelFile != null)
                {
                    // Keyed by checksum, so channels carrying the same file content add one entry;
                    // when checksums repeat, the File from the later channel is kept.
                    tempPhotometricFiles[channelFile.Checksum] = channelFile;
                }
            }
            
            // Replaces the list created at the start with the deduplicated files.
            photometricFiles = new List<File>(tempPhotometricFiles.Values);

            return photometricFiles.Count > 0;
        }

        #endregion

        #region --- private helper methods ---

        /// <summary>
        /// Loads the whole ProductType table on first call and answers later calls from memory;
        /// example: rows (5, 2057, "A") and (5, 1031, "B") give lookups (5, 1031) "B", (5, 0) "A"
        /// through the copy added for key 0, and (5, 1036) or an unknown id an empty string.
        /// </summary>
        private string GetLazyProductTypeNames(int id, int lcid)
        {
            // lazy loading/caching
            if (_productTypeNames == null)
            {
                // No parameters are passed because every row is read.
                DataTable query =
                    _oleDatabaseAccess.ExecuteDBQuery(
                        "SELECT ID, LanguageID, Label FROM ProductType", null, false);
                var tempProductTypeNameTranslations = new Dictionary<int, Dictionary<int, string>>();

                foreach (DataRow row in query.Rows)
                {
                    int rowId = Convert.ToInt32(row["ID"]);
                    int rowLcId = Convert.ToInt32(row["LanguageID"]);
                    string rowLabel = Convert.ToString(row["Label"]);
                    if (!tempProductTypeNameTranslations.ContainsKey(rowId))
                    {
                        tempProductTypeNameTranslations.Add(rowId, new Dictionary<int, string>());
                    }
                    // If a product type has two rows for the same language, the first row read
                    // wins and later ones are dropped.
                    if (!tempProductTypeNameTranslations[rowId].ContainsKey(rowLcId))
                    {
                        tempProductTypeNameTranslations[rowId].Add(rowLcId, rowLabel);
                    }
                }

                // add invariant culture translation values
                AddInvariantProductTypeTranslations(tempProductTypeNameTranslations);

                // Assigned only after the dictionary is fully built, so an exception while loading
                // leaves the field null and the next call loads again.
                _productTypeNames = tempProductTypeNameTranslations;
            }
            
            // return requested translation value
            if (_productTypeNames.ContainsKey(id) &&
                _productTypeNames[id].ContainsKey(lcid))
            {
                return _productTypeNames[id][lcid];
            }

            return String.Empty;
        }

        /// <summary>
        /// For each product type with a label in language 2057 and nothing under key 0, copies that
        /// label to key 0; types without a 2057 label get no key 0, so their language-0 lookups
        /// return an empty string.
        /// </summary>
        private void AddInvariantProductTypeTranslations(Dictionary<int, Dictionary<int, string>> tempProductTypeNameTranslations)
        {
            foreach (var productTypes in tempProductTypeNameTranslations)
            {
                foreach (var languages in productTypes.Value)
                {
                    if (languages.Key == 2057 &&
                        !tempProductTypeNameTranslations[productTypes.Key].ContainsKey(0))
                    {
                        // The break right after Add is needed: the inner dictionary being
                        // enumerated is the one just changed, and moving on to its next element
                        // would throw InvalidOperationException.
                        tempProductTypeNameTranslations[productTypes.Key].Add(0, languages.Value);
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
