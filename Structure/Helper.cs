/*
 * Static helpers around luminaire articles and the database that stores them. They build ULD file
 * names and connection strings, create a database from an embedded template, filter DataGridView
 * rows, export and import CSV translation tables, resize images and recompress them as JPEG,
 * serialize objects, compare version strings, classify luminaires and export patched LDT files.
 * Most methods stand alone: they read settings through ToolSettingsAccess, or open a DBA instance
 * and close it again themselves. The only shared mutable state is m_CheckInfos. InitPropertyCheck
 * fills it and CheckProperties reads it, so InitPropertyCheck must run first. CreateProperFileName
 * cleans every generated name before it is used as a file name.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Dynamic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using Dial.Graphics;
using GeometricUtilities;
using SpectrumUtilities;
using StructureEnums;
using System.Globalization;
using Dial.IO;
using Dial.Data.OleDatabases;

#endregion Using

namespace Structure
{
    public static class Helper
    {
        #region Private Fields

        /// <summary>
        /// Placeholder tokens that CreateUldFileName replaces with article data, in the same order
        /// as they are listed here.
        /// </summary>
        private static readonly string[]
            _uldFileNamePatterns = {
                "<Manufacturer_Name>",
                "<Article_ID>",
                "<Article_Name>",
                "<Article_Number>",
                "<Article_Identifier>"
        };

        // 1 meter = ca. 3.28084 feet
        private const double FeetPerMeter = 3.2808398950131235;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Version Number of the DBI.dll the database will be updated with when it is opened
        /// </summary>
        public static string LastOpenendWithDmsVersion { get; set; }

        /// <summary>
        /// Version Number of the StructureEnums.dll the database will be updated with when it is opened
        /// </summary>
        public static string DBEnumVersion { get; private set; }

        /// <summary>
        /// Returns the stored array itself, not a copy, so writing into one of its elements changes
        /// the list for every later caller.
        /// </summary>
        public static string[] UldFileNamePatterns
        {
            get
            {
                return _uldFileNamePatterns;
            }
        }


        /// <summary>
        /// Returns m_Sockets, declared at the end of the class; callers share that one array
        /// instance.
        /// </summary>
        public static string[] Sockets
        {
            get
            {
                return m_Sockets;
            }
        }


        /// <summary>
        /// Returns the shared m_ILCOS array; a caller that writes into it changes what later
        /// callers see.
        /// </summary>
        public static string[] ILCOS
        {
            get
            {
                return m_ILCOS;
            }
        }

        /// <summary>
        /// For Access this is a file path; for other DBMS types it is a connection string to the
        /// LumType2 database, built from the DBServer options with the licensee user prefix. Any
        /// exception thrown while reading the options or building the string is turned into an
        /// empty string.
        /// </summary>
        public static string LumDataPath
        {
            get
            {
                try
                {
                    // DBMSType is a static setting on DBA, so the property can give a different
                    // kind of value if that setting changes at run time.
                    if (DBA.DBMSType == DatabaseTypes.Access)
                    {
                        // The result is <startup folder>\LumType2.mdb; the code does not check
                        // that the file exists.
                        return Application.StartupPath + "\\LumType2.mdb";
                    }
                    // The casts assume the options are stored as strings; any other type throws
                    // and lands in the catch.
                    var sq = (string)ToolSettingsAccess.GetOption("DBServerURL");
                    var user = (string)ToolSettingsAccess.GetOption("DBServerUsername");
                    var pass = (string)ToolSettingsAccess.GetOption("DBServerPassword");
                    // addUserPrefix is true, so the user name becomes the uppercased licensee, an
                    // underscore and the configured name.
                    return GenerateConnectionString(sq, "LumType2", user, pass, true);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Builds a .uld file name from the UldFileNamePattern setting and returns true, or returns
        /// false with an empty name when the setting is empty or article is null. Example: pattern
        /// "&lt;Manufacturer_Name&gt;_&lt;Article_ID&gt;" with manufacturer "Lux" and ID 42 gives
        /// "Lux_42", then "Lux_42.uld".
        /// </summary>
        public static bool CreateUldFileName(Article article, out string fileName)
        {
            // The out parameter is assigned first so that it is set on the early-return path as
            // well.
            fileName = string.Empty;

            string fileNamePattern = ToolSettingsAccess.GetOptionSave<string>("UldFileNamePattern", string.Empty);

            // The option is read before the null check on article, so the settings lookup runs
            // even when article is null.
            if (string.IsNullOrEmpty(fileNamePattern) || article == null)
            {
                return false;
            }

            fileNamePattern = fileNamePattern.Replace("<Manufacturer_Name>", article.Manufacturer);
            fileNamePattern = fileNamePattern.Replace("<Article_ID>", article.ID.ToString());
            // Name and number always use language index 0 here, unlike ExportLDT, which takes a
            // langID.
            fileNamePattern = fileNamePattern.Replace("<Article_Name>", article.GetName(0));
            fileNamePattern = fileNamePattern.Replace("<Article_Number>", article.GetNumber(0));
            // The replacements run in a fixed order. Text inserted by an earlier replacement that
            // looks like a later placeholder is replaced as well.
            fileNamePattern = fileNamePattern.Replace("<Article_Identifier>", article.InternalIdentifier);

            // Cleaning runs after substitution, so spaces, slashes and umlauts that come from
            // article data are removed or transliterated too. An unknown placeholder such as
            // "<Foo>" loses its angle brackets and stays as "Foo".
            fileName = CreateProperFileName(fileNamePattern);
            // The comparison is lowercased, so "Name.ULD" is kept as it is and does not become
            // "Name.ULD.uld".
            if (!fileName.ToLower().EndsWith(".uld"))
            {
                fileName = string.Format("{0}.uld", fileName);
            }

            return true;
        }

        /// <summary>
        /// Creates a new dxb file following the given path and writes the template database to this path
        /// </summary>
        /// <param name="pathToDxbFileToCreate">Path to write template database to</param>
        /// <exception cref="IOException">File at pathToDxbFileToCreate could not be deleted due to overwriteExistingFile is true</exception>
        /// <exception cref="Exception">Some exception while accessing / creating the file</exception>
        public static void CreateNewDatabaseFromTemplate(string pathToDxbFileToCreate, bool overwriteExistingFile)
        {
            // Delegates with catchException set to false, so both the already-exists IOException
            // and any write failure reach the caller.
            CreateNewDatabaseFromTemplate(pathToDxbFileToCreate, overwriteExistingFile, false);
        }

        /// <summary>
        /// Creates a new dxb file following the given path and writes the template database to this path
        /// </summary>
        /// <param name="pathToDxbFileToCreate">Path to write template database to</param>
        /// <param name="catchException">Set true to ignore any exception and continue silently</param>
        /// <exception cref="IOException">File at pathToDxbFileToCreate could not be deleted due to overwriteExistingFile is true</exception>
        /// <exception cref="Exception">Some exception while accessing / creating the file</exception>
        public static void CreateNewDatabaseFromTemplate(string pathToDxbFileToCreate, bool overwriteExistingFile, bool catchException)
        {
            // When catchException is true, every failure in this block is swallowed and the method
            // returns normally. That includes the deliberate already-exists exception, so the
            // caller cannot tell whether the file was written.
            try
            {
                if (System.IO.File.Exists(pathToDxbFileToCreate))
                {
                    if (overwriteExistingFile)
                    {
                        // The existing file is deleted before the template is written. If the
                        // deletion fails, the IOException propagates unless catchException is set.
                        System.IO.File.Delete(pathToDxbFileToCreate);
                    }
                    else
                    {
                        throw new IOException("File already exists.");
                    }
                }
                // Writes the embedded template database bytes to the target path through
                // Bytes2File.
                Bytes2File(FileResource.TemplateDatabase, pathToDxbFileToCreate);
            }
            catch (Exception)
            {
                if (!catchException) throw;
            }
        }

        /// <summary>
        /// Registers a range rule (type double, 0 to 10) for each of the four HeightC properties in
        /// m_CheckInfos, which CheckProperties reads. Dictionary.Add throws ArgumentException on a
        /// duplicate key, so a second call fails at the first entry. Call this exactly once, before
        /// any CheckProperties call.
        /// </summary>
        public static void InitPropertyCheck()
        {
            #region Add HeightC_n

            // The variable is reused, but a new object is created for each rule, so every
            // dictionary entry is its own instance.
            PropertyCheckInformation tmpInfo;

            tmpInfo = new PropertyCheckInformation();
            tmpInfo.Name = "HeightC0";
            tmpInfo.Type = typeof(double);
            tmpInfo.MinValue = 0.0;
            tmpInfo.MaxValue = 10.0;
            m_CheckInfos.Add(tmpInfo.Name, tmpInfo);

            tmpInfo = new PropertyCheckInformation();
            tmpInfo.Name = "HeightC90";
            tmpInfo.Type = typeof(double);
            tmpInfo.MinValue = 0.0;
            tmpInfo.MaxValue = 10.0;
            m_CheckInfos.Add(tmpInfo.Name, tmpInfo);

            tmpInfo = new PropertyCheckInformation();
            tmpInfo.Name = "HeightC180";
            tmpInfo.Type = typeof(double);
            tmpInfo.MinValue = 0.0;
            tmpInfo.MaxValue = 10.0;
            m_CheckInfos.Add(tmpInfo.Name, tmpInfo);

            tmpInfo = new PropertyCheckInformation();
            tmpInfo.Name = "HeightC270";
            tmpInfo.Type = typeof(double);
            tmpInfo.MinValue = 0.0;
            tmpInfo.MaxValue = 10.0;
            m_CheckInfos.Add(tmpInfo.Name, tmpInfo);

            #endregion Add HeightC_n
        }

        /// <summary>
        /// Checks a file name's extension against every extension listed by the installed image
        /// encoders. For "photo.PNG", Path.GetExtension gives ".PNG", which becomes "*.png" and is
        /// looked up in the split, lowercased FilenameExtension lists. A name without an extension
        /// leaves an empty string. Only encoders are consulted, so a format that can only be
        /// decoded is not recognised.
        /// </summary>
        public static bool IsRecognisedImageFile(string fileName)
        {
            var targetExtension = Path.GetExtension(fileName);

            if (!string.IsNullOrEmpty(targetExtension))
            {
                // The asterisk prefix makes the extension match the "*.ext" form used in
                // FilenameExtension.
                targetExtension = "*" + targetExtension.ToLowerInvariant();
            }

            var allSupportedExtensions = new List<string>();
            foreach (var format in ImageCodecInfo.GetImageEncoders())
            {
                // Both sides are lowercased with the invariant culture, so the comparison ignores
                // case. Each encoder's list is split on ';' into single entries.
                allSupportedExtensions.AddRange(format.FilenameExtension.ToLowerInvariant().Split(";".ToCharArray()));
            }
            return allSupportedExtensions.Contains(targetExtension);
        }

        /// <summary>
        /// Walks an object's public properties by reflection. A value-type property whose name and
        /// type match a rule in m_CheckInfos is checked against that rule's MinValue and MaxValue,
        /// and a message box names any value outside the range. Properties of reference type are
        /// visited recursively through their values. Any exception from reading a property or from
        /// the comparison is swallowed, so that property is skipped without notice.
        /// </summary>
        public static void CheckProperties(object part)
        {
            if (part == null)
                return;

            Type type = part.GetType();
            PropertyInfo[] propInfo = type.GetProperties();

            foreach (PropertyInfo subInfo in propInfo)
            {
                try
                {
                    // Value types are only compared against rules. Everything else, including
                    // strings and collections, is descended into.
                    if (subInfo.PropertyType.IsValueType)
                    {
                        // A rule applies only when the name matches and the full type name equals
                        // the rule's Type, so a float property named HeightC0 is ignored.
                        if (m_CheckInfos.ContainsKey(subInfo.Name) && m_CheckInfos[subInfo.Name].Type.FullName == subInfo.PropertyType.FullName &&
                            (subInfo.PropertyType == typeof(double) || subInfo.PropertyType == typeof(int)))
                        {
                            try
                            {
                                // The two bounds are checked separately, so an out-of-range value
                                // raises exactly one message. Example: HeightC0 = 12.5 shows
                                // "<part>: Value HeightC0 > maximum".
                                if ((double)subInfo.GetValue(part, null) < m_CheckInfos[subInfo.Name].MinValue)
                                {
                                    MessageBox.Show(part + ": Value " + subInfo.Name + " < minimum");
                                }
                                if ((double)subInfo.GetValue(part, null) > m_CheckInfos[subInfo.Name].MaxValue)
                                {
                                    MessageBox.Show(part + ": Value " + subInfo.Name + " > maximum");
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        // Recurses into the property's value; a null value returns at once at the
                        // top of the next call.
                        CheckProperties(subInfo.GetValue(part, null));
                    }
                }
                catch
                {
                }
            }
        }

        #region DB Information

        /// <summary>
        /// Sets current and last openend DMS Version of DBI.dll and StructureEnums.dll to class properties
        /// </summary>
        public static void SetDatabaseVersions()
        {
            // The DBPath option is used directly as the database path. The MinRequiredDMTVersion
            // status entry is then stored in LastOpenendWithDmsVersion.
            var dbPath = (string)ToolSettingsAccess.GetOption("DBPath");

            var dba = new DBA(dbPath);

            dba.OpenDBConnection();

            LastOpenendWithDmsVersion = dba.GetDatabaseStatus("MinRequiredDMTVersion", false);
            // The connection is closed right after this single read; the DBA instance is not kept.
            dba.CloseDBConnection();
        }

        #endregion DB Information

        /// <summary>
        /// Returns true if there are nodes defined which are assigned to regions other than WORLDWIDE
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        public static bool CheckRegionAssignments(string dbPath)
        {
            // Opens its own DBA for the given path and runs a fixed query with literal node type
            // and parent IDs. Returns true when at least one row comes back. Any exception while
            // opening or querying is swallowed and reported as false. The finally block closes the
            // connection on every path, including the early return.
            var dba = new DBA(dbPath);
            try
            {
                dba.OpenDBConnection();
                // DISTINCT collapses a node that has several matching links into one row; only
                // whether the result is empty matters.
                const string query = @"SELECT DISTINCT Node.ID FROM Node INNER JOIN NodeLink ON Node.ID = NodeLink.ChildID 
                                                WHERE (((Node.NodeTypeID)=33) AND (Not (NodeLink.ParentID)=3));";

                // No parameters are passed, because the query contains only literal values.
                var result = dba.ExecuteDBQuery(query, null, false);
                if (result != null && result.Rows != null && result.Rows.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dba.CloseDBConnection();
            }
            return false;
        }

        /// <summary>
        /// Use DatabaseStructureUpdater.UpdateDatabase(string pathToDatabaseToUpdate) instead.
        /// </summary>
        /// <param name="pathCurrentDB"></param>
        /// <returns>
        /// Any failing result if structure update failed, or DBStructureComparer.CompareResult.MatchPerfect
        /// </returns>
        [Obsolete("Use DatabaseStructureUpdater.UpdateDatabase(string pathToDatabaseToUpdate) instead.")]
        public static DBStructureComparer.CompareResult CheckAndUpdateDBStructure(string pathCurrentDB)
        {
            // Maps the updater's boolean onto the comparer enum: false becomes UpdateFailed and
            // true becomes MatchPerfect. No other CompareResult value comes from here.
            var updater = new DatabaseStructureUpdater();

            if (!updater.UpdateDatabase(pathCurrentDB))
            {
                return DBStructureComparer.CompareResult.UpdateFailed;
            }
            return DBStructureComparer.CompareResult.MatchPerfect;
        }

        /// <summary>
        /// Builds a connection string for the DBMS type currently set on DBA. For PostgreSQL, user
        /// and password are embedded, with port 5432 and pooling on. For SQL Server, integrated
        /// Windows authentication is used, so userName and password are not part of the string. Any
        /// other DBMS type returns an empty string. Example: licensee "abc", user "u1" and the
        /// prefix on give User ID=ABC_u1.
        /// </summary>
        public static string GenerateConnectionString(string server, string database, string userName,
                                                      string password, bool addUserPrefix)
        {
            if (addUserPrefix)
            {
                // The prefix is computed before the DBMS type is checked, so the licence lookup
                // runs for every type and its exceptions reach the caller.
                userName = ToolLicense.GetLicensee((string)ToolSettingsAccess.GetOption("LicenseKey")).ToUpper() + "_" + userName;
            }

            // Starts as an empty string, so an unsupported DBMS type yields an empty string rather
            // than null.
            var connString = string.Empty;
            if (DBA.DBMSType == DatabaseTypes.PostgreSQL)

            {
                // The port is fixed at 5432; the server argument supplies only the host.
                connString = "User ID=" + userName + ";Password=" + password + ";Host=" + server + ";Port=5432;Database=" +
                       database + "; Pooling=true;";
            }

            // This is a separate if rather than else-if, but the two DBMS values exclude each
            // other, so at most one branch assigns.
            if (DBA.DBMSType == DatabaseTypes.SQLServer)
            {
                connString = "Server=" + server + ";Database=" + database + ";Trusted_Connection=True;";
            }
            return connString;
        }

        /// <summary>
        /// For the two server DBMS types, reads the server, database, user and password options and
        /// delegates. For any other type it returns the DBPath option unchanged, which is a file
        /// path, not a connection string.
        /// </summary>
        public static string GenerateConnectionString(bool addUserPrefix)
        {
            if (DBA.DBMSType == DatabaseTypes.PostgreSQL ||
                DBA.DBMSType == DatabaseTypes.SQLServer)
            {
                var dbhost = (string)ToolSettingsAccess.GetOption("DBServerURL");
                var database = (string)ToolSettingsAccess.GetOption("DBServerDB");
                var user = (string)ToolSettingsAccess.GetOption("DBServerUsername");
                var pass = (string)ToolSettingsAccess.GetOption("DBServerPassword");
                return GenerateConnectionString(dbhost, database, user, pass, addUserPrefix);
            }
            return (string)ToolSettingsAccess.GetOption("DBPath");
        }

        /// <summary>
        /// Shows a plain message box naming the required version and returns the DialogResult that
        /// MessageBox.Show gives back.
        /// </summary>
        public static DialogResult ShowUpdateNeededMessage(string minRequiredVersion)
        {
            return MessageBox.Show(string.Format("You need at least version {0} to use this database", minRequiredVersion));
        }


        /// <summary>
        /// Turns arbitrary text into a name made only of ASCII letters, digits and the characters .
        /// - _ +. German umlauts, ß and the degree sign are transliterated first; every other
        /// character, including spaces and path separators, is then dropped. Example: "Müller
        /// 50°/A" becomes "Mueller50degA". Text with no allowed characters gives an empty string.
        /// </summary>
        public static string CreateProperFileName(string fileName)
        {
            StringBuilder newName = new StringBuilder(fileName);
            // This is an explicit ASCII whitelist. Letters such as 'é' or 'ñ' are neither listed
            // here nor transliterated, so they disappear.
            const string allowedChars = "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz.-_+";
            // Only these eight characters are transliterated; each replacement is applied to the
            // whole builder in turn.
            var replList = new Dictionary<string, string> {
                { "ä", "ae"} , 
                { "ö", "oe"} ,
                { "ü", "ue"} , 
                { "Ä", "Ae"} , 
                { "Ö", "Oe"} , 
                { "Ü", "Ue"} , 
                { "ß", "ss"} , 
                { "°", "deg"}
            };

            // Transliteration has to come before filtering; otherwise "ä" would simply be dropped
            // instead of becoming "ae".
            foreach (string key in replList.Keys)
            {
                newName.Replace(key, replList[key]);
            }

            var strBuilder = new StringBuilder();
            char[] newNameChar = new char[newName.Length];
            newName.CopyTo(0, newNameChar, 0, newName.Length);

            foreach (var c in newNameChar)
            {
                // string.Contains with a one-character string is an ordinal search, so the match
                // is exact and case-sensitive.
                if (allowedChars.Contains(c.ToString()))
                {
                    strBuilder.Append(c);
                }
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Writes LDT files for a luminaire by copying existing LDT photometry files and
        /// overwriting selected lines with data from the article, its geometry and its lamps.
        /// Returns how many files were written. For each LEO it can produce a file from the
        /// surface's own LDC, one per lamp with an overriding LDT, and one per equipment with an
        /// overriding LDT. Fixed zero-based line indices are replaced: 8–10 identification, 12–14
        /// case size, 15–16 luminous area, 17–20 C-plane heights, and 25 the lamp set count,
        /// followed by six lines per set from index 26.
        /// </summary>
        public static int ExportLDT(Article luminaire, int langID, string directory, string manufName)
        {
            int exported = 0;

            //Data Item
            List<DataItem> dataItems = ULDEngine.GetDataItems(luminaire);

            // With no data items, no files are written and the result is 0.
            if (dataItems.Count > 0)
            {
                bool dlx4 = false;

                // dlx4 changes which axes are compared. For mounting type values 4 and 64, Z
                // competes with Y for the main length and X becomes the height. Otherwise X
                // competes with Y and Z is the height.
                if (luminaire.MountingNode != null)
                {
                    if (luminaire.MountingNode.DialuxMountingType == 4 || luminaire.MountingNode.DialuxMountingType == 64)
                    {
                        dlx4 = true;
                    }
                }

                #region Export LDT files with own photometry files

                foreach (DataItem dataItem in dataItems)
                {
                    // Each LEO is handled on its own; a single LEO can yield a surface file,
                    // several lamp files and several equipment files.
                    foreach (LEO leo in dataItem.LEOList)
                    {
                        //Check if LDT case is necessary
                        bool ldtCaseNecessary = false;

                        // The surface case is required when the main lamp data has no lamp
                        // photometry file, or when its equipment forbids lamps from overriding
                        // photometry. Lamp data with a null Lamp or Equip does not trigger it
                        // here.
                        if (leo.LampData != null && leo.LampData.Lamp != null && leo.LampData.Equip != null)
                        {
                            if (leo.LampData.Lamp.PhotometryFile == null || !leo.LampData.Equip.LampCanOverridePhotometry)
                            {
                                ldtCaseNecessary = true;
                            }
                        }

                        // Optional lamp data is checked only if the main lamp data did not already
                        // require the case; the first qualifying optional entry ends the search.
                        if (leo.LampDataOptionals != null && !ldtCaseNecessary)
                        {
                            foreach (LampData ld in leo.LampDataOptionals)
                            {
                                if (ld != null)
                                {
                                    if (ld.Lamp.PhotometryFile == null || !ld.Equip.LampCanOverridePhotometry)
                                    {
                                        ldtCaseNecessary = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // Every export below needs the surface and its LDC. The lamp and equipment
                        // blocks sit inside this if as well, so a LEO without a surface LDC
                        // produces no file at all.
                        if (leo.LightEmittingSurface != null && leo.LightEmittingSurface.LDC != null)
                        {
                            // Only an LDC whose file name ends in .ldt, in any letter case, is
                            // copied and patched for the surface case.
                            if (leo.LightEmittingSurface.LDC.FileName.ToLower().EndsWith(".ldt"))
                            {
                                // The surface's own LDT is exported when the surface forbids lamp
                                // override or when some lamp data requires it, as worked out
                                // above.
                                if (!leo.LightEmittingSurface.LampCanOverridePhotometry || ldtCaseNecessary)
                                {
                                    //Create LDT File from real LDT-File
                                    byte[] fileContent = leo.LightEmittingSurface.LDC.BinaryContent;
                                    // Decoded as ASCII, so bytes above 127 become '?'.
                                    var line3 = Encoding.ASCII.GetString(fileContent);
                                    // \r\n must be replaced before a lone \r; otherwise each CRLF
                                    // would turn into two line breaks with an empty line between
                                    // them.
                                    line3 = line3.Replace("\r\n", "\n");
                                    line3 = line3.Replace("\r", "\n");
                                    // A trailing newline in the source yields a final empty
                                    // element, which is written back as an extra empty line.
                                    var output = line3.Split('\n');

                                    // ArrayList allows the in-place RemoveRange and Insert used
                                    // below. Indices are zero-based, so index 25 is the
                                    // twenty-sixth line of the file.
                                    var arrayList = new ArrayList(output);

                                    // Only this surface case replaces the manufacturer line; a
                                    // null manufName becomes an empty line.
                                    arrayList[0] = manufName ?? string.Empty;                                       //Manufacturer Name
                                    // Name and number take langID, so these lines follow the
                                    // export language.
                                    arrayList[8] = luminaire.GetName(langID);                                       //Luminaire Identification
                                    arrayList[9] = luminaire.GetNumber(langID);                                     //Numbers
                                    // The same cleaned string is used for the written file's name,
                                    // without the .ldt extension.
                                    arrayList[10] = CreateProperFileName(luminaire.InternalIdentifier + "-" + leo.LightEmittingSurface.ID); //File Name

                                    // Starts with Y as the main length and X as the width; the
                                    // branches below swap in X or Z when it is larger. Example
                                    // without dlx4: SizeX 1.2 and SizeY 0.3 give main 1.2, sub
                                    // 0.3, mainLum "X". With dlx4: SizeZ 0.5 and SizeY 0.2 give
                                    // main 0.5, sub 0.2, mainLum "Z".
                                    double mainDim = dataItem.Geo.SizeY;
                                    double subDim = dataItem.Geo.SizeX;
                                    var mainLum = "Y";

                                    if (!dlx4)
                                    {
                                        if (dataItem.Geo.SizeX > mainDim)
                                        {
                                            mainDim = dataItem.Geo.SizeX;
                                            subDim = dataItem.Geo.SizeY;
                                            mainLum = "X";
                                        }
                                    }
                                    else
                                    {
                                        if (dataItem.Geo.SizeZ > mainDim)
                                        {
                                            mainDim = dataItem.Geo.SizeZ;
                                            subDim = dataItem.Geo.SizeY;
                                            mainLum = "Z";
                                        }
                                    }

                                    // Sizes are multiplied by 1000 and rounded to whole numbers,
                                    // so 1.2 becomes "1200". In the surface case a zero length
                                    // keeps the file's original line.
                                    if (mainDim != 0.0) { arrayList[12] = (mainDim * 1000).ToString("0"); }//Length of luminiareas                       

                                    // Only the trapezoid, cylindrical and cylcone case shapes get
                                    // a width; every other shape writes "0" to index 13.
                                    if (dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Trapezoid ||
                                        dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Cylindrical ||
                                        dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Cylcone)
                                    {
                                        // A zero width keeps the original line for these shapes in
                                        // this case.
                                        if (subDim != 0.0) { arrayList[13] = (subDim * 1000).ToString("0"); }//Width of luminaire 
                                    }
                                    else
                                    {
                                        arrayList[13] = "0";
                                    }

                                    // The height comes from SizeZ normally and from SizeX under
                                    // dlx4, matching the axis swap above. A zero value keeps the
                                    // original line here.
                                    if (!dlx4)
                                    {
                                        if (dataItem.Geo.SizeZ != 0.0) { arrayList[14] = (dataItem.Geo.SizeZ * 1000).ToString("0"); }//Height of luminaire
                                    }
                                    else
                                    {
                                        if (dataItem.Geo.SizeX != 0.0) { arrayList[14] = (dataItem.Geo.SizeX * 1000).ToString("0"); }
                                    }

                                    // The luminous length is SizeY when Y is the main axis and
                                    // SizeY is non-zero; otherwise SizeX if non-zero; otherwise
                                    // SizeZ if non-zero. If all three are zero, the original line
                                    // stays. Example: mainLum "X" and surface SizeX 1.1 give
                                    // "1100".
                                    if (mainLum == "Y" && leo.LightEmittingSurface.SizeY != 0.0) { arrayList[15] = (leo.LightEmittingSurface.SizeY * 1000).ToString("0"); } //Length of luminous area
                                    else if (leo.LightEmittingSurface.SizeX != 0.0) { arrayList[15] = (leo.LightEmittingSurface.SizeX * 1000).ToString("0"); }  //Length of luminous area
                                    else if (leo.LightEmittingSurface.SizeZ != 0.0) { arrayList[15] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }

                                    // Only rectangular surfaces get a width. The chain prefers
                                    // SizeX when Y is the main axis, falls back to SizeZ whenever
                                    // SizeX is zero, then tries SizeY, then SizeZ. Any other 2D
                                    // shape writes "0".
                                    if (leo.LightEmittingSurface.Shape2D == (int)StructureEnums.LightSurfaceShape2D.Rectangular)
                                    {
                                        if (mainLum == "Y" && leo.LightEmittingSurface.SizeX != 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeX * 1000).ToString("0"); } //Width of luminous area
                                        else if (leo.LightEmittingSurface.SizeX == 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }
                                        else if (leo.LightEmittingSurface.SizeY != 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeY * 1000).ToString("0"); }
                                        else if (leo.LightEmittingSurface.SizeZ != 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }
                                    }
                                    else
                                    {
                                        arrayList[16] = "0";
                                    }

                                    // The four C-plane heights are written, scaled the same way,
                                    // only when CHeights exists; otherwise all four lines become
                                    // "0".
                                    if (leo.LightEmittingSurface.CHeights != null)
                                    {
                                        arrayList[17] = (leo.LightEmittingSurface.HeightC0 * 1000).ToString("0");          //Height of C0-Plane
                                        arrayList[18] = (leo.LightEmittingSurface.HeightC90 * 1000).ToString("0");         //Height of C90-Plane
                                        arrayList[19] = (leo.LightEmittingSurface.HeightC180 * 1000).ToString("0");        //Height of C180-Plane
                                        arrayList[20] = (leo.LightEmittingSurface.HeightC270 * 1000).ToString("0");        //Height of C270-Plane
                                    }
                                    else
                                    {
                                        arrayList[17] = "0";                                                               //Height of C0-Plane
                                        arrayList[18] = "0";                                                               //Height of C90-Plane
                                        arrayList[19] = "0";                                                               //Height of C180-Plane
                                        arrayList[20] = "0";                                                               //Height of C270-Plane
                                    }

                                    //Read number of lamps
                                    var numLampsString = (string)arrayList[25];
                                    numLampsString = numLampsString.Trim();
                                    // The original lamp set count has to be read before any lines
                                    // are removed, because it tells how many set lines follow
                                    // index 25. A non-numeric line throws FormatException out of
                                    // ExportLDT. Example: a count of 2 removes 12 lines, indices
                                    // 26 to 37.
                                    var numLamps = Convert.ToInt32(numLampsString);

                                    //Clean arrayList
                                    arrayList.RemoveRange(26, numLamps * 6);

                                    //Create list of internal used LampData objects
                                    var internalLampDatas = new List<LampData>();
                                    // Rebuilds the lamp set list with the same rule that set
                                    // ldtCaseNecessary: the main lamp data first, then each
                                    // qualifying optional entry in list order.
                                    if (leo.LampData != null && leo.LampData.Lamp != null && leo.LampData.Equip != null)
                                    {
                                        if (leo.LampData.Lamp.PhotometryFile == null || !leo.LampData.Equip.LampCanOverridePhotometry)
                                        {
                                            internalLampDatas.Add(leo.LampData);
                                        }
                                    }
                                    if (leo.LampDataOptionals != null)
                                    {
                                        foreach (LampData ld in leo.LampDataOptionals)
                                        {
                                            if (ld != null)
                                            {
                                                if (ld.Lamp.PhotometryFile == null || !ld.Equip.LampCanOverridePhotometry)
                                                {
                                                    internalLampDatas.Add(ld);
                                                }
                                            }
                                        }
                                    }

                                    // The count line now reflects the rebuilt list, not the
                                    // original file; an empty list writes "0" and inserts no sets.
                                    arrayList[25] = internalLampDatas.Count.ToString("0");//Number of lamp
                                    //Add internalLampDatas
                                    foreach (LampData ld in Enumerable.Reverse(internalLampDatas)) // each set goes in at line 26, so the last one first
                                    {
                                        // Each set adds six lines: lamp count, lamp name, flux,
                                        // colour, colour rendering index and total load. Flux is
                                        // FluxCorrectionFactor × NoLamps × lamp flux, for example
                                        // 0.9 × 2 × 3000 = 5400.
                                        arrayList.Insert(26, ld.Equip.NoLamps.ToString("0"));                                                  //Number of lamps
                                        // Name and colour take langID. These strings are later
                                        // written as ASCII, so non-ASCII characters become '?'.
                                        arrayList.Insert(27, ld.Lamp.GetName(langID));                                                         //Name of luminous flux
                                        arrayList.Insert(28, (ld.Equip.FluxCorrectionFactor * ld.Equip.NoLamps * ld.Lamp.LampData.Flux).ToString("0"));       //Luminous flux
                                        arrayList.Insert(29, ld.Lamp.GetLampColor(langID));                                                    //Lamp Color
                                        arrayList.Insert(30, ld.Lamp.LampData.ColorIndex.ToString("0"));                                       //Color Rendering Index
                                        arrayList.Insert(31, ld.Equip.TotalLoad.ToString("0"));                                                //Total load
                                    }

                                    // Writes all lines as ASCII to directory\<cleaned
                                    // identifier>-<surface ID>.ldt, replacing any existing file of
                                    // that name. ToArray with the string type works because every
                                    // element is a string.
                                    System.IO.File.WriteAllLines(Path.Combine(directory, CreateProperFileName(luminaire.InternalIdentifier + "-" + leo.LightEmittingSurface.ID) + ".ldt"), (string[])arrayList.ToArray(Type.GetType("System.String")), Encoding.ASCII);
                                    exported++;
                                }
                            }

                            #region Lamps with own photometry

                            #region Data from LampData

                            //Create new LDT File from real LDT-File
                            var internalLampDatas1 = new List<LampData>();
                            // Lamp case: the main lamp data qualifies when its lamp has an LDT
                            // photometry file, its equipment lets lamps override, the surface lets
                            // lamps override, and the equipment has no photometry file of its own.
                            // Equipment with its own photometry file is handled by the equipment
                            // block further down.
                            if (leo.LampData != null && leo.LampData.Lamp != null && leo.LampData.Equip != null && leo.LampData.Lamp.PhotometryFile != null)
                            {
                                if (leo.LampData.Equip.LampCanOverridePhotometry && leo.LampData.Lamp.PhotometryFile.FileName.ToLower().EndsWith(".ldt"))
                                {
                                    if (leo.LightEmittingSurface.LampCanOverridePhotometry && leo.LampData.Equip.PhotometryFile == null)
                                    {
                                        internalLampDatas1.Add(leo.LampData);
                                    }
                                }
                            }

                            // The same rule is applied to each optional lamp data entry.
                            if (leo.LampDataOptionals != null)
                            {
                                foreach (LampData ld in leo.LampDataOptionals)
                                {
                                    if (ld != null && ld.Lamp.PhotometryFile != null)
                                    {
                                        if (ld.Equip.LampCanOverridePhotometry && leo.LightEmittingSurface.LampCanOverridePhotometry && ld.Lamp.PhotometryFile.FileName.ToLower().EndsWith(".ldt"))
                                        {
                                            if (ld.Equip.PhotometryFile == null)
                                            {
                                                internalLampDatas1.Add(ld);
                                            }
                                        }
                                    }
                                }
                            }

                            // One file is written per qualifying lamp data entry, named <cleaned
                            // identifier>-<lamp ID>.ldt.
                            foreach (LampData ld in internalLampDatas1)
                            {

                                // The template here is the lamp's own photometry file, not the
                                // surface LDC, and the manufacturer line at index 0 is left as it
                                // is in that file.
                                byte[] fileContent = ld.Lamp.PhotometryFile.BinaryContent;
                                // Same ASCII decoding and line-ending normalisation as in the
                                // surface case.
                                var line3 = Encoding.ASCII.GetString(fileContent);
                                line3 = line3.Replace("\r\n", "\n");
                                line3 = line3.Replace("\r", "\n");
                                var output = line3.Split('\n');

                                var arrayList = new ArrayList(output);

                                arrayList[8] = luminaire.GetName(langID);                                       //Luminaire Identification
                                arrayList[9] = luminaire.GetNumber(langID);                                     //Numbers
                                // The file name line uses the lamp ID, matching the file written
                                // below.
                                arrayList[10] = CreateProperFileName(luminaire.InternalIdentifier + "-" + ld.Lamp.ID); //File Name

                                double mainDim = dataItem.Geo.SizeY;
                                double subDim = dataItem.Geo.SizeX;
                                var mainLum = "Y";

                                if (!dlx4)
                                {
                                    if (dataItem.Geo.SizeX > mainDim)
                                    {
                                        mainDim = dataItem.Geo.SizeX;
                                        subDim = dataItem.Geo.SizeY;
                                        mainLum = "X";
                                    }
                                }
                                else
                                {
                                    if (dataItem.Geo.SizeZ > mainDim)
                                    {
                                        mainDim = dataItem.Geo.SizeZ;
                                        subDim = dataItem.Geo.SizeY;
                                        mainLum = "Z";
                                    }
                                }

                                // Unlike the surface case, zero sizes are written as "0" here
                                // instead of keeping the file's line.
                                arrayList[12] = (mainDim * 1000).ToString("0");                                              //Length of luminaire

                                if (dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Trapezoid ||
                                    dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Cylindrical ||
                                    dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Cylcone)
                                {
                                    arrayList[13] = (subDim * 1000).ToString("0");                                          //Width of luminaire
                                }
                                else
                                {
                                    arrayList[13] = "0";
                                }

                                if (!dlx4)
                                {
                                    // The height again follows dlx4: SizeZ normally, SizeX under
                                    // dlx4.
                                    arrayList[14] = (dataItem.Geo.SizeZ * 1000).ToString("0");                              //Height of luminaire
                                }
                                else
                                {
                                    arrayList[14] = (dataItem.Geo.SizeX * 1000).ToString("0");
                                }

                                // Same length chain as the surface case, except that the final
                                // fallback writes SizeZ even when it is zero.
                                if (mainLum == "Y" && leo.LightEmittingSurface.SizeY != 0.0) { arrayList[15] = (leo.LightEmittingSurface.SizeY * 1000).ToString("0"); } //Length of luminous area
                                else if (leo.LightEmittingSurface.SizeX != 0.0) { arrayList[15] = (leo.LightEmittingSurface.SizeX * 1000).ToString("0"); }  //Length of luminous area
                                else { arrayList[15] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }
                                if (leo.LightEmittingSurface.Shape2D == (int)StructureEnums.LightSurfaceShape2D.Rectangular)
                                {
                                    if (mainLum == "Y" && leo.LightEmittingSurface.SizeX != 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeX * 1000).ToString("0"); } //Width of luminous area
                                    else if (leo.LightEmittingSurface.SizeX == 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }
                                    else if (leo.LightEmittingSurface.SizeY != 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeY * 1000).ToString("0"); }
                                    else { arrayList[16] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }
                                }
                                else
                                {
                                    arrayList[16] = "0";
                                }
                                if (leo.LightEmittingSurface.CHeights != null)
                                {
                                    arrayList[17] = (leo.LightEmittingSurface.HeightC0 * 1000).ToString("0");                                               //Height of C0-Plane
                                    arrayList[18] = (leo.LightEmittingSurface.HeightC90 * 1000).ToString("0");                                              //Height of C90-Plane
                                    arrayList[19] = (leo.LightEmittingSurface.HeightC180 * 1000).ToString("0");                                             //Height of C180-Plane
                                    arrayList[20] = (leo.LightEmittingSurface.HeightC270 * 1000).ToString("0");                                             //Height of C270-Plane
                                }
                                else
                                {
                                    arrayList[17] = "0";                                                                                                      //Height of C0-Plane
                                    arrayList[18] = "0";                                                                                                      //Height of C90-Plane
                                    arrayList[19] = "0";                                                                                                      //Height of C180-Plane
                                    arrayList[20] = "0";                                                                                                      //Height of C270-Plane
                                }

                                //Read number of lamps
                                var numLampsString = (string)arrayList[25];
                                numLampsString = numLampsString.Trim();
                                // Same read-and-remove of the original lamp sets as in the surface
                                // case. A count larger than the number of lines that follow makes
                                // RemoveRange throw ArgumentException.
                                var numLamps = Convert.ToInt32(numLampsString);

                                //Clean arrayList
                                arrayList.RemoveRange(26, numLamps * 6);

                                // Exactly one set is written, describing this lamp data entry
                                // alone.
                                arrayList[25] = "1";                                                         //Number of lamp
                                //Add internalLampDatas1
                                #region Own Code
                                arrayList.Insert(26, ld.Equip.NoLamps.ToString("0"));                                               //Number of lamps
                                arrayList.Insert(27, ld.Lamp.GetName(langID));                                                      //Name of luminous flux
                                // Flux for the single set, for example 1.0 × 1 × 1800 = 1800.
                                arrayList.Insert(28, (ld.Equip.FluxCorrectionFactor * ld.Equip.NoLamps * ld.Lamp.LampData.Flux).ToString("0"));    //Luminous flux
                                arrayList.Insert(29, ld.Lamp.GetLampColor(langID));                                                 //Lamp Color
                                arrayList.Insert(30, ld.Lamp.LampData.ColorIndex.ToString("0"));										//Color Rendering Index
                                arrayList.Insert(31, ld.Equip.TotalLoad.ToString("0"));                                             //Total load
                                #endregion

                                // The file name uses the lamp ID, matching the name placed at
                                // index 10.
                                System.IO.File.WriteAllLines(Path.Combine(directory, CreateProperFileName(luminaire.InternalIdentifier + "-" + ld.Lamp.ID) + ".ldt"), (string[])arrayList.ToArray(Type.GetType("System.String")), Encoding.ASCII);
                                exported++;
                            }
                            #endregion

                            #region Data from ResourceData

                            // Equipment case: lamp data qualifies when its equipment has an LDT
                            // photometry file and both the equipment and the surface allow lamps
                            // to override.
                            var internalLampDatas2 = new List<LampData>();
                            if (leo.LampData != null && leo.LampData.Lamp != null && leo.LampData.Equip != null && leo.LampData.Equip.PhotometryFile != null)
                            {
                                if (leo.LampData.Equip.LampCanOverridePhotometry && leo.LampData.Equip.PhotometryFile.FileName.ToLower().EndsWith(".ldt") && leo.LightEmittingSurface.LampCanOverridePhotometry)
                                {
                                    internalLampDatas2.Add(leo.LampData);
                                }
                            }
                            if (leo.LampDataOptionals != null)
                            {
                                foreach (LampData ld in leo.LampDataOptionals)
                                {
                                    if (ld != null && ld.Equip.PhotometryFile != null)
                                    {
                                        if (ld.Equip.LampCanOverridePhotometry && leo.LightEmittingSurface.LampCanOverridePhotometry && ld.Equip.PhotometryFile.FileName.ToLower().EndsWith(".ldt"))
                                        {
                                            internalLampDatas2.Add(ld);
                                        }
                                    }
                                }
                            }

                            // Groups the qualifying lamps by equipment ID, so that one file per
                            // equipment can list every distinct lamp used with it. Example: (equip
                            // 5, lamp A), (5, B), (5, A), (7, C) give 5 → [A, B] and 7 → [C].
                            // List.Contains decides what counts as distinct.
                            var equipList = new Dictionary<int, List<LampGeometry>>();

                            foreach (LampData ld in internalLampDatas2)
                            {
                                if (equipList.ContainsKey(ld.Equip.ID))
                                {
                                    if (equipList[ld.Equip.ID] != null)
                                    {
                                        if (!equipList[ld.Equip.ID].Contains(ld.Lamp))
                                        {
                                            equipList[ld.Equip.ID].Add(ld.Lamp);
                                        }
                                    }
                                    else
                                    {
                                        equipList[ld.Equip.ID] = new List<LampGeometry>();
                                        equipList[ld.Equip.ID].Add(ld.Lamp);
                                    }
                                }
                                else
                                {
                                    var lampgeos = new List<LampGeometry>();
                                    lampgeos.Add(ld.Lamp);
                                    equipList.Add(ld.Equip.ID, lampgeos);
                                }
                            }

                            // Records the equipment IDs already written, so the loop below
                            // produces at most one file per equipment even though it visits every
                            // lamp data entry.
                            var exportedEquipments = new List<int>();

                            // Lamp data is visited in list order, so the first entry for each
                            // equipment supplies NoLamps, FluxCorrectionFactor and TotalLoad for
                            // that file.
                            foreach (LampData ld in internalLampDatas2)
                            {
                                if (!exportedEquipments.Contains(ld.Equip.ID))
                                {
                                    // The template is the equipment's photometry file; sizes and
                                    // heights are taken from the data item and the surface exactly
                                    // as in the lamp case.
                                    byte[] fileContent = ld.Equip.PhotometryFile.BinaryContent;
                                    var line3 = Encoding.ASCII.GetString(fileContent);
                                    line3 = line3.Replace("\r\n", "\n");
                                    line3 = line3.Replace("\r", "\n");
                                    var output = line3.Split('\n');

                                    var arrayList = new ArrayList(output);

                                    arrayList[8] = luminaire.GetName(langID);                                       //Luminaire Identification
                                    arrayList[9] = luminaire.GetNumber(langID);                                     //Numbers
                                    // The file name line uses the equipment ID.
                                    arrayList[10] = CreateProperFileName(luminaire.InternalIdentifier + "-" + ld.Equip.ID); //File Name

                                    var mainDim = dataItem.Geo.SizeY;
                                    var subDim = dataItem.Geo.SizeX;
                                    var mainLum = "Y";

                                    if (!dlx4)
                                    {
                                        if (dataItem.Geo.SizeX > mainDim)
                                        {
                                            mainDim = dataItem.Geo.SizeX;
                                            subDim = dataItem.Geo.SizeY;
                                            mainLum = "X";
                                        }
                                    }
                                    else
                                    {
                                        if (dataItem.Geo.SizeZ > mainDim)
                                        {
                                            mainDim = dataItem.Geo.SizeZ;
                                            subDim = dataItem.Geo.SizeY;
                                            mainLum = "Z";
                                        }
                                    }

                                    arrayList[12] = (mainDim * 1000).ToString("0");                                              //Length of luminaire

                                    if (dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Trapezoid || dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Cylindrical || dataItem.Geo.Shape3D == (int)StructureEnums.CaseShape.Cylcone)
                                    {
                                        arrayList[13] = (subDim * 1000).ToString("0");                                          //Width of luminaire
                                    }
                                    else
                                    {
                                        arrayList[13] = "0";
                                    }

                                    if (!dlx4)
                                    {
                                        arrayList[14] = (dataItem.Geo.SizeZ * 1000).ToString("0");                              //Height of luminaire
                                    }
                                    else
                                    {
                                        arrayList[14] = (dataItem.Geo.SizeX * 1000).ToString("0");
                                    }

                                    if (mainLum == "Y" && leo.LightEmittingSurface.SizeY != 0.0) { arrayList[15] = (leo.LightEmittingSurface.SizeY * 1000).ToString("0"); } //Length of luminous area
                                    else if (leo.LightEmittingSurface.SizeX != 0.0) { arrayList[15] = (leo.LightEmittingSurface.SizeX * 1000).ToString("0"); }  //Length of luminous area
                                    else { arrayList[15] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }

                                    if (leo.LightEmittingSurface.Shape2D == (int)StructureEnums.LightSurfaceShape2D.Rectangular)
                                    {
                                        if (mainLum == "Y" && leo.LightEmittingSurface.SizeX != 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeX * 1000).ToString("0"); } //Width of luminous area
                                        else if (leo.LightEmittingSurface.SizeX == 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }
                                        else if (leo.LightEmittingSurface.SizeY != 0.0) { arrayList[16] = (leo.LightEmittingSurface.SizeY * 1000).ToString("0"); }
                                        else { arrayList[16] = (leo.LightEmittingSurface.SizeZ * 1000).ToString("0"); }
                                    }
                                    else
                                    {
                                        arrayList[16] = "0";
                                    }

                                    if (leo.LightEmittingSurface.CHeights != null)
                                    {
                                        arrayList[17] = (leo.LightEmittingSurface.HeightC0 * 1000).ToString("0");                                               //Height of C0-Plane
                                        arrayList[18] = (leo.LightEmittingSurface.HeightC90 * 1000).ToString("0");                                              //Height of C90-Plane
                                        arrayList[19] = (leo.LightEmittingSurface.HeightC180 * 1000).ToString("0");                                             //Height of C180-Plane
                                        arrayList[20] = (leo.LightEmittingSurface.HeightC270 * 1000).ToString("0");
                                    }
                                    else
                                    {
                                        arrayList[17] = "0";                                                                                                      //Height of C0-Plane
                                        arrayList[18] = "0";                                                                                                      //Height of C90-Plane
                                        arrayList[19] = "0";                                                                                                      //Height of C180-Plane
                                        arrayList[20] = "0";                                                                                                      //Height of C270-Plane
                                    }

                                    //Read number of lamps
                                    var numLampsString = (string)arrayList[25];
                                    numLampsString = numLampsString.Trim();
                                    var numLamps = Convert.ToInt32(numLampsString);

                                    //Clean arrayList
                                    arrayList.RemoveRange(26, numLamps * 6);

                                    // equipList holds every equipment ID from internalLampDatas2,
                                    // because it was built from the same list.
                                    if (equipList.ContainsKey(ld.Equip.ID))
                                    {
                                        // The set count is the number of distinct lamps for the
                                        // equipment. Each set repeats the equipment's NoLamps,
                                        // FluxCorrectionFactor and TotalLoad, but takes its name,
                                        // flux, colour and colour rendering index from its own
                                        // lamp.
                                        arrayList[25] = equipList[ld.Equip.ID].Count.ToString("0");//Number of lamp
                                                                                                   //Add internalLampDatas
                                        foreach (LampGeometry lg in Enumerable.Reverse(equipList[ld.Equip.ID])) // each set goes in at line 26, so the last one first
                                        {
                                            arrayList.Insert(26, ld.Equip.NoLamps.ToString("0"));                                             //Number of lamps
                                            arrayList.Insert(27, lg.GetName(langID));                                                         //Name of luminous flux
                                            // Flux combines the equipment's factor and lamp count
                                            // with each lamp's own flux, for example 0.8 × 4 ×
                                            // 1200 = 3840.
                                            arrayList.Insert(28, (ld.Equip.FluxCorrectionFactor * ld.Equip.NoLamps * lg.LampData.Flux).ToString("0"));         //Luminous flux
                                            arrayList.Insert(29, lg.GetLampColor(langID));                                                    //Lamp Color
                                            arrayList.Insert(30, lg.LampData.ColorIndex.ToString("0"));													//Color Rendering Index
                                            arrayList.Insert(31, ld.Equip.TotalLoad.ToString("0"));                                           //Total load
                                        }

                                        // Named after the equipment ID. The ID is recorded only
                                        // after the write, and an exception from the write leaves
                                        // ExportLDT altogether.
                                        System.IO.File.WriteAllLines(Path.Combine(directory, CreateProperFileName(luminaire.InternalIdentifier + "-" + ld.Equip.ID) + ".ldt"), (string[])arrayList.ToArray(Type.GetType("System.String")), Encoding.ASCII);
                                        exported++;
                                        exportedEquipments.Add(ld.Equip.ID);
                                    }
                                }
                            }

                            #endregion

                            #endregion
                        }
                    }
                }

                #endregion
            }
            // The total counts surface, lamp and equipment files across all data items and LEOs.
            return exported;
        }

        /// <summary>
        /// Draws the whole source stretched into a new bitmap of exactly the destination size,
        /// using the given interpolation mode. For JPEG sources, the property items are first
        /// copied onto the new bitmap. The caller owns the returned bitmap and should dispose it.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap source, int DestinationWidth, int DestinationHeight, InterpolationMode interpolMode)
        {
            // The bitmap is created before the null check, so a null source still returns a blank
            // image of the requested size. Non-positive sizes make the Bitmap constructor throw
            // ArgumentException.
            var bitmap = new Bitmap(DestinationWidth, DestinationHeight);
            if (source == null) return bitmap;
            if (source.RawFormat == ImageFormat.Jpeg)
            {
                // Property items are copied unchanged, one at a time, with SetPropertyItem.
                foreach (PropertyItem p in source.PropertyItems)
                {
                    bitmap.SetPropertyItem(p);
                }
            }


            // The Graphics object is disposed before the bitmap is returned, so drawing is
            // finished by then.
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.InterpolationMode = interpolMode;
                // The source rectangle covers the whole image in pixels and the destination covers
                // the whole new bitmap, so the aspect ratio follows the requested size.
                graphics.DrawImage(source, new Rectangle(0, 0, DestinationWidth, DestinationHeight),
                                    new Rectangle(0, 0, source.Width, source.Height), GraphicsUnit.Pixel);
            }
            return bitmap;
        }

        #region DataGridView and DataTable Filter, Search and Export

        /// <summary>
        /// Resets DataGridView Filter
        /// </summary>
        /// <param name="dGV">DataGridView whose row visibility should be reseted to be true</param>
        public static void ResetFilter(DataGridView dGV)
        {
            // Acts only on a non-null grid that has rows. Binding is suspended on both the
            // parent's and the grid's binding context for the data source, and every row is made
            // visible. An exception for a single row is ignored, so the remaining rows are still
            // shown.
            if (dGV != null && dGV.Rows.Count > 0)
            {
                #region Reset rows
                // Layout is suspended for the loop, so the grid does not lay itself out again for
                // each row.
                dGV.SuspendLayout();

                // ReSharper disable once PossibleNullReferenceException
                dGV.Parent.BindingContext[dGV.DataSource].SuspendBinding();
                // ReSharper disable once PossibleNullReferenceException
                dGV.BindingContext[dGV.DataSource].SuspendBinding();

                foreach (DataGridViewRow row in dGV.Rows)
                {
                    try
                    {
                        row.Visible = true;
                    }
                    catch
                    {
                    }
                }

                // Binding is resumed in the reverse order of the suspend calls.
                dGV.BindingContext[dGV.DataSource].ResumeBinding();
                dGV.Parent.BindingContext[dGV.DataSource].ResumeBinding();

                dGV.ResumeLayout();
                #endregion
            }
        }

        /// <summary>
        /// Sets DataGridViewRows.Visible to false if a Cell Value do not match the specified criteria
        /// </summary>
        /// <param name="value">Filter String Value</param>
        /// <param name="criteriaColIndex">Column Index to search for</param>
        /// <param name="dGV">DataGridView to filter</param>
        /// <param name="contains">
        /// If true only row less or equal to value.Lenght count will be displayed, positive filter
        /// If false all rows will be hidden that match value, negative filter</param>
        /// <param name="casesensitive">
        /// If true filter to value, Upper and LowerCase
        /// If false filter to value, ignore Upper and LowerCase</param>
        public static void FilterGrid(string value, int criteriaColIndex, DataGridView dGV, bool contains, bool casesensitive)
        {
            // Hides rows whose cell in criteriaColIndex does not match value. Rows already hidden
            // are left alone, so successive calls narrow the grid until ResetFilter shows every
            // row again. With contains true, rows whose cell contains value are kept; with false,
            // only exact matches. Example: value "led" and cell "LED Panel", case-insensitive:
            // contains keeps the row, exact match hides it. An empty or null value returns before
            // anything is suspended.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            #region Reset rows

            // Requires a grid with a Parent and a DataSource binding; a null dGV or Parent throws
            // NullReferenceException here.
            dGV.SuspendLayout();

            // ReSharper disable once PossibleNullReferenceException
            dGV.Parent.BindingContext[dGV.DataSource].SuspendBinding();
            // ReSharper disable once PossibleNullReferenceException
            dGV.BindingContext[dGV.DataSource].SuspendBinding();

            #endregion

            // The case-insensitive branch lowercases both sides with the current culture.
            if (!casesensitive)
            {
                foreach (DataGridViewRow row in dGV.Rows)
                {
                    if (row.Visible)
                    {
                        if (contains)
                        {
                            // Every cell Value in the column must be non-null, because ToString is
                            // called outside the try; only failures of the Visible assignment are
                            // ignored.
                            if (!row.Cells[criteriaColIndex].Value.ToString().ToLower().Contains(value.ToLower()))
                            {
                                try
                                {
                                    row.Visible = false;
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            // Exact matching compares the whole cell text, so "LED" matches "led"
                            // here but "LED Panel" does not.
                            if (row.Cells[criteriaColIndex].Value.ToString().ToLower() != value.ToLower())
                            {
                                try
                                {
                                    row.Visible = false;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (DataGridViewRow row in dGV.Rows)
                {
                    if (row.Visible)
                    {
                        if (contains)
                        {
                            // The case-sensitive branch uses ordinal Contains and plain string
                            // inequality.
                            if (!row.Cells[criteriaColIndex].Value.ToString().Contains(value))
                            {
                                try
                                {
                                    row.Visible = false;
                                }
                                catch
                                {
                                }
                            }
                        }
                        else
                        {
                            if (row.Cells[criteriaColIndex].Value.ToString() != value)
                            {
                                try
                                {
                                    row.Visible = false;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }

            dGV.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.Parent.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.ResumeLayout();
        }

        /// <summary>
        /// Sets DataGridViewRows.Visible to false if a Cell Value do not match the specified criteria
        /// </summary>
        /// <param name="values">Filter Values as List of Integer</param>
        /// <param name="criteriaColIndex">Column Index to search for</param>
        /// <param name="dGV">DataGridView to filter</param>
        public static void FilterGrid(List<int> values, int criteriaColIndex, DataGridView dGV)
        {
            #region Reset rows

            // Hides every visible row whose cell, converted with Convert.ToInt32, is not in
            // values. An empty list hides all visible rows. A DBNull or non-numeric cell throws,
            // because the conversion happens outside the try.
            dGV.SuspendLayout();

            // ReSharper disable once PossibleNullReferenceException
            dGV.Parent.BindingContext[dGV.DataSource].SuspendBinding();
            // ReSharper disable once PossibleNullReferenceException
            dGV.BindingContext[dGV.DataSource].SuspendBinding();

            #endregion

            foreach (DataGridViewRow row in dGV.Rows)
            {
                if (row.Visible)
                {
                    // List.Contains is a linear search, so the cost grows with rows times values.
                    if (!values.Contains(Convert.ToInt32(row.Cells[criteriaColIndex].Value)))
                    {
                        try
                        {
                            row.Visible = false;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            dGV.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.Parent.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.ResumeLayout();
        }


        /// <summary>
        /// Sets DataGridViewRows.Visible to false if a Cell Value match one of the specified criteria of ALL criterias
        /// </summary>
        /// <param name="filterCrits">List of KeyValuePair (value, column) representing filter criterias</param>
        /// <param name="dGV">DataGridView to filter</param>
        /// <param name="contains">
        /// If true only row less or equal to value.Lenght count will be displayed, positive filter
        /// If false all rows will be hidden that match value, negative filter</param>
        /// <param name="casesensitive">
        /// If true filter to value, Upper and LowerCase
        /// If false filter to value, ignore Upper and LowerCase</param>
        public static void FilterGridExtended(List<KeyValuePair<string, int>> filterCrits, DataGridView dGV, bool contains, bool casesensitive)
        {
            #region Reset rows

            // Applies several (value, column) criteria together: a visible row stays only if it
            // satisfies every criterion whose value is non-empty, and the first failing criterion
            // hides the row and stops the checks. contains and casesensitive apply to all criteria
            // alike. Example: with criteria ("a", 1) and ("x", 2) and contains true, a row whose
            // column 2 lacks "x" is hidden even if column 1 has "a".
            dGV.SuspendLayout();

            // ReSharper disable once PossibleNullReferenceException
            dGV.Parent.BindingContext[dGV.DataSource].SuspendBinding();
            // ReSharper disable once PossibleNullReferenceException
            dGV.BindingContext[dGV.DataSource].SuspendBinding();

            #endregion

            // Declared outside the loops and reassigned for each criterion; no value carries over
            // between rows.
            string filterVal;
            int filterCol;
            if (!casesensitive)
            {
                foreach (DataGridViewRow row in dGV.Rows)
                {
                    if (row.Visible)
                    {
                        foreach (KeyValuePair<string, int> kv in filterCrits)
                        {
                            // Criteria with a null or empty value are skipped, so a list of only
                            // empty values hides nothing.
                            if (!string.IsNullOrEmpty(kv.Key))
                            {
                                filterVal = kv.Key;
                                filterCol = kv.Value;
                                if (contains)
                                {
                                    if (!row.Cells[filterCol].Value.ToString().ToLower().Contains(filterVal.ToLower()))
                                    {
                                        try
                                        {
                                            row.Visible = false;
                                            // The break follows the Visible assignment inside the
                                            // try, so if hiding throws, the loop goes on to the
                                            // next criterion.
                                            break;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    if (row.Cells[filterCol].Value.ToString().ToLower() != filterVal.ToLower())
                                    {
                                        try
                                        {
                                            row.Visible = false;
                                            break;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (DataGridViewRow row in dGV.Rows)
                {
                    if (row.Visible)
                    {
                        foreach (KeyValuePair<string, int> kv in filterCrits)
                        {
                            if (!string.IsNullOrEmpty(kv.Key))
                            {

                                filterVal = kv.Key;
                                filterCol = kv.Value;
                                if (contains)
                                {
                                    if (!row.Cells[filterCol].Value.ToString().Contains(filterVal))
                                    {
                                        try
                                        {
                                            row.Visible = false;
                                            break;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    if (row.Cells[filterCol].Value.ToString() != filterVal)
                                    {
                                        try
                                        {
                                            row.Visible = false;
                                            break;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            dGV.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.Parent.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.ResumeLayout();
        }

        /// <summary>
        /// Sets DataGridViewRows.Visible to false if a Cell Value match one of the specified criteria of ALL criterias
        /// </summary>
        /// <param name="status">Status Flag</param>
        /// <param name="statusColIndex">Status Column Index</param>
        /// <param name="dGV">DataGridView to filter</param>
        public static void FilterGridByStatus(List<KeyValuePair<ArticleStatus, int>> status, int statusColIndex, DataGridView dGV)
        {
            #region Reset rows

            // Filters on a bit-flag status column. For each (flag, sign) pair, a negative sign
            // hides rows that have all bits of the flag set, a positive sign hides rows missing
            // any of them, and zero has no effect. Example: status 6 with flag 4 is hidden under
            // sign -1 and kept under +1; with flag 1, sign +1 hides it.
            dGV.SuspendLayout();

            // ReSharper disable once PossibleNullReferenceException
            dGV.Parent.BindingContext[dGV.DataSource].SuspendBinding();
            // ReSharper disable once PossibleNullReferenceException
            dGV.BindingContext[dGV.DataSource].SuspendBinding();

            #endregion

            foreach (DataGridViewRow row in dGV.Rows)
            {
                UInt64 tmpStatus;
                // Rows with a DBNull status and rows already hidden are skipped before conversion,
                // so no row is ever shown again by this method.
                if (row.Cells[statusColIndex].Value != DBNull.Value && row.Visible)
                {
                    tmpStatus = Convert.ToUInt64(row.Cells[statusColIndex].Value);
                    foreach (KeyValuePair<ArticleStatus, int> kv in status)
                    {
                        if (kv.Value < 0)
                        {
                            if (((long)tmpStatus & (int)kv.Key) == (int)kv.Key)
                            {
                                try
                                {
                                    row.Visible = false;
                                    // continue only skips the rest of this pair's checks. Later
                                    // pairs are still evaluated for the now hidden row, and they
                                    // can only hide it again.
                                    continue;
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (kv.Value > 0)
                        {
                            if (((long)tmpStatus & (int)kv.Key) != (int)kv.Key)
                            {
                                try
                                {
                                    row.Visible = false;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }

            dGV.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.Parent.BindingContext[dGV.DataSource].ResumeBinding();
            dGV.ResumeLayout(true);
        }

        #region CSV ex- and import
        /// <summary>
        /// Exports a DataTable structure to CSV File. All image columns will be omitted and all 
        /// text column values have a character restriction of 250.
        /// </summary>
        /// <param name="fileName">Path to target CSV file</param>
        /// <param name="dataTable">DataTable to export</param>
        /// <param name="dataBaseFile">current working Database file the DataTable values were selected from</param>
        /// <param name="useBOM">set useBOM to export with BOM</param>
        public static void ExportCSV(string fileName, DataTable dataTable, string dataBaseFile, bool useBOM)
        {
            // Writes a header of quoted captions separated by ';', then one quoted line per row.
            // Int cells are written as numbers and DBNull as empty; every other cell is cast to
            // string directly. The DBA is only used for over-long cells, and its connection is
            // open just around the row loop.
            var dBA = new DBA(dataBaseFile);

            var allLines = new List<string>();
            string tmpLine = string.Empty;

            #region write column header
            foreach (DataColumn col in dataTable.Columns)
            {
                // A caption's own quotes are doubled: Name "A" becomes "Name ""A""" followed by
                // ';'. The trailing separator is trimmed after the loop.
                tmpLine += "\"" + col.Caption.Replace("\"", "\"\"") + "\";";
            }
            tmpLine = tmpLine.TrimEnd(';');
            allLines.Add(tmpLine);
            #endregion

            #region write lines

            dBA.OpenDBConnection();
            foreach (DataRow row in dataTable.Rows)
            {
                tmpLine = string.Empty;
                for (int col = 0; col < dataTable.Columns.Count; col++)
                {
                    string cellValue;
                    // Only int, DBNull and string cells are handled; any other type fails at the
                    // string cast.
                    if (row[col] is int)
                    {
                        cellValue = ((int)row[col]).ToString();
                    }
                    else if (row[col] is DBNull)
                    {
                        cellValue = string.Empty;
                    }
                    else
                    {
                        cellValue = (string)row[col] ?? string.Empty;
                    }
                    // Values longer than 250 characters are replaced by the language-dependent
                    // content looked up with the row's first column as ID and the column caption
                    // parsed as an integer. A non-numeric caption throws FormatException here, and
                    // a null Content keeps the long value.
                    if (cellValue.Length > 250)
                    {
                        // ReSharper disable once SpecifyACultureInStringConversionExplicitly
                        var shorten = dBA.GetLanguageDependentInformation((int)row[0], Convert.ToInt32(dataTable.Columns[col].Caption), false).Content;
                        if (shorten != null)
                        {
                            cellValue = shorten;
                        }
                    }
                    // Quotes inside values become apostrophes rather than being doubled, so every
                    // cell stays one quoted field without escapes.
                    cellValue = cellValue.Replace("\"", "'");
                    tmpLine += "\"" + cellValue + "\";";
                }
                tmpLine = tmpLine.TrimEnd(';');
                allLines.Add(tmpLine);
            }
            dBA.CloseDBConnection();


            #endregion

            var file = new StringBuilder();

            // AppendLine ends each line with Environment.NewLine.
            foreach (string l in allLines)
            {
                file.AppendLine(l);
            }

            // Encoding.GetBytes never emits a preamble, so the byte order mark EF BB BF is
            // prepended by hand, and only when useBOM is set.
            var utf8WithBOM = new UTF8Encoding();

            var content = new List<byte>();
            if (useBOM)
            {
                content.AddRange(new byte[] { 0xEF, 0xBB, 0xBF });
            }
            content.AddRange(utf8WithBOM.GetBytes(file.ToString()));
            Bytes2File(content.ToArray(), fileName);
        }
        #endregion
        #endregion

        /// <summary>
        /// Resize the image to the specified width and height.
        /// </summary>
        /// <param name="source">The image to resize.</param>
        /// <param name="width">The width to resize to.</param>
        /// <param name="height">The height to resize to.</param>
        /// <returns>The resized image.</returns>
        public static Image ResizeImage(Image source, int width, int height)
        {
            // Delegates to Imaging.ScaleImage; ResizeImageToSave uses this for every shrinking
            // step.
            return Imaging.ScaleImage(source, width, height);
        }

        /// <summary>
        /// Recompresses file.BinaryContent as JPEG until it is no larger than maximumFileSize
        /// bytes, changing the File object in place. If a JPEG at minimumQuality already fits,
        /// quality is searched downward from 100. Otherwise the image shrinks by 10% per step at
        /// minimumQuality until it fits, and is then rendered once more from an unshrunk clone at
        /// the final size. The file name gets a .jpg suffix when it lacks one.
        /// </summary>
        public static void ResizeImageToSave(long maximumFileSize, long minimumQuality, ref File file)
        {
            // A null File returns at once; the ref parameter itself is never reassigned.
            if (file == null) return;
            var fileContent = file.BinaryContent;
            if (file != null && file.BinaryContent != null)
            {
                var result = fileContent;
                // Files at or below the limit keep their bytes and name unchanged, even if they
                // are not JPEG.
                if (result.LongLength > maximumFileSize)
                {
                    // search for 100% quality and resize within 
                    long movingQuality = 100;
                    // use already resized picture in mem as 'basis', it cannot be enlarged later on...
                    var imgFile = new MemoryStream(result);
                    // Image.FromStream needs its stream for the image's lifetime, so imgFile is
                    // disposed only at the end.
                    var pic = Image.FromStream(imgFile);

                    var pic2 = new MemoryStream();
                    var encoderParameters = new EncoderParameters(1);
                    encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                                                      minimumQuality);
                    // This first probe at minimum quality picks the strategy: if even that result
                    // is too large, quality alone cannot meet the limit and the image has to
                    // shrink.
                    pic.Save(pic2, GetEncoderInfo("image/jpeg"), encoderParameters);
                    var contentnew = pic2.ToArray();

                    if (contentnew.LongLength < maximumFileSize)
                    {
                        // increase quality, within minimum and maximum settings
                        pic2 = new MemoryStream();
                        encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                                                          movingQuality);
                        pic.Save(pic2, GetEncoderInfo("image/jpeg"), encoderParameters);
                        contentnew = pic2.ToArray();
                        // Example: limit 200000 bytes, minimum 60, and 350000 bytes at quality
                        // 100. The loop re-encodes with falling quality until the result fits or
                        // quality reaches 60.
                        while (contentnew.LongLength > maximumFileSize && movingQuality > minimumQuality)
                        {
                            pic2 = new MemoryStream();
                            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, movingQuality--);
                            pic.Save(pic2, GetEncoderInfo("image/jpeg"), encoderParameters);
                            contentnew = pic2.ToArray();
                        }
                    }
                    else
                    {
                        // restore min quality
                        movingQuality = minimumQuality;
                        var nextWidth = pic.Width;
                        var nextHeight = pic.Height;
                        // keep basis image...
                        var pic3 = (Image)pic.Clone();
                        // resize, decrease quality, while file size is still too big
                        while (contentnew.LongLength > maximumFileSize)
                        {
                            pic2 = new MemoryStream();
                            // Each pass scales both sides by 0.9 and truncates, e.g. 1000×800 →
                            // 900×720 → 810×648, and re-encodes at minimum quality. pic holds the
                            // previous smaller image, so each pass scales an already scaled image.
                            nextWidth = (int)(nextWidth * 0.9);
                            nextHeight = (int)(nextHeight * 0.9);
                            pic = ResizeImage(pic, nextWidth, nextHeight);
                            encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality,
                                                                              movingQuality);
                            pic.Save(pic2, GetEncoderInfo("image/jpeg"), encoderParameters);
                            contentnew = pic2.ToArray();
                        }
                        // create last file with minimum size and minimum quality
                        pic2 = new MemoryStream();
                        // The last image is scaled from pic3, the clone of the loaded picture, at
                        // the final dimensions, so it is scaled once from the loaded image rather
                        // than from the chain of intermediate images.
                        pic = ResizeImage(pic3, nextWidth, nextHeight);
                        encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, movingQuality);
                        pic.Save(pic2, GetEncoderInfo("image/jpeg"), encoderParameters);
                        contentnew = pic2.ToArray();
                    }
                    // dispose
                    imgFile.Dispose();
                    pic2.Dispose();
                    pic.Dispose();

                    // The new bytes are JPEG, hence the extension handling below; a file with an
                    // empty name keeps its empty name.
                    file.BinaryContent = contentnew;

                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        // Example: "photo.png" becomes "photo.png.jpg", while "PHOTO.JPG" is kept,
                        // because the check lowercases the name.
                        if (!file.FileName.ToLower().EndsWith(".jpg"))
                        {
                            file.FileName = file.FileName + ".jpg";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search over the installed encoders for an exact MIME type match; returns null
        /// when none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            for (j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        /// <summary>
        /// Treats ',' as a decimal separator by turning it into '.' and parsing with the invariant
        /// culture, so "1,5" and "1.5" both give 1.5. "1.234,5" becomes "1.234.5", which fails and
        /// returns false with value 0. Null text also lands in the catch.
        /// </summary>
        public static bool ParseToDouble(string text, out double value)
        {
            var success = true;
            try
            {
                value = Double.Parse((text).Replace(',', '.'), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                value = 0;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Guesses a file's encoding from its first four bytes by matching a fixed set of prefixes;
        /// some are byte order marks and others are plain leading characters. Returns false with
        /// Encoding.Default when no prefix matches or the stream cannot seek. The file is opened
        /// read-only with read sharing and closed before returning. A missing file throws from the
        /// FileStream constructor.
        /// </summary>
        public static bool DetectFileEncoding(string filepath, out Encoding enc)
        {
            var success = true;
            using (var file = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (file.CanSeek)
                {
                    var ucs4Cdata = new Byte[4];
                    // Read may return fewer than four bytes for a short file; the unread positions
                    // stay 0 and still take part in the comparisons.
                    file.Read(ucs4Cdata, 0, 4);

                    // Each branch compares fixed bytes at fixed positions, and the first match
                    // wins.
                    if (ucs4Cdata[0] == 0x00 && ucs4Cdata[1] == 0x00 && ucs4Cdata[2] == 0x00 && ucs4Cdata[3] == 0x00)
                    {
                        enc = Encoding.UTF7;
                    }
                    else if (ucs4Cdata[0] == 0xEF && ucs4Cdata[1] == 0xBB && ucs4Cdata[2] == 0xBF)
                    {
                        // EF BB BF is the UTF-8 byte order mark; only three bytes are compared, so
                        // the fourth can be anything.
                        enc = Encoding.UTF8;
                    }
                    else if (ucs4Cdata[0] == '-' && ucs4Cdata[1] == ' ' && ucs4Cdata[2] == 0xC3 && ucs4Cdata[3] == 0xB6)
                    {
                        enc = Encoding.UTF8;
                    }
                    else if (ucs4Cdata[0] == '"' && ucs4Cdata[1] == 'I' && ucs4Cdata[2] == 'D' && ucs4Cdata[3] == '"')
                    {
                        enc = Encoding.UTF8;
                    }
                    else if (ucs4Cdata[0] == '"' && ucs4Cdata[1] == 0xEF && ucs4Cdata[2] == 0xBB && ucs4Cdata[3] == 0xBF)
                    {
                        enc = Encoding.UTF8;
                    }
                    else if (ucs4Cdata[0] == 'I' && ucs4Cdata[1] == 'D' && ucs4Cdata[2] == '\t' && ucs4Cdata[3] == 'L')
                    {
                        enc = Encoding.UTF7;
                    }
                    else if (ucs4Cdata[0] == 0xFE && ucs4Cdata[1] == 0xFF && ucs4Cdata[2] == 0x00 && ucs4Cdata[3] == '"')
                    {
                        // FE FF and FF FE are the big- and little-endian UTF-16 byte order marks,
                        // each expected here to be followed by a specific first character.
                        enc = Encoding.BigEndianUnicode;
                    }
                    else if (ucs4Cdata[0] == 0xFF && ucs4Cdata[1] == 0xFE && ucs4Cdata[2] == '"' && ucs4Cdata[3] == 0x00)
                    {
                        enc = Encoding.Unicode;
                    }
                    else
                    {
                        enc = Encoding.Default;
                        success = false;
                    }
                    file.Seek(0, SeekOrigin.Begin);
                }
                else
                {
                    enc = Encoding.Default; // default value
                    success = false;
                }

            }
            return success;
        }

        /// <summary>
        /// Imports a DataTable structure from a given CSV File. Any existing read-only data will
        /// be omitted.
        /// </summary>
        /// <param name="fileName">Path to target CSV file</param>
        /// <param name="dataTable">DataTable object with data from given CSV file</param>
        /// <param name="useUTF8">forces the DetectFileEncoding() method to always return UTF-8</param>
        /// <param name="overwriteExistingTexts">if true existing texts in the table will be overwritten by the ones in the ext file</param>
        public static List<TranslationChange> ImportCSV(string fileName, DataTable dataTable, bool useUTF8, bool overwriteExistingTexts)
        {
            // Copies translations from a CSV into dataTable cells from column 6 onward and returns
            // one TranslationChange for each cell that actually changed. Rows are matched on table
            // columns 0 and 3 against CSV fields 0 and 3. A cell takes the field whose header
            // equals its ColumnName. The marker declared here replaces every separator outside
            // quotes, so separators inside quoted text survive the split.
            var splitString = "<SPLIT>";

            //detect text encoding
            Encoding enc;
            if (useUTF8)
            {
                // useUTF8 skips detection entirely.
                enc = Encoding.UTF8;
            }
            else
            {
                // The boolean result is ignored; an unrecognised prefix still leaves
                // Encoding.Default in enc.
                DetectFileEncoding(fileName, out enc);
            }

            //read all file content to string
            var csvContent = enc.GetString(File2Bytes(fileName));
            // All line endings become \n, which frees \r to mark line breaks inside quoted values.
            csvContent = csvContent.Replace("\r\n", "\n").Replace("\r", "\n");
            var csvLines = new StringBuilder(csvContent);


            var quotation = false;
            // '\0' means not detected yet; each is fixed at its first match.
            char itemSplitter = '\0';
            char textQualifier = '\0';

            //escape splitchars and mark linefeeds inside quoted texts with /r
            for (int i = 0; i < csvLines.Length; i++)
            {
                //detect text qualifier
                if (textQualifier == '\0')
                {
                    // The first quote or apostrophe anywhere becomes the qualifier, and the first
                    // ';', tab, ',' or space becomes the separator. Example: the header
                    // "ID";"Type" sets '"' at index 0 and ';' at index 4.
                    if (csvLines[i] == '"' || csvLines[i] == '\'')
                    {
                        textQualifier = csvLines[i];
                    }
                }

                //detect item splitter
                if (itemSplitter == '\0')
                {
                    if (csvLines[i] == ';' || csvLines[i] == '\t' || csvLines[i] == ',' || csvLines[i] == ' ')
                    {
                        itemSplitter = csvLines[i];
                    }
                }

                // Each qualifier toggles the in-quote state; a doubled quote toggles twice and
                // leaves the state unchanged.
                if (csvLines[i] == textQualifier)
                {
                    quotation = !quotation;
                }

                if (csvLines[i] == '\n')
                {
                    if (quotation)
                    {
                        // A newline inside quotes becomes \r, so splitting on \n keeps the value
                        // on one record; it is turned back into \r\n when written to the table.
                        csvLines[i] = '\r';
                    }
                }

                if (csvLines[i] == itemSplitter && !quotation)
                {
                    // Replaces the separator with the seven-character marker: "1";"2" becomes
                    // "1"<SPLIT>"2". The jump of 5 plus the loop increment resumes at the marker's
                    // last character, '>', which is neither a qualifier nor a separator candidate.
                    csvLines.Remove(i, 1);
                    csvLines.Insert(i, splitString);
                    i = i + 5;
                }
            }

            // Each element is now one logical record, with the marker between fields.
            var csvLine = csvLines.ToString().Split(new[] { "\n" }, StringSplitOptions.None);

            // The first record is the header. Its field positions are stored by name, and a
            // duplicate header name makes Dictionary.Add throw ArgumentException.
            var csvColumns = csvLine[0].Split(new[] { splitString }, StringSplitOptions.None);

            var colNameList = new Dictionary<string, int>();

            //store cvstitle
            for (int u = 0; u < csvColumns.Length; u++)
            {
                // Surrounding quotes are trimmed, so "1" and 1 both register as column name 1.
                colNameList.Add(csvColumns[u].Trim(new[] { '"' }), u);
            }

            var changedTexts = new List<TranslationChange>();

            #region write translations
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // Columns before index 6 are never imported, and only cells holding DBNull or a
                // string are considered.
                for (int c = 6; c < dataTable.Columns.Count; c++)
                {
                    var currentValue = dataTable.Rows[i][c];
                    if (currentValue is DBNull || currentValue is String)
                    {
                        if (currentValue == DBNull.Value)
                        {
                            currentValue = string.Empty;
                        }
                        // Cells that already hold text are skipped unless overwriteExistingTexts
                        // is true.
                        if (string.IsNullOrEmpty((string)currentValue) || overwriteExistingTexts)
                        {

                            // Columns 0 and 3 must hold int values for these casts; together they
                            // form the key matched against CSV fields 0 and 3.
                            var rowID = (int)dataTable.Rows[i][0];
                            var dialDefined = (int)dataTable.Rows[i][3];

                            // Every CSV record is rescanned for every candidate cell, so the cost
                            // is rows × columns × records; blank records are skipped.
                            for (int l = 1; l < csvLine.Length; l++) //Skip Header
                            {
                                if (!string.IsNullOrEmpty(csvLine[l].Trim()))
                                {
                                    // Splitting on the marker keeps separators that were inside
                                    // quotes as part of the field text.
                                    var itemCol = csvLine[l].Split(new[] { splitString }, StringSplitOptions.None);

                                    //remove quotes
                                    itemCol[0] = itemCol[0].Trim(new[] { '"' });
                                    // Each non-blank record needs at least four fields; fields 0
                                    // to 3 have their quotes trimmed before use.
                                    itemCol[1] = itemCol[1].Trim(new[] { '"' });
                                    itemCol[2] = itemCol[2].Trim(new[] { '"' });
                                    itemCol[3] = itemCol[3].Trim(new[] { '"' });

                                    //trouble might be ahead when importing csv files without any content in the last column -> resize array!
                                    Array.Resize(ref itemCol, dataTable.Columns.Count);

                                    // Fields 0 and 3 must parse as integers or Convert throws.
                                    // After Array.Resize, positions beyond the record's own fields
                                    // are null.
                                    if (Convert.ToInt32(itemCol[0]) == rowID && Convert.ToInt32(itemCol[3]) == dialDefined)
                                    {
                                        // A column missing from the CSV header, or marked
                                        // ReadOnly, ends the search for this cell without any
                                        // change.
                                        if (!colNameList.ContainsKey(dataTable.Columns[c].ColumnName) || dataTable.Columns[c].ReadOnly) break;

                                        //import csv
                                        string oldValue = null;
                                        if (dataTable.Rows[i][c] != DBNull.Value)
                                        {
                                            oldValue = (string)dataTable.Rows[i][c];
                                        }

                                        // The header position of this column's name selects the
                                        // field, so CSV columns may appear in any order.
                                        var csvValue = itemCol[colNameList[dataTable.Columns[c].ColumnName]];
                                        if (csvValue != null)
                                        {
                                            // The \r markers are restored to \r\n and quotes are
                                            // trimmed; an empty result leaves the cell as it was,
                                            // so an import never clears a text.
                                            if (csvValue.Replace("\r", "\r\n").Trim(new[] { '"' }) != string.Empty)
                                            {
                                                dataTable.Rows[i][c] = csvValue.Replace("\r", "\r\n").Trim(new[] { '"' });
                                            }
                                        }

                                        // DBNull maps to null so that old and new values compare
                                        // on equal terms; an unchanged cell produces no
                                        // TranslationChange.
                                        var newValue = dataTable.Rows[i][c] == DBNull.Value ? null : (string)dataTable.Rows[i][c];
                                        if (oldValue == newValue) break;

                                        // The column name must be an integer language ID and CSV
                                        // field 1 an integer type ID. Field 2 is passed on as the
                                        // type name, and the change is tagged "changed".
                                        var languageId = Convert.ToInt32(dataTable.Columns[c].ColumnName);
                                        var typeId = Convert.ToInt32(itemCol[1]);
                                        object cellTag = "changed";
                                        var typeName = itemCol[2];
                                        changedTexts.Add(new TranslationChange(rowID, languageId, typeId, dialDefined, oldValue, newValue, cellTag, typeName));
                                        // Only the first matching record is used for a cell.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                } // for c
            }// for i
            #endregion

            return changedTexts;
        }

        /// <summary>
        /// This function is needed to find the position of the toolstrip when
        /// it contains overflow options.
        /// </summary>
        /// <param name="c">Can be ToolStrip</param>
        /// <returns></returns>
        public static Point GetControlLocationInScreen(Control c)
        {
            // Adds up the Location of the control and of each ancestor up to the top-level
            // control. Example: form at (100, 50), a panel inside it at (10, 20), a tool strip in
            // the panel at (0, 5) gives (110, 75). A child's Location is relative to its parent's
            // client area, and no border or title bar offset is added.
            Point p = c.Location;
            if (c.Parent != null)
            {
                p = GetControlLocationInScreen(c.Parent);
                p.X += c.Location.X;
                p.Y += c.Location.Y;
            }
            return p;
        }

        /// <summary>
        /// Shows the new image before disposing the old one, so the box never holds a disposed
        /// image. The new image must differ from the current one, since the previous image is
        /// disposed after the swap.
        /// </summary>
        public static void FillPictureBox(PictureBox picBox, Image image)
        {
            if (picBox.Image == null)
            {
                picBox.Image = image;
            }
            else
            {
                var tmpImage = picBox.Image;
                picBox.Image = image;
                tmpImage.Dispose();
            }
        }

        /// <summary>
        /// Cuts text to maxLength characters: "abcdef" with 3 gives "abc". A null input throws, and
        /// a negative maxLength makes Substring throw.
        /// </summary>
        public static string ShortenString(string input, int maxLength)
        {
            if (input.Length > maxLength)
            {
                return input.Substring(0, maxLength);
            }
            return input;
        }

        /// <summary>
        /// Overload that uses HighQualityBicubic interpolation.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap source, int DestinationWidth, int DestinationHeight)
        {
            return ResizeBitmap(source, DestinationWidth, DestinationHeight, InterpolationMode.HighQualityBicubic);
        }

        /// <summary>
        /// Writes obj with BinaryFormatter to fileName, creating or truncating the file. A
        /// serialization error is swallowed and can leave an empty or partial file behind; an error
        /// while opening the file is not caught.
        /// </summary>
        public static void Serialize(object obj, string fileName)
        {
            var bFormatter = new BinaryFormatter();
            var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);

            try
            {
                bFormatter.Serialize(stream, obj);
            }
            catch (Exception)
            {
            }

            stream.Close();
        }

        /// <summary>
        /// Same as Serialize but with SoapFormatter; the using block closes the stream.
        /// </summary>
        public static void SerializeSOAP(object obj, string fileName)
        {
            var bFormatter = new SoapFormatter();
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                try
                {
                    bFormatter.Serialize(stream, obj);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Packs the results of the six-double overload into Vector3D values; on failure both
        /// vectors hold zeros.
        /// </summary>
        public static bool GetSizesFromLdcData(byte[] binaryFileContent, out Vector3D caseSize, out Vector3D leoSize)
        {
            double caseSizeX, caseSizeY, caseSizeZ, leoSizeX, leoSizeY, leoSizeZ;

            var result = GetSizesFromLdcData(
                binaryFileContent,
                out caseSizeX, out caseSizeY, out caseSizeZ, out leoSizeX, out leoSizeY, out leoSizeZ
            );

            caseSize = new Vector3D(caseSizeX, caseSizeY, caseSizeZ);
            leoSize = new Vector3D(leoSizeX, leoSizeY, leoSizeZ);

            return result;
        }

        /// <summary>
        /// The bytes are boxed as an object and passed by ref, as CreateFromSafearray takes them.
        /// Any exception gives false and six zeros.
        /// </summary>
        public static bool GetSizesFromLdcData(byte[] binaryFileContent, out double caseSizeX, out double caseSizeY, out double caseSizeZ, out double leoSizeX, out double leoSizeY, out double leoSizeZ)
        {
            var uLDCreator = new Dial.Dialux.LuminaireDataTools.ULDCreator();

            Dial.Dialux.UnifiedLuminaireData.Product uLDProduct;
            bool success;
            try
            {
                Object safeUld = binaryFileContent;

                uLDProduct = (Dial.Dialux.UnifiedLuminaireData.Product)uLDCreator.CreateFromSafearray(ref safeUld);
                success = GetSizesFromLdcData(uLDProduct, out caseSizeX, out caseSizeY, out caseSizeZ, out leoSizeX, out leoSizeY, out leoSizeZ);
            }
            catch (Exception)
            {
                caseSizeX = 0.0;
                caseSizeY = 0.0;
                caseSizeZ = 0.0;
                leoSizeX = 0.0;
                leoSizeY = 0.0;
                leoSizeZ = 0.0;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Same as the byte overload, but ULDCreator loads the data from a file path.
        /// </summary>
        public static bool GetSizesFromLdcData(string ldcPath, out double caseSizeX, out double caseSizeY, out double caseSizeZ, out double leoSizeX, out double leoSizeY, out double leoSizeZ)
        {
            var uLDCreator = new Dial.Dialux.LuminaireDataTools.ULDCreator();

            try
            {
                Dial.Dialux.UnifiedLuminaireData.Product uLDProduct = (Dial.Dialux.UnifiedLuminaireData.Product)uLDCreator.CreateFromFile(ldcPath);

                return GetSizesFromLdcData(uLDProduct, out caseSizeX, out caseSizeY, out caseSizeZ, out leoSizeX, out leoSizeY, out leoSizeZ);
            }
            catch (Exception)
            {
                caseSizeX = 0.0;
                caseSizeY = 0.0;
                caseSizeZ = 0.0;
                leoSizeX = 0.0;
                leoSizeY = 0.0;
                leoSizeZ = 0.0;
                return false;
            }
        }

        /// <summary>
        /// Reads sizes from the first data item and its first light-emitting object only. An empty
        /// collection or a failed cast throws into the catch, which gives false and zeros.
        /// </summary>
        private static bool GetSizesFromLdcData(Dial.Dialux.UnifiedLuminaireData.Product uldProduct, out double caseSizeX, out double caseSizeY, out double caseSizeZ, out double leoSizeX, out double leoSizeY, out double leoSizeZ)
        {
            bool success;
            try
            {
                //Data Item
                var dataItem = uldProduct.DataItem[0];
                caseSizeX = dataItem.Size.m_X;
                caseSizeY = dataItem.Size.m_Y;
                caseSizeZ = dataItem.Size.m_Z;
                // The cast to ILightEmittingObj3 gives access to Size; an object that does not
                // implement it throws InvalidCastException into the catch.
                var lightEmittingSurface = (Dial.Dialux.UnifiedLuminaireData.ILightEmittingObj3)dataItem.LightEmittingObj[0];
                leoSizeX = lightEmittingSurface.Size.m_X;
                leoSizeY = lightEmittingSurface.Size.m_Y;
                leoSizeZ = lightEmittingSurface.Size.m_Z;

                success = true;
            }
            catch (Exception)
            {
                caseSizeX = 0.0;
                caseSizeY = 0.0;
                caseSizeZ = 0.0;
                leoSizeX = 0.0;
                leoSizeY = 0.0;
                leoSizeZ = 0.0;

                success = false;
            }
            return success;
        }

        /// <summary>
        /// Deep-copies an object graph with a binary serialization round trip. Every type in the
        /// graph must be serializable, otherwise SerializationException reaches the caller.
        /// </summary>
        public static object CloneObject(object obj)
        {
            object result;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                // The position is reset to 0 so that Deserialize reads from the start of what was
                // just written.
                result = formatter.Deserialize(stream);
                stream.Close();
            }
            return result;
        }

        /// <summary>
        /// Shows a message box with the error text and returns null when the content cannot be
        /// deserialized; a missing file throws from the FileStream constructor.
        /// </summary>
        public static object DeserializeSOAP(string fileName)
        {
            object obj = null;
            using (var stream = new FileStream(fileName, FileMode.Open))
            {
                try
                {
                    var bFormatter = new SoapFormatter();
                    obj = bFormatter.Deserialize(stream);
                }
                catch (System.Runtime.Serialization.SerializationException e)
                {
                    MessageBox.Show(e.Message);
                }
            }
            return obj;
        }

        /// <summary>
        /// Deserializes from the stream's current position with
        /// ToCurrentAssemblySerializationBinder as binder. A SerializationException yields null
        /// silently; other exceptions propagate.
        /// </summary>
        public static object DeserializeSOAP(MemoryStream stream)
        {
            object obj = null;

            try
            {
                var bFormatter = new SoapFormatter();
                bFormatter.Binder = new ToCurrentAssemblySerializationBinder();
                obj = bFormatter.Deserialize(stream);
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
            }
            return obj;
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream that is disposed after the call; a null array throws
        /// from the MemoryStream constructor.
        /// </summary>
        public static object DeserializeSOAP(byte[] input)
        {
            using (var stream = new MemoryStream(input))
            {
                return DeserializeSOAP(stream);
            }
        }

        /// <summary>
        /// sets the width of the dropdown-window of the ComboBox
        /// </summary>
        /// <param name="comBox">ComboBox to be modified</param>
        /// <param name="width">dropdown width in pixel</param>
        public static void SetDropdownWidth(ComboBox comBox, int width)
        {
            // Sets the width in pixels directly, without measuring any items.
            comBox.DropDownWidth = width;
        }

        /// <summary>
        /// automatically  sets the width of the dropdown-window of the ComboBox depending on the size of its items
        /// </summary>
        /// <param name="comBox">ComboBox to be modified</param>
        public static void SetDropdownWidth(ComboBox comBox)
        {
            // Fits the dropdown to the widest item text, measured with the box's font, and adds
            // the scroll bar width when there are more items than MaxDropDownItems. Example:
            // widest text 250 px, box width 200, 17 px scroll bar: 250 ≥ 183, so the dropdown
            // becomes 267 px. With a widest text of 150, it equals the box width. Any exception is
            // ignored.
            try
            {
                int vertScrollBarWidth = 0;
                //Check if this ComboBox requires a VertScrollBar
                if (comBox.Items.Count > comBox.MaxDropDownItems)
                {
                    vertScrollBarWidth = SystemInformation.VerticalScrollBarWidth;
                }

                int maxWidth = 0;
                foreach (object o in comBox.Items)
                {
                    // GetItemText applies DisplayMember and formatting, so the text measured is
                    // the text the list shows.
                    var size = TextRenderer.MeasureText(comBox.GetItemText(o), comBox.Font); //Measure the string in pixels
                    if (size.Width > maxWidth) maxWidth = (int)size.Width; //Set maxWidth to the string size if it is wider
                }

                // Find the Largest Text in the DropDownList
                if (maxWidth >= comBox.Width - vertScrollBarWidth)
                {
                    comBox.DropDownWidth = maxWidth + vertScrollBarWidth;
                }
                else
                {
                    comBox.DropDownWidth = comBox.Width;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Removes items whose Tag is an int array starting with 1024 or 2048. Matches are
        /// collected first and removed afterwards, so the index loop over inputList is not
        /// disturbed.
        /// </summary>
        public static void FilterDialuxMountingTypes(List<Item> inputList)
        {
            // add entries, use basic filter list
            var removeThem = new List<Item>();
            for (int i = 0; i < inputList.Count; i++)
            {
                // Only the first element of the Tag array is inspected; a Tag that is not an int[]
                // or is empty throws.
                switch (((int[])inputList[i].Tag)[0])
                {
                    case 1024:
                        removeThem.Add(inputList[i]); //"Wall washer horiz."
                        break;
                    case 2048:
                        removeThem.Add(inputList[i]); //"Wall washer vert."
                        break;
                }
            }
            foreach (var item in removeThem)
            {
                inputList.Remove(item);
            }
        }

        /// <summary>
        /// Same removal pattern, but keyed on Item.Key, and value 0 is removed as well.
        /// </summary>
        public static void FilterDialuxMountingTypes2(List<Item> inputList)
        {
            // add entries, use basic filter list
            var removeThem = new List<Item>();
            for (int i = 0; i < inputList.Count; i++)
            {
                if (inputList[i].Key == 0) removeThem.Add(inputList[i]); //"unknown"
                if (inputList[i].Key == 1024) removeThem.Add(inputList[i]); //"Wall washer horiz."
                if (inputList[i].Key == 2048) removeThem.Add(inputList[i]); //"Wall washer vert."
            }
            foreach (var item in removeThem)
            {
                inputList.Remove(item);
            }
        }

        /// <summary>
        /// Returns null when the file does not exist or deserialization raises
        /// SerializationException; other exceptions, such as a locked file, propagate.
        /// </summary>
        public static object Deserialize(string fileName)
        {
            object obj = null;
            if (!System.IO.File.Exists(fileName))
            {
                return null;
            }
            using (var stream = new FileStream(fileName, FileMode.Open))
            {
                try
                {
                    var bFormatter = new BinaryFormatter();
                    obj = bFormatter.Deserialize(stream);
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                }
            }
            return obj;
        }

        /// <summary>
        /// Byte-array variant; a null array throws from the MemoryStream constructor instead of
        /// returning null.
        /// </summary>
        public static object Deserialize(byte[] fileContent)
        {
            object obj = null;
            using (var stream = new MemoryStream(fileContent))
            {
                try
                {
                    var bFormatter = new BinaryFormatter();
                    obj = bFormatter.Deserialize(stream);
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                }
            }
            return obj;
        }

        /// <summary>
        /// userd to convert a string into an array which contains Version numbers [i] = 0 => Major; [i] = 1 => Minor, [i] = 2 => Build [i] -> 3 Revision
        /// E.x: given '1.2.3.4' , hence method returns 4 element array {1, 2, 3, 4}
        /// </summary>
        /// <param name="versionString">A string representing the version of something, eg. '1.2.3.4'</param>
        /// <returns>4 element array {1, 2, 3, 4}</returns>
        public static int[] GetVersionArray(string versionString)
        {
            // Splits on '.' into exactly four integers; null or whitespace gives {0,0,0,0}. With
            // fewer parts, e.g. "1.2", IndexOf returns -1 and Substring throws. With more parts,
            // e.g. "1.2.3.4.5", the last part becomes "4.5" and Convert.ToInt32 throws.
            int index;
            int prevIndex = 0;
            var returnArray = new int[4]; // { Major, Minor, Build, Revision }

            if (string.IsNullOrWhiteSpace(versionString))
            {
                return returnArray;
            }

            for (int i = 0; i < returnArray.Length; i++)
            {
                if (i != returnArray.Length - 1)
                {
                    index = versionString.IndexOf('.', prevIndex);
                }
                else
                {
                    index = versionString.Length;
                }
                var tmpStr = versionString.Substring(prevIndex, index - prevIndex);
                returnArray[i] = Convert.ToInt32(tmpStr);
                prevIndex = index + 1;
            }
            return returnArray;
        }

        /// <summary>
        /// Determines if one version number is smaller than another, e.g. if 'version1' is smaller than 'version2'
        /// </summary>
        /// <param name="firstVersion">Version Number of any module</param>
        /// <param name="secondVersion">Version Number of any module</param>
        /// <returns>Returns true if second versionnumber is bigger than the first versionnumber</returns>
        public static bool IsSecondVersionBigger(string firstVersion, string secondVersion)
        {
            try
            {
                var version1 = GetVersionArray(firstVersion);
                var version2 = GetVersionArray(secondVersion);

                for (int i = 0; i < version1.Length; i++)
                {
                    if (version2[i] > version1[i])
                    {
                        return true;
                    }
                    if (version2[i] < version1[i])
                    {
                        return false;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get Version numbers", e);
            }
        }

        /// <summary>
        /// Determines if the current Structure.dll calling this method is at least the same as the version number given as parameter
        /// </summary>
        /// <param name="minRequiredVersion">Minimum Version Number required for using any module</param>
        /// <returns>Returns true if Version of Structure.dll is at least the same as minRequiredVersion</returns>
        public static bool HasMinRequiredVersion(string minRequiredVersion)
        {
            try
            {
                var minReqVersion = GetVersionArray(minRequiredVersion);
                var structVersion = GetVersionArray(Application.ProductVersion);

                for (int i = 0; i < minReqVersion.Length; i++)
                {
                    if (structVersion[i] > minReqVersion[i])
                    {
                        return true;
                    }
                    if (structVersion[i] < minReqVersion[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                throw new Exception("Unable to get Version numbers", e);
            }
        }

        /// <summary>
        /// Thin wrapper over FileUtilities; ImportCSV, HandleDragDrop and ImportText read files
        /// through it.
        /// </summary>
        public static byte[] File2Bytes(string fileName)
        {
            return FileUtilities.FileToBytes(fileName);
        }

        /// <summary>
        /// Thin wrapper over Imaging; GetModelPreviews decodes preview bytes through it.
        /// </summary>
        public static Image Bytes2Image(byte[] byteInput)
        {
            return Imaging.ByteToImage(byteInput);
        }

        public static byte[] Image2Bytes(Image image)
        {
            return Imaging.ImageToByte(image);
        }

        /// <summary>
        /// Thin wrapper over FileUtilities; CreateNewDatabaseFromTemplate and ExportCSV write
        /// through it.
        /// </summary>
        public static void Bytes2File(byte[] byteInput, string fileName)
        {
            FileUtilities.BytesToFile(byteInput, fileName);
        }

        /// <summary>
        /// Classifies a luminaire through a series of early returns: any matching condition returns
        /// Complex at once. If none matches, the result depends on whether a model exists (M4D, or
        /// a case geometry file of category 3) and whether any LEO's lamp data has a Module. That
        /// gives SimpleWithModel, SimpleWithModelLED, SimpleLED or Simple.
        /// </summary>
        public static LuminaireType GetLuminaireType(Article luminaire)
        {
            var mixedLampOption = false;
            // The data items are fetched before the early returns, because the multi-item check
            // below uses their count.
            var dataItems = ULDEngine.GetDataItems(luminaire);

            //wenn MountingOptionals vorhanden, dann complex
            if (luminaire.MountingOptionalsNode != null) { return LuminaireType.Complex; }

            //wenn mehr als ein Datenelement vorhanden ist (inkl. Mountingdatenelement), dann complex
            if (dataItems.Count > 1 && luminaire.M4D == null) { return LuminaireType.Complex; }

            // Reached only after the mounting-optionals and multi-item checks; with an M4D
            // present, several data items are allowed.
            foreach (var dataItem in dataItems)
            {
                #region simple-Check 

                #region Standard Simple
                // Without M4D, a case rotated by 0.01 or more about any axis, or displaced by 0.01
                // or more, is Complex. A Y displacement is tolerated when the mounting type value
                // is 256.
                if (luminaire.M4D == null)
                {
                    if (dataItem.Geo.ModX != null)
                    {
                        if (Math.Abs(dataItem.Geo.ModX.BasicAngle) >= 0.01)
                        {
                            return LuminaireType.Complex;
                        }
                        if (Math.Abs(dataItem.Geo.ModX.Displacement) >= 0.01)
                        {
                            return LuminaireType.Complex;
                        }
                    }
                    if (dataItem.Geo.ModY != null)
                    {
                        if (Math.Abs(dataItem.Geo.ModY.BasicAngle) >= 0.01)
                        {
                            return LuminaireType.Complex;
                        }
                        // MountingNode is dereferenced here, so a luminaire without M4D whose case
                        // has ModY needs a MountingNode.
                        if (Math.Abs(dataItem.Geo.ModY.Displacement) >= 0.01 && luminaire.MountingNode.DialuxMountingType != 256)
                        {
                            return LuminaireType.Complex;
                        }
                    }
                    if (dataItem.Geo.ModZ != null)
                    {
                        if (Math.Abs(dataItem.Geo.ModZ.BasicAngle) >= 0.01)
                        {
                            return LuminaireType.Complex;
                        }
                        if (Math.Abs(dataItem.Geo.ModZ.Displacement) >= 0.01)
                        {
                            return LuminaireType.Complex;
                        }
                    }
                }
                #endregion

                // Half-cylindric, cylindrical and cylcone case shapes are Complex whether or not
                // M4D exists.
                if (dataItem.Geo.Shape3D == (int)CaseShape.HalfCylindric
                    || dataItem.Geo.Shape3D == (int)CaseShape.Cylindrical
                    || dataItem.Geo.Shape3D == (int)CaseShape.Cylcone)
                {
                    return LuminaireType.Complex;
                }

                // Without any model, more than two LEOs is Complex, and exactly two are allowed
                // only when exactly one of them is an emergency surface. One normal plus one
                // emergency passes; two emergency surfaces do not.
                if (luminaire.M4D == null && dataItem.Geo.M3D == null)
                {
                    if (dataItem.LEOList.Count > 2)
                    {
                        return LuminaireType.Complex;
                    }
                    if (dataItem.LEOList.Count == 2)
                    {
                        var emergencyCount = 0;

                        foreach (var luminousSurface in dataItem.LEOList)
                        {
                            if (luminousSurface.LightEmittingSurface.Emergency)
                            {
                                ++emergencyCount;
                            }
                        }
                        if (emergencyCount != 1)
                        {
                            return LuminaireType.Complex;
                        }
                    }
                }

                foreach (LEO lightEmittingObj in dataItem.LEOList)
                {
                    if (lightEmittingObj.LampData != null && lightEmittingObj.LampData.Module != null)
                    {
                        mixedLampOption = true;
                    }

                    if (luminaire.M4D == null && dataItem.Geo.M3D == null)
                    {
                        //ModX
                        if (lightEmittingObj.LightEmittingSurface.ModX != null)
                        {
                            // Surface rotations use the same 0.01 limit, but displacements are
                            // compared with the case size plus 0.001. In a case with SizeX 0.6, an
                            // X displacement of 0.5 passes and 0.61 does not.
                            if (Math.Abs(lightEmittingObj.LightEmittingSurface.ModX.BasicAngle) >= 0.01)
                            {
                                return LuminaireType.Complex;
                            }
                            if (Math.Abs(lightEmittingObj.LightEmittingSurface.ModX.Displacement) >= dataItem.Geo.SizeX + 0.001)
                            {
                                return LuminaireType.Complex;
                            }
                        }

                        //ModY
                        if (lightEmittingObj.LightEmittingSurface.ModY != null)
                        {
                            if (Math.Abs(lightEmittingObj.LightEmittingSurface.ModY.BasicAngle) >= 0.01)
                            {
                                return LuminaireType.Complex;
                            }
                            if (Math.Abs(lightEmittingObj.LightEmittingSurface.ModY.Displacement) >= dataItem.Geo.SizeY + 0.001)
                            {
                                return LuminaireType.Complex;
                            }
                        }

                        //ModZ
                        if (lightEmittingObj.LightEmittingSurface.ModZ != null)
                        {
                            if (Math.Abs(lightEmittingObj.LightEmittingSurface.ModZ.BasicAngle) >= 0.01)
                            {
                                return LuminaireType.Complex;
                            }
                            if (Math.Abs(lightEmittingObj.LightEmittingSurface.ModZ.Displacement) >= dataItem.Geo.SizeZ + 0.001)
                            {
                                return LuminaireType.Complex;
                            }
                        }
                    }

                    //more than one LampData should not occur
                    if (lightEmittingObj.LampDataOptionals != null)
                    {
                        // -10 marks that no equipment has been seen yet. Optional lamp data that
                        // all uses one equipment ID passes; any second distinct ID makes the
                        // luminaire Complex.
                        var previousEquipmentId = -10;
                        foreach (LampData ld in lightEmittingObj.LampDataOptionals)
                        {
                            if (previousEquipmentId != -10 && previousEquipmentId != ld.Equip.ID)
                            {
                                return LuminaireType.Complex;
                            }
                            previousEquipmentId = ld.Equip.ID;
                        }
                    }
                }
                #endregion
            }

            #region remainder -> SimpleWithModel
            // M4D takes priority over case geometry files; the LED variant is chosen when any lamp
            // data had a Module.
            if (luminaire.M4D != null)
            {
                if (!mixedLampOption)
                {
                    return LuminaireType.SimpleWithModel;
                }
                return LuminaireType.SimpleWithModelLED;
            }

            // Otherwise the first luminaire-case geometry holding a file of category 3 decides
            // between the two model variants.
            foreach (var geom in luminaire.Geometries)
            {
                if (geom.NodeSubType == (int)NodeSubTypes.LuminaireCase) //Luminaire
                {
                    foreach (var file in geom.Files)
                    {
                        if (file.FileCategory == 3) //3DMod
                        {
                            if (!mixedLampOption)
                            {
                                return LuminaireType.SimpleWithModel;
                            }
                            return LuminaireType.SimpleWithModelLED;
                        }
                    }
                }
            }

            #endregion

            // With no model found, only the module flag separates SimpleLED from Simple.
            if (mixedLampOption)
            {
                return LuminaireType.SimpleLED;
            }

            return LuminaireType.Simple;
        }

        /// <summary>
        /// Loads M3D bytes into an M3DDescr and converts each stored preview into an Image. Any
        /// failure ends the loop silently, so the list can be partial or empty. The parameter is an
        /// object because LoadSafeArray takes it by ref.
        /// </summary>
        public static List<Image> GetModelPreviews(object FileContent)
        {
            var ret = new List<Image>();
            try
            {
                var m3dDesc = new Dial.Dialux.M3DToolBox.M3DDescr();
                m3dDesc.LoadSafeArray(ref FileContent);
                var previews = (Dial.Dialux.M3DToolBox.IStaticCollection)m3dDesc.Previews;
                foreach (Dial.Dialux.M3DToolBox.IPreview p in previews)
                {
                    // Each preview is saved to a byte array and decoded through Bytes2Image.
                    ret.Add(Bytes2Image((byte[])p.SavePictureToSafearray()));
                }
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Picks the preview with the largest pixel area; on a tie the first one wins, and an empty
        /// list returns null.
        /// </summary>
        public static Image GetLargestModelPreview(byte[] FileContent)
        {
            var previews = GetModelPreviews(FileContent);
            long biggest = 0;
            Image lastImage = null;
            foreach (var img in previews)
            {
                var s = img.Width * img.Height;
                if (s > biggest)
                {
                    lastImage = img;
                    biggest = s;
                }
            }

            return lastImage;
        }

        /// <summary>
        /// Parses photometry bytes and gathers, into an LdcData, the first data item's case size
        /// and its first light-emitting object's size, 2D shape, C-plane heights and eta group. It
        /// also adds the first lamp's name, lamp count and total load, plus a rendered image. On
        /// any exception, values read so far are kept and the rest stay 0 or empty.
        /// </summary>
        public static LdcData GetLdcDataFromByteArray(byte[] ldcContent)
        {
            // Boxed into an object because CreateFromSafearray takes it by ref.
            var safeUld = (Object)ldcContent;
            double caseSizeX = 0, caseSizeY = 0, caseSizeZ = 0;
            double leoSizeX = 0, leoSizeY = 0, leoSizeZ = 0;
            int shape2D = 0;
            int etaGroup = 0;
            double heightC0 = 0, heightC90 = 0, heightC180 = 0, heightC270 = 0;
            var noLamps = 0;
            var lampName = string.Empty;
            double eta = 0;

            bool noErrorX;
            Image img = null;
            try
            {
                var uLdCreator = new Dial.Dialux.LuminaireDataTools.ULDCreator();
                var uLDProduct = (Dial.Dialux.UnifiedLuminaireData.Product)uLdCreator.CreateFromSafearray(ref safeUld);

                //Data Item
                var dataItem = uLDProduct.DataItem[0];
                caseSizeX = dataItem.Size.m_X;
                caseSizeY = dataItem.Size.m_Y;
                caseSizeZ = dataItem.Size.m_Z;
                var lightEmittingSurface = (Dial.Dialux.UnifiedLuminaireData.ILightEmittingObj3)dataItem.LightEmittingObj[0];
                leoSizeX = lightEmittingSurface.Size.m_X;
                leoSizeY = lightEmittingSurface.Size.m_Y;
                leoSizeZ = lightEmittingSurface.Size.m_Z;
                shape2D = lightEmittingSurface.Shape2D;
                // EtaA is divided by 100 and then grouped: below 0.1 gives 1, above 0.9 gives 2,
                // anything else gives 4. Example: EtaA 95 gives 0.95 and group 2, EtaA 50 gives
                // group 4, and exactly 0.1 or 0.9 also give 4.
                var tmpEta = Convert.ToDouble(lightEmittingSurface.PhotometricObj.EtaA) / 100;
                etaGroup = (tmpEta < 0.1) ? 1 : ((tmpEta > 0.9) ? 2 : 4);
                heightC0 = lightEmittingSurface.HeightC0;
                heightC90 = lightEmittingSurface.HeightC90;
                heightC180 = lightEmittingSurface.HeightC180;
                heightC270 = lightEmittingSurface.HeightC270;
                // Uses language index 0 of the first lamp data entry.
                lampName = lightEmittingSurface.get_LampData(0).get_Name((short)0);
                noLamps = lightEmittingSurface.get_LampData(0).NoLamps;
                eta = lightEmittingSurface.get_LampData(0).TotalLoad;

                // GetLdcImage swallows its own errors, so a failed picture leaves img null without
                // reaching this catch.
                img = GetLdcImage(ldcContent, Photometry.DefaultPhotometrySize);

                noErrorX = true;
            }
            catch
            {
                noErrorX = false;
            }

            // The inverse of the success flag is passed in this position, so LdcData receives true
            // when parsing failed.
            return new LdcData(caseSizeX, caseSizeY, caseSizeZ, leoSizeX, leoSizeY, leoSizeZ, shape2D, heightC0, heightC90,
                               heightC180, heightC270, noLamps, eta, !noErrorX, img, etaGroup, lampName);
        }

        /// <summary>
        /// Renders the photometry as a bitmap of the given width in the PicBWPKtoeV format; any
        /// failure returns null.
        /// </summary>
        public static Image GetLdcImage(byte[] ldcContent, int width)
        {
            Image img = null;
            try
            {
                var photo = new Dial.Photometry.Photometry(ldcContent);
                img = photo.GetPictureAsBitmap(Dial.Dialux.UnifiedLuminaireData.PictureFormat.PicBWPKtoeV, width);
            }
            catch
            {
            }
            return img;
        }

        /// <summary>
        /// For a TextBox sender, returns either the text of the first dropped file or the dropped
        /// text; when both formats are present, the dropped text wins. Any other sender, or any
        /// exception, gives null.
        /// </summary>
        public static object HandleDragDrop(object sender, DragEventArgs e)
        {
            object result = null;
            try
            {
                var textbox = sender as TextBox;
                if (textbox != null)
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                    {
                        // Only the first of several dropped files is read.
                        var action = ((String[])e.Data.GetData(DataFormats.FileDrop))[0];
                        var content = File2Bytes(action);

                        Encoding enc;
                        // this also DETECTS the encoding
                        if (content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF)
                        {
                            enc = new UTF8Encoding();
                        }
                        else
                        {
                            enc = Encoding.Default;
                        }

                        result = enc.GetString(content);
                    }
                    if (e.Data.GetDataPresent(DataFormats.Text, false))
                    {
                        result = e.Data.GetData(DataFormats.Text);
                    }
                }
            }
            catch
            {
                // any error!!
            }
            return result;
        }

        /// <summary>
        /// Sets the control's Text to the file decoded with the detected encoding, which is
        /// Encoding.Default for unrecognised prefixes; any error leaves Text unchanged.
        /// </summary>
        public static void ImportText(Control target, string fileName)
        {
            try
            {
                Encoding enc;
                //this also DETECTS the encoding
                DetectFileEncoding(fileName, out enc);
                target.Text = enc.GetString(File2Bytes(fileName));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Allows all effects when a TextBox receives file-drop or text data, the two formats
        /// HandleDragDrop reads; anything else gets None.
        /// </summary>
        public static DragDropEffects HandleDragEnter(object sender, DragEventArgs e)
        {
            var aux = sender as TextBox;
            if (aux != null)
            {
                if (e.Data != null)
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                    {
                        return DragDropEffects.All;
                    }
                    if (e.Data.GetDataPresent(DataFormats.Text, false))
                    {
                        return DragDropEffects.All;
                    }
                    return DragDropEffects.None;
                }
                return DragDropEffects.None;
            }
            return DragDropEffects.None;
        }

        /// <summary>
        /// Divides by 3.2808398950131235, which is 1 / 0.3048, so 10 ft gives 3.048 m.
        /// </summary>
        public static double FeetToMeters(double x)
        {
            return x / FeetPerMeter;
        }
        /// <summary>
        /// Converting the double constant to decimal keeps at most 15 significant digits, so
        /// results can differ from the double overload in the last digits.
        /// </summary>
        public static decimal FeetToMeters(decimal x)
        {
            return x / (decimal)FeetPerMeter;
        }

        /// <summary>
        /// 1 m gives 3.2808398950131235 ft, and 100 m gives about 328.084 ft.
        /// </summary>
        public static double MetersToFeet(double x)
        {
            return x * FeetPerMeter;
        }
        public static decimal MetersToFeet(decimal x)
        {
            return x * (decimal)FeetPerMeter;
        }

        /// <summary>
        /// Tries to open the file with FileMode.Open, which requests read-write access, and closes
        /// it at once. FileNotFoundException derives from IOException, so its catch has to come
        /// first; that exception is rethrown. Any other IOException, such as a sharing violation or
        /// a missing directory, reports true. UnauthorizedAccessException is not an IOException and
        /// propagates.
        /// </summary>
        public static bool IsFileInUse(string path)
        {
            try
            {
                new FileStream(path, FileMode.Open).Dispose();
                return false;
            }
            catch (FileNotFoundException ex)
            {
                // file does not exist => cannot be in use!
                throw ex;
            }
            catch (IOException)
            {
                // file does exist and is in use!
                return true;
            }
        }

        /// <summary>
        /// returns orphan LEO's of the former version 2.2.1. This occurs when the were introduced again with version #
        /// </summary>
        /// <param name="dba">database with orphans to be found</param>
        /// <returns></returns>
        public static IEnumerable<object> GetLeosWithMissingShapeId(DBA dba)
        {
            // Runs a fixed join over Node, NodeLink, Link, FileName, FileContent and Geometry,
            // with literal type, subtype and table IDs, for geometries whose Shape2DID is 0. Each
            // row becomes an ExpandoObject carrying the IDs and the file label. The query executes
            // when the method is called; projection and filtering run lazily on enumeration. Rows
            // labelled "empty" are left out.
            return dba.ExecuteDBQuery(@"SELECT Node.ID AS GeometryPhotometryId, Node_1.ID AS FilePhotometryId, FileName.ID AS FileNameId, FileName.Label, FileContent.ID AS FileContentId, Geometry.ID AS GeometryId, Geometry.Shape2DID AS Shape2DId FROM (((((Node AS Node_1 INNER JOIN (Node INNER JOIN NodeLink ON (Node.ID = NodeLink.ParentID) AND (Node.ID = NodeLink.ParentID) AND (Node.ID = NodeLink.ParentID)) ON Node_1.ID = NodeLink.ChildID) INNER JOIN Link ON Node_1.ID = Link.ParentID) INNER JOIN FileName ON Link.ChildID = FileName.ID) INNER JOIN FileContent ON FileName.FileContentID = FileContent.ID) INNER JOIN Link AS Link_1 ON Node.ID = Link_1.ParentID) INNER JOIN Geometry ON Link_1.ChildID = Geometry.ID WHERE (((Geometry.Shape2DID)=0) AND ((Node.NodeTypeID)=1) AND ((Node.NodeSubTypeID)=3) AND ((Node_1.NodeTypeID)=5) AND ((Node_1.NodeSubTypeID)=3) AND ((Link.ChildTableNameID)=26) AND ((Link_1.ChildTableNameID)=13));", null, false).Rows.Cast<DataRow>()
                .Select<DataRow, object>(row =>
                {
                    // Member names differ from the column names in places, e.g. PhotometryFileName
                    // comes from Label and PhotometryFileNameId from FileNameId.
                    dynamic leo = new ExpandoObject();
                    leo.GeometryPhotometryId = row["GeometryPhotometryId"];
                    leo.FilePhotometryId = row["FilePhotometryId"];
                    leo.PhotometryFileNameId = row["FileNameId"];
                    leo.PhotometryFileName = row["Label"];
                    leo.PhotometryFileContentId = row["FileContentId"];
                    leo.GeometryId = row["GeometryId"];
                    leo.Shape2DId = row["Shape2DId"];
                    return leo;
                })
                .Where(result => ((dynamic)result).PhotometryFileName != "empty");
        }
        #endregion Public Methods

        #region Private Classes

        /// <summary>
        /// Range rule for one named property. Type must equal the property's type exactly. MinValue
        /// and MaxValue are inclusive, since only values strictly below or above them are reported.
        /// Only code inside Helper can reach the internal setters, and InitPropertyCheck sets them.
        /// </summary>
        private class PropertyCheckInformation
        {
            #region Public Properties

            public string Name { get; internal set; }

            public Type Type { get; internal set; }

            public double MinValue { get; internal set; }

            public double MaxValue { get; internal set; }

            #endregion Public Properties
        }

        #endregion Private Classes

        #region Private Fields

        /// <summary>
        /// Rule table keyed by property name, shared between InitPropertyCheck and CheckProperties;
        /// while it is empty, CheckProperties reports nothing.
        /// </summary>
        private static readonly Dictionary<string, PropertyCheckInformation>
            m_CheckInfos = new Dictionary<string, PropertyCheckInformation>();

        /// <summary>
        /// Returned through Sockets in this declaration order, starting with the "---" entry.
        /// </summary>
        private static readonly string[] m_Sockets = new[]{
                                                              "---",
                                                              "2G7",
                                                              "2G8",
                                                              "2G10",
                                                              "2G11",
                                                              "2G13",
                                                              "2GX13",
                                                              "A01",
                                                              "A02",
                                                              "A03",
                                                              "B14.5",
                                                              "B15d",
                                                              "B15s",
                                                              "B21s-4",
                                                              "B22",
                                                              "B22d",
                                                              "B22d-3",
                                                              "B24s-3",
                                                              "B95",
                                                              "BA7s",
                                                              "BA9s",
                                                              "BA15d",
                                                              "BA15s",
                                                              "BA20d",
                                                              "BA20s",
                                                              "BAU15s",
                                                              "BAW15d",
                                                              "BAX15d",
                                                              "BAY15d",
                                                              "BAZ15d",
                                                              "BY22d",
                                                              "E5.5",
                                                              "E10",
                                                              "E11",
                                                              "E12",
                                                              "E14",
                                                              "E16",
                                                              "E17",
                                                              "E18",
                                                              "E26",
                                                              "E27",
                                                              "E33",
                                                              "E39",
                                                              "E40",
                                                              "EZ10",
                                                              "Fa4",
                                                              "Fa6",
                                                              "Fa8",
                                                              "FaX1.5",
                                                              "Fc2",
                                                              "G3.9",
                                                              "G4",
                                                              "G5",
                                                              "G5.3",
                                                              "G5.3-4.8",
                                                              "G8.5",
                                                              "G9",
                                                              "G13",
                                                              "G6.35",
                                                              "G6.35-15",
                                                              "G6.35-20",
                                                              "G6.35-25",
                                                              "G8.5",
                                                              "G9",
                                                              "G9.5",
                                                              "G10q",
                                                              "G12",
                                                              "G13",
                                                              "G22",
                                                              "G23",
                                                              "G24d-1",
                                                              "G24d-2",
                                                              "G24d-3",
                                                              "G24q-1",
                                                              "G24q-2",
                                                              "G24q-3",
                                                              "G38",
                                                              "G53",
                                                              "GR8",
                                                              "GR8 2p",
                                                              "GR10",
                                                              "GR10q 4p",
                                                              "GR10q-3 4p",
                                                              "GU4",
                                                              "GU5.3",
                                                              "GU6.5",
                                                              "GU8.5",
                                                              "GU9",
                                                              "GU10",
                                                              "GU24",
                                                              "GX10-q1",
                                                              "GX3.5",
                                                              "GX5.3",
                                                              "GX6.35",
                                                              "GX6.35-15",
                                                              "GX6.35-25",
                                                              "GX8.5",
                                                              "GX9.5",
                                                              "GX10",
                                                              "GX12",
                                                              "GX12-1",
                                                              "GX16d",
                                                              "GX24d-1",
                                                              "GX24d-2",
                                                              "GX24d-3",
                                                              "GX24q-1",
                                                              "GX24q-2",
                                                              "GX24q-3",
                                                              "GX24q-4",
                                                              "GX24q-5",
                                                              "GX24q-6",
                                                              "GX38q",
                                                              "GX53",
                                                              "GX53-1",
                                                              "GY4",
                                                              "GY5.3",
                                                              "GY6.35",
                                                              "GY9.5",
                                                              "GY16",
                                                              "GY17q",
                                                              "GY22",
                                                              "GY29.3",
                                                              "GY29.3-1",
                                                              "GZ4",
                                                              "GZ6.35",
                                                              "GZ9.5",
                                                              "GZ10",
                                                              "GZX9.5",
                                                              "GZY9.5",
                                                              "GZZ9.5",
                                                              "HPL",
                                                              "K12s-64",
                                                              "P13.5",
                                                              "P28s",
                                                              "P30s",
                                                              "P32d",
                                                              "PG12-1",
                                                              "PG12-2",
                                                              "PG12-3",
                                                              "PGJ5",
                                                              "PGJ50",
                                                              "PGX12-1",
                                                              "PGX12-2",
                                                              "PGZ12",
                                                              "PK30d",
                                                              "PX26d",
                                                              "PX28s",
                                                              "QyY29.3",
                                                              "R7s",
                                                              "R7s-15",
                                                              "R7s-18",
                                                              "R7s-24",
                                                              "R17d",
                                                              "R18s",
                                                              "Rx7s",
                                                              "S14d",
                                                              "S14s",
                                                              "S15d",
                                                              "S15s",
                                                              "S19",
                                                              "S20s",
                                                              "SFc10-4",
                                                              "SX15s",
                                                              "W4.3",
                                                              "X515"
                                                          };

        /// <summary>
        /// Returned through ILCOS unchanged, in declaration order.
        /// </summary>
        private static readonly string[] m_ILCOS = new[]
        {
            "IA",
            "IB",
            "IN",
            "IR",
            "IPAR",
            "HS",
            "HD",
            "HR",
            "HM",
            "HA",
            "HP",
            "FD",
            "FS",
            "FB",
            "ST",
            "SE",
            "SC",
            "SD",
            "SR",
            "LS",
            "QT",
            "QE",
            "QC",
            "QR",
            "QB",
            "MT",
            "ME",
            "MC",
            "MD",
            "MN",
            "MR",
            "XX",
            "XIR",
            "XUV",
            "LED"                                   //LED Module
 
        };
        #endregion Private Fields
    }
}
