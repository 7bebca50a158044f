/*
 * Builds lamp objects from search rows and keeps one shared Lamp per id in a concurrent
 * dictionary. Lamps can be fetched or created by id alone, filled from a row without linking, or
 * found by the row's parent id and linked both ways to an article before being filled. All filling
 * goes through one category switch. Scalar properties take the last row's value, while additional
 * infos keep the first value per key. Most properties accept either of two category names, so rows
 * from both naming schemes end up in the same fields.
 */
using System.Collections.Concurrent;
using Dial.Catalogues.SearchTableRx;
using Dial.PlugInComponents.Model;
using SearchTableWorksEnums;

namespace Dial.PlugInComponents.Factories
{
    public static class LampFactory
    {
        /// <summary>
        /// Returns the lamp stored under this id, or stores and returns a new one. A new lamp has
        /// the id as NodeId and empty article, equipment, info and group collections, so callers
        /// can add to them without null checks.
        /// </summary>
        public static Lamp GetOrCreateLamp(ConcurrentDictionary<int, Lamp> lamps, int id)
        {
            return lamps.GetOrAdd(id, i => new Lamp
            {
                NodeId = i,
                UsedInArticles = new System.Collections.Generic.List<Article>(),
                UsedInEquipment = new System.Collections.Generic.List<Equipment>(), 
                AdditionalInfos = new System.Collections.Generic.Dictionary<string, string>(),
                Groups = new ConcurrentDictionary<string, Group>()
            });
        }

        /// <summary>
        /// Copies one row into a lamp the caller already holds. It does not touch any dictionary
        /// and does not link the lamp to an article.
        /// </summary>
        public static void ReadLamps(Lamp lamp, SearchRow searchRow)
        {
            ReadValue(searchRow, lamp);
        }

        /// <summary>
        /// Finds or creates the lamp named by the row's parent id, links it to the article, then
        /// applies the row. Calling it again with the same row adds no second link.
        /// </summary>
        public static void ReadLamps(ConcurrentDictionary<int, Lamp> lamps, Article article, SearchRow searchRow)
        {
            // This initializer matches the one in GetOrCreateLamp, so a lamp looks the same
            // whichever path created it.
            var lamp = lamps.GetOrAdd(searchRow.ParentId, i => new Lamp
                                                                       {
                                                                           NodeId = i,
                                                                           UsedInArticles = new System.Collections.Generic.List<Article>(),
                                                                           UsedInEquipment = new System.Collections.Generic.List<Equipment>(), 
                                                                           AdditionalInfos = new System.Collections.Generic.Dictionary<string, string>(),
                                                                           Groups = new ConcurrentDictionary<string, Group>(),
                                                                       });

            // One check guards both links. An article's Lamps list and a lamp's UsedInArticles
            // list therefore gain each other at most once through this method.
            if (!article.Lamps.Contains(lamp))
            {
                article.Lamps.Add(lamp);
                lamp.UsedInArticles.Add(article);
            }
            
            ReadValue(searchRow, lamp);
       }

        private static void ReadValue(SearchRow searchRow, Lamp lamp)
        {
            // Each category writes one property, and a later row of the same category overwrites
            // an earlier one. Categories not listed are ignored, leaving the lamp unchanged apart
            // from any article link made by the caller.
            switch (searchRow.Category)
            {
                case SearchCategories.InputPower:
                case SearchCategories.Lamp_Power:
                    lamp.Power = searchRow.Numeric.Value;
                    break;
                case SearchCategories.DC_Lamp_number:
                    lamp.Ldc = searchRow.NodeId.Value;
                    break;
                case SearchCategories.Connected_load__only_lamp__:
                    lamp.DCLampType = searchRow.Value.Value;
                    break;
                case SearchCategories.Name:
                case SearchCategories.ShortDescription:
                    lamp.Name = searchRow.Value.Value;
                    break;
                case SearchCategories.Number:
                case SearchCategories.ArticleNr:
                    lamp.Number = searchRow.Value.Value;
                    break;
                case SearchCategories.Description:
                case SearchCategories.LongText:
                    lamp.DescriptionText = searchRow.Value.Value;
                    break;
                case SearchCategories.LongtextTextblockNr:
                    lamp.DescriptionId = searchRow.NodeId.Value;
                    break;
                case SearchCategories.Flux:
                case SearchCategories.Lamp_Luminous_Flux:
                    lamp.Flux = searchRow.Numeric.Value;
                    break;
                case SearchCategories.ILCOSCode:
                case SearchCategories.Lamp_ILCOS_Code:
                    lamp.ILCOS = searchRow.Value.Value;
                    break;
                case SearchCategories.ZVEIArtikelnummer:
                case SearchCategories.Lamp_Product_number:
                    // Unlike the other text fields here, which read Value.Value, Zvei is read
                    // through GetStringValue.
                    lamp.Zvei = searchRow.GetStringValue();
                    break;
                case SearchCategories.CompanyName:
                case SearchCategories.Lamp_Manufacturer:
                    lamp.Manufacturer = searchRow.Value.Value;
                    break;
                case SearchCategories.Efficacy:
                case SearchCategories.Lamp_Efficacy:
                    lamp.Efficacy = searchRow.Numeric.Value;
                    break;
                case SearchCategories.MainsConnectorType:
                // Lamp_Sockets sets Socket, while the separate member LampSockets falls into the
                // additional-info list further down.
                case SearchCategories.Lamp_Sockets:
                    lamp.Socket = searchRow.Value.Value;
                    break;
                case SearchCategories.Color:
                case SearchCategories.Lamp_Color:
                    lamp.Color = searchRow.Value.Value;
                    break;
                case SearchCategories.ColorTemperature:
                // Lamp_Color_Temperature sets ColorTemperature. The similarly named
                // Lamp_Colour_Temperature is a different member and is stored in AdditionalInfos
                // instead.
                case SearchCategories.Lamp_Color_Temperature:
                    lamp.ColorTemperature = searchRow.Value.Value;
                    break;
                case SearchCategories.CRI:
                case SearchCategories.Lamp_Colour_Index:
                    lamp.ColorIndex = searchRow.NodeId.Value;
                    break;
                case SearchCategories.Lamp_HalfSpreadDiv:
                    lamp.HalfSpreadDivergence = searchRow.Numeric.Value;
                    break;
                case SearchCategories.UtilityFrequency:
                case SearchCategories.Lamp_Utility_frequency:
                    lamp.UtilityFrequency = searchRow.Value.Value;
                    break;
                case SearchCategories.IntegratedBallast:
                case SearchCategories.Lamp_CgIntegrated:
                    lamp.IntegratedBallast = searchRow.NodeId.Value;
                    break;
                case SearchCategories.ExternalBallast:
                case SearchCategories.Lamp_CgRequired:
                    lamp.RequiredBallast = searchRow.NodeId.Value; 
                    break;
                case SearchCategories.LampPicture:
                case SearchCategories.Lamp_Photo_Number:
                    lamp.ProductPictureID = searchRow.NodeId.Value;
                    break;
                case SearchCategories.Width:
                case SearchCategories.Lamp_Width:
                    lamp.Width = searchRow.Numeric.Value;
                    break;
                case SearchCategories.Height:
                case SearchCategories.Lamp_Height:
                    lamp.Height = searchRow.Numeric.Value;
                    break;
                case SearchCategories.Length:
                case SearchCategories.Lamp_LengthBuid:
                    lamp.Length = searchRow.Numeric.Value;
                    break;
                case SearchCategories.LampLifetimeH:
                case SearchCategories.Lamp_LifeTime:
                    lamp.LifeTime = searchRow.Numeric.Value;
                    break;
                case SearchCategories.LampVoltage:
                case SearchCategories.Lamp_Voltage:
                    lamp.Voltage = searchRow.Numeric.Value;
                    break;
                // These categories become key/value entries instead of properties. The list is
                // shorter than the matching list for group elements: for example Lamp_Ra8,
                // Lamp_R9, Lamp_ICP and MSDS_Document are not listed here, so those rows leave a
                // lamp unchanged.
                case SearchCategories.GeneralArticleData:
                case SearchCategories.MaterialProperties:
                case SearchCategories.Security:
                case SearchCategories.PackagingData:
                case SearchCategories.Scope_of_delivery:
                case SearchCategories.Accessories:
                case SearchCategories.Specification_FM:
                case SearchCategories.Specification_OM:
                case SearchCategories.Specification_PM:
                case SearchCategories.Specification_PRM:
                case SearchCategories.Procurement:
                case SearchCategories.Equipment_desigation:
                case SearchCategories.Model:
                case SearchCategories.Warranty:
                case SearchCategories.Appearance_OprF_Template:
                case SearchCategories.Photo_Colour_Footprint:
                case SearchCategories.Add_Article_Attribute:
                case SearchCategories.Cable_Construction:
                case SearchCategories.Service_life_duration:
                case SearchCategories.Storage_Temperatures:
                case SearchCategories.Cover_volume:
                case SearchCategories.Fix_Scope_of_Delivery_Scopes:
                case SearchCategories.Storage_Life_Time_Starts:
                case SearchCategories.Carriers_Bulkheads_IP:
                case SearchCategories.Aditional_Information:
                case SearchCategories.Lamp1:
                case SearchCategories.Lamp2:
                case SearchCategories.Control_Gear:
                case SearchCategories.Ballast:
                case SearchCategories.Switching_Frequency:
                case SearchCategories.Led_Control_Gear:
                case SearchCategories.Multilamp_Led_Control_Gear:
                case SearchCategories.Safety_and_Technical_Documentation:
                case SearchCategories.Wavelength:
                case SearchCategories.Safety_Class:
                case SearchCategories.LampSockets:
                case SearchCategories.Lamp_Triple_light_output_ratio_LOR_:
                case SearchCategories.Lamp_Colour_Appearance:
                case SearchCategories.Lamp_Colour_Temperature:
                case SearchCategories.Lamp_Colour_Rendering_Index:
                case SearchCategories.Ballast_Max_Heat_Setting:
                case SearchCategories.Ballast_Switch_Off_Time:
                case SearchCategories.Ballast_Hot_Spot_Trmperature:
                case SearchCategories.LED_Control_Gear_Leading_Current_Devices:
                case SearchCategories.LED_Control_Gear_Voltage_Converter_Devices:
                case SearchCategories.LED_Control_Gear_Current_Converter_Devices:
                case SearchCategories.LED_Features:
                case SearchCategories.Multi_Lamp_LED_Features:
                case SearchCategories.LampPictureFront:
                case SearchCategories.LampPictureSide:
                    // The key is the category's enum name. If a name is already present, the new
                    // value is ignored and the first one is kept.
                    if (!lamp.AdditionalInfos.ContainsKey(searchRow.Category.ToString())) lamp.AdditionalInfos.Add(searchRow.Category.ToString(), searchRow.GetStringValue());
                    break;
                case SearchCategories.MainNumber:
                case SearchCategories.OrderNrGroup:
                    lamp.EanGtin = searchRow.GetStringValue();
                    break;
                case SearchCategories.LuminaireAbsolutePhotometry:
                case SearchCategories.IsAbsolutePhotometry:
                    // Any positive number counts as true (1 or 2 gives true, 0 or a negative gives
                    // false). This differs from the leo photometry flag, which needs exactly 1.
                    lamp.IsAbsolutePhotometry = searchRow.Numeric.Value > 0;
                    break;
                case SearchCategories.Revisiondate:
                    lamp.UserTimeStamp = searchRow.Value.Value;
                    break;
                case SearchCategories.AdditionalArticleAttribute:
                    // Custom attributes are keyed by the row's own CategoryString, and again only
                    // the first value for a key is kept.
                    if (!lamp.AdditionalInfos.ContainsKey(searchRow.CategoryString)) lamp.AdditionalInfos.Add(searchRow.CategoryString, searchRow.GetStringValue());
                    break;
                case SearchCategories.ModificationDate:
                    lamp.LastModifiedTimeStamp = searchRow.Value.Value;
                    break;
            }
        }
    }
}
