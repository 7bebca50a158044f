using System.Collections.Generic;
using StructureEnums;

namespace Structure.LUMsearchManufFeatures.Container
{
    /// <summary>
    /// Struktur für einen additionalPDF im LUMsearch
    /// </summary>
    public class AdditionalPDF
    {
        /// <summary>
        /// Gibt an ob die geladenen Pdfs von diesem Typ sind. (Katalogseite, Datenblatt, Montageanleitung, Wartungsanleitung)
        /// </summary>
        public LUMsearchManufFeatureAddtionalPDFTypes LUMsearchManufFeatureAdditionalPDFType { get; set; }

        /// <summary>
        /// Dictonary mit Dateien als Wert und dessen Sprache als Schlüssel.
        /// </summary>
        public Dictionary<string, File> Files { get; set; }

        public AdditionalPDF()
        {
            // New instances start as DataSheet with an empty Files dictionary, so files can be
            // added per language code at once without a null check.
            LUMsearchManufFeatureAdditionalPDFType = LUMsearchManufFeatureAddtionalPDFTypes.DataSheet;
            Files = new Dictionary<string, File>();
        }
    }
}
