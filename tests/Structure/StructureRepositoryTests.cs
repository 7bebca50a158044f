/*
 * Runs the catalogue library against a fresh catalogue in each test and disposes it afterwards.
 * One test checks that a luminaire save that throws leaves no row, while a later save through the
 * same access object is kept. The other exports a text table as CSV without a byte order mark and
 * checks that its non-ASCII text is imported back as a change.
 */
using System;
using System.Data;
using System.Linq;
using Structure;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>The catalogue library on a catalogue made from the template: a save that fails part-way, and the text table's CSV file.</summary>
    public class StructureRepositoryTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own catalogue, and
        /// Dispose releases it.
        /// </summary>
        private readonly SearchTableCatalogue _catalogue = new SearchTableCatalogue();

        public void Dispose()
        {
            _catalogue.Dispose();
        }

        [Fact]
        public void ALuminaireSavedAfterAFailedSaveIsKeptAndTheFailedOneLeavesNothing()
        {
            var broken = new Article("GX-1");
            broken.SetName(0, "Broken");
            broken.SetNumber(0, "GX-1");
            // The empty Group is the only difference from the good article, and it is this
            // article's save that is expected to throw.
            broken.Groups.Add(new Structure.Group());
            var good = new Article("GX-2");
            good.SetName(0, "Good");
            good.SetNumber(0, "GX-2");

            // Both saves run through the same dba in one Run call, so the failed save must not
            // leave anything behind that spoils the next one.
            _catalogue.Run(dba =>
            {
                Assert.Throws<Exception>(() => dba.SaveSimpleLuminaire(broken, true));
                return dba.SaveSimpleLuminaire(good, true);
            });

            DataTable luminaires = _catalogue.Run(dba => dba.GetLuminaireTable(false));
            // Only GX-2 is listed, so the thrown save left no luminaire row.
            Assert.Equal("GX-2", Assert.Single(luminaires.Rows.Cast<DataRow>())["InternalIdentifier"]);
        }

        [Fact]
        public void ATextTableExportedWithoutByteOrderMarkIsImportedWithItsTexts()
        {
            var table = new DataTable();
            foreach (var name in new[] { "ID", "TypeId", "TypeName", "DialDefined", "SortNo" })
                table.Columns.Add(name, name == "TypeName" ? typeof(string) : typeof(int));
            foreach (var name in new[] { "0", "1031" })
                table.Columns.Add(name, typeof(string));
            table.Rows.Add(1, 3, "Description", 1, 0, "Spot", "Strahler+Clip Ø 90");
            string file = _catalogue.File("texts.csv");

            Helper.ExportCSV(file, table, _catalogue.Path, false);
            // Clearing the 1031 cell makes the file differ from the table, so the import must
            // report exactly one change, carrying the Ø text back intact.
            table.Rows[0]["1031"] = DBNull.Value;
            var change = Assert.Single(Helper.ImportCSV(file, table, false, false));

            Assert.Equal("Strahler+Clip Ø 90", change.NewValue);
        }
    }
}
