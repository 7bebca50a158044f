/*
 * Checks that a search-table profile's languages and criteria come back unchanged after a save,
 * whether loaded by path or from the file's raw bytes. It also checks that saving with overwriting
 * off refuses an existing file, and that loading a missing path fails. Every file goes into one
 * temporary folder with a GUID name.
 */
using System.Collections.Generic;
using System.IO;
using SearchTableWorks;
using SearchTableWorksEnums;
using Xunit;

namespace GalroVex.Tests
{
    /// <summary>A search-table profile: the languages and criteria of a search table, kept in a file.</summary>
    public class SearchTableProfileTests
    {
        /// <summary>
        /// Static, so the folder is created once when the class is first used and shared by both
        /// tests; each test picks its own file name in it so they cannot collide.
        /// </summary>
        private static readonly string Directory = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "profiles-" + System.Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void AProfileSavedToAFile_IsReadBackFromTheFileAndFromItsBytes()
        {
            var profile = new SearchTableProfile { Languages = new List<int> { 0, 1031 } };
            profile.Criteria.Add(new KeyValuePair<ProductParts, SearchCategories>(ProductParts.Equipment, SearchCategories.Power));
            string file = Path.Combine(Directory, "profile.bin");

            // True here lets the save go ahead; with false an existing file raises IOException, as
            // the second test checks.
            profile.SaveToFile(file, true);

            // Both loaders face the same assertions, so reading by path and reading from bytes
            // must agree.
            foreach (var read in new[] { SearchTableProfile.CreateFromFile(file), SearchTableProfile.CreateFromBinary(File.ReadAllBytes(file)) })
            {
                Assert.Equal(new[] { 0, 1031 }, read.Languages);
                Assert.Equal(profile.Criteria, read.Criteria);
            }
        }

        [Fact]
        public void AProfile_IsNotWrittenOverAnotherFile_NorReadFromAMissingOne()
        {
            string file = Path.Combine(Directory, "taken.bin");
            File.WriteAllText(file, "taken");

            Assert.Throws<IOException>(() => new SearchTableProfile().SaveToFile(file, false));
            Assert.Throws<FileNotFoundException>(() => SearchTableProfile.CreateFromFile(Path.Combine(Directory, "missing.bin")));
        }
    }
}
