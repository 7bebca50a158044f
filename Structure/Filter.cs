/*
 * A geometry node of subtype Filter that keeps one picture among the inherited Files, marked by
 * the PictureFilter subtype. Name, number and description are dial-defined language-dependent
 * entries read and written per language through the base helpers. The update GUID is a
 * dial-defined info value settable only within this assembly.
 */
using System;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// This class represents a Filter for a Luminaire
    /// </summary>
    [Serializable]
    public class Filter : Geometry
    {

        #region Constructors

        /// <summary>
        /// Sets NodeType again after the base Geometry constructor, then marks the node with the
        /// Filter subtype.
        /// </summary>
        public Filter()
            : base()
        {
            NodeType = (int)StructureEnums.NodeTypes.Geometry;
            NodeSubType = (int)StructureEnums.NodeSubTypes.Filter;
        }

        #endregion

        #region Properties

        public File Picture
        {
            // Returns the first non-null file marked PictureFilter, or null.
            get
            {
                foreach (File file in Files)
                {
                    if (file != null && file.NodeSubType == (int)StructureEnums.M3dTypes.PictureFilter)
                    {
                        return file;
                    }
                }
                return null;
            }
            // Replaces the first picture slot or appends; the value's NodeSubType is overwritten
            // to PictureFilter so the getter finds it. Assigning null puts null into an existing
            // slot rather than removing it, and does nothing when there is no picture.
            set
            {
                bool hasset = false;
                for (int i = 0; i < Files.Count; i++)
                {
                    if (Files[i] != null && Files[i].NodeSubType == (int)StructureEnums.M3dTypes.PictureFilter)
                    {
                        if (value != null)
                            value.NodeSubType = (int)StructureEnums.M3dTypes.PictureFilter;
                        Files[i] = value;
                        hasset = true;
                        break;
                    }
                }
                if (!hasset && value != null)
                {
                    value.NodeSubType = (int)StructureEnums.M3dTypes.PictureFilter;
                    Files.Add(value);
                }
            }
        }

        public String UpdateGUID
        {
            // A missing value reads as an empty string; a stored non-string value reads as null
            // because of the as cast.
            get { return GetDialDefinedInfoValue(InfoTypes.FilterUpdatedGUID, String.Empty) as String; }
            internal set { SetDialDefinedInfoValue(InfoTypes.FilterUpdatedGUID, value); }
        }
        public LanguageDependentInformation Name
        {
            get { return GetDialDefinedLDI(LanguageDependentInfoTypes.FilterName); }
            // Only a non-null entry that is Constant dial-defined and of type FilterName is
            // accepted; anything else throws ArgumentException before anything is stored.
            set
            {
                if (value != null && value.DialDefined == (int)InfoDefinedTypes.Constant 
                    && value.InformationTypeID == (int)LanguageDependentInfoTypes.FilterName)
                {
                    SetDialDefinedLDI(value);
                }
                else
                {
                    throw new ArgumentException("The LDI is null, has the wrong information type or is not dialdefined!");
                }
            }
        }

        public LanguageDependentInformation Number
        {
            get { return GetDialDefinedLDI(LanguageDependentInfoTypes.FilterNumber); }
            // Same check as Name, but the entry must be of type FilterNumber.
            set
            {
                if (value != null && value.DialDefined == (int)InfoDefinedTypes.Constant
                    && value.InformationTypeID == (int)LanguageDependentInfoTypes.FilterNumber)
                {
                    SetDialDefinedLDI(value);
                }
                else
                {
                    throw new ArgumentException("The LDI is null, has the wrong information type or is not dialdefined!");
                }
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Funktion um die nummer des Filters für die angegebene Sprache zu bekommen
        /// </summary>
        /// <param name="langID">Zu Bekommendes Sprachkürzel</param>
        /// <returns>Nummer als String</returns>
        public String GetNumber(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.FilterNumber, langID);
        }

        /// <summary>
        /// Method to get the Description for the specified language of this filter
        /// </summary>
        /// <param name="langID">ID of language to get the description for</param>
        /// <returns>The Description as String</returns>
        public String GetDescription(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.FilterDescription, langID);
        }

        /// <summary>
        /// Reads the FilterName string for one language; SetName writes it through the matching
        /// base helper.
        /// </summary>
        public String GetName(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.FilterName, langID);
        }
        public void SetName(int langID, String name)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.FilterName, langID, name);
        }

        /// <summary>
        /// Description has only these per-language accessors, with no LDI property like Name and
        /// Number.
        /// </summary>
        public void SetDescription(int langID, String description)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.FilterDescription, langID, description);
        }

        public void SetNumber(int langID, String number)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.FilterNumber, langID, number);
        }
        #endregion
    }
}
