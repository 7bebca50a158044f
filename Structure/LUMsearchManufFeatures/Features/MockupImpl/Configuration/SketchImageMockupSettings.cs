/*
 * Settings for the sketch image mock provider, giving the item count bounds and the sketches
 * subfolder.
 */
using System;
using System.IO;

namespace Structure.LUMsearchManufFeatures.Features.MockupImpl.Configuration
{
    [Serializable]
    public class SketchImageMockupSettings : MockupSettings
    {
        public SketchImageMockupSettings()
        {
            // With MinItemCount left at 0, each call yields between 0 and 5 sketches.
            _maxItemCount = 5;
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
            return Path.Combine(PathToDataRootFolder, "sketches");
        }
    }
}
