using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using PhotometricFunctions;

namespace Structure
{
	/// <summary>
	/// Class which represents a group of objects
	/// </summary>
    [Serializable]
    public class Group : BasicObject, IComparable<Group>
	{
		/// <summary>
		/// Contents of the group
		/// </summary>
		private List<NumberedObject> m_ContentList = new List<NumberedObject>();

		/// <summary>
		/// What LanguageID to use for localization.
		/// </summary>
		[OptionalField]
		private int m_DisplayLanguage;

		/// <summary>
		/// Sort Mode used when sorting groups, default is SortNo and name. Set to NameOnly to sort alphabetically only.
		/// </summary>
		[OptionalField]
		private StructureEnums.SortMode m_SortMode;

		/// <summary>
		/// Gets or sets the sort mode which determines how to sort the group
		/// </summary>
		public StructureEnums.SortMode SortMode
		{
			// m_SortMode and m_DisplayLanguage carry OptionalField. Data serialized without them
			// loads both as 0, which means the enum's zero member and language 0.
			get { return m_SortMode; }
			set { m_SortMode = value; }
		}

		/// <summary>
		/// Gets or sets the content list of the group. A group is a collection of objects, which then can be sorted or potensially something else that can be extracted from being in a group.
		/// </summary>
		public List<NumberedObject> ContentList
		{
			get { return m_ContentList; }
			set { m_ContentList = value; }
		}

		/// <summary>
		/// Gets the name of the group as a string. Is same as ToString()
		/// </summary>
		public string NameString
		{
			get { return ToString(); }
		}

		/// <summary>
		/// Gets the sort number of the group. This is the numeric representation of a group which is used when sorting groups
		/// </summary>
		public override int SortNo
		{
			get
			{
				Information sortNoInfo = null;

				// Only the first dial-defined SORTORDER entry counts and later ones are ignored.
				// Without one, the group sorts as 0.
				foreach (NumberedObject objectContent in this.m_ContentList)
				{
					if ((objectContent.Content is Information) && ((Information)objectContent.Content).InformationTypeID == (int)StructureEnums.InfoTypes.SORTORDER
						&& ((Information)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined)
					{
						sortNoInfo = (Information)objectContent.Content;
						break;
					}
				}

				if (sortNoInfo == null)
				{
					return 0;
				}
				else
				{
					// Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
					// Values outside the int range throw OverflowException.
					return System.Convert.ToInt32(sortNoInfo.NumericContent);
				}
			}
		}

		/// <summary>
		/// Gets or sets the description of the group. The description is language dependent, and is the contents of a longer more descriptive nature. Usually used with the group in histories etc.
		/// </summary>
		public LanguageDependentInformation Description
		{
			get
			{
				LanguageDependentInformation descriptionInfo = null;

				foreach (NumberedObject objectContent in this.m_ContentList)
				{
					if (objectContent.Content is LanguageDependentInformation
						&& ((LanguageDependentInformation)objectContent.Content).InformationTypeID == (int)StructureEnums.InfoTypes.DESCRIPTION
						&& ((LanguageDependentInformation)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined)
					{
						descriptionInfo = (LanguageDependentInformation)objectContent.Content;
						break;
					}
				}

				return descriptionInfo;
			}
			set
			{
				bool contentFound = false;

				// Only an existing dial-defined DESCRIPTION entry is replaced. Otherwise a new
				// entry with SortNo 0 is appended, even when value is null.
				foreach (NumberedObject objectContent in this.m_ContentList)
				{
					if (objectContent.Content is LanguageDependentInformation
						&& ((LanguageDependentInformation)objectContent.Content).InformationTypeID == (int)StructureEnums.InfoTypes.DESCRIPTION
						&& ((LanguageDependentInformation)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined)
					{
						// value is not checked for type or flags. A later get finds it only if it
						// is itself a dial-defined DESCRIPTION.
						objectContent.Content = value;

						contentFound = true;
						break;
					}
				}

				if (contentFound == false)
				{
					NumberedObject numberedObject = new NumberedObject();
					numberedObject.SortNo = 0;
					numberedObject.Content = value;

					this.m_ContentList.Add(numberedObject);
				}
			}
		}

		/// <summary>
		/// Gets or sets the first picture File object. The File type is GroupPicture. SortNo of this NumberedObject is always 0.
		/// </summary>
		public File Picture1
		{
			get
			{
				File picture1 = null;

				// Both pictures are File entries with NodeSubType GroupPicture. They are told
				// apart only by the entry's SortNo: 0 here and 1 for Picture2.
				foreach (NumberedObject objectContent in this.m_ContentList)
				{
					if (objectContent.Content is File && objectContent.Content != null &&
						((File)objectContent.Content).NodeSubType == (int)StructureEnums.DialFileTypes.GroupPicture
						&& objectContent.SortNo == 0)
					{
						picture1 = (File)objectContent.Content;
						break;
					}
				}

				return picture1;
			}
			set
			{
				if (value != null && value.NodeSubType != (int)StructureEnums.DialFileTypes.GroupPicture)
				{
					throw new ArgumentException("File must have NodeSubType PictureGroup");
				}

				bool contentFound = false;

				// The getter takes the first match and this loop the last. They address the same
				// entry only while each picture slot holds at most one entry.
				for (int index = this.m_ContentList.Count - 1; index >= 0; --index)
				{
					NumberedObject objectContent = this.m_ContentList[index];

					if (objectContent.Content is File && objectContent.Content != null &&
						((File)objectContent.Content).NodeSubType == (int)StructureEnums.DialFileTypes.GroupPicture
						&& objectContent.SortNo == 0)
					{
						if (value != null)
						{
							objectContent.Content = value;

							contentFound = true;
						}
						else
						{
							// Null removes the picture. The loop exits right after, so removing
							// during iteration skips nothing.
							this.m_ContentList.Remove(objectContent);
						}

						break;
					}
				}

				// Append only when nothing was replaced. A null with no existing picture leaves
				// the list unchanged.
				if (!contentFound && value != null)
				{
					NumberedObject numberedObject = new NumberedObject();
					numberedObject.SortNo = 0;
					numberedObject.Content = value;

					this.m_ContentList.Add(numberedObject);
				}
			}
		}

		/// <summary>
		/// Gets or sets the second picture File object. The File type is  GroupPicture. SortNo of this NumberedObject is always 1.
		/// </summary>
		public File Picture2
		{
			get
			{
				File picture2 = null;

				foreach (NumberedObject objectContent in this.m_ContentList)
				{
					if (objectContent.Content is File && objectContent.Content != null &&
						((File)objectContent.Content).NodeSubType == (int)StructureEnums.DialFileTypes.GroupPicture
						&& objectContent.SortNo == 1)
					{
						picture2 = (File)objectContent.Content;
						break;
					}
				}

				return picture2;
			}
			set
			{
				if (value != null && value.NodeSubType != (int)StructureEnums.DialFileTypes.GroupPicture)
				{
					throw new ArgumentException("File must have NodeSubType PictureGroup");
				}

				bool contentFound = false;

				// Same rules as Picture1, for the slot with SortNo 1.
				for (int index = this.m_ContentList.Count - 1; index >= 0; --index)
				{
					NumberedObject objectContent = this.m_ContentList[index];

					if (objectContent.Content is File && objectContent.Content != null && 
						((File)objectContent.Content).NodeSubType == (int)StructureEnums.DialFileTypes.GroupPicture
						&& objectContent.SortNo == 1)
					{
						if (value != null)
						{
							objectContent.Content = value;

							contentFound = true;
						}
						else
						{
							this.m_ContentList.Remove(objectContent);
						}

						break;
					}
				}

				if (!contentFound && value != null)
				{
					NumberedObject numberedObject = new NumberedObject();
					numberedObject.SortNo = 1;
					numberedObject.Content = value;

					this.m_ContentList.Add(numberedObject);
				}
			}
		}

		/// <summary>
		/// Gets or sets the Guid for the object used when updateing Luminaires.
		/// </summary>
		public string UpdateGUID
		{
			get
			{
				// -1 accepts an entry with any SortNo, while the setter always writes SortNo 0.
				// Returns an empty string when no entry exists.
				return GetDialDefinedInfoValueNO(StructureEnums.InfoTypes.UPDATEGUID, string.Empty, -1);
			}
			set
			{
				SetDialDefinedInfoValueNO(StructureEnums.InfoTypes.UPDATEGUID, value, 0);
			}
		}

		/// <summary>
		/// Gets or sets the language used for displaying information of the group
		/// </summary>
		public int DisplayLanguage
		{
			get { return m_DisplayLanguage; }
			set { m_DisplayLanguage = value; }
		}

		/// <summary>
		/// Method for comparing two group objects, used in the sort.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public int CompareTo(Group other)
		{
			// Only this group's SortMode is consulted, not other's, and other must be non-null.
			// Ties and NameOnly use string.CompareTo, which is culture-sensitive.
			switch (SortMode)
			{
				case StructureEnums.SortMode.SortNoFirst:
					if (SortNo > other.SortNo)
					{
						return 1;
					}
					else if (SortNo < other.SortNo)
					{
						return -1;
					}
					else
					{
						return this.ToString().CompareTo(other.ToString());
					}				
				
				case StructureEnums.SortMode.NameOnly:
					return this.ToString().CompareTo(other.ToString());
				
				default:
					// Any mode besides the two handled throws, so a sort that reaches such a group
					// fails.
					throw new ArgumentException("SortMode");
			}
		}

		/// <summary>
		/// Gets the named based on LanguageId
		/// </summary>
		/// <param name="langID">Language ID of the name to retrieve</param>
		/// <returns></returns>
		public string GetName(int langID)
		{
			LanguageDependentInformation objectName = null;

			// Only the first dial-defined NAME entry is read. Other languages come from its
			// Translations, not from separate entries.
			foreach (NumberedObject objectContent in this.m_ContentList)
			{
				if (objectContent.Content is LanguageDependentInformation
					&& ((LanguageDependentInformation)objectContent.Content).InformationTypeID == (int)StructureEnums.InfoTypes.NAME
					&& ((LanguageDependentInformation)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined)
				{
					objectName = (LanguageDependentInformation)objectContent.Content;
					break;
				}
			}

			// No name, so we return string.empty
			if (objectName == null)
			{
				return string.Empty;
			}

			string nameString = string.Empty;

			// Returns empty when langID is neither the primary LangID nor a translation key, the
			// same as having no name.
			if (objectName.LangID == langID)
			{
				nameString = objectName.Content;
			}
			else if (objectName.Translations.ContainsKey(langID))
			{
				nameString = objectName.Translations[langID];
			}

			return nameString;
		}

		/// <summary>
		/// Gets the name of the group as a LanguageDependentInformation object
		/// </summary>
		/// <returns></returns>
		public LanguageDependentInformation GetNameLDI()
		{
			LanguageDependentInformation objectName = new LanguageDependentInformation();

			foreach (NumberedObject objectContent in this.m_ContentList)
			{
				if (objectContent.Content is LanguageDependentInformation
					&& ((LanguageDependentInformation)objectContent.Content).InformationTypeID == (int)StructureEnums.InfoTypes.NAME
					&& ((LanguageDependentInformation)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined)
				{
					objectName = (LanguageDependentInformation)objectContent.Content;
					// Tag holds { ID, NodeSubType } in that order. When no name exists, a new
					// default object is returned without this Tag.
					objectName.Tag = new int[] { ID, NodeSubType };
					break;
				}
			}

			return objectName;
		}

		/// <summary>
		/// Gets the group in printable string form.
		/// </summary>
		/// <returns>String representation of the group</returns>
		public override string ToString()
		{
			// Returns the name of the object in the display language. If there
			// is none, the name in language 0 is returned
			if (this.GetName(DisplayLanguage) == string.Empty)
			{
				// The fallback also applies when a display-language name exists but is empty. The
				// result can still be empty.
				return this.GetName(0);
			}
			else
			{
				return this.GetName(DisplayLanguage);
			}
		}

		/// <summary>
		/// Sets the value of a predefined info i.e. one that has a certain fixed type.
		/// </summary>
		/// <param name="infoType">Type of the information</param>
		/// <param name="content">Content of the information</param>
		/// <param name="sortNumber">Sort number which is the discriminator when several objects are predefined</param>
		protected void SetDialDefinedInfoValueNO(StructureEnums.InfoTypes infoType, string content, int sortNumber)
		{
			bool contentFound = false;

			// Matching ignores SortNo and skips LanguageDependentInformation. Only the first entry
			// of this type is updated, and its SortNo is overwritten with sortNumber.
			foreach (NumberedObject objectContent in this.m_ContentList)
			{
				if (objectContent.Content is Information && !(objectContent.Content is LanguageDependentInformation)
					&& ((Information)objectContent.Content).InformationTypeID == (int)infoType
					&& ((Information)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined)
				{
					((Information)objectContent.Content).Content = content;
					((Information)objectContent.Content).NumericContent = 0;
					objectContent.SortNo = sortNumber;
					contentFound = true;
					break;
				}
			}

			if (contentFound == false)
			{
				// The two overloads clear each other's field. This one zeroes NumericContent, and
				// the numeric one empties Content.
				Information information = new Information();
				information.DialDefined = (int)StructureEnums.DialDefined.DialDefined;
				information.InformationTypeID = (int)infoType;
				information.NumericContent = 0;
				information.Content = content;

				NumberedObject numberedObject = new NumberedObject();
				numberedObject.SortNo = sortNumber;
				numberedObject.Content = information;

				this.m_ContentList.Add(numberedObject);
			}
		}

		/// <summary>
		/// Sets the value of a predefined info i.e. one that has a certain fixed type.
		/// </summary>
		/// <param name="infoType">Type of the information</param>
		/// <param name="numericContent">Numeric Content of the information</param>
		/// <param name="sortNumber">Sort number which is the discriminator when several objects are predefined</param>
		protected void SetDialDefinedInfoValueNO(StructureEnums.InfoTypes infoType, double numericContent, int sortNumber)
		{
			bool contentFound = false;

			foreach (NumberedObject objectContent in this.m_ContentList)
			{
				if (objectContent.Content is Information && !(objectContent.Content is LanguageDependentInformation)
					&& ((Information)objectContent.Content).InformationTypeID == (int)infoType
					&& ((Information)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined)
				{
					((Information)objectContent.Content).Content = string.Empty;
					((Information)objectContent.Content).NumericContent = numericContent;
					objectContent.SortNo = sortNumber;
					contentFound = true;
					break;
				}
			}

			if (contentFound == false)
			{
				Information information = new Information();
				information.DialDefined = (int)StructureEnums.DialDefined.DialDefined;
				information.InformationTypeID = (int)infoType;
				information.NumericContent = numericContent;
				information.Content = string.Empty;

				NumberedObject numberedObject = new NumberedObject();
				numberedObject.SortNo = sortNumber;
				numberedObject.Content = information;

				this.m_ContentList.Add(numberedObject);
			}
		}

		/// <summary>
		/// Gets the value of a predefined info i.e. one that has a certain fixed type.
		/// </summary>
		/// <param name="infoType">Type of the information</param>
		/// <param name="defaultValue">Default value to be returned if object does not contain an information of this type</param>
		/// <param name="sortNumber">Sort number which is the discriminator when several objects are predefined</param>
		/// <returns></returns>
		protected string GetDialDefinedInfoValueNO(StructureEnums.InfoTypes infoType, string defaultValue, int sortNumber)
		{
			// sortNumber -1 matches any SortNo; otherwise the entry's SortNo must equal it. The
			// first match wins.
			foreach (NumberedObject objectContent in this.m_ContentList)
			{
				if (objectContent.Content is Information && !(objectContent.Content is LanguageDependentInformation)
					   && ((Information)objectContent.Content).InformationTypeID == (int)infoType
					   && ((Information)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined
					   && (objectContent.SortNo == sortNumber || sortNumber == -1))
				{
					return ((Information)objectContent.Content).Content;
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Gets the value of a predefined info i.e. one that has a certain fixed type.
		/// </summary>
		/// <param name="infoType">Type of the information</param>
		/// <param name="defaultValue">Default value to be returned if object does not contain an information of this type</param>
		/// <param name="sortNumber">Sort number which is the discriminator when several objects are predefined</param>
		/// <returns></returns>
		protected double GetDialDefinedInfoValueNO(StructureEnums.InfoTypes infoType, double defaultValue, int sortNumber)
		{
			foreach (NumberedObject objectContent in this.m_ContentList)
			{
				if (objectContent.Content is Information && !(objectContent.Content is LanguageDependentInformation)
					&& ((Information)objectContent.Content).InformationTypeID == (int)infoType
					&& ((Information)objectContent.Content).DialDefined == (int)StructureEnums.DialDefined.DialDefined
					&& (objectContent.SortNo == sortNumber || sortNumber == -1))
				{
					// Reads NumericContent even if the entry was last set through the string
					// overload, which left it at 0.
					return (double)((Information)objectContent.Content).NumericContent;
				}
			}
			return defaultValue;        
        }
	}
}
