using Structure;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>Catalogue objects saved, read back and deleted through DBA.</summary>
    public class StructureObjectsCatalogueObjectsTests : StructureObjectsCatalogue
    {
        private int NewLamp(string name)
        {
            var lamp = new LampGeometry { LampData = new LampDataObj { Flux = 1200, Power = 14, ColorIndex = 80 } };
            lamp.SetName(0, name);
            return Dba.SaveLamp(lamp, true);
        }

        [Fact]
        public void ALampAndALuminaireAreSavedReadBackAndTheLampDeleted()
        {
            int lampId = NewLamp("T5 14W");
            var article = new Article("DL-1");
            article.SetName(0, "Downlight");
            int articleId = Dba.SaveSimpleLuminaire(article, true);

            LampGeometry lamp = Dba.GetLampUsingFileCache(lampId);
            Assert.Equal("T5 14W", lamp.GetName(0));
            Assert.Equal(1200, lamp.LampData.Flux);
            Article read = Dba.GetLuminaireUsingFileCache(articleId, 0);
            Assert.Equal(new[] { "DL-1", "Downlight" }, new[] { read.InternalIdentifier, read.GetName(0) });

            // a deleted lamp stays in the catalogue, marked deleted
            Assert.True(Dba.DeleteLamp(lampId, true, false));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM Node WHERE ID=" + lampId));
        }
    }
}
