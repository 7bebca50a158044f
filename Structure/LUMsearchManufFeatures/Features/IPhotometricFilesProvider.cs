/*
 * Provider contract returning photometric files for one article.
 */
using System.Collections.Generic;

namespace Structure.LUMsearchManufFeatures.Features
{
    public interface IPhotometricFilesProvider : IFeatureDataProvider
    {
        List<File> GetFiles(Article articleReference);
    }

}
