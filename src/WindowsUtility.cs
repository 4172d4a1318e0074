/*
 * Answers two questions through Win32 calls: whether the process runs in a remote desktop session
 * and whether the system reports an internet connection. It also declares the WinHTTP proxy lookup
 * functions and the structures they use.
 */
using System;
using System.Runtime.InteropServices;

namespace LicenseManager
{
  public static class WindowsUtility
  {
    private const int SM_REMOTESESSION = 0x1000;

    public static bool IsRemoteSession()
    {
      // GetSystemMetrics returns non-zero for SM_REMOTESESSION in a remote session, so any
      // non-zero value means remote.
      if (0 == NativeMethods.GetSystemMetrics(SM_REMOTESESSION))
      {
        return false;
      }
      return true;
    }

    public static unsafe bool IsInternetConnected()
    {
      // Passing null skips reading the connection flags, and only a return of exactly 1 counts as
      // connected.
      if (1 != NativeMethods.InternetGetConnectedState(null, 0))
      {
        return false;
      }
      return true;
    }
  }

  internal static class NativeMethods
  {
    [DllImport("user32.dll")]
    public static extern int GetSystemMetrics(int nIndex);

    [DllImport("wininet.dll")]
    public static unsafe extern int InternetGetConnectedState(uint* lpdwFlags, uint dwReserved);

    [DllImport("winhttp.dll", CharSet = CharSet.Unicode)]
    public static extern IntPtr WinHttpOpen(string pszAgentW, uint dwAccessType, string pszProxyW, string pszProxyBypassW, uint dwFlags);

    [DllImport("winhttp.dll", CharSet = CharSet.Unicode)]
    public static extern bool WinHttpGetProxyForUrl(IntPtr hSession, string lpcwszUrl, ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions, out WINHTTP_PROXY_INFO pProxyInfo);

    [DllImport("winhttp.dll")]
    public static extern bool WinHttpCloseHandle(IntPtr hInternet);

    /// <summary>
    /// Field order follows the native layout, and with the Unicode CharSet the string marshals as a
    /// wide-character pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WINHTTP_AUTOPROXY_OPTIONS
    {
      public uint dwFlags;
      public uint dwAutoDetectFlags;
      public string lpszAutoConfigUrl;
      public IntPtr lpvReserved;
      public uint dwReserved;
      public bool fAutoLogonIfChallenged;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINHTTP_PROXY_INFO
    {
      public uint dwAccessType;
      public IntPtr lpszProxy;
      public IntPtr lpszProxyBypass;
    }
  }
}
