using System;
using System.Collections.Generic;

namespace Dial.PlugInComponents.Model
{
    /// <summary>
    /// Both tuple properties share the Tuple&lt;string, double&gt; shape, so any count or name
    /// travels in the string part. NrLamps is a double, so fractional counts are not rejected.
    /// UsedInArticles pairs with Article.Equipments.
    /// </summary>
    public class Equipment : BaseAttributes
    {
        #region Properties

        //Leistung
        public double Power { get; set; }

        //StückZahl
        public double NrLamps { get; set; }

        //LDC
        public int Ldc { get; set; }

        //LDT
        public int LeoId { get; set; }

        //Sortierte Nummer
        public int SortNo { get; set; }

        //Lampe Äquivalent
        public bool UseLampPhotometry { get; set; }

        //Position im Artikel
        public string Position { get; set; }

        //Stückzahl und Beschreibung
        public string NrLampsAndName { get; set; }

        //Tuple, das die StückZahl, Name und Leistung enthält
        public Tuple<string, double> NrLampsAndNameAndPower { get; set; }

        //Tuple, das die StückZahl und Leistung enthält
        public Tuple<string, double> NrLampsAndPower { get; set; }

        //Hashlist mit Leuchtmitteln
        public List<Lamp> Lamps { get; set; }

        //Artikelrückbezug
        public List<Article> UsedInArticles { get; set; }
        #endregion
    }
}
