/*
 * Wraps a single WebClient for asynchronous downloads, either to a file or into memory. Each
 * download call first applies an optional proxy and optional login from the stored properties,
 * then starts the WebClient's async operation. Completion is forwarded through this class's own
 * DownloadFileCompleted or DownloadDataCompleted event, with this object as sender. Because the
 * same WebClient is reused, a proxy or credentials set by one call stay in place for later calls,
 * and CancelDownloadAsync cancels whatever is running on it.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Structure
{
	public class NetHelper
	{
		readonly WebClient WC;
		private string m_UserName = string.Empty;
		private string m_Password = string.Empty;
		private string m_ProxyAdress = string.Empty;
		private string m_ProxyUserName = string.Empty;
		/// <summary>
		/// Port 8080 is used for the proxy unless ProxyPort is changed.
		/// </summary>
		private int m_ProxyPort = 8080;
		private string m_ProxyPassword = string.Empty;
		private string m_ProxyUserDomain = string.Empty;

		/// <summary>
		/// Both WebClient completion events are hooked once, here, so subscribers to this class
		/// hear about every download.
		/// </summary>
		public NetHelper()
		{
			WC = new WebClient();
			WC.DownloadFileCompleted += new AsyncCompletedEventHandler(WC_DownloadFileCompleted);
			WC.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WC_DownloadDataCompleted);
		}

		public string UserName
		{
			get { return m_UserName; }
			set { m_UserName = value; }
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}

		public string ProxyAdress
		{
			get { return m_ProxyAdress; }
			set { m_ProxyAdress = value; }
		}

		public string ProxyUserName
		{
			get { return m_ProxyUserName; }
			set { m_ProxyUserName = value; }
		}

		public int ProxyPort
		{
			get { return m_ProxyPort; }
			set { m_ProxyPort = value; }
		}

		public string ProxyPassword
		{
			get { return m_ProxyPassword; }
			set { m_ProxyPassword = value; }
		}

		public string ProxyUserDomain
		{
			get { return m_ProxyUserDomain; }
			set { m_ProxyUserDomain = value; }
		}

		/// <summary>
		/// Reads or replaces the WebClient's proxy directly; a non-empty ProxyAdress makes the next
		/// download call replace it again.
		/// </summary>
		public IWebProxy Proxy
		{
			get { return WC.Proxy; }
			set { WC.Proxy = value; }
		}

		public event AsyncCompletedEventHandler DownloadFileCompleted;
		public event DownloadDataCompletedEventHandler DownloadDataCompleted;

		//
		// The DownloadFileAsync to the web server until download is completed
		//
		public void DownloadAsync(string url, string fileName)
		{
			// A proxy is built only when an address is set; otherwise whatever WC.Proxy already
			// holds is kept.
			if (!string.IsNullOrEmpty(m_ProxyAdress))
			{
				WebProxy proxy = new WebProxy(ProxyAdress, ProxyPort);
				proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword, ProxyUserDomain);
				WC.Proxy = proxy;
			}

			// Credentials are set only when a user name is present, and ones set earlier are not
			// cleared when the name is later emptied.
			if (!String.IsNullOrEmpty(m_UserName))
				WC.Credentials = new NetworkCredential(m_UserName, m_Password);

			// new Uri throws UriFormatException for a relative or malformed url, before any
			// download starts.
			Uri uri = new Uri(url);
			WC.DownloadFileAsync(uri, fileName);
		}

		//
		// The DownloadDataAsync to the web server until download is completed
		//
		public void DownloadStreamAsync(string url)
		{
			if (!string.IsNullOrEmpty(m_ProxyAdress))
			{
				WebProxy proxy = new WebProxy(ProxyAdress, ProxyPort);
				proxy.Credentials = new NetworkCredential(ProxyUserName, ProxyPassword, ProxyUserDomain);
				WC.Proxy = proxy;
			}

			if (!String.IsNullOrEmpty(m_UserName))
				WC.Credentials = new NetworkCredential(m_UserName, m_Password);

			Uri uri = new Uri(url);
			WC.DownloadDataAsync(uri);
		}

		//
		// The DownloadCompleted event handler is called by WebClient:
		// 
		void WC_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			// Re-raises the event with this NetHelper as sender, and does nothing if there are no
			// subscribers.
			if (DownloadDataCompleted != null)
				DownloadDataCompleted(this, e);
		}

		void WC_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (DownloadFileCompleted != null)
				DownloadFileCompleted(this, e);
		}

		public void CancelDownloadAsync()
		{
			WC.CancelAsync();
		}
	}
}
