/*
 * Serializable holder pairing a node ID with its type and sub type enums; all three are set by the
 * constructor and can be changed afterwards.
 */
using System;
using StructureEnums;

namespace Structure
{
	/// <summary>
	/// Klasse zur Repräsentation eines allgemeinen Knotens.
	/// </summary>
	[Serializable]
	public class Node
	{
		private int m_Id = 0;
		private NodeSubTypes m_SubType;
		private NodeTypes m_Type;

		/// <summary>
		/// No parameterless constructor exists, so every Node is created with all three values.
		/// </summary>
		public Node(int id, NodeTypes type, NodeSubTypes subType)
		{
			m_Id = id;
			m_Type = type;
			m_SubType = subType;
		}

		public int Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public NodeTypes Type
		{
			get { return m_Type; }
			set { m_Type = value; }
		}

		public NodeSubTypes SubType
		{
			get { return m_SubType; }
			set { m_SubType = value; }
		}
	}
}
