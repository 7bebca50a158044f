using System;

namespace Structure
{
    /// <summary>
    /// Represents the update file on the update server,
    /// which holds all current update informations and also the apps checksum. Version 1.0
    /// </summary>
    [Serializable]
    public class UpdateInformation
    {
        /// <summary>
        /// Gets or Sets the version number of the last and latest update
        /// </summary>
        public string Version = string.Empty;
        /// <summary>
        /// Gets or Sets the priority number - determines how important the update is
        /// </summary>
        public int Priority = 5;
        /// <summary>
        /// Gets or Sets an update information text
        /// </summary>
        public string Text = string.Empty;
        /// <summary>
        /// Gets or Sets the link to the latest app version file
        /// </summary>
        public string UpdateURL = string.Empty;
        /// <summary>
        /// Gets or Sets the app&apos;s checksum of the current version
        /// </summary>
        public string CheckSum = string.Empty;
    }

    /// <summary>
    /// Represents the update file on the update server,
    /// which holds all current update informations and also the apps checksum. Version 2.0
    /// </summary>
    [Serializable]
    public class UpdateInformation2 : UpdateInformation
    {
        /// <summary>
        /// Gets or Sets the ExtendedSettings using the ToolSettings structure
        /// </summary>
        public ToolSettings ExtendedSettings = new ToolSettings();

    }
    /// <summary>
    /// Represents the update file on the update server,
    /// which holds all current update informations and also the apps checksum. Version 2.0
    /// </summary>
    [Serializable]
    public class UpdateInformation2b : UpdateInformation
    {
        /// <summary>
        /// Keys and Values are parallel arrays, where Values[i] holds the option named Keys[i].
        /// Both are null until the first SetOption or after ClearOptions.
        /// </summary>
        string[] Keys;
        object[] Values;

        /// <summary>
        /// Returns null both for an unknown key and for a key stored with a null value, so callers
        /// cannot tell these apart.
        /// </summary>
        public object GetOption(string key)
        {
            if (Keys != null && Values != null)
            {
                for (int i = 0; i < Keys.Length; i++)
                {
                    // String == is ordinal and case-sensitive, and a null key matches an entry
                    // stored under null.
                    if (Keys[i] == key)
                    {
                        return Values[i];
                    }
                }
            }
            return null;
        }

        public void SetOption(string key, object value)
        {
            if (Keys != null && Values != null)
            {
                for (int i = 0; i < Keys.Length; i++)
                {
                    if (Keys[i] == key)
                    {
                        Values[i] = value;
                        // An existing key is overwritten in place, so SetOption never creates
                        // duplicate keys.
                        return;
                    }
                }
            }
            string[] newKeys;
            object[] newValues;
            if (Keys != null && Values != null)
            {
                // Each new key copies both arrays into ones a slot longer. For example, two stored
                // options grow to three, with the new one at index 2.
                newKeys = new string[Keys.LongLength + 1];
                newValues = new object[Values.LongLength + 1];
                Keys.CopyTo(newKeys, 0);
                Values.CopyTo(newValues, 0);
            }
            else
            {
                newKeys = new string[1];
                newValues = new object[1];
            }
            newKeys[newKeys.Length - 1] = key;
            newValues[newValues.Length - 1] = value;
            Keys = newKeys;
            Values = newValues;
        }

        /// <summary>
        /// Afterwards GetOption returns null for every key.
        /// </summary>
        public void ClearOptions()
        {
            Keys = null;
            Values = null;
        }

    }
}
