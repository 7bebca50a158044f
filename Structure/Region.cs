/*
 * A serializable region node that groups countries and keeps its name as a language-dependent
 * string per language id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace Structure
{
    [Serializable]
    public class Region : BasicObject
    {
        public Region()
        {
            NodeType = (int)StructureEnums.NodeTypes.Region;
            this.Countries = new HashSet<Country>();
        }

        /// <summary>
        /// Initialised in the constructor and settable only inside the class, so callers can add
        /// countries without a null check.
        /// </summary>
        public HashSet<Country> Countries { get; private set; }

        public string DisplayName
        {
            get
            {
                return this.GetName(0);
            }
        }

        public string GetName(int langId)
        {
            return GetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.LdiRegionName, langId);
        }
        public void SetName(int langId, string value)
        {
            SetDialDefinedLDIString(StructureEnums.LanguageDependentInfoTypes.LdiRegionName, langId, value);
        }

        /// <summary>
        /// Appends the country codes in set enumeration order, e.g. "Nordic (SE, NO)"; a blank name
        /// for language 0 shows as "[Unnamed region]", and a region without countries ends in "
        /// (empty)".
        /// </summary>
        public override string ToString()
        {
            var name = this.GetName(0);
            var result = String.IsNullOrWhiteSpace(name) ? "[Unnamed region]" : name;

            if (this.Countries.Any())
            {
                result = result + " (" + this.Countries.Select(x => x.CountryCode).Aggregate((cur, nxt) => cur + ", " + nxt) + ")";
            }
            else
            {
                result = result + " (empty)";
            }
            return result;
        }
    }
}
