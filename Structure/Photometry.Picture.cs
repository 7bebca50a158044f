using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

// ReSharper disable once CheckNamespace
namespace Structure
{
    /// <summary>
    /// File formats a picture can be encoded in.
    /// </summary>
    public enum ImageFileFormat
    {
        JPG
    }

    public partial class Photometry
    {
        /// <summary>
        /// The light distribution picture of this photometry, pictureSize x pictureSize pixels,
        /// encoded in the given format; null if the photometry can't be read.
        /// </summary>
        public Image GetPictureAsImage(int pictureSize, ImageFileFormat format)
        {
            if (FileContent == null)
                return null;
            Image picture = Helper.GetLdcImage(FileContent, pictureSize);
            if (picture == null)
                return null;
            // The JPEG round trip gives an image that does not depend on picture, which is
            // disposed at the end of the block. The stream stays open because Image.FromStream
            // needs it for as long as the image is used.
            using (picture)
            {
                var stream = new MemoryStream();
                picture.Save(stream, ImageFormat.Jpeg);
                stream.Position = 0;
                return Image.FromStream(stream);
            }
        }
    }
}
