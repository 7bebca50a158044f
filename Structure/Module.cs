/*
 * Module node derived from Geometry. It owns lists of child geometries and channels, keeps its
 * total load as a dial-defined info value, and keeps its name as a dial-defined language-dependent
 * entry.
 */
using System;
using System.Collections.Generic;
using StructureEnums;

namespace Structure
{
	[Serializable]
	public class Module : Geometry
	{
		private List<Channel> m_Channels = new List<Channel> ();
		private List<Geometry> m_Geometries = new List<Geometry> ();
		public Module ()
			: base ()
		{
			NodeType = (int)NodeTypes.Module;
		}

		public List<Geometry> Geometries
		{
			get { return m_Geometries; }
			set { m_Geometries = value; }
		}

		public List<Channel> Channels
		{
			get { return m_Channels; }
			set { m_Channels = value; }
		}

		public double TotalLoad
		{
			// Backed by the TotalWatt info; 0.0 is the default passed to the getter.
			get { return GetDialDefinedInfoValue(StructureEnums.InfoTypes.TotalWatt, 0.0); }
			set { SetDialDefinedInfoValue(StructureEnums.InfoTypes.TotalWatt, value); }
		}

		public LanguageDependentInformation Name
		{
			get { return GetDialDefinedLDI (LanguageDependentInfoTypes.ObjectName); }
			// Accepts only a non-null LDI whose type is ObjectName and whose DialDefined equals
			// LanguageDefinition.DialDefined. Anything else throws ArgumentException before the
			// stored entry is touched.
			set
			{
				if (value != null && value.InformationTypeID == (int)LanguageDependentInfoTypes.ObjectName && value.DialDefined == (int)LanguageDefinition.DialDefined)
					SetDialDefinedLDI (value);
				else
					throw new ArgumentException (@"The LDI is null, has the wrong information type or is not dialdefined!");
			}
		}

		/// <summary>
		/// Per-language text of the same ObjectName entry that Name exposes as a whole.
		/// </summary>
		public string GetName (int langID)
		{
			return GetDialDefinedLDIString (LanguageDependentInfoTypes.ObjectName, langID);
		}

		public void SetName (int langID, string name)
		{
			SetDialDefinedLDIString (LanguageDependentInfoTypes.ObjectName, langID, name);
		}
	}
}
