/*
 * Reads equipment rows into the shared equipment dictionary and wires up the many-to-many links
 * between articles, equipment and lamps. Each row is keyed by its ParentId, so all rows under one
 * equipment node update a single Equipment. That Equipment is linked to the current article before
 * the row's category is examined. Lamp-name rows also get or create a Lamp keyed by the row's node
 * id and link it to both the article and the equipment. The remaining handled categories each set
 * one value on the equipment, and every other category ends in a bare break.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dial.Catalogues.SearchTableRx;
using Dial.Infrastructure.Logging;
using Dial.PlugInComponents.Model;
using SearchTableWorksEnums;

namespace Dial.PlugInComponents.Factories
{
    public static class EquipmentFactory
    {
        /// <summary>
        /// Both dictionaries are the caller's instances for the whole load, so an entry created
        /// here is found again by later rows. In ArticleStructureGenerator the lamps dictionary is
        /// the same one LampFactory.ReadLamps receives.
        /// </summary>
        public static void ReadEquipment(ConcurrentDictionary<int, Equipment> equipments, ConcurrentDictionary<int, Lamp> lamps, Article article, SearchRow searchRow)
        {
            // Keyed by ParentId, not by the row's own node id or by the article, so two articles
            // that reference the same equipment node share one Equipment object.
            var equipment = equipments.GetOrAdd(searchRow.ParentId, i => new Equipment
            {
                NodeId = i,
                UsedInArticles = new List<Article>(),
                Lamps = new List<Lamp>()
            });

            // The article-side check guards both lists, which this method updates together, so
            // Article.Equipments and Equipment.UsedInArticles gain entries in step. Contains finds
            // the same instance GetOrAdd returned. Because this runs before the switch, even a row
            // whose category is ignored below still registers the equipment and its link.
            if(article.Equipments.Contains(equipment) == false)
            {
                article.Equipments.Add(equipment);
                equipment.UsedInArticles.Add(article);
            }

            switch(searchRow.Category)
            {
                case SearchCategories.TotalLoad:
                case SearchCategories.Power:
                    // TotalLoad and Power both set Power, and the last such row read wins.
                    equipment.Power = searchRow.Numeric.Value;
                    break;
                case SearchCategories.NumberOfLamps:
                case SearchCategories.NumLamps:
                    // NumberOfLamps and NumLamps keep the raw number without rounding, unlike
                    // SortNo.
                    equipment.NrLamps = searchRow.Numeric.Value;
                    break;
                case SearchCategories.Photometry:
                case SearchCategories.LDC:
                    // Photometry and LDC store a node id reference read from NodeId.Value.
                    equipment.Ldc = searchRow.NodeId.Value;
                    break;
                case SearchCategories.IdLampName:
                case SearchCategories.LampTypeAndNameCut:
                    // The lamp is keyed by the row's node id. If another reader already stored a
                    // lamp under that id, GetOrAdd returns that instance, so lamp identity does
                    // not depend on whether equipment or lamp rows arrive first. A lamp first
                    // created here has only its three collections set; other fields stay at their
                    // defaults.
                    var lamp = lamps.GetOrAdd(searchRow.NodeId.Value, i =>
                    {
                        // This factory runs only when no lamp with that node id is stored yet.
                        // Under concurrent calls it may run more than once, but only one result is
                        // kept.
                        var newLamp = new Lamp
                        {
                            NodeId = i,
                            UsedInArticles = new List<Article>(),
                            UsedInEquipment = new List<Equipment>(),
                            AdditionalInfos = new Dictionary<string, string>(),
                        };

                        return newLamp;
                    });

                    // The article link is checked on the article side and written to both lists
                    // together, mirroring the equipment link above.
                    if(article.Lamps.Contains(lamp) == false)
                    {
                        article.Lamps.Add(lamp);
                        lamp.UsedInArticles.Add(article);
                    }

                    // Each of the two remaining links has its own Contains check, so repeating the
                    // same lamp row for the same equipment adds nothing.
                    if(lamp.UsedInEquipment.Contains(equipment) == false)
                    {
                        lamp.UsedInEquipment.Add(equipment);
                    }
                    
                    if(equipment.Lamps.Contains(lamp) == false)
                    {
                        equipment.Lamps.Add(lamp);
                    }
                    break;
                case SearchCategories.LampCountLampName:
                case SearchCategories.NumLampsAndName:
                    // Stored as the row's combined text; the plain count lives in NrLamps.
                    equipment.NrLampsAndName = searchRow.Value.Value;
                    break;
                case SearchCategories.LampCountLampPower:
                case SearchCategories.NumLampsAndPower:
                    // Pairs the row's Value.Value with its Numeric.Value; a row carrying a text
                    // and 36 yields a tuple whose Item2 is 36.
                    equipment.NrLampsAndPower = new Tuple<string, double>(searchRow.Value.Value, searchRow.Numeric.Value);
                    break;
                case SearchCategories.LampCountLampNameLampPower:
                case SearchCategories.NumLampsAndNameAndPower:
                    // Same text-and-number pair as NrLampsAndPower, for the row that also carries
                    // the lamp name.
                    equipment.NrLampsAndNameAndPower = new Tuple<string, double>(searchRow.Value.Value, searchRow.Numeric.Value);
                    break;
                case SearchCategories.LeoID:
                case SearchCategories.Leo_NodeId:
                    // Unlike ArticleFactory, where LeoID fills Ldc, here LeoID and Leo_NodeId set
                    // the equipment's LeoId from the node id.
                    equipment.LeoId = searchRow.NodeId.Value;
                    break;
                case SearchCategories.UseLampPhotometry:
                case SearchCategories.IsOverride:
                    // True only for a numeric value of exactly 1; any other number gives false.
                    equipment.UseLampPhotometry = searchRow.Numeric.Value == 1;
                    break;
                case SearchCategories.SortNo:
                case SearchCategories.Sortierung:
                    // Convert.ToInt32 rounds halves to even, so 1.5 becomes 2 and 0.5 becomes 0;
                    // out-of-range values throw OverflowException.
                    equipment.SortNo = Convert.ToInt32(searchRow.Numeric.Value);
                    break;
                case SearchCategories.Position:
                case SearchCategories.EquipmentPosition:
                    equipment.Position = searchRow.Value.Value;
                    break;
                case SearchCategories.Flux:     // Unused, see ArticleFactory.ReadArticle
                case SearchCategories.SystemFlux:     // Unused, see ArticleFactory.ReadArticle
                // From here to the default, each category leaves the equipment unchanged, after it
                // has already been created and linked above. Many of these categories are read by
                // ArticleFactory.ReadArticle instead.
                case SearchCategories.LampType_LightSourceName:
                case SearchCategories.ArticleList:
                case SearchCategories.Name:
                case SearchCategories.ArticleNumber:
                case SearchCategories.ElektroPicture:
                case SearchCategories.DescriptionText:
                case SearchCategories.DescriptionId:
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
                case SearchCategories.ApplicationScopeText140:
                // Product type, dimensions, DC lists and similar attributes are stored on the
                // Article by ReadArticle and left untouched on the equipment.
                case SearchCategories.ProductType:
                case SearchCategories.ProductTypeName:
                case SearchCategories.NumLeos:
                case SearchCategories.Length:
                case SearchCategories.Width:
                case SearchCategories.Depth:
                case SearchCategories.InstallationLength:
                case SearchCategories.InstallationWidth:
                case SearchCategories.InstallationDepth:
                case SearchCategories.Weight:
                case SearchCategories.MountingTypeName:
                case SearchCategories.DC_MountingPlace:
                case SearchCategories.DC_MountingType:
                case SearchCategories.DC_Adjustability:
                case SearchCategories.DC_Design:
                case SearchCategories.DC_Protection:
                case SearchCategories.DC_Controlable:
                case SearchCategories.DC_LightDistribution:
                case SearchCategories.Sockets:
                case SearchCategories.LumdistType:
                case SearchCategories.ControlgearIntegrated:
                case SearchCategories.ControlgearType:
                case SearchCategories.PendantLength:
                case SearchCategories.Tiltable:
                case SearchCategories.MaximumTiltAngle:
                case SearchCategories.ArticleStatus:
                case SearchCategories.NominalVoltage:
                case SearchCategories.EnergyLabelBulbMin:
                case SearchCategories.EnergyLabelBulbMax:
                case SearchCategories.EAN:
                case SearchCategories.UpdateGUID:
                case SearchCategories.UserTimeStamp:
                case SearchCategories.LastModificationTimeStamp:
                case SearchCategories.ApplicationScopeTextSince2016:
                case SearchCategories.SystemFlags:
                case SearchCategories.IkRating:
                case SearchCategories.ApplianceClass:
                case SearchCategories.LuksStripDimA:
                case SearchCategories.LuksStripDimB:
                case SearchCategories.LuksStripDimC:
                case SearchCategories.LOR:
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
                case SearchCategories.OldArticleNumbers:
                case SearchCategories.LampTypeAndNameImplemented:
                case SearchCategories.LampTypeAndName:
                case SearchCategories.KG_Article_Number:
                case SearchCategories.Article_Relations_Attritube:
                case SearchCategories.Suggestion_Attribute:
                case SearchCategories.Simulation_Data_Valid:
                case SearchCategories.Subview:
                // The explicit default makes every category not named above a no-op as well, so
                // the long list changes nothing at run time.
                default:
                    break;
            }
        }
    }
}
