/*
 * Holds one text value tagged with a language ID, plus a map of translations keyed by other
 * language IDs. It resolves the text for a requested language and sorts instances by their
 * Content.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using StructureEnums;

namespace Structure
{
	[Serializable]
	[System.Diagnostics.DebuggerDisplay("TypeName={TypeName}, Content = {Content}")]
	public class LanguageDependentInformation : Information, System.IComparable<LanguageDependentInformation>
	{
		private int m_LangID = 0;
		private bool m_SaveTranslations = false;
		private Dictionary<int, string> m_Translations = new Dictionary<int, string>();
		private string m_TypeName = String.Empty;

		public LanguageDependentInformation()
		{
			DialDefined = 1;
		}

		public bool SaveTranslations
		{
			get { return m_SaveTranslations; }
			set { m_SaveTranslations = value; }
		}

		public int LangID
		{
			get { return m_LangID; }
			set { m_LangID = value; }
		}

		public Dictionary<int, string> Translations
		{
			get { return m_Translations; }
			set { m_Translations = value; }
		}

		public string TypeName
		{
			get { return m_TypeName; }
			set { m_TypeName = value; }
		}

		#region IComparable<LanguageDependentInformation> Members

		/// <summary>
		/// Orders by Content using string.CompareTo. If either side's Content is null or empty, the
		/// two compare as equal (0).
		/// </summary>
		public int CompareTo(LanguageDependentInformation other)
		{
			if (!String.IsNullOrEmpty(Content) && !String.IsNullOrEmpty(other.Content))
				return Content.CompareTo(other.Content);
			else
			{
				return 0;
			}
		}

		#endregion

		/// <summary>
		/// Returns Content when langID equals LangID, else the translation stored for langID, else
		/// an empty string. Example: LangID 1 with translations {2:"b"} gives "b" for 2 and "" for
		/// 3.
		/// </summary>
		public string GetContent(int langID)
		{
			string ret = string.Empty;
			if (LangID == langID)
				ret = Content;
			else if (Translations.ContainsKey(langID))
				ret = Translations[langID];

			return ret;
		}

		/// <summary>
		/// With returnDefaultValue true, the translations map is checked first and Content is the
		/// fallback, so LangID is never consulted. With false it defers to GetContent(langID),
		/// which can return an empty string.
		/// </summary>
		public string GetContent(int langID, bool returnDefaultValue)
		{
			if(returnDefaultValue)
			{
				string ret;

				if (Translations.ContainsKey(langID))
					ret = Translations[langID];
				else
					ret = Content;

				return ret;
			}
			else
			{
				return GetContent(langID);
			}
		}
	}
}
