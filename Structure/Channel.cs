/*
 * Models a channel node that holds a list of geometries and exposes the first lamp geometry and
 * the first equipment entry as properties; setting either replaces that entry in place or appends
 * to the list. Its internal name is stored as an info value and its display name as a
 * language-dependent string in the BasicFilesObject base, and channels order by SortNo.
 */
using System;
using System.Collections.Generic;

using StructureEnums;

namespace Structure
{
    [Serializable]
    public class Channel : BasicFilesObject, IComparable<Channel>
    {
        /// <summary>
        /// Starts as an empty list so Lamp and Equipment can be read on a new channel; the
        /// Geometries setter replaces the whole list.
        /// </summary>
        private List<Geometry> m_Geometries = new List<Geometry>();

        public Channel()
        {
            NodeType = (int)NodeTypes.Channel;
        }

        public List<Geometry> Geometries
        {
            get
            {
                return m_Geometries;
            }
            set
            {
                m_Geometries = value;
            }
        }

        public string InternalName
        {
            get
            {
                return GetDialDefinedInfoValue(InfoTypes.ChannelInternalName, String.Empty);
            }

            set
            {
                SetDialDefinedInfoValue(InfoTypes.ChannelInternalName, value);
            }
        }

        /// <summary>
        /// Returns the first entry of type LampGeometry, skipping nulls, or null when the list
        /// holds none.
        /// </summary>
        public LampGeometry Lamp
        {
            get
            {
                for (int i = 0; i < m_Geometries.Count; i++)
                {
                    if (m_Geometries[i] != null && m_Geometries[i] is LampGeometry)
                    {
                        return (LampGeometry)m_Geometries[i];
                    }
                }
                return null;
            }
            set
            {
                // Replaces the first LampGeometry in place, keeping its position and leaving any
                // later lamp entries untouched; if none exists, the value is appended at the end.
                bool isAssigned = false;
                for (int i = 0; i < m_Geometries.Count; i++)
                {
                    if (m_Geometries[i] != null && m_Geometries[i] is LampGeometry)
                    {
                        m_Geometries[i] = (Geometry)value;
                        isAssigned = true;
                        break;
                    }
                }

                if (!isAssigned)
                {
                    if (m_Geometries == null)
                    {
                        m_Geometries = new List<Geometry>();
                    }
                    m_Geometries.Add((Geometry)value);
                }
            }
        }

        /// <summary>
        /// Applies the same first-match rules as Lamp to Equipment entries, which share the one
        /// geometry list.
        /// </summary>
        public Equipment Equipment
        {
            get
            {
                for (int i = 0; i < m_Geometries.Count; i++)
                {
                    if (m_Geometries[i] != null && m_Geometries[i] is Equipment)
                    {
                        return (Equipment)m_Geometries[i];
                    }
                }
                return null;
            }
            set
            {
                bool isAssigned = false;
                for (int i = 0; i < m_Geometries.Count; i++)
                {
                    if (m_Geometries[i] != null && m_Geometries[i] is Equipment)
                    {
                        m_Geometries[i] = (Geometry)value;
                        isAssigned = true;
                        break;
                    }
                }

                if (!isAssigned)
                {
                    if (m_Geometries == null)
                    {
                        m_Geometries = new List<Geometry>();
                    }
                    m_Geometries.Add((Geometry)value);
                }
            }
        }

        #region IComparable<Channel> Members

        /// <summary>
        /// Orders channels by ascending SortNo, so 2 comes before 5; any exception, such as from a
        /// null other, makes the two compare equal.
        /// </summary>
        public int CompareTo(Channel other)
        {
            try
            {
                return SortNo.CompareTo(other.SortNo);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Set the display name for the language with the given ID
        /// </summary>
        /// <param name="langID"></param>
        /// <param name="name"></param>
        public void SetDisplayName(int langID, string name)
        {
            SetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleName, langID, name);
        }

        /// <summary>
        /// Gets the display name in the language with the given ID
        /// </summary>
        /// <param name="langID">The language ID</param>
        /// <returns>The requested display name</returns>
        public String GetDisplayName(int langID)
        {
            return GetDialDefinedLDIString(LanguageDependentInfoTypes.ArticleName, langID);
        }

        #endregion
    }
}
