using System.Collections.Generic;

namespace Dial.PlugInComponents.Model
{
    /// <summary>
    /// UsedInArticles holds BaseArticle, so it can reference Article or Lamp instances alike. Unset
    /// Picture and Picture2 default to 0.
    /// </summary>
    public class GroupElement : BaseAttributes
    {
        #region Properties

        //Produktbezeichnung
        public string Name { get; set; }

        //Langtext
        public string DescriptionText { get; set; }

        //Abbildung
        public int Picture { get; set; }

        //Abbildung 2
        public int Picture2 { get; set; }

        //LangtextNr
        public int DescriptionId { get; set; }

        //Sortierte Nummer
        public int SortNo { get; set; }

        //Artikelrückbezug
        public List<BaseArticle> UsedInArticles { get; set; }

        //Weitere Infos dies kann ohne Änderung der DataBase um nicht vorhergesehene Infos erweitert werden
        public Dictionary<string, string> AdditionalInfos { get; set; }
        #endregion
    }
}
