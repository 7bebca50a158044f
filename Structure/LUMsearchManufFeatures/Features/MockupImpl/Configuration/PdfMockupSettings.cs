/*
 * Holds, for each of five PDF types, the chance in percent that the PDF mock provider includes
 * that type, plus the pdfs subfolder.
 */
using System;
using System.IO;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration
{
    [Serializable]
    public class PdfMockupSettings : MockupSettings
    {
        /// <summary>
        /// Each value is compared against a draw from 0 to 99. So 60 means a chance of 60 in 100, 0
        /// never includes the type, and 100 or more always does.
        /// </summary>
        private int _cataloguePagePercentage = 60;
        private int _dataSheetPercentage = 55;
        private int _maitenanceInstructionPercentage = 40;
        private int _mountingInstructionPercentage = 40;
        private int _securityAnnotationsPercentage = 30;

        public int CataloguePagePercentage
        {
            get { return _cataloguePagePercentage; }
            set { _cataloguePagePercentage = value; }
        }

        public int DataSheetPercentage
        {
            get { return _dataSheetPercentage; }
            set { _dataSheetPercentage = value; }
        }

        public int MountingInstructionPercentage
        {
            get { return _mountingInstructionPercentage; }
            set { _mountingInstructionPercentage = value; }
        }

        public int MaitenanceInstructionPercentage
        {
            get { return _maitenanceInstructionPercentage; }
            set { _maitenanceInstructionPercentage = value; }
        }

        public int SecurityAnnotationsPercentage
        {
            get { return _securityAnnotationsPercentage; }
            set { _securityAnnotationsPercentage = value; }
        }

        public override string GetPathToDataFolder()
        {
            return Path.Combine(PathToDataRootFolder, "pdfs");
        }
    }
}
