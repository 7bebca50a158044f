/*
 * Provider contract returning sketch image files for one article.
 */
using System.Collections.Generic;

namespace Structure.LUMsearchManufFeatures.Features
{
    public interface ISketchImageProvider : IFeatureDataProvider
    {
        List<File> GetFiles(Article articleReference);
    }
}
