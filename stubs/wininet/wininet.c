/* Stand-in for Windows' wininet.dll, which Mono finds as libwininet.so: only
   InternetGetConnectedState. It returns 1 when an interface other than loopback is up, 0
   otherwise, and writes the connection flags (LAN or none) when the pointer isn't null. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>
#include <stdint.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(uint32_t *lpdwFlags, uint32_t dwReserved)
{
  struct ifaddrs *list, *entry;
  int connected = 0;

  if (getifaddrs(&list) == 0)
  {
    for (entry = list; entry != NULL; entry = entry->ifa_next)
    {
      if ((entry->ifa_flags & IFF_UP) && !(entry->ifa_flags & IFF_LOOPBACK))
      {
        connected = 1;
      }
    }
    freeifaddrs(list);
  }
  if (lpdwFlags != NULL)
  {
    *lpdwFlags = connected ? INTERNET_CONNECTION_LAN : 0;
  }
  return connected;
}
