using System.Collections.Generic;

namespace Structure.LUMsearchManufFeatures.Container
{
    /// <summary>
    /// Struktur für eine Application im LUMsearch
    /// </summary>
    public class Application
    {
        /// <summary>
        /// Beschreibungstext der Anwendung als Wert und dessen Sprache als Schlüssel.
        /// </summary>
        public Dictionary<string, string> Description;

        /// <summary>
        /// Bild zur Anwendung.
        /// </summary>
        public File Image;

        /// <summary>
        /// Name der Anwendung als Wert und dessen Sprache als Schlüssel.
        /// </summary>
        public Dictionary<string, string> Name;        
    }
}
