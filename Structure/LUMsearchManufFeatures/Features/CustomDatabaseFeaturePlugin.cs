/*
 * Provider contracts that each extend IFeatureDataProvider and return data for one article:
 * product image files, application entries, a string-to-string text map and PDF entries.
 */
using System.Collections.Generic;

namespace Structure.LUMsearchManufFeatures.Features
{
    public interface IAdditionalProductImageProvider : IFeatureDataProvider
    {
        List<File> GetFiles(Article articleReference);
    }

    public interface IApplicationImageProvider : IFeatureDataProvider
    {
        List<Structure.LUMsearchManufFeatures.Container.Application> GetApplications(Article articleReference);
    }

    public interface IDeepLinkProvider : IFeatureDataProvider
    {
        Dictionary<string, string> GetTexts(Article articleReference);
    }

    public interface IPdfProvider : IFeatureDataProvider
    {
        List<Structure.LUMsearchManufFeatures.Container.AdditionalPDF> GetPdfs(Article articleReference);
    }
}
