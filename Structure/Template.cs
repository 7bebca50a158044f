/*
 * Template node holding a list of sub nodes. Its InternalName lives in the inherited m_Infos list,
 * and templates sort by that name.
 */
using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
	public class Template : BasicObject, IComparable<Template>
	{
		private List<Node> m_SubNodes = new List<Node>();

		public Template()
		{
			NodeType = (int)NodeTypes.Template;
		}

		public List<Node> SubNodes
		{
			get { return m_SubNodes; }
			set { m_SubNodes = value; }
		}

		public string InternalName
		{
			// Returns the Content of the first dial-defined InternalName info, or an empty string
			// if there is none.
			get
			{
				string ret = string.Empty;

				foreach (Information info in m_Infos)
				{
					if (info.InformationTypeID == (int)InfoTypes.InternalName && info.DialDefined == (int)LanguageDefinition.DialDefined)
					{
						ret = info.Content;
						break;
					}
				}

				return ret;
			}
			// Updates the first matching info in place. Only when none exists is a new one added,
			// with ID -1, dial-defined and typed InternalName. The new Information is created up
			// front even when it goes unused.
			set
			{
				Information info = new Information();
				bool modified = false;

				foreach (Information inf in m_Infos)
				{
					if (inf.InformationTypeID == (int)InfoTypes.InternalName && inf.DialDefined == (int)LanguageDefinition.DialDefined)
					{
						inf.Content = value;
						modified = true;
						break;
					}
				}

				if (!modified)
				{
					info.Content = value;
					info.ID = -1;
					info.DialDefined = (int)LanguageDefinition.DialDefined;
					info.InformationTypeID = (int)InfoTypes.InternalName;

					m_Infos.Add(info);
				}
			}
		}

		#region IComparable<Template> Members

		/// <summary>
		/// A null other sorts before this template; otherwise InternalName values are compared
		/// case-sensitively using the current culture.
		/// </summary>
		public int CompareTo(Template other)
		{
			if (other == null)
				return 1;

			return string.Compare(InternalName, other.InternalName, false);
		}

		#endregion
	}
}
