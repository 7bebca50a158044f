using System.Data;
using System.Linq;
using Structure;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>Catalogue objects saved, read back and deleted through DBA.</summary>
    public class StructureObjectsCatalogueObjectsTests : StructureObjectsCatalogue
    {
        private int NewLamp(string name, double flux)
        {
            var lamp = new LampGeometry { LampData = new LampDataObj { Flux = flux, Power = 14, ColorIndex = 80 } };
            lamp.SetName(0, name);
            return Dba.SaveLamp(lamp, true);
        }

        private int NewLuminaire(string internalIdentifier, string name)
        {
            var article = new Article(internalIdentifier);
            article.SetName(0, name);
            article.SetNumber(0, internalIdentifier);
            return Dba.SaveSimpleLuminaire(article, true);
        }

        [Fact]
        public void LuminairesAndLampsKeepTheirPlaceWhenOneIsRenamedAndALampDeleted()
        {
            int t5 = NewLamp("T5 14W", 1234.56);
            int downlight = NewLuminaire("DL-1", "Downlight"), spot = NewLuminaire("SP-2", "Spot"), wallLight = NewLuminaire("WL-3", "Wall light");
            int led = NewLamp("LED 10W", 900), halogen = NewLamp("Halogen 20W", 300);

            Article renamed = Dba.GetLuminaireUsingFileCache(spot, 0);
            renamed.SetName(0, "Spot XL");
            Dba.SaveSimpleLuminaire(renamed, false);
            // a deleted lamp stays in the catalogue, marked deleted
            Assert.True(Dba.DeleteLamp(halogen, true, false));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Node WHERE ID=" + halogen));

            Assert.Equal(new[] { "Downlight", "Spot XL", "Wall light" }, new[] { downlight, spot, wallLight }.Select(id => Dba.GetLuminaireUsingFileCache(id, 0).GetName(0)));
            Assert.Equal(3, Dba.GetLuminaireTable(false).Rows.Count);
            Assert.All(new[] { downlight, spot, wallLight }, id => Assert.Empty(Dba.GetSubNodes(id, false)));
            var lamps = Dba.GetLampList(0, false).Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToList();
            Assert.Contains("T5 14W", lamps);
            Assert.Contains("LED 10W", lamps);
            Assert.Equal(1234.56, Dba.GetLampUsingFileCache(t5).LampData.Flux);
            Assert.Equal("LED 10W", Dba.GetLampUsingFileCache(led).GetName(0));
        }
    }
}
