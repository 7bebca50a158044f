using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DBStructureComparer;
using Structure.FixTools;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// Brings a database up to structure version 20 of the embedded template, imports enums, sets
    /// version status entries and then runs the data fixers. Failures are collected in _errors
    /// rather than thrown, and GetErrors reads them.
    /// </summary>
    public class DatabaseStructureUpdater
    {
        private Thread _databaseUpdatePendingInfoWorker;
        private string _pathToTemplateDatabase;
        private readonly List<ErrorItem> _errors = new List<ErrorItem>();

        public List<ErrorItem> GetErrors()
        {
            // Returns a copy, so callers cannot change the collected list.
            return new List<ErrorItem>(_errors);
        }

        public bool UpdateDatabaseIfRequired(DBA dba, bool transaction)
        {
            return UpdateDatabase(dba.PathToDatabaseFile);
        }

        /// <summary>
        /// Returns false if any step throws, with the exception recorded. Otherwise it returns the
        /// AND of the structure, enum and version steps. Fixer errors only go to _errors and do not
        /// change the result.
        /// </summary>
        public bool UpdateDatabase(string pathToDatabaseToUpdate)
        {
            bool ok = true;
            var productiveDba = new DBA(pathToDatabaseToUpdate);

            try
            {
                productiveDba.OpenDBConnection();

                string enumsFilename = productiveDba.GetDatabaseStatus("EnumVersion", false);
                // GetTempFileName creates an empty file, and the template bytes then overwrite it.
                _pathToTemplateDatabase = Path.GetTempFileName();
                DeserializeTemplateDatabaseToFile(_pathToTemplateDatabase);

                ok &= UpdateDatabaseStructure(productiveDba, _pathToTemplateDatabase);

                ok &= UpdateEnums(productiveDba);

                productiveDba.OpenDBConnection();

                ok &= SetRequiredDmsVersion(productiveDba);

                // Several fixers read _pathToTemplateDatabase, so the template file must be
                // deleted only after the fixers have run.
                FixDataIssuesIfRequired(pathToDatabaseToUpdate);
                DeleteTemplateDatabase(_pathToTemplateDatabase);
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "UpdateDatabase() failed to update productive database."));
                productiveDba.CloseDBConnection();
                return false;
            }

            productiveDba.CloseDBConnection();
            return ok;
        }

        /// <summary>
        /// Checks whether the database structure matches (for now) the hard-coded database version.
        /// If not, this method will do its best to fix the problem.
        /// </summary>
        /// <param name="productDatabaseAccess">The database access object.</param>
        /// <param name="pathToTemplateDatabase">The database file to be used to compare and (possibly) fix the structure.</param>
        /// <returns>True if everything is fine. False otherwise.</returns>
        private bool UpdateDatabaseStructure(DBA productDatabaseAccess, string pathToTemplateDatabase)
        {
            // A missing or unparsable version counts as 0, so such a database always goes through
            // the comparison.
            var currentDatabaseStructureVersion = GetIncrementalDatabaseVersion(productDatabaseAccess, false);
            // 20 must match the template's IncrementalDatabaseVersion. The inner overload throws
            // if they differ.
            if (20 <= currentDatabaseStructureVersion)
                return true;

            var ok = false;
            var templateDbAccess = new DBA(pathToTemplateDatabase);

            using (var connection = new DbaConnectionScope(templateDbAccess))
            {
                try
                {
                    ok = UpdateDatabaseStructure(productDatabaseAccess, connection.Dba);
                }
                catch (Exception ex)
                {
                    _errors.Add(new ErrorItem(ex, "UpdateDatabaseStructure() caught an unhandled exception from UpdateDatabaseIfRequired()"));
                }
            }
            // ok is still false when the inner call threw, so that case records two error entries.
            if (!ok) 
                _errors.Add(new ErrorItem(null, "UpdateDatabaseStructure() failed to update database structure."));

            return ok;
        }

        private bool UpdateDatabaseStructure(DBA productiveDba, DBA templateDba)
        {
            var dbaEmbeddedVersion = GetIncrementalDatabaseVersion(templateDba, false);
            var dbaDatabaseVersion = GetIncrementalDatabaseVersion(productiveDba, false);
            // A mismatch means the embedded template and the code constant disagree. The exception
            // is caught and recorded by the caller.
            if (dbaEmbeddedVersion != 20)
                throw new Exception("Included template database version differs from compiled constant."); //your fault, fix the template database!
            // Databases at or above the template version are left untouched.
            if (dbaEmbeddedVersion <= dbaDatabaseVersion)
                return true; // everything is ok

            var comparer = new DBStructureCompare();
            var result = comparer.Compare(templateDba.PathToDatabaseFile, string.Empty, productiveDba.PathToDatabaseFile, string.Empty, true);
            // The comparer works on the file paths, not on this connection, so the connection is
            // reopened before the status writes below.
            productiveDba.CloseDBConnection();
            productiveDba.OpenDBConnection();
            // The version is raised only when the comparer reports DatabaseAUsedForChange.
            // Otherwise it stays below 20, and the comparison runs again on the next update. The
            // log entry is written either way, and the method returns true whatever the result.
            if ((result & CompareResult.DatabaseAUsedForChange) == CompareResult.DatabaseAUsedForChange)
                productiveDba.SetDataBaseStatus("IncrementalDatabaseVersion", dbaEmbeddedVersion.ToString(CultureInfo.InvariantCulture), false);
            productiveDba.AddLoggingInformation(LoggingEvent.DatabaseChanged,
                Application.ProductVersion,
                "Sample Vendor Ltd",
                string.Format("Comparer result: {0} ({1})", result, (int)result),
                false);

            return true;
        }

        private void DeserializeTemplateDatabaseToFile(string pathToTemplateDatabase)
        {
            System.IO.File.WriteAllBytes(pathToTemplateDatabase, FileResource.TemplateDatabase);
        }

        private void DeleteTemplateDatabase(string pathToTemplateDatabase)
        {
            try
            {
                System.IO.File.Delete(pathToTemplateDatabase);
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Failed to delete temporary template database."));
            }
        }

        /// <summary>
        /// Opens the database and sets the required-version to the current-version, 
        /// if the current version is higher than the specified required version.
        /// </summary>
        /// <param name="testDba"></param>
        /// <returns></returns>
        private bool SetRequiredDmsVersion(DBA testDba)
        {
            var ok = true;
            var requiredVersion = testDba.GetDatabaseStatus("MinRequiredDMTVersion", false);
            // This is set before the early returns, so it is updated in every application.
            Helper.LastOpenendWithDmsVersion = requiredVersion;
            // Ordinal, case-sensitive match. Any other product name skips the writes and reports
            // success.
            if (!string.Equals(Application.ProductName, "Database Editor"))
                return true; // only the official DB editor is allowed to mess with this entry (same for enums by the way)
            // Returns early when IsSecondVersionBigger ranks the stored required version above
            // this product's version. Otherwise all three entries are set to this product's
            // version.
            if (Helper.IsSecondVersionBigger(Application.ProductVersion, requiredVersion))
                return true; // nothing to do here
            try
            {
                // If a later write throws, the earlier entries stay written and the method returns
                // false.
                testDba.SetDataBaseStatus("MinRequiredDMTVersion", Application.ProductVersion, false);
                testDba.SetDataBaseStatus("EnumVersion", Application.ProductVersion, false);
                testDba.SetDataBaseStatus("DBStructure", Application.ProductVersion, false);
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception occured in SetRequiredDmsVersion()."));
                ok = false;
            }
            return ok;
        }

        private static string GetAssemblyVersion(Assembly assembly)
        {
            int iBeginOfVersion = assembly.FullName.IndexOf("Version=", StringComparison.CurrentCultureIgnoreCase) + "Version=".Length;
            string sRes = string.Empty;
            for (int i = iBeginOfVersion; i < assembly.FullName.Length; i++)
            {
                char c = assembly.FullName[i];
                if (!char.IsDigit(c) && c != '.')
                    break;
                sRes = sRes + c;
            }
            return sRes;
        }

        private static string GetAssemblyFileVersion(Assembly assembly)
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
        }

        private static string GetAssemblyName(Assembly enumAssembly)
        {
            var fna = enumAssembly.FullName.Split(',');
            if (fna.Length > 0)
                return fna[0].Trim();
            return string.Empty;
        }

        /// <summary>
        /// Two status entries are used: EnumDefinitionFileName holds the assembly's short name, and
        /// an entry keyed by that short name holds its file version.
        /// </summary>
        private bool UpdateEnums(DBA testDba)
        {
            var ok = true;
            testDba.OpenDBConnection();

            try
            {
                var enumAssembly = Assembly.GetAssembly(typeof(LanguageDependentInfoTypes));
                var assemblyShortName = GetAssemblyName(enumAssembly);
                var assemblyVersion = GetAssemblyFileVersion(enumAssembly);

                // find out if the db already knows about our current enum file name (or contains an empty or outdated description in general)
                var dbEnumFileVersion = testDba.GetDatabaseStatus(assemblyShortName, false); // name from assembly that defines enum enumFileName
                var dbEnumFileName = testDba.GetDatabaseStatus("EnumDefinitionFileName", false);

                // The name is compared case-insensitively.
                var dbEnumFileNameDiffers = !string.Equals(assemblyShortName, dbEnumFileName, StringComparison.InvariantCultureIgnoreCase);
                var dbEnumFileVersionIsDefault = string.IsNullOrWhiteSpace(dbEnumFileVersion);
                var dbEnumFileVersionIsHigherVersionThanAssembly = true;
                if (!dbEnumFileVersionIsDefault)
                    dbEnumFileVersionIsHigherVersionThanAssembly = Helper.IsSecondVersionBigger(dbEnumFileVersion, assemblyVersion);

                if (dbEnumFileNameDiffers || // enumeration assembly has changed to even better structure
                    dbEnumFileVersionIsDefault || // if this part of the db is not set at all, enums must definitly be initialized
                    dbEnumFileVersionIsHigherVersionThanAssembly) //someone has overwritten LanguageDependetInfoTypes.dll with older version! => update everything, assume that the structure exe is the correct version!
                {
                    // The name and version are recorded only after a successful import, so a
                    // failed import is tried again on the next update.
                    ok = testDba.ImportEnums();

                    // remember file name
                    if (ok)
                    {
                        testDba.SetDataBaseStatus("EnumDefinitionFileName", assemblyShortName, false);
                        testDba.SetDataBaseStatus(assemblyShortName, assemblyVersion, false);
                    }
                }
            }
            catch (Exception ex)
            {
                _errors.Add(new ErrorItem(ex, "Exception\u00A0occured\u00A0in\u00A0UpdateEnums()."));
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// A missing, empty or non-integer value gives 0. For example, "19" gives 19 and "abc"
        /// gives 0.
        /// </summary>
        public static int GetIncrementalDatabaseVersion(DBA dba, bool useTransaction)
        {
            var incdbv = dba.GetDatabaseStatus("IncrementalDatabaseVersion", useTransaction);
            int val;
            if (!int.TryParse(incdbv, out val))
                val = 0;
            return val;
        }

        private void FixDataIssuesIfRequired(string pathToDatabaseToUpdate)
        {
            // An exception from FixIssue is recorded, and the next fixer still runs. An exception
            // from UpdateRequired escapes to UpdateDatabase, which then returns false.
            Action<IIssueFixer> fixDataIfRequired = fixer =>
            {
                if (!fixer.UpdateRequired())
                    return;
                try
                {
                    fixer.FixIssue(pathToDatabaseToUpdate);
                }
                catch (Exception ex)
                {
                    _errors.Add(new ErrorItem(ex, string.Format("Error in {0}", fixer.GetType().FullName)));
                }
            };

            // Fixers run in list order, each on the database file path.
            fixDataIfRequired(new LampColorTemperatureSetter(_errors));
            fixDataIfRequired(new DialDefinedinfoFixer(_errors));
            fixDataIfRequired(new LampColorTemperatureSetter(_errors));
            fixDataIfRequired(new MultipleUsedFakelampFixer(_errors));
            fixDataIfRequired(new EnergyLabelEnlargeFieldFixer(_errors));

            fixDataIfRequired(new Dimmable1_10LSFixer(_errors));
            fixDataIfRequired(new LUMsearchInfoToStructureFixer());
            fixDataIfRequired(new MissingArticleUpdateGuidFixer());    // depends on LUMsearch fixes!
            fixDataIfRequired(new LumSearchElectricTranslationFixer());
            fixDataIfRequired(new MissingDesignCriteriaFixer(_pathToTemplateDatabase));
            fixDataIfRequired(new DcControllabilityFixer());
            fixDataIfRequired(new WrongDcLdisFixer());
            fixDataIfRequired(new UpdateLumsearchTables(_pathToTemplateDatabase, _errors));
            fixDataIfRequired(new CorrectLampPowerForAbsolutePhotometries(_errors));
            fixDataIfRequired(new CorrectNoLampsForAbsoluteLuminaires(_errors));
            fixDataIfRequired(new DcLampTypesFixer(_pathToTemplateDatabase));
            fixDataIfRequired(new DcLampTypeDuplicatesFixer());
            fixDataIfRequired(new CleanLampTableFixer());
            fixDataIfRequired(new DcAdjustabilityFixer());
            fixDataIfRequired(new DeleteLsMountingTypeAttributes());
            fixDataIfRequired(new CleanUpLumSearchAttributes());
            fixDataIfRequired(new EquipmentFixer());
            //begin of legacy fixes
            fixDataIfRequired(new CreateRegionalisationEntries(_pathToTemplateDatabase));
            fixDataIfRequired(new CreateAttributeEntries(_pathToTemplateDatabase));
            fixDataIfRequired(new LastModifiedSetFixer());              // only FOR old projects! (all those created before this fix was implemented)
            fixDataIfRequired(new MissingSpectrumFixer(_pathToTemplateDatabase));
            fixDataIfRequired(new LumSearchColorRenderingIndexFixer()); // only FOR old projects! (all those created before this fix was implemented)
            fixDataIfRequired(new AddDynAttrSortNoAndFlagColumnFixer()); // Add Sortno to Dynamic Attributes, to sort AttributGrouping
            fixDataIfRequired(new AddSearchTableColumns());             // Add missing columns to search tables
            fixDataIfRequired(new MaintenanceTypeFixer());              // add missing maintenance types to project luminaires
            fixDataIfRequired(new RegionalizationParentNodeFixer());    // only useful for databases which contain regionalizations
            fixDataIfRequired(new LumSearchPdfTypeFixer());             // only to prevent unloawd excaptions when the database is used in LumSearch
            fixDataIfRequired(new OverrideModelGeometryEnumFixer());    // enum changes for Overide Models (from bool to enum))
            //end of legacy fixes
            //ALL FIXES DONE!
        }
    }
}
