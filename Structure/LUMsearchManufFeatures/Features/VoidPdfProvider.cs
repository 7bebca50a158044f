/*
 * A PDF provider that returns a new empty list for every article and never reads it.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  using Structure.LUMsearchManufFeatures.Container;

  [Serializable]
  public class VoidPdfProvider : IPdfProvider
  {
    public List<AdditionalPDF> GetPdfs(Article articleReference)
    {
      return new List<AdditionalPDF>();
    }
  }
}
