/*
 * Returns the article's files whose sub type marks them as sketch pictures, each once and in their
 * original order. Any exception gives an empty list instead of partial results.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class RealDataSketchImageProvider : ISketchImageProvider
  {
    public List<File> GetFiles(Article articleReference)
    {
      try
      {
        var pictures = new List<File>();
        foreach (var file in articleReference.Files)
        {
          if (file.NodeSubType == DialuxCollectionManager.Enums.FileSubType.LUMSEARCHPicSketch &&
              !pictures.Contains(file))
          {
            pictures.Add(file);
          }
        }

        return pictures;
      }
      catch
      {
        return new List<File>();
      }
    }
  }
}
