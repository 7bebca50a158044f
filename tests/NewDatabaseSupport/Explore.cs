using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using NewDatabaseSupport;
using SearchTableWorks;
using SearchTableWorksEnums;
using Structure;
using Xunit;

namespace GalroVex.Tests
{
    public class ExploreNds : IDisposable
    {
        private readonly SearchTableCatalogue _catalogue = new SearchTableCatalogue();
        public void Dispose() { _catalogue.Dispose(); }

        internal static readonly string Ldt = string.Join("\r\n", new[] { "Maker", "1", "1", "4", "90", "3", "45", "R1", "Spot", "S-2", "spot.ldt", "2024",
            "100", "100", "50", "80", "80", "0", "0", "0", "0", "100", "80", "1", "0", "1", "1", "LED", "1000", "3000", "80", "10" }
            .Concat(Enumerable.Repeat("0.5", 10)).Concat(new[] { "0", "90", "180", "270", "0", "45", "90", "300", "200", "0" }));

        [Fact]
        public void Explore()
        {
            var png = new MemoryStream();
            new Bitmap(4, 3).Save(png, System.Drawing.Imaging.ImageFormat.Png);
            var article = new Article { InternalIdentifier = "S2" };
            article.SetName(0, "Spot"); article.SetNumber(0, "S-2"); article.SetDescription(0, "Ceiling spot");
            article.Picture = new Structure.File(-1, "spot.png", png.ToArray()) { FileCategory = 1 };
            article.Geometries.Add(new Geometry { NodeSubType = 17 });
            var combi = new GeometryCombi();
            var les = new PhotometricGeometry { NodeSubType = 39 };
            les.LDC = new Structure.File(-1, "spot.ldt", System.Text.Encoding.ASCII.GetBytes(Ldt));
            combi.Geometries.Add(les);
            article.GeometryCombis.Add(combi);
            int id = _catalogue.AddArticle("S2", Tuple.Create(0, "Spot", "S-2"));
            Console.WriteLine("id " + id);

            var profile = new SearchTableProfile();
            profile.Criteria.Add(new KeyValuePair<ProductParts, SearchCategories>(ProductParts.Article, SearchCategories.ArtNo));
            profile.SaveToFile(_catalogue.File("p.stp"), true);
            using (var s = new NewDbSupporter(_catalogue.Path, "", _catalogue.File("p.stp")))
            {
                Console.WriteLine("ver " + s.CheckDbVersion());
                Console.WriteLine("sel " + s.GetSelectedArticle(id, 0));
                var a = s.SelectedArticle;
                try { Console.WriteLine("files " + a.Files.Count + " geos " + a.Geometries.Count + " combis " + a.GeometryCombis.Count + " pic " + (a.Picture != null));
                Console.WriteLine("img " + s.GetProductImage(id, 0));
                Console.WriteLine("desc " + s.GetProductDescription(id, 0));
                var di = ULDEngine.GetDataItems(a);
                Console.WriteLine("dataitems " + di.Count + " leos " + di.Sum(d => d.LEOList.Count));
                try { Console.WriteLine("noem " + s.GetProductLdcNoEmergencyLdc(id, -1, 0, 200)); } catch (Exception e) { Console.WriteLine(e); }
                Console.WriteLine("send " + s.SendSelectedArticleToDialux(id, 0, true) + " " + Dial.Dialux.DialuxHost.Project.Count);} catch (Exception e) { Console.WriteLine(e); }
                Console.WriteLine("exists " + s.IsLanguageInSearchTable(0));
                Console.WriteLine("build " + s.CheckAndBuildSearchTable(false, false));
                Console.WriteLine("exists " + s.IsLanguageInSearchTable(0));
                var t = s.GetDataBaseSearchTable(0);
                foreach (DataRow r in t.Rows) Console.WriteLine(string.Join("|", r.ItemArray));
                try {
                var res = s.GetResultTable(0, new List<int> { id }, NewDbSupporter.ColumnsToEnumList("articleno;family.text", ";"));
                foreach (DataColumn c in res.Columns) Console.Write(c.ColumnName + ",");
                foreach (DataRow r in res.Rows) Console.WriteLine(string.Join("|", r.ItemArray));
                } catch (Exception e) { Console.WriteLine(e); }
            }
        }
    }
}
