/*
 * Supplies the data-backed implementation of each feature provider and creates a new instance on
 * every call. The photometric provider it hands out is the geometry-based
 * RealDataPhotometricFilesProvider, not the ULDEngine-based PhotometricFilesProvider.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;

  [Serializable]
  public class RealDataFeatureDataProviderFactory : IFeatureDataProviderFactory
  {
    public IPdfProvider GetAdditionalPdfProvider()
    {
      return new RealDataPdfProvider();
    }

    public IApplicationImageProvider GetApplicationImageProvider()
    {
      return new RealDataApplicationImageProvider();
    }

    public IPhotometricFilesProvider GetPhotometricFilesProvider()
    {
      return new RealDataPhotometricFilesProvider();
    }

    public ISketchImageProvider GetSketchImageProvider()
    {
      return new RealDataSketchImageProvider();
    }

    public IDeepLinkProvider GetDeepLingProvider()
    {
      return new RealDataDeepLinkProvider();
    }

    public IAdditionalProductImageProvider GetAdditionalProductImagesProvider()
    {
      return new RealDataAdditionalProductImageProvider();
    }
  }
}
