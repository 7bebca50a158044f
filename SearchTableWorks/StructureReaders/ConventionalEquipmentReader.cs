/*
 * Turns one equipment of an article into SearchTableEntry rows for a requested search category,
 * appended to the caller's list once per language or once per lamp and language. AddEntries
 * dispatches on the category; categories without a case leave the list untouched and return false.
 * Lamp-based categories look lamps up through SearchTableManager.GetEquipmentLamps, while the
 * photometry and lamp id categories walk the article's data items and skip entries the list
 * already contains. Several Add methods are virtual so AbsolutePhotometryEquipmentReader can
 * change how power and lamp names are written.
 */
namespace SearchTableWorks.StructureReaders
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using SearchTableWorksEnums;
    using Structure;
    using StructureEnums;

    public class ConventionalEquipmentReader : IEquipmentReader
    {
        #region IEquipmentReader Members

        public bool AddEntries(ProductParts productPart, SearchCategories searchCategory,
            IEnumerable<int> langIds, ref List<SearchTableEntry> entries, Structure.Article art,
            Structure.Equipment equipment, Structure.DBA structDba)
        {
            // Stays true for every handled category even when nothing is added, for example for
            // equipment without lamps; only the default case sets it to false.
            bool ok = true; // okay
            
            int articleId = art.ID;

            switch (searchCategory)
            {
                #region __ equipment __

                case SearchCategories.Name:
                    AddName(productPart, searchCategory, langIds, entries, art, equipment, structDba, articleId);
                    break;
                case SearchCategories.NumberOfLamps:
                    AddNumberOfLamps(productPart, searchCategory, langIds, entries, equipment, articleId);
                    break;
                case SearchCategories.TotalLoad:
                    AddPower(productPart, searchCategory, langIds, entries, equipment, articleId, structDba);
                    break;


                case SearchCategories.Photometry:
                    AddPhotometry(productPart, searchCategory, langIds, entries, art, articleId);
                    break;

                case SearchCategories.SortNo:
                    AddSortNo(productPart, searchCategory, langIds, entries, equipment, articleId);
                    break;

                #endregion

                #region __ lamp __

                case SearchCategories.LampCountLampName:
                    AddLampCountLampName(productPart, searchCategory, langIds, entries, equipment, 
                                            structDba, articleId);
                    break;

                case SearchCategories.LampCountLampPower:
                    AddLampCountLampPower(productPart, searchCategory, langIds, entries, equipment,
                                            structDba, articleId);
                    break;

                case SearchCategories.LampCountLampNameLampPower:
                    AddLampCountLampNameLampPower(productPart, searchCategory, langIds, entries, equipment,
                                            structDba, articleId);
                    break;


                case SearchCategories.IdLampName:
                    AddLampId(productPart, searchCategory, langIds, entries, art, articleId);
                    break;

                case SearchCategories.LeoId:
                    AddLeoId(productPart, searchCategory, langIds, entries, equipment, art, structDba, articleId);
                    break;

                case SearchCategories.UseLampPhotometry:
                    AddUseLampPhotometry(productPart, searchCategory, langIds, entries, equipment, articleId);
                    break;

                case SearchCategories.Position:
                    AddPosition(productPart, searchCategory, langIds, entries, equipment, articleId);
                    break;

                #endregion

                // Categories not listed here are reported as unhandled through the false return,
                // with no entries added.
                default:
                    ok = false;
                    break;
            }
            return ok;
        }

        private void AddPosition(ProductParts productPart, SearchCategories searchCategory,
                                 IEnumerable<int> langIds, List<SearchTableEntry> entries,
            Equipment equipment, int articleId)
        {
            // The position text is not translated; every language gets the same string.
            string equipmentPosition = equipment.Position;
            foreach(int lang in langIds)
            {
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, equipmentPosition, equipment.ID));
            }
        }

        private void AddUseLampPhotometry(ProductParts productPart, SearchCategories searchCategory,
                                          IEnumerable<int> langIds, List<SearchTableEntry> entries, Equipment equipment,
                                          int articleId)
        {
            var lampOverridesPhotometry = equipment.LampCanOverridePhotometry;
            // The flag is stored as a number, 1.0 when the lamp may override photometry and 0.0
            // otherwise.
            var lampOverridePhotometryDouble = Convert.ToDouble(lampOverridesPhotometry ? 1 : 0);

            foreach (int lang in langIds)
            {
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, lampOverridePhotometryDouble, equipment.ID));
            }
        }

        private void AddSortNo(ProductParts productPart, SearchCategories searchCategory,
                               IEnumerable<int> langIds, List<SearchTableEntry> entries, Equipment equipment,
                               int articleId)
        {
            // Stored as a numeric value so sort numbers compare as numbers, the same for every
            // language.
            var sortNo = Convert.ToDouble(equipment.SortNo);
            foreach (int lang in langIds)
            {
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, sortNo, equipment.ID));
            }
        }

        private void AddLeoId(ProductParts productPart, SearchCategories searchCategory, IEnumerable<int> langIds, 
                                List<SearchTableEntry> entries, Equipment equipment, Structure.Article article, 
                                Structure.DBA structDba, int articleId)
        {
            // need to get the id of the top-level node
            int equipmentNodeId = equipment.ID;
            // GetParentNodes is called with the equipment id and the first node it yields is
            // taken; First throws InvalidOperationException if there is none, so no entries are
            // added then.
            int equipmentFirstParentYeildedByQuery = structDba.GetParentNodes(equipmentNodeId, false).First().Id;
            // Looks for an ancestor of that parent of node type Class; FirstOrDefault gives null
            // when there is none.
            var firstParentNodeType15 = structDba.GetParentNodes(equipmentFirstParentYeildedByQuery, NodeTypes.Class, false).FirstOrDefault();
            int topLevelNodeId;
            // if catalog product: get the id of parent-articles parent-article!
            // else: get the id of the top-level node
            if (firstParentNodeType15 != null)
            {
                // With a Class ancestor C the stored id is C's first parent; otherwise it is the
                // parent of the equipment's parent.
                topLevelNodeId = structDba.GetParentNodes(firstParentNodeType15.Id, false).First().Id;
            }
            else
            {
                topLevelNodeId = structDba.GetParentNodes(equipmentFirstParentYeildedByQuery, false).First().Id;
            }

            foreach (var lang in langIds)
            {
                // The node id is written for every language, with the equipment id as the entry
                // id.
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, 
                    topLevelNodeId, equipment.ID));
            }
        }
        #region __ lamp stuff __

        /// <summary>
        /// Reads the data items of the whole article, not just this equipment; if
        /// ULDEngine.GetDataItems throws, the list is empty and the category silently adds nothing.
        /// </summary>
        protected virtual void AddLampId(ProductParts productPart, SearchCategories searchCategory,
                                         IEnumerable<int> langIds, List<SearchTableEntry> entries, Structure.Article art,
                                         int articleId)
        {
            List<Structure.DataItem> dataItems;
            try
            {
                dataItems = ULDEngine.GetDataItems(art);
            }
            catch (Exception)
            {
                dataItems = new List<Structure.DataItem>();
            }

            foreach (Structure.DataItem dataItem in dataItems)
            {
                foreach (Structure.LEO leo in dataItem.LEOList)
                {
                    // Optional lamp datas are collected before the main LampData, and either may
                    // be missing.
                    var lampDatas = new List<Structure.LampData>();
                    if (leo.LampDataOptionals != null)
                    {
                        foreach (var lampDataOptional in leo.LampDataOptionals)
                        {
                            lampDatas.Add(lampDataOptional);
                        }
                    }
                    if (leo.LampData != null)
                    {
                        lampDatas.Add(leo.LampData);
                    }
                    foreach (var lampData in lampDatas)
                    {
                        foreach (int lang in langIds)
                        {
                            var searchTableEntry = new SearchTableEntry(articleId, lang, productPart,
                                                                        searchCategory, lampData.Lamp.ID, lampData.Equip.ID);

                            // List.Contains uses SearchTableEntry's Equals and scans the whole
                            // list, so a lamp reached through several LEOs or data items is
                            // skipped once already added, at a cost that grows with the list.
                            if (!entries.Contains(searchTableEntry))
                            {
                                entries.Add(searchTableEntry);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the photometry file node id of each lamp's equipment, but only where both the light
        /// emitting surface and that equipment allow the lamp to override photometry and a
        /// photometry file exists; repeats are skipped as in AddLampId.
        /// </summary>
        protected virtual void AddPhotometry(ProductParts productPart, SearchCategories searchCategory,
                                         IEnumerable<int> langIds, List<SearchTableEntry> entries, Structure.Article art,
                                         int articleId)
        {
            List<Structure.DataItem> dataItems;
            try
            {
                dataItems = ULDEngine.GetDataItems(art);
            }
            catch (Exception)
            {
                dataItems = new List<Structure.DataItem>();
            }

            foreach (Structure.DataItem dataItem in dataItems)
            {
                foreach (Structure.LEO leo in dataItem.LEOList)
                {
                    if (leo.LightEmittingSurface.LampCanOverridePhotometry)
                    {
                        var lampDatas = new List<Structure.LampData>();
                        if (leo.LampDataOptionals != null)
                        {
                            foreach (var lampDataOptional in leo.LampDataOptionals)
                            {
                                lampDatas.Add(lampDataOptional);
                            }
                        }
                        if (leo.LampData != null)
                        {
                            lampDatas.Add(leo.LampData);
                        }
                        foreach (var lampData in lampDatas)
                        {
                            if (lampData.Equip != null && lampData.Equip.LampCanOverridePhotometry &&
                                lampData.Equip.PhotometryFile != null)
                            {
                                int photometryNodeId = lampData.Equip.PhotometryFile.ID;
                                foreach (int lang in langIds)
                                {
                                    var searchTableEntry = new SearchTableEntry(articleId, lang, productPart,
                                                                        searchCategory, photometryNodeId, lampData.Equip.ID);

                                    if (!entries.Contains(searchTableEntry))
                                    {
                                        entries.Add(searchTableEntry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        protected virtual void AddLampCountLampNameLampPower(ProductParts productPart, SearchCategories searchCategory,
            IEnumerable<int> langIds, List<SearchTableEntry> entries, Structure.Equipment equipment, 
            Structure.DBA structDba, int articleId)
        {
            foreach (int lang in langIds)
            {
                // Language 0 formats with the current culture; any other value is taken as an
                // LCID, and new CultureInfo throws CultureNotFoundException for an unknown one.
                CultureInfo cultureInfo = CultureInfo.CurrentCulture;
                if (lang != 0)
                {
                    cultureInfo = new CultureInfo(lang);
                }
                // Lamps are fetched again for each language, so the name comes in that language.
                IList<Structure.LampGeometry> equipmentGeometries = GetEquipmentLamps(equipment.ID, lang, structDba);

                foreach (Structure.LampGeometry lampGeometry in equipmentGeometries)
                {
                    // Example: 2 lamps named "T5" of 13.555 W give text "2 x T5 13.56W" (or
                    // "13,56" in a comma-decimal culture) and numeric value 27.12, the rounded
                    // power times the lamp count.
                    entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, equipment.NoLamps + " x " +
                        lampGeometry.GetName(lang) + " " + Math.Round(lampGeometry.LampData.Power, 2).ToString(cultureInfo) + "W",
                        Math.Round(lampGeometry.LampData.Power, 2) * equipment.NoLamps, null, equipment.ID));
                }
            }
        }

        /// <summary>
        /// Like the name-and-power version but without the lamp name and with a space before W: 2
        /// lamps of 28 W give "2 x 28 W" and numeric 56; being private and static, derived readers
        /// cannot replace it.
        /// </summary>
        private static void AddLampCountLampPower(ProductParts productPart, SearchCategories searchCategory,
                                                  IEnumerable<int> langIds, List<SearchTableEntry> entries,
                                                  Structure.Equipment equipment, Structure.DBA structDba, int articleId)
        {
            foreach (int lang in langIds)
            {
                CultureInfo cultureInfo = CultureInfo.CurrentCulture;
                if (lang != 0)
                {
                    cultureInfo = new CultureInfo(lang);
                }
                IList<Structure.LampGeometry> equipmentGeometries = GetEquipmentLamps(equipment.ID, lang, structDba);

                foreach (Structure.LampGeometry lampGeometry in equipmentGeometries)
                {
                    entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, equipment.NoLamps + " x " +
                                                                                                   Math.Round(
                                                                                                       lampGeometry.
                                                                                                           LampData.Power,
                                                                                                       2).ToString(
                                                                                                           cultureInfo) +
                                                                                                   " W",
                                                                                                   Math.Round(
                                                                                                       lampGeometry.
                                                                                                           LampData.Power,
                                                                                                       2) *
                                                                                                   equipment.NoLamps, null,
                                                                                                   ((Structure.Equipment)
                                                                                                    equipment).ID));
                }
            }
        }

        /// <summary>
        /// Writes "count x name", e.g. "2 x T5", with no numeric value; the absolute photometry
        /// reader replaces it with the plain lamp name.
        /// </summary>
        protected virtual void AddLampCountLampName(ProductParts productPart, SearchCategories searchCategory,
                                                IEnumerable<int> langIds, List<SearchTableEntry> entries,
                                                Structure.Equipment equipment, Structure.DBA structDba, int articleId)
        {
            foreach (int lang in langIds)
            {
                IList<Structure.LampGeometry> equipmentGeometries = GetEquipmentLamps(equipment.ID, lang, structDba);

                foreach (Structure.LampGeometry lampGeometry in equipmentGeometries)
                {
                    entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory,
                                                     equipment.NoLamps + " x " + lampGeometry.GetName(lang),
                                                     ((Structure.Equipment) equipment).ID));
                }
            }
        }

        /// <summary>
        /// The name entries are the names of the equipment's lamps, one per lamp and language, not
        /// a name of the equipment itself.
        /// </summary>
        protected virtual void AddName(ProductParts productPart, SearchCategories searchCategory,
                                       IEnumerable<int> langIds, List<SearchTableEntry> entries, Structure.Article art,
                                       Structure.Equipment equipment, Structure.DBA structDba, int articleId)
        {
            foreach (int lang in langIds)
            {
                {
                    IList<Structure.LampGeometry> equipmentGeometries = GetEquipmentLamps(equipment.ID, lang, structDba);

                    foreach (Structure.LampGeometry lampGeometry in equipmentGeometries)
                    {
                        entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, lampGeometry.GetName(lang),
                                                         ((Structure.Equipment) equipment).ID));
                    }
                }
            }
        }

        protected virtual void AddNumberOfLamps(ProductParts productPart, SearchCategories searchCategory,
                                              IEnumerable<int> langIds, List<SearchTableEntry> entries,
                                              Structure.Equipment equipment, int articleId)
        {
            // The lamp count is stored numerically, identical for every language.
            foreach (int lang in langIds)
            {
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory,
                                                 (double)equipment.NoLamps, equipment.ID));
            }
        }

        protected virtual void AddPower(ProductParts productPart, SearchCategories searchCategory, 
                                        IEnumerable<int> langIds, List<SearchTableEntry> entries, 
                                        Structure.Equipment equipment, int articleId, Structure.DBA structDba)
        {
            foreach (int lang in langIds)
            {
                // Math.Round defaults to rounding half to even, so 2.125 becomes 2.12 and 35.456
                // becomes 35.46.
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory,
                                                 Math.Round(equipment.TotalLoad, 2),
                                                 ((Structure.Equipment) equipment).ID));
            }
        }

        


        /// <summary>
        /// Protected and static so derived readers such as AbsolutePhotometryEquipmentReader reach
        /// the manager's lamp lookup through this class.
        /// </summary>
        protected static IList<Structure.LampGeometry> GetEquipmentLamps(
            int equipmentId, int langId, Structure.DBA dba)
        {
            return SearchTableManager.GetEquipmentLamps(equipmentId, langId, dba);
        }

        #endregion

        #endregion
    }
}
