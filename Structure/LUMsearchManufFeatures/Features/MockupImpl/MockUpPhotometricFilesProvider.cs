/*
 * Returns a random number of photometric files, each picked at random from the ldcs folder and
 * loaded fully into memory. The article argument is not read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StructureEnums;
using Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl
{
    [Serializable]
    public class MockUpPhotometricFilesProvider : IPhotometricFilesProvider
    {
        private readonly PhotometricFilesMockupSettings _settings = new PhotometricFilesMockupSettings();

        public MockUpPhotometricFilesProvider(PhotometricFilesMockupSettings settings)
        {
            _settings = settings;
        }

        public List<File> GetFiles(Article articleReference)
        {
            var applications = new List<File>();

            var random = _settings.RandomGenerator;

            string path = _settings.GetPathToDataFolder();
            // Takes top-level files of every extension; an empty folder with a quantity above 0
            // throws at files[0].
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);

            int maxImageIndex = files.Length;

            // The +1 makes MaxItemCount inclusive, so the defaults give 0 to 5 files, picked with
            // replacement so duplicates may occur.
            var quantity = random.Next(_settings.MinItemCount, _settings.MaxItemCount + 1);
            for (int r = 0; r < quantity; r++)
            {
                var randomImageIndex = random.Next(maxImageIndex);

                var fileName = files[randomImageIndex];
                var file = GetFileObject(fileName);

                applications.Add(file);
            }

            return applications;
        }

        private File GetFileObject(String pathToFile)
        {
            // Tagged as LDC_FILE, unlike the image providers.
            return new File(pathToFile)
                       {
                           BinaryContent = System.IO.File.ReadAllBytes(pathToFile),
                           FileCategory = (int) FileCategories.LDC_FILE
                       };
        }
    }
}
