// Stand-in for the maker's Dial.Graphics library: image scaling and
// image <-> byte array conversion with System.Drawing.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Dial.Graphics
{
    public static class Imaging
    {
        public static Image ScaleImage(Image source, int width, int height)
        {
            var result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (var g = System.Drawing.Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawImage(source, new Rectangle(0, 0, width, height));
            }
            return result;
        }

        public static Image ByteToImage(byte[] content)
        {
            using (var stream = new MemoryStream(content))
            using (var image = Image.FromStream(stream))
                return new Bitmap(image); // detached from the stream
        }

        public static byte[] ImageToByte(Image image)
        {
            var format = image.RawFormat;
            if (format == null || format.Guid == ImageFormat.MemoryBmp.Guid)
                format = ImageFormat.Png;
            using (var stream = new MemoryStream())
            {
                try
                {
                    image.Save(stream, format);
                }
                catch (System.Exception)
                {
                    stream.SetLength(0);
                    image.Save(stream, ImageFormat.Png);
                }
                return stream.ToArray();
            }
        }
    }
}
