using System.Runtime.InteropServices;

namespace LicenseManager
{
  public static class WindowsUtility
  {
    private const int SM_REMOTESESSION = 0x1000;

    public static bool IsRemoteSession()
    {
      if (0 == NativeMethods.GetSystemMetrics(SM_REMOTESESSION))
      {
        return false;
      }
      return true;
    }

    public static unsafe bool IsInternetConnected()
    {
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
  }
}
