using System.Linq;
using Structure;
using Structure.Repositories;
using StructureEnums;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>Regionalisation: countries, region templates copied to regions, and database labels.</summary>
    public class StructureObjectsRegionalisationTests : StructureObjectsCatalogue
    {
        [Fact]
        public void RegionsAreMadeFromTheTemplatesWithTheirCountries()
        {
            Assert.False(Helper.CheckRegionAssignments(Path));
            var germany = new Country { ID = -1, CountryCode = "DE" };
            germany.SetName(0, "Germany");
            germany.SetName(1031, "Deutschland");
            Dba.SaveCountry(germany, false);
            Country saved = Dba.GetAllCountries(false).Single();
            var template = new Region { ID = -1, NodeSubType = (int)NodeSubTypes.RegionCountryTemplate };
            template.SetName(0, "Central Europe");
            template.Countries.Add(saved);
            Dba.SaveRegion(template, false);

            Dba.CopyRegionsFromTemplate(false);

            Assert.Equal(new[] { "DE", "Deutschland" }, new[] { saved.CountryCode, saved.GetName(1031) });
            Node regionalization = Dba.GetSubNodes(TopNode.Pool, false).Single(n => n.Type == NodeTypes.Regionalization);
            Region region = Repo<RegionRepository>().GetById(Dba.GetSubNodes(regionalization.Id, false).Single().Id, false);
            Assert.Equal("Central Europe", region.GetName(0));
            Assert.Equal(new[] { "DE" }, region.Countries.Select(c => c.CountryCode));
            Assert.Single(Dba.GetTemplateRegions(false));
            Assert.True(Helper.CheckRegionAssignments(Path));
        }

        [Fact]
        public void ADatabaseLabelIsSavedUpdatedAndReadBack()
        {
            var labels = Repo<DatabaseLabelRepository>();
            var label = new DatabaseLabel { ID = -1, InternalName = "Indoor" };
            label.SetDisplayName(0, "Indoor lighting");
            int id = labels.Upsert(label, false);
            label.SetDisplayName(0, "Indoor luminaires");
            labels.Upsert(label, false);

            DatabaseLabel read = labels.GetAll(false).Single();
            Assert.Equal(id, read.ID);
            Assert.Equal(new[] { "Indoor", "Indoor luminaires" }, new[] { read.InternalName, read.GetDisplayName(0) });
        }
    }
}
