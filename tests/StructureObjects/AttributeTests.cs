using System.Collections.Generic;
using System.Data;
using System.Linq;
using Structure;
using Structure.LUMsearchManufFeatures.Container;
using Structure.Repositories;
using StructureEnums;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>Dynamic attributes with categories and masking, LUMsearch applications and the luminaire table for a LUMsearch import.</summary>
    public class StructureObjectsAttributeTests : StructureObjectsCatalogue
    {
        private const DynamicAttributeSection Luminaire = (DynamicAttributeSection)1;

        [Fact]
        public void CategoriesAreKeptPerSectionAndOnlyMaskingsThatSaySomethingAreSaved()
        {
            var attributes = Repo<AttributeRepository>();
            attributes.SaveCategory(-1, "Optics", Luminaire);
            attributes.SaveCategory(-1, "Housing", (DynamicAttributeSection)2);
            int attribute = Dba.CreateNewNode((int)NodeTypes.Geometry, 0, "", false);

            attributes.SaveMasking(attribute, "Retail", "Spread", false);
            attributes.SaveMasking(attribute, "Plain", "", true);
            attributes.SaveMasking(attribute, "Nothing", " ", false);

            Assert.Equal(new[] { "Optics" }, attributes.GetAllCategoriesBySection(Luminaire).Select(c => c.Name));
            Assert.True(attributes.IsCategoryDefined(-1, "Housing", 2));
            Assert.Equal(new[] { "Plain:True:", "Retail:False:Spread" },
                         attributes.GetAllMaskedAttributes(attribute).Select(m => m.RuleName + ":" + m.IsHidden + ":" + m.MaskedName).OrderBy(s => s));
            attributes.ClearMaskingByAttributeId(attribute);
            Assert.Empty(attributes.GetAllMaskedAttributes(attribute));
        }

        [Fact]
        public void ALUMsearchApplicationIsSavedAndReadBack()
        {
            var application = new LUMsearchApplication();
            application.ContentList.Add(new NumberedObject { Content = new LanguageDependentInformation { InformationTypeID = (int)InfoTypes.Name, DialDefined = 1, Content = "Office" } });
            application.Description = new LanguageDependentInformation { InformationTypeID = (int)InfoTypes.Description, DialDefined = 1, Content = "Desks" };

            int id = Repo<LumSearchRepository>().SaveLUMsearchApplication(application, true, false);

            LUMsearchApplication read = Repo<LumSearchRepository>().GetLUMseachApplication(id, 0, false);
            Assert.Equal(new[] { "Office", "Desks" }, new[] { read.GetName(0), read.Description.Content });
            Assert.True(Repo<LumSearchRepository>().DeleteLUMsearchApplication(id, false));
        }

        [Fact]
        public void TheLumSearchImportTableFlagsEachLuminaire()
        {
            var article = new Article("DL-1");
            article.SetName(0, "Downlight");
            int plain = Dba.SaveSimpleLuminaire(article, true);
            var flagged = new Article("DL-2");
            flagged.SetName(0, "Spot");
            flagged.Infos.Add(new Information { InformationTypeID = (int)InfoTypes.UseInLumsearch, DialDefined = 1, Content = "True" });
            int other = Dba.SaveSimpleLuminaire(flagged, true);

            DataTable all = Repo<LumSearchRepository>().GetLuminaireTableForLumSearchImport(false, false);
            DataTable used = Repo<LumSearchRepository>().GetLuminaireTableForLumSearchImport(true, false);

            Assert.Equal(new[] { plain + ":True", other + ":False" },
                         all.Rows.Cast<DataRow>().Select(r => r["ArticleNodeID"] + ":" + r["UseInLumSearch"]).OrderBy(s => s));
            Assert.Equal(new object[] { plain }, used.Rows.Cast<DataRow>().Select(r => r["ArticleNodeID"]));
        }
    }
}
