/*
 * A deep link provider that returns a new empty dictionary for every article and never returns
 * null.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  [Serializable]
  public class VoidDeepLinkProvider : IDeepLinkProvider
  {
    public Dictionary<string, string> GetTexts(Article articleReference)
    {
      return new Dictionary<string, string>();
    }
  }
}
