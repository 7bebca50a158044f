using System;
using System.Reflection;
using System.Windows.Forms;
using StructureEnums;

namespace Structure
{
	public class LanguageDependentInformationInstance : LanguageDependentInformation
	{
		public int NodeType
		{
			get;
			set;
		}

		public int NodeSubType
		{
			get;
			set;
		}

		/// <summary>
		/// Copies every public property of obj whose name and type full name match one of ours; obj
		/// must not be null.
		/// </summary>
		public void FillFromObject(object obj)
		{
			Type argType = this.GetType();
			Type objType = obj.GetType();
			//Get the properties of the argument class
			PropertyInfo[] argClassProps = argType.GetProperties();
			//Get the properties of the class to convert from
			PropertyInfo[] objClassProps = objType.GetProperties();

			foreach (PropertyInfo argProp in argClassProps)
			{
				//Now iterate through the properties of the class to convert from
				foreach (PropertyInfo objProp in objClassProps)
				{
					//If the current property of the class to convert from was not found to be the same as the one of the 
					//Argument class then continue with the next prop
					if (argProp.Name == objProp.Name && argProp.PropertyType.FullName == objProp.PropertyType.FullName)
					{
						//Set the value for the current object in the collection
						try
						{
							// Errors from a getter or setter (read-only, no setter) are swallowed,
							// so a partial copy goes unreported.
							argProp.SetValue(this, objProp.GetValue(obj, null), null);
						}
						catch { }

						// Only the first property of obj with a matching name and type is used.
						break;
					}
				}
			}
		}

		#region Overrides

		/// <summary>
		/// Gives "UserDefined" for DialDefined 0, otherwise the enum name of InformationTypeID, or
		/// "DialDefined" if that ID is not in the enum; for example "UserDefined: text".
		/// </summary>
		public override string ToString()
		{
			string result;
			if (this.DialDefined == 0)
			{
				result = "UserDefined";
			}
			else
			{
				bool flag = Enum.IsDefined(typeof(LanguageDependentInfoTypes), this.InformationTypeID);
				if (flag)
				{
					result = ((LanguageDependentInfoTypes)this.InformationTypeID).ToString();
				}
				else
				{
					result = "DialDefined";
				}
			}
			return string.Format("{0}: {1}", result, this.Content);
		}

		#endregion
	}
}
