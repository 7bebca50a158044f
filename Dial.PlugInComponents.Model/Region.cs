/*
 * Names a region and lists the articles that refer back to it, and equality follows NodeId.
 */
using System.Collections.Generic;

namespace Dial.PlugInComponents.Model
{
    public class Region : BaseAttributes
    {
        #region Properties

        //Bereichsbezeichnung
        public string Name { get; set; }

        //Artikelrückbezug
        public List<Article> UsedInArticles { get; set; }
        #endregion
    }
}
