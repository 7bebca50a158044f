/*
 * Treats two File objects as equal when both ID and Checksum match; hashing uses Checksum alone,
 * which equal files share.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
    [Serializable]
    public class FileComparer : IEqualityComparer < File >
    {
        #region IFileEqualityComparer Members

        public bool Equals(File x, File y)
        {
            return (x.ID == y.ID && x.Checksum == y.Checksum);
        }

        public int GetHashCode(File file)
        {
            return file.Checksum.GetHashCode();

        }
        #endregion
    }
}
