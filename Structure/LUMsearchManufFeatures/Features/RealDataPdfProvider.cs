/*
 * Groups the article's files of sub type 61 into AdditionalPDF entries, one for each PDF type,
 * with each entry holding its files keyed by language ID text. Any exception returns an empty
 * list.
 */
namespace Structure.LUMsearchManufFeatures.Features
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Structure.LUMsearchManufFeatures.Container;

  [Serializable]
  public class RealDataPdfProvider : IPdfProvider
  {
    public List<AdditionalPDF> GetPdfs(Article articleReference)
    {
      try
      {
        var pdfs = new List<AdditionalPDF>();

        foreach (var file in articleReference.Files)
        {
          if (file.NodeSubType == 61)
          {
            // The type is the internal name with "LUMsearchPDF" removed, parsed as an integer, so
            // "LUMsearchPDF2" gives type 2. A name that does not parse throws, and the whole
            // result becomes empty.
            var internalName = file.InternalName.Replace("LUMsearchPDF", string.Empty);
            var pdfType = Convert.ToInt32(internalName);
            var addPDF = new AdditionalPDF();
            // Reuses the entry that already has this type, so a second file of type 2 joins the
            // first entry instead of starting a new one.
            foreach (var tempAdditionalPdf in pdfs.Where(tempAdditionalPdf => (int) tempAdditionalPdf.LUMsearchManufFeatureAdditionalPDFType == pdfType))
            {
              addPDF = tempAdditionalPdf;
              break;
            }

            addPDF.LUMsearchManufFeatureAdditionalPDFType = (StructureEnums.LUMsearchManufFeatureAddtionalPDFTypes) pdfType;

            // Only the first file for each language ID is kept within a type.
            if (!addPDF.Files.ContainsKey(file.LanguageID.ToString()))
            {
              addPDF.Files.Add(file.LanguageID.ToString(), file);
            }

            // Keeps a reused entry from being added a second time.
            if (!pdfs.Contains(addPDF))
            {
              pdfs.Add(addPDF);
            }
          }
        }

        return pdfs;
      }
      catch
      {
        return new List<AdditionalPDF>();
      }
    }
  }
}
