/*
 * Settings for the additional product image mock provider, giving the item count bounds and the
 * product_images subfolder of the data root.
 */
using System;
using System.IO;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration
{
    [Serializable]
    public class AdditionalProductImageMockupSettings : MockupSettings
    {
        public AdditionalProductImageMockupSettings()
        {
            // MinItemCount stays 0, so a call can return no images at all; quantities run from 0
            // to 10 inclusive.
            _maxItemCount = 10;
        }

        public int MaxItemCount
        {
            get { return _maxItemCount; }
            set { _maxItemCount = value; }
        }

        public int MinItemCount
        {
            get { return _minItemCount; }
            set { _minItemCount = value; }
        }

        private int _maxItemCount;
        private int _minItemCount;

        public override string GetPathToDataFolder()
        {
            return Path.Combine(PathToDataRootFolder, "product_images");
        }
    }
}
