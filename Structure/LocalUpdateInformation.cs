/*
 * Serializable record of the last update check: checksum, download location, priority, check time,
 * information text and version found, each held in a plain get/set property.
 */
using System;

namespace Structure
{
	[Serializable]
	public class LocalUpdateInformation
	{
		private string m_LastCheckSum = String.Empty;
		private string m_LastDownloadURL = String.Empty;
		/// <summary>
		/// Priority starts at 5 until another value is stored.
		/// </summary>
		private int m_LastPriority = 5;
		/// <summary>
		/// DateTime.MinValue is the initial value, before any check time is stored.
		/// </summary>
		private DateTime m_LastUpdateCheck = DateTime.MinValue;
		private string m_LastUpdateInformation = String.Empty;
		private string m_LastVersionFound = "0.0.0.0";

		public string LastCheckSum
		{
			get { return m_LastCheckSum; }
			set { m_LastCheckSum = value; }
		}

		public string LastDownloadURL
		{
			get { return m_LastDownloadURL; }
			set { m_LastDownloadURL = value; }
		}

		public int LastPriority
		{
			get { return m_LastPriority; }
			set { m_LastPriority = value; }
		}

		public string LastUpdateInformation
		{
			get { return m_LastUpdateInformation; }
			set { m_LastUpdateInformation = value; }
		}

		public string LastVersionFound
		{
			get { return m_LastVersionFound; }
			set { m_LastVersionFound = value; }
		}

		public DateTime LastUpdateCheck
		{
			get { return m_LastUpdateCheck; }
			set { m_LastUpdateCheck = value; }
		}
	}
}
