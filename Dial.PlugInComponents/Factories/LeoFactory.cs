/*
 * Builds Leo entries from search rows, one per parent id, and attaches each to the article once.
 * The leo does not record which articles use it. Only three categories set fields and all other
 * rows are ignored.
 */
using System.Collections.Concurrent;
using Dial.Catalogues.SearchTableRx;
using Dial.PlugInComponents.Model;
using SearchTableWorksEnums;

namespace Dial.PlugInComponents.Factories
{
    public class LeoFactory
    {
        public static void ReadLeo(ConcurrentDictionary<int, Leo> leos, Article article, SearchRow searchRow)
        {
            var leo = leos.GetOrAdd(searchRow.ParentId, i => new Leo
                                                                    {
                                                                        NodeId = i,
                                                                    });

            if (!article.Leos.Contains(leo))
            {
                article.Leos.Add(leo);
            }

            switch (searchRow.Category)
            {
                case SearchCategories.DC_Lamp_number:
                    leo.Ldc = searchRow.NodeId.Value;
                    break;
                case SearchCategories.Lamp_Sockets:
                    leo.Socket = searchRow.GetStringValue();
                    break;
                case SearchCategories.UseLuminaireOrEquipmentPhotometry:
                    // Only a numeric value of exactly 1 gives true; 0, 2 or any other value gives
                    // false.
                    leo.UseLampOrEquipmentPhotometry = searchRow.Numeric.Value == 1;
                    break;
            }
        }
    }
}
