/*
 * Serializable settings bag holding a flat name-to-value map in Content and, in DatabaseSettings,
 * one such map per string key.
 */
using System;
using System.Collections.Generic;

namespace Structure
{
	[Serializable]
	public class ToolSettings
	{
		private Dictionary<string, Dictionary<string, object>> _databaseSettings = new Dictionary<string, Dictionary<string, object>>();
		private Dictionary<string, object> m_Content = new Dictionary<string, object>();

		public Dictionary<string, object> Content
		{
			get { return m_Content; }
			set { m_Content = value; }
		}

		public Dictionary<string, Dictionary<string, object>> DatabaseSettings
		{
			get { return _databaseSettings; }
			set { _databaseSettings = value; }
		}
	}
}
