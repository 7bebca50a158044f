/*
 * Turns search-table rows into article records. GetOrCreateArticle returns the single Article
 * stored for a node id. It creates that Article with every list and dictionary already empty, so
 * the readers can append without null checks. ReadArticle copies one row's value into the property
 * chosen by the row's Category. Several category pairs are aliases for one property: scalar
 * properties keep the value of the last row read, and list properties collect one entry per row.
 * Categories without a handler, whether listed in the final group or not, leave the article
 * unchanged.
 */
using Dial.Catalogues.SearchTableRx;
using Dial.Infrastructure.Logging;
using Dial.PlugInComponents.Model;
using SearchTableWorksEnums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Dial.PlugInComponents.Factories
{
    public static class ArticleFactory
    {
        /// <summary>
        /// GetOrAdd keeps one Article per node id even when rows for the same article are handled
        /// on more than one thread. If two threads race, the factory may run twice, but only one
        /// instance is stored and returned to both.
        /// </summary>
        public static Article GetOrCreateArticle(ConcurrentDictionary<int, Article> articles, int articleNodeId)
        {
            // The factory ignores its parameter and uses articleNodeId, which is the same key, so
            // NodeId always equals the dictionary key.
            return articles.GetOrAdd(articleNodeId, i => new Article
            {
                NodeId = articleNodeId,
                AdditionalInfos = new Dictionary<string, string>(),
                Groups = new ConcurrentDictionary<string, Group>(),
                DCMountingPlace = new List<DcItem>(),
                DCMountingType = new List<DcItem>(),
                DCAdjustability = new List<DcItem>(),
                DCDesign = new List<DcItem>(),
                DCProtection = new List<DcItem>(),
                DCControlable = new List<DcItem>(),
                DCLightDistribution = new List<DcItem>(),
                Equipments = new List<Equipment>(),
                Lamps = new List<Lamp>(),
                Regions = new List<Region>(),
                Sockets = new List<string>(),
                LumDistType = new List<string>(),
                ControlGear = new List<string>(),
                Leos = new List<Leo>(),
                Lor = new List<double>(),
            });
        }
        
        /// <summary>
        /// Each call handles exactly one row; an article is built up by calling this once per row.
        /// Depending on the case, the value is read through GetStringValue, Value.Value,
        /// Numeric.Value or NodeId.Value, and each category touches only the field named in its
        /// case.
        /// </summary>
        public static void ReadArticle(Article article, SearchRow searchRow)
        {
            switch(searchRow.Category)
            {
                case SearchCategories.ArtName:
                case SearchCategories.Name:
                    // ArtName and Name both write Name, so whichever of those rows is read last
                    // wins.
                    article.Name = searchRow.GetStringValue();
                    break;
                case SearchCategories.ArtNo:
                case SearchCategories.ArticleNumber:
                    article.Number = searchRow.Value.Value;
                    break;
                case SearchCategories.LeoID:
                case SearchCategories.LDC:
                    // LeoID and LDC both store the row's node id as the article's Ldc reference,
                    // not a text value.
                    article.Ldc = searchRow.NodeId.Value;
                    break;
                case SearchCategories.ArtPicID:
                case SearchCategories.ElektroPicture:
                    // ArtPicID and ElektroPicture both store a node id reference to the picture.
                    article.Picture = searchRow.NodeId.Value;
                    break;
                case SearchCategories.ArtNameExt:
                case SearchCategories.DescriptionText:
                    // ArtNameExt and DescriptionText both fill DescriptionText; DescriptionId is
                    // kept separately as a node id.
                    article.DescriptionText = searchRow.Value.Value;
                    break;
                case SearchCategories.DescriptionId:
                    article.DescriptionId = searchRow.NodeId.Value;
                    break;
                case SearchCategories.TenderText:
                    article.TenderText = searchRow.Value.Value;
                    break;
                case SearchCategories.MounId:
                case SearchCategories.MountingTypeName:
                    // MounId and MountingTypeName both store the row's Value.Value in
                    // MountingType.
                    article.MountingType = searchRow.Value.Value;
                    break;
                case SearchCategories.DC_MountingPlace:
                    // The DC_ categories accumulate: each row appends one DcItem, and a repeated
                    // row produces a repeated item.
                    article.DCMountingPlace.Add(GetDcItem(searchRow));
                    break;
                case SearchCategories.DC_MountingType:
                    article.DCMountingType.Add(GetDcItem(searchRow));
                    break;
                case SearchCategories.DC_Adjustability:
                    article.DCAdjustability.Add(GetDcItem(searchRow));
                    break;
                case SearchCategories.DC_Design:
                    article.DCDesign.Add(GetDcItem(searchRow));
                    break;
                case SearchCategories.DC_Protection:
                    article.DCProtection.Add(GetDcItem(searchRow));
                    break;
                case SearchCategories.DC_Controlable:
                    article.DCControlable.Add(GetDcItem(searchRow));
                    break;
                case SearchCategories.DC_LightDistribution:
                    article.DCLightDistribution.Add(GetDcItem(searchRow));
                    break;
                case SearchCategories.ApplicationScopeText1:
                case SearchCategories.ApplicationScopeText2:
                case SearchCategories.ApplicationScopeText3:
                case SearchCategories.ApplicationScopeText4:
                case SearchCategories.ApplicationScopeText5:
                case SearchCategories.ApplicationScopeText6:
                case SearchCategories.ApplicationScopeText7:
                case SearchCategories.ApplicationScopeText8:
                case SearchCategories.ApplicationScopeText9:
                case SearchCategories.ApplicationScopeText10:
                case SearchCategories.ApplicationScopeText12:
                case SearchCategories.ApplicationScopeText13:
                case SearchCategories.ApplicationScopeText14:
                case SearchCategories.ApplicationScopeText15:
                case SearchCategories.ApplicationScopeText16:
                case SearchCategories.ApplicationScopeText41:
                case SearchCategories.ApplicationScopeText42:
                case SearchCategories.ApplicationScopeText43:
                case SearchCategories.ApplicationScopeText44:
                case SearchCategories.ApplicationScopeText45:
                case SearchCategories.ApplicationScopeText53:
                case SearchCategories.ApplicationScopeText54:
                case SearchCategories.ApplicationScopeText55:
                case SearchCategories.ApplicationScopeText56:
                case SearchCategories.ApplicationScopeText57:
                case SearchCategories.ApplicationScopeText58:
                case SearchCategories.ApplicationScopeText59:
                case SearchCategories.ApplicationScopeText60:
                case SearchCategories.ApplicationScopeText61:
                case SearchCategories.ApplicationScopeText62:
                case SearchCategories.ApplicationScopeText63:
                case SearchCategories.ApplicationScopeText64:
                case SearchCategories.ApplicationScopeText65:
                case SearchCategories.ApplicationScopeText66:
                case SearchCategories.ApplicationScopeText67:
                case SearchCategories.ApplicationScopeText68:
                case SearchCategories.ApplicationScopeText69:
                case SearchCategories.ApplicationScopeText70:
                case SearchCategories.ApplicationScopeText71:
                case SearchCategories.ApplicationScopeText72:
                case SearchCategories.ApplicationScopeText102:
                case SearchCategories.ApplicationScopeText103:
                case SearchCategories.ApplicationScopeText104:
                case SearchCategories.ApplicationScopeText105:
                case SearchCategories.ApplicationScopeText106:
                case SearchCategories.ApplicationScopeText107:
                case SearchCategories.ApplicationScopeText108:
                case SearchCategories.ApplicationScopeText109:
                case SearchCategories.ApplicationScopeText110:
                case SearchCategories.ApplicationScopeText111:
                case SearchCategories.ApplicationScopeText127:
                case SearchCategories.ApplicationScopeText128:
                case SearchCategories.ApplicationScopeText129:
                case SearchCategories.ApplicationScopeText130:
                case SearchCategories.ApplicationScopeText131:
                case SearchCategories.ApplicationScopeText132:
                case SearchCategories.ApplicationScopeText133:
                case SearchCategories.ApplicationScopeText134:
                case SearchCategories.ApplicationScopeText135:
                case SearchCategories.ApplicationScopeText136:
                    // Keyed by the enum member's name, so ApplicationScopeText5 is stored under
                    // the string ApplicationScopeText5. The ContainsKey check keeps the first
                    // value when the same category appears again, since Dictionary.Add would throw
                    // on a duplicate key.
                    if(article.AdditionalInfos.ContainsKey(searchRow.Category.ToString()) == false)
                    {
                        article.AdditionalInfos.Add(searchRow.Category.ToString(), searchRow.GetStringValue());
                    }
                    break;
                case SearchCategories.ApplicationScopeText140:
                    // This category is keyed by CategoryString instead of the enum name and has no
                    // ContainsKey check. A second row with an existing key therefore makes
                    // Dictionary.Add throw ArgumentException.
                    article.AdditionalInfos.Add(searchRow.CategoryString, searchRow.GetStringValue());
                    break;
                case SearchCategories.Sortierung:
                    // Convert.ToInt32 rounds to the nearest integer and sends halves to the even
                    // neighbour: 2.5 gives 2, 3.5 gives 4 and 2.6 gives 3. A value outside the int
                    // range throws OverflowException.
                    article.SortNo = Convert.ToInt32(searchRow.Numeric.Value);
                    break;
                case SearchCategories.LampType_LightSourceName:
                    article.LightSourceName = searchRow.Value.Value;
                    break;
                case SearchCategories.CategoryProductTypeID:
                case SearchCategories.ProductType:
                    // CategoryProductTypeID and ProductType store the numeric code; the readable
                    // name comes from the separate ProductTypeName row.
                    article.ProductType = searchRow.Numeric.Value;
                    break;
                case SearchCategories.ProductTypeName:
                    article.ProductTypeName = searchRow.Value.Value;
                    break;
                case SearchCategories.AmountOfLamps:
                case SearchCategories.NumLamps:
                    // NrLamps and NrLeos keep the raw Numeric value without the rounding that
                    // SortNo and the status go through.
                    article.NrLamps = searchRow.Numeric.Value;
                    break;
                case SearchCategories.CategoryNumberOfLightEmittingSurface:
                case SearchCategories.NumLeos:
                    article.NrLeos = searchRow.Numeric.Value;
                    break;
                case SearchCategories.UserTimeStamp:
                    article.UserTimeStamp = searchRow.Value.Value;
                    break;
                case SearchCategories.IkRating:
                    article.IkRating = searchRow.Value.Value;
                    break;
                case SearchCategories.ApplianceClass:
                    article.ApplianceClass = searchRow.Value.Value;
                    break;
                case SearchCategories.NominalVoltage:
                    article.NominalVoltage = searchRow.Value.Value;
                    break;
                case SearchCategories.UpdateGUID:
                    article.UpdateGuid = searchRow.Value.Value;
                    break;
                case SearchCategories.LampID:
                case SearchCategories.Sockets:
                    // LampID and Sockets rows each append one string, so an article with three
                    // socket rows ends with three entries, duplicates included.
                    article.Sockets.Add(searchRow.GetStringValue());
                    break;
                case SearchCategories.CategoryPhotometryLumDist:
                case SearchCategories.LumdistType:
                    article.LumDistType.Add(searchRow.GetStringValue());
                    break;
                case SearchCategories.Length:
                    // Outer and installation dimensions are separate properties, each set from the
                    // Numeric value of its own row; the Depth row is stored in Height.
                    article.Length = searchRow.Numeric.Value;
                    break;
                case SearchCategories.Width:
                    article.Width = searchRow.Numeric.Value;
                    break;
                case SearchCategories.Depth:
                    article.Height = searchRow.Numeric.Value;
                    break;
                case SearchCategories.InstallationLength:
                    article.InstallationLength = searchRow.Numeric.Value;
                    break;
                case SearchCategories.InstallationWidth:
                    article.InstallationWidth = searchRow.Numeric.Value;
                    break;
                case SearchCategories.InstallationDepth:
                    article.InstallationDepth = searchRow.Numeric.Value;
                    break;
                case SearchCategories.ControlgearIntegrated:
                    // Only an exact numeric 1 sets the flag; 0, 2 and 0.5 all give false.
                    article.ControlGearIntegrated = searchRow.Numeric.Value == 1;
                    break;
                case SearchCategories.ControlgearType:
                    // Each ControlgearType row appends one string to ControlGear;
                    // ControlgearIntegrated is a separate flag.
                    article.ControlGear.Add(searchRow.GetStringValue());
                    break;
                case SearchCategories.Weight:
                    article.Weight = searchRow.Numeric.Value;
                    break;
                case SearchCategories.PendantLength:
                    article.PendantLength = searchRow.Numeric.Value;
                    break;
                case SearchCategories.Tiltable:
                    // Same exact-1 rule as ControlgearIntegrated.
                    article.Tiltable = searchRow.Numeric.Value == 1;
                    break;
                case SearchCategories.MaximumTiltAngle:
                    // MaxTiltAngle takes the number as it is; whether the article tilts at all is
                    // the separate Tiltable flag.
                    article.MaxTiltAngle = searchRow.Numeric.Value;
                    break;
                case SearchCategories.EnergyLabelBulbMin:
                    // The minimum and maximum energy labels come from two separate rows, each read
                    // through GetStringValue.
                    article.EnergyLabelBulbMin = searchRow.GetStringValue();
                    break;
                case SearchCategories.EnergyLabelBulbMax:
                    article.EnergyLabelBulbMax = searchRow.GetStringValue();
                    break;
                case SearchCategories.CategoryArticleEan:
                case SearchCategories.EAN:
                    // CategoryArticleEan and EAN are both read through GetStringValue into
                    // EanNumber.
                    article.EanNumber = searchRow.GetStringValue();
                    break;
                case SearchCategories.Status:
                case SearchCategories.ArticleStatus:
                    // The numeric status is first rounded to int by Convert.ToInt32 and then split
                    // into bit flags by SetArticleStatus.
                    SetArticleStatus(article, Convert.ToInt32(searchRow.Numeric.Value));
                    break;
                case SearchCategories.LastModifiedDate:
                case SearchCategories.LastModificationTimeStamp:
                    article.LastModifiedTimeStamp = searchRow.Value.Value;
                    break;
                case SearchCategories.LorId:
                case SearchCategories.LOR:
                    // Each LOR row appends a value, so an article can carry several LOR figures in
                    // row order.
                    article.Lor.Add(searchRow.Numeric.Value);
                    break;
                case SearchCategories.TotalLuminousFlux:
                case SearchCategories.CategoryLuminaireFluxCalcBase:
                case SearchCategories.Flux:
                case SearchCategories.SystemFlux:
                    // All four flux categories write the same number to both TotalFlux and Flux.
                    // After reading, the two properties are equal and hold the value of the last
                    // flux row.
                    article.TotalFlux = searchRow.Numeric.Value;
                    article.Flux = searchRow.Numeric.Value;
                    break;
                case SearchCategories.TotalLuminousPowerConsumption:
                case SearchCategories.Power:
                    // TotalLuminousPowerConsumption and Power set Power; SystemPower is in the
                    // group below that changes nothing.
                    article.Power = searchRow.Numeric.Value;
                    break;
                // Categories listed here reach a bare break and change nothing. Because the switch
                // has no default, a category absent from every case is skipped the same way, so
                // this list does not change behaviour.
                case SearchCategories.SystemPower:
                case SearchCategories.ArticleList:
                case SearchCategories.SystemFlags:
                case SearchCategories.Subview:
                case SearchCategories.OldArticleNumbers:
                case SearchCategories.ApplicationScopeTextSince2016:
                case SearchCategories.LuksStripDimA:
                case SearchCategories.LuksStripDimB:
                case SearchCategories.LuksStripDimC:
                case SearchCategories.LastSeen:
                case SearchCategories.DlipID:
                case SearchCategories.DlipProductname:
                case SearchCategories.DlipFixtureType:
                case SearchCategories.DlipControllability:
                case SearchCategories.DlipNumberOfLamps:
                case SearchCategories.DlipLampType:
                case SearchCategories.DlipPower:
                case SearchCategories.DlipFixtureFlux:
                case SearchCategories.DlipLampFlux:
                case SearchCategories.DlipCRI:
                case SearchCategories.DlipCCT:
                case SearchCategories.DlipLOR:
                case SearchCategories.DlipLength:
                case SearchCategories.DlipWidth:
                case SearchCategories.DlipHeight:
                case SearchCategories.DlipWeight:
                case SearchCategories.DlipArticleURL:
                case SearchCategories.DlipImageURL:
                case SearchCategories.LSBarItemText:
                case SearchCategories.AnsehenResSelDcProtection:
                case SearchCategories.AnsehenResSelDcAdjustability:
                case SearchCategories.AnsehenLineSelMountingType:
                case SearchCategories.AnsehenLineSelDcDesign:
                case SearchCategories.AnsehenLineSelDcControllability:
                case SearchCategories.AnsehenLineSelDcProtection:
                case SearchCategories.AnsehenLineSelDcMntPlace:
                case SearchCategories.AnsehenLineSelMountingPlace:
                case SearchCategories.AnsehenResSelLampWattage:
                case SearchCategories.AnsehenResSelCutOffAngle:
                case SearchCategories.AnsehenResSelCtp:
                case SearchCategories.AnsehenResSelNumOfLamps:
                case SearchCategories.AnsehenResSelLampFlux:
                case SearchCategories.AnsehenResSelLuminaireFlux:
                case SearchCategories.AnsehenResSelAssemblyDirection:
                case SearchCategories.AnsehenResMountingPlace:
                case SearchCategories.AnsehenHousingSpec:
                case SearchCategories.AnsehenLineSelFrmAdj1:
                case SearchCategories.AnsehenLineSelFrmAdj2:
                case SearchCategories.AnsehenLineSelFrmAdj3:
                case SearchCategories.AnsehenLineSelFrmAdj4:
                case SearchCategories.AnsehenLineSelFrmAdj5:
                case SearchCategories.AnsehenLineSelFrmAdj6:
                case SearchCategories.AnsehenLineSelFrmAdj7:
                case SearchCategories.AnsehenLineSelFrmAdj8:
                case SearchCategories.AnsehenLineSelFrmAdj9:
                case SearchCategories.AnsehenLineSelFrmAdj10:
                case SearchCategories.LampTypeAndNameCut:
                case SearchCategories.LampTypeAndNameImplemented:
                case SearchCategories.LampTypeAndName:
                case SearchCategories.KG_Article_Number:
                case SearchCategories.Article_Relations_Attritube:
                case SearchCategories.Suggestion_Attribute:
                case SearchCategories.Simulation_Data_Valid:
                    break;
            }
        }

        /// <summary>
        /// A DC row may come without a node id. The two-argument DcItem is used only when NodeId is
        /// present; otherwise the item is built from Value.Value alone.
        /// </summary>
        private static DcItem GetDcItem(SearchRow searchRow)
        {
            if(searchRow.NodeId != null)
                return new DcItem(searchRow.Value.Value, searchRow.NodeId.Value);
            return new DcItem(searchRow.Value.Value);
        }

        /// <summary>
        /// Decodes the low four bits of the status, one flag per bit, and ignores higher bits. For
        /// example, status 5 (binary 0101) sets UseInNextUpgrade and SpecialLuminaire and clears
        /// UseInNextUpdate and Untested; status 16 clears all four.
        /// </summary>
        private static void SetArticleStatus(Article article, int status)
        {
            article.UseInNextUpgrade = ((status & 0x1) == 0x1);
            article.UseInNextUpdate = ((status & 0x2) == 0x2);
            article.SpecialLuminaire = ((status & 0x4) == 0x4);
            article.Untested = ((status & 0x8) == 0x8);
        }
    }
}
