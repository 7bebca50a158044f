/*
 * Serializable pairing of equipment with a lamp geometry or a module; both IDs start at -1.
 * CompareTo orders first by equipment and, on a tie, puts first the entry whose lamp or module ID
 * equals its equipment's standard lamp ID.
 */
using System;

namespace Structure
{
    [Serializable]
    public class LampData : IComparable<LampData>
    {

        private int m_OptionalID = -1;
        private int m_GeoCombiID = -1;
        private LampGeometry m_Lamp;
        private Equipment m_Equip;
        private Module m_Module;


        public int GeoCombiID
        {
            get { return m_GeoCombiID; }
            set { m_GeoCombiID = value; }
        }

        public LampGeometry Lamp
        {
            get { return m_Lamp; }
            set { m_Lamp = value; }
        }

        public Equipment Equip
        {
            get { return m_Equip; }
            set { m_Equip = value; }
        }

        public int OptionalID
        {
            get { return m_OptionalID; }
            set { m_OptionalID = value; }
        }

        public Module Module
        {
            get { return m_Module; }
            set { m_Module = value; }
        }


        public int CompareTo(LampData other)
        {
            // Any exception, such as a null other or a null Equip, yields 0, so such entries
            // compare as equal.
            try
            {
                int output = Equip.CompareTo(other.Equip);
                if (output == 0)
                {
                    // Default used when neither Lamp nor Module is set; it only matches a
                    // StandardLampID of the same value.
                    int otherValue = Int32.MaxValue;
                    int iValue = Int32.MaxValue;

                    if (Lamp != null)
                        iValue = Lamp.ID;

                    // Module wins: if both are set, the module ID overwrites the lamp ID.
                    if (Module != null)
                        iValue = Module.ID;

                    if (other.Lamp != null)
                        otherValue = other.Lamp.ID;

                    if (other.Module != null)
                        otherValue = other.Module.ID;

                    // Example: this entry's equipment has StandardLampID 7 and its lamp ID is 7,
                    // while the other has standard 7 but lamp ID 9; this entry sorts first with
                    // -1. If both or neither match, output stays 0.
                    if (Equip.StandardLampID == iValue && other.Equip.StandardLampID != otherValue)
                        output = -1;
                    else if (Equip.StandardLampID != iValue && other.Equip.StandardLampID == otherValue)
                        output = 1;
                }

                return (output);
            }
            catch
            {
                return 0;
            }
        }
    }
}
