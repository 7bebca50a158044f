/*
 * Serializable mounting description holding a type, height, default distance and a DialDefined
 * flag that starts as dial-defined. Instances sort by the inherited SortNo.
 */
using System;

namespace Structure
{
	[Serializable]
	public class Mounting : BasicObject, IComparable<Mounting>
	{
		private int m_DialDefined = (int)StructureEnums.LanguageDefinition.DialDefined;
		/// <summary>
		/// -1 is the initial value, held until an ID is assigned.
		/// </summary>
		private int m_MountingInfoID = -1;
		private double m_DefaultDistance;
		private int m_DialuxMountingType;
		private double m_MountingHeight;
		private int m_MountingType;

		public int DialDefined
		{
			get { return m_DialDefined; }
			set { m_DialDefined = value; }
		}
		public int MountingInfoID
		{
			get { return m_MountingInfoID; }
			set { m_MountingInfoID = value; }
		}

		public int MountingType
		{
			get { return m_MountingType; }
			set { m_MountingType = value; }
		}

		public double MountingHeight
		{
			get { return m_MountingHeight; }
			set { m_MountingHeight = value; }
		}

		public double DefaultDistance
		{
			get { return m_DefaultDistance; }
			set { m_DefaultDistance = value; }
		}

		public int DialuxMountingType
		{
			get { return m_DialuxMountingType; }
			set { m_DialuxMountingType = value; }
		}

		#region IComparable<Mounting> Members

		/// <summary>
		/// Ascending order by the base class's SortNo; equal numbers compare as 0.
		/// </summary>
		public int CompareTo(Mounting other)
		{
			return SortNo.CompareTo(other.SortNo);
		}

		#endregion
	}
}
