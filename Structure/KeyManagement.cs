/*
 * Holds a serializable dictionary of string keys mapped to arbitrary objects, plus the selected
 * key name, which starts empty; nothing checks that the selected key is in the dictionary.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
    [Serializable]
    public class KeyManagement
    {
        private Dictionary<string, object> m_Keys = new Dictionary<string, object>();
        private string m_SelectedKey = string.Empty;

        public string SelectedKey
        {
            get { return m_SelectedKey; }
            set { m_SelectedKey = value; }
        }

        public Dictionary<string, object> Keys
        {
            get { return m_Keys; }
            set { m_Keys = value; }
        }
    }
}
