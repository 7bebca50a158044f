/*
 * Settings for the application image mock provider. They bound how many applications are produced
 * and how many words the generated titles and descriptions may have, and they name the
 * application_images subfolder.
 */
using System;
using System.IO;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration
{
    [Serializable]
    public class ApplicationImageMockupSettings : MockupSettings
    {
        public ApplicationImageMockupSettings()
        {
            // Defaults allow up to 10 applications, with the minimum left at 0. Titles get 1 to 6
            // words and descriptions 8 to 60, and these word bounds are handed to the text
            // generator unchanged.
            _maxItemCount = 10;
            _maxTitleWords = 6;
            _maxDescriptionWords = 60;
            _minTitleWords = 1;
            _minDescriptionWords = 8;
        }

        public int MaxItemCount
        {
            get { return _maxItemCount; }
            set { _maxItemCount = value; }
        }

        public int MinItemCount
        {
            get { return _minItemCount; }
            set { _minItemCount = value; }
        }

        public int MaxTitleWords
        {
            get { return _maxTitleWords; }
            set { _maxTitleWords = value; }
        }

        public int MinTitleWords
        {
            get { return _minTitleWords; }
            set { _minTitleWords = value; }
        }

        public int MaxDescriptionWords
        {
            get { return _maxDescriptionWords; }
            set { _maxDescriptionWords = value; }
        }

        public int MinDescriptionWords
        {
            get { return _minDescriptionWords; }
            set { _minDescriptionWords = value; }
        }

        private int _maxItemCount;
        private int _minItemCount;
        private int _maxTitleWords;
        private int _maxDescriptionWords;
        private int _minTitleWords;
        private int _minDescriptionWords;

        public override string GetPathToDataFolder()
        {
            return Path.Combine(PathToDataRootFolder, "application_images");
        }
    }
}
