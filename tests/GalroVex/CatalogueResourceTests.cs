using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using SearchTableWorks;
using SearchTableWorksEnums;
using Xunit;

namespace GalroVex.Tests
{
    public class CatalogueResourceTests
    {
        // Reads a member of the program's own strongly typed resource class (GalroVex.Resources.CatalogueResource).
        private static object Resource(string name)
        {
            var type = Assembly.Load("GalroVex").GetType("GalroVex.Resources.CatalogueResource", true);
            return type.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null);
        }

        private static KeyValuePair<ProductParts, SearchCategories> Pair(ProductParts part, SearchCategories category)
        {
            return new KeyValuePair<ProductParts, SearchCategories>(part, category);
        }

        [Fact]
        public void SearchTableProfileResourceNamesTheLanguagesAndTheCriteriaTheFactoriesRead()
        {
            // As DataAccess hands it to NewDbSupporter, which makes the profile with CreateFromBinary.
            var profile = SearchTableProfile.CreateFromBinary((byte[])Resource("SearchTableProfile"));

            Assert.Equal(new[] { 0, 1031, 1036, 2057 }, profile.Languages.OrderBy(l => l).ToArray());
            Assert.Equal(SearchTableType.SearchTable, profile.SearchTableType);
            Assert.Equal(
                new[] { ProductParts.Article, ProductParts.Equipment, ProductParts.Lamp, ProductParts.Group1, ProductParts.Region, ProductParts.LED_Module },
                profile.Criteria.Select(c => c.Key).Distinct().ToArray());
            foreach (var pair in new[]
                     {
                         Pair(ProductParts.Article, SearchCategories.Name),
                         Pair(ProductParts.Article, SearchCategories.ArticleNumber),
                         Pair(ProductParts.Article, SearchCategories.LDC),
                         Pair(ProductParts.Article, SearchCategories.ElektroPicture),
                         Pair(ProductParts.Article, SearchCategories.DescriptionText),
                         Pair(ProductParts.Equipment, SearchCategories.LampTypeAndNameCut),
                         Pair(ProductParts.Lamp, SearchCategories.Lamp_Power),
                         Pair(ProductParts.Group1, SearchCategories.ShortDescription),
                         Pair(ProductParts.Region, SearchCategories.ShortDescription),
                         Pair(ProductParts.LED_Module, SearchCategories.DC_Lamp_number),
                     })
                Assert.Contains(pair, profile.Criteria);
        }

        [Theory]
        [InlineData(1031, "Suchen")]
        [InlineData(1036, "Rechercher")]
        [InlineData(2057, "Search")]
        public void LabelsFollowTheChosenLanguage(int langId, string search)
        {
            // MainContentViewModel.SetLanguage sets the thread's UI culture; the labels are read from the resource.
            var previous = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(langId);
                Assert.Equal(search, Resource("Search"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }
    }
}
