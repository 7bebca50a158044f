/*
 * Node of type MountingOptional that holds a list of Mounting objects; the list starts empty and
 * can be replaced whole.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
    [Serializable]
    public class MountingOptional
        : BasicObject
    {
        // save every tray which is an option of an article
        private List<Mounting> m_Mountings = new List<Mounting>();

        public MountingOptional()
        {
            NodeType = (int)StructureEnums.NodeTypes.MountingOptional;
            NodeSubType = 0;
        }

        public List<Mounting> Mountings
        {
            get { return m_Mountings; }
            set { m_Mountings = value; }
        }
    }
}
