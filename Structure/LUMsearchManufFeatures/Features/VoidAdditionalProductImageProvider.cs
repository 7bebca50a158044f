/*
 * An additional product image provider that returns a new empty list for every article and ignores
 * it.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class VoidAdditionalProductImageProvider : IAdditionalProductImageProvider
  {
    public List<File> GetFiles(Article articleReference)
    {
      return new List<File>();
    }
  }
}
