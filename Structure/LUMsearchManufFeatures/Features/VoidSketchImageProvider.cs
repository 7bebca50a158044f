/*
 * A sketch provider that always returns a new empty list.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class VoidSketchImageProvider : ISketchImageProvider
  {
    public List<File> GetFiles(Article articleReference)
    {
      return new List<File>();
    }
  }
}
