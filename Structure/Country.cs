/*
 * Represents a country as a Country node whose code and per-language name are stored through the
 * base class's dial-defined info and language-dependent string methods. Two countries count as
 * equal, and hash alike, whenever their CountryCode values match, whatever their other data.
 */
using System;
using StructureEnums;

namespace Structure
{
    /// <summary>
    /// class describingthe logical structure of countries
    /// </summary>
    [Serializable()]
    public class Country : BasicObject
    {
        /// <summary> 
        /// class describing the logical country structure
        /// </summary>
        public Country()
        {
            // Marks the node as a Country so the base class stores it under that node type.
            NodeType = (int)NodeTypes.Country;
        }

        #region properties


        /// <summary>
        /// ISO 3166 country code
        /// </summary>
        public string CountryCode
        {
            // Passes string.Empty as the fallback value for the code.
            get { return GetDialDefinedInfoValue(InfoTypes.CountryCode, string.Empty); }
            set { SetDialDefinedInfoValue(InfoTypes.CountryCode, value); }
        }

        #endregion properties

        #region public methods


        public string GetName(int langId)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.CountryName, langId);
        }

        public void SetName(int langId, string value)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.CountryName, langId, value);
        }

        #endregion //public methods

        #region overrides

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var country = obj as Country;
            // Only CountryCode is compared, matching GetHashCode below.
            return country != null && CountryCode == country.CountryCode;
        }

        public bool Equals(Country that)
        {
            return that != null && CountryCode == that.CountryCode;
        }

        public override int GetHashCode()
        {
            return CountryCode.GetHashCode();
        }

        public override string ToString()
        {
            // Uses language id 0. With name "Austria" and code "AT" this gives "Austria (AT)"; a
            // blank name gives "[Unnamed country] (AT)".
            var name = GetName(0);
            if (string.IsNullOrWhiteSpace(name))
                return "[Unnamed country] (" + CountryCode + ")";
            return name + " (" + CountryCode + ")";
        }

        #endregion
    }
}
