/*
 * Models a catalogue article as a node. Its scalar attributes (EAN, voltage, IK rating, expiration
 * date and others) are kept as info values and language-dependent strings in the BasicFilesObject
 * base, read and written through GetDialDefinedInfoValue, SetDialDefinedInfoValue and the LDI
 * helpers. It also holds plain lists of groups, regions, geometries and geometry combinations, and
 * picks out attached files by category or subtype. Lamp, equipment and lamp-data queries all go
 * through ULDEngine.GetDataItems and walk each data item's LEO list, taking the main LampData and
 * then its optionals. ArticleExtensions saves absolute-photometry lamps found in nested geometry
 * combinations and writes back the IDs the database returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using StructureEnums;
using Structure.LUMsearchManufFeatures;
using Structure.LUMsearchManufFeatures.Container;

using Structure.ExtensionClasses;
using Structure.Dx4_.Compatibility;
using PhotometricFunctions;

namespace Structure
{
    /// <summary>
    /// Clone copies the whole object graph with BinaryFormatter, which needs this attribute; every
    /// type reachable from an Article must also be serializable for Clone to succeed.
    /// </summary>
    [Serializable]
    public class Article : BasicFilesObject, ICloneable
    {
        /// <summary>
        /// Stored as a double info value; the getter reads it with 0 passed as the default argument
        /// and casts to int, so a stored 3.9 comes back as 3.
        /// </summary>
        public int ProductTypeID
        {
            get
            {
                return (int)GetDialDefinedInfoValue(InfoTypes.ProductTypeID, 0d);
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.ProductTypeID, (double)value);
            }
        }

        public string Ean
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.EAN, string.Empty);
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.EAN, value);
            }
        }

        /// <summary>
        /// Kept as one semicolon-joined string. With no stored value the getter's default "None"
        /// yields the one-element list ["None"], not an empty list.
        /// </summary>
        public List<string> BatteryPowerSupplyValues
        {
            get
            {
                string value = GetDialDefinedInfoValue(InfoTypes.BatteryPowerSupplyValues, "None");

                return value.Split(';').ToList();
            }
            set
            {
                // Commas inside each entry become periods before joining, so ["3,7", "12"] is
                // stored as "3.7;12"; an entry containing ';' would be split into several entries
                // on the next read.
                string s = string.Join(";", value.Select(t => t.Replace(',', '.')));
                SetDialDefinedInfoValue(InfoTypes.BatteryPowerSupplyValues, s);
            }
        }

        /// <summary>
        /// Uses the same semicolon format as BatteryPowerSupplyValues, but an unset, empty or
        /// whitespace value reads as an empty list, and the setter stores entries unchanged without
        /// replacing commas.
        /// </summary>
        public List<string> ElectricCurrentValues
        {
            get
            {
            string value = GetDialDefinedInfoValue(InfoTypes.ElectricCurrentValues, string.Empty);
            if (string.IsNullOrWhiteSpace(value))
                    return new List<string>();
                return value.Split(';').ToList();
            }
            set
            {
                string s = string.Join(";", value);
                SetDialDefinedInfoValue(InfoTypes.ElectricCurrentValues, s);
            }
        }

        private bool _useNotInLumSearch;

        /// <summary>
        /// Held as the DbUpdateGuid info value; only code in this assembly can set it.
        /// </summary>
        public string UpdateGUID
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.DbUpdateGuid, string.Empty);
            }

            internal set
            {
                SetDialDefinedInfoValue(InfoTypes.DbUpdateGuid, value);
            }
        }

        /// <summary>
        /// Returns the first entry of m_Files whose FileCategory is ULD, or null when no entry has
        /// that category.
        /// </summary>
        public File ULDFile
        {
            get
            {
                foreach (var file in m_Files)
                {
                    if (file.FileCategory == (int)FileCategories.ULD)
                    {
                        return file;
                    }
                }

                return null;
            }

            set
            {
                // Removes every ULD-category entry; i is stepped back after each RemoveAt so the
                // entry that shifts into slot i is still checked.
                for (var i = 0; i < m_Files.Count; i++)
                {
                    if (m_Files[i].FileCategory == (int)FileCategories.ULD)
                    {
                        m_Files.RemoveAt(i);
                        i -= 1;
                    }
                }

                // The value is appended with its category unchanged, so the getter finds it only
                // if its FileCategory is already ULD.
                m_Files.Add(value);
            }
        }

        public List<DesignCategory> DesignCategories { get; set; }

        public List<Group> Groups { get; set; }
        public List<Region> Regions { get; set; }

        public List<GeometryOptional> GeometryOptionals { get; set; }

        public Int32 ArticleInfoID { get; set; }
        
        public List<GeometryCombiOptional> GeometryCombiOptionals { get; set; }

        public Mounting MountingNode { get; set; }

        public MountingOptional MountingOptionalsNode { get; set; }

        public String InternalIdentifier { get; set; }

        public String Manufacturer { get; set; }

        public DateTime TimeStamp { get; set; }

        public DateTime LastModified { get; set; }

        public List<GeometryCombi> GeometryCombis { get; set; }

        public List<Geometry> Geometries { get; set; }

        public List<LUMsearchApplication> LUMSearchApplications { get; set; }

        /// <summary>
        /// Created by each constructor with this article passed in; code outside the class cannot
        /// replace it.
        /// </summary>
        public LUMsearchManufFeatures.LUMsearchManufFeatures LUMSearchManufFeatures { get; private set; }

        public string NominalVoltage
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.NominalVoltage, string.Empty);
            }

            set
            {
                SetDialDefinedInfoValue(InfoTypes.NominalVoltage, value);
            }
        }

        public string IkRating
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.IkRating, string.Empty);
            }

            set
            {
                SetDialDefinedInfoValue(InfoTypes.IkRating, value);
            }
        }

        public string ApplianceClass
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.ApplianceClass, string.Empty);
            }

            set
            {
                SetDialDefinedInfoValue(InfoTypes.ApplianceClass, value);
            }
        }

        /// <summary>
        /// Stored as a string made by Convert.ToString in the current culture and parsed back by
        /// DateTime.TryParse in the same culture.
        /// </summary>
        public DateTime ExpirationDate
        {
            get
            {
                try
                {
                    string expDateString = GetDialDefinedInfoValue(InfoTypes.ExpirationDate, string.Empty);
                    // An unset value reads as today's date at midnight, local time.
                    if (String.IsNullOrEmpty(expDateString))
                        return DateTime.Now.Date;
                    DateTime temp;
                   // If the string cannot be parsed, TryParse leaves temp at DateTime.MinValue and
                   // that value is returned.
                   DateTime.TryParse(expDateString, out temp);
                   return temp;
                }
                catch
                {
                    // Any exception while reading yields the current local time, time of day
                    // included.
                    return DateTime.Now;
                }
            }

            set
            {
                try
                {
                    // Only the date part is kept, so 2:30 pm on some day is stored as that day's
                    // midnight.
                    string expDateString = Convert.ToString(value.Date);
                    SetDialDefinedInfoValue(InfoTypes.ExpirationDate, expDateString);
                }
                catch
                {
                    // If converting or storing throws, today's date is stored instead.
                    string expDateString = Convert.ToString(DateTime.Now.Date);
                    SetDialDefinedInfoValue(InfoTypes.ExpirationDate, expDateString);
                }
            }
        }

        /// <summary>
        /// Returns the language-dependent info object itself, unlike GetName, which returns the
        /// string for one language.
        /// </summary>
        public LanguageDependentInformation Name
        {
            get
            {
                return GetDialDefinedLDI(LanguageDependentInfoTypes.ArticleName);
            }
        }

        public LanguageDependentInformation Number
        {
            get
            {
                return GetDialDefinedLDI(LanguageDependentInfoTypes.Number);
            }
        }

        public LanguageDependentInformation Description
        {
            get
            {
                return GetDialDefinedLDI(LanguageDependentInfoTypes.Description);
            }
        }


        public int Status { get; set; }

        /// <summary>
        /// Every constructor sets all list properties to empty lists and ArticleInfoID to -1, so
        /// callers can add to collections without null checks. This overload leaves the ID at the
        /// base default and stamps TimeStamp and LastModified with the current UTC time.
        /// </summary>
        public Article()
        {
            GeometryCombiOptionals = new List<GeometryCombiOptional>();
            ArticleInfoID = -1;
            Groups = new List<Group>();
            DesignCategories = new List<DesignCategory>();
            GeometryOptionals = new List<GeometryOptional>();
            Geometries = new List<Geometry>();
            GeometryCombis = new List<GeometryCombi>();
            TimeStamp = DateTime.UtcNow;
            LastModified = DateTime.UtcNow;
            Manufacturer = String.Empty;
            InternalIdentifier = String.Empty;
            NodeType = (int)NodeTypes.Article;
            LUMSearchManufFeatures = new LUMsearchManufFeatures.LUMsearchManufFeatures(this);
            LUMSearchApplications = new List<LUMsearchApplication>();
            Regions = new List<Region>();
        }

        /// <summary>
        /// Same initialisation, plus the given id is written to the base field m_ID.
        /// </summary>
        public Article(int id)
        {
            GeometryCombiOptionals = new List<GeometryCombiOptional>();
            ArticleInfoID = -1;
            Groups = new List<Group>();
            DesignCategories = new List<DesignCategory>();
            GeometryOptionals = new List<GeometryOptional>();
            Geometries = new List<Geometry>();
            GeometryCombis = new List<GeometryCombi>();
            TimeStamp = DateTime.UtcNow;
            LastModified = DateTime.UtcNow;
            Manufacturer = String.Empty;
            InternalIdentifier = String.Empty;
            m_ID = id;
            NodeType = (int)NodeTypes.Article;
            LUMSearchManufFeatures = new LUMsearchManufFeatures.LUMsearchManufFeatures(this);
            LUMSearchApplications = new List<LUMsearchApplication>();
            Regions = new List<Region>();
        }

        /// <summary>
        /// Stores internalIdentifier exactly as given, with no substitution for null, and leaves
        /// the ID at the base default.
        /// </summary>
        public Article(string internalIdentifier)
        {
            GeometryCombiOptionals = new List<GeometryCombiOptional>();
            ArticleInfoID = -1;
            Groups = new List<Group>();
            DesignCategories = new List<DesignCategory>();
            GeometryOptionals = new List<GeometryOptional>();
            Geometries = new List<Geometry>();
            GeometryCombis = new List<GeometryCombi>();
            TimeStamp = DateTime.UtcNow;
            LastModified = DateTime.UtcNow;
            Manufacturer = String.Empty;
            NodeType = (int)NodeTypes.Article;
            InternalIdentifier = internalIdentifier;
            LUMSearchManufFeatures = new LUMsearchManufFeatures.LUMsearchManufFeatures(this);
            LUMSearchApplications = new List<LUMsearchApplication>();
            Regions = new List<Region>();
        }

        public Article(int id, string internalIdentifier)
        {
            GeometryCombiOptionals = new List<GeometryCombiOptional>();
            ArticleInfoID = -1;
            Groups = new List<Group>();
            DesignCategories = new List<DesignCategory>();
            GeometryOptionals = new List<GeometryOptional>();
            Geometries = new List<Geometry>();
            GeometryCombis = new List<GeometryCombi>();
            TimeStamp = DateTime.UtcNow;
            LastModified = DateTime.UtcNow;
            Manufacturer = String.Empty;
            NodeType = (int)NodeTypes.Article;
            m_ID = id;
            InternalIdentifier = internalIdentifier;
            LUMSearchManufFeatures = new LUMsearchManufFeatures.LUMsearchManufFeatures(this);
            LUMSearchApplications = new List<LUMsearchApplication>();
            Regions = new List<Region>();
        }

        /// <summary>
        /// Uses timeStamp for both TimeStamp and LastModified instead of the current UTC time.
        /// </summary>
        public Article(int id, string internalIdentifier, DateTime timeStamp)
        {
            GeometryCombiOptionals = new List<GeometryCombiOptional>();
            ArticleInfoID = -1;
            Groups = new List<Group>();
            DesignCategories = new List<DesignCategory>();
            GeometryOptionals = new List<GeometryOptional>();
            Geometries = new List<Geometry>();
            GeometryCombis = new List<GeometryCombi>();
            Manufacturer = String.Empty;
            NodeType = (int)NodeTypes.Article;
            m_ID = id;
            InternalIdentifier = internalIdentifier;
            TimeStamp = timeStamp;
            LastModified = timeStamp;
            LUMSearchManufFeatures = new LUMsearchManufFeatures.LUMsearchManufFeatures(this);
            LUMSearchApplications = new List<LUMsearchApplication>();
            Regions = new List<Region>();
        }

        /// <summary>
        /// Makes a deep copy by serializing this article into a memory stream with BinaryFormatter
        /// and deserializing it back, so the copy shares no objects with the original; a
        /// non-serializable object anywhere in the graph makes Serialize throw.
        /// </summary>
        public object Clone()
        {
            object clone;

            using (var stream = new System.IO.MemoryStream())
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, this);
                // The stream must be rewound before Deserialize, which reads from the current
                // position.
                stream.Position = 0;
                clone = formatter.Deserialize(stream);
                stream.Close();
            }

            return clone;
        }
        
        /// <summary>
        /// Gets the name of the Family or Assortment
        /// </summary>
        /// <param name="groupType"></param>
        /// <param name="langID"></param>
        /// <returns></returns>
        public string Dx4GetFamiliyName(NodeSubTypes groupType, int langID)
        {
            string value = "";
            // Every group is checked with no early exit, so when several groups have the given
            // subtype the last one's name wins; with no match the result is the empty string.
            foreach (var grp in this.Groups)
            {
                if (grp.NodeSubType == (int)groupType)
                {
                    value = grp.GetName(langID);
                }
            }
            return value;
        }
         /// <summary>
        /// Gets the name of the Family or Assortment
        /// </summary>
        /// <param name="groupType"></param>
        /// <param name="langID"></param>
        /// <returns></returns>
        public string Dx4GetAssortmentName(NodeSubTypes groupType, int langID)
        {
            // Delegates to Dx4GetFamiliyName; the group subtype passed in decides whether a family
            // or an assortment name comes back.
            return Dx4GetFamiliyName(groupType, langID);
        }

        /// <summary>
        /// Internal marks are a list-valued info entry under InternalMarks; these four methods
        /// read, clear, remove from and append to that list through the base-class list helpers.
        /// </summary>
        public List<string> GetInternalMarks()
        {
            return GetDialDefinedInfoValueList(InfoTypes.InternalMarks, String.Empty);
        }

        public void ClearInternalMarks()
        {
            ClearDialDefinedInfoList(InfoTypes.InternalMarks);
        }

        public void DeleteInternalMark(String value)
        {
            DeleteDialDefinedInfoFromList(InfoTypes.InternalMarks, value);
        }

        public void AddInternalMark(String value)
        {
            AddDialDefinedInfoToList(InfoTypes.InternalMarks, value);
        }
       
        /// <summary>
        /// Get the internal article reference number (defined by the manufacturer) in the language with the given ID
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        public string GetNumber(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Number, langID);
        }

        /// <summary>
        /// Get the description in the language with the given ID
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        public string GetDescription(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.Description, langID);
        }

        /// <summary>
        /// Get the advertisement text in the language with the given ID
        /// </summary>
        /// <param name="langID"></param>
        /// <returns></returns>
        public string GetAdvertisementText(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.AdvertisementText, langID);
        }
        
        /// <summary>
        /// Gets the lanuage dependent part of the article name in the language with the given ID
        /// </summary>
        /// <param name="langID">The language ID</param>
        /// <returns>The requested article name</returns>
        public string GetName(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleName, langID);
        }

        /// <summary>
        /// Set the article name in the language with the given langID
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="name"></param>
        public void SetName(int langID, string name)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleName, langID, name);
        }

        /// <summary>
        /// Set the description for the language with the given ID
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="description"></param>
        public void SetDescription(int langID, string description)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.Description, langID, description);
        }

        /// <summary>
        /// Set the advertisement text for the language with the given ID
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="advertisementText"></param>
        public void SetAdvertisementText(int langID, string advertisementText)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.AdvertisementText, langID, advertisementText);
        }

        /// <summary>
        /// Set the internal reference for the language with the given ID
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="number"></param>
        public void SetNumber(int langID, string number)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.Number, langID, number);
        }

        /// <summary>
        /// Returns all lamps used by this article
        /// </summary>
        /// <returns></returns>
        public List<LampGeometry> GetLamps()
        {
            // GetDataItems derives the data items from this article; each item's LEO list supplies
            // a main LampData followed by optional lamp data.
            var data = ULDEngine.GetDataItems(this);

            var lamps = new List<LampGeometry>();

            if (data.Count > 0)
            {

                foreach (var item in data)
                {
                    var leoList = item.LEOList;

                    foreach (var leo in leoList)
                    {
                        // The main lamp is added first, so in the result each LEO's primary lamp
                        // comes before its optional lamps.
                        if (leo.LampData != null && leo.LampData.Lamp != null)
                        {
                            lamps.Add(leo.LampData.Lamp);
                        }
                        if (leo.LampDataOptionals != null && leo.LampDataOptionals.Count > 0)
                        {
                            // Sorts the optional list in place with its element type's default
                            // ordering, so the LEO keeps this order after the call and the
                            // optionals are added in sorted order.
                            leo.LampDataOptionals.Sort();

                            foreach (var lampData in leo.LampDataOptionals)
                            {
                                if (lampData != null && lampData.Lamp != null)
                                {
                                    lamps.Add(lampData.Lamp);
                                }
                            }
                        }
                    }

                }
            }

            return lamps;
        }

        /// <summary>
        /// Hands the whole article to the given modifier; a null sorter leaves the article
        /// unchanged.
        /// </summary>
        public void SortLamps(IObjectModificator<Article> sorter)
        {
            if(sorter!=null)
                sorter.Modify(this);
        }

        /// <summary>
        /// Returns all equipments used by this article
        /// </summary>
        /// <returns></returns>
        public List<Equipment> GetEquipments()
        {
            // Walks the same structure as GetLamps and collects each non-null Equip, but does not
            // sort the optional lists, so optionals come in their stored order.
            var data = ULDEngine.GetDataItems(this);

            var equipments = new List<Equipment>();

            if (data.Count > 0)
            {
                foreach (var item in data)
                {
                    var leoList = item.LEOList;

                    foreach (var leo in leoList)
                    {
                        if (leo.LampData != null && leo.LampData.Equip != null)
                        {
                            equipments.Add(leo.LampData.Equip);
                        }
                        if (leo.LampDataOptionals != null && leo.LampDataOptionals.Count > 0)
                        {
                            foreach (var lampData in leo.LampDataOptionals)
                            {
                                if (lampData != null && lampData.Equip != null)
                                {
                                    equipments.Add(lampData.Equip);
                                }
                            }
                        }
                    }
                }
            }

            return equipments;
        }


        public List<LampData> GetLampData()
        {
            // Collects the LampData objects themselves rather than their lamps or equipment;
            // GetDefaultEquipment builds on this list.
            var data = ULDEngine.GetDataItems(this);

            var lampData = new List<LampData>();

            if (data.Count > 0)
            {
                foreach (var item in data)
                {
                    var leoList = item.LEOList;

                    foreach (var leo in leoList)
                    {
                        if (leo.LampData != null)
                        {
                            lampData.Add(leo.LampData);
                        }
                        if (leo.LampDataOptionals != null && leo.LampDataOptionals.Count > 0)
                        {
                            foreach (var lampData2 in leo.LampDataOptionals)
                            {
                                if (lampData2 != null)
                                {
                                    lampData.Add(lampData2);
                                }
                            }
                        }
                    }

                }
            }

            return lampData;
        }

        public Equipment GetDefaultEquipment()
        {
            var lampData = GetLampData();
            // Prefers the first lamp data whose equipment has SortNo 0; for equipments with SortNo
            // 2, 0, 0 the first of the two SortNo 0 entries is chosen.
            var distinctlampdata = lampData.Where(x => x.Equip != null && x.Equip.SortNo == 0);

            if (distinctlampdata.Any())
            {
                return distinctlampdata.First().Equip;
            }

            // With no such entry, the equipment of the first lamp data is returned; this is null
            // when the list is empty or that entry has no equipment.
            return lampData.Select(x => x.Equip).FirstOrDefault();
        }

        public LampGeometry GetDefaultLamp()
        {
            List<DataItem> tmpdi;
            // Fallback returned when no data item yields lamp data: a new lamp holding an empty
            // LampDataObj.
            var lamp = new LampGeometry();
            lamp.LampData = new LampDataObj();
            try
            {
                // A failure while building the data items is treated as having none, so the method
                // then returns the fallback lamp.
                tmpdi = ULDEngine.GetDataItems(this);
            }
            catch (Exception)
            {

                tmpdi = new List<DataItem>();
            }
            foreach (DataItem item in tmpdi)
            {
                foreach (LEO leo in item.LEOList)
                {
                    if (leo.LampData != null)
                    {
                        // Each lamp seen overwrites lamp, so with no SortNo 1 equipment the last
                        // lamp visited is returned; mains with SortNo 2 then 3 return the second
                        // one.
                        lamp = leo.LampData.Lamp;

                        if (leo.LampData.Equip != null && leo.LampData.Equip.SortNo == 1)
                        {
                            // The first lamp whose equipment has SortNo 1 ends the whole search at
                            // once, even when other LEOs remain.
                            return leo.LampData.Lamp;
                        }
                    }
                    if (leo.LampDataOptionals != null && leo.LampDataOptionals.Count > 0)
                    {
                        foreach (LampData lampDataObj in leo.LampDataOptionals)
                        {
                            if (lampDataObj == null)
                                continue;

                            lamp = lampDataObj.Lamp;

                            if (lampDataObj.Equip != null && lampDataObj.Equip.SortNo == 1)
                            {
                                return lampDataObj.Lamp;
                            }
                        }
                    }
                }
            }

            return lamp;
        }

        /// <summary>
        /// Finds the attached file by NodeSubType M4DFile in Files, skipping null entries; returns
        /// the first match or null.
        /// </summary>
        public File M4D
        {
            get
            {
                foreach (var file in Files)
                {
                    if (file != null && file.NodeSubType == (int)NodeSubTypes.M4DFile)
                        return file;
                }

                return null;
            }

            set
            {

                // A non-null value replaces the first M4D entry in place, and null removes that
                // entry. If no M4D entry exists, a non-null value is tagged and appended, and null
                // changes nothing. Each branch breaks, so only the first matching entry is
                // touched.
                bool isAssigned = false;
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i] != null && Files[i].NodeSubType == (int)NodeSubTypes.M4DFile)
                    {
                        if (value == null)
                        {
                            Files.RemoveAt(i);
                            break;
                        }
                        else
                        {
                            // The subtype is forced so the getter finds the value again even if it
                            // arrived with another subtype.
                            value.NodeSubType = (int)NodeSubTypes.M4DFile;
                            Files[i] = value;
                            isAssigned = true;
                            break;
                        }
                    }
                }

                if (!isAssigned && value != null)
                {
                    value.NodeSubType = (int)NodeSubTypes.M4DFile;
                    Files.Add(value);
                }
            }
        }

        /// <summary>
        /// Follows the same find, replace, remove and append rules as M4D, keyed on the PictureFile
        /// subtype.
        /// </summary>
        public File Picture
        {
            get
            {
                foreach (var file in Files)
                {
                    if (file != null && file.NodeSubType == (int)NodeSubTypes.PictureFile)
                        return file;
                }

                return null;
            }

            set
            {

                bool isAssigned = false;
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i] != null && Files[i].NodeSubType == (int)NodeSubTypes.PictureFile)
                    {
                        if (value == null)
                        {
                            Files.RemoveAt(i);
                            break;
                        }
                        else
                        {
                            value.NodeSubType = (int)NodeSubTypes.PictureFile;
                            Files[i] = value;
                            isAssigned = true;
                            break;
                        }
                    }
                }

                if (!isAssigned && value != null)
                {
                    value.NodeSubType = (int)NodeSubTypes.PictureFile;
                    Files.Add(value);
                }
            }
        }
    }
    
    public static class ArticleExtensions
    {
        /// <summary>
        /// Saves the lamps of the article that are defined by absolute photometry
        /// and assigns the resulting IDs to them
        /// </summary>
        /// <param name="article"></param>
        /// <param name="dba"></param>
        public static void DuplicateFakeLamps(this Article article, DBA dba)
        {
            //Make a collection of all absolute photometries
            List<LampGeometry> absLamps = article.GeometryCombis
                        .Where(gc => gc.GeometryCombis.Count > 0)
                        .SelectMany(gc => gc.GeometryCombis)
                        .SelectMany(gc => gc.GeometryCombis)
                        .SelectMany(gc => gc.Geometries)
                        .OfType<LampGeometry>()
                        .Where(lampGeometry => lampGeometry.LampData != null && lampGeometry.LampData.IsAbsolutePhotometry)
                        .ToList();
            // absLamps above reaches lamps three combination levels down (combi, child combi,
            // grandchild combi, then geometries), while absOpt reaches lamps two levels down; both
            // keep only lamps whose LampData is flagged as absolute photometry.
            List<LampGeometry> absOpt = article.GeometryCombis
                      .Where(gc => gc.GeometryCombis.Count > 0)
                      .SelectMany(gc => gc.GeometryCombis)
                      .SelectMany(gc => gc.Geometries)
                      .OfType<LampGeometry>()
                      .Where(lampGeometry => lampGeometry.LampData != null && lampGeometry.LampData.IsAbsolutePhotometry)
                      .ToList();

            // Union drops duplicates under the element type's equality, so a lamp present in both
            // lists is saved once; each save returns an ID that is written back onto the lamp
            // geometry.
            foreach (var lampGeometry in absLamps.Union(absOpt))
            {
                int lampId = dba.SaveLamp(lampGeometry, true);
                lampGeometry.ID = lampId;
            }
        }
    }
}
