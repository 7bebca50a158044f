/*
 * Holds data for a node: an ID, type and sub type strings, tooltip text and icon, a list of
 * ancestor IDs and a list of error messages. Both constructors create empty lists and set the icon
 * to None, so neither list is null right after construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Structure
{
	class NodeInfo
	{
		public NodeInfo(int id){
			Ancestors = new List<int>();
			ErrorList = new List<string>();
			TTIcon = ToolTipIcon.None;
			ID = id;
		}
		public NodeInfo(int id, string type)
		{
			Ancestors = new List<int>();
			ErrorList = new List<string>();
			TTIcon = ToolTipIcon.None;
			ID = id;
			this.Type = type;
		}
		public int ID { get; set; }
		public string Type { get; set; }
		public string SubType { get; set; }
		public string ToolTipText { get; set; }
		public ToolTipIcon TTIcon { get; set; }
		/// <summary>
		/// The field initializer runs before either constructor, and the constructor then replaces
		/// the list with another empty one.
		/// </summary>
		public List<int> Ancestors = new List<int>();
		public List<string> ErrorList;
	}
}
