/* Stand-in for Windows' winhttp.dll, which Mono finds as libwinhttp.so: WinHttpOpen,
   WinHttpCloseHandle and WinHttpGetProxyForUrl with the URL of an automatic configuration script.
   Debian's libproxy downloads the script and runs its FindProxyForURL; it is handed the script as
   the "pac+" setting in http_proxy and https_proxy, which are put back afterwards. Strings are
   UTF-16 as on Windows (URLs are ASCII; other characters become '?'). The proxy it answers, the
   first that the script names, is allocated with malloc, which Marshal.FreeHGlobal frees under
   Mono. */
#include <proxy.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define WINHTTP_ACCESS_TYPE_NO_PROXY 1
#define WINHTTP_ACCESS_TYPE_NAMED_PROXY 3
#define WINHTTP_AUTOPROXY_CONFIG_URL 0x02

typedef struct
{
  uint32_t dwFlags;
  uint32_t dwAutoDetectFlags;
  const uint16_t *lpszAutoConfigUrl;
  void *lpvReserved;
  uint32_t dwReserved;
  int32_t fAutoLogonIfChallenged;
} WINHTTP_AUTOPROXY_OPTIONS;

typedef struct
{
  uint32_t dwAccessType;
  uint16_t *lpszProxy;
  uint16_t *lpszProxyBypass;
} WINHTTP_PROXY_INFO;

static char *narrow(const char *prefix, const uint16_t *text)
{
  size_t length = 0, start = strlen(prefix);
  char *result;

  while (text[length] != 0)
  {
    length++;
  }
  result = malloc(start + length + 1);
  strcpy(result, prefix);
  for (size_t i = 0; i <= length; i++)
  {
    result[start + i] = text[i] < 0x80 ? (char)text[i] : '?';
  }
  return result;
}

/* The value of an environment variable, copied, or NULL when it is unset. */
static char *saved(const char *name)
{
  char *value = getenv(name);

  return value != NULL ? strdup(value) : NULL;
}

/* Gives an environment variable back the value that saved returned. */
static void restore(const char *name, char *value)
{
  if (value != NULL)
  {
    setenv(name, value, 1);
    free(value);
  }
  else
  {
    unsetenv(name);
  }
}

/* One libproxy factory serves the process and is never freed: freeing it unloads the script
   engine while that engine's threads still run. Every session is that factory. */
static pxProxyFactory *factory;

void *WinHttpOpen(const uint16_t *agent, uint32_t accessType, const uint16_t *proxy, const uint16_t *bypass, uint32_t flags)
{
  if (factory == NULL)
  {
    factory = px_proxy_factory_new();
  }
  return factory;
}

int WinHttpCloseHandle(void *handle)
{
  return handle != NULL;
}

int WinHttpGetProxyForUrl(void *session, const uint16_t *url, WINHTTP_AUTOPROXY_OPTIONS *options, WINHTTP_PROXY_INFO *info)
{
  char *script, *target, *http, *https, **proxies, *found = NULL;
  size_t i;

  if (session == NULL || !(options->dwFlags & WINHTTP_AUTOPROXY_CONFIG_URL) || options->lpszAutoConfigUrl == NULL)
  {
    return 0;
  }
  script = narrow("pac+", options->lpszAutoConfigUrl);
  target = narrow("", url);
  http = saved("http_proxy");
  https = saved("https_proxy");
  setenv("http_proxy", script, 1);
  setenv("https_proxy", script, 1);
  proxies = px_proxy_factory_get_proxies(session, target);
  restore("http_proxy", http);
  restore("https_proxy", https);
  free(script);
  free(target);

  /* The first HTTP proxy before any direct connection, as "host:port". */
  for (i = 0; proxies != NULL && proxies[i] != NULL && strcmp(proxies[i], "direct://") != 0; i++)
  {
    if (strncmp(proxies[i], "http://", 7) == 0)
    {
      found = proxies[i] + 7;
      break;
    }
  }
  info->dwAccessType = found != NULL ? WINHTTP_ACCESS_TYPE_NAMED_PROXY : WINHTTP_ACCESS_TYPE_NO_PROXY;
  info->lpszProxy = NULL;
  info->lpszProxyBypass = NULL;
  if (found != NULL)
  {
    info->lpszProxy = malloc((strlen(found) + 1) * sizeof(uint16_t));
    for (i = 0; i <= strlen(found); i++)
    {
      info->lpszProxy[i] = (unsigned char)found[i];
    }
  }
  px_proxy_factory_free_proxies(proxies);
  return 1;
}
