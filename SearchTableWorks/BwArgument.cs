/*
 * Bundles a list of ids, a list of product-part and search-category pairs, a set of language ids
 * and a mode flag into one object, so the four values travel together as a single argument.
 */
using System.Collections.Generic;

using SearchTableWorksEnums;

namespace SearchTableWorks
{
    internal class BwArgument
    {
        /// <summary>
        /// Keeps the given references as passed, without copying them or checking for null.
        /// </summary>
        public BwArgument(
            List<int> ids, List<KeyValuePair<ProductParts, SearchCategories>> infos, IEnumerable<int> langIds,
            bool nagMode
            )
        {
            IDList      = ids;
            InfoList    = infos;
            LangIdList  = langIds;
            NagMode     = nagMode;
        }

        public List<int> IDList { get; private set; }

        public List<KeyValuePair<ProductParts, SearchCategories>> InfoList { get; private set; }

        public IEnumerable<int> LangIdList { get; private set; }

        public bool NagMode { get; private set; }
    }
}
