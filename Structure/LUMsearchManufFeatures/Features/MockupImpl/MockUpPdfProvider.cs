/*
 * Produces a random set of additional PDFs. Each of five PDF types is included or skipped by its
 * own percentage roll, and every included type gets one randomly chosen PDF file per language
 * code. The article argument is not read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Structure.LUMsearchManufFeatures.Container;
using Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration;
using StructureEnums;


namespace Structure.LUMsearchManufFeatures.Features.MockupImpl
{
    [Serializable]
    public class MockUpPdfProvider : IPdfProvider
    {
        private readonly PdfMockupSettings _settings = new PdfMockupSettings();

        public MockUpPdfProvider(PdfMockupSettings settings)
        {
            _settings = settings;
        }

        public List<AdditionalPDF> GetPdfs(Article articleReference)
        {
            var random = _settings.RandomGenerator;

            var pdfs = new List<AdditionalPDF>();

            // Five independent draws are made in a fixed order; Next(100) gives 0 to 99, so a
            // setting of 60 passes for 60 of the 100 values. The list can be empty and holds each
            // type at most once.
            if (random.Next(100) < _settings.CataloguePagePercentage)
            {
                pdfs.Add(GetPdf(LUMsearchManufFeatureAddtionalPDFTypes.CataloguePage));
            }

            if (random.Next(100) < _settings.DataSheetPercentage)
            {
                pdfs.Add(GetPdf(LUMsearchManufFeatureAddtionalPDFTypes.DataSheet));
            }

            if (random.Next(100) < _settings.MountingInstructionPercentage)
            {
                pdfs.Add(GetPdf(LUMsearchManufFeatureAddtionalPDFTypes.MountingInstruction));
            }

            if (random.Next(100) < _settings.MaitenanceInstructionPercentage)
            {
                pdfs.Add(GetPdf(LUMsearchManufFeatureAddtionalPDFTypes.MaintenanceInstruction));
            }

            if (random.Next(100) < _settings.SecurityAnnotationsPercentage)
            {
                pdfs.Add(GetPdf(LUMsearchManufFeatureAddtionalPDFTypes.SecurityAnnotation));
            }

            return pdfs;
        }

        private AdditionalPDF GetPdf(LUMsearchManufFeatureAddtionalPDFTypes pdfType)
        {
            var additionalPDF = new AdditionalPDF();
            additionalPDF.LUMsearchManufFeatureAdditionalPDFType = pdfType;

            Random random = _settings.RandomGenerator;

            // The folder is listed again for each included type, and only top-level *.pdf files
            // count. With no PDFs present, the first language pick throws on allFiles[0].
            string[] allFiles = Directory.GetFiles(_settings.GetPathToDataFolder(), "*.pdf",
                                                   SearchOption.TopDirectoryOnly);
            int maxImageIndex = allFiles.Length;
            foreach (string languageCode in _settings.LanguageCodes)
            {
                // Each language picks independently and with replacement, so several languages may
                // share one file.
                var randomImageIndex = random.Next(maxImageIndex);

                var fileName = allFiles[randomImageIndex];
                var file = GetFileObject(fileName);

                // The language codes are distinct, so Add never meets a duplicate key.
                additionalPDF.Files.Add(languageCode, file);
            }

            return additionalPDF;
        }

        private File GetFileObject(String pathToFile)
        {
            // Reads the whole file into BinaryContent and tags it with the PDF file category.
            return new File(pathToFile)
                       {
                           BinaryContent = System.IO.File.ReadAllBytes(pathToFile),
                           FileCategory = (int) FileCategories.PDF_FILE
                       };
        }
    }
}
