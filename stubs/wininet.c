/* Stand-in for Windows' wininet.dll, which is not here: InternetGetConnectedState answers as this
   machine is. It reaches the Internet only through the proxy that http_proxy names: connected
   through a proxy (INTERNET_CONNECTION_PROXY) when that is set, else not connected. */
#include <stdlib.h>

int InternetGetConnectedState(int *flags, int reserved)
{
    *flags = getenv("http_proxy") ? 0x04 : 0;
    return *flags != 0;
}
