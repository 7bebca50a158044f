/*
 * Hands out the empty-result provider for every feature, with a new instance per call. Assigning
 * it to LUMsearchManufFeatures.FeatureDataProviderFactory makes every feature query return empty
 * collections without reading the article.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;

  [Serializable]
  public class VoidFeatureDataProviderFactory : IFeatureDataProviderFactory
  {
    public IPdfProvider GetAdditionalPdfProvider()
    {
      return new VoidPdfProvider();
    }

    public IApplicationImageProvider GetApplicationImageProvider()
    {
      return new VoidApplicationImageProvider();
    }

    public IPhotometricFilesProvider GetPhotometricFilesProvider()
    {
      return new VoidPhotometricFilesProvider();
    }

    public ISketchImageProvider GetSketchImageProvider()
    {
      return new VoidSketchImageProvider();
    }

    public IDeepLinkProvider GetDeepLingProvider()
    {
      return new VoidDeepLinkProvider();
    }

    public IAdditionalProductImageProvider GetAdditionalProductImagesProvider()
    {
      return new VoidAdditionalProductImageProvider();
    }
  }
}
