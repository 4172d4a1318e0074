using System;
using System.Net;
using System.Runtime.InteropServices;

namespace LicenseManager
{
	/// <summary>
	/// The proxy that an automatic configuration script chooses for each address. WinHTTP
	/// downloads the script and runs its FindProxyForURL, and the first proxy that it names is
	/// used. An answer of DIRECT, or a script that can't be downloaded or run, connects directly.
	/// </summary>
	internal class ScriptWebProxy : IWebProxy
	{
		private const uint WINHTTP_ACCESS_TYPE_NO_PROXY = 1;

		private const uint WINHTTP_AUTOPROXY_CONFIG_URL = 2;

		public ScriptWebProxy(string script)
		{
			this.script = script;
		}

		public ICredentials Credentials { get; set; }

		public Uri GetProxy(Uri destination)
		{
			Uri result = destination;
			IntPtr session = NativeMethods.WinHttpOpen("LicenseManager", WINHTTP_ACCESS_TYPE_NO_PROXY, null, null, 0);
			NativeMethods.WINHTTP_AUTOPROXY_OPTIONS options = new NativeMethods.WINHTTP_AUTOPROXY_OPTIONS();
			options.dwFlags = WINHTTP_AUTOPROXY_CONFIG_URL;
			options.lpszAutoConfigUrl = this.script;
			options.fAutoLogonIfChallenged = true;
			NativeMethods.WINHTTP_PROXY_INFO info;
			if (NativeMethods.WinHttpGetProxyForUrl(session, destination.AbsoluteUri, ref options, out info))
			{
				// The list holds "host:port" entries, for example "proxy:8080;proxy2:8080".
				string proxy = Marshal.PtrToStringUni(info.lpszProxy);
				if (!string.IsNullOrEmpty(proxy))
				{
					result = new Uri("http://" + proxy.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)[0]);
				}
				Marshal.FreeHGlobal(info.lpszProxy);
				Marshal.FreeHGlobal(info.lpszProxyBypass);
			}
			NativeMethods.WinHttpCloseHandle(session);
			return result;
		}

		public bool IsBypassed(Uri host)
		{
			return this.GetProxy(host) == host;
		}

		private string script;
	}
}
