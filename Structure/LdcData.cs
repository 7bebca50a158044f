/*
 * Bundles summary values for one object: case and LEO box sizes, a 2D shape ID, heights labelled
 * C0, C90, C180 and C270, lamp count, total load, an error flag, and an image and lamp name for
 * presentation. Every value comes in through the constructor and the setters are private, so
 * properties cannot be reassigned after creation.
 */
using System.Drawing;


namespace Structure
{
    public class LdcData
    {
        /// <summary>
        /// Many parameters are positional doubles of the same type, so callers must follow this
        /// exact order; swapping two sizes or heights compiles without error. Nothing is validated,
        /// and lumDistTypeId and lampName come last here although they are assigned earlier.
        /// </summary>
        public LdcData(double caseSizeX, double caseSizeY, double caseSizeZ,
                               double leoSizeX, double leoSizeY, double leoSizeZ,
                               int shape2DId, double c0Height, double c90Height,
                               double c180Height, double c270Height, int nrLamps, double totalLoad,
                               bool hasError, Image image, int lumDistTypeId, string lampName)
        {
            CaseSizeX = caseSizeX;
            CaseSizeY = caseSizeY;
            CaseSizeZ = caseSizeZ;
            LeoSizeX = leoSizeX;
            LeoSizeY = leoSizeY;
            LeoSizeZ = leoSizeZ;
            Shape2DId = shape2DId;
            LumDistTypeId = lumDistTypeId;
            C0Height = c0Height;
            C90Height = c90Height;
            C180Height = c180Height;
            C270Height = c270Height;
            LampName = lampName;
            NrLamps = nrLamps;
            TotalLoad = totalLoad;
            Image = image;
            HasError = hasError;
        }

        public int LumDistTypeId { get; private set; }

        /// <summary>
        /// Stored as passed in; the constructor does not derive it from the other values.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// Case box
        /// </summary>
        public double CaseSizeX { get; private set; }

        /// <summary>
        /// Case box
        /// </summary>
        public double CaseSizeY { get; private set; }

        /// <summary>
        /// Case box
        /// </summary>
        public double CaseSizeZ { get; private set; }

        /// <summary>
        /// Light Emitting Objects (LEO's)
        /// </summary>
        public double LeoSizeX { get; private set; }

        /// <summary>
        /// Light Emitting Objects (LEO's)
        /// </summary>
        public double LeoSizeY { get; private set; }

        /// <summary>
        /// Light Emitting Objects (LEO's)
        /// </summary>
        public double LeoSizeZ { get; private set; }

        public int Shape2DId { get; private set; }

        /// <summary>
        /// The four heights are independent inputs; nothing here relates them to each other or to
        /// the case and LEO sizes.
        /// </summary>
        public double C0Height { get; private set; }

        public double C90Height { get; private set; }

        public double C180Height { get; private set; }

        public double C270Height { get; private set; }

        /// <summary>
        /// Taken as given, not counted from any lamp data.
        /// </summary>
        public int NrLamps { get; private set; }

        /// <summary>
        /// Stored as passed; it is not computed from NrLamps or any per-lamp value.
        /// </summary>
        public double TotalLoad { get; private set; }

        /// <summary>
        /// Image for presentation
        /// </summary>
        public Image Image { get; private set; }

        /// <summary>
        /// Name for presentation
        /// </summary>
        public string LampName { get; private set; }
    }
}
