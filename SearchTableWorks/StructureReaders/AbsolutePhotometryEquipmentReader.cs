/*
 * Specializes the conventional equipment reader for equipment whose single lamp carries absolute
 * photometry. Power comes from the equipment's total load, and the lamp name categories use that
 * one lamp's name without the lamp count prefix the base class writes. GetAbsoluteDummyLamp checks
 * the equipment before any entry is written, so equipment that does not fit throws instead of
 * adding rows for that category.
 */
namespace SearchTableWorks.StructureReaders
{
    using System;
    using System.Collections.Generic;
    using SearchTableWorksEnums;
    using Structure;
    public class AbsolutePhotometryEquipmentReader : ConventionalEquipmentReader
    {
        #region __ overrides __
        protected override void AddPower(ProductParts productPart, SearchCategories searchCategory,
                                         IEnumerable<int> langIds, List<SearchTableEntry> entries, Equipment equipment,
                                         int articleId, DBA structDba)
        {
            foreach (int lang in langIds)
            {
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, Math.Round(equipment.TotalLoad, 2),
                    equipment.ID));
            }
        }

        protected override void AddLampCountLampName(ProductParts productPart, SearchCategories searchCategory, IEnumerable<int> langIds, List<SearchTableEntry> entries, Equipment equipment, DBA structDba, int articleId)
        {
            // The lamp is looked up once with language 0; only its name is fetched per language.
            LampGeometry lampGeometry = GetAbsoluteDummyLamp(equipment, structDba);
            foreach (int lang in langIds)
            {
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, lampGeometry.GetName(lang), equipment.ID));
            }
        }

        protected override void AddLampCountLampNameLampPower(ProductParts productPart, SearchCategories searchCategory,
                                                              IEnumerable<int> langIds, List<SearchTableEntry> entries,
                                                              Equipment equipment, DBA structDba, int articleId)
        {
            LampGeometry lampGeometry = GetAbsoluteDummyLamp(equipment, structDba);
            string name;
            foreach (int lang in langIds)
            {
                // Example: lamp name "X" and TotalLoad 35.456 give "X 35.46W"; string.Format uses
                // the current culture here, not the culture of lang as the base class does, so a
                // comma-decimal current culture writes "X 35,46W".
                name = string.Format("{0} {1}W", lampGeometry.GetName(lang), Math.Round(equipment.TotalLoad, 2));
                entries.Add(new SearchTableEntry(articleId, lang, productPart, searchCategory, name, equipment.ID));
            }
        }

        #endregion

        #region __ helper methods ___

        /// <summary>
        /// Throws a plain Exception unless the equipment has exactly one lamp and that lamp's
        /// LampData is marked as absolute photometry; since the callers run this before their
        /// language loop, the exception leaves AddEntries with no entries added for the category.
        /// </summary>
        private LampGeometry GetAbsoluteDummyLamp(Equipment equipment, DBA dba)
        {
            IList<LampGeometry> lamps = GetEquipmentLamps(equipment.ID, 0, dba);

            if (lamps.Count != 1)
            {
                throw new Exception("Invalid lamp count in absolute photometry equipment.");
            }

            LampGeometry lampGeometry = lamps[0];
            if (!lampGeometry.LampData.IsAbsolutePhotometry)
            {
                throw new Exception("Absolute photometry equipment contains no suitable lamp.");
            }
            return lampGeometry;
        }
        #endregion
    }
}
