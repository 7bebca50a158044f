using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dial.PlugInComponents.Model
{
    /// <summary>
    /// This is the base for both Article and Lamp. Groups is a ConcurrentDictionary but
    /// AdditionalInfos is a plain Dictionary, so only Groups supports concurrent adds.
    /// </summary>
    public class BaseArticle : BaseAttributes
    {
        #region properties

        public string Name { get; set; }

        public string Number { get; set; }

        //Abbildung
        public int Picture { get; set; }

        //Produktbezeichnung zweizeilig
        public string DescriptionText { get; set; }

        //Zweizeilige Freitext ID
        public int DescriptionId { get; set; }

        //Lichttechnische Datensatznummer
        public int Ldc { get; set; }

        //Zeitstempel
        public string UserTimeStamp { get; set; }

        //Letzte Änderung Datensatz
        public string LastModifiedTimeStamp { get; set; }

        //Weitere Infos dies kann ohne Änderung der DataBase um nicht vorhergesehene Infos erweitert werden
        public Dictionary<string, string> AdditionalInfos { get; set; }

        //Artikelgruppen in der der Artikel verfügbar ist
        public ConcurrentDictionary<string, Group> Groups { get; set; }

        #endregion
    }
}
