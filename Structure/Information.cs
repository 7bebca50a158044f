/*
 * A serializable record of one piece of content with an ID, a numeric value and a type ID; both
 * constructors set DialDefined to 1.
 */
using System;

namespace Structure
{
    [Serializable]
    public class Information
    {
        public Information()
        {
            DialDefined = 1;
        }

        public Information(string content)
        {
            ID = -1;
            m_Content = content;
            DialDefined = 1;
        }

        private string m_Content;
        public int ID { get; set; }

        public string Content
        {
            // Null passes through unchanged; trimming here also covers text stored by the
            // constructor, which writes the field directly and skips the setter's trim.
            get { return m_Content == null ? m_Content : m_Content.Trim(); }
            set { m_Content = value == null ? null : value.Trim(); }
        }

        public double NumericContent { get; set; }
        public int InformationTypeID { get; set; }
        public int DialDefined { get; set; }

        public object Tag { get; set; }
    }
}
