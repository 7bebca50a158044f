/*
 * A design-group node whose name is kept in the first dial-defined DesignGroupName entry of the
 * inherited language-dependent list. Content holds the name in that entry's own LangID, and
 * Translations holds the other languages. SetName writes there or creates the entry, GetName and
 * GetNameLDI read it, and ToString uses DisplayLanguage.
 */
using System;
using System.Runtime.Serialization;
using StructureEnums;

namespace Structure
{
    [Serializable]
    public class DesignCategory : BasicObject
    {
        #region Constructors

        public DesignCategory()
        {
            NodeType = (int)StructureEnums.NodeTypes.DesignGroup;
        }

        public DesignCategory(int nodeSubType)
        {
            NodeType = (int)StructureEnums.NodeTypes.DesignGroup;
            NodeSubType = nodeSubType;
        }

        #endregion

        #region Properties

        public int DxID
        {
            get
            {
                // An absent value reads as -1; the stored double passes through Convert.ToInt32.
                return Convert.ToInt32(GetDialDefinedInfoValue(InfoTypes.DxID, -1d));
            }
            set
            {
                SetDialDefinedInfoValue(InfoTypes.DxID, (double)value);
            }
        }

        /// <summary>
        /// OptionalField lets older serialized data without this field deserialize, leaving it 0.
        /// </summary>
        [OptionalField]
        private int m_DisplayLanguage;
        public int DisplayLanguage { get { return m_DisplayLanguage; } set { m_DisplayLanguage = value; } }

        #endregion

        #region Functions

        public void SetName(int langID, string name)
        {
            LanguageDependentInformation nameLDI = new LanguageDependentInformation();

            int langDepInfoID = -1;
            bool nolocal = false;

            foreach (LanguageDependentInformation ldi in m_LangDepInfos)
            {
                if (ldi.InformationTypeID == (int)StructureEnums.LanguageDependentInfoTypes.DesignGroupName
                    && ldi.DialDefined == 1)
                {
                    nolocal = true;
                    langDepInfoID = ldi.ID;

                    // A matching language replaces Content; otherwise the name is set under langID
                    // in Translations, e.g. an entry with LangID 1 and SetName(2, "B") gives
                    // Translations[2] = "B". Either way only this first entry is touched.
                    if (langID == ldi.LangID)
                    {
                        ldi.Content = name;
                        break;
                    }
                    else
                    {
                        ldi.Translations[langID] = name;
                        break;
                    }
                }
            }
            // No entry matched, so one is created with this language as its own; its ID stays -1.
            if (nolocal == false)
            {
                nameLDI.Content = name;
                nameLDI.ID = langDepInfoID;
                nameLDI.DialDefined = 1;
                nameLDI.InformationTypeID = (int)StructureEnums.LanguageDependentInfoTypes.DesignGroupName;
                nameLDI.LangID = langID;
                m_LangDepInfos.Add(nameLDI);
            }
        }

        /// <summary>
        /// E.g. an entry with LangID 1, Content "A" and Translations {2: "B"}: GetName(1) is "A",
        /// GetName(2) is "B", and GetName(3) is an empty string.
        /// </summary>
        public String GetName(int langID)
        {
            LanguageDependentInformation nameLDI = new LanguageDependentInformation();
            String ret = String.Empty;

            foreach (LanguageDependentInformation ldi in m_LangDepInfos)
            {
                if (ldi.InformationTypeID == (int)StructureEnums.LanguageDependentInfoTypes.DesignGroupName
                    && ldi.DialDefined == 1)
                {
                    nameLDI = ldi;
                    break;
                }
            }
            if (nameLDI.LangID == langID)
            {
                ret = nameLDI.Content;
            }
            else
            {
                if (nameLDI.Translations.ContainsKey(langID))
                {
                    ret = nameLDI.Translations[langID];
                }
            }
            return ret;
        }

        /// <summary>
        /// An empty name in DisplayLanguage falls back to the name under LangID_Unknown.
        /// </summary>
        public override string ToString()
        {
            if (GetName(DisplayLanguage) == String.Empty)
                return GetName((int)StructureEnums.Languages.LangID_Unknown);
            else
                return GetName(DisplayLanguage);
        }

        /// <summary>
        /// Returns the stored entry itself, so edits to it change this category; with none stored,
        /// a new unattached instance is returned and edits to it are not kept.
        /// </summary>
        public LanguageDependentInformation GetNameLDI()
        {
            LanguageDependentInformation nameLDI = new LanguageDependentInformation();
            foreach (LanguageDependentInformation ldi in m_LangDepInfos)
            {
                if (ldi.InformationTypeID == (int)StructureEnums.LanguageDependentInfoTypes.DesignGroupName
                    && ldi.DialDefined == 1)
                {
                    nameLDI = ldi;
                    break;
                }
            }
            return nameLDI;
        }
        #endregion
    }
}
