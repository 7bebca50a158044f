/*
 * Pairs a Geometry with a list of LEO objects and sorts by Geo.SortNo. CompareTo returns 0
 * whenever the comparison throws, such as when either Geo is null.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
    [Serializable()]
    public class DataItem : IComparable<DataItem>
    {
        public List<LEO> LEOList
        {
            get { return m_LEOList; }
            set { m_LEOList = value; }
        }

        public Geometry Geo
        {
            get { return m_Geo; }
            set { m_Geo = value; }
        }

        List<LEO> m_LEOList = new List<LEO>();

        private Geometry m_Geo;

        public int CompareTo(DataItem other)
        {
            try
            {
                return Geo.SortNo.CompareTo(other.Geo.SortNo);
            }
            catch
            {
                return 0;
            }
        }

    }
}
