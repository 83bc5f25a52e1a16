/* Stand-in for wininet.dll: InternetGetConnectedState is true while a network interface other than loopback is up. */
#include <ifaddrs.h>
#include <net/if.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *description, int reservedValue)
{
    struct ifaddrs *interfaces, *item;
    int connected = 0;

    if (getifaddrs(&interfaces) == 0)
    {
        for (item = interfaces; item; item = item->ifa_next)
        {
            if ((item->ifa_flags & IFF_UP) && !(item->ifa_flags & IFF_LOOPBACK))
            {
                connected = 1;
            }
        }
        freeifaddrs(interfaces);
    }
    *description = connected ? INTERNET_CONNECTION_LAN : 0;
    return connected;
}
