/*
 * Base for all mock settings, holding the shared language codes, default language, data root and
 * Random, while each subclass names its own data folder.
 */
using System;
using System.Collections.Generic;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration
{
    public abstract class MockupSettings
    {
        private readonly string[] _languageCodes = {"de", "en", "es", "fr", "it", "ru", "zh"};
        private string _defaultLanguageCode = "en";
        private Random _random = new Random();

        protected MockupSettings()
        {
        }

        public string PathToDataRootFolder { get; set; }

        public List<string> LanguageCodes
        {
            // Returns a fresh copy of the seven codes on each call, so changing the returned list
            // does not affect the settings.
            get { return new List<string>(_languageCodes); }
        }

        public string DefaultLanguageCode
        {
            get { return _defaultLanguageCode; }
            set { _defaultLanguageCode = value; }
        }

        /// <summary>
        /// Replaceable, so that several settings objects can share one generator.
        /// </summary>
        public Random RandomGenerator
        {
            get { return _random; }
            set { _random = value; }
        }

        public abstract String GetPathToDataFolder();
    }
}
