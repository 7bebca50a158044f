/*
 * An application provider that returns a new empty list for any article, so callers can iterate
 * the result without a null check.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  using Structure.LUMsearchManufFeatures.Container;

  [Serializable]
  public class VoidApplicationImageProvider : IApplicationImageProvider
  {
    public List<Application> GetApplications(Article articleReference)
    {
      return new List<Application>();
    }
  }
}
