/*
 * Collects search rows into group elements shared across a catalogue, keyed first by the row's
 * product part and then by its parent id. Each call finds or creates the catalogue-wide group and
 * element, puts that same element instance into the article's own group map, and records the
 * article as a user of the element. It then copies the row's single value into the element
 * according to its category. Rows for one element can arrive in any order; scalar fields keep the
 * last value written, while additional infos keep the first value per key.
 */
using System.Collections.Concurrent;
using Dial.Catalogues.SearchTableRx;
using Dial.PlugInComponents.Model;
using Dial.Infrastructure.Logging;
using SearchTableWorksEnums;

namespace Dial.PlugInComponents.Factories
{
    public static class GroupFactory
    {
        /// <summary>
        /// Called once per search row. Repeated rows for the same product part and parent id update
        /// one shared element rather than creating new ones.
        /// </summary>
        public static void ReadGroupElement(ConcurrentDictionary<string, Group> groups, BaseArticle article, SearchRow searchRow)
        {
            // The group key is the text form of ProductPart, so the catalogue map and the article
            // map use identical keys.
            var gt = searchRow.ProductPart.ToString();
            var group = groups.GetOrAdd(gt, _ => new Group {Elements = new ConcurrentDictionary<int, GroupElement>()});
            // A new element starts with NodeId equal to ParentId and empty usage and info
            // collections.
            var ge = group.Elements.GetOrAdd(searchRow.ParentId, _ => new GroupElement {NodeId = searchRow.ParentId, UsedInArticles = new System.Collections.Generic.List<BaseArticle>(), AdditionalInfos = new System.Collections.Generic.Dictionary<string, string>()});
            // The article gets its own Group object, separate from the catalogue-wide one, but the
            // next line stores the shared element in it. Changes made by the switch below are
            // therefore seen through both maps.
            var gr = article.Groups.GetOrAdd(gt, _ => new Group { Elements = new ConcurrentDictionary<int, GroupElement>() });
            // If the article's group already holds an element under this parent id, that element
            // is kept and this one is not stored.
            gr.Elements.GetOrAdd(searchRow.ParentId, _ => ge);
            // The same article can supply many rows for one element; this check adds it to
            // UsedInArticles only once.
            if (!ge.UsedInArticles.Contains(article))
            {
                ge.UsedInArticles.Add(article);
            }
            
            // Each row sets one property. A category not listed here still links the element and
            // article above but changes no field.
            switch (searchRow.Category)
            {
                case SearchCategories.ShortDescription:
                    ge.Name = searchRow.GetStringValue();
                    break;
                case SearchCategories.LongText:
                    ge.DescriptionText = searchRow.GetStringValue();
                    break;
                case SearchCategories.ArticleId:
                    // NodeId is overwritten here, but the element stays stored under ParentId in
                    // both dictionaries.
                    ge.NodeId = searchRow.NodeId.Value;
                    break;
                case SearchCategories.ProductPhotoNr:
                    ge.Picture = searchRow.NodeId.Value;
                    break;
                case SearchCategories.TechnicalDrawingNr:
                    ge.Picture2 = searchRow.NodeId.Value;
                    break;
                case SearchCategories.LongtextTextblockNr:
                    ge.DescriptionId = searchRow.NodeId.Value;
                    break;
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
                case SearchCategories.Lamp_Ra8:
                case SearchCategories.Lamp_R9:
                case SearchCategories.Lamp_Short_Description:
                case SearchCategories.Lamp_Power_without_ballast:
                case SearchCategories.Lamp_ICP:
                case SearchCategories.Lamp_ILCOS:
                case SearchCategories.Lamp_Rated_Average_Life_Time:
                case SearchCategories.MSDS_Document:
                case SearchCategories.Lamp_Ballast_factor:
                case SearchCategories.Ballast_Rated_Sys_Pow:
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
                    // The key is the enum member's name. Only the first value for a name is kept
                    // and later rows with the same category are ignored.
                    if (!ge.AdditionalInfos.ContainsKey(searchRow.Category.ToString())) ge.AdditionalInfos.Add(searchRow.Category.ToString(), searchRow.GetStringValue());
                    break;
                case SearchCategories.AdditionalArticleAttribute:
                    // Keyed by the row's CategoryString instead of the enum name, so attributes
                    // sharing this one category are kept apart when their strings differ.
                    if (!ge.AdditionalInfos.ContainsKey(searchRow.CategoryString)) ge.AdditionalInfos.Add(searchRow.CategoryString, searchRow.GetStringValue());
                    break;
                case SearchCategories.LineNumberOfFamilyMember:
                    // If Numeric holds a floating-point or decimal value, Convert.ToInt32 rounds
                    // to the nearest integer with halves going to even (2.5 gives 2, 3.5 gives 4)
                    // rather than truncating.
                    ge.SortNo = System.Convert.ToInt32(searchRow.Numeric.Value);
                    break;
            }
        }
    }
}
