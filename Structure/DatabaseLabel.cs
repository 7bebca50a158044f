using System;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// helper class to get and set database labels via baseclasse's dialdefined methods
    /// </summary>
    [Serializable()]
    public class DatabaseLabel : BasicObject
    {
        #region construction

        /// <summary>
        /// class showing the logical structure of labels
        /// </summary>
        public DatabaseLabel()
        {
            NodeType = (int)NodeTypes.Label;
            // Every new label starts with the WiltonBoard subtype. Any other subtype must be set
            // after construction.
            NodeSubType = (int)NodeSubTypes.WiltonBoard;
        }

        #endregion construction

        #region public properties

        /// <summary>
        /// internal name
        /// </summary>
        public string InternalName
        {
            // string.Empty is passed as the fallback value.
            get { return GetDialDefinedInfoValue(InfoTypes.LabelIntName, string.Empty); }
            set { SetDialDefinedInfoValue(InfoTypes.LabelIntName, value); }
        }

        /// <summary>
        /// langId selects the language. InternalName, by contrast, does not depend on language.
        /// </summary>
        public string GetDisplayName(int langId)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.LabelDispName, langId);
        }

        public void SetDisplayName(int langId, string value)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.LabelDispName, langId, value);
        }

        #endregion public properties
    }
}
