/*
 * Represents an application node whose name, description, picture and update GUID are all kept as
 * entries in one list of numbered objects rather than in fields. Each accessor scans that list for
 * the first entry with the right content type, information type id and DialDefined flag, or for a
 * picture-subtype file with SortNo 0. Setters either change the found entry in place or append a
 * new one. ToString resolves the name in DisplayLanguage with language 0 as fallback. NameString
 * and CompareTo both build on ToString, so sorting depends on the name entries and on SortMode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using StructureEnums;

namespace Structure.LUMsearchManufFeatures.Container
{
    /// <summary>
    /// Describes the subtype of LUMsearchNodes
    /// </summary>
    [Serializable()]
    public class LUMsearchApplication : BasicObject, IComparable<LUMsearchApplication>
    {
        #region Added Fields 

        /// <summary>
        /// Marked optional so that serialized data written without this field still deserializes;
        /// the field is then left at 0, the same language ToString falls back to.
        /// </summary>
        [OptionalField]
        private int _displayLanguage;

        /// <summary>
        /// Also optional for deserialization. CompareTo throws for any value other than its two
        /// handled modes, including whatever default remains when the field is absent.
        /// </summary>
        [OptionalField]
        private SortMode _sortMode;

        #endregion


        /// <summary>
        /// Constructs a new LUMsearcNode of subtype LUMsearchApplication
        /// </summary>
        public LUMsearchApplication()
        {
            // Tags the instance with the LUMsearchApplication subtype; this class sets it only
            // here.
            NodeSubType = (int)NodeTypes.LUMsearchApplication;
        }

        /// <summary>
        /// Regelt die Sortierung bei Applications
        /// </summary>
        public SortMode SortMode
        {
            get { return _sortMode; }
            set { _sortMode = value; }
        }


        /// <summary>
        /// Holds every content entry of this node, and all typed accessors below read and write
        /// through it. Assigning a new list through ContentList swaps the whole store. A null list
        /// makes every accessor throw as soon as it enumerates.
        /// </summary>
        private List<NumberedObject> _contentList = new List<NumberedObject>();
        /// <summary>
        /// Provides the contentList of this object
        /// </summary>
        public List<NumberedObject> ContentList
        {
            get
            {
                return _contentList;
            }
            set
            {
                _contentList = value;
            }
        }
        /// <summary>
        /// Provides access to the Name attribute
        /// </summary>
        public string NameString
        {
            get
            {
                // Same text as ToString, so it is the name in DisplayLanguage or, failing that,
                // language 0.
                return ToString();
            }
        }
        /// <summary>
        /// Provides access to the Description attribute
        /// </summary>
        public LanguageDependentInformation Description
        {
            get 
            {
                LanguageDependentInformation retValue = null;
                // Returns the first description entry with DialDefined 1 and ignores later
                // matching entries; null comes back when there is none.
                foreach (NumberedObject NO in _contentList)
                {
                    if (NO.Content is LanguageDependentInformation &&
                        ((LanguageDependentInformation)NO.Content).InformationTypeID == (int)InfoTypes.Description &&
                        ((LanguageDependentInformation)NO.Content).DialDefined == 1)
                    {
                        retValue = (LanguageDependentInformation)NO.Content;
                        break;
                    }
                }
                return retValue;
            }
            set 
            {
                bool replaced = false;

                // An existing match is updated in place and keeps its SortNo. Setting null on a
                // match leaves an entry with null content, which the is-check no longer matches,
                // so a later set appends a new entry instead.
                foreach (NumberedObject NO in _contentList)
                {
                    if (NO.Content is LanguageDependentInformation &&
                        ((LanguageDependentInformation)NO.Content).InformationTypeID == (int)InfoTypes.Description &&
                        ((LanguageDependentInformation)NO.Content).DialDefined == 1)
                    {
                        NO.Content = value;
                        replaced = true;
                        break;
                    }
                }
                // No description yet, so one is appended with SortNo 0; if value is null, this
                // appends an entry with null content.
                if (!replaced)
                {
                    NumberedObject newNO = new NumberedObject();
                    newNO.SortNo = 0;
                    newNO.Content = value;
                    _contentList.Add(newNO);
                }
            }
        }
        /// <summary>
        /// Provides access to the Picture attribute
        /// </summary>
        public File Picture
        {
            get 
            {
                File retValue = null;
                foreach (NumberedObject NO in _contentList)
                {
                    // Only a picture-subtype File with SortNo 0 counts; pictures with other SortNo
                    // values are invisible to this property.
                    if (NO.Content is File && NO.Content != null &&
                        ((File)NO.Content).NodeSubType == (int)NodeTypes.LUMsearchApplicationPicture &&
                        NO.SortNo == 0)
                    {
                        retValue = (File)NO.Content;
                        break;
                    }
                }
                return retValue;
            }
            set 
            {
                // Rejects files of any other subtype before touching the list, so a failed set
                // leaves the list unchanged.
                if (value != null)
                {
                    if (value.NodeSubType != (int)NodeTypes.LUMsearchApplicationPicture)
                        throw new ArgumentException("File must have NodeSubType LUMsearchFeatureApplicationPicture");
                }
                bool replaced = false;
                // Scans from the end, so if several SortNo 0 pictures exist the last one is
                // replaced or removed, while the getter returns the first. Removing inside the
                // loop does not disturb iteration because the loop breaks right after.
                for (int loopVar=_contentList.Count-1 ; loopVar>=0 ; --loopVar)
                {
                    NumberedObject NO = _contentList[loopVar];
                    if (NO.Content is File && NO.Content != null &&
                    ((File)NO.Content).NodeSubType == (int)NodeTypes.LUMsearchApplicationPicture &&
                    NO.SortNo == 0)
                    {
                        // Null removes the matching entry and adds nothing; with no match, setting
                        // null changes nothing.
                        if (value == null)
                            _contentList.Remove(NO);
                        else
                        {
                            NO.Content = value;
                            replaced = true;
                        }
                        break;
                    }
                }
                if (!replaced && value != null)
                {
                    NumberedObject newNO = new NumberedObject();
                    newNO.SortNo = 0;
                    newNO.Content = value;
                    _contentList.Add(newNO);
                }
            }
        }

        /// <summary>
        /// Provides access to the update guid attribute
        /// </summary>
        public string UpdateGUID
        {
            get
            {
                // -1 matches an entry at any SortNo; an absent GUID yields an empty string.
                return GetDialDefinedInfoValueNO(InfoTypes.PlmUpdateGUID, String.Empty, -1);
            }
            set
            {
                // Writes with SortNo 0, which also moves an existing GUID entry to SortNo 0.
                SetDialDefinedInfoValueNO(InfoTypes.PlmUpdateGUID, value, 0);
            }
        }

        /// <summary>
        /// Sprache, die zuletzt fuer ToString benutzt wurde.
        /// </summary>
        public int DisplayLanguage
        {
            get {return _displayLanguage;}
            set {_displayLanguage = value;}
        }

        /// <summary>
        /// Vergleicht abhaengig von SortMode
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(LUMsearchApplication other)
        {
            // Both modes compare ToString results with string.CompareTo, which is
            // culture-sensitive; a null other throws NullReferenceException.
            switch (SortMode)
            {
                case SortMode.BySortNoAndThenByName:
                    // Example: SortNo 2 against 5 returns -1 without looking at names; only equal
                    // SortNo values fall through to the name comparison.
                    if (SortNo > other.SortNo) return 1;
                    if (SortNo < other.SortNo) return -1;
                    return ToString().CompareTo(other.ToString());
                case SortMode.ByName:
                    return ToString().CompareTo(other.ToString());
                default:
                    // Any SortMode other than the two handled ones ends here and throws.
                    throw new ArgumentException("SortMode");
            }
        }

        /// <summary>
        /// Liefert die Bezeichnung des LUMsearchNodes in der angegebenen Sprache
        /// </summary>
        /// <param name="langID">die ISO-Codierung der gewünschten Sprache</param>
        /// <returns>die Bezeichnung des LUMsearchNodes</returns>
        public string GetName(int langID)
        {
            LanguageDependentInformation nameLDI = null;
            // Uses the first name entry with DialDefined 1; only that entry's own text and its
            // translations are consulted.
            foreach (NumberedObject NO in _contentList)
            {
                if (NO.Content is LanguageDependentInformation &&
                    ((LanguageDependentInformation)NO.Content).InformationTypeID == (int)InfoTypes.Name &&
                    ((LanguageDependentInformation)NO.Content).DialDefined == 1)
                {
                    nameLDI = (LanguageDependentInformation)NO.Content;
                    break;
                }
            }
            if (nameLDI == null)
                return String.Empty;
            string retValue = string.Empty;
            // Example: an entry with LangID 1 and translations {2: text} returns its Content for
            // 1, the translation for 2 and an empty string for 3.
            if (nameLDI.LangID == langID)
                retValue = nameLDI.Content;
            else if (nameLDI.Translations.ContainsKey(langID))
                retValue = nameLDI.Translations[langID];
            return retValue;
        }
        /// <summary>
        /// Liefert den Anwendungsnamen als LanguageDependentInformation
        /// </summary>
        public LanguageDependentInformation GetNameLDI()
        {
            // Starts from an empty object, so the method never returns null when no name entry
            // exists; that empty object gets no Tag.
            LanguageDependentInformation retValue = new LanguageDependentInformation();
            foreach (NumberedObject NO in _contentList)
            {
                if (NO.Content is LanguageDependentInformation &&
                    ((LanguageDependentInformation)NO.Content).InformationTypeID == (int)InfoTypes.Name &&
                    ((LanguageDependentInformation)NO.Content).DialDefined == 1)
                {
                    retValue = (LanguageDependentInformation)NO.Content;
                    // Sets the Tag on the stored entry itself rather than on a copy, so the node's
                    // own name object carries ID and NodeSubType afterwards.
                    retValue.Tag = new int[] { ID, NodeSubType };
                    break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Converts the LUMsearchNode in an equivalent string representation.
        /// </summary>
        /// <returns>The LUMsearchNode as string</returns>
        override public string ToString()
        {
            // Falls back to language 0 when the display language has no text; GetName may run up
            // to three times here, and each run scans the whole list.
            if (GetName(DisplayLanguage) == string.Empty)
                return GetName(0);
            return GetName(DisplayLanguage);
        }

        /// <summary>
        /// Diese Methode sollte der "SetDialDefinedInfoValue"-Methode (die es erst ab Core-Version 2.3 gibt) entsprechen.
        /// Besonders wichtig um eine unnötige Core-Version-Erhöhung zu vermeiden.
        /// </summary>
        protected void SetDialDefinedInfoValueNO(InfoTypes infoType, string content, int sortNumber)
        {
            bool replaced = false;
            foreach (NumberedObject NO in _contentList)
            {
                // Only plain Information entries qualify; LanguageDependentInformation entries
                // with the same type id are skipped and never overwritten.
                if (NO.Content is Information && !(NO.Content is LanguageDependentInformation) &&
                    ((Information)NO.Content).InformationTypeID == (int)infoType &&
                    ((Information)NO.Content).DialDefined == 1)
                {
                    ((Information)NO.Content).Content = content;
                    ((Information)NO.Content).NumericContent = 0.0;
                    
                    // Setting a text value zeroes the numeric part and moves the entry to the
                    // given SortNo.
                    NO.SortNo = sortNumber;
                    replaced = true;
                    break;
                }
            }
            // No match, so a new DialDefined entry is appended and later getters for this type
            // will find it.
            if (!replaced)
            {
                Information defaultInfo = new Information();
                defaultInfo.DialDefined = 1;
                defaultInfo.InformationTypeID = (int)infoType;
                defaultInfo.NumericContent = 0.0;
                defaultInfo.Content = content;

                NumberedObject defaultNO = new NumberedObject();
                defaultNO.SortNo = sortNumber;
                defaultNO.Content = defaultInfo;

                _contentList.Add(defaultNO);
            }
        }


        /// <summary>
        /// Diese Methode sollte der "SetDialDefinedInfoValue"-Methode (die es erst ab Core-Version 2.3 gibt) entsprechen.
        /// Besonders wichtig um eine unnötige Core-Version-Erhöhung zu vermeiden.
        /// </summary>
        protected void SetDialDefinedInfoValueNO(InfoTypes infoType, double numericContent, int sortNumber)
        {
            bool replaced = false;
            foreach (NumberedObject NO in _contentList)
            {
                if (NO.Content is Information && !(NO.Content is LanguageDependentInformation) &&
                    ((Information)NO.Content).InformationTypeID == (int)infoType &&
                    ((Information)NO.Content).DialDefined == 1)
                {
                    ((Information)NO.Content).Content = String.Empty;
                    ((Information)NO.Content).NumericContent = numericContent;

                    // Mirrors the text overload: the text is cleared to empty and the number is
                    // stored.
                    NO.SortNo = sortNumber;
                    replaced = true;
                    break;
                }
            }
            if (!replaced)
            {
                Information defaultInfo = new Information();
                defaultInfo.DialDefined = 1;
                defaultInfo.InformationTypeID = (int)infoType;
                defaultInfo.NumericContent = numericContent;
                defaultInfo.Content = string.Empty;

                NumberedObject defaultNO = new NumberedObject();
                defaultNO.SortNo = sortNumber;
                defaultNO.Content = defaultInfo;

                _contentList.Add(defaultNO);
            }
        }

        /// <summary>
        /// Diese Methode sollte der "GetDialDefinedInfoValue"-Methode (die es erst ab Core-Version 2.3 gibt) entsprechen.
        /// Besonders wichtig um eine unnötige Core-Version-Erhöhung zu vermeiden.
        /// </summary>
        protected string GetDialDefinedInfoValueNO(InfoTypes infoType, string defaultValue, int sortNumber)
        {
            foreach (NumberedObject NO in _contentList)
            {
                if (NO.Content is Information && !(NO.Content is LanguageDependentInformation) &&
                    ((Information)NO.Content).InformationTypeID == (int)infoType &&
                    ((Information)NO.Content).DialDefined == 1)
                {
                    // sortNumber -1 acts as a wildcard; otherwise the first matching entry with
                    // exactly that SortNo wins. Example: entries at SortNo 0 and 1 with sortNumber
                    // 1 return the second.
                    if ((NO.SortNo == sortNumber) || (sortNumber == -1))
                        return ((Information)NO.Content).Content;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Diese Methode sollte der "GetDialDefinedInfoValue"-Methode (die es erst ab Core-Version 2.3 gibt) entsprechen.
        /// Besonders wichtig um eine unnötige Core-Version-Erhöhung zu vermeiden.
        /// </summary>
        protected double GetDialDefinedInfoValueNO(InfoTypes infoType, double defaultValue, int sortNumber)
        {
            foreach (NumberedObject NO in _contentList)
            {
                if (NO.Content is Information && !(NO.Content is LanguageDependentInformation) &&
                    ((Information)NO.Content).InformationTypeID == (int)infoType &&
                    ((Information)NO.Content).DialDefined == 1)
                {
                    // Same SortNo rule as the text overload, but it returns NumericContent.
                    if ((NO.SortNo == sortNumber) || (sortNumber == -1))
                        return ((Information)NO.Content).NumericContent;
                }
            }
            return defaultValue;
        }
    }
}
