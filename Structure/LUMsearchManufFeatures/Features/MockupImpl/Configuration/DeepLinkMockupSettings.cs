/*
 * Settings for the deep link mock provider, with item count bounds defaulting to 1 through 5.
 */
using System;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration
{
    [Serializable]
    public class DeepLinkMockupSettings : MockupSettings
    {
        private int _maxItemCount = 5;
        private int _minItemCount = 1;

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

        /// <summary>
        /// Returns the root unchanged; the deep link provider never reads files from it.
        /// </summary>
        public override string GetPathToDataFolder()
        {
            return PathToDataRootFolder;
        }
    }
}
