/*
 * Describes one lamp as an article. It inherits name, number, picture, groups and NodeId-based
 * equality, and adds electrical, photometric and size values as plain settable properties. Its
 * UsedInArticles and UsedInEquipment lists point back to the articles and equipment that list this
 * lamp, while Article.Lamps and Equipment.Lamps point forward. Each link is therefore stored twice
 * and must be set on both sides by the caller, and code that follows both directions while walking
 * the objects can loop.
 */
using System.Collections.Generic;

namespace Dial.PlugInComponents.Model
{
    /// <summary>
    /// Under Equals(object), two lamps are equal when they share a NodeId, while LampPowerComparer
    /// instead groups lamps by Power alone.
    /// </summary>
    public class Lamp : BaseArticle
    {
        #region Properties

        //Leistung
        public double Power { get; set; }

        //Lampentyp (LT(Leuchtmittel), EG(EquipmentGarden Leuchtmittel))
        public string DCLampType { get; set; }

        //Lichtstrom
        public double Flux { get; set; }

        //Lampeneinsatz
        public string ILCOS { get; set; }

        //Hersteller
        public string Manufacturer { get; set; }

        //Effizienz
        public double Efficacy { get; set; }

        //Sockelung
        public string Socket { get; set; }

        //Lichtfarbe
        public string Color { get; set; }

        //Farbtemperatur
        public string ColorTemperature { get; set; }

        //color index
        public int ColorIndex { get; set; }

        //Strahl Divergenz
        public double HalfSpreadDivergence { get; set; }

        //Netzfrequenz
        public string UtilityFrequency { get; set; }

        //integriertes Vorschaltgerät
        public int IntegratedBallast { get; set; }

        //gefordertes Vorschaltgerät
        public int RequiredBallast { get; set; }

        //Produkt Bild
        public int ProductPictureID { get; set; }

        //Länge
        public double Length { get; set; }

        //Breite
        public double Width { get; set; }

        //Höhe
        public double Height { get; set; }

        //Lebensdauer
        public double LifeTime { get; set; }

        //Spannung
        public double Voltage { get; set; }

        //ZVEI
        public string Zvei { get; set; }

        //EAN GTIN
        public string EanGtin { get; set; }

        //Absolute Photometrie
        public bool IsAbsolutePhotometry { get; set; }

        //Artikelrückbezug
        public List<Article> UsedInArticles { get; set; }

        //Equipmentrückbezug
        public List<Equipment> UsedInEquipment { get; set; }
        #endregion
    }
}
