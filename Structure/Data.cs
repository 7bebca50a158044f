using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Structure
{
    #region Data

    #region BasicData

    #region BasicObject
    /// <summary>
    /// Typed values are kept as Information and LanguageDependentInformation entries keyed by
    /// InformationTypeID. The helpers below read and write only entries with DialDefined == 1 and
    /// leave every other entry untouched.
    /// </summary>
    [Serializable()]
    public abstract class BasicObject
    {
        /// <summary>
        /// -1 is also the ID this class gives to the dial-defined entries it creates.
        /// </summary>
        protected int m_ID = -1;
        protected List<Information> m_Infos = new List<Information>();
        protected List<LanguageDependentInformation> m_LangDepInfos = new List<LanguageDependentInformation>();

        protected int m_NodeType = -1;
        protected int m_NodeSubType = -1;
        private object m_Tag = null;

        private bool m_LinkOnly = false;

        /// <summary>
        /// Reset Comment or get it as a string.
        /// </summary>
        public string Comment
        {
            get
            {
                return GetDialDefinedInfoValue(StructureEnums.InfoTypes.infcomment, string.Empty);
            }

            set
            {
                SetDialDefinedInfoValue(StructureEnums.InfoTypes.infcomment, value);
            }
        }

        /// <summary>
        /// Reset or get the SortNo on the basis of the Structure.
        /// Important: this Sort number can also be set outside of the Structure through the GUI
        /// In these cases the Sort No will be saved within the application and must not appear here again.
        /// If Sort No is set inside the structure, then the application will omit all internal Sort No values and set the Sort by itselves
        /// </summary>
        public virtual int SortNo
        {
            get
            {
                // The cast truncates toward zero: a stored 2.9 gives 2 and -2.9 gives -2. Without
                // a stored value the result is 0.
                return (int)GetDialDefinedInfoValue(StructureEnums.InfoTypes.infSortNo, 0d);
            }
            set
            {
                SetDialDefinedInfoValue(StructureEnums.InfoTypes.infSortNo, value);
            }
        }

        #region public
        /// <summary>
        /// Read/Write access for the internal Info list. Please note: Through this access, the complete Infolist will be overwritten and not only an item will be appended.
        /// </summary>
        public List<Information> Infos
        {
            get { return m_Infos; }
            // The helpers iterate this list without a null check, so it must not be set to null.
            set { m_Infos = value; }
        }

        /// <summary>
        /// Read/Write access for the internal LDI list. Please note: Through this access, the complete LDI list will be overwritten and not only an item will be appended.
        /// Use SetDialDefinedLDIString() for these cases.
        /// </summary>
        public List<LanguageDependentInformation> LangDepInfos
        {
            get { return m_LangDepInfos; }
            // The LDI helpers iterate this list without a null check, so it must not be set to
            // null.
            set { m_LangDepInfos = value; }
        }
        #endregion


        #region protected

        /// <summary>
        /// Sets (or appends) LDI-values in a Dial defined manner. Use this method to set all kind of Dial defined LDI informations.
        /// The GUI will care about the differences between the different ldi-types and how to display/use them within the application.
        /// </summary>
        /// <param name="ldiType">The LDI-type you want to set. Please use the LanguageDependentInfoTypes as predefined parameters.</param>
        /// <param name="langID">The langugage ID of the content you want to set. In order to set a default LDI-value (which is the one to be used in case of
        /// non-localized PC environments), please set the langID to 0.</param>
        /// <param name="value">The actual content string you want to set</param>
        protected void SetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes ldiType, int langID, string value)
        {
            LanguageDependentInformation ldi = new LanguageDependentInformation();
            int setDialDefinedInfoValueID = -1;
            bool foundDDLDI = false;
            foreach (LanguageDependentInformation curLDI in m_LangDepInfos)
            {
                // Only the first dial-defined LDI of this type is changed, since every branch
                // breaks. Content is overwritten only when langID equals that entry's own LangID.
                // Any other language goes into Translations, either added or replaced.
                if (curLDI.InformationTypeID == (int)ldiType && curLDI.DialDefined == 1)
                {
                    foundDDLDI = true;
                    setDialDefinedInfoValueID = curLDI.ID;
                    //Pick the best fitting element
                    if (langID == curLDI.LangID)
                    {
                        curLDI.Content = value;
                        break;
                    }
                    else if (!curLDI.Translations.ContainsKey(langID))
                    {
                        curLDI.Translations.Add(langID, value);
                        break;
                    }
                    else
                    {
                        curLDI.Translations[langID] = value;
                        break;
                    }
                }
            }
            //this type did not exist yet -> create one
            if (!foundDDLDI)
            {
                ldi.Content = value;
                // setDialDefinedInfoValueID is only assigned when a match is found, so here it is
                // always -1.
                ldi.ID = setDialDefinedInfoValueID;
                ldi.DialDefined = 1;
                ldi.InformationTypeID = (int)ldiType;
                ldi.LangID = langID;
                m_LangDepInfos.Add(ldi);
            }
        }

        protected void SetDialDefinedLDI(LanguageDependentInformation ldi)
        {
            if (ldi == null)
                return;

            LanguageDependentInformation replaceLdi = null;

            foreach (LanguageDependentInformation curLDI in m_LangDepInfos)
            {
                // Only the first dial-defined LDI of the same type is replaced, and the new one
                // goes to the end of the list, so its position changes. The DialDefined flag of
                // ldi is neither checked nor set. If it is not 1, the Get helpers will not find
                // the entry afterwards.
                if (curLDI.InformationTypeID == ldi.InformationTypeID && curLDI.DialDefined == 1)
                {
                    replaceLdi = curLDI;
                    break;
                }
            }

            if (replaceLdi != null)
                m_LangDepInfos.Remove(replaceLdi);

            m_LangDepInfos.Add(ldi);
        }

        /// <summary>
        /// Retrieves the Dial defined LDI string of the given type in the given language.
        /// </summary>
        /// <param name="ldiType">The LDI-type you want to retrieve. Please use the LanguageDependentInfoTypes as predefined parameters.</param>
        /// <param name="langID">The langugage ID of the content you want to retrieve. In order to retrieve the default LDI-value (which is the one to be used in case of
        /// non-localized PC environments), please set the langID to 0.</param>
        /// <returns></returns>
        protected string GetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes ldiType, int langID)
        {
            string retVal = string.Empty;
            foreach (LanguageDependentInformation curLDI in m_LangDepInfos)
            {
                if (curLDI.InformationTypeID == (int)ldiType && curLDI.DialDefined == 1)
                {
                    // There is no fallback here. If the first matching LDI has neither the
                    // language as its own nor as a translation, the result is an empty string,
                    // even when other LDIs of this type exist.
                    if (curLDI.LangID == langID)
                    {
                        retVal = curLDI.Content;
                        break;
                    }
                    else if (curLDI.Translations.ContainsKey(langID))
                    {
                        retVal = curLDI.Translations[langID];
                        break;
                    }
                    else
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the first dial-defined LDI of the type, or null when there is none.
        /// </summary>
        protected LanguageDependentInformation GetDialDefinedLDI(StructureEnums.LanguageDependentInfoTypes ldiType)
        {
            foreach (LanguageDependentInformation curLDI in m_LangDepInfos)
            {
                if (curLDI.InformationTypeID == (int)ldiType && curLDI.DialDefined == 1)
                {
                    return curLDI;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieves the Dial defined LDI string of the given type in the given language, falling back to the default language.
        /// </summary>
        /// <param name="ldiType">The LDI-type you want to retrieve. Please use the LanguageDependentInfoTypes as predefined parameters.</param>
        /// <param name="langID">The langugage ID of the content you want to retrieve.</param>
        /// <param name="defaultLangID">The langugage ID of the content you want to retrieve by default</param>
        /// <returns></returns>
        protected string GetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes ldiType, int langID, int defaultLangID)
        {
            string retVal = string.Empty;
            foreach (LanguageDependentInformation curLDI in m_LangDepInfos)
            {
                // Only the first dial-defined LDI of this type is examined, because every branch
                // breaks. The lookup order is: own content in langID, translation for langID,
                // translation for defaultLangID, own content when LangID equals defaultLangID and
                // is not null, translation 0, own content when LangID is 0. So with LangID 7 and
                // translations {9:"x"}, a request for 3 with default 7 returns Content, while
                // default 9 returns "x".
                if (curLDI.InformationTypeID == (int)ldiType && curLDI.DialDefined == 1)
                {
                    if (curLDI.LangID == langID)
                    {
                        retVal = curLDI.Content;
                        break;
                    }
                    else if (curLDI.Translations.ContainsKey(langID))
                    {
                        retVal = curLDI.Translations[langID];
                        break;
                    }
                    else if (curLDI.Translations.ContainsKey(defaultLangID))
                    {
                        retVal = curLDI.Translations[defaultLangID];
                        break;
                    }
                    else if (curLDI.LangID == defaultLangID && curLDI.Content != null)
                    {
                        retVal = curLDI.Content;
                        break;
                    }
                    else if (curLDI.Translations.ContainsKey(0))
                    {
                        retVal = curLDI.Translations[0];
                        break;
                    }
                    else if (curLDI.LangID == 0)
                    {
                        retVal = curLDI.Content;
                        break;
                    }
                    else
                        break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Return the Information with the double value indicated as parameter. If no such Information was found, return the default value
        /// </summary>
        /// <param name="infoType">The Information type of the Information, using the InfoType enumeration</param>
        /// <param name="defaultValue">The default double to use, if there is no such Information saved.</param>
        /// <returns></returns>
        protected double GetDialDefinedInfoValue(StructureEnums.InfoTypes infoType, double defaultValue)
        {
            // The first match wins; further entries of the same type, as AddDialDefinedInfoToList
            // can create, are ignored by the single-value getters.
            foreach (Information curInfo in m_Infos)
            {
                if (curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == 1)
                {
                    return curInfo.NumericContent;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Return the Information with the value indicated as parameter. If no such Information was found, return the default value.
        /// </summary>
        /// <param name="infoType">The Information type of the Information, using the InfoType enumeration</param>
        /// <param name="defaultValue">The default string to use, if there is no such Information saved.</param>
        /// <returns>The content of the first Information with the requested infotype,
        /// or the default value if no matching information is found</returns>
        protected string GetDialDefinedInfoValue(StructureEnums.InfoTypes infoType, string defaultValue)
        {
            foreach (Information curInfo in m_Infos)
            {
                if (curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == 1)
                {
                    return curInfo.Content;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns a list of strings with the values of all Informations with the parameter infoType
        /// </summary>
        /// <param name="infoType"></param>
        /// <param name="valueType" hint="only used for real parameter overloading for this function, insert anything"></param>
        /// <returns></returns>
        protected List<string> GetDialDefinedInfoValueList(StructureEnums.InfoTypes infoType, string valueType)
        {
            List<string> retVal = new List<string>();

            // All matching entries are returned in list order, including duplicates of the same
            // text.
            foreach (Information curInfo in m_Infos)
            {
                if (curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == 1)
                {
                    retVal.Add(curInfo.Content);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a list of numbers with the values of all Informations with the parameter infoType
        /// </summary>
        /// <param name="infoType"></param>
        /// <param name="valueType" hint="only used for real parameter overloading for this function, insert anything"></param>
        /// <returns></returns>
        protected List<double> GetDialDefinedInfoValueList(StructureEnums.InfoTypes infoType, double valueType)
        {
            List<double> retVal = new List<double>();

            foreach (Information curInfo in m_Infos)
            {
                if (curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == 1)
                {
                    retVal.Add(curInfo.NumericContent);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Clears all Information with the matching infoType and returns the number of deleted values
        /// </summary>
        /// <param name="infoType"></param>
        /// <returns></returns>
        protected int ClearDialDefinedInfoList(StructureEnums.InfoTypes infoType)
        {
            int deletedItems = 0;
            // Iterating backwards keeps RemoveAt from shifting entries that have not yet been
            // visited.
            for (int i = m_Infos.Count - 1; i >= 0; i--)
            {
                if (m_Infos[i].InformationTypeID == (int)infoType && m_Infos[i].DialDefined == 1)
                {
                    m_Infos.RemoveAt(i);
                    deletedItems++;
                }
            }
            return deletedItems;
        }

        /// <summary>
        /// Delete all Infos with the type and the exact value denoted in the parameters from the internal info list.
        /// </summary>
        /// <param name="infoType"></param>
        /// <returns></returns>
        protected int DeleteDialDefinedInfoFromList(StructureEnums.InfoTypes infoType, string value)
        {
            int deletedItems = 0;
            for (int i = m_Infos.Count - 1; i >= 0; i--)
            {
                // String == is ordinal and case-sensitive; a null value matches entries whose
                // Content is null.
                if (m_Infos[i].InformationTypeID == (int)infoType && m_Infos[i].DialDefined == 1 && m_Infos[i].Content == value)
                {
                    m_Infos.RemoveAt(i);
                    deletedItems++;
                }
            }
            return deletedItems;
        }


        /// <summary>
        /// Delete all Infos with the type and the exact value denoted in the parameters from the internal info list.
        /// </summary>
        /// <param name="infoType"></param>
        /// <returns></returns>
        protected int DeleteDialDefinedInfoFromList(StructureEnums.InfoTypes infoType, double value)
        {
            int deletedItems = 0;
            for (int i = m_Infos.Count - 1; i >= 0; i--)
            {
                // Exact double equality is used, so a value must match bit for bit, and a stored
                // NaN is never deleted.
                if (m_Infos[i].InformationTypeID == (int)infoType && m_Infos[i].DialDefined == 1 && m_Infos[i].NumericContent == value)
                {
                    m_Infos.RemoveAt(i);
                    deletedItems++;
                }
            }
            return deletedItems;
        }

        protected void AddDialDefinedInfoToList(StructureEnums.InfoTypes infoType, double value)
        {
            int deletedItems = 0;
            for (int i = m_Infos.Count - 1; i >= 0; i--)
            {
                // This counts existing entries with the identical value, and a new one is appended
                // only when the count is zero, so each value appears at most once per type. The
                // double comparison is exact: storing 0.1+0.2 and then adding 0.3 gives two
                // entries, and NaN never equals itself, so it is always appended.
                if (m_Infos[i].InformationTypeID == (int)infoType && m_Infos[i].DialDefined == 1 && m_Infos[i].NumericContent == value)
                {
                    deletedItems++;
                }
            }
            if (deletedItems == 0)
            {
                Information ddInfo = new Information();
                ddInfo.Content = string.Empty;
                ddInfo.NumericContent = value;
                ddInfo.ID = -1;
                ddInfo.DialDefined = 1;
                ddInfo.InformationTypeID = (int)infoType;
                m_Infos.Add(ddInfo);
            }
        }

        protected void AddDialDefinedInfoToList(StructureEnums.InfoTypes infoType, string value)
        {
            int deletedItems = 0;
            for (int i = m_Infos.Count - 1; i >= 0; i--)
            {
                // Same at-most-once rule for strings, using ordinal, case-sensitive comparison.
                if (m_Infos[i].InformationTypeID == (int)infoType && m_Infos[i].DialDefined == 1 && m_Infos[i].Content == value)
                {
                    deletedItems++;
                }
            }
            if (deletedItems == 0)
            {
                Information ddInfo = new Information();
                ddInfo.Content = string.Empty;
                ddInfo.Content = value;
                ddInfo.ID = -1;
                ddInfo.DialDefined = 1;
                ddInfo.InformationTypeID = (int)infoType;
                m_Infos.Add(ddInfo);
            }
        }

        /// <summary>
        /// Reset the Dial defined Information of type [inftype] with the value [value]
        /// </summary>
        /// <param name="infType">The Information type of the Information to be set, using the InfoType enumeration</param>
        /// <param name="value">The value of the Information to be set</param>
        protected void SetDialDefinedInfoValue(StructureEnums.InfoTypes infoType, string value)
        {
            int setDialDefinedInfoValueID = -1;
            bool isAppended = false;
            foreach (Information curInfo in m_Infos)
            {
                if (curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == 1)
                {
                    isAppended = true;
                    setDialDefinedInfoValueID = curInfo.ID;
                    curInfo.Content = value;
                    break;
                }
            }
            if (!isAppended)
            {
                Information newInfo = new Information();
                newInfo.Content = value;
                // setDialDefinedInfoValueID is only assigned when a match is found, so new entries
                // always get ID -1.
                newInfo.ID = setDialDefinedInfoValueID;
                newInfo.DialDefined = 1;
                newInfo.InformationTypeID = (int)infoType;
                m_Infos.Add(newInfo);
            }
        }

        /// <summary>
        /// Reset the Dial defined Information of type [inftype] with the value [value]
        /// </summary>
        /// <param name="infType">The Information type of the Information to be set, using the InfoType enumeration</param>
        /// <param name="value">The value of the Information to be set</param>
        protected void SetDialDefinedInfoValue(StructureEnums.InfoTypes infoType, double value)
        {
            int setDialDefinedInfoValueID = -1;
            bool isAppended = false;
            foreach (Information curInfo in m_Infos)
            {
                if (curInfo.InformationTypeID == (int)infoType && curInfo.DialDefined == 1)
                {
                    isAppended = true;
                    setDialDefinedInfoValueID = curInfo.ID;
                    // Storing a number blanks Content, while the string overload leaves
                    // NumericContent as it was. A type written as a number therefore reads back as
                    // an empty string.
                    curInfo.Content = string.Empty;
                    curInfo.NumericContent = value;
                    break;
                }
            }
            if (!isAppended)
            {
                Information newInfo = new Information();
                newInfo.Content = string.Empty;
                newInfo.NumericContent = value;
                // As above, new entries always get ID -1.
                newInfo.ID = setDialDefinedInfoValueID;
                newInfo.DialDefined = 1;
                newInfo.InformationTypeID = (int)infoType;
                m_Infos.Add(newInfo);
            }
        }

        #endregion


        /// <summary>
        /// Reset the SaveTranlations flag on the LDIs.
        /// If this flag is set to false, only the default content and those translations which belongs to the loaded languages will be saved.
        /// </summary>
        /// <param name="saveTranslations">True so as to save all translations, false if only the Default content + those translations connected to loaded languages are to be saved.</param>
        public void SetTranslationSavingMode(bool saveTranslations)
        {
            // This affects only the LDIs present now; LDIs added later keep their own flag.
            foreach (LanguageDependentInformation curLDI in LangDepInfos)
            {
                curLDI.SaveTranslations = saveTranslations;
            }
        }

        /// <summary>
        /// This function must return an ArrayList with all BasicObjects which are somehow connected to the current item.
        /// </summary>
        /// <returns> An arraylist of all subnodes.
        /// If a subnode is found several times, the subnode gets included only once.
        /// </returns>
        public ArrayList GetSubNodes()
        {
            ArrayList subnodes = new ArrayList();

            Type actType = this.GetType();
            PropertyInfo[] propertyInfos = actType.GetProperties();
            // GetProperties returns public properties only. Every getter runs, including computed
            // ones such as Picture, and only direct children are collected; nothing here recurses.
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                // We need to check whether the property is NOT an Array
                Type ilist = propertyInfo.PropertyType.GetInterface("System.Collections.IList");

                if (ilist != null)
                {
                    // byte[] implements IList, so it is excluded here to avoid enumerating its
                    // bytes.
                    if (!typeof(Byte[]).IsAssignableFrom(propertyInfo.PropertyType))
                    {
                        System.Collections.IList list = (System.Collections.IList)propertyInfo.GetValue(this, null);

                        if (list != null && list.Count > 0)
                        {
                            foreach (object item in list)
                            {
                                // Contains uses Equals. A computed property can return an object
                                // already reached through a list property, and this check keeps it
                                // once.
                                if (item is BasicObject && !subnodes.Contains(item))
                                {
                                    // Add this property.
                                    subnodes.Add(item);
                                }
                            }
                        }
                    }
                }
                else //class
                {
                    object obj = null;

                    // Properties of value types are not read at all.
                    if (propertyInfo.PropertyType.IsClass)
                        obj = propertyInfo.GetValue(this, null);

                    if (obj is BasicObject && !subnodes.Contains(obj))
                    {
                        subnodes.Add(obj);
                    }
                }
            }

            return subnodes;
        }

        /// <summary>
        /// This function fills all data from an object into this object if a deep copy is to be sought.
        /// </summary>
        /// <param name="obj">The object from which all properites shall be copied into this object</param>
        public void FillFromObject(object obj)
        {
            // A null obj throws here, before anything is copied.
            Type tThis = this.GetType();
            Type tObj = obj.GetType();
            PropertyInfo[] piThis = tThis.GetProperties();
            PropertyInfo[] piObj = tObj.GetProperties();

            // Computed properties such as Comment and SortNo are copied as well. They write into
            // whichever Infos list is current, which may itself be replaced later in this loop.
            foreach (PropertyInfo piOne in piThis)
            {
                foreach (PropertyInfo piTwo in piObj)
                {
                    // A property is copied only when both the name and the full type name match;
                    // read-only properties are skipped. Exceptions are swallowed, so one failing
                    // property does not stop the rest. Values are assigned as returned: for a
                    // BasicObject source, Infos and LangDepInfos return the field lists
                    // themselves, so both objects share those lists afterwards.
                    if (piOne.Name == piTwo.Name && piOne.PropertyType.FullName == piTwo.PropertyType.FullName)
                    {
                        try
                        {
                            if (piOne.CanWrite)
                                piOne.SetValue(this, piTwo.GetValue(obj, null), null);
                        }
                        catch
                        {
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the LinkOnly parameter. This is necessary to detect whether all data as deposited in a backup file needs to be loaded
        /// or shall only be read as links and not also as data.
        /// </summary>
        public bool LinkOnly
        {
            get { return m_LinkOnly; }
            set { m_LinkOnly = value; }
        }

        /// <summary>
        /// Read/Write access to the unique ID of the Structure Data
        /// </summary>
        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        /// <summary>
        /// Read/Write access to the Nodetype of the Object.
        /// </summary>
        public int NodeType
        {
            get { return m_NodeType; }
            set { m_NodeType = value; }
        }

        /// <summary>
        /// Read/Write access to the Nodesubtype of the Object.
        /// </summary>
        public int NodeSubType
        {
            get { return m_NodeSubType; }
            set { m_NodeSubType = value; }
        }

        /// <summary>
        /// Gets or sets a tag with the ID of the object. Can be used for objects which are not deserialized, yet.
        /// </summary>
        protected object Tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }
    }
    #endregion

    #region BasicFilesObject
    [Serializable()]
    public abstract class BasicFilesObject : BasicObject
    {
        protected List<File> m_Files = new List<File>();
        protected List<File> m_Files2 = new List<File>();

        public List<File> Files
        {
            get { return m_Files; }
            set { m_Files = value; }
        }
    }
    #endregion

    #endregion

    #region Accessories

    /// <summary>
    /// Account for an accessory for a luminaire in the Structure
    /// </summary>
    public class Accessory : BasicFilesObject
    {
        /// <summary>
        /// Every accessory starts with its node type set and a subtype of 0.
        /// </summary>
        public Accessory()
            : base()
        {
            NodeType = (int)StructureEnums.ObjectTypes.Accessory;
            NodeSubType = 0;
        }


        /// <summary>
        /// Gets or sets a reference to a spectrum which can be used as a specific spectrum for this accessory.
        /// For this, the Accessory must be set to an AccessoryType of Accessory.AccessoryType.SpectrumAccessory.
        /// </summary>
        public Spectrum SpectrumRef { get; set; }


        /// <summary>
        /// Get or Reset the ean as a string
        /// </summary>
        public string Ean
        {
            get { return (string)GetDialDefinedInfoValue(StructureEnums.InfoTypes.infEAN, string.Empty); }
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.infEAN, value); }
        }

        public StructureEnums.AccessoryType AccessoryType
        {
            get
            {
                try
                {
                    // Without a stored value this yields (AccessoryType)0. Enum casts are not
                    // range-checked, and in an unchecked context the double-to-int cast does not
                    // throw either. An unknown stored number therefore comes back as an undefined
                    // enum value rather than reaching the catch.
                    return (StructureEnums.AccessoryType)(int)GetDialDefinedInfoValue(StructureEnums.InfoTypes.infAccessoryType, 0d);
                }
                catch
                {
                    return StructureEnums.AccessoryType.Accessory;
                }
            }
            // The value is stored as a whole number so that the int round trip in the getter is
            // exact.
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.infAccessoryType, (double)(int)value); }
        }

        /// <summary>
        /// Gets or sets the primary picture of the accessory. Null(Nothing) can be assigned to this property as well in order to delete this picture.
        /// </summary>
        public File Picture
        {
            get
            {
                foreach (File curFile in Files)
                {
                    if (curFile != null && curFile.NodeSubType == (int)StructureEnums.FileTypes.Picture)
                    {
                        return curFile;
                    }
                }
                return null;
            }
            set
            {
                bool replaced = false;
                // Only the first file with the Picture subtype is replaced or removed. The
                // NodeSubType of the passed File is overwritten, so the caller's object is
                // changed. Null entries in Files are skipped, and assigning null when no picture
                // exists does nothing.
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i] != null && Files[i].NodeSubType == (int)StructureEnums.FileTypes.Picture)
                    {
                        if (value == null)
                        {
                            Files.RemoveAt(i);
                            break;
                        }
                        value.NodeSubType = (int)StructureEnums.FileTypes.Picture;
                        Files[i] = value;
                        replaced = true;
                        break;
                    }
                }
                if (!replaced && value != null)
                {
                    value.NodeSubType = (int)StructureEnums.FileTypes.Picture;
                    Files.Add(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the secondary picture of the accessory. Null(Nothing) can be assigned to this property as well in order to delete this picture.
        /// </summary>
        public File Picture2
        {
            get
            {
                foreach (File curFile in Files)
                {
                    if (curFile != null && curFile.NodeSubType == (int)StructureEnums.FileTypes.PictureAccessoryComponent)
                    {
                        return curFile;
                    }
                }
                return null;
            }
            set
            {
                bool replaced = false;
                // Same rules as Picture, for the PictureAccessoryComponent subtype.
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i] != null && Files[i].NodeSubType == (int)StructureEnums.FileTypes.PictureAccessoryComponent)
                    {
                        if (value == null)
                        {
                            Files.RemoveAt(i);
                            break;
                        }
                        value.NodeSubType = (int)StructureEnums.FileTypes.PictureAccessoryComponent;
                        Files[i] = value;
                        replaced = true;
                        break;
                    }
                }
                if (!replaced && value != null)
                {
                    value.NodeSubType = (int)StructureEnums.FileTypes.PictureAccessoryComponent;
                    Files.Add(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the flux correction of the stored accessory.
        /// </summary>
        public double FluxCorrectionFactor
        {
            // A factor of 1 is returned when no value is stored.
            get { return (double)GetDialDefinedInfoValue(StructureEnums.InfoTypes.infFluxCorrection, (double)1); }
            set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.infFluxCorrection, value); }
        }

        /// <summary>
        /// Read the number of the stored accessory in a certain language.
        /// </summary>
        /// <param name="langID">The language in which the number of the accessory shall be returned</param>
        /// <returns>The number in the requested language, or an empty string if no such language did exist.</returns>
        public string GetNumber(int langID)
        {
            return GetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.ldinumber, langID);
        }

        /// <summary>
        /// Read the description of the stored accessory in a certain language.
        /// </summary>
        /// <param name="langID">The language in which the description of the accessory shall be returned</param>
        /// <returns>The description in the requested language, or an empty string if no such language did exist.</returns>
        public string GetDescription(int langID)
        {
            return GetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.ldidescription, langID);
        }

        /// <summary>
        /// Read the name of the stored accessory in a certain language.
        /// </summary>
        /// <param name="langID">The language in which the name of the accessory shall be returned</param>
        /// <returns>The name in the requested language, or an empty string if no such language did exist.</returns>
        public string GetName(int langID)
        {
            return GetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.ldiname, langID);
        }

        public void SetName(int langID, string name)
        {
            SetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.ldiname, langID, name);
        }

        public void SetDescription(int langID, string description)
        {
            SetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.ldidescription, langID, description);
        }

        public void SetNumber(int langID, string number)
        {
            SetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.ldinumber, langID, number);
        }

    }

    #endregion

    #endregion
}
