/*
 * Builds Region entries keyed by the row's parent id and links region and article both ways, once
 * per pair. A region's only field set from a row is its name.
 */
using System.Collections.Concurrent;
using Dial.Catalogues.SearchTableRx;
using Dial.PlugInComponents.Model;
using SearchTableWorksEnums;

namespace Dial.PlugInComponents.Factories
{
    public class RegionFactory
    {
        public static void ReadRegion(ConcurrentDictionary<int, Region> regions, Article article, SearchRow searchRow)
        {
            var region = regions.GetOrAdd(searchRow.ParentId, i => new Region { NodeId = i , UsedInArticles = new System.Collections.Generic.List<Article>()});

            if (!article.Regions.Contains(region))
            {
                article.Regions.Add(region);
                region.UsedInArticles.Add(article);
            }

            switch (searchRow.Category)
            {
                case SearchCategories.ArtName:
                case SearchCategories.ShortDescription:
                    // ArtName and ShortDescription both set Name, so whichever row comes last
                    // decides it.
                    region.Name = searchRow.GetStringValue();
                    break;
            }
        }
    }
}
