/*
 * A photometric provider that returns a new empty list for every article.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class VoidPhotometricFilesProvider : IPhotometricFilesProvider
  {
    public List<File> GetFiles(Article articleReference)
    {
      return new List<File>();
    }
  }
}
