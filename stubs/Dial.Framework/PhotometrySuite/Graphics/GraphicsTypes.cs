// Stand-in for the maker's Dial.PhotometrySuite.Graphics library: the drawing
// settings types of the light-distribution charts.
namespace Dial.PhotometrySuite.Graphics
{
    public enum GfxFormat
    {
        Png,
        Xaml
    }

    public enum LineType
    {
        SolidLine,
        DashedLine
    }

    /// <summary>Size of the drawing canvas in pixels.</summary>
    public struct CanvasSize
    {
        public CanvasSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>Dash pattern in line widths; a gap of 0 draws a solid line.</summary>
    public class DashStyle
    {
        public DashStyle(int dash, int gap)
        {
            Dash = dash;
            Gap = gap;
        }

        public int Dash { get; private set; }
        public int Gap { get; private set; }

        public bool IsSolid
        {
            get { return Gap <= 0 || Dash <= 0; }
        }
    }
}
