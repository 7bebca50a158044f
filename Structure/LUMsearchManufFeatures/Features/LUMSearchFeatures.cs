/*
 * Factory contract with one getter per feature data provider interface, so callers obtain the PDF,
 * application image, photometric file, sketch, link and product image providers from one object.
 */
using Structure.LUMsearchManufFeatures.Container;
using Structure.LUMsearchManufFeatures.Features;

namespace Structure.LUMsearchManufFeatures.Features
{
    public interface IFeatureDataProviderFactory
    {
        IPdfProvider GetAdditionalPdfProvider();

        IApplicationImageProvider GetApplicationImageProvider();

        IPhotometricFilesProvider GetPhotometricFilesProvider();

        ISketchImageProvider GetSketchImageProvider();

        IDeepLinkProvider GetDeepLingProvider();

        IAdditionalProductImageProvider GetAdditionalProductImagesProvider();
    }
}
