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
    public class AttributeTests : CatalogueScope
    {
        private const DynamicAttributeSection Luminaire = (DynamicAttributeSection)1;

        [Fact]
        public void AnAttributeIsSavedInItsCategoryWithTheMaskingsThatSaySomething()
        {
            var attributes = Repo<AttributeRepository>();
            attributes.SaveCategory(-1, "Optics", Luminaire);
            DynamicAttributeCategory optics = attributes.GetAllCategoriesBySection(Luminaire).Single();
            var beam = new DynamicAttribute { Name = "Beam angle", Section = Luminaire, CategoryId = optics.Id };
            beam.Maskings = new List<DynamicAttributeMasking>
            {
                new DynamicAttributeMasking { RuleName = "Retail", MaskedName = "Spread" },
                new DynamicAttributeMasking { RuleName = "Plain", MaskedName = "", IsHidden = true },
                new DynamicAttributeMasking { RuleName = "Nothing", MaskedName = " " }
            };

            attributes.SaveAttribute(beam);

            DynamicAttribute read = attributes.GetAllAttributesBySectionId(Luminaire).Single();
            Assert.Equal(new object[] { "Optics", "Beam angle", optics.Id }, new object[] { optics.Name, read.Name, read.CategoryId });
            Assert.Equal(new[] { "Plain:True", "Retail:False:Spread" },
                         attributes.GetAllMaskedAttributes(read.ID).Select(m => m.RuleName + ":" + m.IsHidden + (m.IsHidden ? "" : ":" + m.MaskedName)).OrderBy(s => s));
            Assert.Equal(1, attributes.GetNumberOfAssignedCategories(optics.Id));
            attributes.RemoveAttributeById(read.ID);
            Assert.Empty(attributes.GetAllAttributesBySectionId(Luminaire));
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
            int plain = Dba.SaveSimpleLuminaire(new Article("DL-1"), true);
            var flagged = new Article("DL-2");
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
