/*
 * Creates one deep link per language code. All links point at the same random IPv4 host and use
 * the language code as the path. The article argument is not read.
 */
using System;
using System.Collections.Generic;
using Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl
{
    [Serializable]
    public class MockUpDeepLinkProvider : IDeepLinkProvider
    {
        private readonly DeepLinkMockupSettings _settings = new DeepLinkMockupSettings();

        public MockUpDeepLinkProvider(DeepLinkMockupSettings settings)
        {
            _settings = settings;
        }

        public Dictionary<string, string> GetTexts(Article articleReference)
        {
            var deepLinks = new Dictionary<string, string>();

            Random random = _settings.RandomGenerator;

            // Next(256) yields 0 to 255 for each address part. The parts are drawn once per call,
            // so every language shares the same host.
            int ipv4_part_1 = random.Next(256);
            int ipv4_part_2 = random.Next(256);
            int ipv4_part_3 = random.Next(256);
            int ipv4_part_4 = random.Next(256);

            foreach (string languageCode in _settings.LanguageCodes)
            {
                var deepLink = string.Format("http://{0}.{1}.{2}.{3}/{4}/", ipv4_part_1,
                                             ipv4_part_2, ipv4_part_3, ipv4_part_4, languageCode);

                deepLinks.Add(languageCode, deepLink);
            }

            return deepLinks;
        }
    }
}
