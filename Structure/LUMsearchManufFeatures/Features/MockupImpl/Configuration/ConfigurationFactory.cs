/*
 * Maps a provider instance to a new settings object of the matching kind with default values, by
 * testing the provider's runtime type.
 */
using System;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration
{
    [Serializable]
    public class ConfigurationFactory
    {
        /// <summary>
        /// The returned settings have no data root and their own Random, so callers must set
        /// PathToDataRootFolder first; the subclasses that combine paths throw on a null root.
        /// </summary>
        public MockupSettings GetSetting(IFeatureDataProvider provider)
        {
            if (provider is MockUpAdditionalProductImageProvider)
            {
                return new AdditionalProductImageMockupSettings();
            }

            if (provider is MockUpApplicationImageProvider)
            {
                return new ApplicationImageMockupSettings();
            }

            if (provider is MockUpDeepLinkProvider)
            {
                return new DeepLinkMockupSettings();
            }

            if (provider is MockUpPdfProvider)
            {
                return new PdfMockupSettings();
            }

            if (provider is MockUpPhotometricFilesProvider)
            {
                return new PhotometricFilesMockupSettings();
            }

            if (provider is MockUpSketchImageProvider)
            {
                return new SketchImageMockupSettings();
            }

            // Unknown provider types throw NotSupportedException; a null provider fails every
            // is-test and then throws NullReferenceException at GetType.
            throw new NotSupportedException(String.Format("Provider not supported: {0}", provider.GetType().Name));
        }
    }
}
