using System;

namespace Structure
{
    /// <summary>
    /// Size of a light emitting surface as read from a photometric file.
    /// </summary>
    [Serializable]
    public class LeoShapeSize
    {
        /// <summary>
        /// Photometry.GetLeoShapeSize fills Width and Length for 1 and Diameter for 2.
        /// </summary>
        public int Shape2DId { get; set; }

        public decimal X { get; set; }

        public decimal Y { get; set; }

        public decimal Z { get; set; }

        public decimal Width { get; set; }

        public decimal Length { get; set; }

        public decimal Diameter { get; set; }
    }
}
