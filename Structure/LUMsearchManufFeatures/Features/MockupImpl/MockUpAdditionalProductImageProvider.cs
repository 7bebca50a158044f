/*
 * Produces a random list of product images by picking files at random from the product image
 * folder and loading each one fully into memory. The article argument is not read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StructureEnums;
using Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl
{
    [Serializable]
    public class MockUpAdditionalProductImageProvider : IAdditionalProductImageProvider
    {
        private readonly AdditionalProductImageMockupSettings _settings = new AdditionalProductImageMockupSettings();

        public MockUpAdditionalProductImageProvider(AdditionalProductImageMockupSettings settings)
        {
            _settings = settings;
        }

        public List<File> GetFiles(Article articleReference)
        {
            var floatingImages = new List<File>();

            var random = _settings.RandomGenerator;

            string path = _settings.GetPathToDataFolder();
            // Lists every file in the folder but not in its subfolders. The folder must hold at
            // least one file whenever quantity is above 0, because Next(0) returns 0 and files[0]
            // then throws.
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);

            int maxImageIndex = files.Length;

            // The upper bound of Next is exclusive, hence the +1; min 0 and max 10 give 0 to 10
            // images. Picks are made with replacement, so one file can appear several times.
            var quantity = random.Next(_settings.MinItemCount, _settings.MaxItemCount + 1);
            for (int r = 0; r < quantity; r++)
            {
                var randomImageIndex = random.Next(maxImageIndex);

                var fileName = files[randomImageIndex];
                var file = GetFileObject(fileName);

                floatingImages.Add(file);
            }

            return floatingImages;
        }

        private File GetFileObject(String pathToFile)
        {
            return new File(pathToFile)
                       {
                           BinaryContent = System.IO.File.ReadAllBytes(pathToFile),
                           FileCategory = (int) FileCategories.PRODUCT_IMAGE
                       };
        }
    }
}
