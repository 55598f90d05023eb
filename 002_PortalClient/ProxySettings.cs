using System;
using System.Net;

namespace cydavia.PortalClient
{
	#region ProxySettings

	/// <summary>
	/// Proxy und SMTP-Einstellungen aus der PortalUploader.ini
	/// </summary>
	public static class ProxySettings
	{
		public static IniFile INI = new IniFile();

		/// <summary>
		/// Der Proxy aus ProxyServer und ProxyPort, sonst der Standardproxy des Systems
		/// </summary>
		public static IWebProxy HttpProxy
		{
			get
			{
				if (INI["ProxyServer"] == "") return System.Net.WebRequest.DefaultWebProxy;
				// An empty ProxyPort builds the proxy from ProxyServer alone; a non-numeric port
				// makes int.Parse throw.
				return (INI["ProxyPort"] != "") ? new WebProxy(INI["ProxyServer"], int.Parse(INI["ProxyPort"])) : new WebProxy(INI["ProxyServer"]);
			}
		}
	}

	#endregion
}
