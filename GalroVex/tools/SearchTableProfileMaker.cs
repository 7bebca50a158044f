// Writes Resources/SearchTableProfile.bin, the search table profile GalroVex embeds
// (CatalogueResource.SearchTableProfile): the languages the program offers and the
// product part / category pairs that ArticleStructureGenerator's factories read.
// Not part of any build. Compile it against SearchTableWorks.dll, SearchTableWorksEnums.dll
// and Dial.Framework.dll and run it with the output file as its argument, e.g.
//   mcs SearchTableProfileMaker.cs -r:SearchTableWorks.dll -r:SearchTableWorksEnums.dll -r:Dial.Framework.dll
//   mono SearchTableProfileMaker.exe ../Resources/SearchTableProfile.bin
using System.Collections.Generic;
using SearchTableWorks;
using SearchTableWorksEnums;

namespace GalroVex.Tools
{
    /// <summary>
    /// Builds one SearchTableProfile in memory from the category arrays below and saves it once, at
    /// the end of Main. The arrays are only read.
    /// </summary>
    internal static class SearchTableProfileMaker
    {
        /// <summary>
        /// Saved under ProductParts.Article. Power, Flux, Length and Width also appear in other
        /// arrays, which does not clash because each criterion is a pair that includes its product
        /// part.
        /// </summary>
        private static readonly SearchCategories[] ArticleCategories =
        {
            // ArticleFactory.ReadArticle
            SearchCategories.Name, SearchCategories.ArticleNumber, SearchCategories.LDC, SearchCategories.ElektroPicture,
            SearchCategories.DescriptionText, SearchCategories.DescriptionId, SearchCategories.TenderText, SearchCategories.MountingTypeName,
            SearchCategories.DC_MountingPlace, SearchCategories.DC_MountingType, SearchCategories.DC_Adjustability, SearchCategories.DC_Design,
            SearchCategories.DC_Protection, SearchCategories.DC_Controlable, SearchCategories.DC_LightDistribution,
            SearchCategories.Sortierung, SearchCategories.LampType_LightSourceName, SearchCategories.ProductType, SearchCategories.ProductTypeName,
            SearchCategories.NumLamps, SearchCategories.NumLeos, SearchCategories.UserTimeStamp, SearchCategories.IkRating,
            SearchCategories.ApplianceClass, SearchCategories.NominalVoltage, SearchCategories.UpdateGUID, SearchCategories.Sockets,
            SearchCategories.LumdistType, SearchCategories.Length, SearchCategories.Width, SearchCategories.Depth,
            SearchCategories.InstallationLength, SearchCategories.InstallationWidth, SearchCategories.InstallationDepth,
            SearchCategories.ControlgearIntegrated, SearchCategories.ControlgearType, SearchCategories.Weight, SearchCategories.PendantLength,
            SearchCategories.Tiltable, SearchCategories.MaximumTiltAngle, SearchCategories.EnergyLabelBulbMin, SearchCategories.EnergyLabelBulbMax,
            SearchCategories.EAN, SearchCategories.ArticleStatus, SearchCategories.LastModificationTimeStamp, SearchCategories.LOR,
            SearchCategories.Flux, SearchCategories.SystemFlux, SearchCategories.Power, SearchCategories.ApplicationScopeText140,
            // the names SearchTableManager writes name, number, light distribution, picture and description under
            SearchCategories.ArtName, SearchCategories.ArtNo, SearchCategories.LeoID, SearchCategories.ArtPicID, SearchCategories.ArtNameExt,
            // and the names it writes the other article values under
            SearchCategories.CategoryProductTypeID, SearchCategories.AmountOfLamps, SearchCategories.CategoryNumberOfLightEmittingSurface,
            SearchCategories.LampId, SearchCategories.CategoryPhotometryLumDist, SearchCategories.CategoryArticleEan, SearchCategories.Status,
            SearchCategories.LastModifiedDate, SearchCategories.LorId, SearchCategories.TotalLuminousFlux, SearchCategories.CategoryLuminaireFluxCalcBase,
            SearchCategories.TotalLuminousPowerConsumption, SearchCategories.MounId,
        };

        /// <summary>
        /// Saved under ProductParts.Equipment. Power, NumLamps, LDC and Sortierung repeat from the
        /// article list but become separate Equipment pairs.
        /// </summary>
        private static readonly SearchCategories[] EquipmentCategories =
        {
            // EquipmentFactory.ReadEquipment
            SearchCategories.Power, SearchCategories.NumLamps, SearchCategories.LDC, SearchCategories.LampTypeAndNameCut,
            SearchCategories.NumLampsAndName, SearchCategories.NumLampsAndPower, SearchCategories.NumLampsAndNameAndPower,
            SearchCategories.Leo_NodeId, SearchCategories.IsOverride, SearchCategories.Sortierung, SearchCategories.EquipmentPosition,
            // the names SearchTableManager writes power, lamp count and lamps under
            SearchCategories.TotalLoad, SearchCategories.NumberOfLamps, SearchCategories.IdLampName,
            // and the names ConventionalEquipmentReader writes the other equipment values under
            SearchCategories.SortNo, SearchCategories.Position, SearchCategories.UseLampPhotometry, SearchCategories.LampCountLampName,
            SearchCategories.LampCountLampPower, SearchCategories.LampCountLampNameLampPower, SearchCategories.Photometry, SearchCategories.LeoId,
        };

        /// <summary>
        /// Saved under ProductParts.Lamp. ShortDescription, LongText, LongtextTextblockNr and
        /// AdditionalArticleAttribute also appear in GroupCategories, under a different part.
        /// </summary>
        private static readonly SearchCategories[] LampCategories =
        {
            // LampFactory.ReadValue
            SearchCategories.Lamp_Power, SearchCategories.DC_Lamp_number, SearchCategories.Connected_load__only_lamp__,
            SearchCategories.ShortDescription, SearchCategories.ArticleNr, SearchCategories.LongText, SearchCategories.LongtextTextblockNr,
            SearchCategories.Lamp_Luminous_Flux, SearchCategories.Lamp_ILCOS_Code, SearchCategories.Lamp_Product_number,
            SearchCategories.Lamp_Manufacturer, SearchCategories.Lamp_Efficacy, SearchCategories.Lamp_Sockets, SearchCategories.Lamp_Color,
            SearchCategories.Lamp_Color_Temperature, SearchCategories.Lamp_Colour_Index, SearchCategories.Lamp_HalfSpreadDiv,
            SearchCategories.Lamp_Utility_frequency, SearchCategories.Lamp_CgIntegrated, SearchCategories.Lamp_CgRequired,
            SearchCategories.Lamp_Photo_Number, SearchCategories.Lamp_Width, SearchCategories.Lamp_Height, SearchCategories.Lamp_LengthBuid,
            SearchCategories.Lamp_LifeTime, SearchCategories.Lamp_Voltage, SearchCategories.OrderNrGroup, SearchCategories.IsAbsolutePhotometry,
            SearchCategories.Revisiondate, SearchCategories.AdditionalArticleAttribute, SearchCategories.ModificationDate,
        };

        /// <summary>
        /// Passed twice in Main, under ProductParts.LampData and ProductParts.ProductInformation,
        /// so every category here yields two pairs.
        /// </summary>
        private static readonly SearchCategories[] LampInformationCategories =
        {
            // the names SLDSearchTableGenerator writes a lamp's product information under; asked as LampData too,
            // each lamp of an article is written with them (LampFactory.ReadValue reads them)
            SearchCategories.Name, SearchCategories.Number, SearchCategories.Description, SearchCategories.Flux, SearchCategories.InputPower,
            SearchCategories.ILCOSCode, SearchCategories.ZVEIArtikelnummer, SearchCategories.CompanyName, SearchCategories.Efficacy,
            SearchCategories.MainsConnectorType, SearchCategories.Color, SearchCategories.ColorTemperature, SearchCategories.CRI,
            SearchCategories.UtilityFrequency, SearchCategories.IntegratedBallast, SearchCategories.ExternalBallast, SearchCategories.LampPicture,
            SearchCategories.Width, SearchCategories.Height, SearchCategories.Length, SearchCategories.LampLifetimeH, SearchCategories.LampVoltage,
            SearchCategories.MainNumber, SearchCategories.LuminaireAbsolutePhotometry,
        };

        /// <summary>
        /// Saved under ProductParts.Group1, the only group part Main adds.
        /// </summary>
        private static readonly SearchCategories[] GroupCategories =
        {
            // GroupFactory.ReadGroupElement
            SearchCategories.ShortDescription, SearchCategories.LongText, SearchCategories.ArticleId, SearchCategories.ProductPhotoNr,
            SearchCategories.TechnicalDrawingNr, SearchCategories.LongtextTextblockNr, SearchCategories.AdditionalArticleAttribute,
            SearchCategories.LineNumberOfFamilyMember,
        };

        /// <summary>
        /// Saved under ProductParts.Region. ShortDescription is also requested under Lamp and
        /// Group1.
        /// </summary>
        private static readonly SearchCategories[] RegionCategories =
        {
            // RegionFactory.ReadRegion; ArtName as SearchTableManager writes it
            SearchCategories.ShortDescription, SearchCategories.ArtName,
        };

        /// <summary>
        /// Saved under ProductParts.LED_Module. DC_Lamp_number and Lamp_Sockets repeat from
        /// LampCategories under that other part.
        /// </summary>
        private static readonly SearchCategories[] LeoCategories =
        {
            // LeoFactory.ReadLeo
            SearchCategories.DC_Lamp_number, SearchCategories.Lamp_Sockets, SearchCategories.UseLuminaireOrEquipmentPhotometry,
        };

        /// <summary>
        /// Without an argument, args[0] throws IndexOutOfRangeException only at the save, after the
        /// whole profile is built, so no file is written.
        /// </summary>
        private static void Main(string[] args)
        {
            var profile = new SearchTableProfile { SearchTableType = SearchTableType.SearchTable };
            // Three language identifiers, added in one call in the order given.
            profile.Languages.AddRange(new[] { 1031, 1036, 2057 });
            // Each call passes Criteria.Add one pair per category for its part, and the calls run
            // in the order listed here.
            Add(profile, ProductParts.Article, ArticleCategories);
            Add(profile, ProductParts.Equipment, EquipmentCategories);
            Add(profile, ProductParts.Lamp, LampCategories);
            Add(profile, ProductParts.LampData, LampInformationCategories);
            Add(profile, ProductParts.ProductInformation, LampInformationCategories);
            Add(profile, ProductParts.Group1, GroupCategories);
            Add(profile, ProductParts.Region, RegionCategories);
            Add(profile, ProductParts.LED_Module, LeoCategories);
            // The only write happens here, after all parts are added, to the path given on the
            // command line.
            profile.SaveToFile(args[0], true);
        }

        private static void Add(SearchTableProfile profile, ProductParts productPart, IEnumerable<SearchCategories> categories)
        {
            // Pairs every category in the sequence with the same productPart. An empty sequence
            // adds nothing.
            foreach (var category in categories)
                profile.Criteria.Add(new KeyValuePair<ProductParts, SearchCategories>(productPart, category));
        }
    }
}
