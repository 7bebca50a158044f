/*
 * Holds a tree of items under a root object: the root keeps a list of top-level items, and each
 * item keeps its own child list plus back references to its parent item and to the root. Nothing
 * here links these references, so whoever builds the tree must set ParentItem, ParentNode and
 * Level consistently.
 */
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
    public class Hierarchy : BasicFilesObject
    {
        private List<HierarchyItem> m_HierarchyTopLevelItems = new List<HierarchyItem>();

        public int LanguageID
        {
            // Passes 0.0 as the second argument and casts the double result to int, which drops
            // any fractional part.
            get { return (int)GetDialDefinedInfoValue(InfoTypes.LanguageID, 0.0); }
            set { SetDialDefinedInfoValue(InfoTypes.LanguageID, value); }
        }

        public List<HierarchyItem> HierarchyTopLevelItems
        {
            get { return m_HierarchyTopLevelItems; }
            set { m_HierarchyTopLevelItems = value; }
        }
    }

    public class HierarchyItem
    {
        /// <summary>
        /// Starts at -1 until a caller assigns a group.
        /// </summary>
        private int m_GroupID = -1;
        private List<HierarchyItem> m_HierarchyChildItems = new List<HierarchyItem>();

        public List<HierarchyItem> HierarchyChildItems
        {
            get { return m_HierarchyChildItems; }
            set { m_HierarchyChildItems = value; }
        }

        public HierarchyItem ParentItem { get; set; }

        public int ItemID { get; set; }
        public int Level { get; set; }
        public int SortNo { get; set; }
        public HierarchyItemNode ItemNode { get; set; }

        public int GroupID
        {
            get { return m_GroupID; }
            set { m_GroupID = value; }
        }

        public Hierarchy ParentNode { get; set; }
    }

    public class HierarchyItemNode : BasicFilesObject
    {
    }
}
