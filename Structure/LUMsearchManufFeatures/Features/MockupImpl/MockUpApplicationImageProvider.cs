/*
 * Builds a random list of applications. Each application gets an image picked from the application
 * image folder and a randomly generated name and description for every language code. The count,
 * the word bounds and the Random all come from the settings, and the same Random also drives the
 * text generator. The article argument is not read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StructureEnums;
using Structure.LUMsearchManufFeatures.Container;
using Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration;
using Application = Structure.LUMsearchManufFeatures.Container.Application;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl
{
    
    [Serializable]
    public class MockUpApplicationImageProvider : IApplicationImageProvider
    {
        private readonly ApplicationImageMockupSettings _settings = new ApplicationImageMockupSettings();

        public MockUpApplicationImageProvider(ApplicationImageMockupSettings settings)
        {
            _settings = settings;
        }

        public List<Application> GetApplications(Article articleReference)
        {
            var applications = new List<Application>();

            var random = _settings.RandomGenerator;

            string path = _settings.GetPathToDataFolder();
            // Only top-level files are listed; with an empty folder and a quantity above 0, the
            // index access below throws.
            string[] files = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly);

            int maxImageIndex = files.Length;

            // The +1 makes the range inclusive; with the defaults this gives 0 to 10 applications.
            var quantity = random.Next(_settings.MinItemCount, _settings.MaxItemCount + 1);
            for (int r = 0; r < quantity; r++)
            {
                var randomImageIndex = random.Next(maxImageIndex);

                var fileName = files[randomImageIndex];
                var file = GetFileObject(fileName);

                // A new generator is built for each application on the shared Random, so the
                // output depends on where the settings' generator sequence stands.
                var textGenerator = new RandomTextGenerator(random);

                var currentApplication = new Application();
                var nameTranslations = new Dictionary<string, string>();
                var descriptionTranslations = new Dictionary<string, string>();
                // Each of the seven codes gets its own generated name and description, so both
                // dictionaries always hold all seven keys.
                foreach (string languageCode in _settings.LanguageCodes)
                {
                    string name = textGenerator.GenerateText(_settings.MinTitleWords, _settings.MaxTitleWords, 0, 0);
                    nameTranslations.Add(languageCode, name);

                    // Descriptions use the description word bounds with the extra arguments 25 and
                    // 20, whereas names pass 0 and 0.
                    string description = textGenerator.GenerateText(_settings.MinDescriptionWords,
                                                                    _settings.MaxDescriptionWords, 25, 20);
                    descriptionTranslations.Add(languageCode, description);
                }

                currentApplication.Name = nameTranslations;
                currentApplication.Description = descriptionTranslations;
                currentApplication.Image = file;

                applications.Add(currentApplication);
            }

            return applications;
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
