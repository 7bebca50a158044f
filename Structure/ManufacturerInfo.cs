/*
 * Manufacturer node built on BasicFilesObject. The constructor tags the node type and sub type.
 * InternalName is kept as a dial-defined info entry. Name, address, description, email, URL,
 * database version and release note are kept per language through the base class's dial-defined
 * language-dependent helpers. Logo and picture live in the inherited m_Files list and are told
 * apart by the picture category, node sub type 29 or 30, and the file's LanguageID, so each
 * language can hold its own.
 */
using System;
using StructureEnums;
using DBI;

namespace Structure
{
	[Serializable]
	public class ManufacturerInfo : BasicFilesObject
	{
		public ManufacturerInfo()
			: base()
		{
			NodeType = (int)NodeTypes.Manufacturer;
			NodeSubType = (int)NodeSubTypes.NoSubType;
		}

		public string InternalName
		{
			// Reads the dial-defined InternalName info, passing an empty string as the default.
			get { return GetDialDefinedInfoValue(InfoTypes.InternalName, string.Empty); }
			set { SetDialDefinedInfoValue(InfoTypes.InternalName, value); }
		}

		/// <summary>
		/// Returns the first non-null picture file in m_Files with sub type 29 and the given
		/// language, or null if none matches.
		/// </summary>
		public File GetLogo(int langID)
		{
			foreach (File file in m_Files)
				if (file != null && file.FileCategory == (int)FileCategories.PictureFile && file.NodeSubType == 29 && file.LanguageID == langID) // ManufacturerLogo
					return file;
			return null;
		}

		/// <summary>
		/// Overwrites every matching entry (picture category, sub type 29, same language), not just
		/// the first; file is appended only when nothing matched. The category, sub type and
		/// language of file itself are not checked, so a later GetLogo finds it only if they match.
		/// </summary>
		public void SetLogo(int langID, File file)
		{
			bool replaced = false;
			for (int i = 0; i < m_Files.Count; i++)
				if (m_Files[i] != null && m_Files[i].FileCategory == (int)FileCategories.PictureFile && m_Files[i].NodeSubType == 29 && m_Files[i].LanguageID == langID) // ManufacturerLogo
				{
					m_Files[i] = file;
					replaced = true;
				}
			if (!replaced)
				m_Files.Add(file);
		}

		/// <summary>
		/// Same lookup as GetLogo, but for sub type 30.
		/// </summary>
		public File GetPicture(int langID)
		{
			foreach (File file in m_Files)
				if (file != null && file.FileCategory == (int)FileCategories.PictureFile && file.NodeSubType == 30 && file.LanguageID == langID) // ManufacturerPicture
					return file;
			return null;
		}

		/// <summary>
		/// Same replace-or-append rule as SetLogo, for sub type 30; all matching duplicates are
		/// overwritten.
		/// </summary>
		public void SetPicture(int langID, File file)
		{
			bool replaced = false;
			for (int i = 0; i < m_Files.Count; i++)
				if (m_Files[i] != null && m_Files[i].FileCategory == (int)FileCategories.PictureFile && m_Files[i].NodeSubType == 30 && m_Files[i].LanguageID == langID) // ManufacturerPicture
				{
					m_Files[i] = file;
					replaced = true;
				}
			if (!replaced)
				m_Files.Add(file);
		}

		/// <summary>
		/// Each Get/Set pair below maps one LanguageDependentInfoTypes value to a per-language
		/// string through the dial-defined LDI helpers.
		/// </summary>
		public void SetAdress(int langID, string address)
		{
			SetDialDefinedLDIString(LanguageDependentInfoTypes.Adress, langID, address);
		}

		public string GetAdress(int langID)
		{
			return GetDialDefinedLDIString(LanguageDependentInfoTypes.Adress, langID);
		}

		public string GetName(int langID)
		{
			return GetDialDefinedLDIString(LanguageDependentInfoTypes.ObjectName, langID);
		}

		public void SetName(int langID, string name)
		{
			SetDialDefinedLDIString(LanguageDependentInfoTypes.ObjectName, langID, name);
		}

		public string GetDBVersion(int langID)
		{
			return GetDialDefinedLDIString(LanguageDependentInfoTypes.DatabaseVersion, langID);
		}

		public void SetDBVersion(int langID, string databaseVersion)
		{
			SetDialDefinedLDIString(LanguageDependentInfoTypes.DatabaseVersion, langID, databaseVersion);
		}

		public string GetDescription(int langID)
		{
			return GetDialDefinedLDIString(LanguageDependentInfoTypes.Description, langID);
		}

		public void SetDescription(int langID, string description)
		{
			SetDialDefinedLDIString(LanguageDependentInfoTypes.Description, langID, description);
		}

		public string GetEmailAdress(int langID)
		{
			return GetDialDefinedLDIString(LanguageDependentInfoTypes.EmailAdress, langID);
		}

		public void SetEmailAdress(int langID, string emailAdress)
		{
			SetDialDefinedLDIString(LanguageDependentInfoTypes.EmailAdress, langID, emailAdress);
		}

		public string GetURL(int langID)
		{
			return GetDialDefinedLDIString(LanguageDependentInfoTypes.URL, langID);
		}

		public void SetURL(int langID, string url)
		{
			SetDialDefinedLDIString(LanguageDependentInfoTypes.URL, langID, url);
		}

		public string GetReleaseNote(int langID)
		{
			return GetDialDefinedLDIString(LanguageDependentInfoTypes.ReleaseNote, langID);
		}

		public void SetReleaseNote(int langID, string text)
		{
			SetDialDefinedLDIString(LanguageDependentInfoTypes.ReleaseNote, langID, text);
		}
	}
}
