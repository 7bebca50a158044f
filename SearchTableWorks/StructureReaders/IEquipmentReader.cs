/*
 * Contract for readers that append search table entries for one equipment and category, returning
 * false when the category is not handled.
 */
namespace SearchTableWorks.StructureReaders
{
    using System.Collections.Generic;
    using SearchTableWorksEnums;
    using Structure;

    public interface IEquipmentReader
    {
        bool AddEntries(ProductParts productPart, SearchCategories searchCategory,
                        IEnumerable<int> langIds, ref List<SearchTableEntry> entries,
                        Structure.Article art, Equipment equipment, Structure.DBA structDba);
    }
}
