/*
 * Holds the outcome of one check: a pass/fail Result, texts for name, details, message and
 * suggestions, the Windows Forms tree nodes found incorrect, and an untyped extra payload. All
 * properties are plain get/set wrappers over private fields, with no validation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Structure
{
    [Serializable]
    public class CheckInfo
    {
        public bool Result
        {
            get
            {
                return m_Result;
            }
            set
            {
                m_Result = value;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        public string Details
        {
            get
            {
                return m_Details;
            }
            set
            {
                m_Details = value;
            }
        }

        public string Message
        {
            get
            {
                return m_Message;
            }
            set
            {
                m_Message = value;
            }
        }

        public string Suggestions
        {
            get
            {
                return m_Suggestions;
            }
            set
            {
                m_Suggestions = value;
            }
        }

        /// <summary>
        /// A public field rather than a property, initialised to an empty list so callers can add
        /// nodes directly.
        /// </summary>
        public List<TreeNode> IncorrectNodes = new List<TreeNode>();
        
        public object AdditionalInfo
        {
            get
            {
                return m_AdditionalInfo;
            }
            set
            {
                m_AdditionalInfo = value;
            }
        }

        private bool m_Result;
        private string m_Name;
        private string m_Details;
        private string m_Message;
        private string m_Suggestions;
        private object m_AdditionalInfo;

    }
}
