using System.Collections.Concurrent;

namespace Dial.PlugInComponents.Model
{
    /// <summary>
    /// Elements is a ConcurrentDictionary keyed by int, so adds and lookups may run concurrently.
    /// </summary>
    public class Group : BaseAttributes
    {
        #region Properties

        //Gruppenbezeichnung
        public string Name { get; set; }

        //Alle in dieser Artikelgruppe verfügbaren Elemente
        public ConcurrentDictionary<int, GroupElement> Elements { get; set; }
        #endregion
    }
}
