/*
 * Carries the name, 2D shape ID and size, position and rotation arrays of one LEO; only the name
 * is set by the constructor, so the arrays stay null until assigned.
 */
namespace Structure
{
    public class LeoGeometryValues
    {
        public LeoGeometryValues(string leoName)
        {
            LeoName = leoName;
        }


        public string LeoName { get; set; }

        public int Shape2DId { get; set; }
        public double[] Size { get; set; }
        public double[] Position { get; set; }
        public double[] Rotation { get; set; }
    }
}
