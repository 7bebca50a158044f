using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using Dial.Security.Cryptography;
using DictionaryValueType = System.Collections.Generic.Dictionary<string, object>;
using DictionaryStringToolSettings = System.Collections.Generic.Dictionary<string, Structure.ToolSettings>;

namespace Structure {
    /// <summary>
    /// Persisted settings live in _settings and session-only values in _tempSettings. Per-brand
    /// copies are kept inside _settings under "BrandSettings".
    /// </summary>
    public static class ToolSettingsAccess {
        private static ToolSettings _settings = new ToolSettings();
        private static ToolSettings _tempSettings = new ToolSettings();
        private static string _path = String.Empty;

        /// <summary>
        /// Path for the settings object, where it should be stored
        /// </summary>
        public static string Path {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// A stored null also yields defaultValue. A stored value of another type throws on the
        /// cast.
        /// </summary>
        public static T GetOptionSave<T>(string key, T defaultValue) {
            object o = GetOption(key);
            return (o == null) ? defaultValue : (T)o;
        }

        public static void SetOption(string key, object value) {
            SetOption(_settings, key, value);
        }
        /// <summary>
        /// Sets an option for a toolsettings object
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetOption(ToolSettings settings, string key, object value) {
            // Adds or overwrites. A null value is stored as an entry, not removed.
            if (!settings.Content.ContainsKey(key))
                settings.Content.Add(key, value);
            else settings.Content[key] = value;
        }
        /// <summary>
        /// The encrypted GUID given by the license in the key generator,
        /// license checks are performed only with this in this object in the settings file
        /// This is not a sufficient security system, but a first level of protection.
        /// Insufficient because given implied knowledge about inner workings of the tool one can reverse-engineer it
        /// </summary>
        public static string GetLicenseKey() {
            return (string)GetOption("LicenseKey");
        }

        public static object GetOption(string key) {
            return GetOption(_settings, key);
        }
        /// <summary>
        /// Gets a list of database labels stored in the settings
        /// </summary>
        public static List<string> GetPossibleDatabaseLabels()
        {
            // Only the top-level database settings are listed, not those kept per brand.
            if (_settings.DatabaseSettings == null)
                return new List<string>();

            return _settings.DatabaseSettings.Keys.ToList();
        }
        public static object GetOption(ToolSettings settings, string key) {
            return settings.Content.ContainsKey(key) ? settings.Content[key] : null;
        }

        public static void SetSessionOption(string key, object value) {
            if (!_tempSettings.Content.ContainsKey(key))
                _tempSettings.Content.Add(key, value);
            else _tempSettings.Content[key] = value;
        }

        public static object GetSessionOption(string key) {
            return _tempSettings.Content.ContainsKey(key) ? _tempSettings.Content[key] : null;
        }

        /// <summary>
        /// Clears the temporary saved session settings
        /// </summary>
        public static void ClearSessionSettings() {
            _tempSettings = new ToolSettings();
        }

        /// <summary>
        /// Loads the application settings for the tool defaulting to the one in the settings file
        /// </summary>
        public static void LoadSettings( string path ) {
            // If Deserialize returns null, _settings becomes null here, whereas LoadSettings()
            // throws instead.
            _settings = (ToolSettings)Helper.Deserialize( path );
            _path = path;
        }

        public static void ImportSettings(string path)
        {
            bool logoReset = false;
            ToolSettings importedSettings = (ToolSettings) Helper.Deserialize(path);
            foreach (string key in importedSettings.Content.Keys)
            {
                SetOption(key, importedSettings.Content[key]);
                if (key == "ManufLogo")
                    logoReset = true;
            }
            // An import without "ManufLogo" clears the current logo rather than keeping the old
            // one.
            if (!logoReset) 
                SetOption("ManufLogo", null);
        }

        /// <summary>
        /// Imports the settings from a file. Also stores a copy of the settings for the specified brand
        /// </summary>
        /// <param name="path">The path to the settings file</param>
        /// <param name="brand">The brand name of the brand for which the settings should also be stored</param>
        public static void ImportSettings(string path, string brand) {
            // The brand's copy takes all imported keys only if the brand was new, no licensee is
            // known, or the import matches the live brand and database. Otherwise only its
            // per-database entry and logo change.
            object settingsObj = GetOption("BrandSettings");
            DictionaryStringToolSettings brandSettings = settingsObj != null ? (DictionaryStringToolSettings) settingsObj : new DictionaryStringToolSettings();
            bool brandSettingsDoNotExist = !brandSettings.ContainsKey(brand);
            ToolSettings ourBrandSettings = brandSettingsDoNotExist ? new ToolSettings() : brandSettings[brand];
            if (ourBrandSettings.DatabaseSettings == null)
                ourBrandSettings.DatabaseSettings = new Dictionary<string, Dictionary<string, object>>();
            ToolSettings importedSettings = (ToolSettings) Helper.Deserialize(path);
            bool logoReset = importedSettings.Content.ContainsKey("ManufLogo");
            if (!logoReset)
                SetOption(ourBrandSettings, "ManufLogo", null);
            string databaseLabel = null;
            if (importedSettings.Content.ContainsKey("DatabaseLabel"))
            {
                string label = (string) importedSettings.Content["DatabaseLabel"];
                // This stores the imported dictionary itself, not a copy.
                ourBrandSettings.DatabaseSettings[label] = importedSettings.Content;
                databaseLabel = label;
            }
            string licenseKey = ToolSettingsAccess.GetLicenseKey();
            string licensee = licenseKey != null ? ToolLicense.GetLicensee(licenseKey) : null;
            // Defaults to an empty string, so an import without "DatabaseLabel" (null) never
            // matches and leaves the live settings untouched.
            string currentDatabaseLabel = GetOptionSave("DatabaseLabel", string.Empty);
            // "BrandSettings" is skipped so the brand map is never nested inside itself.
            if (brandSettingsDoNotExist || licensee == null || (brand == licensee && currentDatabaseLabel == databaseLabel))
                foreach (string key in importedSettings.Content.Keys.Where(key => key != "BrandSettings"))
                    SetOption(ourBrandSettings, key, importedSettings.Content[key]);
            if (brand == licensee && currentDatabaseLabel == databaseLabel)
                foreach (string key in importedSettings.Content.Keys.Where(key => key != "BrandSettings"))
                    SetOption(key, importedSettings.Content[key]);
            brandSettings[brand] = ourBrandSettings;
            SetOption("BrandSettings", brandSettings);
        }

        /// <summary>
        /// Sets a setting of a brand
        /// </summary>
        /// <param name="brand">brand to set the setting for</param>
        /// <param name="key">Key for the setting </param>
        /// <param name="value">Value of the setting</param>
        public static void SetOption(string brand, string key, object value)
        {
            // Creates the map and the brand on first use. The whole map is written back under
            // "BrandSettings".
            DictionaryStringToolSettings brandSettings = (GetOption("BrandSettings") == null)
                ? new DictionaryStringToolSettings()
                : (DictionaryStringToolSettings) GetOption("BrandSettings");

            ToolSettings ourBrandSettings = brandSettings.ContainsKey(brand) ? brandSettings[brand] : new ToolSettings();
            SetOption(ourBrandSettings, key, value);
            if (brandSettings.ContainsKey(brand))
                brandSettings[brand] = ourBrandSettings;
            else brandSettings.Add(brand, ourBrandSettings);

            SetOption("BrandSettings", brandSettings);  
        }
        /// <summary>
        /// Gets a setting of a brand
        /// </summary>
        /// <param name="brand">brand to get the setting for</param>
        /// <param name="key">the key of the wanted value</param>
        /// <returns>the wanted value</returns>
        public static object GetOption(string brand, string key) {
            // An unknown brand or key returns null without creating any entry.
            DictionaryStringToolSettings brandSettings = (GetOption("BrandSettings") == null) 
                ? new DictionaryStringToolSettings()
                : (DictionaryStringToolSettings) GetOption("BrandSettings");

            ToolSettings brandSetting = brandSettings.ContainsKey(brand) ? brandSettings[brand] : new ToolSettings();
            return GetOption(brandSetting, key);
        }

        /// <summary>
        /// Imports the settings from a file, but without license information
        /// </summary>
        /// <param name="path">The path to the settings file</param>
        public static void ImportSettingsWithoutLicense(string path) {
            bool logoReset = false;
            ToolSettings importedSettings = (ToolSettings)Helper.Deserialize( path );
            foreach ( string key in importedSettings.Content.Keys ) {
                // The current license key is kept and the imported one is ignored. The logo is
                // still cleared if absent.
                if ( key != "LicenseKey" ) {
                    SetOption( key, importedSettings.Content[key] );
                }
                if (key == "ManufLogo") 
                    logoReset = true;
            }
            if (!logoReset)
                SetOption("ManufLogo", null);
        }

        /// <summary>
        /// Imports the toolsettings from a toolsettings objects
        /// </summary>
        /// <param name="settings"></param>
        public static void ImportSettings(ToolSettings settings) 
        {
            ImportSettings(settings, null);
        }
        /// <summary>
        /// Imports the settings of a given database if database label is not null, or otherwise the common settings
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="databaseLabel">If not null and exist, the settings of the given database are imported, 
        /// otherwise the database-independent settings are imported</param>
        public static void ImportSettings(ToolSettings settings, string databaseLabel)
        {
            bool logoReset = false;
            ToolSettings importedSettings = settings;
            // Falls back to the common Content when the label is null or not recorded.
            DictionaryValueType contentToLoad = (databaseLabel == null || importedSettings.DatabaseSettings == null || !importedSettings.DatabaseSettings.ContainsKey(databaseLabel))
                ? importedSettings.Content
                : importedSettings.DatabaseSettings[databaseLabel];

            foreach (string key in contentToLoad.Keys)
            {
                SetOption(key, contentToLoad[key] );
                if (key == "ManufLogo") 
                    logoReset = true;
            }
            if (!logoReset)
                SetOption("ManufLogo", null);
        }

        /// <summary>
        /// Stores the settings object in an object BrandSettings and stores that object in the settings.
        /// This seems kinda messy, but by this we don't change the structure of settings as stored in an
        /// xml file
        /// </summary>
        public static void StoreBrandSetting() {
            string brand;
            try
            {
                // GetLicensee returns "INVALID" for a missing or unverifiable key, so such
                // settings are filed under that name. Only a thrown error skips branding.
                brand = ToolLicense.GetLicensee((string)GetOption("LicenseKey"));
            }
            catch
            {
                //Something is fundamentally not working, don't brand the settings
                return;
            }

            DictionaryStringToolSettings brandSettings = (GetOption("BrandSettings") == null)
                ? new DictionaryStringToolSettings()
                : (DictionaryStringToolSettings)GetOption("BrandSettings");

            ToolSettings newBrandSettings = new ToolSettings();
            if (brandSettings.ContainsKey(brand))
                newBrandSettings.DatabaseSettings = brandSettings[brand].DatabaseSettings; //keep db settings recorded

            bool hasDatabaseLabelSetting = _settings.Content.ContainsKey("DatabaseLabel") && !String.IsNullOrWhiteSpace((string)_settings.Content["DatabaseLabel"]);
            string databaseLabel = null;
            if (hasDatabaseLabelSetting)
                databaseLabel = (string)_settings.Content["DatabaseLabel"];
            if (hasDatabaseLabelSetting && !newBrandSettings.DatabaseSettings.ContainsKey(databaseLabel))
                newBrandSettings.DatabaseSettings.Add(databaseLabel, new Dictionary<string, object>());

            // Each key goes to the brand's common copy and, when a label is set, to that
            // database's copy too.
            foreach (string key in _settings.Content.Keys.Where(key => key != "BrandSettings"))
            {
                newBrandSettings.Content[key] = _settings.Content[key];
                if (hasDatabaseLabelSetting)
                {
                    newBrandSettings.DatabaseSettings[databaseLabel][key] = _settings.Content[key];
                }
            }            
            brandSettings[brand] = newBrandSettings; //overwrite or put in new brand setting
            SetOption("BrandSettings", brandSettings);
        }

        public static void ReStoreBrandSetting(string brand) {
            DictionaryStringToolSettings brandSettings = (DictionaryStringToolSettings) GetOption("BrandSettings");
            string brandSetting = brand;
            string databaseLabel = null;
            // A name like "Maker - Main" selects brand "Maker" and database "Main", but only if
            // "Maker" is a stored brand. Otherwise the whole string is looked up as the brand.
            if (brand.Contains(" - "))
            {
                string[] sep = new string[1];
                sep[0] = " - ";
                string[] split = brand.Split(sep, StringSplitOptions.None);
                if (brandSettings != null && brandSettings.ContainsKey(split[0].Trim()))
                {
                    brandSetting = split[0].Trim();
                    databaseLabel = split[1].Trim();
                }
            }

            if (brandSettings == null || !brandSettings.ContainsKey(brandSetting)) {
                throw new ArgumentException("Brand not found");
            }
            _settings.Content.Clear(); //don't copy from previous settings, but run on new settings
            // Clear removed the brand map as well, so it is put back before importing.
            SetOption("BrandSettings", brandSettings); // reset value to settings
            ImportSettings(brandSettings[brandSetting], databaseLabel);
        }

        public static void SaveSettingsWithoutBrands() {
            Helper.Serialize(_settings, _path);
            // Failures while setting the access rule are swallowed, since the file has already
            // been written by then.
            try {
                FileSecurity fs = new FileSecurity(_path, AccessControlSections.All);
                fs.SetAccessRule(new FileSystemAccessRule("Jeder", FileSystemRights.FullControl, AccessControlType.Allow));

                System.IO.File.SetAccessControl(_path, fs);
            }
            catch { }
        }
        public static void SaveSettingsWithoutBrands(string path) {
            Helper.Serialize(_settings, path);
            try {
                FileSecurity fs = new FileSecurity(path, AccessControlSections.All);
                fs.SetAccessRule(new FileSystemAccessRule("Jeder", FileSystemRights.FullControl, AccessControlType.Allow));

                System.IO.File.SetAccessControl(path, fs);
            }
            catch { }
        }

        public static void SaveSettings(string path) {
            // The current settings are snapshotted into the brand map first, so the saved file
            // includes them.
            StoreBrandSetting();
            Helper.Serialize(_settings, path);
        }

        public static void LoadSettings()
        {
            // A null result throws and keeps the previous _settings.
            if (Helper.Deserialize(_path) != null)
            {
                _settings = (ToolSettings)Helper.Deserialize(_path);
            }
            else
            {
                throw new Exception("Failed to load settings");
            }
        }

        public static void SaveSettings()
        {
            StoreBrandSetting();
            Helper.Serialize(_settings, _path);
        }
    }
}
