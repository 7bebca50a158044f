/*
 * Finds the first language dependent information on the article that has the deep link type and
 * returns its translations, keyed by each language's integer value as invariant text. Unlike the
 * application provider, it leaves out the untranslated Content. No matching entry, or any
 * exception, gives a new empty dictionary.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  [Serializable]
  public class RealDataDeepLinkProvider : IDeepLinkProvider
  {
    public Dictionary<string, string> GetTexts(Article articleReference)
    {
      try
      {
        var deepLinkLangDepInfo = articleReference.LangDepInfos.FirstOrDefault(languageDepenentInfo => languageDepenentInfo.InformationTypeID == (int)Enums.LanguageDependentInformationType.LUMsearchManufFeaturesDeepLink);
        var dictionary = new Dictionary<string, string>();

        if (deepLinkLangDepInfo != null)
        {
          foreach (var languageId in deepLinkLangDepInfo.Translations.Keys)
          {
            // When two language keys give the same digits, the first translation is kept.
            if (!dictionary.ContainsKey(((int)languageId).ToString(System.Globalization.CultureInfo.InvariantCulture)))
            {
              dictionary.Add(((int)languageId).ToString(System.Globalization.CultureInfo.InvariantCulture), deepLinkLangDepInfo.Translations[languageId]);
            }
          }

          return dictionary;
        }
      }
      catch
      {
      }

      return new Dictionary<string, string>();
    }
  }
}
