/*
 * Turns each of the article's LUMSearch applications into an Application that carries its picture,
 * plus its name and description as dictionaries keyed by language. A failure on any one
 * application discards all of them and returns an empty list.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;

  using Structure.LUMsearchManufFeatures.Container;

  [Serializable]
  public class RealDataApplicationImageProvider : IApplicationImageProvider
  {
    public List<Application> GetApplications(Article articleReference)
    {
      try
      {
        var applications = new List<Application>();

        foreach (var lumsearchApplication in articleReference.LUMSearchApplications)
        {
          var names = this.TransformLangDepInfoToDictionary(lumsearchApplication.GetNameLDI());
          var texts = this.TransformLangDepInfoToDictionary(lumsearchApplication.Description);
          applications.Add(
              new Application()
                  {
                    Description = texts,
                    Name = names,
                    Image = lumsearchApplication.Picture
                  });
        }

        return applications;
      }
      catch (Exception)
      {
        return new List<Application>();
      }
    }

    /// <summary>
    /// Puts the untranslated Content under "en", then each translation under its key's integer
    /// value as invariant digits, e.g. a key with value 3 becomes "3". A null ldi or Translations
    /// throws, which is caught by GetApplications. When two keys give the same text, the first one
    /// wins.
    /// </summary>
    private Dictionary<string, string> TransformLangDepInfoToDictionary(LanguageDependentInformation ldi)
    {
      var result = new Dictionary<string, string>();
      result.Add("en", ldi.Content);
      foreach (var key in ldi.Translations.Keys)
      {
        var formattedkey = ((int)key).ToString(System.Globalization.CultureInfo.InvariantCulture);
        if(!result.ContainsKey(formattedkey))
        {
          result.Add(formattedkey, ldi.Translations[key]);  
        }
      }

      return result;
    }
  }
}
