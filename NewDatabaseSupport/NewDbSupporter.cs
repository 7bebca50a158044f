/*
 * Wraps one product database behind a facade that a host application calls to load articles, fetch
 * pictures, light distribution curves and descriptions, pass an article to ULDEngine, and build or
 * query a search table. The constructor builds three collaborators from the same path and
 * password: DBA for direct reads, SearchTableManager for search table reads, and a
 * BuildSearchTableScreen dialog that builds the table. Most readers note whether the DBA
 * connection is already open, open it if not, and close it afterwards only if they opened it. A
 * caller that opened the connection with OpenCon therefore keeps it open across many calls.
 * SelectedArticle acts as a one-entry cache shared by the per-article methods. The static column
 * helpers turn legacy column name strings into part and category pairs for GetResultTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SearchTableWorksEnums;
using SearchTableWorks;
using Structure;

namespace NewDatabaseSupport
{
    /// <summary>
    /// Owns the search table manager and the search table dialog and releases both in Dispose.
    /// Construction can partly fail without throwing: a failed dialog leaves its field null and its
    /// exception in Errors.
    /// </summary>
    public class NewDbSupporter : IDisposable
    {
        /// <summary>
        /// Kept so that LoadProfile can rebuild the dialog against the same database after
        /// construction.
        /// </summary>
        private readonly String _dbPath;
        private readonly String _dbPass;
        /// <summary>
        /// Set only in the constructor. Callers may read its State or drive it directly, alongside
        /// OpenCon and CloseCon.
        /// </summary>
        public DBA Dba { get; private set; }
        /// <summary>
        /// Created once in the constructor. An exception from its constructor propagates out of
        /// every public constructor, unlike a failure of the dialog.
        /// </summary>
        private readonly SearchTableManager _searchTableManager;
        /// <summary>
        /// Null when the dialog could not be built. LoadProfile replaces it, so it is the only
        /// collaborator field that is not readonly.
        /// </summary>
        private BuildSearchTableScreen _searchTableScreen;

        /// <summary>
        /// Last article loaded by GetSelectedArticle. It can be null, or non-null with an empty
        /// InternalIdentifier, after a failed or partial load.
        /// </summary>
        public Article SelectedArticle { get; private set; }

        /// <summary>
        /// Keyed by the name of the step that failed; a repeated failure of the same step
        /// overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<String, Exception> _errors = new Dictionary<string, Exception>();
        /// <summary>
        /// Returns a fresh copy on every read, so callers can inspect or clear their copy without
        /// touching the recorded errors.
        /// </summary>
        public Dictionary<String, Exception> Errors
        {
            get
            {
                return new Dictionary<String, Exception>(_errors);
            }
        }

        /// <summary>
        /// Shared by all public constructors. DBA is created but not opened here, so a wrong path
        /// usually shows up only on the first call that opens the connection. Only the dialog
        /// construction is guarded. A null profile, as CreateFromBinary returns for unreadable
        /// bytes, reaches BuildSearchTableScreen and is handled by whatever that constructor does.
        /// </summary>
        private NewDbSupporter(String dbPath, String dbPass, SearchTableProfile profile, SearchTableType searchTableType = (SearchTableType)0)
        {
            Dba = new DBA(dbPath);
            _dbPath = dbPath;
            _dbPass = dbPass;
            _searchTableManager = new SearchTableManager(dbPath, dbPass, searchTableType);

            try
            {
                _searchTableScreen = new BuildSearchTableScreen(profile, dbPath, dbPass, searchTableType);
            }
            catch (Exception ex)
            {
                // Swallowed so the rest of the supporter stays usable. CheckAndBuildSearchTable
                // then returns false because the field is null.
                _errors["BuildSearchTableScreen"] = ex;
            }
        }

        /// <summary>
        /// Reads the profile from a file. Any exception from CreateFromFile is not caught and
        /// escapes this constructor.
        /// </summary>
        public NewDbSupporter(String dbPath, String dbPass, String profilePath)
            : this(dbPath, dbPass, SearchTableProfile.CreateFromFile(profilePath), default(SearchTableType)) { }

        /// <summary>
        /// Parses the profile from bytes through the guarded helper, so a bad byte array yields a
        /// null profile instead of an exception at this point.
        /// </summary>
        public NewDbSupporter(String dbPath, String dbPass, Byte[] profile)
            : this(dbPath, dbPass, CreateFromBinary(profile), default(SearchTableType)) { }

        public NewDbSupporter(String dbPath, String dbPass, Byte[] profile, SearchTableType searchTableType)
            : this(dbPath, dbPass, CreateFromBinary(profile), searchTableType) { }

        /// <summary>
        /// Converts every parse exception into null, so the byte-array constructors never throw
        /// from profile parsing itself.
        /// </summary>
        private static SearchTableProfile CreateFromBinary(Byte[] profile)
        {
            try
            {
                return SearchTableProfile.CreateFromBinary(profile);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Disposes the current dialog before building a new one. The new dialog always uses the
        /// default SearchTableType, whatever type was passed at construction. An exception from the
        /// new dialog is thrown to the caller rather than recorded in Errors.
        /// </summary>
        public void LoadProfile(SearchTableProfile profile)
        {
            if (_searchTableScreen != null)
                _searchTableScreen.Dispose();
            _searchTableScreen = new BuildSearchTableScreen(profile, _dbPath, _dbPass, default(SearchTableType));
        }
        
        /// <summary>
        /// Opens the database connection.
        /// </summary>
        public void OpenCon()
        {
            // Skips the call when the connection is already open, so repeated OpenCon calls are
            // harmless.
            if (Dba != null && Dba.State != ConnectionState.Open)
            {
                Dba.OpenDBConnection();
            }
        }

        /// <summary>
        /// Closes the database connection.
        /// </summary>
        public void CloseCon()
        {
            // Closes only an open connection. The per-method open/close pattern leaves a
            // connection opened here alone, so CloseCon is the matching call.
            if (Dba.State == ConnectionState.Open)
            {
                Dba.CloseDBConnection();
            }
        }

        /// <summary>
        /// Check whether database version is equal or greater than the required database version MinRequiredDBStructure.
        /// </summary>
        /// <returns>true, if the database version is equal or greater than the required version</returns>
        public bool CheckDbVersion()
        {
            // reset is true when the caller already had the connection open; in that case the
            // finally block leaves it open.
            bool reset = Dba.State == ConnectionState.Open;
            if (!reset)
                Dba.OpenDBConnection();

            try
            {
                // The stored structure version string must be parseable by System.Version (two to
                // four numeric parts). Anything else, including a missing value, throws inside the
                // try and yields false.
                String openDbStructure = Dba.GetDatabaseStatus("DBStructure", false);
                Version openDbVersion = new Version(openDbStructure);
                Version minVersion = new Version(DBA.MinRequiredDBStructure);

                // Compares part by part. For example, a stored "2.1.0" against a minimum of
                // "2.0.5" differs first in the minor part, 1 against 0, so the result is true.
                // "2.0" against "2.0.0" counts as smaller, because an unspecified build part ranks
                // below zero.
                return openDbVersion.CompareTo(minVersion) >= 0;
            }
            catch { return false; }
            finally
            {
                // Also checks State so that a connection already closed by a failure is not closed
                // a second time.
                if (!reset && Dba.State != ConnectionState.Closed)
                    Dba.CloseDBConnection();
            }
        }
        
        /// <summary>
        /// Load the selected article in an article object.
        /// </summary>
        /// <param name="artId">ArticleNodeID from the query result</param>
        /// <param name="langId">The current LanguageID</param>
        /// <returns>true, if normal article loaded otherwise false</returns>
        public bool GetSelectedArticle(int artId, int langId)
        {
            // Same reset pattern as CheckDbVersion: the connection is closed afterwards only if
            // this method opened it.
            bool reset = Dba.State == ConnectionState.Open;
            if (!reset)
                Dba.OpenDBConnection();

            try
            {
                // Always replaces the cached article, even on failure, so a later call for the
                // same ID sees the result of this attempt.
                this.SelectedArticle = Dba.GetLuminaireUsingFileCache(artId, langId);
            }
            catch
            {
                // Any load exception is reduced to a null article and a false result; the
                // exception itself is not kept.
                this.SelectedArticle = null;
            }
            finally
            {
                if (!reset)
                    Dba.CloseDBConnection();
            }
            // A loaded article without an InternalIdentifier counts as not loaded here, yet it
            // stays in SelectedArticle.
            return this.SelectedArticle != null && !String.IsNullOrEmpty(this.SelectedArticle.InternalIdentifier);
        }

        public bool IsLanguageInSearchTable(int langId)
        {
            // Returns false when the manager is null instead of throwing.
            return _searchTableManager != null && _searchTableManager.IsLangIdInSearchTable(langId);
        }

        /// <summary>
        /// Returns the file version of the requested file name.
        /// </summary>
        /// <param name="path">File name and full path to the file.</param>
        /// <returns>File version <b>as string</b> e.g.: "1.0.0.1"</returns>
        public static String GetFileVersion(String path)
        {
            // A missing file gives an empty string instead of an exception from FileVersionInfo.
            if (!System.IO.File.Exists(path))
                return String.Empty;
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(path);
            // Files without a version resource report a null FileVersion, which is mapped to an
            // empty string, so callers never receive null.
            return version.FileVersion ?? String.Empty;
        }

        /// <summary>
        /// Get the picture based on an ID. Picture and ID are stored in the File table.
        /// </summary>
        /// <param name="fileId">File ID (e.g. Article_GetPicID / PicID)</param>
        /// <returns>Article picture file</returns>
        public File GetFile(int fileId)
        {
            // Opens and closes around a single read, following the same reset pattern as the other
            // readers.
            bool reset = Dba.State == ConnectionState.Open;
            if (!reset)
                Dba.OpenDBConnection();

            File temp = Dba.GetFile(fileId, true, false);

            if (!reset)
                Dba.CloseDBConnection();

            return temp;
        }

        /// <summary>
        /// Get the picture of an article.
        /// </summary>
        /// <param name="artId">ArticleNodeID</param>
        /// <param name="langId">Current languageID</param>
        /// <returns>The picture of the article.</returns>
        public Image GetProductImage(int artId, int langId)
        {
            // Cache check on the ID only: a call with the same artId but a different langId reuses
            // the article already loaded and does not reload it.
            if (SelectedArticle == null || SelectedArticle.ID != artId)
            {
                // A failed load returns null here instead of letting the checks below dereference
                // the article.
                if (!GetSelectedArticle(artId, langId))
                    return null;
            }
            
            // Articles without a picture give null, the same as a failed load, so callers cannot
            // tell the two cases apart.
            if (SelectedArticle.Picture != null)
                return Helper.Bytes2Image(SelectedArticle.Picture.BinaryContent);
            return null;
        }

        public Image GetProductImageById(int picId, int langId)
        {
            // Reads the picture straight from the file table by its ID. SelectedArticle is neither
            // read nor changed.
            File picture = GetFile(picId);
            if (picture != null)
                return Helper.Bytes2Image(picture.BinaryContent);
            return null;
        }

        public Image GetProductLdc(int ldcId, int langId, int picWidth)
        {
            // picWidth is passed through to Helper.GetLdcImage, which renders the curve bytes into
            // an image of that width.
            File ldc = GetFile(ldcId);
            if (ldc != null)
                return Helper.GetLdcImage(ldc.BinaryContent, picWidth);
            return null;
        }

        /// <summary>
        /// Prefers the curve of the first light emitting surface not flagged as emergency, walking
        /// data items and then their LEO entries in list order. Only when none has a curve does it
        /// fall back to the file with ldcId. Returns null when Dba is null or when neither source
        /// yields a file.
        /// </summary>
        public Image GetProductLdcNoEmergencyLdc(int articleNodeId, int ldcId, int langId, int picWidth)
        {
            if (Dba != null)
            { 
                bool reset = Dba.State == ConnectionState.Open;
                if (!reset)
                    Dba.OpenDBConnection();
                Article selectedArticle;
                try
                {
                    // Loads its own article copy and leaves SelectedArticle untouched, so this
                    // call never invalidates the cache of the per-article methods.
                    selectedArticle = Dba.GetLuminaireUsingFileCache(articleNodeId, langId);
                }
                finally
                {
                    // The connection is released before the in-memory walk below. The fallback
                    // GetFile call opens it again on its own.
                    if (!reset)
                        Dba.CloseDBConnection();
                }
                // ULDEngine derives the photometric data items from the article. A null list skips
                // straight to the fallback.
                List<DataItem> dataItems = ULDEngine.GetDataItems(selectedArticle);
                if (dataItems != null)
                {
                    foreach (DataItem dataItem in dataItems)
                    {
                        List<LEO> leoList = dataItem.LEOList;
                        foreach (LEO leo in leoList)
                        {
                            PhotometricGeometry photometricGeometry = leo.LightEmittingSurface;
                            // Emergency surfaces are skipped even when they carry a curve; the
                            // first non-emergency surface with a non-null LDC ends the search.
                            if (!photometricGeometry.Emergency)
                            {
                                File ldc = photometricGeometry.LDC;
                                if (ldc != null)
                                    return Helper.GetLdcImage(ldc.BinaryContent, picWidth);
                            }
                        }
                    }
                }
                
                // if there is no fitting ldc has been found return getproductldc()
                File temp = GetFile(ldcId);
                if (temp != null)
                    return Helper.GetLdcImage(temp.BinaryContent, picWidth);
                return null;
            }
            return null;
        }

        public File GetProductLdcFile(int ldcId, int langId)
        {
            // Same lookup as GetFile. This method exists only to offer the curve lookup under a
            // product-oriented name.
            return GetFile(ldcId);
        }

        /// <summary>
        /// Gets the description of the selected article.
        /// </summary>
        /// <param name="artId">ArticleNodeID</param>
        /// <param name="langId">Current languageID</param>
        /// <returns>The description in the given language, if present otherwise the default description</returns>
        public String GetProductDescription(int artId, int langId)
        {
            // Uses the same cache rule as GetProductImage. On a failed load it returns an empty
            // string rather than null.
            if (SelectedArticle == null || SelectedArticle.ID != artId)
            {
                if (!GetSelectedArticle(artId, langId))
                    return String.Empty;
            }
            
            String text = SelectedArticle.GetDescription(langId);
            // Falls back to language ID 0 when the requested language has no text. For example,
            // with langId 3 missing and language 0 present, the language 0 text is returned.
            if (String.IsNullOrEmpty(text))
                text = SelectedArticle.GetDescription(0);
            return text;
        }

        public String GetProductDescriptionById(int descId, int langId)
        {
            bool reset = Dba.State == ConnectionState.Open;
            if (!reset)
                Dba.OpenDBConnection();

            // Loads the text entry by its own ID instead of through an article. The remaining
            // arguments are passed as fixed values.
            LanguageDependentInformation languageDependentInformation = Dba.GetLanguageDependentInformation(descId, 0, false);
            if (languageDependentInformation == null)
            {
                // This early exit must close the connection as well, because it bypasses the close
                // at the end.
                if (!reset)
                    Dba.CloseDBConnection();
                return String.Empty;
            }

            String text = languageDependentInformation.GetContent(langId);
            // Same fallback to language 0 as GetProductDescription. If both are empty, the empty
            // or null content is returned as it is.
            if (String.IsNullOrEmpty(text))
                text = languageDependentInformation.GetContent(0);

            if (!reset)
                Dba.CloseDBConnection();

            return text;
        }
        
        /// <summary>
        /// Loads the article through the cache if needed. toProject picks the ULDEngine target:
        /// false sends to the user database and true sends to the project. Returns true after
        /// either call, because nothing from ULDEngine is checked.
        /// </summary>
        public bool SendSelectedArticleToDialux(int artId, int langId, bool toProject)
        {
            if (SelectedArticle == null || SelectedArticle.ID != artId)
            {
                if (!GetSelectedArticle(artId, langId))
                    return false;
            }

            if (!toProject)
            {
                ULDEngine.CreateULDAndSendToUserDatabase(SelectedArticle);
            }
            else
            {
                ULDEngine.CreateULDAndSendToProject(SelectedArticle);
            }
            
            return true;
        }

        /// <summary>
        /// Returns false without any UI when the dialog could not be built. The flags are copied
        /// onto the dialog before the existence check, so they also apply to a later run. With both
        /// flags false and the SearchTable table present, it returns true without showing anything.
        /// Otherwise it shows the modal dialog and returns true only for OK.
        /// </summary>
        public bool CheckAndBuildSearchTable(bool overrideExisting, bool alwaysRefill)
        {
            if (_searchTableScreen == null)
                return false;
            _searchTableScreen.OverrideExisting = overrideExisting;
            _searchTableScreen.AlwaysRefill = alwaysRefill;
            if (!overrideExisting && !alwaysRefill)
            {
                if (_searchTableManager.DoesTableExist("SearchTable"))
                    return true;
            }

            if (_searchTableScreen.ShowDialog() == DialogResult.OK)
                return true;
            return false;
        }

        /// <summary>
        /// Used to get a list of all known search table entries, before executing an query.
        /// </summary>
        /// <param name="langId">LanguageID</param>
        /// <returns>A Datatable which contains the search words of the search table.</returns>
        public DataTable GetDataBaseSearchTable(int langId)
        {
            // Delegates to the manager. The result lists the known search words for that language,
            // to be used before building a query.
            return _searchTableManager.GetSearchTableFromDb(langId);
        }

        /// <summary>
        /// Get a list of the articles to show the user after queryresult.
        /// </summary>
        /// <param name="langId">LanguageID</param>
        /// <param name="artIds">List of ProductIDs (GTINs/ArticleNodeIDs)</param>
        /// <param name="infoList">
        /// List of column names. 
        /// These columns will be calculated for each product.
        /// Available values for the first part (product part) are:
        ///     - Article, 
        ///     - Equipment, 
        ///     - Lamp, 
        ///     - Group1, 
        ///     - Group2, 
        ///     - Group3
        /// Available values for the second part (search category) are:
        ///     - NameId, 
        ///     - Name, 
        ///     - TextId, 
        ///     - Text, 
        ///     - Number, 
        ///     - Picture
        /// For example: (Article, Number) will calculate the article number.</param>
        /// <returns>A DataTable containing all request parts and categories for each product of artIds.</returns>
        public DataTable GetResultTable(int langId, List<int> artIds, List<KeyValuePair<ProductParts, SearchCategories>> infoList)
        {
            DataTable outputTable;

            // The manager fills the table through an out parameter. This method adds no checks of
            // its own, so an empty artIds list yields whatever table the manager builds for it.
            _searchTableManager.GetArticleInfoTable(langId, out outputTable, artIds, false, infoList);

            return outputTable;
        }

        /// <summary>
        /// Integer overload, matching what ColumnsToEnumList returns. Each key is cast to
        /// ProductParts and each value to SearchCategories. C# enum casts do not validate, so an
        /// undefined integer passes through unchanged to the manager.
        /// </summary>
        public DataTable GetResultTable(int langId, List<int> artIds, List<KeyValuePair<int, int>> infoList)
        {
            List<KeyValuePair<ProductParts, SearchCategories>> infoListNew = new List<KeyValuePair<ProductParts, SearchCategories>>();

            foreach (KeyValuePair<int, int> pair in infoList)
            {
                infoListNew.Add(new KeyValuePair<ProductParts, SearchCategories>((ProductParts)pair.Key, (SearchCategories)pair.Value));
            }
            
            return GetResultTable(langId, artIds, infoListNew);
        }

        /// <summary>
        /// Keeps input order and count: one converted name for each input element. It throws on the
        /// first name ConvertColumnToNew does not know.
        /// </summary>
        private static List<String> ConvertColumnsToNew(string[] columns)
        {
            List<string> convertedColumns = new List<string>();
            for (int i = 0; i < columns.Length; i++)
            {
                convertedColumns.Add(ConvertColumnToNew(columns[i]));
            }
            return convertedColumns;
        }

        /// <summary>
        /// Converts a delimited column list in two steps. Legacy aliases are first normalised by
        /// ConvertColumnToNew, then each result is matched here case-insensitively. Example:
        /// "ProductText.ArticleName, Family.Text" with delimiter "," splits into
        /// "ProductText.ArticleName" and " Family.Text". These become Article_Name and Group1_Name,
        /// then (Article, ArtName) and (Group1, Name) as integers. Empty entries between repeated
        /// delimiters are dropped.
        /// </summary>
        public static List<KeyValuePair<int, int>> ColumnsToEnumList(String columns, String delimiter)
        {
            List<KeyValuePair<int, int>> infoList = new List<KeyValuePair<int, int>>();
            foreach (String column in ConvertColumnsToNew(columns.Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries)))
            {
                // Lowercases with a fixed culture object so that matching does not depend on the
                // culture of the machine. The output of ConvertColumnToNew mixes upper and lower
                // case, and this step levels it.
                switch (column.ToLower(new System.Globalization.CultureInfo(2057)))
                {
                    case "articlenodeid":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.NodeId));
                        break;
                    case "article_name":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.ArtName));
                        break;
                    case "article_number":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.ArtNo));
                        break;
                    case "group3_name":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Group3, (int)SearchCategories.Name));
                        break;
                    case "group2_name":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Group2, (int)SearchCategories.Name));
                        break;
                    case "group1_name":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Group1, (int)SearchCategories.Name));
                        break;
                    case "lamp_flux":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Lamp, (int)SearchCategories.Flux));
                        break;
                    case "lamp_name":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Lamp, (int)SearchCategories.Name));
                        break;
                    case "article_mountingtype":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.MountingType));
                        break;
                    case "article_dcmountingtype":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.DCMountingType));
                        break;
                    case "article_dclightdistribution":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.DCLightDistribution));
                        break;
                    case "article_dcprotection":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.DCProtection));
                        break;
                    // Accepts both spellings. ConvertColumnToNew itself produces
                    // Equipment_NrLamps.
                    case "equipment_numberlamps":
                    case "equipment_nrlamps":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Equipment, (int)SearchCategories.NumberOfLamps));
                        break;
                    case "article_description":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.ArtNameExt));
                        break;
                    case "article_descriptionid":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.DescriptionId));
                        break;
                    case "article_ldc":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.LeoID));
                        break;
                    case "article_picture":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.ArtPicID));
                        break;
                    // The lamp load maps to the Load category, while equipment_power below maps to
                    // TotalLoad.
                    case "lamp_totalload":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Lamp, (int)SearchCategories.Load));
                        break;
                    case "article_ean":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.CategoryArticleEan));
                        break;
                    case "article_additionaltext1":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Article, (int)SearchCategories.AdditionalText1));
                        break;
                    case "equipment_power":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Equipment, (int)SearchCategories.TotalLoad));
                        break;
                    case "lamp_colortemperature":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Lamp, (int)SearchCategories.ColorTemperature));
                        break;
                    case "lamp_color":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Lamp, (int)SearchCategories.Color));
                        break;
                    case "lamp_dclamptype":
                        infoList.Add(new KeyValuePair<int, int>((int)ProductParts.Lamp, (int)SearchCategories.DCLampType));
                        break;
                    default:
                        // Any name that survives conversion but is not listed here ends the whole
                        // call with this exception. No partial list is returned.
                        throw new Exception(String.Format("Can not convert part or category string: {0}!", column));
                }
            }
            return infoList;
        }

        public void Dispose()
        {
            // Releases the dialog and the manager. Dba is not touched here.
            if (_searchTableScreen != null)
                _searchTableScreen.Dispose();

            if (_searchTableManager != null)
                _searchTableManager.Dispose();
        }

        /// <summary>
        /// Maps many legacy spellings, including SQL-like forms such as "family.text as
        /// familytext", onto one canonical name. Input is lowercased with the same fixed culture as
        /// ColumnsToEnumList and trimmed, so " Family.Text " and "family.text" both give
        /// Group1_Name. Several canonical names are also accepted as input and map to themselves.
        /// </summary>
        private static String ConvertColumnToNew(String column)
        {
            String retVal;
            switch (column.ToLower(new System.Globalization.CultureInfo(2057)).Trim())
            {
                case "articleid":
                case "producttext.articleid":
                case "producttext.articleid as articleid":
                    retVal = "ArticleNodeId";
                    break;
                case "articlename":
                case "producttext.articlename":
                    retVal = "Article_Name";
                    break;
                case "articleno":
                case "producttext.articleno":
                    retVal = "Article_Number";
                    break;
                // Order numbers and article numbers resolve to the same canonical column, so both
                // yield the article number category.
                case "orderno":
                case "producttext.orderno":
                    retVal = "Article_Number";
                    break;
                case "group3_name":
                case "group3.name":
                    retVal = "Group3_Name";
                    break;
                case "assortment":
                case "assortment.text":
                case "assortmenttext":
                case "group2_name":
                case "assortment.text as assortmenttext":
                    retVal = "Group2_Name";
                    break;
                case "family":
                case "family.text":
                case "familytext":
                case "group1_name":
                case "family.text as familytext":
                    retVal = "Group1_Name";
                    break;
                case "flux":
                case "lampdata.flux":
                    retVal = "Lamp_Flux";
                    break;
                case "lampname":
                case "lampname.text":
                case "lampnametext":
                case "lampname.text as lampnametext":
                    retVal = "Lamp_Name";
                    break;
                case "mountingtype":
                case "mountingtype.text":
                case "mountingtypetext":
                case "mountingtype.text as mountingtext":
                    retVal = "Article_Mountingtype";
                    break;
                case "article_dcmountingtype":
                    retVal = "Article_DCMountingtype";
                    break;
                case "article_dclightdistribution":
                    retVal = "Article_DCLightDistribution";
                    break;
                case "nrlamps":
                case "nolamps":
                case "equipment.nrlamps":
                    retVal = "Equipment_NrLamps";
                    break;
                case "article_description":
                    retVal = "Article_Description";
                    break;
                case "article_descriptionid":
                    retVal = "Article_DescriptionId";
                    break;
                case "article_picture":
                    retVal = "Article_Picture";
                    break;
                case "article_ldc":
                    retVal = "Article_LDC";
                    break;
                case "article.dcprotection":
                case "articledcprotection":
                case "dcprotection":
                    retVal = "article_dcprotection";
                    break;
                // Nine load and power spellings collapse to Lamp_TotalLoad, which
                // ColumnsToEnumList maps to the Load category.
                case "lampdata.load":
                case "lamp.load":
                case "lampload":
                case "lampdata.totalload":
                case "lamp.totalload":
                case "lamptotalload":
                case "lampdata.power":
                case "lamp.power":
                case "lamppower":
                    retVal = "Lamp_TotalLoad";
                    break;
                case "article_ean":
                case "article_eangtin":
                case "article.ean":
                case "article.eangtin":
                    retVal = "article_ean";
                    break;
                case "equipment_power":
                    retVal = "Equipment_Power";
                    break;
                case "lamp_colortemperature":
                    retVal = "Lamp_ColorTemperature";
                    break;
                case "lamp_color":
                    retVal = "Lamp_Color";
                    break;
                // Lamp_DCLampType is produced only from the short name "lamp_type".
                // ColumnsToEnumList then matches it as "lamp_dclamptype".
                case "lamp_type":
                    retVal = "Lamp_DCLampType";
                    break;
                case "producttext.additionaltext1":
                case "producttext.addtext1":
                    retVal = "Article_AdditionalText1";
                    break;
                default:
                    // Unknown names stop the conversion of the whole list, because
                    // ConvertColumnsToNew does not catch this exception.
                    throw new Exception("Can not convert criterion: " + column + "!");
            }
            return retVal;
        }
        private static byte[] StringToByteArray(string str)
        {
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetBytes(str);
        }
    }
}
