/*
 * Creates the mock feature data providers, each wired to a settings object held by the factory.
 * The constructor points every settings object at the same data root and gives all of them one
 * shared Random. Providers from one factory therefore draw from a single random sequence, and the
 * order of calls changes which items each one gets. Each Get method returns a new provider but
 * reuses the same settings, so changing a settings object later affects every provider already
 * handed out.
 */
using System;
using Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl
{
    [Serializable]
    public class MockUpFeatureDataProviderFactory : IFeatureDataProviderFactory
    {
        private readonly AdditionalProductImageMockupSettings _additionalImagesSettings =
            new AdditionalProductImageMockupSettings();

        private readonly ApplicationImageMockupSettings _applicationImageSettings =
            new ApplicationImageMockupSettings();

        private readonly DeepLinkMockupSettings _deepLinkSettings = new DeepLinkMockupSettings();
        private readonly PdfMockupSettings _pdfSettings = new PdfMockupSettings();
        private readonly PhotometricFilesMockupSettings _photometricFileSettings = new PhotometricFilesMockupSettings();
        private readonly SketchImageMockupSettings _sketchImageSettings = new SketchImageMockupSettings();

        public MockUpFeatureDataProviderFactory(string dataRootPath)
        {
            // One generator replaces the separate Random each settings object would otherwise
            // create for itself.
            var random = new Random();

            // Without this the data root stays null, and the path-combining GetPathToDataFolder
            // overrides throw.
            _pdfSettings.PathToDataRootFolder = dataRootPath;
            _pdfSettings.RandomGenerator = random;

            _applicationImageSettings.PathToDataRootFolder = dataRootPath;
            _applicationImageSettings.RandomGenerator = random;

            _photometricFileSettings.PathToDataRootFolder = dataRootPath;
            _photometricFileSettings.RandomGenerator = random;

            _sketchImageSettings.PathToDataRootFolder = dataRootPath;
            _sketchImageSettings.RandomGenerator = random;

            _deepLinkSettings.PathToDataRootFolder = dataRootPath;
            _deepLinkSettings.RandomGenerator = random;

            _additionalImagesSettings.PathToDataRootFolder = dataRootPath;
            _additionalImagesSettings.RandomGenerator = random;
        }

        public IPdfProvider GetAdditionalPdfProvider()
        {
            return new MockUpPdfProvider(_pdfSettings);
        }

        public IApplicationImageProvider GetApplicationImageProvider()
        {
            return new MockUpApplicationImageProvider(_applicationImageSettings);
        }

        public IPhotometricFilesProvider GetPhotometricFilesProvider()
        {
            return new MockUpPhotometricFilesProvider(_photometricFileSettings);
        }

        public ISketchImageProvider GetSketchImageProvider()
        {
            return new MockUpSketchImageProvider(_sketchImageSettings);
        }

        public IDeepLinkProvider GetDeepLingProvider()
        {
            return new MockUpDeepLinkProvider(_deepLinkSettings);
        }

        public IAdditionalProductImageProvider GetAdditionalProductImagesProvider()
        {
            return new MockUpAdditionalProductImageProvider(_additionalImagesSettings);
        }
    }
}
