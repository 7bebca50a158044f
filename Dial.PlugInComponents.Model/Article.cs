/*
 * Holds one article's data as settable properties with no logic of its own, on top of the name,
 * number, picture, group map and NodeId it inherits. Related lamps, Leo objects, regions and
 * equipment are kept as object lists. Lamps, equipment and regions also point back through their
 * own UsedInArticles lists, and nothing here keeps the two sides in step. Every list property
 * stays null until a caller assigns it.
 */
using System.Collections.Generic;

namespace Dial.PlugInComponents.Model
{
    /// <summary>
    /// Equality and hashing come from BaseAttributes, so two Article objects are equal under
    /// Equals(object) when they share a NodeId, whatever their other properties hold.
    /// </summary>
    public class Article : BaseArticle
    {
        #region Properties

        //Ausschreibungstext
        public string TenderText { get; set; }

        //Benötigte Montageart
        public string MountingType { get; set; }

        /// <summary>
        /// Each DcItem pairs a text value with an integer id, and a list can hold several such
        /// entries for one article.
        /// </summary>
        public List<DcItem> DCMountingPlace { get; set; }

        //Montageart
        public List<DcItem> DCMountingType { get; set; }

        //Verstellmöglichkeiten
        public List<DcItem> DCAdjustability { get; set; }

        //Gehäuse-Design
        public List<DcItem> DCDesign { get; set; }

        //Schutzart
        public List<DcItem> DCProtection { get; set; }

        //Steuerbarkeit
        public List<DcItem> DCControlable { get; set; }

        //Lichtabgabe
        public List<DcItem> DCLightDistribution { get; set; }

        //Sortierte Nummer
        public int SortNo { get; set; }

        //Lampe
        public string LightSourceName { get; set; }

        //Leuchtmittel
        public double ProductType { get; set; }

        //Leuchtmittel Name
        public string ProductTypeName { get; set; }

        //StückZahl
        public double NrLamps { get; set; }

        //StückZahl LEO
        public double NrLeos { get; set; }

        //LT-Bezug
        public List<Lamp> Lamps { get; set; }

        //LEO-Bezug
        public List<Leo> Leos { get; set; }

        //Bereich-Bezug
        public List<Region> Regions { get; set; }

        //Equipment
        public List<Equipment> Equipments { get; set; }

        //IK-Schutz (Stossfestigkeiten)
        public string IkRating { get; set; }

        //Schutzklasse
        public string ApplianceClass { get; set; }

        //Spannung
        public string NominalVoltage { get; set; }

        //Update Guid
        public string UpdateGuid { get; set; }

        #region Unity Part

        public List<string> Sockets { get; set; }

        public List<string> LumDistType { get; set; }

        /// <summary>
        /// Dimensions and weight are plain doubles with no unit or range check, so a value of 0 can
        /// mean either unset or a real zero.
        /// </summary>
        public double Length { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double InstallationLength { get; set; }

        public double InstallationWidth { get; set; }

        public double InstallationDepth { get; set; }

        public bool ControlGearIntegrated { get; set; }

        public List<string> ControlGear { get; set; }

        public double Weight { get; set; }

        public double PendantLength { get; set; }

        /// <summary>
        /// Tiltable and MaxTiltAngle are set independently, and nothing here clears the angle when
        /// Tiltable is false.
        /// </summary>
        public bool Tiltable { get; set; }

        public double MaxTiltAngle { get; set; }

        public string EnergyLabelBulbMin { get; set; }

        public string EnergyLabelBulbMax { get; set; }

        public string EanNumber { get; set; }

        public bool UseInNextUpgrade { get; set; }

        public bool UseInNextUpdate { get; set; }

        public bool SpecialLuminaire { get; set; }

        public bool Untested { get; set; }

        public List<double> Lor { get; set; }

        public double TotalFlux { get; set; }
        #endregion
        #region PlugIn Part

        public double Flux { get; set; }

        public double Power { get; set; }

        public int MountingTypeId { get; set; }

        public string EnergyLabelLedClass { get; set; }

        public string EnergyLabelSoldWithBulb { get; set; }
        #endregion
        #endregion Properties
    }
}
